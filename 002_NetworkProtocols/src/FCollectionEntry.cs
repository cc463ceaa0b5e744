/*
 * Builds one tile of a card collection grid: a card visual, a press collider, a "new" marker, a
 * row of ownership pips, and either a reward progress bar or a ready badge. The constructor stores
 * only the index and card mode, and Allocate creates the child nodes. Layout, LayoutCardSlots and
 * UpdateProgress then read player meta state to decide which children stay parented. SetProtoCard
 * works before or after Allocate: before, Allocate applies the stored card; after, it pushes the
 * card into the existing visual and lays out again. The reward effect is built when the tile
 * enters the stage and disposed when it leaves, and a press raises the HandlePressed subscribers
 * and plays a sound.
 */
using System;
using UnityEngine;
using TangoSim;
using TangoMeta;

public class FCollectionEntry : FUIScrollListItem
{
	public const string cRewardPageSummonFX = "Prefabs/UI/FXRewardCardUnit";
	public const string cRewardPageSpellFX = "Prefabs/UI/FXRewardCardSpell";
	public const string cRewardPagePowerFX = "Prefabs/UI/FXRewardCardPower";
	public const string cRewardPageGearFX = "Prefabs/UI/FXRewardCardGear";

	protected int mIndex = -1;
	protected bool mAllocated = false;
	protected FSimProtoCard mSimProtoCard = null;

	protected FUICollider mCollider = null;
	protected FUICollider mParentCollider = null;
	protected FVisCard mCard = null;
	protected FSprite mNewSprite = null;
	protected FNodeStack mCardSlotStack = null;
	protected FSprite[] mCardSlots = new FSprite[4];
	protected FUIProgressBar mRewardProgressBar = null;
	protected FLabel mNewNotifText = null;
	protected FSprite mNewNotifBackground = null;
	protected FGameObjectNode mRewardCardFX = null;
	/// <summary>
	/// Shrinks the card relative to the item width; Layout multiplies it into the card scale, the
	/// collider size and the marker size.
	/// </summary>
	protected float mOverallScale = 0.9f;
	/// <summary>
	/// Starts at the no-details card size and is never changed here; Layout uses it for the
	/// vertical offset and UpdateProgress uses it for the bar width.
	/// </summary>
	protected Vector2 mSize = new Vector2(FVisCard.cSizeNoDetails.x, FVisCard.cSizeNoDetails.y);
	protected FVisCard.Modes mCardMode = FVisCard.Modes.Collection;

	public FCollectionEntry(int index, FVisCard.Modes cardMode = FVisCard.Modes.Collection) : base()
	{
		mIndex = index;
		mCardMode = cardMode;

		IsNew = false;
	}

	public FSimProtoCard SimProtoCard
	{
		get { return mSimProtoCard; }
	}
	public Vector2 Size
	{
		get { return mSize; }
	}
	public FVisCard VisCard
	{
		get { return mCard; }
	}
	public bool IsNew
	{
		get;
		protected set;
	}

	protected event Action<FCollectionEntry, FSimProtoCard> HandlePressed;
	public void AddHandlePressed(Action<FCollectionEntry, FSimProtoCard> action)
	{
		// Removing before adding keeps a delegate subscribed at most once, so calling Add twice
		// with the same action still fires it once per press.
		HandlePressed -= action;
		HandlePressed += action;
	}
	public void RemoveHandlePressed(Action<FCollectionEntry, FSimProtoCard> action)
	{
		HandlePressed -= action;
	}

	override public bool IsAllocated
	{
		get { return mAllocated; }
	}
	public FUICollider Collider
	{
		get { return mCollider; }
	}

	override public void Allocate()
	{
		mAllocated = true;

		// Card
		mCard = new FVisCard("CollectionEntry." + mIndex + ".Card", null, mCardMode, FVisCard.DetailModes.None, false);
		// SetProtoCard may have stored a card before allocation, when there was no visual to push
		// it into; it is applied here.
		if (mSimProtoCard != null)
		{
			mCard.SetSimProtoCard(null, mSimProtoCard);
		}
		// The card's own collider is disabled so touches reach only mCollider and its press,
		// cancel and release handlers.
		mCard.EnableCollider(false);
		mCard.SetParent(this);

		UpdateRewardCardFX();

		// Collider
		mCollider = new FUICollider("DeckBuilderInventoryEntry." + mIndex + ".Collider", false);
		mCollider.SetParent(this);
		mCollider.AddSignalPress(HandlePress);
		mCollider.AddSignalCancel(HandleCancel);
		mCollider.AddSignalRelease(HandleRelease);
		// Scales the full-detail card size to the item width; for example, an item half as wide as
		// cSizeFullDetails gets a collider at half size. Layout resizes it again afterwards.
		mCollider.SetSize(FVisCard.cSizeFullDetails * (ItemSize.x / FVisCard.cSizeFullDetails.x));

		// Set when SetParentContainerCollider ran before Allocate, while mCollider did not exist
		// yet.
		if (mParentCollider != null)
		{
			mCollider.SetParentContainerCollider(mParentCollider);
		}

		// New tracker
		mNewSprite = new FSprite("DeckBuilderInventoryEntry." + mIndex + ".NewSprite", "NewThing.64.png");
		mNewSprite.SetParent(this);
		IsNew = false;

		// Bottom section
		LayoutCardSlots();

		// Card progress
		UpdateProgress();
	}
	protected void UpdateRewardCardFX()
	{
		// Runs from both Allocate and HandleAddedToStage, so the mRewardCardFX null test stops a
		// second effect from being built; mCard is null until Allocate.
		if (mSimProtoCard != null && mRewardCardFX == null && mCard != null)
		{
			FProtoRewardCard rewardCard = FMeta.MetaCardManager.GetRewardCard(mSimProtoCard);
			if (rewardCard != null)
			{
				if (mSimProtoCard.IsTag("SummonCard"))
				{
					mRewardCardFX = new FGameObjectNode(cRewardPageSummonFX);
				}
				else if (mSimProtoCard.IsTag("SpellCard"))
				{
					mRewardCardFX = new FGameObjectNode(cRewardPageSpellFX);
				}
				else if (mSimProtoCard.IsTag("PowerCard"))
				{
					mRewardCardFX = new FGameObjectNode(cRewardPagePowerFX);
				}
				else if (mSimProtoCard.IsTag("GearCard"))
				{
					mRewardCardFX = new FGameObjectNode(cRewardPageGearFX);
				}

				// Need to rotate 180... for some reason.
				mRewardCardFX.GameObj.transform.Rotate(Vector3.up, 180.0f);

				mRewardCardFX.SetParent(mCard);
				// The size vector is the reciprocal of the item-to-full-detail width ratio; a
				// ratio of 0.5 gives (2, 2).
				mRewardCardFX.DockInside(mCard, InnerDock.Center, new Vector2(1f, 1f) / (ItemSize.x / FVisCard.cSizeFullDetails.x), 0.0f, 25.0f);
				// Keeps the effect drawn above the card's other children.
				mRewardCardFX.MoveToTop();
			}
		}
	}
	protected void UpdateProgress()
	{
		FProtoRewardCard rewardCard = null;
		// The ready badge starts hidden on every call and is parented again only when progress is
		// full.
		if (mNewNotifBackground != null)
		{
			mNewNotifBackground.Unparent();
		}

		if (mSimProtoCard != null)
		{
			rewardCard = TangoMeta.FMeta.MetaCardManager.GetRewardCard(mSimProtoCard);
		}

		FProtoRewardCardLevel rewardCardLevel = null;
		if(rewardCard != null && FApp.PlayerMeta != null)
		{
			rewardCardLevel = FApp.PlayerMeta.GetCardRewardAvailable(rewardCard);
		}

		// With no reward level available, only the progress bar is hidden, and the pip row keeps
		// whatever LayoutCardSlots set. With a level, the pips are hidden to free the bottom for
		// the bar.
		if(rewardCardLevel == null)
		{
			if (mRewardProgressBar != null)
			{
				mRewardProgressBar.Unparent();
			}
		}
		else
		{
			if (mCardSlotStack != null)
			{
				mCardSlotStack.Unparent();
			}

			// Update progress
			int numerator = 0;
			int denominator = 0;

			FStatsManager stats = FApp.MetaManager.GetStatsManager();
			var data = new FMetaRequirementData
			{
				PlayerMeta = FApp.PlayerMeta,
				PlayerStats = stats != null ? stats.PlayerStatsReadable : null
			};
			float scaleFactor = ItemSize.x / FVisCard.cSizeFullDetails.x;
			// When no progress info is returned, the badge stays hidden and the bar keeps its
			// previous parent.
			if (rewardCardLevel.GetProgressInfo(data, out numerator, out denominator))
			{
				float progressPercent = 0.0f;
				// A zero denominator leaves progress at 0 instead of dividing. For example, 3 of 4
				// gives 0.75, and 5 of 4 is clamped to 1, which shows the badge.
				if (denominator > 0)
				{
					progressPercent = (float)numerator / (float)denominator;
					progressPercent = FMath.Clamp01(progressPercent);
				}

				if (progressPercent >= 1.0f)
				{
					// The badge is allocated from the HUD once and reused afterwards, and its text
					// is always "1".
					if (mNewNotifBackground == null)
					{
						FApp.HUD.AllocateNewCount(Name + ".New", out mNewNotifText, out mNewNotifBackground);
						mNewNotifBackground.DockInside(this, InnerDock.TopRight, new Vector2(48f, 48f), 0.0f, 0.0f);
						mNewNotifText.Text = "1";
					}
					mNewNotifBackground.SetParent(this);

					if (mRewardProgressBar != null)
					{
						mRewardProgressBar.Unparent();
					}
				}
				else
				{
					if (mRewardProgressBar == null)
					{
						mRewardProgressBar = new FUIProgressBar(Name + ".SelectedRewardProgress", "ProgressBack3.png", "Progress3.png", "Progress3.png");
						mRewardProgressBar.SetBackgroundColor(FUI.Colors.UITitle);
					}

					mRewardProgressBar.DefaultMidgroundColor = FUI.Colors.UITitle;
					mRewardProgressBar.DefaultForegroundColor = FUI.Colors.UITitle;

					mRewardProgressBar.SetParent(this);
					// The bar is 60% of the scaled card width; with mSize.x 200 and scale 0.5, it
					// is 60 wide and 20 high, 4 below the bottom edge.
					mRewardProgressBar.DockInside(this, InnerDock.Bottom, mSize.x * scaleFactor * 0.6f, 20f, 0f, -4f);
					mRewardProgressBar.SetPercentage(progressPercent, false, false);
				}
			}
		}
	}
	protected void LayoutCardSlots()
	{
		if (mSimProtoCard == null)
		{
			return;
		}
		if (FApp.PlayerMeta == null)
		{
			return;
		}

		if (mCardSlotStack == null)
		{
			// Created lazily because this method can run before the tile has a card or player
			// data.
			mCardSlotStack = new FNodeStack(Name + ".CardSlotStack", FNodeStack.Modes.Right, 4.0f);
		}

		int cardsOwned = FApp.PlayerMeta.CardsOwned(mSimProtoCard.Name);
		if (cardsOwned <= 0)
		{
			mCardSlotStack.Unparent();
		}
		else
		{
			mCardSlotStack.SetParent(this);
		}

		// For example, a DeckLimit of 3 gives a stack 3*40 + 3*4 = 132 wide and 22 high. At most
		// mCardSlots.Length (4) pips are ever stacked.
		int numSlots = Mathf.Min(mSimProtoCard.DeckLimit);
		Vector2 slotSize = new Vector2(40f, 18f);
		Vector2 stackSize = new Vector2((slotSize.x * numSlots) + (4 * numSlots), slotSize.y + 4f);
		mCardSlotStack.DockInside(this, InnerDock.Bottom, stackSize, 0.0f, -6.0f);
		// The stack is emptied and refilled on each call, while the pip sprites in mCardSlots are
		// created once and reused.
		mCardSlotStack.ClearStack(false);

		for (int i = 0; i < mCardSlots.Length; ++i)
		{
			if (i >= numSlots)
			{
				continue;
			}
			if (mCardSlots[i] == null)
			{
				mCardSlots[i] = new FSprite(Name + ".CardSlot_" + i, "BlackSquare.png");
			}

			// The first cardsOwned pips show as owned; owning 2 of a limit of 3 gives owned,
			// owned, not owned.
			if (i < cardsOwned)
			{
				mCardSlots[i].SetSprite("PipsHave.png");
			}
			else
			{
				mCardSlots[i].SetSprite("PipsDontHave.png");
			}

			mCardSlotStack.StackChild(mCardSlots[i], slotSize);
		}
	}
	/// <summary>
	/// UpdateProgress runs after LayoutCardSlots so that, for reward cards, its hiding of the pip
	/// row wins over the row being reparented.
	/// </summary>
	public void RefreshEntry()
	{
		Layout();
		LayoutCardSlots();
		UpdateProgress();
	}
	/// <summary>
	/// Adds a fixed 18 to the height for the strip under the card; 200 by 300 gives 200 by 318.
	/// </summary>
	public static Vector2 CalculateSize(float cardWidth, float cardHeight)
	{
		Vector2 size = new Vector2(cardWidth, cardHeight + 18f);
		return size;
	}

	override public void Layout()
	{
		// Before Allocate none of the child nodes exist, so nothing is laid out.
		if (!mAllocated) { return; }

		// Card
		float scaleFactorX = ItemSize.x / FVisCard.cSizeFullDetails.x * mOverallScale;

		int cardsOwned = 0;
		FProtoRewardCard rewardCard = null;
		if (FApp.PlayerMeta != null && mSimProtoCard != null)
		{
			cardsOwned = FApp.PlayerMeta.CardsOwned(mSimProtoCard.Name);
			rewardCard = FMeta.MetaCardManager.GetRewardCard(mSimProtoCard);
		}

		if (mCard != null)
		{
			mCard.SetDetailMode(FVisCard.DetailModes.None);
			mCard.SetSimProtoCard(null, mSimProtoCard);
			mCard.Layout();

			mCard.Scale = scaleFactorX;

			// Centres the scaled card vertically in the item: an item height of 400, scale 0.9 and
			// mSize.y 300 give (400 - 270) / 2 = 65.
			float offsetY = (ItemSize.y - (mCard.Scale * mSize.y)) / 2.0f;
			mCard.DockInside(this, InnerDock.Center, mSize, 0.0f, offsetY);
		}

		// Cards that are neither owned nor reward cards get a tint; all others are drawn white.
		if(cardsOwned <= 0 && rewardCard == null)
		{
			mCard.Color = FUtil.ColorFromHex("b288a4");
		}
		else
		{
			mCard.Color = Color.white;
		}

		// The collider is the scaled full-detail card minus 40 scaled units of height.
		mCollider.SetSize(FVisCard.cSizeFullDetails * scaleFactorX - new Vector2(0f, 40f * scaleFactorX));

		mNewSprite.DockInside(this, InnerDock.TopLeft, 
			new Vector2(64f * scaleFactorX, 64f * scaleFactorX), 
			24f * scaleFactorX, -24f * scaleFactorX);
		if (mSimProtoCard != null)
		{
			// IsNew follows the player's "new inventory" flag for this card's DBID, and the marker
			// is parented only while that flag is set.
			if (FApp.PlayerMeta != null && FApp.PlayerMeta.HasNewInventory(MetaChangeEntity.Card, mSimProtoCard.DBID))
			{
				mNewSprite.SetParent(this);
				mNewSprite.MoveToTop();
				IsNew = true;
			}
			else
			{
				mNewSprite.Unparent();
				IsNew = false;
			}
		}
		else
		{
			mNewSprite.Unparent();
			IsNew = false;
		}
	}

    override public void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        // Rebuilds the reward effect, since leaving the stage disposes it.
        UpdateRewardCardFX();
    }
    override public void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();

        if(mRewardCardFX != null)
		{
            mRewardCardFX.Unparent();
            mRewardCardFX.Dispose();
            mRewardCardFX = null;
        }
    }

    override public void SetParentContainerCollider(FUICollider parentCollider)
	{
		// Before Allocate the parent collider is kept in mParentCollider and applied when the
		// collider is created.
		if (mCollider != null)
		{
			mCollider.SetParentContainerCollider(parentCollider);
		}
		else
		{
			mParentCollider = parentCollider;
		}
	}

	public void SetProtoCard(FSimProtoCard simProtoCard, FVisCard.Modes cardMode = FVisCard.Modes.Collection)
	{
		mSimProtoCard = simProtoCard;
		mCardMode = cardMode;

		if (mSimProtoCard != null)
		{
			// The name also prefixes child nodes made later (pips, progress bar, badge); a card
			// named "X" at index 3 becomes "X3".
			Name = mSimProtoCard.Name + mIndex;
		}
		else
		{
			Name = "NullCardEntry" + mIndex;
		}

		if (mCard != null)
		{
			// Only an allocated tile updates its visual and layout here; otherwise Allocate picks
			// up the card and mode.
			mCard.SetUnit(mSimProtoCard, null, false, cardMode);
			Layout();
		}
	}
	public void ClearNew()
	{
		if (mNewSprite != null)
		{
			mNewSprite.Unparent();
		}
		IsNew = false;
	}

	protected void HandlePress(FUICollider collider, FTouch touch)
	{
		// When the tile sits in a scroll grid, a press is ignored unless the tile is on the grid's
		// current page.
		if (Parent != null && Parent.Parent != null)
		{
			FUIScrollListGrid grid = Parent.Parent as FUIScrollListGrid;
			if (grid != null && PageNumber != grid.CurrentPage)
			{
				return;
			}
		}

		// While the collection page is teaching, touch input is limited to this tile's collider.
		if (FApp.HUD.PageCollection.IsTeaching)
		{
			Futile.TouchManager.TheSingleTouchable = mCollider;
		}

		// With no card set, a press raises no event and plays no sound; a reward card plays its
		// own selection sound.
		if (mSimProtoCard != null)
		{
			if (HandlePressed != null)
			{
				HandlePressed(this, mSimProtoCard);
			}

			FProtoRewardCard card = TangoMeta.FMeta.MetaCardManager.GetRewardCard(mSimProtoCard);
			if (card != null)
			{
				FApp.SoundManager.PlaySoundSet("UISelectRewardCard");
			}
			else
			{
				FApp.SoundManager.PlaySoundSet("UISelect");
			}
		}
	}
	protected void HandleCancel(FUICollider collider, FTouch touch)
	{
	}
	protected void HandleRelease(FUICollider collider, FTouch touch)
	{
	}
}
