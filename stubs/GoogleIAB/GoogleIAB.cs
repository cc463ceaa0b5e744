// Stand-in for the Google Play in-app billing plugin: there is no Play Store here, so billing is not supported and nothing is ever bought (unpaid).
using System;
using System.Collections.Generic;

public class GooglePurchase
{
	public string productId;
	public string originalJson;
	public string signature;
}

public class GoogleSkuInfo
{
	public string productId;
	public string price;
	public long priceAmountMicros;
	public string priceCurrencyCode;
}

public static class GoogleIABManager
{
	public static event Action billingSupportedEvent;
	public static event Action<string> billingNotSupportedEvent;
	public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static event Action<string> queryInventoryFailedEvent;
	public static event Action<GooglePurchase> purchaseSucceededEvent;
	public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
	public static event Action<string, int> purchaseFailedEvent;
	public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
	public static event Action<string> consumePurchaseFailedEvent;

	internal static void RaiseBillingNotSupported(string error)
	{
		if (billingNotSupportedEvent != null) {
			billingNotSupportedEvent(error);
		}
	}

	internal static void RaiseQueryInventoryFailed(string error)
	{
		if (queryInventoryFailedEvent != null) {
			queryInventoryFailedEvent(error);
		}
	}

	internal static void RaisePurchaseFailed(string error, int response)
	{
		if (purchaseFailedEvent != null) {
			purchaseFailedEvent(error, response);
		}
	}

	internal static void RaiseConsumePurchaseFailed(string error)
	{
		if (consumePurchaseFailedEvent != null) {
			consumePurchaseFailedEvent(error);
		}
	}
}

public static class GoogleIAB
{
	/// <summary>
	/// The billing response code for "billing unavailable".
	/// </summary>
	public const int cBillingUnavailable = 3;
	const string cUnavailable = "Billing service unavailable on device";

	public static string PublicKey { get; private set; }

	public static void init(string publicKey)
	{
		PublicKey = publicKey;
		// Raises billingNotSupportedEvent at once, before init returns, whatever the key, while
		// the plugin reports billing support later, through a callback from the Play billing
		// service.
		GoogleIABManager.RaiseBillingNotSupported(cUnavailable);
	}

	public static void queryInventory(string[] skus)
	{
		// The skus are ignored, and every query fails.
		GoogleIABManager.RaiseQueryInventoryFailed(cUnavailable);
	}

	public static void purchaseProduct(string sku, string developerPayload)
	{
		UnityEngine.Debug.Log("GoogleIAB: purchase of " + sku + " failed: " + cUnavailable);
		GoogleIABManager.RaisePurchaseFailed(cUnavailable, cBillingUnavailable);
	}

	public static void consumeProduct(string sku)
	{
		GoogleIABManager.RaiseConsumePurchaseFailed(cUnavailable);
	}
}
