/*
 * Shows one card as a scroll-list item in a deck-builder inventory grid, with a card visual,
 * ownership pips, a shadow, a lock sprite and a "new" badge. Allocate builds the child nodes,
 * Deallocate destroys them, and Layout positions them and picks what is visible from the player's
 * owned count and the current deck's count of this card. Press, cancel and release touches are
 * forwarded to the IDeckBuilderCardEntryRecipient together with the proto card. SetProtoCard swaps
 * the shown card and re-lays out only while children exist. UpdatePipFXs re-runs the pip logic
 * without repositioning anything.
 */
using System.Collections.Generic;
using TangoSim;
using UnityEngine;

public class FDeckBuilderInventoryEntry : FUIScrollListItem
{
	/// <summary>
	/// mUniqueKey is handed back to the recipient on release; mIndex only feeds child node names.
	/// </summary>
	protected int mUniqueKey = -1;
	protected int mIndex = -1;
	protected bool mAllocated = false;
    protected IDeckBuilderCardEntryRecipient mEntryRecipient;
    protected FSimProtoCard mSimProtoCard = null;
	protected FUICollider mCollider = null;
	protected FVisCard mCard = null;
    protected FSprite mNewSprite = null;
    protected FSlicedSprite mShadow = null;
    protected FSprite mLockBackground = null;
    protected FLabel mLockText;
    /// <summary>
    /// Pip slots, filled with four nodes by each Allocate and emptied by Deallocate.
    /// </summary>
    protected List<FSlotEntryNode> mCardsSlotted = new List<FSlotEntryNode>();
	protected FVisCard.Modes mCardMode = FVisCard.Modes.Self;
    /// <summary>
    /// Prefab paths passed to every pip slot for its under and over effects.
    /// </summary>
    string sSlotUnderFX = "Prefabs/UI/FXPipDeckSortUnder";
    string sSlotOverFX = "Prefabs/UI/FXPipDeckSortAbove";

    /// <summary>
    /// Creates no nodes; children exist only between Allocate and Deallocate.
    /// </summary>
    public FDeckBuilderInventoryEntry(IDeckBuilderCardEntryRecipient entryRecipient, int uniqueKey, int index, bool showDetails, FVisCard.Modes cardMode = FVisCard.Modes.Self)
	{
        mEntryRecipient = entryRecipient;
		mUniqueKey = uniqueKey;
		mIndex = index;
		ShowDetails = showDetails;
		mCardMode = cardMode;
	}

	public FSimProtoCard SimProtoCard
	{
		get { return mSimProtoCard; }
	}

	public bool ShowDetails
	{
		get;
		set;
	}

	public override bool IsAllocated
	{
		get
		{
			return mAllocated;
		}
	}

	public FUICollider Collider
	{
		get { return mCollider; }
	}

	public override void Allocate()
	{
		mAllocated = true;

		if(ShowDetails)
		{
			mCard = new FVisCard("DeckBuilderInventoryEntry." + mIndex + ".Card", null, mCardMode, FVisCard.DetailModes.Full, false);
		}
		else
		{
			mCard = new FVisCard("DeckBuilderInventoryEntry." + mIndex + ".Card", null, mCardMode, FVisCard.DetailModes.None, false);
		}
		// The unit is set here only when SetProtoCard ran before Allocate; otherwise SetProtoCard
		// sets it later.
		if(mSimProtoCard != null)
		{
			mCard.SetUnit(mSimProtoCard, null, false, mCardMode);
		}
		// The card's own collider is switched off, so touches reach the entry through mCollider
		// below.
		mCard.EnableCollider(false);
		mCard.SetParent(this);

		mCollider = new FUICollider("DeckBuilderInventoryEntry." + mIndex + ".Collider", false);
		mCollider.SetParent(this);
		mCollider.AddSignalPress(HandlePress);
		mCollider.AddSignalCancel(HandleCancel);
		mCollider.AddSignalRelease(HandleRelease);

        // Provisional size: the full-detail card size scaled to the item width. Layout replaces it
        // with a shorter size.
        mCollider.SetSize(FVisCard.cSizeFullDetails * (ItemSize.x / FVisCard.cSizeFullDetails.x));

        mNewSprite = new FSprite("DeckBuilderInventoryEntry." + mIndex + ".NewSprite", "NewThing.64.png");
		mNewSprite.SetParent(this);

		mShadow = new FSlicedSprite("DeckBuilderInventoryEntry." + mIndex + ".Shadow", "CardShadow.png");
		mShadow.SetParent(this);
		mShadow.Alpha = 0.6f;

		mLockBackground = new FSprite("DeckBuilderInventoryEntry." + mIndex + ".LockBackground", "CardLock.png");
		mLockBackground.SetParent(this);

		mLockText = new FLabel("DeckBuilderInventoryEntry." + mIndex + ".LockText", "DefaultStyleStroke", string.Empty, 48, true, true);
		// Parented to the lock background, so unparenting that sprite removes the text as well.
		mLockText.SetParent(mLockBackground);

        // Example: if ItemSize.x is half of cSizeFullDetails.x, the ratio is 0.5 and each pip is
        // 27 by 12.
        float scaleRatio = ItemSize.x / FVisCard.cSizeFullDetails.x;
        Vector2 slotSize = new Vector2(54 * scaleRatio, 24 * scaleRatio);
        // Always four slots; Layout shows only those whose index is below the card's DeckLimit.
        for (int i = 0; i < 4; ++i)
        {
            FSlotEntryNode slot = new FSlotEntryNode(slotSize, sSlotUnderFX, sSlotOverFX);
            mCardsSlotted.Add(slot);
        }

        SetRootMotionRecursiveThisAsRoot();
	}

	public override void Deallocate()
	{
		mAllocated = false;
		FNode.Cleanup(mCard);
		mCard = null;
		FNode.Cleanup(mCollider);
		mCollider = null;
		FNode.Cleanup(mNewSprite);
		mNewSprite = null;
		FNode.Cleanup(mShadow);
		mShadow = null;
		FNode.Cleanup(mLockBackground);
		mLockBackground = null;
		for(int i = 0; i < mCardsSlotted.Count; ++i)
		{
			FNode.Cleanup(mCardsSlotted[i]);
		}
		// Clearing the list makes the next Allocate start again at four slots instead of appending
		// four more.
		mCardsSlotted.Clear();
	}

	/// <summary>
	/// Adds 18 to the height only; for example, 200 by 300 becomes 200 by 318.
	/// </summary>
	public static Vector2 CalculateSize(float cardWidth, float cardHeight)
	{
		Vector2 result = new Vector2(cardWidth, cardHeight + 18);

		return result;
	}

	public override void Layout()
	{
		// Children are null before Allocate and after Deallocate, so nothing is laid out then.
		if(!mAllocated)
		{
			return;
		}

		// Stays 0 without player data or a card, which tints the card and hides every pip below.
		int cardCount = 0;
		if(FApp.PlayerMeta != null && mSimProtoCard != null)
		{
			cardCount = FApp.PlayerMeta.CardsOwned(mSimProtoCard.Name);
		}

		FSimDeck deck = null;
		if(mEntryRecipient != null) 
			deck = mEntryRecipient.GetCurrentDeck();


        // Number of copies of this card in the deck the recipient is currently editing.
        int numSlotsStacked = 0;
		if(mSimProtoCard != null && deck != null)
		{
			numSlotsStacked = deck.GetCardCount(mSimProtoCard.Name);
		}

        float scaleRatio = ItemSize.x / FVisCard.cSizeFullDetails.x;

		if(mCard != null)
		{
			if(ShowDetails)
			{
				mCard.SetDetailMode(FVisCard.DetailModes.Full);
				mCard.SetSimProtoCard(null, mSimProtoCard);
				mCard.Layout();
				mCard.Scale = scaleRatio;
				// Centres the scaled card vertically: half of the item height minus the scaled
				// card height.
				float yOffset = (ItemSize.y - mCard.Scale * FVisCard.cSizeFullDetails.y) / 2;
				mCard.DockInside(this, InnerDock.Center, FVisCard.cSizeFullDetails, 0, yOffset);
			}
			else
			{
				mCard.SetDetailMode(FVisCard.DetailModes.None);
				mCard.SetSimProtoCard(null, mSimProtoCard);
				mCard.Layout();
				mCard.Scale = scaleRatio;
				float yOffset = (ItemSize.y - mCard.Scale * FVisCard.cSizeNoDetails.y) / 2;
				mCard.DockInside(this, InnerDock.Center, FVisCard.cSizeNoDetails, 0, yOffset);
			}
		}

        if (cardCount <= 0)
		{
		    // Unowned cards get a tint and owned ones are reset to white; the lock background is
		    // unparented either way.
		    mCard.Color = FUtil.ColorFromHex("b38948");
            mLockBackground.Unparent();
        }
		else
		{
            mCard.Color = Color.white;
            mLockBackground.Unparent();
        }

        Vector2 slotSize = new Vector2(54 * scaleRatio, 24 * scaleRatio);

        // Full-detail size scaled to the item, minus 40 scaled units of height.
        mCollider.SetSize(FVisCard.cSizeFullDetails * scaleRatio - new Vector2(0, 40 * scaleRatio));

        // For each slot below DeckLimit: below the deck count it shows in-deck with effects, below
        // the owned count it shows owned, otherwise missing. Example: DeckLimit 3, owned 2, in
        // deck 1 gives deck, have, don't-have, and slot 3 is hidden.
        if (cardCount > 0 && mSimProtoCard != null)
		{
		    for (int i = 0; i < mCardsSlotted.Count; ++i)
		    {
		        if (i < mSimProtoCard.DeckLimit)
		        {
		            if (i < numSlotsStacked)
		            {
                        mCardsSlotted[i].SetSprite("PipsDeck.png");
                        mCardsSlotted[i].ShowFXUnder(true);
                        mCardsSlotted[i].ShowFXOver(true);
                    }
		            else if (i < cardCount)
		            {
                        mCardsSlotted[i].SetSprite("PipsHave.png");
                        mCardsSlotted[i].ShowFXUnder(false);
                        mCardsSlotted[i].ShowFXOver(false);
                    }
		            else
		            {
                        mCardsSlotted[i].SetSprite("PipsDontHave.png");
                        mCardsSlotted[i].ShowFXUnder(false);
                        mCardsSlotted[i].ShowFXOver(false);
                    }

                    mCardsSlotted[i].SetParent(this);
                    // Pips run left to right from a 32 scaled-unit inset; at scale 1, slot 1
                    // starts at 54 + 4 + 32 = 90.
                    mCardsSlotted[i].DockInside(this, InnerDock.BottomLeft, slotSize, i * (slotSize.x + 4) + 32 * scaleRatio, 1 * scaleRatio);
                    mCardsSlotted[i].MoveToBottom();
                }
		        else
		        {
		            mCardsSlotted[i].Unparent();
                }
		    }
		}
		else
		{
		    for (int i = 0; i < mCardsSlotted.Count; ++i)
		    {
                mCardsSlotted[i].Unparent();
            }
        }

		// The shadow is re-parented on every layout, and MoveToBottom is called after the pips'
		// own MoveToBottom calls.
		mShadow.DockInside(this, InnerDock.Bottom, new Vector2(ItemSize.x - 36 * scaleRatio, 36 * scaleRatio), 0, 12);
		mShadow.SetParent(this);
		mShadow.MoveToBottom();

		mNewSprite.DockInside(this, InnerDock.TopRight, new Vector2(64 * scaleRatio, 64 * scaleRatio), -24 * scaleRatio, -24 * scaleRatio);

		if(mSimProtoCard != null)
		{
			// The badge appears only when player data reports this card's DBID as new inventory.
			if(FApp.PlayerMeta != null && FApp.PlayerMeta.HasNewInventory(MetaChangeEntity.Card, mSimProtoCard.DBID) == true)
			{
				mNewSprite.SetParent(this);
				mNewSprite.MoveToTop();
			}
			else
			{
				mNewSprite.Unparent();
			}
		}
		else
		{
			mNewSprite.Unparent();
		}
	}

	/// <summary>
	/// Repeats Layout's pip-state rules without docking or sizing, so it relies on positions set by
	/// an earlier Layout. Unlike Layout, it needs a non-null recipient.
	/// </summary>
	public void UpdatePipFXs()
	{
		int cardCount = 0;
		if(FApp.PlayerMeta != null && mSimProtoCard != null)
		{
			cardCount = FApp.PlayerMeta.CardsOwned(mSimProtoCard.Name);
		}

		FSimDeck deck = mEntryRecipient.GetCurrentDeck();

		int numSlotsStacked = 0;
		if (mSimProtoCard != null && deck != null)
		{
			numSlotsStacked = deck.GetCardCount(mSimProtoCard.Name);
		}

		if (cardCount > 0 && mSimProtoCard != null)
		{
			for (int i = 0; i < mCardsSlotted.Count; ++i)
			{
				if (i < mSimProtoCard.DeckLimit)
				{
					if (i < numSlotsStacked)
					{
						mCardsSlotted[i].SetSprite("PipsDeck.png");
						mCardsSlotted[i].ShowFXUnder(true);
						mCardsSlotted[i].ShowFXOver(true);
					}
					else if (i < cardCount)
					{
						mCardsSlotted[i].SetSprite("PipsHave.png");
						mCardsSlotted[i].ShowFXUnder(false);
						mCardsSlotted[i].ShowFXOver(false);
					}
					else
					{
						mCardsSlotted[i].SetSprite("PipsDontHave.png");
						mCardsSlotted[i].ShowFXUnder(false);
						mCardsSlotted[i].ShowFXOver(false);
					}

					mCardsSlotted[i].SetParent(this);
					mCardsSlotted[i].MoveToBottom();
				}
				else
				{
					mCardsSlotted[i].Unparent();
				}
			}
		}
		else
		{
			for (int i = 0; i < mCardsSlotted.Count; ++i)
			{
				mCardsSlotted[i].Unparent();
			}
		}

		if(mShadow != null)
			mShadow.MoveToBottom();

		if(mNewSprite != null)
			mNewSprite.MoveToTop();
	}

	/// <summary>
	/// Only the effects are switched off; sprites and parenting stay as they are until the next
	/// Layout or UpdatePipFXs.
	/// </summary>
	public void TurnOffPipFXs()
	{
		for (int i = 0; i < mCardsSlotted.Count; ++i)
		{
			mCardsSlotted[i].ShowFXUnder(false);
			mCardsSlotted[i].ShowFXOver(false);
		}
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
	}

	/// <summary>
	/// Gold and fusion-station changes are handled by a full relayout.
	/// </summary>
	public void HandleGoldChangedEvent()
	{
		Layout();
	}

	public void HandleFusionStationChangedEvent()
	{
		Layout();
	}

	public override void SetParentContainerCollider(FUICollider parentCollider)
	{
		if(mCollider != null)
		{
			mCollider.SetParentContainerCollider(parentCollider);
		}
	}

	/// <summary>
	/// The node name becomes the card name plus the index, for example "Foo" and 3 give "Foo3".
	/// ShowDetails and the layout change only while mCard exists; before Allocate, the stored card
	/// is applied during Allocate and the existing ShowDetails is kept.
	/// </summary>
	public void SetProtoCard(FSimProtoCard simProtoCard, bool showDetails, FVisCard.Modes cardMode = FVisCard.Modes.Self)
	{
		mSimProtoCard = simProtoCard;
		mCardMode = cardMode;

		if(mSimProtoCard != null)
		{
			Name = mSimProtoCard.Name + mIndex;
		}
		else
		{
			Name = "NullCardEntry" + mIndex;
		}

		if(mCard != null)
		{
			mCard.SetUnit(mSimProtoCard, null, false, cardMode);
			ShowDetails = showDetails;
			Layout();
		}
	}

	public void ClearNew()
	{
		if(mNewSprite != null)
		{
			mNewSprite.Unparent();
		}
	}

	/// <summary>
	/// Presses are ignored when the grandparent is a FUIScrollListGrid showing a page other than
	/// this item's PageNumber.
	/// </summary>
	protected void HandlePress(FUICollider collider, FTouch touch)
    {
		if (Parent != null && Parent.Parent != null)
		{
			FUIScrollListGrid parentGrid = Parent.Parent as FUIScrollListGrid;
			if (parentGrid != null)
			{
				if (PageNumber != parentGrid.CurrentPage)
				{
					return;
				}
			}
		}

		mEntryRecipient.HandleCardPopupStart(this, mSimProtoCard, touch.Position);
	}

	protected void HandleCancel(FUICollider collider, FTouch touch)
    {
        mEntryRecipient.HandleCardPopupCancel(this, touch.Position);
	}

	/// <summary>
	/// Release reports mUniqueKey so the recipient can tell which entry the card came from.
	/// </summary>
	protected void HandleRelease(FUICollider collider, FTouch touch)
    {
        mEntryRecipient.HandleCardPopupEnd(this, mUniqueKey, mSimProtoCard);
    }
}
