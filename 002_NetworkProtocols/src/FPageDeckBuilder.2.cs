using System;
using System.Collections.Generic;
using UnityEngine;
using Facepunch.Steamworks;

using TangoMeta;
using TangoSim;


/// <summary>
/// Target counts a deck builder aims for; nothing in this class enforces them.
/// </summary>
public class FDeckBuildDesc
{
    public FDeckBuildDesc()
    {
    }

    public float AverageManaTarget
    {
        get;
        set;
    }

    public int HeroTarget
    {
        get;
        set;
    }
    public int SpellTarget
    {
        get
        {
            // Spell slots are whatever remains of the default card limit after heroes, so with a
            // limit of 30 and a HeroTarget of 8 this gives 22.
            return (int)(FSimDeck.cDefaultCardLimit - HeroTarget);
        }
    }
}

/// <summary>
/// Modal picker listing the player's decks. Slot 0 is always the create-deck entry, then one entry
/// per deck, then placeholder slots up to MaxPlayerDecks + 1.
/// </summary>
public class FPageDeckEditorPicker : FPageGameMode
{
	protected event System.Action<string> mChoiceChangedEvent;

	// Fields
	protected FSlicedSprite mDialogBackground;

    protected FUITitleBar mTitleBar;
    protected FUIScrollListGrid mDeckList;
    protected FDeckPickerEntry2 mAddDeckEntry;

    protected bool mShowScrollbar;
    protected FLabel mInstructions;

    protected List<FDeckPickerEntry2> mListEntries = new List<FDeckPickerEntry2>();
    protected List<FDeckPickerEntry2> mExtraEntries = new List<FDeckPickerEntry2>();

	public FUIScrollListGrid DeckList { get { return mDeckList; } }
	public FUITitleBar TitleBar { get { return mTitleBar; } }

	protected event Action HandleCollectionClose;

	/// <summary>
	/// Removing before adding keeps one subscription per handler even if this is called repeatedly.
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

    // Constructors
	public FPageDeckEditorPicker(string name) : base(name, false)
    {
        TransitionDialogInEaseType = GoEaseType.BackOut;
        TransitionDialogOutEaseType = GoEaseType.Linear;
        TransitionDialogInTime = 0.25f;
        TransitionDialogOutTime = 0.15f;
        TransitionFadeInTime = 0.1f;
        TransitionFadeOutTime = 0.1f;

        TransitionStyle = TransitionStyles.ScalePosition;

        Modal = true;
		SepiaUnder = false;

		mDialogBackground = new FSlicedSprite(Name + ".DialogBackground", "DialogBackground002.png");
		mDialogBackground.SetParent(mContents);

		mTitleBar = new FUITitleBar(Name + ".TitleBar");
		mTitleBar.SetTitle(FLoc.GetString("DeckPicker.TitlePregame"));
		mTitleBar.SetCloseButton(HandleBackButton);
		mTitleBar.SetCloseButtonAsBack();
		mTitleBar.SetParent(mContents);

		mDeckList = new FUIScrollListGrid(Name + ".DeckList", FUIScrollListGrid.Orientations.Horizontal, mShowScrollbar);
		mDeckList.ItemMargin = new Vector2(0f, 8f);
		mDeckList.SetParent(mContents);
		mDeckList.ClipToExtents = true;

		mInstructions = new FLabel(Name + ".Instructions", "DefaultStyleLight", FLoc.GetString("DeckPicker.Instructions"), 36, true, true);
		mInstructions.SetParent(mContents);
		mInstructions.Color = FColorNames.Get("UIDetail");
    }

	// Methods
    public override void LayoutPage()
    {
        base.LayoutPage();

        // With no scrollbar the scroll area has zero size, so it adds nothing to the dialog or
        // list heights below.
        var scrollSize = mShowScrollbar ? new Vector2(0f, 32f) : Vector2.zero;

        int halfContentHeight = Mathf.FloorToInt(mContentsSize.y * FPageTabbed.cGridScale);
        Vector2 dialogSize = new Vector2(mContentsSize.x - 72f, halfContentHeight + scrollSize.y);
        Vector2 titleSize = new Vector2(dialogSize.x, FUITitleBar.cDefaultHeight);

        // Determine the browser size and size of individual decks
        Vector2 deckSelectSize = new Vector2(400f, 250f);
        // Leaves a 64 unit margin on each side of the list.
        float listWidth = dialogSize.x - 2.0f * 64f; // edgeMargin of 64f for list

        // Trim the list width a bit when it is close to a multiple of the deck width
        int modules = (int) listWidth % (int) deckSelectSize.x;
        float snapTolerance = deckSelectSize.x * 0.25f;
        // If the width sits within a quarter deck (100) of a multiple of 400, it is trimmed. For
        // example, 1220 gives a remainder of 20 and is trimmed by 80 to 1140. 1580 gives 180 short
        // of 400 and is trimmed by 100 + 180 - 400... only when the gap is under 100, e.g. 1590 is
        // trimmed by 90 to 1500.
        if (modules < (int) snapTolerance)
        {
            listWidth -= (snapTolerance - modules);
        }
        else if (deckSelectSize.x - modules < (int)snapTolerance)
        {
            listWidth -= (snapTolerance - (deckSelectSize.x - modules));
        }
         
        Vector2 deckListSize = new Vector2(listWidth, dialogSize.y - scrollSize.y * 2f - 160f);

        if (mShowScrollbar)
        {
            scrollSize.x = deckListSize.x;
        }

        // The vertical offset scales with the contents height relative to the default, so the
        // dialog shifts proportionally on other resolutions.
        mDialogBackground.DockInside(mContents, InnerDock.Center, dialogSize, 0f, 
			Mathf.Floor(72*mContentsSize.y/FPageTabbed.cDefaultContentsHeight));

        mTitleBar.Layout(titleSize);
        mTitleBar.DockInside(mDialogBackground, InnerDock.Top, titleSize, 0f, -mTitleBar.ExteriorMargin); 

        
        // The bottom offset reserves room for the scroll area twice, matching the doubled scroll
        // height subtracted from the list height.
        mDeckList.DockInside(mDialogBackground, InnerDock.Bottom, deckListSize, 0f, 16f + scrollSize.y * 2f);
        mDeckList.UpdateSizes(deckListSize, deckSelectSize, scrollSize);

		// The instructions share the bottom dock with the deck list but use a smaller offset, so
		// they sit below the list.
		mInstructions.DockInside(mDialogBackground, InnerDock.Bottom, 700, 72, 0, 10f);
	}

	/// <summary>
	/// Set once the card-replace prompt has been shown. It is never reset here, so the prompt
	/// appears at most once per page instance.
	/// </summary>
	bool mAskedAboutCardReplaceFlowAlready = false;

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        // Entries are filled before the transition so the dialog animates in with its contents.
        FillEntries();

        TransitionIn(mDialog);


		int levelFinished;
		int lastLevelFinish = FApp.GetLastLevelFinished("CouncilCampaign", out levelFinished);

		// The card-replace tutorial is offered only after a pack purchase or campaign level 2.
		// Neither replace flow may be complete, and the current deck must belong to Faction000.
		if (FApp.PlayerMeta != null
			&& (FApp.PlayerMeta.GetNumberPackPurchases("Any") > 0 || lastLevelFinish >= 2)
			&& !FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.CardReplaceFlow)
			&& !FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.CardReplaceFlow)
			&& FApp.PlayerMeta.SimDecks != null
			&& FApp.PlayerMeta.SimDecks.GetCurrentDeck() != null
			&& FApp.PlayerMeta.SimDecks.GetCurrentDeck().FactionID == TangoSim.FSimFactionManager.GetFaction("Faction000").DBID)
        {
			// FillEntries runs again when teaching completes, refreshing the list.
			BeginTeaching("DeckEditEditorIntro", FillEntries);
        }
    }

	public override void BeginTeaching(string module, Action completeAction = null)
	{
		// Only one teaching session may run at a time; later requests are dropped.
		if (mIsTeaching)
			return;

		if (module == "DeckEditEditorIntro")
		{
			module = "DeckEditEditorIntro";

			// If the dialog can't be set up, teaching is closed right away and the completion
			// action still runs, so callers always get their callback.
			if (!SetupDeckEditEditorIntroFlow())
			{
				CompleteTeaching();

				if (completeAction != null)
					completeAction();
				return;
			}
		}

		base.BeginTeaching(module, completeAction);
	}

    private bool SetupDeckEditEditorIntroFlow()
    {
        // Without the HUD blade, the accept button would have nothing to call.
        if (FApp.HUD == null || FApp.HUD.PageBlade == null || mAskedAboutCardReplaceFlowAlready)
            return false;

        // Set before the dialog is built, so the prompt is never offered twice.
        mAskedAboutCardReplaceFlowAlready = true;

        var button1 = FUI.Buttons.AllocateStandardButton(
            "FlowProgress.CardReplace.PageRewards.Button", BeginDeckTeach, false, FUI.Buttons.StandardButtonBackgroundColor.cGreen);
        var button2 = FUI.Buttons.AllocateStandardButton(
            "LaterButton", CancelDeckTeach, false, FUI.Buttons.StandardButtonBackgroundColor.cBlue);

        var title = FLoc.GetString("FlowProgress.CardReplace.DeckEditor.Title");
        var body = FLoc.GetString("FlowProgress.CardReplace.DeckEditor.Body");

        var paddedInBottom = AddTeachDialogueCustomButtons(FPageBlade.cTeachAvatar, 
			title, body, button1, button2, null, null, InnerDock.Right, null, true, true, 0, -300);
        paddedInBottom.DimValues = new TeachingDimValues(true);

        AddTeachDialogueClose();

        return true;
    }

    private void BeginDeckTeach(FUIButton arg1, FTouch arg2)
    {
        FApp.HUD.PageBlade.CheckCardReplaceFlow();
    }

    private void CancelDeckTeach(FUIButton arg1, FTouch arg2)
    {
        CompleteTeaching();
    }

    public override void TransitionOut()
    {
        TransitionOut(mDialog);
    }

    protected void FillEntries()
    {
        // Items are detached without being destroyed so the cached entries can be reused below.
        mDeckList.RemoveItems(false);

        int listCount = 0;
        int currentListEntries = mListEntries.Count;

        FDeckPickerEntry2 entry = null;

        if (FApp.PlayerMeta != null)
        {
            foreach (FSimDeck deck in FApp.PlayerMeta.SimDecks.Decks)
            {
                // Existing entries are reused by position and new ones are created only when there
                // are more decks than before. Entry names are positional indexes, not deck names.
                if (currentListEntries > listCount)
                {
                    entry = mListEntries[listCount];
                }
                else
                {
                    entry = new FDeckPickerEntry2(listCount.ToString(), this.HandleSelectDeckButton);
                    mListEntries.Add(entry);
                }

                entry.SetData(deck);
                listCount++;
            }
        }

        // Surplus entries from a previous fill are removed from the end and cleaned up, so the
        // cache always matches the deck count.
        for (int i = currentListEntries - 1; i >= listCount; --i)
        {
            entry = mListEntries[i];
            mListEntries.RemoveAt(i);
            FNode.Cleanup(entry);
        }

        // The create-deck entry is built once and kept across refills.
        if (mAddDeckEntry == null)
        {
            mAddDeckEntry = new FDeckPickerEntry2("AddDeck", this.HandleAddDeckButton, true);
            mAddDeckEntry.SetAddDeckData();
        }

        // The create-deck entry must be added first; ScrollToEntry relies on it occupying index 0.
        mDeckList.AddItem(mAddDeckEntry);

        foreach (FDeckPickerEntry2 listEntry in mListEntries)
        {
            mDeckList.AddItem(listEntry);
        }

        // The +1 accounts for the create-deck slot. If the decks already fill or exceed this,
        // numExtraSpots is zero or negative and no placeholders are added.
        int numSpots = (int) TangoMeta.FMeta.GameVariables.MaxPlayerDecks;
        numSpots += 1;
        int numExtraSpots = numSpots - mDeckList.NumberItems;

        for (int i = 0; i < numExtraSpots; ++i)
        {
            if (mExtraEntries.Count <= i)
            {
                // Placeholders are cached by index and reused. Pressing one behaves like the
                // create-deck entry.
                mExtraEntries.Add(new FDeckPickerEntry2("ExtraSpot", this.HandleAddDeckButton, true));
                mExtraEntries[i].SetDummyData();
            }

            mDeckList.AddItem(mExtraEntries[i]);
        }

        mDeckList.LayoutListContents(true, true);
        mDeckList.ScrollToLeft();
    }

    protected void HandleBackButton()
    {
        CloseDialog();
    }

    protected void CloseDialog()
    {
		FApp.SoundManager.PlaySoundSet("UIBack");
        TransitionOut(mDialog);

        // Close listeners run after the out-transition starts, not after it finishes.
        if (HandleCollectionClose != null)
            HandleCollectionClose();
    }

    protected void HandleDeselect()
    {
    }

    public override bool HandleInput()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            CloseDialog();
            return true;
        }

        return false;
    }

    public void HandleSelectDeckButton(FUICollider collider, bool isValid)
    {
        // The deck is identified by the entry's node name. This handler ignores isValid.
        string deckName = collider.Parent.Name;

        if (string.IsNullOrEmpty(deckName))
            return;

        SwitchToDeckEditor(deckName);
    }

    public void SwitchToDeckEditor(string deckName)
    {
        if (mChoiceChangedEvent != null)
            mChoiceChangedEvent(deckName);

        FApp.HUD.PageCollectionSelector.SelectDeckToEdit();
        TransitionOut(mDialog);
    }

    public void HandleAddDeckButton(FUICollider collider, bool isValid)
    {
        if (FApp.PlayerMeta == null)
            return;

        // The deck limit is checked first, so the fail sound and error take priority over the
        // other blocks.
        if (!FApp.PlayerMeta.CanCreateDeck())
        {
            FApp.SoundManager.PlaySoundSet("UIFail");
            FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("DeckBuilder.AtMaxDecks"), true);
            return;
        }

        // When blocked, only the button sound plays and nothing else happens.
        if (FApp.MetaManager.TryConcernBlock())
        {
            FApp.SoundManager.PlaySoundSet("UIButton");
            return;
        }

		FApp.SoundManager.PlaySoundSet("UIButton");

        // A locked feature shows an explanation dialog instead of opening the create page.
        if (!FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.DeckEditing))
        {
            FApp.HUD.OpenOkDialog(
                FVisPlayerFeatureHelper.GetFeatureString(PlayerFeatures.DeckEditing),
                FVisPlayerFeatureHelper.GetFeatureLockedString(PlayerFeatures.DeckEditing));

            return;
        }

        AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "DeckCreationVisitNewDeckPage");

        // push the create deck page
        FApp.HUD.PageCreateDeck.TransitionStyle = TransitionStyles.Scale;
        FApp.HUD.PushPage(FApp.HUD.PageCreateDeck);
    }

    public void AddChoiceChangedEvent(System.Action<string> d)
    {
        mChoiceChangedEvent -= d;
        mChoiceChangedEvent += d;
    }

    protected FDeckPickerEntry2 FindEntryWithDeck(FSimDeck deck)
    {
        for (int i = 0; i < mListEntries.Count; ++i)
        {
            if (mListEntries[i].Name == deck.Name)
                return mListEntries[i];
        }

        return null;
    }

    protected FDeckPickerEntry2 FindEntryWithFaction(FSimFaction faction)
    {
        for (int i = 0; i < mListEntries.Count; ++i)
        {
            if (mListEntries[i].Deck == null)
                continue;

            if (mListEntries[i].Deck.FactionID == faction.DBID)
                return mListEntries[i];
        }

        return null;
    }

    public void ScrollToEntry(FDeckPickerEntry2 entry, bool animate = false, Action scrollCompletedAction = null)
    {
        // Deck entries are offset by one because of the leading create-deck slot. An entry not in
        // the list gives IndexOf -1, so it scrolls to index 0.
        int index = mListEntries.IndexOf(entry) + 1; // +1 for 'add deck' entry at beginning
        mDeckList.ScrollIndexToLeft(index);
        // animate is not used; the completion action is attached after the scroll call.
        mDeckList.ScrollCompleteAction = scrollCompletedAction;
    }

    public FDeckPickerEntry2 DeckSelectionForCardReplaceFlow()
    {
        if (FApp.PlayerMeta == null)
            return null;

        // A zero id means no card was stored for the flow, so no entry is chosen.
        int cardID = FPageShell.GetTeachResource<int>("CardReplaceFlow.CardDBID");
        if (cardID == 0)
            return null;

        FSimProtoCard protoCard = FSimProtoCardManager.GetProtoCardByDBID(cardID);
        if (protoCard == null)
            return null;

        FSimFaction faction = FSimFactionManager.GetFactionByDBID(protoCard.FactionID);
        if (faction == null)
            return null;

        // Returns the first deck of the card's faction, in list order.
        FDeckPickerEntry2 entry = FindEntryWithFaction(faction);
        if (entry == null)
            return null;

        ScrollToEntry(entry, false);

        return entry;
    }

    public FDeckPickerEntry2 DeckSelectionForDeckEditFlow()
    {
        FDeckPickerEntry2 entry = null;

        for (int i = 0; i < mListEntries.Count; ++i)
        {
            if (mListEntries[i].Deck == null)
                continue;

            // Without player meta or decks, the first entry that has a deck is accepted.
            if (FApp.PlayerMeta != null && FApp.PlayerMeta.SimDecks != null
                && mListEntries[i].Deck != FApp.PlayerMeta.SimDecks.GetCurrentDeck())
                continue;

            entry = mListEntries[i];
            break;
        }

        if (entry == null)
            return null;

        ScrollToEntry(entry, false);

        return entry;
    }
}
