/*
 * Builds a horizontal strip of crafting tiles and fills it from the player's active crafting
 * stations. The constructor creates a fixed number of items, each given its index as CraftingSlot.
 * Layout sizes the strip and then calls LayoutCraftingStations. LayoutCraftingStations runs again
 * whenever an owned station raises StateChangeEvent while the panel is on stage. Item presses are
 * sent either to the crafting helper and HUD or to the crafting picker, depending on
 * FConfig.NewCrafting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TangoMeta;
using TangoSim;
using Assets.Scripts;

public class FPanelCraftingSimple : FNode
{
	protected float mItemMargin = 0;
	protected FSlicedSprite mBackground = null;
	protected FSlicedSprite mTitleBackground = null;
	protected FLabel mTitle = null;
	protected FNodeStack mItemStack = null;
	protected Vector2 mItemSize = Vector2.zero;
	protected Vector2 mItemStackSize = Vector2.zero;
	protected Vector2 mSize = Vector2.zero;

	public Vector2 Size{get{return mSize;}}

	protected List<FPanelCraftingSimpleItem> mCraftingItems = new List<FPanelCraftingSimpleItem>();

	public FPanelCraftingSimple(FNode parentNode, string name, int numberItems)
		: base(name)
	{
		SetParent(parentNode);

		mBackground = new FSlicedSprite(this.Name + ".Background", "FrameRoundedCorners.png");
		mBackground.SetParent(this);

		// The title and its background exist only in the older crafting flow. Layout checks the
		// same flag before touching them.
		if(!FConfig.NewCrafting)
		{
			mTitleBackground = new FSlicedSprite(this.Name + ".TitleBackground", "TextBackTitle.png");
			mTitleBackground.SetParent(this);

			mTitle = new FLabel(this.Name + ".Title", "DefaultStyle", FLoc.GetString("CraftingPanel.Simple.Title"), 36, true, true, false);
			mTitle.Color = FColorNames.Get("UIDetail");
			mTitle.SetParent(this);
		}

		mItemStack = new FNodeStack(this.Name + ".StationStack", FNodeStack.Modes.Horizontal, 32);
		mItemStack.SetParent(this);

		for(int i = 0; i < numberItems; i++)
		{
			FPanelCraftingSimpleItem currentItem = new FPanelCraftingSimpleItem(HandleCraftingStationButtonPress);
			currentItem.CraftingSlot = i;
			// Items are parented here but are only placed in the stack by LayoutCraftingStations.
			currentItem.SetParent(this);
			mCraftingItems.Add(currentItem);
		}
	}

	public FPanelCraftingSimpleItem ItemForTeaching()
	{
		// Returns the first item, or null if the panel was built with zero items.
		return mCraftingItems.FirstOrDefault();
	}

	public void Layout(Vector2 size)
	{
		mSize = size;

		mItemMargin = 16f;
		Vector2 titleSize = new Vector2(mSize.x - mItemMargin, 48);
		// A 16 margin is taken from every side, and each item gets the full stack area. For
		// example, a 600x300 panel gives items of 568x268.
		mItemStackSize = new Vector2(mSize.x - 2 * mItemMargin, mSize.y - 2 * mItemMargin);
		mItemSize = mItemStackSize;
		mItemStack.BetweenItemDefaultMargin = mItemMargin;

		mBackground.DockInside (this, InnerDock.Center, mSize.x + 32, mSize.y, 0, 0);
		
		if(!FConfig.NewCrafting)
		{
			mTitleBackground.DockInside(this, InnerDock.Top, titleSize, 0, -32);
			mTitle.DockInside(mTitleBackground, InnerDock.Center, titleSize, 0, 0);
		}

		mItemStack.DockInside(this, InnerDock.Center, mItemStackSize, 0, 0);

		LayoutCraftingStations();
		MarkDirtyRecursive();
		// The background is docked and then hidden on every layout.
		mBackground.Visible = false;
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();

		if (FApp.PlayerMeta == null)
		{
			return;
		}

		// Only stations owned at the time the panel is added are subscribed. The handler is
		// removed before it is added so it is never doubled.
		foreach(FCraftingStation station in FApp.PlayerMeta.OwnedCraftingStations.Values)
		{
			station.StateChangeEvent -= HandleCraftingStationChangedEvent;
			station.StateChangeEvent += HandleCraftingStationChangedEvent;
		}
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();

		if(FApp.PlayerMeta == null)
		{
			return;
		}

		foreach(FCraftingStation station in FApp.PlayerMeta.OwnedCraftingStations.Values)
		{
			station.StateChangeEvent -= HandleCraftingStationChangedEvent;
		}
	}

	public void LayoutCraftingStations()
	{
		// With no owned stations, every item is taken off the panel instead of being shown empty.
		if(FApp.PlayerMeta == null || FApp.PlayerMeta.OwnedCraftingStations == null || FApp.PlayerMeta.OwnedCraftingStations.Count <= 0)
		{
			for(int i = 0; i < mCraftingItems.Count; ++i)
			{
				mCraftingItems[i].Unparent();
			}
			return;
		}

		//Map all of the crafting stations to a slot
		for(int i = 0; i < mCraftingItems.Count; ++i)
		{
			// Clearing every item first means no tile keeps a station that is no longer active.
			mCraftingItems[i].SetStation(null);
		}

		List<FCraftingStation> activeStations = FApp.PlayerMeta.GetActiveCraftingStations();

		FCraftingStation bonusStation = null;

		for(int i = 0; i < activeStations.Count; ++i)
		{
			FCraftingStation currentStation = activeStations[i];
			if(currentStation == null)
			{
				continue;
			}
			// Only slots 0 to 2 are considered.
			if (currentStation.CraftingSlot < 0 ||
			    currentStation.CraftingSlot >= 3)
			{
				continue;
			}
			// Slots 1 and 2 never get their own item; they compete to be the bonus station. The
			// first one found is kept. It is replaced by a later one that ends sooner only while
			// the kept one is not yet complete.
			if(currentStation.CraftingSlot > 0)
			{
				if(bonusStation == null)
				{
					bonusStation = currentStation;
				}
				else if(!bonusStation.Complete && currentStation.EndTime < bonusStation.EndTime)
				{
					bonusStation = currentStation;
				}
				continue;
			}

			// Only slot 0 reaches this line, so only the first item is ever given a station
			// directly.
			FPanelCraftingSimpleItem item = mCraftingItems[currentStation.CraftingSlot];
			item.SetStation(currentStation);
		}

		//Handle bonus egg from pathway
		if(mCraftingItems[0].CraftingStation == null &&
		   bonusStation != null)
		{
			mCraftingItems[0].SetStation(bonusStation);
		}

		// The stack is rebuilt in item order, and every item is laid out and enabled again.
		mItemStack.ClearStack(false);
		for(int i = 0; i < mCraftingItems.Count; ++i)
		{
			FPanelCraftingSimpleItem item = mCraftingItems[i];
			mItemStack.StackChild(item, mItemSize);

			item.Layout(mItemSize);
			item.Enable(true);
		}
	}

	public void HandleCraftingStationButtonPress(FPanelCraftingSimpleItem station)
	{
		FApp.SoundManager.PlaySoundSet("UI.SelectTab.Multiplayer");
		if(FConfig.NewCrafting)
		{
			// In the newer flow, a completed station is collected and any other press opens the
			// HUD craft flow.
			if(station.CraftingStation != null && station.CraftingStation.Complete)
			{
				FCraftingHelper.CollectCrafting();
			}
			else
			{
				FApp.HUD.HandleCraftButton();
			}
		}
		else
		{
			// The older flow opens the crafting picker for the item's slot and finishes it at
			// once.
			FPageCraftingPicker craftingPicker = FApp.HUD.StartCraftingPicker(station.CraftingSlot);
			FApp.HUD.FinishCraftingPicker(craftingPicker);
		}
	}

	public void HandleCraftingStationChangedEvent(FMetaChange change)
	{
		LayoutCraftingStations();
	}

	internal FPanelCraftingSimpleItem GetTeachingItem()
	{
		return mCraftingItems.FirstOrDefault();
	}
}
