/*
 * Shows one wrapping line of chat or event history in a scroll list, built from an
 * FPanelHistoryItemData. The constructor resolves localised text, sets the item's height from the
 * wrapped text height, and Layout docks the label to fill the item.
 */
using UnityEngine;

public class FPanelHistoryItem : FUIScrollListItem
{
	public static Vector2 cDefaultMargin = new Vector2(12, 12);
	public static float cHeight = 32;

	public static Vector2 cPicSize = new Vector2(48, 48);
	public static Vector2 cFrameSize = new Vector2(52, 59);
	/// <summary>
	/// Text X offset is two margins plus the frame width: 12*2+52 = 76.
	/// </summary>
	public static float cTextXOffset = cDefaultMargin.x * 2 + cFrameSize.x;

	public static Color cColorNormal = Color.white;
	public static Color cColorError = Color.red;
	
	public enum Types
	{
		None,
		Error,
		Chat,
		Normal
	}

	protected float mItemWidth;
	protected FPanelHistoryItemData mItemData;

	protected FLabel mTextDisplay;

	public FPanelHistoryItem(Vector2 size, FPanelHistoryItemData data) : base()
	{
		mItemWidth = size.x;
		mItemData = data;

		// Sender and text are looked up through FLoc only when their flags are set. A valid sender
		// wraps both in the chat format; otherwise only the text is shown.
		string sender = (mItemData.SenderLocalized) ? FLoc.GetString(mItemData.Sender) : mItemData.Sender;
		string text = (mItemData.Localized) ? FLoc.GetString(mItemData.Text) : mItemData.Text;

		string ItemText = (sender.Valid() ? FLoc.Format("PageGame.History.ChatFormat", sender, text) : text);

		mTextDisplay = new FLabel("DefaultStyleLightStroke", string.Empty, (FApp.OnMobileSmallScreen() ? 48 : 36), false);
		mTextDisplay.SetParent(this);
		mTextDisplay.JustificationX = FNode.Sides.Left;
		mTextDisplay.JustificationY = FNode.Sides.CenterY;
		mTextDisplay.ClipWidth = mItemWidth;
		mTextDisplay.Text = ItemText;
		mTextDisplay.Color = mItemData.TextColor;

		// Set paragraph wrap to true;
		mTextDisplay.Wrap = true;

		// Reset height depending on how many lines are used
		float newHeight = 0;
		// Height follows the wrapped text: empty text gives 0. Only the width of size is used.
		if(!string.IsNullOrEmpty(mTextDisplay.Text))
		{
			newHeight = mTextDisplay.TextHeight;
		}
		
		ItemSize = new Vector2(mItemWidth, newHeight);
	}

	public FPanelHistoryItemData Data
	{
		get
		{
			return mItemData;
		}
	}

	/// <summary>
	/// Empty override: nothing is done with the parent container's collider.
	/// </summary>
	public override void SetParentContainerCollider(FUICollider parentCollider)
	{
	}

	public override void Layout()
	{
		mTextDisplay.DockInside(this, InnerDock.TopLeft, ItemSize, 0, 0);
	}
}
