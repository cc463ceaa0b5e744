/*
 * Shows the player's decks in a vertical scroll list, with instructions above and new-deck and
 * back buttons below, and passes the key of a tapped deck to the callback given at construction.
 * Layout sizes every child from the given panel size. It then refills the list from
 * FApp.PlayerMeta's decks, reusing entry nodes by position and cleaning up any surplus. The two
 * buttons hand off to the deck-builder page, which creates a deck or closes the dialog.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A panel that lists the player's decks and reports the one that is picked.
/// </summary>
public class FPanelDeckPicker : FNode
{
    protected FSlicedSprite mBackground;
    protected FUIScrollListGrid mDeckList;

    //Buttons
    protected FUIButton mNewDeckButton;
    protected FUIButton mBackButton;
    
    protected FLabel mInstructions;

    /// <summary>
    /// Receives the picked deck's key; when it is null, picks are ignored.
    /// </summary>
    protected Action<string> mDeckPickedAction;

    //Entries
    protected List<FDeckPickerEntry> mPickerEntries = new List<FDeckPickerEntry>();

    protected bool mShowScrollbar = true;

    public FPanelDeckPicker(string name, Action<string> deckPickedAction) : base(name)
    {
        mBackground = new FSlicedSprite(Name + ".Background", "PlayDeckBorder.png");
        mBackground.SetParent(this);
        mBackground.ExpandToFill(this);

        // The scrollbar is off, so Layout gives items no side offset column.
        mShowScrollbar = false;

        mDeckList = new FUIScrollListGrid("DeckStack", FUIScrollListGrid.Orientations.Vertical, mShowScrollbar);
        mDeckList.ItemMargin = new Vector2(0.0f, 8.0f);
        mDeckList.SetParent(this);
        mDeckList.ClipToExtents = true;

        mNewDeckButton = new FUIButton(Name + ".NewDeckButton");
        mNewDeckButton.SetBackground("SpindleButtonBlue.png");
        mNewDeckButton.SetForegroundColor(FColorNames.Get("UIBody"));
        mNewDeckButton.AddHandleRelease(HandleNewDeckButton);
        mNewDeckButton.SetText(FLoc.GetString("DeckPicker.NewDeck"), "DefaultStyleStroke", 36.0f, 14.0f);
        mNewDeckButton.SetParent(this);

        mBackButton = new FUIButton(Name + ".BackButton");
        mBackButton.SetBackground("SpindleButtonBlue.png");
        mBackButton.SetForegroundColor(FColorNames.Get("UIBody"));
        mBackButton.AddHandleRelease(HandleBackButton);
        mBackButton.SetText(FLoc.GetString("BackButton"), "DefaultStyleStroke", 36.0f, 14.0f);
        mBackButton.SetParent(this);

        mInstructions = new FLabel(Name + ".Instructions", "DefaultStyleLight", FLoc.GetString("DeckPicker.Instructions"), 24.0f, true);
        mInstructions.Justify(FNode.Sides.Left, FNode.Sides.Top);
        mInstructions.Wrap = true;
        mInstructions.Color = FColorNames.Get("UIDetail");
        mInstructions.SetParent(this);

        mDeckPickedAction = deckPickedAction;
    }

    /// <summary>
    /// Positions all children and rebuilds the deck list; calling it again after the decks change
    /// refreshes the entries.
    /// </summary>
    public void Layout(Vector2 size)
    {
        float buttonHeight = 96.0f;
        float margin = 16.0f;

        // Set list size around buttons.
        float listHeight = size.y - buttonHeight - margin - margin - 120.0f - margin - 72.0f;
        Vector2 itemOffsetLoc = new Vector2(32.0f, listHeight);
        if (!mShowScrollbar)
            itemOffsetLoc.x = 0.0f;
        Vector2 listBoxSize = new Vector2(size.x - margin * 2.0f, listHeight);
        // With no scrollbar an item spans the whole list box: 800 - 32 = 768 wide, 172 high.
        Vector2 itemSize = new Vector2(listBoxSize.x - itemOffsetLoc.x, 172.0f);

        // Dock everything.
        mBackground.DockInside(this, InnerDock.TopLeft, size);

        mInstructions.DockInside(this, InnerDock.Top, new Vector2(size.x - margin * 2.0f, buttonHeight), 0.0f, -margin);

        // The two buttons share the item width with a margin between them: the new-deck button
        // takes the right half, and the back button sits left of it, at the same size.
        float buttonWidth = (itemSize.x - margin) * 0.5f;
        // With 768-wide items, buttonWidth = (768 - 16) / 2 = 376. The new-deck button is centred
        // 196 right of the middle, and the back button lies a margin to its left, so the pair
        // spans -384 to 384.
        mNewDeckButton.DockInside(this, InnerDock.Bottom, buttonWidth, 96.0f, (buttonWidth + margin) * 0.5f, 16.0f);
        mBackButton.DockOutside(mNewDeckButton, OuterDock.Left, buttonWidth, 96.0f, -margin, 0.0f);

        mDeckList.DockOutside(mInstructions, OuterDock.Bottom, listBoxSize, 0.0f, -margin);
        mDeckList.UpdateSizes(listBoxSize, itemSize, itemOffsetLoc);

        // Remove all old items.
        mDeckList.RemoveItems();

        int recycleIndex = 0;
        int pickerCount = mPickerEntries.Count;

        FDeckPickerEntry deckPicker = null;
        if (FApp.PlayerMeta != null)
        {
            // An entry left over from an earlier layout is reused when one exists at this index;
            // otherwise a new one is created and cached.
            foreach (TangoSim.FSimDeck currentDeck in FApp.PlayerMeta.SimDecks.Decks)
            {
                if (pickerCount > recycleIndex)
                    deckPicker = mPickerEntries[recycleIndex];
                else
                {
                    deckPicker = new FDeckPickerEntry(recycleIndex.ToString(), HandleSelectDeckButton, false);
                    mPickerEntries.Add(deckPicker);
                }

                // Data is set on every entry, reused or new, so reused entries show the current
                // deck.
                deckPicker.SetData(currentDeck, false);

                recycleIndex++;
            }
        }

        // Cached entries beyond the current deck count are removed from the end and cleaned up:
        // with 5 cached and 3 decks, indices 4 and 3 go. If PlayerMeta is null, every cached entry
        // goes.
        for (int index = pickerCount - 1; index >= recycleIndex; index--)
        {
            deckPicker = mPickerEntries[index];
            mPickerEntries.RemoveAt(index);
            FNode.Cleanup(deckPicker);
        }

        foreach (FDeckPickerEntry node in mPickerEntries)
        {
            mDeckList.AddItem(node);
        }

        mDeckList.LayoutListContents(true);
        mDeckList.ScrollToTop();
    }

    /// <summary>
    /// Stacks the button into the given stack at the given size.
    /// </summary>
    public void LayoutAndStackButton(FUIButton button, FNodeStack stack, Vector2 size)
    {
        stack.StackChild(button, size);
    }

    public void HandleSelectDeckButton(FUICollider collider, FTouch touch)
    {
        // The key is the name of the collider's parent node; an empty name is ignored.
        string key = collider.Parent.Name;
        if (string.IsNullOrEmpty(key))
            return;

        if (mDeckPickedAction != null)
            mDeckPickedAction(key);
    }

    protected void HandleNewDeckButton(FUIButton button, FTouch touch)
    {
        // Passes the button and touch straight to the deck-builder page's create-deck handler.
        FApp.HUD.PageDeckBuilder.HandleButtonCreateDeck(button, touch);
    }

    protected void HandleBackButton(FUIButton button, FTouch touch)
    {
        FApp.HUD.PageDeckBuilder.CloseDialog();
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
    }
}
