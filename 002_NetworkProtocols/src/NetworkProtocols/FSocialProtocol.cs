/*
 * Defines numeric status codes for accepting or denying friend requests, with a separate accept
 * failure for players who are already friends.
 */
namespace NetworkProtocols
{
    public enum eAcceptFriendRequestStatus : int
    {
        AcceptFriendRequestStatus_Failure = 0,
        AcceptFriendRequestStatus_Success = 1,
        AcceptFriendRequestStatus_FailureAlreadyFriends = 2
    }

    public enum eDenyFriendRequestStatus : int
    {
        DenyFriendRequestStatus_Failure = 0,
        DenyFriendRequestStatus_Success = 1,
    }
}
