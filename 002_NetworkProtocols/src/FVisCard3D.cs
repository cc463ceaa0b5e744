/*
 * Displays one card as a 3D object that is built from a temporary 2D FVisCard node. CreateCard3D
 * lays that node out under a UI parent and calls Make3D, and the result becomes CardGO, a child of
 * this object. UpdateArt rebuilds CardGO whenever TestNeedsArtUpdate, a font atlas change or
 * ForceCardUpdate asks for it. Update runs each frame: it handles two-stage destruction,
 * visibility, entity actions and positioning. The touch handlers select the card through the
 * parent hand, and drag it once it moves far enough. The static CurrentWorldCard is the card being
 * dragged, and it is cleared when the touch ends.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TangoSim;

public class FVisCard3D : MonoBehaviour, FSingleTouchableInterface, IEntity, FInputHandlerInterface
{
	public const float cDragThreshold = 4f;
	/// <summary>
	/// Set by StartDragging and reset to null by touch end, release and CancelPress, so it is
	/// non-null only while some card is being dragged.
	/// </summary>
	public static FVisCard3D CurrentWorldCard = null;
	/// <summary>
	/// Added to the base depth in SetBaseDepth for hint targets and again for selected cards, then
	/// multiplied by 30 there.
	/// </summary>
	public const int cExtraHintDepth = 20;
	protected bool mAutoHintTarget;
	protected FVisHand mVisCardParent;
	public BoxCollider mCollider;
	protected bool mSelected;
	protected FVisCard.Modes mMode;
	protected bool mInputEnabled = true;
	protected bool mMoveable = true;

	private bool mHidden;

	/// <summary>
	/// Multiplies the scale target while dragging; ForceCardInPlay resets it to 1.
	/// </summary>
	public float ScaleGoal = 1f;
	private Vector3 InitialScale;
	public float CurrentRotation;
	public Vector2 CurrentOffset;
	public float TargetRotation;
	public Vector2 TargetOffset;
	public Vector3 TileGoal = Vector3.zero;
	/// <summary>
	/// Eased toward GoalExtraOffest while dragging and added to the touch position, so a non-zero
	/// goal keeps the card off to one side of the finger.
	/// </summary>
	public Vector2 CurrentExtraOffest = Vector2.zero;
	public Vector2 GoalExtraOffest = Vector2.zero;
	/// <summary>
	/// The generated 3D art; UpdateArt replaces it on each rebuild, either reusing it or parking it
	/// for timed deletion.
	/// </summary>
	private GameObject CardGO;
	private F3DTracker mTopTracker;
	private int mBaseDepth;
	public GameObject AttachedFX;
	private int mUnderAnimControl;
	private float mAnim_Tilt;

	private bool mPressed;
	private bool mDragging;
	public Vector2 PositionGoal;
	public bool UseTileGoal;
	public float CurrentScale;
	public bool mBlockArtUpdates;
	/// <summary>
	/// Last seen PageVisWorld.HideUI, so Update toggles visibility only on the frame the value
	/// changes.
	/// </summary>
	private bool mHideUILastFrame;
	/// <summary>
	/// Glow instance parented under CardGO; UpdateArt detaches it before a rebuild and re-parents
	/// it afterwards so it survives CardGO being replaced.
	/// </summary>
	private GameObject mHighlight;
	/// <summary>
	/// TryShowHighlight does nothing until FinishDeal sets this.
	/// </summary>
	private bool mDealComplete;
	protected bool mForceLeftSideStats;
	public ToolTipStates ToolTipState;
	/// <summary>
	/// Taken from the temporary 2D node's icon before that node is cleaned up, and redrawn every
	/// Update.
	/// </summary>
	protected FAtlasElement mIconElementHack;
	/// <summary>
	/// Shared parent for discarded card objects that wait in mListToDestroy for deletion.
	/// </summary>
	private static GameObject DeadCardRoot;
	/// <summary>
	/// Time after which Update destroys the whole GameObject once mDestroyed is set.
	/// </summary>
	private float mFinalDestroyTime;
	public bool mDestroyed;
	private bool mRemovedFromUI;
	/// <summary>
	/// Atlas tracking item owned by this card; released when replaced and in OnDestroy.
	/// </summary>
	private ExternalAtlasTrackingItem mExternalAtlasTracker;
	private float mDestroyListTime;
	public int LastUpdatedFrame;
	public FVisCard3D PrevHandCard;
	/// <summary>
	/// Used in HandleSingleTouchBegan: when the ray also hits the next card's collider, an
	/// unselected card yields the touch to it.
	/// </summary>
	public FVisCard3D NextHandCard;
	public bool mAnimCast;
	public bool mForceFrontSide;
	/// <summary>
	/// Set when the glow is first created; TestNeedsArtUpdate consumes it to force one rebuild.
	/// </summary>
	private bool mHackForceUpdateDueToHighlight;
	private float mAnim_x;
	private float mAnim_y;
	private float mAnim_Rotation;
	protected FEntityActionList mEntityActionList;
	/// <summary>
	/// Scale of the 2D node the art came from; the drag scale target is divided by it.
	/// </summary>
	private float mUIScale = 1f;
	/// <summary>
	/// Old CardGO objects from non-recycled rebuilds, destroyed by Update once mDestroyListTime
	/// passes, or at once on destruction.
	/// </summary>
	private List<GameObject> mListToDestroy = new List<GameObject> ();
	private float mAnim_Scale = 1f;

	public bool InputEnabled {
		get {
			return this.mInputEnabled;
		}
		// Registers or unregisters with the touch manager only when the value actually changes, so
		// repeated sets never add the same target twice.
		set {
			if (this.mInputEnabled != value)
			{
				this.mInputEnabled = value;
				if (this.mInputEnabled)
				{
					Futile.TouchManager.AddSingleTouchTarget(this);
				}
				else
				{
					Futile.TouchManager.RemoveSingleTouchTarget(this);
				}
			}
		}
	}

	public bool HandleInput()
	{
		return false;
	}

	public bool AutoHintTarget {
		get {
			return mAutoHintTarget;
		}
	}
	public bool InHoldingPosition { get; set; }
	public bool Moveable { get { return mMoveable; } set { mMoveable = value; } }
	
	public Rect Extents;
	public Vector2 Offset;

	public TangoSim.FSimProtoCard SimProtoCard { get; protected set; }

	/// <summary>
	/// -1 when no proto card has been set.
	/// </summary>
	public int SimProtoCardID { get { return SimProtoCard != null ? SimProtoCard.ID : -1; } }

	public int SimCardID { get; protected set; }

	/// <summary>
	/// The card represented by this Vis.
	/// </summary>
	public FSimCard SimCard
	{
		// Looked up by ID on every access, not cached: the parent hand's world is tried first,
		// then FApp.VisWorld, and null is returned when neither has a SimWorld.
		get
		{
			if (mVisCardParent != null && mVisCardParent.VisWorld != null && mVisCardParent.VisWorld.SimWorld != null) {
				return mVisCardParent.VisWorld.SimWorld.GetCardByID ( SimCardID );
			}
			else if (FApp.VisWorld != null && FApp.VisWorld.SimWorld != null) {
				return FApp.VisWorld.SimWorld.GetCardByID ( SimCardID );
			}
			return null;
		}
	}

	public int TouchPriority
	{
		get
		{
			return 12000;
		}
	}

	public FNode SingleTouchableNode
	{
		get
		{
			return null;
		}
	}

	public string LogName
	{
		get
		{
			if ( SimProtoCard == null )
			{
				return ( "3DVisCard.SimCardID" + SimCardID );
			}
			else
			{
				return ( "3DVisCard.SimCardID" + SimCardID + ".ProtoCard." + SimProtoCard.Name );
			}

		}
	}
	public bool WantAdditionalTouches
	{
		get
		{
			return true;
		}
	}
	public bool Hidden
	{
		get
		{
			return this.mHidden;
		}
		// Goes through SetHidden, which also sets the whole GameObject's active state.
		set
		{
			this.SetHidden ( value );
		}
	}


	public F3DTracker TopTracker {
		get {
			return mTopTracker;
		}
	}

	public int BaseDepth {
		get {
			return mBaseDepth;
		}
	}

	public bool Dragging {
		get {
			return mDragging;
		}
	}

	public bool Pressed {
		get {
			return mPressed;
		}
	}

	public bool ForceGlowOn { get; set; }

	public float Anim_Scale { get {return mAnim_Scale; } set {mAnim_Scale = value; } }	
	/// <summary>
	/// Anim_x and Anim_y rebuild CurrentOffset, and Anim_Rotation sets CurrentRotation; UpdateLoop
	/// keeps these values only while entity actions run, because its idle branch overwrites them
	/// with the targets.
	/// </summary>
	public float Anim_x { get {return mAnim_x; } set {mAnim_x = value; CurrentOffset = new Vector2(mAnim_x, mAnim_y); } }
	public float Anim_y { get {return mAnim_y; } set {mAnim_y = value; CurrentOffset = new Vector2(mAnim_x, mAnim_y); } }
	public float Anim_Rotation { get {return mAnim_Rotation; } set {mAnim_Rotation = value; CurrentRotation = mAnim_Rotation; } }

	public int UnderAnimControl { get {return mUnderAnimControl; } set {mUnderAnimControl = value; } }
	public float Anim_Tilt { get {return mAnim_Tilt; } set {mAnim_Tilt = value; } }

	/// <summary>
	/// Added to the goal world position in the cast and tile-goal branches of UpdateLoop.
	/// </summary>
	public Vector3 Anim_OffsetWorldPos 
	{ 
		get { return this.mAnim_OffsetWorldPos; }
		set { mAnim_OffsetWorldPos = value; } 
	}		

	private Vector3 mAnim_OffsetWorldPos = Vector3.zero;

	public Vector3 CurrentWorldPosition 
	{
		get {
			return transform.position;
		}
	}
	public Vector3 TargetWorldPosition { get; set; }

	public float ActualScale 
	{
		get {
			return Scale;
		}
	}

	public bool ForceLeftSideStats { get { return mForceLeftSideStats; } set { mForceLeftSideStats = value; } }

	protected Vector2 mDragOffset = Vector3.zero;

	/// <summary>
	/// Inits this 3D card.
	/// </summary>
	/// <param name='parent'>
	/// Parent hand.
	/// </param>
	public void Init ( FVisHand parent, FVisCard.Modes mode)
	{
		// Registers as a touch target and captures the current layer as mOldLayer, which
		// MoveBackToGameCam later restores. Cards in the player's own hand move to the front
		// camera layer at once.
		mVisCardParent = parent;
		mMode = mode;

		Futile.TouchManager.AddSingleTouchTarget ( this );
		Futile.TouchManager.HandleDepthChange ();

		mOldLayer = this.gameObject.layer;
		mAssignedLayer = mOldLayer;

		if ( mVisCardParent != null && mVisCardParent.mMode == FVisHand.Modes.Self ) {
			MoveToFrontCam();
		}


		mEntityActionList = new FEntityActionList (this);

		Scale = 1.0f;
	}

	public void StartDeal()
	{
		// The highlight stays suppressed from here until FinishDeal.
		FApp.SoundManager.PlaySoundSet ( "UI.DealCard" );
		mDealComplete = false;
	}
	
	public void FinishDeal()
	{
		// Resets the deal scale, marks the deal done so TryShowHighlight can act, and picks up any
		// font atlas change made during the deal.
		Anim_Scale = 1f;
		mDealComplete = true;

		TryShowHighlight ();
		UpdateArtIfFontChanged ();
	}

	public void DelayDestroy(float destroyTime)
	{
		// Update calls DestroyCard on the first frame after destroyTime.
		mDelayDestroyCard = true;
		mDestroyCardTime = destroyTime;
	}

	/// <summary>
	/// Destroy the specified card.
	/// </summary>
	/// <param name='card'>
	/// The card.
	/// </param>
	public static void DestroyCard ( FVisCard3D card )
	{
		// First stage of destruction: the card leaves touch handling and its art goes at once,
		// while the component lingers for one more second. Update then removes it from the hand
		// and destroys the GameObject.
		if ( card == null)
		{
			return;
		}
		// mRemovedFromUI keeps OnDestroy from unregistering the touch target a second time.
		if ( !card.mRemovedFromUI )
		{
			Futile.TouchManager.RemoveSingleTouchTarget ( card );
			Futile.TouchManager.HandleDepthChange ();
			card.mRemovedFromUI = true;
		}
		card.mFinalDestroyTime = Time.time + 1f;
		card.mDestroyed = true;
		if ( card.CardGO != null )
		{
			GameObject.Destroy ( card.CardGO );
			card.CardGO = null;
		}
		card.ClearListToDestroy ();
	}

	/// <summary>
	/// Destroys object.
	/// </summary>
	public void OnDestroy()
	{
		// Releases whatever DestroyCard or UpdateArt has not already released; each step is
		// guarded so it can follow DestroyCard.
		if ( !mRemovedFromUI )
		{
			Futile.TouchManager.RemoveSingleTouchTarget ( this );
			Futile.TouchManager.HandleDepthChange ();
			mRemovedFromUI = true;
		}
		if ( CardGO != null )
		{
			GameObject.Destroy ( CardGO );
			CardGO = null;
		}
		if (mHighlight != null) {
			GameObject.Destroy (mHighlight);
			mHighlight = null;
		}
		if ( mExternalAtlasTracker != null)
		{
			mExternalAtlasTracker.Release();
			mExternalAtlasTracker = null;
		}
		ClearListToDestroy ();
	}

	private void ClearListToDestroy()
	{
		// Null entries are skipped because items may already have been destroyed elsewhere.
		if ( mListToDestroy != null && mListToDestroy.Count > 0 )
		{
			for ( int i = 0; i < mListToDestroy.Count; i++ )
			{
				if ( mListToDestroy[i] != null )
				{
					GameObject.Destroy ( mListToDestroy[i] );
				}
			}
			mListToDestroy.Clear ();
		}
	}

	public void SetCard ( int simCardID )
	{
		// With no parent hand the card is looked up in FApp.VisWorld. With a parent whose world
		// chain is incomplete, the method returns without setting anything.
		if ( mVisCardParent == null || mVisCardParent.VisWorld == null
		    || mVisCardParent.VisWorld.SimWorld == null) {
			if ( mVisCardParent == null )
			{
				FSimCard tempSimCard = FApp.VisWorld.SimWorld.GetCardByID ( simCardID );
				SetCard ( tempSimCard );
				gameObject.name = "Card3d_" + tempSimCard.ProtoCardName;
			}
			return;
		}
		FSimCard simCard = mVisCardParent.VisWorld.SimWorld.GetCardByID ( simCardID );
		SetCard ( simCard );
		
		// Names the GameObject after the proto card, for example Card3d_ followed by the proto
		// card name.
		gameObject.name = "Card3d_" + simCard.ProtoCardName;
	}

	public static FVisCard3D NewVisCard3D ( int cardID, FVisHand.Modes handMode, FVisHand parent )
	{
		// Hand mode maps to card mode: Self to Self, Ally to Ally, and any other mode to Enemy.
		GameObject newGO = new GameObject ( "VisCard3D" );
		FVisCard.Modes mode;
		if ( handMode == FVisHand.Modes.Self )
		{
			mode = FVisCard.Modes.Self;
		}
		else if ( handMode == FVisHand.Modes.Ally )
		{
			mode = FVisCard.Modes.Ally;
		}
		else
		{
			mode = FVisCard.Modes.Enemy;
		}
		FVisCard card;
		GameObject tempGO = CreateCard3D ( cardID, mode, parent, false, false, false, null, out card);
		if ( tempGO == null || card == null)
		{
			return null;
		}
		BoxCollider bCol = null;
		// Only cards in the player's own hand get a collider, so only they can receive touches
		// through HandleSingleTouchBegan.
		if (handMode == FVisHand.Modes.Self) {
			bCol = FUtil.GetOrCreateComponent<BoxCollider> ( tempGO );
			// hardcoded collider size numbers to restore prior behavior caused by layer changes
			bCol.size = new Vector3(185, 267f, 9f);
			bCol.center = new Vector3(0f, -1.8f, 0f);
		}

		FVisCard3D card3D = FUtil.GetOrCreateComponent<FVisCard3D> ( newGO );
		if ( card3D == null )
		{
			return null;
		}

		// save the parent page while we still have knowledge of it.
		for (FNode n = parent; n != null; n = n.Parent) {
			if (n is FUIPage) {
				card3D.mParentPage = n as FUIPage;
				break;
			}
		}

		if ( card == null )
		{
			return null;
		}
		if ( card3D == null )
		{
			return null;
		}
		if ( tempGO == null )
		{
			return null;
		}
		// Init runs before SetCard so that SetCard's parent-hand lookup uses the stored parent.
		card3D.UpdatePropsFrom2DNode (card);
		card3D.Init(parent, mode);
		card3D.SetCard ( cardID );
		card3D.mCollider = bCol;
		card3D.Extents = card.Extents;
		card3D.CardGO = tempGO;
		tempGO.transform.parent = newGO.transform;
		// Scales the art by the root's uniform x scale.
		tempGO.transform.localScale = tempGO.transform.localScale * card3D.transform.localScale.x;
		card3D.UpdateDepths ();
		// Applies the layer chosen in Init, which may be the front camera layer, to the newly
		// attached art as well.
		FGameObjectExtensions.SetLayerRecursive ( card3D.gameObject, card3D.mAssignedLayer );

		if (card.Icon != null)
			card3D.mIconElementHack = card.Icon.Element;
		else
			card3D.mIconElementHack = null;

		// The temporary 2D node is discarded only after its Extents and Icon have been read.
		FNode.Cleanup ( card );

		// Claims the tracking item that CreateCard3D left in the static slot.
		card3D.SetAtlasTracker ( F3DTrackerAtlasHelper.CurrentExternalAtlasTrackingItem );

		return card3D;
	}

	public void SetAtlasTracker ( ExternalAtlasTrackingItem tracker )
	{
		// When atlas unloading is off, no tracking item is kept and the static slot is left
		// untouched.
		if ( !FAtlasManager.AtlasUnloadingEnabled )
		{
			return;
		}
		if ( mExternalAtlasTracker != null )
		{
			mExternalAtlasTracker.Release ();
		}
		// Takes the item from F3DTrackerAtlasHelper.CurrentExternalAtlasTrackingItem and clears
		// the slot, so it has one owner and no other card claims it.
		mExternalAtlasTracker = F3DTrackerAtlasHelper.CurrentExternalAtlasTrackingItem;
		F3DTrackerAtlasHelper.CurrentExternalAtlasTrackingItem = null;
	}

	/// <summary>
	/// Gets the hand mode.
	/// </summary>
	/// <returns>
	/// The hand mode.
	/// </returns>
	public FVisHand.Modes GetHandMode ()
	{
		// Needs a parent hand; there is no null check.
		return mVisCardParent.mMode;
	}

	public void UpdateArt()
	{
		if ( mDestroyed )
		{
			return;
		}
		if ( mBlockArtUpdates )
		{
			return;
		}
		// Rebuilds CardGO. If a tracker exists and no forced front side or selection change
		// applies, the old object is recycled into the new build. Otherwise it is hidden, parked
		// under DeadCardRoot and deleted a second later by Update.
		FRenderer.ClearStats ();
		GameObject tempDestroy = null;
		bool recycle = true;
		bool selected = false;
		selected = mSelected;
		// The glow is detached so it is neither destroyed nor recycled along with the old CardGO.
		if (mHighlight != null) {
			mHighlight.transform.parent = null;
		}
		// Forced front side draws the card as the player's own selected card, without recycling;
		// mMode stays Self afterwards.
		if (mForceFrontSide) {
			selected = true;
			mMode = FVisCard.Modes.Self;
			recycle = false;
			MoveToFrontCam();
		}

		if (mHackForceUpdateDueToSelection) {
			mHackForceUpdateDueToSelection = false;
			recycle = false;
		}

		if ( recycle && mTopTracker != null )
		{
			mTopTracker.PrepForRecycle ();
			tempDestroy = CardGO;
		}
		else
		{
			SetCardGOActive ( false );
			mListToDestroy.Add ( CardGO );
			mDestroyListTime = Time.time + 1f;

			if ( FVisCard3D.DeadCardRoot == null )
			{
				DeadCardRoot = new GameObject ( "DeadCardRoot" );
			}

			CardGO.transform.parent = DeadCardRoot.transform;
		}
		FVisCard card;

		GameObject tempGO = null;
		// None and TransOut build the normal card; TransOut then becomes None. TransIn and
		// OnScreen build the explanation view, and TransIn then becomes OnScreen.
		if ( ToolTipState == ToolTipStates.None || ToolTipState == ToolTipStates.TransOut)
		{
			tempGO = CreateCard3D ( SimCardID, mMode, mVisCardParent, recycle, selected, mForceFrontSide,
			                       tempDestroy, out card, false);
			if ( ToolTipState == ToolTipStates.TransOut)
			{
				ToolTipState = ToolTipStates.None;
			}
		}
		else
		{
			// True when the card is not on the left side of the screen, that is when
			// CurrentOffset.x is 0 or more and ForceLeftSideStats is off.
			bool toTheRight = !IsOnLeftSideOfScreen();
			tempGO = CreateCard3D ( SimCardID, mMode, mVisCardParent, recycle, selected, mForceFrontSide, 
			                       tempDestroy, out card, true, toTheRight);
			if ( ToolTipState == ToolTipStates.TransIn )
			{
				ToolTipState = ToolTipStates.OnScreen;
			}
		}

		// Claimed before the null check, so the tracking item is owned by this card even when the
		// build failed.
		SetAtlasTracker ( F3DTrackerAtlasHelper.CurrentExternalAtlasTrackingItem );

		if ( tempGO == null  || card == null)
		{
			return;
		}
		UpdatePropsFrom2DNode(card);

		mTopTracker = tempGO.GetComponent<F3DTracker>();
		BoxCollider bCol = null;
		// The collider is recreated only for own-hand cards that are not forced front side;
		// otherwise mCollider becomes null and touches miss the card.
		if ( mMode == FVisCard.Modes.Self && !mForceFrontSide ) {
			bCol = FUtil.GetOrCreateComponent<BoxCollider> ( tempGO );
			// hardcoded collider size numbers to restore prior behavior caused by layer changes
			bCol.size = new Vector3(185, 267f, 9f);
			bCol.center = new Vector3(0f, -1.8f, 0f);
		}
		mCollider = bCol;
		Extents = card.Extents;
		CardGO = tempGO;
		tempGO.transform.parent = this.transform;
		// Position and rotation are reset because the recycled object was moved to the origin with
		// no parent inside CreateCard3D.
		tempGO.transform.localPosition = Vector3.zero;
		tempGO.transform.localRotation = Quaternion.identity;

		tempGO.transform.localScale = tempGO.transform.localScale * this.transform.localScale.x;


		if ( mHighlight != null )
		{
			// Same 1.5 times Scale sizing as in ShowHighlight, so the glow matches the current
			// card scale.
			mHighlight.transform.localScale = Vector3.one * 1.5f * Scale;
			mHighlight.transform.parent = CardGO.transform;
		}

		UpdateDepths ();
	
		FGameObjectExtensions.SetLayerRecursive ( gameObject, mAssignedLayer );

		if (card.Icon != null)
			mIconElementHack = card.Icon.Element;
		else
			mIconElementHack = null;
		// Called after the new art is attached, so trackers left unused by a recycled build are
		// cleaned up.
		mTopTracker.CleanUnRecycled ();
		FNode.Cleanup ( card );
	}

	private void UpdatePropsFrom2DNode ( FVisCard card )
	{
		if ( card == null )
		{
			mUIScale = 1f;
		}
		else
		{
			mUIScale = card.Scale;
		}
	}


	static GameObject CreateCard3D ( int cardID, FVisCard.Modes cardMode, FVisHand parent, bool recycle, bool selected,
	                                bool disableGlow, GameObject cardGO, out FVisCard node,
	                              bool showExplanations = false, bool explanationOnLeft = false)
	{
		// Builds a temporary full-detail 2D card, lays it out under an offline UI parent and
		// converts it with Make3D. The 2D node is returned through node so the caller can read
		// Extents and Icon and then clean it up.
		FVisCard tempNode = new FVisCard ( "CardNode", parent, cardMode, FVisCard.DetailModes.Full, true);
		if ( tempNode == null )
		{
			node = null;
			return null;
		}
		tempNode.mMaking3D = true;
		tempNode.DisableRootMotionRecursive ();

		// A fresh tracking item goes into the static slot before the build; callers take it
		// afterwards through SetAtlasTracker.
		F3DTrackerAtlasHelper.CurrentExternalAtlasTrackingItem = new ExternalAtlasTrackingItem ();
		FNode parentForOfflineCard = null;
		if (parent != null) {
			// The offline parent is the hand's grandparent. When the hand has no parent, or there
			// is no hand, it is the first child of the UI stage. With no such parent the method
			// returns null.
			if ( parent.Parent != null )
			{
				parentForOfflineCard = parent.Parent.Parent;
			}
			else
			{
				parentForOfflineCard = Futile.GetStage ( "UI" );
				if ( parentForOfflineCard != null )
				{
					parentForOfflineCard = parentForOfflineCard.GetChildAt ( 0 );
				}
			}
		} else  {
			parentForOfflineCard = Futile.GetStage ( "UI" );
			parentForOfflineCard = parentForOfflineCard.GetChildAt ( 0 );
		}
		if ( parentForOfflineCard == null )
		{
			node = null;
			return null;
		}
		tempNode.SetParent ( parentForOfflineCard );
		tempNode.mMaking3D = false;
		Vector2 tempSize = FVisCard.cSizeFullDetails;

		tempNode.SetDetailMode ( FVisCard.DetailModes.Full );
		tempSize = FVisCard.cSizeFullDetails;
		tempNode.DockInside ( parentForOfflineCard, InnerDock.Center, tempSize, 0f, 0f );
		tempNode.SetCard ( cardID );
		// Self, Ally and any other mode use their own FVisCard scale constants.
		if ( cardMode == FVisCard.Modes.Self )
		{
			tempNode.Scale = FVisCard.cSelfScale;
		}
		else if ( cardMode == FVisCard.Modes.Ally )
		{
			tempNode.Scale = FVisCard.cAllyScale;
		}
		else
		{
			tempNode.Scale = FVisCard.cEnemyScale;
		}
		if ( showExplanations )
		{
			tempNode.ShowExplanationsOnly ( explanationOnLeft );
		}
		// Forces the node to update its layout before the constraints are resized and the node is
		// converted.
		tempNode.HackUpdate ();

		if ( disableGlow )
		{
			tempNode.DisableGlow ();
		}

		tempNode.ResizeConstraintsInGraph ();
		GameObject tempProduced = null;
		if ( recycle && cardGO != null )
		{
			// The recycled object is detached and moved to the origin with identity rotation
			// before Make3D reuses it together with its tracker.
			cardGO.transform.parent = null;
			cardGO.transform.position = Vector3.zero;
			cardGO.transform.rotation = Quaternion.identity;
			tempProduced = tempNode.Make3D ( true, true, cardGO.GetComponent<F3DTracker>(), cardGO, false );
		}
		else
		{
			tempProduced = tempNode.Make3D ( true, true, null, null, false );
		}

		if ( tempProduced != null )
		{
			// Every produced object gets the same fixed local scale; callers then multiply it by
			// their own root scale.
			tempProduced.transform.localScale = Vector3.one*0.004166667f;
		}
		node = tempNode;
		return tempProduced;

	}

	/// <summary>
	/// Sets the card.
	/// </summary>
	/// <param name='simCard'>
	/// Sim card.
	/// </param>
	public void SetCard ( FSimCard simCard )
	{
		// A card without a proto card is ignored entirely, so SimCardID keeps its old value.
		if ( simCard == null || simCard.ProtoCard == null )
		{
			return;
		}
		SetSimProtoCard ( simCard.ProtoCard );
		SimCardID = simCard.ID;
	}

	/// <summary>
	/// Sets the sim proto card.
	/// </summary>
	/// <param name='protoCard'>
	/// Proto card.
	/// </param>
	public void SetSimProtoCard ( FSimProtoCard protoCard )
	{
		if ( protoCard == null )
		{
			return;
		}
		SimProtoCard = protoCard;
	}

	public Vector2 CurrentPosition;

	public bool DestroyCycle;

	private Vector2 LastTouchPos;

	/// <summary>
	/// Set by SetScale and eased toward the drag target in UpdateLoop; ActualScale returns it.
	/// </summary>
	private float Scale;

	/// <summary>
	/// World point 15 units in front of the camera under the current touch.
	/// </summary>
	private Vector3 mCalculatedCardFingerPos;

	public const float cCardLingerTime = .7f;

	private int mOldLayer;
	private int mAssignedLayer;

	// for processing of the delayed AI play card
	public bool mDelayDestroyCard;
	public float mDestroyCardTime;

	public void Update()
	{
		// After DestroyCard, each frame returns here, so nothing else runs. Once mFinalDestroyTime
		// passes, the card is removed from its hand and the GameObject is destroyed.
		if ( mDestroyed )
		{
			if ( mFinalDestroyTime < Time.time )
			{
				if ( mVisCardParent != null )
				{
					mVisCardParent.Remove3DCardFromList ( this );
				}
				ClearListToDestroy();
				GameObject.Destroy ( gameObject );
			}
			return;
		}

		FPageVisWorld visPage = FApp.PageVisWorld;
		if ( mDelayDestroyCard && !mDestroyed && Time.time > mDestroyCardTime) {
			mDelayDestroyCard = false;
			FVisCard3D.DestroyCard ( this );
			return;
		}

		if ( visPage != null && visPage.HideUI != mHideUILastFrame )
		{
			SetCardGOActive ( !visPage.HideUI );
			mHideUILastFrame = visPage.HideUI;
			if (AttachedFX) {
				AttachedFX.SetActive(!visPage.HideUI);
			}
		}

		// The options, debug options, graphics and bug report pages hide the card. Once they
		// close, it is shown again only if the UI is not hidden.
		bool hideForSetting = FApp.HUD.TopPage == FApp.HUD.PageOptions
			|| FApp.HUD.TopPage == FApp.HUD.PageOptionsDebug
			|| FApp.HUD.TopPage == FApp.HUD.PageOptionsGraphics
			|| FApp.HUD.TopPage == FApp.HUD.PageBugReport
			|| FApp.HUD.TopPage == FApp.HUD.PageBugReport;
		if ( hideForSetting)
		{
			if ( CardGO.activeSelf)
			{
				SetCardGOActive ( false );
				if (AttachedFX) {
					AttachedFX.SetActive(false);
				}
			}
		}
		else if ( visPage != null && !visPage.HideUI && !CardGO.activeSelf)
		{
			SetCardGOActive ( true );
			if (AttachedFX) {
				AttachedFX.SetActive(true);
			}
		}

		// Runs after the checks above, so during a screenshot the screenshot setting decides
		// visibility for that frame.
		if ( FPluginRelay.IsTakingScreenshot )
		{
			SetCardGOActive ( FPluginRelay.ScreenshotShowUI );
		}
		// Deletes the old art parked by UpdateArt once its one-second delay has passed.
		if ( mListToDestroy.Count > 0 && mDestroyListTime < Time.time )
		{
			for ( int i = 0; i < mListToDestroy.Count; i++ )
			{
				if ( mListToDestroy[i] != null )
				{
					GameObject.Destroy ( mListToDestroy[i] );
				}
			}
			mListToDestroy.Clear ();
		}


		// if we've forced this up with, say, an entity action, run it!
		UpdateActions();

		// Actions run before UpdateLoop, so values they set through Anim_x, Anim_y or
		// Anim_Rotation are used in the same frame.
		UpdateLoop();

		if ( mIconElementHack != null)
			mIconElementHack.Redraw();

		if ( mTopTracker != null )
		{
			// Counts down one per frame: a value of 2 becomes 1, then 0, which sets
			// ForceCardUpdate and resets to -1. A value of 0 drops straight to -1, so at least 1
			// is needed for it to fire.
			if (ForceDirtyInXFrames >= 0)
			{
				ForceDirtyInXFrames--;
				if (ForceDirtyInXFrames == 0)
				{
					ForceCardUpdate = true;
					ForceDirtyInXFrames = -1;
				}
			}

			// TestNeedsArtUpdate is evaluated every frame, before the other checks, because it
			// also updates the cached selection, step, cost and glow state.
			bool atlasChanged = mTopTracker.CheckForFontAtlasChanges3 ();
			if (TestNeedsArtUpdate() || atlasChanged || ForceCardUpdate)
			{
			    ForceCardUpdate = false;
				UpdateArt ();
			}
		}
		LastUpdatedFrame = Time.frameCount;
	}

	public void UpdateArtIfFontChanged ()
	{
		// Needs mTopTracker to exist; unlike Update, there is no null check here.
		bool atlasChanged = mTopTracker.CheckForFontAtlasChanges3 ();
		if (atlasChanged) {
			UpdateArt();
		}
	}


	private bool mPrerenderErrorDoOnce = true;
	
	/// <summary>
	/// Check for font changes late update.
	/// </summary>
	void LateUpdate()
	{
		// Catches font atlas changes made by other scripts after this card's Update in the same
		// frame.
		if ( mTopTracker != null )
		{
			bool atlasChanged = mTopTracker.CheckForFontAtlasChanges3 ();
			if (atlasChanged)
			{
				if ( ! FConfigCore.TestDisable7330 )
				{
					UpdateArt ();
				}
				if ( FConfigCore.TestDisable7330 && mPrerenderErrorDoOnce )
				{
					mPrerenderErrorDoOnce = false;
				}
			}
		}
	}

	public void DebugUnHide()
	{
		SetCardGOActive ( true );
	}

	public string DebugSampleATracker()
	{
		// Reports the second child tracker, when there is one.
		if ( TopTracker != null && TopTracker.ChildTrackers.Count > 1 && TopTracker.ChildTrackers[1] != null)
		{
			return string.Format ( "trackerpos:{0} layers:{1}", TopTracker.ChildTrackers[1].transform.position,
			                      TopTracker.ChildTrackers[1].RenderLayers.Count );
		}
		return "none";
	}

	public bool DebugLastSetActiveState = false;
	public bool ForceCardUpdate = false;

	public bool IsGOActive()
	{
		if ( CardGO == null )
		{
			return false;
		}
		return CardGO.activeSelf;
	}

	/// <summary>
	/// Sets the card GO active/inactive.  Keeps the highlight hidden when no background glow is shown.
	/// </summary>
	/// <param name="active">Active.</param>
	protected void SetCardGOActive ( bool active )
	{
		// Activating CardGO would also show the glow under it again, so the glow is re-hidden when
		// the last computed background was not visible.
		DebugLastSetActiveState = active;
		CardGO.SetActive ( active );
		if ( mHighlight != null && active && !mLastBackGroundVisible) {
			mHighlight.SetActive ( false );
		}
	}

	/// <summary>
	/// Handles the single touch began.
	/// </summary>
	/// <returns>
	/// <c>true</c>, if single touch began was handled, <c>false</c> otherwise.
	/// </returns>
	/// <param name='touch'>
	/// The touch.
	/// </param>
	/// <param name='ignoreTouchable'>
	/// Touchable to ignore.
	/// </param>
	public bool HandleSingleTouchBegan(FTouch touch, FSingleTouchableInterface ignoreTouchable = null)
	{
		if ( FApp.VisWorld == null )
		{
			return false;
		}
		// The top page's Modal flag and the world's Paused flag block touches only while some page
		// other than the world page is on top.
		if ( FApp.HUD.TopPage != FApp.PageVisWorld )
		{
			if ( FApp.HUD.TopPage != null && FApp.HUD.TopPage.Modal || FApp.VisWorld.Paused )
			{
				return false;
			}
		}
		if ( FApp.PageVisWorld.GetHasModalDialogBubble() )
		{
			return false;
		}

		Vector3 touchScreen = FVisWorld.ConvertFutileTouchToScreenPos ( touch );
		Ray ray = FApp.VisWorld.Camera.ScreenPointToRay ( touchScreen );
		RaycastHit rayHit;
		// Casts up to 100 units against this card's own collider only; cards without a collider
		// never claim a touch.
		if ( mCollider != null && mCollider.Raycast ( ray, out rayHit, 100f ) )
		{
			// An unselected card yields to the next card in the hand when the ray hits both, so
			// the overlapping neighbour takes the touch.
			if (!mSelected && NextHandCard != null && NextHandCard.mCollider != null) {
				RaycastHit otherHit;
				if (NextHandCard.mCollider.Raycast(ray, out otherHit, 100f)) {
					return false;
				}
			}
			FApp.PageVisWorld.DismissDialogBubble ( true );
			if ( mVisCardParent != null && mMode == FVisCard.Modes.Self && SimCard != null)
			{
				// Touching an already selected card arms deselect-on-release, so a tap without a
				// drag toggles it off in HandleSingleTouchEnded. An unselected card is selected
				// through the hand straight away.
				if ( mSelected )
				{
					deselectOnRelease = true;
					mPressStartedMousePosition = touch.Position;
				}
				else
				{
					mVisCardParent.SelectCard ( SimCardID );
					mPressed = true;
					mPressStartedMousePosition = touch.Position;
				}
			}
			// Any collider hit claims the touch, even for cards that are not the player's own.
			return true;
		}

		return false;
	}

	private Vector2 mPressStartedMousePosition = Vector2.zero;
	
	/// <summary>
	/// Handles the single touch moved.
	/// </summary>
	/// <param name='touch'>
	/// The touch.
	/// </param>
	public void HandleSingleTouchMoved(FTouch touch)
	{
		if ( ! Moveable || mVisCardParent == null || FApp.VisWorld == null || FApp.PageVisWorld == null)
		{
			return;
		}
		FSimCard simCard = SimCard;
		// Only the controlling player's own cards, while Moveable, can start a drag.
		if ( simCard == null || simCard.Player == null || simCard.PlayerID != FApp.VisWorld.ControlPlayerID )
		{
			return;
		}
		if ( ! mDragging )
		{
			// Dragging starts only on the controlling player's turn.
			if ( FApp.VisWorld.TurnPlayerID == FApp.VisWorld.ControlPlayerID )
			{
				float dist = 0f;
				Vector2 delta = touch.Position - mPressStartedMousePosition;
				// On small mobile screens, a card that was already selected starts dragging on
				// distance in any direction. Otherwise only the positive y change since the press
				// counts.
				if (deselectOnRelease && FApp.OnMobileSmallScreen())
				{
					dist = Vector2.Distance (touch.Position, mPressStartedMousePosition);
				}
				else
				{
					dist = delta.y;
				}
				// The threshold is 17% of the full card height; a height of 300, for example,
				// gives 51 units.
				float minDist = FVisCard.cSizeFullDetails.y * .17f;
				if ( dist > minDist )
				{
					if ( ! mSelected && mVisCardParent != null )
					{
						mVisCardParent.SelectCard ( SimCardID );
					}
					StartDragging ();
				}
			}
		}
		if ( mDragging && ! DestroyCycle)
		{
			LastTouchPos = touch.Position;
		}
	}

	public bool CanHandleTouch ( FTouch touch, FSingleTouchableInterface singleTouchable = null)
	{
		return false;
	}

	protected void StartDragging()
	{
		mDragging = true;
		CurrentWorldCard = this;
		CurrentExtraOffest = Vector2.zero;
		// A position the fan never produces, so the first UpdateFanPosition after the drag sees a
		// change and tweens the card back.
		TargetWorldPosition = new Vector3 ( -2000, -2000 );
		FApp.PageVisWorld.EnterSummonMode ( SimCardID );
		MoveToFrontCam ();
		mVisCardParent.HideCardExtras ();
	}

	public override string ToString()
	{
		if ( SimCard != null )
		{
			return "3DCard " + SimCard.ProtoCardName;
		}
		return "3DCard NoSimCard";
	}

	public void MoveToFrontCam()
	{
		if ( FApp.VisWorld == null || gameObject == null )
		{
			return;
		}
		// Putting the whole hierarchy on the front camera layer draws the card in front of the UI.
		mAssignedLayer = FApp.VisWorld.InfrontOfUICameraLayerID;
		FGameObjectExtensions.SetLayerRecursive ( gameObject, mAssignedLayer );
	}

	public void MoveBackToGameCam( bool force = false, bool forceDepthLower = false )
	{
		// Own-hand cards keep the front layer unless force is set.
		if ( !force && mVisCardParent.mMode == FVisHand.Modes.Self)
		{
			return;
		}
		FGameObjectExtensions.SetLayerRecursive ( gameObject, mOldLayer );
		mAssignedLayer = mOldLayer;

		if ( forceDepthLower )
		{
			// Re-bases the tracker depth on 2000 instead of the 3000 that SetBaseDepth uses.
			mTopTracker.UpdateDepths ( 2000 );
		}
	}

	private void EndDragging()
	{
		mDragging = false;
		// A selected card stays on the front layer after the drag.
		if ( ! mSelected)
		{
			MoveBackToGameCam ();
		}
	}

	public void UpdateLoop ()
	{
		if ( mVisCardParent == null || FApp.VisWorld == null || FApp.VisWorld.Camera == null)
		{
			return;
		}
		// While dragging, being destroyed or casting, the card follows the finger with eased
		// offset and scale. With actions running, it takes its fan position directly. Otherwise it
		// snaps to the target offset and rotation.
		if ( mDragging || DestroyCycle || mAnimCast )
		{
			SetRotation ( 0 );
			CurrentExtraOffest = Vector2.Lerp ( CurrentExtraOffest, GoalExtraOffest, Time.deltaTime * 10f );
			CurrentPosition = LastTouchPos + CurrentExtraOffest;
			CurrentScale = Scale;
			// Target scale is mAnim_Scale times ScaleGoal divided by mUIScale, times 0.9; for
			// example 1, 1 and 0.8 give 1.125.
			CurrentScale = Mathf.Lerp ( CurrentScale, mAnim_Scale * ScaleGoal * (1f / mUIScale) * .9f, Time.deltaTime * 15f );
			Scale = CurrentScale;
			transform.localScale = Scale * Vector3.one;

			Vector3 front = Futile.UIPositionToScreen ( CurrentPosition );
			front.z = 15f;
			Vector3 mouseWorldPoint = FApp.VisWorld.Camera.ScreenToWorldPoint ( front );

			mCalculatedCardFingerPos = mouseWorldPoint;
			if ( mAnimCast )
			{
				transform.position = Vector3.Lerp ( transform.position, mAnim_OffsetWorldPos + new Vector3 ( 0, 1, 1 ),
					                                  Time.deltaTime * 10f );
				// Clearing ExtraOffset2 means the card starts from the finger point when casting
				// ends.
				ExtraOffset2 = Vector3.zero;
				SetRotation ( 0 );
			}
			else if ( UseTileGoal)
			{
				transform.position = Vector3.Lerp ( transform.position, TileGoal + new Vector3 ( 0, 1, 1 ) + mAnim_OffsetWorldPos,
						                                      Time.deltaTime * 10f );
				Vector3 goespos = Vector3.Lerp ( transform.position, mCalculatedCardFingerPos,
				                                Time.deltaTime*20f );
				// Holds a small offset from the finger, which the last branch then decays so the
				// card settles back under the finger after UseTileGoal is cleared.
				ExtraOffset2 = transform.position - goespos;
			}
			else
			{
				ExtraOffset2 = Vector3.Lerp ( ExtraOffset2, Vector3.zero, Time.deltaTime * 20f );
				transform.position = mCalculatedCardFingerPos + ExtraOffset2;
			}
		}
		else if ( mEntityActionList.Count > 0 )
		{
			UpdateFanPosition ();
			transform.localScale = Scale * mAnim_Scale * Vector3.one;
			SetRotation ( CurrentRotation );
		}
		else
		{
			CurrentOffset = TargetOffset;
			CurrentRotation = TargetRotation;
			UpdateFanPosition ();
			transform.localScale = Scale * Vector3.one;
			// Selected cards stand upright instead of taking the fan angle.
			if ( mSelected )
			{
				SetRotation ( 0 );
			}
			else
			{
				SetRotation ( CurrentRotation );
			}
		}
	}

	public void SetRotation ( float amount)
	{
		// The tilt goes on the x axis and the fan angle on z, negated.
		transform.localRotation = Quaternion.Euler ( mAnim_Tilt, 0 , -amount );
	}

	Vector3 ExtraOffset2 = Vector3.zero;
	public void UpdateFanPosition ()
	{
		if ( mVisCardParent != null )
		{
			// The hand-relative offset plus the hand position gives a screen point, which is
			// placed at the hand's fixed camera distance.
			Vector2 ourOffset = CurrentOffset + mVisCardParent.Position;
			Vector3 posLoc = Futile.ScreenToWorldPosition ( mVisCardParent.VisWorld.Camera, ourOffset, FVisHand.cDistToCameraHand );
			// During entity actions the card snaps to the point each frame, with no tween.
			if ( mEntityActionList.Count > 0 )
			{
				transform.position = posLoc;
				return;
			}
			// Only a changed target starts a new tween; earlier tweens on the transform are killed
			// first so two tweens never compete.
			if ( TargetWorldPosition == posLoc )
			{
				return;
			}
			Go.killAllTweensWithTarget ( transform );
			Go.killAllAbstractTweensWithTarget ( transform );
			TargetWorldPosition = posLoc;
			Go.to ( transform, .1f, new GoTweenConfig ().vector3Prop ( "position", TargetWorldPosition ).setEaseType ( GoEaseType.QuadInOut ) );
		}
	}

	public void SetBaseDepth ( int depth )
	{
		mBaseDepth = depth;
		// For example, base 3 as a hint target gives (3+20)*30 = 690, and selected as well gives
		// (3+20+20)*30 = 1290.
		int autoHintExtraDepth = mAutoHintTarget ? cExtraHintDepth : 0;
		// Fetches the tracker lazily when the art exists but the tracker has not been cached yet.
		if ( mTopTracker == null && CardGO != null)
		{
			mTopTracker = CardGO.GetComponent<F3DTracker> ();
		}
		if ( mTopTracker != null )
		{
			mTopTracker.OffsetDepth = ( mBaseDepth + autoHintExtraDepth ) * 30;
			if ( mSelected )
			{
				mTopTracker.OffsetDepth = ( mBaseDepth + cExtraHintDepth + autoHintExtraDepth ) * 30;
			}
			mTopTracker.UpdateDepths ( 3000 + mTrackerOffsetDepth );

			if (mHighlight != null) {
				// Keeps the glow's render queue in step with the tracker depth, so it stays
				// layered with its card.
				mHighlight.SetMaterialRenderQueueRecursive ( mTopTracker.LocalDepth );
			}
		}
	}

	public void SetAsHintTrigger()
	{
		mAutoHintTarget = true;
		UpdateDepths ();
	}

	public void ClearAsHintTrigger()
	{
		// Avoids a depth update when the card is not a hint target.
		if ( ! mAutoHintTarget )
		{
			return;
		}
		mAutoHintTarget = false;
		UpdateDepths ();
	}

	int mTrackerOffsetDepth = 0;

	public void SetBaseTrackerOffset ( int offset )
	{
		mTrackerOffsetDepth = offset;
		UpdateDepths ();
	}

	void UpdateDepths ()
	{
		// Reapplies the current base depth, so hint, selection and tracker-offset changes take
		// effect.
		SetBaseDepth ( mBaseDepth );
	}


	public void HandleSingleTouchEnded(FTouch touch)
	{
		FPageVisWorld visPage = null;
		// A dragged card asks the world page whether it can be played where the touch ended. A
		// selected card with deselect-on-release armed and no drag is unselected.
		if ( mDragging )
		{
			// visPage (FApp.HUD.CurrentPage) is a FPageVisWorld
			visPage = FApp.PageVisWorld; 
			if ( visPage != null )
			{
				// unselect card, then verify play is possible.
				visPage.CheckForPlayAtMouse ( true, true );
			}
			mVisCardParent.m3DHandDirty = true;
			deselectOnRelease = false;
		}
		else if (mSelected && deselectOnRelease)
		{
			mVisCardParent.UnselectCard ( SimCardID, true );
			deselectOnRelease = false;
		}

		// The press, drag and CurrentWorldCard are always cleared, whichever branch ran.
		mPressed = false;
		EndDragging ();
		CurrentWorldCard = null;
	}

	private bool deselectOnRelease = false;

	/// <summary>
	/// Handles the single touch canceled.
	/// </summary>
	/// <param name='touch'>
	/// The touch.
	/// </param>
	public void HandleSingleTouchCanceled(FTouch touch)
	{
	}

	/// <summary>
	/// Handles the additional touch.
	/// </summary>
	/// <param name='touch'>
	/// The touch.
	/// </param>
	public void HandleAdditionalTouch(FTouch touch)
	{
	}

	/// <summary>
	/// Handles the release.
	/// </summary>
	/// <param name='collider'>
	/// The collider.
	/// </param>
	/// <param name='touch'>
	/// The touch.
	/// </param>
	public void HandleRelease(FUICollider collider, FTouch touch)
	{
		// Unlike HandleSingleTouchEnded, the card is unselected only when there is no world page
		// to check the play.
		if ( mDragging )
		{
			if ( FApp.PageVisWorld != null)
			{
				FApp.PageVisWorld.CheckForPlayAtMouse ( true, true );
			}
			else if ( mSelected )
			{
				mVisCardParent.UnselectCard ( SimCardID, true );
			}
		}

		mPressed = false;
		EndDragging ();
		CurrentWorldCard = null;
	}


	/// <summary>
	/// Determines whether this instance is selected.
	/// </summary>
	/// <returns>
	/// <c>true</c> if this instance is selected; otherwise, <c>false</c>.
	/// </returns>
	public bool IsSelected()
	{
		return mSelected;
	}

	private bool mLastSelected = false;
	private bool mHackForceUpdateDueToSelection = false;

	/// <summary>
	/// Selects or deselects this card.
	/// </summary>
	/// <param name='v'>
	/// Whether the card is selected.
	/// </param>
	public void Select(bool v, FVisHand.Modes handMode)
	{
		mSelected = v;
		// Deselecting drops the selected depth bonus here. Selecting gets its depth through the
		// rebuild that TestNeedsArtUpdate triggers when it sees the selection change.
		SetScale ();
		if ( ! mSelected )
		{
			UpdateDepths ();
		}
		if ( mVisCardParent != null )
		{
			mVisCardParent.m3DHandDirty = true;
		}
		if ( mSelected )
		{
			MoveToFrontCam ();
		}
		else
		{
			MoveBackToGameCam ();
		}
	}

	/// <summary>
	/// Sets the scale depending on whether we're selected.
	/// </summary>
	public void SetScale()
	{
		InitialScale = Vector3.one;
		// A selected card outside the holding position is enlarged 2.125 times on small mobile
		// screens, 1.75 times on other mobile and 1.25 times elsewhere; otherwise the scale is 1.
		if ( mSelected && ! InHoldingPosition )
		{
			if ( FApp.OnMobileSmallScreen() )
			{
				Scale = 2.125f * InitialScale.x;
			}
			else if ( FApp.OnMobile() )
			{
				Scale = 1.75f * InitialScale.x;
			}
			else
			{
				Scale = 1.25f * InitialScale.x;
			}
		}
		else
		{
			Scale = InitialScale.x;
		}

	}

	/// <summary>
	/// Determines whether the mouse is over this instance.
	/// </summary>
	/// <returns>
	/// <c>true</c> if this instance is mouse over; otherwise, <c>false</c>.
	/// </returns>
	public bool IsMouseOver()
	{
		return IsMouseOver ( Futile.GetMousePosition() );
	}

	public bool IsMouseOver ( Vector2 mousePos )
	{
		return false;
	}
	
	public void SetHidden ( bool v )
	{
		mHidden = v;
		// Disabling the whole GameObject also stops its Update and LateUpdate until it is shown
		// again.
		gameObject.SetActive ( ! v );
	}

	/// <summary>
	/// Spawns the impact effect of the card at its position.
	/// </summary>
	public void CardActivateEffects()
	{
		// Spawns the impact effect named by the proto card's client info at the card's current
		// world position. Nothing happens when no effect is named.
		if ( SimProtoCard == null)
		{
			return;
		}

		if ( FApp.VisWorld != null )
		{
			Vector3 pos = transform.position;
			string impactEffect = string.Empty;
			
			// Impact effect by ClientInfo?
			if ( SimProtoCard.ClientInfo != null && !string.IsNullOrEmpty(SimProtoCard.ClientInfo.CardImpactEffect))
			{
				impactEffect = SimProtoCard.ClientInfo.CardImpactEffect;
			}
			
			if ( impactEffect != string.Empty)
			{
				Vector3 front = pos;
				FImpactEffect ie = FImpactEffectManager.GetImpactEffect ( impactEffect );
				FVisObject vo = null;
				if ( ie != null)
					vo = ie.SpawnAtPosition ( front, false );
				if ( vo != null && vo.GO != null)
				{
					// Tags the spawned effect's VisPosition so it can be found by the CardEffect
					// position tag.
					VisPosition vp = FUtil.GetOrCreateComponent<VisPosition> ( vo.GO );
					vp.SetProperty ( "PosTag", "CardEffect" );
				}
			}
		}
	}


	public static FVisCard PopupAtPosition ( FNode parentNode, FSimProtoCard simProtoCard, FVisUnit visUnit, Vector2 screenPosition, float bufferX )
	{
		// Places a 1.5 times scaled popup beside screenPosition, on the right when the left screen
		// edge leaves too little room and on the left otherwise. A unit state panel widens the
		// card and shifts it further left.
		float scale = 1.5f;
		
		float borderBuffer = 64.0f;
		Vector2 widgetScreenPosition = screenPosition;
		
		float cardWidth = FVisCard.cSizeFullDetails.x + borderBuffer;
		if ( visUnit != null )
		{
			cardWidth = cardWidth + FVisCard.cUnitStateSize.x;
		}
		cardWidth *= scale;
		if ( widgetScreenPosition.x < -Futile.Screen.HalfWidth + cardWidth + bufferX )
		{
			widgetScreenPosition.x = widgetScreenPosition.x + ( FVisCard.cSizeFullDetails.x/2f + borderBuffer )*scale;
		}
		else if ( visUnit != null )
		{
			widgetScreenPosition.x = widgetScreenPosition.x - ( FVisCard.cSizeFullDetails.x/2f + FVisCard.cUnitStateSize.x + borderBuffer )*scale;
		}
		else
		{
			widgetScreenPosition.x = widgetScreenPosition.x - ( FVisCard.cSizeFullDetails.x/2f + borderBuffer )*scale;
		}
		// Raised by half the scaled card height plus the border, then clamped so the card stays
		// within 95% of the screen's half height.
		widgetScreenPosition.y = widgetScreenPosition.y + FVisCard.cSizeFullDetails.y/2f*scale + borderBuffer;
		
		float maxY = Futile.Screen.HalfHeight * 0.95f;
		float minY = -maxY;
		if ( widgetScreenPosition.y + FVisCard.cSizeFullDetails.y/2f*scale > maxY )
		{
			widgetScreenPosition.y = maxY - FVisCard.cSizeFullDetails.y/2f*scale;
		}
		else if ( widgetScreenPosition.y - FVisCard.cSizeFullDetails.y/2f*scale < minY )
		{
			widgetScreenPosition.y = minY + FVisCard.cSizeFullDetails.y/2f*scale;
		}
		
		FVisCard tempvisMiniState = new FVisCard ( simProtoCard.Name, null,
		                                          FVisCard.Modes.Self, FVisCard.DetailModes.Full, true );
		tempvisMiniState.SetParent ( parentNode );
		tempvisMiniState.SetUnit ( simProtoCard, visUnit, true, FVisCard.Modes.Self );
		tempvisMiniState.DockInside ( parentNode.Parent, InnerDock.Center, FVisCard.cSizeFullDetails, widgetScreenPosition );
		
		// Starts invisible, then grows to 1.65 over 0.12 s while fading in over 0.1 s, then
		// settles to 1.5 over 0.06 s. The caller owns the returned node.
		tempvisMiniState.Scale = 0f;
		tempvisMiniState.Alpha = 0f;
		FEntityActionSequence tempList = new FEntityActionSequence  ( new FEntityAction[] { 
			new FEntityActionSpawn ( new FEntityAction[] {
				new FEntityActionTweenPropertyToFloat ( .12f, "Scale", scale*1.1f, GoEaseType.BackOut ),
				new FEntityActionTweenPropertyToFloat ( .1f, "Alpha", 1.0f ) } ),
			new FEntityActionTweenPropertyToFloat ( .06f, "Scale", scale, GoEaseType.BackOut )} );
		tempvisMiniState.AddAction ( tempList );
		return tempvisMiniState;
	}

	public static string GetVisibleName ( FSimProtoCard protoCard )
	{
		if ( protoCard == null )
		{
			// An empty string for a null proto card.
			return string.Empty;
		}
		return FLocUtil.VisibleName ( protoCard );
	}

	public void ForceCardInPlay ( FVisHand visCardParent, FTouch touch )
	{
		if ( visCardParent == null )
		{
			return;
		}
		// Attaches the card to the hand and puts it straight into a drag at the touch point, with
		// no movement threshold. The (-100, 300) goal shifts it away from the finger, and
		// UpdateLoop runs once so it is placed in the same frame.
		mVisCardParent = visCardParent;
		visCardParent.ForceCardInPlay ( this );
		mPressed = true;
		mPressStartedMousePosition = touch.Position;
		mVisCardParent.SelectCard ( SimCardID );
		StartDragging ();
		LastTouchPos = touch.Position;
		CurrentWorldCard.ScaleGoal = 1f;
		CurrentWorldCard.GoalExtraOffest = new Vector2 ( -100f, 300f );
		UpdateLoop ();
		Debug.Log ( "Force Card in play " + SimProtoCard + "  " + Time.time );
	}

	public void CancelPress()
	{
		// Ends the press and drag without checking for a play.
		mPressed = false;
		EndDragging ();
		CurrentWorldCard = null;
	}

	public void ShowHighlight ( bool show )
	{
		if ( show )
		{
			// Created once from the glow prefab chosen for this sim card, parented to CardGO at
			// 1.5 times Scale. It also flags a forced art rebuild.
			if ( mHighlight == null )
			{
				mHighlight = GameObject.Instantiate<GameObject> ( FAssetBundleManager.Get<GameObject> ( FVisCard.GetGlowPrefabPath ( SimCard ) ) );
				mHighlight.transform.localScale = Vector3.one * 1.5f * Scale;
				mHighlight.transform.parent = CardGO.transform;
				mHighlight.transform.localEulerAngles = Vector3.zero;
				mHighlight.transform.localPosition = Vector3.zero;
				mHackForceUpdateDueToHighlight = true;
			}
			if ( !mHighlight.activeInHierarchy )
			{
				mHighlight.SetActive ( true );
			}
			Animator showAnim = mHighlight.GetComponentInChildren<Animator>();
			if (showAnim != null)
				mHighlight.GetComponentInChildren<Animator> ().SetBool ( "Alive", true );
		} else
		if ( mHighlight != null )
		{
			// With an animator, clearing Alive lets the glow animate out; without one, it is
			// turned off at once.
			Animator highlightAnim = mHighlight.GetComponentInChildren<Animator>();
			if (highlightAnim != null)
				mHighlight.GetComponentInChildren<Animator> ().SetBool ( "Alive", false );
			else
				mHighlight.SetActive(false);
		}
	}

	/// <summary>
	/// Last glow state applied, so TryShowHighlight acts only on changes.
	/// </summary>
	private bool mLastBackGroundVisible = false;
	private Color mLastBackgroundColor = Color.black;


	/// <summary>
	/// When the parent page's darkening changes, TestNeedsArtUpdate reports false that frame and
	/// true the next, so the rebuild happens one frame later.
	/// </summary>
	bool mOneFrameUpdateDelay = false;
	FUIPage mParentPage;
	bool mLastParentPageDarkened = false;

	/// <summary>
	/// Determines whether this instance needs an art update.
	/// </summary>
	/// <returns>
	/// <c>true</c> if this instance needs an art update; otherwise, <c>false</c>.
	/// </returns>
	protected bool TestNeedsArtUpdate ()
	{
		FVisWorld visWorld = FApp.VisWorld;
		FSimWorld simWorld = visWorld != null ? visWorld.SimWorld : null;

		bool returnTrue = false;
		bool forStepNumberChanged = false;
		bool forSubStepNumberChanged = false;
		bool forEvenWhenDark = false;

		// Second frame of the delayed darkening rebuild.
		if ( mOneFrameUpdateDelay )
		{
			mOneFrameUpdateDelay = false;
			return true;
		}
		mOneFrameUpdateDelay = false;
		if ( mParentPage != null && mLastParentPageDarkened != mParentPage.Darkened )
		{
			mLastParentPageDarkened = mParentPage.Darkened;
			forEvenWhenDark = true;
			mOneFrameUpdateDelay = true;
		}

		// A selection change forces a non-recycled rebuild through mHackForceUpdateDueToSelection.
		if ( mLastSelected != mSelected )
		{
			mHackForceUpdateDueToSelection = true;
			mLastSelected = mSelected;
			returnTrue = true;
		}


		if ( simWorld != null )
		{
			int simStepNumber = simWorld.StepNumber;
			if ( simStepNumber != mPrevStepNumber )
			{
				mPrevStepNumber = simStepNumber;
				forStepNumberChanged = true;
			}
		}
		FSubStepManager subStepManager = ( simWorld != null ) ? simWorld.SubStepManager : null;
		if ( subStepManager != null )
		{
			int subStepOrdinal = subStepManager.VisCurrentSimStepNumber;
			if ( subStepOrdinal != mPrevSubStepNumber )
			{
				mPrevSubStepNumber = subStepOrdinal;
				forSubStepNumberChanged = true;
			}
		}
		
		bool forGlowColor = false;
		// A step or sub-step change re-evaluates cost and glow. It rebuilds only if the cost, the
		// cost color or the darkening changed; otherwise only depths are refreshed.
		if ( forStepNumberChanged || forSubStepNumberChanged || forEvenWhenDark )
		{
			if ( forEvenWhenDark )
			{
				forGlowColor = true;
			}
			if ( mMode == FVisCard.Modes.Self && SimCard != null && SimCard.ProtoCard != null )
			{
				int protoCost = SimCard.ProtoCard.Cost;
				int cost = SimCard.Cost;
				if ( mLastCost != cost )
				{
					forGlowColor = true;
				}
				mLastCost = cost;
				Color color = Color.black;
				// A cost below the proto cost uses the better-stat color, a cost above it uses the
				// worse-stat color, and an equal cost uses white.
				if ( cost < protoCost )
				{
					color = FColorNames.Get ( "UIBetterStat" );
				}
				else if ( cost > protoCost )
				{
					color = FColorNames.Get ( "UIWorseStatDark" );
				}
				else
				{
					color = Color.white;
				}
				if ( mLastTextColor != color )
				{
					mLastTextColor = color;
					forGlowColor = true;
				}

			}
			TryShowHighlight ();


			if ( ! forGlowColor)
			{
				//this happens anyway if glow color is changed
				UpdateDepths ();
			}
		}

		if ( returnTrue )
		{
			TryShowHighlight ();
			forGlowColor = true;
		}

		if ( mHackForceUpdateDueToHighlight )
		{
			mHackForceUpdateDueToHighlight = false;
			forGlowColor = true;
		}
		if ( mOneFrameUpdateDelay )
			return false;

		// Rebuilds every frame during tooltip transitions until UpdateArt moves them to OnScreen
		// or None.
		if ( ToolTipState == ToolTipStates.TransIn || ToolTipState == ToolTipStates.TransOut)
		{
			forGlowColor = true;
		}
		return forGlowColor;
		
	}

	public void TryShowHighlight()
	{
		if (! mDealComplete )
			return;

		Color color = Color.black;
		bool showBackground = false;
		// Only own-hand cards can glow: ForceGlowOn gives green, and otherwise FVisCard decides.
		// Every other mode gets black with no background, which hides an existing glow.
		if ( mMode == FVisCard.Modes.Self && SimCard != null)
		{
			if ( ForceGlowOn)
			{
				showBackground = true;
				color = Color.green;
			}
			else
			{
				FVisCard.DetermineGlowValues ( SimCard, mMode, out showBackground, out color );
			}
		}
		if ( color == mLastBackgroundColor && showBackground == mLastBackGroundVisible )
		{
			return;
		}
		mLastBackGroundVisible = showBackground;
		mLastBackgroundColor = color;
		ShowHighlight ( showBackground );
	}

	public void UpdateActions()
	{
		if ( mEntityActionList.Count > 0 )
		{
			mEntityActionList.UpdateActions ();
		}
	}

	public bool HasAction ( FEntityAction action )
	{
		if ( mEntityActionList != null )
		{
			return mEntityActionList.HasAction ( action );
		}
		return false;
	}

	public void AddAction ( FEntityAction action )
	{
		mEntityActionList.AddAction ( action );
	}

	public void RemoveAction ( FEntityAction action )
	{
		mEntityActionList.RemoveAction ( action );
	}

	public void PlaySummonSound ()
	{
		FApp.SoundManager.PlaySoundSet ( "UI.SummonCard" );
	}

	public float PlayAnim ( string name, bool recursive )
	{
		return gameObject.PlayAnim ( name, 1f, false, 0f );
	}

	public float GetAnimLength ( string name, bool recursive )
	{
		Animation animation = GetComponentInChildren<Animation> ();
		AnimationState state = ( animation != null ) ? animation[name] : null;
		return ( state != null ) ? state.length : 0f;
	}

	public FAnimState PlayAnimType ( int animType, float animSpeed, bool recursive, IAnimTagResponder responder )
	{
		return null;
	}

	public bool HasActions()
	{
		bool hasActions = mEntityActionList.Count > 0;
		return hasActions;
	}

	public Vector2 ScreenPosToCardOffset ( Vector2 screenPos, FVisHand parentHand )
	{
		// The inverse of the hand offset used in UpdateFanPosition.
		return screenPos - parentHand.Position;
	}

	public void SetCanPlayIndictor ( bool canPlay )
	{
		if ( mTopTracker == null )
		{
			return;
		}
		if ( canPlay )
		{
			// A sepia value of 0 marks a playable card and 1 an unplayable one.
			mTopTracker.SetShaderValueUnique ( "_SEPIA_GLOBAL", 0f );
		}
		else
		{
			mTopTracker.SetShaderValueUnique ( "_SEPIA_GLOBAL", 1f );
		}
	}

	public bool IsOnLeftSideOfScreen()
	{
		if ( ForceLeftSideStats )
		{
			return true;
		}
		// The offset is relative to the hand position, so cards left of the hand's centre count as
		// left.
		return CurrentOffset.x < 0f;
	}
	
	/// <summary>
	/// Starts at -1 and the step counters at int.MinValue, so the first comparison always reports a
	/// change.
	/// </summary>
	private int mLastCost = -1;
	private Color mLastTextColor = Color.black;
	public int mPrevSubStepNumber = int.MinValue;
	public int mPrevStepNumber = int.MinValue;
	/// <summary>
	/// A positive value schedules a forced art update that many frames ahead; -1 means none.
	/// </summary>
	public int ForceDirtyInXFrames = -1;
	
	/// <summary>
	/// UpdateArt moves TransIn to OnScreen and TransOut to None; any other state change is made by
	/// other code.
	/// </summary>
	public enum ToolTipStates
	{
		None,
		TransIn,
		OnScreen,
		TransOut
	}
	
	public Rect GetScreenExtents ()
	{
		// Returns a zero rect when there is no world; otherwise it needs mCollider.
		if ( FApp.VisWorld == null )
		{
			return new Rect ( 0, 0, 0, 0 );
		}
		Vector2 max = Futile.WorldPositionToScreen ( FApp.VisWorld.Camera, mCollider.bounds.max );
		Vector2 min = Futile.WorldPositionToScreen ( FApp.VisWorld.Camera, mCollider.bounds.min );
		
		// The projected collider bounds give the size on screen, and the rect is centred on
		// CurrentOffset.
		float height = max.y - min.y;
		float width = max.x - min.x;
		Rect ScreenExtents = new Rect ( CurrentOffset.x - width / 2,
		                               CurrentOffset.y - height / 2, width, height );
		return ScreenExtents;
	}
}
