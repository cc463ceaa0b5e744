/*
 * Result codes for an authentication attempt, plus bit flags marking analytics events on a
 * session.
 */
using System;

public enum eTangoAuthStatus
{
	None = 0,
	Failed = 1,
	Success = 2,
	Provisional = 3,
	Failed_DeviceIDNotFound = 4,
	Failed_NotSerenityAccount = 5,
	Failed_NoAccountFoundForSerenityAccount = 6,
	Failed_InvalidSerenityAccount = 7,
	Failed_AccountUpgraded = 8,
	Failed_PasswordTooShort = 9,
	Failed_PasswordTooLong = 10,
	Failed_PasswordNotComplex = 11,
	Failed_EmailNotValid = 12,
	Failed_AccountAlreadyExists = 13,
	Failed_PlayerBanned = 14,
	Failed_InvalidSteamToken = 15,
	Failed_NotSteamAccount = 16,
	Failed_SteamError = 17,
	SteamProvisional = 18,
	SteamAccessLevel = 19,
	SerenityCannotLinkAccounts = 20,
	CredentialsMissing = 21,
}

/// <summary>
/// Each member is one bit of a ulong, so flags combine with bitwise OR; None is zero.
/// </summary>
[Flags]
public enum eTangoSessionFlags : ulong
{
	None = 0,
	Analytics_AccountCreated = 1 << 0,
	Analytics_AccountRegistered = 1 << 1,
}
