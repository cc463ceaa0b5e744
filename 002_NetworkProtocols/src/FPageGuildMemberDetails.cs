/*
 * Shows guild-specific controls on top of the social player details page, based on the viewer's
 * guild rank and the viewed member's rank. SetData passes the entry to the base page, then writes
 * a localized rank label. UpdateButtons adds or removes the promote, demote, kick and leave
 * buttons on mPanelPlayerInfo and tints with grey the ones that cannot apply to the target's rank,
 * then lets the base page add its own buttons and re-lays out the panel. Each button handler
 * checks the ranks again, then either shows a two-second error or sends a guild request through
 * FApp.GuildManager and closes the page. When a leader promotes an officer, a yes/no confirm
 * opens, and its yes callback hands over leadership.
 */
using System;
using UnityEngine;
using Assets.Scripts.Social;

public class FPageGuildMemberDetails : FPageSocialPlayerDetails
{
	protected FUIButton mButtonPromote;
	protected FUIButton mButtonDemote;
	protected FUIButton mButtonKick;
	protected FUIButton mLeaveButton;

	/// <summary>
	/// All four buttons are allocated and bound to their handlers once, here; whether each one is
	/// visible is decided later, in UpdateButtons.
	/// </summary>
	public FPageGuildMemberDetails()
	: base ("GuildMemberDetails")
	{
		mLeaveButton = FUI.Buttons.AllocateStandardButton2("Guild.ButtonLeave", new Action<FUIButton, FTouch>(HandleButtonLeave));
		mLeaveButton.SetBackground("SpindleButtonRed.png");
		
		mButtonPromote = FUI.Buttons.AllocateStandardButton2("GuildMemberDetails.ButtonPromote", new Action<FUIButton, FTouch>(HandleButtonPromote));
		mButtonPromote.SetBackground("SpindleButtonGreen.png");
		// Only the promote button also sets a sprite for its unfocused state.
		mButtonPromote.NonFocusBackgroundSprite = "SpindleButtonGreen.png";
		
		mButtonDemote = FUI.Buttons.AllocateStandardButton2("GuildMemberDetails.ButtonDemote", new Action<FUIButton, FTouch>(HandleButtonDemote));
		mButtonDemote.SetBackground("SpindleButtonBlue.png");
		
		mButtonKick = FUI.Buttons.AllocateStandardButton2("GuildMemberDetails.ButtonKick", new Action<FUIButton, FTouch>(HandleButtonKick));
		mButtonKick.SetBackground("SpindleButtonRed.png");
	}

	public override void SetData (Assets.Scripts.Social.SocialPlayerData entry)
	{
		base.SetData (entry);
		// The rank label is written only for ranks above None in enum order; for None this method
		// writes nothing, so the label keeps whatever the base page set.
		if (entry.MemberRank > NetworkProtocols.eGuildMemberRank.None)
		{
			// The key is built from the enum name, so a Leader entry looks up
			// "Guild.Member.Rank.Leader".
			mPanelPlayerInfo.SetGuildMemberRank(FLoc.GetString("Guild.Member.Rank."+entry.MemberRank));
		}
	}
	
	protected override void UpdateButtons()
	{
		// Every rank check below needs the entry, the panel and the viewer's own member info, so
		// if any of them is missing only the base buttons are set up.
		if (mSocialEntry == null || mPanelPlayerInfo == null || FApp.GuildManager.MyMemberInfo == null)
		{
			base.UpdateButtons();
			return;
		}

		// For any other player, demote and kick go into slots 3 and 1 and leave is removed; the
		// branches below may take demote and kick away again.
		if (!mSocialEntry.IsMe)
		{
			mPanelPlayerInfo.AddButton(mButtonDemote, 3);
			mPanelPlayerInfo.AddButton(mButtonKick, 1);
			mPanelPlayerInfo.RemoveButton(mLeaveButton);
		}

		// Viewing yourself below Leader rank in the enum order gets only the leave button.
		if (mSocialEntry.IsMe && mSocialEntry.MemberRank < NetworkProtocols.eGuildMemberRank.Leader)
		{
			mPanelPlayerInfo.RemoveButton(mButtonPromote);
			mPanelPlayerInfo.RemoveButton(mButtonDemote);
			mPanelPlayerInfo.RemoveButton(mButtonKick);
			mPanelPlayerInfo.AddButton(mLeaveButton, 1);
		}
		else if (mSocialEntry.MemberRank == NetworkProtocols.eGuildMemberRank.Leader) // leader player don't have any button
		{
			mPanelPlayerInfo.RemoveButton(mButtonPromote);
			mPanelPlayerInfo.RemoveButton(mButtonDemote);
			mPanelPlayerInfo.RemoveButton(mButtonKick);
		}
		else if (FApp.GuildManager.MyMemberInfo.MemberRank == NetworkProtocols.eGuildMemberRank.Leader)
		{
			mPanelPlayerInfo.AddButton(mButtonPromote, 2);
			mPanelPlayerInfo.AddButton(mButtonDemote, 3);
			mPanelPlayerInfo.AddButton(mButtonKick, 1);
			if (mSocialEntry.MemberRank == NetworkProtocols.eGuildMemberRank.Member)
			{
				mButtonPromote.Color = Color.white;
				mButtonDemote.Color = Color.grey;
				mButtonKick.Color = Color.white;
			}
			else
			{
				mButtonPromote.Color = Color.white;
				mButtonDemote.Color = Color.white;
				mButtonKick.Color = Color.white;
			}
		}
		else if (FApp.GuildManager.MyMemberInfo.MemberRank == NetworkProtocols.eGuildMemberRank.Officer)
		{
			mPanelPlayerInfo.AddButton(mButtonPromote, 2);
			mPanelPlayerInfo.AddButton(mButtonDemote, 3);
			mPanelPlayerInfo.AddButton(mButtonKick, 1);
			if (mSocialEntry.MemberRank == NetworkProtocols.eGuildMemberRank.Member)	
			{
				mButtonPromote.Color = Color.white;
				mButtonDemote.Color = Color.grey;
				mButtonKick.Color = Color.white;
			}
			else if(mSocialEntry.MemberRank == NetworkProtocols.eGuildMemberRank.Officer)
			{
				mButtonPromote.Color = Color.grey;
				mButtonDemote.Color = Color.white;
				mButtonKick.Color = Color.white;
			}
			else
			{
				mButtonPromote.Color = Color.white;
				mButtonDemote.Color = Color.white;
				mButtonKick.Color = Color.white;
			}
		}
		else if (FApp.GuildManager.MyMemberInfo.MemberRank == NetworkProtocols.eGuildMemberRank.Member)
		{
			//member cant promote demote or kick
			mPanelPlayerInfo.RemoveButton(mButtonPromote);
			mPanelPlayerInfo.RemoveButton(mButtonDemote);
			mPanelPlayerInfo.RemoveButton(mButtonKick);
		}

		// The base buttons are set up after the guild buttons, and Layout runs last so that every
		// add and remove is positioned.
		base.UpdateButtons();
		mPanelPlayerInfo.Layout();
	}
	
	protected void HandleButtonLeave(FUIButton button, FTouch touch)
	{
		// The details page closes before the confirm opens. Only the yes path sends the leave
		// request; no has a null callback.
		CloseDialog();
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		FApp.HUD.OpenYesNoDialog(FLoc.GetString("GuildDetails.LeaveVerify.Title"), FLoc.GetString("GuildDetails.LeaveVerify.Details"),
		                         FLoc.GetString("YesButton"), delegate()
		{
			FApp.GuildManager.SendGuildLeaveMessage();
		},
		                         FLoc.GetString("NoButton"), null,
		                         null, null,
		                         FUIPage.TransitionStyles.Right, FPageOkDialog.AndroidBackButtonType.Button1);
	}
	
	protected void HandleButtonPromote(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		// Checks run in a fixed order: self, then a leader target, then the viewer's rank. A
		// viewer of any other rank matches no branch and only hears the click sound.
		if (mSocialEntry.IsMe)
		{
			FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("Guild.Member.Promote.Error.Self"), true, 2f);
		}
		else if (mSocialEntry.MemberRank == NetworkProtocols.eGuildMemberRank.Leader)
		{
			FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("Guild.Member.Promote.Error.Leader"), true, 2f);
		}
		else if (FApp.GuildManager.MyMemberInfo.MemberRank == NetworkProtocols.eGuildMemberRank.Leader)
		{
			// Promoting an officer as leader would make them leader, so it goes through a confirm
			// that calls HandleConfirmLeaderSwitch instead of sending a promote.
			if (mSocialEntry.MemberRank == NetworkProtocols.eGuildMemberRank.Officer)
			{
				string title = FLoc.GetString("Guild.Member.LeaderSwitch.Title");
				string body = FLoc.Format("Guild.Member.LeaderSwitch.Body", mSocialEntry.Name);
				FApp.HUD.OpenYesNoDialog(title, body,
				                              FLoc.GetString("YesButton"), HandleConfirmLeaderSwitch,
				                              FLoc.GetString("NoButton"), null,
				                              null, null,
				                              FUIPage.TransitionStyles.Right, FPageOkDialog.AndroidBackButtonType.Button1);
				CloseDialog();
			}
			else
			{
				// For a leader, any non-officer, non-leader target is promoted directly by
				// AccountSUID.
				FApp.GuildManager.SendPromoteGuildMember(mSocialEntry.AccountSUID);
				CloseDialog ();
			}
		}
		else if (FApp.GuildManager.MyMemberInfo.MemberRank == NetworkProtocols.eGuildMemberRank.Officer)
		{
			//officers cant promote to officer
			if (mSocialEntry.MemberRank == NetworkProtocols.eGuildMemberRank.Officer)
			{
				FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("Guild.Member.Promote.Error.Officer"), true, 2f);
			}
			else
			{
				FApp.GuildManager.SendPromoteGuildMember(mSocialEntry.AccountSUID);
				CloseDialog ();
			}
		}
	}
	
	protected void HandleButtonDemote(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		if (mSocialEntry.IsMe)
		{
			// A leader demoting themselves gets its own error key, separate from the one for other
			// ranks.
			if (FApp.GuildManager.MyMemberInfo.MemberRank == NetworkProtocols.eGuildMemberRank.Leader)
			{
				FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("Guild.Member.Demote.Error.Self.Leader"), true, 2f);
			}
			else
			{
				FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("Guild.Member.Demote.Error.Self"), true, 2f);
			}
		}
		else if (mSocialEntry.MemberRank == NetworkProtocols.eGuildMemberRank.Leader)
		{
			FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("Guild.Member.Demote.Error.Leader"), true, 2f);
		}
		else if (FApp.GuildManager.MyMemberInfo.MemberRank == NetworkProtocols.eGuildMemberRank.Leader)
		{
			// For a leader, only Member targets are rejected; any other target gets a demote
			// request.
			if (mSocialEntry.MemberRank == NetworkProtocols.eGuildMemberRank.Member)
			{
				FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("Guild.Member.Demote.Error.Member"), true, 2f);
			}
			else
			{
				FApp.GuildManager.SendDemoteGuildMember(mSocialEntry.AccountSUID);
				CloseDialog ();
			}
		}
		else if (FApp.GuildManager.MyMemberInfo.MemberRank == NetworkProtocols.eGuildMemberRank.Officer)
		{
			//officers cant demote to members
			if (mSocialEntry.MemberRank == NetworkProtocols.eGuildMemberRank.Member)
			{
				FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("Guild.Member.Demote.Error.Member"), true, 2f);
			}
			else
			{
				FApp.GuildManager.SendDemoteGuildMember(mSocialEntry.AccountSUID);
				CloseDialog ();
			}
		}
	}
	
	protected void HandleButtonKick(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		// Any target that is not self and not the leader can be kicked by a leader or an officer.
		// A viewer of any other rank gets only the click sound.
		if (mSocialEntry.IsMe)
		{
			FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("Guild.Member.Kick.Error.Self"), true, 2f);
		}
		else if (mSocialEntry.MemberRank == NetworkProtocols.eGuildMemberRank.Leader)
		{
			FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("Guild.Member.Kick.Error.Leader"), true, 2f);
		}
		else if (FApp.GuildManager.MyMemberInfo.MemberRank == NetworkProtocols.eGuildMemberRank.Leader)
		{
			FApp.GuildManager.SendRemoveGuildMember(mSocialEntry.AccountSUID);
			CloseDialog ();
		}
		else if (FApp.GuildManager.MyMemberInfo.MemberRank == NetworkProtocols.eGuildMemberRank.Officer)
		{
			FApp.GuildManager.SendRemoveGuildMember(mSocialEntry.AccountSUID);
			CloseDialog ();
		}
	}
	
	/// <summary>
	/// Runs only from the yes button of the leader-switch confirm, and uses the AccountSUID of the
	/// entry held when yes is pressed.
	/// </summary>
	protected void HandleConfirmLeaderSwitch()
	{
		FApp.GuildManager.SendAssignGuildLeader(mSocialEntry.AccountSUID);
	}
}
