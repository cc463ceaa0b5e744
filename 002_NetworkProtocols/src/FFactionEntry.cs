/*
 * A pressable scroll-list row that shows one faction's emblem, a framed icon and the faction name
 * over a faction-specific background. The constructor builds every child under one container node,
 * then fills them through SetFaction. Layout sizes and docks the children from the row size. A
 * press shrinks the container, and a release or cancel restores it. A release also plays the
 * button sound and calls the click handlers, then the pick handlers, which receive the current
 * faction ID.
 */
using UnityEngine;
using System;
using TangoSim;

public class FFactionEntry : FUIScrollListItem
{
	protected FNode mContainer;
	protected FUICollider mCollider;
	protected FSprite mIcon;
	protected FLabel mFactionName;
	protected FSlicedSprite mDescBackground;
	protected FSlicedSprite mIconBorder;
	protected FSlicedSprite mBackgroundBorder;
	
	protected FSimFaction mSimFaction;
	
	/// <summary>
	/// Holds -1 until the constructor stores the real ID. An ID of 0 selects the random-faction
	/// look in SetFaction.
	/// </summary>
	protected int mFactionID = -1;
	protected Action<int> mPickEvent;
	protected Action mClickEvent;
	
 	public FFactionEntry(int factionID)
	{
		mFactionID = factionID;
		
		mContainer = new FNode(Name + ".Container");
		mContainer.SetParent(this);
		mContainer.ExpandToFill(this);
		
		mCollider = new FUICollider(Name + ".Collider");
		mCollider.AddSignalPress(HandlePress);
		mCollider.AddSignalRelease(HandleRelease);
		mCollider.AddSignalCancel(HandleCancel);
		mCollider.SetParent(mContainer);
		
		mDescBackground = new FSlicedSprite(Name + ".DescBackground", "DialogBackground004.png");
		mDescBackground.SetParent(mContainer);
		
		mIconBorder = new FSlicedSprite(Name + ".IconBorder", "BlackSquare.png");
	    mIconBorder.SetParent(mContainer);
		
		mBackgroundBorder = new FSlicedSprite(Name + ".BackgroundBorder", "DeckPickerBorder.png");
	    mBackgroundBorder.SetParent(mContainer);
		
		mIcon = new FSprite("BlackSquare.png");
		mIcon.SetParent(mContainer);
		
		mFactionName = new FLabel("DefaultStyle", string.Empty, 48f, true, true, false);
		mFactionName.Color = FColorNames.Get("UITitle");
		mFactionName.SetParent(mContainer);
		
		// Called last because SetFaction writes into the sprites and label created above.
		SetFaction(mFactionID);	
	}
	
	public int FactionID
	{
		get
		{
			return mFactionID;
		}
	}
	
	public void Layout(Vector2 size)
	{
		// The icon is a square 8 smaller than the row height. For a 600x100 row, the icon is 92x92
		// and the description area is 508x100. The inner background is 500x92, and the icon frame
		// is 112x112, centered on the icon.
		Vector2 iconSize = new Vector2(size.y - 8, size.y - 8);
		Vector2 descBackgroundSize = new Vector2(size.x - iconSize.x, size.y);
		Vector2 descBackgroundTheirSize = descBackgroundSize - new Vector2(8, 8);
		Vector2 descBackgroundMySize = descBackgroundSize;
		Vector2 colliderSize = new Vector2(size.y + 12, size.y + 12);
		
		mContainer.DockInside(this, InnerDock.Center, size);
		mDescBackground.DockInside(mContainer, InnerDock.Right, descBackgroundTheirSize);
		mBackgroundBorder.DockInside(mContainer, InnerDock.Right, descBackgroundMySize);
		mCollider.DockInside(mContainer, InnerDock.Center, size);
		mFactionName.DockInside(mDescBackground, InnerDock.Center, descBackgroundSize.x-8, descBackgroundSize.y);
		mIcon.DockInside(mContainer, InnerDock.Left, iconSize, 8, 2);
		mIconBorder.DockInside(mIcon, InnerDock.Center, colliderSize);
		mIconBorder.MoveToTop();
		MarkDirtyRecursive();
	}
	
	protected void HandleRelease(FUICollider collider, FTouch touch)
	{
		mContainer.Scale = 1.0f;
		FApp.SoundManager.PlaySoundSet("UIButton");
		// Click handlers run before pick handlers; either may be absent.
		if (mClickEvent != null)
			mClickEvent();
		if (mPickEvent != null)
			mPickEvent(FactionID);
	}
	
	protected void HandleCancel(FUICollider collider, FTouch touch)
	{
		mContainer.Scale = 1.0f;
	}
	
	protected void HandlePress(FUICollider collider, FTouch touch)
	{
		mContainer.Scale = 0.95f;
	}
	
	public void AddClickEvent(Action a)
	{
		// Removing the delegate first means registering the same delegate again does not make it
		// fire twice per release.
		mClickEvent -= a;
		mClickEvent += a;
	}
	
	public void AddPickEvent(Action<int> a)
	{
		mPickEvent -= a;
		mPickEvent += a;
	}
	
	public void SetFaction(int factionID)
	{
		mFactionID = factionID;
		if (mFactionID == 0)
		{	// random
			mIcon.SetSprite("FactionRandom.Emblem.png");
			mFactionName.Text = FLoc.GetString("Faction.VisibleName.Random");
			mDescBackground.SetSprite("RandomFactionBackground.png");
			mIconBorder.SetSprite("DeckPickerBorder.png");
		}
		else
		{
			// If the lookup returns null, the sprites and name keep whatever they showed before.
			mSimFaction = FSimFactionManager.GetFactionByDBID(mFactionID);
			if (mSimFaction != null)
			{
				mIcon.SetSprite(mSimFaction.Emblem);
				mFactionName.Text = FLocUtil.VisibleName(mSimFaction);
				// UIFactionID is zero-padded to three digits, so ID 7 selects
				// DeckBackground.Faction007.png.
				mDescBackground.SetSprite("DeckBackground.Faction" + mSimFaction.UIFactionID.ToString("D3") + ".png");
				mIconBorder.SetSprite("Faction" + mSimFaction.UIFactionID.ToString("D3") + ".DeckButtonFrame.png");
			}
		}
	}
	
	public override void Layout()
	{
		// Uses the list item's ItemSize as the row size.
		Layout(ItemSize);
	}
	
	public override void SetParentContainerCollider(FUICollider parentCollider)
	{
		// Passes the scroll list's collider on to this row's collider, and does nothing if the
		// collider has not been created.
		if (mCollider != null)
			mCollider.SetParentContainerCollider(parentCollider);
	}
}
