/*
 * Keeps the client's copy of the player's guild in step with the master server by turning each
 * incoming guild message into state changes, follow-up requests and listener callbacks.
 * OnBotNetMessage looks up a handler by the message's runtime type in the table that Init fills,
 * and the Send methods build request messages for the meta connection. Most pushes and responses
 * that change the guild only trigger a fresh RequestGetMyGuild. Its answer decides between
 * HasGuild and NoGuild and fans out into donation and application requests. Listeners subscribe
 * through the Add methods and are told when details change or when a status comes back.
 */
using System;
using System.Collections.Generic;
using NetworkProtocols;

/// <summary>
/// The state starts at Unknown, the enum's default. It stays there until the first
/// ResponseGetMyGuild or leave message arrives, and HasGuild returns false while it is Unknown.
/// </summary>
public enum GuildManagerState
{
	Unknown,
	NoGuild,
	HasGuild
}

/// <summary>
/// Holds the client copy of the player's guild (details, roster, donation requests) and the
/// player's own guild applications, kept up to date from the master server's guild messages.
/// </summary>
public class FGuildManager
{
	/// <summary>
	/// The field initializer for mMessageHandlers runs before this body, so Init can clear and
	/// refill the table here. The lists start empty rather than null, so callers can read them
	/// before any server answer.
	/// </summary>
	public FGuildManager()
	{
		Roster = new List<GuildMemberEntry>();
		DonationRequests = new List<DonationRequest>();
		MyGuildApplications = new List<GuildApplication>();
		GuildApplications = new List<GuildApplication>();
		FoundGuilds = new List<GuildLeaderboardInfoForNetwork>();
		Init();
	}

	public GuildManagerState CurrentState { get; protected set; }
	public GuildDetail Details { get; protected set; }
	public List<GuildMemberEntry> Roster { get; protected set; }
	/// <summary>
	/// The player's own roster entry, matched by account id after each successful guild fetch. It
	/// is null when the player has no guild or is not found in the roster.
	/// </summary>
	public GuildMemberEntry MyMemberInfo { get; protected set; }
	public List<DonationRequest> DonationRequests { get; protected set; }
	public List<GuildApplication> MyGuildApplications { get; protected set; }
	/// <summary>
	/// The applications to the player's guild, which its leader and officers answer.
	/// </summary>
	public List<GuildApplication> GuildApplications { get; protected set; }
	/// <summary>
	/// The guilds the player's last search found.
	/// </summary>
	public List<GuildLeaderboardInfoForNetwork> FoundGuilds { get; protected set; }

	/// <summary>
	/// Maps each message type to its handler. Several types may share one handler, but each type
	/// may appear only once, because Dictionary.Add throws on a repeated key.
	/// </summary>
	public void Init()
	{
		// Clearing first lets Init run again without Add throwing on duplicate keys.
		mMessageHandlers.Clear();
		mMessageHandlers.Add(typeof(ResponseGetMyGuild), Handle_ResponseGetMyGuild);
		mMessageHandlers.Add(typeof(ResponseGetMyGuildDonations), Handle_ResponseGetMyGuildDonations);
		mMessageHandlers.Add(typeof(ResponseGetOutgoingGuildApplications), Handle_ResponseGetOutgoingGuildApplications);
		mMessageHandlers.Add(typeof(ResponseGetApplicationsForGuild), Handle_ResponseGetApplicationsForGuild);
		mMessageHandlers.Add(typeof(ResponseCreateGuild), Handle_ResponseCreateGuild);
		mMessageHandlers.Add(typeof(ResponseCheckGuildName), Handle_ResponseCheckGuildName);
		mMessageHandlers.Add(typeof(ResponseCheckGuildTag), Handle_ResponseCheckGuildTag);
		mMessageHandlers.Add(typeof(ResponseFindGuilds), Handle_ResponseFindGuilds);
		mMessageHandlers.Add(typeof(ResponseGetGuildDetail), Handle_ResponseGetGuildDetail);
		mMessageHandlers.Add(typeof(ResponseCreateGuildDonation), Handle_ResponseCreateGuildDonation);
		// All four leave and disband types end in Handle_LeftGuild, which resets the manager to
		// NoGuild and notifies listeners.
		mMessageHandlers.Add(typeof(ResponseLeaveGuild), Handle_LeftGuild);
		mMessageHandlers.Add(typeof(ResponseDisbandGuild), Handle_LeftGuild);
		mMessageHandlers.Add(typeof(PushLeftGuild), Handle_LeftGuild);
		mMessageHandlers.Add(typeof(PushGuildDisbanded), Handle_LeftGuild);
		// These change the guild, its roster or our applications: the guild is fetched again.
		mMessageHandlers.Add(typeof(PushJoinedGuild), Handle_GuildChanged);
		mMessageHandlers.Add(typeof(PushGuildDetailUpdate), Handle_GuildChanged);
		mMessageHandlers.Add(typeof(PushGuildMOTD), Handle_GuildChanged);
		mMessageHandlers.Add(typeof(PushGuildMemberEntryAdded), Handle_GuildChanged);
		mMessageHandlers.Add(typeof(PushGuildMemberEntryRemoved), Handle_GuildChanged);
		mMessageHandlers.Add(typeof(PushGuildMemberEntryUpdated), Handle_GuildChanged);
		mMessageHandlers.Add(typeof(GuildPresenceChanged), Handle_GuildChanged);
		mMessageHandlers.Add(typeof(PushGuildApplicationAdded), Handle_GuildChanged);
		mMessageHandlers.Add(typeof(PushGuildApplicationCancelled), Handle_GuildChanged);
		mMessageHandlers.Add(typeof(PushGuildApplicationRejected), Handle_GuildChanged);
		mMessageHandlers.Add(typeof(ResponseApplyToGuild), Handle_GuildChanged);
		mMessageHandlers.Add(typeof(ResponseCancelGuildApplication), Handle_GuildChanged);
		mMessageHandlers.Add(typeof(ResponseAcceptGuildApplication), Handle_GuildChanged);
		mMessageHandlers.Add(typeof(ResponseRejectGuildApplication), Handle_GuildChanged);
		mMessageHandlers.Add(typeof(ResponsePromoteGuildMember), Handle_GuildChanged);
		mMessageHandlers.Add(typeof(ResponseDemoteGuildMember), Handle_GuildChanged);
		mMessageHandlers.Add(typeof(ResponseRemoveGuildMember), Handle_GuildChanged);
		mMessageHandlers.Add(typeof(ResponseAssignGuildLeader), Handle_GuildChanged);
		mMessageHandlers.Add(typeof(ResponseSetGuildMOTD), Handle_GuildChanged);
		mMessageHandlers.Add(typeof(ResponseChangeGuildOpenStatus), Handle_GuildChanged);
	}

	public bool HasGuild()
	{
		return CurrentState == GuildManagerState.HasGuild;
	}

	public GuildMemberEntry GetGuildMember(ulong accountSUID)
	{
		return Roster.Find(x => x.AccountSUID == accountSUID);
	}

	/// <summary>
	/// Returns false for unhandled message types so the caller can try other handlers.
	/// </summary>
	public bool OnBotNetMessage(BotNetMessage message)
	{
		Type t = message.GetType();
		// The lookup uses the exact runtime type, so a subclass of a registered message type is
		// not matched and the method returns false.
		if(mMessageHandlers.ContainsKey(t))
		{
			mMessageHandlers[t](message);
		}
		else
		{
			return false;
		}
		return true;
	}

	#region Events
	public void AddGuildDetailsChangedEvent(Action action)
	{
		// Removing first keeps a handler from being added twice when it subscribes again.
		OnGuildDetailsChanged -= action;
		OnGuildDetailsChanged += action;
	}

	public void RemoveGuildDetailsChangedEvent(Action action)
	{
		OnGuildDetailsChanged -= action;
	}

	public void AddOnResponseCreateGuild(Action<eGuildOperationStatus> action)
	{
		OnResponseCreateGuild -= action;
		OnResponseCreateGuild += action;
	}

	public void RemoveOnResponseCreateGuild(Action<eGuildOperationStatus> action)
	{
		OnResponseCreateGuild -= action;
	}

	public void AddOnResponseCheckGuildName(Action<eGuildOperationStatus> action)
	{
		OnResponseCheckGuildName -= action;
		OnResponseCheckGuildName += action;
	}

	public void RemoveOnResponseCheckGuildName(Action<eGuildOperationStatus> action)
	{
		OnResponseCheckGuildName -= action;
	}

	public void AddOnResponseCheckGuildTag(Action<eGuildOperationStatus> action)
	{
		OnResponseCheckGuildTag -= action;
		OnResponseCheckGuildTag += action;
	}

	public void RemoveOnResponseCheckGuildTag(Action<eGuildOperationStatus> action)
	{
		OnResponseCheckGuildTag -= action;
	}

	public void AddOnResponseCreateGuildDonation(Action<eGuildOperationStatus> action)
	{
		OnResponseCreateGuildDonation -= action;
		OnResponseCreateGuildDonation += action;
	}

	public void RemoveOnResponseCreateGuildDonation(Action<eGuildOperationStatus> action)
	{
		OnResponseCreateGuildDonation -= action;
	}

	public void AddOnResponseGetGuildDetail(Action<GuildDetail, List<GuildMemberEntry>> action)
	{
		OnResponseGetGuildDetail -= action;
		OnResponseGetGuildDetail += action;
	}

	public void AddFoundGuildsEvent(Action<ResponseFindGuilds> action)
	{
		OnFoundGuilds -= action;
		OnFoundGuilds += action;
	}

	public void RemoveFoundGuildsEvent(Action<ResponseFindGuilds> action)
	{
		OnFoundGuilds -= action;
	}
	#endregion

	#region Senders
	/// <summary>
	/// Every send is skipped quietly when the connection can't send.
	/// </summary>
	protected void Send(BotNetMessage message)
	{
		// When CanSendMessage says no, the request is dropped here rather than sent, so no
		// response and no handler call will follow from it.
		if (!FApp.MetaConnection.CanSendMessage(true))
			return;

		FApp.MetaConnection.SendMessageToServer(message);
	}

	public void SendGetMyGuild()
	{
		Send(new RequestGetMyGuild());
	}

	public void SendGuildCheckName(string name)
	{
		Send(new RequestCheckGuildName { Name = name });
	}

	public void SendGuildCheckTag(string tag)
	{
		Send(new RequestCheckGuildTag { Tag = tag });
	}

	public void SendGuildCreateMessage(string name, string tag, eGuildOpenStatus openStatus)
	{
		Send(new RequestCreateGuild { Name = name, Tag = tag, OpenStatus = openStatus });
	}

	public void SendGuildApplyMessage(string guildName, string message)
	{
		Send(new RequestApplyToGuild { GuildName = guildName, Message = message });
	}

	public void SendCancelGuildApplication(ulong applicationID)
	{
		Send(new RequestCancelGuildApplication { ApplicationID = applicationID });
	}

	public void SendAcceptGuildApplication(ulong applicationID)
	{
		Send(new RequestAcceptGuildApplication { ApplicationID = applicationID });
	}

	public void SendRejectGuildApplication(ulong applicationID)
	{
		Send(new RequestRejectGuildApplication { ApplicationID = applicationID });
	}

	public void SendGuildLeaveMessage()
	{
		Send(new RequestLeaveGuild());
	}

	public void SendGuildDisbandMessage()
	{
		Send(new RequestDisbandGuild());
	}

	public void SendSetGuildMOTD(string motd)
	{
		Send(new RequestSetGuildMOTD { MOTD = motd });
	}

	public void SendChangeGuildOpenStatus(eGuildOpenStatus openStatus)
	{
		// The request needs the guild's id, so this does nothing until a successful
		// ResponseGetMyGuild has filled Details.
		if (Details == null)
			return;

		Send(new RequestChangeGuildOpenStatus { GuildID = Details.ID, NewOpenStatus = openStatus });
	}

	public void SendFindGuildsByName(string guildName)
	{
		Send(new RequestFindGuilds { GuildName = guildName });
	}

	public void SendRequestGetGuildDetail(ulong guildID)
	{
		Send(new RequestGetGuildDetail { GuildID = guildID });
	}

	public void SendPromoteGuildMember(ulong accountSUID)
	{
		Send(new RequestPromoteGuildMember { AccountSUID = accountSUID });
	}

	public void SendDemoteGuildMember(ulong accountSUID)
	{
		Send(new RequestDemoteGuildMember { AccountSUID = accountSUID });
	}

	public void SendRemoveGuildMember(ulong accountSUID)
	{
		Send(new RequestRemoveGuildMember { AccountSUID = accountSUID });
	}

	public void SendAssignGuildLeader(ulong accountSUID)
	{
		Send(new RequestAssignGuildLeader { AccountSUID = accountSUID });
	}
	#endregion

	#region Handlers
	protected void Handle_ResponseGetMyGuild(BotNetMessage msg)
	{
		ResponseGetMyGuild res = (ResponseGetMyGuild)msg;
		// A guild counts only when the status is Success, details are present and the id is
		// nonzero, so a Success answer with ID 0 still ends in NoGuild. Worked path: a
		// PushGuildMOTD calls SendGetMyGuild, and this handler then sees ID 42. It sets HasGuild,
		// requests donations and applications, and notifies listeners. The applications answer
		// notifies them a second time.
		if(res.Status == eGuildOperationStatus.Success && res.GuildDetail != null && res.GuildDetail.ID != 0)
		{
			CurrentState = GuildManagerState.HasGuild;
			Details = res.GuildDetail;
			// A null roster becomes an empty list, so GetGuildMember and callers can search it
			// without null checks.
			Roster = res.Roster ?? new List<GuildMemberEntry>();
			MyMemberInfo = GetGuildMember(FApp.MetaConnection.GetAccountId());
			Send(new RequestGetMyGuildDonations());
			Send(new RequestGetApplicationsForGuild());
		}
		else
		{
			// Without a guild, only the player's own outgoing applications are fetched, instead of
			// donations and the guild's applications.
			SetNoGuild();
			Send(new RequestGetOutgoingGuildApplications());
		}

		// Listeners are notified in both branches, so they also hear about a switch to NoGuild.
		if(OnGuildDetailsChanged != null)
		{
			OnGuildDetailsChanged();
		}
	}

	protected void Handle_ResponseGetMyGuildDonations(BotNetMessage msg)
	{
		ResponseGetMyGuildDonations res = (ResponseGetMyGuildDonations)msg;
		if(res.Status == eGuildOperationStatus.Success)
		{
			// On failure the previous list is kept, and this handler raises no event.
			DonationRequests = res.Requests ?? new List<DonationRequest>();
		}
	}

	protected void Handle_ResponseGetOutgoingGuildApplications(BotNetMessage msg)
	{
		ResponseGetOutgoingGuildApplications res = (ResponseGetOutgoingGuildApplications)msg;
		if(res.Status == eGuildOperationStatus.Success)
		{
			MyGuildApplications = res.Applications ?? new List<GuildApplication>();
		}
	}

	protected void Handle_ResponseGetApplicationsForGuild(BotNetMessage msg)
	{
		ResponseGetApplicationsForGuild res = (ResponseGetApplicationsForGuild)msg;
		// Unlike the other list handlers, a failed answer empties the list here. Listeners are
		// notified either way.
		GuildApplications = res.Status == eGuildOperationStatus.Success && res.Applications != null ? res.Applications : new List<GuildApplication>();
		if(OnGuildDetailsChanged != null)
		{
			OnGuildDetailsChanged();
		}
	}

	protected void Handle_ResponseCreateGuild(BotNetMessage msg)
	{
		ResponseCreateGuild res = (ResponseCreateGuild)msg;
		// Success re-fetches the guild, and the state moves to HasGuild when that answer arrives.
		// Listeners get the status whatever it was.
		if(res.Status == eGuildOperationStatus.Success)
		{
			SendGetMyGuild();
		}
		if(OnResponseCreateGuild != null)
		{
			OnResponseCreateGuild(res.Status);
		}
	}

	protected void Handle_ResponseCheckGuildName(BotNetMessage msg)
	{
		ResponseCheckGuildName res = (ResponseCheckGuildName)msg;
		if(OnResponseCheckGuildName != null)
		{
			OnResponseCheckGuildName(res.Status);
		}
	}

	protected void Handle_ResponseCheckGuildTag(BotNetMessage msg)
	{
		ResponseCheckGuildTag res = (ResponseCheckGuildTag)msg;
		if(OnResponseCheckGuildTag != null)
		{
			OnResponseCheckGuildTag(res.Status);
		}
	}

	protected void Handle_ResponseFindGuilds(BotNetMessage msg)
	{
		ResponseFindGuilds res = (ResponseFindGuilds)msg;
		// A failed search keeps the previous results, but listeners still receive the full
		// response and can read its status.
		if(res.Status == eGuildOperationStatus.Success)
		{
			FoundGuilds = res.GuildList ?? new List<GuildLeaderboardInfoForNetwork>();
		}
		if(OnFoundGuilds != null)
		{
			OnFoundGuilds(res);
		}
	}

	protected void Handle_ResponseGetGuildDetail(BotNetMessage msg)
	{
		ResponseGetGuildDetail res = (ResponseGetGuildDetail)msg;
		// Details of the requested guild are only passed to listeners, never stored. Failed
		// lookups reach no listener.
		if(res.Status == eGuildOperationStatus.Success && OnResponseGetGuildDetail != null)
		{
			OnResponseGetGuildDetail(res.GuildDetail, res.Roster);
		}
	}

	protected void Handle_ResponseCreateGuildDonation(BotNetMessage msg)
	{
		ResponseCreateGuildDonation res = (ResponseCreateGuildDonation)msg;
		// A new donation request makes the client fetch the whole donation list from the server
		// again, rather than add the request locally.
		if(res.Status == eGuildOperationStatus.Success)
		{
			Send(new RequestGetMyGuildDonations());
		}
		if(OnResponseCreateGuildDonation != null)
		{
			OnResponseCreateGuildDonation(res.Status);
		}
	}

	/// <summary>
	/// Leaving and disbanding answer with a status; the pushes carry none and always count.
	/// </summary>
	protected void Handle_LeftGuild(BotNetMessage msg)
	{
		ResponseLeaveGuild leave = msg as ResponseLeaveGuild;
		if(leave != null && leave.Status != eGuildOperationStatus.Success)
		{
			return;
		}

		SetNoGuild();
		if(OnGuildDetailsChanged != null)
		{
			OnGuildDetailsChanged();
		}
	}

	protected void Handle_GuildChanged(BotNetMessage msg)
	{
		// Every push or response routed here costs one full RequestGetMyGuild round trip, and that
		// answer refreshes the details, roster, member info and follow-up lists together.
		SendGetMyGuild();
	}

	protected void SetNoGuild()
	{
		CurrentState = GuildManagerState.NoGuild;
		Details = null;
		MyMemberInfo = null;
		// Fresh lists are assigned instead of clearing the old ones, so a list a caller still
		// holds keeps its contents. MyGuildApplications and FoundGuilds are left as they were.
		Roster = new List<GuildMemberEntry>();
		DonationRequests = new List<DonationRequest>();
		GuildApplications = new List<GuildApplication>();
	}
	#endregion

	/// <summary>
	/// The events are protected, so outside code subscribes only through the Add and Remove
	/// methods.
	/// </summary>
	protected event Action OnGuildDetailsChanged;
	protected event Action<eGuildOperationStatus> OnResponseCreateGuild;
	protected event Action<eGuildOperationStatus> OnResponseCheckGuildName;
	protected event Action<eGuildOperationStatus> OnResponseCheckGuildTag;
	protected event Action<eGuildOperationStatus> OnResponseCreateGuildDonation;
	protected event Action<GuildDetail, List<GuildMemberEntry>> OnResponseGetGuildDetail;
	protected event Action<ResponseFindGuilds> OnFoundGuilds;
	/// <summary>
	/// Keyed by exact message type and filled by Init; the initializer runs before the constructor
	/// body calls Init.
	/// </summary>
	protected Dictionary<Type, Action<BotNetMessage>> mMessageHandlers = new Dictionary<Type, Action<BotNetMessage>>();
}
