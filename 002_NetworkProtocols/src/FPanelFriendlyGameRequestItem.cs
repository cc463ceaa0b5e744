using System;
using NetworkProtocols;

/// <summary>
/// A guild member's open friendly game, shown in the guild chat.
/// </summary>
public class FPanelFriendlyGameRequestItem : FPanelChatItem
{
	protected Guid mDocID;

	public FPanelFriendlyGameRequestItem(Guid docID, string text, DateTime timeStamp)
		: base(Types.FriendlyGameRequest, text, timeStamp)
	{
		mDocID = docID;
	}

	/// <summary>
	/// Returns false when the game is no longer known, which is then not shown.
	/// </summary>
	public bool UpdatePanel(Guid docID)
	{
		mDocID = docID;
		FriendlyGameInfo friendlyGame = FApp.SocialManager.GetFriendlyGameByDocID(docID);
		if (friendlyGame == null)
		{
			return false;
		}

		SenderID = friendlyGame.HostSUID;
		SenderName = friendlyGame.HostSocialName;
		SetTitle(FCoreUtil.UnEscapeXML(SenderName), FUI.Colors.UITitle);
		SetText(FLoc.GetString("Social.Guild.LookingForFriendlyGame"));
		return true;
	}

	/// <summary>
	/// Tapping another member's game joins it; tapping our own cancels it.
	/// </summary>
	protected override void HandleSignalReleased(FUICollider collider, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		if (IsMyMessage)
		{
			FApp.SocialManager.SendRequestCancelFriendlyGame(mDocID);
		}
		else
		{
			FApp.SocialManager.OnAcceptFriendlyGame(mDocID);
		}
	}
}
