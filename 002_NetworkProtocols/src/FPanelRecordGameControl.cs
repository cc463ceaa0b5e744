/*
 * A fixed-size panel for playing back a recorded game. It has a title with the game's name, a
 * status line, and a row of stop, fast-forward and restart buttons. It reaches the simulation only
 * through FApp.VisWorld and its SimWorld, and each button action returns early if either is null.
 * While the panel is on stage, HandleUpdate polls every frame and rewrites the status text and
 * each button's sprite and enabled state from the playback state, so the buttons follow VisWorld
 * rather than the clicks. Speed changes move by doubling or halving between 1 and 8.
 */
using System;
using TangoSim;
using UnityEngine;

public class FPanelRecordGameControl : FNode
{
	public FPanelRecordGameControl() : base("PanelRecordGameControl")
	{
		this.mBackground = new FSlicedSprite("PanelRecordGameControl.Background", "DialogBackground004.png");
		this.mBackground.SetParent(this);
		this.mBackground.DockInside(this, InnerDock.Center, FPanelRecordGameControl.cSize, 0f, 0f);
		// The title shows the placeholder "None" until HandleAddedToStage puts in the recorded
		// game's name.
		this.mRecordGameTitle = new FLabel("DefaultStyleLight", FLoc.Format("RecordGameControl.Title", new object[]
		{
			"None"
		}), cTextPointSize, true, true, false);
		this.mRecordGameTitle.SetParent(this);
		this.mRecordGameTitle.Color = FUI.Colors.UITitle;
		this.mRecordGameTitle.Justify(FNode.Sides.Left, FNode.Sides.Bottom);
		this.mRecordGameTitle.DockInside(this, InnerDock.TopLeft, FPanelRecordGameControl.cTitleSize, cMargin, -cMargin);
		this.mRecordGameStatus = new FLabel("DefaultStyleLight", FLoc.Format("RecordGameControl.GameStopped"), cTextPointSize, true, true, false);
		this.mRecordGameStatus.SetParent(this);
		this.mRecordGameStatus.Justify(FNode.Sides.Right, FNode.Sides.Bottom);
		this.mRecordGameStatus.DockInside(this, InnerDock.TopRight, FPanelRecordGameControl.cStatusSize, -cMargin, -cMargin);
		this.mButtonStack = new FNodeStack("RecordGameControl.ButtonStack", FNodeStack.Modes.Horizontal, 16f);
		this.mButtonStack.SetParent(this);
		this.mStopButton = new FUIButton("RecordGameControl.ButtonStop");
		this.mStopButton.AddHandleRelease(new Action<FUIButton, FTouch>(this.HandleButtonStop));
		this.mStopButton.SetBackground("SpindleButtonStop.png");
		this.mFastForwardButton = new FUIButton("RecordGameControl.ButtonFastForward");
		this.mFastForwardButton.AddHandleRelease(new Action<FUIButton, FTouch>(this.HandleButtonFastForward));
		this.mFastForwardButton.SetBackground("SpindleButtonFastForward.png");
		this.mRestartButton = new FUIButton("RecordGameControl.ButtonRestart");
		this.mRestartButton.AddHandleRelease(new Action<FUIButton, FTouch>(this.HandleButtonRestart));
		this.mRestartButton.SetBackground("SpindleButtonReplay.png");
		// The stack is 32 narrower than the panel (428 of 460) and sits cMargin above the bottom.
		// Each button is 72x72, with 16 between buttons.
		this.mButtonStack.DockInside(this, InnerDock.Bottom, new UnityEngine.Vector2(FPanelRecordGameControl.cSize.x - 32f, FPanelRecordGameControl.cButtonSize), 0f, cMargin);
		this.mButtonStack.ClearStack(false);
		this.mButtonStack.StackChild(this.mStopButton, new UnityEngine.Vector2(FPanelRecordGameControl.cButtonSize, FPanelRecordGameControl.cButtonSize), default(UnityEngine.Vector2));
		this.mButtonStack.StackChild(this.mFastForwardButton, new UnityEngine.Vector2(FPanelRecordGameControl.cButtonSize, FPanelRecordGameControl.cButtonSize), default(UnityEngine.Vector2));
		this.mButtonStack.StackChild(this.mRestartButton, new UnityEngine.Vector2(FPanelRecordGameControl.cButtonSize, FPanelRecordGameControl.cButtonSize), default(UnityEngine.Vector2));
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		// Removing before adding keeps the update handler registered only once.
		Futile.Instance.RemoveSignalUpdate(new Action(this.HandleUpdate));
		Futile.Instance.AddSignalUpdate(new Action(this.HandleUpdate));
		if (FApp.VisWorld != null && FApp.VisWorld.SimWorld != null)
		{
			// Restart replays the game by this name, so the restart button is disabled when there
			// is no name. If VisWorld or SimWorld is null, the title and button keep their current
			// state.
			if (string.IsNullOrEmpty(FApp.VisWorld.SimWorld.RecordGameFriendlyName))
			{
				this.mRecordGameTitle.Text = FLoc.GetString("RecordGameControl.Title.Unknown");
				this.mRestartButton.Disable(true, false);
			}
			else
			{
				string gameName = FApp.VisWorld.SimWorld.RecordGameFriendlyName;
				// Names longer than 16 characters are cut to their first 16 characters followed by
				// "...".
				if (gameName.Length > 16)
				{
					gameName = gameName.Substring(0, 16) + "...";
				}
				this.mRecordGameTitle.Text = FLoc.Format("RecordGameControl.Title", new object[]
				{
					gameName
				});
				this.mRestartButton.Enable(true, false);
			}
		}
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		Futile.Instance.RemoveSignalUpdate(new Action(this.HandleUpdate));
	}

	protected override void HandleUpdate()
	{
		base.HandleUpdate();
		if (FApp.VisWorld == null)
		{
			return;
		}
		FSimWorld simWorld = FApp.VisWorld.SimWorld;
		if (simWorld == null)
		{
			return;
		}
		// Any playback state other than Playing is shown as game over, and both stop and
		// fast-forward are disabled.
		if (simWorld.PlaybackState != FSimWorld.PlaybackStates.Playing)
		{
			this.mRecordGameStatus.Text = FLoc.GetString("RecordGameControl.GameOver");
			this.mStopButton.SetBackground("SpindleButtonStop.png");
			this.mStopButton.Disable(true, false);
			this.mFastForwardButton.SetBackground("SpindleButtonFastForward.png");
			this.mFastForwardButton.Disable(true, false);
		}
		else if (FApp.VisWorld.Stopped)
		{
			// While stopped, the stop button shows a resume face and fast-forward shows a
			// single-step face, matching what TogglePlayback and HandleButtonFastForward do when
			// stopped.
			this.mRecordGameStatus.Text = FLoc.Format("RecordGameControl.GameStoppedStep", new object[]
			{
				simWorld.StepNumber
			});
			this.mStopButton.SetBackground("SpindleButtonResume.png");
			this.mStopButton.Enable(true, false);
			this.mFastForwardButton.SetBackground("SpindleButtonSingleStep.png");
			this.mFastForwardButton.Enable(true, false);
		}
		else
		{
			// GameSpeed is shown with one decimal place, so a speed of 2 reads "2.0".
			this.mRecordGameStatus.Text = FLoc.Format("RecordGameControl.GamePlaybackSpeedStep", new object[]
			{
				FApp.VisWorld.GameSpeed.ToString("F1"),
				simWorld.StepNumber
			});
			this.mStopButton.SetBackground("SpindleButtonStop.png");
			this.mStopButton.Enable(true, false);
			this.mFastForwardButton.SetBackground("SpindleButtonFastForward.png");
			this.mFastForwardButton.Enable(true, false);
		}
	}

	protected void HandleButtonStop(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		this.TogglePlayback();
	}

	protected void HandleButtonFastForward(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		if (FApp.VisWorld == null || FApp.VisWorld.SimWorld == null)
		{
			return;
		}
		// When stopped, this asks to stop again at the next step, which advances playback by one
		// step. When running, it doubles the speed 1→2→4→8, and any speed of 8 or more wraps back
		// to 1.
		if (FApp.VisWorld.Stopped)
		{
			FApp.VisWorld.RequestStopGame(FApp.VisWorld.SimWorld.StepNumber + 1);
		}
		else if (FApp.VisWorld.GameSpeed < 8f)
		{
			FApp.VisWorld.SetGameSpeed(FApp.VisWorld.GameSpeed * 2f);
		}
		else
		{
			FApp.VisWorld.SetGameSpeed(1f);
		}
	}

	protected void HandleButtonRestart(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		this.Restart();
	}

	public void Restart()
	{
		if (FApp.VisWorld == null || FApp.VisWorld.SimWorld == null)
		{
			return;
		}
		FApp.PlayRecordGame(FApp.VisWorld.SimWorld.RecordGameFriendlyName);
	}

	/// <summary>
	/// Like the fast-forward button, except that it never wraps: at 8 or above the speed is left
	/// unchanged.
	/// </summary>
	public void SpeedUp()
	{
		if (FApp.VisWorld == null || FApp.VisWorld.SimWorld == null)
		{
			return;
		}
		if (FApp.VisWorld.Stopped)
		{
			FApp.VisWorld.RequestStopGame(FApp.VisWorld.SimWorld.StepNumber + 1);
		}
		else if (FApp.VisWorld.GameSpeed == 8f)
		{
		}
		else if (FApp.VisWorld.GameSpeed < 8f)
		{
			FApp.VisWorld.SetGameSpeed(FApp.VisWorld.GameSpeed * 2f);
		}
	}

	/// <summary>
	/// Halves the speed while it is at least 2, so 8→4→2→1. Speeds below 2, including exactly 1,
	/// are left as they are. Unlike SpeedUp, this does not check Stopped.
	/// </summary>
	public void SlowDown()
	{
		if (FApp.VisWorld == null || FApp.VisWorld.SimWorld == null)
		{
			return;
		}
		if (FApp.VisWorld.GameSpeed == 1f)
		{
		}
		else if (FApp.VisWorld.GameSpeed >= 2f)
		{
			FApp.VisWorld.SetGameSpeed(FApp.VisWorld.GameSpeed / 2f);
		}
	}

	public void TogglePlayback()
	{
		if (FApp.VisWorld == null || FApp.VisWorld.SimWorld == null)
		{
			return;
		}
		if (FApp.VisWorld.Stopped)
		{
			FApp.VisWorld.RequestUnstopGame();
		}
		else
		{
			// Pausing requests a stop at the current step number. The stopped state then shows up
			// through VisWorld.Stopped in HandleUpdate.
			FApp.VisWorld.RequestStopGame(FApp.VisWorld.SimWorld.StepNumber);
		}
	}

	public static readonly UnityEngine.Vector2 cSize = new UnityEngine.Vector2(460f, 150f);

	public const float cTextPointSize = 24f;

	public const float cMargin = 16f;

	public const float cButtonSize = 72f;

	public static readonly UnityEngine.Vector2 cTitleSize = new UnityEngine.Vector2((FPanelRecordGameControl.cSize.x - 32f) * 0.6f, 32f);

	public static readonly UnityEngine.Vector2 cStatusSize = new UnityEngine.Vector2((FPanelRecordGameControl.cSize.x - 32f) * 0.4f, 64f);

	protected FSlicedSprite mBackground;

	protected FLabel mRecordGameTitle;

	protected FLabel mRecordGameStatus;

	protected FUIButton mStopButton;

	protected FUIButton mFastForwardButton;

	protected FUIButton mRestartButton;

	protected FNodeStack mButtonStack;
}
