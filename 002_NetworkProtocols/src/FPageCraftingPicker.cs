/*
 * A modal page that lists the player's crafting stations and shows details and actions for the one
 * selected. The constructor builds the nodes once, and LayoutPage sizes and docks them.
 * HandleAddedToStage clears the selection, rebuilds the list through FillEntries and subscribes to
 * player-meta events; HandleRemovedFromStage removes the same subscriptions. Selecting an entry
 * runs SetDetails, which re-parents labels and buttons and branches into owned or unowned details.
 * Button presses call the meta manager, and its callbacks chain recipe start, collect, egg start
 * or reward pages. mSelectedEntry, mCanCraft, mStationSlotEmpty and mSlotData are shared state
 * that several handlers read.
 */
using System;
using System.Collections.Generic;
using TangoMeta;
using TangoSim;
using UnityEngine;

/// <summary>
/// Dialog page holding the station grid on the left and a detail panel on the right; the slot
/// passed in is the crafting slot that new crafts are started into.
/// </summary>
public class FPageCraftingPicker : FUIPage {
	public FPageCraftingPicker(string name, int slot) : base(name) {
		this.TransitionDialogInEaseType = GoEaseType.QuadOut;
		this.TransitionDialogOutEaseType = GoEaseType.QuadIn;
		this.TransitionDialogInTime = 0.15f;
		this.TransitionDialogOutTime = 0.15f;
		this.TransitionFadeInTime = 0.1f;
		this.TransitionFadeOutTime = 0.1f;
		this.TransitionStyle = TransitionStyles.ScalePosition;
		this.Modal = true;
		this.SepiaUnder = true;

		// The slot is stored and checked before any selection exists, so mStationSlotEmpty is
		// already valid when SetOwnedDetails first reads it.
		this.SetSlot(slot);
		// Setup the UI
		this.mBackground = new FUICollider(this.Name + ".Collider");
		this.mBackground.SetParent(this);
		this.mDialog = new FNode(this.Name + ".Dialog");
		this.mDialog.SetParent(this);
		this.mDialogBackground = new FSlicedSprite(this.Name + ".DialogBackground", "DialogBackground004.png");
		this.mDialogBackground.SetParent(this.mDialog);

		this.mTitleBar = new FUITitleBar(this.Name + ".TitleBar");
		
		this.mTitleBar.SetTitle(FLoc.GetString("CraftingPicker.Title"));
		this.mTitleBar.SetCloseButton(this.CloseDialog, true);
		this.mTitleBar.SetParent(this.mDialog);

		// mShowScrollbar still holds its field initialiser (false) here, so the grid is built
		// without a scrollbar.
		this.mCraftingStationList = new FUIScrollListGrid(this.Name + ".CraftingStationList", FUIScrollListGrid.Orientations.Vertical, this.mShowScrollbar);
		this.mCraftingStationList.SetParent(this.mDialog);
		this.mCraftingStationList.ClipToExtents = true;


		this.mDetailNode = new FNode(this.Name + ".SelectedNode");
		this.mDetailNode.SetParent(this.mDialog);

		this.mDetailName = new FLabel(this.Name + ".SelectedName", "DefaultStyle", string.Empty, 48f);
		this.mDetailName.Color = FColorNames.Get("UIBody");
		this.mDetailName.SetParent(this.mDetailNode);

		this.mDetailInstructions = new FLabel(this.Name + ".Instructions", "DefaultStyleLight", FLoc.GetString("CraftingPicker.PickPet.Instructions"), 36f);
		this.mDetailInstructions.Color = FColorNames.Get("UIBody");
		this.mDetailInstructions.JustificationY = Sides.Top;
		this.mDetailInstructions.Wrap = true;
		this.mDetailInstructions.SetParent(this.mDetailNode);

		this.mDetailCraft = new FLabel(this.Name + ".SelectedCraft", "DefaultStyleLight", string.Empty, 36f);
		this.mDetailCraft.Color = FColorNames.Get("UIBody");
		this.mDetailCraft.SetParent(this.mDetailNode);

		this.mDetailCraftLocked = new FLabel(this.Name + ".SelectedCraftLocked", "DefaultStyleLight", string.Empty, 36f);
		this.mDetailCraftLocked.Color = FColorNames.Get("UIBody");
		this.mDetailCraftLocked.SetParent(this.mDetailNode);

		this.mMaterialStack = new FNodeStack(this.Name + ".MaterialStack", FNodeStack.Modes.Horizontal, 50.0f);
		this.mMaterialStack.SetParent(this.mDetailNode);

		this.mCraftButton = new FUIButton(this.Name + ".CraftButton");
		this.mCraftButton.SetBackground("SpindleButtonBlue.png");
		this.mCraftButton.AddHandleRelease(this.HandleCraftButton);
		this.mCraftButton.SetText(FLoc.GetString("CraftingPicker.ReadyToUse"), "DefaultStyleLightStroke", FUI.Buttons.ButtonPointSize, 14f);
		this.mCraftButton.SetParent(this.mDetailNode);

		this.mPurchaseButton = new FUIButton(this.Name + ".PurchaseButton");
		this.mPurchaseButton.SetBackground("SpindleButtonBlue.png");
		this.mPurchaseButton.AddHandleRelease(this.HandlePurchaseButton);
		this.mPurchaseButton.SetText(FLoc.GetString("CraftingPicker.Purchase"), "DefaultStyleLightStroke", FUI.Buttons.ButtonPointSize, 14f);
		this.mPurchaseButton.SetParent(this.mDetailNode);

		this.mDisenchantButton = new FUIButton(this.Name + ".DisenchantButton");
		this.mDisenchantButton.SetBackground("SpindleButtonBlue.png");
		this.mDisenchantButton.AddHandleRelease(this.HandleDisenchantButton);
		this.mDisenchantButton.SetText(FLoc.GetString("Crafting.Disenchant.Button"), "DefaultStyleLightStroke", FUI.Buttons.ButtonPointSize, 14f);
		this.mDisenchantButton.SetParent(this.mDetailNode);

		// Fills the badge label and background for the disenchant button; they are only parented
		// later, by EnableDisenchantButton.
		FApp.HUD.AllocateNewCount(this.Name + ".ButtonGuild.New", out this.mDisenchantNewLabel, out this.mDisenchantNewBackground);

		this.mSealStack = new FNodeStack(this.Name + ".SealStack", FNodeStack.Modes.Horizontal, cStackMarginX);
		this.mSealStack.SetParent(this.mDetailNode);

		// One seal counter per card rarity, kept in rarity-list order; they are not parented here,
		// because LayoutPage stacks them.
		List<FSimProtoCardRarity> rarities = FSimProtoCardManager.CardRarities;
		for (int i = 0; i < rarities.Count; i++) {
			FSealCountItem sealNode = new FSealCountItem(rarities[i].DBID);
			this.mSealCounts.Add(sealNode);
		}
	}

	public FNodeStack SealStack {
		get{ return this.mSealStack; }
	}

	/// <summary>
	/// Slot emptiness starts false and becomes true only when player meta exists, the slot is zero
	/// or more, and the meta reports it empty; with slot -1 it stays false, and HandleCraftButton
	/// then shows the slot-full dialog.
	/// </summary>
	public void SetSlot(int slot) {
		this.mStationSlot = slot;
		this.mStationSlotEmpty = false;
		if((FApp.PlayerMeta != null) && 
			(this.mStationSlot >= 0)) {
			this.mStationSlotEmpty = FApp.PlayerMeta.IsCraftingSlotEmpty(this.mStationSlot);
		}
	}

	/// <summary>
	/// Derives all sizes from the item size. With 248x260 items and 8 margins, gridRect is 884x926
	/// and the detail panel is 512 by 926-48-72 = 806. The dialog is 744+32+48+512 = 1336 wide. The
	/// list is 1336-48-512 = 776 wide, exactly three items plus four margins, and 926-16-72-16-16 =
	/// 806 tall.
	/// </summary>
	public override void LayoutPage() {
		base.LayoutPage ();

		Vector2 itemSize = new Vector2 (248.0f, 260.0f);
		Vector2 itemMargin = new Vector2 (8.0f, 8.0f);
		Vector2 gridRect = new Vector2 (itemSize.x * 3.5f + itemMargin.x * 2, itemSize.y * 3.5f + itemMargin.y * 2);
		float dialogMargin = 16.0f;

		Vector2 listbaseSize = new Vector2 (512.0f,
			gridRect.y - dialogMargin * 3.0f - 72.0f);
		Vector2 dialogSize = new Vector2 (itemSize.x * 3f + itemMargin.x * 4f + dialogMargin * 3f + listbaseSize.x, gridRect.y);
		Vector2 listSize = new Vector2 (dialogSize.x - dialogMargin * 3.0f - listbaseSize.x,
			dialogSize.y - dialogMargin - 72.0f - dialogMargin - dialogMargin);
		Vector2 scrollbarSize = new Vector2 (32.0f, listSize.y);
		// With the scrollbar hidden its width is zero, so UpdateSizes gives the grid the full list
		// width.
		if (!this.mShowScrollbar) {
			scrollbarSize.x = 0.0f;
		}
        
		// The collider is sized to the whole screen and centred, separate from the dialog node
		// that holds the visible panel.
		this.mBackground.SetSize (Futile.Screen.Size);
		this.mBackground.DockInside (this, InnerDock.Center, Futile.Screen.Size, 0.0f, 0.0f);
		this.mDialog.DockInside (this, InnerDock.Center, dialogSize);
		this.mDialogBackground.DockInside (this.mDialog, InnerDock.Center, dialogSize);

		Vector2 titleBarSize = new Vector2 (dialogSize.x, FUITitleBar.cDefaultHeight);
		this.mTitleBar.Layout (titleBarSize);
		this.mTitleBar.DockInside (this.mDialog, InnerDock.Top, titleBarSize, 0.0f, -this.mTitleBar.ExteriorMargin);
		// The list sits in the lower left, inset 48 from the left edge and 16 from the bottom,
		// leaving room for the 72-pixel title area above.
		this.mCraftingStationList.DockInside (this.mDialog, InnerDock.BottomLeft, listSize, dialogMargin * 3.0f, dialogMargin);
		this.mCraftingStationList.ItemMargin = itemMargin;
		this.mCraftingStationList.UpdateSizes (listSize, itemSize, scrollbarSize);

		float craftStackWidth = 400.0f;
		this.mDetailNode.DockInside (this.mDialog, InnerDock.BottomRight, listbaseSize, 0.0f, dialogMargin);
		// Name and instructions dock at the same top position; SetDetails parents the instructions
		// only when no station is selected and the name only when one is.
		this.mDetailName.DockInside (this.mDetailNode, InnerDock.Top, listbaseSize.x, 64.0f);
		this.mDetailInstructions.DockInside (this.mDetailNode, InnerDock.Top, listbaseSize.x, 300f);
		
		this.mDetailCraft.DockOutside(this.mDetailName, OuterDock.Bottom, listbaseSize.x, 96.0f);
		// Two material items wide (2 x 144 = 288) and 128 tall, so the stack is centred under the
		// craft text.
		Vector2 matStackSize = new Vector2 (2f*cMatStackItemSize.x, 128.0f);
		this.mMaterialStack.DockOutside(this.mDetailCraft, OuterDock.Bottom, matStackSize);

		// The locked label, craft button and purchase button all share the spot below the material
		// stack; the detail methods decide which are parented.
		this.mDetailCraftLocked.DockOutside(this.mMaterialStack, OuterDock.Bottom, listbaseSize.x, 96.0f);
		this.mCraftButton.DockOutside(this.mMaterialStack, OuterDock.Bottom, craftStackWidth, 96.0f);
		this.mPurchaseButton.DockOutside(this.mMaterialStack, OuterDock.Bottom, craftStackWidth, 96.0f);

		// The disenchant button is anchored to the panel bottom, raised by 32, and the seal stack
		// hangs above it.
		this.mDisenchantButton.DockInside(this.mDetailNode, InnerDock.Bottom, craftStackWidth, 96.0f, 0f, 2f*dialogMargin);

		Vector2 sealSize = new Vector2(70f, 126f);
		// Each seal takes its 70 width plus the 8 stack margin; with four rarities the stack is 4
		// x 78 = 312 wide.
		Vector2 sealStackSize = new Vector2(mSealCounts.Count * (sealSize.x + cStackMarginX), sealSize.y);

		this.mSealStack.DockOutside(this.mDisenchantButton, OuterDock.Top, sealStackSize, 0f, dialogMargin);
		// The stack is cleared before restacking because LayoutPage runs again on every Refresh.
		mSealStack.ClearStack();
		for(int i = 0; i< mSealCounts.Count; i++) {
			mSealCounts[i].Layout(sealSize);
			mSealStack.StackChild(mSealCounts[i], sealSize);
		}

		// Materials are restacked last so they pick up the stack's new position.
		this.UpdateMaterialStack ();
	}

	/// <summary>
	/// Restacks whatever SetCraftTextForStation put in mMaterials, laying out each item at 144x92;
	/// after SetDetails clears the list, this empties the stack.
	/// </summary>
	protected void UpdateMaterialStack() {
		this.mMaterialStack.ClearStack ();
		int count = 0;
		foreach (FCraftingRecipeMaterialItem item in this.mMaterials) {
			this.mMaterialStack.StackChild (item, FPageCraftingPicker.cMatStackItemSize);
			item.Layout(FPageCraftingPicker.cMatStackItemSize);
			++count;
		}
	}

	/// <summary>
	/// The selection is cleared before FillEntries so the panel shows the instructions rather than
	/// details from an earlier visit.
	/// </summary>
	public override void HandleAddedToStage ()
	{
		// Reset selection state, then refresh
		base.HandleAddedToStage ();
		this.mSelectedEntry = null;
		// Passing null deselects every existing entry and runs SetDetails on the empty selection.
		this.HandleSelectButton (null);
		this.FillEntries ();
		UpdateDisenchantButton();

		// Each subscription here is paired with a removal in HandleRemovedFromStage; gold, gem and
		// ink changes all share UpdateResourcesEvent.
		if (FApp.PlayerMeta != null) {
			FApp.PlayerMeta.AddNewCardEvent(NewCardEvent);
			FApp.PlayerMeta.AddSealChangedEvent(UpdateCountEvent);
			FApp.PlayerMeta.AddGoldChangedEvent(UpdateResourcesEvent);
			FApp.PlayerMeta.AddGemsChangedEvent(UpdateResourcesEvent);
			FApp.PlayerMeta.AddInkChangedEvent (UpdateResourcesEvent);
		}

		// Craft starts disabled; only SetOwnedDetails turns it back on for a selected owned
		// station.
		this.DisableCraftButton();

		this.TransitionIn(this.mDialog);
	}

	/// <summary>
	/// Drops the same five handlers added on stage entry, so a closed page no longer reacts to
	/// player meta changes.
	/// </summary>
	public override void HandleRemovedFromStage ()
	{
		base.HandleRemovedFromStage ();

		if (FApp.PlayerMeta != null) {
			FApp.PlayerMeta.RemoveNewCardEvent(NewCardEvent);
			FApp.PlayerMeta.RemoveSealChangedEvent(UpdateCountEvent);
			FApp.PlayerMeta.RemoveGoldChangedEvent(UpdateResourcesEvent);
			FApp.PlayerMeta.RemoveGemsChangedEvent(UpdateResourcesEvent);
			FApp.PlayerMeta.RemoveInkChangedEvent (UpdateResourcesEvent);
		}
	}

	/// <summary>
	/// Runs every frame so the craft button label can count down the remaining time and the gem
	/// cost while a station is crafting.
	/// </summary>
	protected override void HandleUpdate() {
		base.HandleUpdate ();
		this.UpdateCraftButton ();
	}

	/// <summary>
	/// Rebuilds the list, reusing panels in mListEntries by index and creating new ones only past
	/// the old count. Owned stations come first, sorted by GetOrder, then every unowned proto
	/// station in CraftingManager order. Surplus panels are cleaned up at the end.
	/// </summary>
	protected void FillEntries() {
		if (FApp.PlayerMeta == null) {
			return;
		}

		this.mCraftingStationList.RemoveItems ();
		int count = 0;
		int oldCount = this.mListEntries.Count;
		FCraftingPickerEntry panel = null;
		List<FNewThing> newThings = new List<FNewThing> ();
		List<FCraftingStation> orderedStations = new List<FCraftingStation> ();
		// Insertion sort: each station goes before the first entry whose order is strictly larger,
		// so equal orders keep enumeration order. Orders 3, 1, 2 give [3], then [1,3], then
		// [1,2,3].
		foreach (FCraftingStation station in FApp.PlayerMeta.OwnedCraftingStations.Values) {
			if (orderedStations.Count <= 0) {
				orderedStations.Add (station);
			} else {
				bool inserted = false;
				int newStationOrder = station.GetOrder ();
				for (int i = 0; i < orderedStations.Count; ++i) {
					if (newStationOrder < orderedStations [i].GetOrder ()) {
						inserted = true;
						orderedStations.Insert (i, station);
						break;
					}
				}
				if (!inserted) {
					orderedStations.Add (station);
				}
			}
		}
		for(int i = 0; i < orderedStations.Count; i ++) {
			FCraftingStation station = orderedStations[i];
			// The new flag is gathered before the experiment check, so a station skipped below is
			// still cleared as new at the end.
			bool isNew = FApp.PlayerMeta.HasNewInventory (MetaChangeEntity.CraftingStation, (int)station.ProtoCraftingStation.DBID);
			if (isNew) {
				newThings.Add (new FNewThing (MetaChangeEntity.CraftingStation, (int)station.ProtoCraftingStation.DBID));
			}
			// A station tied to an experiment is listed only if the player has a variant for that
			// experiment.
			if (!string.IsNullOrEmpty(station.ProtoCraftingStation.HideWithExperiment)) {
				FExperimentVariant experiment = FApp.PlayerMeta.GetExperimentVariant(station.ProtoCraftingStation.HideWithExperiment);
				if (experiment == null) {
					continue;
				}
			}
			if (FApp.PlayerMeta.GetCraftingStationByProtoID (station.ProtoCraftingStation.DBID) != null) {
				// count is the next slot to fill; an old panel at that index is reused instead of
				// allocating one.
				if (oldCount > count) {
					panel = this.mListEntries [count];
				} else {
					panel = new FCraftingPickerEntry (this.HandleSelectButton);
					this.mListEntries.Add (panel);
				}
				// Owned entries carry the station and a null proto, which is why SetDetails falls
				// back to the station's proto.
				panel.SetData (station, null, false, isNew);
				++count;
			}
		}
		// Second pass: protos the player has no station for are appended after the owned ones,
		// flagged as locked and never new.
		for (int i = 0; i < FMeta.CraftingManager.CraftingStations.Count; ++i) {
			FProtoCraftingStation protoStation = FMeta.CraftingManager.CraftingStations [i];
			if (protoStation == null) {
				continue;
			}
			if (!string.IsNullOrEmpty(protoStation.HideWithExperiment)) {
				FExperimentVariant experiment = FApp.PlayerMeta.GetExperimentVariant(protoStation.HideWithExperiment);
				if (experiment == null) {
					continue;
				}
			}
			if (FApp.PlayerMeta.GetCraftingStationByProtoID (protoStation.DBID) == null) {
				if (oldCount > count) {
					panel = this.mListEntries [count];
				} else {
					panel = new FCraftingPickerEntry (this.HandleSelectButton);
					this.mListEntries.Add (panel);
				}
				panel.SetData(null, protoStation, true, false);
				++count;
			}
		}
		// All stations seen as new are cleared in a single call after the scan.
		if (newThings.Count > 0) {
			FApp.MetaManager.CallNewThingsClear (newThings);
		}
		// Removes from the end backwards so RemoveAt indices stay valid; with 10 old panels and 7
		// filled, indices 9, 8 and 7 are removed.
		for (int i = oldCount-1; i >= count; --i) {
			panel = this.mListEntries [i];
			this.mListEntries.RemoveAt (i);
			FNode.Cleanup (panel);
		}
			
		// The grid was emptied at the top, so every kept entry is added again in list order before
		// layout.
		foreach (FCraftingPickerEntry entry in this.mListEntries) {
			this.mCraftingStationList.AddItem (entry);
		}
		this.mCraftingStationList.LayoutListContents (true);
		this.mCraftingStationList.ScrollToTop ();
	}

	/// <summary>
	/// Materials are cleared first on every call; SetCraftTextForStation refills them only when a
	/// station with text to show is selected. With no selection, or no resolvable proto, only the
	/// instructions remain.
	/// </summary>
	protected void SetDetails() {
		this.mMaterials.Clear ();
		if (this.mSelectedEntry == null) {
			this.mDetailName.Unparent ();
			this.mDetailCraft.Unparent ();
			this.mDetailCraftLocked.Unparent ();
			this.UpdateMaterialStack ();
			this.mCraftButton.Unparent ();
			this.mPurchaseButton.Unparent ();
			this.mDetailInstructions.SetParent (this.mDetailNode);
			return;
		}
		this.mDetailInstructions.Unparent ();

		FProtoCraftingStation protoStation = this.mSelectedEntry.ProtoCraftingStation;
		// Owned entries store a null proto, so the proto is read from the owned station.
		if ((protoStation == null) &&
			(this.mSelectedEntry.CraftingStation != null)) {
			protoStation = this.mSelectedEntry.CraftingStation.ProtoCraftingStation;
		}
		if (protoStation == null) {
			this.mDetailName.Unparent ();
			this.mDetailCraft.Unparent ();
			this.mDetailCraftLocked.Unparent ();
			this.UpdateMaterialStack ();
			this.mCraftButton.Unparent ();
			this.mPurchaseButton.Unparent ();
			this.mDetailInstructions.SetParent (this.mDetailNode);
			return;
		}

		this.mDetailName.SetParent(this.mDetailNode);
		this.mDetailName.Text = FLoc.GetString("CraftingStation.VisibleName." + protoStation.Name);
		// Default state for a valid selection: craft button shown and purchase button hidden; the
		// unowned path may show purchase or hide both.
		this.mCraftButton.SetParent (this.mDetailNode);
		this.mPurchaseButton.Unparent ();
		this.mDetailCraft.SetParent (this.mDetailNode);

		if (this.mSelectedEntry.CraftingStation != null) {
			this.SetOwnedDetails (this.mSelectedEntry.CraftingStation);
		} else if (this.mSelectedEntry.ProtoCraftingStation != null) {
			this.SetUnOwnedDetails (this.mSelectedEntry.ProtoCraftingStation);
		} else {
			this.mDetailCraftLocked.Unparent ();
		}
	}
		
	/// <summary>
	/// A station that is ready, or grants a quick reward, shows its recipe text and material costs;
	/// otherwise it shows its in-progress description with the materials hidden. Craft is enabled
	/// while crafting so the button can fast-forward. Otherwise it needs an empty slot and enough
	/// materials for the first recipe.
	/// </summary>
	protected void SetOwnedDetails(FCraftingStation selectedStation) {
		this.mDetailCraftLocked.Unparent ();
		if (selectedStation.ReadyToUse || selectedStation.ProtoCraftingStation.QuickReward) {
			this.SetCraftTextForStation(selectedStation.ProtoCraftingStation);
			this.UpdateMaterialStack ();
			this.mMaterialStack.SetParent (this.mDetailNode);
		} else {
			this.mMaterialStack.Unparent ();
			this.mDetailCraft.Text = FLoc.GetString ("CraftingStation.InProgress.Description."+selectedStation.ProtoCraftingStation.Name);
		}
		if (selectedStation.IsCrafting) {
			this.EnableCraftButton ();
		} else if (selectedStation.ProtoCraftingStation != null && 
			selectedStation.ProtoCraftingStation.Recipes != null && 
			selectedStation.ProtoCraftingStation.Recipes.Count > 0) {
			// Only the first recipe of the station is considered.
			FProtoRecipe recipe = FCoreUtil.First(selectedStation.ProtoCraftingStation.Recipes ).Value;
			// HasMaterialsForRecipe fills mSlotData with per-slot results, which OnlyMissingGems
			// reads to colour the button and pick the dialog.
			if(this.mStationSlotEmpty  && FApp.PlayerMeta.HasMaterialsForRecipe (recipe, out mSlotData)) {
				EnableCraftButton();
			} else {
				DisableCraftButton();
			}
		}


		// Marks the panel dirty because labels and stacks were just re-parented or re-texted.
		this.mDetailNode.MarkDirtyRecursive ();
	}
		
	/// <summary>
	/// Builds the recipe's material items and the description text. The crafting time comes from an
	/// egg found by evaluating the recipe's loot table. With no recipe or no egg, the time
	/// placeholder is an empty string.
	/// </summary>
	protected void SetCraftTextForStation(FProtoCraftingStation protoStation) {
		if (protoStation == null) {
			this.mDetailCraft.Text = string.Empty;
			return;
		}
		string time = string.Empty;
		FProtoRecipe recipe = FCoreUtil.First(protoStation.Recipes).Value;
		if (recipe != null) {
			int materialCount = 0;
			// Slot mapping: a resource named "Gems" becomes Gems and any other named resource
			// becomes None; an unnamed slot with rarity 0 is skipped; otherwise the rarity DBID is
			// cast to MaterialType, so rarity 2 becomes (MaterialType)2.
			foreach (FProtoRecipeSlot slot in recipe.RecipeSlots) {
				MaterialType matType = MaterialType.None;
				int amount = slot.Count;
				if (!string.IsNullOrEmpty (slot.ResourceName)) {
					if (slot.ResourceName == "Gems") {
						matType = MaterialType.Gems;
					}
				} else {
					if (slot.RarityDBID == 0) {
						continue;
					}
					matType = (MaterialType)slot.RarityDBID;
				}

				// The item name suffix counts only kept slots, so skipped rarity-0 slots leave no
				// gaps.
				FCraftingRecipeMaterialItem item = new FCraftingRecipeMaterialItem (this.Name + ".CraftingMaterial_" + materialCount, matType, amount);
				item.SetParent (this);
				this.mMaterials.Add (item);
				materialCount++;
			}

			FProtoEgg egg = null;
			if (!String.IsNullOrEmpty (recipe.LootTable)) {
				FMetaLootTable lootTable = FMeta.LootTableManager.GetLootTable (recipe.LootTable);
				FMetaRequirementData data = new FMetaRequirementData ();
				List<FMetaChange> changes = new List<FMetaChange> ();
				data.PlayerMeta = FApp.MetaManager.GetPlayerMeta ();
				data.PlayerStats = FApp.MetaManager.GetStatsManager ().PlayerStatsReadable;
				// The table is evaluated with the generic random source on a fresh change list,
				// only to discover which egg the recipe yields.
				lootTable.Evaluate (data, changes, FRandom.Generic);
				foreach (FMetaChange change in changes) {
					string lootString = change.GetLootString ();
					// Loot strings containing "Egg." are split on dots and the third part is
					// parsed as the egg DBID, so "A.Egg.12" gives 12; if several changes match,
					// the last one wins.
					if (lootString.Contains ("Egg.")) {
						string[] split = lootString.Split (new char[]{ '.' });
						if (split.Length >= 3) {
							int dbid = Int32.Parse (split [2]);
							egg = FMeta.CraftingManager.GetProtoEggByDBID (dbid);
						}
					}
				}
			}
			if (egg != null) {
				float seconds = egg.HatchTimeInSeconds;
				string visualTime = FGameUtil.LocalizedTimeIntervalToShortString ((float)Math.Ceiling (seconds));
				time = FLoc.Format ("CraftingStation.Description.CraftingTime", new object[] {
					visualTime		
				});
			}
		}
			
		// The station-specific text receives the time string as its only format argument, empty
		// when no egg was found.
		this.mDetailCraft.Text = FLoc.Format ("CraftingStation.Description."+protoStation.Name, new object[] {	
			time	
		});
	}

	/// <summary>
	/// Shows recipe text for a station the player lacks. If the store can sell it, the purchase
	/// button is shown and the lock text hidden. Otherwise the lock requirement text replaces both
	/// buttons.
	/// </summary>
	protected void SetUnOwnedDetails(FProtoCraftingStation selectedProtoStation) {
		if (selectedProtoStation != null) {
			this.SetCraftTextForStation(selectedProtoStation);
		} else {
			this.mDetailCraft.Text = string.Empty;
		}
			
		// On failure, display lock requirements
		if (this.mSelectedEntry != null && 
			this.mSelectedEntry.ProtoCraftingStation != null && 
			this.mSelectedEntry.CraftingStation == null) {
			int storeItemID = -1;
			// storeItemID is filled by the store check, but only HandlePurchaseButton uses it, by
			// repeating the same check.
			if (FApp.HUD.PageStore.CanPurchasePet(this.mSelectedEntry.ProtoCraftingStation.DBID, out storeItemID)) {
				this.UpdateMaterialStack ();
				this.mPurchaseButton.SetParent (this.mDetailNode);
				this.mDetailNode.MarkDirtyRecursive ();

				this.mDetailCraftLocked.Unparent ();
				return;
			}
		}
		// Reached both when the store cannot sell the station and when the selection is not an
		// unowned proto entry.
		this.mDetailCraftLocked.SetParent (this.mDetailNode);
		this.mDetailCraftLocked.Text = FLoc.GetString ("CraftingStation.Locked."+this.mSelectedEntry.ProtoCraftingStation.Name);
		this.UpdateMaterialStack ();
		this.mCraftButton.Unparent ();
		this.mPurchaseButton.Unparent ();
		this.mDetailNode.MarkDirtyRecursive ();
	}

	/// <summary>
	/// mCanCraft is the gate HandleCraftButton checks; colour is only the visual cue.
	/// </summary>
	protected void EnableCraftButton() {
		this.mCanCraft = true;
		this.mCraftButton.Color = Color.white;
	}

	/// <summary>
	/// Disabled but only short of gems keeps the button white, because pressing it then offers the
	/// gem store instead of a plain refusal.
	/// </summary>
	protected void DisableCraftButton() {
		this.mCanCraft = false;
		if (OnlyMissingGems ()) {
			this.mCraftButton.Color = Color.white;
		} else {
			this.mCraftButton.Color = Color.grey;
		}
	}

	/// <summary>
	/// True unless some unmet slot is something other than a Gems resource. An unmet rarity slot
	/// makes it false; an unmet slot named "Gems" with rarity 0 keeps it true. With no slot data,
	/// or every slot met, it also returns true.
	/// </summary>
	protected bool OnlyMissingGems() {
		bool onlyMissingGems = true;
		if (this.mSlotData != null) {
			foreach (var slotPair in this.mSlotData) {
				if (!slotPair.Value) {
					if (slotPair.Key.RarityDBID > 0) {
						onlyMissingGems = false;
					} else if (slotPair.Key.ResourceName != "Gems") {
						onlyMissingGems = false;
					}
				}
			}
		}
		return onlyMissingGems;
	}



	/// <summary>
	/// Sets the craft label from station state, checked in order: ready (purchase wording for quick
	/// reward stations), complete (collect), then crafting (time left and fast-forward gem cost).
	/// Any missing selection, station or player meta leaves the label unchanged.
	/// </summary>
	protected void UpdateCraftButton() {
		if (this.mCraftButton == null) {
			return;
		}
		if (this.mSelectedEntry == null) {
			return;
		}
		if (this.mSelectedEntry.CraftingStation == null) {
			return;
		}
		if (FApp.PlayerMeta == null) {
			return;
		}
		if (this.mSelectedEntry.CraftingStation.ReadyToUse) {
			if (this.mSelectedEntry.CraftingStation.ProtoCraftingStation.QuickReward) {
				this.mCraftButton.SetText (FLoc.GetString ("CraftingPicker.Purchase"));
			} else {
				this.mCraftButton.SetText (FLoc.GetString ("CraftingPicker.ReadyToUse"));
			}
		} else if (this.mSelectedEntry.CraftingStation.Complete) {
			this.mCraftButton.SetText (FLoc.Format ("CraftingStation.CollectButton"));
		} else if (this.mSelectedEntry.CraftingStation.IsCrafting) {
			int hatchTime = 0;
			FProtoEgg protoEgg = FMeta.CraftingManager.GetProtoEggByDBID (this.mSelectedEntry.CraftingStation.EggDBID);
			if (protoEgg != null) {
				hatchTime = protoEgg.HatchTimeInSeconds;
			}
			// Remaining seconds are rounded up and clamped to the egg's hatch time: 90.2 seconds
			// left with a 60-second egg shows 60. An unknown egg gives a hatch time of 0, so the
			// label shows zero.
			int secondsRemaining = Mathf.Clamp (Mathf.CeilToInt ((float)(this.mSelectedEntry.CraftingStation.EndTime - FApp.UtcNow).TotalSeconds), 0, hatchTime);
			string visualTime = FGameUtil.LocalizedTimeIntervalToShortString (secondsRemaining);
			int cost = this.mSelectedEntry.CraftingStation.GetCraftingFastForwardGemCost (FApp.PlayerMeta, secondsRemaining);
			this.mCraftButton.SetText (FLoc.Format ("CraftingStation.FinishNowTimeRemaining", new object[] {
				visualTime,
				cost
			}));
		}
	}

	/// <summary>
	/// Plays the close sound and runs the dialog out-transition.
	/// </summary>
	protected void CloseDialog() {
		FApp.SoundManager.PlaySoundSet ("UIButtonClose");
		this.TransitionOut(this.mDialog);
	}

	protected void HandleDeselect() {
	}

	/// <summary>
	/// Re-lays out the whole page, then lets each list entry refresh its own content.
	/// </summary>
	public override void Refresh ()
	{
		base.Refresh ();
		this.LayoutPage ();
		for (int i = 0; i < mListEntries.Count; ++i) {
			mListEntries [i].Refresh ();
		}
	}

	/// <summary>
	/// Gold, gem and ink changes reuse the seal handler; its arguments are not read.
	/// </summary>
	public void UpdateResourcesEvent() {
		UpdateCountEvent (0, 0);
	}

	/// <summary>
	/// Updates every entry's counts, then reruns SetDetails so material costs and craft state match
	/// the new totals.
	/// </summary>
	public void UpdateCountEvent(int dbid, int count) {
		for (int i = 0; i < mListEntries.Count; ++i) {
			mListEntries [i].UpdateCounts ();
		}
		this.SetDetails ();
	}

	/// <summary>
	/// Escape closes the dialog and consumes the input; all other input is left for other handlers.
	/// </summary>
	public override bool HandleInput ()
	{
		if (Input.GetKeyDown (KeyCode.Escape)) {
			this.CloseDialog ();
			return true;
		}
		if (FApp.HUD.IsAltDown) {
			return false;
		}
		return false;
	}
		
	/// <summary>
	/// Marks only the matching entry as selected; null deselects all of them.
	/// </summary>
	public void HandleSelectButton(FCraftingPickerEntry entry) {
		for (int i = 0; i < mListEntries.Count; ++i) {
			mListEntries [i].SetSelected (mListEntries [i] == entry);
		}
		this.mSelectedEntry = entry;
		this.SetDetails ();
	}

	/// <summary>
	/// Checks run in order: a full slot shows a dialog; a craft that is not allowed offers gems or
	/// reports missing materials. Only then does the station state choose ready, fast-forward,
	/// collect or a fail sound.
	/// </summary>
	protected void HandleCraftButton(FUIButton button, FTouch touch) {
		if(!this.mStationSlotEmpty) {
			FApp.HUD.OpenOkDialog(FLoc.GetString("CraftingStation.SlotFull.Title"),
				FLoc.GetString("CraftingStation.NotEnoughMaterials.Details"),
				null,
				null,
				null,
				FUIPage.TransitionStyles.Fade,
				FPageOkDialog.AndroidBackButtonType.Button0);
				return; 
		}
		if (!this.mCanCraft) {
			if (OnlyMissingGems ()) {

				string title = FLoc.GetString ("Store.NotEnoughGems.Title");
				string desc = FLoc.GetString ("Store.NotEnoughGems.Description");
				string yesButton = FLoc.GetString ("YesButton");
				string noButton = FLoc.GetString ("NoButton");
				// Both the yes button and the back action lead to the gem store.
				FApp.HUD.OpenYesNoDialog (title, desc, yesButton, DoBuyMoreGems, noButton, null, DoBuyMoreGems, null,
					FUIPage.TransitionStyles.Fade,
					FPageOkDialog.AndroidBackButtonType.Button1);
				return;
			} else {

				FApp.HUD.OpenOkDialog(FLoc.GetString("CraftingStation.SlotFull.Title"),
					FLoc.GetString("CraftingStation.NotEnoughMaterials.Details"),
					null,
					null,
					null,
					FUIPage.TransitionStyles.Fade,
					FPageOkDialog.AndroidBackButtonType.Button0);
			}
			return;
		}
		if (this.mSelectedEntry == null) {
			return;
		}
		if (this.mSelectedEntry.CraftingStation == null) {
			return;
		}
		if (this.mSelectedEntry.CraftingStation.ReadyToUse) {
			if (this.mSelectedEntry.CraftingStation.ProtoCraftingStation != null && 
				this.mSelectedEntry.CraftingStation.ProtoCraftingStation.Recipes != null && 
				this.mSelectedEntry.CraftingStation.ProtoCraftingStation.Recipes.Count > 0) {
				// Passing the station GUID makes HandleRecipeButtonPress use this station rather
				// than searching for an open one.
				HandleRecipeButtonPress(this.mSelectedEntry.CraftingStation.StationGUID, 
					FCoreUtil.First(this.mSelectedEntry.CraftingStation.ProtoCraftingStation.Recipes).Value);
				// Quick reward stations keep the page open and refresh it; others close it.
				if (this.mSelectedEntry.CraftingStation.ProtoCraftingStation.QuickReward) {
					Refresh ();
				} else {
					CloseDialog ();
				}
			}
		} else if (this.mSelectedEntry.CraftingStation.IsCrafting) {
			FApp.SoundManager.PlaySoundSet ("UIFail");
			if (FApp.PlayerMeta == null) {
				return;
			}

			int hatchTime = 0;
			FProtoEgg protoEgg = FMeta.CraftingManager.GetProtoEggByDBID (this.mSelectedEntry.CraftingStation.EggDBID);
			if (protoEgg != null) {
				hatchTime = protoEgg.HatchTimeInSeconds;
			}

			// Same clamp as the label, so the seconds confirmed match the seconds shown.
			int ffSeconds = Mathf.Clamp (Mathf.CeilToInt ((float)(this.mSelectedEntry.CraftingStation.EndTime - FApp.UtcNow).TotalSeconds), 0, hatchTime);
			// Captures ffSeconds as computed at press time, but recomputes the gem cost, with the
			// extra true argument, when the player confirms.
			System.Action finishWithGems = () => {
				int gemCost = this.mSelectedEntry.CraftingStation.GetCraftingFastForwardGemCost(FApp.PlayerMeta, ffSeconds, true);
                if (FApp.PlayerMeta.Gems >= gemCost)
                {
                    FApp.MetaManager.CallCraftingFastForward(this.mSelectedEntry.CraftingStation.StationGUID, ffSeconds, FastForwardComplete);
                    this.CloseDialog();
                }
                else
                {
					System.Action nsfGems = () =>
					{
						FApp.HUD.PageBlade.GoToBuyGemsPage();
						this.CloseDialog();
					};

					// Both the yes button and the back action run nsfGems, which opens the gem
					// store and closes this dialog.
					FApp.HUD.OpenYesNoDialog(FLoc.GetString("CraftingStation.NotEnoughGems"), FLoc.GetString("CraftingStation.GoToStorePrompt"), FLoc.GetString("YesButton"), nsfGems, FLoc.GetString("NoButton"), null, nsfGems, null, 
						FUIPage.TransitionStyles.Fade,
						FPageOkDialog.AndroidBackButtonType.Button1);
                }
			};
			// While the deck builder is teaching, fast-forward runs at once without the
			// confirmation dialog.
			if (FApp.HUD.PageDeckBuilder.IsTeaching) {
				finishWithGems.Invoke ();
			} else {
				FApp.HUD.OpenCraftingFFDialog (
					FLoc.GetString ("CraftingStation.FinishNowTitle"),
					string.Empty,
					FLoc.GetString ("YesButton"),
					finishWithGems,
					FLoc.GetString ("CancelButton"),
					null,
					null,
					null,
					this.mSelectedEntry.CraftingStation.StationGUID,
					FUIPage.TransitionStyles.Fade,
					FPageOkDialog.AndroidBackButtonType.Button1);
			}
			return;
		} else if (this.mSelectedEntry.CraftingStation.Complete) {
			FApp.SoundManager.PlaySoundSet ("UIButton");
			this.CollectCrafting ();
		} else {
			FApp.SoundManager.PlaySoundSet ("UIFail");
		}
	}

	/// <summary>
	/// Opens the gem purchase page and closes this dialog.
	/// </summary>
	protected void DoBuyMoreGems() {
		FApp.HUD.PageBlade.GoToBuyGemsPage();
		CloseDialog();
	}

	/// <summary>
	/// Repeats the store check from SetUnOwnedDetails to get the item ID, then closes the dialog,
	/// switches the blade to the store and starts the sale.
	/// </summary>
	protected void HandlePurchaseButton(FUIButton button, FTouch touch) {
		if (this.mSelectedEntry != null && 
			this.mSelectedEntry.ProtoCraftingStation != null && 
			this.mSelectedEntry.CraftingStation == null) {
			int storeItemID = -1;
			if (FApp.HUD.PageStore.CanPurchasePet(this.mSelectedEntry.ProtoCraftingStation.DBID, out storeItemID)) {
				this.CloseDialog ();
				FApp.HUD.PageBlade.SetSubMode (FPageBlade.Modes.Store, null);
				FApp.HUD.PageStore.TrySellItem (storeItemID);
				return;
			}
		}
	}

	public void HandleFastForwardResult(FMetaCommandResult result) {
		FMetaCommandCraftingFastForwardResult forwardResult = result as FMetaCommandCraftingFastForwardResult;
		if (forwardResult != null) {
		}
	}

	/// <summary>
	/// After fast-forward, collection runs at the end of the frame, but only if the selected
	/// station now reports complete.
	/// </summary>
	protected void FastForwardComplete(FMetaCommand command, FMetaCommandResult result) {
		HandleFastForwardResult (result);
		if (this.mSelectedEntry == null || this.mSelectedEntry.CraftingStation == null) {
			return;
		}
		if (!this.mSelectedEntry.CraftingStation.Complete) {
			return;
		}
		FGameUtil.ExecuteAtEndOfFrame (CollectCrafting);
	}

	/// <summary>
	/// Special rewards are cleared before asking for choices, and HandleCraftCollectResult receives
	/// the response.
	/// </summary>
	protected void CollectCrafting() {
		if(FApp.PlayerMeta == null) {
			return;
		}
		if(this.mSelectedEntry == null || this.mSelectedEntry.CraftingStation == null) {
			return;
		}
		FApp.PlayerMeta.SpecialRewards.Clear ();
		FApp.MetaManager.CallCraftingGetChoices (this.mSelectedEntry.CraftingStation.StationGUID, HandleCraftCollectResult);
	}

	/// <summary>
	/// A new card can change both disenchant availability and counts, so both are refreshed.
	/// </summary>
	public void NewCardEvent(int dbid, int quantity)
	{
		UpdateDisenchantButton();
		UpdateCountEvent(dbid, quantity);
	}

	/// <summary>
	/// Enabled only when player meta exists and reports cards to dust.
	/// </summary>
	protected void UpdateDisenchantButton()
	{
		if (FApp.PlayerMeta != null && FApp.PlayerMeta.HasCardsToDust())
		{
			EnableDisenchantButton();
		}
		else
		{
			DisableDisenchantButton();
		}
	}

	/// <summary>
	/// Shows a badge with the dustable card count in the button's top-right corner, 48x48, inset 16
	/// and 8.
	/// </summary>
	protected void EnableDisenchantButton()
	{
		mHasCardsToDisenchant = true;
		mDisenchantButton.Color = Color.white;
		if (FApp.PlayerMeta != null)
		{
			int numCards = FApp.PlayerMeta.NumCardsToDust();
			mDisenchantNewBackground.SetParent(mDisenchantButton);
			mDisenchantNewBackground.DockInside(mDisenchantButton, InnerDock.TopRight, 48.0f, 48.0f, 16.0f, 8.0f);
			mDisenchantNewLabel.Text = numCards.ToString();
		}
	}

	protected void DisableDisenchantButton()
	{
		mHasCardsToDisenchant = false;
		mDisenchantButton.Color = Color.grey;
		mDisenchantNewBackground.Unparent();
	}

	/// <summary>
	/// Returns early when the meta manager's concern block applies. The button is disabled right
	/// after the convert call is sent, so the badge goes away without waiting for the result.
	/// </summary>
	protected void HandleDisenchantButton(FUIButton button, FTouch touch)
	{
		if (FApp.MetaManager.TryConcernBlock(true) == true) { return; }

		if (mHasCardsToDisenchant)
		{
			FApp.MetaManager.CallConvertExtraCards(Assets.Scripts.FCraftingHelper.HandleConvertCardsResult);
			DisableDisenchantButton();
		}
		else
		{
			FApp.HUD.OpenOkDialog(FLoc.GetString("Crafting.Disenchant.NothingToDE.Title"),
				FLoc.GetString("Crafting.Disenchant.NothingToDE.Body"),
				null,
				null,
				null,
				FUIPage.TransitionStyles.Fade,
				FPageOkDialog.AndroidBackButtonType.Button0);
		}
	}

	/// <summary>
	/// Starts a recipe craft into mStationSlot; a slot of -1, a null recipe or no matching station
	/// stops it. An empty GUID means any open station for the recipe. On success the station is
	/// collected at the end of the frame, and HandleRecipeCollectResult takes over.
	/// </summary>
	public void HandleRecipeButtonPress(string stationGUID, FProtoRecipe recipe) {
		if (FApp.PlayerMeta == null) {
			return;
		}
		if (this.mStationSlot == -1) {
			return;
		}
		if (recipe == null) {
			return;
		}
		FCraftingStation station = null;
		if (string.IsNullOrEmpty (stationGUID)) {
			station = FApp.PlayerMeta.GetOpenCraftingStationForRecipe (recipe.Name);
		} else {
			station = FApp.PlayerMeta.GetCraftingStation(stationGUID);
		}

		if (station == null) {
			return;
		}

		if (FApp.MetaManager.TryConcernBlock(true) == true) { return; }

		// The recipe DBID is sent with -1 for egg and card, the form used for a recipe rather than
		// an egg incubation.
		FApp.MetaManager.CallCraftingStart(station.StationGUID, (int)recipe.DBID, -1, -1, this.mStationSlot, 
			(FMetaCommand returnedCommand, FMetaCommandResult result) => {
				if(result.WasSuccessful()) {
					FConsoleCore.Output("Egg Crafted");
					FApp.PlayerMeta.SpecialRewards.Clear ();
					FGameUtil.ExecuteAtEndOfFrame (() => {
						FApp.MetaManager.CallCraftingCollect (station.StationGUID, HandleRecipeCollectResult);
					});
				} else {
					FConsoleCore.Error(result.Detail);
				}
			});
	}

	/// <summary>
	/// Second stage after a recipe yields an egg: starts incubation with the egg and card DBIDs in
	/// the slot the server reported, after completing the crafting-announce flow step.
	/// </summary>
	public void StartEggCraft(string stationGUID, int eggDBID, int cardDBID, int craftingSlot) {
		if(FApp.PlayerMeta == null) {
			return;
		}
		FProtoEgg protoEgg = FMeta.CraftingManager.GetProtoEggByDBID (eggDBID);
		if (protoEgg == null) {
			return;
		}
		FCraftingStation station = null;
		if (string.IsNullOrEmpty (stationGUID)) {
			station = FApp.PlayerMeta.GetOpenCraftingStationForEgg (protoEgg.Name);
		} else {
			station = FApp.PlayerMeta.GetCraftingStation(stationGUID);
		}
		if (station == null) {
			return;
		}
		FApp.MetaManager.CallCompleteForcedFlowProgress (FlowProgress.CraftingAnnounce, null);
		FApp.MetaManager.CallCraftingStart(station.StationGUID, -1, eggDBID, cardDBID, craftingSlot, 
			(FMetaCommand returnedCommand, FMetaCommandResult result) => {
				if(result.WasSuccessful()) {
					FConsoleCore.Output("Egg incubation started.");
				} else {
					FConsoleCore.Error(result.Detail);
				}
			});
	}

	/// <summary>
	/// When the response is a choices result with card choices, they are handed to the card chooser
	/// page, which is then pushed.
	/// </summary>
	public void HandleCraftCollectResult(FMetaCommand command, FMetaCommandResult result) {
		if(FApp.PlayerMeta == null) {
			return;
		}
		FMetaCommandCraftingGetChoices collectCommand = command as FMetaCommandCraftingGetChoices;
		FMetaCommandCraftingGetChoicesResult collectResult = result as FMetaCommandCraftingGetChoicesResult;
		if (collectCommand != null && collectResult != null && collectResult.CardChoices != null) {
			FApp.HUD.PageCardChooser.AddRewards(collectCommand.StationGUID, collectResult.CardChoices);
			FApp.HUD.PushPage (FApp.HUD.PageCardChooser, true, false);
		}
	}


	/// <summary>
	/// A successful collect that produced exactly one change, and that change an egg, starts
	/// incubation at the end of the frame. Any other result goes to the quick rewards page for
	/// quick-reward stations, or else to the standard rewards page titled with the station name
	/// when it is known.
	/// </summary>
	public void HandleRecipeCollectResult(FMetaCommand command, FMetaCommandResult result) {
		if(FApp.PlayerMeta == null) {
			return;
		}
		FMetaCommandCraftingCollect craftCommand = command as FMetaCommandCraftingCollect;
		FMetaCommandCraftingResult craftingResult = result as FMetaCommandCraftingResult;

		if(craftCommand == null ||
			craftingResult == null) {
			return;
		}
		if(result.WasSuccessful()) {
			FApp.SoundManager.PlaySoundSet ("UIButton");
			FApp.HUD.PageRewards.ClearRewards();
			if(craftingResult.CraftResults.Count == 1 && 
				craftingResult.CraftResults[0].Entity == MetaChangeEntity.Egg) {
				FGameUtil.ExecuteAtEndOfFrame(() => {
					this.StartEggCraft(craftCommand.StationGUID, 
						((FMetaChangeEgg)craftingResult.CraftResults[0]).DBID, 
						craftingResult.CardDBID, 
						craftingResult.CraftingSlot);
				});
			} else {
				string craftingStationName = string.Empty;
				bool quickReward = false;
				if(!string.IsNullOrEmpty(craftCommand.StationGUID)) {
					FCraftingStation station = FApp.PlayerMeta.GetCraftingStation(craftCommand.StationGUID);
					if(station != null && station.ProtoCraftingStation != null) {
						craftingStationName = FLoc.GetString("CraftingStation.VisibleName."+station.ProtoCraftingStation.Name);
						quickReward = station.ProtoCraftingStation.QuickReward;
					}
				}
				if (quickReward) {
					FApp.HUD.PageQuickRewards.AddRewards(craftingResult.CraftResults,true);
					FApp.HUD.PushPage(FApp.HUD.PageQuickRewards, true, false);
				} else {
					if (string.IsNullOrEmpty (craftingStationName)) {
						FApp.HUD.PageRewards.SetupDisplay (FLoc.GetString ("CraftingStation.Collect"), "Good", true);
					} else {
						FApp.HUD.PageRewards.SetupDisplay (FLoc.Format ("CraftingStation.Collect.Specific", new object[]{ craftingStationName }), "Good", true);
					}
					FApp.HUD.PageRewards.AddRewards (craftingResult.CraftResults);
					FApp.HUD.PageRewards.ShowStats = false;
					// On continue, local notifications are requested only if the notifications
					// feature is unlocked.
					FApp.HUD.PageRewards.ContinuePressAction += delegate() {
						if (FApp.PlayerMeta.IsPlayerFeatureUnlocked (PlayerFeatures.Notifications)) {
							FApp.HUD.PageBlade.RequestLocalNotifs = true;
						}
					};
					FApp.HUD.PushPage (FApp.HUD.PageRewards, true, false);
				}
			}
		} else {
			FApp.SoundManager.PlaySoundSet("UIFail");
		}
	}
	#region Variables
	/// <summary>
	/// Horizontal spacing between seal items, used both when creating the stack and when sizing it.
	/// </summary>
	protected static float cStackMarginX = 8f;

	protected FUICollider mBackground;
	protected FNode mDialog;
	protected FSlicedSprite mDialogBackground;
	protected FUITitleBar mTitleBar;
	protected Vector2 mDialogSize = Vector2.zero;
	// List of all crafting stations
	protected FUIScrollListGrid mCraftingStationList;
	protected List<FCraftingPickerEntry> mListEntries = new List<FCraftingPickerEntry>();
	protected bool mShowScrollbar = false;
	// Selected station details
	protected FNode mDetailNode;
	protected FLabel mDetailName;
	protected FLabel mDetailInstructions;
	protected FLabel mDetailCraft;
	protected FLabel mDetailCraftLocked;
	protected List<FCraftingRecipeMaterialItem> mMaterials = new List<FCraftingRecipeMaterialItem> ();
	/// <summary>
	/// Size of each material cost item, shared by the stacking code and the material stack width.
	/// </summary>
	protected static Vector2 cMatStackItemSize = new Vector2 (144.0f, 92.0f);
	protected FNodeStack mMaterialStack;
	protected FUIButton mCraftButton;
	protected FUIButton mPurchaseButton;
	protected FUIButton mDisenchantButton;
	protected FSprite mDisenchantNewBackground;
	protected FLabel mDisenchantNewLabel;
	// seal count list
	protected List<FSealCountItem> mSealCounts = new List<FSealCountItem>();
	protected FNodeStack mSealStack;
	protected bool mHasCardsToDisenchant;
	/// <summary>
	/// -1 means no crafting slot; HandleRecipeButtonPress refuses to start in that case.
	/// </summary>
	protected int mStationSlot = -1;
	/// <summary>
	/// Set only by Enable/DisableCraftButton; HandleCraftButton reads it to decide between crafting
	/// and the refusal dialogs.
	/// </summary>
	protected bool mCanCraft;
	protected FCraftingPickerEntry mSelectedEntry;
	/// <summary>
	/// Computed by SetSlot; when false, pressing craft shows the slot-full dialog before any other
	/// check.
	/// </summary>
	protected bool mStationSlotEmpty;
	/// <summary>
	/// Filled by HasMaterialsForRecipe in SetOwnedDetails; maps each recipe slot to whether the
	/// player meets it.
	/// </summary>
	protected Dictionary<FProtoRecipeSlot, bool> mSlotData;
	#endregion Variables
}
