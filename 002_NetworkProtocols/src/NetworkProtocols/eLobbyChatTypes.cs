/*
 * Lobby chat message kinds; Chat is 0, so it is the default.
 */
namespace NetworkProtocols
{
public enum eLobbyChatTypes { Chat = 0, Taunt = 1 }
}
