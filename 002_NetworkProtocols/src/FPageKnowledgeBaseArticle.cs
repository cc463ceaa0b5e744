using UnityEngine;

/// <summary>
/// Brief: Page that allows the user to view a specific knowledge base article.
/// </summary>
public class FPageKnowledgeBaseArticle : FUIPage
{
	// Variables
	protected FUICollider mCollider;
	protected FNode mDialog;
	protected FSlicedSprite mBackground;
	protected FUITitleBar mTitleBar;
	protected FUIScrollListGrid mScrollNode;
	protected FKnowledgeBaseArticleScrollItem mLabelItem;
	protected FSlicedSprite mSlicedSpriteBackground;

	// Layout
	static protected readonly Vector2 cDialogSize = new Vector2(1000f, 800f);

	static protected readonly Vector2 cScrollViewSize = new Vector2(900f, 650f);
	static protected readonly Vector2 cScrollViewOffset = new Vector2(0f, 25f);

	/// <summary>
	/// Creates a new instance of <see cref="FPageKnowledgeBaseArticle"/>.
	/// </summary>
	public FPageKnowledgeBaseArticle(string n)
		: base(n)
	{
		// Base Page Setup
		Modal = true;
		SepiaUnder = true;

		// Collider
		// Creating our own collider, because the one supplied by Futile will cover the whole level.
		mCollider = new FUICollider("KnowledgeBaseCollider", false);
		mCollider.SetParent(this);

		// Dialog
		mDialog = new FNode("KnowledgeBaseDialog");
		mDialog.SetParent(this);

		mBackground = new FSlicedSprite("DialogBackground004.png", -1f);
		mBackground.SetParent(mDialog);
		mBackground.ExpandToFill(mDialog, 0f, 0f);

		mTitleBar = new FUITitleBar(Name + ".TitleBar");
		// Hidden until SetZendeskArticle supplies the article title.
		mTitleBar.ShowTitle(false, true);
		mTitleBar.SetCloseButton(CloseDialog);
		mTitleBar.SetParent(mDialog);

		// Dialog Draw Children
		mSlicedSpriteBackground = new FSlicedSprite("FrameLight3.png", -1f);
		mSlicedSpriteBackground.SetParent(mDialog);

		mScrollNode = new FUIScrollListGrid(Name + ".ScrollNode", FUIScrollListGrid.Orientations.Vertical, true);
		// Item size is zero because the single item sets its own size from its text height.
		mScrollNode.UpdateSizes(cScrollViewSize, Vector2.zero, new Vector2(32f, cScrollViewSize.y));
		mScrollNode.SetParent(mSlicedSpriteBackground);
		// One long item holds the whole article body, and the list scrolls it.
		mLabelItem = new FKnowledgeBaseArticleScrollItem(cScrollViewSize.x);
		mScrollNode.AddItem(mLabelItem);

		// Define Transition Methods
		TransitionStyle = TransitionStyles.Fade;
	}

	/// <summary>
	/// Lays out the contents of the page.
	/// </summary>
	override public void LayoutPage()
	{
		base.LayoutPage();

		// Layout the collider.
		mCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size, 0f, 0f);

		// Layout the dialog.
		mDialog.DockInside(this, InnerDock.Center, cDialogSize, 0f, 0f);

		Vector2 vTitleBarSize = new Vector2(cDialogSize.x, FUITitleBar.cDefaultHeight);

		// Relayout the title bar.
		mTitleBar.Layout(vTitleBarSize);
		mTitleBar.DockInside(mDialog, InnerDock.Top, vTitleBarSize, 0f, -mTitleBar.ExteriorMargin);

		mSlicedSpriteBackground.DockInside(mDialog, InnerDock.Bottom, cScrollViewSize, cScrollViewOffset);
		mScrollNode.ExpandToFill(mSlicedSpriteBackground, 0f, 0f);

		// Item sizes are refreshed before LayoutListContents so the list's scroll range matches
		// the current text height.
		foreach (FUIScrollListItem item in mScrollNode.ListItems)
		{
			FKnowledgeBaseArticleScrollItem kbItem = item as FKnowledgeBaseArticleScrollItem;
			if (kbItem != null)
			{
				kbItem.RefreshItemSize();
				kbItem.DisableRenderLayerSharingRecursive(true);
			}
		}
		mScrollNode.LayoutListContents(true, false);
		MarkDirtyRecursive();
		mScrollNode.ScrollToTop();
	}

	/// <summary>
	/// This is called when the page is attached to the hud's page stage.
	/// </summary>
	override public void HandleAddedToStage()
	{
		base.HandleAddedToStage();

		LayoutPage();
		TransitionIn(mDialog);
	}

	/// <summary>
	/// Closes the dialog.
	/// </summary>
	protected void CloseDialog()
	{
		FApp.SoundManager.PlaySoundSet("UIButtonClose");
		TransitionOut(mDialog);
	}

	/// <summary>
	/// Handles input.
	/// </summary>
	/// <returns>True if input has been handled, false otherwise.</returns>
	public override bool HandleInput()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			CloseDialog();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Sets the zendesk article data.
	/// </summary>
	/// <param name="data">Article to set.</param>
	public void SetZendeskArticle(Zendesk.ZendeskArticleData data)
	{
		if (mLabelItem != null)
		{
			// The body is wrapped in html tags before it reaches the label.
			mLabelItem.SetItemText(string.Format("<html>{0}</html>", data.body));
			// The item size is refreshed only in LayoutPage, which runs when the page is pushed
			// and added to the stage.
			mScrollNode.LayoutListContents(true, false);
			mScrollNode.MarkDirtyRecursive();
			mScrollNode.ScrollToTop();
		}

		if (mTitleBar != null)
		{
			mTitleBar.SetTitle(data.title);
			mTitleBar.SetTitleTextWrap(true);
			mTitleBar.ShowTitle(true, true);
		}
	}
}
