/*
 * Runs the modal crafting dialog, where the player starts a random card craft of a chosen rarity,
 * watches or pays gems to finish a craft in progress, turns extra cards into ink, or jumps to the
 * card collection. The constructor builds every widget once, and LayoutPage positions them at
 * fixed sizes. HandleAddedToStage subscribes to player events and rebuilds mCraftingItems, and
 * each rarity button stores its item's index in that list. RefreshControls runs every update and
 * swaps the random-craft and collection panels for the in-progress panel based on station state.
 * HandleRecipeButtonPress starts a craft and then collects it; SetupCraftingAnnounceFlow scripts a
 * tutorial over the same controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts;
using TangoMeta;
using TangoSim;
using UnityEngine;

public class FPageCrafting : FPageShell
{
	/// <summary>
	/// Station database IDs, each paired with a CraftMode when HandleAddedToStage builds the
	/// crafting item list.
	/// </summary>
	public const uint cCraftingStationDBIDBasicCard = 14;
	public const uint cCraftingStationDBIDRareCard = 20;
	public const uint cCraftingStationDBIDFantasticCard = 22;
	public const uint cCraftingStationDBIDEpicCard = 24;
	public const uint cCraftingStationDBIDLegendaryCard = 26;
	/// <summary>
	/// The specific-card station IDs go into the list with no button, so they are reached only by
	/// index or by FindActiveCraftingItem.
	/// </summary>
	public const uint cCraftingStationDBIDSpecificBasicCard = 29;
	public const uint cCraftingStationDBIDSpecificRareCard = 30;
	public const uint cCraftingStationDBIDSpecificFantasticCard = 31;
	public const uint cCraftingStationDBIDSpecificEpicCard = 32;
	public const uint cCraftingStationDBIDSpecificLegendaryCard = 33;

	protected const int cCraftingItemCardNone = 0;

	/// <summary>
	/// Used for all five rarity buttons, for the selection highlight, and as the base of the
	/// in-progress icon size.
	/// </summary>
	private readonly Vector2 randomCraftTypeButtonSize = new Vector2(195, 195);
	protected const float cCraftCardButtonWidth = 195;
	/// <summary>
	/// Subtracted from the dialog height when sizing the three panels, and also used as the height
	/// of the disenchant label.
	/// </summary>
	protected const float cCraftCardButtonHeight = 200;

	protected const string cBasicCardIcon = "GenericCardBasic.png";
	protected const string cRareCardIcon = "GenericCardRare.png";
	protected const string cFantasticCardIcon = "GenericCardFantastic.png";
	protected const string cEpicCardIcon = "GenericCardEpic.png";
	protected const string cLegendaryCardIcon = "GenericCardLegendary.png";

	protected static float cStackMarginX = 8;
	protected static Vector2 cMatStackItemSize = new Vector2(144, 92);
	
	protected FCraftingStation mCraftingStationBasicCard;
	protected FCraftingStation mCraftingStationRareCard;
	protected FCraftingStation mCraftingStationFantasticCard;
	protected FCraftingStation mCraftingStationEpicCard;
	protected FCraftingStation mCraftingStationLegendaryCard;
	protected FCraftingStation mCraftingStationRareInk;
	protected FCraftingStation mCraftingStationFantasticInk;
	protected FCraftingStation mCraftingStationEpicInk;
	protected FCraftingStation mCraftingStationLegendaryInk;
	protected FProtoRecipe mRecipeBasicCard;
	protected FProtoRecipe mRecipeRareCard;
	protected FProtoRecipe mRecipeFantasticCard;
	protected FProtoRecipe mRecipeEpicCard;
	protected FProtoRecipe mRecipeLegendaryCard;
	protected FProtoRecipe mRecipeRareInk;
	protected FProtoRecipe mRecipeFantasticInk;
	protected FProtoRecipe mRecipeEpicInk;
	protected FProtoRecipe mRecipeLegendaryInk;
	protected FProtoEgg mEggBasicCard;
	protected FProtoEgg mEggRareCard;
	protected FProtoEgg mEggFantasticCard;
	protected FProtoEgg mEggEpicCard;
	protected FProtoEgg mEggLegendaryCard;

	/// <summary>
	/// The order is fixed by HandleAddedToStage: index 0 is CardNone, 1 is InkNone, 2 to 6 are the
	/// random rarities from basic to legendary, and 7 to 11 are the specific-card rarities. Button
	/// Data values point into this list, so the order must not change without updating those
	/// assignments.
	/// </summary>
	protected List<FCraftingItem > mCraftingItems = new List<FCraftingItem>();
	/// <summary>
	/// Holds the player's rarity choice, but RefreshControls replaces it with any item whose
	/// station is crafting or complete.
	/// </summary>
	protected FCraftingItem mCurrentCraftingItem = null;

	/// <summary>
	/// -1 means no slot. SetSlot keeps this and mStationSlotEmpty in step.
	/// </summary>
	protected int mStationSlot = -1;
	protected bool mStationSlotEmpty = false;

	protected FSlicedSprite mDialogBackground;
	protected FUITitleBar mTitleBar;
	protected FSprite mHeadmaster;
	
	protected FResourceNode mResourceNode;
	
	//Random Craft Node Items
	protected FNode mRandomCraftNode;
		protected FSlicedSprite mRandomCraftBG;
		protected FLabel mRandomCraftInstructionsTitleLabel;
		protected FLabel mRandomCraftInstructionsDetailLabel;
		
		protected FUIButton mButtonBasicCard;		
		protected FUIButton mButtonRareCard;
		protected FUIButton mButtonFantasticCard;
		protected FUIButton mButtonEpicCard;
		protected FUIButton mButtonLegendaryCard;
		protected FSlicedSprite mSelectedTypeBackground;
		protected FLabel mRandomCraftSelectTypeDetailLabel;
		
		/// <summary>
		/// Disabled in LayoutPage; RefreshCardCraftNode then enables it only when the player has
		/// the recipe's materials.
		/// </summary>
		protected FUIButton mRandomCraftStartButton;

	//In Progress Node Items
	protected FNode mInProgressCraftNode;
		protected FSlicedSprite mInProgressCraftBG;
		protected FLabel mInProgressCraftTitleLabel;
		protected FLabel mInProgressCraftDetailLabel;
		protected FSprite mInProgressCardIcon;
		/// <summary>
		/// Shares the icon's docking spot; RefreshCardBusyContainer parents only one of the two,
		/// depending on whether the station already knows its card.
		/// </summary>
		protected FVisCard mInProgressVisCard;
		protected FUIButton mInProgressFastForwardButton;

	//Ink Disenchant Node Items
	protected FNode mInkDisenchantNode;
		protected FLabel mInkDisenchantLabel;
		protected FUIButton mInkDisenchantButton;

	//Card Collection Node Items
	protected FNode mCardCollectionNode;
		protected FSlicedSprite mCardCollectionBG;
		protected FLabel mCardCollectionTitleLabel;
	protected FLabel mCardCollectionDetailLabel;
	protected FSprite mCardCollectionSprite;
	protected FUIButton mCardCollectionButton;

	private static MetaCommandCallback sCRecipeCraft;
	private static MetaCommandCallback sCRecipeCollect;

	/// <summary>
	/// Builds the whole widget tree once. The three panel nodes all start parented to mDialog, and
	/// RefreshControls later unparents whichever ones the current craft state does not need.
	/// </summary>
	public FPageCrafting (string name ) : base(name, null, true)
	{
		TransitionDialogInEaseType = GoEaseType.QuadOut;
		TransitionDialogOutEaseType = GoEaseType.QuadIn;
		TransitionDialogInTime = 0.15f;
		TransitionDialogOutTime = 0.15f;
		
		TransitionFadeInTime = 0.1f;
		TransitionFadeOutTime = 0.1f;
		
		TransitionStyle = TransitionStyles.ScalePosition;
		
		Modal = true;
		SepiaUnder = true;
		
		mDialogBackground = new FSlicedSprite(Name + ".DialogBackground", "DialogBackground004.png");
		mDialogBackground.SetParent(mDialog);

		mTitleBar = new FUITitleBar(Name + ".TitleBar");
		mTitleBar.SetTitle(FLoc.GetString("PageCrafting.TitleLabel"));
		mTitleBar.SetCloseButton(CloseDialog);
		mTitleBar.SetParent(mDialog);

		mHeadmaster = new FSprite("Headmaster", "HeadmasterFullBody.png");
		mHeadmaster.SetParent(mDialog);

		//Random Craft Node Items
		mRandomCraftNode = new FNode("RandomCraftNode");
		mRandomCraftNode.SetParent(mDialog);
			
			mRandomCraftBG = new FSlicedSprite("RandomCraftNodeBG", "FrameMedium03.png");
			mRandomCraftBG.SetParent(mRandomCraftNode);
			
			mRandomCraftInstructionsTitleLabel = new FLabel("RandomCraftInstructionsTitleLabel", "DefaultStyle", FLoc.GetString("Crafting.CraftCardInstructions.Title"), 48, true, true);
			mRandomCraftInstructionsTitleLabel.Color = FColorNames.Get("UIBody");
			mRandomCraftInstructionsTitleLabel.SetParent(mRandomCraftNode);
			
			mRandomCraftInstructionsDetailLabel = new FLabel("RandomCraftInstructionsDetailLabel", "DefaultStyleLight", FLoc.GetString("Crafting.CraftCardInstructions.Detail"), 36, true, true);
			mRandomCraftInstructionsDetailLabel.Color = FColorNames.Get("UIBody");
			mRandomCraftInstructionsDetailLabel.JustificationY = FNode.Sides.Top;
			mRandomCraftInstructionsDetailLabel.ClipAndWrap();
			mRandomCraftInstructionsDetailLabel.SetParent(mRandomCraftNode);
			
			mButtonBasicCard = new FUIButton("ButtonCraftBasicCard");
			mButtonBasicCard.SetBackground(cBasicCardIcon);
			mButtonBasicCard.SetParent(mRandomCraftNode);
			mButtonBasicCard.ScalePressed = Vector2.one;
			mButtonBasicCard.AddHandleTap(HandleSelectCardType);
			
			mButtonRareCard = new FUIButton("ButtonCraftRareCard");
			mButtonRareCard.SetBackground(cRareCardIcon);
			mButtonRareCard.SetParent(mRandomCraftNode);
			mButtonRareCard.ScalePressed = Vector2.one;
			mButtonRareCard.AddHandleTap(HandleSelectCardType);
			
			mButtonFantasticCard = new FUIButton("ButtonCraftFantasticCard");
			mButtonFantasticCard.SetBackground(cFantasticCardIcon);
			mButtonFantasticCard.SetParent(mRandomCraftNode);
			mButtonFantasticCard.ScalePressed = Vector2.one;
			mButtonFantasticCard.AddHandleTap(HandleSelectCardType);
			
			mButtonEpicCard = new FUIButton("ButtonCraftEpicCard");
			mButtonEpicCard.SetBackground(cEpicCardIcon);
			mButtonEpicCard.SetParent(mRandomCraftNode);
			mButtonEpicCard.ScalePressed = Vector2.one;
			mButtonEpicCard.AddHandleTap(HandleSelectCardType);
			
			mButtonLegendaryCard = new FUIButton("ButtonCraftLegendaryCard");
			mButtonLegendaryCard.SetBackground(cLegendaryCardIcon);
			mButtonLegendaryCard.SetParent(mRandomCraftNode);
			mButtonLegendaryCard.ScalePressed = Vector2.one;
			mButtonLegendaryCard.AddHandleTap(HandleSelectCardType);
			
			// Not parented here; SetRandomCraftCardHighlight moves it under whichever rarity
			// button is selected.
			mSelectedTypeBackground = new FSlicedSprite( Name + ".SelectedBG", "FrameLightBlue.png" );
			
			mRandomCraftSelectTypeDetailLabel = new FLabel("RandomCraftSelectedTypeDetailLabel", "DefaultStyleLight", string.Empty, 36, true, true);
			mRandomCraftSelectTypeDetailLabel.Color = FColorNames.Get("UIBody");
			mRandomCraftSelectTypeDetailLabel.SetParent(mRandomCraftNode);
			
			mRandomCraftStartButton = FUI.Buttons.AllocateStandardButton2("Start", HandleCraftCardBeginButton);
			mRandomCraftStartButton.SetBackground("SpindleButtonGreen.png");
			mRandomCraftStartButton.SetParent(mRandomCraftNode);
		
		
		//In Progress Node Items
		mInProgressCraftNode = new FNode("CraftCardBusy");
		mInProgressCraftNode.SetParent(mDialog);
			
			mInProgressCraftBG = new FSlicedSprite("InProgressCraftBG", "FrameMedium03.png");
			mInProgressCraftBG.SetParent(mInProgressCraftNode);
			
			mInProgressCraftTitleLabel = new FLabel("InProgressCraftTitle", "DefaultStyle", FLoc.GetString("Crafting.InProgress.Title"), 48, true, true);
			mInProgressCraftTitleLabel.Color = FColorNames.Get("UIBody");
			mInProgressCraftTitleLabel.SetParent(mInProgressCraftNode);
			mInProgressCraftTitleLabel.ClipAndWrap();
			
			mInProgressCraftDetailLabel = new FLabel("InProgressCraftDetail", "DefaultStyleLight", string.Empty, 36, true, true);
			mInProgressCraftDetailLabel.Color = FColorNames.Get("UIBody");
			mInProgressCraftDetailLabel.JustificationY = FNode.Sides.Top;
			mInProgressCraftDetailLabel.SetParent(mInProgressCraftNode);
			mInProgressCraftDetailLabel.ClipAndWrap();
			
			// Starts with the basic icon; RefreshCardBusyContainer swaps the sprite to match the
			// crafting mode.
			mInProgressCardIcon = new FSprite("CraftCardIcon", cBasicCardIcon);
			mInProgressCardIcon.SetParent(mInProgressCraftNode);
			
			// Left unparented until a crafting station reports a proto card to show.
			mInProgressVisCard = new FVisCard("CraftCardCard", null, FVisCard.Modes.Self, FVisCard.DetailModes.Full);
			
			mInProgressFastForwardButton = FUI.Buttons.AllocateStandardButton2("CardBusyButton", HandleCraftCardBusyButton);
			mInProgressFastForwardButton.SetParent(mInProgressCraftNode);
			
		//Ink Disenchant Items
		mInkDisenchantNode = new FNode("InkDisenchantNode");
		mInkDisenchantNode.SetParent(mDialog);
			
			mInkDisenchantLabel = new FLabel("InkDisenchantLabel", "DefaultStyle", string.Empty, 36, false, true);
			mInkDisenchantLabel.Color = FColorNames.Get("UIBody");
			mInkDisenchantLabel.SetParent(mInkDisenchantNode);
			mInkDisenchantLabel.JustificationX = FNode.Sides.Left;
			
			mInkDisenchantButton = FUI.Buttons.AllocateStandardButton("Crafting.DisenchantButton.None", HandleDisenchantButton);
			mInkDisenchantButton.SetParent(mInkDisenchantNode);
		
		
		
		//Card Collection Node Items
		mCardCollectionNode = new FNode("CardCollectionNode");
		mCardCollectionNode.SetParent(mDialog);
			
			mCardCollectionBG = new FSlicedSprite("CardCollectionBG", "FrameMedium03.png");
			mCardCollectionBG.SetParent(mCardCollectionNode);
			
			mCardCollectionTitleLabel = new FLabel("CardCollectionTitleLabel", "DefaultStyle", FLoc.GetString("Crafting.CardCollection.Title"), 48, false, true);
			mCardCollectionTitleLabel.Color = FColorNames.Get("UIBody");
			mCardCollectionTitleLabel.SetParent(mCardCollectionNode);
			
			mCardCollectionDetailLabel = new FLabel("CardCollectionDetailLabel", "DefaultStyleLight", FLoc.GetString("Crafting.CardCollection.Detail"), 36, false, true);
			mCardCollectionDetailLabel.Color = FColorNames.Get("UIBody");
			mCardCollectionDetailLabel.JustificationY = FNode.Sides.Top;
			mCardCollectionDetailLabel.ClipAndWrap();
			mCardCollectionDetailLabel.SetParent(mCardCollectionNode);
			
			mCardCollectionSprite = new FSprite("CardCollectionSprite", "SpindleButtonCards.png");
			mCardCollectionSprite.SetParent(mCardCollectionNode);
			
			mCardCollectionButton = FUI.Buttons.AllocateStandardButton("Crafting.CardCollectionButton", HandleCardCollectionButton);
			mCardCollectionButton.SetParent(mCardCollectionNode);

	}

	
	/// <summary>
	/// Plays the button sound and leaves the actual collection to FCraftingHelper.CollectCrafting.
	/// </summary>
	private void HandleCraftCardCollectButton (FUIButton arg1, FTouch arg2)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		FCraftingHelper.CollectCrafting();
	}
	
	/// <summary>
	/// Lays everything out inside a fixed 1750 by 900 dialog. It also creates a new FResourceNode
	/// on every call, and HandleAddedToStage only docks that node if a layout has already created
	/// it.
	/// </summary>
	public override void LayoutPage()
	{
		base.LayoutPage();
		
		Vector2 dialogSize = new Vector2(1750, 900);
		Vector2 titleSize = new Vector2(dialogSize.x, FUITitleBar.cDefaultHeight);
		
		mDialogCollider.SetSize(Futile.Screen.Size);
		mDialogCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size);
		
		mDialog.DockInside(this, InnerDock.Center, dialogSize);
		mDialogBackground.DockInside(mDialog, InnerDock.Center, dialogSize);
		mTitleBar.Layout(titleSize);
		mTitleBar.DockInside(mDialog, InnerDock.Top, mTitleBar.Size, 0, -mTitleBar.ExteriorMargin);
		
		
		Vector2 headmasterSize = new Vector2(300, 666);
		mHeadmaster.DockInside(mDialog, InnerDock.Right, headmasterSize, 72, -24);
		mHeadmaster.ScaleX = -1;

		mResourceNode = new FResourceNode(Name + ".ResourceNode", true);
		
		// Width is half the dialog, 875. Height is 900 minus the title bar height, its margin and
		// the 200 card-button height.
		Vector2 cardCraftContainerSize = new Vector2(dialogSize.x * 0.5f, dialogSize.y - mTitleBar.Size.y - mTitleBar.ExteriorMargin - cCraftCardButtonHeight);
		Vector2 cardContentMargins = new Vector2(cardCraftContainerSize.x, randomCraftTypeButtonSize.y * 2);
		int backgroundXOffset = -22;
		
		//random craft node
		mRandomCraftNode.DockInside(mTitleBar, InnerDock.TopLeft, cardCraftContainerSize, 36, -(titleSize.y + 24));
		
		mRandomCraftBG.ExpandToFill(mRandomCraftNode, 0, 0);

		mRandomCraftInstructionsTitleLabel.DockInside(mRandomCraftNode, InnerDock.Top, cardCraftContainerSize.x, 100, 0, -12);
		mRandomCraftInstructionsDetailLabel.DockOutside(mRandomCraftInstructionsTitleLabel, OuterDock.Bottom, cardCraftContainerSize.x, 100, 0, 24);
		
		// The other four buttons chain to the right of this one with backgroundXOffset (-22)
		// applied to each step, so the row stays inside the random-craft panel.
		mButtonBasicCard.DockInside(mRandomCraftNode, InnerDock.Left, randomCraftTypeButtonSize, -6, 2);
		
		mButtonRareCard.DockOutside(mButtonBasicCard, OuterDock.Right, randomCraftTypeButtonSize, backgroundXOffset, 0);
		mButtonFantasticCard.DockOutside(mButtonRareCard, OuterDock.Right, randomCraftTypeButtonSize, backgroundXOffset, 0);
		mButtonEpicCard.DockOutside(mButtonFantasticCard, OuterDock.Right, randomCraftTypeButtonSize, backgroundXOffset, 0);
		mButtonLegendaryCard.DockOutside(mButtonEpicCard, OuterDock.Right, randomCraftTypeButtonSize, backgroundXOffset, 0);
		
		mRandomCraftStartButton.DockInside(mRandomCraftNode, InnerDock.Bottom, 300, 144, 0, 16);
		// Kept disabled here so a relayout cannot leave it enabled before RefreshCardCraftNode
		// rechecks materials.
		mRandomCraftStartButton.Enable(false);
		
		mRandomCraftSelectTypeDetailLabel.JustificationX = Sides.Right;
		mRandomCraftSelectTypeDetailLabel.DockOutside(mRandomCraftStartButton, OuterDock.Top, cardCraftContainerSize.x, 100, 0, 0);
		
		
		//in progress craft node
		Vector2 cardBusyContainerSize = new Vector2(1200, dialogSize.y - mTitleBar.Size.y - mTitleBar.ExteriorMargin - cCraftCardButtonHeight);
		// Square of 195 + 180 = 375 per side, larger than the selection buttons.
		Vector2 cardBusyIconSize = new Vector2(randomCraftTypeButtonSize.y + 180, randomCraftTypeButtonSize.y + 180);
		
		mInProgressCraftNode.DockInside(mTitleBar, InnerDock.TopLeft, cardBusyContainerSize, 136, -(titleSize.y + 24));
		
		mInProgressCraftBG.ExpandToFill(mInProgressCraftNode, 0, 0);

		mInProgressCraftTitleLabel.DockInside(mInProgressCraftNode, InnerDock.Top, 550, 128, 172, -48);
		mInProgressCraftDetailLabel.DockOutside(mInProgressCraftTitleLabel, OuterDock.Bottom, 750, 150, 0, -24);
		
		mInProgressCardIcon.DockOutside(mInProgressCraftDetailLabel, OuterDock.Top, cardBusyIconSize, 12, 0);
		// The icon and the vis card get the same dock and a -15 degree tilt, so whichever one is
		// parented appears in the same place.
		mInProgressCardIcon.SetRotation(-15);

		mInProgressVisCard.DockOutside(mInProgressCraftDetailLabel, OuterDock.Top, FVisCard.cSizeFullDetails, 12, 0);
		mInProgressVisCard.SetRotation(-15);
		mInProgressVisCard.Scale = 1;

		mInProgressFastForwardButton.DockOutside(mInProgressCraftDetailLabel, OuterDock.Bottom, 400, 96, 0, -24);
		
		//ink disenchant buttons
		Vector2 inkDisenchantContainerSize = new Vector2(950, 250);
		mInkDisenchantNode.DockInside(mDialog, InnerDock.Bottom, inkDisenchantContainerSize, 0, -6);
		
		mInkDisenchantLabel.DockInside(mInkDisenchantNode, InnerDock.Bottom, 650, cCraftCardButtonHeight, -400, 0);

		mInkDisenchantButton.SetTextExtents(new Vector2(300, 96), Vector2.zero);
		mInkDisenchantButton.DockOutside(mInkDisenchantLabel, OuterDock.Right, 332, 96, 24, 0);

		//card collection buttons
		Vector2 cardCollectionContainerSize = new Vector2(550, dialogSize.y - mTitleBar.Size.y - mTitleBar.ExteriorMargin - cCraftCardButtonHeight);
		// The x offset of -(300 - 36) = -264 keeps the collection panel clear of the headmaster
		// sprite docked on the right.
		mCardCollectionNode.DockInside(mTitleBar, InnerDock.TopRight, cardCollectionContainerSize, -(headmasterSize.x - 36), -(titleSize.y + 24));
		
		mCardCollectionBG.ExpandToFill(mCardCollectionNode, 0, 0);

		mCardCollectionTitleLabel.DockInside(mCardCollectionNode, InnerDock.Top, cardCollectionContainerSize.x, 100, 0, -12);
		mCardCollectionDetailLabel.DockOutside(mCardCollectionTitleLabel, OuterDock.Bottom, cardCollectionContainerSize.x, 180, 0, 24);
		
		mCardCollectionSprite.DockOutside(mCardCollectionDetailLabel, OuterDock.Bottom, 256, 256, 0, 48);
		
		mCardCollectionButton.DockInside(mCardCollectionNode, InnerDock.Bottom, 300, 96, 0, 16);


		MarkDirtyRecursive();

	}
		
	/// <summary>
	/// Records the station slot and caches whether it is empty. A negative slot, or no player meta,
	/// leaves mStationSlotEmpty false without asking the player data.
	/// </summary>
	public void SetSlot(int slot)
	{
		mStationSlot = slot;
		mStationSlotEmpty = false;
		if (FApp.PlayerMeta != null && mStationSlot >= 0)
		{
			mStationSlotEmpty = FApp.PlayerMeta.IsCraftingSlotEmpty(mStationSlot);
		}
	}

	/// <summary>
	/// Each subscription here must stay matched by a removal in HandleRemovedFromStage. The item
	/// list is rebuilt on every add. Each button's Data is set to Count just before its item is
	/// added, so after the two None items basic gets 2, rare 3, fantastic 4, epic 5 and legendary
	/// 6.
	/// </summary>
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		
		FPlayerMeta playerMeta = FApp.PlayerMeta;
		FCraftingManager craftingManager = FMeta.CraftingManager;

		if (playerMeta != null && craftingManager != null)
		{
			playerMeta.AddNewCardEvent(NewCardEvent);
			playerMeta.AddSealChangedEvent(UpdateCountEvent);
			playerMeta.AddGoldChangedEvent(UpdateResourcesEvent);
			playerMeta.AddGemsChangedEvent(UpdateResourcesEvent);
			
			mCraftingItems.Clear();
			mCraftingItems.Add(new FCraftingItem(CraftMode.CardNone , 0 ));
			mCraftingItems.Add(new FCraftingItem(CraftMode.InkNone, 0));
			
			mButtonBasicCard.Data = mCraftingItems.Count;
			mCraftingItems.Add(new FCraftingItem(CraftMode.CardBasic, cCraftingStationDBIDBasicCard ));
			
			mButtonRareCard.Data = mCraftingItems.Count;
			mCraftingItems.Add(new FCraftingItem(CraftMode.CardRare, cCraftingStationDBIDRareCard ));
			
			mButtonFantasticCard.Data = mCraftingItems.Count;
			mCraftingItems.Add(new FCraftingItem(CraftMode.CardFantastic, cCraftingStationDBIDFantasticCard ));
			
			mButtonEpicCard.Data = mCraftingItems.Count;
			mCraftingItems.Add(new FCraftingItem(CraftMode.CardEpic, cCraftingStationDBIDEpicCard ));
			
			mButtonLegendaryCard.Data = mCraftingItems.Count;
			mCraftingItems.Add(new FCraftingItem(CraftMode.CardLegendary, cCraftingStationDBIDLegendaryCard ));
			
			mCraftingItems.Add(new FCraftingItem(CraftMode.SpecificCardBasic, cCraftingStationDBIDSpecificBasicCard ));
			mCraftingItems.Add(new FCraftingItem(CraftMode.SpecificCardRare, cCraftingStationDBIDSpecificRareCard ));
			mCraftingItems.Add(new FCraftingItem(CraftMode.SpecificCardFantastic, cCraftingStationDBIDSpecificFantasticCard ));
			mCraftingItems.Add(new FCraftingItem(CraftMode.SpecificCardEpic, cCraftingStationDBIDSpecificEpicCard ));
			mCraftingItems.Add(new FCraftingItem(CraftMode.SpecificCardLegendary, cCraftingStationDBIDSpecificLegendaryCard ));
			
			// Resets to CardNone; the basic selection below then replaces it.
			mCurrentCraftingItem = mCraftingItems[ 0 ];
			
			playerMeta.AddInkChangedEvent(UpdateResourcesEvent);
		}
		
		// Shows this page's own resource bar and hides the blade's bar by setting its alpha to
		// zero. HandleRemovedFromStage restores it.
		if (mResourceNode != null && FApp.HUD.PageBlade != null && FApp.HUD.PageBlade.ResourceNode != null && FApp.PlayerMeta != null)
		{
			mResourceNode.SetParent(this);
			mResourceNode.ClearPosition();
			mResourceNode.DockInside(this, InnerDock.Top, FResourceNode.cResourceNodeSize, 0, 0);
			mResourceNode.Layout();
			FApp.HUD.PageBlade.ResourceNode.Alpha = 0.0f;
		}
		UpdateDisenchantButton();
		RefreshControls();

		// Selects basic by default. This runs after the first RefreshControls, so controls are
		// refreshed again with the new selection.
		HandleSelectCardType(mButtonBasicCard, default(FTouch));
		
		TransitionIn(mDialog);
		
		MarkDirtyRecursive();
	}
	
	/// <summary>
	/// Unsubscribes every handler added on stage entry, so events stop reaching the page once it is
	/// gone.
	/// </summary>
	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		
		if (FApp.PlayerMeta != null)
		{
			FApp.PlayerMeta.RemoveNewCardEvent(NewCardEvent);
			FApp.PlayerMeta.RemoveSealChangedEvent(UpdateCountEvent);
			FApp.PlayerMeta.RemoveGoldChangedEvent(UpdateResourcesEvent);
			FApp.PlayerMeta.RemoveGemsChangedEvent(UpdateResourcesEvent);
			FApp.PlayerMeta.RemoveInkChangedEvent(UpdateResourcesEvent);
		}
		if (mResourceNode != null && FApp.HUD.PageBlade != null && FApp.HUD.PageBlade.ResourceNode != null)
		{
			mResourceNode.Unparent();
			FApp.HUD.PageBlade.ResourceNode.Alpha = 1.0f;
		}
	}
	
	/// <summary>
	/// Refreshing every frame lets the panels follow a craft that starts, finishes or is collected
	/// elsewhere.
	/// </summary>
	protected override void HandleUpdate()
	{
		base.HandleUpdate();
		RefreshControls();
	}
	/// <summary>
	/// Used by the tutorial flow to preselect rare without a real touch.
	/// </summary>
	public void SelectRareCardType()
	{
		HandleSelectCardType(mButtonRareCard, default(FTouch));
	}
	/// <summary>
	/// Data holds an index into mCraftingItems. Larger values fall back to the CardNone item,
	/// disable Start and hide the highlight. RefreshControls may still override the choice while a
	/// station is busy.
	/// </summary>
	protected void HandleSelectCardType(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		if (button.Data <= mCraftingItems.Count)
		{
            mCurrentCraftingItem = mCraftingItems[button.Data];
			SetRandomCraftCardHighlight(button);
		}
		else
		{
            mCurrentCraftingItem = mCraftingItems[0];
			mRandomCraftStartButton.Enable(false);
			mSelectedTypeBackground.Visible = false;
		}
		
		RefreshControls();
		MarkDirtyRecursive();
	}
	
	/// <summary>
	/// Closes this dialog and sends the blade to the card collection selector in directed crafting
	/// mode, where specific cards are crafted.
	/// </summary>
	private void HandleCardCollectionButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		CloseDialog();
		FApp.HUD.PageBlade.SetNextMode(FPageBlade.Modes.CardCollection, "Selector");
		FApp.HUD.PageCollectionSelector.SetupDirectedCraftingFlow();
	}
	
	/// <summary>
	/// Reparents the single shared highlight under the chosen button. MoveToBottom keeps it behind
	/// the button art, and its width of 195 - 14 = 181 keeps it slightly narrower than the button.
	/// </summary>
	private void SetRandomCraftCardHighlight (FUIButton button)
	{
		mSelectedTypeBackground.Visible = true;
		
		if (mSelectedTypeBackground.HasParent)
		{
			mSelectedTypeBackground.Unparent();
		}
		
		mSelectedTypeBackground.SetParent(button);
		mSelectedTypeBackground.MoveToBottom();
		mSelectedTypeBackground.DockInside(button, InnerDock.Center, randomCraftTypeButtonSize.x - 14, randomCraftTypeButtonSize.y);
	}

	/// <summary>
	/// The press is dropped when TryConcernBlock reports true. Otherwise the conversion is
	/// requested and the button is disabled at once so it cannot be sent again.
	/// UpdateDisenchantButton re-enables it later when new cards arrive or the page is shown again.
	/// </summary>
	protected void HandleDisenchantButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		FPlayerMeta playerMeta = FApp.PlayerMeta;
		if (playerMeta == null)
		{
			return;
		}

        if(FApp.MetaManager.TryConcernBlock())
        {
            return;
        }

		bool cardsToDust = playerMeta.HasCardsToDust();
		if (cardsToDust)
		{
			FApp.MetaManager.CallConvertExtraCards(HandleConvertCardsResult);
			DisableDisenchantButton();
		}
		else
		{
			FApp.HUD.OpenOkDialog(FLoc.GetString("Crafting.Disenchant.NothingToDE.Title"), FLoc.GetString("Crafting.Disenchant.NothingToDE.Body"));
		}
	}

	/// <summary>
	/// Lets the shared crafting helper handle the result, then refreshes this page's resource bar,
	/// since conversion changes the ink count.
	/// </summary>
	private void HandleConvertCardsResult(FMetaCommand command, FMetaCommandResult result)
	{
		FCraftingHelper.HandleConvertCardsResult(command, result);
		if(mResourceNode != null)
		{
			mResourceNode.UpdateValues();
		}
	}

	/// <summary>
	/// Returns the first item, in list order, whose station is crafting or has finished. Random
	/// rarities come before the specific ones. Items without a station are skipped, and null means
	/// nothing is in progress.
	/// </summary>
	public FCraftingItem FindActiveCraftingItem()
	{
		int count = mCraftingItems.Count;
		for (int i = 0; i < count; ++i)
		{
			var craftingItem = mCraftingItems[i];
			if (craftingItem == null)
			{
				continue;
			}
			var station = craftingItem.CraftingStation;
			if(station == null)
			{
				continue;
			}
			if (station.Complete || station.IsCrafting)
			{
				return craftingItem;
			}
		}
		return null;
	}

	/// <summary>
	/// Chooses which panels are shown. An active craft overrides the player's selection. For card
	/// modes, CardNone or a usable station with neither a recipe nor an egg shows the random-craft
	/// and collection panels. A usable station that still holds a recipe or egg, or a station that
	/// is not usable, shows the in-progress panel. Ink modes change no panels.
	/// </summary>
	public void RefreshControls()
	{
		if (FApp.PlayerMeta == null)
		{
			return;
		}
		
		FCraftingItem busyCraftingItem = FindActiveCraftingItem();
		if (busyCraftingItem != null)
		{
			mCurrentCraftingItem = busyCraftingItem;
		}
		
		if (mCurrentCraftingItem == null)
		{
			mCurrentCraftingItem = mCraftingItems[ 0 ];
		}
		
		if (mCurrentCraftingItem == null)
		{
			return;
		}
		
		FProtoRecipe protoRecipe = mCurrentCraftingItem.ProtoRecipe;
		// Items without a recipe stop here, so the resource bar and teaching collider are not
		// updated on this pass.
		if (protoRecipe == null)
		{
			return;
		}

		var complete = mCurrentCraftingItem.IsComplete;
		var busy = mCurrentCraftingItem.IsCrafting;
		var usable = mCurrentCraftingItem.ReadyToUse;
		var itemCard = mCurrentCraftingItem.IsItemCard();
		
		if (itemCard)
		{
			if (mCurrentCraftingItem.Mode == CraftMode.CardNone )
			{
				
				if (!mRandomCraftNode.HasParent)
				{
					mRandomCraftNode.SetParent(mDialog);
				}
				
				if (!mCardCollectionNode.HasParent)
				{
					mCardCollectionNode.SetParent(mDialog);
				}
				
				mInProgressCraftNode.Unparent();
				
				RefreshCardCraftNode();
			}
			else if (usable)
			{
                if (mCurrentCraftingItem.CraftingStation.RecipeDBID <= 0 && mCurrentCraftingItem.CraftingStation.EggDBID <= 0)
                {
                    if (!mRandomCraftNode.HasParent)
                    {
                        mRandomCraftNode.SetParent(mDialog);
                    }

                    if (!mCardCollectionNode.HasParent)
                    {
                        mCardCollectionNode.SetParent(mDialog);
                    }

                    mInProgressCraftNode.Unparent();

                    RefreshCardCraftNode();
                }
                else
                {
                    mRandomCraftNode.Unparent();
                    mCardCollectionNode.Unparent();

                    if (!mInProgressCraftNode.HasParent)
                    {
                        mInProgressCraftNode.SetParent(mDialog);
                    }

                    RefreshCardBusyContainer();
                }
			}
			else
			{
				mRandomCraftNode.Unparent();
				mCardCollectionNode.Unparent();
				
				if (!mInProgressCraftNode.HasParent)
				{
					mInProgressCraftNode.SetParent(mDialog);
				}
				
				RefreshCardBusyContainer();
			}
		}

		if(mResourceNode != null)
		{
			mResourceNode.UpdateValues();
		}

		// Panels are reparented above, which can stack them over the tutorial's collider. Moving
		// the collider back to the top keeps tutorial input working.
		if (mIsTeaching && mTeachCollider != null)
        {
            mTeachCollider.MoveToTop();
        }
	}
	
	/// <summary>
	/// Builds the cost line under the Start button: the recipe's ingredient text, then, when an egg
	/// exists, a clock image tag and its hatch time. The spacing is added only when there is
	/// ingredient text to separate.
	/// </summary>
	protected string GetCraftingItemCostString()
	{
		if (mCurrentCraftingItem == null )
		{
			return string.Empty;
		}
		
		FProtoRecipe recipe = mCurrentCraftingItem.ProtoRecipe;
		if (recipe == null)
		{
			return string.Empty;
		}
		
		string returnText = recipe.GetCraftingItemCostString();
		
		FProtoEgg egg = mCurrentCraftingItem.ProtoEgg;
		if (egg != null)
		{
			string durationString = FGameUtil.LocalizedTimeIntervalToShortString(egg.HatchTimeInSeconds, 2, false, 1, 1, 1, 2, 1);
			if (returnText.Length > 0)
			{
				returnText += FProtoRecipe.cIngredientSpacing;
			}
			returnText += string.Format( "<image name='Clock.64.png'/> {0}", durationString );
		}
		
		return returnText;
	}

	/// <summary>
	/// Needs a station, recipe and egg on the current item. Only the five random rarity modes get a
	/// label; any other mode returns and leaves the button text as it was. The Start button is
	/// enabled only while the player has the recipe's materials.
	/// </summary>
	protected void RefreshCardCraftNode()
	{
		if (mCurrentCraftingItem == null)
		{
			return;
		}

		FCraftingStation station = mCurrentCraftingItem.CraftingStation;
		if (station == null)
		{
			return;
		}
		
		FProtoRecipe protoRecipe = mCurrentCraftingItem.ProtoRecipe;
		if(protoRecipe == null)
		{
			return;
		}
		
		FProtoEgg protoEgg = mCurrentCraftingItem.ProtoEgg;
		if (protoEgg == null)
		{
			return;
		}
		
		mSelectedTypeBackground.Visible = true;
		
		string craftString = string.Empty;
		switch(mCurrentCraftingItem.Mode)
		{
			case CraftMode.CardRare:
				craftString = FLoc.GetString("Crafting.CraftRareCard");
				break;
			
			case CraftMode.CardFantastic:
				craftString = FLoc.GetString("Crafting.CraftFantasticCard");
				break;
			
			case CraftMode.CardEpic:
				craftString = FLoc.GetString("Crafting.CraftEpicCard");
				break;
			
			case CraftMode.CardLegendary:
				craftString = FLoc.GetString("Crafting.CraftLegendaryCard");
				break;
			
			case CraftMode.CardBasic:
				craftString = FLoc.GetString("Crafting.CraftBasicCard");
				break;
			
			default:
				return;
		}
		
		mRandomCraftStartButton.SetText(string.Format("{0}\n{1}", craftString, GetCraftingItemCostString()));
		mRandomCraftStartButton.Enable(FApp.PlayerMeta.HasMaterialsForRecipe(protoRecipe));
	}

	/// <summary>
	/// Reads timing from the first active station the player has, not from the current item's
	/// station. The time left is the ceiling of the seconds until EndTime, clamped to 0 through the
	/// egg's hatch time. For example, 90.2 seconds left shows as 91, and a time already past shows
	/// as 0.
	/// </summary>
	protected void RefreshCardBusyContainer()
	{
		if (mCurrentCraftingItem == null)
		{
			return;
		}
		
		FCraftingStation station = FApp.PlayerMeta.GetActiveCraftingStations().FirstOrDefault();
		if (station == null)
		{
			return;
		}

		FProtoEgg protoEgg = FMeta.CraftingManager.GetProtoEggByDBID(station.EggDBID);
		if (protoEgg == null)
		{
			return;
		}

		int timeLeftInSeconds = Mathf.Clamp(Mathf.CeilToInt((float)(station.EndTime - FApp.UtcNow).TotalSeconds), 0, protoEgg.HatchTimeInSeconds);
		string durationString = FGameUtil.LocalizedTimeIntervalToShortString(timeLeftInSeconds, 2, false, 1, 1, 1, 2, 1);
		
		FSimProtoCard simProtoCard = station.GetProtoCard();
		// A known card is shown in full, named in the detail text and colored by its rarity.
		if (simProtoCard != null)
		{
			FSimProtoCardRarity rarity = FSimProtoCardManager.GetCardRarity(simProtoCard.Rarity);
			if (rarity == null)
			{
				return;
			}
			
			mInProgressCardIcon.Unparent();
			
			mInProgressVisCard.SetParent(mInProgressCraftNode);
			mInProgressVisCard.SetSimProtoCard(null, simProtoCard);
			mInProgressCraftDetailLabel.Text = FLoc.Format("Crafting.InProgress.Detail", rarity.ColorString, FLocUtil.VisibleName(simProtoCard), durationString);
		}
		else
		{
			// Without a card, the rarity index is the mode's integer value minus one. The name
			// text comes from the key "Crafting.InProgress." plus the mode name, for example
			// "Crafting.InProgress.CardRare".
			FSimProtoCardRarity rarity = FSimProtoCardManager.GetCardRarity((int)mCurrentCraftingItem.Mode - 1);
			if (rarity == null)
			{
				return;
			}
			
			mInProgressVisCard.Unparent();
			
			mInProgressCardIcon.SetParent(mInProgressCraftNode);
			mInProgressCraftDetailLabel.Text = FLoc.Format("Crafting.InProgress.Detail", rarity.ColorString, FLoc.GetString("Crafting.InProgress." + mCurrentCraftingItem.Mode), durationString);
			
			switch (mCurrentCraftingItem.Mode)
			{
				case CraftMode.CardRare:
					mInProgressCardIcon.SetSprite(cRareCardIcon);
					break;
				case CraftMode.CardFantastic:
					mInProgressCardIcon.SetSprite(cFantasticCardIcon);
					break;
				case CraftMode.CardEpic:
					mInProgressCardIcon.SetSprite(cEpicCardIcon);
					break;
				case CraftMode.CardLegendary:
					mInProgressCardIcon.SetSprite(cLegendaryCardIcon);
					break;
				case CraftMode.CardBasic:
					mInProgressCardIcon.SetSprite(cBasicCardIcon);
					break;
			}
		}
			
		// The final argument is false here, while the confirmed purchase in
		// HandleCraftCardBusyButton passes true.
		int gemCost = station.GetCraftingFastForwardGemCost(FApp.PlayerMeta, timeLeftInSeconds, false);
		string gemLabel = FLoc.Format("Crafting.FinishNowButton", gemCost);
		
		mInProgressFastForwardButton.SetText(gemLabel);
	}

	/// <summary>
	/// The craft sound plays before any check. A craft is refused while any station is crafting or
	/// complete. The station's GUID and a null card are passed on, so HandleRecipeButtonPress
	/// rejects specific-card recipes coming from this path.
	/// </summary>
	protected void HandleCraftCardBeginButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UI.Card.Craft");
		
		FPlayerMeta playerMeta = FApp.PlayerMeta;
		if (playerMeta == null)
		{
			return;
		}
		
		if (mCurrentCraftingItem == null)
		{
			return;
		}
		
		FCraftingStation craftingStation = mCurrentCraftingItem.CraftingStation;
		if(craftingStation == null)
		{
			return;
		}
		
		if (!craftingStation.ReadyToUse)
		{
			return;
		}
		
		FProtoRecipe protoRecipe = mCurrentCraftingItem.ProtoRecipe;
		if(protoRecipe == null)
		{
			return;
		}
		
		FCraftingItem busyCraftingItem = FindActiveCraftingItem();
		if (busyCraftingItem != null)
		{
			return;
		}
		
		bool HasMaterialsForRecipe = playerMeta.HasMaterialsForRecipe(protoRecipe);
		if (HasMaterialsForRecipe)
		{
			HandleRecipeButtonPress(craftingStation.StationGUID, protoRecipe, null);
			RefreshControls();
		}
		else
		{
			FApp.HUD.OpenOkDialog(FLoc.GetString("CraftingStation.NotEnoughMaterials.Title"), FLoc.GetString("CraftingStation.NotEnoughMaterials.Details"));
		}
	}

	/// <summary>
	/// The seconds to skip are fixed when the button is pressed and captured by the callback. The
	/// gem cost is recomputed when the player confirms. If the player cannot afford it, a prompt
	/// offers the gem store instead.
	/// </summary>
	protected void HandleCraftCardBusyButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		if (mCurrentCraftingItem == null)
		{
			return;
		}
		
		FCraftingStation craftingStation = mCurrentCraftingItem.CraftingStation;
		if(craftingStation == null)
		{
			return;
		}
		
		FPlayerMeta playerMeta = FApp.PlayerMeta;
		if (playerMeta == null)
		{
			return;
		}
		
		FProtoEgg protoEgg = mCurrentCraftingItem.ProtoEgg;
		if(protoEgg == null)
		{
			return;
		}

		int ffSeconds = Mathf.Clamp(Mathf.CeilToInt((float)(craftingStation.EndTime - FApp.UtcNow).TotalSeconds), 0, protoEgg.HatchTimeInSeconds);
		System.Action yesCallback = delegate()
		{
			CloseDialog();
			
			int gemCost = craftingStation.GetCraftingFastForwardGemCost(playerMeta, ffSeconds, true);
			if (playerMeta.Gems >= gemCost)
			{
                FApp.MetaManager.CallCraftingFastForward(craftingStation.StationGUID, ffSeconds, FCraftingHelper.FastForwardComplete );
			}
			else
			{
				System.Action yesGemCallback = delegate()
				{
					FApp.HUD.PageBlade.GoToBuyGemsPage();
				};
				FApp.HUD.OpenYesNoDialog(FLoc.GetString("CraftingStation.NotEnoughGems"),
				                         FLoc.GetString("CraftingStation.GoToStorePrompt"),
				                         FLoc.GetString("YesButton"), yesGemCallback, FLoc.GetString("NoButton"), null, yesGemCallback,
				                         null, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button1);
			}
		};
		// During a tutorial on either page the confirmation dialog is skipped and the purchase
		// runs at once.
		if (FApp.HUD.PageDeckBuilder.IsTeaching || FApp.HUD.PageCrafting.IsTeaching)
		{
			yesCallback();
		}
		else
		{
			FApp.HUD.OpenCraftingFFDialog(
				FLoc.GetString("CraftingStation.FinishNowTitle"),
				string.Empty,
				FLoc.GetString("YesButton"), yesCallback, FLoc.GetString("CancelButton"), null, null, null, craftingStation.StationGUID,
				FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button1
				);
		}
	}
	
	/// <summary>
	/// Every close path goes through here, so the close sound plays and the dialog animates out
	/// each time.
	/// </summary>
	protected void CloseDialog()
	{
		FApp.SoundManager.PlaySoundSet("UIButtonClose");
		TransitionOut(mDialog);
	}
	protected void HandleDeselect()
	{
	}
	
	/// <summary>
	/// Relays out the page, which also creates a new resource node.
	/// </summary>
	public override void Refresh()
	{
		base.Refresh();
		LayoutPage();
	}
	
	/// <summary>
	/// Adapts the parameterless gold, gems and ink change events to UpdateCountEvent's two-argument
	/// form.
	/// </summary>
	public void UpdateResourcesEvent()
	{
		UpdateCountEvent(0, 0);
	}
	
	public void UpdateCountEvent(int dbid, int count)
	{
	}

	/// <summary>
	/// New cards can create duplicates that can be dusted, so the disenchant state is checked
	/// again.
	/// </summary>
	public void NewCardEvent(int dbid, int quantity)
	{
		UpdateDisenchantButton();
	}

	/// <summary>
	/// Enables the button only when player meta exists and has cards to dust; otherwise it is
	/// greyed out.
	/// </summary>
	protected void UpdateDisenchantButton()
	{
		FPlayerMeta playerMeta = FApp.PlayerMeta;
		
		if (playerMeta != null && playerMeta.HasCardsToDust())
		{
			EnableDisenchantButton();
		}
		else
		{
			DisableDisenchantButton();
		}
	}

	/// <summary>
	/// The colour changes even without player meta. The text depends on the count: 0 uses the None
	/// key, 1 the singular format, and any other count the plural format, for example "Plural" with
	/// 3.
	/// </summary>
	protected void EnableDisenchantButton()
	{
		mInkDisenchantButton.Color = Color.white;
		FPlayerMeta playerMeta = FApp.PlayerMeta;
		if (playerMeta != null)
		{
			string text;
			int DEquantity = playerMeta.NumCardsToDust();

			if (DEquantity == 0)
			{
				text = FLoc.GetString("Crafting.DisenchantButton.None");
			}
			else if (DEquantity == 1)
			{
				text = FLoc.Format("Crafting.DisenchantButton.Singular", DEquantity);
			}
			else
			{
				text = FLoc.Format("Crafting.DisenchantButton.Plural", DEquantity);
			}
			
			mInkDisenchantButton.SetText(text);
			mInkDisenchantButton.Enable();
			mInkDisenchantLabel.Text = FLoc.GetString("Crafting.DisenchantCards");
		}
    }

	protected void DisableDisenchantButton()
	{
		mInkDisenchantButton.Color = Color.grey;
		FPlayerMeta playerMeta = FApp.PlayerMeta;
		if (playerMeta != null)
		{
			mInkDisenchantButton.SetText(FLoc.GetString("Crafting.DisenchantButton.None"));
			mInkDisenchantButton.Enable(false);
			mInkDisenchantLabel.Text = FLoc.GetString("Crafting.DisenchantNoCards");
		}
	}
	
	/// <summary>
	/// Escape closes the dialog and consumes the input; every other input falls through and returns
	/// false.
	/// </summary>
	public override bool HandleInput()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			CloseDialog();
			return true;
		}
		
		if (FApp.HUD.IsAltDown)
		{
			return false;
		}

		return false;
	}
	
	/// <summary>
	/// Shared entry for starting a craft; the card is null for random crafts. A specific-card
	/// recipe needs a deck-usable card whose Rarity + 1 equals the recipe's SpecificRarity, so a
	/// card of rarity 1 matches SpecificRarity 2. An empty GUID picks any open station for the
	/// recipe's name.
	/// </summary>
	public static void HandleRecipeButtonPress(string stationGUID, FProtoRecipe recipe, FSimProtoCard card)
	{
		if (FApp.PlayerMeta == null)
		{
			return;
		}
		
		if (recipe == null)
		{
			return;
		}
		
		if (recipe.SpecificCard && (card == null || !card.UseableInPlayerDecks || (card.Rarity + 1) != recipe.SpecificRarity))
		{
			return;
		}
		
		FCraftingStation station = null;
		if (string.IsNullOrEmpty(stationGUID))
		{
			station = FApp.PlayerMeta.GetOpenCraftingStationForRecipe(recipe.Name);
		}
		else
		{
			station = FApp.PlayerMeta.GetCraftingStation(stationGUID);
		}
		if (station == null)
		{
			return;
		}
        if(FApp.MetaManager.TryConcernBlock())
        {
            return;
        }
		
        // On success, special rewards are cleared and the collect request is queued for the end of
        // the frame, after this callback returns, so the crafted card is claimed straight away. On
        // failure, only the error detail is logged.
        FApp.MetaManager.CallCraftingStart(station.StationGUID, (int)recipe.DBID, -1, card == null ? -1 : card.DBID, 0, delegate(FMetaCommand returnedCommand, FMetaCommandResult result)
		{
			if (result.WasSuccessful())
			{
				FConsoleCore.Output("Recipe Crafted");
				FApp.PlayerMeta.SpecialRewards.Clear();
				
				FGameUtil.ExecuteAtEndOfFrame( delegate() {
		          FApp.MetaManager.CallCraftingCollect(station.StationGUID, FCraftingHelper.HandleRecipeCollectResult);	
				});
			}
			else 
			{
				FConsoleCore.Error(result.Detail);
			}
		});
	}


	// public presentation methods
	public override void BeginTeaching(string module, System.Action completeAction = null)
	{
		// A second call while teaching is ignored. If the CraftingAnnounce setup fails, teaching
		// completes at once and completeAction still runs, but the base flow never starts.
		if (mIsTeaching) return;

		if (module == "CraftingAnnounce")
		{
			module = "CraftingAnnounce";
			if (!SetupCraftingAnnounceFlow())
			{
				CompleteTeaching();
                if (completeAction != null)
                {
                    completeAction();
                }
				return;
			}
		}

		base.BeginTeaching(module, completeAction);
	}

	/// <summary>
	/// Queues the whole tutorial and returns false only when the HUD or blade is missing. Steps
	/// added inside a method call are queued when that call runs, so they look up buttons that
	/// exist at that moment. The flow grants 25 ink, teaches the Start click, grants 30 gems,
	/// teaches the finish-now click, and then restores the page.
	/// </summary>
	private bool SetupCraftingAnnounceFlow()
	{
		if (FApp.HUD == null || FApp.HUD.PageBlade == null) //shouldn't happen, but better to be safe
		{
			return false;
		}
		
		// Hidden for the length of the tutorial; the last queued step shows it again.
		mTitleBar.CloseButton.Visible = false;//front load and check for invalid flows before we start.
		
		string dialogueTitleString = FLoc.GetString("FlowProgress.RandomCrafting.Title");
		
		SelectRareCardType();
		
		AddTeachDialogue(FPageBlade.cTeachAvatar,
		                 dialogueTitleString,
		                 FLoc.GetString("FlowProgress.RandomCrafting.Teach002"),
		                 placement: InnerDock.Right, offsetX: -300).DimValues = new TeachingDimValues(true);
		AddTeachDialogue(FPageBlade.cTeachAvatar,
		                 dialogueTitleString,
		                 FLoc.GetString("FlowProgress.RandomCrafting.Teach003"),
		                 placement: InnerDock.Right, offsetX: -300, buttonText: FLoc.GetString("FlowProgress.RandomCrafting.CollectButton")).DimValues = new TeachingDimValues(true);
		AddTeachMethodCall(() =>
		{
			FApp.MetaManager.CallCollectTeachingResource(ResourceType.Ink, 25, HandleClaimTeachingResourceResult);
			RefreshCardCraftNode();
		});
		
		// Lets the ink grant's reward page play out before the next step looks up the Start
		// button.
		AddTeachDelay(3.2f);
		AddTeachMethodCall(() =>
		{
			FUIButton createButton = GetStartCraftButton();
			if (createButton != null)
			{
				AddTeachDialogueNonModal(FPageBlade.cTeachAvatar,
				                         dialogueTitleString,
				                         FLoc.GetString("FlowProgress.RandomCrafting.Teach004"),
				                         placement: InnerDock.Right, offsetX: -300);
				AddTeachClick(createButton, createButton.Collider);
				AddTeachDialogueClose();
			}
		});
		
		AddTeachMethodCall(() =>
		{
			AddTeachDialogue(FPageBlade.cTeachAvatar,
			                 dialogueTitleString,
			                 FLoc.GetString("FlowProgress.RandomCrafting.Teach005"),
			                 placement: InnerDock.Right, offsetX: -300, buttonText: FLoc.GetString("FlowProgress.RandomCrafting.CollectButton")).DimValues = new TeachingDimValues(true);
			AddTeachMethodCall(() =>
			{
				FApp.MetaManager.CallCollectTeachingResource(ResourceType.Gems, 30, HandleClaimTeachingResourceResult);
				RefreshCardBusyContainer();
			});
			AddTeachDelay(3.2f);
		});
		AddTeachMethodCall(() =>
		{
			FUIButton finishButton = FApp.HUD.PageCrafting.GetFinishNowButton();
			if (finishButton != null)
			{
				// Marks the flow as done on the server before the final click, and only when the
				// finish-now button exists.
				FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.CraftingAnnounce, null);
				AddTeachDialogueNonModal(FPageBlade.cTeachAvatar, dialogueTitleString,
				                         FLoc.GetString("FlowProgress.RandomCrafting.Teach006"),
				                         placement: InnerDock.Right, offsetX: -300);
				AddTeachClick(finishButton, finishButton.Collider);
				AddTeachDialogueClose();
				AddTeachDelay(1.5f);
			}
			AddTeachMethodCall(() =>
			{
				MakeHeadmasterVisible();
				mTitleBar.CloseButton.Visible = true;
				FApp.MetaManager.CallResetNumNewCards();	
			});
		});
		
		return true;
	}

	/// <summary>
	/// On a successful claim, shows the granted resource on the quick rewards page; failures are
	/// ignored.
	/// </summary>
	protected void HandleClaimTeachingResourceResult(FMetaCommand command, FMetaCommandResult result)
	{
		var lResult = result as FMetaCommandClaimTeachingResourceResult;
		if (lResult != null && lResult.Validity == FMetaCommandValidity.Success)
		{
			List<FMetaChange> rewardChanges = new List<FMetaChange>();
			rewardChanges.Add(new FMetaChangeResource(MetaChangeVerb.Earn, lResult.Type, lResult.Quantity));
			FApp.HUD.PageQuickRewards.AddRewards(rewardChanges);
			FApp.HUD.PushPage(FApp.HUD.PageQuickRewards, doTransition: true);
		}
	}

	internal void MakeHeadmasterInvisible()
	{
		mHeadmaster.Visible = false;
	}

	internal void MakeHeadmasterVisible()
	{
		mHeadmaster.Visible = true;
	}

	/// <summary>
	/// These accessors expose internal widgets so tutorial flows can target them, for example
	/// through FApp.HUD.PageCrafting.
	/// </summary>
	internal FUIButton GetStartCraftButton()
	{
		return mRandomCraftStartButton;
	}

	internal FUIButton GetFinishNowButton()
	{
		return mInProgressFastForwardButton;
	}

    internal FNode GetRandomCraftNode()
    {
        return mRandomCraftNode;
    }

    internal FNode GetCardCollectionNode()
    {
        return mCardCollectionNode;
    }
}
