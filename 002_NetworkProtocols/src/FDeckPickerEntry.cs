/*
 * Shows one deck as a scroll-list tile with a faction-themed background, a title bar holding the
 * emblem and name, a card-count badge, a lock icon and two power slots. SetData reads the deck and
 * its faction, decides whether the deck is valid and locked, fills the power slots and then calls
 * Layout. Layout hides the count badge for valid decks and gives the name the freed width. Touches
 * shrink the tile while it is held and run the press action on release, unless the deck is locked,
 * the action is null, or the deck is invalid and mIgnoreInvalid is set.
 */
using System.Collections.Generic;
using TangoSim;
using UnityEngine;

public class FDeckPickerEntry : FUIScrollListItem
{
	protected FSlicedSprite mBackground;
	protected FSlicedSprite mBackgroundBorder;
	protected FSlicedSprite mTitleBackground;
	protected FSprite mDeckIcon;
	protected FSlicedSprite mDeckIconBorder;
	protected FLabel mDeckName;
	protected FSlicedSprite mCardCountBackground;
	protected FLabel mCardCount;
	protected FSprite mLockedSprite;
	protected FUICollider mCollider;
	protected System.Action<FUICollider, FTouch> mButtonPressAction;

	protected bool mLocked = false;

	protected bool mIgnoreInvalid = false;
    protected IDeckBuilderCardEntryRecipient mPowerButtonRecipient;
    protected List<FDeckBuilderPowerEntry> mButtonPowers = new List<FDeckBuilderPowerEntry>();

    /// <summary>
    /// True when the deck has exactly the default card and power counts, or when it is locked.
    /// </summary>
    protected bool mValid = true;
	protected int mUniqueKey = -1;

	public FDeckPickerEntry(string name, System.Action<FUICollider, FTouch> buttonPressAction, bool ignoreInvalid, int uniqueKey = -1, IDeckBuilderCardEntryRecipient powerButtonRecipient = null, bool showPowerCost = false)
	{
		Name = name;
		mUniqueKey = uniqueKey;
        mPowerButtonRecipient = powerButtonRecipient;

		// The collider expands to fill the whole tile, so any touch on it reaches the handlers
		// below.
		mCollider = new FUICollider(Name + ".Collider");
		mCollider.SetParent(this);
		mCollider.ExpandToFill(this);
		mCollider.AddSignalPress(HandlePress);
		mCollider.AddSignalCancel(HandleCancel);
		mCollider.AddSignalRelease(HandleRelease);

		mBackground = new FSlicedSprite(Name + ".Background", "WhiteSquare.png");
		mBackground.SetParent(this);

		mBackgroundBorder = new FSlicedSprite(Name + ".BackgroundBorder", "DeckPickerBorder.png");
		mBackgroundBorder.SetParent(this);

		mTitleBackground = new FSlicedSprite(Name + ".TitleBackground", "SpindleButtonBlue.png");
		mTitleBackground.SetParent(this);

		mDeckIcon = new FSprite(Name + ".DeckIcon", "BlackSquare.png");
		mDeckIcon.SetParent(this);

		mDeckIconBorder = new FSlicedSprite(Name + ".DeckIconBorder", "BlackSquare.png");
		mDeckIconBorder.SetParent(this);

		mDeckName = new FLabel(Name + ".DeckName", "DefaultStyleStroke", string.Empty, 36, true, true);
		mDeckName.ShrinkToFitContainer(false);
		mDeckName.ConvertToEllipses(true);
		mDeckName.Color = FColorNames.Get("UIBody");
		mDeckName.Justify(FNode.Sides.Bottom, FNode.Sides.Left);
		mDeckName.SetParent(this);

		mCardCountBackground = new FSlicedSprite(Name + ".CardCountBackground", "TextBackTitle.png");
		mCardCountBackground.SetParent(this);

		mCardCount = new FLabel(Name + ".CardCount", "DefaultStyle", string.Empty, 36, true, true);
		mCardCount.SetParent(this);

		// Two empty power slots that share this entry's unique key and the optional recipient.
		for(int i = 0; i < 2; ++i)
		{
            FDeckBuilderPowerEntry dbPower = new FDeckBuilderPowerEntry(this, mPowerButtonRecipient, mUniqueKey, i, null, -1, showPowerCost);
			dbPower.SetParent(this);
			mButtonPowers.Add(dbPower);
		}

		// Not parented here; Layout attaches it only when the deck is locked.
		mLockedSprite = new FSprite(Name + ".LockedSprite", "Lock2.png");
		mLockedSprite.Rotation = 10;

		mButtonPressAction = buttonPressAction;

		mIgnoreInvalid = ignoreInvalid;
	}

	public void SetData(FSimDeck deck, bool locked)
	{
		// A null deck or an unknown faction leaves the entry exactly as it was.
		if(deck == null)
		{
			return;
		}

		FSimFaction faction = FSimFactionManager.GetFactionByDBID(deck.FactionID);

		if(faction == null)
		{
			return;
		}

		mLocked = locked;

		int cardCount = deck.GetNonPowerProtoCards().Count;
		int powerCount = deck.GetPowerProtoCards().Count;

		//Icons.
		mDeckIcon.SetSprite(faction.Emblem);
		// UIFactionID is padded to three digits, for example 7 gives
		// "Faction007.DeckButtonFrame.png".
		mDeckIconBorder.SetSprite("Faction" + faction.UIFactionID.ToString("D3") + ".DeckButtonFrame.png");

		//Name.
		Name = deck.Name;
		mBackground.SetSprite("DeckBackground.Faction" + faction.UIFactionID.ToString("D3") + ".png");
		mTitleBackground.SetSprite("Faction" + faction.UIFactionID.ToString("D3") + ".DeckButton.png");
		// VisibleName is tried as a localization key; if that yields nothing, the raw string is
		// shown.
		if (!string.IsNullOrEmpty(deck.VisibleName))
		{
            string visibleName = FLoc.GetString(deck.VisibleName);
		    if (!string.IsNullOrEmpty(visibleName))
		    {
                mDeckName.Text = visibleName;
            }
		    else
		    {
                mDeckName.Text = deck.VisibleName;
            }
        }
		else
		{
			mDeckName.Text = string.Empty;
		}

		// A locked deck counts as valid whatever its size, and the count text uses the full or
		// not-full string accordingly.
		if((cardCount == FSimDeck.cDefaultCardLimit && powerCount == FSimDeck.cDefaultPowerLimit) || mLocked == true)
		{
			mValid = true;
			mCardCount.Text = FLoc.Format("DeckPicker.FullDeckXOfY", cardCount, FSimDeck.cDefaultCardLimit);
		}
		else
		{
			mValid = false;
			mCardCount.Text = FLoc.Format("DeckPicker.NotFullDeckXOfY", cardCount, FSimDeck.cDefaultCardLimit);
		}

		int powerIndex = 0;
		// The first two cards tagged HousePowerCard fill the slots in deck order; any further ones
		// are ignored.
		for(int i = 0; i < deck.Cards.Count; ++i)
		{
			FSimProtoCard card = FSimProtoCardManager.GetProtoCard(deck.Cards[i]);

			if(card == null || card.IsTag("HousePowerCard") == false)
			{
				continue;
			}

			if(powerIndex < mButtonPowers.Count)
			{
				mButtonPowers[powerIndex].SetPower(card, true, card.FactionID, null);
				mButtonPowers[powerIndex].SetParent(this);
				++powerIndex;
			}
		}

		// Slots left over are hidden for locked decks and otherwise show an empty placeholder.
		for( ; powerIndex < mButtonPowers.Count; ++powerIndex)
		{
			if(mLocked == true)
			{
				mButtonPowers[powerIndex].Unparent();
			}
			else
			{
				mButtonPowers[powerIndex].SetParent(this);
				mButtonPowers[powerIndex].SetPower(null, true, -1, null);
			}
		}

		Layout();
	}

	public override void Layout()
	{
		float padding = 16;

		Vector2 backgroundSize = new UnityEngine.Vector2(ItemSize.x - 10, ItemSize.y - 10);
		Vector2 backgroundBorderSize = new UnityEngine.Vector2(ItemSize.x - 4, ItemSize.y - 4);

		Vector2 titleSize = new Vector2(ItemSize.x, 72);
		Vector2 deckIconSize = new Vector2(titleSize.y, titleSize.y);
		Vector2 deckIconTrimSize = new Vector2(deckIconSize.y - 12, deckIconSize.y - 12);

		Vector2 deckNameSize = new Vector2(0, titleSize.y);

		Vector2 cardCountBackgroundSize = new Vector2(96, 50);
		Vector2 cardCountSize = new Vector2(96, 58);

		if (mValid == false)
		{
			// Example with ItemSize.x 400: the name gets 400 - 72 - 16 - 96 - 16 = 200 when
			// invalid, and 312 when valid.
			deckNameSize.x = ItemSize.x - deckIconSize.x - padding - cardCountBackgroundSize.x - padding;
			mCardCountBackground.SetParent(this);
			mCardCount.SetParent(this);
		}
		else
		{
			deckNameSize.x = ItemSize.x - deckIconSize.x - padding;
			mCardCountBackground.Unparent();
			mCardCount.Unparent();
		}

		if (mLocked == true)
		{
			mLockedSprite.SetParent(this);
		}
		else
		{
			mLockedSprite.Unparent();
		}

		mBackground.DockInside(this, InnerDock.Center, backgroundSize, 0, 0);
		mBackgroundBorder.DockInside(this, InnerDock.Center, backgroundBorderSize, 0, 0);
		mTitleBackground.DockInside(this, InnerDock.Top, titleSize, 0, 0);
		mDeckIcon.DockInside(mTitleBackground, InnerDock.Left, deckIconTrimSize, 4, 0);
		mDeckIconBorder.DockInside(mTitleBackground, InnerDock.Left, deckIconSize, 0, 0);
		mDeckName.DockOutside(mDeckIconBorder, OuterDock.Right, deckNameSize, padding / 2, -2);
		mCardCountBackground.DockInside(mTitleBackground, InnerDock.Right, cardCountBackgroundSize, -padding, 0);
		mCardCount.DockInside(mCardCountBackground, InnerDock.Center, cardCountSize, 0, 0);
		mLockedSprite.DockInside(this, InnerDock.BottomRight, new Vector2(64, 64), 0, 0);

		Vector2 powerSize = new Vector2(86, 86);
		mButtonPowers[0].Layout(powerSize);
		// The two power slots sit 48 units either side of bottom centre, raised 16.
		mButtonPowers[0].DockInside(this, InnerDock.Bottom, powerSize, -48, 16);
		mButtonPowers[1].Layout(powerSize);
		mButtonPowers[1].DockInside(this, InnerDock.Bottom, powerSize, 48, 16);

        mDeckName.ClipWidth = -1; //so it will redraw when we layout again.
	}

	public override void SetParentContainerCollider(FUICollider parentCollider)
	{
		if(mCollider != null)
		{
			mCollider.SetParentContainerCollider(parentCollider);
		}
	}

	/// <summary>
	/// All three handlers use the same checks in this order: invalid and ignored, then locked, then
	/// no action.
	/// </summary>
	public void HandlePress(FUICollider collider, FTouch touch)
	{
		if(mValid == false)
		{
			if (mIgnoreInvalid == true)
			{
				return;
			}
		}

		if (mLocked == true)
		{
			return;
		}

		if(mButtonPressAction == null)
		{
			return;
		}

		SetPressed(true);
	}

	public void HandleCancel(FUICollider collider, FTouch touch)
	{
		if(mValid == false)
		{
			if (mIgnoreInvalid == true)
			{
				return;
			}
		}

		if (mLocked == true)
		{
			return;
		}

		if(mButtonPressAction == null)
		{
			return;
		}

		SetPressed(false);
	}

	public void HandleRelease(FUICollider collider, FTouch touch)
	{
		if(mValid == false)
		{
			if (mIgnoreInvalid == true)
			{
				return;
			}
		}

		if (mLocked == true)
		{
			return;
		}

		if(mButtonPressAction == null)
		{
			return;
		}

		SetPressed(false);

		// Runs only after every check above passes and the tile is restored to full scale.
		mButtonPressAction(collider, touch);
	}

	/// <summary>
	/// Pressed feedback is a 5% shrink of the whole tile; releasing or cancelling restores scale 1.
	/// </summary>
	protected void SetPressed(bool pressed)
	{
		if(pressed == true)
		{
			Scale = 0.95f;
		}
		else
		{
			Scale = 1;
		}
	}
}
