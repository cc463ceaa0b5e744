/*
 * Connects the Facebook SDK sign-in to the game account on the meta server. Init registers the
 * handler for ResponseConnectFacebookAccount and starts the SDK, so OnBotNetMessage handles
 * nothing until Init has run. A login goes from LoginAndSyncSpitfire to HandleLoginResult, which
 * sends the Facebook ID to the server. Only the server's Success reply in
 * Handle_ResponseConnectFacebookAccount sets FacebookID and asks the social manager for friends
 * again. DisconnectAndSync sends ID 0 and clears the local state. Listeners subscribe through the
 * two Add methods and read the properties when an event fires.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Social;
using Facebook.Unity;
using NetworkProtocols;

namespace Assets.Scripts.Facebook
{
    /// <summary>
    /// Wraps the Facebook SDK: signs the player in and out, connects the Facebook account to the
    /// game account on the server (RequestConnectFacebookAccount), and keeps the player's Facebook
    /// ID and the friends known on Facebook.
    /// </summary>
    public class FFacebookManager
    {
        /// <summary>
        /// Both events carry no arguments, and listeners read the state afterwards.
        /// </summary>
        protected event Action OnFacebookDataChanged;
        protected event Action OnFriendsDataChanged;

        public List<PlatformFriend> Friends = new List<PlatformFriend>();

        /// <summary>
        /// Keyed on the message's exact runtime type, so only the response type added in Init is
        /// matched.
        /// </summary>
        private readonly Dictionary<Type, Action<BotNetMessage>> mMessageHandlers = new Dictionary<Type, Action<BotNetMessage>>();

        public bool IsLoggedIn
        {
            // FB.IsLoggedIn is read only after the SDK reports that it is initialized, so this is
            // false until FB.Init has finished.
            get { return FB.IsInitialized && FB.IsLoggedIn; }
        }

        /// <summary>
        /// 0 while no Facebook account is connected to the game account.
        /// </summary>
        public ulong FacebookID { get; private set; }

        public string FacebookName { get; private set; }

        public void Init()
        {
            // Clearing first lets Init run again without Dictionary.Add throwing on a duplicate
            // key.
            mMessageHandlers.Clear();
            mMessageHandlers.Add(typeof(ResponseConnectFacebookAccount), Handle_ResponseConnectFacebookAccount);

            if (!FB.IsInitialized)
            {
                // The SDK calls RaiseFacebookDataChanged once it is ready. If the SDK is already
                // initialized, no event is raised here.
                FB.Init(RaiseFacebookDataChanged);
            }
        }

        /// <summary>
        /// Returns false for any message type that has no handler.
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

        public void AddOnFacebookDataChanged(Action action)
        {
            // Removing before adding leaves a delegate subscribed once, however often it is added.
            // Removing one that is not subscribed does nothing.
            OnFacebookDataChanged -= action;
            OnFacebookDataChanged += action;
        }

        public void AddOnFriendsDataChanged(Action action)
        {
            OnFriendsDataChanged -= action;
            OnFriendsDataChanged += action;
        }

        /// <summary>
        /// A new game friend with a Facebook account is also a Facebook friend.
        /// </summary>
        public void OnFriendAdded(FriendItem friend)
        {
            // ID 0 means the friend has no Facebook account. A friend already listed is skipped
            // without raising the event.
            if (friend.FacebookID == 0 || Friends.Exists(x => x.PlatformID == friend.FacebookID))
            {
                return;
            }

            Friends.Add(new PlatformFriend { PlatformID = friend.FacebookID, PlatformName = friend.PlayerName });
            RaiseFriendsDataChanged();
        }

        /// <summary>
        /// Signs in to Facebook; once signed in, the account is connected to the game account.
        /// </summary>
        public void LoginAndSyncSpitfire()
        {
            // The result comes back later in HandleLoginResult.
            FB.LogInWithReadPermissions(new List<string> { "public_profile", "user_friends" }, HandleLoginResult);
        }

        public void DisconnectAndSync()
        {
            FB.LogOut();
            // Local state below is cleared even when SendConnectFacebookAccount drops the request
            // because the connection cannot send.
            SendConnectFacebookAccount(0);
            FacebookID = 0;
            FacebookName = string.Empty;
            Friends.Clear();
            RaiseFacebookDataChanged();
            RaiseFriendsDataChanged();
        }

        public void LogOut()
        {
            // Unlike DisconnectAndSync, this keeps FacebookID, FacebookName and Friends.
            FB.LogOut();
            RaiseFacebookDataChanged();
        }

        /// <summary>
        /// Invites Facebook friends to the game; a player who is not signed in is signed in first.
        /// </summary>
        public void ShowAppRequestDialog()
        {
            if (!IsLoggedIn)
            {
                LoginAndSyncSpitfire();
                return;
            }

            FB.AppRequest(FLoc.GetString("Friends.FacebookInvite.Detail"), FLoc.GetString("Friends.FacebookInviteButton"), HandleAppRequestResult);
        }

        private void HandleLoginResult(ILoginResult result)
        {
            // An error, a cancel or a missing token counts as failure, but listeners are still
            // told so they can refresh.
            if (!string.IsNullOrEmpty(result.Error) || result.Cancelled || result.AccessToken == null)
            {
                FCoreUtil.Log("FFacebookManager: login did not complete ({0})", result.Error);
                RaiseFacebookDataChanged();
                return;
            }

            ulong facebookID;
            // FacebookID is not set here; it changes only once the server confirms. A non-numeric
            // UserId sends nothing, but the event still fires.
            if (ulong.TryParse(result.AccessToken.UserId, out facebookID))
            {
                SendConnectFacebookAccount(facebookID);
            }
            RaiseFacebookDataChanged();
        }

        private void HandleAppRequestResult(IAppRequestResult result)
        {
            if (!string.IsNullOrEmpty(result.Error) || result.Cancelled)
            {
                return;
            }

            ulong requestID;
            // When parsing fails, requestID stays 0 and is sent as is.
            ulong.TryParse(result.RequestID, out requestID);
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientFacebookAppInviteRequest(FApp.MetaManager, FacebookID, FApp.MetaConnection.GetAccountId(), requestID, new List<string>(result.To).Count);
        }

        private void SendConnectFacebookAccount(ulong facebookID)
        {
            // When the connection cannot send, the request is dropped without a retry.
            if (!FApp.MetaConnection.CanSendMessage(true))
            {
                return;
            }

            RequestConnectFacebookAccount request = new RequestConnectFacebookAccount();
            request.FacebookID = facebookID;
            FApp.MetaConnection.SendMessageToServer(request);
        }

        private void Handle_ResponseConnectFacebookAccount(BotNetMessage msg)
        {
            ResponseConnectFacebookAccount response = (ResponseConnectFacebookAccount)msg;
            // Any status other than Success leaves FacebookID unchanged and raises no event.
            if (response.Status != eFacebookOperationStatus.Success)
            {
                return;
            }

            FacebookID = response.FacebookID;
            RaiseFacebookDataChanged();

            // The friends who connected their Facebook accounts are fetched again with the friend list.
            FApp.SocialManager.SendRequestGetFriends();
        }

        private void RaiseFacebookDataChanged()
        {
            // The event is null while it has no subscribers, so it is checked before the call.
            if (OnFacebookDataChanged != null)
            {
                OnFacebookDataChanged();
            }
        }

        private void RaiseFriendsDataChanged()
        {
            if (OnFriendsDataChanged != null)
            {
                OnFriendsDataChanged();
            }
        }
    }
}
