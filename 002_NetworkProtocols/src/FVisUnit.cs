/*
 * Mirrors one simulation unit on screen. It copies stats from an FSimUnit, builds a game object
 * from a GO tree, takes status effect objects from the prefab pool and floats a stats node over
 * the unit on the render stage. Visual behaviour runs through two action lists: mActionList holds
 * what plays now, and mFutureActionList holds queued work that starts only once the current list
 * empties, with an idle action as the fallback. Each frame Update advances the actions, moves
 * every status effect object to one shared position, syncs the buff effects, ticks the stats
 * timer, refreshes the stats node and eases the facing rotation. The status setters switch their
 * effect objects on or off and mark the stats node for a contents refresh; the one for giving an
 * aura only plays a sound. ReleaseGO tears down the stat icons, stats node, game object and pooled
 * effects, and CreateGO(tilePosition) rebuilds them and restores veil and shield state.
 */
using System;
using System.Collections.Generic;
using TangoSim;
using UnityEngine;
using TangoMetaShared;

/// <summary>
/// Visual side of a simulation unit. SimID keys every lookup back into the simulation world, so
/// live data such as effect instances or aura providers is read through SimUnit, while the copied
/// stats live in fields that the command layer updates through the setters below.
/// </summary>
public class FVisUnit : FVisObject, FGOTreeItemInterface, IAnimTagResponder
{
    /// <summary>
    /// Colour of damage flyoff numbers; Flyoff also uses it for the Critical and Smash texts.
    /// </summary>
    public static Color cDamageTextColor = new Color(1f, 0.3f, 0.3f);
    /// <summary>
    /// Colour of heal flyoff numbers drawn by FlyoffHeal.
    /// </summary>
    public static Color cHealTextColor = new Color(0.6f, 1f, 0.6f);

    /// <summary>
    /// Size the stats node is docked with on the render stage, both when it is created and on every
    /// reposition.
    /// </summary>
    public static Vector2 cStatsNodeSize = new Vector2(48f, 48f);
    /// <summary>
    /// Offset used when the stats node is first docked; later repositions dock at the projected
    /// screen position instead.
    /// </summary>
    public static Vector2 cStatsNodeOffset = new Vector2(0f, 0f);
    /// <summary>
    /// Icon size shared by the health, armor and damage child nodes, their labels and their buff
    /// and debuff glow objects.
    /// </summary>
    public static Vector2 cStatsNodeIconSize = new Vector2(36f, 36f);
    /// <summary>
    /// Size of the drag preview node, which docks below the stats node and is rescaled together
    /// with it.
    /// </summary>
    public static Vector2 cDragNodeSize = new Vector2(64f, 64f);
    public static Vector2 cDragNodeOffset = new Vector2(0f, 0f);
    public static Vector2 cDragNodeTextSize = new Vector2(64f, 64f);

    /// <summary>
    /// Reference width in screen pixels for one tile. SetStatsNodePosition divides the projected
    /// on-screen width of a tile by this value to get the stats node scale, so the node grows and
    /// shrinks with camera zoom.
    /// </summary>
    public static float cStatsNodeDefaultWidth = 168f;

    /// <summary>
    /// Seconds the stats node stays visible after a content change while the player has not chosen
    /// to always show unit stats.
    /// </summary>
    public static float cStatsTimeout = 2.0f;
    /// <summary>
    /// On small mobile screens this multiplies both the head offset used to place the stats node
    /// and the stats node scale.
    /// </summary>
    public static float cStatSmallDeviceScale = 1.2f;
    /// <summary>
    /// Local scale given to the buff glow objects on the stat icons each time the stats node is
    /// repositioned.
    /// </summary>
    public static float cStatsNodeFXBuffScale = 1.7f;
    /// <summary>
    /// Local scale given to the debuff glow objects on the stat icons, applied alongside the buff
    /// scale.
    /// </summary>
    public static float cStatsNodeFXDebuffScale = 1.0f;

    /// <summary>
    /// Cached tint so the AdditiveTintColor setter pushes to the materials only when the value
    /// really changes.
    /// </summary>
    protected Color mAdditiveTintColor;

    /// <summary>
    /// Resolved in the SimID setter so SyncBuffFX can read the unit's effect instance version every
    /// frame without a world lookup. It holds whatever SimUnit returned at that moment, which is
    /// null when the world or unit was not available yet.
    /// </summary>
    private FSimUnit mSimUnitFast;
    /// <summary>
    /// Template the unit was built from; most buff checks compare the current stats against its
    /// base values.
    /// </summary>
    protected FSimProtoUnit mProtoUnit;
    /// <summary>
    /// Counter handed out by GetNextActionID. Animation tags arrive with an action ID, and
    /// GetAction matches it against the running actions.
    /// </summary>
    protected int mNextActionID;

    // fx
    protected GameObject mActionPointsFX;
    /// <summary>
    /// Each of these effect objects comes from the prefab pool, is parented under the vis world
    /// rather than the unit, and must be returned through its Release method.
    /// </summary>
    protected GameObject mRootedFX;
    protected GameObject mChargeFX;
    /// <summary>
    /// Straight aura indicator; it is paired with the diagonal one below, and UpdateHasAuraRotation
    /// keeps exactly one of the two active.
    /// </summary>
    protected GameObject mHasAuraFX;
    protected GameObject mHasAuraDiagonalFX;
    protected GameObject mGivesAuraFX;
    protected GameObject mStunnedFX;
    /// <summary>
    /// Second stun object placed at VisualHead instead of at the unit's feet.
    /// </summary>
    protected GameObject mStunnedHeadFX;
    protected GameObject mPoisonFX;
    protected GameObject mShieldFX;
    protected GameObject mVeiledFX;

    protected GameObject mSpeedBuffFX;

    protected GameObject mBuffedFX;

    protected GameObject mDeBuffedFX;

    /// <summary>
    /// Damage countdown before the next debris burst in SpawnImpactEffect; it is reduced by each
    /// hit's delta and reset to a random value.
    /// </summary>
    protected int mDamageCount;

    // stat node
    protected FNode mStatsNode;
    /// <summary>
    /// Child nodes of mStatsNode. CreateStatsNode builds them, SyncStatsNode updates them, and
    /// ReleaseGO drops the references when the stats node is disposed.
    /// </summary>
    protected FNode mHealthNode;
    /// <summary>
    /// Glow objects on the stat icons. They are created and destroyed on demand by the
    /// Create/Destroy pairs, and each change sets mStatsFXChanged.
    /// </summary>
    public FGameObjectNode mHealthBuffFX;
    public FGameObjectNode mHealthDebuffFX;
    protected FSprite mHealthBackground;
    protected FLabel mHealthText;
    protected FNode mDamageNode;
    public FGameObjectNode mDamageBuffFX;
    public FGameObjectNode mDamageDebuffFX;
    protected FSprite mDamageBackground;
    protected FLabel mDamageText;
    protected FNode mArmorNode;
    public FGameObjectNode mArmorBuffFX;
    public FGameObjectNode mArmorDebuffFX;
    protected FSprite mArmorBackground;
    protected FLabel mArmorText;
    /// <summary>
    /// Drag preview node showing a pending hitpoint or armor change under the stats node. It is
    /// parented to mStatsNode but disposed separately in ReleaseGO.
    /// </summary>
    protected FNode mDragNode;
    protected FLabel mDragText;
    protected FSprite mDragSprite;
    protected FSprite mDragBackground;

    /// <summary>
    /// Sprite shown in the drag preview when a pending change would take the unit to zero
    /// hitpoints.
    /// </summary>
    public string cDefaultDragSprite = "IconSkull.64.png";

    /// <summary>
    /// Component added to the game object that stores the unit id; it also keeps a back reference
    /// to this unit for debugging.
    /// </summary>
    protected FVisUnitInfo mFVisUnitInfo;

    /// <summary>
    /// Backing stats. The property setters flag mUpdateStatsNodeContents, so SyncStatsNode redraws
    /// the labels on the next frame.
    /// </summary>
    protected int mMaximumHitpoints;
    protected int mHitpoints;
    protected int mActionPoints;
    /// <summary>
    /// While true, ActionPoints reads as zero, but the stored value is kept for when it is cleared.
    /// </summary>
    protected bool mHideActionPoints;
    protected int mMaximumArmor;
    protected int mArmor;

    /// <summary>
    /// Turn and stack counters for status effects. The matching Is/Has properties test for a count
    /// above zero, and the setters switch the effect objects.
    /// </summary>
    protected int mStunTurns;
    protected int mRootTurns;
    protected int mChargeTurns;
    protected int mHasAuraCount;
    protected int mGivesAuraCount;
    protected int mPoison;
    protected int mShield;

    protected bool mVeiled;

    /// <summary>
    /// Actions playing now. The first entry decides idleness, and animation tags are routed only to
    /// actions in this list.
    /// </summary>
    protected List<FVisUnitAction> mActionList = new List<FVisUnitAction>();
    /// <summary>
    /// Queued actions. Update moves the first one into mActionList only after every current action
    /// has finished.
    /// </summary>
    protected List<FVisUnitAction> mFutureActionList = new List<FVisUnitAction>();
    /// <summary>
    /// Scratch list collecting finished actions during Update, because mActionList cannot be
    /// changed while foreach walks it.
    /// </summary>
    protected List<FVisUnitAction> mActionsToRemove = new List<FVisUnitAction>();

    /// <summary>
    /// Visual buff instances keyed by effect instance ID. SyncBuffFX turns on only the newest
    /// instance of each effect tag.
    /// </summary>
    protected List<FVisUnitBuffInstance> mBuffInstances = new List<FVisUnitBuffInstance>();
    /// <summary>
    /// Scratch set of effect tags already turned on during one SyncBuffFX pass.
    /// </summary>
    protected List<string> mActiveBuffInstanceTags = new List<string>();

    // Rotation
    private Quaternion mStartingRotation;
    /// <summary>
    /// Rotation tween state filled by FaceDirection and advanced by UpdateFacing.
    /// </summary>
    private Quaternion mGoalRotation;
    private float mRotateCurrentTime;
    /// <summary>
    /// Tween length in seconds; FaceDirection overwrites it with the time passed in.
    /// </summary>
    private float mRotateTime = 0.3f;
    private bool mAnimatingRotation;

    // Debug Me
    private bool mDebugMe;

    /// <summary>
    /// Each distinct drag preview text seen so far; the first sighting of a text bumps a global
    /// font counter.
    /// </summary>
    private Dictionary<string, bool> mDragTextHistory = new Dictionary<string, bool>();

    /// <summary>
    /// Dirty flag for the health and armor labels. Setters raise it and SyncStatsNode clears it
    /// after redrawing.
    /// </summary>
    protected bool mUpdateStatsNodeContents;
    /// <summary>
    /// Damage buff status shown last time, so the damage label and its glow are redrawn only when
    /// it changes.
    /// </summary>
    protected FSimBuffStatus mLastFSimBuffStatus;
    
    // HACK: Optimization
    protected Vector3 mLastStatsNodePosition = Vector3.zero;
    /// <summary>
    /// Last values drawn on the labels. The -1 starting values differ from any real stat, so the
    /// first sync always draws.
    /// </summary>
    protected int mLastStatsNodeDamage = -1;
    protected int mLastStatsNodeHitpoints = -1;
    protected int mLastStatsNodeMaxHitpoints = -1;
    protected int mLastStatsNodeArmor = -1;
    protected int mLastStatsNodeMaxArmor = -1;
    /// <summary>
    /// Set by TurnOnStats to keep the stats node visible after its timeout.
    /// </summary>
    protected bool mStatsOn;
    /// <summary>
    /// Seconds left before the stats node may fade out; it counts down in Update and is re-armed by
    /// content changes.
    /// </summary>
    protected float mStatsTimer;
    /// <summary>
    /// True while the fade-out sequence runs, so SyncStatsNode does not restart the fade on every
    /// frame.
    /// </summary>
    private bool mStatsFadeStarted;
    /// <summary>
    /// Set whenever a stat glow object is created or destroyed; SyncStatsNode then forces a
    /// relayout so the new glow picks up the node's scale and pivot.
    /// </summary>
    private bool mStatsFXChanged;
    public int VisCommandDamageArmorDelta;

    /// <summary>
    /// One-shot request to redraw the armor label even when armor is unchanged; SyncStatsNode
    /// clears it after use.
    /// </summary>
    public bool ForceArmorUpdate = false;

    /// <summary>
    /// Projectile name that EquipGear takes from the equipped gear's client info.
    /// </summary>
    private string mOverrideProjectile = string.Empty;

    public List<FVisCommand> mVisCommandsPendingSummon = new List<FVisCommand>();

    /// <summary>
    /// Frame number when the stats node was last meant to be visible; a gap of more than one frame
    /// resets the cached position.
    /// </summary>
    private int mStatsLastFrameShown = -1;

    // Performance Hacks
    private Vector3 mLastShieldFXPos = Vector3.zero;
    private Vector3 mLastVeiledFXPos = Vector3.zero;
    /// <summary>
    /// Cached result of IsTag("Crystal"). It keeps the stats node shown and skips the health buff
    /// colouring for such units.
    /// </summary>
    private bool mPerfHackIsCrystal;
    /// <summary>
    /// Raised each time mBuffInstances changes. SyncBuffFX compares it, and the sim unit's effect
    /// instance version, with the last-seen values to decide whether to rebuild.
    /// </summary>
    private int mBuffInstanceVersion;
    private int mLastBuffInstanceVer;
    private int mLastEffectInstVer;

    /// <summary>
    /// Builds a unit tied to the simulation. Init runs first so every field starts at its reset
    /// value; the unit is bound only when both the world and its sim world exist, otherwise it
    /// keeps an invalid SimID.
    /// </summary>
    public FVisUnit(FVisWorld visWorld, int id)
    {
        Init();

        if (visWorld != null && visWorld.SimWorld != null)
        {
            // Assigned before the lookup because InitToSimUnit and the SimID setter resolve the
            // sim unit through VisWorld.
            VisWorld = visWorld;
            // May return null; InitToSimUnit then leaves the reset defaults untouched.
            FSimUnit simUnit = VisWorld.SimWorld.GetUnitByID(id);
            InitToSimUnit(simUnit);
        }
    }

    /// <summary>
    /// Builds a unit straight from a GO tree name with no simulation binding. mProtoUnit stays
    /// null, so the stats node, tags, buff sync and proto-based checks all fall back to their empty
    /// cases.
    /// </summary>
    public FVisUnit(string goTree, int id)
    {
        Init();

        // Set before CreateGO so ID and SimID report the given id while the tree is built.
        SimID = new FSimID(FSimID.IDTypes.Unit, id);
        CreateGO(goTree, id);
    }

    public FSimProtoUnit ProtoUnit
    {
        get { return mProtoUnit; }
    }

    /// <summary>
    /// Returns -1 when no proto unit is bound, which matches no real proto ID.
    /// </summary>
    public int ProtoUnitID
    {
        get
        {
            if (mProtoUnit != null)
                return mProtoUnit.ID;
            return -1;
        }
    }

    public string ProtoUnitName
    {
        get
        {
            if (mProtoUnit != null)
                return mProtoUnit.Name;
            return string.Empty;
        }
    }

    /// <summary>
    /// Sound set lookup name. When the proto name starts with the FTUE prefix, every occurrence of
    /// that text is removed, so "FTUEArcher" gives "Archer" and shares that unit's sound sets.
    /// </summary>
    public string SoundSetProtoUnitName
    {
        get
        {
            string unitName = ProtoUnitName;
            if (unitName.StartsWith("FTUE"))
            {
                return unitName.Replace("FTUE", string.Empty);
            }
            return unitName;
        }
    }

    /// <summary>
    /// Localized display name. It tries the ProtoUnit.VisibleName key first and falls back to the
    /// ProtoCard.VisibleName.Summon key. The fallback result is returned even if it is also empty.
    /// </summary>
    public string VisibleName
    {
        get
        {
            if (mProtoUnit == null)
                return string.Empty;

            string visibleName = FLoc.GetString("ProtoUnit.VisibleName." + mProtoUnit.Name, true);
            if (string.IsNullOrEmpty(visibleName))
            {
                // quick hack
                visibleName = FLoc.GetString("ProtoCard.VisibleName.Summon" + mProtoUnit.Name, true);
            }
            return visibleName;
        }
    }

    /// <summary>
    /// Looked up by ID on every access, unlike mSimUnitFast, so it reflects units removed from or
    /// added to the sim world since binding.
    /// </summary>
    public FSimUnit SimUnit
    {
        get
        {
            if (VisWorld == null || VisWorld.SimWorld == null)
                return null;
            return VisWorld.SimWorld.GetUnitByID(ID);
        }
    }

    public FSimPlayer SimPlayer
    {
        get
        {
            FSimUnit simUnit = SimUnit;
            if (simUnit == null)
                return null;
            return simUnit.Player;
        }
    }

    public FVisPlayer VisPlayer
    {
        // Reads VisWorld without a null check, so callers that may run before binding test
        // VisWorld first (see VanitySuffix).
        get { return VisWorld.GetVisPlayer(PlayerID); }
    }

    public FSimProtoUnitClientInfo ClientInfo
    {
        get
        {
            if (mProtoUnit == null)
                return null;
            // Null when no proto unit is bound. Many methods dereference ClientInfo after checking
            // mProtoUnit.
            return FClientInfoHelpers.GetClientInfo(mProtoUnit);
        }
    }

    public Color AdditiveTintColor
    {
        get { return mAdditiveTintColor; }
        set
        {
            // Only a changed value reaches the materials, and only when a game object exists; a
            // tint set before CreateGO is not pushed to the new object by this setter.
            if (mAdditiveTintColor != value)
            {
                mAdditiveTintColor = value;
                if (GO != null)
                    GO.SetMaterialTintColorRecursive(mAdditiveTintColor);
            }
        }
    }

    public FSimID SimID
    {
        get { return mFSimID; }
        // Setting the ID also refreshes mSimUnitFast, so the fast reference always matches the
        // current ID.
        protected set
        {
            mFSimID = value;
            mSimUnitFast = SimUnit;
        }
    }

    /// <summary>
    /// Field initializer runs before any constructor body, so SimID reads Invalid until Init or
    /// InitToSimUnit assigns it.
    /// </summary>
    private FSimID mFSimID = FSimID.Invalid;

    public int ID { get { return SimID.ID; } }
    public int PlayerID { get; protected set; }
    /// <summary>
    /// Log label such as "12:Archer", built from the ID and proto name.
    /// </summary>
    public string LogName { get { return ID.ToString() + ":" + ProtoUnitName; } }
    public bool Selected { get; protected set; }

    public bool HideUIElements { get; set; }

    // Hitpoints
    public int MaximumHitpoints
    {
        get { return mMaximumHitpoints; }
        set
        {
            // Routed through SetMaximumHitpoints so running actions are told about the old and new
            // maximum.
            SetMaximumHitpoints(value);
        }
    }

    public int Hitpoints
    {
        get { return mHitpoints; }
        // No clamping happens here: TakeDamage floors at zero itself, and heals can push Hitpoints
        // above MaximumHitpoints.
        set
        {
            mHitpoints = value;
            mUpdateStatsNodeContents = true;
        }
    }

    public float HitpointPercentage
    {
        get
        {
            // Guards the division; a unit with a zero maximum reports 0. For example, 3 of 4
            // hitpoints gives 0.75, and over-healed units give values above 1.
            if (MaximumHitpoints == 0)
                return 0f;
            return (float)Hitpoints / (float)MaximumHitpoints;
        }
    }

    public bool IsFullHealth
    {
        // Also true when both values are zero, as right after Init.
        get { return Hitpoints >= MaximumHitpoints; }
    }

    public bool IsKO { get; set; }
    public int BaseDamage { get; set; }
    public int BaseDefend { get; set; }
    public int BaseHeal { get; set; }
    public int MoveRange { get; set; }
    public int MinimumRange { get; set; }
    public int MaximumRange { get; set; }
    public int MaximumActionPoints { get; set; }

    public int ActionPoints
    {
        get
        {
            // Hidden points read as zero for every caller, including SyncOutline and
            // GetCanDoAnything, while mActionPoints keeps the real count.
            if (mHideActionPoints)
                return 0;
            return mActionPoints;
        }
        set { SetActionPoints(value); }
    }

    public bool HideActionPoints
    {
        get { return mHideActionPoints; }
        set { SetHideActionPoints(value); }
    }

    // Armor
    public int MaximumArmor
    {
        get { return mMaximumArmor; }
        set
        {
            // Writes the field directly and flags a redraw; SyncStatsNode compares it with the
            // proto armor to pick the armor buff glow.
            mMaximumArmor = value;
            mUpdateStatsNodeContents = true;
        }
    }

    public int Armor
    {
        get { return mArmor; }
        set
        {
            mArmor = value;
            mUpdateStatsNodeContents = true;
        }
    }

    public int Dodge { get; set; }
    public int Knockback { get; set; }
    public int Smash { get; set; }
    public int Pierce { get; set; }

    // Stun Turns
    public int StunTurns
    {
        get { return mStunTurns; }
        set { SetStunTurns(value); }
    }

    public bool IsStunned
    {
        // Each status flag below is simply its counter being above zero; a negative count reads as
        // off.
        get { return mStunTurns > 0; }
    }

    // Duration-Based Status
    public int RootTurns
    {
        get { return mRootTurns; }
        set { SetRootTurns(value); }
    }

    public bool IsRooted
    {
        get { return mRootTurns > 0; }
    }

    public int ChargeTurns
    {
        get { return mChargeTurns; }
        set { SetChargeTurns(value); }
    }

    public bool IsCharge
    {
        get { return mChargeTurns > 0; }
    }

    // Provides Aura

    public int HasAuraCount
    {
        get { return mHasAuraCount; }
        set { SetHasAuraCount(value); }
    }

    public bool HasAura
    {
        get { return mHasAuraCount > 0; }
    }

    // Stacking Status
    public int GivesAuraCount
    {
        get { return mGivesAuraCount; }
        set { SetGivesAuraCount(value); }
    }

    public bool GivesAura
    {
        get { return mGivesAuraCount > 0; }
    }

    public int Poison
    {
        get { return mPoison; }
        set { SetPoison(value); }
    }

    public bool IsPoisoned
    {
        get { return mPoison > 0; }
    }

    public int Shield
    {
        get { return mShield; }
        set { SetShield(value); }
    }

    public bool IsShielded
    {
        get { return mShield > 0; }
    }

    public int Chain { get; set; }
    public bool CanRevenge { get; set; }

    public bool IsVeiled
    {
        get { return mVeiled; }
        set { SetVeiled(value); }
    }

    public bool DebugMe
    {
        get { return mDebugMe; }
        set { mDebugMe = value; }
    }

    public string OverrideProjectile
    {
        get { return mOverrideProjectile; }
        set { mOverrideProjectile = value; }
    }

    /// <summary>
    /// Resets the unit to an unbound state. It is also used when rebinding, so it releases the
    /// previous visuals through ReleaseGO. Status counters are written to their fields directly
    /// instead of through their setters, which would show flyoff text, toggle effects and play
    /// sounds.
    /// </summary>
    public override void Init()
    {
        base.Init();

        mProtoUnit = null;
        // Goes through the SimID setter, which also clears mSimUnitFast by resolving the invalid
        // ID.
        SimID = FSimID.Invalid;
        PlayerID = -1;

        mAdditiveTintColor = new Color(0f, 0f, 0f, 0f);

        mNextActionID = 0;
        mActionList.Clear();
        mFutureActionList.Clear();
        mActionsToRemove.Clear();

        // Runs after the action lists are cleared, so no action still refers to the game object
        // that is destroyed here.
        ReleaseGO();

        Selected = false;
        HideUIElements = false;

        // Goes through SetMaximumHitpoints, which returns early when the value already equals the
        // field.
        MaximumHitpoints = 0;
        Hitpoints = 0;
        IsKO = false;
        BaseDamage = 0;
        BaseDefend = 0;
        BaseHeal = 0;
        MoveRange = 0;
        MinimumRange = 0;
        MaximumRange = 0;
        MaximumActionPoints = 0;
        mActionPoints = 0;
        MaximumArmor = 0;
        Armor = 0;
        Dodge = 0;
        Knockback = 0;
        Smash = 0;
        Pierce = 0;
        mStunTurns = 0;
        mRootTurns = 0;
        mChargeTurns = 0;
        mHasAuraCount = 0;
        mGivesAuraCount = 0;
        mPoison = 0;
        mShield = 0;
        Chain = 0;
        // Defaults to true because SyncBuffFX treats a false value as a debuff.
        CanRevenge = true;
        mVeiled = false;
    }

    /// <summary>
    /// Copies the bound sim unit's current state into the visual fields. Nothing changes unless the
    /// sim unit, its proto and its player all exist. Stats wrapped in Value objects are read
    /// through .Value, while hitpoints, action points and armor are plain numbers. Status turn
    /// counters are not copied here.
    /// </summary>
    public void InitToSimUnit(FSimUnit simUnit)
    {
        if (simUnit == null || simUnit.ProtoUnit == null || simUnit.Player == null)
            return;

        SimID = simUnit.SimID;
        PlayerID = simUnit.PlayerID;

        mProtoUnit = simUnit.ProtoUnit;

        // Evaluated after mProtoUnit is set, because IsTag returns false without a proto.
        mPerfHackIsCrystal = this.IsTag("Crystal");

        // Stats
        MaximumHitpoints = simUnit.MaximumHitpoints.Value;

        Hitpoints = simUnit.Hitpoints;
        IsKO = simUnit.IsKO;
        BaseDamage = simUnit.BaseDamage.Value;
        BaseDefend = simUnit.BaseDefend.Value;
        BaseHeal = simUnit.BaseHeal.Value;
        MoveRange = simUnit.MoveRange.Value;
        MinimumRange = simUnit.MinimumRange.Value;
        MaximumRange = simUnit.MaximumRange.Value;
        MaximumActionPoints = simUnit.MaximumActionPoints.Value;
        // Goes through SetActionPoints, which only stores the value.
        ActionPoints = simUnit.ActionPoints;
        MaximumArmor = simUnit.MaximumArmor.Value;
        Armor = simUnit.Armor;
        Dodge = simUnit.Dodge.Value;
        Knockback = simUnit.Knockback.Value;
        Smash = simUnit.Smash.Value;
        Pierce = simUnit.Pierce.Value;
        Chain = simUnit.Chain.Value;
        CanRevenge = simUnit.CanRevenge;

        // Written to the field without SetVeiled because the game object may not exist yet;
        // CreateGO(tilePosition) applies the veil effect later when this is true.
        mVeiled = simUnit.Veil;
    }

    public override string ToString()
    {
        return "VisUnit " + ProtoUnitName + " ID:" + ID;
    }

    /// <summary>
    /// Writes the current animation and both action lists to the given logger, nesting each
    /// action's own dump one indent deeper.
    /// </summary>
    public void Dump(string indention, string indent, Action<string> log)
    {
        log(indention + "Anim='" + GetCurrentAnimName() + "'.");
        log(indention + mActionList.Count + " Actions:");
        for (int i = 0; i < mActionList.Count; ++i)
            mActionList[i].Dump(indention + indent, indent, log);

        log(indention + mFutureActionList.Count + " Future Actions:");
        for (int i = 0; i < mFutureActionList.Count; ++i)
            mFutureActionList[i].Dump(indention + indent, indent, log);
    }

    /// <summary>
    /// Tag queries return false when no proto unit is bound.
    /// </summary>
    public bool IsTag(string tag)
    {
        if (mProtoUnit == null) return false;
        return mProtoUnit.IsTag(tag);
    }

    public bool HasAllTags(IEnumerable<string> tags)
    {
        if (mProtoUnit == null)
            return false;
        return mProtoUnit.HasAllTags(tags);
    }

    public bool HasAnyTag(IEnumerable<string> tags)
    {
        if (mProtoUnit == null)
            return false;
        return mProtoUnit.HasAnyTag(tags);
    }

    /// <summary>
    /// Per-frame driver. Actions run first so any removals, promotions or idle fallback happen
    /// before the effect objects and stats node are placed. Effects, buff sync, stats timer, stats
    /// node and facing then follow in a fixed order.
    /// </summary>
    public void Update(float deltaTime)
    {
        // An action whose Update returns false is flagged for removal and collected, then dropped
        // after the loop.
        foreach (FVisUnitAction action in mActionList)
        {
            bool finished = action.Update(deltaTime);
            if (finished == false)
            {
                action.QueueForRemoval();
                mActionsToRemove.Add(action);
            }
        }

        foreach (FVisUnitAction action in mActionsToRemove)
        {
            mActionList.Remove(action);
        }
        mActionsToRemove.Clear();

        // Only when nothing is running: the oldest queued action is promoted, one per frame, and
        // it first updates on the next frame. With nothing queued the unit falls back to a fresh
        // idle action.
        if (mActionList.Count <= 0)
        {
            if (mFutureActionList.Count > 0)
            {
                FVisUnitAction nextAction = mFutureActionList[0];
                mActionList.Add(nextAction);
                mFutureActionList.Remove(nextAction);
            }
            else
            {
                DoIdle();
            }
        }

        // Computed once so every effect object and the stats node share the same anchor this
        // frame.
        Vector3 adjustedVisualPosition = GetAdjustedVisualPosition();

        UpdateActionPointsFXPosition(adjustedVisualPosition);
        UpdateRootedFXPosition(adjustedVisualPosition);
        UpdateChargeFXPosition(adjustedVisualPosition);
        UpdateHasAuraFXPosition(adjustedVisualPosition);
        UpdateGivesAuraFXPosition(adjustedVisualPosition);
        UpdateStunnedFXPosition(adjustedVisualPosition);
        UpdatePoisonFXPosition(adjustedVisualPosition);
        UpdateShieldFXPosition(adjustedVisualPosition);
        UpdateVeiledFXPosition(adjustedVisualPosition);

        // Runs only while idle; it points the aura indicator at the first aura provider.
        UpdateHasAuraRotation();

        SyncBuffFX();

        // stats timer
        if (mStatsTimer > 0.0f)
        {
            // Clamped at zero; SyncStatsNode treats a value below epsilon as expired.
            mStatsTimer -= deltaTime;
            if (mStatsTimer < 0.0f)
                mStatsTimer = 0.0f;
        }

        // Not forced, so the node's labels redraw only when their cached values differ.
        SyncStatsNode(adjustedVisualPosition, false);

        // Facing goes last so it sees any rotation requested by actions earlier in this frame.
        UpdateFacing(deltaTime);
    }

    /// <summary>
    /// Builds the game object from the named GO tree, with this unit as the tree's item. If the
    /// build fails, GO and AnimDef are left unchanged. The unit id is stored on an FVisUnitInfo
    /// component of the object, and the object is parented under the vis world.
    /// </summary>
    protected void CreateGO(string goTreeName, int id)
    {
        FGOTreeInstance treeInstance = FGOTreeManager.Build(goTreeName, this, FRandom.Generic, Vector3.zero, 0, 0f);
        if (treeInstance == null)
            return;

        GO = treeInstance.Base;
        AnimDef = treeInstance.AnimDef;

        FVisUnitInfo visUnitInfo = FUtil.GetOrCreateComponent<FVisUnitInfo>(GO);
        visUnitInfo.ID = id;
        mFVisUnitInfo = visUnitInfo;
        mFVisUnitInfo.SetVisUnitForDebug(this);

        GO.transform.parent = FApp.VisWorld.transform;
    }

    /// <summary>
    /// Creates the unit's visuals at a tile. The order matters: the object is built and placed,
    /// then the stats node is created (its first sync needs the position), then gives-aura, veil
    /// and shield effects are restored because they may have been set while no game object existed.
    /// Without a proto unit nothing happens.
    /// </summary>
    public void CreateGO(FPoint2 tilePosition)
    {
        if (mProtoUnit == null)
            return;

        CreateGO(ClientInfo.GOTreeName, ID);
        SetTilePosition(tilePosition);

        CreateStatsNode();

        // A positive aura distance together with an aura spell marks a unit that gives an aura, so
        // it gets the give-aura indicator from the start.
        if (mProtoUnit.AuraDistance > 0 && mProtoUnit.AuraSpell != null)
        {
            TurnOnGivesAuraFX(GetAdjustedVisualPosition());
        }

        if (mVeiled)
        {
            SetVeiled(true);
        }

        FSimUnit simUnit = SimUnit;
        // The shield is pulled from the sim unit only when it differs. SetShield then shows the
        // shield flyoff because the value changed.
        if (simUnit != null && simUnit.Shield != mShield)
        {
            SetShield(simUnit.Shield);
        }

        // stat node
        if (mStatsNode != null && mStatsNode.HasParent)
            mStatsNode.Parent.MarkDirtyRecursive();

        // The drag preview starts hidden; TurnOnDragNode shows it when a change is previewed.
        TurnOffDragNode();
    }

    // Custom Health FX
    protected void CreateHealthBuffFX()
    {
        // Adds the buff glow behind the health icon, moved to the bottom of the draw order and
        // centred. Unlike the other five Create methods, it re-parents and re-docks on every call.
        // Each Create and Destroy sets mStatsFXChanged so SyncStatsNode relayouts.
        if (mHealthNode != null)
        {
            if (mHealthBuffFX == null)
                mHealthBuffFX = new FGameObjectNode("Prefabs/UI/FXStatIconBuff01");
            mHealthBuffFX.SetParent(mHealthNode);
            mHealthBuffFX.MoveToBottom();
            mHealthBuffFX.DockInside(mHealthNode, InnerDock.Center, cStatsNodeIconSize, 0f, 0f);
            mHealthBuffFX.HackDepthOffset = -30;

            mStatsFXChanged = true;
        }
    }

    protected void DestroyHealthBuffFX()
    {
        if (mHealthBuffFX != null)
        {
            mHealthBuffFX.Unparent();
            mHealthBuffFX.Dispose();
            mHealthBuffFX = null;

            mStatsFXChanged = true;
        }
    }

    protected void CreateHealthDebuffFX()
    {
        if (mHealthNode != null)
        {
            if (mHealthDebuffFX == null)
                mHealthDebuffFX = new FGameObjectNode("Prefabs/UI/FXStatIconDebuff01");
            if (mHealthDebuffFX.Parent != mHealthNode)
            {
                mHealthDebuffFX.SetParent(mHealthNode);
                mHealthDebuffFX.MoveToBottom();
                mHealthDebuffFX.DockInside(mHealthNode, InnerDock.Center, cStatsNodeIconSize, 0f, 0f);
            }

            mStatsFXChanged = true;
        }
    }

    protected void DestroyHealthDebuffFX()
    {
        if (mHealthDebuffFX != null)
        {
            mHealthDebuffFX.Unparent();
            mHealthDebuffFX.Dispose();
            mHealthDebuffFX = null;

            mStatsFXChanged = true;
        }
    }

    // Custom Damage FX
    protected void CreateDamageBuffFX()
    {
        if (mDamageNode != null)
        {
            if (mDamageBuffFX == null)
                mDamageBuffFX = new FGameObjectNode("Prefabs/UI/FXStatIconBuff01");
            if (mDamageBuffFX.Parent != mDamageNode)
            {
                mDamageBuffFX.SetParent(mDamageNode);
                mDamageBuffFX.MoveToBottom();
                mDamageBuffFX.DockInside(mDamageNode, InnerDock.Center, cStatsNodeIconSize, 0f, 0f);
                mDamageBuffFX.HackDepthOffset = -30;
            }

            mStatsFXChanged = true;
        }
    }

    protected void DestroyDamageBuffFX()
    {
        if (mDamageBuffFX != null)
        {
            mDamageBuffFX.Unparent();
            mDamageBuffFX.Dispose();
            mDamageBuffFX = null;

            mStatsFXChanged = true;
        }
    }

    protected void CreateDamageDebuffFX()
    {
        if (mDamageNode != null)
        {
            if (mDamageDebuffFX == null)
                mDamageDebuffFX = new FGameObjectNode("Prefabs/UI/FXStatIconDebuff01");
            if (mDamageDebuffFX.Parent != mDamageNode)
            {
                mDamageDebuffFX.SetParent(mDamageNode);
                mDamageDebuffFX.MoveToBottom();
                mDamageDebuffFX.DockInside(mDamageNode, InnerDock.Center, cStatsNodeIconSize, 0f, 0f);
            }

            mStatsFXChanged = true;
        }
    }

    protected void DestroyDamageDebuffFX()
    {
        if (mDamageDebuffFX != null)
        {
            mDamageDebuffFX.Unparent();
            mDamageDebuffFX.Dispose();
            mDamageDebuffFX = null;

            mStatsFXChanged = true;
        }
    }

    // Custom Armor FX
    protected void CreateArmorBuffFX()
    {
        if (mArmorNode != null)
        {
            if (mArmorBuffFX == null)
                mArmorBuffFX = new FGameObjectNode("Prefabs/UI/FXStatIconBuff01");
            if (mArmorBuffFX.Parent != mArmorNode)
            {
                mArmorBuffFX.SetParent(mArmorNode);
                mArmorBuffFX.MoveToBottom();
                mArmorBuffFX.DockInside(mArmorNode, InnerDock.Center, cStatsNodeIconSize, 0f, 0f);
            }

            mStatsFXChanged = true;
        }
    }

    protected void DestroyArmorBuffFX()
    {
        if (mArmorBuffFX != null)
        {
            mArmorBuffFX.Unparent();
            mArmorBuffFX.Dispose();
            mArmorBuffFX = null;

            mStatsFXChanged = true;
        }
    }

    protected void CreateArmorDebuffFX()
    {
        if (mArmorNode != null)
        {
            if (mArmorDebuffFX == null)
                mArmorDebuffFX = new FGameObjectNode("Prefabs/UI/FXStatIconDebuff01");
            if (mArmorDebuffFX.Parent != mArmorNode)
            {
                mArmorDebuffFX.SetParent(mArmorNode);
                mArmorDebuffFX.MoveToBottom();
                mArmorDebuffFX.DockInside(mArmorNode, InnerDock.Center, cStatsNodeIconSize, 0f, 0f);
            }

            mStatsFXChanged = true;
        }
    }

    protected void DestroyArmorDebuffFX()
    {
        if (mArmorDebuffFX != null)
        {
            mArmorDebuffFX.Unparent();
            mArmorDebuffFX.Dispose();
            mArmorDebuffFX = null;

            mStatsFXChanged = true;
        }
    }

    protected void ReleaseGO()
    {
        DestroyHealthBuffFX();
        DestroyHealthDebuffFX();
        DestroyDamageBuffFX();
        DestroyDamageDebuffFX();
        DestroyArmorBuffFX();
        DestroyArmorDebuffFX();

        if (mStatsNode != null)
        {
            mStatsNode.Unparent();
            mStatsNode.Dispose();
            mStatsNode = null;

            mHealthNode = null;
            mHealthBackground = null;
            mHealthText = null;

            mDamageNode = null;
            mDamageBackground = null;
            mDamageText = null;

            mArmorNode = null;
            mArmorBackground = null;
            mArmorText = null;

            mDragText = null;
            mDragBackground = null;
            mDragSprite = null;
        }

        // The drag node sits under the stats node but is disposed on its own.
        if (mDragNode != null)
        {
            mDragNode.Dispose();
            mDragNode = null;
        }

        if (GO != null)
        {
            GameObject.Destroy(GO);
            AnimDef = null;
        }

        ReleaseActionPointsFX();
        ReleaseRootedFX();
        ReleaseChargeFX();
        ReleaseHasAuraFX();
        ReleaseGivesAuraFX();
        ReleaseStunnedFX();
        ReleasePoisonFX();
        ReleaseShieldFX();
        ReleaseVeiledFX();
        ReleaseDeBuffFX();
        ReleaseBuffFX();
        ReleaseSpeedBuffFX();
    }

    /// <summary>
    /// With the FALSE compilation symbol undefined, calls to this method are removed at compile
    /// time, so it only acts in builds that define it.
    /// </summary>
    [System.Diagnostics.Conditional("FALSE")]
    protected void DebugMeConditional()
    {
        if (mDebugMe)
            FDebugMeHelpers.DebugMeBreakpoint();
    }

    /// <summary>
    /// Places the unit on a tile. Units whose client info asks to be centred use the tile centre;
    /// others use the tile's visual centre point. Nothing happens before the game object exists.
    /// </summary>
    public void SetTilePosition(FPoint2 tilePos)
    {
        if (GO == null)
            return;

        if (mProtoUnit != null && ClientInfo.CenterOnTile)
            GO.transform.position = FApp.VisWorld.GetTileCenterPoint(tilePos);
        else
            GO.transform.position = FApp.VisWorld.GetTileVisualCenterPoint(tilePos);
    }

    /// <summary>
    /// Derived from the current world position, so during a move it reports the tile the unit is
    /// over now, and invalid when there is no game object.
    /// </summary>
    public FPoint2 GetTilePosition()
    {
        if (GO == null)
            return FPoint2.invalid;
        return FApp.VisWorld.GetTileFromWorldPosition(GO.transform.position);
    }

    /// <summary>
    /// Movement speed from client info, or 3 when no proto unit is bound.
    /// </summary>
    public float GetMovementSpeed()
    {
        if (mProtoUnit != null)
            return ClientInfo.MovementSpeed;
        return 3f;
    }

    /// <summary>
    /// Post-increment, so IDs start at 0 and rise by one per call.
    /// </summary>
    public int GetNextActionID()
    {
        mNextActionID++;
        return mNextActionID - 1;
    }

    /// <summary>
    /// Searches only running actions; tags for queued or removed actions find nothing and are
    /// dropped by the Fire methods.
    /// </summary>
    public FVisUnitAction GetAction(int id)
    {
        for (int i = 0; i < mActionList.Count; ++i)
        {
            if (mActionList[i].ID == id)
                return mActionList[i];
        }
        return null;
    }

    /// <summary>
    /// Flags each running action for removal and empties the running list. Queued future actions
    /// are kept, so they still start once the list is empty.
    /// </summary>
    public void RemoveActions()
    {
        foreach (FVisUnitAction action in mActionList)
        {
            action.QueueForRemoval();
        }
        mActionList.Clear();
        mActionsToRemove.Clear();
    }

    /// <summary>
    /// Lets each running action finish itself; they leave the list later, when their Update returns
    /// false.
    /// </summary>
    public void FinishActions()
    {
        foreach (FVisUnitAction action in mActionList)
        {
            action.ActionFinished();
        }
    }

    /// <summary>
    /// Returns the idle action only when it is the sole running action; otherwise null.
    /// </summary>
    public FVisUnitActionIdle GetIdleAction()
    {
        if (mActionList.Count > 1)
            return null;

        if (mActionList.Count == 0)
            return null;

        FVisUnitActionIdle idleAction = mActionList[0] as FVisUnitActionIdle;
        return idleAction;
    }

    /// <summary>
    /// An empty list counts as idle, so a request with allowQueue arriving between actions replaces
    /// nothing and starts at once.
    /// </summary>
    public bool GetIsIdle()
    {
        if (mActionList.Count > 1)
            return false;

        if (mActionList.Count == 0)
            return true;

        FVisUnitActionIdle idleAction = mActionList[0] as FVisUnitActionIdle;
        if (idleAction != null)
            return true;

        return false;
    }

    /// <summary>
    /// Moves the unit to another player and rebuilds its visuals. It fails when either player is
    /// missing or both IDs map to the same player. The tile is read before ReleaseGO because
    /// GetTilePosition needs the game object.
    /// </summary>
    public bool ConvertPlayer(int oldPlayerID, int newPlayerID)
    {
        FVisPlayer oldVisPlayer = VisWorld.GetVisPlayer(oldPlayerID);
        FVisPlayer newVisPlayer = VisWorld.GetVisPlayer(newPlayerID);

        if (oldVisPlayer == null || newVisPlayer == null || oldVisPlayer == newVisPlayer)
            return false;

        oldVisPlayer.RemoveVisUnit(this);
        newVisPlayer.AddVisUnit(this);
        PlayerID = newPlayerID;

        FPoint2 tileCoordinate = GetTilePosition();
        // Destroys the old object and effects; CreateGO then rebuilds them at the saved tile.
        ReleaseGO();

        // create go
        CreateGO(tileCoordinate);

        // face opponent
        FaceDefaultDirection(0.2f);

        return true;
    }

    /// <summary>
    /// Replaces whatever is running with a new idle action.
    /// </summary>
    public FVisUnitActionIdle DoIdle()
    {
        RemoveActions();

        FVisUnitActionIdle idle = new FVisUnitActionIdle(this);
        mActionList.Add(idle);
        return idle;
    }

    /// <summary>
    /// Starts the summon animation and hides the stats node at once, cancelling any fade.
    /// HideUIElements stays true afterwards, which also keeps the action points indicator off.
    /// </summary>
    public FVisUnitActionSummon DoSummon(string summonAnimation)
    {
        RemoveActions();

        if (mStatsNode != null)
        {
            mStatsNode.RemoveAllActions();
            mStatsNode.Visible = false;
        }

        HideUIElements = true;

        FVisUnitActionSummon summon = new FVisUnitActionSummon(this, summonAnimation);
        mActionList.Add(summon);
        return summon;
    }

    /// <summary>
    /// Starts a move or knockback along the waypoints. With allowQueue and a busy unit it is queued
    /// behind current work; otherwise it replaces the running actions.
    /// </summary>
    public FVisUnitAction DoMove(List<FPoint2> tileWaypoints, bool isKnockback, bool allowQueue)
    {
        FVisUnitAction action = null;

        if (isKnockback)
        {
            action = new FVisUnitActionKnockback(this, tileWaypoints);
        }
        else
        {
            action = new FVisUnitActionMove(this, tileWaypoints);
        }

        if (allowQueue == true && GetIsIdle() == false)
        {
            mFutureActionList.Add(action);
            return action;
        }

        RemoveActions();
        mActionList.Add(action);
        return action;
    }

    /// <summary>
    /// Starts an attack or spell animation carrying its targets and amounts; queueing follows the
    /// same rule as DoMove.
    /// </summary>
    public FVisUnitActionAnimation DoAnimation(string commandName, string animationName, string gearName, string spellName
        , List<FSimID> targetIDs, List<FPoint2> targetPositions, List<int> damageAmounts, List<int> healAmounts, bool allowQueue
        , bool fromRevenge, int pierce, bool critical, bool smash)
    {
        FVisUnitActionAnimation action = new FVisUnitActionAnimation(this, commandName, animationName, gearName, spellName
            , targetIDs, targetPositions, damageAmounts, healAmounts, fromRevenge, pierce, critical, smash);

        if (allowQueue == true && GetIsIdle() == false)
        {
            mFutureActionList.Add(action);
            return action;
        }

        RemoveActions();
        mActionList.Add(action);
        return action;
    }

    /// <summary>
    /// Puts the unit into its knocked-out animation. Stun, root, charge, received aura and poison
    /// are cleared through their setters so their effects turn off, and the give-aura indicator is
    /// hidden; shield and veil are left as they are.
    /// </summary>
    public FVisUnitActionKO DoKO(bool allowQueue, bool deathAutoFlyoff = true)
    {
        // remove auras
        if (IsStunned)
            SetStunTurns(0);
        if (IsRooted)
            SetRootTurns(0);
        if (IsCharge)
            SetChargeTurns(0);
        if (HasAura)
            SetHasAuraCount(0);
        if (IsPoisoned)
            SetPoison(0);
        TurnOffGivesAuraFX();

        FVisUnitActionKO KO = new FVisUnitActionKO(this, string.Empty);
        // Remaining hitpoints are handed to the KO action as a flyoff amount unless the caller
        // turns that off.
        if (Hitpoints > 0 && deathAutoFlyoff)
        {
            KO.FlyoffDamage = Hitpoints;
        }

        bool isControlUnit = IsControlPlayersUnit();
        // The KO voice line plays only for the controlling player's units when voice lines are
        // enabled.
        if (FApp.PlayerData.EnableVO && isControlUnit)
        {
            PlaySoundSet(SoundSetProtoUnitName + ".KOVO");
        }

        if (allowQueue == true && GetIsIdle() == false)
            mFutureActionList.Add(KO);
        else
        {
            RemoveActions();
            mActionList.Add(KO);
        }
        return KO;
    }

    /// <summary>
    /// Starts the death animation, queued or replacing the current actions like the other Do
    /// methods.
    /// </summary>
    public FVisUnitActionDeath DoDeath(bool unitIsKO, bool isExecute, bool allowQueue, string animationName, bool deathAutoFlyoff = true)
    {
        FVisUnitActionDeath death = new FVisUnitActionDeath(this, unitIsKO, isExecute, animationName);

        if (Hitpoints > 0 && deathAutoFlyoff)
        {
            death.FlyoffDamage = Hitpoints;
        }

        if (this.IsTag("Crystal"))
        {
            // Passes the current hitpoints as old and zero as new, so the crystal effect always
            // triggers through its zero-hitpoint branch.
            CheckCrystalHitpoints(Hitpoints, 0);
        }

        if (allowQueue == true && GetIsIdle() == false)
            mFutureActionList.Add(death);
        else
        {
            RemoveActions();
            mActionList.Add(death);
        }
        return death;
    }

    /// <summary>
    /// Replaces current actions with the unsummon action.
    /// </summary>
    public FVisUnitActionUnsummon DoUnsummon()
    {
        RemoveActions();

        FVisUnitActionUnsummon unsummon = new FVisUnitActionUnsummon(this);
        mActionList.Add(unsummon);
        return unsummon;
    }

    /// <summary>
    /// Replaces current actions with a projectile action; the optional landed event name is stored
    /// on the action for when it lands.
    /// </summary>
    public FVisUnitActionProjectile DoProjectile(FVisUnit owner, string launchBone, FVisUnit target, float speed, float parabolicHeight, float projectilePreUpdate, string onLandedCustom = null)
    {
        RemoveActions();

        FVisUnitActionProjectile projectile = new FVisUnitActionProjectile(this, owner, launchBone, target, speed, parabolicHeight, projectilePreUpdate);
        projectile.OnLandedEvent = onLandedCustom;
        mActionList.Add(projectile);
        return projectile;
    }

    /// <summary>
    /// Replaces current actions with a meteor action carrying its damage and pierce.
    /// </summary>
    public FVisUnitActionMeteor DoMeteor(FVisUnit target, int damage, bool showDamage, int pierce = 0)
    {
        RemoveActions();

        FVisUnitActionMeteor projectile = new FVisUnitActionMeteor(this, target, damage, showDamage, pierce);
        mActionList.Add(projectile);
        return projectile;
    }

    /// <summary>
    /// Applies a heal with no cap at the maximum, and always shows the heal flyoff, even for zero.
    /// A KO unit that ends above zero is revived: KO clears, it returns to idle, the stats node is
    /// force-synced, and the give-aura indicator that DoKO hid comes back.
    /// </summary>
    public void TakeHeal(int amount, bool isRegen)
    {
        int oldHitpoints = Hitpoints;
        Hitpoints += amount;

        FlyoffHeal(amount);

        if (oldHitpoints != Hitpoints)
        {
            if (IsKO == true && Hitpoints > 0)
            {
                IsKO = false;
                RemoveActions();
                DoIdle();

                SyncStatsNode(GetAdjustedVisualPosition(), true);

                if (mProtoUnit != null && mProtoUnit.AuraDistance > 0 && mProtoUnit.AuraSpell != null)
                {
                    TurnOnGivesAuraFX(GetAdjustedVisualPosition());
                }
            }
            else
            {
                // For a normal heal, the running actions are told about the hitpoint change
                // instead.
                for (int i = 0; i < mActionList.Count; ++i)
                {
                    mActionList[i].OnHitpointsChange(oldHitpoints, Hitpoints);
                }
            }
        }

        // On a heal the crystal check sees a negative delta, so it only fires when the new
        // hitpoints are zero or below.
        if (this.IsTag("Crystal"))
        {
            CheckCrystalHitpoints(oldHitpoints, Hitpoints);
        }

        if (isRegen)
        {
            SpawnSimpleImpactEffect("VikingRegen");
        }
    }

    /// <summary>
    /// Applies damage with armor absorbing first unless pierce is positive. For example, 5 damage
    /// against 3 armor empties the armor and takes 2 hitpoints, while 2 damage against 3 armor
    /// leaves 1 armor, shows a flyoff of 2 and returns without touching hitpoints.
    /// </summary>
    public FVisUnitAction TakeDamage(int amount, int flyoffAmount, bool doDeath, bool doKO, int pierce, bool doDamageAnim = true)
    {
        bool didDeath = false;
        
        // Plays before any checks and reads ClientInfo, which needs a bound proto unit.
        PlaySoundSet(ClientInfo.DamageTakenSoundSet);

        int oldHitpoints = Hitpoints;
        int origAmount = amount;
        FVisUnitAction action = null;

        // First Armor
        if (amount > 0 && Armor > 0 && pierce <= 0)
        {
            // Armor is fully consumed. When nothing is left over, hitpoints do not change and the
            // notification block below is skipped, so the actions are told about the hit here
            // instead.
            if (amount >= Armor)
            {
                // sloppy damage delta calculated in sim defense
                // calc exactly and pass in later
                if (VisPlayer != null)
                {
                    // Armor damage is tallied per player from the armor actually lost.
                    VisPlayer.ArmorDamageTaken += Armor;
                }
                amount -= Armor;
                Armor = 0;

                if (amount <= 0)
                {
                    for (int i = 0; i < mActionList.Count; ++i)
                    {
                        mActionList[i].OnDamageTaken(doDamageAnim);
                    }
                }
            }
            else
            {
                // Armor absorbs it all. The early return skips the hitpoint tally, the damage
                // broadcast, the crystal check and the scene spawner check.
                if (VisPlayer != null)
                {
                    VisPlayer.ArmorDamageTaken += amount;
                }
                Armor -= amount;
                FlyoffDamage(amount, false, Fix64.One);

                for (int i = 0; i < mActionList.Count; ++i)
                {
                    mActionList[i].OnDamageTaken(doDamageAnim);
                }

                return action;
            }
        }

        // Then Hitpoints
        if (VisPlayer != null)
        {
            // The player tally counts only the damage left after armor.
            VisPlayer.DamageTaken += amount;
        }
        Hitpoints -= amount;
        if (Hitpoints <= 0)
        {
            Hitpoints = 0;

            if (mProtoUnit != null)
            {
                // let the command decide
                if (mProtoUnit.CanKO && doKO && didDeath)
                    action = DoKO(true);
                else if (mProtoUnit.CanKO == false && doDeath && didDeath)
                    action = DoDeath(false, !doKO, true, "Death", true);
            }
        }

        // The flyoff shows the caller's flyoffAmount, not the post-armor amount; FlyoffDamage
        // skips zero.
        FlyoffDamage(flyoffAmount, false, Fix64.One);

        // Actions hear about damage and the hitpoint change only when hitpoints really moved.
        if (oldHitpoints != Hitpoints)
        {
            for (int i = 0; i < mActionList.Count; ++i)
            {
                mActionList[i].OnDamageTaken(doDamageAnim);
                mActionList[i].OnHitpointsChange(oldHitpoints, Hitpoints);
            }
        }

        // Broadcasts the pre-armor amount.
        FFXOnDamage.BroadcastDamage(this, origAmount);

        // control point
        if (this.IsTag("Crystal"))
        {
            CheckCrystalHitpoints(oldHitpoints, Hitpoints);
        }

        // In the scene named PVP003, every FObjectSpawner found within a radius of 3 around the
        // unit is triggered at its own position.
        if (FApp.VisWorld.SimWorld != null && FApp.VisWorld.SimWorld.SceneName == "PVP003")
        {
            Collider[] colliders = Physics.OverlapSphere(this.Position, 3);
            for (int i = 0; i < colliders.Length; i++) 
            {
                GameObject go = colliders[i].gameObject;
                FObjectSpawner os = go.GetComponent<FObjectSpawner>();
                if (os != null)
                {
                    os.DoSpawn(go.transform.position, Vector3.up);
                }
            }
            
        }

        return action;
    }

    /// <summary>
    /// Spawns crystal damage effects when at least 3 hitpoints were lost at once or the crystal
    /// reached zero. For example, old 10 and new 6 with maximum 20 gives a drop of 4 and a ratio of
    /// 0.3, so the second effect is chosen in that scene. A zero maximum uses a ratio of 0.5.
    /// </summary>
    protected void CheckCrystalHitpoints(int oldHitpoints, int newHitpoints)
    {
        int d = oldHitpoints - newHitpoints;

        if (FApp.VisWorld.SimWorld != null)
        {
            if (d >= 3 || newHitpoints <= 0)
            {
                float crystalPercent = 0.5f;
                if (MaximumHitpoints > 0)
                    crystalPercent = (float)newHitpoints / (float)MaximumHitpoints;
                // Equal to the drop computed above; it feeds the debris countdown in
                // SpawnImpactEffect.
                int damageDone = oldHitpoints - newHitpoints;

                if (FApp.VisWorld.SimWorld.SceneName == "PVP003")
                {
                    if (crystalPercent < 0.5f)
                        SpawnImpactEffect("CrystalDamage02", damageDone);
                    else
                        SpawnImpactEffect("CrystalDamage01", damageDone);
                }
            }
        }
    }

    /// <summary>
    /// Plays the hit reactions of the running actions without changing any stat.
    /// </summary>
    public void FakeTakeDamage()
    {
        for (int i = 0; i < mActionList.Count; ++i)
        {
            mActionList[i].OnDamageTaken(true);
        }
    }

    /// <summary>
    /// Shows the dodge text and lets each running action play its dodge reaction.
    /// </summary>
    public void DoDodge()
    {
        Flyoff(FVisCommandFlyoff.FlyoffTypes.Dodge, 0);
        for (int i = 0; i < mActionList.Count; ++i)
        {
            mActionList[i].OnDodge();
        }
    }

    /// <summary>
    /// Spawns a named impact effect at the unit's position; unknown names do nothing.
    /// </summary>
    public void SpawnSimpleImpactEffect(string effectName)
    {
        FImpactEffect impact = FImpactEffectManager.GetImpactEffect(effectName);
        if (impact != null)
        {
            impact.SpawnAtPosition(Position, false);
        }
    }

    /// <summary>
    /// Spawns the impact at a random spot inside a fixed tile range at height 5, not at the unit,
    /// then counts down toward a debris burst. When the countdown runs out or the unit is at zero
    /// hitpoints, the countdown is reset and a random number of debris pieces falls around that
    /// spot.
    /// </summary>
    public void SpawnImpactEffect(string effectName, int delta)
    {
        FImpactEffect impact = FImpactEffectManager.GetImpactEffect(effectName);
        if (impact == null)
        {
            return;
        }

        FPoint2 tileMin = new FPoint2(0, 0);
        FPoint2 tileMax = new FPoint2(8, 5);
        int y = 5;

        int x = FRandom.Generic.RangeInt(tileMin.x, tileMax.x);
        int z = FRandom.Generic.RangeInt(tileMin.z, tileMax.z);

        impact.SpawnAtPosition(new Vector3(x,y,z), true);

        // debris
        mDamageCount -= delta;

        //Spawn new debries every 1 - 4 hits
        if (this.Hitpoints == 0 || mDamageCount <= 0)
        {
            // New countdown for the next burst; later hits subtract their damage delta from it.
            mDamageCount = FRandom.Generic.RangeInt(1, 4);

            int x2 = x;
            int yMin;
            int z2 = z;
            int offsetRange = 3;
            int max = FRandom.Generic.RangeInt(2, 5);
            for (int i = 0; i < max; i++)
            {
                GameObject go = null;

                // Picks one of three debris prefabs. A piece whose prefab the pool does not return
                // is skipped.
                int r = FRandom.Generic.RangeInt(1, 3);
                if (r == 1)
                    go = FApp.PrefabPool.GetObject("ArchivesDebris01");
                else if (r == 2)
                    go = FApp.PrefabPool.GetObject("ArchivesDebris02");
                else if (r == 3)
                    go = FApp.PrefabPool.GetObject("ArchivesDebris03");

                if (go != null)
                {
                    // Each piece lands within an offset of up to 3 of the impact on x and z, and
                    // somewhat above the impact height.
                    x2 = x + FRandom.Generic.RangeInt(-offsetRange, offsetRange);
                    yMin = FRandom.Generic.RangeInt(y, y + 2);
                    z2 = z + FRandom.Generic.RangeInt(-offsetRange, offsetRange);

                    go.transform.position = new Vector3(x2, yMin, z2);

                    // A random unit direction scaled by 360 becomes the Euler angles, giving each
                    // piece a random tumble.
                    FixVector3 dir = FRandom.Generic.RandomDirectionFixVector3();
                    float r2 = 360f;
                    go.transform.eulerAngles = new Vector3(((float)dir.x * r2), ((float)dir.y * r2), ((float)dir.z * r2));

                    go.transform.parent = FApp.VisWorld.gameObject.transform;

                    // Tracked for later cleanup; the falling sound plays once per piece.
                    FDebrisTracker.AddItem(go);

                    FApp.SoundManager.PlaySoundSet("FallingDebris");
                }
            }
        }
    }

    /// <summary>
    /// Random horizontal facing: Vector3.right turned by a random angle around the up axis.
    /// </summary>
    public Vector3 GetFaceRandomDirection()
    {
        float d = FRandom.Generic.RangeFloat(0, 360);
        Quaternion q = Quaternion.AngleAxis(d, Vector3.up);
        Vector3 direction = q * Vector3.right;
        return direction;
    }

    /// <summary>
    /// Picks the resting facing from client info in priority order. A fixed rotation with a nonzero
    /// x or z comes first, then a random rotation (applied instantly), then a plain forward facing,
    /// and otherwise the direction toward the enemy. Units without a proto face the enemy.
    /// </summary>
    public void FaceDefaultDirection(float time = 0.2f)
    {
        Vector3 defaultDirection;

        if (mProtoUnit != null)
        {
            if (Fix64.Abs(ClientInfo.FixedRotation.x) > Fix64.Epsilon ||
                Fix64.Abs(ClientInfo.FixedRotation.z) > Fix64.Epsilon)
            {
                defaultDirection = FFixedPointHelpers.ToVector3(ClientInfo.FixedRotation);
                FaceDirection(defaultDirection, time);
            }
            else if (ClientInfo.RandomRotation)
            {
                defaultDirection = GetFaceRandomDirection();
                FaceDirection(defaultDirection, 0.0f); // No Animation
            }
            else if (ClientInfo.NoRotation)
            {
                defaultDirection = Vector3.forward;
                FaceDirection(defaultDirection, time);
            }
            else
            {
                defaultDirection = VisWorld.GetFaceEnemyDirection(PlayerID);
                FaceDirection(defaultDirection, time);
            }
        }
        else
        {
            defaultDirection = VisWorld.GetFaceEnemyDirection(PlayerID);
            FaceDirection(defaultDirection, time);
        }
    }

    /// <summary>
    /// Sets the facing at once and leaves any running rotation tween alone.
    /// </summary>
    public void FaceDirectionInstant(Vector3 direction)
    {
        Forward = direction;
    }

    /// <summary>
    /// The direction is normalized here and applied with zero time, which FaceDirection treats as
    /// instant.
    /// </summary>
    public void FacePositionInstant(Vector3 position)
    {
        Vector3 direction = position - Position;
        direction.Normalize();
        FaceDirection(direction, 0.0f);
    }

    /// <summary>
    /// Left unnormalized here because FaceDirection normalizes before building the goal rotation.
    /// </summary>
    public void FacePosition(Vector3 position, float time = 0.2f)
    {
        Vector3 direction = position - Position;
        FaceDirection(direction, time);
    }

    /// <summary>
    /// Zero or negative time turns instantly. Otherwise the current rotation is recorded as the
    /// start, the goal is built from the normalized direction with up as Y, and the tween starts.
    /// Forward is also assigned at once; UpdateFacing then writes Rotation every frame starting
    /// from the rotation captured before that assignment.
    /// </summary>
    public void FaceDirection(Vector3 direction, float time = 0.2f)
    {
        if (time <= 0.0f)
        {
            FaceDirectionInstant(direction);
            return;
        }

        mStartingRotation = Rotation;
        direction.Normalize();
        mRotateTime = time;
        mRotateCurrentTime = 0;
        mGoalRotation = Quaternion.LookRotation(direction, Vector3.up);
        mAnimatingRotation = true;

        Forward = direction;
    }

    /// <summary>
    /// Advances the rotation tween. Nothing happens without a running tween or a game object.
    /// </summary>
    private void UpdateFacing(float deltaTime)
    {
        if (!mAnimatingRotation)
            return;

        if (GO == null)
            return;

        mRotateCurrentTime += deltaTime;

        if (mRotateCurrentTime < 1f)
        {
            Quaternion result;
            // Fraction of the tween elapsed; Quaternion.Lerp clamps it to 1, so the goal rotation
            // is held once mRotateTime has passed.
            float t = mRotateCurrentTime / mRotateTime;
            result = Quaternion.Lerp(mStartingRotation, mGoalRotation, t);
            Rotation = result;
        }
        else if (mAnimatingRotation)
        {
            Rotation = mGoalRotation;
            mAnimatingRotation = false;
        }
    }

    /// <summary>
    /// Returns the animation name with a Left suffix when one exists, such as "AttackLeft" for
    /// "Attack". With checkFacing, units whose enemy direction has a positive x keep the base name.
    /// </summary>
    public string GetLeftAnimationIfPossible(string baseAnim, bool checkFacing = true)
    {
        if (checkFacing)
        {
            if (VisWorld.GetFaceEnemyDirection(PlayerID).x > 0)
                return baseAnim;
        }

        if (HasAnimation(baseAnim + "Left"))
            return baseAnim + "Left";
        return baseAnim;
    }

    public override bool IsLeftFacing
    {
        // A zero x counts as not left-facing.
        get { return VisWorld.GetFaceEnemyDirection(PlayerID).x < 0; }
    }

    /// <summary>
    /// Looks the name up as an anim type ID in the unit's AnimDef; false before the game object is
    /// built.
    /// </summary>
    public bool HasAnimation(string animationName)
    {
        if (AnimDef == null)
            return false;
        int animTypeID = FAnimDefManager.GetAnimTypeID(animationName);
        return AnimDef.HasAnim(animTypeID);
    }

    /// <summary>
    /// Name of the animation the FAnimRunner is playing, or empty without a game object or runner.
    /// </summary>
    public string GetCurrentAnimName()
    {
        if (GO == null)
            return string.Empty;

        FAnimRunner runner = GO.GetComponent<FAnimRunner>();
        if (runner == null)
            return string.Empty;

        return FAnimDefManager.GetAnimTypeByID(runner.GetCurrentAnimTypeID());
    }

    /// <summary>
    /// Length of the current clip corrected for playback speed; a 2 second clip at AnimSpeed 2
    /// gives 1 second.
    /// </summary>
    public float GetCurrentAnimClipAdjustedTime()
    {
        if (GO == null)
            return 0;

        FAnimRunner runner = GO.GetComponent<FAnimRunner>();
        if (runner == null)
            return 0;

        float length = GO.GetAnimClipLength(runner.AnimEntry.Name);
        length = (1f / AnimSpeed * length);
        return length;
    }

    public float GetAnimLength(string name)
    {
        if (GO == null)
            return 0;

        float length = GO.GetAnimLength(name);
        return length;
    }

    /// <summary>
    /// Plays a one-off animation only when an idle action is the sole running action. It passes -1
    /// as the source ID and no delay.
    /// </summary>
    public bool PlaySpecialAnimationIfIdle(string animationName, bool hold)
    {
        if (GetIsIdle() == false || mActionList.Count == 0)
            return false;

        FVisUnitActionIdle idleAction = mActionList[0] as FVisUnitActionIdle;
        if (idleAction == null)
            return false;

        return idleAction.PlaySpecialAnimation(animationName, -1, hold, 0f);
    }

    /// <summary>
    /// ID of the action that started the current animation, or -1 without a game object or runner;
    /// tag callbacks carry this ID back to GetAction.
    /// </summary>
    public int GetAnimationActionID()
    {
        if (GO == null)
            return -1;

        FAnimRunner runner = GO.GetComponent<FAnimRunner>();
        if (runner == null)
            return -1;

        // if the anim loaded hasn't been cooked, update will do it
        return runner.GetCurrentAnimActionID();
    }

    /// <summary>
    /// Forwards an animation tag to the action that owns it; tags whose action is gone are ignored.
    /// </summary>
    public override void FireTag(FAnimTag tag, int actionID)
    {
        FVisUnitAction visAction = GetAction(actionID);
        if (visAction != null)
            visAction.HandleTag(tag);
    }

    /// <summary>
    /// Tags flagged OnTarget yield null, so the detach handlers below act only on tags aimed at
    /// this unit.
    /// </summary>
    protected GameObject GetTargetGO(FAnimTagDetachSkinnedAttachmentBase tag)
    {
        return (tag.OnTarget) ? null : GO;
    }

    /// <summary>
    /// The detach handlers run only when the sim unit is gone or dead. This one detaches the first
    /// child with the tag's name that has a remap tracker, moving it to the gibs layer.
    /// </summary>
    public void ProcessDetachSkinnedAttachmentTag(FAnimTagDetachSkinnedAttachment tag)
    {
        if (SimUnit != null && SimUnit.Alive)
            return;

        GameObject target = GetTargetGO(tag);
        if(target == null)
            return;

        GameObject childObject = target.FindFirstChild(tag.Name);
        if (childObject == null)
            return;

        FSkeletonRemapTracker tracker = childObject.GetComponent<FSkeletonRemapTracker>();
        if (tracker == null)
            return;

        tracker.Detach(target, FPhysicsLayers.GetLayerIndex(Layers.Gibs));
    }

    /// <summary>
    /// Detaches every remap tracker under the game object that carries any of the tag's names.
    /// </summary>
    public void ProcessDetachSkinnedAttachmentsByTagTag(FAnimTagDetachSkinnedAttachmentsByTag tag)
    {
        if (SimUnit != null && SimUnit.Alive)
            return;

        GameObject target = GetTargetGO(tag);
        if(target == null)
            return;

        FSkeletonRemapTracker[] trackers = target.GetComponentsInChildren<FSkeletonRemapTracker>();
        if(trackers == null)
            return;

        foreach (FSkeletonRemapTracker tracker in trackers)
        {
            if (tracker.HasAnyTag(tag.TagNames))
                tracker.Detach(target, FPhysicsLayers.GetLayerIndex(Layers.Gibs));
        }
    }

    /// <summary>
    /// Detaches up to the tag's count of random attachments; see DetachSkinnedAttachments.
    /// </summary>
    public void ProcessDetachSkinnedAttachmentsTag(FAnimTagDetachSkinnedAttachments tag)
    {
        if (SimUnit != null && SimUnit.Alive)
            return;

        GameObject target = GetTargetGO(tag);
        if(target == null)
            return;

        DetachSkinnedAttachments(target, tag.Count);
    }

    /// <summary>
    /// Detaches every tracked attachment of this unit's game object.
    /// </summary>
    public void DetachSkinnedAttachments()
    {
        DetachSkinnedAttachments(GO, -1);
    }

    /// <summary>
    /// Detaches a random subset without repeats. A negative count means all. Each pick takes an
    /// index below upperLimit, detaches it, copies the last live entry into that slot and shrinks
    /// the range. For example, with 5 trackers and count 2, it picks from 5, then from the
    /// remaining 4.
    /// </summary>
    public void DetachSkinnedAttachments(GameObject targetGO, int count)
    {
        if (targetGO == null)
            return;
		
        FSkeletonRemapTracker[] trackers = targetGO.GetComponentsInChildren<FSkeletonRemapTracker>();
        if (trackers == null)
            return;

        int maxToDetach = count;
        if (maxToDetach < 0)
            maxToDetach = trackers.Length;
        else
            maxToDetach = Math.Min(count, trackers.Length);

        int upperLimit = trackers.Length;

        while (maxToDetach > 0)
        {
            int index = FRandom.Generic.RangeIntExclusive(0, upperLimit);
            trackers[index].Detach(targetGO, FPhysicsLayers.GetLayerIndex(Layers.Gibs));
            trackers[index] = trackers[upperLimit - 1];
            upperLimit -= 1;
            maxToDetach--;
        }
    }

    /// <summary>
    /// Loop and end tags reach the owning action the same way as FireTag.
    /// </summary>
    public override void FireLoopTag(int actionID)
    {
        FVisUnitAction visAction = GetAction(actionID);
        if (visAction != null)
            visAction.HandleLoopTag();
    }

    public override void FireEndTag(int actionID)
    {
        FVisUnitAction visAction = GetAction(actionID);
        if (visAction != null)
            visAction.HandleEndTag();
    }

    public Color PlayerColor
    {
        get
        {
            // Player colours come from the vis world by PlayerID, so ConvertPlayer changes them.
            return FApp.VisWorld.GetPlayerColor(PlayerID);
        }
    }

    public Color PlayerColorB
    {
        get
        {
            return FApp.VisWorld.GetPlayerColorB(PlayerID);
        }
    }

    /// <summary>
    /// Relationship to the controlling player. A unit with no VisPlayer, or whose player is not an
    /// ally, reports Enemy.
    /// </summary>
    public Relationship Relationship
    {
        get
        {
            if (this.PlayerID == FApp.VisWorld.ControlPlayerID)
                return Relationship.Player;

            if (VisPlayer != null && VisPlayer.IsAlly(VisWorld.ControlPlayerID))
                return Relationship.Ally;

            return Relationship.Enemy;
        }
    }

    /// <summary>
    /// Vanity ID from the owning sim player, or 0 without a sim unit.
    /// </summary>
    public override int CrystalVanityID
    {
        get
        {
            FSimUnit su = SimUnit;
            if (su == null)
                return 0;

            return su.Player.CrystalVanityID;
        }
    }

    public override string VanitySuffix
    {
        get
        {
            if (VisWorld == null || VisPlayer == null)
                return string.Empty;
            // Gear vanity suffix for this proto unit from the owning player; empty before binding.
            return VisPlayer.GetUnitVanitySuffix(mProtoUnit);
        }
    }

    /// <summary>
    /// Pushes player colours into the object's materials and to any component listening for the
    /// Xform messages. Slots 1 and 2 get the primary colour and slot 3 the secondary. The action
    /// point indicator uses the named self colour for the controlling player's units and the player
    /// colour otherwise.
    /// </summary>
    public void SetColorXform()
    {
        if (GO == null)
            return;

        GO.SetMaterialColorRecursive("_Xform1", PlayerColor);
        GO.SetMaterialColorRecursive("_Xform2", PlayerColor);
        GO.SetMaterialColorRecursive("_Xform3", PlayerColorB);

        // xform colors
        GO.BroadcastMessage("SetXform1", PlayerColor, SendMessageOptions.DontRequireReceiver);
        GO.BroadcastMessage("SetXform2", PlayerColor, SendMessageOptions.DontRequireReceiver);
        GO.BroadcastMessage("SetXform3", PlayerColorB, SendMessageOptions.DontRequireReceiver);

        if (mActionPointsFX != null)
        {
            FUnitActionPointsIndicator actionPointsIndicator = mActionPointsFX.GetComponent<FUnitActionPointsIndicator>();
            if (actionPointsIndicator != null)
            {
                if (IsControlPlayersUnit())
                    actionPointsIndicator.SetXformColor(FColorNames.Get("ActionPointSelf"));
                else
                    actionPointsIndicator.SetXformColor(PlayerColor);
            }
        }
    }

    public bool IsControlPlayersUnit()
    {
        if (FApp.VisWorld == null)
            return false;

        if (this.PlayerID == FApp.VisWorld.ControlPlayerID)
            return true;

        return false;
    }

    /// <summary>
    /// Whether the unit still has a usable move. It needs action points and must be neither stunned
    /// nor KO; an unrooted unit then qualifies at once. A rooted unit qualifies only when some
    /// spell is valid from its current position against at least one searchable unit.
    /// </summary>
    public bool GetCanDoAnything()
    {
        if (ActionPoints <= 0)
            return false;

        if (IsStunned || IsKO)
            return false;

        if (IsRooted == false)
            return true;

        FSimUnit simUnit = SimUnit;
        if (FApp.VisWorld.SimWorld != null && simUnit != null)
        {
            for (int i = 0; i < FApp.VisWorld.SimWorld.SearchableUnits.Count; i++)
            {
                FSimUnit opponentUnit = FApp.VisWorld.SimWorld.SearchableUnits[i];

                string invalidReason = string.Empty;

                FSimSpell validSpell = simUnit.FindSpell(simUnit.Position, opponentUnit, opponentUnit.Position, true, out invalidReason);
                if (validSpell != null)
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Skips repositioning while the unit has not moved: an exact match is enough unless the
    /// optimisation is disabled, and an epsilon match also skips. With resize the position is
    /// always reapplied and the node tree marked dirty so new glow objects lay out.
    /// </summary>
    public void UpdateStatsNodePosition(Vector3 adjustedVisualPosition, bool resize = false)
    {
        if (resize == false)
        {
            if (adjustedVisualPosition == mLastStatsNodePosition && !FStage.HackVisUnitOptDisable)
                return;

            if (FUtil.EpsilonEqual(adjustedVisualPosition, mLastStatsNodePosition))
                return;
        }

        SetStatsNodePosition(adjustedVisualPosition);

        if (resize)
        {
            if (mStatsNode != null)
            {
                mStatsNode.MarkDirtyRecursive();
            }
        }
    }

    /// <summary>
    /// Places and scales the stats node over the unit's head. It returns early for units without a
    /// proto, a UI node or a render stage. The cached position is stored before the node check, so
    /// a missing node still suppresses later identical calls.
    /// </summary>
    public void SetStatsNodePosition(Vector3 unitPosition)
    {
        if (mProtoUnit == null)
        {
            return;
        }

        if (ClientInfo.HasUINode == false)
        {
            return;
        }

        if (FApp.VisWorld == null || FApp.VisWorld.RenderStage == null)
        {
            return;
        }

        float scale = 1f;
        if (FApp.OnMobileSmallScreen())
        {
            scale = FVisUnit.cStatSmallDeviceScale;
        }

        mLastStatsNodePosition = unitPosition;

        // Head point: 0.75 up and slightly right of the unit, stretched by the small-device scale.
        Vector3 head = unitPosition + new Vector3(0.025f, 0.75f, 0.0f) * scale;
        Vector3 screenPos = FApp.VisWorld.GetScreenPosition(head);

        if (mStatsNode != null)
        {
            // Projects points half a tile left and right of the head to measure how wide a tile is
            // on screen.
            Vector3 head1 = new Vector3(head.x - FVisWorld.cHalfTileSize, head.y, head.z);
            Vector3 screenPos1 = FApp.VisWorld.GetScreenPosition(head1);
            Vector3 head2 = new Vector3(head.x + FVisWorld.cHalfTileSize, head.y, head.z);
            Vector3 screenPos2 = FApp.VisWorld.GetScreenPosition(head2);

            float diff = screenPos2.x - screenPos1.x;

            // Scale follows zoom. A tile 84 pixels wide gives 84 / 168 = 0.5, or 0.6 on small
            // devices; the clamp keeps it between 0.01 and 100.
            float s = Mathf.Clamp(diff / cStatsNodeDefaultWidth * scale, 0.01f, 100f);
            mStatsNode.Scale = s;

            // Glow scales are reapplied on each reposition.
            float fxBuffScale = cStatsNodeFXBuffScale;
            if (mDamageBuffFX != null)
            {
                mDamageBuffFX.GameObj.transform.localScale = new Vector3(fxBuffScale, fxBuffScale, fxBuffScale);
            }
            if (mArmorBuffFX != null)
            {
                mArmorBuffFX.GameObj.transform.localScale = new Vector3(fxBuffScale, fxBuffScale, fxBuffScale);
            }
            if (mHealthBuffFX != null)
            {
                mHealthBuffFX.GameObj.transform.localScale = new Vector3(fxBuffScale, fxBuffScale, fxBuffScale);
            }

            fxBuffScale = cStatsNodeFXDebuffScale;
            if (mDamageDebuffFX != null)
            {
                mDamageDebuffFX.GameObj.transform.localScale = new Vector3(fxBuffScale, fxBuffScale, fxBuffScale);
            }
            if (mArmorDebuffFX != null)
            {
                mArmorDebuffFX.GameObj.transform.localScale = new Vector3(fxBuffScale, fxBuffScale, fxBuffScale);
            }
            if (mHealthDebuffFX != null)
            {
                mHealthDebuffFX.GameObj.transform.localScale = new Vector3(fxBuffScale, fxBuffScale, fxBuffScale);
            }

            // Centred on the projected head position; the drag node follows with the same scale,
            // docked below.
            mStatsNode.DockInside(FApp.VisWorld.RenderStage, InnerDock.Center, cStatsNodeSize, screenPos);

            if (mDragNode != null)
            {
                mDragNode.Scale = s;
                mDragNode.DockOutside(mStatsNode, OuterDock.Bottom, cDragNodeSize, cDragNodeOffset);
            }
        }
    }

    /// <summary>
    /// Fetches the action point indicator from the pool once, parks it inactive at the unit and
    /// colours it. The self colour marks the controlling player's units.
    /// </summary>
    public void CreateActionPointsFX()
    {
        if (mActionPointsFX != null)
            return;

        mActionPointsFX = FApp.PrefabPool.GetObject("FXActionPoints");
        if (mActionPointsFX != null)
        {
            mActionPointsFX.transform.position = GetAdjustedVisualPosition() + (Vector3.forward * FVisWorld.cVisualCenterOffset.z);

            mActionPointsFX.transform.parent = FApp.VisWorld.transform;
            mActionPointsFX.SetActive(false);

            FUnitActionPointsIndicator actionPointsIndicator = mActionPointsFX.GetComponent<FUnitActionPointsIndicator>();
            if (actionPointsIndicator != null)
            {
                if (IsControlPlayersUnit())
                    actionPointsIndicator.SetXformColor(FColorNames.Get("ActionPointSelf"));
                else
                    actionPointsIndicator.SetXformColor(PlayerColor);
            }
        }
    }

    protected void ReleaseActionPointsFX()
    {
        if (mActionPointsFX != null)
        {
            FApp.PrefabPool.ReleaseObject(mActionPointsFX);
            mActionPointsFX = null;
        }
    }

    /// <summary>
    /// Runs every frame. It syncs the outline, tries to switch the indicator on
    /// (TurnOnActionPointsFX decides whether it may), then shows zero points for KO units and the
    /// alliance relative to the controlling player when selected. Without a controlling player, a
    /// selected unit shows as enemy.
    /// </summary>
    protected void UpdateActionPointsFXPosition(Vector3 adjustedVisualPosition)
    {
        SyncOutline();

        if (mActionPointsFX == null || mActionPointsFX.activeInHierarchy == false)
        {
            TurnOnActionPointsFX();
        }

        if (mActionPointsFX == null)
            return;

        FUnitActionPointsIndicator actionPointsIndicator = mActionPointsFX.GetComponent<FUnitActionPointsIndicator>();
        if (actionPointsIndicator != null)
        {
            if (IsKO)
                actionPointsIndicator.SetActionPoints(0);
            else
                actionPointsIndicator.SetActionPoints(ActionPoints);

            if (Selected)
            {
                if (FApp.VisWorld.ControlPlayer != null)
                {
                    actionPointsIndicator.SetSelected(FApp.VisWorld.ControlPlayer.GetAlliance(PlayerID));
                }
                else
                {
                    actionPointsIndicator.SetSelected(FSimPlayer.Alliances.Enemy);
                }
            }
            else
            {
                actionPointsIndicator.SetSelected(FSimPlayer.Alliances.None);
            }
        }

        if (mActionPointsFX != null)
            mActionPointsFX.transform.position = adjustedVisualPosition + (Vector3.forward * FVisWorld.cVisualCenterOffset.z);
    }

    /// <summary>
    /// Anchor for effects and the stats node. Movable units use their live position; others snap to
    /// the visual centre of the tile they stand on.
    /// </summary>
    public Vector3 GetAdjustedVisualPosition()
    {
        if (ProtoUnit != null && ProtoUnit.Moveable == true)
        {
            return Position;
        }
        var tp = GetTilePosition();
        return FApp.VisWorld.GetTileVisualCenterPoint(tp);
    }

    /// <summary>
    /// Shows the indicator unless outline mode is on. At zero hitpoints it returns without changing
    /// anything. Hidden UI, hidden unit UI or KO switch it off.
    /// </summary>
    public void TurnOnActionPointsFX()
    {
        if (FConfig.UseOutline)
            return;

        if (Hitpoints <= 0)
            return;

        if (FApp.VisWorld.PageVisWorld.HideUI || HideUIElements || IsKO)
        {
            TurnOffActionPointsFX();
            return;
        }

        CreateActionPointsFX();
        if (mActionPointsFX == null)
            return;
        mActionPointsFX.SetActive(true);
    }

    public void TurnOffActionPointsFX()
    {
        if (mActionPointsFX != null)
        {
            mActionPointsFX.SetActive(false);
        }
    }

    /// <summary>
    /// Outline mode only: a green outline while the unit has action points and hitpoints, disabled
    /// otherwise; the component is added on first use.
    /// </summary>
    public void SyncOutline()
    {
        if (FConfig.UseOutline == false)
            return;

        if (GO == null)
            return;

        FOutlineHelper outliner = FUtil.GetOrCreateComponent<FOutlineHelper>(GO);
        
        if (ActionPoints > 0 && Hitpoints > 0)
        {
            outliner.OutlineColor = new Color(0f, 1f, 0f, 1f);
            outliner.enabled = true;
        }
        else
        {
            outliner.enabled = false;
        }
    }

    /// <summary>
    /// Pooled effects share this pattern. Create fetches once, places the object at the anchor
    /// pushed forward by the visual centre z offset, parents it under the world and leaves it
    /// inactive. Update moves it only while active, and TurnOn creates it if needed, activates it
    /// and places it.
    /// </summary>
    public void CreateRootedFX(Vector3 adjustedVisualPosition)
    {
        if (mRootedFX != null)
            return;

        mRootedFX = FApp.PrefabPool.GetObject("FXRooted");
        if (mRootedFX != null)
        {
            mRootedFX.transform.position = adjustedVisualPosition + (Vector3.forward * FVisWorld.cVisualCenterOffset.z);

            mRootedFX.transform.parent = FApp.VisWorld.transform;
            mRootedFX.SetActive(false);
        }
    }

    protected void ReleaseRootedFX()
    {
        if (mRootedFX != null)
        {
            FApp.PrefabPool.ReleaseObject(mRootedFX);
            mRootedFX = null;
        }
    }

    protected void UpdateRootedFXPosition(Vector3 adjustedVisualPosition)
    {
        if (mRootedFX != null)
        {
            if (mRootedFX.activeInHierarchy == true)
            {
                mRootedFX.transform.position = adjustedVisualPosition + (Vector3.forward * FVisWorld.cVisualCenterOffset.z);
            }
        }
    }

    /// <summary>
    /// Creates the rooted effect if needed, activates it and moves it to the anchor.
    /// </summary>
    public void TurnOnRootedFX(Vector3 adjustedVisualPosition)
    {
        if (mRootedFX == null)
        {
            CreateRootedFX(adjustedVisualPosition);
            if (mRootedFX == null)
                return;
        }

        if (mRootedFX.activeInHierarchy == false)
            mRootedFX.SetActive(true);

        UpdateRootedFXPosition(adjustedVisualPosition);
    }

    public void TurnOffRootedFX()
    {
        if (mRootedFX != null)
        {
            mRootedFX.SetActive(false);
        }
    }

    public void CreateChargeFX(Vector3 adjustedVisualPosition)
    {
        if (mChargeFX != null)
            return;

        mChargeFX = FApp.PrefabPool.GetObject("FXCharge");
        if (mChargeFX != null)
        {
            mChargeFX.transform.position = adjustedVisualPosition + (Vector3.forward * FVisWorld.cVisualCenterOffset.z);

            mChargeFX.transform.parent = FApp.VisWorld.transform;
            mChargeFX.SetActive(false);
        }
    }

    protected void ReleaseChargeFX()
    {
        if (mChargeFX != null)
        {
            FApp.PrefabPool.ReleaseObject(mChargeFX);
            mChargeFX = null;
        }
    }

    protected void UpdateChargeFXPosition(Vector3 adjustedVisualPosition)
    {
        if (mChargeFX != null)
        {
            if (mChargeFX.activeInHierarchy == true)
            {
                mChargeFX.transform.position = adjustedVisualPosition + (Vector3.forward * FVisWorld.cVisualCenterOffset.z);
            }
        }
    }

    /// <summary>
    /// Creates the charge effect if needed, activates it and moves it to the anchor.
    /// </summary>
    public void TurnOnChargeFX(Vector3 adjustedVisualPosition)
    {
        if (mChargeFX == null)
        {
            CreateChargeFX(adjustedVisualPosition);
            if (mChargeFX == null)
                return;
        }

        if (mChargeFX.activeInHierarchy == false)
            mChargeFX.SetActive(true);

        UpdateChargeFXPosition(adjustedVisualPosition);
    }

    public void TurnOffChargeFX()
    {
        if (mChargeFX != null)
        {
            mChargeFX.SetActive(false);
        }
    }

    /// <summary>
    /// Straight aura indicator, tinted with the player colours once at creation and left inactive.
    /// </summary>
    public void CreateHasAuraFX(Vector3 adjustedVisualPosition)
    {
        if (mHasAuraFX != null)
            return;

        mHasAuraFX = FApp.PrefabPool.GetObject("FXHasAura");
        if (mHasAuraFX != null)
        {
            mHasAuraFX.transform.position = adjustedVisualPosition + (Vector3.forward * FVisWorld.cVisualCenterOffset.z);

            mHasAuraFX.transform.parent = FApp.VisWorld.transform;
            mHasAuraFX.SetMaterialColorRecursive("_Xform1", PlayerColor);
            mHasAuraFX.SetMaterialColorRecursive("_Xform2", PlayerColor);
            mHasAuraFX.SetMaterialColorRecursive("_Xform3", PlayerColorB);

            mHasAuraFX.SetActive(false);
        }
    }

    /// <summary>
    /// Diagonal variant of the aura indicator, tinted the same way.
    /// </summary>
    protected void CreateHasAuraDiagonalFX(Vector3 adjustedVisualPosition)
    {
        if (mHasAuraDiagonalFX != null)
            return;

        mHasAuraDiagonalFX = FApp.PrefabPool.GetObject("FXHasAuraDiagonal");
        if (mHasAuraDiagonalFX != null)
        {
            mHasAuraDiagonalFX.transform.position = adjustedVisualPosition + (Vector3.forward * FVisWorld.cVisualCenterOffset.z);

            mHasAuraDiagonalFX.transform.parent = FApp.VisWorld.transform;
            mHasAuraDiagonalFX.SetMaterialColorRecursive("_Xform1", PlayerColor);
            mHasAuraDiagonalFX.SetMaterialColorRecursive("_Xform2", PlayerColor);
            mHasAuraDiagonalFX.SetMaterialColorRecursive("_Xform3", PlayerColorB);

            mHasAuraDiagonalFX.SetActive(false);
        }
    }

    protected void ReleaseHasAuraFX()
    {
        if (mHasAuraFX != null)
        {
            FApp.PrefabPool.ReleaseObject(mHasAuraFX);
            mHasAuraFX = null;
        }

        if (mHasAuraDiagonalFX != null)
        {
            FApp.PrefabPool.ReleaseObject(mHasAuraDiagonalFX);
            mHasAuraDiagonalFX = null;
        }
    }

    protected void UpdateHasAuraFXPosition(Vector3 adjustedVisualPosition)
    {
        if (mHasAuraFX != null)
        {
            if (mHasAuraFX.activeInHierarchy == true)
            {
                mHasAuraFX.transform.position = adjustedVisualPosition + (Vector3.forward * FVisWorld.cVisualCenterOffset.z);
            }
        }

        if (mHasAuraDiagonalFX != null)
        {
            if (mHasAuraDiagonalFX.activeInHierarchy == true)
            {
                mHasAuraDiagonalFX.transform.position = adjustedVisualPosition + (Vector3.forward * FVisWorld.cVisualCenterOffset.z);
            }
        }
    }

    /// <summary>
    /// Points the received-aura indicator at the first aura provider while the unit is idle. An
    /// orthogonally adjacent giver (|dx|+|dz| of 1) uses the straight object, and any other offset
    /// uses the diagonal one. The chosen object is rotated by the negated table angle and the other
    /// is deactivated.
    /// </summary>
    public void UpdateHasAuraRotation()
    {
        if (GetIsIdle() == false)
            return;

        if (HasAura == false)
            return;

        if (SimUnit == null || SimUnit.AuraProviders == null)
            return;

        if (SimUnit.AuraProviders.Count <= 0)
            return;

        FVisUnit giverUnit = VisWorld.GetVisUnit(SimUnit.AuraProviders[0].ID);
        if (giverUnit == null) 
            return;

        bool doDiagonal = false;

        FPoint2 diff = giverUnit.GetTilePosition() - this.GetTilePosition();

        if (Math.Abs(diff.x) + Math.Abs(diff.z) != 1)
            doDiagonal = true;

        // Angles indexed by the giver's tile offset, with rows for dx from -1 to 1 and columns for
        // dz from -1 to 1.
        float[] auraRotations = new float[]
		{
			225.0f, 180.0f, 135.0f, 
			270.0f, 0, 90.0f, 
			315.0f, 0, 45.0f
		};

        // For example, dx 1 and dz 0 gives index 7 and an angle of 0, while dx 0 and dz 1 gives
        // index 5 and 90.
        int index = (diff.x + 1) * 3 + (diff.z + 1);

        //it shouldnt happen, but, just in case if something wrong with diff
        if (index < 0 || index >= auraRotations.Length)
            return;

        float rotation = auraRotations[index];

        if (doDiagonal)
        {
            mHasAuraDiagonalFX.transform.localRotation = Quaternion.Euler(0f, -rotation, 0f);
            mHasAuraFX.SetActive(false);
            if (mHasAuraDiagonalFX.activeInHierarchy == false)
                mHasAuraDiagonalFX.SetActive(true);
        }
        else
        {
            mHasAuraFX.transform.localRotation = Quaternion.Euler(0f, -rotation, 0f);
            mHasAuraDiagonalFX.SetActive(false);
            if (mHasAuraFX.activeInHierarchy == false)
                mHasAuraFX.SetActive(true);
        }
    }

    /// <summary>
    /// Creates and activates both indicators; UpdateHasAuraRotation then keeps only the one
    /// matching the giver's direction.
    /// </summary>
    public void TurnOnHasAuraFX(Vector3 adjustedVisualPosition)
    {
        if (mHasAuraFX == null)
        {
            CreateHasAuraFX(adjustedVisualPosition);
            if (mHasAuraFX == null)
                return;
        }

        if (mHasAuraDiagonalFX == null)
        {
            CreateHasAuraDiagonalFX(adjustedVisualPosition);
            if (mHasAuraDiagonalFX == null)
                return;
        }

        if (mHasAuraFX.activeInHierarchy == false)
            mHasAuraFX.SetActive(true);

        if (mHasAuraDiagonalFX.activeInHierarchy == false)
            mHasAuraDiagonalFX.SetActive(true);

        UpdateHasAuraFXPosition(adjustedVisualPosition);
    }

    public void TurnOffHasAuraFX()
    {
        if (mHasAuraFX != null)
        {
            mHasAuraFX.SetActive(false);
        }

        if (mHasAuraDiagonalFX != null)
        {
            mHasAuraDiagonalFX.SetActive(false);
        }
    }

    /// <summary>
    /// Unlike the other effects, the give-aura indicator is activated as soon as it is created.
    /// </summary>
    public void CreateGivesAuraFX(Vector3 adjustedVisualPosition)
    {
        if (mGivesAuraFX != null)
            return;

        mGivesAuraFX = FApp.PrefabPool.GetObject("FXGivesAura");
        if (mGivesAuraFX != null)
        {
            mGivesAuraFX.transform.position = adjustedVisualPosition + (Vector3.forward * FVisWorld.cVisualCenterOffset.z);

            mGivesAuraFX.transform.parent = FApp.VisWorld.transform;
            mGivesAuraFX.SetMaterialColorRecursive("_Xform1", PlayerColor);
            mGivesAuraFX.SetMaterialColorRecursive("_Xform2", PlayerColor);
            mGivesAuraFX.SetMaterialColorRecursive("_Xform3", PlayerColorB);

            mGivesAuraFX.SetActive(true);
        }
    }

    protected void ReleaseGivesAuraFX()
    {
        if (mGivesAuraFX != null)
        {
            FApp.PrefabPool.ReleaseObject(mGivesAuraFX);
            mGivesAuraFX = null;
        }
    }

    protected void UpdateGivesAuraFXPosition(Vector3 adjustedVisualPosition)
    {
        if (mGivesAuraFX != null)
        {
            if (mGivesAuraFX.activeInHierarchy == true)
            {
                mGivesAuraFX.transform.position = adjustedVisualPosition + (Vector3.forward * FVisWorld.cVisualCenterOffset.z);
            }
        }
    }

    /// <summary>
    /// Creates the give-aura indicator if needed, activates it and moves it to the anchor.
    /// </summary>
    public void TurnOnGivesAuraFX(Vector3 adjustedVisualPosition)
    {
        if (mGivesAuraFX == null)
        {
            CreateGivesAuraFX(adjustedVisualPosition);
            if (mGivesAuraFX == null)
                return;
        }

        if (mGivesAuraFX.activeInHierarchy == false)
            mGivesAuraFX.SetActive(true);

        UpdateGivesAuraFXPosition(adjustedVisualPosition);
    }

    public void TurnOffGivesAuraFX()
    {
        if (mGivesAuraFX != null)
        {
            mGivesAuraFX.SetActive(false);
        }
    }

    /// <summary>
    /// Stun uses two objects: one at the unit's feet and one at VisualHead. Each is created only if
    /// missing.
    /// </summary>
    public void CreateStunnedFX(Vector3 adjustedVisualPosition)
    {
        if (mStunnedFX == null)
        {
            mStunnedFX = FApp.PrefabPool.GetObject("FXStunned");
            if (mStunnedFX != null)
            {
                mStunnedFX.transform.position = adjustedVisualPosition + (Vector3.forward * FVisWorld.cVisualCenterOffset.z);

                mStunnedFX.transform.parent = FApp.VisWorld.transform;
                mStunnedFX.SetActive(false);
            }
        }

        if (mStunnedHeadFX == null)
        {
            mStunnedHeadFX = FApp.PrefabPool.GetObject("FXStunnedHead");
            if (mStunnedHeadFX != null)
            {
                mStunnedHeadFX.transform.position = VisualHead;

                mStunnedHeadFX.transform.parent = FApp.VisWorld.transform;
                mStunnedHeadFX.SetActive(false);
            }
        }
    }

    protected void ReleaseStunnedFX()
    {
        if(mStunnedFX != null)
        {
            FApp.PrefabPool.ReleaseObject(mStunnedFX);
            mStunnedFX = null;
        }

        if(mStunnedHeadFX != null)
        {
            FApp.PrefabPool.ReleaseObject(mStunnedHeadFX);
            mStunnedHeadFX = null;
        }
    }

    protected void UpdateStunnedFXPosition(Vector3 adjustedVisualPosition)
    {
        if (mStunnedFX != null)
        {
            if (mStunnedFX.activeInHierarchy == true)
            {
                mStunnedFX.transform.position = adjustedVisualPosition + (Vector3.forward * FVisWorld.cVisualCenterOffset.z);
            }
        }

        if (mStunnedHeadFX != null)
        {
            if (mStunnedHeadFX.activeInHierarchy == true)
            {
                mStunnedHeadFX.transform.position = VisualHead;
            }
        }
    }

    /// <summary>
    /// Recreates them when either is missing and gives up if either still is.
    /// </summary>
    public void TurnOnStunnedFX(Vector3 adjustedVisualPosition)
    {
        if (mStunnedFX == null || mStunnedHeadFX == null)
        {
            CreateStunnedFX(adjustedVisualPosition);
            if (mStunnedFX == null || mStunnedHeadFX == null)
                return;
        }

        if (mStunnedFX.activeInHierarchy == false)
            mStunnedFX.SetActive(true);
        if (mStunnedHeadFX.activeInHierarchy == false)
            mStunnedHeadFX.SetActive(true);

        UpdateStunnedFXPosition(adjustedVisualPosition);
    }

    public void TurnOffStunnedFX()
    {
        if (mStunnedFX != null)
        {
            mStunnedFX.SetActive(false);
        }

        if (mStunnedHeadFX != null)
        {
            mStunnedHeadFX.SetActive(false);
        }
    }

    /// <summary>
    /// Poison sits at Center rather than at the anchor, and follows it while active.
    /// </summary>
    public void CreatePoisonFX(Vector3 adjustedVisualPosition)
    {
        if (mPoisonFX != null)
            return;

        mPoisonFX = FApp.PrefabPool.GetObject("FXPoison");
        if (mPoisonFX != null)
        {
            mPoisonFX.transform.position = Center;

            mPoisonFX.transform.parent = FApp.VisWorld.transform;
            mPoisonFX.SetActive(false);
        }
    }

    protected void ReleasePoisonFX()
    {
        if (mPoisonFX != null)
        {
            FApp.PrefabPool.ReleaseObject(mPoisonFX);
            mPoisonFX = null;
        }
    }

    protected void UpdatePoisonFXPosition(Vector3 adjustedVisualPosition)
    {
        if (mPoisonFX != null)
        {
            if (mPoisonFX.activeInHierarchy == true)
            {
                mPoisonFX.transform.position = Center;
            }
        }
    }

    /// <summary>
    /// Besides the effect object, it tints the unit green through the additive tint.
    /// </summary>
    public void TurnOnPoisonFX(Vector3 adjustedVisualPosition)
    {
        if (mPoisonFX == null)
        {
            CreatePoisonFX(adjustedVisualPosition);
            if (mPoisonFX == null)
                return;
        }

        if (mPoisonFX.activeInHierarchy == false)
            mPoisonFX.SetActive(true);

        AdditiveTintColor = new Color(0f, 0.3f, 0f, 0f);

        UpdatePoisonFXPosition(adjustedVisualPosition);
    }

    /// <summary>
    /// Turning poison off resets the additive tint to zero, whatever set it.
    /// </summary>
    public void TurnOffPoisonFX()
    {
        if (mPoisonFX != null)
        {
            mPoisonFX.SetActive(false);
        }

        AdditiveTintColor = new Color(0f, 0f, 0f, 0f);
    }

    public void CreateShieldFX(Vector3 adjustedVisualPosition)
    {
        if (mShieldFX != null)
            return;

        mShieldFX = FApp.PrefabPool.GetObject("FXShield");
        if (mShieldFX != null)
        {
            mShieldFX.transform.position = Center;

            mShieldFX.transform.parent = FApp.VisWorld.transform;
            mShieldFX.SetActive(false);
        }
    }

    protected void ReleaseShieldFX()
    {
        if (mShieldFX != null)
        {
            FApp.PrefabPool.ReleaseObject(mShieldFX);
            mShieldFX = null;
        }
    }

    /// <summary>
    /// Change detection uses the anchor, but the object is placed at Center. The cache updates only
    /// while the object is active, so a newly activated shield still moves on its first update.
    /// </summary>
    protected void UpdateShieldFXPosition(Vector3 adjustedVisualPosition)
    {
        if (FStage.HackVisUnitOptDisable || mLastShieldFXPos != adjustedVisualPosition)
        {
            if (mShieldFX != null)
            {
                if (mShieldFX.activeInHierarchy == true)
                {
                    mLastShieldFXPos = adjustedVisualPosition;
                    mShieldFX.transform.position = Center;
                }
            }
        }
    }

    public void TurnOnShieldFX(Vector3 adjustedVisualPosition)
    {
        if (mShieldFX == null)
        {
            CreateShieldFX(adjustedVisualPosition);
            if (mShieldFX == null)
                return;
        }

        if (mShieldFX.activeInHierarchy == false)
            mShieldFX.SetActive(true);

        UpdateShieldFXPosition(adjustedVisualPosition);
    }

    public void TurnOffShieldFX()
    {
        if (mShieldFX != null)
        {
            mShieldFX.SetActive(false);
        }
    }

    /// <summary>
    /// Veil effect at the anchor. Its position update skips unchanged anchors in the same way as
    /// the shield.
    /// </summary>
    public void CreateVeiledFX(Vector3 adjustedVisualPosition)
    {
        if (mVeiledFX != null)
            return;

        mVeiledFX = FApp.PrefabPool.GetObject("FXVeiled");
        if (mVeiledFX != null)
        {
            mVeiledFX.transform.position = adjustedVisualPosition + (Vector3.forward * FVisWorld.cVisualCenterOffset.z);

            mVeiledFX.transform.parent = FApp.VisWorld.transform;
            mVeiledFX.SetActive(false);
        }
    }

    protected void ReleaseVeiledFX()
    {
        if (mVeiledFX != null)
        {
            FApp.PrefabPool.ReleaseObject(mVeiledFX);
            mVeiledFX = null;
        }
    }

    protected void UpdateVeiledFXPosition(Vector3 adjustedVisualPosition)
    {
        if (FStage.HackVisUnitOptDisable || mLastVeiledFXPos != adjustedVisualPosition)
        {
            if (mVeiledFX != null)
            {
                if (mVeiledFX.activeInHierarchy == true)
                {
                    mLastVeiledFXPos = adjustedVisualPosition;
                    mVeiledFX.transform.position = adjustedVisualPosition + (Vector3.forward * FVisWorld.cVisualCenterOffset.z);
                }
            }
        }
    }

    public void TurnOnVeiledFX(Vector3 adjustedVisualPosition)
    {
        if (mVeiledFX == null)
        {
            CreateVeiledFX(adjustedVisualPosition);
            if (mVeiledFX == null)
                return;
        }

        if (mVeiledFX.activeInHierarchy == false)
            mVeiledFX.SetActive(true);

        UpdateVeiledFXPosition(adjustedVisualPosition);
    }

    public void TurnOffVeiledFX()
    {
        if (mVeiledFX != null)
        {
            mVeiledFX.SetActive(false);
        }
    }

    /// <summary>
    /// Speed buff effect. Like the generic buff and debuff effects, its Update method also switches
    /// it on.
    /// </summary>
    public void CreateSpeedBuffFX()
    {
        if (mSpeedBuffFX != null)
            return;

        mSpeedBuffFX = FApp.PrefabPool.GetObject("FXSpeedBuff");
        if (mSpeedBuffFX != null)
        {
            mSpeedBuffFX.transform.position = GetAdjustedVisualPosition() + (Vector3.forward * FVisWorld.cVisualCenterOffset.z);
            mSpeedBuffFX.transform.parent = FApp.VisWorld.transform;
            mSpeedBuffFX.SetActive(false);
        }
    }

    protected void ReleaseSpeedBuffFX()
    {
        if (mSpeedBuffFX != null)
        {
            FApp.PrefabPool.ReleaseObject(mSpeedBuffFX);
            mSpeedBuffFX = null;
        }
    }

    protected void UpdateSpeedBuffFXPosition()
    {
        if (mSpeedBuffFX == null || mSpeedBuffFX.activeInHierarchy == false)
            TurnOnSpeedBuffFX();

        if (mSpeedBuffFX != null)
        {
            mSpeedBuffFX.transform.position = GetAdjustedVisualPosition() + (Vector3.forward * FVisWorld.cVisualCenterOffset.z);
        }
    }

    public void TurnOnSpeedBuffFX()
    {
        CreateSpeedBuffFX();
        if (mSpeedBuffFX == null)
            return;

        mSpeedBuffFX.SetActive(true);
        UpdateSpeedBuffFXPosition();
    }

    public void TurnOffSpeedBuffFX()
    {
        if (mSpeedBuffFX != null)
        {
            mSpeedBuffFX.SetActive(false);
        }
    }

    public void CreateBuffFX()
    {
        if (mBuffedFX != null)
            return;

        mBuffedFX = FApp.PrefabPool.GetObject("FXBuffed");
        if (mBuffedFX != null)
        {
            mBuffedFX.transform.position = GetAdjustedVisualPosition();
            mBuffedFX.transform.parent = FApp.VisWorld.transform;
            mBuffedFX.SetActive(false);
        }
    }

    protected void ReleaseBuffFX()
    {
        if (mBuffedFX != null)
        {
            FApp.PrefabPool.ReleaseObject(mBuffedFX);
            mBuffedFX = null;
        }
    }

    /// <summary>
    /// Does nothing while the world disallows buff effects; otherwise it ensures the effect is on
    /// and places it at the anchor.
    /// </summary>
    protected void UpdateBuffFXPosition()
    {
        if(!VisWorld.AllowBuffFX)
            return;

        if (mBuffedFX == null || mBuffedFX.activeInHierarchy == false)
            TurnOnBuffFX();

        if (mBuffedFX != null)
        {
            mBuffedFX.transform.position = GetAdjustedVisualPosition();
        }
    }

    /// <summary>
    /// The object is created even when buff effects are disallowed, but it is activated only when
    /// allowed.
    /// </summary>
    public void TurnOnBuffFX()
    {
        CreateBuffFX();
        if (mBuffedFX == null)
            return;

        if(!VisWorld.AllowBuffFX)
            return;

        mBuffedFX.SetActive(true);
        UpdateBuffFXPosition();
    }

    public void TurnOffBuffFX()
    {
        if (mBuffedFX != null)
        {
            mBuffedFX.SetActive(false);
        }
    }

    public void CreateDeBuffFX()
    {
        if (mDeBuffedFX != null)
            return;

        mDeBuffedFX = FApp.PrefabPool.GetObject("FXDeBuffed");
        if (mDeBuffedFX != null)
        {
            mDeBuffedFX.transform.position = GetAdjustedVisualPosition();
            mDeBuffedFX.transform.parent = FApp.VisWorld.transform;
            mDeBuffedFX.SetActive(false);
        }
    }

    protected void ReleaseDeBuffFX()
    {
        if (mDeBuffedFX != null)
        {
            FApp.PrefabPool.ReleaseObject(mDeBuffedFX);
            mDeBuffedFX = null;
        }
    }

    protected void UpdateDeBuffFXPosition()
    {
        if(!VisWorld.AllowDebuffFX)
            return;

        if (mDeBuffedFX == null || mDeBuffedFX.activeInHierarchy == false)
            TurnOnDeBuffFX();

        if (mDeBuffedFX != null)
        {
            mDeBuffedFX.transform.position = GetAdjustedVisualPosition();
        }
    }

    /// <summary>
    /// Same gate as the buff effect, using the world's debuff setting.
    /// </summary>
    public void TurnOnDeBuffFX()
    {
        CreateDeBuffFX();
        if (mDeBuffedFX == null)
            return;

        if(!VisWorld.AllowDebuffFX)
            return;

        mDeBuffedFX.SetActive(true);
        UpdateDeBuffFXPosition();
    }

    public void TurnOffDeBuffFX()
    {
        if (mDeBuffedFX != null)
        {
            mDeBuffedFX.SetActive(false);
        }
    }

    public Vector3 GetScreenPosition()
    {
        return FApp.VisWorld.GetScreenPosition(Position);
    }

    public Vector3 GetCenterScreenPosition()
    {
        return FApp.VisWorld.GetScreenPosition(Center);
    }

    public void ReleaseStuff()
    {
        ReleaseGO();
    }

    /// <summary>
    /// Builds or reuses the floating stats node for attackable units whose client info does not
    /// hide stats. The drag node docks below it, the health and armor icons dock to its left and
    /// the damage icon to its right, all 52 pixels lower. A forced sync then fills every label and
    /// picks the glows.
    /// </summary>
    protected void CreateStatsNode()
    {
        if (mProtoUnit == null)
            return;

        if (ClientInfo.HideStats == true)
            return;

        if (IsTag("Attackable") == false)
            return;

        if (mStatsNode == null)
            mStatsNode = new FNode("StatsNode" + ToString());

        mStatsNode.SetParent(FApp.VisWorld.RenderStage);
        mStatsNode.DockInside(FApp.VisWorld.RenderStage, InnerDock.Center, cStatsNodeSize, cStatsNodeOffset);

        if (mDragNode == null)
            mDragNode = new FNode("DragNode" + LogName);

        mDragNode.SetParent(mStatsNode);
        mDragNode.DockOutside(mStatsNode, OuterDock.Bottom, cDragNodeSize, cDragNodeOffset);

        if (mDragSprite == null)
        {
            mDragSprite = new FSprite(cDefaultDragSprite);
        }
        mDragSprite.SetParent(mDragNode);
        mDragSprite.ExpandToFill(mDragNode, 0f, 0f);

        if (mDragText == null)
            mDragText = new FLabel("DefaultStyleStroke", string.Empty, 48f, true, true, false);
        mDragText.SetParent(mDragNode);
        mDragText.DockInside(mDragNode, InnerDock.Center, cDragNodeTextSize, 0f, 0f);

        float deltaY = -52f;

        if (mHealthNode == null)
            mHealthNode = new FNode("HealthNode");

        mHealthNode.SetParent(mStatsNode);
        mHealthNode.DockOutside(mStatsNode, OuterDock.Left, cStatsNodeIconSize, 0f, deltaY);

        if (mHealthBackground == null)
        {
            mHealthBackground = new FSprite("HealthBackground", "IconHeart.48.png");
        }
        mHealthBackground.SetParent(mHealthNode);
        mHealthBackground.ExpandToFill(mHealthNode, 0f, 0f);

        if (mHealthText == null)
            mHealthText = new FLabel("HUDNumbers", string.Empty, 36f, true, true, false);
        mHealthText.SetParent(mHealthNode);
        mHealthText.Text = Hitpoints.ToString();
        mHealthText.DockInside(mHealthNode, InnerDock.Center, cStatsNodeIconSize, 0f, -2f);

        if (mArmorNode == null)
            mArmorNode = new FNode("ArmorNode");

        mArmorNode.SetParent(mStatsNode);
        mArmorNode.DockOutside(mStatsNode, OuterDock.Left, cStatsNodeIconSize, 0f, deltaY);

        if (mArmorBackground == null)
        {
            mArmorBackground = new FSprite("ArmorBackground", "IconArmor.48.png");
        }
        mArmorBackground.SetParent(mArmorNode);
        mArmorBackground.ExpandToFill(mArmorNode, 0f, 0f);

        if (mArmorText == null)
            mArmorText = new FLabel("HUDNumbers", string.Empty, 36f, true, true, false);
        mArmorText.SetParent(mArmorNode);
        mArmorText.Text = Armor.ToString();
        mArmorText.DockInside(mArmorNode, InnerDock.Center, cStatsNodeIconSize, 0f, -2f);

        if (mDamageNode == null)
            mDamageNode = new FNode("DamageNode");

        mDamageNode.SetParent(mStatsNode);
        mDamageNode.DockOutside(mStatsNode, OuterDock.Right, cStatsNodeIconSize, 0f, deltaY);

        if (mDamageBackground == null)
        {
            mDamageBackground = new FSprite("DamageBackground", "IconDamage.48.png");
        }
        mDamageBackground.SetParent(mDamageNode);
        mDamageBackground.ExpandToFill(mDamageNode, 0f, 0f);

        if (mDamageText == null)
            mDamageText = new FLabel("HUDNumbers", string.Empty, 36f, true, true, false);
        mDamageText.SetParent(mDamageNode);
        mDamageText.Text = GetDamage().ToString();
        mDamageText.DockInside(mDamageNode, InnerDock.Center, cStatsNodeIconSize, 0f, -2f);

        SyncStatsNode(GetAdjustedVisualPosition(), true);
    }

    /// <summary>
    /// Keeps the stats node in step with the unit each frame. In order, it decides visibility and
    /// fades, repositions, redraws damage when its value or buff status changed, relayouts after
    /// glow changes, and then, only on flagged content changes or a forced update, redraws health
    /// and armor.
    /// </summary>
    public void SyncStatsNode(Vector3 adjustedVisualPosition, bool forceUpdate)
    {
        if (mStatsNode == null || mProtoUnit == null)
            return;

        // Any pending content change re-arms the timeout, so the node stays up for 2 seconds after
        // each change.
        if ((FApp.PlayerData.AlwaysShowUnitStats == false) && mUpdateStatsNodeContents == true)
            mStatsTimer = cStatsTimeout;

        // stats node visible?
        bool showStats = true;

        // Hidden UI hides it. A selected unit always shows stats. An unselected KO unit shows them
        // only during a drag preview, and other unselected units hide them once the timer runs
        // out, unless a drag preview, a crystal tag, TurnOnStats or the world forces them.
        if (HideUIElements || VisWorld.HideUnitStats)
        {
            showStats = false;
        }
        else
        {
            if (Selected == false)
            {
                if (IsKO == true && mDragNode.Visible == false)
                    showStats = false;
                // control point hack, hopefully fixes last frame hit points don't match
                else if (FApp.PlayerData.AlwaysShowUnitStats == false && mDragNode.Visible == false && mStatsTimer < Mathf.Epsilon
                    && mPerfHackIsCrystal == false && mStatsOn == false && VisWorld.ForceUnitStats == false)
                    showStats = false;
            }
        }

        // Acts only on transitions. Showing cancels any running tweens, including a fade-out, and
        // fades to full alpha in 0.12 seconds. Hiding fades out over 0.08 seconds and then hides
        // the node and clears the fade flag. While a fade-out runs, further hide requests are
        // ignored.
        if (showStats != mStatsNode.Visible)
        {
            if (!mStatsFadeStarted || showStats)
            {
                mStatsNode.RemoveAllActions();
                if (showStats == true)
                {
                    mStatsNode.Visible = true;
                    mStatsNode.AddAction(new FEntityActionTweenPropertyToFloat(0.12f, "Alpha", 1.0f));
                }
                else if (mStatsNode.Visible == true)
                {
                    mStatsFadeStarted = true;
                    mStatsNode.AddAction(new FEntityActionSequence(
                        new FEntityActionTweenPropertyToFloat(0.08f, "Alpha", 0.0f),
                        new FEntityActionCallMethod( delegate()
                        {
                            mStatsNode.Visible = false;
                            mStatsFadeStarted = false;
                        },false)
                    ));
                }
            }
        }

        // PERF HACK
        if (Time.frameCount - mStatsLastFrameShown > 1)
        {
            // After at least one frame without showing, the cached position is cleared so
            // UpdateStatsNodePosition cannot skip the next reposition.
            mLastStatsNodePosition = Vector3.zero;
        }
        
        if (showStats)
        {
            mStatsLastFrameShown = Time.frameCount;
        }

        // stats node position
        UpdateStatsNodePosition(adjustedVisualPosition);

        // damage node
        // HACK: perf, only update label when required
        FSimBuffStatus buffStatus;
        // Damage includes the player's bonus; the buff status compares it with the proto's base
        // damage.
        int damage = GetDamageWithBuff(out buffStatus);

        // This block does not wait for the contents flag, because damage changes through the
        // player's bonus without any setter on this unit.
        if (damage != mLastStatsNodeDamage || mLastFSimBuffStatus != buffStatus || forceUpdate)
        {
            mLastFSimBuffStatus = buffStatus;
            mLastStatsNodeDamage = damage;

            // The damage icon needs a sim unit with a damage spell, some damage or base damage,
            // and no KO.
            if (SimUnit != null && SimUnit.GetHasDamageSpell() && (damage > 0 || mProtoUnit.BaseDamage > 0) && !IsKO)
                mDamageNode.Visible = true;
            else
                mDamageNode.Visible = false;

            mDamageText.Text = damage.ToString();
            mDamageText.Color = (buffStatus == FSimBuffStatus.Debuffed) ? FUI.Colors.UIWorseStat :
                ((buffStatus == FSimBuffStatus.Buffed) ? FUI.Colors.UIBetterStat : Color.white);

            // Buffed and debuffed glows are mutually exclusive; whichever does not apply is
            // destroyed.
            if (buffStatus == FSimBuffStatus.Buffed)
                CreateDamageBuffFX();
            else
                DestroyDamageBuffFX();

            if (buffStatus == FSimBuffStatus.Debuffed)
                CreateDamageDebuffFX();
            else
                DestroyDamageDebuffFX();
        }

        // A glow was added or removed, so the node is relaid out to fit it.
        if (mStatsFXChanged)
        {
            mStatsFXChanged = false;

            // HACK: force update node position when fx created so pivot can update
            UpdateStatsNodePosition(adjustedVisualPosition, true);
        }

        // contents of stats nodes not changed
        if (mUpdateStatsNodeContents == false && forceUpdate == false)
            return;

        // The flag is cleared before redrawing. The health icon is hidden for world-owned units at
        // full health unless client info forces stats, hidden for KO units, and shown otherwise.
        mUpdateStatsNodeContents = false;

        // health node
        if (VisPlayer != null && VisPlayer.IsWorld && Hitpoints >= MaximumHitpoints && !ClientInfo.ForceStats)
            mHealthNode.Visible = false;
        else if (IsKO)
            mHealthNode.Visible = false;
        else
            mHealthNode.Visible = true;

        // PERF: HACK
        if (Hitpoints != mLastStatsNodeHitpoints || mLastStatsNodeMaxHitpoints != MaximumHitpoints || forceUpdate)
        {
            // Redrawn only when current or maximum hitpoints changed, or on a forced update.
            mLastStatsNodeMaxHitpoints = MaximumHitpoints;
            mLastStatsNodeHitpoints = Hitpoints;

            mHealthText.Text = Hitpoints.ToString();

            // A raised maximum counts as buffed and a lowered one as debuffed; for example, proto
            // 10 and current maximum 12 is buffed. The label turns to the better colour when
            // hitpoints exceed the proto maximum. Crystals skip both and stay normal.
            FSimBuffStatus bs = FSimBuffStatus.Normal;
            if (mPerfHackIsCrystal == false)
            {
                if (MaximumHitpoints < mProtoUnit.MaximumHitpoints)
                    bs = FSimBuffStatus.Debuffed;
                else if (MaximumHitpoints > mProtoUnit.MaximumHitpoints)
                    bs = FSimBuffStatus.Buffed;

                if (Hitpoints > mProtoUnit.MaximumHitpoints)
                {
                    mHealthText.Color = FUI.Colors.UIBetterStat;
                }
                else
                    mHealthText.Color = Color.white;
            }

            if (bs == FSimBuffStatus.Buffed)
            {
                DestroyHealthDebuffFX();
                CreateHealthBuffFX();
            }
            else if (bs == FSimBuffStatus.Debuffed)
            {
                DestroyHealthBuffFX();
                CreateHealthDebuffFX();
            }
            else
            {
                DestroyHealthBuffFX();
                DestroyHealthDebuffFX();
            }
        }

        // armor node
        // PERF: HACK
        if (mLastStatsNodeArmor != Armor || mLastStatsNodeMaxArmor != MaximumArmor || forceUpdate || ForceArmorUpdate)
        {
            // The one-shot request is cleared here. The armor icon shows while the proto has armor
            // or any armor exists, and never for KO units.
            ForceArmorUpdate = false;
            mLastStatsNodeArmor = Armor;
            mLastStatsNodeMaxArmor = MaximumArmor;

            if ((mProtoUnit.HasArmor || Armor > 0 || MaximumArmor > 0) && !IsKO)
                mArmorNode.Visible = true;
            else
                mArmorNode.Visible = false;

            mArmorText.Text = Armor.ToString();

            // Debuffed only for units whose proto has armor and whose maximum fell below it; a
            // maximum above proto armor is buffed. For example, proto armor 2 with a maximum of 3
            // is buffed.
            FSimBuffStatus bs = FSimBuffStatus.Normal;
            if (mProtoUnit.HasArmor && MaximumArmor < mProtoUnit.Armor)
            {
                bs = FSimBuffStatus.Debuffed;
            }
            else if (MaximumArmor > mProtoUnit.Armor)
            {
                bs = FSimBuffStatus.Buffed;
            }

            if (bs == FSimBuffStatus.Buffed)
            {
                mArmorText.Color = FUI.Colors.UIBetterStat;
                DestroyArmorDebuffFX();
                CreateArmorBuffFX();
            }
            else if (bs == FSimBuffStatus.Debuffed)
            {
                mArmorText.Color = FUI.Colors.UIWorseStat;
                DestroyArmorBuffFX();
                CreateArmorDebuffFX();
            }
            else
            {
                mArmorText.Color = Color.white;
                DestroyArmorDebuffFX();
                DestroyArmorBuffFX();
            }
        }

        // Health and armor glows may have changed after the first relayout check, so it is checked
        // again.
        if (mStatsFXChanged)
        {
            mStatsFXChanged = false;

            // HACK: force update node position when fx created so pivot can update
            UpdateStatsNodePosition(adjustedVisualPosition, true);
        }
    }

    /// <summary>
    /// Shows a named sprite in the drag preview instead of text, docked at the bottom and sized by
    /// scale; it needs a drag node and a sprite name.
    /// </summary>
    public void TurnOnCustomDragSprite(string customDragSprite, float scale)
    {
        if (mDragNode == null)
            return;

        if (string.IsNullOrEmpty(customDragSprite))
            return;

        mDragSprite.SetSprite(customDragSprite);
        mDragSprite.Visible = true;
        mDragNode.Visible = true;
        mDragText.Visible = false;

        if (Position.y > 3)
            Futile.HackTempororyLastStage = mStatsNode.Stage;

        mDragSprite.DockInside(mDragNode, InnerDock.Bottom, cDragNodeSize * scale, Vector2.zero);
    }

    /// <summary>
    /// Previews a pending change under the stats node. There is nothing to show without a change or
    /// a KO conversion. A hit that would take an unshielded unit to zero hitpoints shows the
    /// default sprite, and a KO conversion shows the phantom sprite and forces a stats refresh.
    /// Otherwise the text shows the summed change: shield lost for shielded units, damage for
    /// negative totals and heal for zero or positive ones.
    /// </summary>
    public void TurnOnDragNode(int hitpointChange, int armorChange, bool convertKO)
    {
        if (mDragNode == null)
            return;

        if (hitpointChange == 0 && armorChange == 0 && !convertKO)
            return;

        bool convertedToKO = false;
        if (!IsShielded && Hitpoints + hitpointChange <= 0)
        {
            convertedToKO = true;
        }

        // For example, hitpoints -2 and armor -1 give -3, which is formatted into the damage text.
        int total = hitpointChange + armorChange;
        if (convertKO)
        {
            TurnOnCustomDragSprite("IconPhantom.64.png", 1f);
            ForceStatNodeUpdate();
        }
        else if (convertedToKO)
        {
            TurnOnCustomDragSprite(cDefaultDragSprite, 1f);
        }
        else
        {
            mDragSprite.Visible = false;
        }

        if (mDragText != null)
        {
            if (convertedToKO || convertKO)
            {
                mDragText.Visible = false;
            }
            else
            {
                if (total < 0)
                {
                    if (IsShielded)
                    {
                        mDragText.Visible = true;
                        mDragText.Text = FLoc.GetString("UnitState.ShieldLost");
                    }
                    else
                    {
                        mDragText.Visible = true;
                        mDragText.Text = FLoc.Format("PageGame.DragDamage", total.ToString());
                    }
                }
                else
                {
                    mDragText.Visible = true;
                    mDragText.Text = FLoc.Format("PageGame.DragHeal", total.ToString());
                }

            }

            //HACK - make sure this is getting removed
            if (Position.z > 3)
                Futile.HackTempororyLastStage = mStatsNode.Stage;

            //PERF
            if (!mDragTextHistory.ContainsKey(mDragText.Text))
            {
                // Counted only the first time each distinct preview text appears.
                FFont.DF_GlobalCounter++;
                mDragTextHistory[mDragText.Text] = true;
            }
        }

        mDragNode.Visible = true;
    }

    /// <summary>
    /// Hides the preview and clears the temporary stage the preview may have set.
    /// </summary>
    public void TurnOffDragNode()
    {
        if (mDragNode == null)
            return;

        mDragNode.Visible = false;
        Futile.HackTempororyLastStage = null;
    }

    // INPUT
    public bool IsControllable()
    {
        // Every unit reports as controllable and selectable; Select only records the flag.
        return true;
    }

    public bool CanSelect()
    {
        return true;
    }

    public void Select(bool v)
    {
        Selected = v;
    }

    /// <summary>
    /// Base damage plus the owning player's bonus, floored at zero; base 2 with bonus -3 gives 0.
    /// VisPlayer must exist.
    /// </summary>
    public int GetDamage()
    {
        int attackValue = BaseDamage + VisPlayer.BaseDamageBonus;
        if (attackValue < 0)
            return 0;
        return attackValue;
    }

    /// <summary>
    /// Damage plus its buff status against the proto's base damage; Normal without a proto.
    /// </summary>
    public int GetDamageWithBuff(out FSimBuffStatus buffStatus)
    {
        int attackValue = GetDamage();
        buffStatus = FSimBuffStatus.Normal;

        if (mProtoUnit != null)
        {
            if (attackValue > mProtoUnit.BaseDamage)
                buffStatus = FSimBuffStatus.Buffed;
            else if (attackValue < mProtoUnit.BaseDamage)
                buffStatus = FSimBuffStatus.Debuffed;
        }
        return attackValue;
    }

    /// <summary>
    /// Same comparison as GetDamageWithBuff, without returning the damage.
    /// </summary>
    public FSimBuffStatus GetDamageBuffStatus()
    {
        FSimBuffStatus buffStatus = FSimBuffStatus.Normal;
        if (mProtoUnit != null)
        {
            int attackValue = GetDamage();
            int defaultValue = mProtoUnit.BaseDamage;

            if (attackValue > defaultValue)
                buffStatus = FSimBuffStatus.Buffed;
            else if (attackValue < defaultValue)
                buffStatus = FSimBuffStatus.Debuffed;
        }
        return buffStatus;
    }

    /// <summary>
    /// Damage number over the unit's centre, jittered up to 48 pixels sideways and raised 32.
    /// Critical hits use the crit format with the multiplier, and zero damage shows nothing.
    /// </summary>
    public void FlyoffDamage(int damage, bool crit = false, Fix64 critMultiplier = default(Fix64))
    {
        if (damage == 0)
            return;

        string s;
        if (crit)
            s = FLoc.Format("DamageFormat.Crit", damage.ToString(), Fix64.RoundToFloatDisplay(critMultiplier));
        else
            s = damage.ToString();

        int textSize = 48;
        Vector3 screenPos = GetCenterScreenPosition();
        screenPos.x += FRandom.Generic.RangeInt(-textSize, textSize);
        screenPos.y += 32;

        FApp.PageVisWorld.FlyoffDamage("DefaultStyleStroke", textSize, s, cDamageTextColor, screenPos, 0);
    }

    /// <summary>
    /// Heal number rising from near the unit's feet to 128 to 200 pixels above, in heal colour;
    /// zero amounts are shown too.
    /// </summary>
    public void FlyoffHeal(int amount)
    {
        int textSize = 48;
        Vector3 screenPos = GetScreenPosition();
        screenPos.x += -textSize + FRandom.Generic.RangeInt(0, 64);
        screenPos.y += 32;
        Vector3 dest = new Vector3(screenPos.x, screenPos.y + 128 + FRandom.Generic.RangeInt(0, 72), screenPos.z);
        FApp.PageVisWorld.FlyoffString("DefaultStyleStroke", textSize, amount.ToString(), cHealTextColor, screenPos, dest, 1.75f, 0f);
    }

    /// <summary>
    /// Status text rising from the unit, shown for 1.2 seconds after a short delay.
    /// </summary>
    public void FlyoffText(string text, Color textColor)
    {
        int textSize = 48;
        Vector3 screenPos = GetScreenPosition();
        screenPos.y += 32;
        Vector3 dest = new Vector3(screenPos.x, screenPos.y + 128 + FRandom.Generic.RangeInt(0, textSize), screenPos.z);
        FApp.PageVisWorld.FlyoffString("DefaultStyleStroke", textSize, text, textColor, screenPos, dest, 1.2f, 0.25f);
    }

    /// <summary>
    /// Resource flyoff with the resource type's own text colour and icon; unknown types show
    /// nothing.
    /// </summary>
    public void FlyoffResource(string resourceName, string text, Color textColor)
    {
        FResourceType type = FApp.ResourceManager.GetType(resourceName);
        if (type == null)
            return;

        int textSize = 36;
        FApp.PageVisWorld.FlyoffString2("DefaultStyleStroke", textSize, text, type.FlyoffTextColor, GetScreenPosition(), type.Icon, Color.white);
    }

    // FANIM

    public void Pause(bool paused)
    {
        // Only running actions are paused; queued ones are untouched until promoted.
        for (int i = 0; i < mActionList.Count; ++i)
            mActionList[i].Pause(paused);
    }

    /// <summary>
    /// Running actions rescale their timing to the new game speed.
    /// </summary>
    public void PropagateGameSpeed(float oldGameSpeed, float newGameSpeed)
    {
        for (int i = 0; i < mActionList.Count; ++i)
            mActionList[i].PropagateGameSpeed(oldGameSpeed, newGameSpeed);
    }

    // Last action should call this
    public void FinishDeath()
    {
        // Returns every pooled effect and queues the unit for removal from the world; it does not
        // call ReleaseGO.
        ReleaseActionPointsFX();
        ReleaseRootedFX();
        ReleaseChargeFX();
        ReleaseHasAuraFX();
        ReleaseGivesAuraFX();
        ReleaseStunnedFX();
        ReleasePoisonFX();
        ReleaseShieldFX();
        ReleaseVeiledFX();
        ReleaseDeBuffFX();
        ReleaseBuffFX();
        ReleaseSpeedBuffFX();

        FApp.VisWorld.QueueVisUnitForRemoval(this);
    }

    /// <summary>
    /// Takes off the attachment on a bone. Tagged skinned attachments are detached first, and the
    /// last match is returned. Otherwise the last child of the named bone is unparented. Null when
    /// neither finds anything.
    /// </summary>
    public GameObject RemoveAttachedGameObject(string attachBone)
    {
        GameObject attachment = null;
        GameObject target = null;
        GameObject bone = null;

        var myGO = GO;
        if (myGO == null)
            return null;

        var trackers = myGO.GetComponentsInChildren<FSkeletonRemapTracker>();
        foreach (var tracker in trackers)
        {
            if (tracker.HasTag(attachBone))
            {
                var go = tracker.gameObject;
                tracker.Detach(myGO, FPhysicsLayers.GetLayerIndex(Layers.Gibs));
                attachment = go;
            }
        }

        if (attachment == null)
        {
            bone = myGO.FindFirstRecursive(attachBone);
            // childCount is never negative, so only the index check below rejects a bone with no
            // children.
            if (bone != null && bone.transform.childCount >= 0)
            {
                var childCount = bone.transform.childCount;
                var index = childCount - 1;
                if (index < 0)
                    return null;

                target = bone.transform.GetChild(index).gameObject;
                if (target != null)
                {
                    target.transform.parent = null;
                    attachment = target;
                }
            }
        }

        return attachment;
    }

    /// <summary>
    /// Attaches gear to the unit. A GO tree name takes priority: it is built with this unit's
    /// vanity suffix and skinned onto the skeleton when it has a skinned mesh, otherwise hung on
    /// the bone. A prefab name is first cloned only to see whether it is skinned, attached by name,
    /// and the clone destroyed.
    /// </summary>
    public GameObject AttachGameObject(string attachBone, string goTreeName, string prefabToLoad, bool skin, string remapTagName = null, List<string> destinationBones = null)
    {
        GameObject attachment = null;

        var myGO = GO;
        if (myGO == null)
            return null;

        if (goTreeName != string.Empty && goTreeName != null)
        {
            FVisGear visGear = new FVisGear();
            visGear.SimUnit = SimUnit;
            SetGearSuffix(visGear);
            FGOTreeInstance treeInstance = FGOTreeManager.Build(goTreeName, visGear, FRandom.Generic, Vector3.zero, 0, 0f);

            if (treeInstance == null)
                return null;

            attachment = treeInstance.Base;
            if (attachment.GetComponentInChildren<SkinnedMeshRenderer>() != null)
            {
                myGO.AddSkinnedAttachment(attachment, null, remapTagName, destinationBones);
            }
            else
            {
                myGO.AddAttachment(attachBone, attachment);
            }
        }
        else if (prefabToLoad != string.Empty && prefabToLoad != null)
        {
            // hack to find out if the prefab has a skinned mesh renderer
            GameObject prefab = FUtil.ClonePrefab(prefabToLoad, Vector3.zero);
            if (skin && prefab.GetComponentInChildren<SkinnedMeshRenderer>() != null)
            {
                attachment = myGO.AddSkinnedAttachment(prefabToLoad, null, remapTagName, destinationBones);
            }
            else
            {
                attachment = myGO.AddAttachment(attachBone, prefabToLoad, null);
            }

            if (prefab != null)
            {
                GameObject.Destroy(prefab);
            }
        }
        return attachment;
    }

    public void SetGearSuffix(FVisGear gear)
    {
        gear.SetVanitySuffix(VanitySuffix);
    }

    /// <summary>
    /// Any positive stun shows the stun text, restores included, then the stun effects follow the
    /// count.
    /// </summary>
    public void SetStunTurns(int v)
    {
        if (v > 0)
        {
            FlyoffText(FLoc.GetString("UnitState.Stunned.Notify"), Color.white);
        }

        mStunTurns = v;
        if (IsStunned)
            TurnOnStunnedFX(GetAdjustedVisualPosition());
        else
            TurnOffStunnedFX();
    }

    /// <summary>
    /// Same as stun, for the rooted text and effect.
    /// </summary>
    public void SetRootTurns(int v)
    {
        if (v > 0)
        {
            FlyoffText(FLoc.GetString("UnitState.Rooted.Notify"), Color.white);
        }

        mRootTurns = v;
        if (IsRooted)
            TurnOnRootedFX(GetAdjustedVisualPosition());
        else
            TurnOffRootedFX();
    }

    /// <summary>
    /// Charging also plays the unit's charge sound set each time a positive count is set.
    /// </summary>
    public void SetChargeTurns(int v)
    {
        if (v > 0)
        {
            FlyoffText(FLoc.GetString("UnitState.Charge.Notify"), Color.white);
        }

        mChargeTurns = v;
        if (IsCharge)
        {
            TurnOnChargeFX(GetAdjustedVisualPosition());
            PlaySoundSet(SoundSetProtoUnitName + ".ChargeBuff");
        }
        else
            TurnOffChargeFX();
    }

    /// <summary>
    /// No flyoff text; a positive count shows the aura indicator and plays the receive-aura sound.
    /// </summary>
    public void SetHasAuraCount(int v)
    {
        mHasAuraCount = v;
        if (HasAura)
        {
            TurnOnHasAuraFX(GetAdjustedVisualPosition());
            PlaySoundSet(SoundSetProtoUnitName + ".ReceivesAuraBuff");
        }
        else
            TurnOffHasAuraFX();
    }

    /// <summary>
    /// Returns without storing the count when the proto's aura distance is negative.
    /// </summary>
    public void SetGivesAuraCount(int v)
    {
        // HACK: guard against
        if (mProtoUnit != null && mProtoUnit.AuraDistance < 0)
            return;

        mGivesAuraCount = v;
        if (GivesAura)
        {
            // give aura effects don't have FX, just the sound
            PlaySoundSet(SoundSetProtoUnitName + ".GivesAuraBuff");
        }
    }

    /// <summary>
    /// Shows the poisoned text for positive values, toggles the poison effect and tint, and flags a
    /// stats redraw.
    /// </summary>
    public void SetPoison(int v)
    {
        if (v > 0)
        {
            FlyoffText(FLoc.GetString("UnitState.Poisoned.Notify"), Color.white);
        }

        mPoison = v;
        if (IsPoisoned)
            TurnOnPoisonFX(GetAdjustedVisualPosition());
        else
            TurnOffPoisonFX();

        mUpdateStatsNodeContents = true;
    }

    /// <summary>
    /// Unchanged values are ignored. Otherwise the running actions get the old and new maximum, and
    /// the labels are flagged.
    /// </summary>
    public void SetMaximumHitpoints(int v)
    {
        if (v == mMaximumHitpoints)
            return;

        int oldHP = mMaximumHitpoints;

        mMaximumHitpoints = v;
        mUpdateStatsNodeContents = true;

        for (int i = 0; i < mActionList.Count; ++i)
        {
            mActionList[i].OnMaximumHitpointsChange(oldHP, mMaximumHitpoints);
        }
    }

    /// <summary>
    /// Only stores the value; visuals pick it up on the next Update.
    /// </summary>
    public void SetActionPoints(int v)
    {
        if (v != mActionPoints)
        {
            mActionPoints = v;
        }
    }

    public void SetHideActionPoints(bool v)
    {
        mHideActionPoints = v;
    }

    /// <summary>
    /// Shows the shielded text when the value is positive and either changed or forced, and toggles
    /// the shield effect. Dropping from a positive value to zero spawns the outro object at Center
    /// with a fade lifespan.
    /// </summary>
    public void SetShield(int v, bool forceFlyoff = false)
    {
        if (v > 0)
        {
            if (forceFlyoff || v != mShield)
            {
                FlyoffText(FLoc.GetString("UnitState.Shielded.Notify"), Color.white);
            }
        }

        int oldShield = mShield;
        mShield = v;

        if (IsShielded)
            TurnOnShieldFX(GetAdjustedVisualPosition());
        else
            TurnOffShieldFX();

        // Play outro fx
        if (mShield <= 0 && oldShield > 0)
        {
            GameObject outroFx = FApp.PrefabPool.GetObject("FXShieldOutro");
            if (outroFx != null)
            {
                outroFx.transform.position = Center;

                outroFx.FadeLifespan(0.0f, 3f, 0.0f);
            }
        }

        mUpdateStatsNodeContents = true;
    }

    /// <summary>
    /// Toggles the veil effect and flags a stats redraw; no flyoff.
    /// </summary>
    public void SetVeiled(bool v)
    {
        mVeiled = v;

        if (IsVeiled)
            TurnOnVeiledFX(GetAdjustedVisualPosition());
        else
            TurnOffVeiledFX();

        mUpdateStatsNodeContents = true;
    }

    public void SwitchStats()
    {
        FlyoffText(FLoc.GetString("UnitState.SwitchStats.Notify"), Color.white);
    }

    /// <summary>
    /// Flyoff text keyed by the enum name. Points uses the singular key for exactly 1 and the
    /// plural key otherwise, and Critical and Smash use damage colour. Other types show nothing.
    /// </summary>
    public void Flyoff(FVisCommandFlyoff.FlyoffTypes flyoffType, int points)
    {
        switch (flyoffType)
        {
            case FVisCommandFlyoff.FlyoffTypes.Dodge:
                FlyoffText(FLoc.GetString("UnitState.Flyoff." + flyoffType.ToString()), Color.white);
                break;
            case FVisCommandFlyoff.FlyoffTypes.Points:
                if (points == 1)
                    FlyoffText(FLoc.Format("UnitState.Flyoff." + flyoffType.ToString() + ".Singular", points), Color.white);
                else
                    FlyoffText(FLoc.Format("UnitState.Flyoff." + flyoffType.ToString() + ".Plural", points), Color.white);
                break;
            case FVisCommandFlyoff.FlyoffTypes.Critical:
            case FVisCommandFlyoff.FlyoffTypes.Smash:
                FlyoffText(FLoc.Format("UnitState.Flyoff." + flyoffType.ToString(), points), cDamageTextColor);
                break;
        }
    }

    /// <summary>
    /// First instance with the given effect instance ID, or null.
    /// </summary>
    public FVisUnitBuffInstance GetBuffInstance(int instanceID)
    {
        for (int i = 0; i < mBuffInstances.Count; i++)
        {
            if (mBuffInstances[i].EffectInstanceID == instanceID)
                return mBuffInstances[i];
        }

        return null;
    }

    /// <summary>
    /// Removes every instance with the ID and releases its effects. Stepping back after each
    /// removal revisits the slot the next entry moved into.
    /// </summary>
    public void RemoveBuffInstances(int instanceID)
    {
        for (int i = 0; i < mBuffInstances.Count; i++)
        {
            if (mBuffInstances[i].EffectInstanceID == instanceID)
            {
                mBuffInstances[i].ReleaseFX();
                mBuffInstances.RemoveAt(i);
                mBuffInstanceVersion++;
                i--;
            }
        }
    }

    /// <summary>
    /// Drops instances whose effect instance no longer exists on the sim unit. Negative IDs are not
    /// tracked by the sim and are kept.
    /// </summary>
    public void ValidateBuffInstances()
    {
        FSimUnit su = this.SimUnit;
        if (su == null)
            return;

        for (int i = 0; i < mBuffInstances.Count; i++)
        {
            if (mBuffInstances[i].EffectInstanceID < 0)
                continue;

            if (!su.HasEffectInstance(mBuffInstances[i].EffectInstanceID))
            {
                mBuffInstances[i].ReleaseFX();
                mBuffInstances.RemoveAt(i);
                mBuffInstanceVersion++;
                i--;
            }
        }
    }

    /// <summary>
    /// Non-negative IDs already present are ignored; negative IDs are always added, so duplicates
    /// are possible for them.
    /// </summary>
    public void AddBuffInstance(int instanceID, string effectTag, string effectName)
    {
        // check if existing, do nothing

        FVisUnitBuffInstance bi = null;
        if (instanceID >= 0)
        {
            bi = GetBuffInstance(instanceID);
            if (bi != null)
                return;
        }

        bi = new FVisUnitBuffInstance();
        bi.SetData(instanceID, effectTag, effectName);
        mBuffInstances.Add(bi);
        mBuffInstanceVersion++;
    }

    /// <summary>
    /// Re-applies the stored statuses through their setters, so their effect objects are created
    /// again and their flyoffs shown. The tint is cleared before poison so the setter sees a change
    /// and writes the green tint to the current materials. The shield flyoff is forced because the
    /// value itself does not change.
    /// </summary>
    public void RestoreFX()
    {
        if (mRootTurns > 0)
            SetRootTurns(mRootTurns);
        if (mChargeTurns > 0)
            SetChargeTurns(mChargeTurns);
        if (mHasAuraCount > 0)
            SetHasAuraCount(mHasAuraCount);
        if (mGivesAuraCount > 0)
            SetGivesAuraCount(mGivesAuraCount);
        if (mStunTurns > 0)
            SetStunTurns(mStunTurns);
        if (mPoison > 0)
        {
            AdditiveTintColor = new Color(0f, 0f, 0f, 0f);
            SetPoison(mPoison);
        }
        if (mShield > 0)
        {
            SetShield(mShield, true);
        }
        if (mVeiled)
        {
            SetVeiled(mVeiled);
        }
    }

    /// <summary>
    /// Generic buff effect last applied by SyncBuffFX: 0 none, 1 speed, 10 buff, 100 debuff; -1
    /// matches none, so the next pass reapplies.
    /// </summary>
    private int mBuffStatus = -1;

    /// <summary>
    /// Chooses buff visuals. When the sim's effect instances or the local instance list changed,
    /// instances are validated and, per effect tag, only the newest is turned on; any active tag
    /// suppresses the generic effects. Otherwise stats are compared with the proto to pick one
    /// generic effect: none at zero hitpoints, then debuff, speed buff and buff in that order.
    /// </summary>
    public void SyncBuffFX()
    {
        if (mProtoUnit == null)
        {
            return;
        }

        if (FStage.HackBuffStatusOptDisable)
        {
            mBuffStatus = -1;
        }

        // PERF: HACK
        if (FStage.HackBuffStatusOptDisable || mLastEffectInstVer != mSimUnitFast.mEffectInstanceVersion || mLastBuffInstanceVer != mBuffInstanceVersion)
        {
            mLastEffectInstVer = mSimUnitFast.mEffectInstanceVersion;
            mBuffInstanceVersion = mLastBuffInstanceVer;
            ValidateBuffInstances();

            mActiveBuffInstanceTags.Clear();

            // Walks from the newest instance, so with A and C sharing a tag and B on another, C
            // and B turn on and A turns off.
            for (int i = mBuffInstances.Count - 1; i >= 0; i--)
            {
                if (mActiveBuffInstanceTags.Contains(mBuffInstances[i].EffectTag))
                    mBuffInstances[i].TurnOff();
                else
                {
                    mBuffInstances[i].TurnOn(this);
                    mActiveBuffInstanceTags.Add(mBuffInstances[i].EffectTag);
                }
            }

            if (mActiveBuffInstanceTags.Count > 0)
            {
                mBuffStatus = 0;
                TurnOffDeBuffFX();
                TurnOffBuffFX();
                TurnOffSpeedBuffFX();
                return;
            }
        }

        bool hasDeBuff = false;
        bool hasBuff = false;
        bool hasSpeedBuff = false;

        // Each stat is compared with its proto value. A lower minimum range or a higher maximum
        // range counts as a buff, a movement gain only as a speed buff, and lost armor only as a
        // debuff.
        if (BaseHeal < mProtoUnit.BaseHeal)
            hasDeBuff = true;
        else if (BaseHeal > mProtoUnit.BaseHeal)
            hasBuff = true;

        if (MaximumActionPoints < mProtoUnit.ActionPoints)
            hasDeBuff = true;
        else if (MaximumActionPoints > mProtoUnit.ActionPoints)
            hasBuff = true;

        if (mProtoUnit.Moveable)
        {
            if (MoveRange < mProtoUnit.MoveRange)
                hasDeBuff = true;
            else if (MoveRange > mProtoUnit.MoveRange)
                hasSpeedBuff = true;
        }

        if (mProtoUnit.HasArmor)
        {
            if (MaximumArmor < mProtoUnit.Armor)
                hasDeBuff = true;
        }

        if (MinimumRange < mProtoUnit.MinimumRange)
            hasBuff = true;
        else if (MinimumRange > mProtoUnit.MinimumRange)
            hasDeBuff = true;

        if (MaximumRange > mProtoUnit.MaximumRange)
            hasBuff = true;
        else if (MaximumRange < mProtoUnit.MaximumRange)
            hasDeBuff = true;

        if (Chain < mProtoUnit.Chain)
            hasDeBuff = true;
        else if (Chain > mProtoUnit.Chain)
            hasBuff = true;

        if (!CanRevenge)
            hasDeBuff = true;

        if (Dodge > mProtoUnit.Dodge)
            hasBuff = true;
        else if (Dodge < mProtoUnit.Dodge)
            hasDeBuff = true;

        // Effects switch only when the chosen state changes; staying in a state just moves that
        // effect to the anchor.
        if (Hitpoints <= 0)
        {
            if (mBuffStatus != 0)
            {
                mBuffStatus = 0;
                TurnOffDeBuffFX();
                TurnOffBuffFX();
                TurnOffSpeedBuffFX();
            }
        }
        else if (hasDeBuff)
        {
            if (mBuffStatus != 100)
            {
                mBuffStatus = 100;
                TurnOnDeBuffFX();
                TurnOffBuffFX();
                TurnOffSpeedBuffFX();
            }
            else
            {
                UpdateDeBuffFXPosition();
            }
        }
        else if (hasSpeedBuff)
        {
            if (mBuffStatus != 1)
            {
                mBuffStatus = 1;
                TurnOffDeBuffFX();
                TurnOffBuffFX();
                TurnOnSpeedBuffFX();
            }
            else
            {
                UpdateSpeedBuffFXPosition();
            }
        }
        else if (hasBuff)
        {
            if (mBuffStatus != 10)
            {
                mBuffStatus = 10;
                TurnOffDeBuffFX();
                TurnOnBuffFX();
                TurnOffSpeedBuffFX();
            }
            else
            {
                UpdateBuffFXPosition();
            }
        }
        else
        {
            if (mBuffStatus != 0)
            {
                mBuffStatus = 0;
                TurnOffDeBuffFX();
                TurnOffBuffFX();
                TurnOffSpeedBuffFX();
            }
        }
    }

    /// <summary>
    /// Bystander reactions to another unit's action. Only an idle unit that is neither the actor
    /// nor the target reacts. On a kill shot starting, allies of the target duck and hold after 0.2
    /// to 0.5 seconds; when it stops, that actor's duck ends. On a kill, allies of the actor play
    /// Good and allies of the target play Bad after 0.5 to 0.7 seconds.
    /// </summary>
    public bool ReactToActionEvent(FVisUnit actionVisUnit, FVisUnit targetVisUnit, FPoint2 targetPosition, FVisPlayer targetVisPlayer, FVisWorld.ActionEvents actionEvent)
    {
        if (actionVisUnit == null || actionVisUnit == this || targetVisUnit == this)
            return false;

        if (VisPlayer == null)
            return false;

        if (GetIsIdle() == false || mActionList.Count == 0)
            return false;

        FVisUnitActionIdle idleAction = mActionList[0] as FVisUnitActionIdle;
        if (idleAction == null)
            return false;

        FVisPlayer actionPlayer = actionVisUnit.VisPlayer;
        if (actionPlayer == null)
            return false;

        if (targetVisPlayer == null)
            return false;

        if (actionEvent == FVisWorld.ActionEvents.KillShotOn)
        {
            if (VisPlayer.IsAlly(targetVisPlayer.ID))
                return idleAction.PlaySpecialAnimation("Duck", actionVisUnit.ID, true, 0.2f + FRandom.Generic.RangeFloat(0.0f, 0.3f));
        }
        else if (actionEvent == FVisWorld.ActionEvents.KillShotOff)
        {
            if (VisPlayer.IsAlly(targetVisPlayer.ID))
                return idleAction.StopSpecialAnimation(actionVisUnit.ID);
        }
        else if (actionEvent == FVisWorld.ActionEvents.Kill)
        {
            if (VisPlayer.IsAlly(actionPlayer.ID))
                return idleAction.PlaySpecialAnimation("Good", actionVisUnit.ID, false, 0.5f + FRandom.Generic.RangeFloat(0.0f, 0.2f));
            else if (VisPlayer.IsAlly(targetVisPlayer.ID))
                return idleAction.PlaySpecialAnimation("Bad", actionVisUnit.ID, false, 0.5f + FRandom.Generic.RangeFloat(0.0f, 0.2f));
        }

        return false;
    }

    /// <summary>
    /// Null without a game object or bone name.
    /// </summary>
    public Transform FindBoneRecursive(string boneName)
    {
        if (GO == null || string.IsNullOrEmpty(boneName))
            return null;

        return GO.FindBoneRecursive(boneName);
    }

    /// <summary>
    /// Passes the event to each running action, skipping null entries.
    /// </summary>
    public void NotifyEvent(FSimID sourceID, string eventString)
    {
        for (int i = 0; i < mActionList.Count; ++i)
        {
            FVisUnitAction visAction = mActionList[i];
            if (visAction == null)
                continue;

            visAction.NotifyEvent(sourceID, eventString);
        }
    }

    /// <summary>
    /// True when the sound manager returned a player, which lets callers fall back to another set.
    /// </summary>
    public bool PlaySoundSet(string soundSetName, float volume = 1.0f, float pitch = 1.0f, bool looping = false, bool selfDestruct = true)
    {
        FAudioHelper audio = FApp.SoundManager.PlaySoundSetAtPoint(soundSetName, Position, volume, pitch, looping, selfDestruct);
        return audio != null;
    }

    /// <summary>
    /// Select sound chain. KO units use the KO select sound. With voice lines on, the controlling
    /// player's units try the out-of-points line (on their turn with no points), then the select
    /// voice line, then the unit's select set, then the generic UI select.
    /// </summary>
    public void PlaySelectSound()
    {
        if (IsKO)
        {
            PlaySoundSet("GenericSelectKOHero");
            return;
        }

        bool isControlUnit = IsControlPlayersUnit();
        if (FApp.PlayerData.EnableVO && isControlUnit)
        {
            if (VisWorld != null && VisWorld.ControlPlayerID == VisWorld.TurnPlayerID && ActionPoints <= 0)
            {
                if (PlaySoundSet(SoundSetProtoUnitName + ".NoAP"))
                    return;
            }
            if (PlaySoundSet(SoundSetProtoUnitName + ".SelectVO"))
                return;
        }

        if (PlaySoundSet(SoundSetProtoUnitName + ".Select"))
            return;

        PlaySoundSet("UISelect");
    }

    public void PlayDeselectSound()
    {
        PlaySoundSet("UIDeselect");
    }

    /// <summary>
    /// KO units stay silent. Voice lines play only if that sound set exists; otherwise the generic
    /// move sound plays.
    /// </summary>
    public void PlayMoveCommandSound()
    {
        if (IsKO)
        {
            return;
        }

        bool isControlUnit = IsControlPlayersUnit();
        if (FApp.PlayerData.EnableVO && isControlUnit)
        {
            string soundSetName = SoundSetProtoUnitName + ".MoveVO";
            if (FApp.SoundManager.GetSoundSet(soundSetName) != null)
            {
                PlaySoundSet(soundSetName);
                return;
            }
        }

        PlaySoundSet("UIMove");
    }

    /// <summary>
    /// A spell's voice line or invoke sound wins, even for KO units. Otherwise KO units stay
    /// silent, and the attack voice line is tried before the generic attack sound.
    /// </summary>
    public void PlaySpellCommandSound(FSimSpell simSpell)
    {
        if (simSpell != null)
        {
            FSimSpellClientInfo csi = simSpell.ClientInfo as FSimSpellClientInfo;

            if (csi != null)
            {
                if (string.IsNullOrEmpty(csi.SpellInvokeSoundSetVO) == false)
                {
                    PlaySoundSet(csi.SpellInvokeSoundSetVO);
                    return;
                }
                else if (string.IsNullOrEmpty(csi.SpellInvokeSoundSet) == false)
                {
                    PlaySoundSet(csi.SpellInvokeSoundSet);
                    return;
                }
            }
        }

        if (IsKO)
        {
            return;
        }

        bool isControlUnit = IsControlPlayersUnit();
        if (FApp.PlayerData.EnableVO && isControlUnit)
        {
            string soundSetName = SoundSetProtoUnitName + ".AttackVO";
            if (FApp.SoundManager.GetSoundSet(soundSetName) != null)
            {
                PlaySoundSet(soundSetName);
                return;
            }
        }

        PlaySoundSet("UIAttack");
    }

    /// <summary>
    /// Impact point for hits from the source. It prefers a point for the incoming direction, then a
    /// random point, and falls back to the unit's transform only when defaultToPos is set.
    /// </summary>
    public Transform GetImpactPointForSource(FVisUnit sourceVisUnit, bool defaultToPos)
    {
        if (GO == null || sourceVisUnit == null)
            return null;

        FImpactPoints impactPoints = GO.GetComponentInChildren<FImpactPoints>();
        if (impactPoints == null)
        {
            if (defaultToPos)
                return GO.transform;
            else
                return null;
        }

        Cardinal sourceDirection = IncomingDirection2D(sourceVisUnit);
        FImpactPoint impactPoint = impactPoints.GetPointForDirection(sourceDirection, FRandom.Generic);
        if (impactPoint != null)
            return impactPoint.Transform;

        impactPoint = impactPoints.GetRandomPoint(FRandom.Generic);
        if (impactPoint == null && defaultToPos)
            return GO.transform;

        return impactPoint != null ? impactPoint.Transform : null;
    }

    public Cardinal IncomingDirection2D(FVisUnit sourceVisUnit)
    {
        return IncomingDirection2D(sourceVisUnit.Position);
    }

    /// <summary>
    /// Direction from the source to this unit, expressed relative to the unit's facing.
    /// </summary>
    public Cardinal IncomingDirection2D(Vector3 sourcePos)
    {
        Vector3 sourceDirection = Position - sourcePos;
        return FUtil.IncomingDirection2D(sourceDirection, Forward);
    }

    /// <summary>
    /// Impact point position, or the unit's position with foundValidPoint false when no point
    /// exists.
    /// </summary>
    public Vector3 GetTargetPointForSource(FVisUnit sourceVisUnit, out bool foundValidPoint)
    {
        Transform t = GetImpactPointForSource(sourceVisUnit, false);
        if (t == null)
        {
            foundValidPoint = false;
            return Position;
        }

        foundValidPoint = true;
        return t.position;
    }

    /// <summary>
    /// Requires a game object.
    /// </summary>
    public void SetRenderQueueDepth(int level)
    {
        GO.SetMaterialRenderQueueRecursive(level);
    }

    // HACK: optimization

    public void ForceStatNodeUpdate()
    {
        // Clears the cached position, damage and contents so the next SyncStatsNode repositions
        // and redraws everything.
        mLastStatsNodePosition = Vector3.zero;
        mUpdateStatsNodeContents = true;
        mLastStatsNodeDamage = -1;
    }

    /// <summary>
    /// Ignored while stats are always shown; otherwise it keeps the node visible past its timeout
    /// until TurnOffStats.
    /// </summary>
    public void TurnOnStats()
    {
        if (FApp.PlayerData.AlwaysShowUnitStats == true)
            return;
        mStatsOn = true;
    }

    public void TurnOffStats()
    {
        if (FApp.PlayerData.AlwaysShowUnitStats == true)
            return;
        mStatsOn = false;
    }

    public bool Selectable
    {
        get
        {
            // Needs a sim unit; selectability comes from its proto.
            if (SimUnit == null)
                return false;
            return SimUnit.ProtoUnit.Selectable;
        }
    }

    /// <summary>
    /// Path length in steps to a tile, with success true only for a complete path. It returns 0 for
    /// invalid, off-map or current tiles and when any world part is missing. Units of allied
    /// players, buildings aside, do not block.
    /// </summary>
    public int GetPathingDistance(FPoint2 tile, out bool success)
    {
        success = false;

        if (tile == FPoint2.invalid)
            return 0;

        FPoint2 fromTile = this.GetTilePosition();
        if (fromTile == tile)
            return 0;

        FSimUnit simUnit = SimUnit;
        if (simUnit == null)
            return 0;

        FSimWorld simWorld = simUnit.SimWorld;
        if (simWorld == null || simWorld.Pather == null || simWorld.Players == null || simWorld.Map == null)
            return 0;

        if (!simWorld.Map.IsOnMap(tile))
            return 0;
        
        FVisPlayer visPlayer = this.VisPlayer;
        if (visPlayer == null)
            return 0;

        simWorld.Pather.CleanUp();

        // HACK: This should be in a data driven state. We would want teammates to not block your path
        for (int i = 0; i < simWorld.Players.Count; i++)
        {
            if (simWorld.Players[i] == null)
            {
                continue;
            }

            if (visPlayer.IsAlly(simWorld.Players[i].ID))
            {
                simWorld.Pather.AddIgnoreUnits(simWorld.Players[i].NonBuildingUnits, false);
            }
        }

        List<FPoint2> path = new List<FPoint2>();
        var result = simWorld.Pather.FindPath(fromTile, tile, simUnit, null, path, false);
        if (result == FSimPather.PathResult.Complete)
        {
            success = true;
        }
        // path.Count - 1, so a 4-tile path list gives 3 and an empty one gives -1.
        return path.Count - 1;
    }

    /// <summary>
    /// Equip action that always queues behind current work when the unit is busy, with no
    /// allowQueue choice.
    /// </summary>
    public FVisUnitAction DoEquip(int gearID, bool suppressEquipAnim = false)
    {
        FVisUnitAction action = new FVisUnitActionEquip(this, gearID, suppressEquipAnim);

        if (GetIsIdle() == false)
        {
            mFutureActionList.Add(action);
            return action;
        }

        RemoveActions();
        mActionList.Add(action);
        return action;
    }

    private bool GetEquipGearInfosOLD(out FSimGear gear, out string attachBone, out string goTreeName, out string gearPrefabToLoad, out string excludesTag, out List<string> destBones)
    {
        gear = null;
        attachBone = string.Empty;
        goTreeName = string.Empty;
        gearPrefabToLoad = string.Empty;
        excludesTag = string.Empty;
        destBones = null;

        FSimUnit su = SimUnit;
        if (su != null && (su.Alive == false))
            return false;

        if (su == null)
            return false;

        if (mActionList == null)
            return false;

        if (VisWorld == null)
            return false;

        if (VisWorld.SimWorld == null)
            return false;

        foreach (var i in mActionList)
        {
            var action = i as FVisUnitActionEquip;

            if (action != null)
            {
                gear = VisWorld.SimWorld.GetGearByID(action.GearID);
                break;
            }
        }

        if (gear == null || gear.ProtoGear == null || gear.ProtoGear.ClientInfo == null)
            return false;

        if (SimUnit.ProtoUnit == null || SimUnit.ProtoUnit.Name == null)
            return false;

        if (GO == null)
            return false;

        goTreeName = gear.ProtoGear.ClientInfo.GetGearGoTree(SimUnit.ProtoUnit.Name);
        gearPrefabToLoad = gear.ProtoGear.ClientInfo.PrefabName;

        if (goTreeName != string.Empty && goTreeName != null && gearPrefabToLoad != string.Empty && gearPrefabToLoad != null)
            return false;

        if (gearPrefabToLoad != string.Empty && gearPrefabToLoad != null)
            return false;

        excludesTag = FSimTagManager.GetTagName(gear.ProtoGear.ExcludesTagID);

        FSlotBoneNames slotBones = GO.GetComponent<FSlotBoneNames>();
        if (slotBones != null)
        {
            destBones = slotBones.GetBoneNamesForSlot(excludesTag);
            if (destBones != null && destBones.Count > 0)
                attachBone = destBones[0];
        }

        if (destBones == null || destBones.Count == 0 || string.IsNullOrEmpty(attachBone))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Attaches the gear of the running equip action and takes its custom projectile; false when
    /// the gear info cannot be resolved.
    /// </summary>
    public bool EquipGear()
    {
        FSimGear gear;
        string attachBone;
        string goTreeName;
        string gearPrefabToLoad;
        string excludesTag;
        List<string> destBones;

        if (GetEquipGearInfos(out gear, out attachBone, out goTreeName, out gearPrefabToLoad, out excludesTag, out destBones))
        {
            this.OverrideProjectile = gear.ProtoGear.ClientInfo.CustomProjectile;

            AttachGameObject(attachBone, goTreeName, gearPrefabToLoad, true, excludesTag, destBones);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Takes the equipped gear off its bone and, when it has a Rigidbody, applies the nonzero
    /// offset, velocity and spin converted from fixed point. It reports true once gear info
    /// resolves, even if nothing was found to remove.
    /// </summary>
    public bool DropGear(FixVector3 dropOffset, FixVector3 dropForce, FixVector3 dropAngularVelocity)
    {
        if (SimUnit == null)
            return false;

        FSimGear gear;
        string attachBone;
        string goTreeName;
        string gearPrefabToLoad;
        string excludesTag;
        List<string> destBones;

        if (GetEquipGearInfos(out gear, out attachBone, out goTreeName, out gearPrefabToLoad, out excludesTag, out destBones))
        {
            GameObject removedAttachedGo = RemoveAttachedGameObject(attachBone);

            Rigidbody rigidbody = removedAttachedGo != null ? removedAttachedGo.GetComponent<Rigidbody>() : null;
            if (rigidbody != null)
            {
                if (dropOffset != FixVector3.zero)
                {
                    removedAttachedGo.transform.position += FFixedPointHelpers.ToVector3(dropOffset);
                }

                if (dropForce != FixVector3.zero)
                {
                    rigidbody.velocity = FFixedPointHelpers.ToVector3(dropForce);
                }

                if (dropAngularVelocity != FixVector3.zero)
                {
                    rigidbody.angularVelocity = FFixedPointHelpers.ToVector3(dropAngularVelocity);
                }
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Resolves gear placement from the first equip action in the running list, so it works only
    /// while that action runs. It fails for KO or unbound units, missing gear data, or any gear
    /// that names a prefab. The excludes tag names the slot whose first bone becomes the attach
    /// bone.
    /// </summary>
    private bool GetEquipGearInfos(out FSimGear gear, out string attachBone, out string goTreeName, out string gearPrefabToLoad, out string excludesTag, out List<string> destBones)
    {
        gear = null;
        attachBone = string.Empty;
        goTreeName = string.Empty;
        gearPrefabToLoad = string.Empty;
        excludesTag = string.Empty;
        destBones = null;

        if (IsKO == true)
        {
            return false;
        }

        if (mProtoUnit == null)
            return false;

        if (mActionList == null)
            return false;

        if (VisWorld == null)
            return false;

        if (VisWorld.SimWorld == null)
            return false;

        foreach (var i in mActionList)
        {
            var action = i as FVisUnitActionEquip;

            if (action != null)
            {
                gear = VisWorld.SimWorld.GetGearByID(action.GearID);
                break;
            }
        }

        if (gear == null || gear.ProtoGear == null || gear.ProtoGear.ClientInfo == null)
            return false;

        if (mProtoUnit == null || mProtoUnit.Name == null)
            return false;

        if (GO == null)
            return false;

        goTreeName = gear.ProtoGear.ClientInfo.GetGearGoTree(mProtoUnit.Name);
        gearPrefabToLoad = gear.ProtoGear.ClientInfo.PrefabName;

        if (goTreeName != string.Empty && goTreeName != null && gearPrefabToLoad != string.Empty && gearPrefabToLoad != null)
            return false;

        if (gearPrefabToLoad != string.Empty && gearPrefabToLoad != null)
            return false;

        excludesTag = FSimTagManager.GetTagName(gear.ProtoGear.ExcludesTagID);

        FSlotBoneNames slotBones = GO.GetComponent<FSlotBoneNames>();
        if (slotBones != null)
        {
            destBones = slotBones.GetBoneNamesForSlot(excludesTag);
            if (destBones != null && destBones.Count > 0)
                attachBone = destBones[0];
        }

        if (destBones == null || destBones.Count == 0 || string.IsNullOrEmpty(attachBone))
            return false;

        return true;
    }
}
