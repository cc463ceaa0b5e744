/*
 * Drives the rewards screen shown after a match or when a pack is opened. Callers fill it through
 * SetupDisplay, AddRewards, AddQuestUpdates and AddDetails, which sort incoming changes into
 * fields and queue States with AddNextState; the queue stays ordered by enum value. Once the page
 * is pushed, PickNextState pops the head and SetState starts it. Each Start method builds nodes
 * and chains tween actions whose last callback calls PickNextState again, so the sequence advances
 * through callbacks rather than a loop. A failsafe timer checked in HandleUpdate forces the
 * continue button on if that chain stalls, and reward card progress is found by diffing snapshots
 * taken before the rewards are granted and when the page reaches the stage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using TangoMeta;
using TangoSim;
using UnityEngine;

/// <summary>
/// The same instance is reused across showings: HandleRemovedFromStage and ClearRewards reset the
/// per-showing data so the page can be filled and pushed again.
/// </summary>
public class FPageRewards : FUIPage
{

	// --------------------
	// -   CLASS: State   -
	// --------------------

	//==================================================================
	public enum States
	//==================================================================
	{
		/// <summary>
		/// The declared order matters. AddNextState sorts queued states by their numeric value
		/// (None 0, QuickContinue 1, Intro 2 and so on up to Continue 11), so states always play in
		/// this order no matter when they were queued. SetState compares against mDarkenState using
		/// the same numbers.
		/// </summary>
		None,            // We are not running in this state. Default value.
		QuickContinue,   // Just show the continue button immedately.
		Intro,           // Play the Cast-specific intro stuff. FPageRewardSplash nodes set a satus on our behalf.
		Title,           // Slam in the title node.
		DuelChest,	     // Show the player earning duel chest awards
		WinStreak,		 // Win streak now just gives gold, split into a separate reward node
		Deck,			 // Show the player earning deck rewards.
		Loot,            // Randomly get some FGameObjectNodes.
		Details,         // Details, like "Retreat Bonus!".
		Quests,          // Show completed quests
		CardRewards,     // Card Reward Cards that have changed progress
		Continue,        // Show and enable the continue button.
	}

	// ----------------
	// -   Defaults   -
	// ----------------

	// Default parameter values.
	public static float cDefaultRewardStackMargin = 64f;

    // FPageRewardStyles are just read from xml
    public static Dictionary<string, FPageRewardsStyle> msRewardStyles = new Dictionary<string, FPageRewardsStyle>();
    /// <summary>
    /// Target y that the reward stack tweens to when CardRewards starts, lifting the row of rewards
    /// to make room for the reward card panel docked below the centre.
    /// </summary>
    public static float cRewardStackYPackDisplay = 190f;

	// ----------------
	// -   Fields     -
	// ----------------

	// State Machine stuff.
	protected float mStateTimer = 0f;
	/// <summary>
	/// State currently running, None before the first pick. SetState ignores a request for the
	/// state that is already current.
	/// </summary>
	protected States mState = States.None;
	/// <summary>
	/// States still to run, kept free of duplicates and sorted ascending by AddNextState;
	/// PickNextState always takes index 0.
	/// </summary>
	protected List<States> mNextStates = new List<States>();

	// Special styles of reward.
	protected FPageRewardsStyle mStyle = null;

	// Stuff that might go away.
	protected float mIntroDelay = 1f;
	/// <summary>
	/// When true, StartLoot shuffles end-game rewards while listing them, unless the pack being
	/// opened sets SkipRandomize. HandleRemovedFromStage resets it to true.
	/// </summary>
	protected bool mRandomizeOrder = true;

	// The main visual stuff.
	protected FNode mDialog = null;
	protected FUICollider mScreenCollider = null;

	protected bool mDarken = false;
	/// <summary>
	/// The darken backdrop fades in the first time SetState enters a state whose value is at least
	/// this one. None disables that fade, and SetupDisplay then also makes the sprite transparent.
	/// </summary>
	protected States mDarkenState = States.Intro;
	protected float mDarkenAlpha = 1.0f;
	protected FSprite mDarkenBackground = null;
	/// <summary>
	/// Keeps the darken fade to once per showing; HandleAddedToStage resets it.
	/// </summary>
	private bool mDarkenFadeInStarted = false;

    protected FVignetteNode mVignette = null;
	// Stuff that just comes and goes during the process.
	protected FGameObjectNode mIntroFX = null;
	protected FRewardTitleNode mTitleNode = null;
	protected FLabel mRewardCardTitle = null;
	protected FLabel mRewardCardInfo = null;
	protected FSlicedSprite mRewardBackground = null;
	protected FVisCard mRewardCard = null;
	protected FGameObjectNode mRewardCardFX = null;
	
	protected FUIProgressBar mRewardProgress = null;
	protected FSprite mDeckIcon = null;
	protected FLabel mRewardProgressLabel = null;

	protected FRewardRankedUpNode mRankedSeasonHighNode = null;
	protected FRewardRevealNode mDeckNode = null;
	protected FRewardDuelChestNode mDuelChestNode = null;
	protected FRewardResourceNode mGoldNode;
	protected FRewardResourceNode mGemsNode;
    protected FRewardWinStreakNode mWinStreakGoldNode;
	protected FRewardDetailsNode mDetailsNode = null;
	protected FRewardQuestNode mQuestNode = null;
	/// <summary>
	/// Row that reveal nodes are stacked into. It is built in Horizontal mode; StartLoot switches
	/// it to Fan mode and scales it to fit the screen.
	/// </summary>
	protected FNodeStack mRewardStack = null;
    /// <summary>
    /// When true, emptying mActionList in ShowNextLoot or ShowNextCardReward advances the state
    /// machine. StartLoot sets it back to true each time loot starts.
    /// </summary>
    public bool mContinueAfterActionList = true;
    /// <summary>
    /// When false, loot nodes are docked one at a time at the top right and animate away by their
    /// SoloRewardTransitionStyle instead of staying in the stacked row.
    /// </summary>
    protected bool mStackRewards = true;
	protected bool mAllowRewardCardDisplay = true;	// If false, we'll never display the reward card progress section

    protected FResourceNode mResourceNode = null;
	public FResourceNode ResourceNode
	{
		get { return mResourceNode; }
	}

	// Stuff that stays around for the whole process.
	protected List<FRewardRevealNode> mRewardNodes = new List<FRewardRevealNode>();
	/// <summary>
	/// Every land and loop effect spawned for a reward. Land effects remove themselves after 2 s;
	/// ClearRewards disposes whatever is left.
	/// </summary>
	protected List<FGameObjectNode> mLandFX = new List<FGameObjectNode>();
	protected string mTitleString = string.Empty;
	protected string mDetailsString = string.Empty;
	protected int mOldPlayerLevel = -1;
	protected int mNewPlayerLevel = -1;

	// What are we doing.
	protected TangoMeta.FMetaProtoPack mPackToOpen = null;
	/// <summary>
	/// Rewards shown as loot nodes. GetRewardsOfType and the continue-time teaching checks look
	/// only here, not at the deck, duel chest, win streak or crafting station fields.
	/// </summary>
	protected List<FMetaChange> mEndGameRewards = new List<FMetaChange>();
	protected List<TangoMeta.FMetaChangeCraftingStation> mCraftingStationReward = new List<TangoMeta.FMetaChangeCraftingStation>();
	protected List<FMetaChangeString> mQuests = new List<FMetaChangeString>();
	/// <summary>
	/// Only the first deck change passed to AddRewards lands here. Its presence also makes
	/// StartLoot hold back card rewards.
	/// </summary>
	protected FMetaChange mDeckReward = null;
	protected FMetaChange mLevelUpXPReward = null;
	protected FMetaChange mWinStreakGoldReward = null;
	protected TangoMeta.FMetaChangeDuelChest mDuelChestReward = null;
	protected TangoMeta.FMetaChangeRankedScore mRankedSeasonHighReward = null;

	// What happens on continue.
	protected FUIButton mContinueButton = null;
	protected bool mContinueButtonIdle = false;
	protected bool mContinueButtonEnabled = false;
	/// <summary>
	/// Invoked once by DoContinue and then cleared, so handlers have to be added again for each
	/// showing.
	/// </summary>
	protected event Action mContinuePressAction;
    public bool IsSeasonReward = false;
	private FUIButton mDeckEditButton = null;

	// Skipping loot actions
	protected FPageConversationDialog mTeachDialog;
	protected bool mShowStats = true;
	protected float mActionListStartTime = 0f;
	protected int mCurrentEndGameReward = -1;
	/// <summary>
	/// Ordered animations still to play during Loot or CardRewards. The head is the one running;
	/// each finished animation removes it and starts the next.
	/// </summary>
	protected List<FEntityActionDesc> mActionList = new List<FEntityActionDesc>();
	/// <summary>
	/// Only when true does a tap or the Return key fast-forward the sequence, and
	/// HandleAddedToStage then queues QuickContinue in place of Continue.
	/// </summary>
	protected bool mEnableLootSkip = false;
	protected bool mKeepTitleOnScreen = false;
	public System.Action TitleLandAction;
	/// <summary>
	/// Counts rewards that left with the Left transition, so each later one lands 200 units lower.
	/// StartLoot resets it to 0.
	/// </summary>
	protected int mNumberLeftRewards = 0;

	// Reward cards
	protected bool mHasRewardCardProgressToDisplay { get { return RewardProgressGranted() && mStyle.PackDisplay; } }
	/// <summary>
	/// Reward card progress keyed by card DBID, filled by SetupCardProgressPre before the rewards
	/// are granted.
	/// </summary>
	protected Dictionary<int, int> mRewardCardProgressPre = new Dictionary<int, int>();
	protected Dictionary<int, Dictionary<FProtoVanityCardOption, int>> mVanityCardProgressPre = new Dictionary<int, Dictionary<FProtoVanityCardOption, int>>();

	/// <summary>
	/// The matching map refilled by SetupCardProgressPost when the page reaches the stage;
	/// StartCardRewards and RewardProgressGranted diff it against the pre map.
	/// </summary>
	protected Dictionary<int, int> mRewardCardProgressPost = new Dictionary<int, int>();
	protected Dictionary<int, Dictionary<FProtoVanityCardOption, int>> mVanityCardProgressPost = new Dictionary<int, Dictionary<FProtoVanityCardOption, int>>();

	/// <summary>
	/// Feature names that FilterRewardMetaChange lets through; any other feature change is dropped
	/// from the display.
	/// </summary>
	protected string[] mFeatureChangeWhiteList;

	// Focus node support
	protected FRewardRevealNode mFocusNode = null;

	/// <summary>
	/// Rebuilt by StartCardRewards from the snapshot diff: cards that gained progress without
	/// passing their total, and cards that crossed their total in this batch.
	/// </summary>
	protected List<FRewardCardInfo> mRewardListProgress = new List<FRewardCardInfo>();
	protected List<FRewardCardInfo> mRewardListComplete = new List<FRewardCardInfo>();
	/// <summary>
	/// Static, so intro FX node names stay distinct across every showing and every instance.
	/// </summary>
	private static int introCounter = 0;

    // Quest rewards
	protected List<FQuest> mCachedQuests = new List<FQuest>();
	/// <summary>
	/// Progress of each cached quest read when CachedQuests was assigned, in the same order as that
	/// list.
	/// </summary>
	protected List<int> mCachedQuestProgress = new List<int>();

	/// <summary>
	/// Failsafe for showing continue. A positive value is a delay in seconds that HandleUpdate
	/// turns into a deadline, -0.1 means a deadline is armed, and -1 means off. Example:
	/// PickNextState sets 2 when the queue runs dry; the next update stores now plus 2 s, and if
	/// nothing has set the timer back to -1 by then, ForceShowContinue runs.
	/// </summary>
	protected float mContinueButtonFailsafeTimer = -1f;
	protected DateTime mContinueButtonFailsafeDatetime = DateTime.MinValue;

	// Is this page shown at the end of a game?
	protected bool IsEndgame
	{
		// A live VisWorld is taken to mean a match just ended; StartTitle, SetState and StartLoot
		// change layout and timing on it.
		get { return FApp.VisWorld != null; }
	}

	// ------------------
	// -    Building    -
	// ------------------

	//==============================================
	public FPageRewards(string name) : base(name)
	//==============================================
	{
		// Set some values based on constants.
		TransitionStyle = FUIPage.TransitionStyles.Fade;
		TransitionDialogInTime = 0.4f;

		// Screen Collider
		mScreenCollider = new FUICollider(Name + ".ScreenCollider", false);
		// Releases anywhere on the page reach DoSkipStep through this full-screen collider, which
		// LayoutPage docks to the screen size.
		mScreenCollider.AddSignalRelease(HandleScreenColliderRelease);
		mScreenCollider.SetParent(this);

		// Dialog Node
		mDialog = new FNode(Name + ".Dialog");
		mDialog.SetParent(this);

		//Darken Background
		mDarkenBackground = new FSprite(Name + ".DarkenBackground", "PregameBackground.png");
		mDarkenBackground.SetParent(mDialog);
		mDarkenBackground.ExpandToFill(this);

        // Vignette effect
        mVignette = new FVignetteNode(Name + ".Vignette", 10f);
		mVignette.SetParent(mDialog);
		mVignette.ExpandToFill(this);

		// RewardStack
        mRewardStack = new FNodeStack(Name + ".RewardStack", FNodeStack.Modes.Horizontal, cDefaultRewardStackMargin);
		// Fan settings only matter once StartLoot switches the stack to Fan mode.
		mRewardStack.FanDimensions = new Vector2(1920f, 64f);
		mRewardStack.FanEndRotation = 5;
		mRewardStack.FanRadius = 1000f;
		mRewardStack.SetParent(mDialog);

		// Continue Button (need to remember to set these to work with FUIPage.mScreenType.
		mContinueButton = new FUIButton(Name + ".ContinueButton");
		mContinueButton.SetBackground("SpindleButtonGreen.png");
		mContinueButton.SetForegroundColor(FColorNames.Get("UIBody"));
		mContinueButton.SetText(FLoc.GetString("GameOverContinue"), "DefaultStyleStroke", 36f, 14f);
		mContinueButton.AddHandleRelease(this.HandleContinueButton);
		mContinueButton.SetParent(mDialog);

        // Created unparented; HandleAddedToStage fills it from the HUD and TryShowResourceNode
        // slides it in after the title.
        mResourceNode = new FResourceNode(Name + ".ResourceNode", false);

		// Feature changes that are shown as rewards.
		mFeatureChangeWhiteList = new string[]{	"DetentionCampaign",
												"CouncilRescueCampaign",
												"MakingOfMaraxCampaign",
												"WispsOfWardenCampaign",
												"ChallengePack001",
												"ChallengePack002",
												"ChallengePack003",
												"ChallengePack004",
												"ChallengePack005",
												"ChallengePack006",
												"CramForExamsCampaign"
		};
	}


	//------------------
	//-    Settings    -
	//------------------
    //
	//==============================================
	public void SetPackToOpen(TangoMeta.FMetaProtoPack mpp)
	//==============================================
	{
		// The pack's BonusRewardPos and SkipRandomize shape StartLoot. HandleRemovedFromStage sets
		// it back to null.
		mPackToOpen = mpp;
	}

    public event System.Action ContinuePressAction
    {
        add
        {
            // Removing before adding keeps a delegate from being registered twice when a caller
            // subscribes on every showing.
            mContinuePressAction -= value;
            mContinuePressAction += value;
        }
        remove
        {
            mContinuePressAction -= value;
        }
    }

    public bool ShowStats
	{
		get
		{
			return mShowStats;
		}
		set
		{
			mShowStats = value;
		}
	}
    
	public bool RandomizeOrder
	{
		get
		{
			return mRandomizeOrder;
		}
		set
		{
			mRandomizeOrder = value;
		}
	}

	public bool Passthrough
	{
		get
		{
			return mScreenCollider.PassThrough;
		}
		
		set
		{
			mScreenCollider.PassThrough = value;
		}
	}

	public List<FQuest> CachedQuests
	{
		get
		{
			return mCachedQuests;
		}

		set
		{
			mCachedQuests = value;
			// Progress is read once, at assignment, from the player's current stats; later reads
			// of CachedQuestProgress return that snapshot rather than live values. AddQuestUpdates
			// also uses CachedQuests to choose which active quests to show.
			mCachedQuestProgress = mCachedQuests.Select((q) => q.GetCurrentProgress(FApp.PlayerMeta, FApp.MetaManager.GetStatsManager().PlayerStatsReadable)).ToList();
		}
	}
	public List<int> CachedQuestProgress
	{
		get
		{
			return mCachedQuestProgress;
		}
	}

	public List<T> GetRewardsOfType<T>()
	{
		// Searches only mEndGameRewards, so changes held in the deck, duel chest, win streak or
		// crafting station fields are never returned.
		return mEndGameRewards.OfType<T>().ToList();
	}

	//===============================
	public override void LayoutPage()
	//===============================
	{
		// Do base class stuff.
		base.LayoutPage();
		
		// Screen collider.
		mScreenCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size, 0f, 0f);

		// Dialog node.
		mDialog.DockInside(this, InnerDock.Center, Futile.Screen.Size, 0f, 0f);

		// Darken
		if (this.mDarken)
		{
			//if( not already a parent )
			if(!mDarkenBackground.HasParent)
			{
				// The darken sprite is parented to the page itself rather than to the dialog, and
				// moved to the bottom so everything else draws over it.
				mDarkenBackground.SetParent(this);
			}

			mDarkenBackground.MoveToBottom();
		}
		else
		{
			mDarkenBackground.Unparent();
		}

		mRewardStack.DockInside(mDialog, InnerDock.Center, 1920f, 420f, 0f, 0f);
		mContinueButton.DockInside(mDialog, InnerDock.Bottom, 448f, 96f, -48f, 16f);
		
		// Resource node.
		mResourceNode.ClearPosition();
		// Clearing first drops any y offset left by the slide tweens in TryShowResourceNode and
		// HideResourceNode before docking again.
		mResourceNode.DockInside(mDialog, InnerDock.TopLeft, FResourceNode.cResourceNodeSize, 0f, 0f);
		mResourceNode.Layout();

		// Destory Deck Edit button
		if (mDeckEditButton != null)
		{
			// Each layout pass drops the deck edit button; CheckCardReplaceFlow builds a new one
			// when StartContinue runs.
			mDeckEditButton.Unparent();
			mDeckEditButton = null;
		}

		// Done.
		this.MarkDirtyRecursive();
	}


	//===========================================
	public override void HandleAddedToStage()
	//===========================================
	{
		// Do base class stuff.
		base.HandleAddedToStage();

		// The post snapshot is taken here, so SetupCardProgressPre must run before the rewards are
		// granted and before the page is pushed. With no pre snapshot every card in the post map
		// counts as new progress.
		SetupCardProgressPost();

        FUtil.DebugLog("Rewards:");
        foreach (FMetaChange change in mEndGameRewards) 
        {
            FUtil.DebugLog("   " + change.ToString());
        }
        FUtil.DebugLog("Crafting Rewards:");
        foreach (TangoMeta.FMetaChangeCraftingStation change in mCraftingStationReward)
        {
            FUtil.DebugLog("   " + change.ToString());
        }

		Passthrough = false;

        TitleLandAction = null;

		// Update the resource node icons.

        if (mResourceNode != null && FApp.HUD.PageBlade != null && FApp.HUD.PageBlade.ResourceNode != null && FApp.PlayerMeta != null)
        {
            // Copies the label text currently shown on the HUD blade instead of reading the player
            // data, so the page starts from what the HUD displayed.
            var bladeResourceNode = FApp.HUD.PageBlade.ResourceNode;
            mResourceNode.SetDisplayGold(bladeResourceNode.GoldLabel.Text);
            mResourceNode.SetDisplayGems(bladeResourceNode.GemsLabel.Text);
            mResourceNode.SetDisplayInks(bladeResourceNode.InksLabel.Text);
            mResourceNode.SetPlayerLevel(FApp.PlayerMeta.PlayerLevel);
			mResourceNode.HandleNameChanged();
			mResourceNode.HandleGuildDetailsChanged();
			mResourceNode.HandleRankChanged();

			// Unparent the resource node and hide it for now. It will be reparented when it needs to be shown.
			if (mResourceNode.HasParent)
				mResourceNode.Unparent();
        }

		// Reset the reward stack posiiton for the intro sequence.
		mRewardStack.Position = Vector2.zero;
		
		// Layout the page contents.
		this.LayoutPage();

		// Start the first transition.
		this.TransitionIn(mDialog);

		// Starts the main state machine of the page.
		mDarkenBackground.Unparent();
		// These three start off the page: the darken fades in from SetState, the continue button
		// from StartContinue or StartQuickContinue, and the vignette returns only when Loot runs
		// at the end of a match.
		mContinueButton.Unparent();
        mVignette.Unparent();
		// Intro and the closing state are queued after the setup calls, but AddNextState sorts
		// them into place, so they still run first and last around whatever was queued before.
		this.AddNextState(States.Intro);
		if (mEnableLootSkip)
		{
			this.AddNextState(States.QuickContinue);
		}
		else
		{
			this.AddNextState(States.Continue);
		}

		// Pick out the first state to get rolling.
		mState = States.None;
		mDarkenFadeInStarted = false;
		this.PickNextState();
	}


	//=============================================
	public override void HandleRemovedFromStage()
	//=============================================
	{
		// Do base class stuff.
		base.HandleRemovedFromStage();

		// Fade Out the ambient cloud bed audio
		FApp.SoundManager.FadeOutAmbientBed(0.2f);
		SetPackToOpen(null);

		// Special Settings (should transfer this to Destroying, needs to happen before you click "Yes" to abandon the game).
		Futile.EnableCameraClearing(true);
		FApp.HUD.StopRain();

		// ClearRewards empties the queue and disposes every node it tracks, so the page can be
		// filled again for the next showing.
		this.ClearRewards();

		IsSeasonReward = false;
		// Restores defaults a caller may have changed for one showing.
		mRandomizeOrder = true;

		// Put back the new element in the HUD.
		FApp.HUD.PageBlade.SyncSpindleEntryNew(true);

		if(mTeachDialog != null)
		{
			mTeachDialog.Unparent();
			mTeachDialog.Dispose();
			mTeachDialog = null;
		}

		for(int i = 0; i < mRewardNodes.Count; i++)
		{
			mRewardNodes[i].RemoveAllActionsRecursive( true );
			mRewardNodes[i].Dispose();
		}
		mRewardNodes.Clear();
		
		if(FApp.HUD.PageQuest.OnStage)
		{
			FApp.HUD.PageQuest.CheckNewQuest();
		}
	}

	// Update for timers
	protected override void HandleUpdate()
	{
		base.HandleUpdate();
		if(mContinueButtonFailsafeTimer > 0f)
		{
			// Turns the pending delay into an absolute deadline once, then parks the timer at -0.1
			// so this branch does not re-arm it on later frames.
			mContinueButtonFailsafeDatetime = FApp.UtcNow.AddSeconds(mContinueButtonFailsafeTimer);
			mContinueButtonFailsafeTimer = -0.1f;
		}
		// Only the parked -0.1 value passes the -0.5 bound, since a positive value was converted
		// just above and -1 means off.
		if(mContinueButtonFailsafeTimer > -0.5f && FApp.UtcNow > mContinueButtonFailsafeDatetime)
		{
			ForceShowContinue();
			mContinueButtonFailsafeTimer = -1f;
		}
	}

    // -----------------
    // -   Callbacks   -
    // -----------------

	//====================================================
	protected void HandleContinueButton(FUIButton button, FTouch touch)
	//====================================================
	{
		DoContinue();
	}
	/// <summary>
	/// Shared by the continue button, the Return key and the card flow button. Returns false
	/// without doing anything else while the button is not enabled, which lets HandleInput fall
	/// back to skipping; the teaching dialog is closed even in that case.
	/// </summary>
	private bool DoContinue()
	{
		if( mTeachDialog != null )
		{
			mTeachDialog.TransitionOut();
		}
		// Adding check to prevent you from hitting duplicate continue events on an iPad
		if(!mContinueButtonEnabled)
		{
			return false;
		}

        // Play a menu sound.
        FApp.SoundManager.PlaySoundSet("UIButton");

        // Clear the page.
        if (FApp.HUD.PageBlade.OnStage)
        {
            // With the HUD blade on stage the page fades out; otherwise the app quits instead of
            // transitioning.
            this.TransitionOut(mDialog);
        }
        else
        {
            FApp.QuitGame();
        }

        // Fire off the Continue Action.
        if (mContinuePressAction != null)
        {
            this.mContinuePressAction();
            mContinuePressAction = null;
        }

		// Disabling after use is what stops a second tap from running the transition and the
		// continue action twice.
		mContinueButtonEnabled = false;

		return true;
	}

	// Adding to handle bug reporting
	protected void HandleBugButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet( "UIButton" );
		FPluginRelay.ReportBug();
	}

	//==============================================
	protected override void TransitionOut(FNode dialog)
	//==============================================
	{
		// Call into the base class.
		base.TransitionOut(dialog);

		// The darken sprite is parented to the page, not the dialog, so it gets its own 0.2 s
		// slide one screen width to the left.
		mDarkenBackground.AddAction(new FEntityActionTweenPropertyToFloat(0.2f, "x", -Futile.Screen.Width, GoEaseType.QuadIn));
	}

	// Called when SignalRelease is called on the darken panel.  Skips one step of the loot reward process if enabled
	private void DoSkipStep()
	{
		if (mEnableLootSkip)
		{
			// The loop runs at most as many times as there were queued states when the tap arrived
			// and stops once Continue is current, so one tap fast-forwards through the remaining
			// steps.
			int actionCount = mNextStates.Count;
			for (int i = 0; i < actionCount; ++i)
			{
				if (mState == States.Continue)
					break;
		
				if (mState == States.Intro)
				{
					RemoveIntroFX();
				}
				else if (mState == States.Title)
				{
					this.SkipTitle();
				}else if (mState == States.DuelChest)
				{
					this.SkipTitle();
					this.SkipDuelChest();
				}

				// The next state starts here, before the action list is stopped and cleared, so
				// animations a state such as Loot just scheduled are cut off and every reveal node
				// is finished below.
				this.PickNextState();

				for(int j = 0; j < mActionList.Count; j++)
				{
					mActionList[0].Stop();
				}

				mActionList.Clear();

				foreach (FRewardRevealNode node in this.mRewardNodes)
				{
					node.Finish();
				}
			}
		}
	}

	//============================================================
	protected void HandleScreenColliderRelease(FUICollider collider, FTouch touch)
	//============================================================
	{
		this.DoSkipStep();
	}

    //-------------------------
    //-    Setup Functions    -
    //-------------------------

    //=============================================
    public void SetupDisplay(string titleString, string styleName, bool allowRewardCardDisplay = true)
    //=============================================
    {
        // A miss is treated as null and falls back to the Good style, which InitStyles guarantees
        // exists.
        FPageRewardsStyle style = msRewardStyles.Get(styleName);
        
        if (style == null)
        {
            FUtil.WarningLog("FPageRewards.SetupDisplay was passed a style name '" + styleName + "' that could not be found in msPageRewardStyles");
            style = msRewardStyles.Get("Good");
        }

        this.SetupDisplay(titleString, style, allowRewardCardDisplay);
    }
    public void SetupDisplay(string titleString, FPageRewardsStyle style, bool allowRewardCardDisplay = true)
    {
        // Defaults: 1 s intro delay, darken on from the Intro state at full alpha with the pregame
        // backdrop tinted gray, stacked rewards, and a title that leaves the screen.
        this.SetupDisplay(titleString, style, 1f, true, States.Intro, 1f, "PregameBackground.png", FColorNames.Get("Gray"), true, false, allowRewardCardDisplay);
    }

	//==========================================================================
    public void SetupDisplay(string titleString, string styleName, float introDelay, bool darken, States darkenState, float darkenAlpha, string darkenSprite, Color darkenColor, bool stackRewards = true, bool keepTitleOnScreen = false, bool allowRewardCardDisplay = true)
    //==========================================================================
    {
        FPageRewardsStyle style = msRewardStyles.Get(styleName);

        if (style == null)
        {
            FUtil.WarningLog("FPageRewards.SetupDisplay was passed a style name '" + styleName + "' that could not be found in msPageRewardStyles");
            style = msRewardStyles.Get("Good");
        }

        this.SetupDisplay(titleString, style, introDelay, darken, darkenState, darkenAlpha, darkenSprite, darkenColor, stackRewards, keepTitleOnScreen, allowRewardCardDisplay);
    }

    /// <summary>
    /// Must run before the page is pushed, because StartIntro and StartTitle use mStyle. The Title
    /// state is queued only for a non-empty title; the other values are stored for SetState,
    /// StartTitle and StartLoot to read.
    /// </summary>
    public void SetupDisplay(string titleString, FPageRewardsStyle style, float introDelay, bool darken, States darkenState, float darkenAlpha, string darkenSprite, Color darkenColor, bool stackRewards = true, bool keepTitleOnScreen = false, bool allowRewardCardDisplay = true)
	{
        
		if (!string.IsNullOrEmpty(titleString))
		{
			mTitleString = titleString;
			this.AddNextState(States.Title);
		}
		
        mStyle = style;
		mDarken = darken;

		mIntroDelay = introDelay;
		mDarkenState = darkenState;
		mDarkenAlpha = darkenAlpha;
		mKeepTitleOnScreen = keepTitleOnScreen;

		if (!string.IsNullOrEmpty(darkenSprite) && mDarkenBackground != null)
		{
			mDarkenBackground.SetSprite(darkenSprite);
			mDarkenBackground.Color = darkenColor;
		}

		// With no darken state the sprite is made transparent here too, since SetState never
		// starts its fade.
		if (mDarkenState == States.None)
		{
			mDarkenBackground.Alpha = 0f;
		}

		mStackRewards = stackRewards;
		mAllowRewardCardDisplay = allowRewardCardDisplay;

		// Realign off the reward stack.
        mRewardStack.DockInside(mDialog, InnerDock.Center, 1920f, 420f, 0f, 0f);
        // Zeroing the position undoes the upward move that CardRewards applies to the stack in an
        // earlier showing.
        mRewardStack.Position = Vector2.zero;
    }

	// Add reward details, like "loser's bonus"
	//==================================================
	public void AddDetails( string text )
	//==================================================
	{
		// Only the last non-empty text is kept; a second call replaces it, and the Details state
		// is queued once.
		if( !String.IsNullOrEmpty( text ) )
		{
			mDetailsString = text;
			this.AddNextState( States.Details );
		}
	}

	//----------------
	//-   Rewards    -
	//----------------

	//==================================================
	public void ClearRewards()
	//==================================================
	{
		// Remove from state machine.
		mState = States.None;
		// Clears the queue and the action list before disposing nodes, leaving the state machine
		// at None with nothing to pick.
		mNextStates.Clear();
		mActionList.Clear();

		// Title.
		if (mTitleNode != null)
		{
			mTitleNode.Unparent();
			mTitleNode.Dispose();
			mTitleNode = null;
		}

		// Background
		if (mRewardBackground != null)
		{
			mRewardBackground.Unparent();
			mRewardBackground.Dispose();
			mRewardBackground = null;
		}

		if(mRewardCardTitle != null)
		{
			mRewardCardTitle.Unparent();
			mRewardCardTitle.Dispose();
			mRewardCardTitle = null;
		}

		if(mRewardCardInfo != null)
		{
			mRewardCardInfo.Unparent();
			mRewardCardInfo.Dispose();
			mRewardCardInfo = null;
		}

		if(mRewardCard != null)
		{
			mRewardCard.Unparent();
			mRewardCard.Dispose();
			mRewardCard = null;
		}

		if(mRewardCardFX != null)
		{
			mRewardCardFX.Unparent();
			mRewardCardFX.Dispose();
			mRewardCardFX = null;
		}

		if(mRewardProgress != null)
		{
			mRewardProgress.Unparent();
			mRewardProgress.Dispose();
			mRewardProgress = null;
		}

		if(mRewardProgressLabel != null)
		{
			mRewardProgressLabel.Unparent();
			mRewardProgressLabel.Dispose();
			mRewardProgressLabel = null;
		}

		if(mDeckIcon != null)
		{
			mDeckIcon.Unparent();
			mDeckIcon.Dispose();
			mDeckIcon = null;
		}

		// Deck, Gold, Gems
		if (mDeckNode != null)
		{
			mDeckNode.Unparent();
			mDeckNode.Dispose();
			mDeckNode = null;
		}

		if (mGoldNode != null)
		{
			mGoldNode.Unparent();
			mGoldNode.Dispose();
			mGoldNode = null;
		}
        if (mWinStreakGoldNode != null)
        {
            mWinStreakGoldNode.Unparent();
            mWinStreakGoldNode.Dispose();
            mWinStreakGoldNode = null;
        }
		if (mGemsNode != null)
		{
			mGemsNode.Unparent();
			mGemsNode.Dispose();
			mGemsNode = null;
		}

		// Details.
		if (mDetailsNode != null)
		{
			mDetailsNode.Unparent();
			mDetailsNode.Dispose();
			mDetailsNode = null;
		}

		// Intro fx.
		if (mIntroFX != null)
		{
			mIntroFX.Unparent();
			mIntroFX.Dispose();
			mIntroFX = null;
		}

		// Duel Chest
		if (mDuelChestNode != null)
		{
			mDuelChestNode.Unparent();
			mDuelChestNode.Dispose();
			mDuelChestNode = null;
		}

		// Quests
		if (mQuestNode != null)
		{
			mQuestNode.Unparent();
			mQuestNode.Dispose();
			mQuestNode = null;
		}

		// Ranked season high
		if (mRankedSeasonHighNode != null)
		{
			mRankedSeasonHighNode.Unparent();
			mRankedSeasonHighNode.Dispose();
			mRankedSeasonHighNode = null;
		}

		// Rewards.
		mRankedSeasonHighReward = null;
		mLevelUpXPReward = null;
		mDeckReward = null;
		mWinStreakGoldReward = null;
		// Reward holders are reset so AddRewards starts from empty next time; mQuests is replaced
		// by AddQuestUpdates instead of being cleared here.
		mEndGameRewards.Clear();
		mCraftingStationReward.Clear();
		mTitleString = string.Empty;
		mOldPlayerLevel = -1;
		mNewPlayerLevel = -1;
		mCurrentEndGameReward = -1;

		for (int i = 0; i < mRewardNodes.Count; ++i)
		{
			mRewardNodes[i].Unparent();
			mRewardNodes[i].Dispose();
		}

		mRewardNodes.Clear();
		
		for (int i = 0; i < mLandFX.Count; ++i)
		{
			mLandFX[i].Unparent();
			mLandFX[i].Dispose();
		}

		mLandFX.Clear();
	}
	/// <summary>
	/// Predicate used by AddRewards, where false drops a change from display. Bookkeeping kinds
	/// such as flags, levels, internal changes, seeds and cooldowns never show; cards and ranked
	/// score show only when earned, decks unless the verb is Delta, and features only when named in
	/// mFeatureChangeWhiteList. Any kind not matched here shows.
	/// </summary>
	protected bool FilterRewardMetaChange( FMetaChange change )
	{
		if ( change is TangoMeta.FMetaChangeNewThing )
		{
			return false;
		}

		if( change is FMetaChangeDeckCard )
		{
			return false;
		}

		if ( change is TangoMeta.FMetaChangeFlag )
		{
			return false;
		}

		if ( change is TangoMeta.FMetaChangeLevel )
		{
			return false;
		}

		if ( change is TangoMeta.FMetaChangeFlowProgress )
		{
			return false;
		}

		if ( change is TangoMeta.FMetaChangeFeature)
		{
			// Compared through the feature's string form, so whitelist entries must match those
			// names exactly.
			if ( mFeatureChangeWhiteList.Contains( ( change as TangoMeta.FMetaChangeFeature ).Feature.ToString() ) )
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		if ( change is TangoMeta.FMetaChangeInternal )
		{
			return false;
		}

		if ( change is TangoMeta.FMetaChangeRandomSeed )
		{
			return false;
		}

		if( change is TangoMeta.FMetaChangeRewardCooldown )
		{
			return false;
		}

		if ( change is TangoMeta.FMetaChangeStarterPackExpiration )
		{
			return false;
		}

		if (change is TangoMeta.FMetaChangeCard && change.Verb != MetaChangeVerb.Earn)
		{
			return false;
		}

		if( change is TangoMeta.FMetaChangeRankedScore && change.Verb != MetaChangeVerb.Earn)
		{
			return false;
		}

		if ( change is FMetaChangeDeck && change.Verb == MetaChangeVerb.Delta)
		{
			return false;
		}

		if ( change is TangoMeta.FMetaChangeFusionStation )
		{
			return false;
		}

		if ( change is TangoMeta.FMetaChangeCraftingStation )
		{
			return false;
		}

		if ( change is TangoMeta.FMetaChangeQuest )
		{
			return false;
		}

		if ( change is TangoMeta.FMetaChangeCardEarned )
		{
			return false;
		}

		if ( change is FMetaChangeVanityOptionOwned )
		{
			return false;
		}
		return true;
	}
	// Add a set of rewards to the mix.
	//=========================================
	public void AddRewards(List<FMetaChange> rewards, bool showSeals = true)
	//=========================================
	{
		// A null list is logged and ignored, leaving whatever was queued before untouched.
		if (rewards == null)
		{
			FCoreUtil.Warning("FPageRewards.AddRewards was passed a null rewards list");
			return;
		}

		// Filtering happens before the loop, so the win streak skip below counts positions in the
		// filtered list.
		rewards = rewards.Where( ( r )=> FilterRewardMetaChange( r) ).ToList();

		LogRewards( rewards );

		for (int i = 0; i < rewards.Count; ++i)
		{
			TangoMeta.FMetaChangeWinStreakGoldTrickle winStreakChange = rewards[i] as TangoMeta.FMetaChangeWinStreakGoldTrickle;
			if (winStreakChange != null)
			{
				this.AddNextState(States.WinStreak);
				this.mWinStreakGoldReward = rewards[i].DeepCopy();
                // When the win streak gives gold, the entry right after it in the filtered list is
                // skipped as well and is never shown or queued.
                if (winStreakChange.IsGivingGold)
                    i++;
				continue;
			}
			TangoMeta.FMetaChangeResource change = rewards[i] as TangoMeta.FMetaChangeResource;
			if (change != null)
			{
				// Level resources never show, and XP is hidden once the player is at the level
				// cap.
				if (change.ResourceName == "Level")
				{
					continue;
				}
				if (change.ResourceName == "XP" && FApp.PlayerMeta != null && FApp.PlayerMeta.IsAtMaxPlayerLevel())
				{
					continue;
				}
			}


			// Only the first deck change becomes the deck reward; a later one falls through to the
			// general loot branch.
			if (mDeckReward == null && rewards[i] is FMetaChangeDeck)
			{
				mDeckReward = rewards[i].DeepCopy();
				this.AddNextState(States.Deck);
			}
			else
			{
				TangoMeta.FMetaChangePlayerLevel playerLevelReward = rewards[i] as TangoMeta.FMetaChangePlayerLevel;
				if (playerLevelReward != null)
				{
					if (FApp.PlayerMeta != null && FApp.PlayerMeta.IsAtMaxPlayerLevel())
					{
						continue;
					}
					// A player level change is shown as an XP resource earn of the same quantity,
					// and is dropped entirely at the level cap.
					mEndGameRewards.Add(new TangoMeta.FMetaChangeResource(MetaChangeVerb.Earn, TangoMeta.ResourceType.XP, playerLevelReward.Quantity));
					this.AddNextState(States.Loot);
				}
				else
				{
					TangoMeta.FMetaChangeDuelChest duelChestCheck = (rewards[i] as TangoMeta.FMetaChangeDuelChest);
					// Without player data a duel chest change is treated as ordinary loot. A later
					// duel chest replaces an earlier one.
					if (FApp.PlayerMeta != null && duelChestCheck != null)
					{
						mDuelChestReward = duelChestCheck;
						this.AddNextState(States.DuelChest);
					}
					else if (rewards[i] is TangoMeta.FMetaChangeCraftingStation)
					{
						TangoMeta.FMetaChangeCraftingStation craftReward = (rewards[i] as TangoMeta.FMetaChangeCraftingStation);
						mCraftingStationReward.Add(craftReward);
						this.AddNextState(States.Loot);
					}
					else
					{
						mEndGameRewards.Add(rewards[i].DeepCopy());
						this.AddNextState(States.Loot);
					}
				}
			}
		}
	}

	//=============================
	public void AddQuestUpdates(List<FCompletedQuest> completedQuests, List<FUpdatedQuest> updatedQuests, bool addAsGeneralReward = false, bool alwaysShowQuests = false)
	//=============================
	{
		// The quest list is replaced on every call, so only the last call's quests are shown.
		mQuests = new List<FMetaChangeString>();

		if (alwaysShowQuests)
		{

			if (FApp.HUD.PageBlade != null && FApp.HUD.PageBlade.GetDailyQuestsAvailable() && FApp.PlayerMeta != null)
			{
				// mQuests was just emptied, so this takes up to MaxActiveNonWelcomeWeekQuests
				// active quests that also appear in CachedQuests, skipping null conversions and
				// repeated strings.
				if (mQuests.Count < FQuestManager.MaxActiveNonWelcomeWeekQuests)
				{

					IEnumerable<FMetaChangeString> toAdd = FApp.PlayerMeta.Quests
						.Where((q) => q.State == FQuest.States.Active && CachedQuests.Any((cQ) => cQ.Name == q.Name))
						.Select(q => ConvertQuestToString(q)).Where(sQ => sQ != null).Where(sQ => mQuests.All(q => q.String != sQ.String))
						.Take(FQuestManager.MaxActiveNonWelcomeWeekQuests - mQuests.Count);
					mQuests.AddRange(toAdd);
				}
			}
		}
		else
		{
			if (completedQuests != null)
			{
				for (int i = 0; i < completedQuests.Count; ++i)
				{
					FMetaChangeString questString = this.ConvertQuestToString(completedQuests[i]);

					if (questString == null)
					{
						continue;
					}

					mQuests.Add(questString);

					// Remove this reward from the reward pool if it's being duplicated. (Should probably do this in a way more loose than by using FMetaChange.IsSimilarTo, but that'll scale with quest rewards as we broaden them anyway.)
					if (completedQuests[i] != null)
					{
						FMetaChange duplicateReward = completedQuests[i].Reward;

						// Removes at most one matching end-game reward per completed quest, so the
						// same prize is not shown both as loot and in the quest panel.
						for (int j = 0; j < mEndGameRewards.Count; ++j)
						{
							FMetaChange reward = mEndGameRewards[j];

							if (duplicateReward.IsSimilarTo(mEndGameRewards[j]))
							{
								mEndGameRewards.RemoveAt(j);
								break;
							}
						}
					}


					// With addAsGeneralReward the quest string also becomes a loot node, in
					// addition to the quest panel.
					if (addAsGeneralReward)
					{
						mEndGameRewards.Add(questString.DeepCopy());
						this.AddNextState(States.Loot);
					}
				}
			}

			if (updatedQuests != null)
			{
				for (int i = 0; i < updatedQuests.Count; ++i)
				{
					bool found = false;

					if (completedQuests != null)
					{
						// An updated quest whose name is also in the completed list is skipped, so
						// it appears once, as completed.
						for (int j = 0; j < completedQuests.Count && !found; ++j)
						{
							if (completedQuests[j].Name == updatedQuests[i].Name)
							{
								found = true;
							}
						}
					}


					if (found)
					{
						continue;
					}

					FMetaChangeString questString = this.ConvertQuestToString(updatedQuests[i]);

					if (questString == null)
					{
						continue;
					}

					mQuests.Add(questString);

					if (addAsGeneralReward)
					{
						mEndGameRewards.Add(questString.DeepCopy());
						this.AddNextState(States.Loot);
					}
				}
			}
		}

		// Quests is queued only when something made it into the list.
		if (mQuests.Count != 0)
		{
			this.AddNextState(States.Quests);
		}
	}

	//=============================================
	public void AddFusionCollect(string cardName, int quantity)
	//=============================================
	{
		TangoMeta.FMetaChangeCard card;
		if (TangoMeta.FMetaChangeCard.Create(MetaChangeVerb.Earn, cardName, quantity, out card))
		{
			mEndGameRewards.Add(card);
		}
		// Loot is queued even when the card change could not be created; StartLoot moves on when
		// nothing is left to show.
		this.AddNextState(States.Loot);
	}

    // --------------------------
    // -   The State Machine.   -
    // --------------------------

	//=========================================
	protected void AddNextState(States newState)
	//=========================================
	{
		// Don't add a state twice.
		if (mNextStates.Contains(newState))
		{
			return;
		}

		// Find the first state whose enum value is higher than the incoming state.
		for (int i = 0; i < mNextStates.Count; ++i)
		{
			// Example: with [Intro, Loot, Continue] queued, adding Details (8) passes Loot (7),
			// stops at Continue (11), the first larger value, and is inserted before it, giving
			// [Intro, Loot, Details, Continue].
			if (mNextStates[i] > newState) 
			{
				mNextStates.Insert(i, newState);
				return;
			}
		}

		// If we get here, there is no state higher than this, so add this to the end of the list.
		mNextStates.Add(newState);
	}

    //=========================================
    public override bool HandleInput()
    //=========================================
    {
        // Return acts as continue while the button is enabled; otherwise it tries to skip, which
        // does nothing unless loot skipping is on. The key is reported as handled either way.
        if(UnityEngine.Input.GetKeyDown(KeyCode.Return))
        {
            bool doContinueResult = DoContinue();
			if(!doContinueResult)
			{
				this.DoSkipStep();
			}
			return true;
        }
        return false;
    }
	//=====================================
	protected void PickNextState()
	//=====================================
	{
		// Failsafe cancel
		mContinueButtonFailsafeTimer = -1f;

        // Log the options for debug.
        this.LogState();

        // Check if there are no states left to advance to.
        if (mNextStates.Count <= 0)
        {
            // When the queue runs dry without Continue having run, continue is started here and
            // the 2 s failsafe is armed so the player still gets a way out.
            if (!mContinueButton.OnStage && this.mState != States.Continue)
            {
                // State machine has reached end, stray off, so start continue and set a failsafe time
                this.StartContinue();
				mContinueButtonFailsafeTimer = 2f;
            }

            return;
        }

        // Pull out the next state.
        States nextState = mNextStates[0];
        mNextStates.RemoveAt(0);

        // Do the transition to that state.
        SetState(nextState);

    }

	//===============================
	public States GetState()
	//===============================
	{
		return mState;
	}

	//===================================
	public void SetState(States newState)
	//===================================
    {
		// Repeating the current state is ignored, so a duplicate pick cannot restart its
		// animations.
		if (newState == mState)
		{
			return;
		}

		switch (newState)
		{
			case States.QuickContinue:
				this.StartQuickContinue();
				break;

			case States.Intro:
				this.StartIntro();
				break;

			case States.Title:
				this.StartTitle();
				break;

			case States.DuelChest:
				this.StartDuelChest();
				break;

			case States.Quests:
				this.StartQuests();
				break;

			case States.Deck:
				this.StartDeck();
				break;

			case States.WinStreak:
				this.StartWinStreakGold();
				break;

			case States.Loot:
				this.StartLoot();
                // At the end of a match the vignette returns under the dialog's other children
                // when loot starts.
                if (IsEndgame)
                {
                    //Make the vignette flow into the rankings
                    mVignette.SetParent(mDialog);
				    mVignette.MoveToBottom();
				    mVignette.ResizeConstraintsInGraph();
                }
				break;
			case States.CardRewards:
				mContinueButtonFailsafeTimer = 2f;
				bool okToContinue = true;
				// Until the reward card announcement has been seen, continue stays hidden and the
				// failsafe is off; the teaching dialog pushed from ShowRewardInfo calls
				// PickNextState when it closes.
				if(FApp.PlayerMeta != null && !FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.RewardCardAnnounce))
				{
					// this is a teaching reward display page... don't show continue
					okToContinue = false;
					mContinueButtonFailsafeTimer = -1f;	// turn off failsafe for this
				}
				if(okToContinue)
				{
					StartContinue();
				}

				// Remove the old title
				if( mTitleNode != null )
				{
					mTitleNode.AddAction( new FEntityActionTweenPropertyToFloat( 0.25f, "Alpha", 0f, GoEaseType.Linear ) );
				}

				// Move up the rewards
				mRewardStack.AddAction(new FEntityActionSequence(
					new FEntityActionDelay(0.25f),
					new FEntityActionTweenPropertyToFloat(0.25f, "y", FPageRewards.cRewardStackYPackDisplay, GoEaseType.Linear)));

				// The panels are built after 0.5 s, the 0.25 s delay plus the 0.25 s lift of the
				// reward stack above.
				FGameUtil.DelayExecute(0.5f, this.StartCardRewards);
				break;

			case States.Details:
				this.StartDetails();
				break;

			case States.Continue:
				{
					mContinueButtonFailsafeTimer = 2f;
					this.StartContinue();
				}
				break;

		}

		// Example: with the default darkenState Intro (2), picking Intro starts the 0.25 s fade to
		// mDarkenAlpha; with darkenState Loot (7), the backdrop stays clear through the title,
		// duel chest, win streak and deck.
		if ( mDarken && mDarkenState != States.None && !mDarkenFadeInStarted && ( int )newState >= ( int )mDarkenState )
		{
			mDarkenFadeInStarted = true;
			mDarkenBackground.SetParent( this );
			mDarkenBackground.MoveToBottom();
			mDarkenBackground.Alpha = 0f;
			mDarkenBackground.Visible = true;
			mDarkenBackground.RemoveAllActions();
			mDarkenBackground.x = 0f;
			mDarkenBackground.AddAction( new FEntityActionTweenPropertyToFloat( 0.25f, "Alpha", this.mDarkenAlpha, GoEaseType.Linear ) );
		}

		// Update the state, state timer.
		mState = newState;
		mStateTimer = 0f;

    }

    // Handle the intro.
	//===========================
    protected void StartIntro()
	//===========================
	{
		// Add intro FX.
		mIntroFX = new FGameObjectNode(mStyle.IntroFX);
		FApp.SoundManager.PlaySoundSet(mStyle.IntroSoundSet);
		mIntroFX.Name = "IntroFX" + introCounter++;
		mIntroFX.SetParent(this);
		mIntroFX.MoveToBottom();
		mIntroFX.DockInside(this, InnerDock.Center, new Vector2(1f, 1f), Vector2.zero);

		// Do the intro delay.
		FEntityActionDelay actionDelay = new FEntityActionDelay(mIntroDelay, false);
		// EndIntro fires after mIntroDelay seconds and advances the state while the FX keep
		// playing.
		FEntityActionCallMethod actionMethod = new FEntityActionCallMethod(this.EndIntro, true);
		FEntityActionSequence fxSequence = new FEntityActionSequence(actionDelay, actionMethod);

		// Start intro timer.
		mIntroFX.AddAction(fxSequence);
	}

	//===========================
	protected void EndIntro()
	//===========================
	{
		this.PickNextState();

		if (mIntroFX != null)
		{
			// The FX are removed 5 s after the intro began: with the default 1 s delay the
			// remaining wait here is 4 s.
			FEntityActionSequence actionSequence = new FEntityActionSequence(new FEntityActionDelay(5f - mIntroDelay, false), new FEntityActionCallMethod(this.RemoveIntroFX, true));
			mIntroFX.AddAction(actionSequence);
		}
	}

	//===========================
	protected void RemoveIntroFX()
	//===========================
	{
		if( mIntroFX != null )
		{
			mIntroFX.Unparent();
			mIntroFX.Dispose();
			mIntroFX = null;
		}
	}

	// Show the player earning duel chest rewards
	//===========================
	protected void StartDuelChest()
	//===========================
	{
		if (FApp.PlayerMeta == null || mDuelChestReward == null )
		{
			return;
		}

		mDuelChestNode = new FRewardDuelChestNode(Name + ".DuelChestNode");
		if (!mDuelChestNode.Setup(new Vector2(300f, 420f), mDuelChestReward.DuelChestDBID, mDuelChestReward.ClampedCrystalPoints, mDuelChestReward.ClampedBonusPoints))
		{
			mDuelChestNode = null;
			return;
		}
		
		mDuelChestNode.Position1 = Vector2.zero;
		
		mDuelChestNode.Position2 = Vector2.zero;
		mDuelChestNode.SetParent(this);
		mDuelChestNode.DockInside(this, InnerDock.Top, mDuelChestNode.Size, 192f, 16f);
		mDuelChestNode.ResizeConstraintsInGraph();
		mDuelChestNode.Alpha = 0f;

		// Fade in over 0.2 s, start the chest animation and its sound, wait the node's own
		// animation length, then EndDuelChest advances the state.
		FEntityActionSequence teach = new FEntityActionSequence(
			new FEntityActionTweenPropertyToFloat(0.2f, "Alpha", 1f, GoEaseType.Linear),
			new FEntityActionCallMethod(mDuelChestNode.StartAnimation, false),
			new FEntityActionCallMethod(() => { FApp.SoundManager.PlaySoundSet("UI.PostGame.Shard"); }, false),
			new FEntityActionDelay(mDuelChestNode.AnimationDuration),
			new FEntityActionCallMethod(this.EndDuelChest, true)
			);
		mDuelChestNode.AddAction(teach);
	}
	//===========================
	protected void EndDuelChest()
	//===========================
	{
		this.PickNextState();
	}
	//===========================
	protected void SkipDuelChest()
	//===========================
	{
		if (mDuelChestNode == null)
		{
			return;
		}

		// Used by DoSkipStep; does nothing when no chest node was built.
		mDuelChestNode.Finish();
	}
	//===========================
	protected void EndRankedSeasonHigh()
	//===========================
	{
		// Advances first, then fades the ranked node out over 0.3 s and unparents it.
		this.PickNextState();

		if (mRankedSeasonHighNode != null)
		{
			FEntityActionSequence action = new FEntityActionSequence(
				new FEntityActionTweenPropertyToFloat(0.3f, "Alpha", 0f, GoEaseType.Linear),
				new FEntityActionCallMethod(() => { mRankedSeasonHighNode.Unparent(); }, true));

			mRankedSeasonHighNode.AddAction(action);
		}
	}

    // Do the title bit.
	//==========================
    protected void StartTitle()
	//==========================
    {
		// An empty title goes straight to EndTitle, which still slides the resource node in.
		if (string.IsNullOrEmpty(mTitleString))
		{
			this.EndTitle();
			return;
		}

        mTitleNode = new FRewardTitleNode(Name + ".TitleNode", mStyle);
        mTitleNode.SetParent(mDialog);

        // The title band is taller at the end of a match: 128 units against 96.
        Vector2 size = new Vector2(Futile.Screen.Width, IsEndgame ? 128 : 96);
		mTitleNode.DockInside(mDialog, InnerDock.Center, size, 0f, 0f);
        mTitleNode.Setup(size, mTitleString);
        mTitleNode.ResizeConstraintsInGraph();
        mTitleNode.Position1 = new Vector2(0f, IsEndgame ? 32 : 0f);
		// Position2 is the exit spot: its x is half a screen plus half the title's width from
		// centre, and its y sits below the resource node strip with 64 units of gap.
		mTitleNode.Position2 = new Vector2(Futile.Screen.HalfWidth + mTitleNode.Size.x / 2f, Futile.Screen.HalfHeight - mTitleNode.Size.y / 2f - FResourceNode.cResourceNodeSize.y - 64f);
  
        //
        mTitleNode.Position = mTitleNode.Position1;
        // Starting one screen width to the left of Position1 makes the first tween a slide in from
        // the left.
        mTitleNode.x -= Futile.Screen.Width;

        //
        FEntityActionSequence sequence = new FEntityActionSequence();
		if (IsEndgame)
		{
			sequence.AddAction(new FEntityActionTweenPropertyToFloat(0.4f, "x", mTitleNode.Position1.x, GoEaseType.CircOut));
			sequence.AddAction(new FEntityActionCallMethod( LandTitle, true ));
			// If the duel chest is next, EndTitle runs on the next frame so the chest starts while
			// the title is still animating, and the title holds for 4 s before leaving instead of
			// 2 s.
			if (mNextStates.Count > 0 && mNextStates[0] == States.DuelChest)
			{
				sequence.AddAction(new FEntityActionDelay(4f));
				// Keeping the title on screen only raises it to Position2's height; otherwise it
				// slides off to Position2's x.
				if (mKeepTitleOnScreen)
				{
					sequence.AddAction(new FEntityActionTweenPropertyToFloat(0.25f, "y", mTitleNode.Position2.y, GoEaseType.Linear));
				}
				else
				{
					sequence.AddAction(new FEntityActionTweenPropertyToFloat(0.4f, "x", mTitleNode.Position2.x, GoEaseType.CircIn));
				}
				FGameUtil.ExecuteNextFrame(EndTitle);
			}
			else
			{
				sequence.AddAction(new FEntityActionDelay(2f));
				if (mKeepTitleOnScreen)
				{
					sequence.AddAction(new FEntityActionTweenPropertyToFloat(0.25f, "y", mTitleNode.Position2.y, GoEaseType.Linear));
				}
				else
				{
					sequence.AddAction(new FEntityActionTweenPropertyToFloat(0.4f, "x", mTitleNode.Position2.x, GoEaseType.CircIn));
				}
				sequence.AddAction(new FEntityActionCallMethod(EndTitle, true));
			}
		}
		else
		{
			sequence.AddAction(new FEntityActionTweenPropertyToFloat(0.4f, "x", mTitleNode.Position1.x, GoEaseType.Linear));
			sequence.AddAction(new FEntityActionCallMethod(LandTitle, true));
			sequence.AddAction(new FEntityActionDelay(1f));
			// Outside a match the title rises only when some reward is waiting below it; with
			// nothing else to show it stays where it landed.
			if (mDeckReward != null || mLevelUpXPReward != null || mWinStreakGoldReward != null || mEndGameRewards.Count > 0 || mQuests.Count > 0 || mCraftingStationReward.Count > 0 || mRankedSeasonHighReward != null)
			{
				sequence.AddAction(new FEntityActionTweenPropertyToFloat(0.25f, "y", mTitleNode.Position2.y, GoEaseType.Linear));
			}
			sequence.AddAction(new FEntityActionCallMethod(EndTitle, true));
		}

		mTitleNode.AddAction(sequence);

    }
	//=============================
	protected void SkipTitle()
	//=============================
	{
		mTitleNode.StopAllActions();

		// With more states queued the title jumps to its exit spot, otherwise to its resting spot,
		// and its loop starts as if it had landed.
		if (mNextStates.Count > 0)
		{
			mTitleNode.Position = mTitleNode.Position2;
		}
		else
		{
			mTitleNode.Position = mTitleNode.Position1;
		}
		LandTitle();
	}
	//=============================
	protected void LandTitle()
	//=============================
	{
		// Start the looping part of the title animation
		if( mTitleNode != null )
		{
			mTitleNode.TurnOnLoop();
		}
        // HandleAddedToStage resets TitleLandAction to null, so callers have to set it after
        // pushing the page.
        if (TitleLandAction != null)
            TitleLandAction();
	}
	//=============================
	protected void EndTitle()
	//=============================
	{
		this.PickNextState();

        TryShowResourceNode();
    }

    // Do the Deck reward
	//=========================
	protected void StartDeck()
	//=========================
	{
		// Check to make sure we have a Deck reward to bring up
		if (FApp.PlayerMeta == null || mDeckReward == null )
		{
			// Calling EndDeck keeps the state machine moving when there is nothing to show.
			this.EndDeck();
			return;
		}
		
		mDeckNode = new FRewardRevealNode(Name + ".DeckNode");
		mDeckNode.Setup(mDeckReward, new Vector2(300f, 420f), false, false);
		mDeckNode.SetParent(mDialog);
		mDeckNode.DockInside(mDialog,InnerDock.Center, mDeckNode.Size, 0f, 0f);
		mDeckNode.ResizeConstraintsInGraph();
		mDeckNode.Scale = 2f;
		
		
		// Slam-in pattern also used for loot: scale 2 to 1 in 0.1 s, land FX, squash to 0.8 and
		// bounce back, spawn action, then EndDeck after the node's ExtraTimeNeeded.
		FEntityActionSequence teach = new FEntityActionSequence(
			new FEntityActionCallMethod(() => { FApp.SoundManager.PlaySoundSet(mDeckNode.SoundSetName); }, false),
			new FEntityActionTweenPropertyToFloat(0.1f, "Scale", 1f, GoEaseType.CircIn),
			new FEntityActionCallMethod( () => { SelectLandFX(mDeckNode); }, false ),
			new FEntityActionTweenPropertyToFloat(0.05f, "Scale", 0.8f, GoEaseType.Linear),
			new FEntityActionTweenPropertyToFloat(0.075f, "Scale", 1f, GoEaseType.BackOut),
			new FEntityActionCallMethod( mDeckNode.DoSpawnAction, true ),
			new FEntityActionCallMethod(() => { FGameUtil.DelayExecute(mDeckNode.ExtraTimeNeeded, EndDeck); }, true));
		mDeckNode.AddAction(teach);
    }

    // Handle the end of the deck reward
    //=========================
    protected void EndDeck()
    //=========================
    {
        if (mDeckNode != null)
        {
            //Fade out the deck so we can show the remaining goodies and story
            if (mNextStates.Contains(States.Loot) || mNextStates.Contains(States.Quests))
            {
                // The deck fades only when loot or quests follow; otherwise it stays on screen.
                FEntityActionSequence sequence = new FEntityActionSequence(
				new FEntityActionTweenPropertyToFloat(0.3f, "Alpha", 0f, GoEaseType.Linear),
				new FEntityActionCallMethod(() => { mDeckNode.Unparent(); }, true));

			    mDeckNode.AddAction(sequence);
            }
            
        }
        
        this.PickNextState();
    }


    // Do the Win Streak Gold reward
	//=========================
    protected void StartWinStreakGold()
	//=========================
	{
		FMetaChangeWinStreakGoldTrickle change = mWinStreakGoldReward as FMetaChangeWinStreakGoldTrickle;

		if (FApp.PlayerMeta == null || mWinStreakGoldReward == null || change == null)
		{
			EndWinStreakGold();
			return;
		}

        mWinStreakGoldNode = new FRewardWinStreakNode(Name + ".WinStreakGoldNode");
        // A Setup failure skips straight to EndWinStreakGold.
        if (!mWinStreakGoldNode.Setup(new Vector2(256f, 256f), "Gold", change.WinStreak, change.IsGivingGold, change.NextGoldReward))
        {
            mWinStreakGoldNode = null;
            EndWinStreakGold();
            return;
        }

        

        mWinStreakGoldNode.SetParent(mDialog);
        mWinStreakGoldNode.DockInside(mDialog, InnerDock.Center, mWinStreakGoldNode.Size, 0f, 0f);
        mWinStreakGoldNode.ResizeConstraintsInGraph();
        mWinStreakGoldNode.Scale = 2f;

        FEntityActionSequence sequence = new FEntityActionSequence(
            new FEntityActionTweenPropertyToFloat(0.15f, "Scale", 1f, GoEaseType.Linear),
            new FEntityActionCallMethod(LandWinStreakGold, true));
        mWinStreakGoldNode.AddAction(sequence);

		// Add the reward to the list
		FRewardRevealNode node = new FRewardRevealNode(Name + ".WinStreakGoldNode");
		node.Setup(mWinStreakGoldReward, FRewardRevealNode.cDefaultRewardNodeSize, false, false);
		mRewardNodes.Add(node);
		mRewardStack.StackChild(node, node.Size, new Vector2());

    }
    
    //=========================
    protected void LandWinStreakGold()
	//=========================
    {
		if (mWinStreakGoldNode != null)
		{
			FEntityActionSequence sequence = new FEntityActionSequence(
				new FEntityActionDelay(1.25f),
				new FEntityActionCallMethod(() => { 
					// After 1.25 s the streak node drains and calls EndWinStreakGold when it
					// finishes.
					mWinStreakGoldNode.StartDrain(EndWinStreakGold);
				}, true));
			mWinStreakGoldNode.AddAction(sequence);
		}
		else
		{
			EndWinStreakGold();
		}
    }

    // Handle the end of the win streak gold reward
    //=========================
    protected void EndWinStreakGold()
	//=========================
    {
        this.PickNextState();
    }

	// Start the Quest portion
	//=========================
	protected void StartQuests()
	//=========================
	{
		// Check to make sure we have a quest(s) reward+
		if ( FApp.PlayerMeta == null || mQuests == null || mQuests.Count == 0 )
		{
			return;
		}
		
		mQuestNode = new FRewardQuestNode( Name + ".QuestNode" );
		
		if( !mQuestNode.Setup( new Vector2( 368f, 260f ), mQuests ) )
		{
			mQuestNode = null;
			return;
		}
		
		mQuestNode.Position1 = Vector2.zero;
		mQuestNode.Position2 = Vector2.zero;
		mQuestNode.SetParent( this );
		// Docked just above the continue button, 24 units up.
		mQuestNode.DockOutside( mContinueButton, OuterDock.Top, mQuestNode.Size, 0f, 24f );
		mQuestNode.ResizeConstraintsInGraph();
		

		FEntityActionSequence teach = new FEntityActionSequence(
			new FEntityActionCallMethod( mQuestNode.StartAnimation, false ), 
			new FEntityActionDelay( mQuestNode.AnimationDuration ), 
			new FEntityActionCallMethod( EndQuests, true ) 
		);
		
		mQuestNode.AddAction( teach );

		// Quests get a 4 s failsafe instead of the 2 s used elsewhere.
		mContinueButtonFailsafeTimer = 4f;
    }

    // Handle the end of the quest reward
    //=========================
    protected void EndQuests()
	//=========================
    {
		this.PickNextState();
	}

	// Clear All Widges & skip to continue
	//=================================
	protected void ClearWidgets()
	//=================================
	{
		// try and animate them?  also handle the fx
		foreach (FRewardRevealNode node in mRewardNodes)
		{
			// Each node shrinks over 0.3 to 0.5 s; the 0.6 s delay below outlasts the longest one.
			node.AddAction(new FEntityActionTweenPropertyToFloat(0.4f + FRandom.Generic.RangeFloat(-0.1f, 0.1f), "Scale", 0f, GoEaseType.BackIn));
			node.RemoveFX();
		}

		FEntityActionSequence sequence = new FEntityActionSequence(
			new FEntityActionDelay(0.6f),
			new FEntityActionCallMethod(() =>
			{
				mRewardNodes.Clear();
				mRewardStack.ClearStack();
				this.PickNextState();
				// When nothing or only Continue remains, the current state is not Quests and no
				// end-game rewards are left, the continue button is enabled and pressed on the
				// player's behalf.
				if (mNextStates.Count == 0 || (mNextStates.Count == 1 && mNextStates[0] == States.Continue && this.mState != States.Quests))
				{
					if (mEndGameRewards.Count == 0)
					{
						this.mContinueButtonEnabled = true;
						this.HandleContinueButton(null, new FTouch());
					}
				}
			}, false)
		);

		this.AddAction(sequence);

		if (mDetailsNode != null && mDetailsNode.OnStage)
		{
			mDetailsNode.AddAction(new FEntityActionSequence(
				new FEntityActionSpawn(new FEntityAction[]
					{
						new FEntityActionTweenPropertyToFloat(0.2f, "y", mDetailsNode.Position1.y, GoEaseType.BackInOut),
					})));
		}
	}

	// Convert a completed quest into a string readable by the player
	//==================================================
	protected FMetaChangeString ConvertQuestToString( object questObj )
	//==================================================
	{
		// Example: a finished FQuest named Q whose reward quantity is 50 becomes key
		// QuestComplete.Q with value 50; an unfinished one becomes QuestProgress.Q with its
		// current progress. Any other object, or an FUpdatedQuest when there is no player data,
		// gives null.
		FMetaChangeString returnString = null;
		if( questObj is FQuest )
		{
			FQuest quest = questObj as FQuest;

			// Get the quest key
			string key =  (quest.Complete ? "QuestComplete" : "QuestProgress") + "." + quest.Name ;

			int value = quest.Complete ? quest.Quest.Reward.Quantity : quest.GetCurrentProgress(FApp.PlayerMeta, FApp.MetaManager.GetStatsManager().PlayerStatsReadable);

			returnString = new FMetaChangeString( key, value );

			return returnString;
		}

		else if( questObj is FCompletedQuest )
		{
			FCompletedQuest cQuest = questObj as FCompletedQuest;

			string key =  "QuestComplete" + "." + cQuest.Name ;

			returnString = new FMetaChangeString( key, cQuest.Reward.Quantity );

			return returnString;
		}

		else if(FApp.PlayerMeta != null && questObj is FUpdatedQuest)
		{
			FUpdatedQuest uQuest = questObj as FUpdatedQuest;

			// If this quest was complete, do not count it as updated.
			if( !FApp.PlayerMeta.Quests.HasQuest( uQuest.Name ) )
			{
				return null;
			}

			FQuest quest = FApp.PlayerMeta.Quests[uQuest.Name];

			// Get the quest key
			string key =   "QuestProgress" + "." + quest.Name ;

			int value = quest.GetCurrentProgress(FApp.PlayerMeta, FApp.MetaManager.GetStatsManager().PlayerStatsReadable);

			returnString = new FMetaChangeString( key, value );

			return returnString;
		}
		return null;
	}
	
	// Do the Loot reward
	//==========================
	protected void StartLoot()
	//==========================
	{
		// Loot: Get all the rewards into a list that will be used to place the fx
		if (mEndGameRewards.Count <= 0 && mCraftingStationReward.Count <= 0)
		{
			this.PickNextState();
			return;
		}

		// Get the end-game rewards
		List<FMetaChange> endGameRewards = new List<FMetaChange>();

		for (int i = 0; i < mEndGameRewards.Count; ++i)
		{
			TangoMeta.FMetaChangeCard card = mEndGameRewards[i] as TangoMeta.FMetaChangeCard;
			if (card != null && mDeckReward != null)
			{
				// Make sure we do not get a card reward unless it should have another one.
				continue;
			}

			// Each reward after the first is inserted at a random index from 0 to the current
			// count minus one, so it always lands ahead of at least one earlier item. Example:
			// with [A, B] built, C goes to index 0 or 1, never after B.
			if (mRandomizeOrder && endGameRewards.Count > 0 && (mPackToOpen == null || !mPackToOpen.SkipRandomize))
			{
				int randomSpot = FRandom.Generic.RangeIntExclusive( 0, ( endGameRewards.Count ) );

				endGameRewards.Insert( randomSpot, mEndGameRewards[i] );
			}
			else
			{
				endGameRewards.Add( mEndGameRewards[i] );
			}
		}

		// Crafting station rewards always go last, unshuffled.
		for (int i = 0; i < mCraftingStationReward.Count; ++i)
		{
			TangoMeta.FMetaChangeCraftingStation item = mCraftingStationReward[i];
			endGameRewards.Add(item);
		}

		mActionList.Clear();

		// Set up the reward stack mode to the the bottomless stack
		mRewardStack.SetMode(FNodeStack.Modes.Fan);
		mContinueButtonFailsafeTimer = 2f;

		// Determine the loot position
		int bonusPosition = int.MaxValue;
		// Example: BonusRewardPos 3 becomes index 2, so the third reward onward shows seals; with
		// no pack or a value below 1, none do.
		if (mPackToOpen != null && mPackToOpen.BonusRewardPos >= 1)
			bonusPosition = mPackToOpen.BonusRewardPos - 1;	// 1 based to 0 based

		// Build the rewards
		mNumberLeftRewards = 0;
		float rewardStackWidth = 0f;
		for (int i = 0; i < endGameRewards.Count; ++i)
		{
			// Do we show a random locked seal?
			bool showSeals = i >= bonusPosition;

			FRewardRevealNode node = new FRewardRevealNode(Name + ".RewardNode." + i);
			node.Setup(endGameRewards[i], FRewardRevealNode.cDefaultRewardNodeSize, showSeals, false);
			// Nodes whose Mode is None are blank and are simply not kept, adding no width and no
			// animation.
			if(node.Mode != FRewardRevealNode.Modes.None)
			{
				node.HandlePressAction = this.HandleLootPress;
				mRewardNodes.Add(node);
				
				if(mStackRewards) 
				{
					mRewardStack.StackChild(node, node.Size);
				}
				else 
				{
					node.SetParent(mDialog);
					node.DockInside(mDialog, InnerDock.TopRight, node.Size, 0, 32);
				}
				// Each reward adds its animation length to the 2 s failsafe, so the continue
				// button is not forced on while rewards are still landing.
				mContinueButtonFailsafeTimer += ScheduleRewardAnimation(node, 0.175f);
				
				// The width is the sum of node widths plus one 64-unit margin between each pair,
				// used below to fit the row to the screen.
				rewardStackWidth += ( rewardStackWidth > 0f ) ? cDefaultRewardStackMargin : 0;
				rewardStackWidth += node.Size.x;
			}
		}

		// Handle the case where every reward was blank (just skip to the next state)
		if(mRewardNodes.Count == 0)
		{
			this.PickNextState();
			return;
		}
		// Resize the reward stack to fit the screen better if necessary.
		if (mStackRewards && rewardStackWidth > 0f)
		{
			// Example: a 2400-wide row on a 1920-wide screen gives 0.8, which caps the desired
			// 1.2; a widescreen with four or fewer children takes 0.85 of that, 0.68, and off
			// mobile the result is min(0.82, 0.68 × 0.975), about 0.663.
			float screenScale = Futile.Screen.Width / rewardStackWidth;
			float desiredScale = 1.2f;
			if(FApp.OnMobileSmallScreen()) desiredScale = 1.5f;
			float scale = desiredScale;
			if (scale > screenScale) 
			{
				scale = screenScale;
			}
			//adjusting to wide screens so it fits better
			bool isWide = false;
			if (Futile.Screen.IsWidescreen && mRewardStack.GetChildCount() <= 4)
			{
				isWide = true;
			}

			//iPad air is screwed...  we disagree with it's ScreenProperties so we hardcode
			bool vWide = FApp.OnVeryWideScreen();

			if (vWide || isWide)
			{
				scale *= 0.85f;
			}
			if (!FApp.OnMobile())
			{
				scale = Math.Min(0.82f, scale * 0.975f);
			}
			mRewardStack.Scale = scale;	
		}
		
		this.mContinueAfterActionList = true;
		this.mActionListStartTime = Time.timeSinceLevelLoad;
		// Only the first animation is started; each one ends by calling ShowNextLoot, which starts
		// the next.
		this.mActionList[0].Start();

		this.MarkDirtyRecursive();
    }

	// Handle loot press to reveal card details
	//============================================================
	public void HandleLootPress(FMetaChange loot, FRewardRevealNode lootNode)
	//============================================================
	{
		// Enlarge card
		mFocusNode = null;
		MetaChangeEntity entity = loot.Entity;
		// Only card rewards can be focused for a popup.
		if( entity == MetaChangeEntity.Card )
		{
			mFocusNode = lootNode;
		}
		if (mFocusNode != null && null != mFocusNode.BodyCard && null != mFocusNode.BodyCard.SimProtoCard)
		{
			Vector2 center = mFocusNode.Position;
			Vector2? newPosition = null;
			bool autoClose = true;
			if(!FApp.OnMobile())
			{
				newPosition = mFocusNode.Position * mRewardStack.Scale;
				// Off mobile the popup position is the node position scaled by the stack; past x
				// 300, autoClose is passed as false.
				if(newPosition.Value.x > 300)
				{	// off screen so don't autoclose
					autoClose = false;
				}
			}
			ShowPopupCard(mFocusNode.BodyCard.SimProtoCard, newPosition, center, autoClose);
		}
	}
	// Scale up selected so we know which reward should be enlarged
	//======================================
    protected void SetSelectedReward(FNode node)
	//======================================
    {
		node.StopAllActions();
        FUtil.DebugLog("highlight");

        // Stops any running tween, draws the node above its siblings and grows it to 1.4 over 0.2
        // s.
        FEntityActionTweenPropertyToFloat scaleTween = new FEntityActionTweenPropertyToFloat(0.2f, "Scale", 1.4f, GoEaseType.CircInOut);
        node.MoveToTop();
        node.AddAction(scaleTween);
    }
	//=========================================
    protected void UnsetSelectedReward(FNode node)
	//=========================================
    {
		node.StopAllActions();
        FUtil.DebugLog("unhighlight");

        FEntityActionTweenPropertyToFloat scaleTween = new FEntityActionTweenPropertyToFloat(0.2f, "Scale", 1f, GoEaseType.CircInOut);
        node.AddAction(scaleTween);
    }

    // Schedule the animation for the reward.
	//======================================================================================
    protected float ScheduleRewardAnimation(FRewardRevealNode node, float delay)
	//======================================================================================
    {
		// The 0.225 s is the sum of the three scale tweens below (0.1 + 0.05 + 0.075). Example:
		// with StartLoot's 0.175 delay and no extra time, a stacked node reports 0.4 s; a solo
		// node adds 1.5 s more.
		float returnValue = 0.225f + delay + node.ExtraTimeNeeded;

        // Hidden until its sequence starts, so queued rewards do not show before their turn.
        node.Visible = false;
		float bonusYPosition = node.Size.y * 2;
		node.Scale = 2f;
        FEntityActionSequence teach = new FEntityActionSequence();
		teach.AddAction(new FEntityActionCallMethod(() => { node.Visible = true; FApp.SoundManager.PlaySoundSet(node.SoundSetName); }, false));
        teach.AddAction(new FEntityActionDelay(delay));
        teach.AddAction(new FEntityActionTweenPropertyToFloat(0.1f, "Scale", 1f, GoEaseType.CircIn));
        teach.AddAction( new FEntityActionCallMethod( () => { SelectLandFX(node); }, false ) );
        teach.AddAction(new FEntityActionTweenPropertyToFloat(0.05f, "Scale", 0.8f, GoEaseType.Linear));
        teach.AddAction(new FEntityActionTweenPropertyToFloat(0.075f, "Scale", 1f, GoEaseType.BackOut));
		teach.AddAction(new FEntityActionCallMethod(node.DoSpawnAction, true));

		if(mStackRewards)
		{
			// Stacked nodes stay put, and the next reward starts after this node's
			// ExtraTimeNeeded.
			teach.AddAction(new FEntityActionCallMethod(() => { FGameUtil.DelayExecute(node.ExtraTimeNeeded, ShowNextLoot); }, true));
		}
		else
		{
			float delayTime = 1.5f;
			teach.AddAction(new FEntityActionDelay(node.ExtraTimeNeeded));
			teach.AddAction(new FEntityActionDelay(delayTime));
			switch(node.SoloRewardTransitionStyle)
			{
				case FUIPage.TransitionStyles.Bottom:
					// Bottom drops the node by twice its height.
					teach.AddAction(new FEntityActionTweenPropertyByFloat(0.25f, "y", -bonusYPosition, GoEaseType.CircIn));
					break;
				case FUIPage.TransitionStyles.Left:
					// Left flies the node toward the left edge at half scale; each earlier Left
					// reward lowers the target by 200 units, so they form a column.
					teach.AddAction(new FEntityActionSpawn(new FEntityAction[]
						{
							new FEntityActionTweenPropertyByFloat(0.25f, "y", Futile.Screen.HalfHeight * 1.25f - mNumberLeftRewards * 200, GoEaseType.Linear), 
							new FEntityActionTweenPropertyByFloat(0.25f, "x", -Futile.Screen.HalfWidth + 100f + FApp.GetIPhoneXCornerOffset(), GoEaseType.QuadIn),
							new FEntityActionTweenPropertyToFloat(0.25f, "Scale", 0.5f, GoEaseType.BackIn)
						}));
					mNumberLeftRewards++;
					break;
				case FUIPage.TransitionStyles.Fade:
					teach.AddAction(new FEntityActionSpawn(new FEntityAction[]
					{
						new FEntityActionTweenPropertyByFloat(0.25f, "y", 100, GoEaseType.Linear), 
						new FEntityActionTweenPropertyToFloat(0.25f, "Scale", 1.25f, GoEaseType.CircOut),
						new FEntityActionTweenPropertyToFloat(0.25f, "Alpha", 0f, GoEaseType.QuadIn),
					}));
					break;
				case FUIPage.TransitionStyles.None:
					break;
				default:
					break;
			}
			teach.AddAction(new FEntityActionDelay(0.25f));
			teach.AddAction(new FEntityActionCallMethod(ShowNextLoot, true));
			returnValue += delayTime;
		}
		// Queued rather than started; StartLoot starts the head and ShowNextLoot the rest.
		mActionList.Add(new FEntityActionDesc() { Node = node, Action = teach });

		return returnValue;
    }

	// Handle the reward cards
	//=========================
	protected void StartCardRewards()
	//=========================
	{
		mRewardListComplete.Clear();
		mRewardListProgress.Clear();

		string debugString = "=======   Reward values   ======\n";

		foreach( KeyValuePair<int, int> entry in mRewardCardProgressPost )
		{
			// Make sure the card we're looking at is a current reward card
			TangoSim.FSimProtoCard protoCard = TangoSim.FSimProtoCardManager.GetProtoCardByDBID( entry.Key );

			if( protoCard == null )
			{
				continue;
			}

			FProtoRewardCard rewardCard = FMeta.MetaCardManager.GetRewardCard( protoCard );

			if( rewardCard == null )
			{
				continue;
			}

			FProtoRewardCardLevel level = null;

			if( FApp.PlayerMeta != null )
			{
				level = FApp.PlayerMeta.GetCardRewardAvailable( rewardCard );
			}

			if( level == null )
			{
				continue;
			}

			TangoMeta.FMetaRequirementData requirementData = new TangoMeta.FMetaRequirementData() 
			{ 
				PlayerMeta = FApp.PlayerMeta, 
				PlayerStats = FApp.MetaManager.GetStatsManager() != null ? FApp.MetaManager.GetStatsManager().PlayerStatsReadable : null
			};
			
			int progressAdded = 0;

			// Determine the amount added
			if( mRewardCardProgressPre.ContainsKey( entry.Key ) )
			{
				// Progress gained is post minus pre, or the whole post value for a card missing
				// from the pre snapshot.
				progressAdded = entry.Value - mRewardCardProgressPre[entry.Key];
			}
			else 
			{
				progressAdded = entry.Value;
			}

			if( progressAdded > 0 )
			{
				int rewardProgress = 0;
				int rewardTotal = 0;

				if ( level.GetProgressInfo( requirementData, out rewardProgress, out rewardTotal ) )
				{
					// Skips cards that were already past their total before this batch. Example:
					// total 10, progress 15, added 3 means 12 before, so it is skipped.
					if(rewardProgress >= rewardTotal && rewardProgress - progressAdded > rewardTotal) continue;
				}

				FRewardCardInfo rewardInfo = new FRewardCardInfo();

				rewardInfo.mCard = protoCard;
				rewardInfo.mAddedProgress = progressAdded;
				rewardInfo.mCurProgress = rewardProgress;
				rewardInfo.mTotalNeeded = rewardTotal;

                // Example: total 10, before 8, added 3 gives progress 11; 11 − 10 = 1 is less than
                // 3, so the card crossed its total now and goes to the complete list. Progress
                // exactly equal to the total goes to the progress list.
                if ( rewardProgress > rewardTotal )
                {
                    // only add a reward that is new
                    if ( rewardProgress - rewardTotal < progressAdded )
                    {
                        mRewardListComplete.Add( rewardInfo );
                    }
                }
                else
                {
                    mRewardListProgress.Add( rewardInfo );
                }
			}
		}

		bool created = false;
		// One card is shown per pass: a random newly completed card if there is one, otherwise a
		// random card still in progress.
		if( mRewardListComplete.Count > 0 )
		{
			// create a random funnel for the cards that are complete
			int index = FRandom.Generic.RangeIntExclusive( 0, mRewardListComplete.Count );
            FRewardCardInfo rewardInfo = mRewardListComplete[ index ];
            if( rewardInfo.mCard == null )
			{
				debugString += "Got a bad card in RewardCardInfo Complete list\n";
            }
            else if ( rewardInfo.mCurProgress - rewardInfo.mAddedProgress > rewardInfo.mTotalNeeded )
            {
                debugString += rewardInfo.mCard.Name + " was previously ready - ignoring - remind to collect??\n";
            }
            else if( rewardInfo.mCurProgress >= rewardInfo.mTotalNeeded )
			{
                debugString += rewardInfo.mCard.Name + " is ready to Collect!!! with gained progress = " + rewardInfo.mAddedProgress + "  rewardProgress = " + rewardInfo.mCurProgress + "  rewardTotal = " + rewardInfo.mTotalNeeded + "\n";
			}
			else
			{
                debugString += rewardInfo.mCard.Name + " why is this in the complete list????   rewardProgress = " + rewardInfo.mCurProgress + "  rewardTotal = " + rewardInfo.mTotalNeeded + "\n";
			}

			SetupRewardAnimation( rewardInfo );
			created = true;
		}
		if( !created && mRewardListProgress.Count > 0)
		{
			int index = FRandom.Generic.RangeIntExclusive( 0, mRewardListProgress.Count );
			FRewardCardInfo rewardInfo = mRewardListProgress[ index ];
			if ( rewardInfo.mCard == null )
			{
				debugString += "Got a bad card in RewardCardInfo Progress list\n";
			}
			else if ( rewardInfo.mCurProgress >= rewardInfo.mTotalNeeded )
			{
				debugString += rewardInfo.mCard.Name + " is ready to Collect!   why is it in the Progress list????\n";
			}
			else 
			{
				debugString += rewardInfo.mCard.Name + " has gained progress = " + rewardInfo.mAddedProgress + "  rewardProgress = " + rewardInfo.mCurProgress + "  rewardTotal = " + rewardInfo.mTotalNeeded + "\n";
			}
			SetupRewardAnimation( rewardInfo );
		}

		if(mRewardListComplete.Count <= 0 && mRewardListProgress.Count <= 0) 
		{
			PickNextState();
			return;
		}

		if (mActionList.Count > 0)
		{
			// Starting the head runs ShowRewardInfo for the chosen card.
			mActionList[0].Start();
		}
	}

	//================================================
	protected void SetupRewardAnimation( FRewardCardInfo info )
	//================================================
	{
		FEntityActionSequence action = new FEntityActionSequence(
            new FEntityActionCallMethod(() => { ShowRewardInfo( info ); }, false)
			);
        
		// Keeps completed cards at the front and orders in-progress cards by progress fraction,
		// highest first; entries that are not reward card descriptions count as 0. Example: a card
		// at 6 of 10 (0.6) goes ahead of one at 3 of 10 (0.3).
		if (mActionList.Count <= 0)
		{
			mActionList.Add(new FEntityActionRewardCardDesc() { Node = this, RewardCardInfo = info, Action = action });
		}
        else if (info.mCurProgress >= info.mTotalNeeded)
        {
            //Put new rewards first before progress rewards
            mActionList.Insert(0, new FEntityActionRewardCardDesc() { Node = this, RewardCardInfo = info, Action = action });
        }
		else 
		{
			bool inserted = false;
			for(int i = 0; i < mActionList.Count; i++)
			{
				float current = 0f;

				if(info.mTotalNeeded > 0)
				{
					current = (float)info.mCurProgress / (float)info.mTotalNeeded;
				}

				FEntityActionRewardCardDesc desc = mActionList[i] as FEntityActionRewardCardDesc;
				float desired = 0f;

				if(desc != null)
				{
					if(desc.RewardCardInfo.mTotalNeeded > 0)
					{
						desired = (float)desc.RewardCardInfo.mCurProgress / (float)desc.RewardCardInfo.mTotalNeeded;
					}
				}

				if(current > desired)
				{
					inserted = true;
					mActionList.Insert( i, new FEntityActionRewardCardDesc() { Node = this, RewardCardInfo = info, Action = action } );
					break;
				}
			}
			if(!inserted)
			{
				mActionList.Add( new FEntityActionRewardCardDesc() { Node = this, RewardCardInfo = info, Action = action } );
			}
		}
		
	}

	//================================================
	protected void ShowRewardInfo( FRewardCardInfo info )
	//================================================
	{
		// With no card or no faction the panel is skipped by advancing the state.
		if( info.mCard == null ) 
		{
			PickNextState();
			return;
		}
		TangoSim.FSimFaction faction = TangoSim.FSimFactionManager.GetFactionByDBID(info.mCard.FactionID);
		if( faction == null )
		{
			PickNextState();
			return;
		}

		// The panel nodes other than the card FX are created once and reused; later calls refresh
		// their contents and replay the fly-ins.
		if( mRewardBackground == null )
		{
			mRewardBackground = new FSlicedSprite( Name + ".RewardBackground", "WhiteSquare.png", -1f );
			mRewardBackground.SetParent(mDialog);
            mRewardBackground.Color = FUtil.FromHex(Color, "6887cc");
            mRewardBackground.Alpha = 0.7f;
			
		}
		mRewardBackground.DockInside( mDialog, InnerDock.Center, Futile.Screen.Width, 255f, 0f, -272f );
		mRewardBackground.MoveToBottom();
        mRewardStack.MoveToBottom();

        float initialCardScale = 1f;
		if( mRewardCard == null )
		{
            if (!FApp.OnMobile()){
                initialCardScale = 0.9f;
            }

			mRewardCard = new FVisCard( Name + ".RewardCard" );
			mRewardCard.SetParent(mDialog);
			mRewardCard.SetDetailMode( FVisCard.DetailModes.Full );
			mRewardCard.Layout();
			mRewardCard.DockInside( mDialog, InnerDock.Center, mRewardCard.Size, -550f, -272f );
            mRewardCard.Scale = initialCardScale;
			mRewardCard.Rotation = -10f;
		}
		mRewardCard.SetSimProtoCard( null, info.mCard );

		if( info.mCard.IsTag( "SummonCard" ) )
		{
			mRewardCardFX = new FGameObjectNode( "Prefabs/UI/FXRewardCardUnit" );
		}
		else if( info.mCard.IsTag( "SpellCard" ) )
		{
			mRewardCardFX = new FGameObjectNode( "Prefabs/UI/FXRewardCardSpell" );
		}
		else if( info.mCard.IsTag( "PowerCard" ) )
		{
			mRewardCardFX = new FGameObjectNode( "Prefabs/UI/FXRewardCardPower" );
		}
		else if( info.mCard.IsTag( "GearCard" ) )
		{
			mRewardCardFX = new FGameObjectNode( "Prefabs/UI/FXRewardCardGear" );
		}

		// Only the four tagged card types get an effect. Any other card leaves mRewardCardFX null
		// and shows no effect.
		if( mRewardCardFX != null )
		{
			mRewardCardFX.GameObj.transform.Rotate( Vector3.up, 180f);
			mRewardCardFX.SetParent( mRewardCard );
			// The FX size is 1.2 divided by the card's width relative to the full-detail card
			// width. Example: a card twice the full-detail width gets 0.6.
			mRewardCardFX.DockInside( mRewardCard, InnerDock.Center, new Vector2(1.2f, 1.2f)/(mRewardCard.Size.x / FVisCard.cSizeFullDetails.x), 0f, 58f );
			mRewardCardFX.Rotation = 20f;
			mRewardCardFX.MoveToTop();
		}

		if( mRewardCardTitle == null )
		{
			mRewardCardTitle = new FLabel( Name + ".TitleNode", "DefaultStyleStroke", string.Empty, 72f, true, true );
			mRewardCardTitle.SetParent( mDialog );
			mRewardCardTitle.DockInside( mDialog, InnerDock.Center, 900f, 96f, 100f, -196f );
			mRewardCardTitle.ResizeConstraintsInGraph();
			mRewardCardTitle.Color = FUI.Colors.UITitle;
        }

		if( mRewardCardInfo == null )
		{
            mRewardCardInfo = new FLabel(Name + ".RewardCardInfo", "DefaultStyleLightStroke", string.Empty, 48f, true, true);
			mRewardCardInfo.SetParent( mDialog );
			mRewardCardInfo.DockOutside(mRewardCardTitle, OuterDock.Bottom, 900f, 56f, 0f, 8f);
		}
        
		string factionString = FLocUtil.VisibleName(faction);
		if( info.mCurProgress >= info.mTotalNeeded )
        {
            mRewardCardInfo.Text = FLoc.Format("PageReward.RewardCard.Complete.Info", info.mTotalNeeded, factionString, FLocUtil.VisibleName(info.mCard));
        }
        else
        {
            mRewardCardInfo.Text = FLoc.Format("PageReward.RewardCard.Progress.Info", info.mTotalNeeded, factionString, FLocUtil.VisibleName(info.mCard));
        }

		Vector2 progressBarSize = new Vector2(400f, 60f);
		if( mRewardProgress == null ) 
		{
			mRewardProgress = new FUIProgressBar( Name + ".RewardProgress", "ProgressBack2.png", "Progress2.png", "Progress2.png" );
            mRewardProgress.SetBackgroundColor(FUI.Colors.UITitle);
			mRewardProgress.DefaultForegroundColor = FUI.Colors.UITitle;
            mRewardProgress.DefaultMidgroundColor = Color.white;
			mRewardProgress.SetParent(mDialog);
            mRewardProgress.DockOutside(mRewardCardInfo, OuterDock.Bottom, progressBarSize, 0f, -16f);
        }

		// The light progress colour wins over the normal one; with neither, the bar uses the
		// emphasis and title colours.
		if(!string.IsNullOrEmpty(faction.ProgressColorLight))
		{
			mRewardProgress.DefaultMidgroundColor = FUtil.FromHex(Color, faction.ProgressColorLight);
			mRewardProgress.DefaultForegroundColor = FUtil.FromHex(Color, faction.ProgressColorLight);
		}
		else if(!string.IsNullOrEmpty(faction.ProgressColor))
		{
			mRewardProgress.DefaultMidgroundColor = FUtil.FromHex(Color, faction.ProgressColor);
			mRewardProgress.DefaultForegroundColor = FUtil.FromHex(Color, faction.ProgressColor);
		} else {
			//else defaults to the above colors...
			mRewardProgress.DefaultMidgroundColor = FUI.Colors.UIEmphasis;
			mRewardProgress.DefaultForegroundColor = FUI.Colors.UITitle;
		}
		
		if( mDeckIcon == null )
		{
			mDeckIcon = new FSprite(Name + ".DeckIcon", "DeckCouncil.png");
			mDeckIcon.SetParent( mDialog );
			mDeckIcon.Rotation = -10f;
			mDeckIcon.DockInside( mRewardProgress, InnerDock.Left, 96f, 96f, -32f, 0f );
		}
		if(string.IsNullOrEmpty(faction.DeckArt))
		{
			mDeckIcon.SetSprite("DeckCouncil.png");
		}
		else 
		{
			mDeckIcon.SetSprite(faction.DeckArt);
		}

		// Try to restore the previous state
		int progressBefore = info.mCurProgress - info.mAddedProgress;
		if(progressBefore < 0)
		{
			progressBefore = 0;
		}
		int progressAdded = info.mAddedProgress;
		int progressAfter = info.mCurProgress;
		if(info.mCurProgress > info.mTotalNeeded)
		{
			progressAdded -= (info.mCurProgress - info.mTotalNeeded);
			progressAfter = info.mTotalNeeded;
		}

		float beforePercent = 0f;
		float afterPercent = 0f;
		
		if(info.mTotalNeeded > 0)
		{
			beforePercent = (float)progressBefore / (float)info.mTotalNeeded;
			afterPercent = (float)info.mCurProgress / (float)info.mTotalNeeded;
		}
		mRewardProgress.SetPercentage( beforePercent );

		if( mRewardProgressLabel == null )
		{
			mRewardProgressLabel = new FLabel( Name + ".RewardProgressLabel", "DefaultStyleLightStroke", string.Empty, 48f, true, true);
			mRewardProgressLabel.SetParent( mDialog );
			mRewardProgressLabel.DockInside( mRewardProgress, InnerDock.Center, progressBarSize, 0f, -4f );
        }
        mRewardProgressLabel.Text = FLoc.Format("PageReward.Progress", progressBefore, info.mTotalNeeded);

        if ( info.mCurProgress >= info.mTotalNeeded )
        {
            mRewardCardTitle.Text = FLoc.Format("PageReward.RewardCard.Complete.Title", progressAdded);
		}
        else 
        {
            mRewardCardTitle.Text = FLoc.Format("PageReward.RewardCard.Progress.Title", progressAdded);
        }
        
		float teachTime = 0.2f;

		//  Set up the fly-ins
		//  Flyin for RewardCard
		float finalCardX = mRewardCard.x;
		// Each panel starts one screen away and tweens back to its docked x or y: card and
		// background first, the info text after 0.2 s, the bar, label and deck icon after 0.4 s,
		// then the bar fills.
		mRewardCard.x -= Futile.Screen.Width;
		//  Flyin for RewardCardBackground
		float cachedY = mRewardBackground.y;
		mRewardBackground.y -= Futile.Screen.Height;

		FEntityActionTweenPropertyToFloat backSequence = new FEntityActionTweenPropertyToFloat(teachTime, "y", cachedY, GoEaseType.Linear );
		mRewardBackground.AddAction(backSequence);
		FEntityActionSequence cardSequence = new FEntityActionSequence(               
			new FEntityActionTweenPropertyToFloat(teachTime, "x", finalCardX, GoEaseType.Linear ),
            new FEntityActionCallMethod(() => { FApp.SoundManager.PlaySoundSet("UI.PostGame.QuestProgress"); }, false)
            );
		mRewardCard.AddAction(cardSequence);

		float titleX = mRewardCardTitle.x;
		mRewardCardTitle.x += Futile.Screen.Width;
		FEntityActionSequence titleSequence = new FEntityActionSequence(               
			new FEntityActionTweenPropertyToFloat(teachTime, "x", titleX, GoEaseType.Linear )
			);
		mRewardCardTitle.AddAction(titleSequence);
		
		float infoX = mRewardCardInfo.x;
		mRewardCardInfo.x += Futile.Screen.Width;
		FEntityActionSequence infoSequence = new FEntityActionSequence(
			new FEntityActionDelay( 0.2f ),
			new FEntityActionTweenPropertyToFloat(teachTime, "x", infoX, GoEaseType.Linear )
			);
		mRewardCardInfo.AddAction(infoSequence);

		float deckFaceX = mRewardProgress.x;
		mRewardProgress.x += Futile.Screen.Width;
		FEntityActionSequence deckFaceSequence = new FEntityActionSequence(
			new FEntityActionDelay( 0.4f ),
			new FEntityActionTweenPropertyToFloat(teachTime, "x", deckFaceX, GoEaseType.Linear ),
			new FEntityActionDelay( 0.4f ),
			new FEntityActionTweenPropertyToFloat(0.2f, "Percentage", beforePercent, afterPercent, GoEaseType.Linear),
			new FEntityActionCallMethod(() => { mRewardProgressLabel.Text = FLoc.Format("PageReward.Progress", progressAfter, info.mTotalNeeded); }, false)
            );

		mRewardProgress.AddAction(deckFaceSequence);

		float deckHP = mRewardProgressLabel.x;
		mRewardProgressLabel.x += Futile.Screen.Width;
		FEntityActionSequence deckHPSequence = new FEntityActionSequence(
			new FEntityActionDelay( 0.4f ),
			new FEntityActionTweenPropertyToFloat(teachTime, "x", deckHP, GoEaseType.Linear )
			);                
		mRewardProgressLabel.AddAction(deckHPSequence);

		float deckIconX = mDeckIcon.x;
		mDeckIcon.x += Futile.Screen.Width;
		FEntityActionSequence deckArtSequence = new FEntityActionSequence(
			new FEntityActionDelay( 0.4f ),
			new FEntityActionTweenPropertyToFloat(teachTime, "x", deckIconX, GoEaseType.Linear )
			);              
		mDeckIcon.AddAction(deckArtSequence);

		// The first time reward cards appear, a teaching dialog is pushed and the flow flag is
		// completed; closing the dialog calls PickNextState, which is how this state ends while
		// continue is held back.
		if ( FApp.PlayerMeta != null && !FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.RewardCardAnnounce))
		{
			InnerDock position = InnerDock.Center;
			Vector2 offsets = new Vector2(0,128);
			this.mTeachDialog = new FPageConversationDialog("RewardCardTeachingDialog");
			this.mTeachDialog.SetupData(
				true,
				-1f,
				FPageBlade.cTeachAvatar+".png",
				FLoc.GetString( "PageReward.RewardCard.Teach.Title" ),
				FUI.Colors.UITitle,
				FLoc.GetString( "PageReward.RewardCard.Teach.Body" ),
				position,
				null,
				offsets.x,
				offsets.y,
				false,
				string.Empty,
				this.PickNextState);

			this.mTeachDialog.DimPage(0.5f);

			FApp.HUD.PushPage(this.mTeachDialog, true, false);

			// Unlock the player when the window comes up or when its hidden due to skipping
			FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.RewardCardAnnounce, null);
		}
	}
	
	//==============================================
	protected void ShowNextCardReward()
	{
		// If the list is empty, just call PickNextState and return
		if(mActionList.Count == 0)
		{
			PickNextState();
			return;
		}

		// Drops the finished head before deciding; with one item left and continuing allowed, the
		// next state is picked before that last item starts.
		mActionList.RemoveAt(0);

		// Block from clearing the card reward popup if the player has an active teach window
		bool okToContinue = true;
		// While the reward card teaching is pending, advancing is left to the teaching dialog.
		if(FApp.PlayerMeta != null && !FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.RewardCardAnnounce))
		{
			okToContinue = false;
		}

		//check if there is nothing left
		if(mActionList.Count == 0)
		{
			if(mContinueAfterActionList && okToContinue) 
			{
				this.PickNextState();
			}
			return;
		}
		
		//check if we want to continue after showing the last reward
		if(mActionList.Count == 1 && mContinueAfterActionList && okToContinue)
		{
			//I suppose we could handle this by clearing the rewards in PickNextState
			this.PickNextState();
		}
		
		//start the next reward
		mActionList[0].Start();
	}
	
	
	//==========================================
	protected void SelectLandFX(FRewardRevealNode node)
	//==========================================
	{
		// Gold and Gems get their own sound, land effect and sparkle; cards get a land effect
		// above the node and a looping one in the stack beneath it, both chosen by rarity;
		// anything else gets the general land effect.
		if (node.ResourceName == "Gold")
		{
			FApp.SoundManager.PlaySoundSet("UI.PostGame.Gold");
			PlayLandFX( "Prefabs/UI/FXPostGameRewardLandGold", node, false );
			node.StartFX( "Prefabs/UI/FXPostGameRewardGoldSparkle" );
		}
		else if (node.ResourceName == "Gems")
		{
			FApp.SoundManager.PlaySoundSet("UI.PostGame.Gems");
			PlayLandFX("Prefabs/UI/FXPostGameRewardLandGems", node, false);
			node.StartFX( "Prefabs/UI/FXPostGameRewardGemsSparkle");
		}
		else if( node.Mode == FRewardRevealNode.Modes.Card )
		{
			PlayLandFX( "Prefabs/UI/FXCardlandRarity"+node.Rarity+"SortAbove", node, true );
			PlayLoopFX( "Prefabs/UI/FXCardlandRarity"+node.Rarity+"SortUnder", mRewardStack, node);
		}
		else 
		{
			PlayLandFX( "Prefabs/UI/FXPostGameRewardGeneralLand", node, false );
		}
	}

    //==========================================
    protected void ShowNextLoot()
	//==========================================
    {
		bool playerHighEnough = false;

		// CardRewards is queued here, as each loot node lands, once the player meets
		// RewardCardVisibilityLevel, display is allowed and progress was found; AddNextState
		// ignores repeats.
		if(FApp.PlayerMeta != null && FApp.PlayerMeta.PlayerLevel >= FMeta.GameVariables.RewardCardVisibilityLevel)
		{
			playerHighEnough = true;
		}

		if( mAllowRewardCardDisplay && playerHighEnough && mHasRewardCardProgressToDisplay ) 
		{
			this.AddNextState( States.CardRewards );
		}

		if ( mActionList.Count == 0 )
		{
			return;
		}

		// The node whose animation just finished is made visible and clickable before it leaves
		// the queue.
		SetLootNodeFinalState( (FRewardRevealNode)mActionList[0].Node );
		mActionList.RemoveAt(0);
		
		//check if there is nothing left
		if( mActionList.Count == 0 )
		{
			if( mContinueAfterActionList )
			{
				// Move on to Continue:
				this.PickNextState();
			}
			return;
		}
		
		//start the next reward
		mActionList[0].Start();
    }

	//=================================
	protected bool RewardProgressGranted()
	//=================================
	{
		foreach( KeyValuePair<int, int> entry in mRewardCardProgressPost )
		{
			// A card missing from the pre map counts as progress, so an empty pre snapshot makes
			// this true whenever the post map has entries.
			if(mRewardCardProgressPre.ContainsKey(entry.Key))
			{
				if(entry.Value > mRewardCardProgressPre[entry.Key])
				{
					return true;
				}
			}
			else 
			{
				return true;
			}
		}
			
		return false;
	}

	//================================================================
	protected void SetLootNodeFinalState( FRewardRevealNode node )
	//================================================================
	{
		if ( node == null )
		{
			return;
		}

		node.Visible = true;
		node.EnableCollider();
	}

	// Display levelup-related details
	//================================
	protected void StartDetails()
	//================================
	{
		if( String.IsNullOrEmpty( mDetailsString ) )
		{
			// Just skip level-up details if there is no mDetailsString
			EndDetails();
			return;
		}

		// Clears the action list before the details animate.
		mActionList.Clear();
		
		mDetailsNode = new FRewardDetailsNode( Name + ".DetailsNode" );
		
		mDetailsNode.Setup( new Vector2( 768f, 192f ), mDetailsString );
		mDetailsNode.SetParent( mDialog );

		// Some overlap issues on mobile landscape, need to handle it.
		if(mDuelChestNode != null && mDuelChestNode.HasParent && mDuelChestNode.OnStage)
		{
			// Docks top right while the duel chest panel is on stage, otherwise top centre with
			// the corner offset added.
			mDetailsNode.DockInside(mDialog, InnerDock.TopRight, mDetailsNode.Size, 0, 16);
		}
		else
		{
			mDetailsNode.DockInside(mDialog, InnerDock.Top, mDetailsNode.Size, 16f + FApp.GetIPhoneXCornerOffset(), 16f);
		}
		mDetailsNode.ResizeConstraintsInGraph();
		// Starts below the screen and springs up: 32 units past the docked y, back to 16 below it,
		// then settles.
		mDetailsNode.Position1 = new Vector2( mDetailsNode.Position.x, -Futile.Screen.HalfHeight - mDetailsNode.Size.y - 32f );
		mDetailsNode.Position2 = mDetailsNode.Position;
		mDetailsNode.Position = mDetailsNode.Position1;
		FEntityActionSequence teach = new FEntityActionSequence(
            new FEntityActionSequence(
                new FEntityActionTweenPropertyToFloat(0.2f, "y", mDetailsNode.Position2.y + 32f, GoEaseType.SineIn),
                new FEntityActionTweenPropertyToFloat(0.15f, "y", mDetailsNode.Position2.y - 16f, GoEaseType.SineIn),
                new FEntityActionTweenPropertyToFloat(0.1f, "y", mDetailsNode.Position2.y, GoEaseType.BackInOut)
                ), 
            new FEntityActionCallMethod(EndDetails, true));
		mDetailsNode.AddAction(teach);
	}

	//==================================================================
	protected void LogRewards( List<FMetaChange> rewards )
	//==================================================================
	{
		if ( !FConfig.LogPageReward )
		{
			return;
		}
		FUtil.DebugLog( "  Start game over logs" );

		for ( int i = 0; i < rewards.Count; ++i )
		{
			FUtil.DebugLog( "  Reward: " + rewards[i].ToString() );
		}

		FUtil.DebugLog( "  End game over logs" );
	}

	//==================================================================
	protected void LogState()
	//==================================================================
	{
		if ( !FConfig.LogPageReward )
		{
			return;
		}

		FUtil.DebugLog( "  Start game over state logs" );

		for ( int i = 0; i < mNextStates.Count; ++i )
		{
			// Index 0 is logged as the current state because it is the next one PickNextState will
			// start.
			if ( i == 0 )
			{
				FUtil.DebugLog( "  Cur state: " + mNextStates[i].ToString() );
			}
			else
			{
				FUtil.DebugLog( "  Upcoming state: " + mNextStates[i].ToString() );
			}
		}

		FUtil.DebugLog( "  End game over state logs" );
	}
	//==================================================
	protected void EndDetails()
	//==================================================
	{
		PickNextState();
	}


	//======================================
    protected void StartQuickContinue()
	//======================================
    {
        // And free up the buttons for input.
        mContinueButtonIdle = false;

        // Start the animation for the button.
        mContinueButton.RemoveAllActions();
        // Unlike StartContinue, this skips the card replace and vanity checks; EndQuickContinue
        // enables the button and picks the next state.
        mContinueButton.Alpha = 0f;  
		mContinueButton.SetParent(mDialog);
		mContinueButton.AddAction(new FEntityActionSequence(
			new FEntityActionTweenPropertyToFloat(0.2f, "Alpha", 1f, GoEaseType.QuartInOut),
			new FEntityActionCallMethod(this.EndQuickContinue)
        ));
    }

    //====================================
    protected void EndQuickContinue()
	//====================================
    {
        // And free up the buttons for input.
        mContinueButtonIdle = true;
        mContinueButtonEnabled = true;

        // Pick the next state, Probably end.
        this.PickNextState();
    }

    // Start the Continue button
    //=========================
    protected void StartContinue()
	//=========================
    {
        // And free up the buttons for input.
        mContinueButtonIdle = false;

        // Check if some action needs to happen before the continue happens (like, level up dialog)
        CheckCardReplaceFlow();
		// The vanity announcement runs only when the card replace flow has not registered its
		// teach resource, so the two teaching dialogs are not pushed together.
		if(!FPageShell.HasTeachResource("CardReplaceFlow.CardDBID"))
		{
			CheckVanitySkinAnnounce();
		}
		
        // Start the animation for the continue button.
        mContinueButton.RemoveAllActions();
        mContinueButton.Alpha = 0f;
		mContinueButton.SetParent(mDialog);
        mContinueButton.AddAction(new FEntityActionSequence(
            new FEntityActionTweenPropertyToFloat(0.2f, "Alpha", 1f, GoEaseType.QuartInOut),
            new FEntityActionCallMethod(this.EndContinue)
            ));
    }

    //===========================
    protected void EndContinue()
	//===========================
    {
        // And free up the buttons for input.
        mContinueButtonIdle = true;
        mContinueButtonEnabled = true;

		// The button is up, so the failsafe is turned off.
		mContinueButtonFailsafeTimer = -1;
    }
	//===========================
	protected void ForceShowContinue()
	//===========================
	{
		// And free up the buttons for input.
		mContinueButtonIdle = true;
		mContinueButtonEnabled = true;

		mContinueButtonFailsafeTimer = -1;

		mContinueButton.RemoveAllActions();
		// Skips the fade: full alpha at once and drawn above its siblings.
		mContinueButton.Alpha = 1f;
		mContinueButton.SetParent(mDialog);
		mContinueButton.MoveToTop();
	}

    // ---------------------------------
    // -   Customizable View Helpers   -
    // ---------------------------------

    //===========================================
    protected Vector2 RandomVector2(float magnitude)
    //===========================================
    {
        // Each axis is drawn separately, so the result lies in a square rather than a circle.
        float x = FRandom.Generic.RangeFloat(-magnitude, magnitude);
        float y = FRandom.Generic.RangeFloat(-magnitude, magnitude);
        return new Vector2(x, y);
    }

    //===========================================
	protected void PlayLoopFX(string prefabName, FNode parentNode, FNode dockingNode)
    //===========================================
    {
		FGameObjectNode landFX = new FGameObjectNode( prefabName );
		landFX.SetParent( parentNode );
		landFX.MoveToBottom();
		// Rotated by twice the negative of the docking node's rotation. These stay until
		// ClearRewards, unlike land FX.
		landFX.Rotation = -dockingNode.Rotation * 2;
		landFX.DockInside( dockingNode, InnerDock.Center, new Vector2(1f, 1f), 0f, 0f );
        mLandFX.Add(landFX);
    }

    //===========================================
    protected void PlayLandFX(string prefabName, FNode node, bool moveToTop = false)
    //===========================================
    {
        FGameObjectNode landFX = new FGameObjectNode( prefabName );
        landFX.SetParent( node );
		if (moveToTop)
		{
			landFX.MoveToTop();
		}
		else
		{
			landFX.MoveToBottom();
		}
        landFX.DockInside( node, InnerDock.Center, new Vector2(1f, 1f), 0f, 0f );
        
		// Example: a node tilted 5 degrees gets its effect at −10.
		landFX.Rotation = -node.Rotation * 2;
        mLandFX.Add(landFX);

		// Removed after 2 s; RemoveLandFX unparents it and drops it from mLandFX.
		landFX.AddAction( new FEntityActionSequence( new FEntityActionDelay( 2f ),
						  new FEntityActionCallMethod( () => { RemoveLandFX( landFX ); }, false ) ) );
    }

	//===========================================
	protected void RemoveLandFX( FGameObjectNode landFX )
	//===========================================
	{
		if (landFX == null)
			return;

		landFX.Unparent();
		mLandFX.Remove( landFX );
	}

	//================================
	protected void TryShowResourceNode()
	//================================
	{
		// Remove running actions.
		mResourceNode.RemoveAllActions();

		// Any running slide is cancelled before the on-stage check, so a pending hide stops and
		// the node stays where it is.
		if (mResourceNode.OnStage)
		{
			return;
		}

		// Add the node to the page.
		mResourceNode.SetParent(mDialog);
		// Moved up by its own height, then tweened back down over 0.3 s so it slides in from
		// above.
		mResourceNode.y += FResourceNode.cResourceNodeSize.y;
		mResourceNode.AddAction(new FEntityActionTweenPropertyToFloat(0.3f, "y", mResourceNode.Position.y - FResourceNode.cResourceNodeSize.y, GoEaseType.QuadOut));
		mResourceNode.ShowDeltas = true;
	}

	//================================
	protected void HideResourceNode()
	//================================
	{
		// Remove running actions.
		mResourceNode.RemoveAllActions();

		if (!mResourceNode.OnStage)
		{
			return;
		}

		// The reverse slide, upward by its height over 0.3 s, then unparent.
		FEntityActionSequence sequence = new FEntityActionSequence(
			new FEntityActionTweenPropertyToFloat(0.3f, "y", mResourceNode.Position.y + FResourceNode.cResourceNodeSize.y, GoEaseType.QuadIn),
			new FEntityActionCallMethod(mResourceNode.Unparent));
		mResourceNode.AddAction(sequence);
	}

	//================================
	protected void CheckVanitySkinAnnounce()
	//================================
	{
		if (FApp.PlayerMeta == null)
		{
			return;
		}

		// Runs only until the vanity announcement flow is complete; showing the dialog completes
		// it.
		if (FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.VanityCardAnnounce))
			return;

		FMetaChangeCard newVanityCard = null;
		List<FMetaChangeCard> cardChanges = GetRewardsOfType<FMetaChangeCard>();
		foreach( FMetaChangeCard card in cardChanges )
		{
			if (card == null)
				continue;

			FSimProtoCard protoCard = FSimProtoCardManager.GetProtoCard(card.CardName);
			if (protoCard == null)
				continue;

			FSimProtoCardRarity rarity = FSimProtoCardManager.GetCardRarity(protoCard.Rarity);
			if (rarity == null)
				continue;

			FSimFaction faction = FSimFactionManager.GetFactionByDBID(protoCard.FactionID);
			if (faction == null)
				continue;

			FProtoVanityCardOption option = null;
			int preValue = 0;
			int postValue = 0;
			// The first earned card whose vanity progress rose is announced.
			if (GetVanityCardProgressMade(card.CardDBID, out option, out preValue, out postValue))
			{
				if (postValue > preValue)
				{
					newVanityCard = card;
					break;
				}
			}
		}

		if (newVanityCard != null)
		{
			FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.VanityCardAnnounce, null);

			FSimProtoCard simProtoCard = FSimProtoCardManager.GetProtoCardByDBID(newVanityCard.CardDBID);

			InnerDock position = InnerDock.Center;
			Vector2 offsets = new Vector2(0,128);
			this.mTeachDialog = new FPageConversationDialog("RewardCardTeachingDialog");
			this.mTeachDialog.SetupData(
				true,
				-1f,
				FPageBlade.cTeachAvatar+".png",
				FLoc.GetString( "FlowProgress.VanityCardAnnounce.PageRewards.Title" ),
				FUI.Colors.UITitle,
				FLoc.Format( "FlowProgress.VanityCardAnnounce.PageRewards.Body", FLocUtil.VisibleName(simProtoCard) ),
				position,
				null,
				offsets.x,
				offsets.y,
				false,
				string.Empty,
				this.PickNextState);

			this.mTeachDialog.DimPage(0.5f);

			FApp.HUD.PushPage(this.mTeachDialog, true, false);
		}
	}

	//================================
	protected void CheckCardReplaceFlow()
	//================================
	{
		// Remove old button if it exists
		if (mDeckEditButton != null)
		{
			mDeckEditButton.Unparent();
			mDeckEditButton = null;
		}

		if (FApp.PlayerMeta == null)
		{
			return;
		}

		if (FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.CardReplaceFlow))
			return;
		
		// So if the player quit this game, showed up, and got the reward modal, we have a problem in the teach flow.  Do not run the teach flow until they mint a new deck.

		List<FMetaChangeDeck> cardChanges = GetRewardsOfType<FMetaChangeDeck>();
		// Returns when any deck change is among the end-game rewards.
		if (cardChanges.Count > 0)
		{
			return;
		}

		List<FMetaChangeCard> cardChanges2 = GetRewardsOfType<FMetaChangeCard>();

		FMetaChangeCard newLordLegCard = null;
		FSimDeck cardDeck = null;
		if (FApp.PlayerMeta.SimDecks != null && FApp.PlayerMeta.SimDecks.Decks != null && FApp.PlayerMeta.SimDecks.Decks.Count > 0)
		{
			// Only the player's first deck is checked for whether the card is already in it.
			cardDeck = FApp.PlayerMeta.SimDecks.Decks[0];
		}

		foreach( FMetaChangeCard card in cardChanges2 )
		{
			if (card == null)
				continue;

			FSimProtoCard protoCard = FSimProtoCardManager.GetProtoCard(card.CardName);
			if (protoCard == null)
				continue;

			FSimProtoCardRarity rarity = FSimProtoCardManager.GetCardRarity(protoCard.Rarity);
			if (rarity == null)
				continue;

			FSimFaction faction = FSimFactionManager.GetFactionByDBID(protoCard.FactionID);
			if (faction == null)
				continue;

			// The card must match all of: rarity named Legendary, faction named Faction000, absent
			// from the first deck, and type string Hero.
			if (rarity.Name == "Legendary" &&
			    faction.Name == "Faction000" &&
			    cardDeck != null &&
			    cardDeck.GetCardCount(card.CardName) == 0 &&
			    protoCard.GetCardTypeString() == "Hero")
			{
				newLordLegCard = card;
				break;
			}
		}



		if (newLordLegCard != null)
		{

			FSimProtoCard newLordLegProto = FSimProtoCardManager.GetProtoCardByDBID(newLordLegCard.CardDBID);



			// Blue button docked just above the continue button.
			mDeckEditButton = new FUIButton(Name + ".ContinueButton");
			mDeckEditButton.SetBackground("SpindleButtonBlue.png");
			mDeckEditButton.SetForegroundColor(FColorNames.Get("UIBody"));
			mDeckEditButton.SetText(FLoc.GetString("FlowProgress.CardReplace.PageRewards.Button"), "DefaultStyleStroke", 36f, 14f);
			mDeckEditButton.AddHandleRelease(this.HandleCardFlowButton);
			mDeckEditButton.SetParent(mDialog);

			mDeckEditButton.DockOutside(mContinueButton, OuterDock.Top, 448f, 96f, 0, 0);

			// Registering this teach resource also makes StartContinue skip the vanity
			// announcement.
			FPageShell.AddTeachResource("CardReplaceFlow.CardDBID", newLordLegCard.CardDBID);

			mTeachDialog = new FPageConversationDialog("CardReplaceFlowDialog");
			mTeachDialog.SetupData(false, -1f, FPageBlade.cTeachAvatar + ".png", FLoc.GetString("FlowProgress.CardReplace.PageRewards.Title"), FUI.Colors.UITitle, FLoc.Format("FlowProgress.CardReplace.PageRewards.Body", FLocUtil.VisibleName(newLordLegProto)), InnerDock.Top, null, 0, 0, false, string.Empty, this.PickNextState);
			FApp.HUD.PushPage(mTeachDialog, true, false);
		
			AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTeachFlow(FApp.MetaManager, "TeachFlowEvent", "CardReplaceFlowIntro", eTeachFlowState.Start, 1, 1, "FTeachClick");
		}
	}

	//================================
	protected void HandleCardFlowButton(FUIButton button, FTouch touch)
	//================================
	{
		if( FApp.PlayerMeta != null)
		{
			// Closes the dialog and hands the flow to the HUD blade before continuing; DoContinue
			// still needs the continue button enabled to do more.
			this.mTeachDialog.TransitionOut();
			FApp.HUD.PageBlade.CheckCardReplaceFlow();
		}
		DoContinue();
	}

    // --------------
    // -   Init .   -
    // --------------

    //===========================   
    public static void InitStyles()
    //===========================    
    {
        //clear and setup new 
        msRewardStyles.Clear();
        // Reloading clears the table first; a later element with the same Name replaces an earlier
        // one, and elements whose LoadXml fails are skipped.
        XmlElement root = FUtil.LoadXmlAsset("Data/PageRewardsStyles");
        if (root == null)
        {
            FUtil.WarningLog("FPageRewards.InitStyles - Could Not Open xml file to read all the styles");
            return;
        }
        IEnumerable<XmlElement> allElements = root.Elements();
        foreach (XmlElement child in allElements)
        {
            FPageRewardsStyle option = new FPageRewardsStyle();
            bool success = option.LoadXml(child);
            if (!success)
            {
                continue;
            }

            msRewardStyles[option.Name] = option;
        }

        //make sure we have a good option
        FPageRewardsStyle good = msRewardStyles.Get("Good");
        // A default-constructed Good style is added when the data has none, which the SetupDisplay
        // fallbacks depend on.
        if (good == null)
        {
            msRewardStyles["Good"] = new FPageRewardsStyle();
        }

    }
	public void ClearCardProgress()
	{
		// Emptying the pre maps makes RewardProgressGranted treat every post entry as new
		// progress.
		mRewardCardProgressPre.Clear();
		mVanityCardProgressPre.Clear();
	}
	// Setup Progress items before they actually get doled out
	public void SetupCardProgressPre()
	{
		mRewardCardProgressPre.Clear();
		mVanityCardProgressPre.Clear();

		foreach( KeyValuePair<int, FProtoRewardCard> entry in FMeta.MetaCardManager.RewardCards )
		{
			// Dictionary.Add throws on a repeated key; the keys come from another dictionary and
			// the map was just cleared.
			mRewardCardProgressPre.Add( entry.Key, GetRewardCardProgress( entry.Key ) );
		}
		foreach( KeyValuePair<int, FProtoVanityCard> entry in FMeta.MetaCardManager.VanityCards )
		{
			GetVanityCardProgress( mVanityCardProgressPre, entry.Key );
		}
	}
	// Setup Progress items after they are doled out so we can figure out the diff
	public void SetupCardProgressPost()
	{
		mRewardCardProgressPost.Clear();
		mVanityCardProgressPost.Clear();

		foreach( KeyValuePair<int, FProtoRewardCard> entry in FMeta.MetaCardManager.RewardCards )
		{
			mRewardCardProgressPost.Add( entry.Key, GetRewardCardProgress( entry.Key ) );
		}
		foreach( KeyValuePair<int, FProtoVanityCard> entry in FMeta.MetaCardManager.VanityCards )
		{
			GetVanityCardProgress( mVanityCardProgressPost, entry.Key );
		}
	}
	// Get the reward progress for the current card
	protected int GetRewardCardProgress( int cardDBID )
	{
		TangoSim.FSimProtoCard protoCard = TangoSim.FSimProtoCardManager.GetProtoCardByDBID( cardDBID );

		if(protoCard != null)
		{
			return GetRewardCardProgress( protoCard );
		}

		// Unknown DBIDs, cards with no reward card, no available level or no player data all read
		// as 0.
		return 0;
	}
	// Get the reward progress for the current card
	protected int GetRewardCardProgress( TangoSim.FSimProtoCard protoCard )
	{
		FProtoRewardCard rewardCard = null;

		if( protoCard != null )
		{
			rewardCard = FMeta.MetaCardManager.GetRewardCard( protoCard );
		}

		FProtoRewardCardLevel level = null;

		if( rewardCard != null && FApp.PlayerMeta != null )
		{
			level = FApp.PlayerMeta.GetCardRewardAvailable( rewardCard );
		}

		if( level != null )
		{
			int rewardProgress = 0;
			int rewardTotal = 0;

			TangoMeta.FMetaRequirementData requirementData = new TangoMeta.FMetaRequirementData() 
			{ 
				PlayerMeta = FApp.PlayerMeta, 
				PlayerStats = FApp.MetaManager.GetStatsManager() != null ? FApp.MetaManager.GetStatsManager().PlayerStatsReadable : null  
			};

			if( level.GetProgressInfo( requirementData, out rewardProgress, out rewardTotal ) )
			{
				return rewardProgress;
			}
		}

		return 0;
	}

	public bool GetVanityCardProgressMade(int cardDBID, out FProtoVanityCardOption cardOption, out int preValue, out int postValue)
	{
		preValue = 0;
		postValue = 0;
		cardOption = null;
		// Returns the first option that qualifies, in dictionary order. An option counts when it
		// rose and was below its total before, or when the pre map has no entry for it or for its
		// card; in those fallback cases preValue stays 0.
		if (mVanityCardProgressPost.ContainsKey(cardDBID))
		{
			foreach(KeyValuePair<FProtoVanityCardOption,int> entry in mVanityCardProgressPost[cardDBID])
			{
				FProtoVanityCardOption option = entry.Key;
				int value = entry.Value;
				// Make sure this is a reward that the player should get.
				if(mVanityCardProgressPre.ContainsKey(cardDBID))
				{
					Dictionary<FProtoVanityCardOption,int> preDict = mVanityCardProgressPre[cardDBID];
					if(preDict.ContainsKey(option))
					{
						// progressAdded > 0 && this option's previous state was not complete
						int progressAdded = value - preDict[option];
						if(progressAdded > 0 && preDict[option] < option.GetTotalNeeded())
						{
							preValue = preDict[option];
							postValue = value;
							cardOption = option;
							return true;
						}
					}
					else
					{
						// either were displaying multiple or this card was not in progress before.  Fallback on Post Value > Max Val
						postValue = value;
						cardOption = option;
						return true;
					}
				}
				else
				{
					// Fallback in case we had multiple vanity cards make and this one is the non-newly made vanity card
					postValue = value;
					cardOption = option;
					return true;
				}
			}
		}
		return false;
	}

	// function to get the vanity card progress for a given vanity card
	protected void GetVanityCardProgress( Dictionary<int, Dictionary<FProtoVanityCardOption, int>> dictionary, int cardDBID )
	{
		TangoSim.FSimProtoCard protoCard = TangoSim.FSimProtoCardManager.GetProtoCardByDBID( cardDBID );
		if(protoCard != null)
		{
			GetVanityCardProgress( dictionary, protoCard );
		}
	}
	
	// function to get the vanity card progress for a given vanity card
	protected void GetVanityCardProgress( Dictionary<int, Dictionary<FProtoVanityCardOption, int>> dictionary, TangoSim.FSimProtoCard protoCard )
	{
		FProtoVanityCard vanityCard = null;
		
		if( protoCard != null )
		{
			vanityCard = FMeta.MetaCardManager.GetVanityCard( protoCard );
		}
		
		if( vanityCard != null && FApp.PlayerMeta != null )
		{
			TangoMeta.FMetaRequirementData requirementData = new TangoMeta.FMetaRequirementData() 
			{ 
				PlayerMeta = FApp.PlayerMeta, 
				PlayerStats = FApp.MetaManager.GetStatsManager() != null ? FApp.MetaManager.GetStatsManager().PlayerStatsReadable : null  
			};

			foreach(FProtoVanityCardOption option in vanityCard.VanityOptions.Values)
			{
				if(option != null)
				{			
					int progress = 0;
					int total = 0;
					
					// Only options whose progress info is available are recorded; the per-card map
					// is created on first use and later values overwrite earlier ones.
					if( option.GetProgressInfo( requirementData, out progress, out total ) )
					{	
						Dictionary<FProtoVanityCardOption, int> cardDict = null;

						if (dictionary.ContainsKey(protoCard.DBID))
						{
							cardDict = dictionary[protoCard.DBID];
						}
						else
						{
							cardDict = new Dictionary<FProtoVanityCardOption, int>();
							dictionary.Add(protoCard.DBID, cardDict);
						}

						if (cardDict.ContainsKey(option))
						{
							cardDict[option] = progress;
						}
						else
						{
							cardDict.Add(option, progress);
						}
					}
				}
			}
		}
	}
	
}
