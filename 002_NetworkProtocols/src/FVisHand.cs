/*
 * Manages one player's hand of cards. It keeps a list of simulation card IDs in step with the
 * simulation player's hand pile, and shows each card either as a 2D node in a fanned stack or as a
 * 3D card object laid out under a root attached to the camera. AddCard creates hidden cards and
 * queues them; DealCards defers the queue to the end of the frame and animates each card in after
 * a staggered delay. UpdateLoop must run every frame: it repositions the 3D root, re-lays out the
 * fan when it is marked dirty, and finishes the delayed removal of a played 2D card. Selecting a
 * card raises it and, after a short delay, docks Play and Discard buttons beside it; Play either
 * enters targeting mode or sends a play-card command. Use3DHand decides which of the two parallel
 * sets of lists and in-play slots each method works on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A scene node that owns the hand's layout stack, the Play and Discard buttons and a placeholder
/// node the buttons dock against. The Modes value is fixed at construction.
/// </summary>
public class FVisHand : FNode
{


    // -------------------------------------------------------------------------------------------------------------------
    // ------------------------------------------------ CLASSES & TYPES ------------------------------------------------
    // -------------------------------------------------------------------------------------------------------------------
    public enum Modes
    {
        /// <summary>
        /// Self fans upward and uses the larger sizes. Ally and Enemy both fan downward, and
        /// Layout3DHand mirrors their y offsets and rotations with a factor of -1.
        /// </summary>
        Self = 0,
        Ally = 1,
        Enemy = 2
    }

    /// <summary>
    /// One card waiting in the 2D deal queue. DealCardsInternal reads only Card from it, so
    /// DealMode and StartScreenPosition have no effect on how a 2D card is dealt.
    /// </summary>
    public class FCardToDealEntry
    {
        /// <summary>
        /// Leaves DealMode at FromDeck, the enum's zero value, and StartScreenPosition at zero; the
        /// other factories build on this one.
        /// </summary>
        public static FCardToDealEntry Create(FVisCard card)
        {
            FCardToDealEntry entry = new FCardToDealEntry();
            entry.Card = card;
            return entry;
        }

        public static FCardToDealEntry CreateFromDeck(FVisCard card)
        {
            FCardToDealEntry entry = Create(card);
            entry.DealMode = CardDealModes.FromDeck;
            return entry;
        }

        /// <summary>
        /// An unsummon entry records the screen point the card should appear to return from.
        /// </summary>
        public static FCardToDealEntry CreateUnsummon(FVisCard card, Vector2 startScreenPosition)
        {
            FCardToDealEntry entry = Create(card);
            entry.DealMode = CardDealModes.Unsummon;
            entry.StartScreenPosition = startScreenPosition;
            return entry;
        }

        public CardDealModes DealMode;
        public FVisCard Card;
        public Vector2 StartScreenPosition;
    }

    /// <summary>
    /// 3D counterpart of FCardToDealEntry. DealCards3DInternal branches on DealMode and reads
    /// StartScreenPosition only for Unsummon entries.
    /// </summary>
    public class FCardToDealEntry3D
    {
        public static FCardToDealEntry3D Create( FVisCard3D card )
        {
            FCardToDealEntry3D entry = new FCardToDealEntry3D();
            entry.Card = card;
            return entry;
        }

        public static FCardToDealEntry3D CreateFromDeck( FVisCard3D card )
        {
            FCardToDealEntry3D entry = Create( card );
            entry.DealMode = CardDealModes.FromDeck;
            return entry;
        }

        public static FCardToDealEntry3D CreateUnsummon( FVisCard3D card, Vector2 startScreenPosition )
        {
            FCardToDealEntry3D entry = Create( card );
            entry.DealMode = CardDealModes.Unsummon;
            entry.StartScreenPosition = startScreenPosition;
            return entry;
        }

        public CardDealModes DealMode;
        public FVisCard3D Card;
        public Vector2 StartScreenPosition;

    }

    public enum CardDealModes
    {
        /// <summary>
        /// FromDeck is 0 and therefore the default for a new entry. In 3D it slides the card in
        /// from 600 units off the hand's edge; Unsummon grows it at a screen point and flies it
        /// into its slot.
        /// </summary>
        FromDeck = 0,
        Unsummon
    }


    // -------------------------------------------------------------------------------------------------------------------
    // --------------------------------------------------- CONSTANTS ---------------------------------------------------
    // -------------------------------------------------------------------------------------------------------------------
    public static float cFanRotation = 10.0f;
    /// <summary>
    /// Each radius pairs with the end rotation above it. The end rotation is the angle in degrees
    /// of the outermost card on each side, so a Self fan spans -10 to +10 degrees. The radius sets
    /// how far a card drops as its angle grows.
    /// </summary>
    public static float cFanRadius = 100.0f;

    public static float cFanRotationEnemy = 15.0f;
    public static float cFanRadiusEnemy = 100.0f;

    public static float cFanRotationAlly = 20.0f;
    public static float cFanRadiusAlly = 100.0f;

    /// <summary>
    /// The x value is the widest the 3D fan may spread, reached at five or more cards. Fewer cards
    /// get a proportional share: two Self cards may spread at most 2/5 of 768, which is 307.2.
    /// </summary>
    public static Vector2 cFanSize = new Vector2(768.0f, 64.0f);
    public static Vector2 cFanSizeEnemy = new Vector2(400.0f, 64.0f);
    public static Vector2 cFanSizeAlly = new Vector2(400.0f, 64.0f);

    /// <summary>
    /// Node size per mode. The constructor docks the stack inside the bottom of the hand with this
    /// size.
    /// </summary>
    public static Vector2 cDefaultSizeSelf = new Vector2(840.0f, 128.0f);
    public static Vector2 cDefaultSizeAlly = new Vector2(400.0f, 128.0f);
    public static Vector2 cDefaultSizeEnemy = new Vector2(768.0f, 128.0f);

    /// <summary>
    /// A zero x margin means cards in the 3D layout sit edge to edge before any squeeze is applied.
    /// </summary>
    public static Vector2 cStackMargin = new Vector2(0.0f, 0.0f);

    /// <summary>
    /// Vertical lift for a selected card: 375 on small mobile screens, 250 on other mobile, 125
    /// elsewhere. Ally and Enemy hands use the negative inverted offset because their fans open
    /// downward. The holding offset's y is where Layout3DHand parks a card held for targeting.
    /// </summary>
    public static Vector2 cSelectedCardOffsetMobile = new Vector2(0.0f, 250.0f);
    public static Vector2 cSelectedCardOffsetMobileSmallScreen = new Vector2(0.0f, 375.0f);
    public static Vector2 cSelectedCardOffset = new Vector2(0.0f, 125.0f);
    public static Vector2 cHoldingPositionCardOffset = new Vector2( 0.0f, 80.0f );
    public static Vector2 cSelectedCardOffsetInverted = new Vector2(0.0f, -100.0f);


    /// <summary>
    /// World-unit distance from the camera at which Init3DHand places the 3D stack root.
    /// AnimPlayCard uses three quarters of it, 9 units, as the depth of the card's pause point on
    /// screen.
    /// </summary>
    public static float cDistToCameraHand = 12.0f;


    // -------------------------------------------------------------------------------------------------------------------
    // ------------------------------------------------- PROPERTIES ----------------------------------------------------
    // -------------------------------------------------------------------------------------------------------------------
    public FVisWorld VisWorld { get; protected set; }

    public FNode CardPlaceholder
    {
        get { return mCardPlaceholder; }
    }
    public Vector2 Size
    {
        get { return mSize; }
    }

    public int PlayerID { get; protected set; }

    public TangoSim.FSimPlayer SimPlayer
    {
        get
        {
            // Null when there is no world or simulation world; many methods stop early when this
            // is null.
            return (VisWorld != null && VisWorld.SimWorld != null ? VisWorld.SimWorld.GetPlayer(PlayerID) : null);
        }
    }
    public FVisPlayer VisPlayer
    {
        get
        {
            // Looks the player up by PlayerID, which Clear sets to -1 until Fill assigns a new
            // one.
            return (VisWorld != null ? VisWorld.GetVisPlayer(PlayerID) : null);
        }
    }

    /// <summary>
    /// -1 means no card is selected. UnselectCard, RemoveCard and Clear all reset it to -1.
    /// </summary>
    public int SelectedCardID { get { return mSelectedCardID;  } }

    /// <summary>
    /// Returns the live list field itself, so callers see and can change the hand's current order.
    /// </summary>
    public List<FVisCard3D> Hand3DCards { get { return m3DCards; } }

    public FVisCard3D CardInPlay3D
    {
        get { return mCardInPlay3D; }
    }

    public FUIButton PlayCardButton
    {
        get { return mPlayCardButton; }
    }

    // -------------------------------------------------------------------------------------------------------------------
    // ------------------------------------------------- MEMBER VARS ---------------------------------------------------
    // -------------------------------------------------------------------------------------------------------------------
    public Modes mMode;
    /// <summary>
    /// Replaced in the constructor with the size for the chosen mode.
    /// </summary>
    protected Vector2 mSize = cDefaultSizeSelf;

    protected FSlicedSprite mBackground;
    /// <summary>
    /// The 2D layout container. 2D card nodes are its children while in hand, and selection changes
    /// their size and offset through it.
    /// </summary>
    protected FNodeStack mStack;
    /// <summary>
    /// IDs of every card in the hand in both 2D and 3D modes. HasCard, IsInHand and Sync use this
    /// list. A card moved to the in-play slot leaves it.
    /// </summary>
    protected List<int> mCardIDs = new List<int>();
    protected List<FVisCard> mCardNodes = new List<FVisCard>();
    /// <summary>
    /// The 2D card that has left the hand to be played. Only one at a time; ForceCardInPlay refuses
    /// while the slot is occupied.
    /// </summary>
    protected FVisCard mCardInPlay;


    /// <summary>
    /// Set by DelayDestroyCardInPlay. UpdateLoop cleans up mCardInPlay once Time.time passes
    /// mDestroyCardTime.
    /// </summary>
    public bool mDelayDestroyCard = false;
    public float mDestroyCardTime = 0.0f;

    protected FNode mCardPlaceholder;
    protected int mSelectedCardID = -1;
    /// <summary>
    /// Cards added but not yet dealt. Emptied once their deal animations are queued.
    /// </summary>
    protected List<FCardToDealEntry> mCardsToDeal = new List<FCardToDealEntry>();
    /// <summary>
    /// Result of the last CanPlayCardAnywhere check in ShowCardExtras. HandlePlayCardButtonDisabled
    /// shows an error for it unless it is Success.
    /// </summary>
    protected TangoSim.CanPlayCardResults mPlayButtonDisabledReason = TangoSim.CanPlayCardResults.Success;
    /// <summary>
    /// True from SelectCard until HideCardExtras. The delayed ShowCardExtras and ShowCardTooltip
    /// check it so they do nothing once the selection has been dropped.
    /// </summary>
    protected bool mCardExtrasVisible = false;
    protected Coroutine mDelayShowExtrasRoutine;
    protected Coroutine mDelayShowToolTipRoutine;

    /// <summary>
    /// AddTo3DHand sets both dirty flags, and Layout3DHand clears them.
    /// </summary>
    public bool mDynamicTextDirty = false;
    public bool mCardHighlightDirty = false;

    /// <summary>
    /// Every method checks this on each call. The 2D and 3D cards live in separate lists, so cards
    /// created under one setting are not handled by the other path.
    /// </summary>
    public bool Use3DHand = true;
    /// <summary>
    /// Asks UpdateLoop to run Layout3DHand on its next pass.
    /// </summary>
    public bool m3DHandDirty = false; 

    /// <summary>
    /// Parent transform for 3D hand cards and the 3D in-play card. Init3DHand creates it and
    /// attaches it to the camera.
    /// </summary>
    public GameObject StackRoot;

    /// <summary>
    /// Screen-space position the stack root was last built from, taken from this node's Position.
    /// </summary>
    Vector2 mStackLayoutPos2D;

    /// <summary>
    /// Ordered left to right as laid out. Layout3DHand links neighbouring cards by this order and
    /// uses the index as base depth.
    /// </summary>
    private List<FVisCard3D> m3DCards = new List<FVisCard3D>();
    protected FVisCard3D mCardInPlay3D;
    protected List<FCardToDealEntry3D> mCardsToDeal3D = new List<FCardToDealEntry3D>();
    /// <summary>
    /// Makes several DealCards calls within one frame schedule a single DealCardsInternal.
    /// </summary>
    protected bool mDealCalledThisFrame;
    /// <summary>
    /// Both buttons are allocated once in the constructor and parented to this node only while
    /// shown.
    /// </summary>
    protected FUIButton mDiscardButton;
    protected FUIButton mPlayCardButton;
    protected int mErrorNotifyID = -1;
    // -------------------------------------------------------------------------------------------------------------------
    // ---------------------------------------------- CONSTRUCTION {& METHODS} -----------------------------------------
    // -------------------------------------------------------------------------------------------------------------------
    public FVisHand(FVisWorld visWorld, Modes mode, string name) : base(name)
    {
        VisWorld = visWorld;
        mMode = mode;
        // Size and stack mode are picked per mode. The fan settings below use the same nested
        // choices as Layout3DHand, so the 2D stack and 3D layout share one set of constants.
        mSize = (mode == Modes.Self ? cDefaultSizeSelf : (mode == Modes.Ally ? cDefaultSizeAlly : cDefaultSizeEnemy));
        FNodeStack.Modes stackMode = (mode == Modes.Self ? FNodeStack.Modes.FanUp : (mode == Modes.Ally ? FNodeStack.Modes.FanDown : FNodeStack.Modes.FanDown));
        mStack = new FNodeStack(Name + "Stack", stackMode, cStackMargin.x);
        mStack.SetParent(this);
        mStack.FanDimensions = (mode == Modes.Self ? cFanSize : (mode == Modes.Ally ? cFanSizeAlly : cFanSizeEnemy));
        mStack.FanEndRotation = (mode == Modes.Self ? cFanRotation : (mode == Modes.Ally ? cFanRotationAlly : cFanRotationEnemy));
        mStack.FanRadius = (mode == Modes.Self ? cFanRadius : (mode == Modes.Ally ? cFanRadiusAlly : cFanRadiusEnemy));
        // Docks the stack inside the bottom of this node at the mode's size.
        mStack.DockInside(this, InnerDock.Bottom, mSize);
        
        
        mDiscardButton = FUI.Buttons.AllocateStandardButton2("Discard",HandleDiscard);
        mDiscardButton.SetBackground("SpindleButtonBlue.png");
        // Touching a disabled button runs these handlers, which only show an error message.
        mDiscardButton.AddHandleDisabled(HandleDiscardDisabled);


        mPlayCardButton = FUI.Buttons.AllocateStandardButton2("PlayButtonLowercase", HandlePlayCardButtonPress);
        mPlayCardButton.SetBackground("SpindleButtonGreen.png");
        mPlayCardButton.AddHandleRelease(HandlePlayCardButtonPress);
        mPlayCardButton.AddHandleDisabled(HandlePlayCardButtonDisabled);

        // ShowCardExtras repositions this node over the selected card so the buttons can dock
        // outside it.
        mCardPlaceholder = new FNode(Name + ".CardPlaceholder");
        mCardPlaceholder.SetParent(this);
    }

    public bool Is3DHand()
    {
        return Use3DHand;
    }

    /// <summary>
    /// Only re-runs Init3DHand, which positions the stack root; it does not lay out any cards.
    /// </summary>
    public void Do3DLayout()
    {
        Init3DHand();
    }

    /// <summary>
    /// Called from UpdateLoop every frame. Does nothing in 2D mode or without a camera, so
    /// StackRoot stays null until a camera exists. AddTo3DHand and ForceCardInPlay(FVisCard3D)
    /// parent cards to StackRoot and need it created first.
    /// </summary>
    public void Init3DHand()
    {
        if (!Use3DHand)
        {
            return;
        }
        if (VisWorld.Camera==null)
        {
            return;
        }

        // Constraints are resolved first so Position reflects this frame's docking before it is
        // converted.
        ResizeConstraintsInGraph();

        mStackLayoutPos2D = Position;

        float rot = 0.0f;

        // Converts the node's 2D screen position into a world point 12 units in front of the
        // camera.
        Vector3 handStackRoot = Futile.ScreenToWorldPosition(VisWorld.Camera, mStackLayoutPos2D, cDistToCameraHand);

        if(StackRoot==null)
        {
            StackRoot = new GameObject("stackRoot");

        }

        // Parenting to the camera keeps the hand fixed on screen as the camera moves. The
        // 45-degree X rotation tilts the stack; rot is zero, so there is no roll.
        StackRoot.transform.parent = VisWorld.Camera.transform;
        StackRoot.transform.position = handStackRoot;
        StackRoot.transform.rotation = Quaternion.Euler(45.0f, 0.0f, rot);
    }

    /// <summary>
    /// Appends at the right end of the hand. The local x equals the new count, so the first card
    /// sits at 1, until Layout3DHand assigns real targets. The dirty flags set here trigger that
    /// layout on the next UpdateLoop.
    /// </summary>
    void AddTo3DHand(FVisCard3D card)
    {
        m3DCards.Add(card);
        card.gameObject.transform.parent = StackRoot.transform;
        card.gameObject.transform.localPosition = new Vector3(m3DCards.Count, 0.0f, 0.0f);
        card.gameObject.transform.localRotation = Quaternion.identity;
        m3DHandDirty = true;
        mDynamicTextDirty = true;
    }

    /// <summary>
    /// Computes each 3D card's TargetOffset and TargetRotation from the mode's fan constants and
    /// the card extents, and links each card to its neighbours. Cards are spread symmetrically
    /// about x = 0 and squeezed when they exceed the allowed width.
    /// </summary>
    void Layout3DHand()
    {
        m3DHandDirty = false;


        float stackMargin = cStackMargin.x;
        Vector2 stackMaxSize = (mMode == Modes.Self ? cFanSize : (mMode == Modes.Ally ? cFanSizeAlly : cFanSizeEnemy));
        float fanEndRotation = (mMode == Modes.Self ? cFanRotation : (mMode == Modes.Ally ? cFanRotationAlly : cFanRotationEnemy));
        float fanRadius = (mMode == Modes.Self ? cFanRadius : (mMode == Modes.Ally ? cFanRadiusAlly : cFanRadiusEnemy));
        // Every mode but Self flips y offsets and rotations, so those fans open downward.
        bool invert = (mMode == Modes.Self ? false : true);
        float yoffset = 0.0f;
        // Cards held for targeting take no part in the fan. One held card switches the whole hand
        // into the holding layout.
        int inHandCardCount = m3DCards.Count( c => !c.InHoldingPosition );
        bool hasHoldingCards = m3DCards.Count - inHandCardCount > 0;
        float totalSize = 0.0f;

        if (m3DCards.Count > 0)
        {
            ClearOutNullCards();
            totalSize = stackMargin * (inHandCardCount - 1);

            // Adds width plus x offset for each non-holding card among the first inHandCardCount
            // entries.
            for (int i1 = 0; i1 < inHandCardCount; ++i1)
            {
                if (m3DCards[i1].InHoldingPosition)
                {
                    continue;
                }
                totalSize += m3DCards[i1].Extents.width + m3DCards[i1].Offset.x;
            }

            float maxTotalSize = stackMaxSize.x;
            // With fewer than five cards the allowed width shrinks proportionally. Three Self
            // cards get 3/5 of 768, which is 460.8.
            if (inHandCardCount < 5.0f )
            {
                maxTotalSize = ( inHandCardCount / 5.0f ) * stackMaxSize.x;
            }

            float totalSizeScale = 1.0f;
            // Cards wider than the limit are squeezed by a shared factor. Three cards 200 wide
            // total 600 against 460.8, giving a scale of 0.768 and a totalSize of 460.8.
            if (totalSize > maxTotalSize)
            {
                totalSizeScale = maxTotalSize / totalSize;
                totalSize = maxTotalSize;
            }

            float deck_rotation = 0.0f;

            // Spreads the rotation evenly from -end to +end. Three Self cards step by 10*2/2 = 10
            // degrees, giving -10, 0 and +10. A single card keeps a step of 0.
            if (inHandCardCount > 1)
            {
                deck_rotation = fanEndRotation * 2.0f / (inHandCardCount - 1);
            }

            // With radius 100 and 10 degrees the base is
            // 100 * cos(10) ≈ 98.48, the height of the outermost card.
            float baseOffset = (fanRadius * Mathf.Sin((90.0f - fanEndRotation) * Mathf.Deg2Rad));

            float cardRotation = -fanEndRotation;
            // The fan starts half the total width left of centre, shifted by a quarter card. In
            // the three-card example this is -230.4 + 50 = -180.4, and the step of 200*0.768 =
            // 153.6 places the cards at -180.4, -26.8 and 126.8.
            float offsetX = - totalSize / 2.0f + m3DCards[0].Extents.width / 4.0f;

            float offsetPerCard_y = 0.0f;

            float currStackMargin = yoffset;

            bool doTightLayout = inHandCardCount > 1;
            // yoffset is 0, so currStackMargin is 0. This makes doTightLayoutAnim false and
            // cardSizeAnim always 0.
            bool doTightLayoutAnim = currStackMargin > float.Epsilon && doTightLayout;

            float invertF = invert ? -1.0f : 1.0f;
            for (int i = 0; i < m3DCards.Count; ++i)
            {
                // Height above the outermost card. At -10 degrees, sin(100°)*100 - 98.48 is 0; at
                // 0 degrees it is 100 - 98.48 = 1.52, times 3 = 4.56, and times 1.4 below that is
                // about 6.4. The centre card rises and the edges fall, giving the arc.
                offsetPerCard_y = fanRadius * Mathf.Sin((90.0f - cardRotation) * Mathf.Deg2Rad);
                offsetPerCard_y = offsetPerCard_y - baseOffset;
                offsetPerCard_y *= 3.0f;

                FVisCard3D card = m3DCards[i];

                if( i > 0 )
                {
                    // Each card learns its left and right neighbour, rebuilt on every layout from
                    // list order.
                    card.PrevHandCard = m3DCards[i-1];
                    m3DCards[i - 1].NextHandCard = card;
                }

                Rect cardExtents = card.Extents;

                float cardSizeAnim = doTightLayoutAnim ? 0.5f * (cardExtents.width + currStackMargin) : 0.0f;

                float offsetX_final = offsetX + card.Offset.x - cardSizeAnim;
                float offsetY_final = invertF * offsetPerCard_y + card.Offset.y;

                // All cards ignore input while any card is held for targeting.
                card.InputEnabled = !hasHoldingCards;

                if (card.InHoldingPosition)
                {
                    // The held card is centred by the same quarter-width shift and raised to the
                    // holding height with no rotation.
                    card.TargetOffset = new Vector2(m3DCards[0].Extents.width / 4.0f, cHoldingPositionCardOffset.y);
                    card.TargetRotation = 0.0f;
                }
                else if( hasHoldingCards )
                {
                    // The rest drop out of view to y -512. offsetX and cardRotation only advance
                    // in the normal branch, so these cards all share the starting x plus their own
                    // offset.
                    card.TargetOffset = new Vector2(offsetX_final, -512.0f);
                }
                else
                {
                    // Both the current and the target rotation are set, so the rotation snaps
                    // rather than animates. A single card is kept upright.
                    card.TargetOffset = new Vector2(offsetX_final, offsetY_final * 1.4f );
                    if ( doTightLayout )
                    {
                        card.SetRotation( invertF *cardRotation);
                        card.TargetRotation = invertF * cardRotation;
                    }

                    else
                    {
                        card.SetRotation(0.0f);
                        card.TargetRotation = 0.0f;
                    }

                    cardRotation += deck_rotation;
                    // Advances by scaled width, so the squeeze factor applies to spacing only and
                    // not to card size.
                    offsetX += (card.Extents.width + currStackMargin) * totalSizeScale;
                }

                card.SetScale();

                card.UpdateArtIfFontChanged();
                card.TryShowHighlight();
                // The list index becomes the base depth, so each card's depth follows its
                // left-to-right order.
                int baseDepth = i;
                card.SetBaseDepth(baseDepth);
            }

        }

        mCardHighlightDirty = false;
        mDynamicTextDirty = false;
    }

    /// <summary>
    /// Re-runs the highlight check on every non-null card in the hand.
    /// </summary>
    public void CheckCardHighlight()
    {
        if (m3DCards == null)
        {
            return;
        }

        for ( int i = 0; i < m3DCards.Count; ++i)
        {
            FVisCard3D card = m3DCards[i];
            if (card == null)
            {
                continue;
            }

            card.TryShowHighlight();
        }
    }

    /// <summary>
    /// Re-runs TryShowHighlight on every card except those whose proto card name equals ignoreCard.
    /// Cards without a sim card are skipped.
    /// </summary>
    public void DisableCardHighlight( string ignoreCard)
    {
        if (m3DCards == null)
        {
            return;
        }

        for (int i = 0; i < m3DCards.Count; ++i)
        {
            FVisCard3D card = m3DCards[i];
            if (card == null)
            {
                continue;
            }

            TangoSim.FSimCard simCard = card.SimCard;
            if (simCard == null)
            {
                continue;
            }

            if ( ignoreCard == simCard.ProtoCardName )
            {
                continue;
            }

            card.TryShowHighlight();
        }
    }

    /// <summary>
    /// Compares only the screen x of each card's world position, using FApp.VisWorld's camera.
    /// Returns null for an empty hand; ties keep the earlier card.
    /// </summary>
    public FVisCard3D GetClosest3dCardToScreenPosHoriz(Vector3 screenPos)
    {
        float smallestScreenDist = float.MaxValue;
        FVisCard3D closestCard = null;

        int count = m3DCards.Count;
        for (int i = 0; i < count; ++i)
        {
            Vector3 cardPos = FApp.VisWorld.Camera.WorldToScreenPoint(m3DCards[i].transform.position);
            float d = Mathf.Abs( cardPos.x - screenPos.x );
            if( d < smallestScreenDist)
            {
                smallestScreenDist = d;
                closestCard = m3DCards[i];
            }
        }
        return closestCard;
    }

    /// <summary>
    /// Scans from the right end, so among several copies of the same card it returns the last one
    /// in layout order. Returns null if there is none.
    /// </summary>
    public FVisCard3D GetRightMost3dCardOfType(string cardName)
    {
        int count = m3DCards.Count;
        for (int i = count - 1; i >= 0; --i)
        {
            if (m3DCards[i].SimProtoCard.Name == cardName)
            {
                return m3DCards[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Per-frame driver: reposition the root, lay out only when dirty, then run the 2D delayed
    /// destroy.
    /// </summary>
    public void UpdateLoop()
    {
        Init3DHand();

        if (m3DHandDirty)
        {
            Layout3DHand();
        }


        if (mDelayDestroyCard && mCardInPlay != null && Time.time > mDestroyCardTime)
        {
            mDelayDestroyCard = false;
            
            // The 2D card already faded out through the tweens started in DelayDestroyCardInPlay;
            // here its node is cleaned up and the slot freed.
            FNode.Cleanup(mCardInPlay);
            mCardInPlay = null;
        }
    }

    /// <summary>
    /// Plays out and destroys the card in the in-play slot if its ID matches cardID. Other IDs are
    /// ignored.
    /// </summary>
    public void DelayDestroyCardInPlay(int cardID, float time)
    {
        // Any time above 0.11 s is replaced by the card's CardPlayedAnimTime when that is
        // positive. If both a 2D and a 3D card are in play, the 3D card's time wins because it is
        // checked last.
        if (time > 0.11f)
        {
            if (mCardInPlay != null && mCardInPlay.SimProtoCard.ClientInfo != null)
            {
                if (mCardInPlay.SimProtoCard.ClientInfo.CardPlayedAnimTime > 0.0f)
                {
                    time = mCardInPlay.SimProtoCard.ClientInfo.CardPlayedAnimTime;
                }
            }

            if (mCardInPlay3D != null && mCardInPlay3D.SimProtoCard.ClientInfo != null )
            {
                if (mCardInPlay3D.SimProtoCard.ClientInfo.CardPlayedAnimTime > 0.0f)
                {
                    time = mCardInPlay3D.SimProtoCard.ClientInfo.CardPlayedAnimTime;
                }
            }
        }

        // The 2D branch runs when the hand is 2D or a 2D card occupies the slot. It always
        // returns, even when the ID does not match.
        if (!Use3DHand || mCardInPlay!=null)
        {
            if (mCardInPlay == null || mCardInPlay.SimCardID != cardID)
            {
                return;
            }
            mDelayDestroyCard = true;
            mDestroyCardTime = time + Time.time;
            mCardInPlay.DestroyCycle = true;
            mCardInPlay.CardActivateEffects();
            // Scale and alpha both ease to 0 over the same duration that UpdateLoop waits before
            // cleanup.
            FEntityActionSpawn spawn = new FEntityActionSpawn(
                new FEntityActionTweenPropertyToFloat(time, "Scale", 0.0f, GoEaseType.ExpoInOut),
                new FEntityActionTweenPropertyToFloat(time, "Alpha", 0.0f, GoEaseType.ExpoInOut));

            mCardInPlay.AddAction(spawn);

            return;
        }

        if(mCardInPlay3D==null || mCardInPlay3D.SimCardID!=cardID)
        {
            return;
        }
        mCardInPlay3D.SetBaseTrackerOffset(-2000);


        // Final world offset from the card's position: z -0.3, or (0, -0.35, -0.43) when the
        // summoned unit is tagged Building.
        Vector3 cardFinalOffset = new Vector3( 0.0f, 0.0f, -0.3f ); 
        string summonUnitName =mCardInPlay3D.SimProtoCard.GetSummonProtoUnit();
        if( FCoreUtil.Valid( summonUnitName ) )
        {
            TangoSim.FSimProtoUnit unit = TangoSim.FSimProtoUnitManager.GetProtoUnit( summonUnitName );
            if (unit != null)
            {
                if( unit.IsTag("Building"))
                {
                    cardFinalOffset.y += -0.35f;
                    cardFinalOffset.z += -0.13f;
                }
            }
        }
        float cardTilt = -45.0f;

        // Cards played by AnimPlayCard move on to their TileGoal target and finish flat instead of
        // tilted at -45.
        if ( mCardInPlay3D.mAnimCast )
        {
            cardFinalOffset += mCardInPlay3D.TileGoal;
            cardTilt = 0.0f;
        }

        // Captured because mCardInPlay3D is set to null below, before the sequence's callback
        // runs.
        FVisCard3D _this = mCardInPlay3D;
        FEntityActionSpawn animStart = new FEntityActionSpawn(
            new FEntityActionTweenPropertyToFloat(time * 0.25f, "Anim_Tilt", cardTilt, GoEaseType.Linear), 
            new FEntityActionTweenPropertyToVector3(time * 0.25f, "Anim_OffsetWorldPos", cardFinalOffset, GoEaseType.Linear));

        FEntityActionSpawn animRelease = new FEntityActionSpawn(
            new FEntityActionTweenPropertyToFloat( time * 0.1f, "Anim_Scale", 0.1f, GoEaseType.Linear ));

        // Move and tilt over 25% of time, trigger effects, wait 55%, then shrink to 0.1 over 10%.
        // For time 1.2 that is 0.3 + 0.66 + 0.12 = 1.08 s, finishing before DelayDestroy at 1.2 s.
        FEntityActionSequence sequence = new FEntityActionSequence(
            animStart,
            new FEntityActionCallMethod(() => {_this.CardActivateEffects();}, false )
            ,new FEntityActionDelay( time * 0.55f,false )
            , animRelease
            
            );

        // Runs while mCardInPlay3D is still set, so the effect position uses this card's
        // transform.
        UpdateLogicalPositions( cardFinalOffset );

        mCardInPlay3D.AddAction(sequence);       

        mCardInPlay3D.DestroyCycle = true;
        mCardInPlay3D.DelayDestroy(time + Time.time);
        // Clearing the slot lets the next played card be forced into play while this one finishes
        // animating.
        mCardInPlay3D = null;
    }

    /// <summary>
    /// Publishes two named world positions for later effects: CardEffect at the in-play card plus
    /// the given offset, and UI.PlayerMana at the enemy or own mana icon depending on the card
    /// owner. Does nothing without an in-play 3D card.
    /// </summary>
    void UpdateLogicalPositions(Vector3 cardFinalOffset)
    {
        if (mCardInPlay3D != null && mCardInPlay3D.transform != null)
        {
            int cardEffect3dPositionID = FVisPositionDB.GetVisPositionID("CardEffect");
            FApp.VisWorld.VisPositionDB.UpdatePosition(cardEffect3dPositionID, mCardInPlay3D.transform.position + cardFinalOffset);

            int uiManaPositionID = FVisPositionDB.GetVisPositionID("UI.PlayerMana");
            if (mCardInPlay3D.SimCard.Player.IsEnemy(FApp.VisWorld.ControlPlayer))
            {
                FApp.VisWorld.VisPositionDB.UpdatePosition(uiManaPositionID, FApp.PageVisWorld.EnemyPlayerStatusPanel.ManaIconWorldPos);
            }
            else
            {
                FApp.VisWorld.VisPositionDB.UpdatePosition(uiManaPositionID, FApp.PageVisWorld.SelfManaIconWorldPos);
            }
        }

    }

    public bool IsMouseOver()
    {
        return IsMouseOver(Futile.GetMousePosition());
    }

    /// <summary>
    /// Tests 2D nodes first, then 3D cards; either list may be empty.
    /// </summary>
    public bool IsMouseOver(Vector2 position)
    {
        for (int i = 0; i < mCardNodes.Count; i++)
        {
            if (mCardNodes[i].IsMouseOver(position))
            {
                return true;
            }
        }

        for (int i = 0; i < m3DCards.Count; i++)
        {
            if (m3DCards[i].IsMouseOver(position))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Linear search of mCardIDs. A card moved into the in-play slot is no longer in the list, so
    /// this returns false for it.
    /// </summary>
    public bool HasCard(int cardID)
    {
        for (int i = 0; i < mCardIDs.Count; i++)
        {
            if (mCardIDs[i] == cardID)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Takes a 2D card as the in-play card unless one is already there. Returns false and changes
    /// nothing in that case.
    /// </summary>
    public bool ForceCardInPlay(FVisCard visCard)
    {
        if (mCardInPlay != null)
        {
            return false;
        }

        mCardInPlay = visCard;
        mCardInPlay.SetParent(this);
        MarkDirtyRecursive();
        return true;
    }

    /// <summary>
    /// Parents the card to StackRoot without adding it to m3DCards, so it is never part of the fan
    /// layout.
    /// </summary>
    public bool ForceCardInPlay(FVisCard3D visCard)
    {
        if (mCardInPlay3D != null)
        {
            return false;
        }

        mCardInPlay3D = visCard;
        visCard.gameObject.transform.parent = StackRoot.transform;
        visCard.gameObject.transform.localRotation = Quaternion.identity;
        return true;
    }

    public bool AddCardFromDeck(int cardID)
    {
        return AddCard(cardID, CardDealModes.FromDeck, Vector2.zero);
    }

    public bool AddCardUnsummon(int cardID, Vector2 screenStartPosition)
    {
        return AddCard(cardID, CardDealModes.Unsummon, screenStartPosition);
    }

    /// <summary>
    /// Returns false, with no change, if the ID is already in the hand, the sim player is missing
    /// or the simulation has no card with that ID.
    /// </summary>
    public bool AddCard(int cardID, CardDealModes dealMode, Vector2 startScreenPosition)
    {
        if (HasCard(cardID))
        {
            return false;
        }

        TangoSim.FSimPlayer simPlayer = SimPlayer;
        if (simPlayer == null)
        {
            return false;
        }

        TangoSim.FSimCard homeCard = VisWorld.SimWorld.GetCardByID(cardID);

        if (homeCard == null)
        {
            return false;
        }

        if (!Use3DHand)
        {
            mCardIDs.Add(cardID);

            FVisCard.Modes mode = (mMode == Modes.Self ? FVisCard.Modes.Self : (mMode == Modes.Ally ? FVisCard.Modes.Ally : FVisCard.Modes.Enemy));
            FVisCard visCard = new FVisCard("CardNode", this, mode, FVisCard.DetailModes.Full, true);
            // Stacked at the no-details size; SelectCard later enlarges it to full details.
            mStack.StackChild(visCard, FVisCard.cSizeNoDetails);
            visCard.SetCard(cardID);

            if (mMode == Modes.Self)
            {
                visCard.Scale = FVisCard.cSelfScale;
            }
            else if (mMode == Modes.Ally)
            {
                visCard.Scale = FVisCard.cAllyScale;
            }
            else
            {
                visCard.Scale = FVisCard.cEnemyScale;
            }

            // Kept hidden until DealCardsInternal reveals and animates it.
            visCard.SetHidden(true);

            mCardNodes.Add(visCard);

            FCardToDealEntry entry = new FCardToDealEntry();
            entry.Card = visCard;
            entry.DealMode = dealMode;
            entry.StartScreenPosition = startScreenPosition;

            mCardsToDeal.Add(entry);

            MarkDirtyRecursive();
        }
        else
        {
            FVisCard3D visCard = FVisCard3D.NewVisCard3D(cardID, mMode, this);
            // A null from NewVisCard3D returns false before the ID is recorded, so the hand lists
            // stay consistent.
            if (visCard == null)
            {
                return false;
            }
            visCard.SetHidden(true);
            // AddTo3DHand marks the layout dirty. DealCards3DInternal also lays out before
            // animating, so targets exist either way.
            AddTo3DHand(visCard);
            mCardIDs.Add(cardID);

            FCardToDealEntry3D entry = new FCardToDealEntry3D();
            entry.Card = visCard;
            entry.DealMode = dealMode;
            entry.StartScreenPosition = startScreenPosition;
            mCardsToDeal3D.Add(entry);

            //debug hack to make sure we force the card to update once
            //in the deck viewer the underlying simcard values get manipulated but the card isn't marked as dirty
            if ( DoOnceSetCardDirtyTimer )
            {
                // The flag starts true and is set false only here, so only the first 3D card ever
                // added to this hand gets the 60-frame forced refresh. Clear does not re-arm it.
                DoOnceSetCardDirtyTimer = false;
                visCard.ForceDirtyInXFrames = 60;
            }
        }
        return true;
    }
    bool DoOnceSetCardDirtyTimer = true;

    /// <summary>
    /// Removes a card from the hand. It refuses, returning false, when the card is the current
    /// in-play card or its ID is not in the hand. With leaveInPlay the card moves to the empty
    /// in-play slot instead of being destroyed.
    /// </summary>
    public bool RemoveCard(int cardID, bool leaveInPlay = false)
    {
        if (!Use3DHand)
        {
            if (mCardInPlay != null && mCardInPlay.SimCardID == cardID)
            {
                return false;
            }
        }
        else if (mCardInPlay3D != null && mCardInPlay3D.SimCardID == cardID)
        {
            return false;
        }

        if (!mCardIDs.Contains(cardID))
        {
            return false;
        }

        mCardIDs.Remove(cardID);

        // Drops the selection if the removed card was selected, without running UnselectCard's UI
        // reset.
        if (mSelectedCardID == cardID)
        {
            mSelectedCardID = -1;
        }
        if (!Use3DHand)
        {
            for (int i = 0; i < mCardNodes.Count; i++)
            {
                if (mCardNodes[i].SimCardID == cardID)
                {
                    FVisCard visCard = mCardNodes[i];

                    mCardNodes.RemoveAt(i);

                    //HACK - Leaving these in play because they look bad.
                    if (leaveInPlay && mCardInPlay == null)
                    {
                        // Kept only if the slot is empty; otherwise it falls to the cleanup branch
                        // and is destroyed.
                        mCardInPlay = visCard;

                        mStack.RemoveChild(visCard);
                        visCard.SetParent(this);
                    }
                    else
                    {
                        mStack.RemoveChild(visCard);
                        FNode.Cleanup(visCard);
                    }

                    MarkDirtyRecursive();
                    return true;
                }
            }

            // Reached when the ID was listed but no node matched; the method still returns true.
            MarkDirtyRecursive();
        }
        else
        {
            for (int i = 0; i < m3DCards.Count; ++i)
            {
                FVisCard3D visCard = m3DCards[i];
                if (visCard.SimCardID == cardID)
                {
                    //remove from hand
                    m3DCards.RemoveAt(i);
                    // Cards started by AnimPlayCard are always kept for play, whatever the caller
                    // passed, so their animation can finish.
                    if (visCard.mAnimCast)
                    {
                        leaveInPlay = true;
                    }
                    // Highlight is turned off before the card either moves to the play slot or is
                    // destroyed.
                    visCard.ShowHighlight(false);
                    if (leaveInPlay && mCardInPlay3D == null)
                    {
                        mCardInPlay3D = visCard;
                    }
                    else
                    {
                        FVisCard3D.DestroyCard(visCard);
                    }
                    break;
                }
            }

            // Relays out at once rather than through the dirty flag, so the remaining cards close
            // the gap in the same frame.
            Layout3DHand();
        }

        return true;
    }

    /// <summary>
    /// Walks backward so RemoveAt does not shift unvisited entries.
    /// </summary>
    void ClearOutNullCards()
    {
        for (int i = m3DCards.Count-1; i >= 0; --i)
        {
            FVisCard3D visCard = m3DCards[i];
            if (visCard == null)
            {
                m3DCards.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Empties every list and queue and destroys 3D objects. PlayerID becomes -1, so SimPlayer will
    /// not resolve a player until Fill sets one.
    /// </summary>
    public void Clear()
    {
        PlayerID = -1;
        mCardIDs.Clear();

        mCardNodes.Clear();
        mCardsToDeal.Clear();
        mCardsToDeal3D.Clear();
        mSelectedCardID = -1;
        mStack.ClearStack(true);
        Cleanup3DCards();
    }

    /// <summary>
    /// 3D cards hang off StackRoot's transform rather than this node, so they must be destroyed
    /// explicitly when the hand leaves the stage.
    /// </summary>
    public override void HandleRemovedFromStage()
    {
        Cleanup3DCards();
        base.HandleRemovedFromStage();
    }

    /// <summary>
    /// The in-play card is destroyed first and then taken out of the list, so the loop below does
    /// not destroy it a second time.
    /// </summary>
    void Cleanup3DCards()
    {
        mCardsToDeal3D.Clear();
        if (mCardInPlay3D != null)
        {
            FVisCard3D.DestroyCard(mCardInPlay3D);
            if (m3DCards.Contains(mCardInPlay3D))
            {
                m3DCards.Remove(mCardInPlay3D);
            }
            mCardInPlay3D = null;
        }

        for (int i = 0; i < m3DCards.Count; ++i)
        {
            FVisCard3D visCard = m3DCards[i];
            if (visCard != null)
            {
                FVisCard3D.DestroyCard(visCard);
            }
        }
        m3DCards.Clear();
    }

    public void Remove3DCardFromList(FVisCard3D card)
    {
        if (m3DCards.Contains(card))
        {
            m3DCards.Remove(card);
        }
    }

    /// <summary>
    /// With clear, resets the hand and binds it to playerID; without it, keeps the current player
    /// and cards. Either way, each sim hand card not already present is added hidden and dealt.
    /// </summary>
    public void Fill(int playerID, bool clear)
    {
        if (clear)
        {
            Clear();

            PlayerID = playerID;
        }

        TangoSim.FSimPlayer simPlayer = SimPlayer;
        if (simPlayer == null || simPlayer.Piles == null)
        {
            return;
        }
        // Existing cards are skipped by HasCard, so after this reset the queues hold only the
        // cards added by this call.
        mCardsToDeal.Clear();
        mCardsToDeal3D.Clear();

        for (int i = 0; i < simPlayer.Piles.Hand.Count; i++)
        {
            int cardID = simPlayer.Piles.Hand[i].ID;

            AddCardFromDeck(cardID);
        }

        //HACK - Quick way to disable dealing at the start of the match.
        bool cheatSkipDealAtStartOfMatch = false;
        // The flag is a local set to false, so Fill always deals with animation. ShowCards would
        // unhide the queued cards instantly and leave the queues filled.
        if (cheatSkipDealAtStartOfMatch)
        {
            ShowCards();
        }
        else
        {
            DealCards();
        }

        MarkDirtyRecursive();
    }

    /// <summary>
    /// Unhides queued cards without animation. It does not empty the queues.
    /// </summary>
    protected void ShowCards()
    {
        if (Use3DHand)
        {
            foreach (FCardToDealEntry3D cardEntry in mCardsToDeal3D)
            {
                cardEntry.Card.SetHidden(false);
            }

            return;
        }

        foreach (FCardToDealEntry cardEntry in mCardsToDeal)
        {
            cardEntry.Card.SetHidden(false);
        }
    }

    /// <summary>
    /// Coalesces calls: the first call in a frame schedules DealCardsInternal for the end of the
    /// frame, and later calls in that frame are ignored until it runs.
    /// </summary>
    public void DealCards()
    {
        if (!mDealCalledThisFrame)
        {
            FGameUtil.ExecuteAtEndOfFrame(DealCardsInternal);
            mDealCalledThisFrame = true;
        }
    }

    /// <summary>
    /// Clearing the flag first lets a DealCards call made during dealing schedule another pass.
    /// </summary>
    protected void DealCardsInternal()
    {
        mDealCalledThisFrame = false;

        if (Use3DHand)
        {
            DealCards3DInternal();
            return;
        }

        // Resizing first lets the cards' y and rotation read below reflect their final stack
        // placement.
        mStack.SelfResizeExtents();

        //HACK - Removing all existing actions so we aren't trying to move the cards once they're hidden.
        for (int i = 0; i < mCardNodes.Count; i++)
        {
            FVisCard card = mCardNodes[i];
            card.RemoveAllActions();
        }

        // Each card waits 0.2*(i+1) s and animates for 0.4 s, so with three cards the last starts
        // at 0.6 s and lands at 1.0 s.
        for (int i = 0; i < mCardsToDeal.Count; i++)
        {
            FVisCard card = mCardsToDeal[i].Card;

            card.SetHidden(false);

            float y = card.y;
            card.Scale = 0.0f;
            float rotation = card.Rotation;
            float scaleTo = FVisCard.cSelfScale;
            float HackFinalRotation = card.HackFinalRotation;

            // Self cards are tweened between y -600 and 0 and from 90 degrees past their final
            // rotation, so they sweep up from below.
            if (mMode == Modes.Self)
            {
                card.SetRotation(card.Rotation + 90.0f);

                card.y -= -600.0f;
                y = -600.0f;
                rotation = card.HackFinalRotation + 90.0f;
            }
            else
            {
                // Other hands mirror this: y starts +600, rotation -90, the final rotation is
                // negated, and the target scale is the enemy scale.
                card.SetRotation(card.Rotation - 90.0f);

                card.y += -600.0f;
                scaleTo = FVisCard.cEnemyScale;
                y = +600.0f;
                rotation = card.HackFinalRotation - 90.0f;
                HackFinalRotation = -HackFinalRotation;
            }

            FEntityActionSpawn spawn = new FEntityActionSpawn(
                new FEntityActionTweenPropertyToFloat(0.4f, "Scale", scaleTo, GoEaseType.ExpoInOut),
                new FEntityActionTweenPropertyToFloat(0.4f, "y", y, 0.0f, GoEaseType.ExpoInOut),
                new FEntityActionTweenPropertyToFloat(0.4f, "Rotation", rotation, HackFinalRotation, GoEaseType.ExpoInOut),
                new FEntityActionCallMethod(() => { FApp.SoundManager.PlaySoundSet("UI.DealCard"); }));

            FEntityActionSequence sequence = new FEntityActionSequence(
                new FEntityActionDelay(0.2f * (i + 1)),
                spawn);

            card.AddAction(sequence);
        }

        mCardsToDeal.Clear();
    }

    /// <summary>
    /// Animates every queued 3D card from an off-screen or given start point into the slot assigned
    /// by Layout3DHand, one after another, then empties the queue.
    /// </summary>
    protected void DealCards3DInternal()
    {
        const float dealDelay = 0.2f;
        const float dealTime = 0.4f;

        const float startOffsetFine = -600.0f;

        // Layout runs first so each card's TargetOffset and TargetRotation are current before
        // start positions are derived from them.
        Layout3DHand();

        for (int i = 0; i < mCardsToDeal3D.Count; i++)
        {
            FVisCard3D card = mCardsToDeal3D[i].Card;
            if (card == null)
            {
                continue;
            }
            card.SetHidden(false);

            float rotY = card.TargetRotation;

            float offsetX = card.TargetOffset.x;
            float offsetY = 0.0f;



            // Self cards start 600 below their slot, rotated +90; other hands start 600 above,
            // rotated -90. CurrentOffset is set at once so UpdateFanPosition shows the card at its
            // start point before the tween begins.
            if (mMode == Modes.Self)
            {
                offsetY = card.TargetOffset.y + startOffsetFine;
                rotY = card.TargetRotation + 90.0f;

                card.CurrentOffset = card.TargetOffset + new Vector2(0.0f, startOffsetFine);
            }
            else
            {
                offsetY = card.TargetOffset.y - startOffsetFine;

                rotY = card.TargetRotation - 90.0f;

                card.CurrentOffset = card.TargetOffset - new Vector2(0.0f, startOffsetFine);
            }

            card.UpdateFanPosition();

            GoEaseType easeType = GoEaseType.ExpoInOut;


            FEntityAction spawn = null;

            if (mCardsToDeal3D[i].DealMode == CardDealModes.Unsummon)
            {
                float dealTimeUnsummon = 0.4f;
                // Converts the recorded screen point into this card's offset space so the card
                // appears where it was unsummoned.
                Vector2 offset = card.ScreenPosToCardOffset(mCardsToDeal3D[i].StartScreenPosition, this);

                offsetX = offset.x;
                offsetY = offset.y;

                // Adds ±5% jitter to the start, so an offset x of 200 becomes a value between 190
                // and 210.
                card.Anim_x = offsetX * FRandom.Generic.RangeFloat(0.95f, 1.05f);
                card.Anim_y = offsetY * FRandom.Generic.RangeFloat(0.95f, 1.05f);
                card.Anim_Scale = 0.01f;

                //HACK - Not sure why the rotation works the way it does when dealing from deck.
                rotY = 0.0f;
                card.Anim_Rotation = rotY;

                // The first spawn grows the card from 0.1 to 1 and starts the deal. Being a
                // sequence, the move and rotation to the slot follow after it.
                spawn = new FEntityActionSequence(
                    new FEntityActionSpawn
                    (
                        new FEntityActionTweenPropertyToFloat(dealTimeUnsummon, "Anim_Scale",  0.1f, 1.0f, easeType),
                        new FEntityActionCallMethod(card.StartDeal)
                    ),
                    new FEntityActionSpawn(//not important to wait for this
                        new FEntityActionTweenPropertyToFloatCallback(dealTimeUnsummon, "Anim_x", offsetX, () => card.TargetOffset.x, easeType),
                        new FEntityActionTweenPropertyToFloatCallback(dealTimeUnsummon, "Anim_y", offsetY, () => card.TargetOffset.y, GoEaseType.QuadOut),
                        new FEntityActionTweenPropertyToFloatCallback(dealTimeUnsummon, "Anim_Rotation", rotY, () => card.TargetRotation, easeType)
                    )
                );

                rotY = 0.0f;
            }
            else
            {
                // Cards dealt from the deck grow, move and rotate together. End values come from
                // lambdas reading TargetOffset and TargetRotation instead of fixed numbers.
                spawn = new FEntityActionSpawn(
                    new FEntityActionTweenPropertyToFloat(dealTime, "Anim_Scale", 0.0f, 1.0f, easeType),
                    new FEntityActionTweenPropertyToFloatCallback(dealTime, "Anim_x", offsetX, () => card.TargetOffset.x, easeType),
                    new FEntityActionTweenPropertyToFloatCallback(dealTime, "Anim_y", offsetY, () => card.TargetOffset.y, easeType),
                    new FEntityActionTweenPropertyToFloatCallback(dealTime, "Anim_Rotation", rotY, () => card.TargetRotation, easeType),
                    new FEntityActionCallMethod(card.StartDeal)
                    );
            }

            // A card at index 2 waits 0.6 s, animates 0.4 s, then FinishDeal runs.
            FEntityActionSequence sequence = new FEntityActionSequence(
                new FEntityActionDelay(dealDelay * (i + 1)),
                spawn,
                new FEntityActionCallMethod(card.FinishDeal)
                );

            card.AddAction(sequence);
            card.UpdateLoop();

        }
        mCardsToDeal3D.Clear();
    }

    /// <summary>
    /// Reconciles the shown hand with the sim player's hand pile. A full reset removes every card
    /// and re-adds them all; otherwise only missing cards are removed and new ones added. A deal is
    /// queued only if something changed.
    /// </summary>
    public void Sync(bool fullReset)
    {
        TangoSim.FSimPlayer simPlayer = SimPlayer;
        if (simPlayer == null || simPlayer.Piles == null)
        {
            return;
        }

        if (simPlayer != SimPlayer)
        {
            return;
        }

        bool dealCards = false;
        if (fullReset)
        {
            // Walks backward because RemoveCard shrinks mCardIDs.
            for (int i = mCardIDs.Count - 1; i >= 0; i--)
            {
                if (RemoveCard(mCardIDs[i], false))
                {
                    dealCards = true;
                }
            }
        }
        else
        {
            for (int i = 0; i < mCardIDs.Count; i++)
            {
                if (!simPlayer.Piles.GetIsCardInHand(mCardIDs[i]))
                {
                    if (RemoveCard(mCardIDs[i], false))
                    {
                        dealCards = true;
                        // Steps back after a successful removal so the entry that moved into index
                        // i is still checked. A refused removal, such as the in-play card, leaves
                        // the index moving on.
                        i--;
                    }
                }
            }
        }

        // Cards already shown are skipped, so the sim pile's order only sets the append order of
        // new cards.
        for (int i = 0; i < simPlayer.Piles.Hand.Count; i++)
        {
            int cardID = simPlayer.Piles.Hand[i].ID;
            if (HasCard(cardID))
            {
                continue;
            }

            if (AddCardFromDeck(cardID))
            {
                dealCards = true;
            }
        }

        if (dealCards)
        {
            MarkDirtyRecursive();
            DealCards();
        }
        MarkDirtyRecursive();
    }

    public void Show(bool show)
    {
        Visible = show;
    }

    public void StartGame(int playerID)
    {
        Fill(playerID, true);
    }

    /// <summary>
    /// Searches only 2D nodes still in the hand; the 2D in-play card is not found.
    /// </summary>
    public FVisCard GetCardNode(int simCardID)
    {
        for (int i = 0; i < mCardNodes.Count; i++)
        {
            if (mCardNodes[i].SimCardID == simCardID)
            {
                return mCardNodes[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Searches the hand first, then the 3D in-play card, so selection and button methods still
    /// find a card that has left the hand.
    /// </summary>
    public FVisCard3D
    GetCardNode3D(int simCardID)
    {
        for (int i = 0; i < m3DCards.Count; i++)
        {
            if (m3DCards[i] == null)
            {
                continue;
            }

            if (m3DCards[i].SimCardID == simCardID)
            {
                return m3DCards[i];
            }
        }

        if (mCardInPlay3D != null && mCardInPlay3D.SimCardID == simCardID)
        {
            return mCardInPlay3D;
        }

        return null;
    }

    /// <summary>
    /// Unselects whatever is selected. With nothing selected both IDs are -1, so the check below
    /// passes, extras are hidden and the page returns to normal mode.
    /// </summary>
    public void UnselectCard()
    {
        UnselectCard(mSelectedCardID, true);
    }

    /// <summary>
    /// Only acts when cardID is the selected card. Returns true only in 2D mode when a node was
    /// actually restored; the 3D path always returns false.
    /// </summary>
    public bool UnselectCard(int cardID, bool resizeStack)
    {
        if (cardID != mSelectedCardID)
        {
            return false;
        }

        HideCardExtras();

        if(FApp.PageVisWorld!=null)
        {
            FApp.PageVisWorld.HideVisualHistoryPanelToolTips();
            FApp.PageVisWorld.BackToNormalMode();
            FApp.PageVisWorld.HideVisCardDisplayer();
        }

        if (!Use3DHand)
        {
            // An in-play card cannot be unselected here, but extras and page tooltips were already
            // hidden above.
            if (mCardInPlay != null && cardID == mCardInPlay.SimCardID)
            {
                return false;
            }

            bool updateStack = false;

            FVisCard visCard = null;
            if (mSelectedCardID >= 0)
            {
                visCard = GetCardNode(mSelectedCardID);
                if (visCard != null)
                {
                    visCard.Hidden = false;
                    visCard.Select(false, mMode);

                    // Restores the stack slot to the no-details size with no lift.
                    mStack.UpdateChildSize(visCard, FVisCard.cSizeNoDetails);
                    mStack.UpdateChildOffset(visCard, Vector2.zero);

                    updateStack = true;
                }

                mSelectedCardID = -1;
            }

            // Moves every node to the top in list order, which puts them back in hand order after
            // a selected card was raised.
            for (int i = 0; i < mCardNodes.Count; i++)
            {
                mCardNodes[i].MoveToTop();
            }

            if (updateStack && resizeStack)
            {
                mStack.MarkDirtyRecursive();
            }

            return updateStack;
        }

        if (mCardInPlay3D != null && cardID == mCardInPlay3D.SimCardID)
        {
            return false;
        }

        bool update3DStack = false;

        FVisCard3D visCard3D = null;
        if (mSelectedCardID >= 0)
        {
            visCard3D = GetCardNode3D(mSelectedCardID);
            if (visCard3D != null)
            {
                visCard3D.Hidden = false;
                // Clearing Offset and InHoldingPosition returns the card to the fan at the next
                // layout.
                visCard3D.Select(false, mMode);
                visCard3D.Offset = Vector2.zero;
                visCard3D.InHoldingPosition = false;
            }

            mSelectedCardID = -1;
        }


        return update3DStack;
    }

    /// <summary>
    /// Resets page modes, even when reselecting the current card. A different card then unselects
    /// the previous one, raises the new one and, after 0.1 s, shows its buttons and tooltip.
    /// </summary>
    public void SelectCard(int cardID)
    {
        if (FApp.PageVisWorld != null)
        {
            FApp.PageVisWorld.BackToNormalMode();
            FApp.PageVisWorld.HideVisCardDisplayer();
        }
        if (cardID == mSelectedCardID)
        {
            return;
        }

        if (FApp.VisWorld != null)
        {
            if (FApp.PageVisWorld != null)
            {
                FApp.PageVisWorld.TurnOffNotifyText();
                FApp.PageVisWorld.HideVisualHistoryPanelToolTips();
            }
            FApp.VisWorld.UnselectAllUnits();
        }

        // The old card is unselected without a stack refresh; the single refresh below covers both
        // changes.
        bool updateStack = UnselectCard(mSelectedCardID, false);
        mSelectedCardID = cardID;

        if (!Use3DHand)
        {
            FVisCard visCard = GetCardNode(mSelectedCardID);
            if (visCard != null)
            {
                visCard.MoveToTop();
                visCard.Select(true, mMode);

                if (mMode == Modes.Self)
                {
                    if (FApp.OnMobileSmallScreen())
                    {
                        // Lift order: small mobile 375, other mobile 250, desktop 125. Non-Self
                        // hands get the inverted downward offset.
                        mStack.UpdateChildOffset(visCard, cSelectedCardOffsetMobileSmallScreen);
                    }
                    else if (FApp.OnMobile())
                    {
                        mStack.UpdateChildOffset(visCard, cSelectedCardOffsetMobile);
                    }
                    else
                    {
                        mStack.UpdateChildOffset(visCard, cSelectedCardOffset);
                    }
                }
                else
                {
                    mStack.UpdateChildOffset(visCard, cSelectedCardOffsetInverted);
                }

                // A selected 2D card takes full-detail size, so neighbours make room when the
                // stack is marked dirty.
                mStack.UpdateChildSize(visCard, FVisCard.cSizeFullDetails);
                updateStack = true;
            }

            if (updateStack)
            {
                mStack.MarkDirtyRecursive();
            }
        }
        else
        {
            FVisCard3D visCard3D = GetCardNode3D(mSelectedCardID);
            if (visCard3D != null)
            {
                if (mMode == Modes.Self)
                {
                    if (FApp.OnMobileSmallScreen())
                    {
                        visCard3D.Offset = cSelectedCardOffsetMobileSmallScreen;
                    }
                    else if (FApp.OnMobile())
                    {
                        visCard3D.Offset = cSelectedCardOffsetMobile;
                    }
                    else
                    {
                        visCard3D.Offset = cSelectedCardOffset;
                    }
                }
                else
                {
                    visCard3D.Offset = cSelectedCardOffsetInverted;
                }

                visCard3D.Select(true, mMode);
            }

            // On this hand's turn, if the control player has an auto-hint card set, picking a
            // different card shows an error naming the card that must be played. The selection
            // still stands.
            if (visCard3D != null && visCard3D.SimCard != null && FApp.VisWorld != null && FApp.VisWorld.TurnPlayerID == PlayerID && FApp.VisWorld!=null)
            {
                FVisPlayer visPlayer = FApp.VisWorld.GetVisPlayer(FApp.VisWorld.ControlPlayerID);
                if (visPlayer != null && !string.IsNullOrEmpty(visPlayer.AutoHintCardName))
                {
                    if (visCard3D.SimCard.ProtoCardName != visPlayer.AutoHintCardName)
                    {
                        mErrorNotifyID = FApp.PageVisWorld.ShowError(FLoc.Format("CommandFail.MustPlayAutoHintCard", FLoc.GetString("ProtoCard.VisibleName." + visPlayer.AutoHintCardName)));
                    }
                }
            }
        }

        FApp.SoundManager.PlaySoundSet("UI.SelectCard");

        mCardExtrasVisible = true;
        // Extras appear after a 0.1 s delay; HideCardExtras stops this coroutine if selection
        // changes first.
        mDelayShowExtrasRoutine = FGameUtil.StartCoroutine(DelayShowCardExtras());
    }

    /// <summary>
    /// Checks mana before population, so at most one error is shown, for the first failing rule.
    /// </summary>
    public void ShowSummonCardError()
    {
        FVisCard3D visCard3D = GetCardNode3D(mSelectedCardID);
        if (visCard3D != null && visCard3D.SimCard != null && FApp.VisWorld != null && FApp.VisWorld.TurnPlayerID == PlayerID)
        {
            bool canAffordMana = SimPlayer.CanPayMana(visCard3D.SimCard.Cost);
            int cardPopCount = visCard3D.SimCard.PopCount;
            if (!canAffordMana)
            {
                mErrorNotifyID = FApp.PageVisWorld.ShowSummonCardError(visCard3D.SimCard, TangoSim.CanPlayCardResults.FailCost);
            }
            else if (cardPopCount > 0 && !SimPlayer.CanAddPopCount(cardPopCount))
            {
                mErrorNotifyID = FApp.PageVisWorld.ShowSummonCardError(visCard3D.SimCard, TangoSim.CanPlayCardResults.FailPop);
            }
        }
    }

    protected IEnumerator DelayShowCardExtras()
    {
        yield return new WaitForSeconds(0.1f);

        ShowCardExtras();
    }
    
    /// <summary>
    /// Docks the placeholder over the selected card and shows the Discard and Play buttons beside
    /// it, then its tooltip. Does nothing in 2D mode or after the extras were hidden.
    /// </summary>
    public void ShowCardExtras()
    {
        if (!mCardExtrasVisible)
        {
            return;
        }

        if(!Use3DHand)
        {
            return;
        }

        FVisCard3D selectedCard = GetCardNode3D(mSelectedCardID);
        if (FApp.VisWorld == null || selectedCard == null)
        {
            return;
        }

        TangoSim.FSimCard homeCard = null;
        float scale = selectedCard.ActualScale;
        Rect extents =  selectedCard.GetScreenExtents();
        homeCard = selectedCard.SimCard;

        // The placeholder takes the card's on-screen size and centre, so docking the buttons to it
        // follows the card wherever it sits.
        mCardPlaceholder.DockInside(this, InnerDock.Bottom, extents.size, extents.center);

        // Discard is placed first because ShowPlayCardButton stacks Play above Discard when
        // Discard is parented.
        ShowDiscardButton();

        

        // With ForceDrag set, the Play button is not shown, so playing is left to dragging.
        if (!FApp.PlayerData.ForceDrag)
        {
            if (homeCard != null)
            {
                // Shows the button enabled or disabled and stores the reason.
                // HandlePlayCardButtonDisabled reads that reason to explain a disabled button.
                if (SimPlayer.CanPlayCardAnywhere(out mPlayButtonDisabledReason, FRandom.Generic, homeCard, SimPlayer.SimWorld, true, true, true))
                {
                    ShowPlayCardButton( true );
                }
                else
                {
                    ShowPlayCardButton( false );
                }
            }
        }

        // Cards with explanation tags keep both buttons parented but invisible. HideCardExtras
        // makes them visible again for the next card.
        mPlayCardButton.Visible=!HasExplanationTags();

        mDiscardButton.Visible = !HasExplanationTags();


        ShowCardTooltip();


    }


    public Rect GetSelectedCardExtents()
    {
        Rect extents = new Rect();
        if (mCardPlaceholder != null)
        {
            Vector2 topLeft = mCardPlaceholder.LocalToGlobal(Vector2.zero);
            Vector2 panelSize = mCardPlaceholder.Extents.size;
            //these topleft values come from 2d nodes that are middle pivoted. We need to adjust the values to be bottom left pivoted
            //because Unity Camera WorldToScreen function assumes bottom left pivot for 2d nodes
            Vector2 adjustedTopLeft = topLeft - (panelSize * 0.5f);
            // For a placeholder centred at (500, 300) with size (200, 100), the rect begins at
            // (400, 250).
            extents = new Rect(adjustedTopLeft.x, adjustedTopLeft.y, panelSize.x, panelSize.y);
        }
        return extents;
    }

    /// <summary>
    /// Stops both pending coroutines, unparents the buttons and starts the selected 3D card's
    /// tooltip transition out.
    /// </summary>
    public void HideCardExtras()
    {

        if(mDelayShowExtrasRoutine != null)
        {
            FGameUtil.StopCoroutine(mDelayShowExtrasRoutine);
            mDelayShowExtrasRoutine = null;
        }
        if (mDelayShowToolTipRoutine != null )
        {
            FGameUtil.StopCoroutine(mDelayShowToolTipRoutine);
            mDelayShowToolTipRoutine = null;
        }

        mCardExtrasVisible = false;

        //check explanation tags in case the button was disabled
        mPlayCardButton.Visible = true;
        mDiscardButton.Visible = true;

        // Both hide calls disable the button before unparenting it.
        HideDiscardButton();
        HidePlayCardButton();

        if (!Use3DHand)
        {
            return;
        }

        FVisCard3D selectedCard = GetCardNode3D(mSelectedCardID);
        if (selectedCard == null)
        {
            return;
        }

        selectedCard.ToolTipState = FVisCard3D.ToolTipStates.TransOut;
    }

    public void ShowCardTooltip()
    {
        if (!mCardExtrasVisible)
        {
            return;
        }
        FVisCard3D selectedCard = GetCardNode3D(mSelectedCardID);
        if (selectedCard == null)
        {
            return;
        }

        selectedCard.ToolTipState = FVisCard3D.ToolTipStates.TransIn;
    }

    /// <summary>
    /// True when the selected card's proto card, or for a summon card the unit it summons, reports
    /// at least one explanation tag. False when nothing is selected.
    /// </summary>
    public bool HasExplanationTags()
    {
        FVisCard3D selectedCard = GetCardNode3D(mSelectedCardID);
        if (selectedCard == null)
        {
            return false;
        }

        List<string> explanationTags = new List<string>();
        selectedCard.SimProtoCard.GetExplanationTags(explanationTags);

        if( selectedCard.SimProtoCard.IsTag("SummonCard"))
        {
            TangoSim.FSimProtoUnit protoUnit =TangoSim.FSimProtoUnitManager.GetProtoUnit(selectedCard.SimProtoCard.GetSummonProtoUnit());
            if(protoUnit!=null)
            {
                protoUnit.GetExplanationTags(explanationTags);

            }
        }

        if (explanationTags.Count == 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Parents and docks the Discard button beside the selected card. When the page does not allow
    /// discarding it is hidden instead. It may be shown disabled when discarding is allowed but not
    /// possible right now.
    /// </summary>
    public void ShowDiscardButton()
    {
        FPageVisWorld pageVisWorld = FApp.PageVisWorld;
        if (pageVisWorld == null)
        {
            return;
        }

        if (!pageVisWorld.DiscardAllowed())
        {
            HideDiscardButton();
            return;
        }

        FVisCard3D selectedCard = GetCardNode3D(mSelectedCardID);
        if (selectedCard == null)
        {
            return;
        }

        mDiscardButton.SetParent(this);

        // Small mobile screens use 256x128 with a -32 offset. Otherwise screens taller than 1080
        // use 200x96 and -20, and the rest use 168x88 and -8.
        Vector2 buttonSize = (FApp.OnMobileSmallScreen() ? new Vector2(256.0f, 128.0f) : (Futile.Screen.Height > 1080.0f ? new Vector2(200.0f, 96.0f) : new Vector2(168.0f, 88.0f)));
        float offset = (FApp.OnMobileSmallScreen() ? -32 : (Futile.Screen.Height > 1080.0f ? -20 : -8));

        if (!FApp.OnMobile())
        {
            float hudAspectLerp = Futile.GetHudAspectLerp();
            // Away from mobile these are replaced by a blend on the HUD aspect. At 0.5 the button
            // is 184x92 and the offset -10.
            buttonSize = Vector3.Lerp(new Vector2(168.0f, 88.0f), new Vector2(200.0f, 96.0f), hudAspectLerp);
            offset = Mathf.Lerp(0, -20, hudAspectLerp);
        }

        // Cards on the right side get buttons on their top-left, and cards on the left side on
        // their top-right, so buttons lean toward the screen centre. The offset scales with the
        // card's scale.
        if( !selectedCard.IsOnLeftSideOfScreen() )
        {
            mDiscardButton.DockOutside(mCardPlaceholder, OuterDock.TopLeft, buttonSize, -12.0f, offset * selectedCard.ActualScale);
        }
        else
        {
            mDiscardButton.DockOutside(mCardPlaceholder, OuterDock.TopRight, buttonSize, 12.0f, offset * selectedCard.ActualScale);
        }
        mDiscardButton.Enable(pageVisWorld.CanDiscard(), false);
    }

    /// <summary>
    /// Returns early if the button is not parented, so calling it twice is harmless.
    /// </summary>
    public void HideDiscardButton()
    {
        if (mDiscardButton.Parent == null)
        {
            return;
        }

        mDiscardButton.Enable(false, false);

        mDiscardButton.RemoveAllActions();
        mDiscardButton.Unparent();
    }

    /// <summary>
    /// Shows the Play button only on the control player's turn, using the same size rules as
    /// Discard.
    /// </summary>
    public void ShowPlayCardButton(bool enabled)
    {
        FPageVisWorld pageVisWorld = FApp.PageVisWorld;
        if (pageVisWorld == null)
        {
            return;
        }

        FVisCard3D selectedCard = GetCardNode3D(mSelectedCardID);
        if (selectedCard == null)
        {
            return;
        }

        if (FApp.VisWorld == null)
        {
            return;
        }

        if (FApp.VisWorld.ControlPlayer != FApp.VisWorld.TurnPlayer)
        {
            HidePlayCardButton();
            return;
        }

        mPlayCardButton.SetParent(this);

        Vector2 buttonSize = (FApp.OnMobileSmallScreen() ? new Vector2(256.0f, 128.0f) : (Futile.Screen.Height > 1080.0f ? new Vector2(200.0f, 96.0f) : new Vector2(168.0f, 88.0f)));
        float offset = (FApp.OnMobileSmallScreen() ? -32 : (Futile.Screen.Height > 1080.0f ? -20 : -8));
        if (!FApp.OnMobile())
        {
            float hudAspectLerp = Futile.GetHudAspectLerp();
            buttonSize = Vector3.Lerp(new Vector2(168.0f, 88.0f), new Vector2(200.0f, 96.0f), hudAspectLerp);
            offset = Mathf.Lerp(0, -20, hudAspectLerp);
        }


        // Without a Discard button, Play takes Discard's usual spot beside the card; otherwise it
        // stacks directly above Discard.
        if (!mDiscardButton.HasParent)
        {
            if (!selectedCard.IsOnLeftSideOfScreen())
            {
                mPlayCardButton.DockOutside(mCardPlaceholder, OuterDock.TopLeft, buttonSize, -12.0f, offset * selectedCard.ActualScale);
            }
            else
            {
                mPlayCardButton.DockOutside(mCardPlaceholder, OuterDock.TopRight, buttonSize, 12.0f, offset * selectedCard.ActualScale);
            }
        }
        else
        {
            mPlayCardButton.DockOutside(mDiscardButton, OuterDock.Top, buttonSize);
        }


        mPlayCardButton.Enable(enabled, false);
    }

    public void HidePlayCardButton()
    {
        if (mPlayCardButton.Parent == null)
        {
            return;
        }

        mPlayCardButton.Enable(false, false);

        mPlayCardButton.RemoveAllActions();
        mPlayCardButton.Unparent();
    }

    /// <summary>
    /// Redocks both buttons on the side given by onLeft: true docks to the top-left of the
    /// placeholder. Both are made visible first.
    /// </summary>
    public void UpdateSelectedCardButtonsPosition(bool onLeft)
    {
        if (mPlayCardButton == null || mDiscardButton == null)
        {
            return;
        }

        mPlayCardButton.Visible = true;
        mDiscardButton.Visible = true;

        FVisCard3D selectedCard = GetCardNode3D(mSelectedCardID);
        if (selectedCard == null)
        {
            return;
        }


        Vector2 buttonSize = (FApp.OnMobileSmallScreen() ? new Vector2(256.0f, 128.0f) : (Futile.Screen.Height > 1080.0f ? new Vector2(200.0f, 96.0f) : new Vector2(168.0f, 88.0f)));
        float offset = (FApp.OnMobileSmallScreen() ? -32 : (Futile.Screen.Height > 1080.0f ? -20 : -8));

        if (!FApp.OnMobile())
        {
            float hudAspectLerp = Futile.GetHudAspectLerp();
            buttonSize = Vector3.Lerp(new Vector2(168.0f, 88.0f), new Vector2(200.0f, 96.0f), hudAspectLerp);
            offset = Mathf.Lerp(0, -20, hudAspectLerp);
        }

        if (onLeft)
        {
            mDiscardButton.DockOutside(mCardPlaceholder, OuterDock.TopLeft, buttonSize, -12.0f, offset * selectedCard.ActualScale);
        }
        else
        {
            mDiscardButton.DockOutside(mCardPlaceholder, OuterDock.TopRight, buttonSize, 12.0f, offset * selectedCard.ActualScale);
        }

        if (mDiscardButton.HasParent)
        {
            mPlayCardButton.DockOutside(mDiscardButton, OuterDock.Top, buttonSize);
        }
        else
        {
            if (onLeft)
            {
                mPlayCardButton.DockOutside(mCardPlaceholder, OuterDock.TopLeft, buttonSize, -12.0f, offset * selectedCard.ActualScale);
            }
            else
            {
                mPlayCardButton.DockOutside(mCardPlaceholder, OuterDock.TopRight, buttonSize, 12.0f, offset * selectedCard.ActualScale);
            }
        }

        MarkDirtyRecursive();
    }

    /// <summary>
    /// Same play flow as HandlePlayCardButtonPress, but for an explicit card and button. It leaves
    /// the selection and holding state untouched, and reads the analytics DBID from the card's own
    /// proto card.
    /// </summary>
    public void HackShowPlayCard(TangoSim.FSimCard card, FUIButton button)
    {
        FPageVisWorld pageVisWorld = FApp.PageVisWorld;
        if (pageVisWorld == null)
        {
            return;
        }
        if (card == null)
        {
            return;
        }
        HideCardExtras();

        // Cards that need targets enter summon mode and are not played here; targeting finishes
        // the play.
        if (card.ProtoCard.GetNumberTargetReqs(true) > 0)
        {
            pageVisWorld.EnterSummonMode(card.ID);
        }
        else
        {
            TangoSim.FSimTargetData targetData = new TangoSim.FSimTargetData();
            targetData.SourceID = card.Player.SimID;
            targetData.SpellKey = card.ProtoCardName;

            // The play is checked locally before sending, so a failing card sends nothing and
            // gives no sound.
            TangoSim.CanPlayCardResults canPlayCardResult = card.Player.CanPlayCard(FRandom.Generic, card, targetData, -1);
            if (canPlayCardResult == TangoSim.CanPlayCardResults.Success)
            {
                int cardEffect3dPositionID = FVisPositionDB.GetVisPositionID("CardEffect");
                // The effect position is the button's world point 15 units from the camera, pushed
                // 2 units further in z.
                Vector3 pos = Futile.FNodePositionToWorldPosition(FApp.VisWorld.Camera, button, Vector3.zero, 15.0f);
                pos.z += 2.0f;
                FApp.VisWorld.VisPositionDB.UpdatePosition(cardEffect3dPositionID, pos);

                int uiManaPositionID = FVisPositionDB.GetVisPositionID("UI.PlayerMana");
                if (card.Player.IsEnemy(FApp.VisWorld.ControlPlayer))
                {
                    FApp.VisWorld.VisPositionDB.UpdatePosition(uiManaPositionID, FApp.PageVisWorld.EnemyPlayerStatusPanel.ManaIconWorldPos);
                }
                else
                {
                    FApp.VisWorld.VisPositionDB.UpdatePosition(uiManaPositionID, FApp.PageVisWorld.SelfManaIconWorldPos);
                }

                if (FApp.MetaManager != null)
                {
                    if (FApp.VisWorld != null && FApp.VisWorld.SimWorld != null)
                    {
                        if (card.ProtoCard != null)
                        {
                            AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientBattleEventPlayCard(FApp.MetaManager, FApp.VisWorld.SimWorld.GameGuid, FApp.VisWorld.ControlPlayerID, card.ID, card.ProtoCard.DBID, targetData);
                        }
                    }
                }

                TangoSim.FSimCommandPlayCard command = new TangoSim.FSimCommandPlayCard(card.ID, targetData);
                FApp.VisWorld.SendSimCommand(command);
                FApp.SoundManager.PlaySoundSet("UISuccess");
            }
        }
        Layout3DHand();
    }

    /// <summary>
    /// Always false.
    /// </summary>
    public static bool IsFakeDragPlatform()
    {
        return false;
    }

    /// <summary>
    /// Plays the selected card. Targeted cards enter summon mode and are put in the holding
    /// position; others are checked, sent to the simulation as a play command and announced with a
    /// sound. The hand is re-laid out either way.
    /// </summary>
    protected void HandlePlayCardButtonPress(FUIButton button, FTouch touch)
    {
        FPageVisWorld pageVisWorld = FApp.PageVisWorld;
        if (pageVisWorld == null || SelectedCardID == -1)
        {
            return;
        }

        HideCardExtras();

        TangoSim.FSimCard homeCard = GetCardNode3D(SelectedCardID).SimCard;

        if (homeCard.ProtoCard.GetNumberTargetReqs(true) > 0)
        {
            pageVisWorld.EnterSummonMode(mSelectedCardID);
            // Holding makes Layout3DHand raise this card and drop the rest out of view until
            // targeting ends.
            GetCardNode3D(mSelectedCardID).InHoldingPosition = true;
        }
        else
        {
            TangoSim.FSimTargetData targetData = new TangoSim.FSimTargetData();
            targetData.SourceID = homeCard.Player.SimID;
            targetData.SpellKey = homeCard.ProtoCardName;
            TangoSim.CanPlayCardResults canPlayCardResult = homeCard.Player.CanPlayCard(FRandom.Generic, homeCard, targetData, -1);
            if (canPlayCardResult == TangoSim.CanPlayCardResults.Success)
            {
                int cardEffect3dPositionID = FVisPositionDB.GetVisPositionID("CardEffect");
                Vector3 pos = Futile.FNodePositionToWorldPosition(FApp.VisWorld.Camera, button, Vector3.zero, 15.0f);
                pos.z += 2.0f;
                FApp.VisWorld.VisPositionDB.UpdatePosition(cardEffect3dPositionID, pos);

                int uiManaPositionID = FVisPositionDB.GetVisPositionID("UI.PlayerMana");
                if (homeCard.Player.IsEnemy(FApp.VisWorld.ControlPlayer))
                {
                    FApp.VisWorld.VisPositionDB.UpdatePosition(uiManaPositionID, FApp.PageVisWorld.EnemyPlayerStatusPanel.ManaIconWorldPos);
                }
                else
                {
                    FApp.VisWorld.VisPositionDB.UpdatePosition(uiManaPositionID, FApp.PageVisWorld.SelfManaIconWorldPos);
                }


                if (FApp.MetaManager != null)
                {
                    if (FApp.VisWorld != null && FApp.VisWorld.SimWorld != null)
                    {
                        TangoSim.FSimProtoCard protoCard = TangoSim.FSimProtoCardManager.GetProtoCard(homeCard.ID);
                        if (protoCard != null)
                        {
                            AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientBattleEventPlayCard(FApp.MetaManager, FApp.VisWorld.SimWorld.GameGuid, FApp.VisWorld.ControlPlayerID, homeCard.ID, protoCard.DBID, targetData);
                        }
                    }
                }


                TangoSim.FSimCommandPlayCard command = new TangoSim.FSimCommandPlayCard(homeCard.ID, targetData);
                FApp.VisWorld.SendSimCommand(command);
                FApp.SoundManager.PlaySoundSet("UISuccess");
            }
        }

        Layout3DHand();


    }

    /// <summary>
    /// Uses the reason stored by the last ShowCardExtras. A Success reason shows nothing.
    /// </summary>
    protected void HandlePlayCardButtonDisabled(FUIButton button, FTouch touch)
    {
        FPageVisWorld pageVisWorld = FApp.PageVisWorld;
        if (pageVisWorld == null || SelectedCardID == -1)
        {
            return;
        }
        if(mPlayButtonDisabledReason==TangoSim.CanPlayCardResults.Success)
        {
            return;
        }

        FVisCard3D card3d = GetCardNode3D(mSelectedCardID);

        pageVisWorld.ShowSummonCardError(card3d.SimCard, mPlayButtonDisabledReason);
    }
    protected void HandleDiscard(FUIButton button, FTouch touch)
    {
        FPageVisWorld pageVisWorld = FApp.PageVisWorld;
        if (pageVisWorld == null || SelectedCardID == -1)
        {
            return;
        }

        // The page carries out the discard; extras are then hidden since the button's job is done.
        pageVisWorld.DoDiscard();

        HideCardExtras();
    }

    protected void HandleDiscardDisabled(FUIButton button, FTouch touch)
    {
        FPageVisWorld pageVisWorld = FApp.PageVisWorld;
        if (pageVisWorld == null || SelectedCardID == -1)
        {
            return;
        }

        pageVisWorld.ShowError(FLoc.GetString("CommandFail.CannotDiscard"));
    }

    /// <summary>
    /// Animates a played card from the hand toward its target, then hands it to
    /// DelayDestroyCardInPlay. In 2D mode the card is simply removed from the hand.
    /// </summary>
    public void AnimPlayCard( TangoSim.FVisCommandPlayedCard command )
    {
        if (!Is3DHand())
        {
            RemoveCard(command.CardID, false);
            return;
        }

        List<FVisCard3D>
            cardsToUse = new List<FVisCard3D>();

        TangoSim.FSimCard simCard = FApp.VisWorld.SimWorld.GetCardByID( command.CardID );
        // House power cards are not taken from the hand: a new card is created in Self mode and
        // placed near the stack root, offset by mode, and only it is animated.
        bool isHouseCard = simCard.ProtoCard.IsTag( "HousePowerCard" );
        if( isHouseCard )
        {
            FVisCard3D createCard = FVisCard3D.NewVisCard3D(command.CardID, FVisHand.Modes.Self, this);
            if ( createCard == null )
            {
                return;
            }

            cardsToUse.Clear();
            cardsToUse.Add( createCard );

            if ( mMode == Modes.Self )
            {
                createCard.transform.position = StackRoot.transform.position + new Vector3( -3.0f, 0.0f, 1.0f );

            }
            else
            {
                createCard.transform.position = StackRoot.transform.position + new Vector3( 1.0f, 0.0f ,- 1.0f );
            }

        }
        else
        {
            cardsToUse.AddRange( m3DCards );
        }

        for ( int i = 0; i < cardsToUse.Count; ++i)
        {
            FVisCard3D visCard = cardsToUse[i];
            if (visCard == null)
            {
                continue;
            }

            if( visCard.SimCardID != command.CardID )
            {
                continue;
            }

            // Detached from the stack root so world-space tweens move it freely. Both rotations
            // are zeroed so it starts upright.
            visCard.transform.parent = null;
            visCard.SetRotation( 0.0f );
            visCard.CurrentRotation = 0.0f;

            // mAnimCast makes RemoveCard keep the card for play and makes DelayDestroyCardInPlay
            // fly it to TileGoal.
            visCard.mAnimCast = true;
            visCard.mForceFrontSide = true;
            visCard.UpdateArt();

            float cardPlaybackTime = TangoSim.FSimCommandPlayCard.mCardPlaybackTime;

            // The playback time is split into at most 1 s of scaled phases plus the remainder. For
            // 1.5 s, the scaled part is 1.0 and the extra 0.5; for 0.5 s, they are 0.5 and 0.
            float cutoff = cardPlaybackTime * 1.0f;
            float cutoffScaleToZero = Math.Min( cutoff, 1.0f );
            float cutoffScaleToTarget = Mathf.Max( cardPlaybackTime - 1.0f, 0.0f);

            Vector3 instantFadoutPos = Vector3.zero;
            // The first target's world position, if it resolves, becomes the goal; otherwise the
            // fixed point (4, 0, 2) is used.
            if ( command.Targets.Count > 0)
            {
                TangoSim.FSimID simId = command.Targets[0];
                if (simId !=TangoSim.FSimID.Invalid )
                {
                    Vector3 pos;
                    Quaternion rotation;
                    bool success = TagExecuteHelper.GetPositionRotationFromTarget(simId, PlacementHelperMode.None, -1, out pos, out rotation);
                    if ( success )
                    { 
                        visCard.TileGoal = pos;
                        instantFadoutPos = pos;
                    }
                    else
                    {
                        visCard.TileGoal = new Vector3(4.0f, 0.0f, 2.0f);
                        instantFadoutPos = visCard.TileGoal;
                    }
                }
            }
            else
            {
                visCard.TileGoal = new Vector3(4.0f, 0.0f, 2.0f);
                instantFadoutPos = visCard.TileGoal;
            }

            // Starts at zero scale from its current world position, so it grows into view.
            visCard.Anim_Scale = 0.0f;
            visCard.Anim_OffsetWorldPos = visCard.transform.position;
            visCard.Anim_Rotation = 0.0f;

            Vector3 pos_visible = Vector3.zero;
           
            // The pause point is 9 units from the camera, at a quarter of screen height, at 85% of
            // the screen width when the player goes left and 15% otherwise. FTUE maps use the
            // bottom edge.
            pos_visible.z = cDistToCameraHand*0.75f;
            pos_visible.y = Screen.height*0.25f;

            if (FApp.VisWorld.IsPlayerGoingLeft(PlayerID))
            {
                pos_visible.x = Screen.width * 0.85f;
            }
            else
            {
                pos_visible.x = Screen.width * 0.15f;
            }

            if ( FApp.VisWorld != null && FApp.VisWorld.SimWorld != null && FApp.IsFTUELevel(VisWorld.SimWorld.MapName) )
            {
                pos_visible.y = Screen.height * 0.0f;
            }
            Vector3 cardFinalOffset_stage1 = VisWorld.Camera.ScreenToWorldPoint(pos_visible);

            visCard.Anim_Tilt = 45.0f;

            float timeBeforeDrop = 0.3f;
            float timeAirborne = 0.3f;
            float timeBeforeCardFade = 0.3f;

            // With a 1.5 s playback, the card grows for 0.3 s, holds for 0.3 + 0.5 = 0.8 s, then
            // moves to its target over 0.3 s. Scale stays at 1 during the final move.
            float scaleUpTime = cutoffScaleToZero * timeBeforeDrop;
            float scaleUpTimeOffset = cutoffScaleToZero * timeAirborne + cutoffScaleToTarget;
            float scaleDownTime = cutoffScaleToZero * timeBeforeCardFade;

            FEntityActionSpawn animStart = new FEntityActionSpawn(
                new FEntityActionTweenPropertyToFloat(scaleUpTime, "Anim_Scale", 1.0f, GoEaseType.ExpoInOut),
                new FEntityActionTweenPropertyToVector3(scaleUpTime, "Anim_OffsetWorldPos", cardFinalOffset_stage1, GoEaseType.SineInOut)
                );

            FEntityActionSpawn animRelease = new FEntityActionSpawn(
                new FEntityActionTweenPropertyToFloat(scaleDownTime, "Anim_Scale", 1.0f, GoEaseType.ExpoInOut),
                new FEntityActionTweenPropertyToVector3(scaleDownTime, "Anim_OffsetWorldPos", instantFadoutPos, GoEaseType.SineInOut)
                );


            // Publishes the mana and effect positions now. mCardInPlay3D may still be the previous
            // card or null here.
            UpdateLogicalPositions(Vector3.zero);

            visCard.PlaySummonSound();

            FEntityActionSequence sequence = new FEntityActionSequence(
                animStart,
                new FEntityActionDelay(scaleUpTimeOffset),
                animRelease,
                new FEntityActionCallMethod(() =>
				{
					// Only once the move finishes does the card take the in-play slot and start
					// its 1.2 s destroy phase, which may use the card's own played-anim time
					// instead.
					visCard.MoveToFrontCam();
					mCardInPlay3D = visCard;
					DelayDestroyCardInPlay(command.CardID, 1.2f);
				})
				);

            visCard.AddAction(sequence);
            // Stops at the first card whose ID matches.
            break;
        }
        
    }

    /// <summary>
    /// Hides or shows only the selected card; any other ID is ignored.
    /// </summary>
    public void HideCard( int cardID, bool hidden = true)
    {
        if( mSelectedCardID != cardID)
        {
            return;
        }

        if(!Use3DHand)
        {
            FVisCard visCard = GetCardNode(mSelectedCardID);
            if ( visCard == null)
            {
                return;
            }
            visCard.Hidden = hidden;
            return;
        }

        FVisCard3D visCard3D = GetCardNode3D(mSelectedCardID);
        if(visCard3D==null)
        {
            return;
        }
        visCard3D.Hidden = hidden;

    }

    public bool IsInHand(int cardID)
    {
        return mCardIDs.Contains(cardID);
    }

    /// <summary>
    /// Unselects first by default, then moves every 3D hand card back to the game camera.
    /// </summary>
    public void MoveHandToGameCamera(bool deselectCard = true)
    {
        if ( deselectCard )
        {
            UnselectCard();
        }
        

        for ( int i=0;i<m3DCards.Count;++i)
        {
            FVisCard3D card = m3DCards[i];
            card.MoveBackToGameCam();
        }
    }
    
    public void MoveHandToFrontCamera()
    {
        for (int i = 0; i < m3DCards.Count; ++i)
        {
            FVisCard3D card = m3DCards[i];
            card.MoveToFrontCam();
        }
    }

    /// <summary>
    /// Forces Layout3DHand on the next UpdateLoop.
    /// </summary>
    public void DebugSetHandDirty()
    {
        m3DHandDirty = true;
    }

    public void DebugSetUpdateFanPos()
    {
        for (int i = 0; i < m3DCards.Count; ++i)
        {
            FVisCard3D card = m3DCards[i];
            if( card != null)
            {
                card.UpdateFanPosition();
            }
        }
    }

    public void DebugSetCardsVisible()
    {
        for (int i = 0; i < m3DCards.Count; ++i)
        {
            FVisCard3D card = m3DCards[i];
            if( card != null)
            {
                card.DebugUnHide();
            }
        }
    }

    public void DebugForceCardArtUpdate()
    {
        for (int i = 0; i < m3DCards.Count; ++i)
        {
            FVisCard3D card = m3DCards[i];
            if( card != null)
            {
                card.ForceCardUpdate = true;
            }
        }
    }

    /// <summary>
    /// Requeues every non-null 3D card as a deck deal and runs the deal at once, bypassing
    /// end-of-frame batching.
    /// </summary>
    public void DebugReDeal()
    {
        mCardsToDeal3D.Clear();
        for (int i = 0; i < m3DCards.Count; ++i)
        {
            FVisCard3D card = m3DCards[i];
            if (card != null)
            {
                FCardToDealEntry3D entry = new FCardToDealEntry3D();
                entry.Card = card;
                entry.DealMode = CardDealModes.FromDeck;
                // Only Unsummon entries read StartScreenPosition, so this value is not used for
                // these FromDeck entries.
                entry.StartScreenPosition = new Vector3(5.0f, 0.0f, 5.0f);
                mCardsToDeal3D.Add( entry);
            }
        }
        DealCardsInternal();
    }

    public void DebugSetLogCardPositions( string test ="")
    {
        for (int i = 0; i < m3DCards.Count; ++i)
        {
            FVisCard3D card = m3DCards[i];
            if (card != null)
            {

            }
        }
    }
}
