/*
 * Shows a horizontally scrolling grid of collection entries: a deck-editor entry, an all-cards
 * entry, then one entry per faction flagged ShowInCollection. Beside the grid sit a disenchant
 * button and a craft button. Choosing an entry pushes the collection, deck builder or deck editor
 * picker page and detaches mNodeSelections; EnsureCollectionSelectorOnScreen reattaches it when
 * those pages close back here. mCollectionMode records which view is current, and OpenCollection
 * and CloseCollection dispatch on it. Card add and remove events only set a dirty flag, which
 * HandleUpdate consumes, and a "DirectedCrafting" teaching module advances its steps as the player
 * picks entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts;
using TangoMeta;
using TangoSim;
using UnityEngine;

public class FPageCollectionSelector : FPageGameMode
{
	public FPageCollectionSelector(string name) : base(name, false)
	{
		// The entry background is not parented here; LayoutContent attaches it to mNodeSelections
		// on each layout pass.
		this.mNodeCollectionEntryBackground = new FSlicedSprite(base.Name + ".NodeCollectionEntryBackground", "FrameLight3.png", -1f);
		this.mNodeSelections = new FNode(base.Name + ".NodeCampaign");
		this.mNodeSelections.SetParent(this.mContents);
		this.mNodeSelections.ExpandToFill(this.mContents, 0f, 0f);
		// The grid stays unparented until LayoutContent, which also reads mShowScrollbars to
		// reserve room for the scrollbar.
		this.mCollectionEntryGrid = new FUIScrollListGrid(base.Name + ".CollectionEntryGrid", FUIScrollListGrid.Orientations.Horizontal, this.mShowScrollbars);
		this.mCollectionEntryGrid.ClipToExtents = true;
		this.mCollectionEntryGrid.ItemMargin = new Vector2(0f, 0f);
		this.mDisenchantNodeBackground = new FSlicedSprite(base.Name + ".NodeCollectionEntryBackground", "FrameRoundedCorners.png", -1f);
		this.mDisenchantNodeBackground.SetParent(this.mNodeSelections);
		this.mInkDisenchantNode = new FNode("InkDisenchantNode");
		this.mInkDisenchantNode.SetParent(this.mNodeSelections);
		// The label starts at the "none" text; HandleUpdate relabels it with the dust count every
		// frame.
		this.mInkDisenchantButton = FUI.Buttons.AllocateStandardButton("Crafting.DisenchantButton.None", new Action<FUIButton, FTouch>(this.HandleDisenchantButton));
		this.mInkDisenchantButton.SetParent(this.mNodeSelections);
		this.mCraftButton = FUI.Buttons.AllocateStandardButton("CraftingStation.StartRecipe", new Action<FUIButton, FTouch>(this.HandleCraftingButton));
		this.mCraftButton.SetParent(this.mNodeSelections);
		this.mCraftButtonImage = new FSprite(base.Name + ".craftButtonImage", "CraftingButtonIcon.png");
		this.mCraftButtonImage.SetParent(this.mCraftButton);
		// Closing the collection page or the deck editor picker brings the selector back on
		// screen; closing the deck builder returns to the picker instead.
		FApp.HUD.PageCollection.AddHandleClose(new Action(this.HandleCollectionBackButton));
		FApp.HUD.PageDeckBuilder.AddHandleClose(new Action(this.HandleDeckBuilderBackButton));
		FApp.HUD.PageDeckEditorPicker.AddHandleClose(new Action(this.HandleCollectionBackButton));
		// Card events can only be hooked once player meta exists, so that wiring waits for the
		// meta state to arrive.
		FApp.MetaManager.PlayerMetaStateReceivedEvent += new Action(this.OnPlayerMetaStateReceived);
	}

	public FPageCollectionSelector.CollectionModes CollectionMode
	{
		get
		{
			return this.mCollectionMode;
		}
	}

	public FCollectionSelectorEntry DeckEditorEntry { get; protected set; }

	public FUIScrollListGrid CollectionEntryGrid
	{
		get
		{
			return this.mCollectionEntryGrid;
		}
	}

	/// <summary>
	/// mCollectionEntries is filled in the same order as the grid's items, so an entry's list index
	/// is also its grid index.
	/// </summary>
	public void ScrollToEntry(FCollectionSelectorEntry entry, bool animate = false, Action scrollCompletedAction = null)
	{
		int index = this.mCollectionEntries.IndexOf(entry);
		this.mCollectionEntryGrid.ScrollToIndex(index, animate);
		this.mCollectionEntryGrid.ScrollCompleteAction = scrollCompletedAction;
	}

	protected override void OnPlayerMetaStateReceived()
	{
		if (FApp.PlayerMeta != null)
		{
			FApp.PlayerMeta.AddNewCardEvent(new Action<int, int>(this.HandleNewCardEvent));
			FApp.PlayerMeta.AddRemoveCardEvent(new Action<string, int>(this.HandleRemoveCardEvent));
		}
	}

	/// <summary>
	/// Sizes are derived from the contents size. For example, with contents width 1000, gridHeight
	/// 300 and no scrollbars, the background is 928x300, the grid 924x296 and each item 296x296, so
	/// items are square. With scrollbars (pad 16), the background is 928x332, the grid 924x312,
	/// each item 312x304, and the extents are 924x32.
	/// </summary>
	protected override void LayoutContent()
	{
		this.StartLayoutContentNode();
		Vector2 size = new Vector2(950f, 128f);
		this.mInkDisenchantNode.DockInside(this.mNodeSelections, InnerDock.Top, size, 0f, 16f);
		this.mDisenchantNodeBackground.ExpandToFill(this.mInkDisenchantNode, 0f, 0f);
		this.mInkDisenchantButton.SetTextExtents(new Vector2(300f, 96f), Vector2.zero);
		this.mInkDisenchantButton.DockInside(this.mInkDisenchantNode, InnerDock.Left, 332f, 96f, 64f, 0f);
		this.mCraftButton.SetTextExtents(new Vector2(300f, 96f), new Vector2(50f, 0f));
		this.mCraftButton.DockInside(this.mInkDisenchantNode, InnerDock.Right, 424f, 96f, -64f, 0f);
		this.mCraftButtonImage.DockInside(this.mCraftButton, InnerDock.Left, new Vector2(96f, 96f), 8f, -4f);
		int scrollPad = (!this.mShowScrollbars) ? 0 : 16;
		Vector2 extents = (!this.mShowScrollbars) ? Vector2.zero : new Vector2(0f, 32f);
		int gridHeight = Mathf.FloorToInt(this.mContentsSize.y * FPageTabbed.cGridScale);
		Vector2 backgroundSize = new Vector2(this.mContentsSize.x - 72f, gridHeight + scrollPad * 2);
		this.mCollectionEntryGridSize = new Vector2(backgroundSize.x - 4f, backgroundSize.y - 4f - scrollPad);
		this.mCollectionEntryGridItemSize = new Vector2(this.mCollectionEntryGridSize.y, this.mCollectionEntryGridSize.y - scrollPad);
		if (this.mShowScrollbars)
		{
			this.mCollectionEntryGridItemSize.y = this.mCollectionEntryGridItemSize.y + 8f;
			extents.x = this.mCollectionEntryGridSize.x;
		}
		// The background is detached from any other parent before being attached to
		// mNodeSelections.
		if (this.mNodeCollectionEntryBackground.Parent != null && this.mNodeCollectionEntryBackground.Parent != this.mNodeSelections)
		{
			this.mNodeCollectionEntryBackground.Unparent();
		}
		this.mNodeCollectionEntryBackground.SetParent(this.mNodeSelections);
		// The vertical offset scales 72 by the ratio of the contents height to the default height
		// and is floored. At the default height it is exactly 72.
		this.mNodeCollectionEntryBackground.DockInside(this.mNodeSelections, InnerDock.Center, backgroundSize, 0f, Mathf.Floor(72f * this.mContentsSize.y / FPageTabbed.cDefaultContentsHeight));
		this.mCollectionEntryGrid.SetParent(this.mNodeSelections);
		this.mCollectionEntryGrid.UpdateSizes(this.mCollectionEntryGridSize, this.mCollectionEntryGridItemSize, extents);
		this.mCollectionEntryGrid.DockInside(this.mNodeCollectionEntryBackground, InnerDock.Center, this.mCollectionEntryGridSize, 0f, 0f);
		// The entry list is rebuilt on every layout pass, so entries never carry over between
		// layouts.
		this.FillCollectionEntries();
		this.FinishLayoutContentNode();
	}

	/// <summary>
	/// The loop does not stop at the first hit, so the last entry with a matching DBID wins.
	/// Entries with a null Faction are skipped, null is returned when nothing matches, and faction
	/// itself must be non-null.
	/// </summary>
	public FCollectionSelectorEntry GetCollectionEntryByFaction(FSimFaction faction)
	{
		FCollectionSelectorEntry result = null;
		foreach (FCollectionSelectorEntry fcollectionSelectorEntry in this.mCollectionEntries)
		{
			if (fcollectionSelectorEntry != null && fcollectionSelectorEntry.Faction != null)
			{
				if (fcollectionSelectorEntry.Faction.DBID == faction.DBID)
				{
					result = fcollectionSelectorEntry;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// The grid and mCollectionEntries are cleared together and refilled in the same order: the
	/// deck editor entry, then all cards, then the factions sorted by PosterOrder.
	/// </summary>
	protected void FillCollectionEntries()
	{
		this.mCollectionEntryGrid.RemoveItems(false);
		this.mCollectionEntries.Clear();
		Dictionary<int, FSimFaction> factionsByDBID = new Dictionary<int, FSimFaction>();
		for (int i = 0; i < FSimFactionManager.NumberFactions; i++)
		{
			FSimFaction factionByIndex = FSimFactionManager.GetFactionByIndex(i);
			// Factions are deduplicated by DBID, and the lowest index wins. For example, if
			// indices 0, 1 and 2 have DBIDs 5, 5 and 7, the factions at indices 0 and 2 are kept.
			if (factionByIndex != null && factionByIndex.ShowInCollection && !factionsByDBID.ContainsKey(factionByIndex.DBID))
			{
				factionsByDBID.Add(factionByIndex.DBID, factionByIndex);
			}
		}

		FCollectionSelectorEntry fcollectionSelectorEntry = new FCollectionSelectorEntry("Deck Editor", new Action<FSimFaction>(this.SelectDeckEditorPicker))
		{
			List = this.mCollectionEntryGrid
		};
		fcollectionSelectorEntry.SetData("PosterDeckBuilder.png", FLoc.GetString("PlayerFeature.DeckEditing", false), true, null);
		this.mCollectionEntryGrid.AddItem(fcollectionSelectorEntry);
		this.mCollectionEntries.Add(fcollectionSelectorEntry);
		// DeckEditorEntry is reassigned on each refill, so it always refers to the current grid
		// item.
		this.DeckEditorEntry = fcollectionSelectorEntry;
		fcollectionSelectorEntry = new FCollectionSelectorEntry("All Cards", new Action<FSimFaction>(this.SelectAllCards))
		{
			List = this.mCollectionEntryGrid
		};
		// The all-cards entry receives the whole deduplicated faction table, not a single faction.
		fcollectionSelectorEntry.SetData("PosterAllCards.png", FLoc.GetString("DeckBuilder.InventoryFilterMenu.Filter.AllCards", false), false, factionsByDBID);
		this.mCollectionEntryGrid.AddItem(fcollectionSelectorEntry);
		this.mCollectionEntries.Add(fcollectionSelectorEntry);
		foreach (KeyValuePair<int, FSimFaction> keyValuePair in from pair in factionsByDBID
			orderby pair.Value.PosterOrder
			select pair)
		{
			fcollectionSelectorEntry = new FCollectionSelectorEntry(keyValuePair.Value.Name, new Action<FSimFaction>(this.SelectFaction))
			{
				List = this.mCollectionEntryGrid
			};
			fcollectionSelectorEntry.SetData(keyValuePair.Value);
			this.mCollectionEntryGrid.AddItem(fcollectionSelectorEntry);
			this.mCollectionEntries.Add(fcollectionSelectorEntry);
		}
		// After the refill, the grid is laid out, marked dirty and scrolled back to its first
		// item.
		this.mCollectionEntryGrid.LayoutListContents(true, false);
		this.mCollectionEntryGrid.MarkDirtyRecursive();
		this.mCollectionEntryGrid.ScrollToLeft();
	}

	/// <summary>
	/// The faction argument is unused; it exists only to match the entry callback signature.
	/// </summary>
	protected void SelectDeckEditorPicker(FSimFaction faction)
	{
		// If another module is being taught, this skips the picker and goes straight to the deck
		// builder. In DirectedCrafting, it advances the tutorial and then opens the picker.
		if (this.mIsTeaching)
		{
			if (this.mTeachingModule == "DirectedCrafting")
			{
				this.NextTeachStep();
			}
			else
			{
				this.SelectDeckToEdit();
				return;
			}
		}
		this.mCollectionMode = FPageCollectionSelector.CollectionModes.DeckEditorPicker;
		FApp.HUD.PageDeckBuilder.TransitionInStyle = this.TransitionInStyle;
		FApp.HUD.PageDeckEditorPicker.TransitionInStyle = this.TransitionInStyle;
		this.mNodeSelections.Unparent();
		// The selector node is detached before the picker is pushed under the blade page, so only
		// the picker shows.
		FApp.HUD.PushPageUnder(FApp.HUD.PageDeckEditorPicker, FApp.HUD.PageBlade, true);
	}

	public void SelectDeckToEdit()
	{
		this.mCollectionMode = FPageCollectionSelector.CollectionModes.DeckEditor;
		FApp.HUD.PageDeckBuilder.TransitionInStyle = this.TransitionInStyle;
		FApp.HUD.PageDeckEditorPicker.TransitionInStyle = this.TransitionInStyle;
		this.mNodeSelections.Unparent();
		// The deck builder is pushed only when it is not already on stage, which prevents a second
		// push of the same page.
		if (!FApp.HUD.PageDeckBuilder.OnStage)
		{
			FApp.HUD.PushPageUnder(FApp.HUD.PageDeckBuilder, FApp.HUD.PageBlade, true);
		}
	}

	protected void SelectFaction(FSimFaction faction)
	{
		bool inDirectedCrafting = false;
		// The tutorial step advances even when faction is null, although nothing else happens in
		// that case.
		if (this.mIsTeaching && this.mTeachingModule == "DirectedCrafting")
		{
			this.NextTeachStep();
			inDirectedCrafting = true;
		}
		if (faction != null)
		{
			this.mCollectionMode = FPageCollectionSelector.CollectionModes.SpecificCollection;
			this.mNodeSelections.Unparent();
			FApp.HUD.PageCollection.TransitionInStyle = this.TransitionInStyle;
			FApp.HUD.PushPageUnder(FApp.HUD.PageCollection, FApp.HUD.PageBlade, true);
			// The faction is applied after the page has been pushed. The directed crafting flow is
			// then started on the collection page so the tutorial continues there.
			FApp.HUD.PageCollection.SetFaction(faction);
			if (inDirectedCrafting)
			{
				FApp.HUD.PageCollection.SetupDirectedCraftingFlow();
			}
		}
	}

	/// <summary>
	/// The faction argument is ignored; the collection page is switched to show every card.
	/// </summary>
	protected void SelectAllCards(FSimFaction faction)
	{
		this.mCollectionMode = FPageCollectionSelector.CollectionModes.SpecificCollection;
		this.mNodeSelections.Unparent();
		FApp.HUD.PageCollection.TransitionInStyle = this.TransitionInStyle;
		FApp.HUD.PushPageUnder(FApp.HUD.PageCollection, FApp.HUD.PageBlade, true);
		FApp.HUD.PageCollection.SetAllCards();
	}

	protected void TransitionInSelector()
	{
		if (this.mNodeSelections.Dirty)
		{
			this.mNodeSelections.ResizeConstraintsInGraph();
		}
		// The resting position is captured only once, because the slides move mNodeSelections away
		// from it. Later transitions start from and return to that stored point.
		if (!this.mSelectorPositionSet)
		{
			this.mSelectorPosition = this.mNodeSelections.Position;
			this.mSelectorPositionSet = true;
		}
		this.mNodeSelections.Position = this.mSelectorPosition;
		this.TransitionInInProgress = true;
		Vector2 startPosition;
		// The start point is just off screen. Top adds the screen height plus 1 to y, Bottom
		// subtracts it, and any other style shifts left by the node's own width plus 1. For
		// example, with a rest at (0,0) and a screen height 768, Top starts at (0,769).
		switch (this.mTransitionInStyle)
		{
		case FUIPage.TransitionStyles.Top:
			startPosition = new Vector2(this.mSelectorPosition.x, this.mSelectorPosition.y + Futile.Screen.Height + 1f);
			break;
		case FUIPage.TransitionStyles.Bottom:
			startPosition = new Vector2(this.mSelectorPosition.x, this.mSelectorPosition.y - Futile.Screen.Height - 1f);
			break;
		default:
			startPosition = new Vector2(this.mSelectorPosition.x - this.mNodeSelections.Extents.width - 1f, this.mSelectorPosition.y);
			break;
		}
		this.mNodeSelections.Position = startPosition;
		float transitionInTime = 0.2f;
		// The slide waits 0.2 s, then takes 0.2 s to reach the resting position with a BackIn
		// ease.
		GoTween tween = Go.to(this.mNodeSelections, transitionInTime, new GoTweenConfig().setDelay(transitionInTime).vector2Prop("Position", this.mSelectorPosition, false).setEaseType(GoEaseType.BackIn));
		this.OnCompleteTransitionIn(tween);
		FApp.SoundManager.PlaySoundSet("UI.PanelSlide");
	}

	/// <summary>
	/// mSelectorPosition is written only by TransitionInSelector, so before any transition in it is
	/// still Vector2.zero.
	/// </summary>
	protected void TransitionOutSelector()
	{
		if (this.mNodeSelections.Dirty)
		{
			this.mNodeSelections.ResizeConstraintsInGraph();
		}
		this.TransitionOutInProgress = true;
		float time = 0.2f;
		Vector2 endPosition;
		switch (this.mTransitionOutStyle)
		{
		case FUIPage.TransitionStyles.Top:
			endPosition = new Vector2(this.mSelectorPosition.x, this.mSelectorPosition.y + Futile.Screen.Height + 1f);
			break;
		case FUIPage.TransitionStyles.Bottom:
			endPosition = new Vector2(this.mSelectorPosition.x, this.mSelectorPosition.y - Futile.Screen.Height - 1f);
			break;
		default:
			endPosition = new Vector2(this.mSelectorPosition.x - this.mNodeSelections.Extents.width - 1f, this.mSelectorPosition.y);
			break;
		}
		// The slide out has no delay and uses a linear ease; OnCompleteTransitionOut runs when the
		// tween finishes.
		Go.to(this.mNodeSelections, time, new GoTweenConfig().vector2Prop("Position", endPosition, false).setEaseType(GoEaseType.Linear).onComplete(new Action<AbstractGoTween>(this.OnCompleteTransitionOut)));
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		// The crafting page is removed when this page arrives, so the two are never on stage
		// together.
		if (FApp.HUD.PageCrafting.OnStage)
		{
			FApp.HUD.RemovePage(FApp.HUD.PageCrafting);
		}
	}

	/// <summary>
	/// The style is copied to all three sub-pages, so whichever one is showing leaves in the same
	/// direction.
	/// </summary>
	public void SetTransitionOutStyle(FUIPage.TransitionStyles style)
	{
		this.TransitionOutStyle = style;
		FApp.HUD.PageCollection.TransitionOutStyle = style;
		FApp.HUD.PageDeckBuilder.TransitionOutStyle = style;
		FApp.HUD.PageDeckEditorPicker.TransitionOutStyle = style;
	}

	/// <summary>
	/// Leaving the stage also advances DirectedCrafting and transitions out any sub-page still on
	/// stage.
	/// </summary>
	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		if (this.mIsTeaching && this.mTeachingModule == "DirectedCrafting")
		{
			this.NextTeachStep();
		}
		if (FApp.HUD.PageCollection.OnStage)
		{
			FApp.HUD.PageCollection.TransitionOut();
		}
		if (FApp.HUD.PageDeckBuilder.OnStage)
		{
			FApp.HUD.PageDeckBuilder.TransitionOut();
		}
		if (FApp.HUD.PageDeckEditorPicker.OnStage)
		{
			FApp.HUD.PageDeckEditorPicker.TransitionOut();
		}
	}

	protected override void HandleUpdate()
	{
		base.HandleUpdate();
		// The disenchant label is recomputed every frame. The collection status refresh runs at
		// most once per frame, however many card events arrived.
		this.UpdateDisenchantButton();
		if (this.mCollectionDirty)
		{
			this.RefreshCollectionStatus();
			this.mCollectionDirty = false;
		}
	}

	protected void UpdateDisenchantButton()
	{
		FPlayerMeta playerMeta = FApp.PlayerMeta;
		if (playerMeta != null && playerMeta.HasCardsToDust())
		{
			this.EnableDisenchantButton();
		}
		else
		{
			this.DisableDisenchantButton();
		}
	}

	/// <summary>
	/// The label is pluralised from the count: 0 gives the "none" text, 1 the singular text, and
	/// for example 3 gives the plural text formatted with 3.
	/// </summary>
	protected void EnableDisenchantButton()
	{
		FPlayerMeta playerMeta = FApp.PlayerMeta;
		if (playerMeta != null)
		{
			string buttonText = null;
			int numCardsToDust = playerMeta.NumCardsToDust();
			if (numCardsToDust == 0)
			{
				buttonText = FLoc.GetString("Crafting.DisenchantButton.None", false);
			}
			else if (numCardsToDust == 1)
			{
				buttonText = FLoc.Format("Crafting.DisenchantButton.Singular", numCardsToDust);
			}
			else
			{
				buttonText = FLoc.Format("Crafting.DisenchantButton.Plural", numCardsToDust);
			}
			this.mInkDisenchantButton.SetText(buttonText);
		}
	}

	protected void DisableDisenchantButton()
	{
		FPlayerMeta playerMeta = FApp.PlayerMeta;
		// Without player meta, the current label is left unchanged.
		if (playerMeta != null)
		{
			this.mInkDisenchantButton.SetText(FLoc.GetString("Crafting.DisenchantButton.None", false));
		}
	}

	protected void HandleDisenchantButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		FPlayerMeta playerMeta = FApp.PlayerMeta;
		if (playerMeta == null)
		{
			return;
		}
		// When TryConcernBlock returns true, the press is dropped after the click sound has
		// played.
		if (FApp.MetaManager.TryConcernBlock(true))
		{
			return;
		}
		if (playerMeta.HasCardsToDust())
		{
			FApp.MetaManager.CallConvertExtraCards(new MetaCommandCallback(this.HandleConvertCardsResult));
			// The label resets immediately after the conversion request. If the meta state still
			// reports cards to dust, the next HandleUpdate restores the count label.
			this.DisableDisenchantButton();
		}
		else
		{
			FApp.HUD.OpenOkDialog(FLoc.GetString("Crafting.Disenchant.NothingToDE.Title", false), FLoc.GetString("Crafting.Disenchant.NothingToDE.Body", false), null, null, null, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
		}
	}

	protected void HandleCraftingButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.HUD.HandleCraftButton();
	}

	/// <summary>
	/// The result is passed to the shared crafting handler, then the blade's resource display is
	/// refreshed.
	/// </summary>
	private void HandleConvertCardsResult(FMetaCommand command, FMetaCommandResult result)
	{
		FCraftingHelper.HandleConvertCardsResult(command, result);
		FApp.HUD.PageBlade.ResourceNode.UpdateValues();
	}

	/// <summary>
	/// An empty or unrecognised subModeString leaves mCollectionMode unchanged, so the page reopens
	/// in whatever view was last active.
	/// </summary>
	public void OpenCollection(FUIPage.TransitionStyles inDirection, string subModeString, FUIPage underPage)
	{
		if (!string.IsNullOrEmpty(subModeString))
		{
			if (subModeString == "Selector")
			{
				this.mCollectionMode = FPageCollectionSelector.CollectionModes.Selector;
			}
			else if (subModeString == "DeckEditor")
			{
				this.mCollectionMode = FPageCollectionSelector.CollectionModes.DeckEditor;
			}
			else if (subModeString == "DeckEditorPicker")
			{
				this.mCollectionMode = FPageCollectionSelector.CollectionModes.DeckEditorPicker;
			}
			else if (subModeString == "SpecificCollection")
			{
				this.mCollectionMode = FPageCollectionSelector.CollectionModes.SpecificCollection;
			}
		}
		if (this.mCollectionMode == FPageCollectionSelector.CollectionModes.Selector)
		{
			this.TransitionInStyle = inDirection;
			// In the selector branch, subModeString is passed to SetMode as given, even when it is
			// null.
			this.SetMode(subModeString, false);
			this.EnsureCollectionSelectorOnScreen(underPage);
		}
		else if (this.mCollectionMode == FPageCollectionSelector.CollectionModes.DeckEditor)
		{
			// The other views detach the selector node and push their page under the blade with
			// the requested entry style.
			this.mNodeSelections.Unparent();
			FApp.HUD.PageDeckBuilder.TransitionInStyle = inDirection;
			FApp.HUD.PushPageUnder(FApp.HUD.PageDeckBuilder, FApp.HUD.PageBlade, true);
		}
		else if (this.mCollectionMode == FPageCollectionSelector.CollectionModes.DeckEditorPicker)
		{
			this.mNodeSelections.Unparent();
			FApp.HUD.PageDeckEditorPicker.TransitionInStyle = inDirection;
			FApp.HUD.PushPageUnder(FApp.HUD.PageDeckEditorPicker, FApp.HUD.PageBlade, true);
		}
		else if (this.mCollectionMode == FPageCollectionSelector.CollectionModes.SpecificCollection)
		{
			this.mNodeSelections.Unparent();
			FApp.HUD.PageCollection.TransitionInStyle = inDirection;
			FApp.HUD.PushPageUnder(FApp.HUD.PageCollection, FApp.HUD.PageBlade, true);
		}
	}

	public void CloseCollection(FUIPage.TransitionStyles outDir)
	{
		// Out styles are set on every page first, so the page that transitions out uses outDir.
		this.SetTransitionOutStyle(outDir);
		if (this.mCollectionMode == FPageCollectionSelector.CollectionModes.Selector)
		{
			this.TransitionOut();
		}
		else if (this.mCollectionMode == FPageCollectionSelector.CollectionModes.DeckEditor)
		{
			FApp.HUD.PageDeckBuilder.TransitionOut();
		}
		else if (this.mCollectionMode == FPageCollectionSelector.CollectionModes.DeckEditorPicker)
		{
			FApp.HUD.PageDeckEditorPicker.TransitionOut();
		}
		else if (this.mCollectionMode == FPageCollectionSelector.CollectionModes.SpecificCollection)
		{
			FApp.HUD.PageCollection.TransitionOut();
		}
	}

	/// <summary>
	/// Going back from the deck builder returns to the picker, not to the selector.
	/// </summary>
	public void HandleDeckBuilderBackButton()
	{
		this.mCollectionMode = FPageCollectionSelector.CollectionModes.DeckEditorPicker;
		FApp.HUD.PageDeckEditorPicker.TransitionInStyle = this.TransitionInStyle;
		FApp.HUD.PushPageUnder(FApp.HUD.PageDeckEditorPicker, FApp.HUD.PageBlade, true);
	}

	public void HandleCollectionBackButton()
	{
		this.EnsureCollectionSelectorOnScreen(FApp.HUD.PageBlade);
	}

	/// <summary>
	/// This reverses the Unparent calls made when a sub-page opened. The page itself is pushed only
	/// if it is not already on stage, and the mode is reset to Selector.
	/// </summary>
	protected void EnsureCollectionSelectorOnScreen(FUIPage underPage)
	{
		this.mNodeSelections.SetParent(this.mContents);
		if (!base.OnStage)
		{
			FApp.HUD.PushPageUnder(this, underPage, true);
		}
		this.mCollectionMode = FPageCollectionSelector.CollectionModes.Selector;
		FApp.HUD.PageBlade.TurnOnResources();
	}

	/// <summary>
	/// The card ID and count are ignored; any change only marks the entry statuses stale for the
	/// next HandleUpdate.
	/// </summary>
	public void HandleNewCardEvent(int cardDBID, int count)
	{
		this.mCollectionDirty = true;
	}

	public void HandleRemoveCardEvent(string cardName, int count)
	{
		this.mCollectionDirty = true;
	}

	/// <summary>
	/// Each entry recomputes its own status; the grid is not rebuilt.
	/// </summary>
	protected void RefreshCollectionStatus()
	{
		if (this.mCollectionEntries == null)
		{
			return;
		}
		for (int i = 0; i < this.mCollectionEntries.Count; i++)
		{
			this.mCollectionEntries[i].UpdateStatus();
		}
	}

	public override int GetNewStuffCount()
	{
		// The stats object may be null if the stats manager is missing. Without player meta, the
		// count is 0.
		if (FApp.PlayerMeta != null)
		{
			FStatsManager statsManager = FApp.MetaManager.GetStatsManager();
			FMetaRequirementData data = new FMetaRequirementData
			{
				PlayerMeta = FApp.PlayerMeta,
				PlayerStats = ((statsManager == null) ? null : statsManager.PlayerStatsReadable)
			};
			return FApp.PlayerMeta.GetNumRewardCardsReady(data, -1);
		}
		return 0;
	}

	public override void BeginTeaching(string module, Action completeAction = null)
	{
		// A second call while teaching is already underway is ignored entirely, including its
		// completion action.
		if (this.mIsTeaching)
		{
			return;
		}
		this.mTeachingModule = module;
		if (module != null)
		{
			// DirectedCrafting queues a 0.3 s delay, then a non-modal headmaster prompt to choose
			// a faction, then a delay of -1. Other modules queue nothing extra before the base
			// call.
			if (module == "DirectedCrafting")
			{
				base.AddTeachDelay(0.3f, false);
				base.AddTeachDialogueNonModal(FPageBlade.cTeachAvatar, FLoc.GetString("FTUE.Headmaster", false), FLoc.GetString("DirectedCrafting.Flow.ChooseFaction", false), null, null, InnerDock.Top, null, 0, 0);
				base.AddTeachDelay(-1f, false);
			}
		}
		base.BeginTeaching(module, completeAction);
	}

	public override void CompleteTeaching()
	{
		base.CompleteTeaching();
		this.mTeachingMode = false;
	}

	public void SetupDirectedCraftingFlow()
	{
		this.BeginTeaching("DirectedCrafting", null);
	}

	protected FSlicedSprite mNodeCollectionEntryBackground;

	protected FNode mNodeSelections;

	protected FUIScrollListGrid mCollectionEntryGrid;

	protected const float cToggleButtonTextOffset = 10f;

	protected const float cTextSize = 36f;

	protected const float cTitleOffset = -16f;

	/// <summary>
	/// This is set by card add and remove events and cleared in HandleUpdate after the statuses are
	/// refreshed.
	/// </summary>
	protected bool mCollectionDirty;

	protected string mTeachingModule;

	protected bool mTeachingMode;

	/// <summary>
	/// This becomes true once TransitionInSelector has captured mSelectorPosition.
	/// </summary>
	protected bool mSelectorPositionSet;

	/// <summary>
	/// The current view. OpenCollection and CloseCollection dispatch on it, and the back handlers
	/// and selection methods set it.
	/// </summary>
	protected FPageCollectionSelector.CollectionModes mCollectionMode;

	protected FNode mInkDisenchantNode;

	protected FSlicedSprite mDisenchantNodeBackground;

	protected FUIButton mInkDisenchantButton;

	protected FUIButton mCraftButton;

	protected FSprite mCraftButtonImage;

	protected bool mShowScrollbars;

	/// <summary>
	/// This mirrors the grid's items in the same order; ScrollToEntry and
	/// GetCollectionEntryByFaction rely on that.
	/// </summary>
	protected List<FCollectionSelectorEntry> mCollectionEntries = new List<FCollectionSelectorEntry>();

	protected Vector2 mCollectionEntryGridSize = Vector2.zero;

	protected Vector2 mCollectionEntryGridItemSize = Vector2.zero;

	protected Vector2 cToggleButtonSize = new Vector2(64f, 64f);

	protected Vector2 cTextButtonSize = new Vector2(400f, 96f);

	protected Vector2 cTitleSize = new Vector2(700f, 72f);

	protected Vector2 mSelectorPosition = Vector2.zero;

	public enum CollectionModes
	{
		Selector,
		DeckEditor,
		DeckEditorPicker,
		SpecificCollection
	}
}
