/*
 * Runs the modal pause dialog shown over a game: a title bar, a map-details label and a vertical
 * row of action buttons on a sliced background. The constructor creates the nodes once.
 * HandleAddedToStage calls LayoutPage each time the page is shown, and LayoutPage sizes the nodes,
 * fills the title and details from the current map, and rebuilds the button row from the current
 * world, server and config state. HandleUpdate runs each frame and switches the main-menu button's
 * text between concede and exit through SetCanConcede. Resume, quit and restart actions call into
 * FApp, and the quit and restart confirmations close the dialog with TransitionOut(mDialog).
 */
using System;
using UnityEngine;

using TangoSim;

public class FPagePause : FUIPage
{
	/// <summary>
	/// Dialog and background size. LayoutPage also derives other widths from it: the title bar
	/// takes the full 820, and the details label gets 820 - 2 * 32 = 756.
	/// </summary>
	public static readonly Vector2 cSize = new Vector2(820, 512);
	public static readonly Vector2 cIconButtonSize = new Vector2(96, 96);
	/// <summary>
	/// Wider slot for the main-menu button, which carries text; the other stacked buttons use the
	/// square icon size.
	/// </summary>
	public static readonly Vector2 cTextButtonSize = new Vector2(200, 96);

	/// <summary>
	/// Gap between stacked buttons. It is also added to cMargin to offset the button row from the
	/// background's bottom edge: 32 + 16 = 48.
	/// </summary>
	public const float cButtonMargin = 16;
	public const float cMargin = 32;
	
	protected FUICollider mCollider;
	
	protected FNode mDialog;
	protected FSlicedSprite mBackground;
	protected FUITitleBar mTitleBar;
	
	protected FLabel mMapDetails;
	
	protected FNodeStack mButtonStack;
	protected FUIButton mMainMenuButton;
	protected FUIButton mConsoleButton;
	protected FUIButton mRestartButton;
	protected FUIButton mOptionsButton;
	protected FUIButton mPlaybackControlsButton;
	
	protected FUIButton mDebugButton;

	protected FLabel mChallengeIndex;
	/// <summary>
	/// Starts true to match the concede text the constructor puts on the main-menu button.
	/// SetCanConcede changes the text only when this flag flips.
	/// </summary>
	protected bool mCanConcede = true;

	public FPagePause(string name) : base(name)
	{
		Modal = true;
		TransitionStyle = TransitionStyles.Scale;
		
		// Full-screen collider, added to the page before the dialog. A press on it resumes the
		// game only on mobile, where the title bar gets no close button.
		mCollider = new FUICollider("Pause");
		mCollider.SetParent(this);
		if (FApp.OnMobile())
		{
			mCollider.AddSignalPress(HandleScreenColliderPress);
		}
		
		mDialog = new FNode("DialogPause");
		mDialog.SetParent(this);
		mDialog.SepiaUnder = true;
		
		mBackground = new FSlicedSprite(Name+".Background", "DialogBackground004.png");
		mBackground.SetParent(mDialog);
		
		mTitleBar = new FUITitleBar(Name + ".TitleBar");
		mTitleBar.SetTitle(FLoc.GetString("PageGame.PauseMenu.Title"));
		//Can't close pause box on mobile, must resume or concede/quit at this point
		if (!FApp.OnMobile())
		{
			mTitleBar.SetCloseButton(DoResume);
		}
		mTitleBar.SetParent(mDialog);
		
		// Placeholder text only: LayoutPage always overwrites it with the map's details, which may
		// be empty.
		mMapDetails = new FLabel("DefaultStyleLight", "[map details]", 36.0f);
		mMapDetails.Color = FColorNames.Get("UIBody");
		mMapDetails.Wrap = true;
		mMapDetails.Justify(FNode.Sides.CenterX, FNode.Sides.Top);
		mMapDetails.SetParent(mBackground);
		
		// Buttons are added in LayoutPage rather than here, so the set shown can differ each time
		// the page opens.
		mButtonStack = new FNodeStack("PauseButtons", FNodeStack.Modes.Vertical, cButtonMargin);
		mButtonStack.SetParent(mBackground);
		
		mMainMenuButton = new FUIButton("PauseMainMenuButton");
		mMainMenuButton.SetBackground("SpindleButtonRed.png");
		mMainMenuButton.SetForegroundColor(FUI.Colors.UIBody);
		// SetCanConcede can later swap this text for the exit text. The click handler stays the
		// same either way.
		mMainMenuButton.SetText(FLoc.GetString("PageGame.ConcedeButton"), "DefaultStyleStroke", 36.0f);
		mMainMenuButton.SepiaUnder = true;
		mMainMenuButton.AddHandleRelease(HandleMainMenuButton);
		mMainMenuButton.ClearTooltip();
		mMainMenuButton.AddSmartTooltipLine("PauseMenu.MenuButton.Title");
		mMainMenuButton.AddSmartTooltipLine("PauseMenu.MenuButton.Details");
		mMainMenuButton.TooltipDock = OuterDock.Left;
		
		mOptionsButton = new FUIButton("PauseOptionsButton");
		mOptionsButton.SetBackground("SpindleButtonOptions.png");
		mOptionsButton.AddHandleRelease(HandleOptionsButton);
		mOptionsButton.ClearTooltip();
		mOptionsButton.AddSmartTooltipLine("PauseMenu.OptionsButton.Title");
		mOptionsButton.AddSmartTooltipLine("PauseMenu.OptionsButton.Details");
		mOptionsButton.TooltipDock = OuterDock.Left;
		
		mPlaybackControlsButton = new FUIButton("PlaybackControlsButton");
		mPlaybackControlsButton.SetBackground("SpindleButtonRecordGames.png");
		mPlaybackControlsButton.AddHandleRelease(HandlePlaybackButton);

		mDebugButton = new FUIButton("PauseBugButton");
		mDebugButton.AddHandleRelease(HandleDebugButton);
		mDebugButton.SetBackground("SpindleButtonBug.png");
		
		mRestartButton = new FUIButton("PauseRestartButton");
		mRestartButton.AddHandleRelease(HandleRestartButton);
		mRestartButton.SetBackground("SpindleButtonReplay.png");
		mRestartButton.ClearTooltip();
		mRestartButton.AddSmartTooltipLine("PauseMenu.RestartButton.Title");
		mRestartButton.AddSmartTooltipLine("PauseMenu.RestartButton.Details");
		mRestartButton.TooltipDock = OuterDock.Left;
	}
	
	public override void LayoutPage()
	{
		base.LayoutPage();
	
		// The collider spans the whole screen, while the dialog and background are centred at
		// cSize.
		mCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size);
		mDialog.DockInside(this, InnerDock.Center, cSize);
		mBackground.DockInside(mDialog, InnerDock.Center, cSize);
		
		Vector2 titleBarSize = new Vector2(cSize.x, FUITitleBar.cDefaultHeight);
		mTitleBar.Layout(titleBarSize);
		// The title bar is laid out at full dialog width first, then docked to the dialog's top,
		// shifted by the negative of its own exterior margin.
		mTitleBar.DockInside(mDialog, InnerDock.Top, titleBarSize, 0, -mTitleBar.ExteriorMargin);
		
		// Details area: 756 by 230, offset by -144 from the background's top edge.
		mMapDetails.DockInside(mBackground, InnerDock.Top, new Vector2(cSize.x - cMargin * 2, 230.0f), 0, -144.0f);
		
		// Get the map name.
		string title = string.Empty;
		string details = string.Empty;
		// Name lookup tries "<MapName>.VisibleName". If that comes back null or empty and MapName
		// starts with "Map", it drops those three characters and retries. If the result is still
		// empty and MapName ends with "Hard", it drops the last four characters and retries. For
		// example, "MapFooHard" tries MapFooHard, then FooHard, then Foo. The details key uses
		// whichever base name was reached last.
		if (FApp.VisWorld != null && FApp.VisWorld.SimWorld != null)
		{
			string museumName = FApp.VisWorld.SimWorld.MapName;
			string locName = FLoc.GetString(museumName + ".VisibleName", true);
			if (string.IsNullOrEmpty(locName) && FApp.VisWorld.SimWorld.MapName.StartsWith("Map"))
			{
				// Now remove Map and try to find a name
				museumName = museumName.Remove(0,3);
				locName = FLoc.GetString(museumName + ".VisibleName", true);
			}			
			if (string.IsNullOrEmpty(locName) && FApp.VisWorld.SimWorld.MapName.EndsWith("Hard"))
			{
				// Now remove "Hard" and try to find a name
				museumName = museumName.Remove(museumName.Length - 4, 4);
				locName = FLoc.GetString(museumName + ".VisibleName", true);
			}			
			title = locName;
			details = FLoc.GetString(museumName + ".Details", true);
		}

		// With no world or no localized name, the title falls back to the generic pause title.
		if (string.IsNullOrEmpty(title))
		{
			mTitleBar.Title = FLoc.GetString("PageGame.PauseMenu.Title");
		}
		else
		{
			mTitleBar.Title = title;
		}
		// Without a world, details stay empty, which also clears the placeholder.
		mMapDetails.Text = details;

		mButtonStack.DockInside(mBackground, InnerDock.Bottom, cSize.x, cIconButtonSize.y, 0, cMargin + cButtonMargin);
		// Clearing before stacking means repeated layouts rebuild the row instead of appending to
		// it. The order is main menu, options, then playback and restart when allowed.
		mButtonStack.ClearStack();
		mButtonStack.StackChild(mMainMenuButton, cTextButtonSize);
		mButtonStack.StackChild(mOptionsButton, cIconButtonSize);
		// Playback controls are only offered while a recorded game is playing in a loaded world.
		if (FApp.VisWorld != null && FApp.VisWorld.SimWorld != null && FApp.VisWorld.SimWorld.IsPlayingRecordGame)
		{
			mButtonStack.StackChild(mPlaybackControlsButton, cIconButtonSize);
		}
		// Restart is stacked only when the server game manager allows a restart and
		// FConfig.AllowGameRestart is also set. allowDebug just carries the first of these checks.
		bool allowDebug = false;
		
		if (FApp.ServerGameManager.AllowRestart) 
		{
			allowDebug = true;
		}
		if (allowDebug && FConfig.AllowGameRestart)
		{
			mButtonStack.StackChild(mRestartButton, cIconButtonSize);
		}
		
		MarkDirtyRecursive();
	}

	/// <summary>
	/// Only the dialog node is animated out, matching TransitionIn in HandleAddedToStage.
	/// </summary>
	public override void TransitionOut()
	{
		TransitionOut(mDialog);
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		// Layout runs on every show so the title, details and buttons reflect the world at that
		// moment.
		LayoutPage();
		TransitionIn(mDialog);
	}
	
	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
	}

	protected override void HandleUpdate()
	{
		base.HandleUpdate();

		// With no world or sim world, the button reads exit. With one, it reads concede only while
		// the sim state is Active.
		if (FApp.VisWorld != null && FApp.VisWorld.SimWorld != null) 
		{
			if (FApp.VisWorld.SimWorld.State == FSimWorld.States.Active || FApp.VisWorld.SimWorld.State == FSimWorld.States.Active)
			{
				SetCanConcede(true);
			}
			else
			{
				SetCanConcede(false);
			}
		}
		else
		{
			SetCanConcede(false);
		}
	}
	
	protected void SetCanConcede(bool canConcede)
	{
		// The early return keeps this per-frame call from re-fetching localized text when nothing
		// changed.
		if (canConcede == mCanConcede)
		{
			return;
		}
		
		mCanConcede = canConcede;
		mMainMenuButton.SetText(mCanConcede ? FLoc.GetString("PageGame.ConcedeButton") : FLoc.GetString("PageGame.ExitButton"));
	}

	public override bool HandleInput()
	{
		// Escape toggles the menu through PageVisWorld and returns true to consume the key. Any
		// other input returns false so it can be handled elsewhere.
		if (Input.GetKeyDown(KeyCode.Escape) && FApp.PageVisWorld != null)
		{
            if (FApp.PageVisWorld != null)
            {
                FApp.PageVisWorld.ToggleMenuButton();
            }
			return true;
		}
		return false;
	}

	/// <summary>
	/// Wired only on mobile: a tap anywhere on the full-screen collider resumes.
	/// </summary>
	protected void HandleScreenColliderPress(FUICollider collider, FTouch touch)
	{
		DoResume();
	}
	
	protected void DoResume()
	{
		// Resumes by toggling the world page's menu button. Does nothing when the world or its
		// page is missing.
		if (FApp.VisWorld != null && FApp.VisWorld.PageVisWorld != null)
		{
			FApp.VisWorld.PageVisWorld.ToggleMenuButton();
		}
	}

	protected void HandleMainMenuButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		// Both the yes action and the later callback argument run ConfirmMainMenu with -1 for foo.
		// The No action is null.
		FApp.HUD.OpenYesNoDialog(
			FLoc.GetString("QuitGameTitle"),
			FLoc.GetString("QuitGameDescription"),
			FLoc.GetString("YesButton"),
			() => this.ConfirmMainMenu(-1),
			FLoc.GetString("NoButton"),
			null,
			() => this.ConfirmMainMenu(-1),
			null,
			TransitionStyles.Right,
			FPageOkDialog.AndroidBackButtonType.Button1
		);
	}
	
	protected void ConfirmMainMenu(int foo)
    {
		// Concede.
        bool pregame = false;
        // Pregame is checked only outside player-versus-player games. A PvP match in pregame
        // therefore still takes the concede path unless a concede was already attempted.
        if (FApp.VisWorld != null && FApp.VisWorld.SimWorld != null && !FApp.VisWorld.SimWorld.IsPlayerVsPlayerGame())
        {
            pregame = FApp.VisWorld.SimWorld.IsPregame;
        }
        
		// A concede is sent at most once per world. If one was already attempted, or the match is
		// in pregame, the player quits directly instead. A resume is requested before conceding.
		if (FApp.VisWorld != null && !FApp.VisWorld.ConcedeAttempted && !pregame)
		{
			FApp.VisWorld.RequestResumeGame();
			FApp.VisWorld.Concede();
		}
		else
		{
			// Leave game without concede.
			FApp.QuitGame();
		}
		
		// Close this page.
		TransitionOut(mDialog);
	}
	
    protected void HandlePlaybackButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        //swap records game overlay here
        FApp.PageVisWorld.ToggleRecordGameControl();
    }
    
	protected void HandleOptionsButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.HUD.PushPage(FApp.HUD.PageOptions);
	}

	protected void HandleConsoleButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.HUD.PageDebug.ToggleConsole();
	}

	protected void HandleRestartButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		FApp.HUD.OpenYesNoDialog(FLoc.GetString("RestartGameTitle"),
			FLoc.GetString("RestartGameDescription"),
			FLoc.GetString("YesButton"),
			() => this.ConfirmRestart(-1),
			FLoc.GetString("NoButton"),
			null,
			null,
			null,
			TransitionStyles.Right,
			FPageOkDialog.AndroidBackButtonType.Button1
		);
	}

	/// <summary>
	/// Three outcomes. An Observer-mode world restarts through FApp.RestartGame. With bot-net
	/// message support, an unfinished game asks the server to restart with false and then concedes,
	/// while a finished or missing game asks with true and quits. Otherwise nothing restarts. The
	/// dialog closes in every case.
	/// </summary>
	protected void ConfirmRestart(int foo)
	{
        // Rewind replay back to the pregame state
        if (FApp.VisWorld != null && FApp.VisWorld.SimWorld.SimMode == SimModes.Observer)
        {
			FApp.RestartGame();
        }
        // In online games the ServerGameManager handles actually restarting the game for us, we just send the message and then quit the game
		else if (FApp.MetaConnection.SupportsBotNetMessages)
		{
			if (FApp.VisWorld != null && FApp.VisWorld.SimWorld != null && FApp.VisWorld.SimWorld.State != FSimWorld.States.GameOver)
			{
				FApp.ServerGameManager.RestartCurrentGame(false);
				
				FApp.VisWorld.RequestResumeGame();
				FApp.VisWorld.Concede();
			}
			else
			{
				FApp.ServerGameManager.RestartCurrentGame(true);
				FApp.QuitGame();
			}
		}
        
        //close the page
        TransitionOut(mDialog);
	}
	
	protected void HandleDebugButton(FUIButton button, FTouch touch)
	{
		FPluginRelay.ReportBug();
	}

	#region Screen shot
	
	/// <summary>
	/// Hides only the dialog while the page is on stage, and ScreenShotOff shows it again. Calls
	/// made while the page is off stage do nothing.
	/// </summary>
	public void ScreenShotOn()
	{
		if (OnStage)
		{
			mDialog.Visible = false;
		}
	}
	
	public void ScreenShotOff()
	{
		if (OnStage)
		{
			mDialog.Visible = true;
		}
	}
	#endregion
}
