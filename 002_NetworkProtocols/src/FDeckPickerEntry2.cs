/*
 * A scroll-list item that shows one deck in a picker: a bordered background, a tilted faction
 * icon, a wrapped name label, a card-count badge, two power-card slots and an optional lock badge.
 * One of SetDummyData, SetAddDeckData or SetData fills it in. Each sets the mode flags, decides
 * which children stay attached, and ends by calling Layout, which positions everything from
 * ItemSize. The collider's press, cancel and release signals shrink the item while it is held. On
 * release, it passes the collider and the deck's validity to the callback given to the
 * constructor. mLocked, mValid and mIgnoreInvalid decide whether touches are handled at all.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using TangoSim;

public class FDeckPickerEntry2 : FUIScrollListItem {

  protected FSlicedSprite mBackground;
  protected FSlicedSprite mBackgroundBorder;

  protected FSprite mDeckIcon;
  protected FLabel mDeckName;
  protected FSlicedSprite mCardCountBackground;
  protected FLabel mCardCount;

  protected FSprite mLockedSprite;

  protected FUICollider mCollider;
  protected Action<FUICollider, bool> mButtonPressAction;

  /// <summary>
  /// Locked entries ignore every touch, show the lock badge and report their own card count as the
  /// full count.
  /// </summary>
  protected bool mLocked = false;
  /// <summary>
  /// Starts true, so dummy and add-deck entries count as valid. Only SetData lowers it, for an
  /// unlocked deck that is not exactly at both default limits. The value is handed to the press
  /// callback.
  /// </summary>
  protected bool mValid = true;
  /// <summary>
  /// When set, an invalid entry swallows touches entirely instead of reporting mValid as false to
  /// the callback.
  /// </summary>
  protected bool mIgnoreInvalid;

  protected int mUniqueKey = -1;
  protected IDeckBuilderCardEntryRecipient mPowerButtonRecipient
    = null;
  protected List<FDeckBuilderPowerEntry> mButtonPowers
    = new List<FDeckBuilderPowerEntry>();

  /// <summary>
  /// Switches Layout to centring the name over the full height of the background.
  /// </summary>
  protected bool mAddDeckEntry = false;

  protected FSimDeck mDeck;

  public FDeckPickerEntry2(
    string name,
    Action<FUICollider, bool> buttonPressAction,
    bool ignoreInvalid = false,
    int uniqueKey = -1,
    IDeckBuilderCardEntryRecipient powerButtonRecipient = null,
    bool showPowerCost = false) {

    Name = name;
    mUniqueKey = uniqueKey;
    mPowerButtonRecipient = powerButtonRecipient;

    // The collider fills the whole item, so a touch anywhere on the entry reaches the three
    // handlers below.
    mCollider = new FUICollider(Name + ".Collider");
    mCollider.SetParent(this);
    mCollider.ExpandToFill(this);
    mCollider.AddSignalPress(HandlePress);
    mCollider.AddSignalCancel(HandleCancel);
    mCollider.AddSignalRelease(HandleRelease);

    mBackground = new FSlicedSprite(
      Name + ".Background", "WhiteSquare.png");
    mBackground.SetParent(this);

    mBackgroundBorder = new FSlicedSprite(
      Name + ".BackgroundBorder", "WhiteSquare.png");
    mBackgroundBorder.SetParent(this);

    mDeckIcon = new FSprite(
      Name + ".DeckIcon", "BlackSquare.png");
    mDeckIcon.SetParent(this);
    mDeckIcon.Rotation = -10.0f;

    mDeckName = new FLabel(
      Name + ".DeckName", "DefaultStyleStroke", string.Empty, 36.0f);
    mDeckName.Color = FColorNames.Get("UIBody");
    mDeckName.Justify(FNode.Sides.Left, FNode.Sides.Bottom);
    mDeckName.Wrap = true;
    mDeckName.SetParent(this);

    mCardCountBackground = new FSlicedSprite(
      Name + ".CardCountBackground", "TextBackTitle.png");
    mCardCountBackground.SetParent(this);

    mCardCount = new FLabel(Name + ".CardCount",  "DefaultStyle", string.Empty, 36.0f);
    mCardCount.SetParent(this);

    // Exactly two power slots are built, and Layout indexes [0] and [1] directly, so this count
    // must stay at least two. Each slot gets its index, the unique key and the power recipient.
    for (int i = 0; i < 2; ++i) {
      FDeckBuilderPowerEntry button = new FDeckBuilderPowerEntry(
        this, mPowerButtonRecipient, mUniqueKey, i, null, -1, showPowerCost);
      button.SetParent(this);
      mButtonPowers.Add(button);
    }

    // The lock sprite is not parented here; Layout attaches or detaches it according to mLocked.
    mLockedSprite = new FSprite(Name + ".LockedSprite", "Lock2.png");
    mLockedSprite.Rotation = 10.0f;

    mButtonPressAction = buttonPressAction;
    mIgnoreInvalid = ignoreInvalid;
  }

  public FSimDeck Deck {
    get { return mDeck; }
  }

  public FUICollider Collider {
    get { return mCollider; }
  }

  /// <summary>
  /// Placeholder entry: detaching the collider stops all touches, and only the two background
  /// sprites stay visible, faded to a third of full opacity.
  /// </summary>
  public void SetDummyData() {
    mAddDeckEntry = false;
    mLocked = false;

    mCollider.Unparent();
    mDeckIcon.Unparent();
    mDeckName.Unparent();
    mBackground.SetSprite("TextBackTitle.png");
    mBackgroundBorder.SetSprite("DeckBorder.New.png");
    Alpha = 0.33f;

    mCardCountBackground.Unparent();
    mCardCount.Unparent();

    for (int i = 0; i < mButtonPowers.Count; ++i) {
      mButtonPowers[i].Unparent();
    }

    Layout();
  }

  /// <summary>
  /// "Add deck" tile: the collider stays attached, so presses still reach the callback. The
  /// localized label is centred, and mAddDeckEntry makes Layout centre it over the whole
  /// background.
  /// </summary>
  public void SetAddDeckData() {
    mAddDeckEntry = true;
    mLocked = false;

    mDeckIcon.SetSprite("DeckCreate.png");
    mDeckName.Text = FLoc.GetString("DeckBuilder.AddDeck", false);
    mDeckName.Justify(FNode.Sides.CenterX, FNode.Sides.CenterY);
    mBackground.SetSprite("DeckBackground.New.png");
    mBackgroundBorder.SetSprite("DeckBorder.New.png");

    mCardCountBackground.Unparent();
    mCardCount.Unparent();

    for (int i = 0; i < mButtonPowers.Count; ++i) {
      mButtonPowers[i].Unparent();
    }

    Layout();
  }

  public void SetData(
    FSimDeck deck, bool locked = false, Action powerButtonAction = null) {

    // A null deck, or a faction ID the manager does not know, leaves the entry untouched,
    // including mDeck, the flags and the layout.
    if (deck == null) {
      return;
    }

    FSimFaction faction = FSimFactionManager.GetFactionByDBID(deck.FactionID);
    if (faction == null) {
      return;
    }

    mDeck = deck;
    mLocked = locked;

    int nonPowerCardCount = deck.GetNonPowerProtoCards().Count;
    int powerCardCount = deck.GetPowerProtoCards().Count;

    mDeckIcon.SetSprite(faction.DeckArt);

    // The node takes the deck's internal name; the children keep the name prefix they were given
    // in the constructor.
    Name = deck.Name;
    // The visible name is looked up in localization first. An empty result shows the raw value
    // instead, and a deck with no visible name clears the label.
    if (!string.IsNullOrEmpty(deck.VisibleName)) {
      string loc = FLoc.GetString(deck.VisibleName, true);
      if (!string.IsNullOrEmpty(loc)) {
        mDeckName.Text = loc;
      }
      else {
        mDeckName.Text = deck.VisibleName;
      }
    }
    else {
      mDeckName.Text = string.Empty;
    }

    bool cardCountVisible = true;

    // A locked deck is always valid. It shows "X of X" using its own non-power count, or hides the
    // badge when it has no non-power cards.
    if (mLocked) {
      mValid = true;

      if (nonPowerCardCount <= 0) {
        cardCountVisible = false;
      }
      else {
        mCardCount.Text = FLoc.Format(
          "DeckPicker.FullDeckXOfY",
          nonPowerCardCount,
          nonPowerCardCount);
      }
    }
    else {
      // Valid only when both counts equal the defaults exactly. For example, a non-power count
      // equal to cDefaultCardLimit with powerCardCount one below cDefaultPowerLimit still takes
      // the NotFull branch. The badge shows only non-power cards, so it can read full on an
      // invalid deck.
      if (nonPowerCardCount == FSimDeck.cDefaultCardLimit &&
        powerCardCount == FSimDeck.cDefaultPowerLimit) {
        mValid = true;

        mCardCount.Text = FLoc.Format(
          "DeckPicker.FullDeckXOfY",
          nonPowerCardCount,
          FSimDeck.cDefaultCardLimit);
      }
      else {
        mValid = false;

        mCardCount.Text = FLoc.Format(
          "DeckPicker.NotFullDeckXOfY",
          nonPowerCardCount,
          FSimDeck.cDefaultCardLimit);
      }
    }

    if (cardCountVisible) {
      mCardCountBackground.SetParent(this);
      mCardCount.SetParent(this);
    }
    else {
      mCardCountBackground.Unparent();
      mCardCount.Unparent();
    }

    // The faction ID is zero-padded to three digits, so UIFactionID 7 gives
    // "DeckBackground.Faction007.png" and "DeckBorder.Faction007.png".
    mBackground.SetSprite(
      "DeckBackground.Faction" + faction.UIFactionID.ToString("D3") + ".png");
    mBackgroundBorder.SetSprite(
      "DeckBorder.Faction" + faction.UIFactionID.ToString("D3") + ".png");

    // Slots are filled in deck order with cards tagged HousePowerCard. Card IDs the manager can't
    // resolve are skipped, and power cards beyond the slot count are ignored.
    int buttonIndex = 0;
    for (int i = 0; i < deck.Cards.Count; ++i) {
      FSimProtoCard protoCard =
        FSimProtoCardManager.GetProtoCard(deck.Cards[i]);
      if (protoCard == null || !protoCard.IsTag("HousePowerCard")) {
        continue;
      }

      if (buttonIndex < mButtonPowers.Count) {
        mButtonPowers[buttonIndex].SetPower(
          protoCard, true, protoCard.FactionID, powerButtonAction);
        mButtonPowers[buttonIndex].SetParent(this);
        ++buttonIndex;
      }
    }

    // Leftover slots are hidden on locked decks. On unlocked decks they stay visible as empty
    // slots (null power, faction -1) that are still wired to powerButtonAction.
    for (; buttonIndex < mButtonPowers.Count; ++buttonIndex) {
      if (locked) {
        mButtonPowers[buttonIndex].Unparent();
      }
      else {
        mButtonPowers[buttonIndex].SetParent(this);
        mButtonPowers[buttonIndex].SetPower(
          null, true, -1, powerButtonAction);
      }
    }

    Layout();
  }

  /// <summary>
  /// Everything is sized from ItemSize with a 16-unit inset. For example, ItemSize 400x200 gives
  /// deckSize 368x168 and a name area 240 wide by 76 tall (168/2 - 8).
  /// </summary>
  public override void Layout() {
    float spacing = 16.0f;
    UnityEngine.Vector2 deckSize = new UnityEngine.Vector2(
      ItemSize.x - spacing * 2.0f, ItemSize.y - spacing * 2.0f);
    UnityEngine.Vector2 deckIconSize = new UnityEngine.Vector2(
      128.0f, 128.0f);

    UnityEngine.Vector2 deckNameSize = new UnityEngine.Vector2(
      deckSize.x - deckIconSize.x,
      deckSize.y / 2.0f - spacing / 2.0f);

    UnityEngine.Vector2 cardCountSize = new UnityEngine.Vector2(
      116.0f, 42.0f);

    if (mLocked) {
      mLockedSprite.SetParent(this);
    }
    else {
      mLockedSprite.Unparent();
    }

    // A zero height falls back to ratio 1. For example, 400x200 gives ratio 2.0 and scale 0.6, so
    // power buttons are 100.8 square; 300x200 gives ratio 1.5 and scale 0.5, so they are 84
    // square.
    float aspectRatio = ItemSize.y > 0.0f ? ItemSize.x / ItemSize.y : 1.0f;
    float powerScale = aspectRatio >= 1.75f ? 0.6f : 0.5f;

    UnityEngine.Vector2 powerSize = new UnityEngine.Vector2(
      deckSize.y * powerScale, deckSize.y * powerScale);

    mBackground.DockInside(this, InnerDock.Center, deckSize);
    // The border uses the full ItemSize, so it frames the inset background by 16 on every side.
    mBackgroundBorder.DockInside(this, InnerDock.Center, ItemSize);
    mDeckIcon.DockInside(
      mBackground, InnerDock.BottomLeft, deckIconSize, -32, 12);

    if (mAddDeckEntry) {
      mDeckName.DockInside(
        mBackground, InnerDock.Center,
        deckNameSize.x, deckSize.y, 0.0f, 0.0f);
    }
    else {
      mDeckName.DockInside(
        mBackground, InnerDock.TopRight,
        deckNameSize, -spacing, -spacing / 2.0f);
    }

    mCardCountBackground.DockInside(
      mBackground, InnerDock.BottomRight,
      cardCountSize, spacing, spacing / 2.0f);
    mCardCount.DockInside(
      mCardCountBackground, InnerDock.Center,
      cardCountSize, 0.0f, 0.0f);

    mLockedSprite.DockInside(
      this, InnerDock.TopRight,
      new UnityEngine.Vector2(64, 64), 16, 24);

    // Both slots dock to the background's right edge. Slot 0 is shifted one extra button width
    // left, so slot 1 sits nearest the edge.
    mButtonPowers[0].Layout(powerSize);
    mButtonPowers[0].DockInside(
      mBackground, InnerDock.Right, powerSize,
      -spacing - powerSize.x, spacing / 2.0f);

    mButtonPowers[1].Layout(powerSize);
    mButtonPowers[1].DockInside(
      mBackground, InnerDock.Right, powerSize,
      -spacing, spacing / 2.0f);

    mDeckName.ClipWidth = -1;
  }

  /// <summary>
  /// Hands the containing list's collider to this entry's collider, and does nothing if there is
  /// none.
  /// </summary>
  public override void SetParentContainerCollider(FUICollider parentCollider) {
    if (mCollider != null) {
      mCollider.SetParentContainerCollider(parentCollider);
    }
  }

  /// <summary>
  /// All three touch handlers share the same guards: invalid with mIgnoreInvalid set, locked, or no
  /// callback. Any of these returns without a visual change.
  /// </summary>
  public void HandlePress(FUICollider collider, FTouch touch) {
    if (!mValid && mIgnoreInvalid) {
      return;
    }

    if (mLocked) {
      return;
    }

    if (mButtonPressAction == null) {
      return;
    }

    SetPressed(true);
  }

  /// <summary>
  /// A cancelled touch restores the scale without invoking the callback.
  /// </summary>
  public void HandleCancel(FUICollider collider, FTouch touch) {
    if (!mValid && mIgnoreInvalid) {
      return;
    }

    if (mLocked) {
      return;
    }

    if (mButtonPressAction == null) {
      return;
    }

    SetPressed(false);
  }

  /// <summary>
  /// The scale is restored before the callback runs. mValid is passed along, so the receiver can
  /// react to an incomplete deck when mIgnoreInvalid is off.
  /// </summary>
  public void HandleRelease(FUICollider collider, FTouch touch) {
    if (!mValid && mIgnoreInvalid) {
      return;
    }

    if (mLocked) {
      return;
    }

    if (mButtonPressAction == null) {
      return;
    }

    SetPressed(false);

    mButtonPressAction(collider, mValid);
  }

  protected void SetPressed(bool pressed) {
    if (pressed) {
      Scale = 0.95f;
    }
    else {
      Scale = 1.0f;
    }
  }

}
