/*
 * Leaderboard operation result; Error is 0, so an unset value reads as Error.
 */
namespace NetworkProtocols
{
public enum eLeaderboardOperationResult { Error = 0, Success = 1 }
}
