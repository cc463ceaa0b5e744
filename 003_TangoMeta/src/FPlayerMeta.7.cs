using System;
using System.Collections.Generic;
using TangoMeta;
using TangoSim;

public partial class FPlayerMeta : IBinReadWrite
{
  /// <summary>
  /// Field order here is the stream format; a reader must consume the same fields in the same
  /// order, so inserting, removing or reordering a write means bumping cCurrentBinaryVersion.
  /// </summary>
  public void BinWrite(FBinWriter writer)
  {
    // The version goes first so a reader can pick the matching layout before touching any other
    // field.
    writer.Write(cCurrentBinaryVersion);
    writer.Write(UserName);
    writer.Write(FacebookID);
    writer.Write(MinBuildNumber);
    writer.Write(Gold);
    writer.Write(Gems);
    writer.Write(Ink);
    writer.Write(RankedScore);
    writer.Write(RankedSeasonID);
    writer.Write(RankedSeasonEndOn);
    writer.Write(RankedWinStreak);
    writer.Write(PlayerLevel);
    writer.Write(NextLevelXp);
    writer.Write(NumSessions);
    writer.Write(TotalLevelAttempts);
    writer.Write(TotalWins);
    writer.Write(WonLastAttempt);
    writer.Write(CurrentLevel);
    writer.Write(LastLevelUpCelebration);
    writer.Write(FTUEDone);
    writer.Write(AllowSandboxIAP);
    writer.Write(IgnoreDeckLimit);
    writer.Write(HasLootedDarkElfStarterDeck);
    writer.Write(HasLootedWardenStarterDeck);
    writer.Write(HasLootedCouncilStarterDeck);
    writer.Write(HasLootedRandomCraftingGems);
    writer.Write(HasLootedRandomCraftingInk);
    writer.Write(NumNewCardsNotViewed);
    writer.Write(CreatedUtc);
    writer.Write(IsRegistered);
    writer.Write(SessionStartDateTime);
    writer.Write(SessionSavedDateTime);
    writer.Write(LastLoginGiftTime);
    writer.Write(TotalPrizeCratesOpened);
    writer.Write(RewardChestCooldown);
    writer.Write(PunchCardChestLastPunchTime);
    writer.Write(PunchCardChestLastPunchLevel);
    writer.Write(StarterPackExpiration);
    writer.Write(GoldTrickleDate);
    writer.Write(GoldTrickleDailyPayout);
    writer.Write(DuelChestDBID);
    writer.Write(DuelChestPoints);
    writer.Write(DuelChestCooldown);
    writer.Write(LastQuestPickTime);
    writer.Write(LastQuestAbandonTime);
    // These dictionary and object writes pass false as a flag while NewThingCollection passes
    // true; keep each flag as it is, since the reader has to match it.
    writer.WriteStringBinaryObjectDictionary(RewardVideoData, false);
    writer.Write(RandomSeedQueue, false);
    writer.WriteStringBinaryObjectDictionary(ServerTunedVariables, false);
    writer.WriteStringBinaryObjectDictionary(ExperimentVariants, false);
    writer.Write(mCards);
    writer.Write(mShards);
    writer.Write(mSeals);
    writer.Write(mEggs);
    writer.WriteBinaryObjectList(mPacks, false);
    writer.WriteStringBinaryObjectDictionary(mCampaignLevels, false);
    writer.WriteStringBinaryObjectDictionary(mChallengeLevels, false);
    writer.Write(Quests, false);
    // Flag enums are widened to UInt64 so the stored width stays the same whatever the enum's
    // underlying type.
    writer.Write((UInt64)UnlockedPlayerFeatures);
    writer.Write((UInt64)ForcedFlowProgress);
    // Avatars and taunts are stored as DBIDs rather than names, so the avatar and taunt managers
    // must be loaded before this write runs.
    writer.Write(FMeta.AvatarManager.NamesToDBIDs(UnlockedAvatars));
    writer.Write(GetCurrentAvatarDBID());
    writer.Write(UnlockedVanityCrystals);
    writer.Write(CurrentVanityCrystalDBID);
    writer.WriteStringBinaryObjectDictionary(OwnedFusionStations, false);
    writer.WriteStringBinaryObjectDictionary(OwnedCraftingStations, false);
    writer.Write(FMeta.TauntManager.NamesToDBIDs(UnlockedTaunts));
    writer.Write(mSimDecks, false);
    writer.Write(mVanityOptionsOwned);
    writer.Write(MigrationStep);
    writer.Write(mVanityOptions);
    writer.Write(NewThingCollection, true);
    writer.Write(mCardsEarned);
    writer.Write(GemPass, false);
  }

  #region MetaChange handling


  [ChangeVerbHandler(MetaChangeVerb.Increment)]
  public void HandleIncrementNumNewCards(FMetaChangeNumNewCards change)
  {
    NumNewCardsNotViewed += change.Quantity;
  }

  [ChangeVerbHandler(MetaChangeVerb.Set)]
  public void HandleSetNumNewCards(FMetaChangeNumNewCards change)
  {
    NumNewCardsNotViewed = change.Quantity;
  }

  [ChangeVerbHandler(MetaChangeVerb.Unlock)]
  public void HandleChangeUnlockAvatar(FMetaChangeAvatar change)
  {
    UnlockAvatar(change.AvatarName);
  }

  #region SetCurrentAvatarChange
  [ChangeVerbHandler(MetaChangeVerb.Update)]
  public void HandleChangeSetCurrentAvatar(FMetaChangeAvatar change)
  {
    SetCurrentAvatar(change.AvatarName);
  }
  #endregion

  #region UnlockVanityCrystalChange
  [ChangeVerbHandler(MetaChangeVerb.Unlock)]
  public void HandleChangeUnlockVanityCrystal(FMetaChangeVanityCrystal change)
  {
    UnlockVanityCrystal(change.VanityCrystalDBID);
  }
  #endregion

  #region SetCurrentVanityCrystalChange
  [ChangeVerbHandler(MetaChangeVerb.Update)]
  public void HandleChangeSetCurrentVanityCrystal(FMetaChangeVanityCrystal change)
  {
    SetCurrentCrystalDBID(change.VanityCrystalDBID);
  }
  #endregion

  #region UnlockVanityOptionOwnedChange
  [ChangeVerbHandler(MetaChangeVerb.Create)]
  [ChangeVerbHandler(MetaChangeVerb.Unlock)]
  public void HandleChangeUnlockVanityOptionOwned(FMetaChangeVanityOptionOwned change)
  {
    UnlockVanityOptionsOwned(change.VanityDBID);
  }
  #endregion

	[ChangeVerbHandler(MetaChangeVerb.Unlock)]
  public void HandleChangeUnlockTaunt(FMetaChangeTaunt change)
  {
    UnlockTaunt(change.TauntName);
  }

  [ChangeVerbHandler(MetaChangeVerb.EarnNew)]
  public void HandleChangeAddCardComplex(FMetaChangeCard change)
  {
    // A zero quantity does nothing; a negative one is flipped to a positive count before
    // RemoveCard, so one change type can both grant and take cards.
    if (change.Quantity > 0) {
      AddCard(change.CardName, change.Quantity, false);
    } else if (change.Quantity < 0) {
      RemoveCard(change.CardName, -change.Quantity);
    }
  }
	

  [ChangeVerbHandler(MetaChangeVerb.Create)]
	[ChangeVerbHandler(MetaChangeVerb.Increment)]
  public void HandleChangeAddCard(FMetaChangeCard change)
  {
    if (change.Quantity > 0) {
      // This is non-idempotent
      AddCardSimple(change.CardName, change.Quantity);
    } else if (change.Quantity < 0) {
      RemoveCard(change.CardName, -change.Quantity);
    }
  }


  [ChangeVerbHandler(MetaChangeVerb.Remove)]
  public void HandleChangeRemoveCard(FMetaChangeCard change)
  {
    // Passing -1 to RemoveCard here, rather than a real count, is what separates a Remove from a
    // negative Increment.
    RemoveCard(change.CardName, -1);
  }


 
  [ChangeVerbHandler(MetaChangeVerb.Create)]
	[ChangeVerbHandler(MetaChangeVerb.Increment)]
	public void HandleChangeAddCardEarned(FMetaChangeCardEarned change)
	{
		if (change.Quantity > 0)
    {
      // This is non-idempotent
			AddCardEarned(change.CardDBID, change.Quantity);
    }
  }
 

  /// <summary>
  /// This will "ensure" you have the quantity of this card. Useful for migrating things
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Ensure)]
  public void HandleChangeEnsureCard(FMetaChangeCard change)
  {
    // The quantity stays 0 when the card is missing, so Ensure on an unowned card adds the full
    // requested amount. Example: own 2, ensure 5, add 3; own 6, ensure 5, nothing is removed.
    int quantity = 0;

    Cards.TryGetValue(change.CardName, out quantity);
    if (quantity < change.Quantity)
    {
      // Ensure only ever raises the count, so replaying this change gives the same result, unlike
      // Create or Increment.
      AddCard(change.CardName, (change.Quantity - quantity), false);
    }
  }

  [ChangeVerbHandler(MetaChangeVerb.Set)]
  public void HandleChangeSetFeature(FMetaChangeFeature change)
  {
    UnlockPlayerFeature(change.Feature);
  }

  [ChangeVerbHandler(MetaChangeVerb.EarnNew)]
  public void HandleChangeEarnFeature(FMetaChangeFeature change)
  {
    FProtoPlayerFeature feature = FMeta.PlayerFeatureManager.GetProtoPlayerFeature(change.Feature);
    if (feature != null)
    {
      UnlockPlayerFeature(feature.Name, feature.LootTable);
    }
  }


  [ChangeVerbHandler(MetaChangeVerb.Set)]
  public void HandleChangeSetFlowProgress(FMetaChangeFlowProgress change)
  {
    // The event fires before the bits are ORed in, so listeners still see the old progress. The OR
    // only sets bits and never clears any.
    FireStateChangeEvent(change);
    ForcedFlowProgress |= change.Progress;
  }


  [ChangeVerbHandler(MetaChangeVerb.Set)]
	[ChangeVerbHandler(MetaChangeVerb.Unset)]
  public void HandleChangeSetFlag(FMetaChangeFlag change)
  {
    // Any verb that is not Set counts as Unset, so a Set turns every flag named in the mask on and
    // an Unset turns them off. Several flags can change in one record.
    bool on = (change.Verb == MetaChangeVerb.Set);

    // Each flag is checked on its own, with no else, so flags outside the mask keep their current
    // values.
    if ((change.Flag & PlayerFlags.FTUEDone) != 0)
    {
      FTUEDone = on;
    }
    if ((change.Flag & PlayerFlags.AllowSandboxIAP) != 0)
    {
      AllowSandboxIAP = on;
    }
    if ((change.Flag & PlayerFlags.IgnoreDeckLimit) != 0)
    {
      IgnoreDeckLimit = on;
    }
    if ((change.Flag & PlayerFlags.HasLootedDarkElfStarterDeck) != 0)
    {
      HasLootedDarkElfStarterDeck = on;
    }
    if ((change.Flag & PlayerFlags.HasLootedWardenStarterDeck) != 0)
    {
      HasLootedWardenStarterDeck = on;
    }
    if ((change.Flag & PlayerFlags.HasLootedCouncilStarterDeck) != 0)
    {
      HasLootedCouncilStarterDeck = on;
    }
    if ((change.Flag & PlayerFlags.HasLootedRandomCraftingGems) != 0)
    {
      HasLootedRandomCraftingGems = on;
    }
    if ((change.Flag & PlayerFlags.HasLootedRandomCraftingInk) != 0)
    {
      HasLootedRandomCraftingInk = on;
    }
  }

  [ChangeVerbHandler(MetaChangeVerb.Update)]
  public void HandleChangeSetMigrationStep(FMetaChangeMigrationStep change)
  {
    FireStateChangeEvent(change);
    MigrationStep = change.MigrationStep;
  }

  /// <summary>
  /// This will "ensure" you have this fusion station
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Ensure)]
  public void HandleChangeEnsureFusionStation(FMetaChangeFusionStation change)
  {
    // Stations are keyed by GUID, so the count for this DBID has to be found by scanning every
    // owned station.
    int quantity = 0;

    foreach (KeyValuePair<string, FFusionStation> kvp in OwnedFusionStations)
    {
      if (kvp.Value.ProtoFusionStation.DBID == change.FusionStationDBID)
      {
        quantity++;
      }
    }
    // Example: own 1 station of this DBID, ensure 3, add 2. If the player already has more than
    // asked, nothing is removed.
    int delta = change.Quantity - quantity;
    if (delta > 0)
    {
      AddFusionStation(change.FusionStationDBID, delta);
    }
  }

  [ChangeVerbHandler(MetaChangeVerb.EarnNew)]
  public void HandleChangeEarnNewFusionStation(FMetaChangeFusionStation change)
  {
    AddFusionStation(change.FusionStationDBID, change.Quantity);
  }

  [ChangeVerbHandler(MetaChangeVerb.Create)]
  public void HandleChangeCreateFusionStation(FMetaChangeFusionStation change)
  {
    FFusionStation fusionStation = FFusionStation.Create(change);
    AddFusionStation(fusionStation);
  }

  [ChangeVerbHandler(MetaChangeVerb.Remove)]
  public void HandleChangeRemoveFusionStation(FMetaChangeFusionStation change)
  {
    // Removal looks up the station by the string form of its GUID, the same key the owned-station
    // dictionary uses.
    RemoveFusionStation(change.Guid.ToString());
  }

  [ChangeVerbHandler(MetaChangeVerb.Update)]
  public void HandleChangeUpdateFusionStation(FMetaChangeFusionStation change)
  {
    // An update for a station that isn't owned is dropped without a warning or an event.
    FFusionStation fusionStation = GetFusionStation(change.FusionStation.StationGUID);
    if (fusionStation != null)
    {
      // The event fires before Update so listeners can still read the station's old state.
      FireStateChangeEvent(change);
      fusionStation.Update(change.FusionStation);
    }
  }

  /// <summary>
  /// This will "ensure" you have this crafting station
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Ensure)]
  public void HandleChangeEnsureCraftingStation(FMetaChangeCraftingStation change)
  {
    int quantity = 0;

    foreach (KeyValuePair<string, FCraftingStation> kvp in OwnedCraftingStations)
    {
      if (kvp.Value.ProtoCraftingStation.DBID == change.CraftingStationDBID)
      {
        quantity++;
      }
    }
    // Same rule as fusion stations: the count only rises, to the requested number.
    int delta = change.Quantity - quantity;
    if (delta > 0)
    {
      AddCraftingStation(change.CraftingStationDBID, delta);
    }
  }

  [ChangeVerbHandler(MetaChangeVerb.EarnNew)]
  public void HandleChangeEarnNewCraftingStation(FMetaChangeCraftingStation change)
  {
    AddCraftingStation(change.CraftingStationDBID, change.Quantity);
  }

  [ChangeVerbHandler(MetaChangeVerb.Create)]
  public void HandleChangeCreateCraftingStation(FMetaChangeCraftingStation change)
  {
    FCraftingStation craftingStation = FCraftingStation.Create(change);
    AddCraftingStation(craftingStation);
  }

  [ChangeVerbHandler(MetaChangeVerb.Remove)]
  public void HandleChangeRemoveCraftingStation(FMetaChangeCraftingStation change)
  {
    RemoveCraftingStation(change.Guid.ToString());
  }

  [ChangeVerbHandler(MetaChangeVerb.Update)]
  public void HandleChangeUpdateCraftingStation(FMetaChangeCraftingStation change)
  {
    FCraftingStation craftingStation = GetCraftingStation(change.CraftingStation.StationGUID);
    if (craftingStation != null)
    {
      FireStateChangeEvent(change);
      craftingStation.Update(change.CraftingStation);
    }
  }


  [ChangeVerbHandler(MetaChangeVerb.Create)]
  [ChangeVerbHandler(MetaChangeVerb.Unlock)]
  public void HandleChangeUnlockLevel(FMetaChangeLevel change)
  {

    // Mode is matched against exact, case-sensitive strings; any other value logs a warning and
    // changes nothing.
    switch (change.Mode)
    {
      case "Campaign":
        UnlockCampaignLevel(change.Group, change.LevelName, change.Difficulty);
        break;
      case "Challenge":
        UnlockChallengeLevel(change.Group, change.LevelName, change.Difficulty);
        break;
      default:
        FCoreUtil.Warning("Attempting to apply Level type '{0}', which isn't known", change.Mode);
        break;
    }
  }


  [ChangeVerbHandler(MetaChangeVerb.Increment)]
	public void HandleChangeLevelAttribute(FMetaChangeLevel change)
	{
    // Without an Attribute there is nothing to increment, so the change is logged and dropped
    // before any level lookup.
    if (change.Attribute == null)
    {
      FCoreUtil.Warning("FMetaChangeLevel trying to apply Increment without an Attribute value");
      return;
    }

    FLevelInfo levelInfo = null;
    switch (change.Mode)
    {
      case "Campaign":
        levelInfo = GetCampaignLevelInfo(change.Group, change.LevelName, change.Difficulty);
        break;
      case "Challenge":
        levelInfo = GetChallengeLevelInfo(change.Group, change.LevelName, change.Difficulty);
        break;
      default:
        FCoreUtil.Warning("Attempting to apply change to level with mode '{0}', which isn't known", change.Mode);
        break;
    }
    // An unknown mode or a level not found ends the handler here without firing an event.
    if (levelInfo == null)
    {
      return;
    }

		// Only Attempts and Wins can be incremented, and the event fires only on those paths, each
		// before the value changes.
		switch (change.Attribute)
		{
		case "Attempts":
			FireStateChangeEvent(change);
			levelInfo.Attempts += change.Quantity;
			break;
		case "Wins":
			FireStateChangeEvent(change);
			levelInfo.Wins += change.Quantity;
			break;
		default:
			FCoreUtil.Warning("FMetaChangeLevel.InvokeIncrement doesn't know of level attribute={0}", change.Attribute);
			break;
		}
	}


  [ChangeVerbHandler(MetaChangeVerb.Create)]
  [ChangeVerbHandler(MetaChangeVerb.EarnNew)]
  public void HandleChangeAddPack(FMetaChangePack change)
  {
    AddPack(change.PackName, change.Seed);
  }


  [ChangeVerbHandler(MetaChangeVerb.Remove)]
  public void HandleChangeRemovePack(FMetaChangePack change)
  {
    // Only the first pack with both the same name and the same seed is removed, so duplicate packs
    // leave once per change. If nothing matches, no event fires.
    for (int i = 0; i < Packs.Count; i++)
    {
      FPlayerPack plack = Packs[i];
      if ((plack.Name == change.PackName) && (plack.Seed == change.Seed))
      {
        FireStateChangeEvent(change);
        Packs.RemoveAt(i);
        return;
      }
    }
  }

  [ChangeVerbHandler(MetaChangeVerb.Set)]
  public void HandleChangeSetPlayerLevel(FMetaChangePlayerLevel change)
  {
    SetPlayerLevelAndXP(change.Level, change.XpToNextLevel);
  }


  [ChangeVerbHandler(MetaChangeVerb.PushSeed)]
  public void HandleChangePushRandomSeed(FMetaChangeRandomSeed change)
  {
    RandomSeedQueue.Push(change.Seed);
  }


  [ChangeVerbHandler(MetaChangeVerb.PopSeed)]
  public void HandleChangePopRandomSeed(FMetaChangeRandomSeed change)
  {
    // The seed is passed to Pop, so removal is tied to that seed value and not only to the order
    // in which seeds were pushed.
    RandomSeedQueue.Pop(change.Seed);
  }

  [ChangeVerbHandler(MetaChangeVerb.Increment)]
  public void HandleChangeUpdateResource(FMetaChangeResource change)
  {
    AddResource(change.ResourceName, change.Quantity);
  }


  [ChangeVerbHandler(MetaChangeVerb.Remove)]
  [ChangeVerbHandler(MetaChangeVerb.Increment)]
	[ChangeVerbHandler(MetaChangeVerb.EarnNew)]
	[ChangeVerbHandler(MetaChangeVerb.Create)]
	public void HandleChangeAddShard(FMetaChangeShard change)
  {
		// Get the shard name
		string shardName = change.ShardName;
		// A record may carry only a DBID; the name is then looked up from the card prototype, and
		// an unknown DBID drops the change.
		if (shardName == null)
		{
			FSimProtoCard simProtoCard = FSimProtoCardManager.GetProtoCardByDBID(change.ShardDBID);
			if (simProtoCard == null)
			{
				return;
			}
			shardName = simProtoCard.Name;
		}
		
    if (change.Quantity > 0)
    {
      AddShard(shardName, change.Quantity);
    }
    else if (change.Quantity < 0)
    {
			// Unlike cards, seals and the shard Ensure path, the negative quantity goes to
			// RemoveShard unchanged, not flipped to positive.
			RemoveShard(shardName, change.Quantity);
		}
  }

  /// <summary>
  /// This will "ensure" you have the quantity of this shard. 
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Ensure)]
  public void HandleChangeEnsureShard(FMetaChangeShard change)
  {
    int quantity = 0;

    // Ensure reads ShardName directly and skips the DBID fallback that the add handler uses.
    Shards.TryGetValue(change.ShardName, out quantity);
    if (quantity < change.Quantity)
    {
      AddShard(change.ShardName, (change.Quantity - quantity));
    }
  }

  [ChangeVerbHandler(MetaChangeVerb.Create)]
  public void HandleChangeCreateDeck(FMetaChangeDeck change)
  {
		// A deck is created only for a known faction, and the stored faction DBID comes from the
		// manager's object.
		FSimFaction faction = FSimFactionManager.GetFactionByDBID(change.FactionDBID); 
		if (faction != null)
		{
			FireStateChangeEvent(change);
			SimDecks.AddDeck(change.DeckGUID, change.DeckName, faction.DBID, false); 
		}
	}

	[ChangeVerbHandler(MetaChangeVerb.RenameAndCopy)]
  public void HandleChangeCopyDeck(FMetaChangeDeck change)
  {
    CopyDeck(change.OriginalDeckName, change.DeckGUID, change.DeckName, false);
  }


  [ChangeVerbHandler(MetaChangeVerb.Rename)]
  public void HandleChangeRenameDeck(FMetaChangeDeck change)
  {
    FSimDeck deck = SimDecks.GetDeck(change.OriginalDeckName);
    if (deck != null)
    {
      deck.SetName(change.DeckName);
    }
  }

  [ChangeVerbHandler(MetaChangeVerb.Remove)]
  public void HandleChangeRemoveDeck(FMetaChangeDeck change)
  {
    SimDecks.DeleteDeck(change.DeckName);
  }

  [ChangeVerbHandler(MetaChangeVerb.Set)]
  public void HandleChangeSetCurrentDeck(FMetaChangeDeck change)
  {
    SimDecks.CurrentDeckName = change.DeckName;
  }

  [ChangeVerbHandler(MetaChangeVerb.Create)]
	[ChangeVerbHandler(MetaChangeVerb.Increment)]
  public void HandleChangeDeltaDeckCard(FMetaChangeDeckCard change)
  {
    // Each missing piece (decks, the named deck, the card prototype) drops the change without a
    // warning.
    if (SimDecks == null)
    {
      return;
    }

    FSimDeck deck = SimDecks.GetDeck(change.DeckName);
    if (deck == null)
    {
      return;
    }

    FSimProtoCard card = FSimProtoCardManager.GetProtoCardByDBID(change.CardDBID);
    if (card == null)
    {
      return;
    }

    if (change.Quantity > 0)
    {
      // A positive quantity adds the card that many times, one at a time.
      for (int i = 0; i < (change.Quantity); i++)
      {
        deck.AddCard(card.Name);
      }
    }
    else if (change.Quantity < 0)
    {
      // A negative quantity calls RemoveCard once, whatever its size.
      deck.RemoveCard(card.Name);
    }
  }


  /// <summary>
  /// Create, Remove and Set all make the same SetVanityOption call, so the change's fields alone
  /// decide the result.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Create)]
  public void HandleChangeCreateVanityOption(FMetaChangeVanityOption change)
  {
    SetVanityOption(change.CardDBID, change.OptionDBID);
  }


  [ChangeVerbHandler(MetaChangeVerb.Remove)]
  public void HandleChangeRemoveVanityOption(FMetaChangeVanityOption change)
  {
    SetVanityOption(change.CardDBID, change.OptionDBID);
  }


  [ChangeVerbHandler(MetaChangeVerb.Set)]
  public void HandleChangeSetVanityOption(FMetaChangeVanityOption change)
  {
    SetVanityOption(change.CardDBID, change.OptionDBID);
  }


  [ChangeVerbHandler(MetaChangeVerb.Create)]
  public void HandleChangeCreateQuest(FMetaChangeQuest change)
  {
    // All three quest handlers fire the event before changing quests, then apply the optional pick
    // and abandon times. A time that is null leaves the stored value alone.
    FireStateChangeEvent(change);
    FQuest quest = FQuest.CreateFromChange(change);
    Quests.Add(quest);
    if (change.UpdateLastQuestPickTime != null)
    {
      LastQuestPickTime = change.UpdateLastQuestPickTime.Value;
    }
    if (change.UpdateLastQuestAbandonTime != null)
    {
      LastQuestAbandonTime = change.UpdateLastQuestAbandonTime.Value;
    }
  }


  [ChangeVerbHandler(MetaChangeVerb.Remove)]
  public void HandleChangeRemoveQuest(FMetaChangeQuest change)
  {
    FireStateChangeEvent(change);
    Quests.RemoveQuestByDBID(change.QuestDBID);
    if (change.UpdateLastQuestPickTime != null)
    {
      LastQuestPickTime = change.UpdateLastQuestPickTime.Value;
    }
    if (change.UpdateLastQuestAbandonTime != null)
    {
      LastQuestAbandonTime = change.UpdateLastQuestAbandonTime.Value;
    }
  }


  [ChangeVerbHandler(MetaChangeVerb.Update)]
  public void HandleChangeUpdateQuest(FMetaChangeQuest change)
  {
    FireStateChangeEvent(change);
    Quests.UpdateQuestFromChange(change);
    if (change.UpdateLastQuestPickTime != null)
    {
      LastQuestPickTime = change.UpdateLastQuestPickTime.Value;
    }
    if (change.UpdateLastQuestAbandonTime != null)
    {
      LastQuestAbandonTime = change.UpdateLastQuestAbandonTime.Value;
    }
  }


  [ChangeVerbHandler(MetaChangeVerb.Create)]
  [ChangeVerbHandler(MetaChangeVerb.Update)]
  public void HandleChangeUpdateRewardCooldown(FMetaChangeRewardCooldown change)
  {
    SetCooldown(change.ChestName, change.CooldownTime);
  }

  [ChangeVerbHandler(MetaChangeVerb.Update)]
	[ChangeVerbHandler(MetaChangeVerb.Create)]
  public void HandleChangeUpdatePunchCard(FMetaChangePunchCard change)
  {
    SetLastPunchTimeAndLevel(change.PunchCardChestName, change.PunchTime, change.Level);
  }

  [ChangeVerbHandler(MetaChangeVerb.Set)]
  public void HandleSetStarterPackExpiration(FMetaChangeStarterPackExpiration change)
  {
    SetStarterPackExpiration(change.Expiration);
  }

  [ChangeVerbHandler(MetaChangeVerb.Set)]
  public void HandleSetWinStreakGoldTrickle(FMetaChangeWinStreakGoldTrickle change)
  {
    SetWinStreakGoldTrickle(change.GoldTrickleDate, change.IsGivingGold, change.WinStreak, change.NextGoldReward, change.NewDailyPayout);
  }

  [ChangeVerbHandler(MetaChangeVerb.Set)]
  public void HandleSetDuelChest(FMetaChangeDuelChest change)
  {
    SetDuelChest(change.DuelChestDBID, change.DuelChestPoints, change.DuelChestCooldown, change.CrystalPoints, change.ClampedCrystalPoints, change.BonusPoints, change.ClampedBonusPoints);
  }

  [ChangeVerbHandler(MetaChangeVerb.Set)]
  public void HandleSetRewardVideoData(FMetaChangeRewardVideo change)
  {
    SetRewardVideoPlacementData(change.PlacementName, change.CooldownExpiration, change.LastRewardTime, change.LastDayRewardCount);
  }
 
  [ChangeVerbHandler(MetaChangeVerb.EarnNew)]
	[ChangeVerbHandler(MetaChangeVerb.Increment)]
  [ChangeVerbHandler(MetaChangeVerb.Create)]
  public void HandleChangeAddSeal(FMetaChangeSeal change)
  {
    if (change.Quantity > 0)
    {
      // Seals pass the count as the third argument with -1 in the second, while Ensure passes the
      // delta second and 1 third, so the meaning of each argument depends on which handler calls
      // it.
      AddSeal(change.RarityDBID, -1, change.Quantity);
    }
    else if (change.Quantity < 0)
    {
      RemoveSeal(change.RarityDBID, -change.Quantity);
    }
  }

  [ChangeVerbHandler(MetaChangeVerb.Remove)]
  public void HandleChangeRemoveSeal(FMetaChangeSeal change)
  {
    // Passing -1 here, not a count, is what separates a Remove from a negative Increment.
    RemoveSeal(change.RarityDBID, -1);
  }

  /// <summary>
  /// This will "ensure" you have the quantity of this seal. Useful for migrating things
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Ensure)]
  public void HandleChangeEnsureSeal(FMetaChangeSeal change)
  {
    int quantity = 0;

    // A missing rarity counts as 0. Example: own 1, ensure 4, add 3.
    Seals.TryGetValue(change.RarityDBID, out quantity);
    if (quantity < change.Quantity)
    {
      AddSeal(change.RarityDBID, change.Quantity - quantity, 1);
    }
  }

  [ChangeVerbHandler(MetaChangeVerb.Create)]
  [ChangeVerbHandler(MetaChangeVerb.Increment)]
  [ChangeVerbHandler(MetaChangeVerb.EarnNew)]
	[ChangeVerbHandler(MetaChangeVerb.Remove)]
  public void HandleChangeAddEgg(FMetaChangeEgg change)
  {
    if (change.Quantity > 0)
    {
      AddEgg(change.DBID, change.Quantity);
    }
    else if (change.Quantity < 0)
    {
      // Eggs, like shards, pass the negative quantity to the remove call as it is.
      RemoveEgg(change.DBID, change.Quantity); // Quantity is negative
    }
  }

  /// <summary>
  /// This will "ensure" you have the quantity of this egg. Useful for migrating things
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Ensure)]
  public void HandleChangeEnsureEgg(FMetaChangeEgg change)
  {
    int quantity = 0;

    Eggs.TryGetValue(change.DBID, out quantity);
    if (quantity < change.Quantity)
    {
      AddEgg(change.DBID, (change.Quantity - quantity));
    }
  }



	[ChangeVerbHandler(MetaChangeVerb.Increment)]
  public void HandleChangeEarnRankedScore(FMetaChangeRankedScore change)
  {
    // Score is earned only when the change's season matches the stored season. A change from
    // another season never adds its own score; it only triggers the reset and moves to the new
    // season.
    if (change.SeasonID == RankedSeasonID)
    {
      EarnRankedScore(change.Quantity, change.Bonus, change.SeasonID, change.StreakDelta);
    }
    else
    {
		  // check to see if we need to reset the current ranked score, given a new play session in a new season
      SetRankedScore((int)FMeta.RankedScoreReset(RankedScore), change.SeasonID);
    }
  }

  [ChangeVerbHandler(MetaChangeVerb.Set)]
  public void HandleChangeSetRankedScore(FMetaChangeRankedScore change)
  {
    SetRankedScore(change.Quantity, change.SeasonID);
  }

  [ChangeVerbHandler(MetaChangeVerb.Set)]
	public void HandleChangeInternal(FMetaChangeInternal change)
	{
    // MinBuildNumber is the only field handled; any other field logs a warning and is ignored.
    switch (change.Field)
    {
      case MetaChangeInternalField.MinBuildNumber:
        SetMinBuildNumber(change.Quantity);
        break;

      default:
        FCoreUtil.Warning("Don't know how to apply FMetaChangeInternal with Field={0}", change.Field.ToString());
        break;
    }
  }
#region FMetaChangeNewThing

	[ChangeVerbHandler(MetaChangeVerb.Set)]
	public void HandleChangeNewThingSet(FMetaChangeNewThing change)
  {
    SetNewThing(change.Category, change.Value, true, true);
  }
	
	[ChangeVerbHandler(MetaChangeVerb.Unset)]
	public void HandleChangeNewThingUnset(FMetaChangeNewThing change)
  {
    SetNewThing(change.Category, change.Value, false, true);
  }

#endregion

#region FMetaChangeGemPass

  [ChangeVerbHandler(MetaChangeVerb.Create)]
  public void HandleChangeGemPassCreate(FMetaChangeGemPass change)
  {
    AddNewGemPass(change.DBID, change.PassType, change.StartTime, change.PassID);
  }

  [ChangeVerbHandler(MetaChangeVerb.Remove)]
  public void HandleChangeGemPassRemove(FMetaChangeGemPass change)
  {
    RemoveGemPass();
  }

  [ChangeVerbHandler(MetaChangeVerb.Increment)]
  public void HandleChangeGemPassDelta(FMetaChangeGemPass change)
  {
    // A DayToClaim of -1 and a StartTime of DateTime.MinValue both mean "not set", so one record
    // can claim a day, move the start, or do both.
    if(change.DayToClaim != -1)
    {
      GemPass.ClaimDay(change.DayToClaim);
    }
    if(change.StartTime != DateTime.MinValue)
    {
      GemPass.ChangeStartTime(change.StartTime);
    }
    // This event fires after the pass has changed, unlike most handlers here, which fire first.
    FireStateChangeEvent(change);
  }
  
#endregion

#endregion

  /// <summary>
  /// Unsubscribing first makes registration happen at most once, because removing a handler that
  /// was never added does nothing. Adding the same handler twice leaves a single entry.
  /// </summary>
  public void AddPublicLogHandler(Action<FPublicLogEntry> handler)
  {
    // Prevents dups from registering twice
    mPublicLogEvent -= handler;

    mPublicLogEvent += handler;
  }

  public void RemovePublicLogHandler(Action<FPublicLogEntry> handler)
  {
    mPublicLogEvent -= handler;
  }

  public void FirePublicLogEvent(FPublicLogEntry entry)
  {
    // The null check avoids invoking the event when no handler is attached. If a handler throws,
    // the handlers after it are not called.
    if (mPublicLogEvent != null)
    {
      mPublicLogEvent(entry);
    }
  }
}
