/*
 * Lobby states: setup and idle are 1 and 2, and game phases run 20 to 26 in order, so no member
 * has 3 to 19.
 */
namespace NetworkProtocols
{
public enum eLobbyState { LobbyState_None = 0, LobbyState_Setup = 1, LobbyState_Idle = 2, LobbyState_Game_SelectTeam = 20, LobbyState_Game_SelectCharacters = 21, LobbyState_Game_Launching = 22, LobbyState_Game_InGame = 23, LobbyState_Game_PostGame = 24, LobbyState_Game_Finished = 25, LobbyState_Game_Closed = 26 }
}
