/*
 * Matchmaking lifecycle events, numbered 0 to 5 without gaps; None is 0.
 */
namespace NetworkProtocols
{
public enum eMatchmakingEvent { None = 0, StartMatchmaking = 1, StopMatchmakingForSession = 2, MarkGamePending = 3, MarkGameLaunched = 4, MarkGameAborted = 5 }
}
