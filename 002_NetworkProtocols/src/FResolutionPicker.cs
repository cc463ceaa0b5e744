/*
 * Shows a modal dialog that lists every entry of Screen.resolutions, highest index first, with the
 * one matching the player's stored settings drawn in white. Releasing on a row calls the page's
 * SelectResolution, which raises the resolution-changed event and closes the dialog. While the
 * page is on stage, its own ChangeResolution is subscribed to that event: it stores the choice in
 * player data, rebuilds the list so the white row moves, and applies the video mode. The dialog
 * and scroll heights are recomputed from the screen height on every layout.
 */
using System;
using UnityEngine;

/// <summary>
/// One row in the picker; it keeps the resolution's index in Screen.resolutions and hands both back
/// to its parent page on release.
/// </summary>
public class FResolutionPickerEntry : FUIScrollListItem
{
	protected FUICollider mCollider = null;
	protected FSlicedSprite mBackground = null;
	protected UnityEngine.Resolution mResolution = new UnityEngine.Resolution();
	protected FLabel mResolutionLabel = null;
	protected FPageResolutionPicker mPageResolutionPickerParent = null;
	protected int mIndex = -1;

	public FResolutionPickerEntry(FPageResolutionPicker parent, int index, UnityEngine.Resolution resolution, bool current)
	{
		mPageResolutionPickerParent = parent;
		mIndex = index;
		mResolution = resolution;

		mCollider = new FUICollider("ResolutionPickerEntry");
		mCollider.SetParent(this);
		mCollider.AddSignalRelease(HandleRelease);
		mCollider.ExpandToFill(this);

		mBackground = new FSlicedSprite("BlackSquare.png");
		mBackground.SetParent(this);

		mResolutionLabel = new FLabel("DefaultStyle", String.Empty, 36.0f);
		mResolutionLabel.SetParent(this);
		mResolutionLabel.Color = current ? Color.white : FUI.Colors.UIEmphasis;
		// The current resolution uses its own localized format string; both formats receive width,
		// height and refresh rate.
		mResolutionLabel.Text = current ? FLoc.Format("Resolution.ResolutionCurrent", mResolution.width, mResolution.height, mResolution.refreshRate) : FLoc.Format("Resolution.Resolution", mResolution.width, mResolution.height, mResolution.refreshRate);

		ItemSize = parent.EntrySize;

		MarkDirtyRecursive();
	}

	public override void SetParentContainerCollider( FUICollider parentCollider )
	{
		if (mCollider != null)
			mCollider.SetParentContainerCollider(parentCollider);
	}

	public override void Layout()
	{
		mBackground.DockInside(this, InnerDock.Center, mPageResolutionPickerParent.BackgroundSize, 0.0f, 0.0f);
		// Insets the label 120 from each side and spans 24 above and below the background's
		// vertical center, giving a 48-tall band.
		mResolutionLabel.DockCustom(this, HorizSide.Left, 120.0f, this, HorizSide.Right, -120.0f, mBackground, VertSide.CenterY, 24.0f, mBackground, VertSide.CenterY, -24.0f);
	}

	protected void HandleRelease( FUICollider collider, FTouch touch )
	{
		if (mPageResolutionPickerParent != null)
			mPageResolutionPickerParent.SelectResolution(mIndex, mResolution);
	}
}

public class FPageResolutionPicker : FUIPage
{
	protected FUICollider mBackground = null;
	protected FNode mDialog = null;
	protected FSlicedSprite mDialogBackground = null;
	protected FUIScrollListGrid mEntryList = null;
	protected FUITitleBar mTitleBar = null;

	protected Vector2 mDialogSize = Vector2.zero;

	/// <summary>
	/// Instance initializers run after the static ones, so this is (640 - 16, 72 - 8) = (624, 64),
	/// computed once per instance.
	/// </summary>
	protected Vector2 mBackgroundSize = new Vector2(mScrollSize.x - 16.0f, mEntrySize.y - 8.0f);
	protected float mEntryBorderSize = 8.0f;

	protected Vector2 mScrollbarSize = Vector2.zero;

	/// <summary>
	/// Static, so the height set in LayoutPage is shared by every picker and persists between
	/// layouts.
	/// </summary>
	protected static Vector2 mScrollSize = new Vector2(640.0f, 640.0f);
	/// <summary>
	/// Initialized after mScrollSize by textual order, giving (564, 72).
	/// </summary>
	protected static Vector2 mEntrySize = new Vector2(mScrollSize.x - 76.0f, 72.0f);

	protected int mTeamIndex = -1;

	public FPageResolutionPicker(string name) : base(name)
	{
		TransitionDialogInEaseType = GoEaseType.BackIn;
		TransitionDialogOutEaseType = GoEaseType.QuadIn;

		TransitionDialogInTime = 0.25f;
		TransitionDialogOutTime = 0.15f;
		TransitionFadeInTime = 0.1f;
		TransitionFadeOutTime = 0.1f;

		TransitionStyle = TransitionStyles.ScalePosition;

		Modal = true;

		mBackground = new FUICollider("Background");
		mBackground.SetParent(this);

		mDialog = new FNode("Dialog");
		mDialog.SetParent(this);

		mDialogBackground = new FSlicedSprite("DialogBackground004.png");
		mDialogBackground.SetParent(mDialog);

		mTitleBar = new FUITitleBar(Name + ".TitleBar");
		mTitleBar.SetTitle(FLoc.GetString("ResolutionPicker.Title"));
		mTitleBar.SetCloseButton(CloseDialog, true);
		mTitleBar.SetParent(mDialog);

		mEntryList = new FUIScrollListGrid("ResolutionList", FUIScrollListGrid.Orientations.Vertical, true);
		mEntryList.UpdateSizes(mScrollSize, mEntrySize, new Vector2(32.0f, mScrollSize.y));
		mEntryList.SetParent(mDialog);
		mEntryList.AddSignalDeselect(HandleDeselect, mEntrySize.x * 0.5f);
		mEntryList.ClipToExtents = true;

		AddResolutionEntriesToList();
	}

	public Vector2 EntrySize
	{
		get { return mEntrySize; }
	}

	public Vector2 BackgroundSize
	{
		get { return mBackgroundSize; }
	}

	public float EntryBorderSize
	{
		get { return mEntryBorderSize; }
	}

	public override void LayoutPage()
	{
		base.LayoutPage();

		mBackground.SetSize(Futile.Screen.Size);

		mBackground.DockInside(this, InnerDock.Center, Futile.Screen.Size, 0.0f, 0.0f);

		mDialogSize = new Vector2(800.0f, Futile.Screen.Height - 128);

		mDialog.DockInside(this, InnerDock.Center, mDialogSize, 0.0f, 0.0f);

		// With a 1080-tall screen the dialog is 952 tall and the scroll area 752.
		mScrollSize.y = mDialogSize.y - 200;

		mScrollbarSize = new Vector2(32.0f, mScrollSize.y);

		mDialogBackground.Color = FColorNames.Get("UIEmphasis");
		mDialogBackground.DockInside(mDialog, InnerDock.Center, mDialogSize, 0.0f, 0.0f);

		Vector2 titlebarSize = new Vector2(mDialogSize.x, FUITitleBar.cDefaultHeight);

		mTitleBar.Layout(new Vector2(mDialogSize.x, FUITitleBar.cDefaultHeight));

		mTitleBar.DockInside(mDialog, InnerDock.Top, titlebarSize, 0.0f, -mTitleBar.ExteriorMargin);

		mEntryList.DockInside(mDialog, InnerDock.Center, mScrollSize, 0.0f, -36);
		// The list gets the new scroll and scrollbar sizes before its contents are laid out, since
		// they are laid out against these sizes.
		mEntryList.UpdateSizes(mScrollSize, mEntrySize, mScrollbarSize);
		mEntryList.LayoutListContents();
		MarkDirtyRecursive();

		mEntryList.ScrollToTop();
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();

		// Lays the page out so the dialog is sized and positioned before it transitions in.
		LayoutPage();

		// Undone in HandleRemovedFromStage; the add helper removes first, so adding the page to
		// the stage again does not subscribe twice.
		AddResolutionChangedEvent(ChangeResolution);

		mEntryList.ScrollToTop();

		TransitionIn(mDialog);
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();

		RemoveResolutionChangedEvent(ChangeResolution);
	}

	protected void AddResolutionEntriesToList()
	{
		// Clears existing rows so a rebuild after a change does not duplicate them.
		mEntryList.RemoveItems(true);

		// Let's go reverse order to do the biggest resolution first

		for (int i = Screen.resolutions.Length - 1; i >= 0; i--)
		{
			var res = Screen.resolutions[i];
			// A row is current only when width, height and refresh rate all match the stored
			// player settings.
			bool current = FApp.PlayerData.ResolutionWidth == res.width && FApp.PlayerData.ResolutionHeight == res.height && FApp.PlayerData.RefreshRate == res.refreshRate;

			// The original index i is passed through, so reverse display order does not change
			// which slot an entry refers to.
			FResolutionPickerEntry entry = new FResolutionPickerEntry(this, i, res, current);
			mEntryList.AddItem(entry);
		}

		mEntryList.LayoutListContents();
		mEntryList.MarkDirtyRecursive();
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
		// Escape closes the dialog and returns true to mark the key as handled; any other input is
		// not consumed.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			CloseDialog();
			return true;
		}

		return false;
	}

	public void SelectResolution(int slotIndex, UnityEngine.Resolution resolution)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");

		// The event is null when nothing is subscribed; the full-screen flag is passed on from
		// player data unchanged.
		if (mResolutionChangedEvent != null)
			mResolutionChangedEvent(resolution, FApp.PlayerData.FullScreen);

		TransitionOut(mDialog);
	}

	private void ChangeResolution(UnityEngine.Resolution r, bool fullScreen)
	{
		// Player data is updated before the rebuild so the new resolution is the one marked
		// current.
		FApp.PlayerData.SetResolution( r.width, r.height, r.refreshRate, fullScreen, false );
		AddResolutionEntriesToList();

		FApp.UpdateVideoMode( true );
	}

	protected event Action<UnityEngine.Resolution, bool> mResolutionChangedEvent = null;

	public void AddResolutionChangedEvent(Action<UnityEngine.Resolution, bool> d)
	{
		// Removing first keeps a delegate from being subscribed twice; removing one that is not
		// subscribed does nothing.
		mResolutionChangedEvent -= d;
		mResolutionChangedEvent += d;
	}

	public void RemoveResolutionChangedEvent(Action<UnityEngine.Resolution, bool> d)
	{
		mResolutionChangedEvent -= d;
	}
}
