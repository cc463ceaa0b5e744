/*
 * Social reward operation result; Failure is 0, so an unset value reads as Failure.
 */
namespace NetworkProtocols
{
public enum eSocialRewardOperationStatus { Failure = 0, Success = 1 }
}
