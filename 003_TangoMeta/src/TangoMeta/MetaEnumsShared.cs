/*
 * Shared enums for the meta game: connection mode, where a result came from, crafting and chest
 * categories, materials and resources, progress and feature bit sets, nickname outcomes, award
 * sources and providers, stats verbs, auth systems and hardware platforms. The Flags enums pack
 * many on/off states into one integer each, so a player's progress or unlocked features fit in a
 * single ulong. Several enums start with None or Unknown, so the default zero value means nothing
 * is set.
 */
using System;

public enum MetaManagerMode
{
	Online,
	Offline,
	Steam,
}

/// <summary>
/// Unknown is zero, so an unset MetaResultSource reads as Unknown rather than Remote or Local.
/// </summary>
public enum MetaResultSource
{
	Unknown,
	Remote,
	Local,
}

namespace TangoMeta
{
	public enum CraftingStationAssignmentType
	{
		None,
		NormalRotation,
		Event,
		HouseRotation,
	}

	public enum DuelChestPointType
	{
		None,
		Attacks,
		Win,
	}

	/// <summary>
	/// Backed by a byte, so this enum can hold at most 256 distinct values.
	/// </summary>
	public enum NewThingCategory : byte
	{
		Generic,
		Campaign,
		Challenge,
		Feature,
		Inventory,
		Pack,
	}

	public enum MetaChangeInternalField
	{
		None,
		MinBuildNumber,
	}

	public enum LevelSetRewardTypes
	{
		Unknown,
		CardPack,
		Avatar,
		VanityCrystal,
	}

	/// <summary>
	/// SealRarity1 through SealRarity5 take values 1 to 5, which matches their rarity number. Ink
	/// is 7, and None (no material) comes after it.
	/// </summary>
	public enum MaterialType
	{
		Gold,
		SealRarity1,
		SealRarity2,
		SealRarity3,
		SealRarity4,
		SealRarity5,
		/// <summary>
		/// Gems takes the value 6, between SealRarity5 and Ink.
		/// </summary>
		Gems,
		Ink, // only used in code!
		None,
	}

	public enum GemPassType
	{
		None,
		/// <summary>
		/// No members sit between None at 0 and SevenDay at 7.
		/// </summary>
		SevenDay = 7
	};

	/// <summary>
	/// From bit 31 on, each shift is written on (ulong)1 because an int shift count wraps at 32: 1
	/// &lt;&lt; 32 on an int gives 1, the same bit as WelcomeFlow, and 1 &lt;&lt; 31 gives a
	/// negative int.
	/// </summary>
	[Flags]
	public enum FlowProgress : ulong
	{
		None = 0,
		WelcomeFlow = 1 << 0,
		FinishFTUE = 1 << 1,
		ChallengesAnnounce = 1 << 2,
		Dead3 = 1 << 3,
		StoreFTUEBuyChest = 1 << 4,
		Dead5 = 1 << 5,
		PVPAnnounce = 1 << 6,
		DeckEditAnnounce = 1 << 7,
		PunchCardAnnounce = 1 << 8,
		ShardAnnounce = 1 << 9,
		DetentionAnnounce = 1 << 10,
		DarkElvesAnnounce = 1 << 11,
		FakePVP1 = 1 << 12,
		FakePVP2 = 1 << 13,
		FakePVP3 = 1 << 14,
		SealAnnounce = 1 << 15,
		ChooseNameFlow = 1 << 16,
		RatingFlow = 1 << 17,
		CraftingAnnounce = 1 << 18,
		WardenAnnounce = 1 << 19,
		CardSuggestionAnnounce = 1 << 20,
		PunchCardDaily = 1 << 21,
		CouncilCampaignAnnounce = 1 << 22,
		GameModeAnnounce = 1 << 23,
		CardReplaceFlow = 1 << 24,
		FTUE1toFTUE2 = 1 << 25,
		PreviousDetentionCampaign = 1 << 26,
		PackOpenAnnounce = 1 << 27,
		DuelChestAnnounce = 1 << 28,
		DailyQuestAnnounce = 1 << 29,
		ChampionRankAnnounce = 1 << 30,
		DailyQuestRedemption = (ulong)1 << 31,
		CouncilCampaignReminder = (ulong)1 << 32,
		DeckEditReminder = (ulong)1 << 33,
		StoreFTUEBuyChest1 = (ulong)1 << 34,
		StoreFTUESecondBuyChest = (ulong)1 << 35,
		StoreFTUESecondBuyChest1 = (ulong)1 << 36,
		RewardCardFlow = (ulong)1 << 37,
		CouncilCampaignAnnounce1 = (ulong)1 << 38,
		SecondQuestRedemption = (ulong)1 << 39,
		SealsToInksConversion = (ulong)1 << 40,
		RewardCardAnnounce = (ulong)1 << 41,
		VideoAdAnnounce = (ulong)1 << 42,
		SeasonRollover = (ulong)1 << 43,
		StarterPackAnnounce = (ulong)1 << 44,
		CarePackageAnnounce = (ulong)1 << 45,
		SoloAndDuelsAnnounce = (ulong)1 << 46,
		VanityCardAnnounce = (ulong)1 << 47,
		KetsaliAnnounce = (ulong)1 << 48,
		MetaChangesFlow = (ulong)1 << 49,
		CramForExamsAnnounce = (ulong)1 << 50,
		SteamStarterPackUnredeemedFlow = (ulong)1 << 51,
		SoloAndDuelsAnnounceForSteam = (ulong)1 << 52
	}

	/// <summary>
	/// Unlike the ulong flag sets, PlayerFlags uses the default int, with bits 0 to 9 in use.
	/// </summary>
	[Flags]
	public enum PlayerFlags
	{
		None = 0,
		FTUEDone = 1 << 0,
		WasReset = 1 << 1,
		WasThawed = 1 << 2,
		AllowSandboxIAP = 1 << 3,
		IgnoreDeckLimit = 1 << 4,
		HasLootedDarkElfStarterDeck = 1 << 5,
		HasLootedWardenStarterDeck = 1 << 6,
		HasLootedCouncilStarterDeck = 1 << 7,
		HasLootedRandomCraftingGems = 1 << 8,
		HasLootedRandomCraftingInk = 1 << 9
	}

	/// <summary>
	/// The same (ulong)1 rule as in FlowProgress applies from bit 31 on; bits 0 to 38 are assigned
	/// with no gaps.
	/// </summary>
	[Flags]
	public enum PlayerFeatures : ulong
	{
		None = 0, // None is not really legit, we should determine progressive features better
		SoloSkirmish = 1 << 0,
		Arena = 1 << 1,
		Campaign = 1 << 2,
		Challenges = 1 << 3,
		Chat = 1 << 4,
		Crafting = 1 << 5,
		DailyQuests = 1 << 6,
		DeckEditing = 1 << 7,
		Guilds = 1 << 8,
		PVP = 1 << 9,
		Store = 1 << 10,
		CoOp = 1 << 11,
		Fusion = 1 << 12,
		MealtimeChests = 1 << 13,
		PunchCardChests = 1 << 14,
		StarterPack = 1 << 15,
		HouseDarkElves = 1 << 16,
		HouseOverlords = 1 << 17,
		HouseWardens = 1 << 18,
		HouseJadeDragons = 1 << 19,
		DetentionCampaign = 1 << 20,
		RelicCampaign = 1 << 21,
		CouncilRescueCampaign = 1 << 22,
		DetentionCampaignUpdated = 1 << 23,
		Notifications = 1 << 24,
		DuelChests = 1 << 25,
		WispsOfWardenCampaign = 1 << 26,
		Friends = 1 << 27,
		MakingOfMaraxCampaign = 1 << 28,
		ChallengePack001 = 1 << 29,
		ChallengePack002 = 1 << 30,
		ChallengePack003 = (ulong)1 << 31,
		IronSource = (ulong)1 << 32,
		ChallengePack004 = (ulong)1 << 33,
		ChallengePack005 = (ulong)1 << 34,
		ChallengePack006 = (ulong)1 << 35,
		DirectFriendlyGames = (ulong)1 << 36,
		CramForExamsCampaign = (ulong)1 << 37,
		SteamPack = (ulong)1 << 38
	}

	public enum NicknameSource
	{
		User,
		TangoServer,
		Steam,
	}

	public enum NicknameResultStatus
	{
		None,
		Success,
		Fail_NameTaken,
		Fail_NameRestricted,
		Fail_NameMissing,
		Fail_Error,
		Fail_ChangedRecently,
		Fail_SameFriendlyName,
		Fail_NotConnected,
		Fail_Forbidden,
	}

	public enum RecipeIngredientType
	{
		None,
		Seal,
		Egg,
	}

	/// <summary>
	/// Bit flags, so a server can report several capabilities in one value.
	/// </summary>
	[Flags]
	public enum ServerCapabilities : ulong
	{
		None = 0,
		HackMetaGameList = 1 << 0,
		BotNetMessage = 1 << 1,
		RestrictedMetaCommands = 1 << 2,
		RequireSerenityAuth = 1 << 3,
		AllowSerenityAuth = 1 << 4,
		GameServerCheats = 1 << 5,
		SendAuthUpdates = 1 << 6,
	}

	public enum eDeckOperation
	{
		None,
		CardAddition,
		CardDeletion,
	}

	/// <summary>
	/// Backed by ushort; the seal-to-ink command earns with ResourceType.Ink.
	/// </summary>
	public enum ResourceType : ushort
	{
		None,
		Gold,
		Gems,
		XP,
		Ink,
	}

	/// <summary>
	/// AwardSource and AwardProvider overlap but are separate lists, so each has its own numbering;
	/// for example, Crafting is 7 here and 6 in AwardProvider.
	/// </summary>
	public enum AwardSource
	{
		Unknown,
		Quest,
		Pack,
		SnackBox,
		StorePurchase,
		RestrictedCommand, // handed out by admin stuff
		GameResult, // at this point, only whatever AwardContextIapVariableReward can award, gets dumped to the player account here
		Crafting,
		Init,
		PunchCard,
		AdminWeb,
		Thaw,
		DuelChest,
		SeasonRollover,
		GemPass,
		SocialReward,
		RewardCard,
		GameCode,
		ChallengeCompletion,
		DirectBuy,
		RewardVideo,
		TeachingFlow,
		Compensation,
		SteamPurchaseAward,
	}

	/// <summary>
	/// The currency an award context was paid with (FAwardContext.SetCost).
	/// </summary>
	public enum AwardCurrencyType
	{
		None,
		Gold,
		Gems,
		USD,
	}

	public enum AwardProvider
	{
		Unknown,
		NewPlayerAccount,
		PlayStore,
		Apple,
		PostGameAward,
		QuestAward,
		Crafting,
		SnackBox,
		RestrictedCommand, // handed out by admin stuff
		Pack,
		AdminWeb,
		PunchCard,
		InGameStore,
		NoAwards,
		Init,
		Thaw,
		DuelChest,
		SeasonRollover,
		GemPass,
		Xsolla,
		SocialReward,
		RewardCard,
		ChallengeCompletion,
		DirectBuy,
		RewardVideo,
		TeachingFlow,
		GameCode,
		Steam,
	}

	/// <summary>
	/// None is zero, so an unset verb names neither Increment nor Set.
	/// </summary>
	public enum StatsChangeVerb
	{
		None,
		Increment,
		Set,
	}

	/// <summary>
	/// Marked Flags, so one value can name several auth systems by OR-ing their bits.
	/// </summary>
	[Flags]
	public enum AuthSystem : ulong
	{
		None = 0,
		HackMeta = 1 << 0,
		Serenity = 1 << 1,
		DeviceID = 1 << 2,
		DeviceOnlyID = 1 << 3,
		Steam = 1 << 4,
		SteamCreate = 1 << 5,
	}

	/// <summary>
	/// Not Flags: each value is one platform number, so test it with equality; PlayerOffline and
	/// AllPlatforms sit at 99 and 200, apart from the numbers 1 to 6.
	/// </summary>
	public enum HardwarePlatform : ulong
	{
		None = 0,
		PC = 1,
		Mac = 2,
		PS4 = 3,
		iOS = 4,
		Android = 5,
		Editor = 6,
		PlayerOffline = 99,
		AllPlatforms = 200,
	}

}
