/*
 * A modal dialog for finding guilds by name, with a title bar and close button, an instruction
 * label, a text entry on a dark backing, and a search button. When added to the stage it lays
 * itself out, transitions in, focuses the entry and subscribes FoundGuildEvent to the guild
 * manager's found-guilds event; when removed it drops focus and unsubscribes. DoSearch, run from
 * the button or Return, sends a find request only for text of three or more characters. SetFocus
 * also sends a find request whenever focus leaves the entry. A failed response shows an error, and
 * a successful one closes the dialog. Tab cycles focus through mTabNodes, and Escape clears the
 * text before it closes the dialog.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FPageGuildSearch : FUIPage
{
	public static readonly Vector2 cDefaultSize = new Vector2(800, 600);
	public static readonly Vector2 cMargin = new Vector2(64, 96);
	public static readonly int cMaxTagLength = 3;
	
	protected FUICollider			mBackgroundCollider;
	protected FUICollider			mCollider;
	protected FNode					mDialog;
	protected FSlicedSprite			mBackground;
	protected FUITitleBar			mTitleBar;
	protected FLabel				mSearchLabel;
	protected FSlicedSprite			mSearchTextBackground;
	protected FTextEntry			mSearchEntry;
	protected FUIScrollListGrid		mGuildsList;
	
	protected FNode					mFocusNode;
	protected FUIButton				mSearchButton;
	
	protected Vector2				mSize = cDefaultSize;

	/// <summary>
	/// This placeholder is replaced in the constructor by the localized instructions.
	/// </summary>
	protected string				mNameLabelString = "_Search Name_";
	protected string				mGuildNameString = string.Empty;

	protected List<FNode>			mTabNodes = new List<FNode>();
	
	protected bool mCanCancel = true;
	
	public FPageGuildSearch()
	: base ("GuildCreate")
	{
		// Create the Background Collider
		mBackgroundCollider = new FUICollider(Name + ".BackgroundCollider", false);
		mBackgroundCollider.SetParent(this);
		// LayoutPage sizes this collider to the whole screen, so a press anywhere that reaches it
		// closes the dialog.
		mBackgroundCollider.AddSignalPress(HandleBackgroundCollider);
		
		// Create the Dialog Collider
		mCollider = new FUICollider(Name + ".DialogCollider", false);
		mCollider.SetParent(this);
		
		mDialog = new FNode("GuildDetailsDialog");
		mDialog.SetParent(this);
		mDialog.SepiaUnder = true;
		
		// Create the Background
		mBackground = new FSlicedSprite(Name + ".Background", "DialogBackground004.png", -1);
		mBackground.SetParent(mDialog);
		
		// Create the Title Bar
		mTitleBar = new FUITitleBar(Name + ".TitleBar");
		mTitleBar.SetTitle(FLoc.GetString("GuildSearch.Title"));
		mTitleBar.SetCloseButton(CloseDialog, true);
		mTitleBar.SetParent(mDialog);
		
		mNameLabelString = FLoc.GetString("GuildSearch.Instructions");
		
		mSearchLabel = new FLabel("DefaultStyleLight", mNameLabelString, 36f, true, true, false);
		mSearchLabel.JustificationX = FNode.Sides.Left;
		mSearchLabel.JustificationY = FNode.Sides.Bottom;
		mSearchLabel.SetParent(mDialog);
		
		// The list is not parented here; LayoutGuilds attaches it to the dialog when it first
		// fills it.
		mGuildsList = new FUIScrollListGrid("GuildsList", FUIScrollListGrid.Orientations.Vertical, true);
		
		// Create the text entry
		mSearchTextBackground = new FSlicedSprite("GuildNameTextBackground", "WhiteSquare.png", -1);
		mSearchTextBackground.Color = FColorNames.Get ("DarkGray");
		mSearchTextBackground.SetParent(mDialog);
		
		mSearchEntry = new FTextEntry("SearchEntry", "DefaultStyleLight", 48f, HorizSide.Left, VertSide.Bottom, 128, false, true);
		mSearchEntry.SetParent(mDialog);
		mSearchEntry.AddHandleWantFocus(HandleChildWantFocus);
		
		mSearchButton = new FUIButton("SearchButton");
		mSearchButton.SetBackground("SpindleButtonBlue.png");
		mSearchButton.NonFocusBackgroundSprite = "SpindleButtonBlue.png";
		mSearchButton.AddHandleRelease(HandleButtonSearch);
		
		string buttonText = FLoc.GetString("Guild.ButtonSearch", true);
		// If the localized lookup comes back empty, the raw key itself is shown as the button
		// text.
		string buttonTextToUse = string.IsNullOrEmpty(buttonText) ? "Guild.ButtonSearch" : buttonText;
		
		mSearchButton.SetText(buttonTextToUse, "DefaultStyleStroke", 36f, 14);
		
		// The button is a child of the background sprite and is docked to its centre, 32 up, in
		// LayoutPage.
		mSearchButton.SetParent(mBackground);
		
		// The search entry is the only tab node, so Tab cycling and HandleChildWantFocus only ever
		// move focus to it.
		mTabNodes.Add(mSearchEntry);
	}
	
	public override void LayoutPage()
	{
		base.LayoutPage();
		
		Vector2 titleSize = new Vector2(mSize.x, FUITitleBar.cDefaultHeight);
		
		mDialog.DockInside(this, InnerDock.Center, mSize);
		
		mBackground.DockInside(mDialog, InnerDock.Bottom, mSize);
		mBackgroundCollider.DockInside(mDialog, InnerDock.Center, Futile.Screen.Size);
		mCollider.DockInside(mDialog, InnerDock.Bottom, mSize);
		
		mTitleBar.Layout(titleSize);
		mTitleBar.DockInside(mDialog, InnerDock.Bottom, titleSize, 0f, -mTitleBar.ExteriorMargin);
		
		// The backing is 96 narrower than the title bar and as tall as it; at the default 800
		// width it is 704 wide.
		Vector2 searchTextBackgroundSize = new Vector2(titleSize.x - 96f, titleSize.y);
		
		mSearchTextBackground.DockOutside(mTitleBar, OuterDock.Bottom, searchTextBackgroundSize, 0f, -64f);	
		mSearchLabel.DockOutside(mSearchTextBackground, OuterDock.Top, searchTextBackgroundSize);
		if (FApp.IsOnPC())
		{
			// On PC, the entry gives up the backing's height plus 8 at the right, so at 704 wide
			// and height h it is 696 − h wide.
			mSearchEntry.DockInside(mSearchTextBackground, InnerDock.Left, searchTextBackgroundSize.x - searchTextBackgroundSize.y - 8f, searchTextBackgroundSize.y);
		}
		else
		{
			mSearchEntry.DockInside(mSearchTextBackground, InnerDock.Left, searchTextBackgroundSize.x, searchTextBackgroundSize.y);
		}
		
		Vector2 buttonSize = new Vector2(256f, 96f);
		
		mSearchButton.DockInside(mBackground, InnerDock.Center, buttonSize, 0f, 32f);
	}
	
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		
		LayoutPage();
		
		TransitionIn(mDialog);
		
		SetCanCancel(true);
		
		// Clearing mFocusNode first stops SetFocus from removing a stale node or sending a search
		// when the page is reopened.
		mFocusNode = null;
		if (mSearchEntry != null)
		{
			SetFocus(mSearchEntry);
		}
		
		FApp.GuildManager.AddFoundGuildsEvent(FoundGuildEvent);
	}
	
	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		// mFocusNode is not cleared here; HandleAddedToStage resets it the next time the page
		// opens.
		Futile.Instance.RemoveFocusNode(mFocusNode);
		
		FApp.GuildManager.RemoveFoundGuildsEvent(FoundGuildEvent);
	}
	
	protected void LayoutGuilds()
	{      
		Vector2 contentSize = new Vector2(600f, 350f);
		
		// Old items are removed first, so repeated calls rebuild the list instead of stacking
		// items.
		mGuildsList.RemoveItems(true);
		
		float scrollBarWidth = 60.0f;
		// Items are 540 wide (600 − 60), leaving room for the 32-wide scroll bar.
		Vector2 elementSize = new Vector2(contentSize.x - scrollBarWidth, 96.0f);
		Vector2 scrollBarSize = new Vector2(32.0f, contentSize.y);
		
		mGuildsList.UpdateSizes(contentSize, elementSize, scrollBarSize);
		mGuildsList.ItemMargin = new Vector2(0f, 8f);
		mGuildsList.SetParent(mDialog);
		mGuildsList.DockOutside(mSearchEntry, OuterDock.LeftAlignBottom, contentSize, 0, -100);
		
		// Create Guild List
		for (int i = 0; i < 15; ++i)
		{
			FGuildGuildItem guildItem = new FGuildGuildItem();
			guildItem.Layout();
			mGuildsList.AddItem(guildItem);
		}
		
		mGuildsList.LayoutListContents(true, false);
		mGuildsList.ScrollToTop();
	}
	
	public bool IsTextEntryOn()
	{
		// Reports only whether the page is on stage; it does not look at the entry's own state.
		return OnStage;
	}
	
	public void SetCanCancel(bool v)
	{
		mCanCancel = v;
		// The close button is shown or hidden to match, and HandleInput ignores Escape while
		// cancelling is off.
		mTitleBar.ShowCloseButton(v);
	}
	
	// ---------------------------------------------------------------------
	// HANDLERS
	// ---------------------------------------------------------------------
	protected void HandleButtonSearch(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		DoSearch();
	}
	
	protected void CloseDialog()
	{
		FApp.SoundManager.PlaySoundSet("UIButtonClose");
		TransitionOut(mDialog);
	}
	
	// ---------------------------------------------------------------------
	// HANDLERS
	// ---------------------------------------------------------------------
	public void HandleBackgroundCollider(FUICollider collider, FTouch touch)
	{
		CloseDialog();
	}
	
	protected void SetInitialFocus()
	{
		if (mSearchEntry != null)
		{
			SetFocus(mSearchEntry);
		}
	}
	
	protected void SetFocus(FNode node)
	{    
		if (mFocusNode != null)
		{
			// Moving focus away from the search entry, including to null, sends a find request
			// with the current text, without DoSearch's three-character check. The old node then
			// leaves Futile's focus before the new one joins.
			if (mFocusNode != node && mFocusNode == mSearchEntry)
			{
				FApp.GuildManager.SendFindGuildsByName(mSearchEntry.Text);
			}
			Futile.Instance.RemoveFocusNode(mFocusNode);
		}    
		
		mFocusNode = node;
		
		if (mFocusNode != null)
		{
			Futile.Instance.AddFocusNode(mFocusNode);
		}
	}
	
	protected int GetTabIndex(FNode node)
	{
		for (int i = 0; i < mTabNodes.Count; ++i)
		{
			if (mTabNodes[i] == node)
			{
				return i;
			}
		}
		// Returns -1 when the node is not a tab node, which includes null.
		return -1;
	}
	
	public override bool HandleInput()
	{
		if (Input.GetKeyDown(KeyCode.Tab))
		{
			int tabIndex = GetTabIndex(mFocusNode);
			
			// With nothing focused, Tab just restores the initial focus.
			if (tabIndex < 0)
			{
				SetInitialFocus();
				return true;
			}
			
			int indexIncrement = 1;
			int i = tabIndex + indexIncrement;
			
			// The scan stops once it comes back round to the start index. With the single search
			// entry: tabIndex 0, i = 1 wraps to 0, and the entry is refocused if it can gain
			// focus; otherwise i = (0 + 1 + 1) % 1 = 0 and the loop ends.
			while (i != tabIndex)
			{
				if (i >= mTabNodes.Count)
				{
					i = 0;
				}
				else if (i < 0)
				{
					i = mTabNodes.Count - 1;
				}
				
				if (mTabNodes[i].CanGainFocus())
				{
					SetFocus(mTabNodes[i]);
					return true;
				}
				
				i = (i + indexIncrement + mTabNodes.Count) % mTabNodes.Count;
			}
		}
		
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			// While cancelling is off, Escape is swallowed without any effect.
			if (!mCanCancel)
			{
				return true;
			}
			
			// With text present, the first Escape only clears it, and a second Escape closes the
			// dialog.
			if (mSearchEntry != null && !string.IsNullOrEmpty(mSearchEntry.Text))
			{
				FApp.SoundManager.PlaySoundSet("UIButton");
				mSearchEntry.SetText(string.Empty, false);
			}
			else
			{
				CloseDialog();
			}
			return true;
		}
		
		// Return is always consumed. It searches only when the entry has focus and is non-empty,
		// and DoSearch still enforces the three-character minimum.
		if (Input.GetKeyDown(KeyCode.Return))
		{
			FApp.SoundManager.PlaySoundSet("UIButton");
			if (mFocusNode == mSearchEntry)
			{
				if (!string.IsNullOrEmpty(mSearchEntry.Text))
				{
					DoSearch();
					return true;
				}
			}
			return true;
		}
		
		return false;
	}
	
	protected void HandleButtonResetTextEntry(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		// The click sound plays even when there is no text to clear.
		if (mSearchEntry != null && !string.IsNullOrEmpty(mSearchEntry.Text))
		{
			mSearchEntry.SetText(string.Empty, false);
		}
	}
	
	// ---------------------------------------------------------------------
	// HANDLERS
	// ---------------------------------------------------------------------
	public void HandleChildWantFocus(FNode childNode)
	{
		if (childNode == null)
		{
			return;
		}
		
		// Only registered tab nodes may take focus this way; any other node is ignored.
		if (!mTabNodes.Contains(childNode))
		{
			return;
		}
		
		SetFocus(childNode);
	}
	
	protected void DoSearch()
	{
		// Text shorter than three characters, such as "ab", shows a two-second error and sends
		// nothing.
		if(mSearchEntry.Text.Length < 3)
		{
			string invalidSize = FLoc.GetString("Guild.Search.SearchStringTooShort");
			FApp.HUD.PageGenericError.TurnOnError(invalidSize, true, 2f);
			return;
		}

		FApp.GuildManager.SendFindGuildsByName(mSearchEntry.Text);
	}
	
	protected void FoundGuildEvent(NetworkProtocols.ResponseFindGuilds response)
	{
		if(response.Status != NetworkProtocols.eGuildOperationStatus.Success)
		{
			// The error message uses the entry's current text, which may have changed since the
			// request was sent.
			string noGuildFound = FLoc.Format("Guild.Search.NoGuildFound", mSearchEntry.Text);
			FApp.HUD.PageGenericError.TurnOnError(noGuildFound, true, 2f);
		}
		else
		{
			CloseDialog();
		}
	}
	
	public void SearchEvent(bool success)
	{
		// The guild list is rebuilt only on success; a failure leaves it as it was.
		if (success)
		{
			LayoutGuilds();
		}
	}
}
