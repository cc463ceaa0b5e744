/*
 * Extends the ok dialog so its title bar and up to two buttons can each be given their own size,
 * dock and offset. SetupButton fills button 0 through the base class and records where it goes,
 * and SetupButton2 creates button 1 with the same press handling. Layout runs the base layout,
 * then docks each existing button again at its own placement, replacing where the base put it.
 */
using System;
using UnityEngine;

/// <summary>
/// Dialog for announcements and offers: a title bar with its own background, and buttons placed
/// freely in the dialog (SetupButton, SetupButton2) instead of the ok dialog's bottom row.
/// </summary>
public class FPageMarketingDialog : FPageOkDialog
{
	protected Vector2 mButton1Size = FUIButton.DefaultSize;
	protected Vector2 mButton1Offset = Vector2.zero;
	protected InnerDock mButton1Dock = InnerDock.Bottom;

	public FPageMarketingDialog(string name) : base(name)
	{
	}

	public FUIButton Button { get { return mButton; } }

	public void SetupTitleBar(string title, string background, float backgroundAlpha, float exteriorMargin, Action closeAction, bool closeButtonOn)
	{
		mTitleBar.SetTitle(title);
		mTitleBar.SetBackground(background, backgroundAlpha);
		mTitleBar.ExteriorMargin = exteriorMargin;
		TurnOnCloseButton(closeButtonOn, closeAction);
	}

	public void SetupButton(string text, Color textColor, string background, Vector2 size, InnerDock dock, Vector2 offset, Action press, Action returnPress, Action escapePress)
	{
		SetupSingleButton(text, textColor, background, size, press, returnPress, escapePress);
		SetButton0Aligment(size, offset, dock);
	}

	public void SetupButton2(string text, Color textColor, string background, Vector2 size, InnerDock dock, Vector2 offset, Action press, Action returnPress, Action escapePress)
	{
		mButton1 = CreateButton(".Button1", text, textColor, background, HandleButton1);
		mButton1Size = size;
		mButton1Dock = dock;
		mButton1Offset = offset;
		mPress1 = press;
		// Return and Escape actions are filled here only when empty, so those given to SetupButton
		// win when it runs first. SetupButton called after this overwrites them unconditionally.
		if (mReturnPress == null)
		{
			mReturnPress = returnPress;
		}
		if (mEscapePress == null)
		{
			mEscapePress = escapePress;
		}
	}

	public override void Layout()
	{
		base.Layout();
		if (mButton != null)
		{
			mButton.DockInside(mDialog, mButtonDock, mButtonSize, mButtonOffset);
		}
		if (mButton1 != null)
		{
			mButton1.DockInside(mDialog, mButton1Dock, mButton1Size, mButton1Offset);
		}
	}
}
