/*
 * Social reward kinds: None at 0, or a single app-invite reward at 1.
 */
namespace NetworkProtocols
{
public enum eSocialRewardType { None = 0, FacebookAppInvite = 1 }
}
