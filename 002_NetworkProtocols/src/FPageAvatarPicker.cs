/*
 * A modal, sepia-backed picker dialog that shows the game's avatars as tiles in a vertical
 * scrolling grid. The constructor builds the node tree once: a full-screen collider, the dialog
 * node, the sliced background, the title bar and the grid. LayoutPage sizes everything from fixed
 * tile dimensions. Each time the page is added to the stage, FillEntries rebuilds the grid from
 * the avatar manager, reusing entry objects from earlier openings, and then the dialog transitions
 * in. Picking a tile calls every subscribed choice handler with the entry's name and closes the
 * dialog. Closing with the title bar button or Escape transitions the dialog out without raising
 * the event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TangoMeta;


public class FPageAvatarPicker : FUIPage
{
    /// <summary>
    /// Full-screen collider behind the dialog; LayoutPage sizes it to the whole screen.
    /// </summary>
    protected FUICollider mBackground;
    protected FNode mDialog;
    protected FSlicedSprite mDialogBackground;
    protected FUITitleBar mTitleBar;
    protected FUIScrollListGrid mAvatarList;
    protected Vector2 mDialogSize = Vector2.zero;
    /// <summary>
    /// Entry objects kept across openings so FillEntries can reuse them by position instead of
    /// creating new ones each time.
    /// </summary>
    protected List<FAvatarPickerEntry> mListEntries = new List<FAvatarPickerEntry>();
    /// <summary>
    /// Read by the grid constructor and by LayoutPage, so changing it after construction only
    /// affects the layout math.
    /// </summary>
    protected bool mShowScrollbar = true;


    protected event Action<String> mChoiceChangedEvent;


    //== Lifecycle ==
    public FPageAvatarPicker(String name)
        : base(name)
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

        mBackground = new FUICollider(Name + ".Collider");
        mBackground.SetParent(this);

        mDialog = new FNode(Name + ".Dialog");
        mDialog.SetParent(this);

        mDialogBackground = new FSlicedSprite(Name + ".DialogBackground", "DialogBackground004.png");
        mDialogBackground.SetParent(mDialog);

        mTitleBar = new FUITitleBar(Name + ".TitleBar");
        mTitleBar.SetTitle(FLoc.GetString("AvatarPicker.TitlePregame"));
        mTitleBar.SetCloseButton(CloseDialog, true);
        mTitleBar.SetParent(mDialog);

        mAvatarList = new FUIScrollListGrid(Name + ".DeckList", FUIScrollListGrid.Orientations.Vertical, mShowScrollbar);
        mAvatarList.SetParent(mDialog);
        mAvatarList.ClipToExtents = true;
        // Called again after layout and after refilling, because both add or move child nodes.
        SetNestedClippingRecursive(true);
    }


    //== FUIPage overrides ==
    public override void LayoutPage()
    {
        base.LayoutPage();
        Vector2 tileSize = new Vector2(200, 210);
        Vector2 tileMargin = new Vector2(8, 8);
        Vector2 scrollbarSize = new Vector2(32 * (mShowScrollbar ? 1 : 0), 0);
        float titleBarExteriorMargin = 16.0f; // make some space between the title bar and the rest of the dialog.

        // Width holds five tiles, four gaps, three margins and two scrollbar widths: 200*5 + 8*4 +
        // 16*3 + 32*2 = 1144. Height holds three and a half tile rows, so part of a fourth row
        // always shows, plus the title bar band.
        Vector2 dialogSize = new Vector2((tileSize.x * 5) + (tileMargin.x * 4) + (titleBarExteriorMargin * 3) + (scrollbarSize.x * 2),
            (tileSize.y * 3.5f) + (tileMargin.y * 3) + (FUITitleBar.cDefaultHeight + (mTitleBar.ExteriorMargin * 2) + titleBarExteriorMargin));
        Vector2 titleSize = new Vector2(dialogSize.x, FUITitleBar.cDefaultHeight);
        // The grid width drops three margins and one scrollbar width, so 1144 - 48 - 32 = 1064;
        // its height is the dialog height minus the title band.
        Vector2 scrollListSize = new Vector2(dialogSize.x - titleBarExteriorMargin * 3 - (scrollbarSize.x), dialogSize.y - (FUITitleBar.cDefaultHeight + (mTitleBar.ExteriorMargin * 2) + titleBarExteriorMargin));
        scrollbarSize.y = scrollListSize.y;

        mBackground.SetSize(Futile.Screen.Size);
        mBackground.DockInside(this, InnerDock.Center, Futile.Screen.Size);

        mDialog.DockInside(this, InnerDock.Center, dialogSize);
        mDialogBackground.DockInside(mDialog, InnerDock.Center, dialogSize);

        mTitleBar.Layout(titleSize);
        mTitleBar.DockInside(mDialog, InnerDock.Top, titleSize, 0, -mTitleBar.ExteriorMargin);

        mAvatarList.DockInside(mDialog, InnerDock.Bottom, scrollListSize, 0, mTitleBar.ExteriorMargin);
        mAvatarList.ItemMargin = tileMargin;
        mAvatarList.UpdateSizes(scrollListSize, tileSize, scrollbarSize);
        SetNestedClippingRecursive(true);
    }


    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        // Runs on every opening, so the list shows unlock changes made while the page was off
        // stage.
        FillEntries();

        TransitionIn(mDialog);
    }


    protected void FillEntries()
    {
        // Returning here leaves the grid exactly as the previous fill left it.
        if (FApp.PlayerMeta == null) //This can happen for a split second sometimes on first boot
        {
            return;
        }

        // Detaches the grid items; the entry objects stay in mListEntries for reuse.
        mAvatarList.RemoveItems(false);

        int currentIndex = 0;
        int preExistingCount = mListEntries.Count;
        FAvatarPickerEntry newEntry = null;

        List<FNewThing> pNTlist = new List<FNewThing>();

        // First pass: unlocked avatars, in manager order. New flags are collected for every
        // avatar, locked or not.
        for (int i = 0; i < FMeta.AvatarManager.AvatarList.Count; i++)
        {
            FMetaProtoAvatar protoAvatar = FMeta.AvatarManager.AvatarList[i];
            bool protoAvatarIsNew = FApp.PlayerMeta.HasNewInventory(MetaChangeEntity.Avatar, protoAvatar.DBID);

            if (protoAvatarIsNew)
            {
                pNTlist.Add(new FNewThing(MetaChangeEntity.Avatar, protoAvatar.DBID, null));
            }

            if (FApp.PlayerMeta.UnlockedAvatars.Contains(protoAvatar.Name))
            {
                // Positions below the old count reuse an existing entry; the entry at a given
                // position may now show a different avatar.
                if (preExistingCount > currentIndex)
                {
                    newEntry = mListEntries[currentIndex];
                }
                else
                {
                    // The entry's position string is its name argument, and HandleSelectButton
                    // later reads a name back from the tapped collider's parent.
                    newEntry = new FAvatarPickerEntry(currentIndex.ToString(), HandleSelectButton);
                    mListEntries.Add(newEntry);
                }
                newEntry.SetData(protoAvatar, false, protoAvatarIsNew);
                ++currentIndex;
            }
        }

        // Second pass: locked avatars go after all unlocked ones, skipping those marked
        // LockedIsHidden.
        for (int i = 0; i < FMeta.AvatarManager.AvatarList.Count; i++)
        {
            FMetaProtoAvatar protoAvatar = FMeta.AvatarManager.AvatarList[i];
            if (protoAvatar.LockedIsHidden)
            {
                continue;
            }

            if (!FApp.PlayerMeta.UnlockedAvatars.Contains(protoAvatar.Name))
            {
                if (preExistingCount > currentIndex)
                {
                    newEntry = mListEntries[currentIndex];
                }
                else
                {
                    newEntry = new FAvatarPickerEntry(currentIndex.ToString(), HandleSelectButton);
                    mListEntries.Add(newEntry);
                }
                newEntry.SetData(protoAvatar, true);
                ++currentIndex;
            }
        }

        if (pNTlist.Count > 0) //this prevents some unnecessary work every time the page is opened
        {
            // Cleared after the entries got their new flag, so avatars still show as new on this
            // opening.
            FApp.MetaManager.CallNewThingsClear(pNTlist);
        }

        // Drops leftover entries from a longer previous fill, walking backwards so RemoveAt never
        // shifts an index not yet visited; with 10 old entries and 7 now, it removes 9, 8, then 7.
        for (int i = preExistingCount - 1; i >= currentIndex; --i)
        {
            newEntry = mListEntries[i];
            mListEntries.RemoveAt(i);
            FNode.Cleanup(newEntry);
        }

        foreach (FAvatarPickerEntry entry in mListEntries)
        {
            mAvatarList.AddItem(entry);
        }

        mAvatarList.LayoutListContents();
        mAvatarList.ScrollToTop();
        SetNestedClippingRecursive(true);
    }



    protected void CloseDialog()
    {
        FApp.SoundManager.PlaySoundSet("UIButtonClose");

        TransitionOut(mDialog);
    }

    protected void HandleDeselect() { }


    public override bool HandleInput()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            CloseDialog();

            return true;
        }
        return false;
    }


    public void HandleSelectButton(FUICollider collider, FTouch touch)
    {   
        // An empty name means there is nothing to report, so the click is ignored without sound or
        // closing.
        String entryName = collider.Parent.Name;
        if (String.IsNullOrEmpty(entryName))
        {
            return;
        }

        FApp.SoundManager.PlaySoundSet("UIButton");

        if (mChoiceChangedEvent != null)
        {
            mChoiceChangedEvent.Invoke(entryName);
        }

        TransitionOut(mDialog);
    }

    public void AddChoiceChangedEvent(Action<string> d)
    {
        // Removing first means a handler added twice is still invoked only once per choice.
        mChoiceChangedEvent -= d;
        mChoiceChangedEvent += d;
    }
}
