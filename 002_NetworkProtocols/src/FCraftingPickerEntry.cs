/*
 * A scroll-list entry that shows one crafting station as an icon, frame and localized name, with
 * overlays for locked, purchasable and ready states. SetData stores the station and prototype,
 * then RefreshItem decides which overlays to show by attaching or detaching child sprites; Refresh
 * and UpdateCounts rerun that same logic. Layout docks every child relative to ItemSize, and
 * collider touches scale the entry and fire the press callback on release. Either a live station
 * or only a prototype may be given, and a non-null prototype wins over the station's own.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FCraftingPickerEntry : FUIScrollListItem
{
    protected FCraftingStation mCraftingStation;
    protected FProtoCraftingStation mProtoCraftingStation;

    protected FSlicedSprite mStationBackground;
    protected FSprite mStationIcon;
    protected FSlicedSprite mStationFrame;
    protected FLabel mStationName;
    protected FSprite mLockIcon;
    protected FSprite mStoreIcon;

    protected bool mPurchaseable;
    protected bool mLocked;
    protected bool mNew;

    // UI gesturing.
    protected FUICollider mCollider;
    protected Action<FCraftingPickerEntry> mButtonPressAction;
    protected FSlicedSprite mSelectedHighlight;
    protected FSprite mNewBackground;
    protected FLabel mNewText;

    public FCraftingPickerEntry(Action<FCraftingPickerEntry> buttonPressAction)
    {
        // The collider routes press, cancel and release into the handlers below. Child names are
        // built from Name as it is now; SetData later renames the entry but not its children.
        mCollider = new FUICollider(Name + ".Collider", false);
        mCollider.SetParent(this);
        mCollider.AddSignalPress(HandlePress);
        mCollider.AddSignalCancel(HandleCancel);
        mCollider.AddSignalRelease(HandleRelease);

        mSelectedHighlight = new FSlicedSprite(Name + ".Background", "FrameLightBlue.png");
        mSelectedHighlight.SetParent(this);

        mStationBackground = new FSlicedSprite(Name + ".StationBackground", "BlackSquare.png");
        mStationBackground.SetParent(this);

        mStationIcon = new FSprite(Name + ".StationIcon", "BlackSquare.png");
        mStationIcon.SetParent(this);

        mStationFrame = new FSlicedSprite(Name + ".StationFrame", "FrameAvatar.png");
        mStationFrame.SetParent(this);

        mLockIcon = new FSprite(Name + ".LockIcon", "Lock2.png");
        mLockIcon.SetParent(this);

        mStoreIcon = new FSprite(Name + ".StoreIcon", "SpindleButtonStore.png");
        mStoreIcon.SetParent(this);

        mStationName = new FLabel(Name + ".StationName", "DefaultStyleLight", string.Empty, 28, true, true);
        mStationName.SetParent(this);
        mStationName.Color = FColorNames.Get("UIBody");
        mStationName.Justify(FNode.Sides.Left, FNode.Sides.Bottom);

        // The HUD hands back a count label and its background together. Only the background is
        // attached here, and RefreshItem writes the count through mNewText.
        FApp.HUD.AllocateNewCount(Name + ".New", out mNewText, out mNewBackground);
        mNewBackground.SetParent(this);

        mButtonPressAction = buttonPressAction;
    }

    public FCraftingStation CraftingStation { get { return mCraftingStation; } }
    public FProtoCraftingStation ProtoCraftingStation { get { return mProtoCraftingStation; } }

    public override void Refresh()
    {
        base.Refresh();

        RefreshItem();
    }

    public void SetData(FCraftingStation station, FProtoCraftingStation protoStation, bool isLocked, bool isNew)
    {
        mCraftingStation = station;
        mProtoCraftingStation = protoStation;

        FProtoCraftingStation actualProto = protoStation;
        // With no prototype given, fall back to the live station's prototype.
        if (actualProto == null && station != null)
        {
            actualProto = station.ProtoCraftingStation;
        }

        if (actualProto == null)
        {
            // Returning here leaves the lock, new and purchase flags and all sprites as a previous
            // SetData left them.
            return;
        }

        Name = actualProto.Name;

        mStationIcon.SetSprite(actualProto.Icon);

        mLocked = isLocked;
        mNew = isNew;
        // Purchasability is cleared on every new data set; only RefreshItem can set it back to
        // true.
        mPurchaseable = false;

        mStationName.Text = FLoc.GetString("CraftingStation.VisibleName." + actualProto.Name);

        RefreshItem();
    }

    public void UpdateCounts()
    {
        RefreshItem();
    }

    protected void RefreshItem()
    {
        // Same prototype fallback as SetData, so a refresh works whichever of the two fields was
        // supplied.
        FProtoCraftingStation actualProto = mProtoCraftingStation;
        if (actualProto == null && mCraftingStation != null)
        {
            actualProto = mCraftingStation.ProtoCraftingStation;
        }

        if (actualProto == null)
        {
            return;
        }

        bool showPurchaseIcon = false;

        if (mLocked)
        {
            mNewBackground.Unparent();

            // This checks the raw fields, not actualProto, so a purchase is offered only when the
            // entry was built from a prototype with no live station. The cost returned by the
            // store is not used.
            if (CraftingStation == null && ProtoCraftingStation != null)
            {
                int unusedPurchaseCost = -1;
                if (FApp.HUD.PageStore.CanPurchasePet(ProtoCraftingStation.DBID, out unusedPurchaseCost))
                {
                    mPurchaseable = true;
                    mStoreIcon.SetParent(this);
                    showPurchaseIcon = true;
                }
            }

            // When the store icon is shown it replaces the lock icon in the shared corner.
            if (showPurchaseIcon)
            {
                mLockIcon.Unparent();
            }
            else
            {
                mLockIcon.SetParent(this);
            }
        }
        else
        {
            // The station counts as having a reward if its prototype is a quick reward, or else if
            // the live station reports ReadyToUse.
            bool hasStationReward = actualProto.QuickReward;
            if (!hasStationReward)
            {
                hasStationReward = mCraftingStation != null && mCraftingStation.ReadyToUse;
            }

            if (actualProto.Recipes != null &&
                actualProto.Recipes.Count > 0 &&
                hasStationReward)
            {
                // Only the first entry of Recipes is checked, and the badge always shows a fixed
                // "1" rather than a count.
                FProtoRecipe recipe = FCoreUtil.First<KeyValuePair<string, FProtoRecipe>>(actualProto.Recipes).Value;
                if (FApp.PlayerMeta.HasMaterialsForRecipe(recipe))
                {
                    mNewBackground.SetParent(this);
                    mNewText.Text = "1";
                }
                else
                {
                    mNewBackground.Unparent();
                }
            }
            else
            {
                mNewBackground.Unparent();
            }

            mLockIcon.Unparent();
        }

        // Every path that did not show the purchase icon removes the store icon here, including
        // unlocked entries.
        if (!showPurchaseIcon)
        {
            mStoreIcon.Unparent();
        }
    }

    public override void Layout()
    {
        mCollider.ExpandToFill(this);

        // The station square is 80% of the item height and the label takes the rest; for an
        // ItemSize of (200, 150) the station is 120x120 and the label 200x30.
        Vector2 stationSize = new Vector2(ItemSize.y * 0.8f, ItemSize.y * 0.8f);
        Vector2 labelSize = new Vector2(ItemSize.x, ItemSize.y - stationSize.y);

        mSelectedHighlight.DockInside(this, InnerDock.Center, ItemSize, 0, 0);
        // Each layout pass clears the highlight, so a selected entry needs SetSelected(true) again
        // after Layout.
        SetSelected(false);

        mStationBackground.DockInside(this, InnerDock.Center, stationSize, 0, -8);
        mStationIcon.DockInside(mStationBackground, InnerDock.Center, stationSize, 0, 0);

        mStationFrame.DockInside(mStationBackground, InnerDock.Center, stationSize, 0, 0);

        mStationName.DockOutside(mStationBackground, OuterDock.Top, labelSize);

        // Lock and store icons share one corner; RefreshItem attaches at most one of them at a
        // time.
        mLockIcon.DockInside(mStationFrame, InnerDock.BottomRight, new Vector2(64, 64));
        mStoreIcon.DockInside(mStationFrame, InnerDock.BottomRight, new Vector2(64, 64));

        mNewBackground.DockInside(mStationBackground, InnerDock.TopRight, new Vector2(48, 48));
    }

    public override void SetParentContainerCollider(FUICollider parentCollider)
    {
        if (mCollider != null)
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
    /// Releasing restores the scale before the callback, so the callback sees the entry at normal
    /// size.
    /// </summary>
    public void HandleRelease(FUICollider collider, FTouch touch)
    {
        SetPressed(false);

        if (mButtonPressAction != null)
        {
            mButtonPressAction(this);
        }
    }

    public void SetSelected(bool selected)
    {
        if (selected)
        {
            mSelectedHighlight.SetParent(this);
            // Moving the highlight to the bottom keeps it drawn behind the station sprites and
            // label.
            mSelectedHighlight.MoveToBottom();
        }
        else
        {
            mSelectedHighlight.Unparent();
        }
    }

    /// <summary>
    /// Pressed feedback shrinks the entry to 95%; both cancel and release restore it to 1.
    /// </summary>
    protected void SetPressed(bool pressed)
    {
        if (pressed)
        {
            Scale = 0.95f;
        }
        else
        {
            Scale = 1f;
        }
    }
}
