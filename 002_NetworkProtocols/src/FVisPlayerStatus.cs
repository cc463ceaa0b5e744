/*
 * Drives one player's status panel in a match: background and frame, avatar with rank badge, name,
 * mana, up to two power buttons and a deck counter, plus a pregame faction banner and ready text.
 * Layout caches the mode, direction and player ID, then builds the in-game view; the pregame
 * banner is added only while the sim is in pregame and the VS screen is shown. Once on stage, a
 * per-frame HandleUpdate looks the player up again by cached ID to refresh the ready text, mana,
 * desktop tooltip, power buttons and deck count. StartGame runs once, directly or lazily from
 * StartTurn, removing the ready text and sliding the banner away.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using TangoSim;
using TangoMeta;

/// <summary>
/// Every visual child hangs under mIngameNode, so the whole panel can be docked as one unit and
/// slid in by a single tween.
/// </summary>
public class FVisPlayerStatus : FNode
{
	//
	// Fields.
	//

	protected Modes mMode;
	/// <summary>
	/// Left mirrors the panel: the background and frame get ScaleX -1, the avatar docks on the
	/// right, and the name, mana and buttons extend leftwards.
	/// </summary>
	protected Directions mDirection;

	// The actual in-game status node that everything gets parented to.
	protected FNode mIngameNode;
	
	protected FLabel mNameLabel;
	/// <summary>
	/// Makes the 180 degree X rotation of the faction FX apply only once, because LayoutPregame can
	/// run repeatedly and adds to the current angles each time.
	/// </summary>
	protected bool mFlippedVertically = false;
	protected Vector2 mPowerButtonSize = Vector2.zero;
	/// <summary>
	/// Width of two buttons plus one 16 unit gap: 104 * 2 + 16 * 1 = 224, by 104 high.
	/// </summary>
	protected Vector2 mPowerButtonStackSize = Vector2.zero;
	
	/// <summary>
	/// Stays -1 until Layout copies the player's ID; every later lookup through GetVisPlayer uses
	/// this value.
	/// </summary>
	protected int mPlayerID = -1;
	
	protected FNode mAvatarNode;
	protected FNode mAvatarClipper;
	protected FSprite mAvatar;
	protected FUICollider mAvatarCollider;
	protected FSlicedSprite mAvatarRankBackground;
	protected FLabel mAvatarRank;
	
	protected FSprite mBackground;
	protected FSlicedSprite mBackgroundBorder;

	protected List<FHousePowerButton> mPowerButtons;
	protected FNodeStack mPowerButtonStack;

	/// <summary>
	/// Makes LayoutPowerButtons fill the buttons only once. LayoutIngame clears it to force a
	/// refill, and HandleUpdate keeps retrying while it is false.
	/// </summary>
	protected bool mPowerButtonsInited = false;

	// State tracking.
	protected int mLastTurnPlayerID = -1;
	/// <summary>
	/// Starting at -1 means the first comparison always counts as a change. mLastNumCards drives
	/// the deck label punch; the other three decide when the desktop tooltip is rebuilt.
	/// </summary>
	protected int mLastNumCards = -1;
	protected int mLastCardsInDrawPile = -1;
	protected int mLastCardsPlayed = -1;

	protected bool mPlayerReady = false;
	/// <summary>
	/// Set by StartGame and cleared by Init; it gates the deck count updates and keeps ready text
	/// syncing until the game starts.
	/// </summary>
	protected bool mStartedGame = false;
	
	protected FVisPlayerMana mPlayerMana;

	protected FNode mNodeFactionName;
	protected FSprite mFactionNameBackground;	
	protected FSlicedSprite mFactionNameBorder;

	protected FLabel mFactionNameLabel;
	protected FSprite mFactionTeam;

	/// <summary>
	/// Created lazily by LayoutPregame the first time it runs, so the prefab matches the faction at
	/// that moment.
	/// </summary>
	protected FGameObjectNode mFXFactionTeam;

	protected FLabel mReadyText;

	// Avatar of the player.
	protected string mAvatarSpriteName = "BlackSquare.png";

	// Deck icon button
	protected FUIButton mDeckButton;
	protected FLabel mDeckLabel;

	// Stuff for power tooltips.
	public const float cPopupFontSize = 36f;
	public const float cPopupTextWidth = 380f;
	/// <summary>
	/// Non-null only while the mobile popup is open; TogglePlayerPopup treats it as the open or
	/// closed state.
	/// </summary>
	protected FUITooltipDialog mPopup;
	protected static readonly Fix64 cThrobThreshold = (Fix64)10L;
	/// <summary>
	/// Sets how many power buttons the constructor creates, which also caps how many power cards
	/// can be shown.
	/// </summary>
	public const int cMaximumPowerButtons = 2;
	
	
	
	//
	// Methods.
	//

	public FVisPlayerStatus(string name) : base(name) {

		// The constructor builds the whole node tree once. Layout methods only dock, resize and
		// re-sprite these nodes, apart from the banner nodes, which LayoutPregame attaches.
		mIngameNode = new FNode(Name + ".IngameNode");
		mIngameNode.SetParent(this);

		mBackground = new FSprite("BlackSquare.png");
		mBackground.SetParent(mIngameNode);
		
		mAvatarNode = new FNode(Name + ".AvatarNode");
		mAvatarNode.SetParent(mIngameNode);
		
		mAvatarClipper = new FNode(Name + ".AvatarClipper");
		mAvatarClipper.SetParent(mAvatarNode);
		// The avatar sprite is docked at 168x144 inside this 144x144 clipper, so its sides are cut
		// off.
		mAvatarClipper.ClipToExtents = true;
		
		mAvatar = new FSprite(this.Name + ".Avatar", mAvatarSpriteName);
		mAvatar.SetParent(mAvatarClipper);
		
		mAvatarRankBackground = new FSlicedSprite(Name + ".AvatarButtonFrame", "BlackSquare.png");
		mAvatarRankBackground.Alpha = 0.75f;
		mAvatarRankBackground.SetParent(mAvatarNode);
		
		mAvatarRank = new FLabel(Name + ".AvatarRank", "DefaultStyle", string.Empty, cPopupFontSize, false);
		mAvatarRank.SetParent(mAvatarNode);   
		
		mAvatarCollider = new FUICollider(Name + ".AvatarCollider", false);
		mAvatarCollider.SetParent(mAvatarNode);
		mAvatarCollider.AddSignalPress(HandleAvatarPress);
		// The collider fills the avatar node, so a press anywhere on the avatar reaches
		// HandleAvatarPress.
		mAvatarCollider.ExpandToFill(mAvatarNode);
		
		mBackgroundBorder = new FSlicedSprite("BlackSquare.png");
		mBackgroundBorder.SetParent(mIngameNode);
		

		mNameLabel = new FLabel(Name + ".Name", "DefaultStyleStroke", "[player name]", cPopupFontSize, true, true, false);
		mNameLabel.ShrinkToFitContainer(false);
		mNameLabel.ConvertToEllipses(true);

		mNameLabel.SetParent(mIngameNode);
		
		mPlayerMana = new FVisPlayerMana(FApp.VisWorld,106.0f, 106.0f);
		mPlayerMana.SetParent(mIngameNode);
		
		mDeckButton = new FUIButton(Name + ".DeckButton");
		mDeckButton.SetBackground("DeckEnemy.Faction000.png");
		mDeckButton.AddHandleRelease(HandleDeckButton);
		mDeckButton.SetParent(mIngameNode);
		
		mDeckLabel = new FLabel(Name + ".DeckLabel", "DefaultStyleStroke", string.Empty, 48.0f, false, true, false);
		mDeckLabel.Color = FColorNames.Get("UIBody");
		mDeckLabel.SetParent(mDeckButton);
		
		mPowerButtonSize = new Vector2(104, 104);
		mPowerButtonStackSize = new Vector2(mPowerButtonSize.x * cMaximumPowerButtons + (16 * (cMaximumPowerButtons - 1)), mPowerButtonSize.y);
		
		mPowerButtonStack = new FNodeStack(Name + ".PowerButtonStack", FNodeStack.Modes.Right, 10.0f);		
		mPowerButtons = new List<FHousePowerButton>();
		for (int i = 0; i < cMaximumPowerButtons; i++)
		{
			FHousePowerButton pbe = new FHousePowerButton("PowerButton" + i, true);			
			mPowerButtons.Add(pbe);
			
			pbe.Layout(mPowerButtonSize);
			// Buttons sit in the stack empty here; LayoutPowerButtons gives them icons, costs and
			// tooltips later.
			pbe.DockInside(mPowerButtonStack, InnerDock.Center, mPowerButtonSize);	
		}
		
		mPowerButtonStack.SetParent(mIngameNode);
		mPowerButtonsInited = false;

		// The faction banner, its name node and the FX stay unparented until LayoutPregame
		// attaches them.
		mFactionTeam = new FSprite(Name + ".FactionTeam", "BlackSquare.png");

		mNodeFactionName = new FNode(Name + ".FactionNameNode");
		mFactionNameBackground = new FSprite(Name + ".FactionNameBackground", "BlackSquare.png");
		mFactionNameBackground.SetParent(mNodeFactionName);
		mFactionNameBackground.Alpha = 0.6f;

		mFactionNameBorder = new FSlicedSprite(Name + ".FactionNameBorder", "WhiteSquare.png");

		mFactionNameBorder.SetParent(mNodeFactionName);
		mFactionNameBorder.ExpandToFill(mNodeFactionName);
		
		mFactionNameLabel = new FLabel("DefaultStyleStroke", string.Empty, 48.0f, true, true, false);
		mFactionNameLabel.Color = FUI.Colors.UITitle;

		mFactionNameLabel.SetParent(mNodeFactionName);
		mFactionNameLabel.ExpandToFill(mNodeFactionName);
		
		mReadyText = new FLabel(Name + ".PlayerReadyText", "DefaultStyleStroke", "Default Ready State", 48.0f, true);
		mReadyText.Color = Color.white;
		// StartGame unparents this label; LayoutPregame parents it again if it is missing.
		mReadyText.SetParent(mIngameNode);
	}
	
	public Directions Direction
	{
		get { return mDirection; }
	}
	
	public Modes Mode
	{
		get { return mMode; }
	}
	
	public Vector2 Size
	{ 
		get; 
		protected set;
	}
	
	public int PlayerID
	{
		get { return mPlayerID; }
	}
	
	public Vector3 ManaIconWorldPos
	{
		get
		{
			Vector3 pos = Vector3.zero;
			// Returns Vector3.zero when the mana widget is not on stage, so callers get the origin
			// in that case.
			if (mPlayerMana != null && mPlayerMana.OnStage)
			{
				pos = Futile.FNodePositionToWorldPosition(FApp.VisWorld.Camera, mPlayerMana, Vector3.zero);
			}

			return pos;
		}
	}

	/// <summary>
	/// False whenever the vis world or its sim world is missing, not only after pregame ends.
	/// </summary>
	public bool InPregame
	{
		get
		{
			if (FApp.VisWorld != null && 
				FApp.VisWorld.SimWorld != null && 
				FApp.VisWorld.SimWorld.IsPregame)
			{
				return true;
			}

			return false;
		}
	}
	
	public bool PlayerReady
	{
		get { return mPlayerReady; }
		set 
		{ 
			mPlayerReady = value;
			// SyncReadyText returns early while the label is off stage, so the stored flag may be
			// shown only later.
			SyncReadyText();
		}
	}

	public string AvatarName
	{
		get { return mAvatarSpriteName; }
	}

	// 
	// Layout methods.
	//

	public void Layout(FVisPlayer visPlayer) {
		// Reuses the cached mode and direction, so it only makes sense after the three-argument
		// Layout has run once.
		Layout(mMode, mDirection, visPlayer);

		if (mPlayerMana != null)
		{
			mPlayerMana.UpdateMana(true, mDirection == FVisPlayerStatus.Directions.Right);
		}
	}

	public void Layout(Modes mode, Directions direction, FVisPlayer visPlayer) {
		// When the VS screen is hidden, the pregame banner is skipped even during pregame.
		bool fullLayout = true;

		if (FApp.PageVisWorld != null && !FApp.PageVisWorld.GetShowVSScreen())
		{
			fullLayout = false;
		}
		
		// Cache stuff.
		mMode = mode;
		mDirection = direction;
		mPlayerID = visPlayer.ID;
		

		// Panel size is fixed at 620x168, the same as the frame docked in LayoutIngame.
		Size = new Vector2(620f, 168f);
		int uiFactionID = visPlayer.UIFactionID;

		if (mBackground != null)
		{
			// "D3" pads the faction ID to three digits, so faction 7 gives
			// "TableBackground.Faction007.png".
			mBackground.SetSprite("TableBackground.Faction" + uiFactionID.ToString("D3") + ".png");
		}

		if (mBackgroundBorder != null)
		{
			if (mMode == Modes.Self)
			{
				mBackgroundBorder.SetSprite("TableFrameBlue.png");
			}
			else
			{
				mBackgroundBorder.SetSprite("TableFrameRed.png");
			}
		}
		
		mPlayerMana.SetPlayer(visPlayer, mDirection == Directions.Right);
		if(InPregame && fullLayout)
		{
			LayoutPregame();
		}

		// Reattaches the in-game node before LayoutIngame docks it inside this node.
		mIngameNode.SetParent(this);
		LayoutIngame();
	}
	
	// Lays out the in-game view of the status.
	protected void LayoutIngame() {
		// Relies on Layout having cached mPlayerID; if no player has that ID, no layout happens at
		// all.
		FVisPlayer visPlayer = FApp.VisWorld.GetVisPlayer(PlayerID);
		if (visPlayer == null)
		{
			return;
		}
		
		// The local player's panel is shown only during pregame. The early return leaves every
		// child undocked while hidden.
		if (Mode == Modes.Self && !InPregame)
		{
			Visible = false;
			return;
		}
		else
		{
			Visible = true;
		}
		
		mIngameNode.DockInside(this, InnerDock.Center, Size);
		Vector2 bgSize = new Vector2(482, 168);
		Vector2 borderSize = new Vector2(620, 168);
		
		if (mDirection == Directions.Left)
		{
			mBackground.DockInside(mIngameNode, InnerDock.Left, bgSize);
			mBackground.ScaleX = -1;
			mBackgroundBorder.DockInside(mIngameNode, InnerDock.Left, borderSize);
			mBackgroundBorder.ScaleX = -1;
		}
		else
		{
			mBackground.DockInside(mIngameNode, InnerDock.Right, bgSize);
			mBackground.ScaleX = 1;
			mBackgroundBorder.DockInside(mIngameNode, InnerDock.Right, borderSize);
			mBackgroundBorder.ScaleX = 1;
		}
		
		// * Avatar Layout *
		Vector2 avatarNodeSize = new Vector2(168, 168);
		if (mDirection == Directions.Left)
		{
			mAvatarNode.DockInside(mIngameNode, InnerDock.Right, avatarNodeSize);
		}
		else
		{
			mAvatarNode.DockInside(mIngameNode, InnerDock.Left, avatarNodeSize);
		}
		// Clipper used to clip the avatar sprite.
		Vector2 clipperSize = new Vector2(144, 144);
		mAvatarClipper.DockInside(mAvatarNode, InnerDock.Center, clipperSize);

		Vector2 avatarSize = new Vector2(168, 144);
		// An empty avatar name keeps the previous sprite, which starts as "BlackSquare.png".
		if (!string.IsNullOrEmpty(visPlayer.Avatar))
		{
			mAvatarSpriteName = visPlayer.Avatar;
		}
		mAvatar.SetSprite(mAvatarSpriteName);	
		mAvatar.DockInside(mAvatarClipper, InnerDock.Center, avatarSize);
		
		int rank = -1;
		int rankIndex = 0;
		bool isChampionRank = false;

		FMeta.GetRank(visPlayer.RankedScore, out rank, out rankIndex, out isChampionRank);

		if (isChampionRank)
		{
			mAvatarRank.Color = FColorNames.Get("ChampionRank");
		}
		else
		{
			mAvatarRank.Color = FColorNames.Get("SeasonRank");
		}

		// The rank badge shows only when GetRank gives a rank of 0 or more and the sim has the
		// turn timer enabled; otherwise the badge background is hidden and the text is cleared.
		if (rank >= 0 && visPlayer.VisWorld != null && visPlayer.VisWorld.SimWorld != null && visPlayer.VisWorld.SimWorld.TurnTimerEnabled)
		{
			mAvatarRank.Text = rank.ToString();
			mAvatarRankBackground.Visible = true;
		}
		else
		{
			mAvatarRank.Text = string.Empty;
			mAvatarRankBackground.Visible = false;
		}
		
		// The badge is the rank text width plus 8 units of padding on each side, and the label
		// gets the text width plus 8.
		mAvatarRankBackground.DockInside(mAvatarNode, InnerDock.Top, mAvatarRank.TextWidth + 2 * 8, cPopupFontSize, -12, 14);
		mAvatarRank.DockInside(mAvatarRankBackground, InnerDock.Center, mAvatarRank.TextWidth + 8, 44, 0, -1);

		// * Name Label *
		Vector2 nameLabelSize = new Vector2(390, 64);
		if (mDirection == Directions.Left)
		{
			mNameLabel.Justify(FNode.Sides.Left, FNode.Sides.CenterY);
			mNameLabel.DockOutside(mAvatarNode, OuterDock.Left, nameLabelSize, 0, -2);   
		}
		else
		{
			mNameLabel.Justify(FNode.Sides.Right, FNode.Sides.CenterY);
			mNameLabel.DockOutside(mAvatarNode, OuterDock.Right, nameLabelSize, 0, -2);
		}
		mNameLabel.Text = visPlayer.FriendlyNameWithGuildTag;
		if (string.IsNullOrEmpty(mNameLabel.Text))
			mNameLabel.Text = FLoc.GetString("PlayerName.Default");
		if (mMode == Modes.Enemy)
			mNameLabel.Color = FColorNames.Get("UIEnemy");
		else
			mNameLabel.Color = FColorNames.Get("UISelf");
		
		// * Mana *
		mPlayerMana.SetParent(mIngameNode);
		if (mDirection == Directions.Left)
		{
			mPlayerMana.DockOutside(mAvatarNode, OuterDock.BottomLeft, mPlayerMana.Size, 2, 14);
		}
		else
		{
			mPlayerMana.DockOutside(mAvatarNode, OuterDock.BottomRight, mPlayerMana.Size, -2, 14);
		}

		// Brings the mana widget to the front of its siblings so nothing in the panel covers it.
		mPlayerMana.MoveToTop();
		
		// * Power Buttons *
		mPowerButtonStack.SetParent(mIngameNode);
		
		if (mDirection == Directions.Left)
		{
			mPowerButtonStack.SetMode(FNodeStack.Modes.Left);
			mPowerButtonStack.DockOutside(mPlayerMana, OuterDock.BottomLeft, mPowerButtonStackSize, -6, 2);
		}
		else
		{
			mPowerButtonStack.SetMode(FNodeStack.Modes.Right);
			mPowerButtonStack.DockOutside(mPlayerMana, OuterDock.BottomRight, mPowerButtonStackSize, 6, 2);
		}
		
		// Clearing the flag makes LayoutPowerButtons refill the buttons on every relayout instead
		// of returning at once.
		mPowerButtonsInited = false;
		LayoutPowerButtons(visPlayer.SimPlayer);
		
		// * Deck Button * 
		Vector2 deckButtonSize = new Vector2(88, 88);
		
		if (Direction == Directions.Left)
		{
			mDeckButton.DockOutside(mPowerButtonStack, OuterDock.BottomLeft, deckButtonSize, -1, 12);	
			// The deck tooltip opens on the side opposite the one the deck button docks toward.
			mDeckButton.Collider.TooltipDock = OuterDock.BottomRight;
		}
		else
		{
			mDeckButton.DockOutside(mPowerButtonStack, OuterDock.BottomRight, deckButtonSize, 1, 12);
			mDeckButton.Collider.TooltipDock = OuterDock.BottomLeft;
		}
		
		if (mMode == Modes.Enemy)
		{
			mDeckButton.SetBackground("DeckEnemy.Faction" + visPlayer.UIFactionID.ToString("D3") + ".png");	
		}
		else
		{
			mDeckButton.SetBackground("DeckSelf.Faction" + visPlayer.UIFactionID.ToString("D3") + ".png");	
		}
		mDeckLabel.DockInside(mDeckButton, InnerDock.Center, new Vector2(72, 72), -12, 0);
		
		MarkDirtyRecursive();
	}

	/// <summary>
	/// Returns an empty string when either the player or its faction cannot be found.
	/// </summary>
	private string GetFactionName()
	{
		string name = System.String.Empty;
		FVisPlayer visPlayer = FApp.VisWorld.GetVisPlayer(PlayerID);
		
		if (visPlayer == null)
		{
			return name;
		}

		TangoSim.FSimFaction faction = TangoSim.FSimFactionManager.GetFactionByDBID(visPlayer.FactionID);

		if (faction == null)
		{
			return name;
		}

		name = FLocUtil.VisibleName(faction);
		
		return name;
	}
	
	/// <summary>
	/// The HasParent checks attach the banner nodes only on the first call, so later calls just
	/// re-sprite and re-dock them.
	/// </summary>
	protected void LayoutPregame()
	{
		FVisPlayer visPlayer = FApp.VisWorld.GetVisPlayer(PlayerID);
		
		if(visPlayer == null)
		{
			return;
		}


		if (mFactionTeam.HasParent == false)
		{
			mFactionTeam.SetParent(mIngameNode);
		}
		
		if (mNodeFactionName.HasParent == false)
		{
			mNodeFactionName.SetParent(mFactionTeam);
		}
		
		int factionID = visPlayer.UIFactionID;

		string factionIDString = factionID.ToString("D3");
		
		mFactionTeam.SetSprite("PregameTeamFaction" + factionIDString + ".png");
		
		mFactionNameLabel.Text = GetFactionName();

		mFactionNameBackground.SetSprite("MenuNodeBackground.Faction" + factionIDString + ".png");
		mFactionNameBorder.SetSprite("MenuNodeFrame.Faction" + factionIDString + ".png");

		if(mFXFactionTeam == null)
		{
			// Built once, so the prefab keeps the faction ID from the first call even if the
			// faction later changes.
			mFXFactionTeam = new FGameObjectNode("Prefabs/UI/FXPregameTeamFaction" + factionIDString);
			mFXFactionTeam.SetParent(mIngameNode);
			mFXFactionTeam.MoveToBottom();
		}
		
		Vector2 factionTeamSize = new Vector2(370, 512);
		if (mDirection == Directions.Left)
		{
			// The corner offset is added on the left and subtracted on the right, so the two sides
			// mirror each other.
			mFactionTeam.DockOutside(mIngameNode, OuterDock.BottomLeft, factionTeamSize, FApp.GetIPhoneXCornerOffset(), 0);
			mFactionTeam.ScaleX = -1;
			// The name label sits inside the mirrored banner, and its own -1 scale cancels that
			// mirroring so the text reads normally.
			mFactionNameLabel.ScaleX = -1;
		}
		else
		{
			mFactionTeam.DockOutside(mIngameNode, OuterDock.BottomRight, factionTeamSize, -FApp.GetIPhoneXCornerOffset(), 0);
			mFactionTeam.ScaleX = 1;
		}
		
		// The FX is docked at 1x1 in the banner centre, so the position comes from docking and the
		// size from the prefab.
		mFXFactionTeam.DockInside(mFactionTeam, InnerDock.Center, 1, 1);
				
		mNodeFactionName.DockInside(mFactionTeam, InnerDock.Bottom, 256, 128);
		mFactionNameBackground.DockInside(mNodeFactionName, InnerDock.Center, 232, 104);


		// Reads the current angles, changes them, then writes them back; this is why
		// mFlippedVertically must stop the X flip from adding up.
		Vector3 eulerAngles = mFXFactionTeam.GameObj.transform.localEulerAngles;

		if (!mFlippedVertically)
		{
			eulerAngles.x += 180.0f;

			mFlippedVertically = true;
		}

		if (mDirection == Directions.Left)
		{
			eulerAngles.y = 180.0f;
		}	

		mFXFactionTeam.GameObj.transform.localEulerAngles = eulerAngles;

		if(mReadyText.HasParent == false)
		{
			mReadyText.SetParent(mIngameNode);
		}

		if(mDirection == Directions.Left)
		{
			// The ready text sits just above the background's outer top corner, on the same side
			// as the panel.
			mReadyText.DockOutside(mBackground, OuterDock.TopLeft, new Vector2(256.0f, 48.0f), 0.0f, 0.0f);
			mReadyText.Justify(FNode.Sides.Left, FNode.Sides.CenterY);
		}
		else
		{
			mReadyText.DockOutside(mBackground, OuterDock.TopRight, new Vector2(256.0f, 48.0f), 0.0f, 0.0f);
			mReadyText.Justify(FNode.Sides.Right, FNode.Sides.CenterY);
		}
	}
	//
	// Futile methods.
	//
	
	public override void HandleAddedToStage() {
		base.HandleAddedToStage();

		// Removing before adding means that adding the node to the stage again registers
		// HandleUpdate only once.
		Futile.Instance.RemoveSignalUpdate(HandleUpdate);
		Futile.Instance.AddSignalUpdate(HandleUpdate);
		
		// Saves the docked x, moves the node a full screen width off to its own side, then tweens
		// it back over 0.8 seconds with an elastic ease.
		float x = mIngameNode.x;
		if (mDirection == Directions.Left)
			mIngameNode.x = -Screen.width;
		else
			mIngameNode.x = Screen.width;

		mIngameNode.AddAction(new FEntityActionTweenPropertyToFloat(0.8f, "x", x, GoEaseType.ElasticOut));
	}
	
	public override void HandleRemovedFromStage() {
		base.HandleRemovedFromStage();

		// Stops the per-frame polling while the node is off stage.
		Futile.Instance.RemoveSignalUpdate(HandleUpdate);
	}
	
	protected override void HandleUpdate() {
		base.HandleUpdate();

		if(FApp.VisWorld == null)
		{
			return;
		}

		FVisPlayer visPlayer = FApp.VisWorld.GetVisPlayer(mPlayerID);
		if (visPlayer == null)
		{
			return;
		}

		// Runs every frame after game over, so the card displayer stays hidden.
		if (FApp.VisWorld.GameOver && FApp.PageVisWorld != null)
		{
			FApp.PageVisWorld.HideVisCardDisplayer();
		}

		// Ready text keeps syncing until StartGame runs, even if pregame has already ended.
		if(InPregame || !mStartedGame)
		{
			SyncReadyText();
		}

		if (mPlayerMana != null)
		{
			mPlayerMana.UpdateMana(false, mDirection == Directions.Right);
		}
		
		// Build the tooltips for the player.
		UpdatePlayerStatusTooltip();
		
		// LayoutPowerButtons returns without setting the flag when the sim player or its piles are
		// missing, so this retries each frame until the data exists. It only does so for enemies
		// or during pregame.
		if (!mPowerButtonsInited)
		{
			if(mMode == Modes.Enemy || InPregame)
			{
				LayoutPowerButtons(visPlayer.SimPlayer);
			}
		}

		// On FTUE maps the deck counter is never updated.
		if(FApp.IsFTUELevel(FApp.VisWorld.SimWorld.MapName))
		{
			return;
		}

		if (mStartedGame)
		{
			if (mLastNumCards != visPlayer.NumberCardsInDrawPile)
			{
				mDeckLabel.Text = visPlayer.NumberCardsInDrawPile.ToString();
				mLastNumCards = visPlayer.NumberCardsInDrawPile;

				// Removing old actions and resetting the scale to 1 first stops repeated punches
				// from compounding the scale.
				mDeckLabel.RemoveAllActions();
				mDeckLabel.Scale = 1;

				FApp.HUD.CreateAndAddPunchScaleAction(mDeckLabel, 0.3f, 0.5f, 1);
			}
		}
	}
	
	//
	// Animation interface methods.
	//
	
	public void Init() {
		// Clears the started flag so StartGame can run its transition again.
		mStartedGame = false;
	}
	
	public void StartGame() {
		// Guard that makes StartGame run only once until Init is called.
		if (mStartedGame)
		{
			return;
		}
		
		mStartedGame = true;
		mReadyText.Unparent();

		mIngameNode.SetParent(this);
		LayoutIngame();
		
		mFactionTeam.RemoveAllActions();

		// The same sequence is added to the banner, its name node and the FX. It moves them 370
		// units, the banner's width, toward the panel's own side over 0.2 seconds, then unparents
		// all three.
		FEntityActionSequence fEntityActionSequence = new FEntityActionSequence();

		if (mDirection == Directions.Left)
		{
			fEntityActionSequence.AddAction(new FEntityActionTweenPropertyToFloat(0.2f, "x", mFactionTeam.Position.x, mFactionTeam.Position.x + 370, GoEaseType.Linear));
		}
		else
		{
			fEntityActionSequence.AddAction(new FEntityActionTweenPropertyToFloat(0.2f, "x", mFactionTeam.Position.x, mFactionTeam.Position.x - 370, GoEaseType.Linear));
		}

		fEntityActionSequence.AddAction(new FEntityActionCallMethod(delegate()
		{
			mFactionTeam.Unparent();
			
			mNodeFactionName.Unparent();

			if (mFXFactionTeam != null)
			{
				mFXFactionTeam.Unparent();
			}
		}));

		mFactionTeam.AddAction(fEntityActionSequence);
		mNodeFactionName.AddAction(fEntityActionSequence);

		if (mFXFactionTeam != null)
		{
			mFXFactionTeam.AddAction(fEntityActionSequence);
		}

		if(mPlayerMana != null)
		{
			mPlayerMana.StartGame();
		}
	}

	/// <summary>
	/// The first turn starts the game if StartGame was not called yet; only the panel whose ID
	/// matches the turn player starts its mana turn.
	/// </summary>
	public void StartTurn(int playerID) {
		if (FApp.VisWorld == null)
		{
			return;
		}
		
		if (!mStartedGame)
		{
			StartGame();
		}
		
		if (mPlayerID == playerID)
		{
			if (mPlayerMana.OnStage && mPlayerMana != null)
			{
    			mPlayerMana.StartTurn();
			}
		}
	}

	public void EndTurn() {

		if (mPlayerMana != null)
		{
			mPlayerMana.EndTurn();
		}
	}

	/// <summary>
	/// Hides or shows the panel and enables or disables each power button to match.
	/// </summary>
	public void Show(bool show) {
		Visible = show;
		
		if (mPowerButtons != null)
		{
			// Enable/disable the power buttons.
			for (int i = 0; i < mPowerButtons.Count; i++)
				if (mPowerButtons[i] != null)
					mPowerButtons[i].Enable(show);
		}
	}
	
	// 
	// Update methods.
	// 

	// Builds the player popup.
	protected void UpdatePlayerStatusTooltip()
	{
		// No tooltips on non-desktop platforms.
		if (FApp.OnMobile()) {
			// On mobile the popup is opened by a tap through TogglePlayerPopup instead.
			return;
		}

		if (FApp.VisWorld == null)
		{
			return;
		}

		FVisPlayer visPlayer = FApp.VisWorld.GetVisPlayer(mPlayerID);
		if (visPlayer == null)
		{
			return;
		}
		
		bool playerChanged = (mLastTurnPlayerID != FApp.VisWorld.TurnPlayerID);
		bool numCardsInDrawPileChanged = (mLastCardsInDrawPile != visPlayer.NumberCardsInDrawPile);
		bool numCardsPlayedChanged = (mLastCardsPlayed != visPlayer.NumberCardsPlayed);
		
		// Rebuilds the hover popup only when the turn player, the draw pile count or the played
		// count changes, then stores the new values so the next frames skip it.
		if (playerChanged || numCardsInDrawPileChanged || numCardsPlayedChanged) {
			FApp.PageVisWorld.BuildPlayerPopup(visPlayer.ID, mAvatarCollider, mMode == Modes.Self);
			if (mDirection == Directions.Left)
				mAvatarCollider.TooltipDock = OuterDock.TopLeft;
			else
				mAvatarCollider.TooltipDock = OuterDock.TopRight;
			
			mLastTurnPlayerID = FApp.VisWorld.TurnPlayerID;
			mLastCardsInDrawPile = visPlayer.NumberCardsInDrawPile;
			mLastCardsPlayed = visPlayer.NumberCardsPlayed;
		}
	}

	/// <summary>
	/// Returns the neutral house name when the card is null or its faction is not found.
	/// </summary>
	public string GetHouseName(FSimProtoCard protoCard)
	{
		if (protoCard != null)
		{
			FSimFaction house = FSimFactionManager.GetFactionByDBID(protoCard.FactionID);
			
			if (house != null)
			{
				return FLocUtil.VisibleName(house);
			}
		}

		return FLoc.GetString("House.Neutral");
	}
	
	public string GetPowerVisibleName(FSimProtoCard protoCard)
	{
		if (protoCard == null)
		{
			return string.Empty;
		}
		
		return FLocUtil.VisibleName(protoCard);		
	}
	
	public string GetPowerDetails(FSimProtoCard protoCard) 
	{
		if (protoCard == null)
		{
			return string.Empty;
		}
		
		return FLocUtil.Details(protoCard);		
	}
	
	protected void SyncReadyText()
	{
		// If the button isn't visible don't waste the tokenizer time.
		if (!mReadyText.OnStage) {
			return;
		}

		if (FApp.VisWorld == null)
		{
			return;
		}

		FVisPlayer visPlayer = FApp.VisWorld.GetVisPlayer(mPlayerID);
		if (visPlayer == null)
		{
			return;
		}

		if(mPlayerReady == true)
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
	
	protected void LayoutPowerButtons(FSimPlayer simPlayer)
	{
		// Returns without setting mPowerButtonsInited, so HandleUpdate can retry once the data
		// exists.
		if (simPlayer == null || simPlayer.Piles == null)
		{
			return;
		}

		if (mPowerButtonsInited)
		{
			return;
		}
				
		// The flag is set before filling, so even a partial fill is not repeated until
		// LayoutIngame clears it.
		mPowerButtonsInited = true;
		List<FSimProtoCard> powerProtoCards = simPlayer.Piles.Deck.GetPowerProtoCards();
		
		bool enabled = true;
		// Enemy power buttons are filled but disabled.
		if (mMode == Modes.Enemy)
		{
			enabled = false;
		}
		
		// Capped by both counts: with three power cards only the first two show, and with one card
		// the second button keeps whatever it had before.
		for (int i = 0; i < powerProtoCards.Count && i < mPowerButtons.Count; i++)
		{
			FUIButton powerButton = mPowerButtons[i];
			
			// Cards with no icon use the default icon and show the power name as text; cards with
			// an icon show no text.
			if (string.IsNullOrEmpty(powerProtoCards[i].PowerIcon))
			{
				mPowerButtons[i].SetData(-1, enabled, 
					"PowerIconDefault.png", 
					GetPowerVisibleName(powerProtoCards[i]),
					powerProtoCards[i].IsTag("Passive"),
					powerProtoCards[i].Cost, true);
			}
			else
			{
				mPowerButtons[i].SetData(-1, enabled, 
					powerProtoCards[i].PowerIcon, 
					string.Empty,
					powerProtoCards[i].IsTag("Passive"),
					powerProtoCards[i].Cost, true);
			}

			 mPowerButtons[i].Layout(mPowerButtonSize);
			mPowerButtons[i].SetProtoCard(powerProtoCards[i]);
			
            // Clears old lines first so a refill does not stack duplicate tooltip text.
            powerButton.ClearTooltip();
			
			// The card is fetched again from the manager by ID. The tooltip, its dock and the tap
			// handler are set only if that lookup succeeds.
			FSimProtoCard protoCard = FSimProtoCardManager.GetProtoCard(powerProtoCards[i].ID);
			if (protoCard != null)
			{
				// Power button.
				powerButton.AddCustomTooltipTextLine(
					new FUITooltipLine(
						FLoc.Format("PageGame.PlayerStatus.PowerName", GetHouseName(protoCard), GetPowerVisibleName(protoCard)),
						true, false, "DefaultStyleLight", cPopupFontSize, FColorNames.Get("UITitle"), HorizSide.CenterX));
				
				powerButton.AddCustomTooltipTextLine(
					new FUITooltipLine(
						FCardTokenParser.ProcessDetailTextMarkup(protoCard, 
							FLoc.Format("PageGame.PlayerStatus.PowerDetails", GetPowerDetails(protoCard))),
						true, true, "DefaultStyleLight", cPopupFontSize, Color.white, HorizSide.CenterX));
				
				powerButton.TooltipDock = OuterDock.Top;
				powerButton.AddHandleTap(HandlePowerButtonPress);
			}

			mPowerButtonStack.StackChild(powerButton, mPowerButtonSize);
		}
		
		mPowerButtonStack.MarkDirtyRecursive();
	}
	
	/// <summary>
	/// Returns zero when the world is missing, and negative remaining time also shows as zero.
	/// </summary>
	public static Fix64 GetTurnTimeRemaining()
	{
		if (FApp.VisWorld == null || FApp.VisWorld.SimWorld == null)
		{
			return Fix64.Zero;
		}
		
		// Clamp at zero so that we don't show weird negative time.
		return Fix64.Max(FApp.VisWorld.SimWorld.TurnTimeRemaining, Fix64.Zero);
	}
	
	protected void HandleDeckButton(FUIButton button, FTouch touch)
	{
		TogglePlayerPopup();
	}

	protected void HandleAvatarPress(FUICollider button, FTouch touch)
	{
		TogglePlayerPopup();
	}
	
	/// <summary>
	/// Mobile only. A second tap closes the open popup instead of building another.
	/// </summary>
	protected void TogglePlayerPopup()
	{
		if (!FApp.OnMobile()) {
			return;
		}

		if (FApp.PageVisWorld == null)
		{
			return;
		}
		
		if (mPopup != null)
		{
			ClosePopup();
			return;
		}
		
		List<FUITooltipLine> tooltipLines = new List<FUITooltipLine>();
		FApp.PageVisWorld.BuildPlayerPopup(mPlayerID, mMode == Modes.Self, tooltipLines);
		
		mPopup = new FUITooltipDialog(Name + ".Popup", false);
		mPopup.AddPressCallback(ClosePopup);
		// The popup is 64 units narrower than the panel, so 620 - 64 = 556 wide, and it docks
		// above the panel.
		mPopup.Show(this.Size.x - 64, tooltipLines);
		mPopup.SetParent(this);
		mPopup.DockOutside(this, OuterDock.Top, mPopup.TooltipSize, 0, 0);
	}
	
	/// <summary>
	/// Closing when no popup is open does nothing; clearing the field lets the next toggle open a
	/// fresh one.
	/// </summary>
	protected void ClosePopup()
	{
		if (mPopup == null)
		{
			return;
		}
		
		mPopup.Close();
		mPopup = null;
	}
	
	protected void HandlePowerButtonPress(FUIButton button, FTouch touch)
	{
        FHousePowerButton powerButton = (FHousePowerButton)button;
        if (powerButton != null && FApp.PageVisWorld != null)
        {
            // Places the card displayer at the button's global origin, moved down by the card's
            // full height and back up by 64. The last argument mirrors it for left-facing panels.
            Vector2 visCardDisplayerPos = button.LocalToGlobal(Vector2.zero) -
                new Vector2(0, FVisCard.cSizeWithState.y) +
                new Vector2(0, 64);
			FApp.PageVisWorld.ShowVisCardDisplayer(powerButton.PowerProtoCard, visCardDisplayerPos, false, Direction == Directions.Left);
        }
	}

	/// <summary>
	/// Picks which side the panel's layout mirrors toward.
	/// </summary>
	public enum Directions
	{
		Right = 0,
		Left = 1,
	}

	/// <summary>
	/// Self chooses the blue frame, the self name colour and the self deck sprite; Enemy chooses
	/// red, disables its power buttons, and keeps retrying the button fill in-game.
	/// </summary>
	public enum Modes
	{
		Self = 0,
		Enemy = 1,
	}
}
