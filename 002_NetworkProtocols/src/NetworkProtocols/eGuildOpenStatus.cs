/*
 * Guild openness settings; Open is 0, so it is the enum's default value.
 */
namespace NetworkProtocols
{
public enum eGuildOpenStatus { Open = 0, AcceptingApplications = 1, InvitiationOnly = 2 }
}
