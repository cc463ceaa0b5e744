/*
 * Shows one highlighted guild in a leaderboard callout, with trophy, standing text, name, member
 * count and ranked score. SetData picks the border, trophy image and standing text from the
 * callout rank it is given. Layout takes its size from the caller, because this node is not a
 * scroll-list item. Tapping it opens an FPanelGuildInfo dialog for the stored guild, keeping at
 * most one open through mGuildInfoPage.
 */
using System;
using UnityEngine;

public class FGuildLeaderboardCalloutItem : FNode
{
	protected FSlicedSprite mBackground;

	protected FUICollider mCollider;

	protected FSprite mTrophySprite;

	protected FLabel mCalloutPositionLabel;

	protected FLabel mNameLabel;

	protected FLabel mMemberCountLabel;

	protected FSprite mMemberCountSprite;

	protected FLabel mRankedScoreLabel;

	protected NetworkProtocols.GuildLeaderboardInfoForNetwork mGuildInfo;

	protected FPanelGuildInfo mGuildInfoPage;

	public FGuildLeaderboardCalloutItem() : base()
	{
		// Starts with the first-place border, and SetData swaps it for the border of the rank it
		// is given.
		this.mBackground = new FSlicedSprite("Rank1Border.png", -1f);
		this.mBackground.ExpandToFill(this, 0f, 0f);
		this.mBackground.SetParent(this);

		this.mCollider = new FUICollider("Background", false);
		// The collider is sized to the background and not to the node, so taps are caught across
		// the visible border.
		this.mCollider.ExpandToFill(this.mBackground, 0f, 0f);
		this.mCollider.AddSignalRelease(this.HandleShowGuildDetails);
		this.mCollider.SetParent(this);

		this.mTrophySprite = new FSprite();
		this.mTrophySprite.SetParent(this);

		this.mCalloutPositionLabel = new FLabel(base.Name + ".CalloutPosition", "DefaultStyleStroke", string.Empty, 48f, false, false, true);
		this.mCalloutPositionLabel.JustificationX = FNode.Sides.Right;
		this.mCalloutPositionLabel.JustificationY = FNode.Sides.Top;
		this.mCalloutPositionLabel.Color = FUI.Colors.UITitle;
		this.mCalloutPositionLabel.SetParent(this);

		this.mNameLabel = new FLabel(base.Name + ".Name", "DefaultStyleLight", string.Empty, 36f, false, false, true);
		this.mNameLabel.Color = FUI.Colors.UIBody;
		this.mNameLabel.SetParent(this);

		this.mMemberCountSprite = new FSprite(base.Name + ".Emblem", "MembersIcon.png");
		this.mMemberCountSprite.SetParent(this);
		this.mMemberCountLabel = new FLabel(base.Name + ".MemberCount", "DefaultStyleLight", string.Empty, 36f, true, false, true);
		this.mMemberCountLabel.Color = FUI.Colors.UIBody;
		this.mMemberCountLabel.SetParent(this);
		this.mRankedScoreLabel = new FLabel(base.Name + ".RankedScore", "DefaultStyleLight", string.Empty, 36f, true, false, true);
		this.mRankedScoreLabel.Color = FUI.Colors.UIBody;
		this.mRankedScoreLabel.SetParent(this);
		this.MarkDirtyRecursive();
	}

	public void Layout(Vector2 size)
	{
		Vector2 iconSize = new Vector2(48f, 48f);
		// The trophy is a square 32 units shorter than the callout; a size of 600 by 160 gives a
		// 128 by 128 trophy.
		Vector2 trophySize = new Vector2(size.y - 32f, size.y - 32f);
		// For 600 by 160 the name gets 600 - 128 - 40 = 432 wide and a fixed 64 high.
		Vector2 nameSize = new Vector2(size.x - trophySize.x - 16f - 8f - 8f - 8f, 64f);
		this.mTrophySprite.DockInside(this, InnerDock.Left, trophySize, 16f, 0f);
		this.mCalloutPositionLabel.DockInside(this, InnerDock.Top, new Vector2(250f, 80f), 60f, -8f);
		this.mNameLabel.DockOutside(this.mTrophySprite, OuterDock.Right, nameSize, 8f, 0f);
		// The member icon sits below and to the right of the trophy, and the count and score
		// labels are chained to the right of it, so these three must be docked in this order.
		this.mMemberCountSprite.DockOutside(this.mTrophySprite, OuterDock.BottomRight, iconSize, 8f, 0f);
		this.mMemberCountLabel.DockOutside(this.mMemberCountSprite, OuterDock.Right, new Vector2(96f, 60f), 0f, 0f);
		// The score takes whatever width is left on that bottom line; for 600 by 160 that is 600 -
		// 128 - 184 = 288.
		this.mRankedScoreLabel.DockOutside(this.mMemberCountLabel, OuterDock.Right, new Vector2(size.x - trophySize.x - iconSize.x - 16f - 96f - 8f - 8f - 8f, 60f), 8f, 0f);
	}

	public void SetData(NetworkProtocols.GuildLeaderboardInfoForNetwork guildInfo, int calloutRank)
	{
		if (guildInfo == null)
		{
			return;
		}
		this.mGuildInfo = guildInfo;
		// The rank number is appended to the localisation key and to both image names, so a rank
		// of 2 gives Guild.Callout.Standing.2, Rank2Border.png and GuildTrophyRank2.png.
		this.mCalloutPositionLabel.Text = FLoc.GetString("Guild.Callout.Standing." + calloutRank, false);
		this.mNameLabel.Text = FLoc.Format("Guild.List.Name", this.mGuildInfo.Tag, this.mGuildInfo.Name);
		this.mMemberCountLabel.Text = FLoc.Format("Guild.List.MemberCount", this.mGuildInfo.MemberCount, 50);
		this.mRankedScoreLabel.Text = FLoc.Format("Guild.List.RankedScore", this.mGuildInfo.RankedScore);
		this.mBackground.SetSprite("Rank" + calloutRank + "Border.png");
		this.mTrophySprite.SetSprite("GuildTrophyRank" + calloutRank + ".png");
	}

	private void HandleShowGuildDetails(FUICollider collider, FTouch touch)
	{
		// The sound plays on every tap, even before SetData has given the callout a guild.
		FApp.SoundManager.PlaySoundSet("UIButton");
		if (this.mGuildInfo == null)
		{
			return;
		}
		this.CloseGuildInfoDialog();
		FNode dialogParent;
		if (FApp.HUD.PageBlade.OnStage)
		{
			dialogParent = FApp.HUD.PageBlade;
		}
		else
		{
			// The dialog goes on PageBlade while that page is on stage, otherwise on this node's
			// parent, and on the node itself when it has no parent.
			dialogParent = ((base.Parent != null) ? base.Parent : this);
		}
		this.mGuildInfoPage = new FPanelGuildInfo(base.Name + ".GuildInfoDialog");
		this.mGuildInfoPage.SetParent(dialogParent);
		this.mGuildInfoPage.SetData(this.mGuildInfo);
		this.mGuildInfoPage.Layout();
	}

	protected void CloseGuildInfoDialog()
	{
		if (this.mGuildInfoPage == null)
		{
			return;
		}
		this.mGuildInfoPage.Unparent();
		this.mGuildInfoPage = null;
	}
}
