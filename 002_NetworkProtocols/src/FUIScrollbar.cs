/*
 * Draws a scrollbar for an FUIScrollList, made of a gutter sprite, a thumb and, in the non-mobile
 * style, two step buttons plus a clickable gutter. It subscribes to the per-frame update only
 * while on stage. Each frame it fades the bar in or out and repeats a held button's scroll.
 * Whenever the list's scroll position or content size has changed along its axis, it recolors the
 * buttons, then resizes and re-docks the thumb to match the visible fraction. Dragging the thumb
 * works the other way round, converting the thumb position into a scroll percentage. UpdateSize
 * must be called to give the parts their sizes before the layout means anything.
 */
using UnityEngine;

public class FUIScrollbar : FNode {
	public enum Orientations {
		Vertical,
		Horizontal
	}

	private static readonly Color cDefaultGutterColor = new Color(1f, 1f, 1f, 0.8f);
	private const string cDefaultGutterSprite = "ScrollBarGutter.png";
	private const string cDefaultThumbSprite = "ScrollBarPip.png";
	private const string cDefaultButtonUpSprite = "ScrollArrowUp.png";
	private const string cDefaultButtonDownSprite = "ScrollArrowDown.png";
	private const string cDefaultButtonLeftSprite = "ScrollArrowLeft.png";
	private const string cDefaultButtonRightSprite = "ScrollArrowRight.png";

	private const float cScrollBarFadeInDuration = 0.25f;
	private const float cScrollBarFadeOutDuration = 1f;

	/// <summary>
	/// The list is only read from and told to scroll. A null list turns the update and the handlers
	/// into no-ops.
	/// </summary>
	protected FUIScrollList mList = null;

	protected FUICollider mGutterCollider;
	protected Color mButtonDisabledColor = new Color(0.3f, 0.3f, 0.3f);
	
	/// <summary>
	/// When set, the next HandleUpdate refreshes even if nothing on the list changed.
	/// </summary>
	protected bool mUpdateButtons;

	protected FUIButton mButtonUp = null;
	protected FUIButton mButtonDown = null;
	protected FUIButton mThumb = null;
	protected FSlicedSprite mGutter = null;

	protected Vector2 mSize = Vector2.zero;
	protected Vector2 mLastScrollPosition = Vector2.zero;
	protected Vector2 mLastScrollNodeSize = Vector2.zero;

	/// <summary>
	/// While dragging, HandleUpdate leaves the thumb alone so it does not fight HandleThumbMove.
	/// </summary>
	protected bool mDragging = false;
	/// <summary>
	/// Touch position in the thumb's local space at press time, subtracted during drags so the
	/// thumb does not jump to center on the finger.
	/// </summary>
	protected Vector2 mDragOffset = new Vector2(0f, 0f);

	/// <summary>
	/// Held-button flags that make HandleUpdate repeat a scroll step every frame until release or
	/// cancel.
	/// </summary>
	protected bool mScrollingUp = false;
	protected bool mScrollingDown = false;

	public FUIScrollbar(string name, Orientations orientation, FUIScrollList list) : base(name) {
		this.Orientation = orientation;

		this.mList = list;

		this.MobileScrollbarStyle = true;

		this.mGutter = new FSlicedSprite(cDefaultGutterSprite, -1f);
		this.mGutter.SetParent(this);
		this.mGutter.Color = cDefaultGutterColor;

		// The gutter collider and step buttons are built only when MobileScrollbarStyle is false.
		if (!this.MobileScrollbarStyle) {
			this.mGutterCollider = new FUICollider("GutterCollider", false);
			this.mGutterCollider.SetParent(this.mGutter);
			this.mGutterCollider.AddSignalPress(this.HandleGutterPress);
			this.mGutterCollider.ExpandToFill(this.mGutter);
		}

		this.AnimateButtonScroll = true;

		if (!this.MobileScrollbarStyle) {
			this.mButtonUp = new FUIButton(Name+"ButtonUp");
			this.mButtonUp.SetParent(this);
			if (this.IsVertical) {
				this.mButtonUp.SetBackground(cDefaultButtonUpSprite);
			} else {
				this.mButtonUp.SetBackground(cDefaultButtonLeftSprite);
			}
			this.mButtonUp.AddHandleTap(this.HandleButtonUp);

			this.mButtonDown = new FUIButton(Name+"ButtonDown");
			this.mButtonDown.SetParent(this);
			if (this.IsVertical) {
				this.mButtonDown.SetBackground(cDefaultButtonDownSprite);
			} else {
				this.mButtonDown.SetBackground(cDefaultButtonRightSprite);
			}
			this.mButtonDown.AddHandleTap(this.HandleButtonDown);

			this.mButtonUp.AddHandleRelease(this.HandleButtonRelease);
			this.mButtonUp.AddHandleCancel(this.HandleButtonRelease);
			this.mButtonDown.AddHandleRelease(this.HandleButtonRelease);
			this.mButtonDown.AddHandleCancel(this.HandleButtonRelease);
		}

		this.mThumb = new FUIButton(Name+"Thumb");
		this.mThumb.SetParent(this.mGutter);
		this.mThumb.SetBackground(cDefaultThumbSprite);
		this.mThumb.AddHandleTap(this.HandleThumbTap);
		this.mThumb.AddHandleMove(this.HandleThumbMove);
		this.mThumb.AddHandleRelease(this.HandleThumbRelease);
		this.mThumb.AddHandleCancel(this.HandleThumbCancel);

		// With its collider disabled, the thumb cannot be grabbed and only shows position.
		if (this.MobileScrollbarStyle) {
			this.mThumb.Collider.Enabled = false;
		}

		this.mThumb.DisableRenderLayerSharingRecursive();
	}
	
	public Color ButtonDisabledColor {
		get { return this.mButtonDisabledColor; }
		set { this.mButtonDisabledColor = value; }
	}

	public Orientations Orientation { get; protected set; }

	public bool IsVertical {
		get { return (this.Orientation == Orientations.Vertical); }
	}

	public bool IsHorizontal {
		get { return (this.Orientation == Orientations.Horizontal); }
	}

	public bool MobileScrollbarStyle { get; protected set; }

	public FUIScrollList List {
		get { return this.mList; }
	}

	public Vector2 ButtonSize { get; protected set; }
	public Vector2 GutterSize { get; protected set; }
	public Vector2 ThumbSize { get; protected set; }

	public bool AnimateButtonScroll { get; set; }

	public bool ShouldBeVisible { get; set; }

	/// <summary>
	/// Sizes derive from the bar's size. Mobile vertical size 8x200 gives 8x16 buttons and a full
	/// 8x200 gutter, and starts hidden so it fades out. Non-mobile vertical size 20x200 gives 20x20
	/// buttons and a 20x160 gutter between them. The thumb starts at button size until HandleUpdate
	/// resizes it.
	/// </summary>
	public void UpdateSize (Vector2 size) {
		this.mSize = size;

		if (this.MobileScrollbarStyle) {
			if (this.IsVertical) {
				this.ButtonSize = new Vector2(this.mSize.x, this.mSize.x*2f);
			} else {
				this.ButtonSize = new Vector2(this.mSize.y, this.mSize.y);
			}

			this.GutterSize = new Vector2(this.mSize.x, this.mSize.y);

			this.ShouldBeVisible = false;
		} else {
			if (this.IsVertical) {
				this.ButtonSize = new Vector2(this.mSize.x, this.mSize.x);
				this.GutterSize = new Vector2(this.mSize.x, this.mSize.y-this.ButtonSize.y*2f);
			} else {
				this.ButtonSize = new Vector2(this.mSize.y, this.mSize.y);
				this.GutterSize = new Vector2(this.mSize.x-this.ButtonSize.x*2f, this.mSize.y);
			}

			this.ShouldBeVisible = true;
		}
		this.ThumbSize = this.ButtonSize;

		this.Layout();
	}

	public void Layout () {
		if (this.mGutter != null) {
			this.mGutter.DockInside(this, InnerDock.Center, this.GutterSize);
		}

		if (this.IsVertical) {
			if (this.mButtonUp != null) {
				this.mButtonUp.DockInside(this, InnerDock.Top, this.ButtonSize);
			}
			if (this.mButtonDown != null) {
				this.mButtonDown.DockInside(this, InnerDock.Bottom, this.ButtonSize);
			}
		} else {
			if (this.mButtonUp != null) {
				this.mButtonUp.DockInside(this, InnerDock.Left, this.ButtonSize);
			}
			if (this.mButtonDown != null) {
				this.mButtonDown.DockInside(this, InnerDock.Right, this.ButtonSize);
			}
		}

		if (this.mThumb != null) {
			this.mThumb.DockInside(this.mGutter, InnerDock.Center, this.ThumbSize);
		}
	}
	
	public override void HandleAddedToStage () {
		base.HandleAddedToStage();
		
		// Removing before adding keeps a repeated stage add from subscribing twice. The update is
		// forced so the bar is correct on its first frame.
		Futile.Instance.RemoveSignalUpdate(this.HandleUpdate);
		Futile.Instance.AddSignalUpdate(this.HandleUpdate);

		this.mUpdateButtons = true;
	}

	public override void HandleRemovedFromStage () {
		base.HandleRemovedFromStage();
		
		Futile.Instance.RemoveSignalUpdate(this.HandleUpdate);
	}
	
	protected override void HandleUpdate () {
		base.HandleUpdate();

		if (this.mList == null) {
			return;
		}

		if (this.MobileScrollbarStyle) {
			// The fade rate is scaled by frame time. With deltaTime 0.05, alpha rises 0.2 per
			// frame (0.25 s fade in) or falls 0.05 per frame (1 s fade out), clamped to 0..1.
			if (this.ShouldBeVisible && Alpha < 1f) {
				float newAlpha = Mathf.Min(this.Alpha+Time.deltaTime/cScrollBarFadeInDuration, 1f);
				this.Alpha = newAlpha;
			} else if (!this.ShouldBeVisible && Alpha > 0f) {
				float newAlpha = Mathf.Max(this.Alpha-Time.deltaTime/cScrollBarFadeOutDuration, 0f);
				this.Alpha = newAlpha;
			}
		}

		if (this.mScrollingUp) {
			this.DoHandleButtonUp();
		} else if (this.mScrollingDown) {
			this.DoHandleButtonDown();
		}

		// This skips all work when the scroll position and content length along the bar's axis are
		// unchanged since the last refresh.
		if (!this.mUpdateButtons) {
			if (this.IsVertical) {
				if (Mathf.Abs(this.mLastScrollPosition.y-this.mList.ScrollPosition.y) < Mathf.Epsilon && Mathf.Abs(this.mLastScrollNodeSize.y-this.mList.ScrollNodeHeight) < Mathf.Epsilon) {
					return;
				}
			} else {
				if (Mathf.Abs(this.mLastScrollPosition.x-this.mList.ScrollPosition.x) < Mathf.Epsilon && Mathf.Abs(this.mLastScrollNodeSize.x-this.mList.ScrollNodeWidth) < Mathf.Epsilon) {
					return;
				}
			}
		}

		this.mLastScrollPosition = this.mList.ScrollPosition;
		this.mLastScrollNodeSize.x = this.mList.ScrollNodeWidth;
		this.mLastScrollNodeSize.y = this.mList.ScrollNodeHeight;
		this.mUpdateButtons = false;

		if (this.mButtonUp != null) {
			if (this.IsVertical && this.mList.IsAtTop()) {
				this.mButtonUp.Color = this.mButtonDisabledColor;
			} else if (this.IsHorizontal && this.mList.IsAtLeft()) {
				this.mButtonUp.Color = this.mButtonDisabledColor;
			} else {
				this.mButtonUp.Color = Color.white;
			}
		}
		
		if (this.mButtonDown != null) {
			if (this.IsVertical && this.mList.IsAtBottom()) {
				this.mButtonDown.Color = this.mButtonDisabledColor;
			} else if (this.IsHorizontal && this.mList.IsAtRight()) {
				this.mButtonDown.Color = this.mButtonDisabledColor;
			} else {
				this.mButtonDown.Color = Color.white;
			}
		}

		if (this.IsVertical) {
			if (this.mThumb != null && this.mList.ScrollNodeHeight > 0f) {
				if (!this.mDragging) {
					// Thumb length is the visible fraction of the content. A view of 200 over
					// content of 800 gives 0.25, so a 160 gutter gets a 40 thumb, never shorter
					// than the gutter's width. At a ratio of 1 or more everything fits and the bar
					// hides.
					float ratio = this.mList.Height/this.mList.ScrollNodeHeight;
					if (ratio >= 1f) {
						this.ThumbSize = new Vector2(this.ThumbSize.x, this.GutterSize.y);
						this.mThumb.DockInside(this.mGutter, InnerDock.Center, this.ThumbSize);
						this.Visible = false;
					} else {
						this.Visible = true;
						this.ThumbSize = new Vector2(this.ThumbSize.x, Mathf.Max(ratio*this.GutterSize.y, this.GutterSize.x));

						// Position converts the clamped scroll value to a fraction of content
						// length. Content 800 and view 200 give an offset of -300, so a position
						// of 100 becomes (100+300)/800 = 0.5. That yields 80 in a 160 gutter, and
						// the thumb is docked 80 below the gutter's top.
						float scrollNodeOFfset = -(this.mList.ScrollNodeHeight-this.mList.Height)/2f;
						float adjustedScrollPosition = (Mathf.Clamp(this.mList.ScrollPosition.y, this.mList.GetMinScrollY(), this.mList.GetMaxScrollY()) - scrollNodeOFfset)/this.mList.ScrollNodeHeight;
						float pct = adjustedScrollPosition*this.GutterSize.y;
						this.mThumb.DockInside(this.mGutter, InnerDock.Top, this.ThumbSize, 0f, -pct);
					}
				}
			}
		} else {
			if (this.mThumb != null && this.mList.ScrollNodeWidth > 0f) {
				if (!this.mDragging) {
					float ratio = this.mList.Width/this.mList.ScrollNodeWidth;
					if (ratio >= 1f) {
						this.ThumbSize = new Vector2(this.GutterSize.x, this.ThumbSize.y);
						this.mThumb.DockInside(this.mGutter, InnerDock.Center, this.ThumbSize);
						this.Visible = false;
					} else {
						this.Visible = true;
						this.ThumbSize = new Vector2(Mathf.Max(ratio*this.GutterSize.x, this.GutterSize.y), this.ThumbSize.y);
						
						// Same arithmetic as vertical, but the thumb is docked from the right
						// edge, pushed by -pct.
						float scrollNodeOFfset = -(this.mList.ScrollNodeWidth-this.mList.Width)/2f;
						float adjustedScrollPosition = (Mathf.Clamp(this.mList.ScrollPosition.x, this.mList.GetMinScrollX(), this.mList.GetMaxScrollX()) - scrollNodeOFfset)/this.mList.ScrollNodeWidth;
						float pct = adjustedScrollPosition*this.GutterSize.x;
						this.mThumb.DockInside(this.mGutter, InnerDock.Right, this.ThumbSize, -pct, 0f);
					}
				}
			}
		}

		this.MarkDirtyRecursive();
	}

	/// <summary>
	/// Scrolls once right away and sets the flag so HandleUpdate keeps stepping each frame while
	/// held.
	/// </summary>
	protected void HandleButtonUp (FUIButton button, FTouch touch) {
		this.mScrollingUp = true;
		this.DoHandleButtonUp();
	}

	/// <summary>
	/// Both orientations share the up button, which steps left on a horizontal bar. Each step plays
	/// the button sound, and nothing happens at the start end.
	/// </summary>
	protected void DoHandleButtonUp () {
		if (this.IsVertical) {
			if (this.mList != null && (!this.mList.IsAtTop())) {
				FApp.SoundManager.PlaySoundSet("UIButton");
				this.mList.ScrollUpButton(this.AnimateButtonScroll);
				this.mUpdateButtons = true;
			}
		} else {
			if (this.mList != null && (!this.mList.IsAtLeft())) {
				FApp.SoundManager.PlaySoundSet("UIButton");
				this.mList.ScrollLeftButton(this.AnimateButtonScroll);
				this.mUpdateButtons = true;
			}
		}
	}

	protected void HandleButtonDown (FUIButton button, FTouch touch) {
		this.mScrollingDown = true;
		this.DoHandleButtonDown();
	}

	protected void DoHandleButtonDown () {
		if (this.IsVertical) {
			if (this.mList != null && (!this.mList.IsAtBottom())) {
				FApp.SoundManager.PlaySoundSet("UIButton");
				this.mList.ScrollDownButton(this.AnimateButtonScroll);
				this.mUpdateButtons = true;
			}
		} else {
			if (this.mList != null && (!this.mList.IsAtRight())) {
				FApp.SoundManager.PlaySoundSet("UIButton");
				this.mList.ScrollRightButton(this.AnimateButtonScroll);
				this.mUpdateButtons = true;
			}
		}
	}

	protected void HandleButtonRelease (FUIButton button, FTouch touch) {
		this.mScrollingUp = false;
		this.mScrollingDown = false;
	}

	protected void HandleThumbTap (FUIButton button, FTouch touch) {
		if (this.mList == null || this.mThumb == null) {
			return;
		}

		// The offset is stored in the thumb's own space so HandleThumbMove can keep the grab point
		// under the finger.
		this.mDragOffset = this.mThumb.GlobalToLocal(touch.Position);
		this.mDragging = true;
	}
	
	/// <summary>
	/// Pages move by one full view width or height, and are skipped when already at that end.
	/// </summary>
	public void PageRight () {
		if (this.mList != null && (!this.mList.IsAtRight())) {
			this.mList.ScrollRight(this.mList.Width, this.AnimateButtonScroll);
		}
	}
	
	public void PageLeft () {		
		if (this.mList != null && (!this.mList.IsAtLeft())) {
			this.mList.ScrollLeft(this.mList.Width, this.AnimateButtonScroll);
		}
	}
	
	public void PageUp () {
		if (this.mList != null && (!this.mList.IsAtTop())) {
			this.mList.ScrollUp(this.mList.Height, this.AnimateButtonScroll);
		}
	}
	
	public void PageDown () {
		if (this.mList != null && (!this.mList.IsAtBottom())) {
			this.mList.ScrollDown(this.mList.Height, this.AnimateButtonScroll);
		}
	}

	/// <summary>
	/// A press beyond the thumb's bounds pages one view toward that side, and a press on the
	/// thumb's span does nothing.
	/// </summary>
	protected void HandleGutterPress (FUICollider collider, FTouch touch) {
		if (this.mThumb != null) {
			Vector2 localPos = this.GlobalToLocal(touch.Position);

			if (this.IsVertical) {
				if (localPos.y > this.mThumb.Extents.yMax) {
					this.PageUp();
				} else if (localPos.y < this.mThumb.Extents.yMin) {
					this.PageDown();
				}
			} else {
				if (localPos.x > this.mThumb.Extents.xMax) {
					this.PageRight();
				} else if (localPos.x < this.mThumb.Extents.xMin) {
					this.PageLeft();
				}
			}
		}
	}

	protected void HandleThumbMove (FUIButton button, FTouch touch) {
		if (this.mList == null || this.mThumb == null) {
			return;
		}

		if (!this.mDragging) {
			return;
		}

		if (this.IsVertical) {
			// Stops on a zero-length gutter, whose drag range would be empty.
			if (this.GutterSize.y < Mathf.Epsilon) {
				return;
			}

			// When GetMinScrollY returns exactly 0, the drag is ended instead of moving the list.
			if (this.mList.GetMinScrollY() == 0f) {
				this.mDragging = false;
				return;
			}
		} else {
			if (this.GutterSize.x < Mathf.Epsilon) {
				return;
			}

			if (this.mList.GetMinScrollX() == 0f) {
				this.mDragging = false;
				return;
			}
		}

		Vector2 localPosition = this.GlobalToLocal(touch.Position);
		Vector2 offset = localPosition-this.mDragOffset;

		if (this.IsVertical) {
			// The clamp range keeps the whole thumb inside the gutter. A 160 gutter with a 40
			// thumb gives min -60 and max 60.
			float max = (this.GutterSize.y/2f)-(this.ThumbSize.y/2f);
			float min = -(this.GutterSize.y/2f)+(this.ThumbSize.y/2f);
			offset.x = 0f;
			offset.y = Mathf.Clamp(offset.y, min, max);

			// The top end maps to 0 and the bottom to 1. With min -60 and max 60, y=60 gives 0,
			// y=0 gives 0.5 and y=-60 gives 1.
			float pct = 1f - ((offset.y-min)/(max-min));
			this.mList.ScrollToPercentageY(pct);

			// The gap is measured down from the top limit, e.g. y=0 with max 60 docks the thumb 60
			// below the top.
			float yAdjust = offset.y-max;
			this.mThumb.DockInside(this.mGutter, InnerDock.Top, this.ThumbSize, 0f, yAdjust);
		} else {
			float max = (this.GutterSize.x/2f)-(this.ThumbSize.x/2f);
			float min = -(this.GutterSize.x/2f)+(this.ThumbSize.x/2f);
			offset.x = Mathf.Clamp(offset.x, min, max);
			offset.y = 0f;

			// Left maps to 0 and right to 1. With min -60, x=-60 gives 0 and the thumb is docked 0
			// from the left edge.
			float pct = ((offset.x-min)/(max-min));
			this.mList.ScrollToPercentageX(pct);

			float xAdjust = offset.x-min;
			this.mThumb.DockInside(this.mGutter, InnerDock.Left, this.ThumbSize, xAdjust, 0f);
		}
	}

	protected void HandleThumbRelease (FUIButton button, FTouch touch) {
		this.mDragging = false;
	}

	protected void HandleThumbCancel (FUIButton button, FTouch touch) {
		this.mDragging = false;
	}

	/// <summary>
	/// All three root-motion overrides have empty bodies, so these calls do nothing on the
	/// scrollbar.
	/// </summary>
	public override void SetRootMotionRecursive () {
		// Prevent overriding it
	}

	public override void SetRootMotionRecursive (FNode refMotion) {
		// Prevent overriding it
	}

	public override void SetRootMotionRecursiveThisAsRoot () {
		// Prevent overriding it
	}
}
