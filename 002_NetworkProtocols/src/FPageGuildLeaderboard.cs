/*
 * Shows a modal guild leaderboard dialog. The top three guilds go to callout panels on the left,
 * the rest go to a scrolling grid on the right, and the player's own guild goes in a strip at the
 * bottom when they have one. The constructor builds every node once and registers
 * LeaderboardChanged for leaderboard responses. HandleAddedToStage lays out the page, fills the
 * own-guild labels and sends the request. LeaderboardChanged keeps each received list in
 * mGuildListGuilds, and LayoutPage rebuilds from that list, so data shows whether it arrives
 * before or after the first layout.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FPageGuildLeaderboard : FUIPage
{
    /// <summary>
    /// Row size for grid items; zero until LayoutPage derives it from the list area.
    /// </summary>
    protected Vector2 mGuildListItemSize = Vector2.zero;
    /// <summary>
    /// Size of the own-guild strip; its height is also taken off the background height when the
    /// player has no guild.
    /// </summary>
    protected Vector2 mNodeMyGuildSize = Vector2.zero;

    protected FUICollider mBackground;
    protected FSlicedSprite mDialogBackground;
    protected Vector2 mDialogSize;
    /// <summary>
    /// Equals mDialogSize with a guild; otherwise its height shrinks by the strip, 1000 - 135 =
    /// 865.
    /// </summary>
    protected Vector2 mBackgroundSize;

    protected FNode mDialog;

    protected FUITitleBar mTitleBar;
    protected FLabel mSeasonEndLabel;

    protected FNode mGuildListNode;
    protected FLabel mGuildListNodeLabel;
    protected FSlicedSprite mGuildListBackground;
    protected FUIScrollListGrid mGuildsListGrid;
    /// <summary>
    /// Last guild list received; stays null until the first response, and LayoutPage rebuilds the
    /// grid from it.
    /// </summary>
    protected List<NetworkProtocols.GuildLeaderboardInfoForNetwork> mGuildListGuilds;

    /// <summary>
    /// Filled in list order by LeaderboardChanged, so the first three entries land here as ranks 1
    /// to 3.
    /// </summary>
    protected FGuildLeaderboardCalloutItem mFirstPlaceGuildCallout;
    protected FGuildLeaderboardCalloutItem mSecondPlaceGuildCallout;
    protected FGuildLeaderboardCalloutItem mThirdPlaceGuildCallout;

    protected FNode mNodeMyGuild;
    protected FLabel mMyGuildNodeLabel;
    protected FSlicedSprite mMyGuildBackground;
    protected FLabel mMyGuildRankLabel;
    protected FLabel mMyGuildNameLabel;
    protected FSprite mMyGuildMemberCountSprite;
    protected FLabel mMyGuildMemberCountLabel;
    protected FLabel mMyGuildRankedScoreLabel;

    public FPageGuildLeaderboard(string name)
        : base(name)
    {
        // Init style and modal properties.
        TransitionStyle = TransitionStyles.Scale;
        Modal = true;
        SepiaUnder = true;

        // Set dialog sizes.
        mDialogSize = new Vector2(1600, 1000);
        mBackgroundSize = new Vector2(1600, 1000);

        // Background that can be clicked to close dialog.
        mBackground = new FUICollider("Background", false);
        mBackground.SetParent(this);
        mBackground.AddSignalRelease(HandleBackgroundRelease);

        // Create the main dialog node.
        mDialog = new FNode("GuildLeaderboardDialog");
        mDialog.SetParent(this);

        // Create the dialog's 9-slice background.
        mDialogBackground = new FSlicedSprite("DialogBackground004.png", -1f);

        // Create the title bar.
        mTitleBar = new FUITitleBar(name + ".TitleBar");
        mTitleBar.SetTitle(FLoc.GetString("Social.GuildLeaderboard.Title"));
        mTitleBar.SetCloseButton(CloseDialog);
        mTitleBar.SetParent(mDialog);

        mSeasonEndLabel = new FLabel("DefaultStyle", string.Empty, 48.0f, true, true);
        mSeasonEndLabel.Color = FColorNames.Get("UIBody");
        mSeasonEndLabel.SetParent(mDialog);

        mGuildListNode = new FNode(name + ".TopGuildList");
        mGuildListNode.SetParent(mDialog);

        mGuildListBackground = new FSlicedSprite("DialogBackground004.png", -1f);
        mGuildListBackground.SetParent(mDialog);

        mGuildListNodeLabel = new FLabel(name + ".GuildListNodeLabel", "DefaultStyleStroke", FLoc.GetString("Social.GuildLeaderboard.Top20"), 48.0f, true, true);
        mGuildListNodeLabel.Color = FUI.Colors.UITitle;
        mGuildListNodeLabel.SetParent(mDialog);

        // Initialize our guild list.
        mGuildsListGrid = new FUIScrollListGrid(name + ".GuildsList", FUIScrollListGrid.Orientations.Vertical, true);
        mGuildsListGrid.SetParent(mDialog);
        // Null marks that no data has arrived yet; LayoutPage checks it before rebuilding.
        mGuildListGuilds = null;
        mGuildListItemSize = Vector2.zero;

        // Callout items
        mFirstPlaceGuildCallout = new FGuildLeaderboardCalloutItem();
        mFirstPlaceGuildCallout.SetParent(mDialog);
        mSecondPlaceGuildCallout = new FGuildLeaderboardCalloutItem();
        mSecondPlaceGuildCallout.SetParent(mDialog);
        mThirdPlaceGuildCallout = new FGuildLeaderboardCalloutItem();
        mThirdPlaceGuildCallout.SetParent(mDialog);

        // My guild
        mNodeMyGuildSize = new Vector2(800, 135);
        mNodeMyGuild = new FNode();
        mNodeMyGuild.SetParent(mDialog);

        mMyGuildBackground = new FSlicedSprite("DialogBackground004.png", -1f);
        mMyGuildBackground.SetParent(mNodeMyGuild);
        
        mMyGuildNodeLabel = new FLabel(name + ".MyGuildNodeLabel", "DefaultStyleStroke", FLoc.GetString("Social.GuildLeaderboard.MyGuild"), 36.0f, false, false, true);
        mMyGuildNodeLabel.Color = FUI.Colors.UITitle;
        mMyGuildNodeLabel.SetParent(mNodeMyGuild);

        mMyGuildRankLabel = new FLabel(name + ".MyGuildRank", "DefaultStyle", string.Empty, 36.0f, false, false, true);
        mMyGuildRankLabel.SetParent(mNodeMyGuild);

        mMyGuildNameLabel = new FLabel(name + ".MyGuildName", "DefaultStyle", string.Empty, 36.0f, false, false, true);
        mMyGuildNameLabel.JustificationX = Sides.Left;
        mMyGuildNameLabel.SetParent(mNodeMyGuild);

        mMyGuildMemberCountSprite = new FSprite("MembersIcon.png");
        mMyGuildMemberCountSprite.SetParent(mNodeMyGuild);

        mMyGuildMemberCountLabel = new FLabel(name + ".MyGuildMemberCount", "DefaultStyle", string.Empty, 36.0f, false, false, false);
        mMyGuildMemberCountLabel.SetParent(mNodeMyGuild);
        
        mMyGuildRankedScoreLabel = new FLabel(name + ".MyGuildRankedScore", "DefaultStyle", string.Empty, 36.0f, false, false, true);
        mMyGuildRankedScoreLabel.SetParent(mNodeMyGuild);


        // Register for updates.
        FApp.LeaderboardManager.AddOnLeaderboardInfoReceived(LeaderboardChanged);
    }

    /// <summary>
    /// Shared by the title bar close button and a release on the background collider.
    /// </summary>
    protected void CloseDialog()
    {
        FApp.SoundManager.PlaySoundSet("UIButtonClose");
        TransitionOut(mDialog);
    }

    public override void LayoutPage()
    {
        base.LayoutPage();

        if (FApp.GuildManager.CurrentState == GuildManagerState.HasGuild)
        {
            // Re-parented on every layout because an earlier layout without a guild may have
            // unparented the strip.
            mNodeMyGuild.SetParent(mDialog);
            mNodeMyGuild.DockInside(mDialog, InnerDock.Bottom, mNodeMyGuildSize, new Vector2(0, 24f));

            mMyGuildBackground.ExpandToFill(mNodeMyGuild);

            mMyGuildNodeLabel.DockInside(mNodeMyGuild, InnerDock.Top, new Vector2(200, 80f), new Vector2(0, -8f));
            mMyGuildRankLabel.DockInside(mNodeMyGuild, InnerDock.BottomLeft, new Vector2(50f, 60f), new Vector2(30f, 12f));

            // The name sits right of the rank, while the count and its icon chain leftward from
            // the score at the right edge, so the score must be docked before them.
            mMyGuildNameLabel.DockOutside(mMyGuildRankLabel, OuterDock.Right, new Vector2(300f, 80f), new Vector2(6f, 0));

            mMyGuildRankedScoreLabel.DockInside(mNodeMyGuild, InnerDock.BottomRight, new Vector2(200f, 60f), new Vector2(-10, 12f));

            mMyGuildMemberCountLabel.DockOutside(mMyGuildRankedScoreLabel, OuterDock.Left, new Vector2(100f, 60f), new Vector2(0, 0));
            mMyGuildMemberCountSprite.DockOutside(mMyGuildMemberCountLabel, OuterDock.Left, new Vector2(48f, 48f), new Vector2(0, 0));

            mBackgroundSize = mDialogSize;
        }
        else
        {
            mNodeMyGuild.Unparent();

            // Only the height is cut, leaving the background ending above where the strip would
            // sit.
            mBackgroundSize.y = mDialogSize.y - mNodeMyGuildSize.y;
        }

        // Layout the dialog and its background.
        mDialog.DockInside(this, InnerDock.Center, mDialogSize);
        mBackground.SetSize(mBackgroundSize);
        mBackground.DockInside(mDialog, InnerDock.Top, mBackgroundSize);
        mDialogBackground.DockInside(mDialog, InnerDock.Top, mBackgroundSize);
        // Parented before MoveToBottom so it is reordered among the dialog's children and stays
        // behind the title bar and lists.
        mDialogBackground.SetParent(mDialog);
        mDialogBackground.MoveToBottom();

        Vector2 titleBarSize = new Vector2(mDialogSize.x, FUITitleBar.cDefaultHeight);
        mTitleBar.Layout(titleBarSize);
        mTitleBar.DockInside(mDialog, InnerDock.Top, titleBarSize, 0, -mTitleBar.ExteriorMargin);

        mSeasonEndLabel.DockOutside(mTitleBar, OuterDock.Bottom, 750, 100, 0, 40);

        // For the 1600x1000 dialog this is 880x650 for the list panel and, below, 832x530 for the
        // scroll area.
        Vector2 guildsListSize = new Vector2(mDialogSize.x * 0.55f, mDialogSize.y * 0.65f);
        mGuildListNode.DockInside(mDialog, InnerDock.Right, guildsListSize, new Vector2(-24, 0f));
        mGuildListBackground.DockInside(mGuildListNode, InnerDock.Center, guildsListSize);
        mGuildListNodeLabel.DockInside(mGuildListNode, InnerDock.Top, new Vector2(200f, 100), new Vector2(0f, 0));

        Vector2 guildsListAreaSize = new Vector2(mDialogSize.x * 0.52f, mDialogSize.y * 0.53f);
        mGuildsListGrid.DockInside(mGuildListNode, InnerDock.Center, guildsListAreaSize, new Vector2(0f, -20f));

        var itemMargin = new Vector2(32f, guildsListAreaSize.y);
        // Row width is 832 - 32 - 8 = 792 with a fixed height of 60.
        mGuildListItemSize = new Vector2(guildsListAreaSize.x - itemMargin.x - 8, 60.0f);
        // Existing items are dropped because their size was fixed by the old layout; they are
        // built again from the last guild list received, and LeaderboardChanged refills the grid
        // once new data arrives.
        mGuildsListGrid.RemoveItems(true);
        mGuildsListGrid.UpdateSizes(guildsListAreaSize, mGuildListItemSize, itemMargin);
        mGuildsListGrid.ItemMargin = new Vector2(0f, 4f);
        if (mGuildListGuilds != null)
        {
            // Wraps the cached list in a response so the same code path rebuilds callouts and grid
            // rows at the new sizes.
            LeaderboardChanged(new NetworkProtocols.ResponseGuildLeaderboardInfo() { GuildList = mGuildListGuilds });
        }

        // The three callouts share the left edge and are spaced 225 apart vertically; at 200 high,
        // that leaves a 25 gap between them.
        mFirstPlaceGuildCallout.DockInside(mDialog, InnerDock.Left, new Vector2(650, 200), new Vector2(32, 225));
        mSecondPlaceGuildCallout.DockInside(mDialog, InnerDock.Left, new Vector2(650, 200), new Vector2(32, 0));
        mThirdPlaceGuildCallout.DockInside(mDialog, InnerDock.Left, new Vector2(650, 200), new Vector2(32, -225));
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        LayoutPage();

        // The request goes out every time the page is shown, so the lists refresh on each opening.
        mSeasonEndLabel.Text = FApp.SeasonManager.GetSeasonEndNotificationString();
        FApp.LeaderboardManager.SendRequestGuildLeaderboardInfo(1, 20);

        // If this player is in a guild update guild details.
        if (FApp.GuildManager.CurrentState == GuildManagerState.HasGuild)
        {
            mMyGuildRankLabel.Text = FApp.GuildManager.Details.Rank.ToString();
            mMyGuildNameLabel.Text = FLoc.Format("Guild.List.Name", FApp.GuildManager.Details.Tag, FApp.GuildManager.Details.Name);
            mMyGuildRankedScoreLabel.Text = FLoc.Format("Guild.List.RankedScore", FApp.GuildManager.Details.RankedScore);
            // The member count is formatted with 50 as the second value beside the guild's count.
            mMyGuildMemberCountLabel.Text = FLoc.Format("Guild.List.MemberCount", FApp.GuildManager.Details.MemberCount, 50);
        }

        // Started after the labels are filled so the dialog scales in with its content already
        // set.
        TransitionIn(mDialog);

        MarkDirtyRecursive();
    }

    public void LeaderboardChanged(NetworkProtocols.ResponseGuildLeaderboardInfo info)
    {
        // Clearing first makes a repeated response replace the rows rather than append to them.
        mGuildsListGrid.RemoveItems(true);

        mGuildListGuilds = info.GuildList;

        // Data that arrives before the first layout is kept in mGuildListGuilds, but nothing is
        // built until the grid has its sizes; LayoutPage builds it then.
        if (mGuildsListGrid.SizesSet == false)
        {
            return;
        }

        // Callouts
        var normalEntries = new List<FGuildLeaderboardCalloutItem>()
            { mFirstPlaceGuildCallout, mSecondPlaceGuildCallout, mThirdPlaceGuildCallout };

        // Create the leaderboard entries.
        if (mGuildListGuilds != null)
        {
            for (int i = 0; i < mGuildListGuilds.Count; ++i)
            {
                var entry = mGuildListGuilds[i];

                FGuildLeaderboardCalloutItem matchingCallout = normalEntries.FirstOrDefault();
                if (matchingCallout != null)
                {
                    // Re-parented because an earlier response with fewer guilds may have
                    // unparented this callout.
                    matchingCallout.SetParent(mDialog);
                    // The rank shown is the list position plus one, not a field of the entry.
                    matchingCallout.SetData(entry, i + 1);
                    matchingCallout.Layout(new Vector2(650, 200));
                    normalEntries.Remove(matchingCallout);
                }
                else
                {
                    FGuildLeaderboardItem item = new FGuildLeaderboardItem(entry);
                    item.Layout();
                    mGuildsListGrid.AddItem(item);
                }
            }

            // Laid out once after all rows are added, then scrolled back to the first row.
            mGuildsListGrid.LayoutListContents(true, false);
            mGuildsListGrid.ScrollToTop();
        }

        // Callouts left unfilled, for example with fewer than three guilds or a null list, are
        // removed from the dialog rather than showing stale data; a filled one is put back above.
        for (int i = 0; i < normalEntries.Count; ++i)
        {
            normalEntries[i].Unparent();
        }
    }

    protected void HandleBackgroundRelease(FUICollider collider, FTouch touch)
    {
        CloseDialog();
    }

}
