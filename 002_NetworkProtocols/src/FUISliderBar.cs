/*
 * Horizontal slider: a bar sprite fills the node, and a draggable button's x position maps
 * linearly to a value between MinValue and MaxValue. The button's tap, move and release/cancel
 * handlers feed NormalizedValue, which stores mValue, quantizes it when a step is set and places
 * the button through UpdateSliderButtonPos. Nothing is positioned or dragged until both
 * SetSliderBar and SetSliderButton have run. With ContinuousUpdates, listeners get the value on
 * every move; otherwise they get it once on release or cancel.
 */
using System;
using UnityEngine;



public class FUISliderBar : FDimNode
{
	protected FSlicedSprite mSliderBarSprite;
	protected FUIButton mSliderButton;

	protected Color mSliderBarColor;
	protected Color mSliderButtonColor;

	/// <summary>
	/// Current value. SetSliderValue clamps it, and the NormalizedValue setter lerps a clamped 0..1
	/// into MinValue..MaxValue before quantizing.
	/// </summary>
	protected float mValue;
	/// <summary>
	/// Touch point in the button's local space at tap time. Dragging subtracts it, so the button
	/// keeps its grab point instead of jumping its centre under the finger.
	/// </summary>
	protected Vector2 mButtonDragOffset = new Vector2(0, 0);

	protected event Action<FUISliderBar, float> mHandleSliderValueChanged;
	protected bool mDragging;

	public float MinValue;
	public float MaxValue = 1.0f;
	public float QuantizeStep = -1.0f; // If > 0, value quantizes in steps of this value. Requires Min/Max values to work

	public bool ContinuousUpdates = true;


	public FUISliderBar(string name)
	{
		if (!string.IsNullOrEmpty(name))
		{
			Name = "SliderBar" + name;
		}
		mSliderBarColor = Color.white;
		mSliderButtonColor = Color.white;

		// reset
		mValue = 0.0f;
	}

	public float NormalizedValue
	{
		get 
		{
			float norm = (mValue - MinValue)/(MaxValue-MinValue);
			if (norm<0) return 0;
			if (norm>1) return 1;
			return norm; 
		}
		set 
		{
			float norm;
			if (value<0) norm = 0;
			else
			if (value>1) norm = 1;
			else
			norm = value;
			mValue = Mathf.Lerp(MinValue, MaxValue, norm);

			// Rounds to multiples of QuantizeStep counted from zero, not from MinValue: with step
			// 2.5, a lerped 3.7 becomes 2.5.
			if (QuantizeStep>FMath.Epsilon)
			{
				mValue = Mathf.Round(mValue*1.0f/QuantizeStep)*QuantizeStep;
			}

			UpdateSliderButtonPos();
		}
	}

	public float GetSliderValue()
	{
		return mValue;
	}

	/// <summary>
	/// Clamps only: it does not quantize and does not notify value-changed listeners.
	/// </summary>
	public void SetSliderValue(float value)
	{
		mValue = Mathf.Clamp(value, MinValue, MaxValue);
		UpdateSliderButtonPos();
	}

	public Color SliderBarColor
	{
		get { return mSliderBarColor; }
		set
		{
			mSliderBarColor = value;
			if (null != mSliderBarSprite)
			{
				mSliderBarSprite.Color = value;
			}
		}
	}

	public Color SliderButtonColor
	{
		get { return mSliderButtonColor; }
		set
		{
			mSliderButtonColor = value;
			if (null != mSliderButton)
			{
				mSliderButton.Color = value;
			}
		}
	}

	public void SetSliderBar(string barSpriteName)
	{
		if (!string.IsNullOrEmpty(barSpriteName))
		{
			if (null == mSliderBarSprite)
			{
				mSliderBarSprite = new FSlicedSprite(barSpriteName);
				mSliderBarSprite.SetParent(this);
				mSliderBarSprite.ExpandToFill(this, 0, 0);
			}
			else
			{
				mSliderBarSprite.SetSprite(barSpriteName);
			}
			mSliderBarSprite.Color = mSliderBarColor;
		}
	}

	public void SetSliderButton(string buttonBackground, float width, float height, Vector2 colliderScale)
	{
		if (!string.IsNullOrEmpty(buttonBackground))
		{
			// The handlers and the width/height dock are applied only on first creation; later
			// calls change just the background, colour and collider scale.
			if (null == mSliderButton)
			{
				mSliderButton = new FUIButton(Name+"Button");
				mSliderButton.AddHandleTap(HandleButtonTap);
				mSliderButton.AddHandleMove(HandleButtonMove);
				mSliderButton.AddHandleRelease(HandleButtonRelease);
				mSliderButton.AddHandleCancel(HandleButtonCancel);
				mSliderButton.SetParent(this);
				mSliderButton.DockInside(this, InnerDock.Center, width, height, 0, 0);
			}

			mSliderButton.SetBackground(buttonBackground);
			mSliderButton.Color = mSliderButtonColor;
			mSliderButton.SetColliderScale(colliderScale);

			mSliderButton.DisableRenderLayerSharingRecursive(true);
		}
	}

	/// <summary>
	/// The button's travel limits depend on Width, so every resize repositions it.
	/// </summary>
	public override void SelfResizeExtents()
	{
		base.SelfResizeExtents();

		UpdateSliderButtonPos();
	}

	protected void UpdateSliderButtonPos()
	{
		if (null == mSliderBarSprite)
		{
			return;
		}

		if (null == mSliderButton)
		{
			return;
		}


		// The button is centred at x = 0 and travels ±(Width - button width)/2. For example, Width
		// 400 and a 40-wide button give ±180, and NormalizedValue 0.25 puts it at -90.
		float rightLimit = (Width - mSliderButton.Width) / 2;
		float leftLimit = rightLimit * -1;

		float x = Mathf.Lerp(leftLimit, rightLimit, NormalizedValue);

		mSliderButton.Position = new Vector3(x, 0);
		mSliderButton.MarkDirty();
	}

	protected void HandleButtonTap(FUIButton button, FTouch touch)
	{
		if (null == mSliderButton)
		{
			return;
		}

		// clicked on node
		mButtonDragOffset = mSliderButton.GlobalToLocal(touch.Position);
		mDragging = true;
	}

	protected void HandleButtonMove(FUIButton button, FTouch touch)
	{
		if (null == mSliderBarSprite)
		{
			return;
		}

		if (null == mSliderButton)
		{
			return;
		}

		// dragging
		if (mDragging)
		{
			var offset = GlobalToLocal (touch.Position);
			var pos = offset - mButtonDragOffset;
			float rightLimit = (mSliderBarSprite.Width - mSliderButton.Width)/2;
			float leftLimit = rightLimit * -1;
			pos.x = Mathf.Clamp(pos.x,leftLimit,rightLimit);

			pos.y = 0;
			mSliderButton.Position = pos;

			// Skips the value update when the button is as wide as the bar, which would divide by
			// zero. The NormalizedValue setter then re-places the button, so with quantization it
			// snaps to the step position.
			if (Mathf.Abs(rightLimit - leftLimit) > FMath.Epsilon)
			{
				NormalizedValue = (pos.x - leftLimit) / (rightLimit - leftLimit);

				if (ContinuousUpdates && mHandleSliderValueChanged != null)
				{
					mHandleSliderValueChanged(this, mValue);
				}
			}
		}
	}

	protected void HandleButtonRelease(FUIButton button, FTouch touch)
	{
		mDragging = false;

		// Fires once per release, even when no movement changed the value.
		if (!ContinuousUpdates && mHandleSliderValueChanged != null)
		{
			mHandleSliderValueChanged(this, mValue);
		}
	}

	protected void HandleButtonCancel(FUIButton button, FTouch touch)
	{
		mDragging = false;

		if (!ContinuousUpdates && mHandleSliderValueChanged != null)
		{
			mHandleSliderValueChanged(this, mValue);
		}
	}

	public void AddHandleSliderValueChanged(Action<FUISliderBar, float> d)
	{
		// Removing first keeps a delegate from being subscribed twice.
		mHandleSliderValueChanged -= d;
		mHandleSliderValueChanged += d;
	}

	public void RemoveHandleSliderValueChanged(Action<FUISliderBar, float> d)
	{
		mHandleSliderValueChanged -= d;
	}

}
