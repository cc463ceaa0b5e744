using System;
using TangoSim;
using TangoMeta;
using UnityEngine;

public partial class FPageBlade : FPageShell
{
    protected FFlowDesc.FlowFuncReturnValue CheckStoreAnnounceFlow_Internal(bool force = false)
	{
        // Steam: complete the store announcement without teaching it.
        if (FConfig.UseSteam)
        {
            FApp.MetaManager.CallCompleteForcedFlowProgress(TangoMeta.FlowProgress.StoreAnnounce, null);
            return (FFlowDesc.FlowFuncReturnValue.FF_Remove);
        }

        // Check the gate to see if we want to allow this flow.
        // If force is true, all the checks are bypassed and the flow is forced.
        if (!force)
        {
            // The store page must exist and this page must be on stage. Otherwise the flow fails
            // for now rather than being removed.
            if (FApp.HUD.PageStore == null || !OnStage)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            FPlayerMeta pm = FApp.PlayerMeta;

            if (pm == null)
            {
                return (FFlowDesc.FlowFuncReturnValue.FF_Fail);
            }

            if (!pm.IsPlayerFeatureUnlocked(PlayerFeatures.Store))
            {
                return (FFlowDesc.FlowFuncReturnValue.FF_Fail);
            }

            if (pm.IsFlowProgressComplete(TangoMeta.FlowProgress.StoreAnnounce))
            {
                return (FFlowDesc.FlowFuncReturnValue.FF_Remove);
            }

            // a little over 3 DC's at average price, which will
            // ensure most players have the card pack they need plus
            // some extra cards, while not waiting too long. if we get to this point
            // in the tutorial and they can't afford a pack, they will still be able to
            // skip through this. they can earn gold such that they can afford a dc
            // pretty quickly when they hit their first checkpoint. 
            if (pm.Gold < 800)
            {
                return (FFlowDesc.FlowFuncReturnValue.FF_Fail);
            }

            if (FApp.MetaManager == null)
            {
                return (FFlowDesc.FlowFuncReturnValue.FF_Fail);
            }

            TangoMeta.FStatsManager sm = FApp.MetaManager.GetStatsManager();

            if (sm == null)
            {
                return (FFlowDesc.FlowFuncReturnValue.FF_Fail);
            }

            TangoMeta.IPlayerStats stats = sm.PlayerStatsReadable;

            // A player who has already bought any pack skips the lesson. Completion is written to
            // PlayerMeta directly here, and the flow is removed.
            if (stats.CardPacksBought.ContainsKey("Any")
                    && stats.CardPacksBought["Any"] > 0)
            {
                FApp.PlayerMeta.CompleteForcedFlowProgress(FlowProgress.StoreAnnounce);
                return (FFlowDesc.FlowFuncReturnValue.FF_Remove);
            }


            // Unopened packs keep the lesson from starting for now; the flow is kept, not removed.
            if (FApp.PlayerMeta.Packs.Count > 0)
            {
                return (FFlowDesc.FlowFuncReturnValue.FF_Fail);
            }
        }

        mCurrentFlow = FlowProgress.StoreAnnounce;
		// Blocks other forced flows while this lesson runs; ResetFlows turns them back on.
		AllowForcedFlows = false;
		
		// Completion is recorded before teaching starts, so the complete-progress gate removes
		// this flow on a later check even if the lesson is interrupted.
		FApp.MetaManager.CallCompleteForcedFlowProgress(TangoMeta.FlowProgress.StoreAnnounce, null);


		BeginTeaching("StoreAnnounce");

		return (FFlowDesc.FlowFuncReturnValue.FF_Success);
	}

	/// <summary>
	/// Always removed, so this check never starts a lesson.
	/// </summary>
	protected FFlowDesc.FlowFuncReturnValue CheckShowDailyQuest()
	{
		return (FFlowDesc.FlowFuncReturnValue.FF_Remove);
	}
	
    /// <summary>
    /// Clears the current flow, allows forced flows again and refreshes the manager so the next
    /// flow can be chosen. Most lessons call this as their final step.
    /// </summary>
    public void ResetFlows()
    {
        mCurrentFlow = FlowProgress.None;
        AllowForcedFlows = true;
        mFlowManager.Refresh();
    }

    // Work-around for FTUE flow bug where the tutorial gets stuck in the campaign.
    public void CheckCampaignFlow()
    {
        if (FApp.PlayerMeta == null || FApp.PlayerData == null) { return; }

        string campaignName = FApp.PlayerData.LastCampaignLevelSetName;
        int dbid = TangoMeta.FMeta.GetMapDBIDFromMapName(campaignName);

        TangoMeta.FMetaProtoLevelDefTuple def = TangoMeta.FMeta.LevelDefManager.GetLevelTuple(dbid);

        if (def == null) { return; }
        if (def.Group == null) { return; }
        if (def.LevelSet == null) { return; }
        if (def.Type != "Campaign") { return; }

        // Acts only when the last played level set is the group's final one.
        if (def.Group.LastLevelSetDBID == def.LevelSet.DBID)
        {
            TangoMeta.IPlayerStats stats = FApp.MetaManager.GetStatsManager().PlayerStatsReadable;
            string groupName = def.Group.DBID.ToString();
            // Stays 0 when the group has no finish count, and then nothing is reset.
            ulong completions = 0;
            if (stats.LevelGroupFinishCount.TryGetValue(groupName, out completions))
            {
                // Only a group finished exactly once resets the solo page; later completions leave
                // it alone.
                if (completions == 1)
                {
                    FApp.HUD.PageSolo.ResetToCampaignSelect();
                }
            }
        }
    }

	public override void BeginTeaching(string module, System.Action completeAction = null)
	{
		switch (module)
		{
            case "SteamStarterPackUnredeemedFlow":
                {
                    TangoMeta.FMetaProtoPack pack = FMetaProtoPackManager.GetProtoPack("SteamPack01");
                    // A missing proto pack queues nothing for this module.
                    if (pack != null) { SetupSteamStarterPackUnredeemed(pack); }
                }
                break;
            case "StarterPackAnnounce":
                {
                    TangoMeta.FMetaProtoPack pack = FMetaProtoPackManager.GetProtoPack("StarterPack01");
                    if (pack != null) { SetupStarterPackAnnounce(pack); }
                }
                break;
            case "CarePackageAnnounce":
                {
                    // The care package uses the second starter pack with the same announcement
                    // steps.
                    TangoMeta.FMetaProtoPack pack = FMetaProtoPackManager.GetProtoPack("StarterPack02");
                    if (pack != null) { SetupStarterPackAnnounce(pack); }
                }
                break;
                
            case "KetsaliAnnounceFlow":
                SetupKetsaliAnnounceFlow();
                break;

			case "ForceToPage":
				FSpindleEntry entry = GetSpindleEntry(mForceToMode);
				if (entry != null)
				{
					// The dialogue is shown only when teach text is set. The click on the entry is
					// always required.
					if (mTeachText != null)
					{
						AddTeachDialogue(cTeachAvatar, FLoc.GetString("PageBlade.ForceToChangePage.Title"), FLoc.GetString(mTeachText), null, entry, InnerDock.MiddleRight);
					}
					AddTeachClick(entry, entry.Collider, null, true, true, false, true);
				}
				break;

			case "SoloAndDuelsAnnounce":
				SetupSoloAndDuelsFlow();
				break;

            case "SoloAndDuelsAnnounceForSteam":
                SetupSoloAndDuelsAnnounceForSteam();
                break;

			case "VideoAdAnnounce":
				SetupVideoAdAnnounceFlow();
				break;
			
			case "OpenFirstPack":
				SetupFirstPackOpenFlow();
				break;

			case "CardReplaceFlow":
				SetupCardReplaceFlow();
				break;

			case "CardReplaceFlow1":
				SetupCardReplaceFlow1();
				break;

			case "CraftingAnnounce":
				SetupCraftingAnnounceFlow();
				break;

			case "StoreAnnounce":
				SetupStoreAnnounceFlow();
				break;

			case "StoreAnnounce1":
				SetupStoreAnnounceFlow1();
				break;

			case "SecondStoreAnnounce":
				SetupSecondStoreAnnounceFlow();
				break;

			case "SecondStoreAnnounce1":
				SetupSecondStoreAnnounceFlow1();
				break;

			case "DuelChestAnnounce":
				SetupDuelChestAnnounceFlow();
				break;

			case "RewardCardFlow":
				SetupRewardCardFlow();
				break;

			case "DailyQuestAnnounce":
				SetupWelcomeWeek();
				break;

			case "DailyQuestRedemption":
				SetupDailyQuestRedemptionFlow();
				break;

			case "SecondQuestRedemption":
				SetupSecondQuestRedemptionFlow();
				break;

			case "CouncilCampaignReminder":
				SetupCouncilCampaignReminderFlow();
				break;

			case "DeckEditReminder":
				SetupDeckEditReminderFlow();
				break;

			case "DeckEditReminder1":
				SetupDeckEditReminderFlow1();
				break;

			case "CouncilCampaignAnnounce":
				SetupCouncilCampaignAnnounceFlow();
				break;

			case "CouncilCampaignAnnounce1":
				SetupCouncilCampaignAnnounceFlow1();
				break;

			case "DuelAnnounce":
				SetupDuelAnnounceFlow();
				break;

			case "ChallengesAnnounce":
				SetupChallengesAnnounceFlow();
				break;

			case "DailyChestTeachFlow":
				SetupDailyChestTeachFlow();
				break;
				
			case "DarkElvesAnnounceFlow":
				SetupDarkElvesAnnounceFlow();
				break;

			case "CramForExamsAnnounceFlow":
				SetupCramForExamsAnnounceFlow();
				break;
				
			case "WardenAnnounceFlow":
				SetupWardenAnnounceFlow();
				break;
		}
		
		// The Setup calls above only queue steps, and the base call then starts them. An unknown
		// module, or a Setup that returns early, queues nothing.
		base.BeginTeaching(module, completeAction);
		
		// Page depths are adjusted after teaching has begun, for every module.
		FApp.HUD.HackAllPageDepths(true);
	}

    /// <summary>
    /// Unlike ResetFlows, this leaves AllowForcedFlows and the flow manager unchanged.
    /// </summary>
    public void FinishFlow()
    {
        mCurrentFlow = FlowProgress.None;
    }

	/// <summary>
	/// With a spindle entry for the mode, the player is shown a dialogue and must click the entry.
	/// Without one, the page is switched directly with no dialogue. Both paths end with a 0.25 s
	/// delay.
	/// </summary>
	protected void SetupChangeMode(FPageBlade.Modes mode, string preDialogMessage = "", string postDialogMessage = "")
	{
		FSpindleEntry entry = GetSpindleEntry(mode);	
		if (entry != null)
		{
			// A space is added between the joined parts so none is doubled or missing. With pre
			// "A" and post "B" the text is "A " followed by the SwitchPage text for the entry name
			// plus " B".
			if (!string.IsNullOrEmpty(preDialogMessage)) { preDialogMessage += " "; }
			if (!String.IsNullOrEmpty(postDialogMessage)) { postDialogMessage = postDialogMessage.Insert(0," "); }
			FTeachingDialogue dialog = AddTeachDialogueNonModal(cTeachAvatar, FLoc.GetString("FTUE.Headmaster"),
				preDialogMessage + FLoc.Format("Generic.SwitchPage", entry.GetFlowName() + postDialogMessage ),
				null, entry, InnerDock.MiddleLeft);
			dialog.OffsetX = 170f;
			AddTeachClick(entry, entry.Collider, null, true, true, false, true);
			AddTeachDialogueClose();
		}
		else
		{
			AddTeachMethodCall(() => {SetNextMode(mode);});
		}
		AddTeachDelay(0.25f, true);
	}
	
	protected void SetupCouncilCampaignAnnounceFlow1()
	{
		if (mMode != Modes.Solo)
		{
			SetupChangeMode(FPageBlade.Modes.Solo, FLoc.GetString("FlowProgress.CouncilCampaignAnnounce1.Teach001.Details"), string.Empty);
		}
		
		AddTeachMethodCall(() => {
			// navigate to the chapter, if it's unlocked
			FApp.HUD.PageSolo.TeachNavigateToCampaign("CouncilCampaign", NextTeachStep);			
		});
		// A negative delay holds the sequence until the solo page invokes the NextTeachStep
		// callback handed to it above; the steps after it run only then.
		AddTeachDelay(-1f);
		
		AddTeachMethodCall(() => {
			// These steps are added while this step runs, so they run before ResetFlows takes
			// effect on later flows.
			AddTeachDelay(0.1f);
			AddTeachDialogue(cTeachAvatar, FLoc.GetString("FTUE.Headmaster"),
						FLoc.GetString("FlowProgress.CouncilCampaignAnnounce1.Teach002.Details"));
			ResetFlows();
		});
	}

	protected void SetupCouncilCampaignAnnounceFlow()
	{
		if (mMode != Modes.DailyQuests)
		{
			SetupChangeMode(FPageBlade.Modes.DailyQuests, FLoc.GetString("FlowProgress.CouncilCampaignAnnounce.Teach001.Details"), string.Empty);
		}
		AddTeachMethodCall(() => {
			FApp.HUD.PageQuest.BeginTeaching("CouncilCampaignAnnounce", NextTeachStep);
		});
		AddTeachDelay(-1f);
		// Progress is recorded only after the quest page reports that its lesson is done.
		AddTeachMethodCall(() => {
			FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.CouncilCampaignAnnounce, null);
			ResetFlows();
		});
	}
	
	public void TeachNavigateToMultiplayerPage()
	{
		if (mMode != Modes.Multiplayer)
		{
			SetupChangeMode(FPageBlade.Modes.Multiplayer, FLoc.GetString("FlowProgress.DuelAnnounce.Teach003.Details"), string.Empty);
		}
		AddTeachMethodCall(() => {	
			AddTeachDialogueNonModal(cTeachAvatar, FLoc.GetString("FTUE.Headmaster"),
				FLoc.GetString("FlowProgress.DuelAnnounce.Teach004.Details"),
				null, null, InnerDock.LowerRight);
			AddTeachClick(FApp.HUD.PageMultiplayer.PlayDeck.ButtonPlay, FApp.HUD.PageMultiplayer.PlayDeck.ButtonPlay.Collider, null, true, true, false);
			AddTeachDialogueClose();
		});
	}
	
	public void TeachNavigateToCampaign(string campaignName)
	{
		// An empty name ends any lesson in progress and queues nothing.
		if (string.IsNullOrEmpty(campaignName)) 
		{
			if (IsTeaching)
			{
				CompleteTeaching();
			}
			return;
		}
		
		if (mMode != Modes.Solo)
		{
			SetupChangeMode(FPageBlade.Modes.Solo, FLoc.GetString("FlowProgress.CampaignAnnounce"), string.Empty);
		}
		
		AddTeachMethodCall(() => {
			// navigate to the chapter, if it's unlocked
			FApp.HUD.PageSolo.TeachNavigateToCampaign(campaignName, NextTeachStep);			
		});
		AddTeachDelay(-1f);
		
		AddTeachMethodCall(() => {
			// This method is reached from more than one flow, so CouncilCampaignAnnounce is
			// completed only when it is the flow currently running.
			if (CurrentFlow == FlowProgress.CouncilCampaignAnnounce) {
				// enter is a hack; all calls to this call MAY need to complete this flow
				FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.CouncilCampaignAnnounce, null);
			}
			ResetFlows();
		});
	}
	
	public void TeachNagivateToChallenge(string challengeName)
	{
		// An empty name ends any lesson in progress and queues nothing.
		if (string.IsNullOrEmpty(challengeName)) 
		{
			if (IsTeaching)
			{
				CompleteTeaching();
			}
			return;
		}
		
		if (mMode != Modes.Solo)
		{
			SetupChangeMode(FPageBlade.Modes.Solo, FLoc.GetString("FlowProgress.ChallengesAnnounce"), string.Empty);
		}
		
		AddTeachMethodCall(() => {
			// navigate to the chapter, if it's unlocked
			FApp.HUD.PageSolo.TeachNavigateToChallenge(challengeName, NextTeachStep);			
		});
		AddTeachDelay(-1f);
		
		AddTeachMethodCall(() => {
			// Same rule as the campaign path: ChallengesAnnounce is completed only when it is the
			// current flow.
			if (CurrentFlow == FlowProgress.ChallengesAnnounce) {
				// enter is a hack; all calls to this call MAY need to complete this flow
				FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.ChallengesAnnounce, null);
			}
			ResetFlows();
		});
	}

	protected void SetupRewardCardFlow()
	{
		if (mMode != Modes.CardCollection)
		{
			SetupChangeMode(FPageBlade.Modes.CardCollection, FLoc.GetString("FlowProgress.RewardCardFlow.Teach001.Details"), string.Empty);
		}
		
		// Everything in this lambda runs when the step is reached, so page checks see the pages as
		// they are then, and the steps it adds are inserted at that point rather than when the
		// flow was queued.
		AddTeachMethodCall(() => {
			// case 1 - add message about not being able to view reward card if other page is active
			if (FApp.HUD.PageDeckBuilder.OnStage)
			{
				AddTeachDialogueNonModal(cTeachAvatar, FLoc.GetString("FTUE.Headmaster"),
					FLoc.GetString("FlowProgress.RewardCardFlow.Teach001.Details"), 
					null, null, InnerDock.MiddleLeft).OffsetX = 170f;
				
				AddTeachClick(() => { return FApp.HUD.PageDeckBuilder.BackButton; }, 
				() => { return FApp.HUD.PageDeckBuilder.BackButton.Collider; }, null, false);
			}
			
			// Nested so the picker check runs after the deck builder's back click has been
			// handled.
			AddTeachMethodCall(() => {
				if (FApp.HUD.PageDeckEditorPicker.OnStage)
				{
					AddTeachDialogueNonModal(cTeachAvatar, FLoc.GetString("FTUE.Headmaster"),
						FLoc.GetString("FlowProgress.RewardCardFlow.Teach001.Details"), 
						null, null, InnerDock.MiddleLeft).OffsetX = 170f;
					AddTeachClick(()=> { return FApp.HUD.PageDeckEditorPicker.TitleBar.CloseButton; },
						()=> { return FApp.HUD.PageDeckEditorPicker.TitleBar.CloseButton.Collider; }, null, false);
				}
			});
			
			// case 2 - jump to the page where the card will be taught

			var rewardCard = (FProtoRewardCard)FPageShell.GetTeachResource<FProtoRewardCard>("RewardCardFlow.RewardCard");
			// A missing reward resource, proto card or faction ends the whole lesson instead of
			// leaving it waiting.
			if (rewardCard == null) 
			{
				CompleteTeaching();
				return;
			}
			
			var protoCard = TangoSim.FSimProtoCardManager.GetProtoCardByDBID(rewardCard.ProtoCardDBID);
			if (protoCard == null) 
			{
				CompleteTeaching();
				return;
			}
			
			var faction = TangoSim.FSimFactionManager.GetFactionByDBID(protoCard.FactionID);
			if (faction == null) 
			{
				CompleteTeaching();
				return;
			}
			
			// sub-case 1: player on card page
			if (FApp.HUD.PageCollection.OnStage)
			{
				// On the wrong faction's page the player is sent back, and the method falls
				// through to the selector path. On the right page the card is taught directly and
				// nothing else is queued.
				if (FApp.HUD.PageCollection.Faction != faction)
				{
					// return to the category page
					AddTeachDialogueNonModal(cTeachAvatar, FLoc.GetString("FTUE.Headmaster"),
						FLoc.GetString("FlowProgress.RewardCardFlow.Teach001.Details"), 
						null, null, InnerDock.MiddleLeft).OffsetX = 170f;
					
					AddTeachClick(()=> { return FApp.HUD.PageCollection.CollectionBackButton; },
						()=> { return FApp.HUD.PageCollection.CollectionBackButton.Collider; }, 
						null, false);
				}
				else
				{
					AddTeachMethodCall(() => {						
						FApp.HUD.PageCollection.BeginTeaching("RewardCardFlow", NextTeachStep);
					});
					return;
				}
			}

			
			// sub-case 2: player is on card page selector, but not on the right page
			AddTeachMethodCall(() => {
				// navigate to the page and teach the reward card
				var entry = FApp.HUD.PageCollectionSelector.GetCollectionEntryByFaction(faction);
				if (entry == null) 
				{
					CompleteTeaching();
					return;
				}
				// Dragging is disabled so the scrolled-to entry stays under the highlighted click.
				// It is re-enabled only after that click; if the entry is null, it was never
				// disabled.
				FApp.HUD.PageCollectionSelector.CollectionEntryGrid.AllowDragging = false;
				FApp.HUD.PageCollectionSelector.ScrollToEntry(entry, false, null);
				AddTeachDelay(0.1f);
				AddTeachDialogueNonModal(cTeachAvatar, FLoc.GetString("FTUE.Headmaster"),
					FLoc.GetString("FlowProgress.RewardCardFlow.Teach002.Details"), 
					null, null, InnerDock.UpperRight);
					AddTeachClick(entry, entry.Collider);
					AddTeachMethodCall(() => {
						FApp.HUD.PageCollectionSelector.CollectionEntryGrid.AllowDragging = true;
						FApp.HUD.PageCollection.BeginTeaching("RewardCardFlow", NextTeachStep);
					});
				});
		});
	}

	protected void SetupCardReplaceFlow()
	{
		if (FApp.PlayerMeta == null) { return; }
		if (FApp.PlayerMeta.SimDecks.Decks.Count == 0) { return; }
		
		var simDeck = FApp.PlayerMeta.GetCurrentSimDeck();
		// Only a current deck with faction 1 gets this lesson. Returning here leaves the queue
		// empty.
		if (simDeck == null || simDeck.FactionID != 1)
		{
			// only do for riverlings
			return;
		}
		
		FSpindleEntry collectionEntry = GetSpindleEntry(Modes.CardCollection);
		FSpindleEntry mpEntry = GetSpindleEntry(Modes.Multiplayer);
		// Both spindle entries are required, even though only the collection entry's mode is
		// switched to below.
		if (mpEntry == null|| collectionEntry == null) { return; }
		
		if (mMode != Modes.CardCollection)
		{
			AddTeachMethodCall(() => {
				SetNextMode(FPageBlade.Modes.CardCollection, "DeckEditor");
				AddTeachDelay(0.25f, true);
			});
		}
		AddTeachMethodCall(() => {
			// sub-case 1: player on card page
			if (FApp.HUD.PageCollection.OnStage)
			{
				AddTeachDialogueNonModal(cTeachAvatar, FLoc.GetString("FTUE.Headmaster"),
					FLoc.GetString("FlowProgress.CardReplace.Teach002.Details"), null, null, InnerDock.UpperRight);
				AddTeachClick(() => {return FApp.HUD.PageCollection.CollectionBackButton;}, 
					() => {return FApp.HUD.PageCollection.CollectionBackButton.Collider;}, null, false);
				
				// The scroll runs at once, while the back click is still pending, so the deck
				// editor entry is already in view when the selector appears.
				FApp.HUD.PageCollectionSelector.ScrollToEntry(FApp.HUD.PageCollectionSelector.DeckEditorEntry, false, null);
				AddTeachDialogueClose();
			}

			// These checks are made once, when this step runs. From the card page all three are
			// true, so the back, deck-editor and deck-pick clicks are all queued in order.
			if (!FApp.HUD.PageDeckEditorPicker.OnStage && !FApp.HUD.PageDeckBuilder.OnStage)
			{
				AddTeachDialogueNonModal(cTeachAvatar, FLoc.GetString("FTUE.Headmaster"),
					FLoc.GetString("FlowProgress.CardReplace.Teach003.Details"), null, null, InnerDock.UpperRight);
				FApp.HUD.PageCollectionSelector.CollectionEntryGrid.AllowDragging = false;
				AddTeachClick(() => {return FApp.HUD.PageCollectionSelector.DeckEditorEntry;}, 
					() => {return FApp.HUD.PageCollectionSelector.DeckEditorEntry.Collider;}, null, false);
				AddTeachDialogueClose();
				AddTeachMethodCall(() => {
					FApp.HUD.PageCollectionSelector.CollectionEntryGrid.AllowDragging = true;
				});
			}
			if (!FApp.HUD.PageDeckBuilder.OnStage)
			{
				AddTeachDialogueNonModal(cTeachAvatar, FLoc.GetString("FTUE.Headmaster"),
					FLoc.GetString("FlowProgress.CardReplace.Teach004.Details"), null, null, InnerDock.UpperRight);
				FApp.HUD.PageDeckEditorPicker.DeckList.AllowDragging = false;
				// Both targets are passed as methods, so the deck entry and its collider are
				// looked up when the click step runs, not now.
				AddTeachClick(FApp.HUD.PageDeckEditorPicker.DeckSelectionForCardReplaceFlow, GetDeckPickerEntryCollider, null, false);
				AddTeachDialogueClose();
				AddTeachMethodCall(() => {
					FApp.HUD.PageDeckEditorPicker.DeckList.AllowDragging = true;
				});
			}

			AddTeachMethodCall(() => {
				FApp.HUD.PageCollectionSelector.SelectDeckToEdit();
				FApp.HUD.PageDeckBuilder.BeginTeaching("CardReplaceFlow", NextTeachStep);
			});
			});
	}

	protected void SetupCraftingAnnounceFlow()
	{
		if (mMode != Modes.Multiplayer)
		{
			SetupChangeMode(FPageBlade.Modes.Multiplayer, FLoc.GetString("FlowProgress.RandomCrafting.ChangeMode"), string.Empty);
		}
		AddTeachMethodCall(() => {
			FApp.HUD.PageMultiplayer.BeginTeaching("CraftingAnnounce", NextTeachStep);
		});
		AddTeachDelay(-1f);
		AddTeachMethodCall(() => {
			ResetFlows();
		});
	}

	/// <summary>
	/// Returns null when the picker has no deck entry for this flow.
	/// </summary>
	protected FUICollider GetDeckPickerEntryCollider()
	{
		var deckPickerEntry = FApp.HUD.PageDeckEditorPicker.DeckSelectionForCardReplaceFlow();
		FUICollider collider = null;
		if (deckPickerEntry != null)
		{
			collider = deckPickerEntry.Collider;
		}
		return collider;
	}
	
	protected void SetupCardReplaceFlow1()
	{
		// in case this didn't work, abort
		AddTeachDelay(-1);
		AddTeachMethodCall(() => {
			if (!FApp.HUD.PageDeckBuilder.CardReplaceSucceed)
			{
				CompleteTeaching();
			}
		});
		// The player is returned to the mode the replacement started from. From the collection
		// only the dialogue is shown, since no switch is needed.
		if (CardReplaceStartedFromMode == Modes.CardCollection)
		{
			AddTeachDialogue(cTeachAvatar, FLoc.GetString("FTUE.Headmaster"),
				FLoc.GetString("FlowProgress.CardReplace.Teach007.Details"),
				null, null, InnerDock.UpperRight, null, true, false).DimValues = new TeachingDimValues(true);
		}
		else
		{
			SetupChangeMode(CardReplaceStartedFromMode, FLoc.GetString("FlowProgress.CardReplace.Teach007.Details"), string.Empty);
		}
		AddTeachMethodCall(() => {
			ResetFlows();
		});
	}

	protected void SetupStoreAnnounceFlow()
	{
		if (mMode != Modes.Store)
		{
			SetupChangeMode(FPageBlade.Modes.Store, FLoc.GetString("Store.FTUEBuyChest.Teach000.Dialogue"), string.Empty);
		}
		AddTeachMethodCall(() => {
			FApp.HUD.PageStore.BeginTeaching("FTUEBuyChest", NextTeachStep);
		});
		AddTeachDelay(-1f);
		AddTeachMethodCall(() => {
			ResetFlows();
		});
	}

	protected void SetupStoreAnnounceFlow1()
	{
		if (mMode != Modes.Multiplayer)
		{
			SetupChangeMode(FPageBlade.Modes.Multiplayer, FLoc.GetString("Store.FTUEBuyChest.Teach003.Dialogue"), string.Empty);
		}
		AddTeachMethodCall(() => {
			FApp.HUD.PageMultiplayer.BeginTeaching("OpenPack", NextTeachStep);
		});
		AddTeachDelay(-1f);
		AddTeachMethodCall(() => {
			ResetFlows();
		});
	}
	
	protected void SetupSecondStoreAnnounceFlow()
	{
		if (mMode != Modes.Store)
		{
			SetupChangeMode(FPageBlade.Modes.Store, FLoc.GetString("Store.FTUESecondBuyChest.Teach000.Dialogue"), string.Empty);
		}
		AddTeachMethodCall(() => {
			FApp.HUD.PageStore.BeginTeaching("FTUESecondBuyChest", NextTeachStep);
		});
		AddTeachDelay(-1f);
		AddTeachMethodCall(() => {
			ResetFlows();
		});
	}
	
	protected void SetupSecondStoreAnnounceFlow1()
	{
		if (mMode != Modes.Multiplayer)
		{
			SetupChangeMode(FPageBlade.Modes.Multiplayer, FLoc.GetString("Store.FTUESecondBuyChest.Teach003.Dialogue"), string.Empty);
		}
		AddTeachMethodCall(() => {
			FApp.HUD.PageMultiplayer.BeginTeaching("OpenPack1", NextTeachStep);
		});
		AddTeachDelay(-1f);
		AddTeachMethodCall(() => {
			ResetFlows();
		});
	}

	protected void SetupWelcomeWeek()
	{
		if (mMode != Modes.Multiplayer)
		{
			SetupChangeMode(FPageBlade.Modes.Multiplayer, "");
		}
		
		// The button is looked up when the flow is queued, not when the click is reached.
		FUIButton button = FApp.HUD.PageMultiplayer.GetWelcomeWeekButton();
		AddTeachDialogueNonModal(cTeachAvatar, FLoc.GetString("FTUE.Headmaster"), FLoc.GetString("FlowProgress.WelcomeWeek.Teach001"), 
			null, null, InnerDock.MiddleLeft).DimValues = new TeachingDimValues(true);
		AddTeachClick(button, button.Collider);
		AddTeachDialogueClose();
		AddTeachMethodCall(() => {
			FApp.HUD.PageWelcomeWeek.BeginTeaching("WelcomeWeek", NextTeachStep);
		});
		AddTeachDelay(-1f);
		AddTeachMethodCall(() => {
			// Queued only after the welcome week page finishes, so the switch to daily quests
			// comes last.
			SetupChangeMode(FPageBlade.Modes.DailyQuests, FLoc.GetString("FlowProgress.WelcomeWeek.Teach004"), string.Empty);
		});
		AddTeachMethodCall(() => {
			ResetFlows();
		});
	}

	protected void SetupDeckEditReminderFlow()
	{
		if (GetSpindleEntry(Modes.CardCollection) == null) { return; }
		if (FApp.PlayerMeta.SimDecks.Decks.Count == 0)
		{
			return;
		}
		// Set when SetupChangeMode has already shown the Teach001 text, so the card page does not
		// show it again. The lambda reads it when it runs.
		bool alreadyShownIntro = false;
		if (mMode != Modes.CardCollection)
		{
			SetupChangeMode(FPageBlade.Modes.CardCollection, FLoc.GetString("FlowProgress.DeckEditReminder.Teach001.Details"), string.Empty);
			alreadyShownIntro = true;
		}
		AddTeachMethodCall(() => {
			// sub-case 1: player on card page
			if (FApp.HUD.PageCollection.OnStage)
			{
				if (!alreadyShownIntro)
				{
					AddTeachDialogueNonModal(cTeachAvatar, FLoc.GetString("FTUE.Headmaster"),
						FLoc.GetString("FlowProgress.DeckEditReminder.Teach001.Details"), null, null, InnerDock.UpperLeft);
				}
				AddTeachClick(() => {return FApp.HUD.PageCollection.CollectionBackButton;}, 
					() => {return FApp.HUD.PageCollection.CollectionBackButton.Collider;}, null, false);
				
				FApp.HUD.PageCollectionSelector.ScrollToEntry(FApp.HUD.PageCollectionSelector.DeckEditorEntry, false, null);
			}
			
			if (!FApp.HUD.PageDeckEditorPicker.OnStage && !FApp.HUD.PageDeckBuilder.OnStage)
			{
				AddTeachDialogueNonModal(cTeachAvatar, FLoc.GetString("FTUE.Headmaster"),
					FLoc.GetString("FlowProgress.DeckEditReminder.Teach002.Details"), null, null, InnerDock.UpperLeft);
				AddTeachClick(() => {return FApp.HUD.PageCollectionSelector.DeckEditorEntry;}, 
					() => {return FApp.HUD.PageCollectionSelector.DeckEditorEntry.Collider;}, null, false);
			}
			if (!FApp.HUD.PageDeckBuilder.OnStage)
			{
				AddTeachDialogueNonModal(cTeachAvatar, FLoc.GetString("FTUE.Headmaster"),
					FLoc.GetString("FlowProgress.DeckEditReminder.Teach002.Details"), null, null, InnerDock.UpperLeft);	
				AddTeachClick(() => { return FApp.HUD.PageDeckEditorPicker.DeckSelectionForDeckEditFlow();}, 
					() => { return FApp.HUD.PageDeckEditorPicker.DeckSelectionForDeckEditFlow().Collider;}, null, false);
			}
			
			AddTeachMethodCall(() => {
				FApp.HUD.PageCollectionSelector.SelectDeckToEdit();
				FApp.HUD.PageDeckBuilder.BeginTeaching("DeckEditFlow", NextTeachStep);
			});
		});
	}
	
	protected void SetupDeckEditReminderFlow1()
	{
		AddTeachDelay(-1);
		// As in CardReplaceFlow1: a failed deck edit ends teaching before the return to
		// multiplayer.
		AddTeachMethodCall(() => {
			if (!FApp.HUD.PageDeckBuilder.DeckEditSucceed)
			{
				CompleteTeaching();
			}
		});
		SetupChangeMode(FPageBlade.Modes.Multiplayer, FLoc.GetString("FlowProgress.DeckEditReminder.Teach004.Details"), string.Empty);
		AddTeachDialogue(cTeachAvatar, FLoc.GetString("FTUE.Headmaster"),
			FLoc.GetString("FlowProgress.DeckEditReminder.Teach005.Details"),
			null, null, InnerDock.UpperRight);
		AddTeachMethodCall(() => {
			ResetFlows();
		});
	}
}
