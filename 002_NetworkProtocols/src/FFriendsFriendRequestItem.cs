/*
 * Shows one incoming friend request as a list row: avatar, name, rank icon and level, a "new"
 * icon, and accept and reject buttons. SetData stores the FriendRequestItem that every other
 * member reads. Tapping the row opens a player-info panel for that account, and the buttons send
 * accept or deny through the social manager for the stored account.
 */
using NetworkProtocols;
using TangoMeta;
using UnityEngine;


public class FFriendsFriendRequestItem : FSocialPlayerListItem
{
	protected FSprite mNewIcon;
    protected FSprite mBottomBorderSprite;
    protected FUIButton mAcceptButton;
    protected FUIButton mRejectButton;
    
    public const string cHomePageChestHighlightFX = "Prefabs/UI/FXChestsHighlight";
    
    protected FriendRequestItem mFriendRequestItem;

    /// <summary>
    /// Creates the new icon and both buttons and parents them to the row. Their positions are set
    /// later by Layout, which works from ItemSize.
    /// </summary>
    public FFriendsFriendRequestItem(string name) : base(name)
	{
        //Icons
        mNewIcon = new FSprite(Name + ".NewIcon", "NewThing.64.png");
        mNewIcon.SetParent(this);

        //Buttons
        mAcceptButton = new FUIButton(Name + "AcceptButton");
        mAcceptButton.AddHandleRelease(HandleAcceptFriendRequest);
        mAcceptButton.SetBackground("SpindleButtonAccept.png");
        mAcceptButton.SetParent(this);

        mRejectButton = new FUIButton(Name + "RejectButton");
        mRejectButton.AddHandleRelease(HandleDenyFriendRequest);
        mRejectButton.SetBackground("SpindleButtonClose.png");
        mRejectButton.SetParent(this);
    }


    public override void Layout()
    {
        const float theDefaultPadding = 8f;
        float theAvatarSize = ItemSize.y - theDefaultPadding;
        const float theDoublePadding = theDefaultPadding * 2f;
        Vector2 theAvatarSizeParam = new(theAvatarSize, theAvatarSize);
        Vector2 theRankIconParam = new(96f, 96f);
        Vector2 theActionIconSize = new(64f, 64f);
        Vector2 theInfoSize = new(64f, 64f);
        // The info width is what remains after the fixed-size parts and padding are subtracted.
        // For example, ItemSize (800, 100) gives avatar 92 and width 800−64−92−128−96−64−16 = 340,
        // with height 50.
        Vector2 theInfoParam = new(ItemSize.x - theActionIconSize.x - theAvatarSizeParam.x - 2f * theInfoSize.x - theRankIconParam.x - 8f * theDefaultPadding - theDoublePadding, ItemSize.y * 0.5f);

        //Layout Bg and collider to match parent
        mCollider.DockInside(this, InnerDock.Center, ItemSize, 0, 0);
        mBackground.DockInside(this, InnerDock.Center, ItemSize, 0, 0);

        //Layout friend rank within parent
        mSocialRank.DockInside(this, InnerDock.Left, theRankIconParam, 0, 0);

        //New Item Icon
        mNewIcon.DockInside(this, InnerDock.Left, theActionIconSize, theDefaultPadding, 0);

        //Layout avatar to left of player info text
        mAvatar.DockOutside(mNewIcon, OuterDock.Right, theAvatarSizeParam, 0, 0);
        mAvatar.Layout(theAvatarSizeParam);

        //Position player name and other info on the right of the avatar, sized by theInfoParam.
        mDisplayName.DockOutside(mAvatar, OuterDock.Top, theInfoParam, theDoublePadding, 0);
        mDisplayInfo.DockOutside(mAvatar, OuterDock.Bottom, theInfoParam, theDoublePadding, 0);

        //Player Level Icon
        mRankedLevelIcon.DockInside(this, InnerDock.Right, theRankIconParam, -theDefaultPadding * 2f, -1);
        mRankedLevel.DockInside(mRankedLevelIcon, InnerDock.Center, theRankIconParam, 0, 1);
        
        //Reject and Accept Buttons
        mRejectButton.DockOutside(mRankedLevelIcon, OuterDock.Left, theInfoSize, -theDefaultPadding * 3, 0);
        mAcceptButton.DockOutside(mRejectButton, OuterDock.Left, theInfoSize, -theDefaultPadding * 2, 0);
    }
    
    /// <summary>
    /// Must run before the row is tapped or a button is pressed, because those handlers read the
    /// stored item.
    /// </summary>
    public void SetData(FriendRequestItem entry)
    {
        mFriendRequestItem = entry;

        string avatarDBId = FMeta.AvatarManager.GetAvatarIcon(mFriendRequestItem.AvatarDBID);
        mAvatar.SetData(avatarDBId);

        mDisplayName.Text = FPlayerMeta.GetUserFriendlyName(FCoreUtil.UnEscapeXML(mFriendRequestItem.PlayerName));
        mDisplayName.Color = FUI.Colors.UIBody;

        int newPregameRankLevel;
        // The rank icon and the level number both come from the request's RankedScore. The level
        // is returned through the out parameter.
        string oldPregameRankIcon = FMeta.GetPregameRankIconForRankedScore(mFriendRequestItem.RankedScore, out newPregameRankLevel);
        mRankedLevelIcon.SetSprite(oldPregameRankIcon);
        mRankedLevel.Text = newPregameRankLevel.ToString();
    }

    /// <summary>
    /// Ignores taps until SetData has run. Otherwise it builds a player-info panel from the stored
    /// request.
    /// </summary>
    protected override void HandleSignalReleased(FUICollider collider, FTouch touch)
    {
        if (mFriendRequestItem == null)
        {
            return;
        }

        FApp.SoundManager.PlaySoundSet("UIButton");

        // The panel is attached to the blade page when that page is on stage, otherwise to this
        // row's parent, and otherwise to the row itself.
        FNode parent = FApp.HUD.PageBlade.OnStage ? FApp.HUD.PageBlade : Parent != null ? Parent : this;
        
        string avatarDBId = FMeta.AvatarManager.GetAvatarIcon(mFriendRequestItem.AvatarDBID);

        FPanelPlayerInfo thePlayerInfoPanel = new(Name + ".PanelPlayerInfo");
        thePlayerInfoPanel.SetSocialData(avatarDBId, mFriendRequestItem.AccountSUID, mFriendRequestItem.PlayerName, mFriendRequestItem.GuildName);
        thePlayerInfoPanel.Layout();
        thePlayerInfoPanel.SetParent(parent);
    }
    
    /// <summary>
    /// Sends only the request to the server. The row and list update later, when the manager
    /// receives the deny response.
    /// </summary>
    private void HandleDenyFriendRequest(FUIButton button, FTouch touch)
    {
        FApp.SocialManager.SendDenyFriendRequest(mFriendRequestItem.AccountSUID);
    }

    private void HandleAcceptFriendRequest(FUIButton button, FTouch touch)
    {
        FApp.SocialManager.SendAcceptFriendRequest(mFriendRequestItem.AccountSUID);
    }
}
