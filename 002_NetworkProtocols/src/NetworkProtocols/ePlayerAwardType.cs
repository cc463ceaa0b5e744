/*
 * Kinds of player award, numbered 0 to 6; NoReward is 0, the default.
 */
namespace NetworkProtocols
{
public enum ePlayerAwardType { NoReward = 0, LootTable = 1, Skulls = 2, CardGUID = 3, XP = 4, Artifact = 5, Gold = 6 }
}
