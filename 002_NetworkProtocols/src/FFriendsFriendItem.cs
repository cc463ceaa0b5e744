/*
 * A friend-list row that adds a Facebook icon at the avatar's top-right corner to the shared
 * social-player row. SetData fills the row from the social data and shows the friend's rank. A
 * release plays the button sound and pushes a details page for this entry.
 */
using UnityEngine;
using Assets.Scripts.Social;

public class FFriendsFriendItem : FSocialPlayerListItem
{
	protected FSprite mFacebookSocialIcon;
	
    public FFriendsFriendItem(string name) : base(name)
    {
		mFacebookSocialIcon = new FSprite(Name + ".FacebookSocialIcon", "FacebookSocialIcon.png");
		mFacebookSocialIcon.SetParent(this);
    }

    public override void Layout()
    {
        base.Layout();

        mFacebookSocialIcon.DockInside(mAvatar, InnerDock.TopRight, 36, 36, 6, 0);
	}
    
    public void SetData(int friendRank, Assets.Scripts.Social.SocialPlayerData socialData)
    {
		SetSocialPlayerData(socialData);
		
		mSocialRank.Text = friendRank.ToString();
		
		// The icon shows only when Facebook is the active platform and the friend has a nonzero
		// Facebook ID.
		mFacebookSocialIcon.Visible = (FApp.SocialManager.ActivePlatform == FSocialManager.eSocialPlatform.Facebook &&
		                               socialData.FacebookID != 0);
	}
	
	protected override void HandleSignalReleased(FUICollider collider, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		FPageFriendDetails pageDetails = new FPageFriendDetails();
		pageDetails.SetData(mSocialEntry);
		FApp.HUD.PushPage(pageDetails);
	}

	/// <summary>
	/// Gets the account suid.
	/// </summary>
	/// <returns>The account SUID.</returns>
	internal ulong GetAccountSUID()
	{
		return mSocialEntry.AccountSUID;
	}
	
}
