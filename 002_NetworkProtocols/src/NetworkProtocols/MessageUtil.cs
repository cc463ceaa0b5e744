/*
 * Turns a raw message buffer into a typed BotNetMessage by reading a 32-bit id from the first four
 * bytes and dispatching on it. Deserialize is the only entry point. It compares the id with the
 * cPacketType constant of each listed message class. On a match it creates a fresh instance of
 * that class, lets the instance fill itself from the same buffer through DeserializeMessage, and
 * returns it. No state is kept between calls, since everything comes from the byte array argument.
 * An id that matches no case yields null, while a buffer too short for the id, or a failure inside
 * DeserializeMessage, surfaces as an exception.
 */
namespace NetworkProtocols {

  /// <summary>
  /// Declared static, so it cannot be instantiated and holds no fields. Deserialize depends only on
  /// its argument and on the compile-time cPacketType constants, so two calls with equal bytes pick
  /// the same class whatever was decoded before. It also touches no shared fields, so concurrent
  /// calls interact only through the arrays and objects they are handed.
  /// </summary>
  public static class MessageUtil {

    /// <summary>
    /// Expects one complete frame whose first four bytes are the message id, followed by whatever
    /// payload the matched class reads. It gives two different failure signals. Null means the id
    /// is not listed in the switch. An exception means the buffer could not be read, either here
    /// (null array or fewer than four bytes) or inside the chosen constructor or
    /// DeserializeMessage. The result is typed as BotNetMessage, so a caller that needs members of
    /// the concrete class has to test or cast it, for example with an is pattern.
    /// </summary>
    public static BotNetMessage Deserialize (byte[] data) {
      // BitConverter reads bytes 0 to 3 in the host's byte order, not a fixed network order. On a
      // little-endian host the bytes 2A 00 00 00 give 42. On a big-endian host the same bytes give
      // 0x2A000000, that is 704643072, which would match a different case or none. A null array
      // throws ArgumentNullException, and an array shorter than four bytes throws an argument
      // exception before any case is tried. The id is not range-checked, so any of the 2^32 values
      // goes on to the switch.
      uint messageID = System.BitConverter.ToUInt32(data, 0);
      // Each case label must be a constant expression implicitly convertible to uint. So every
      // cPacketType used here has to be a const rather than a readonly field, and, if its type is
      // signed, non-negative. The compiler rejects two labels with the same value, so all ids
      // listed below are distinct, and an id clash between two classes shows up as a build error
      // rather than a wrong decode. With distinct labels at most one case can match, so the order
      // of cases has no effect. There is no default label: an unmatched id leaves the switch and
      // reaches the return after it.
      switch(messageID) {
        // Each case follows one pattern: construct with the parameterless constructor, call
        // DeserializeMessage on the new object with the whole array, and return the object. The
        // braces give each section its own scope. Without them every section would declare
        // instance in the single scope of the switch block, and the compiler would reject the
        // repeated name. For example, if RequestGetGlobalChatRoom.cPacketType equals the id read
        // above, a new RequestGetGlobalChatRoom is filled and returned, and no later case is
        // examined.
        case RequestGetGlobalChatRoom.cPacketType:{ RequestGetGlobalChatRoom instance = new RequestGetGlobalChatRoom();instance.DeserializeMessage(data);return instance; }
        // Request and Response classes are listed next to each other, but each is a separate id
        // with a separate case. Nothing in Deserialize links a response to the request that came
        // before it. A response decodes the same way whether or not a matching request was ever
        // seen by this process.
        case ResponseGetGlobalChatRoom.cPacketType:{ ResponseGetGlobalChatRoom instance = new ResponseGetGlobalChatRoom();instance.DeserializeMessage(data);return instance; }
        // Two request cases here come before a single ResponseCreateChatRoom case. The switch
        // keeps no count correspondence between request and response classes, so their numbers
        // need not match and no class is required to have a partner in order to be decodable.
        case RequestCreateChatRoom.cPacketType:{ RequestCreateChatRoom instance = new RequestCreateChatRoom();instance.DeserializeMessage(data);return instance; }
        case RequestCreateWhisperChatRoom.cPacketType:{ RequestCreateWhisperChatRoom instance = new RequestCreateWhisperChatRoom();instance.DeserializeMessage(data);return instance; }
        case ResponseCreateChatRoom.cPacketType:{ ResponseCreateChatRoom instance = new ResponseCreateChatRoom();instance.DeserializeMessage(data);return instance; }
        // If DeserializeMessage throws partway through, the exception leaves Deserialize before
        // the return statement. The half-filled instance is then dropped and the caller never
        // receives it, because there is no try or catch anywhere in this method to turn the
        // failure into null or a partial result.
        case RequestSendChat.cPacketType:{ RequestSendChat instance = new RequestSendChat();instance.DeserializeMessage(data);return instance; }
        // The array handed to DeserializeMessage still begins with the four id bytes, because
        // Deserialize passes the original array rather than a slice. Any offsets used inside that
        // method therefore count from the start of the frame: index 0 is the first id byte and
        // index 4 is the first byte after the id.
        case BroadcastChatToRoom.cPacketType:{ BroadcastChatToRoom instance = new BroadcastChatToRoom();instance.DeserializeMessage(data);return instance; }
        case RequestLeaveChatRoom.cPacketType:{ RequestLeaveChatRoom instance = new RequestLeaveChatRoom();instance.DeserializeMessage(data);return instance; }
        // Classes named with Push, Broadcast or Closed go through exactly the same steps as
        // requests and responses. Deserialize does not know which side sent the bytes and does not
        // check direction, so any listed id is decoded wherever the buffer came from.
        case JoinChatRoomPush.cPacketType:{ JoinChatRoomPush instance = new JoinChatRoomPush();instance.DeserializeMessage(data);return instance; }
        case LeftChatRoomPush.cPacketType:{ LeftChatRoomPush instance = new LeftChatRoomPush();instance.DeserializeMessage(data);return instance; }
        case ChatRoomClosed.cPacketType:{ ChatRoomClosed instance = new ChatRoomClosed();instance.DeserializeMessage(data);return instance; }
        case SendWhisper.cPacketType:{ SendWhisper instance = new SendWhisper();instance.DeserializeMessage(data);return instance; }
        case RequestChatFilterOptionChange.cPacketType:{ RequestChatFilterOptionChange instance = new RequestChatFilterOptionChange();instance.DeserializeMessage(data);return instance; }
        case ResponseChatFilterOptionChange.cPacketType:{ ResponseChatFilterOptionChange instance = new ResponseChatFilterOptionChange();instance.DeserializeMessage(data);return instance; }
        case RequestReportChatUser.cPacketType:{ RequestReportChatUser instance = new RequestReportChatUser();instance.DeserializeMessage(data);return instance; }
        case ResponseReportChatUser.cPacketType:{ ResponseReportChatUser instance = new ResponseReportChatUser();instance.DeserializeMessage(data);return instance; }
        // Every call allocates one new message object, with no pool or cache. Frequently sent
        // messages such as this one still produce a fresh instance per decode, and an object
        // returned earlier is never handed out again by a later call.
        case ClientPingRequest.cPacketType:{ ClientPingRequest instance = new ClientPingRequest();instance.DeserializeMessage(data);return instance; }
        case ClientPingResponse.cPacketType:{ ClientPingResponse instance = new ClientPingResponse();instance.DeserializeMessage(data);return instance; }
        case ForceReconnectPush.cPacketType:{ ForceReconnectPush instance = new ForceReconnectPush();instance.DeserializeMessage(data);return instance; }
        case ReadyToReconnectRequest.cPacketType:{ ReadyToReconnectRequest instance = new ReadyToReconnectRequest();instance.DeserializeMessage(data);return instance; }
        // StoreTransactionComplete sits here, while RequestStoreTransaction and
        // ResponseStoreTransaction appear much further down. Because labels are distinct
        // constants, this placement does not affect matching, and cases can be regrouped for
        // readability without changing which class any id produces.
        case StoreTransactionComplete.cPacketType:{ StoreTransactionComplete instance = new StoreTransactionComplete();instance.DeserializeMessage(data);return instance; }
        // Deserialize makes no copy of the array; the same reference goes straight to
        // DeserializeMessage. Whether the returned object keeps that reference, or copies out what
        // it needs, is decided inside each class, not here.
        case AuthLoginUserRequest.cPacketType:{ AuthLoginUserRequest instance = new AuthLoginUserRequest();instance.DeserializeMessage(data);return instance; }
        case AuthLoginUserResponse.cPacketType:{ AuthLoginUserResponse instance = new AuthLoginUserResponse();instance.DeserializeMessage(data);return instance; }
        case RequestPlayerStats.cPacketType:{ RequestPlayerStats instance = new RequestPlayerStats();instance.DeserializeMessage(data);return instance; }
        case RequestRemoveNewInventoryFlag.cPacketType:{ RequestRemoveNewInventoryFlag instance = new RequestRemoveNewInventoryFlag();instance.DeserializeMessage(data);return instance; }
        case RequestPlayerDecks.cPacketType:{ RequestPlayerDecks instance = new RequestPlayerDecks();instance.DeserializeMessage(data);return instance; }
        case RequestPlayerDeckDetail.cPacketType:{ RequestPlayerDeckDetail instance = new RequestPlayerDeckDetail();instance.DeserializeMessage(data);return instance; }
        case RequestPlayerDeleteDeck.cPacketType:{ RequestPlayerDeleteDeck instance = new RequestPlayerDeleteDeck();instance.DeserializeMessage(data);return instance; }
        // The parameterless constructor runs before any payload byte is read. Its field defaults
        // are the state DeserializeMessage starts from, and an exception thrown by the constructor
        // propagates to the caller just like one from DeserializeMessage.
        case RequestPlayerAddDeck.cPacketType:{ RequestPlayerAddDeck instance = new RequestPlayerAddDeck();instance.DeserializeMessage(data);return instance; }
        case RequestPlayerChangeDeckMeta.cPacketType:{ RequestPlayerChangeDeckMeta instance = new RequestPlayerChangeDeckMeta();instance.DeserializeMessage(data);return instance; }
        case RequestPlayerPostDeckUpdate.cPacketType:{ RequestPlayerPostDeckUpdate instance = new RequestPlayerPostDeckUpdate();instance.DeserializeMessage(data);return instance; }
        case RequestSetAvatarKey.cPacketType:{ RequestSetAvatarKey instance = new RequestSetAvatarKey();instance.DeserializeMessage(data);return instance; }
        case ResponseSetAvatarKey.cPacketType:{ ResponseSetAvatarKey instance = new ResponseSetAvatarKey();instance.DeserializeMessage(data);return instance; }
        case RequestAddTutorialProgress.cPacketType:{ RequestAddTutorialProgress instance = new RequestAddTutorialProgress();instance.DeserializeMessage(data);return instance; }
        case ResponseAddTutorialProgress.cPacketType:{ ResponseAddTutorialProgress instance = new ResponseAddTutorialProgress();instance.DeserializeMessage(data);return instance; }
        case RequestResetTutorial.cPacketType:{ RequestResetTutorial instance = new RequestResetTutorial();instance.DeserializeMessage(data);return instance; }
        case ResponseResetTutorial.cPacketType:{ ResponseResetTutorial instance = new ResponseResetTutorial();instance.DeserializeMessage(data);return instance; }
        // Because case labels are constants, their values are fixed into this method when it is
        // compiled. If a message class were built in a separate assembly, changing its cPacketType
        // there would not change this switch until this code is compiled again, and the two sides
        // could then disagree on ids.
        case ResponsePlayerStats.cPacketType:{ ResponsePlayerStats instance = new ResponsePlayerStats();instance.DeserializeMessage(data);return instance; }
        case ResponsePlayerDecks.cPacketType:{ ResponsePlayerDecks instance = new ResponsePlayerDecks();instance.DeserializeMessage(data);return instance; }
        case ResponsePlayerDeckDetail.cPacketType:{ ResponsePlayerDeckDetail instance = new ResponsePlayerDeckDetail();instance.DeserializeMessage(data);return instance; }
        case ResponsePlayerAddDeck.cPacketType:{ ResponsePlayerAddDeck instance = new ResponsePlayerAddDeck();instance.DeserializeMessage(data);return instance; }
        case ResponsePlayerDeleteDeck.cPacketType:{ ResponsePlayerDeleteDeck instance = new ResponsePlayerDeleteDeck();instance.DeserializeMessage(data);return instance; }
        case ResponsePlayerChangeDeckMeta.cPacketType:{ ResponsePlayerChangeDeckMeta instance = new ResponsePlayerChangeDeckMeta();instance.DeserializeMessage(data);return instance; }
        case ResponsePlayerPostDeckUpdate.cPacketType:{ ResponsePlayerPostDeckUpdate instance = new ResponsePlayerPostDeckUpdate();instance.DeserializeMessage(data);return instance; }
        // Names follow several patterns, such as RequestX, XRequest, PushX and XPush, but the
        // switch relies only on each class's cPacketType constant. Renaming a class changes
        // nothing on the wire as long as its constant keeps its value.
        case UserRegisterRequest.cPacketType:{ UserRegisterRequest instance = new UserRegisterRequest();instance.DeserializeMessage(data);return instance; }
        case UserRegisterResponse.cPacketType:{ UserRegisterResponse instance = new UserRegisterResponse();instance.DeserializeMessage(data);return instance; }
        case UserLoginRequest.cPacketType:{ UserLoginRequest instance = new UserLoginRequest();instance.DeserializeMessage(data);return instance; }
        case UserLoginResponse.cPacketType:{ UserLoginResponse instance = new UserLoginResponse();instance.DeserializeMessage(data);return instance; }
        case UserLogoutRequest.cPacketType:{ UserLogoutRequest instance = new UserLogoutRequest();instance.DeserializeMessage(data);return instance; }
        case UserLogoutResponse.cPacketType:{ UserLogoutResponse instance = new UserLogoutResponse();instance.DeserializeMessage(data);return instance; }
        case PS4LoginUserRequest.cPacketType:{ PS4LoginUserRequest instance = new PS4LoginUserRequest();instance.DeserializeMessage(data);return instance; }
        case PS4LoginUserResponse.cPacketType:{ PS4LoginUserResponse instance = new PS4LoginUserResponse();instance.DeserializeMessage(data);return instance; }
        // Deserialize checks nothing beyond the first four bytes. A matching id with a missing or
        // truncated payload is still passed to DeserializeMessage, so any length validation for
        // the rest of the buffer depends on that class's own DeserializeMessage.
        case RequestStoreData.cPacketType:{ RequestStoreData instance = new RequestStoreData();instance.DeserializeMessage(data);return instance; }
        case ResponseStoreData.cPacketType:{ ResponseStoreData instance = new ResponseStoreData();instance.DeserializeMessage(data);return instance; }
        case RequestTargetedOffer.cPacketType:{ RequestTargetedOffer instance = new RequestTargetedOffer();instance.DeserializeMessage(data);return instance; }
        case RequestSceneContent.cPacketType:{ RequestSceneContent instance = new RequestSceneContent();instance.DeserializeMessage(data);return instance; }
        case ResponseSceneContent.cPacketType:{ ResponseSceneContent instance = new ResponseSceneContent();instance.DeserializeMessage(data);return instance; }
        case RequestStoreTransaction.cPacketType:{ RequestStoreTransaction instance = new RequestStoreTransaction();instance.DeserializeMessage(data);return instance; }
        case ResponseStoreTransaction.cPacketType:{ ResponseStoreTransaction instance = new ResponseStoreTransaction();instance.DeserializeMessage(data);return instance; }
        case RequestVirtualCurrencyTransaction.cPacketType:{ RequestVirtualCurrencyTransaction instance = new RequestVirtualCurrencyTransaction();instance.DeserializeMessage(data);return instance; }
        case ResponseVirtualCurrencyTransaction.cPacketType:{ ResponseVirtualCurrencyTransaction instance = new ResponseVirtualCurrencyTransaction();instance.DeserializeMessage(data);return instance; }
        case ResponseHeroLevelRewards.cPacketType:{ ResponseHeroLevelRewards instance = new ResponseHeroLevelRewards();instance.DeserializeMessage(data);return instance; }
        case ResponseLevelCurve.cPacketType:{ ResponseLevelCurve instance = new ResponseLevelCurve();instance.DeserializeMessage(data);return instance; }
        case RequestServerProtoData.cPacketType:{ RequestServerProtoData instance = new RequestServerProtoData();instance.DeserializeMessage(data);return instance; }
        case ResponseDashboardConfigs.cPacketType:{ ResponseDashboardConfigs instance = new ResponseDashboardConfigs();instance.DeserializeMessage(data);return instance; }
        case RequestCraftItem.cPacketType:{ RequestCraftItem instance = new RequestCraftItem();instance.DeserializeMessage(data);return instance; }
        case ResponseCraftItem.cPacketType:{ ResponseCraftItem instance = new ResponseCraftItem();instance.DeserializeMessage(data);return instance; }
        case PushLimitedTimeOffers.cPacketType:{ PushLimitedTimeOffers instance = new PushLimitedTimeOffers();instance.DeserializeMessage(data);return instance; }
        case SteamLoginRequest.cPacketType:{ SteamLoginRequest instance = new SteamLoginRequest();instance.DeserializeMessage(data);return instance; }
        case SteamLoginResponse.cPacketType:{ SteamLoginResponse instance = new SteamLoginResponse();instance.DeserializeMessage(data);return instance; }
        case RequestValidateAccountForSteam.cPacketType:{ RequestValidateAccountForSteam instance = new RequestValidateAccountForSteam();instance.DeserializeMessage(data);return instance; }
        case ResponseValidateAccountForSteam.cPacketType:{ ResponseValidateAccountForSteam instance = new ResponseValidateAccountForSteam();instance.DeserializeMessage(data);return instance; }
        case RequestSubmitConfirmationCode.cPacketType:{ RequestSubmitConfirmationCode instance = new RequestSubmitConfirmationCode();instance.DeserializeMessage(data);return instance; }
        case ResponseSubmitConfirmationCode.cPacketType:{ ResponseSubmitConfirmationCode instance = new ResponseSubmitConfirmationCode();instance.DeserializeMessage(data);return instance; }
        case RequestSubmitSteamConfirmationCode.cPacketType:{ RequestSubmitSteamConfirmationCode instance = new RequestSubmitSteamConfirmationCode();instance.DeserializeMessage(data);return instance; }
        case ResponseSubmitSteamConfirmationCode.cPacketType:{ ResponseSubmitSteamConfirmationCode instance = new ResponseSubmitSteamConfirmationCode();instance.DeserializeMessage(data);return instance; }
        case RequestResendConfirmationCode.cPacketType:{ RequestResendConfirmationCode instance = new RequestResendConfirmationCode();instance.DeserializeMessage(data);return instance; }
        case ResponseResendConfirmationCode.cPacketType:{ ResponseResendConfirmationCode instance = new ResponseResendConfirmationCode();instance.DeserializeMessage(data);return instance; }
        case RequestResendSteamConfirmationCode.cPacketType:{ RequestResendSteamConfirmationCode instance = new RequestResendSteamConfirmationCode();instance.DeserializeMessage(data);return instance; }
        case ResponseResendSteamConfirmationCode.cPacketType:{ ResponseResendSteamConfirmationCode instance = new ResponseResendSteamConfirmationCode();instance.DeserializeMessage(data);return instance; }
        case RequestReconcileSteamDLC.cPacketType:{ RequestReconcileSteamDLC instance = new RequestReconcileSteamDLC();instance.DeserializeMessage(data);return instance; }
        case RequestInitiateSteamTransaction.cPacketType:{ RequestInitiateSteamTransaction instance = new RequestInitiateSteamTransaction();instance.DeserializeMessage(data);return instance; }
        case ResponseInitiateSteamTransaction.cPacketType:{ ResponseInitiateSteamTransaction instance = new ResponseInitiateSteamTransaction();instance.DeserializeMessage(data);return instance; }
        case RequestFinalizeSteamTransaction.cPacketType:{ RequestFinalizeSteamTransaction instance = new RequestFinalizeSteamTransaction();instance.DeserializeMessage(data);return instance; }
        case ResponseFinalizeSteamTransaction.cPacketType:{ ResponseFinalizeSteamTransaction instance = new ResponseFinalizeSteamTransaction();instance.DeserializeMessage(data);return instance; }
        // Making a new message class decodable takes the following, as visible from this switch: a
        // const cPacketType not used by any other listed class, an accessible parameterless
        // constructor, a DeserializeMessage method taking byte[], and an implicit conversion to
        // BotNetMessage. It also needs its own case line. A class that has everything else but no
        // case is never produced, and its bytes come back as null.
        case RequestReportTutorialProgressAnalytics.cPacketType:{ RequestReportTutorialProgressAnalytics instance = new RequestReportTutorialProgressAnalytics();instance.DeserializeMessage(data);return instance; }
        case PushSeasonRollOver.cPacketType:{ PushSeasonRollOver instance = new PushSeasonRollOver();instance.DeserializeMessage(data);return instance; }
        case PushSeasonDaysLeftMessage.cPacketType:{ PushSeasonDaysLeftMessage instance = new PushSeasonDaysLeftMessage();instance.DeserializeMessage(data);return instance; }
        case RequestGuildLeaderboardEntries.cPacketType:{ RequestGuildLeaderboardEntries instance = new RequestGuildLeaderboardEntries();instance.DeserializeMessage(data);return instance; }
        case ResponseGuildLeaderboardEntries.cPacketType:{ ResponseGuildLeaderboardEntries instance = new ResponseGuildLeaderboardEntries();instance.DeserializeMessage(data);return instance; }
        // Whatever DeserializeMessage returns, if anything, is ignored in every case. The result
        // the caller sees is only the state the instance holds after that call has finished.
        case RequestLobbyList.cPacketType:{ RequestLobbyList instance = new RequestLobbyList();instance.DeserializeMessage(data);return instance; }
        case RequestLobbyDetail.cPacketType:{ RequestLobbyDetail instance = new RequestLobbyDetail();instance.DeserializeMessage(data);return instance; }
        case RequestLobbyLockTeams.cPacketType:{ RequestLobbyLockTeams instance = new RequestLobbyLockTeams();instance.DeserializeMessage(data);return instance; }
        case RequestCustomLobbyCreateParty.cPacketType:{ RequestCustomLobbyCreateParty instance = new RequestCustomLobbyCreateParty();instance.DeserializeMessage(data);return instance; }
        case RequestSoloSkirmishLobbyCreate.cPacketType:{ RequestSoloSkirmishLobbyCreate instance = new RequestSoloSkirmishLobbyCreate();instance.DeserializeMessage(data);return instance; }
        case RequestSoloLobbyCreate.cPacketType:{ RequestSoloLobbyCreate instance = new RequestSoloLobbyCreate();instance.DeserializeMessage(data);return instance; }
        case ResponseSoloLobbyCreate.cPacketType:{ ResponseSoloLobbyCreate instance = new ResponseSoloLobbyCreate();instance.DeserializeMessage(data);return instance; }
        case RequestLobbyJoin.cPacketType:{ RequestLobbyJoin instance = new RequestLobbyJoin();instance.DeserializeMessage(data);return instance; }
        case PushLobbyJoined.cPacketType:{ PushLobbyJoined instance = new PushLobbyJoined();instance.DeserializeMessage(data);return instance; }
        case RequestLobbyLeave.cPacketType:{ RequestLobbyLeave instance = new RequestLobbyLeave();instance.DeserializeMessage(data);return instance; }
        case RequestLobbySelectDeck.cPacketType:{ RequestLobbySelectDeck instance = new RequestLobbySelectDeck();instance.DeserializeMessage(data);return instance; }
        case RequestLobbySelectReady.cPacketType:{ RequestLobbySelectReady instance = new RequestLobbySelectReady();instance.DeserializeMessage(data);return instance; }
        case RequestLobbyStartGame.cPacketType:{ RequestLobbyStartGame instance = new RequestLobbyStartGame();instance.DeserializeMessage(data);return instance; }
        case RequestSendLobbyChat.cPacketType:{ RequestSendLobbyChat instance = new RequestSendLobbyChat();instance.DeserializeMessage(data);return instance; }
        case RequestMapList.cPacketType:{ RequestMapList instance = new RequestMapList();instance.DeserializeMessage(data);return instance; }
        case RequestLobbyMap.cPacketType:{ RequestLobbyMap instance = new RequestLobbyMap();instance.DeserializeMessage(data);return instance; }
        case RequestApplyLeaverPenalty.cPacketType:{ RequestApplyLeaverPenalty instance = new RequestApplyLeaverPenalty();instance.DeserializeMessage(data);return instance; }
        case ResponseLobbyRequest.cPacketType:{ ResponseLobbyRequest instance = new ResponseLobbyRequest();instance.DeserializeMessage(data);return instance; }
        case DataLobbyList.cPacketType:{ DataLobbyList instance = new DataLobbyList();instance.DeserializeMessage(data);return instance; }
        case DataLobbyDetail.cPacketType:{ DataLobbyDetail instance = new DataLobbyDetail();instance.DeserializeMessage(data);return instance; }
        case GameMapList.cPacketType:{ GameMapList instance = new GameMapList();instance.DeserializeMessage(data);return instance; }
        case DataLobbyEvent.cPacketType:{ DataLobbyEvent instance = new DataLobbyEvent();instance.DeserializeMessage(data);return instance; }
        case DataStartGame.cPacketType:{ DataStartGame instance = new DataStartGame();instance.DeserializeMessage(data);return instance; }
        case DataLobbyChat.cPacketType:{ DataLobbyChat instance = new DataLobbyChat();instance.DeserializeMessage(data);return instance; }
        case MatchmakingStarted.cPacketType:{ MatchmakingStarted instance = new MatchmakingStarted();instance.DeserializeMessage(data);return instance; }
        case PushMatchmakingGameFound.cPacketType:{ PushMatchmakingGameFound instance = new PushMatchmakingGameFound();instance.DeserializeMessage(data);return instance; }
        case RequestMatchmakingGameFoundSetReady.cPacketType:{ RequestMatchmakingGameFoundSetReady instance = new RequestMatchmakingGameFoundSetReady();instance.DeserializeMessage(data);return instance; }
        case RequestMatchmakingGameFoundSetDeclined.cPacketType:{ RequestMatchmakingGameFoundSetDeclined instance = new RequestMatchmakingGameFoundSetDeclined();instance.DeserializeMessage(data);return instance; }
        case PushMatchmakingGameFoundPlayerReady.cPacketType:{ PushMatchmakingGameFoundPlayerReady instance = new PushMatchmakingGameFoundPlayerReady();instance.DeserializeMessage(data);return instance; }
        case PushMatchmakingGameFoundPlayerDeclined.cPacketType:{ PushMatchmakingGameFoundPlayerDeclined instance = new PushMatchmakingGameFoundPlayerDeclined();instance.DeserializeMessage(data);return instance; }
        case PushMatchmakingGameFoundComplete.cPacketType:{ PushMatchmakingGameFoundComplete instance = new PushMatchmakingGameFoundComplete();instance.DeserializeMessage(data);return instance; }
        case StartMatchmakingSolo.cPacketType:{ StartMatchmakingSolo instance = new StartMatchmakingSolo();instance.DeserializeMessage(data);return instance; }
        case StartMatchmakingParty.cPacketType:{ StartMatchmakingParty instance = new StartMatchmakingParty();instance.DeserializeMessage(data);return instance; }
        case StopMatchmaking.cPacketType:{ StopMatchmaking instance = new StopMatchmaking();instance.DeserializeMessage(data);return instance; }
        case MatchmakingUserUpdate.cPacketType:{ MatchmakingUserUpdate instance = new MatchmakingUserUpdate();instance.DeserializeMessage(data);return instance; }
        // Classes named with Server, Recipient or Player are still returned only as BotNetMessage.
        // Deserialize never inspects the object after DeserializeMessage returns, so whatever
        // state that call leaves behind is exactly what the caller receives.
        case ServerInviteToParty.cPacketType:{ ServerInviteToParty instance = new ServerInviteToParty();instance.DeserializeMessage(data);return instance; }
        case ServerAckInviteToParty.cPacketType:{ ServerAckInviteToParty instance = new ServerAckInviteToParty();instance.DeserializeMessage(data);return instance; }
        case ResponseServerInviteToParty.cPacketType:{ ResponseServerInviteToParty instance = new ResponseServerInviteToParty();instance.DeserializeMessage(data);return instance; }
        case ResponseServerAckInviteToParty.cPacketType:{ ResponseServerAckInviteToParty instance = new ResponseServerAckInviteToParty();instance.DeserializeMessage(data);return instance; }
        case RecipientRequestInviteToParty.cPacketType:{ RecipientRequestInviteToParty instance = new RecipientRequestInviteToParty();instance.DeserializeMessage(data);return instance; }
        case RecipientResponseInviteToParty.cPacketType:{ RecipientResponseInviteToParty instance = new RecipientResponseInviteToParty();instance.DeserializeMessage(data);return instance; }
        // The set of decodable classes is exactly this case list, fixed at compile time. No
        // registry or reflection is consulted, so a class added at run time with a new id stays
        // unknown and decodes as null.
        case PlayerJoinedParty.cPacketType:{ PlayerJoinedParty instance = new PlayerJoinedParty();instance.DeserializeMessage(data);return instance; }
        case ServerLeaveParty.cPacketType:{ ServerLeaveParty instance = new ServerLeaveParty();instance.DeserializeMessage(data);return instance; }
        case ServerAckLeaveParty.cPacketType:{ ServerAckLeaveParty instance = new ServerAckLeaveParty();instance.DeserializeMessage(data);return instance; }
        case PlayerLeftParty.cPacketType:{ PlayerLeftParty instance = new PlayerLeftParty();instance.DeserializeMessage(data);return instance; }
        case PartyClosed.cPacketType:{ PartyClosed instance = new PartyClosed();instance.DeserializeMessage(data);return instance; }
        case ServerPromoteNewLeader.cPacketType:{ ServerPromoteNewLeader instance = new ServerPromoteNewLeader();instance.DeserializeMessage(data);return instance; }
        case ServerAckPromoteNewLeader.cPacketType:{ ServerAckPromoteNewLeader instance = new ServerAckPromoteNewLeader();instance.DeserializeMessage(data);return instance; }
        case NewLeaderSelected.cPacketType:{ NewLeaderSelected instance = new NewLeaderSelected();instance.DeserializeMessage(data);return instance; }
        case RequestPartyStatus.cPacketType:{ RequestPartyStatus instance = new RequestPartyStatus();instance.DeserializeMessage(data);return instance; }
        case ResponsePartyStatus.cPacketType:{ ResponsePartyStatus instance = new ResponsePartyStatus();instance.DeserializeMessage(data);return instance; }
        case RequestPartyChatID.cPacketType:{ RequestPartyChatID instance = new RequestPartyChatID();instance.DeserializeMessage(data);return instance; }
        case ResponsePartyChatID.cPacketType:{ ResponsePartyChatID instance = new ResponsePartyChatID();instance.DeserializeMessage(data);return instance; }
        case RequestKickPlayerFromParty.cPacketType:{ RequestKickPlayerFromParty instance = new RequestKickPlayerFromParty();instance.DeserializeMessage(data);return instance; }
        case ResponseKickPlayerFromParty.cPacketType:{ ResponseKickPlayerFromParty instance = new ResponseKickPlayerFromParty();instance.DeserializeMessage(data);return instance; }
        case PushPlayerKickedFromParty.cPacketType:{ PushPlayerKickedFromParty instance = new PushPlayerKickedFromParty();instance.DeserializeMessage(data);return instance; }
        case RemovePlayerFromPartyLeftGameEarly.cPacketType:{ RemovePlayerFromPartyLeftGameEarly instance = new RemovePlayerFromPartyLeftGameEarly();instance.DeserializeMessage(data);return instance; }
        case RequestPushPartyMemberUpdate.cPacketType:{ RequestPushPartyMemberUpdate instance = new RequestPushPartyMemberUpdate();instance.DeserializeMessage(data);return instance; }
        case PushPartyMemberUpdate.cPacketType:{ PushPartyMemberUpdate instance = new PushPartyMemberUpdate();instance.DeserializeMessage(data);return instance; }
        // RequestCreateFriendRequest and its ByName and ByAccountSUID variants each have their own
        // id. Which class is built depends only on the four id bytes; the payload is never
        // examined to choose between variants. A sender therefore has to write the id of the exact
        // class it means for that class to come out here.
        case RequestCreateFriendRequest.cPacketType:{ RequestCreateFriendRequest instance = new RequestCreateFriendRequest();instance.DeserializeMessage(data);return instance; }
        case RequestCreateFriendRequestByName.cPacketType:{ RequestCreateFriendRequestByName instance = new RequestCreateFriendRequestByName();instance.DeserializeMessage(data);return instance; }
        case ResponseCreateFriendRequestByName.cPacketType:{ ResponseCreateFriendRequestByName instance = new ResponseCreateFriendRequestByName();instance.DeserializeMessage(data);return instance; }
        case RequestCreateFriendRequestByAccountSUID.cPacketType:{ RequestCreateFriendRequestByAccountSUID instance = new RequestCreateFriendRequestByAccountSUID();instance.DeserializeMessage(data);return instance; }
        case ResponseCreateFriendRequestByAccountSUID.cPacketType:{ ResponseCreateFriendRequestByAccountSUID instance = new ResponseCreateFriendRequestByAccountSUID();instance.DeserializeMessage(data);return instance; }
        case RequestDeleteFriend.cPacketType:{ RequestDeleteFriend instance = new RequestDeleteFriend();instance.DeserializeMessage(data);return instance; }
        case ResponseDeleteFriend.cPacketType:{ ResponseDeleteFriend instance = new ResponseDeleteFriend();instance.DeserializeMessage(data);return instance; }
        case RequestAcceptFriendRequest.cPacketType:{ RequestAcceptFriendRequest instance = new RequestAcceptFriendRequest();instance.DeserializeMessage(data);return instance; }
        case ResponseAcceptFriendRequest.cPacketType:{ ResponseAcceptFriendRequest instance = new ResponseAcceptFriendRequest();instance.DeserializeMessage(data);return instance; }
        case RequestDenyFriendRequest.cPacketType:{ RequestDenyFriendRequest instance = new RequestDenyFriendRequest();instance.DeserializeMessage(data);return instance; }
        case ResponseDenyFriendRequest.cPacketType:{ ResponseDenyFriendRequest instance = new ResponseDenyFriendRequest();instance.DeserializeMessage(data);return instance; }
        case RequestGetFriendRequests.cPacketType:{ RequestGetFriendRequests instance = new RequestGetFriendRequests();instance.DeserializeMessage(data);return instance; }
        case ResponseGetFriendRequests.cPacketType:{ ResponseGetFriendRequests instance = new ResponseGetFriendRequests();instance.DeserializeMessage(data);return instance; }
        case RequestGetFriends.cPacketType:{ RequestGetFriends instance = new RequestGetFriends();instance.DeserializeMessage(data);return instance; }
        case ResponseGetFriends.cPacketType:{ ResponseGetFriends instance = new ResponseGetFriends();instance.DeserializeMessage(data);return instance; }
        case FriendRequestReceived.cPacketType:{ FriendRequestReceived instance = new FriendRequestReceived();instance.DeserializeMessage(data);return instance; }
        case FriendRequestAccepted.cPacketType:{ FriendRequestAccepted instance = new FriendRequestAccepted();instance.DeserializeMessage(data);return instance; }
        case FriendRemoved.cPacketType:{ FriendRemoved instance = new FriendRemoved();instance.DeserializeMessage(data);return instance; }
        case FriendPresenceChanged.cPacketType:{ FriendPresenceChanged instance = new FriendPresenceChanged();instance.DeserializeMessage(data);return instance; }
        case PushFriendUpdate.cPacketType:{ PushFriendUpdate instance = new PushFriendUpdate();instance.DeserializeMessage(data);return instance; }
        case GuildPresenceChanged.cPacketType:{ GuildPresenceChanged instance = new GuildPresenceChanged();instance.DeserializeMessage(data);return instance; }
        case RequestRejectGuildApplication.cPacketType:{ RequestRejectGuildApplication instance = new RequestRejectGuildApplication();instance.DeserializeMessage(data);return instance; }
        case ResponseRejectGuildApplication.cPacketType:{ ResponseRejectGuildApplication instance = new ResponseRejectGuildApplication();instance.DeserializeMessage(data);return instance; }
        case RequestRejectGuildInvite.cPacketType:{ RequestRejectGuildInvite instance = new RequestRejectGuildInvite();instance.DeserializeMessage(data);return instance; }
        case ResponseRejectGuildInvite.cPacketType:{ ResponseRejectGuildInvite instance = new ResponseRejectGuildInvite();instance.DeserializeMessage(data);return instance; }
        // Matching is plain equality on the uint, with no masking, range test or flag bits. Ids
        // must match exactly, and two numerically adjacent ids carry no relation to each other as
        // far as Deserialize is concerned.
        case RequestCreateGuild.cPacketType:{ RequestCreateGuild instance = new RequestCreateGuild();instance.DeserializeMessage(data);return instance; }
        case RequestCheckGuildName.cPacketType:{ RequestCheckGuildName instance = new RequestCheckGuildName();instance.DeserializeMessage(data);return instance; }
        case ResponseCheckGuildName.cPacketType:{ ResponseCheckGuildName instance = new ResponseCheckGuildName();instance.DeserializeMessage(data);return instance; }
        case RequestCheckGuildTag.cPacketType:{ RequestCheckGuildTag instance = new RequestCheckGuildTag();instance.DeserializeMessage(data);return instance; }
        case ResponseCheckGuildTag.cPacketType:{ ResponseCheckGuildTag instance = new ResponseCheckGuildTag();instance.DeserializeMessage(data);return instance; }
        case ResponseCreateGuild.cPacketType:{ ResponseCreateGuild instance = new ResponseCreateGuild();instance.DeserializeMessage(data);return instance; }
        case RequestPromoteGuildMember.cPacketType:{ RequestPromoteGuildMember instance = new RequestPromoteGuildMember();instance.DeserializeMessage(data);return instance; }
        case ResponsePromoteGuildMember.cPacketType:{ ResponsePromoteGuildMember instance = new ResponsePromoteGuildMember();instance.DeserializeMessage(data);return instance; }
        case RequestDemoteGuildMember.cPacketType:{ RequestDemoteGuildMember instance = new RequestDemoteGuildMember();instance.DeserializeMessage(data);return instance; }
        case ResponseDemoteGuildMember.cPacketType:{ ResponseDemoteGuildMember instance = new ResponseDemoteGuildMember();instance.DeserializeMessage(data);return instance; }
        case RequestApplyToGuild.cPacketType:{ RequestApplyToGuild instance = new RequestApplyToGuild();instance.DeserializeMessage(data);return instance; }
        case ResponseApplyToGuild.cPacketType:{ ResponseApplyToGuild instance = new ResponseApplyToGuild();instance.DeserializeMessage(data);return instance; }
        case RequestGetApplicationsForGuild.cPacketType:{ RequestGetApplicationsForGuild instance = new RequestGetApplicationsForGuild();instance.DeserializeMessage(data);return instance; }
        case ResponseGetApplicationsForGuild.cPacketType:{ ResponseGetApplicationsForGuild instance = new ResponseGetApplicationsForGuild();instance.DeserializeMessage(data);return instance; }
        case RequestGetGuildInvitesForGuild.cPacketType:{ RequestGetGuildInvitesForGuild instance = new RequestGetGuildInvitesForGuild();instance.DeserializeMessage(data);return instance; }
        case ResponseGetGuildInvitesForGuild.cPacketType:{ ResponseGetGuildInvitesForGuild instance = new ResponseGetGuildInvitesForGuild();instance.DeserializeMessage(data);return instance; }
        case RequestAcceptGuildApplication.cPacketType:{ RequestAcceptGuildApplication instance = new RequestAcceptGuildApplication();instance.DeserializeMessage(data);return instance; }
        case ResponseAcceptGuildApplication.cPacketType:{ ResponseAcceptGuildApplication instance = new ResponseAcceptGuildApplication();instance.DeserializeMessage(data);return instance; }
        case RequestSendGuildInvite.cPacketType:{ RequestSendGuildInvite instance = new RequestSendGuildInvite();instance.DeserializeMessage(data);return instance; }
        case ResponseSendGuildInvite.cPacketType:{ ResponseSendGuildInvite instance = new ResponseSendGuildInvite();instance.DeserializeMessage(data);return instance; }
        case RequestAcceptGuildInvite.cPacketType:{ RequestAcceptGuildInvite instance = new RequestAcceptGuildInvite();instance.DeserializeMessage(data);return instance; }
        case ResponseAcceptGuildInvite.cPacketType:{ ResponseAcceptGuildInvite instance = new ResponseAcceptGuildInvite();instance.DeserializeMessage(data);return instance; }
        case RequestCancelGuildApplication.cPacketType:{ RequestCancelGuildApplication instance = new RequestCancelGuildApplication();instance.DeserializeMessage(data);return instance; }
        case ResponseCancelGuildApplication.cPacketType:{ ResponseCancelGuildApplication instance = new ResponseCancelGuildApplication();instance.DeserializeMessage(data);return instance; }
        case RequestCancelGuildInvite.cPacketType:{ RequestCancelGuildInvite instance = new RequestCancelGuildInvite();instance.DeserializeMessage(data);return instance; }
        case ResponseCancelGuildInvite.cPacketType:{ ResponseCancelGuildInvite instance = new ResponseCancelGuildInvite();instance.DeserializeMessage(data);return instance; }
        case RequestRemoveGuildMember.cPacketType:{ RequestRemoveGuildMember instance = new RequestRemoveGuildMember();instance.DeserializeMessage(data);return instance; }
        case ResponseRemoveGuildMember.cPacketType:{ ResponseRemoveGuildMember instance = new ResponseRemoveGuildMember();instance.DeserializeMessage(data);return instance; }
        case RequestLeaveGuild.cPacketType:{ RequestLeaveGuild instance = new RequestLeaveGuild();instance.DeserializeMessage(data);return instance; }
        case ResponseLeaveGuild.cPacketType:{ ResponseLeaveGuild instance = new ResponseLeaveGuild();instance.DeserializeMessage(data);return instance; }
        case RequestDisbandGuild.cPacketType:{ RequestDisbandGuild instance = new RequestDisbandGuild();instance.DeserializeMessage(data);return instance; }
        case ResponseDisbandGuild.cPacketType:{ ResponseDisbandGuild instance = new ResponseDisbandGuild();instance.DeserializeMessage(data);return instance; }
        case RequestGetGuildDetail.cPacketType:{ RequestGetGuildDetail instance = new RequestGetGuildDetail();instance.DeserializeMessage(data);return instance; }
        case RequestGetGuildDetailByTag.cPacketType:{ RequestGetGuildDetailByTag instance = new RequestGetGuildDetailByTag();instance.DeserializeMessage(data);return instance; }
        case ResponseGetGuildDetail.cPacketType:{ ResponseGetGuildDetail instance = new ResponseGetGuildDetail();instance.DeserializeMessage(data);return instance; }
        case RequestGetPlayerProfile.cPacketType:{ RequestGetPlayerProfile instance = new RequestGetPlayerProfile();instance.DeserializeMessage(data);return instance; }
        case ResponseGetPlayerProfile.cPacketType:{ ResponseGetPlayerProfile instance = new ResponseGetPlayerProfile();instance.DeserializeMessage(data);return instance; }
        case RequestSetGuildMOTD.cPacketType:{ RequestSetGuildMOTD instance = new RequestSetGuildMOTD();instance.DeserializeMessage(data);return instance; }
        case ResponseSetGuildMOTD.cPacketType:{ ResponseSetGuildMOTD instance = new ResponseSetGuildMOTD();instance.DeserializeMessage(data);return instance; }
        case RequestSetGuildDescription.cPacketType:{ RequestSetGuildDescription instance = new RequestSetGuildDescription();instance.DeserializeMessage(data);return instance; }
        case ResponseSetGuildDescription.cPacketType:{ ResponseSetGuildDescription instance = new ResponseSetGuildDescription();instance.DeserializeMessage(data);return instance; }
        // RequestPushGuildMOTD and PushGuildMOTD share most of a name yet are matched by separate
        // constants. The switch never derives one id from another, so each constant stands on its
        // own and must be kept distinct by hand.
        case RequestPushGuildMOTD.cPacketType:{ RequestPushGuildMOTD instance = new RequestPushGuildMOTD();instance.DeserializeMessage(data);return instance; }
        case PushGuildMOTD.cPacketType:{ PushGuildMOTD instance = new PushGuildMOTD();instance.DeserializeMessage(data);return instance; }
        case PushGuildApplicationRejected.cPacketType:{ PushGuildApplicationRejected instance = new PushGuildApplicationRejected();instance.DeserializeMessage(data);return instance; }
        case PushGuildApplicationCancelled.cPacketType:{ PushGuildApplicationCancelled instance = new PushGuildApplicationCancelled();instance.DeserializeMessage(data);return instance; }
        case PushGuildApplicationAdded.cPacketType:{ PushGuildApplicationAdded instance = new PushGuildApplicationAdded();instance.DeserializeMessage(data);return instance; }
        case PushGuildInviteRemoved.cPacketType:{ PushGuildInviteRemoved instance = new PushGuildInviteRemoved();instance.DeserializeMessage(data);return instance; }
        case PushGuildInviteAdded.cPacketType:{ PushGuildInviteAdded instance = new PushGuildInviteAdded();instance.DeserializeMessage(data);return instance; }
        case RequestAssignGuildLeader.cPacketType:{ RequestAssignGuildLeader instance = new RequestAssignGuildLeader();instance.DeserializeMessage(data);return instance; }
        case ResponseAssignGuildLeader.cPacketType:{ ResponseAssignGuildLeader instance = new ResponseAssignGuildLeader();instance.DeserializeMessage(data);return instance; }
        case PushGuildMemberEntryUpdated.cPacketType:{ PushGuildMemberEntryUpdated instance = new PushGuildMemberEntryUpdated();instance.DeserializeMessage(data);return instance; }
        case PushGuildMemberEntryAdded.cPacketType:{ PushGuildMemberEntryAdded instance = new PushGuildMemberEntryAdded();instance.DeserializeMessage(data);return instance; }
        case PushGuildMemberEntryRemoved.cPacketType:{ PushGuildMemberEntryRemoved instance = new PushGuildMemberEntryRemoved();instance.DeserializeMessage(data);return instance; }
        case PushGuildDetailUpdate.cPacketType:{ PushGuildDetailUpdate instance = new PushGuildDetailUpdate();instance.DeserializeMessage(data);return instance; }
        case PushGuildDisbanded.cPacketType:{ PushGuildDisbanded instance = new PushGuildDisbanded();instance.DeserializeMessage(data);return instance; }
        case PushJoinedGuild.cPacketType:{ PushJoinedGuild instance = new PushJoinedGuild();instance.DeserializeMessage(data);return instance; }
        case PushLeftGuild.cPacketType:{ PushLeftGuild instance = new PushLeftGuild();instance.DeserializeMessage(data);return instance; }
        case RequestGuildLeaderboardInfoFromPrevSeason.cPacketType:{ RequestGuildLeaderboardInfoFromPrevSeason instance = new RequestGuildLeaderboardInfoFromPrevSeason();instance.DeserializeMessage(data);return instance; }
        case ResponseGuildLeaderboardInfoFromPrevSeason.cPacketType:{ ResponseGuildLeaderboardInfoFromPrevSeason instance = new ResponseGuildLeaderboardInfoFromPrevSeason();instance.DeserializeMessage(data);return instance; }
        case RequestGuildLeaderboardInfo.cPacketType:{ RequestGuildLeaderboardInfo instance = new RequestGuildLeaderboardInfo();instance.DeserializeMessage(data);return instance; }
        case ResponseGuildLeaderboardInfo.cPacketType:{ ResponseGuildLeaderboardInfo instance = new ResponseGuildLeaderboardInfo();instance.DeserializeMessage(data);return instance; }
        case RequestGetIncomingGuildInvites.cPacketType:{ RequestGetIncomingGuildInvites instance = new RequestGetIncomingGuildInvites();instance.DeserializeMessage(data);return instance; }
        case ResponseGetIncomingGuildInvites.cPacketType:{ ResponseGetIncomingGuildInvites instance = new ResponseGetIncomingGuildInvites();instance.DeserializeMessage(data);return instance; }
        case RequestGetOutgoingGuildApplications.cPacketType:{ RequestGetOutgoingGuildApplications instance = new RequestGetOutgoingGuildApplications();instance.DeserializeMessage(data);return instance; }
        case ResponseGetOutgoingGuildApplications.cPacketType:{ ResponseGetOutgoingGuildApplications instance = new ResponseGetOutgoingGuildApplications();instance.DeserializeMessage(data);return instance; }
        case ClearChatIDForGuild.cPacketType:{ ClearChatIDForGuild instance = new ClearChatIDForGuild();instance.DeserializeMessage(data);return instance; }
        case RequestCheckForAbsenteeLeader.cPacketType:{ RequestCheckForAbsenteeLeader instance = new RequestCheckForAbsenteeLeader();instance.DeserializeMessage(data);return instance; }
        case RequestChangeGuildOpenStatus.cPacketType:{ RequestChangeGuildOpenStatus instance = new RequestChangeGuildOpenStatus();instance.DeserializeMessage(data);return instance; }
        case ResponseChangeGuildOpenStatus.cPacketType:{ ResponseChangeGuildOpenStatus instance = new ResponseChangeGuildOpenStatus();instance.DeserializeMessage(data);return instance; }
        case RequestGetMyGuild.cPacketType:{ RequestGetMyGuild instance = new RequestGetMyGuild();instance.DeserializeMessage(data);return instance; }
        case ResponseGetMyGuild.cPacketType:{ ResponseGetMyGuild instance = new ResponseGetMyGuild();instance.DeserializeMessage(data);return instance; }
        case RequestRecommendedGuilds.cPacketType:{ RequestRecommendedGuilds instance = new RequestRecommendedGuilds();instance.DeserializeMessage(data);return instance; }
        case ResponseRecommendedGuilds.cPacketType:{ ResponseRecommendedGuilds instance = new ResponseRecommendedGuilds();instance.DeserializeMessage(data);return instance; }
        case RequestFindGuilds.cPacketType:{ RequestFindGuilds instance = new RequestFindGuilds();instance.DeserializeMessage(data);return instance; }
        case ResponseFindGuilds.cPacketType:{ ResponseFindGuilds instance = new ResponseFindGuilds();instance.DeserializeMessage(data);return instance; }
        case RequestGetMyGuildDonations.cPacketType:{ RequestGetMyGuildDonations instance = new RequestGetMyGuildDonations();instance.DeserializeMessage(data);return instance; }
        case ResponseGetMyGuildDonations.cPacketType:{ ResponseGetMyGuildDonations instance = new ResponseGetMyGuildDonations();instance.DeserializeMessage(data);return instance; }
        case RequestHostFriendlyGame.cPacketType:{ RequestHostFriendlyGame instance = new RequestHostFriendlyGame();instance.DeserializeMessage(data);return instance; }
        case ResponseHostFriendlyGame.cPacketType:{ ResponseHostFriendlyGame instance = new ResponseHostFriendlyGame();instance.DeserializeMessage(data);return instance; }
        case RequestCancelFriendlyGame.cPacketType:{ RequestCancelFriendlyGame instance = new RequestCancelFriendlyGame();instance.DeserializeMessage(data);return instance; }
        case ResponseCancelFriendlyGame.cPacketType:{ ResponseCancelFriendlyGame instance = new ResponseCancelFriendlyGame();instance.DeserializeMessage(data);return instance; }
        case RequestAcceptFriendlyGame.cPacketType:{ RequestAcceptFriendlyGame instance = new RequestAcceptFriendlyGame();instance.DeserializeMessage(data);return instance; }
        case ResponseAcceptFriendlyGame.cPacketType:{ ResponseAcceptFriendlyGame instance = new ResponseAcceptFriendlyGame();instance.DeserializeMessage(data);return instance; }
        case RequestGetFriendlyGames.cPacketType:{ RequestGetFriendlyGames instance = new RequestGetFriendlyGames();instance.DeserializeMessage(data);return instance; }
        case PushFriendlyGameRequestUpdate.cPacketType:{ PushFriendlyGameRequestUpdate instance = new PushFriendlyGameRequestUpdate();instance.DeserializeMessage(data);return instance; }
        case ResponseGetFriendlyGames.cPacketType:{ ResponseGetFriendlyGames instance = new ResponseGetFriendlyGames();instance.DeserializeMessage(data);return instance; }
        case RequestCreateGuildDonation.cPacketType:{ RequestCreateGuildDonation instance = new RequestCreateGuildDonation();instance.DeserializeMessage(data);return instance; }
        // Deserialize returns a single object and reports no count of bytes consumed. A buffer
        // holding several messages back to back cannot be walked with it, and the id of the wanted
        // message must sit at index 0 of the array passed in.
        case ResponseCreateGuildDonation.cPacketType:{ ResponseCreateGuildDonation instance = new ResponseCreateGuildDonation();instance.DeserializeMessage(data);return instance; }
        case PushGuildDonationUpdate.cPacketType:{ PushGuildDonationUpdate instance = new PushGuildDonationUpdate();instance.DeserializeMessage(data);return instance; }
        case RequestContributeToDonation.cPacketType:{ RequestContributeToDonation instance = new RequestContributeToDonation();instance.DeserializeMessage(data);return instance; }
        case ResponseContributeToDonation.cPacketType:{ ResponseContributeToDonation instance = new ResponseContributeToDonation();instance.DeserializeMessage(data);return instance; }
        case PushInventoryUpdate.cPacketType:{ PushInventoryUpdate instance = new PushInventoryUpdate();instance.DeserializeMessage(data);return instance; }
        case RequestConnectFacebookAccount.cPacketType:{ RequestConnectFacebookAccount instance = new RequestConnectFacebookAccount();instance.DeserializeMessage(data);return instance; }
        case ResponseConnectFacebookAccount.cPacketType:{ ResponseConnectFacebookAccount instance = new ResponseConnectFacebookAccount();instance.DeserializeMessage(data);return instance; }
        case RequestPushRareCardNotification.cPacketType:{ RequestPushRareCardNotification instance = new RequestPushRareCardNotification();instance.DeserializeMessage(data);return instance; }
        case PushFriendNotifications.cPacketType:{ PushFriendNotifications instance = new PushFriendNotifications();instance.DeserializeMessage(data);return instance; }
        case RequestAppInviteAccepted.cPacketType:{ RequestAppInviteAccepted instance = new RequestAppInviteAccepted();instance.DeserializeMessage(data);return instance; }
        case ResponseAppInviteAccepted.cPacketType:{ ResponseAppInviteAccepted instance = new ResponseAppInviteAccepted();instance.DeserializeMessage(data);return instance; }
        case PushPlayerSocialRewardAvailable.cPacketType:{ PushPlayerSocialRewardAvailable instance = new PushPlayerSocialRewardAvailable();instance.DeserializeMessage(data);return instance; }
        case RequestCheckForPlayerSocialRewards.cPacketType:{ RequestCheckForPlayerSocialRewards instance = new RequestCheckForPlayerSocialRewards();instance.DeserializeMessage(data);return instance; }
        case RequestSetIsBlockingNewFriendRequests.cPacketType:{ RequestSetIsBlockingNewFriendRequests instance = new RequestSetIsBlockingNewFriendRequests();instance.DeserializeMessage(data);return instance; }
        case ResponseSetIsBlockingNewFriendRequests.cPacketType:{ ResponseSetIsBlockingNewFriendRequests instance = new ResponseSetIsBlockingNewFriendRequests();instance.DeserializeMessage(data);return instance; }
        case RequestSetIsBlockingFriendlyGames.cPacketType:{ RequestSetIsBlockingFriendlyGames instance = new RequestSetIsBlockingFriendlyGames();instance.DeserializeMessage(data);return instance; }
        case ResponseSetIsBlockingFriendlyGames.cPacketType:{ ResponseSetIsBlockingFriendlyGames instance = new ResponseSetIsBlockingFriendlyGames();instance.DeserializeMessage(data);return instance; }
        case RequestSetIsBlockingFriendlyGamesForFriend.cPacketType:{ RequestSetIsBlockingFriendlyGamesForFriend instance = new RequestSetIsBlockingFriendlyGamesForFriend();instance.DeserializeMessage(data);return instance; }
        case ResponseSetIsBlockingFriendlyGamesForFriend.cPacketType:{ ResponseSetIsBlockingFriendlyGamesForFriend instance = new ResponseSetIsBlockingFriendlyGamesForFriend();instance.DeserializeMessage(data);return instance; }
        case RequestMarkFriendRequestSeen.cPacketType:{ RequestMarkFriendRequestSeen instance = new RequestMarkFriendRequestSeen();instance.DeserializeMessage(data);return instance; }
        case RequestSyncSteamFriends.cPacketType:{ RequestSyncSteamFriends instance = new RequestSyncSteamFriends();instance.DeserializeMessage(data);return instance; }
        case ResponseSyncSteamFriends.cPacketType:{ ResponseSyncSteamFriends instance = new ResponseSyncSteamFriends();instance.DeserializeMessage(data);return instance; }
        // Deserialize makes exactly one DeserializeMessage call per invocation and never calls
        // itself. For RequestMetaBatch and ResponseMetaBatch it therefore builds only the outer
        // object, and anything the class does with the remaining bytes happens inside its own
        // DeserializeMessage.
        case RequestMetaBatch.cPacketType:{ RequestMetaBatch instance = new RequestMetaBatch();instance.DeserializeMessage(data);return instance; }
        case ResponseMetaBatch.cPacketType:{ ResponseMetaBatch instance = new ResponseMetaBatch();instance.DeserializeMessage(data);return instance; }
        // BaseMessageCarrier is the last case but not a fallback. It is chosen only when the id
        // equals its own cPacketType exactly, and an unmatched id still falls through to the
        // return after the switch.
        case BaseMessageCarrier.cPacketType:{ BaseMessageCarrier instance = new BaseMessageCarrier();instance.DeserializeMessage(data);return instance; }
      }
      // Reached only when no case matched, since every case returns. Null rather than an exception
      // is the unknown-id signal. A caller that dereferences the result without checking would hit
      // a NullReferenceException on an unlisted id, and the null check is also how it tells an
      // unknown id apart from a read failure.
      return null;
    }
  }

}
