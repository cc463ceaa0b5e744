using UnityEngine;
using NetworkProtocols;

/// <summary>
/// Non-blocking banner shown while the matchmaker looks for an opponent: how many players are
/// searching, and a cancel button that the server game manager turns off once a game is found.
/// </summary>
public class FPageMatchmaking : FUIPage
{
	protected FMatchmakingPlayerCount mPlayerCount;

	protected FUIButton mCancelButton;

	protected System.Action mCancelButtonAction;

	public FPageMatchmaking(string name, System.Action cancelAction)
		: base(name)
	{
		Modal = false;

		mPlayerCount = new FMatchmakingPlayerCount(name + ".PlayerCount") { sortZ = 1.1f };
		mPlayerCount.SetParent(this);

		Vector2 screenSize = Futile.Screen.Size;
		// The page covers the whole screen centred on the origin, so docks relative to it use
		// screen corners.
		SetExtents(-screenSize.x / 2.0f, -screenSize.y / 2.0f, screenSize.x, screenSize.y);

		mCancelButton = new FUIButton(name + "CloseButton");
		mCancelButton.SetParent(mPlayerCount);
		mCancelButton.SetBackground("SpindleButtonClose.png");
		mCancelButton.AddHandleRelease(HandleCancelButton);

		mCancelButtonAction = cancelAction;

		// Input outside the banner still reaches the pages below.
		Blocking = false;
	}

	public override void LayoutPage()
	{
		mPlayerCount.SetText(FLoc.GetString("MP.Matchmaking.Searching"));
		mPlayerCount.UseDots(true);

		mPlayerCount.ClearPosition();
		mPlayerCount.DockInside(this, InnerDock.BottomLeft, FMatchmakingPlayerCount.cDefaultSize, 8.0f + FApp.GetIPhoneXCornerOffset(), 8.0f);

		mCancelButton.DockInside(mPlayerCount, InnerDock.Right, 72.0f, 72.0f, 36.0f);
		EnableCancelButton(FApp.ServerGameManager.AllowCancel);
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();

		LayoutPage();

		// The handler is removed before being added so that adding the page to the stage again
		// does not subscribe it twice.
		FApp.ServerGameManager.MatchmakingUpdateEvent -= OnMatchmakingUpdate;
		FApp.ServerGameManager.MatchmakingUpdateEvent += OnMatchmakingUpdate;
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();

		mPlayerCount.RemoveAllActions();

		FApp.ServerGameManager.MatchmakingUpdateEvent -= OnMatchmakingUpdate;
	}

	public void EnableCancelButton(bool enable)
	{
		mCancelButton.Enable(enable);
	}

	protected void HandleCancelButton(FUIButton button, FTouch touch)
	{
		if (mCancelButtonAction == null)
		{
			return;
		}

		mCancelButtonAction();
	}

	protected void OnMatchmakingUpdate(MatchmakingUserUpdate update)
	{
		mPlayerCount.SetText(FLoc.Format("MP.Matchmaking.PlayerCount", update.PlayerCount));
	}
}
