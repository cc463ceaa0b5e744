/*
 * Results of inviting a friend to a party: 1 is success, 0 and 2 to 4 are failures.
 */
namespace NetworkProtocols
{
public enum eInviteFriendToParty { InviteFriendToParty_Failure = 0, InviteFriendToParty_Success = 1, InviteFriendToParty_FailureUnavailable = 2, InviteFriendToParty_FailureUneligible = 3, InviteFriendToParty_FailureOffline = 4 }
}
