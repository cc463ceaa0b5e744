/*
 * Shows one frozen-state record as a tappable row in a scroll list and asks for confirmation
 * before resetting data to it. The constructor builds a collider, a sliced background and label
 * nodes from the given FrozenStateEntry, then calls Layout to place them within the row's
 * ItemSize. Releasing a touch on the row opens a yes/no dialog, and its Yes callback passes the
 * entry's ID to FApp.DoResetData. The owning page supplies the entry and its index, and a null ID
 * is passed through unchanged.
 */
using System;
using TangoMeta.Messages;
using UnityEngine;

public class FFrozenStateListEntry : FUIScrollListItem
{
    /// <summary>
    /// Inset used around the docked labels; FPageOptionsReset also uses its y part as the vertical
    /// gap between list rows.
    /// </summary>
    public static readonly Vector2 cMargin = new Vector2(12.0f, 4.0f);

    protected FPageOptionsReset mEntryRecipient;
    protected string mUniqueKey;
    protected TangoMeta.Messages.FrozenStateEntry mFrozenStateEntry;
    protected int mIndex = -1;
    private bool mResetInProgress = false;

    protected FUICollider   mCollider;
    protected FNode         mBackground;
    protected FLabel        mCommentText;
    protected FLabel        mAccountBuildNumberLabel;
    protected FLabel        mServerBuildNumberLabel;
    protected FLabel        mAccountBuildNumber;
    protected FLabel        mServerBuildNumber;
    protected FLabel        mCreatedOn;
    protected FLabel        mMetaSize;
    protected FLabel        mStatsSize;
    protected FLabel        mCreatedOnLabel;
    
    public FFrozenStateListEntry(FNode parentNode, FPageOptionsReset entryRecipient, string uniqueKey, int index, TangoMeta.Messages.FrozenStateEntry frozenStateEntry)
    {
        mEntryRecipient = entryRecipient;
        mUniqueKey = uniqueKey;
        mIndex = index;
        mFrozenStateEntry = frozenStateEntry;

        // The collider's name comes from the entry's comment, or from the index when no entry is
        // given, e.g. index 3 gives "FFrozenStateListEntry3".
        if (mFrozenStateEntry != null)
        {
            mCollider = new FUICollider("FFrozenStateListEntry." + mFrozenStateEntry.Comment, false);
        }
        else
        {
            mCollider = new FUICollider("FFrozenStateListEntry" + index, false);
        }
        mCollider.SetParent(this);
        mCollider.AddSignalPress(HandlePress);
        // Cancel is routed to HandleCancel, so a cancelled touch does not open the
        // confirmation.
        mCollider.AddSignalCancel(HandleCancel);
        mCollider.AddSignalRelease(HandleRelease);
        mCollider.ExpandToFill(this);

        string backgroundSpriteString = "DialogBackground004.png";
        mBackground = new FSlicedSprite(backgroundSpriteString, -1.0f);
        mBackground.SetParent(this);
        mBackground.ExpandToFill(this);

        mCommentText = new FLabel("DefaultStyle", string.Empty,
            36.0f);
        mCommentText.Text = mFrozenStateEntry.Comment;
        mCommentText.Justify(FNode.Sides.Left, FNode.Sides.CenterY);
        mCommentText.SetParent(this);

        mAccountBuildNumber = new FLabel("DefaultStyle", mFrozenStateEntry.AccountBuildNumber.ToString(),
            36.0f);
        mAccountBuildNumber.SetParent(this);
        mAccountBuildNumber.Justify(FNode.Sides.Right, FNode.Sides.CenterY);
        mAccountBuildNumber.Color = FColorNames.Get("UIEmphasis");

        mServerBuildNumber = new FLabel("DefaultStyle", mFrozenStateEntry.ServerBuildNumber.ToString(),
            36.0f);
        mServerBuildNumber.SetParent(this);
        mServerBuildNumber.Justify(FNode.Sides.Right, FNode.Sides.CenterY);
        mServerBuildNumber.Color = FColorNames.Get("UIEmphasis");

        mCreatedOn = new FLabel("DefaultStyle", mFrozenStateEntry.CreatedOn.ToString(),
            36.0f);
        mCreatedOn.SetParent(this);
        mCreatedOn.Justify(FNode.Sides.Right, FNode.Sides.CenterY);
        mCreatedOn.Color = FColorNames.Get("UIEmphasis");

        // Shows the meta binary length with a "b" suffix, e.g. 2048 becomes "2048b"; the synthetic
        // reset row has length 0 and shows "0b".
        mMetaSize = new FLabel("DefaultStyle", string.Format("{0}b", mFrozenStateEntry.MetaBinaryLength),
            36.0f);
        mMetaSize.SetParent(this);
        mMetaSize.Justify(FNode.Sides.Right, FNode.Sides.CenterY);
        mMetaSize.Color = FColorNames.Get("UIEmphasis");

        mAccountBuildNumberLabel = new FLabel("DefaultStyleLight", FLoc.GetString("Reset.AccountBuildNumber"),
            36.0f);
        mAccountBuildNumberLabel.SetParent(this);
        mAccountBuildNumberLabel.Justify(FNode.Sides.Right, FNode.Sides.CenterY);
        mAccountBuildNumberLabel.Color = FColorNames.Get("UIEmphasis");

        mServerBuildNumberLabel = new FLabel("DefaultStyleLight", FLoc.GetString("Reset.ServerBuildNumber"),
            36.0f);
        mServerBuildNumberLabel.SetParent(this);
        mServerBuildNumberLabel.Justify(FNode.Sides.Right, FNode.Sides.CenterY);
        mServerBuildNumberLabel.Color = FColorNames.Get("UIEmphasis");

        Layout();

        MarkDirtyRecursive();
    }

    public override void Layout()
    {
        // Each row holds two lines of labels, so each label gets half the item height less the
        // vertical margin; for a 112-high row that is 56 - 4 = 52.
        float labelHeight = ItemSize.y / 2.0f - cMargin.y;
        Vector2 buildNumberSize = new Vector2(30.0f, labelHeight);
        Vector2 buildNumberLabelSize = new Vector2(70.0f, labelHeight);
        Vector2 createdOnSize = new Vector2(130.0f, labelHeight);
        Vector2 sizeSize = new Vector2(50.0f, labelHeight);

        // Width of the left column for the date and size labels: the wider of 130 and 50, plus two
        // 12-point margins, which is 154.
        float rightMargin = cMargin.x * 2 + Math.Max(createdOnSize.x, sizeSize.x);
        // The comment gets the width left after that column, the 70-wide caption, the 30-wide
        // number and three margins; for a 663-wide row that is 663 - 154 - 70 - 30 - 36 = 373.
        Vector2 commentTextSize = new Vector2(ItemSize.x - rightMargin - buildNumberLabelSize.x - buildNumberSize.x - cMargin.x * 3.0f,
            ItemSize.y - cMargin.y * 2.0f);

        // The build numbers sit in the right corners, account at the top and server at the bottom,
        // and each caption is docked to the left of its number.
        mAccountBuildNumber.DockInside(this, InnerDock.TopRight, buildNumberSize, -cMargin);
        mAccountBuildNumberLabel.DockOutside(mAccountBuildNumber, OuterDock.Left, buildNumberLabelSize, -cMargin.x, 0.0f);

        mServerBuildNumber.DockInside(this, InnerDock.BottomRight, buildNumberSize, -cMargin);
        mServerBuildNumberLabel.DockOutside(mServerBuildNumber, OuterDock.Left, buildNumberLabelSize, -cMargin.x, 0.0f);

        // The creation time and the meta size share the left column, and both use the 130-wide
        // size.
        mCreatedOn.DockInside(this, InnerDock.TopLeft, createdOnSize, cMargin);
        mMetaSize.DockInside(this, InnerDock.BottomLeft, createdOnSize, cMargin);

        // The comment is offset by the left column's width so that it starts after the date and
        // size labels.
        mCommentText.DockInside(this, InnerDock.Left, commentTextSize, rightMargin, 0.0f);
    }

    /// <summary>
    /// Hands the container collider given by the list to the row's own collider, and does nothing
    /// if that collider is absent.
    /// </summary>
    public override void SetParentContainerCollider(FUICollider parentCollider)
    {
        if (mCollider != null)
        {
            mCollider.SetParentContainerCollider(parentCollider);
        }
    }

    public void Flash(bool flash)
    {
        // Killing earlier tweens and clearing the tint first means repeated calls never stack
        // tweens, and Flash(false) leaves the row with no tint.
        Go.killAllTweensWithTarget(this);
        AdditiveTintColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);
        if (flash)
        {
            // The tint ping-pongs between clear and FUIButton.HintTint every half second with no
            // iteration limit, until the next Flash call kills it.
            GoTween tween = new GoTween(this, 0.5f, new GoTweenConfig().colorProp("AdditiveTintColor", FUIButton.HintTint, isRelative: false).setIterations(-1, GoLoopType.PingPong));
            Go.addTween(tween);
        }
    }

    protected void HandlePress(FUICollider collider, FTouch touch)
    {
    }

    protected void HandleCancel(FUICollider collider, FTouch touch)
    {
    }

    /// <summary>
    /// Acts on release rather than press, and returns early when the row has no entry.
    /// </summary>
    protected void HandleRelease(FUICollider collider, FTouch touch)
    {
        if (mFrozenStateEntry == null)
        {
            return;
        }

        if (mResetInProgress)
        {
            return;
        }

        // The Yes delegate reads mFrozenStateEntry when it runs; for the "Reset to start" row, the
        // ID it passes is null.
        FApp.HUD.OpenYesNoDialog(FLoc.GetString("ResetDataTitle"),
                                 FLoc.GetString("ResetDataDescription"),
                                 FLoc.GetString("YesButton"),
                                 // Yes Lambda
                                 delegate
                                 {
                                     FApp.DoResetData(mFrozenStateEntry.ID);
                                 },
                                 FLoc.GetString("NoButton"),
                                 null, null, null,
                                 FUIPage.TransitionStyles.Right,
                                 FPageOkDialog.AndroidBackButtonType.Button1);
    }

    private void HandleResetComplete(FMetaCommand command, FMetaCommandResult result)
    {
        mResetInProgress = false;
    }
}
