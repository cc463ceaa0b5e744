/*
 * Shows a non-blocking overlay while a friendly game is being hosted. A player-count panel slides
 * into the bottom-left corner with a cancel button, and the button runs the action passed to the
 * constructor. While on stage, the page listens for game server state changes. A move from
 * Connecting to InLobby plays a sound and floats a "game found" label upward while fading it out.
 */
using UnityEngine;

public class FPageHostingFriendlyGame : FUIPage
{
    protected FMatchmakingPlayerCount mPlayerCount;

    protected FUIButton mCancelButton;

    protected FLabel mGameFound;

    protected System.Action mCancelButtonAction;

    public FPageHostingFriendlyGame(string name, System.Action cancelAction)
        : base(name)
    {
        Modal = true;

        mPlayerCount = new FMatchmakingPlayerCount(name + ".PlayerCount") { sortZ = 1.1f };
        mPlayerCount.SetParent(this);

        Vector2 screenSize = Futile.Screen.Size;
        // Extents cover the whole screen centred on the origin; a 1920x1080 screen spans from
        // (-960, -540).
        SetExtents(-screenSize.x / 2.0f, -screenSize.y / 2.0f, screenSize.x, screenSize.y);

        mCancelButton = new FUIButton(name + "CloseButton");
        mCancelButton.SetParent(mPlayerCount);
        mCancelButton.SetBackground("SpindleButtonClose.png");
        mCancelButton.AddHandleRelease(HandleCancelButton);

        mGameFound = new FLabel(name + ".GameFound", "DefaultStyleStroke", FLoc.GetString("Social.Guild.FriendlyGameFound"), 72.0f, false, true, false);

        mCancelButtonAction = cancelAction;

        Blocking = false;
    }

    public override void LayoutPage()
    {
        mPlayerCount.SetText(FLoc.GetString("Social.Guild.LookingForFriendlyGame"));

        mPlayerCount.ClearPosition();
        mPlayerCount.DockInside(this, InnerDock.BottomLeft, FMatchmakingPlayerCount.cDefaultSize, 8.0f + FApp.GetIPhoneXCornerOffset(), 8.0f);
        // Tweens x over 0.2 seconds from one panel width to the right back to the docked x, so the
        // panel slides in from the right.
        mPlayerCount.AddAction(new FEntityActionTweenPropertyToFloat(0.2f, "x", mPlayerCount.x + FMatchmakingPlayerCount.cDefaultSize.x, mPlayerCount.x));

        mCancelButton.DockInside(mPlayerCount, InnerDock.Right, 72.0f, 72.0f, 36.0f);

        // The found label is hidden on each layout until the server reports the lobby.
        mGameFound.Unparent();
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        LayoutPage();

        // Removing before adding keeps a repeated add to stage from subscribing twice.
        FApp.ServerGameManager.CurrentStateChangedEvent -= OnServerCurrentStateChanged;
        FApp.ServerGameManager.CurrentStateChangedEvent += OnServerCurrentStateChanged;
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();

        RemoveAllActions();

        mPlayerCount.RemoveAllActions();

        FApp.ServerGameManager.CurrentStateChangedEvent -= OnServerCurrentStateChanged;
    }

    protected void HandleCancelButton(FUIButton button, FTouch touch)
    {
        // A null action makes the button do nothing.
        if (mCancelButtonAction == null)
        {
            return;
        }

        mCancelButtonAction();
    }

    protected void OnServerCurrentStateChanged(GameServerState oldState, GameServerState newState)
    {
        if (oldState == GameServerState.Connecting &&
            newState == GameServerState.InLobby)
        {
            FApp.SoundManager.PlaySoundSet("UISuccess");

            mGameFound.SetParent(this);
            mGameFound.DockInside(this, InnerDock.Center, 512f, 96f);

            // The spawn runs both tweens together: the label rises 100 over 4 seconds but is fully
            // faded after 0.5.
            var action = new FEntityActionSequence(
                new FEntityActionSpawn(
                    new FEntityActionTweenPropertyToFloat(4.0f, "y", mGameFound.y, mGameFound.y + 100.0f),
                    new FEntityActionTweenPropertyToFloat(0.5f, "Alpha", 1.0f, 0.0f)
                )
            );

            mGameFound.AddAction(action);
        }
    }
}
