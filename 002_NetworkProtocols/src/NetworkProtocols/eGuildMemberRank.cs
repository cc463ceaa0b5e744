/*
 * Guild ranks rise from Member 1 to Leader 3, so rank >= Officer matches officers and leaders.
 */
namespace NetworkProtocols
{
public enum eGuildMemberRank { None = 0, Member = 1, Officer = 2, Leader = 3 }
}
