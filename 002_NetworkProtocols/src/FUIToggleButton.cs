/*
 * Button with a checked state that flips on each enabled release; it shows mForeground when
 * checked and mForegroundUnchecked when not. A second collider, which SetText attaches to the text
 * label, sends its touches to the same handlers, so tapping the label also toggles. Pressing
 * tweens the colour and scale of the background and both foregrounds toward pressed values.
 * Release and cancel return them through TweenToNormal, and only release changes Checked.
 */
using System;
using UnityEngine;

public class FUIToggleButton : FUIButton
{
	protected FSlicedSprite mForegroundUnchecked;
	protected bool mChecked;
	protected event Action<FUIToggleButton> mHandleCheckedChanged;

	private bool mLabelOnLeft;
	private float mSetTextOffset;
	private FUICollider mLabelCollider;
	private float mSetTextWidth;

	public FUIToggleButton() : this(string.Empty)
	{
		InitLabelCollider();
	}

	public FUIToggleButton(string name) : base(name)
	{
		// New toggles start checked; no listener is notified of this initial state.
		mChecked = true;
		
		InitLabelCollider();
	}

	/// <summary>
	/// The collider is created unparented and is attached to a node only in SetText.
	/// </summary>
	protected void InitLabelCollider()
	{
		mLabelCollider = new FUICollider(Name + ".LabelCollider", false);
		mLabelCollider.AddSignalPress(HandleTouchBegin);
		mLabelCollider.AddSignalMove(HandleTouchMove);
		mLabelCollider.AddSignalRelease(HandleTouchRelease);
		mLabelCollider.AddSignalCancel(HandleTouchCancel);
		mLabelCollider.ReleaseActivationDistance = 150.0f;	// Way bigger than any normal toggle, but our question dialogs are huge!
		
	}

	public bool Checked
	{
		get { return mChecked; }
		set
		{
			// Assigning the current value does nothing, so mHandleCheckedChanged fires only on
			// real changes, after visibility has been updated.
			if (mChecked == value)
			{
				return;
			}

			mChecked = value;
			SetToggleVisibility();
			if (mHandleCheckedChanged != null)
			{
				mHandleCheckedChanged(this);
			}
		}
	}

	public void SetText(string text, string font, float pointSize, float width, bool labelOnLeft, float offset)
	{
		SetText(text, font, pointSize, 3);
		mLabelOnLeft = labelOnLeft;
		mSetTextOffset = offset;
		mSetTextWidth = width;
		
		// The layout values are kept in fields, and the label is docked beside the button's left
		// or right edge, spanning width and shifted by offset.
		UpdateFormatting (mLabelOnLeft, mSetTextOffset, mSetTextWidth);

		if (mLabelCollider != null)
		{
			// Unparenting first lets repeated SetText calls re-attach the collider and resize it
			// to the current label.
			mLabelCollider.Unparent ();
			mLabelCollider.SetParent (mLabel);
			mLabelCollider.ExpandToFill(mLabel, 0, 0);
		}
	}
	private void UpdateFormatting(bool labelOnLeft, float offset, float width)
	{
		if(labelOnLeft)
		{
			
		// Both branches anchor the label vertically between the button's centre and bottom; only
		// the horizontal edge and the sign of width differ.
		mLabel.DockCustom(this, HorizSide.Left, -width+offset, this, HorizSide.Left, offset, this, VertSide.CenterY, 0, this, VertSide.Bottom, 0);
		}	
		else
		{
		mLabel.DockCustom(this, HorizSide.Right, offset, this, HorizSide.Right, width+offset, this, VertSide.CenterY, 0, this, VertSide.Bottom, 0);
		}
	}
	
	
	public void SetTextColor(Color col)
	{
		mLabel.Color = col;
	}


	public void SetForegroundUnchecked(string foreground)
	{
		if (!string.IsNullOrEmpty(foreground))
		{
			// Created on the first call and sized to fill the button; later calls only swap the
			// sprite.
			if (mForegroundUnchecked == null)
			{
				mForegroundUnchecked = new FSlicedSprite(foreground);
				mForegroundUnchecked.SetParent(this);
				mForegroundUnchecked.ExpandToFill(this, 0, 0);
			}
			else
			{
				mForegroundUnchecked.SetSprite(foreground);
			}
			mForegroundUnchecked.Color = ForegroundColorNormal;

			// Syncs visibility at once, so a new unchecked sprite stays hidden while the toggle is
			// checked.
			SetToggleVisibility();
		}
	}

	/// <summary>
	/// Shows exactly one of the two foregrounds when both exist; a missing one is skipped.
	/// </summary>
	public void SetToggleVisibility()
	{
		if (mChecked)
		{
			if (mForeground != null)
			{
				mForeground.Visible = true;
			}
			if (mForegroundUnchecked != null)
			{
				mForegroundUnchecked.Visible = false;
			}
		}
		else
		{
			if (mForeground != null)
			{
				mForeground.Visible = false;
			}
			if (mForegroundUnchecked != null)
			{
				mForegroundUnchecked.Visible = true;
			}
		}

	}

	public override void HandleTouchBegin(FUICollider button, FTouch touch)
	{
		// A disabled button reports the touch through CheckHandleDisabled and skips all tweens.
		if (!mEnabled)
		{
			CheckHandleDisabled(touch);
			return;
		}

		// Colour and each scale axis get separate tweens on the same target; they are not killed
		// here, only in TweenToNormal.
		GoTweenConfig backgroundConfig = new GoTweenConfig()
				.colorProp("Color", BackgroundColorPressed);
		if (mBackground != null)
		{	
			Go.to(mBackground, TweenTime, backgroundConfig);

			Go.to(mBackground, TweenTime, new GoTweenConfig()
				.floatProp("ScaleX", ScalePressed.x));
			Go.to(mBackground, TweenTime, new GoTweenConfig()
				.floatProp("ScaleY", ScalePressed.y));
		}

		GoTweenConfig foregroundConfig = new GoTweenConfig()
				.colorProp("Color", ForegroundColorPressed);
		if (mForeground != null)
		{
			Go.to (mForeground, TweenTime, foregroundConfig);
			Go.to(mForeground, TweenTime, new GoTweenConfig()
				.floatProp("ScaleX", ScalePressed.x));
			Go.to(mForeground, TweenTime, new GoTweenConfig()
				.floatProp("ScaleY", ScalePressed.y));
		}

		if (mForegroundUnchecked != null)
		{
			Go.to (mForegroundUnchecked, TweenTime, foregroundConfig);
			Go.to(mForegroundUnchecked, TweenTime, new GoTweenConfig()
				.floatProp("ScaleX", ScalePressed.x));
			Go.to(mForegroundUnchecked, TweenTime, new GoTweenConfig()
				.floatProp("ScaleY", ScalePressed.y));
		}
		CheckHandleTap(touch);
	}

	public override void HandleTouchRelease(FUICollider button, FTouch touch)
	{
		if (!mEnabled)
		{
			return;
		}

		// Toggling through the property fires mHandleCheckedChanged before the release handlers
		// run.
		Checked = !Checked;
		SetToggleVisibility();
		TweenToNormal();
		CheckHandleRelease(touch);
	}

	public override void HandleTouchCancel(FUICollider button, FTouch touch)
	{
		if (!mEnabled)
		{
			return;
		}

		// Cancel restores the normal appearance without toggling.
		TweenToNormal();
		CheckHandleCancel(touch);
	}

	protected override void TweenToNormal()
	{
		GoTweenConfig backgroundConfig = new GoTweenConfig()
				.colorProp("Color", BackgroundColorNormal);
		if (mBackground != null)
		{
			// Pressed tweens still running on the target are killed before the return tweens
			// start.
			Go.killAllTweensWithTarget(mBackground);
			Go.to(mBackground, TweenTime, backgroundConfig);

			Go.to(mBackground, TweenTime, new GoTweenConfig()
				.floatProp("ScaleX", ScaleNormal.x));
			Go.to(mBackground, TweenTime, new GoTweenConfig()
				.floatProp("ScaleY", ScaleNormal.y));
		}

		GoTweenConfig foregroundConfig = new GoTweenConfig()
				.colorProp("Color", ForegroundColorNormal);
		if (mForeground != null)
		{
			Go.killAllTweensWithTarget(mForeground);
			Go.to(mForeground, TweenTime, foregroundConfig);

			Go.to(mForeground, TweenTime, new GoTweenConfig()
				.floatProp("ScaleX", ScaleNormal.x));
			Go.to(mForeground, TweenTime, new GoTweenConfig()
				.floatProp("ScaleY", ScaleNormal.y));
		}

		if (mForegroundUnchecked != null)
		{
			Go.killAllTweensWithTarget(mForegroundUnchecked);
			Go.to(mForegroundUnchecked, TweenTime, foregroundConfig);

			Go.to(mForegroundUnchecked, TweenTime, new GoTweenConfig()
				.floatProp("ScaleX", ScaleNormal.x));
			Go.to(mForegroundUnchecked, TweenTime, new GoTweenConfig()
				.floatProp("ScaleY", ScaleNormal.y));
		}
	}
}
