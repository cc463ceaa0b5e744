using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using TangoSim;
using System.Globalization;
#if UNITY_EDITOR
using UnityEditor;
#endif
using TangoMeta;

public partial class FPageBlade : FPageShell
{
    protected void HandleButtonRecordGames(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        FPageStringPicker picker = FApp.HUD.StartStringPicker();
        picker.AddChoiceChangedEvent(SelectedRecordGame);
        picker.SetTitle(FLoc.GetString("Hub.ButtonRecordGame", true));
        picker.AddRandomChoice = false;
        picker.ClearChoices();
        FileInfo[] fileInfos = FCoreUtil.GetFilesSortedByDateDescending(FApp.SavegamePath, "*.TangoRecord");
        if(fileInfos != null)
        {
            foreach(FileInfo fileInfo in fileInfos)
            {
                string fileName = Path.GetFileNameWithoutExtension(fileInfo.Name);
                string role = fileInfo.CreationTime.ToString("ddd dd-MMM-yyyy hh:mmtt") + " " + (fileInfo.Length / 1024) + "KB";
                picker.AddChoice(fileName, fileName, role, null, true, false);
            }
        }
        FApp.HUD.FinishStringPicker(picker);
    }

    protected void SelectedRecordGame(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return;
        }
        FApp.PlayRecordGame(name);
    }

    protected void HandleButtonConsole(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        FApp.HUD.PageDebug.ToggleConsole();
    }

    public void OnAuthenticated(FTangoAuth auth)
    {
        UpdateVersionAndAuthData();
    }

    public void OnConnected(FTangoSession session)
    {
        UpdateVersionAndAuthData();
    }

    public void UpdateTimeDisplay()
    {
        CultureInfo culture = FLoc.SystemCulture;
        string timeString = DateTime.Now.ToString(culture.DateTimeFormat.ShortTimePattern);
        mTimeDisplayLabel.Text = timeString;
    }

    public void UpdateVersionAndAuthData()
    {
        if(mNextVersionAuthUpdate > Time.time)
        {
            return;
        }
        mNextVersionAuthUpdate = Time.time + 2.0f;
    }

    protected void UpdateQuestCooldownTimers()
    {
        if(FApp.PlayerMeta == null)
        {
            return;
        }
        bool questChange = false;
        for(int i = 0; i < FApp.PlayerMeta.Quests.Count; ++i)
        {
            FQuest quest = FApp.PlayerMeta.Quests[i];
            if (quest == null)
            {
                continue;
            }
            if(quest.OnCooldown && !quest.SentCoolDownDone)
            {
                questChange = true;
                quest.SetSentCoolDownDone();
            }
        }
        if(questChange)
        {
            FApp.MetaManager.CallUpdateQuests();
        }
    }

    protected void UpdateStations()
    {
        if(FApp.PlayerMeta == null)
        {
            return;
        }
        if(FApp.PlayerMeta.UpdateFusionStations() || FApp.PlayerMeta.UpdateCraftingStations())
        {
            SyncSpindleEntryNew(false);
        }
    }

    protected void UpdateChat()
    {
        SyncSpindleEntryNew(false);
    }

    protected void UpdateBackgroundDL()
    {
        if (FAssetBundleManager.IsDownloadError)
        {
            if (!mBackgroundDL.HasParent)
            {
                mBackgroundDL.SetParent(this);
            }
            mBackgroundDL.SetText(FLoc.GetString("BackgroundDownload.Error"));
            mBackgroundDL.UseDots(false);
        }
        else if(FAssetBundleManager.IntrospectingBundles)
        {
            if (!mBackgroundDL.HasParent)
            {
                mBackgroundDL.SetParent(this);
            }
            mBackgroundDL.SetText(FLoc.GetString("BackgroundDownload.Introspecting"));
            mBackgroundDL.UseDots(true);
        }
        else if(!FAssetBundleManager.IsFinishedDownloading)
        {
            int phase = FApp.HUD.PageSolo.SelectedMapDownloadPhase();
            if (!FApp.HUD.PageSolo.OnStage)
            {
                phase = -1;
            }
            int percent = (int)(FAssetBundleManager.GetPhaseDownloadedPercent(phase) * 100.0f);
            if (phase >= 0 && percent == 100)
            {
                if (mBackgroundDL.HasParent)
                {
                    mBackgroundDL.Unparent();
                }
            }
            else
            {
                if (!mBackgroundDL.HasParent)
                {
                    mBackgroundDL.SetParent(this);
                }
                mBackgroundDL.SetText(FLoc.Format("BackgroundDownload.Ongoing", percent));
                mBackgroundDL.UseDots(false);
            }
        }
        else
        {
            if (mBackgroundDL.HasParent)
            {
                mBackgroundDL.Unparent();
            }
        }
    }

    protected void HandleButtonReconnect(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        FApp.MetaConnection.Connect(true);
        mButtonReconnect.Enable(false);

        //✨ Give some visual feedback by showing a spinner instead of the button ✨        
        if (mReconnectSpinner == null)
        {
            mReconnectSpinner = new FUISpinner();            
        }

        if (mReconnectSpinner != null)
        {
            //✨ DockInside will reparent the spinner to the node specified, and anchor it there.
            mReconnectSpinner.InitializeSpinner();
            mReconnectSpinner.SetParent(mDialog);
            mReconnectSpinner.DockInside(mButtonReconnect, InnerDock.Center, new Vector2(80, 80));
        }
    }

    public void ShowForcedOfflineMessage(string title, string body)
    {
        CloseConnectingDialog();
        
        string titleText = "Unable To Connect";
        if (title != null)
        {
            titleText = title;
        }

        string bodyText = "Please try again later.";
        if (body != null)
        {
            bodyText = body;
        }
        
        titleText = FCoreUtil.EscapeXML(titleText);
        bodyText = FCoreUtil.EscapeXML(bodyText);
        mConnectingDialog = FApp.HUD.OpenWaitDialog(titleText, bodyText);
        mConnectingDialogOpenedTime = FApp.UtcNow;
    }

    protected void OnConnectivityStatusChanged()
    {
        if (FApp.MetaManager == null)
        {
            return;
        }
        if (FApp.MetaManager.IsAvailable || FApp.MetaConnection.ConnectionState == MetaConnectionState.SessionInvalidated)
        {
            CloseConnectingDialog();
            UpdateConnection();
        }
    }

    protected void OnAuthenticationStatusChanged(AuthState newState)
    {
        if(newState == AuthState.Provisional)
        {
            CloseConnectingDialog();
            CheckForcedFlows();
        }
    }

    override protected void OnCompleteTransitionIn(AbstractGoTween tween)
    {
        base.OnCompleteTransitionIn(tween);

        if (LastEnteredMode != Modes.None && LastEnteredMode != Modes.FirstEnter)
        {
            if (FApp.PlayerMeta != null && FApp.PlayerMeta.FTUEDone && !FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.FTUE_DailyQuest1))
            {
                mLastEnteredMode = Modes.Multiplayer;
                mLastEnteredSubMode = string.Empty;
                FApp.HUD.PageSolo.ResetToCampaignSelect();
            }

            SetMode(mLastEnteredMode, false, mLastEnteredSubMode);
            mLastEnteredSubMode = string.Empty;
        }
        else
        {
            // If the game is just starting up, make sure that nothing
            // from a previous run is kicking around.
            FApp.DestroyVisWorld();
            FApp.DestroySimWorld();
        }
        if (!string.IsNullOrEmpty(LastEnteredModeDialogTitle) || !string.IsNullOrEmpty(LastEnteredModeDialogDetails))
        {
            FApp.HUD.OpenOkDialog(LastEnteredModeDialogTitle, LastEnteredModeDialogDetails, null, null, null, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
            LastEnteredModeDialogTitle = string.Empty;
            LastEnteredModeDialogDetails = string.Empty;
        }
    }

    protected void CreateConnectingDialog(string title = null, string body = null)
    {
        if (mConnectingDialog != null)
        {
            return;
        }
        if (FApp.IsStartingGame || FApp.ServerGameManager.CurrentState == GameServerState.Creating || FApp.ServerGameManager.CurrentState == GameServerState.InLobby)
        {
            return;
        }
        if (mRouterDialog != null)
        {
            return;
        }
        if (FApp.AuthManager.State == AuthState.WaitingForUser)
        {
            return;
        }
        if (FApp.MetaConnection.IsPermanentlyRefused)
        {
            return;
        }
        title = title ?? FLoc.GetString("GameServer.Connecting.Title");
        body = body ?? FLoc.GetString("GameServer.Connecting.Details");

        DateTime now = FApp.UtcNow;
        mConnectingDialogOpenedTime = now;
        TimeSpan elapsed = now - mConnectingDialogOpenedTime;
        double elapsedSeconds = Math.Max(0.0, elapsed.TotalSeconds);
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientConnectingDialog(FApp.MetaManager, "CreateConnectingDialog", false, now, mConnectingDialogOpenedTime, elapsedSeconds, title, body);

        mConnectingDialog = FApp.HUD.OpenConnectingDialog(title, body);
    }

    protected void CloseConnectingDialog()
    {
        if (mConnectingDialog != null)
        {
            string titleText = mConnectingDialog.GetTitleText();
            string bodyText = mConnectingDialog.GetBodyText();
            mConnectingDialog.Close();
            mConnectingDialog = null;

            DateTime now = FApp.UtcNow;
            TimeSpan openDuration = now - mConnectingDialogOpenedTime;
            double openSeconds = Math.Max(0.0, openDuration.TotalSeconds);
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientConnectingDialog(FApp.MetaManager, "CloseConnectingDialog", true, now, mConnectingDialogOpenedTime, openSeconds, titleText, bodyText);
            mConnectingDialogOpenedTime = DateTime.MinValue;
        }
    }

    public void UpdateConnectingDialogText(string title, string body)
    {
        if(mConnectingDialog == null)
        {
            return;
        }
        mConnectingDialog.SetTitleText(title);
        mConnectingDialog.SetBodyText(body);
    }
    
    public void CreateWelcomeDialog(bool force, bool launchIntoFirstMission)
    {
        if (WelcomeDialogShown && !force)
        {
            return;
        }

        WelcomeDialogShown = true;

        FApp.HUD.PageBlade.NeedToShowWelcomeDialog = false;

        FApp.HUD.PageWelcome.RemoveCompleteEvent(WelcomeDialogComplete);
        if (launchIntoFirstMission)
        {
            FApp.HUD.PageWelcome.AddCompleteEvent(WelcomeDialogComplete);
        }
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTechEvent(FApp.MetaManager, "PushWelcomePage");

        FApp.HUD.PushPage(FApp.HUD.PageWelcome);
    }

    protected void WelcomeDialogComplete()
    {
        bool spitfire = false;
        mLastEnteredMode = Modes.Solo;
        mLastEnteredSubMode = "Story";
        FApp.IsStartingGame = true;
        if (!FApp.MetaConnection.IsEmbedded)
        {
            FApp.HUD.ShowLoadScreen(string.Empty, string.Empty, null);
        }
        FApp.HUD.PageSolo.HackStuffCampaignMode("FTUECampaign", "MapStoryFTUE001", "Normal");
        if (spitfire || FApp.MetaConnection is FMetaConnectionEmbedded)
        {
            FApp.HUD.PageSolo.DoStartGameLocal();
        }
        else if (FApp.MetaConnection != null)
        {
            if (FApp.MetaConnection.SupportsHackMetaGameList)
            {
                FApp.HUD.PageSolo.HandleStartGameButtonConfirm(true);
            }
            else
            {
                FApp.HUD.PageSolo.HandleStartGameButtonSpitfireLobby(false);
            }
        }
    }

    public FUIButton AllocateIconButton(string stringID, string background, string rolloverTitleID, string rolloverDetailsID, Action<FUIButton, FTouch> onRelease)
    {
        FUIButton button = new FUIButton(Name + ".Button." + stringID);
        button.SetBackground(background);
        button.SetForegroundColor(FUI.Colors.SpindleText);
        if (!string.IsNullOrEmpty(stringID))
        {
            button.SetText(FLoc.GetString(stringID), "DefaultStyleStroke", 36.0f);
            button.JustifyText(Sides.Left, Sides.Right);
        }
        button.AddHandleRelease(onRelease);
        button.TooltipDock = OuterDock.E;
        if (!string.IsNullOrEmpty(rolloverTitleID))
        {
            button.AddTooltipTextLine(rolloverTitleID, true, FUI.Colors.UITitle);
        }
        if (!string.IsNullOrEmpty(rolloverDetailsID))
        {
            button.AddTooltipTextLine(rolloverDetailsID, true, FColorNames.Get("UIBody"));
        }
        return button;
    }

    public void EnableSpindleButtons(bool enable)
    {
        foreach(FSpindleEntry entry in mSpindleEntries)
        {
            entry.Enable(enable);
        }
    }

    public void ForceToChangePage(Modes mode, Action completeAction = null, string teachtext = null)
    {
        if (mMode == mode)
        {
            if (completeAction != null)
            {
                completeAction();
            }
            return;
        }
        mForceToMode = mode;
        mTeachText = teachtext;
        BeginTeaching("ForceToPage", completeAction);
    }

    public FSpindleEntry GetSpindleEntry(Modes mode)
    {
        foreach(FSpindleEntry entry in mSpindleEntries)
        {
            if(entry.Mode != mode)
            {
                continue;
            }

            return entry;
        }

        return null;
    }

    protected void SetupFlowManager()
    {
        mFlowManager = new FFlowManager();
        bool supportsWelcome = false;
        bool supportsStoreAnnounce = false;
        bool supportsDarkElvesAnnounce = false;
        bool supportsFirstPackOpenAnnounce = false;
        bool supportsWardenAnnounce = false;
        bool supportsChampionRankAnnounce = false;
        bool supportsConcilAnnounce = false;
        bool supportsDailyQuestAnnounce = false;
        bool supportsDeckEditReminder = false;
        bool supportsDuelAnnounce = false;
        bool supportsDuelChestAnnounce = false;
        bool supportsSoloAndDuelsAnnounce1 = false;
        bool supportsRatingFlow = false;
        bool supportsMetaChanges = false;
        bool supportsStarterPackAnnounce = false;
        bool supportsKetsaliAnnounce = false;
        bool supportsCramForExamsAnnounce = false;
        bool supportsNewsAnnounce = false;
        bool supportsCarePackageAnnounce = false;
        bool supportSoloAndDuelsSteamAnnounce = false;

        // startup flows, run until they succeed
        mFlowManager.AddStartupFlow(CheckMetaChangesFlow, supportsMetaChanges, true);
        mFlowManager.AddStartupFlow(CheckNewsAnnounceFlow, supportsNewsAnnounce, false);
        mFlowManager.AddStartupFlow(CheckCouncilCampaignReminder, false, false);
        mFlowManager.AddStartupFlow(CheckCarePackageAnnounceFlow, supportsCarePackageAnnounce, true);
        mFlowManager.AddStartupFlow(CheckKetsaliAnnounceFlow, supportsKetsaliAnnounce, true);

        // tip flows, always run but lower priority than startup flows, do not repeat
        mFlowManager.AddFlow(CheckWelcomeFlow, FlowProgress.None, supportsWelcome, false);

        mFlowManager.IncrementPriorityLevel(() => FApp.PlayerMeta != null && FApp.PlayerMeta.FTUEDone);

        // forceable tip flows, run until they succeed
        mFlowManager.AddFlow(CheckSealConversionFlow, FlowProgress.FP_SealConversionFlow, false);
        mFlowManager.AddFlow(CheckSeasonRollOverFlow, FlowProgress.None, false, false);
        mFlowManager.AddFlow(CheckDailyQuestAnnounceFlow, FlowProgress.FTUE_DailyQuest1, supportsDailyQuestAnnounce);
        mFlowManager.AddFlow(CheckDailyQuestRedemptionFlow, FlowProgress.FTUE_DailyQuest2_1, supportsDailyQuestAnnounce);
        mFlowManager.AddFlow(CheckSecondQuestRedemptionFlow, FlowProgress.FP_SecondQuest1, supportsDailyQuestAnnounce);
        mFlowManager.AddFlow(CheckStoreAnnounceFlow, FlowProgress.FTUE_EnableStore3, supportsStoreAnnounce);
        mFlowManager.AddFlow(CheckStoreAnnounceFlow1, FlowProgress.FP_FTUE_EnableStore4, supportsStoreAnnounce);
        mFlowManager.AddFlow(CheckDuelAnnounceFlow, FlowProgress.FTUE_Duels, supportsDuelAnnounce);
        mFlowManager.AddFlow(CheckSoloAndDuelsFlow, FlowProgress.FP_SinglePlayerAndDuelsAnnounceHome, supportsSoloAndDuelsAnnounce1);
        mFlowManager.AddFlow(CheckSoloAndDuelsFlowForSteam, FlowProgress.FP_SinglePlayerAndDuelsAnnounceHome_steam, supportSoloAndDuelsSteamAnnounce);
        mFlowManager.AddFlow(CheckDuelChestAnnounceFlow, FlowProgress.FTUE_DuelChest1, supportsDuelChestAnnounce);
        mFlowManager.AddFlow(CheckFirstPackOpenAnnounce, FlowProgress.FTUE_PackOpen1, supportsFirstPackOpenAnnounce, false);
        mFlowManager.AddFlow(CheckStarterPackAnnounceFlow, FlowProgress.FP_StarterPackAnnounce, supportsStarterPackAnnounce);
        mFlowManager.AddFlow(CheckSteamStarterPackUnredeemedFlow, FlowProgress.None, false);
        mFlowManager.AddFlow(CheckDarkElvesAnnounceFlow, FlowProgress.FTUE_DarkElvesCta1, supportsDarkElvesAnnounce);
        mFlowManager.AddFlow(CheckWardenAnnounceFlow, FlowProgress.FTUE_Warden1, supportsWardenAnnounce);
        mFlowManager.AddFlow(CheckDeckEditReminder, FlowProgress.FP_RequestDeckEdit, supportsDeckEditReminder);
        mFlowManager.AddFlow(CheckChampionRankAnnounce, FlowProgress.None, supportsChampionRankAnnounce, false);
        mFlowManager.AddFlow(CheckIfDetentionCampaignPurchased, FlowProgress.FP_PurchasedDetentionCampaign, false, false);
        mFlowManager.AddFlow(CheckGemPassRepurchaseFlow, FlowProgress.None, false, false);
        mFlowManager.AddFlow(CheckCouncilCampaignAnnounce, FlowProgress.FTUE_CouncilCampaignAnnounce, supportsConcilAnnounce);
        mFlowManager.AddFlow(CheckRatingFlow, FlowProgress.FP_MakePlayerRate, supportsRatingFlow, false);
        mFlowManager.AddFlow(CheckCramForExamsAnnounceFlow, FlowProgress.FP_CramForExamsFlow, supportsCramForExamsAnnounce, false);
    }

    protected void CheckForcedFlows()
    {
        // might still be in the middle of a forced flow
        // do not run a new flow if that happens, and just highlight whatever existing flow exists
        if (FApp.PlayerMeta != null && mCurrentFlow != FlowProgress.None)
        {
            if (!FApp.PlayerMeta.IsFlowProgressComplete(mCurrentFlow))
            {
                return;
            }

            // failsafe in case the flow manager does not say we are done for some reason
            mCurrentFlow = FlowProgress.None;
        }

        if (FApp.HUD.TopPage != this || !AllowForcedFlows)
        {
            return;
        }

        mFlowManager.Update();
    }

    public void StartFlow(string flowName)
    {
        FFlowDesc.FlowFuncReturnValue bWorked = FFlowDesc.FlowFuncReturnValue.FF_Fail;
        
        flowName = flowName.ToLower();
        if ("welcome".Contains(flowName)) bWorked = CheckWelcomeFlow_Internal(1);
        else if ("councilcampaignannounce".Contains(flowName)) bWorked = CheckCouncilCampaignAnnounce_Internal(true);
        else if ("councilcampaignannounce1".Contains(flowName)) bWorked = CheckCouncilCampaignAnnounce1_Internal(true);
        else if ("gamemodeannounce".Contains(flowName)) bWorked = CheckGameModeAnnounce_Internal(true);
        else if ("cardreplace".Contains(flowName)) { CheckForCardToReplace(); bWorked = CheckCardReplaceFlow_Internal(true); }
        else if ("starterpackannounce".Contains(flowName)) bWorked = CheckStarterPackAnnounceFlow_Internal(true);
        else if ("carepackageannounce".Contains(flowName)) bWorked = CheckCarePackageAnnounceFlow_Internal(true);
        else if ("ketsaliannounce".Contains(flowName)) bWorked = CheckKetsaliAnnounceFlow_Internal(true);
        else if ("metachanges".Contains(flowName)) bWorked = CheckMetaChangesFlow_Internal(true);
        else if ("craftingannounce".Contains(flowName)) bWorked = CheckCraftingAnnounceFlow_Internal(true);
        else if ("storeannounce".Contains(flowName)) bWorked = CheckStoreAnnounceFlow_Internal(true);
        else if ("darkelvesannounce".Contains(flowName)) bWorked = CheckDarkElvesAnnounceFlow_Internal(true);
        else if ("wardenannounce".Contains(flowName)) bWorked = CheckWardenAnnounceFlow_Internal(true);
        else if ("rating".Contains(flowName)) bWorked = CheckRatingFlow_Internal(true);
        else if ("dailychestannounce".Contains(flowName)) bWorked = CheckDailyChestAnnounce_Internal(true);
        else if ("packopenannounce".Contains(flowName)) bWorked = CheckFirstPackOpenAnnounce_Internal(true);
        else if ("duelchestannounce".Contains(flowName)) bWorked = CheckDuelChestAnnounceFlow_Internal(true);
        else if ("dailyquestannounce".Contains(flowName)) bWorked = CheckDailyQuestAnnounceFlow_Internal(true);
        else if ("dailyquestredemption".Contains(flowName)) bWorked = CheckDailyQuestRedemptionFlow_Internal(true);
        else if ("councilcampaignreminder".Contains(flowName)) bWorked = CheckCouncilCampaignReminder_Internal(true);
        else if ("deckeditreminder".Contains(flowName)) bWorked = CheckDeckEditReminder_Internal(true);
        else if ("rewardcardflow".Contains(flowName)) bWorked = CheckRewardCardFlow_Internal(true);
        else if ("championrankannounce".Contains(flowName)) bWorked = CheckChampionRankAnnounce_Internal(true);
        else if ("secondstoreannounce".Contains(flowName)) bWorked = CheckSecondStoreAnnounceFlow_Internal(true);
        else if ("secondquestredemption".Contains(flowName)) bWorked = CheckSecondQuestRedemptionFlow_Internal(true);
        else if ("duelannounce".Contains(flowName)) bWorked = CheckDuelAnnounceFlow_Internal(true);
        else if ("challengesannounce".Contains(flowName)) bWorked = CheckChallengesAnnounceFlow_Internal(true);
        else if ("videoadannounce".Contains(flowName)) bWorked = CheckVideoAdAnnounceFlow_Internal(true);
        else if ("ketsaliannounce".Contains(flowName)) bWorked = CheckKetsaliAnnounceFlow_Internal(true);
        else if ("cramforexamsannounce".Contains(flowName)) bWorked = CheckCramForExamsAnnounceFlow_Internal(true);
        else if ("soloandduelsannounceforsteam".Contains(flowName)) bWorked = CheckSoloAndDuelsFlowForSteam_Internal(true);
        else
        {
            FConsoleCore.Error("unable to start flow:   substrings are ok, check FPageBlade:StartFlow, you may need to add support there");
            FConsoleCore.Output(" available flows: welcome, councilcampaignannounce, secondquestredemption, duelannounce, challengesannounce, gamemodeannounce, cardreplace, craftingannounce, duelchestannounce, storeannounce, darkelvesannounce, wardenannounce, ketsaliannounce, metachanges, rating, dailychestannounce, packopenannounce, dailyquestannounce, dailyquestredemption, councilcampaignreminder, deckeditreminder, secondstoreannounce, videoadannounce, cramforexamsannounce, soloandduelsannounceforsteam");
            return;
        }
        FConsoleCore.Output("Trying to start flow. result = " + bWorked.ToString());
    }

    void CheckForCardToReplace()
    {
        if (!FPageShell.HasTeachResource("CardReplaceFlow.CardDBID"))
        {
            FSimDeck deck = null;
            if (FApp.PlayerMeta.SimDecks != null && FApp.PlayerMeta.SimDecks.Decks != null && FApp.PlayerMeta.SimDecks.Decks.Count > 0)
            {
                deck = FApp.PlayerMeta.SimDecks.Decks[0];
            }
            FSimProtoCard miniBoss = null;
            FSimProtoCardRarity legendary = FSimProtoCardManager.GetCardRarity("Legendary");
            FSimFaction innovator = FSimFactionManager.GetFaction("Faction000");

            foreach (KeyValuePair<string, int> kvp in FApp.PlayerMeta.Cards)
            {
                FSimProtoCard protoCard = FSimProtoCardManager.GetProtoCard(kvp.Key);
                if (protoCard == null)
                {
                    continue;
                }
                FSimFaction faction = FSimFactionManager.GetFactionByDBID(protoCard.FactionID);
                FSimProtoCardRarity rarity = FSimProtoCardManager.GetCardRarity(protoCard.Rarity);
                if(rarity == legendary && faction == innovator && deck != null && deck.GetCardCount(protoCard.Name) == 0)
                {
                    miniBoss = protoCard;
                    break;
                }
            }

            if (miniBoss != null)
            {
                FPageShell.AddTeachResource("CardReplaceFlow.CardDBID", miniBoss.DBID);
            }
        }
    }

    public void ExitFlow()
    {
        HandleFailedTeaching();
    }

    protected FFlowDesc.FlowFuncReturnValue CheckWelcomeFlow() { return CheckWelcomeFlow_Internal(0); }

    protected FFlowDesc.FlowFuncReturnValue CheckWelcomeFlow_Internal(int force = 0)
    {
        bool connected = (FApp.PlayerMeta != null);
        if (force == 0)
        {
            bool ret = true;
            if (!ret || (connected && FApp.PlayerMeta.FTUEDone))
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }
        }

        int lastFTUE = 0;
        int specialFTUESeen = connected ? FApp.GetLastFTUEFinished(out lastFTUE) : -1;

        if (force == 1 || (specialFTUESeen < 0 && !WelcomeDialogShown))
        {
            bool wasFromMetaManagerCreation = true;
            if (connected && !string.IsNullOrEmpty(FApp.PlayerMeta.UserName))
            {
                WelcomeDialogComplete();
                wasFromMetaManagerCreation = false;
            }
            else
            {
                NeedToShowWelcomeDialog = true;
                mCurrentFlow = FlowProgress.FTUE_Welcome;
                wasFromMetaManagerCreation = true;
            }

            var analyticsClient = FApp.AnalyticsClient;
            if (analyticsClient != null)
            {
                AnalyticsFactTangoClientWelcomeFlowInfo analyticsEvent = new AnalyticsFactTangoClientWelcomeFlowInfo();
                if (analyticsEvent != null)
                {
                    bool result = analyticsEvent.FillData(wasFromMetaManagerCreation);
                    if (result == true)
                    {
                        analyticsClient.EnqueueEvent(analyticsEvent);
                    }
                }
            }

            return FFlowDesc.FlowFuncReturnValue.FF_Success;
        }
        else if (specialFTUESeen >= 0 && connected)
        {
            if (!FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.FTUE_Welcome))
            {
                FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.FTUE_Welcome);
            }
        }

        if (mMode == Modes.None)
        {
            if (mLastEnteredMode == Modes.FirstEnter || mLastEnteredMode == Modes.None)
            {
                if (specialFTUESeen < lastFTUE)
                {
                    SetSubMode(Modes.Solo, "Story");
                    mCurrentFlow = FlowProgress.FTUE_WelcomeFlow;
                    return FFlowDesc.FlowFuncReturnValue.FF_Success;
                }
            }
        }


        return FFlowDesc.FlowFuncReturnValue.FF_Fail;
    }

    protected FFlowDesc.FlowFuncReturnValue CheckNewsAnnounceFlow()
    {
        if (FApp.PlayerMeta == null || FNewsManager.mHasNews == false || FNewsManager.mShowedNews == true || FConfig.UseSteam)
        {
            return FFlowDesc.FlowFuncReturnValue.FF_Fail;
        }

        AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTeachFlow(FApp.MetaManager, "TeachFlowEvent", "NewAnnounce", eTeachFlowState.TUTORIAL_LANDED, 1, 1);
        FNewsManager.mShowedNews = true;
        FApp.HUD.PushPage(FApp.HUD.PageNews);
        return FFlowDesc.FlowFuncReturnValue.FF_Success;
    }

    protected FFlowDesc.FlowFuncReturnValue CheckSeasonRollOverFlow()
    {
        if(FSeasonManager.mHasRollOver == false || FSeasonManager.mShowedRollOver == true)
        {
            return FFlowDesc.FlowFuncReturnValue.FF_Fail;
        }

        FApp.HUD.PushPage(FApp.HUD.PageSeasonRollOver);
        mCurrentFlow = FlowProgress.ChampionshipSeasonRollOver;
        return FFlowDesc.FlowFuncReturnValue.FF_SuccessButKeepInFlowList;
    }
}
