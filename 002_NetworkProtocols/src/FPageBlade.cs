using System;
using System.Collections.Generic;
using UnityEngine;
using TangoMeta;
using FabricTheophanyUILocalization;

public partial class FPageBlade : FPageShell
{
    protected Modes mMode;
    protected Modes mPrevMode;
    protected Modes mLastEnteredMode;
    protected string mLastEnteredSubMode = string.Empty;

    protected FNode mSpindle;
    protected FSlicedSprite mSpindleBackground;
    protected FNodeStack mSpindleStack;
    protected List<FSpindleEntry> mSpindleEntries = new List<FSpindleEntry>();
    protected Vector2 mSpindleSize = Vector2.zero;
    protected Vector2 mSpindleButtonSize = Vector2.zero;
    protected FResourceNode mResourceNode;
    protected FNode mTimeDisplay;
    protected FSlicedSprite mTimeDisplayBackground;
    protected FLabel mTimeDisplayLabel;
    protected FMatchmakingPlayerCount mBackgroundDL;
    protected FPageOkDialog mConnectingDialog;
    protected FPageOkDialog mRouterDialog;
    protected FUIButton mButtonReconnect;
    protected FUIButton mButtonOption;
    protected DateTime mConnectingDialogOpenedTime = DateTime.MinValue;

    protected FlowProgress mCurrentFlow;
    protected bool mPunchCardFlowShown;
    protected bool mTrackForcedFlows;
    protected int mDeckEditAnnounceStep = -1;
    protected int mPunchCardIndex = -1;
    protected FFlowManager mFlowManager;

    protected int mLastRankedScore = -1;
    protected bool mDailyQuestsShown;

    public bool mQuitGameCoroutineTestFlag = false;

    private float mNextVersionAuthUpdate;
    public bool SkipTeachingInProgressCheck;
    protected FUISpinner mReconnectSpinner;
    protected float mReconnectingTime;
    private bool mHasSentClaimSteamPackCommand;
    protected string mTeachText;

    // Don't set this directly, set via ForceMode so that we can
    // reset forcing when we leave the mode.
    protected Modes mForceToMode = Modes.None;
    private bool LogoutDetection = true;
    private int LogoutDetectionCounter = 100;

    public FPageBlade(string name): base(name)
    {
        Modal = false;

        mBackgroundImage = string.Empty;
        mTitleText = string.Empty;
        mTitleDetailsText = string.Empty;

        PregameAreaValid = true;
        PregameArea = "MainMenu";

        RequestLocalNotifs = false;

        mDestroyWorldOnTransitionInComplete = false;

        // We are uncreated until we are turned on.
        mPrevMode = Modes.Uninitialized;
        mMode = Modes.Uninitialized;
        LockMode = Modes.Uninitialized;

        mSpindle = new FNode(base.Name + ".Spindle");
        mSpindle.SetParent(mDialog);

        mSpindleBackground = new FSlicedSprite(base.Name + ".SpindleBackground", "FrameRoundedCorners.png");
        mSpindleBackground.SetParent(mSpindle);

        mSpindleStack = new FNodeStack(base.Name + ".SpindleStack", FNodeStack.Modes.Vertical, 16.0f);
        mSpindleStack.SetParent(mSpindle);
        mSpindleStack.ExpandToFill(mSpindle);

        mTimeDisplay = new FNode(base.Name + ".TimeDisplay");
        mTimeDisplay.SetParent(mDialog);
        mTimeDisplayBackground = new FSlicedSprite(base.Name + ".TimeDisplayBackground", "TextBackTitle.png");
        mTimeDisplayBackground.SetParent(mTimeDisplay);
        mTimeDisplayBackground.ExpandToFill(mTimeDisplay);
        mTimeDisplayLabel = new FLabel(base.Name + ".TimeDisplayLabel", "DefaultStyle", string.Empty, 24);
        mTimeDisplayLabel.Color = FColorNames.Get("UIDetail");
        mTimeDisplayLabel.SetParent(mTimeDisplay);
        mTimeDisplayLabel.ExpandToFill(mTimeDisplay);

        mBackgroundDL = new FMatchmakingPlayerCount(base.Name + ".BackgroundDL");
        mBackgroundDL.sortZ = 1.2f; // Render in front of most stuff, it's a popup overlay after all
        mBackgroundDL.SetParent(this);
        mBackgroundDL.SetText(FLoc.Format("BackgroundDownload.Ongoing", 0));

        FSpindleEntry entry;
        entry = new FSpindleEntry("PageBlade.ButtonMultiplayer",
                            "PageBlade.ButtonMultiplayer.Rollover.Title",
                            "PageBlade.ButtonMultiplayer.Rollover.Details",
                            Modes.Multiplayer,
                            HandleSpindlePress);
        mSpindleEntries.Add(entry);

        entry = new FSpindleEntry("PageBlade.DailyQuests",
                            "PageBlade.ButtonQuests.Rollover.Title",
                            "PageBlade.ButtonQuests.Rollover.Details",
                            Modes.DailyQuests,
                            HandleSpindlePress);
        mSpindleEntries.Add(entry);

        entry = new FSpindleEntry("PageBlade.ButtonSolo",
                            "PageBlade.ButtonSolo.Rollover.Title",
                            "PageBlade.ButtonSolo.Rollover.Details",
                            Modes.Solo,
                            HandleSpindlePress);
        mSpindleEntries.Add(entry);

        entry = new FSpindleEntry("PageBlade.ButtonSocial",
                            "PageBlade.ButtonSocial.Rollover.Title",
                            "PageBlade.ButtonSocial.Rollover.Details",
                            Modes.Social,
                            HandleSpindlePress);
        mSpindleEntries.Add(entry);

        entry = new FSpindleEntry("PageBlade.ButtonCardCollection",
                            "PageBlade.ButtonCardCollection.Rollover.Title",
                            "PageBlade.ButtonCardCollection.Rollover.Details",
                            Modes.CardCollection,
                            HandleSpindlePress);
        mSpindleEntries.Add(entry);

        entry = new FSpindleEntry("PageBlade.ButtonStore",
                            "PageBlade.ButtonStore.Rollover.Title",
                            "PageBlade.ButtonStore.Rollover.Details",
                            Modes.Store,
                            HandleSpindlePress);
        mSpindleEntries.Add(entry);

        mResourceNode = new FResourceNode(base.Name + ".ResourceNode", true);
        mResourceNode.SetParent(mDialog);

        mButtonOption = new FUIButton(base.Name + ".ButtonOptions");
        mButtonOption.AddHandleRelease(HandleButtonOptions);
        mButtonOption.SetBackground("ButtonOptions.png");
        mButtonOption.SetParent(mDialog);

        mButtonOption.AddTooltipTextLine("PageBlade.ButtonOptions.Rollover.Title", true, FUI.Colors.UITitle);
        mButtonOption.AddTooltipTextLine("PageBlade.ButtonOptions.Rollover.Details", true, FUI.Colors.UIBody);
        mButtonOption.TooltipDock = OuterDock.BottomLeft;

        mButtonReconnect = FApp.HUD.AllocateTextButton("PageBlade.ButtonReconnect", HandleButtonReconnect);

        // Wait for the Authentication event (meta and social) before finishing creation
        FApp.AuthManager.AuthenticatedEvent += OnAuthenticated;
        FApp.AuthManager.CheckAuthentication(OnAuthenticated);
        FApp.MetaConnection.ConnectedEvent += OnConnected;
        mDailyQuestsShown = false;

        FApp.MetaManager.PlayerMetaStateReceivedEvent += OnPlayerMetaStateReceived;
        FApp.RouterManager.RouterMessageEvent += OnRouterMessage;
        SetupFlowManager();
    }

    // Child node accessors.
    public Modes Mode { get { return mMode; } }
    public Modes PrevMode { get { return mPrevMode; } }
    public Modes LockMode { get; set; }
    public Modes LastEnteredMode { get { return mLastEnteredMode; } }
    public string LastEnteredSubMode { get { return mLastEnteredSubMode; } }
    public string LastEnteredModeDialogTitle { get; protected set; }
    public string LastEnteredModeDialogDetails { get; protected set; }

    public Vector2 SpindleSize { get { return mSpindleSize; } }
    public List<FSpindleEntry> SpindleEntries { get { return mSpindleEntries; } }

    public FResourceNode ResourceNode { get { return mResourceNode; } }

    public FPageOkDialog ConnectingDialog { get { return mConnectingDialog; } }

    public bool NeedToShowWelcomeDialog { get; set; }
    public bool WelcomeDialogShown { get; set; }

    public FlowProgress CurrentFlow { get { return mCurrentFlow; } }
    public bool AllowForcedFlows { get; set; }
    public FFlowManager FlowManager { get { return mFlowManager; } }
    public bool RequestLocalNotifs { get; set; }

    protected event Action mSpindlePressAction;
    public event Action SpindlePressAction
    {
        add
        {
            // Removing before adding keeps each handler subscribed at most once, so repeated
            // subscription by the same caller never makes it fire twice per spindle press.
            mSpindlePressAction -= value;
            mSpindlePressAction += value;
        }
        remove
        {
            mSpindlePressAction -= value;
        }
    }

    public Modes CardReplaceStartedFromMode { get; private set; }

    public override void LayoutPage()
    {
        base.LayoutPage();

        // The spindle will fit 6 main menu buttons.
        int buttonCount = 6;

        Vector2 buttonSize = new Vector2(128, 128);
        mSpindleButtonSize = new Vector2(buttonSize.x + 8.0f, buttonSize.y);
        // With 128x128 buttons the spindle slot is 136 wide, the spindle 152 wide, and the height
        // is (128 + 16) * 6 + 16 = 880.
        mSpindleSize = new Vector2(mSpindleButtonSize.x + 16.0f, (mSpindleButtonSize.y + 16.0f) * buttonCount + 16.0f);
        // The background is 32 wider than the spindle and docks to its right edge, so the extra
        // width extends leftward past the spindle.
        Vector2 spindleBgSize = new Vector2(mSpindleSize.x + 32, mSpindleSize.y);

        // Crazy cool alignment feature :)
        if (FApp.OnIPhoneX() && FApp.GetIPhoneXNotchOnLeft())
        {
            // When the notch is on the left the spindle is pushed right by the notch width, and
            // the background is widened by the same amount so it still reaches the screen edge.
            mSpindle.DockInside(mDialog, InnerDock.Left, mSpindleSize, FApp.cIPhoneXNotchSize.x, 0.0f);
            spindleBgSize.x += FApp.cIPhoneXNotchSize.x;
        }
        else // left aligned
        {
            mSpindle.DockInside(mDialog, InnerDock.Left, mSpindleSize);
        }

        mSpindleBackground.DockInside(mSpindle, InnerDock.Right, spindleBgSize, 0.0f, 0.0f);

        // The stack is cleared before restacking because layout can run more than once; without it
        // each pass would add the entries again.
        mSpindleStack.ClearStack(false);

        for (int i = 0; i < mSpindleEntries.Count; i++)
        {
            FSpindleEntry curEntry = mSpindleEntries[i];
            curEntry.SetSizes(mSpindleButtonSize, buttonSize);
            mSpindleStack.StackChild(curEntry, mSpindleButtonSize, Vector2.zero);
        }

        // Docking options button.
        if (FApp.OnIPhoneX())
        {
            mButtonOption.DockInside(mDialog, InnerDock.TopRight, new Vector2(64, 64), -64.0f, 0.0f);
        }
        else
        {
            mButtonOption.DockInside(mDialog, InnerDock.TopRight, new Vector2(64, 64), -4.0f, 0.0f);
        }

        if (FApp.OnMobile())
        {
            mButtonOption.ColliderScale = new Vector2(1.5f, 1.5f);
        }
        else
        {
            mButtonOption.ColliderScale = Vector2.one;
        }

        // Resource text is left of option button.
        mTimeDisplay.DockOutside(mButtonOption, OuterDock.Left, new Vector2(120, 48), -8.0f, 0.0f);

        mBackgroundDL.ClearPosition();
        mBackgroundDL.DockInside(mDialog, InnerDock.BottomLeft, FMatchmakingPlayerCount.cDefaultSize, 8.0f + FApp.GetIPhoneXCornerOffset(), 8.0f);
        mBackgroundDL.Layout();

        mResourceNode.DockInside(mDialog, InnerDock.Top, FResourceNode.cResourceNodeSize, 0.0f, 0.0f);
        mResourceNode.Layout();

        mButtonReconnect.DockInside(mDialog, InnerDock.Center, new Vector2(300, 128), 0.0f, 0.0f);

        // If the connectivity status changed, we need to update the UI.
        FApp.MetaManager.ConnectivityStatusChangedEvent -= OnConnectivityStatusChanged;
        FApp.MetaManager.ConnectivityStatusChangedEvent += OnConnectivityStatusChanged;

        // If the authentication status  changed, we need to update the UI.
        FApp.AuthManager.AuthenticationStateChangedEvent -= OnAuthenticationStatusChanged;
        FApp.AuthManager.AuthenticationStateChangedEvent += OnAuthenticationStatusChanged;

        // We need this since layout can get called multiple times in the same frame, so the first time
        // may have the parent/child relationship still intact
        bool resourceNodeInvalid = true;
        // OnStage is captured before MarkDirtyRecursive; a node that was not on stage at that
        // point is unparented afterwards so it is not left with two parents. The variables are
        // true when the node is on stage, despite the "Invalid" names.
        if (mResourceNode != null)
            resourceNodeInvalid = mResourceNode.OnStage;
        bool buttonReconnectInvalid = true;
        if (mButtonReconnect != null)
            buttonReconnectInvalid = mButtonReconnect.OnStage;

        MarkDirtyRecursive();

        // If these were unparented prior to a page setup, re-do so
        // we're not in a "double-parented" scenario
        if (!resourceNodeInvalid)
        {
            if (mResourceNode != null)
                mResourceNode.Unparent();
        }
        if (!buttonReconnectInvalid)
        {
            if (mButtonReconnect != null)
            {
                mButtonReconnect.Unparent();
                // Taking the reconnect button off stage also resets it to enabled, clears the
                // reconnect timer and drops any spinner, so the next disconnect starts from a
                // fresh state.
                mButtonReconnect.Enable(true, false);
                mReconnectingTime = 0.0f;
                if(mReconnectSpinner != null)
                {
                    mReconnectSpinner.Unparent();
                    mReconnectSpinner = null;
                }
            }
        }
        mQuitGameCoroutineTestFlag = true;
    }

    public void ToggleBladeDebug()
    {
    }

    public void UpdateConnection()
    {
        bool connected = true;

        if (FApp.MetaManager == null || !FApp.MetaManager.IsAvailable)
        {
            connected = false;

            // Losing the meta connection closes any open mode page, because those pages depend on
            // server data.
            if (mMode != Modes.None && mMode != Modes.Uninitialized)
            {
                ClosePages();
            }
        }

        EnableSpindleButtons(connected) ;

        if (mResourceNode != null)
        {
            mResourceNode.Enable(connected);
        }

        // Only when no mode is open and none was ever entered is a first mode chosen: the Solo
        // campaign while the FTUE is not done, otherwise Multiplayer. Without PlayerMeta nothing
        // is chosen yet.
        if (mMode == Modes.None || mMode == Modes.Uninitialized)
        {
            if (mLastEnteredMode == Modes.None || mLastEnteredMode == Modes.Uninitialized)
            {
                if (FApp.PlayerMeta != null)
                {
                    // The value is true when the FTUE is not yet done, not when it was visited.
                    bool FTUEVisited = !FApp.PlayerMeta.FTUEDone;
                    if (FTUEVisited)
                    {
                        SetNextMode(FPageBlade.Modes.Solo, "Campaign");
                    }
                    else if (mMode == Modes.None || mMode == Modes.Uninitialized)
                    {
                        SetNextMode(FPageBlade.Modes.Multiplayer, string.Empty);
                    }
                }
            }
        }

        if (FApp.MetaManager != null)
        {
            if (!FApp.MetaManager.IsAvailable)
            {
                // If the player launches the app AFTER getting their AcquireFirstPack flow progress, and they are refused or have a bad connection at that time.. we need to abort.
                if (FApp.MetaManager.ConnectivityStatus == ConnectivityStatus.AwaitingInitialConnection)
                {
                    // In this state the method returns early, so the reconnect button and
                    // connecting dialog logic below does not run for a first connection that
                    // failed.
                    if (FApp.MetaConnection.ConnectionState == MetaConnectionState.Disconnected || FApp.MetaConnection.ConnectionState == MetaConnectionState.SessionFailed)
                    {
                        // Forced flows are only checked once no page is moving and this page is on
                        // stage; checking mid-transition could push flow pages over exiting ones.
                        if (!ArePagesInTransition() && OnStage)
                        { 
                            CloseConnectingDialog();
                            CheckForcedFlows();
                        }
                        
                        return;
                    }
                }

                if (!FApp.MetaManager.IsConnecting && !FApp.MetaConnection.IsPermanentlyRefused)
                {
                    // The timer only starts counting on frames after the button was put on stage,
                    // so the first frame it appears does not count.
                    if (!mButtonReconnect.OnStage)
                    {
                        mButtonReconnect.SetParent(mDialog);
                    }
                    else
                    {
                        mReconnectingTime += Time.deltaTime;
                    }

                    // After the configured timeout the pending connection is dropped and the
                    // button is enabled again, letting the player retry instead of waiting
                    // forever.
                    if (mReconnectingTime >= FConfig.MetaClientReconnectTimeoutSeconds)
                    {
                        mReconnectingTime = 0.0f;
                        FApp.MetaConnection.Disconnect();
                        mButtonReconnect.Enable();
                        if (mReconnectSpinner != null) {
                            mReconnectSpinner.Unparent();
                            mReconnectSpinner = null;
                        }
                    }
                    CloseConnectingDialog();
                }
                else if (!FApp.MetaManager.IsConnecting && FApp.MetaConnection.IsPermanentlyRefused)
                {
                    if (!mButtonReconnect.OnStage)
                    {
                        mButtonReconnect.SetParent(mDialog);
                    }
                    mButtonReconnect.Enable();
                    if (mReconnectSpinner != null) {
                        mReconnectSpinner.Unparent();
                        mReconnectSpinner = null;
                    }
                    CloseConnectingDialog();
                }
                else if (mConnectingDialog == null)
                {
                    CreateConnectingDialog(null, null);   
                }
            }
            else if (FApp.MetaManager.IsAvailable)
            {
                // The reconnect button is removed only when the status is fully Online; merely
                // available is not enough.
                if (mButtonReconnect.OnStage && FApp.MetaManager.ConnectivityStatus == ConnectivityStatus.Online)
                {
                    mReconnectingTime = 0.0f;
                    mButtonReconnect.Enable();
                    mButtonReconnect.Unparent();
                    if (mReconnectSpinner != null) {
                        mReconnectSpinner.Unparent();
                        mReconnectSpinner = null;
                    }
                }

                if (!ArePagesInTransition() && OnStage)
                {
                    CheckForcedFlows();
                }

                if (Mode == Modes.None || Mode == Modes.Uninitialized)
                {
                    // Restoring the last mode waits until no flow is running, no teaching is
                    // active, no page is moving and this page is on stage, so it runs at most once
                    // per return to the menu instead of once per state update.
                    if (mCurrentFlow == default(FlowProgress)
                        && !TeachInProgress() // Wait for teaching to complete.
                        && !ArePagesInTransition() // Wait for pages to fully exit.
                        && OnStage) // Used to make sure the flow that was being processed
                                    // within this callback was only being run once on the server.
                                    // If the client received a state update, they would run through
                                    // the code for as many times as there were state updates.  This
                                    // would fire off a large number of GetFlow RPCs, causing the server
                                    // to send a large number of redundant state updates.  All to ensure
                                    // that the main menu flow would activate.
                    {
                        SetNextMode(LastEnteredMode, LastEnteredSubMode);
                    }
                }
            }
        }
    }

    public bool IsAnyModeScreenOnStage()
    {
        if (FApp.HUD == null) return false;
        if (FApp.HUD.PageMultiplayer     != null && FApp.HUD.PageMultiplayer.OnStage)     return true;
        if (FApp.HUD.PageQuest           != null && FApp.HUD.PageQuest.OnStage)           return true;
        if (FApp.HUD.PageSolo            != null && FApp.HUD.PageSolo.OnStage)            return true;
        if (FApp.HUD.PageDeckBuilder     != null && FApp.HUD.PageDeckBuilder.OnStage)     return true;
        if (FApp.HUD.PageStore           != null && FApp.HUD.PageStore.OnStage)           return true;
        if (FApp.HUD.PageSocial          != null && FApp.HUD.PageSocial.OnStage)          return true;

        return false;
    }

    public void CompleteTeachingInAllPages()
    {
        //before starting a new mode, complete any current page's teaching
        if (FApp.HUD.PageMultiplayer        != null && FApp.HUD.PageMultiplayer.IsTeaching)        FApp.HUD.PageMultiplayer.CompleteTeaching();
        if (FApp.HUD.PagePregameOptions     != null && FApp.HUD.PagePregameOptions.IsTeaching)     FApp.HUD.PagePregameOptions.CompleteTeaching();
        if (FApp.HUD.PageSocial             != null && FApp.HUD.PageSocial.IsTeaching)             FApp.HUD.PageSocial.CompleteTeaching();
        if (FApp.HUD.PageSolo               != null && FApp.HUD.PageSolo.IsTeaching)               FApp.HUD.PageSolo.CompleteTeaching();
        if (FApp.HUD.PageQuest              != null && FApp.HUD.PageQuest.IsTeaching)              FApp.HUD.PageQuest.CompleteTeaching();
        if (FApp.HUD.PageStore              != null && FApp.HUD.PageStore.IsTeaching)              FApp.HUD.PageStore.CompleteTeaching();
        if (FApp.HUD.PageCollection         != null && FApp.HUD.PageCollection.IsTeaching)         FApp.HUD.PageCollection.CompleteTeaching();
        if (FApp.HUD.PageDeckBuilder        != null && FApp.HUD.PageDeckBuilder.IsTeaching)        FApp.HUD.PageDeckBuilder.CompleteTeaching();
        if (FApp.HUD.PageDeckEditorPicker   != null && FApp.HUD.PageDeckEditorPicker.IsTeaching)   FApp.HUD.PageDeckEditorPicker.CompleteTeaching();

        // This page's own teaching is completed last, after the child pages'.
        if (IsTeaching) CompleteTeaching();
    }

    // Used to prevent sloppy spamming of the spindle.
    public bool TeachInProgress(bool includePageBlade = true)
    {
        // When SkipTeachingInProgressCheck is set this always reports no teaching, which lets
        // spindle presses through during tutorials.
        if (SkipTeachingInProgressCheck) return false;

        FPageTabbed currentPage = GetCurrentPage();
        // && binds tighter than ||, so this is (page teaching) or (includePageBlade and this page
        // teaching).
        return (currentPage != null && currentPage.IsTeaching || includePageBlade && IsTeaching);
    }
    protected FPageTabbed GetCurrentPage()
    {
        FPageTabbed currentPage = null;

        if (mMode != Modes.None && mMode != Modes.Uninitialized)
        {
            switch (mMode)
            {
                case Modes.Multiplayer:
                    currentPage = FApp.HUD.PageMultiplayer;
                    break;
                case Modes.PregameOptions:
                    currentPage = FApp.HUD.PagePregameOptions;
                    break;
                case Modes.Social:
                    currentPage = FApp.HUD.PageSocial;
                    break;
                case Modes.Solo:
                    currentPage = FApp.HUD.PageSolo;
                    break;
                case Modes.DailyQuests:
                    currentPage = FApp.HUD.PageQuest;
                    break;
                case Modes.Store:
                    currentPage = FApp.HUD.PageStore;
                    break;
                case Modes.Cards:
                // Cards and CardCollection share three pages; whichever is on stage first in this
                // order wins, and if none is on stage the result is null.
                case Modes.CardCollection:
                {
                    if (FApp.HUD.PageCollection.OnStage)
                    {
                        currentPage = FApp.HUD.PageCollection;
                    }
                    else if (FApp.HUD.PageDeckBuilder.OnStage)
                    {
                        currentPage = FApp.HUD.PageDeckBuilder;
                    }
                    else if (FApp.HUD.PageDeckEditorPicker.OnStage)
                    {
                        currentPage = FApp.HUD.PageDeckEditorPicker;
                    }
                }
                break;
                default:
                    // No page to use.
                    break;
            }
        }

        return currentPage;
    }

    public void TellCurrentPageToHandleFailedTeachClick()
    {
        FPageTabbed currentPage = GetCurrentPage();

        if (currentPage != null && currentPage.IsTeaching)
        {
            currentPage.HandleTeachSignalFromAnotherPage();
        }
    }

    public bool ArePagesInTransition()
    {
        if (IsTransitioning)
            return true;

        // These pages are read without null checks, so they must all exist before this is called.
        if (FApp.HUD.PageSolo.IsTransitioning
         || FApp.HUD.PageMultiplayer.IsTransitioning
         || FApp.HUD.PageSocial.IsTransitioning
         || FApp.HUD.PageDeckBuilder.IsTransitioning
         || FApp.HUD.PageStore.IsTransitioning
         || FApp.HUD.PagePregameOptions.IsTransitioning)
            return true;

        return false;
    }

    private void TakeMeToTheGemPass()
    {
        // Find gem pass page in the store via id and scroll to it.
        FApp.SoundManager.PlaySoundSet("UIButton");
        // The mode is set before scrolling so the store page is the target when ScrollToStoreItem
        // runs.
        FApp.HUD.PageBlade.SetNextMode(FPageBlade.Modes.Store, "Gems");
        // The bundle id is "GemPass" followed by the pass type as an integer, e.g. type 2 gives
        // "GemPass2"; it must match the store item id.
        string bundleId = "GemPass" + ((int)FApp.PlayerMeta.GemPass.PassType);
        FApp.HUD.PageStore.ScrollToStoreItem(bundleId, true);
    }

    public void OpenRetconDialog(System.Action buttonAction)
    {
        FSprite titleAura = new FSprite("PreviousDetentionPurchaseDialog.Sprite", "PregameTeamFaction000.png");

        FPageOkDialog pageOkDialog = new FPageOkDialog("PreviousDetentionPurchaseDialog");
        pageOkDialog.SetupBackground(new Vector2(1100, 700), "DialogBackground004.png", string.Empty);
        pageOkDialog.SetupVisual(titleAura, new Vector2(370, 512), new Vector2(-360, 0));
        pageOkDialog.SetupText(FLoc.GetString("FlowProgress.PreviousDetentionCampaign.Title"), FLoc.GetString("FlowProgress.PreviousDetentionCampaign.Details"), 36, FColorNames.Get("UIBody"), true, new Vector2(700, 500), new Vector2(-32, 0), InnerDock.Right);
        pageOkDialog.SetupSingleButton(FLoc.GetString("FlowProgress.PreviousDetentionCampaign.Button"), buttonAction);

        pageOkDialog.ClipContents = true;
        pageOkDialog.Finish();
        pageOkDialog.TransitionStyle = TransitionStyles.Fade;
        pageOkDialog.AndroidBackButton = FPageOkDialog.AndroidBackButtonType.Button0;

        FApp.HUD.PushPage(pageOkDialog);
    }

    public FUIButton AllocateBannerButton(string stringID, int index, Action<FUIButton, FTouch> onRelease)
    {
        FUIButton curButton;
        // The button name includes the string id, so two banner buttons with the same id get the
        // same node name.
        curButton = new FUIButton(base.Name + ".Button." + stringID);
        curButton.SetBackground("BlackSquare.png");
        curButton.SetForegroundColor(FUI.Colors.SpindleText);

        // An empty or null id leaves the button without text instead of looking up an empty key.
        if (!string.IsNullOrEmpty(stringID))
        {
            curButton.SetText(FLoc.GetString(stringID), "DefaultStyleLightStroke", 36);
        }

        curButton.AddHandleRelease(onRelease);

        curButton.ScalePressed = Vector2.one;
        curButton.BackgroundColorPressed = Color.white;
        curButton.ForegroundColorPressed = Color.white;

        // Data carries the index so the shared release handler can tell which banner was pressed.
        curButton.Data = index;
        return curButton;
    }

    public void LayoutAndStackSpindleButton(FNodeStack stack, FUIButton button, Vector2 buttonSize)
    {
        stack.StackChild(button, buttonSize, Vector2.zero);
    }

    public void TurnOnResources()
    {
        if (mResourceNode != null && mResourceNode.OnStage == false) { mResourceNode.SetParent(mDialog); }
        if (mTimeDisplay != null && mTimeDisplay.OnStage == false) { mTimeDisplay.SetParent(mDialog); }
        if (mButtonOption != null && mButtonOption.OnStage == false) { mButtonOption.SetParent(mDialog); }
    }

    public void TurnOffResources()
    {
        if (mResourceNode != null && mResourceNode.OnStage) { mResourceNode.Unparent(); }
        if (mTimeDisplay != null && mTimeDisplay.OnStage) { mTimeDisplay.Unparent(); }
        if (mButtonOption != null && mButtonOption.OnStage) { mButtonOption.Unparent(); }
    }

    public void RefreshPlayerMeta(FPlayerMeta playerMeta)
    {
        // Get notified of new card/shard payments to add to Page New Card.
        if (FApp.HUD.PageMultiplayer != null)
        {
            FApp.HUD.PageMultiplayer.RefreshOpenPackButton();
        }

        if (FApp.PlayerMeta != null)
        {
            // These registrations run on every refresh; whether repeats duplicate handlers depends
            // on PlayerMeta.
            FApp.PlayerMeta.AddNewCardEvent(FApp.HUD.PageDeckBuilder.NewCardEvent);
            FApp.PlayerMeta.AddNewShardEvent(FApp.HUD.PageDeckBuilder.NewShardEvent);
        }

        SyncSpindleEntryNew(false);
    }

    public bool GetDailyQuestsAvailable()
    {
        if (FApp.PlayerMeta == null)
            return false;

        // This stays false, so availability depends only on the FTUE rule and the quest feature
        // flag.
        bool playerLevelIsHighEnough = false;

        // The quest feature counts only if its full flag mask is set in the unlocked features.
        bool playerHasQuestFeature = ((long)(FApp.PlayerMeta.UnlockedPlayerFeatures & FPlayerFeatureFlags.Quest) == (long)FPlayerFeatureFlags.Quest);
        bool ftueDone = false;
        // If there is not a progression step point to get us here (the player unlocked the quest system on their own)
        if(FMeta.QuestManager.RequireFTUEDone && FApp.PlayerMeta.FTUEDone)
        {
            ftueDone = true;
        }
        else if(!FMeta.QuestManager.RequireFTUEDone)
        {
            ftueDone = true;
        }
        return playerLevelIsHighEnough || (ftueDone && playerHasQuestFeature);
    }

    public void SyncResourcesAndDebug()
    {
        TurnOnResources();
    }

    protected void BackgroundDownloadPhaseComplete(int phase)
    {
        if (!FApp.SoundManager.IsMusicPlaying())
        {
            // Music starts after any phase above zero or the -1 phase, and only if nothing is
            // already playing; phase 0 never starts it.
            if (phase > 0 || phase == -1)
            {
                FApp.SoundManager.PlayMusic("MainMenuTheme");
            }
        }

        // No users are downloading, allow init.
        if (FApp.PrefabPool != null)
        {
            FApp.PrefabPool.TryInitializingPools();
        }
    }
}
