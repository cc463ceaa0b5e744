using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Brief: Page that allows the user to view the knowledge base.
/// </summary>
public class FPageKnowledgeBase : FUIPage
{
// Variables
	protected FUICollider mCollider;
	/// <summary>
	/// Parent of all dialog content; the page fades this node in and out, not the page itself.
	/// </summary>
	protected FNode mDialog;
	protected FSlicedSprite mBackground;
	protected FUITitleBar mTitleBar;
	protected FUIScrollListGrid mSectionScrollList;
	protected FUIScrollListGrid mArticleScrollList;

	protected List<ScrollButton> mSectionButtons;
	protected List<ScrollButton> mArticleButtons;
	protected ScrollButton mCurrentlyHighlightedButton;

	/// <summary>
	/// Articles loaded so far for the selected section; later pages are appended to this one
	/// object.
	/// </summary>
	protected Zendesk.ZendeskArticleDataRoot mZendeskArticleData;
	/// <summary>
	/// Handed over from the response callback under mArticleLock and consumed by HandleUpdate.
	/// </summary>
	protected Zendesk.ZendeskArticleDataRoot mNewArticleData;

	protected Zendesk.ZendeskSectionDataRoot mZendeskSectionData;
	/// <summary>
	/// Handed over from the response callback under mSectionLock and consumed by HandleUpdate.
	/// </summary>
	protected Zendesk.ZendeskSectionDataRoot mNewSectionData;

	/// <summary>
	/// Lower-cased locale of the pending section request, so the response can tell whether English
	/// was already tried.
	/// </summary>
	protected string mLastRequestedLocale;
	/// <summary>
	/// Section whose articles are wanted. Responses for any other id are dropped, and 0 means none
	/// is selected.
	/// </summary>
	protected long mLastRequestedSection;

	protected FSlicedSprite mSectionBackgroundSprite;
	protected FSlicedSprite mArticleBackgroundSprite;

	protected FLabel mArticleEmptyDisplay;
	protected FLabel mArticleDefaultDisplay;

	protected FNode mSectionLoadingDisplay;
	protected FUISpinner mSectionLoadingSpinner;
	protected FLabel mSectionLoadingLabel;

	protected FNode mArticleLoadingDisplay;
	protected FUISpinner mArticleLoadingSpinner;
	protected FLabel mArticleLoadingLabel;

	protected UnityEngine.Object mArticleLock = new UnityEngine.Object();
	protected UnityEngine.Object mSectionLock = new UnityEngine.Object();

	// Layout
	static protected readonly Vector2 cDialogSize = new Vector2(1670f, 900f);

	static protected readonly Vector2 cSectionScrollListSize = new Vector2(660f, 750f);
	static protected readonly Vector2 cSectionScrollListOffset = new Vector2(40f, -45f);
	/// <summary>
	/// The 32 taken off the width matches the scroll bar width, so 660 leaves 628 for each item.
	/// </summary>
	static protected readonly Vector2 cSectionScrollListItemSize = new Vector2(cSectionScrollListSize.x - 32f, 80f);
	static protected readonly Vector2 cSectionScrollBarDimensions = new Vector2(32f, cSectionScrollListSize.y);
	/// <summary>
	/// The label sits in the upper half of this box and the spinner just below its middle.
	/// </summary>
	static protected readonly Vector2 cSectionLoadingDisplaySize = new Vector2(500f, 500f);//When the scroll box is loading we want the whole thing to center in the box.
	static protected readonly Vector2 cSectionLoadingLabelSize = new Vector2(500f, 250f);

	static protected readonly Vector2 cArticleScrollListSize = new Vector2(920f, 750f);
	static protected readonly Vector2 cArticleScrollListOffset = new Vector2(-40f, -45f);
	static protected readonly Vector2 cArticleScrollListItemSize = new Vector2(cArticleScrollListSize.x - 32f, 120f);
	static protected readonly Vector2 cArticleScrollBarDimensions = new Vector2(32f, cArticleScrollListSize.y);
	static protected readonly Vector2 cArticleLoadingDisplaySize = new Vector2(500f, 500f);//When the scroll box is loading we want the whole thing to center in the box.
	static protected readonly Vector2 cArticleLoadingLabelSize = new Vector2(500f, 250f);
	static protected readonly Vector2 cSpinnerNodeDimensions = new Vector2(75f, 75f);

	/// <summary>
	/// Creates a new instance of <see cref="FPageKnowledgeBase"/>.
	/// </summary>
	public FPageKnowledgeBase(string name)
		: base(name)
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
		mTitleBar.SetTitle(FLoc.GetString(Name + ".TitleBar"));
		mTitleBar.SetCloseButton(CloseDialog);
		mTitleBar.SetParent(mDialog);

		// Dialog Draw Children
		mSectionBackgroundSprite = new FSlicedSprite("FrameLight3.png", -1f);
		mSectionBackgroundSprite.SetParent(mDialog);
		mArticleBackgroundSprite = new FSlicedSprite("FrameLight3.png", -1f);
		mArticleBackgroundSprite.SetParent(mDialog);

		// Initialize Scroll List
		mSectionScrollList = new FUIScrollListGrid(Name + ".SectionScrollList", FUIScrollListGrid.Orientations.Vertical, true);
		mSectionScrollList.UpdateSizes(cSectionScrollListSize, cSectionScrollListItemSize, cSectionScrollBarDimensions);
		mSectionScrollList.SetParent(mSectionBackgroundSprite); //Add Parents to the scroll list.

		mArticleScrollList = new FUIScrollListGrid(Name + ".ArticleScrollList", FUIScrollListGrid.Orientations.Vertical, true);
		mArticleScrollList.UpdateSizes(cArticleScrollListSize, cArticleScrollListItemSize, cArticleScrollBarDimensions);
		mArticleScrollList.SetParent(mArticleBackgroundSprite); //Add Parents to the scroll list.

		mSectionButtons = new List<ScrollButton>();
		mArticleButtons = new List<ScrollButton>();

		//Initialize article labels.
		mArticleEmptyDisplay = new FLabel(Name + ".ArticleEmpty", "DefaultStyleStroke", FLoc.GetString(Name + ".NoArticles"), 36f, true, true, false);
		mArticleEmptyDisplay.Visible = false;
		mArticleEmptyDisplay.Wrap = true;
		mArticleEmptyDisplay.SetParent(mArticleBackgroundSprite);

		mArticleDefaultDisplay = new FLabel(Name + ".ArticleDefault", "DefaultStyleStroke", FLoc.GetString(Name + ".ArticleDefault"), 36f, true, true, false);
		mArticleDefaultDisplay.Visible = false;
		mArticleDefaultDisplay.Wrap = true;
		mArticleDefaultDisplay.SetParent(mArticleBackgroundSprite);

		//Initialize Spinners and Loading Displays
		mArticleLoadingDisplay = new FNode(Name + ".ArticleLoading");
		mArticleLoadingDisplay.Visible = false;
		mArticleLoadingDisplay.SetParent(mArticleBackgroundSprite);
		mArticleLoadingLabel = new FLabel(Name + ".ArticleLoadingLabel", "DefaultStyleStroke", FLoc.GetString(Name + ".ArticleLoading"), 36f, true, true, false);
		mArticleLoadingLabel.Wrap = true;
		mArticleLoadingLabel.Justify(FNode.Sides.CenterX, FNode.Sides.Top);
		mArticleLoadingLabel.SetParent(mArticleLoadingDisplay);
		mArticleLoadingSpinner = new FUISpinner();
		mArticleLoadingSpinner.InitializeSpinner();
		mArticleLoadingSpinner.SetParent(mArticleLoadingDisplay);

		mSectionLoadingDisplay = new FNode(Name + ".SectionLoading");
		mSectionLoadingDisplay.Visible = false;
		mSectionLoadingDisplay.SetParent(mSectionBackgroundSprite);
		mSectionLoadingLabel = new FLabel(Name + ".SectionLoadingLabel", "DefaultStyleStroke", FLoc.GetString(Name + ".SectionLoading"), 36f, true, true, false);
		mSectionLoadingLabel.Wrap = true;
		mSectionLoadingLabel.Justify(FNode.Sides.CenterX, FNode.Sides.Top);
		mSectionLoadingLabel.SetParent(mSectionLoadingDisplay);
		mSectionLoadingSpinner = new FUISpinner();
		mSectionLoadingSpinner.InitializeSpinner();
		mSectionLoadingSpinner.SetParent(mSectionLoadingDisplay);

		// Define Transition Methods
		TransitionStyle = TransitionStyles.Fade;
	}

	/// <summary>
	/// Lays out the contents of the page.
	/// </summary>
	public override void LayoutPage()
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

		mSectionBackgroundSprite.DockInside(mDialog, InnerDock.Left, cSectionScrollListSize, cSectionScrollListOffset);
		mSectionScrollList.ExpandToFill(mSectionBackgroundSprite, 0f, -10f);

		mArticleBackgroundSprite.DockInside(mDialog, InnerDock.Right, cArticleScrollListSize, cArticleScrollListOffset);
		mArticleScrollList.ExpandToFill(mArticleBackgroundSprite, 0f, -10f);

		mArticleLoadingDisplay.DockInside(mArticleBackgroundSprite, InnerDock.Center, cArticleLoadingDisplaySize, Vector2.zero);
		// Raising the 250-high label by half its height puts its bottom edge at the box centre.
		mArticleLoadingLabel.DockInside(mArticleLoadingDisplay, InnerDock.Center, cArticleLoadingLabelSize, 0f, cArticleLoadingLabelSize.y / 2f);
		// Lowering the 75-high spinner by half its height puts its top edge at the box centre,
		// just under the label.
		mArticleLoadingSpinner.DockInside(mArticleLoadingDisplay, InnerDock.Center, cSpinnerNodeDimensions, 0f, -cSpinnerNodeDimensions.y / 2f);

		mSectionLoadingDisplay.DockInside(mSectionBackgroundSprite, InnerDock.Center, cSectionLoadingDisplaySize, Vector2.zero);
		mSectionLoadingLabel.DockInside(mSectionLoadingDisplay, InnerDock.Center, cSectionLoadingLabelSize, 0f, cSectionLoadingLabelSize.y / 2f);
		mSectionLoadingSpinner.DockInside(mSectionLoadingDisplay, InnerDock.Center, cSpinnerNodeDimensions, 0f, -cSpinnerNodeDimensions.y / 2f);

		MarkDirtyRecursive();
	}

	/// <summary>
	/// This is called when the page is attached to the hud's page stage.
	/// </summary>
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();

		// Runs before LayoutPage and the requests, so a reopened page never shows sections or
		// articles from the last visit.
		ClearAndPrepDisplay();

		LayoutPage();
		TransitionIn(mDialog);

		// Cleared so that a stale value cannot affect the English fallback check before the new
		// request sets it.
		mLastRequestedLocale = null;
		mSectionLoadingDisplay.Visible = true;
		// An empty system locale becomes "en-us" in GetZendeskSectionList.
		GetZendeskSectionList(FLoc.SystemLocale);
	}

	/// <summary>
	/// Called every frame by the HUD.
	/// </summary>
	protected override void HandleUpdate()
	{
		base.HandleUpdate();

		// Responses can arrive from outside the frame loop, so they are only stored there. The UI
		// is touched here, once per frame.
		if (mNewSectionData != null)
		{
			lock (mSectionLock)
			{
				mZendeskSectionData = mNewSectionData;
				mNewSectionData = null;
			}
			RefreshSectionUI();
		}

		// Each page of articles is merged here. Then the next page is requested, so the list fills
		// in over several frames.
		if (mNewArticleData != null)
		{
			lock (mArticleLock)
			{
				//If we have more data in the list, append it.
				if (mZendeskArticleData != null)
				{
					//Update next page and page number to latest page we've got.
					mZendeskArticleData.next_page = mNewArticleData.next_page;
					mZendeskArticleData.page = mNewArticleData.page;

					int oldLength = mZendeskArticleData.articles.Length;
					// For example, 10 articles held and 10 new gives 20, and the new ones are
					// copied in from index 10.
					int newLength = mNewArticleData.articles.Length + mZendeskArticleData.articles.Length;

					Array.Resize(ref mZendeskArticleData.articles, newLength);
					Array.Copy(mNewArticleData.articles, 0, mZendeskArticleData.articles, oldLength, mNewArticleData.articles.Length);
				}
				else
				{
					mZendeskArticleData = mNewArticleData;
				}
				mNewArticleData = null;
			}
			RefreshArticleUI();

			// Chains the paging: each merged page requests the one after it until the server
			// returns no next_page.
			if (!string.IsNullOrEmpty(mZendeskArticleData.next_page))
			{
				// The section id goes with the request so OnArticleResponse can drop pages for a
				// section the player has left.
				Zendesk.ZendeskHelper.RequestArticles(OnArticleResponse, mZendeskArticleData.next_page, mLastRequestedSection);
			}
		}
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
	/// Clears the display and prepares it for new content.
	/// </summary>
	protected void ClearAndPrepDisplay()
	{
		mZendeskArticleData = null;
		mZendeskSectionData = null;
		// Resetting to 0 lets the first click on any section load articles, because real section
		// ids are compared against it.
		mLastRequestedSection = 0;
		mSectionScrollList.RemoveItems(false);
		RefreshScrollList(mSectionScrollList);
		mArticleScrollList.RemoveItems(false);
		RefreshScrollList(mArticleScrollList);

		foreach (ScrollButton button in mSectionButtons)
		{
			button.mHighlight.Visible = false;
		}
	}

	/// <summary>
	/// This retrieves the list of sections in the given locale.
	/// </summary>
	/// <param name="localeToSearch">Locale to query for. If empty we will query for English.</param>
	void GetZendeskSectionList(string localeToSearch = "")
	{
		string locale = string.Empty;
		if (string.IsNullOrEmpty(localeToSearch))
		{
			locale = "en-us";
		}
		else
		{
			locale = localeToSearch;
		}
		// Lower-cased so the "en-us" comparison in OnSectionResponse matches whatever case the
		// system locale uses.
		locale = locale.ToLower();
		// Set before the request goes out, because OnSectionResponse reads it to decide on the
		// English fallback.
		mLastRequestedLocale = locale;
		Zendesk.ZendeskHelper.RequestSections(OnSectionResponse, locale);
	}

	/// <summary>
	/// Callback that is invoked when the user clicks an article button.
	/// </summary>
	/// <param name="articleData">Article that was clicked.</param>
	protected void OnArticleButtonClicked(Zendesk.ZendeskArticleData articleData)
	{
		FApp.HUD.PageKnowledgeBaseArticle.SetZendeskArticle(articleData);
		FApp.HUD.PushPage(FApp.HUD.PageKnowledgeBaseArticle, true, false);
	}

	/// <summary>
	/// Callback that is invoked when the user clicks a section button.
	/// </summary>
	/// <param name="sectionData">Zendesk section data about the clicked section.</param>
	/// <param name="button">The button object.</param>
	protected void OnSectionButtonClicked(Zendesk.ZendeskSectionData sectionData, ScrollButton button)
	{
		//Don't reload articles if we already have the ones for this section.
		if (sectionData.id == mLastRequestedSection)
		{
			return;
		}

		mArticleDefaultDisplay.Visible = false;
		mArticleEmptyDisplay.Visible = false;

		mArticleLoadingDisplay.Visible = true;
		mArticleScrollList.RemoveItems(false);
		RefreshScrollList(mArticleScrollList);
		// Nulled so HandleUpdate starts a fresh list instead of appending to the previous
		// section's articles.
		mZendeskArticleData = null;

		long sectionToLoad = sectionData.id;
		// Set before the request, so the first page's response passes the section check in
		// OnArticleResponse.
		mLastRequestedSection = sectionToLoad;
		HighlightButton(button);
		// Asks for page 1 with 10 articles per page. Further pages follow through next_page in
		// HandleUpdate.
		Zendesk.ZendeskHelper.RequestArticles(OnArticleResponse, sectionToLoad, sectionData.locale, 1, 10);
	}

	/// <summary>
	/// Allocates a new article button.
	/// </summary>
	/// <param name="stringId">String identifier.</param>
	/// <returns>A new <see cref="FUIButton"/> instance.</returns>
	public FUIButton AllocateArticleButton(string stringId)
	{
		FUIButton button = new FUIButton("Button_" + stringId);
		button.SetForegroundColor(FUI.Colors.UIBody);

		return button;
	}

	/// <summary>
	/// Allocates a new section button.
	/// </summary>
	/// <param name="stringId">String identifier.</param>
	/// <returns>A new <see cref="FUIButton"/> instance.</returns>
	FUIButton AllocateSectionButton(string stringId)
	{
		FUIButton button = new FUIButton("Button_" + stringId);
		button.SetForegroundColor(FUI.Colors.UIBody);

		return button;
	}

	/// <summary>
	/// Allocates a new section highlight node.
	/// </summary>
	/// <returns>A new <see cref="FNode"/> instance.</returns>
	FNode AllocateSectionHighlight()
	{
		return new FSlicedSprite("FrameLightBlue.png", -1f);
	}

	/// <summary>
	/// "Sets the text of a given button."
	/// </summary>
	/// <param name="button">Button to set text on.</param>
	/// <param name="buttonText">Text to display on button.</param>
	public void SetButtonText(FUIButton button, string buttonText)
	{
		button.SetText(buttonText, "DefaultStyleStroke", 36f, 14f);
		button.SetTextWrap(true);
	}

	/// <summary>
	/// Highlights a specified button.
	/// </summary>
	/// <param name="button">Button to highlight.</param>
	protected void HighlightButton(ScrollButton button)
	{
		if (mCurrentlyHighlightedButton != null)
		{
			mCurrentlyHighlightedButton.mHighlight.Visible = false;
		}

		mCurrentlyHighlightedButton = button;
		mCurrentlyHighlightedButton.mHighlight.Visible = true;
	}

	/// <summary>
	/// Resets the scroll list and all it's children.
	/// </summary>
	/// <param name="scrollList">Scroll list.</param>
	protected void RefreshScrollList(FUIScrollListGrid scrollList)
	{
		// Laid out twice. The items are refreshed in between and may change size, so the second
		// pass uses their new sizes.
		scrollList.LayoutListContents(true, false);
		scrollList.MarkDirtyRecursive();
		scrollList.ScrollToTop();
		foreach (FUIScrollListItem item in scrollList.ListItems)
		{
			item.Refresh();
			item.DisableRenderLayerSharingRecursive(true);
		}

		scrollList.LayoutListContents(true, false);
		scrollList.MarkDirtyRecursive();
		scrollList.ScrollToTop();
	}

	/// <summary>
	/// Updates the UI to render latest Zendesk knowledge base sections.
	/// </summary>
	void RefreshSectionUI()
	{
		if (mZendeskSectionData == null)
		{
			return;
		}
		mSectionLoadingDisplay.Visible = false;

		// Buttons are pooled and the pool only grows. Extra buttons from a longer earlier list
		// stay allocated but are not added.
		while (mSectionButtons.Count < mZendeskSectionData.sections.Length)
		{
			FUIButton newButton = AllocateSectionButton("Section" + mSectionButtons.Count);
			FNode newHighlight = AllocateSectionHighlight();
			FUIScrollListItemButton2 listNode = new FUIScrollListItemButton2(newButton);
			newHighlight.SetParent(newButton);
			newHighlight.ExpandToFill(newButton, 0f, 0f);
			newHighlight.Visible = false;
			mSectionButtons.Add(new ScrollButton() { mScrollItem = listNode, mButton = newButton, mHighlight = newHighlight });
		}

		mSectionScrollList.RemoveItems(false);
		for (int i = 0; i < mSectionButtons.Count; i++)
		{
			ScrollButton button = mSectionButtons[i];
			// Cleared on every button, used or not, so a reused button never fires a click handler
			// from an earlier list.
			button.mButton.ClearHandleRelease();

			if (i >= mZendeskSectionData.sections.Length)
			{
				continue;
			}

			// Declared inside the loop body, so each handler captures its own section rather than
			// the last one.
			Zendesk.ZendeskSectionData sectionData = mZendeskSectionData.sections[i];
			button.mButton.SetText(sectionData.name, "DefaultStyleStroke", 36f, 14f);
			button.mButton.SetTextWrap(true);
			button.mButton.AddHandleRelease((b, t) =>
			{
				OnSectionButtonClicked(sectionData, button);
			});
			mSectionScrollList.AddItem(button.mScrollItem);
		}

		RefreshScrollList(mSectionScrollList);

		// With no section chosen yet, the article side shows the prompt instead of staying blank.
		if (mZendeskArticleData == null)
		{
			mArticleDefaultDisplay.Visible = true;
		}
	}

	/// <summary>
	/// Updates the UI to render latest Zendesk knowledge base articles. Note: Articles are cleared between section changes.
	/// </summary>
	void RefreshArticleUI()
	{
		// A zero count means an empty section. This hides the spinner and shows the empty message
		// instead.
		if (mZendeskArticleData == null || mZendeskArticleData.count == 0)
		{
			mArticleEmptyDisplay.Visible = true;
			mArticleLoadingDisplay.Visible = false;
			return;
		}
		mArticleLoadingDisplay.Visible = false;
		// Same pooling as the section buttons. Article buttons get no highlight node.
		while (mArticleButtons.Count < mZendeskArticleData.articles.Length)
		{
			FUIButton newButton = AllocateArticleButton("Article" + mArticleButtons.Count);
			FUIScrollListItemButton2 listNode = new FUIScrollListItemButton2(newButton);
			mArticleButtons.Add(new ScrollButton() { mScrollItem = listNode, mButton = newButton });
		}

		mArticleScrollList.RemoveItems(false);
		for (int i = 0; i < mArticleButtons.Count; i++)
		{
			ScrollButton button = mArticleButtons[i];
			button.mButton.ClearHandleRelease();

			if (i >= mZendeskArticleData.articles.Length)
			{
				continue;
			}

			// Captured per iteration, so each button opens its own article.
			Zendesk.ZendeskArticleData articleData = mZendeskArticleData.articles[i];
			button.mButton.SetText(articleData.title, "DefaultStyleStroke", 36f, 14f);
			button.mButton.SetTextWrap(true);
			button.mButton.AddHandleRelease((b, t) =>
			{
				OnArticleButtonClicked(articleData);
			});
			mArticleScrollList.AddItem(button.mScrollItem);
		}

		RefreshScrollList(mArticleScrollList);
	}

	/// <summary>
	/// Called by zendesk helper when previously requested section data has been returned.
	/// </summary>
	/// <param name="data">Data.</param>
	/// <param name="didErrorOccur">If set to <c>true</c> did error occur.</param>
	void OnSectionResponse(Zendesk.ZendeskSectionDataRoot data, bool didErrorOccur)
	{
		// On error nothing is stored, so the loading display stays as it was.
		if (didErrorOccur)
		{
			return;
		}

		if (data != null)
		{
			//If section data for a locale didn't come back, then lets go and request the sections for English.  Yes, some sections don't have data for all locales.
			if (!mLastRequestedLocale.Equals("en-us") && data.count == 0)
			{
				GetZendeskSectionList("en-us");
				return;
			}
		}

		lock (mSectionLock)
		{
			mNewSectionData = data;
		}
	}

	/// <summary>
	/// Called by zendesk when our article data loads.
	/// </summary>
	/// <param name="dataRoot">Data.</param>
	/// <param name="sectionID">Section the articles were requested for.</param>
	/// <param name="didErrorOccur">If set to <c>true</c> did error occur.</param>
	void OnArticleResponse(Zendesk.ZendeskArticleDataRoot dataRoot, long sectionID, bool didErrorOccur)
	{
		if (didErrorOccur)
		{
			return;
		}

		//Ignore articles that were requested for OTHER sections because the player already jumped ahead.
		if (sectionID != mLastRequestedSection)
		{
			return;
		}

		lock (mArticleLock)
		{
			mNewArticleData = dataRoot;
		}
	}

	/// <summary>
	/// A button in one of the scroll lists, with its list item and optional highlight.
	/// </summary>
	protected class ScrollButton
	{
		public FUIScrollListItemButton2 mScrollItem;
		public FUIButton mButton;
		public FNode mHighlight;
	}
}
