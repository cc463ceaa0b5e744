/*
 * Chat room leave results; no member has 2, so Failure is 3.
 */
namespace NetworkProtocols
{
public enum eLeaveChatRoomStatus { None = 0, Success = 1, Failure = 3 }
}
