// Stands in for the master server's social side (friends, profiles, guilds, guild leaderboards, chat, friendly
// games), kept in memory for every player signed in since the start and shared by all: each request the client's
// social managers send gets the answer they handle, and the pushes go to the other players concerned.
using System;
using System.Collections.Generic;
using System.Linq;
using NetworkProtocols;

namespace MasterServer
{
	/// <summary>
	/// What the social side keeps of one player.
	/// </summary>
	class SocialPlayer
	{
		public ulong AccountId;
		public string Name = string.Empty;
		public int Level;
		public int AvatarDBID;
		public int RankedScore;
		public DateTime LastLogout;
		public readonly List<ulong> Friends = new List<ulong>();
		/// <summary>
		/// The requests this player received and has not answered yet.
		/// </summary>
		public readonly List<FriendRequestItem> Requests = new List<FriendRequestItem>();
		public bool BlockingRequests;
		public bool BlockingFriendlyGames;
		public readonly HashSet<ulong> FriendlyGamesBlockedFor = new HashSet<ulong>();
		public Guild Guild;
	}

	public partial class Master
	{
		readonly Dictionary<ulong, SocialPlayer> mSocialPlayers = new Dictionary<ulong, SocialPlayer>();
		Dictionary<Type, Action<MasterClient, BotNetMessage>> mSocialHandlers;

		bool HandleSocial(MasterClient from, BotNetMessage message)
		{
			if (mSocialHandlers == null) {
				mSocialHandlers = new Dictionary<Type, Action<MasterClient, BotNetMessage>>();
				AddFriendHandlers();
				AddGuildHandlers();
				AddChatHandlers();
				AddFriendlyGameHandlers();
			}
			Action<MasterClient, BotNetMessage> handler;
			if (!mSocialHandlers.TryGetValue(message.GetType(), out handler))
				return false;
			handler(from, message);
			return true;
		}

		void On<T>(Action<MasterClient, T> handler) where T : BotNetMessage
		{
			mSocialHandlers[typeof(T)] = (from, message) => handler(from, (T)message);
		}

		partial void OnClientSignedIn(MasterClient client)
		{
			SocialPlayer player = Social(client.AccountId);
			PushPresence(player, ePlayerPresence.PlayerPresence_Online);
		}

		partial void OnClientLeft(MasterClient client)
		{
			SocialPlayer player = Social(client.AccountId);
			if (FindClient(player.AccountId) != null)
				return;
			player.LastLogout = DateTime.UtcNow;
			LeaveChatRooms(player);
			CancelFriendlyGamesOf(player);
			PushPresence(player, ePlayerPresence.PlayerPresence_Offline);
		}

		/// <summary>
		/// The player's social state, its name, level, avatar and ranked score read again from the meta database.
		/// </summary>
		SocialPlayer Social(ulong accountId)
		{
			SocialPlayer player;
			if (!mSocialPlayers.TryGetValue(accountId, out player)) {
				player = new SocialPlayer { AccountId = accountId };
				mSocialPlayers[accountId] = player;
			}
			TangoMeta.FPlayerMeta meta = Database.LoadFullPlayerState(accountId);
			if (meta != null) {
				player.Name = meta.UserName ?? string.Empty;
				player.Level = meta.PlayerLevel;
				player.AvatarDBID = Math.Max(meta.GetCurrentAvatarDBID(), 0);
				player.RankedScore = meta.RankedScore;
			}
			return player;
		}

		/// <summary>
		/// A known player by their name, as typed (case aside), with or without its number.
		/// </summary>
		SocialPlayer SocialByName(string name)
		{
			if (string.IsNullOrWhiteSpace(name))
				return null;
			name = name.Trim();
			foreach (ulong accountId in mSocialPlayers.Keys.ToList()) {
				SocialPlayer player = Social(accountId);
				if (string.Equals(player.Name, name, StringComparison.OrdinalIgnoreCase)
					|| string.Equals(TangoMeta.FPlayerMeta.GetUserFriendlyName(player.Name), name, StringComparison.OrdinalIgnoreCase))
					return player;
			}
			return null;
		}

		ePlayerPresence Presence(SocialPlayer player)
		{
			return FindClient(player.AccountId) != null ? ePlayerPresence.PlayerPresence_Online : ePlayerPresence.PlayerPresence_Offline;
		}

		/// <summary>
		/// Sends to the player if they are connected.
		/// </summary>
		void SendTo(ulong accountId, BotNetMessage message)
		{
			MasterClient client = FindClient(accountId);
			if (client != null)
				client.Send(message);
		}

		void PushPresence(SocialPlayer player, ePlayerPresence presence)
		{
			foreach (ulong friend in player.Friends)
				SendTo(friend, new FriendPresenceChanged { AccountSUID = player.AccountId, Presence = presence });
			if (player.Guild != null)
				SendToGuild(player.Guild, new GuildPresenceChanged(), player.AccountId);
		}
	}
}
