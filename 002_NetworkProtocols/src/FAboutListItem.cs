/* FAboutListItem.cs
 *
 * Represents one "paragraph" of an about entry.  The last paragraph
 * of an entry is followed by cBetweenItemSpacing.
 */
using System;

using UnityEngine;


/// <summary>
/// Represents one "paragraph" of an about entry.
/// </summary>
public class FAboutListItem : FUIScrollListItem {

	/// <summary>
	/// Horizontal inset applied to each side of the title. With the 928-wide items that FPageAbout
	/// creates, the title label width is 928 - 15 - 15 = 898. The same value is also the vertical
	/// gap above the title and below it in Layout and RefreshItemSize.
	/// </summary>
	private const float cTitleBorder = 15; 
	/// <summary>
	/// Wider inset on each side of the description: 928 - 40 - 40 = 848, so body text sits further
	/// in than the title.
	/// </summary>
	private const float cTextBorder = 40;
	protected readonly float cTitleLabelWidth;
	protected readonly float cTextLabelWidth;
	protected const float cBetweenItemSpacing = 20;
	protected readonly float cItemWidth;

	protected FLabel mTitleLabel;
	protected FLabel mDescriptionLabel;

	protected bool mIsFirstParagraph;
	protected bool mIsLastParagraph;

	
	/// <summary>
	/// The label widths are derived from size.x. The labels are created empty and then given their
	/// text. RefreshItemSize runs last so that ItemSize reflects the text heights the labels report
	/// at construction.
	/// </summary>
	public FAboutListItem(Vector2 size, string title, string description, bool isFirstParagraph, bool isLastParagraph) {
		cItemWidth = size.x;
		cTitleLabelWidth = size.x - cTitleBorder - cTitleBorder;
		cTextLabelWidth = size.x - cTextBorder - cTextBorder;
		
		mTitleLabel = new FLabel("DefaultStyle", string.Empty, 48);
		mTitleLabel.SetParent(this);
		mTitleLabel.Color = FColorNames.Get("UIEmphasis");
		mTitleLabel.JustificationX = FNode.Sides.Left;
		mTitleLabel.JustificationY = FNode.Sides.Top;
		mTitleLabel.Text = title;

		mDescriptionLabel = new FLabel("DefaultStyleLight", string.Empty, 36);
		mDescriptionLabel.SetParent(this);
		mDescriptionLabel.Color = Color.white;
		mDescriptionLabel.JustificationX = FNode.Sides.Left;
		mDescriptionLabel.JustificationY = FNode.Sides.Top;
		mDescriptionLabel.Wrap = true;
		mDescriptionLabel.Text = description;

		mIsFirstParagraph = isFirstParagraph;
		mIsLastParagraph = isLastParagraph;

		RefreshItemSize();
	}


	/// <summary>
	/// The parent collider passed in is ignored, so this item attaches nothing to it.
	/// </summary>
	public override void SetParentContainerCollider(FUICollider parentCollider) {}


	public override void Layout() {
		// The title is docked at the top, 15 down. The description is docked below the title, with
		// a further 15 gap, and wraps within cTextLabelWidth.
		mTitleLabel.DockInside(this, InnerDock.Top, cTitleLabelWidth, mTitleLabel.TextHeight, 0, -cTitleBorder);
		mDescriptionLabel.DockOutside(mTitleLabel, OuterDock.Bottom, cTextLabelWidth, mDescriptionLabel.TextHeight, 0, -cTitleBorder);
	}


	/// <summary>Refresh the height, which can change once at creation and once at layout.</summary>
	public void RefreshItemSize() {
		// Calculate parent item's adjusted size
		float titleHeight = 0;
		// Only the first paragraph counts its title. FPageAbout passes a null title to later
		// paragraphs, so their title label is empty.
		if (mIsFirstParagraph && !String.IsNullOrEmpty(mTitleLabel.Text)) {
			titleHeight = mTitleLabel.TextHeight;
		}
		
		float descriptionHeight = 0;
		if (!String.IsNullOrEmpty(mDescriptionLabel.Text)) {
			descriptionHeight = mDescriptionLabel.TextHeight;
		}
		
		// For example, a first and last paragraph with a title height of 60 and a description
		// height of 100 gives 60 + 15 + 100 + 20 = 195. A middle paragraph is just its description
		// height. A first paragraph with no title still adds the 15 border.
		float itemHeight = 0;
		if (mIsFirstParagraph) {
			itemHeight += titleHeight + cTitleBorder;
		}
		itemHeight += descriptionHeight;
		if (mIsLastParagraph) {
			itemHeight += cBetweenItemSpacing;
		}
		
		ItemSize = new Vector2(cItemWidth, itemHeight);
	}
}
