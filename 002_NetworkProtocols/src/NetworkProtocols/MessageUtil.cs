namespace NetworkProtocols {

  /// <summary>
  /// Maps the numeric type tag at the start of a binary message to a message object. Each message
  /// type has exactly one tag, written as a case label below. C# rejects duplicate case labels at
  /// compile time, so two types can never share a tag here. Tags are only ever compared as whole
  /// numbers. The order of the cases has no effect on which one is chosen.
  /// </summary>
  public static class MessageUtil {

    /// <summary>
    /// Returns a new, filled-in message for a known tag, or null for an unknown one. Callers must
    /// check for null. The array must hold at least the 4-byte tag; a null or shorter array throws
    /// from the read below before any case is tried. Any exception thrown by a message's
    /// DeserializeMessage is not caught here and passes to the caller.
    /// </summary>
    public static BotNetMessage Deserialize (byte[] data) {
      // Reads bytes 0 to 3 as an unsigned 32-bit value in the byte order of the machine running
      // the client, as BitConverter does. On a little-endian machine the bytes 01 00 00 00 give 1.
      // A sender must write the tag in that same byte order, or every lookup misses and returns
      // null. The tag is read as uint because many case values are above 2147483647, which would
      // not fit in an int.
      uint messageID = System.BitConverter.ToUInt32(data, 0);
      // Each case creates a fresh instance, so a returned message never shares state with an
      // earlier one. Each instance is given the whole array, tag bytes included, not a slice that
      // starts after the tag. To add a message type, give it an unused tag and add a case of the
      // same shape. A tag that is not listed falls through to the null return.
      switch(messageID) {
        // The same tag must be used wherever this message is serialized. Otherwise the receiving
        // side builds no object, or the wrong one, for that message.
        case 218009136:{ RequestGetGlobalChatRoom instance = new RequestGetGlobalChatRoom();instance.DeserializeMessage(data);return instance; }
        case 130588149:{ ResponseGetGlobalChatRoom instance = new ResponseGetGlobalChatRoom();instance.DeserializeMessage(data);return instance; }
        case 1843771463:{ RequestCreateChatRoom instance = new RequestCreateChatRoom();instance.DeserializeMessage(data);return instance; }
        case 3746523256:{ RequestCreateWhisperChatRoom instance = new RequestCreateWhisperChatRoom();instance.DeserializeMessage(data);return instance; }
        case 3151536836:{ ResponseCreateChatRoom instance = new ResponseCreateChatRoom();instance.DeserializeMessage(data);return instance; }
        case 185325717:{ RequestSendChat instance = new RequestSendChat();instance.DeserializeMessage(data);return instance; }
        case 305536938:{ BroadcastChatToRoom instance = new BroadcastChatToRoom();instance.DeserializeMessage(data);return instance; }
        case 2627607225:{ RequestLeaveChatRoom instance = new RequestLeaveChatRoom();instance.DeserializeMessage(data);return instance; }
        case 3832506386:{ JoinChatRoomPush instance = new JoinChatRoomPush();instance.DeserializeMessage(data);return instance; }
        case 138217706:{ LeftChatRoomPush instance = new LeftChatRoomPush();instance.DeserializeMessage(data);return instance; }
        case 715640203:{ ChatRoomClosed instance = new ChatRoomClosed();instance.DeserializeMessage(data);return instance; }
        case 1612224104:{ SendWhisper instance = new SendWhisper();instance.DeserializeMessage(data);return instance; }
        case 1350491743:{ RequestChatFilterOptionChange instance = new RequestChatFilterOptionChange();instance.DeserializeMessage(data);return instance; }
        case 4030005612:{ ResponseChatFilterOptionChange instance = new ResponseChatFilterOptionChange();instance.DeserializeMessage(data);return instance; }
        case 3494434194:{ RequestReportChatUser instance = new RequestReportChatUser();instance.DeserializeMessage(data);return instance; }
        case 108384017:{ ResponseReportChatUser instance = new ResponseReportChatUser();instance.DeserializeMessage(data);return instance; }
        // Ping messages go through the same lookup as every other type. A ping with an unlisted
        // tag is dropped as null like any other unknown message.
        case 3300795992:{ ClientPingRequest instance = new ClientPingRequest();instance.DeserializeMessage(data);return instance; }
        case 998536513:{ ClientPingResponse instance = new ClientPingResponse();instance.DeserializeMessage(data);return instance; }
        case 2176573297:{ ForceReconnectPush instance = new ForceReconnectPush();instance.DeserializeMessage(data);return instance; }
        case 3026339892:{ ReadyToReconnectRequest instance = new ReadyToReconnectRequest();instance.DeserializeMessage(data);return instance; }
        case 3084580504:{ StoreTransactionComplete instance = new StoreTransactionComplete();instance.DeserializeMessage(data);return instance; }
        // Login, register and logout requests and responses are all listed. So are the
        // platform-specific login variants further down. Both directions of each exchange can be
        // decoded by this one method.
        case 4120177164:{ AuthLoginUserRequest instance = new AuthLoginUserRequest();instance.DeserializeMessage(data);return instance; }
        case 1471400544:{ AuthLoginUserResponse instance = new AuthLoginUserResponse();instance.DeserializeMessage(data);return instance; }
        case 2580637859:{ RequestPlayerStats instance = new RequestPlayerStats();instance.DeserializeMessage(data);return instance; }
        case 2491272374:{ RequestRemoveNewInventoryFlag instance = new RequestRemoveNewInventoryFlag();instance.DeserializeMessage(data);return instance; }
        case 1835714875:{ RequestPlayerDecks instance = new RequestPlayerDecks();instance.DeserializeMessage(data);return instance; }
        case 2606440563:{ RequestPlayerDeckDetail instance = new RequestPlayerDeckDetail();instance.DeserializeMessage(data);return instance; }
        case 2241291131:{ RequestPlayerDeleteDeck instance = new RequestPlayerDeleteDeck();instance.DeserializeMessage(data);return instance; }
        case 3235719861:{ RequestPlayerAddDeck instance = new RequestPlayerAddDeck();instance.DeserializeMessage(data);return instance; }
        case 1900803170:{ RequestPlayerChangeDeckMeta instance = new RequestPlayerChangeDeckMeta();instance.DeserializeMessage(data);return instance; }
        case 2772066866:{ RequestPlayerPostDeckUpdate instance = new RequestPlayerPostDeckUpdate();instance.DeserializeMessage(data);return instance; }
        case 2340991952:{ RequestSetAvatarKey instance = new RequestSetAvatarKey();instance.DeserializeMessage(data);return instance; }
        case 1020603413:{ ResponseSetAvatarKey instance = new ResponseSetAvatarKey();instance.DeserializeMessage(data);return instance; }
        case 3184606052:{ RequestAddTutorialProgress instance = new RequestAddTutorialProgress();instance.DeserializeMessage(data);return instance; }
        case 2413974151:{ ResponseAddTutorialProgress instance = new ResponseAddTutorialProgress();instance.DeserializeMessage(data);return instance; }
        case 715169555:{ RequestResetTutorial instance = new RequestResetTutorial();instance.DeserializeMessage(data);return instance; }
        case 3239703731:{ ResponseResetTutorial instance = new ResponseResetTutorial();instance.DeserializeMessage(data);return instance; }
        case 2031261405:{ ResponsePlayerStats instance = new ResponsePlayerStats();instance.DeserializeMessage(data);return instance; }
        case 2376677189:{ ResponsePlayerDecks instance = new ResponsePlayerDecks();instance.DeserializeMessage(data);return instance; }
        case 1989657788:{ ResponsePlayerDeckDetail instance = new ResponsePlayerDeckDetail();instance.DeserializeMessage(data);return instance; }
        case 727990549:{ ResponsePlayerAddDeck instance = new ResponsePlayerAddDeck();instance.DeserializeMessage(data);return instance; }
        case 1750828980:{ ResponsePlayerDeleteDeck instance = new ResponsePlayerDeleteDeck();instance.DeserializeMessage(data);return instance; }
        case 1215984841:{ ResponsePlayerChangeDeckMeta instance = new ResponsePlayerChangeDeckMeta();instance.DeserializeMessage(data);return instance; }
        case 2618024601:{ ResponsePlayerPostDeckUpdate instance = new ResponsePlayerPostDeckUpdate();instance.DeserializeMessage(data);return instance; }
        case 2803163958:{ UserRegisterRequest instance = new UserRegisterRequest();instance.DeserializeMessage(data);return instance; }
        case 2448266203:{ UserRegisterResponse instance = new UserRegisterResponse();instance.DeserializeMessage(data);return instance; }
        case 47558132:{ UserLoginRequest instance = new UserLoginRequest();instance.DeserializeMessage(data);return instance; }
        case 3827495177:{ UserLoginResponse instance = new UserLoginResponse();instance.DeserializeMessage(data);return instance; }
        case 618274097:{ UserLogoutRequest instance = new UserLogoutRequest();instance.DeserializeMessage(data);return instance; }
        case 252364934:{ UserLogoutResponse instance = new UserLogoutResponse();instance.DeserializeMessage(data);return instance; }
        // This is a platform-specific login pair. Its tags are separate from the generic login
        // tags above, so each variant decodes to its own type.
        case 197131932:{ PS4LoginUserRequest instance = new PS4LoginUserRequest();instance.DeserializeMessage(data);return instance; }
        case 2806149680:{ PS4LoginUserResponse instance = new PS4LoginUserResponse();instance.DeserializeMessage(data);return instance; }
        case 257278965:{ RequestStoreData instance = new RequestStoreData();instance.DeserializeMessage(data);return instance; }
        case 1962576938:{ ResponseStoreData instance = new ResponseStoreData();instance.DeserializeMessage(data);return instance; }
        case 3782774507:{ RequestTargetedOffer instance = new RequestTargetedOffer();instance.DeserializeMessage(data);return instance; }
        case 1035154563:{ RequestSceneContent instance = new RequestSceneContent();instance.DeserializeMessage(data);return instance; }
        case 2330897222:{ ResponseSceneContent instance = new ResponseSceneContent();instance.DeserializeMessage(data);return instance; }
        case 3796957890:{ RequestStoreTransaction instance = new RequestStoreTransaction();instance.DeserializeMessage(data);return instance; }
        case 261889549:{ ResponseStoreTransaction instance = new ResponseStoreTransaction();instance.DeserializeMessage(data);return instance; }
        case 141406647:{ RequestVirtualCurrencyTransaction instance = new RequestVirtualCurrencyTransaction();instance.DeserializeMessage(data);return instance; }
        case 2843582931:{ ResponseVirtualCurrencyTransaction instance = new ResponseVirtualCurrencyTransaction();instance.DeserializeMessage(data);return instance; }
        case 2260294134:{ ResponseHeroLevelRewards instance = new ResponseHeroLevelRewards();instance.DeserializeMessage(data);return instance; }
        case 3554474019:{ ResponseLevelCurve instance = new ResponseLevelCurve();instance.DeserializeMessage(data);return instance; }
        case 3415497552:{ RequestServerProtoData instance = new RequestServerProtoData();instance.DeserializeMessage(data);return instance; }
        case 759795849:{ ResponseDashboardConfigs instance = new ResponseDashboardConfigs();instance.DeserializeMessage(data);return instance; }
        case 1122687900:{ RequestCraftItem instance = new RequestCraftItem();instance.DeserializeMessage(data);return instance; }
        case 960861251:{ ResponseCraftItem instance = new ResponseCraftItem();instance.DeserializeMessage(data);return instance; }
        case 357701359:{ PushLimitedTimeOffers instance = new PushLimitedTimeOffers();instance.DeserializeMessage(data);return instance; }
        // These are Steam login, confirmation-code and transaction messages. Each request and its
        // matching response have different tags, so a response is never decoded as its request.
        case 1796795828:{ SteamLoginRequest instance = new SteamLoginRequest();instance.DeserializeMessage(data);return instance; }
        case 2459401689:{ SteamLoginResponse instance = new SteamLoginResponse();instance.DeserializeMessage(data);return instance; }
        case 2357170998:{ RequestValidateAccountForSteam instance = new RequestValidateAccountForSteam();instance.DeserializeMessage(data);return instance; }
        case 856668671:{ ResponseValidateAccountForSteam instance = new ResponseValidateAccountForSteam();instance.DeserializeMessage(data);return instance; }
        case 445162848:{ RequestSubmitConfirmationCode instance = new RequestSubmitConfirmationCode();instance.DeserializeMessage(data);return instance; }
        case 3133373011:{ ResponseSubmitConfirmationCode instance = new ResponseSubmitConfirmationCode();instance.DeserializeMessage(data);return instance; }
        case 3183014289:{ RequestSubmitSteamConfirmationCode instance = new RequestSubmitSteamConfirmationCode();instance.DeserializeMessage(data);return instance; }
        case 4156966080:{ ResponseSubmitSteamConfirmationCode instance = new ResponseSubmitSteamConfirmationCode();instance.DeserializeMessage(data);return instance; }
        case 1010552243:{ RequestResendConfirmationCode instance = new RequestResendConfirmationCode();instance.DeserializeMessage(data);return instance; }
        case 2624590464:{ ResponseResendConfirmationCode instance = new ResponseResendConfirmationCode();instance.DeserializeMessage(data);return instance; }
        case 2310662297:{ RequestResendSteamConfirmationCode instance = new RequestResendSteamConfirmationCode();instance.DeserializeMessage(data);return instance; }
        case 3284622792:{ ResponseResendSteamConfirmationCode instance = new ResponseResendSteamConfirmationCode();instance.DeserializeMessage(data);return instance; }
        case 3222202674:{ RequestReconcileSteamDLC instance = new RequestReconcileSteamDLC();instance.DeserializeMessage(data);return instance; }
        // A Steam transaction is split into initiate and finalize steps. Each step has its own
        // request tag and response tag.
        case 4045256113:{ RequestInitiateSteamTransaction instance = new RequestInitiateSteamTransaction();instance.DeserializeMessage(data);return instance; }
        case 320520079:{ ResponseInitiateSteamTransaction instance = new ResponseInitiateSteamTransaction();instance.DeserializeMessage(data);return instance; }
        case 4238955084:{ RequestFinalizeSteamTransaction instance = new RequestFinalizeSteamTransaction();instance.DeserializeMessage(data);return instance; }
        case 514742386:{ ResponseFinalizeSteamTransaction instance = new ResponseFinalizeSteamTransaction();instance.DeserializeMessage(data);return instance; }
        case 2077932908:{ RequestReportTutorialProgressAnalytics instance = new RequestReportTutorialProgressAnalytics();instance.DeserializeMessage(data);return instance; }
        case 1283037105:{ PushSeasonRollOver instance = new PushSeasonRollOver();instance.DeserializeMessage(data);return instance; }
        case 174005990:{ PushSeasonDaysLeftMessage instance = new PushSeasonDaysLeftMessage();instance.DeserializeMessage(data);return instance; }
        case 2955247423:{ RequestGuildLeaderboardEntries instance = new RequestGuildLeaderboardEntries();instance.DeserializeMessage(data);return instance; }
        case 257250806:{ ResponseGuildLeaderboardEntries instance = new ResponseGuildLeaderboardEntries();instance.DeserializeMessage(data);return instance; }
        // The lobby requests below share a single response type, ResponseLobbyRequest. The lobby
        // data messages, such as the list, detail, event, start and chat messages, each have their
        // own tag.
        case 1943499147:{ RequestLobbyList instance = new RequestLobbyList();instance.DeserializeMessage(data);return instance; }
        case 3759057617:{ RequestLobbyDetail instance = new RequestLobbyDetail();instance.DeserializeMessage(data);return instance; }
        case 2639488929:{ RequestLobbyLockTeams instance = new RequestLobbyLockTeams();instance.DeserializeMessage(data);return instance; }
        case 1149888560:{ RequestCustomLobbyCreateParty instance = new RequestCustomLobbyCreateParty();instance.DeserializeMessage(data);return instance; }
        case 190644342:{ RequestSoloSkirmishLobbyCreate instance = new RequestSoloSkirmishLobbyCreate();instance.DeserializeMessage(data);return instance; }
        case 267149097:{ RequestSoloLobbyCreate instance = new RequestSoloLobbyCreate();instance.DeserializeMessage(data);return instance; }
        case 2072752297:{ ResponseSoloLobbyCreate instance = new ResponseSoloLobbyCreate();instance.DeserializeMessage(data);return instance; }
        case 528372036:{ RequestLobbyJoin instance = new RequestLobbyJoin();instance.DeserializeMessage(data);return instance; }
        case 2556482078:{ PushLobbyJoined instance = new PushLobbyJoined();instance.DeserializeMessage(data);return instance; }
        case 4068564391:{ RequestLobbyLeave instance = new RequestLobbyLeave();instance.DeserializeMessage(data);return instance; }
        case 4101520268:{ RequestLobbySelectDeck instance = new RequestLobbySelectDeck();instance.DeserializeMessage(data);return instance; }
        case 1956461478:{ RequestLobbySelectReady instance = new RequestLobbySelectReady();instance.DeserializeMessage(data);return instance; }
        case 1133738214:{ RequestLobbyStartGame instance = new RequestLobbyStartGame();instance.DeserializeMessage(data);return instance; }
        case 4072129988:{ RequestSendLobbyChat instance = new RequestSendLobbyChat();instance.DeserializeMessage(data);return instance; }
        case 947528557:{ RequestMapList instance = new RequestMapList();instance.DeserializeMessage(data);return instance; }
        case 1411369296:{ RequestLobbyMap instance = new RequestLobbyMap();instance.DeserializeMessage(data);return instance; }
        case 3715818711:{ RequestApplyLeaverPenalty instance = new RequestApplyLeaverPenalty();instance.DeserializeMessage(data);return instance; }
        case 349583411:{ ResponseLobbyRequest instance = new ResponseLobbyRequest();instance.DeserializeMessage(data);return instance; }
        case 3899484410:{ DataLobbyList instance = new DataLobbyList();instance.DeserializeMessage(data);return instance; }
        case 2990657820:{ DataLobbyDetail instance = new DataLobbyDetail();instance.DeserializeMessage(data);return instance; }
        case 1173273169:{ GameMapList instance = new GameMapList();instance.DeserializeMessage(data);return instance; }
        case 1963338851:{ DataLobbyEvent instance = new DataLobbyEvent();instance.DeserializeMessage(data);return instance; }
        case 394845444:{ DataStartGame instance = new DataStartGame();instance.DeserializeMessage(data);return instance; }
        case 3375915592:{ DataLobbyChat instance = new DataLobbyChat();instance.DeserializeMessage(data);return instance; }
        // These are matchmaking messages. A found game moves through separate ready, declined and
        // complete pushes, and each one is decoded on its own by its tag.
        case 822708925:{ MatchmakingStarted instance = new MatchmakingStarted();instance.DeserializeMessage(data);return instance; }
        case 3851876137:{ PushMatchmakingGameFound instance = new PushMatchmakingGameFound();instance.DeserializeMessage(data);return instance; }
        case 1564432359:{ RequestMatchmakingGameFoundSetReady instance = new RequestMatchmakingGameFoundSetReady();instance.DeserializeMessage(data);return instance; }
        case 2535039156:{ RequestMatchmakingGameFoundSetDeclined instance = new RequestMatchmakingGameFoundSetDeclined();instance.DeserializeMessage(data);return instance; }
        case 3976803159:{ PushMatchmakingGameFoundPlayerReady instance = new PushMatchmakingGameFoundPlayerReady();instance.DeserializeMessage(data);return instance; }
        case 2624349486:{ PushMatchmakingGameFoundPlayerDeclined instance = new PushMatchmakingGameFoundPlayerDeclined();instance.DeserializeMessage(data);return instance; }
        case 3623514798:{ PushMatchmakingGameFoundComplete instance = new PushMatchmakingGameFoundComplete();instance.DeserializeMessage(data);return instance; }
        case 3559327802:{ StartMatchmakingSolo instance = new StartMatchmakingSolo();instance.DeserializeMessage(data);return instance; }
        case 636653740:{ StartMatchmakingParty instance = new StartMatchmakingParty();instance.DeserializeMessage(data);return instance; }
        case 1292321742:{ StopMatchmaking instance = new StopMatchmaking();instance.DeserializeMessage(data);return instance; }
        case 1009527074:{ MatchmakingUserUpdate instance = new MatchmakingUserUpdate();instance.DeserializeMessage(data);return instance; }
        // These are party messages. Server-side, acknowledgement and recipient forms of an invite
        // are different types with different tags.
        case 938897425:{ ServerInviteToParty instance = new ServerInviteToParty();instance.DeserializeMessage(data);return instance; }
        case 182542086:{ ServerAckInviteToParty instance = new ServerAckInviteToParty();instance.DeserializeMessage(data);return instance; }
        case 1044700862:{ ResponseServerInviteToParty instance = new ResponseServerInviteToParty();instance.DeserializeMessage(data);return instance; }
        case 3442345621:{ ResponseServerAckInviteToParty instance = new ResponseServerAckInviteToParty();instance.DeserializeMessage(data);return instance; }
        case 3426490374:{ RecipientRequestInviteToParty instance = new RecipientRequestInviteToParty();instance.DeserializeMessage(data);return instance; }
        case 3405142812:{ RecipientResponseInviteToParty instance = new RecipientResponseInviteToParty();instance.DeserializeMessage(data);return instance; }
        case 2633880644:{ PlayerJoinedParty instance = new PlayerJoinedParty();instance.DeserializeMessage(data);return instance; }
        case 2901968593:{ ServerLeaveParty instance = new ServerLeaveParty();instance.DeserializeMessage(data);return instance; }
        case 4177834193:{ ServerAckLeaveParty instance = new ServerAckLeaveParty();instance.DeserializeMessage(data);return instance; }
        case 282448013:{ PlayerLeftParty instance = new PlayerLeftParty();instance.DeserializeMessage(data);return instance; }
        case 269093686:{ PartyClosed instance = new PartyClosed();instance.DeserializeMessage(data);return instance; }
        case 2109342607:{ ServerPromoteNewLeader instance = new ServerPromoteNewLeader();instance.DeserializeMessage(data);return instance; }
        case 4112255981:{ ServerAckPromoteNewLeader instance = new ServerAckPromoteNewLeader();instance.DeserializeMessage(data);return instance; }
        case 3452175722:{ NewLeaderSelected instance = new NewLeaderSelected();instance.DeserializeMessage(data);return instance; }
        case 423210044:{ RequestPartyStatus instance = new RequestPartyStatus();instance.DeserializeMessage(data);return instance; }
        case 4193931842:{ ResponsePartyStatus instance = new ResponsePartyStatus();instance.DeserializeMessage(data);return instance; }
        case 1957759188:{ RequestPartyChatID instance = new RequestPartyChatID();instance.DeserializeMessage(data);return instance; }
        case 2490562218:{ ResponsePartyChatID instance = new ResponsePartyChatID();instance.DeserializeMessage(data);return instance; }
        case 3477894252:{ RequestKickPlayerFromParty instance = new RequestKickPlayerFromParty();instance.DeserializeMessage(data);return instance; }
        case 4252966287:{ ResponseKickPlayerFromParty instance = new ResponseKickPlayerFromParty();instance.DeserializeMessage(data);return instance; }
        case 4274991488:{ PushPlayerKickedFromParty instance = new PushPlayerKickedFromParty();instance.DeserializeMessage(data);return instance; }
        case 2373787869:{ RemovePlayerFromPartyLeftGameEarly instance = new RemovePlayerFromPartyLeftGameEarly();instance.DeserializeMessage(data);return instance; }
        case 3249908175:{ RequestPushPartyMemberUpdate instance = new RequestPushPartyMemberUpdate();instance.DeserializeMessage(data);return instance; }
        case 2558117204:{ PushPartyMemberUpdate instance = new PushPartyMemberUpdate();instance.DeserializeMessage(data);return instance; }
        // These are friend messages. A friend request can be created by name or by account, and
        // each form has its own request and response tags.
        case 929024488:{ RequestCreateFriendRequest instance = new RequestCreateFriendRequest();instance.DeserializeMessage(data);return instance; }
        case 1956477434:{ RequestCreateFriendRequestByName instance = new RequestCreateFriendRequestByName();instance.DeserializeMessage(data);return instance; }
        case 3038667611:{ ResponseCreateFriendRequestByName instance = new ResponseCreateFriendRequestByName();instance.DeserializeMessage(data);return instance; }
        case 296893264:{ RequestCreateFriendRequestByAccountSUID instance = new RequestCreateFriendRequestByAccountSUID();instance.DeserializeMessage(data);return instance; }
        case 1788117334:{ ResponseCreateFriendRequestByAccountSUID instance = new ResponseCreateFriendRequestByAccountSUID();instance.DeserializeMessage(data);return instance; }
        case 4123902956:{ RequestDeleteFriend instance = new RequestDeleteFriend();instance.DeserializeMessage(data);return instance; }
        case 1116757033:{ ResponseDeleteFriend instance = new ResponseDeleteFriend();instance.DeserializeMessage(data);return instance; }
        case 2162058774:{ RequestAcceptFriendRequest instance = new RequestAcceptFriendRequest();instance.DeserializeMessage(data);return instance; }
        case 3001880565:{ ResponseAcceptFriendRequest instance = new ResponseAcceptFriendRequest();instance.DeserializeMessage(data);return instance; }
        case 491869017:{ RequestDenyFriendRequest instance = new RequestDenyFriendRequest();instance.DeserializeMessage(data);return instance; }
        case 375865500:{ ResponseDenyFriendRequest instance = new ResponseDenyFriendRequest();instance.DeserializeMessage(data);return instance; }
        case 2538380145:{ RequestGetFriendRequests instance = new RequestGetFriendRequests();instance.DeserializeMessage(data);return instance; }
        case 2625276084:{ ResponseGetFriendRequests instance = new ResponseGetFriendRequests();instance.DeserializeMessage(data);return instance; }
        case 4210285541:{ RequestGetFriends instance = new RequestGetFriends();instance.DeserializeMessage(data);return instance; }
        case 3974413295:{ ResponseGetFriends instance = new ResponseGetFriends();instance.DeserializeMessage(data);return instance; }
        case 519804164:{ FriendRequestReceived instance = new FriendRequestReceived();instance.DeserializeMessage(data);return instance; }
        case 2710198925:{ FriendRequestAccepted instance = new FriendRequestAccepted();instance.DeserializeMessage(data);return instance; }
        case 3934755070:{ FriendRemoved instance = new FriendRemoved();instance.DeserializeMessage(data);return instance; }
        case 140578634:{ FriendPresenceChanged instance = new FriendPresenceChanged();instance.DeserializeMessage(data);return instance; }
        case 84025690:{ PushFriendUpdate instance = new PushFriendUpdate();instance.DeserializeMessage(data);return instance; }
        // These are guild messages, both request and response pairs and server pushes. Getting a
        // guild's detail by id and by tag uses two request tags but one response type.
        case 2928865514:{ GuildPresenceChanged instance = new GuildPresenceChanged();instance.DeserializeMessage(data);return instance; }
        case 1763839624:{ RequestRejectGuildApplication instance = new RequestRejectGuildApplication();instance.DeserializeMessage(data);return instance; }
        case 3379155387:{ ResponseRejectGuildApplication instance = new ResponseRejectGuildApplication();instance.DeserializeMessage(data);return instance; }
        case 160435844:{ RequestRejectGuildInvite instance = new RequestRejectGuildInvite();instance.DeserializeMessage(data);return instance; }
        case 44440897:{ ResponseRejectGuildInvite instance = new ResponseRejectGuildInvite();instance.DeserializeMessage(data);return instance; }
        case 2557329400:{ RequestCreateGuild instance = new RequestCreateGuild();instance.DeserializeMessage(data);return instance; }
        case 3563342773:{ RequestCheckGuildName instance = new RequestCheckGuildName();instance.DeserializeMessage(data);return instance; }
        case 39407926:{ ResponseCheckGuildName instance = new ResponseCheckGuildName();instance.DeserializeMessage(data);return instance; }
        case 561375384:{ RequestCheckGuildTag instance = new RequestCheckGuildTag();instance.DeserializeMessage(data);return instance; }
        case 3402400568:{ ResponseCheckGuildTag instance = new ResponseCheckGuildTag();instance.DeserializeMessage(data);return instance; }
        case 2024685958:{ ResponseCreateGuild instance = new ResponseCreateGuild();instance.DeserializeMessage(data);return instance; }
        case 2496668806:{ RequestPromoteGuildMember instance = new RequestPromoteGuildMember();instance.DeserializeMessage(data);return instance; }
        case 2144674986:{ ResponsePromoteGuildMember instance = new ResponsePromoteGuildMember();instance.DeserializeMessage(data);return instance; }
        case 420224718:{ RequestDemoteGuildMember instance = new RequestDemoteGuildMember();instance.DeserializeMessage(data);return instance; }
        case 305794315:{ ResponseDemoteGuildMember instance = new ResponseDemoteGuildMember();instance.DeserializeMessage(data);return instance; }
        case 3731792054:{ RequestApplyToGuild instance = new RequestApplyToGuild();instance.DeserializeMessage(data);return instance; }
        case 1764966259:{ ResponseApplyToGuild instance = new ResponseApplyToGuild();instance.DeserializeMessage(data);return instance; }
        case 3921608283:{ RequestGetApplicationsForGuild instance = new RequestGetApplicationsForGuild();instance.DeserializeMessage(data);return instance; }
        case 1456395410:{ ResponseGetApplicationsForGuild instance = new ResponseGetApplicationsForGuild();instance.DeserializeMessage(data);return instance; }
        case 549982933:{ RequestGetGuildInvitesForGuild instance = new RequestGetGuildInvitesForGuild();instance.DeserializeMessage(data);return instance; }
        case 2679650332:{ ResponseGetGuildInvitesForGuild instance = new ResponseGetGuildInvitesForGuild();instance.DeserializeMessage(data);return instance; }
        case 856260801:{ RequestAcceptGuildApplication instance = new RequestAcceptGuildApplication();instance.DeserializeMessage(data);return instance; }
        case 2470600690:{ ResponseAcceptGuildApplication instance = new ResponseAcceptGuildApplication();instance.DeserializeMessage(data);return instance; }
        case 106595167:{ RequestSendGuildInvite instance = new RequestSendGuildInvite();instance.DeserializeMessage(data);return instance; }
        case 1916628191:{ ResponseSendGuildInvite instance = new ResponseSendGuildInvite();instance.DeserializeMessage(data);return instance; }
        case 1635088610:{ RequestAcceptGuildInvite instance = new RequestAcceptGuildInvite();instance.DeserializeMessage(data);return instance; }
        case 1782803239:{ ResponseAcceptGuildInvite instance = new ResponseAcceptGuildInvite();instance.DeserializeMessage(data);return instance; }
        case 3909660318:{ RequestCancelGuildApplication instance = new RequestCancelGuildApplication();instance.DeserializeMessage(data);return instance; }
        case 1229156781:{ ResponseCancelGuildApplication instance = new ResponseCancelGuildApplication();instance.DeserializeMessage(data);return instance; }
        case 2501474871:{ RequestCancelGuildInvite instance = new RequestCancelGuildInvite();instance.DeserializeMessage(data);return instance; }
        case 2653907442:{ ResponseCancelGuildInvite instance = new ResponseCancelGuildInvite();instance.DeserializeMessage(data);return instance; }
        case 3375728112:{ RequestRemoveGuildMember instance = new RequestRemoveGuildMember();instance.DeserializeMessage(data);return instance; }
        case 3255014965:{ ResponseRemoveGuildMember instance = new ResponseRemoveGuildMember();instance.DeserializeMessage(data);return instance; }
        case 3763689372:{ RequestLeaveGuild instance = new RequestLeaveGuild();instance.DeserializeMessage(data);return instance; }
        case 4131534742:{ ResponseLeaveGuild instance = new ResponseLeaveGuild();instance.DeserializeMessage(data);return instance; }
        case 2030660920:{ RequestDisbandGuild instance = new RequestDisbandGuild();instance.DeserializeMessage(data);return instance; }
        case 3461673725:{ ResponseDisbandGuild instance = new ResponseDisbandGuild();instance.DeserializeMessage(data);return instance; }
        case 248680754:{ RequestGetGuildDetail instance = new RequestGetGuildDetail();instance.DeserializeMessage(data);return instance; }
        case 4163934884:{ RequestGetGuildDetailByTag instance = new RequestGetGuildDetailByTag();instance.DeserializeMessage(data);return instance; }
        case 3639577521:{ ResponseGetGuildDetail instance = new ResponseGetGuildDetail();instance.DeserializeMessage(data);return instance; }
        case 1710476665:{ RequestGetPlayerProfile instance = new RequestGetPlayerProfile();instance.DeserializeMessage(data);return instance; }
        case 2285840822:{ ResponseGetPlayerProfile instance = new ResponseGetPlayerProfile();instance.DeserializeMessage(data);return instance; }
        case 1407420368:{ RequestSetGuildMOTD instance = new RequestSetGuildMOTD();instance.DeserializeMessage(data);return instance; }
        case 3837663253:{ ResponseSetGuildMOTD instance = new ResponseSetGuildMOTD();instance.DeserializeMessage(data);return instance; }
        case 4079833005:{ RequestSetGuildDescription instance = new RequestSetGuildDescription();instance.DeserializeMessage(data);return instance; }
        case 3239978574:{ ResponseSetGuildDescription instance = new ResponseSetGuildDescription();instance.DeserializeMessage(data);return instance; }
        case 2858233215:{ RequestPushGuildMOTD instance = new RequestPushGuildMOTD();instance.DeserializeMessage(data);return instance; }
        case 4056958469:{ PushGuildMOTD instance = new PushGuildMOTD();instance.DeserializeMessage(data);return instance; }
        case 3325042036:{ PushGuildApplicationRejected instance = new PushGuildApplicationRejected();instance.DeserializeMessage(data);return instance; }
        case 3736326188:{ PushGuildApplicationCancelled instance = new PushGuildApplicationCancelled();instance.DeserializeMessage(data);return instance; }
        case 2733645551:{ PushGuildApplicationAdded instance = new PushGuildApplicationAdded();instance.DeserializeMessage(data);return instance; }
        case 3370528924:{ PushGuildInviteRemoved instance = new PushGuildInviteRemoved();instance.DeserializeMessage(data);return instance; }
        case 4077581278:{ PushGuildInviteAdded instance = new PushGuildInviteAdded();instance.DeserializeMessage(data);return instance; }
        case 4104066817:{ RequestAssignGuildLeader instance = new RequestAssignGuildLeader();instance.DeserializeMessage(data);return instance; }
        case 4289266884:{ ResponseAssignGuildLeader instance = new ResponseAssignGuildLeader();instance.DeserializeMessage(data);return instance; }
        case 3091527972:{ PushGuildMemberEntryUpdated instance = new PushGuildMemberEntryUpdated();instance.DeserializeMessage(data);return instance; }
        case 3017243260:{ PushGuildMemberEntryAdded instance = new PushGuildMemberEntryAdded();instance.DeserializeMessage(data);return instance; }
        case 3232994734:{ PushGuildMemberEntryRemoved instance = new PushGuildMemberEntryRemoved();instance.DeserializeMessage(data);return instance; }
        case 3190542750:{ PushGuildDetailUpdate instance = new PushGuildDetailUpdate();instance.DeserializeMessage(data);return instance; }
        case 451289441:{ PushGuildDisbanded instance = new PushGuildDisbanded();instance.DeserializeMessage(data);return instance; }
        case 117710877:{ PushJoinedGuild instance = new PushJoinedGuild();instance.DeserializeMessage(data);return instance; }
        case 3040623127:{ PushLeftGuild instance = new PushLeftGuild();instance.DeserializeMessage(data);return instance; }
        case 4202397915:{ RequestGuildLeaderboardInfoFromPrevSeason instance = new RequestGuildLeaderboardInfoFromPrevSeason();instance.DeserializeMessage(data);return instance; }
        case 2274690793:{ ResponseGuildLeaderboardInfoFromPrevSeason instance = new ResponseGuildLeaderboardInfoFromPrevSeason();instance.DeserializeMessage(data);return instance; }
        case 1820294114:{ RequestGuildLeaderboardInfo instance = new RequestGuildLeaderboardInfo();instance.DeserializeMessage(data);return instance; }
        case 1431239497:{ ResponseGuildLeaderboardInfo instance = new ResponseGuildLeaderboardInfo();instance.DeserializeMessage(data);return instance; }
        case 120933977:{ RequestGetIncomingGuildInvites instance = new RequestGetIncomingGuildInvites();instance.DeserializeMessage(data);return instance; }
        case 3091555472:{ ResponseGetIncomingGuildInvites instance = new ResponseGetIncomingGuildInvites();instance.DeserializeMessage(data);return instance; }
        case 487879128:{ RequestGetOutgoingGuildApplications instance = new RequestGetOutgoingGuildApplications();instance.DeserializeMessage(data);return instance; }
        case 20082191:{ ResponseGetOutgoingGuildApplications instance = new ResponseGetOutgoingGuildApplications();instance.DeserializeMessage(data);return instance; }
        case 2725020781:{ ClearChatIDForGuild instance = new ClearChatIDForGuild();instance.DeserializeMessage(data);return instance; }
        case 4012652900:{ RequestCheckForAbsenteeLeader instance = new RequestCheckForAbsenteeLeader();instance.DeserializeMessage(data);return instance; }
        case 502563096:{ RequestChangeGuildOpenStatus instance = new RequestChangeGuildOpenStatus();instance.DeserializeMessage(data);return instance; }
        case 1556728568:{ ResponseChangeGuildOpenStatus instance = new ResponseChangeGuildOpenStatus();instance.DeserializeMessage(data);return instance; }
        case 4070482028:{ RequestGetMyGuild instance = new RequestGetMyGuild();instance.DeserializeMessage(data);return instance; }
        case 3834232934:{ ResponseGetMyGuild instance = new ResponseGetMyGuild();instance.DeserializeMessage(data);return instance; }
        case 3030469913:{ RequestRecommendedGuilds instance = new RequestRecommendedGuilds();instance.DeserializeMessage(data);return instance; }
        case 3214368476:{ ResponseRecommendedGuilds instance = new ResponseRecommendedGuilds();instance.DeserializeMessage(data);return instance; }
        case 4272538066:{ RequestFindGuilds instance = new RequestFindGuilds();instance.DeserializeMessage(data);return instance; }
        case 3904807384:{ ResponseFindGuilds instance = new ResponseFindGuilds();instance.DeserializeMessage(data);return instance; }
        case 3098487694:{ RequestGetMyGuildDonations instance = new RequestGetMyGuildDonations();instance.DeserializeMessage(data);return instance; }
        case 2325496429:{ ResponseGetMyGuildDonations instance = new ResponseGetMyGuildDonations();instance.DeserializeMessage(data);return instance; }
        // These are friendly-game messages. The pushed update has its own tag, separate from the
        // list response.
        case 3596763139:{ RequestHostFriendlyGame instance = new RequestHostFriendlyGame();instance.DeserializeMessage(data);return instance; }
        case 1001301196:{ ResponseHostFriendlyGame instance = new ResponseHostFriendlyGame();instance.DeserializeMessage(data);return instance; }
        case 723806280:{ RequestCancelFriendlyGame instance = new RequestCancelFriendlyGame();instance.DeserializeMessage(data);return instance; }
        case 3223414884:{ ResponseCancelFriendlyGame instance = new ResponseCancelFriendlyGame();instance.DeserializeMessage(data);return instance; }
        case 3714654737:{ RequestAcceptFriendlyGame instance = new RequestAcceptFriendlyGame();instance.DeserializeMessage(data);return instance; }
        case 913056317:{ ResponseAcceptFriendlyGame instance = new ResponseAcceptFriendlyGame();instance.DeserializeMessage(data);return instance; }
        case 1620404627:{ RequestGetFriendlyGames instance = new RequestGetFriendlyGames();instance.DeserializeMessage(data);return instance; }
        case 2842932791:{ PushFriendlyGameRequestUpdate instance = new PushFriendlyGameRequestUpdate();instance.DeserializeMessage(data);return instance; }
        case 2371456348:{ ResponseGetFriendlyGames instance = new ResponseGetFriendlyGames();instance.DeserializeMessage(data);return instance; }
        case 1732027157:{ RequestCreateGuildDonation instance = new RequestCreateGuildDonation();instance.DeserializeMessage(data);return instance; }
        case 1427098358:{ ResponseCreateGuildDonation instance = new ResponseCreateGuildDonation();instance.DeserializeMessage(data);return instance; }
        case 2343162324:{ PushGuildDonationUpdate instance = new PushGuildDonationUpdate();instance.DeserializeMessage(data);return instance; }
        case 354767222:{ RequestContributeToDonation instance = new RequestContributeToDonation();instance.DeserializeMessage(data);return instance; }
        case 739561949:{ ResponseContributeToDonation instance = new ResponseContributeToDonation();instance.DeserializeMessage(data);return instance; }
        case 1117202038:{ PushInventoryUpdate instance = new PushInventoryUpdate();instance.DeserializeMessage(data);return instance; }
        case 20999473:{ RequestConnectFacebookAccount instance = new RequestConnectFacebookAccount();instance.DeserializeMessage(data);return instance; }
        case 2701898242:{ ResponseConnectFacebookAccount instance = new ResponseConnectFacebookAccount();instance.DeserializeMessage(data);return instance; }
        case 1421610693:{ RequestPushRareCardNotification instance = new RequestPushRareCardNotification();instance.DeserializeMessage(data);return instance; }
        case 2628653702:{ PushFriendNotifications instance = new PushFriendNotifications();instance.DeserializeMessage(data);return instance; }
        case 11191410:{ RequestAppInviteAccepted instance = new RequestAppInviteAccepted();instance.DeserializeMessage(data);return instance; }
        case 194828215:{ ResponseAppInviteAccepted instance = new ResponseAppInviteAccepted();instance.DeserializeMessage(data);return instance; }
        case 499362598:{ PushPlayerSocialRewardAvailable instance = new PushPlayerSocialRewardAvailable();instance.DeserializeMessage(data);return instance; }
        case 55577735:{ RequestCheckForPlayerSocialRewards instance = new RequestCheckForPlayerSocialRewards();instance.DeserializeMessage(data);return instance; }
        case 1103019230:{ RequestSetIsBlockingNewFriendRequests instance = new RequestSetIsBlockingNewFriendRequests();instance.DeserializeMessage(data);return instance; }
        case 47185621:{ ResponseSetIsBlockingNewFriendRequests instance = new ResponseSetIsBlockingNewFriendRequests();instance.DeserializeMessage(data);return instance; }
        case 4230078323:{ RequestSetIsBlockingFriendlyGames instance = new RequestSetIsBlockingFriendlyGames();instance.DeserializeMessage(data);return instance; }
        case 1563545367:{ ResponseSetIsBlockingFriendlyGames instance = new ResponseSetIsBlockingFriendlyGames();instance.DeserializeMessage(data);return instance; }
        case 3350488360:{ RequestSetIsBlockingFriendlyGamesForFriend instance = new RequestSetIsBlockingFriendlyGamesForFriend();instance.DeserializeMessage(data);return instance; }
        case 253680174:{ ResponseSetIsBlockingFriendlyGamesForFriend instance = new ResponseSetIsBlockingFriendlyGamesForFriend();instance.DeserializeMessage(data);return instance; }
        case 805308524:{ RequestMarkFriendRequestSeen instance = new RequestMarkFriendRequestSeen();instance.DeserializeMessage(data);return instance; }
        case 2214913706:{ RequestSyncSteamFriends instance = new RequestSyncSteamFriends();instance.DeserializeMessage(data);return instance; }
        case 1774715493:{ ResponseSyncSteamFriends instance = new ResponseSyncSteamFriends();instance.DeserializeMessage(data);return instance; }
        // RequestMetaBatch and ResponseMetaBatch are decoded like any single message. This method
        // reads only the outer tag.
        case 3110216211:{ RequestMetaBatch instance = new RequestMetaBatch();instance.DeserializeMessage(data);return instance; }
        case 3268242892:{ ResponseMetaBatch instance = new ResponseMetaBatch();instance.DeserializeMessage(data);return instance; }
        // BaseMessageCarrier is built in the same way as every other case.
        case 4049143667:{ BaseMessageCarrier instance = new BaseMessageCarrier();instance.DeserializeMessage(data);return instance; }
      }
      // This is reached only when no case matches. Unknown tags produce null rather than an
      // exception, so the caller decides whether to ignore or log the message.
      return null;
    }
  }

}
