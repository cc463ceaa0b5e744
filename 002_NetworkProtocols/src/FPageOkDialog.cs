/*
 * Builds a modal dialog whose Setup methods mostly store sizes, texts and actions. Layout places
 * everything from those fields, reached through Finish or through LayoutPage when the page is
 * added to the stage, so a Setup call made afterwards shows only at the next layout. Button
 * presses, keys, the back key, the close button, the screen collider and the timeout each call
 * Close, which transitions mDialog out, and run their stored action. Subclasses override Layout to
 * move parts after the base layout has placed them.
 */
using System;
using UnityEngine;

/// <summary>
/// Modal dialog page: a background with a title bar, body text, an optional visual, and one or two
/// buttons. The Setup methods fill it, Finish lays it out, then it is pushed. A button press runs its
/// action and closes the dialog; Return and Escape run the return and escape actions, the back key the
/// button AndroidBackButton names.
/// </summary>
public class FPageOkDialog : FUIPage
{
	/// <summary>
	/// This names which button's action the back key runs on mobile; None leaves the back key
	/// unhandled.
	/// </summary>
	public enum AndroidBackButtonType
	{
		None,
		Button0,
		Button1
	}

	public static readonly Vector2 cDefaultSize = new Vector2(800f, 480f);
	public const float cMargin = 32f;

	protected Vector2 mSize = cDefaultSize;
	protected Vector2 mBodySize = Vector2.zero;
	protected float mBorderMargin = 0f;

	protected FUICollider mScreenCollider;
	protected FNode mDialog;
	protected FUICollider mDialogCollider;
	protected FSlicedSprite mBackground;
	protected FSlicedSprite mBorder;
	protected Vector2 mBorderSize = Vector2.zero;
	protected Vector2 mBorderOffset = Vector2.zero;
	protected FUITitleBar mTitleBar;

	protected FLabel mBodyLabel;
	/// <summary>
	/// When this is false, Layout computes mBodySize itself and overwrites any stored value.
	/// </summary>
	protected bool mCustomTextLayout = false;
	protected Vector2 mTextOffset = Vector2.zero;
	protected InnerDock mTextDock = InnerDock.Center;

	protected FNode mVisualNode;
	protected Vector2 mVisualSize = Vector2.zero;
	protected Vector2 mVisualOffset = Vector2.zero;

	protected FUIButton mButton;
	protected Vector2 mButtonSize = FUIButton.DefaultSize;
	/// <summary>
	/// By default the button sits 32 above the bottom edge. Layout uses this field only after
	/// SetButton0Aligment turns on the custom layout, and only for a single button.
	/// </summary>
	protected Vector2 mButtonOffset = new Vector2(0f, cMargin);
	protected InnerDock mButtonDock = InnerDock.Bottom;
	protected bool mButtonCustomLayout = false;
	protected FUIButton mButton1;

	protected FUIToggleButton mToggleButton;
	protected float mToggleWidth;
	protected float mToggleOffset;

	protected FUISpinner mSpinner;
	protected InnerDock mSpinnerDock = InnerDock.Center;
	protected Vector2 mSpinnerOffset = Vector2.zero;

	/// <summary>
	/// Button presses and the back key run the press actions after Close. Return and Escape run
	/// their own actions; the close button and screen collider run mCloseAction.
	/// </summary>
	protected Action mPress0;
	protected Action mPress1;
	protected Action mReturnPress;
	protected Action mEscapePress;
	protected Action mCloseAction;

	/// <summary>
	/// The value is null when no timeout is pending, and it is cleared again when the timeout
	/// fires.
	/// </summary>
	protected DateTime? mTimeout;
	protected Action mTimeoutAction;

	/// <summary>
	/// These events are raised after the stored press action. ClearActions does not remove their
	/// subscribers.
	/// </summary>
	public event Action Button0Press;
	public event Action Button1Press;

	public FPageOkDialog(string name) : base(name)
	{
		Modal = true;
		DarkenLower = true;
		AndroidBackButton = AndroidBackButtonType.Button0;

		mDialog = new FNode(Name + ".Dialog");
		mDialog.SetParent(this);

		mDialogCollider = new FUICollider(Name + ".DialogCollider", false);
		mDialogCollider.SetParent(mDialog);

		mBackground = new FSlicedSprite(Name + ".Background", "DialogBackground004.png");
		mBackground.SetParent(mDialog);

		mTitleBar = new FUITitleBar(Name + ".TitleBar");
		mTitleBar.SetParent(mDialog);

		mBodyLabel = new FLabel(Name + ".Body", "DefaultStyleLight", string.Empty, 36f);
		mBodyLabel.Wrap = true;
		mBodyLabel.UsesMarkup = true;
		mBodyLabel.Color = FColorNames.Get("UIBody");
		mBodyLabel.SetParent(mDialog);
	}

	public AndroidBackButtonType AndroidBackButton { get; set; }
	public FNode Dialog { get { return mDialog; } }
	public FUIButton Button0 { get { return mButton; } }
	public bool ClipContents { get { return mDialog.ClipToExtents; } set { mDialog.ClipToExtents = value; } }
	public Vector2 Size { get { return mSize; } }

	#region Setup

	public void SetupBackground()
	{
		SetupBackground(cDefaultSize);
	}

	public void SetupBackground(Vector2 size)
	{
		mSize = size;
	}

	/// <summary>
	/// An empty background or border keeps the current sprite. The border sprite is created on
	/// first use and reused, and its size is reset to the whole dialog size, so SetupBorder must
	/// come after this call to give it another size or offset.
	/// </summary>
	public void SetupBackground(Vector2 size, string background, string border, float borderMargin = 0f)
	{
		mSize = size;
		mBorderMargin = borderMargin;
		if (!string.IsNullOrEmpty(background))
		{
			mBackground.SetSprite(background);
		}
		if (!string.IsNullOrEmpty(border))
		{
			if (mBorder == null)
			{
				mBorder = new FSlicedSprite(Name + ".Border", border);
			}
			mBorder.SetSprite(border);
			mBorder.SetParent(mDialog);
			mBorderSize = size;
		}
	}

	public void SetupBorder(Vector2 size, Vector2 offset)
	{
		mBorderSize = size;
		mBorderOffset = offset;
	}

	public void SetupTitleBarBackground(string background, float alpha)
	{
		mTitleBar.SetBackground(background, alpha);
	}

	public void ShowTitleBarBackground(bool show)
	{
		mTitleBar.ShowBackground(show);
	}

	public void SetupText(string titleText, string bodyText)
	{
		mTitleBar.SetTitle(titleText);
		mBodyLabel.Text = bodyText;
	}

	public void SetupText(string titleText, string bodyText, float pointSize, Color color, bool markup, Vector2 size, Vector2 offset, InnerDock dock)
	{
		SetupText(titleText, bodyText);
		mBodyLabel.SetFont(mBodyLabel.FontName, pointSize, false);
		mBodyLabel.Color = color;
		mBodyLabel.UsesMarkup = markup;
		mBodySize = size;
		mTextOffset = offset;
		mTextDock = dock;
		mCustomTextLayout = true;
	}

	public void SetupTextJustification(FNode.Sides justificationX, FNode.Sides justificationY)
	{
		SetBodyJustification(justificationX, justificationY);
	}

	public void SetBodyJustification(FNode.Sides justificationX, FNode.Sides justificationY)
	{
		mBodyLabel.Justify(justificationX, justificationY);
	}

	public void SetupVisual(FNode visual, Vector2 size, Vector2 offset)
	{
		if (mVisualNode != null)
		{
			mVisualNode.Unparent();
		}
		mVisualNode = visual;
		mVisualSize = size;
		mVisualOffset = offset;
		// The visual must not be null. The previous visual is unparented, so only one visual shows
		// at a time.
		mVisualNode.SetParent(mDialog);
	}

	public void SetupSingleButton(string text, Action press, string background = "SpindleButtonGreen.png")
	{
		// The same press serves the button, Return and Escape, so either key acts like pressing
		// the button.
		SetupSingleButton(text, FColorNames.Get("UIBody"), background, FUIButton.DefaultSize, press, press, press);
	}

	public void SetupSingleButton(string text, Color textColor, string background, Vector2 size, Action press, Action returnPress, Action escapePress)
	{
		mButton = CreateButton(".Button0", text, textColor, background, HandleButton0);
		mButtonSize = size;
		mPress0 = press;
		// Unlike SetupButton2 in the marketing dialog, this replaces the return and escape actions
		// unconditionally.
		mReturnPress = returnPress;
		mEscapePress = escapePress;
	}

	public void SetupDoubleButton(string text0, Action press0, string text1, Action press1, Action returnPress, Action escapePress)
	{
		// Button 0 is green and button 1 red, and both take mButtonSize. Layout puts them side by
		// side and ignores any SetButton0Aligment placement.
		mButton = CreateButton(".Button0", text0, FColorNames.Get("UIBody"), "SpindleButtonGreen.png", HandleButton0);
		mButton1 = CreateButton(".Button1", text1, FColorNames.Get("UIBody"), "SpindleButtonRed.png", HandleButton1);
		mPress0 = press0;
		mPress1 = press1;
		mReturnPress = returnPress;
		mEscapePress = escapePress;
	}

	protected FUIButton CreateButton(string suffix, string text, Color textColor, string background, Action<FUIButton, FTouch> handler)
	{
		FUIButton button = new FUIButton(Name + suffix);
		button.SetBackground(background);
		button.SetForegroundColor(textColor);
		button.SetText(text, "DefaultStyleStroke", 36f);
		button.AddHandleRelease(handler);
		button.SetParent(mDialog);
		return button;
	}

	public void SetButton0Aligment(Vector2 size, Vector2 offset, InnerDock dock)
	{
		mButtonSize = size;
		mButtonOffset = offset;
		mButtonDock = dock;
		mButtonCustomLayout = true;
	}

	public void SetButton0Text(string text)
	{
		if (mButton != null)
		{
			mButton.SetText(text);
		}
	}

	public void SetButton0Visible(bool visible)
	{
		if (mButton == null)
		{
			return;
		}
		if (visible)
		{
			mButton.SetParent(mDialog);
		}
		else
		{
			mButton.Unparent();
		}
	}

	public void SetupToggleButton(string text, string name, float pointSize, float width, float offset, bool isChecked, Action<FUIButton, FTouch> handler)
	{
		mToggleButton = new FUIToggleButton(Name + "." + name);
		mToggleButton.SetText(text, "DefaultStyleLight", pointSize, width, false, offset);
		mToggleButton.Checked = isChecked;
		mToggleButton.AddHandleRelease(handler);
		mToggleButton.SetParent(mDialog);
		mToggleWidth = width;
		mToggleOffset = offset;
	}

	/// <summary>
	/// A full-screen collider behind the dialog; with closeOnPress a tap outside the dialog runs the
	/// close action and closes it.
	/// </summary>
	public void SetupScreenCollider(bool closeOnPress = true, Action closeAction = null)
	{
		if (mScreenCollider == null)
		{
			mScreenCollider = new FUICollider(Name + ".ScreenCollider", false);
			mScreenCollider.SetParent(this);
			mScreenCollider.MoveToBottom();
		}
		// Removing the handler first keeps it registered once across repeated calls and lets
		// closeOnPress false turn it off. A null closeAction keeps the earlier one.
		mScreenCollider.RemoveSignalRelease(HandleScreenCollider);
		if (closeOnPress)
		{
			mScreenCollider.AddSignalRelease(HandleScreenCollider);
		}
		if (closeAction != null)
		{
			mCloseAction = closeAction;
		}
	}

	public void TurnOnCloseButton(bool on = true, Action closeAction = null)
	{
		if (closeAction != null)
		{
			mCloseAction = closeAction;
		}
		// The close button runs HandleCloseButton, which closes the dialog and then runs
		// mCloseAction.
		mTitleBar.SetCloseButton(HandleCloseButton, on);
	}

	public void TurnOnSpinner(InnerDock dock = InnerDock.Center, float offsetX = 0f, float offsetY = 0f)
	{
		if (mSpinner == null)
		{
			mSpinner = new FUISpinner();
			mSpinner.InitializeSpinner();
		}
		mSpinnerDock = dock;
		mSpinnerOffset = new Vector2(offsetX, offsetY);
		mSpinner.SetParent(mDialog);
		// Docking at once lets a spinner turned on after Layout appear in place. Layout docks it
		// again only while it is still parented to the dialog, that is, not turned off.
		mSpinner.DockInside(mDialog, mSpinnerDock, 64f, 64f, mSpinnerOffset);
	}

	public void TurnOffSpinner()
	{
		if (mSpinner != null)
		{
			mSpinner.Unparent();
		}
	}

	// Past the deadline the timeout action runs once and the dialog closes.
	public void SetTimeout(DateTime deadline, Action onTimeout)
	{
		mTimeout = deadline;
		mTimeoutAction = onTimeout;
	}

	#endregion

	#region Text

	public void SetTitleText(string text)
	{
		mTitleBar.SetTitle(text);
	}

	public string GetTitleText()
	{
		return mTitleBar.Title;
	}

	public void SetBodyText(string text)
	{
		mBodyLabel.Text = text;
	}

	public string GetBodyText()
	{
		return mBodyLabel.Text;
	}

	public void HideTitle()
	{
		mTitleBar.ShowTitle(false, false);
	}

	public void HideDetails()
	{
		mBodyLabel.Unparent();
	}

	#endregion

	#region Layout

	public void Finish()
	{
		Layout();
	}

	public virtual void Layout()
	{
		// With one button 96 tall, the button area is 96 + 64 = 160; with no button it is just the
		// 32 margin.
		float buttonArea = (mButton != null ? mButtonSize.y + cMargin * 2f : cMargin);
		Vector2 titleBarSize = new Vector2(mSize.x, FUITitleBar.cDefaultHeight);

		if (mScreenCollider != null)
		{
			mScreenCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size);
		}
		mDialog.DockInside(this, InnerDock.Center, mSize);
		mDialogCollider.DockInside(mDialog, InnerDock.Center, mSize);
		mBackground.DockInside(mDialog, InnerDock.Center, mSize);
		if (mBorder != null)
		{
			mBorder.DockInside(mDialog, InnerDock.Center, mBorderSize, mBorderOffset);
		}

		mTitleBar.Layout(titleBarSize);
		mTitleBar.DockInside(mDialog, InnerDock.Top, titleBarSize, 0f, -mTitleBar.ExteriorMargin);

		if (mVisualNode != null)
		{
			mVisualNode.DockInside(mDialog, InnerDock.Center, mVisualSize, mVisualOffset);
		}

		if (mCustomTextLayout)
		{
			mBodyLabel.DockInside(mDialog, mTextDock, mBodySize, mTextOffset);
		}
		else
		{
			// The default body is 736 wide in an 800-wide dialog. Its height is what is left below
			// the title bar and above the button area, clamped at 0.
			mBodySize = new Vector2(mSize.x - cMargin * 2f, Mathf.Max(0f, mSize.y - titleBarSize.y - mTitleBar.ExteriorMargin - buttonArea));
			mBodyLabel.DockInside(mDialog, InnerDock.Bottom, mBodySize, 0f, buttonArea);
		}

		if (mButton1 != null)
		{
			// With 240-wide buttons, half is 136: the centers sit at -136 and +136, leaving a 32
			// gap between the buttons' inner edges.
			float half = (mButtonSize.x + cMargin) / 2f;
			mButton.DockInside(mDialog, InnerDock.Bottom, mButtonSize, -half, cMargin);
			mButton1.DockInside(mDialog, InnerDock.Bottom, mButtonSize, half, cMargin);
		}
		else if (mButton != null)
		{
			mButton.DockInside(mDialog, mButtonDock, mButtonSize, mButtonCustomLayout ? mButtonOffset : new Vector2(0f, cMargin));
		}

		if (mToggleButton != null)
		{
			// The toggle is a 48 square, moved left of center by half its text width and raised
			// above the button area by the toggle offset.
			mToggleButton.DockInside(mDialog, InnerDock.Bottom, 48f, 48f, -mToggleWidth / 2f, buttonArea + mToggleOffset);
		}

		if (mSpinner != null && mSpinner.Parent == mDialog)
		{
			mSpinner.DockInside(mDialog, mSpinnerDock, 64f, 64f, mSpinnerOffset);
		}

		MarkDirtyRecursive();
	}

	public override void LayoutPage()
	{
		base.LayoutPage();
		Layout();
	}

	#endregion

	#region Actions

	public void DoButton0Action()
	{
		Close();
		if (mPress0 != null)
		{
			mPress0();
		}
		if (Button0Press != null)
		{
			Button0Press();
		}
	}

	public void DoButton1Action()
	{
		Close();
		if (mPress1 != null)
		{
			mPress1();
		}
		if (Button1Press != null)
		{
			Button1Press();
		}
	}

	public void ClearActions()
	{
		mPress0 = null;
		mPress1 = null;
		mReturnPress = null;
		mEscapePress = null;
		mCloseAction = null;
		mTimeoutAction = null;
	}

	public void Close()
	{
		TransitionOut(mDialog);
	}

	protected void HandleButton0(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		DoButton0Action();
	}

	protected void HandleButton1(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		DoButton1Action();
	}

	protected void HandleCloseButton()
	{
		Close();
		if (mCloseAction != null)
		{
			mCloseAction();
		}
	}

	protected void HandleScreenCollider(FUICollider collider, FTouch touch)
	{
		HandleCloseButton();
	}

	public override bool HandleInput()
	{
		if (TransitionOutInProgress)
		{
			return false;
		}
		if (Input.GetKeyDown(KeyCode.Return) && mReturnPress != null)
		{
			// The action is read before Close and run after it, so it runs while the dialog is
			// closing. The TransitionOutInProgress check above then ignores further keys.
			Action action = mReturnPress;
			Close();
			action();
			return true;
		}
		if (Input.GetKeyDown(KeyCode.Escape) && mEscapePress != null)
		{
			Action action = mEscapePress;
			Close();
			action();
			return true;
		}
		return false;
	}

	public override bool HandleBackKey()
	{
		// The back key is handled only on mobile and not during a transition out;
		// AndroidBackButtonType.None falls through to false.
		if (!FApp.OnMobile() || TransitionOutInProgress)
		{
			return false;
		}
		switch (AndroidBackButton)
		{
			case AndroidBackButtonType.Button0: DoButton0Action(); return true;
			case AndroidBackButtonType.Button1: DoButton1Action(); return true;
		}
		return false;
	}

	#endregion

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		LayoutPage();
		TransitionIn(mDialog);
	}

	public override void TransitionOut()
	{
		TransitionOut(mDialog);
	}

	protected override void HandleUpdate()
	{
		base.HandleUpdate();
		// DateTime.Now is local time, so the deadline must be a local time too; a UTC deadline
		// would fire off by the UTC offset.
		if (mTimeout.HasValue && DateTime.Now >= mTimeout.Value)
		{
			// The timeout is cleared before anything runs, so it fires once. Its action is read
			// before Close and run after it.
			mTimeout = null;
			Action action = mTimeoutAction;
			Close();
			if (action != null)
			{
				action();
			}
		}
	}
}
