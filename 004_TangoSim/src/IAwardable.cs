/// <summary>
/// Lists kinds of hard award, including debits. An awardable reports an optional ID, its award type
/// and an unsigned quantity.
/// </summary>
public enum HardAwardTypes
{
	None = 0,
	Gems,
	Gold,
	XP,
	ItemCredit,
	NoHardAward,
	ItemDebit,
	GuildPoints,
	EventChest,
	GemPass,
	DebitGems,
	DebitGold,
	SlotPart,
	RevokeSteamDLCTransaction = 14,
	GameCode,
	Ink,
	DebitInk
}

public interface IAwardable
{
	ulong? GetGDBID();
	HardAwardTypes GetHardAwardType();
	uint GetAbsoluteQuantity();
}
