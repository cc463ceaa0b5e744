/*
 * Player presence states; no member has 2, so Offline is 1 and Online is 3.
 */
namespace NetworkProtocols
{
public enum ePlayerPresence { PlayerPresence_None = 0, PlayerPresence_Offline = 1, PlayerPresence_Online = 3, PlayerPresence_Matchmaking = 4, PlayerPresence_InLobby = 5, PlayerPresence_InParty = 6, PlayerPresence_InGame = 7 }
}
