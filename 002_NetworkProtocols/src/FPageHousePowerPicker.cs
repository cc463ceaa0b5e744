/*
 * Modal page where the player picks the house power cards for a faction's deck, either while
 * creating a new deck or while changing the powers of an existing one. A caller first runs SetData
 * (create mode) or SetDataJustPickingPowers (pick mode), which reset the shared selection list
 * mPowers and record the faction. When the page then reaches the stage, create mode pre-fills
 * mPowers with random owned powers, FillCards lists every house power card of the faction, and
 * InitialHighlight marks the selected ones. Taps go through SetSelected and ClickOnPowerAt, which
 * refuse additions once mPowers reaches FSimDeck.cDefaultPowerLimit, and DoCreate accepts only a
 * selection of exactly that size, either creating the deck or passing the list to registered
 * listeners. An error banner is attached on demand and hidden by a two-second timer counted down
 * in HandleUpdate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TangoSim;
using TangoMeta;
using UnityEngine;

public class FPageHousePowerPicker : FUIPage {
	// simdeck used to track the deck cards
	protected FSimDeck mTempDeck;

	protected string mDeckName = string.Empty;
	protected int mFactionDBID = -1;
	protected FSimFaction mSimFaction;
	/// <summary>
	/// Selected power cards, shared by the tap handlers, DoCreate and the listeners, and emptied by
	/// ClearData.
	/// </summary>
	protected List<FSimProtoCard> mPowers = new List<FSimProtoCard>();
	/// <summary>
	/// Seconds left before HandleUpdate hides the error banner; zero or below means no countdown is
	/// running.
	/// </summary>
	protected float mErrorTimer;

	protected FUICollider mCollider;
	protected FUICollider mPowersCollider;
	protected FNode mDialog;
	protected FNode mPowersNode;
	protected FSlicedSprite mPowersBackground;

	// titlebar
	protected FUITitleBar mTitleBar;

	// lists
	protected int mUniqueKey = 2;
	protected Vector2 mListSize = Vector2.zero; // determined on layout
	protected Vector2 mListEntrySize = Vector2.zero; // determined on layout
	protected FLabel mReminderLabel;
	protected FUIScrollListGrid mList;
	protected FUIButton mCreateButton;

	// error section
	protected FNode mErrorNode;
	protected FSlicedSprite mErrorBackground;
	protected FLabel mErrorLabel;

	// creating deck flag
	protected bool mCreatingDeck = true;

	// cached sizes
	protected Vector2 mPowerNodeSize = Vector2.zero;

	public FPageHousePowerPicker(string name) : base(name) {
		this.Modal = true;
		this.SepiaUnder = true;
		this.TransitionStyle = TransitionStyles.Right;

		// Full-screen collider behind the dialog: releasing a touch on it closes the page.
		this.mCollider = new FUICollider (this.Name + ".Collider");
		this.mCollider.SetParent (this);
		this.mCollider.AddSignalRelease (this.HandleScreenColliderTouchRelease);

		this.mDialog = new FNode(this.Name + ".Dialog");
		this.mDialog.SetParent(this);

		// create cards node
		this.mPowersNode = new FNode(this.Name + ".PowersNode");
		this.mPowersNode.SetParent(this.mDialog);

		// background
		this.mPowersBackground = new FSlicedSprite(this.Name + ".Background", "DialogBackground004.png");
		this.mPowersBackground.SetParent(this.mPowersNode);

		// collider
		this.mPowersCollider = new FUICollider(this.Name + ".PowersCollider");
		this.mPowersCollider.SetParent(this.mPowersNode);

		// titlebar
		this.mTitleBar = new FUITitleBar(this.Name + ".TitleBar");
		this.mTitleBar.SetCloseButton (CloseDialog);
		this.mTitleBar.SetParent(this.mPowersNode);
		
		// message label
		this.mReminderLabel = new FLabel(this.Name + ".ReminderLabel", "DefaultStyle");
		this.mReminderLabel.SetParent(this.mPowersNode);
		this.mReminderLabel.Justify(FNode.Sides.Left, FNode.Sides.Top);
		this.mReminderLabel.Wrap = true;
		this.mReminderLabel.Text = FLoc.GetString("DeckBuilder.PickPower.Details");
		this.mReminderLabel.Color = FColorNames.Get("UIBody");

		// create button
		this.mCreateButton = new FUIButton(this.Name + ".CreateButton");
        this.mCreateButton.SetBackground("SpindleButtonGreen.png");
        this.mCreateButton.SetForegroundColor(FColorNames.Get("UIBody"));
		this.mCreateButton.SetText(
            FLoc.GetString("CreateDeck.ButtonCreate"),
            "DefaultStyleStroke",
			36.0f,
			14.0f
        );
		this.mCreateButton.AddHandleRelease(HandleCreateButton);
		this.mCreateButton.SetParent(this.mPowersNode);

		// create lists
		this.mList = new FUIScrollListGrid(this.Name + ".List", FUIScrollListGrid.Orientations.Horizontal);
		this.mList.ItemMargin = Vector2.zero;
		this.mList.Paginated = true;
		this.mList.DefaultAnimationSpeed = 3500; // set scroll speed to a non-zero value, but higher speed = faster transition
		this.mList.SetParent (this.mPowersNode);
		this.mList.ExtendClippingMarginTop = 20;
		this.mList.ExtendClippingMarginBottom = -20;

		// error section
		this.mErrorNode = new FNode(this.Name + ".Error");
		// The error node is built here but not parented; TurnOnError attaches it to mDialog only
		// when a message is shown, and TurnOffError detaches it again.
		this.mErrorBackground = new FSlicedSprite(this.Name + ".Error.Background", "BlackSquare.png");

		this.mErrorBackground.Alpha = 0.7f;
		this.mErrorBackground.SetParent(this.mErrorNode);
		this.mErrorBackground.ExpandToFill(this.mErrorNode, 0.0f, 0.0f);

		this.mErrorLabel = new FLabel(this.Name + ".Error.Label", "DefaultStyleLightStroke");
		this.mErrorLabel.Color = FColorNames.Get("UIError");
		this.mErrorLabel.Wrap = true;
		this.mErrorLabel.SetParent(this.mErrorNode);
	}

	/// <summary>
	/// Listeners told the final selection in pick mode; they receive mPowers itself, so a list they
	/// hold on to is emptied by the next SetData or SetDataJustPickingPowers.
	/// </summary>
	protected System.Action<List<FSimProtoCard>> mCurrentPowersAction;
	/// <summary>
	/// Removing before adding keeps a delegate from being subscribed twice: registering the same
	/// handler twice still invokes it once.
	/// </summary>
	public void AddCurrentPowersAction(System.Action<List<FSimProtoCard>> action) {
		this.mCurrentPowersAction -= action;
		this.mCurrentPowersAction += action;
	}
	public void RemoveCurrentPowersAction(System.Action<List<FSimProtoCard>> action) {
		this.mCurrentPowersAction -= action;
	}

	#region FUIPage Implementation
	/// <summary>
	/// Sizes the panel to the screen width minus the spindle and a 72 margin, at a fixed height of
	/// 1080, then derives entry sizes from two rows of the content height at a 300:420
	/// width-to-height ratio. For example, a content height of 1000 gives rows of 500 and entries
	/// 357 wide; if four such entries would not fit the dialog width, the width is cut to a quarter
	/// of it and the height recomputed from the same ratio.
	/// </summary>
	public override void LayoutPage() {
		base.LayoutPage();
		
		// calc layout sizes
		this.mPowerNodeSize = new Vector2(Futile.Screen.Width - FApp.HUD.PageBlade.SpindleSize.x - 72.0f, 1080.0f);
		float tmargin = 32.0f; // margin between titlebar/listbar and edge of panel; used for button placement alignment
		Vector2 tbuttonsize = new Vector2(256.0f, 96.0f); // size of spindle button
		Vector2 tspindlesize = new Vector2(Mathf.Floor(this.mPowerNodeSize.x * 0.5f), 96.0f); // size of spindle nodes
		Vector2 ttitlesize = new Vector2(this.mPowerNodeSize.x, FUITitleBar.cDefaultHeight); // size of title
		Vector2 tdialogsize = new Vector2(FVisCard.cSizeFullDetails.x * 4.0f + mList.ItemMargin.x * 3.0f, mPowerNodeSize.y - ttitlesize.y);  // used to determine size of the list panel
		// figure out how many rows - for vertical display of powers
		int tnumrows = 2;
		float trowwidth = tdialogsize.y - 156.0f;
		// limit list size
		this.mListSize = new Vector2(this.mPowerNodeSize.x - 192.0f, trowwidth);
        float tcontentsize = tdialogsize.y;
		// determine max size entries can take up
		float tboundedheight = Mathf.Floor(tcontentsize / tnumrows);
		float tboundedwidth = Mathf.Floor(tboundedheight / 420.0f * 300.0f);
		if ((tdialogsize.x / tboundedwidth) < 4f) {
			tboundedwidth = (tdialogsize.x / 4f) - mList.ItemMargin.x;
			tboundedheight = tboundedwidth * 420.0f / 300.0f;
		}
		this.mListEntrySize = FDeckBuilderInventoryEntry.CalculateSize(tboundedwidth, tboundedheight);
		// fix dialog size to size of deck list
		this.mListSize = this.mList.CreateSize(tdialogsize, this.mListEntrySize, this.mList.ItemMargin);
		
		// dock collider
		this.mCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size);
		
		// dock error section
		this.mErrorNode.DockInside(this.mPowersNode, InnerDock.Center, tspindlesize);
		this.mErrorLabel.DockInside(this.mErrorNode, InnerDock.Center, new Vector2(tspindlesize.x - 4.0f, tspindlesize.y - 4.0f), Vector2.zero);
		this.mErrorLabel.ClipWidth = tspindlesize.x - 4.0f;
		
		// dock widgets
		float tpopupmargin = 40.0f;
		this.mDialog.DockInside(this, InnerDock.Center, mPowerNodeSize);
		this.mPowersNode.DockInside(this, InnerDock.Center, mPowerNodeSize);
		this.mTitleBar.Layout(ttitlesize);
		this.mTitleBar.DockInside(this.mPowersNode, InnerDock.Top, ttitlesize, 0f, -this.mTitleBar.ExteriorMargin);
		this.mPowersBackground.DockInside(this.mPowersNode, InnerDock.Center, mPowerNodeSize);
		this.mPowersCollider.DockInside (this.mPowersNode, InnerDock.Center, mPowerNodeSize.x - tpopupmargin, mPowerNodeSize.y - tpopupmargin);
		this.mList.UpdateSizes(mListSize, mListEntrySize, Vector2.zero);
		this.mList.DockInside(this.mPowersNode, InnerDock.Bottom, mListSize, 64.0f, -32f);
		this.mList.LayoutListContents(true);
		this.mCreateButton.DockInside(this.mPowersNode, InnerDock.BottomLeft, tbuttonsize, -tmargin * 2f, tmargin);
		// Very wide screens get a wider gap between the list and the reminder label and a doubled
		// right margin.
		if (FApp.OnVeryWideScreen()) {
			this.mReminderLabel.DockCustom(this.mList, HorizSide.Right, 32f, this.mPowersNode, HorizSide.Right, -tmargin * 2f, this.mTitleBar, VertSide.Top, -tmargin, this.mCreateButton, VertSide.Bottom, tmargin);
		} else {
			this.mReminderLabel.DockCustom(this.mList, HorizSide.Right, 8f, this.mPowersNode, HorizSide.Right, -tmargin, this.mTitleBar, VertSide.Top, -tmargin, this.mCreateButton, VertSide.Bottom, tmargin);
		}
		
		// force recalc
		this.MarkDirtyRecursive();

		// reset scroll
		if (this.mList.ListItems.Count > 0) {
			this.mList.ScrollToIndex(0);
		}
	}

	private void HandleCreateButton(FUIButton button, FTouch touch) {
		FApp.SoundManager.PlaySoundSet("UIButton");
		DoCreate();
	}
	#endregion

	/// <summary>
	/// Resets faction, selection and list so a reused page starts empty; the null checks let it run
	/// whatever state the fields are in.
	/// </summary>
	protected void ClearData() {
		this.mDeckName = string.Empty;
		this.mFactionDBID = -1;
		this.mSimFaction = null;
		if (this.mPowers != null) {
			this.mPowers.Clear();
		}
		if (this.mList != null) {
			this.mList.RemoveItems(true);
		}
	}
	/// <summary>
	/// Puts the page in create mode. Returns false, leaving the page cleared, when no faction
	/// matches the id; the random starting powers are added later when the page reaches the stage,
	/// not here.
	/// </summary>
	public bool SetData(string deckName, int factionDBID) {
		ClearData();
		this.mCreatingDeck = true;
		this.mDeckName = deckName;
		this.mFactionDBID = factionDBID;
		this.mSimFaction = FSimFactionManager.GetFactionByDBID(this.mFactionDBID);
		if (this.mSimFaction == null) {
			return false;
		}
		this.mTitleBar.Title = FLoc.Format("DeckBuilder.PickPower.Title", new object[] {
            FLocUtil.VisibleName(this.mSimFaction),
            this.mSimFaction.DeckArt
		});
		// Button text is set again because pick mode replaces it.
		this.mCreateButton.SetText(FLoc.GetString("CreateDeck.ButtonCreate"));
		return true;
	}

	/// <summary>
	/// Pick mode: starts from the powers in currentPowers (null means none selected), titles the
	/// page with the deck name, and on accept hands the selection to the listeners instead of
	/// creating a deck.
	/// </summary>
	public bool SetDataJustPickingPowers(string deckName, int factionDBID, List<FSimProtoCard> currentPowers) {
		ClearData();
		this.mCreatingDeck = false;
		this.mDeckName = deckName;
		this.mFactionDBID = factionDBID;
		this.mSimFaction = FSimFactionManager.GetFactionByDBID(this.mFactionDBID);
		if (this.mSimFaction == null) {
			return false;
		}
		if (currentPowers != null) {
			this.mPowers.AddRange (currentPowers);
		}
		this.mTitleBar.Title = FLoc.Format("DeckBuilder.PickPower.Pick.Title", new object[] {
			deckName,
            this.mSimFaction.DeckArt
		});
		this.mCreateButton.SetText(FLoc.GetString("CreateDeck.ButtonChangePowers"));
		return true;
	}

	protected void DoCreate() {
		// check against cap, notify user that ok is premature if more power cards are needed
		if (this.mPowers.Count != FSimDeck.cDefaultPowerLimit) {
			FApp.SoundManager.PlaySoundSet("UIFail");
			// Removing any banner first makes TurnOnError reattach the node, so the message shows
			// again on top with a fresh two-second timer.
			TurnOffError(true);
			TurnOnError(FLoc.Format("DeckBuilder.PickPower.NotEnoughPowers", new object[] { FSimDeck.cDefaultPowerLimit }), false);
			// analytics
			AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "DeckCreationTryCreateWithInsufficientPower");
			return;
		}

		// create card if we are actually creating a deck
		if (this.mCreatingDeck) {
			bool tsuccess = FApp.HUD.PageDeckBuilder.CreateDeck(this.mDeckName, this.mFactionDBID, this.mPowers, false);
			if (tsuccess) {
				FApp.HUD.PageDeckEditorPicker.SwitchToDeckEditor(this.mDeckName);
			}
			// Cleared even when CreateDeck fails, so CloseDialog and HandleRemovedFromStage treat
			// the page as finished rather than returning to the create-deck page.
			this.mCreatingDeck = false;
		}
		else {
			if(mCurrentPowersAction != null) {
				mCurrentPowersAction(this.mPowers);
			}
		}

		// close the dialog
		CloseDialog();
	}

	#region Popup Management

	/// <summary>
	/// Attaches the banner to the dialog if needed, raises it above the cards and starts a
	/// two-second countdown that HandleUpdate uses to hide it; a call while it is already showing
	/// replaces the text and restarts the timer.
	/// </summary>
	public void TurnOnError(string text, bool immediate) {
		if (this.mErrorNode == null || this.mErrorLabel == null) {
			return;
		}
		
		if (this.mErrorNode.OnStage == false) {
			this.mErrorNode.SetParent(this.mDialog);
		}

		FApp.SoundManager.PlaySoundSet("UIFail");

		this.mErrorNode.MoveToTop();
		this.mErrorLabel.Text = text;
		this.mErrorTimer = 2.0f;
	}

	/// <summary>
	/// Does nothing when the banner is not attached; otherwise detaches it and stops the countdown.
	/// </summary>
	public void TurnOffError(bool immediate) {
		if (this.mErrorNode == null || this.mErrorNode.OnStage == false) {
			return;
		}
		
		this.mErrorNode.Unparent();
		this.mErrorTimer = 0.0f;
	}

	#endregion

	#region list management

	/// <summary>
	/// Toggles the entry's card in mPowers. A selected card is removed before the cap check, so
	/// deselecting always works and the check blocks only additions. For example, with the limit
	/// reached, tapping a selected card drops the count by one and clears its highlight, while
	/// tapping an unselected one shows the limit error and changes nothing. A null entry only
	/// refreshes the button tint.
	/// </summary>
	public void ClickOnPowerAt(FPageCreateDeckVisCardEntry entry) {
		bool selected = false;
		if (entry != null) {
			foreach(FSimProtoCard pc in mPowers) {
				if(pc == entry.SimProtoCard) {
					FApp.SoundManager.PlaySoundSet("UIDeselect");
					mPowers.Remove(pc);
					selected = true;

					// analytics
					AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "DeckCreationUnselectPower");
					// The break is needed: removing from mPowers inside the foreach would make the
					// next iteration throw.
					break;
				}
			}
			
			if (this.mPowers.Count >= FSimDeck.cDefaultPowerLimit) {
				TurnOnError(
					FLoc.Format(
						"DeckBuilder.Fail.AddCard.PowerLimit", 
						new object[] {
							FLocUtil.VisibleName(entry.SimProtoCard),
							FSimDeck.cDefaultPowerLimit
						}
					),
					false
				);
				// analytics
				AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "DeckCreationTrySelectPowerWhenReachCap");
				return;
			}
			
			if (!selected) {
				FApp.SoundManager.PlaySoundSet("UISelect");
				AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "DeckCreationSelectPower");
				mPowers.Add(entry.SimProtoCard);
			}
			
			// Highlight turns on when the card was added and off when it was removed.
			entry.ShowHighlight(!selected);
		}
		
		// update power text
		if (mPowers.Count != FSimDeck.cDefaultPowerLimit) {
			this.mCreateButton.Color = Color.grey;
		}
		else {
			this.mCreateButton.Color = Color.white;
		}
	}

	/// <summary>
	/// Lists every house power card of the faction, owned or not; ownership is checked on tap in
	/// SetSelected. Each entry gets its position in the list as its index.
	/// </summary>
	protected void FillCards() {
		// remove old
		this.mList.RemoveItems();
		List<FSimProtoCard> allHousePowerCards = GetHousePowerCards(mFactionDBID);

		// add new
		for (int i = 0; i < allHousePowerCards.Count; i++) {
			FPageCreateDeckVisCardEntry tentry = new FPageCreateDeckVisCardEntry(i);
			tentry.SetProtoCard(allHousePowerCards[i], FVisCard.Modes.Self);
			tentry.AddHandlePressed(SetSelected);
			tentry.AddHandleInfoPressed(SetInfoPressed);
			this.mList.AddItem(tentry);
		}
	}
	/// <summary>
	/// Rejects with an error any card the player owns no copies of, and any tap when player data or
	/// the card is missing, instead of selecting it.
	/// </summary>
	protected void SetSelected(FPageCreateDeckVisCardEntry entry, FSimProtoCard simProtoCard) {
		if (FApp.PlayerMeta == null || simProtoCard == null || FApp.PlayerMeta.CardsOwned(simProtoCard.Name) == 0) {
			// analytics
			AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "DeckCreationSelectPowerDoNotHave");

			FApp.HUD.PageHousePowerPicker.TurnOnError(FLoc.Format("DeckBuilder.Fail.DoNotHaveAnyOfCard", new object[] { FLocUtil.VisibleName(simProtoCard) }), false);
			return;
		}

		ClickOnPowerAt(entry);
	}
	protected void SetInfoPressed(FSimProtoCard protoCard) {
		if (protoCard == null) {
			return;
		}
		ShowPopupCard(protoCard);
	}

	/// <summary>
	/// Highlights entries whose card is in mPowers, matched by reference; it needs FillCards to
	/// have run so the preselected or passed-in powers show as chosen.
	/// </summary>
	protected void InitialHighlight () {
		foreach (FSimProtoCard pc in mPowers) {
			for (int i = 0; i < mList.ListItems.Count; i++) {
				FPageCreateDeckVisCardEntry tentry = this.mList.GetItem(i) as FPageCreateDeckVisCardEntry;
				if(tentry != null && tentry.SimProtoCard == pc) {
					tentry.ShowHighlight(true);
				}
			}
		}
	}
	#endregion

	#region Input Management

	/// <summary>
	/// Escape closes without accepting; Return acts like the create button, including its size
	/// check.
	/// </summary>
	public override bool HandleInput() {
		if (Input.GetKeyDown(KeyCode.Escape)) {
			FApp.SoundManager.PlaySoundSet("UIButton");
			CloseDialog();
			return true;
		}
		if (Input.GetKeyDown(KeyCode.Return)) {
			FApp.SoundManager.PlaySoundSet("UIButton");
			DoCreate();
			return true;
		}
		return false;
	}

	protected void HandleScreenColliderTouchRelease(FUICollider _collider, FTouch touch) {
		CloseDialog();
	}

	/// <summary>
	/// mCreatingDeck is still true here only when a create-mode page closes without a deck, since
	/// DoCreate clears it first; that case slides right, while pick mode and a finished creation
	/// scale out.
	/// </summary>
	protected void CloseDialog() {
		FApp.SoundManager.PlaySoundSet("UIButtonClose");

		if (mCreatingDeck) {
			// analytics
			AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "DeckCreationTryCreateDeck");

			this.TransitionStyle = TransitionStyles.Right;
		} else {
			// analytics
			AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "DeckCreationClosePowerPickerPage");

			this.TransitionStyle = TransitionStyles.Scale;
		}
		TransitionOut (this.mDialog);
	}

	#endregion

	#region Transition

	public override void TransitionOut() {
		TransitionOut(this.mDialog);
	}
	
	/// <summary>
	/// Order matters: random picks must be in mPowers before InitialHighlight, and FillCards must
	/// fill the list before LayoutPage sizes it and InitialHighlight looks up entries.
	/// </summary>
	public override void HandleAddedToStage() {
		base.HandleAddedToStage();
		FApp.SoundManager.PlaySoundSet("UI.PowersUI");

		// Create mode starts from random owned powers; pick mode keeps the powers passed to
		// SetDataJustPickingPowers.
		if (mCreatingDeck) {
			// pick random powers
			PickRandomPowers(FSimDeck.cDefaultPowerLimit);
		}	

		FillCards();
		LayoutPage();
		InitialHighlight ();

		TransitionIn(this.mDialog);
	}
	
	/// <summary>
	/// Leaving while still in create mode pushes the create-deck page back with a left slide; the
	/// flag is then cleared so this happens once. The dialog scale is reset to 1 for the next
	/// showing.
	/// </summary>
	public override void HandleRemovedFromStage() {
		base.HandleRemovedFromStage();

		// if we were creating deck, go back to resume creation
		if (mCreatingDeck) {
			FApp.HUD.PageCreateDeck.TransitionStyle = TransitionStyles.Left;
			FApp.HUD.PushPage(FApp.HUD.PageCreateDeck, true, false);
            this.mCreatingDeck = false;
        }

		this.mDialog.Scale = 1.0f;
	}

	#endregion

	/// <summary>
	/// Returns all faction cards tagged HousePowerCard, regardless of ownership, as a new list.
	/// </summary>
	protected List<FSimProtoCard> GetHousePowerCards(int factionDBID) {
		List<FSimProtoCard> tmpProtoCards = new List<FSimProtoCard> ();
		List<FSimProtoCard> housePowerProtoCards = new List<FSimProtoCard> ();
		// Get faction cards.
		FSimProtoCardManager.GetProtoCardsByFactionDBID (factionDBID, true, tmpProtoCards);
		// filter by house power card
		housePowerProtoCards = tmpProtoCards
			.Where (c => c.IsTag ("HousePowerCard"))
			.ToList ();
		return housePowerProtoCards;
	}

	/// <summary>
	/// Counts the banner timer down by frame time and hides the banner once it reaches about zero;
	/// highlighted entries are redrawn every frame.
	/// </summary>
	protected override void HandleUpdate () {
		base.HandleUpdate();
		
		if (this.mErrorTimer > 0.0f) {
			this.mErrorTimer -= Time.deltaTime;
			if (this.mErrorTimer <= Mathf.Epsilon) {
				TurnOffError(false);
			}
		}

		// redraw highlights
		this.RedrawHighlightEntries();
	}

	protected void RedrawHighlightEntries() {
		// Each list item is cast to FPageCreateDeckVisCardEntry, the only type FillCards adds.
		foreach (FPageCreateDeckVisCardEntry entry in this.mList.ListItems) {
			if (entry.IsHighlight) {
				entry.Redraw (true, true, true);
			}
		}
	}

	/// <summary>
	/// Draws up to powerCap distinct cards from the owned house powers, removing each pick from the
	/// pool so none repeats; with fewer owned than the cap, all of them are taken. Nothing is added
	/// when player data is missing or none are owned. Picks are appended to mPowers without
	/// clearing it.
	/// </summary>
	protected void PickRandomPowers(int powerCap) {
		List<FSimProtoCard> housePowerProtoCards = GetAvailableHousePowerCards(mFactionDBID);
		if (housePowerProtoCards == null || housePowerProtoCards.Count <= 0) {
			return;
		}
		FRandom rng = new FRandom();
		for (int i = 0; i < powerCap && housePowerProtoCards.Count > 0; i++) {
			int tindex = rng.RangeInt(0, housePowerProtoCards.Count - 1);
			FSimProtoCard tprotocard = housePowerProtoCards[tindex];
			housePowerProtoCards.RemoveAt(tindex);
			mPowers.Add(tprotocard);
		}
	}

	/// <summary>
	/// Returns null, not an empty list, when there is no player data; otherwise the faction's house
	/// power cards with at least one copy owned.
	/// </summary>
	protected List<FSimProtoCard> GetAvailableHousePowerCards(int factionDBID) {
		FPlayerMeta playerMeta = FApp.PlayerMeta;
		if (playerMeta == null) {
			return null;
		}

		List<FSimProtoCard> tmpProtoCards = new List<FSimProtoCard> ();
		List<FSimProtoCard> housePowerProtoCards = new List<FSimProtoCard> ();
		// Get faction cards.
		FSimProtoCardManager.GetProtoCardsByFactionDBID (factionDBID, true, tmpProtoCards);

		// filter by card I have and fit for the faction
		housePowerProtoCards = tmpProtoCards
			.Where (c => 
				c.IsTag ("HousePowerCard") &&
				playerMeta.CardsOwned (c.Name) > 0
			).ToList ();
		return housePowerProtoCards;
	}
}
