/*
 * A modal dialog that lists games fetched from a web endpoint. A screen-sized collider sits behind
 * a centred panel that holds a background, a title bar with close and refresh buttons, and a
 * vertical scroll grid. Each time the dialog is added to the stage, it starts a request and
 * rebuilds the list from the games it already holds; the request's callback stores the new games
 * and rebuilds again. mRefreshingGameList allows only one request at a time. A failure opens an OK
 * dialog with the error text and leaves the list unchanged.
 */
using System;
using System.Collections.Generic;
using TangoSim;
using UnityEngine;

public class FPanelSimGameList : FNode
{
    public FPanelSimGameList(GameTypes gameType) : base("PanelSimServerList")
	{
		// The screen-sized collider is docked to the full screen behind the panel, with a press
		// handler that does nothing.
		this.mScreenCollider = new FUICollider("PanelServerListScreenCollider");
		this.mScreenCollider.SetParent(this);
		this.mScreenCollider.AddSignalPress(new Action<FUICollider, FTouch>(this.HandleScreenColliderPress));
		this.mPanel = new FNode("PanelServerListPanel");
		this.mPanel.SetParent(this);
		this.mBackgroundCollider = new FUICollider("PanelServerListBackgroundCollider");
		this.mBackgroundCollider.SetParent(this.mPanel);
		this.mBackground = new FSlicedSprite("DialogBackground004.png");
		this.mBackground.SetParent(this.mPanel);
		this.mTitleBar = new FUITitleBar(base.Name + ".TitleBar");
		this.mTitleBar.SetTitle(FLoc.GetString("ServerList.Title"));
		this.mTitleBar.SetCloseButton(new Action(this.CloseDialog), true);
		this.mTitleBar.SetParent(this.mPanel);
		this.mEntryList = new FUIScrollListGrid("ServerListList", FUIScrollListGrid.Orientations.Vertical, true);
		this.mEntryList.UpdateSizes(FPanelSimGameList.cScrollSize, FUISimGameListEntry.cEntrySize, new UnityEngine.Vector2(32f, FPanelSimGameList.cScrollSize.y));
		this.mEntryList.SetParent(this.mPanel);
		this.mRefreshButton = new FUIButton("RefreshButton");
		this.mRefreshButton.SetParent(this.mPanel);
		this.mRefreshButton.SetBackground("SpindleButtonReplay.png");
		this.mRefreshButton.AddHandleRelease(new Action<FUIButton, FTouch>(this.HandleRefreshButton));
		this.mGameType = gameType;
		this.mScreenCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size, 0f, 0f);
		this.mPanel.DockInside(this, InnerDock.Center, FPanelSimGameList.cBackgroundSize, 0f, 0f);
		this.mBackgroundCollider.DockInside(this.mPanel, InnerDock.Center, FPanelSimGameList.cBackgroundSize, 0f, 0f);
		this.mBackground.DockInside(this.mPanel, InnerDock.Center, FPanelSimGameList.cBackgroundSize, 0f, 0f);
		this.mTitleBar.Layout(new UnityEngine.Vector2(FPanelSimGameList.cBackgroundSize.x, FUITitleBar.cDefaultHeight));
		this.mTitleBar.DockInside(this.mBackground, InnerDock.Top, new UnityEngine.Vector2(FPanelSimGameList.cBackgroundSize.x, FUITitleBar.cDefaultHeight), 0f, -this.mTitleBar.ExteriorMargin);
		this.mEntryList.DockInside(this.mPanel, InnerDock.Bottom, FPanelSimGameList.cScrollSize, 0f, 32f);
		this.mEntryList.LayoutListContents(true);
		this.mEntryList.MarkDirtyRecursive();
		this.mEntryList.DeselectDistance = FUISimGameListEntry.cEntrySize.x * 0.5f;
		// The refresh button is 128x128, docked at the title bar's top-left and inset by cBorder.
		this.mRefreshButton.DockInside(this.mTitleBar, InnerDock.TopLeft, cButtonSize, cButtonSize, cBorder, 0f);
	}

	public GameTypes GameType
	{
		get
		{
			return this.mGameType;
		}
		set
		{
			this.mGameType = value;
		}
	}

	protected void HandleScreenColliderPress(FUICollider collider, FTouch touch)
	{
	}

	protected void HandleBackgroundColliderPress(FUICollider collider, FTouch touch)
	{
	}

	protected void CloseDialog()
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		this.Unparent();
	}

	protected void HandleRefreshButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		this.RefreshGameList();
	}

	protected void RefreshGameList()
	{
		// A refresh while a request is pending is ignored. The callback clears the flag first,
		// whatever the outcome, so a failed request can be retried.
		if (this.mRefreshingGameList)
		{
			return;
		}
		this.mRefreshingGameList = true;
		FWebRequest request = new FWebRequest(FConfig.HackyMetaAddress + "GetGamesList", new string[0]);
		request.Send(delegate(FWebRequest r)
		{
			this.mRefreshingGameList = false;
			if (r.Success)
			{
				FHackyMetaResponseGamesList response = FHackyMetaResponse.CreateFromJson<FHackyMetaResponseGamesList>(r.ResponseString);
				// Success needs a parsed response whose Result is exactly "Ok". Otherwise the
				// dialog shows the Result, or "response was null", and mGameList keeps its
				// previous value.
				if (response == null || response.Result != "Ok")
				{
					string errorText = (response != null) ? response.Result : "response was null";
					FApp.HUD.OpenOkDialogNoMarkup(FLoc.GetString("SimLobby.FailedToGetGamesList"), errorText, null, null, null, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
					return;
				}
				this.mGameList = response.Games;
				this.Refresh();
			}
			else
			{
				// On a request failure, the error string and the response body are joined with "
				// -- ".
				FApp.HUD.OpenOkDialogNoMarkup(FLoc.GetString("SimLobby.FailedToGetGamesList"), r.ErrorString + " -- " + r.ResponseString, null, null, null, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
			}
		});
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		this.RefreshGameList();
		// This draws whatever list is already held (none the first time); the request's callback
		// calls Refresh again when new games arrive.
		this.Refresh();
		this.mEntryList.ScrollToTop();
		Futile.Instance.AddSignalUpdate(new Action(this.HandleUpdate));
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		Futile.Instance.RemoveSignalUpdate(new Action(this.HandleUpdate));
	}

	protected override void HandleUpdate()
	{
		base.HandleUpdate();
	}

	public override void Refresh()
	{
		// Every entry is removed and one is created per game, each given this panel. A null list
		// leaves the grid empty.
		this.mEntryList.RemoveItems(true);
		if (this.mGameList != null)
		{
			for (int i = 0; i < this.mGameList.Count; i++)
			{
				this.mEntryList.AddItem(new FUISimGameListEntry(this, this.mGameList[i]));
			}
		}
		this.mEntryList.LayoutListContents(true);
		this.mEntryList.MarkDirtyRecursive();
		this.mEntryList.ScrollToTop();
	}

	/// <summary>
	/// The panel is the entry width plus 232 wide and 800 high. The scroll area is the entry width
	/// plus 32 wide and 800 minus the title bar height minus 96 high, docked 32 above the bottom.
	/// </summary>
	public static readonly UnityEngine.Vector2 cSize = new UnityEngine.Vector2(FUISimGameListEntry.cEntrySize.x + 32f + 200f, 800f);

    public static readonly UnityEngine.Vector2 cBackgroundSize = new UnityEngine.Vector2(FPanelSimGameList.cSize.x, FPanelSimGameList.cSize.y);

	protected static readonly UnityEngine.Vector2 cScrollSize = new UnityEngine.Vector2(FUISimGameListEntry.cEntrySize.x + 32f, FPanelSimGameList.cSize.y - FUITitleBar.cDefaultHeight - 48f - 48f);
    
    public const float cBorder = 16f;
    
    public const float cButtonSize = 128f;
	
    protected FUICollider mScreenCollider;
	
    protected FNode mPanel;
	
    protected FSlicedSprite mBackground;
	
    protected FUICollider mBackgroundCollider;
	
    protected FUITitleBar mTitleBar;
	
    protected FUIScrollListGrid mEntryList;
	
    protected FUIButton mRefreshButton;
	
    protected GameTypes mGameType;
	
    /// <summary>
    /// Null until the first successful response; Refresh treats null as an empty list.
    /// </summary>
    protected List<FSimGameInfo> mGameList;
	
    protected bool mRefreshingGameList;
}
