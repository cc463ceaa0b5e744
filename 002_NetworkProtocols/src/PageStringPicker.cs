/*
 * Implements a modal picker that lists string choices as rows in a vertical scroll grid, each with
 * a label, optional icon, details text and an optional "new" badge. FPageStringPicker stores
 * FPageStringPickerString records added through AddChoice. When the page is added to the stage,
 * FillEntries rebuilds one FStringPickerEntry per record, optionally preceded by a "Random" row
 * with index -1. Releasing a selectable row calls SelectEntry on the page, which sets
 * CurrentChoice, raises the choice-changed event and transitions out. Choices added after the page
 * reaches the stage appear only on the next fill.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FStringPickerEntry : FUIScrollListItem
{	
	protected FUICollider mCollider;
	protected FSlicedSprite mBackground;
	protected string mEntryName;
	protected FLabel mEntryLabel;
	protected FLabel mDetailsLabel;
	protected FSprite mIcon;
	protected FPageStringPicker mPageStringPickerParent;
	protected FLabel mNewLabel;

	protected int mIndex = -1;
	protected bool mSelectable = true;

	protected  Vector2 mDefaultIconSize = Vector2.zero;

	/// <summary>
	/// Unselectable rows get grey text even when current; otherwise the current choice uses the
	/// emphasis colour and the rest use the title colour.
	/// </summary>
	public FStringPickerEntry(FPageStringPicker parent, int index, string name, string visibleName, string details, string icon, Vector2 defaultIconSize, bool current, bool selectable, bool isNew)
	{
		mPageStringPickerParent = parent;
		mIndex = index;
		mEntryName = name;
		mSelectable = selectable;

		// Row size is read from the page once, at construction, so changing EntrySize later
		// affects only rows built afterward.
		ItemSize = mPageStringPickerParent.EntrySize;
		mDefaultIconSize = defaultIconSize;
		
		mCollider = new FUICollider("StringPicker." + index + ".Collider");
		mCollider.SetParent(this);
		mCollider.AddSignalRelease(HandleRelease);	
		mCollider.ExpandToFill(this);
		
		mBackground = new FSlicedSprite("StringPicker." + index + ".Background", "DialogBackground001.png", -1);
		mBackground.SetParent(this);
		
		// The icon sprite exists only when a name is given and the atlas holds it; otherwise mIcon
		// stays null and layout takes the no-icon branch.
		if(!string.IsNullOrEmpty(icon) && Futile.AtlasManager.GetElementWithName(icon) != null)
		{
			mIcon = new FSprite();
			mIcon.Name = "StringPicker." + index + ".Icon";
			mIcon.SetParent(this);
			mIcon.SetSprite(icon);
		}
		
		mEntryLabel = new FLabel("StringPicker." + index + ".EntryLabel", "DefaultStyleLight", string.Empty, 36.0f, false, true, false);
		mEntryLabel.SetParent(this);
		if(!mSelectable) mEntryLabel.Color = Color.grey;
		else if (current) mEntryLabel.Color = FUI.Colors.UIEmphasis;
		else mEntryLabel.Color = FUI.Colors.UITitle;
		
		mEntryLabel.Text = visibleName;
		mEntryLabel.ShrinkToFitContainer();

		if(isNew)
		{
			mNewLabel = FApp.HUD.AllocateNewLabel("StringPicker." + index + ".NewLabel");
			mNewLabel.SetParent(this);
		}
		
		// A null details string becomes empty, so the label never receives null text.
		string detailsText = string.IsNullOrEmpty(details) ? string.Empty : details;
		mDetailsLabel = new FLabel("StringPicker." + index + ".Details", "DefaultStyleLight", detailsText, 24.0f, false, true, false);
		mDetailsLabel.SetParent(this);
		mDetailsLabel.Wrap = true;
		if(!mSelectable) mDetailsLabel.Color = Color.grey;
		else if (current) mDetailsLabel.Color = FUI.Colors.UIEmphasis;
		else mDetailsLabel.Color = FUI.Colors.UITitle;
	}
	
	/// <summary>
	/// Besides forwarding the container collider, this method positions the icon and labels; Layout
	/// itself only docks the background.
	/// </summary>
	public override void SetParentContainerCollider(FUICollider parentCollider)
	{
		if(mCollider != null)
		{
			mCollider.SetParentContainerCollider(parentCollider);
		}
		if(mIcon != null)
		{
			// The icon is a square 8 units shorter than the row, shrunk on its shorter side to
			// keep the default aspect. For a 160-high row and a 256x128 default, that gives
			// 152x76.
			Vector2 iconSize = new Vector2(mPageStringPickerParent.EntrySize.y - 8.0f, mPageStringPickerParent.EntrySize.y - 8.0f);

			if(mDefaultIconSize.x != mDefaultIconSize.y)
			{
				if(mDefaultIconSize.x > mDefaultIconSize.y)
				{
					iconSize.y *= mDefaultIconSize.y / mDefaultIconSize.x;
				}
				else
				{
					iconSize.x *= mDefaultIconSize.x / mDefaultIconSize.y;
				}
			}
			mIcon.DockInside(this,InnerDock.Left, iconSize, 2.0f * mPageStringPickerParent.EntryMargin.x, 0);
            
			// The title is docked first in a fixed 48-high band, then docked again below using its
			// measured TextHeight.
			mEntryLabel.DockCustom(mIcon,HorizSide.Right, mPageStringPickerParent.EntryMargin.x,this,HorizSide.Right, -mPageStringPickerParent.EntryMargin.x,
								    mBackground, VertSide.Top, -mPageStringPickerParent.EntryMargin.y, mBackground, VertSide.Top, -48 - mPageStringPickerParent.EntryMargin.y);
			
			mEntryLabel.DockCustom(mIcon,HorizSide.Right, mPageStringPickerParent.EntryMargin.x,this,HorizSide.Right, -mPageStringPickerParent.EntryMargin.x,
									mBackground, VertSide.Top, -mPageStringPickerParent.EntryMargin.y, mBackground, VertSide.Top, -mEntryLabel.TextHeight - mPageStringPickerParent.EntryMargin.y);
			// Wrapping width for details is the row width minus the icon width and two margins.
			mDetailsLabel.TextParams.ClipWidth = mPageStringPickerParent.EntrySize.x - mIcon.Width - (2.0f * mPageStringPickerParent.EntryMargin.x);

			// Details fill the space from the title's bottom edge down to the row's bottom, offset
			// by the vertical margin.
			mDetailsLabel.DockCustom(mIcon,HorizSide.Right, mPageStringPickerParent.EntryMargin.x, this, HorizSide.Right, -mPageStringPickerParent.EntryMargin.x, 
									mEntryLabel, VertSide.Bottom, 0, this, VertSide.Bottom, mPageStringPickerParent.EntryMargin.y);
		}
		else
		{
			mEntryLabel.DockCustom(this, HorizSide.Left, mPageStringPickerParent.EntryMargin.x, this, HorizSide.Right, -mPageStringPickerParent.EntryMargin.x, 
                                   mBackground, VertSide.Top, -mPageStringPickerParent.EntryMargin.y, mBackground, VertSide.Top, -48 - mPageStringPickerParent.EntryMargin.y);
			
			mEntryLabel.DockCustom(this, HorizSide.Left, mPageStringPickerParent.EntryMargin.x, this, HorizSide.Right, -mPageStringPickerParent.EntryMargin.x, 
									mBackground, VertSide.Top, -mPageStringPickerParent.EntryMargin.y, mBackground, VertSide.Top, -mEntryLabel.TextHeight - mPageStringPickerParent.EntryMargin.y);

			mDetailsLabel.DockCustom(this, HorizSide.Left, mPageStringPickerParent.EntryMargin.x, this, HorizSide.Right, -mPageStringPickerParent.EntryMargin.x, 
									mEntryLabel, VertSide.Bottom, 0, this, VertSide.Bottom, mPageStringPickerParent.EntryMargin.y);
		}
		if(mNewLabel != null)
		{
			// The "new" badge docks into the row's top-right corner, sized to full row width and
			// half its height.
			mNewLabel.DockInside(this, InnerDock.TopRight, ItemSize.x, ItemSize.y / 2.0f);
		}
	}
	
	public override void Layout()
	{
		// The background is 8 units shorter than the row, leaving a gap between stacked rows.
		mBackground.DockInside(this, InnerDock.Center, mPageStringPickerParent.EntrySize.x, mPageStringPickerParent.EntrySize.y - 8.0f);
	}
	
	// HandleRelease()
	//
	// This function handles the user finger-up'ing
	// over this object without dragging it off.	
	protected void HandleRelease(FUICollider collider, FTouch touch)
	{
		// Releases on unselectable rows are ignored, so SelectEntry is only reached for selectable
		// rows.
		if(mPageStringPickerParent != null && mSelectable)
		{
			mPageStringPickerParent.SelectEntry(mIndex, mEntryName);
		}
	}
}

/// <summary>
/// Plain record for one choice: Name is the value reported back on selection, and VisibleName is
/// the row's shown title.
/// </summary>
public class FPageStringPickerString
{
	public string Name;
	public string VisibleName;  // the name that is display through the UI
	public string Details;  
	public string Icon;
	public Vector2 DefaultIconSize;
	public bool Selectable;
	public bool IsNew;

	public FPageStringPickerString(string n, string v, string d, string icon, Vector2 defaultIconSize, bool selectable, bool isNew)
	{
		Name = n;
		VisibleName = v;
		Details = d;
		Icon = icon;
		DefaultIconSize = defaultIconSize;
		Selectable = selectable;
		IsNew = isNew;
	}
}

public class FPageStringPicker : FUIPage
{
	/// <summary>
	/// Static, so every picker shares the 640x544 scroll area.
	/// </summary>
	protected static Vector2 mScrollSize = new Vector2(640f, 544f);
	
	protected FUICollider mBackground;
	protected FNode mDialog;
	protected FSlicedSprite mDialogBackground;
	protected FUIScrollListGrid mEntryList;
	protected FUITitleBar mTitleBar;
	protected FLabel mEmptyLabel;
	
	protected Vector2 mDialogSize = Vector2.zero;
	protected List<FStringPickerEntry> mEntries = new List<FStringPickerEntry>();
	/// <summary>
	/// Becomes CurrentChoice whenever the selected index is outside mChoices, which includes the
	/// Random row at -1.
	/// </summary>
	protected string mDefaultChoice = "Random";
	protected bool mAddRandomChoice = true;
	protected string mCurrentChoice = string.Empty;
	protected List<FPageStringPickerString> mChoices = new List<FPageStringPickerString>();
	
	/// <summary>
	/// Rows are the scroll width minus 32 (608) wide and 160 high.
	/// </summary>
	protected Vector2 mEntrySize = new Vector2(mScrollSize.x-32f, 160f);
    protected Vector2 mEntryMargin = new Vector2(12.0f, 8.0f);

	public FPageStringPicker(string name) : base(name)
	{
		// Overrides for default settings
		TransitionDialogInEaseType = GoEaseType.SineOut;
		TransitionDialogOutEaseType = GoEaseType.BackIn;
		TransitionDialogInTime = 0.25f;
		TransitionDialogOutTime = 0.15f;
		TransitionFadeInTime = 0.1f;
		TransitionFadeOutTime = 0.1f;
		TransitionStyle = TransitionStyles.ScalePosition;
		
		Modal = true;
		SepiaUnder = true;
		
		mBackground = new FUICollider("StringPickerBackground");
		mBackground.SetParent(this);
		
		mDialog = new FNode("StringPickerDialog");
		mDialog.SetParent(this);
		
		mDialogBackground = new FSlicedSprite("DialogBackground004.png", -1);
		mDialogBackground.SetParent(mDialog);
		
		mTitleBar = new FUITitleBar(Name + ".TitleBar");
		mTitleBar.SetCloseButton(CloseDialog);
		mTitleBar.SetParent(mDialog);
		
		mEmptyLabel = new FLabel("DefaultStyle", string.Empty, 48f, true, true, false);
		mEmptyLabel.SetParent(mDialog);
		mEmptyLabel.ClipAndWrap();
		
		mEntryList = new FUIScrollListGrid("StringPickerEntryList", FUIScrollListGrid.Orientations.Vertical, true);
		mEntryList.UpdateSizes(mScrollSize, mEntrySize, new Vector2(32, mScrollSize.y));
		mEntryList.SetParent(mDialog);
	}
	
	// Accessors
	
	public Vector2 ScrollSize
	{
		get { return mScrollSize; }	
	}
	
	public Vector2 EntrySize
    {
        get { return mEntrySize; }
        set { mEntrySize = value; }
	}

  	public Vector2 EntryMargin
    {
        get { return mEntryMargin; }
        set { mEntryMargin = value; }
    }

	public bool AddRandomChoice
	{
		get { return mAddRandomChoice; }
		set { mAddRandomChoice = value; }
	}
	
	public string DefaultChoice
	{
		get { return mDefaultChoice; }
		set { mDefaultChoice = value; }
	}
	
	public string CurrentChoice
	{
		get { return mCurrentChoice; }
		set { mCurrentChoice = value; }
	}
	
	public void SetTitle(string title)
	{
		mTitleBar.Title = title;		
	}
	
	public override void LayoutPage()
	{
		base.LayoutPage();
		
		mBackground.SetSize(Futile.Screen.Size);
		mBackground.DockInside(this, InnerDock.Center, Futile.Screen.Size);
		
		// The dialog is 800 wide and fills the screen height minus 200.
		mDialogSize = new Vector2(800.0f, Futile.Screen.Height - 200f);
		mDialog.DockInside(this, InnerDock.Center, mDialogSize);
		
		mDialogBackground.DockInside(mDialog, InnerDock.Center, mDialogSize);
		
		Vector2 titleBarSize = new Vector2(mDialogSize.x, FUITitleBar.cDefaultHeight);
		mTitleBar.Layout(titleBarSize);
		mTitleBar.DockInside(mDialog, InnerDock.Top, titleBarSize, 0, -mTitleBar.ExteriorMargin);

		mEmptyLabel.Color = FUI.Colors.UITitle;
		mEmptyLabel.DockOutside(mTitleBar, OuterDock.Bottom, 480f, 300f, 0f, -32f);
		
		mEntryList.AddSignalDeselect(HandleDeselect, mEntrySize.x * 0.5f);
		// The list is inset 32 from each side, 160 from the top (below the title area) and 64 from
		// the bottom.
		mEntryList.DockCustom(mDialog, HorizSide.Left, 32, mDialog, HorizSide.Right, -32, mDialog, VertSide.Top, -160, mDialog, VertSide.Bottom, 64);
		
		mEntryList.LayoutListContents(true);
		mEntryList.MarkDirtyRecursive();
		mEntryList.ScrollToTop();
	}
	
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		// Rows are rebuilt every time the page is added to the stage, so they reflect the choices
		// and CurrentChoice at that moment.
		FillEntries();
		mEntryList.ScrollToTop();

		// Do a grow-into-place transition for the whole dialog.
		TransitionIn(mDialog);

		// The empty-state label is detached on every arrival; AddEmptyLabel must be called after
		// this to show it.
		if(mEmptyLabel != null)
		{
			mEmptyLabel.Unparent();
		}
	}
	
	// Protected functions
	
	protected void FillEntries()
	{
		// Both the tracking list and the scroll list are emptied, so repeated fills don't
		// duplicate rows.
		mEntries.Clear();
		mEntryList.RemoveItems();
		FStringPickerEntry entry = null;
	
		if(mAddRandomChoice)
		{
			// The Random row uses index -1, so selecting it yields mDefaultChoice; it is marked
			// current when CurrentChoice equals "Random".
			entry = new FStringPickerEntry(  this, -1, "Random", FLoc.GetString("Map.Random.VisibleName"), FLoc.GetString("Map.Random.Details"), string.Empty, 
											 new Vector2(128,128), "Random"== mCurrentChoice, true, false );
			mEntryList.AddItem(entry);
			entry.DockInside(mEntryList, InnerDock.Center, mEntrySize);
			mEntries.Add(entry);
		}

		for(int i = 0; i < mChoices.Count; i++)
		{
			// Row indices equal positions in mChoices, which is how SelectEntry maps a row back to
			// its record.
			entry = new FStringPickerEntry(this, i, mChoices[i].Name, mChoices[i].VisibleName, mChoices[i].Details, mChoices[i].Icon, 
										   mChoices[i].DefaultIconSize, mChoices[i].Name == mCurrentChoice, mChoices[i].Selectable, mChoices[i].IsNew);
			mEntryList.AddItem(entry);
			entry.DockInside(mEntryList, InnerDock.Center, mEntrySize);
			mEntries.Add(entry);
		}
		
		mEntryList.LayoutListContents(true);
		mEntryList.MarkDirtyRecursive();
		// Scroll to the beginning of the list
		mEntryList.ScrollToTop();
	}
	
	protected void CloseDialog()
	{
		FApp.SoundManager.PlaySoundSet("UIButtonClose");
		TransitionOut(mDialog);
	}
	
	protected void HandleDeselect()
	{
	}
	
	public override bool HandleInput()
	{
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			CloseDialog();
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// CurrentChoice resets to the default first, then takes the record's Name for a valid index,
	/// e.g. index 2 holding "Forest" gives "Forest". An unselectable index returns after the reset
	/// without raising the event or closing.
	/// </summary>
	public void SelectEntry(int slotIndex, string name)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		mCurrentChoice = mDefaultChoice;
		
		if(slotIndex >= 0 && slotIndex < mChoices.Count)
		{
			if(!mChoices[slotIndex].Selectable)
			{
				return;
			}
			mCurrentChoice = mChoices[slotIndex].Name;
		}
		
		if(mChoiceChangedEvent != null)
		{
			mChoiceChangedEvent(mCurrentChoice);
		}
		
		TransitionOut(mDialog);
	}
	
	protected event Action<string> mChoiceChangedEvent;
	
	public void AddChoiceChangedEvent(Action<string> d)
	{
		// Removing before adding keeps a delegate registered only once, even when it is passed in
		// repeatedly.
		mChoiceChangedEvent -= d;
		mChoiceChangedEvent += d;
	}

	public void ClearChoices()
	{
		mChoices.Clear();
	}

	/// <summary>
	/// Uses a 128x128 default icon size, which keeps the icon square.
	/// </summary>
	public void AddChoice(string name, string visibleName, string details, string icon, bool selectable = true, bool isNew = false)
	{
		mChoices.Add( new FPageStringPickerString(name, visibleName, details, icon, new Vector2(128,128), selectable, isNew));
	}
	
	public void AddChoice(string name, string visibleName, string details, string icon, Vector2 defaultIconSize, bool selectable, bool isNew)
	{
		mChoices.Add( new FPageStringPickerString(name, visibleName, details, icon, defaultIconSize, selectable, isNew));
	}

	/// <summary>
	/// Sets the text and re-attaches the label to the dialog, undoing the detach done in
	/// HandleAddedToStage.
	/// </summary>
	public void AddEmptyLabel(string text)
	{
		if(mEmptyLabel != null)
		{
			mEmptyLabel.Text = text;
			mEmptyLabel.SetParent(mDialog);
		}
	}
}
