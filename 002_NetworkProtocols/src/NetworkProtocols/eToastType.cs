/*
 * Toast notification kinds: none, presence change or rare card, numbered 0 to 2.
 */
namespace NetworkProtocols
{
public enum eToastType { None = 0, PresenceChanged = 1, RareCard = 2 }
}
