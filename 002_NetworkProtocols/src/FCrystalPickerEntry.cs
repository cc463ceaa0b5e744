/*
 * Shows one vanity crystal as a scroll-list tile: an icon clipped inside a holder, a frame, a name
 * label along the bottom and a lock icon. The constructor builds these nodes and wires a
 * collider's press, cancel and release signals. SetData fills the tile from a crystal prototype
 * and switches between the locked look (grey, no name, lock shown) and the unlocked one. Layout
 * sizes every part from the item width. Releasing an unlocked tile passes the crystal's DBID to
 * the action given at construction.
 */
using System;
using UnityEngine;
using TangoMeta;

public class FCrystalPickerEntry : FUIScrollListItem
{
	#region Members
	protected FNode mCrystalHolder;
	protected FSprite mCrystalIcon;
	protected FSlicedSprite mCrystalFrame;
	protected FLabel mCrystalName;
	protected FSprite mLockIcon;
	protected bool mLocked = false;
	protected bool mNew = false;

	// Collider
	protected FUICollider mCollider;
	protected Action<int> mButtonPressAction = null;
	protected TangoMeta.FMetaProtoVanityCrystal mProtoCrystal;
	#endregion Members

	#region Lifecycle
	//-----------------------------------------------------------------------------
	//	Constructor
	//-----------------------------------------------------------------------------
	public FCrystalPickerEntry(string name, Action<int> buttonPressAction)
	{
		//Setup the collider
		mCollider = new FUICollider(name + ".Collider", false);
		mCollider.SetParent(this);
		mCollider.AddSignalPress(HandlePress);
		mCollider.AddSignalCancel(HandleCancel);
		mCollider.AddSignalRelease(HandleRelease);

		//Setup the Label
		Name = name;

		// The Holder for the crystalImage and whatever else.
		mCrystalHolder = new FNode(Name + ".CrystalHolder");
		mCrystalHolder.SetParent(this);
		// Layout makes the icon wider than the holder, so clipping trims it to the frame's square.
		mCrystalHolder.ClipToExtents = true;

		mCrystalIcon = new FSprite(Name + ".CrystalIcon", "BlackSquare.png");
		mCrystalIcon.SetParent(mCrystalHolder);

		mCrystalFrame = new FSlicedSprite(Name + ".CrystalFrame", "FrameAvatar.png", -1f);
		mCrystalFrame.SetParent(this);

		mLockIcon = new FSprite(Name + ".LockIcon", "Lock2.png");
		mLockIcon.SetParent(this);

		mCrystalName = new FLabel(Name + ".CrystalName", "DefaultStyleLight", string.Empty, 24f, true, true, false);
		mCrystalName.SetParent(this);
		mCrystalName.Color = FColorNames.Get("UIDetail");
		mCrystalName.Justify(FNode.Sides.CenterX, FNode.Sides.CenterY);

		mButtonPressAction = buttonPressAction;
	}

	public void SetData(TangoMeta.FMetaProtoVanityCrystal protoCrystal, bool locked, bool isNew = false)
	{
		// A null prototype leaves the tile's earlier content and lock state as they were.
		if (protoCrystal == null)
		{
			return;
		}

		Name = protoCrystal.Name;
		mCrystalIcon.SetSprite(protoCrystal.Icon);
		mLocked = locked;
		mNew = isNew;

		// Cache the crystal for when the player clicks on it, we will probably need this for multiple purposes later on.
		mProtoCrystal = protoCrystal;

		if (mLocked)
		{
			mCrystalName.Text = string.Empty;
			mCrystalIcon.Color = Color.gray;
			mCrystalFrame.Color = Color.gray;
			// The lock icon is shown by parenting it to the tile and hidden by unparenting it. The
			// constructor already parents it, so a new tile shows the lock until SetData unlocks
			// it.
			mLockIcon.SetParent(this);
		}
		else
		{
			mCrystalName.Text = FLoc.GetString("Persona.VanityCrystal.VisibleName." + protoCrystal.Name, false);
			mCrystalIcon.Color = Color.white;
			mCrystalFrame.Color = Color.white;
			mLockIcon.Unparent();
		}
	}

	public override void Layout()
	{
		mCollider.ExpandToFill(this, 0f, 0f);

		Vector2 vecOverallSize = new Vector2(ItemSize.x, 32f);
		// The bottom 32 units hold the name, so the frame is a square of ItemSize.x minus 32, and
		// the icon keeps a 206:176 aspect at that height. With an ItemSize.x of 208 the frame is
		// 176 by 176 and the icon 206 by 176, and the holder's clipping cuts off the icon's sides.
		Vector2 vecCrystalIconSize = new Vector2((ItemSize.x - vecOverallSize.y) * 206f / 176f, ItemSize.x - vecOverallSize.y);
		Vector2 vecCrystalFrameSize = new Vector2(ItemSize.x - vecOverallSize.y, ItemSize.x - vecOverallSize.y);

		mCrystalHolder.DockInside(this, InnerDock.Center, vecCrystalFrameSize, 0.0f, 0.0f);
		mCrystalIcon.DockInside(mCrystalHolder, InnerDock.Center, vecCrystalIconSize, 0.0f, 0.0f);
		mCrystalFrame.DockInside(this, InnerDock.Center, vecCrystalFrameSize, 0.0f, 0.0f);
		mCrystalName.DockInside(this, InnerDock.Bottom, vecOverallSize, 0.0f, 0.0f);
		
		mLockIcon.DockInside(mCrystalFrame, InnerDock.Center, new Vector2(64f, 64f), 0.0f, 0.0f);
	}

	public override void SetParentContainerCollider(FUICollider parentCollider)
	{
		if(mCollider != null)
			mCollider.SetParentContainerCollider(parentCollider);
	}

	public void HandlePress(FUICollider collider, FTouch touch)
	{
		// Locked tiles never shrink on press, so cancel and release have no pressed state to undo.
		if(mLocked == true)
			return;

		SetPressed(true);
	}

	public void HandleCancel(FUICollider collider, FTouch touch)
	{
		if (mLocked == true)
			return;

		SetPressed(false);
	}

	public void HandleRelease(FUICollider collider, FTouch touch)
	{
		if (mLocked == true)
		{
			FApp.SoundManager.PlaySoundSet("UIFail");
			return;
		}

		SetPressed(false);
		
		// The DBID is only sent once SetData has given the tile a crystal.
		if (mButtonPressAction != null && mProtoCrystal != null)
			mButtonPressAction(mProtoCrystal.DBID);
	}
	#endregion Lifecycle

	#region Behavior
	protected void SetPressed(bool pressed)
	{
		if (pressed == true)
			Scale = 0.95f;
		else
			Scale = 1.0f;
	}
	#endregion Behavior
}
