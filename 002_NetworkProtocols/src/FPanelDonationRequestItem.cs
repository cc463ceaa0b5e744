using System;
using NetworkProtocols;

/// <summary>
/// A guild member's open donation request, shown in the guild chat: who asks and how much of it
/// has been given.
/// </summary>
public class FPanelDonationRequestItem : FPanelChatItem
{
	public FPanelDonationRequestItem(DonationRequest donationRequest, string text, DateTime timeStamp)
		: base(Types.DonationRequest, text, timeStamp)
	{
		SenderID = donationRequest.PlayerID;
	}

	/// <summary>
	/// Returns false for a request that has run out or is complete, which is then not shown.
	/// </summary>
	public bool UpdatePanel(DonationRequest donationRequest)
	{
		if (donationRequest.ExpiresOn <= FApp.UtcNow || donationRequest.CurrentCount >= donationRequest.MaxCount)
		{
			return false;
		}

		GuildMemberEntry requester = FApp.GuildManager.GetGuildMember(donationRequest.PlayerID);
		SenderName = requester != null ? requester.Name : string.Empty;
		SetTitle(FCoreUtil.UnEscapeXML(SenderName), FUI.Colors.UITitle);
		SetText(FLoc.Format("Guild.Donation.Request", donationRequest.CurrentCount, donationRequest.MaxCount));
		return true;
	}
}
