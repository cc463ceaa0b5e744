using System;
using UnityEngine;



/// <summary>
/// Page header with a background, a centred or left-docked title, and optional close/back and
/// question buttons; call Layout after changing margins or button state.
/// </summary>
public class FUITitleBar : FNode
{
	#region Constants:
	public static float cDefaultHeight = 96f;
	public static float cDefaultExteriorMargin = 24f;
	public static float cDefaultInteriorMargin = 0f;
	public static float cDefaultTitlePointSize = 64f;
	public static float cDefaultBackButtonWidth = 135f;
	#endregion
	#region Private Data:
	protected Vector2 mSize;
	protected FSlicedSprite mBackground;
	protected FUIButton mCloseButton;
	protected bool mCloseButtonOn;
	protected bool mCloseButtonAsBack;
	protected FUIButton mQuestionButton;
	protected bool mQuestionButtonOn;
	protected FLabel mTitleLabel;
	protected float mExteriorMargin = cDefaultExteriorMargin;
	protected float mInteriorMargin = cDefaultInteriorMargin;
	protected event Action mCloseAction;
	protected event Action mQuestionAction;
	protected bool mAllowBugButton = true;
	protected bool mAllowOptionButton = true;
	#endregion
	#region CTOR:
	public FUITitleBar(string name) : base(name)
	{
		// Every child is created up front, so the show/hide methods only parent or unparent and
		// never need null checks.
		mBackground = new FSlicedSprite(Name + ".Background", "TitleBar002.png");
		mBackground.SetParent(this);

		mCloseButton = new FUIButton(Name + ".CloseButton");
		mCloseButton.SetBackground("SpindleButtonClose.png");
		mCloseButton.WantsFocus = true;
		mCloseButton.AddHandleRelease(HandleCloseButton);
		mCloseButton.SetParent(this);

		mQuestionButton = new FUIButton(Name + ".QuestionButton");
		mQuestionButton.SetBackground("SpindleButtonHint.png");
		mQuestionButton.WantsFocus = true;
		mQuestionButton.AddHandleRelease(HandleQuestionButton);
		mQuestionButton.SetParent(this);

		mTitleLabel = new FLabel(Name + ".TitleLabel", "DefaultStyleStroke", string.Empty, cDefaultTitlePointSize, true, true);
		mTitleLabel.Color = FUI.Colors.UITitle;
		mTitleLabel.SetParent(this);
	}
	#endregion
	#region Public Accessor Methods:		
	public Vector2 Size
	{
		get { return mSize; }
	}

	public float ExteriorMargin
	{
		get { return mExteriorMargin; }
		set { mExteriorMargin = value; }
	}

	public float InteriorMargin
	{
		get { return mInteriorMargin; }
		set { mInteriorMargin = value; }
	}
	
	public bool AllowBugButton
	{
		get { return mAllowBugButton; }
		set { mAllowBugButton = value; SyncBugButton(); }
	}

	public bool AllowOptionButton
	{
		get { return mAllowOptionButton; }
		set { mAllowOptionButton = value; SyncOptionButton(); }
	}

	public string Title
	{
		get { return mTitleLabel != null ? mTitleLabel.Text : null; }
		set { SetTitle(value); }
	}

	public FUIButton CloseButton
	{
		get { return mCloseButton; }
	}

	#endregion
	#region Public Mutator Methods:
	public void SetTextAlignment(FNode.Sides justificationX, 
								 FNode.Sides justificationY)
	{
		mTitleLabel.JustificationX = justificationX;
		mTitleLabel.JustificationY = justificationY;
	}

	public void SetBackground(string spriteName, float alpha)
	{
		mBackground.SetSprite(spriteName);
		mBackground.Alpha = alpha;
	}

	public void ShowBackground(bool v)
	{
		if (v) 
			mBackground.SetParent(this);
		else 
			mBackground.Unparent();
	}


	public void SetTitle(string titleString)
	{
		mTitleLabel.Text = titleString;
	}

	public void ShowTitle(bool showTitleLabel, bool showTitleBackground)
	{
		// There are up to three things that we should appropriately display to title this Titlebar.
		// 1. Title Bar Label
		// 2. Title Bar background
		// 3. Title Bar Question Button
		// It should be possible to turn any of them off and not have them appear in the UI.

		ShowBackground(showTitleBackground);

		if (showTitleLabel) 
			mTitleLabel.SetParent(this);
		else 
			mTitleLabel.Unparent();

	}

	public void SetTitleTextWrap(bool wrap)
	{
		mTitleLabel.Wrap = wrap;

	}

	public void SetCloseButton(Action closeAction, bool closeButtonOn = true)
	{
		// this function acts as a hookup so we can define which action we want
		// to happen on close in different ways.
		// so we can have it pop back a page, close the title bar, etc.
		if (closeAction != null)
		{
			// Remove-then-add keeps repeated calls from stacking the same handler.
			mCloseAction -= closeAction;
			mCloseAction += closeAction;
		}

		// The flag is what Layout reads, so it must be set here as well as the button shown.
		mCloseButtonOn = closeButtonOn;

		ShowCloseButton(mCloseButtonOn);
	}

	public void SetCloseButtonAsBack()
	{
		mCloseButton.SetBackground("ButtonBack2.png");
		// Layout reads this flag to widen the button to cDefaultBackButtonWidth and drop its
		// vertical nudge.
		mCloseButtonAsBack = true;
	}

	public void ShowCloseButton(bool v = true)
	{
		// Title bar close button
		if (v) 
			mCloseButton.SetParent(this);
		else
			mCloseButton.Unparent();
	}

	public void SetQuestionButton(Action questionAction, bool questionButtonOn = true)
	{
		if (questionAction != null)
		{
			mQuestionAction -= questionAction;
			mQuestionAction += questionAction;
		}

		mQuestionButtonOn = questionButtonOn;

		ShowQuestionButton(mQuestionButtonOn);
	}

	public void SetQuestionButtonImage(string image)
	{
		mQuestionButton.SetBackground(image);
	}

	public void ShowQuestionButton(bool v)
	{
		// 3. Title bar question button
		if (v) 
			mQuestionButton.SetParent(this);
		else 
			mQuestionButton.Unparent();
	}

	public void Layout(Vector2 size)
	{
		mSize = size;
		// The background spans the full width minus the exterior margin on each side.
		Vector2 bgSize = new Vector2(Size.x - mExteriorMargin * 2, Size.y);
		mBackground.DockInside(this, InnerDock.Top, bgSize, 0, 0);


		// some padding so the buttons aren't right agains the title bar
		Vector2 mCloseButtonSize = new Vector2(Size.y - 16,Size.y - 16);
		Vector2 mCloseButtonOffset = new Vector2(0, -2);

		if (mCloseButtonAsBack)
		{
			mCloseButtonSize.x = cDefaultBackButtonWidth;
			mCloseButtonOffset.y = 0;
		}

		Vector2 mTitleLabelMaximumSize = new Vector2(Size.x - mExteriorMargin * 2 - mInteriorMargin, Size.y);

		if (mCloseButtonOn || mQuestionButtonOn)
		{
			// Set no more than mExteriorMargin from the edge of the titlebar, and separately use what we have remaining to let the text stretch from one button to the other with mInteriorMargin of buffer on each side of the text
			mTitleLabelMaximumSize.x -= mCloseButtonSize.x * 2 + mInteriorMargin + (Size.y - mCloseButtonSize.y);
			// Left-docked, offset past the margin, the question-button slot and half the leftover
			// height.
			mTitleLabel.DockInside(this, InnerDock.Left, mTitleLabelMaximumSize, -mExteriorMargin - mCloseButtonSize.x - (Size.y - mCloseButtonSize.y) / 2, 0);
		}
		else
		{
			// Otherwise, let the text take up the remaining horizontal space, with mInteriorMargin of buffer on each side
			mTitleLabel.DockInside(this, InnerDock.Center, mTitleLabelMaximumSize, 0, 0);
		}

		if( mCloseButton != null)
			mCloseButton.DockInside(this, InnerDock.Right, mCloseButtonSize, mExteriorMargin + (Size.y - mCloseButtonSize.y) / 2, mCloseButtonOffset.y);

		if (mCloseButtonOn)
		{
			// Enlarged hit area makes the small corner buttons easier to tap.
			mCloseButton.ColliderScale = new Vector2(1.5f,1.5f);
			mCloseButton.SetParent(this);
		}
		else
		{
			mCloseButton.Unparent();
		}

		if (mQuestionButtonOn)
		{
			mQuestionButton.ColliderScale = new Vector2(1.5f, 1.5f);
			mQuestionButton.SetParent(this);
			mQuestionButton.DockInside(this, InnerDock.Left, mCloseButtonSize, -(mExteriorMargin + (Size.y - mCloseButtonSize.y) / 2), -2);
		}
		else
		{
			mQuestionButton.Unparent();
		}
	}
	#endregion
	#region Private Methods:
	protected void HandleCloseButton(FUIButton button, FTouch touch)
	{
		if (mCloseAction != null)
		{
			mCloseAction();
		}
	}

	protected void HandleQuestionButton(FUIButton button, FTouch touch)
	{
		if (mQuestionAction != null)
		{
			mQuestionAction();
		}
	}

	protected void HandleBugButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		FPluginRelay.ReportBug();
	}

	protected void SyncBugButton()
	{
	}

	protected void HandleOptionButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.HUD.PushPage(FApp.HUD.PageOptions);
	}

	protected void SyncOptionButton()
	{
	}

	#endregion
}
