/*
 * Runs a compact modal pause overlay: a half-transparent strip holding a paused title and a
 * horizontal row of icon buttons for close, main menu, options, bug report, console and, in
 * Observer mode, restart. The constructor creates each node once. HandleAddedToStage reruns
 * LayoutPage, which rebuilds the row from current world state, then transitions the dialog in.
 * HandleUpdate enables the main-menu button only while the sim world is Active. The menu and
 * restart confirmations either concede, quit or restart, and then close the dialog.
 */
using System.Text;
using UnityEngine;

using TangoSim;

using BXPCoreUtil;

using TangoMeta;


public class FPagePauseMini : FUIPage
{
	/// <summary>
	/// Size of the translucent strip docked at the top behind the title and buttons.
	/// </summary>
	public static readonly Vector2 cBackgroundSize = new Vector2(576, 200);
	public static readonly Vector2 cButtonSize = new Vector2(72, 72);
	
	public const float cToggleButtonTextOffset = 0.0f;
	public const float cTextSize = 48;
	
	protected FNode mDialog;
	protected FSlicedSprite mBackground;
	protected FUIButton mMainMenuButton;
	protected FUIButton mCloseButton;
	protected FUIButton mRestartButton;
	protected FUIButton mOptionsButton;
	protected FUIButton mDebugButton;
	protected FUIButton mConsoleButton;

	protected FLabel mPausedText;
	
	protected FNodeStack mButtonStack;
	
	public FPagePauseMini(string name) : base(name)
	{
		Modal = true;
		
		TransitionDialogInTime = 0.2f;
		TransitionDialogOutTime = 0.1f;
		
		mDialog = new FNode("DialogPauseMini");
		mDialog.SetParent(this);
		
		mBackground = new FSlicedSprite("BlackSquare.png");
		mBackground.SetParent(mDialog);
		
		// Starts empty; LayoutPage fills it with the localized pause title.
		mPausedText = new FLabel("DefaultStyleStroke", string.Empty, 72);
		mPausedText.SetParent(mDialog);
		
		mButtonStack = new FNodeStack("PauseMiniButtons", FNodeStack.Modes.Horizontal, 16);
		mButtonStack.SetParent(mDialog);
		
		mMainMenuButton = new FUIButton("PauseMiniMainMenuButton");
		mMainMenuButton.SetBackground("SpindleButtonHome.png");
		mMainMenuButton.AddHandleRelease(HandleMainMenuButton);

		mOptionsButton = new FUIButton("PauseMiniOptionsButton");
		mOptionsButton.SetBackground("SpindleButtonOptions.png");
		mOptionsButton.AddHandleRelease(HandleOptionsButton);
		
		mDebugButton = new FUIButton("PauseMiniBugButton");
		mDebugButton.SetBackground("SpindleButtonBug.png");
		mDebugButton.AddHandleRelease(HandleDebugButton);

		mConsoleButton = new FUIButton("PauseMiniConsoleButton");
		mConsoleButton.SetBackground("SpindleButtonConsole.png");
		mConsoleButton.AddHandleRelease(HandleConsoleButton);
		
		mRestartButton = new FUIButton("PauseMiniRestartButton");
		mRestartButton.SetBackground("SpindleButtonReplay.png");
		mRestartButton.AddHandleRelease(HandleRestartButton);

		mCloseButton = new FUIButton("PauseMiniCloseButton");
		mCloseButton.SetBackground("SpindleButtonClose.png");
		mCloseButton.AddHandleRelease(HandleCloseButton);
	}
	
	public override void LayoutPage()
	{
		base.LayoutPage();
	
		 // allowDebug gates only the restart button. It becomes true only when a sim world exists
		 // and runs in Observer mode.
		 bool allowDebug = false;
		
		// Restart only appears in playback.
		if (FApp.VisWorld != null && FApp.VisWorld.SimWorld != null && FApp.VisWorld.SimWorld.SimMode == SimModes.Observer)
		{
			allowDebug = true;
		}

		// The dialog covers the whole screen, and the strip and title dock to its top.
		mDialog.DockInside(this, InnerDock.Center, Futile.Screen.Size);
		
		// Half alpha on the black sprite lets the game show through.
		mBackground.Alpha = 0.5f;
		mBackground.DockInside(mDialog, InnerDock.Top, cBackgroundSize);
		
		mPausedText.Text = GetPausedString();
		mPausedText.Color = FUI.Colors.UITitle;
		mPausedText.DockInside(mDialog, InnerDock.Top, 512, 96);
		
		// The button row docks directly under the title, 512 wide and 72 high to match
		// cButtonSize.
		mButtonStack.DockOutside(mPausedText, OuterDock.Bottom, 512, 72);
		mButtonStack.Alpha = 1.0f;
		// Clearing first keeps repeated layouts from appending duplicates. Each layout stacks
		// close, menu, options, bug and console, plus restart when allowed.
		mButtonStack.ClearStack();
		
		mCloseButton.Alpha = 1.0f;
		mButtonStack.StackChild(mCloseButton, cButtonSize);
		
		mMainMenuButton.Alpha = 1.0f;
		mButtonStack.StackChild(mMainMenuButton, cButtonSize);
		
		mOptionsButton.Alpha = 1.0f;
		mButtonStack.StackChild(mOptionsButton, cButtonSize);
		
		mDebugButton.Alpha = 1.0f;
		mButtonStack.StackChild(mDebugButton, cButtonSize);
		
		mConsoleButton.Alpha = 1.0f;
		mButtonStack.StackChild(mConsoleButton, cButtonSize);
		
		if (allowDebug)
		{
			mButtonStack.StackChild(mRestartButton, cButtonSize);
		}

		MarkDirtyRecursive();
	}

	private string GetPausedString()
	{
		return FLoc.GetString("PageGame.PauseMenu.Title");
	}
	
	private string GetPausedResumeIcon()
	{
		return "IconPauseButton.png";
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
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
			// The main-menu button is usable only while the sim world state is Active. With no
			// world, or in any other state, it is disabled.
			if (FApp.VisWorld != null && FApp.VisWorld.SimWorld != null) 
			{
				if (FApp.VisWorld.SimWorld.State == FSimWorld.States.Active || FApp.VisWorld.SimWorld.State == FSimWorld.States.Active)
				{
					mMainMenuButton.Enable(true, false);
				}
				else
				{
					mMainMenuButton.Disable(true, true);
				}
			}
			else 
			{
				mMainMenuButton.Disable(true, true);
			}
	}

	public override bool HandleInput()
	{
		// Escape is consumed whenever PageVisWorld exists, but the menu is toggled only when that
		// page is on stage.
		if (Input.GetKeyDown(KeyCode.Escape) && FApp.PageVisWorld != null)
		{
			if (FApp.PageVisWorld.OnStage)
			{
				FApp.PageVisWorld.ToggleMenuButton();
			}
			return true;
		}
		return false;
	}
	
	public override void TransitionOut()
	{
		TransitionOut(mDialog);
	}

	#region Handlers

	/// <summary>
	/// Closes the overlay by toggling the menu, but only while PageVisWorld is on stage.
	/// </summary>
	protected void HandleCloseButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		if (FApp.PageVisWorld.OnStage)
		{
			FApp.PageVisWorld.ToggleMenuButton();
		}
	}
	
	protected void HandleMainMenuButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");

		// Both the yes action and the later callback argument run ConfirmMainMenu. The No action
		// is null.
		FApp.HUD.OpenYesNoDialog(FLoc.GetString("QuitGameTitle"),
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
	
	protected void HandlePauseResumeButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
	}
	
	/// <summary>
	/// Pregame is checked for every game type here, so any match in pregame quits rather than
	/// concedes.
	/// </summary>
	protected void ConfirmMainMenu(int foo)
    {
        bool pregame = false;
        if (FApp.VisWorld != null && FApp.VisWorld.SimWorld != null)
        {
            pregame = FApp.VisWorld.SimWorld.IsPregame;
        }

		// A concede is sent at most once per world. Otherwise the player quits without conceding.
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

	protected void HandleOptionsButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.HUD.PushPage(FApp.HUD.PageOptions);
	}

	protected void HandleRestartButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");

		// Both the yes action and the later callback argument run ConfirmRestart with -1 for foo.
		FApp.HUD.OpenYesNoDialog(FLoc.GetString("RestartGameTitle"),
			FLoc.GetString("RestartGameDescription"),
			FLoc.GetString("YesButton"),
			() => this.ConfirmRestart(-1),
			FLoc.GetString("NoButton"),
			null,
			() => this.ConfirmRestart(-1),
			null,
			TransitionStyles.Right,
			FPageOkDialog.AndroidBackButtonType.Button1
		);
	}

	/// <summary>
	/// Restarts with no further checks; LayoutPage stacks this button only in Observer mode.
	/// </summary>
	protected void ConfirmRestart(int foo)
	{
		FApp.RestartGame();
		TransitionOut(mDialog);
	}
	
	protected void HandleDebugButton(FUIButton button, FTouch touch)
	{
		FPluginRelay.ReportBug();
	}

	protected void HandleConsoleButton(FUIButton button, FTouch touch)
	{
		// Unlike the other handlers, this one plays no button sound before toggling the console.
		FApp.HUD.PageDebug.ToggleConsole();
	}

	#endregion
	#region Screen shot
	
	/// <summary>
	/// Hides only the dialog while the page is on stage, and ScreenShotOff restores it. Off-stage
	/// calls do nothing.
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
