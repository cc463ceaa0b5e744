/*
 * Shows the player's decks as a modal dialog with a horizontal scrolling grid, and reports the
 * chosen deck name to registered handlers. The constructor builds the node tree once, and
 * LayoutPage sizes it from the screen width. Each time the page is added to the stage, FillEntries
 * rebuilds the grid from the player's decks, reusing entry objects kept between openings. Picking
 * a valid entry with a non-empty name fires the choice event and transitions the dialog out.
 * Escape or the close button close it without firing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Facepunch.Steamworks;

using TangoMeta;
using TangoSim;


public class FPageDeckPicker : FUIPage
{
    protected FUICollider mBackground;
    protected FNode mDialog;
    protected FSlicedSprite mDialogBackground;
    protected FUITitleBar mTitleBar;
    protected FUIScrollListGrid mDeckList;

    protected Vector2 mDialogSize = Vector2.zero;

    /// <summary>
    /// Read in the constructor and in LayoutPage; when false, the grid is given a zero scrollbar
    /// size.
    /// </summary>
    protected bool mShowScrollbar;

    /// <summary>
    /// Persists across openings so FillEntries can reuse entries by index instead of recreating
    /// them.
    /// </summary>
    protected List<FDeckPickerEntry2> mListEntries = new List<FDeckPickerEntry2>();

    protected event System.Action<string> mChoiceChangedEvent;

    public FPageDeckPicker(string name) : base(name)
    {
        TransitionDialogInEaseType = GoEaseType.BackOut;
        TransitionDialogOutEaseType = GoEaseType.Linear;
        TransitionDialogInTime = 0.25f;
        TransitionDialogOutTime = 0.15f;
        TransitionFadeInTime = 0.1f;
        TransitionFadeOutTime = 0.1f;

        TransitionStyle = FUIPage.TransitionStyles.ScalePosition;

        Modal = true;
        SepiaUnder = true;

        // Full-screen collider behind the dialog, sized to the screen in LayoutPage.
        mBackground = new FUICollider(Name + ".Collider", false);
        mBackground.SetParent(this);

        mDialog = new FNode(Name + ".Dialog");
        mDialog.SetParent(this);

        mDialogBackground = new FSlicedSprite(Name + ".DialogBackground", "DialogBackground004.png");
        mDialogBackground.SetParent(mDialog);

        mTitleBar = new FUITitleBar(Name + ".TitleBar");
        mTitleBar.SetTitle(FLoc.GetString("DeckPicker.TitlePregame"));
        mTitleBar.SetCloseButton(CloseDialog);
        mTitleBar.SetParent(mDialog);

        mDeckList = new FUIScrollListGrid(Name + ".DeckList", FUIScrollListGrid.Orientations.Horizontal, mShowScrollbar);
        mDeckList.ItemMargin = new Vector2(0f, 8f);
        mDeckList.SetParent(mDialog);
        mDeckList.ClipToExtents = true;
    }

    public override void LayoutPage()
    {
        base.LayoutPage();

        float margin = 16f;

        Vector2 deckSelectSize = new Vector2(400f, 250f);
        Vector2 dialogSize = new Vector2(Futile.Screen.Width * 0.8f, 720f);
        Vector2 titleSize = new Vector2(dialogSize.x, FUITitleBar.cDefaultHeight);
        // Width leaves 100 for side space, e.g. a 1600-wide screen gives a 1280 dialog and a 1180
        // list. Height is 720 minus 48 of margins, the title height and the title's exterior
        // margin.
        Vector2 deckListSize = new Vector2(dialogSize.x - 100f, dialogSize.y - margin - titleSize.y - mTitleBar.ExteriorMargin - margin * 2f);
        Vector2 scollSize = new Vector2(deckListSize.x, 32f);

        if (!mShowScrollbar)
        {
            scollSize.x = 0f;
            scollSize.y = 0f;
        }

        mBackground.SetSize(Futile.Screen.Size);
        mBackground.DockInside(this, InnerDock.Center, Futile.Screen.Size, 0f, 0f);

        mDialog.DockInside(this, InnerDock.Center, dialogSize, 0f, 0f);
        mDialogBackground.DockInside(mDialog, InnerDock.Center, dialogSize, 0f, 0f);

        mTitleBar.Layout(titleSize);
        mTitleBar.DockInside(mDialog, InnerDock.Top, titleSize, 0f, -mTitleBar.ExteriorMargin); 

        // Docked to the bottom with a 32 offset, so the title bar keeps the top of the dialog.
        mDeckList.DockInside(mDialog, InnerDock.Bottom, deckListSize, 0f, margin * 2f);
        mDeckList.UpdateSizes(deckListSize, deckSelectSize, scollSize);
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        FillEntries();

        TransitionIn(mDialog);
    }

    protected void FillEntries()
    {
        mDeckList.RemoveItems(false);

        int listCount = 0;
        // Captured before the loop so entries added during it are not treated as reusable, and so
        // the trim loop knows the old range.
        int currentListEntries = mListEntries.Count;

        FDeckPickerEntry2 entry = null;

        if (FApp.PlayerMeta != null)
        {
            foreach (FSimDeck deck in FApp.PlayerMeta.SimDecks.Decks)
            {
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

        // Walks backwards so RemoveAt never shifts an index still to be visited. For example, 5
        // old entries and 3 decks remove index 4, then 3. With no PlayerMeta, every old entry is
        // removed.
        for (int i = currentListEntries - 1; i >= listCount; --i)
        {
            entry = mListEntries[i];
            mListEntries.RemoveAt(i);
            FNode.Cleanup(entry);
        }

        foreach (FDeckPickerEntry2 listEntry in mListEntries)
        {
            mDeckList.AddItem(listEntry);
        }

        mDeckList.LayoutListContents(true, true);
        // A reopened picker starts at the first deck.
        mDeckList.ScrollToLeft();
    }

    protected void CloseDialog()
    {
        FApp.SoundManager.PlaySoundSet("UIButtonClose");
        TransitionOut(mDialog);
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

        // False leaves the input unconsumed for other handlers.
        return false;
    }

    public void HandleSelectDeckButton(FUICollider collider, bool isValid)
    {
        // An invalid deck shows an error and leaves the dialog open.
        if (!isValid)
        {
            FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("DeckPicker.InvalidDeck"), true);
            return;
        }

        // The reported choice is the name of the collider's parent node. An empty name ignores the
        // click and keeps the dialog open.
        string deckName = collider.Parent.Name;

        if (string.IsNullOrEmpty(deckName))
            return;

        if (mChoiceChangedEvent != null)
            mChoiceChangedEvent(deckName);

        TransitionOut(mDialog);
    }

    public void AddChoiceChangedEvent(System.Action<string> d)
    {
        // Removing before adding keeps a handler subscribed once even when it is registered
        // repeatedly.
        mChoiceChangedEvent -= d;
        mChoiceChangedEvent += d;
    }
}
