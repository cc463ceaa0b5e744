using System;
using System.Collections.Generic;

using UnityEngine;
using NetworkProtocols;
using TangoSim;
using TangoMeta;
using System.Linq;
using Assets.Scripts.Facebook;

namespace Assets.Scripts.Social
{
    /// <summary>
    /// This is a proxy class to the Facebook functionality of the game.
    /// Will intiate syncs with the backend, and fire events to subscribers.
    /// This class is triggered by the pages to sync data up and down with the server, and caches
    /// the Friends and FriendRequests of the currently logged in player's Facebook account.
    ///
    /// NOTE: This class will directly handle messages from the server and keep track of the data in the messages,
    /// to support faster filtering on invite data and such.
    /// </summary>
    public class FSocialManager
    {
        /// <summary>
        /// Decides whose identities drive names, avatars and auto-add friend filtering. Init picks
        /// it: Steam wins over Facebook, and None is the fallback when neither is logged in.
        /// </summary>
        public enum eSocialPlatform
        {
            None,
            Facebook,
            Steam
        }

        #region // Attributes ////////////////////////////////////////////////////
        #region //- Private ////////////////////////////////////////////////////
        /// <summary>
        /// Maps the exact runtime type of a server message to its handler. Init fills it and
        /// OnBotNetMessage consults it first. The lookup is by exact type, so a subclass of a
        /// registered message type does not match and falls through to the sub-managers.
        /// </summary>
        private readonly Dictionary<Type, Action<BotNetMessage>> mMessageHandlers = new Dictionary<Type, Action<BotNetMessage>>();
        #endregion
        #region //- Public  ////////////////////////////////////////////////////
        /// <summary>
        /// Read throughout to decide whether FacebookID or SteamID is filled in and which
        /// platform's name and avatar are used. It keeps its default value, None, until Init
        /// assigns it.
        /// </summary>
        public eSocialPlatform ActivePlatform { get; set; }

        /// <summary>
        /// Contains all the unclaimed, claimable rewards the player hasn't seen.
        /// </summary>
        public List<PlayerSocialReward> SocialRewards { get; set; }
        #endregion
        #endregion

        #region // Events //////////////////////////////////////////////////////////
        private event Action OnFacebookStateChanged;
        private event Action OnFriendsDataChanged;
        private event Action OnSocialRewardsChanged;
        /// <summary>
        /// Receives the MemberDetail of a successful profile response typed as object, so
        /// subscribers must cast it themselves.
        /// </summary>
        private event Action<object> OnPlayerProfileReceived;
        #endregion

        #region // Properties ////////////////////////////////////////////////////////
        /// <summary>
        /// False both when the friends list hasn't been created and when it is empty.
        /// </summary>
        public bool HasFriends
        {
            get { return FriendsManager.Friends != null && FriendsManager.Friends.Count > 0; }
        }
        public bool HasFriendRequests
        {
            get { return FriendsManager.FriendRequests != null && FriendsManager.FriendRequests.Count > 0; }
        }
        public bool IsFacebookLoggedIn
        {
            get { return FacebookManager.IsLoggedIn; }
        }
        public bool HasFacebookID
        {
            // f=0 means the Player doesn't have an associated Facebook account at all
            get { return FacebookManager.FacebookID != 0; }
        }
        /// <summary>
        /// Needs both the config flag and a ready Steam manager. Because &amp;&amp; short-circuits,
        /// SteamManager isn't touched when the config flag is off.
        /// </summary>
        public bool IsSteamLoggedIn
        {
            get { return FConfig.UseSteam && FApp.SteamManager.IsReady; }
        }
        #endregion

        #region // Managers /////////////////////////////////////////////////////////
        /// <summary>
        /// Only the constructor assigns these, through private setters. Init then wires them
        /// together.
        /// </summary>
        private FFriendsManager FriendsManager { get; set; }
        private FFacebookManager FacebookManager { get; set; }
        private FFriendlyGameManager FriendlyGameManager { get; set; }

        /// <summary>
        /// Read-only views of FriendsManager's blocking state. The toggle methods further down only
        /// send requests and don't set these values from this class.
        /// </summary>
        public bool IsBlockingFriendRequests { get { return FriendsManager.IsBlockingFriendRequests; } }
        public bool IsBlockingFriendlyGames { get { return FriendsManager.IsBlockingFriendlyGames; } }
        #endregion

        /// <summary>
        /// Only builds the sub-managers and an empty reward list. No message handlers or event
        /// subscriptions exist until Init is called.
        /// </summary>
        public FSocialManager()
        {
            FacebookManager = new FFacebookManager();
            FriendsManager = new FFriendsManager();
            FriendlyGameManager = new FFriendlyGameManager();

            SocialRewards = new List<PlayerSocialReward>();
        }

        /// <summary>
        /// This will gather the login response data and bubble it up
        /// to the account system to see what should happen with the login.
        /// </summary>
        public SocialPlayerData GetMySocialPlayerData()
        {
            // Builds the local player's record from account, avatar, guild and player meta data.
            // Platform IDs are filled in only for the active platform and are zero otherwise, so
            // the name and avatar steps at the end resolve through that platform alone.
            ulong sid = FApp.MetaConnection.GetAccountId();
            int avaid = FApp.PlayerMeta.GetCurrentAvatarDBID();
            // Avatar DB id 0 is treated as never chosen and replaced by 1, the same as on the
            // guild and friend paths, so an icon name is always looked up.
            string avaname = TangoMeta.FMeta.AvatarManager.GetAvatarIcon(avaid == 0 ? 1 : avaid);

            string tag = string.Empty;
            string guildname = string.Empty;
            eGuildMemberRank rank = eGuildMemberRank.None;
            // Without a guild, the tag and name stay empty strings and the rank stays None.
            if (FApp.GuildManager.HasGuild())
            {
                guildname = FApp.GuildManager.Details.Name;
                tag = FApp.GuildManager.Details.Tag;
                rank = FApp.GuildManager.MyMemberInfo.MemberRank;
            }

            SocialPlayerData data = new SocialPlayerData
            {
                // Steam people have a FacebookID of 0, so they should match on SUID
                AccountSUID = sid,
                FacebookID = (ActivePlatform == eSocialPlatform.Facebook) ? FacebookManager.FacebookID : 0, // must be default initialized
                SteamID = (ActivePlatform == eSocialPlatform.Steam) ? FApp.SteamManager.SteamClient.SteamId : 0,
                Name = FApp.PlayerMeta.UserFriendlyName,
                RankedScore = FApp.PlayerMeta.RankedScore,
                AvatarName = avaname,
                GuildTag = tag,
                GuildName = guildname,
                Presence = ePlayerPresence.PlayerPresence_Online,
                Level = FApp.PlayerMeta.PlayerLevel,
                MemberRank = rank
            };
            // Name and avatar are recomputed after construction because both depend on the IDs
            // just set. For example, with ActivePlatform Facebook and a nonzero FacebookID, the
            // name becomes FacebookName. The avatar step may return an empty string and may start
            // an asynchronous Steam avatar fetch that reports back through data.OnSteamAvatar.
            data.Name = GetSocialName(data);
            data.AvatarName = GetSocialAvatarName(data);

            return data;
        }

        /// <summary>
        /// Returns null when the account is not a member of the player's guild.
        /// </summary>
        public SocialPlayerData GetGuildSocialDataForAccountSUID(ulong accountSUID)
        {
            var entry = FApp.GuildManager.GetGuildMember(accountSUID);
            if (entry != null)
                return GetGuildSocialDataForEntry(entry);

            return null;
        }

        /// <summary>
        /// Guild entries carry no platform IDs, so FacebookID and SteamID are zero, and the name
        /// and avatar come straight from the entry without the platform lookups that friend records
        /// get. PlayerLevel and RankedScore are narrowed to int.
        /// </summary>
        public SocialPlayerData GetGuildSocialDataForEntry(GuildMemberEntry entry)
        {
            string avaname = string.Empty;
            int avaid = (entry.AvatarDBID == 0 ? 1 : entry.AvatarDBID); // In case the player has never selected an Avatar, just set it to 1
            avaname = TangoMeta.FMeta.AvatarManager.GetAvatarIcon(avaid);
            return new SocialPlayerData
            {
                AccountSUID = entry.AccountSUID,
                Name = entry.Name,
                FacebookID = 0, // Steam people have a FacebookID of 0, so they should match on SUID
                SteamID = 0,
                AvatarName = avaname,
                GuildTag = entry.GuildTag,
                GuildName = entry.GuildName,
                Presence = entry.Presence,
                Level = (int)entry.PlayerLevel,
                RankedScore = (int)entry.RankedScore,
                MemberRank = entry.MemberRank,
                LastLogout = entry.LastLogout
            };
        }

        /// <summary>
        /// The local account is answered by GetMySocialPlayerData, so the player's own id resolves
        /// without a friends-list entry. Otherwise the cached friends list is searched and null is
        /// returned on a miss.
        /// </summary>
        public SocialPlayerData GetFriendSocialDataForAccountSUID(ulong accountSUID)
        {
            if(accountSUID == FApp.MetaConnection.GetAccountId())
                return FApp.SocialManager.GetMySocialPlayerData();
            
            // Takes the first friend with a matching account id; any later entries with the same
            // id are ignored.
            var entry = FriendsManager.Friends.FirstOrDefault(x => x.AccountSUID == accountSUID);
            if (entry != null)
                return GetFriendSocialDataForEntry(entry);

            return null;
        }

        /// <summary>
        /// Converts a cached friend into SocialPlayerData with IsFriend set. An entry for the local
        /// account is redirected to GetMySocialPlayerData, so the player's live data replaces the
        /// cached copy.
        /// </summary>
        public SocialPlayerData GetFriendSocialDataForEntry(FriendItem entry)
        {
            if(entry.AccountSUID == FApp.MetaConnection.GetAccountId())
                return FApp.SocialManager.GetMySocialPlayerData();

            string avaname = string.Empty;
            int avaid = (entry.AvatarDBID == 0 ? 1 : entry.AvatarDBID); // In case the player has never selected an Avatar, just set it to 1
            avaname = TangoMeta.FMeta.AvatarManager.GetAvatarIcon(avaid);

            // IsAutoAddFriend follows the active platform: under Facebook it copies the Facebook
            // flag, under Steam the Steam flag, and under None it needs both flags and both IDs
            // nonzero. For example, with ActivePlatform None, a Facebook auto-added friend whose
            // SteamID is 0 gets false.
            SocialPlayerData data = new SocialPlayerData
            {
                AccountSUID = entry.AccountSUID,
                Name = entry.PlayerName,
                FacebookID = entry.FacebookID,
                SteamID = entry.SteamID,
                AvatarName = avaname,
                GuildTag = entry.GuildTag,
                GuildName = entry.GuildName,
                Presence = entry.Presence,
                Level = entry.Level,
                RankedScore = entry.RankedScore,
                LastLogout = entry.LastLogout,
                FriendlyGamesBlocked = entry.FriendlyGamesBlocked,
                IsFriend = true,
                IsAutoAddFriend = 
                    (ActivePlatform == eSocialPlatform.Facebook && entry.IsFacebookAutoAddFriend) ||
                    (ActivePlatform == eSocialPlatform.Steam && entry.IsSteamAutoAddFriend) || 
                    (ActivePlatform == eSocialPlatform.None && entry.IsFacebookAutoAddFriend && entry.FacebookID != 0 && entry.IsSteamAutoAddFriend && entry.SteamID != 0)
            };
            // Name and avatar are resolved through the platform again, so a Facebook or Steam
            // friend shows their platform name when a match is found and otherwise keeps the
            // server-side PlayerName.
            data.Name = GetSocialName(data);
            data.AvatarName = GetSocialAvatarName(data);
            return data;
        }

        /// <summary>
        /// Looks the account up as a friend first, then as a guild member, and returns the empty
        /// string if neither knows it. The friend lookup already handles the local account, so the
        /// player's own id always resolves through GetMySocialPlayerData.
        /// </summary>
        internal string GetSocialName(ulong accountSUID)
        {
            // Searching if friend...
            var data = GetFriendSocialDataForAccountSUID(accountSUID);
            if (data != null)
                return GetSocialName(data);

            // Searching if guild...            
            data = GetGuildSocialDataForAccountSUID(accountSUID);
            if (data != null)
                return GetSocialName(data);

            return string.Empty;
        }

        /// <summary>
        /// Picks a display name in order of preference. For the local account, UserFriendlyName is
        /// used, replaced by the Facebook or Steam user name when the active platform's ID is set.
        /// For others, the stored Name is replaced by the matching platform friend's name when one
        /// is found. Finally, a guild member name fills any empty result. Null input yields the
        /// empty string.
        /// </summary>
        internal string GetSocialName(SocialPlayerData socialData)
        {
            string name = string.Empty;
            if (socialData != null)
            {
                name = socialData.Name;

                if(socialData.AccountSUID == FApp.MetaConnection.GetAccountId())
                {
                    // This this is me?
                    name = FApp.PlayerMeta.UserFriendlyName;
                    // With ActivePlatform None the local player's name stays UserFriendlyName; the
                    // Name already in socialData is ignored for the local account.
                    switch(ActivePlatform)
                    {
                        case eSocialPlatform.Facebook:
                            if (socialData.FacebookID != 0)
                                name = FacebookManager.FacebookName;
                            break;
                        case eSocialPlatform.Steam:
                            if (socialData.SteamID != 0)
                                name = FApp.SteamManager.SteamClient.Username;
                            break;
                    }
                }
                else
                {
                    // Check for platform name usage
                    switch(ActivePlatform)
                    {
                        case eSocialPlatform.Facebook:
                            if(socialData.FacebookID != 0)
                            {
                                // Facebook names come from FacebookManager's friend list, matched
                                // on PlatformID. A Facebook user missing from that list keeps the
                                // name already in socialData.
                                var ffriend = GetPlatformFriendForFacebookID(socialData.FacebookID);
                                if (ffriend != null)
                                    name = ffriend.PlatformName;
                            }
                            break;
                        case eSocialPlatform.Steam:
                            if(socialData.SteamID != 0)
                            {
                                // Steam names come straight from the Steamworks client's friend
                                // list, matched on the Steam id.
                                var sfriend = FApp.SteamManager.SteamClient.Friends.All.FirstOrDefault(x => x.Id == socialData.SteamID);
                                if (sfriend != null)
                                    name = sfriend.Name;
                            }
                            break;
                    }
                }

                // Default to what we have
                if(string.IsNullOrEmpty(name))
                {
                    // Last check guild member info
                    var guildMemberInfo = FApp.GuildManager.GetGuildMember(socialData.AccountSUID);
                    // The guild fallback applies only when every earlier step left the name null
                    // or empty, for example a friend with no stored name and no platform match. If
                    // the guild lookup also misses, the empty string is returned.
                    if (guildMemberInfo != null)
                        name = guildMemberInfo.Name;
                }
            }
            return name;
        }

        /// <summary>
        /// Returns the social avatar to be used for our data. Can be null!
        /// </summary>
        /// <param name="socialData"></param>
        /// <returns></returns>
        private string GetSocialAvatarName(SocialPlayerData socialData)
        {
            // Returns the name of an already loaded Futile atlas keyed by the platform id as a
            // decimal string. For example, SteamID 42 is looked up as atlas "42". It returns the
            // empty string when no such atlas is loaded, when the id is zero, or when the active
            // platform is None.
            string avatarAtlas = string.Empty;
            if (socialData == null)
                return avatarAtlas;

            // The local and remote branches differ only on Steam. The local avatar is requested
            // with the client's own SteamId, while another player's avatar is requested only if
            // they appear in the Steamworks friend list.
            if (socialData.AccountSUID == FApp.MetaConnection.GetAccountId())
            {
                switch(ActivePlatform)
                {
                    case eSocialPlatform.Facebook:
                        if (socialData.FacebookID != 0)
                        {
                            // This method never fetches Facebook avatars; it uses them only if an
                            // atlas for the id already exists.
                            if (Futile.AtlasManager.DoesContainAtlas(socialData.FacebookID.ToString()))
                                avatarAtlas = socialData.FacebookID.ToString();
                        }
                        break;
                    case eSocialPlatform.Steam:
                        if (socialData.SteamID != 0)
                        {
                            // On a miss the avatar is requested asynchronously and the empty
                            // string is returned now. socialData.OnSteamAvatar receives the image
                            // later, so this call never yields the atlas name for an avatar it has
                            // just requested.
                            if (Futile.AtlasManager.DoesContainAtlas(socialData.SteamID.ToString()))
                            {
                                // If we have this data already, fire
                                avatarAtlas = socialData.SteamID.ToString();
                            }
                            else
                            {
                                // Trigger the call to pull it down
                                FApp.SteamManager.SteamClient.Friends.GetAvatar(Facepunch.Steamworks.Friends.AvatarSize.Large, FApp.SteamManager.SteamClient.SteamId, socialData.OnSteamAvatar);
                            }
                        }
                        break;
                }
            }
            else
            {
                // Check for platform name usage
                switch (ActivePlatform)
                {
                    case eSocialPlatform.Facebook:
                        if (socialData.FacebookID != 0)
                        {
                            if (Futile.AtlasManager.DoesContainAtlas(socialData.FacebookID.ToString()))
                                avatarAtlas = socialData.FacebookID.ToString();
                        }
                        break;
                    case eSocialPlatform.Steam:
                        if (socialData.SteamID != 0)
                        {
                            if (Futile.AtlasManager.DoesContainAtlas(socialData.SteamID.ToString()))
                            {
                                // If we have this data already, fire
                                avatarAtlas = socialData.SteamID.ToString();
                            }
                            else
                            {
                                // Trigger the call to pull it down
                                var sfriend = FApp.SteamManager.SteamClient.Friends.All.FirstOrDefault(x => x.Id == socialData.SteamID);
                                // Players not in the Steamworks friend list get no fetch and keep
                                // the empty string.
                                if (sfriend != null)
                                    FApp.SteamManager.SteamClient.Friends.GetAvatar(Facepunch.Steamworks.Friends.AvatarSize.Large, sfriend.Id, socialData.OnSteamAvatar);
                            }
                        }
                        break;
                }
            }

            return avatarAtlas;
        }

        /// <summary>
        /// Clearing the handler map first keeps a repeated Init from throwing, because
        /// Dictionary.Add throws on a duplicate key.
        /// </summary>
        public void Init()
        {
            this.mMessageHandlers.Clear();
            this.mMessageHandlers.Add(typeof(PushPlayerSocialRewardAvailable), this.Handle_PushPlayerSocialRewardAvailable);
            this.mMessageHandlers.Add(typeof(ResponseGetPlayerProfile), this.Handle_ResponseGetPlayerProfile);
            this.mMessageHandlers.Add(typeof(ResponseSyncSteamFriends), this.Handle_ResponseSyncSteamFriends);

            // Setup both managers, attach up-chained events
            FacebookManager.Init();
            FacebookManager.AddOnFacebookDataChanged(OnFacebookChanged);
            // Changes from FacebookManager and from FriendsManager both funnel into
            // OnFriendsChanged, so subscribers of OnFriendsDataChanged hear about either list.
            FacebookManager.AddOnFriendsDataChanged(OnFriendsChanged);

            FriendsManager.Init();
            FriendsManager.AddOnFriendsDataChanged(OnFriendsChanged);
            // New friends reported by FriendsManager are passed on to
            // FacebookManager.OnFriendAdded.
            FriendsManager.AddOnFriendAdded(FacebookManager.OnFriendAdded);
            // Friend requests are asked for on every Init whatever the platform. The friends list
            // itself is requested either in the None branch below or after the Steam sync response
            // arrives; the Facebook branch requests neither from here.
            SendRequestGetFriendRequests();

            FriendlyGameManager.Init();

            // Check the status of our login shit and handle initial syncing if required
            if(IsSteamLoggedIn)
            {
                // Sends the player's Steam id and every Steam friend id so the server can map them
                // to accounts. Handle_ResponseSyncSteamFriends later requests the friends list.
                SendSyncSteamFriends(FApp.SteamManager.SteamClient.SteamId, FApp.SteamManager.SteamClient.Friends.AllFriends.Select(x=>x.Id).ToList());
                ActivePlatform = eSocialPlatform.Steam;
            }
            else if(FacebookManager.IsLoggedIn)
            {
                // Facebook is chosen only when Steam isn't ready, so a player logged into both is
                // treated as a Steam player.
                ActivePlatform = eSocialPlatform.Facebook;
            }
            else
            {
                // If no platform, we should just get our normal social going
                ActivePlatform = eSocialPlatform.None;
                // Without a platform there is no sync step, so the friends list is requested
                // directly.
                FApp.SocialManager.SendRequestGetFriends();
            }
            
        }

        /// <summary>
        /// Ideally, all messaging that comes down from the server should flow through here
        /// first, and then get distributed to whomever needs it in order to self-maintain
        /// the caches and other data
        /// </summary>
        /// <param name="message"></param>
        public bool OnBotNetMessage(BotNetMessage message)
        {
            // Dispatch order is the handlers registered in Init first, then FriendsManager,
            // FacebookManager and FriendlyGameManager in turn. Because || stops at the first
            // manager that returns true, at most one of them consumes a message. The method
            // returns false when nobody handled it.
            Type type = message.GetType();
            // Before Init the map is empty, so every message goes straight to the sub-managers.
            if (this.mMessageHandlers.ContainsKey(type))
            {
                this.mMessageHandlers[type](message);
                return true;
            }

            return FriendsManager.OnBotNetMessage(message) || FacebookManager.OnBotNetMessage(message) || FriendlyGameManager.OnBotNetMessage(message);
        }

        /// <summary>
        /// Forwards a sub-manager change to this class's own subscribers. The null check skips the
        /// call when nobody has subscribed.
        /// </summary>
        internal void OnFacebookChanged()
        {
            if (OnFacebookStateChanged != null)
                OnFacebookStateChanged();
        }

        internal void OnFriendsChanged()
        {
            if (OnFriendsDataChanged != null)
                OnFriendsDataChanged();
        }     
        #region // Friendly Games /////////////////////////////////////////////////////
        /// <summary>
        /// Checks to see if my player is hosting another FriendlyGame for the given accountID
        /// </summary>
        internal bool IsHostingDirectFriendlyGameWith(ulong accountID)
        {
            return FriendlyGameManager.IsHostingDirectFor(accountID);
        }

        /// <summary>
        /// Checks to see if the player has any friendly games they have already joined.
        /// </summary>
        /// <param name="accountID"></param>
        /// <returns></returns>
        internal bool IsGuestingDirectFriendlyGameWith(ulong accountID)
        {
            // FindFriendlyGameAsGuest returns null when there is no session or PlayerMeta, which
            // counts as not guesting.
            var guestGames = FindFriendlyGameAsGuest();
            // Matches on the host id, so this is true when the player is the guest of any cached
            // game hosted by accountID.
            return guestGames != null && guestGames.Any(x => x.HostSUID == accountID);
        }

        /// <summary>
        /// Gets a list of Friendly Games my Player is currently requesting.
        /// </summary>
        /// <returns></returns>
        internal List<FriendlyGameCachedInfo> FindFriendlyGameAsGuest()
        {
            // Null means there is no session or no player meta. That differs from an empty list,
            // which means the player is guest of no cached game.
            FTangoSession session = FApp.MetaManager.GetSession();
            if (session == null || FApp.PlayerMeta == null)
                return null;

            return FriendlyGameManager.FriendlyGames.Where(x => x.GuestSUID == session.AccountId).ToList();
        }

        internal FriendlyGameInfo FindFriendlyGameWithGuest()
        {
            FTangoSession session = FApp.MetaManager.GetSession();
            if (session == null || FApp.PlayerMeta == null)
                return null;
            // Returns the first game the player hosts that already has a guest (nonzero
            // GuestSUID). Find returns null when no game matches.
            return FriendlyGameManager.FriendlyGames.Find(x => x.GuestSUID != 0 && x.HostSUID == session.AccountId);
        }

        public void MarkFriendRequestSeen(ulong friendAccountSUID)
        {
            // Only sets the flag on the local cached request. The server is told separately
            // through SendRequestMarkFriendRequestSeen.
            FriendRequestItem friendRequestItem = FriendsManager.FriendRequests.Find(x => x.AccountSUID == friendAccountSUID);
            friendRequestItem.SeenByPlayer = true;
        }

        /// <summary>
        /// Presence subscriptions are held by FriendsManager, not by this class.
        /// </summary>
        public void AddOnFriendPresenceChanged(Action<FriendPresenceChanged> action)
        {
            FriendsManager.AddOnFriendPresenceChanged(action);
        }

        public void RemoveOnFriendPresenceChanged(Action<FriendPresenceChanged> action)
        {
            FriendsManager.RemoveOnFriendPresenceChanged(action);
        }

        /// <summary>
        /// For subscribing to response messages related to a friend request creation.
        /// </summary>
        /// <param name="action"></param>
        public void AddOnResponseCreateFriendRequest(Action<eCreateFriendRequestStatus, string> action)
        {
            FriendsManager.AddOnResponseCreateFriendRequest(action);
        }

        /// <summary>
        /// Remove the response subscriber if it is needed.
        /// </summary>
        /// <param name="action"></param>
        public void RemoveOnResponseCreateFriendRequest(Action<eCreateFriendRequestStatus, string> action)
        {
            FriendsManager.RemoveOnResponseCreateFriendRequest(action);
        }

        /// <summary>
        /// Removing before adding means two calls with the same delegate still leave a single
        /// subscription, so the handler runs once per change. The other Add methods for this
        /// class's own events follow the same pattern.
        /// </summary>
        public void AddOnFacebookStateChanged(Action action)
        {
            OnFacebookStateChanged -= action;
            OnFacebookStateChanged += action;
        }

        public void AddOnFriendsDataChanged(Action action)
        {
            OnFriendsDataChanged -= action;
            OnFriendsDataChanged += action;
        }
        public void RemoveOnFriendsDataChanged(Action action)
        {
            OnFriendsDataChanged -= action;
        }

        public void AddOnSocialRewardsChanged(Action action)
        {
            OnSocialRewardsChanged -= action;
            OnSocialRewardsChanged += action;
        }
        internal void AddOnFriendlyGamesUpdated(Action action)
        {
            FriendlyGameManager.AddOnFriendlyGamesUpdated(action);
        }
        internal void RemoveOnFriendlyGamesUpdated(Action action)
        {
            FriendlyGameManager.RemoveOnFriendlyGamesUpdated(action);
        }

        public void AddOnPlayerProfileReceived(Action<object> action)
        {
            OnPlayerProfileReceived -= action;
            OnPlayerProfileReceived += action;
        }

        public void RemoveOnPlayerProfileReceived(Action<object> action)
        {
            OnPlayerProfileReceived -= action;
        }
        #endregion

        #region // Social Rewards Available ////////////////////////////////////////
        public void ShowSocialRewardsPage()
        {
            // Shows rewards one at a time: the first queued reward is removed and handed to the
            // reward page before the page is pushed. The change event fires even when the list was
            // empty, so listeners are notified on every call.
            PlayerSocialReward reward = SocialRewards.FirstOrDefault();
            if (reward != null)
            {
                SocialRewards.Remove(reward);
                FApp.HUD.PageSocialReward.SetSocialReward(reward);
                FApp.HUD.PushPage(FApp.HUD.PageSocialReward);
            }
            if (OnSocialRewardsChanged != null)
                OnSocialRewardsChanged();
        }
        #endregion
        
        #region // Button Press Methods /////////////////////////////////////////////
        public void LogIntoFacebook()
        {
            // Any matchmaking or friendly-game hosting in progress is cancelled before the
            // Facebook login flow starts; the app request dialog below does the same.
            CancelMatchmakingAndFriendlyGameHosting();
            FacebookManager.LoginAndSyncSpitfire();
        }

        public void DisconnectFacebookAccount()
        {
            FacebookManager.DisconnectAndSync();
        }

        public void LogOut()
        {
            FacebookManager.LogOut();
        }

        public void ShowAppRequestDialog()
        {
            CancelMatchmakingAndFriendlyGameHosting();
            FacebookManager.ShowAppRequestDialog();
        }
        #endregion

        /// <summary>
        /// Allows getting individual player details for the facebook friends list.
        /// </summary>
        /// <param name="facebookID"></param>
        /// <returns></returns>
        public PlatformFriend GetPlatformFriendForFacebookID(ulong facebookID)
        {
            // Returns null when the Facebook friend list has no entry with that PlatformID.
            return FacebookManager.Friends.Find(x => x.PlatformID == facebookID);
        }

        public List<FriendRequestItem> GetFriendRequests()
        {
            // Returns a new list, so callers can sort or filter it without touching the cached
            // list.
            return FriendsManager.FriendRequests.ToList();
        }

        public List<FriendItem> GetFriends()
        {
            // Works on a copy and hides auto-added friends whose platform isn't currently logged
            // in. For example, with Steam logged in and Facebook not, a friend with FacebookID 5
            // and IsFacebookAutoAddFriend true is dropped, while one with that flag false stays.
            var list = FriendsManager.Friends.ToList();

            // Remove any Facebook Friends we have connected to us because they haven't logged into facebook recently
            if (!IsFacebookLoggedIn)
                list.RemoveAll(x => x.FacebookID != 0 && x.IsFacebookAutoAddFriend);

            if (!IsSteamLoggedIn)
                list.RemoveAll(x => x.SteamID != 0 && x.IsSteamAutoAddFriend);

            return list;
        }

        #region // FriendlyGames ////////////////////////////////////////////////////
        internal void ToggleBlockNewFriendRequests()
        {
            FriendsManager.SendToggleBlockNewFriendRequests();
        }

        internal void ToggleBlockFriendlyGamesForFriend(ulong accountSUID, bool shouldBlockFriendlyGames)
        {
            FriendsManager.SendToggleBlockFriendlyGamesForFriend(accountSUID, shouldBlockFriendlyGames);
        }

        internal void ToggleBlockFriendlyGames()
        {
            FriendsManager.SendToggleBlockFriendlyGames();
        }

        internal void SendRequestGetFriendlyGames()
        {
            FriendlyGameManager.SendRequestGetFriendlyGames();
        }

        public void SendRequestCancelFriendlyGame(Guid docID)
        {
            FriendlyGameManager.SendRequestCancelFriendlyGame(docID);
        }

        internal void SendRequestHostGuildFriendlyGame()
        {
            FriendlyGameManager.SendRequestHostGuildFriendlyGame();
        }

        internal void SendRequestHostDirectFriendlyGame(ulong accountSUID, string socialName)
        {
            FriendlyGameManager.SendRequestHostDirectFriendlyGame(accountSUID, socialName);
        }
        #endregion

        #region // Facebook Integration /////////////////////////////////////////////
        /// <summary>
        /// Sync our steam friends with the backend to get information on which Friend is mapping to
        /// which Spitfire Account
        /// </summary>
        /// <param name="steamID"></param>
        /// <param name="friendSteamIDs">A list of the SteamIDs from the Steam API Data</param>
        internal void SendSyncSteamFriends(ulong steamID, List<ulong> friendSteamIDs)
        {
            // Like the other requests built and sent directly in this class, apart from
            // SendRequestMarkFriendRequestSeen, this returns silently when CanSendMessage refuses,
            // so callers get no error and no reply.
            if (!FApp.MetaConnection.CanSendMessage(true))
                return;

            RequestSyncSteamFriends request = new RequestSyncSteamFriends
            {
                PlayerSteamID = steamID,
                SteamIDs = friendSteamIDs
            };
            FApp.MetaConnection.SendMessageToServer(request);
        }

        #endregion
        #region // Friends List /////////////////////////////////////////////////////
        public void SendRequestCreateFriendRequestBySUID(ulong SUID)
        {
            if (!FApp.MetaConnection.CanSendMessage(true))
                return;

            RequestCreateFriendRequestByAccountSUID request = new RequestCreateFriendRequestByAccountSUID
            {
                AccountSUID = SUID
            };
            FApp.MetaConnection.SendMessageToServer(request);
        }

        public void SendRequestCreateFriendRequestByName(string name)
        {
            if (!FApp.MetaConnection.CanSendMessage(true))
                return;

            RequestCreateFriendRequestByName request = new RequestCreateFriendRequestByName
            {
                PlayerName = name
            };
            FApp.MetaConnection.SendMessageToServer(request);
        }

        public void SendRequestGetFriends()
        {
            if (!FApp.MetaConnection.CanSendMessage(true))
                return;

            RequestGetFriends request = new RequestGetFriends();
            FApp.MetaConnection.SendMessageToServer(request);
        }

        public void SendRequestGetFriendRequests()
        {
            if (!FApp.MetaConnection.CanSendMessage(true))
                return;

            RequestGetFriendRequests request = new RequestGetFriendRequests();
            FApp.MetaConnection.SendMessageToServer(request);
        }

        public void SendAcceptFriendRequest(ulong accountSUID)
        {
            if (!FApp.MetaConnection.CanSendMessage(true))
                return;

            RequestAcceptFriendRequest request = new RequestAcceptFriendRequest
            {
                AccountSUID = accountSUID
            };
            FApp.MetaConnection.SendMessageToServer(request);
        }

        internal void SendRequestAcceptFriendlyGame(Guid docID)
        {
            FriendlyGameManager.SendRequestAcceptFriendlyGame(docID);
        }

        public void SendDenyFriendRequest(ulong accountSUID)
        {
            if (!FApp.MetaConnection.CanSendMessage(true))
                return;

            RequestDenyFriendRequest request = new RequestDenyFriendRequest
            {
                AccountSUID = accountSUID
            };
            FApp.MetaConnection.SendMessageToServer(request);
        }

        public void SendRemoveFriend(ulong accountSUID)
        {
            if (!FApp.MetaConnection.CanSendMessage(true))
                return;

            RequestDeleteFriend request = new RequestDeleteFriend
            {
                AccountSUID = accountSUID
            };
            FApp.MetaConnection.SendMessageToServer(request);
        }

        public void SendRequestGetPlayerProfile(string playerName)
        {
            if (!FApp.MetaConnection.CanSendMessage(true))
                return;

            RequestGetPlayerProfile request = new RequestGetPlayerProfile();
            request.TargetPlayerName = playerName;
            FApp.MetaConnection.SendMessageToServer(request);
        }
        public void SendRequestGetPlayerProfile(ulong accountSUID)
        {
            if (!FApp.MetaConnection.CanSendMessage(true))
                return;

            RequestGetPlayerProfile request = new RequestGetPlayerProfile();
            request.TargetAccountSUID = accountSUID;
            FApp.MetaConnection.SendMessageToServer(request);
        }

        public void SendRequestMarkFriendRequestSeen(ulong accountSUID, ulong friendAccountSUID)
        {
            // Unlike the other direct senders, this one skips the CanSendMessage check and sends
            // unconditionally. It pairs with MarkFriendRequestSeen, which updates only the local
            // cache.
            RequestMarkFriendRequestSeen request = new RequestMarkFriendRequestSeen();
            request.RecipientAccountSUID = accountSUID;
            request.OriginatorAccountSUID = friendAccountSUID;
            FApp.MetaConnection.SendMessageToServer(request);
        }
        #endregion
        #region // Message Handlers /////////////////////////////////////////////////
        /// <summary>
        /// We can get this notification during certain Login / Quest / Store operations.
        /// If we lost connection during a complex operation, the response might be lost,
        /// but we may still have reward information to display, and tihs will attempt to catch that manner of things so
        /// the player isn't left confused about why their stuff just isn't being shown sometimes.
        /// </summary>
        /// <param name="msg"></param>
        private void Handle_PushPlayerSocialRewardAvailable(BotNetMessage msg)
        {
            // Adds only rewards whose RewardID isn't already queued. For example, queued {1,2}
            // plus pushed {2,3} leaves {1,2,3}. The check runs against the growing list, so a
            // reward repeated within one push is also added only once.
            var response = (PushPlayerSocialRewardAvailable)msg;

            // Add the notification list in
            for (int i = 0; i < response.Rewards.Count; i++)
            {
                if (SocialRewards.All(x => x.RewardID != response.Rewards[i].RewardID))
                    SocialRewards.Add(response.Rewards[i]);
            }

            // Raised after every push, even when nothing new was added.
            if (OnSocialRewardsChanged != null)
                OnSocialRewardsChanged();
        }

        private void Handle_ResponseGetPlayerProfile(BotNetMessage msg)
        {
            ResponseGetPlayerProfile response = (ResponseGetPlayerProfile)msg;
            // Only a Success status reaches subscribers; any other status is dropped here without
            // notifying anyone.
            if (response.Status == eGuildOperationStatus.Success)
            {
                if (OnPlayerProfileReceived != null)
                    OnPlayerProfileReceived(response.MemberDetail);
            }
        }

        private void Handle_ResponseSyncSteamFriends(BotNetMessage msg)
        {
            // Ignored entirely when Steam isn't ready, so no friends request follows in that case.
            // Otherwise the friends list is requested at the end whatever the sync status, so a
            // failed sync still loads friends.
            if (!IsSteamLoggedIn)
                return;

            // Cast with as, so a message of another type returns quietly instead of throwing.
            var response = (msg as ResponseSyncSteamFriends);
            if (response == null)
                return;

            // The avatar fetches here discard their results: the own-avatar callback is empty and
            // the per-friend return values are not used. No atlas for GetSocialAvatarName is
            // created in this handler.
            if(response.Status == eSteamSyncOperationStatus.Success)
            {
                // Set our own avatar
                FApp.SteamManager.SteamClient.Friends.GetAvatar(Facepunch.Steamworks.Friends.AvatarSize.Large, FApp.SteamManager.SteamClient.SteamId, DoNothing);

                // Trigger avatars for friends
                foreach(var steamFriend in response.SteamFriends)
                {
                    // Friends returned by the server but missing from the local Steamworks friend
                    // list are skipped.
                    var sfriend = FApp.SteamManager.SteamClient.Friends.All.FirstOrDefault(x => x.Id == steamFriend.PlatformAccountID);
                    if (sfriend == null)
                        continue;

                    sfriend.GetAvatar(Facepunch.Steamworks.Friends.AvatarSize.Large);
                }
            }

            // Get the missing data from the Steam sync
            FApp.SocialManager.SendRequestGetFriends();
        }

        /// <summary>
        /// Empty callback passed to GetAvatar when the image itself isn't needed.
        /// </summary>
        private void DoNothing(Facepunch.Steamworks.Image obj) { }
        #endregion

        public int GetSecondsLeftForDirectInvite(Guid docId)
        {
            return FriendlyGameManager.GetSecondsLeftForDirectInvite(docId);
        }

        public FriendlyGameInfo GetFriendlyGameWithGuestSUID(ulong accountSuid)
        {
            // Returns the first cached game with that guest, whoever hosts it;
            // OnHostDirectFriendlyGame checks the host itself.
            return FriendlyGameManager.FriendlyGames.Find(x => x.GuestSUID == accountSuid);
        }

        /// <summary>
        /// This checks to see if the player has any UI that they should be seen
        /// </summary>
        /// <returns></returns>
        public bool HasFriendlyGames()
        {
            FTangoSession session = FApp.MetaManager.GetSession();
            if (session == null || FApp.PlayerMeta == null)
                return false;

            // True if the player is guest or host of any cached friendly game. It is also false
            // when there is no session or no player meta.
            return FriendlyGameManager.FriendlyGames.Any(x => x.GuestSUID == session.AccountId || x.HostSUID == session.AccountId);
        }

        public FriendlyGameInfo GetHostedFriendlyGame()
        {
            FTangoSession session = FApp.MetaManager.GetSession();
            if (session == null || FApp.PlayerMeta == null)
                return null;

            return FriendlyGameManager.GetFriendlyGameHostedBy(session.AccountId);
        }

        public FriendlyGameInfo GetOldestFriendlyGameDirectInvite()
        {
            FTangoSession session = FApp.MetaManager.GetSession();
            if (session == null || FApp.PlayerMeta == null)
                return null;

            return FriendlyGameManager.GetOldestFriendlyGameInviteFor(session.AccountId);
        }

        public FriendlyGameInfo GetFriendlyGameByDocID(Guid docID)
        {
            return FriendlyGameManager.FriendlyGames.Find(fg => fg.DocID == docID);
        }

        /// <summary>
        /// Cancels only in the Matchmaking or HostingFriendlyGame states, the same pair
        /// IsMatchmaking tests. Nothing happens when ServerGameManager doesn't exist.
        /// </summary>
        private void CancelMatchmakingAndFriendlyGameHosting()
        {
            if (FApp.ServerGameManager == null)
                return;

            if (FApp.ServerGameManager.CurrentState == GameServerState.Matchmaking ||
                FApp.ServerGameManager.CurrentState == GameServerState.HostingFriendlyGame)
            {
                FApp.ServerGameManager.Cancel();
            }
        }

        internal List<FriendlyGameCachedInfo> GetGuildFriendlyGames()
        {
            // A nonzero GuildID selects guild games. An empty list, not null, is returned when the
            // game list doesn't exist.
            if (FriendlyGameManager.FriendlyGames != null)
                return FriendlyGameManager.FriendlyGames.Where(x => (x.GuildID != 0)).ToList();
            else
                return new List<FriendlyGameCachedInfo>();
        }

        internal bool CanHostGuildFriendlyGame()
        {
            return FriendlyGameManager.CanHostForGuild();
        }

        internal bool CanGuestFriendlyGame()
        {
            return FriendlyGameManager.CanGuestFriendlyGame();
        }

        internal bool CanHostDirectFriendlyGame()
        {
            return FriendlyGameManager.CanHostForDirect();
        }

        internal bool GuildFriendlyGameCooldownInEffect()
        {
            // Any positive remaining cooldown counts as in effect; zero or a negative value does
            // not.
            return FriendlyGameManager.GuildFriendlyGameCooldown() > 0;
        }

        internal int GuildFriendlyGameCooldownLeft()
        {
            return FriendlyGameManager.GuildFriendlyGameCooldown();
        }
        #region // FGR /////////////////////////////////////////////////////////////
        public void OnHostGuildFriendlyGame()
        {
            // Acts as a toggle: if the player already hosts a guild game, the press cancels it.
            // Otherwise the checks run in order (download, full deck, matchmaking, pending
            // invite), and the first failing one shows its dialog and stops.
            FriendlyGameCachedInfo myFG = GetGuildFriendlyGames().Find(x => x.HostSUID == FApp.MetaConnection.GetAccountId());
            if(myFG != null)
            {
                SendRequestCancelFriendlyGame(myFG.DocID);
                return;
            }

            // Cannot host guild FG while the asset downloader is downloading
            if (!FAssetBundleManager.IsFinishedDownloading)
            {
                ShowAssetDownloaderWarning();
                return;
            }

            if (!IsDeckFull())
            {
                ShowInvalidDeckWarning();
                return;
            }

            if (IsMatchmaking())
            {
                // The continuation runs only if the player confirms and the server game has
                // finished cancelling. It checks CanHostGuildFriendlyGame again at that later
                // time.
                ShowMatchmakingWarning(InternalStartHostingGuildFriendlyGame);
                return;
            }

            if(HasIncomingFGR())
            {
                ShowActiveFGRInviteWarning(InternalStartHostingGuildFriendlyGame);
                return;
            }

            // If every check passes but hosting isn't allowed, nothing is shown.
            if (CanHostGuildFriendlyGame())
                InternalStartHostingGuildFriendlyGame();
        }

        private void InternalStartHostingGuildFriendlyGame()
        {
            // Checked again here because this also runs as a delayed dialog continuation, after
            // state may have changed.
            if (CanHostGuildFriendlyGame())
            {
                SendRequestHostGuildFriendlyGame();
            }
        }

        public void OnHostDirectFriendlyGame(SocialPlayerData socialPlayerData)
        {
            // Also a toggle: if the target is already the guest of a game this player hosts, that
            // game is cancelled instead of a new one being hosted.
            FriendlyGameInfo fgInfo = this.GetFriendlyGameWithGuestSUID(socialPlayerData.AccountSUID);
            if(fgInfo != null && fgInfo.HostSUID == FApp.MetaConnection.GetAccountId())
            {
                FApp.SocialManager.SendRequestCancelFriendlyGame(fgInfo.DocID);
                return;
            }

            //This may not be needed anymore, but just to be safe
            var pfDirectPlay = TangoMeta.FMeta.PlayerFeatureManager.GetProtoPlayerFeature(TangoMeta.PlayerFeatures.DirectFriendlyGames);
            // levelReq stays 0 when the feature has no proto, so the level check then passes for
            // any non-negative level.
            int levelReq = 0;
            if (pfDirectPlay != null)
            {
                levelReq = FVisPlayerFeatureHelper.GetLockedLevel(pfDirectPlay);
            }

            if(!FAssetBundleManager.IsFinishedDownloading)
            {
                ShowAssetDownloaderWarning();
                return;
            }

            // After the download check, the checks on the target (level, then presence) run before
            // the local ones (deck, matchmaking). For example, with levelReq 10 and a friend at
            // level 9, the locked-level dialog shows and nothing is sent.
            if(socialPlayerData.Level < levelReq)
            {
                ShowPlayerIsTooLowLevel(socialPlayerData, levelReq);
                return;
            }

            // Any presence other than Online is rejected, and every such state gets the same
            // message.
            if(socialPlayerData.Presence != ePlayerPresence.PlayerPresence_Online)
            {
                ShowPlayerIsNotAvailable(socialPlayerData);
                return;
            }

            if (!IsDeckFull())
            {
                ShowInvalidDeckWarning();
                return;
            }

            if (IsMatchmaking())
            {
                // The target's id and name are captured now; the lambda runs only after the
                // matchmaking cancel completes.
                ShowMatchmakingWarning(() =>
                {
                    InternalStartHostingDirectFriendlyGame(socialPlayerData.AccountSUID, socialPlayerData.Name);
                });
                return;
            }

            if (HasIncomingFGR())
            {
                ShowActiveFGRInviteWarning(() =>
                {
                    InternalStartHostingDirectFriendlyGame(socialPlayerData.AccountSUID, socialPlayerData.Name);
                });
                return;
            }

            if (CanHostDirectFriendlyGame())
                InternalStartHostingDirectFriendlyGame(socialPlayerData.AccountSUID, socialPlayerData.Name);
        }

        /// <summary>
        /// Prefixes the target's name to the locked-until-level message formatted with levelReq.
        /// </summary>
        private void ShowPlayerIsTooLowLevel(SocialPlayerData socialPlayerData, int levelReq)
        {
            FApp.HUD.OpenOkDialog(FLoc.GetString("NotAvailable"), socialPlayerData.Name + ": " + FLoc.Format("PageBlade.FeatureLockedUntilLevel", levelReq));
        }

        private void ShowPlayerIsNotAvailable(SocialPlayerData socialPlayerData)
        {
            FApp.HUD.OpenOkDialog(FLoc.GetString("NotAvailable"), socialPlayerData.Name + ": " + FLoc.GetString("Presence.InGame"));
        }

        private void InternalStartHostingDirectFriendlyGame(ulong accountSUID, string name)
        {
            if(CanHostDirectFriendlyGame())
            {
                SendRequestHostDirectFriendlyGame(accountSUID, name);
            }
        }
        public void OnAcceptFriendlyGame(Guid friendlyGameDocID)
        {
            // Returns silently if the game is no longer cached. Unlike the host paths, there is no
            // pending-invite check here.
            FriendlyGameCachedInfo friendlyGameInfo = FriendlyGameManager.FriendlyGames.Find(x => x.DocID == friendlyGameDocID);

            if (friendlyGameInfo == null)
                return;

            if(!FAssetBundleManager.IsFinishedDownloading)
            {
                ShowAssetDownloaderWarning();
                return;
            }

            if (!IsDeckFull())
            {
                ShowInvalidDeckWarning();
                return;
            }

            if (IsMatchmaking())
            {
                ShowMatchmakingWarning(() =>
                {
                    InternalAcceptFriendlyGame(friendlyGameDocID);
                });
                return;
            }

            if (CanGuestFriendlyGame())
                InternalAcceptFriendlyGame(friendlyGameDocID);
        }

        private void InternalAcceptFriendlyGame(Guid docID)
        {
            if (CanGuestFriendlyGame())
            {
                // The cached request is expired locally first, then the accept request is sent.
                FriendlyGameManager.ExpireFriendlyGameRequest(docID);
                SendRequestAcceptFriendlyGame(docID);
            }
        }

        private void ShowAssetDownloaderWarning()
        {
            FApp.HUD.OpenOkDialog(FLoc.GetString("BackgroundDownload.StillDownloading.Title"), FLoc.GetString("BackgroundDownload.StillDownloading.Details"));
        }

        /// <summary>
        /// False when there is no player meta or no current deck, so those cases block hosting and
        /// accepting with the invalid-deck dialog.
        /// </summary>
        private bool IsDeckFull()
        {
            bool isDeckFull = false;
            if (FApp.PlayerMeta != null)
            {
                FSimDeck deck = FApp.PlayerMeta.GetCurrentSimDeck();
                if (deck != null && deck.GetIsDeckFull())
                    isDeckFull = true;
            }

            return isDeckFull;
        }

        private void ShowInvalidDeckWarning()
        {
            FApp.HUD.OpenOkDialog(FLoc.GetString("PlayDeck.InvalidDeck.Title"), FLoc.GetString("PlayDeck.InvalidDeck.Body"));
        }

        private bool IsMatchmaking()
        {
            if (FApp.ServerGameManager == null)
                return false;

            // Hosting a friendly game counts as matchmaking here, which is why
            // ShowMatchmakingWarning chooses between two sets of texts.
            if (FApp.ServerGameManager.CurrentState != GameServerState.Matchmaking && FApp.ServerGameManager.CurrentState != GameServerState.HostingFriendlyGame)
                return false;

            return true;
        }

        private void ShowMatchmakingWarning(Action okAction)
        {
            string titleLoc = "Matchmaking.Error.Leave.Title";
            string descLoc = "Matchmaking.Error.Leave.Desc";
            // The text keys switch to the friendly-game variants when the current state is
            // HostingFriendlyGame.
            if (FApp.ServerGameManager.CurrentState == GameServerState.HostingFriendlyGame)
            {
                titleLoc = "FriendlyGame.Error.Leave.Title";
                descLoc = "FriendlyGame.Error.Leave.Desc";
            }
            FApp.HUD.OpenYesNoDialog(FLoc.GetString(titleLoc),
                                            FLoc.GetString(descLoc),
                                            FLoc.GetString("YesButton"), 
                                            () => {
                                                // Yes cancels the current server game and defers
                                                // okAction until CancelCompleteEvent fires. The
                                                // handler removes itself after running, so okAction
                                                // fires once for this dialog. It is declared as null
                                                // first so the lambda can refer to itself. No does
                                                // nothing.
                                                FApp.ServerGameManager.Cancel();
                                                Action cancelAction = null;
                                                cancelAction = () =>
                                                {
                                                    okAction();
                                                    FApp.ServerGameManager.CancelCompleteEvent -= cancelAction;
                                                };
                                                FApp.ServerGameManager.CancelCompleteEvent += cancelAction;
                                            }, 
                                            FLoc.GetString("NoButton"),
                                            null);
        }

        private bool HasIncomingFGR()
        {
            // Any invite addressed to the player counts as pending; the oldest one is looked up
            // only to test that one exists.
            return FriendlyGameManager.GetOldestFriendlyGameInviteFor(FApp.MetaConnection.GetAccountId()) != null;
        }

        private void ShowActiveFGRInviteWarning(Action okAction)
        {
            string titleLoc = "Guild.RequestHostFriendlyGame";
            FriendlyGameInfo fgInfo = FriendlyGameManager.GetOldestFriendlyGameInviteFor(FApp.MetaConnection.GetAccountId());
            // The text names the host of the oldest pending invite. Confirming cancels every game
            // the player is guest of, not just that one, before okAction runs.
            string desc = string.Format("{0} {1}", FLoc.GetString("Guild.RequestCancelFriendlyGame"), FLoc.Format("Social.FriendlyGameRequest.GuestDirect", fgInfo.HostSocialName));
            FApp.HUD.OpenYesNoDialog(FLoc.GetString(titleLoc),  
                                            desc,
                                            FLoc.GetString("YesButton"),
                                            () =>
                                            {
                                                CancelAllFriendlyGamesPlayerIsGuestFor();
                                                okAction();
                                            },
                                            FLoc.GetString("NoButton"),
                                            null);
        }

        public void CancelAllFriendlyGamesPlayerIsGuestFor()
        {
            ulong myAccountID = FApp.MetaConnection.GetAccountId();
            // Sends one cancel request per cached game in which the local account is the guest;
            // games it hosts are left alone.
            foreach (FriendlyGameCachedInfo fg in FriendlyGameManager.FriendlyGames.Where(x => x.GuestSUID == myAccountID))
            {
                SendRequestCancelFriendlyGame(fg.DocID);
            }
        }
        #endregion
    }
}
