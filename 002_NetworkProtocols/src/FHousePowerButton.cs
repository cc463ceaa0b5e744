using UnityEngine;
using TangoMeta;
using TangoSim;
using NetworkProtocols;

// -------------------------------------------------------------------
/// @brief Power list button.
// -------------------------------------------------------------------
public class FHousePowerButton : FUIButton
{
	// icon
	protected FMaskedSprite mIcon;

	// frame
	protected FSprite mFrame;

	// glow when ready to play
	protected FGameObjectNode mGlow;

	// cost
	protected FNode mCostNode;
	protected FSprite mCostBackground;
	protected FLabel mCostText;

	// name
	protected FLabel mNameText;

	// data
	protected bool mPassive = false;

	// button size
	public static Vector2 cDefaultSize = new Vector2(128.0f, 128.0f);
	/// <summary>
	/// Sizes are scaled from cDefaultSize, so a 128 wide button gives a scale of 1 and a 64 wide
	/// one gives 0.5.
	/// </summary>
	protected Vector2 mSize = cDefaultSize;

	// cost
	protected int mCost = -1;

	// show cost
	protected bool mShowCost = true;

	// sim data
	protected string mSimProtoName = string.Empty;
	/// <summary>
	/// This is looked up on every read and is null until SetProtoCard gives a name.
	/// </summary>
	public FSimProtoCard PowerProtoCard => string.IsNullOrEmpty(mSimProtoName) ? null : FSimProtoCardManager.GetProtoCard(mSimProtoName);

	// ---------------------------------------------------------------
	/// @brief Constructor.
	/// @param name Globally unique item name
	// ---------------------------------------------------------------
	public FHousePowerButton(string name, bool showCost) : base(name)
	{
		// load effects
		mGlow = new FGameObjectNode("Prefabs/UI/FXCardHighlight_Power");
		// The glow keeps its own colour and ignores the button tint that SetGlow changes.
		mGlow.UseConcatenatedColor = false;

		// icon
		mIcon = new FMaskedSprite(name + "Icon", "PowerIconMissing.png");
		mIcon.SetParent(this);

		// frame
		mFrame = new FSprite(name + "Frame", "BlackSquare.png");
		mFrame.SetParent(this);

		// cost node
		mCostNode = new FNode(name + "CostNode");
		mCostNode.SetParent(this);

		// cost background
		mCostBackground = new FSprite(name + "CostBackground", "IconMana.64.png");
		mCostBackground.SetParent(mCostNode);

		// cost text
		mCostText = new FLabel(name + "CostText", "CardName", string.Empty, 36.0f, true);
		mCostText.SetParent(mCostNode);
		mCostText.ShrinkToFitContainer(false);

		// name text
		mNameText = new FLabel("DefaultStyleLight", string.Empty, 24.0f, true);
		mNameText.SetParent(this);
		mNameText.Wrap = true;

		// show cost?
		mShowCost = showCost;

		// Children are laid out at the default size at once. Later calls to Layout rescale them.
		Layout(mSize);
	}

	// ---------------------------------------------------------------
	/// @brief Layout.
	// ---------------------------------------------------------------
	public void Layout(Vector2 size)
	{
		mSize = size;
		float scale = mSize.x / cDefaultSize.x;
		// The glow is a tenth larger than the button. At 128 by 128 this is ceil(140.8), which is 141
		// by 141.
		Vector2 glowSize = new Vector2(Mathf.CeilToInt(1.1f * mSize.x), Mathf.CeilToInt(1.1f * mSize.y));
		// The cost badge is 48 by 48 at scale 1 and 24 by 24 at scale 0.5.
		Vector2 costSize = new Vector2(Mathf.CeilToInt(48.0f * scale), Mathf.CeilToInt(48.0f * scale));

		mGlow.DockInside(this, InnerDock.Center, glowSize);
		mIcon.DockInside(this, InnerDock.Center, mSize);
		mFrame.DockInside(this, InnerDock.Center, mSize);
		mCostNode.DockInside(this, InnerDock.Top, costSize);
		mCostBackground.DockInside(mCostNode, InnerDock.Center, costSize);
		mCostText.DockInside(mCostNode, InnerDock.Center, costSize);
		mNameText.DockInside(this, InnerDock.Bottom, mSize);
	}

	// -------------------------------------------------------------------
	/// @brief Set the power no power data
	/// @param factionID faction id
	// -------------------------------------------------------------------
	public void SetDataNoPower(int factionID)
	{
		// A faction ID with no match falls back to UI faction 0, which gives frame
		// "...Faction000.png".
		int uiFactionID = 0;
		FSimFaction faction = FSimFactionManager.GetFactionByDBID(factionID);
		if (faction != null)
		{
			uiFactionID = faction.UIFactionID;
		}

		// icon and name
		SetIconAndName(string.Empty, string.Empty);

		// frame
		mFrame.SetSprite("PowerButtonFrameFaction" + uiFactionID.ToString("D3") + ".png");

		// cost
		SetCost(-1);

		// glow
		SetGlow(false, false);
	}

	public void SetProtoCard(FSimProtoCard card)
	{
		// Only the name is stored. The card itself is fetched again through PowerProtoCard, and a
		// null card throws here.
		mSimProtoName = card.Name;
	}

	// -------------------------------------------------------------------
	/// @brief Set the power data
	/// @param faction faction dbid
	/// @param self true, self, false enemy
	/// @param passive passive power
	/// @param icon power icon
	/// @param name power name
	/// @param cost
	/// @param resetGlow reset the glow
	// -------------------------------------------------------------------
	public void SetData(int factionID, bool self, string icon, string name, bool passive, int cost, bool resetGlow = true)
	{
		// icon and name
		SetIconAndName(icon, name);

		// frame
		if (factionID >= 0)
		{
			int uiFactionID = 0;
			FSimFaction faction = FSimFactionManager.GetFactionByDBID(factionID);
			if (faction != null)
			{
				uiFactionID = faction.UIFactionID;
			}

			mFrame.SetSprite("PowerButtonFrameFaction" + uiFactionID.ToString("D3") + ".png");
		}
		else if (self == true)
		{
			// self
			mFrame.SetSprite("PowerButtonFrameSelf.png");
		}
		else
		{
			// enemy
			mFrame.SetSprite("PowerButtonFrameEnemy.png");
		}

		// passive
		mPassive = passive;

		// cost
		SetCost(cost);

		// glow
		if (resetGlow == true)
		{
			SetGlow(false, false);
		}
	}

	// -----------------------------------------------------------
	/// @brief Sets up power icon and name.
	// 
	/// @param icon Power icon.
	/// @param name Power name.
	// -----------------------------------------------------------
	public void SetIconAndName(string icon, string name)
	{
		// icon
		if (string.IsNullOrEmpty(icon))
		{
			mIcon.SetSprite("PowerIconMissing.png");
		}
		else
		{
			mIcon.SetSprite(icon);
		}

		// mask
		mIcon.SetMask("PowerIconMask.png");

		// name
		mNameText.Text = name;
	}

	// -------------------------------------------------------------------
	/// @brief Set the cost data.
	/// @param cost
	// -------------------------------------------------------------------
	public void SetCost(int cost)
	{
		mCost = cost;

		// cost
		mCostText.Text = mCost.ToString();

		// only show positive costs
		if (mPassive == true || mCost < 0 || mShowCost == false)
		{
			// Hiding is done by detaching the cost node rather than by changing its alpha. It is
			// reattached when the cost is valid again.
			mCostNode.Unparent();
		}
		else
		{
			mCostNode.SetParent(this);
		}
	}

	// -------------------------------------------------------------------
	/// @brief Set Glow
	/// @param on Glow on
	// -------------------------------------------------------------------
	public void SetGlow(bool on, bool disable)
	{
		// glow
		if (on == true)
		{
			this.Color = FColorNames.Get("UIBody");

			// The check stops the glow being reparented and moved again when it is already
			// showing.
			if (mGlow.OnStage == false)
			{
				mGlow.SetParent(this);
				// The glow is moved to the bottom so it draws behind the icon and frame.
				mGlow.MoveToBottom();
			}
		}
		else
		{
			if (disable == true)
			{
				// The disabled tint applies only when the glow is off. Turning the glow on always
				// restores the UIBody colour.
				this.Color = FUI.Colors.UIDisabled;
			}
			else
			{
				this.Color = FColorNames.Get("UIBody");
			}

			mGlow.Unparent();
		}
	}
}
