using UnityEngine;
using System;
using System.Collections.Generic;
using TangoMeta;
using TangoMetaShared;

public partial class FPageBlade : FPageShell
{
    override public void HandleAddedToStage()
    {
        mTrackForcedFlows = true;

        // we're going to push under ourselves so always start off the background page pushed underneath the bottom level
        if (!FApp.HUD.PageBackground.OnStage)
        {
            FApp.HUD.PushPageUnder(FApp.HUD.PageBackground, this, false);
        }
        FAssetBundleManager.OnDownloadPhaseComplete -= BackgroundDownloadPhaseComplete;
        FAssetBundleManager.OnDownloadPhaseComplete += BackgroundDownloadPhaseComplete;

        LayoutPage();

        FApp.SoundManager.PlayMusic("MainMenuTheme", 1.0f, 0.25f);

        // open it up
        SetMode(FPageBlade.Modes.None, true, string.Empty);

        base.HandleAddedToStage();

        FApp.MetaManager.PlayerMetaSet -= RefreshPlayerMeta;
        FApp.MetaManager.PlayerMetaSet += RefreshPlayerMeta;

        if (FApp.PlayerMeta != null)
        {
            FApp.PlayerMeta.AddNewCardEvent(FApp.HUD.PageDeckBuilder.NewCardEvent);
            FApp.PlayerMeta.AddNewShardEvent(FApp.HUD.PageDeckBuilder.NewShardEvent);
            CheckAccountSecurity();

            if (FApp.PlayerMeta.Quests != null)
            {
                for (int i = 0; i < FApp.PlayerMeta.Quests.Count; ++i)
                {
                    if (FApp.PlayerMeta.Quests[i].Complete)
                    {
                        FEntityActionSequence seq = new FEntityActionSequence(
                                new FEntityAction[] { 
                                new FEntityActionDelay(0.5f),
                                new FEntityActionCallMethod(delegate() {
                                    FApp.SoundManager.PlaySoundSet("UI.QuestReadyToCollect");
                                }),
                            }
                        );
                        AddAction(seq);
                        break;
                    }
                }
            }
        }

        Futile.Instance.RemoveSignalUpdate(HandleUpdate);
        Futile.Instance.AddSignalUpdate(HandleUpdate);

        FApp.AddClearDataEvent(DataCleared);

        SyncResourcesAndDebug();
        SyncSpindleEntryNew(false);

        CheckBadHash();
        ResetFlows();
        CheckCampaignFlow();

        if (mDialog != null)
        {
            TransitionIn(mDialog);
        }

        Futile.AtlasManager.ResetUseCount3d();
    }

    override public void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();

        FAssetBundleManager.OnDownloadPhaseComplete -= BackgroundDownloadPhaseComplete;

        FApp.MetaManager.PlayerMetaSet -= RefreshPlayerMeta;
        if (FApp.PlayerMeta != null)
        {
            FApp.PlayerMeta.RemoveNewCardEvent(FApp.HUD.PageDeckBuilder.NewCardEvent);
            FApp.PlayerMeta.RemoveNewShardEvent(FApp.HUD.PageDeckBuilder.NewShardEvent);
        }

        Futile.Instance.RemoveSignalUpdate(HandleUpdate);

        FApp.RemoveClearDataEvent(DataCleared);
    }

    protected override void HandleUpdate()
    {
        base.HandleUpdate();

        FPlayerMeta playerMeta = FApp.PlayerMeta;

        if (playerMeta != null && playerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.BuiltInStarterPack) && playerMeta.StarterPackExpiration == System.DateTime.MinValue)
        {
            // Attempt to unlock built-in starter pack (only needed for upgrading from old clients.)
            FApp.MetaManager.CallInitStarterPack(FApp.UtcNow, null);
        }

        if (mResourceNode != null && FApp.PlayerMeta != null && !FApp.HUD.PageRewards.OnStage)
        {
            SetDisplayGold(FApp.PlayerMeta.Gold);
            SetDisplayGems(FApp.PlayerMeta.Gems);
            SetDisplayInks(FApp.PlayerMeta.Ink);

            mResourceNode.SetPlayerLevel(FApp.PlayerMeta.PlayerLevel);
        }

        UpdateTimeDisplay();
        UpdateVersionAndAuthData();
        UpdateConnection();
        UpdateQuestCooldownTimers();
        UpdateStations();
        UpdateChat();
        UpdateBackgroundDL();
        UpdateLogoutDetection();

        Futile.IsInAGame = false;

        if (FApp.HUD.TopPage == this)
        {
            if (NeedToShowWelcomeDialog)
            {
                bool showNickname = mCurrentFlow == FlowProgress.GetNickname;

                if (showNickname)
                {
                    FApp.HUD.PageWelcome.ClearFlowStates();
                    FApp.HUD.PageWelcome.AddFlowState(FPageWelcome.States.GetNickname);

                    // could show punch card here too but we need to send the server the nickname first
                    // we now send the player name state back to the server when it is changed (in FPageGuidePrefixes)
                }

                CreateWelcomeDialog(showNickname, true);
            }

            // hacking this in here to fix players coming out of flash where things are completed but not
            // a client copy of the player meta [BUG-12004]
            string tmpErrorMessage;
            if (mCurrentFlow == FlowProgress.SetNickname && FApp.PlayerMeta != null)
            {
                if (!string.IsNullOrEmpty(FApp.PlayerMeta.UserFriendlyName) && FPlayerMeta.IsValidUsername(FApp.PlayerMeta.UserFriendlyName, out tmpErrorMessage))
                {
                    FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.SetNickname, null);

                    mCurrentFlow = FlowProgress.None;
                    AllowForcedFlows = true;
                }
            }

            if (FConfig.UseSteam)
            {
                ProcessIncompleteSteamPurchases();
            }

            FPageMultiplayer pageMultiplayer = FApp.HUD.PageMultiplayer;
            // Show most recent pack opening if necessary.
            // We don't just call CheckViewPack because the new packs may not be unopened.
            if (pageMultiplayer != null && FApp.PlayerMeta != null && pageMultiplayer.OpenMostRecentPack && FApp.PlayerMeta.Packs.Count > 0)
            {
                FApp.HUD.PageMultiplayer.OpenMostRecentPack = false;
                FApp.HUD.PageMultiplayer.HandleOpenPack(null, null, true);
            }
            else if (!pageMultiplayer.HasOpeningPackNames && pageMultiplayer.UnopenedIAPPacks.Count > 0)
            {
                // - must be the pack database ID
                FApp.HUD.PageMultiplayer.HandleOpenPack(pageMultiplayer.UnopenedIAPPacks[0], null, true);
            }
            else
            {
                // See if there are any packs awarded from reward videos that need to be unwrapped.
                FPlayerPack packToOpen = null;
                if (FApp.PlayerMeta != null)
                {
                    packToOpen = FApp.PlayerMeta.GetNextAutoOpenPack();
                }

                if (packToOpen != null)
                {
                    FApp.HUD.PageMultiplayer.HandleOpenPack(packToOpen, null, true);
                }
                // Otherwise, see if there are any rewards that need to be claimed.
                else if (FApp.PlayerData != null && !FApp.IronSourceClaimingReward && !FApp.HUD.PageIronSourceVideoBackground.OnStage)
                {
                    string nextReward = FApp.PlayerData.GetNextRewardVideoToClaim();
                    if (!string.IsNullOrEmpty(nextReward))
                    {
                        FApp.IronSourceClaimingReward = true;
                        FApp.MetaManager.CallClaimVideoReward(nextReward, FApp.UtcNow, (FMetaCommand returnedCommand, FMetaCommandResult result) =>
                            {
                                // Whether successfully or not, we should remove the claim.
                                FApp.IronSourceClaimingReward = false;
                                FApp.PlayerData.RemoveRewardVideoToClaim(nextReward);
                            }
                        );
                    }
                }
            }
        }

        UpdateFriendlyGames();
    }

    /// <summary>
    /// Completed steam transactions that somehow didn't get reported to the meta server.
    /// </summary>
    private void ProcessIncompleteSteamPurchases()
    {
        if (!FConfig.UseSteam)
        {
            return;
        }

        FMetaManagerClient metaManager = FApp.MetaManager;
        if (metaManager == null)
        {
            return;
        }

        FPlayerMeta playerMeta = FApp.PlayerMeta;
        if (playerMeta == null)
        {
            return;
        }

        if (metaManager.TryConcernBlock(true))
        {
            FCoreUtil.Log("ProcessIncompleteSteamPurchases() - MetaConcernLevel too high.");
            return;
        }

        List<IncompleteSteamPurchase> steamPurchasesToFinalize = FApp.SteamPurchasesToFinalize;
        if (steamPurchasesToFinalize != null && steamPurchasesToFinalize.Count > 0)
        {
            foreach (IncompleteSteamPurchase purchase in steamPurchasesToFinalize)
            {
                // Pass OrderIDs along in the closure since they could potentially get blown away in development mode.
                // No sense adding the 'order not found' cases (i.e. dev mode) to all of the other commands
                // just for this.
                // This routine is only for any edge cases.
                IncompleteSteamPurchase sptf = purchase;
                metaManager.CallSteamFinalizeTxn 
                (
                    purchase.OrderID,
                    delegate(FMetaCommand returnedCommand, FMetaCommandResult result)
                    {
                        FCoreUtil.Log(string.Format("ProcessIncompleteSteamPurchases() - CallSteamFinalizeTxn(OrderID:{0}) returned.  Result={1}",
                            sptf.OrderID,
                            result.Validity.ToString()));

                        FMetaCommandSteamFinalizeTransactionResult typedResult = result as FMetaCommandSteamFinalizeTransactionResult;
                        if (typedResult != null)
                        {
                            FMetaProtoPack metaPack = FIAPManager.GetPackByPackDBID(typedResult.PackDBID);
                            if (metaPack != null)
                            {
                                // Simulate a purchase complete message so corresponding tracking can occur.
                                string orderID = typedResult.OrderID.ToString();
                                FStorekit.PurchaseComplete(metaPack.StoreID, $"{orderID}", false, false);
                            }
                        }
                    }
                );
            }
        }

        List<IncompleteSteamPurchase> steamPurchasesToRedeem = FApp.SteamPurchasesToRedeem;
        if (steamPurchasesToRedeem != null && steamPurchasesToRedeem.Count > 0)
        {
            foreach (IncompleteSteamPurchase purchase in steamPurchasesToRedeem)
            {
                FMetaProtoPack metaPack = FIAPManager.GetPackByPackDBID(purchase.PackDBID);
                if (metaPack != null)
                {
                    // Simulate a purchase complete message so corresponding tracking can occur.
                    string orderID = purchase.OrderID.ToString();
                    FStorekit.PurchaseComplete(metaPack.StoreID, $"{orderID}", false, false);
                }
            }
        }

        // Clear the pending purchases.
        FApp.SteamPurchasesToFinalize = null;
        FApp.SteamPurchasesToRedeem = null;
    }
    
    public bool IsSteamPackAvailable()
    {
        if (!FConfig.UseSteam)
        {
            return false;
        }

        FMetaManagerClient metaManager = FApp.MetaManager;
        if (metaManager == null)
        {
            return false;
        }

        FPlayerMeta playerMeta = FApp.PlayerMeta;
        if (playerMeta == null)
        {
            return false;
        }

        if (!playerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.SteamPack))
        {
            return false;
        }

        FStatsManager statsManager = metaManager.GetStatsManager();
        if (statsManager == null)
        {
            return false;
        }

        IPlayerStats playerStats = statsManager.PlayerStatsReadable;
        if (playerStats == null)
        {
            return false;
        }

        FSteamManager steamManager = FApp.SteamManager;
        if (steamManager == null)
        {
            return false;
        }

        Facepunch.Steamworks.Client client = steamManager.SteamClient;
        if (client == null)
        {
            return false;
        }

        // is steam initialized?
        if (client.SteamId == 0)
        {
            return false;
        }

        // is this a subscription from the player himself
        if (client.SteamId != client.OwnerSteamId)
        {
            return false;
        }

        // is this already awarded?
        if (playerStats.MiscStats.ContainsKey("SteamPack01_Awarded") && playerStats.MiscStats["SteamPack01_Awarded"] >= 1)
        {
            return false;
        }

        return true;
    }
    
    /// <summary>
    /// Periodically check to see if steam pack is available
    /// </summary>
    public void ProcessSteamPack(MetaCommandCallback callback)
    {
        FMetaManagerClient metaManager = FApp.MetaManager;
        if (metaManager == null)
        {
            return;
        }

        if (mHasSentClaimSteamPackCommand)
        {
            return;
        }

        if (IsSteamPackAvailable())
        {
            // Only execute the claim once.
            mHasSentClaimSteamPackCommand = true;
            metaManager.CallClaimSteamPack(callback);
        }
    }

    public bool HasSentClaimSteamPackCommand
    {
        get { return mHasSentClaimSteamPackCommand; }
    }
    
    public void UpdateFriendlyGames()
    {
        //should only show the popup if we are in pregame
        if (FApp.SocialManager.HasFriendlyGames() && FApp.MetaConnection.CanSendMessage(false))
        {
            NetworkProtocols.FriendlyGameInfo pendingInvite = FApp.SocialManager.GetOldestFriendlyGameDirectInvite();
            NetworkProtocols.FriendlyGameInfo hostedGame = FApp.SocialManager.GetHostedFriendlyGame();

            if (hostedGame != null)
            {
                if (!FApp.HUD.PageFriendlyGameHosting.OnStage)
                {
                    FApp.HUD.PageFriendlyGameHosting.SetData(hostedGame);
                    FApp.HUD.PushPage(FApp.HUD.PageFriendlyGameHosting);
                }
                else
                {
                    //update the current popup
                    FApp.HUD.PageFriendlyGameHosting.DoUpdate();
                }
            }
            else if (pendingInvite != null)
            {
                if (!FApp.HUD.PageFriendlyGameInvite.OnStage)
                {
                    FApp.HUD.PageFriendlyGameInvite.SetData(pendingInvite);
                    FApp.HUD.PushPage(FApp.HUD.PageFriendlyGameInvite);
                }
                else
                {
                    //update the current popup
                    FApp.HUD.PageFriendlyGameInvite.DoUpdate();
                }
            }
        }
    }

    // Used to detect whether we need to log the player out
    public void UpdateLogoutDetection()
    {
        if (FAchievementManager.NeedsLogoutDetection)
        {
            LogoutDetection = true;
            LogoutDetectionCounter = 30;
            FAchievementManager.NeedsLogoutDetection = false;

            FAchievementManager.TestForExternalSocialSignOut();

            FConsoleCore.Output("FApp.PlayerData.GooglePlaySignedIn = " + FApp.PlayerData.GooglePlaySignedIn);
        }

        if (!LogoutDetection)
            return;

        LogoutDetectionCounter--;
        // This works for players signed in with android and ios
        if (LogoutDetectionCounter <= 0)
        {
            LogoutDetection = false;
            FAchievementManager.TestForExternalSocialSignOut();

            FConsoleCore.Output("FApp.PlayerData.GooglePlaySignedIn = " + FApp.PlayerData.GooglePlaySignedIn);
        }
    }

    protected void CheckBadHash()
    {
    }

    protected void OnPlayerMetaStateReceived()
    {
        UpdateVersionAndAuthData();

        if (!FApp.HUD.PageWelcome.OnStage)
        {
            WelcomeDialogShown = false;
        }

        mPunchCardFlowShown = false;
        FApp.IronSourceClaimingReward = false;
    }

    private void OnRouterMessage()
    {
        RoutingResultCode resultCode = FApp.RouterManager.ResultCode;
        List<FRouterManager.CustomMessage> customs = FApp.RouterManager.Custom;
        bool canConnect = FApp.RouterManager.CanConnect;
        string title = null;
        string body = null;
        switch (resultCode)
        {
            case RoutingResultCode.Custom:
                string lang = FLoc.UILanguage;
                if (customs != null)
                {
                    for (int i = 0; i < customs.Count; i++)
                    {
                        FRouterManager.CustomMessage cust = customs[i];
                        if (cust.Lang == lang)
                        {
                            title = cust.Title; //"Game Notification"
                            body = cust.Body;
                        }
                    }
                }
                break;

            case RoutingResultCode.Error:
                title = FLoc.GetString("Router.Maintenance.Title");//"System Maintenance"
                body = FLoc.GetString("Router.Maintenance.Body");//"A system maintenance is being performed. Thank you for your patience."
                break;

            case RoutingResultCode.Maintenance:
                title = FLoc.GetString("Router.Maintenance.Title");//"System Maintenance"
                body = FLoc.GetString("Router.Maintenance.Body");//"A system maintenance is being performed. Thank you for your patience."
                break;

            case RoutingResultCode.Upgrade:
                if (canConnect)
                {
                    title = FLoc.GetString("Router.Upgrade.Soft.Title");//"Game Upgrade Available"
                    body = FLoc.GetString("Router.Upgrade.Soft.Body");//"Please upgrade to the latest version of the game."
                }
                else
                {
                    title = FLoc.GetString("Router.Upgrade.Hard.Title");//"Game Upgrade Required"
                    body = FLoc.GetString("Router.Upgrade.Hard.Body");//"You must upgrade to the latest version of the game to proceed."
                }
                break;
        }

        if (title != null || body != null)
        {
            if (canConnect)
            {
                mRouterDialog = FApp.HUD.OpenOkDialog(title, body);
            }
            else
            {
                mRouterDialog = FApp.HUD.OpenWaitDialog(title, body);
            }
        }
    }

    protected void CloseApplication()
    {
        #if UNITY_EDITOR

        UnityEditor.EditorApplication.isPlaying = false;

        #else

        Application.Quit();

        #endif
    }

    public void SetDisplayGold(int gold)
    {
        if (mResourceNode == null)
        {
            return;
        }
        
        mResourceNode.SetDisplayGold(gold);
    }

    public void SetDisplayGems(int gems)
    {
        if (mResourceNode == null)
        {
            return;
        }
        
        mResourceNode.SetDisplayGems(gems);
    }

    public void SetDisplayInks(int inks)
    {
        if (mResourceNode == null)
        {
            return;
        }
        
        mResourceNode.SetDisplayInks(inks);
    }

    public void ClosePages()
    {
        SetNextMode(FPageBlade.Modes.None, string.Empty);
    }

    public void GoToBuyGemsPage()
    {
        if (mMode == Modes.Store)
        {
            if (FApp.HUD.PageStore.IsInGems == false)
            {
                FApp.HUD.PageStore.SetMode("Gems", true);
            }
        }
        else
        {
            SetNextMode(FPageBlade.Modes.Store, "Gems");
        }
    }

    public void GoToBuyGoldPage()
    {
        if (mMode == Modes.Store)
        {
            if (FApp.HUD.PageStore.IsInGold == false)
            {
                FApp.HUD.PageStore.SetMode("Gold", true);
            }
        }
        else
        {
            SetNextMode(FPageBlade.Modes.Store, "Gold");
        }
    }

    public void GoToBuyChestPage()
    {
        if (mMode == Modes.Store)
        {
            if (FApp.HUD.PageStore.IsInChests == false)
            {
                FApp.HUD.PageStore.SetMode("Chests", true);
            }
        }
        else
        {
            SetNextMode(FPageBlade.Modes.Store, "Chests");
        }
    }

    public bool SetLastEnteredMode(string modeString, string subModeString)
    {
        FPageBlade.Modes newMode = FPageBlade.Modes.Uninitialized;

        if (FEnum.TryParse<FPageBlade.Modes>(modeString, out newMode) == false)
        {
            return false;
        }

        mLastEnteredMode = newMode;
        mLastEnteredSubMode = subModeString;
        return true;
    }

    public bool SetLastEnteredDialog(string dialogTitle, string dialogDetails)
    {
        LastEnteredModeDialogTitle = dialogTitle;
        LastEnteredModeDialogDetails = dialogDetails;
        return true;
    }

    public void SyncSpindleEntryNew(bool force = false)
    {
        for (int i = 0; i < mSpindleEntries.Count; ++i)
        {
            switch (mSpindleEntries[i].Mode)
            {
                case FPageBlade.Modes.Multiplayer:
                    if (force || (FApp.HUD.PageQuest.OnStage == false && FApp.HUD.PageStore.OnStage == false))
                    {
                        mSpindleEntries[i].SetNewCount(FApp.HUD.PageMultiplayer.GetNewStuffCount());
                    }
                    break;
                case FPageBlade.Modes.DailyQuests:
                    mSpindleEntries[i].SetNewCount(FApp.HUD.PageQuest.GetNewStuffCount());
                    break;
                case FPageBlade.Modes.Solo:
                    mSpindleEntries[i].SetNewCount(FApp.HUD.PageSolo.GetNewStuffCount());
                    break;
                case FPageBlade.Modes.Store:
                    mSpindleEntries[i].SetNewCount(FApp.HUD.PageStore.GetNewStuffCount());
                    break;
                case FPageBlade.Modes.Social:
                    mSpindleEntries[i].SetNewCount(FApp.HUD.PageSocial.GetNewStuffCount());
                    break;
                case FPageBlade.Modes.Cards:
                case FPageBlade.Modes.CardCollection:
                    mSpindleEntries[i].SetNewCount(FApp.HUD.PageCollectionSelector.GetNewStuffCount());
                    break;
                default:
                    mSpindleEntries[i].SetNewCount(0);
                    break;
            }
        }
    }

    public void SetSubMode(FPageBlade.Modes newMode, string subModeString)
    {
        if (mMode != newMode)
        {
            SetNextMode(newMode, subModeString);
            return;
        }

        FPageTabbed newPage = null;

        // need to strip off any submodes if we're already in the mode here
        switch (mMode)
        {
            case FPageBlade.Modes.Solo:
                newPage = FApp.HUD.PageSolo as FPageTabbed;
                break;
            case FPageBlade.Modes.DailyQuests:
                newPage = FApp.HUD.PageQuest as FPageTabbed;
                break;
            case FPageBlade.Modes.Multiplayer:
                newPage = FApp.HUD.PageMultiplayer as FPageTabbed;
                break;
            case FPageBlade.Modes.Social:
                newPage = FApp.HUD.PageSocial as FPageTabbed;
                break;
            case FPageBlade.Modes.Store:
                newPage = FApp.HUD.PageStore as FPageTabbed;
                break;
            case FPageBlade.Modes.PregameOptions:
                newPage = FApp.HUD.PagePregameOptions as FPageTabbed;
                break;
            case FPageBlade.Modes.Cards:
            case FPageBlade.Modes.CardCollection:
                newPage = FApp.HUD.PageCollectionSelector as FPageTabbed;
                break;
            default:
                break;
        }

        if (newPage != null)
        {
            newPage.SetMode(subModeString, false);
        }
    }

    public FUIPage GetCurrentModePage()
    {
        FUIPage page = null;
        switch (mMode)
        {
            case FPageBlade.Modes.Solo:
                page = FApp.HUD.PageSolo;
                break;
            case FPageBlade.Modes.DailyQuests:
                page = FApp.HUD.PageQuest;
                break;
            case FPageBlade.Modes.Multiplayer:
                page = FApp.HUD.PageMultiplayer;
                break;
            case FPageBlade.Modes.Social:
                page = FApp.HUD.PageSocial;
                break;
            case FPageBlade.Modes.Store:
                page = FApp.HUD.PageStore;
                break;
            case FPageBlade.Modes.PregameOptions:
                page = FApp.HUD.PagePregameOptions;
                break;
            case FPageBlade.Modes.CardCollection:

                if (FApp.HUD.PageCollectionSelector.CollectionMode == FPageCollectionSelector.CollectionModes.Selector)
                {
                    page = FApp.HUD.PageCollectionSelector;
                }
                else if (FApp.HUD.PageCollectionSelector.CollectionMode == FPageCollectionSelector.CollectionModes.DeckEditor)
                {
                    page = FApp.HUD.PageDeckBuilder;
                }
                else if (FApp.HUD.PageCollectionSelector.CollectionMode == FPageCollectionSelector.CollectionModes.DeckEditorPicker)
                {
                    page = FApp.HUD.PageDeckEditorPicker;
                }
                else if (FApp.HUD.PageCollectionSelector.CollectionMode == FPageCollectionSelector.CollectionModes.SpecificCollection)
                {
                    page = FApp.HUD.PageCollection;
                }

                break;
            default:
                break;
        }

        return page;
    }
    
    public void SetMode(FPageBlade.Modes newMode, bool force, string subModeString)
    {
        if (newMode == mMode && !force)
        {
            return;
        }

        FUIPage.TransitionStyles style = FUIPage.TransitionStyles.Bottom;
        if (mMode > newMode)
        {
            style = FUIPage.TransitionStyles.Top;
        }

        mMode = newMode;

        if (newMode != FPageBlade.Modes.None && newMode != FPageBlade.Modes.Uninitialized)
        {
            mLastEnteredMode = newMode;
        }

        for (int i = 0; i < mSpindleEntries.Count; ++i)
        {
            mSpindleEntries[i].Enable(true);
            if (mSpindleEntries[i].Mode == mMode)
            {
                mSpindleEntries[i].Select(true);
            }
            else
            {
                mSpindleEntries[i].Select(false);
            }
        }

        SyncSpindleEntryNew(false);

        ResourceNode.Alpha = 1.0f;

        switch (mMode)
        {
            case FPageBlade.Modes.None:
                {
                    SyncResourcesAndDebug();
                    break;
                }
            case FPageBlade.Modes.Solo:
                {
                    AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "VisitStoryTab");
                    FApp.HUD.PageSolo.TransitionInStyle = style;
                    FApp.HUD.PageSolo.SetMode(subModeString, false);
                    FApp.HUD.PushPageUnder(FApp.HUD.PageSolo, this, true);
                    break;
                }
            case FPageBlade.Modes.DailyQuests:
                {
                    AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "VisitQuestTab");
                    FApp.HUD.PageQuest.TransitionInStyle = style;
                    FApp.HUD.PageQuest.SetMode(subModeString, false);
                    FApp.HUD.PushPageUnder(FApp.HUD.PageQuest, this, true);
                    ResourceNode.Alpha = 0.0f;
                    break;
                }
            case FPageBlade.Modes.Multiplayer:
                {
                    AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "VisitPVPTab");
                    FApp.HUD.PageMultiplayer.TransitionInStyle = style;
                    FApp.HUD.PushPageUnder(FApp.HUD.PageMultiplayer, this, true);
                    break;
                }
            case FPageBlade.Modes.Social:
                {
                    AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "VisitSocialTab");
                    FApp.HUD.PageSocial.TransitionInStyle = style;
                    FApp.HUD.PushPageUnder(FApp.HUD.PageSocial, this, true);
                    break;
                }
            case FPageBlade.Modes.Store:
                {
                    AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "VisitStoreTab");
                    FApp.HUD.PageStore.TransitionInStyle = style;
                    FApp.HUD.PageStore.SetMode(subModeString, false);
                    FApp.HUD.PushPageUnder(FApp.HUD.PageStore, this, true);
                    break;
                }
            case FPageBlade.Modes.PregameOptions:
                {
                    AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "VisitOptionsTab");
                    FApp.HUD.PagePregameOptions.TransitionInStyle = style;
                    FApp.HUD.PagePregameOptions.SetMode(subModeString, false);
                    FApp.HUD.PushPageUnder(FApp.HUD.PagePregameOptions, this, true);
                    break;
                }
            case FPageBlade.Modes.Cards:
            case FPageBlade.Modes.CardCollection:
                {
                    AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "VisitCardCollectionTab");
                    FApp.HUD.PageCollectionSelector.OpenCollection(style, subModeString, this);

                    break;
                }
        }

        SetPregameArea(mMode);
    }

    protected void SetPregameArea(FPageBlade.Modes mode)
    {
        switch (mode)
        {
            case FPageBlade.Modes.None:
                SetPregameArea("MainMenu");
                break;
        }
    }

    public void SetPregameArea(string newPregameArea)
    {
        bool setNewArea = true;

        if (setNewArea == true && PregameArea != null)
        {
            PregameArea = newPregameArea;

            FPregameSceneManager.ActivateArea(PregameArea);
        }
        else
        {
            TurnOffPregameAreas();
        }
    }

    public void TurnOffPregameAreas()
    {
        FPregameSceneManager.DeactivateAll();
    }

    public void SetNextMode(FPageBlade.Modes mode, string subModeString)
    {
        if (mMode == mode)
        {
            return;
        }

        if (mMode == FPageBlade.Modes.None)
        {
            SetMode(mode, false, subModeString);
            return;
        }

        for (int i = 0; i < mSpindleEntries.Count; ++i)
        {
            if (mSpindleEntries[i].Mode == mMode)
            {
                mSpindleEntries[i].Select(true);
            }
            else
            {
                mSpindleEntries[i].Select(false);
            }
        }

        TransitionOutCurrentMode(mode);
        SetMode(mode, false, subModeString);
    }

    protected void TransitionOutCurrentMode(FPageBlade.Modes newMode)
    {
        FUIPage.TransitionStyles style = FUIPage.TransitionStyles.Bottom;

        if (mMode < newMode)
        {
            style = FUIPage.TransitionStyles.Top;
        }

        switch (mMode)
        {
            case FPageBlade.Modes.Solo:
                FApp.HUD.PageSolo.TransitionOutStyle = style;
                FApp.HUD.PageSolo.TransitionOut();
                break;
            case FPageBlade.Modes.DailyQuests:
                FApp.HUD.PageQuest.TransitionOutStyle = style;
                FApp.HUD.PageQuest.TransitionOut();
                break;
            case FPageBlade.Modes.Multiplayer:
                FApp.HUD.PageMultiplayer.TransitionOutStyle = style;
                FApp.HUD.PageMultiplayer.TransitionOut();
                break;
            case FPageBlade.Modes.Social:
                FApp.HUD.PageSocial.TransitionOutStyle = style;
                FApp.HUD.PageSocial.TransitionOut();
                break;
            case FPageBlade.Modes.Store:
                FApp.HUD.PageStore.TransitionOutStyle = style;
                FApp.HUD.PageStore.TransitionOut();
                break;
            case FPageBlade.Modes.PregameOptions:
                FApp.HUD.PagePregameOptions.TransitionOutStyle = style;
                FApp.HUD.PagePregameOptions.TransitionOut();
                break;
            case FPageBlade.Modes.Cards:
            case FPageBlade.Modes.CardCollection:
                FApp.HUD.PageCollectionSelector.CloseCollection(style);
                break;
        }
    }

    protected bool DoingAnyPageTransitions()
    {
        if (FApp.HUD.PageSolo.IsTransitioning == true ||
                FApp.HUD.PageMultiplayer.IsTransitioning == true ||
                FApp.HUD.PageSocial.IsTransitioning == true ||
                FApp.HUD.PageDeckBuilder.IsTransitioning == true ||
                FApp.HUD.PageStore.IsTransitioning == true ||
                FApp.HUD.PagePregameOptions.IsTransitioning == true ||
                FApp.HUD.PageQuest.IsTransitioning == true
                )
        {
            return true;
        }

        return false;
    }

    protected void HandleSpindlePress(FPageBlade.Modes mode)
    {
        if (mMode != mode)
        {
            if (DoingAnyPageTransitions())
            {
                return;
            }

            if (TeachInProgress(false))
            {
                TellCurrentPageToHandleFailedTeachClick();
                return;
            }

            if (LockMode != FPageBlade.Modes.None && mode != LockMode)
            {
                FApp.SoundManager.PlaySoundSet("UIError");
                FApp.HUD.OpenOkDialog(FLoc.GetString("PageBlade.ModeLocked.Title"), FLoc.GetString("PageBlade.ModeLocked.Details"));
            }
            else
            {
                FApp.SoundManager.PlaySoundSet("UI.SelectTab." + mode.ToString());
                SetNextMode(mode, string.Empty);
            }
        }

        if (mSpindlePressAction != null)
        {
            mSpindlePressAction();
            mSpindlePressAction = null;
        }
    }

    protected void HandleButtonOptions(FUIButton button, FTouch touch)
    {
        if (mIsTeaching)
        {
            bool allow = false;
            if (mTeachingSteps[mCurrentStep] is FTeachingClick)
            {
                FTeachingClick teachingClick = mTeachingSteps[mCurrentStep] as FTeachingClick;
                if (teachingClick != null)
                {
                    if (teachingClick.ClickNode == button)
                    {
                        allow = true;
                    }
                }
            }

            if (!allow)
            {
                return;
            }
        }

        FApp.SoundManager.PlaySoundSet("UI.SelectTab.Options");
        HandleSpindlePress(FPageBlade.Modes.PregameOptions);
    }

    protected void HandleButtonBug(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        FPluginRelay.ReportBug();
    }

    public void PromptQuitApp()
    {
        string title = FLoc.GetString("PageBlade.Quit.Title");
        string details = FLoc.GetString("PageBlade.Quit.Details");
        string yesText = FLoc.GetString("YesButton");
        string noText = FLoc.GetString("NoButton");

        // Limiting the default actions here for problems on Android
        FApp.HUD.OpenYesNoDialog(title, details, yesText, () => { DoQuitApp(); }, noText, null, () => { DoQuitApp(); }, null, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button1);
    }

    private void DoQuitApp()
    {
        if (FApp.MetaManager != null)
        {
            FApp.MetaManager.FlushQueuedCommands(() =>
                {
                    Application.Quit();
                }
            );
        }
        else
        {
            Application.Quit();
        }
    }
}
