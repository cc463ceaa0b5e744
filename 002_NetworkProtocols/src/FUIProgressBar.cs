/*
 * Draws a bar that fills from the left. The background sprite always fills the node. The midground
 * and foreground sprites are attached only while the percentage is above zero, and they are docked
 * at a width proportional to it. SetPercentage, which also sits behind the Percentage setter,
 * stores the clamped value, picks the overlay colors from the color-point lists and marks the node
 * dirty. SelfResizeExtents does the actual layout from the stored percentage, the left offset and
 * the internal margin.
 */
using System.Collections.Generic;
using UnityEngine;

public class FUIProgressBar : FNode {
	public const float cForegroundAnimationLengthDown = 0.2f;
	public const float cForegroundAnimationLengthUp = 0.4f;
	public const float cMidgroundAnimationDelay = 0.1f;
	public const float cMidgroundAnimationLength = 0.1f;

	protected FSlicedSprite mBackground;
	protected FSlicedSprite mMidground;
	protected FSlicedSprite mForeground;

	/// <summary>
	/// Fill fraction, kept within 0..1 by the Mathf.Clamp01 in SetPercentage.
	/// </summary>
	protected float mPercentage = 0f;
	/// <summary>
	/// Inset applied on every side of the overlays, so it is subtracted twice from each dimension.
	/// </summary>
	protected float mInternalMargin = 0f;

	/// <summary>
	/// Color thresholds are searched in list order, and the first point whose Percentage is at or
	/// above the value wins, so the lists must be in ascending order to act as ranges.
	/// </summary>
	protected List<FUIProgressBarPoint> mMidgroundPoints = new List<FUIProgressBarPoint>();
	protected List<FUIProgressBarPoint> mForegroundPoints = new List<FUIProgressBarPoint>();

	protected Color mDefaultMidgroundColor = Color.white;
	protected Color mDefaultForegroundColor = Color.white;

	// ProgressBars can have an offset applied if you wish to exclude lower percentages (as in the case of an XP Levelbar)
	protected float mLeftOffsetPercentage = 0.1f;

	/// <summary>
	/// Midground and foreground start unparented, so a new bar shows only its background until
	/// SelfResizeExtents sees a percentage above zero.
	/// </summary>
	public FUIProgressBar (string name, string background, string midground, string foreground) : base(name) {
		this.mBackground = new FSlicedSprite(background, -1f);
		this.mBackground.SetParent(this);
		this.mBackground.ExpandToFill(this);

		this.mMidground = new FSlicedSprite(midground, -1f);
		this.mMidground.Unparent();
		this.mMidground.Color = this.DefaultMidgroundColor;

		this.mForeground = new FSlicedSprite(foreground, -1f);
		this.mForeground.Unparent();
		this.mForeground.Color = this.DefaultForegroundColor;

		this.mForeground.NoRenderLayerSharing = true;
		this.mMidground.NoRenderLayerSharing = true;
		this.mBackground.NoRenderLayerSharing = true;
	}

	// getters and setters
	public float LeftOffsetPercentage {
		get { return this.mLeftOffsetPercentage; }
		set { this.mLeftOffsetPercentage = value; }
	}
	public float Percentage {
		get { return this.mPercentage; }
		set { SetPercentage(value, false, false); }
	}
	public Color DefaultMidgroundColor {
		get { return this.mDefaultMidgroundColor; }
		set { this.mDefaultMidgroundColor = value;  }
	}
	public Color DefaultForegroundColor {
		get { return this.mDefaultForegroundColor; }
		set { this.mDefaultForegroundColor = value;  }
	}

	public override void SelfResizeExtents () {
		base.SelfResizeExtents ();

		// At zero or below, the overlays are detached instead of being docked at zero width, so
		// nothing but the background draws.
		if (mPercentage <= 0) {
			if (this.mMidground.HasParent) {
				this.mMidground.Unparent();
			}
			if (this.mForeground.HasParent) {
				this.mForeground.Unparent();
			}

			return;
		} else {
			if (this.mMidground.Parent != this) {
				this.mMidground.SetParent(this);
			}
			if (this.mForeground.Parent != this) {
				this.mForeground.SetParent(this);
			}
		}

		Rect extents = this.Extents;
		// The margin comes off both sides, e.g. width 200 with margin 4 gives 192 for the
		// overlays.
		float width = extents.width - this.mInternalMargin*2;
		float height = extents.height - this.mInternalMargin*2;

		float percentage = this.mPercentage;

		// This remaps 0..1 onto offset..1. With offset 0.1 and percentage 0.5 the fill is
		// 0.5*0.9+0.1 = 0.55. Zero never reaches here, so an empty bar is hidden rather than shown
		// at the offset.
		if (this.mLeftOffsetPercentage > 0f) {
			float end = 1f-this.mLeftOffsetPercentage;
			percentage = (this.mPercentage*end)+this.mLeftOffsetPercentage;
		}
		
		this.mMidground.DockInside(this, InnerDock.Left, width * percentage, height, this.mInternalMargin, 0f);
		this.mForeground.DockInside(this, InnerDock.Left, width * percentage, height, this.mInternalMargin, 0f);
	}

	public void SetInternalMargin (float v) {
		this.mInternalMargin = v;
	}

	public Color GetMidgroundColor (float percentage) {
		for (int i = 0; i < this.mMidgroundPoints.Count; i++) {
			if (percentage <= this.mMidgroundPoints[i].Percentage) {
				return this.mMidgroundPoints[i].Color;
			}
		}

		return this.DefaultMidgroundColor;
	}

	/// <summary>
	/// Keeps the list ascending by inserting before the first strictly greater point. A duplicate
	/// percentage lands after the existing equal one, so the existing one keeps winning lookups.
	/// </summary>
	public void AddForegroundPoint (float percentage, Color color) {
		for (int i = 0; i < this.mForegroundPoints.Count; i++) {
			if (this.mForegroundPoints[i].Percentage > percentage) {
				this.mForegroundPoints.Insert(i, new FUIProgressBarPoint(percentage, color));
				return;
			}
		}

		this.mForegroundPoints.Add(new FUIProgressBarPoint(percentage, color));
	}

	/// <summary>
	/// With points 0.3 red and 0.7 yellow, a value of 0.2 gives red, 0.5 gives yellow and 0.8
	/// matches none, so it falls back to DefaultForegroundColor.
	/// </summary>
	public Color GetForegroundColor (float percentage) {
		for (int i = 0; i < this.mForegroundPoints.Count; i++) {
			if (percentage <= this.mForegroundPoints[i].Percentage) {
				return this.mForegroundPoints[i].Color;
			}
		}

		return this.DefaultForegroundColor;
	}

	public void SetBackgroundColor (Color color) {
		this.mBackground.Color =  color;
	}

	/// <summary>
	/// Every point is overwritten too, so a later SetPercentage cannot bring back the old threshold
	/// colors. Nothing happens when the sprite already has this color.
	/// </summary>
	public void SetForegroundColor (Color color) {
		if (this.mForeground.Color != color) {
			for (int i = 0; i < this.mForegroundPoints.Count; i++) {
				this.mForegroundPoints[i].Color = color;
			}
			this.mForeground.Color = color;
		}
	}

	public void SetPercentage (float v, bool force = false, bool skipTween = false) {
		// Changes smaller than FMath.Epsilon are ignored unless force is set.
		if (force || Mathf.Abs(this.mPercentage-v) >= FMath.Epsilon) {
			this.mPercentage = Mathf.Clamp01(v);
			Color midgroundColor = this.GetMidgroundColor(v);
			Color foregroundColor = this.GetForegroundColor(v);

			this.mForeground.Color = foregroundColor;
			this.mMidground.Color = midgroundColor;

			// The new width is applied in SelfResizeExtents, not here.
			this.MarkDirtyRecursive();
		}
	}
}
