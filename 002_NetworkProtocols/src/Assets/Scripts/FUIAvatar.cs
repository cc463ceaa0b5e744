/*
 * Builds an avatar widget: a holder node that clips to its extents and contains an icon sprite,
 * with a sliced frame sprite added after it. SetData swaps the icon, falling back to Centurion.png
 * when given null or empty. Layout sizes all three nodes, and the first time it runs with a parent
 * it turns on nested clipping up the parent chain.
 */
using UnityEngine; 
 
 
namespace Assets.Scripts { 
	public class FUIAvatar : FNode { 
		 
		public FUIAvatar(string name) { 
			Name = name; 
 
			mAvatarHolder = new FNode(Name + ".AvatarHolder"); 
			mAvatarHolder.ClipToExtents = true; 
			mAvatarHolder.SetParent(this); 
			 
			mAvatarIcon = new FSprite(Name + ".AvatarIcon", "BlackSquare.png"); 
			mAvatarIcon.SetParent(mAvatarHolder); 
			 
			mAvatarFrame = new FSlicedSprite(Name + ".AvatarFrame", "FrameAvatar.png", -1f); 
			mAvatarFrame.SetParent(mAvatarHolder); 
		} 
		 
		public void SetData(string avatarIcon) { 
			if(string.IsNullOrEmpty(avatarIcon) == true) { 
				avatarIcon = "Centurion.png"; 
			} 
			 
			// The node is renamed to the icon file name, replacing the name given to the
			// constructor.
			Name = avatarIcon; 
			mAvatarIcon.SetSprite(avatarIcon); 
			mAvatarIcon.Color = Color.white; 
			mAvatarFrame.Color = Color.white; 
		} 
		 
		public void Layout(Vector2 size) { 
			mSize = size; 
 
			// We want to make sure the image fit's without trimming the edges 
			float lImageAspect = cAvatarProportions.x / cAvatarProportions.y; 
			float lBackgroundAspect = mSize.x / mSize.y; 
			 
			Vector2 lScale; 
			// The icon keeps the 207:176 aspect of cAvatarProportions: if that is at least the box
			// aspect, its height matches size.y; otherwise its width matches size.x. Example: a
			// 100 × 100 box has aspect 1 ≤ 1.176, so the icon is about 117.6 × 100.
			if(lImageAspect >= lBackgroundAspect) { 
				lScale = new Vector2(mSize.y * cAvatarProportions.x / cAvatarProportions.y, mSize.y); 
			} else { 
				lScale = new Vector2(mSize.x, mSize.x * cAvatarProportions.y / cAvatarProportions.x); 
			} 
			 
			mAvatarHolder.DockInside(this, InnerDock.Left, mSize); 
			mAvatarIcon.DockInside(mAvatarHolder, InnerDock.Left, lScale); 
			mAvatarFrame.DockInside(mAvatarHolder, InnerDock.Left, mSize); 
			 
			// We are alowed to layout before we are parented 
			// Because we need to support nested clipping make sure 
			// we clip all our parents till we hit the root 
			if(mNestedClippingSet == false && Parent != null) { 
				mNestedClippingSet = true; 
				Parent.SetNestedClippingRecursive(true); 
			} 
		} 
		 
		public void ShowFrame(bool show) { 
			if(show == true) { 
				mAvatarFrame.SetParent(mAvatarHolder); 
			} else { 
				// Hiding detaches the frame from the holder; showing reattaches it.
				mAvatarFrame.Unparent(); 
			} 
		} 
 
		protected FNode mAvatarHolder; 
		protected FSprite mAvatarIcon; 
		protected FSlicedSprite mAvatarFrame; 
		 
		protected Vector2 mSize = Vector2.zero; 
		/// <summary>
		/// Set once, so the recursive clipping call on the parent happens only on the first Layout
		/// that has a parent.
		/// </summary>
		protected bool mNestedClippingSet = false; 
		 
		public static Vector2 cAvatarProportions = new Vector2(207f, 176f); 
	} 
} 
