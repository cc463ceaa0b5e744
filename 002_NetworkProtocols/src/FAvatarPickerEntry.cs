/*
 * A scroll-list item showing one avatar choice: a clipped icon, a sliced frame, a lock icon and a
 * name label. The constructor builds the node tree and wires the collider's press, cancel and
 * release signals to the handlers. SetData fills the item from an avatar proto and a lock state,
 * and Layout sizes the parts from ItemSize. While a touch is held the item shrinks, and on release
 * it calls the supplied action, unless the item is locked.
 */
using UnityEngine;
using System;
using TangoMeta;
using BXPCoreUtil;

//=============================================================================
// FAvatarPickerEntry
//=============================================================================
public class FAvatarPickerEntry : FUIScrollListItem
{
	// VARIABLES: ---------------------------------------------------------------
	protected FNode     mAvatarHolder;           // Holder node for clipping
	protected FSprite   mAvatarIcon;             // The icon
	protected FSlicedSprite mAvatarFrame;        // The frame around the icon
	protected FLabel    mAvatarName;             // Avatar's name
	protected FSprite   mLockIcon;               // Lock icon to show that the avatar
												 // is currently locked
	protected bool		mLocked = false;		 // Is this avatar currently locked
	protected bool		mNew = false;			 // Is this avatar new to us
	// Collider ===============
	protected FUICollider mCollider;
	/// <summary>
	/// Callback run when an unlocked entry is released. It may be null, and then a release only
	/// restores the scale.
	/// </summary>
	protected Action<FUICollider, FTouch> mButtonPressAction = null;



	// METHODS: -----------------------------------------------------------------


	// Constructor ==============================================================
	public FAvatarPickerEntry(string name, Action<FUICollider, FTouch> buttonPressAction) : base() {
		mCollider = new FUICollider(this.Name + ".Collider");
		mCollider.SetParent(this);
		mCollider.AddSignalPress(HandlePress);
		mCollider.AddSignalCancel(HandleCancel);
		mCollider.AddSignalRelease(HandleRelease);

		Name = name;


		mAvatarHolder = new FNode(Name + ".AvatarHolder");
		mAvatarHolder.SetParent(this);
		// Layout makes the icon wider than this holder, so clipping crops the icon's sides to the
		// frame's square.
		mAvatarHolder.ClipToExtents = true;

		mAvatarIcon = new FSprite(Name + ".AvatarIcon", "BlackSquare.png");
		mAvatarIcon.SetParent(mAvatarHolder);

		mAvatarFrame = new FSlicedSprite(Name + ".AvatarFrame", "FrameAvatar.png");
		mAvatarFrame.SetParent(this);

		mLockIcon = new FSprite(Name + ".LockIcon", "Lock2.png");
		mLockIcon.SetParent(this);

		mAvatarName = new FLabel(Name + ".AvatarName", "DefaultStyleLight", string.Empty);
		mAvatarName.SetParent(this);
		mAvatarName.Color = FColorNames.Get("UIDetail");
		mAvatarName.Justify(FNode.Sides.CenterX, FNode.Sides.Bottom);

		this.mButtonPressAction = buttonPressAction;
	}



	public void SetData(FMetaProtoAvatar protoAvatar, bool isLocked, bool isNew = false)
	{
		// A null proto leaves the entry's previous contents unchanged.
		if (protoAvatar == null) {
			return;
		}

		Name = protoAvatar.Name;
		mAvatarIcon.SetSprite(protoAvatar.Icon);
		mLocked = isLocked;
		mNew = isNew;

		// Locked does not show name or tones it down
		if (mLocked) {
			mAvatarName.Text = string.Empty;
			mAvatarIcon.Color = Color.gray;
			mAvatarFrame.Color = Color.gray;
			// The lock icon is shown by parenting it to this node and hidden by detaching it, so
			// the lock state controls its visibility through the node tree.
			mLockIcon.SetParent(this);
		} else {
			// The display name is looked up by a localization key built from the proto name.
			mAvatarName.Text = FLoc.GetString("Avatar.VisibleName." + protoAvatar.Name);
			mAvatarIcon.Color = Color.white;
			mAvatarFrame.Color = Color.white;
			mLockIcon.Unparent();
		}
	}


	// Layout - update transforms to reflect changes to members of this node or children nodes
	public override void Layout()
	{
		mCollider.ExpandToFill(this);

		Vector2 textSize = new Vector2(ItemSize.x, 32);
		// Example: ItemSize.x = 160 gives textSize 160x32 and a square icon of 160-32 = 128, which
		// leaves the bottom 32 units for the name.
		Vector2 iconSize = new Vector2(ItemSize.x - textSize.y, ItemSize.x - textSize.y);
		// The icon is widened by 206/176. At a height of 128 it is about 149.8 wide, and the
		// clipping holder crops the excess.
		Vector2 avatarIconSize = new Vector2( (iconSize.x)*206f/176f, iconSize.x);
		mAvatarHolder.DockInside(this, InnerDock.Top, iconSize, 0);
		mAvatarIcon.DockInside(mAvatarHolder, InnerDock.Top, avatarIconSize, 0);
		mAvatarFrame.DockInside(this, InnerDock.Top, iconSize, 0);
		mAvatarName.DockInside(this, InnerDock.Bottom, textSize, 0);
		// The lock icon is a fixed 64x64, centered on the frame, and does not scale with ItemSize.
		mLockIcon.DockInside(mAvatarFrame, InnerDock.Center, new Vector2(64,64), 0);
	}


	public override void SetParentContainerCollider( FUICollider parentCollider ) {
		// Forwarded to this entry's own collider, which is the one that receives its touches.
		if (mCollider != null) { mCollider.SetParentContainerCollider(parentCollider); }
	}

	// Events -------------------------------------------------------------------
	public void HandlePress( FUICollider collider, FTouch touch ) {
		// Locked entries ignore all three touch signals, so they neither shrink nor fire the
		// action.
		if ( mLocked ) { return; }
		SetPressed(true);
	}
	public void HandleCancel( FUICollider collider, FTouch touch ) {
		if ( mLocked ) { return; }
		// Cancel only restores the scale. The action fires only on release.
		SetPressed(false); 
	}
	public void HandleRelease( FUICollider collider, FTouch touch ) {
		if ( mLocked ) { return; }
		SetPressed(false);
		// Fire press action
		if (mButtonPressAction != null) {
			mButtonPressAction(collider, touch);
		}
	}
	// Helper functions ---------------------------------------------------------
	protected void SetPressed( bool pressed ) {
		if (pressed) { 
			// Pressed feedback: the item shrinks to 95% while held.
			Scale = 0.95f; 
		}
		else { 
			Scale = 1f; 
		}
	}
}
