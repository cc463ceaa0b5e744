using UnityEngine;
using Assets.Scripts.Social;

/// <summary>
/// Roster row for one guild member: the social player row with the member's guild rank in the
/// rank slot; tapping opens the member's details.
/// </summary>
public class FGuildMemberItem : FSocialPlayerListItem
{
	public FGuildMemberItem(string name) : base(name)
	{
	}

	public void SetData(Assets.Scripts.Social.SocialPlayerData socialData)
	{
		SetSocialPlayerData(socialData);

		mSocialRank.Text = (socialData.MemberRank > NetworkProtocols.eGuildMemberRank.None)
			? FLoc.GetString("Guild.Member.Rank." + socialData.MemberRank)
			: string.Empty;
	}

	protected override void HandleSignalReleased(FUICollider collider, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");

		FPageGuildMemberDetails pageDetails = new FPageGuildMemberDetails();
		pageDetails.SetData(mSocialEntry);
		FApp.HUD.PushPage(pageDetails);
	}
}
