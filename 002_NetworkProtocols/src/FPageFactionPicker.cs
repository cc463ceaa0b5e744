/*
 * Shows a modal dialog for picking a faction, with a full-screen collider behind it, a title bar
 * with a close button and a scrolling grid of entries. The constructor builds the node tree once.
 * LayoutPage sizes the tree from the screen height. Being added to the stage rebuilds the entries
 * and then plays the scale-in transition. Picks reach the handlers registered through
 * AddChoiceChangedEvent. A click on any entry, the close button or Escape plays the close sound
 * and transitions the dialog out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TangoSim;

//
// FPageFactionPicker
//
public class FPageFactionPicker : FUIPage
{
	//
	// Callbacks
	//
	protected event Action<int> mChoiceChangedEvent;
	
	//
	// Protected (sort of) Member Data
	//
	protected FUICollider mBackground;
	protected FNode mDialog;
	protected FSlicedSprite mDialogBackground;
	protected FUITitleBar mTitleBar;
	protected FUIScrollListGrid mFactionList;
	/// <summary>
	/// Read in the constructor and in LayoutPage; while false, the grid gets no scrollbar and no
	/// width is reserved for one.
	/// </summary>
	protected bool mShowScrollbar;
	
	protected Vector2 mDialogSize = Vector2.zero;
	
	protected List<FFactionEntry> mListEntries = new List<FFactionEntry>();
	
	public FPageFactionPicker(string name) : base(name)
	{
		TransitionDialogInEaseType = GoEaseType.BackOut;
		TransitionDialogOutEaseType = GoEaseType.QuadIn;
		TransitionDialogInTime = 0.25f;
		TransitionDialogOutTime = 0.15f;
		TransitionFadeInTime = 0.1f;
		TransitionFadeOutTime = 0.1f;
		
		TransitionStyle = TransitionStyles.ScalePosition;

		Modal = true;
		SepiaUnder = true;
		
		mBackground = new FUICollider(Name + ".Collider", false);
		mBackground.SetParent(this);
		
		mDialog = new FNode(Name + ".Dialog");
		mDialog.SetParent(this);
		
		mDialogBackground = new FSlicedSprite(Name + ".DialogBackground", "DialogBackground004.png");
		mDialogBackground.SetParent(mDialog);

		mTitleBar = new FUITitleBar(Name + ".TitleBar");
		mTitleBar.SetTitle(FLoc.GetString("FactionPicker.TitlePregame"));
		mTitleBar.SetCloseButton(new Action(CloseDialog), true);
		mTitleBar.SetParent(mDialog);
		
		mFactionList = new FUIScrollListGrid(Name + ".FactionList", FUIScrollListGrid.Orientations.Vertical, mShowScrollbar);
		mFactionList.ItemInitPositionOffset = new Vector2(32.0f, 0.0f);
		mFactionList.ItemMargin = new Vector2(0.0f, 32.0f);
		mFactionList.SetParent(mDialog);
		mFactionList.ClipToExtents = true;
	}
	
	/// <summary>
	/// Recursively perform layout operations on this node and its chidren
	/// </summary>
	public override void LayoutPage()
	{		
		base.LayoutPage();

		float dialogMarginX = 16.0f;

		// The dialog is a fixed 512 wide and 200 shorter than the screen, so a 1080-high screen
		// gives 512 by 880.
		Vector2 dialogSize		= new Vector2(512.0f, Futile.Screen.Height - 200.0f);
		
		Vector2 titleBarSize	= new Vector2(dialogSize.x, FUITitleBar.cDefaultHeight);
		// The width loses a 16 margin on each side, so 512 gives 480. The height loses the title
		// bar, its exterior margin and three 16 margins.
		Vector2 gridSize		= new Vector2(dialogSize.x - dialogMarginX * 2.0f, // const for background 
												dialogSize.y - dialogMarginX - titleBarSize.y - mTitleBar.ExteriorMargin - (dialogMarginX * 2));
		
		Vector2 scrollbarSize	= new Vector2(32.0f, gridSize.y);
		if(mShowScrollbar == false)
		{
			scrollbarSize.x = 0.0f;
		}
		
		// Items are 128 high and 64 narrower than the grid minus any scrollbar width; with no
		// scrollbar, a 480 grid gives 416-wide items.
		Vector2 itemSize		= new Vector2(gridSize.x - scrollbarSize.x - 64.0f, 128.0f);
		
		//do layout calcs
		mBackground.SetSize(Futile.Screen.Size);
		mBackground.DockInside(this, InnerDock.Center, Futile.Screen.Size);
		
		mDialog.DockInside(this, InnerDock.Center, dialogSize);
		mDialogBackground.DockInside(mDialog, InnerDock.Center, dialogSize);
		
		mTitleBar.Layout(titleBarSize);
		mTitleBar.DockInside(mDialog, InnerDock.Top, titleBarSize, 0.0f, -mTitleBar.ExteriorMargin);
		
		mFactionList.DockInside(mDialog, InnerDock.Bottom, gridSize, 0.0f, 16.0f);
		mFactionList.UpdateSizes(gridSize, itemSize, scrollbarSize);
	}
	
	/// <summary>
	/// Called when being added to the stage.
	/// </summary>
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();	
		
		// Entries are rebuilt each time the page is shown, so faction data is read fresh at every
		// showing.
		FillEntries();
		
		TransitionIn(mDialog);
	}
	
	protected void FillEntries()
	{
		// The grid and the local list are both emptied first, so repeated showings do not
		// duplicate entries.
		mFactionList.RemoveItems(false);
		mListEntries.Clear();
		
		//push back noFaction bc we wont get it from game initially..
		mListEntries.Add(new FFactionEntry(0));
		
		for(int i = 0; i < FSimFactionManager.NumberFactions; i++)
		{		
			FSimFaction faction = FSimFactionManager.GetFactionByIndex(i);		
			// Null slots and neutral factions are skipped; the rest follow entry 0 in manager
			// index order, keyed by DBID.
			if(faction != null && faction.Neutral == false)
			{
				FFactionEntry factionEntry = new FFactionEntry(faction.DBID);
				mListEntries.Add(factionEntry);
			}
		}
		
		foreach(FFactionEntry entry in mListEntries)
		{
			entry.AddClickEvent(()=>{ CloseDialog(); });
			// This passes the delegate value current at this moment. Handlers registered later
			// reach these entries only at the next FillEntries, so register them before the page
			// is added to the stage.
			entry.AddPickEvent(mChoiceChangedEvent);			
			mFactionList.AddItem(entry);
		}
		
		mFactionList.LayoutListContents(true, false);			
		
		mFactionList.ScrollToTop();
	}

	protected void CloseDialog()
	{
		FApp.SoundManager.PlaySoundSet("UIButtonClose");
		TransitionOut(mDialog);
	}
	
	protected void HandleDeselect()
	{
	}

	/// <summary>
	/// Closes the dialog when Escape is pressed.
	/// </summary>
	public override bool HandleInput()
	{
		// Returns true only for an Escape press this frame, after closing; every other input
		// returns false.
		if(Input.GetKeyDown(KeyCode.Escape) == true)
		{
			CloseDialog();
			
			return true;
		}
		
		return false;
	}
	
	public void AddChoiceChangedEvent(Action<int> d)
	{
		// Removing before adding keeps a handler from being attached twice when it is registered
		// more than once.
		mChoiceChangedEvent -= d;
		mChoiceChangedEvent += d;
	}
}
