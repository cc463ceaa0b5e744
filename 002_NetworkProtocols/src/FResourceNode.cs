/*
 * Builds and runs a HUD strip that shows the player's avatar, gold, gems, inks, level, rank, name
 * and guild, with an optional floating delta label beside five of those values. The constructor
 * creates and parents every child node and, when taps are enabled, wires each button or collider
 * to a handler. Layout must run before anything is visible, because the children are only
 * positioned there, and it runs again whenever the guild text changes. The SetDisplay methods add
 * changes to the delta properties, which draw a "+N" or "-N" label only while ShowDeltas is on.
 * Live refreshes come from player, guild and name events that are subscribed once the meta
 * init-complete event fires.
 */
using System.Text;
using UnityEngine;

using TangoMeta;

/// <summary>
/// The node owns all its child widgets; each one is parented to this node and later positioned
/// relative to this node or to a sibling.
/// </summary>
public class FResourceNode : FNode
{
    /// <summary>
    /// Shared size used by Layout for every instance: x is the width of the background strip, and y
    /// is the side of the square avatar button (128 x 128).
    /// </summary>
    public static Vector2 cResourceNodeSize = new Vector2(1420.0f, 128.0f);
    
    protected FSlicedSprite			mResourceNodeBackground;
				
    protected FUICollider			mResourceCollider;
				
    protected FUIAvatarButton		mButtonAvatar;
				
    protected FUICollider			mResourceGoldCollider;
				
    protected FLabel				mResourceGoldLabel;
    protected FSlicedSprite			mResourceGoldLabelBackground;
    protected FSprite				mResourceGoldAddMore;
    protected FUIButton				mButtonGold;
				
    protected FUICollider			mResourceGemsCollider;
	
    protected FLabel				mResourceGemsLabel;
    protected FSlicedSprite			mResourceGemsLabelBackground;
    protected FSprite				mResourceGemsAddMore;
    protected FUIButton				mButtonGems;
	
    protected FUICollider			mResourceInksCollider;
				
    protected FLabel				mResourceInksLabel;
    protected FSlicedSprite			mResourceInksLabelBackground;
    protected FUIButton				mButtonInks;

    protected FUIButton				mButtonPlayerLevel;				

    protected FSlicedSprite			mPlayerNameBackground;
    protected FLabel				mPlayerName;
    protected FLabel                mPlayerGuild;

    protected FUIButton				mButtonPlayerRank;

    /// <summary>
    /// Holds zero until Layout copies cResourceNodeSize into it.
    /// </summary>
    protected Vector2				mSize = Vector2.zero;

	protected bool mResponseOnTap = true;

	/// <summary>
	/// Baselines for rank points and XP; SetDisplayRankedPoints and SetDisplayXP add the difference
	/// from these baselines to the deltas and then move the baselines forward.
	/// </summary>
	protected int mStartRankedPoints = 0;
	protected int mStartXP = 0;

	/// <summary>
	/// Running totals of change since the deltas were last reset; they keep accumulating even while
	/// the labels are hidden.
	/// </summary>
	private int _GoldDelta = 0;
	private int _GemsDelta = 0;
	private int _InksDelta = 0;
	private int _XPDelta = 0;
	private int _RankDelta = 0;
	/// <summary>
	/// Gate for every delta label: while false, the delta setters store the value but leave the
	/// label text alone.
	/// </summary>
	protected bool mShowDeltas = false;

	protected FLabel mGoldDeltaLabel;
	protected FLabel mGemsDeltaLabel;
	protected FLabel mInksDeltaLabel;
	protected FLabel mXPDeltaLabel;
	protected FLabel mRankDeltaLabel;

	public FResourceNode(string name, bool responseOnTap = true) : base(name)
	{
		// Stored, but after construction only the constructor's own parameter decides whether the
		// tap handlers below are attached.
		mResponseOnTap = responseOnTap;

		// Main parent
		mResourceCollider = new FUICollider(Name + ".ResourceCollider", false);
		mResourceCollider.SetParent(this);

		mResourceNodeBackground = new FSlicedSprite(Name + ".ResourceNodeBackground1", "FrameRoundedCorners.png", -1);
		mResourceNodeBackground.SetParent(this);		
		
		mButtonAvatar = new FUIAvatarButton(Name + ".Button.Avatar", "BlackSquare.png", true);
		mButtonAvatar.SetParent(this);

		mResourceGoldCollider = new FUICollider(Name + ".GoldCollider", false);
		mResourceGoldCollider.SetParent(this);
		
		mResourceGoldLabelBackground = new FSlicedSprite(Name + ".GoldLabelBackground", "TextBackTitle.png");
		mResourceGoldLabelBackground.SetParent(this);

		mResourceGoldAddMore = new FSprite(Name + ".GoldAddMore", "AddMoreIcon.png");
		mResourceGoldAddMore.SetParent(this);

		// The label starts as "0" so that the first SetDisplayGold call can parse it and record
		// the full amount as a delta.
		mResourceGoldLabel = new FLabel(Name + ".GoldLabel", "DefaultStyle", "0", 36.0f);
		mResourceGoldLabel.Color = FColorNames.Get("UIBody");
		mResourceGoldLabel.SetParent(this);
		mResourceGoldLabel.Justify(Sides.Left, Sides.CenterY);

		mButtonGold = new FUIButton(Name + ".ButtonGold");
		mButtonGold.SetBackground("IconGold.96.png");
		mButtonGold.SetParent(this);

		mResourceGemsCollider = new FUICollider(Name + ".GemsCollider", false);
		mResourceGemsCollider.SetParent(this);
		
		mResourceGemsLabelBackground = new FSlicedSprite(Name + ".GemsLabelBackground", "TextBackTitle.png");
		mResourceGemsLabelBackground.SetParent(this);

		mResourceGemsAddMore = new FSprite(Name + ".GemAddMore", "AddMoreIcon.png");
		mResourceGemsAddMore.SetParent(this);

		mResourceGemsLabel = new FLabel(Name + ".GemLabel", "DefaultStyle", "0", 36.0f);
		mResourceGemsLabel.Color = FColorNames.Get("UIBody");		
		mResourceGemsLabel.SetParent(this);
		mResourceGemsLabel.Justify(Sides.Left, Sides.CenterY);

		mButtonGems = new FUIButton(Name + ".ButtonGems");
		mButtonGems.SetBackground("IconGems.96.png");
		mButtonGems.SetParent(this);

		mResourceInksCollider = new FUICollider(Name + ".InksCollider", false);
		mResourceInksCollider.SetParent(this);
		
		mResourceInksLabelBackground = new FSlicedSprite(Name + ".InksLabelBackground", "TextBackTitle.png");
		mResourceInksLabelBackground.SetParent(this);

		mResourceInksLabel = new FLabel(Name + ".GemLabel", "DefaultStyle", "0", 36.0f);
		mResourceInksLabel.Color = FColorNames.Get("UIBody");		
		mResourceInksLabel.SetParent(this);
		mResourceInksLabel.Justify(Sides.Left, Sides.CenterY);

		mButtonInks = new FUIButton(Name + ".ButtonInks");
		mButtonInks.SetBackground("SealRarity4.72.png");
		mButtonInks.SetParent(this);

		mButtonPlayerLevel = new FUIButton(Name + ".ButtonPlayerLevel");
		mButtonPlayerLevel.SetBackground("IconStar.96.png");
		mButtonPlayerLevel.SetParent(this);
		mButtonPlayerLevel.SetForegroundColor(FColorNames.Get("UIBody"));
		// The level and rank buttons start with empty text; SetPlayerLevel and HandleRankChanged
		// fill it in later.
		mButtonPlayerLevel.SetText(string.Empty, "DefaultStyleStroke", 48, 14.0f);
		mButtonPlayerLevel.TooltipDock = OuterDock.Bottom;
		mButtonPlayerLevel.ColliderScale = new Vector2(1.5f, 1.5f);
		
		mPlayerNameBackground = new FSlicedSprite(Name + ".PlayerNameBackground", "TextBackTitle.png");
		mPlayerNameBackground.SetParent(this);

		mPlayerName = new FLabel(Name + ".PlayerName", "DefaultStyle", string.Empty, 36.0f);
		mPlayerName.Justify(Sides.Left, Sides.CenterY);
		mPlayerName.Color = FColorNames.Get("UIDetail");
		mPlayerName.SetParent(this);

		mPlayerGuild = new FLabel(Name + ".PlayerGuild", "DefaultStyle", string.Empty, 24.0f);
		mPlayerGuild.Justify(Sides.Left, Sides.CenterY);
		mPlayerGuild.Color = FColorNames.Get("UIDetailGuild");
		mPlayerGuild.SetParent(this);

		mButtonPlayerRank = new FUIButton(Name + ".ButtonPlayerRank");
		mButtonPlayerRank.SetBackground("RankIcon.png");
		mButtonPlayerRank.SetParent(this);
		mButtonPlayerRank.SetForegroundColor(FColorNames.Get("UIBody"));
		mButtonPlayerRank.SetText(string.Empty, "DefaultStyleStroke", 48, 14.0f);
		mButtonPlayerRank.TooltipDock = OuterDock.Bottom;



		// Delta labels start empty and are right-justified so that a growing number extends
		// leftward from its docking point.
		mGoldDeltaLabel = new FLabel(Name + ".GoldDeltaLabel", "DefaultStyleStrokeDrop", string.Empty, 72.0f, false);
		mGoldDeltaLabel.Color = FColorNames.Get("UITitle");
		mGoldDeltaLabel.SetParent(this);
		mGoldDeltaLabel.Justify(Sides.Right, Sides.CenterY);

		mGemsDeltaLabel = new FLabel(Name + ".GemsDeltaLabel", "DefaultStyleStrokeDrop", string.Empty, 72.0f, false);
		mGemsDeltaLabel.Color = FColorNames.Get("UITitle");
		mGemsDeltaLabel.SetParent(this);
		mGemsDeltaLabel.Justify(Sides.Right, Sides.CenterY);

		mInksDeltaLabel = new FLabel(Name + ".InksDeltaLabel", "DefaultStyleStrokeDrop", string.Empty, 72.0f, false);
		mInksDeltaLabel.Color = FColorNames.Get("UITitle");
		mInksDeltaLabel.SetParent(this);
		mInksDeltaLabel.Justify(Sides.Right, Sides.CenterY);

		mXPDeltaLabel = new FLabel(Name + ".XPDeltaLabel", "DefaultStyleStrokeDrop", string.Empty, 72.0f, false);
		mXPDeltaLabel.Color = FColorNames.Get("UITitle");
		mXPDeltaLabel.SetParent(this);
		mXPDeltaLabel.Justify(Sides.Right, Sides.CenterY);

		mRankDeltaLabel = new FLabel(Name + ".RankDeltaLabel", "DefaultStyleStrokeDrop", string.Empty, 72.0f, false);
		mRankDeltaLabel.Color = FColorNames.Get("UITitle");
		mRankDeltaLabel.SetParent(this);
		mRankDeltaLabel.Justify(Sides.Right, Sides.CenterY);
		
		mButtonPlayerRank.ColliderScale = new Vector2(1.5f, 1.5f);
		
		// When taps are off, nothing is attached, so the node becomes display-only; Enable can
		// still grey it out.
		if (responseOnTap) {
			mButtonAvatar.AddHandleRelease(HandleAvatarButton);
			mButtonGold.AddHandleRelease(HandleButtonGoldRelease);
			mResourceGoldCollider.AddSignalRelease(HandleColliderGoldRelease);
			mButtonGems.AddHandleRelease(HandleButtonGemsRelease);
			mResourceGemsCollider.AddSignalRelease(HandleColliderGemsRelease);
			mButtonInks.AddHandleRelease(HandleButtonInksRelease);
			mResourceInksCollider.AddSignalRelease(HandleColliderInksRelease);
			mButtonPlayerLevel.AddHandleRelease(HandleButtonPlayerLevelRelease);
			mButtonPlayerRank.AddHandleRelease(HandleRankLabelRelease);
		}

		// Event subscriptions that need PlayerMeta, GuildManager or PageNick are delayed until
		// meta init completes; see OnInitComplete.
		FApp.MetaManager.InitCompleteEvent += OnInitComplete;
	}
	
	/// <summary>
	/// Exposes the rank button itself, not just its text, so callers can reach its text, tooltip
	/// and background.
	/// </summary>
	public FUIButton RankLabel
	{
		get { return mButtonPlayerRank; }
	}
	
	public FUIButton XPLabel
	{
		get { return mButtonPlayerLevel; }
	}

	public FLabel GoldLabel
	{
		get { return mResourceGoldLabel; }
	}

	public FLabel GemsLabel
	{
		get { return mResourceGemsLabel; }
	}

	public FLabel InksLabel
	{
		get { return mResourceInksLabel; }
	}
	
	/// <summary>
	/// Raw access to the rank baseline. Setting it directly changes the base that the next
	/// SetDisplayRankedPoints call measures from, without touching RankDelta.
	/// </summary>
	public int StartRankedPoints
	{
		get { return mStartRankedPoints; }
		set	{ mStartRankedPoints = value; }
	}
	
	public int StartXP
	{
		get { return mStartXP; }
		set { mStartXP = value; }
	}

	/// <summary>
	/// The value is always stored. The label changes only when it exists and deltas are shown: zero
	/// clears it, and any other value is written with a sign, so 150 becomes "+150" and -20 becomes
	/// "-20".
	/// </summary>
	public int GoldDelta
	{
		get { return _GoldDelta; }
		set {
			_GoldDelta = value;
			if (mGoldDeltaLabel != null && mShowDeltas)
			{
				if (_GoldDelta == 0)
				{
					mGoldDeltaLabel.Text = string.Empty;
				}
				else
				{
					mGoldDeltaLabel.Text = (_GoldDelta > 0 ? "+" : string.Empty) + _GoldDelta;


					if (FApp.HUD != null)
					{
						// Actions are cleared and the scale is reset before a new bounce is added,
						// so repeated updates restart one bounce from normal size instead of
						// stacking several.
						mGoldDeltaLabel.RemoveAllActions();
						mGoldDeltaLabel.Scale = 1.0f;
						mGoldDeltaLabel.AddAction(FApp.HUD.CreateRepeatButtonBounceAction());
					}
				}	
			}
		}
	}

	/// <summary>
	/// Follows the same rules as GoldDelta: stores the value, clears the label on zero, otherwise
	/// writes the signed value and restarts the bounce.
	/// </summary>
	public int GemsDelta
	{
		get { return _GemsDelta; }
		set {
			_GemsDelta = value;
			if (mGemsDeltaLabel != null && mShowDeltas)
			{
				if (_GemsDelta == 0)
				{
					mGemsDeltaLabel.Text = string.Empty;
				}
				else
				{
					mGemsDeltaLabel.Text = (_GemsDelta > 0 ? "+" : string.Empty) + _GemsDelta;
					
					if (FApp.HUD != null)
					{
						mGemsDeltaLabel.RemoveAllActions();
						mGemsDeltaLabel.Scale = 1.0f;
						mGemsDeltaLabel.AddAction(FApp.HUD.CreateRepeatButtonBounceAction());
					}
				}	
			}
		}
	}

	/// <summary>
	/// Follows the same rules as GoldDelta, applied to the inks delta label.
	/// </summary>
	public int InksDelta
	{
		get { return _InksDelta; }
		set {
			_InksDelta = value;
			if (mInksDeltaLabel != null && mShowDeltas)
			{
				if (_InksDelta == 0)
				{
					mInksDeltaLabel.Text = string.Empty;
				}
				else
				{
					mInksDeltaLabel.Text = (_InksDelta > 0 ? "+" : string.Empty) + _InksDelta;
					
					if (FApp.HUD != null)
					{
						mInksDeltaLabel.RemoveAllActions();
						mInksDeltaLabel.Scale = 1.0f;
						mInksDeltaLabel.AddAction(FApp.HUD.CreateRepeatButtonBounceAction());
					}
				}	
			}
		}
	}

	/// <summary>
	/// Follows the same rules as GoldDelta, applied to the delta label docked beside the level
	/// button.
	/// </summary>
	public int XPDelta
	{
		get { return _XPDelta; }
		set {
			_XPDelta = value;
			if (mXPDeltaLabel != null && mShowDeltas)
			{
				if (_XPDelta == 0)
				{
					mXPDeltaLabel.Text = string.Empty;
				}
				else
				{
					mXPDeltaLabel.Text = (_XPDelta > 0 ? "+" : string.Empty) + _XPDelta;
					
					if (FApp.HUD != null)
					{
						mXPDeltaLabel.RemoveAllActions();
						mXPDeltaLabel.Scale = 1.0f;
						mXPDeltaLabel.AddAction(FApp.HUD.CreateRepeatButtonBounceAction());
					}
				}	
			}
		}
	}

	/// <summary>
	/// Follows the same rules as GoldDelta, applied to the delta label docked beside the rank
	/// button.
	/// </summary>
	public int RankDelta
	{
		get { return _RankDelta; }
		set {
			_RankDelta = value;
			if (mRankDeltaLabel != null && mShowDeltas)
			{
				if (_RankDelta == 0)
				{
					mRankDeltaLabel.Text = string.Empty;
				}
				else
				{
					mRankDeltaLabel.Text = (_RankDelta > 0 ? "+" : string.Empty) + _RankDelta;
					
					if (FApp.HUD != null)
					{
						mRankDeltaLabel.RemoveAllActions();
						mRankDeltaLabel.Scale = 1.0f;
						mRankDeltaLabel.AddAction(FApp.HUD.CreateRepeatButtonBounceAction());
					}
				}	
			}
		}
	}

	public bool ShowDeltas
	{
		get { return mShowDeltas; }
		set {
			// The flag is assigned before the resets, so when deltas are switched on, each zero
			// assignment below also clears its label.
			mShowDeltas = value;
			GoldDelta = 0;
			GemsDelta = 0;
			InksDelta = 0;
			XPDelta = 0;
			RankDelta = 0;
			// Only the XP baseline is reset here; the rank-points baseline keeps its value.
			mStartXP = 0;
		}
	}

	/// <summary>
	/// Pushes PlayerMeta's current values through the SetDisplay methods, so any difference from
	/// the shown numbers is added to the deltas. FApp.PlayerMeta is dereferenced without a null
	/// check, so it must exist when this is called.
	/// </summary>
	internal void UpdateValues()
	{
		SetDisplayGold(FApp.PlayerMeta.Gold);
		SetDisplayGems(FApp.PlayerMeta.Gems);
		SetDisplayInks(FApp.PlayerMeta.Ink);
		SetPlayerLevel(FApp.PlayerMeta.PlayerLevel);
		HandleNameChanged();
		HandleGuildDetailsChanged();
		HandleRankChanged();
	}

	private void HandleButtonGemsRelease(FUIButton button, FTouch touch)
	{
		HandleGemsCollider();
	}

	private void HandleColliderGemsRelease(FUICollider collider, FTouch touch)
	{
		HandleGemsCollider();
	}

    /// <summary>
    /// The gem button and the gem collider both end here. Nothing happens while a teach step is in
    /// progress. If the store is already open, it switches to the gems section only when that
    /// section is not already showing; otherwise the store is queued as the page blade's next mode
    /// with "Gems" as its section.
    /// </summary>
    protected void HandleGemsCollider()
	{
		if ( FApp.HUD.PageBlade.TeachInProgress(true) )
		{
			return;
		}
		
		if (FApp.HUD.PageBlade.Mode == FPageBlade.Modes.Store)
        {
			FApp.SoundManager.PlaySoundSet("UI.Gems.Pressed");
			if (!FApp.HUD.PageStore.IsInGems)
            {
				FApp.HUD.PageStore.SetMode("Gems", true);
			}
		}
        else
        {
			FApp.SoundManager.PlaySoundSet("UI.Gems.Pressed");
			FApp.HUD.PageBlade.SetNextMode(FPageBlade.Modes.Store, "Gems");
		}
		
		return;
	}

	private void HandleButtonInksRelease(FUIButton button, FTouch touch)
	{
		HandleInksCollider();
	}

	private void HandleColliderInksRelease(FUICollider collider, FTouch touch)
	{
		HandleInksCollider();
	}

    /// <summary>
    /// Inks have no store route; a tap only opens an OK dialog that formats the current ink count
    /// into localized text.
    /// </summary>
    protected void HandleInksCollider()
	{
		if ( FApp.HUD.PageBlade.TeachInProgress(true) )
		{
			return;
		}

		if (FApp.PlayerMeta == null)
		{
			return;
		}

		FApp.SoundManager.PlaySoundSet("UI.Ink.Pressed");
		FApp.HUD.OpenOkDialog(FLoc.GetString( "PageBlade.PlayerInks.Dialog.Title" ),
			FLoc.Format("PageBlade.PlayerInks.Dialog.Details", FApp.PlayerMeta.Ink));
	}

	private void HandleButtonGoldRelease(FUIButton button, FTouch touch)
	{
		HandleGoldCollider();
	}

	private void HandleColliderGoldRelease(FUICollider collider, FTouch touch)
	{
		HandleGoldCollider();
	}

    /// <summary>
    /// Mirrors HandleGemsCollider, using the "Gold" store section and the gold sound.
    /// </summary>
    protected void HandleGoldCollider()
	{
		if ( FApp.HUD.PageBlade.TeachInProgress(true) )
		{
			return;
		}
		
		if (FApp.HUD.PageBlade.Mode == FPageBlade.Modes.Store)
        {
			FApp.SoundManager.PlaySoundSet("UI.Gold.Pressed");
			if (!FApp.HUD.PageStore.IsInGold)
            {
				FApp.HUD.PageStore.SetMode("Gold", true);
			}
		}
        else
        {
			FApp.SoundManager.PlaySoundSet("UI.Gold.Pressed");
			FApp.HUD.PageBlade.SetNextMode(FPageBlade.Modes.Store, "Gold");
		}

		return;
	}

    protected void HandleButtonPlayerLevelRelease(FUIButton button, FTouch touch)
	{
		HandlePlayerLevelCollider();
	}

    protected void HandleColliderPlayerLevelRelease(FUICollider collider, FTouch touch)
	{
		HandlePlayerLevelCollider();
	}

    /// <summary>
    /// The dialog is finished before it is pushed, so the page is complete when the HUD shows it.
    /// </summary>
    protected void HandlePlayerLevelCollider()
	{
		if ( FApp.HUD.PageBlade.TeachInProgress(true) )
		{
			return;
		}
		
        if (FApp.PlayerMeta == null)
		{
			return;
		}

		FApp.SoundManager.PlaySoundSet("UIButton");
		FPagePlayerLevelDialog page_player_level_dialog = new FPagePlayerLevelDialog("PlayerLevelDialog");
		page_player_level_dialog.Finish();
		FApp.HUD.PushPage(page_player_level_dialog);
	}


    /// <summary>
    /// Refreshes the XP tooltip and the avatar first, because the node may already be on stage
    /// before meta is ready.
    /// </summary>
    public void OnInitComplete(bool isNew)
    {
		// Update the XP label
		HandleXPChanged(null, null);

		// Update the avatar button
		HandleAvatarChanged(string.Empty);

		if (FApp.PlayerMeta != null)
		{
			// Removing the handler before adding it keeps a single XP subscription, even if init
			// completes more than once.
			FApp.PlayerMeta.XpChangedEvent -= HandleXPChanged;
			FApp.PlayerMeta.XpChangedEvent += HandleXPChanged;

			FApp.PlayerMeta.AddAvatarChangedEvent(HandleAvatarChanged);
		}

		HandleNameChanged();
		HandleRankChanged();
		HandleGuildDetailsChanged();
		
		if (FApp.PlayerMeta != null)
		{
			// The rank, guild and name subscriptions are added through Add methods, and
			// HandleRemovedFromStage does not remove them.
			FApp.PlayerMeta.AddRankChangedEvent(HandleRankChanged);		
		}
		
		FApp.GuildManager.AddGuildDetailsChangedEvent(HandleGuildDetailsChanged);
		
		FApp.HUD.PageNick.AddNameChangedEvent(HandleNameChanged);
	}

	/// <summary>
	/// Positions every child; siblings are docked against earlier siblings, so the statement order
	/// matters. The gold box hangs below the avatar, gems dock right of gold, inks dock right of
	/// gems, and each delta label docks against the widget it annotates.
	/// </summary>
	public void Layout()
	{
		mSize = cResourceNodeSize;
		// res_size is the gold and gems box; inks use res_size_interior, which is 40 units
		// narrower (140 instead of 180).
		Vector2 res_size = new Vector2(180f, 52f);
		Vector2 res_size_interior = new Vector2(140f, 52f);
		Vector2 res_size_digits = new Vector2(106f, 64f);
		Vector2 res_delta_size = new Vector2(150f, 80f);

		// The background and the main collider share one 110-high rectangle, pushed 16 down from
		// the top of the node.
		mResourceNodeBackground.DockInside(this, InnerDock.Top, new Vector2(mSize.x, 110.0f), 0, 16.0f);
		mResourceCollider.DockInside(this, InnerDock.Top, new Vector2(mSize.x, 110.0f), 0, 16.0f);

		// The avatar is square and uses the full node height, 128 x 128.
		Vector2 avatarButtonSize = new Vector2(mSize.y, mSize.y);
		mButtonAvatar.Layout(avatarButtonSize);
		mButtonAvatar.DockInside(this, InnerDock.Top, avatarButtonSize, 0, 0);

		mButtonPlayerLevel.DockInside(this, InnerDock.BottomLeft, new Vector2(88.0f, 88.0f), 16, -3);
		mButtonPlayerLevel.SetTextExtents(new Vector2(96.0f, 96.0f), new Vector2(0,0));
		mXPDeltaLabel.DockOutside(mButtonPlayerLevel, OuterDock.TopRight, res_delta_size, -8, -12);

		mResourceGoldCollider.DockOutside(mButtonAvatar, OuterDock.Bottom, res_size, 46, -18);
		mResourceGoldLabelBackground.DockOutside(mButtonAvatar, OuterDock.Bottom, res_size, 46, -18);

		mButtonGold.DockInside(mResourceGoldLabelBackground, InnerDock.Right, new Vector2(72.0f, 72.0f), -32, 0);

		mResourceGoldAddMore.DockInside(mResourceGoldLabelBackground, InnerDock.TopRight, 40, 44.0f, -4, -4);

		mResourceGoldLabel.DockInside(mResourceGoldLabelBackground, InnerDock.Right, res_size_digits, 38, 0);
		mGoldDeltaLabel.DockOutside(mResourceGoldLabel, OuterDock.TopRight, res_delta_size, -24, -26);

		mResourceGemsCollider.DockOutside(mResourceGoldLabelBackground, OuterDock.Right, res_size, 40, 0);
		mResourceGemsLabelBackground.DockOutside(mResourceGoldLabelBackground, OuterDock.Right, res_size, 40, 0);

		mButtonGems.DockInside(mResourceGemsLabelBackground, InnerDock.Right, new Vector2(72.0f, 72.0f), -32, 0);

		mResourceGemsAddMore.DockInside(mResourceGemsLabelBackground, InnerDock.TopRight, 40, 44.0f, -4, -4);

		mResourceGemsLabel.DockInside(mResourceGemsLabelBackground, InnerDock.Right, res_size_digits, 38, 0);
		mGemsDeltaLabel.DockOutside(mResourceGemsLabel, OuterDock.TopRight, res_delta_size, -24, -26);

		mResourceInksCollider.DockOutside(mResourceGemsLabelBackground, OuterDock.Right, res_size_interior, 40, 0);
		mResourceInksLabelBackground.DockOutside(mResourceGemsLabelBackground, OuterDock.Right, res_size_interior, 40, 0);

		mButtonInks.DockInside(mResourceInksLabelBackground, InnerDock.Right, new Vector2(72.0f, 72.0f), -32, 0);

		mResourceInksLabel.DockInside(mResourceInksLabelBackground, InnerDock.Right, res_size_digits, 38, 0);
		mInksDeltaLabel.DockOutside(mResourceInksLabel, OuterDock.TopRight, res_delta_size, -24, -26);

		Vector2 res_size_player_name = new Vector2(388, 48);
        Vector2 res_size_player_guild = new Vector2(388, 36);
		// The name block has two arrangements. With a guild, a 396 x 84 background (48 for the
		// name plus 36 for the guild) sits at the bottom left, offset 128. Without a guild, a 396
		// x 52 background sits beside the level button. HandleGuildDetailsChanged calls Layout
		// again when the guild text changes.
		if (mPlayerGuild.Text != string.Empty)
		{
            mPlayerNameBackground.DockInside(this, InnerDock.BottomLeft, res_size_player_name.x + 8, res_size_player_name.y + res_size_player_guild.y, 128, -4);
			mPlayerName.DockInside(this, InnerDock.BottomLeft, res_size_player_name, 132, -4);
		}
		else
		{
			mPlayerNameBackground.DockOutside(mButtonPlayerLevel, OuterDock.Right, res_size_player_name.x + 8, res_size.y, 20, 3);
			mPlayerName.DockOutside(mButtonPlayerLevel, OuterDock.Right, res_size_player_name, 24, 3);
		}
        // The guild label always docks above and to the right of the name; it is empty when the
        // player has no guild.
        mPlayerGuild.DockOutside(mPlayerName, OuterDock.TopRight, res_size_player_guild, 0, 0);

		mButtonPlayerRank.DockOutside(mButtonAvatar, OuterDock.BottomRight, new Vector2(88.0f, 88.0f), -16, -3);
		mButtonPlayerRank.SetTextExtents(new Vector2(96.0f, 96.0f), new Vector2(0,0));
		mRankDeltaLabel.DockOutside(mButtonPlayerRank, OuterDock.TopRight, res_delta_size, -8, -12);
	}

	/// <summary>
	/// When added to the stage, the node refreshes the XP tooltip and avatar, and turns deltas off
	/// so the stored values are reset to zero.
	/// </summary>
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();

		// Update the XP label
		HandleXPChanged(null, null);
		HandleAvatarChanged(string.Empty);

		ShowDeltas = false;
	}

	/// <summary>
	/// Only the XP and avatar handlers are removed here; the rank, guild and name handlers that
	/// OnInitComplete added stay attached.
	/// </summary>
	public override void HandleRemovedFromStage() 
	{
		base.HandleRemovedFromStage();
		
		// Stop listening on HandleXPChanged
		if (FApp.PlayerMeta != null)
		{
			FApp.PlayerMeta.XpChangedEvent -= HandleXPChanged;

			FApp.PlayerMeta.RemoveAvatarChangedEvent(HandleAvatarChanged);
		}
	}

	/// <summary>
	/// Greys the whole node through its Color and switches off only the main collider; the
	/// individual buttons and resource colliders keep their own state.
	/// </summary>
	public void Enable(bool enable)
    {
		Color = enable ? Color.white : Color.grey;
		mResourceCollider.Enabled = enable;
	}

	public void SetPlayerLevel(int level)
    {
        SetPlayerLevel(level.ToString());
	}

	public void SetPlayerLevel(string level)
    {
		if (mButtonPlayerLevel != null)
        {
			mButtonPlayerLevel.SetText(level);
		}
	}

	public void SetDisplayGems(int gems)
    {
		SetDisplayGems(gems.ToString());
	}

	/// <summary>
	/// The delta is the new value minus the value currently shown; for example, a shown "1200" and
	/// a new "1350" add 150. Both strings go through int.Parse, so the label text must stay numeric
	/// or this throws.
	/// </summary>
	public void SetDisplayGems(string gems)
    {
		if (mResourceGemsLabel != null)
		{
			GemsDelta += (int.Parse(gems) - int.Parse(mResourceGemsLabel.Text));
			mResourceGemsLabel.Text = gems;
		}
	}
	
	public void SetDisplayInks(int Inks)
    {
		SetDisplayInks(Inks.ToString());
	}

	/// <summary>
	/// Uses the same difference-then-overwrite steps as SetDisplayGems, applied to the inks label.
	/// </summary>
	public void SetDisplayInks(string Inks)
    {
		if (mResourceInksLabel != null)
		{
			InksDelta += (int.Parse(Inks) - int.Parse(mResourceInksLabel.Text));
			mResourceInksLabel.Text = Inks;
		}
	}

	public void SetDisplayGold(int gold)
    {
		SetDisplayGold(gold.ToString());
	}

	/// <summary>
	/// Uses the same difference-then-overwrite steps as SetDisplayGems; since the label starts as
	/// "0", a first call with 1500 adds 1500 to GoldDelta.
	/// </summary>
	public void SetDisplayGold(string gold)
    {
		if (mResourceGoldLabel != null)
		{
			GoldDelta += (int.Parse(gold) - int.Parse(mResourceGoldLabel.Text));
			mResourceGoldLabel.Text = gold;
		}
	}
	
	/// <summary>
	/// XP has no number label of its own; the change is measured against mStartXP. For example, a
	/// baseline of 400 and an input of 460 add 60 and move the baseline to 460.
	/// </summary>
	public void SetDisplayXP(int xp)
	{
		XPDelta += xp - mStartXP;
		mStartXP = xp;
	}

	/// <summary>
	/// Works like SetDisplayXP but uses the rank-points baseline, which ShowDeltas does not reset.
	/// </summary>
	public void SetDisplayRankedPoints(int points)
    {
		RankDelta += points - mStartRankedPoints;
		mStartRankedPoints = points;
	}
	
	/// <summary>
	/// An empty argument falls back to PlayerMeta.CurrentAvatar. A name, and so a tooltip, appears
	/// only when the avatar manager knows that avatar. The icon itself always comes from
	/// GetCurrentAvatarIcon, whatever the argument, and falls back to "BlackSquare.png" when there
	/// is no PlayerMeta.
	/// </summary>
	public void HandleAvatarChanged(string avatar)
	{
		string avatar_icon = "BlackSquare.png";

		string avatar_name = string.Empty;
		
		if (FApp.PlayerMeta != null)
		{
			string avatar_to_use = string.Empty;
			if (string.IsNullOrEmpty(avatar))
			{
				avatar_to_use = FApp.PlayerMeta.CurrentAvatar;
			}
			else
			{
				avatar_to_use = avatar;
			}

			if (!string.IsNullOrEmpty(avatar_to_use))
			{
				var avatar_data = FMeta.AvatarManager.GetProtoAvatar(avatar_to_use);
				
				if (avatar_data != null)
				{
					avatar_name = FLoc.GetString("Avatar.VisibleName." + avatar_to_use);
				}
			}

			avatar_icon = FApp.PlayerMeta.GetCurrentAvatarIcon();
		}

		if (mButtonAvatar != null)
		{
			mButtonAvatar.SetBackground(avatar_icon);
			
			if (!string.IsNullOrEmpty(avatar_name))
			{
				string unlock_title = FLoc.Format("PageBlade.Avatar.Rollover.Title", avatar_name);
				string unlock_details = FLoc.Format("PageBlade.Avatar.Rollover.Details", avatar_name);

				// The tooltip is cleared before the lines are added, so repeated calls replace it
				// instead of appending.
				mButtonAvatar.ClearTooltip();
				mButtonAvatar.AddTooltipTextLine(unlock_title, false, FUI.Colors.UITitle);
				mButtonAvatar.AddTooltipTextLine(unlock_details, false, FUI.Colors.UIBody);
				mButtonAvatar.TooltipDock = OuterDock.Bottom;
			}
			else
			{
				mButtonAvatar.ClearTooltip();
			}
		}
	}

	/// <summary>
	/// The sender and the event arguments are ignored, which is why callers pass nulls; the tooltip
	/// is rebuilt from PlayerMeta.PlayerLevel each time.
	/// </summary>
	public void HandleXPChanged(object sender, PlayerXpChangedEvent e)
    {
		if (mButtonPlayerLevel == null)
		{
			return;
		}
		
		if (FApp.PlayerMeta == null)
		{
			return;
		}

		string level_number = FLoc.Format("PageBlade.PlayerLevel.Rollover.Title", FApp.PlayerMeta.PlayerLevel);
		mButtonPlayerLevel.ClearTooltip();
		mButtonPlayerLevel.AddTooltipTextLine(level_number, false, FUI.Colors.UITitle);
	}
	
	/// <summary>
	/// The sound plays before the PlayerMeta and account-settings checks, so a blocked tap still
	/// gives feedback. The picker reports its selection through AvatarChanged.
	/// </summary>
	protected void HandleAvatarButton(FUIButton button, FTouch touch)
	{
		if ( FApp.HUD.PageBlade.TeachInProgress(true) )
		{
			return;
		}
		FApp.SoundManager.PlaySoundSet("UIButton");

		if (FApp.PlayerMeta == null || FMeta.AvatarManager == null)
		{
			return;
		}

	    if (!FApp.HUD.CanModifyAccountSettings(true))
	    {
	        return;
	    }

		FPageAvatarPicker page_avatar_picker = FApp.HUD.StartAvatarPicker();
		page_avatar_picker.AddChoiceChangedEvent(AvatarChanged);
		FApp.HUD.FinishAvatarPicker(page_avatar_picker);
	}

	/// <summary>
	/// Empty choices are ignored, and the change is abandoned when TryConcernBlock returns true.
	/// Otherwise the selection is sent to the meta manager, and the button takes whatever icon
	/// PlayerMeta now reports.
	/// </summary>
	protected void AvatarChanged(string avatarName)
	{
		if ( string.IsNullOrEmpty( avatarName ) )
		{
			return;
		}

       
        if (FApp.MetaManager.TryConcernBlock(true))
        {
            return;
        }
		
		if (FApp.MetaManager != null)
		{
			FApp.MetaManager.CallSetCurrentAvatar(avatarName);
		}

		mButtonAvatar.SetBackground(FApp.PlayerMeta.GetCurrentAvatarIcon());
	}

    //Setting the player's name.
	public void HandleNameChanged()
	{
		// With no PlayerMeta, the name label is emptied instead of keeping stale text.
		if ( FApp.PlayerMeta != null )
		{
			 mPlayerName.Text = FApp.PlayerMeta.UserFriendlyName; 
		}
		else
		{
			mPlayerName.Text = string.Empty;
		}
		
	}

    //Setting the names of the guild on the player screen HUD//
	public void HandleGuildDetailsChanged()
	{
		// The old text is captured so Layout runs only when the guild text actually changes, since
		// the name block's arrangement depends on whether a guild is shown.
		string oldGuildString = mPlayerGuild.Text;
		// A guild name is shown only when the manager exists, reports HasGuild and has non-null
		// details; every other case empties the label.
		if (FApp.GuildManager != null && FApp.GuildManager.CurrentState == GuildManagerState.HasGuild
		    && FApp.GuildManager.Details != null)
		{
			mPlayerGuild.Text = FApp.GuildManager.Details.Name;
		}
		else
		{
			mPlayerGuild.Text = string.Empty;
		}
		
		if (oldGuildString != mPlayerGuild.Text)
		{
			Layout();
		}
	}

	/// <summary>
	/// With no PlayerMeta, the score counts as 0. FMeta maps the score to both the rank icon and
	/// the rank number; the number becomes the button text and fills the tooltip title.
	/// </summary>
	public void HandleRankChanged()
    {
		int ranked_score = 0;
		if (FApp.PlayerMeta != null)
        {
			ranked_score = FApp.PlayerMeta.RankedScore;
		}
				
		int rank_number = 0;
		string rankme_icon = FMeta.GetPregameRankIconForRankedScore(ranked_score, out rank_number);
		
		mButtonPlayerRank.SetBackground(rankme_icon);
		mButtonPlayerRank.SetText(rank_number.ToString());
		
		string rank_title = FLoc.Format("PageBlade.Rank.Rollover.Title", rank_number);
		
		mButtonPlayerRank.ClearTooltip();
		mButtonPlayerRank.AddTooltipTextLine(rank_title, false, FUI.Colors.UITitle);	
	}
	
	/// <summary>
	/// The rank button opens the rank status dialog unless a teach step is in progress.
	/// </summary>
	protected void HandleRankLabelRelease(FUIButton button, FTouch touch)
	{
		if ( FApp.HUD.PageBlade.TeachInProgress(true) )
		{
			return;
		}
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		FApp.HUD.OpenRankStatusDialog();
		return;	
	}
}
