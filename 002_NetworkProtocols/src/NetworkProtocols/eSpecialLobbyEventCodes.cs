/*
 * Result codes for special lobby events: 0 none, 1 success, 2 failure.
 */
namespace NetworkProtocols
{
public enum eSpecialLobbyEventCodes { None = 0, Success = 1, Failure = 2 }
}
