// Stands in for the master server's friendly games: a host's game offered to one friend or to the host's guild,
// listed to those it is offered to, cancelled, or accepted, which starts the game for the two on the game server
// as the lobby path does.
using System;
using System.Collections.Generic;
using System.Linq;
using NetworkProtocols;

namespace MasterServer
{
	public partial class Master
	{
		/// <summary>
		/// How long an offer to one friend stays open, and one to a guild.
		/// </summary>
		static readonly TimeSpan cDirectFriendlyGameTime = TimeSpan.FromMinutes(2);
		static readonly TimeSpan cGuildFriendlyGameTime = TimeSpan.FromMinutes(10);

		readonly List<FriendlyGameInfo> mFriendlyGames = new List<FriendlyGameInfo>();

		void AddFriendlyGameHandlers()
		{
			On<RequestGetFriendlyGames>((from, request) => {
				DropExpiredFriendlyGames();
				SocialPlayer player = Social(from.AccountId);
				from.Send(new ResponseGetFriendlyGames {
					Status = eGuildOperationStatus.Success,
					FriendlyGames = mFriendlyGames.Where(game => OfferedTo(game, player) || game.HostSUID == player.AccountId).ToList()
				});
			});
			On<RequestHostFriendlyGame>((from, request) => {
				FriendlyGameInfo game = HostFriendlyGame(Social(from.AccountId), request.GameData);
				from.Send(new ResponseHostFriendlyGame {
					GuestSocialName = request.GameData.GuestSocialName,
					Status = game != null ? eFriendlyGameOperationStatus.Success : eFriendlyGameOperationStatus.Failure
				});
				if (game != null)
					PushFriendlyGameUpdate(game, from.AccountId);
			});
			On<RequestCancelFriendlyGame>((from, request) => {
				FriendlyGameInfo game = mFriendlyGames.Find(g => g.DocID == request.DocID && (g.HostSUID == from.AccountId || g.GuestSUID == from.AccountId));
				if (game != null) {
					mFriendlyGames.Remove(game);
					PushFriendlyGameUpdate(game, from.AccountId);
				}
				from.Send(new ResponseCancelFriendlyGame { DocID = request.DocID, Status = game != null ? eGuildOperationStatus.Success : eGuildOperationStatus.None });
			});
			On<RequestAcceptFriendlyGame>((from, request) => {
				DropExpiredFriendlyGames();
				FriendlyGameInfo game = mFriendlyGames.Find(g => g.DocID == request.DocID && OfferedTo(g, Social(from.AccountId)));
				MasterClient host = game != null ? FindClient(game.HostSUID) : null;
				from.Send(new ResponseAcceptFriendlyGame { DocID = request.DocID, Status = host != null ? eGuildOperationStatus.Success : eGuildOperationStatus.None });
				if (host == null)
					return;
				mFriendlyGames.Remove(game);
				game.GuestSUID = from.AccountId;
				game.GuestDeckName = request.GuestDeckName;
				PushFriendlyGameUpdate(game, from.AccountId);
				Program.Log("Friendly game: {0} against {1}", game.HostSocialName, Social(from.AccountId).Name);
				StartGame(host, game.HostDeckName, from, request.GuestDeckName, eGameType.TangoVersus, true);
			});
		}

		/// <summary>
		/// A direct game goes to a friend who is online and blocks none from the host; a guild game to the host's own
		/// guild. A host offers one game at a time.
		/// </summary>
		FriendlyGameInfo HostFriendlyGame(SocialPlayer host, FriendlyGameData data)
		{
			DropExpiredFriendlyGames();
			if (data == null || mFriendlyGames.Any(g => g.HostSUID == host.AccountId))
				return null;
			bool direct = data.GuildID == 0;
			if (direct) {
				SocialPlayer guest = mSocialPlayers.ContainsKey(data.GuestSUID) ? Social(data.GuestSUID) : null;
				if (guest == null || !host.Friends.Contains(guest.AccountId) || FindClient(guest.AccountId) == null
					|| guest.BlockingFriendlyGames || guest.FriendlyGamesBlockedFor.Contains(host.AccountId))
					return null;
			} else if (host.Guild == null || host.Guild.ID != data.GuildID) {
				return null;
			}
			DateTime now = DateTime.UtcNow;
			FriendlyGameInfo game = new FriendlyGameInfo {
				DocID = Guid.NewGuid(),
				HostSUID = host.AccountId,
				HostSocialName = host.Name,
				HostDeckName = data.HostDeckName,
				GuildID = data.GuildID,
				GuestSUID = direct ? data.GuestSUID : 0,
				GuestSocialName = direct ? Social(data.GuestSUID).Name : string.Empty,
				GuestDeckName = string.Empty,
				CreatedOnUTC = now,
				ExpiresOnUTC = now + (direct ? cDirectFriendlyGameTime : cGuildFriendlyGameTime)
			};
			mFriendlyGames.Add(game);
			Program.Log("Friendly game offered by {0} to {1}", host.Name, direct ? game.GuestSocialName : host.Guild.Name);
			return game;
		}

		/// <summary>
		/// A direct game is offered to its guest, a guild game to the other members of its guild.
		/// </summary>
		bool OfferedTo(FriendlyGameInfo game, SocialPlayer player)
		{
			if (game.HostSUID == player.AccountId)
				return false;
			return game.GuildID == 0 ? game.GuestSUID == player.AccountId : player.Guild != null && player.Guild.ID == game.GuildID;
		}

		/// <summary>
		/// Those who see the game are told it changed, but the one whose request changed it.
		/// </summary>
		void PushFriendlyGameUpdate(FriendlyGameInfo game, ulong except)
		{
			List<ulong> concerned = new List<ulong> { game.HostSUID };
			if (game.GuestSUID != 0)
				concerned.Add(game.GuestSUID);
			Guild guild = mGuilds.Find(g => g.ID == game.GuildID);
			if (guild != null)
				concerned.AddRange(guild.Members.Select(member => member.Key));
			foreach (ulong accountId in concerned.Distinct().Where(id => id != except))
				SendTo(accountId, new PushFriendlyGameRequestUpdate { FriendlyGame = game });
		}

		void DropExpiredFriendlyGames()
		{
			foreach (FriendlyGameInfo game in mFriendlyGames.Where(g => g.ExpiresOnUTC <= DateTime.UtcNow).ToList()) {
				mFriendlyGames.Remove(game);
				PushFriendlyGameUpdate(game, 0);
			}
		}

		void CancelFriendlyGamesOf(SocialPlayer player)
		{
			foreach (FriendlyGameInfo game in mFriendlyGames.Where(g => g.HostSUID == player.AccountId || g.GuestSUID == player.AccountId).ToList()) {
				mFriendlyGames.Remove(game);
				PushFriendlyGameUpdate(game, player.AccountId);
			}
		}

		void CancelGuildFriendlyGames(Guild guild)
		{
			foreach (FriendlyGameInfo game in mFriendlyGames.Where(g => g.GuildID == guild.ID).ToList()) {
				mFriendlyGames.Remove(game);
				PushFriendlyGameUpdate(game, 0);
			}
		}
	}
}
