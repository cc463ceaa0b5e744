// Stands in for the master server's guilds and guild leaderboards: name and tag checks, founding, finding, details,
// applications and their answers, ranks, message of the day, open status, leaving and disbanding, with the guild
// pushes to its members; the leaderboard ranks the guilds held here by their members' ranked scores.
using System;
using System.Collections.Generic;
using System.Linq;
using NetworkProtocols;

namespace MasterServer
{
	class Guild
	{
		public ulong ID;
		public string Name;
		public string Tag;
		public string MOTD = string.Empty;
		public eGuildOpenStatus OpenStatus;
		/// <summary>
		/// The members in the order they joined, with their ranks.
		/// </summary>
		public readonly List<KeyValuePair<ulong, eGuildMemberRank>> Members = new List<KeyValuePair<ulong, eGuildMemberRank>>();
		public readonly List<GuildApplication> Applications = new List<GuildApplication>();
		public ChatRoom ChatRoom;

		public eGuildMemberRank RankOf(ulong accountId)
		{
			return Members.FirstOrDefault(member => member.Key == accountId).Value;
		}

		public void SetRank(ulong accountId, eGuildMemberRank rank)
		{
			int index = Members.FindIndex(member => member.Key == accountId);
			if (index >= 0)
				Members[index] = new KeyValuePair<ulong, eGuildMemberRank>(accountId, rank);
		}
	}

	public partial class Master
	{
		readonly List<Guild> mGuilds = new List<Guild>();
		ulong mNextGuildId = 1;
		ulong mNextApplicationId = 1;

		void AddGuildHandlers()
		{
			On<RequestCheckGuildName>((from, request) => from.Send(new ResponseCheckGuildName { Status = NameFree(request.Name, g => g.Name) ? eGuildOperationStatus.Success : eGuildOperationStatus.None }));
			On<RequestCheckGuildTag>((from, request) => from.Send(new ResponseCheckGuildTag { Status = NameFree(request.Tag, g => g.Tag) ? eGuildOperationStatus.Success : eGuildOperationStatus.None }));
			On<RequestCreateGuild>((from, request) => from.Send(new ResponseCreateGuild { Status = CreateGuild(Social(from.AccountId), request) }));
			On<RequestGetMyGuild>((from, request) => {
				Guild guild = Social(from.AccountId).Guild;
				ResponseGetMyGuild response = new ResponseGetMyGuild { Status = guild != null ? eGuildOperationStatus.Success : eGuildOperationStatus.None };
				if (guild != null) {
					response.GuildDetail = DetailOf(guild);
					response.Roster = RosterOf(guild);
				}
				from.Send(response);
			});
			// No client asks for a donation, so the guild's lists stay empty.
			On<RequestGetMyGuildDonations>((from, request) => from.Send(new ResponseGetMyGuildDonations { Status = Social(from.AccountId).Guild != null ? eGuildOperationStatus.Success : eGuildOperationStatus.None }));
			On<RequestGetOutgoingGuildApplications>((from, request) => from.Send(new ResponseGetOutgoingGuildApplications {
				Status = eGuildOperationStatus.Success,
				Applications = mGuilds.SelectMany(g => g.Applications).Where(a => a.PlayerAccountID == from.AccountId).ToList()
			}));
			On<RequestGetApplicationsForGuild>((from, request) => {
				Guild guild = Social(from.AccountId).Guild;
				bool officer = guild != null && guild.RankOf(from.AccountId) >= eGuildMemberRank.Officer;
				from.Send(new ResponseGetApplicationsForGuild {
					Status = officer ? eGuildOperationStatus.Success : eGuildOperationStatus.None,
					Applications = officer ? guild.Applications.ToList() : new List<GuildApplication>()
				});
			});
			On<RequestFindGuilds>((from, request) => {
				string text = (request.GuildName ?? string.Empty).Trim();
				from.Send(new ResponseFindGuilds {
					Status = eGuildOperationStatus.Success,
					GuildList = RankedGuilds().Where(g => g.Name.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0 || string.Equals(g.Tag, text, StringComparison.OrdinalIgnoreCase))
						.Select(InfoOf).ToList()
				});
			});
			On<RequestGetGuildDetail>((from, request) => {
				Guild guild = mGuilds.Find(g => g.ID == request.GuildID);
				ResponseGetGuildDetail response = new ResponseGetGuildDetail { Status = guild != null ? eGuildOperationStatus.Success : eGuildOperationStatus.None };
				if (guild != null) {
					response.GuildDetail = DetailOf(guild);
					response.Roster = RosterOf(guild);
				}
				from.Send(response);
			});
			On<RequestApplyToGuild>((from, request) => {
				ApplyToGuild(Social(from.AccountId), mGuilds.Find(g => string.Equals(g.Name, request.GuildName, StringComparison.OrdinalIgnoreCase)), request.Message);
				from.Send(new ResponseApplyToGuild());
			});
			On<RequestCancelGuildApplication>((from, request) => {
				Guild guild = mGuilds.Find(g => g.Applications.Any(a => a.ApplicationID == request.ApplicationID && a.PlayerAccountID == from.AccountId));
				if (guild != null) {
					guild.Applications.RemoveAll(a => a.ApplicationID == request.ApplicationID);
					SendToOfficers(guild, new PushGuildApplicationCancelled());
				}
				from.Send(new ResponseCancelGuildApplication());
			});
			On<RequestAcceptGuildApplication>((from, request) => from.Send(new ResponseAcceptGuildApplication { Status = AcceptApplication(Social(from.AccountId), request.ApplicationID) }));
			On<RequestRejectGuildApplication>((from, request) => {
				Guild guild = Social(from.AccountId).Guild;
				GuildApplication application = guild != null && guild.RankOf(from.AccountId) >= eGuildMemberRank.Officer ? guild.Applications.Find(a => a.ApplicationID == request.ApplicationID) : null;
				if (application != null) {
					guild.Applications.Remove(application);
					SendTo(application.PlayerAccountID, new PushGuildApplicationRejected());
					SendToOfficers(guild, new PushGuildApplicationRejected(), from.AccountId);
				}
				from.Send(new ResponseRejectGuildApplication());
			});
			On<RequestPromoteGuildMember>((from, request) => from.Send(new ResponsePromoteGuildMember { Status = ChangeRank(Social(from.AccountId), request.AccountSUID, 1) }));
			On<RequestDemoteGuildMember>((from, request) => {
				ChangeRank(Social(from.AccountId), request.AccountSUID, -1);
				from.Send(new ResponseDemoteGuildMember());
			});
			On<RequestAssignGuildLeader>((from, request) => {
				Guild guild = Social(from.AccountId).Guild;
				if (guild != null && guild.RankOf(from.AccountId) == eGuildMemberRank.Leader && guild.RankOf(request.AccountSUID) != eGuildMemberRank.None && request.AccountSUID != from.AccountId) {
					guild.SetRank(request.AccountSUID, eGuildMemberRank.Leader);
					guild.SetRank(from.AccountId, eGuildMemberRank.Officer);
					SendToGuild(guild, new PushGuildMemberEntryUpdated(), from.AccountId);
				}
				from.Send(new ResponseAssignGuildLeader());
			});
			On<RequestRemoveGuildMember>((from, request) => {
				Guild guild = Social(from.AccountId).Guild;
				eGuildMemberRank target = guild != null ? guild.RankOf(request.AccountSUID) : eGuildMemberRank.None;
				if (target != eGuildMemberRank.None && guild.RankOf(from.AccountId) > target) {
					RemoveMember(guild, Social(request.AccountSUID));
					SendTo(request.AccountSUID, new PushLeftGuild());
				}
				from.Send(new ResponseRemoveGuildMember());
			});
			On<RequestSetGuildMOTD>((from, request) => {
				Guild guild = Social(from.AccountId).Guild;
				if (guild != null && guild.RankOf(from.AccountId) >= eGuildMemberRank.Officer) {
					guild.MOTD = request.MOTD ?? string.Empty;
					SendToGuild(guild, new PushGuildMOTD(), from.AccountId);
				}
				from.Send(new ResponseSetGuildMOTD());
			});
			On<RequestChangeGuildOpenStatus>((from, request) => {
				Guild guild = Social(from.AccountId).Guild;
				bool changed = guild != null && guild.ID == request.GuildID && guild.RankOf(from.AccountId) >= eGuildMemberRank.Officer;
				if (changed) {
					guild.OpenStatus = request.NewOpenStatus;
					SendToGuild(guild, new PushGuildDetailUpdate(), from.AccountId);
				}
				from.Send(new ResponseChangeGuildOpenStatus { NewOpenStatus = changed ? guild.OpenStatus : request.NewOpenStatus, Status = changed ? eGuildOperationStatus.Success : eGuildOperationStatus.None });
			});
			On<RequestLeaveGuild>((from, request) => {
				SocialPlayer player = Social(from.AccountId);
				bool left = player.Guild != null;
				if (left)
					RemoveMember(player.Guild, player);
				from.Send(new ResponseLeaveGuild { Status = left ? eGuildOperationStatus.Success : eGuildOperationStatus.None });
			});
			On<RequestDisbandGuild>((from, request) => {
				Guild guild = Social(from.AccountId).Guild;
				if (guild != null && guild.RankOf(from.AccountId) == eGuildMemberRank.Leader) {
					SendToGuild(guild, new PushGuildDisbanded(), from.AccountId);
					foreach (GuildApplication application in guild.Applications)
						SendTo(application.PlayerAccountID, new PushGuildApplicationRejected());
					DropGuild(guild);
				}
				from.Send(new ResponseDisbandGuild());
			});
			On<RequestGuildLeaderboardInfo>((from, request) => {
				List<Guild> ranked = RankedGuilds();
				from.Send(new ResponseGuildLeaderboardInfo {
					StartRank = request.StartRank,
					Status = eGuildOperationStatus.Success,
					GuildList = ranked.Skip((int)Math.Max(request.StartRank, 1) - 1).Take(Math.Max(request.NumEntries, 0)).Select(InfoOf).ToList(),
					NumAllGuilds = ranked.Count
				});
			});
			// The stand-in starts with no season behind it, so the previous season ranks no guild.
			On<RequestGuildLeaderboardInfoFromPrevSeason>((from, request) => from.Send(new ResponseGuildLeaderboardInfoFromPrevSeason { StartRank = request.StartRank, Status = eGuildOperationStatus.Success }));
		}

		/// <summary>
		/// A guild name or tag that is given and no guild holds yet (case aside).
		/// </summary>
		bool NameFree(string name, Func<Guild, string> field)
		{
			return !string.IsNullOrWhiteSpace(name) && !mGuilds.Any(g => string.Equals(field(g), name.Trim(), StringComparison.OrdinalIgnoreCase));
		}

		eGuildOperationStatus CreateGuild(SocialPlayer founder, RequestCreateGuild request)
		{
			if (founder.Guild != null || !NameFree(request.Name, g => g.Name) || !NameFree(request.Tag, g => g.Tag))
				return eGuildOperationStatus.None;
			Guild guild = new Guild { ID = mNextGuildId++, Name = request.Name.Trim(), Tag = request.Tag.Trim(), OpenStatus = request.OpenStatus };
			guild.ChatRoom = NewChatRoom(eChatRoomType.Guild, guild.Name);
			mGuilds.Add(guild);
			Program.Log("Guild founded: {0} [{1}] by {2}", guild.Name, guild.Tag, founder.Name);
			JoinGuild(guild, founder, eGuildMemberRank.Leader);
			return eGuildOperationStatus.Success;
		}

		/// <summary>
		/// An open guild takes the player at once; one accepting applications keeps the application for its
		/// officers; an invitation-only guild takes none.
		/// </summary>
		void ApplyToGuild(SocialPlayer player, Guild guild, string message)
		{
			if (guild == null || player.Guild != null)
				return;
			if (guild.OpenStatus == eGuildOpenStatus.Open) {
				JoinGuild(guild, player, eGuildMemberRank.Member);
			} else if (guild.OpenStatus == eGuildOpenStatus.AcceptingApplications && !guild.Applications.Any(a => a.PlayerAccountID == player.AccountId)) {
				guild.Applications.Add(new GuildApplication {
					ApplicationID = mNextApplicationId++,
					PlayerAccountID = player.AccountId,
					PlayerName = player.Name,
					AvatarDBID = player.AvatarDBID,
					RankedScore = player.RankedScore,
					GuildName = guild.Name
				});
				Program.Log("Guild application: {0} to {1}", player.Name, guild.Name);
				SendToOfficers(guild, new PushGuildApplicationAdded());
			}
		}

		eGuildOperationStatus AcceptApplication(SocialPlayer officer, ulong applicationId)
		{
			Guild guild = officer.Guild;
			GuildApplication application = guild != null && guild.RankOf(officer.AccountId) >= eGuildMemberRank.Officer ? guild.Applications.Find(a => a.ApplicationID == applicationId) : null;
			if (application == null)
				return eGuildOperationStatus.None;
			guild.Applications.Remove(application);
			SocialPlayer applicant = Social(application.PlayerAccountID);
			if (applicant.Guild != null)
				return eGuildOperationStatus.None;
			JoinGuild(guild, applicant, eGuildMemberRank.Member);
			return eGuildOperationStatus.Success;
		}

		/// <summary>
		/// The player becomes a member: their other applications are dropped, they are pushed the guild and its
		/// chat room, the other members the new entry, and their friends their changed entry.
		/// </summary>
		void JoinGuild(Guild guild, SocialPlayer player, eGuildMemberRank rank)
		{
			foreach (Guild other in mGuilds.Where(g => g.Applications.RemoveAll(a => a.PlayerAccountID == player.AccountId) > 0).ToList())
				SendToOfficers(other, new PushGuildApplicationCancelled());
			guild.Members.Add(new KeyValuePair<ulong, eGuildMemberRank>(player.AccountId, rank));
			player.Guild = guild;
			Program.Log("Guild member: {0} joined {1}", player.Name, guild.Name);
			SendTo(player.AccountId, new PushJoinedGuild { GuildID = guild.ID });
			SendToGuild(guild, new PushGuildMemberEntryAdded(), player.AccountId);
			JoinChatRoom(guild.ChatRoom, player.AccountId);
			PushFriendUpdates(player);
		}

		/// <summary>
		/// The player leaves the guild; a leaving leader hands over to the highest ranked member left, and the last
		/// member to leave ends the guild.
		/// </summary>
		void RemoveMember(Guild guild, SocialPlayer player)
		{
			bool wasLeader = guild.RankOf(player.AccountId) == eGuildMemberRank.Leader;
			guild.Members.RemoveAll(member => member.Key == player.AccountId);
			guild.ChatRoom.Members.Remove(player.AccountId);
			player.Guild = null;
			PushFriendUpdates(player);
			if (guild.Members.Count == 0) {
				DropGuild(guild);
				return;
			}
			if (wasLeader)
				guild.SetRank(guild.Members.OrderByDescending(member => member.Value).First().Key, eGuildMemberRank.Leader);
			SendToGuild(guild, new PushGuildMemberEntryRemoved());
		}

		void DropGuild(Guild guild)
		{
			foreach (KeyValuePair<ulong, eGuildMemberRank> member in guild.Members) {
				SocialPlayer player = Social(member.Key);
				player.Guild = null;
				PushFriendUpdates(player);
			}
			guild.Members.Clear();
			mGuilds.Remove(guild);
			mChatRooms.Remove(guild.ChatRoom.ID);
			CancelGuildFriendlyGames(guild);
		}

		/// <summary>
		/// A member moved one rank up (below the mover's own rank) or down (above Member).
		/// </summary>
		eGuildOperationStatus ChangeRank(SocialPlayer mover, ulong accountId, int step)
		{
			Guild guild = mover.Guild;
			eGuildMemberRank rank = guild != null ? guild.RankOf(accountId) : eGuildMemberRank.None;
			eGuildMemberRank newRank = rank + step;
			if (rank == eGuildMemberRank.None || newRank < eGuildMemberRank.Member || guild.RankOf(mover.AccountId) <= (step > 0 ? newRank : rank))
				return eGuildOperationStatus.None;
			guild.SetRank(accountId, newRank);
			SendToGuild(guild, new PushGuildMemberEntryUpdated(), mover.AccountId);
			return eGuildOperationStatus.Success;
		}

		void SendToGuild(Guild guild, BotNetMessage message, ulong except = 0)
		{
			foreach (KeyValuePair<ulong, eGuildMemberRank> member in guild.Members.Where(member => member.Key != except))
				SendTo(member.Key, message);
		}

		void SendToOfficers(Guild guild, BotNetMessage message, ulong except = 0)
		{
			foreach (KeyValuePair<ulong, eGuildMemberRank> member in guild.Members.Where(member => member.Key != except && member.Value >= eGuildMemberRank.Officer))
				SendTo(member.Key, message);
		}

		/// <summary>
		/// The guilds by their members' ranked scores, highest first (the older guild first on a tie).
		/// </summary>
		List<Guild> RankedGuilds()
		{
			return mGuilds.OrderByDescending(GuildScore).ThenBy(g => g.ID).ToList();
		}

		uint GuildScore(Guild guild)
		{
			return (uint)guild.Members.Sum(member => Math.Max(Social(member.Key).RankedScore, 0));
		}

		GuildDetail DetailOf(Guild guild)
		{
			return new GuildDetail {
				ID = guild.ID,
				Name = guild.Name,
				Tag = guild.Tag,
				MOTD = guild.MOTD,
				MemberCount = (uint)guild.Members.Count,
				Rank = (uint)RankedGuilds().IndexOf(guild) + 1,
				RankedScore = GuildScore(guild),
				OpenStatus = guild.OpenStatus
			};
		}

		GuildLeaderboardInfoForNetwork InfoOf(Guild guild)
		{
			return new GuildLeaderboardInfoForNetwork {
				GuildID = guild.ID,
				Name = guild.Name,
				Tag = guild.Tag,
				MemberCount = (uint)guild.Members.Count,
				Rank = (uint)RankedGuilds().IndexOf(guild) + 1,
				RankedScore = GuildScore(guild),
				OpenStatus = guild.OpenStatus
			};
		}

		List<GuildMemberEntry> RosterOf(Guild guild)
		{
			return guild.Members.Select(member => {
				SocialPlayer player = Social(member.Key);
				return new GuildMemberEntry {
					AccountSUID = player.AccountId,
					Name = player.Name,
					GuildID = guild.ID,
					GuildName = guild.Name,
					GuildTag = guild.Tag,
					AvatarDBID = player.AvatarDBID,
					PlayerLevel = (uint)player.Level,
					RankedScore = player.RankedScore,
					MemberRank = member.Value,
					Presence = Presence(player),
					LastLogout = player.LastLogout
				};
			}).ToList();
		}
	}
}
