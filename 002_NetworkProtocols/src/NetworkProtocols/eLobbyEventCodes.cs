/*
 * Lobby event codes run 1 to 6 and then 10 and 11; no member has 7, 8 or 9.
 */
namespace NetworkProtocols
{
public enum eLobbyEventCodes { LobbyEventCodes_None = 0, LobbyClosed = 1, LobbyLeft = 2, GameServerCrashed = 3, LaunchCountdownUpdate = 4, GameCanceled = 5, DeckUnselected = 6, PlayersLobbyDNE = 10, PlayerLeftMatchmadeLobby = 11 }
}
