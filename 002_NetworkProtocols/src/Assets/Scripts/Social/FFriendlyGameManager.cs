/*
 * Keeps a client-side cache of friendly games, driven by master server messages. Init registers
 * the handlers and asks for the list. OnBotNetMessage then routes each reply by its exact type.
 * The list response replaces the cache, a cancel removes one entry, and the host, accept and push
 * messages just fetch the list again. The queries read only the cache, comparing against the
 * player's own account ID. mHostDeckName carries the deck name from a host request to its reply,
 * where it is handed to the server game manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NetworkProtocols;

namespace Assets.Scripts.Social
{
    /// <summary>
    /// Holds the client copy of the friendly games the player hosts or is invited to (direct games
    /// with a friend, and open games in the player's guild), updated from the master server's
    /// friendly game messages, and sends the host, accept and cancel requests.
    /// </summary>
    public class FFriendlyGameManager
    {
        /// <summary>
        /// Raised after the cache changes: a full refresh, a successful cancel or a local expiry.
        /// It carries no data, so listeners read FriendlyGames again.
        /// </summary>
        protected event Action OnFriendlyGamesUpdated;

        /// <summary>
        /// Public, and replaced as a whole on each refresh, so a reference a caller keeps goes
        /// stale after the next list response.
        /// </summary>
        public List<FriendlyGameCachedInfo> FriendlyGames = new List<FriendlyGameCachedInfo>();

        /// <summary>
        /// Keyed by the exact runtime type of the message and filled by Init.
        /// </summary>
        private readonly Dictionary<Type, Action<BotNetMessage>> mMessageHandlers = new Dictionary<Type, Action<BotNetMessage>>();

        /// <summary>
        /// Clears first so calling Init again does not throw on duplicate keys. The list is fetched
        /// at once.
        /// </summary>
        public void Init()
        {
            mMessageHandlers.Clear();
            mMessageHandlers.Add(typeof(ResponseGetFriendlyGames), Handle_ResponseGetFriendlyGames);
            mMessageHandlers.Add(typeof(ResponseHostFriendlyGame), Handle_ResponseHostFriendlyGame);
            mMessageHandlers.Add(typeof(ResponseCancelFriendlyGame), Handle_ResponseCancelFriendlyGame);
            mMessageHandlers.Add(typeof(ResponseAcceptFriendlyGame), Handle_ResponseAcceptFriendlyGame);
            mMessageHandlers.Add(typeof(PushFriendlyGameRequestUpdate), Handle_PushFriendlyGameRequestUpdate);

            SendRequestGetFriendlyGames();
        }

        public bool OnBotNetMessage(BotNetMessage message)
        {
            // GetType gives the exact type, so a subclass of a registered message is not matched
            // and gets the false return.
            Type theMessageType = message.GetType();

            if (mMessageHandlers.ContainsKey(theMessageType))
            {
                mMessageHandlers[theMessageType](message);
            }
            else
            {
                return false;
            }

            return true;
        }

        public void AddOnFriendlyGamesUpdated(Action action)
        {
            // Removing first keeps the same handler from being subscribed twice, and removing one
            // that is not there does nothing.
            OnFriendlyGamesUpdated -= action;
            OnFriendlyGamesUpdated += action;
        }

        public void RemoveOnFriendlyGamesUpdated(Action action)
        {
            OnFriendlyGamesUpdated -= action;
        }

        #region Queries
        public FriendlyGameInfo GetFriendlyGameHostedBy(ulong accountSUID)
        {
            // Expired games are skipped, and the result is null when the account hosts none.
            // Direct and guild games both count.
            return FriendlyGames.Find(x => x.HostSUID == accountSUID && !x.IsExpired);
        }

        /// <summary>
        /// The oldest game that names this player as its guest and that the player does not host.
        /// </summary>
        public FriendlyGameInfo GetOldestFriendlyGameInviteFor(ulong accountSUID)
        {
            // OrderBy is stable, so games created at the same instant keep their list order. The
            // result is null when there is no invite.
            return FriendlyGames.Where(x => x.GuestSUID == accountSUID && x.HostSUID != accountSUID && !x.IsExpired)
                .OrderBy(x => x.CreatedOnUTC).FirstOrDefault();
        }

        public bool IsHostingDirectFor(ulong accountSUID)
        {
            ulong myAccountID = FApp.MetaConnection.GetAccountId();
            // A direct game is one with GuildID 0. Guild games carry the guild's ID and a guest
            // SUID of 0, as the host senders show.
            return FriendlyGames.Any(x => x.HostSUID == myAccountID && x.GuildID == 0 && x.GuestSUID == accountSUID && !x.IsExpired);
        }

        /// <summary>
        /// Seconds until the guild game this player hosts runs out; 0 when the player hosts none.
        /// </summary>
        public int GuildFriendlyGameCooldown()
        {
            ulong myAccountID = FApp.MetaConnection.GetAccountId();
            // Only the player's unexpired guild game is looked at, so a direct game does not count
            // toward this cooldown.
            FriendlyGameCachedInfo myGame = FriendlyGames.Find(x => x.HostSUID == myAccountID && x.GuildID != 0 && !x.IsExpired);
            return myGame == null ? 0 : SecondsLeft(myGame);
        }

        public bool CanHostForGuild()
        {
            // A null or guildless GuildManager blocks hosting before the cooldown is checked.
            return FApp.GuildManager != null && FApp.GuildManager.HasGuild() && GuildFriendlyGameCooldown() == 0;
        }

        public bool CanHostForDirect()
        {
            // Direct hosting needs the player to host no unexpired game at all, whether guild or
            // direct.
            return GetFriendlyGameHostedBy(FApp.MetaConnection.GetAccountId()) == null;
        }

        public bool CanGuestFriendlyGame()
        {
            // Same test as hosting: a player who hosts any unexpired game cannot accept another.
            return GetFriendlyGameHostedBy(FApp.MetaConnection.GetAccountId()) == null;
        }

        public int GetSecondsLeftForDirectInvite(Guid docID)
        {
            FriendlyGameCachedInfo game = FriendlyGames.Find(x => x.DocID == docID);
            // Looked up by DocID whether or not the game is marked expired, and an unknown ID
            // gives 0.
            return game == null ? 0 : SecondsLeft(game);
        }

        private static int SecondsLeft(FriendlyGameInfo game)
        {
            // Truncates toward zero and clamps at 0: 90.7 s left gives 90, and a game 5 s past its
            // expiry gives 0.
            return Math.Max(0, (int)(game.ExpiresOnUTC - FApp.UtcNow).TotalSeconds);
        }

        /// <summary>
        /// Marks a cached game as no longer pending, without telling the server.
        /// </summary>
        public void ExpireFriendlyGameRequest(Guid docID)
        {
            FriendlyGameCachedInfo game = FriendlyGames.Find(x => x.DocID == docID);
            // An unknown DocID changes nothing and raises no event.
            if (game == null)
            {
                return;
            }

            game.IsExpired = true;
            RaiseFriendlyGamesUpdated();
        }
        #endregion

        #region Senders
        /// <summary>
        /// Every send is skipped quietly when the connection can't send.
        /// </summary>
        internal void SendRequestGetFriendlyGames()
        {
            if (!FApp.MetaConnection.CanSendMessage(true))
            {
                return;
            }

            // Handle_ResponseGetFriendlyGames handles the reply and replaces the cache.
            FApp.MetaConnection.SendMessageToServer(new RequestGetFriendlyGames { PlayerSUID = FApp.MetaConnection.GetAccountId() });
        }

        internal void SendRequestCancelFriendlyGame(Guid docID)
        {
            FriendlyGameCachedInfo game = FriendlyGames.Find(x => x.DocID == docID);
            // Only games in the cache can be cancelled, and the request copies host, guild and
            // guest from the cached entry.
            if (game == null || !FApp.MetaConnection.CanSendMessage(true))
            {
                return;
            }

            FApp.MetaConnection.SendMessageToServer(new RequestCancelFriendlyGame
            {
                DocID = game.DocID,
                HostSUID = game.HostSUID,
                GuildID = game.GuildID,
                GuestSUID = game.GuestSUID
            });
        }

        internal void SendRequestHostGuildFriendlyGame()
        {
            // Without a guild nothing is sent.
            if (!FApp.GuildManager.HasGuild())
            {
                return;
            }

            // A guild game has no named guest, so it gets guest SUID 0 and an empty name.
            SendRequestHostFriendlyGame(FApp.GuildManager.Details.ID, 0, string.Empty);
        }

        internal void SendRequestHostDirectFriendlyGame(ulong accountSUID, string socialName)
        {
            // Guild ID 0 marks a direct game.
            SendRequestHostFriendlyGame(0, accountSUID, socialName);
        }

        private void SendRequestHostFriendlyGame(ulong guildID, ulong guestSUID, string guestSocialName)
        {
            TangoSim.FSimDeck deck = FApp.PlayerMeta.GetCurrentSimDeck();
            if (deck == null || !FApp.MetaConnection.CanSendMessage(true))
            {
                return;
            }

            // Stored only when the request is about to go out, so Handle_ResponseHostFriendlyGame
            // can pass the deck name on. A second host request sent before the first reply
            // overwrites it.
            mHostDeckName = deck.Name;
            FApp.MetaConnection.SendMessageToServer(new RequestHostFriendlyGame
            {
                GameData = new FriendlyGameData
                {
                    HostSUID = FApp.MetaConnection.GetAccountId(),
                    HostSocialName = FApp.SocialManager.GetMySocialPlayerData().Name,
                    HostDeckName = deck.Name,
                    GuildID = guildID,
                    GuestSUID = guestSUID,
                    GuestSocialName = guestSocialName,
                    GuestDeckName = string.Empty
                }
            });
        }

        internal void SendRequestAcceptFriendlyGame(Guid docID)
        {
            TangoSim.FSimDeck deck = FApp.PlayerMeta.GetCurrentSimDeck();
            // The guest plays with whatever deck is current at the moment of accepting, and with
            // no deck no request goes out.
            if (deck == null || !FApp.MetaConnection.CanSendMessage(true))
            {
                return;
            }

            FApp.MetaConnection.SendMessageToServer(new RequestAcceptFriendlyGame
            {
                DocID = docID,
                GuestSUID = FApp.MetaConnection.GetAccountId(),
                GuestDeckName = deck.Name
            });
        }
        #endregion

        #region Handler Methods
        /// <summary>
        /// Replaces the whole list. A hosted game that is gone also ends the hosting state of the
        /// server game manager.
        /// </summary>
        private void Handle_ResponseGetFriendlyGames(BotNetMessage msg)
        {
            ResponseGetFriendlyGames response = (ResponseGetFriendlyGames)msg;
            // On failure the cache and the hosting state stay as they were, and no event fires.
            if (response.Status != eGuildOperationStatus.Success)
            {
                return;
            }

            // The old entries are dropped, and new FriendlyGameCachedInfo objects built from the
            // response take their place.
            FriendlyGames = response.FriendlyGames.Select(x => new FriendlyGameCachedInfo(x)).ToList();

            // Clears a stale hosting state, where the server game manager says we host but the
            // fresh list holds no unexpired game hosted by us.
            if (FApp.ServerGameManager != null && FApp.ServerGameManager.CurrentState == GameServerState.HostingFriendlyGame
                && GetFriendlyGameHostedBy(FApp.MetaConnection.GetAccountId()) == null)
            {
                FApp.ServerGameManager.ClearHostingFriendlyGame();
            }

            RaiseFriendlyGamesUpdated();
        }

        private void Handle_ResponseHostFriendlyGame(BotNetMessage msg)
        {
            ResponseHostFriendlyGame response = (ResponseHostFriendlyGame)msg;
            // On success the deck name saved by the last host request goes to the server game
            // manager. Either way the list is fetched again.
            if (response.Status == eFriendlyGameOperationStatus.Success)
            {
                FApp.ServerGameManager.SetHostingFriendlyGame(mHostDeckName);
            }

            SendRequestGetFriendlyGames();
        }

        private void Handle_ResponseCancelFriendlyGame(BotNetMessage msg)
        {
            ResponseCancelFriendlyGame response = (ResponseCancelFriendlyGame)msg;
            if (response.Status == eGuildOperationStatus.Success)
            {
                // The entry is removed locally at once rather than waiting for a fetch. The
                // hosting state is then cleared if no hosted game of ours is left.
                FriendlyGames.RemoveAll(x => x.DocID == response.DocID);
                if (FApp.ServerGameManager.CurrentState == GameServerState.HostingFriendlyGame
                    && GetFriendlyGameHostedBy(FApp.MetaConnection.GetAccountId()) == null)
                {
                    FApp.ServerGameManager.ClearHostingFriendlyGame();
                }

                RaiseFriendlyGamesUpdated();
            }
        }

        private void Handle_ResponseAcceptFriendlyGame(BotNetMessage msg)
        {
            // The reply's content is not read, and the fetched list shows the result.
            SendRequestGetFriendlyGames();
        }

        /// <summary>
        /// Any change to a game we can see is answered by fetching the list again.
        /// </summary>
        private void Handle_PushFriendlyGameRequestUpdate(BotNetMessage msg)
        {
            SendRequestGetFriendlyGames();
        }

        private void RaiseFriendlyGamesUpdated()
        {
            // The event is null when nobody has subscribed.
            if (OnFriendlyGamesUpdated != null)
            {
                OnFriendlyGamesUpdated();
            }
        }
        #endregion

        private string mHostDeckName;
    }
}
