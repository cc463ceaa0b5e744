/*
 * Matchmaking types; no member has 1 to 4, so Versus is 5 and CoOp is 6.
 */
namespace NetworkProtocols
{
public enum eMatchmakingType { None = 0, Versus = 5, CoOp = 6 }
}
