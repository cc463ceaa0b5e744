/*
 * Guild enrollment kinds: 1 to 3 are join routes, and SystemEvent stands apart at 99.
 */
namespace NetworkProtocols
{
public enum eGuildEnrollmentType { None = 0, OpenJoin = 1, Application = 2, Invitation = 3, SystemEvent = 99 }
}
