/*
 * Base page with a row of tab buttons that switch between named modes, each mode drawing its own
 * content through overridable layout hooks. Subclasses register mode names, allocate tab buttons
 * into mButtonTabs and call FinishAddTabs to build the tab bar. When added to the stage, the page
 * lays out once, picks a mode (a pending one, else the default), refreshes the tab selection state
 * and slides mWholeNode in. A switch of mode refocuses the matching tab, calls OnSetMode and
 * refreshes the new-item badges. The page also owns at most one wait dialog and sends an analytics
 * fact whenever that dialog is shown, cleared or ended with a message.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TangoSim;
using TangoMeta;

/// <summary>
/// FPageTabbed: Base class.  Represents page with top buttons for switching between multiple different modes
/// </summary>
public class FPageTabbed : FPageShell
{
    /// <summary>
    /// The nodes are built before AddTabs is called so overrides can stack tab buttons into
    /// mButtonTabStack; the override runs before the derived class's own constructor body.
    /// </summary>
    public FPageTabbed(string name, bool fullScreen = false) : base(name) {

        Modal = true;
        SetDefaultTransitionInFade();

        // Create dialog root node
        mWholeNode = new FNode(Name + ".WholeNode");
        mWholeNode.SetParent(mDialog);

        // mContents are the area that contains all other visual content for the page.
        mContents = new FNode(Name + ".Contents");
        mContents.SetParent(mWholeNode);

        // Create root node for the buttons.
        mButtonTabNode = new FNode(Name + ".ButtonTabNode");
        mButtonTabNodeBackground = new FSlicedSprite(Name + ".ButtonTabNodeBackground", "FrameRoundedCorners.png");
        mButtonTabNodeBackground.SetParent(mButtonTabNode);
        mButtonTabNodeBackground.ExpandToFill(mButtonTabNode);

        // Create stack manager for buttons.
        mButtonTabStack = new FNodeStack(Name + ".ButtonTabStack", FNodeStack.Modes.Horizontal, 32f);
        mButtonTabStack.SetParent(mButtonTabNode);
        mButtonTabStack.ExpandToFill(mButtonTabNode);

        mWaitDialogOpenedTime = DateTime.MinValue;

        mFullScreen = fullScreen;
        AddTabs();

        // A layout of content is redone whenever player meta arrives, since content may depend on
        // it.
        FApp.MetaManager.PlayerMetaStateReceivedEvent += OnPlayerMetaStateReceived;
    }

    protected virtual void AddTabs() { }

    public FUIPage.TransitionStyles TransitionInStyle
    {
        get
        {
            return mTransitionInStyle;
        }
        set
        {
            mTransitionInStyle = value;
        }
    }

    public FUIPage.TransitionStyles TransitionOutStyle
    {
        get
        {
            return mTransitionOutStyle;
        }
        set
        {
            mTransitionOutStyle = value;
        }
    }

    public int Mode
    {
        get
        {
            return mMode;
        }
    }

    /// <summary>
    /// Allocate Tab button
    /// </summary>
    public FPageTabbedTab AllocateTabButton(string stringID, int index, Action<FUIButton, FTouch> onTap)
    {
        // The tab's name is this page's name plus the string ID; index becomes the tab's Data,
        // which SetMode matches against the current mode.
        return new FPageTabbedTab(Name + "." + stringID, stringID, index, onTap);
    }

    public void SetTabMode(TabMode mode)
    {
        mTabMode = mode;
    }
    
    /// <summary>
    /// Called when this page has been added to the stage.
    /// </summary>
    public override void HandleAddedToStage()
    {
        // The full page layout runs only on the first add; later adds reuse it.
        base.HandleAddedToStage();

        if (!mInitialLayout)
        {
            mInitialLayout = true;
            LayoutPage();
        }

        // A mode queued with SetMode(name, false, ...) wins and is cleared; failing that, the
        // default mode is applied only if no mode was ever set, so a page re-added keeps its last
        // tab.
        if (mNextAddedToStageMode >= 0)
        {
            SetMode(mNextAddedToStageMode, false);
            mNextAddedToStageMode = -1;
            LayoutContent();
        }
        else if(mMode < 0)
        {
            SetMode(mDefaultMode, false);
            LayoutContent();
        }

        LayoutTabs();

        if (mDialog != null)
        {
            TransitionIn(mDialog);
        }

        // Full-screen pages hide the HUD resources; others show them.
        if (mFullScreen)
        {
            FApp.HUD.PageBlade.TurnOffResources();
        }
        else
        {
            FApp.HUD.PageBlade.TurnOnResources();
        }
    }

    /// <summary>
    /// Position components of the page relative to the size of the screen.
    /// </summary>
    public override void LayoutPage()
    {
        base.LayoutPage();
        // Clearing mSetNodePositions makes the next TransitionIn capture the freshly laid-out
        // positions as its resting positions.
        ClearPositionRecursive();
        mSetNodePositions = false;

        // Width is the screen minus the blade's spindle width, and minus the notch width on iPhone
        // X; the node docks to the right edge.
        mWholeNodeSize = new Vector2(Futile.Screen.Width - FApp.HUD.PageBlade.SpindleSize.x, Futile.Screen.Height);
        if (FApp.OnIPhoneX())
        {
            mWholeNodeSize.x -= FApp.cIPhoneXNotchSize.x;
        }

        // When the notch is on the right, the node is pushed left by the notch width so it sits
        // clear of it.
        if (FApp.OnIPhoneX() && !FApp.GetIPhoneXNotchOnLeft())
        {
            mWholeNode.DockInside(mDialog, InnerDock.Right, mWholeNodeSize, -FApp.cIPhoneXNotchSize.x, 0f);
        }
        else
        {
            mWholeNode.DockInside(mDialog, InnerDock.Right, mWholeNodeSize);
        }

        float contentsYOffset = 0f;

        SetContentSize();
        mContents.DockInside(mWholeNode, InnerDock.Bottom, mContentsSize, 0, contentsYOffset);

        LayoutTabs();
        LayoutContent();

        MarkDirtyRecursive();
    }

    protected void SetContentSize()
    {
        float contentsXOffset = 0f;

        float tabBarAvailableAreaHeight = 0f;
        if (!mFullScreen)
        {
            // Non-full-screen pages reserve a strip for the tab bar; at screen height 1080 this is
            // 140, giving content height 1080 − 140 = 940.
            tabBarAvailableAreaHeight = Futile.Screen.Height * 0.12962963f;
        }

        float contentsYOffset = 0f;

        mContentsSize = new Vector2(Mathf.Floor(mWholeNodeSize.x - contentsXOffset*2f), Mathf.Floor(mWholeNodeSize.y - tabBarAvailableAreaHeight - contentsYOffset));
    }

    protected virtual void LayoutContent() { }

    protected int GetTabIndex()
    {
        return mMode;
    }

    protected virtual void FinishAddTabs(FNode contentsNode = null, float tabSizeX = 256, float tabSizeY = 96)
    {
        Vector2 tabSize = new Vector2(tabSizeX, tabSizeY);
        float margin = mButtonTabStack.BetweenItemDefaultMargin;
        // Width covers every tab plus a margin before, between and after them: three 256-wide tabs
        // with margin 32 give 768 + 4 × 32 = 896.
        Vector2 tabNodeSize = new Vector2(((mButtonTabs.Count * tabSize.x) + ((mButtonTabs.Count + 1) * margin)), cTabNodeHeight);

        // Combined tabs drop the background frame and overlap by one unit with no outer margins,
        // so the same three tabs give 768.
        if (mTabMode == TabMode.Combined)
        {
            mButtonTabNodeBackground.Unparent();
            mButtonTabStack.BetweenItemDefaultMargin = -1f;
            tabNodeSize = new Vector2(mButtonTabs.Count * tabSize.x, cTabNodeHeight);
        }

        // Make the tabs stick out past the top of the foreground frame
        if (mTabMode == 0)
        {
            tabSize.y = tabSize.y + 16f;
        }

        // With no tabs or with tabs hidden, the tab node is detached entirely.
        if (mButtonTabs.Count <= 0 || mShowTabs == false)
        {
            mButtonTabNode.Unparent();
        }
        else
        {
            mButtonTabNode.SetParent(mContents);

            // Combined tabs sit above the given content node; otherwise the bar docks 16 up from
            // the bottom of mContents.
            if (contentsNode != null && mTabMode == TabMode.Combined)
            {
                mButtonTabNode.DockOutside(contentsNode, OuterDock.Top, tabNodeSize, 32f, 18f);
            }
            else
            {
                mButtonTabNode.DockInside(mContents, InnerDock.Bottom, tabNodeSize, 0f, 16f);
            }

            // Each tab gets the tab mode before Layout, since Layout branches on it.
            for (int d = 0; d < mButtonTabs.Count; d++)
            {
                mButtonTabStack.StackChild(mButtonTabs[d], tabSize);
                mButtonTabs[d].SetTabMode(mTabMode);
                mButtonTabs[d].Layout(tabSize);
            }
        }
    }

    /// <summary>
    /// Toggles the tab bar by reparenting it, and keeps the flag that FinishAddTabs reads.
    /// </summary>
    public void ShowTabs(bool v)
    {
        mShowTabs = v;

        if (mShowTabs)
        {
            mButtonTabNode.SetParent(mContents);
        }
        else
        {
            mButtonTabNode.Unparent();
        }
    }

    protected virtual bool TabHasNewThing(int modeID)
    {
        return false;
    }

    protected virtual int GetTabNewThingCount(int modeID)
    {
        return 0;
    }

    /// <summary>
    /// Internal: Layout tab components based on pagesize.
    /// </summary>
    protected void LayoutTabs()
    {
        // Selection uses the list position, so the tab at position mMode is drawn selected.
        if (mButtonTabs.Count <= 0)
        {
            return;
        }

        for (int i = 0; i < mButtonTabs.Count; i++)
        {
            mButtonTabs[i].SetTabMode(mTabMode);

            if (i == mMode)
            {
                mButtonTabs[i].Select(true);
            }
            else
            {
                mButtonTabs[i].Select(false);
            }
        }

        UpdateTabNewCounts();
    }

    /// <summary>
    /// Update all sub-tabs with a new count
    /// </summary>
    protected void UpdateTabNewCounts()
    {
        // The base count is 0 for every mode, which hides every badge unless a subclass overrides
        // GetTabNewThingCount.
        for (int i = 0; i < mButtonTabs.Count; i++)
        {
            int count = GetTabNewThingCount(i);
            mButtonTabs[i].SetNewCount(count);
        }
    }

    /// <summary>
    /// Add mode by string name
    /// </summary>
    public int AddMode(string modeName)
    {
        // Duplicate names are refused with -1; otherwise the returned ID is the name's position in
        // mModes.
        if (mModes.Contains(modeName))
        {
            return -1;
        }
        else
        {
            int index = mModes.Count;
            mModes.Add(modeName);
            return index;
        }
    }

    public string GetModeName(int modeID)
    {
        // Out-of-range IDs, including -1, give an empty string instead of throwing.
        if (modeID < 0 || modeID >= mModes.Count)
        {
            return string.Empty;
        }
        else
        {
            return mModes[modeID];
        }
    }

    public virtual int GetModeID(string modeName)
    {
        // Linear search returning the first match, or -1 for an unknown name.
        for (int i = 0; i < mModes.Count; i++)
        {
            if (mModes[i] == modeName)
            {
                return i;
            }
        }
        return -1;
    }

    public bool SetMode(string modeName, bool force)
    {
        // Name-based switching done right away.
        return SetMode(modeName, true, force);
    }

    /// <summary>
    /// Switch to different mode by name, either immediately or the next time the page is added to the stage.
    /// </summary>
    public bool SetMode(string modeName, bool immediate, bool force)
    {
        int index = GetModeID(modeName);

        if (index < 0)
        {
            return false;
        }

        // Already being in that mode returns true without switching, whatever force is.
        if (mMode == index)
        {
            return true;
        }

        // A non-immediate switch is queued and applied by the next HandleAddedToStage.
        if (immediate)
        {
            SetMode(index, force);
        }
        else
        {
            mNextAddedToStageMode = index;
        }
        
        return true;
    }

    public void SetMode(int newMode, bool force = false)
    {
        // Without force, reselecting the current mode does nothing; force reruns focus, OnSetMode
        // and badge refresh.
        if (!force && newMode == mMode)
        {
            return;
        }

        int oldMode = mMode;
        mMode = newMode;

        // Focus is decided by each tab's Data (its allocated index), not by its place in the list.
        for (int i = 0; i < mButtonTabs.Count; i++)
        {
            if (mButtonTabs[i].Data == mMode)
            {
                mButtonTabs[i].HandleGainFocus();
            }
            else
            {
                mButtonTabs[i].HandleLoseFocus();
            }
        }

        // OnSetMode receives the previous mode, which is -1 on the very first switch.
        OnSetMode(oldMode, mMode);

        UpdateTabNewCounts();
    }

    protected virtual void OnSetMode(int oldMode, int currentMode)
    {
        // The default reaction relays out tabs and content for the new mode.
        LayoutTabs();
        LayoutContent();
    }

    protected void ClearWaitDialog()
    {
        if (mWaitDialog != null)
        {
            DateTime utcNow = FApp.UtcNow;
            TimeSpan timeSpan = (utcNow - mWaitDialogOpenedTime);
            // Elapsed seconds are clamped at zero so a clock that moved backwards cannot report a
            // negative wait.
            double elapsedTime = Math.Max(0.0, timeSpan.TotalSeconds);

            AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientWaitDialog(FApp.MetaManager, "ClearWaitDialog", FWaitDialogAction.ClearWaitDialog, utcNow, mWaitDialogOpenedTime, elapsedTime, mWaitDialog.GetTitleText(), mWaitDialog.GetBodyText());

            // Closing and dropping the reference lets the next ShowWaitDialog open a fresh dialog.
            mWaitDialog.Close();
            mWaitDialog = null;
        }
    }

    protected void EndWaitWithMessage(string message)
    {
        if (mWaitDialog != null)
        {
            DateTime utcNow = FApp.UtcNow;
            TimeSpan timeSpan = (utcNow - mWaitDialogOpenedTime);
            double elapsedTime = Math.Max(0.0, timeSpan.TotalSeconds);

            AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientWaitDialog(FApp.MetaManager, "EndWaitWithMessage", FWaitDialogAction.EndWaitWithMessage, utcNow, mWaitDialogOpenedTime, elapsedTime, mWaitDialog.GetTitleText(), message);

            // The dialog stays open as an OK message box with the spinner removed; the reference
            // is dropped so the player dismisses it.
            mWaitDialog.SetButton0Visible(true);
            mWaitDialog.SetButton0Text(FLoc.GetString("OkButton"));
            mWaitDialog.AndroidBackButton = FPageOkDialog.AndroidBackButtonType.Button0;
            mWaitDialog.SetBodyText(message);
            mWaitDialog.TurnOffSpinner();
            mWaitDialog = null;
        }
    }

    protected void ShowWaitDialog(string title, string body = "", Action cancelPress = null)
    {
        // Only one wait dialog at a time; a call while one is open does nothing, including no
        // analytics.
        if (mWaitDialog == null)
        {
            DateTime utcNow = FApp.UtcNow;
            mWaitDialogOpenedTime = utcNow;
            // The open time was just set to the same value, so the elapsed time reported here is
            // zero.
            TimeSpan timeSpan = (utcNow - mWaitDialogOpenedTime);
            double elapsedTime = Math.Max(0.0, timeSpan.TotalSeconds);

            AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientWaitDialog(FApp.MetaManager, "ShowWaitDialog", FWaitDialogAction.ShowWaitDialog, utcNow, mWaitDialogOpenedTime, elapsedTime, title, body);

            // cancelPress fills two callback slots, and whether it is non-null is passed as the
            // final argument.
            mWaitDialog = FApp.HUD.OpenWaitDialog(title, body, cancelPress, null, cancelPress, FUIPage.TransitionStyles.Fade, cancelPress != null);
        }
    }

    /// <summary>
    /// Handle being notified that the player meta has been received, thus UI is available.
    /// </summary>
    protected virtual void OnPlayerMetaStateReceived() {
        // Marking dirty makes the new content layout take effect.
        LayoutContent();
        MarkDirtyRecursive();
    }

    protected override void TransitionIn(FNode dialog)
    {
        // Pending size constraints are resolved first so the positions read below are current.
        if (mWholeNode.Dirty)
        {
            mWholeNode.ResizeConstraintsInGraph();
        }

        // Failsafe, if the dialog ends up being exited so fast the node isn't properly positioned.
        if (!mSetNodePositions)
        {
            // The first transition after a layout records the resting positions that every later
            // slide returns to.
            mContentsPosition = mContents.Position;
            mWholeNodePosition = mWholeNode.Position;
            mSetNodePositions = true;
        }

        mContents.Position = mContentsPosition;

        TransitionInInProgress = true;
        Vector2 startPosition = mWholeNodePosition;
        // The start is off-screen: one screen height plus one above or below, or to the left by
        // the node's width plus one. A node at x 100 and 1500 wide starts at x −1401.
        switch (mTransitionInStyle)
        {
            case FUIPage.TransitionStyles.Top:
                startPosition = new Vector2(mWholeNodePosition.x, mWholeNodePosition.y + Futile.Screen.Height + 1);
                break;
            case FUIPage.TransitionStyles.Bottom:
                startPosition = new Vector2(mWholeNodePosition.x, mWholeNodePosition.y - Futile.Screen.Height - 1);
                break;
            default:
                startPosition = new Vector2(mWholeNodePosition.x - mWholeNode.Extents.width - 1f, mWholeNodePosition.y);
                break;
        }

        mWholeNode.Position = startPosition;

        float transitionInTime = 0.2f;
        // The slide waits 0.2 s and then takes 0.2 s, easing back to the cached resting position.
        GoTween dialogInOut = Go.to(mWholeNode, transitionInTime, new GoTweenConfig().setDelay(transitionInTime).vector2Prop("Position", mWholeNodePosition, false).setEaseType(GoEaseType.BackIn));

        OnCompleteTransitionIn(dialogInOut);

        FApp.SoundManager.PlaySoundSet("UI.PanelSlide");

        if (mBackgroundSprite != null)
        {
            mBackgroundSprite.Visible = false;
            // mBackgroundSprite is shown again after the delay, when the slide starts.
            FGameUtil.DelayExecute(transitionInTime, () => {
                mBackgroundSprite.Visible = true;
            });
        }
    }

    protected override void OnCompleteTransitionIn(AbstractGoTween tween)
    {
        base.OnCompleteTransitionIn(tween);
    }

    protected override void TransitionOut(FNode dialog)
    {
        // Constraints are resolved before reading the node's width for the exit position.
        if (mWholeNode.Dirty)
        {
            mWholeNode.ResizeConstraintsInGraph();
        }

        // The background is shown immediately for the exit, unlike the delayed show on entry.
        if (mBackgroundSprite != null)
        {
            mBackgroundSprite.Visible = true;
        }

        TransitionOutInProgress = true;

        float transitionOutTime = 0.2f;

        Vector2 startPosition = mWholeNodePosition;
        switch (mTransitionOutStyle)
        {
            case FUIPage.TransitionStyles.Top:
                startPosition = new Vector2(mWholeNodePosition.x, mWholeNodePosition.y + Futile.Screen.Height + 1);
                break;
            case FUIPage.TransitionStyles.Bottom:
                startPosition = new Vector2(mWholeNodePosition.x, mWholeNodePosition.y - Futile.Screen.Height - 1);
                break;
            default:
                startPosition = new Vector2(mWholeNodePosition.x - mWholeNode.Extents.width - 1f, mWholeNodePosition.y);
                break;
        }

        // The exit slides linearly to the off-screen point chosen above and then calls
        // OnCompleteTransitionOut.
        Go.to(mWholeNode, transitionOutTime, new GoTweenConfig().vector2Prop("Position", startPosition, false).setEaseType(GoEaseType.Linear).onComplete(OnCompleteTransitionOut));
    }


    // Constants
    protected const float cPageTransitionTotalTime = 0.4f;

    public static float cGridScale = 0.787f;

    public static float cDefaultContentsHeight = 940; // Default height of mContent's child components.
    protected static float cTabNodeHeight = 128; // The height of mButtonTabNode

    // Root node
    protected bool mInitialLayout = false;
    protected FNode mWholeNode; // Is parentd directly to mDialog by this class.
    protected FNode mContents; // Is the larger node containing any content, including tabs.

    protected Vector2 mWholeNodeSize = Vector2.zero; // Cached value
    protected Vector2 mWholeNodePosition = Vector2.zero; // Cached value
    protected Vector2 mContentsPosition = Vector2.zero; // Cached value
    protected Vector2 mContentsSize = Vector2.zero; // Cached value

    // Modes
    protected int mMode = -1; // Current tab mode
    protected int mDefaultMode = 0; // The default mode when adding to stage.
    protected int mNextAddedToStageMode = -1; // if set once, will change to this mode when added to stage, then be reset.
    protected List<string> mModes = new List<string>();// Ordered list of modes

    // Tabs
    protected FNode mButtonTabNode; // Root node for mButtonTabStack
    protected FSlicedSprite mButtonTabNodeBackground; // Background to use
    protected FNodeStack mButtonTabStack; // Primary tab manager
    protected List<FPageTabbedTab> mButtonTabs = new List<FPageTabbedTab>(); // Primary tab list
    protected bool mShowTabs = true; // default

    protected FPageOkDialog mWaitDialog;
    protected DateTime mWaitDialogOpenedTime = DateTime.MinValue;

    protected bool mSetNodePositions = false;
    protected bool mFullScreen = false;

    protected FUIPage.TransitionStyles mTransitionInStyle = FUIPage.TransitionStyles.Left;
    protected FUIPage.TransitionStyles mTransitionOutStyle = FUIPage.TransitionStyles.Left;

    protected TabMode mTabMode;
}
