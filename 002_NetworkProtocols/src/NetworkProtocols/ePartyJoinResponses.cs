/*
 * Party join responses; no member has 0, so a default value matches no named response.
 */
namespace NetworkProtocols
{
public enum ePartyJoinResponses { Joined = 1, PlayerRefused = 2, ServerRefused = 3 }
}
