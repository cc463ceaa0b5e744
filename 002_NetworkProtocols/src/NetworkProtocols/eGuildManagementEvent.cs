/*
 * Guild management actions, numbered 0 to 5 without gaps; None is 0.
 */
namespace NetworkProtocols
{
public enum eGuildManagementEvent { None = 0, AssignLeader = 1, PromoteMember = 2, DemoteMember = 3, KickMember = 4, LeaveGuild = 5 }
}
