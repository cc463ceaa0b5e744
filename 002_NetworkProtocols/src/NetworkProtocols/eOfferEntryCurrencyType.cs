/*
 * Currencies an offer entry can be priced in; None is 0.
 */
namespace NetworkProtocols
{
public enum eOfferEntryCurrencyType { None = 0, Gold = 1, Skulls = 2 }
}
