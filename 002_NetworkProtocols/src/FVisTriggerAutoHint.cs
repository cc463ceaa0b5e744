/*
 * Shows guidance effects for the controlled player: a hand that slides from a unit to its move or
 * attack destination, a highlight laid over a UI node or a unit, a pointer that drags from a hand
 * card to a board tile, or a glow on a hand card. Initialize parses the hint settings, looks up
 * the card's tags and clones the effect prefabs needed by the hint kind. Each Update call applies
 * the pause, modal-dialog and turn gates and then hands off to the per-kind update, which moves a
 * small state machine forward through SetState; SetState in turn runs the per-kind enter actions
 * that show, hide or attach effects. A hint that can no longer apply sets mMarkedForDelete, and
 * the next Update runs Cleanup, which destroys the cloned objects. SaveInternal and LoadInternal
 * persist only the settings, and LoadInternal branches on the saved version.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TangoSim;
using BXPCoreUtil;
using SaveEnum = BXPCoreUtil.SaveEnumerationAttribute;

/// <summary>
/// LoadInternal reads the version recorded for this type and skips any field added after that
/// version. A field appended to SaveInternal therefore needs a matching version-gated read in
/// LoadInternal.
/// </summary>
[SaveVersion(5)]
public class FVisTriggerAutoHint : ISaveRef
{    
    /// <summary>
    /// Initialize picks the value by parsing a string. Each value has its own SetState and Update
    /// method pair, chosen by the if-chains in SetState and Update.
    /// </summary>
    [SaveEnum]
    public enum AutoHintType
    {
        UnitCommand,
        UIHighlight,
        PlayCard,
        HighlightCard,
        UnitHighlight
    }
    
    /// <summary>
    /// UnitCommand cycles None, Intro, Move, Outro and back to None. PlayCard goes None, Intro,
    /// Move, Outro, then back to Intro, and keeps looping. UIHighlight, UnitHighlight and
    /// HighlightCard only step from None to Highlight. Update forces every kind back to None
    /// outside the control player's turn.
    /// </summary>
    [SaveEnum]
    public enum AutoHintState
    {
        None,
        Intro,
        Move,
        Outro,
        Highlight
    }
    
    #region Auto Hint Variables
    /// <summary>
    /// Set by the per-kind code when the hint can no longer apply. From then on each Update runs
    /// Cleanup and returns, because only Initialize clears the flag again.
    /// </summary>
    protected bool                  mMarkedForDelete;
    protected AutoHintState         mState;
    /// <summary>
    /// Seconds spent in the current state. SetState sets it to zero and Update adds each frame's
    /// delta.
    /// </summary>
    protected float                 mStateDuration;
    /// <summary>
    /// Seconds since a modal conversation dialog or a pause page was last seen on stage.
    /// UnitCommand hints compare it with Delay, so the hand only appears once the player has had
    /// Delay seconds of free play.
    /// </summary>
    protected float                 mTimeSinceModal;
            
    /// <summary>
    /// When simWorld.StepNumber differs from this value, UpdateUnitCommand resets the hand and
    /// rebuilds the path once, then stores the new step. Initialize sets it back to -1.
    /// </summary>
    protected int                   mCurrentSimStep = -1;
    /// <summary>
    /// Tile path for the UnitCommand hand. After UpdateUnitCommand trims it, the list holds at most
    /// the start and end tiles.
    /// </summary>
    protected List<FPoint2>         mWaypoints = new List<FPoint2>();
    /// <summary>
    /// World-space tile centres that run in parallel with mWaypoints. The hand actually moves along
    /// these points.
    /// </summary>
    protected List<Vector3>         mVisualWaypoints = new List<Vector3>();
    protected float                 cFadeInDuration = 1f;
    /// <summary>
    /// Hand speed in world units per second during the UnitCommand Move state.
    /// </summary>
    protected float                 cMoveSpeed = 2f;
    protected float                 cFadeOutDuration = 1f;
    /// <summary>
    /// Index in mVisualWaypoints that the hand is heading toward. The None state resets it to 0,
    /// where Intro places the hand, and entering Move adds one, so the first leg runs from index 0
    /// toward index 1.
    /// </summary>
    protected int                   mNextWaypoint;
    
    /// <summary>
    /// Pointer hand shared by UnitCommand and PlayCard hints. Initialize clones it hidden.
    /// </summary>
    protected GameObject            mHintHandFXObject;
    /// <summary>
    /// Optional companion to the hand. Every use checks it for null and mirrors the hand's
    /// animation and position.
    /// </summary>
    protected GameObject            mHintFingerprintFXObject;
    
    /// <summary>
    /// UIHighlight overlay built from Prefab. SetStateUIHighlight parents it into mNodeToHighlight
    /// and stretches it to fill that node.
    /// </summary>
    protected FGameObjectNode       mUIHighlightNode;
    /// <summary>
    /// Resolved from the Node string in Initialize. Only "Self.Mana", "Self.Power1" and
    /// "Self.Power2" give a node; any other value leaves it null, and UpdateUIHighlight then
    /// deletes the hint.
    /// </summary>
    protected FNode                 mNodeToHighlight;
    protected Vector3               mUIHighlightNodeHackPosition = Vector3.zero;
    /// <summary>
    /// PlayCard pointer that moves from the card toward the target tile. It is cloned lazily on the
    /// first Intro and kept until Cleanup.
    /// </summary>
    protected GameObject            mUIHighlightPointerObject;
    
    protected GameObject            mHintUnitHighlightFXObject;
    protected GameObject            mHintUnitCommandTargetFXObject;
    protected GameObject            mHintCardHighlightFXObject;
    protected GameObject            mHintCardTargetFXObject;
    
    /// <summary>
    /// Sim ID of the hand card chosen by the first PlayCard Intro. Once set, later loops keep
    /// guiding that same card instead of looking up the rightmost card again.
    /// </summary>
    protected FSimID                mHighlightCardID = FSimID.Invalid;
    
    /// <summary>
    /// PlayCard pointer progress from the card toward the target, from 0 to 1 during Move.
    /// </summary>
    private float                   mCardLerp = 0f;
    /// <summary>
    /// PlayCard pause in Intro before the next Move. Outro sets it to 0.54 and the None state
    /// resets it to 0.
    /// </summary>
    private float                   mAnimWaitTime = 0f;
    /// <summary>
    /// Countdown copies of Delay, one per hint kind. Each is consumed by its own update method and
    /// never refilled, so after a countdown has run out, later turns show the effect at once.
    /// </summary>
    protected Fix64                 mCardPlayDelay = Fix64.Zero;
    protected Fix64                 mUIHighlightDelay = Fix64.Zero;
    protected Fix64                 mUnitHighlightDelay = Fix64.Zero;
    #endregion
    
    /// <summary>
    /// Leaves every setting unset, including the Tags lists, until LoadInternal or Initialize fills
    /// them.
    /// </summary>
    public FVisTriggerAutoHint()
    {
    }
    
    /// <summary>
    /// Hands everything to Initialize, so building a hint this way clones its effect prefabs
    /// straight away.
    /// </summary>
    public FVisTriggerAutoHint(
        string hintName,
        string hintType,
        Fix64 delay,
        string unit,
        string tags,
        string tags2,
        string player,
        string targetUnit,
        FPoint2 targetTile,
        string prefab,
        string node,
        string cardName
        )
    {
        Initialize(hintName, hintType, delay, unit, tags, tags2, player, targetUnit, targetTile, prefab, node, cardName);
    }
    
    public string HintName
    {
        get;
        protected set;
    }
    
    public AutoHintType HintType
    {
        get;
        protected set;
    }
    
    public Fix64 Delay
    {
        get;
        protected set;
    }
    
    public string Unit
    {
        get;
        protected set;
    }
    
    /// <summary>
    /// Non-empty parts of the dot-separated tags string, used to find units of Player when Unit or
    /// TargetUnit gives none.
    /// </summary>
    public List<string> Tags
    {
        get;
        protected set;
    }
    
    /// <summary>
    /// Second tag set. The unit searches try it only after Tags has found nothing.
    /// </summary>
    public List<string> Tags2
    {
        get;
        protected set;
    }
    
    public string Player
    {
        get;
        protected set;
    }
    
    public string TargetUnit
    {
        get;
        protected set;
    }
    
    /// <summary>
    /// May be invalid. For PlayCard hints Initialize may fill it from a tagged unit's position, and
    /// UpdatePlayCard otherwise looks a target up on each call.
    /// </summary>
    public FPoint2 TargetTile
    {
        get;
        protected set;
    }
    
    public string Prefab
    {
        get;
        protected set;
    }
    
    public string Node
    {
        get;
        protected set;
    }
    
    public string CardName
    {
        get;
        protected set;
    }
    
    /// <summary>
    /// Returns the live list used by the hand, not a copy, so callers see every rebuild.
    /// </summary>
    public List<FPoint2> Waypoints
    {
        get
        {
            return mWaypoints;
        }
    }
    
    /// <summary>
    /// Sets the settings, derives the card flags and a fallback target tile, clones the prefabs for
    /// the chosen kind, and finally resets the runtime state. The reset makes a second call re-arm
    /// an existing instance. Effect objects from an earlier call are not destroyed here, so Cleanup
    /// belongs before re-initialising.
    /// </summary>
    public void Initialize(
        string hintName,
        string hintType,
        Fix64 delay,
        string unit,
        string tags,
        string tags2,
        string player,
        string targetUnit,
        FPoint2 targetTile,
        string prefab,
        string node,
        string cardName
        )
    {
        HintName = hintName;
        
        AutoHintType type = AutoHintType.UnitCommand;
        // An unparsable type string falls back to UnitCommand. For example, "PlayCard" gives
        // PlayCard, but "Foo" gives a UnitCommand hint.
        if (!FEnum.TryParse<AutoHintType>(hintType, out type))
        {
            type = AutoHintType.UnitCommand;
        }
        HintType = type;
        
        Delay = delay;
        Unit = unit;
        
        // Splits on dots and drops empty parts, so "Hero..Tank." becomes Hero and Tank. Both tag
        // strings must be non-null because Split is called on them directly.
        string[] splitTags = tags.Split('.');
        Tags = new List<string>();
        for (int i = 0; i < splitTags.Length; ++i)
        {
            if (!string.IsNullOrEmpty(splitTags[i]))
            {
                Tags.Add(splitTags[i]);
            }
        }
        
        splitTags = tags2.Split('.');
        Tags2 = new List<string>();
        for (int i = 0; i < splitTags.Length; ++i)
        {
            if (!string.IsNullOrEmpty(splitTags[i]))
            {
                Tags2.Add(splitTags[i]);
            }
        }
        
        Player = player;
        TargetUnit = targetUnit;
        TargetTile = targetTile;
        Prefab = prefab;
        Node = node;
        CardName = cardName;
        
        // A missing name or an unknown proto card leaves both flags false, so the regular card
        // highlight and drop effects are used.
        bool isSpell = false;
        mCardIsPower = false;
        if (!string.IsNullOrEmpty(CardName))
        {
            FSimProtoCard card = FSimProtoCardManager.GetProtoCard(CardName);
            if (card != null)
            {
                isSpell = card.IsTag("SpellCard");
                mCardIsPower = card.IsTag("PowerCard");
            }
        }
        
        // A PlayCard hint with no tile takes the tile of the first tagged unit that has a visual.
        // This happens once, so from then on UpdatePlayCard uses that fixed tile even if the unit
        // later moves.
        if (TargetTile.IsInvalid && HintType == AutoHintType.PlayCard && Tags.Count > 0 && !string.IsNullOrEmpty(Player))
        {
            FSimPlayer simPlayer = FApp.VisWorld.SimWorld.GetPlayer(Player);
            List<FSimID> unitIDs = new List<FSimID>();
            FApp.VisWorld.SimWorld.GetUnitsByTags(simPlayer, -1, -1, Tags, 0, unitIDs);
            for (int i = 0; i < unitIDs.Count; ++i)
            {
                FVisUnit visUnit = FApp.VisWorld.GetVisUnit(unitIDs[i].ID);
                if (visUnit != null)
                {
                    TargetTile = visUnit.SimUnit.Position;
                    break;
                }
            }
        }
        
        // Forces UpdateUnitCommand to rebuild the path after re-initialisation.
        mCurrentSimStep = -1;
        
        bool isMobile = false;
        isMobile = true;
        
        // UnitCommand needs only the hand, which stays hidden until SetStateUnitCommand leaves
        // None.
        if (HintType == AutoHintType.UnitCommand)
        {
            if (isMobile)
            {
                mHintHandFXObject = FUtil.ClonePrefab("Prefabs/UI/FXFTUEHand", Vector3.zero);
            }
            else
            {
                mHintHandFXObject = FUtil.ClonePrefab("Prefabs/UI/FXFTUECursor", Vector3.zero);
            }
            mHintHandFXObject.SetActive(false);
        }
        else if (HintType == AutoHintType.UIHighlight)
        {
            // UIHighlight copies Delay into its own countdown and builds the overlay node from
            // Prefab.
            mUIHighlightDelay = Delay;
            mUIHighlightNode = new FGameObjectNode(Prefab);
            if (Node == "Self.Mana")
            {
                mNodeToHighlight = FApp.PageVisWorld.SelfManaText;
            }
            else if (Node == "Self.Power1")
            {
                mNodeToHighlight = FApp.PageVisWorld.VisPlayerTable.PowerButton(0);
            }
            else if (Node == "Self.Power2")
            {
                mNodeToHighlight = FApp.PageVisWorld.VisPlayerTable.PowerButton(1);
            }
            // The drop marker is cloned only when a tile was given.
            if (!TargetTile.IsInvalid)
            {
                mHintCardTargetFXObject = FUtil.ClonePrefab("Prefabs/UI/FXFTUECardDrop", Vector3.zero);
            }
        }
        else if (HintType == AutoHintType.UnitHighlight)
        {
            // Prefab must name a loadable prefab here, since SetActive is called on the clone
            // directly.
            mUnitHighlightDelay = Delay;
            mHintUnitHighlightFXObject = FUtil.ClonePrefab(Prefab, Vector3.zero);
            mHintUnitHighlightFXObject.SetActive(false);
        }
        else if (HintType == AutoHintType.PlayCard)
        {
            // The spell check comes first. A card tagged both SpellCard and PowerCard therefore
            // gets the spell highlight together with the power drop marker below.
            mCardPlayDelay = Delay;
            if (isSpell)
            {
                mHintCardHighlightFXObject = FUtil.ClonePrefab("Prefabs/UI/FXFTUECardHighlightSpell", Vector3.zero);
            }
            else if (mCardIsPower)
            {
                mHintCardHighlightFXObject = null;
            }
            else
            {
                mHintCardHighlightFXObject = FUtil.ClonePrefab("Prefabs/UI/FXFTUECardHighlight", Vector3.zero);
            }
            if (mHintCardHighlightFXObject != null)
            {
                mHintCardHighlightFXObject.SetActive(false);
            }
            
            if (mCardIsPower)
            {   //Power Card - Special Effect
                mHintCardTargetFXObject = FUtil.ClonePrefab("Prefabs/UI/FXFTUEPowerDrop", Vector3.zero);
            }
            else
            {   //Regular Card
                mHintCardTargetFXObject = FUtil.ClonePrefab("Prefabs/UI/FXFTUECardDrop", Vector3.zero);
            }
            
           
            // Stores the world position of the matching power button. UpdatePlayCard uses it as
            // the pointer anchor when no power card is on the table; if Node names neither button,
            // the flag stays false.
            if (mCardIsPower)
            {   //Setup Highlight position for hand power card
                FNode highlightNode = null;
                if (Node == "Self.Power1")
                    highlightNode = FApp.PageVisWorld.VisPlayerTable.PowerButton(0);
                else if (Node == "Self.Power2")
                    highlightNode = FApp.PageVisWorld.VisPlayerTable.PowerButton(1);

                if (highlightNode != null)
                {
                    
                    mHiglightPowerTarget = Futile.FNodePositionToWorldPosition(FApp.VisWorld.Camera, highlightNode, Vector2.zero, 15f);
                    mHasPowerHighlightPosition = true;
                }
            }
            
            // Every PlayCard effect starts hidden, and SetStateCardPlay and UpdatePlayCard decide
            // when each one shows.
            mHintCardTargetFXObject.SetActive(false);
            if (isMobile)
            {
                mHintHandFXObject = FUtil.ClonePrefab("Prefabs/UI/FXFTUEHand", Vector3.zero);
            }
            else
            {
                mHintHandFXObject = FUtil.ClonePrefab("Prefabs/UI/FXFTUECursor", Vector3.zero);
            }
            mHintHandFXObject.SetActive(false);
        }
        else if (HintType == AutoHintType.HighlightCard)
        {
            // Unlike the other kinds, this highlight is not deactivated after cloning.
            if (isSpell)
            {
                mHintCardHighlightFXObject = FUtil.ClonePrefab("Prefabs/UI/FXFTUECardHighlightSpell", Vector3.zero);
            }
            else
            {
                mHintCardHighlightFXObject = FUtil.ClonePrefab("Prefabs/UI/FXFTUECardHighlight", Vector3.zero);
            }
        }
        
        // Runtime state is reset last, so the hint begins in None with empty paths whatever state
        // it had before.
        mMarkedForDelete = false;
        mState = AutoHintState.None;
        mStateDuration = 0f;
        mTimeSinceModal = 0f;
        mNextWaypoint = 0;
        mWaypoints.Clear();
        mVisualWaypoints.Clear();
    }

    /// <summary>
    /// Writes only the settings, in the order LoadInternal mirrors. Runtime fields such as the
    /// state, countdowns, chosen card and cloned objects are not written.
    /// </summary>
    public void SaveInternal(FSavegameWriter writer)
    {
        writer.Write(HintName);
        writer.WriteEnum(HintType);
        writer.Write(Delay);
        writer.Write(Unit);
        writer.Write(Tags);
        writer.Write(Tags2);
        writer.Write(Player);
        writer.Write(TargetUnit);
        writer.Write(TargetTile);
        writer.Write(Prefab);
        writer.Write(Node);
        writer.Write(CardName);
    }
    
    /// <summary>
    /// Reads the fields present in the saved version. A version 3 save, for example, yields
    /// HintName, HintType, Delay, Unit, Tags, Player, TargetUnit and TargetTile, but no Tags2,
    /// Prefab, Node or CardName. LoadInternal does not call Initialize, so no effects are cloned
    /// here.
    /// </summary>
    public void LoadInternal(FSavegameReader reader)
    {
        int version = reader.GetVersion(typeof(FVisTriggerAutoHint));
        
        HintName = reader.ReadString();
        // Older saves leave HintType at its current value, which is UnitCommand on a freshly
        // constructed object.
        if (version >= 3)
        {
            HintType = reader.ReadEnum(AutoHintType.UnitCommand);
        }
        // Version 0 saves hold two extra ints here. They are read and discarded to keep the stream
        // aligned, and the same happens after TargetTile.
        if (version <= 0)
        {
            reader.ReadInt();
            reader.ReadInt();
        }
        if (version >= 2)
        {
            Delay = reader.ReadFix64();
        }
        if (version >= 1)
        {
            Unit = reader.ReadString();
            Tags = reader.ReadStringList();
            // Saves older than version 5 leave Tags2 untouched.
            if (version >= 5)
            {
                Tags2 = reader.ReadStringList();
            }
            Player = reader.ReadString();
            TargetUnit = reader.ReadString();
        }
        TargetTile = reader.ReadFPoint2();
        if (version <= 0)
        {
            reader.ReadInt();
            reader.ReadInt();
        }
        // Saves older than version 4 leave Prefab, Node and CardName untouched.
        if (version >= 4)
        {
            Prefab = reader.ReadString();
            Node = reader.ReadString();
            CardName = reader.ReadString();
        }
    }
    
    /// <summary>
    /// Resolves the unit the PlayCard pointer aims at, as used by UpdatePlayCard. A non-empty
    /// TargetUnit returns the trigger-name lookup directly, even when that lookup is null.
    /// Otherwise the first Tags unit with a visual wins, and only when that search finds nothing is
    /// Tags2 searched the same way.
    /// </summary>
    protected FVisUnit GetTargetUnit(FSimWorld simWorld, FVisWorld visWorld)
    {
        if (!string.IsNullOrEmpty(TargetUnit))
        {
            return visWorld.GetUnitByTriggerName(TargetUnit);
        }
        else if (Tags.Count > 0 && !string.IsNullOrEmpty(Player))
        {
            FSimPlayer player = simWorld.GetPlayer(Player);
            List<FSimID> unitIDs = new List<FSimID>();
            simWorld.GetUnitsByTags(player, -1, -1, Tags, 0, unitIDs);
            for (int i = 0; i < unitIDs.Count; ++i)
            {
                FVisUnit visUnit = visWorld.GetVisUnit(unitIDs[i].ID);
                if (visUnit != null)
                {
					return visUnit;
                }
            }
        }
        if (Tags2.Count > 0 && !string.IsNullOrEmpty(Player))
        {
            FSimPlayer player = simWorld.GetPlayer(Player);
            List<FSimID> unitIDs = new List<FSimID>();
            simWorld.GetUnitsByTags(player, -1, -1, Tags2, 0, unitIDs);
            for (int i = 0; i < unitIDs.Count; ++i)
            {
                FVisUnit visUnit = visWorld.GetVisUnit(unitIDs[i].ID);
                if (visUnit != null)
                {
					return visUnit;
                }
            }
        }
        return null;
    }
    
    /// <summary>
    /// Destroys each cloned object and nulls its field, and the null checks make repeated calls
    /// harmless. It also releases the player's AutoHintCardName, but only while that name still
    /// equals this hint's CardName, so a name claimed for a different card stays in place.
    /// </summary>
    public void Cleanup()
    {
        if (mHintHandFXObject != null)
        {
            UnityEngine.Object.Destroy(mHintHandFXObject);
            mHintHandFXObject = null;
        }
        
        if (mHintFingerprintFXObject != null)
        {
            UnityEngine.Object.Destroy(mHintFingerprintFXObject);
            mHintFingerprintFXObject = null;
        }
        
        mNodeToHighlight = null;
        
        if (mUIHighlightNode != null)
        {
            FNode.Cleanup(mUIHighlightNode);
            mUIHighlightNode = null;
        }
        
        if (mHintCardTargetFXObject != null)
        {
            UnityEngine.Object.Destroy(mHintCardTargetFXObject);
            mHintCardTargetFXObject = null;
        }
        if (mHintUnitHighlightFXObject != null)
        {
            UnityEngine.Object.Destroy(mHintUnitHighlightFXObject);
            mHintUnitHighlightFXObject = null;
        }
        
        if (mHintCardHighlightFXObject != null)
        {
            UnityEngine.Object.Destroy(mHintCardHighlightFXObject);
            mHintCardHighlightFXObject = null;
        }
        if (mHintUnitCommandTargetFXObject != null)
        {
            UnityEngine.Object.Destroy(mHintUnitCommandTargetFXObject);
            mHintUnitCommandTargetFXObject = null;
        }
        if (mUIHighlightPointerObject != null)
        {
            UnityEngine.Object.Destroy(mUIHighlightPointerObject);
            mUIHighlightPointerObject = null;
        }
        
        // free auto hint cardname
        if (HintType == AutoHintType.PlayCard && !string.IsNullOrEmpty(CardName) && FApp.VisWorld != null)
        {
            FVisPlayer visPlayer = FApp.VisWorld.GetVisPlayer(FApp.VisWorld.ControlPlayerID);
            if (visPlayer != null)
            {
                if (visPlayer.AutoHintCardName == CardName)
                {
                    visPlayer.AutoHintCardName = string.Empty;
                }
            }
        }
    }
    
    /// <summary>
    /// Resets mStateDuration and runs the kind-specific enter actions. Calling it again with the
    /// same state runs them again; for UnitCommand, a repeated Move advances mNextWaypoint one more
    /// step.
    /// </summary>
    public void SetState(AutoHintState state)
    {
        mState = state;
        mStateDuration = 0f;
        if (HintType == AutoHintType.UnitCommand)
        {
            SetStateUnitCommand(state);
        }
        else if (HintType == AutoHintType.UIHighlight)
        {
            SetStateUIHighlight(state);
        }
        else if (HintType == AutoHintType.UnitHighlight)
        {
            SetStateUnitHighlight(state);
        }
        else if (HintType == AutoHintType.PlayCard)
        {
            SetStateCardPlay(state);
        }
        else if (HintType == AutoHintType.HighlightCard)
        {
            SetStateCardHighlight(state);
        }
    }
    
    /// <summary>
    /// The order matters. It checks the worlds, then deletion, then advances the timers, applies
    /// the modal and pause reset, applies the UnitCommand delay gate, then the turn gate, and only
    /// then runs the per-kind update.
    /// </summary>
    public void Update(FVisWorld visWorld, float deltaTime)
    {
        if (visWorld == null)
        {
            return;
        }
        FSimWorld simWorld = visWorld.SimWorld;
        if (simWorld == null)
        {
            return;
        }
        
        // Once the hint is marked, nothing else runs for it. The owner is expected to drop it,
        // since every later call only repeats Cleanup.
        if (mMarkedForDelete)
        {
            Cleanup();
            return;
        }
        
        mStateDuration += deltaTime;
        mTimeSinceModal += deltaTime;
        
        // A modal conversation dialog or a pause page restarts the modal timer. For example, with
        // Delay 3 and a dialog closing at 10 seconds of play, the hand can appear from 13 seconds
        // at the earliest, and only if the sim's ActionTimeElapsed is also at least 3.
        FPageConversationDialog dialog = FApp.HUD.PageStack.Find(p => p is FPageConversationDialog) as FPageConversationDialog;
        if (dialog != null && dialog.Modal)
        {
            mTimeSinceModal = 0f;
        }
        if (FApp.HUD.PagePause.OnStage || FApp.HUD.PagePauseMini.OnStage)
        {
            mTimeSinceModal = 0f;
        }
        
        if (HintType == AutoHintType.UnitCommand)
        {
            // Only UnitCommand uses this gate, and it returns the hand to None while waiting. The
            // other kinds rely on their own countdowns, which ignore dialogs.
            if ((Fix64)mTimeSinceModal < Delay || simWorld.ActionTimeElapsed < Delay)
            {
                if (mState != FVisTriggerAutoHint.AutoHintState.None)
                {
                    SetState(FVisTriggerAutoHint.AutoHintState.None);
                }
                return;
            }
        }
        
        // Outside the control player's turn every kind is pushed to None, hiding its effects. The
        // per-kind countdowns also stop, because their update methods are not reached.
        if (!visWorld.IsControlPlayersTurn())
        {
            if (mState != FVisTriggerAutoHint.AutoHintState.None)
            {
                SetState(FVisTriggerAutoHint.AutoHintState.None);
            }
            return;
        }
        
        if (HintType == AutoHintType.UnitCommand)
        {
            UpdateUnitCommand(visWorld, simWorld, deltaTime);
        }
        else if (HintType == AutoHintType.UIHighlight)
        {
            UpdateUIHighlight(visWorld, simWorld, deltaTime);
        }
        else if (HintType == AutoHintType.UnitHighlight)
        {
            UpdateUnitHighlight(visWorld, simWorld, deltaTime);
        }
        else if (HintType == AutoHintType.PlayCard)
        {
            UpdatePlayCard(visWorld, simWorld, deltaTime);
        }
        else if (HintType == AutoHintType.HighlightCard)
        {
            UpdateHighlightCard(visWorld, simWorld, deltaTime);
        }
    }
    
    /// <summary>
    /// Hides only the PlayCard pointer. The next Move update turns it back on when the card is far
    /// enough from the target.
    /// </summary>
    public void UpdatePaused()
    {
        // Turn off the UI highlight for this frame if the game is paused
        if(mUIHighlightPointerObject != null)
        {
            mUIHighlightPointerObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// The None state hides the hand and rewinds to the first waypoint. Every other state shows it,
    /// and Move also advances the target index.
    /// </summary>
    protected void SetStateUnitCommand(AutoHintState state)
    {
        if (state == AutoHintState.None)
        {
            mNextWaypoint = 0;
            if (mHintHandFXObject != null)
            {
                mHintHandFXObject.SetActive(false);
            }
        }
        else
        {
            if (state == AutoHintState.Move)
            {
                mNextWaypoint += 1;
            }
            
            if (mHintHandFXObject != null)
            {
                mHintHandFXObject.SetActive(true);
            }
        }
    }
    
    /// <summary>
    /// Picks an acting unit, rebuilds a two-point path once per sim step, and then steps the hand
    /// animation. A unit counts only while it has action points: first the named Unit, then the
    /// first tagged unit from Tags, then from Tags2. When skipStateAction is true, only the unit
    /// check and path rebuild happen.
    /// </summary>
    public void UpdateUnitCommand(FVisWorld visWorld, FSimWorld simWorld, float deltaTime, bool skipStateAction = false)
    {
        // Find the unit we are targeting
        FSimUnit unit = null;
        
        // First see if we were given a unit directly
        if (!string.IsNullOrEmpty(Unit))
        {
            unit = simWorld.GetUnitByTriggerName(Unit);
            if (unit != null && unit.ActionPoints <= 0)
            {
                unit = null;
            }
        }
        
        // If not, we were given tags
        if (unit == null)
        {
            
            if (Tags.Count > 0 || Tags2.Count > 0)
            {

                if (!string.IsNullOrEmpty(Player))
                {
                    FSimPlayer player = simWorld.GetPlayer(Player);
                    List<FSimID> unitIDs = new List<FSimID>();
                    if (Tags.Count > 0)
                    {
                        simWorld.GetUnitsByTags(player, -1, -1, Tags, 0, unitIDs);
                        for (int i = 0; i < unitIDs.Count; ++i)
                        {
                            unit = simWorld.GetUnitByID(unitIDs[i].ID);
                            if (unit != null && unit.ActionPoints <= 0)
                            {
                                unit = null;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                    if (unit == null && Tags2.Count > 0)
                    {
                        unitIDs.Clear();
                        simWorld.GetUnitsByTags(player, -1, -1, Tags2, 0, unitIDs);
                        for (int i = 0; i < unitIDs.Count; ++i)
                        {
                            unit = simWorld.GetUnitByID(unitIDs[i].ID);
                            if (unit != null && unit.ActionPoints <= 0)
                            {
                                unit = null;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }
        
        // With no acting unit the hand hides, but the hint stays alive, so it returns once a
        // matching unit has action points again.
        if (unit == null || unit.ActionPoints <= 0)
        {
            if (mState != FVisTriggerAutoHint.AutoHintState.None)
            {
                SetState(FVisTriggerAutoHint.AutoHintState.None);
            }
            return;
        }
        
        // Keep a separate update for each player turn
        int currentSimStep = simWorld.StepNumber;
        // A new sim step drops the hand to None and rebuilds the path. The same call then
        // continues below and restarts Intro from the new start point.
        if (currentSimStep != mCurrentSimStep)
        {
            mCurrentSimStep = currentSimStep;
            
            SetState(FVisTriggerAutoHint.AutoHintState.None);
            
            if (unit == null)
            {
                Cleanup();
                SetState(FVisTriggerAutoHint.AutoHintState.None);
                mMarkedForDelete = true;
                return;
            }
            
            FPoint2 position = unit.Position;
            FSimUnit target = simWorld.GetUnitByTriggerName(TargetUnit);
            
            // A named target that no longer exists deletes the hint. Without a name, the target
            // falls back to TargetTile.
            if (!string.IsNullOrEmpty(TargetUnit) && target == null)
            {
                Cleanup();
                SetState(FVisTriggerAutoHint.AutoHintState.None);
                mMarkedForDelete = true;
                return;
            }
            
            FPoint2 targetPosition = target != null ? target.Position : TargetTile;
            
            mWaypoints.Clear();
            mVisualWaypoints.Clear();
            simWorld.Pather.CleanUp();
            
            int minAttackRange = unit.MinimumRange.Value;
            int maxAttackRange = unit.GetDamageMaximumRange();
            int currentMoveRange = unit.GetMoveRange();
            
            // The move range has a floor of 1. It serves both as the pather's move range and in
            // the ally filter below.
            int actualMoveRange = currentMoveRange;
            if (actualMoveRange <= 0)
            {
                actualMoveRange = 1;
            }
            
            // Ignore units that are allied and not in our range to move or attack
            for (int i = 0; i < simWorld.Players.Count; ++i)
            {
                if (!unit.Player.IsAlly(simWorld.Players[i]))
                {
                    continue;
                }
                for (int j = 0; j < simWorld.Players[i].NonBuildingUnits.Count; ++j)
                {
                    FSimUnit ally = simWorld.Players[i].NonBuildingUnits[j];
                    int distance = unit.DistanceToTile(ally.Position);
                    if (distance != actualMoveRange)
                    {
                        simWorld.Pather.AddIgnoreUnit(ally, false);
                    }
                }
            }
                
            // With a target unit, the path stops at maximum attack range. If the unit can already
            // attack, meaning the Manhattan distance is within [min, max], the path is just the
            // unit and target tiles and the pather is skipped. For example, with min 1, max 2 and
            // distance 2, the hand moves straight onto the target.
            int stopRange = 0;
            if (unit != null && target != null)
            {
                stopRange = maxAttackRange;
                int distance = unit.Position.ManhattanDistanceTo(target.Position);
                if (distance >= minAttackRange && distance <= maxAttackRange) 
                {
                    stopRange = 0;
					actualMoveRange =  unit.GetDamageMaximumRange();
                    mWaypoints.Add(unit.Position);
                    mWaypoints.Add(target.Position);
                }
                else if (distance < unit.MinimumRange.Value)
                {
                    FSimMap map = simWorld.Map;
                    FPoint2 size = map.GetSize();
                    FPoint2 targetTile = FPoint2.invalid;
                    int bestDistance = int.MaxValue;
                    for (int x = 0; x < size.x; ++x)
                    {
                        for (int z = 0; z < size.z; ++z)
                        {
                            FPoint2 p = new FPoint2(x, z);
                            FSimMapTile tile = map.GetTile(p);
                            if (tile == null)
                            {
                                continue;
                            }
                            
                            // Skip occupied tiles
                            if (tile.Units.Count > 0)
                            {
                                continue;
                            }
                            
                            int dist = p.ManhattanDistanceTo(target.Position);
                            if (dist < minAttackRange)
                            {
                                continue;
                            }
                            
                            if (dist > maxAttackRange)
                            {
                                continue;
                            }
                            
                            if (p.ManhattanDistanceTo(unit.Position) > currentMoveRange)
                            {
                                continue;
                            }
                            
                            if (dist >= bestDistance)
                            {
                                continue;
                            }

                            bestDistance = dist;
                            targetTile = p;
                        }
                    }

                    if (targetTile != FPoint2.invalid)
                    {
                        targetPosition = targetTile;
						stopRange = 0;
                    }
                }
            }

            // The pather fills the list only when the in-range case above did not already add the
            // two tiles.
            if (mWaypoints.Count <= 0)
            {
                simWorld.Pather.SetMoveRange(actualMoveRange);
                simWorld.Pather.SetStopRange(stopRange);
                simWorld.Pather.FindPath(position, targetPosition, unit, target, mWaypoints, true);
            }
            
            
            // The path collapses to its endpoints so the hand slides in one straight line. Five
            // waypoints become indices 0 and 4, because RemoveRange(1, 3) drops the middle three.
            if (mWaypoints.Count > 2)
            {
                // keep only the start and end positions
                mWaypoints.RemoveRange(1, mWaypoints.Count - 2);
            }
            
            for (int i = 0; i < mWaypoints.Count; ++i)
            {
                Vector3 visPos = visWorld.GetTileCenterPoint(mWaypoints[i]);
                mVisualWaypoints.Add(visPos);
            }
        }
        
        if (skipStateAction)
        {
            return;
        }
        
        // Intro needs at least one visual waypoint. With none, the hand stays hidden in None.
        if (mState == AutoHintState.None)
        {
            if (mHintHandFXObject != null && mVisualWaypoints.Count > 0)
            {
                SetState(AutoHintState.Intro);
                mHintHandFXObject.GetComponent<Animator>().Play("Intro");
                mHintHandFXObject.transform.position = mVisualWaypoints[0];
                
                if (mHintFingerprintFXObject != null)
                {
                    mHintFingerprintFXObject.GetComponent<Animator>().Play("Intro");
                    mHintFingerprintFXObject.transform.position = mVisualWaypoints[0];
                }
            }
        }
        else if (mState == AutoHintState.Intro)
        {
            // Waits until the hand animator's base layer reaches its Idle state, and the
            // companion's too if it exists, before moving.
            if (mHintHandFXObject.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Idle"))
            {
                if (mHintFingerprintFXObject == null ||
                    mHintFingerprintFXObject.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Idle"))
                {
                    SetState(AutoHintState.Move);
                }
            }
        }
        else if (mState == AutoHintState.Move)
        {
            // Spends a distance budget of speed times delta, and it may pass several waypoints in
            // one frame. For example, at speed 2 and a delta of 0.5 the budget is 1. If the next
            // point is 0.4 away, the hand snaps there and moves 0.6 toward the one after. Running
            // past the last point snaps to it and starts Outro. A one-point path reaches Outro at
            // once, because the index already starts at 1.
            float dt = cMoveSpeed * deltaTime;
            Vector3 position = mHintHandFXObject.transform.position;
            while (dt > 0f)
            {
                if (mNextWaypoint >= mVisualWaypoints.Count)
                {
                    position = mVisualWaypoints[mVisualWaypoints.Count-1];
                    SetState(AutoHintState.Outro);
                    mHintHandFXObject.GetComponent<Animator>().Play("Outro");
                    if (mHintFingerprintFXObject != null)
                    {
                        mHintFingerprintFXObject.GetComponent<Animator>().Play("Outro");
                    }
                    break;
                }
                
                Vector3 direction = mVisualWaypoints[mNextWaypoint] - position;
                float distance = direction.magnitude;
                // Points closer than Epsilon are treated as reached, which avoids dividing by a
                // near-zero length.
                if(distance > Mathf.Epsilon) {
                    direction *= (1f / distance);
                    if (dt < distance)
                    {
                        position += dt * direction;
                        break;
                    }
                }
                
                position = mVisualWaypoints[mNextWaypoint];
                dt -= distance;
                
                mNextWaypoint += 1;
            }
            mHintHandFXObject.transform.position = position;
            if (mHintFingerprintFXObject != null)
            {
                mHintFingerprintFXObject.transform.position = position;
            }
        }
        else if (mState == AutoHintState.Outro)
        {
            // Snap to the last position in case we skipped past it
            if (mVisualWaypoints.Count > 0)
            {
                mHintHandFXObject.transform.position = mVisualWaypoints[mVisualWaypoints.Count-1];
                if (mHintFingerprintFXObject != null)
                {
                    mHintFingerprintFXObject.transform.position = mVisualWaypoints[mVisualWaypoints.Count-1];
                }
            }
        
            // When both animators reach their None state, the hint returns to None, and the next
            // update restarts Intro, so the gesture repeats.
            if (mHintHandFXObject.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("None"))
            {
                if (mHintFingerprintFXObject == null ||
                    mHintFingerprintFXObject.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("None"))
                {
                    SetState(AutoHintState.None);
                }
            }
        }
    }
    
    /// <summary>
    /// UIHighlight overlay control. The Highlight state is entered only once per None period, so a
    /// target node that is off stage at that moment leaves the overlay detached until a turn change
    /// resets it.
    /// </summary>
    protected void SetStateUIHighlight(AutoHintState state)
    {
        if (state == AutoHintState.None)
        {
            if (mUIHighlightNode != null)
            {
                mUIHighlightNode.Unparent();
            }
            if (mHintCardTargetFXObject != null)
            {
                mHintCardTargetFXObject.SetActive(false);
            }
        }
        else if (state == AutoHintState.Highlight)
        {
            if (mUIHighlightNode != null && mNodeToHighlight != null)
            {
                if (mNodeToHighlight.OnStage)
                {
                    mUIHighlightNode.SetParent(mNodeToHighlight);
                    mUIHighlightNode.ExpandToFill(mNodeToHighlight, 0f, 0f);
                }
                else
                {
                    mUIHighlightNode.Unparent();
                }
            }
            if (mHintCardTargetFXObject != null)
            {
                // The drop marker sits at the centre of TargetTile.
                mHintCardTargetFXObject.transform.position = FApp.VisWorld.GetTileCenterPoint(new Vector3(TargetTile.x, 0f, TargetTile.z));
                if (mHighlightCardID != FSimID.Invalid)
                {
                    FVisCard3D cardNode = FApp.PageVisWorld.SelfPlayerHand.GetCardNode3D(mHighlightCardID.ID);
                    if (cardNode != null && cardNode.TopTracker != null)
                    {
                        mHintCardTargetFXObject.SetMaterialRenderQueueRecursive(cardNode.TopTracker.LocalDepth + 100);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Counts down its own delay, then deletes the hint if the overlay or target node is missing or
    /// the game is over. Otherwise it enters Highlight once. For example, Delay 2 with 0.5-second
    /// frames waits four calls.
    /// </summary>
    public void UpdateUIHighlight(FVisWorld visWorld, FSimWorld simWorld, float deltaTime)
    {
        
        if (mUIHighlightDelay > Fix64.Zero)
        {
            mUIHighlightDelay -= (Fix64)deltaTime;
            if (mUIHighlightDelay > Fix64.Zero)
            {
                return;
            }
        }
        if (mUIHighlightNode == null || mNodeToHighlight == null || visWorld.GameOver)
        {
            mMarkedForDelete = true;
            return;
        }
        
        if (mState == AutoHintState.None)
        {
            SetState(AutoHintState.Highlight);
        }
    }
    
    /// <summary>
    /// Finds the unit by trigger name, then by the first Tags unit with a visual; Tags2 is not
    /// searched here. It attaches the effect to follow that unit's position only. With no unit
    /// found, the effect stays hidden.
    /// </summary>
    protected void SetStateUnitHighlight(AutoHintState state)
    {
        if (state == AutoHintState.None)
        {
            if (mHintUnitHighlightFXObject != null)
            {
                mHintUnitHighlightFXObject.SetActive(false);
            }
        }
        else if (state == AutoHintState.Highlight)
        {
            if (mHintUnitHighlightFXObject != null)
            {
                FVisUnit unit = null;
                if (!string.IsNullOrEmpty(Unit) && FApp.VisWorld != null)
                {
                    unit = FApp.VisWorld.GetUnitByTriggerName(Unit);
                }
                if (unit == null && FApp.VisWorld != null && FApp.VisWorld.SimWorld != null && Tags.Count > 0 && !string.IsNullOrEmpty(Player))
                {
                    FSimPlayer player = FApp.VisWorld.SimWorld.GetPlayer(Player);
                    List<FSimID> unitIDs = new List<FSimID>();
                    FApp.VisWorld.SimWorld.GetUnitsByTags(player, -1, -1, Tags, 0, unitIDs);
                    for (int i = 0; i < unitIDs.Count; ++i)
                    {
                        unit = FApp.VisWorld.GetVisUnit(unitIDs[i].ID);
                        if (unit != null)
                        {
                            break;
                        }
                    }
                }
                if (unit != null)
                {
                    unit.GO.AddAttachmentPositionOnly(mHintUnitHighlightFXObject);
                    mHintUnitHighlightFXObject.SetActive(true);
                }
            }
        }
    }
    
    /// <summary>
    /// Same delay pattern as UpdateUIHighlight. A missing unit deletes the hint, so it ends once
    /// the named or tagged unit is gone.
    /// </summary>
    public void UpdateUnitHighlight(FVisWorld visWorld, FSimWorld simWorld, float deltaTime)
    {
        
        if (mUnitHighlightDelay > Fix64.Zero)
        {
            mUnitHighlightDelay -= (Fix64)deltaTime;
            if (mUnitHighlightDelay > Fix64.Zero)
            {
                return;
            }
        }
        if (mHintUnitHighlightFXObject == null || visWorld.GameOver)
        {
            mMarkedForDelete = true;
            return;
        }
        
        FVisUnit unit = visWorld.GetUnitByTriggerName(Unit);
        if (unit == null && (Tags.Count > 0) && !string.IsNullOrEmpty(Player))
        {
            FSimPlayer player = simWorld.GetPlayer(Player);
            List<FSimID> unitIDs = new List<FSimID>();
            simWorld.GetUnitsByTags(player, -1, -1, Tags, 0, unitIDs);
            for (int i = 0; i < unitIDs.Count; ++i)
            {
                unit = visWorld.GetVisUnit(unitIDs[i].ID);
                if (unit != null)
                {
                    break;
                }
            }
        }
        if (unit == null)
        {
            mMarkedForDelete = true;
            return;
        }
        
        if (mState == AutoHintState.None)
        {
            SetState(AutoHintState.Highlight);
        }
    }
    
    /// <summary>
    /// PlayCard enter actions. The None state hides every effect, destroys the overlay node if one
    /// exists and clears the wait time. Because of that cleared wait, the next Intro passes on to
    /// Move after one update with a positive delta.
    /// </summary>
    protected void SetStateCardPlay(AutoHintState state)
    {
        bool isMobile = true;
        isMobile = true;
        
        if (state == AutoHintState.None)
        {
            if (mHintCardHighlightFXObject != null)
            {
                mHintCardHighlightFXObject.SetActive(false);
            }
            if (mHintCardTargetFXObject != null)
            {
                mHintCardTargetFXObject.SetActive(false);
            }
            if (mHintHandFXObject != null)
            {
                mHintHandFXObject.SetActive(false);
            }
            if (mHintCardTargetFXObject != null)
            {
                mHintCardTargetFXObject.SetActive(false);
            }
            
            if (mUIHighlightNode != null)
            {
                FNode.Cleanup(mUIHighlightNode);
                mUIHighlightNode = null;
            }
            
            if (mUIHighlightPointerObject != null)
            {
                mUIHighlightPointerObject.SetActive(false);
            }
            
            mAnimWaitTime = 0f;
        }

        else if  (state == AutoHintState.Intro)
        {

            // Get the Card we want to Highlight, 
            if (mHighlightCardID == FSimID.Invalid && !mCardIsPower)
            {
                FVisCard3D rightmostCard = FApp.PageVisWorld.SelfPlayerHand.GetRightMost3dCardOfType(CardName);
                if (rightmostCard == null || rightmostCard.SimCard == null)
                {
                    mMarkedForDelete = true;
                    return;
                }
                
                rightmostCard.AttachedFX = mHintCardHighlightFXObject;
                rightmostCard.transform.AddAttachment(mHintCardHighlightFXObject);
                mHighlightCardID = rightmostCard.SimCard.SimID;
            }
            
            // The pointer is created lazily here and reused by later loops.
            if (mUIHighlightPointerObject == null)
            {
                if (isMobile)
                {
                    mUIHighlightPointerObject = FUtil.ClonePrefab("Prefabs/UI/FXFTUEHand", Vector3.zero);
                }
                else
                {
                    mUIHighlightPointerObject = FUtil.ClonePrefab("Prefabs/UI/FXFTUECursor", Vector3.zero);
                }
            }
            if (mUIHighlightPointerObject != null)
            {
                mUIHighlightPointerObject.SetActive(true);
            }
            
            
            if (mHintCardTargetFXObject != null)
            {
                mHintCardTargetFXObject.SetActive(true);
            }
            
            if (mHighlightCardID != FSimID.Invalid)
            {
                FVisCard3D rightmostCardNode = FApp.PageVisWorld.SelfPlayerHand.GetCardNode3D(mHighlightCardID.ID);
                if (rightmostCardNode != null)
                {
                    rightmostCardNode.SetAsHintTrigger();
                    if (mHintCardHighlightFXObject != null && rightmostCardNode.TopTracker != null)
                    {
                        // Sorting the highlight at the card's top tracker depth keeps it drawn
                        // with the card.
                        mHintCardHighlightFXObject.SetMaterialRenderQueueRecursive(rightmostCardNode.TopTracker.LocalDepth);
                    }
                }
            }
            // Puts the pointer on the front-and-world camera layer with a fixed render queue, and
            // then hides it. Intro thus ends with the pointer and drop marker hidden, and
            // UpdatePlayCard's Move state shows them.
            if (mUIHighlightPointerObject != null)
            {
                mUIHighlightPointerObject.SetLayerRecursive(FApp.VisWorld.InfrontAndWorldCameraLayerID);
                mUIHighlightPointerObject.SetMaterialRenderQueueRecursive(5000);
                mUIHighlightPointerObject.SetActive(false);
            }
            
            if (mHintCardTargetFXObject != null)
            {
                mHintCardTargetFXObject.SetActive(false);
            }
        }
    }
    /// <summary>
    /// Set in Initialize from the PowerCard tag. Power hints track the table's power card instead
    /// of a hand card and have no highlight effect.
    /// </summary>
    private bool mCardIsPower = false;
    private bool mHasPowerHighlightPosition = false; //For pre-set initial drag marker position. ie if power card is not available
    /// <summary>
    /// World position of the matching power button, computed in Initialize.
    /// </summary>
    private Vector3 mHiglightPowerTarget;
    /// <summary>
    /// After its countdown, it resolves the target tile and loops the pointer from the card to that
    /// tile: Intro waits, Move sweeps the pointer, and Outro sets a pause and returns to Intro.
    /// Regular cards need the highlight and drop objects, while power cards need only the drop
    /// object.
    /// </summary>
    public void UpdatePlayCard(FVisWorld visWorld, FSimWorld simWorld, float deltaTime)
    {
        // If we specified a card name, we use the right most card in our hand with that name
        if (mCardPlayDelay > Fix64.Zero)
        {
            mCardPlayDelay -= (Fix64)deltaTime;
            if (mCardPlayDelay > Fix64.Zero)
            {
                return;
            }
        }

        if ((mHintCardHighlightFXObject == null && !mCardIsPower) || mHintCardTargetFXObject == null || visWorld.GameOver)
        {
            mMarkedForDelete = true;
            return;
        }
        
        // Get the screen pos for static hand on tap pos
        FPoint2 point = TargetTile;
        // Without a fixed tile, the target unit's current tile is looked up again on every call.
        // If no tile is found, the hint is deleted.
        if (point == FPoint2.invalid)
        {
            if (Tags.Count > 0 || Tags2.Count > 0 || !string.IsNullOrEmpty(TargetUnit))
            {
                FVisUnit unit = GetTargetUnit(simWorld, visWorld);
                if (unit != null)
                {
                    point = unit.GetTilePosition();
                }
            }
        }
        
        if (point == FPoint2.invalid)
        {
            mMarkedForDelete = true;
            return;
        }
        
        Vector3 finalPos = FApp.VisWorld.GetScreenPosition(new Vector3(TargetTile.x + 0.5f, 0.0f, TargetTile.z + 0.5f));
        finalPos.y += Futile.Screen.HalfHeight;
        
        //Position Card static
        if (mState == AutoHintState.None)
        {
            // Claims the player's AutoHintCardName only when it is empty, so the first claim
            // stands until Cleanup releases it.
            FVisPlayer visPlayer = visWorld.GetVisPlayer(visWorld.ControlPlayerID);
            if (visPlayer != null && string.IsNullOrEmpty(visPlayer.AutoHintCardName))
            {
                visPlayer.AutoHintCardName = CardName;
            }         
            SetState(AutoHintState.Intro);
        }

        //Animation
        else if (mState == AutoHintState.Intro) // Card Mover - Wait Until Card Animation Completed
        {                  
            // Parks the hidden pointer on the card, on the power card, or on the power button
            // position. It moves on once mAnimWaitTime drops below zero, or right away when
            // FConfigCore.TAN6463_AnimSpeed is false. For example, after Outro sets 0.54,
            // 0.1-second frames reach Move on the sixth call.
            FVisCard3D outCard = FApp.PageVisWorld.SelfPlayerHand.GetCardNode3D(mHighlightCardID.ID);
            
            if (mCardIsPower)
            {
                outCard = FApp.PageVisWorld.VisPlayerTable.GetPowerCard();
                
                if (outCard == null && mHasPowerHighlightPosition)
                {
                    mUIHighlightPointerObject.transform.position = mHiglightPowerTarget;
                }
            }
                        
            if (mUIHighlightPointerObject != null)
            {
                //Apply Position
                if (outCard != null)
                {
                    mUIHighlightPointerObject.transform.position = outCard.gameObject.transform.position;
                }
                
                mUIHighlightPointerObject.SetActive(false);
            }
            
            mAnimWaitTime -= deltaTime;
            if (mAnimWaitTime < 0 || !FConfigCore.TAN6463_AnimSpeed)
            {
                SetState(AutoHintState.Move);
                mCardLerp = 0f;
            }
        }
        else if (mState == AutoHintState.Move)          // Arrow Mover - After Card Animation
        {
            // The drop marker is shown at the target tile centre every frame of Move.
            mHintCardTargetFXObject.SetActive(true);
            mHintCardTargetFXObject.transform.position = FApp.VisWorld.GetTileCenterPoint(new Vector3((float)point.x, 0.0f, (float)point.z));
            
            if (FConfigCore.TAN6463_AnimSpeed)
            {
                mCardLerp += deltaTime * 0.704225362f; // 1.42ish second play
            }
            else
            {
                mCardLerp += deltaTime * 0.666666687f; //1.5 seconds
            }


            // Reaching 1 switches to Outro, but the rest of this call still places the pointer at
            // the fully lerped position.
            if (mCardLerp >= 1.0f)
            {
                SetState(AutoHintState.Outro);
            }
            
            Vector3 currentScreenPos = Vector3.zero;
            
            // The card is looked up each frame, so the sweep starts from where the card is now.
            // The highlight is hidden while the player drags it.
            FVisCard3D outCard = FApp.PageVisWorld.SelfPlayerHand.GetCardNode3D(mHighlightCardID.ID);
            if (mCardIsPower)
            {
                outCard = FApp.PageVisWorld.VisPlayerTable.GetPowerCard();
            }

            if (outCard != null && !outCard.mDelayDestroyCard)
            {
                currentScreenPos = outCard.CurrentWorldPosition;

                bool dragging = false;
                if (outCard.Dragging)
                {
                    dragging = true;
                }

                if (mHintCardHighlightFXObject != null)
                {
                    mHintCardHighlightFXObject.SetActive(!dragging);
                }
            }
            else if(mCardIsPower && outCard == null && mHasPowerHighlightPosition)
            {
                currentScreenPos = mHiglightPowerTarget;
            }
            else
            {
                if (!mCardIsPower)
                {
                    mMarkedForDelete = true;
                    return;
                }
                return;
            }
            
            Vector3 targetScreenPos = FApp.VisWorld.GetTileCenterPoint( new Vector3((float)point.x, 0.0f, (float)point.z) );
            
            if (mUIHighlightPointerObject != null)
            {
                // Compares the positions on the ground plane, with the card shifted 0.5 back in z,
                // and hides the pointer within 0.6. For example, a card at z 4.0 over a target at
                // z 3.5 gives distance 0, so the pointer hides.
                Vector3 target = targetScreenPos; Vector3 current = currentScreenPos;
                target.y = current.y = 0.0f;
                current.z -= .5f;
                
                float distCurrentToTarget = Vector3.Distance(target, current);
                if (distCurrentToTarget < .6f)
                {
                    mUIHighlightPointerObject.SetActive(false);
                }
                else
                {
                    mUIHighlightPointerObject.SetActive(true);
                }

                // Position left hand card the left most, because there is people on 
                // the right hand side, dont want them to be blocked.

                if (targetScreenPos.x < 4f)
                {
                    targetScreenPos.x += -.1f;
                }

                // Shifts the end point 0.5 forward in z, matching the shift applied to the card
                // position above.
                targetScreenPos.z += .5f;
                
                // Vector3.Lerp clamps the factor to 1, so an overshooting mCardLerp leaves the
                // pointer on the target.
                Vector3 newPos = Vector3.Lerp(currentScreenPos, targetScreenPos, mCardLerp);
                mUIHighlightPointerObject.transform.position = newPos;
            }
        }
        else if (mState == AutoHintState.Outro)
        {
            // The loop has no exit of its own; it repeats until the card or target disappears or
            // the game ends.
            mAnimWaitTime = 0.54f; // Minimum time to display
            SetState(AutoHintState.Intro);
        }
    }
    
    /// <summary>
    /// The Highlight state attaches the glow to the rightmost hand card named CardName and sorts it
    /// with that card. A missing name or card deletes the hint.
    /// </summary>
    protected void SetStateCardHighlight(AutoHintState state)
    {
        if (state == AutoHintState.None)
        {
            if (mHintCardHighlightFXObject != null)
            {
                mHintCardHighlightFXObject.SetActive(false);
            }
        }
        else if (state == AutoHintState.Highlight)
        {
            if (string.IsNullOrEmpty(CardName))
            {
                mMarkedForDelete = true;
                return;
            }
            
            FVisCard3D rightmostCard = FApp.PageVisWorld.SelfPlayerHand.GetRightMost3dCardOfType(CardName);
            if (rightmostCard == null)
            {
                mMarkedForDelete = true;
                return;
            }

            if (mHintCardHighlightFXObject != null)
            {
                rightmostCard.AttachedFX = mHintCardHighlightFXObject;
                rightmostCard.transform.AddAttachment(mHintCardHighlightFXObject);
                if (rightmostCard.TopTracker != null)
                {
                    mHintCardHighlightFXObject.SetMaterialRenderQueueRecursive(rightmostCard.TopTracker.LocalDepth);
                }
            }
        }
    }

    /// <summary>
    /// Enters Highlight once, and after that only watches for game over. A missing highlight object
    /// deletes the hint before either step.
    /// </summary>
    public void UpdateHighlightCard(FVisWorld visWorld, FSimWorld simWorld, float deltaTime)
    {
        if (mHintCardHighlightFXObject == null)
        {
            mMarkedForDelete = true;
            return;
        }
        
        if (mState == AutoHintState.None)
        {
            SetState(AutoHintState.Highlight);
        }
        else if(mState == AutoHintState.Highlight)
        {
            if (visWorld.GameOver)
            {
                mMarkedForDelete = true;
                return;
            }
        }
    }
}
