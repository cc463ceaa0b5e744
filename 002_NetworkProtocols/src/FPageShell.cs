using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FPageShell : FUIPage {
    public const float cPanelMargin = 16f;
    public static readonly Vector2 cStackSize = new Vector2(420f, 450f);
    public static readonly Vector2 cStackMargin = new Vector2(32f, 32f);
    public static readonly Vector2 cStackButtonSize = new Vector2(420f, 108f);
    public static readonly Vector2 cStackButtonMargin = new Vector2(8f, 16f);

    protected FUICollider mDialogCollider;

    protected FNode mDialog;
    protected Vector2 mDialogSize = Vector2.zero;
    protected string mBackgroundImage = string.Empty;
    protected FSprite mBackgroundSprite;

    protected FPageShell mBackPage;
    protected FPageShell mNextPage;
    protected string mTitleText = string.Empty;
    protected string mTitleDetailsText = string.Empty;
    protected bool mDestroyWorldOnTransitionInComplete = true;

    protected System.Action mTransitionInComplete;
    protected System.Action mTransitionOutComplete;
    /// <summary>
    /// Enabled when a teaching sequence is being completed. This will block all clickable
    /// 3D nodes.
    /// </summary>
    protected bool mIsTeaching;
    private ScreenOrientation mLastOrientation;

    public FPageShell(string name, string backgroundImage = null, bool useCollider = false) : base(name) {
        Modal = true;
        mBackgroundImage = backgroundImage;

        if (useCollider == true) {
            mDialogCollider = new FUICollider(this.Name + ".DialogCollider", false);
            mDialogCollider.SetParent(this);
        }

        mDialog = new FNode(this.Name + ".Dialog");
        mDialog.SetParent(this);
        if (string.IsNullOrEmpty(mBackgroundImage) == false) {
            mBackgroundSprite = new FSprite(this.Name + ".BackgroundImage", mBackgroundImage);
            mBackgroundSprite.SetParent(mDialog);
            mBackgroundSprite.DisableRenderLayerSharingRecursive();
        }

        this.PregameAreaValid = false;
    }

    public FNode Dialog { // we dont wnat to expose dialogue collider because it could impact stuff elsewhere.  AND the whole point of the dialog is to make it a non passthrough collider.
        get {
            return (mDialog);
        }
    }

    public FPageShell BackPage {
        get {
            return (mBackPage);
        }
        set {
            mBackPage = value;
        }
    }
    public FPageShell NextPage {
        get {
            return (mNextPage);
        }
        set {
            mNextPage = value;
        }
    }
    public virtual string TitleText {
        get {
            return (mTitleText);
        }
    }
    public string TitleDetailsText {
        get {
            return mTitleDetailsText;
        }
    }
    public string PregameArea {
        get;
        set;
    }
    public bool PregameAreaValid {
        get;
        set;
    }
    public bool IsTeaching {
        get {
            return mIsTeaching;
        }
    }

    public override void LayoutPage() {
        base.LayoutPage();

        // The dialog always fills the whole screen, so the collider and background docked to it
        // cover everything.
        mDialogSize.x = Futile.Screen.Width;
        mDialogSize.y = Futile.Screen.Height;
        
        if (mDialog != null) {
            mDialog.DockInside(this, InnerDock.Center, mDialogSize);
        }

        if (mDialogCollider != null) {
            mDialogCollider.DockInside(mDialog, InnerDock.Center, mDialogSize);
        }

        if (mBackgroundSprite != null) {
            mBackgroundSprite.DockInside(mDialog, InnerDock.Center, mDialogSize);
        }

        MarkDirtyRecursive();
    }

    public override void HandleAddedToStage() {
        base.HandleAddedToStage();
        mLastOrientation = Futile.Screen.CurrentOrientation;
        // Removing the handler first stops a page added to the stage twice from running
        // HandleUpdate twice per frame.
        Futile.Instance.RemoveSignalUpdate(this.HandleUpdate);
        Futile.Instance.AddSignalUpdate(this.HandleUpdate);

        if(this.PregameAreaValid)
        {
            bool bDual = true;
            // bDual is always true, so a null PregameArea is the only case that deactivates every
            // area.
            if (bDual && this.PregameArea != null)
            {
                FPregameSceneManager.ActivateArea(PregameArea);
            }
            else
            {
                FPregameSceneManager.DeactivateAll();
            }
        }
    }

    public virtual void SetupSpindle() {
    }
    
    public override void HandleRemovedFromStage() {
        base.HandleRemovedFromStage();
        Futile.Instance.RemoveSignalUpdate(this.HandleUpdate);
    }

    public virtual void DataCleared() {
    }

    protected override void OnCompleteTransitionIn(AbstractGoTween tween) {
        base.OnCompleteTransitionIn(tween);
        // By default, finishing the transition in destroys both the vis and sim worlds. Subclasses
        // that need a world kept alive must clear mDestroyWorldOnTransitionInComplete.
        if (mDestroyWorldOnTransitionInComplete == true) {
            FApp.DestroyVisWorld(true);
            FApp.DestroySimWorld();
        }
        if (mTransitionInComplete != null) {
            mTransitionInComplete();
        }
    }

    protected override void OnCompleteTransitionOut(AbstractGoTween tween) {
        base.OnCompleteTransitionOut(tween);
        if (mTransitionOutComplete != null) {
            mTransitionOutComplete();
        }
    }

    public override void StopAllTransitions() {
        if (mDialog != null) {
            Go.killAllTweensWithTarget(mDialog);
        }
    }

    public override void TransitionIn() {
        TransitionIn(mDialog);
    }
    public void TransitionIn(Action transitionInAction) {
        if (transitionInAction != null) {
            // Removing the action before adding it keeps a repeated call from firing it twice.
            // Actions stay subscribed for every later transition.
            mTransitionInComplete -= transitionInAction;
            mTransitionInComplete += transitionInAction;
        }
        TransitionIn(mDialog);
    }
    public override void TransitionOut() {
        TransitionOut(mDialog);
    }
    public void TransitionOut(Action transitionOutAction) {
        if (transitionOutAction != null) {
            mTransitionOutComplete -= transitionOutAction;
            mTransitionOutComplete += transitionOutAction;
        }
        TransitionOut(mDialog);
    }

    public virtual int GetNewStuffCount() {
        return (0);
    }

    #region Teaching Support
    /// <summary>
    /// These resources are static, so they are shared by every page and outlive any single
    /// tutorial.
    /// </summary>
    private static Dictionary<string, object> mTeachResources = new Dictionary<string, object>();

    protected List<FTeachingBase> mTeachingSteps = new List<FTeachingBase>();
    protected int mCurrentStep = -1;

    // keep track of the current module that is being taught, as determined by the module names passed to the BeginTeaching function
    public string CurrentModule {
        get { return mCurrentModule; }
    }

    /// <summary>
    /// These are FXTeach Prefabs. After creation we just keep track of them
    /// and move them around to where the player needs to tap. Probably we should
    /// turn off animation and 3d animation trackers any time they are not being used
    /// but thats just optimization.
    /// </summary>
    protected const string cDefaultHighlightFXName = "Prefabs/UI/FXFTUEButtonHighlight";
    protected string mHighlightFXName = string.Empty;
    protected FGameObjectNode mHighlightFX;
    protected FGameObjectNode mFocusHighlightFX; // highlight a specific part of the node
    protected FGameObjectNode mHandFX;
    protected FGameObjectNode mButtonSuckHighlight; // Used briefly when pressing a button to troll the player in tutorial mode

    // We use this to keep track of the addition nodes being highlighted in the teaching process (in addition to the
    // current click or drag node).  This allows us to null out the highlightfx for each node as the step is completed.
    protected List<FNode> mHighlightedNodes = new List<FNode>();

    protected List<FNode> mBouncedNodes = new List<FNode>();

    protected bool mIsUsingCustomHighlight {
        get { return (mHighlightFXName != cDefaultHighlightFXName); }
    }
    protected FGameObjectNode mLazyHighlightFX {
        get {

            string highlightFXName = cDefaultHighlightFXName;
            // Reading this property reselects the glow prefab from the current click target, and
            // for these target types it creates mFocusHighlightFX when none exists yet.
            if (mClickTarget is FDeckBuilderInventoryEntry) {
                FDeckBuilderInventoryEntry inventoryCard = mClickTarget as FDeckBuilderInventoryEntry;
                highlightFXName = FVisCard.GetGlowPrefabPath(inventoryCard.SimProtoCard);
                if (mFocusHighlightFX == null && inventoryCard.SimProtoCard.IsTag("SpellCard")==true) {
                    mFocusHighlightFX = new FGameObjectNode ("Prefabs/UI/FXFTUECardHighlightSpell");
                }
                else if (mFocusHighlightFX == null) {
                    mFocusHighlightFX = new FGameObjectNode ("Prefabs/UI/FXFTUECardHighlight");
                }
            } else if (mClickTarget is FDeckBuilderDeckEntry) {
                highlightFXName = "Prefabs/UI/FXSmallCardHighlight_Unit";
                if (mFocusHighlightFX == null) {
                    mFocusHighlightFX = new FGameObjectNode ("Prefabs/UI/FXFTUESmallCardHighlight_Unit");
                }

            } else if (mClickTarget is FPageSoloCampaignPoster || 
                       mClickTarget is FCollectionSelectorEntry) {
                highlightFXName = "Prefabs/UI/FXBannerHighlight";
                if (mFocusHighlightFX == null) {
                    mFocusHighlightFX = new FGameObjectNode ("Prefabs/UI/FXBannerHighlight");
                }
            }

            // The highlight is rebuilt when it was never made or its GameObject has been
            // destroyed, for example by FNode.Cleanup in HideTouchHelper.
            if ((mHighlightFX == null) || (mHighlightFX.GameObj == null)) {
                mHighlightFX = new FGameObjectNode(highlightFXName);
            }
            mHighlightFXName = highlightFXName;
            return (mHighlightFX);
        }
    }
    protected FGameObjectNode mLazyHandFX {
        get {
            if ((mHandFX == null) || (mHandFX.GameObj == null)) {
                // The flag is fixed at true, so the hand prefab is always used.
                bool lefthanded = true;
                string fxName = string.Format("Prefabs/UI/FXTeach{0}", lefthanded == true ? "Hand" : "Cursor");
                mHandFX = new FGameObjectNode(fxName);
            }
            return (mHandFX);
        }
    }

    /// <summary>
    /// This is the name of the current module being taught, as determined by the module names passed to the BeginTeaching function
    /// </summary>
    protected string mCurrentModule = string.Empty;

    public static void AddTeachResource(string name, object obj) {
        mTeachResources[name] = obj;
    }
    public static bool HasTeachResource(string name) {
        return mTeachResources.ContainsKey(name);
    }
    protected static T GetTeachResource<T>(string name) {
        if (mTeachResources.ContainsKey(name) == false) {
            return default(T);
        }

        object o = mTeachResources[name];

        // The stored object is cast without a check, so asking for the wrong type throws
        // InvalidCastException. A missing name returns default(T).
        return (T)o;
    }
    protected static T ConsumeTeachResource<T>(string name) {
        if (mTeachResources.ContainsKey(name) == false) {
            return default(T);
        }

        object o = mTeachResources[name];
        // Consuming removes the entry, so a second consume of the same name returns default(T).
        mTeachResources.Remove(name);

        return (T)o;
    }

    /// <summary>
    /// This function will arrange for the next step in the teaching chain to be executed.
    /// This is called at the beginning and every time a user action is completed.
    /// Note: This will loop until it finds a step that needs to wait for the user.
    /// </summary>
    protected void NextTeachStep() {
        mContinueToNextAction = true;

        // Steps that need no user input set mContinueToNextAction, so this loop runs several steps
        // within one call until a step waits for the player or the list runs out.
        while(mContinueToNextAction) {
            mContinueToNextAction = false;

            // The previous step's completion hook and per-frame update are cleared when leaving
            // any step, including step 0. The first pass, where mCurrentStep moves from -1 to 0,
            // has nothing to clean up.
            if (mCurrentStep >= 0) {
                if (mStepComplete != null) {
                    mStepComplete();
                    mStepComplete = null;
                }
                mStepUpdate = null;
            }

            // The dim and touch FX are always reset between steps. Each step then reapplies only
            // what it needs, starting from step.DimValues in ExecuteTeachStep.
            HideTouchHelper();
            TeachDimPage(new TeachingDimValues(false));

            mCurrentStep++;

            // check that we are at the end of the tutorial.
            if (mCurrentStep >= mTeachingSteps.Count) {
                CompleteTeaching();
                return;
            }

            ExecuteTeachStep();
        }
    }
    protected void HandleFailedTeaching() {
        // A failure ends the whole module, not just the current step.
        TeachDimPage(new TeachingDimValues(false));
        CompleteTeaching();
    }

    /// <summary>
    /// Get the dialog box that we said to use. If a different one is still around
    /// we can force it out of existance. NOTE: This may be able to be removed since NextTeach step
    /// will ensure the previous dialog is gone before moving to the next teachstep.
    /// </summary>
    protected FPageConversationDialog GetDialoguePage() {
        if (mDialogPage != null) {
            mDialogPage.TransitionOut();
        }
        // A new dialogue page is made for every step. Any previous one is sent out first so two
        // never overlap.
        mDialogPage = new FPageConversationDialog("ConversationDialog");
        return (mDialogPage);
    }

    protected FPageConversationDialog mDialogPage;
    protected bool mContinueToNextAction;

    // this object is used to show an overlay of objective titles
    protected FPanelObjective mObjectivePanel;

    // ensure users can only tap where they should
    protected FSprite mTeachDimmer;
    protected FSprite[] mTeachDimmers;
    protected FUICollider mTeachCollider;
    protected bool mDraggingCorrectNode;
    protected Action mCompleteAction;

    protected Action mStepUpdate;
    protected Action mStepComplete;

    protected float mLastRefreshTime;
    protected float cRefreshInterval = 3f;
    protected F3DTracker mClickableTracker;
    protected F3DTracker mClickableParentTracker;
    protected FNode mClickTarget;
    protected bool mUseHighlightFXOnClickTarget;
    protected float mHighlightScale = 1f;
    protected bool mBounceClickTarget;
    protected bool mHighlightParentNode;
    protected FGameObjectNode mClickableNode;
    protected FGameObjectNode mClickableParentNode;
    protected FNode mClickableCoveredNode;
    protected bool mClickableCoveredNodeDirty;
    protected float mClickableCoveredNodeAlpha = 1f;
    protected Vector2 mLastClickTargetPos = Vector2.zero;

    protected bool mClickableCoveredNodeDelayedHighlight;




    /// <summary>
    /// The execute step function supports the complexity of deciding how to execute the
    /// given step with all of its special flags and types. 
    /// </summary>
    protected void ExecuteTeachStep() {
        // Ensure that we don't leave the teach collider open to block clicks
        if (mTeachCollider.PassThrough == false) {
            mTeachCollider.PassThrough = true;
        }

        FTeachingBase step = mTeachingSteps[mCurrentStep];
        //Analytics event that a teaching step has started
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTeachFlow(FApp.MetaManager, "TeachFlowEvent", mCurrentModule, TangoMeta.eTeachFlowState.Start, mCurrentStep, mTeachingSteps.Count, step.ToString());
    
        TeachDimPage(step.DimValues);
        if (step is FTeachingDialogue) {
            FTeachingDialogue dialogue = step as FTeachingDialogue;
            FPageConversationDialog page = GetDialoguePage();
            page.SetupData(true,
                           0f,
                           dialogue.ActorName + ".png",
                           dialogue.Title,
                           FUI.Colors.UITitle,
                           dialogue.Dialogue,
                           dialogue.Placement,
                           dialogue.ButtonText,
                           dialogue.OffsetX,
                           dialogue.OffsetY,
                           false,
                           string.Empty,
                           NextTeachStep);

            FApp.HUD.PushPage(page, true, false);
            if (dialogue.TouchHelperStart != null &&
                    SetupTouchHelper(dialogue.TouchHelperStart, null, dialogue.UseHighlightFXs, 1f, dialogue.BounceHighlightedNode) == false) {
                HandleFailedTeaching();
                return;
            }
        } else if (step is FTeachingDialogueCustomButtons) {
            FTeachingDialogueCustomButtons dialogue = step as FTeachingDialogueCustomButtons;
            FPageConversationDialog page = GetDialoguePage();
            page.SetupData(true,
                           0f,
                           dialogue.ActorName + ".png",
                           dialogue.Title,
                           FUI.Colors.UITitle,
                           dialogue.Dialogue,
                           dialogue.Placement,
                           null,
                           dialogue.OffsetX,
                           dialogue.OffsetY,
                           false,
                           string.Empty,
                           NextTeachStep);
            page.SetUpCustomButtons(dialogue);
            FApp.HUD.PushPage(page, true, false);
            if (dialogue.TouchHelperStart != null &&
                    SetupTouchHelper(dialogue.TouchHelperStart, null, dialogue.UseHighlightFXs, 1f, dialogue.BounceHighlightedNode) == false) {
                HandleFailedTeaching();
                return;
            }

        } else if (step is FTeachingDialogueNonModal) {
            FTeachingDialogueNonModal dialogue = step as FTeachingDialogueNonModal;
            FPageConversationDialog page = GetDialoguePage();
            if (string.IsNullOrEmpty(dialogue.ActorName)) {
                page.SetupData(false, 
                    -1f, 
                    null, 
                    dialogue.Title, 
                    FUI.Colors.UITitle, 
                    dialogue.Dialogue, 
                    dialogue.Placement, 
                    null, 
                    dialogue.OffsetX, 
                    dialogue.OffsetY,
                    false,
			        string.Empty,
                    null);
            } else {
                page.SetupData(false, 
                               -1f, 
                               dialogue.ActorName + ".png", 
                               dialogue.Title, 
                               FUI.Colors.UITitle, 
                               dialogue.Dialogue, 
                               dialogue.Placement, 
                               null, 
                               dialogue.OffsetX, 
                               dialogue.OffsetY,
			                   false,
                               string.Empty,
                               null);
            }
            FApp.HUD.PushPage(page, true, false);
            // A non-modal dialogue does not wait: it stays on screen while the loop moves straight
            // on to the next step.
            mContinueToNextAction = true;
        } else if (step is FTeachingDialogueClose) {
            // When the dialogue is idle on stage, its close action advances the tutorial.
            // Otherwise the loop continues at once. HandleUpdate also retries the close each frame
            // while this step is current, which covers a dialogue still mid-transition.
            if ((mDialogPage != null) && mDialogPage.OnStage && mDialogPage.IsTransitioning == false) {
                mDialogPage.SetCloseAction(NextTeachStep);
                mDialogPage.TransitionOut();
            } else {
                mContinueToNextAction = true;
            }
            mHighlightedNodes.Clear();

        } else if (step is FTeachingClick) {
            FTeachingClick click = step as FTeachingClick;
            // Clicks are blocked everywhere until a press lands on the click target.
            // HandleTeachSignalPress then lets that press through.
            mTeachCollider.PassThrough = false;
            if (SetupTouchHelper(click.ClickNode, null, click.UseHighlightFXs, 1f, click.BounceHighlightedNode, click.HighlightParentNode) == false) {
                HandleFailedTeaching();
                return;
            } else {
                mHighlightedNodes.Clear();
                mHighlightedNodes.Add(click.ClickNode);

                if (click.HighlightParentNode && click.ClickNode != null && click.ClickNode.HasParent) {
                    mHighlightedNodes.Add(click.ClickNode.Parent);
                }
                AdjustDialog();
            }
        } else if (step is FTeachingDrag) {
            FTeachingDrag drag = step as FTeachingDrag;
            mDraggingCorrectNode = false;
            mTeachCollider.PassThrough = false;
            FUIScrollListItem dragListItem = drag.DragNode as FUIScrollListItem;
            // The list's own scrolling is switched off so the drag moves the item rather than the
            // list. mStepComplete turns scrolling back on when NextTeachStep leaves this step.
            if (dragListItem != null && dragListItem.List.AllowDragging) {
                dragListItem.List.AllowDragging = false;
                mStepComplete = delegate() {
                    dragListItem.List.AllowDragging = true;
                };
            }

            if (SetupTouchHelper(drag.DragNode,
                                  drag.TouchHelperEnd,
                                  !drag.SuppressHighlight,
                                  drag.HighlightScale,
                                  true,
                                  false) == false) {
                HandleFailedTeaching();
                return;
            } else {
                mHighlightedNodes.Clear();
                mHighlightedNodes.Add(drag.DragNode);
                mHighlightedNodes.Add(drag.DestinationNode);
                AdjustDialog();
            }
        } else if (step is FTeachingMethod) {
            FTeachingMethod call = step as FTeachingMethod;
            // A method step advances straight away unless ManualAdvance is set, in which case
            // something else must call NextTeachStep. It returns early, so the objective panel
            // below is left unchanged for this step.
            call.Method();
            if (call.ManualAdvance == false) {
                NextTeachStep();
            }
            return;
        } else if (step is FTeachingDelay) {
            FTeachingDelay delay = step as FTeachingDelay;
            // A delay of zero or less schedules nothing, so the tutorial stays on this step until
            // something else advances it.
            if (delay.Time > 0f) {
                FGameUtil.DelayExecute(delay.Time, NextTeachStep);
            }
            if (delay.BlockInput == true) {
                mTeachCollider.PassThrough = false;
            }
        }

        // if the next step has a description show the objective panel
        if (step.ObjectiveText!=null) {
            mObjectivePanel.SetParent(this);
            mObjectivePanel.DockInside(this, InnerDock.Left, mObjectivePanel.BackgroundSize, FApp.HUD.PageBlade.SpindleSize.x + 128, 0f); // adding 128 because FApp.HUD (gets cut off)
            mObjectivePanel.SetObjectiveText(null, step.ObjectiveText, string.Empty);
        } else if (mObjectivePanel != null) {
            mObjectivePanel.Unparent();
        }

        MarkDirtyRecursive();
    }
    /// <summary>
    /// This is the top level function that gets called to trigger the teaching steps.
    /// The module is added so that we can determine when a module should show up in a strategy pack.
    /// Also holds onto a call back function for when the teaching is done.
    /// </summary>
    public virtual void BeginTeaching(string module, Action completeAction = null) {
        //Analytics event that the player has just started doing some tutorial steps
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTeachFlow(FApp.MetaManager, "TeachFlowEvent", module, TangoMeta.eTeachFlowState.Start, mCurrentStep, mTeachingSteps.Count, null);

        mIsTeaching = true;
        mCurrentModule = module;

        // Any cancellable server game is cancelled before the tutorial takes over the screen.
        if (FApp.ServerGameManager != null && FApp.ServerGameManager.AllowCancel == true) {
            FApp.ServerGameManager.Cancel();
        }

        if (mTeachingSteps.Any(s => s.ObjectiveText != null) && mObjectivePanel==null) {
            mObjectivePanel = new FPanelObjective();
        }

        // The collider is created and subscribed to presses only once per page. Later calls just
        // reparent it and fill the dialog again.
        if (mTeachCollider == null) {
            mTeachCollider = new FUICollider(this.Name + ".TeachCollider", false);
            mTeachCollider.AddSignalPress(HandleTeachSignalPress);
            mTeachCollider.PassThrough = true;
        }
        mTeachCollider.SetParent(mDialog);
        mTeachCollider.ExpandToFill(mDialog);
        mTeachCollider.MoveToTop();

        // Releases are taken from the global touch manager rather than the collider, because the
        // collider passes input through during a correct press and would miss the release.
        // CompleteTeaching removes this handler.
        Futile.TouchManager.AddSingleTouchEndedAction(HandleTeachSignalEnd);

        FApp.HUD.PageMultiplayer.RefreshOpenPackButton();
        mHackDepth = true; // the tutorial highlighter shows up over the top panels, so raise this page's depth while teaching
        
        mCompleteAction = completeAction;
        // Starting at -1 lets NextTeachStep's increment land on step 0.
        mCurrentStep = -1;
        NextTeachStep();
    }

    protected override void HandleUpdate() {
        base.HandleUpdate();

        bool orientationChanged = false;
        // Orientation is tracked even when not teaching, so a change during a tutorial is compared
        // against the latest value.
        if (mLastOrientation != Futile.Screen.CurrentOrientation) {
            mLastOrientation = Futile.Screen.CurrentOrientation;
            orientationChanged = true;
        }

        if (mIsTeaching == false) {
            return;
        }

        if (mTeachCollider != null) {
            mTeachCollider.MoveToTop();
        }

        /// <summary>
        /// For the intance case of a node that needs to live update its state,
        /// we have a update delegate to be executed.
        /// </summary>
        if (mStepUpdate != null) {
            mStepUpdate();
        }

        // Every three seconds the whole page is marked dirty during teaching.
        if (Time.time - mLastRefreshTime >= cRefreshInterval) {
            mLastRefreshTime = Time.time;
            MarkDirtyRecursive();
        }

        if (mClickableCoveredNode != null && mClickableCoveredNodeDirty) {
            // The 2D node underneath is faded almost to invisible once, on the first update after
            // SetupTouchHelper, so only the 3D ghost drawn above it is seen. HideTouchHelper
            // restores the alpha saved in mClickableCoveredNodeAlpha, so that value must be
            // captured before this line runs.
            mClickableCoveredNode.Alpha = 0.01f;
            mClickableCoveredNodeDirty = false;
        }

        // The highlight is created hidden in SetupTouchHelper and only shown here, one update
        // later, after the ghost and its position have been set. Reassigning Anchor to its own
        // value and marking dirty re-applies its placement before it first becomes visible.
        if (mClickableCoveredNodeDelayedHighlight) {
            mClickableCoveredNodeDelayedHighlight = false;
            mLazyHighlightFX.Visible = true;
            mLazyHighlightFX.Anchor = mLazyHighlightFX.Anchor;
            mLazyHighlightFX.MarkDirtyRecursive ();
            if (mFocusHighlightFX != null) {
                mFocusHighlightFX.Visible = true;
                mFocusHighlightFX.Anchor = mFocusHighlightFX.Anchor;
                mFocusHighlightFX.MarkDirtyRecursive ();
            }
        }

        /// <summary>
        /// Sometimes we need to have nodes above everything else, but like the
        /// graphic tutorial, we don't want it in the middle (where there are 3d entities)
        /// So we trick raw the depths of the 3d trackers
        /// </summary>
        if (mClickableNode != null) {
            // The ghost trackers are pushed to depth 3000 every frame. This keeps them above the
            // page while other content may have reset depths since the last frame.
            mClickableTracker.UpdateDepths(3000);
            if (mClickableParentTracker != null) {
                mClickableParentTracker.UpdateDepths(3000);
            }
        }
    
        /// <summary>
        /// Once we have both the 3d focus on correct card and bouncing attention graphics, we might
        /// not be the same size in the user interface. We keep them at the target's current position.
        /// </summary>
        if (mClickableNode != null) {
            FNode targetNodeParent = mClickTarget.HasParent ? mClickTarget.Parent : mClickTarget;
            Vector2 screenPos = mDialog.ScreenToLocal(targetNodeParent.LocalToScreen(mClickTarget.Position));
            // Positions are written only when the target has moved, so a static target causes no
            // per-frame writes. The ghost, the highlight and the focus highlight always move
            // together to the target's screen position mapped into the dialog.
            if (mLastClickTargetPos.x != screenPos.x || mLastClickTargetPos.y != screenPos.y) {
                mClickableNode.Position = screenPos;
                mLazyHighlightFX.Position = screenPos;
                mLastClickTargetPos = screenPos;
                if(mFocusHighlightFX!=null){
                    mFocusHighlightFX.Position = screenPos;
                }
            }
        }

        if (mClickableNode != null && mClickableTracker != null) {
            bool requiresUVUpdate = mClickableTracker.CheckForFontAtlasChanges3();
            if (mClickableParentTracker != null) {
                requiresUVUpdate |= mClickableParentTracker.CheckForFontAtlasChanges3();
            }

            // A screen rotation or a font atlas rebuild invalidates the ghost's layout or UVs. The
            // whole touch helper is rebuilt from the values SetupTouchHelper stored, and if the
            // rebuild fails the tutorial ends.
            if (orientationChanged || (requiresUVUpdate && mClickTarget != null)) {
                if (SetupTouchHelper(mClickTarget,
                                     mLastDestinationNode,
                                     mUseHighlightFXOnClickTarget,
                                     mHighlightScale,
                                     mBounceClickTarget,
                                     mHighlightParentNode) == false) {
                    HandleFailedTeaching();
                    return;
                }
            }
        }

        // This handles a dialogue that was transitioning when its close step started. The close is
        // retried each frame until the dialogue is idle, or the loop continues if the dialogue is
        // gone.
        if (mTeachingSteps != null && mCurrentStep < mTeachingSteps.Count && mTeachingSteps[mCurrentStep] is FTeachingDialogueClose) {
            if (mDialogPage == null) {
                mContinueToNextAction = true;
            } else if(mDialogPage.OnStage  && mDialogPage.IsTransitioning == false) {
                mDialogPage.SetCloseAction(NextTeachStep);
                mDialogPage.TransitionOut();
            }
        }
    }
    public void HandleTeachSignalPress(FUICollider collider, FTouch touch) {
        // bail out if we are not teaching
        if (mIsTeaching == false) {
            return;
        }

        // something has recently been added to the page, so the touch helper has
        // to be pushed back to the top to prevent the story underneath from being 
        // accidentally triggered by the player's tap
        mTeachCollider.MoveToTop();

        // HandleTeachSignalPress indexes the current step directly, so it must only run while
        // mCurrentStep is within the step list.
        if (mTeachingSteps[mCurrentStep] is FTeachingDrag) {
            /// <summary>
            /// For drag events we set the teach collider to be touchable, then see if
            /// the user is touching in the right node. If so, it flags it as a correct path.
            /// Nothing happens on press.
            /// </summary>
            mDraggingCorrectNode = false;
            FTeachingDrag t = (FTeachingDrag)mTeachingSteps[mCurrentStep];
            if (t.DragNode == null) {
                return;
            }
            // A press on the drag node lets input through, so the real node receives the drag.
            // mDraggingCorrectNode marks that the release should be checked against the
            // destination.
            if (IsPointOverNode(touch.Position, t.DragNode)) {
                mTeachCollider.PassThrough = true;
                mDraggingCorrectNode = true;

                // the highlight around a deck entry is removed once the player starts dragging it
                if (mClickTarget != null &&
                        mClickTarget is FDeckBuilderDeckEntry) {
                    if (mHighlightFX != null) {
                        FNode.Cleanup(mHighlightFX);
                        mHighlightFX = null;
                    }
                    if (mFocusHighlightFX != null) {
                        FNode.Cleanup(mFocusHighlightFX);
                        mFocusHighlightFX = null;
                    }
                }
            }
        } else if (mTeachingSteps[mCurrentStep] is FTeachingClick) {
            FTeachingClick c = (FTeachingClick)mTeachingSteps[mCurrentStep];
            if (IsPointOverNode(touch.Position, c.ClickNode)) {
                mTeachCollider.PassThrough = true;
                // With AdvancedOnPress set, the tutorial advances on the press itself. Otherwise
                // the press is only marked, and HandleTeachSignalEnd advances on a matching
                // release.
                if (c.AdvancedOnPress == true) {
                    this.NextTeachStep();
                } else {
                    mDraggingCorrectNode = true;
                }
            } else if (mClickableNode != null) {
                Flash(mClickableNode, c.HighlightScale);
            } else {
                Flash(c.ClickNode, c.HighlightScale);
            }
        }
    }
    public void HandleTeachSignalFromAnotherPage() {
        // This guards the index, because other pages may call it while no tutorial step is active.
        if (mTeachingSteps == null || mTeachingSteps.Count <= mCurrentStep || mCurrentStep < 0) {
            return;
        }
        if (IsTeaching == false) {
            return;
        }
        if (mTeachingSteps[mCurrentStep] is FTeachingClick) {
            FTeachingClick c = (FTeachingClick)mTeachingSteps[mCurrentStep];
            if (mClickableNode != null) {
                Flash(mClickableNode, c.HighlightScale);
            } else {
                Flash(c.ClickNode, c.HighlightScale);
            }
        }
    }
    public void HandleTeachSignalEnd(FTouch touch) {
        // bail out if we are not teaching
        if (mIsTeaching == false) {
            return;
        }

        if (mTeachingSteps[mCurrentStep] is FTeachingDrag) {
            if (mDraggingCorrectNode) {
                // the dragging mode continues as long as the player keeps the finger down, so when a press
                // is released and we have not been in dragging mode, we just ignore.
                //
                // If we are dragging, then we need to see if the current touch position is over the 
                // allowable destination. If it is, advance the tutorial.
                FTeachingDrag t = (FTeachingDrag)mTeachingSteps[mCurrentStep];
                if (t.DragNode == null) {
                    return;
                }
                // With Inverse set, success means being released anywhere off the destination.
                if ((t.Inverse == false && IsPointOverNode(touch.Position, t.DestinationNode)) ||
                    (t.Inverse == true && IsPointOverNode(touch.Position, t.DestinationNode) == false)) {
                    if (t.CompleteOnDrag) {
                        this.NextTeachStep();
                    } else {
                        // When CompleteOnDrag is false, a successful drop restarts the drag helper
                        // and stays on this step.
                        if (SetupTouchHelper(t.DragNode, t.TouchHelperEnd) == false) {
							HandleFailedTeaching();
                            return;
                        }
                    }
                } else if (t.GetDragNode != null || t.GetDestinationNode != null) {
                    if (SetupTouchHelper(t.DragNode, t.TouchHelperEnd) == false) {
                        HandleFailedTeaching();
                        return;
                    }
                }
            }
        } else if (mTeachingSteps[mCurrentStep] is FTeachingClick) {
            /// <summary>
            /// For a press or click mode of the tutorial (which we really only use for the click, but whatever), 
            /// when the user releases is right after they pressed. This is just a final check that they release
            /// in the same location, then we advance the tutorial.
            /// </summary>
            if (mDraggingCorrectNode) {
                FTeachingClick t = (FTeachingClick)mTeachingSteps[mCurrentStep];
                if (t.AdvancedOnPress == false) {
                    if(t.ClickNodeCollider != null) {
                        // A release within 150 units of the collider's rectangle still counts, so
                        // a slight slip of the finger after a correct press still advances.
                        if(IsPointOverCollider(touch.Position, t.ClickNodeCollider, 150f )) {
                            this.NextTeachStep();
                        }
                    } else if(IsPointOverNode(touch.Position, t.ClickNode)) {
                        this.NextTeachStep();
                    }
                    
                }
            }

        } else { // we don't want to put the dragging state false for the click handler... but there is no reason to check for success, so just reset the state.
            return;
        }
        // After any drag or click release, the correct-press flag is cleared and input is blocked
        // again, so the next press must start over on the target.
        mDraggingCorrectNode = false;
        mTeachCollider.PassThrough = false;
    }

    protected bool IsPointOverNode(Vector2 position, FNode node, bool ignoreX = false, bool ignoreY = false) {
        if (node == null) {
            return false;
        }

		// A node without a parent has no frame for its extents, so it never counts as hit.
		if( node.Parent == null )
		{
			return false;
		}
		
        Rect r = node.Extents;
        // The extents are local to the parent, so only their centre is converted to global
        // coordinates. Scale or rotation between the node and the stage is not applied to the
        // rectangle's size.
        r.center = node.Parent.LocalToGlobal(r.center);

        bool success = true;

        if (ignoreX == false) {
            // The edges are inclusive: a point exactly on xMin or xMax counts as over the node.
            if (r.xMin > position.x || r.xMax < position.x) {
                success = false;
            }
        }

        if (ignoreY == false) {
            if (r.yMin > position.y || r.yMax < position.y) {
                success = false;
            }
        }

        return (success);
    }

    protected bool IsPointOverCollider(Vector2 position, FUICollider collider, float allowedDistanceFromExtents = 0f) {

        if (IsPointOverNode(position, collider))
        {
            return true;
        }

        // The precise check is tried first. Only if it fails is the distance tolerance applied.
        if (collider.ContainsPoint(position, null)) {
            return true;
        }
        Vector2 dialogPos = this.GlobalToLocal(position);
        Rect c = collider.ColliderRect;
        c.center = collider.Parent.LocalToGlobal(c.center);
        float distance = c.DistanceToPoint(dialogPos);

        if (distance < allowedDistanceFromExtents) {
            return true;
        }

        return (false);
    }

    public virtual void CompleteTeaching() {
        //Analytics for the completion of a tutorial module or for the completion of a set of teaching steps
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTeachFlow(FApp.MetaManager, "TeachFlowEvent", mCurrentModule, TangoMeta.eTeachFlowState.Complete, mCurrentStep, mTeachingSteps.Count, null);

        // The steps are cleared first, so CompleteTeaching and HideTouchHelper leave no step for
        // NextTeachStep or the touch handlers to act on.
        ClearTeachingSteps();

        if (mTeachCollider != null) {
            mTeachCollider.Unparent();
        }
        if (mObjectivePanel != null) {
            mObjectivePanel.Unparent();
        }
        if (mDialogPage != null) {
            mDialogPage.TransitionOut();
        }

        HideTouchHelper();
        mIsTeaching = false;
        mCurrentModule = string.Empty;
        mStepUpdate = null;

        Futile.TouchManager.RemoveSingleTouchEndedAction(this.HandleTeachSignalEnd);

        FApp.HUD.PageMultiplayer.RefreshOpenPackButton();
        mHackDepth = false;
        FApp.HUD.SyncPageDepths();
        LayoutPage();
        // The caller's callback runs last, after the page's depth and layout are restored, so it
        // may safely start another tutorial.
        if (mCompleteAction != null) {
            mCompleteAction();
        }
    }
    #endregion

    #region Teaching Interface
    /// <summary>
    /// These are the public fundtions you can use to add a new teaching steps
    /// to your teaching chain.
    /// </summary>
    /// <param name="action"></param>
    /// <param name="manualAdvance"></param>
    /// <returns></returns>
    public FTeachingMethod AddTeachMethodCall(Action action, bool manualAdvance = false) // use this when the teach step is a call, like ServerGameManager.StartGame
    {

        FTeachingMethod teachingMethod = new FTeachingMethod();
        teachingMethod.Method = action;
        teachingMethod.ManualAdvance = manualAdvance;
        mTeachingSteps.Add(teachingMethod);
        return (teachingMethod);
    }
    // Shows a dialog teaching
    // If highlightNode is assigned, the user can drag from the highlightNode to the destinationnode
    public FTeachingDialogue AddTeachDialogue(string actorName, 
                                              string title, 
                                              string dialogue,
                                              string objectiveText = null,
                                              FNode highlightNode = null,
                                              InnerDock placement = InnerDock.Left,
                                              Func<FNode> getHighlightNode = null,
                                              bool useFXsOnHighlightedNode = true,
                                              bool bounceHighlightedNode = true,
                                              int offsetX = 0,
                                              int offsetY = 0,
                                              string buttonText = null) {
        FTeachingDialogue teachingDialogue = new FTeachingDialogue();
        teachingDialogue.ActorName = actorName;
        teachingDialogue.Title = title;
        teachingDialogue.Dialogue = dialogue;
        teachingDialogue.ObjectiveText = objectiveText;
        teachingDialogue.ButtonText = buttonText;
        teachingDialogue.TouchHelperStart = highlightNode;
        teachingDialogue.GetTouchHelperStart = getHighlightNode;
        teachingDialogue.UseHighlightFXs = useFXsOnHighlightedNode;
        teachingDialogue.BounceHighlightedNode = bounceHighlightedNode;
        teachingDialogue.Placement = placement;
        teachingDialogue.OffsetX = offsetX;
        teachingDialogue.OffsetY = offsetY;
        mTeachingSteps.Add(teachingDialogue);
        return (teachingDialogue);
    }
    public FTeachingDialogueCustomButtons AddTeachDialogueCustomButtons(string actorName,
                                              string title,
                                              string dialogue,
                                              FUIButton button0,
                                              FUIButton button1 = null,
                                              string objectiveText = null,
                                              FNode highlightNode = null,
                                              InnerDock placement = InnerDock.Left,
                                              Func<FNode> getHighlightNode = null,
                                              bool useFXsOnHighlightedNode = true,
                                              bool bounceHighlightedNode = true,
                                              int offsetX = 0,
                                              int offsetY = 0) {
        FTeachingDialogueCustomButtons teachingDialogue = new FTeachingDialogueCustomButtons();
        teachingDialogue.ActorName = actorName;
        teachingDialogue.Title = title;
        teachingDialogue.Dialogue = dialogue;
        teachingDialogue.ObjectiveText = objectiveText;
        teachingDialogue.TouchHelperStart = highlightNode;
        teachingDialogue.GetTouchHelperStart = getHighlightNode;
        teachingDialogue.UseHighlightFXs = useFXsOnHighlightedNode;
        teachingDialogue.BounceHighlightedNode = bounceHighlightedNode;
        teachingDialogue.Placement = placement;
        teachingDialogue.OffsetX = offsetX;
        teachingDialogue.OffsetY = offsetY;
        teachingDialogue.Button0 = button0;
        teachingDialogue.Button1 = button1;
        mTeachingSteps.Add(teachingDialogue);
        return (teachingDialogue);
    }

    // Shows a dialog teaching
    // If highlightNode is assigned, the user can drag from the highlightNode to the destinationnode
    public FTeachingDialogueNonModal AddTeachDialogueNonModal(string actorName, 
                                              string title, 
                                              string dialogue,
                                              string objectiveText = null,
                                              FNode highlightNode = null,
                                              InnerDock placement = InnerDock.Left,
                                              Func<FNode> getHighlightNode = null,
                                              int offsetX = 0,
                                              int offsetY = 0) {
        FTeachingDialogueNonModal teachingDialogue = new FTeachingDialogueNonModal();
        teachingDialogue.ActorName = actorName;
        teachingDialogue.Title = title;
        teachingDialogue.Dialogue = dialogue;
        teachingDialogue.ObjectiveText = objectiveText;
        teachingDialogue.TouchHelperStart = highlightNode;
        teachingDialogue.GetTouchHelperStart = getHighlightNode;
        teachingDialogue.Placement = placement;
        teachingDialogue.OffsetX = offsetX;
        teachingDialogue.OffsetY = offsetY;
        mTeachingSteps.Add(teachingDialogue);
        return (teachingDialogue);
    }

    public FTeachingDialogueClose AddTeachDialogueClose() {
        FTeachingDialogueClose teachingClose = new FTeachingDialogueClose();
        mTeachingSteps.Add(teachingClose);
        return (teachingClose);
    }

    /// <summary>
    /// Add a teaching step for a drag event. This just allows us to draw attention around
    /// the nodes. 
    /// </summary>
    /// <param name="dragNode"></param>
    /// <param name="destinationNode"></param>
    /// <param name="objectiveText"></param>
    /// <param name="dragHelperTarget"></param>
    /// <param name="inverse">Inverse means the user needs to drag it off the destination</param>
    /// <param name="completeOnDrag"></param>
    /// <returns></returns>
    public FTeachingDrag AddTeachDrag(FNode dragNode,
                                        FNode destinationNode,
                                        string objectiveText = null,
                                        FNode dragHelperTarget = null,
                                        bool inverse = false,
                                        bool completeOnDrag = true,
                                        bool suppressHighlight = false,
                                        float highlightScale = 1f) {
        FTeachingDrag drag = new FTeachingDrag();

        drag.DragNode = dragNode;
        drag.DestinationNode = destinationNode;
        drag.ObjectiveText = objectiveText;
        drag.Inverse = inverse;
        drag.CompleteOnDrag = completeOnDrag;
        drag.SuppressHighlight = suppressHighlight;
        drag.HighlightScale = highlightScale;
        // When no helper target is given, the hand animates to the destination node.
        drag.TouchHelperEnd = dragHelperTarget != null ? dragHelperTarget : destinationNode;
        mTeachingSteps.Add(drag);


        return (drag);

    }
    public FTeachingDrag AddTeachDrag(Func<FNode> getDragNode,
                                        FNode destinationNode,
                                        string objectiveText = null,
                                        FNode dragHelperTarget = null,
                                        bool inverse = false,
                                        bool completeOnDrag = true,
                                        bool suppressHighlight = false,
                                        float highlightScale = 1f) {
        // The getter is called once here to fill DragNode. The getter itself is kept on the step
        // for later use.
        FTeachingDrag drag = AddTeachDrag(getDragNode(), destinationNode, objectiveText, dragHelperTarget, inverse, completeOnDrag, suppressHighlight, highlightScale);
        drag.GetDragNode = getDragNode;
        return (drag);
    }
    public FTeachingClick AddTeachClick(FNode clickNode,
                                        FUICollider clickNodeCollider,
                                        string objectiveText = null,
                                        bool useHighlightFXs = true,
                                        bool bounceClickTarget = true,
                                        bool highlightParentNode = false,
                                        bool advanceStepOnPress = false,
                                        float highlightScale = 1f) {
        FTeachingClick click = new FTeachingClick();

        click.ClickNode = clickNode;
        click.ClickNodeCollider = clickNodeCollider;
        click.ObjectiveText = objectiveText;
        click.UseHighlightFXs = useHighlightFXs;
        click.BounceHighlightedNode = bounceClickTarget;
        click.HighlightParentNode = highlightParentNode;
        click.AdvancedOnPress = advanceStepOnPress;
        click.HighlightScale = highlightScale;
        mTeachingSteps.Add(click);

        return (click);
    }

    public FTeachingClick AddTeachClick(Func<FNode> getClickNode,
                                        Func<FUICollider> getClickNodeCollider,
                                        string objectiveText = null,
                                        bool advanceStepOnPress = false) {
        FTeachingClick click = new FTeachingClick();
        click.GetClickNode = getClickNode;
        click.GetClickNodeCollider = getClickNodeCollider;
        click.ObjectiveText = objectiveText;
        click.AdvancedOnPress = advanceStepOnPress;
        mTeachingSteps.Add(click);

        return (click);
    }


    /// <summary>
    /// Add a teaching step that waits for the given time before moving on,
    /// optionally blocking input while it waits.
    /// </summary>
    /// <param name="time"></param>
    /// <param name="blockInput"></param>
    /// <returns></returns>
    public FTeachingDelay AddTeachDelay(float time = -1f, bool blockInput = false) {
        FTeachingDelay delay = new FTeachingDelay();

        delay.Time = time;
        delay.BlockInput = blockInput;
        mTeachingSteps.Add(delay);

        return (delay);
    }
    #endregion

    #region Implementation
    /// <summary>
    /// Called between teach steps, if you want to remove all of the remaining steps, call this.
    /// </summary>
    public void ClearTeachingSteps() {
        mTeachingSteps.Clear();
    }
    /// <summary>
    /// Highlights and bounces a node without the touch helper ghost.
    /// </summary>
    /// <param name="dragNode"></param>
    /// <param name="highlight"></param>
    /// <param name="highlightScale"></param>
    /// <param name="bounce"></param>
    /// <param name="dimPage"></param>
    /// <returns></returns>
    protected bool MultipleTouchHelper(FNode dragNode, bool highlight = true, float highlightScale = 1f, bool bounce=true, bool dimPage = true) {
        // This returns false for a null node or a node that is off stage, matching
        // SetupTouchHelper so callers can treat both helpers the same way.
        if (dragNode == null) {
            return (false);
        }
        if (dragNode.Stage == null) {
            return (false);
        }

        TeachDimPage(dimPage ? new TeachingDimValues(true) : new TeachingDimValues(false));

        // On the target node, add the glow and move it to be on top.
        mClickTarget = dragNode;
        dragNode.MoveToTop();

        if (highlight) {
            mLazyHighlightFX.SetParent(dragNode);
            mLazyHighlightFX.DockInside(dragNode, InnerDock.Center, 1f, 1f);
            mLazyHighlightFX.MoveToBottom();
            if (mFocusHighlightFX!=null){
                mFocusHighlightFX.SetParent(dragNode);
                mFocusHighlightFX.DockInside(dragNode, InnerDock.Center, dragNode.Extents.size);
                mFocusHighlightFX.MoveToBottom();
            }
        }

        // The bounce is applied to the real node here because this helper makes no ghost.
        // HideTouchHelper only stops it if the node is in mHighlightedNodes or mBouncedNodes.
        if (bounce) {
            // after that setup the little bounce pulsing around the card
            mClickTarget.RemoveAllActions();
            FEntityActionSequence seq = new FEntityActionSequence(new FEntityActionTweenPropertyToFloat(0.5f, "Scale", 1f, 1.2f, GoEaseType.Linear),
                                                                  new FEntityActionTweenPropertyToFloat(0.5f, "Scale", 1.2f, 1f, GoEaseType.BounceIn));
            FEntityActionRepeat repeat = new FEntityActionRepeat(-1, seq);
            mClickTarget.AddAction(repeat);
        }

        return (true);
    }
    protected bool SetupTouchHelper(FNode dragNode,
                                     FNode destinationNode = null,
                                     bool highlight = true,
                                     float highlightScale = 1f,
                                     bool bounce = true,
                                     bool highlightParentNode = false) {
        // These values are stored before any early return, so HandleUpdate can rebuild the exact
        // same helper after a rotation or an atlas change.
        mLastDestinationNode = destinationNode;

        // The previous ghosts, highlights and hand are removed first, so repeated calls never
        // leave stale FX nodes behind.
        HideTouchHelper();

        if (dragNode == null) {
            return (false);
        }
        if (dragNode.Stage == null) {
            return (false);
        }

        FNode dragNodeParent = dragNode.HasParent ? dragNode.Parent : dragNode;
        mClickTarget = dragNode;
        mUseHighlightFXOnClickTarget = highlight;
        mHighlightScale = highlightScale;
        mBounceClickTarget = bounce;
        mHighlightParentNode = highlightParentNode;

        Vector2 startPos = mDialog.ScreenToLocal(dragNodeParent.LocalToScreen(dragNode.Position));
        Vector2 screenPos = dragNodeParent.LocalToScreen(dragNode.Position);
        // A target more than 10 units off screen cannot be shown or tapped, so setup fails. Every
        // caller treats false as a reason to end teaching.
        if (Futile.Screen.WithinScreen(screenPos.x, screenPos.y, 10f) == false) {
            return (false);
        }

        // now for the card I am targeting, lets fancially position it on the top depth
        // and put a glow around it, then bounce it around a bit to draw the attention to it.
        // We want this to be above most nodes, short of the dialog so we adjust its depth but clamp to the top of the dialog.
        dragNode.MoveToTop();

        // With no destination this is a tap step. The page is dimmed and a 3D ghost of the target
        // is raised above the dimmer. This path returns before the hand animation, so tap steps
        // never show a hand.
        if (destinationNode == null) {
            // Apparently we allow the player to press anywhere on the screen and we consider that a valid tap, even for
            // nodes and spells that are in the deck BEHIND this very FX. So, we dim out everything.
            TeachDimPage(new TeachingDimValues(true));
            if (highlight) {
                // On the target node, add the glow and move it to be on top.
                mClickableCoveredNodeDelayedHighlight = true;

                mLazyHighlightFX.SetParent(mDialog);
                mLazyHighlightFX.DockInside(mDialog, InnerDock.Center, 1f, 1f);
                mLazyHighlightFX.Position = startPos;
                // This stays hidden until HandleUpdate sees mClickableCoveredNodeDelayedHighlight
                // and reveals it.
                mLazyHighlightFX.Visible = false;
                if (mFocusHighlightFX!=null){
                    mFocusHighlightFX.SetParent(mDialog);
                    mFocusHighlightFX.DockInside(mDialog, InnerDock.Center, dragNode.Extents.size);
                    mFocusHighlightFX.Position = startPos;
                    mFocusHighlightFX.Visible = false;
                }
            }

            // In order to allow the user to start interacting with a 2d node by pressing on a 3d node, we need to make
            // a new 3d node that is "parented" into this 2d node.
            
            GameObject dragNodeGhost = dragNode.Make3D(false, false, null, null, true);
			
            GameObject dragNodeParentGhost = (highlightParentNode && dragNode.HasParent) ? dragNode.Parent.Make3D(false, false, null, null, true) : null;
            
            // Without a ghost there is nothing to tap, so setup reports failure. The message built
            // here is not logged or returned.
            if (dragNodeGhost == null) {
                string ownerNodeName = "SetupTouchHelper failed: unable to make 3d Node ";
                if (dragNode != null) {
                    ownerNodeName = ownerNodeName + "nodeName: " + dragNode.Name;
                    if (dragNode.Stage == null) {
                        ownerNodeName += "  dragnode.Stage == null ";
                    }
                }
                
                return (false);
            }
            if (dragNodeParentGhost != null) {
                Vector2 parentParentPos = mDialog.ScreenToLocal(dragNodeParent.Parent.LocalToScreen(dragNode.Parent.Position));
                // this is when we want to highlight a parent node
                // we load the main card node as a gameObject, so the 2d parant does not exist in the 3d world
                // so we make the 2d parent in the 3d world, then instantiate the main card node ghost within that
                mClickableParentNode = new FGameObjectNode(dragNodeParentGhost, false);
                mClickableParentNode.SetParent(mDialog);
                mClickableParentNode.DockInside(mDialog, InnerDock.Center, 1f, 1f);
                
                mClickableParentNode.GameObj.transform.localEulerAngles = new Vector3(0f, 180f, 0f);
                mClickableParentTracker = mClickableParentNode.GameObj.GetComponent<F3DTracker>();
                // The parent ghost sits at 2900, just under the clicked ghost at 3000, so the card
                // always draws over its highlighted parent.
                mClickableParentTracker.OffsetDepth = 2900;
                mClickableParentNode.Position = parentParentPos;
                foreach(MeshFilter mesh in mClickableParentNode.GameObj.GetComponentsInChildren<MeshFilter>()){
                    // This uses the same offset as the child ghost, but relative to
                    // parentParentPos. The parent ghost's meshes keep their built location while
                    // its node origin sits at the parent's position.
                    mesh.transform.localPosition = -parentParentPos;
                }
                mClickableCoveredNode = dragNode.Parent;
            } else {
                mClickableCoveredNode = dragNode;
            }

            mClickableNode = new FGameObjectNode(dragNodeGhost, false);
            
            mClickableNode.SetParent(mDialog);
            mClickableNode.DockInside(mDialog, InnerDock.Center, 1f, 1f);
            
            mClickableNode.GameObj.transform.localEulerAngles = new Vector3(0f, 180f, 0f);
            mClickableTracker = mClickableNode.GameObj.GetComponent<F3DTracker>();
            mClickableTracker.OffsetDepth = 3000;//3175 is to highlight NEW cards. 3000 will be okay as long as we don't do any strategy cover stuff
            mClickableNode.Position = startPos;
            foreach (MeshFilter mesh in mClickableNode.GameObj.GetComponentsInChildren<MeshFilter>())
            {
                // Each mesh is offset by the negative of startPos, so it stays where Make3D built
                // it while the node's own origin sits at startPos. The scale bounce on
                // mClickableNode then pulses around the target instead of around the dialog
                // centre. For example, with startPos (120, -40) every child mesh gets local
                // position (-120, 40).
                mesh.transform.localPosition = -startPos;
            }
            mClickableCoveredNodeDirty = true;
            // The alpha is saved before HandleUpdate lowers it to 0.01, so HideTouchHelper can put
            // back the covered node's real alpha rather than the faded one.
            mClickableCoveredNodeAlpha = mClickableCoveredNode.Alpha;


            // Posters and collection entries pulse gently, scaling to 1.05 over 0.7 s each way for
            // a 1.4 s cycle, and their highlight pulses with them. Other targets pulse to 1.2 over
            // 0.5 s each way for a 1 s cycle. A repeat count of -1 loops until the actions are
            // removed.
            if (bounce) {
                mClickableNode.RemoveAllActions();
                if (dragNode is FPageSoloCampaignPoster ||
                    dragNode is FCollectionSelectorEntry) {
                    FEntityActionSequence seq = new FEntityActionSequence(
                        new FEntityActionTweenPropertyToFloat(0.7f, "Scale", 1f, 1.05f, GoEaseType.Linear),
                        new FEntityActionTweenPropertyToFloat(0.7f, "Scale", 1.05f, 1f, GoEaseType.SineInOut));
                    FEntityActionRepeat repeat = new FEntityActionRepeat(-1, seq);
                    mClickableNode.AddAction(repeat);

                    if (highlight) {
                        mLazyHighlightFX.RemoveAllActions();
                        FEntityActionSequence seq2 = new FEntityActionSequence(
                            new FEntityActionTweenPropertyToFloat(0.7f, "Scale", 1f, 1.05f, GoEaseType.Linear),
                            new FEntityActionTweenPropertyToFloat(0.7f, "Scale", 1.05f, 1f, GoEaseType.SineInOut));
                        FEntityActionRepeat repeat2 = new FEntityActionRepeat(-1, seq2);
                        mLazyHighlightFX.AddAction(repeat2);
                    }
                }
                else {
                    FEntityActionSequence seq = new FEntityActionSequence(new FEntityActionTweenPropertyToFloat(0.5f, "Scale", 1f, 1.2f, GoEaseType.Linear),
                                                                          new FEntityActionTweenPropertyToFloat(0.5f, "Scale", 1.2f, 1f, GoEaseType.SineInOut));
                    FEntityActionRepeat repeat = new FEntityActionRepeat(-1, seq);
                    mClickableNode.AddAction(repeat);
                    if (highlight) {
                        // The glow prefab is sized for a default button, so it is stretched by the
                        // ratio of the target's extents to FUIButton.DefaultSize. A node twice the
                        // default width gets ScaleX 2.
                        mLazyHighlightFX.ScaleX = dragNode.Extents.size.x / FUIButton.DefaultSize.x;
                        mLazyHighlightFX.ScaleY = dragNode.Extents.size.y / FUIButton.DefaultSize.y;
                    }
                }
            }


            return (true);
        }

        if (highlight) {
            // On the target node, add the glow and move it to be on top.
            mLazyHighlightFX.SetParent(dragNode);
            mLazyHighlightFX.DockInside(dragNode, InnerDock.Center, 1f, 1f);
			mLazyHighlightFX.GameObj.transform.eulerAngles = new Vector3(0f, 180f, 0f);
			// This multiplies the prefab's scale by the larger side of the target, so the glow is
			// square and covers the longer edge. For example, a 200 by 100 node with
			// highlightScale 1.5 multiplies the scale by 300. The multiplication compounds, and it
			// relies on HideTouchHelper having destroyed the previous highlight so the lazy getter
			// supplies a fresh one.
			mLazyHighlightFX.GameObj.transform.localScale *= Mathf.Max( dragNode.Extents.size.x, dragNode.Extents.size.y ) * highlightScale;
            mLazyHighlightFX.MoveToBottom();
            if (mFocusHighlightFX!=null){
                mFocusHighlightFX.SetParent(dragNode);
                mFocusHighlightFX.DockInside(dragNode, InnerDock.Center, 1f, 1f);
                mFocusHighlightFX.GameObj.transform.eulerAngles = new Vector3(0f, 0f, 90f);
                mFocusHighlightFX.GameObj.transform.localScale *= Mathf.Max( dragNode.Extents.size.x, dragNode.Extents.size.y ) * highlightScale;
                mFocusHighlightFX.MoveToBottom();
            }
        }

        // finally on the destination node, lets add a ghosty hand to show how to move the cards, by putting him
        // on the desination node then moving him to the starting node.
        Vector2 endPos = Vector2.zero;
        mLazyHandFX.SetParent(mDialog);
        // This is the hand's full size. The animation below reads it as the target when it grows
        // back in, so it must be set before seq3 is built.
        mLazyHandFX.Scale = 150f;
        FNode destinationNodeParent = destinationNode.HasParent ? destinationNode.Parent : destinationNode;
        endPos = mDialog.ScreenToLocal(destinationNodeParent.LocalToScreen(destinationNode.Position));
        Vector2 screenPos2 = destinationNodeParent.LocalToScreen(destinationNode.Position);
        // If the destination is more than 10 units outside the screen, the helper fails. The
        // caller then ends the whole tutorial through HandleFailedTeaching.
        if (Futile.Screen.WithinScreen(screenPos2.x, screenPos2.y, 10f) == false) {
            return (false);
        }
        // The hand loop runs one cycle of about 2.6 seconds: it jumps to startPos, grows from 0 to
        // 150 over 0.3 s, glides to endPos over 2 s with x and y tweened together, then shrinks
        // over 0.3 s. It repeats until HideTouchHelper cleans the hand up.
        FEntityActionSequence seq3 = new FEntityActionSequence(
            new FEntityActionCallMethod(delegate() { mLazyHandFX.Position = startPos; }, false),
            new FEntityActionTweenPropertyToFloat(0.3f, "Scale", 0f, mLazyHandFX.Scale, GoEaseType.BackIn),
            new FEntityActionSpawn(new FEntityActionTweenPropertyToFloat(2f, "x", startPos.x, endPos.x, GoEaseType.Linear),
                                   new FEntityActionTweenPropertyToFloat(2f, "y", startPos.y, endPos.y, GoEaseType.Linear)),
            new FEntityActionTweenPropertyToFloat(0.3f, "Scale", mLazyHandFX.Scale, 0f, GoEaseType.Punch));
        
        FEntityActionRepeat repeat3 = new FEntityActionRepeat(-1, seq3);
        mLazyHandFX.AddAction(repeat3);

        return (true);
    }
    protected void HideTouchHelper() {
        if (mHighlightFX != null) {
            FNode.Cleanup(mHighlightFX);
            mHighlightFX = null;
        }
        if (mFocusHighlightFX!=null){
            FNode.Cleanup(mFocusHighlightFX);
            mFocusHighlightFX = null;
        }
        if (mHandFX != null) {
            FNode.Cleanup(mHandFX);
            mHandFX = null;
        }
        if (mClickableNode != null) {
            FNode.Cleanup(mClickableNode);
            mClickableNode = null;
        }
        if (mClickableParentNode!=null){
            FNode.Cleanup(mClickableParentNode);
            mClickableParentNode = null;
        }
        if (mClickableCoveredNode != null) {
            mClickableCoveredNode.Alpha = mClickableCoveredNodeAlpha;
            mClickableCoveredNode = null;
        }
        // Highlighted and bounced nodes have all their actions stopped and removed, including any
        // not started by the tutorial.
        if (mHighlightedNodes != null) {
            foreach (FNode node in mHighlightedNodes) {
                node.StopAllActions(false);
                node.RemoveAllActions();
            }
            mHighlightedNodes.Clear();
        }
        if (mBouncedNodes != null) {
            foreach (FNode node in mBouncedNodes) {
                node.StopAllActions(false);
                node.RemoveAllActions();
            }
            mBouncedNodes.Clear();
        }
    }
    /// <summary>
    /// A null dimValues counts as a request not to dim.
    /// </summary>
    protected void TeachDimPage(TeachingDimValues dimValues) {
        bool dim = dimValues != null && dimValues.ShouldDim;

        // if we should be showing the dimmer
        if (dim) {
            // first create the dimmer if it doesn't exist
            if (mTeachDimmer == null) {
                mTeachDimmer = new FSprite(this.Name + ".TeachDimmer", "BlackSquare.png");
                mTeachDimmer.Alpha = 0f;
                mTeachDimmer.SetParent(mDialog);
                // The dimmer is offset by the page's negative position, so it covers the whole
                // screen even when the page itself is moved.
                mTeachDimmer.DockInside(this, InnerDock.Center, Futile.Screen.Size, -Position);
                mTeachDimmer.Visible = false;
            }

            // only add if the dimmer is not visible
            if (mTeachDimmer.Visible == false) {
                mTeachDimmer.Alpha = 0f;
                mTeachDimmer.StopAllActions(false);
                mTeachDimmer.RemoveAllActions();
                mTeachDimmer.AddAction(new FEntityActionSequence(
                    new FEntityActionDelay(0.5f),
                    new FEntityActionTweenPropertyToFloat(0.2f, "Alpha", dimValues.FinalAlphaValue)
                    ));
                mTeachDimmer.Visible = true;
            }
        } else {
            // only hide if the dimmer exists
            if (mTeachDimmer == null) {
                return;
            }
            // Hiding is immediate and leaves the alpha unchanged. The next dim resets it to 0
            // before fading in.
            mTeachDimmer.Visible = false;
        }
    }
    /// <summary>
    /// Create an flash effect around a highlighted node.
    /// </summary>
    /// <param name="clickTarget"></param>
    /// <param name="highlightScale"></param>
    protected void Flash(FNode clickTarget, float highlightScale = 1f) {
        if (clickTarget == null) {
            return;
        }

        if (mButtonSuckHighlight == null) {
            mButtonSuckHighlight = new FGameObjectNode("Prefabs/UI/FXConversationSuckHighlight");
        }
        // An existing flash that is still on stage blocks a new one, so rapid taps do not stack
        // flashes.
        if (mButtonSuckHighlight == null || mButtonSuckHighlight.OnStage == true) {
            return;
        }

        // The GameObject may have been destroyed while the wrapper was kept, so the node is
        // rebuilt from the prefab.
        if (mButtonSuckHighlight.GameObj == null) {
            mButtonSuckHighlight.Unparent();
            mButtonSuckHighlight = new FGameObjectNode("Prefabs/UI/FXConversationSuckHighlight");
            if (mButtonSuckHighlight == null || mButtonSuckHighlight.GameObj == null) {
                return;
            }
        }

        // The scale is captured before highlightScale enlarges it, so the delayed callback can
        // restore the prefab's own size after 0.5 s.
        Vector3 scale = mButtonSuckHighlight.GameObj.transform.localScale;
        mButtonSuckHighlight.SetParent(clickTarget);
        mButtonSuckHighlight.DockInside(clickTarget, InnerDock.Center, new Vector2(96, 96));
        mButtonSuckHighlight.MoveToTop();

        FEntityActionSequence seq = new FEntityActionSequence(
                        new FEntityActionDelay(0.5f),
                        new FEntityActionCallMethod(delegate() {
                            if (mButtonSuckHighlight == null) {
                                return;
                            }
                            if (mButtonSuckHighlight.GameObj != null) {
                                mButtonSuckHighlight.GameObj.transform.localScale = scale;
                            }
                            mButtonSuckHighlight.Unparent();
                        }, false));
        mButtonSuckHighlight.AddAction(seq);

        // Only scales above 1 enlarge the flash. Smaller values leave the prefab size unchanged.
        if (highlightScale > 1 && mButtonSuckHighlight.GameObj != null) {
            mButtonSuckHighlight.GameObj.transform.localScale = scale * highlightScale;
        }
    }

    public void AdjustDialog() {
        if (mHighlightedNodes.Count==0) {
            return ;
        }
        FPageConversationDialog dialog = mDialogPage;
        
        // Modal dialogues are never moved. Only non-modal ones are repositioned to avoid covering
        // highlighted nodes.
        if(dialog==null || dialog.Modal){
            return;
        }

        InnerDock ogPlacement = dialog.Placement;

        bool isSomewhatOffscreen = false;
        bool isWildlyOffscreen = false;
        // The docks are tried in mDocksToTry order. The loop stops at the first placement that
        // overlaps no highlighted node. If every dock overlaps, the original placement is
        // restored.
        foreach(InnerDock dock in mDocksToTry){
            foreach(FNode n in mHighlightedNodes){
                Vector2 halfSize = n.Extents.size *0.5f;
                Vector3 nodeMinCorner = n.LocalToGlobal(Vector2.zero) - halfSize;
                Vector3 nodeMaxCorner = n.LocalToGlobal(Vector2.zero) + halfSize;
                Rect nodeGlobRect = Rect.MinMaxRect(nodeMinCorner.x, nodeMinCorner.y, nodeMaxCorner.x, nodeMaxCorner.y);
                
                isSomewhatOffscreen = dialog.IsOverlapping(nodeGlobRect);
                isWildlyOffscreen = dialog.WithinScreen();
                if(isSomewhatOffscreen && isWildlyOffscreen){
                    dialog.UpdatePlacement(dock);
                    break;
                }
            }
            if(!isSomewhatOffscreen) {
                break;
            }
            
        }

        if(isSomewhatOffscreen) {
            dialog.UpdatePlacement(ogPlacement);
        }
        // The dialogue is re-transitioned only when its placement actually changed, so it animates
        // into its new spot.
        if(dialog.Placement != ogPlacement) {
            dialog.StopAllTransitions();
            dialog.TransitionIn();
        }
    }

    protected List<InnerDock> mDocksToTry = new List<InnerDock> {
        InnerDock.Left, 
        InnerDock.TopRight, 
        InnerDock.Right, 
        InnerDock.BottomLeft, 
        InnerDock.Top, 
        InnerDock.Bottom
    };
    private FNode mLastDestinationNode;

    #endregion
}
