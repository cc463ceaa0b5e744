/*
 * Builds one store item per pack from the pack manager's chest, special chest, gems, gold and
 * campaign lists, then shows only the items matching the current tab in a horizontal scroll grid.
 * Tab clicks and focus requests go through SetMode into OnSetMode, which runs ForceFocusItem1 (may
 * override mMode from the focus pack's category), the layout, then ForceFocusItem2 (scrolls to the
 * focus item). LayoutContent rebuilds the grid from mItems after filtering by mode, expiration,
 * purchase limit, feature unlock and experiment variant, then recomputes the per-category start
 * indices the tab handlers scroll to. While on stage, player and connection events refresh every
 * item, and a per-frame update refreshes time-sensitive ones. Two teaching sequences walk the
 * player through buying a chest.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using TangoMeta;
using TangoMetaShared;

/// <summary>
/// A page (and page base class) represent an individual screen, typically full-screen.
/// </summary>
public class FPageStore : FPageTabbed
{
	/// <summary>
	/// BeginTeaching ends the "FTUEBuyChest" sequence at once, before any step, when the player
	/// holds less gold than this; cFTUE1GoldRequirement does the same for "FTUESecondBuyChest".
	/// </summary>
	public const int cFTUEGoldRequirement = 800;
	public const int cFTUE1GoldRequirement = 1000;
	/// <summary>
	/// Mode ids come from AddMode in AddTabs and stay -1 until then; the IsIn properties,
	/// FilterItemWithMode and FindModeWithItem compare mMode against them.
	/// </summary>
	protected int mModeChests = -1;
	protected int mModeGems = -1;
	protected int mModeGold = -1;
	protected int mModeCampaigns = -1;

	/// <summary>
	/// Every store item, created once in the constructor in category order; the grid holds only the
	/// filtered subset that LayoutContent re-adds on each rebuild.
	/// </summary>
	protected List<FPageStoreItem> mItems = new List<FPageStoreItem>();
	/// <summary>
	/// Previous frame's IAP-in-progress value; HandleUpdate refreshes all items only on a frame
	/// where the value differs from this.
	/// </summary>
	protected bool mLastFrameIAPInProgress = false;

	protected FSlicedSprite mFeatureLockedBackground = null;
	protected FLabel mFeatureLockedLabel = null;

	/// <summary>
	/// Stays false, so the grid gets no scrollbar and scrollPad in LayoutContent is 0.
	/// </summary>
	protected bool mShowScrollbars = false;
	protected FUIScrollListGrid mItemGrid = null;

	/// <summary>
	/// Grid index where each category's items start, set by UpdateItemIndices after every rebuild;
	/// the -1 start makes the tab handlers do nothing before the first layout.
	/// </summary>
	protected int mPackIndex = -1;
	protected int mGemIndex = -1;
	protected int mGoldIndex = -1;
	protected int mSoloIndex = -1;
	protected FPageStoreItem mFreeGoldItem = null;

	/// <summary>
	/// Last expiry state seen by HandleUpdate; a change requests one grid rebuild through
	/// RefreshLists.
	/// </summary>
	protected bool mStarterPackExpired = false;
	protected FSlicedSprite mContentsBackground;

	public bool IsInChests { get { return mMode == mModeChests; } }
	public bool IsInGems { get { return mMode == mModeGems; } }
	public bool IsInGold { get { return mMode == mModeGold; } }
	public bool IsInCampaigns { get { return mMode == mModeCampaigns; } }

	public bool ItemInUse { get; set; }
	/// <summary>
	/// Pack ID the page should open on; empty means no focus. GetStoreItemById matches it by ID,
	/// while ScrollToStoreItem matches grid items by Name.
	/// </summary>
	public string FocusItem { get; protected set; }
	/// <summary>
	/// Detaching mContentsBackground also removes the item grid parented under it, leaving a
	/// centered 1024 by 256 panel with the label; a level above MaxLevel gets the release message
	/// instead of the level message.
	/// </summary>
	protected void TurnOnFeatureLockedLabel(int lockedUntilLevel)
	{
		ShowTabs(false);
		mContentsBackground.Unparent();

		mFeatureLockedBackground.DockInside(mContents, InnerDock.Center, 1024f, 256f, 0f, 0f);
		mFeatureLockedBackground.SetParent(mContents);

		if (lockedUntilLevel > FMetaProtoPlayerLevelManager.MaxLevel)
		{
			// Feature not avaliable in current release version
			mFeatureLockedLabel.Text = FLoc.Format("PageBlade.FeatureLockedRelease");
		}
		else
		{
			mFeatureLockedLabel.Text = FLoc.Format("PageBlade.FeatureLockedUntilLevel", lockedUntilLevel);
		}


		mFeatureLockedLabel.DockInside(mFeatureLockedBackground, InnerDock.Center, 1024f, 256f, 0f, 0f);
		mFeatureLockedLabel.SetParent(mFeatureLockedBackground);
	}

	/// <summary>
	/// Undoes TurnOnFeatureLockedLabel; LayoutContent calls it on every layout while the store is
	/// unlocked.
	/// </summary>
	protected void TurnOffFeatureLockedLabel()
	{
		ShowTabs(true);
		mContentsBackground.SetParent(mContents);
		mFeatureLockedBackground.Unparent();
	}

	/// <summary>
	/// If packName matches no item, the mode is not changed here, but FocusItem is still stored and
	/// ForceFocusItem1 can still switch mode from the pack's category.
	/// </summary>
	public void SetFocusItem(string packName)
	{
		if (string.IsNullOrEmpty(this.FocusItem) == false)
		{
			// clear the old focus if any, should only have one though
			var item = GetStoreItemById(FocusItem);
			if (item != null)
				item.ClearFlash();
		}

		this.FocusItem = packName;

		// delayed initial update do not call layout content refresh list
		var keepItem = GetStoreItemById(FocusItem);
		if (keepItem != null)
			SetMode(FindModeWithItem(keepItem), true);

		RefreshAllItems();

		// ForceFocusItem1 must run before LayoutContent so the grid is filtered for the focus
		// item's category, and ForceFocusItem2 after it so the item is already in the grid when
		// scrolled to.
		ForceFocusItem1();
		LayoutContent();
		ForceFocusItem2();
	}

	public bool RefreshLists { get; set; }

	public FPageStore(string name) : base(name, false)
	{
		// The background is the parent of the item grid, so hiding or showing it hides or shows
		// the whole list.
		mContentsBackground = new FSlicedSprite(Name + ".Background", "FrameLight3.png");
		mContentsBackground.SetParent(mContents);

		// The locked-feature widgets are created unparented and only attached by
		// TurnOnFeatureLockedLabel.
		mFeatureLockedBackground = new FSlicedSprite(Name + ".FeatureLockedBackground", "DialogBackground004.png");
		mFeatureLockedLabel = new FLabel(Name + ".FeatureLockedLabel", "DefaultStyle", String.Empty, 48f, Center: true, Wrap: true, Ellipsis: false);
		mFeatureLockedLabel.Color = FColorNames.Get("UIBody");

		FocusItem = string.Empty;
		RefreshLists = false;

		// Despite its name, the grid holds items of every category, one mode at a time.
		mItemGrid = new FUIScrollListGrid("ChestsList", orientation: FUIScrollListGrid.Orientations.Horizontal, allocateScrollbar: mShowScrollbars);
		mItemGrid.ClipToExtents = true;
		mItemGrid.ItemMargin = new Vector2(0f, 0f);
		mItemGrid.SetParent(mContentsBackground);

		// init all list items
		var packs = FMetaProtoPackManager.ChestItems;
		// Each item's container collider is the grid's collider, the same for every category
		// below.
		for (int i = 0, iMax = packs.Count; i < iMax; i++)
		{
			var item = new FPageStoreItem(packs[i].Name, FPageStoreItem.StoreItemType.cPack);
			item.SetParentContainerCollider(mItemGrid.Collider);

			mItems.Add(item);
		}

		var fpacks = FMetaProtoPackManager.SpecialChestItems;
		for (int i = 0, iMax = fpacks.Count; i < iMax; i++)
		{
			var item = new FPageStoreItem(fpacks[i].Name, FPageStoreItem.StoreItemType.cPack);
			item.SetParentContainerCollider(mItemGrid.Collider);

			mItems.Add(item);
		}

		var gemsItems = FMetaProtoPackManager.GemsItems;
		for (int i = 0, iMax = gemsItems.Count; i < iMax; i++)
		{
			// Only the "GoldVideoReward" entry becomes a watch-to-earn item, and it is kept in
			// mFreeGoldItem; every other entry is a regular pack.
			var item = new FPageStoreItem(gemsItems[i].Name,
				gemsItems[i].Name == "GoldVideoReward"? FPageStoreItem.StoreItemType.cWatchToEarn : FPageStoreItem.StoreItemType.cPack);
			if (gemsItems[i].Name == "GoldVideoReward")
			{
				mFreeGoldItem = item;
			}
			item.SetParentContainerCollider(mItemGrid.Collider);

			mItems.Add(item);
		}

		var goldItems = FMetaProtoPackManager.GoldItems;
		for (int i = 0, iMax = goldItems.Count; i < iMax; i++)
		{
			var item = new FPageStoreItem(goldItems[i].Name, FPageStoreItem.StoreItemType.cPack);
			item.SetParentContainerCollider(mItemGrid.Collider);

			mItems.Add(item);
		}

		var campaignItems = FMetaProtoPackManager.CampaignItems;
		for (int i = 0, iMax = campaignItems.Count; i < iMax; i++)
		{
			var item = new FPageStoreItem(campaignItems[i].Name, FPageStoreItem.StoreItemType.cPack);
			item.SetParentContainerCollider(mItemGrid.Collider);

			mItems.Add(item);
		}
	}

	/// <summary>
	/// Chest items start at grid index 0, so this handler scrolls fully left, while the others
	/// scroll to their category's start index. The guard keeps every handler inert until
	/// UpdateItemIndices has run.
	/// </summary>
	protected void HandleButtonPack(FUIButton button, FTouch touch)
	{
		if (mPackIndex >= 0)
		{
			FApp.SoundManager.PlaySoundSet("UIButton");
			mItemGrid.StopMovement();
			mItemGrid.ScrollToLeft();
			// With force false, the mode switch and the OnSetMode rebuild may not run when this
			// mode is already current.
			SetMode(mModeChests, force : false);
		}

	}

	protected void HandleButtonGems(FUIButton button, FTouch touch)
	{
		if (mGemIndex >= 0)
		{
			FApp.SoundManager.PlaySoundSet("UIButton");
			mItemGrid.StopMovement();
			mItemGrid.ScrollIndexToLeft(mGemIndex);
			SetMode(mModeGems, force : false);
		}
	}

	protected void HandleButtonGold(FUIButton button, FTouch touch)
	{
		if (mGoldIndex >= 0)
		{
			FApp.SoundManager.PlaySoundSet("UIButton");
			mItemGrid.StopMovement();
			mItemGrid.ScrollIndexToLeft(mGoldIndex);
			SetMode(mModeGold, force : false);
		}

	}

	protected void HandleButtonSolo(FUIButton button, FTouch touch)
	{
		if (mSoloIndex >= 0)
		{
			FApp.SoundManager.PlaySoundSet("UIButton");
			mItemGrid.StopMovement();
			mItemGrid.ScrollIndexToLeft(mSoloIndex);
			SetMode(mModeCampaigns, force : false);
		}
	}

	/// <summary>
	/// Registers the four modes in a fixed order, gives each a tab button wired to its handler, and
	/// makes chests the default mode.
	/// </summary>
	protected override void AddTabs()
	{
		var cImageSize = new Vector2(80f, 80f);

		mModeChests = AddMode("Chests");
		mModeGems = AddMode("Gems");
		mModeGold = AddMode("Gold");
		mModeCampaigns = AddMode("Campaigns");

		FPageTabbedTab tab;
		tab = AllocateTabButton("PageStore.PackButton", mModeChests, HandleButtonPack);
		tab.SetTextJustify(FNode.Sides.Left, FNode.Sides.Top);
		tab.SetTextOffset(16f, -2f);
		tab.SetSprite("CardPack001.png", cImageSize, 8f, 0f, true);
		mButtonTabs.Add(tab);

		tab = AllocateTabButton("PageStore.GemsButton", mModeGems, HandleButtonGems);
		tab.SetTextJustify(FNode.Sides.Left, FNode.Sides.Top);
		tab.SetTextOffset(16f, -2f);
		tab.SetSprite("IconGems.64.png", cImageSize, 8f, 0f, true);
		mButtonTabs.Add(tab);

		tab = AllocateTabButton("PageStore.GoldButton", mModeGold, HandleButtonGold);
		tab.SetTextJustify(FNode.Sides.Left, FNode.Sides.Top);
		tab.SetTextOffset(24f, -2f);
		tab.SetSprite("IconGold.64.png", cImageSize, 8f, 0f, true);
		mButtonTabs.Add(tab);

		tab = AllocateTabButton("PageStore.SoloButton", mModeCampaigns, HandleButtonSolo);
		tab.SetTextJustify(FNode.Sides.Left, FNode.Sides.Top);
		tab.SetTextOffset(0f, -2f);
		tab.SetSprite("SpindleButtonSolo.png", cImageSize, 8f, 0f, true);
		mButtonTabs.Add(tab);

		mDefaultMode = mModeChests;

		FinishAddTabs(null, 304f, 96f);
	}

	/// <summary>
	/// Returns false for a null pack or missing player meta, and for a pack that is both a
	/// limited-time offer and a starter pack once its recorded expiration has passed.
	/// DateTime.MinValue means no expiration is recorded, so such a pack stays valid.
	/// </summary>
	protected bool ValidForExpiration(FMetaProtoPack mpp)
	{
		if (mpp == null)
		{
			return false;
		}

		FPlayerMeta playerMeta = FApp.PlayerMeta;
		if (playerMeta == null)
		{
			return false;
		}

		if (mpp.LimitedTimeOffer && mpp.StarterPack && playerMeta.StarterPackExpiration != DateTime.MinValue && DateTime.UtcNow >= FApp.PlayerMeta.StarterPackExpiration)
		{
			return false;
		}

		return true;
	}
		
	/// <summary>
	/// Runs on every mode change; mirrors the focus, layout and scroll order used in SetFocusItem,
	/// with the tabs laid out as well.
	/// </summary>
	protected override void OnSetMode(int prevMode, int currentMode)
	{
		ForceFocusItem1();
		LayoutTabs();
		LayoutContent();
		ForceFocusItem2();
	}

	protected override void OnPlayerMetaStateReceived()
	{
		base.OnPlayerMetaStateReceived();
		RefreshAllItems();
	}

	protected void OnGoldChanged()
	{
		RefreshAllItems();
	}

	protected void OnGemsChanged()
	{
		RefreshAllItems();
	}

	/// <summary>
	/// Each handler is removed before it is added, so entering the stage twice leaves one
	/// subscription, not two. HandleRemovedFromStage removes the same set.
	/// </summary>
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		RefreshAllItems();
		Futile.Instance.RemoveSignalUpdate(HandleUpdate);
		Futile.Instance.AddSignalUpdate(HandleUpdate);
		ForceFocusItem1();
		LayoutContent();
		ForceFocusItem2();
		FApp.MetaConnection.ConnectedEvent -= OnConnected;
		FApp.MetaConnection.ConnectedEvent += OnConnected;
		FApp.MetaConnection.LostConnectionEvent -= OnLostConnection;
		FApp.MetaConnection.LostConnectionEvent += OnLostConnection;
		if (FApp.PlayerMeta != null)
		{
			FApp.PlayerMeta.AddExperimentVariantChangedEvent(OnExperimentVariantsUpdated);
            FApp.PlayerMeta.AddServerTunedVariablesChangedEvent(OnServerTunedVariablesUpdated);
            FApp.PlayerMeta.AddGoldChangedEvent(OnGoldChanged);
            FApp.PlayerMeta.AddGemsChangedEvent(OnGemsChanged);
		}

		FApp.MetaManager.AddConcernLevelChangedHandler(OnConcernLevelChanged);

		// Clear out any SPM events that are in play during adding to stage
		FApp.MetaManager.PlayerMetaStateReceivedEvent -= OnPlayerMetaStateReceived;
		FApp.MetaManager.PlayerMetaStateReceivedEvent += OnPlayerMetaStateReceived;

		ItemInUse = false;

		// This is pretty gross but some dependies means modes are unknown when going into page (FTUE was)
		if (FApp.PlayerMeta != null && FApp.PlayerMeta.HasUIViewedQuest("PageStore") && FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.Store))
		{
			FApp.MetaManager.CallUIViewed("PageStore");
		}
	}

	/// <summary>
	/// Runs every frame while on stage.
	/// </summary>
	protected override void HandleUpdate()
	{

		base.HandleUpdate();

		// Here a missing player meta or a MinValue expiration counts as expired, so the
		// limited-time refresh loop below is skipped in those cases.
		bool expired = (FApp.PlayerMeta == null || (FApp.PlayerMeta.StarterPackExpiration == DateTime.MinValue || DateTime.UtcNow >= FApp.PlayerMeta.StarterPackExpiration));
		if (expired != mStarterPackExpired)
		{
			RefreshLists = true;
			mStarterPackExpired = expired;
		}

		// RefreshLists has a public setter, so other code can request one grid rebuild on the next
		// frame; it is cleared after the rebuild.
		if (RefreshLists)
		{
			LayoutContent();
			RefreshLists = false;
		}

		// refresh limited time offers while the starter pack has not expired
		if (!mStarterPackExpired)
		{
			// While the starter pack is live, limited-time offer items are refreshed every frame;
			// other items are not refreshed here.
			for (int i = 0, iMax = mItems.Count; i < iMax; i++)
			{
				var product = FMetaProtoPackManager.GetProtoPackByStoreID(mItems[i].ID);
				if (product != null)
				{
					if (product.LimitedTimeOffer)
					{
						mItems[i].RefreshItem();
					}
				}
			}
		}

		if (FApp.PlayerMeta != null && FApp.PlayerMeta.HasGemPass())
		{
			for (int i = 0, iMax = mItems.Count; i < iMax; i++)
			{
				if (mItems[i].ID.Contains("GemPass"))
				{
					mItems[i].RefreshItem();
				}
			}
		}

		// refresh the item UI state is IAP is no longer in progress
		bool iapInProgress = FIAPManager.IAPInProgress;
		// Fires on both transitions, IAP starting and IAP ending, refreshing every item once each
		// time.
		if (iapInProgress != mLastFrameIAPInProgress)
		{
			for (int i = 0, iMax = mItems.Count; i < iMax; i++)
			{
				mItems[i].RefreshItem();
			}
		}

		mLastFrameIAPInProgress = iapInProgress;
		// Watch-to-earn items are refreshed on every frame regardless of the checks above.
		for (int i = 0; i < mItems.Count; i++)
		{
			if (mItems[i].ItemType == FPageStoreItem.StoreItemType.cWatchToEarn)
			{
				mItems[i].RefreshItem();
			}
		}
	}

	public void RefreshAllItems()
	{
		for (int i = 0, iMax = mItems.Count; i < iMax; i++)
		{
			mItems[i].RefreshItem();
		}
	}

	/// <summary>
	/// Removes every subscription HandleAddedToStage made, so a page off stage no longer refreshes
	/// on events.
	/// </summary>
	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();

		Futile.Instance.RemoveSignalUpdate(HandleUpdate);
		FApp.MetaConnection.ConnectedEvent -= OnConnected;
		FApp.MetaConnection.LostConnectionEvent -= OnLostConnection;
		if (FApp.PlayerMeta != null)
		{
			FApp.PlayerMeta.RemoveExperimentVariantChangedEvent(OnExperimentVariantsUpdated);
            FApp.PlayerMeta.RemoveServerTunedVariablesChangedEvent(OnServerTunedVariablesUpdated);
			FApp.PlayerMeta.RemoveGoldChangedEvent(OnGoldChanged);
			FApp.PlayerMeta.RemoveGemsChangedEvent(OnGemsChanged);
		}

		FApp.MetaManager.RemoveConcernLevelChangedHandler(OnConcernLevelChanged);

		FApp.MetaManager.PlayerMetaStateReceivedEvent -= OnPlayerMetaStateReceived;
	}

	/// <summary>
	/// A locked store shows only the locked panel and returns before the grid is built. Without
	/// player meta, the background is sized but the grid keeps its previous contents.
	/// </summary>
	protected override void LayoutContent()
	{
		base.LayoutContent();

		bool lockPage = false;
		int lockedUntilLevel = -1;

		if (!FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.Store ))
		{
			lockPage = true;
			lockedUntilLevel = FVisPlayerFeatureHelper.GetFeatureLockedLevel(PlayerFeatures.Store );
		}


		if (lockPage == true)
		{
			TurnOnFeatureLockedLabel(lockedUntilLevel);
			return;
		}
		TurnOffFeatureLockedLabel();

		// scrollPad is 16 only when scrollbars are shown, adding room for the bar around the
		// background and grid.
		int scrollPad = mShowScrollbars ? 16 : 0;

		Vector2 backgroundSize = new Vector2(mContentsSize.x - 72f, mContentsSize.y * cGridScale + scrollPad * 2);

		mContentsBackground.DockInside(mContents, InnerDock.Center, backgroundSize,
			0f, Mathf.Floor(72f * mContentsSize.y / cDefaultContentsHeight));

		FPlayerMeta playerMeta = FApp.PlayerMeta;
		if (playerMeta == null)
		{
			return;
		}

		Vector2 gridSize = new Vector2(backgroundSize.x - 4f, backgroundSize.y - 4f - scrollPad);
		// Items keep a 44:70 width-to-height ratio of the grid height; for a grid 350 high with no
		// scrollbar, each item is 220 by 350.
		Vector2 itemSize = new Vector2(gridSize.y * 44.0f/ 70.0f, gridSize.y - scrollPad);
		if (mShowScrollbars == true)
		{
			itemSize.y += 8f; // increase size of item when a scroll bar is added, so it fits nicer
		}
		Vector2 itemMargin = new Vector2(gridSize.x, 32f);

		// save scroll and number items before layout and rebuild
		Vector2 scrollPos = mItemGrid.ScrollPosition;
		int itemCounts = mItemGrid.NumberItems;

		mItemGrid.RemoveItems (false);
		for (int i = 0; i < mItems.Count; i++)
		{
			string ID = mItems[i].ID;

			FMetaProtoPack mpp = FMetaProtoPackManager.GetProtoPack (ID);
			if (mpp == null)
			{
				continue;
			}
			if (ValidForExpiration(mpp) == false)
			{
				continue;
			}
			// A PurchaseLimit of 0 or less means unlimited. With a limit of 1 and one recorded
			// purchase of this ID, 1 >= 1, so the item is hidden.
			if (mpp.PurchaseLimit > 0 && FApp.MetaManager.GetStatsManager().PlayerStatsReadable.CardPacksBought.ContainsKey(ID) && FApp.MetaManager.GetStatsManager().PlayerStatsReadable.CardPacksBought[ID] >= mpp.PurchaseLimit)
			{
				continue;
			}

			// only add item if to mode
			if (FilterItemWithMode(mItems[i], mMode) == false)
				continue;

			// If it's the video reward AND the player hasn't reached the correct level, don't show it.
			if (mItems[i].Name == "GoldVideoReward" && playerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.IronSource) == false)
			{
				continue;
			}

            // for AB test
            FExperimentVariant variant = playerMeta.GetExperimentVariant(FMetaProtoPack.GetExperimentNameForStoreItemAvailable(ID));
            if (variant != null)
            {
                bool nameFilterValue = true;
                if (!variant.GetVariantValue<bool>(out nameFilterValue, nameFilterValue))
                {
                    nameFilterValue = true;
                }

                if (!nameFilterValue)
                {
                    continue;
                }
            }

            mItemGrid.AddItem(mItems[i]);
		}
		mItemGrid.DockInside(mContentsBackground, InnerDock.Center, gridSize, 0f, 0f);
		mItemGrid.UpdateSizes(gridSize, itemSize, itemMargin);
		mItemGrid.LayoutListContents(layoutItems: true, layoutInColums: false);

		// Runs one frame later, after the new layout. A different item count, or a saved position
		// at zero, resets to the left edge; otherwise the old position is restored.
		FGameUtil.ExecuteNextFrame(() => {
			// reset the scroll position back to none if the number of items changed in the list else reset scroll position
			if (itemCounts != mItemGrid.NumberItems || scrollPos == Vector2.zero)
			{
				mItemGrid.ScrollToLeft();
				Debug.Log("ScrollToLeft()");
			}
			else
			{
				mItemGrid.SetScrollPosition(scrollPos);
				Debug.Log("SetScrollPosition(" + scrollPos + ")");
			}
		});

		// Must run after the grid is refilled, since the indices are counted from the grid's
		// current items.
		UpdateItemIndices();
	}

	/// <summary>
	/// Chests mode accepts both "Chests" and "SpecialChests" items; each other mode accepts exactly
	/// one category; an unknown mode accepts nothing.
	/// </summary>
	protected bool FilterItemWithMode(FUIScrollListItem item, int mode)
	{
		if (mode == mModeChests)
		{
			if (FilterWithItemType(item, "Chests") || FilterWithItemType(item, "SpecialChests"))
			{
				return true;
			}
		}

		if (mode == mModeGems)
		{
			if (FilterWithItemType(item, "Gems"))
			{
				return true;
			}
		}

		if (mode == mModeGold)
		{
			if (FilterWithItemType(item, "Gold"))
			{
				return true;
			}
		}

		if (mode == mModeCampaigns)
		{
			if (FilterWithItemType(item, "Campaign"))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Besides exact StoreCategory matching, "StarterPack02" is hidden on PC, and "GoldVideoReward"
	/// never matches "Gems" even though it comes from the gems list. Non-store items and items
	/// without a pack never match.
	/// </summary>
	protected bool FilterWithItemType(FUIScrollListItem item, string type)
	{
		FPageStoreItem storeitem = item as FPageStoreItem;
		if( storeitem == null ) {
			return false;
		}

		if (storeitem.ItemType == FPageStoreItem.StoreItemType.cPack
			&& storeitem.Name == "StarterPack02"
			&& FApp.IsOnPC())
		{
			return false;
		}

		if (storeitem.ItemType == FPageStoreItem.StoreItemType.cWatchToEarn
			&& storeitem.Name == "GoldVideoReward"
			&& type == "Gems")
		{
			return false;
		}

		FMetaProtoPack pp = FMetaProtoPackManager.GetProtoPack(storeitem.ID);
		if( pp == null ) {
			return false;
		}
		
		if( pp.StoreCategory != type ) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// Start indices are running totals of each category's count in category order. With 3 chests,
	/// 1 special chest and 2 gem items in the grid, mPackIndex is 0, mGemIndex 4 and mGoldIndex 6.
	/// Since the grid holds only the current mode's items, counts for the other categories are
	/// usually 0.
	/// </summary>
	protected void UpdateItemIndices()
	{
		// find the current left id
		int index = 0;

		mPackIndex = index;
		index += mItemGrid.ListItems.Count(i => FilterWithItemType(i, "Chests"));
		index += mItemGrid.ListItems.Count(i => FilterWithItemType(i, "SpecialChests"));

		mGemIndex = index;
		index += mItemGrid.ListItems.Count(i => FilterWithItemType(i, "Gems"));

		mGoldIndex = index;
		index += mItemGrid.ListItems.Count(i => FilterWithItemType(i, "Gold"));

		mSoloIndex = index;
		index += mItemGrid.ListItems.Count(i => FilterWithItemType(i, "Campaign"));
	}

	/// <summary>
	/// Returns without changes when there is no focus item, its pack is missing or its category is
	/// empty.
	/// </summary>
	protected void ForceFocusItem1()
	{
		if (string.IsNullOrEmpty(FocusItem))
		{
			return;
		}

		// Will get stack overflow if we are trying to buy a marked item that doesn't exist
		if (FMetaProtoPackManager.GetProtoPack(FocusItem) == null)
		{
			return;
		}

		string cat = FMetaProtoPackManager.GetProtoPack(FocusItem).StoreCategory;
		if (string.IsNullOrEmpty(cat))
		{
			return;
		}

		// Writes mMode directly instead of calling SetMode, so OnSetMode does not run again from
		// inside itself. Any focus item that has a category switches to the mode for that category
		// here, with chests for any other category.
		this.mMode = cat == "Gems" ? mModeGems : cat == "Gold" ? mModeGold : cat == "Campaign" ? mModeCampaigns : mModeChests;
	}

	/// <summary>
	/// Uses the same guards as ForceFocusItem1, then snaps to the focus item without animation and
	/// flashes it.
	/// </summary>
	protected void ForceFocusItem2()
	{
		if (string.IsNullOrEmpty(FocusItem))
		{
			return;
		}

		// Will get stack overflow if we are trying to buy a marked item that doesn't exist
		if (FMetaProtoPackManager.GetProtoPack(FocusItem) == null)
		{
			return;
		}

		string cat = FMetaProtoPackManager.GetProtoPack(FocusItem).StoreCategory;
		if (string.IsNullOrEmpty(cat))
		{
			return;
		}

		ScrollToStoreItem(FocusItem, true, animate: false);
	}

	/// <summary>
	/// Linear search of all items by ID, skipping null entries; returns null when nothing matches.
	/// </summary>
	private FPageStoreItem GetStoreItemById(string id)
	{
		for (int i = 0, iMax = mItems.Count; i < iMax; i++)
		{
			var item = mItems[i];
			if (item != null)
				if (item.ID == id)
					return item;
		}

	    return null;
	}

	/// <summary>
	/// Searches only the grid's current items and matches by Name, not ID; when nothing matches, it
	/// returns false with index -1 and a null item.
	/// </summary>
	protected bool FindIndexForStoreItem(string packName, out int outItemIndexInList, out FPageStoreItem outStoreItem)
	{
		for (int i = 0; i < mItemGrid.NumberItems; i++)
		{
			var item = mItemGrid.ListItems[i] as FPageStoreItem;
			if (item == null || item.Name != packName)
				continue;

			outItemIndexInList = i;
			outStoreItem = item;
			return true;
		}

		outItemIndexInList = -1;
		outStoreItem = null;
		return false;
	}

    protected void OnExperimentVariantsUpdated()
    {
        RefreshAllItems();
    }

    protected void OnServerTunedVariablesUpdated()
    {
        RefreshAllItems();
    }

    protected void OnConnected(FTangoSession session)
    {
        RefreshAllItems();
    }

    protected void OnLostConnection()
    {
        RefreshAllItems();
    }

    protected void OnConcernLevelChanged()
    {
        RefreshAllItems();
    }

    /// <summary>
    /// Same lookup as GetStoreItemById but through LINQ; returns null when no item has this ID.
    /// </summary>
    public FPageStoreItem GetItem(string ID)
    {
        return mItems.FirstOrDefault(i => i.ID == ID);
    }

	/// <summary>
	/// Ignored while teaching is running. For both chest modules, missing player meta or too little
	/// gold completes teaching and runs completeAction without queuing steps or calling the base.
	/// Otherwise the steps scroll to the premium chest, lock grid dragging during the dialogue and
	/// click, then unlock it. Any other module queues nothing here before the base call.
	/// </summary>
	public override void BeginTeaching(string module, Action completeAction = null)
	{
		if (mIsTeaching == true)
		{
			return;
		}

		switch (module)
		{
			case "FTUEBuyChest":
				if (FApp.PlayerMeta == null)
				{
					CompleteTeaching();
					if (completeAction != null)
					{
						completeAction();
					}

					return;
				}

				if (FApp.PlayerMeta.Gold < FPageStore.cFTUEGoldRequirement)
				{
					CompleteTeaching();
					if (completeAction != null)
					{
						completeAction();
					}

					return;
				}

				// The chest must exist in mItems, since its BuyButton is read right away when
				// queuing the click step.
				var chest = GetStoreItemById("PremiumChestPurchase01Packs01");
				// NextTeachStep is the scroll's completion callback, so the sequence goes on only
				// after the scroll ends; the first module animates the scroll, and the second
				// snaps.
				AddTeachMethodCall(() => ScrollToStoreItem(chest.ID, true, true, () => NextTeachStep()));
				AddTeachDelay(-1f);

				AddTeachMethodCall(() => mItemGrid.AllowDragging = false);

				AddTeachDialogueNonModal(FPageBlade.cTeachAvatar, FLoc.GetString("FTUE.Headmaster"), FLoc.GetString("Store.FTUEBuyChest.Teach001.Dialogue"));
				AddTeachClick(chest.BuyButton, chest.BuyButton.Collider, FLoc.GetString("Store.FTUEBuyChest.Teach002.Objective"), useHighlightFXs: true);
				AddTeachDialogueClose();

				AddTeachMethodCall(() => mItemGrid.AllowDragging = true);
				break;
			case "FTUESecondBuyChest":
				if (FApp.PlayerMeta == null)
				{
					CompleteTeaching();
					if (completeAction != null)
					{
						completeAction();
					}

					return;
				}

				if (FApp.PlayerMeta.Gold < FPageStore.cFTUE1GoldRequirement)
				{
					CompleteTeaching();
					if (completeAction != null)
					{
						completeAction();
					}

					return;
				}

				chest = GetStoreItemById("PremiumChestPurchase01Packs01");
				AddTeachMethodCall(() => ScrollToStoreItem(chest.ID, true, false, () => NextTeachStep()));
				AddTeachDelay(-1f);

				AddTeachMethodCall(() => mItemGrid.AllowDragging = false);

				AddTeachDialogueNonModal(FPageBlade.cTeachAvatar, FLoc.GetString("FTUE.Headmaster"), FLoc.GetString("Store.FTUESecondBuyChest.Teach001.Dialogue"));
				AddTeachClick(chest.BuyButton, chest.BuyButton.Collider, FLoc.GetString("Store.FTUESecondBuyChest.Teach002.Objective"), useHighlightFXs: true);
				AddTeachDialogueClose();

				AddTeachMethodCall(() => mItemGrid.AllowDragging = true);
				break;
		}

		base.BeginTeaching(module, completeAction);
	}

	/// <summary>
	/// Clears the flash ScrollToStoreItem put on the premium chest before the base completes
	/// teaching.
	/// </summary>
	public override void CompleteTeaching()
	{
		var chest = GetStoreItemById("PremiumChestPurchase01Packs01");
		if (chest != null)
			chest.ClearFlash();

		base.CompleteTeaching();
	}

	/// <summary>
	/// Matches by Name, and itemID is the index into mItems, not the grid. The first match with a
	/// known pack decides the result; with no usable match the result is false and itemID is -1.
	/// </summary>
	public bool CanPurchase(string name, out int itemID)
	{
		for (int i = 0; i < mItems.Count; i++)
		{
			if (mItems[i] != null)
			{
				if (mItems[i].Name == name)
				{
					FMetaProtoPack mpp = FMetaProtoPackManager.GetProtoPack(mItems[i].ID);
					if (mpp != null && FApp.PlayerMeta != null)
					{
						itemID = i;
						return mpp.CanPurchase(FApp.PlayerMeta);
					}

				}
			}
		}
		itemID = -1;
		return false;
	}

	/// <summary>
	/// The first name match whose purchase info is not null decides the result; otherwise false.
	/// </summary>
	public bool CanAfford(string name)
	{
		for (int i = 0; i < mItems.Count; i++)
		{
			if (mItems[i] != null)
			{
				if (mItems[i].Name == name)
				{
					FMetaProtoPack mpp = FMetaProtoPackManager.GetProtoPack(mItems[i].ID);
					var itemPurchaseInfo = FMetaProtoPackManager.GetItemPurchaseInfo(FApp.MetaManager, mpp, 1);
					if (itemPurchaseInfo != null)
					{
						return itemPurchaseInfo.PlayerCanAfford;
					}
				}
			}
		}

		return false;
	}
		
	/// <summary>
	/// Returns the buy button's current text for the first name match, or an empty string.
	/// </summary>
	public string GetCostString(string name)
	{
		string costText = string.Empty;
		for( int i = 0; i < mItems.Count; i++ ) {
			if( mItems[i] != null) {
				if( mItems[i].Name == name ) {
					costText = mItems[i].BuyButton.Text;
					break;
				}
			}
		}
		return costText;
	}

	/// <summary>
	/// Checks only items now in the grid, and itemID is a grid index. Each pack's loot table is
	/// evaluated into changes; a crafting station change with this DBID returns true, unless the
	/// pack's unlock level is above the player's level, which returns false with -1.
	/// </summary>
	public bool CanPurchasePet(uint DBID, out int itemID)
	{
		for (int itemIndex = 0; itemIndex < mItemGrid.ListItems.Count; itemIndex++)
		{
			FPageStoreItem item = mItemGrid.GetItem(itemIndex) as FPageStoreItem;
			if( item != null ) {
				if (item.ItemType == FPageStoreItem.StoreItemType.cPack)
				{
					FMetaProtoPack mpp = FMetaProtoPackManager.GetProtoPack(item.ID);
					FMetaLootTable loot = FMeta.LootTableManager.GetLootTable(mpp.LootTableName);
					FMetaRequirementData lootRequirementData = new FMetaRequirementData();
					List<FMetaChange> changes = new List<FMetaChange>();
					lootRequirementData.PlayerMeta = FApp.MetaManager.GetPlayerMeta();
					lootRequirementData.PlayerStats = FApp.MetaManager.GetStatsManager().PlayerStatsReadable;
					loot.Evaluate(lootRequirementData, changes, FRandom.Generic);
					foreach (FMetaChange change in changes)
					{
						string s = change.GetLootString();
						if (s.Contains("CraftingStation.Earn"))
						{
							FMetaChangeCraftingStation station = change as FMetaChangeCraftingStation;
							if (station != null)
							{
								if (station.CraftingStationDBID == DBID)
								{
									if ((mpp.UnlockedAtLevel > 0 && FApp.PlayerMeta != null && FApp.PlayerMeta.PlayerLevel < mpp.UnlockedAtLevel))
									{
										itemID = -1;
										return false;
									}
									itemID = itemIndex;
									return true;
								}
							}
						}
					}
				}
			}
		}
		itemID = -1;
		return false;
	}

	/// <summary>
	/// "Chests" and "SpecialChests" both map to the chests mode; a null item, a missing pack or any
	/// other category gives -1.
	/// </summary>
	protected int FindModeWithItem(FPageStoreItem item)
	{
		if( item == null ) {
			return -1;
		}

		FMetaProtoPack pack = FMetaProtoPackManager.GetProtoPack(item.ID);
		if( pack == null ) {
			return -1;
		}

		if( pack.StoreCategory == "Chests" || pack.StoreCategory == "SpecialChests" ) {
			return mModeChests;
		} else if( pack.StoreCategory == "Gems" ) {
			return mModeGems;
		} else if( pack.StoreCategory == "Gold" ) {
			return mModeGold;
		} else if( pack.StoreCategory == "Campaign" ) {
			return mModeCampaigns;
		}
		return -1;
	}

	/// <summary>
	/// itemIndex indexes mItems; the mode switch is forced so the item is laid out before its buy
	/// click is simulated.
	/// </summary>
	public void TrySellItem(int itemIndex)
	{
		if (itemIndex >= mItems.Count)
		{
			return;
		}

		FPageStoreItem item = mItems[itemIndex];
		if (item != null)
		{
			SetMode(FindModeWithItem(item), true);
			item.SimulateClickBuyButton();
		}
	}

	/// <summary>
	/// Same as TrySellItem, but scrolls to the item without flashing before simulating the hint
	/// click.
	/// </summary>
	public void TryShowHintDialog(int itemIndex)
	{
		if (itemIndex >= mItems.Count)
		{
			return;
		}

		FPageStoreItem item = mItems[itemIndex];
		if (item != null)
		{
			SetMode(FindModeWithItem(item), true);
			ScrollToStoreItem(item.ID, false);
			item.SimulateClickHintButton();
		}
	}

	/// <summary>
	/// For an item past the first, it snaps to the previous item and then scrolls right by half the
	/// item's width. At index 3 with width 200, it snaps to index 2 and scrolls 100 right. The
	/// callback is set before the scroll it should follow. If no grid item has this name, nothing
	/// happens and onScrollDone is never called.
	/// </summary>
	public void ScrollToStoreItem(string itemID, bool flashItem = true, bool animate = false, Action onScrollDone = null)
	{
		int itemIndexInList;
		FPageStoreItem item;
		if (FindIndexForStoreItem(itemID, out itemIndexInList, out item))
		{
			mItemGrid.StopMovement();
			if( itemIndexInList > 0) {
				mItemGrid.ScrollToIndex(itemIndexInList - 1, animate: false);
				mItemGrid.ScrollCompleteAction = onScrollDone;
				mItemGrid.ScrollRight(item.GetItemSize().x * 0.5f, animate);
			} else {
				mItemGrid.ScrollCompleteAction = onScrollDone;
				mItemGrid.ScrollToIndex(itemIndexInList, animate);
			}

			if (flashItem)
			{
				item.Flash();
			}
		}
	}
}
