using UnityEngine;

/// <summary>
/// Brief: Scroll item for displaying a knowledge base article.
/// </summary>
public class FKnowledgeBaseArticleScrollItem : FUIScrollListItem
{
	/// <summary>
	/// Kept clear on both sides, so a 900-wide item gets an 820-wide label.
	/// </summary>
	const float cTextBorder = 40f;

	protected readonly float cTextLabelWidth;
	protected const float cBetweenItemSpacing = 20f;

	protected readonly float cItemWidth;
	protected FLabel mDescriptionLabel;

	/// <summary>
	/// Initializes a new instance of the <see cref="FKnowledgeBaseArticleScrollItem"/> class.
	/// </summary>
	/// <param name="inWidth">Width of item.</param>
	public FKnowledgeBaseArticleScrollItem(float inWidth)
	{
		cItemWidth = inWidth;

		cTextLabelWidth = inWidth - cTextBorder - cTextBorder;
		mDescriptionLabel = new FLabel("DefaultStyleLight", string.Empty, 36f, false, true, false);
		mDescriptionLabel.SetParent(this);
		mDescriptionLabel.Color = Color.white;
		mDescriptionLabel.JustificationX = FNode.Sides.Left;
		mDescriptionLabel.JustificationY = FNode.Sides.Bottom;
		mDescriptionLabel.Wrap = true;
		mDescriptionLabel.Text = string.Empty;
		RefreshItemSize();
	}

	/// <summary>
	/// Sets a reference to the array of collision bounds for collision detection on the <see cref="FUICollider"/> we are in. Used for masking on specific page.
	/// </summary>
	public override void SetParentContainerCollider(FUICollider parentCollider)
	{
	}

	/// <summary>
	/// Draws the item.
	/// </summary>
	public override void Layout()
	{
		mDescriptionLabel.DockInside(this, InnerDock.Top, cTextLabelWidth, mDescriptionLabel.TextHeight, 0f, 0f);
	}

	/// <summary>
	/// Refreshes the size of the item for layouts.
	/// </summary>
	public void RefreshItemSize()
	{
		//Sizing calculations...
		float height = 0f;

		if (!string.IsNullOrEmpty(mDescriptionLabel.Text))
		{
			height = mDescriptionLabel.TextHeight;
		}

		float padding = 0f;
		padding += height;

		ItemSize = new Vector2(cItemWidth, padding);
	}

	/// <summary>
	/// Sets the item text that will display in the label.
	/// </summary>
	/// <param name="text">Text to set for the item to display.</param>
	public void SetItemText(string text)
	{
		mDescriptionLabel.Text = text;
	}
}
