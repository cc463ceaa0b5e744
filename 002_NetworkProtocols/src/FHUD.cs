/*
 * Keeps the game's UI as an ordered stack of pages on a Futile "UI" stage and routes each frame's
 * input through that stack. Start builds the reusable pages once and hooks up touch priority,
 * screen resize and the app keyboard. Callers then push, insert, pop or remove pages, and each of
 * those calls re-syncs darkening and page depths from the stack order. Every Update collects input
 * handlers from the top page down, stopping at the first modal page, and offers input to each in
 * turn until one consumes it. It also forwards Escape to the top page and shows or hides the
 * connection alert, while helper methods build and push dialogs, pickers, effects and small
 * widgets.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Game.UIMetaLobby;
using UnityEngine;

public class FHUD : MonoBehaviour
{
    /// <summary>
    /// Each page property stays null until Start runs CreateUIPages. Constructing a page does not
    /// show it; a page appears only once it is pushed onto the stack.
    /// </summary>
    public FPageBlade PageBlade { get; set; }
    public FPagePause PagePause { get; set; }
    public FPagePauseMini PagePauseMini { get; set; }
    public FPageBackground PageBackground { get; set; }

    public FPageGenericError PageGenericError { get; set; }
    public FPageWelcomeWeek PageWelcomeWeek { get; set; }
    public FPageVSIntro PageVSIntro { get; set; }
    public FPageDeckBuilder PageDeckBuilder { get; set; }
    public FPageSocial PageSocial { get; set; }

    public FPageGuildApplicationDetails PageGuildApplicationDetails { get; set; }
    public FPageGuildCreate PageGuildCreate { get; set; }
    public FPageGuildSearch PageGuildSearch { get; set; }
    public FPageAddFriends PageAddFriend { get; set; }
    public FPageGuildSettings PageGuildSettings { get; set; }
    public FPageGuildLeaderboard PageGuildLeaderboard { get; set; }
    public FPageFriendRequestCreate PageFriendRequestCreate { get; set; }

    public FPageSolo PageSolo { get; set; }
    public FPageMultiplayer PageMultiplayer { get; set; }
    public FPageStore PageStore { get; set; }
    public FPageQuest PageQuest { get; set; }
    public FPageWelcome PageWelcome { get; set; }

    public FPageRewards PageRewards { get; set; }
    public FPageCardChooser PageCardChooser { get; set; }
    public FPageQuickRewards PageQuickRewards { get; set; }

    /// <summary>
    /// Built only by CreateDebugPages, and only when a "Debug" stage exists. Every use below checks
    /// it for null.
    /// </summary>
    public FPageDebug PageDebug { get; set; }
    public FPageOptions PageOptions { get; set; }
    public FPagePregameOptions PagePregameOptions { get; set; }
    public FPageOptionsDebug PageOptionsDebug { get; set; }
    public FPageOptionsGraphics PageOptionsGraphics { get; set; }
    public FPageOptionsReset PageOptionsReset { get; set; }

    public FPageNews PageNews { get; set; }
    public FPageSeasonRollOver PageSeasonRollOver { get; set; }
    public FPageSocialReward PageSocialReward { get; set; }
    /// <summary>
    /// These two are public fields rather than properties, but CreateUIPages fills them at the same
    /// time as the other pages.
    /// </summary>
    public FPageFriendlyGameHosting PageFriendlyGameHosting;
    public FPageFriendlyGameInvite PageFriendlyGameInvite;

    public FPageGemPass PageGemPass { get; set; }

    public FPageIronSource PageIronSource { get; set; }
    public FPageIronSourceVideoBackground PageIronSourceVideoBackground { get; set; }

    public FPageAbout PageAbout { get; set; }
    public FPageKnowledgeBase PageKnowledgeBase { get; set; }
    public FPageKnowledgeBaseArticle PageKnowledgeBaseArticle { get; set; }
    public FPageCredits PageCredits { get; set; }
    public FPageLoad PageLoad { get; set; }
    public FPageKeyboard PageKeyboard { get; set; }
    public FPageBugReport PageBugReport { get; set; }

    public FPageSupport PageSupport { get; set; }
    public FPageCreateDeck PageCreateDeck { get; set; }
    public FPageEmail PageEmail { get; set; }
    public FPageRegister PageRegister { get; set; }
    public FPageRegisterPicker PageRegisterPicker { get; set; }
    public FPageNick PageNick { get; set; }
    public FPageGameCode PageGameCode { get; set; }
    public FPageSurvey PageSurvey { get; set; }
    public FPageRating PageRating { get; set; }
    public FPageCollection PageCollection { get; set; }

    /// <summary>
    /// Nothing in this class assigns it. IsTextEntryOn is the only reader here, and it checks for
    /// null first.
    /// </summary>
    public FPageCollectionSelector PageCollectionSelector { get; set; }
    public FPageDeckEditorPicker PageDeckEditorPicker { get; set; }
    public FPageInventoryFilterMenu PageDeckBuilderInventoryFilterMenu { get; set; }
    public FPageCardFilterMenu PageCardFilterMenu { get; set; }
    public FPageInventorySortMenu PageDeckBuilderInventorySortMenu { get; set; }
    public FPageCurrentDeckMenu PageDeckBuilderCurrentDeckMenu { get; set; }
    public FPageGameModePicker PageGameModePicker { get; set; }
    /// <summary>
    /// Created lazily by StartCraftingPicker and reused afterwards. CreateUIPages builds it up
    /// front only when FConfig.NewCrafting is off.
    /// </summary>
    public FPageCraftingPicker PageCraftingPicker { get; set; }
    /// <summary>
    /// Created lazily by StartPageCrafting and reused afterwards. CreateUIPages builds it up front
    /// only when FConfig.NewCrafting is on.
    /// </summary>
    public FPageCrafting PageCrafting { get; set; }

    public FPageBlocker PageBlocker { get; set; }
    public FPageHousePowerPicker PageHousePowerPicker { get; set; }
    public FPageConnectionAlert PageConnectionAlert { get; set; }
    public FPageBackupInput PageBackupInput { get; set; }
    /// <summary>
    /// Built on the first StartVanityPicker call. Later calls keep and reuse the same instance.
    /// </summary>
    public FPageVanityCardPicker PageVanityPicker { get; set; }
    public FPagePlayerBans PagePlayerBans { get; set; }
    public FPageReportUser PageReportUser { get; set; }
    public FPageReportReason PageReportReason { get; set; }

    /// <summary>
    /// Every stacked page is parented here: by PushPage, or by PushPageUnder just before its
    /// neighbour. That keeps the draw order in line with mPageStack. The debug page lives on
    /// mDebugStage instead.
    /// </summary>
    protected FStage mUIStage;
    protected FStage mDebugStage;

    /// <summary>
    /// Set false in Awake and true as the last step of Start.
    /// </summary>
    protected bool mInitialized;
    /// <summary>
    /// Holds the single rain effect that MakeItRain creates. It is cleared only by StopRain.
    /// </summary>
    protected FNode mRainFX;
    protected bool mIsLoading;

    /// <summary>
    /// Index 0 is the bottom page and the last element is the top. Non-blocking pages are stored
    /// here as well; TopPage and SyncPageDepths skip them.
    /// </summary>
    protected List<FUIPage> mPageStack = new List<FUIPage>();
    /// <summary>
    /// Scans down from the top and returns the first page whose Blocking flag is set. For example,
    /// with [Blade (blocking), Toast (non-blocking)] it returns Blade. It returns null for an empty
    /// stack or one with no blocking page.
    /// </summary>
    public FUIPage TopPage
    {
        get
        {

            if (this.mPageStack == null) return null;
            if ( this.mPageStack.Count <= 0) return null;
            // Find the topmost blocking page in the stack
            for ( int i = this.mPageStack.Count-1; i >= 0; i-- )
            {
                if ( this.mPageStack[i].Blocking )
                    return this.mPageStack[i];
            }
            return null;

        }
    }
    /// <summary>
    /// Plain membership test. Non-blocking pages count too, and so do pages that are still
    /// transitioning out.
    /// </summary>
    public bool PageOpen(FUIPage page) { return this.mPageStack.Contains(page); }
    /// <summary>
    /// Returns the live list. Changing it directly skips stage parenting, SyncDarken and
    /// SyncPageDepths, so changes are meant to go through the push, pop and remove methods.
    /// </summary>
    public List<FUIPage> PageStack
    {
        get
        {
            return this.mPageStack;
        }
    }

    public bool IsLoading { get { return this.mIsLoading; } }
    public FStage UIStage { get { return this.mUIStage; } }
    public bool Initialized { get { return this.mInitialized; } }

    public bool Landscape
    {
        get
        {
            // Both orientation properties read straight through to Futile.Screen at each access,
            // so they track rotation without any caching here.
            return Futile.Screen.IsLandscape;
        }
    }
    public bool Portrait
    {
        get
        {
            return Futile.Screen.IsPortrait;
        }
    }
    public bool IsCommandDown
    {
        get
        {
            return
                Input.GetKey(KeyCode.LeftCommand) ||
                Input.GetKey(KeyCode.RightCommand);
        }
    }
    public bool IsShiftDown
    {
        get
        {

            return
                Input.GetKey(KeyCode.LeftShift) ||
                Input.GetKey(KeyCode.RightShift);
        }
    }
    public bool IsLeftShiftDown
    {
        get
        {

            return
                Input.GetKey(KeyCode.LeftShift);
        }
    }
    public bool IsRightShiftDown
    {
        get
        {

            return
                Input.GetKey(KeyCode.RightShift);
        }
    }
    public bool IsControlDown
    {
        get
        {

            return
                Input.GetKey(KeyCode.LeftControl) ||
                Input.GetKey(KeyCode.RightControl);
        }
    }
    public bool IsLeftControlDown
    {
        get
        {

            return
                Input.GetKey(KeyCode.LeftControl);
        }
    }
    public bool IsRightControlDown
    {
        get
        {

            return
                Input.GetKey(KeyCode.RightControl);
        }
    }
    public bool IsAltDown
    {
        get
        {

            return
                Input.GetKey(KeyCode.LeftAlt) ||
                Input.GetKey(KeyCode.RightAlt);
        }
    }
    /// <summary>
    /// True when any of Shift, Control or Command is held on either side of the keyboard.
    /// </summary>
    public bool IsMultiSelectModifierDown
    {
        get
        {
            return
                this.IsShiftDown ||
                this.IsControlDown ||
                this.IsCommandDown;
        }
    }

    /// <summary>
    /// Refilled by HandleInput every frame. Reusing the list (with 64 slots preallocated) avoids
    /// building a new one each frame.
    /// </summary>
    protected List<FInputHandlerInterface> mInputHandlerOrderedList = new List<FInputHandlerInterface>(64);

    /// <summary>
    /// These three lists are handed out by reference. Callers add and read entries directly; no
    /// code in this class writes to them.
    /// </summary>
    protected List<string> mShownDialogs = new List<string>();
    public List<string> ShownDialogs { get { return this.mShownDialogs; } }

    protected List<string> mClosedDialogs = new List<string>();
    public List<string> ClosedDialogs { get { return this.mClosedDialogs; } }

    protected List<string> mCompletedCameraMoves = new List<string>();
    public List<string> CompletedCameraMoves { get { return this.mCompletedCameraMoves; } }

    /// <summary>
    /// Working buffers shared by both GetOrderedList overloads and GetPriorityOrderListForPage.
    /// Each pass clears them at its start and end, so no contents carry over from one pass to the
    /// next.
    /// </summary>
    private List<FSingleTouchableInterface> mScratchpadListTouchableInterface = new List<FSingleTouchableInterface>(64);
    private List<FInputHandlerInterface> mScratchpadListInputHandler = new List<FInputHandlerInterface>(64);
    private Queue<FNode> mScratchpadQueue = new Queue<FNode>(32);
    private Stack<FNode> mScratchpadStack = new Stack<FNode>(32);

    void Awake()
    {
        this.mInitialized = false;
        // Gives FUIButton a delegate to ask for the current top blocking page. The delegate runs
        // lazily, so it returns null until pages are pushed.
        FUIButton.TopHudPage = this.GetTopPageAsNode;
    }

    /// <summary>
    /// Wraps TopPage as a method so it can be assigned to the delegate in Awake.
    /// </summary>
    public FNode GetTopPageAsNode()
    {
        return this.TopPage;
    }

    // Use this for initialization
    void Start()
    {
        this.ShowFPS(false);
        // Both stages are fetched before any page is built. CreateDebugPages tests mDebugStage,
        // and PushPage parents pages to mUIStage.
        this.mUIStage = Futile.GetStage("UI");
        this.mDebugStage = Futile.GetStage("Debug");

        this.CreateUIPages();
        this.CreateDebugPages();

        // The method group resolves to the GetOrderedList overload that matches this delegate's
        // signature. That gives the touch manager its priority order for every touch.
        Futile.TouchManager.OnGetPriorityList = this.GetOrderedList;

        // Add signals
        Futile.Screen.AddSignalResize(this.RelayoutStackedPages);

        // Set last, so Initialized reports true only after pages, the debug page, the touch hook
        // and the resize signal are all in place.
        this.mInitialized = true;
    }
    /// <summary>
    /// Runs on every screen resize. It re-lays out each stacked page from bottom to top, then gives
    /// the conversation dialog its own resize call.
    /// </summary>
    public void RelayoutStackedPages()
    {
        for ( int i = 0; i < this.mPageStack.Count; i++ ) {
            this.mPageStack[i].LayoutPage();
        }

        // Find returns the lowest matching page in the stack. If several conversation dialogs are
        // stacked, only that one receives ScreenResized.
        FPageConversationDialog convDialog = PageStack.Find((FUIPage p) => { return p is FPageConversationDialog; }) as FPageConversationDialog;
        if (convDialog != null)
        {            
            convDialog.ScreenResized();
        }

    }
    protected void CreateUIPages() {
        // Starting from an empty stack means no page from an earlier run stays registered.
        this.mPageStack.Clear();
        this.PageBlade = new FPageBlade("PageBlade");

        this.PageLoad = new FPageLoad("PageLoad");
        this.PageRewards = new FPageRewards("Rewards");
        this.PageCardChooser = new FPageCardChooser("CardChooser");
        this.PageQuickRewards = new FPageQuickRewards("QuickRewards");
        this.PageBackground = new FPageBackground("FullscreenBackground");
        this.PageGenericError = new FPageGenericError();
		this.PageWelcomeWeek = new FPageWelcomeWeek("WelcomeWeek");
        this.PageVSIntro = new FPageVSIntro("VSIntro");
        this.PageDeckBuilder = new FPageDeckBuilder("DeckBuilder",true);
        this.PageSocial = new FPageSocial();

        this.PageGuildApplicationDetails = new FPageGuildApplicationDetails();
        this.PageGuildCreate = new FPageGuildCreate();
        this.PageGuildSearch = new FPageGuildSearch();
        this.PageAddFriend = new FPageAddFriends();
        this.PageGuildSettings = new FPageGuildSettings();
        this.PageGuildLeaderboard = new FPageGuildLeaderboard("PageGuildLeaderboard");
        this.PageFriendRequestCreate = new FPageFriendRequestCreate();

        this.PageSolo = new FPageSolo("Solo");
        this.PageMultiplayer = new FPageMultiplayer("Multiplayer");
        this.PageStore = new FPageStore("Store");
        this.PageQuest = new FPageQuest("Quest");
        this.PageWelcome = new FPageWelcome();
        this.PagePause = new FPagePause("Pause");
        this.PagePauseMini = new FPagePauseMini("PauseMini");
        this.PageOptions = new FPageOptions("Options");
        this.PagePregameOptions = new FPagePregameOptions("PregameOptions");
        this.PageOptionsDebug = new FPageOptionsDebug("Debug");
        this.PageOptionsGraphics = new FPageOptionsGraphics("OptionsGraphics");
        this.PageOptionsReset = new FPageOptionsReset("Reset");
        this.PageCredits = new FPageCredits("Credits");
        this.PageAbout = new FPageAbout("PageAbout");
        this.PageKnowledgeBase = new FPageKnowledgeBase("PageKnowledgeBase");
        this.PageKnowledgeBaseArticle = new FPageKnowledgeBaseArticle("PageKnowledgeBaseArticle");
        this.PageBugReport = new FPageBugReport("PageBugReport");
        this.PageSupport = new FPageSupport("PageSupport");
        this.PageCreateDeck = new FPageCreateDeck("PageCreateDeck");
        this.PageEmail = new FPageEmail("PageEmail");
        this.PageRegister = new FPageRegister("PageRegister");
        this.PageRegisterPicker = new FPageRegisterPicker("PageRegisterPicker");
        this.PageNick = new FPageNick("PageNick");
        this.PageGameCode = new FPageGameCode("PageGameCode");
        this.PageCardFilterMenu = new FPageCardFilterMenu("PageCardFilterMenu");
        this.PageDeckBuilderInventoryFilterMenu = new FPageInventoryFilterMenu("PageDeckBuilderInventoryFilterMenu");
        this.PageDeckBuilderInventorySortMenu = new FPageInventorySortMenu("PageDeckBuilderInventorySortMenu");
        this.PageDeckBuilderCurrentDeckMenu = new FPageCurrentDeckMenu("PageDeckBuilderCurrentDeckMenu");
        this.PageNews = new FPageNews();
        this.PageSeasonRollOver = new FPageSeasonRollOver("PageSeasonRollOver");
        this.PageSocialReward = new FPageSocialReward("PageSocialReward");
        this.PageKeyboard = new FPageKeyboard();
        this.PageSurvey = new FPageSurvey("PageSurvey");
        this.PageRating = new FPageRating("PageRating");
        this.PageCollection = new FPageCollection("PageCollection");
        this.PageDeckEditorPicker = new FPageDeckEditorPicker("PageDeckEditorPicker");
        this.PageCollectionSelector = new FPageCollectionSelector("PageCollectionSelector");
        this.PageGameModePicker = new FPageGameModePicker("PageGameModePicker");
        this.PageBlocker = new FPageBlocker("PageBlocker");
        this.PageHousePowerPicker = new FPageHousePowerPicker("PageHousePowerPicker");
        this.PageConnectionAlert = new FPageConnectionAlert("PageConnectionAlert");
        this.PageGemPass = new FPageGemPass("GemPass");
        this.PageIronSource = new FPageIronSource("IronSource");
        this.PageIronSourceVideoBackground = new FPageIronSourceVideoBackground("IronSourceVideoBackground");
        this.PageBackupInput = new FPageBackupInput("PageBackupInput");
        this.PagePlayerBans = new FPagePlayerBans("PagePlayerBans");
        this.PageReportUser = new FPageReportUser("PageReportUser");
        this.PageReportReason = new FPageReportReason("PageReportReason");

        this.PageFriendlyGameHosting = new FPageFriendlyGameHosting("PageFriendlyGameHosting");
        this.PageFriendlyGameInvite = new FPageFriendlyGameInvite("PageFriendlyGameInvite");

        // Runs after every page above has been constructed.
        this.PageDeckBuilder.PostCreate();

        // Builds one of the two crafting pages ahead of time with slot 0, chosen by the config
        // flag.
        if ( FConfig.NewCrafting ) StartPageCrafting(0);
        else                       StartCraftingPicker(0);

        // Routes app keyboard requests from Futile to PageKeyboard, passing the callback, options,
        // current text and placeholder through unchanged.
        Futile.Instance.OpenAppKeyboard = delegate(Action<bool,string> onFinishCallback, FKeyboardOptions keyboardOptions, string text, string placeholderText) { this.PageKeyboard.OpenKeyboard(onFinishCallback,keyboardOptions,text,placeholderText); };
    }

    protected void CreateDebugPages()
    {
        if (this.mDebugStage != null)
        {
            // The debug page is built only when a debug stage exists.
            this.PageDebug = new FPageDebug("Debug");
            // Parented to the debug stage and never added to mPageStack, so stack operations,
            // darkening and depth sync never touch it.
            this.PageDebug.SetParent(this.mDebugStage);
            this.PageDebug.LayoutPage();
        }
    }
    /// <summary>
    /// Adds a page on top of the stack and the UI stage. Returns false for null, or for a page
    /// already stacked when alreadyInStackOk is false.
    /// </summary>
    public bool PushPage(FUIPage page, bool doTransition = true, bool alreadyInStackOk = false)
    {
        // Cleared before anything else, so even a rejected push resets it.
        Futile.HackTempororyLastStage = null;

        if (page == null) return false;
        if (this.mPageStack.Contains(page))
        {
            // A repeat push counts as success. With doTransition set, it snaps the page's running
            // transition to its end instead of adding the page a second time.
            if ( alreadyInStackOk ) {
                if ( doTransition ) page.ForceTransitionComplete();
                return true;
            }

            return false;
        }

        // Stored on the page before it is parented, so the page can read it as it joins the stage.
        page.DoTransition = doTransition;

        this.mPageStack.Add(page);
        // The page is laid out before it is parented, so it enters the stage already sized for the
        // current screen.
        page.LayoutPage();
        page.SetParent(this.mUIStage);

        // Darkening runs before depth sync, and both recompute every page from the new stack
        // order.
        this.SyncDarken();
        this.SyncPageDepths();

        return true;
    }

    /// <summary>
    /// Puts a page beneath everything else. On an empty stack this is an ordinary PushPage;
    /// otherwise it is PushPageUnder against the current bottom page. Only the empty-stack path
    /// honours alreadyInStackOk.
    /// </summary>
    public bool PushPageToBottom(FUIPage page, bool doTransition = true, bool alreadyInStackOk = false)
    {
        if (page == null) return false;
        FUIPage bottomPage = null;
        if ( this.mPageStack.Count > 0 ) {
            bottomPage = this.mPageStack[0];
        }
        if ( bottomPage == null ) {
            return this.PushPage(page,doTransition,alreadyInStackOk);
        }
        return this.PushPageUnder(page,bottomPage,doTransition);
    }

    /// <summary>
    /// Inserts a page directly beneath oldPage. Returns false if either page is null, if the page
    /// is already stacked, or if oldPage is not stacked.
    /// </summary>
    public bool PushPageUnder(FUIPage page, FUIPage oldPage, bool doTransition = true)
    {
        if (page == null || oldPage == null) return false;
        if (this.mPageStack.Contains(page)) return false;
        if (!this.mPageStack.Contains(oldPage)) return false;

        int oldIndex = this.mPageStack.IndexOf(oldPage);
        if (oldIndex < 0) return false;

        page.DoTransition = doTransition;

        // Inserting at oldPage's index moves oldPage and everything above it up by one. For
        // example, [A, B, C] with oldPage B becomes [A, page, B, C].
        this.mPageStack.Insert(oldIndex, page);
        page.LayoutPage();
        // Mirrors the list insertion on the stage, so draw order matches stack order.
        this.mUIStage.AddChildBefore(page, oldPage);

        this.SyncDarken();
        this.SyncPageDepths();

        return true;
    }

    /// <summary>
    /// Removes a page without a transition. Without popDown, the page must be the top element,
    /// including non-blocking pages, or nothing happens and it returns false.
    /// </summary>
    public bool PopPage(FUIPage page, bool popDown = false)
    {
        if (page == null) return false;
        if (!this.mPageStack.Contains(page)) return false;

        if (!popDown)
        {
            if (this.mPageStack[this.mPageStack.Count - 1] != page) return false;
        }
        else
        {
            // With popDown, every page above the target is removed first, one at a time from the
            // top. For example, popping B from [A, B, C, D] removes D, then C, then B.
            while (this.mPageStack[this.mPageStack.Count - 1] != page)
            {
                FUIPage p = this.mPageStack[this.mPageStack.Count - 1];
                this.mPageStack.Remove(p);
                this.mUIStage.RemoveChild(p);
            }
        }

        this.mPageStack.Remove(page);
        this.mUIStage.RemoveChild(page);

        this.SyncDarken();
        this.SyncPageDepths();
        return true;
    }
    /// <summary>
    /// Removes a page from anywhere in the stack with no transition and no effect on the pages
    /// above it.
    /// </summary>
    public bool RemovePage(FUIPage page)
    {
        if (page == null) return false;
        if (!this.mPageStack.Contains(page)) return false;

        this.mPageStack.Remove(page);
        this.mUIStage.RemoveChild(page);

        this.SyncDarken();
        this.SyncPageDepths();
        return true;
    }

    /// <summary>
    /// Clears every page above the given one, which itself stays. Returns false if the page is null
    /// or not stacked.
    /// </summary>
    public bool RemovePagesOver(FUIPage page,bool playTransition = true)
    {
        if (page == null) return false;
        if (!this.mPageStack.Contains(page)) return false;

        for (int i = this.mPageStack.Count-1; i >= 0; i--)
        {
            if (this.mPageStack[i] == page) break;
            // With a transition, each page above only has TransitionOut called and stays in
            // mPageStack for now. This loop does not remove it.
            if (playTransition)
            {
                this.mPageStack[i].TransitionOut();
            }
            else
            {
                // Without a transition, each page is removed immediately. The loop runs from the
                // top down, so RemoveAt never shifts an index that is still to be visited.
                this.mUIStage.RemoveChild(this.mPageStack[i]);
                this.mPageStack.RemoveAt(i);
            }
        }
        this.SyncDarken();
        this.SyncPageDepths();
        return true;
    }
    //Removes all pages in the stack before the specified one. Does not remove ignorePage.
    public bool RemovePagesUnder(FUIPage page, FUIPage ignorePage)
    {
        if (page == null) return false;
        if (!this.mPageStack.Contains(page)) return false;

        for (int i = 0; i < this.mPageStack.Count; i++)
        {
            if (this.mPageStack[i] == page) break;
            if (this.mPageStack[i] == ignorePage) continue;
            this.mUIStage.RemoveChild(this.mPageStack[i]);
            // RemoveAt shifts later entries down by one, so i is stepped back to look at the entry
            // that moved into slot i.
            this.mPageStack.RemoveAt(i);
            i--;
        }
        this.SyncPageDepths();
        return true;
    }
    /// <summary>
    /// Empties the stack from the top down. Running transitions are stopped before each page leaves
    /// the stage.
    /// </summary>
    public void RemoveAllUIPages()
    {
        while (this.mPageStack.Count > 0)
        {
            int i = this.mPageStack.Count - 1;
            this.mPageStack[i].StopAllTransitions();
            this.mUIStage.RemoveChild(this.mPageStack[i]);
            this.mPageStack.RemoveAt(i);
        }
    }

    /// <summary>
    /// Empties the stack except for one page. If dontRemove is not stacked, every page is removed.
    /// </summary>
    public void RemoveAllUIPagesExceptFor(FUIPage dontRemove)
    {
        while (this.mPageStack.Count > 0)
        {
            int i = this.mPageStack.Count - 1;
            if (this.mPageStack[i] == dontRemove)
            {
                // When dontRemove is the only page left, the loop is done. Otherwise the page just
                // below it is removed instead. For example, [A, D] with D kept: i = 1 is D, so i
                // becomes 0 and A is removed; then [D] returns.
                if (this.mPageStack.Count == 1) return;
                if (i > 0) i--;
            }
            this.mPageStack[i].StopAllTransitions();
            this.mUIStage.RemoveChild(this.mPageStack[i]);
            this.mPageStack.RemoveAt(i);
        }
    }

    /// <summary>
    /// Calls Refresh on every stacked page, starting from the top.
    /// </summary>
    public void RefreshPages()
    {
        for (int i = this.mPageStack.Count - 1; i >= 0; i--)
        {
            this.mPageStack[i].Refresh();
        }
    }

    /// <summary>
    /// Walks down from the top. Pages at or above the highest page that has DarkenLower set are
    /// undarkened; every page below it is darkened.
    /// </summary>
    public void SyncDarken()
    {
        bool darken = false;
        for (int i = this.mPageStack.Count - 1; i >= 0; i--)
        {
            if (darken)
            {
                mPageStack[i].Darken();
            }
            else
            {
                mPageStack[i].UnDarken();
            }
            // The flag is checked after the page itself is handled, so a DarkenLower page does not
            // darken itself. For example, in [A, B, C] where only B has DarkenLower, C and B are
            // undarkened and A is darkened.
            if (this.mPageStack[i].DarkenLower == true) darken = true;
        }
    }
    /// <summary>
    /// Numbers blocking pages from the top, starting at 0, and leaves non-blocking pages untouched.
    /// For example, [A blocking, B non-blocking, C blocking] gives C depth 0 and A depth 1.
    /// </summary>
    public void SyncPageDepths()
    {
        int depth = 0;

        //Count stack backwards
        for (int i = this.mPageStack.Count - 1; i >= 0; i--)
        {
            //Non-blockingPages
            if (mPageStack[i].Blocking == false)
            {
                continue;
            }

            mPageStack[i].SetPageDepth(depth);

            depth++;
        }
    }

    /// <summary>
    /// Passes the hack flag to every blocking page, in the same top-down order SyncPageDepths uses.
    /// Non-blocking pages are skipped.
    /// </summary>
    public void HackAllPageDepths(bool hack) {
        int depth = 0;

        //Count stack backwards
        for ( int i = this.mPageStack.Count - 1; i >= 0; i-- ) {
            //Non-blockingPages
            if ( mPageStack[i].Blocking == false ) {
                continue;
            }

            mPageStack[i].SetHackPageDepth(hack);
            depth++;
        }
    }

    /// <summary>
    /// Start/Finish pairs split picker setup into two steps. Start returns a fresh page for the
    /// caller to configure; Finish lays it out and pushes it with a transition.
    /// </summary>
    public FPageStringPicker StartStringPicker()
    {
        FPageStringPicker page = new FPageStringPicker("StringPickerDialog");
        return page;
    }
    public void FinishStringPicker(FPageStringPicker p)
    {
        p.LayoutPage();
        this.PushPage(p, true);
    }

    public FPageDeckPicker StartDeckPicker()
    {
        FPageDeckPicker page = new FPageDeckPicker("PageDeckPicker");
        return page;
    }
    public void FinishDeckPicker(FPageDeckPicker p)
    {
        p.LayoutPage();
        this.PushPage(p, true);
    }

	public FPageAvatarPicker StartAvatarPicker()
	{
		FPageAvatarPicker page = new FPageAvatarPicker("PageAvatarPicker");
		return page;
	}
	public void FinishAvatarPicker(FPageAvatarPicker p)
	{
		p.LayoutPage();
		this.PushPage(p, true);
	}

	public FPageCrystalPicker StartCrystalPicker() {
		FPageCrystalPicker page = new FPageCrystalPicker("PageCrystalPicker");
		return page;
	}
	public void FinishCrystalPicker( FPageCrystalPicker p ) {
		p.LayoutPage();
		this.PushPage(p, true);
	}

    /// <summary>
    /// Unlike the other pickers, the vanity picker is built once and reused. Finish pushes that
    /// stored instance, and a repeat push while it is shown is rejected.
    /// </summary>
    public void StartVanityPicker()
    {
        if ( this.PageVanityPicker == null )
        {
            this.PageVanityPicker = new FPageVanityCardPicker("PageVanityPicker");
        }
    }
    public void FinishVanityPicker()
    {
        this.PushPage(this.PageVanityPicker,true);
    }

    /// <summary>
    /// Reuses the single crafting page and points it at the requested slot. The caller passes it to
    /// FinishPageCrafting to show it.
    /// </summary>
    public FPageCrafting StartPageCrafting(int slot) {
        if (this.PageCrafting == null) {
            this.PageCrafting = new FPageCrafting("PageCrafting");
        }
        this.PageCrafting.SetSlot(slot);
        return this.PageCrafting;
    }
    /// <summary>
    /// A new picker gets its slot through the constructor, and an existing one through SetSlot.
    /// Either way the same instance is returned.
    /// </summary>
    public FPageCraftingPicker StartCraftingPicker(int slot) {
        if (this.PageCraftingPicker == null) {
            this.PageCraftingPicker = new FPageCraftingPicker("PageCraftingPicker", slot);
        } else {
            this.PageCraftingPicker.SetSlot(slot);
        }
        return this.PageCraftingPicker;
    }
    public void FinishCraftingPicker(FPageCraftingPicker p) {
        p.LayoutPage();
        this.PushPage(p, true);
    }
    public void FinishPageCrafting(FPageCrafting p) {
        p.LayoutPage();
        this.PushPage(p,true);
    }

	public FPageStoryReward StartStoryReward()
	{
		FPageStoryReward page = new FPageStoryReward("PageStoryReward");
		return page;
	}
	public void FinishStoryReward(FPageStoryReward p)
	{
		p.LayoutPage();
		this.PushPage(p, true);
	}


    /// <summary>
    /// Every dialog opener follows the same order: background, text, buttons, Finish, then
    /// transition style and back-button setting, then the push. This one uses the default
    /// background with a single localized OK button, 300 by 96, on the green button sprite.
    /// </summary>
    public FPageOkDialog OpenOkDialog(string titleText,
                                      string bodyText,
                                      System.Action okPress = null,
                                      System.Action returnPress = null,
                                      System.Action escapePress = null,
                                      FUIPage.TransitionStyles transition = FUIPage.TransitionStyles.Fade,
                                      FPageOkDialog.AndroidBackButtonType androidBackButton = FPageOkDialog.AndroidBackButtonType.Button0
                                      )
    {
        FPageOkDialog dialog = new FPageOkDialog("OkDialog");

        dialog.SetupBackground();
        dialog.SetupText(titleText, bodyText);
        dialog.SetupSingleButton(FLoc.GetString("OkButton"),
                                 FColorNames.Get("UIBody"),
                                 "SpindleButtonGreen.png",
                                 new Vector2(300f, 96f),
                                 okPress,
                                 returnPress,
                                 escapePress);

        // Finish comes after all Setup calls. The transition style is assigned afterwards but
        // still before PushPage.
        dialog.Finish();


        dialog.TransitionStyle = transition;
        dialog.AndroidBackButton = androidBackButton;
        this.PushPage(dialog, true);
        return dialog;
    }

    /// <summary>
    /// Same as OpenOkDialog except that the background is built at the caller's size.
    /// </summary>
    public FPageOkDialog OpenOkDialogWithSize(string titleText,
        string bodyText,
        Vector2 size,
                                  System.Action okPress = null,
                                  System.Action returnPress = null,
                                  System.Action escapePress = null,
                                  FUIPage.TransitionStyles transition = FUIPage.TransitionStyles.Fade,
                                  FPageOkDialog.AndroidBackButtonType androidBackButton = FPageOkDialog.AndroidBackButtonType.Button0
                                  )
    {
        FPageOkDialog dialog = new FPageOkDialog("OkDialog");

        dialog.SetupBackground(size);
        dialog.SetupText(titleText, bodyText);
        dialog.SetupSingleButton(FLoc.GetString("OkButton"),
                                 FColorNames.Get("UIBody"),
                                 "SpindleButtonGreen.png",
                                 new Vector2(300f, 96f),
                                 okPress,
                                 returnPress,
                                 escapePress);

        dialog.Finish();


        dialog.TransitionStyle = transition;
        dialog.AndroidBackButton = androidBackButton;
        this.PushPage(dialog, true);
        return dialog;
    }

    /// <summary>
    /// The border is 32 units wider and taller than the 800 by 600 background and is offset by 16
    /// on y. The title bar uses the caller's sprite and alpha.
    /// </summary>
    public FPageOkDialog OpenOkDialog(string titleText,
                                      string bodyText,
        string background,
        string border,
        string titleBarBackground,
        float titleBarAlpha,
                                      System.Action okPress = null,
                                      System.Action returnPress = null,
                                      System.Action escapePress = null,
                                      FUIPage.TransitionStyles transition = FUIPage.TransitionStyles.Fade,
                                      FPageOkDialog.AndroidBackButtonType androidBackButton = FPageOkDialog.AndroidBackButtonType.Button0
                                      )
    {
        FPageOkDialog dialog = new FPageOkDialog("FancyOkDialog");

        // The final argument 32 is passed the same way to every sized background in this class.
        dialog.SetupBackground(new Vector2(800f, 600f), background, border, 32);
        dialog.SetupBorder(new Vector2(832f, 632f), new Vector2(0, 16));
        dialog.SetupTitleBarBackground(titleBarBackground, titleBarAlpha);
        dialog.SetupText(titleText, bodyText);
        dialog.SetupSingleButton(FLoc.GetString("OkButton"),
                                 FColorNames.Get("UIBody"),
                                 "SpindleButtonGreen.png",
                                 new Vector2(300f, 96f),
                                 okPress,
                                 returnPress,
                                 escapePress);

        dialog.Finish();


        dialog.TransitionStyle = transition;
        dialog.AndroidBackButton = androidBackButton;
        this.PushPage(dialog, true);
        return dialog;
    }
    public FPagePlayerLevelDialog OpenPlayerLevelDialog(string titleText, 
        string bodyText, 
        string questionTitleText, 
        string questionBodyText)
    {
        FPagePlayerLevelDialog dialog = new FPagePlayerLevelDialog("PlayerLevelDialog");
        return dialog;
    }
    
    /// <summary>
    /// A taller 800 by 800 dialog whose body text uses size 48 in a 700 by 520 box docked top-left.
    /// </summary>
    public FPageOkDialog OpenCraftingDisenchantDialog(string titleText,
                                  string bodyText,
                                  System.Action okPress = null,
                                  System.Action returnPress = null,
                                  System.Action escapePress = null,
                                  FUIPage.TransitionStyles transition = FUIPage.TransitionStyles.Fade,
                                  FPageOkDialog.AndroidBackButtonType androidBackButton = FPageOkDialog.AndroidBackButtonType.Button0
                                  ) {
        FPageOkDialog dialog = new FPageOkDialog("OkDialog");
        
        dialog.SetupBackground(new Vector2(800f, 800f), "DialogBackground004.png", string.Empty, 32);
        dialog.SetupText(titleText, bodyText, 48, FColorNames.Get("UIBody"), true, new Vector2(700f, 520f), new Vector2(0, 0), InnerDock.TopLeft);
        dialog.SetupSingleButton(FLoc.GetString("OkButton"),
                                 FColorNames.Get("UIBody"),
                                 "SpindleButtonGreen.png",
                                 new Vector2(300f, 96f),
                                 okPress,
                                 returnPress,
                                 escapePress);

        dialog.Finish();

        dialog.TransitionStyle = transition;
        dialog.AndroidBackButton = androidBackButton;
        this.PushPage(dialog, true);
        return dialog;
    }

    /// <summary>
    /// Shows a crate image on the left at x = -360 next to text docked bottom-left. The page clips
    /// its contents, but the inner dialog's own extent clipping is turned off.
    /// </summary>
    public FPageSnackBoxDialog OpenSnackBoxDialog(string titleText,
                                      string bodyText) {
        FPageSnackBoxDialog dialog = new FPageSnackBoxDialog("Mealtime");

        dialog.SetupBackground(new Vector2(1100, 700), "DialogBackground004.png", string.Empty, 32);

        FSprite sprite = new FSprite("MealTime.Sprite", "InkCrate.Big.png");
        dialog.SetupVisual(sprite, new Vector2(408, 444), new Vector2(-360, 0));

        dialog.SetupText(titleText, bodyText, 36, FColorNames.Get("UIBody"), true, new Vector2(700, 500), new Vector2(-32,0), InnerDock.BottomLeft);

        // The OK button is built with a null action, so pressing it runs no caller code.
        dialog.SetupSingleButton(FLoc.GetString("OkButton"), null);

        dialog.ClipContents = true;

        dialog.Finish();

        dialog.TransitionStyle = FUIPage.TransitionStyles.Fade;
        dialog.AndroidBackButton = FPageOkDialog.AndroidBackButtonType.Button0;
        dialog.Dialog.ClipToExtents = false;
        PushPage(dialog, true);

        return dialog;
    }

    /// <summary>
    /// Two-button dialog tied to a fusion station by the GUID passed in. Its Android back-button
    /// setting defaults to Button1, while the single-button openers default to Button0.
    /// </summary>
    public FPageFusionSkipDialog OpenFusionFFDialog(string titleText,
                                  string bodyText,
                                  string buttonText0,
                                        System.Action press0,
                                        string buttonText1,
                                        System.Action press1,
                                        System.Action returnPress,
                                        System.Action escapePress,
                                        string fusionStationGUID,
                                        FUIPage.TransitionStyles transition = FUIPage.TransitionStyles.Fade,
                                        FPageOkDialog.AndroidBackButtonType androidBackButton = FPageOkDialog.AndroidBackButtonType.Button1
                                        ) 
    {
        FPageFusionSkipDialog dialog = new FPageFusionSkipDialog("FusionSkipDialog", fusionStationGUID);
        dialog.SetupBackground();
        dialog.SetupText(titleText, bodyText);
        dialog.SetupDoubleButton(buttonText0, press0, buttonText1, press1, returnPress, escapePress);
        dialog.Finish();
        dialog.TransitionStyle = transition;
        dialog.AndroidBackButton = androidBackButton;
        this.PushPage(dialog, true);
        //To make test code easier to mess with
        FFont.DF_GlobalCounter++;
        return dialog;
    }

    /// <summary>
    /// Same two-button layout as OpenFusionFFDialog, tied to a crafting station GUID.
    /// </summary>
    public FPageCraftingSkipDialog OpenCraftingFFDialog(string titleText,
        string bodyText,
        string buttonText0,
        System.Action press0,
        string buttonText1,
        System.Action press1,
        System.Action returnPress,
        System.Action escapePress,
        string craftingStationGUID,
        FUIPage.TransitionStyles transition = FUIPage.TransitionStyles.Fade,
        FPageOkDialog.AndroidBackButtonType androidBackButton = FPageOkDialog.AndroidBackButtonType.Button1
        ) {
        FPageCraftingSkipDialog dialog = new FPageCraftingSkipDialog("CraftingSkipDialog", craftingStationGUID);
        dialog.SetupBackground();
        dialog.SetupText(titleText, bodyText);
        dialog.SetupDoubleButton(buttonText0, press0, buttonText1, press1, returnPress, escapePress);
        dialog.Finish();
        dialog.TransitionStyle = transition;
        dialog.AndroidBackButton = androidBackButton;
        this.PushPage(dialog, true);
        //To make test code easier to mess with
        FFont.DF_GlobalCounter++;
        return dialog;
    }

    /// <summary>
    /// Same two-button layout, built around the given duel chest instead of a station GUID.
    /// </summary>
    public FPageDuelChestSkipDialog OpenDuelChestFFDialog(FDuelChest duelChest,
        string titleText,
        string bodyText,
        string buttonText0,
        System.Action press0,
        string buttonText1,
        System.Action press1,
        System.Action returnPress,
        System.Action escapePress,
        FUIPage.TransitionStyles transition = FUIPage.TransitionStyles.Fade,
        FPageOkDialog.AndroidBackButtonType androidBackButton = FPageOkDialog.AndroidBackButtonType.Button1
        ) {
        FPageDuelChestSkipDialog dialog = new FPageDuelChestSkipDialog("CraftingSkipDialog", duelChest);
        dialog.SetupBackground();
        dialog.SetupText(titleText, bodyText);
        dialog.SetupDoubleButton(buttonText0, press0, buttonText1, press1, returnPress, escapePress);
        dialog.Finish();
        dialog.TransitionStyle = transition;
        dialog.AndroidBackButton = androidBackButton;
        this.PushPage(dialog, true);
        //To make test code easier to mess with
        FFont.DF_GlobalCounter++;
        return dialog;
    }

    /// <summary>
    /// Built with the same calls and arguments as OpenOkDialog.
    /// </summary>
    public FPageOkDialog OpenOkDialogNoMarkup(string titleText,
                                              string bodyText,
                                              System.Action okPress = null,
                                              System.Action returnPress = null,
                                              System.Action escapePress = null,
                                              FUIPage.TransitionStyles transition = FUIPage.TransitionStyles.Fade,
                                              FPageOkDialog.AndroidBackButtonType androidBackButton = FPageOkDialog.AndroidBackButtonType.Button0
                                              )
    {
        FPageOkDialog dialog = new FPageOkDialog("OkDialog");

        dialog.SetupBackground();
        dialog.SetupText(titleText, bodyText);
        dialog.SetupSingleButton(FLoc.GetString("OkButton"),
                                 FColorNames.Get("UIBody"),
                                 "SpindleButtonGreen.png",
                                 new Vector2(300f, 96f),
                                 okPress,
                                 returnPress,
                                 escapePress);

        dialog.Finish();


        dialog.TransitionStyle = transition;
        dialog.AndroidBackButton = androidBackButton;
        this.PushPage(dialog, true);
        return dialog;
    }

    /// <summary>
    /// Returns a plain OK dialog with two buttons. press1, returnPress and escapePress may be left
    /// null.
    /// </summary>
    public FPageOkDialog OpenYesNoDialog(string titleText,
                                         string bodyText,
                                         string buttonText0,
                                         System.Action press0,
                                         string buttonText1,
                                         System.Action press1 = null,
                                         System.Action returnPress = null,
                                         System.Action escapePress = null,
                                         FUIPage.TransitionStyles transition = FUIPage.TransitionStyles.Fade,
                                         FPageOkDialog.AndroidBackButtonType androidBackButton = FPageOkDialog.AndroidBackButtonType.Button1
                                         )
    {
        FPageOkDialog dialog = new FPageOkDialog("OkDialog");

        dialog.SetupBackground();
        dialog.SetupText(titleText, bodyText);
        dialog.SetupDoubleButton(buttonText0, press0, buttonText1, press1, returnPress, escapePress);
        dialog.Finish();
        dialog.TransitionStyle = transition;
        dialog.AndroidBackButton = androidBackButton;
        this.PushPage(dialog, true);
        //To make test code easier to mess with
        FFont.DF_GlobalCounter++;
        return dialog;
    }

    /// <summary>
    /// Builds and pushes the rank dialog for the player's current ranked score. It does nothing
    /// when there is no player meta.
    /// </summary>
    public void OpenRankStatusDialog()
    {
        if ( FApp.PlayerMeta == null ) return;
        bool isChampion = false;
        int displayRank = 0;
        int progress = 0;
        // Fills displayRank, progress and isChampion from the ranked score.
        TangoMeta.FMeta.GetRank(FApp.PlayerMeta.RankedScore, out displayRank, out progress, out isChampion);

        Vector2 visualSize = new Vector2(320, 320);
        Vector2 visualPosition = new Vector2(-320, 0);
        Vector2 progressMeterPosition = new Vector2(256,270);

        FSprite sprite = new FSprite();
        // This call writes displayRank again through its own out parameter, so the number drawn on
        // the icon comes from here.
        sprite.SetSprite(TangoMeta.FMeta.GetPregameRankIconForRankedScore(FApp.PlayerMeta.RankedScore, out displayRank));
        string nextSeasonString = FApp.SeasonManager.GetSeasonEndNotificationString(false);
        // With no season-end text, the body is shorter, so the progress meter moves 44 units down.
        if ( string.IsNullOrEmpty(nextSeasonString) ) progressMeterPosition.y -= 44f;

        // Concatenating a bool writes "True" or "False", so a champion reads the key
        // "PageBlade.NameNode.RankStatus.IsChampion.True.Title".
        string titleString = FLoc.GetString("PageBlade.NameNode.RankStatus.IsChampion." + isChampion + ".Title");
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        sb.Append(FLoc.GetString("PageBlade.NameNode.RankStatus.IsChampion." + isChampion + ".Details") + "\n\n");
        sb.Append(FLoc.Format("PageBlade.NameNode.RankStatus.CurrentRank",displayRank) + "\n");
        // Champions get blank lines in place of the progress line, which keeps the season text in
        // the same place.
        if ( isChampion ) sb.Append("\n\n");
        else              sb.Append(FLoc.Format("PageBlade.NameNode.RankStatus.RankProgress") + "\n\n");
        sb.Append(nextSeasonString);
        string bodyString = sb.ToString();
        string okBackground = "SpindleButtonGreen.png";
        string okText = FLoc.GetString("OkButton");

        FPageRankStatusDialog dialog = new FPageRankStatusDialog("RankStatusDialog");

        dialog.SetupBackground(new Vector2(1100, 720), "DialogBackground004.png", string.Empty, 32);

        // Desktop gets a close button; mobile gets a collider across the screen instead.
        if (!FApp.OnMobile())
            dialog.TurnOnCloseButton();
        else
            dialog.SetupScreenCollider();

        dialog.SetupVisual(sprite, visualSize, visualPosition);
        dialog.SetupVisualText(displayRank.ToString());
        dialog.SetupText(titleString, bodyString, 36, FColorNames.Get("UIBody"), true, new Vector2(640, 480), new Vector2(0, 0), InnerDock.BottomLeft);
        dialog.SetupTextJustification(FNode.Sides.Left, FNode.Sides.Bottom);
        // The empty lambdas make every button path simply close the dialog without running any
        // caller code.
        dialog.SetupSingleButton(okText, FColorNames.Get("UIBody"), okBackground, new Vector2(300f, 96f), () => { }, () => { }, () => { });
        dialog.Finish();
        // Only non-champions get a progress meter, scaled 0 to 100, 256 by 48, at the position
        // adjusted above.
        if ( isChampion == false ) dialog.SetCurrentRankProgress(progress, 100, new Vector2(256, 48f), progressMeterPosition);
        dialog.TransitionStyle = FUIPage.TransitionStyles.Fade;
        FApp.HUD.PushPage(dialog);
    }

    /// <summary>
    /// Same layout as OpenRankStatusDialog, but with the champion title fixed, a first-time
    /// announcement body and no progress meter.
    /// </summary>
    public void OpenChampionRankFirstTimeAnnounceDialog()
    {
        if ( FApp.PlayerMeta == null ) return;
        bool isChampion = false;
        int displayRank = 0;
        int progress = 0;
        TangoMeta.FMeta.GetRank(FApp.PlayerMeta.RankedScore, out displayRank, out progress, out isChampion);

        Vector2 visualSize = new Vector2(320, 320);
        Vector2 visualPosition = new Vector2(-320, 0);
        Vector2 progressMeterPosition = new Vector2(256, 270);

        FSprite sprite = new FSprite();
        sprite.SetSprite(TangoMeta.FMeta.GetPregameRankIconForRankedScore(FApp.PlayerMeta.RankedScore,out displayRank));
        string nextSeasonString = FApp.SeasonManager.GetSeasonEndNotificationString(false);
        if (string.IsNullOrEmpty(nextSeasonString)) progressMeterPosition.y -= 44f;

        string titleString = FLoc.GetString("PageBlade.NameNode.RankStatus.IsChampion.True.Title");
        string bodyString = FLoc.GetString("FlowProgress.ChampionRankFirstTimeAnnounce.Details");
        string okBackground = "SpindleButtonGreen.png";
        string okText = FLoc.GetString("OkButton");

        FPageRankStatusDialog dialog = new FPageRankStatusDialog("RankStatusDialog");

        dialog.SetupBackground(new Vector2(1100, 720), "DialogBackground004.png", string.Empty, 32);

        if ( !FApp.OnMobile() )
            dialog.TurnOnCloseButton();
        else
            dialog.SetupScreenCollider();

        dialog.SetupVisual(sprite, visualSize, visualPosition);
        dialog.SetupVisualText(displayRank.ToString());
        dialog.SetupText(titleString, bodyString, 36, FColorNames.Get("UIBody"), true, new Vector2(640, 480), new Vector2(0, 0), InnerDock.BottomLeft);
        dialog.SetupTextJustification(FNode.Sides.Left, FNode.Sides.Bottom);
        dialog.SetupSingleButton(okText, FColorNames.Get("UIBody"), okBackground, new Vector2(300f, 96f), () => { }, () => { }, () => { });
        dialog.Finish();
        dialog.TransitionStyle = FUIPage.TransitionStyles.Fade;
        FApp.HUD.PushPage(dialog);
    }

    /// <summary>
    /// Same as the first-time announcement except for the body text key.
    /// </summary>
    public void OpenChampionRankNormalAnnounceDialog()
    {
        if ( FApp.PlayerMeta == null ) return;
        bool isChampion = false;
        int displayRank = 0;
        int progress = 0;
        TangoMeta.FMeta.GetRank(FApp.PlayerMeta.RankedScore, out displayRank, out progress, out isChampion);

        Vector2 visualSize = new Vector2(320, 320);
        Vector2 visualPosition = new Vector2(-320, 0);
        Vector2 progressMeterPosition = new Vector2(256, 270);

        FSprite sprite = new FSprite();
        sprite.SetSprite(TangoMeta.FMeta.GetPregameRankIconForRankedScore(FApp.PlayerMeta.RankedScore, out displayRank));
        string nextSeasonString = FApp.SeasonManager.GetSeasonEndNotificationString(false);
        if (string.IsNullOrEmpty(nextSeasonString)) progressMeterPosition.y -= 44f;

        string titleString = FLoc.GetString("PageBlade.NameNode.RankStatus.IsChampion.True.Title");
        string bodyString = FLoc.GetString("FlowProgress.ChampionRankNormalAnnounce.Details");
        string okBackground = "SpindleButtonGreen.png";
        string okText = FLoc.GetString("OkButton");

        FPageRankStatusDialog dialog = new FPageRankStatusDialog("RankStatusDialog");

        dialog.SetupBackground(new Vector2(1100, 720), "DialogBackground004.png", string.Empty, 32);

        if ( !FApp.OnMobile() )
            dialog.TurnOnCloseButton();
        else
            dialog.SetupScreenCollider();

        dialog.SetupVisual(sprite, visualSize, visualPosition);
        dialog.SetupVisualText(displayRank.ToString());
        dialog.SetupText(titleString, bodyString, 36, FColorNames.Get("UIBody"), true, new Vector2(640, 480), new Vector2(0, 0), InnerDock.BottomLeft);
        dialog.SetupTextJustification(FNode.Sides.Left, FNode.Sides.Bottom);
        dialog.SetupSingleButton(okText, FColorNames.Get("UIBody"), okBackground, new Vector2(300f, 96f), () => { }, () => { }, () => { });
        dialog.Finish();
        dialog.TransitionStyle = FUIPage.TransitionStyles.Fade;
        FApp.HUD.PushPage(dialog);
    }

    public FPageOkDialog OpenConnectingDialog(string titleText,
                                              string bodyText,
                                              float secondsToShowDetails = 5f,
                                              FUIPage.TransitionStyles transition = FUIPage.TransitionStyles.Fade,
                                              bool spinner = true
                                              )
    {
        // Built with the fixed values 5 and 15, whatever secondsToShowDetails is. It is returned
        // as FPageOkDialog, its base type.
        FPageConnectingDialog dialog = new FPageConnectingDialog("ConnectingDialog", 5f, 15f);

        dialog.SetupBackground(new Vector2(800, 140));
        dialog.SetupText(titleText, bodyText, 36, FColorNames.Get("UIBody"), true, 
            new Vector2(640, 128), new Vector2(0, -16), InnerDock.TopLeft);

        dialog.Finish();

        dialog.TransitionStyle = transition;
        if ( spinner )
            dialog.TurnOnSpinner(InnerDock.TopLeft);
        // Title and details are hidden after Finish, so at first only the body text and the
        // optional spinner show.
        dialog.HideTitle();
        dialog.HideDetails();

        this.PushPage(dialog, true);
        return dialog;
    }

    /// <summary>
    /// Builds a wait dialog with a red Cancel button, an optional spinner and an optional timeout.
    /// </summary>
    public FPageOkDialog OpenWaitDialog(string titleText,
                                        string bodyText,
                                        System.Action cancelPress = null,
                                        System.Action returnPress = null,
                                        System.Action escapePress = null,
                                        FUIPage.TransitionStyles transition = FUIPage.TransitionStyles.Fade,
                                        bool cancelButton = true,
                                        bool spinner = true,
                                        int timeoutSeconds = -1,
                                        System.Action onTimeout = null
                                        )
    {
        FPageOkDialog dialog = new FPageOkDialog("WaitDialog");

        dialog.SetupBackground();
        dialog.SetupText(titleText, bodyText);
        dialog.SetupSingleButton(FLoc.GetString("CancelButton"),
                                 FColorNames.Get("UIBody"),
                                 "SpindleButtonRed.png",
                                 new Vector2(300f, 96f),
                                 cancelPress,
                                 returnPress,
                                 escapePress);
        // The button is still built and wired up when cancelButton is false; it is only hidden.
        if ( cancelButton == false ) dialog.SetButton0Visible(false);

        dialog.Finish();

        dialog.TransitionStyle = transition;
        if ( spinner ) dialog.TurnOnSpinner();
        // Zero or a negative value, including the default -1, means no timeout. Otherwise the
        // deadline is absolute: 10 gives DateTime.Now plus 10 seconds.
        if (timeoutSeconds > 0)
        {
            dialog.SetTimeout(DateTime.Now.AddSeconds(timeoutSeconds), onTimeout);
        }
        // Without a visible Cancel button, the Android back button is given no action.
        if ( cancelButton ) dialog.AndroidBackButton = FPageOkDialog.AndroidBackButtonType.Button0;
        else                dialog.AndroidBackButton = FPageOkDialog.AndroidBackButtonType.None;

        this.PushPage(dialog, true);
        return dialog;
    }

    /// <summary>
    /// Runs every frame from Update. The alert level is always refreshed. The page is pushed for
    /// Concerned or Block, and popped for any other level.
    /// </summary>
    public void ShowStatusAlert( MetaConcernLevel concernLevel ) {
        this.PageConnectionAlert.SetAlertLevel(concernLevel);

        if ( concernLevel == MetaConcernLevel.Concerned || concernLevel == MetaConcernLevel.Block ) {
            // OnStage checks keep the per-frame call from pushing or popping repeatedly.
            if ( !this.PageConnectionAlert.OnStage ) this.PushPage(this.PageConnectionAlert);
        } else {
            // The pop uses popDown, so any pages stacked above the alert are removed along with
            // it.
            if ( this.PageConnectionAlert.OnStage ) this.PopPage(this.PageConnectionAlert, true);
        }
    }

    // Update is called once per frame
    protected void Update()
    {
        // Input is offered to handlers before the Escape key-up is forwarded, and both happen
        // before the alert check.
        this.HandleInput();
        this.HandleBackKey();

        // With no meta manager, the level counts as OK, which hides the alert.
        if ( FApp.MetaManager != null ) {
            this.ShowStatusAlert(FApp.MetaManager.GetConcernLevel());
        } else {
            this.ShowStatusAlert(MetaConcernLevel.OK);
        }
    }

    /// <summary>
    /// On Escape key-up, calls HandleBackKey on the last page in the stack. That is the top element
    /// even when it is non-blocking, not TopPage.
    /// </summary>
    protected void HandleBackKey()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if (this.mPageStack != null)
            {
                if ( this.mPageStack.Count > 0 )
                {
                    if ( this.mPageStack[this.mPageStack.Count - 1] != null )
                    {
                        this.mPageStack[this.mPageStack.Count - 1].HandleBackKey();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds the touch priority list, highest first. Order: the own hand's card in play, then the
    /// hand cards, then the debug page, then each stacked page from the top, then the vis world's
    /// touch interface.
    /// </summary>
    public void GetOrderedList(List<FSingleTouchableInterface> orderedList)
    {
        orderedList.Clear();

        FVisWorld visWorld = FApp.VisWorld;

        if (visWorld != null)
        {
            FPageVisWorld pageVisWorld = visWorld.PageVisWorld as FPageVisWorld;
            if ( pageVisWorld != null )
            {
                FVisHand pageVisWorldSelfPlayerHand = pageVisWorld.SelfPlayerHand;
                if ( pageVisWorldSelfPlayerHand != null )
                {
                    // Hand cards come before any UI page, so they outrank every page for touches.
                    if ( pageVisWorldSelfPlayerHand.CardInPlay3D != null ) orderedList.Add(pageVisWorldSelfPlayerHand.CardInPlay3D);
                    List<FVisCard3D> cardsInHand = pageVisWorldSelfPlayerHand.Hand3DCards;
                    if ( cardsInHand != null )
                    {
                        for ( int i = 0; i < cardsInHand.Count; i++ )
                        {
                            if ( cardsInHand[i] != null ) orderedList.Add(cardsInHand[i]);
                        }
                    }
                }
            }
        }

        // The debug page (the console) is on the debug stage, above every UI page.
        if (this.PageDebug != null)
        {
            // The debug page comes before every stacked page, matching the debug stage being drawn
            // above the UI stage.
            GetPriorityOrderListForPage(this.PageDebug, this.mScratchpadStack, this.mScratchpadListTouchableInterface);
            orderedList.AddRange(this.mScratchpadListTouchableInterface);
        }

        // Pages are visited top-down, and each page's touchables keep the order
        // GetPriorityOrderListForPage gives them.
        for (int i = this.mPageStack.Count - 1; i >= 0; i--)
        {
            GetPriorityOrderListForPage(this.mPageStack[i],this.mScratchpadStack,this.mScratchpadListTouchableInterface);
            for (int j = 0; j < this.mScratchpadListTouchableInterface.Count; j++)
            {
                orderedList.Add( this.mScratchpadListTouchableInterface[j] );
            }
        }

        if (visWorld != null)
        {
            // The vis world is added last in the touch list, so it gets only the touches no page
            // takes. Unlike the input-handler list, it is added even when a modal page is stacked.
            if (visWorld.TouchInterface != null) orderedList.Add(visWorld.TouchInterface);
        }
        this.mScratchpadListTouchableInterface.Clear();
        this.mScratchpadQueue.Clear();
        this.mScratchpadStack.Clear();
    }

    private void RecursiveNodeDepthList(FNode n, List<FSingleTouchableInterface> list)
    {
        if (n is FSingleTouchableInterface) {
            list.Add((FSingleTouchableInterface)n);
        }
        int childCount = n.GetChildCount();
        for (int i = 0; i < childCount; i++) {
            RecursiveNodeDepthList(n.GetChildAt(i), list);
        }

    }
    /// <summary>
    /// Collects the page's touchable nodes with the front-most node first. It does this through a
    /// non-recursive traversal that uses the caller's stack.
    /// </summary>
    public void GetPriorityOrderListForPage(FUIPage p, Stack<FNode> scratchpadStack, List<FSingleTouchableInterface> orderedListForPage)
    {
        orderedListForPage.Clear();
        if (p == null) return;

        //depth-first for backwards, with culling
        scratchpadStack.Clear();
        scratchpadStack.Push(p);
        while (scratchpadStack.Count > 0) {
            FNode currentNode = scratchpadStack.Pop();

            if (FConfigCore.CullNodesX)
            {
                float width = currentNode.Width;
                float center = currentNode.ConcatenatedMatrix.tx;
                // A node whose x position plus or minus its width lies past 1500 is skipped, and
                // so is its whole subtree, because its children are never pushed. For example, tx
                // 1700 with width 100 gives 1600 > 1500, so it is culled.
                if ((center + width) < -1500f || (center - width) > 1500f)
                {
                    continue;
                }
            }

            if (currentNode is FSingleTouchableInterface) {
                orderedListForPage.Add((FSingleTouchableInterface)currentNode);
            }
            int childCount = currentNode.GetChildCount();
            // Children are pushed in reverse, so child 0 is popped first. That makes the visit a
            // pre-order walk in child order.
            for (int i = childCount - 1; i >= 0; i--) {
                scratchpadStack.Push(currentNode.GetChildAt(i));
            }
        }
        // Reversing the pre-order puts later siblings and children ahead of their parents. For
        // page P with children A, B, where A has A1, the visit order P, A, A1, B becomes B, A1, A,
        // P.
        orderedListForPage.Reverse();
    }
    /// <summary>
    /// Builds the per-frame input-handler list. Hand cards come first, then pages from the top
    /// down, stopping after the first modal page. The vis world's handler comes last, and only when
    /// no modal page was reached.
    /// </summary>
    public void GetOrderedList(List<FInputHandlerInterface> orderedList)
    {
        orderedList.Clear();

        FVisWorld visWorld = FApp.VisWorld;

        if (visWorld != null)
        {
            FPageVisWorld pageVisWorld = visWorld.PageVisWorld as FPageVisWorld;
            if ( pageVisWorld != null )
            {
                FVisHand pageVisWorldSelfPlayerHand = pageVisWorld.SelfPlayerHand;
                if ( pageVisWorldSelfPlayerHand != null )
                {
                    // As in the touch list, hand cards are added before the modal check, so a
                    // modal page does not shut them out of input.
                    if ( pageVisWorldSelfPlayerHand.CardInPlay3D != null ) orderedList.Add(pageVisWorldSelfPlayerHand.CardInPlay3D);
                    List<FVisCard3D> cardsInHand = pageVisWorldSelfPlayerHand.Hand3DCards;
                    if ( cardsInHand != null )
                    {
                        for ( int i = 0; i < cardsInHand.Count; i++ )
                        {
                            if ( cardsInHand[i] != null ) orderedList.Add(cardsInHand[i]);
                        }
                    }
                }
            }
        }

        bool didModal = false;
        for (int i = this.mPageStack.Count - 1; i >= 0; i--)
        {
            GetPriorityOrderListForPage(this.mPageStack[i], this.mScratchpadStack, this.mScratchpadListInputHandler);
            for ( int j = 0; j < this.mScratchpadListInputHandler.Count; j++ )
            {
                orderedList.Add( this.mScratchpadListInputHandler[j] );
            }
            // The modal page's own handlers are kept, but every page beneath it is left out.
            if ( this.mPageStack[i].Modal )
            {
                didModal = true;
                break;
            }
        }

        //If a modal page was reached, do not add the visworld to the input queue
        if (visWorld != null && !didModal && visWorld.TouchInterface != null )
        {
            // Added last, so the vis world sees input only after every listed page handler has
            // declined it.
            orderedList.Add(visWorld.TouchInterface);
        }

        this.mScratchpadListInputHandler.Clear();
        this.mScratchpadQueue.Clear();
        this.mScratchpadStack.Clear();
    }

    private void RecursiveNodeDepthList(FNode n, List<FInputHandlerInterface> list)
    {
        if ( n != null) {
            list.Add(n);
        }
        int childCount = n.GetChildCount();
        for (int i = 0; i < childCount; i++) {
            RecursiveNodeDepthList(n.GetChildAt(i), list);
        }

    }
    /// <summary>
    /// Same traversal as the touch overload, but every node is added. A node can go into this list,
    /// so FNode is itself an input handler.
    /// </summary>
    public void GetPriorityOrderListForPage(FUIPage p, Stack<FNode> scratchpadStack, List<FInputHandlerInterface> orderedListForPage)
    {
        orderedListForPage.Clear();
        if (p == null) return;

        //depth-first for backwards, with culling
        scratchpadStack.Clear();
        scratchpadStack.Push(p);
        while (scratchpadStack.Count > 0) {
            FNode currentNode = scratchpadStack.Pop();

            if (FConfigCore.CullNodesX) {
                float width = currentNode.Width;
                float center = currentNode.ConcatenatedMatrix.tx;
                // This overload culls at 1000 in x, not the 1500 the touch overload uses.
                if ((center + width) < -1000f || (center - width) > 1000f) {
                    continue;
                }
            }
            if (currentNode != null) {
                orderedListForPage.Add(currentNode);
            }
            int childCount = currentNode.GetChildCount();
            for (int i = childCount - 1; i >= 0; i--) {
                scratchpadStack.Push(currentNode.GetChildAt(i));
            }
        }
        orderedListForPage.Reverse();
    }

    /// <summary>
    /// Offers input to each handler in priority order and stops at the first one whose HandleInput
    /// returns true.
    /// </summary>
    protected void HandleInput()
    {
        this.GetOrderedList(this.mInputHandlerOrderedList);

        bool clickUsed = false;
        for (int i = 0, n = this.mInputHandlerOrderedList.Count; i < n; i++)
        {
            if (this.mInputHandlerOrderedList[i].HandleInput())
            {
                clickUsed = true;
                break;
            }
        }

        // Escape reaches this point only when no handler consumed the frame's input and the blade
        // page is on stage.
        if (!clickUsed && FApp.HUD.PageBlade.OnStage == true)
        {
            if (Input.GetKeyDown(KeyCode.Escape) == true)
            {
                // If there are no blocking pages open prompt user to quit
                int bladePageIndex = FApp.HUD.PageStack.FindIndex(delegate (FUIPage t) { return t == FApp.HUD.PageBlade; });
                if (bladePageIndex >= 0)
                {
                    bool isDialogOpened = false;
                    // The scan starts at the blade's own index and checks it together with every
                    // page above it.
                    for (int i = bladePageIndex; i < FApp.HUD.PageStack.Count; i++)
                    {
                        if (FApp.HUD.PageStack[i].Modal)
                        {
                            isDialogOpened = true;
                            break;
                        }
                    }

                    // Only prompt when connecting in progress. And no other dialogs are opened
                    if (!isDialogOpened
                        || (FApp.HUD.PageBlade.ConnectingDialog != null
                            && FApp.HUD.PageBlade.ConnectingDialog.OnStage == true))
                    {
                        // Reached when nothing modal is open from the blade upward, or when the
                        // blade's connecting dialog is on stage.
                        FApp.HUD.PageBlade.PromptQuitApp();
                    }
                }
            }
        }
    }

    protected void TestACharacterDialogAction(float flt, string str)
    {
        Debug.Log("The inputs to the function are :  flt = " + flt + " and str = " + str);
    }

    protected void TestFoo(int number)
    {
        for (int i = this.mPageStack.Count - 1; i >= 0; i--)
        {

        }
    }

    protected void TestYes(int number)
    {

    }

    protected void TestNo(int number)
    {

    }

    /// <summary>
    /// Forwards the setting to the debug page when one exists; otherwise does nothing.
    /// </summary>
    public void ShowFPS(bool show)
    {
        if (this.PageDebug != null)
            this.PageDebug.ShowFPS(show);
    }

    public void PushPagesAfterLoad(FGameStartData gameStartData, FUIPage page)
    {
        
    }

    /// <summary>
    /// Uses screen coordinates centred on the origin, with inclusive edges. With a half-width of
    /// 960, x = 960 is on screen and x = 961 is not.
    /// </summary>
    public bool IsOnScreen(Vector2 point)
    {
        if (point.x < (-Futile.Screen.HalfWidth) || point.x > (Futile.Screen.HalfWidth))
        {
            return false;
        }
        if (point.y < (-Futile.Screen.HalfHeight) || point.y > (Futile.Screen.HalfHeight))
        {
            return false;
        }
        return true;
    }

    public bool ShowMobileButtons()
    {
        return false;
    }

    public void CreateFirework(Vector2 position, string prefab = "" )
    {
        FNode fire = null;
        // A given prefab path is used as is. Otherwise a random draw picks one of the two stock
        // firework prefabs.
        if ( FCoreUtil.Valid(prefab) ) {
            fire = new FGameObjectNode(prefab);
        } else if ( FRandom.Generic.RangeInt(0, 1) == 0 ) {
            fire = new FGameObjectNode("Prefabs/FXUI/FXFireworks01");
        } else {
            fire = new FGameObjectNode("Prefabs/FXUI/FXFireworks02");
        }
        // A high sortZ draws the effect above ordinary UI children, and the lifespan ends it after
        // 1.5 seconds.
        fire.sortZ = 1000;
        fire.Position = position;
        fire.BeginLifespan(1.5f);
        fire.SetParent(FApp.HUD.UIStage);
    }

    public FNode GetNodeByName(string name)
    {
        return null;
    }

    /// <summary>
    /// Creates the rain effect only if none exists, with its position at the top edge of the
    /// screen. Later calls return the existing node unchanged and ignore the new arguments.
    /// </summary>
    public FNode MakeItRain(float duration = 30.0f, bool addToUIStage=true)
    {
        if (this.mRainFX == null)
        {
            this.mRainFX = new FGameObjectNode("Prefabs/FXUI/FXDefeat");
            mRainFX.sortZ = 1000;
            Vector2 pos = new Vector2(0, Futile.Screen.HalfHeight);
            mRainFX.Position = pos;
            // A duration of zero or less sets no lifespan, so the effect runs until StopRain.
            if ( duration > 0 ) {
            	mRainFX.BeginLifespan(duration);
       		}
            // With addToUIStage false, the caller must parent the returned node itself.
            if (addToUIStage == true)
            {
                mRainFX.SetParent(this.UIStage);
            }
        }
        return mRainFX;
    }

    /// <summary>
    /// Unparents and disposes the effect, then clears the field so the next MakeItRain builds a new
    /// one.
    /// </summary>
    public void StopRain()
    {
        if (this.mRainFX != null)
        {
            this.mRainFX.Unparent();
            this.mRainFX.Dispose();
            this.mRainFX = null;
        }
    }

    //--------------------------------------------------------------------//
    public void UpdateUnitUINodes() { }

    //------------------------------DEBUG CONSOLE-------------------------//
    public void SetConsoleAlpha(float v)
    {
        // Stores the value both as the console's setting and as its live alpha. Nothing happens
        // without a debug page and console.
        if ( this.PageDebug != null && this.PageDebug.Console != null ) {
            this.PageDebug.Console.ConsoleAlpha = v;
            this.PageDebug.Console.Alpha = v;
        }
    }
    /// <summary>
    /// v is a fraction of screen height. For example, 0.5 on a 1080-high screen gives a full-width
    /// console 540 tall, docked to the top of the debug page.
    /// </summary>
    public void SetConsoleHeight(float v)
    {
        if (this.PageDebug != null && this.PageDebug.Console != null) {
            this.PageDebug.Console.ConsoleHeight = v;
            this.PageDebug.Console.Size = new Vector2(Futile.Screen.Width,Futile.Screen.Height * v);
            this.PageDebug.Console.DockInside(this.PageDebug, InnerDock.Top, this.PageDebug.Console.Size);
        }
    }

    //--------------------------------------------------------------------//
    public static Color GetRankMedalColor( int rank )
    {
        // Ranks 0 to 4 each get their own color; any other rank falls back to the default.
        switch ( rank ) {
            case 0: return FUtil.ColorFromHex("00fd1e");
            case 1: return FUtil.ColorFromHex("00f4fd");
            case 2: return FUtil.ColorFromHex("fde800");
            case 3: return FUtil.ColorFromHex("e800fd");
            case 4: return FUtil.ColorFromHex("fd8f00");
            default: return FUtil.ColorFromHex("888888");
        }
    }
    public static string GetRankMedalIcon(int rank)
    {
        // Icon files are numbered from 1, so rank 0 maps to Rank01.png. Out-of-range ranks also
        // get Rank01.png.
        switch (rank) {
            case 0: return "Rank01.png";
            case 1: return "Rank02.png";
            case 2: return "Rank03.png";
            case 3: return "Rank04.png";
            case 4: return "Rank05.png";
            default: return "Rank01.png";
        }
    }
    public static Color GetRarityColor(int v)
    {
        // Rarity values 0 to 4 have their own colors. Any other value gets the same color as 0.
        switch (v) {
            case 0: return FUtil.ColorFromHex("ffffff");
            case 1: return FUtil.ColorFromHex("00ed0b");
            case 2: return FUtil.ColorFromHex("2a69c6");
            case 3: return FUtil.ColorFromHex("dc57fb");
            case 4: return FUtil.ColorFromHex("f19110");
            default: return FUtil.ColorFromHex("ffffff");
        }
    }

    /// <summary>
    /// Reports whether any text field is active. It checks the vis world, then a fixed list of
    /// pages, and returns at the first that reports one. Each page is null-checked because pages
    /// exist only after Start.
    /// </summary>
    public bool IsTextEntryOn()
    {
        if (FApp.PageVisWorld != null) {
            if (FApp.PageVisWorld.IsTextEntryOn()) {
                return true;
            }
        }
        if (PageDeckBuilder != null) {
            if (PageDeckBuilder.IsTextEntryOn()) {
                return true;
            }
        }
        if (PageBugReport != null) {
            if (PageBugReport.IsTextEntryOn()) {
                return true;
            }
        }
        if (PageSupport != null) {
            if (PageSupport.IsTextEntryOn()) {
                return true;
            }
        }
        if (PageMultiplayer != null) {
            if (PageMultiplayer.IsTextEntryOn()) {
                return true;
            }
        }
        if (PageEmail != null) {
            if (PageEmail.IsTextEntryOn()) {
                return true;
            }
        }
        if (PageNick != null) {
            if (PageNick.IsTextEntryOn()) {
                return true;
            }
        }
        if (PageGameCode != null) {
            if (PageGameCode.IsTextEntryOn()) {
                return true;
            }
        }
        if (PageCreateDeck != null) {
            if (PageCreateDeck.IsTextEntryOn()) {
                return true;
            }
        }
        if (PageDeckBuilder != null) {
            if (PageDeckBuilder.IsTextEntryOn()) {
                return true;
            }
        }
        if (PageGuildCreate != null )
        {
            if ( PageGuildCreate.IsTextEntryOn() ) {
                return true;
            }
        }
        if (PageGuildSearch != null)
        {
            if (PageGuildSearch.IsTextEntryOn()) {
                return true;
            }
        }
        if (PageGuildSettings != null)
        {
            if (PageGuildSettings.IsTextEntryOn()) {
                return true;
            }
        }
        if (PageSocial != null)
        {
            if (PageSocial.IsTextEntryOn()) {
                return true;
            }
        }
        if (PageDeckBuilderCurrentDeckMenu != null)
        {
            if (PageDeckBuilderCurrentDeckMenu.IsTextEntryOn()) {
                return true;
            }
        }
        if (PageWelcome != null)
        {
            if (PageWelcome.IsTextEntryOn()) {
                return true;
            }
        }
        if (PageCardFilterMenu != null)
        {
            if (PageCardFilterMenu.IsTextEntryOn()) {
                return true;
            }
        }
        return false;
    }
    #region StaticLoadScreen
    /// <summary>
    /// Shows the load page with new text and no cancel button. Because alreadyInStackOk is true,
    /// calling it while the page is already shown just updates it and returns.
    /// </summary>
    public void ShowLoadScreen(string title, string body, System.Action onFullyVisible = null )
	{
        if (PageLoad == null) return;
        PageLoad.Title = title;
        PageLoad.Body = body;
		PageLoad.OnFullyVisible = onFullyVisible;
        PageLoad.TurnOffCancelButton();
        PushPage(PageLoad, true, true);
    }
    public void ShowLoadScreen(string title, string body, System.Collections.IEnumerator coroutineToWaitFor)
    {
        if (PageLoad == null) return;
        PageLoad.Title = title;
        PageLoad.Body = body;
        // This overload clears any earlier fully-visible callback and hands the coroutine to the
        // load page instead.
        PageLoad.OnFullyVisible = null;
        PageLoad.CoroutineToWaitFor = coroutineToWaitFor;
        PageLoad.TurnOffCancelButton();
        PushPage(PageLoad, true, true);
    }
    public void CloseOkDialogs()
    {
        // This removes OK dialogs while one is the topmost blocking page, even if a non-blocking
        // page sits above it.
        while ( this.TopPage != null )
        {
            FPageOkDialog ok = this.TopPage as FPageOkDialog;
            // The loop stops at the first top blocking page that is not an OK dialog. OK dialogs
            // beneath that page are kept.
            if ( ok == null ) break;
            this.RemovePage(this.TopPage);
        }
    }
    public void CloseBubbles()
    {
        while (true) {
            // Each pass searches the stack again and removes the conversation dialog found,
            // wherever it sits in the stack.
            FPageConversationDialog convDialog = FApp.HUD.PageStack.Find((FUIPage p) => { return p is FPageConversationDialog; }) as FPageConversationDialog;
            if (convDialog == null) break;

            // Removed with no transition. The loop ends once Find returns null.
            this.RemovePage(convDialog);
        }
    }

    #endregion
    #region Partial Factory Methods
    /// <summary>
    /// Returns an unparented "New" badge: centred, colored, tilted by -5, ready for the caller to
    /// place.
    /// </summary>
    public FLabel AllocateNewLabel(string name)
    {
        FLabel label = new FLabel(name, "DefaultStyleStroke", FLoc.GetString("NewExclamation"), 48, true, true, false);
        label.Justify(FNode.Sides.CenterX, FNode.Sides.CenterY);
        label.Color = FColorNames.Get("UIBetterStat");
        label.Rotation = -5f;
        return label;
    }

    /// <summary>
    /// Returns a background sprite with an empty count label parented inside it. The label expands
    /// to fill the sprite and is not shrunk to fit, and the caller sets its text later.
    /// </summary>
    public void AllocateNewCount(string name, out FLabel label, out FSprite sprite)
    {
        sprite = new FSprite(name + ".Background", "NewCountBackground.png");
        label = new FLabel(name + ".Label", "DefaultStyleStroke", string.Empty, 36, true, true, false);
        label.Color = FColorNames.Get("UIBody");
        label.ShrinkToFitContainer(false);
        label.SetParent(sprite);
        label.ExpandToFill(sprite);
    }

    /// <summary>
    /// Shortcut for the three-argument overload with wantsFocus false.
    /// </summary>
    public FUIButton AllocateTextButton(string stringId, System.Action<FUIButton, FTouch> onRelease)
    {
        return this.AllocateTextButton(stringId, onRelease, false);
    }
    /// <summary>
    /// Builds a blue text button named "BladeButton." plus the string id. The release handler is
    /// added only when one is given.
    /// </summary>
    public FUIButton AllocateTextButton(string stringId, System.Action<FUIButton, FTouch> onRelease, bool wantsFocus)
    {
        FUIButton b = new FUIButton("BladeButton." + stringId);
        b.SetBackground("SpindleButtonBlue.png");
        b.FocusBackgroundSprite = "SpindleButtonBlue.png";
        b.NonFocusBackgroundSprite = "SpindleButtonBlue.png";
        b.SetForegroundColor(FUI.Colors.SpindleText);
        if (onRelease != null) {
            b.AddHandleRelease(onRelease);
        }
        b.WantsFocus = wantsFocus;

        string text = FLoc.GetString(stringId, true);
        // If the localized lookup comes back null or empty, the raw id is shown. For example, an
        // untranslated "Foo" shows "Foo".
        string textToUse = string.IsNullOrEmpty(text) ? stringId : text;

        b.SetText(textToUse, "DefaultStyle", 36, 0);
        return b;
    }

    public FEntityActionRepeat CreateRepeatButtonBounceAction()
    {
        // Two quick pulses to 1.1 and back, then a 0.5 second pause: 0.15 + 0.09 + 0.15 + 0.09 +
        // 0.5 = 0.98 seconds per cycle. The repeat count is -1. The action is returned without
        // being attached to any node.
        FEntityActionRepeat action = new FEntityActionRepeat(-1,
            new FEntityActionSequence(new FEntityAction[] {
                new FEntityActionTweenPropertyToFloat(0.15f, "Scale", 1.1f, GoEaseType.Linear),
                new FEntityActionTweenPropertyToFloat(0.09f, "Scale", 1f ),
                new FEntityActionTweenPropertyToFloat(0.15f, "Scale", 1.1f, GoEaseType.Linear),
                new FEntityActionTweenPropertyToFloat(0.09f, "Scale", 1f ),
                new FEntityActionDelay(0.5f)
             }));
        return action;
    }

    /// <summary>
    /// Adds a scale punch to the node and returns it. Scale is captured at call time, so each punch
    /// returns to that value even if the node is mid-tween.
    /// </summary>
    public FEntityAction CreateAndAddPunchScaleAction(FNode node, float amount, float duration, int numberPunches = 1)
    {
        float originalScale = node.Scale;
        // Splits the total time across an up and a down tween per punch. For example, 0.6 seconds
        // with three punches gives six tweens of 0.1 seconds each.
        duration /= (2 * numberPunches);

        FEntityActionSequence punchSequence = new FEntityActionSequence();
        for (int i = 0; i < numberPunches; i++)
        {
            punchSequence.AddAction(new FEntityActionTweenPropertyToFloat(duration, "Scale", originalScale + amount, GoEaseType.QuadOut));
            punchSequence.AddAction(new FEntityActionTweenPropertyToFloat(duration, "Scale", originalScale, GoEaseType.QuadIn));
        }
        // Unlike CreateRepeatButtonBounceAction, this method attaches the sequence to the node
        // itself.
        node.AddAction(punchSequence);
        return punchSequence;
    }
    #endregion
    /// <summary>
    /// Returns false while matchmaking or hosting a friendly game. With showDialog set, it also
    /// shows an error and plays the fail sound.
    /// </summary>
    public bool CanModifyAccountSettings( bool showDialog = true )
    {
        if (FApp.ServerGameManager.CurrentState == GameServerState.Matchmaking)
        {
            if ( showDialog ) {
                FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("Persona.Error.Matchmaking"), false, 2);
                FApp.SoundManager.PlaySoundSet("UIFail");
            }
            return false;
        }
        // Hosting a friendly game shows the same matchmaking message as matchmaking itself.
        if (FApp.ServerGameManager.CurrentState == GameServerState.HostingFriendlyGame)
        {
            if ( showDialog ) {
                FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("Persona.Error.Matchmaking"), false, 2);
                FApp.SoundManager.PlaySoundSet("UIFail");
            }
            return false;
        }
        return true;
    }

    /// <summary>
    /// Turns on the craftable filter and shows all cards in the collection before changing the
    /// blade's mode.
    /// </summary>
    public void HandleCraftButton()
    {
        FApp.HUD.PageCardFilterMenu.SetCraftableFilter(true);
        PageCollection.SetAllCards();
        // If the blade is already in collection mode, the mode is set again at once. Otherwise it
        // is queued through SetNextMode.
        if (PageBlade.Mode == FPageBlade.Modes.CardCollection)
        {
            PageBlade.SetMode(FPageBlade.Modes.CardCollection, true, "SpecificCollection");
        }
        else
        {
            PageBlade.SetNextMode(FPageBlade.Modes.CardCollection, "SpecificCollection");
        }
    }
}
