/*
 * Store transaction outcomes; Success is 0, so an unset or default value reads as Success.
 */
namespace NetworkProtocols
{
public enum eStoreTransactionRequestStatus { Success = 0, AccountUnknown = 1, OfferInvalid = 2, OfferNotYetStarted = 3, OfferHasEnded = 4, OfferQuantityExceeded = 5, Failure = 6, InvalidTransactionID = 7 }
}
