using System;
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

using TangoMeta;
using TangoSim;

using FSimProtoCard = TangoSim.FSimProtoCard; // work around ambiguity with BF3DSim


public partial class FPlayerMeta : IBinReadWrite
{
	#region Xml Deserialization
	
	protected void DeserializeCardsEarned(XmlElement root, string nodeName)
	{
		mCardsEarned = new Dictionary<int, int>();
		
		XmlElement cardsElem = root.GetChild(nodeName);
		if (cardsElem == null)
			return;
		
		// Entries are matched by Name first and by DBID only when the name is missing or unknown;
		// ones matching neither are skipped. A later entry for the same card overwrites an earlier
		// one.
		foreach (XmlNode obj in cardsElem.ChildNodes)
		{
			if (obj.NodeType != XmlNodeType.Element)
				continue;
			XmlElement childElem = obj as XmlElement;
			
			FSimProtoCard card = null;
			string cardName = childElem.GetAttrib("Name", (string)null);
			if (cardName != null)
				card = FSimProtoCardManager.GetProtoCard(cardName);
			if (card == null)
			{
				int cardDBID = childElem.GetAttrib("DBID", -1);
				if (cardDBID >= 0)
					card = FSimProtoCardManager.GetProtoCardByDBID(cardDBID);
			}
			
			if (card != null)
			{
				int count = 0;
				// An entry without a Quantity attribute is ignored, not stored as zero.
				if (childElem.GetAttrib("Quantity", ref count))
					mCardsEarned[card.DBID] = count;
			}
		}
	}
	
	protected void DeserializeVanityOptionsOwned(XmlElement root, string nodeName)
	{
		mVanityOptionsOwned = new List<int>();
		
		XmlElement optionsElem = root.GetChild(nodeName);
		if (optionsElem == null)
			return;
		
		foreach (XmlNode obj in optionsElem.ChildNodes)
		{
			if (obj.NodeType != XmlNodeType.Element)
				continue;
			XmlElement childElem = obj as XmlElement;
			
			int vanityDBID = childElem.GetAttrib("VanityDBID", -1);
			
			// A missing VanityDBID is stored as -1 rather than skipped.
			mVanityOptionsOwned.Add(vanityDBID);
		}
	}

	protected void DeserializeVanityOptions(XmlElement root, string nodeName)
	{
		mVanityOptions = new Dictionary<int, int>();
		
		XmlElement optionsElem = root.GetChild(nodeName);
		if (optionsElem == null)
			return;
		
		foreach (XmlNode obj in optionsElem.ChildNodes)
		{
			if (obj.NodeType != XmlNodeType.Element)
				continue;
			XmlElement childElem = obj as XmlElement;
			
			int cardDBID = childElem.GetAttrib("CardDBID", -1);
			int optionDBID = childElem.GetAttrib("OptionDBID", -1);
			
			// Add throws on a duplicate CardDBID, so a file listing the same card twice fails to
			// load.
			mVanityOptions.Add(cardDBID, optionDBID);
		}
	}

	protected void DeserializeShards(XmlElement root, string nodeName)
	{
		mShards = new Dictionary<string, int>();
		
		XmlElement shardsElem = root.GetChild(nodeName);
		if (shardsElem == null)
			return;
		
		foreach (XmlNode obj in shardsElem.ChildNodes)
		{
			if (obj.NodeType != XmlNodeType.Element)
				continue;
			XmlElement childElem = obj as XmlElement;
			
			string shardName = childElem.GetAttrib("Name", (string)null);
			// When no Name is given, the DBID is turned into the card name, since shards are keyed
			// by name.
			if (shardName == null)
			{
				int shardDBID = childElem.GetAttrib("DBID", -1);
				if (shardDBID < 0)
					continue;
				FSimProtoCard card = FSimProtoCardManager.GetProtoCardByDBID(shardDBID);
				if (card == null)
					continue;
				shardName = card.Name;
			}

			int count = 0;
			if (childElem.GetAttrib("Quantity", ref count))
				mShards[shardName] = count;
		}
	}

	protected void DeserializeSeals(XmlElement root, string nodeName)
	{
		mSeals = new Dictionary<int, int>();
		
		XmlElement sealElem = root.GetChild(nodeName);
		if (sealElem == null)
			return;
		
		foreach (XmlNode obj in sealElem.ChildNodes)
		{
			if (obj.NodeType != XmlNodeType.Element)
				continue;
			XmlElement childElem = obj as XmlElement;
			
			int sealDBID = childElem.GetAttrib("RarityDBID", -1);
			int sealCount = childElem.GetAttrib("Quantity", 0);

			// Counts of zero or less are left out, so the dictionary only ever holds positive
			// counts. Seal and egg parsing follow the same rule.
			if (sealCount > 0)
				mSeals[sealDBID] = sealCount;
		}
	}

	protected void DeserializeEggs(XmlElement root, string nodeName)
	{
		mEggs = new Dictionary<int, int>();
		
		XmlElement eggElem = root.GetChild(nodeName);
		if (eggElem == null)
			return;
		
		foreach (XmlNode obj in eggElem.ChildNodes)
		{
			if (obj.NodeType != XmlNodeType.Element)
				continue;
			XmlElement childElem = obj as XmlElement;
			
			int eggDBID = childElem.GetAttrib("RarityDBID", -1);
			int eggCount = childElem.GetAttrib("Quantity", 0);

			if (eggCount > 0)
				mEggs[eggDBID] = eggCount;
		}
	}

	protected void DeserializePacks(XmlElement root, string nodeName)
	{
		mPacks = new List<FPlayerPack>();
		
		XmlElement packsElem = root.GetChild(nodeName);
		if (packsElem == null)
			return;
		
		foreach (var obj in packsElem.ChildNodes)
		{
			XmlElement childElem = obj as XmlElement;
			if (childElem == null || childElem.Name != "Pack")
				continue;
			
			string packName = childElem.GetAttrib("Name", (string)null);
			// Packs whose proto is no longer found are dropped without an error.
			FMetaProtoPack packProto = FMetaProtoPackManager.GetProtoPack(packName);
			if (packProto != null)
			{
				int packSeed = childElem.GetAttrib("Seed", 0);
				FPlayerPack playerPack = new FPlayerPack(packProto, packSeed);
				
				mPacks.Add(playerPack);
			}
		}
	}

	protected void DeserializeCampaignLevels(XmlElement root)
	{
		mCampaignLevels = new Dictionary<string, FLevelGroupInfo>();
		
		XmlElement campaignsElem = root.GetChild("CampaignLevels");
		if (campaignsElem == null)
			return;
		
		foreach (var obj in campaignsElem.ChildNodes)
		{
			XmlElement childElem = obj as XmlElement;
			if (childElem == null || childElem.Name != "Campaign")
				continue;
			
			string campaignName = childElem.GetAttrib("Name", (string)null);
			
			FLevelGroupInfo info = new FLevelGroupInfo();
			info.Deserialize(childElem);
			
			// Add throws on a repeated campaign name, and a missing Name gives a null key, which
			// also throws.
			mCampaignLevels.Add(campaignName, info);
		}
	}
	
	/// <summary>
	/// Creates the group the first time a campaign is seen, then hands the level to it.
	/// </summary>
	public void RegisterCampaignLevel(string campaignName, string levelName, string difficulty, bool unlocked, int attempts, int wins)
	{
		FLevelGroupInfo info;
		
		if (!mCampaignLevels.TryGetValue(campaignName, out info))
		{
			info = new FLevelGroupInfo();
			mCampaignLevels.Add(campaignName, info);
		}
		
		info.RegisterLevel(levelName, difficulty, unlocked, attempts, wins);
	}

	protected void DeserializeChallengeLevels(XmlElement root)
	{
		mChallengeLevels = new Dictionary<string, FLevelGroupInfo>();
		
		XmlElement challengesElem = root.GetChild("ChallengeLevels");
		if (challengesElem == null)
			return;
		
		foreach (var obj in challengesElem.ChildNodes)
		{
			XmlElement childElem = obj as XmlElement;
			if (childElem == null || childElem.Name != "Challenge")
				continue;
			
			string challengeName = childElem.GetAttrib("Name", (string)null);
			
			FLevelGroupInfo info = new FLevelGroupInfo();
			info.Deserialize(childElem);
			
			mChallengeLevels.Add(challengeName, info);
		}
	}
	
	public void RegisterChallengeLevel(string challengeName, string levelName, string difficulty, bool unlocked, int attempts, int wins)
	{
		FLevelGroupInfo info;
		
		if (!mChallengeLevels.TryGetValue(challengeName, out info))
		{
			info = new FLevelGroupInfo();
			mChallengeLevels.Add(challengeName, info);
		}
		
		info.RegisterLevel(levelName, difficulty, unlocked, attempts, wins);
	}
	
	protected void DeserializeUnlockedPlayerFeatures(XmlElement root)
	{
		XmlElement featuresElem = root.GetChild("UnlockedPlayerFeatures");
		if (featuresElem == null)
			return;
		
		foreach (var obj in featuresElem.ChildNodes)
		{
			XmlElement childElem = obj as XmlElement;
			if (childElem == null)
				continue;


			string unlockedFeatureStr = childElem.InnerText;

			PlayerFeatures unlockedFeature = PlayerFeatures.None;
			// Flags are OR'd into the current value rather than assigned, so features already set
			// stay set.
			if (FEnum.TryParse<PlayerFeatures>(unlockedFeatureStr, ref unlockedFeature))
			{
				UnlockedPlayerFeatures |= unlockedFeature;
			}
			else
			{
				// LOG ERROR
				FCoreUtil.Error("Error Parsing UnlockedPlayerFeatures - could not find feature <" + unlockedFeatureStr + ">");
			}			
		}
	}

	protected void DeserializeForcedFlowProgress(XmlElement root)
	{
		XmlElement forcedFlowsElem = root.GetChild("ForcedFlowProgress");
		if (forcedFlowsElem == null)
			return;
		
		foreach (var obj in forcedFlowsElem.ChildNodes)
		{
			XmlElement childElem = obj as XmlElement;
			if (childElem == null)
				continue;


			string forcedFlowStr = childElem.InnerText;

			FlowProgress forcedFlow = FlowProgress.None;
			if (FEnum.TryParse<FlowProgress>(forcedFlowStr, ref forcedFlow))
			{
				ForcedFlowProgress |= forcedFlow;
			}
			else
			{
				// LOG ERROR
				FCoreUtil.Error("Error Parsing ForcedFlowProgress - could not find ForcedFlow <" + forcedFlowStr + ">");
			}			
		}
	}

	protected void DeserializeUnlockedAvatars(XmlElement root)
	{
		XmlElement avatarsElem = root.GetChild("UnlockedAvatars");
		if (avatarsElem == null)
		{
			return;
		}
		
		foreach (var obj in avatarsElem.ChildNodes)
		{
			XmlElement childElem = obj as XmlElement;
			if (childElem == null)
				continue;

			string avatarName = childElem.InnerText;
			// Empty names, names already in the list and names with no proto are skipped, so the
			// list stays free of duplicates and unknown avatars.
			if (!String.IsNullOrEmpty(avatarName) 
					&& UnlockedAvatars != null
					&& !UnlockedAvatars.Contains(avatarName) 
					&& FMeta.AvatarManager.GetProtoAvatar(avatarName) != null)
			{
				UnlockedAvatars.Add(avatarName);
			}
		}
		// CurrentAvatar is read only when the UnlockedAvatars element exists; without it, the
		// value is left unchanged.
		CurrentAvatar = root.GetChildValue("CurrentAvatar", FMeta.AvatarManager.GetDefaultAvatarName());
	}

	protected void DeserializeVanity(XmlElement root)
	{
		XmlElement vanityElem = root.GetChild("UnlockedVanityCrystals");
		if (vanityElem == null)
		{
			return;
		}

		foreach (var obj in vanityElem.ChildNodes)
		{
			XmlElement childElem = obj as XmlElement;
			if (childElem == null)
				continue;

			// Convert.ToInt32 throws on text that is not a number, which aborts the rest of the
			// load.
			int vanityCrystalDBID = Convert.ToInt32(childElem.InnerText);
			if (UnlockedVanityCrystals != null && !UnlockedVanityCrystals.Contains(vanityCrystalDBID))
			{
				UnlockedVanityCrystals.Add(vanityCrystalDBID);
			}
		}

		CurrentVanityCrystalDBID = root.GetChildValue("CurrentVanityCrystal", FMeta.VanityManager.GetDefaultVanityCrystalDBID());
	}
	
	protected void DeserializeOwnedFusionStations(XmlElement root)
	{
		XmlElement stationEntries = root.GetChild("OwnedFusionStation");
		if (stationEntries == null)
		{
			return;
		}
		
		foreach (var obj in stationEntries.ChildNodes)
		{
			XmlElement childElem = obj as XmlElement;
			if (childElem == null)
				continue;

			FFusionStation station = new FFusionStation();
			station.LoadXml(childElem);
			
			// Stations with zero uses are treated as spent and not added.
			if (station.Uses != 0)
				AddFusionStation(station);
		}
	}
	
	protected void DeserializeOwnedCraftingStations(XmlElement root)
	{
		XmlElement stationEntries = root.GetChild("OwnedCraftingStation");
		if (stationEntries == null)
		{
			return;
		}
		
		foreach (var obj in stationEntries.ChildNodes)
		{
			XmlElement childElem = obj as XmlElement;
			if (childElem == null)
				continue;

			FCraftingStation station = new FCraftingStation();
			station.LoadXml(childElem);
			
			if (station.Uses != 0)
				AddCraftingStation(station);
		}
	}
	
	protected void DeserializeUnlockedTaunts(XmlElement root)
	{
		XmlElement tauntsElem = root.GetChild("UnlockedTaunts");
		if (tauntsElem == null || UnlockedTaunts == null)
		{
			return;
		}
		
		foreach (var obj in tauntsElem.ChildNodes)
		{
			XmlElement childElem = obj as XmlElement;
			if (childElem == null)
				continue;

			string tauntName = childElem.InnerText;
			if (!String.IsNullOrEmpty(tauntName) 
					&& !UnlockedTaunts.Contains(tauntName) 
					&& FMeta.TauntManager.GetProtoTaunt(tauntName) != null)
			{
				UnlockedTaunts.Add(tauntName);
			}
		}
	}
	
	#endregion
	
	#region Gem Pass
	
	protected void DeserializeGemPass(XmlElement root)
	{
		XmlElement gemPassElem = root.GetChild("GemPass");
		
		if (gemPassElem == null) 
		{
			return;
		}

		ulong id = gemPassElem.GetChildValue("ID", (ulong)0);

		// PassType is read as an int and cast, so an unknown number gives an undefined enum value
		// rather than an error.
		GemPassType passType = (GemPassType)gemPassElem.GetChildValue("PassType", 0);

		DateTime timeStarted = gemPassElem.GetChildValue("StartTime", DateTime.MinValue, DateTimeKind.Unspecified);

		bool timeFlowExplain = gemPassElem.GetChildValue("HasShownRepurchaseFlow", false);

		uint dbID = gemPassElem.GetChildValue("DBID", (uint)0);

		GemPass = new FGemPass(dbID, id, passType, timeStarted, timeFlowExplain);

		XmlElement gemPassDaysElem = gemPassElem.GetChild("ClaimedDays");
		int counter = 0;
		// There is no null check on ClaimedDays, so a GemPass element without it will throw here.
		foreach (var rawNode in gemPassDaysElem.ChildNodes)
		{
			XmlElement node = rawNode as XmlElement;
			
			if (node != null)
			{
				bool parsedData;

				bool success = Boolean.TryParse(node.InnerText, out parsedData);

				if (success)
				{
					// Entries that fail to parse leave their day at its prior value, but later
					// entries still keep their own positions.
					GemPass.DayPeriods[counter] = parsedData;
				}
			}
			// The counter moves on for every child node, including whitespace and comments, so the
			// index only follows element order when the list holds nothing but elements.
			counter++;
		}

	}
	
	#endregion
	
	#region Default State
	
	public void PopulateDefaultState()
	{
		// SetupInstance comes first so that events fired by the loot tables and level setup below
		// already reach their handlers.
		SetupInstance();

		Gold = 0;
		Gems = 0;
		Ink = 0;
		Mana = 0;
		
		RankedScore     = 0;
		RankedSeasonID  = 0;
		RankedWinStreak = 0;
		
		FTUEDone = false;
		AllowSandboxIAP = false;
		IgnoreDeckLimit = false;
		TotalPrizeCratesOpened = 0;
		
		CurrentLevel = 0;
		// Set to 1 so a new player is not shown a celebration for reaching level 1.
		LastLevelUpCelebration = 1;
		
		CreatedUtc = DateTime.UtcNow;

		FillRandomSeedQueue();
		
		ApplyStartingLootTables();
		
		EnsureMinimumPlayerLevel();
		
		EnsureDuelChest();
		
		// Some stuff to setup our defaults.
		SetMinBuildNumber(FSim.EffectiveBuildNumber);
		// The defaults are saved right away so the new player is stored before anything else can
		// change.
		Save(true);
	}
	
	public void ApplyStartingLootTables()
	{
		FMetaLootTable startingLevelsLootTable = FMeta.LootTableManager.GetLootTable("StartingLevels");
		RollAndApplyLootTable(startingLevelsLootTable, MetaManager, null);
		
		FMetaLootTable startingCardsLootTable = FMeta.LootTableManager.GetLootTable("StartingCards");
		RollAndApplyLootTable(startingCardsLootTable, MetaManager, null);
	}
	
	/// <summary>
	/// Ensures that the player has all the starting loot.
	/// This function should NOT add anything new to the player, only making sure all cards and levels in the loot tables are there.
	/// </summary>
	public void EnsureStartingLoot(FMetaManager metaManager)
	{
		FMetaLootTable startingLevelsLootTable = FMeta.LootTableManager.GetLootTable("StartingLevels");
		EnsureStartingLootApply(startingLevelsLootTable, metaManager);
		
		FMetaLootTable startingCardsLootTable = FMeta.LootTableManager.GetLootTable("StartingCards");
		EnsureStartingLootApply(startingCardsLootTable, metaManager);
	}
	
	/// <summary>
	/// Makes sure all special loot from player level up loot tables are there.
	/// </summary>
	public void EnsurePlayerLevelLoot(FMetaManager metaManager)
	{
		// Includes PlayerLevel itself, so a level-3 player gets the tables for levels 0 through 3.
		for (int ii = 0; ii <= PlayerLevel; ++ii)
		{
			FMetaProtoPlayerLevel proto = FMetaProtoPlayerLevelManager.GetProtoPlayerLevel(ii);

			// Only levels that set EnsureLootAtInit are checked again here.
			if (proto != null
				&& !String.IsNullOrEmpty(proto.LootTable)
				&& proto.EnsureLootAtInit)
			{
				FMetaLootTable levelLootTable = FMeta.LootTableManager.GetLootTable(proto.LootTable);
				if (levelLootTable != null)
					EnsureStartingLootApply(levelLootTable, metaManager);
			}
		}		
	}
	
	/// <summary>
	/// Checks if the player has won faction campaigns that need to get loot retroactively.
	/// </summary>
	public void EnsureFactionCampaignLoot(FMetaManager metaManager)
	{
		// Only a win on the third map at Normal difficulty earns the reward.
		if (GetWinsForLevel("DarkElfCampaign", "MapStoryMeetTheDarkElves003", "Normal") > 0)
		{
			FMetaLootTable darkElfCampaignRewardLootTable = FMeta.LootTableManager.GetLootTable("MeetTheDarkElvesWinRewards3");
			if (darkElfCampaignRewardLootTable != null)
				EnsureStartingLootApply(darkElfCampaignRewardLootTable, metaManager);
		}
		
		if (GetWinsForLevel("WardenCampaign", "MapStoryMeetTheWardens003", "Normal") > 0)
		{
			FMetaLootTable wardenCampaignRewardLootTable = FMeta.LootTableManager.GetLootTable("MeetTheWardensWinRewards3");
			if (wardenCampaignRewardLootTable != null)
				EnsureStartingLootApply(wardenCampaignRewardLootTable, metaManager);
		}
	}
	
	protected int GetWinsForLevel(string campaignName, string levelSetName, string difficultyName)
	{
		FLevelInfo info = GetCampaignLevelInfo(campaignName, levelSetName, difficultyName);		
		if (info == null)
			return 0;
		
		return info.Wins;
	}
	
	protected void EnsureStartingLootApply(FMetaLootTable startingLootTable, FMetaManager metaManager)
	{
		if (startingLootTable == null)
		{
			FCoreUtil.Error("EnsureStartingLootApply with null loot table");
			return;
		}
		
		List<FMetaChange> changes = new List<FMetaChange>();

		FMetaRequirementData requirements = new FMetaRequirementData();
		requirements.PlayerMeta = this;

		// A table is evaluated against the current profile, so these ensure passes rely on the
		// tables not granting what the player already has.
		startingLootTable.Evaluate(requirements, changes, FRandom.Generic);
		
		ApplyMetaChanges(changes, metaManager);
	}
	
	public void EnsureDuelChest()
	{
		// A DBID of zero or less means there is no chest; one is assigned only then, with zero
		// points and a cooldown ending now.
		if (DuelChestDBID <= 0 && FMeta.RewardChestManager != null)
		{
			FDuelChest chest = FMeta.RewardChestManager.GetRandomWeightedDuelChest(FRandom.Generic);
			if (chest == null)
				return;
			
			SetDuelChest(chest.DBID, 0, DateTime.UtcNow, 0, 0, 0, 0);
		}
	}
	
	public DuelChestState GetDuelChestState(out FDuelChest currentChest)
	{
		FRewardChestManager chestManager = FMeta.RewardChestManager;
		
		// No Chests and no manager?  Nothing to do here.
		if (chestManager == null)
		{
			currentChest = null;
			return DuelChestState.NoChest;
		}
		
		FDuelChest playerChest = chestManager.GetDuelChestByDBID(DuelChestDBID);
		
		currentChest = playerChest;
		
		if (playerChest == null)
		{
			return DuelChestState.NoChest;
		}
		
		// Chest has to cool down before player can open it.
		if (DateTime.UtcNow <= DuelChestCooldown)
		{
			return DuelChestState.Cooldown;
		}
		
		// Chest is full and has cooled down.
		if (DuelChestPoints >= playerChest.Capacity)
		{
			return DuelChestState.Complete;
		}
		
		// alright, seems like its all good!
		return DuelChestState.Normal;
	}

	public void EnsureMinimumPlayerLevel()
	{
		int prevLevel = PlayerLevel;
		
		// Right after registering, set them at level 1 for experience.
		if (prevLevel < 1)
		{
			// The full XP is taken before the level changes and is passed into the event along
			// with the delta, for example 1 going from level 0.
			int fullXP = FMetaProtoPlayerLevelManager.GetFullXPNeededForLevel(1);
			
			PlayerLevel = Math.Max(PlayerLevel, 1);
			
			FireStateChangeEvent(new FMetaChangePlayerLevel(MetaChangeVerb.SetPlayerLevel, PlayerLevel, PlayerLevel - prevLevel, NextLevelXp, fullXP));
		}
	}
	
	#endregion
	
	#region Setup
	
	public void SetupInstance()
	{
		// Each handler is removed before it is added, so calling SetupInstance more than once
		// never subscribes a handler twice.
		RandomSeedQueue.StateChangeEvent -= FireStateChangeEvent;
		RandomSeedQueue.StateChangeEvent += FireStateChangeEvent;
		
		mSimDecks.StateChangeEvent -= FireStateChangeEvent;
		mSimDecks.StateChangeEvent += FireStateChangeEvent;
		
		mSimDecks.PublicLogEvent -= FirePublicLogEvent;
		mSimDecks.PublicLogEvent += FirePublicLogEvent;
		
		Quests.StateChangeEvent -= FireStateChangeEvent;
		Quests.StateChangeEvent += FireStateChangeEvent;

		GemPass.StateChangeEvent -= FireStateChangeEvent;
		GemPass.StateChangeEvent += FireStateChangeEvent;
	}

	/// <summary>
	/// Each owned station is rebuilt under a new Guid key, so station ids from before the thaw no
	/// longer match any entry afterwards.
	/// </summary>
	public void PrepareForThaw()
	{
		// All of our station need to generate a unique ID in case they are selected for later upgrades
		if (OwnedFusionStations != null && OwnedFusionStations.Count > 0)
		{
			// Copy over the old fusion stations to a new collection with new ID's
			Dictionary<String, FFusionStation> copyOwnedFusionStations = new Dictionary<string, FFusionStation>( OwnedFusionStations.Count );
			foreach ( var fusionStation in OwnedFusionStations )
			{
				FFusionStation currentStation = fusionStation.Value;
				String newFusionStationID = Guid.NewGuid().ToString();
				copyOwnedFusionStations.Add( newFusionStationID, new FFusionStation(currentStation, newFusionStationID) );
			}

			// No need to null check, copying this collection in population
			OwnedFusionStations = copyOwnedFusionStations;
		}

		if (OwnedCraftingStations != null && OwnedCraftingStations.Count > 0)
		{
			// Copy over the old crafting stations to a new collection with new ID's
			Dictionary<String, FCraftingStation> copyOwnedCraftingStations = new Dictionary<string, FCraftingStation>( OwnedCraftingStations.Count );
			foreach ( var craftingStation in OwnedCraftingStations )
			{
				FCraftingStation currentStation = craftingStation.Value;
				String newcraftingStationID = Guid.NewGuid().ToString();
				copyOwnedCraftingStations.Add( newcraftingStationID, new FCraftingStation(currentStation, newcraftingStationID) );
			}

			OwnedCraftingStations = copyOwnedCraftingStations;
		}
	}

	#endregion

	#region BinRead

	public bool BinRead(FBinReader reader)
	{
		// Init runs first so that fields not present in older versions keep their initial values
		// instead of values left over from an earlier load.
		Init();
		
		// The version is read first and every later field is gated on it, so fields must be read
		// in exactly the order they were written; adding a field means appending it under a new
		// version check.
		BinaryVersion     = reader.ReadUInt();
		UserName          = reader.ReadString();
		
		if (BinaryVersion >= 8)
			FacebookID    = reader.ReadUlong();
		

		
		MinBuildNumber    = reader.ReadInt();
		
		Gold              = reader.ReadInt();
		Gems			  = reader.ReadInt();
		
		if (BinaryVersion >= 16)
			Ink  		  = reader.ReadInt();
		
		RankedScore       = reader.ReadInt();
		RankedSeasonID    = reader.ReadUInt();
		if (BinaryVersion >= 7)
			RankedSeasonEndOn = reader.ReadDateTime();
		
		RankedWinStreak   = reader.ReadInt();
		
		PlayerLevel       = reader.ReadInt();
		NextLevelXp       = reader.ReadInt();
		NumSessions       = reader.ReadInt();
		
		TotalLevelAttempts = reader.ReadInt();
		TotalWins          = reader.ReadInt();
		
		WonLastAttempt         = reader.ReadBool();
		CurrentLevel           = reader.ReadInt();
		LastLevelUpCelebration = reader.ReadInt();
		
		FTUEDone = reader.ReadBool();
		
		if (BinaryVersion >= 2)
			AllowSandboxIAP = reader.ReadBool();
		else
			AllowSandboxIAP = false;
		
		if (BinaryVersion >= 4)
			IgnoreDeckLimit = reader.ReadBool();
		else
			IgnoreDeckLimit = false;
		
		if (BinaryVersion >= 5)
		{
			HasLootedDarkElfStarterDeck = reader.ReadBool();
			HasLootedWardenStarterDeck  = reader.ReadBool();
		}
		else
		{
			HasLootedDarkElfStarterDeck = false;
			HasLootedWardenStarterDeck = false;
		}
		
		if (BinaryVersion >= 6)
		{
			HasLootedCouncilStarterDeck = reader.ReadBool();
		}
		else
		{
			HasLootedCouncilStarterDeck = false;
		}
		
		if (BinaryVersion >= 17) 
		{
			HasLootedRandomCraftingGems = reader.ReadBool();
			HasLootedRandomCraftingInk = reader.ReadBool();
		}
		else
		{
			HasLootedRandomCraftingGems = false;
			HasLootedRandomCraftingInk  = false;
		}
		
		if (BinaryVersion >= 8)
			NumNewCardsNotViewed = reader.ReadInt();
		else
			NumNewCardsNotViewed = 0;
		
		CreatedUtc         = reader.ReadDateTime();
		IsRegistered       = reader.ReadBool();
		SessionStartDateTime = reader.ReadDateTime();
		SessionSavedDateTime = reader.ReadDateTime();
		LastLoginGiftTime = reader.ReadDateTime();
		TotalPrizeCratesOpened = reader.ReadInt();

		RewardChestCooldown = reader.ReadStringDateTimeDictionary(false);
		PunchCardChestLastPunchTime = reader.ReadStringDateTimeDictionary(false);
		PunchCardChestLastPunchLevel = reader.ReadStringIntDictionary(false);

		if ( BinaryVersion >= 1)
			StarterPackExpiration = reader.ReadDateTime();
		else
			StarterPackExpiration = DateTime.MinValue;
		
		if (BinaryVersion >= 2)
		{
			GoldTrickleDate = reader.ReadDateTime();
			GoldTrickleDailyPayout = reader.ReadInt();
		}
		else
		{
			GoldTrickleDate = DateTime.MinValue;
			GoldTrickleDailyPayout = 0;
		}

		if (BinaryVersion >= 3)
		{
			DuelChestDBID = reader.ReadInt();
			DuelChestPoints = reader.ReadInt();
			DuelChestCooldown = reader.ReadDateTime();
		}
		else
		{
			DuelChestDBID = -1;
			DuelChestPoints = 0;
			DuelChestCooldown = DateTime.MinValue;
		}

		// This block is gated on cCurrentBinaryVersion rather than a fixed number, so the quest
		// times are only read from saves at the current version; raising that constant changes
		// which older saves carry these two values.
		if (BinaryVersion >= cCurrentBinaryVersion)
		{
			LastQuestPickTime = reader.ReadDateTime();
			LastQuestAbandonTime = reader.ReadDateTime();
		}
		else
		{
			LastQuestPickTime = DateTime.MinValue;
			LastQuestAbandonTime = DateTime.MinValue;
		}

		// Only version 14 saves hold an extra date at this spot; it is read and dropped so the
		// fields after it stay aligned.
		if( BinaryVersion == 14 )
		{
			reader.ReadDateTime();
		}

		if (BinaryVersion >= 15)
		{
			RewardVideoData = reader.ReadStringBinaryObjectDictionary<FRewardVideoPlacementData>(false, false);
		}
		
		// This runs before the seed queue and the event hookups are read, so any state change
		// event it fires goes to whatever handlers exist at this point.
		EnsureMinimumPlayerLevel();

		RandomSeedQueue = (FRandomSeedQueue)reader.ReadBinaryObject<FRandomSeedQueue>(false);
		
		ServerTunedVariables = reader.ReadStringBinaryObjectDictionary<FServerTunedVariable>(false, false);
		ExperimentVariants = reader.ReadStringBinaryObjectDictionary<FExperimentVariant>(false, false);

		mCards      = reader.ReadStringIntDictionary(false);
		mShards     = reader.ReadStringIntDictionary(false);
		mSeals      = reader.ReadIntIntDictionary(false);
		mEggs       = reader.ReadIntIntDictionary(false);
		mPacks      = reader.ReadBinaryObjectList<FPlayerPack>(false, false);
		
		mCampaignLevels = reader.ReadStringBinaryObjectDictionary<FLevelGroupInfo>(false, false);
		mChallengeLevels = reader.ReadStringBinaryObjectDictionary<FLevelGroupInfo>(false, false);
		
		Quests = (FQuests)reader.ReadBinaryObject<FQuests>(false);
		
		UnlockedPlayerFeatures = (PlayerFeatures)reader.ReadUlong();
		ForcedFlowProgress = (FlowProgress)reader.ReadUlong();
		
		UnlockedAvatars = FMeta.AvatarManager.DBIDsToNames(reader.ReadIntList(false));
		FMetaProtoAvatar protoAvatar = FMeta.AvatarManager.GetProtoAvatar(reader.ReadInt());
		// An avatar id that does not resolve leaves CurrentAvatar as an empty string, not the
		// default avatar.
		if (protoAvatar == null)
		{
			CurrentAvatar = "";
		}
		else
		{
			CurrentAvatar = protoAvatar.Name;
		}
		UnlockedVanityCrystals = reader.ReadIntList(false);

		if (BinaryVersion >= 13)
		{
			int currentVanityCrystalDBID = reader.ReadInt();
			// A saved current crystal that is not in the unlocked list falls back to the default
			// rather than being trusted.
			if (UnlockedVanityCrystals.Contains(currentVanityCrystalDBID))
				CurrentVanityCrystalDBID = currentVanityCrystalDBID;
			else
				CurrentVanityCrystalDBID = FMeta.VanityManager.GetDefaultVanityCrystalDBID();
		}

		OwnedFusionStations = reader.ReadStringBinaryObjectDictionary<FFusionStation>(false, false);
		OwnedCraftingStations = reader.ReadStringBinaryObjectDictionary<FCraftingStation>(false, false);
		
		UnlockedTaunts = FMeta.TauntManager.DBIDsToNames(reader.ReadIntList(false));

		mSimDecks = reader.ReadBinaryObject<FSimDeckCollection>(false);

		if (BinaryVersion >= 18)
		{
			mVanityOptionsOwned = reader.ReadIntList(false);
		}

		if (BinaryVersion >= 19)
		{
			MigrationStep = reader.ReadUlong();
		}

		if (BinaryVersion >= 20)
		{
			mVanityOptions = reader.ReadIntIntDictionary(false);
		}
		else if (BinaryVersion >= 9)
		{
			// Read Vanity Options.
			reader.ReadIntStringDictionary(false);
		}

		if (BinaryVersion >= 2)
		{
			NewThingCollection = reader.ReadBinaryObject<FNewThingCollection>(true);
		}

		if (BinaryVersion >= 10)
		{
			mCardsEarned = reader.ReadIntIntDictionary(false);
		}

		if (BinaryVersion >= 11)
		{
			GemPass = reader.ReadBinaryObject<FGemPass>(false);
		}

		// Handlers are attached again here because the seed queue, decks, quests and gem pass were
		// all replaced by freshly read objects above.
		SetupInstance();
		
		// Remove old cards that are no longer retrievable from the database. No real need to store these.
		if (mCards != null)
		{
			var newCards = new Dictionary<string, int>();
			
			foreach (var kvp in mCards)
			{
				FSimProtoCard proto = FSimProtoCardManager.GetProtoCard(kvp.Key);
				if (proto != null)
					newCards.Add(kvp.Key, kvp.Value);
			}
			
			mCards = newCards;
		}

		return true;
	}
	#endregion
}
