/*
 * Quest reward kinds: none, experience or skulls, numbered 0 to 2.
 */
namespace NetworkProtocols
{
public enum eQuestRewardType { None = 0, Experience = 1, Skulls = 2 }
}
