/*
 * Draws one playable card as a Futile node tree and turns touch input on it into selection,
 * dragging and play. The constructor creates every sprite and label once. SetSimProtoCard fills
 * them from a proto card and its faction, then reparents, unparents or hides them by card mode,
 * and ends with Layout, which docks each child at fixed offsets. A side panel (mUnitStateNode)
 * lists a unit's current stats against its proto values, its status effects and keyword
 * explanations; SetupUnitState fills it and AddUnitState, SetUnitStatePlacement or
 * ShowExplanationsOnly size and attach it. Collider press, move and release signals drive
 * selection and dragging, and UpdateLoop moves a dragged card each frame; the static
 * CurrentWorldCard holds the card being dragged.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using TangoSim;
using TangoMetaShared;

/// <summary>
/// A card node whose sim card is found by ID through its hand's world, so a card made without a
/// hand (such as a popup) has no SimCard, Player or live cost.
/// </summary>
public class FVisCard : FNode
{
	/// <summary>
	/// Full gives the taller size, the long bottom background and the rules text; None gives the
	/// short size and drops the rules text.
	/// </summary>
	public enum DetailModes
	{
		None,
		Full
	}

	/// <summary>
	/// Self shows the full face. Enemy, Ally and None show only the card back at cEnemyScale.
	/// Collection keeps the art but hides the stats, rules text and class line. SetupUnitState does
	/// nothing for Enemy.
	/// </summary>
	public enum Modes
	{
		None,
		Self,
		Ally,
		Enemy,
		Collection
	}

	// Size
	public readonly static Vector2 cMargin = new Vector2(8f, 8f);
	/// <summary>
	/// Layout picks one of these two sizes from mDetailMode and docks the collider at that size, so
	/// the touch area follows the detail mode.
	/// </summary>
	public readonly static Vector2 cSizeFullDetails = new Vector2(300f, 420f);
	public readonly static Vector2 cSizeNoDetails = new Vector2(300f, 355f);
	/// <summary>
	/// Current card size, rewritten by every Layout call.
	/// </summary>
	protected Vector2 mSize = Vector2.zero;
    public Vector2 Size { get { return mSize; } }

	/// <summary>
	/// Defaults that SetSimProtoCard restores on every call before faction offsets and its later
	/// size and offset changes are applied.
	/// </summary>
	public readonly static Vector2 cDefaultIconOffset = new Vector2(0f, -72f);
	public readonly static Vector2 cDefaultIconSize = new Vector2(192f, 192f);
	public readonly static Vector2 cDefaultTitleOffset = new Vector2(0f, -228f);

	/// <summary>
	/// Base scales that Select chooses by hand mode; a selected card multiplies its scale by
	/// cMobileScale.
	/// </summary>
	public const float cSelfScale = 0.65f;
	public const float cEnemyScale = 0.4f;
	public const float cAllyScale = 0.5f;
	/// <summary>
	/// Distance in touch units that a pressed card must move from the press point before HandleMove
	/// starts a drag.
	/// </summary>
	public const float cDragThreshold = 4f;

	/// <summary>
	/// Added to the drag offset, so a dragged card sits 90 units right of and 64 units above the
	/// spot worked out in StartDragging.
	/// </summary>
	public readonly static Vector2 cCardOffsetWhenDragging = new Vector2(90f, 64f);
	/// <summary>
	/// Default panel size and offset, with the panel docked outside the collider's left side.
	/// </summary>
	public readonly static Vector2 cUnitStateSize = new Vector2(280f, 340f);
	public readonly static Vector2 cUnitStateOffset = new Vector2(-24f, -56f);

	public readonly static float cStandalonePopupCardMultiplier = 0.7f; 	// this scale is applied AFTER the unit state temporarily expands the size

	/// <summary>
	/// Card width plus panel width plus the panel's negative x offset: 300 + 280 - 24 = 556 wide,
	/// and 420 tall.
	/// </summary>
	public readonly static Vector2 cSizeWithState = new Vector2(cSizeFullDetails.x + cUnitStateSize.x + cUnitStateOffset.x, 420f);


	public const float cMobileScale = 1.5f;
	public const float cSmallScreenMobileScale = 2f;
	/// <summary>
	/// On mobile the base scale is ignored: small screens get 2 and other mobile screens get 1.5;
	/// only desktop returns baseScale.
	/// </summary>
	private static float GetScale(float baseScale)
	{
		if (FApp.OnMobileSmallScreen())
		{
			return cSmallScreenMobileScale;
		}
		else if (FApp.OnMobile())
		{
			return cMobileScale;
		}
		return baseScale;
	}

    /// <summary>
    /// The owning hand. SimCard, SetCard and dragging all go through it, and it stays null for
    /// popups made by PopupAtPosition.
    /// </summary>
    protected FVisHand mVisCardParent = null;

	protected Modes mMode = Modes.None;
    protected DetailModes mDetailMode = DetailModes.Full;
    public DetailModes DetailMode { get { return mDetailMode; } }

	/// <summary>
	/// The touch target for the whole card; Layout sizes it to mSize, and SetHidden and
	/// EnableCollider switch it on and off.
	/// </summary>
	protected FUICollider mCollider = null;

	//background
	protected FSprite mBackgroundTop = null;
	protected FSprite mBackgroundBottom = null;
	protected FSprite mBanner = null;

	// Card back
	protected FSprite mCardBack = null;

	// Icon & Text
	protected FMaskedSprite mIcon = null;
	protected Vector2 mIconSize = Vector2.zero;
	protected Vector2 mIconOffset = Vector2.zero;
	protected FLabel mTitle = null;
	protected Vector2 mTitleSize = Vector2.zero;
	protected Vector2 mTitleOffset = Vector2.zero;

	// Icon & Text
	protected FSprite mCostIcon = null;
	protected FLabel mCostText = null;
	protected FSprite mDamageIcon = null;
	protected FLabel mDamageText = null;
	protected FSprite mHealthIcon = null;
	protected FLabel mHealthText = null;
	protected FSprite mArmorIcon = null;
	protected FLabel mArmorText = null;

    // Description Text
    protected FLabel mDetailText = null;

	// Unit State
	protected FNode mUnitStateNode = null;
	protected FSlicedSprite mUnitStateBackground = null;
	/// <summary>
	/// Width stays as set (see SetUnitStateX); height is rebuilt from the stack's measured height
	/// each time the panel is placed.
	/// </summary>
	protected Vector2 mUnitStateSize = cUnitStateSize; // note this gets dynamically sized based on content!
    /// <summary>
    /// Line heights and font sizes for the panel's rows: large rows hold the header, small rows
    /// hold the indented explanations.
    /// </summary>
    public float mUnitStateDefaultY = 24f;
    public float mUnitStateLargeY = 28f;
    public float mUnitStateSmallY = 20f;
    public float mUnitStateTextLarge = 24f;
    public float mUnitStateTextSmall = 16f;
    /// <summary>
    /// When true, Layout docks the panel below-right of the collider, and SetupUnitState leaves out
    /// the faction line and the final block of explanation tags. The placement methods set it to
    /// false.
    /// </summary>
    protected bool mUnitStateBelow = false;
    /// <summary>
    /// Holds one label per panel line; its measured Size.y decides the panel height.
    /// </summary>
    protected FLineStackNode mUnitStateStack = null;

	protected FSlicedSprite mClassBackground = null;
	protected FLabel mClassText = null;

	/// <summary>
	/// mSelected follows Select; mPressed is set on a press that selects the card and is required
	/// before a drag can start; mDragging is true from StartDragging until release or CancelPress.
	/// </summary>
	protected bool mSelected = false;
	protected bool mPressed = false;
	protected bool mDragging = false;

	protected bool mMoveable = true;

	/// <summary>
	/// Shared by all cards: StartDragging sets it, and HandleRelease and CancelPress clear it.
	/// </summary>
	public static FVisCard CurrentWorldCard;

	/// <summary>
	/// Drag anchors: the touch position at press time, the card's global position when the drag
	/// began, and the offset that keeps the card beside the finger.
	/// </summary>
	protected Vector2 mPressStartedMousePosition;
	protected Vector2 mPressStartedNodePosition;
	protected Vector2 mDragOffset;

	protected bool mHidden = false;

	public bool ForceGlowOn { get; set; }

	public FMaskedSprite Icon { get { return mIcon; } }

	public bool Dragging { get { return mDragging; } }

	/// <summary>
	/// Raised by HandleRelease only when the touch ends inside the collider; AddCardReleasedEvent
	/// keeps a handler from being added twice.
	/// </summary>
	protected event Action<FVisCard> CardReleasedEvent;

	public bool InHUD{ get; set; }

	/// <summary>
	/// Set while the card is built only to be turned into a 3D card (FVisCard3D).
	/// </summary>
	public bool mMaking3D = false;

	/// <summary>
	/// The rotation the hand's fan gives the card; the deal animation turns it to this.
	/// </summary>
	public float HackFinalRotation;

	/// <summary>
	/// The constructor sets this to -2.
	/// </summary>
	public int ManualRecycleID;

	public FNode UnitStateNode { get { return mUnitStateNode; } }

    /*************
     * CONSTRUCTOR
     */

	public FVisCard(string name, FVisHand hand = null, Modes mode = Modes.Self, DetailModes detailMode = DetailModes.Full, bool inHUD = false)
		: base(name)
	{
		InHUD = inHUD;
		// -1 until SetCard or SetUnit assigns real IDs; SimCard asks the world for whatever ID is
		// stored here.
		SimCardID = -1;
		UnitID = -1;

		mVisCardParent = hand;
		mMode = mode;
		mDetailMode = detailMode;
		// A card for a 3D hand is only built to be turned into a 3D card, so it skips the
		// per-frame update registration and the root-motion pass below.
		if (mVisCardParent != null)
		{
			if (mVisCardParent.Is3DHand())
			{
				mMaking3D = true;
			}
		}
		if (!mMaking3D)
		{
			if (InHUD)
			{
				// Registered once here; HandleRemovedFromStage does not remove UpdateLoop, only
				// ManualRemoveSignalUpdate does.
				Futile.Instance.AddSignalUpdate(UpdateLoop);
			}
		}
		ForceGlowOn = false;

		ManualRecycleID = -2;

		mCollider = new FUICollider("CardNodeCollider", false);
		mCollider.SetParent(this);
		// Press selects or unselects, move may begin a drag, and release ends it; DelayedDispose
		// removes these same three handlers.
		mCollider.AddSignalPress(HandlePress);
		mCollider.AddSignalMove(HandleMove);
		mCollider.AddSignalRelease(HandleRelease);
		mCollider.ReleaseActivationDistance = float.MaxValue;	// without this there's no feedback for player pickup past the end of the hand release radius

		// The panel is built and parented here only so the first Layout can dock it. It is
		// unparented right after Layout, so it stays hidden until a placement method attaches it
		// again.
		mUnitStateNode = new FNode("UnitState");
		mUnitStateNode.SetParent(this);
        mUnitStateBackground = new FSlicedSprite("HitPointBack.png", -1f);
        mUnitStateBackground.SetParent(mUnitStateNode);

        mUnitStateStack = new FLineStackNode(name + ".UnitStateStack", FNodeStack.Modes.Vertical, 0.0f);
        mUnitStateStack.SetParent(mUnitStateNode);

        mBackgroundTop = new FSprite("BackgroundTop", "Faction000CardTopHero.png");
		mBackgroundTop.SetParent(this);
		mBackgroundBottom = new FSprite("BackgroundBottom", "Faction000CardBottomLong.png");
		mBackgroundBottom.SetParent(this);

		mIcon = new FMaskedSprite(name + ".CardIcon", "BlackSquare.png");
		mIcon.SetParent(this);
		mBanner = new FSprite(name + ".Banner", "BannerHeroRarity0.png");
		mBanner.SetParent(this);

		// A Self card never gets a card back, so every later use checks mCardBack for null.
		if (mode != Modes.Self)
		{
			mCardBack = new FSprite("CardBack.png");
			mCardBack.SetParent(this);
		}

		mCostIcon = new FSprite(name + ".CostIcon", "CardIconMana.png");
		mCostIcon.SetParent(this);
		mDamageIcon = new FSprite(name + ".DamageIcon", "CardIconDamage.png");
		mDamageIcon.SetParent(this);
		mHealthIcon = new FSprite(name + ".HealthIcon", "CardIconHeart.png");
		mHealthIcon.SetParent(this);
		mArmorIcon = new FSprite(name + ".ArmorIcon", "CardIconArmor.png");
		mArmorIcon.SetParent(this);

		mClassBackground = new FSlicedSprite("Faction000CardClassBackground.png", -1f);
		mClassBackground.SetParent(this);

		// Number labels for cost and stats; SetSimProtoCard sets their text and HandleUpdate
		// recolours the cost.
		mCostText = new FLabel("HUDNumbers", string.Empty, 64f, true, true, false);
		mCostText.SetParent(this);
		mCostText.Color = Color.white;

		mDamageText = new FLabel("HUDNumbers", string.Empty, 48f, true, true, false);
		mDamageText.SetParent(this);
		mDamageText.Color = Color.white;

		mHealthText = new FLabel("HUDNumbers", string.Empty, 48f, true, true, false);
		mHealthText.SetParent(this);
		mHealthText.Color = Color.white;

		mArmorText = new FLabel("HUDNumbers", string.Empty, 48f, true, true, false);
		mArmorText.SetParent(this);
		mArmorText.Color = Color.white;

		mTitle = new FLabel("CardName", string.Empty, 24f, true, true, false);
		mTitle.SetParent(this);
		mTitle.Color = Color.white;

        // Rules text wraps inside the ClipWidth that Layout sets to the detail box width.
        mDetailText = new FLabel("Plain", string.Empty, 20f, true, true, false);
        mDetailText.SetParent(this);
        mDetailText.Color = Color.black;
        mDetailText.Wrap = true;

        mClassText = new FLabel("DefaultStyleLight", string.Empty, 16f, true, true, false);
		mClassText.SetParent(this);
		mClassText.Color = Color.black;

		// The first layout runs with a zero icon size, because mIconSize is only set by
		// SetSimProtoCard.
		Layout();

		// Hides the panel until AddUnitState, SetUnitStatePlacement or ShowExplanationsOnly
		// attaches it again.
		mUnitStateNode.Unparent();

		if (!mMaking3D)
		{
			SetRootMotionRecursive(this);
		}
	}

    /******
     * LAYOUT & STATE
     */

    private static readonly float cSplineOffsetHero = 1f;
    /// <summary>
    /// Title baseline for Hero and HousePower cards and for cards without a faction: a Catmull-Rom
    /// spline across the card width, symmetric about the middle. The ends sit at y 42.98 + 1 =
    /// 43.98 and the middle point (x 150) sits at -3.8 + 1 = -2.8. The knot array has one entry per
    /// point.
    /// </summary>
    public readonly static FHermiteSpline<Vector2> CurveTextHero = FHermiteSpline<Vector2>.CreateCatmullRom(FVector2SplineHelper.Instance, new Vector2[]
    {
        new Vector2(0 * cSizeFullDetails.x, 41.98f + cSplineOffsetHero),
        new Vector2(0.25f * cSizeFullDetails.x, 6.9f + cSplineOffsetHero),
        new Vector2(0.5f * cSizeFullDetails.x, -3.8f + cSplineOffsetHero),
        new Vector2(0.75f * cSizeFullDetails.x, 6.9f + cSplineOffsetHero),
        new Vector2(1f * cSizeFullDetails.x, 41.98f + cSplineOffsetHero),
    }, new float[] { 0f, 0.25f, 0.5f, 0.75f, 1.0f });

    private static readonly float cSplineOffsetSpell = 1.3f;
    /// <summary>
    /// Wavy title baseline for Spell cards whose visible name has 13 or more characters;
    /// SetSimProtoCard picks the short variant below for shorter names.
    /// </summary>
    public readonly static FHermiteSpline<Vector2> CurveTextSpell = FHermiteSpline<Vector2>.CreateCatmullRom(FVector2SplineHelper.Instance, new Vector2[]
    {

        new Vector2(0 * cSizeFullDetails.x, (9.5f + cSplineOffsetSpell)),
        new Vector2(.125f * cSizeFullDetails.x, (-0.82f + cSplineOffsetSpell)),
        new Vector2(0.25f * cSizeFullDetails.x, (-4.47f + cSplineOffsetSpell)),
        new Vector2(0.325f * cSizeFullDetails.x, (-3.89f + cSplineOffsetSpell)),
        new Vector2(0.412f * cSizeFullDetails.x, (-0.52f + cSplineOffsetSpell)),

        new Vector2(0.5f * cSizeFullDetails.x, (6.6f + cSplineOffsetSpell)),
        new Vector2(0.625f * cSizeFullDetails.x, (16.3f + cSplineOffsetSpell)),
        new Vector2(0.75f * cSizeFullDetails.x, (19.9f + cSplineOffsetSpell)),
        new Vector2(0.875f * cSizeFullDetails.x, (17.04f + cSplineOffsetSpell)),
        new Vector2(1f * cSizeFullDetails.x, (9.9f + cSplineOffsetSpell))
        
    }, new float[] { 0f, 0.125f, 0.25f, 0.325f, 0.412f, 0.5f , 0.625f, 0.75f, 0.875f, 1.0f });

    /// <summary>
    /// Same first five points as CurveTextSpell; only the right half differs, for Spell names
    /// shorter than 13 characters.
    /// </summary>
    public readonly static FHermiteSpline<Vector2> CurveTextSpellShort = FHermiteSpline<Vector2>.CreateCatmullRom(FVector2SplineHelper.Instance, new Vector2[]
    {
        new Vector2(0 * cSizeFullDetails.x, (9.5f + cSplineOffsetSpell)),
        new Vector2(.125f * cSizeFullDetails.x, (-0.82f + cSplineOffsetSpell)),
        new Vector2(0.25f * cSizeFullDetails.x, (-4.47f + cSplineOffsetSpell)),
        new Vector2(0.325f * cSizeFullDetails.x, (-3.89f + cSplineOffsetSpell)),
        new Vector2(0.412f * cSizeFullDetails.x, (-0.52f + cSplineOffsetSpell)),

        new Vector2(0.5f * cSizeFullDetails.x, (6.2f + cSplineOffsetSpell)),
        new Vector2(0.625f * cSizeFullDetails.x, (15.2f + cSplineOffsetSpell)),
        new Vector2(0.75f * cSizeFullDetails.x, (20.25f + cSplineOffsetSpell)),
        new Vector2(0.875f * cSizeFullDetails.x, (16.94f + cSplineOffsetSpell)),
        new Vector2(1f * cSizeFullDetails.x, (7.9f + cSplineOffsetSpell))

    }, new float[] { 0f, 0.125f, 0.25f, 0.325f, 0.412f, 0.5f, 0.625f, 0.75f, 0.875f, 1.0f });


    private static readonly float cSplineOffsetGear = -1.5f;
    /// <summary>
    /// Title baseline for Gear cards: it rises to 24.63 - 1.5 = 23.13 at a quarter width and dips
    /// below zero on the right.
    /// </summary>
    public readonly static FHermiteSpline<Vector2> CurveTextGear = FHermiteSpline<Vector2>.CreateCatmullRom(FVector2SplineHelper.Instance, new Vector2[]
    {
        new Vector2(0 * cSizeFullDetails.x, (4.3f + cSplineOffsetGear)),
        new Vector2(.125f * cSizeFullDetails.x, (19.49f + cSplineOffsetGear)),
        new Vector2(0.25f * cSizeFullDetails.x, (24.63f + cSplineOffsetGear)),
        new Vector2(0.325f * cSizeFullDetails.x, (22.3f + cSplineOffsetGear)),
        new Vector2(0.5f * cSizeFullDetails.x, (9.73f + cSplineOffsetGear)),
        new Vector2(0.625f * cSizeFullDetails.x, (-0.11f + cSplineOffsetGear)),
        new Vector2(0.75f * cSizeFullDetails.x, (-5.67f + cSplineOffsetGear)),
        new Vector2(0.875f * cSizeFullDetails.x, (-4.51f + cSplineOffsetGear)),
        new Vector2(1f * cSizeFullDetails.x, (1.1f + cSplineOffsetGear))
    }, new float[] { 0f, 0.125f, 0.25f, 0.325f, 0.5f, 0.625f, 0.75f, 0.875f, 1.0f });

	/// <summary>
	/// Sets the banner sprite's DebugMe flag when the banner exists.
	/// </summary>
	public void DebugBannerSprite()
	{
		if (mBanner != null)
		{
			mBanner.DebugMe = true;
		}
	}

    /// <summary>
    /// Places every child from the current mDetailMode, mUnitStateBelow, mUnitStateSize, mIconSize,
    /// mIconOffset and mTitleOffset. It keeps no other state, so it must run again after any of
    /// those fields change; SetSimProtoCard and Select both end with it.
    /// </summary>
    public void Layout()
	{
		if (mDetailMode == DetailModes.Full)
		{
			mSize = cSizeFullDetails;
		}
		else
		{
			mSize = cSizeNoDetails;
		}

		mCollider.DockInside(this, InnerDock.Center, mSize);
		// The panel is docked against the collider, not against the card node, so it follows the
		// collider's current size.
		if (mUnitStateBelow)
		{
			mUnitStateNode.DockOutside(mCollider, OuterDock.BottomRight, mUnitStateSize, 0f, -10f);
		}
		else 
		{
			mUnitStateNode.DockOutside(mCollider, OuterDock.Left, mUnitStateSize, cUnitStateOffset.x, cUnitStateOffset.y);
		}
		mUnitStateBackground.DockInside(mUnitStateNode, InnerDock.Center, mUnitStateSize);
		// The stack is inset 12 units on each side of the panel background, hence the 24
		// subtracted from each axis.
		mUnitStateStack.DockInside(mUnitStateNode, InnerDock.Center, new Vector2(mUnitStateSize.x - 24f, mUnitStateSize.y - 24f));

		Vector2 backgroundTopSize = new Vector2(300f, 240f);
		mBackgroundTop.DockInside(this, InnerDock.Top, backgroundTopSize);
        Vector2 backgroundBottomSize;
        // The bottom background is 180 tall in Full mode and 116 tall otherwise, matching the
        // taller and shorter card sizes.
        if (mDetailMode == DetailModes.Full) 
        {
            backgroundBottomSize = new Vector2(300f, 180f);
			mBackgroundBottom.DockInside(this, InnerDock.Bottom, backgroundBottomSize);
        }
        else
        {
            backgroundBottomSize = new Vector2(300f, 116f);
			mBackgroundBottom.DockInside(this, InnerDock.Bottom, backgroundBottomSize);
        }

		if (mCardBack != null) {
			mCardBack.DockInside(this, InnerDock.Center, mSize);
		}
		// Icon size and offset come from SetSimProtoCard; before that call the icon is zero-sized.
		mIcon.DockInside(this, InnerDock.Top, mIconSize, mIconOffset);

		Vector2 bannerSize = new Vector2(300.00f, 132f);
		mBanner.DockInside(this, InnerDock.Top, bannerSize, 0, -188f);

		mTitleSize = new Vector2(240f, 52f);
		mTitle.DockInside(this, InnerDock.Top, mTitleSize, mTitleOffset);

		Vector2 costIconSize = new Vector2(72f, 72f);
		// The cost badge is centred at the top edge; its number is docked on the badge with a
		// small nudge of (-1, -3).
		mCostIcon.DockInside(this, InnerDock.Top, costIconSize, 0f, -16f);
		mCostText.DockInside(mCostIcon, InnerDock.Center, costIconSize, -1f, -3f);

		Vector2 statSize = new Vector2(56f, 56f);
		// The three stat badges form a left-edge column 48 units apart: damage at -60, health at
		// -108, armor at -156.
		mDamageIcon.DockInside(this, InnerDock.TopLeft, statSize, 8f, -60.00f);
		mDamageText.DockInside(mDamageIcon, InnerDock.Center, statSize, -1f, -3f);

		mHealthIcon.DockInside(this, InnerDock.TopLeft, statSize, 8f, -108.00f);
		mHealthText.DockInside(mHealthIcon, InnerDock.Center, statSize, -1f, -3f);

		mArmorIcon.DockInside(this, InnerDock.TopLeft, statSize, 8f, -156.00f);
		mArmorText.DockInside(mArmorIcon, InnerDock.Center, statSize, -1f, -3f);

		Vector2 detailsSize = new Vector2(220f, 84f);
		Vector2 detailsOffset = new Vector2(0f, 46f);

        // ClipWidth is set to the detail box width so the wrapped rules text breaks at 220 units.
        mDetailText.ClipWidth = detailsSize.x;
		mDetailText.DockInside(this, InnerDock.Bottom, detailsSize, detailsOffset);

		Vector2 classBackgroundSize = new Vector2(180f, 32f);
		Vector2 classTextSize = new Vector2(140f, 36f);
		// The class plate sits 10 units above the bottom edge, and its text box is slightly
		// narrower and taller than the plate.
		mClassBackground.DockInside(this, InnerDock.Bottom, classBackgroundSize, 0f, 10f);
		mClassText.DockInside(mClassBackground, InnerDock.Center, classTextSize, 0f, 0f);
	}

	/// <summary>
	/// Only stores the mode. Nothing is laid out again until the caller runs Layout or
	/// SetSimProtoCard, as Select does.
	/// </summary>
	public void SetDetailMode(DetailModes m)
	{
		if (mDetailMode == m)
		{
			return;
		}

		mDetailMode = m;
	}

    /******
     * METHODS
     */

    public void AddCardReleasedEvent(Action<FVisCard> action)
	{
		// Removing first keeps repeated calls from stacking the same handler; removing a handler
		// that is absent does nothing in C#.
		this.CardReleasedEvent -= action;
		this.CardReleasedEvent += action;
	}

	public void RemoveCardReleasedEvent(Action<FVisCard> action)
	{
		this.CardReleasedEvent -= action;
	}

	public void EnableCollider(bool enable)
	{
		if (mCollider != null)
		{
			mCollider.Enabled = enable;
		}
	}

	/// <summary>
	/// Uses the localized name and falls back to the proto card's internal Name when the localized
	/// name is empty; it returns empty when no proto card is set.
	/// </summary>
	public string GetVisibleName()
	{
		if (SimProtoCard == null)
		{
			return string.Empty;
		}

		var visibleName = FLocUtil.VisibleName(SimProtoCard);

		if (string.IsNullOrEmpty(visibleName))
		{
			return SimProtoCard.Name;
		}

		return visibleName;
	}

	public string Details
	{
		get
		{
			return GetDetails();
		}
	}

	public string VisibleName
	{
		get
		{
			return this.GetVisibleName();
		}
	}

	/// <summary>
	/// Rules text comes from localization for the proto card; empty when none is set.
	/// </summary>
	public string GetDetails()
	{
		if (SimProtoCard == null)
		{
			return string.Empty;
		}

		return FLocUtil.Details(SimProtoCard);
	}

	public TangoSim.FSimProtoCard SimProtoCard
	{
		get;
		protected set;
	}

	public int SimProtoCardID
	{
		get
		{
			return SimProtoCard != null ? SimProtoCard.ID : -1;
		}
	}

	public string SimProtoCardName
	{
		get
		{
			return SimProtoCard != null ? SimProtoCard.Name : string.Empty;
		}
	}

	/// <summary>
	/// Example: SimCardID 12 with proto name "X" gives "12:X"; a popup card gives "-1:" plus its
	/// name.
	/// </summary>
	public string LogName
	{
		get
		{
			return string.Format("{0}:{1}", SimCardID.ToString(), SimProtoCardName);
		}
	}

	/// <summary>
	/// Null whenever SimCard is null, which covers every card without a hand.
	/// </summary>
	public FSimPlayer Player
	{
		get
		{
			return SimCard != null ? SimCard.Player : null;
		}
	}

	/// <summary>
	/// Sets the mode before SetSimProtoCard because that method branches on mMode. With a live
	/// unit, the unit's player feeds the gear damage text and the panel shows live values. Without
	/// one, the player is null and the panel is built from the unit the card would summon, if any.
	/// </summary>
	public void SetUnit(TangoSim.FSimProtoCard protoCard, FVisUnit visUnit, bool addState, Modes cardMode = Modes.Self)
	{
		mMode = cardMode;

		if (visUnit != null)
		{
			UnitID = visUnit.ID;
			SetSimProtoCard(visUnit.SimPlayer, protoCard);
		}
		else
		{
			SetSimProtoCard(null, protoCard);
		}

		if (addState)
		{
			if (visUnit != null)
			{
				AddUnitState(visUnit, visUnit.ProtoUnit);
			}
            else
            {
                // Stays null for spells and gear, so AddUnitState then shows only the card-level
                // lines.
                FSimProtoUnit protoUnit = null;
                if (protoCard != null)
                {
                    string summonProtoUnit = protoCard.GetSummonProtoUnit();
                    if (!string.IsNullOrEmpty(summonProtoUnit))
                    {
                        protoUnit = FSimProtoUnitManager.GetProtoUnit(summonProtoUnit);
                    }
                }
                AddUnitState(null, protoUnit);
            }
		}
	}

	public int SimCardID
	{
		get;
		protected set;
	}

	public FSimCard SimCard
	{
		get
		{
			// Looked up again on every access rather than cached, so each caller sees the world's
			// current card for SimCardID.
			if (mVisCardParent != null && mVisCardParent.VisWorld != null && mVisCardParent.VisWorld.SimWorld != null)
			{
				return mVisCardParent.VisWorld.SimWorld.GetCardByID(SimCardID);
			}
			return null;
		}
	}

	public int PlayerID
	{
		get
		{
			return SimCard != null ? SimCard.PlayerID : -1;
		}
	}

	public int UnitID
	{
		get;
		protected set;
	}

	/// <summary>
	/// With no hand, the card is taken from the global FApp.VisWorld. With a hand whose world or
	/// sim world is missing, the call returns without changing anything.
	/// </summary>
	public void SetCard(int simCardID)
	{
		FSimCard card;

		if (mVisCardParent == null || mVisCardParent.VisWorld == null || mVisCardParent.VisWorld.SimWorld == null)
		{
			// Kinda dirty
			if (mVisCardParent == null)
			{
				card = FApp.VisWorld.SimWorld.GetCardByID(simCardID);
				SetCard(card);
			}
			return;
		}

		card = mVisCardParent.VisWorld.SimWorld.GetCardByID(simCardID);
		SetCard(card);
	}

	/// <summary>
	/// Ignores a null card or one without a proto card. Otherwise it records the ID, rebuilds the
	/// face and marks the node tree dirty.
	/// </summary>
	public void SetCard(FSimCard simCard)
	{
		if (simCard == null)
		{
			return;
		}

		if (simCard.ProtoCard == null)
		{
			return;
		}

		SimCardID = simCard.ID;
		SetSimProtoCard(simCard.Player, simCard.ProtoCard);

        this.MarkDirtyRecursive();
	}

	/// <summary>
	/// Builds the face from the proto card. A non-face mode shows only the back and returns early.
	/// Otherwise it sets the art and the cost, picks the top, banner and bottom sprites, mask and
	/// title curve from the faction and card type, shows each stat, rules or class label only when
	/// it has text, reorders children so text draws last, and lays out. A null proto card leaves
	/// everything unchanged.
	/// </summary>
	public void SetSimProtoCard(FSimPlayer simPlayer, TangoSim.FSimProtoCard protoCard)
	{
		if (protoCard == null)
		{
			return;
		}

		SimProtoCard = protoCard;

		string cardType = GetCardType(); //card type is now dictated by new tags

		FSimFaction faction = FSimFactionManager.GetFactionByDBID(SimProtoCard.FactionID);

		switch (mMode)
		{
			case Modes.Self:
				ShowNonShardInfo(true);
				break;

			// Non-face modes strip every face child, show only the back, and set both Scale and
			// ScaleGoal to cEnemyScale, so UpdateLoop has no scale to ease toward. They return
			// before any content is filled in.
			case Modes.Enemy: // just pass through for now
			case Modes.Ally:
			case Modes.None:
				mIcon.Unparent();
				mCostIcon.Unparent();
				mCostText.Unparent();
				mTitle.Unparent();
				mDamageIcon.Unparent();
				mDamageText.Unparent();
				mHealthIcon.Unparent();
				mHealthText.Unparent();
				mArmorIcon.Unparent();
				mArmorText.Unparent();
				mDetailText.Unparent();
				mClassBackground.Unparent();
				mClassText.Unparent();
				mBackgroundTop.Unparent();
				mBackgroundBottom.Unparent();
				mBanner.Unparent();
				if (mCardBack != null)
				{
					mCardBack.SetParent(this);
				}

				base.Scale = cEnemyScale;

				ScaleGoal = cEnemyScale; // as far as I can tell this preps for making the card bigger later...

				return;

			// Collection keeps the art, banner and title visible but hides the cost, stats, rules
			// text and class line. It still falls through to fill the sprites and text below.
			case Modes.Collection:
				mBackgroundTop.SetVisibleRecursive(true);
				mCostIcon.SetVisibleRecursive(false);
				mCostText.SetVisibleRecursive(false);

				mDamageIcon.SetVisibleRecursive(false);
				mDamageText.SetVisibleRecursive(false);
				mHealthIcon.SetVisibleRecursive(false);
				mHealthText.SetVisibleRecursive(false);
				mArmorIcon.SetVisibleRecursive(false);
				mArmorText.SetVisibleRecursive(false);
				mDetailText.SetVisibleRecursive(false);
				mClassBackground.SetVisibleRecursive(false);
				mClassText.SetVisibleRecursive(false);
				break;
		}

		// Every face mode removes the card back, even if an earlier non-face call had attached it.
		if (mCardBack != null)
		{
			mCardBack.Unparent();
		}

		if (string.IsNullOrEmpty(SimProtoCard.Icon))
		{
			mIcon.SetSprite("Crate.png");
		}
		else
		{
			mIcon.SetSprite(SimProtoCard.Icon);
		}

		// Moves the icon to the back of the draw order so the backgrounds and banner draw over its
		// edges.
		mIcon.MoveToBottom();

		// Collects every label that ends up with text. After all the sprites are placed they are
		// reparented and moved to the top, so the numbers and text draw above the icons.
		List<FNode> shardNodes = new List<FNode>();

		mCostIcon.MoveToTop();
		mCostText.Color = Color.white;
		mCostText.Text = SimProtoCard.Cost.ToString();

		// Passive cards show the mana badge with no number on it.
		if (SimProtoCard.IsTag("Passive"))
		{
			mCostText.Unparent();
		}
		else
		{
			shardNodes.Add(mCostText);
		}

		// Reset on every call because Select calls this method again and the faction offsets are
		// layered on top of these defaults.
		mIconSize = cDefaultIconSize;
		mIconOffset = cDefaultIconOffset;
		mTitleOffset = cDefaultTitleOffset;

		string topPath = string.Empty;
		string bannerPath = string.Empty;

		int rarity = SimProtoCard.Rarity;

		mTitle.Text = VisibleName;

		if (faction != null)
		{
			mIconOffset.x = faction.CardIconOffset.x;
			mIconOffset.y = faction.CardIconOffset.y;

			mTitleOffset.x = faction.CardNameOffset.x;
			mTitleOffset.y = faction.CardNameOffset.y;

			// Picks the long or short bottom sprite; HousePower cards prefix it, for example
			// "HousePowerLong".
			string path = (mDetailMode == DetailModes.Full) ? "Long" : "Short";

            // Example: cardType "Spell" with rarity 2 gives banner "BannerSpellRarity2.png" and
            // top sprite CardRoot + "CardTopSpell.png".
            topPath = faction.CardRoot + "CardTop" + cardType + ".png";
            bannerPath = "Banner" + cardType + "Rarity" + rarity.ToString() + ".png";

            string maskPath = cardType + "Mask.png";
            mIcon.SetMask(maskPath);

            switch (cardType)
            {
                case "Hero":
                    mTitle.TextParams.Spline = FVisCard.CurveTextHero;
                    break;
                // HousePower cards reuse the Hero banner of the same rarity and the Hero title
                // curve.
                case "HousePower":
                    bannerPath = "BannerHeroRarity" + rarity.ToString() + ".png";
                    mTitle.TextParams.Spline = FVisCard.CurveTextHero;
                    path = "HousePower" + path;
                    break;
                case "Gear":
                    mTitle.TextParams.Spline = FVisCard.CurveTextGear;
                    break;
                case "Spell":
                    // Names of up to 12 characters use the short Spell curve, and longer names use
                    // the full one.
                    if (VisibleName.Length < 13)
                    {
                        mTitle.TextParams.Spline = FVisCard.CurveTextSpellShort;
                    }
                    else
                    {
                        mTitle.TextParams.Spline = FVisCard.CurveTextSpell;
                    }
                    break;
                default:
                    break;
            }

            mBackgroundBottom.SetSprite(faction.CardRoot + "CardBottom" + path + ".png");
		}
		else
		{
			// Without a faction, the top sprite and banner fall back to fixed Hero art, and the
			// icon keeps the default offsets with no mask applied.
			topPath = "Faction000CardTopHero.png";
			bannerPath = "BannerHeroRarity0.png";
            // mBackgroundBottom retains its value from construction
            mTitle.TextParams.Spline = FVisCard.CurveTextHero;
        }

        // the next line is because the 3D version of this class keeps
        // mBackgroundTop.SetSprite undefined because it is never parented.
        mBackgroundTop.SetSprite(topPath);
		mBanner.SetSprite(bannerPath);

        // Overrides the size set earlier and raises the icon by 8. Example: with no faction the
        // offset goes from (0, -72) to (0, -64) and the size to 206 x 176.
        mIconSize = new Vector2(206, 176);
		mIconOffset += new Vector2(0, 8);

		FSimProtoUnit unit = FSimProtoUnitManager.GetProtoUnit(SimProtoCard.GetSummonProtoUnit());

		FSimProtoGear gear = FSimProtoGearManager.GetProtoGear(SimProtoCard.GetEquipProtoGear());

		string damager = string.Empty;
		string healther = string.Empty;
		string armorer = string.Empty;

		// Stats come from the summoned unit for summon cards that are not traps: health always,
		// damage unless the unit is a Building, armor only when HasArmor. Other cards with equip
		// gear show only its damage string, which depends on simPlayer.
		if (unit != null && !unit.IsTrap && SimProtoCard.IsTag("SummonCard"))
		{
			healther = unit.MaximumHitpoints.ToString();
			if (!unit.IsTag("Building"))
			{
				damager = unit.BaseDamage.ToString();
			}
			if (unit.HasArmor)
			{
				armorer = unit.Armor.ToString();
			}
		}
		else if (gear != null)
		{
			damager = gear.GetDamageString(simPlayer);
		}

		// Each stat badge and its number are attached only when the stat string is non-empty;
		// otherwise both are unparented so no empty badge shows.
		if (mDamageIcon != null && mDamageText != null)
		{
			if (!string.IsNullOrEmpty(damager))
			{
				mDamageIcon.SetParent(this);
				mDamageIcon.MoveToTop();

				mDamageText.Text = damager;
				shardNodes.Add(mDamageText);
			}
			else
			{
				mDamageIcon.Unparent();
				mDamageText.Unparent();
			}
		}

		if (mHealthIcon != null && mHealthText != null)
		{
			if (!string.IsNullOrEmpty(healther))
			{
				mHealthIcon.SetParent(this);
				mHealthIcon.MoveToTop();

				mHealthText.Text = healther;
				shardNodes.Add(mHealthText);
			}
			else
			{
				mHealthIcon.Unparent();
				mHealthText.Unparent();
			}
		}

		if (mArmorIcon != null && mArmorText != null)
		{
			if (!string.IsNullOrEmpty(armorer))
			{
				mArmorIcon.SetParent(this);
				mArmorIcon.MoveToTop();

				mArmorText.Text = armorer;
				shardNodes.Add(mArmorText);
			}
			else
			{
				mArmorIcon.Unparent();
				mArmorText.Unparent();
			}
		}

		if (mDetailText != null)
		{
			string detailer = Details;

			// Rules text is shown only in Full mode, after card tokens in it have been replaced by
			// the token parser.
			if (mDetailMode == DetailModes.Full && !string.IsNullOrEmpty(detailer))
			{
				mDetailText.Text = FCardTokenParser.ProcessDetailTextMarkup(SimProtoCard, detailer);
				shardNodes.Add(mDetailText);
			}
			else
			{
				mDetailText.Unparent();
			}
		}

		if (mClassBackground != null && mClassText != null)
		{
			string classer = string.Empty;

			// Joins the card's class names and then the summoned unit's class names with ", ", for
			// example "Human, Warrior". A unit tagged Crystal leaves out its Building class.
			for (int i = 0; i < SimProtoCard.ClassTagIDs.Count; i++)
			{
				if (!string.IsNullOrEmpty(classer))
				{
					classer += ", ";
				}

				classer += FLoc.GetString("VisibleClass." + FSimTagManager.GetTagName(SimProtoCard.ClassTagIDs[i]), false);
			}

			if (unit != null)
			{
				int buildingTagId = FSimTagManager.GetTagID("Building");
				int crystalTagId = FSimTagManager.GetTagID("Crystal");

				for (int i = 0; i < unit.ClassTagIDs.Count; i++)
				{
					if (unit.ClassTagIDs[i] == buildingTagId && unit.IsTag(crystalTagId))
					{
						continue;
					}

					if (!string.IsNullOrEmpty(classer))
					{
						classer += ", ";
					}

					classer += FLoc.GetString("VisibleClass." + FSimTagManager.GetTagName(unit.ClassTagIDs[i]), false);
				}
			}

			// An empty class list removes both the plate and its text.
			if (string.IsNullOrEmpty(classer))
			{
				mClassBackground.Unparent();
				mClassText.Unparent();
			}
			else
			{
				mClassBackground.SetParent(this);
				mClassBackground.MoveToTop();

				mClassText.Text = classer;
				shardNodes.Add(mClassText);
			}
		}

		// Reparenting then MoveToTop puts these labels above everything attached earlier, in the
		// order they were collected.
		for (int i = 0; i < shardNodes.Count; i++)
		{
			shardNodes[i].SetParent(this);
			shardNodes[i].MoveToTop();
		}

		// The title is moved last, so it draws above every other child.
		mTitle.MoveToTop();

		Layout();
	}

	/// <summary>
	/// Shows or hides every face child except the icon; it changes visibility, not parenting.
	/// </summary>
	protected void ShowNonShardInfo(bool show)
	{
		mCostIcon.SetVisibleRecursive(show);
		mCostText.SetVisibleRecursive(show);

		mDamageIcon.SetVisibleRecursive(show);
		mDamageText.SetVisibleRecursive(show);
		mHealthIcon.SetVisibleRecursive(show);
		mHealthText.SetVisibleRecursive(show);
		mArmorIcon.SetVisibleRecursive(show);
		mArmorText.SetVisibleRecursive(show);
		mDetailText.SetVisibleRecursive(show);
		mClassBackground.SetVisibleRecursive(show);
		mClassText.SetVisibleRecursive(show);
		mBackgroundTop.SetVisibleRecursive(show);
		mBackgroundBottom.SetVisibleRecursive(show);
		mBanner.SetVisibleRecursive(show);
		mTitle.SetVisibleRecursive(show);
	}

	/// <summary>
	/// Expects SimProtoCard to be set; SetSimProtoCard calls it only after assigning it.
	/// </summary>
	protected string GetCardType()
	{
		string cardType = string.Empty;

		cardType = SimProtoCard.GetCardTypeString();

		return cardType;
	}

	/// <summary>
	/// Joins text fragments: empty stays empty, a trailing space is left alone, a trailing colon
	/// gets a space, and anything else gets ", " on a single line or a newline otherwise. Example:
	/// "Stun" with singleLine gives "Stun, ".
	/// </summary>
	protected string AddSeparator(string r, bool singleLine)
	{
		if (string.IsNullOrEmpty(r))
		{
			return string.Empty;
		}

		if (r[r.Length - 1] == ' ')
		{
			return r;
		}

		if (r[r.Length - 1] == ':')
		{
			return r + " ";
		}

		if (singleLine)
		{
			return r + ", ";
		}
		else
		{
			return r + "\n";
		}
	}

	/// <summary>
	/// Sets the panel width that SetupUnitState and the placement methods use for every line.
	/// </summary>
	public void SetUnitStateX(float x)
	{
		mUnitStateSize.x = x;
	}

	/// <summary>
	/// Fills stateStack with the panel content in a fixed order: a rarity and type line and a
	/// faction line, then, for a live unit, current stats against proto values, changed keywords
	/// with explanations, extra gear, status effects and player effect properties, and last any
	/// remaining explanation tags. Enemy mode returns without clearing the stack. Callers size the
	/// panel from the stack afterwards.
	/// </summary>
	public void SetupUnitState(FLineStackNode stateStack, FVisUnit visUnit, FSimProtoUnit protoUnit)
	{
        if (mMode == Modes.Enemy)
        {
            return;
        }

		if (mUnitStateNode == null || stateStack == null)
		{
			return;
		}

		stateStack.ClearStack(true);
		// Height drops back to one line here; the real height is set by the caller from the filled
		// stack.
		mUnitStateSize = new Vector2(mUnitStateSize.x, mUnitStateDefaultY); // need to reset this here actually
        stateStack.DefaultSize = new Vector2(mUnitStateSize.x - 24f, mUnitStateDefaultY);
		// While true, the next section first adds an empty spacer line and then clears the flag,
		// so each group of lines gets exactly one blank line before it. Setting it true again
		// starts a new group.
		bool spaceout = true;

		string factionStr = string.Empty;
		FSimFaction faction = SimProtoCard != null ? FSimFactionManager.GetFactionByDBID(SimProtoCard.FactionID) : null;
		if (faction != null)
		{
			factionStr = FLocUtil.VisibleName(faction);
		}

		// The rarity line needs a rarity record. The type word stays empty when the card has none
		// of the four Base tags.
		FSimProtoCardRarity rarityProto = SimProtoCard != null ? FSimProtoCardManager.GetCardRarity(SimProtoCard.Rarity) : null;
		if (rarityProto != null)
		{
			string cardType = string.Empty;
			if (SimProtoCard.IsTag("BaseSpell"))
			{
				cardType = FLoc.GetString("UnitState.CardType.Spell", false);
			}
			else if (SimProtoCard.IsTag("BaseSummon"))
			{
				cardType = FLoc.GetString("UnitState.CardType.Hero", false);
			}
			else if (SimProtoCard.IsTag("BaseHousePower"))
			{
				cardType = FLoc.GetString("UnitState.CardType.Power", false);
			}
			else if (SimProtoCard.IsTag("BaseGear"))
			{
				cardType = FLoc.GetString("UnitState.CardType.Gear", false);
			}

			// The localization key comes from the rarity ID, for example "UnitState.RarityType.3",
			// with the type word passed in as the format argument.
			string str = FLoc.Format("UnitState.RarityType." + rarityProto.ID, cardType);
			stateStack.AddLine(str, "DefaultStyle", mUnitStateTextLarge, FNode.Sides.Left, new Vector2(mUnitStateSize.x - 24f, mUnitStateLargeY));
		}
		if (!string.IsNullOrEmpty(factionStr) && !mUnitStateBelow)
		{
			string str = FLoc.Format("UnitState.Faction", factionStr);
			stateStack.AddLine(str, "DefaultStyle", mUnitStateTextLarge, FNode.Sides.Left, new Vector2(mUnitStateSize.x - 24f, mUnitStateLargeY));
		}

		// Keywords already explained in this panel. Gear explanations and the final tag block skip
		// any tag listed here, so no explanation appears twice.
		List<string> explanationTagsRendered = new List<string>();

		if (visUnit != null && visUnit.ProtoUnit != null)
		{
			if (spaceout)
			{
				stateStack.AddLine(string.Empty);
				spaceout = false;
			}

			// Shows current hitpoints, with the current maximum compared against the proto
			// maximum.
			stateStack.AddLine(FLoc.Format("UnitState.Health", visUnit.Hitpoints, FColorNames.CreateCompareString(visUnit.MaximumHitpoints, visUnit.ProtoUnit.MaximumHitpoints)));

			if (visUnit.ProtoUnit.MoveRange > 0)
			{
				stateStack.AddLine(FLoc.Format("UnitState.Move", FColorNames.CreateCompareString(visUnit.MoveRange, visUnit.ProtoUnit.MoveRange)));
			}

			int cardDamage = visUnit.GetDamage();

			if (cardDamage > 0 || visUnit.ProtoUnit.BaseDamage > 0)
			{
				// Damage and defense are listed only when the sim unit exists and GetCanDoAnything
				// returns true for it.
				if (visUnit.SimUnit != null && visUnit.SimUnit.GetCanDoAnything(false, true))
				{
					stateStack.AddLine(FLoc.Format("UnitState.BaseDamage", FColorNames.CreateCompareString(cardDamage, visUnit.ProtoUnit.BaseDamage)));

					if (visUnit.BaseDefend != visUnit.ProtoUnit.BaseDefend
						|| visUnit.BaseDefend > 0 || visUnit.ProtoUnit.BaseDefend > 0)
					{
						stateStack.AddLine(FLoc.Format("UnitState.BaseDefend", visUnit.BaseDefend, FColorNames.CreateCompareString(visUnit.BaseDefend, visUnit.ProtoUnit.BaseDefend)));
					}
				}
			}

			if (visUnit.BaseHeal > 0 || visUnit.ProtoUnit.BaseHeal > 0)
			{
				stateStack.AddLine(FLoc.Format("UnitState.BaseHeal", FColorNames.CreateCompareString(visUnit.BaseHeal, visUnit.ProtoUnit.BaseHeal)));
			}

			// Action points appear only when the unit's maximum differs from its proto value.
			if (visUnit.MaximumActionPoints != visUnit.ProtoUnit.ActionPoints)
			{
				stateStack.AddLine(FLoc.Format("UnitState.ActionPoints", visUnit.ActionPoints, FColorNames.CreateCompareString(visUnit.MaximumActionPoints, visUnit.ProtoUnit.ActionPoints)));
			}

			// Records that armor was listed in the stat group; its explanation is added after
			// Smash, at the start of the keyword group.
			bool rendered = false;

			if (visUnit.Armor > 0 || visUnit.ProtoUnit.HasArmor || visUnit.MaximumArmor > 0)
			{
				stateStack.AddLine(FLoc.Format("UnitState.Armor", visUnit.Armor, FColorNames.CreateCompareString(visUnit.MaximumArmor, visUnit.ProtoUnit.Armor)));
				rendered = true;
			}

			// Smash is shown when changed from the proto value or when the proto value is
			// positive, unlike the keywords after it, which are shown only when changed.
			if (visUnit.Smash != visUnit.ProtoUnit.Smash || visUnit.ProtoUnit.Smash > 0)
			{
				if (spaceout)
				{
					stateStack.AddLine(string.Empty);
					spaceout = false;
				}
				stateStack.AddLine(FLoc.Format("UnitState.Smash", FColorNames.CreateCompareString(visUnit.Smash, visUnit.ProtoUnit.Smash)));
				stateStack.AddLine("   " + FLoc.GetString("UnitState.Smash.Explanation", false), "Plain", mUnitStateTextSmall, FNode.Sides.Top, new Vector2(mUnitStateSize.x - 24f, mUnitStateSmallY));
				explanationTagsRendered.Add("Smash");
			}

			// Starts the keyword group so its first entry gets a spacer line.
			spaceout = true;

			if (rendered)
			{
				if (spaceout)
				{
					stateStack.AddLine(string.Empty);
					spaceout = false;
				}
				stateStack.AddLine(FLoc.Format("UnitState.Armor.Buff"));
				stateStack.AddLine("   " + FLoc.GetString("UnitState.Armor.Explanation", false), "Plain", mUnitStateTextSmall, FNode.Sides.Top, new Vector2(mUnitStateSize.x - 24f, mUnitStateSmallY));
				explanationTagsRendered.Add("Armor");
			}

			if (visUnit.Dodge != visUnit.ProtoUnit.Dodge)
			{
				if (spaceout)
				{
					stateStack.AddLine(string.Empty);
					spaceout = false;
				}
				stateStack.AddLine(FLoc.Format("UnitState.Dodge", FColorNames.CreateCompareString(visUnit.Dodge, visUnit.ProtoUnit.Dodge)));
				stateStack.AddLine("   " + FLoc.GetString("UnitState.Dodge.Explanation", false), "Plain", mUnitStateTextSmall, FNode.Sides.Top, new Vector2(mUnitStateSize.x - 24f, mUnitStateSmallY));
				explanationTagsRendered.Add("Dodge");
			}

			if (visUnit.Knockback != visUnit.ProtoUnit.Knockback)
			{
				if (spaceout)
				{
					stateStack.AddLine(string.Empty);
					spaceout = false;
				}
				stateStack.AddLine(FLoc.Format("UnitState.Knockback", FColorNames.CreateCompareString(visUnit.Knockback, visUnit.ProtoUnit.Knockback)));
				stateStack.AddLine("   " + FLoc.GetString("UnitState.Knockback.Explanation", false), "Plain", mUnitStateTextSmall, FNode.Sides.Top, new Vector2(mUnitStateSize.x - 24f, mUnitStateSmallY));
				explanationTagsRendered.Add("Knockback");
			}

			if (visUnit.Pierce != visUnit.ProtoUnit.Pierce)
			{
				if (spaceout)
				{
					stateStack.AddLine(string.Empty);
					spaceout = false;
				}
				stateStack.AddLine(FLoc.Format("UnitState.Pierce", FColorNames.CreateCompareString(visUnit.Pierce, visUnit.ProtoUnit.Pierce)));
				stateStack.AddLine("   " + FLoc.GetString("UnitState.Pierce.Explanation", false), "Plain", mUnitStateTextSmall, FNode.Sides.Top, new Vector2(mUnitStateSize.x - 24f, mUnitStateSmallY));
				explanationTagsRendered.Add("Pierce");
			}

			// The Buff line is used when the unit is veiled but its proto is not, and the Debuff
			// line for the reverse.
			if (visUnit.IsVeiled != visUnit.ProtoUnit.Veil)
			{
				if (spaceout)
				{
					stateStack.AddLine(string.Empty);
					spaceout = false;
				}
				if (visUnit.IsVeiled) {
                    stateStack.AddLine(FLoc.Format("UnitState.Veil.Buff"));
				} else {
                    stateStack.AddLine(FLoc.Format("UnitState.Veil.Debuff"));
				}
				stateStack.AddLine("   " + FLoc.GetString("UnitState.Veil.Explanation", false), "Plain", mUnitStateTextSmall, FNode.Sides.Top, new Vector2(mUnitStateSize.x - 24f, mUnitStateSmallY));
				explanationTagsRendered.Add("Veil");
			}

			if (visUnit.MinimumRange != visUnit.ProtoUnit.MinimumRange)
			{
				if (spaceout)
				{
					stateStack.AddLine(string.Empty);
					spaceout = false;
				}
				stateStack.AddLine(FLoc.Format("UnitState.MinimumRange", FColorNames.CreateCompareString(visUnit.MinimumRange, visUnit.ProtoUnit.MinimumRange)));
				explanationTagsRendered.Add("MinimumRange");
			}

			if (visUnit.MaximumRange != visUnit.ProtoUnit.MaximumRange)
			{
				if (spaceout)
				{
					stateStack.AddLine(string.Empty);
					spaceout = false;
				}
				stateStack.AddLine(FLoc.Format("UnitState.MaximumRange", FColorNames.CreateCompareString(visUnit.MaximumRange, visUnit.ProtoUnit.MaximumRange)));
				explanationTagsRendered.Add("MaximumRange");
			}

			if (visUnit.Chain != visUnit.ProtoUnit.Chain)
			{
				if (spaceout)
				{
					stateStack.AddLine(string.Empty);
					spaceout = false;
				}
				stateStack.AddLine(FLoc.Format("UnitState.Chain", FColorNames.CreateCompareString(visUnit.Chain, visUnit.ProtoUnit.Chain)));
				stateStack.AddLine("   " + FLoc.GetString("UnitState.Chain.Explanation", false), "Plain", mUnitStateTextSmall, FNode.Sides.Top, new Vector2(mUnitStateSize.x - 24f, mUnitStateSmallY));
				explanationTagsRendered.Add("Chain");
			}

			if (visUnit.Shield > 0)
			{
				if (spaceout)
				{
					stateStack.AddLine(string.Empty);
					spaceout = false;
				}
				stateStack.AddLine(FLoc.Format("UnitState.Shielded", visUnit.Shield));
				stateStack.AddLine("   " + FLoc.GetString("UnitState.Shield.Explanation", false), "Plain", mUnitStateTextSmall, FNode.Sides.Top, new Vector2(mUnitStateSize.x - 24f, mUnitStateSmallY));
				explanationTagsRendered.Add("Shield");
			}

			if (!visUnit.CanRevenge)
			{
				if (spaceout)
				{
					stateStack.AddLine(string.Empty);
					spaceout = false;
				}
				stateStack.AddLine(FLoc.Format("UnitState.CannotRevenge"));
				explanationTagsRendered.Add("CannotRevenge");
			}

			FSimUnit simUnit = visUnit.SimUnit;

			// Lists gear only when the unit carries gear and HasStartingGear returns false. Each
			// piece that is null, is starting gear or has no localized name is skipped.
			if (simUnit != null && simUnit.GearList.Count > 0 && !simUnit.HasStartingGear())
			{
				for (int i = 0; i < simUnit.GearList.Count; i++)
				{
					FSimGear simGear = simUnit.GearList[i];
					if (simGear == null || simGear.ProtoGear == null)
					{
						continue;
					}

					if (simUnit.ProtoUnit.IsStartingGear(simGear.Name))
					{
						continue;
					}

					string gearName = FLoc.GetString("ProtoCard.VisibleName.Equip" + simGear.ProtoGear.Name, true);

					if (string.IsNullOrEmpty(gearName))
					{
						continue;
					}

					if (spaceout)
					{
						stateStack.AddLine(string.Empty);
						spaceout = false;
					}

					stateStack.AddLine(FLoc.Format("UnitState.EquippedGear", gearName));

					string gearDetails = FLoc.GetString("ProtoCard.Details.Equip" + simGear.ProtoGear.Name, true);
					FSimProtoCard gearCard = FSimProtoCardManager.GetProtoCard("Equip" + simGear.ProtoGear.Name);

					// Gear details need both localized text and the matching "Equip" proto card,
					// whose tokens fill in the text and whose explanation tags are added unless
					// already shown.
					if (!string.IsNullOrEmpty(gearDetails) && gearCard != null)
					{
						gearDetails = FCardTokenParser.ProcessDetailTextMarkup(gearCard, gearDetails);
						stateStack.AddLine("   " + gearDetails, "Plain", mUnitStateTextSmall, FNode.Sides.Top, new Vector2(mUnitStateSize.x - 24f, mUnitStateSmallY));

						List<string> gearExplanationTags = new List<string>();
						gearCard.GetExplanationTags(gearExplanationTags);

						for (int j = 0; j < gearExplanationTags.Count; j++)
						{
							if (!explanationTagsRendered.Contains(gearExplanationTags[j]))
							{
								stateStack.AddLine("   " + FLoc.GetString("UnitState." + gearExplanationTags[j] + ".Explanation", false), "Plain", mUnitStateTextSmall, FNode.Sides.Top, new Vector2(mUnitStateSize.x - 24f, mUnitStateSmallY));
								explanationTagsRendered.Add(gearExplanationTags[j]);
							}
						}
					}
				}
			}

			// Stun, Root and Poison each show their turn count or amount, followed by their
			// explanation the first time it appears.
			if (visUnit.IsStunned)
			{
				if (spaceout)
				{
					stateStack.AddLine(string.Empty);
					spaceout = false;
				}
				stateStack.AddLine(FLoc.Format("UnitState.Stunned", visUnit.StunTurns));

				if (!explanationTagsRendered.Contains("Stun"))
				{
					stateStack.AddLine("   " + FLoc.GetString("UnitState.Stun.Explanation", false), "Plain", mUnitStateTextSmall, FNode.Sides.Top, new Vector2(mUnitStateSize.x - 24f, mUnitStateSmallY));
					explanationTagsRendered.Add("Stun");
				}
			}

			if (visUnit.IsRooted)
			{
				if (spaceout)
				{
					stateStack.AddLine(string.Empty);
					spaceout = false;
				}
				stateStack.AddLine(FLoc.Format("UnitState.Rooted", visUnit.RootTurns));

				if (!explanationTagsRendered.Contains("Root"))
				{
					stateStack.AddLine("   " + FLoc.GetString("UnitState.Root.Explanation", false), "Plain", mUnitStateTextSmall, FNode.Sides.Top, new Vector2(mUnitStateSize.x - 24f, mUnitStateSmallY));
					explanationTagsRendered.Add("Root");
				}
			}

			if (visUnit.Poison > 0)
			{
				if (spaceout)
				{
					stateStack.AddLine(string.Empty);
					spaceout = false;
				}
				stateStack.AddLine(FLoc.Format("UnitState.Poisoned", visUnit.Poison.ToString()));

				if (!explanationTagsRendered.Contains("Poison"))
				{
					stateStack.AddLine("   " + FLoc.GetString("UnitState.Poison.Explanation", false), "Plain", mUnitStateTextSmall, FNode.Sides.Top, new Vector2(mUnitStateSize.x - 24f, mUnitStateSmallY));
					explanationTagsRendered.Add("Poison");
				}
			}

			// now... all the "property" effects (which we create alot of
			// in this game...

			if (visUnit.VisWorld != null && visUnit.VisWorld.SimWorld != null)
			{
				// grab all the effect instances and see if any of them
				// are "real" (not zero length and not null)
				// ...if we find any, we show the description of that property...
				List<FSimEffectInstance> effectInstances = new List<FSimEffectInstance>();
				// Asks every player for effect instances on this unit. Each instance that returns
				// both a display string and a property name gets a line worded by whether that
				// player is the control player, an ally or neither.
				for  (int playerId=0; playerId<visUnit.VisWorld.SimWorld.NumberPlayers; playerId++)
				{
					FSimPlayer simPlayer = visUnit.VisWorld.SimWorld.GetPlayer(playerId);
					if (simPlayer == null)
					{
						continue;
					}
					
					if (!simPlayer.GetEffectInstances(visUnit.SimID, effectInstances))
					{
						continue;
					}
					
					FVisPlayer visPlayer = visUnit.VisWorld.GetVisPlayer(playerId);
					if (visPlayer == null)
					{
						continue;
					}
					
					for (int i=0; i<effectInstances.Count; i++)
					{
						String propertyName = String.Empty;
						String propertyString = effectInstances[i].GetDisplayString(out propertyName);
						
						if (!string.IsNullOrEmpty(propertyString) && !string.IsNullOrEmpty(propertyName))
						{
							if (spaceout)
							{
								stateStack.AddLine(string.Empty);
								spaceout = false;
							}

							string visiblePropertyName = FLoc.GetString("UnitState.PropertyName." + propertyName, false);
						
							if (visUnit.VisWorld.ControlPlayer == simPlayer)
							{
								stateStack.AddLine(FLoc.Format("UnitState.PlayerEffect.Self", visPlayer.VisibleName, visiblePropertyName, propertyString));
							}
							else if (visUnit.VisWorld.ControlPlayer.IsAlly(simPlayer))
							{
								stateStack.AddLine(FLoc.Format("UnitState.PlayerEffect.Ally", visPlayer.VisibleName, visiblePropertyName, propertyString));
							}
							else
							{
								stateStack.AddLine(FLoc.Format("UnitState.PlayerEffect.Enemy", visPlayer.VisibleName, visiblePropertyName, propertyString));
							}
						}
					}
					// Cleared after each player so the next query starts with an empty list.
					effectInstances.Clear();
				}
				spaceout = true;
			}
		}

		// Adds a title and explanation for every tag not explained above. Unit tags are used only
		// for summon cards or when there is no proto card, and card tags come after them.
		if (!mUnitStateBelow)
		{
			List<string> explanationTags = new List<string>();
			
			if (SimProtoCard == null || SimProtoCard.IsTag("SummonCard"))
			{
				if (protoUnit != null)
				{
					protoUnit.GetExplanationTags(explanationTags);
				}
			}
 
			if (SimProtoCard != null)
			{
				SimProtoCard.GetExplanationTags(explanationTags);
			}

			for (int i = 0; i < explanationTags.Count; i++)
			{
				if (!explanationTagsRendered.Contains(explanationTags[i]))
				{
					string name = FLoc.GetString("UnitState." + explanationTags[i] + ".Title", false);

					if (spaceout)
					{
						stateStack.AddLine(string.Empty);
						spaceout = false;
					}
					stateStack.AddLine(name, "DefaultStyle", mUnitStateTextSmall, FNode.Sides.Top, new Vector2(mUnitStateSize.x - 24f, mUnitStateSmallY));
					stateStack.AddLine("   " + FLoc.GetString("UnitState." + explanationTags[i] + ".Explanation", false), "Plain", mUnitStateTextSmall, FNode.Sides.Top, new Vector2(mUnitStateSize.x - 24f, mUnitStateSmallY));
				}
			}
		}
	}

	/// <summary>
	/// Builds the panel and sizes it to the stack height plus 24 padding, with a minimum of 64.
	/// Example: stack 30 gives 54, raised to 64; stack 200 gives 224. It docks the panel left of
	/// the collider and attaches it behind the card.
	/// </summary>
	public void AddUnitState(FVisUnit visUnit, FSimProtoUnit protoUnit)
	{
		mUnitStateBelow = false;

		SetupUnitState(mUnitStateStack, visUnit, protoUnit);

        mUnitStateSize.y = mUnitStateStack.Size.y + 24f;
		if (mUnitStateSize.y < 64f) {
			mUnitStateSize.y = 64f;
		}

		// Resets any scale left on the panel before docking.
		mUnitStateNode.Scale = 1.0f;
		mUnitStateNode.DockOutside(mCollider, OuterDock.Left, mUnitStateSize, cUnitStateOffset.x, cUnitStateOffset.y);
		mUnitStateBackground.SetParent(mUnitStateNode);
		mUnitStateBackground.MoveToBottom();
		mUnitStateBackground.DockInside(mUnitStateNode, InnerDock.Center, mUnitStateSize);
		mUnitStateStack.DockInside(mUnitStateNode, InnerDock.Center, new Vector2(mUnitStateSize.x - 24, mUnitStateSize.y - 24));

		mUnitStateNode.SetParent(this);
		// MoveToBottom keeps the panel behind the card face where the two overlap.
		mUnitStateNode.MoveToBottom();

        // I think we need to do this so the downloaded scene
        // doesn't leave the card scaled.
        MarkDirtyRecursive();
	}

    /// <summary>
    /// Hides the panel by alpha and turns it fully visible after the delay, with no fade; it does
    /// nothing when the panel node is null.
    /// </summary>
    public void DelayShowUnitState(float seconds)
    {
        if (mUnitStateNode != null)
        {
            mUnitStateNode.Alpha = 0f;
            mUnitStateNode.AddAction(new FEntityActionSequence(
                new FEntityActionDelay(seconds, false),
                new FEntityActionCallMethod(delegate
                {
                    mUnitStateNode.Alpha = 1f;
                })));
        }
    }

    /// <summary>
    /// Docks the panel outside the card node, not the collider, at the given side and reuses the
    /// stack's current lines without rebuilding them. The x offset is -24 for Right, TopRight and
    /// Left and +24 otherwise. Example: stack 100 gives 124, raised to the 192 minimum.
    /// </summary>
    public void SetUnitStatePlacement(OuterDock type) 
    {
		int x = (type == OuterDock.Right || type == OuterDock.TopRight || type == OuterDock.Left) ? -24 : 24;

		mUnitStateSize.y = mUnitStateStack.Size.y + 24f;
		if (mUnitStateSize.y < 192f) {
			mUnitStateSize.y = 192f;
		}

        mUnitStateNode.DockOutside(this, type, mUnitStateSize, x, 32);
        mUnitStateBelow = false;
        mUnitStateBackground.SetParent(mUnitStateNode);
        mUnitStateBackground.MoveToBottom();
        mUnitStateBackground.DockInside(mUnitStateNode, InnerDock.Center, mUnitStateSize);
        mUnitStateStack.DockInside(mUnitStateNode, InnerDock.Center, new Vector2(mUnitStateSize.x - 24, mUnitStateSize.y - 24));

        mUnitStateNode.SetParent(this);
        mUnitStateNode.MoveToBottom();

        // I think we need to do this so the downloaded scene
        // doesn't leave the card scaled.
        MarkDirtyRecursive();
    }

    /// <summary>
    /// Rebuilds the panel with only keyword titles and explanations at a fixed 354 width and
    /// 24-size text. It places the panel on the requested side unless it would leave the screen,
    /// and tells the hand which side was used. With no proto card or no tags it returns with the
    /// stack cleared and the panel not attached.
    /// </summary>
    public void ShowExplanationsOnly(bool onLeft) 
    {
        if (mUnitStateNode == null || mUnitStateStack == null || FApp.PageVisWorld == null || FApp.PageVisWorld.SelfPlayerHand == null)
        {
            return;
        }

        mUnitStateStack.ClearStack(true);
        mUnitStateSize = new Vector2(354f, 24f);
        mUnitStateStack.DefaultSize = new Vector2(mUnitStateSize.x - 24f, 30f);
        if (SimProtoCard == null)
        {
            return;
        }

        List<string> explanationTags = new List<string>();
        SimProtoCard.GetExplanationTags(explanationTags);

        if (SimProtoCard.IsTag("SummonCard"))
        {
            FSimProtoUnit protoUnit = FSimProtoUnitManager.GetProtoUnit(SimProtoCard.GetSummonProtoUnit());
            if (protoUnit != null)
            {
                protoUnit.GetExplanationTags(explanationTags);
            }
        }

        if (explanationTags.Count == 0)
        {
            return;
        }

        for (int i = 0; i < explanationTags.Count; i++)
        {
            string name = FLoc.GetString("UnitState." + explanationTags[i] + ".Title", false);

            mUnitStateStack.AddLine(name, "DefaultStyle", 24f, FNode.Sides.Top, new Vector2(mUnitStateSize.x - 24f, 30f));
            mUnitStateStack.AddLine("   " + FLoc.GetString("UnitState." + explanationTags[i] + ".Explanation", false), "Plain", 24f, FNode.Sides.Top, new Vector2(mUnitStateSize.x - 24f, 30f));
        }
        mUnitStateSize.y = mUnitStateStack.Size.y + 24f;
        if (mUnitStateSize.y < 192f)
        {
            mUnitStateSize.y = 192f;
        }
		// Get UIscale
		FVisCard3D card3D = FApp.PageVisWorld.SelfPlayerHand.GetCardNode3D(SimCardID);
		float uiScale = 1.0f;
		if(card3D != null) {
			uiScale = card3D.ActualScale;
		}

        bool tooltipOnLeft = onLeft;
		Rect selectedCardExtents = FApp.PageVisWorld.SelfPlayerHand.GetSelectedCardExtents();
		// Screens taller than 1080 pixels get a 32 offset, others 22.
		float yOffset = (Futile.Screen.Height > 1080) ? 32 : 22;
        if (onLeft)
		{
			// Flips to the right side when a left panel would cross the left edge. Example: half
			// width 960, card left edge -800, scale 1: -800 - (354 - 48) = -1106, which is below
			// -960, so the panel goes on the right.
			if (selectedCardExtents.min.x - (mUnitStateSize.x - 48) * uiScale < -Futile.Screen.HalfWidth)
			{
				mUnitStateNode.DockOutside(this, OuterDock.TopRight, mUnitStateSize, -24, yOffset);
                tooltipOnLeft = false;
			}
			else 
			{
				mUnitStateNode.DockOutside(this, OuterDock.TopLeft, mUnitStateSize, 24, yOffset);
			}
		}
		else if (selectedCardExtents.max.x + (mUnitStateSize.x - 48) * uiScale > Futile.Screen.HalfWidth) {
			mUnitStateNode.DockOutside(this, OuterDock.TopLeft, mUnitStateSize, 24, yOffset);
            tooltipOnLeft = true;
        }
        else
        {
			mUnitStateNode.DockOutside(this, OuterDock.TopRight, mUnitStateSize, -24, yOffset);
        }

        // The hand moves its selected-card buttons to the side the panel did not take.
        FApp.PageVisWorld.SelfPlayerHand.UpdateSelectedCardButtonsPosition(tooltipOnLeft);

		mUnitStateBelow = false;
        mUnitStateBackground.SetParent(mUnitStateNode);
        mUnitStateBackground.MoveToBottom();
        mUnitStateBackground.DockInside(mUnitStateNode, InnerDock.Center, mUnitStateSize);
        mUnitStateStack.DockInside(mUnitStateNode, InnerDock.Center, new Vector2(mUnitStateSize.x - 24f, mUnitStateSize.y - 24f));

        mUnitStateNode.SetParent(this);
        mUnitStateNode.MoveToBottom();

        // I think we need to do this so the downloaded scene
        // doesn't leave the card scaled.
        MarkDirtyRecursive();
    }

    /// <summary>
    /// HUD cards that are not being made into 3D cards register HandleUpdate while on stage;
    /// removing first avoids registering it twice.
    /// </summary>
    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
		if (!mMaking3D)
		{
	        if (InHUD)
	        {
	            Futile.Instance.RemoveSignalUpdate(HandleUpdate);
	            Futile.Instance.AddSignalUpdate(HandleUpdate);
	        }
		}
    }

    /// <summary>
    /// Unregisters HandleUpdate for every card, including those that never registered it.
    /// </summary>
    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
        Futile.Instance.RemoveSignalUpdate(HandleUpdate);
    }

    /// <summary>
    /// Drops both per-frame callbacks, including the UpdateLoop registered in the constructor,
    /// which leaving the stage does not remove.
    /// </summary>
    public void ManualRemoveSignalUpdate()
    {
        Futile.Instance.RemoveSignalUpdate(HandleUpdate);
        Futile.Instance.RemoveSignalUpdate(UpdateLoop);
    }

	/// <summary>
	/// Runs one HandleUpdate on demand, for cards that are not registered for per-frame updates.
	/// </summary>
	public void HackUpdate()
	{
		HandleUpdate();
	}

	/// <summary>
	/// Defaults to no glow and white. While the control player has an auto-hint card name, every
	/// other card of theirs keeps the default. For a Self card owned by the turn player, the result
	/// is green with glow when the card can be played anywhere, and red without glow when it
	/// cannot. Every other case keeps the default.
	/// </summary>
	public static void DetermineGlowValues(FSimCard simCard, FVisCard.Modes mode, out bool outShouldGlow, out Color outGlowColor)
    {
		// EVIL: MOST OF THIS FUNCTION IS DUPLICATED IN FVisCard3D!!!!
        outShouldGlow = false;
        outGlowColor = Color.white;

        if (FApp.VisWorld == null)
        {
            return;
        }

        if (simCard == null)
        {
            return;
        }

		// hides glow on off cards during autoplay
		FVisPlayer player = FApp.VisWorld.GetVisPlayer(simCard.PlayerID);
		if (player != null)
		{
			if (player.ID == FApp.VisWorld.ControlPlayerID)
            {
                if (!String.IsNullOrEmpty(player.AutoHintCardName))
                {
                    if (simCard.ProtoCardName != player.AutoHintCardName)
                    {
                        return;
                    }
                }
            }
		}

        if (mode == Modes.Self)
        {
            if (simCard.Player == FApp.VisWorld.TurnPlayer)
            {
                if (simCard.Player.CanPlayCardAnywhere(FRandom.Generic, simCard, FApp.VisWorld.SimWorld, true, true, true))
                {
                    outShouldGlow = true;
                    outGlowColor = Color.green;
                }
                else
                {
                    outShouldGlow = false;
                    outGlowColor = Color.red;
                }
            }
        }
    }

    public static string GetGlowPrefabPath(FSimCard simCard)
    {
        return GetGlowPrefabPath(simCard.ProtoCard);
    }

    /// <summary>
    /// Summon cards map to the unit highlight, spell cards to the spell highlight, and everything
    /// else to gear. Example: a spell gives "Prefabs/UI/FXCardHighlight_Spell".
    /// </summary>
    public static string GetGlowPrefabPath(FSimProtoCard protoCard)
    {
        string path = "Prefabs/UI/";

        if (protoCard.IsTag("SummonCard"))
        {
            path += "FXCardHighlight_Unit";
        }
        else if (protoCard.IsTag("SpellCard"))
        {
            path += "FXCardHighlight_Spell";
        }
        else
        {
            path += "FXCardHighlight_Gear";
        }
        return path;
    }

    /// <summary>
    /// For Self cards with a live sim card, shows the current cost and colours it against the proto
    /// cost. Example: base 4 and current 3 gives "3" in the better-stat colour; current 5 gives the
    /// worse-stat colour.
    /// </summary>
    protected override void HandleUpdate()
    {
        base.HandleUpdate();

        if (mCostText != null && mMode == Modes.Self)
        {
            if (SimCard != null)
            {
                int baseCost = SimCard.ProtoCard.Cost;
                int newCost = SimCard.Cost;

                mCostText.Text = newCost.ToString();

                if (newCost < baseCost)
                {
                    mCostText.Color = FColorNames.Get("UIBetterStat");
                }
                else if (newCost > baseCost)
                {
                    mCostText.Color = FColorNames.Get("UIWorseStatDark");
                }
                else
                {
                    mCostText.Color = Color.white;
                }
            }
        }
    }

	public void DisableGlow()
	{
	}

	/// <summary>
	/// Attaches the card to the given hand, has the hand force it into play, and starts a drag
	/// straight from the touch without the usual threshold or mana checks.
	/// </summary>
	public void ForceCardInPlay(FVisHand visCardParent, FTouch touch)
	{
		if (visCardParent == null)
		{
			return;
		}

		mVisCardParent = visCardParent;
		visCardParent.ForceCardInPlay(this);

		mPressed = true;
		mPressStartedMousePosition = touch.Position;
		StartDragging();
	}

	/// <summary>
	/// Needs mVisCardParent set, because the start position is converted through it. It clears
	/// rotation before measuring so the extents are those of an upright card, then enters summon
	/// mode for this card.
	/// </summary>
	protected void StartDragging()
	{
		mDragging = true;
		CurrentWorldCard = this;
		mPressStartedNodePosition = mVisCardParent.LocalToGlobal(base.Position);

		base.SetRotation(0f);

		Vector2 lowerLeftCorner = Vector2.zero;
		Vector2 upperRightCorner = Vector2.zero;

		base.CalculateExtentsInScreenSpace(ref lowerLeftCorner, ref upperRightCorner, false);

		Vector2 centroid = 0.5f * (lowerLeftCorner + (upperRightCorner));
		Vector2 size = upperRightCorner - lowerLeftCorner;

		// The x offset is the touch position minus the card centre plus half the width, and there
		// is no y term apart from the fixed offset. When the node position equals the centre,
		// UpdateLoop keeps the card centre half a width plus 90 to the right of the finger.
		// Example: width 200 puts the centre 190 right of the touch.
		mDragOffset = new Vector2(mPressStartedMousePosition.x - centroid.x + 0.5f * size.x, 0f) + cCardOffsetWhenDragging;

		FApp.PageVisWorld.EnterSummonMode(SimCardID);
	}

	/// <summary>
	/// Acts only for Self cards in a hand that have a live sim card. Pressing a selected card
	/// unselects it; pressing any other card selects it and arms a drag by recording the press.
	/// </summary>
	protected void HandlePress(FUICollider collider, FTouch touch)
	{
		if (mVisCardParent != null && mMode == Modes.Self && SimCard != null)
		{
			if (mSelected)
			{
				mVisCardParent.UnselectCard(SimCardID, true);
			}
			else
			{
				mVisCardParent.SelectCard(SimCardID);

				mPressed = true;
				mPressStartedMousePosition = touch.Position;
			}
		}
	}

	/// <summary>
	/// Runs only for a movable card in a hand whose live card belongs to the control player. A drag
	/// starts once the card is pressed, it is that player's turn, the touch has moved past
	/// cDragThreshold, and the player can pay the mana and the pop count. While dragging, the
	/// latest touch positions are stored for UpdateLoop unless a destroy cycle has begun.
	/// </summary>
	public void HandleMove(FUICollider collider, FTouch touch)
	{
		if (!Moveable)
		{
			return;
		}

		if (mVisCardParent == null)
		{
			return;
		}

		if (FApp.VisWorld == null)
		{
			return;
		}

		if (FApp.PageVisWorld == null)
		{
			return;
		}

		FSimCard simCard = SimCard;

		if (simCard == null)
		{
			return;
		}

		if (simCard.Player == null)
		{
			return;
		}

		if (simCard.PlayerID != FApp.VisWorld.ControlPlayerID)
		{
			return;
		}

		if (!mDragging && mPressed && FApp.VisWorld.TurnPlayerID == FApp.VisWorld.ControlPlayerID)
		{
			float distance = Vector2.Distance(touch.Position, mPressStartedMousePosition);

			// Example: a card costing 5 with 3 mana available never starts a drag, however far the
			// touch moves.
			bool canPayForCard = simCard.Player.CanPayMana(simCard.Cost);

			int popCount = simCard.PopCount;

			if (canPayForCard && popCount > 0)
			{
				if (!simCard.Player.CanAddPopCount(popCount))
				{
					canPayForCard = false;
				}
			}

			if (distance > cDragThreshold && canPayForCard)
			{
				// Actually pick-up the card if it's not selected. :-/
				if (!mSelected)
                {
                    if(mVisCardParent != null)
                    {
                        mVisCardParent.SelectCard(SimCardID);
                    }
				}

				StartDragging();
			}
		}

		if (mDragging && !DestroyCycle)
		{
			LastTouchPos = touch.Position;
			LastRawTouchPos = touch.RawPosition;
		}
	}

    /// <summary>
    /// Screen touch position and raw touch position from the last move; UpdateLoop and
    /// CardActivateEffects read them.
    /// </summary>
    private Vector2 LastTouchPos;
    private Vector2 LastRawTouchPos;

    // Track destroy cycle so we do not lerp back when the UI destroy fires
    public bool DestroyCycle = false;

	/// <summary>
	/// Goals and current values UpdateLoop uses to move and scale the card; the extra offsets ease
	/// toward each other each frame.
	/// </summary>
	public Vector2 PositionGoal;
	public float CurrentScale;
	public Vector2 CurrentPosition;
	public Vector2 CurrentExtraOffest = Vector2.zero;
	public Vector2 GoalExtraOffest = Vector2.zero;
	public float ScaleGoal = 1.0f;

    public const float cCardLingerTime = 1.2f;

    /// <summary>
    /// While dragging, or during a destroy cycle, puts the card at the last touch plus the drag
    /// anchors and offsets and eases the scale toward ScaleGoal. Position snaps, and only the extra
    /// offset and the scale are smoothed. Example at 60 fps: the scale factor is about 0.25, so 0.4
    /// toward 1.0 reaches 0.55 on the first frame.
    /// </summary>
    public void UpdateLoop()
    {
        if (mVisCardParent == null)
        {
            return;
        }

        if (mDragging || DestroyCycle)
        {
            CurrentExtraOffest = Vector2.Lerp(CurrentExtraOffest, GoalExtraOffest, Time.deltaTime * 30f);
            PositionGoal = mVisCardParent.GlobalToLocal(LastTouchPos - mPressStartedMousePosition + mPressStartedNodePosition + mDragOffset + CurrentExtraOffest);
            CurrentPosition = PositionGoal;
            CurrentScale = base.Scale;
			CurrentScale = Mathf.Lerp(CurrentScale, ScaleGoal, Time.deltaTime * 15f);
            base.Position = CurrentPosition;
            base.Scale = CurrentScale;
        }

    }

    /// <summary>
    /// Spawns the card's impact effect on the terrain under the last raw touch, nudged by (12, 50)
    /// in screen space and lifted 1 unit, then tags the spawned object with "CardEffect". Cards
    /// with no impact effect name spawn nothing.
    /// </summary>
    public void CardActivateEffects()
    {
        if (SimProtoCard == null)
        {
            return;
        }

        if (FApp.VisWorld != null)
        {
            Vector3 touchPos = LastRawTouchPos + new Vector2(12, 50);
            Vector3 touchTerrainPos;
            FApp.VisWorld.ConvertScreenPosToTerrainPos(touchPos, out touchTerrainPos);

            string cardEffectName = String.Empty;
            if (SimProtoCard.ClientInfo != null && !string.IsNullOrEmpty(SimProtoCard.ClientInfo.CardImpactEffect))
            {
                cardEffectName = SimProtoCard.ClientInfo.CardImpactEffect;
            }

            if (cardEffectName != string.Empty)   // Really only happens with Quest Goal Card if there is no effect (Fainting Powder) and the code is "playing" a spell
            {
	            touchTerrainPos.y += 1.0f;
	            Vector3 popupPos = touchTerrainPos;
	            FImpactEffect cardCue = FImpactEffectManager.GetImpactEffect(cardEffectName);
				FVisObject impactVisObj = null;
	            if (cardCue != null)
	            {
					impactVisObj = cardCue.SpawnAtPosition(popupPos, false);
	            }

				if( impactVisObj != null && impactVisObj.GO != null )
	            {
	                VisPosition visPos = FUtil.GetOrCreateComponent<VisPosition>(impactVisObj.GO);
	                visPos.SetProperty("PosTag", "CardEffect");
	            }
            }
        }
    }

    /// <summary>
    /// Clears the press and drag state and the shared drag card without checking for a play.
    /// </summary>
    public void CancelPress()
    {
        mPressed = false;
        mDragging = false;
        CurrentWorldCard = null;
    }

    /// <summary>
    /// A drag that ends asks the world page to try a play at the mouse before the state is cleared.
    /// The release event fires only when the touch ends inside the collider, and only after the
    /// shared drag card has been cleared.
    /// </summary>
    public void HandleRelease(FUICollider collider, FTouch touch)
    {
        if (mDragging)
        {
            if (FApp.PageVisWorld != null)
            {
                FApp.PageVisWorld.CheckForPlayAtMouse(true, true);
            }
        }

        mPressed = false;
        mDragging = false;
        CurrentWorldCard = null;

		if (CardReleasedEvent != null && mCollider.ContainsPoint(touch.Position, null))
		{
			CardReleasedEvent(this);
		}
    }

	/// <summary>
	/// Scales by hand mode: Self 0.65, Ally 0.5, Enemy 0.4. Selection multiplies this by 1.5, so a
	/// selected Self card is 0.975. Both branches set Full detail, then rebuild the face and
	/// layout. Unless ForceDrag is set, selecting enters summon mode, and unselecting cancels it
	/// only when this card is the one being summoned.
	/// </summary>
	public void Select(bool v, FVisHand.Modes handMode)
	{
		mSelected = v;
		float scale = cSelfScale;

		if (handMode == FVisHand.Modes.Ally)
		{
			scale = cAllyScale;
		}
		else if (handMode == FVisHand.Modes.Enemy)
		{
			scale = cEnemyScale;
		}

		if (mSelected)
		{
			base.Scale = scale * cMobileScale;
			SetDetailMode(DetailModes.Full);
		}
		else
		{
			base.Scale = scale;
			SetDetailMode(DetailModes.Full);
		}

		if (SimCard != null)
		{
			SetSimProtoCard(SimCard.Player, SimProtoCard);
		}
		else
		{
			SetSimProtoCard(null, SimProtoCard);
		}

		Layout();
		MarkDirtyRecursive();

		if (!FApp.PlayerData.ForceDrag)
		{
			if (mSelected)
			{
				FApp.PageVisWorld.EnterSummonMode(SimCardID);
			}
			else
			{
				if (FApp.PageVisWorld.InSummonMode)
				{
					if (FApp.PageVisWorld.SummonCardID == SimCardID)
					{
						FApp.PageVisWorld.CancelSummonMode(0f, true);
					}
				}
			}
		}
	}

	public bool IsMouseOver()
	{
		return IsMouseOver(Futile.GetMousePosition());
	}

	/// <summary>
	/// A hidden card never reports the mouse as over it, even if its collider would contain the
	/// point.
	/// </summary>
	public bool IsMouseOver(Vector2 mousePos)
	{
		if (mHidden)
		{
			return false;
		}

		if (mCollider != null)
		{
			if (mCollider.ContainsPoint(mousePos, null))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// A selected card cancels summon mode as it is disposed, and all three collider handlers are
	/// removed so no input reaches a disposed card.
	/// </summary>
	public override void DelayedDispose()
	{
		base.DelayedDispose();

		if (mSelected)
		{
			mSelected = false;
            if (FApp.PageVisWorld != null)
            {
                FApp.PageVisWorld.CancelSummonMode(0f, true);
            }
		}

		if (mCollider != null)
		{
			mCollider.RemoveSignalPress(HandlePress);
			mCollider.RemoveSignalMove(HandleMove);
			mCollider.RemoveSignalRelease(HandleRelease);
		}
	}

	public bool Hidden
	{
		get
		{
			return mHidden;
		}
		set
		{
			SetHidden(value);
		}
	}

	/// <summary>
	/// Hides the node and disables the collider together, so a hidden card takes no touches.
	/// </summary>
	public void SetHidden(bool v)
	{
		mHidden = v;
		base.Visible = !v;
		if (mCollider != null)
		{
			mCollider.Enabled = !v;
		}
	}

    public bool Moveable
    {
        get
        {
            return mMoveable;
        }
        set
        {
            mMoveable = value;
        }
    }

	/// <summary>
	/// Builds a free-standing Self, Full-detail card with no hand. When clampPosition is set, it
	/// places the card beside the screen point, on the right near the left edge and on the left
	/// otherwise, then clamps it vertically to 80 percent of the half height and horizontally to
	/// the right edge. Optionally it pops the card in with a tween.
	/// </summary>
	public static FVisCard PopupAtPosition(FNode parentNode, TangoSim.FSimProtoCard simProtoCard, FVisUnit visUnit, Vector2 screenPosition, float bufferX, bool sepiaUnder, float finalScale = 1.5f, bool addState = true, bool clampPosition = true, bool animate = true)
	{
		float sliceMargin = 64f;
		Vector2 position = screenPosition;

		if (visUnit != null)
		{
			// On mobile, unit popups ignore the requested scale and use 1.5 or 2 from GetScale.
			finalScale = GetScale(finalScale);
		}

		if (clampPosition)
		{
			// Example with finalScale 1.5 and no unit: width is (300 + 64) x 1.5 = 546. A point
			// left of -HalfWidth + 546 + bufferX moves right by (150 + 64) x 1.5 = 321, and any
			// other point moves left by 321.
			float width = (cSizeFullDetails.x + sliceMargin) * finalScale;

			if (visUnit != null)
			{
				width += cUnitStateSize.x * finalScale;
			}

			if (position.x < -Futile.Screen.HalfWidth + width + bufferX)
			{
				position.x += (cSizeFullDetails.x / 2f + sliceMargin) * finalScale;
			}
			else if (visUnit != null)
			{
				position.x -= (cSizeFullDetails.x / 2f + cUnitStateSize.x + sliceMargin) * finalScale;
			}
			else
			{
				position.x -= (cSizeFullDetails.x / 2f + sliceMargin) * finalScale;
			}

			// Raises the card by half its scaled height plus the margin, so its bottom sits just
			// above the point; the clamps below keep it within 80 percent of the half height.
			position.y += cSizeFullDetails.y / 2f * finalScale + sliceMargin;

			float yTop = Futile.Screen.HalfHeight * 0.8f;
			float yBottom = -yTop;

			if (position.y + cSizeFullDetails.y / 2f * finalScale > yTop)
			{
			position.y = yTop - cSizeFullDetails.y / 2f * finalScale;
			}
			else if (position.y - cSizeFullDetails.y / 2f * finalScale < yBottom)
			{
				position.y = yBottom + cSizeFullDetails.y / 2f * finalScale;
			}

			float xRight = Futile.Screen.Width * 0.5f;
			// Right clamp uses 150 + 280 - 24 = 406 units past the centre, scaled, so the unit
			// panel stays on screen.
			float myXleft = cSizeFullDetails.x / 2f + cUnitStateSize.x + cUnitStateOffset.x;
			float myXLeftWithScale = position.x + myXleft * finalScale;

			if (myXLeftWithScale > xRight)
			{
				position.x -= (myXLeftWithScale - xRight);
			}
		}

		FVisCard visCard = new FVisCard(simProtoCard.Name, null, Modes.Self, DetailModes.Full, false);
		visCard.SetParent(parentNode);
		visCard.SetUnit(simProtoCard, visUnit, addState);
		// The card is a child of parentNode, but its position is docked against parentNode.Parent.
		visCard.DockInside(parentNode.Parent, InnerDock.Center, cSizeFullDetails, position);
		visCard.SepiaUnder = sepiaUnder;
		if (animate)
		{
			visCard.Scale = 0f;
			visCard.Alpha = 0f;
			// Scale overshoots to 1.1 times the final scale in 0.12 s while alpha rises to 1 in
			// 0.1 s, then it settles to the final scale in 0.06 s.
			FEntityActionSequence sequence = new FEntityActionSequence(
				new FEntityActionSpawn(
					new FEntityActionTweenPropertyToFloat(0.12f, "Scale", finalScale * 1.1f, GoEaseType.BackOut),
					new FEntityActionTweenPropertyToFloat(0.1f, "Alpha", 1f, GoEaseType.QuadOut)),
				new FEntityActionTweenPropertyToFloat(0.06f, "Scale", finalScale, GoEaseType.BackOut));
			visCard.AddAction(sequence);
		}

		return visCard;
	}

	/// <summary>
	/// Unlike the instance method, this returns the localized name with no fallback to the internal
	/// Name, and empty for a null card.
	/// </summary>
	public static string GetVisibleName(FSimProtoCard protoCard)
	{
		if (protoCard == null)
		{
			return string.Empty;
		}

		return FLocUtil.VisibleName(protoCard);
	}
}
