/*
 * Shows one guild join application as a row in a social player list. The constructor adds a "new"
 * sprite and accept and reject buttons to the inherited row parts, and Layout positions them.
 * SetData stores the application and fills in the avatar, the name and the rank shown. Tapping the
 * row opens a player info panel for the applicant. Each button sends the application ID to the
 * guild manager. Until SetData has run, the handlers only play a sound or return early, because
 * they check the stored application for null.
 */
using System.Collections.Generic;
using TangoSim;
using UnityEngine;
using TangoMeta;

//
//Guild List Item (join requests)
//

// -------------------------------------------------------------------
/// @class FGuildMemberRequestItem
/// @brief Represent one guild join request item
// -------------------------------------------------------------------
public class FGuildMemberRequestItem : FSocialPlayerListItem
{
	//
	// child objects
	//
	protected FSprite mNewIcon;
	protected FSprite mBottomBorderSprite;
	protected FUIButton mAcceptButton;
	protected FUIButton mRejectButton;
	public const string cHomePageChestHighlightFX = "Prefabs/UI/FXChestsHighlight";

	//
	// data
	//
	protected NetworkProtocols.GuildApplication mJoinGuildRequestItem;

	// -------------------------------------------------------------------
	/// @brief Constructor.
	/// @param name Globally unique item name
	// -------------------------------------------------------------------
	public FGuildMemberRequestItem(string name) : base(name)
	{
		mNewIcon = new FSprite(Name + ".NewIcon", "NewThing.64.png");
		mNewIcon.SetParent(this);

		mAcceptButton = new FUIButton(Name + "AcceptButton");
		// Accept and reject act on release, through the handlers at the bottom of the class.
		mAcceptButton.AddHandleRelease(HandleButtonAccept);
		mAcceptButton.SetBackground("SpindleButtonAccept.png");
		mAcceptButton.SetParent(this);

		mRejectButton = new FUIButton(Name + "RejectButton");
		mRejectButton.AddHandleRelease(HandleButtonReject);
		mRejectButton.SetBackground("SpindleButtonClose.png");
		mRejectButton.SetParent(this);
	}

	// -------------------------------------------------------------------
	/// @copydoc FSocialPlayerListItem::Layout()
	// -------------------------------------------------------------------
	public override void Layout()
	{
		float avatarBorder = 8.0f;
		// The avatar is a square, 8 units smaller than the row height.
		float avatarWithBorderWidth = ItemSize.y - avatarBorder;
		float margin = avatarBorder * 2f;

		Vector2 halfSquare = new Vector2(ItemSize.y / 2f, ItemSize.y / 2f);
		Vector2 fullSquare = new Vector2(ItemSize.y, ItemSize.y - 4f);
		Vector2 largeSquare = new Vector2(96f, 96f);
		Vector2 smallSquare = new Vector2(64f, 64f);
		Vector2 buttonSize = new Vector2(64.0f, 64.0f);
		Vector2 avatarSquare = new Vector2(avatarWithBorderWidth, avatarWithBorderWidth);
		// Name width is what is left of the row after the other parts. For a row of 800 by 100,
		// the avatar is 92, so the width is 800 - 64 - 92 - 128 - 96 - 64 - 16 = 340, and the
		// height is half the row, 50.
		Vector2 nameSize = new Vector2(ItemSize.x - smallSquare.x - avatarSquare.x - 2f * buttonSize.x - largeSquare.x - avatarBorder * 8f - margin, ItemSize.y * 0.5f);

		mCollider.DockInside(this, InnerDock.Center, ItemSize);
		mBackground.DockInside(this, InnerDock.Center, ItemSize);

		mSocialRank.DockInside(this, InnerDock.Left, largeSquare);
		mNewIcon.DockInside(this, InnerDock.Left, smallSquare, avatarBorder);

		// Docked relative to the new icon, so the new icon must be placed first.
		mAvatar.DockOutside(mNewIcon, OuterDock.Right, avatarSquare);
		mAvatar.Layout(avatarSquare);

		// Name and info labels share one size and sit top-right and bottom-right of the avatar.
		mDisplayName.DockOutside(mAvatar, OuterDock.TopRight, nameSize, margin);
		mDisplayInfo.DockOutside(mAvatar, OuterDock.BottomRight, nameSize, margin);
		mRankedLevelIcon.DockInside(this, InnerDock.Right, largeSquare, -avatarBorder * 2f, -1f);
		mRankedLevel.DockInside(mRankedLevelIcon, InnerDock.Center, largeSquare, 0f, 1f);

		// Override
		mRejectButton.DockOutside(mRankedLevelIcon, OuterDock.Left, buttonSize, -avatarBorder * 3f);
		// Buttons chain leftward from the rank icon: reject first, then accept beside it. Reject
		// must be docked before accept, because accept is positioned from it.
		mAcceptButton.DockOutside(mRejectButton, OuterDock.Left, buttonSize, -avatarBorder * 2f);
	}

	// -------------------------------------------------------------------
	/// @brief Set the data for a join request item
	/// @param entry The guild application data to use for this item
	// -------------------------------------------------------------------
	public void SetData(NetworkProtocols.GuildApplication entry)
	{
		// Kept so the tap and button handlers can use this application later. Each call replaces
		// the previous one.
		mJoinGuildRequestItem = entry;

		//Avatar
		string icon = TangoMeta.FMeta.AvatarManager.GetAvatarIcon(mJoinGuildRequestItem.AvatarDBID);
		mAvatar.SetData(icon);

		//Display Name
		mDisplayName.Text = FPlayerMeta.GetUserFriendlyName(FCoreUtil.UnEscapeXML(mJoinGuildRequestItem.PlayerName));
		mDisplayName.Color = FUI.Colors.UIBody;

		//Ranked Rank and Level
		int level;
		// Both the rank icon and the numeric level are derived from the ranked score; the level
		// comes back through the out parameter.
		string rankIcon = TangoMeta.FMeta.GetPregameRankIconForRankedScore(mJoinGuildRequestItem.RankedScore, out level);
		mRankedLevelIcon.SetSprite(rankIcon);
		mRankedLevel.Text = level.ToString();
	}


	protected override void HandleSignalReleased(FUICollider collider, FTouch touch)
	{
		// Item could be a superclass, and not be valid to create basic dynamic data.
		if (mJoinGuildRequestItem == null)
			return;

		FApp.SoundManager.PlaySoundSet("UIButton");
		// The panel attaches to the page blade when that is on stage, otherwise to this row's
		// parent, or to the row itself if it has no parent.
		FNode parent = ((FApp.HUD.PageBlade.OnStage)) ? FApp.HUD.PageBlade : (Parent == null) ? this : Parent;

		string icon = TangoMeta.FMeta.AvatarManager.GetAvatarIcon(mJoinGuildRequestItem.AvatarDBID);
		FPanelPlayerInfo panelPlayerInfo = new FPanelPlayerInfo(Name + ".PanelPlayerInfo");
		panelPlayerInfo.SetSocialData(icon, mJoinGuildRequestItem.PlayerAccountID, mJoinGuildRequestItem.PlayerName, string.Empty);
		// Laid out before it is attached to the chosen parent.
		panelPlayerInfo.Layout();
		panelPlayerInfo.SetParent(parent);
	}


	protected void HandleButtonReject(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");

		if (mJoinGuildRequestItem != null)
		{
			// Sends only the application ID; the row itself is not changed here.
			FApp.GuildManager.SendRejectGuildApplication(mJoinGuildRequestItem.ApplicationID);
		}
	}

	protected void HandleButtonAccept(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");

		if (mJoinGuildRequestItem != null)
		{
			FApp.GuildManager.SendAcceptGuildApplication(mJoinGuildRequestItem.ApplicationID);
		}
	}
}
