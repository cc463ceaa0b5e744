using System;
using System.Linq;
using StringHelperMethods;
using System.Runtime.Serialization.Formatters;

using TangoMeta;
using BXPApi.Model;

using Facepunch.Steamworks;
using Facebook.Unity;
using UnityEngine.Analytics;

using BXPCoreUtil.Serialization;
using TangoMetaShared.Serialization;

using BXPUtil.SteamDLC;

using TangoPhoton;
using TangoSim;

public partial class FPageBlade : FPageShell
{
    #region Duel Announce

    /// <summary>
    /// The dialogue only explains the mode switch when the page is not already on DailyQuests.
    /// Otherwise a plain headmaster line plays.
    /// </summary>
    protected void SetupDuelAnnounceFlow()
    {
        if (mMode != Modes.DailyQuests)
        {
            SetupChangeMode(Modes.DailyQuests, FLoc.GetString("FlowProgress.DuelAnnounce.Teach001.Details"), string.Empty);
        }
        else
        {
            AddTeachDialogue(cTeachAvatar,
                                FLoc.GetString("FTUE.Headmaster"),
                                FLoc.GetString("FlowProgress.DuelAnnounce.Teach001b.Details"));
        }

        // The quest page runs its own "DuelAnnounce" teaching and calls NextTeachStep when done.
        // The indefinite delay that follows holds this sequence until that callback arrives.
        AddTeachMethodCall(() =>
        {
            FApp.HUD.PageQuest.BeginTeaching("DuelAnnounce", () => NextTeachStep() );
        }, false);

        AddTeachDelay(-1, false);
                    
        AddTeachMethodCall(() =>
        {
            FApp.HUD.PageBlade.TeachNavigateToMultiplayerPage();

            // The completion step is queued from inside the navigation step. It runs after
            // navigation, not when the sequence is first built.
            AddTeachMethodCall(() =>
            {
                ResetFlows();
                FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.DuelAnnounce, null);
            }, false);

        }, false);
    }

    /// <summary>
    /// Check methods return FF_Remove to drop the flow for good, FF_Fail to retry later, and
    /// FF_Success when teaching has begun. The _Internal variants take force to skip the
    /// eligibility checks. The platform gate and the download gate still apply when force is set.
    /// </summary>
    protected FFlowDesc.FlowFuncReturnValue CheckSoloAndDuelsFlowForSteam()
    {
        return CheckSoloAndDuelsFlowForSteam_Internal();
    }

    /// <summary>
    /// This flow applies only to Steam builds. It waits for asset bundles before checking player
    /// state, and it never needs the player meta when forced.
    /// </summary>
    protected FFlowDesc.FlowFuncReturnValue CheckSoloAndDuelsFlowForSteam_Internal(bool force = false)
    {
        if (FConfig.UseSteam == false)
        {
            return FFlowDesc.FlowFuncReturnValue.FF_Remove;
        }

        if (FAssetBundleManager.IsFinishedDownloading == false)
        {
            return FFlowDesc.FlowFuncReturnValue.FF_Fail;
        }

        if (force == false)
        {
            if (FApp.PlayerMeta == null)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            if (FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.ExternalRealMode) == true)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Remove;
            }

            int totalNumAchieved = 0;
            int num = FApp.GetLastFTUEFinished(out totalNumAchieved);

            // Flows that check a tutorial threshold use a last-finished index. Here at least index
            // 2 must be reached before the Steam solo-and-duels announcement may show; lower
            // values keep the flow pending as FF_Fail rather than removing it.
            int lastFTUEComplete = 2;
            if (num < lastFTUEComplete)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }
        }

        // The server is told the flow is complete before the teaching starts. A crash or quit
        // mid-dialogue therefore does not replay this announcement on the next launch.
        FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.ExternalRealMode, null);

        // Setting AllowForcedFlows to false stops other forced flows from starting while this
        // teaching sequence is running. The same pattern runs through every Check method that
        // returns FF_Success.
        AllowForcedFlows = false;
        mCurrentFlow = FlowProgress.ExternalRealMode;
        BeginTeaching("SoloAndDuelsAnnounceForSteam");

        return FFlowDesc.FlowFuncReturnValue.FF_Success;
    }

    protected void SetupSoloAndDuelsAnnounceForSteam()
    {
		AddTeachDialogue(
				cTeachAvatar,
				FLoc.GetString("FTUE.Headmaster"),
				FLoc.GetString("PostFTUEDialog01"),
				null,
				null,
				default(InnerDock),
				null,
				true,
				true,
				250,
				-250,
				FLoc.GetString("OkButton")
				).DimValues = new TeachingDimValues(true);

        AddTeachMethodCall(() =>
        {
            ResetFlows();
        }, false);
    }

    protected FFlowDesc.FlowFuncReturnValue CheckSoloAndDuelsFlow()
    {
        return CheckSoloAndDuelsFlow_Internal();
    }

    protected FFlowDesc.FlowFuncReturnValue CheckSoloAndDuelsFlow_Internal(bool force = false)
    {
        // Non-Steam-only flows mark themselves complete on Steam builds before removing
        // themselves. This keeps the server's progress record consistent across platforms.
        if (FConfig.UseSteam)
        {
            FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.PostFTUEAnnouncements, null);
            return FFlowDesc.FlowFuncReturnValue.FF_Remove;
        }

        if (force == false)
        {
            if (FApp.PlayerMeta == null)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            if (FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.PostFTUEAnnouncements) == true)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Remove;
            }

            if (!FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.DuelAnnounce))
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            if (!FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.DailyQuests))
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            // Quest DBID 70 is the announcement quest. Its name must appear in QuestsCompleted
            // with a count above zero. A missing entry and a zero count both keep the flow
            // waiting.
            FProtoQuest announcementQuest = TangoMeta.FMeta.QuestManager.GetQuestByDBID(70);
            IPlayerStats stats = FApp.MetaManager.GetStatsManager().PlayerStatsReadable;
            
            ulong quantity = 0UL;
            if (stats.QuestsCompleted.TryGetValue(announcementQuest.Name, out quantity) == false ||
                quantity == 0UL)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            int totalNumAchieved = 0;
            int lastTutorialFTUE = 2;
            int num = FApp.GetLastLevelFinished("CouncilCampaign", out totalNumAchieved);
            // Players who already reached campaign index 2 or beyond skip the announcement. It is
            // marked complete and removed without being shown.
            if (num >= lastTutorialFTUE)
            {
                FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.PostFTUEAnnouncements, null);
                return FFlowDesc.FlowFuncReturnValue.FF_Remove;
            }
        }

        // Unlike the Steam variant, the download gate here comes after the eligibility checks. It
        // is therefore also applied when force is true.
        if (FAssetBundleManager.IsFinishedDownloading == false)
        {
            return FFlowDesc.FlowFuncReturnValue.FF_Fail;
        }

        // go! 
        FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.PostFTUEAnnouncements, null);

        AllowForcedFlows = false;
        mCurrentFlow = FlowProgress.PostFTUEAnnouncements;
        BeginTeaching("SoloAndDuelsAnnounce");
        return FFlowDesc.FlowFuncReturnValue.FF_Success;
    }

    protected void SetupSoloAndDuelsFlow()
    {
        AddTeachDialogue(
                cTeachAvatar,
                FLoc.GetString("FTUE.Headmaster"),
                FLoc.GetString("FlowProgress.SoloAndDuelsAnnounce.Teach001.Details"));

        AddTeachMethodCall(() =>
        {
            ResetFlows();
        }, false);
    }
    #endregion


    #region Second Quest Flow

    protected FFlowDesc.FlowFuncReturnValue CheckDuelChestAnnounceFlow()
    {
        return CheckDuelChestAnnounceFlow_Internal();
    }


    protected FFlowDesc.FlowFuncReturnValue CheckSecondQuestRedemptionFlow()
    {
        return CheckSecondQuestRedemptionFlow_Internal();
    }

    protected FFlowDesc.FlowFuncReturnValue CheckSecondQuestRedemptionFlow_Internal(bool force = false)
    {
        if (FConfig.UseSteam)
        {
            FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.SecondQuestRedemption, null);
            return FFlowDesc.FlowFuncReturnValue.FF_Remove;
        }

        if (force == false)
        {
            if (FApp.PlayerMeta == null)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            if (FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.PurchasingQuestsByGems) == false)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            if (!FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.DailyQuestRedemption))
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }
        }

        // Unlike in the daily variant, the open-slot check sits outside the force block. A forced
        // run with no redeemable teaching quest still returns FF_Fail. FApp.PlayerMeta is assumed
        // non-null when forced.
        bool hasOpenSlot = FApp.PlayerMeta.Quests.HasRedeemableTeachingQuest();
        if (hasOpenSlot == false)
        {
            return FFlowDesc.FlowFuncReturnValue.FF_Fail;
        }
        mCurrentFlow = FlowProgress.SecondQuestRedemption;

        AllowForcedFlows = false;
        BeginTeaching("SecondQuestRedemption");

        return FFlowDesc.FlowFuncReturnValue.FF_Success;
    }


    protected FFlowDesc.FlowFuncReturnValue CheckDailyQuestRedemptionFlow()
    {
        return CheckDailyQuestRedemptionFlow_Internal();
    }

    protected FFlowDesc.FlowFuncReturnValue CheckDailyQuestRedemptionFlow_Internal(bool force = false)
    {
        if (FConfig.UseSteam)
        {
            FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.DailyQuestRedemption, null);
            return FFlowDesc.FlowFuncReturnValue.FF_Remove;
        }


        if (force == false)
        {
            if (FApp.PlayerMeta == null)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            // An already-completed redemption returns FF_Fail, not FF_Remove, so this flow keeps
            // being rechecked.
            if (FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.DailyQuestRedemption) == true)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            if ( FVisPlayerFeatureHelper.GetFeatureAvailable( PlayerFeatures.PurchasingQuestsByGems ) == false )
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            // Teaching only starts when there is a teaching quest that can be redeemed, since the
            // guided steps act on that quest.
            bool hasOpenSlot = FApp.PlayerMeta.Quests.HasRedeemableTeachingQuest();
            if (hasOpenSlot == false)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }
        }

        mCurrentFlow = FlowProgress.DailyQuestRedemption;
        AllowForcedFlows = false;
        BeginTeaching("DailyQuestRedemption");

        return FFlowDesc.FlowFuncReturnValue.FF_Success;
    }
    #endregion

    #region DuelChestAnnounce 

    protected FFlowDesc.FlowFuncReturnValue CheckDuelChestAnnounceFlow_Internal(bool force = false)
    {
        // This is not applicable for steam builds.
        if (FConfig.UseSteam )
        {
            FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.DuelChestAnnounce, null);
            return FFlowDesc.FlowFuncReturnValue.FF_Remove;
        }

        if (force == false)
        {
            if (FApp.PlayerMeta == null)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            if (FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.DuelChestAnnounce) == true)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Remove;
            }

            if( FVisPlayerFeatureHelper.GetFeatureAvailable( PlayerFeatures.MultiplayerChallenges ) == false )
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            FStatsManager sm = FApp.MetaManager.GetStatsManager();
            // When the "PVP" stat is missing entirely, the two-game minimum is skipped. Only
            // DuelChestPoints then gates the announcement.
            if (sm.PlayerStatsReadable.GamesPlayed.ContainsKey("PVP"))
            {
                // The stored count is cast to uint before comparing. A player with 0 or 1 PvP
                // games waits. 2 or more may see the announcement if duel chest points are
                // non-zero.
                uint numPvP = (uint)sm.PlayerStatsReadable.GamesPlayed["PVP"];
                if (numPvP < 2)
                {
                    return FFlowDesc.FlowFuncReturnValue.FF_Fail;
                }
            }

            if (FApp.PlayerMeta.DuelChestPoints == 0)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }
        }

        FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.DuelChestAnnounce, null);

        mCurrentFlow = FlowProgress.DuelChestAnnounce;
        AllowForcedFlows = false;
        BeginTeaching("DuelChestAnnounce");

        return FFlowDesc.FlowFuncReturnValue.FF_Success;
    }

    #endregion

    #region DailyQuestAnnounce

    protected FFlowDesc.FlowFuncReturnValue CheckDailyQuestAnnounceFlow()
    {
        return CheckDailyQuestAnnounceFlow_Internal();
    }

    protected FFlowDesc.FlowFuncReturnValue CheckDailyQuestAnnounceFlow_Internal(bool force = false)
    {
        if (FConfig.UseSteam)
        {
            FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.DailyQuestAnnounce, null);
            return FFlowDesc.FlowFuncReturnValue.FF_Remove;
        }

        if (force == false)
        {
            if (FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.PurchasingQuestsByGems) == false)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            // mDailyQuestsShown blocks a retry within this session, independent of server
            // progress.
            if (mDailyQuestsShown == true)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            if (FApp.PlayerMeta == null)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            if (FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.DailyQuestAnnounce) == true)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            // An empty quest list means there is nothing to point at yet, so the flow waits.
            if (FApp.PlayerMeta.Quests.Count == 0)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }
        }

        // This flow does not clear AllowForcedFlows, unlike its siblings. Other forced flows may
        // still start during it.
        FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.DailyQuestAnnounce, null);
        
        mCurrentFlow = FlowProgress.DailyQuestAnnounce;
        BeginTeaching("DailyQuestAnnounce");

        return FFlowDesc.FlowFuncReturnValue.FF_Success;
    }

    #endregion

    #region CraftingAnnounce


    protected FFlowDesc.FlowFuncReturnValue CheckCraftingAnnounceFlow()
    {
        return CheckCraftingAnnounceFlow_Internal();
    }

    protected FFlowDesc.FlowFuncReturnValue CheckCraftingAnnounceFlow_Internal(bool force = false)
    {
        if (force == false)
        {
			if (object.ReferenceEquals(null, FApp.PlayerMeta))
			{
				return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			}

			if (FApp.PlayerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.Crafting) == false ||
				FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.CraftingAnnounce) == true)
			{
				return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			}

            if (object.ReferenceEquals(null, TangoMeta.FMeta.CraftingManager))
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            if (object.ReferenceEquals(null, FApp.MetaManager))
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            IPlayerStats stats = FApp.MetaManager.GetStatsManager().PlayerStatsReadable;
            
            // A player who has already crafted, or has a station mid-craft, needs no crafting
            // announcement. It is marked complete and dropped.
            if( stats.RecipesCrafted.Count > 0 )
            {
				FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.CraftingAnnounce, null);
				return FFlowDesc.FlowFuncReturnValue.FF_Remove;
            }
            else if (FApp.PlayerMeta.OwnedCraftingStations.Any(x => x.Value.IsCrafting))
            {
                FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.CraftingAnnounce, null);
                return FFlowDesc.FlowFuncReturnValue.FF_Remove;
            }
		}

		mCurrentFlow = FlowProgress.CraftingAnnounce;
		AllowForcedFlows = false;
		BeginTeaching("CraftingAnnounce");

		return FFlowDesc.FlowFuncReturnValue.FF_Success;
	}

    protected FFlowDesc.FlowFuncReturnValue CheckSealConversionFlow()
    {
        if (FApp.PlayerMeta == null)
        {
            return FFlowDesc.FlowFuncReturnValue.FF_Fail;
        }

        if (FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.SealConversion))
        {
            return FFlowDesc.FlowFuncReturnValue.FF_Remove;
        }

        // Seals can be converted if any station holds a started recipe transaction or any seal
        // count is positive. With neither, the flow completes silently.
        bool redeemable = FApp.PlayerMeta.OwnedCraftingStations.Any(x => x.Value.RecipeStartedTransactionID.HasValue);

        foreach (var seal in FApp.PlayerMeta.Seals)
            if (seal.Value > 0)
                redeemable = true;

        if (!redeemable)
        {
            FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.SealConversion, null);
            return FFlowDesc.FlowFuncReturnValue.FF_Remove;
        }

        // This check may run repeatedly while the conversion is outstanding. The convert call and
        // analytics fact are only sent when the flow is first entered, which avoids duplicate
        // conversion requests. The captured value must be read before mCurrentFlow is overwritten.
        bool currentFlowIsThis = mCurrentFlow == FlowProgress.SealConversion;

        mCurrentFlow = FlowProgress.SealConversion;
        AllowForcedFlows = false;

        if (!currentFlowIsThis)
        {
            FApp.MetaManager.CallConvertSealsToInk(HandleSealConversionResponse);
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTeachFlow(FApp.MetaManager, 
                                                                            "TeachFlowEvent",
                                                                            "ShowSealConversion",
                                                                            TangoMeta.eTeachFlowState.ShowMessage,
                                                                            1, 1);
        }

        return FFlowDesc.FlowFuncReturnValue.FF_Success;
    }

    protected void HandleSealConversionResponse(FMetaCommand command, FMetaCommandResult result)
    {
        // Any result of another type, including null, ends the flow without marking SealConversion
        // complete. The conversion will be tried again on a later check.
        var typedResult = result as FMetaCommandConvertExtraCardsResult;
        if (typedResult == null)
        {
            ResetFlows();
            return;
        }

        string okButtonText = FLoc.GetString("OkButton");
        // If the only conversion result is entity 10001 granting a positive gem quantity, the
        // button reads Next instead of OK, because another step follows.
        if (typedResult.ConvertResults != null && typedResult.ConvertResults.Count == 1 && typedResult.ConvertResults[0].Entity == 10001)
        {
            var metaChange = typedResult.ConvertResults[0] as TangoMeta.FMetaChangeResource;
            if (metaChange.GetResourceType() == ResourceType.Gems && ((FMetaChange)metaChange).Quantity > 0)
            {
                okButtonText = FLoc.GetString("NextButton");
            }
        }

        // The same callback serves the OK, close and back actions. Every way out of the dialog
        // hands the result on and then finishes the flow.
        System.Action okCallback = () =>
        {
            Assets.Scripts.FCraftingHelper.HandleConvertCardsResult(command, result, new System.Action(FinishSealConversionFlow));
        };
        var dialog = FApp.HUD.OpenOkDialog(FLoc.GetString("Crafting.ConvertSealsToInk.Title"),
                                FLoc.GetString("Crafting.ConvertSealsToInk.Details"),
                                okCallback,
                                okCallback,
                                okCallback,
                                FUIPage.TransitionStyles.Fade,
                                FPageOkDialog.AndroidBackButtonType.Button0);
        dialog.Button0.SetText(okButtonText);
    }

    /// <summary>
    /// Completion is recorded only after the conversion result has been handled, unlike the
    /// announce flows that mark completion up front.
    /// </summary>
    protected void FinishSealConversionFlow()
    {
        ResetFlows();
        FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.SealConversion, null);
    }

    #endregion

    #region VideoAdsAnnounce

    protected FFlowDesc.FlowFuncReturnValue CheckVideoAdAnnounceFlow()
    {
        return CheckVideoAdAnnounceFlow_Internal();
    }

    protected FFlowDesc.FlowFuncReturnValue CheckVideoAdAnnounceFlow_Internal(bool force = false)
    {
        if (force == false)
        {
            if (FApp.PlayerMeta == null)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

			if (FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.VideoAdAnnounce) == true)
			{
				return FFlowDesc.FlowFuncReturnValue.FF_Remove;
			}

            if (FApp.PlayerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.RewardVideoAds) == false)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            if (FApp.MetaManager == null)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

			int totalNumAchieved = 0;
			int minimumProgressionRequired = 1;
            int num = FApp.GetLastLevelFinished("CouncilCampaign", out totalNumAchieved);
			// Campaign progress must reach at least index 1 before reward videos are announced.
			if (num < minimumProgressionRequired)
			{
				return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			}
        }

        // This completion check runs even when forced, so a forced call never replays an
        // announcement the server already recorded.
        if (FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.VideoAdAnnounce) == true)
        {
            return FFlowDesc.FlowFuncReturnValue.FF_Remove;
        }

        // go! 
        mCurrentFlow = FlowProgress.VideoAdAnnounce;

        AllowForcedFlows = false;
        BeginTeaching("VideoAdAnnounce");
        return FFlowDesc.FlowFuncReturnValue.FF_Success;
    }

    protected void SetupVideoAdAnnounceFlow()
    {
        if (mMode != Modes.Multiplayer)
        {
            SetupChangeMode(Modes.Multiplayer, FLoc.GetString("FlowProgress.VideoAdAnnounce.ChangeMode"), string.Empty);
        }

        AddTeachMethodCall(() =>
        {
            FApp.HUD.PageMultiplayer.BeginTeaching("VideoAdAnnounce", () => NextTeachStep() );
        }, false);

        // A delay of -1 waits until the multiplayer page's teaching calls NextTeachStep.
        AddTeachDelay(-1, false);

        AddTeachMethodCall(() =>
        {
            ResetFlows();
        }, false);
    }

    #endregion

    #region Steam Starter Pack Redemption Flow

    protected FFlowDesc.FlowFuncReturnValue CheckSteamStarterPackUnredeemedFlow()
    {
        return CheckSteamStarterPackUnredeemedFlow_Internal();
    }

    protected FFlowDesc.FlowFuncReturnValue CheckSteamStarterPackUnredeemedFlow_Internal(bool force = false)
    {
        // This flow is meant only for steam clients.
        if (FConfig.UseSteam == false)
        {
            return FFlowDesc.FlowFuncReturnValue.FF_Remove;
        }

        if (force == false)
        {
			if (FApp.PlayerMeta == null)
			{
				return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			}

			if (FApp.MetaManager == null)
			{
				return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			}

			if (FApp.PlayerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.SteamExclusiveStarterPacks) == false)
			{
				return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			}

			FStatsManager statsManager = FApp.MetaManager.GetStatsManager();
			if (statsManager == null)
			{
				return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			}

			IPlayerStats stats = statsManager.PlayerStatsReadable;
			if (stats == null)
			{
				return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			}

			FSteamManager steamManager = FApp.SteamManager;
			if (steamManager == null)
			{
				return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			}

			Facepunch.Steamworks.Client client = steamManager.SteamClient;
			if (client == null)
			{
				return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			}

			// You shouldn't be able to redeem it if you don't own the game.
			if (client.SteamId == 0)
			{
				return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			}

			// A borrowed copy, such as one shared through family sharing, has an owner different
			// from the current user, so the reminder is withheld.
			if (client.SteamId != client.OwnerSteamId)
			{
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			}

            // The awarded stat counts as claimed at 1 or more. Both it and the session's claim
            // flag remove the flow for good. A null session also removes it rather than retrying.
            if (stats.MiscStats.ContainsKey("SteamPack01_Awarded") &&
                stats.MiscStats["SteamPack01_Awarded"] >= 1)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Remove;
            }

            FTangoSession session = FApp.MetaManager.GetSession();
            if (session == null || session.HasClaimedSteamPack)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Remove;
            }
        }

        // This flow is never marked complete on the server here. It keeps returning FF_Success
        // until one of the claimed checks removes it.
        mCurrentFlow = FlowProgress.SteamSteamStarterPackUnredeemedFlow;
        AllowForcedFlows = false;
        BeginTeaching("SteamStarterPackUnredeemedFlow");

        return FFlowDesc.FlowFuncReturnValue.FF_Success;
    }

    #endregion

    #region StarterPack Announce

    protected FFlowDesc.FlowFuncReturnValue CheckStarterPackAnnounceFlow()
    {
        return CheckStarterPackAnnounceFlow_Internal();
    }

    protected FFlowDesc.FlowFuncReturnValue CheckStarterPackAnnounceFlow_Internal(bool force = false)
    {
        if (FConfig.UseSteam)
        {
            FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.AnnounceStarterPack, null);
            return FFlowDesc.FlowFuncReturnValue.FF_Remove;
        }

        if (force == false)
        {
            if (FApp.PlayerMeta == null)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            if (FApp.MetaManager == null)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            if (FApp.PlayerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.Advertising) == false)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            // DateTime.MinValue means no expiration was set, so only a real past expiration ends
            // the offer.
            if (FApp.PlayerMeta.StarterPackExpiration < DateTime.UtcNow &&
                FApp.PlayerMeta.StarterPackExpiration != DateTime.MinValue)
            {
                FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.AnnounceStarterPack, null);
                return FFlowDesc.FlowFuncReturnValue.FF_Remove;
            }

            bool everBought = FApp.PlayerMeta.GetNumberPackPurchases("StarterPack01") != 0;
            if (everBought)
            {
                FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.AnnounceStarterPack, null);
                return FFlowDesc.FlowFuncReturnValue.FF_Remove;
            }

            if (FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.AnnounceStarterPack))
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Remove;
            }

            // This repeats the Advertising check above and always passes at this point.
            if (FApp.PlayerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.Advertising) == false)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            if (FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.PostFTUEAnnouncements) == false)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            // Don't show this one until the player has challenged once.
            bool hasChallenged = false;
            FStatsManager sm = FApp.MetaManager.GetStatsManager();
            if (sm.PlayerStatsReadable.GamesPlayed.ContainsKey("Challenge"))
            {
                uint numChallenged = (uint)sm.PlayerStatsReadable.GamesPlayed["Challenge"];
                if (numChallenged > 0)
                {
                    hasChallenged = true;
                }
            }
            if (!hasChallenged)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }
        }

        FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.AnnounceStarterPack, null);

        mCurrentFlow = FlowProgress.AnnounceStarterPack;
        AllowForcedFlows = false;
        BeginTeaching("StarterPackAnnounce");

        return FFlowDesc.FlowFuncReturnValue.FF_Success;
    }

    #endregion

    #region Care Package STarter Pack Announce

    protected FFlowDesc.FlowFuncReturnValue CheckCarePackageAnnounceFlow()
    {
        return CheckCarePackageAnnounceFlow_Internal();
    }

    protected FFlowDesc.FlowFuncReturnValue CheckCarePackageAnnounceFlow_Internal(bool force = false)
    {
        if (FConfig.UseSteam)
        {
            FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.AnnounceCarePackage, null);
            return FFlowDesc.FlowFuncReturnValue.FF_Remove;
        }

        if (force == false)
        {
            if (FApp.PlayerMeta == null)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            if (FApp.MetaManager == null)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            // Unlike the starter pack flow, MinValue is not excluded here. An unset expiration
            // counts as expired, and the care package is marked complete and removed.
            if (FApp.PlayerMeta.StarterPackExpiration < DateTime.UtcNow)
            {
                FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.AnnounceCarePackage, null);
                return FFlowDesc.FlowFuncReturnValue.FF_Remove;
            }

            if (FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.AnnounceCarePackage))
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Remove;
            }

            // The care package waits until the starter pack announcement has been completed.
            if (FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.AnnounceStarterPack) == false)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            bool everBought = FApp.PlayerMeta.GetNumberPackPurchases("StarterPack02") != 0;
            if (everBought)
            {
                FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.AnnounceCarePackage, null);
                return FFlowDesc.FlowFuncReturnValue.FF_Remove;
            }

            if (FApp.PlayerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.Advertising) == false)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            // Players below level 5 wait; level 5 and above qualify.
            const int playerLevelMin = 5;
            if (FApp.PlayerMeta.PlayerLevel < playerLevelMin)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }
        }

        FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.AnnounceCarePackage, null);

        mCurrentFlow = FlowProgress.AnnounceCarePackage;
        AllowForcedFlows = false;
        BeginTeaching("CarePackageAnnounce");

        return FFlowDesc.FlowFuncReturnValue.FF_Success;
    }

    #endregion

    #region Meta Changes Flow

    protected FFlowDesc.FlowFuncReturnValue CheckMetaChangesFlow()
    {
        return CheckMetaChangesFlow_Internal();
    }

    protected FFlowDesc.FlowFuncReturnValue CheckMetaChangesFlow_Internal(bool force = false)
    {
        if (force == false)
        {
            if (FApp.PlayerMeta == null)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            if (FApp.MetaManager == null)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            if (FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.MetaGameDialog))
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Remove;
            }
        }

        // The meta-game dialog is pushed directly, not through a teaching sequence. Completion is
        // recorded only when Collect is pressed, so dismissing it any other way lets it show
        // again.
        FPageFancyMarketingDialog dialog = new FPageFancyMarketingDialog("MetaGame");
        dialog.SetupTitleBar(FLoc.GetString("NewMetaEconomy.Title1"), "BlackSquare.png", 0.5f, 8f, null, false);
        dialog.SetupScreenCollider(false, null);
        dialog.SetupForMetaGame();
        dialog.Setup2Buttons(FLoc.GetString("CollectButtonLowercase"),
                                CollectMetaGameChangesReward,
                                null,
                                string.Empty, HandleRedditButton);
        dialog.Finish();
        dialog.TransitionStyle = FUIPage.TransitionStyles.Fade;
        FApp.HUD.PushPage(dialog);

        AllowForcedFlows = false;

        mCurrentFlow = FlowProgress.MetaGameDialog;

        return FFlowDesc.FlowFuncReturnValue.FF_Success;
    }

    protected void CollectMetaGameChangesReward()
    {
        // The server call and its callback perform the reward and completion. The dialog itself
        // grants nothing.
        FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.MetaGameDialog, CollectMetaGameChangesRewardCallback);
    }

    protected void HandleRedditButton()
    {
        UnityEngine.Application.OpenURL(FConfig.RedditSocialURL);
    }

    #endregion
}
