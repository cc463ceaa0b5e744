/// <summary>
/// Enumerates the entity, verb and group of a meta change. Every member has an explicit number, so
/// adding a member does not renumber the others. Entities form one run from 1 to 9 and another from
/// 10000 to 10028. Verbs run from 1 to 3 and from 1000 to 1010. Groups run from 1 to 11, and each
/// enum has None as zero.
/// </summary>
public enum MetaChangeEntity
{
	None = 0,
	Card = 1,
	Shard = 2,
	Avatar = 3,
	Taunt = 4,
	VanityCrystal = 5,
	Seal = 6,
	Egg = 7,
	CardEarned = 8,
	VanityOptionOwned = 9,
	RandomSeed = 10000,
	Resource = 10001,
	Level = 10002,
	Quest = 10003,
	Pack = 10004,
	PlayerLevel = 10005,
	Feature = 10006,
	Username = 10007,
	Flag = 10008,
	FusionStation = 10009,
	Deck = 10010,
	DeckCard = 10011,
	FlowProgress = 10012,
	RewardCooldown = 10013,
	PunchCard = 10014,
	CraftingStation = 10015,
	RankedScore = 10016,
	Internal = 10017,
	StarterPackExpiration = 10018,
	WinStreakGoldTrickle = 10019,
	NewThing = 10020,
	DuelChest = 10021,
	MMR = 10022,
	GemPass = 10023,
	NumNewCards = 10024,
	VanityOption = 10025,
	RewardVideo = 10026,
	MigrationStep = 10027,
	LootTable = 10028
}

public enum MetaChangeVerb
{
	None = 0,
	Earn = 1,
	Ensure = 2,
	Spend = 3,
	Create = 1000,
	Remove = 1001,
	Unlock = 1002,
	Delta = 1003,
	Push = 1004,
	Pop = 1005,
	Set = 1006,
	Unset = 1007,
	Update = 1008,
	Copy = 1009,
	Rename = 1010
}

public enum MetaChangeGroup
{
	None = 0,
	Player = 1,
	Inventory = 2,
	NewThings = 3,
	RandomSeedQueue = 4,
	Pack = 5,
	Level = 6,
	Reward = 7,
	Individual = 8,
	Quest = 9,
	CraftingStation = 10,
	Deck = 11
}
