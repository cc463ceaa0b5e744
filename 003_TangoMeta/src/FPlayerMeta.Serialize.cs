using System;
using System.Collections.Generic;
using System.Xml;
using TangoMeta;
using TangoSim;

public partial class FPlayerMeta : IBinReadWrite {
    /// <summary>
    /// Builds the whole profile as one XML tree under a "TangoMetaState" root stamped with
    /// CurrentVersion. Deserialize reads that stamp and resets inventory when it is at or below
    /// cResetInventoryVersion, so CurrentVersion must change whenever the saved layout changes
    /// incompatibly.
    /// </summary>
    public void SerializeToDocument(out XmlDocument doc) {
        XmlElement root = FCoreUtil.CreateXmlDoc("TangoMetaState", "Version", CurrentVersion);

        // The seed queue is written every time, but Deserialize reads it back only on the
        // non-reset path.
        RandomSeedQueue.Save(root, "SeedQueue");

        root.AddChild("UserName", UserName);
        root.AddChild("FacebookID", FacebookID);
        root.AddChild("MinBuildNumber", MinBuildNumber);
        root.AddChild("Gold", Gold);
        root.AddChild("Gems", Gems);
        root.AddChild("Ink", Ink);
        root.AddChild("RankedScore", RankedScore);
        // RankedSeasonID is cast to ulong here. Deserialize reads "RankedSeason" back using the
        // field's own type as the default, so both sides must stay readable as the same number.
        root.AddChild("RankedSeason", (ulong)RankedSeasonID);
        root.AddChild("RankedWinStreak", RankedWinStreak);
        root.AddChild("RankedSeasonEndOn", RankedSeasonEndOn);
        // Level and XP are stored as attributes of one "PlayerLevel" element. Deserialize applies
        // them together through SetPlayerLevelAndXP rather than as two separate fields.
        root.AddChild(
            "PlayerLevel", null, "Current", PlayerLevel,
            "NextLevelXp", NextLevelXp
        );
        root.AddChild("NumSessions", NumSessions);
        root.AddChild("TotalLevelAttempts", TotalLevelAttempts);
        root.AddChild("TotalWins", TotalWins);
        root.AddChild("WonLastAttempt", WonLastAttempt);
        root.AddChild("CurrentLevel", CurrentLevel);
        root.AddChild("LastLevelUpCelebration", LastLevelUpCelebration);
        root.AddChild("FTUEDone", FTUEDone);
        root.AddChild("AllowSandboxIAP", AllowSandboxIAP);
        root.AddChild("IgnoreDeckLimit", IgnoreDeckLimit);
        root.AddChild("HasLootedDarkElfStarterDeck", HasLootedDarkElfStarterDeck);
        root.AddChild("HasLootedWardenStarterDeck", HasLootedWardenStarterDeck);
        root.AddChild("HasLootedCouncilStarterDeck", HasLootedCouncilStarterDeck);
        root.AddChild("NumNewCardsNotViewed", NumNewCardsNotViewed);
        root.AddChild("CreatedUtc", CreatedUtc);
        root.AddChild("IsRegistered", IsRegistered);

        root.AddChild("SessionStartDateTime", SessionStartDateTime);
        root.AddChild("SessionSavedDateTime", SessionSavedDateTime);

        root.AddChild("LastLoginGiftTime", LastLoginGiftTime);

        root.AddChild("TotalPrizeCratesOpened", TotalPrizeCratesOpened);

        // The date dictionaries are written as ticks with Key/Value attributes inside "Entry"
        // elements. GetChildDictDateTimeTicks reads them back with the same Key/Value names, so
        // those names must match on both sides.
        root.AddChildDictDateTimeTicks("RewardChestCooldown", RewardChestCooldown, "Key", "Value", "Entry");
        root.AddChildDictDateTimeTicks("PunchCardChestLastPunchTime", PunchCardChestLastPunchTime, "Key", "Value", "Entry");

        root.AddChildList("foo", new List<CardAvailableInfo>(), "Entry");

        root.AddChildDict("PunchCardChestLastPunchLevel", PunchCardChestLastPunchLevel, "Key", "Value", "Entry");
        root.AddChild("StarterPackExpiration", StarterPackExpiration);

        root.AddChild("GoldTrickleDate", GoldTrickleDate);
        root.AddChild("GoldTrickleDailyPayout", GoldTrickleDailyPayout);

        root.AddChild("DuelChestDBID", DuelChestDBID);
        root.AddChild("DuelChestPoints", DuelChestPoints);
        root.AddChild("DuelChestCooldown", DuelChestCooldown);

        root.AddChild("LastQuestPickTime", LastQuestPickTime);
        root.AddChild("LastQuestAbandonTime", LastQuestAbandonTime);

        root.AddChildDict("RewardVideoData", RewardVideoData, "Key", "Value", "Entry");
        root.AddChild("MigrationStep", MigrationStep);

        // The gem pass is written only when one exists, so a missing "GemPass" element means the
        // player has no pass.
        SerializeGemPass(root);

        SerializeServerTunedVariables(root, "ServerTunedVariables");
        SerializeExperimentVariants(root, "ExperimentVariants");

        // Each collection writer below skips its element entirely when the collection is null or
        // empty. The loaders therefore treat a missing element as an empty collection.
        SerializeCards(root, "Cards");
        SerializeCardsEarned(root, "CardsEarned");
        SerializeShards(root, "Shards");
        SerializeSeals(root, "Seals");
        SerializeEggs(root, "Eggs");
        SerializePacks(root, "Packs");
        SerializeCampaignLevels(root);
        SerializeChallengeLevels(root);
        Quests.Serialize(root);
        SerializeUnlockedPlayerFeatures(root);
        SerializeForcedFlowProgress(root);
        SerializeUnlockedAvatars(root);
        SerializeVanity(root);
        SerializeOwnedFusionStations(root);
        SerializeOwnedCraftingStations(root);
        SerializeUnlockedTaunts(root);

        SaveGameRecords(root);
        mSimDecks.SaveXml(root, "SimDecks");
        SerializeVanityOptionsOwned(root, "VanityOptionsOwned");
        SerializeVanityOptions(root, "VanityOptions");
        NewThingCollection.SaveXml(root, "NewThings");

        doc = root.OwnerDocument;
    }

    /// <summary>
    /// Wraps SerializeToDocument and turns the finished document into the string form that
    /// Deserialize(string) accepts.
    /// </summary>
    public void SerializeToString(out string xml) {
        XmlDocument doc;
        SerializeToDocument(out doc);
        xml = doc.DocumentElement.ConvertDocToString(true);
    }


    /// <summary>
    /// Each value is stored as a base64 binary blob in a "Value" attribute, keyed by its "Name".
    /// The loader adds entries with Dictionary.Add, so duplicate names in a document would throw on
    /// load.
    /// </summary>
    protected void SerializeServerTunedVariables(XmlElement parent, string nodeName) {
        if (ServerTunedVariables == null || ServerTunedVariables.Count <= 0) {
            return;
        }

        XmlElement root = parent.AddChild(nodeName);

        foreach (KeyValuePair<string, FServerTunedVariable> kvp in ServerTunedVariables) {
            string valueStringBase64 = FBinWriter.SerializeToBase64(kvp.Value);
            root.AddChild(
                "STV", null,
                "Name", kvp.Key,
                "Value", valueStringBase64
            );
        }
    }

    protected void SerializeExperimentVariants(XmlElement parent, string nodeName) {
        if (parent == null) {
            return;
        }

        if (string.IsNullOrEmpty(nodeName)) {
            return;
        }

        if (ExperimentVariants != null && ExperimentVariants.Count > 0) {
            XmlElement root = parent.AddChild(nodeName);
            if (root == null) {
                return;
            }

            // Null keys or values are skipped, so a bad entry drops only that one variant.
            foreach (KeyValuePair<string, FExperimentVariant> kvp in ExperimentVariants) {
                if (kvp.Key == null || kvp.Value == null) {
                    continue;
                }

                // The try is per entry, so one variant that fails to serialize is logged and left
                // out while the others are still written.
                try {
                    string valueStringBase64 = FBinWriter.SerializeToBase64(kvp.Value);
                    if (string.IsNullOrEmpty(valueStringBase64)) {
                        FCoreUtil.Error("SerializeExperimentVariants() - Variant serialized to null or empty base64 string.");
                        continue;
                    }

                    root.AddChild(
                        "ExperimentVariant", null,
                        "Name", kvp.Key,
                        "Value", valueStringBase64
                    );
                } catch {
                    FCoreUtil.Error("SerializeExperimentVariants() - Exception thrown by FBinWriter.SerializeToBase64");
                }
            }
        }
    }

    /// <summary>
    /// With FSim.WriteCardNames set, cards are written by name. Otherwise they are written by DBID,
    /// and any name that has no proto card is silently left out of the save. DeserializeCards
    /// accepts either form.
    /// </summary>
    protected void SerializeCards(XmlElement parent, string nodeName) {
        if (mCards != null && mCards.Count > 0) {
            XmlElement cardsNode = parent.AddChild(nodeName);
            foreach (KeyValuePair<string, int> kvp in mCards) {
                if (FSim.WriteCardNames) {
                    cardsNode.AddChild("Card", null, "Name", kvp.Key, "Quantity", kvp.Value);
                }
                else {
                    FSimProtoCard protoCard = FSimProtoCardManager.GetProtoCard(kvp.Key);
                    if (protoCard != null) {
                        cardsNode.AddChild("Card", null, "DBID", protoCard.DBID, "Quantity", kvp.Value);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Earned cards are keyed by DBID. Entries whose DBID has no proto card are dropped from the
    /// save, and the name is added only as an extra attribute when names are being written.
    /// </summary>
    protected void SerializeCardsEarned(XmlElement parent, string nodeName) {
        if (mCardsEarned != null && mCardsEarned.Count > 0) {
            XmlElement cardsNode = parent.AddChild(nodeName);
            foreach (KeyValuePair<int, int> kvp in mCardsEarned) {
                FSimProtoCard protoCard = FSimProtoCardManager.GetProtoCardByDBID((int)kvp.Key);
                if (protoCard == null) {
                    continue;
                }

                if (FSim.WriteCardNames) {
                    cardsNode.AddChild("Card", null, "DBID", kvp.Key, "Name", protoCard.Name, "Quantity", kvp.Value);
                }
                else {
                    cardsNode.AddChild("Card", null, "DBID", kvp.Key, "Quantity", kvp.Value);
                }
            }
        }
    }

    protected void SerializeVanityOptionsOwned(XmlElement parent, string nodeName) {
        if (mVanityOptionsOwned != null && mVanityOptionsOwned.Count > 0) {
            XmlElement cardsNode = parent.AddChild(nodeName);
            for (int i = 0; i < mVanityOptionsOwned.Count; ++i) {
                cardsNode.AddChild("VanityOptionOwned", null, "VanityDBID", mVanityOptionsOwned[i]);
            }
        }
    }

    protected void SerializeVanityOptions(XmlElement parent, string nodeName) {
        if (mVanityOptions != null && mVanityOptions.Count > 0) {
            XmlElement cardsNode = parent.AddChild(nodeName);
            foreach (var kvp in mVanityOptions) {
                cardsNode.AddChild("VanityOption", null, "CardDBID", kvp.Key, "OptionDBID", kvp.Value);
            }
        }
    }

    /// <summary>
    /// Shards follow the same name-or-DBID rule as cards, so a shard with an unknown name is
    /// dropped when writing DBIDs.
    /// </summary>
    protected void SerializeShards(XmlElement parent, string nodeName) {
        if (mShards != null && mShards.Count > 0) {
            XmlElement shardsNode = parent.AddChild(nodeName);
            foreach (KeyValuePair<string, int> kvp in mShards) {
                if (FSim.WriteCardNames) {
                    shardsNode.AddChild("Card", null, "Name", kvp.Key, "Quantity", kvp.Value);
                }
                else {
                    FSimProtoCard protoCard = FSimProtoCardManager.GetProtoCard(kvp.Key);
                    if (protoCard != null) {
                        shardsNode.AddChild("Card", null, "DBID", protoCard.DBID, "Quantity", kvp.Value);
                    }
                }

            }
        }
    }

    protected void SerializeSeals(XmlElement parent, string nodeName) {
        if (mSeals != null && mSeals.Count > 0) {
            XmlElement node = parent.AddChild(nodeName);
            foreach (KeyValuePair<int, int> kvp in mSeals) {
                node.AddChild("Seal", null, "RarityDBID", kvp.Key, "Quantity", kvp.Value);
            }
        }
    }

    protected void SerializeEggs(XmlElement parent, string nodeName) {
        if (mEggs != null && mEggs.Count > 0) {
            XmlElement node = parent.AddChild(nodeName);
            foreach (KeyValuePair<int, int> kvp in mEggs) {
                node.AddChild("Egg", null, "RarityDBID", kvp.Key, "Quantity", kvp.Value);
            }
        }
    }

    /// <summary>
    /// Packs are written with their name and seed, so the same pack contents can be recreated from
    /// the seed.
    /// </summary>
    protected void SerializePacks(XmlElement parent, string nodeName) {
        if (mPacks != null && mPacks.Count > 0) {
            XmlElement packsNode = parent.AddChild("Packs");
            for (int i = 0; i < mPacks.Count; ++i) {
                FPlayerPack pack = mPacks[i];
                packsNode.AddChild("Pack", null, "Name", pack.Name, "Seed", pack.Seed);
            }
        }
    }

    protected void SerializeCampaignLevels(XmlElement parent) {
        if (mCampaignLevels != null && mCampaignLevels.Count > 0) {
            XmlElement node = parent.AddChild("CampaignLevels");
            foreach (KeyValuePair<string, FLevelGroupInfo> kvp in mCampaignLevels) {
                XmlElement cardsNode = node.AddChild("Campaign", null, "Name", kvp.Key);
                kvp.Value.Serialize(cardsNode);
            }
        }
    }

    protected void SerializeChallengeLevels(XmlElement parent) {
        if (mChallengeLevels != null && mChallengeLevels.Count > 0) {
            XmlElement node = parent.AddChild("ChallengeLevels");
            foreach (KeyValuePair<string, FLevelGroupInfo> kvp in mChallengeLevels) {
                XmlElement cardsNode = node.AddChild("Challenge", null, "Name", kvp.Key);
                kvp.Value.Serialize(cardsNode);
            }
        }
    }

    /// <summary>
    /// Each flag set in UnlockedPlayerFeatures is written by its enum member name. A zero-valued
    /// member never matches the bit test, so it is never written. A combined member whose bits are
    /// all set is written alongside its single flags.
    /// </summary>
    protected void SerializeUnlockedPlayerFeatures(XmlElement parent) {
        XmlElement commonPlayerFeatures = parent.AddChild("UnlockedPlayerFeatures");
        ulong tempFeatures = (ulong)UnlockedPlayerFeatures;

        Array featureValues = Enum.GetValues(typeof(PlayerFeatures));
        foreach (var value in featureValues) {
            // The ulong cast assumes the enum's values fit in 64 bits. For example, flags 1|4
            // produce two "Feature" elements.
            if ((tempFeatures & (ulong)value) != 0) {
                commonPlayerFeatures.AddChild("Feature", value.ToString());
            }
        }
    }

    /// <summary>
    /// Uses the same bitmask-to-names scheme as UnlockedPlayerFeatures, applied to FlowProgress.
    /// </summary>
    protected void SerializeForcedFlowProgress(XmlElement parent) {
        XmlElement unlockedFlows = parent.AddChild("ForcedFlowProgress");
        ulong tempFlows = (ulong)ForcedFlowProgress;

        Array featureValues = Enum.GetValues(typeof(FlowProgress));
        foreach (var value in featureValues) {
            if ((tempFlows & (ulong)value) != 0) {
                unlockedFlows.AddChild("FlowProgress", value.ToString());
            }
        }
    }

    /// <summary>
    /// This is always written, even when empty. CurrentAvatar is a sibling of the list, not a child
    /// of it.
    /// </summary>
    protected void SerializeUnlockedAvatars(XmlElement parent) {
        XmlElement unlockedAvatars = parent.AddChild("UnlockedAvatars");
        for (int i = 0; i < UnlockedAvatars.Count; ++i) {
            unlockedAvatars.AddChild("Avatar", UnlockedAvatars[i]);
        }

        parent.AddChild("CurrentAvatar", CurrentAvatar);
    }

    protected void SerializeVanity(XmlElement parent) {
        XmlElement unlockedVanity = parent.AddChild("UnlockedVanityCrystals");
        for (int i = 0; i < UnlockedVanityCrystals.Count; ++i) {
            unlockedVanity.AddChild("VanityCrystal", UnlockedVanityCrystals[i]);
        }

        parent.AddChild("CurrentVanityCrystal", CurrentVanityCrystalDBID);
    }

    /// <summary>
    /// Stations with zero uses, and null stations, are not saved, so they come back absent after a
    /// load rather than with zero uses.
    /// </summary>
    protected void SerializeOwnedFusionStations(XmlElement parent) {
        XmlElement ownedFusionNode = parent.AddChild("OwnedFusionStation");

        foreach (var kvp in OwnedFusionStations) {
            FFusionStation station = kvp.Value;

            if (station != null && station.Uses != 0) {
                station.SaveXml(ownedFusionNode);
            }
        }
    }

    protected void SerializeOwnedCraftingStations(XmlElement parent) {
        XmlElement ownedCraftingNode = parent.AddChild("OwnedCraftingStation");

        foreach (var kvp in OwnedCraftingStations) {
            FCraftingStation station = kvp.Value;

            if (station != null && station.Uses != 0) {
                station.SaveXml(ownedCraftingNode);
            }
        }
    }

    protected void SerializeUnlockedTaunts(XmlElement parent) {
        XmlElement unlockedTaunts = parent.AddChild("UnlockedTaunts");

        for (int i = 0; i < UnlockedTaunts.Count; ++i) {
            unlockedTaunts.AddChild("Taunt", UnlockedTaunts[i]);
        }
    }

    /// <summary>
    /// Writes the claimed flags in DayPeriods order, one "Claimed" element per period. The position
    /// of each element is its day index, so their order must be preserved.
    /// </summary>
    protected void SerializeGemPass(XmlElement parent) {
        if (GemPass == null) {
            return;
        }

        XmlElement gemPassElement = parent.AddChild("GemPass");
        gemPassElement.AddChild("ID", GemPass.ID);
        gemPassElement.AddChild("PassType", (int)GemPass.PassType);
        gemPassElement.AddChild("StartTime", GemPass.StartTime);
        gemPassElement.AddChild("HasShownRepurchaseFlow", GemPass.HasShownRepurchaseFlow);
        gemPassElement.AddChild("DBID", (ulong)GemPass.DBID);

        XmlElement claimedDaysElement = gemPassElement.AddChild("ClaimedDays");
        foreach (bool claimed in GemPass.DayPeriods) {
            claimedDaysElement.AddChild("Claimed", claimed);
        }
    }

    /// <summary>
    /// A null string leaves the current state untouched and HaveLoadedState unchanged. Malformed
    /// XML throws from LoadXml before any state is changed.
    /// </summary>
    public void Deserialize(string xml) {
        if (xml == null) {
            return;
        }

        XmlDocument doc = new XmlDocument();
        doc.LoadXml(xml);

        // State-change events are off while fields are being rebuilt, so listeners never see a
        // half-loaded profile. If the inner load throws, events stay disabled and HaveLoadedState
        // is not set.
        EnableStateChangeEvents(false);
        Deserialize(doc);
        EnableStateChangeEvents(true);
        HaveLoadedState = true;
    }

    public void Deserialize(XmlDocument doc) {
        // Init resets to defaults first. Every read below falls back to the freshly initialized
        // value when its element is missing.
        Init();

        XmlElement root = doc.DocumentElement;
        // A document with no Version attribute counts as version 0 and therefore goes down the
        // inventory-reset path below.
        Version = (int)root.GetAttrib("Version", 0);

        UserName = root.GetChildValue("UserName", UserName);
        FacebookID = root.GetChildValue("FacebookID", FacebookID);
        MinBuildNumber = root.GetChildValue("MinBuildNumber", MinBuildNumber);
        Gold = root.GetChildValue("Gold", Gold);
        Gems = root.GetChildValue("Gems", Gems);
        Ink = root.GetChildValue("Ink", Ink);

        // Mana and Dust are read here only if present; SerializeToDocument never writes them.
        Mana = root.GetChildValue("Mana", Mana);
        Dust = root.GetChildValue("Dust", Dust);

        RankedScore = root.GetChildValue("RankedScore", RankedScore);
        RankedSeasonID = root.GetChildValue("RankedSeason", RankedSeasonID);
        RankedSeasonEndOn = root.GetChildValue("RankedSeasonEndOn", RankedSeasonEndOn, FTimeUtil.kUnspecified);
        RankedWinStreak = root.GetChildValue("RankedWinStreak", RankedWinStreak);


        FTUEDone = root.GetChildValue("FTUEDone", FTUEDone);
        AllowSandboxIAP = root.GetChildValue("AllowSandboxIAP", AllowSandboxIAP);
        IgnoreDeckLimit = root.GetChildValue("IgnoreDeckLimit", IgnoreDeckLimit);
        HasLootedDarkElfStarterDeck = root.GetChildValue("HasLootedDarkElfStarterDeck", HasLootedDarkElfStarterDeck);
        HasLootedWardenStarterDeck = root.GetChildValue("HasLootedWardenStarterDeck", HasLootedWardenStarterDeck);
        HasLootedCouncilStarterDeck = root.GetChildValue("HasLootedCouncilStarterDeck", HasLootedCouncilStarterDeck);
        NumNewCardsNotViewed = root.GetChildValue("NumNewCardsNotViewed", NumNewCardsNotViewed);
        // These fields default to fixed values instead of their current ones, so a missing element
        // always gives 0 or false.
        NumSessions = root.GetChildValue("NumSessions", 0);
        WonLastAttempt = root.GetChildValue("WonLastAttempt", false);
        CurrentLevel = root.GetChildValue("CurrentLevel", 0);
        LastLevelUpCelebration = (int)root.GetChildValue("LastLevelUpCelebration", LastLevelUpCelebration);

        // A missing session time becomes the load time, not MinValue, so elapsed-time checks start
        // from now.
        SessionStartDateTime = root.GetChildValue(
            "SessionStartDateTime",
            DateTime.UtcNow, FTimeUtil.kUnspecified
        );
        SessionSavedDateTime = root.GetChildValue(
            "SessionSavedDateTime",
            DateTime.UtcNow, FTimeUtil.kUnspecified
        );

        LastLoginGiftTime = root.GetChildValue(
            "LastLoginGiftTime",
            DateTime.MinValue, FTimeUtil.kUnspecified
        );

        RewardChestCooldown = root.GetChildDictDateTimeTicks("RewardChestCooldown", "Key", "Value");
        PunchCardChestLastPunchTime = root.GetChildDictDateTimeTicks("PunchCardChestLastPunchTime", "Key", "Value");
        PunchCardChestLastPunchLevel = root.GetChildDictInt("PunchCardChestLastPunchLevel", "Key", "Value");
        StarterPackExpiration = root.GetChildValue("StarterPackExpiration", DateTime.MinValue, FTimeUtil.kUnspecified);

        GoldTrickleDate = root.GetChildValue("GoldTrickleDate", DateTime.MinValue, FTimeUtil.kUnspecified);
        GoldTrickleDailyPayout = root.GetChildValue("GoldTrickleDailyPayout", 0);

        DuelChestDBID = root.GetChildValue("DuelChestDBID", DuelChestDBID);
        DuelChestPoints = root.GetChildValue("DuelChestPoints", DuelChestPoints);
        DuelChestCooldown = root.GetChildValue("DuelChestCooldown", DuelChestCooldown, FTimeUtil.kUnspecified);

        LastQuestPickTime = root.GetChildValue("LastQuestPickTime", LastQuestPickTime, FTimeUtil.kUnspecified);
        LastQuestAbandonTime = root.GetChildValue("LastQuestAbandonTime", LastQuestAbandonTime, FTimeUtil.kUnspecified);

        RewardVideoData = root.GetChildDictFRewardVideoPlacementData("RewardVideoData", "Key", "Value");
        MigrationStep = root.GetChildValue("MigrationStep", MigrationStep);

        // The same DateTime value is used as the default and in the later comparison. If the two
        // are equal, "CreatedUtc" was absent from the document.
        DateTime timeStamp = DateTime.UtcNow;
        CreatedUtc = root.GetChildValue("CreatedUtc", timeStamp, FTimeUtil.kUtc);
        IsRegistered = root.GetChildValue("IsRegistered", IsRegistered);

        TotalPrizeCratesOpened = root.GetChildValue("TotalPrizeCratesOpened", 0);


        {
            // The current level and XP are used as defaults, so a missing attribute keeps the
            // value that Init set.
            XmlElement levelNode = root.GetChild("PlayerLevel");
            if (levelNode != null) {
                SetPlayerLevelAndXP(
                    levelNode.GetAttrib("Current", PlayerLevel),
                    levelNode.GetAttrib("NextLevelXp", NextLevelXp)
                );
            }
        }
        // This runs after the load so that a missing or too-low saved level is raised to the
        // minimum.
        EnsureMinimumPlayerLevel();

        DeserializeServerTunedVariables(root, "ServerTunedVariables");
        DeserializeExperimentVariants(root, "ExperimentVariants");
        DeserializeCards(root, "Cards");
        DeserializeCardsEarned(root, "CardsEarned");
        DeserializeShards(root, "Shards");
        DeserializeSeals(root, "Seals");
        DeserializeEggs(root, "Eggs");
        DeserializePacks(root, "Packs");
        DeserializeCampaignLevels(root);
        DeserializeChallengeLevels(root);
        DeserializeGemPass(root);
        Quests.Deserialize(root);
        DeserializeUnlockedPlayerFeatures(root);
        DeserializeForcedFlowProgress(root);
        DeserializeUnlockedAvatars(root);
        DeserializeVanity(root);
        DeserializeOwnedFusionStations(root);
        DeserializeOwnedCraftingStations(root);
        DeserializeUnlockedTaunts(root);
        LoadGameRecords(root);
        mSimDecks.LoadXml(root, "SimDecks");
        DeserializeVanityOptionsOwned(root, "VanityOptionsOwned");
        DeserializeVanityOptions(root, "VanityOptions");
        NewThingCollection.LoadXml(root, "NewThings");

        // A profile without a creation time gets one now and is flagged so that the new timestamp
        // is persisted.
        if (CreatedUtc == timeStamp) {// Did not exist before. Save.
            MarkForPersist();
        }

        // Old saves keep currencies and flags but have their inventory rebuilt by
        // PopulateDefaultState. In that case the saved seed queue and SetupInstance are skipped.
        if (Version <= cResetInventoryVersion) {
            FCoreUtil.Log(StdUtil.Format("Old player meta version ({0}), resetting inventory.", Version));
            CurrentLevel = 0;
            PopulateDefaultState();
        }
        else {
            RandomSeedQueue.Load(root, "SeedQueue");
            SetupInstance();
        }
    }

    /// <summary>
    /// The dictionary is replaced on every load, so variables from a previous profile never carry
    /// over. Entries are not validated; a missing attribute or bad base64 is handed straight to Add
    /// and DeserializeBase64.
    /// </summary>
    protected void DeserializeServerTunedVariables(XmlElement root, string nodeName) {
        ServerTunedVariables = new Dictionary<string, FServerTunedVariable>();

        XmlElement stvNode = root.GetChild(nodeName);
        if (stvNode == null) {
            return;
        }

        foreach (XmlNode child in stvNode.ChildNodes) {
            if (child.NodeType == XmlNodeType.Element) {
                XmlElement element = child as XmlElement;
                string nameString = element.GetAttrib("Name", null);
                string valueStringBase64 = element.GetAttrib("Value", null);
                FServerTunedVariable valueBase64 = FBinReader.DeserializeBase64<FServerTunedVariable>(valueStringBase64);
                ServerTunedVariables.Add(nameString, valueBase64);
            }
        }
    }

    /// <summary>
    /// Unlike server tuned variables, each bad entry here is logged and skipped, and the load
    /// carries on.
    /// </summary>
    protected void DeserializeExperimentVariants(XmlElement root, string nodeName) {
        ExperimentVariants = new Dictionary<string, FExperimentVariant>();

        if (root == null) {
            return;
        }

        if (string.IsNullOrEmpty(nodeName)) {
            return;
        }

        XmlElement experimentVariantsNode = root.GetChild(nodeName);
        if (experimentVariantsNode == null) {
            return;
        }

        if (experimentVariantsNode.ChildNodes == null) {
            return;
        }

        foreach (XmlNode child in experimentVariantsNode.ChildNodes) {
            if (child == null) {
                continue;
            }

            if (child.NodeType != XmlNodeType.Element) {
                continue;
            }

            XmlElement element = child as XmlElement;
            string nameString = element.GetAttrib("Name", null);
            if (string.IsNullOrEmpty(nameString)) {
                FCoreUtil.Error("DeserializeExperimentVariants() - nameString is null or empty.");
                continue;
            }

            string valueStringBase64 = element.GetAttrib("Value", null);
            if (string.IsNullOrEmpty(valueStringBase64)) {
                FCoreUtil.Error("DeserializeExperimentVariants() - valueStringBase64 is null or empty.");
                continue;
            }

            try {
                FExperimentVariant experimentVariant = FBinReader.DeserializeBase64<FExperimentVariant>(valueStringBase64);
                if (experimentVariant == null) {
                    FCoreUtil.Error("DeserializeExperimentVariants() - DeserializeBase64 returned a null experimentVariant.");
                    continue;
                }

                // Add throws on a duplicate name. That throw is caught below, so the first entry
                // with that name wins.
                ExperimentVariants.Add(nameString, experimentVariant);
            } catch {
                FCoreUtil.Error("DeserializeExperimentVariants() - Exception thrown by FBinReader.DeserializeBase64");
            }
        }
    }

    /// <summary>
    /// Each entry is resolved by "Name" first, falling back to "DBID", so saves written in either
    /// mode can be loaded. A DBID with no proto card is skipped.
    /// </summary>
    protected void DeserializeCards(XmlElement root, string nodeName) {
        mCards = new Dictionary<string, int>();

        XmlElement cardsNode = root.GetChild(nodeName);
        if (cardsNode == null) {
            return;
        }

        foreach (XmlNode child in cardsNode.ChildNodes) {
            if (child.NodeType == XmlNodeType.Element) {
                XmlElement cardDefNode = child as XmlElement;
                string name = cardDefNode.GetAttrib("Name", (string)null);
                if (name == null) {
                    int dbID = cardDefNode.GetAttrib("DBID", -1);
                    if (dbID >= 0) {
                        FSimProtoCard protoCard = FSimProtoCardManager.GetProtoCardByDBID(dbID);
                        if (protoCard == null) {
                            continue;
                        }
                        else {
                            name = protoCard.Name;
                        }

                    }
                }

                int quantity = 0;
                // A quantity is stored only when the attribute parses and the name maps to a known
                // proto card. A later duplicate overwrites an earlier one.
                if (cardDefNode.GetAttrib("Quantity", ref quantity) && FSimProtoCardManager.GetProtoCard(name) != null) {
                    mCards[name] = quantity;
                }
            }
        }
    }
}
