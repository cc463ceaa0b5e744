/* FPageAbout.cs
 *
 * Implements a modal dialog to show the about text.
 */
using System;
using System.Text;
using System.Xml;

using UnityEngine;


/// <summary>
/// Implements the "ABOUT" modal dialog.
/// </summary>
public class FPageAbout : FUIPage {

	protected readonly static Vector2 cDialogSize = new Vector2(1040, 840);
	protected readonly static Vector2 cScrollListSize = new Vector2(960, 680);
	protected readonly static Vector2 cScrollListOffset = new Vector2(0, 32);
	/// <summary>
	/// Items are 928 wide, which leaves the 32 of the 960 list width that is also passed as the
	/// third UpdateSizes argument. The 200 height is only the size handed to each FAboutListItem,
	/// and each item computes its own height.
	/// </summary>
	protected readonly static Vector2 cScrollListItemSize = new Vector2(cScrollListSize.x - 32, 200);
	
	protected FUICollider mCollider;

	protected FNode mDialog;
	protected FSlicedSprite mBackground;

	protected FUITitleBar mTitleBar;

	protected FUIScrollListGrid mScrollList;


	/// <summary>
	/// The constructor only builds the node tree and leaves the list empty. Items are loaded on the
	/// first HandleAddedToStage, and positions are set in LayoutPage.
	/// </summary>
	public FPageAbout(string name) : base(name) {
		Modal = true;
		SepiaUnder = true;
		
		// The collider is docked to the full screen size in LayoutPage.
		mCollider = new FUICollider("AboutCollider", false);
		mCollider.SetParent(this);
		
		mDialog = new FNode("AboutDialog");
		mDialog.SetParent(this);
		
		mBackground = new FSlicedSprite("DialogBackground004.png");
		mBackground.SetParent(mDialog);
		mBackground.ExpandToFill(mDialog);

		mTitleBar = new FUITitleBar(Name + ".TitleBar");
		mTitleBar.SetTitle(FLoc.GetString("About.Title"));
		mTitleBar.SetCloseButton(CloseDialog, true);
		mTitleBar.SetParent(mDialog);

		mScrollList = new FUIScrollListGrid("AboutScrollList", FUIScrollListGrid.Orientations.Vertical, true);
		mScrollList.UpdateSizes(cScrollListSize, cScrollListItemSize, new Vector2(32, cScrollListSize.y));
		mScrollList.SetParent(mDialog);

		TransitionStyle = TransitionStyles.Fade;
	}


	public override void LayoutPage() {
		base.LayoutPage();

		mCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size);
		mDialog.DockInside(this, InnerDock.Center, cDialogSize);
		
		Vector2 titleSize = new Vector2(cDialogSize.x, FUITitleBar.cDefaultHeight);
		mTitleBar.Layout(titleSize);
		mTitleBar.DockInside(mDialog, InnerDock.Top, titleSize, 0, -mTitleBar.ExteriorMargin);

		mScrollList.DockInside(mDialog, InnerDock.Bottom, cScrollListSize, cScrollListOffset);

		// Each item's height is recomputed after the docking above and before LayoutListContents.
		// This way the list positions items using their current text heights rather than the
		// heights from construction.
		for (int i = 0; i < mScrollList.NumberItems; ++i) {
			var baseScrollListItem = mScrollList.GetItem(i);
			var listItem = baseScrollListItem as FAboutListItem;
			if (listItem != null) {
				listItem.RefreshItemSize();
				listItem.DisableRenderLayerSharingRecursive();
			}
		}
		mScrollList.LayoutListContents(true);

		MarkDirtyRecursive();

		// Every layout resets the scroll position, so reopening the dialog starts at the top.
		mScrollList.ScrollToTop();
	}


	public override void HandleAddedToStage() {
		base.HandleAddedToStage();
		// The XML is parsed only while the list is empty. Later visits reuse the items built the
		// first time.
		if (mScrollList.NumberItems <= 0) {
			AddAboutItemsToList();
		}
		LayoutPage();
		TransitionIn(mDialog);
	}


	/// <summary>
	/// The close button and Escape both route here, so both play the same sound and fade out.
	/// </summary>
	protected void CloseDialog() {
		FApp.SoundManager.PlaySoundSet("UIButtonClose");
		TransitionOut(mDialog);
	}




	// Adds all matching xml data to the list
	private void AddAboutItemsToList() {
		// Any existing items are cleared first, so reloading cannot duplicate entries.
		mScrollList.RemoveItems(true);
		
		XmlElement root = FUtil.LoadXmlAsset("Data/TextNuggets");
		if (root != null) {
			foreach (XmlNode node in root.ChildNodes) {
				if (node.NodeType != XmlNodeType.Element)
					continue;
				
				XmlElement element = node as XmlElement;
				string category = element.GetAttrib("Category");
				if (String.IsNullOrEmpty(category))
					continue;
				
				// The category match ignores case, so "about" and "ABOUT" are both accepted.
				if (String.Compare(category, "About", StringComparison.OrdinalIgnoreCase) == 0) {
					string title = element.GetAttrib("Title");
					string locTitle = element.GetAttrib("LocTitle");
					// A literal Title attribute wins. LocTitle is looked up only when Title is not
					// valid, and Text/LocText work the same way.
					if (!title.Valid() && locTitle.Valid()) {
						title = FLoc.GetString(locTitle);
					}
					string text = element.GetAttrib("Text");
					string locText = element.GetAttrib("LocText");
					if (!text.Valid() && locText.Valid()) {
						text = FLoc.GetString(locText);
					}

					if (!String.IsNullOrEmpty(text)) {
						// Unescape turns escape sequences written inside the attribute, such as a
						// backslash followed by n, into real newline characters so that the split
						// below can find them.
						text = System.Text.RegularExpressions.Regex.Unescape(text);
					}
					// StringSplitOptions.None keeps empty entries, so "A\n\nB" yields three
					// paragraphs, the middle one empty. The empty paragraph still gets an item,
					// whose height comes only from the spacing rules.
					string[] paragrahs = text.Split(new string[]{"\r\n", "\n"}, StringSplitOptions.None);

					// Extract the about text from this section
					for (int i = 0; i < paragrahs.Length; ++i) {
						// With three paragraphs, i = 0 is first and i = 2 is last. A single
						// paragraph is both, so it gets the title border and the trailing spacing.
						bool isFirstParagraph = (i == 0);
						bool isLastParagraph = (i == paragrahs.Length - 1);
						FAboutListItem item = new FAboutListItem(cScrollListItemSize, title, paragrahs[i], isFirstParagraph, isLastParagraph);
						mScrollList.AddItem(item);
						// The title is nulled after the first item, so only the opening paragraph
						// of an entry shows it.
						title = null;
					}
				}
			}
		}

		mScrollList.LayoutListContents(true);
		mScrollList.MarkDirtyRecursive();
		mScrollList.ScrollToTop();
	}


	/// <summary>
	/// Returning true reports the Escape press as consumed. Any other input returns false.
	/// </summary>
	public override bool HandleInput() {
		if (Input.GetKeyDown(KeyCode.Escape)) {
			// Treat it like a press on the Close button
			CloseDialog();
			return true;
		}
		
		return false;
	}

}
