/*
 * Shows one guild leaderboard row with rank, tag and name, ranked score and member count. Its
 * child nodes can be built and torn down through Allocate and Deallocate, and the constructor
 * allocates straight away. mAllocated records which state the row is in, so Layout only runs on a
 * built row. The row for the player's own guild is drawn on a light background with black text.
 * Tapping a row opens an FPanelGuildInfo dialog, and the row keeps at most one open at a time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FGuildLeaderboardItem : FUIScrollListItem
{
	protected FUICollider mCollider;

	protected FSlicedSprite mBackground;

	protected FLabel mRankLabel;

	protected FLabel mNameLabel;

	protected FLabel mMemberCountLabel;

	protected FLabel mRankedScoreLabel;

	protected NetworkProtocols.GuildLeaderboardInfoForNetwork mGuildInfo;

	protected FPanelGuildInfo mGuildInfoPage;

	protected bool mAllocated;

	/// <summary>
	/// Gap kept on each side of the row, so the background is 16 narrower and 4 shorter than
	/// ItemSize.
	/// </summary>
	protected Vector2 mPadding = new Vector2(8f, 2f);

	public override bool IsAllocated
	{
		get
		{
			return this.mAllocated;
		}
	}

	public FGuildLeaderboardItem(NetworkProtocols.GuildLeaderboardInfoForNetwork guildLeaderboardInfoForNetwork)
	{
		// Allocate reads the rank, tag, name, member count and score from this object, so it must
		// be set before Allocate runs.
		this.mGuildInfo = guildLeaderboardInfoForNetwork;
		this.Allocate();
	}

	public override void Layout()
	{
		// Skips rows with no guild and rows whose children were cleaned up by Deallocate.
		if (this.mGuildInfo == null || !this.mAllocated)
		{
			return;
		}
		Vector2 size = base.ItemSize - this.mPadding * 2f;
		// The rank column is at least 96 wide; text 40 wide gives 96, and text 120 wide gives 136.
		float rankWidth = Mathf.Max(this.mRankLabel.TextWidth + 16f, 96f);
		this.mBackground.DockInside(this, InnerDock.Center, size, 0f, 0f);
		this.mRankLabel.DockInside(this, InnerDock.Left, new Vector2(rankWidth, size.y), 8f, 0f);
		// The name takes the top half beside the rank column and the ranked score the bottom half,
		// which leaves 80 plus padding for the member count docked to the score's right.
		this.mNameLabel.DockOutside(this.mRankLabel, OuterDock.TopRight, size.x - rankWidth - 8f - 8f - 8f, size.y * 0.5f, 8f, 0f);
		this.mRankedScoreLabel.DockOutside(this.mRankLabel, OuterDock.BottomRight, size.x - rankWidth - 80f - 8f - 8f - 8f - 8f, size.y * 0.5f, 8f, 0f);
		// Docked after the ranked score label because its position is taken from it.
		this.mMemberCountLabel.DockOutside(this.mRankedScoreLabel, OuterDock.Right, new Vector2(80f, 64f), 8f, 0f);
	}

	public override void SetParentContainerCollider(FUICollider parentCollider)
	{
		if (this.mCollider != null)
		{
			this.mCollider.SetParentContainerCollider(parentCollider);
		}
	}

	protected void HandleSignalReleased(FUICollider collider, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		if (this.mGuildInfo == null)
		{
			return;
		}
		// Replaces any dialog this row already opened instead of adding a second one.
		this.CloseGuildInfoDialog();
		FNode dialogParent;
		if (FApp.HUD.PageBlade.OnStage)
		{
			dialogParent = FApp.HUD.PageBlade;
		}
		else
		{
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

	public override void Deallocate()
	{
		// Clearing the flag first makes Layout skip this row until Allocate rebuilds its children.
		this.mAllocated = false;
		FNode.Cleanup(this.mBackground);
		FNode.Cleanup(this.mCollider);
		FNode.Cleanup(this.mRankLabel);
		FNode.Cleanup(this.mNameLabel);
		FNode.Cleanup(this.mMemberCountLabel);
		FNode.Cleanup(this.mRankedScoreLabel);
	}

	public override void Allocate()
	{
		// Every child is created anew on each call, and the texts come from mGuildInfo as it is at
		// that moment.
		this.mAllocated = true;

		this.mBackground = new FSlicedSprite(base.Name + ".Background", "TextBackTitle.png", -1f);
		this.mBackground.SetParent(this);

		this.mCollider = new FUICollider(base.Name + ".Collider", false);
		this.mCollider.AddSignalRelease(this.HandleSignalReleased);
		this.mCollider.SetParent(this);
		this.mCollider.ExpandToFill(this, 0f, 0f);

		this.mRankLabel = new FLabel(base.Name + ".Rank", "DefaultStyleStroke", this.mGuildInfo.Rank.ToString(), 64f, false, false, true);
		this.mRankLabel.Color = FUI.Colors.UITitle;
		this.mRankLabel.SetParent(this);
		this.mNameLabel = new FLabel(base.Name + ".Name", "DefaultStyleLight", FLoc.Format("Guild.List.Name", this.mGuildInfo.Tag, this.mGuildInfo.Name), 36f, false, false, true);
		this.mNameLabel.Color = FUI.Colors.UIBody;
		this.mNameLabel.JustificationX = FNode.Sides.Left;
		this.mNameLabel.SetParent(this);
		this.mMemberCountLabel = new FLabel(base.Name + ".MemberCount", "DefaultStyleLight", FLoc.Format("Guild.List.MemberCount", this.mGuildInfo.MemberCount, 50), 36f, true, false, true);
		this.mMemberCountLabel.Color = FUI.Colors.UIBody;
		this.mMemberCountLabel.SetParent(this);
		this.mRankedScoreLabel = new FLabel(base.Name + ".RankedScore", "DefaultStyleLight", FLoc.Format("Guild.List.RankedScore", this.mGuildInfo.RankedScore), 36f, true, false, true);
		this.mRankedScoreLabel.JustificationX = FNode.Sides.Left;
		this.mRankedScoreLabel.Color = FUI.Colors.UIBody;
		this.mRankedScoreLabel.SetParent(this);
		// The highlight is chosen only when the guild manager has details and its ID equals this
		// row's GuildID; it swaps the background image, tints it from a hex colour and turns the
		// name, member count and score labels black.
		if (FApp.GuildManager != null && FApp.GuildManager.Details != null && FApp.GuildManager.Details.ID == this.mGuildInfo.GuildID)
		{
			this.mBackground.SetSprite("TextBackTitleWhite.png");
			this.mBackground.Color = FUtil.FromHex(this.Color, "e5e5e5");
			this.mNameLabel.Color = FUI.Colors.Black;
			this.mMemberCountLabel.Color = FUI.Colors.Black;
			this.mRankedScoreLabel.Color = FUI.Colors.Black;
		}
	}
}
