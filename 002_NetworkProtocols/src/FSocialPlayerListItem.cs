/*
 * Builds one row of a scrollable social player list. The constructor creates every child node and
 * parents it to the row. Layout positions those nodes from ItemSize, and SetSocialPlayerData fills
 * them from one player's data. A release on the row's collider goes to HandleSignalReleased, which
 * is protected, virtual and empty here. The separator and title rows derive from this class and
 * detach the inherited children.
 */
using System;
using UnityEngine;
using Assets.Scripts;
using Assets.Scripts.Social;

public class FSocialPlayerListItem : FUIScrollListItem
{
	protected static readonly Vector2 cButtonSize = new Vector2(200.0f, 80.0f);
	
	protected FSlicedSprite mBackground;
	protected FLabel mSocialRank;
	protected FUIAvatar mAvatar;	
	protected FLabel mDisplayName;
	protected FLabel mDisplayInfo;
	protected FSprite mRankedLevelIcon;
	protected FLabel mRankedLevel;
	protected Assets.Scripts.Social.SocialPlayerData mSocialEntry = null;
	protected FUICollider mCollider;
	
	public FSocialPlayerListItem(string name)
	{		
		Name = name;

		mBackground = new FSlicedSprite(Name + ".Background", "TextBackTitle.png", -1.0f);
		mBackground.SetParent(this);
		// MoveToBottom places the background at the bottom of the row's child order, under the
		// nodes added after it.
		mBackground.MoveToBottom();

		mCollider = new FUICollider(Name + ".Collider", false);
		mCollider.SetParent(this);
		// Release touches on the row call HandleSignalReleased, so a subclass reacts to taps by
		// overriding that method.
		mCollider.AddSignalRelease(HandleSignalReleased);
		
		mSocialRank = new FLabel(Name + ".SocialRank", "DefaultStyle", string.Empty, 36.0f);
		mSocialRank.SetParent(this);
		
		mAvatar = new FUIAvatar(Name + ".Avatar"); 
		mAvatar.SetParent(this);
		
		mDisplayName = new FLabel(Name + ".DisplayName", "DefaultStyle"
		                          , string.Empty, 36.0f, false, false, true);
		mDisplayName.SetParent(this);
		mDisplayName.Justify(FNode.Sides.Left, FNode.Sides.CenterY);
		
		mRankedLevelIcon = new FSprite(Name + ".RankIcon", "IconRank.96.png");
		mRankedLevelIcon.SetParent(this);
		
		mRankedLevel = new FLabel(Name + ".Rank", "DefaultStyleStroke", string.Empty, 48.0f);
		mRankedLevel.SetParent(this);
		
		mDisplayInfo = new FLabel(Name + ".DisplayInfo", "DefaultStyleLight", string.Empty, 36.0f, 
		                          false, false, true);
		mDisplayInfo.SetParent(this);
		mDisplayInfo.Justify(FNode.Sides.Left, FNode.Sides.CenterY);
	}

	public override void SetParentContainerCollider(FUICollider parentCollider)
	{
		if (mCollider != null) {
			mCollider.SetParentContainerCollider(parentCollider);	
		}
	}
	
	public override void Layout()
	{
		float outerMargin = 8.0f;		
		float avatarSize = ItemSize.y - outerMargin;
		float avatarMargin = outerMargin * 2.0f;
		Vector2 avatarContainerSize = new Vector2(avatarSize, avatarSize);
		Vector2 rankSize = new Vector2(96.0f,96.0f);
		// With ItemSize (600, 100): avatarSize is 92 and avatarMargin is 16. textSize.x is 600 −
		// 96 − 92 − 32 − 16 = 364 and textSize.y is 50, so the name and the info each take half
		// the row height.
		Vector2 textSize = new Vector2(ItemSize.x - rankSize.x - avatarContainerSize.x 
		                               - avatarMargin * 2.0f - outerMargin * 2.0f
		                               , ItemSize.y * 0.5f);
		
		mCollider.DockInside(this, InnerDock.Center, ItemSize);
		
		mBackground.DockInside(this, InnerDock.Center, ItemSize);
		mSocialRank.DockInside(this, InnerDock.Right, rankSize);
		
		// The avatar must be docked before the two text labels, because they dock outside it, on
		// its right.
		mAvatar.DockInside(this, InnerDock.Right, avatarContainerSize, avatarMargin);
		mAvatar.Layout(avatarContainerSize);
		
		mDisplayName.DockOutside(mAvatar, OuterDock.Right, textSize, avatarMargin);
		// The info label uses the same size and margin as the name but aligns to the avatar's
		// bottom, so it stacks under the name.
		mDisplayInfo.DockOutside(mAvatar, OuterDock.RightAlignBottom, textSize, avatarMargin);
		
		mRankedLevelIcon.DockInside(this, InnerDock.Left, rankSize, -outerMargin * 2.0f, -1.0f);
		// The level number is centred on the rank icon, so the icon has to be docked first.
		mRankedLevel.DockInside(mRankedLevelIcon, InnerDock.Center, rankSize, 0.0f, 1.0f);
	}
		
	/// <summary>
	/// entry must not be null, because its fields are read directly. Presence and last logout
	/// decide both the status text and one color, which goes to the name and the info label.
	/// </summary>
	public void SetSocialPlayerData(Assets.Scripts.Social.SocialPlayerData entry)
	{
		mSocialEntry = entry;
		
		string activityLocKey = string.Empty;
		Color activityColor = Color.white;
		
		FPresenceParser.GetLastLogoutString(entry.Presence, entry.LastLogout, 
		               out activityLocKey, out activityColor);
		
		// The stored name goes through UnEscapeXML so escaped characters show as plain text.
		mDisplayName.Text = FCoreUtil.UnEscapeXML(mSocialEntry.Name);
		mDisplayName.Color = activityColor;
		mDisplayInfo.Text = activityLocKey;
		mDisplayInfo.Color = activityColor;
		
		mAvatar.SetData(entry.AvatarName);


		int currentRankLevel;
		// The ranked score gives both the icon sprite and the level number drawn over it.
		string currentRankReference = TangoMeta.FMeta.GetPregameRankIconForRankedScore(entry.RankedScore, out currentRankLevel);
		mRankedLevelIcon.SetSprite(currentRankReference);
		mRankedLevel.Text = currentRankLevel.ToString();
		
		// For the local player the info text and color set above are replaced, while the name
		// keeps its activity color.
		if (mSocialEntry.IsMe)
		{
			mDisplayInfo.Text = FLoc.GetString("Guild.Member.Details.Me");
			mDisplayInfo.Color = FColorNames.Get("UIDetailGuild");
		}
	}
	
	#region Overrides
	protected virtual void HandleSignalReleased(FUICollider collider, FTouch touch)
	{		
	}
	#endregion	
}
