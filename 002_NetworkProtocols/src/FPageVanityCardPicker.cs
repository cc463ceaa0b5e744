/*
 * Modal dialog that lists the cosmetic variants of one card and lets the player pick one. SetData
 * must supply the card and its vanity data before the page is added, since adding it fills the
 * scroll grid from those and from player meta. Picking an entry sends the choice to the meta
 * manager, raises the choice event and closes the dialog.
 */
using System;
using System.Collections.Generic;
using TangoMeta;
using TangoSim;
using UnityEngine;

public class FPageVanityCardPicker : FUIPage
{
	/// <summary>
	/// Fast, scaled transitions, and a sepia effect under the modal dialog.
	/// </summary>
	public FPageVanityCardPicker(string name) : base(name) {

        TransitionDialogInEaseType = GoEaseType.QuadOut;
        TransitionDialogOutEaseType = GoEaseType.QuadIn;
        TransitionDialogInTime = 0.15f;
        TransitionDialogOutTime = 0.15f;
        TransitionFadeInTime = 0.10f;
        TransitionFadeOutTime = 0.10f;
        TransitionStyle = TransitionStyles.ScalePosition;

        Modal = true;
        SepiaUnder = true;

        mBackground = new FUICollider(Name + ".Collider");
        mBackground.SetParent(this);
        mBackground.AddSignalRelease(HandleScreenColliderTouchRelease);

        mDialog = new FNode(Name + ".Dialog");
        mDialog.SetParent(this);

        mDialogBackground = new FSlicedSprite(Name + ".DialogBackground", "DialogBackground004.png");
        mDialogBackground.SetParent(mDialog);

        mTitleBar = new FUITitleBar(Name + ".TitleBar");
        mTitleBar.SetTitle(FLoc.GetString("PageVanityPicker.Title"));
        mTitleBar.SetCloseButton(CloseDialog, true);
        mTitleBar.SetParent(mDialog);

        mOptionsList = new FUIScrollListGrid(Name + ".OptionList", FUIScrollListGrid.Orientations.Vertical, mShowScrollbar);
        mOptionsList.SetParent(mDialog);
        mOptionsList.ClipToExtents = true;
    }

	public override void LayoutPage() {
        base.LayoutPage();

        float contentMargin = 16f;
        Vector2 dialogSize = new Vector2(1024, 540);
        Vector2 gridMargin = new Vector2(8f, 8f);
        // For a 1024 × 540 dialog the list is 1024 − 32 − 50 = 942 wide and 540 − 16 − 72 − 16 −
        // 16 − 32 = 388 high, docked 16 up from the bottom.
        Vector2 scrollListSize = new Vector2(dialogSize.x - contentMargin * 2f - 50, dialogSize.y - contentMargin - 72f - contentMargin - contentMargin - 32);
        Vector2 scrollbards = new Vector2(32f, scrollListSize.y);

        // With the scrollbar hidden no width is reserved for it.
        if (!mShowScrollbar)
        {
            scrollbards.x = 0;
        }

        mBackground.SetSize(Futile.Screen.Size);
        mBackground.DockInside(this, InnerDock.Center, Futile.Screen.Size);

        mDialog.DockInside(this, InnerDock.Center, dialogSize, 0, 0);
        mDialogBackground.DockInside(mDialog, InnerDock.Center, dialogSize, 0, 0);

        Vector2 titleSize = new Vector2(dialogSize.x, FUITitleBar.cDefaultHeight);
        mTitleBar.Layout(titleSize);
        // The title bar is raised by its own exterior margin so it overhangs the top edge.
        mTitleBar.DockInside(mDialog, InnerDock.Top, titleSize, 0, -mTitleBar.ExteriorMargin);

        mOptionsList.DockInside(mDialog, InnerDock.Bottom, scrollListSize, 0, contentMargin);
        mOptionsList.ItemMargin = gridMargin;
        mOptionsList.UpdateSizes(scrollListSize, FVanityPickerEntry.EntrySize, scrollbards);
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        // Entries are rebuilt on every add so they reflect the latest card and unlock state.
        FillEntries();

        TransitionIn(mDialog);
    }

    protected void HandleScreenColliderTouchRelease(FUICollider collider, FTouch touch)
    {
        // Tapping outside the dialog closes it only on mobile.
        if (FApp.OnMobile())
        {
            TransitionOut(mDialog);
        }
    }

    public void SetData(TangoSim.FSimProtoCard protoCard, FProtoVanityCard vanityCard)
    {
        mProtoCard = protoCard;
        mVanityCard = vanityCard;
    }

    protected event Action<int> mChoiceChangedEvent;
    /// <summary>
    /// Removing first means adding the same handler twice still calls it once.
    /// </summary>
    public void AddChoiceChangedEvent(Action<int> d) { mChoiceChangedEvent -= d; mChoiceChangedEvent += d; }

    protected void FillEntries()
    {
        // Without player meta the list is left untouched; with meta but no card data it ends up
        // empty.
        if (FApp.PlayerMeta == null)
        {
            return;
        }
        mOptionsList.RemoveItems(false);
        if (mProtoCard == null || mVanityCard == null)
        {
            return;
        }

        if (FApp.PlayerMeta == null)
        {
            return;
        }

        // currentVanity stays -1 when the player has no stored choice for this card, which marks
        // the default entry as selected.
        int currentVanity = -1;
        bool isDefault = true;
        if ( FApp.PlayerMeta.VanityOptions.ContainsKey( mProtoCard.DBID ) )
        {
            currentVanity = FApp.PlayerMeta.VanityOptions[ mProtoCard.DBID ];
            isDefault = false;
        }
        // The default entry uses ID -1.
        FVanityPickerEntry newEntry = new FVanityPickerEntry(-1, mProtoCard, HandleSelectButton);
        newEntry.SetData(false, false, isDefault);
        mOptionsList.AddItem(newEntry);

        FStatsManager psm = FApp.MetaManager.GetStatsManager();
        FMetaRequirementData data = new FMetaRequirementData
        {
            PlayerMeta = FApp.PlayerMeta,
            PlayerStats = psm?.PlayerStatsReadable,
        };

        foreach (KeyValuePair<int, FProtoVanityCardOption> vanity in mVanityCard.VanityOptions)
        {
            newEntry = new FVanityPickerEntry(vanity.Key, mProtoCard, HandleSelectButton);
            bool unlocked = FApp.PlayerMeta.GetCardVanityOptionUnlocked(vanity.Key);
            // An entry is locked when not unlocked, and selected when its key matches the stored
            // choice.
            newEntry.SetData(!unlocked, false, currentVanity == vanity.Key);
            mOptionsList.AddItem(newEntry);
        }

        // Layout runs once after every entry is added, then the view returns to the first row.
        mOptionsList.LayoutListContents(true, false);
        mOptionsList.ScrollToTop();
    }

    protected void CloseDialog()
    {
        FApp.SoundManager.PlaySoundSet("UIButtonClose");
        TransitionOut(mDialog);
    }

    protected void HandleDeselect()
    {
    }	

    /// <summary>
    /// Escape closes the dialog and reports the input as handled.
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

    public void HandleSelectButton(FUICollider collider, FTouch touch)
    {
        // The chosen ID comes from the entry that owns the tapped collider, so the default entry
        // yields -1.
        int vanityCardID = (int)collider.Parent.mData;
        if (mProtoCard == null)
        {
            return;
        }

        FApp.SoundManager.PlaySoundSet("UI.ChangeSkin");

        if (FApp.MetaManager != null)
        {
            // The server call is skipped when there is no meta manager, but listeners are still
            // notified and the dialog still closes.
            FApp.MetaManager.CallSetVanityOption(mProtoCard.DBID, vanityCardID);
        }

        if (mChoiceChangedEvent != null)
        {
            mChoiceChangedEvent(vanityCardID);
        }

        TransitionOut(mDialog);
    }

    protected FUICollider mBackground;
    protected FNode mDialog; // ROOT: has dock inside this page
    protected FSlicedSprite mDialogBackground; // ROOT: has dock inside mDialog
    protected FUITitleBar mTitleBar; // Title bar
    protected FUIScrollListGrid mOptionsList; // Contains all the individual options

    protected bool mShowScrollbar; // Should it show the empty scrollbar?

    protected FSimProtoCard mProtoCard;
    protected FProtoVanityCard mVanityCard;

    protected Vector2 mDialogSize = Vector2.zero;
}
