/*
 * Shows one line of console history as a row in a scroll list. It stores the line's text and kind,
 * draws the text in a wrapping label coloured by that kind, and sizes the row to the wrapped
 * text's height. Layout indents output, warning and error rows further than command rows.
 */
using UnityEngine;

public class FConsoleHistoryItem : FUIScrollListItem
{
	public const float cHeight = 30f;

	protected readonly float cItemWidth;

	protected FConsoleHistoryType mType;

	protected FLabel mTextDisplay;

	protected string mText = string.Empty;

	public static readonly Vector2 cDefaultMargin = new Vector2(8f, 8f);

	public static readonly Color cColorCommand = Color.white;

	public static readonly Color cColorSavedCommand = Color.grey;

	public static readonly Color cColorOutput = new Color(0.52f, 0.48f, 0.85f);

	public static readonly Color cColorWarning = Color.yellow;

	public static readonly Color cColorError = Color.red;

	public string Text => mText;

	public FConsoleHistoryType Type => mType;

	/// <summary>
	/// True for both a freshly typed command and a recalled earlier command. False for output,
	/// warnings and errors.
	/// </summary>
	public bool IsCommand
	{
		get
		{
			if (mType != FConsoleHistoryType.UserCommand)
			{
				return mType == FConsoleHistoryType.UserCommandPreviouslyUsed;
			}
			return true;
		}
	}

	public FConsoleHistoryItem(Vector2 size, string text, FConsoleHistoryType textType)
	{
		cItemWidth = size.x;
		mType = textType;
		mText = text;
		mTextDisplay = new FLabel("FixedWidthStroke", string.Empty, 20f);
		mTextDisplay.SetParent(this);
		mTextDisplay.JustificationX = FNode.Sides.Left;
		mTextDisplay.JustificationY = FNode.Sides.CenterY;
		mTextDisplay.Text = text;
		mTextDisplay.Color = GetItemTextColor(textType);
		mTextDisplay.Wrap = true;
		// The clip width is set before TextHeight is read, so the height reflects wrapping at the
		// full row width. Empty text gives a row height of zero.
		mTextDisplay.TextParams.ClipWidth = cItemWidth;
		float height = 0f;
		if (!string.IsNullOrEmpty(mTextDisplay.Text))
		{
			height = mTextDisplay.TextHeight;
		}
		ItemSize = new Vector2(cItemWidth, height);
	}

	public override void SetParentContainerCollider(FUICollider parentCollider)
	{
	}

	public override void Layout()
	{
		bool add20Margin = mType == FConsoleHistoryType.Output || mType == FConsoleHistoryType.Warning || mType == FConsoleHistoryType.Error;
		// Output, warning and error rows get an extra 20 of indent. For a 300-wide row, an output
		// label starts at 28 and is 264 wide. A command label starts at 8 and is 284 wide.
		float leftMargin = ((!add20Margin) ? cDefaultMargin.x : (cDefaultMargin.x + 20f));
		mTextDisplay.DockInside(this, InnerDock.TopLeft, ItemSize.x - leftMargin - cDefaultMargin.x, ItemSize.y, leftMargin);
	}

	private Color GetItemTextColor(FConsoleHistoryType textType)
	{
		// Any kind not listed here falls back to white.
		return textType switch
		{
			FConsoleHistoryType.UserCommand => cColorCommand, 
			FConsoleHistoryType.UserCommandPreviouslyUsed => cColorSavedCommand, 
			FConsoleHistoryType.Output => cColorOutput, 
			FConsoleHistoryType.Warning => cColorWarning, 
			FConsoleHistoryType.Error => cColorError, 
			_ => Color.white, 
		};
	}
}
