/*
 * Storage contract for sessions, accounts, identity links, player meta state and stats. Sessions
 * are found by a UInt64 token and accounts by a UInt64 id.
 */
using System;
using System.Collections.Generic;
using TangoSim;

namespace TangoMeta
{
	public interface ITangoMetaDatabase
	{
		/// <summary>
		/// StoreSession records a new session along with the connecting machine, connection id,
		/// device and locale details.
		/// </summary>
		void StoreSession(FTangoSession session, string machineName, UInt32 machineId, string remoteEndPoint, string connectionId,
			UInt64 steamID, AuthSystem authSys, HardwarePlatform hardwarePlatform, string deviceID, string model, string os, string store,
			string userAcquisitionID, string language, bool areNotificationsEnabled);
		FTangoSession GetSessionByToken( UInt64 sessionToken );
		FTangoSession GetActiveSessionByAccountId(UInt64 accountId);
		FTangoSession GetLatestSessionByAccountId(UInt64 accountId);
		// Returns true if the session has been closed (i.e. the last device has just been disconnected)
		bool DisconnectFromSession(ulong sessionToken, string connectionId, bool explicitly);
		/// <summary>
		/// Connections are tracked by connectionId, so one session token can have several devices
		/// attached until the last one disconnects.
		/// </summary>
		void ConnectToSession(UInt64 sessionToken, string machineName, UInt32 machineId, string connectionId);
		void EndSession(UInt64 sessionToken);
		void MarkSessionForClosure(UInt64 sessionToken);
		/// <summary>
		/// The last successful batch id is kept for each session token.
		/// </summary>
		void StoreLastSuccessfulBatchId(UInt64 sessionToken, int batchId);
		int GetLastSuccessfulBatchId(UInt64 sessionToken);

		FPlayerMeta LoadFullPlayerState(UInt64 accountId);
		/// <summary>
		/// These two take an existing FPlayerMeta to fill in rather than returning one.
		/// </summary>
		void LoadExperimentVariants(UInt64 accountId, FPlayerMeta playerMeta);
		void LoadServerTunedVariables(FPlayerMeta playerMeta);
		/// <summary>
		/// CreateAccount reports the nickname outcome through nicknameResultData alongside the new
		/// account.
		/// </summary>
		FTangoAccount CreateAccount(string username, NicknameSource nicknameSource, out FNicknameResultData nicknameResultData);
		void ResetMetaData(UInt64 accountId);
		void ResetStatsData(UInt64 accountId);
		/// <summary>
		/// sessionToken is nullable, so a frozen state can be applied with no session given; the
		/// bool reports the outcome.
		/// </summary>
		bool ApplyFrozenState(UInt64 accountId, string frozenStateId, UInt64? sessionToken);

		/// <summary>
		/// Link methods return a bool for the outcome; Lookup methods map an email, device,
		/// Serenity or Steam id back to an FTangoAccount.
		/// </summary>
		bool LinkHackEmailAddressToAccount(FTangoAccount account, string emailAddress);
		FTangoAccount LookupAccountByHackEmailAddress(string emailAddress);
		bool LinkDeviceIDToAccount(FTangoAccount account, string deviceId);
		bool UnlinkDeviceIDFromAccount(ulong playerAccountId, string deviceId);
		FTangoAccount LookupAccountByDeviceID(string deviceId);
		FTangoAccount LookupAccountBySerenityID(string SerenityAccountID);
		FTangoAccount LookupAccountBySteamID(ulong steamAccountID);
		bool LinkSteamIDToAccount(FTangoAccount account, ulong steamId);
		bool LinkSerenityAccountToAccount(FTangoAccount account, ulong SerenityAccountId);

        bool CheckForActivePlayerBans(FTangoAccount account, out List<FTangoPlayerBan> playerBans);

        FLevelInfo PlayerGetCampaignLevelInfo(UInt64 accountId, string campaignName, string mapName, string difficulty);
		FLevelInfo PlayerGetChallengeLevelInfo(UInt64 accountId, string challengeName, string mapName, string difficulty);

		void GetPublicPlayerDetails(UInt64 accountId, out String avatar, out UInt16 playerLevel);
		FSimDeck PlayerGetDeck( UInt64 accountId, string deckName );

		Dictionary<int, int> PlayerGetVanityOptions(UInt64 accountId);

		void InitializePlayerState(UInt64 accountId, UInt32 seasonID);
		
		/// <summary>
		/// Takes the same FMetaChange list type that FPlayerMeta.ApplyMetaChanges consumes, plus
		/// the award context behind the changes.
		/// </summary>
		void ApplyPlayerMetaChanges(UInt64 accountId, UInt64 sessionToken, FAwardContext awardContext, List<FMetaChange> updates);

		void RegisterAckedMessagePush(UInt64 accountId, TangoMeta.Messages.AckedMessageCarrier message);
		
		/// <summary>
		/// Returns a NicknameResultStatus and hands back the stored name through appliedNickname.
		/// </summary>
		NicknameResultStatus SetNickname(UInt64 accountId, UInt64 sessionToken, string nickname, bool bypassFilters, out string appliedNickname);
		IPlayerStats LoadPlayerStats(UInt64 accountId);
		void ApplyPlayerStatsChanges(UInt64 accountId, List<FStatsChange> updates);
	}
}
