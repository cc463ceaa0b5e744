/*
 * A touchable UI node that layers an optional background sprite, foreground sprite, focus sprite
 * and text label, each docked to the node, over a child collider that receives the touches. The
 * collider's press, move, release and cancel signals call the HandleTouch methods. While the
 * button is enabled, these tween the node's scale toward the pressed or normal values and then
 * raise the per-button events that callers register through the Add methods. A release also raises
 * one static event shared by every button, and a disabled button reports presses only through its
 * disabled event. The highlight and press effect nodes are created on first use and attached or
 * detached as children, and focus changes swap background sprites and show or hide the focus
 * sprite.
 */
using System;
using UnityEngine;

public class FUIButton : FDimNode
{
	public FUIButton(string name)
	{
		if (!string.IsNullOrEmpty(name))
		{
			// For example, "Play" becomes "ButtonPlay", and the child nodes built later take this
			// Name as a prefix, such as "ButtonPlay.Background"; a null or empty name leaves Name
			// untouched.
			Name = "Button" + name;
		}

		this.BackgroundColorNormal = Color.white;
		// While held, the background is meant to be 80% grey and the node shrinks to 95%, so a
		// 300x96 button becomes 285x91.2.
		this.BackgroundColorPressed = new Color(.8f, .8f, .8f);

		this.ForegroundColorNormal = Color.white;
		this.ForegroundColorPressed = Color.grey;

		this.ScaleNormal = Vector2.one;
		this.ScalePressed = Vector2.one * 0.95f;

		// In seconds; both the press tween and the tween back to normal scale use it.
		this.TweenTime = .05f;

		this.HighlightFXScale = 1;

		// Create the default collider and hook up its touch signals.
		this.mCollider = new FUICollider(Name, false);
		this.mCollider.AddSignalPress(HandleTouchBegin);
		this.mCollider.AddSignalMove(HandleTouchMove);
		this.mCollider.AddSignalRelease(HandleTouchRelease);
		this.mCollider.AddSignalCancel(HandleTouchCancel);
		this.mCollider.ReleaseActivationDistance = cDefaultReleaseActivationDistance;
		// The collider fills the node for now; SelfResizeExtents later docks it again using
		// ColliderScale.
		this.mCollider.SetParent(this);
		this.mCollider.ExpandToFill(this, 0, 0);
		// A caller-defined integer tag; nothing in this class reads it.
		this.Data = -1;
		// Set directly rather than through Enable, so the node's Color is left alone at
		// construction.
		this.mEnabled = true;
	}

	/// <summary>
	/// The reference size that TurnOnHighlight divides by; it is static and writable, so a change
	/// affects every button.
	/// </summary>
	public static Vector2 DefaultSize = new Vector2(300, 96);
	public const float cDefaultReleaseActivationDistance = 150f;

	public int Data { get; set; }
	public Color BackgroundColorNormal { get; set; }
	public Color BackgroundColorPressed { get; set; }
	public Color ForegroundColorNormal { get; set; }
	public Color ForegroundColorPressed { get; set; }
	public Vector2 ScaleNormal { get; set; }
	public Vector2 ScalePressed { get; set; }
	public float TweenTime { get; set; }

	/// <summary>
	/// Subscribers go through the Add and Remove methods below, which keep each delegate registered
	/// at most once.
	/// </summary>
	protected event Action<FUIButton, FTouch> mHandleTap;
	protected event Action<FUIButton, FTouch> mHandleMove;
	protected event Action<FUIButton, FTouch> mHandleDisabled;
	protected event Action<FUIButton, FTouch> mHandleRelease;
	protected event Action<FUIButton, FTouch> mHandleCancel;

	protected FSlicedSprite mBackground;
	protected FSlicedSprite mForeground;
	protected FSlicedSprite mFocusSprite;
	protected FLabel mLabel;
	protected FUICollider mCollider;
	/// <summary>
	/// Multiplies the node's extents to size the collider; (1,1) makes the touch area match the
	/// node.
	/// </summary>
	protected Vector2 mColliderScale = Vector2.one;

	protected bool mEnabled;

	protected FGameObjectNode mHighlightFX;

	/// <summary>
	/// Reading this creates the effect node if it does not exist yet; code that must not create it
	/// checks mHighlightFX instead.
	/// </summary>
	protected FGameObjectNode mLazyHighlightFX
	{
		get { return mHighlightFX ?? (mHighlightFX = new FGameObjectNode("Prefabs/UI/FXButtonLoop")); }
	}

	protected FGameObjectNode mPressFX;

	protected FGameObjectNode mLazyPressFX
	{
		get { return mPressFX ?? (mPressFX = new FGameObjectNode("Prefabs/UI/FXButtonPress")); }
	}

	public FLabel Label
	{
		get { return this.mLabel; }
	}

	public string Text
	{
		get
		{
			return mLabel != null ? mLabel.Text : string.Empty;
		}
	}

	public bool Enabled
	{
		get { return this.mEnabled; }
	}

	public Vector2 ColliderScale
	{
		get { return this.mColliderScale; }
		// Goes through SetColliderScale so the node is marked dirty and the collider is docked
		// again.
		set { this.SetColliderScale(value); }
	}

	public FUICollider Collider
	{
		get { return this.mCollider; }
	}

	public float HighlightFXScale { get; set; }

	public OuterDock TooltipDock
	{
		get
		{
			return mCollider.TooltipDock;
		}
		set
		{
			if (mCollider != null)
			{
				mCollider.TooltipDock = value;
			}
		}
	}

	public bool TooltipEnabled
	{
		get
		{
			return mCollider.TooltipEnabled;
		}
		set
		{
			mCollider.TooltipEnabled =  value;
		}
	}

	public void CancelPressForTooltip()
	{
		mCollider.CancelPressForTooltip();
	}

	public void ClearTooltip()
	{
		mCollider.ClearTooltip();
	}

	public void AddCustomTooltipTextLine(FUITooltipLine line)
	{
		mCollider.AddCustomTooltipTextLine(line);
	}

	public void AddTooltipTextLine(string locString)
	{
		this.mCollider.AddTooltipTextLine(locString);
	}

	public void AddTooltipTextLine(string locString, bool localize, Color color, HorizSide justifyX = HorizSide.CenterX)
	{
		mCollider.AddTooltipTextLine(locString, localize, color, justifyX);
	}

	public void AddSmartTooltipLine(string locString)
	{
		mCollider.AddSmartTooltipLine(locString);
	}

	public void SetTooltipFlippedX(bool flipped)
	{
		mCollider.SetTooltipFlippedX(flipped);
	}

	public string FocusBackgroundSprite { get; set; }
	public string NonFocusBackgroundSprite { get; set; }

	/// <summary>
	/// The first non-empty call creates the sprite and fills the node with it, and later calls only
	/// swap the sprite; null or empty input is ignored. Every call resets the colour to
	/// BackgroundColorNormal.
	/// </summary>
	public virtual void SetBackground(string background)
	{
		if (!string.IsNullOrEmpty(background))
		{
			if (this.mBackground == null)
			{
				this.mBackground = new FSlicedSprite(Name + ".Background", background, -1);
				this.mBackground.SetParent(this);
				this.mBackground.ExpandToFill(this, 0, 0);
			}
			else
			{
				this.mBackground.SetSprite(background);
			}

			this.mBackground.Color = this.BackgroundColorNormal;
		}
	}

	public void SetBackgroundColor(Color backgroundColor)
	{
		if (this.mBackground != null)
		{
            // Stops any running colour tween first, so it cannot overwrite the new colour.
            Go.killAllTweensWithTarget(this.mBackground);
			this.mBackground.Color = backgroundColor;
        }

		// Normal and pressed are both set to the one colour.
		this.BackgroundColorNormal = backgroundColor;
		this.BackgroundColorPressed = backgroundColor;
	}

	public void SetBackgroundAlpha(float alpha)
	{
		if (this.mBackground != null)
		{
            Go.killAllTweensWithTarget(this.mBackground);
            this.mBackground.Alpha = alpha;
        }
    }

	public void SetForeground(string foreground)
	{
		if (!string.IsNullOrEmpty(foreground))
		{
			if (this.mForeground == null)
			{
				this.mForeground = new FSlicedSprite(Name + ".Foreground", foreground, -1);
				this.mForeground.SetParent(this);
				this.mForeground.ExpandToFill(this, 0, 0);
			}
			else
			{
				this.mForeground.SetSprite(foreground);
			}

			this.mForeground.Color = this.ForegroundColorNormal;
		}
	}

	/// <summary>
	/// The colour is applied to the foreground sprite and the label alike.
	/// </summary>
	public void SetForegroundColor(Color foregroundColor)
	{
		if (this.mForeground != null)
		{
			Go.killAllTweensWithTarget(this.mForeground);
			this.mForeground.Color = foregroundColor;
        }
		if (this.mLabel != null)
		{
			Go.killAllTweensWithTarget(this.mLabel);
			this.mLabel.Color = foregroundColor;
        }

		this.ForegroundColorNormal = foregroundColor;
		this.ForegroundColorPressed = foregroundColor;
	}

	/// <summary>
	/// The focus sprite is attached as soon as it is created. HandleLoseFocus unparents it and
	/// HandleGainFocus parents it again.
	/// </summary>
	public void SetFocusSprite(string spriteName, Vector2 size)
	{
		if (!string.IsNullOrEmpty(spriteName))
		{
			if (this.mFocusSprite == null)
			{
				this.mFocusSprite = new FSlicedSprite(Name + ".FocusSprite", spriteName, -1);
				this.mFocusSprite.SetParent(this);
				this.mFocusSprite.DockInside(this, InnerDock.Center, size, 0, 0);
			}
			else
			{
				this.mFocusSprite.SetSprite(spriteName);
				this.mFocusSprite.DockInside(this, InnerDock.Center, size, 0, 0);
			}
		}
	}

	public void SetFocusSpriteExtent(Vector2 size, Vector2 offset)
	{
		if (this.mFocusSprite != null)
		{
			this.mFocusSprite.DockInside(this, InnerDock.Center, size, offset);
		}
	}

	public void SetColliderScale(Vector2 scale)
	{
		this.mColliderScale = scale;
		MarkDirtyRecursive();
	}

	public override void SelfResizeExtents()
	{
		base.SelfResizeExtents();
		// The collider stays centred and is scaled from the node's extents; for example, a 300x96
		// node with ColliderScale (1.2, 1.5) gets a 360x144 touch area that reaches past the
		// visuals.
		this.mCollider.DockInside(this, InnerDock.Center, this.Extents.width * this.mColliderScale.x, this.Extents.height * this.mColliderScale.y, 0, 0);
	}

	public static readonly Color HintTint = new Color(0.5f, 0.7f, 0.5f, 0.0f);
	public static readonly Color NewlyActiveTint = new Color(0.7f, 0.9f, 0.7f, 0.0f);

	public void JustifyText(Sides jx, Sides jy = Sides.CenterY)
	{
		if (mLabel != null)
		{
			mLabel.Justify(jx, jy);
		}
	}

	/// <summary>
	/// The label is created only on the first call, so font, pointSize and border take effect only
	/// then; later calls change only the colour and text, and SetFont changes the font.
	/// </summary>
	public void SetText(string text, string font, float pointSize = FLabel.cDefaultPointSize, float border = 14)
	{
		if (this.mLabel == null)
		{
			this.mLabel = new FLabel(Name + ".Label", font, text, pointSize, true, true, false);
			this.mLabel.SetParent(this);
			this.mLabel.ExpandToFill(this, -border, -border);
		}

		mLabel.Color = ForegroundColorNormal;
		mLabel.Text = text;
	}

	public void SetTextExtents(Vector2 size, Vector2 offset)
	{
		if (this.mLabel != null)
		{
			this.mLabel.DockInside(this, InnerDock.Center, size, offset);
		}
	}

	public void SetTextWrap(bool v)
	{
		if (this.mLabel != null)
		{
			this.mLabel.Wrap = v;
		}
	}

	public void SetFont(string newFontName, float pointSize)
	{
		if (mLabel != null)
		{
			mLabel.SetFont(newFontName, pointSize, true);
		}
	}

	/// <summary>
	/// Does nothing until the other overload has created the label.
	/// </summary>
	public void SetText(string text)
	{
		if (mLabel != null)
		{
			mLabel.Text = text;
		}
	}

	public void SetTextShrinkToFitContainer(bool v)
	{
		if (mLabel != null)
		{
			mLabel.ShrinkToFitContainer(v);
		}
	}

	/// <summary>
	/// Runs on press, not on release, so tap subscribers fire as soon as the finger goes down.
	/// </summary>
	public void CheckHandleTap(FTouch touch)
	{
		if (mHandleTap != null)
		{
			mHandleTap(this, touch);
		}
		// The press effect plays only while the highlight effect is attached. Unparenting and
		// parenting it again restarts it, sized to the button and moved to the bottom of the child
		// order.
		if (mHighlightFX != null && mHighlightFX.Parent != null)
		{
			mLazyPressFX.Unparent();
			mLazyPressFX.SetParent(this);
			mLazyPressFX.DockInside(this, InnerDock.Center, Width, Height, 0f, 0f);
			mLazyPressFX.MoveToBottom();
		}
	}

	public void CheckHandleDisabled(FTouch touch)
	{
		if (mHandleDisabled != null)
		{
			mHandleDisabled(this, touch);
		}
	}

	/// <summary>
	/// The per-button release handlers run first, then the static generic ones.
	/// </summary>
	public void CheckHandleRelease(FTouch touch)
	{
		if (mHandleRelease != null)
		{
			mHandleRelease(this, touch);
		}
		if (sHandleGenericRelease != null)
		{
			sHandleGenericRelease(this);
		}
	}

	public void CheckHandleCancel(FTouch touch)
	{
		if (mHandleCancel != null)
		{
			mHandleCancel(this, touch);
		}
	}

	/// <summary>
	/// A press on a disabled button raises only the disabled event, with no scale tween.
	/// </summary>
	public virtual void HandleTouchBegin(FUICollider button, FTouch touch)
	{
		if (!mEnabled)
		{
			CheckHandleDisabled(touch);
			return;
		}

		// Kills this node's tweens first, including a running flash or return-to-normal tween, so
		// they do not fight the pressed scale.
		Go.killAllTweensWithTarget(this);
		Go.to(this, TweenTime, new GoTweenConfig().floatProp("ScaleX", ScalePressed.x));
		Go.to(this, TweenTime, new GoTweenConfig().floatProp("ScaleY", ScalePressed.y));
		
		CheckHandleTap(touch);
	}

	public virtual void HandleTouchMove(FUICollider button, FTouch touch)
	{
		if (!mEnabled)
		{
			return;
		}

		if (mHandleMove != null)
		{
			mHandleMove(this, touch);
		}
    }

	/// <summary>
	/// This returns early while disabled, so a button disabled while held keeps its pressed scale
	/// until ReturnToNormal or another tween resets it.
	/// </summary>
	public virtual void HandleTouchRelease(FUICollider button, FTouch touch)
	{
		if (!mEnabled)
		{
			return;
		}

		TweenToNormal();
		
		CheckHandleRelease(touch);
	}

	public virtual void HandleTouchCancel(FUICollider button, FTouch touch)
	{
		if (!mEnabled)
		{
			return;
		}

		TweenToNormal();

		CheckHandleCancel(touch);
	}

	/// <summary>
	/// Does nothing when the state already matches, unless force is set; it tints the whole node
	/// white or grey, so Enable(false) greys it the same way as Disable.
	/// </summary>
	public virtual void Enable(bool v = true, bool force = false)
	{
		if (!force && mEnabled == v)
		{
			return;
		}

		mEnabled = v;
		this.Color = mEnabled ? Color.white : Color.grey;
	}

	/// <summary>
	/// With changeColor false, the node keeps its current tint and only stops reacting to touches.
	/// </summary>
	public virtual void Disable(bool changeColor = true, bool force = false)
	{
		if (!force && !mEnabled)
		{
			return;
		}

		mEnabled = false;

		if (changeColor)
		{
			this.Color = Color.grey;
		}
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();

		// Detaches any press effect left over from an earlier press, so it does not show when the
		// button is added again.
		if (mPressFX != null && mPressFX.Parent == this)
		{
			mPressFX.Unparent();
		}
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
	}

	public delegate FNode GetTopHudPageDelegate();
	public static GetTopHudPageDelegate TopHudPage = null;

	public void ReturnToNormal()
	{
		TweenToNormal();
	}

	protected virtual void TweenToNormal()
	{
		Go.killAllTweensWithTarget(this);
		Go.to(this, TweenTime, new GoTweenConfig().floatProp("ScaleX", ScaleNormal.x));
		Go.to(this, TweenTime, new GoTweenConfig().floatProp("ScaleY", ScaleNormal.y));
	}
	
	public override bool CalculateExtents()
	{
		// The &= does not short-circuit, so the label's extents are always calculated; the result
		// is true only when both calculations return true.
		bool result = base.CalculateExtents();
		if(mLabel != null)
		{
			result &= mLabel.CalculateExtents();
		}
		return result;
	}

	public void Flash()
	{
		Flash(HintTint);
	}

	public void FlashNewlyActive(bool useColor, bool useScale)
	{
		// Also cancels any press-scale tween. The ping-pong with two iterations goes out and back:
		// the tint takes 0.2 s in all and the scale goes to 1.1 and back in 0.3 s.
		Go.killAllTweensWithTarget(this);
		if (useColor)
		{
			AdditiveTintColor = new Color(0f, 0f, 0f, 0f);
			GoTween tween = new GoTween(this, 0.1f, new GoTweenConfig().colorProp("AdditiveTintColor", NewlyActiveTint).setIterations(2, GoLoopType.PingPong));
			Go.addTween(tween);
		}
		if (useScale)
		{
			GoTween tween = new GoTween(this, 0.15f, new GoTweenConfig().floatProp("Scale", 1.1f).setIterations(2, GoLoopType.PingPong));
			Go.addTween(tween);
		}
	}

	public void Flash(Color additiveColor)
	{
		Go.killAllTweensWithTarget(this);
		// The tint starts from zero, so the ping-pong comes back to a zero additive tint. HintTint
		// and NewlyActiveTint both have zero alpha.
		AdditiveTintColor = new Color(0f, 0f, 0f, 0f);
		GoTween tween = new GoTween(this, 0.2f, new GoTweenConfig().colorProp("AdditiveTintColor", additiveColor).setIterations(2, GoLoopType.PingPong));
		Go.addTween(tween);
	}

	public void ClearFlash()
	{
		AdditiveTintColor = new Color(0f, 0f, 0f, 0f);
	}

	#region Delegate Handlers
	/// <summary>
	/// Removing before adding means that registering the same delegate twice still leaves one
	/// entry; removing a delegate that is not registered changes nothing.
	/// </summary>
	public void AddHandleTap(Action<FUIButton, FTouch> d)
	{
		mHandleTap -= d;
		mHandleTap += d;
	}

	public void RemoveHandleTap(Action<FUIButton, FTouch> d)
	{
		mHandleTap -= d;
	}

	public void AddHandleMove(Action<FUIButton, FTouch> d)
	{
		mHandleMove -= d;
		mHandleMove += d;
	}

	public void RemoveHandleMove(Action<FUIButton, FTouch> d)
	{
		mHandleMove -= d;
	}

	public void AddHandleDisabled(Action<FUIButton, FTouch> d)
	{
		mHandleDisabled -= d;
		mHandleDisabled += d;
	}

	public void RemoveHandleDisabled(Action<FUIButton, FTouch> d)
	{
		mHandleDisabled -= d;
	}

	/// <summary>
	/// Drops every release subscriber at once; the other events can only be cleared one delegate at
	/// a time.
	/// </summary>
	public void ClearHandleRelease()
	{
		mHandleRelease = null;
	}

	public void AddHandleRelease(Action<FUIButton, FTouch> d)
	{
		mHandleRelease -= d;
		mHandleRelease += d;
	}

	public void RemoveHandleRelease(Action<FUIButton, FTouch> d)
	{
		mHandleRelease -= d;
	}

	/// <summary>
	/// Static and shared by all buttons; a delegate stays referenced until it is removed.
	/// </summary>
	protected static event Action<FUIButton> sHandleGenericRelease;

	public static void AddHandleGenericRelease(Action<FUIButton> d)
	{
		sHandleGenericRelease -= d;
		sHandleGenericRelease += d;
	}

	public static void RemoveHandleGenericRelease(Action<FUIButton> d)
	{
		sHandleGenericRelease -= d;
	}

	public void AddHandleCancel(Action<FUIButton, FTouch> d)
	{
		mHandleCancel -= d;
		mHandleCancel += d;
	}

	public void RemoveHandleCancel(Action<FUIButton, FTouch> d)
	{
		mHandleCancel -= d;
	}
	#endregion

	public bool IsMouseOver()
	{
		// Returns false when there is no collider or it is disabled; otherwise it hit-tests the
		// current mouse position.
		if (mCollider == null || !mCollider.Enabled)
		{
			return false;
		}
		return mCollider.ContainsPoint(Futile.GetMousePosition(), null);
	}

	public void TurnOnHighlight()
	{
		// Removing actions first cancels a pending fade-out, including its unparent call, so
		// calling this during TurnOffHighlight's fade keeps the effect.
		mLazyHighlightFX.RemoveAllActions();
		mLazyHighlightFX.SetParent(this);
		mLazyHighlightFX.DockInside(this, InnerDock.Center, 1f, 1f, 0f, 0f);
		mLazyHighlightFX.MoveToBottom();
		// The effect is scaled relative to DefaultSize; for example, a 450x96 button with
		// HighlightFXScale 1 gives ScaleX 1.5 and ScaleY 1.
		mLazyHighlightFX.ScaleX = Extents.size.x / DefaultSize.x * HighlightFXScale;
		mLazyHighlightFX.ScaleY = Extents.size.y / DefaultSize.y * HighlightFXScale;
		FEntityActionSequence seq = new FEntityActionSequence(new FEntityAction[1]
		{
			new FEntityActionSpawn(new FEntityAction[1]
			{
				new FEntityActionTweenPropertyToFloat(0.2f, "Alpha", 0, 1, GoEaseType.Linear)
			})
		});
		mLazyHighlightFX.AddAction(seq);
	}

	public void TurnOffHighlight()
	{
		// Reading mLazyHighlightFX creates the node if it is missing; a new node has no parent, so
		// the method returns here.
		if (!mLazyHighlightFX.HasParent) { return; }
		if (mHighlightFX != null)
		{
			mLazyHighlightFX.RemoveAllActions();
			// Fades alpha from 1 to 0 over 0.2 s, then unparents the node.
			FEntityActionSequence seq = new FEntityActionSequence(new FEntityAction[2]
			{
				new FEntityActionSpawn(new FEntityAction[1]
				{
					new FEntityActionTweenPropertyToFloat(0.2f, "Alpha", 1, 0, GoEaseType.Linear)
				}),
				new FEntityActionCallMethod(() => { mLazyHighlightFX.Unparent(); })
			});
			mLazyHighlightFX.AddAction(seq);
		}
	}

	/// <summary>
	/// Removes the highlight at once, without a fade, and only if the node already exists.
	/// </summary>
	public void KillHighlight()
	{
		if (mHighlightFX != null)
		{
			mLazyHighlightFX.RemoveAllActions();
			mLazyHighlightFX.Unparent();
		}
	}

	public override bool CanGainFocus()
	{
		// Disabled buttons cannot take focus.
		return mEnabled;
	}

	public override void HandleGainFocus()
	{
		base.HandleGainFocus();

		// The background sprite is swapped only if a background already exists; SetBackground also
		// resets its colour to normal.
		if (mBackground != null && !string.IsNullOrEmpty(FocusBackgroundSprite))
		{
			SetBackground(FocusBackgroundSprite);
		}

		if (mFocusSprite != null)
		{
			mFocusSprite.SetParent(this);
		}
	}

	public override void HandleLoseFocus()
	{
		if (mBackground != null && !string.IsNullOrEmpty(NonFocusBackgroundSprite))
		{
			SetBackground(NonFocusBackgroundSprite);
		}

		if (mFocusSprite != null)
		{
			mFocusSprite.Unparent();
		}

		// Unlike HandleGainFocus, the base handler runs after the sprites change.
		base.HandleLoseFocus();
	}

    public void HackBackGround()
    {
        if (mBackground != null)
        {
            // Has an effect only after SetBackground has created the background.
            mBackground.SetShouldSortByZ(true);
        }
    }

	public void SetBackgroundFlipX(bool flip)
	{
        if (mBackground != null)
        {
			// Flips by setting a negative X scale, which overwrites any other ScaleX on the
			// background.
			mBackground.ScaleX = flip ? -1 : 1;
        }
    }
}
