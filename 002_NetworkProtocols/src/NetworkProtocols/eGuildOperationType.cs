/*
 * Guild operation codes, numbered 0 to 12 without gaps, with None at 0, the default of an unset
 * field.
 */
namespace NetworkProtocols
{
public enum eGuildOperationType { None = 0, CreateGuild = 1, AcceptApplication = 2, MemberLeft = 3, MemberPromoted = 4, MemberDemoted = 5, LeaderAssigned = 6, MemberKicked = 7, AcceptInvite = 8, MemberJoined = 9, AbsenteeLeaderReplaced = 10, OpenStatusChanged = 11, MemberUsernameChanged = 12 }
}
