/*
 * Keeps the client's copy of the friends list, pending incoming friend requests, the friend limit
 * and the two block flags, and updates them from server messages. The owner calls Init to fill a
 * table that maps each message type to a private handler, then passes every incoming BotNetMessage
 * to OnBotNetMessage, which runs the matching handler. Handlers replace or edit the shared lists,
 * open HUD dialogs or toasts, and then raise events so listeners can redraw. The Send methods only
 * build requests from the current flags; the flags change later, when the matching response
 * handler runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Social;
using NetworkProtocols;
using UnityEngine;

namespace Assets.Scripts
{
    public class FFriendsManager
    {
        /// <summary>
        /// Raised after the friends list, the request list or a stored friend's fields change. The
        /// two global block-flag responses update their properties without raising it.
        /// </summary>
        protected event Action OnFriendsDataChanged;
        protected event Action<FriendItem> OnFriendAdded;
        protected event Action<FriendPresenceChanged> OnFriendPresenceChanged;
        /// <summary>
        /// Raised once per create-friend-request response, whatever its status, after any dialog
        /// for that status has been opened.
        /// </summary>
        protected event Action<eCreateFriendRequestStatus, string> OnResponseCreateFriendRequest;

        /// <summary>
        /// Replaced as a whole by ResponseGetFriendRequests and edited in place by the accept, deny
        /// and received handlers. A listener that keeps the old list reference will not see a later
        /// replacement.
        /// </summary>
        public List<FriendRequestItem> FriendRequests = new();
        public List<FriendItem> Friends = new();
        /// <summary>
        /// Stays 0 until the first ResponseGetFriendRequests arrives, so friend-limit dialogs shown
        /// before then display 0.
        /// </summary>
        public int FriendLimit { get; private set; }
        
        /// <summary>
        /// Keyed by the exact runtime type. A subclass of a registered message type finds no entry
        /// and is not handled.
        /// </summary>
        private readonly Dictionary<Type, Action<BotNetMessage>> mMessageHandlers = new();
        /// <summary>
        /// Holds the last value the server reported. The toggle sends ask for the opposite, and the
        /// value only changes when the matching response arrives.
        /// </summary>
        public bool IsBlockingFriendRequests { get; set; }
        public bool IsBlockingFriendlyGames { get; set; }

        /// <summary>
        /// Must run before OnBotNetMessage, or every message is reported as unhandled. Clearing
        /// first lets Init run again, because Dictionary.Add throws when a key is already present.
        /// </summary>
        public void Init()
        {
            mMessageHandlers.Clear();
            mMessageHandlers.Add(typeof(ResponseCreateFriendRequestByName), Handle_ResponseCreateFriendRequestByName);
            mMessageHandlers.Add(typeof(ResponseCreateFriendRequestByAccountSUID), Handle_ResponseCreateFriendRequestByAccountSUID);
            mMessageHandlers.Add(typeof(ResponseGetFriends), Handle_ResponseGetFriends);
            mMessageHandlers.Add(typeof(ResponseGetFriendRequests), Handle_ResponseGetFriendRequests);
            mMessageHandlers.Add(typeof(ResponseAcceptFriendRequest), Handle_ResponseAcceptFriendRequest);
            mMessageHandlers.Add(typeof(ResponseDenyFriendRequest), Handle_ResponseDenyFriendRequest);
            mMessageHandlers.Add(typeof(FriendPresenceChanged), Handle_FriendPresenceChanged);
            mMessageHandlers.Add(typeof(PushFriendUpdate), Handle_PushFriendUpdate);
            mMessageHandlers.Add(typeof(FriendRequestReceived), Handle_FriendRequestReceived);
            mMessageHandlers.Add(typeof(ResponseDeleteFriend), Handle_ResponseDeleteFriend);
            mMessageHandlers.Add(typeof(FriendRemoved), Handle_FriendRemoved);
            mMessageHandlers.Add(typeof(PushFriendNotifications), Handle_PushFriendNotifications);
            mMessageHandlers.Add(typeof(ResponseSetIsBlockingNewFriendRequests), Handle_ResponseSetIsBlockingNewFriendRequests);
            mMessageHandlers.Add(typeof(ResponseSetIsBlockingFriendlyGames), Handle_ResponseSetIsBlockingFriendlyGames);
            mMessageHandlers.Add(typeof(ResponseSetIsBlockingFriendlyGamesForFriend), Handle_ResponseSetIsBlockingFriendlyGamesForFriend);
        }

        /// <summary>
        /// Removing before adding means a callback registered twice is still invoked only once per
        /// event. The other Add methods below follow the same pattern.
        /// </summary>
        public void AddOnResponseCreateFriendRequest(Action<eCreateFriendRequestStatus, string> action)
        {
            OnResponseCreateFriendRequest -= action;
            OnResponseCreateFriendRequest += action;
        }

        public void RemoveOnResponseCreateFriendRequest(Action<eCreateFriendRequestStatus, string> action)
        {
            OnResponseCreateFriendRequest -= action;
        }

        internal void AddOnFriendPresenceChanged(Action<FriendPresenceChanged> action)
        {
            OnFriendPresenceChanged -= action;
            OnFriendPresenceChanged += action;
        }

        internal void RemoveOnFriendPresenceChanged(Action<FriendPresenceChanged> action)
        {
            OnFriendPresenceChanged -= action;
        }

        /// <summary>
        /// Returns true when this manager has a handler for the message's type and false otherwise,
        /// so the caller can route unhandled messages elsewhere. The handler runs synchronously
        /// before the method returns.
        /// </summary>
        public bool OnBotNetMessage(BotNetMessage message)
        {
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

        public void AddOnFriendsDataChanged(Action action)
        {
            OnFriendsDataChanged -= action;
            OnFriendsDataChanged += action;
        }

        public void RemoveOnFriendsDataChanged(Action action)
        {
            OnFriendsDataChanged -= action;
        }

        public void AddOnFriendAdded(Action<FriendItem> action)
        {
            OnFriendAdded -= action;
            OnFriendAdded += action;
        }

        /// <summary>
        /// Asks the server to flip the current flag. IsBlockingFriendRequests itself is updated
        /// only by Handle_ResponseSetIsBlockingNewFriendRequests. If CanSendMessage refuses,
        /// nothing is sent and no state changes.
        /// </summary>
        internal void SendToggleBlockNewFriendRequests()
        {
            if (!FApp.MetaConnection.CanSendMessage(true))
            {
                return;
            }

            RequestSetIsBlockingNewFriendRequests theRequest = new()
            {
                IsBlockingNewRequests = !IsBlockingFriendRequests
            };

            FApp.MetaConnection.SendMessageToServer(theRequest);
        }

        /// <summary>
        /// Unlike the global toggles, this one sends the caller's explicit value for a single
        /// friend. The stored friend changes only when
        /// Handle_ResponseSetIsBlockingFriendlyGamesForFriend runs.
        /// </summary>
        internal void SendToggleBlockFriendlyGamesForFriend(ulong accountSUID, bool shouldBlockFriendlyGames)
        {
            if (!FApp.MetaConnection.CanSendMessage(true))
            {
                return;
            }

            RequestSetIsBlockingFriendlyGamesForFriend theRequest = new()
            {
                FriendAccountSUID = accountSUID,
                IsBlockingFriendlyGames = shouldBlockFriendlyGames
            };

            FApp.MetaConnection.SendMessageToServer(theRequest);
        }

        /// <summary>
        /// Sends the negation of the current IsBlockingFriendlyGames flag. The local flag changes
        /// only once the server response arrives.
        /// </summary>
        internal void SendToggleBlockFriendlyGames()
        {
            if (!FApp.MetaConnection.CanSendMessage(true))
            {
                return;
            }

            RequestSetIsBlockingFriendlyGames theRequest = new()
            {
                IsBlockingFriendlyGames = !IsBlockingFriendlyGames
            };

            FApp.MetaConnection.SendMessageToServer(theRequest);
        }
        #region Handler Methods

        /// <summary>
        /// The by-name and by-account response variants both carry Status and PlayerName, so both
        /// lead into the same shared handler.
        /// </summary>
        private void Handle_ResponseCreateFriendRequestByName(BotNetMessage msg)
        {
            if (msg is not ResponseCreateFriendRequestByName theResponse)
            {
                return;
            }

            HandleCreateFriendRequestResponse(theResponse.Status, theResponse.PlayerName);
        }

        private void Handle_ResponseCreateFriendRequestByAccountSUID(BotNetMessage msg)
        {
            if (msg is not ResponseCreateFriendRequestByAccountSUID theResponse)
            {
                return;
            }

            HandleCreateFriendRequestResponse(theResponse.Status, theResponse.PlayerName);
        }

        /// <summary>
        /// Chooses the feedback from the status. Success plays a sound, shows a confirmation and
        /// raises OnFriendsDataChanged. The limit statuses show the friend-limit dialog. Any other
        /// status opens the generic error page. Every path then notifies the create-request
        /// listeners.
        /// </summary>
        private void HandleCreateFriendRequestResponse(eCreateFriendRequestStatus status, string playerName)
        {
            if (status == eCreateFriendRequestStatus.CreateFriendRequestStatus_Success)
            {
                FApp.SoundManager.PlaySoundSet("UISuccess");

                // The body key is built from the enum name. For example, Success gives
                // "Friends.CreateFriend.CreateFriendRequestStatus_Success", formatted with the
                // target player's name.
                FApp.HUD.OpenOkDialog(
                    FLoc.GetString("Friends.CreateFriend.RequestSent"),
                    FLoc.Format("Friends.CreateFriend." + status, playerName));

                if (OnFriendsDataChanged != null)
                {
                    OnFriendsDataChanged();
                }
            }
            else if (status == eCreateFriendRequestStatus.CreateFriendRequestStatus_OriginatorOverFriendLimit)
            {
                // When the local player is over the limit, the dialog names the local player,
                // falling back to an empty name if no player meta is loaded.
                if (FApp.PlayerMeta != null)
                {
                    FApp.HUD.OpenOkDialog(
                        FLoc.GetString("Social.FriendLimitReached.Title"),
                        FLoc.Format("Social.FriendLimitReached.Body", FApp.PlayerMeta.UserFriendlyName, FriendLimit));
                }
                else
                {
                    FApp.HUD.OpenOkDialog(
                        FLoc.GetString("Social.FriendLimitReached.Title"),
                        FLoc.Format("Social.FriendLimitReached.Body", string.Empty, FriendLimit));
                }
            }
            else if (status == eCreateFriendRequestStatus.CreateFriendRequestStatus_RecipientOverFriendLimit)
            {
                // When the recipient is over the limit, the dialog names the player the request
                // was sent to.
                FApp.HUD.OpenOkDialog(
                    FLoc.GetString("Social.FriendLimitReached.Title"),
                    FLoc.Format("Social.FriendLimitReached.Body", playerName, FriendLimit));
            }
            else
            {
                // Other statuses reuse the same key pattern, "Friends.CreateFriend." plus the enum
                // name, but show it on the generic error page instead of a dialog.
                FApp.HUD.PageGenericError.TurnOnError(FLoc.Format("Friends.CreateFriend." + status, playerName));
            }

            if (OnResponseCreateFriendRequest != null)
            {
                OnResponseCreateFriendRequest(status, playerName);
            }
        }

        private void Handle_ResponseGetFriends(BotNetMessage msg)
        {
            if (msg is not ResponseGetFriends theResponse)
            {
                return;
            }

            // The whole list reference is swapped for the server's list instead of being merged
            // into the old one.
            Friends = theResponse.Friends;

            if (OnFriendsDataChanged != null)
            {
                OnFriendsDataChanged();
            }
        }

        private void Handle_ResponseGetFriendRequests(BotNetMessage msg)
        {
            if (msg is not ResponseGetFriendRequests theResponse)
            {
                return;
            }

            // One response refreshes both global block flags, the request list and the friend
            // limit together.
            IsBlockingFriendRequests = theResponse.IsBlockingNewRequests;
            IsBlockingFriendlyGames = theResponse.IsBlockingFriendlyGames;
            FriendRequests = theResponse.FriendRequests;
            FriendLimit = theResponse.FriendLimit;

            if (OnFriendsDataChanged != null)
            {
                OnFriendsDataChanged();
            }
        }

        /// <summary>
        /// Shows a friend-limit dialog for the two over-limit failures. After that, the matching
        /// request is removed unless the status is the enum's default value.
        /// </summary>
        private void Handle_ResponseAcceptFriendRequest(BotNetMessage msg)
        {
            if (msg is not ResponseAcceptFriendRequest response)
            {
                return;
            }
            
            // When the accepting side (the local player) is full, the dialog uses the local
            // player's display name, or an empty name if no player meta is loaded.
            if (response.Status == eFriendRequestActionStatus.Failure_RecipientOverFriendLimit)
            {
                if (FApp.PlayerMeta != null)
                {
                    FApp.HUD.OpenOkDialog(
                        FLoc.GetString("Social.FriendLimitReached.Title"),
                        FLoc.Format("Social.FriendLimitReached.Body", FApp.PlayerMeta.UserFriendlyName, FriendLimit));
                }
                else
                {
                    FApp.HUD.OpenOkDialog(
                        FLoc.GetString("Social.FriendLimitReached.Title"),
                        FLoc.Format("Social.FriendLimitReached.Body", string.Empty, FriendLimit));
                }
            }
            else if (response.Status == eFriendRequestActionStatus.Failure_OriginatorOverFriendLimit)
            {
                // When the other player is full, their name is taken from the still-pending
                // request entry. If no request with that account is found, an empty name is used.
                FriendRequestItem theFriendRequest = FriendRequests.Find(x => x.AccountSUID == response.AccountSUID);
                
                if (theFriendRequest != null)
                {
                    FApp.HUD.OpenOkDialog(
                        FLoc.GetString("Social.FriendLimitReached.Title"),
                        FLoc.Format("Social.FriendLimitReached.Body", theFriendRequest.PlayerName, FriendLimit));
                }
                else
                {
                    FApp.HUD.OpenOkDialog(
                        FLoc.GetString("Social.FriendLimitReached.Title"),
                        FLoc.Format("Social.FriendLimitReached.Body", string.Empty, FriendLimit));
                }
            }

            // A status equal to the enum's default value leaves the request list untouched. Any
            // other status, including both failures above, drops the request from the list.
            if (response.Status == default(eFriendRequestActionStatus))
            {
                return;
            }

            // Only the first entry with this AccountSUID is removed, and the event fires only if
            // an entry was actually found.
            FriendRequestItem theFriendRequestToDelete = FriendRequests.FirstOrDefault(x => x.AccountSUID == response.AccountSUID);

            if (theFriendRequestToDelete != null)
            {
                FriendRequests.Remove(theFriendRequestToDelete);

                if (OnFriendsDataChanged != null)
                {
                    OnFriendsDataChanged();
                }
            }
        }

        private void Handle_ResponseDenyFriendRequest(BotNetMessage msg)
        {
            if (msg is not ResponseDenyFriendRequest response)
            {
                return;
            }

            // A denial removes the pending request only when the server reports Success. Any other
            // status keeps it listed.
            if (response.Status != eFriendRequestActionStatus.Success)
            {
                return;
            }

            FriendRequestItem theFriendRequestToDelete = FriendRequests.FirstOrDefault(x => x.AccountSUID == response.AccountSUID);
            if (theFriendRequestToDelete != null)
            {
                FriendRequests.Remove(theFriendRequestToDelete);

                if (OnFriendsDataChanged != null)
                {
                    OnFriendsDataChanged();
                }
            }
        }

        private void Handle_FriendPresenceChanged(BotNetMessage msg)
        {
            FriendPresenceChanged push = (FriendPresenceChanged)msg;
            if (push == null)
            {
                return;
            }

            if (Friends == null)
            {
                return;
            }

            // Presence changes for accounts not in Friends are ignored, and no event fires for
            // them.
            FriendItem theFriendToUpdate = Friends.FirstOrDefault(x => x.AccountSUID == push.AccountSUID);
            // The toast gets the friend's previous presence before it is overwritten, so it can
            // compare the old and new states.
            if (theFriendToUpdate != null)
            {
                // An auto-added Steam friend is skipped unless Steam is the active platform, and
                // the same applies to Facebook. For such friends, neither the stored presence nor
                // any event changes.
                if ((theFriendToUpdate.IsSteamAutoAddFriend && FApp.SocialManager.ActivePlatform != FSocialManager.eSocialPlatform.Steam)
                    || (theFriendToUpdate.IsFacebookAutoAddFriend && FApp.SocialManager.ActivePlatform != FSocialManager.eSocialPlatform.Facebook))
                {
                    //A friend that shouldn't be friends on this platform, or vice a versa. Just ignore.
                    return;
                }

                //Login Presence Notification
                FApp.ToastManager.HandlePresenceChange(push.AccountSUID, theFriendToUpdate.Presence, push.Presence);
                
                //Update friend's presence
                theFriendToUpdate.Presence = push.Presence;

                //If friend is logging off, set last logout time to now.
                if (push.Presence == ePlayerPresence.PlayerPresence_Offline)
                {
                    // The client stamps its own current UTC time here, because the push carries
                    // only the new presence.
                    theFriendToUpdate.LastLogout = DateTime.UtcNow;
                }

                if (OnFriendsDataChanged != null)
                {
                    OnFriendsDataChanged();
                }

                // Listeners get the original push message, after OnFriendsDataChanged has already
                // fired.
                if (OnFriendPresenceChanged != null)
                {
                    OnFriendPresenceChanged(push);
                }
            }
        }

        private void Handle_PushFriendUpdate(BotNetMessage msg)
        {
            PushFriendUpdate push = (PushFriendUpdate)msg;
            if (push == null)
            {
                return;
            }

            if (Friends == null)
            {
                return;
            }

            // Inserts or updates a friend keyed by AccountSUID. Unlike the presence handler, no
            // platform filter is applied here.
            FriendItem theFriendToUpdate = Friends.FirstOrDefault(x => x.AccountSUID == push.UpdatedFriendItem.AccountSUID);

            if (theFriendToUpdate != null)
            {
                // The existing object is updated field by field, so any references other code
                // holds to this FriendItem see the new values.
                theFriendToUpdate.FacebookID = push.UpdatedFriendItem.FacebookID;
                theFriendToUpdate.PlayerName = push.UpdatedFriendItem.PlayerName;
                theFriendToUpdate.Level = push.UpdatedFriendItem.Level;
                theFriendToUpdate.GuildName = push.UpdatedFriendItem.GuildName;
                theFriendToUpdate.GuildTag = push.UpdatedFriendItem.GuildTag;
                theFriendToUpdate.AvatarDBID = push.UpdatedFriendItem.AvatarDBID;
                theFriendToUpdate.RankedScore = push.UpdatedFriendItem.RankedScore;
                theFriendToUpdate.Presence = push.UpdatedFriendItem.Presence;
                theFriendToUpdate.IsFacebookAutoAddFriend = push.UpdatedFriendItem.IsFacebookAutoAddFriend;
                theFriendToUpdate.IsSteamAutoAddFriend = push.UpdatedFriendItem.IsSteamAutoAddFriend;
                theFriendToUpdate.FriendlyGamesBlocked = push.UpdatedFriendItem.FriendlyGamesBlocked;
                theFriendToUpdate.LastLogout = push.UpdatedFriendItem.LastLogout;
            }
            else
            {
                // A new friend is stored as a field-by-field copy, so the list does not hold the
                // push message's own FriendItem.
                FriendItem theNewFriend = new()
                {
                    AccountSUID = push.UpdatedFriendItem.AccountSUID,
                    FacebookID = push.UpdatedFriendItem.FacebookID,
                    PlayerName = push.UpdatedFriendItem.PlayerName,
                    Level = push.UpdatedFriendItem.Level,
                    GuildName = push.UpdatedFriendItem.GuildName,
                    GuildTag = push.UpdatedFriendItem.GuildTag,
                    AvatarDBID = push.UpdatedFriendItem.AvatarDBID,
                    RankedScore = push.UpdatedFriendItem.RankedScore,
                    Presence = push.UpdatedFriendItem.Presence,
                    IsFacebookAutoAddFriend = push.UpdatedFriendItem.IsFacebookAutoAddFriend,
                    IsSteamAutoAddFriend = push.UpdatedFriendItem.IsSteamAutoAddFriend,
                    FriendlyGamesBlocked = push.UpdatedFriendItem.FriendlyGamesBlocked,
                    LastLogout = push.UpdatedFriendItem.LastLogout
                };
                Friends.Add(theNewFriend);

                if (OnFriendAdded != null)
                {
                    // Listeners receive the push's item, not the copy that was just added to
                    // Friends.
                    OnFriendAdded(push.UpdatedFriendItem);
                }
            }

            if (OnFriendsDataChanged != null)
            {
                OnFriendsDataChanged();
            }

            // A presence event is built from the pushed item for both the update and insert cases,
            // so presence listeners also learn about friends who were just added.
            if (OnFriendPresenceChanged != null)
            {
                OnFriendPresenceChanged(new FriendPresenceChanged
                {
                    AccountSUID = push.UpdatedFriendItem.AccountSUID,
                    Presence = push.UpdatedFriendItem.Presence
                });
            }
        }

        private void Handle_FriendRequestReceived(BotNetMessage msg)
        {
            FriendRequestReceived push = (FriendRequestReceived) msg;
            if (push == null)
            {
                return;
            }
            
            // The incoming request is appended as a new entry built from the push's originator
            // fields.
            FriendRequests.Add
                (new FriendRequestItem()
                {
                    AccountSUID = push.OriginatorAccountSUID, 
                    PlayerName = push.OriginatorName, 
                    Level = push.Level, 
                    GuildTag = push.GuildTag, 
                    GuildName = push.GuildName,
                    AvatarDBID = push.AvatarDBID,
                    RankedScore = push.RankedScore
                });

            if (OnFriendsDataChanged != null)
            {
                OnFriendsDataChanged();
            }
        }

        private void Handle_ResponseDeleteFriend(BotNetMessage msg)
        {
            ResponseDeleteFriend response = (ResponseDeleteFriend)msg;
            if (response == null)
            {
                return;
            }

            // Removes the friend only when the server confirms the local delete succeeded. Any
            // other status leaves Friends as it is.
            if (response.Status != eDeleteFriendStatus.DeleteFriendStatus_Success)
            {
                return;
            }

            FriendItem theFriendToDelete = Friends.FirstOrDefault(x => x.AccountSUID == response.AccountSUID);
            if (theFriendToDelete != null)
            {
                Friends.Remove(theFriendToDelete);

                if (OnFriendsDataChanged != null)
                {
                    OnFriendsDataChanged();
                }
            }
        }
        
        private void Handle_FriendRemoved(BotNetMessage msg)
        {
            FriendRemoved response = (FriendRemoved)msg;
            if (response == null)
            {
                return;
            }
            
            // Server-initiated removal, keyed by FriendAccountSUID rather than AccountSUID. The
            // event fires only if the friend was actually in the list.
            FriendItem theFriendToDelete = Friends.FirstOrDefault(x => x.AccountSUID == response.FriendAccountSUID);
            if (theFriendToDelete != null)
            {
                Friends.Remove(theFriendToDelete);

                if (OnFriendsDataChanged != null)
                {
                    OnFriendsDataChanged();
                }
            }
        }
        
        private void Handle_PushFriendNotifications(BotNetMessage msg)
        {
            PushFriendNotifications push = (PushFriendNotifications)msg;
            if (push == null)
            {
                return;
            }

            // Each notification is checked on its own. The loop only reads Friends and changes no
            // stored state or events.
            foreach (FriendNotification notif in push.FriendNotifications)
            {
                // Only rare card notifications are shown
                if (notif is not RareCardNotification)
                {
                    continue;
                }

                // Notifications from accounts that are not in the friends list are dropped.
                FriendItem theFriend = Friends.FirstOrDefault(x => x.AccountSUID == notif.AccountID);

                if (theFriend != null)
                {
                    // Uses the same platform filter as the presence handler, so rare-card toasts
                    // are not shown for auto-added friends from another platform.
                    if ((theFriend.IsSteamAutoAddFriend && FApp.SocialManager.ActivePlatform != FSocialManager.eSocialPlatform.Steam)
                        || (theFriend.IsFacebookAutoAddFriend && FApp.SocialManager.ActivePlatform != FSocialManager.eSocialPlatform.Facebook))
                    {
                        //A friend that shouldn't be friends on this platform, or vice a versa. Just ignore.
                        continue;
                    }

                    FApp.ToastManager.HandleRareCardNotification(notif);
                }
            }
        }

        private void Handle_ResponseSetIsBlockingNewFriendRequests(BotNetMessage msg)
        {
            ResponseSetIsBlockingNewFriendRequests response = (ResponseSetIsBlockingNewFriendRequests) msg;
            if (response == null)
            {
                return;
            }

            // Takes the server's value as the truth. OnFriendsDataChanged is not raised for this
            // change.
            IsBlockingFriendRequests = response.IsBlockingNewRequests;
        }

        private void Handle_ResponseSetIsBlockingFriendlyGames(BotNetMessage msg)
        {
            ResponseSetIsBlockingFriendlyGames response = (ResponseSetIsBlockingFriendlyGames) msg;
            if (response == null)
            {
                return;
            }

            // Like the new-requests flag, this global flag is updated without raising
            // OnFriendsDataChanged.
            IsBlockingFriendlyGames = response.IsBlockingFriendlyGames;
        }

        private void Handle_ResponseSetIsBlockingFriendlyGamesForFriend(BotNetMessage msg)
        {
            ResponseSetIsBlockingFriendlyGamesForFriend response = (ResponseSetIsBlockingFriendlyGamesForFriend) msg;
            if (response == null)
            {
                return;
            }

            // Unlike the global flags, the per-friend block is stored on the FriendItem, and
            // listeners are notified if that friend is found.
            FriendItem theFriend = Friends.FirstOrDefault(x => x.AccountSUID == response.FriendAccountSUID);

            if (theFriend != null)
            {
                theFriend.FriendlyGamesBlocked = response.IsBlockingFriendlyGames;

                if (OnFriendsDataChanged != null)
                {
                    OnFriendsDataChanged();
                }
            }
        }

        #endregion

    }
}
