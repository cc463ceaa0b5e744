/*
 * Shows a modal dialog with a title, an OK button and a countdown until the next reward video can
 * be watched. Callers set the title with SetTitleText and the target time with SetNextVideoTime.
 * Each update rewrites the description from the current UTC time and detaches the label once that
 * time has passed. The OK button, the title bar's close button and a release anywhere on the
 * full-screen collider all go through CloseDialog, which plays a sound and transitions the dialog
 * out.
 */
using System;
using UnityEngine;

public class FPageIronSource : FUIPage
{
	#region Fields

	/// <summary>
	/// Sized to the whole screen in LayoutPage, so a release outside the dialog closes it.
	/// </summary>
	protected FUICollider mBackground;

	protected FNode mDialog;

	protected FSlicedSprite mDialogBackground;
	protected FUITitleBar mTitleBar;

	protected FLabel mDescriptionText;

	protected FUIButton mOKButton;

	protected Vector2 mDialogSize = Vector2.zero;
	Vector2 mDefaultButtonSize = new Vector2(280, 96);

	/// <summary>
	/// MinValue means no countdown is set, and HandleUpdate then keeps the description detached.
	/// </summary>
	protected DateTime mNextVideoTime = DateTime.MinValue;

	#endregion

	#region Init

	public FPageIronSource(string name) : base(name)
	{
		this.TransitionDialogInEaseType = GoEaseType.CubicOut;
		this.TransitionDialogOutEaseType = GoEaseType.CubicIn;
		this.TransitionDialogInTime = 0.15f;
		this.TransitionDialogOutTime = 0.15f;
		this.TransitionFadeInTime = 0.1f;
		this.TransitionFadeOutTime = 0.1f;
		this.TransitionStyle = TransitionStyles.ScalePosition;
		this.Modal = true;
		this.SepiaUnder = true;

		this.mBackground = new FUICollider(this.Name + ".Collider", false);
		this.mBackground.SetParent(this);
		this.mBackground.AddSignalRelease(HandleScreenColliderTouchRelease);

		this.mDialog = new FNode(this.Name + ".Dialog");
		this.mDialog.SetParent(this);

		this.mDialogBackground = new FSlicedSprite(this.Name + ".DialogBackground", "DialogBackground004.png");
		this.mDialogBackground.SetParent(this.mDialog);

		this.mOKButton = FUI.Buttons.AllocateStandardButton2("OkButton", HandleBackButton);
		this.mOKButton.SetParent(this.mDialog);

		// Title
		this.mTitleBar = new FUITitleBar(this.Name + ".TitleBar");
		// The title starts empty and is filled in later through SetTitleText.
		this.mTitleBar.SetTitle(string.Empty);
		this.mTitleBar.SetCloseButton(this.CloseDialog, true);
		this.mTitleBar.SetParent(this.mDialog);

		// Description
		this.mDescriptionText = new FLabel(this.Name + ".Description", "DefaultStyle", string.Empty, 48.0f, true, true);
		this.mDescriptionText.Color = FColorNames.Get("UIBody");
		this.mDescriptionText.SetParent(this.mDialog);
	}

	#endregion

	#region Virtual Implementations

	public override void LayoutPage()
	{
		base.LayoutPage();

		Vector2 size = new Vector2(800.0f, 640.0f);
		Vector2 titleBarSize = new Vector2(size.x, FUITitleBar.cDefaultHeight);

		this.mBackground.SetSize(Futile.Screen.Size);
		this.mBackground.DockInside(this, InnerDock.Center, Futile.Screen.Size, 0, 0);
		this.mDialog.DockInside(this, InnerDock.Center, size, 0, 0);
		this.mDialogBackground.DockInside(this.mDialog, InnerDock.Center, size, 0, 0);
		this.mTitleBar.Layout(titleBarSize);
		this.mTitleBar.DockInside(this.mDialog, InnerDock.Bottom, titleBarSize, 0, -this.mTitleBar.ExteriorMargin);
		this.mDescriptionText.DockInside(this.mDialog, InnerDock.Center, new Vector2(800, 200), 0, -16);
		this.mOKButton.DockInside(this.mDialog, InnerDock.Top, mDefaultButtonSize, 0, 50);
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		this.TransitionIn(this.mDialog);
	}

	public void SetTitleText(string text)
	{
		// A null title is ignored, so the previous title stays.
		if (text != null)
			this.mTitleBar.Title = text;
	}

	#endregion

	public void SetNextVideoTime(DateTime nextTime)
	{
		mNextVideoTime = nextTime;
	}

	protected override void HandleUpdate()
	{
		base.HandleUpdate();

		// Without player meta the label is left as it was.
		if (FApp.PlayerMeta != null)
		{
			DateTime currentTime = FApp.UtcNow;

			// Example: if mNextVideoTime is 90 seconds after now, ts.TotalSeconds is 90 and the
			// label shows that interval in the localized short form. Once now reaches the target,
			// the else branch removes the label.
			if ((currentTime < mNextVideoTime) && (mNextVideoTime > DateTime.MinValue))
			{
				TimeSpan ts = mNextVideoTime - (currentTime);
				string timeLeft = FGameUtil.LocalizedTimeIntervalToShortString((float)ts.TotalSeconds, 2, false, 1, 1, 1, 1, 1);

				mDescriptionText.Text = FLoc.Format("IronSource.NextVideoAvailableIn.Format", timeLeft);

				// The parent check avoids re-parenting the label on every frame while the
				// countdown runs.
				if (mDescriptionText.Parent != mDialog)
				{
					mDescriptionText.SetParent(mDialog);
				}
			}
			else
			{
				mDescriptionText.Unparent();
			}
		}
	}

	#region Buttons

	protected void HandleBackButton(FUIButton button, FTouch touch)
	{
		CloseDialog();
	}

	#endregion

	#region Events

	void HandleScreenColliderTouchRelease(FUICollider collider, FTouch touch)
	{
		CloseDialog();
	}

	#endregion

	#region Helpers

	protected void CloseDialog()
	{
		FApp.SoundManager.PlaySoundSet("UIButtonClose");
		this.TransitionOut(this.mDialog);
	}

	#endregion
}
