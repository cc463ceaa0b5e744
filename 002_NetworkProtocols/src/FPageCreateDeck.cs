/*
 * Runs a modal dialog where the player names a new deck and picks a faction before moving on to a
 * power picker page. Each time the page goes on stage it lays out the dialog, rebuilds the faction
 * posters in a horizontal grid, prefills a deck name and selects a default faction. Tapping a
 * poster calls SetFaction on the page, which moves the highlight, updates the info text and the
 * lock icon. Next or Return validates the choice and sets mTransitToNextPage before closing.
 * HandleRemovedFromStage reads that flag and pushes PageHousePowerPicker with the typed name and
 * chosen faction ID.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TangoSim;
using System.Linq;

/// <summary>
/// The page owns the node tree in its constructor, and LayoutPage places it. Keyboard focus is
/// tracked in mFocusNode and registered with Futile, with mTabNodes setting the Tab order.
/// </summary>
public class FPageCreateDeck:FUIPage
{
    /// <summary>
    /// Inset from the background's bottom corners for the Next button and the info label.
    /// </summary>
    public static readonly float cMargin = 48.0f;
    /// <summary>
    /// Static because the instance field initializer of mScrollListSize reads it, and C# field
    /// initializers cannot read instance fields.
    /// </summary>
    protected static float mScrollListMarginX = 48.0f;
    /// <summary>
    /// Dialog size shared by the dialog node, its background and collider, and the title bar width.
    /// </summary>
    protected Vector2 mSize = new Vector2(1280.0f, 1024.0f);
    protected FUICollider mCollider;
    protected FUICollider mDialogCollider;
    /// <summary>
    /// Node currently registered with Futile as focus; while null, HandleUpdate keeps calling
    /// SetInitialFocus.
    /// </summary>
    protected FNode mFocusNode;
    /// <summary>
    /// Tab order, also used as the whitelist for HandleChildWantFocus.
    /// </summary>
    protected List<FNode> mTabNodes = new List<FNode>();
    protected FNode mDialog;
    protected FSlicedSprite mBackground;
    protected FUITitleBar mTitleBar;
    protected FNode mNameNode;
    protected FLabel mNameLabel;
    protected FSlicedSprite mDeckNameTextBackground;
    protected FTextEntry mDeckNameTextEntry;
    protected FUIButton mNextButton;
    protected List<FPageCreateDeckFactionEntry> mFactionEntries = new List<FPageCreateDeckFactionEntry>();
    /// <summary>
    /// DBID of the selected faction, handed to the power picker page.
    /// </summary>
    protected int mFactionID;
    /// <summary>
    /// Set only by DoTransitToNextPage after validation; CloseDialog and HandleRemovedFromStage
    /// read it, and the latter clears it.
    /// </summary>
    protected bool mTransitToNextPage;
    /// <summary>
    /// Name prefilled into the text entry, compared with the final text to detect whether the
    /// player edited it.
    /// </summary>
    protected string mGeneratedDeckName;

    protected FUIScrollListGrid mFactionScrollList;
    protected FLabel mInfoLabel;
    /// <summary>
    /// Three default posters plus two margins: 330*3 + 48*2 = 1086 wide, 525 tall.
    /// </summary>
    protected Vector2 mScrollListSize = new Vector2(FPageCreateDeckFactionEntry.cPosterSize.x * 3.0f + mScrollListMarginX*2, FPageCreateDeckFactionEntry.cPosterSize.y);
    
    /// <summary>
    /// Makes SetInitialFocus act once per showing; reset in HandleAddedToStage.
    /// </summary>
    protected bool mInitialFocusSet;

    protected FSprite mLockedIcon;
    protected bool mLocked;

    #region Public Accessors

    public Vector2 Size{get{return mSize;}}

    #endregion
    
    /// <summary>
    /// Only builds and parents nodes; positions and sizes are set in LayoutPage.
    /// </summary>
    public FPageCreateDeck(string name):base(name)
    {
        Modal = true;
        SepiaUnder = true;
        TransitionStyle = TransitionStyles.Scale;

        // Sized to the whole screen in LayoutPage; a release on it closes the page.
        mCollider = new FUICollider(Name+".Collider");
        mCollider.SetParent(this);
        mCollider.AddSignalRelease(HandleScreenColliderTouchRelease);

        mDialog = new FNode(Name+".Dialog");
        mDialog.SetParent(this);

        mBackground = new FSlicedSprite(Name+".Background", "DialogBackground004.png");
        mBackground.SetParent(mDialog);
        // Release inside the dialog background clears keyboard focus instead of closing.
        mDialogCollider = new FUICollider(Name+".DialogCollider");
        mDialogCollider.SetParent(mBackground);
        mDialogCollider.AddSignalRelease(HandleDialogColliderTouchRelease);

        mTitleBar = new FUITitleBar(Name+".TitleBar");
        mTitleBar.SetTitle(FLoc.GetString("DeckBuilder.CreateDeck.Title"));
        mTitleBar.SetCloseButton(CloseDialog);
        mTitleBar.SetParent(mBackground);

        mNameNode = new FNode(Name+".NameNode");
        mNameNode.SetParent(mBackground);

        mNameLabel = new FLabel(Name+".NameNode.NameLabel", "DefaultStyleLight", String.Empty, 48.0f, true, true, false);
        mNameLabel.SetParent(mNameNode);
        mNameLabel.Justify(FNode.Sides.Right, FNode.Sides.Bottom);
        mNameLabel.Text = FLoc.GetString("CreateDeck.NameLabel");
        mNameLabel.Color = FUI.Colors.UITitle;
       
        mDeckNameTextBackground = new FSlicedSprite(Name+".NameNode.NameTextBackground", "BlackSquare.png");
        mDeckNameTextBackground.SetParent(mNameNode);

        // Input is capped at FSimDeck.cMaximumNameLength; DoTransitToNextPage checks the length
        // again before moving on.
        mDeckNameTextEntry = new FTextEntry(Name+".NameNode.TextEntry", "DefaultStyleLight", 48.0f, HorizSide.Left, VertSide.CenterY, FSimDeck.cMaximumNameLength, false, true);
        mDeckNameTextEntry.SetKeyboardAutocorrect(false);        
        mDeckNameTextEntry.SetParent(mNameNode);
        // Focus requests from the entry go through HandleChildWantFocus, which accepts only nodes
        // in mTabNodes.
        mDeckNameTextEntry.AddHandleWantFocus(HandleChildWantFocus);

        mNextButton = new FUIButton(Name + ".CreateButton");
        mNextButton.SetBackground("SpindleButtonBlue.png");      
        mNextButton.SetForegroundColor(FUI.Colors.UIBody);
        mNextButton.SetText(FLoc.GetString("NextButton"), "DefaultStyleStroke", 36, 14);        
        mNextButton.AddHandleRelease(HandleButtonNext);
        mNextButton.SetTextShrinkToFitContainer(false);
        mNextButton.SetTextWrap(true);
        mNextButton.SetParent(mDialog);

        // Starts attached; SetLocked detaches or reattaches it to match the selected faction.
        mLockedIcon = new FSprite(Name + ".LockedIcon", "Lock2.png");
        mLockedIcon.SetParent(mNextButton);
        Vector2 margin = Vector2.zero;
        // Item margin of 48 separates posters horizontally.
        mFactionScrollList = new FUIScrollListGrid("FactionScrollList", FUIScrollListGrid.Orientations.Horizontal, false);
        mFactionScrollList.UpdateSizes(mScrollListSize, FPageCreateDeckFactionEntry.cPosterSize, margin);
        mFactionScrollList.ItemMargin = new Vector2(mScrollListMarginX, 0.0f);    
        mFactionScrollList.SetParent(mDialog);  
        mFactionScrollList.ClipToExtents = false;
      
        mInfoLabel = new FLabel(Name + ".NameNode.NameLabel", "DefaultStyleLight", String.Empty, 36.0f, true, true, false);
        mInfoLabel.SetParent(mDialog);
        mInfoLabel.Text = String.Empty;
        mInfoLabel.Wrap = true;
        mInfoLabel.Color = FUI.Colors.UIBody;

        // Tab cycles from the name entry to the Next button and wraps.
        mTabNodes.Add(mDeckNameTextEntry);
        mTabNodes.Add(mNextButton);
    }

    /// <summary>
    /// Runs on every HandleAddedToStage, so the faction list is rebuilt each time the page is
    /// shown.
    /// </summary>
    public override void LayoutPage()
    {
        base.LayoutPage();
        Vector2 titleBarSize = new Vector2(mSize.x, FUITitleBar.cDefaultHeight);
        mCollider.DockInside(this, InnerDock.Right, Futile.Screen.Size, 0.0f, 0.0f);

        mDialog.DockInside(this, InnerDock.Right, mSize, 0.0f, 0.0f);
        mBackground.DockInside(mDialog, InnerDock.Left, mSize, 0.0f, 0.0f);
        mDialogCollider.DockInside(mBackground, InnerDock.Right, mSize, 0.0f, 0.0f);
        mTitleBar.Layout(titleBarSize);
        // Docked at the background's top edge, lifted by the title bar's exterior margin.
        mTitleBar.DockInside(mBackground, InnerDock.Left, titleBarSize, 0.0f, -mTitleBar.ExteriorMargin);

        // Name row of 850x72: label takes 20% (170), entry background the remaining 680.
        Vector2 fullNameSize = new Vector2(850.0f, 72.0f);
        Vector2 nameLabelSize = new Vector2(fullNameSize.x * 0.2f, fullNameSize.y);
        Vector2 nameEntrySize = new Vector2(fullNameSize.x-nameLabelSize.x, fullNameSize.y);


        // Row sits 156 below the background's top edge.
        mNameNode.DockInside(mBackground, InnerDock.Left, fullNameSize, 0.0f, -117.0f - 39.0f);
        mNameLabel.DockInside(mNameNode, InnerDock.TopLeft, nameLabelSize, 0.0f, 0.0f);
        mDeckNameTextBackground.DockInside(mNameNode, InnerDock.TopRight, nameEntrySize, 0.0f, 0.0f);
        if(FApp.IsOnPC())
        {
            // On PC the entry is narrowed by row height plus 8, so 680 - 80 = 600 wide.
            mDeckNameTextEntry.DockInside(mDeckNameTextBackground, InnerDock.TopLeft, nameEntrySize.x - (fullNameSize.y + 8.0f), nameEntrySize.y, 0.0f, 0.0f);
        }else
        {
            mDeckNameTextEntry.DockInside(mDeckNameTextBackground, InnerDock.TopLeft, nameEntrySize, 0.0f, 0.0f);
        }

        mFactionScrollList.DockInside(mBackground, InnerDock.Right, mScrollListSize, 0.0f, -48.0f);

        // Entries are recreated, so SetFaction must run afterwards to reapply the highlight to the
        // new items.
        AddFactionItemsToList();
        SetFaction(mFactionID);

        mNextButton.DockInside(mBackground, InnerDock.BottomRight, new Vector2(300, 96), -cMargin, cMargin);
        mInfoLabel.DockInside(mBackground, InnerDock.BottomLeft, new Vector2(800, 128), cMargin, cMargin);

        mLockedIcon.DockInside(mNextButton, InnerDock.TopRight, new Vector2(64, 64), -8, 0);
        MarkDirtyRecursive();
    }

    /// <summary>
    /// Clears the grid and adds one entry per non-neutral faction, each wired to call SetFaction on
    /// release.
    /// </summary>
    protected void AddFactionItemsToList()
    {
        mFactionScrollList.RemoveItems(true);
        List<FSimFaction> nonNeutralFactions = FSimFactionManager.GetNonNeutralFactions();
        // Sorting on "not available" puts available factions first, since false orders before
        // true; ties fall back to PosterOrder.
        List<FSimFaction> factions = nonNeutralFactions.OrderBy(y => FVisPlayerFeatureHelper.GetFactionAvailable(y.DBID) == false).ThenBy(x => x.PosterOrder).ToList();
        for(int i=0; i<factions.Count; ++i)
        {
            FSimFaction faction = factions[i];
            // Null and neutral factions are skipped again here even though the source list is
            // filtered.
            if (faction == null)
                continue;
            if (faction.Neutral)
                continue;
            FPageCreateDeckFactionEntry entry = new FPageCreateDeckFactionEntry("FactionEntry", SetFaction);
            entry.SetData(faction);
            mFactionScrollList.AddItem(entry);
        }

        mFactionScrollList.LayoutListContents(true, false);
        mFactionScrollList.ScrollToLeft();
    }

    /// <summary>
    /// HasParent checks keep the icon from being parented or unparented twice.
    /// </summary>
    protected void SetLocked(bool locked)
    {
        mLocked = locked;
        if (mLocked)
        {
            if (mLockedIcon != null && !mLockedIcon.HasParent)
                mLockedIcon.SetParent(mNextButton);
        }
        else
        {
            if (mLockedIcon != null && mLockedIcon.HasParent)
                mLockedIcon.Unparent();
        }
    }

    /// <summary>
    /// True only while page and entry are both on stage and the entry is being edited.
    /// </summary>
    public bool IsTextEntryOn()
    {
        if (OnStage && mDeckNameTextEntry != null && mDeckNameTextEntry.OnStage)
        {
            return mDeckNameTextEntry.IsEditing;
        }
        return false;
    }

    #region FPage Overrides
    public override void TransitionOut()
    {
        // Animates the dialog node instead of the whole page, matching TransitionIn in
        // HandleAddedToStage.
        TransitionOut(mDialog);
    }
    
    /// <summary>
    /// Order matters: layout builds the list before the default faction is selected, and focus is
    /// reset so the next HandleUpdate gives it to the name entry.
    /// </summary>
    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        LayoutPage();
        TransitionIn(mDialog);
        mInitialFocusSet = false;
        mFocusNode = null;

        if (mDeckNameTextEntry != null)
        {
            // Only English gets a random name, retried up to 100 more times while PlayerMeta
            // already has a deck of that name; hitting 100 or any other language falls back to the
            // localized dialog title.
            if (FLoc.UILanguageShort == "en")
            {
                mGeneratedDeckName = FApp.NameGenerator.GetName();
                int count = 0;
                // When PlayerMeta is null the loop never runs and the first generated name is
                // kept.
                while (FApp.PlayerMeta != null && FApp.PlayerMeta.GetSimDeck(mGeneratedDeckName) != null && count < 100)
                {
                    mGeneratedDeckName = FApp.NameGenerator.GetName();
                    ++count;
                }

                if (count >= 100)
                {
                    mGeneratedDeckName = FLoc.GetString("DeckBuilder.CreateDeck.Title");
                }
            }
            else
            {
                mGeneratedDeckName = FLoc.GetString("DeckBuilder.CreateDeck.Title");
            }

            mDeckNameTextEntry.SetText(mGeneratedDeckName);
        }

        // The selection resets to this faction on every showing, overriding the value LayoutPage
        // reapplied.
        SetFaction(FSimFactionManager.GetFactionDBID("Faction000"));
    }

    /// <summary>
    /// Focus is dropped on leaving the stage; the power picker is pushed only when validation set
    /// the flag.
    /// </summary>
    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
        SetFocus(null);
        if(mTransitToNextPage)
        {
            if(mGeneratedDeckName != mDeckNameTextEntry.Text)
            {
                // Reports an edit only when the final text differs from the prefilled name.
                AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "DeckCreationEditedDeckName");
            }
            FApp.HUD.PageHousePowerPicker.SetData(mDeckNameTextEntry.Text, mFactionID);
            FApp.HUD.PageHousePowerPicker.TransitionStyle = TransitionStyles.Right;
            FApp.HUD.PushPage(FApp.HUD.PageHousePowerPicker, true, false);
            mTransitToNextPage = false;
        }
    }
    #endregion
    
    /// <summary>
    /// Returns without changing anything when PlayerMeta is null. Otherwise it highlights the entry
    /// whose FactionID matches, so an unknown ID leaves every poster unhighlighted.
    /// </summary>
    public void SetFaction(int factionID)
    {
        if(FApp.PlayerMeta == null)
            return;
        mFactionID = factionID;
        foreach(FPageCreateDeckFactionEntry entry in mFactionScrollList.ListItems)
        {
            if(entry.FactionID == mFactionID)
            {
                entry.SetSelected(true);
            }else
            {
                entry.SetSelected(false);
            }
        }

        FSimFaction simFaction = FSimFactionManager.GetFactionByDBID(mFactionID);
        // With no matching faction the info text is cleared but the lock state is left as it was.
        if (simFaction !=null)
        {
            mInfoLabel.Text = FLocUtil.ShortDescription(simFaction);
            SetLocked(!FVisPlayerFeatureHelper.GetFactionAvailable(simFaction.DBID));
        }
        else
            mInfoLabel.Text = string.Empty;
    }

    /// <summary>
    /// Once mInitialFocusSet is true, SetInitialFocus does nothing, so clearing focus by tapping
    /// the dialog is not undone here.
    /// </summary>
    protected override void HandleUpdate()
    {
        base.HandleUpdate();

        if(mFocusNode == null)
        {
            SetInitialFocus();
        }
    }

    /// <summary>
    /// Plays the button sound and empties the name entry.
    /// </summary>
    protected void HandleButtonResetTextEntry(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        if (mDeckNameTextEntry != null)
        {
            mDeckNameTextEntry.SetText(string.Empty);
        }
    }

    protected void HandleButtonNext(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        DoTransitToNextPage();
    }

    /// <summary>
    /// Checks run in order: a locked faction shows the info dialog, then empty and too-long names
    /// show an error and stay on the page.
    /// </summary>
    protected void DoTransitToNextPage()
    {
        if (!FVisPlayerFeatureHelper.GetFactionAvailable(mFactionID))
        {
            ShowInfoDialog();
            return;
        }

        if (string.IsNullOrEmpty(mDeckNameTextEntry.Text))
        {
            FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("DeckBuilder.CreateDeckFailedEmptyName.Details"), true, 2.0f);
            return;
        }

        if (mDeckNameTextEntry.Text.Length > FSimDeck.cMaximumNameLength)
        {
            FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("DeckBuilder.CreateDeckFailedNameTooLong.Details"), true, 2.0f);
            return;
        }

        // The flag must be set before CloseDialog, which reads it to choose the transition and
        // analytics event.
        mTransitToNextPage = true;
        CloseDialog();
    }

    /// <summary>
    /// Builds an OK dialog with the faction emblem and localized text. For a faction named X the
    /// keys are "CreateDeck.CompleteX.Title" and "CreateDeck.CompleteX.Details". If the selected ID
    /// matches no faction, nothing is shown.
    /// </summary>
    protected void ShowInfoDialog()
    {
        Vector2 iconSize = new Vector2(320.0f, 320.0f);
        Vector2 iconOffset = new Vector2(-350.0f, 0.0f);
        FSprite posterSprite = new FSprite();
        FSimFaction faction = FSimFactionManager.GetFactionByDBID(mFactionID);
        if (faction == null)
        {
            return;
        }


        string title = FLoc.GetString("CreateDeck.Complete" + faction.Name + ".Title");
        string description = FLoc.GetString("CreateDeck.Complete" + faction.Name + ".Details");
        posterSprite.SetSprite(faction.Emblem);

        Vector2 dialogSize = new Vector2(1100.0f, 700.0f);
        FPageOkDialog dialog = new FPageOkDialog("StoreDetailPopup");
        dialog.SetupBackground(dialogSize, "DialogBackground004.png", string.Empty, 32);
        dialog.SetupVisual(posterSprite, iconSize, iconOffset);
        dialog.SetupText(title, description, 36, FColorNames.Get("UIBody"), true, new Vector2(700.0f, 500.0f), new Vector2(-32, 0), InnerDock.TopRight);

        // All three callbacks passed here are empty.
        dialog.SetupSingleButton(FLoc.GetString("OkButton"),
                                    FColorNames.Get("UIBody"),
                                    "SpindleButtonGreen.png",
                                    new Vector2(300.0f, 96.0f),
                                    delegate () { },
                                    delegate () { },
                                    delegate () { });
        dialog.ClipContents = true;
        dialog.Finish();
        dialog.TransitionStyle = TransitionStyles.Fade;
        dialog.AndroidBackButton = FPageOkDialog.AndroidBackButtonType.Button0;
        FApp.HUD.PushPage(dialog, true, false);
    }

    protected void HandleScreenColliderTouchRelease(FUICollider collider, FTouch touch)
    {
        CloseDialog();
    }

    protected void HandleDialogColliderTouchRelease(FUICollider collider, FTouch touch)
    {
        SetFocus(null);
    }

    /// <summary>
    /// Gives the name entry focus once per showing, even if the entry is null.
    /// </summary>
    protected void SetInitialFocus()
    {
        if(mInitialFocusSet)
            return;

        if ( mDeckNameTextEntry != null)
            SetFocus(mDeckNameTextEntry);
        mInitialFocusSet = true;
    }

    /// <summary>
    /// Unregisters the previous node before registering the new one, so this page registers one
    /// focus node at a time; null just clears it.
    /// </summary>
    protected void SetFocus(FNode node)
    {
        if(mFocusNode != null)
        {
            Futile.Instance.RemoveFocusNode(mFocusNode);
        }
        
        mFocusNode = node;
        
        if(mFocusNode != null)
        {
            Futile.Instance.AddFocusNode(mFocusNode);
        }
    }

    /// <summary>
    /// Returns -1 for null or a node outside mTabNodes.
    /// </summary>
    protected int GetTabIndex(FNode node)
    {
        for(int i=0; i<mTabNodes.Count; ++i)
        {
            if(mTabNodes[i] == node)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Ignores null and nodes outside the tab list.
    /// </summary>
    public void HandleChildWantFocus(FNode childNode)
    {
        if(childNode == null)
            return;

        if(!mTabNodes.Contains(childNode))
            return;

        SetFocus(childNode);
    }

    /// <summary>
    /// Returns true when a key was handled. Escape first clears a non-empty name, and a second
    /// press closes. Return behaves like the Next button.
    /// </summary>
    public override bool HandleInput()
    {
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            if(mDeckNameTextEntry != null && !string.IsNullOrEmpty(mDeckNameTextEntry.Text))
            {
                FApp.SoundManager.PlaySoundSet("UIButton");
                mDeckNameTextEntry.SetText(string.Empty);
            }else
            {
                CloseDialog();
            }
            return true;
        }

        if(Input.GetKeyDown(KeyCode.Return))
        {
            FApp.SoundManager.PlaySoundSet("UIButton");
            DoTransitToNextPage();
            return true;
        }

        if(Input.GetKeyDown(KeyCode.Tab))
        {
            // Without a focused tab node, Tab falls back to SetInitialFocus, which only acts on
            // its first call per showing.
            int index = GetTabIndex(mFocusNode);
            if(index < 0)
            {
                SetInitialFocus();
                return true;
            }
            
            // Steps forward from the current node, wrapping, and skips nodes that cannot gain
            // focus. With two nodes and focus on the button (index 1), the first candidate is 2,
            // wrapped to 0, so the entry gets focus. If no other node can take focus, the loop
            // returns to the start index and the method returns false.
            int offset = 1;
            int loopEndIndex = index+offset;
            while(loopEndIndex != index)
            {
                if(loopEndIndex >= mTabNodes.Count)
                {
                    loopEndIndex = 0;
                }else if(loopEndIndex < 0)
                {
                    loopEndIndex = mTabNodes.Count-1;
                }
                
                if(mTabNodes[loopEndIndex].CanGainFocus())
                {
                    SetFocus(mTabNodes[loopEndIndex]);
                    return true;
                }
                
                // Adding Count before the modulo keeps the result non-negative if offset were -1.
                loopEndIndex = (loopEndIndex + offset + mTabNodes.Count) % mTabNodes.Count;
            }
        }

        return false;
    }

    /// <summary>
    /// The close sound always plays. The flag picks a left slide and the power picker analytics
    /// event, or a scale-out and the close event.
    /// </summary>
    protected void CloseDialog()
    {
        FApp.SoundManager.PlaySoundSet("UIButtonClose");
        if(mTransitToNextPage)
        {
            TransitionStyle = TransitionStyles.Left;
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "DeckCreationTransitToPowerPickerPage");
        }
        else
        {
            TransitionStyle = TransitionStyles.Scale;
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "DeckCreationCloseNewDeckPage");
        }
        TransitionOut(mDialog);
    }
}

/// <summary>
/// One faction poster in the grid. A release reports the faction DBID to the per-entry callback,
/// then the entry itself to a static event shared by all entries.
/// </summary>
public class FPageCreateDeckFactionEntry:FUIScrollListItem
{
    /// <summary>
    /// Default poster size, also used by the page to size the grid and its items.
    /// </summary>
    public static Vector2 cPosterSize = new Vector2(330.0f, 525.0f);
    
    protected FUICollider mCollider;
    protected FSprite mBackground;
    protected FSlicedSprite mTitleBackground;
    protected FLabel mTitle;
    protected FSimFaction mFaction;
    protected FGameObjectNode mSelectedBackground;
    protected FSlicedSprite mDeckInstructionsBG;
    protected FLabel mDeckInstructions;

    //Optional signal:
    protected event Action<int> mOnRelease;

    /// <summary>
    /// Replaced in SetData by the faction's PosterSize x and z, which set the item's aspect ratio.
    /// </summary>
    protected Vector2 mPosterSize = cPosterSize;

    #region Public Accessors
    public FSimFaction Faction{get{return mFaction;}}
    public FUICollider Collider{get{return mCollider;}}
    public Vector2 PosterSize{get{return mPosterSize;}}
    /// <summary>
    /// Returns -1 when no faction is set, so such entries never match in SetFaction.
    /// </summary>
    public int FactionID
    {
        get
        {
            if(mFaction != null)
            {
                return mFaction.DBID;
            }
            return -1;
        }
    }

    //Static signals:
    protected static event Action<FPageCreateDeckFactionEntry> sHandleGenericRelease;
    #endregion
    /// <summary>
    /// Removing before adding keeps one handler from being subscribed twice; the event is static,
    /// so handlers stay until removed.
    /// </summary>
    public static void AddHandleGenericRelease(Action<FPageCreateDeckFactionEntry> d)
    {
        sHandleGenericRelease -= d;
        sHandleGenericRelease += d;
    }

    public static void RemoveHandleGenericRelease(Action<FPageCreateDeckFactionEntry> d)
    {
        sHandleGenericRelease -= d;
    }

    /// <summary>
    /// The same remove-then-add keeps the callback single. The highlight is built and then
    /// unparented, so entries start unselected.
    /// </summary>
    public FPageCreateDeckFactionEntry(string name, Action<int> onRelease)
    {
        CalculateItemSize();

        Name = name + ".Poster";
        mOnRelease -= onRelease;
        mOnRelease += onRelease;

        mCollider = new FUICollider(Name+".Collider");
        mCollider.SetParent(this);
        mCollider.AddSignalPress(HandlePress);
        mCollider.AddSignalCancel(HandleCancel);
        mCollider.AddSignalRelease(HandleRelease);
        mCollider.ExpandToFill(this);

        mSelectedBackground = new FGameObjectNode("Prefabs/UI/FXCardHighlight_Unit");
        mSelectedBackground.SetParent(this);
        mSelectedBackground.GameObj.transform.localRotation = Quaternion.Euler(0.0f, 180.0f, 0.0f);
        mSelectedBackground.Color = FUI.Colors.UIEmphasis;

        mBackground = new FSprite(Name+".Background", "BlackSquare.png");
        mBackground.SetParent(this);
        
        mTitleBackground = new FSlicedSprite(Name + ".TitleBackground", "TextBannerColor.png");
        mTitleBackground.Color = Color.black;
        mTitleBackground.SetParent(this);
        mTitle = new FLabel(Name+".Title", "DefaultStyle", String.Empty, 48.0f, true, true, false);
        mTitle.Wrap = true;
        mTitle.SetParent(this);

        mSelectedBackground.Unparent();
    }

    /// <summary>
    /// A null faction is stored, leaving FactionID -1, and returns before any layout.
    /// </summary>
    public void SetData(FSimFaction faction)
    {
        mFaction = faction;
        if(faction == null)
            return;
        mPosterSize = new Vector2(faction.PosterSize.x, faction.PosterSize.z);
        CalculateItemSize();

        if(String.IsNullOrEmpty(faction.PosterName))
        {
            mBackground.SetSprite("PosterCouncilCampaign.png");
        }else
        {
            mBackground.SetSprite(faction.PosterName);
        }

        // An empty colour string means black; otherwise the hex string is parsed.
        if(String.IsNullOrEmpty(faction.PosterTitleBackgroundColor))
        {
            mTitleBackground.Color = Color.black;
        }else
        {
            mTitleBackground.Color = FUtil.FromHex(Color, faction.PosterTitleBackgroundColor);
        }
        
        mTitle.Text = FLocUtil.VisibleName(faction);

        Layout();
        MarkDirtyRecursive();
    }

    /// <summary>
    /// Routes to the same selection path as a poster release.
    /// </summary>
    protected void HandlePurchaseButton(FUIButton button, FTouch touch)
    {
        Select();
    }

    /// <summary>
    /// Logs analytics and plays a sound, then calls the per-entry callback before the static event.
    /// </summary>
    protected void Select()
    {
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "DeckCreationSelectFaction");
        FApp.SoundManager.PlaySoundSet("UIButton");
        if(mOnRelease != null)
        {
            mOnRelease(mFaction.DBID);
        }
        if(sHandleGenericRelease != null)
        {
            sHandleGenericRelease(this);
        }
    }

    /// <summary>
    /// Keeps the poster's aspect ratio at the default item height. If that height is 525 and the
    /// poster is 400x500, the width is 525*400/500 = 420.
    /// </summary>
    protected void CalculateItemSize()
    {
        Vector2 squareSize = GetDefaultItemSize();
        ItemSize = new Vector2(squareSize.y * mPosterSize.x / mPosterSize.y, squareSize.y);
    }

    /// <summary>
    /// Recomputes size first. The highlight is 1.2x wide and 0.9x tall. The title banner is
    /// 0.8*0.85 = 0.68 of the item width and 64 tall, so a 330-wide item gets a 224.4-wide banner,
    /// 48 below the left-docked position.
    /// </summary>
    public override void Layout()
    {
        CalculateItemSize();
        float mainBackgroundSizeMul = 0.8f;
        float mainBackgroundWidth = ItemSize.x * mainBackgroundSizeMul;
        Vector2 titleBackgroundSize = new Vector2(mainBackgroundWidth * 0.85f, 64.0f);

        mSelectedBackground.DockInside(this, InnerDock.Right, ItemSize.x * 1.2f, ItemSize.y * 0.9f, 0.0f, 0.0f);
        mBackground.DockInside(this, InnerDock.Right, ItemSize, 0.0f, 0.0f);
        mTitleBackground.DockInside(this, InnerDock.Left, titleBackgroundSize, 0.0f, -48);
        mTitle.DockInside(mTitleBackground, InnerDock.Right, titleBackgroundSize, 0.0f, 0.0f);
    }

    /// <summary>
    /// Selecting reattaches the highlight at the bottom of this entry's children; deselecting
    /// detaches it.
    /// </summary>
    public void SetSelected(bool selected)
    {
        if(mSelectedBackground == null)
            return;
        if(selected)
        {
            mSelectedBackground.SetParent(this);
            mSelectedBackground.MoveToBottom();
        }else
        {
            mSelectedBackground.Unparent();
        }
    }

    /// <summary>
    /// Forwards the container collider to this entry's own collider when it exists.
    /// </summary>
    public override void SetParentContainerCollider(FUICollider parentCollider)
    {
        if(mCollider != null)
        {
            mCollider.SetParentContainerCollider(parentCollider);
        }
    }

    public void HandlePress(FUICollider collider, FTouch touch)
    {
        SetPressed(true);
    }

    public void HandleCancel(FUICollider collider, FTouch touch)
    {
        SetPressed(false);
    }

    /// <summary>
    /// Restores scale before selecting, so a release always undoes the press shrink.
    /// </summary>
    public void HandleRelease(FUICollider collider, FTouch touch)
    {
        SetPressed(false);
        Select();
    }

    /// <summary>
    /// Press shrinks the entry to 95% and cancel or release returns it to full size.
    /// </summary>
    protected void SetPressed(bool pressed)
    {
        if(pressed)
        {
            Scale = 0.95f;
        }
        else
        {
            Scale = 1.0f;
        }
    }
}
