/*
 * Runs the card collection page: a left panel with a paginated grid of card entries, and a right
 * panel with details for the selected card. SetFaction or SetAllCards rebuilds mCollectionEntries
 * from the proto card managers, keeping only cards that pass the shared card filter menu.
 * SortCollection then pushes those entries into the scroll grid in display order. Pressing an
 * entry calls SetSelected, which fills the right panel with the card view, ownership pips, reward
 * card progress, and the direct buy and vanity buttons. Card add/remove events and reward
 * collection only set mCollectionDirty; HandleUpdate does the refresh and reapplies the selection
 * on its next pass.
 */
using System;

using System.Collections.Generic;
using UnityEngine;
using TangoMeta;
using System.Linq;
using TangoMetaShared;
using Assets.Scripts;
using TangoSim;
using Facepunch.Steamworks;

public class FPageCollection : FPageGameMode 
{
  /// <summary>
  /// Builds the whole node tree once; later code only re-lays it out and swaps content. Widgets
  /// parented to mCollectionNode make up the left panel and widgets under mSelectionNode the right;
  /// sizes and positions are set in LayoutPage, not here.
  /// </summary>
  public FPageCollection(string name) : base(name, true)
  {
    // Setup nodes
    // of each page:
    // Left side contains the entire menu
    // Right side contains detail/selection info
    mCollectionNode = new FNode("CollectionNode");
    mCollectionNode.SetParent(mContents);

    mCollectionBackground = new FSlicedSprite(Name + ".CollectionBG", "DialogBackground003.png");
    mCollectionBackground.SetParent(mCollectionNode);

    mSelectionNode = new FNode("SelectionNode");
    mSelectionNode.SetParent(mContents);

    mSelectionBackground = new FSlicedSprite(Name + ".SelectionBG", "DialogBackground003.png");
    mSelectionBackground.SetParent(mSelectionNode);

    mCallToActionText = new FLabel(Name + ".CallToActionText", "DefaultStyleLight", FLoc.GetString("CardCollection.CTA"), 48, true, true);
    mCallToActionText.SetParent(mSelectionNode);
    mCallToActionText.Wrap = true;
    mCallToActionText.JustificationY = FNode.Sides.Bottom;
    mCallToActionText.Color = FColorNames.Get("UIBody");

    mPageIndicator = new FLabel("DefaultStyleLight", string.Empty, 32.0f, false, true);
    mPageIndicator.SetParent(mCollectionNode);

    mTitleBar = new FUITitleBar(Name + ".TitleBar");
    mTitleBar.SetCloseButton(HandleBackButton);
    mTitleBar.SetCloseButtonAsBack();
    mTitleBar.SetParent(mCollectionNode);

    mTitleLabel = new FLabel("DefaultStyle", FLoc.GetString("CardCollection.Page.Title.Generic"), 48.0f, false);
    mTitleLabel.SetParent(mCollectionNode);
    mTitleLabel.JustificationX = FNode.Sides.Left;

    mFilterButton = new FUIButton(this.Name + "FilterButton");
    mFilterButton.SetBackground("SpindleButtonFilter.png");
    mFilterButton.AddHandleRelease(HandleButtonFilter);
    mFilterButton.SetParent(mCollectionNode);

    mFilterButton.ClearTooltip();
    mFilterButton.AddSmartTooltipLine("CardFilterButton.Rollover.Title");
    mFilterButton.AddSmartTooltipLine("CardFilterButton.Rollover.Details");

    mFilterButton.TooltipDock = OuterDock.TopLeft;

    // Parented here, but HandleUpdate detaches it whenever no filter is active and reattaches it
    // under the filter button when one is.
    mFilterButtonHighlightFX = new FGameObjectNode(cFilterButtonHighlightFX);
    mFilterButtonHighlightFX.SetParent(mFilterButton);

    mProgressBar = new FUIProgressBar(this.Name + ".CollectionProgress", "ProgressBack2.png", "Progress2.png", "Progress2.png");
    mProgressBar.SetBackgroundColor(FUI.Colors.UITitle);
    mProgressBar.DefaultForegroundColor = FUI.Colors.UITitle;
    mProgressBar.DefaultMidgroundColor = FUI.Colors.White;
    mProgressBar.SetParent(mCollectionNode);

    mProgressLabel = new FLabel(this.Name + ".ProgressLabel", "DefaultStyleStroke", string.Empty, 48, true, true);
    mProgressLabel.SetParent(mCollectionNode);
    mProgressLabel.Justify(FNode.Sides.Top, FNode.Sides.Bottom);
    mProgressLabel.Color = FUI.Colors.White;

    mDeckIcon = new FSprite(this.Name + ".DeckIcon", "DeckCouncil.png");
    mDeckIcon.SetParent(mCollectionNode);

    mNoCardsFromFilterError = new FLabel("DefaultStyle", FLoc.GetString("CardFilterMenu.NoCardsReturned"), 48, true, true);
    mNoCardsFromFilterError.SetParent(mCollectionNode);
    mNoCardsFromFilterError.Wrap = true;
    mNoCardsFromFilterError.Color = FColorNames.Get("UIBody");

    // The grid is horizontal and paginated; ScrolledEvent calls SyncCommandBar so the arrow
    // buttons and the page label follow user scrolling as well as the button-driven paging.
    mList = new FUIScrollListGrid(Name + ".List", FUIScrollListGrid.Orientations.Horizontal, false);
    mList.ItemMargin = Vector2.zero;
    mList.Paginated = true;
    mList.ScrolledEvent += SyncCommandBar;
    mList.DefaultAnimationSpeed = 3500.0f;
    mList.SetParent(mCollectionNode);
    mList.Collider.PassThrough = true;
    // Clipping is widened upward and narrowed downward so entries can draw a little past the
    // grid's top edge while the bottom stays clipped.
    mList.ClipToExtents = true;
    mList.ExtendClippingMarginTop = 40.0f;
    mList.ExtendClippingMarginBottom = -40.0f;
    mList.ExtendClippingMarginLeft = -10.0f;
    mList.ExtendClippingMarginRight = 10.0f;

    mListLeftButton = new FUIButton(this.Name + ".ListLeftButton");
    mListLeftButton.SetBackground("DialogWoodArrow.png");
    mListLeftButton.AddHandleRelease(HandleButtonListLeft);
    mListLeftButton.ColliderScale = new Vector2(1.5f, 1.5f);
    mListLeftButton.SetParent(mCollectionNode);

    mListRightButton = new FUIButton(this.Name + ".ListRightButton");
    mListRightButton.SetBackground("DialogWoodArrow.png");
    // The right arrow reuses the left arrow sprite mirrored; the normal and pressed scales are
    // negative too, so the press animation keeps the flip instead of snapping back to a
    // left-pointing arrow.
    mListRightButton.ScaleX = -1.0f;
    mListRightButton.ScaleNormal = new Vector2(-1.0f, 1.0f);
    mListRightButton.ScalePressed = new Vector2(-0.95f, 0.95f);
    mListRightButton.ColliderScale = new Vector2(1.5f, 1.5f);
    mListRightButton.AddHandleRelease(HandleButtonListRight);
    mListRightButton.SetParent(mCollectionNode);

    mButtonStack = new FNodeStack(Name + ".ButtonStack", FNodeStack.Modes.Bottom, 0);
    mButtonStack.SetParent(mSelectionNode);

    // These selection effects are not parented yet; SetSelected attaches at most one of them under
    // the selected entry and detaches all of them first.
    mSelectedSummonCardFX = new FGameObjectNode(FPageCollection.cSelectionSummonFX);
    mSelectedSpellCardFX = new FGameObjectNode(FPageCollection.cSelectionSpellFX);
    mSelectedGearCardFX = new FGameObjectNode(FPageCollection.cSelectionGearFX);

    // Card add/remove hooks need PlayerMeta, so they are registered from OnPlayerMetaStateReceived
    // once player state arrives rather than here.
    FApp.MetaManager.PlayerMetaStateReceivedEvent += OnPlayerMetaStateReceived;
  }

  public FSimFaction Faction { get { return mFaction; } }

  public FUIButton CollectionBackButton
  {
    get
    {
      // Returns null when the title bar has not been created.
      return mTitleBar != null ? mTitleBar.CloseButton : null;
    }
  }

  /// <summary>
  /// True after SetAllCards and false after SetFaction; SortCollection only groups reward cards
  /// first when this is false.
  /// </summary>
  public bool AllCardsMode { get; protected set; }

  /// <summary>
  /// Grid and entry sizes computed in LayoutPage and reused by SortCollection; both stay zero until
  /// the first layout.
  /// </summary>
  protected Vector2 mListSize = Vector2.zero;
  protected Vector2 mListEntrySize = Vector2.zero;

  /// <summary>
  /// Both handlers only set mCollectionDirty, so an owned-card change is applied on the next
  /// HandleUpdate. Nothing is registered while PlayerMeta is null.
  /// </summary>
  protected override void OnPlayerMetaStateReceived()
  {
    if (FApp.PlayerMeta != null)
    {
      FApp.PlayerMeta.AddNewCardEvent(HandleNewCardEvent);
      FApp.PlayerMeta.AddRemoveCardEvent(HandleRemoveCardEvent);
    }
  }

  /// <summary>
  /// Sizes both panels from mContentsSize, derives a uniform square entry size for the grid, then
  /// rebuilds the grid contents and restores the page that was showing before the relayout.
  /// </summary>
  public override void LayoutPage()
  {
    base.LayoutPage();

    Vector2 entrySize = new Vector2(72.0f, 96.0f);
    float gutter = 32f;
    float bottomMargin = 32f;

    Vector2 selectionBackgroundSize = new Vector2(cSelectionWidth, mContentsSize.y * 0.97f);
    // The collection panel takes the width left after the fixed selection width and three gutters.
    // For example, with contents of 1920 x 1080: selection is 540 x 1047.6 and collection is 1920
    // - 540 - 96 = 1284 wide.
    Vector2 collectionBackgroundSize = new Vector2(mContentsSize.x - selectionBackgroundSize.x - (gutter * 3.0f), selectionBackgroundSize.y);

    mCollectionNode.DockInside(mContents, InnerDock.Left, collectionBackgroundSize, gutter, -bottomMargin);
    mCollectionBackground.DockInside(mCollectionNode, InnerDock.Center, collectionBackgroundSize.x + 40.0f, collectionBackgroundSize.y + 10.0f, 0.0f, 16.0f);


    mSelectionNode.DockInside(mContents, InnerDock.Right, selectionBackgroundSize, -gutter, -bottomMargin);
    mSelectionBackground.DockInside(mSelectionNode, InnerDock.Center, selectionBackgroundSize.x + 20.0f, selectionBackgroundSize.y + 10.0f, 0.0f, 16.0f);
    mCallToActionText.DockInside(mSelectionNode, InnerDock.TopLeft, selectionBackgroundSize.x - 72, 512, 0.0f, -128.0f);

    Vector2 titleBarSize = new Vector2(collectionBackgroundSize.x + 40.0f, FUITitleBar.cDefaultHeight);
    mTitleBar.Layout(titleBarSize);
    mTitleBar.DockInside(mCollectionBackground, InnerDock.TopLeft, titleBarSize, 0.0f, -mTitleBar.ExteriorMargin);
    mTitleBar.AllowBugButton = false;
    mTitleBar.AllowOptionButton = false;

    float titleOffsetX = FUITitleBar.cDefaultExteriorMargin + FUITitleBar.cDefaultBackButtonWidth + 24.0f;
    mTitleLabel.DockInside(mTitleBar, InnerDock.Left, collectionBackgroundSize.x * 0.45f, 72.0f, titleOffsetX, 0.0f);
    mTitleLabel.Color = FUI.Colors.UITitle;
    // The page label sits at the bottom of the collection panel; SyncCommandBar writes its text.
    mPageIndicator.DockInside(mCollectionNode, InnerDock.Bottom, 225.0f, 72.0f, 0.0f, 24.0f);
    mPageIndicator.Color = FUI.Colors.UITitle;

    // The filter button is square, using the back button's height for both sides, and sits at the
    // right end of the title bar.
    mFilterButton.DockInside(mTitleBar, InnerDock.Right, FUI.Buttons.BackButtonSize.y, FUI.Buttons.BackButtonSize.y, -36.0f, 0.0f);
    float highlightDimensions = 75.0f;
    mFilterButtonHighlightFX.DockInside(mFilterButton, InnerDock.Center, new Vector2(highlightDimensions, highlightDimensions), 0.0f, 0.0f);
    mFilterButtonHighlightFX.MoveToBottom();

    // The progress bar docks to the left of the filter button, and the deck icon to the left of
    // the bar, so the three read right to left from the title bar's edge.
    mProgressBar.DockOutside(mFilterButton, OuterDock.Left, 300.0f, 72.0f, -24.0f, 0.0f);
    mProgressLabel.DockInside(mProgressBar, InnerDock.Center, new Vector2(240.0f, 48.0f), 0.0f, 0.0f);
    mDeckIcon.DockOutside(mProgressBar, OuterDock.Left, new Vector2(96.0f, 96.0f), 64.0f, 0.0f);

    mNoCardsFromFilterError.DockInside(mCollectionNode, InnerDock.Center, mListSize.x * 0.7f, 256, 0, 128);

    // The grid leaves one arrow button width on each side and 256 units of height for the title
    // and page label; in the 1284-wide example that is 1284 - 144 = 1140 wide.
    Vector2 potentialListSize = new Vector2(collectionBackgroundSize.x - (entrySize.x * 2), collectionBackgroundSize.y - 256.0f);

    // We're going to keep the entries uniform-- this will also allow us to resize (a bit later) if requested.
    int originalPage = -1;
    // The current page is remembered only when the grid already has pages, because SortCollection
    // below scrolls back to page 0.
    if (mList.NumberPages > 0)
    {
      originalPage = mList.CurrentPage;
    }

    // Screens wider than localWidescreenRation get three rows instead of four, so each entry can
    // be taller.
    int totalRows = 4;
    if (Futile.Screen.WidescreenRatio > localWidescreenRation)
    {
      totalRows = 3;
    }

    if (Futile.Screen.IsWidescreen)
    {
      potentialListSize.y = collectionBackgroundSize.y - 128.0f;
    }

    // Subtract the title height, padding above and below each entry, and a little bonus padding
    float maxEntryHeight = selectionBackgroundSize.y - FUITitleBar.cDefaultHeight - mList.ItemMargin.y * (totalRows - 1) - (18.0f * totalRows) - 72.0f - 24.0f - 32.0f;
    // ItemMargin is zero, so the margin term drops out and each row gets an equal floor share of
    // the remaining height; entries start square (width equals row height).
    float rowHeight = Mathf.Floor(maxEntryHeight / totalRows);
    float width = Mathf.Floor(rowHeight);

    // If we don't fit four wide, resize down.
    if ((potentialListSize.x / width) < 4)
    {
      // When four square entries do not fit across, width shrinks to a quarter of the grid width
      // and the height follows. For example, a width of 300 on a 1140-wide grid gives 3.8 columns,
      // so both become 285.
      width = potentialListSize.x / 4;
      rowHeight = width;
    }

    mListEntrySize = FCollectionEntry.CalculateSize(width, rowHeight);
    // The grid reports the size it will actually use for the given entry size, which can differ
    // from potentialListSize; that value is stored so SortCollection re-lays out with the same
    // numbers.
    mListSize = mList.CreateSize(potentialListSize, mListEntrySize, Vector2.zero);

    mList.UpdateSizes(mListSize, mListEntrySize, Vector2.zero);
    mList.DockInside(mCollectionNode, InnerDock.Center, mListSize.x, mListSize.y, 0.0f, -32.0f);

    mListLeftButton.DockInside(mCollectionNode, InnerDock.Left, entrySize, 0.0f, -4.0f);
    mListRightButton.DockInside(mCollectionNode, InnerDock.Right, entrySize, 0.0f, -4.0f);

    // Button stack size from cMargin: (360 - 48, (96 + 32) * 2) = (312, 256).
    Vector2 buttonSize = new Vector2(360.0f - (cMargin.x * 2), (entrySize.y + cMargin.y) * 2.0f);

    if (Futile.Screen.IsWidescreen)
    {
      mButtonStack.DockInside(mSelectionNode, InnerDock.Bottom, buttonSize, 0, 36);
    }
    else
    {
      mButtonStack.DockInside(mSelectionNode, InnerDock.Bottom, buttonSize, 0, 54);
    }

    // Rebuild the grid with the new sizes before scrolling, since SortCollection resets to page 0;
    // the saved page is restored afterwards, or page 0 if there was none.
    SortCollection();

    MarkDirtyRecursive();

    mList.StopMovement();
    if (originalPage >= 0)
    {
      mList.ScrollToPage(originalPage);
    }
    else
    {
      mList.ScrollToPage(0);
    }

    SyncCommandBar();
  }

  /// <summary>
  /// Any mode change re-sorts the grid, so the current filter menu sort choice is applied again.
  /// </summary>
  protected override void OnSetMode(int oldMode, int currentMode)
  {
    base.OnSetMode(oldMode, currentMode);

    SortCollection();
  }

  /// <summary>
  /// Layout runs before the transition so the page animates in at its final size. FilterSetAction
  /// is registered with the filter menu here so changing filters rebuilds this page.
  /// </summary>
  public override void HandleAddedToStage()
  {
    base.HandleAddedToStage();

    LayoutPage();

    TransitionIn(mDialog);

    UpdateNewCount();

    FApp.HUD.PageCardFilterMenu.AddFilterAction(FilterSetAction);

  }

  public override void HandleRemovedFromStage()
  {
    base.HandleRemovedFromStage();

    FApp.HUD.PageCardFilterMenu.CheckForcedFilter();
  }

  public override void TransitionOut()
  {
    TransitionOut(mDialog);
  }

  /// <summary>
  /// Clearing the selection on close puts the call-to-action text back in the right panel for the
  /// next opening.
  /// </summary>
  protected void HandleBackButton()
  {
    CloseDialog();
    SetSelected(null, null);
  }

  /// <summary>
  /// Refills the grid from mCollectionEntries without changing that list. Outside all-cards mode,
  /// entries that have a reward card come first, ordered by importance; the rest follow in the
  /// filter menu's sort order.
  /// </summary>
  protected void SortCollection()
  {
    mList.RemoveItems(false);

    // With no entries, the cleared grid is refreshed and the arrows and page label are updated
    // before returning.
    if (mCollectionEntries.Count <= 0)
    {
      mList.MarkDirtyRecursive();
      SyncCommandBar();
      return;
    }

    // A working copy is sorted and trimmed so mCollectionEntries keeps the order it was built in.
    List<FCollectionEntry> collectionEntries = new List<FCollectionEntry>();

    for (int i = 0; i < mCollectionEntries.Count; ++i)
    {
      collectionEntries.Add(mCollectionEntries[i]);
    }

    List<FCollectionEntry> rewardCards = new List<FCollectionEntry>();
    if (!AllCardsMode)
    {
      for (int i = 0; i < collectionEntries.Count; ++i)
      {
        if (collectionEntries[i] == null)
        {
          continue;
        }

        // Only entries whose proto card maps to a reward card join the front group; null entries
        // are skipped in that pass but still go through the normal sort below.
        FProtoRewardCard rewardCard = FMeta.MetaCardManager.GetRewardCard(collectionEntries[i].SimProtoCard);
        if (rewardCard == null)
        {
          continue;
        }

        rewardCards.Add(collectionEntries[i]);
      }

      rewardCards.Sort(EntrySort);

      for (int i = 0; i < rewardCards.Count; ++i)
      {
        // Removing each reward entry from the working copy keeps it from being added to the grid a
        // second time in the normal pass.
        collectionEntries.Remove(rewardCards[i]);
        mList.AddItem(rewardCards[i]);
      }
    }

    // List.Sort is not stable, so entries that compare equal (for example the same mana cost) may
    // change relative order between rebuilds.
    collectionEntries.Sort(NormalEntrySort);

    for (int i = 0; i < collectionEntries.Count; ++i)
    {
      mList.AddItem(collectionEntries[i]);
    }

    // The grid is resized and laid out after all items are added, then scrolled to the first page.
    mList.UpdateSizes(mListSize, mListEntrySize, Vector2.zero);
    mList.LayoutListContents(true, false);
    mList.ScrollToPage(0);
    mList.MarkDirtyRecursive();
    SyncCommandBar();
  }

  /// <summary>
  /// Orders reward cards by ImportanceLevel, highest first; b is compared to a to reverse the
  /// order, so importance 3 sorts before 1. A missing reward card sorts after one that exists, and
  /// a null entry compares equal to anything.
  /// </summary>
  protected int EntrySort(FCollectionEntry a, FCollectionEntry b)
  {
    if (a == null || b == null)
    {
      return 0;
    }

    FProtoRewardCard aCard = FMeta.MetaCardManager.GetRewardCard(a.SimProtoCard);
    FProtoRewardCard bCard = FMeta.MetaCardManager.GetRewardCard(b.SimProtoCard);
    if (aCard == null && bCard == null)
    {
      return 0;
    }
    else if (aCard == null)
    {
      return 1;
    }
    else if (bCard == null)
    {
      return -1;
    }

    return bCard.ImportanceLevel.CompareTo(aCard.ImportanceLevel);
  }

  /// <summary>
  /// Orders entries by the filter menu's current SortChoice. A missing proto card sorts last, and
  /// an unknown sort choice leaves pairs equal.
  /// </summary>
  protected int NormalEntrySort(FCollectionEntry a, FCollectionEntry b)
  {
    if (a == null || b == null)
    {
      return 0;
    }

    FSimProtoCard aCard = a.SimProtoCard;
    FSimProtoCard bCard = b.SimProtoCard;
    if (aCard == null && bCard == null)
    {
      return 0;
    }
    else if (aCard == null)
    {
      return 1;
    }
    else if (bCard == null)
    {
      return -1;
    }

    // ManaInc puts cost 1 before cost 5 and ManaDec the reverse; Alpha compares localized visible
    // names, not internal names.
    switch (FApp.HUD.PageCardFilterMenu.SortChoice)
    {
      case FPageCardFilterMenu.SortChoices.Alpha:
        return FLocUtil.VisibleName(aCard).CompareTo(FLocUtil.VisibleName(bCard));

      case FPageCardFilterMenu.SortChoices.ManaInc:
        return aCard.Cost.CompareTo(bCard.Cost);

      case FPageCardFilterMenu.SortChoices.ManaDec:
        return bCard.Cost.CompareTo(aCard.Cost);

      // New cards sort first: when only a is new, false.CompareTo(true) gives -1, so a goes ahead
      // of b. Without PlayerMeta nothing counts as new and all pairs compare equal.
      case FPageCardFilterMenu.SortChoices.NewCards:
        bool aIsNew = false;
        bool bIsNew = false;
        if (FApp.PlayerMeta != null)
        {
          aIsNew = FApp.PlayerMeta.HasNewInventory(MetaChangeEntity.Card, aCard.DBID);
          bIsNew = FApp.PlayerMeta.HasNewInventory(MetaChangeEntity.Card, bCard.DBID);
        }
        return bIsNew.CompareTo(aIsNew);
    }

    return 0;
  }

  /// <summary>
  /// Raised by CloseDialog after the page starts transitioning out.
  /// </summary>
  protected event Action HandleCollectionClose;

  /// <summary>
  /// Removing before adding means registering the same handler twice still leaves a single
  /// subscription.
  /// </summary>
  public void AddHandleClose(Action action)
  {
    HandleCollectionClose -= action;
    HandleCollectionClose += action;
  }

  public void RemoveHandleClose(Action action)
  {
    HandleCollectionClose -= action;
  }

  /// <summary>
  /// Plays the back sound, starts the outro, then notifies close listeners; this is shared by the
  /// back button and the Escape key.
  /// </summary>
  protected void CloseDialog()
  {
    FApp.SoundManager.PlaySoundSet("UIBack");
    TransitionOut(mDialog);

    if (HandleCollectionClose != null)
    {
      HandleCollectionClose();
    }
  }

  /// <summary>
  /// Called by the filter menu after filters change; it rebuilds whichever view is current, with
  /// all cards when no faction is set.
  /// </summary>
  public void FilterSetAction()
  {
    if (mFaction == null)
    {
      SetAllCards();
    }
    else
    {
      SetFaction(mFaction);
    }
  }

  /// <summary>
  /// Switches to one faction: sets the title, progress colors and deck art, then rebuilds entries
  /// from that faction's proto cards through the filter. With no PlayerMeta nothing changes at all.
  /// A null faction clears all-cards mode and returns, leaving the current entries and widgets as
  /// they are.
  /// </summary>
  public void SetFaction(FSimFaction faction)
  {
    if (FApp.PlayerMeta == null)
    {
      return;
    }

    mFaction = faction;
    AllCardsMode = false;
    if (faction == null)
    {
      return;
    }

    // SetAllCards detaches the deck icon, so all three header widgets are reattached here.
    mProgressBar.SetParent(mCollectionNode);
    mProgressLabel.SetParent(mCollectionNode);
    mDeckIcon.SetParent(mCollectionNode);

    mTitleLabel.Text = FLoc.Format("CardCollection.Page.Title", FLocUtil.VisibleName(faction));
    // The light progress color wins over the regular one, and both are hex strings; with neither
    // set, the bar falls back to UI emphasis and title colors.
    if (!string.IsNullOrEmpty(faction.ProgressColorLight))
    {
      mProgressBar.DefaultMidgroundColor = FUtil.FromHex(Color, faction.ProgressColorLight);
      mProgressBar.DefaultForegroundColor = FUtil.FromHex(Color, faction.ProgressColorLight);
    }
    else if (!string.IsNullOrEmpty(faction.ProgressColor))
    {
      mProgressBar.DefaultMidgroundColor = FUtil.FromHex(Color, faction.ProgressColor);
      mProgressBar.DefaultForegroundColor = FUtil.FromHex(Color, faction.ProgressColor);
    }
    else
    {
      mProgressBar.DefaultMidgroundColor = FUI.Colors.UIEmphasis;
      mProgressBar.DefaultForegroundColor = FUI.Colors.UITitle;
    }
    UpdateProgress();

    // Factions without deck art show the default deck sprite instead of keeping the previous
    // faction's icon.
    if (string.IsNullOrEmpty(faction.DeckArt))
    {
      mDeckIcon.SetSprite("DeckCouncil.png");
    }
    else
    {
      mDeckIcon.SetSprite(faction.DeckArt);
    }

    mCollectionEntries.Clear();

    List<FSimProtoCard> protoCards = new List<FSimProtoCard>();
    // The proto cards come from the faction's DBID, and the alpha pre-sort fixes their order
    // before entries are created.
    FSimProtoCardManager.GetProtoCardsByFactionDBID(mFaction.DBID, true, protoCards);

    // Alpha sort by visible names
    protoCards.Sort((a, b) => { return FLocUtil.VisibleName(a).CompareTo(FLocUtil.VisibleName(b)); });

    for (int i = 0; i < protoCards.Count; ++i)
    {
      if (protoCards[i] == null)
      {
        continue;
      }

      // Cards rejected by the active filters get no entry, so an empty result shows the no-cards
      // message through CheckEntryCount.
      if (!FApp.HUD.PageCardFilterMenu.CheckFilters(protoCards[i]))
      {
        continue;
      }

      FCollectionEntry entry = new FCollectionEntry(i, FVisCard.Modes.Collection);
      entry.SetProtoCard(protoCards[i], FVisCard.Modes.Collection);

      // Each entry reports presses to SetSelected with itself and its proto card; the grid's
      // collider is passed in as the entry's parent container collider.
      entry.AddHandlePressed(this.SetSelected);
      mCollectionEntries.Add(entry);
      entry.SetParentContainerCollider(mList.Collider);
    }

    // The error label is set first, then the grid is filled and its page controls refreshed.
    CheckEntryCount();
    SortCollection();
    SyncCommandBar();
    MarkDirtyRecursive();
  }

  /// <summary>
  /// Shows every player-usable card with combined progress over all factions, and detaches the deck
  /// icon since no single faction applies. Does nothing without PlayerMeta.
  /// </summary>
  public void SetAllCards()
  {
    if (FApp.PlayerMeta == null)
    {
      return;
    }

    mFaction = null;
    AllCardsMode = true;

    mTitleLabel.Text = FLoc.GetString("DeckBuilder.InventoryFilterMenu.Filter.AllCards");

    int numCards = 0;
    int numOwnedCards = 0;
    if (FApp.PlayerMeta != null)
    {
      // Sums slottable and owned counts across factions. For example, factions with 40 cards each
      // and 10, 20 and 30 owned give 60 / 120 = 0.5 on the bar.
      for (int i = 0; i < FSimFactionManager.NumberFactions; ++i)
      {
        FSimFaction faction = FSimFactionManager.GetFactionByIndex(i);
        if (faction != null)
        {
          int outNumCards = 0;
          int outNumOwnedCards = 0;
          FApp.PlayerMeta.GetSlottableCardCount(faction, out outNumCards, out outNumOwnedCards);

          numCards += outNumCards;
          numOwnedCards += outNumOwnedCards;
        }
      }
    }

    float progressPercent = 0.0f;
    if (numCards > 0)
    {
      progressPercent = (float)numOwnedCards / (float)numCards;
    }

    mProgressBar.SetPercentage(progressPercent, true);
    mProgressLabel.Text = FLoc.Format("CardCollection.Faction.Progress", numOwnedCards, numCards);
    mDeckIcon.Unparent();

    mCollectionEntries.Clear();

    // Unlike SetFaction, this list is not pre-sorted; SortCollection later orders it using only
    // the filter menu's sort choice.
    List<FSimProtoCard> protoCards = FSimProtoCardManager.GetProtoCardsUseableByPlayer();
    for (int i = 0; i < protoCards.Count; ++i)
    {
      if (protoCards[i] == null)
      {
        continue;
      }

      if (!FApp.HUD.PageCardFilterMenu.CheckFilters(protoCards[i]))
      {
        continue;
      }

      FCollectionEntry entry = new FCollectionEntry(i, FVisCard.Modes.Collection);
      entry.SetProtoCard(protoCards[i], FVisCard.Modes.Collection);

      entry.AddHandlePressed(this.SetSelected);
      mCollectionEntries.Add(entry);
      entry.SetParentContainerCollider(mList.Collider);
    }

    CheckEntryCount();
    SortCollection();
    SyncCommandBar();
  }

  /// <summary>
  /// Shows the no-cards message only while there are no entries, by parenting it into or out of the
  /// collection panel.
  /// </summary>
  protected void CheckEntryCount()
  {
    if (mCollectionEntries == null || mCollectionEntries.Count <= 0)
    {
      mNoCardsFromFilterError.SetParent(mCollectionNode);
    }
    else
    {
      mNoCardsFromFilterError.Unparent();
    }
  }

  /// <summary>
  /// Refreshes the header progress bar and, when the selected card has an available reward level,
  /// the reward progress widgets in the right panel. Returns early only when neither a faction nor
  /// all-cards mode is set.
  /// </summary>
  protected void UpdateProgress()
  {
    if (!AllCardsMode && (mFaction == null))
    {
      return;
    }

    // The collect button is hidden first and shown again below only when reward progress is
    // complete.
    if (mSelectedRewardCollect != null)
    {
      mSelectedRewardCollect.Unparent();
    }

    // numCards starts at 1, so without PlayerMeta the bar reads 0 of 1 and the division below is
    // skipped safely.
    int numCards = 1;
    int numOwnedCards = 0;

    if (FApp.PlayerMeta != null)
    {
      FApp.PlayerMeta.GetSlottableCardCount(mFaction, out numCards, out numOwnedCards);
    }

    float progressPercent = 0.0f;
    if (numCards > 0)
    {
      progressPercent = (float)numOwnedCards / (float)numCards;
    }

    mProgressBar.SetPercentage(progressPercent, true);
    mProgressLabel.Text = FLoc.Format("CardCollection.Faction.Progress", numOwnedCards, numCards);

    // Reward progress applies only when the selected card maps to a reward card and the player has
    // a reward level for it.
    FProtoRewardCard rewardCard = null;
    if (mSelectedCard != null)
    {
      rewardCard = FMeta.MetaCardManager.GetRewardCard(mSelectedCard);
    }

    FProtoRewardCardLevel rewardCardLevel = null;
    if (rewardCard != null && FApp.PlayerMeta != null)
    {
      rewardCardLevel = FApp.PlayerMeta.GetCardRewardAvailable(rewardCard);
    }

    if (rewardCardLevel != null)
    {
      // Show a reward card progress indicator.
      int currentLevel = 0;
      int nextLevel = 0;
      FStatsManager statsManager = FApp.MetaManager.GetStatsManager();
      FMetaRequirementData reqData = new FMetaRequirementData()
      {
        PlayerMeta = FApp.PlayerMeta,
        PlayerStats = statsManager != null ? statsManager.PlayerStatsReadable : null,
      };

      if (rewardCardLevel.GetProgressInfo(reqData, out currentLevel, out nextLevel))
      {
        float progressPercentage = 0.0f;
        // Progress is current over next level, clamped to [0,1]: 7 of 10 gives 0.7, 12 of 10 gives
        // 1. A next level of zero leaves it at 0.
        if (nextLevel > 0)
        {
          progressPercentage = (float)currentLevel / (float)nextLevel;
          progressPercentage = FMath.Clamp01(progressPercentage);
        }

        // A full reward swaps the progress bar and label for the collect button;
        // mSelectedRewardCollect is only created in SetSelected, which calls this method after
        // creating it.
        if (progressPercentage >= 1.0f)
        {
          if (mSelectedRewardProgressBar != null)
          {
            mSelectedRewardProgressBar.Unparent();
          }

          if (mSelectedRewardProgressLabel != null)
          {
            mSelectedRewardProgressLabel.Unparent();
          }

          mSelectedRewardCollect.SetParent(mSelectionNode);
        }
        else
        {
          // Below full, the bar and label are shown again with the current and next level, for
          // example "7" and "10".
          if (mSelectedRewardProgressBar != null)
          {
            mSelectedRewardProgressBar.SetParent(mSelectionNode);
            mSelectedRewardProgressBar.SetPercentage(progressPercentage, false);
          }

          if (mSelectedRewardProgressLabel != null)
          {
            mSelectedRewardProgressLabel.SetParent(mSelectionNode);
            mSelectedRewardProgressLabel.Text = FLoc.Format("CardCollection.Faction.Progress", currentLevel, nextLevel);
          }
        }
      }
    }
  }

  /// <summary>
  /// Looks up the available reward level for the selected card. The field is only assigned when a
  /// reward card exists and PlayerMeta is set, so callers wanting a fresh value must clear it
  /// first, as SetSelected does.
  /// </summary>
  protected void UpdateRewardCardLevel()
  {
    FProtoRewardCard rewardCard = null;
    if (mSelectedCard != null)
    {
      rewardCard = FMeta.MetaCardManager.GetRewardCard(mSelectedCard);
    }

    if (rewardCard != null && FApp.PlayerMeta != null)
    {
      mRewardCardLevel = FApp.PlayerMeta.GetCardRewardAvailable(rewardCard);
    }
  }

  /// <summary>
  /// Fills the right panel for a card, or shows the call-to-action text when card is null. The
  /// order matters: reward widgets are hidden, the reward level is recomputed, widgets are created
  /// lazily, then the branches below choose which of the reward progress, direct buy, vanity and
  /// gold skin widgets are shown. The entry may be null; selection effects are then skipped.
  /// </summary>
  public void SetSelected(FCollectionEntry entry, FSimProtoCard card)
  {
    mSelectedCard = card;
    mSelectedEntry = entry;

    bool isUsingSteam = false;

    // Under Steam the card detail is drawn smaller (1.2 instead of 1.7), and the hint button
    // further down uses a smaller, differently offset dock.
    float detailScale = 1.7f;
    if (FConfig.UseSteam)
    {
      isUsingSteam = true;
    }

    if (isUsingSteam)
    {
      detailScale = 1.2f;
    }

    // Reward widgets from the previous selection are hidden first so a card without a reward level
    // does not keep them.
    if (mSelectedRewardProgressBar != null)
    {
      mSelectedRewardProgressBar.Unparent();
    }

    if (mSelectedRewardProgressLabel != null)
    {
      mSelectedRewardProgressLabel.Unparent();
    }

    if (mSelectedRewardCollect != null)
    {
      mSelectedRewardCollect.Unparent();
    }

    // Cleared before the lookup because UpdateRewardCardLevel leaves the field unchanged when no
    // reward card is found.
    mRewardCardLevel = null;
    UpdateRewardCardLevel();

    if (mSelectedHintButton == null)
    {
      mSelectedHintButton = new FUIButton(Name + ".SelectedHint");
      mSelectedHintButton.SetParent(mSelectionNode);
      mSelectedHintButton.SetBackground("SpindleButtonHint.png");
      mSelectedHintButton.AddHandleRelease(HandleHintButton);
    }

    if (mRewardCardHint == null)
    {
      mRewardCardHint = new FLabel(Name + ".RewardCardHint", "DefaultStyleLight", string.Empty, 48, true, true);
      mRewardCardHint.SetParent(mSelectionNode);
      mRewardCardHint.Wrap = true;
      mRewardCardHint.JustificationY = FNode.Sides.Bottom;
      mRewardCardHint.Color = FColorNames.Get("UIBody");
    }

    SetRewardCardHintText();

    // The detail card view is created, sized, docked and scaled only once; later selections just
    // swap its proto card, so its position and scale keep their first values.
    if (mSelectedCardVis == null)
    {
      mSelectedCardVis = new FVisCard(Name + ".SelectedCard", null, FVisCard.Modes.Self, FVisCard.DetailModes.Full, false);
      mSelectedCardVis.SetParent(mSelectionNode);
      mSelectedCardVis.SetDetailMode(FVisCard.DetailModes.Full);
      mSelectedCardVis.SetSimProtoCard(null, card);
      mSelectedCardVis.Layout();
      if (Futile.Screen.IsWidescreen)
      {
        mSelectedCardVis.DockInside(mSelectionNode, InnerDock.TopLeft, mSelectedCardVis.Size, 0.0f, -132.0f);
      }
      else
      {
        mSelectedCardVis.DockInside(mSelectionNode, InnerDock.TopLeft, mSelectedCardVis.Size, 0.0f, -176.0f);
      }

      mSelectedCardVis.Scale = detailScale;
    }
    else
    {
      mSelectedCardVis.SetSimProtoCard(null, card);
    }

    if (mSelectedCardVis != null)
    {
      // No card means returning to the call-to-action state: the card view, hint, slot pips, error
      // label and buttons are detached, while the header stays as it is.
      if (card == null)
      {
        // We apparently want the call to action text
        mSelectedCardVis.Unparent();
        mSelectedHintButton.Unparent();
        mRewardCardHint.Unparent();
        mCallToActionText.SetParent(mSelectionNode);
        if(mDirectBuyErrorLabel != null)
        {
          mDirectBuyErrorLabel.Unparent();
        }
        if (mCardSlotStack != null)
        {
          mCardSlotStack.Unparent();
        }
        if (mVanityButton != null)
        {
          mVanityButton.Unparent();
        }
        if (mDirectBuyButton != null)
        {
          mDirectBuyButton.Unparent();
        }
      }
      else
      {
        mCallToActionText.Unparent();
        if (entry != null)
        {
          entry.ClearNew();
        }
        // Selecting a card clears its new marker on the entry and its new flags on the server.
        ClearNewFlag(card);

        mSelectedHintButton.SetParent(mSelectionNode);
        mSelectedCardVis.SetParent(mSelectionNode);
       
        // Reward cards hide the ownership pips and the faction error, and show the hint plus a
        // progress bar or collect button; cards without a reward level only hide the hint.
        if(mRewardCardLevel != null)
        {
          if (mCardSlotStack != null)
          {
            mCardSlotStack.Unparent();
          }
          if(mDirectBuyErrorLabel != null)
          {
            mDirectBuyErrorLabel.Unparent();
          }
          mRewardCardHint.SetParent(mSelectionNode);

          int currentLevel = 0;
          int nextLevel = 0;
          FStatsManager statsManager = FApp.MetaManager.GetStatsManager();
          FMetaRequirementData reqData = new FMetaRequirementData()
          {
            PlayerMeta = FApp.PlayerMeta,
            PlayerStats = statsManager != null ? statsManager.PlayerStatsReadable : null,
          };
          if (mRewardCardLevel.GetProgressInfo(reqData, out currentLevel, out nextLevel))
          {
            float progressPercentage = 0.0f;
            if (nextLevel > 0)
            {
              progressPercentage = (float)currentLevel / (float)nextLevel;
              progressPercentage = FMath.Clamp01(progressPercentage);
            }

            // The reward progress bar, label, collect button and new-count badge are created on
            // first need and reused afterwards.
            if (mSelectedRewardProgressBar == null)
            {
              mSelectedRewardProgressBar = new FUIProgressBar(Name + ".SelectedRewardProgress", "ProgressBack2.png", "Progress2.png", "Progress2.png");
              mSelectedRewardProgressBar.SetBackgroundColor(FUI.Colors.UITitle);
            }

            mSelectedRewardProgressBar.DefaultMidgroundColor = FUI.Colors.UITitle;
            mSelectedRewardProgressBar.DefaultForegroundColor = FUI.Colors.UITitle;
            mSelectedRewardProgressBar.SetParent(mSelectionNode);
            mSelectedRewardProgressBar.SetPercentage(progressPercentage, false);

            if (mSelectedRewardProgressLabel == null)
            {
              mSelectedRewardProgressLabel = new FLabel(Name + ".SelectedRewardProgressLabel", "DefaultStyleStroke", string.Empty, 48, true, true);
              mSelectedRewardProgressLabel.Justify(FNode.Sides.Top, FNode.Sides.Bottom);
              mSelectedRewardProgressLabel.Color = FUI.Colors.White;
              mSelectedRewardProgressLabel.JustificationY = FNode.Sides.Top;
            }

            mSelectedRewardProgressLabel.SetParent(mSelectionNode);
            mSelectedRewardProgressLabel.DockInside(mSelectedRewardProgressBar, InnerDock.Center, mSelectedCardVis.Size.x * 0.75f, 56.0f, 0.0f, 0.0f);
            mSelectedRewardProgressLabel.Text = FLoc.Format("CardCollection.Faction.Progress", currentLevel, nextLevel);

            if (mSelectedRewardCollect == null)
            {
              mSelectedRewardCollect = new FUIButton(Name + ".RewardCollectButton");
              mSelectedRewardCollect.SetBackground("SpindleButtonBlue.png");
              mSelectedRewardCollect.SetForegroundColor(FColorNames.Get("UIBody"));
              mSelectedRewardCollect.SetParent(mSelectionNode);
              mSelectedRewardCollect.SetText(FLoc.GetString("CollectCardButtonLowercase"), "DefaultStyleStroke", 36.0f, 14.0f);
              mSelectedRewardCollect.AddHandleRelease(HandleRewardCollectButton);
            }

            // The badge on the collect button is allocated once through the HUD and always reads
            // 1.
            if (mNewBackground == null)
            {
              FApp.HUD.AllocateNewCount(Name + ".New", out mNewText, out mNewBackground);
              mNewBackground.SetParent(mSelectedRewardCollect);
              mNewText.Text = "1";
            }

            // The bar and the collect button dock at almost the same place above the card view;
            // UpdateProgress then keeps only one of them attached.
            mSelectedRewardProgressBar.DockOutside(mSelectedCardVis, OuterDock.Top, mSelectedCardVis.Size.x * 0.9f, 60.0f, 0.0f, -172.0f);
            mSelectedRewardCollect.DockOutside(mSelectedCardVis, OuterDock.Top, 332.0f, 96.0f, 0.0f, -164.0f);
            mRewardCardHint.DockOutside(mSelectedRewardCollect, OuterDock.Top, mSelectedCardVis.Size.x * mSelectedCardVis.Scale, 120.0f, 0.0f, 13.0f);

            mNewBackground.DockInside(mSelectedRewardCollect, InnerDock.Right, new Vector2(48.0f, 48.0f), 0.0f, -4.0f);

            UpdateProgress();
          }
        }
        else
        {
          mRewardCardHint.Unparent();
        }

        // Slot pips are laid out for every selected card, even after the reward branch detached
        // them; LayoutCardSlots parents the stack to the selection panel again.
        LayoutCardSlots(card);

        // An eligible card gets the direct buy button in the bottom button stack. Otherwise the
        // button is removed and, when the card's faction is locked, an error label naming the
        // faction is shown above the card.
        if (IsProtoCardEligibleForDirectBuy(mSelectedCard))
        {
          if (mDirectBuyButton == null)
          {
            mDirectBuyButton = new FUIButton("DirectBuyButton");
            mDirectBuyButton.SetBackground("CraftingButtonFull.png");
            mDirectBuyButton.SetForeground("OpenPackBorder3.png");
            mDirectBuyButton.AddHandleRelease(HandleDirectBuy);

            mDirectBuyButtonHighlight = new FGameObjectNode("Prefabs/UI/FXChestsHighlight");
            mDirectBuyButtonHighlight.SetParent(mDirectBuyButton);
            mDirectBuyButtonHighlight.DockInside(mDirectBuyButton, InnerDock.Center, new Vector2(1.4f, 1.0f), 0, 0);
            mDirectBuyButtonHighlight.MoveToBottom();
          }

          UpdateDirectBuyButton();

          // StackChild and SetParent run on every selection, with the button given a fixed 382 x
          // 188 slot in the stack.
          mButtonStack.StackChild(mDirectBuyButton, new Vector2(382.0f,188.0f), new Vector2());
          mDirectBuyButton.SetParent(mButtonStack);
          if(mDirectBuyErrorLabel != null)
          {
            mDirectBuyErrorLabel.Unparent();
          }
        }
        else
        {
          if(mDirectBuyButton != null)
          {
            mDirectBuyButton.Unparent();
          }
          if (mSelectedCard != null 
             && mSelectedCardVis != null 
             && !FVisPlayerFeatureHelper.GetFactionAvailable(mSelectedCard.FactionID))
          {
            string factionName = FLocUtil.VisibleName(FSimFactionManager.GetFactionByDBID(mSelectedCard.FactionID));
            if (mDirectBuyErrorLabel == null)
            {
              mDirectBuyErrorLabel = new FLabel("DefaultStyleLight", string.Empty, 48, true, true);
              mDirectBuyErrorLabel.Wrap = true;
              mDirectBuyErrorLabel.Color = FUI.Colors.UIBody;
            }
            mDirectBuyErrorLabel.Text = FLoc.Format("Crafting.Error.HouseNotUnlocked", factionName);
            mDirectBuyErrorLabel.SetParent(mSelectionNode);
            mDirectBuyErrorLabel.DockOutside(mSelectedCardVis, OuterDock.Top, mSelectedCardVis.Size.x * mSelectedCardVis.Scale, 160, 0.0f, -192.0f);
          }

          // When the reward hint is showing, the faction error label is hidden so the two do not
          // overlap.
          if (mDirectBuyErrorLabel != null && mRewardCardHint != null && mRewardCardHint.HasParent)
          {
            mDirectBuyErrorLabel.Unparent();
          }
        }

        // The vanity button appears only for cards listed in the vanity table and is added to the
        // same bottom stack as direct buy.
        if (mSelectedCard != null && FMeta.MetaCardManager.VanityCards != null && FMeta.MetaCardManager.VanityCards.ContainsKey(mSelectedCard.DBID))
        {
          if (mVanityButton == null)
          {
            mVanityButton = new FUIButton(Name + "BackButton");
            mVanityButton.SetBackground("SpindleButtonBlue.png");
            mVanityButton.AddHandleRelease(HandleVanityButton);
            mVanityButton.SetText(FLoc.GetString("VanityButton"), "DefaultStyleStroke", 36.0f, 14.0f);
            mVanityButton.SetTextExtents(new Vector2(240.0f, 96.0f), new Vector2(46.0f, 0.0f));
          }

          mButtonStack.StackChild(mVanityButton, new Vector2(360.0f, 96.0f), new Vector2());
          mVanityButton.SetParent(mButtonStack);

        }
        else if (mVanityButton != null)
        {
          mVanityButton.Unparent();
        }

        mSelectionNode.MarkDirtyRecursive();
      }

      // Raised to the top of its siblings so the card view does not cover it.
      if (mSelectedHintButton != null)
      {
        mSelectedHintButton.MoveToTop();
      }
    }

    Vector2 goldIconSize = new Vector2(96, 96);
    bool goldskinAvailable = false;
    int goldskinProgress = 0;
    int goldskinProgressMax = 0;

    // Gold skin progress is only looked up for summon cards that have a vanity entry with an
    // option named GoldSkin; the first matching option wins.
    if (card != null && card.IsTag("SummonCard"))
    {
      FProtoVanityCard vCard = null;
      if (card != null)
      {
        vCard = FMeta.MetaCardManager.GetVanityCard(card);
      }

      if (vCard != null && FApp.PlayerMeta != null)
      {
        int goldIndex = -1;
        foreach (KeyValuePair<int, FProtoVanityCardOption> option in vCard.VanityOptions)
        {
          if (option.Value == null)
          {
            continue;
          }
          if (option.Value.Name == "GoldSkin")
          {
            goldIndex = option.Key;
            break;
          }
        }

        if (goldIndex >= 0)
        {
          int currentLevel = 0;
          int nextLevel = 0;
          FStatsManager statsManager = FApp.MetaManager.GetStatsManager();
          FMetaRequirementData reqData = new FMetaRequirementData()
          {
            PlayerMeta = FApp.PlayerMeta,
            PlayerStats = statsManager != null ? statsManager.PlayerStatsReadable : null,
          };
          // The gold skin counts as available only when progress info exists and the next level is
          // positive, so the ratio below never divides by zero.
          if(vCard.VanityOptions[goldIndex].GetProgressInfo(reqData, out currentLevel, out nextLevel)
             && nextLevel > 0)
          {
            goldskinAvailable = true;
            goldskinProgress = currentLevel;
            goldskinProgressMax = nextLevel;
          }
        }     
      }
    }

    // Progress past the target is capped, so 15 of 10 shows a full ring rather than more than one
    // turn.
    if(goldskinProgress > goldskinProgressMax)
    {
      goldskinProgress = goldskinProgressMax;
    }

    // The gold icon and radial ring are children of the vanity button and are reattached on each
    // selection; the ring percentage is progress over max, for example 3 of 4 gives 0.75.
    if (goldskinAvailable)
    {
      if (mSelectedGoldIcon == null)
      {
        mSelectedGoldIcon = new FSprite(Name + ".GoldSkinIcon", "GoldSkinBG.png");
        mSelectedGoldIcon.SetParent(mVanityButton);
        mSelectedGoldIcon.DockInside(mVanityButton, InnerDock.Left, goldIconSize, 8, -4);
      }

      if (mSelectedGoldRing == null)
      {
        mSelectedGoldRing = new FRadialWipeSprite("GoldSkinRing.png");
        mSelectedGoldRing.SetParent(mVanityButton);
        mSelectedGoldRing.DockInside(mSelectedGoldIcon, InnerDock.Center, goldIconSize);
      }

      mSelectedGoldIcon.SetParent(mVanityButton);
      mSelectedGoldRing.SetParent(mVanityButton);

      float progressPercentage = 0.0f;
      if (goldskinProgressMax > 0)
      {
        progressPercentage = (float)goldskinProgress / (float)goldskinProgressMax;
      }
      mSelectedGoldRing.percentage = progressPercentage;
    }
    else
    {
      if (mSelectedGoldIcon != null)
      {
        mSelectedGoldIcon.Unparent();
      }

      if (mSelectedGoldRing != null)
      {
        mSelectedGoldRing.Unparent();
      }
    }

    if (isUsingSteam)
    {
      mSelectedHintButton.DockInside(mSelectedCardVis, InnerDock.TopRight, 64.0f, 64.0f, 78.0f, -24.0f);
    }
    else
    {
      mSelectedHintButton.DockInside(mSelectedCardVis, InnerDock.TopRight, 96.0f, 96.0f, 104.0f, -144.0f);
    }

    // Clear old FX.
    mSelectedSummonCardFX.Unparent();
    mSelectedSpellCardFX.Unparent();
    mSelectedGearCardFX.Unparent();

    // Effects need both a selected card and an entry with a card view to attach to; a card with no
    // entry stops after the old effects are cleared.
    if (mSelectedCard == null || entry == null || entry.VisCard == null)
    {
      return;
    }

    // Apply new FX.
    if (mSelectedCard.IsTag("SummonCard"))
    {
      // The effect is added under the entry but moved to the bottom so it draws behind the card,
      // and is centered on the entry's card view.
      mSelectedSummonCardFX.SetParent(entry);
      mSelectedSummonCardFX.MoveToBottom();
      mSelectedSummonCardFX.DockInside(entry.VisCard, InnerDock.Center, Vector2.one, 0.0f, 0.0f);
    }
    else if (mSelectedCard.IsTag("SpellCard"))
    {
      mSelectedSpellCardFX.SetParent(entry);
      mSelectedSpellCardFX.MoveToBottom();
      mSelectedSpellCardFX.DockInside(entry.VisCard, InnerDock.Center, Vector2.one, 0.0f, -4.0f);
    }
    else if (mSelectedCard.IsTag("PowerCard"))
    {
      // Power cards reuse the spell selection effect node.
      mSelectedSpellCardFX.SetParent(entry);
      mSelectedSpellCardFX.MoveToBottom();
      mSelectedSpellCardFX.DockInside(entry.VisCard, InnerDock.Center, Vector2.one);
    }
    else if (mSelectedCard.IsTag("GearCard"))
    {
      mSelectedGearCardFX.SetParent(entry);
      mSelectedGearCardFX.MoveToBottom();
      mSelectedGearCardFX.DockInside(entry.VisCard, InnerDock.Center, Vector2.one);
    }
  }

  /// <summary>
  /// Sets the direct buy button's text and highlight from the first active crafting station and the
  /// player's materials. It runs on each update while a card is selected, so the detail label is
  /// detached at the start and added back only in the idle state.
  /// </summary>
  private void UpdateDirectBuyButton()
  {
    if (mDirectBuyLabel != null && mDirectBuyLabel.HasParent)
    {
      mDirectBuyLabel.Unparent();
    }

    if (FApp.PlayerMeta == null)
    {
      return;
    }

    float baseTextSize = 8;

    // Only the first active crafting station is considered; any others do not affect the button.
    var craftingstate = FApp.PlayerMeta.GetActiveCraftingStations().FirstOrDefault();

    // The recipe is created from an identifier derived from the card's rarity; when the player has
    // the materials for it, the highlight effect is shown behind the button.
    var recipe = FCraftingItem.Create(mSelectedCard.Rarity + 11);

    if (recipe != null && FApp.PlayerMeta.HasMaterialsForRecipe(recipe.ProtoRecipe))
    {
      mDirectBuyButtonHighlight.SetParent(mDirectBuyButton);
      mDirectBuyButtonHighlight.MoveToBottom();
    }
    else
    {
      mDirectBuyButtonHighlight.Unparent();
    }

    // With no station, or a station working on another card, the button offers a purchase. For
    // this card it shows collect when complete, in-progress while crafting, and otherwise the
    // finish-now text plus a detail label above the button.
    if (craftingstate == null || craftingstate.CardDBID != mSelectedCard.DBID)
    {
      mDirectBuyButton.SetText(FLoc.GetString("PageDirectBuy.ButtonBuy"), "DefaultStyleStroke", 36, baseTextSize);
      mDirectBuyButton.JustifyText(FNode.Sides.Right, FNode.Sides.CenterY);
    }
    else
    {
      if (craftingstate.Complete)
      {
        mDirectBuyButton.SetText(FLoc.Format("CraftingStation.CollectButton"), "DefaultStyleStroke", 36, baseTextSize);
        mDirectBuyButton.JustifyText(FNode.Sides.Right, FNode.Sides.CenterY);
      }
      else if (craftingstate.IsCrafting)
      {
        mDirectBuyButton.SetText(FLoc.GetString("PageDirectBuy.ButtonBuy.CraftingInProgress"), "DefaultStyleStroke", 36, baseTextSize);
        mDirectBuyButton.JustifyText(FNode.Sides.Right, FNode.Sides.CenterY);
      }
      else
      {
        if (mDirectBuyLabel == null)
        {
          mDirectBuyLabel = new FLabel("DefaultStyleLightStroke", string.Empty, 36, false, false);
        }

        mDirectBuyLabel.Text = FLoc.GetString("PageDirectBuy.Detail.SelectedCardInProgress");
        mDirectBuyLabel.DockOutside(mDirectBuyButton, OuterDock.TopRight, new Vector2(360.0f, 96.0f), 0, -6);
        mDirectBuyLabel.SetParent(mDirectBuyButton);

        mDirectBuyButton.SetText(FCraftingHelper.GetFinishNowText(), "DefaultStyleStroke", 36, 14.0f);        
      }
    }
  }

  /// <summary>
  /// A card can be bought directly only when it is not a reward card and its faction is available.
  /// If the player already owns its deck limit, at least one skin that needs cards earned must
  /// still be locked. For example, deck limit 2 with 2 owned and no vanity entry returns false.
  /// </summary>
  public bool IsProtoCardEligibleForDirectBuy(FSimProtoCard protoCard)
  {
    if (protoCard == null)
    {
      return false;
    }

    if (FMeta.MetaCardManager.RewardCards.ContainsKey(protoCard.DBID))
    {
      return false;
    }

    if (!FVisPlayerFeatureHelper.GetFactionAvailable(protoCard.FactionID))
    {
      return false;
    }

    FProtoVanityCard vanityCard = null;
    if (FMeta.MetaCardManager.VanityCards.ContainsKey(protoCard.DBID))
    {
      vanityCard = FMeta.MetaCardManager.VanityCards[protoCard.DBID];
    }

    FStatsManager statsManager = FApp.MetaManager.GetStatsManager();
    FMetaRequirementData reqData = new FMetaRequirementData()
    {
      PlayerMeta = FApp.PlayerMeta,
      PlayerStats = statsManager != null ? statsManager.PlayerStatsReadable : null,
    };

    int count = reqData.PlayerMeta.CardsOwned(protoCard.Name);
    if (count >= protoCard.DeckLimit)
    {
      if (vanityCard == null)
      {
        return false;
      }

      // If every skin is consumed by predefined reward cards and/or player levels, reject.
      List<KeyValuePair<int, FProtoVanityCardOption>> vanityOptions = vanityCard.VanityOptions.Where(x => x.Value.VanityRequirements.Any(y => y is FMetaRequirementCardsEarned)).ToList();
      // No vanity options, or none that need cards earned, leaves nothing left to earn by buying,
      // so the card is rejected.
      if (vanityCard.VanityOptions.Count == 0 || vanityOptions.Count == 0)
      {
        return false;
      }

      // When every such skin is already available to the player, further copies add nothing, so
      // the card is rejected.
      if (vanityOptions.All(x => FApp.PlayerMeta.GetCardVanityOptionAvailable(reqData, vanityCard, x.Key)))
      {
        return false;
      }
    }

    return true;
  }

  /// <summary>
  /// Mirrors the states of UpdateDirectBuyButton: it opens the direct buy page when no station is
  /// crafting this card, collects a finished craft, and otherwise asks to finish now with the
  /// station's GUID.
  /// </summary>
  protected void HandleDirectBuy(FUIButton button, FTouch touch)
  {
    if (mSelectedCard == null)
    {
      return;
    }

    var craftingstate = FApp.PlayerMeta.GetActiveCraftingStations().FirstOrDefault();
    if (craftingstate == null || craftingstate.CardDBID != mSelectedCard.DBID)
    {
      FPageDirectBuy page = new FPageDirectBuy("PageDirectBuy", mSelectedCard);
      FApp.HUD.PushPage(page);
    }
    else
    {
      if (craftingstate.Complete)
      {
        FCraftingHelper.CollectCrafting();
        return;
      }

      if(craftingstate.CardDBID == mSelectedCard.DBID)
      {
        FApp.HUD.OpenCraftingFFDialog(FLoc.GetString("CraftingStation.FinishNowTitle"), string.Empty, FLoc.GetString("YesButton"), FCraftingHelper.DoFastForward, FLoc.GetString("CancelButton"), null, 
                                      null, null, craftingstate.StationGUID);
      }
      else
      {
        FPageCrafting crafting = FApp.HUD.StartPageCrafting(craftingstate.CraftingSlot);
        FApp.HUD.FinishPageCrafting(crafting);
      }
    }
  }

  /// <summary>
  /// Opens the vanity picker only for a selected card that has a vanity entry with at least one
  /// option; otherwise it returns without playing a sound.
  /// </summary>
  protected void HandleVanityButton(FUIButton button, FTouch touch)
  {
    if (mSelectedCard == null)
    {
      return;
    }

    if (FMeta.MetaCardManager.VanityCards == null ||
          !FMeta.MetaCardManager.VanityCards.ContainsKey(mSelectedCard.DBID))
    {
      return;
    }

    FProtoVanityCard vCard = FMeta.MetaCardManager.VanityCards[mSelectedCard.DBID];
    if (vCard == null)
    {
      return;
    }

    if (vCard.VanityOptions == null ||
        vCard.VanityOptions.Count <= 0)
    {
      return;
    }

    FApp.SoundManager.PlaySoundSet("UIButton");

    // The picker is started, given the card and its vanity data, then finished, in that order.
    FApp.HUD.StartVanityPicker();
    FApp.HUD.PageVanityPicker.SetData(mSelectedCard, vCard);
    FApp.HUD.FinishVanityPicker();
  }

  /// <summary>
  /// Gathers the card's new flags for both card and deck inventory into one server clear call, and
  /// clears the deck builder inventory's flag for the card when that page exists. Null cards are
  /// ignored.
  /// </summary>
  protected void ClearNewFlag(FSimProtoCard simProtoCard)
  {
    List<FNewThing> list = new List<FNewThing>();

    if (simProtoCard == null)
    {
      return;
    }

    if (FApp.PlayerMeta != null && FApp.PlayerMeta.HasNewInventory(MetaChangeEntity.Card, simProtoCard.DBID))
    {
      list.Add(new FNewThing(MetaChangeEntity.Card, simProtoCard.DBID));
    }

    if (FApp.PlayerMeta != null && FApp.PlayerMeta.HasNewInventory(MetaChangeEntity.Deck, simProtoCard.DBID))
    {
      list.Add(new FNewThing(MetaChangeEntity.Deck, simProtoCard.DBID));
    }

    if (FApp.HUD.PageDeckBuilder != null && FApp.HUD.PageDeckBuilder.Inventory != null)
    {
      FApp.HUD.PageDeckBuilder.Inventory.ClearNewFlag(simProtoCard);
    }

    // The server is called only when at least one flag was actually set.
    if (list.Count > 0)
    {
      FApp.MetaManager.CallNewThingsClear(list);
    }
  }

  /// <summary>
  /// Asks the meta manager to collect the selected reward card; the result arrives in
  /// CardCollectedCallback. With no selection it plays the fail sound instead.
  /// </summary>
  protected void HandleRewardCollectButton(FUIButton button, FTouch touch)
  {
    if (mSelectedCard == null)
    {
      FApp.SoundManager.PlaySoundSet("UIFail");
      return;
    }

    FApp.SoundManager.PlaySoundSet("UI.RewardCardCollect");
    FApp.MetaManager.CallRewardCardCollect(mSelectedCard.DBID, CardCollectedCallback);
  }

  /// <summary>
  /// On success, the loot is shown on the quick rewards page and the collection is marked dirty so
  /// the next update refreshes entries and the selection. Failures are only logged.
  /// </summary>
  protected void CardCollectedCallback(FMetaCommand command, FMetaCommandResult result)
  {
    if (result.Validity == FMetaCommandValidity.Success)
    {
      FMetaCommandRewardCardCollectResult rcResult = result as FMetaCommandRewardCardCollectResult;
      if (rcResult != null)
      {
        // Show rewards page
        FApp.HUD.PageQuickRewards.AddRewards(rcResult.LootResults, true, mSelectedEntry);
        FApp.HUD.PushPage(FApp.HUD.PageQuickRewards);

        mCollectionDirty = true;
      }
      else
      {
        Debug.LogError("FMetaCommandRewardCardCollectResult is NULL");
      }

      mCollectionDirty = true;
    }
    else
    {
      Debug.LogError("Reward card collect failed with result: " + result.Validity);
    }
  }

  /// <summary>
  /// Shows a unit stats popup under the selection panel for the selected card. A full-screen
  /// collider with unlimited release distance catches the next release anywhere, and HandleRelease
  /// then hides the popup.
  /// </summary>
  protected void HandleHintButton(FUIButton button, FTouch touch)
  {
    FApp.SoundManager.PlaySoundSet("UIButton");
    if (mUnitStateNode == null)
    {
      mUnitStateNode = new FNode("UnitState");
    }
    mUnitStateNode.SetParent(mSelectionNode);

    if (mUnitStateBackground == null)
    {
      mUnitStateBackground = new FSlicedSprite("HitPointBack.png");
      mUnitStateBackground.SetParent(mUnitStateNode);
    }

    if (mUnitStateStack == null)
    {
      mUnitStateStack = new FLineStackNode(Name + ".UnitStateStack", FNodeStack.Modes.Left);
      mUnitStateStack.SetParent(mUnitStateNode);
    }

    // The collider is created and docked once; later presses only parent it again, after
    // HandleRelease detached it.
    if (mHintCollider == null)
    {
      mHintCollider = new FUICollider(Name + ".HintCollider");
      mHintCollider.SetParent(this);
      mHintCollider.AddSignalRelease(HandleRelease);
      mHintCollider.ReleaseActivationDistance = float.MaxValue;
      mHintCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size);
    }
    else
    {
      mHintCollider.SetParent(this);
    }

    // The popup node and collider are already parented when there is no card to describe, so this
    // early return leaves them shown until the next release.
    if (mSelectedCardVis == null || mSelectedCardVis.SimProtoCard == null)
    {
      return;
    }

    // These card view fields set the row heights and text sizes used by SetupUnitState below.
    mSelectedCardVis.mUnitStateDefaultY = 64.0f;
    mSelectedCardVis.mUnitStateLargeY = 64.0f;
    mSelectedCardVis.mUnitStateSmallY = 42.0f;
    mSelectedCardVis.mUnitStateTextLarge = 48.0f;
    mSelectedCardVis.mUnitStateTextSmall = 36.0f;

    float maxWidthX = 512.0f;
    mSelectedCardVis.SetUnitStateX(maxWidthX);

    Vector2 unitStateSize = new Vector2(maxWidthX, 128.0f);

    mUnitStateStack.DefaultSize = new Vector2(unitStateSize.x - 24.0f, 42.0f);
    mUnitStateStack.DefaultPointSize = 32.0f;
    mUnitStateStack.DefaultFont = "DefaultStyleLight";

    FSimProtoUnit summonProtoUnit = null;
    string protoUnitName = mSelectedCardVis.SimProtoCard.GetSummonProtoUnit();
    if (!string.IsNullOrEmpty(protoUnitName))
    {
      summonProtoUnit = FSimProtoUnitManager.GetProtoUnit(protoUnitName);
    }

    mSelectedCardVis.SetupUnitState(mUnitStateStack, null, summonProtoUnit);

    // The popup height follows the stack's height plus 24 units of padding, with a minimum of 64.
    unitStateSize.y = mUnitStateStack.Size.y + 24.0f;
    if (unitStateSize.y < 64.0f)
    {
      unitStateSize.y = 64.0f;
    }

    mUnitStateNode.DockOutside(mSelectionBackground, OuterDock.Bottom, unitStateSize, 0, -128);

    mUnitStateBackground.SetParent(mUnitStateNode);
    mUnitStateBackground.MoveToBottom();
    mUnitStateBackground.DockInside(mUnitStateNode, InnerDock.Center, unitStateSize, 0, 0);
    mUnitStateStack.DockInside(mUnitStateNode, InnerDock.Center, new Vector2(unitStateSize.x - 24.0f, unitStateSize.y - 24.0f), 0, 0);
    MarkDirtyRecursive();
  }

  /// <summary>
  /// Sets the reward hint text from the card's reward level, naming the next level target, the
  /// card's faction and the card. It hides the hint when there is no reward level or no progress
  /// info. It also hides the faction error label when the hint is shown.
  /// </summary>
  protected void SetRewardCardHintText()
  {
    if (mSelectedCard == null)
    {
      return;
    }

    if (mRewardCardLevel == null)
    {
      mRewardCardHint.Unparent();
      return;
    }

    // When either string is missing, the hint is neither updated nor hidden, so it keeps its
    // current text and parent.
    if (string.IsNullOrEmpty(mRewardCardLevel.CollectString) || string.IsNullOrEmpty(mRewardCardLevel.ProgressString))
    {
      return;
    }

    int currentLevel = 0;
    int nextLevel = 0;
    FStatsManager statsManager = FApp.MetaManager.GetStatsManager();
    FMetaRequirementData reqData = new FMetaRequirementData()
    {
      PlayerMeta = FApp.PlayerMeta,
      PlayerStats = statsManager != null ? statsManager.PlayerStatsReadable : null,
    };
    if (mRewardCardLevel.GetProgressInfo(reqData, out currentLevel, out nextLevel))
    {
      if(mDirectBuyErrorLabel != null)
      {
        mDirectBuyErrorLabel.Unparent();
      }

      FSimFaction faction = FSimFactionManager.GetFactionByDBID(mSelectedCard.FactionID);
      mRewardCardHint.SetParent(mSelectionNode);
      mRewardCardHint.Text = FLoc.Format("PageReward.RewardCard.Progress.Info", nextLevel, FLocUtil.VisibleName(faction), FLocUtil.VisibleName(mSelectedCard));
    }
    else
    {
      mRewardCardHint.Unparent();
    }
  }

  /// <summary>
  /// Hides the unit stats popup and its full-screen collider on any release caught by the collider.
  /// </summary>
  public void HandleRelease(FUICollider collider, FTouch touch)
  {
    mUnitStateNode.Unparent();
    mHintCollider.Unparent();
  }

  /// <summary>
  /// Draws one pip per allowed copy above the card view: filled for owned copies and empty for the
  /// rest. Does nothing without a card or PlayerMeta.
  /// </summary>
  protected void LayoutCardSlots(FSimProtoCard card)
  {
    if (card == null)
    {
      return;
    }

    if (FApp.PlayerMeta == null)
    {
      return;
    }

    if (mCardSlotStack == null)
    {
      mCardSlotStack = new FNodeStack(Name + ".CardSlotStack", FNodeStack.Modes.Right, 4);
    }

    // Under Steam the pips sit closer to the card view, to match its smaller scale.
    float outerDockY = -128;

    if (FConfig.UseSteam)
    {
      outerDockY = -54;
    }

    int numOwned = FApp.PlayerMeta.CardsOwned(card.Name);

    mCardSlotStack.SetParent(mSelectionNode);

    // The cap is the card's deck limit, but the loop can fill at most as many pips as mCardSlots
    // holds (four).
    int cardCap = Mathf.Min(card.DeckLimit);
    Vector2 pipSize = new Vector2(80, 36) * 0.75f;
    // Each pip is 60 x 27 (80 x 36 at 0.75) with 4 units of spacing, so a cap of 3 gives a stack
    // of (60*3 + 4*3, 27 + 4) = (192, 31).
    Vector2 slotStackSize = new Vector2(pipSize.x * cardCap + 4 * cardCap, pipSize.y + 4);

    mCardSlotStack.DockOutside(mSelectedCardVis, OuterDock.Top, slotStackSize, 0, outerDockY);

    mCardSlotStack.ClearStack();
    for (int i = 0; i < mCardSlots.Length; ++i)
    {
      if (i >= cardCap)
      {
        continue;
      }

      if (mCardSlots[i] == null)
      {
        mCardSlots[i] = new FSprite(Name + ".CardSlot_" + i, "BlackSquare.png");
      }

      // With 1 owned and a cap of 3, pip 0 is filled and pips 1 and 2 are empty.
      if (i < numOwned)
      {
        mCardSlots[i].SetSprite("PipsHave.png");
      }
      else
      {
        mCardSlots[i].SetSprite("PipsDontHave.png");
      }

      mCardSlotStack.StackChild(mCardSlots[i], pipSize);
    }
  }

  /// <summary>
  /// Enables each arrow only when the grid can page that way, and writes the page label.
  /// </summary>
  public void SyncCommandBar()
  {
    mListLeftButton.Enable(!mList.IsAtFirstPage, false);
    mListRightButton.Enable(!mList.IsAtLastPage, false);
    
    // Pages are shown counting from 1, so CurrentPage 0 of 5 reads as "1" and "5".
    mPageIndicator.Text = FLoc.Format("DeckBuilder.Inventory.PageCount", (mList.CurrentPage + 1).ToString(), mList.NumberPages.ToString());
  }

  /// <summary>
  /// Applies a pending collection refresh and reapplies the current selection, updates the direct
  /// buy button, and shows the filter highlight effect only while a filter is active.
  /// </summary>
  protected override void HandleUpdate()
  {
    base.HandleUpdate();

    // The flag is cleared after the refresh, so any number of card events between updates cause a
    // single refresh.
    if (mCollectionDirty)
    {
      RefreshCollectionStatus();

      if (mSelectedEntry != null && mSelectedCard != null)
      {
        SetSelected(mSelectedEntry, mSelectedCard);
      }

      mCollectionDirty = false;
    }

    // Crafting state can change while the page is open, so the button is updated on every pass
    // while both exist.
    if (mDirectBuyButton != null && mSelectedCard != null)
    {
      UpdateDirectBuyButton();
    }

    // FX updates.
    bool activeFilter = FApp.HUD.PageCardFilterMenu.HasFilterActive;
    if (activeFilter)
    {
      if (!mFilterButtonHighlightFX.OnStage)
      {
        mFilterButtonHighlightFX.SetParent(mFilterButton);
        mFilterButtonHighlightFX.MoveToBottom();
      }
    }
    else if (mFilterButtonHighlightFX.OnStage)
    {
      mFilterButtonHighlightFX.Unparent();
    }
  }

  /// <summary>
  /// Only marks the page dirty; HandleUpdate does the refresh.
  /// </summary>
  public void HandleNewCardEvent(int cardDBID, int count)
  {
    mCollectionDirty = true;
  }

  public void HandleRemoveCardEvent(string cardName, int count)
  {
    mCollectionDirty = true;
  }

  /// <summary>
  /// Counts entries whose cards are flagged new and passes the count to the filter menu; without
  /// PlayerMeta the count sent is 0.
  /// </summary>
  public void UpdateNewCount()
  {
    int newCount = 0;
    if (FApp.PlayerMeta != null)
    {
      for (int i = 0; i < mCollectionEntries.Count; ++i)
      {
        if (mCollectionEntries[i].SimProtoCard == null)
        {
          continue;
        }

        if (FApp.PlayerMeta.HasNewInventory(MetaChangeEntity.Card, mCollectionEntries[i].SimProtoCard.DBID))
        {
          newCount++;
        }
      }
    }
    FApp.HUD.PageCardFilterMenu.SetNewCount(newCount);
  }

  /// <summary>
  /// Re-reads the reward level, refreshes every entry, then updates progress, the reward hint and
  /// the pips for the current selection; progress comes before the hint so the hint reads the
  /// updated reward level.
  /// </summary>
  protected void RefreshCollectionStatus()
  {
    if (mCollectionEntries == null)
    {
      return;
    }

    UpdateRewardCardLevel();

    for (int i = 0; i < mCollectionEntries.Count; ++i)
    {
      mCollectionEntries[i].RefreshEntry();
    }

    UpdateProgress();

    SetRewardCardHintText();

    LayoutCardSlots(mSelectedCard);
  }

  /// <summary>
  /// Paging calls SyncCommandBar directly as well as through the grid's scroll event, so the arrows
  /// update right away.
  /// </summary>
  public void PageLeft()
  {
    FApp.SoundManager.PlaySoundSet("UIButton");
    mList.ScrollToPreviousPage();
    SyncCommandBar();
  }

  public void PageRight()
  {
    FApp.SoundManager.PlaySoundSet("UIButton");
    mList.ScrollToNextPage();
    SyncCommandBar();
  }

  protected void HandleButtonListLeft(FUIButton button, FTouch touch)
  {
    PageLeft();
  }
  protected void HandleButtonListRight(FUIButton button, FTouch touch)
  {
    PageRight();
  }

  /// <summary>
  /// Updates the new-card count before showing the filter menu so its badge is current.
  /// </summary>
  protected void HandleButtonFilter(FUIButton button, FTouch touch)
  {
    UpdateNewCount();
    FApp.HUD.PushPage(FApp.HUD.PageCardFilterMenu);
  }

  /// <summary>
  /// Escape closes the page and returns true to report the input as handled.
  /// </summary>
  public override bool HandleInput()
  {
    if (Input.GetKeyDown(KeyCode.Escape))
    {
      CloseDialog();

      return true;
    }

    return false;
  }

  /// <summary>
  /// Queues extra teaching steps for the known modules before the base class starts teaching. If
  /// the reward card flow cannot be set up, teaching completes at once and the base class is not
  /// called.
  /// </summary>
  public override void BeginTeaching(string module, Action completeAction = null)
  {
    switch (module)
    {
      case "RewardCardFlow":
        if (!SetupRewardCardFlow())
        {
          CompleteTeaching();
          return;
        }

        break;
      case "DirectedCrafting":
        AddTeachDelay(0.3f);
        AddTeachDialogue(FPageBlade.cTeachAvatar, FLoc.GetString("FTUE.Headmaster"), FLoc.GetString("DirectedCrafting.Flow.ChooseCard"), null, null, InnerDock.Right, null, true);
        break;
    }

    base.BeginTeaching(module, completeAction);
  }

  /// <summary>
  /// Sets up the reward card tutorial: it takes the reward card resource, switches to that card's
  /// faction, finds its entry and scrolls to it, then queues the steps. It returns false when the
  /// resource is missing or the card has no entry after filtering.
  /// </summary>
  protected bool SetupRewardCardFlow()
  {
    FProtoRewardCard card = FPageShell.ConsumeTeachResource<FProtoRewardCard>("RewardCardFlow.RewardCard");
    if (card == null)
    {
      return false;
    }

    // The proto card lookup is not null-checked before its faction is read.
    FSimProtoCard protoCard = FSimProtoCardManager.GetProtoCardByDBID(card.ProtoCardDBID);
    FSimFaction faction = FSimFactionManager.GetFactionByDBID(protoCard.FactionID);
    SetFaction(faction);

    FCollectionEntry entry = null;
    // The search uses the grid items built by SetFaction, so a card hidden by the active filters
    // is not found and the flow is abandoned.
    for (int i = 0; i < mList.ListItems.Count; ++i)
    {
      FCollectionEntry listEntry = mList.ListItems[i] as FCollectionEntry;
      if (listEntry != null && listEntry.SimProtoCard.DBID == protoCard.DBID)
      {
        entry = listEntry;
        break;
      }
    }

    if (entry == null)
    {
      return false;
    }

    mList.ScrollToPage(entry.PageNumber);

    AddTeachDialogueNonModal(FPageBlade.cTeachAvatar, FLoc.GetString("FTUE.Headmaster"), FLoc.GetString("FlowProgress.RewardCardFlow.Teach003.Details"), null, null, InnerDock.TopRight, null, 0, 0);

    AddTeachClick(entry, entry.Collider, null, true, true, false, true, 1.0f);
    AddTeachDelay(0.1f);

    // Steps queued inside a method call are added when that step runs, so the collect-button click
    // is queued only after the entry click.
    AddTeachMethodCall(delegate ()
    {
      AddTeachDialogueNonModal(FPageBlade.cTeachAvatar, FLoc.GetString("FTUE.Headmaster"), FLoc.GetString("FlowProgress.RewardCardFlow.Teach004.Details"), null, null, InnerDock.Right, null, 0, 0);
      AddTeachClick(mSelectedRewardCollect, mSelectedRewardCollect.Collider, null, true, true, false, false, 1.0f);
      AddTeachDialogueClose();
    });

    AddTeachMethodCall(delegate ()
    {
      AddTeachDelay(-1.0f);
    });

    // The flow moves on when the quick rewards page pushed by CardCollectedCallback leaves the
    // stage.
    FApp.HUD.PageQuickRewards.OnRemoveFromStageAction += delegate ()
    {
      NextTeachStep();
    };

    AddTeachMethodCall(delegate ()
    {
      AddTeachDialogue(FPageBlade.cTeachAvatar, FLoc.GetString("FTUE.Headmaster"), FLoc.GetString("FlowProgress.RewardCardFlow.Teach005.Details"), null, null, InnerDock.Right, null, true).DimValues = new TeachingDimValues(true);

      // These nested steps run after the closing dialogue; they reset the blade's flows and mark
      // the reward card flow complete on the server if it is not already.
      AddTeachMethodCall(delegate ()
      {
        FApp.HUD.PageBlade.SkipTeachingInProgressCheck = true;
      });

      AddTeachMethodCall(delegate ()
      {
        FApp.HUD.PageBlade.ResetFlows();
        FApp.HUD.PageBlade.SkipTeachingInProgressCheck = false;
        if (FApp.PlayerMeta != null && FApp.MetaManager != null && !FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.RewardCardFlow))
        {
          FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.RewardCardFlow);
        }
      });
    });

    return true;
  }

  /// <summary>
  /// Starts the DirectedCrafting teaching module, which only adds a short delay and a dialogue
  /// before the base class's teaching.
  /// </summary>
  public void SetupDirectedCraftingFlow()
  {
    BeginTeaching("DirectedCrafting");
  }

  /// <summary>
  /// Prefab paths for the selection effects created in the constructor and the looping highlight
  /// shown on the filter button.
  /// </summary>
  public const string cSelectionSummonFX = "Prefabs/UI/FXCollectionSelect_Unit";
  public const string cSelectionSpellFX = "Prefabs/UI/FXCollectionSelect_Spell";
  public const string cSelectionPowerFX = "Prefabs/UI/FXCollectionSelect_Spell";
  public const string cSelectionGearFX = "Prefabs/UI/FXCollectionSelect_Gear";
  public const string cFilterButtonHighlightFX = "Prefabs/UI/FXDailyChestLoop";

  protected FNode mCollectionNode;
  protected FNode mSelectionNode;
  protected FSlicedSprite mCollectionBackground;
  protected FSlicedSprite mSelectionBackground;
  protected FLabel mTitleLabel;
  protected FLabel mPageIndicator;
  protected FUITitleBar mTitleBar;
  protected FUIProgressBar mProgressBar;
  protected FLabel mProgressLabel;
  protected FSprite mDeckIcon;
  protected FUIButton mFilterButton;
  protected FGameObjectNode mFilterButtonHighlightFX;
  protected FUIScrollListGrid mList;
  protected FUIButton mListLeftButton;
  protected FUIButton mListRightButton;
  /// <summary>
  /// The entry and proto card last passed to SetSelected; HandleUpdate uses them to rebuild the
  /// selection after a refresh.
  /// </summary>
  protected FCollectionEntry mSelectedEntry;
  protected FSimProtoCard mSelectedCard;
  protected FVisCard mSelectedCardVis;
  protected FNodeStack mCardSlotStack;
  protected FUIButton mSelectedHintButton;
  /// <summary>
  /// Available reward level for the selected card, or null; it decides between the reward widgets
  /// and the ownership pips.
  /// </summary>
  protected FProtoRewardCardLevel mRewardCardLevel;
  protected FUIProgressBar mSelectedRewardProgressBar;
  protected FLabel mSelectedRewardProgressLabel;
  protected FUIButton mSelectedRewardCollect;
  protected FLabel mCallToActionText;
  protected FLabel mRewardCardHint;
  protected FUIButton mVanityButton;
  protected FGameObjectNode mDirectBuyButtonHighlight;
  protected FLabel mDirectBuyLabel;
  protected FUIButton mDirectBuyButton;
  protected FLabel mDirectBuyErrorLabel;
  protected FNodeStack mButtonStack;
  protected FSprite mSelectedGoldIcon;
  protected FRadialWipeSprite mSelectedGoldRing;
  protected FGameObjectNode mSelectedSummonCardFX;
  protected FGameObjectNode mSelectedSpellCardFX;
  protected FGameObjectNode mSelectedGearCardFX;
  protected FSimFaction mFaction;

  /// <summary>
  /// Entries built by SetFaction or SetAllCards; SortCollection copies them into the grid and never
  /// changes this list.
  /// </summary>
  protected List<FCollectionEntry> mCollectionEntries = new List<FCollectionEntry>();
  protected FNode mUnitStateNode;
  protected FUICollider mHintCollider;
  protected FLineStackNode mUnitStateStack;
  protected FSlicedSprite mUnitStateBackground;
  protected FSprite mNewBackground;
  protected FLabel mNewText;
  protected FLabel mNoCardsFromFilterError;
  /// <summary>
  /// Set by card events and reward collection, cleared by HandleUpdate after refreshing.
  /// </summary>
  protected bool mCollectionDirty = false;

  /// <summary>
  /// Fixed width of the selection panel; the collection panel takes the remaining width.
  /// </summary>
  protected static float cSelectionWidth = 540.0f;
  /// <summary>
  /// Margins used to size the bottom button stack in LayoutPage.
  /// </summary>
  public static readonly Vector2 cMargin = new Vector2(24.0f, 32.0f);
  /// <summary>
  /// Reused pip sprites; their count caps how many ownership pips can be drawn.
  /// </summary>
  protected FSprite[] mCardSlots = new FSprite[4];

  /// <summary>
  /// Screen ratio above which the grid uses three rows instead of four.
  /// </summary>
  private static float localWidescreenRation = 1.43f;
}
