/*
 * Builds and drives one player's table panel in a match screen: a background, a clipped avatar
 * with a rank badge, a name, a mana display, a stack of power buttons, a deck button, and pregame
 * ready and faction widgets. The constructor creates the node tree once, Layout docks it for one
 * side, and SetPlayer binds it to a player ID; SimPlayer and VisPlayer are looked up by that ID on
 * every access. Update is called from outside, while HandleUpdate runs from the Futile update
 * signal whenever the panel is on stage; between them they refresh mana, power buttons, tooltips
 * and ready text. Pressing a power button records press state; dragging past the activation
 * distance spawns a dragged card and routes touches to mPowerCollider, whose move and release
 * handlers forward them to that card. The mPowerButtonsInited flag gates the rebuild of the
 * buttons, and Layout, SetPlayer and StartGame clear it before syncing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TangoSim;

/// <summary>
/// Displays a Player avatar
/// </summary>
public class FVisPlayerTable : FNode
{
    /// <summary>
    /// Side of the screen the panel is built for; Left mirrors the layout by docking the avatar on
    /// the left and flipping the background sprites with a negative ScaleX.
    /// </summary>
    public enum Directions
    {
        Right,
        Left
    };

    /// <summary>
    /// Sets how many power buttons the constructor creates and the width of their stack: 2 × 104 +
    /// 16 = 224.
    /// </summary>
    public const int cMaximumPowerButtons = 2;
    /// <summary>
    /// Compared against the length of the raw touch movement since the press, so a drag of (36, 48)
    /// has length 60 and just reaches it.
    /// </summary>
    public const int cDragPowerActivationDistance = 60;
    
    /// <summary>
    /// Card ID copied from the pressed button's Data; stays -1 until the first press.
    /// </summary>
    protected int mPowerCardIDPressed = -1;
    protected List<FHousePowerButton> mPowerButtons = new List<FHousePowerButton>();
    protected Vector2 mPowerButtonSize = Vector2.zero;
    protected Vector2 mPowerButtonStackSize = Vector2.zero;
    /// <summary>
    /// Start position, start time and touch of the current power-button press; HandleUpdate uses
    /// the start time for its 0.5 second hold check, and the move handler uses the position for the
    /// drag distance.
    /// </summary>
    protected Vector2 mPressStartPosition = Vector2.zero;
    protected DateTime mPressStartTime = DateTime.MinValue;
    protected FTouch mPressTouch = new FTouch();
    
    // 3D Card experiment support
    private bool mUse3DCards = true;

    /// <summary>
    /// Set only by Layout; SetPlayer reads it when it decides whether to flip the faction FX and
    /// passes it on to the mana display.
    /// </summary>
    protected Directions mDirection;
    protected FSprite mBackground;

    //Power stuff
    protected FSlicedSprite mBackgroundBorder;
    /// <summary>
    /// Receives drag and release events for a dragged power card once AddPowerCard makes it the
    /// single touchable. The constructor does not parent it; it is docked at twice the screen size,
    /// centred on the table, so it covers the whole screen.
    /// </summary>
    protected FUICollider mPowerCollider;
    protected FNodeStack mPowerButtonStack;
    /// <summary>
    /// When true, LayoutPowerButtons returns at once; clearing it forces the buttons to be rebuilt
    /// on the next sync.
    /// </summary>
    protected bool mPowerButtonsInited;
    /// <summary>
    /// Card being dragged out of a power button: the flat FVisCard when mUse3DCards is false,
    /// otherwise the FVisCard3D.
    /// </summary>
    protected FVisCard mPowerCard;
    protected FVisCard3D mPowerCard3D;
    /// <summary>
    /// Power card that may be dragged. The press handler sets it only for an active card on the
    /// turn player's own table that did not fail as a passive power; the move and hold handlers
    /// need it to be non-null.
    /// </summary>
    protected FSimCard mPossiblePowerCard;

    // Power press support
    protected FUIButton mPressButton;
    
    //Mana
    protected FVisPlayerMana mPlayerMana;

    // Ready State
    protected FLabel mReadyText;
    /// <summary>
    /// Both flags are only ever set to true here: PlayerReady sets mPlayerReady, and StartGame sets
    /// mStartedGame once, which ends the pregame ready text and widgets.
    /// </summary>
    protected bool mPlayerReady;
    protected bool mStartedGame;
    protected FNode mNodeFactionName;
    protected FSprite mFactionNameBackground;
    protected FSlicedSprite mFactionNameBorder;
    protected FLabel mFactionNameLabel;
    protected FSprite mFactionTeam;
    /// <summary>
    /// Prefab node created the first time SetPlayer runs and removed by StartGame.
    /// </summary>
    protected FGameObjectNode mFXFactionTeam;

    // Deck
    protected FUIButton mDeckButton;
    protected FLabel mDeckLabel;

    // Avatar
    protected FNode mAvatarNode;
    protected FNode mAvatarClipper;
    protected FSprite mAvatar;
    protected FSlicedSprite mAvatarRankBackground;
    protected FLabel mAvatarRank;
    protected FUICollider mAvatarCollider;

    // Target
    protected FLabel mNameLabel;

    /// <summary>
    /// Makes Update call UpdateRank once, on the first frame where VisPlayer resolves.
    /// </summary>
    protected bool mRankInitialized;
    /// <summary>
    /// Starts at -1 so that the first Update sees a changed step and syncs the power buttons.
    /// </summary>
    protected int mLastUpdateSimStep = -1;

    // Tooltip change tracking
    protected int mLastTurnPlayerID = -1;
    /// <summary>
    /// Last values used to build the deck tooltip; -1 forces a rebuild on the first desktop Update.
    /// </summary>
    protected int mLastCardsInDrawPile = -1;
    protected int mLastCardsPlayed = -1;

    /// <summary>
    /// Builds every child node once, with placeholder sprites; nothing is sized here, so Layout
    /// must run before the panel displays properly.
    /// </summary>
    public FVisPlayerTable(FVisWorld visWorld) : base("VisPlayerTable")
    {
        this.VisWorld = visWorld;
        // -1 means no player bound, so SimPlayer and VisPlayer resolve to null until SetPlayer
        // succeeds.
        PlayerID = -1;

        // Background
        mBackground = new FSprite(Name + ".Background", "BlackSquare.png");
        mBackground.SetParent(this);

        // Avatar Node
        mAvatarNode = new FNode(Name + ".AvatarNode");
        mAvatarNode.SetParent(this);

        // Avatar Clipper
        mAvatarClipper = new FNode(Name + ".AvatarClipper");
        mAvatarClipper.SetParent(mAvatarNode);
        // The clipper crops the 168-wide avatar image that Layout docks inside it to the clipper's
        // 144 × 144 box.
        mAvatarClipper.ClipToExtents = true;

        // Avatar
        mAvatar = new FSprite(Name + ".Avatar", "BlackSquare.png");
        mAvatar.SetParent(mAvatarClipper);

        // Avatar Rank Background
        mAvatarRankBackground = new FSlicedSprite(Name + ".AvatarButtonFrame", "BlackSquare.png");
        mAvatarRankBackground.Alpha = 0.75f;
        mAvatarRankBackground.SetParent(mAvatarNode);

        // Avatar Rank
        mAvatarRank = new FLabel(Name + ".AvatarRank", "DefaultStyle");
        mAvatarRank.SetParent(mAvatarNode);

        // Avatar Collider
        mAvatarCollider = new FUICollider(Name + ".AvatarCollider");
        mAvatarCollider.SetParent(mAvatarNode);
        mAvatarCollider.AddSignalPress(HandleAvatarPress);
        // A press anywhere on the avatar area goes to HandleAvatarPress.
        mAvatarCollider.ExpandToFill(mAvatarNode);

        // Background border
        mBackgroundBorder = new FSlicedSprite(Name + ".Background", "BlackSquare.png");
        mBackgroundBorder.SetParent(this);

        // Player name
        mNameLabel = new FLabel(Name + ".Name", "DefaultStyleStroke", "[player name]", 36, true, true);
        mNameLabel.ShrinkToFitContainer(false);
        mNameLabel.ConvertToEllipses();
        mNameLabel.SetParent(this);
        mNameLabel.Color = FColorNames.Get("UISelf");
        
        // Mana
        mPlayerMana = new FVisPlayerMana(FApp.VisWorld, 106, 106);
        mPlayerMana.SetParent(this);

        // Power collider
        mPowerCollider = new FUICollider(Name + ".PowerCollider", false);
        mPowerCollider.AddSignalMove(HandlePowerMove);
        mPowerCollider.AddSignalRelease(HandlePowerRelease);
        mPowerCollider.ReleaseActivationDistance = float.MaxValue;
        // Docked at twice the screen size so a dragged card keeps receiving moves wherever the
        // finger goes.
        mPowerCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size * 2);
        
        // Deck
        mDeckButton = new FUIButton(Name + ".DeckButton");
        mDeckButton.SetBackground("DeckSelf.Faction000.png");
        mDeckButton.AddHandleRelease(HandleDeckButton);
        mDeckButton.SetParent(this);

        // The text starts empty; UpdateDeckCount fills it in and makes the deck button visible.
        mDeckLabel = new FLabel(Name + ".DeckLabel", "DefaultStyleStroke", string.Empty, 48.0f, false, true);
        mDeckLabel.Color = FColorNames.Get("UIBody");
        mDeckLabel.SetParent(mDeckButton);

        // Power Buttons
        mPowerButtonSize = new Vector2(104.0f, 104.0f);
        // The stack is sized to hold cMaximumPowerButtons buttons side by side, plus a 16-unit
        // margin.
        mPowerButtonStackSize = new Vector2(mPowerButtonSize.x * cMaximumPowerButtons + 16.0f, mPowerButtonSize.y);
        mPowerButtonStack = new FNodeStack(Name + ".PowerButtonStack", FNodeStack.Modes.Right, 10.0f);
        
        mPowerButtons = new List<FHousePowerButton>();
        for (int i = 0; i < cMaximumPowerButtons; ++i)
        {
            FHousePowerButton button = new FHousePowerButton("PowerButton" + i, true);
            mPowerButtons.Add(button);
            // Data first holds the button index; LayoutPowerButtons later overwrites it with -1 or
            // a card ID.
            button.Data = i;
            button.AddHandleTap(HandlePowerButtonPress);
            button.AddHandleMove(HandlePowerButtonMove);
            button.AddHandleCancel(HandlePowerButtonCancel);
            button.AddHandleRelease(HandlePowerButtonRelease);
            button.Layout(mPowerButtonSize);
            button.DockInside(mPowerButtonStack, InnerDock.Center, mPowerButtonSize);
        }
        mPowerButtonStack.SetParent(this);
        // False until a SimPlayer with a power pile is available to build the buttons from.
        mPowerButtonsInited = false;

        // Player ready text (shows readyness before matches)
        mReadyText = new FLabel(Name + ".PlayerReadyText", "DefaultStyleStroke", string.Empty, 48.0f, true);
        mReadyText.Color = Color.white;
        mReadyText.SetParent(this);

        // Faction logo graphic
        mFactionTeam = new FSprite(Name + ".FactionTeam", "BlackSquare.png");

        // Faction name node
        mNodeFactionName = new FNode(Name + ".FactionNameNode");
        // The faction sprite stays unparented here; Layout attaches it only in the pregame VS
        // screen, and StartGame removes it again.
        mNodeFactionName.SetParent(mFactionTeam);
        
        // Faction name background
        mFactionNameBackground = new FSprite(Name + ".FactionNameBackground", "BlackSquare.png");
        mFactionNameBackground.SetParent(mNodeFactionName);
        mFactionNameBackground.Alpha = 0.6f;

        // Load the border flame
        mFactionNameBorder = new FSlicedSprite(Name + ".FactionNameBorder", "WhiteSquare.png");
        mFactionNameBorder.SetParent(mNodeFactionName);
        // The border and the label stretch over the whole faction-name node, and Layout sizes that
        // node to 256 × 128.
        mFactionNameBorder.ExpandToFill(mNodeFactionName);
            
        // Faction name label
        mFactionNameLabel = new FLabel("DefaultStyleStroke", string.Empty, 48.0f, true, true);
        mFactionNameLabel.Color = FUI.Colors.UITitle;
        mFactionNameLabel.SetParent(mNodeFactionName);
        mFactionNameLabel.ExpandToFill(mNodeFactionName);
    }

    public Directions Direction => mDirection;
    public FVisWorld VisWorld {
        get;
        protected set;
    }

    public Vector2 Size {
        get;
        protected set;
    }
    public FVisPlayerMana SelfPlayerMana => mPlayerMana;

    // Ready State
    public bool PlayerReady
    {
        get {return mPlayerReady;}
        set 
        {
            mPlayerReady = value;
            // The text changes right away only while the label is on stage; otherwise HandleUpdate
            // applies it on a later frame during pregame.
            SyncReadyText();
        }
    }
    public bool InPregame
    {
        get
        {
            // True only when the global vis world has a sim world that reports pregame; any
            // missing link gives false.
            if (FApp.VisWorld != null && 
                FApp.VisWorld.SimWorld != null && 
                FApp.VisWorld.SimWorld.IsPregame)
            {
                return true;
            }

            return false;
        }
    }
    
    /// <summary>
    /// Returns null when the list is null or the index is outside 0..Count-1; for example, index 2
    /// with two buttons gives null.
    /// </summary>
    public FNode PowerButton(int index)
    {
        FNode node = null;
        if(mPowerButtons != null)
        {
            int buttonCount = mPowerButtons.Count;
            if(index >= 0 && index < buttonCount)
            {
                node = mPowerButtons[index];
            }
        }

        return node;
    }

    public int PlayerID
    {
        get;
        protected set;
    }

    public FSimPlayer SimPlayer
    {
        // Resolved by PlayerID on every call, so it is null before SetPlayer or when the sim world
        // is missing.
        get {return VisWorld != null && VisWorld.SimWorld != null ? VisWorld.SimWorld.GetPlayer(PlayerID) : null;}
    }
    public FVisPlayer VisPlayer
    {
        get {return VisWorld != null ? VisWorld.GetVisPlayer(PlayerID) : null;}
    }

    //------------------------------------------------------------------------
    public void Layout(bool directionIsRight)
    {
        //update sizes
        Size = new Vector2(620, 168);
        // The background is 482 wide inside the 620-wide panel and is docked at the end away from
        // the 168-wide avatar, so the two overlap by 482 + 168 − 620 = 30 units.
        Vector2 size = new Vector2(482, 168);
        Vector2 borderSize = new Vector2(620, 168);//misleeding name, it's just an overay to make the texture without alpha
        if (directionIsRight == true)
        {
            mDirection = Directions.Right;
        }
        else 
        {
            mDirection = Directions.Left;
        }

        if (mDirection == Directions.Left) 
        {
            mBackground.DockInside(this, InnerDock.TopRight, size);
            // A negative ScaleX mirrors the faction background for the left side.
            mBackground.ScaleX = -1;

            mBackgroundBorder.DockInside(this, InnerDock.TopLeft, borderSize);
            mBackgroundBorder.ScaleX = -1;
        }
        else
        {
            mBackground.DockInside(this, InnerDock.TopLeft, size);
            mBackground.ScaleX = 1;

            mBackgroundBorder.DockInside(this, InnerDock.TopLeft, borderSize);
            mBackgroundBorder.ScaleX = 1;
        }

        //----------------------------------------------------------------------------
        //My Avatar
        Vector2 avatarSize = new Vector2(168, 168);
        if (mDirection == Directions.Left)
        {
            // The avatar sits on the outer edge: top-left for Left and top-right for Right.
            mAvatarNode.DockInside(this, InnerDock.TopLeft, avatarSize);
        }
        else
        {
            mAvatarNode.DockInside(this, InnerDock.TopRight, avatarSize);
        }

        Vector2 clipperSize = new Vector2(144, 144);
        mAvatarClipper.DockInside(mAvatarNode, InnerDock.Center, clipperSize);

        Vector2 avatarImageSize = new Vector2(168, 144);
        mAvatar.DockInside(mAvatarClipper, InnerDock.Center, avatarImageSize);

        // Layout the rank
        mAvatarRankBackground.DockInside(mAvatarNode, InnerDock.Top, mAvatarRank.TextWidth + 16.0f, 36.0f, -12.0f, 14.0f);
        mAvatarRank.DockInside(mAvatarRankBackground, InnerDock.Center, mAvatarRank.TextWidth + 8.0f, 44.0f, 0.0f, -1.0f);
        
        //----------------------------------------------------------------------------
        //My Name Label
        Vector2 nameLabelSize = new Vector2(390, 64);
        if (mDirection == Directions.Left)
        {
            mNameLabel.Justify(Sides.Left, Sides.Bottom);
            // The name sits just above the avatar, aligned to the same side, and is justified
            // toward that side.
            mNameLabel.DockOutside(mAvatarNode, OuterDock.TopLeft, nameLabelSize, 0.0f, -2);
        }
        else
        {
            mNameLabel.Justify(Sides.Right, Sides.Bottom);
            mNameLabel.DockOutside(mAvatarNode, OuterDock.TopRight, nameLabelSize, 0.0f, -2);
        }

        //----------------------------------------------------------------------------
        //My Mana
        if (mDirection == Directions.Left)
        {
            // The mana display goes under the avatar with a mirrored 2-unit horizontal offset,
            // then MoveToTop draws it above its siblings.
            mPlayerMana.DockOutside(mAvatarNode, OuterDock.BottomLeft, mPlayerMana.Size, 2.0f, 14.0f);
        }
        else
        {
            mPlayerMana.DockOutside(mAvatarNode, OuterDock.BottomRight, mPlayerMana.Size, -2.0f, 14.0f);
        }
        mPlayerMana.MoveToTop();
        
        //----------------------------------------------------------------------------
        //Power Buttons
        if (mDirection == Directions.Left)
        {
            // The stack mode decides which way the buttons are added, so the buttons grow outward
            // from the side the avatar is on.
            mPowerButtonStack.SetMode(FNodeStack.Modes.Left);
            mPowerButtonStack.DockOutside(mPlayerMana, OuterDock.BottomLeft, mPowerButtonStackSize, -6.0f, 2.0f);
        }
        else
        {
            mPowerButtonStack.SetMode(FNodeStack.Modes.Right);
            mPowerButtonStack.DockOutside(mPlayerMana, OuterDock.BottomRight, mPowerButtonStackSize, 6.0f, 2.0f);
        }
        // Clearing the flag first forces the buttons to be rebuilt; if SimPlayer is still null,
        // LayoutPowerButtons returns without setting the flag, so a later sync tries again.
        mPowerButtonsInited = false;
        LayoutPowerButtons(SimPlayer);
        
        //----------------------------------------------------------------------------
        //Deck
        Vector2 buttonSize = new Vector2(88.0f, 88.0f);
        if (Direction == Directions.Left)
        {
            mDeckButton.DockOutside(mPowerButtonStack, OuterDock.BottomLeft, buttonSize, -1.0f, 12.0f);
            // The deck tooltip opens toward the outer screen edge.
            mDeckButton.Collider.TooltipDock = OuterDock.Left;
        }
        else
        {
            mDeckButton.DockOutside(mPowerButtonStack, OuterDock.BottomRight, buttonSize, 1.0f, 12.0f);
            mDeckButton.Collider.TooltipDock = OuterDock.Right;
        }

        // The count label is shifted 12 units left of the button centre.
        mDeckLabel.DockInside(mDeckButton, InnerDock.Center, new Vector2(72.0f, 72.0f), -12.0f, 0.0f);
        
        // Layout setup for pregame
        if (InPregame && FApp.PageVisWorld != null && FApp.PageVisWorld.GetShowVSScreen())
        {
            // Make the ready text visible
            if (Direction == Directions.Left)
            {
                mReadyText.DockOutside(mBackground, OuterDock.LeftAlignTop, new Vector2(256.0f, 48.0f));
                mReadyText.Justify(Sides.Left, Sides.Bottom);
            }
            else
            {
                mReadyText.DockOutside(mBackground, OuterDock.RightAlignTop, new Vector2(256.0f, 48.0f));
                mReadyText.Justify(Sides.Right, Sides.Bottom);
            }
            
            // Add and dock the faction bug
            if (!mFactionTeam.HasParent)
            {
                // Parents the faction sprite only if it has no parent yet; StartGame unparents it.
                mFactionTeam.SetParent(this);
            }

            Vector2 teamSize = new Vector2(370.0f, 512.0f);
            if(Direction == Directions.Left)
            {
                // On the left side the faction art is docked to the right, mirrored; the name
                // label gets its own -1 scale so that, under the mirrored parent, its text reads
                // the normal way.
                mFactionTeam.DockOutside(this, OuterDock.Right, teamSize, FApp.GetIPhoneXCornerOffset(), -8.0f);
                mFactionTeam.ScaleX = -1.0f;
                mFactionNameLabel.ScaleX = -1.0f;
            }
            else
            {
                mFactionTeam.DockOutside(this, OuterDock.Left, teamSize, -96.0f - FApp.GetIPhoneXCornerOffset(), -8.0f);
                mFactionTeam.ScaleX = 1.0f;
            }

            // Layout the faction node
            mNodeFactionName.DockInside(mFactionTeam, InnerDock.Bottom, 256.0f, 128.0f, 0.0f, 0.0f);
            // The background is inset 12 units on each side of the 256 × 128 name node.
            mFactionNameBackground.DockInside(mNodeFactionName, InnerDock.Center, 232.0f, 104.0f);
        }
    }

    //------------------------------------------------------------------------
    public void Update()
    {
        // Both early returns skip all per-frame work while the global world or this table's player
        // cannot be resolved.
        if (FApp.VisWorld == null || FApp.VisWorld.SimWorld == null)
        {
            return; // we're caught between simWorlds...lets not do much
        }

        if (VisPlayer == null)
        {
            return;
        }

        if(mRankInitialized == false)
        {
            // The flag is set before the call, so UpdateRank runs only once from here even if it
            // shows nothing.
            mRankInitialized = true;
            UpdateRank();
        }

        // Update our mana
        if(mPlayerMana.OnStage)
        {
            mPlayerMana.UpdateMana(false, false);
        }

        // Update the power button
        if (mLastUpdateSimStep != FApp.VisWorld.SimWorld.StepNumber || FApp.VisWorld.SimWorld.StepNumber < 1)
        {
            //there was a sim update even if that update did nothing
            mLastUpdateSimStep = FApp.VisWorld.SimWorld.StepNumber;
            // Runs when the step number changes, and on every frame while StepNumber is below 1.
            SyncPowerButtons();
        }

        // Update tooltips
        if (!FApp.OnMobile())
        {
            // Check for changes
            bool mTurnPlayerChanged = mLastTurnPlayerID != FApp.VisWorld.TurnPlayerID;
            // On desktop, the deck tooltip is rebuilt only when the turn player, this player's
            // draw-pile count or cards-played count differs from the values cached at the last
            // rebuild.
            bool mDrawPileChanged = mLastCardsInDrawPile != VisPlayer.NumberCardsInDrawPile;
            bool mCardsPlayedChanged = mLastCardsPlayed != VisPlayer.NumberCardsPlayed;
            
            if (mTurnPlayerChanged || mDrawPileChanged || mCardsPlayedChanged)
            {
                FApp.PageVisWorld.BuildPlayerPopup(VisPlayer.ID, mDeckButton.Collider, true);
                mLastTurnPlayerID = FApp.VisWorld.TurnPlayerID;
                mLastCardsInDrawPile = VisPlayer.NumberCardsInDrawPile;
                mLastCardsPlayed = VisPlayer.NumberCardsPlayed;
            }
        }
    }
    
    //------------------------------------------------------------------------
    public void UpdateRank()
    {
        if (VisPlayer == null)
        {
            return; // just return...maybe we don't have this player?
        }

        int rank = -1;
        int rankLevel = 0;
        bool isChampionRank = false;
        // Converts the ranked score into a rank number, a level and a champion flag.
        TangoMeta.FMeta.GetRank(VisPlayer.RankedScore, out rank, out rankLevel, out isChampionRank);

        // Set coloring
        if(isChampionRank)
        {
            // The champion flag only picks the label colour; it does not decide whether the rank
            // is shown.
            mAvatarRank.Color = FColorNames.Get("ChampionRank");
        }
        else
        {
            mAvatarRank.Color = FColorNames.Get("SeasonRank");
        }

        // Set text based on rank and the turn timer
        if(rank >= 0 && VisPlayer.VisWorld != null && VisPlayer.VisWorld.SimWorld != null && VisPlayer.VisWorld.SimWorld.TurnTimerEnabled)
        {
            // Show rank number
            mAvatarRank.Text = rank.ToString();
            // The rank is shown only when it is 0 or more and the turn timer is enabled; otherwise
            // the label is blanked and the badge hidden.
            mAvatarRankBackground.Visible = true;
        }
        else
        {
            // Hide rank
            mAvatarRank.Text = string.Empty;
            mAvatarRankBackground.Visible = false;
        }
    }
    
    protected int mLastNumCards = -1;
    public void UpdateDeckCount()
    {
        // The count comes from the control player's VisPlayer, whatever PlayerID this table holds.
        int numCards = FApp.VisWorld.GetVisPlayer(FApp.VisWorld.ControlPlayerID).NumberCardsInDrawPile;

        // The label and the animation change only when the count differs from the last shown
        // value; the -1 start means the first call always updates.
        if (mLastNumCards != numCards)
        {
            mDeckLabel.Text = numCards.ToString();
            mLastNumCards = numCards;

            if (!mDeckButton.Visible)
            {
                mDeckButton.Visible = true;
            }

            // Pending actions are removed and the scale reset first, so quick repeated changes do
            // not stack punch animations.
            mDeckLabel.RemoveAllActions();
            mDeckLabel.Scale = 1.0f;
            FApp.HUD.CreateAndAddPunchScaleAction(mDeckLabel, 0.3f, 0.5f, 1);
        }
    }

    public void UpdateBucketTime()
    {
    }

    protected void SyncReadyText()
    {
        // Skips the update while off stage; HandleUpdate calls this every pregame frame, so the
        // text catches up once the label is shown.
        if(!mReadyText.OnStage)
        {
            return;
        }

        if(mPlayerReady)
        {
            mReadyText.Color = FColorNames.Get("UIBetterStat");
            mReadyText.Text = FLoc.GetString("VSIntro.PlayerReady");
        }
        else
        {
            mReadyText.Color = FColorNames.Get("UIWorseStat");
            mReadyText.Text = FLoc.GetString("VSIntro.PlayerNotReady");
        }
    }

    public void StartGame()
    {
        if(mStartedGame)
        {
            // Guard so that StartTurn and outside callers can both call this without tearing
            // things down twice.
            return; // only open once
        }

        mStartedGame = true;

        // Hide pregame specific items
        mReadyText.Unparent();
        mFactionTeam.Unparent();
        if(mFXFactionTeam != null)
        {
            // The FX node exists only if SetPlayer has run.
            mFXFactionTeam.Unparent();
        }

        // Update the power button
        mPowerButtonsInited = false;
        SyncPowerButtons();
    }

    public void StartTurn(int playerID)
    {
        if(VisPlayer == null)
        {
            return;
        }

        if(mStartedGame == false)
        {
            // Starts the game lazily on the first turn if StartGame has not been called yet.
            StartGame();
        }

        if (VisPlayer.ID == playerID)
        {
            // This is our player, show the special mana graph
            mPlayerMana.StartTurn();
        }
    }

    public void EndTurn()
    {
        mPlayerMana.EndTurn();
    }

    public void Show(bool show)
    {
        // Besides hiding the node, this also turns off touch on the drag collider and on each
        // power button, so a hidden table takes no input.
        Visible = show;
        // The mana display follows the requested visibility.
        mPlayerMana.Show(show);

        if (mPowerCollider != null)
        {
            mPowerCollider.Enabled = show;
        }

        if (mPowerButtons != null)
        {
            for (int i = 0; i < mPowerButtons.Count; ++i)
            {
                if (mPowerButtons[i] != null)
                {
                    mPowerButtons[i].Enable(show);
                }
            }
        }
    }
    
    public void SetPlayer(FVisPlayer visPlayer)
    {
        // A null player or a player without a world only resets PlayerID; sprites and text from
        // any earlier player stay as they were.
        if (visPlayer == null || visPlayer.VisWorld == null)
        {
            PlayerID = -1;
            return;
        }

        if (!String.IsNullOrEmpty(visPlayer.Avatar))
        {
            // An empty avatar name keeps the current sprite.
            mAvatar.SetSprite(visPlayer.Avatar);
        }

        mNameLabel.Text = visPlayer.FriendlyNameWithGuildTag;

        if (String.IsNullOrEmpty(mNameLabel.Text))
        {
            // Falls back to a localized default name when the player has no name.
            mNameLabel.Text = FLoc.GetString("PlayerName.Default");
        }

        // Must be set before the faction code below, which reads VisPlayer, and that property
        // resolves through PlayerID.
        PlayerID = visPlayer.ID;
        
        int rawHouse = visPlayer.UIFactionID;
        // "D3" pads the faction ID to three digits, so ID 7 gives
        // "TableBackground.Faction007.png".
        mBackground.SetSprite("TableBackground.Faction" + rawHouse.ToString("D3") + ".png");

        if (visPlayer.VisWorld.ControlVisPlayer == visPlayer)
        {
            // A blue frame marks the locally controlled player and a red frame marks everyone
            // else.
            mBackgroundBorder.SetSprite("TableFrameBlue.png");
        }
        else
        {
            mBackgroundBorder.SetSprite("TableFrameRed.png");
        }

        mDeckButton.SetBackground("DeckSelf.Faction" + visPlayer.UIFactionID.ToString("D3") + ".png");

        // Update the faction logo
        string guide = VisPlayer.UIFactionID.ToString("D3");
        mFactionTeam.SetSprite("PregameTeamFaction" + guide + ".png");
        
        FSimFaction faction = FSimFactionManager.GetFactionByDBID(VisPlayer.FactionID);
        if(faction != null)
        {
            mFactionNameLabel.Text = FLocUtil.VisibleName(faction);
        }
        else
        {
            mFactionNameLabel.Text = string.Empty;
        }

        mFactionNameBackground.SetSprite("MenuNodeBackground.Faction" + guide + ".png");
        mFactionNameBorder.SetSprite("MenuNodeFrame.Faction" + guide + ".png");

        // FX node
        if(mFXFactionTeam == null)
        {
            mFXFactionTeam = new FGameObjectNode("Prefabs/UI/FXPregameTeamFaction" + VisPlayer.UIFactionID.ToString("D3"));
            mFXFactionTeam.SetParent(this);
            mFXFactionTeam.MoveToBottom();
            mFXFactionTeam.DockInside(mFactionTeam, InnerDock.Center, 1.0f, 1.0f);
        }

        // Flip the FX for left side
        if(mDirection == Directions.Left)
        {
            // Rotating the prefab 180° on Y mirrors the 3D effect for the left side, matching the
            // flipped sprites.
            Vector3 euler = mFXFactionTeam.GameObj.transform.localEulerAngles;
            euler.y = 180.0f;
            mFXFactionTeam.GameObj.transform.localEulerAngles = euler;
        }

        mPlayerMana.SetPlayer(visPlayer, (mDirection == Directions.Right));
        mPlayerMana.MarkDirtyRecursive();
        
        // Forces the power buttons to be rebuilt for the newly bound player.
        mPowerButtonsInited = false;
        SyncPowerButtons();
        
        UpdateRank();
    }

    public string GetPowerVisibleName(FSimProtoCard protoCard)
    {
        if(protoCard == null)
        {
            return string.Empty;
        }
        
        string visibleName = FLocUtil.VisibleName(protoCard);
        if(string.IsNullOrEmpty(visibleName))
        {
            // Falls back to the internal card name when no localized name exists.
            return protoCard.Name; // Use name for debug lookups
        }

        return visibleName;
    }
    
    public string GetPowerDetails(FSimProtoCard protoCard)
    {
        if(protoCard == null)
        {
            return string.Empty;
        }
        
        return FLocUtil.Details(protoCard);
    }
    
    protected void LayoutPowerButtons(FSimPlayer simPlayer)
    {
        // Needs a power pile; if it is missing, the flag stays false so the next sync retries.
        if(simPlayer == null || simPlayer.Piles == null || simPlayer.Piles.Powers == null)
        {
            return;
        }

        if(mPowerButtonsInited == true)
        {
            return;
        }
        // The flag is set before the rebuild, so a rebuild that shows fewer buttons is not retried
        // until something clears the flag.
        mPowerButtonsInited = true;

        // Unparent everything
        for(int i = 0; i < mPowerButtons.Count; ++i)
        {
            // Every button is reset and detached first; only the ones bound below are stacked
            // again.
            mPowerButtons[i].Data = -1;
            mPowerButtons[i].Unparent();
        }

        // Layout a card for each power (with power images)
        List<FSimProtoCard> protoCards = simPlayer.Piles.Deck.GetPowerProtoCards();
        // Builds at most min(button count, number of deck power prototypes) buttons, one per
        // prototype index.
        for(int i = 0; i < mPowerButtons.Count && i < protoCards.Count; ++i)
        {
            FHousePowerButton powerButton = mPowerButtons[i];
            FSimCard card = null;

            // If we are in a match, grab the card from the human players power pile
            if(InPregame == false)
            {
                // During a match, each button also needs a live card at the same index in the
                // Powers pile; with two prototypes but one power card, button 1 stays detached.
                if(i >= simPlayer.Piles.Powers.Count)
                {
                    powerButton.Unparent();
                    continue;
                }

                card = simPlayer.Piles.Powers[i];
                if(card == null)
                {
                    powerButton.Unparent();
                    continue;
                }
            }

            if(string.IsNullOrEmpty(protoCards[i].PowerIcon))
            {
                // With no icon, the default icon is used and the power's name is shown as text;
                // with an icon, the text is left empty.
                powerButton.SetData(-1, true, "PowerIconDefault.png", GetPowerVisibleName(protoCards[i]), 
                    protoCards[i].IsTag("Passive"), protoCards[i].Cost, true);
            }
            else
            {
                powerButton.SetData(-1, true, protoCards[i].PowerIcon, string.Empty, protoCards[i].IsTag("Passive"), protoCards[i].Cost, true);
            }

            powerButton.SetProtoCard(protoCards[i]);
            powerButton.Layout(mPowerButtonSize);
            if(card != null)
            {
                // Only match buttons get a card ID; pregame buttons keep -1, so SyncPowerButtons
                // skips them.
                powerButton.Data = card.ID;
            }

            // Update tooltip
            powerButton.ClearTooltip();
            // The tooltip uses the prototype fetched from the manager by ID: a title line with
            // house and power name, then detail text with card-token markup processed.
            FSimProtoCard protoCard = FSimProtoCardManager.GetProtoCard(protoCards[i].ID);
            if(protoCard != null)
            {
                powerButton.AddCustomTooltipTextLine(new FUITooltipLine(FLoc.Format("PageGame.PlayerStatus.PowerName",
                GetHouseName(protoCard), GetPowerVisibleName(protoCard)), true, false, "DefaultStyleLight", 36.0f,FColorNames.Get("UITitle")));
                powerButton.AddCustomTooltipTextLine(new FUITooltipLine(FCardTokenParser.ProcessDetailTextMarkup(protoCard, 
                    FLoc.Format("PageGame.PlayerStatus.PowerDetails", GetPowerDetails(protoCard))), true, true, "DefaultStyleLight", 36.0f));
                powerButton.TooltipDock = OuterDock.Bottom;
            }

            // Re-adds the button to the stack in index order.
            mPowerButtonStack.StackChild(powerButton, mPowerButtonSize, new Vector2());
        }

        mPowerButtonStack.MarkDirtyRecursive();
    }

    protected void SyncPowerButtons()
    {
        if(FApp.VisWorld == null)
        {
            return;
        }

        FSimPlayer simPlayer = SimPlayer;
        // Needs a bound player with piles; the buttons are not touched otherwise.
        if(simPlayer == null || simPlayer.Piles == null)
        {
            return;
        }

        if(mPowerButtons == null)
        {
            // A device requirement fail happened, so no power tray. Bailout if we're not fully initialized.
            return;
        }

        // Rebuilds only when the flag has been cleared; after that, the state of each bound button
        // is refreshed.
        LayoutPowerButtons(simPlayer);

        // Update them
        for(int i = 0; i < mPowerButtons.Count; ++i)
        {
            // Skips buttons that have no live card ID, such as pregame or detached buttons.
            if(mPowerButtons[i].Data < 0)
            {
                continue;
            }

            FSimCard card = simPlayer.Piles.GetCardByID(mPowerButtons[i].Data);
            if(card == null)
            {
                continue;
            }

            FSimProtoCard protoCard = FSimProtoCardManager.GetProtoCard(card.ProtoCard.ID);
            if(protoCard == null)
            {
                continue;
            }

            // Update data
            if(protoCard.IsTag("Passive"))
            {
                // Passive powers only have their cost shown as 0; their icon and glow are left as
                // they are.
                mPowerButtons[i].SetCost(0);
            }
            else
            {
                if(string.IsNullOrEmpty(protoCard.PowerIcon))
                {
                    // Resets the icon, name and cost from the current prototype before the glow is
                    // chosen.
                    mPowerButtons[i].SetData(-1, true, "PowerIconDefault.png", GetPowerVisibleName(protoCard), 
                    protoCard.IsTag("Passive"), protoCard.Cost, false);
                }
                else
                {
                    mPowerButtons[i].SetData(-1, true, protoCard.PowerIcon, string.Empty, protoCard.IsTag("Passive"), protoCard.Cost, false);
                }

                if(FApp.VisWorld.TurnPlayer == simPlayer)
                {
                    // On this player's turn, a playable power gets the first glow; an unplayable
                    // one that has already been played this turn gets the second flag; any other
                    // power, and every power off turn, has both cleared.
                    bool canPlayAnywhere = simPlayer.CanPlayCardAnywhere(FRandom.Generic, card, simPlayer.SimWorld, true, true, true);
                    if(canPlayAnywhere)
                    {
                        mPowerButtons[i].SetGlow(true, false);
                    }
                    else if(simPlayer.Piles != null && simPlayer.Piles.HasPlayedPower(card.ID))
                    {
                        mPowerButtons[i].SetGlow(false, true);
                    }
                    else
                    {
                        mPowerButtons[i].SetGlow(false, false);
                    }
                }
                else
                {
                    mPowerButtons[i].SetGlow(false, false);
                }
            }
        }
    }

    //------------------------------------------------------------------------
    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        // Removing before adding keeps a single registration if the node is added to the stage
        // more than once.
        Futile.Instance.RemoveSignalUpdate(HandleUpdate);
        Futile.Instance.AddSignalUpdate(HandleUpdate);
    }
    
    //------------------------------------------------------------------------
    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();

        // Unhooks the per-frame handler while off stage.
        Futile.Instance.RemoveSignalUpdate(HandleUpdate);
    }
    
    //------------------------------------------------------------------------
    protected int mErrorNotifyID = -1;
    protected override void HandleUpdate()
    {
        base.HandleUpdate();

        // Refreshes the ready text on every frame until the game starts.
        if(InPregame || !mStartedGame)
        {
            SyncReadyText();
        }

        if (FApp.VisWorld != null && FApp.VisWorld.GameOver && FApp.PageVisWorld != null)
        {
            // Cancel any visCard popups
            FApp.PageVisWorld.HideVisCardDisplayer();
        }
        
        // A press held for more than 0.5 s on a possibly playable power, with no card being
        // dragged, returns the button to normal and cancels the press for the tooltip when this is
        // the control player's table.
        if(mPossiblePowerCard != null && mPowerCard3D == null && mPowerCard == null && mPressButton != null)
        {
            double ts = (FApp.UtcNow - mPressStartTime).TotalSeconds;
            if(ts > 0.5)
            {
                // Stop after 3D gets done with its little thing
                if(mPowerCard3D != null && mUse3DCards)
                {
                    return;
                }

                // Don't show the card if it is not player specific
                FSimPlayer localPlayer = SimPlayer;
                if(mPossiblePowerCard != null && FApp.VisWorld.ControlPlayer == localPlayer)
                {
                    mPressButton.CancelPressForTooltip();
                }

                mPressButton.ReturnToNormal();
            }
        }
    }
    
    //------------------------------------------------------------------------
    protected void HandlePowerButtonPress(FUIButton button, FTouch touch)
    {
        // Records the press start and turns off the button's tooltip until cancel or release turns
        // it back on.
        mPowerCardIDPressed = button.Data;
        mPressStartPosition = touch.RawPosition;
        mPressStartTime = FApp.UtcNow;
        button.TooltipEnabled = false;
        mPressButton = button;
        mPressTouch = touch;
        // Cleared so that only a press that passes the checks below can start a drag.
        mPossiblePowerCard = null;

        // Show the multi detail tooltip
        FHousePowerButton powerButton = (FHousePowerButton)button;
        if(powerButton != null)
        {
            if(FApp.PageVisWorld != null)
            {
                // Before showing the power's card preview, the page is returned to normal mode.
                FApp.PageVisWorld.BackToNormalMode();
            }
            // The preview is anchored at the button's global origin, moved up by the full-detail
            // card height minus 48.
            Vector2 p = button.LocalToGlobal(Vector2.zero) + new Vector2(0.0f, FVisCard.cSizeFullDetails.y) - new Vector2(0.0f, 48.0f);
            if(FApp.PageVisWorld != null)
            {
                FApp.PageVisWorld.ShowVisCardDisplayer(powerButton.PowerProtoCard,p, true, Direction == Directions.Left); 
            }
        }

        FSimPlayer player = SimPlayer;
        if(player == null || player.Piles == null)
        {
            return;
        }
        
        // Require this player to be the turn player
        if(FApp.VisWorld.TurnPlayer != FApp.VisWorld.ControlPlayer)
        {
            return;
        }
        
        FSimCard card = player.Piles.GetCardByID(button.Data);
        if(card == null)
        {
            return;
        }
        
        // Requir an active power
        if(card.IsTag("Passive"))
        {
            return;
        }

        // Cancel now b/c this may open a popup
        button.CancelPressForTooltip();

        // Don't drag power if we cannot use it
        CanPlayCardResults cpcr = CanPlayCardResults.Fail;
        FSimTargetData targetData = null; 
        // Cards with no target requirements are checked with target data naming the player as
        // source and the card's prototype name as the spell key.
        if(card.ProtoCard.GetNumberTargetReqs(true) == 0)
        {
            targetData = new FSimTargetData();
            targetData.SourceID = player.SimID;
            targetData.SpellKey = card.ProtoCardName;
            cpcr = player.CanPlayCard(FRandom.Generic, card, targetData);
        }
        else
        {
            cpcr = player.CanPlayCard(FRandom.Generic, card);
        }

        // Only a passive-power failure blocks the drag and shows an error; other failure results
        // still mark the card as possible.
        if(cpcr == CanPlayCardResults.FailPassivePower)
        {
            mErrorNotifyID = FApp.PageVisWorld.ShowSummonCardError(card, cpcr, targetData);
            return;
        }

        // Mark as possible
        mPossiblePowerCard = card;
    }
    
    //------------------------------------------------------------------------
    protected void HandlePowerButtonMove(FUIButton button, FTouch touch)
    {
        if(mPossiblePowerCard == null)
        {
            return;
        }
        mPressTouch = touch;

        // Check the drag distance
        Vector2 dragDist = touch.RawPosition - mPressStartPosition;
        float distance = dragDist.magnitude;
        // Below the threshold the move is ignored; at or past it, a dragged card is spawned and
        // the button reset.
        if(distance >= cDragPowerActivationDistance)
        {
            // Stop after 3D gets done with its little thing
            if(mPowerCard3D != null && mUse3DCards)
            {
                return;
            }

            // Don't drag the card if it is not player specific
            FSimPlayer localPlayer = SimPlayer;
            // Only the control player's own table spawns a dragged card; other tables just reset
            // the button.
            if(mPossiblePowerCard != null && FApp.VisWorld.ControlPlayer == localPlayer)
            {
                button.CancelPressForTooltip();
                AddPowerCard(mPossiblePowerCard, touch);
            }

            button.ReturnToNormal();
        }
    }
    
    //------------------------------------------------------------------------
    protected void HandlePowerButtonCancel(FUIButton button, FTouch touch)
    {
        button.TooltipEnabled = true;
        mPressButton = null;
        // Clears the press without touching mPossiblePowerCard.
        mPressTouch = default(FTouch);
    }
    
    //------------------------------------------------------------------------
    protected void HandlePowerButtonRelease(FUIButton button, FTouch touch)
    {
        button.TooltipEnabled = true;
        FSimPlayer player = SimPlayer;
        mPressButton = null;
        mPressTouch = default(FTouch);
        
        if(player == null || player.Piles == null)
        {
            return;
        }

        // If the command submit is full, end this so we aren't given another command to
        // spend until a round cycles
        if(FApp.PageVisWorld != null && FApp.PageVisWorld.IsAtCommandQueueLimit())
        {
            return;
        }

        // We don't need to cancel the notify if we actually played the card.
        // This does mean that we need to ensure each path through this update
        // properly touches the PageVisWorld so we do close the notify any time
        // it is left open
        if(mErrorNotifyID >= 0 && FApp.PageVisWorld != null)
        {
            FApp.PageVisWorld.CancelNotifyText(mErrorNotifyID);
            mErrorNotifyID = -1;
        }
    }
    
    //------------------------------------------------------------------------
    public bool AddPowerCard(FSimCard card, FTouch touch)
    {
        if(card == null || FApp.PageVisWorld == null)
        {
            return false;
        }
        
        // The flat-card path replaces any earlier card, docks the new one at the table centre and
        // parents the drag collider so it can receive touches.
        if(mUse3DCards == false)
        {
            if(mPowerCard != null)
            {
                RemovePowerCard();
            }
            
            mPowerCard = new FVisCard("CardNode", null, FVisCard.Modes.Self, FVisCard.DetailModes.Full, true);
            mPowerCard.SetCard(card);
            mPowerCard.Select(true, FVisHand.Modes.Self);
            mPowerCard.ForceCardInPlay(FApp.PageVisWorld.SelfPlayerHand, touch);
            mPowerCard.DockInside(this, InnerDock.Center, FVisCard.cSizeFullDetails);

            MarkDirtyRecursive();

            // Swap to this node to respond to drag events
            if(mPowerCollider != null)
            {
                mPowerCollider.SetParent(this);
                    
                // Clear so that new node gets hit
                Futile.TouchManager.TheSingleTouchable = mPowerCollider;
            }
        }
        else
        {
            // Get rid of the old one if we have it
            if(mPowerCard3D != null)
            {
                RemovePowerCard3D();
            }

            // Add a new power
            mPowerCard3D = FVisCard3D.NewVisCard3D(card.ID, FVisHand.Modes.Self, FApp.PageVisWorld.SelfPlayerHand);
            if(mPowerCard3D != null)
            {
                // Forcefully attach the finger to the card
                mPowerCard3D.ForceCardInPlay(FApp.PageVisWorld.SelfPlayerHand, touch);

                // Route drag events to the power collider
                Futile.TouchManager.TheSingleTouchable = mPowerCollider;

                // Give an error message if we can't play the card
                if(mPowerCard3D.SimCard != null && FApp.VisWorld != null && FApp.VisWorld.TurnPlayerID == PlayerID)
                {
                    // On this player's turn, mana is checked first and pop count second, so at
                    // most one error notice opens; its ID is kept so that release can close it.
                    bool hasMana = SimPlayer.CanPayMana(mPowerCard3D.SimCard.Cost);
                    int popCount = mPowerCard3D.SimCard.PopCount;
                    if(!hasMana)
                    {
                        mErrorNotifyID = FApp.PageVisWorld.ShowSummonCardError(mPowerCard3D.SimCard, CanPlayCardResults.FailCost);
                    }
                    else if(popCount > 0 && !SimPlayer.CanAddPopCount(popCount))
                    {
                        mErrorNotifyID = FApp.PageVisWorld.ShowSummonCardError(mPowerCard3D.SimCard, CanPlayCardResults.FailPop);
                    }
                }
            }
        }

        // Returns true whenever the card and the page exist, even if the 3D card could not be
        // created.
        return true;
    }
    
    //------------------------------------------------------------------------
    public void RemovePowerCard()
    {
        if(mPowerCard == null)
        {
            return;
        }
        
        // Cleans up the flat card and takes the drag collider back out of the tree.
        Cleanup(mPowerCard);

        mPowerCard = null;
        
        if(mPowerCollider != null)
        {
            RemoveChild(mPowerCollider);
        }
    }

    public void RemovePowerCard3D()
    {
        // Touch routing is reset to the collider even when there is no 3D card to destroy.
        Futile.TouchManager.TheSingleTouchable = mPowerCollider;
        
        if(mPowerCard3D == null)
        {
            return;
        }
        
        FVisCard3D.DestroyCard(mPowerCard3D);
        mPowerCard3D = null;
    }

    public FVisCard3D GetPowerCard()
    {
        return mPowerCard3D;
    }

    //------------------------------------------------------------------------
    protected void HandlePowerMove(FUICollider collider, FTouch touch)
    {
        // The flat card follows the finger only while no popup card displayer is open; a 3D card
        // always follows.
        if(mPowerCard != null && FApp.PageVisWorld != null && FApp.PageVisWorld.PopupCardDisplayer == null)
        {
            mPowerCard.HandleMove(collider, touch);
        }

        if (mPowerCard3D != null)
        {
            mPowerCard3D.HandleSingleTouchMoved(touch);
        }
    }
    
    //------------------------------------------------------------------------
    protected void HandlePowerRelease(FUICollider collider, FTouch touch)
    {
        // Every button's tooltip is turned back on, because the drag may have started from any of
        // them.
        if(mPowerButtons != null)
        {
            for(int i = 0; i < mPowerButtons.Count; ++i)
            {
                mPowerButtons[i].TooltipEnabled = true;
            }
        }
        mPressButton = null;
        mPressTouch = touch;

        if(mPowerCard != null)
        {
            mPowerCard.HandleRelease(collider, touch);
            RemovePowerCard();
        }

        if (mPowerCard3D != null)
        {
            // The 3D card's art updates are blocked before release, and the reference is dropped
            // without DestroyCard, so from here the card is handled by its own release logic.
            mPowerCard3D.mBlockArtUpdates = true;
            mPowerCard3D.HandleRelease(collider, touch);
            mPowerCard3D = null;
            if(mErrorNotifyID >= 0 && FApp.PageVisWorld != null)
            {
                FApp.PageVisWorld.CancelNotifyText(mErrorNotifyID);
                mErrorNotifyID = -1;
            }
        }
    }
    

    //------------------------------------------------------------------------
    protected FUITooltipDialog mPopup;
    protected void HandleDeckButton(FUIButton button, FTouch touch)
    {
        // The deck button works only on mobile; on desktop the deck tooltip that Update rebuilds
        // is used instead.
        if(FApp.OnMobile() == false)
        {
            return; // Only allow the mobile deck button
        }

        if(FApp.PageVisWorld == null)
        {
            return; // safety
        }

        // Close the popup if it is already open
        if(mPopup != null)
        {
            // A second press closes the open popup instead of opening another one.
            ClosePopup();
            return;
        }

        List<FUITooltipLine> lines = new List<FUITooltipLine>();
        FApp.PageVisWorld.BuildPlayerPopup(PlayerID, true, lines);
        mPopup = new FUITooltipDialog(Name +".Popup");
        mPopup.AddPressCallback(ClosePopup);
        // The popup is 64 units narrower than the panel (620 − 64 = 556) and is docked below it;
        // pressing the popup closes it.
        mPopup.Show(Size.x - 64, lines);
        mPopup.SetParent(this);
        mPopup.DockOutside(this, OuterDock.Bottom, mPopup.TooltipSize);
    }
    
    //------------------------------------------------------------------------
    protected void ClosePopup()
    {
        if(mPopup == null)
        {
            return;
        }

        // Clears the reference so the next deck press opens a new popup.
        mPopup.Close();
        mPopup = null;
    }

    //------------------------------------------------------------------------
    protected void HandleAvatarPress(FUICollider button, FTouch touch)
    {
        // Open chat
        if(FApp.PageVisWorld != null)
        {
            // A press on the avatar toggles the chat menu.
            FApp.PageVisWorld.ToggleChatMenu();
        }
    }

    public string GetHouseName(FSimProtoCard protoCard)
    {
        // Falls back to the localized neutral house name when the card's faction ID does not match
        // a known faction.
        FSimFaction faction = FSimFactionManager.GetFactionByDBID(protoCard.FactionID);
        if(faction != null)
        {
            return FLocUtil.VisibleName(faction);
        }

        return FLoc.GetString("House.Neutral");
    }
}
