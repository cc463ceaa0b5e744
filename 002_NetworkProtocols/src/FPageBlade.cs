using System;
using System.Collections.Generic;
using UnityEngine;
using TangoMeta;
using TangoMetaShared;
using System.IO;
using TangoSim;
using System.Globalization;
#if UNITY_EDITOR
using UnityEditor;
#endif
using System.Linq;
using System.Runtime.Serialization.Formatters;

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
        LockMode = Modes.None;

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
        bool playerHasQuestFeature = ((FApp.PlayerMeta.UnlockedPlayerFeatures & TangoMeta.PlayerFeatures.DailyQuests) == TangoMeta.PlayerFeatures.DailyQuests);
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

        if (playerMeta != null && playerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.StarterPack) && playerMeta.StarterPackExpiration == System.DateTime.MinValue)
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
                bool showNickname = mCurrentFlow == FlowProgress.ChooseNameFlow;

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
            if (mCurrentFlow == FlowProgress.ChooseNameFlow && FApp.PlayerMeta != null)
            {
                if (!string.IsNullOrEmpty(FApp.PlayerMeta.UserFriendlyName) && FPlayerMeta.IsValidUsername(FApp.PlayerMeta.UserFriendlyName, out tmpErrorMessage))
                {
                    FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.ChooseNameFlow, null);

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
                newPage = FApp.HUD.PageSolo;
                break;
            case FPageBlade.Modes.DailyQuests:
                newPage = FApp.HUD.PageQuest;
                break;
            case FPageBlade.Modes.Multiplayer:
                newPage = FApp.HUD.PageMultiplayer;
                break;
            case FPageBlade.Modes.Social:
                newPage = FApp.HUD.PageSocial;
                break;
            case FPageBlade.Modes.Store:
                newPage = FApp.HUD.PageStore;
                break;
            case FPageBlade.Modes.PregameOptions:
                newPage = FApp.HUD.PagePregameOptions;
                break;
            case FPageBlade.Modes.Cards:
            case FPageBlade.Modes.CardCollection:
                newPage = FApp.HUD.PageCollectionSelector;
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
    
    public void SetMode(FPageBlade.Modes newMode, bool force, string subModeString = "")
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

    public void SetNextMode(FPageBlade.Modes mode, string subModeString = "")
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
            if(quest.OnCooldown && quest.QuestRefreshTime <= FApp.UtcNow && !quest.SentCoolDownDone)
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

        if (LastEnteredMode != Modes.None && LastEnteredMode != Modes.Uninitialized)
        {
            if (FApp.PlayerMeta != null && FApp.PlayerMeta.FTUEDone && !FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.DailyQuestAnnounce))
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
            FApp.HUD.ShowLoadScreen(string.Empty, string.Empty, (System.Action)null);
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
        button.TooltipDock = OuterDock.Right;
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

    /// <summary>
    /// An account that is not registered lives on this device only; the player is told so in the
    /// log until it is registered.
    /// </summary>
    protected void CheckAccountSecurity()
    {
        if (FApp.MetaConnection != null && !FApp.MetaConnection.IsRegistered)
        {
            FCoreUtil.Log("FPageBlade: the account is not registered, so its progress is kept on this device only.");
        }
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
        mFlowManager.AddFlow(CheckSealConversionFlow, FlowProgress.SealsToInksConversion, false);
        mFlowManager.AddFlow(CheckSeasonRollOverFlow, FlowProgress.None, false, false);
        mFlowManager.AddFlow(CheckDailyQuestAnnounceFlow, FlowProgress.DailyQuestAnnounce, supportsDailyQuestAnnounce);
        mFlowManager.AddFlow(CheckDailyQuestRedemptionFlow, FlowProgress.DailyQuestRedemption, supportsDailyQuestAnnounce);
        mFlowManager.AddFlow(CheckSecondQuestRedemptionFlow, FlowProgress.SecondQuestRedemption, supportsDailyQuestAnnounce);
        mFlowManager.AddFlow(CheckStoreAnnounceFlow, FlowProgress.StoreFTUEBuyChest, supportsStoreAnnounce);
        mFlowManager.AddFlow(CheckStoreAnnounceFlow1, FlowProgress.StoreFTUEBuyChest1, supportsStoreAnnounce);
        mFlowManager.AddFlow(CheckDuelAnnounceFlow, FlowProgress.PVPAnnounce, supportsDuelAnnounce);
        mFlowManager.AddFlow(CheckSoloAndDuelsFlow, FlowProgress.SoloAndDuelsAnnounce, supportsSoloAndDuelsAnnounce1);
        mFlowManager.AddFlow(CheckSoloAndDuelsFlowForSteam, FlowProgress.SoloAndDuelsAnnounceForSteam, supportSoloAndDuelsSteamAnnounce);
        mFlowManager.AddFlow(CheckDuelChestAnnounceFlow, FlowProgress.DuelChestAnnounce, supportsDuelChestAnnounce);
        mFlowManager.AddFlow(CheckFirstPackOpenAnnounce, FlowProgress.PackOpenAnnounce, supportsFirstPackOpenAnnounce, false);
        mFlowManager.AddFlow(CheckStarterPackAnnounceFlow, FlowProgress.StarterPackAnnounce, supportsStarterPackAnnounce);
        mFlowManager.AddFlow(CheckSteamStarterPackUnredeemedFlow, FlowProgress.None, false);
        mFlowManager.AddFlow(CheckDarkElvesAnnounceFlow, FlowProgress.DarkElvesAnnounce, supportsDarkElvesAnnounce);
        mFlowManager.AddFlow(CheckWardenAnnounceFlow, FlowProgress.WardenAnnounce, supportsWardenAnnounce);
        mFlowManager.AddFlow(CheckDeckEditReminder, FlowProgress.DeckEditReminder, supportsDeckEditReminder);
        mFlowManager.AddFlow(CheckChampionRankAnnounce, FlowProgress.None, supportsChampionRankAnnounce, false);
        mFlowManager.AddFlow(CheckIfDetentionCampaignPurchased, FlowProgress.PreviousDetentionCampaign, false, false);
        mFlowManager.AddFlow(CheckGemPassRepurchaseFlow, FlowProgress.None, false, false);
        mFlowManager.AddFlow(CheckCouncilCampaignAnnounce, FlowProgress.CouncilCampaignAnnounce, supportsConcilAnnounce);
        mFlowManager.AddFlow(CheckRatingFlow, FlowProgress.RatingFlow, supportsRatingFlow, false);
        mFlowManager.AddFlow(CheckCramForExamsAnnounceFlow, FlowProgress.CramForExamsAnnounce, supportsCramForExamsAnnounce, false);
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
                mCurrentFlow = FlowProgress.WelcomeFlow;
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
            if (!FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.WelcomeFlow))
            {
                FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.WelcomeFlow);
            }
        }

        if (mMode == Modes.None)
        {
            if (mLastEnteredMode == Modes.Uninitialized || mLastEnteredMode == Modes.None)
            {
                if (specialFTUESeen < lastFTUE)
                {
                    SetSubMode(Modes.Solo, "Story");
                    mCurrentFlow = FlowProgress.WelcomeFlow;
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

        AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTeachFlow(FApp.MetaManager, "TeachFlowEvent", "NewAnnounce", eTeachFlowState.Start, 1, 1);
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
        mCurrentFlow = FlowProgress.SeasonRollover;
        return FFlowDesc.FlowFuncReturnValue.FF_SuccessButKeepInFlowList;
    }

    #region Duel Announce

    /// <summary>
    /// The dialogue only explains the mode switch when the page is not already on DailyQuests.
    /// Otherwise a plain headmaster line plays.
    /// </summary>
    protected void SetupDuelAnnounceFlow()
    {
        if (mMode != Modes.DailyQuests)
        {
            SetupChangeMode(Modes.DailyQuests, FLoc.GetString("FlowProgress.PVPAnnounce.Teach001.Details"), string.Empty);
        }
        else
        {
            AddTeachDialogue(cTeachAvatar,
                                FLoc.GetString("FTUE.Headmaster"),
                                FLoc.GetString("FlowProgress.PVPAnnounce.Teach001b.Details"));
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
                FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.PVPAnnounce, null);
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

            if (FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.SoloAndDuelsAnnounceForSteam) == true)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Remove;
            }

            int totalNumAchieved = 0;
            int lastFTUEFinished = FApp.GetLastFTUEFinished(out totalNumAchieved);

            // Flows that check a tutorial threshold use a last-finished index. Here at least index
            // 2 must be reached before the Steam solo-and-duels announcement may show; lower
            // values keep the flow pending as FF_Fail rather than removing it.
            int lastFTUEComplete = 2;
            if (lastFTUEFinished < lastFTUEComplete)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }
        }

        // The server is told the flow is complete before the teaching starts. A crash or quit
        // mid-dialogue therefore does not replay this announcement on the next launch.
        FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.SoloAndDuelsAnnounceForSteam, null);

        // Setting AllowForcedFlows to false stops other forced flows from starting while this
        // teaching sequence is running. The same pattern runs through every Check method that
        // returns FF_Success.
        AllowForcedFlows = false;
        mCurrentFlow = FlowProgress.SoloAndDuelsAnnounceForSteam;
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
            FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.SoloAndDuelsAnnounce, null);
            return FFlowDesc.FlowFuncReturnValue.FF_Remove;
        }

        if (force == false)
        {
            if (FApp.PlayerMeta == null)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            if (FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.SoloAndDuelsAnnounce) == true)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Remove;
            }

            if (!FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.PVPAnnounce))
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
            int lastLevelFinished = FApp.GetLastLevelFinished("CouncilCampaign", out totalNumAchieved);
            // Players who already reached campaign index 2 or beyond skip the announcement. It is
            // marked complete and removed without being shown.
            if (lastLevelFinished >= lastTutorialFTUE)
            {
                FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.SoloAndDuelsAnnounce, null);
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
        FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.SoloAndDuelsAnnounce, null);

        AllowForcedFlows = false;
        mCurrentFlow = FlowProgress.SoloAndDuelsAnnounce;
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

            if (FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.DailyQuests) == false)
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

            if ( FVisPlayerFeatureHelper.GetFeatureAvailable( PlayerFeatures.DailyQuests ) == false )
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

            if( FVisPlayerFeatureHelper.GetFeatureAvailable( PlayerFeatures.DuelChests ) == false )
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
            if (FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.DailyQuests) == false)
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

        if (FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.SealsToInksConversion))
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
            FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.SealsToInksConversion, null);
            return FFlowDesc.FlowFuncReturnValue.FF_Remove;
        }

        // This check may run repeatedly while the conversion is outstanding. The convert call and
        // analytics fact are only sent when the flow is first entered, which avoids duplicate
        // conversion requests. The captured value must be read before mCurrentFlow is overwritten.
        bool currentFlowIsThis = mCurrentFlow == FlowProgress.SealsToInksConversion;

        mCurrentFlow = FlowProgress.SealsToInksConversion;
        AllowForcedFlows = false;

        if (!currentFlowIsThis)
        {
            FApp.MetaManager.CallConvertSealsToInk(HandleSealConversionResponse);
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTeachFlow(FApp.MetaManager, 
                                                                            "TeachFlowEvent",
                                                                            "ShowSealConversion",
                                                                            TangoMeta.eTeachFlowState.Step,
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
        if (typedResult.ConvertResults != null && typedResult.ConvertResults.Count == 1 && typedResult.ConvertResults[0].Entity == MetaChangeEntity.Resource)
        {
            var metaChange = typedResult.ConvertResults[0] as TangoMeta.FMetaChangeResource;
            if (metaChange.GetResourceType() == ResourceType.Gems && metaChange.Quantity > 0)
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
        FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.SealsToInksConversion, null);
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

            if (FApp.PlayerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.IronSource) == false)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            if (FApp.MetaManager == null)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

			int totalNumAchieved = 0;
			int minimumProgressionRequired = 1;
            int lastLevelFinished = FApp.GetLastLevelFinished("CouncilCampaign", out totalNumAchieved);
			// Campaign progress must reach at least index 1 before reward videos are announced.
			if (lastLevelFinished < minimumProgressionRequired)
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

			if (FApp.PlayerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.SteamPack) == false)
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
        mCurrentFlow = FlowProgress.SteamStarterPackUnredeemedFlow;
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
            FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.StarterPackAnnounce, null);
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

            if (FApp.PlayerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.IronSource) == false)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            // DateTime.MinValue means no expiration was set, so only a real past expiration ends
            // the offer.
            if (FApp.PlayerMeta.StarterPackExpiration < DateTime.UtcNow &&
                FApp.PlayerMeta.StarterPackExpiration != DateTime.MinValue)
            {
                FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.StarterPackAnnounce, null);
                return FFlowDesc.FlowFuncReturnValue.FF_Remove;
            }

            bool everBought = FApp.PlayerMeta.GetNumberPackPurchases("StarterPack01") != 0;
            if (everBought)
            {
                FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.StarterPackAnnounce, null);
                return FFlowDesc.FlowFuncReturnValue.FF_Remove;
            }

            if (FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.StarterPackAnnounce))
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Remove;
            }

            // This repeats the Advertising check above and always passes at this point.
            if (FApp.PlayerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.IronSource) == false)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            if (FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.SoloAndDuelsAnnounce) == false)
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

        FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.StarterPackAnnounce, null);

        mCurrentFlow = FlowProgress.StarterPackAnnounce;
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
            FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.CarePackageAnnounce, null);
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
                FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.CarePackageAnnounce, null);
                return FFlowDesc.FlowFuncReturnValue.FF_Remove;
            }

            if (FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.CarePackageAnnounce))
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Remove;
            }

            // The care package waits until the starter pack announcement has been completed.
            if (FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.StarterPackAnnounce) == false)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            bool everBought = FApp.PlayerMeta.GetNumberPackPurchases("StarterPack02") != 0;
            if (everBought)
            {
                FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.CarePackageAnnounce, null);
                return FFlowDesc.FlowFuncReturnValue.FF_Remove;
            }

            if (FApp.PlayerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.IronSource) == false)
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

        FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.CarePackageAnnounce, null);

        mCurrentFlow = FlowProgress.CarePackageAnnounce;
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

            if (FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.MetaChangesFlow))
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

        mCurrentFlow = FlowProgress.MetaChangesFlow;

        return FFlowDesc.FlowFuncReturnValue.FF_Success;
    }

    protected void CollectMetaGameChangesReward()
    {
        // The server call and its callback perform the reward and completion. The dialog itself
        // grants nothing.
        FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.MetaChangesFlow, CollectMetaGameChangesRewardCallback);
    }

    protected void HandleRedditButton()
    {
        UnityEngine.Application.OpenURL(FConfig.RedditSocialURL);
    }

    #endregion

    /// <summary>
    /// Shows a rewards page for any new packs in the command result; with no player delta or no new
    /// packs nothing is shown.
    /// </summary>
    protected void CollectMetaGameChangesRewardCallback(FMetaCommand command, FMetaCommandResult result)
    {
        List<FMetaChange> pChanges = new List<FMetaChange>();

        if (result.PlayerDelta != null && result.PlayerDelta.NewPacks != null)
        {
            for(int i = 0; i < result.PlayerDelta.NewPacks.Count; i++)
            {
                pChanges.Add(new FMetaChangePack(MetaChangeVerb.Create, result.PlayerDelta.NewPacks[i].Name, result.PlayerDelta.NewPacks[i].Seed));
            }
        }

        if (pChanges.Count > 0)
        {
            FApp.HUD.PageRewards.SetupDisplay(FLoc.GetString("Store.PremiumPacks"), "Good", false);
            FApp.HUD.PageRewards.AddRewards(pChanges, true);
            FApp.HUD.PageRewards.ShowStats = false;
            FApp.HUD.PushPage(FApp.HUD.PageRewards);

            // Refreshes the open-pack button so it reflects the new packs.
            FApp.HUD.PageMultiplayer.RefreshOpenPackButton();
        }
    }

    protected FFlowDesc.FlowFuncReturnValue CheckCramForExamsAnnounceFlow()
    {
        return CheckCramForExamsAnnounceFlow_Internal();
    }

    protected FFlowDesc.FlowFuncReturnValue CheckCramForExamsAnnounceFlow_Internal(bool force = false)
    {
        // On Steam this announcement is skipped but still recorded as complete, and FF_Remove
        // stops it from being checked again.
        if(FConfig.UseSteam == true)
        {
            FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.CramForExamsAnnounce);
            return FFlowDesc.FlowFuncReturnValue.FF_Remove;
        }

        if (FApp.PlayerMeta == null)
        {
            return FFlowDesc.FlowFuncReturnValue.FF_Fail;
        }

        if (FAssetBundleManager.IsFinishedDownloading == false)
        {
            return FFlowDesc.FlowFuncReturnValue.FF_Fail;
        }

        // force bypasses the unlock and already-seen checks but not the null player or download
        // checks above.
        if (force == true || (FApp.PlayerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.CramForExamsCampaign) == true && FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.CramForExamsAnnounce) == false))
        {
            FPageFancyMarketingDialog pPageDialog = new FPageFancyMarketingDialog("CramForExamAnnounce");
            pPageDialog.SetupTitleBar(FLoc.GetString("FlowProgress.CramForExamsAnnounce.Title"), "BlackSquare.png", 0.5f, 8f, () => { ResetFlows(); }, true);
            pPageDialog.SetupScreenCollider(true, () => { ResetFlows(); });
            pPageDialog.SetupForCramForExamAnnounce();
            pPageDialog.SetupOKButton(FLoc.GetString("ShowMeButton"), () => { BeginTeaching("CramForExamsAnnounceFlow"); }, () => { ResetFlows(); }, -384f, 48f);
            pPageDialog.Finish();
            pPageDialog.TransitionStyle = FUIPage.TransitionStyles.Fade;

            // Progress is recorded as soon as the dialog is built, before the player responds, so
            // closing it still counts as seen.
            FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.CramForExamsAnnounce);

            FApp.HUD.PushPage(pPageDialog);

            // Blocks other forced flows from stacking on top of this dialog; ResetFlows from the
            // close callbacks or the teaching ends the block.
            AllowForcedFlows = false;
            mCurrentFlow = FlowProgress.CramForExamsAnnounce;

            return FFlowDesc.FlowFuncReturnValue.FF_Success;
        }

        return FFlowDesc.FlowFuncReturnValue.FF_Fail;
    }

    protected FFlowDesc.FlowFuncReturnValue CheckKetsaliAnnounceFlow()
    {
        return CheckKetsaliAnnounceFlow_Internal();
    }

    protected FFlowDesc.FlowFuncReturnValue CheckKetsaliAnnounceFlow_Internal(bool force = false)
    {
        if (FConfig.UseSteam == true)
        {
            FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.KetsaliAnnounce);
            return FFlowDesc.FlowFuncReturnValue.FF_Remove;
        }

        // With force set, every gate including the null checks is skipped, so FApp.MetaManager
        // must already be non-null for the completion call below.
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

            if (FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.KetsaliAnnounce) == true)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Remove;
            }

            // Announcement waits until player level 3; below that it fails and is retried later.
            int lPlayerLevelBase = 3;


            if (FApp.PlayerMeta.PlayerLevel < lPlayerLevelBase)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }
        }

        // The title bar, the screen collider and the OK button's close action all call ResetFlows.
        FPageFancyMarketingDialog pPageDialog = new FPageFancyMarketingDialog("KetsaliAnnounce");
        pPageDialog.SetupTitleBar(FLoc.GetString("FlowProgress.KetsaliAnnounce.Title"), "BlackSquare.png", 0.5f, 8f, () => { ResetFlows(); }, true);
        pPageDialog.SetupScreenCollider(true, () => { ResetFlows(); });
        pPageDialog.SetupForKetsaliAnnounce();
        pPageDialog.SetupOKButton(FLoc.GetString("ShowMeButton"), () => { GotoCollection("Faction007"); }, () => { ResetFlows(); });
        pPageDialog.Finish();
        pPageDialog.TransitionStyle = FUIPage.TransitionStyles.Fade;
      
        FApp.HUD.PushPage(pPageDialog);

        AllowForcedFlows = false;
        mCurrentFlow = FlowProgress.KetsaliAnnounce;

        FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.KetsaliAnnounce);

        return FFlowDesc.FlowFuncReturnValue.FF_Success;
    }

    protected void GotoCollection(string factionName)
    {
        // An unknown faction name does nothing; no mode change happens.
        FSimFaction lFaction = FSimFactionManager.GetFaction(factionName);

        if (lFaction == null)
        {
            return;
        }

        FApp.HUD.PageCollection.SetFaction(lFaction);

        // Outside the collection a mode switch is queued; already inside it, the mode is set again
        // with the same reason so the page refreshes to the new faction.
        if (mMode != Modes.CardCollection)
        {
            SetNextMode(Modes.CardCollection, "SpecificCollection");
        }
        else
        {
            SetMode(Modes.CardCollection, true, "SpecificCollection");
        }
    }

    /// <summary>
    /// Builds teaching steps that back out of the deck builder and deck picker, then pick the
    /// Faction007 collection entry.
    /// </summary>
    protected void SetupKetsaliAnnounceFlow()
    {
        if (mMode != Modes.CardCollection)
        {
            SetupChangeMode(Modes.CardCollection);
        }

        AddTeachMethodCall
        (
            () =>
            {
                if (FApp.HUD.PageDeckBuilder.OnStage == true)
                {
                    AddTeachClick(() => FApp.HUD.PageDeckBuilder.BackButton, () => FApp.HUD.PageDeckBuilder.BackButton.Collider);
                }

                // Queued as a method call so the picker's OnStage is read after the deck builder
                // back click has run, not when this step is built.
                AddTeachMethodCall
                (
                    () =>
                    {
                        if (FApp.HUD.PageDeckEditorPicker.OnStage == true)
                        {
                            AddTeachClick(() => FApp.HUD.PageDeckEditorPicker.TitleBar.CloseButton, () => FApp.HUD.PageDeckEditorPicker.TitleBar.CloseButton.Collider);
                        }
                    }
                );

                FSimFaction lFaction = FSimFactionManager.GetFaction("Faction007");

                // Missing faction ends the teaching at once instead of leaving the player stuck on
                // a click that can never happen.
                if (lFaction == null)
                {
                    CompleteTeaching();

                    return;
                }

                if (FApp.HUD.PageCollection.OnStage == true)
                {
                    if (FApp.HUD.PageCollection.Faction != lFaction)
                    {
                        AddTeachClick(() => FApp.HUD.PageCollection.CollectionBackButton, () => FApp.HUD.PageCollection.CollectionBackButton.Collider);
                    }
                    else
                    {
                        // Already viewing this faction's collection, so no further steps are
                        // needed.
                        return;
                    }
                }

                AddTeachMethodCall
                (
                    () =>
                    {
                        FCollectionSelectorEntry lCollectionEntry = FApp.HUD.PageCollectionSelector.GetCollectionEntryByFaction(lFaction);

                        if (lCollectionEntry == null)
                        {
                            CompleteTeaching();

                            return;
                        }

                        // Dragging is disabled so the player cannot scroll the highlighted entry
                        // away before clicking it; it is turned back on after the click step.
                        FApp.HUD.PageCollectionSelector.CollectionEntryGrid.AllowDragging = false;

                        FApp.HUD.PageCollectionSelector.ScrollToEntry(lCollectionEntry);

                        // Short wait lets the scroll settle before the highlight is placed on the
                        // entry.
                        AddTeachDelay(0.1f);

                        AddTeachClick(lCollectionEntry, lCollectionEntry.Collider, highlightScale: 1.0f);

                        AddTeachMethodCall
                        (
                            () =>
                            {
                                FApp.HUD.PageCollectionSelector.CollectionEntryGrid.AllowDragging = true;
                            }
                        );
                    }
                );
            }
        );
    }

    /// <summary>
    /// Steam starter pack dialog is shown directly, without teaching steps, and flows are reset
    /// straight away.
    /// </summary>
    protected void SetupSteamStarterPackUnredeemed(FMetaProtoPack protoPack)
    {
        FPageFancyMarketingDialog pPageDialog = SetupSteamStarterPackDialog(protoPack, CallProcessSteamStarterPack, null);

        if (pPageDialog == null)
        {
            return;
        }

        FApp.HUD.PushPage(pPageDialog);

        ResetFlows();
    }

    protected void SetupStarterPackAnnounce(FMetaProtoPack protoPack)
    {
        FPageFancyMarketingDialog pPageDialog = SetupStarterPackDialog(protoPack, CallFIAPBuyPack, null);

        if (pPageDialog == null)
        {
            return;
        }

        // Pushing the dialog is queued as a teaching step so it appears in order with the dialogue
        // that follows.
        AddTeachMethodCall(() => { FApp.HUD.PushPage(pPageDialog); });

        // The details key is built from the pack name, so each starter pack needs its own
        // localized entry.
        AddTeachDialogue(cTeachAvatar, FLoc.GetString("FlowProgress.PackageAnnounce.Teach001.Title"), FLoc.GetString("FlowProgress.PackageAnnounce." + protoPack.Name + ".Details"));

        AddTeachMethodCall(() => { ResetFlows(); });
    }

    /// <summary>
    /// Returns null for any pack not flagged as a starter pack; callers then show nothing.
    /// </summary>
    private FPageFancyMarketingDialog SetupStarterPackDialog(FMetaProtoPack protoPack, Action<string> btnPressAction, Action closeAction)
    {
        if (protoPack.StarterPack == false)
        {
            return null;
        }

        string lTitleText = FLoc.Format("FlowProgress.PackageAnnounce.Title.Prefix", FLoc.GetString(protoPack.StoreName));

        // Wraps the callback so the pack's StoreID is bound when the dialog is built.
        Action lBtnAction = () =>
        {
            btnPressAction(protoPack.StoreID);
        };

        FPageFancyMarketingDialog pPageDialog = new FPageFancyMarketingDialog("StoreMarketingDialog." + protoPack.Name);
        pPageDialog.SetupTitleBar(lTitleText, "BlackSquare.png", 0.5f, 8f, closeAction, true);
        pPageDialog.SetupScreenCollider(true, closeAction);
        pPageDialog.SetUpBuyButton(protoPack, lBtnAction, closeAction);
        pPageDialog.SetupForPack(protoPack.Name);
        pPageDialog.Finish();
        pPageDialog.TransitionStyle = FUIPage.TransitionStyles.Fade;
        pPageDialog.Position += new Vector2(0, -60);

        return pPageDialog;
    }

    /// <summary>
    /// Unlike SetupStarterPackDialog this has no StarterPack check and never returns null.
    /// </summary>
    private FPageFancyMarketingDialog SetupSteamStarterPackDialog(FMetaProtoPack protoPack, Action<string> btnPressAction, Action closeAction)
    {
        string lTitleText = FLoc.Format("FlowProgress.PackageAnnounce.Title.Prefix", FLoc.GetString(protoPack.StoreName));

        Action lBtnAction = () =>
        {
            btnPressAction(protoPack.StoreID);
        };

        FPageFancyMarketingDialog pPageDialog = new FPageFancyMarketingDialog("StoreMarketingDialog." + protoPack.Name);
        // Title bar close and screen collider are both disabled, so the only way out of this
        // dialog is its button.
        pPageDialog.SetupTitleBar(lTitleText, "BlackSquare.png", 0.5f, 8f, closeAction, false);
        pPageDialog.SetupScreenCollider(false, closeAction);
        pPageDialog.SetupOKButton(FLoc.GetString("CollectButtonLowercase"), lBtnAction, closeAction);

        pPageDialog.SetupForPack(protoPack.Name);
        pPageDialog.Finish();
        pPageDialog.TransitionStyle = FUIPage.TransitionStyles.Fade;
        pPageDialog.Position += new Vector2(0, -60);

        return pPageDialog;
    }

    private void CallFIAPBuyPack(string storeID)
    {
        FApp.SoundManager.PlaySoundSet("UI.Store.PurchaseGems");
        FCoreUtil.Log("Calling FIAPManager.BuyPack");
        FIAPManager.BuyPack(storeID);
    }

    private void CallProcessSteamStarterPack(string storeID)
    {
        // storeID is not passed on; the Steam pack is processed with a null argument.
        ProcessSteamPack(null);
    }

    /// <summary>
    /// Returns true only when the dialog was shown; unlike the other checks it reports through a
    /// bool rather than FlowFuncReturnValue.
    /// </summary>
    protected bool CheckDetentionAnnounceFlow()
    {
        if (FConfig.UseSteam == true)
        {
            FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.DetentionAnnounce);
            return false;
        }

        if (FApp.PlayerMeta == null)
        {
            return false;
        }

        if (FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.DetentionAnnounce) == true)
        {
            return false;
        }

        if (FApp.PlayerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.Campaign) == false)
        {
            return false;
        }

        // Needs the DetentionCampaign unlocked at the Normal level, on top of the campaign
        // feature.
        if (FApp.PlayerMeta.GetCampaignUnlocked("DetentionCampaign", "Normal") == false)
        {
            return false;
        }

        FPageOkDialog lPageDialog = new FPageOkDialog("DetentionAnnounce");
        lPageDialog.SetupBackground(new Vector2(800, 800), "PosterDetention.png", string.Empty, 16);
        lPageDialog.SetupText(FLoc.GetString("FlowProgress.DetentionAnnounce.Title"), FLoc.GetString("FlowProgress.DetentionAnnounce.Details"), 36, FColorNames.Get("UIBody"), true, new Vector2(570, 310), new Vector2(16, 16), InnerDock.BottomLeft);
        lPageDialog.SetBodyJustification(FNode.Sides.Left, FNode.Sides.Bottom);
        lPageDialog.SetupSingleButton(FLoc.GetString("OkButton"), DetentionFlowComplete);
        lPageDialog.SetButton0Aligment(new Vector2(200, 96), new Vector2(-16, 16), InnerDock.BottomRight);
        lPageDialog.Finish();
        lPageDialog.TransitionStyle = FUIPage.TransitionStyles.Fade;
        lPageDialog.AndroidBackButton = FPageOkDialog.AndroidBackButtonType.Button0;

        FApp.HUD.PushPage(lPageDialog);

        // Progress is recorded only in DetentionFlowComplete when OK is pressed, so closing this
        // dialog some other way leaves it unseen.
        mCurrentFlow = FlowProgress.DetentionAnnounce;

        return true;
    }

    protected void DetentionFlowComplete()
    {
        // Campaign mode is set up with empty values before switching to the solo campaign
        // sub-mode.
        FApp.HUD.PageSolo.HackStuffCampaignMode(string.Empty, string.Empty, string.Empty);
        SetSubMode(Modes.Solo, "Campaign");
        FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.DetentionAnnounce);
        AllowForcedFlows = false;
    }

    protected FFlowDesc.FlowFuncReturnValue CheckDarkElvesAnnounceFlow()
    {
        return CheckDarkElvesAnnounceFlow_Internal();
    }

    protected FFlowDesc.FlowFuncReturnValue CheckDarkElvesAnnounceFlow_Internal(bool force = false)
    {
        // This forced-path check is repeated unconditionally below, so a null player fails whether
        // or not force is set.
        if (force == false)
        {
            if (FApp.PlayerMeta == null)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }
        }

        if (FApp.PlayerMeta == null)
        {
            return FFlowDesc.FlowFuncReturnValue.FF_Fail;
        }

        if (FAssetBundleManager.IsFinishedDownloading == false)
        {
            return FFlowDesc.FlowFuncReturnValue.FF_Fail;
        }

        if (force == true || (FApp.PlayerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.HouseDarkElves) == true && FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.DarkElvesAnnounce) == false))
        {
            FSprite pSprite = new FSprite("DarkElfAnnounceDialog.Sprite", "DarkElvesUnlock.png");

            FPageOkDialog pPageDialog = new FPageOkDialog("DarkElfAnnounceDialog");
            pPageDialog.SetupBackground(new Vector2(1680, 850), "DialogBackground004.png", string.Empty, 32);
            pPageDialog.SetupVisual(pSprite, new Vector2(1680, 850), Vector2.zero);
            pPageDialog.SetupText(FLoc.GetString("FlowProgress.DarkElvesAnnounce.Title"), string.Empty, 72, FColorNames.Get("UIBody"), true, new Vector2(1680, 128), Vector2.zero, InnerDock.Top);
            pPageDialog.ShowTitleBarBackground(false);
            pPageDialog.HideDetails();
            pPageDialog.SetupSingleButton(FLoc.GetString("ShowMeButton"), () => { BeginTeaching("DarkElvesAnnounceFlow"); }, "SpindleButtonBlue.png");
            pPageDialog.ClipContents = true;
            pPageDialog.Finish();
            pPageDialog.TurnOnCloseButton(true, () => { ResetFlows(); });
            pPageDialog.SetupScreenCollider(true, () => { ResetFlows(); });
            pPageDialog.TransitionStyle = FUIPage.TransitionStyles.Fade;
            pPageDialog.AndroidBackButton = FPageOkDialog.AndroidBackButtonType.Button0;

            FApp.HUD.PushPage(pPageDialog);

            // Recorded right after the dialog is pushed, so dismissing it with the close button
            // still marks it seen.
            FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.DarkElvesAnnounce);

            AllowForcedFlows = false;
            mCurrentFlow = FlowProgress.DarkElvesAnnounce;

            return FFlowDesc.FlowFuncReturnValue.FF_Success;
        }

        return FFlowDesc.FlowFuncReturnValue.FF_Fail;
    }

    protected void SetupCramForExamsAnnounceFlow()
    {
        if (mMode != Modes.Solo)
        {
            SetupChangeMode(Modes.Solo, FLoc.GetString("FlowProgress.CramForExamsAnnounce.Teach004.Details"));
        }

        AddTeachMethodCall(() => { FApp.HUD.PageSolo.BeginTeaching("CramForExamsFlow", new Action(NextTeachStep)); });

        // A delay of -1 waits until PageSolo's teaching calls NextTeachStep back, so ResetFlows
        // runs only after the solo teaching finishes.
        AddTeachDelay(-1);

        AddTeachMethodCall(() => { ResetFlows(); });
    }

    protected void SetupDarkElvesAnnounceFlow()
    {
        if (mMode != Modes.Solo)
        {
            SetupChangeMode(Modes.Solo, FLoc.GetString("FlowProgress.DarkElvesAnnounce.Teach001.Details"));
        }

        AddTeachMethodCall(() => { FApp.HUD.PageSolo.BeginTeaching("DarkElvesFlow", new Action(NextTeachStep)); });

        // Waits for PageSolo to hand control back through NextTeachStep before flows are reset.
        AddTeachDelay(-1);

        AddTeachMethodCall(() => { ResetFlows(); });
    }

    protected FFlowDesc.FlowFuncReturnValue CheckWardenAnnounceFlow()
    {
        return CheckWardenAnnounceFlow_Internal();
    }

    protected FFlowDesc.FlowFuncReturnValue CheckWardenAnnounceFlow_Internal(bool force = false)
    {
        if (force == false)
        {
            if (FApp.PlayerMeta == null)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }
        }

        if (FApp.PlayerMeta == null)
        {
            return FFlowDesc.FlowFuncReturnValue.FF_Fail;
        }

        if (FAssetBundleManager.IsFinishedDownloading == false)
        {
            return FFlowDesc.FlowFuncReturnValue.FF_Fail;
        }

        if (force == true || (FApp.PlayerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.HouseWardens) == true && FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.WardenAnnounce) == false))
        {
            FSprite pSprite = new FSprite("WardenAnnounceDialog.Sprite", "WardenUnlock.png");

            FPageOkDialog pPageDialog = new FPageOkDialog("WardenAnnounceDialog");
            pPageDialog.SetupBackground(new Vector2(1680, 850), "DialogBackground004.png", string.Empty, 32);
            pPageDialog.SetupVisual(pSprite, new Vector2(1680, 850), Vector2.zero);
            pPageDialog.SetupText(FLoc.GetString("FlowProgress.WardenAnnounce.Title"), string.Empty, 72, FColorNames.Get("UIBody"), true, new Vector2(1680, 128), Vector2.zero, InnerDock.Top);
            pPageDialog.ShowTitleBarBackground(false);
            pPageDialog.HideDetails();
            pPageDialog.SetupSingleButton(FLoc.GetString("ShowMeButton"), () => { BeginTeaching("WardenAnnounceFlow"); }, "SpindleButtonBlue.png");
            pPageDialog.ClipContents = true;
            pPageDialog.Finish();
            pPageDialog.TurnOnCloseButton(true, () => { ResetFlows(); });
            pPageDialog.SetupScreenCollider(true, () => { ResetFlows(); });
            pPageDialog.TransitionStyle = FUIPage.TransitionStyles.Fade;
            pPageDialog.AndroidBackButton = FPageOkDialog.AndroidBackButtonType.Button0;

            FApp.HUD.PushPage(pPageDialog);

            FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.WardenAnnounce);

            AllowForcedFlows = false;
            mCurrentFlow = FlowProgress.WardenAnnounce;

            return FFlowDesc.FlowFuncReturnValue.FF_Success;
        }

        return FFlowDesc.FlowFuncReturnValue.FF_Fail;
    }

    protected void SetupWardenAnnounceFlow()
    {
        if (mMode != Modes.Solo)
        {
            SetupChangeMode(Modes.Solo, FLoc.GetString("FlowProgress.WardenAnnounce.Teach001.Details"));
        }

        AddTeachMethodCall(() => { FApp.HUD.PageSolo.BeginTeaching("WardenFlow", new Action(NextTeachStep)); });

        // Held until the solo Warden teaching calls NextTeachStep.
        AddTeachDelay(-1);

        AddTeachMethodCall(() => { ResetFlows(); });
    }

    protected FFlowDesc.FlowFuncReturnValue CheckSecondStoreAnnounceFlow()
    {
        return CheckSecondStoreAnnounceFlow_Internal(false);
    }

    private FFlowDesc.FlowFuncReturnValue CheckSecondStoreAnnounceFlow_Internal(bool force)
    {
        if (force == false)
        {
            // Store announcements only run while this page is on stage and the store page exists.
            if (FApp.HUD.PageStore == null || OnStage == false)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            FPlayerMeta pPlayerMeta = FApp.PlayerMeta;

            if (pPlayerMeta == null)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            if (pPlayerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.Store) == false)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            // This flow follows the first store announcement; until StoreAnnounce is recorded it
            // fails and is retried, never removed.
            if (pPlayerMeta.IsFlowProgressComplete(FlowProgress.StoreFTUEBuyChest) == false)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            if (pPlayerMeta.IsFlowProgressComplete(FlowProgress.StoreFTUESecondBuyChest) == true)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Remove;
            }

            // Requires at least 1000 gold; a player with 999 gold keeps getting FF_Fail and is
            // re-checked later rather than removed.
            if (pPlayerMeta.Gold < 1000)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            if (FApp.MetaManager == null)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            FStatsManager pStats = FApp.MetaManager.GetStatsManager();

            if (pStats == null)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            // Any unopened non-auto-open pack blocks this flow; CheckSecondStoreAnnounceFlow1
            // handles that case instead, once this one is marked complete.
            if (FApp.PlayerMeta.Packs.Count(x => x.GetProtoPack().AutoOpen == false) > 0)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }
        }

        // Progress is recorded before teaching starts, so the flow will not fire again even if the
        // teaching is interrupted.
        mCurrentFlow = FlowProgress.StoreFTUESecondBuyChest;
        AllowForcedFlows = false;
        FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.StoreFTUESecondBuyChest);

        BeginTeaching("SecondStoreAnnounce");

        return FFlowDesc.FlowFuncReturnValue.FF_Success;
    }

    //Hacking in for a tag that requires you bought a pack but didn't open the pack before the old flow.
    protected FFlowDesc.FlowFuncReturnValue CheckSecondStoreAnnounceFlow1()
    {
        return CheckSecondStoreAnnounceFlow1_Internal(false);
    }

    private FFlowDesc.FlowFuncReturnValue CheckSecondStoreAnnounceFlow1_Internal(bool force)
    {
        if (force == false)
        {
            if (FApp.HUD.PageStore == null || OnStage == false)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            // Skipped while the store has an item in use, so the teaching does not interrupt a
            // purchase.
            if (FApp.HUD.PageStore.ItemInUse == true)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            FPlayerMeta pPlayerMeta = FApp.PlayerMeta;

            if (pPlayerMeta == null)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            if (pPlayerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.Store) == false)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            if (pPlayerMeta.IsFlowProgressComplete(FlowProgress.StoreFTUESecondBuyChest) == false)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            if (pPlayerMeta.IsFlowProgressComplete(FlowProgress.StoreFTUESecondBuyChest1) == true)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Remove;
            }

            if (FApp.MetaManager == null)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            FStatsManager pStats = FApp.MetaManager.GetStatsManager();

            if (pStats == null)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            if (FApp.PlayerMeta.Packs.Count(x => x.GetProtoPack().AutoOpen == false) == 0)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }
        }

        mCurrentFlow = FlowProgress.StoreFTUESecondBuyChest1;
        AllowForcedFlows = false;
        FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.StoreFTUESecondBuyChest1);

        BeginTeaching("SecondStoreAnnounce1");

        return FFlowDesc.FlowFuncReturnValue.FF_Success;
    }

    protected FFlowDesc.FlowFuncReturnValue CheckStoreAnnounceFlow1()
    {
        return CheckStoreAnnounceFlow1_Internal();
    }

    protected FFlowDesc.FlowFuncReturnValue CheckStoreAnnounceFlow1_Internal(bool force = false)
    {
        // On Steam the announcement is never shown; it is marked complete so later checks see it
        // as done, and FF_Remove drops it from the flow list.
        if (FConfig.UseSteam == true)
        {
            FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.StoreFTUEBuyChest);

            return FFlowDesc.FlowFuncReturnValue.FF_Remove;
        }

        if (force == false)
        {
            if (FApp.HUD.PageStore == null || OnStage == false)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            if (FApp.HUD.PageStore.ItemInUse == true)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            FPlayerMeta pPlayerMeta = FApp.PlayerMeta;

            if (pPlayerMeta == null)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            if (pPlayerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.Store) == false)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            if (pPlayerMeta.IsFlowProgressComplete(FlowProgress.StoreFTUEBuyChest) == true)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Remove;
            }

            if (FApp.MetaManager == null)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            FStatsManager pStats = FApp.MetaManager.GetStatsManager();

            if (pStats == null)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            IPlayerStats pPlayerStats = pStats.PlayerStatsReadable;

            if (pPlayerStats == null)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            Dictionary<string, UInt64> cardPackDict = pPlayerStats.CardPacksBought;

            if (cardPackDict == null)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            bool lBoughtPack = false;

            // Looks for any bought pack that is neither auto-opened nor an IAP pack with a count
            // above zero; unknown pack names from stats are skipped, and an empty dictionary
            // leaves lBoughtPack false.
            foreach (KeyValuePair<string, UInt64> pair in cardPackDict)
            {
                FMetaProtoPack pProtoPack = FMetaProtoPackManager.GetProtoPack(pair.Key);

                if (pProtoPack != null)
                {
                    if (pProtoPack.AutoOpen == false &&
                        pProtoPack.IsIAP == false &&
                        pair.Value > 0)
                    {
                        lBoughtPack = true;
                        break;
                    }
                }
            }

            if (lBoughtPack == false)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            // The player must both have bought such a pack and still hold one unopened, otherwise
            // the store teaching has nothing to point at.
            if (FApp.PlayerMeta.Packs.Count(x => x.GetProtoPack().AutoOpen == false) == 0)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }
        }

        mCurrentFlow = FlowProgress.StoreFTUEBuyChest;
        AllowForcedFlows = false;
        FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.StoreFTUEBuyChest);

        BeginTeaching("StoreAnnounce1");

        return FFlowDesc.FlowFuncReturnValue.FF_Success;
    }

    protected FFlowDesc.FlowFuncReturnValue CheckStoreAnnounceFlow()
    {
        return CheckStoreAnnounceFlow_Internal();
    }

    protected FFlowDesc.FlowFuncReturnValue CheckStoreAnnounceFlow_Internal(bool force = false)
	{
        // Steam: complete the store announcement without teaching it.
        if (FConfig.UseSteam)
        {
            FApp.MetaManager.CallCompleteForcedFlowProgress(TangoMeta.FlowProgress.StoreFTUEBuyChest, null);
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

            if (pm.IsFlowProgressComplete(TangoMeta.FlowProgress.StoreFTUEBuyChest))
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
                FApp.PlayerMeta.CompleteForcedFlowProgress(FlowProgress.StoreFTUEBuyChest);
                return (FFlowDesc.FlowFuncReturnValue.FF_Remove);
            }


            // Unopened packs keep the lesson from starting for now; the flow is kept, not removed.
            if (FApp.PlayerMeta.Packs.Count > 0)
            {
                return (FFlowDesc.FlowFuncReturnValue.FF_Fail);
            }
        }

        mCurrentFlow = FlowProgress.StoreFTUEBuyChest;
		// Blocks other forced flows while this lesson runs; ResetFlows turns them back on.
		AllowForcedFlows = false;
		
		// Completion is recorded before teaching starts, so the complete-progress gate removes
		// this flow on a later check even if the lesson is interrupted.
		FApp.MetaManager.CallCompleteForcedFlowProgress(TangoMeta.FlowProgress.StoreFTUEBuyChest, null);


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
						AddTeachDialogue(cTeachAvatar, FLoc.GetString("PageBlade.ForceToChangePage.Title"), FLoc.GetString(mTeachText), null, entry, InnerDock.Right);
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
			FTeachingDialogueNonModal dialog = AddTeachDialogueNonModal(cTeachAvatar, FLoc.GetString("FTUE.Headmaster"),
				preDialogMessage + FLoc.Format("Generic.SwitchPage", entry.GetFlowName() + postDialogMessage ),
				null, entry, InnerDock.Left);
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
			SetupChangeMode(FPageBlade.Modes.Multiplayer, FLoc.GetString("FlowProgress.PVPAnnounce.Teach003.Details"), string.Empty);
		}
		AddTeachMethodCall(() => {	
			AddTeachDialogueNonModal(cTeachAvatar, FLoc.GetString("FTUE.Headmaster"),
				FLoc.GetString("FlowProgress.PVPAnnounce.Teach004.Details"),
				null, null, InnerDock.BottomRight);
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
					null, null, InnerDock.Left).OffsetX = 170f;
				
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
						null, null, InnerDock.Left).OffsetX = 170f;
					AddTeachClick(()=> { return FApp.HUD.PageDeckEditorPicker.TitleBar.CloseButton; },
						()=> { return FApp.HUD.PageDeckEditorPicker.TitleBar.CloseButton.Collider; }, null, false);
				}
			});
			
			// case 2 - jump to the page where the card will be taught

			var rewardCard = FPageShell.GetTeachResource<FProtoRewardCard>("RewardCardFlow.RewardCard");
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
						null, null, InnerDock.Left).OffsetX = 170f;
					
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
					null, null, InnerDock.TopRight);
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
					FLoc.GetString("FlowProgress.CardReplace.Teach002.Details"), null, null, InnerDock.TopRight);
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
					FLoc.GetString("FlowProgress.CardReplace.Teach003.Details"), null, null, InnerDock.TopRight);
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
					FLoc.GetString("FlowProgress.CardReplace.Teach004.Details"), null, null, InnerDock.TopRight);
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
				null, null, InnerDock.TopRight, null, true, false).DimValues = new TeachingDimValues(true);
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
			null, null, InnerDock.Left).DimValues = new TeachingDimValues(true);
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
						FLoc.GetString("FlowProgress.DeckEditReminder.Teach001.Details"), null, null, InnerDock.TopLeft);
				}
				AddTeachClick(() => {return FApp.HUD.PageCollection.CollectionBackButton;}, 
					() => {return FApp.HUD.PageCollection.CollectionBackButton.Collider;}, null, false);
				
				FApp.HUD.PageCollectionSelector.ScrollToEntry(FApp.HUD.PageCollectionSelector.DeckEditorEntry, false, null);
			}
			
			if (!FApp.HUD.PageDeckEditorPicker.OnStage && !FApp.HUD.PageDeckBuilder.OnStage)
			{
				AddTeachDialogueNonModal(cTeachAvatar, FLoc.GetString("FTUE.Headmaster"),
					FLoc.GetString("FlowProgress.DeckEditReminder.Teach002.Details"), null, null, InnerDock.TopLeft);
				AddTeachClick(() => {return FApp.HUD.PageCollectionSelector.DeckEditorEntry;}, 
					() => {return FApp.HUD.PageCollectionSelector.DeckEditorEntry.Collider;}, null, false);
			}
			if (!FApp.HUD.PageDeckBuilder.OnStage)
			{
				AddTeachDialogueNonModal(cTeachAvatar, FLoc.GetString("FTUE.Headmaster"),
					FLoc.GetString("FlowProgress.DeckEditReminder.Teach002.Details"), null, null, InnerDock.TopLeft);	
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
			null, null, InnerDock.TopRight);
		AddTeachMethodCall(() => {
			ResetFlows();
		});
	}

	public enum Modes
	{
		Uninitialized,
		None,
		Multiplayer,
		DailyQuests,
		Solo,
		Social,
		Cards,
		CardCollection,
		Store,
		PregameOptions
	}

	public static readonly string cTeachAvatar = "HeadmasterTeachIngame";

	public static readonly float cScreenMargin = 8f;

	public static readonly Vector2 cSpindleMargin = new Vector2(16f, 16f);

	protected static readonly int cQuestFlowDelayTime = 15;

	/// <summary>
	/// Queues a teach sequence: switch to Solo if needed, let the Solo page teach, then mark the
	/// flow complete and reset. The steps run in the order they are added.
	/// </summary>
	protected void SetupCouncilCampaignReminderFlow()
	{
		if (mMode != Modes.Solo)
		{
			SetupChangeMode(Modes.Solo, FLoc.GetString("Solo.CouncilReminderFlow.Dialogue", false), string.Empty);
		}
		AddTeachMethodCall(delegate
		{
			FApp.HUD.PageSolo.BeginTeaching("CouncilReminderFlow", new Action(NextTeachStep));
		}, false);
		// A delay of -1 holds the sequence here until the page's teaching calls NextTeachStep
		// back.
		AddTeachDelay(-1f, false);
		AddTeachMethodCall(delegate
		{
			FApp.MetaManager.CallCompleteForcedFlowProgress(TangoMeta.FlowProgress.CouncilCampaignReminder, null);
			ResetFlows();
		}, false);
	}

	/// <summary>
	/// Same pattern as the daily quest flow, but it completes QuestTeachedSecondQuest and uses the
	/// RedeemTeachingQuest script.
	/// </summary>
	protected void SetupSecondQuestRedemptionFlow()
	{
		if (mMode != Modes.DailyQuests)
		{
			SetupChangeMode(Modes.DailyQuests, FLoc.GetString("FlowProgress.TeachingQuestRedemption.Teach001.Details", false), string.Empty);
		}
		AddTeachMethodCall(delegate
		{
			FApp.HUD.PageQuest.BeginTeaching("RedeemTeachingQuest", new Action(NextTeachStep));
		}, false);
		AddTeachDelay(-1f, false);
		AddTeachMethodCall(delegate
		{
			FApp.MetaManager.CallCompleteForcedFlowProgress(TangoMeta.FlowProgress.SecondQuestRedemption, null);
			ResetFlows();
		}, false);
	}

	protected void SetupDailyQuestRedemptionFlow()
	{
		if (mMode != Modes.DailyQuests)
		{
			SetupChangeMode(Modes.DailyQuests, FLoc.GetString("FlowProgress.DailyQuestRedemption.Teach001.Details", false), string.Empty);
		}
		AddTeachMethodCall(delegate
		{
			FApp.HUD.PageQuest.BeginTeaching("RedeemQuest", new Action(NextTeachStep));
		}, false);
		AddTeachDelay(-1f, false);
		AddTeachMethodCall(delegate
		{
			FApp.MetaManager.CallCompleteForcedFlowProgress(TangoMeta.FlowProgress.DailyQuestRedemption, null);
			ResetFlows();
		}, false);
	}

	/// <summary>
	/// Unlike the quest flows, this one records no flow progress here, so whatever scheduled it
	/// decides whether it repeats.
	/// </summary>
	protected void SetupDuelChestAnnounceFlow()
	{
		if (mMode != Modes.Multiplayer)
		{
			SetupChangeMode(Modes.Multiplayer, FLoc.GetString("FlowProgress.DuelChest.Teach000.Details", false), string.Empty);
			// Only added when the mode actually changes, so the resource is marked only when the
			// intro dialogue is shown.
			AddTeachResource("DuelChest.Teach000Displayed", true);
		}
		AddTeachMethodCall(delegate
		{
			FApp.HUD.PageMultiplayer.BeginTeaching("DuelChestAnnounce", new Action(NextTeachStep));
		}, false);
		AddTeachDelay(-1f, false);
		AddTeachMethodCall(delegate
		{
			ResetFlows();
		}, false);
	}

	private static void PlayQuestReadyToCollectSound()
	{
		FApp.SoundManager.PlaySoundSet("UI.QuestReadyToCollect");
	}

	/// <summary>
	/// Restores normal page depth order after teaching, since teaching may have raised pages above
	/// their usual depth.
	/// </summary>
	public override void CompleteTeaching()
	{
		base.CompleteTeaching();
		FApp.HUD.HackAllPageDepths(false);
		FApp.HUD.SyncPageDepths();
		mTeachText = null;
	}


	#region Func Functions

	// Checks to see if we're FTUE 2 or not
	protected FFlowDesc.FlowFuncReturnValue CheckFTUE1toFTUE2()
	{
		if( FApp.PlayerMeta == null ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

		// Already played, no need for this flow
		if( FApp.PlayerMeta.IsFlowProgressComplete( TangoMeta.FlowProgress.FTUE1toFTUE2 ) ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

		// Find out which ftue was finished, and don't go through his if it is this one or above
		int ftueFinished = 0;
		// Any nonzero result fails here, so this flow runs only while the last finished FTUE count
		// is zero.
		int ret = FApp.GetLastFTUEFinished( out ftueFinished );
		if( ret != 0 ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

		// Check if the player has played any campaign level beyond FTUE
		// Note: we need this because of previous version, that didn't have this flag
		int levelFinished = 0;
		ret = FApp.GetLastLevelFinished( "CouncilCampaign", out levelFinished );
		// A finished council campaign level means the player is past this point even without the
		// flag; the flag is set so later checks exit early.
		if( ret > 0 )
		{
			FApp.MetaManager.CallCompleteForcedFlowProgress( TangoMeta.FlowProgress.FTUE1toFTUE2, null );
			return FFlowDesc.FlowFuncReturnValue.FF_Fail;
		}

		// Start Camapign!
		FApp.IsStartingGame = true;
		if( !FApp.MetaConnection.IsEmbedded ) FApp.HUD.ShowLoadScreen( string.Empty, string.Empty );
		FApp.HUD.PageSolo.HackStuffCampaignMode( "FTUECampaign", "MapStoryFTUE002", "Normal" );
		FApp.MetaManager.CallNewThingsClear( new TangoMeta.FNewThing( TangoMeta.NewThingCategory.Feature, 1 ) );
		FApp.HUD.PageSolo.PickLatestUnlockCampaignLevel();
		SetSubMode( FPageBlade.Modes.Solo, "Campaign" );

		// Completes HasBeenFTUEDuring and either starts the map or falls back to layout when its
		// assets are not yet available.
		CouncilFTUE1toFTUE2Complete_Yes();

		return FFlowDesc.FlowFuncReturnValue.FF_Success;
	}

	// Wrapper
	protected FFlowDesc.FlowFuncReturnValue CheckCouncilCampaignReminder()
	{
		return CheckCouncilCampaignReminder_Internal();
	}
	// Shows the council campaign reminder window
	protected FFlowDesc.FlowFuncReturnValue CheckCouncilCampaignReminder_Internal( bool force = false )
	{
		if( FConfig.UseSteam )
		{
			FApp.MetaManager.CallCompleteForcedFlowProgress( TangoMeta.FlowProgress.CouncilCampaignReminder, null );
			return FFlowDesc.FlowFuncReturnValue.FF_Remove;
		}

		// When force is set and PlayerMeta is null, this line passes but the next one still fails,
		// so PlayerMeta is required either way.
		if( !force && FApp.PlayerMeta == null ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;
		if( FApp.PlayerMeta == null ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;
		if( !FAssetBundleManager.IsFinishedDownloading ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

		// Is it about one week since they started the FTUE2 or have started the campaign
		FQuest quest = null;
		for( int i = 0; i < FApp.PlayerMeta.Quests.Count; i++ )
			if( FApp.PlayerMeta.Quests[ i ].Quest.DBID == 34 )
			{
				quest = FApp.PlayerMeta.Quests[ i ];
				break;
			}

		if( !force )
		{
			// These quest checks are skipped under force, so a forced call with no DBID 34 quest
			// reaches the next condition with quest null; force short-circuits the || there before
			// quest is read.
			if( quest == null ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			if( quest.Complete ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			if( quest.OnCooldown ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;
		}

		// The condition reads as force || (created + 40 hours < now && reminder not complete),
		// because && binds tighter than ||. 5.0f * 8.0f is 40 hours, so a quest created at 09:00
		// qualifies from 01:00 two days later.
		if( force || quest.QuestCreatedOnUTC.AddHours( 5.0f * 8.0f ) < System.DateTime.UtcNow && !FApp.PlayerMeta.IsFlowProgressComplete( TangoMeta.FlowProgress.CouncilCampaignReminder ) )
		{
			mCurrentFlow = TangoMeta.FlowProgress.CouncilCampaignReminder;
			AllowForcedFlows = false;
			BeginTeaching( "CouncilCampaignReminder" );

			return FFlowDesc.FlowFuncReturnValue.FF_Success;
		}

		return FFlowDesc.FlowFuncReturnValue.FF_Fail;
	}


	// Wrapper
	protected FFlowDesc.FlowFuncReturnValue CheckDailyChestAnnounce()
	{
		return CheckDailyChestAnnounce_Internal();
	}
	protected FFlowDesc.FlowFuncReturnValue CheckDailyChestAnnounce_Internal( bool force = false )
	{
		return FFlowDesc.FlowFuncReturnValue.FF_Success;
	}
	// Shows the right tips for the first time opening a a daily chest
	protected void SetupDailyChestTeachFlow() 
	{
		SetNextMode( FPageBlade.Modes.Multiplayer );

		FApp.HUD.PageMultiplayer.BeginTeaching( "DailyChestTeachFlow", NextTeachStep );

		// A negative delay is passed here; the ResetFlows call is queued after it.
		AddTeachDelay( -1.0f, false );

		AddTeachMethodCall( () => {
			ResetFlows();
		}, false );
	}
	// Wrapper
	protected FFlowDesc.FlowFuncReturnValue CheckFirstPackOpenAnnounce()
	{
		return CheckFirstPackOpenAnnounce_Internal();
	}
	protected FFlowDesc.FlowFuncReturnValue CheckFirstPackOpenAnnounce_Internal( bool force = false )
	{
		if( FConfig.UseSteam )
		{
			FApp.MetaManager.CallCompleteForcedFlowProgress( TangoMeta.FlowProgress.PackOpenAnnounce, null );
			return FFlowDesc.FlowFuncReturnValue.FF_Remove;
		}

		if( FApp.PlayerMeta == null ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

		if( !force && FApp.PlayerMeta.IsFlowProgressComplete( TangoMeta.FlowProgress.PackOpenAnnounce ) ) return FFlowDesc.FlowFuncReturnValue.FF_Remove;

		// Make sure there is a gear pack, wait for packs to come in
		TangoMeta.FPlayerPack pack = FApp.PlayerMeta.Packs.Find( x => x.Name == "MeetTheCouncilPackReward01" );
		if( pack == null ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

		mCurrentFlow = TangoMeta.FlowProgress.PackOpenAnnounce;
		BeginTeaching( "OpenFirstPack" );

		return FFlowDesc.FlowFuncReturnValue.FF_Success;
	}
	// Shows the right tips for the first time opening a pack
	protected void SetupFirstPackOpenFlow() 
	{
		if( mMode != FPageBlade.Modes.Multiplayer )
		{
			string details = FLoc.GetString( "FlowProgress.PackOpenAnnounce.Teach000.Details" );
			TangoMeta.FPlayerPack lastPack = FApp.PlayerMeta.Packs.LastOrDefault();
			if( lastPack != null )
			{
				if( lastPack.DBID == 66 ) // canary pack
				{
					details = FLoc.GetString( "FlowProgress.PackOpenAnnounce.Teach000.Details_Alt" );
				}
			}
            SetupChangeMode( FPageBlade.Modes.Multiplayer, details );
		}

		AddTeachMethodCall( () => { FApp.HUD.PageMultiplayer.BeginTeaching( "FirstPackOpen" ); }, false );
	}
	// This Flow should trigger when the player has completed level 1 of the council campaign
	// and has not yet started level 2. However, since some users did not have the right
	// flags set because this didn't exist at the time, this flow is basically being hacked to work off levels completed
	// If the player has successfully completed level 2, we remove this flow.
	protected FFlowDesc.FlowFuncReturnValue CheckCouncilCampaignAnnounce1()
	{
		return CheckCouncilCampaignAnnounce1_Internal();
	}
	protected FFlowDesc.FlowFuncReturnValue CheckCouncilCampaignAnnounce1_Internal( bool force = false )
	{
		if( !force )
		{
			if( FApp.PlayerMeta == null ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

			// BeingFTUEComplete: Player has finished the intro cutscenes for campaign mode
			if( !FApp.PlayerMeta.IsFlowProgressComplete( TangoMeta.FlowProgress.FinishFTUE ) ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

			// CouncilCampaignAnnounce: The player has completed the "Meet the council" quest
			if( !FApp.PlayerMeta.IsFlowProgressComplete( TangoMeta.FlowProgress.CouncilCampaignAnnounce ) ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

			// Already shown, no need for this flow
			if( FApp.PlayerMeta.IsFlowProgressComplete( TangoMeta.FlowProgress.CouncilCampaignAnnounce1 ) ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

			// Find out which ftue they have finished
			int ftueFinished = 0;
			int ret = FApp.GetLastFTUEFinished( out ftueFinished );
			// Both FTUE and level checks use the returned count, not the out value; at least two
			// FTUEs and exactly one council level are needed.
			if( ret < 2 ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

			// Find out which level was finished, sha lookup	
			int levelFinished = 0;
			ret = FApp.GetLastLevelFinished( "CouncilCampaign", out levelFinished );
			if( ret < 1 ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

			// Players already past level 2 get the flag completed without seeing the announcement.
			if( ret >= 2 )
			{
				FApp.MetaManager.CallCompleteForcedFlowProgress( TangoMeta.FlowProgress.CouncilCampaignAnnounce1, null );
				return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			}
		}

		// Progress is marked complete before the teaching starts, so an interrupted announcement
		// is not shown again.
		FApp.MetaManager.CallCompleteForcedFlowProgress( TangoMeta.FlowProgress.CouncilCampaignAnnounce1, null );

		mCurrentFlow = TangoMeta.FlowProgress.CouncilCampaignAnnounce1;
		AllowForcedFlows = false;
		BeginTeaching( "CouncilCampaignAnnounce1" );

		return FFlowDesc.FlowFuncReturnValue.FF_Success;
	}
	// Wrapper
	protected FFlowDesc.FlowFuncReturnValue CheckCouncilCampaignAnnounce()
	{
		return CheckCouncilCampaignAnnounce_Internal();
	}
	protected FFlowDesc.FlowFuncReturnValue CheckCouncilCampaignAnnounce_Internal( bool force = false )
	{
		if( FConfig.UseSteam )
		{
			FApp.MetaManager.CallCompleteForcedFlowProgress( TangoMeta.FlowProgress.CouncilCampaignAnnounce, null );
			return FFlowDesc.FlowFuncReturnValue.FF_Remove;
		}

		if( !force )
		{
			if( FApp.PlayerMeta == null ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			if( FApp.PlayerMeta.IsFlowProgressComplete( TangoMeta.FlowProgress.CouncilCampaignAnnounce ) ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			if( !FApp.PlayerMeta.IsFlowProgressComplete( TangoMeta.FlowProgress.FinishFTUE ) ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

			// Find out which ftue they have finished
			int ftueFinished = 0;
			int ret = FApp.GetLastFTUEFinished( out ftueFinished );
			if( ret < 2 ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

			// Check if the player has played any campaign level beyond FTUE
			// Note: we need this because of previous version, that didn't have this flag
			int levelFinished = 0;
			ret = FApp.GetLastLevelFinished( "CouncilCampaign", out levelFinished );
			if( ret > 0 )
			{
				FApp.MetaManager.CallCompleteForcedFlowProgress( TangoMeta.FlowProgress.CouncilCampaignAnnounce, null );
				return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			}
		}

		bool hasChallenge = false;
		// Unlike the other quest loops, this one tolerates null entries and null Quest references.
		foreach( FQuest quest in FApp.PlayerMeta.Quests )
		{
			if( quest != null && quest.Quest != null && quest.Quest.DBID == 34 )
			{
				hasChallenge = true;
				break;
			}
		}
		if( !hasChallenge ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

		mCurrentFlow = TangoMeta.FlowProgress.CouncilCampaignAnnounce;
		AllowForcedFlows = false;
		BeginTeaching( "CouncilCampaignAnnounce" );

		return FFlowDesc.FlowFuncReturnValue.FF_Success;
	}
	protected void CouncilFTUE1toFTUE2Complete_Yes()
	{
		FApp.MetaManager.CallCompleteForcedFlowProgress( TangoMeta.FlowProgress.FTUE1toFTUE2, null );

		if( FAssetBundleManager.CanStartMap( "MapStoryFTUE002" ) )
			FApp.HUD.PageSolo.HandlePlayEvent();
		else
			FApp.HUD.PageSolo.HackStuffTriggerLayout();
	}
	protected void PreviousDetentionPurchaseDialogComplete_Yes()
	{
		FApp.MetaManager.CallCompleteForcedFlowProgress( TangoMeta.FlowProgress.PreviousDetentionCampaign, null );
		FApp.MetaManager.CallNewThingsClear( new TangoMeta.FNewThing( TangoMeta.NewThingCategory.Campaign, 62 ) ); // clear out the purchase label
	}

	// Tell the player about all the cool game modes
	protected FFlowDesc.FlowFuncReturnValue CheckGameModeAnnounce()
	{
		return CheckGameModeAnnounce_Internal();
	}
	protected FFlowDesc.FlowFuncReturnValue CheckGameModeAnnounce_Internal( bool force = false )
	{
		if( !force )
		{
			if( FApp.PlayerMeta == null ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			if( FApp.PlayerMeta.IsFlowProgressComplete( TangoMeta.FlowProgress.GameModeAnnounce ) ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			if( FApp.PlayerMeta.PlayerLevel < 2 ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			// Fails when the last campaign set is not FTUE005 but FTUE005 has been won, i.e. the
			// player moved on from it; otherwise the announcement may show.
			if( FApp.PlayerData.LastCampaignLevelSetName != "MapStoryFTUE005" && FApp.MetaManager.GetStatsManager().PlayerStatsReadable.GamesWon.ContainsKey( "MapStoryFTUE005" ) )
				return FFlowDesc.FlowFuncReturnValue.FF_Fail;
		}

		FApp.HUD.PushPage( FApp.HUD.PageGameModePicker );

		mCurrentFlow = TangoMeta.FlowProgress.GameModeAnnounce;

		return FFlowDesc.FlowFuncReturnValue.FF_Success;
	}
	public void GameModeAnnounceComplete1()
	{
        // In Solo mode, progress completes only after the ForceToChallenges teaching ends;
        // elsewhere it completes immediately.
        if( mMode == FPageBlade.Modes.Solo )
        {
			FApp.HUD.PageSolo.BeginTeaching( "ForceToChallenges", GameModeAnnounceComplete2 );
        }
        else
        {
            GameModeAnnounceComplete2();
        }
	}
	public void GameModeAnnounceComplete2()
	{
		FApp.MetaManager.CallCompleteForcedFlowProgress( TangoMeta.FlowProgress.GameModeAnnounce, null );
		mCurrentFlow = TangoMeta.FlowProgress.None;
	}
    // Rate this app flow for iOS, has to be called after a couple seconds have elapsed after network connection has been established
	protected FFlowDesc.FlowFuncReturnValue CheckRatingFlow()
	{
		return CheckRatingFlow_Internal();
	}
	protected FFlowDesc.FlowFuncReturnValue CheckRatingFlow_Internal( bool force = false )
	{
		if( FConfig.UseSteam )
		{
			FApp.MetaManager.CallCompleteForcedFlowProgress( TangoMeta.FlowProgress.RatingFlow, null );
			return FFlowDesc.FlowFuncReturnValue.FF_Remove;
		}

		if( !force )
		{
			if( FApp.PlayerMeta == null ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			if( FApp.PlayerMeta.IsFlowProgressComplete( TangoMeta.FlowProgress.RatingFlow ) ) return FFlowDesc.FlowFuncReturnValue.FF_Remove;
			if( FApp.PlayerMeta.PlayerLevel < 4 ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			if( FApp.PlayerData == null ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

			// A local flag from an earlier prompt is synced to server progress, and the prompt is
			// skipped this time.
			if( FApp.PlayerData.HasBeenAskedForRating )
			{
				FApp.MetaManager.CallCompleteForcedFlowProgress( TangoMeta.FlowProgress.RatingFlow, null );
				return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			}
		}

		FApp.HUD.PushPage( FApp.HUD.PageRating );
		// Marked complete as soon as the page is pushed, so the rating prompt appears at most once
		// per completion of the flag.
		FApp.MetaManager.CallCompleteForcedFlowProgress( TangoMeta.FlowProgress.RatingFlow, null );

		return FFlowDesc.FlowFuncReturnValue.FF_Success;
	}
	// Show the player he/she is a champion
	protected FFlowDesc.FlowFuncReturnValue CheckChampionRankAnnounce()
	{
		return CheckChampionRankAnnounce_Internal();
	}
	protected FFlowDesc.FlowFuncReturnValue CheckChampionRankAnnounce_Internal( bool force = false )
	{
		if( !force )
		{
			if( FApp.PlayerMeta == null ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			if( FApp.PlayerData == null ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

			// A value of -1 means no score has been seen yet; the first call only records a
			// baseline, so a player who was already a champion at login gets no announcement.
			if( mLastRankedScore == -1 )
			{
				mLastRankedScore = FApp.PlayerMeta.RankedScore;
				return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			}
		}


		// Shows only on the transition into champion rank: the current score must be champion and
		// the previously seen score must not be. Returning FF_Remove drops this flow after one
		// announcement.
		if( FApp.PlayerMeta != null && TangoMeta.FMeta.IsChampionRank( FApp.PlayerMeta.RankedScore ) && !TangoMeta.FMeta.IsChampionRank( mLastRankedScore ) )
		{
			if( !FApp.PlayerMeta.IsFlowProgressComplete( TangoMeta.FlowProgress.ChampionRankAnnounce ) )
			{
				FApp.HUD.OpenChampionRankFirstTimeAnnounceDialog();
				FApp.MetaManager.CallCompleteForcedFlowProgress( TangoMeta.FlowProgress.ChampionRankAnnounce, null );
			}
			else
			{
				FApp.HUD.OpenChampionRankNormalAnnounceDialog();
			}

			return FFlowDesc.FlowFuncReturnValue.FF_Remove;
		}
		
		// Recording the score on every failed check lets the next call compare against the latest
		// value, so only a new crossing triggers the dialog.
		if( FApp.PlayerMeta != null ) mLastRankedScore = FApp.PlayerMeta.RankedScore;

		return FFlowDesc.FlowFuncReturnValue.FF_Fail;
	}
	// Retcon the player out of his/her previous detention campaign purchase!
	protected FFlowDesc.FlowFuncReturnValue CheckIfDetentionCampaignPurchased()
	{
		// A null PlayerMeta also opens the retcon dialog, unlike the other checks which fail on
		// null.
		if( FApp.PlayerMeta == null || FApp.PlayerMeta.IsNewThing( TangoMeta.NewThingCategory.Pack, 62 ) )
		{
			OpenRetconDialog( PreviousDetentionPurchaseDialogComplete_Yes );
			return FFlowDesc.FlowFuncReturnValue.FF_Success;
		}

		return FFlowDesc.FlowFuncReturnValue.FF_Fail;
	}
	// Check to see if the for pass has been expired
	protected FFlowDesc.FlowFuncReturnValue CheckGemPassRepurchaseFlow()
	{
		if( FConfig.UseSteam ) return FFlowDesc.FlowFuncReturnValue.FF_Remove; // MNKGQT-120

		// HasShownRepurchaseFlow is set right after the dialog opens, so an expired pass prompts
		// once regardless of the answer.
		if( FApp.PlayerMeta != null && FApp.PlayerMeta.HasExpiredGemPass() && !FApp.PlayerMeta.GemPass.HasShownRepurchaseFlow )
		{
			FApp.HUD.OpenYesNoDialog( FLoc.GetString( "GemPass.RepurchaseFlow.Title" ), FLoc.GetString( "GemPass.RepurchaseFlow.Details" ), FLoc.GetString( "GemPass.RepurchaseFlow.GoToGemPassButton" ), TakeMeToTheGemPass, FLoc.GetString( "GemPass.RepurchaseFlow.NoButton" ), null, null, null, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button1 );
			FApp.MetaManager.CallSetGemPassHasShownRepurchaseFlow( true );

			return FFlowDesc.FlowFuncReturnValue.FF_Success;
		}

		return FFlowDesc.FlowFuncReturnValue.FF_Fail;
	}
	// Allows us to return to the previous flow once the net request completes
	public void DailyChestAnnounceFlowComplete()
	{
		// Clears the punch card selection and reopens forced flows once the request finishes.
		mPunchCardIndex = -1;
		mCurrentFlow = TangoMeta.FlowProgress.None;
		AllowForcedFlows = true;
	}
	// After the player has completed his/her first two FTUEs, show an announcement about challenges
	protected FFlowDesc.FlowFuncReturnValue CheckChallengesAnnounceFlow()
	{
		return CheckChallengesAnnounceFlow_Internal();
	}
	protected FFlowDesc.FlowFuncReturnValue CheckChallengesAnnounceFlow_Internal( bool force = false )
	{
		if( FConfig.UseSteam )
		{
			FApp.MetaManager.CallCompleteForcedFlowProgress( TangoMeta.FlowProgress.ChallengesAnnounce, null );
			return FFlowDesc.FlowFuncReturnValue.FF_Remove;
		}

		if( !force )
		{
			if( FApp.PlayerMeta == null ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			if( FApp.PlayerMeta.IsFlowProgressComplete( TangoMeta.FlowProgress.ChallengesAnnounce ) ) return FFlowDesc.FlowFuncReturnValue.FF_Remove;

			// Earth challenge: 8th FTUE dbid
			if( !FVisPlayerFeatureHelper.GetFeatureAvailable( TangoMeta.PlayerFeatures.CouncilRescueCampaign ) ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

			// Check if player has player challenge once
			// Note: we need this because of previous version, that didn't have this flag
			TangoMeta.FStatsManager metaManager = FApp.MetaManager.GetStatsManager();
			// Any recorded Challenge game counts as having seen challenges, for accounts that
			// predate the flag.
			if( metaManager.PlayerStatsReadable.GamesPlayed.ContainsKey( "Challenge" ) )
			{
				uint gamesPlayed = ( uint )metaManager.PlayerStatsReadable.GamesPlayed[ "Challenge" ];
				if( gamesPlayed > 0 )
				{
					FApp.MetaManager.CallCompleteForcedFlowProgress( TangoMeta.FlowProgress.ChallengesAnnounce, null );
					return FFlowDesc.FlowFuncReturnValue.FF_Fail;
				}
			}

		}

		// The asset check and quest lookup run even when forced; a forced call still needs DBID 39
		// among the player's quests.
		if( !FAssetBundleManager.IsFinishedDownloading ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

		FQuest quest = null;
		for( int i = 0; i < FApp.PlayerMeta.Quests.Count; i++ )
			if( FApp.PlayerMeta.Quests[ i ].Quest.DBID == 39 )
			{
				quest = FApp.PlayerMeta.Quests[ i ];
				break;
			}

		if( quest == null ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

		mCurrentFlow = TangoMeta.FlowProgress.ChallengesAnnounce;
		AllowForcedFlows = false;
		BeginTeaching( "ChallengesAnnounce" );

		return FFlowDesc.FlowFuncReturnValue.FF_Success;
	}
	// Show tip about quests/challenges
	protected void SetupChallengesAnnounceFlow()
	{
		if( mMode != FPageBlade.Modes.DailyQuests )
			SetupChangeMode( FPageBlade.Modes.DailyQuests, FLoc.GetString( "FlowProgress.ChallengesAnnounce.Teach001.Details" ) );

		AddTeachMethodCall( delegate()
		{
			AddTeachDialogueNonModal( cTeachAvatar, FLoc.GetString( "FTUE.Headmaster" ), FLoc.GetString( "FlowProgress.ChallengesAnnounce.Teach002.Details" ), null, null, InnerDock.BottomLeft );

			FQuestItem questItem = FApp.HUD.PageQuest.GetQuestItem( 39 );
			if( questItem != null )
			{
				AddTeachDelay( 0.4f );
				AddTeachClick( questItem.GoToButton, questItem.GoToButton.Collider );
			}
		}, false );
	}
	// Wrapper
	protected FFlowDesc.FlowFuncReturnValue CheckDeckEditReminder()
	{
		return CheckDeckEditReminder_Internal();
	}
	// Point to decks
	protected FFlowDesc.FlowFuncReturnValue CheckDeckEditReminder_Internal( bool force = false )
	{
		// curDeck is read before the force guard; with force set and no deck, the loop below
		// dereferences it.
		TangoSim.FSimDeck curDeck = ( FApp.PlayerMeta != null && FApp.PlayerMeta.SimDecks != null ) ? FApp.PlayerMeta.SimDecks.GetCurrentDeck() : null;
		if( !force )
		{
			if( FApp.PlayerMeta == null ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			if( !FApp.PlayerMeta.IsFlowProgressComplete( TangoMeta.FlowProgress.DeckEditAnnounce ) ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			if( FApp.PlayerMeta.IsFlowProgressComplete( TangoMeta.FlowProgress.DeckEditReminder ) ) return FFlowDesc.FlowFuncReturnValue.FF_Remove;
			if( FApp.PlayerMeta.NumNewCardsNotViewed < 10 ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			if( FApp.PlayerMeta.SimDecks == null ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			if( curDeck == null ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;
		}

		// Go through all the cards, find if any of them are able to be used by this faction and player level
		bool foundCardsToTeach = false;
		string[] teachCardProps = new string[] { "SummonCard", "SpellCard", "GearCard" };
		foreach( KeyValuePair<string, int> kvp in FApp.PlayerMeta.Cards )
		{
			// Owned copies minus copies in the current deck; e.g. 3 owned with 1 in deck gives 2
			// addable.
			int numWantToAddToCurDeck = kvp.Value - curDeck.GetCardCount( kvp.Key );
			if( numWantToAddToCurDeck <= 0 ) continue;

			TangoSim.FSimProtoCard card = TangoSim.FSimProtoCardManager.GetProtoCard( kvp.Key );
			if( card == null ) continue;

			TangoSim.FSimFaction cardFaction = TangoSim.FSimFactionManager.GetFactionByDBID( card.FactionID );
			// Cards of another non-neutral faction are skipped; a card whose faction lookup fails
			// is kept.
			if( cardFaction != null && cardFaction.DBID != curDeck.FactionID && !cardFaction.Neutral ) continue;
			if( !FApp.PlayerMeta.HasNewInventory( MetaChangeEntity.Card, card.DBID ) ) continue;
			if( card.IsTag( "HousePowerCard" ) ) continue;
			if( curDeck.GetCardCount( kvp.Key ) >= card.DeckLimit ) continue; // full on this card!

			// Add card to teach tutorial
			AddTeachResource( "DeckEditReminder.CardDBID", card.DBID );

			// Add to (hack res) the test the type of card it is
			for( int i = 0; i < teachCardProps.Length; i++ )
			{
				if( card.IsTag( teachCardProps[ i ] ) )
				{
					AddTeachResource( "DeckEditReminder.CardType", teachCardProps[ i ] );
					foundCardsToTeach = true;
					break;
				}
			}

			// The loop stops at the first card that passes the filters, even when that card has
			// none of the three type tags, in which case foundCardsToTeach stays false.
			break; // only do one at a time
		}

		if( !foundCardsToTeach ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

		// Progress completes before teaching begins, so the reminder runs once.
		FApp.MetaManager.CallCompleteForcedFlowProgress( TangoMeta.FlowProgress.DeckEditReminder, null );

		BeginTeaching( "DeckEditReminder" );

		return FFlowDesc.FlowFuncReturnValue.FF_Success;
	}
	// Shows a tip about being rewarded with a card
	protected FFlowDesc.FlowFuncReturnValue CheckRewardCardFlow()
	{
		return CheckRewardCardFlow_Internal();
	}
	protected FFlowDesc.FlowFuncReturnValue CheckRewardCardFlow_Internal( bool force = false )
	{
		if( !force )
		{
			if( FApp.PlayerMeta == null ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			if( TangoMeta.FMeta.MetaCardManager == null ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			if( FApp.MetaManager == null ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			if( FApp.PlayerMeta.IsFlowProgressComplete( TangoMeta.FlowProgress.RewardCardFlow ) ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;
		}

		TangoMeta.FStatsManager statsManager = FApp.MetaManager.GetStatsManager();
		TangoMeta.FMetaRequirementData metaReqData = new TangoMeta.FMetaRequirementData() { PlayerMeta = FApp.PlayerMeta, PlayerStats = ( statsManager == null ? null : statsManager.PlayerStatsReadable ) };
		// A quick count check avoids scanning all reward cards when none is ready; the scan then
		// picks the first ready card in dictionary order.
		if( FApp.PlayerMeta.GetNumRewardCardsReady( metaReqData, -1 ) <= 0 ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

		FProtoRewardCard protoRewardCard = null;
		foreach( KeyValuePair<int, FProtoRewardCard> kvp in TangoMeta.FMeta.MetaCardManager.RewardCards )
		{
			if( kvp.Value != null )
			{
				FProtoRewardCardLevel cardLevel = FApp.PlayerMeta.GetCardRewardAvailable( kvp.Value );
				if( cardLevel != null && cardLevel.IsReadyToCollect( metaReqData ) )
				{
					protoRewardCard = kvp.Value;
					break;
				}
			}
		}

		if( protoRewardCard == null ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

		AddTeachResource( "RewardCardFlow.RewardCard", protoRewardCard );

        // Filters are reset so the reward card shown by the teaching is not hidden by a previous
        // filter.
        FApp.HUD.PageCardFilterMenu.ResetFilters();

		FApp.MetaManager.CallCompleteForcedFlowProgress( TangoMeta.FlowProgress.RewardCardFlow, null );

		BeginTeaching( "RewardCardFlow" );

		return FFlowDesc.FlowFuncReturnValue.FF_Success;
	}
	// Check to see if we replaced an FSimCard in your deck
	// Ok, this is basically a hack to keep from having to create a brand new decks flow and potentially
	// breaking something else. So what we're looking for is some resource value that is set in the
	// card picker. if that value is 0, we're going to check your deck based off the CardReplaceStartedFromMode below.
	// This flow is excecuted every time we hit a back button. If the resource value exists, we play the card replace
	// flow.
	public FFlowDesc.FlowFuncReturnValue CheckCardReplaceFlow()
	{
		// Must run before the internal check: it is what sets the CardReplaceFlow.CardDBID
		// resource tested there.
		CheckForCardToReplace();
		// The mode is recorded on every call, not only when the flow starts.
		CardReplaceStartedFromMode = LastEnteredMode;
		return CheckCardReplaceFlow_Internal();
	}
	protected FFlowDesc.FlowFuncReturnValue CheckCardReplaceFlow_Internal( bool force = false )
	{
		if( !force )
		{
			if( FApp.PlayerMeta == null ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

			if( !HasTeachResource( "CardReplaceFlow.CardDBID" ) ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;
		}

		FApp.MetaManager.CallCompleteForcedFlowProgress( TangoMeta.FlowProgress.CardReplaceFlow, null );

		AllowForcedFlows = false;
		BeginTeaching( "CardReplaceFlow" );

		return FFlowDesc.FlowFuncReturnValue.FF_Success;
	}
	// Shows when the player gets to challenge level #3
	protected FFlowDesc.FlowFuncReturnValue CheckDuelAnnounceFlow()
	{
		return CheckDuelAnnounceFlow_Internal();
	}
	protected FFlowDesc.FlowFuncReturnValue CheckDuelAnnounceFlow_Internal( bool force = false )
	{
		if( FConfig.UseSteam )
		{
			FApp.MetaManager.CallCompleteForcedFlowProgress( TangoMeta.FlowProgress.PVPAnnounce, null );
			return FFlowDesc.FlowFuncReturnValue.FF_Remove;
		}

		// Has the member complete quest
		bool hasCompletedDuelQuest = false;
		TangoMeta.FProtoQuest quest = TangoMeta.FMeta.QuestManager.GetQuestByDBID( 70 );
		TangoMeta.IPlayerStats statsReadable = FApp.MetaManager.GetStatsManager().PlayerStatsReadable;
		ulong cntQuestsCompleted = 0;
		// Counts completions from stats as well as the live quest list, since a completed quest
		// may no longer be in Quests.
		if( statsReadable.QuestsCompleted.TryGetValue( quest.Name, out cntQuestsCompleted ) ) hasCompletedDuelQuest = cntQuestsCompleted != 0;

		FQuest duelQuest = null;
		for( int i = 0; FApp.PlayerMeta != null && i < FApp.PlayerMeta.Quests.Count; i++ )
			if( FApp.PlayerMeta.Quests[ i ].Quest.DBID == 70 )
			{
				duelQuest = FApp.PlayerMeta.Quests[ i ];
				break;
			}

		if( !force )
		{
			if( FApp.PlayerMeta == null ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			if( FApp.PlayerMeta.IsFlowProgressComplete( TangoMeta.FlowProgress.PVPAnnounce ) ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

			if( !FVisPlayerFeatureHelper.GetFeatureAvailable( TangoMeta.PlayerFeatures.PVP ) ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

			// Check if player has played duel once
			// Note: we need this because of previous version, that didn't have this flag
			TangoMeta.FStatsManager metaManager = FApp.MetaManager.GetStatsManager();
			// Any PVP win counts as having duelled, for accounts that predate the flag.
			if( metaManager.PlayerStatsReadable.GamesWon.ContainsKey( "PVP" ) )
			{
				uint gamesWon = ( uint )metaManager.PlayerStatsReadable.GamesWon[ "PVP" ];
				if( gamesWon > 0 )
				{
					FApp.MetaManager.CallCompleteForcedFlowProgress( TangoMeta.FlowProgress.PVPAnnounce, null );
					return FFlowDesc.FlowFuncReturnValue.FF_Remove;
				}
			}

			if( ( duelQuest != null && duelQuest.Complete ) || hasCompletedDuelQuest )
			{
				FApp.MetaManager.CallCompleteForcedFlowProgress( TangoMeta.FlowProgress.PVPAnnounce, null );
				return FFlowDesc.FlowFuncReturnValue.FF_Remove;
			}

			// Find out which level was finished
			int levelFinished = 0;
			// levelRequired is 0, so this passes for any non-negative return.
			int levelRequired = 0;
			int ret = FApp.GetLastLevelFinished( "CouncilCampaign", out levelFinished );
			if( ret < levelRequired ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;
		}

		if( !FAssetBundleManager.IsFinishedDownloading ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

		// Even when forced, the flow needs the DBID 70 quest to be present among the player's
		// quests.
		if( duelQuest == null ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

		mCurrentFlow = TangoMeta.FlowProgress.PVPAnnounce;
		AllowForcedFlows = false;
		BeginTeaching( "DuelAnnounce" );

		return FFlowDesc.FlowFuncReturnValue.FF_Success;
	}

	#endregion
}
