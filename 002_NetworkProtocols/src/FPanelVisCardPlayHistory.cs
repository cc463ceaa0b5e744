/*
 * Shows a vertical, scrollable history of turn separators, played cards and attacks, one square
 * entry per event, sized from the panel width. Tapping an entry calls `ShowDetails`, which builds
 * a popup in the page's UI container. The popup can show the card, a title, details and the first
 * target as an icon or as coloured text, and tapping the same entry again hides it. An attack that
 * answers an earlier attack marked `WillTriggerRevenge` is merged into that entry instead of
 * adding a new one. The details popup's visibility is tracked only by whether `mDetailsNode` has a
 * parent. Hiding it in any way (drag, autoscroll, toggle) also moves the player's hand back to the
 * front camera.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TangoSim;

///////////////////////////////////////////////////////////////////////////////////////////////////
/// FPanelVisCardPlayHistory
///////////////////////////////////////////////////////////////////////////////////////////////////
public class FPanelVisCardPlayHistory : FNode
{
    /// <summary>
    /// Hex colours for target names in the details text: controlled player, other player, and
    /// player ID 0.
    /// </summary>
    public static string cSelfColorHex = "20a9db";
    public static string cEnemyColorHex = "d32474";
    public static string cNeturalColorHex = "ffc809";

    protected FNode mContainer = null;
    protected FSlicedSprite mBackground = null;
    protected FUIScrollListGrid mHistoryList = null;

    /// <summary>
    /// Not parented in the constructor. `ShowDetails` attaches it to the page's UI container, and
    /// its `HasParent` state is the "details shown" flag.
    /// </summary>
    protected FNode mDetailsNode = null;
    protected FLabel mDetailsTitle = null;
    protected FLabel mDetailsLabel = null;
    protected FSlicedSprite mDetailsBackground = null;
    protected FSlicedSprite mDetailsNodeBorder = null;
    /// <summary>
    /// Created lazily on the first detail view that has a proto card, then reused and re-parented
    /// for later views.
    /// </summary>
    protected FVisCard mDetailsInitiatedCard = null;

    protected FNode mDetailsTargetNode = null;
    protected FSprite mDetailsTargetIcon = null;
    protected FSprite mDetailsTargetBackground = null;
    protected FSprite mDetailsTargetIconBorder = null;
    protected FLabel mDetailsTargetText = null;

    /// <summary>
    /// The entry whose details are currently shown. `mDetailsEntryLast` keeps the one shown before
    /// it, so `CleanupSignals` can release both.
    /// </summary>
    protected FVisCardPlayHistoryEntry mDetailsEntry = null;
    protected FVisCardPlayHistoryEntry mDetailsEntryLast = null;

    protected float mMargin = 8;
    protected Vector2 mSize = Vector2.zero;
    protected Vector2 mButtonSize
    {
        get { return new Vector2(mSize.x, mSize.x); }
    }
    /// <summary>
    /// Everything below a square of panel width plus two margins. For a 128x800 panel: 800-128-16
    /// gives 128x656.
    /// </summary>
    protected Vector2 mHistoryListSize
    {
       get { return new Vector2(mSize.x, mSize.y - mSize.x - (mMargin * 2f)); }
    }
    protected Vector2 mHistoryEntrySize
    {
        get { return new Vector2(mSize.x, mSize.x); }
    }
    /// <summary>
    /// Same idea with one margin and a further 336 removed. For 128x800: 800-128-8-336 gives
    /// 128x328.
    /// </summary>
    protected Vector2 mHistoryListFoldedSize
    {
        get { return new Vector2(mSize.x, mSize.y - mSize.x - mMargin - 336); }
    }

    public FPanelVisCardPlayHistory()
    {
        mContainer = new FNode("PanelVisCardPlayHistory.Container");
        mContainer.SetParent(this);

        mBackground = new FSlicedSprite("PanelVisCardPlayHistory.ListBackground", "FrameLight3.png", -1);
        mBackground.SetParent(mContainer);

        mHistoryList = new FUIScrollListGrid("PanelVisCardPlayHistory.HistoryList", FUIScrollListGrid.Orientations.Vertical, false);
        mHistoryList.SetParent(mContainer);
        mHistoryList.ClipToExtents = true;
        mHistoryList.ItemMargin = new Vector2(0, mMargin);

        mDetailsNode = new FNode("PanelVisCardPlayHistory.Details");
        mDetailsBackground = new FSlicedSprite(this.Name + ".DetailsNode.Background", "FrameRoundedCorners.png", -1);
        mDetailsBackground.SetParent(mDetailsNode);
        mDetailsNodeBorder = new FSlicedSprite(this.Name + ".DetailsNode.Background", "OpenPackBorder2.png", -1);
        mDetailsNodeBorder.SetParent(mDetailsNode);

        mDetailsTitle = new FLabel("DefaultStyle", string.Empty, 48, true, true);
        mDetailsTitle.JustificationY = FNode.Sides.Top;
        mDetailsTitle.Wrap = true;
        mDetailsTitle.Color = FColorNames.Get("UITitle");
        mDetailsTitle.SetParent(mDetailsNode);

        mDetailsLabel = new FLabel("DefaultStyleLight", string.Empty, 48, true, true);
        mDetailsLabel.JustificationY = FNode.Sides.Top;
        mDetailsLabel.Wrap = true;
        mDetailsLabel.Color = FColorNames.Get("UIBody");
        mDetailsLabel.SetParent(mDetailsNode);

        mDetailsTargetNode = new FNode("PanelVisCardPlayHistory.Details.TargetNode");
        mDetailsTargetNode.SetParent(mDetailsNode);

        mDetailsTargetText = new FLabel("DefaultStyleLight", string.Empty, 48, true, true);
        mDetailsTargetText.SetParent(mDetailsNode);

        mDetailsTargetBackground = new FSprite("WhiteSquare.png");
        mDetailsTargetBackground.SetParent(mDetailsTargetNode);

        mDetailsTargetIcon = new FSprite("WhiteSquare.png");
        mDetailsTargetIcon.SetParent(mDetailsTargetNode);

        mDetailsTargetIconBorder = new FSprite("WhiteSquare.png");
        mDetailsTargetIconBorder.SetParent(mDetailsTargetNode);
    }

    /// <summary>
    /// Must run before entries are added, since the list's size and the square entry size both come
    /// from `mSize`.
    /// </summary>
    public void Layout(Vector2 size)
    {
        mSize = size;

        mContainer.DockInside(this, InnerDock.Center, mSize);
        mBackground.DockInside(mContainer, InnerDock.TopRight, mSize);

        mHistoryList.DockInside(mContainer, InnerDock.Center, mHistoryListSize);
        mHistoryList.UpdateSizes(mHistoryListSize, mHistoryEntrySize, Vector2.zero);
    }

    public void AddSeparator(bool isControlPlayersTurn)
    {

        FVisCardPlayHistoryEntry item = new FVisCardPlayHistoryEntry("WhiteSquare.png",
                                                                     FLoc.GetString("VisCardHistory.Separator"),
                                                                     cNeturalColorHex);
        item.SetParentContainerCollider(mHistoryList.Collider);
        item.AddTapEvent(ShowDetails);
        item.IsSeparator = true;
        DoAddEntryToList(item);
    }

    public void AddPlayedCardOutput(FSimProtoCard card, bool isControlledPlayer, List<FVisUnit> targets)
    {
        FVisCardPlayHistoryEntry item = new FVisCardPlayHistoryEntry(card, targets, isControlledPlayer);        
        item.SetParentContainerCollider(mHistoryList.Collider);
        item.AddTapEvent(ShowDetails);
        DoAddEntryToList(item);
    }

    public void AddAttackOutput(FVisUnit attacker, FVisUnit victim, int damageAmount, bool willTriggerRevenge)
    {
        if (FApp.VisWorld == null)
        {
            return;
        }

        // Searches for an earlier revenge-flagged entry where this attacker was the victim and
        // this victim was the attacker. The loop does not break, so the last match in the list
        // wins.
        if (mHistoryList.ListItems.Count > 0)
        {
            FVisCardPlayHistoryEntry entryToAddTo = null;
            for (int i = 0; i < mHistoryList.ListItems.Count; i++)
            {
                FVisCardPlayHistoryEntry aHistoryEntry = mHistoryList.ListItems[i] as FVisCardPlayHistoryEntry;
                if (aHistoryEntry != null && aHistoryEntry.WillTriggerRevenge)
                {
                    if (aHistoryEntry.AttackerID == victim.ID && aHistoryEntry.VictimID == attacker.ID)
                    {
                        entryToAddTo = aHistoryEntry;
                    }
                }
            }

            // The counter-attack is appended to that entry and its flag cleared, so one entry
            // absorbs at most one revenge. No new row is added.
            if (entryToAddTo != null && entryToAddTo.WillTriggerRevenge)
            {
                string revengeOutput = FLoc.Format("VisCardHistory.Revenge", damageAmount);
                entryToAddTo.AppendRevengeDetails(revengeOutput);
                entryToAddTo.WillTriggerRevenge = false;
                HideDetails();
                return;
            }
        }

        string attackerHPOut = string.Empty;
        if (victim.ProtoUnit != null)
        {
            // Damage is shown negated. The skull is added when either the visual or the simulation
            // unit is at zero or below.
            attackerHPOut = FLoc.Format("VisCardHistory.Attack.Details", -damageAmount);
            if (victim.Hitpoints <= 0 ||
                (victim.SimUnit != null &&
                 victim.SimUnit.Hitpoints <= 0))
            {
                attackerHPOut += " <image name='IconSkull.64.png'/>";
            }
        }

        FSimProtoCard protoCard = null;
        if (attacker.ProtoUnit != null)
        {
			// Looks up the attacker's card by the "Summon" prefix plus the unit's proto name; it
			// stays null for units without a proto unit.
			protoCard = FSimProtoCardManager.GetProtoCard("Summon" + attacker.ProtoUnit.Name);
        }
        FVisCardPlayHistoryEntry item = new FVisCardPlayHistoryEntry(protoCard, "IconDamage.64.png",
                                                                     FLoc.GetString("VisCardHistory.Attack.Title"),
                                                                     attackerHPOut,
                                                                     new List<FVisUnit>() { victim }, 
                                                                     (attacker.PlayerID == FApp.VisWorld.ControlPlayerID));        
        item.SetParentContainerCollider(mHistoryList.Collider);
        item.AddTapEvent(ShowDetails);

        // These three fields let a later `AddAttackOutput` with swapped attacker and victim find
        // this entry.
        item.WillTriggerRevenge = willTriggerRevenge;
        item.AttackerID = attacker.ID;
        item.VictimID = victim.ID;

        DoAddEntryToList(item);
    }

    /// <summary>
    /// Keeps auto-follow behaviour. The at-bottom check and scroll position are read before the
    /// item is added and the contents relaid out, because both change afterwards.
    /// </summary>
    protected void DoAddEntryToList( FVisCardPlayHistoryEntry e )
    {
        bool needsScroll = mHistoryList.IsAtBottom();
        Vector2 scroll = mHistoryList.ScrollPosition;
        mHistoryList.AddItem(e);
        mHistoryList.LayoutListContents(true, false);
        // If the list was at the bottom, it scrolls to the new end and closes any open details.
        if (needsScroll)
        {
            mHistoryList.SetScrollPosition(scroll);
            mHistoryList.ScrollDown(mHistoryList.GetMaxScrollY(), true);
            HideDetails();
        }
        else
        {
            // If not at the bottom, it shifts by half of the new item plus margin to hold the
            // view. A 128-tall item with an 8 margin moves the position by 68.
            scroll.y -= (e.ItemSize.y + mHistoryList.ItemMargin.y) * 0.5f;
            mHistoryList.SetScrollPosition(scroll);
        }
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        // Removing before adding keeps repeated stage entries from registering `HandleUpdate`
        // twice.
        Futile.Instance.RemoveSignalUpdate(this.HandleUpdate);
        Futile.Instance.AddSignalUpdate(this.HandleUpdate);
    }

    /// <summary>
    /// Clears targets and releases signals on the shown and previously shown entries and on every
    /// list entry. It also detaches the tap handler and empties the list.
    /// </summary>
    public void CleanupSignals()
    {
        if (mDetailsInitiatedCard != null)
        {
            mDetailsInitiatedCard.ManualRemoveSignalUpdate();
        }
        if (mDetailsEntryLast != null)
        {
            mDetailsEntryLast.Targets.Clear();
            mDetailsEntryLast.CleanupSignals();
        }
        if (mDetailsEntry != null)
        {
            mDetailsEntry.Targets.Clear();
            mDetailsEntry.CleanupSignals();
        }
        if (mHistoryList != null)
        {
            foreach (FUIScrollListItem anItem in mHistoryList.ListItems)
            {
                FVisCardPlayHistoryEntry historyEntry = anItem as FVisCardPlayHistoryEntry;
                if (historyEntry != null)
                {
                    historyEntry.Targets.Clear();
                    historyEntry.RemoveTapEvent(this.ShowDetails);
                    historyEntry.CleanupSignals();
                }
            }
            mHistoryList.ListItems.Clear();
        }
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
        Futile.Instance.RemoveSignalUpdate(this.HandleUpdate);
    }

    protected override void HandleUpdate()
    {
        base.HandleUpdate();

        // Any drag of the list closes the details popup, since its position was taken from the
        // entry at tap time.
        if (mHistoryList.IsDragging)
        {
            HideDetails();
        }
    }

    /// <summary>
    /// Closes the details popup, relays out the list and jumps to the bottom.
    /// </summary>
    public void DoExpand(bool v)
    {
        HideDetails();
        mHistoryList.LayoutListContents(true, false);
        mHistoryList.ScrollToBottom();    
    }

    public void HideDetails()
    {
        if (mDetailsNode != null && mDetailsNode.HasParent)
        {
            mDetailsNode.Unparent();
            mDetailsEntryLast = mDetailsEntry;
            mDetailsEntry = null;

            FApp.PageVisWorld.SelfPlayerHand.MoveHandToFrontCamera();
        }
    }

    /// <summary>
    /// Called from an entry's tap event. Tapping the entry whose details are open closes them;
    /// tapping another entry rebuilds the popup for it.
    /// </summary>
    protected void ShowDetails(FVisCardPlayHistoryEntry entry, string title, string details)
    {
        if (FApp.PageVisWorld == null || entry == null )
        {
            return;
        }

        if (mDetailsNode.HasParent)
        {
            mDetailsNode.Unparent();
            if (mDetailsEntry == entry)
            {
                mDetailsEntryLast = mDetailsEntry;
                mDetailsEntry = null;

                FApp.PageVisWorld.SelfPlayerHand.MoveHandToFrontCamera();
                return;
            }
        }
        // Showing details moves the hand to the game camera; every hide path moves it back to the
        // front camera.
        FApp.PageVisWorld.SelfPlayerHand.MoveHandToGameCamera(true);
        mDetailsEntry = entry;

        Vector2 sizeToUse = new Vector2(448, 128);
        Vector2 targetIconSize = new Vector2(206, 176);

        // The popup starts half its width plus 32 to the right of the entry's global origin, at
        // the same height.
        Vector2 positionInPanel = entry.LocalToGlobal(Vector2.zero);
        Vector2 panelPosition = new Vector2(positionInPanel.x + (sizeToUse.x * 0.5f) + 32, positionInPanel.y);

        // Separators get a 96-unit title area, all other entries 128.
        float titleOffset = entry.IsSeparator ? 96 : 128;

        mDetailsTitle.Text = title;
        mDetailsLabel.Text = details;
        float cardScale = 1.3f;
        bool showVisCard = (mDetailsEntry != null && mDetailsEntry.ProtoCard != null);
        // With a card the popup grows by 300*1.3 = 390 to 838 wide and becomes 420*1.3+16 = 562
        // tall. It also shifts 224 right and 64 up to keep clear of the list.
        if (showVisCard)
        {
            panelPosition.x += 224f;
            panelPosition.y += 64f;
            sizeToUse.x += (300 * cardScale);
            sizeToUse.y = (420 * cardScale) + 16;
        }

        // With no title and no details the 448-wide text column is removed, so a card-only popup
        // is 390 wide and shifted back 224.
        if ( String.IsNullOrEmpty( title ) && String.IsNullOrEmpty( details ) )
        {
            panelPosition.x -= 224f;
            sizeToUse.x -= 448;
        }

        mDetailsNode.SetParent(FApp.PageVisWorld.UIContainer);
        mDetailsNode.DockInside(FApp.PageVisWorld, InnerDock.Center, sizeToUse, panelPosition);
        mDetailsBackground.DockInside(mDetailsNode, InnerDock.Center, sizeToUse);
        mDetailsNodeBorder.DockInside(mDetailsNode, InnerDock.Center, sizeToUse + new Vector2(32, 32));
        mDetailsTitle.DockInside(mDetailsNode, InnerDock.TopLeft, 432f, titleOffset, -8, -16);
        mDetailsTargetNode.DockInside(mDetailsNode, InnerDock.BottomRight, targetIconSize, -128, 24);
        // The details label fills the height left after the 176-tall target area and 208 more.
        // With a card that is 562-176-208 = 178.
        mDetailsLabel.DockInside(mDetailsNode, InnerDock.BottomLeft, 432, sizeToUse.y - targetIconSize.y - 208, -8, 16);

        if (showVisCard)
        {
            if (mDetailsInitiatedCard == null)
            {
                mDetailsInitiatedCard = new FVisCard(Name + "DetailsNode.VisCard", null, FVisCard.Modes.Self, FVisCard.DetailModes.Full, true);
            }
            mDetailsInitiatedCard.SetParent(mDetailsNode);
            mDetailsInitiatedCard.SetSimProtoCard(null, mDetailsEntry.ProtoCard);
            mDetailsInitiatedCard.Layout();
            // The collider is turned off and the update signal removed after layout, so the card
            // is shown as a static image.
            mDetailsInitiatedCard.EnableCollider(false);
            mDetailsInitiatedCard.Scale = cardScale;
            mDetailsInitiatedCard.DockInside(mDetailsNode, InnerDock.Right, 300, 420, 48, 0);
            mDetailsInitiatedCard.ManualRemoveSignalUpdate();
        }
        else if (mDetailsInitiatedCard != null)
        {
            mDetailsInitiatedCard.Unparent();
            mDetailsInitiatedCard.ManualRemoveSignalUpdate();
        }

        if (mDetailsEntry.ShowTargetIcon)
        {
            // Only the first target is shown.
            FVisUnit targetUnit = mDetailsEntry.Targets[0];

            bool isSelf = targetUnit.PlayerID == FApp.VisWorld.ControlPlayerID;
            bool isNeutral = targetUnit.PlayerID == 0;
            string sideString = isSelf ? "Blue" : "Red";
            string backgroundSprite = sideString + "Square.png";
            string borderSprite = sideString + "_Hero_Frame.png";

            FSimProtoCard card = targetUnit.ProtoUnit != null ? FSimProtoCardManager.GetProtoCard("Summon" + targetUnit.ProtoUnit.Name) : null;

            // Player ID 0 gets no coloured background or frame. For other IDs the background goes
            // to the bottom and the frame to the top, so they wrap the icon.
            if (isNeutral)
            {
                mDetailsTargetBackground.Unparent();
                mDetailsTargetIconBorder.Unparent();
            }
            else
            {
                mDetailsTargetBackground.SetParent(mDetailsTargetNode);
                mDetailsTargetBackground.MoveToBottom();

                mDetailsTargetIconBorder.SetParent(mDetailsTargetNode);
                mDetailsTargetIconBorder.MoveToTop();
            }

            // With a valid card icon the target appears as an icon node. Otherwise it appears as
            // coloured text with the unit's name, falling back to a fixed label when the name is
            // empty.
            if (card != null && FCoreUtil.Valid(card.Icon))
            {
                mDetailsTargetText.Unparent();
                mDetailsTargetNode.SetParent(mDetailsNode);

                mDetailsTargetBackground.SetSprite(backgroundSprite);
                mDetailsTargetBackground.ExpandToFill(mDetailsTargetNode);

                mDetailsTargetIcon.SetSprite(card.Icon);
                mDetailsTargetIcon.DockInside(mDetailsTargetNode, InnerDock.Center, targetIconSize * 0.75f);

                mDetailsTargetIconBorder.SetSprite(borderSprite);
                mDetailsTargetIconBorder.ExpandToFill(mDetailsTargetNode);
            }
            else
            {
                mDetailsTargetNode.Unparent();
                mDetailsTargetText.SetParent(mDetailsNode);
                mDetailsTargetText.DockInside(mDetailsNode, InnerDock.BottomRight, 432, 256f, 0, 0);
                // The colour follows the same order as the sprite choice: controlled player first,
                // then ID 0, then enemy.
                string colorHex = (targetUnit.PlayerID == FApp.VisWorld.ControlPlayerID) ? cSelfColorHex : targetUnit.PlayerID == 0 ? cNeturalColorHex : cEnemyColorHex;
                string visibleName = String.IsNullOrEmpty(targetUnit.VisibleName) ? "Environmental Object" : targetUnit.VisibleName;
                mDetailsTargetText.Text = FLoc.Format("VisCardHistory.ColorText", colorHex, visibleName);
            }            
        }
        else
        {
            mDetailsTargetNode.Unparent();
        }

        // Moved to the top so the popup draws above the container's other children.
        mDetailsNode.MoveToTop();
        MarkDirtyRecursive();
    }
}
