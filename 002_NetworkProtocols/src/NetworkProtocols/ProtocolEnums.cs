/*
 * Declares the status, type and result codes of the master-server messages as enums; many have no
 * members, and in each one that has members 0 is a None or Failure value, so a zeroed or default
 * field reads as that.
 */
namespace NetworkProtocols
{
// Status and type codes that travel as 4-byte ints. Only the members the client names are listed:
// ArrayManager casts without checking, so any other code passes through as its number.
public enum eAccountDataEventCodes { }
/// <summary>
/// A value of a memberless enum still carries any int, and its ToString gives the bare number.
/// </summary>
public enum eApplicationStatus { }
public enum eApproximatePopulation { }
public enum eApproximateWaitTime { }
public enum eAuthLoginUserStatus { AuthLoginUserStatus_Failure = 0, AuthLoginUserStatus_Success = 1 }
public enum eAuthRegisterUserStatus { }
public enum eChatEntryType { None = 0 }
/// <summary>
/// Every member but None is offered as a reason on the report page.
/// </summary>
public enum eChatReportReason { None = 0, Spam = 1, Harassment = 2, OffensiveLanguage = 3, Cheating = 4 }
public enum eChatReportStatus { None = 0, Success = 1 }
public enum eChatRoomType { None = 0, Global = 1, Guild = 2 }
public enum eChatSystemMessageType { None = 0 }
public enum eClientHandshakeOutcome { }
public enum eContentSize { }
public enum eContentType { }
public enum eCraftingOperationStatus { Failure = 0, Success = 1 }
public enum eCreateChatRoomStatus { }
/// <summary>
/// These numbers match eFriendRequestActionStatus: in both, 2 and 3 mean the originator or the
/// recipient is over the friend limit.
/// </summary>
public enum eCreateFriendRequestStatus { CreateFriendRequestStatus_Failure = 0, CreateFriendRequestStatus_Success = 1, CreateFriendRequestStatus_OriginatorOverFriendLimit = 2, CreateFriendRequestStatus_RecipientOverFriendLimit = 3 }
public enum eDeleteFriendStatus { DeleteFriendStatus_Failure = 0, DeleteFriendStatus_Success = 1 }
public enum eFacebookOperationStatus { Failure = 0, Success = 1 }
public enum eFriendOperationStatus { Failure = 0, Success = 1 }
public enum eFriendRequestActionStatus { Failure = 0, Success = 1, Failure_OriginatorOverFriendLimit = 2, Failure_RecipientOverFriendLimit = 3 }
public enum eFriendlyGameOperationStatus { Failure = 0, Success = 1 }
public enum eFriendlyGameRequestStatus { None = 0 }
public enum eGameType { None = 0, TangoVersus = 1, TangoCoOp = 2 }
public enum eGetFriendRequestsStatus { }
public enum eGetFriendsStatus { }
public enum eGetGlobalChatRoomStatus { None = 0 }
public enum eGuildApplicationApprovalEvent { }
/// <summary>
/// This enum has no failure member; 0 is None, and any code other than 0 or 1 comes through as its
/// bare number.
/// </summary>
public enum eGuildOperationStatus { None = 0, Success = 1 }
/// <summary>
/// There are two success values, Succeeded (1) and Succeeded_LobbyClosed (2), so testing only for 1
/// misses a success where the lobby closed.
/// </summary>
public enum eLobbyRequestResult { LobbyRequest_None = 0, LobbyRequest_Succeeded = 1, LobbyRequest_Succeeded_LobbyClosed = 2, LobbyRequest_Failed_NotEveryoneReady = 3 }
public enum ePriceCurrencyType { None = 0 }
public enum eRegistrationStatus { }
public enum eSceneID { }
public enum eTutorialProgressAnalytics { }
public enum eVirtualCurrencyTransactionStatus { Failure = 0, Success = 1 }
}
