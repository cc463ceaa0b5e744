/*
 * Matchmaking states grouped by range: 1 and 2 while searching or creating a lobby, 10 for
 * success, and 20 to 26 for failure reasons, so a check such as value >= 20 matches every failure
 * member.
 */
namespace NetworkProtocols
{
public enum eMatchmakingState { MatchmakingState_None = 0, MatchmakingState_Searching = 1, MatchmakingState_CreatingLobby = 2, MatchmakingState_Success = 10, MatchmakingState_Failed_Unknown = 20, MatchmakingState_Failed_PlayerLeft = 21, MatchmakingState_Failed_PlayerCanceled = 22, MatchmakingState_Failed_PlayerAlreadyMatchmaking = 23, MatchmakingState_Failed_UnknownUser = 24, MatchmakingState_Failed_LobbyTimeout = 25, MatchmakingState_Failed_PlayerLeaverPenalty = 26 }
}
