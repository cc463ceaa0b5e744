/*
 * Guild messaging changes; no member has 3 or 4, so ChangeOpenStatus is 5.
 */
namespace NetworkProtocols
{
public enum eGuildMessagingEvent { None = 0, ChangeMOTD = 1, ChangeDescription = 2, ChangeOpenStatus = 5 }
}
