/*
 * Shows a modal dialog that lists the player's bans in a scroll list, with a button below it that
 * opens the support page. SetPlayerBans supplies the collection, and HandleAddedToStage turns it
 * into list items before laying out the page. On every update, HandleUpdate checks whether any ban
 * is still in force. Once none is, it fades the dialog out and reconnects the meta connection if
 * its session had failed.
 */
using System;
using UnityEngine;
using BXPCoreUtil;
using TangoMeta;

public class FPagePlayerBans : FUIPage
{
	protected FUICollider mCollider;
	protected FNode       mDialog;
	protected FSlicedSprite mBackground;
	protected FUITitleBar mTitleBar;
	protected FUIScrollListGrid mScrollList;
	protected FUIButton mSupportButton;

	protected FTangoPlayerBanCollection mPlayerBans;

	protected static readonly Vector2 cDialogSize = new Vector2(900, 640);
	/// <summary>
	/// The list is 820x480 inside the 900x640 dialog, and each item is 788 wide, 32 less than the
	/// list.
	/// </summary>
	protected static readonly Vector2 cScrollListSize = new Vector2(cDialogSize.x - 80, 480f);
	protected static readonly Vector2 cScrollListOffset = new Vector2(0f, 32f);
	protected static readonly Vector2 cScrollListItemSize = new Vector2(cScrollListSize.x - 32, 200f);
	protected static readonly Vector2 cTextButtonSize = new Vector2(400f, 96f);

	public FPagePlayerBans(string name) : base(name)
	{
		Modal = true;
		SepiaUnder = true;
		TransitionStyle = TransitionStyles.Fade;

		mCollider = new FUICollider(Name + ".Collider", false);
		mCollider.SetParent(this);

		mDialog = new FNode(Name + ".Dialog");
		mDialog.SetParent(this);

		mBackground = new FSlicedSprite(Name + ".Background", "DialogBackground004.png");
		mBackground.SetParent(mDialog);
		mBackground.ExpandToFill(mDialog);

		mTitleBar = new FUITitleBar(Name + ".TitleBar");
		mTitleBar.SetTitle(FLoc.GetString(Name + ".TitleLabel"));
		mTitleBar.SetParent(mDialog);

		mScrollList = new FUIScrollListGrid(Name + ".ScrollList", FUIScrollListGrid.Orientations.Vertical, true);
		mScrollList.UpdateSizes(cScrollListSize, cScrollListItemSize, new Vector2(32f, cScrollListSize.y));
		mScrollList.SetParent(mDialog);

		mSupportButton = new FUIButton(Name + ".SupportButton");
		mSupportButton.SetParent(this);
		mSupportButton.SetBackground("SpindleButtonBlue.png");
		mSupportButton.SetForegroundColor(FUI.Colors.UIBody);
		mSupportButton.AddHandleRelease(HandleSupportButton);
		mSupportButton.SetText(FLoc.GetString(Name + ".SupportButton"), "DefaultStyleStroke", 36f, 14f);
	}

	public override void LayoutPage()
	{
		base.LayoutPage();

		// This collider is centred and sized to the whole screen, so it spans the area around the
		// dialog as well as beneath it.
		mCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size);

		mDialog.DockInside(this, InnerDock.Center, cDialogSize);

		Vector2 titleBarSize = new Vector2(cDialogSize.x, FUITitleBar.cDefaultHeight);
		mTitleBar.Layout(titleBarSize);
		mTitleBar.DockInside(mDialog, InnerDock.Top, titleBarSize, 0f, -mTitleBar.ExteriorMargin);
		mScrollList.DockInside(mDialog, InnerDock.Bottom, cScrollListSize, cScrollListOffset);

		int count = mScrollList.NumberItems;
		for(int i = 0; i < count; i++)
		{
			// Items of any other type are left out of the resize.
			FPlayerBanListItem item = mScrollList.GetItem(i) as FPlayerBanListItem;
			if(item != null)
			{
				item.RefreshItemSize();
				item.DisableRenderLayerSharingRecursive();
			}
		}

		mScrollList.LayoutListContents();
		MarkDirtyRecursive();

		// The list is scrolled back to the top after its contents are laid out, so every layout
		// pass shows the first ban.
		mScrollList.ScrollToTop();
		mSupportButton.DockOutside(mDialog, OuterDock.Bottom, cTextButtonSize, 0f, -28f);
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();

		// The list is rebuilt only when its item count differs from the collection's count, so a
		// collection with the same count keeps the existing items.
		if(mPlayerBans != null && 
			mScrollList.NumberItems != mPlayerBans.Count)
		{
			AddPlayerBanItemsToList();
		}

		LayoutPage();
		TransitionIn(mDialog);
	}

	public void SetPlayerBans(FTangoPlayerBanCollection banCollection)
	{
		mPlayerBans = banCollection;
	}

	protected override void HandleUpdate()
	{
		base.HandleUpdate();

		if(mPlayerBans == null)
		{
			return;
		}

		bool hasBan = false;
		foreach(FTangoPlayerBan ban in mPlayerBans)
		{
			// A ban with no end date never expires, and a ban whose end date is at or before the
			// current UTC time no longer counts. For example, with one ban that ended yesterday
			// and one with no end date, the loop skips the first and sets hasBan at the second.
			if(ban.BanEndDate != null && ban.BanEndDate.Value <= DateTime.UtcNow)
			{
				continue;
			}
			hasBan = true;
			break;
		}

		if (!hasBan)
		{
			TransitionOut(mDialog);

			// Only a failed session is reconnected; other connection states are left as they are.
			if(FApp.MetaConnection.ConnectionState == MetaConnectionState.SessionFailed)
			{
				FApp.MetaConnection.Connect(true);
			}
		}
	}

	protected void HandleSupportButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.HUD.PushPage(FApp.HUD.PageSupport, true);
	}

	private void AddPlayerBanItemsToList()
	{
		// Existing items are cleared first so that no ban is listed twice.
		mScrollList.RemoveItems(true);

		foreach(FTangoPlayerBan ban in mPlayerBans)
		{
			// Each item is given the 788-unit item width.
			FPlayerBanListItem item = new FPlayerBanListItem(Name + ".Item", ban, cScrollListItemSize.x);
			mScrollList.AddItem(item);
		}

		mScrollList.LayoutListContents();
		mScrollList.MarkDirtyRecursive();
		mScrollList.ScrollToTop();
	}
}
