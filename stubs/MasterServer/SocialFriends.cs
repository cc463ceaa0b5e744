// Stands in for the master server's friends and player profiles: friend requests by name or account, their answers,
// the friends and requests lists, seen marks and the blocking settings, with the pushes to the other side.
using System;
using System.Linq;
using NetworkProtocols;

namespace MasterServer
{
	public partial class Master
	{
		/// <summary>
		/// The most friends a player keeps.
		/// </summary>
		const int cFriendLimit = 100;

		void AddFriendHandlers()
		{
			On<RequestCreateFriendRequestByName>((from, request) => {
				SocialPlayer target = SocialByName(request.PlayerName);
				from.Send(new ResponseCreateFriendRequestByName {
					PlayerName = target != null ? target.Name : request.PlayerName,
					Status = CreateFriendRequest(Social(from.AccountId), target)
				});
			});
			On<RequestCreateFriendRequestByAccountSUID>((from, request) => {
				SocialPlayer target = mSocialPlayers.ContainsKey(request.AccountSUID) ? Social(request.AccountSUID) : null;
				from.Send(new ResponseCreateFriendRequestByAccountSUID {
					AccountSUID = request.AccountSUID,
					PlayerName = target != null ? target.Name : string.Empty,
					Status = CreateFriendRequest(Social(from.AccountId), target)
				});
			});
			On<RequestGetFriends>((from, request) => {
				SocialPlayer player = Social(from.AccountId);
				from.Send(new ResponseGetFriends { Friends = player.Friends.Select(friend => FriendItemOf(Social(friend), player)).ToList() });
			});
			On<RequestGetFriendRequests>((from, request) => {
				SocialPlayer player = Social(from.AccountId);
				foreach (FriendRequestItem item in player.Requests)
					FillRequestItem(item, Social(item.AccountSUID));
				from.Send(new ResponseGetFriendRequests {
					FriendRequests = player.Requests.ToList(),
					IsBlockingNewRequests = player.BlockingRequests,
					IsBlockingFriendlyGames = player.BlockingFriendlyGames,
					FriendLimit = cFriendLimit
				});
			});
			On<RequestAcceptFriendRequest>((from, request) => {
				from.Send(new ResponseAcceptFriendRequest { AccountSUID = request.AccountSUID, Status = AcceptFriendRequest(Social(from.AccountId), request.AccountSUID) });
			});
			On<RequestDenyFriendRequest>((from, request) => {
				bool removed = Social(from.AccountId).Requests.RemoveAll(item => item.AccountSUID == request.AccountSUID) > 0;
				from.Send(new ResponseDenyFriendRequest { AccountSUID = request.AccountSUID, Status = removed ? eFriendRequestActionStatus.Success : eFriendRequestActionStatus.Failure });
			});
			On<RequestDeleteFriend>((from, request) => {
				SocialPlayer player = Social(from.AccountId);
				bool removed = player.Friends.Remove(request.AccountSUID);
				if (removed) {
					SocialPlayer friend = Social(request.AccountSUID);
					friend.Friends.Remove(player.AccountId);
					player.FriendlyGamesBlockedFor.Remove(friend.AccountId);
					friend.FriendlyGamesBlockedFor.Remove(player.AccountId);
					SendTo(friend.AccountId, new FriendRemoved { FriendAccountSUID = player.AccountId });
				}
				from.Send(new ResponseDeleteFriend { AccountSUID = request.AccountSUID, Status = removed ? eDeleteFriendStatus.DeleteFriendStatus_Success : eDeleteFriendStatus.DeleteFriendStatus_Failure });
			});
			On<RequestMarkFriendRequestSeen>((from, request) => {
				foreach (FriendRequestItem item in Social(from.AccountId).Requests.Where(item => item.AccountSUID == request.OriginatorAccountSUID))
					item.SeenByPlayer = true;
			});
			On<RequestSetIsBlockingNewFriendRequests>((from, request) => {
				Social(from.AccountId).BlockingRequests = request.IsBlockingNewRequests;
				from.Send(new ResponseSetIsBlockingNewFriendRequests { IsBlockingNewRequests = request.IsBlockingNewRequests, Status = eFriendOperationStatus.Success });
			});
			On<RequestSetIsBlockingFriendlyGames>((from, request) => {
				Social(from.AccountId).BlockingFriendlyGames = request.IsBlockingFriendlyGames;
				from.Send(new ResponseSetIsBlockingFriendlyGames { IsBlockingFriendlyGames = request.IsBlockingFriendlyGames, Status = eFriendOperationStatus.Success });
			});
			On<RequestSetIsBlockingFriendlyGamesForFriend>((from, request) => {
				SocialPlayer player = Social(from.AccountId);
				if (player.Friends.Contains(request.FriendAccountSUID)) {
					if (request.IsBlockingFriendlyGames)
						player.FriendlyGamesBlockedFor.Add(request.FriendAccountSUID);
					else
						player.FriendlyGamesBlockedFor.Remove(request.FriendAccountSUID);
				}
				from.Send(new ResponseSetIsBlockingFriendlyGamesForFriend {
					FriendAccountSUID = request.FriendAccountSUID,
					IsBlockingFriendlyGames = player.FriendlyGamesBlockedFor.Contains(request.FriendAccountSUID)
				});
			});
			On<RequestGetPlayerProfile>((from, request) => {
				SocialPlayer target = request.TargetAccountSUID != 0
					? (mSocialPlayers.ContainsKey(request.TargetAccountSUID) ? Social(request.TargetAccountSUID) : null)
					: SocialByName(request.TargetPlayerName);
				ResponseGetPlayerProfile response = new ResponseGetPlayerProfile { Status = target != null ? eGuildOperationStatus.Success : eGuildOperationStatus.None };
				if (target != null) {
					response.MemberDetail.AccountSUID = target.AccountId;
					response.MemberDetail.Name = target.Name;
					response.MemberDetail.AccountLevel = (uint)target.Level;
					response.MemberDetail.AvatarDBID = target.AvatarDBID;
					response.MemberDetail.RankedScore = target.RankedScore;
					response.MemberDetail.PeakRankedScore = target.RankedScore;
					response.MemberDetail.Presence = Presence(target);
					response.MemberDetail.LastLogout = target.LastLogout;
				}
				from.Send(response);
			});
		}

		/// <summary>
		/// A request from one player to another: refused for an unknown player, oneself, a friend already or a
		/// player who blocks new requests, and past either one's friend limit.
		/// </summary>
		eCreateFriendRequestStatus CreateFriendRequest(SocialPlayer from, SocialPlayer target)
		{
			if (target == null || target == from || from.Friends.Contains(target.AccountId) || target.BlockingRequests)
				return eCreateFriendRequestStatus.CreateFriendRequestStatus_Failure;
			if (from.Friends.Count >= cFriendLimit)
				return eCreateFriendRequestStatus.CreateFriendRequestStatus_OriginatorOverFriendLimit;
			if (target.Friends.Count >= cFriendLimit)
				return eCreateFriendRequestStatus.CreateFriendRequestStatus_RecipientOverFriendLimit;
			if (!target.Requests.Any(item => item.AccountSUID == from.AccountId)) {
				target.Requests.Add(FillRequestItem(new FriendRequestItem(), from));
				SendTo(target.AccountId, new FriendRequestReceived {
					OriginatorAccountSUID = from.AccountId,
					OriginatorName = from.Name,
					Level = from.Level,
					GuildTag = from.Guild != null ? from.Guild.Tag : string.Empty,
					GuildName = from.Guild != null ? from.Guild.Name : string.Empty,
					AvatarDBID = from.AvatarDBID,
					RankedScore = from.RankedScore
				});
			}
			Program.Log("Friend request: {0} -> {1}", from.Name, target.Name);
			return eCreateFriendRequestStatus.CreateFriendRequestStatus_Success;
		}

		/// <summary>
		/// The recipient takes the originator's request: both become friends and each is pushed the other's entry.
		/// A request past a friend limit is dropped.
		/// </summary>
		eFriendRequestActionStatus AcceptFriendRequest(SocialPlayer recipient, ulong originatorId)
		{
			if (!recipient.Requests.Any(item => item.AccountSUID == originatorId))
				return eFriendRequestActionStatus.Failure;
			recipient.Requests.RemoveAll(item => item.AccountSUID == originatorId);
			SocialPlayer originator = Social(originatorId);
			if (recipient.Friends.Count >= cFriendLimit)
				return eFriendRequestActionStatus.Failure_RecipientOverFriendLimit;
			if (originator.Friends.Count >= cFriendLimit)
				return eFriendRequestActionStatus.Failure_OriginatorOverFriendLimit;
			originator.Requests.RemoveAll(item => item.AccountSUID == recipient.AccountId);
			recipient.Friends.Add(originatorId);
			originator.Friends.Add(recipient.AccountId);
			PushFriendUpdate(recipient, originator);
			PushFriendUpdate(originator, recipient);
			Program.Log("Friends: {0} and {1}", recipient.Name, originator.Name);
			return eFriendRequestActionStatus.Success;
		}

		/// <summary>
		/// Tells the player how their friend's entry stands now.
		/// </summary>
		void PushFriendUpdate(SocialPlayer player, SocialPlayer friend)
		{
			SendTo(player.AccountId, new PushFriendUpdate { UpdatedFriendItem = FriendItemOf(friend, player) });
		}

		/// <summary>
		/// Tells each friend of the player how the player's entry stands now (a guild joined or left ...).
		/// </summary>
		void PushFriendUpdates(SocialPlayer player)
		{
			foreach (ulong friend in player.Friends)
				PushFriendUpdate(Social(friend), player);
		}

		FriendItem FriendItemOf(SocialPlayer friend, SocialPlayer owner)
		{
			return new FriendItem {
				AccountSUID = friend.AccountId,
				PlayerName = friend.Name,
				GuildTag = friend.Guild != null ? friend.Guild.Tag : string.Empty,
				GuildName = friend.Guild != null ? friend.Guild.Name : string.Empty,
				AvatarDBID = friend.AvatarDBID,
				RankedScore = friend.RankedScore,
				Level = friend.Level,
				Presence = Presence(friend),
				LastLogout = friend.LastLogout,
				FriendlyGamesBlocked = owner.FriendlyGamesBlockedFor.Contains(friend.AccountId)
			};
		}

		FriendRequestItem FillRequestItem(FriendRequestItem item, SocialPlayer from)
		{
			item.AccountSUID = from.AccountId;
			item.PlayerName = from.Name;
			item.GuildTag = from.Guild != null ? from.Guild.Tag : string.Empty;
			item.GuildName = from.Guild != null ? from.Guild.Name : string.Empty;
			item.AvatarDBID = from.AvatarDBID;
			item.RankedScore = from.RankedScore;
			item.Level = from.Level;
			item.Presence = Presence(from);
			return item;
		}
	}
}
