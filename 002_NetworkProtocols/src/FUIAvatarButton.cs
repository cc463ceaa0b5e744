/*
 * A button whose background is an avatar image, sized to the cAvatarProportions aspect and
 * centred, with FrameAvatar.png as an optional foreground. When the clipping helper is enabled,
 * the background is moved under a child node that fills the button, and that node clips instead of
 * the button. Layout stores the size and fits the background, and SetBackground refits it once a
 * size exists.
 */
using UnityEngine; 
 
 
 
public class FUIAvatarButton : FUIButton { 
 
	protected FNode mExtentsClippingHelper; 
	protected Vector2 mSize = Vector2.zero; 
	protected bool mUseClippingHelper = true; 
 
	public FUIAvatarButton(string name) : base(name) { 
	} 
 
	public FUIAvatarButton(string name, string avatarImage, bool useFrame, bool useClippingHelper = true) : base(name) { 
		// Must be set before SetBackground runs, because that call reads it to decide where the
		// background is parented.
		mUseClippingHelper = useClippingHelper;  
		SetBackground(avatarImage); 
		if(useFrame == true) { 
			SetForeground("FrameAvatar.png"); 
		} 
	} 
 
	public override void SetBackground(string background) { 
		base.SetBackground(background); 
		 
		if(mBackground == null) { 
			return; 
		} 
		 
		if(mUseClippingHelper == true) { 
			if(mExtentsClippingHelper == null) { 
				mExtentsClippingHelper = new FNode("ExtentsClippingHelper"); 
				mExtentsClippingHelper.SetParent(this); 
			} 
			 
			mExtentsClippingHelper.ExpandToFill(this, 0, 0); 
			 
			mBackground.Unparent(); 
			mBackground.SetParent(mExtentsClippingHelper); 
		} 
		 
		mBackground.ExpandToFill(this, 0, 0); 
		 
		// Fitting waits until Layout gives a positive height, since the aspect divides by mSize.y.
		if(mSize.y > 0) { 
			SetBackgroundExtents(); 
		} 
	} 
	 
	public void Layout(Vector2 size) { 
		mSize = size; 
		SetBackgroundExtents(); 
	} 
 
	protected void SetBackgroundExtents() { 
		if(mBackground == null) { 
			return; 
		} 
 
		float lImageAspect = cAvatarProportions.x / cAvatarProportions.y; 
		float lBackgroundAspect = mSize.x / mSize.y; 
 
		Vector2 lScale; 
		// Example: a 100 × 50 button has aspect 2, above 206/176 ≈ 1.17, so the background becomes
		// 100 wide and about 85.4 high.
		if(lImageAspect >= lBackgroundAspect) { 
			lScale = new Vector2(mSize.y * cAvatarProportions.x / cAvatarProportions.y, mSize.y); 
		} else { 
			lScale = new Vector2(mSize.x, mSize.x * cAvatarProportions.y / cAvatarProportions.x); 
		} 
		 
		mBackground.DockInside(this, InnerDock.Center, lScale); 
 
		if(mExtentsClippingHelper != null) { 
			mExtentsClippingHelper.ClipToExtents = true; 
		} else { 
			ClipToExtents = true; 
		} 
	} 
 
	public static Vector2 cAvatarProportions = new Vector2(206f, 176f); 
} 
