/*
 * Runs in-app purchases through Google Play billing, with Steam and Xsolla paths, and sends each
 * completed purchase to the game server for validation. On Android, Purchase starts a store
 * purchase. The plugin's awaiting-verification callback then either sends single-purchase packs
 * straight to PurchaseComplete or consumes the item first, retrying failed consumes, and the
 * consume-success callback calls PurchaseComplete. PurchaseComplete parses the purchase JSON and
 * stores one FMetaCommandProcessInAppPurchase and its callback in static queue fields. It sends
 * them at once when online, or later from the connectivity-online hook set up in Init, and the
 * callback raises a result-specific static event. Shared static flags for inventory queries and
 * consumes keep those two plugin calls from overlapping, and mLastPurchaseRequestID ties plugin
 * callbacks back to the store ID of the latest request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using System.Linq;
using TangoMeta;

/// <summary>
/// Every member except OnGotToken is static, so the queue fields, in-progress flags and last
/// request ID are shared across the whole process.
/// </summary>
public class FStorekit
{
    // All Platforms
    public static event Action PricesUpdatedEvent;
    /// <summary>
    /// Raised only after the server reports success; the bool is the fakePurchase flag given to
    /// PurchaseComplete, which is true only on the MakeFakePurchase path.
    /// </summary>
    public static event Action<PurchaseCompleteEventData, bool> PurchaseCompleteEvent;
    /// <summary>
    /// Raised with the store ID by PurchaseCanceled, and with the parsed productId when server
    /// validation fails with a validity that no more specific branch handles.
    /// </summary>
    public static event Action<string> PurchaseCanceledEvent;
    /// <summary>
    /// Raised by PurchaseConsumeTempError once the consume retries for mLastPurchaseRequestID have
    /// used up MaxPurchaseConsumeAttemptCount calls.
    /// </summary>
    public static event Action<string> PurchaseConsumeTempErrorEvent;
    /// <summary>
    /// Each of these events is raised from the PurchaseComplete callback for one matching
    /// FMetaCommandValidity value, with the productId parsed from the purchase data.
    /// </summary>
    public static event Action<string> PurchaseSandboxNotWhitelistedEvent;
    public static event Action<string> PurchaseErrorTryAgainLaterEvent;
    
    public static event Action<string> ReceiptAlreadyUsedEvent;

    public static event Action<string> AlreadyHaveGemPassEvent;
    public static event Action<string> PackLimitReachedEvent;

    /// <summary>
    /// Raised each time PurchaseComplete fills the queue, before the command is sent and even when
    /// the device is offline.
    /// </summary>
    public static event Action<string> PurchaseCommandQueuedEvent;
    
    // Android Specific
    public static event Action RestorePurchasesSucceededEvent;
    /// <summary>
    /// RestorePurchasesSucceededEvent is raised after any successful inventory query, and this one
    /// after a failed query; neither carries data.
    /// </summary>
    public static event Action RestorePurchasesFailedEvent;
    /// <summary>
    /// Upper bound on consume calls for one purchase. DoConsumeAttempt makes the first call and
    /// GooglePlayConsumePurchaseFailedEvent retries until the count reaches this value, so at most
    /// 10 consumeProduct calls happen before the temporary-error path.
    /// </summary>
    public const int MaxPurchaseConsumeAttemptCount = 10;
    /// <summary>
    /// True from GoogleIAB.queryInventory until either query callback clears it.
    /// </summary>
    protected static bool mQueryingInventory = false;
    /// <summary>
    /// True from DoConsumeAttempt until a consume callback clears it; both flags feed
    /// IsAsyncCommandInProgress.
    /// </summary>
    protected static bool mConsumingPurchase = false;
    /// <summary>
    /// Store ID of the latest Purchase call, or of the owned purchase found by an inventory query.
    /// Consume calls and PurchaseCanceled use this value, not an ID taken from the plugin callback.
    /// </summary>
    protected static string mLastPurchaseRequestID = null;
    /// <summary>
    /// Reset to zero by Purchase and TryAgainConsumeAttempt; incremented once per consumeProduct
    /// call.
    /// </summary>
    protected static int mLastPurchaseConsumeAttemptCount = 0;
    
    /// <summary>
    /// Gate for DoConsumeAttempt and GooglePlayQueryInventory. While it is true those methods
    /// return without calling the plugin, so a call made then is dropped, not deferred.
    /// </summary>
    public static bool IsAsyncCommandInProgress
    {
        get { return mQueryingInventory || mConsumingPurchase; }
    }

    /// <summary>
    /// One-slot queue. PurchaseComplete overwrites both fields, so if a second purchase completes
    /// before the first is sent, only the second command and callback remain;
    /// CallQueuedProcessCommand clears both after sending.
    /// </summary>
    protected static FMetaCommandProcessInAppPurchase QueuedCommand = null;
    protected static MetaCommandCallback QueuedCallback = null;

    /// <summary>
    /// The Conditional attribute drops every call to Log and Error, including evaluation of the
    /// string argument, unless the calling code is built with the DEBUG_IAP symbol.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG_IAP")]
    public static void Log(string str)
    {
        FLog.FinalLog(string.Format("DEBUG_IAP: {0}", str));
    }

    [System.Diagnostics.Conditional("DEBUG_IAP")]
    public static void Error(string str)
    {
        FLog.FinalError(string.Format("DEBUG_IAP: {0}", str));
    }

    private static AndroidJavaClass mAppObject = new AndroidJavaClass("com.taldenex.heroacademy2.TangoApplication");
    
    /// <summary>
    /// Must run before purchases are made. It hooks the sending of queued server commands to the
    /// connectivity-online event, wires the plugin callbacks and starts billing. It then begins an
    /// inventory query through ProcessPendingReceipts, so purchases left from an earlier session
    /// are picked up.
    /// </summary>
    public static void Init()
    {
        // Whenever connectivity returns, any command that PurchaseComplete queued while offline is
        // sent.
        FApp.MetaManager.ConnectivityOnlineEvent += CallQueuedProcessCommand;
        
        // Android Specific Plugin stuff
        GoogleIABManager.purchaseSucceededEvent -= GooglePlayPurchaseSucceededEvent;
        // Removing each handler before adding it leaves exactly one subscription per handler even
        // if Init runs more than once; removing a handler that is not subscribed has no effect.
        GoogleIABManager.purchaseSucceededEvent += GooglePlayPurchaseSucceededEvent;
        
        GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= GooglePlayPurchaseCompleteAwaitingVerificationEvent;
        GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += GooglePlayPurchaseCompleteAwaitingVerificationEvent;
        
        GoogleIABManager.billingSupportedEvent -= GooglePlayBillingSupportedEvent;
        GoogleIABManager.billingSupportedEvent += GooglePlayBillingSupportedEvent;
        
        GoogleIABManager.billingNotSupportedEvent -= GooglePlayBillingNotSupportedEvent;
        GoogleIABManager.billingNotSupportedEvent += GooglePlayBillingNotSupportedEvent;
        
        GoogleIABManager.queryInventorySucceededEvent -= GooglePlayQueryInventorySucceededEvent;
        GoogleIABManager.queryInventorySucceededEvent += GooglePlayQueryInventorySucceededEvent;
        
        GoogleIABManager.queryInventoryFailedEvent -= GooglePlayQueryInventoryFailedEvent;
        GoogleIABManager.queryInventoryFailedEvent += GooglePlayQueryInventoryFailedEvent;
        
        GoogleIABManager.purchaseFailedEvent -= GooglePlayPurchaseFailedEvent;
        GoogleIABManager.purchaseFailedEvent += GooglePlayPurchaseFailedEvent;
        
        GoogleIABManager.consumePurchaseSucceededEvent -= GooglePlayConsumePurchaseSucceededEvent;
        GoogleIABManager.consumePurchaseSucceededEvent += GooglePlayConsumePurchaseSucceededEvent;
        
        GoogleIABManager.consumePurchaseFailedEvent -= GooglePlayConsumePurchaseFailedEvent;
        GoogleIABManager.consumePurchaseFailedEvent += GooglePlayConsumePurchaseFailedEvent;

        // Billing support is reported back through billingSupportedEvent or
        // billingNotSupportedEvent, and only the supported path triggers a further inventory
        // query.
        GoogleIAB.init(FVersionInfo.GooglePlayPublicKey);

        // If this query is still outstanding when billing-supported arrives, the second query from
        // that handler is dropped by the IsAsyncCommandInProgress check.
        ProcessPendingReceipts();
    }

    /// <summary>
    /// Routes a purchase reported by the plugin. Packs marked SinglePurchase are recorded as
    /// pending and validated without consuming. Everything else, including purchase data whose
    /// productId matches no pack, is consumed first; for a consumable pack, DoConsumeAttempt runs
    /// here and PurchaseComplete follows later from GooglePlayConsumePurchaseSucceededEvent.
    /// </summary>
    public static void GooglePlayServerVerifySucceededEvent(string purchaseData, string signature, bool isRestore)
    {
        Dictionary<string, object> dict = JsonExtensions.dictionaryFromJson(purchaseData);
        string productID = string.Empty;
        // A missing productId key leaves productID as the empty string for the pack lookup.
        if (dict.ContainsKey("productId"))
        {
            productID = dict["productId"].ToString();
        }
        
        FMetaProtoPack pack = FIAPManager.GetPackByStoreID(productID); 
        
        if (pack != null && pack.SinglePurchase)
        {
            // On a restore the receipt is not added to the pending list here, but PurchaseComplete
            // still sends it for validation.
            if (FApp.PlayerData != null && !isRestore)
            {
                FApp.PlayerData.AddReceiptPendingValidation(purchaseData, signature);
            }

            PurchaseComplete(purchaseData, signature, isRestore, false);    
        }
        else
        {
            // The consume targets mLastPurchaseRequestID, not the productId parsed above, and it
            // is skipped entirely if a query or another consume is in flight.
            DoConsumeAttempt();
        }
    }
    
    /// <summary>
    /// Retry entry after a temporary consume error: resetting the counter grants a fresh budget of
    /// MaxPurchaseConsumeAttemptCount calls.
    /// </summary>
    public static void TryAgainConsumeAttempt()
    {
        mLastPurchaseConsumeAttemptCount = 0;
        DoConsumeAttempt();
    }

    /// <summary>
    /// Sets the consume flag and counts the attempt before calling the plugin, so the count
    /// includes the call in flight; the result arrives in one of the two consume callbacks.
    /// </summary>
    static void DoConsumeAttempt()
    {
        if (IsAsyncCommandInProgress) return;
        mConsumingPurchase = true;
        mLastPurchaseConsumeAttemptCount++;
        
        GoogleIAB.consumeProduct(mLastPurchaseRequestID);
    }
    
    /// <summary>
    /// Plugin callback for a failed or cancelled purchase: it records analytics, then runs the
    /// shared handler with fromInventory false.
    /// </summary>
    public static void GooglePlayPurchaseFailedEvent(string error, int response)
    {
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientIAPFlow(FApp.MetaManager,
                                                                        "SKGoogPurchaseFailed");
        GooglePlayPurchaseFailedEventInternal(error, response, false);
    }
    
    /// <summary>
    /// Cancels the pack of the most recent request, not one named by the error. It then runs an
    /// inventory query so that a purchase which did go through is still picked up; callers passing
    /// fromInventory true skip that query.
    /// </summary>
    public static void GooglePlayPurchaseFailedEventInternal(string error, int response, bool fromInventory)
    {
        PurchaseCanceled(mLastPurchaseRequestID, error);
        
        if (!fromInventory)
        {
            ProcessPendingReceipts();
        }
    }
    
    /// <summary>
    /// Analytics only; the purchase itself is processed from the awaiting-verification callback.
    /// </summary>
    public static void GooglePlayPurchaseSucceededEvent(GooglePurchase purchase)
    {
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientIAPFlow(FApp.MetaManager,
                                                                        "SKGoogPurchaseSucceeded");
    }
    
    /// <summary>
    /// A consumed purchase is recorded as pending validation here, then handed to PurchaseComplete
    /// with its original JSON and signature.
    /// </summary>
    public static void GooglePlayConsumePurchaseSucceededEvent(GooglePurchase purchase)
    {
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientIAPFlow(FApp.MetaManager,
                                                                        "SKGoogConsumeSucceeded");

        // This fixed non-empty string is used when the plugin supplies no signature, so the
        // pending-receipt entry and PurchaseComplete always get a non-empty receipt value.
        string signature = "12345";
        if (!string.IsNullOrEmpty(purchase.signature))
        {
            signature = purchase.signature;
        }

        if (FApp.PlayerData != null)
        {
            FApp.PlayerData.AddReceiptPendingValidation(purchase.originalJson, signature);
        }

        // Cleared before PurchaseComplete, which may send the server command at once; from here on
        // IsAsyncCommandInProgress is false unless a query is running.
        mConsumingPurchase = false;
        PurchaseComplete(purchase.originalJson, signature, false, false);
    }
    
    public static void GooglePlayConsumePurchaseFailedEvent(string error)
    {
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientIAPFlow(FApp.MetaManager,
                                                                        "SKGoogConsumeFailed");
        // For now, let's keep retrying the consume until we get success
        mConsumingPurchase = false;
        // The retry calls consumeProduct directly, not through DoConsumeAttempt, so it does not
        // pass the IsAsyncCommandInProgress check. Trace: attempt 1 fails with count 1, the retry
        // sets 2, and so on; the tenth failure finds count 10 and ends in
        // PurchaseConsumeTempError.
        if (mLastPurchaseConsumeAttemptCount < MaxPurchaseConsumeAttemptCount)
        {
            mLastPurchaseConsumeAttemptCount++;
            GoogleIAB.consumeProduct(mLastPurchaseRequestID);
        }
        else
        {
            PurchaseConsumeTempError(mLastPurchaseRequestID);
        }
    }
    
    public static void GooglePlayBillingSupportedEvent()
    {
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientIAPFlow(FApp.MetaManager,
                                                                        "SKGoogBillingSupported");
        // If a query or consume is already in flight, this query is skipped by the gate in
        // GooglePlayQueryInventory.
        GooglePlayQueryInventory(); //just to double check that there are no pending receipts
    }

    /// <summary>
    /// Builds the query from every pack with a non-empty StoreID, marks the query in flight, and
    /// asks the plugin for prices and owned purchases. The answer arrives in
    /// GooglePlayQueryInventorySucceededEvent or GooglePlayQueryInventoryFailedEvent.
    /// </summary>
    public static void GooglePlayQueryInventory()
    {
        if (IsAsyncCommandInProgress) return;
        
        List<string> productIDList = new List<string>();
        
        foreach (KeyValuePair<string, FMetaProtoPack>keyval in FIAPManager.Packs)
        {
            FMetaProtoPack pack = keyval.Value;
            if (!string.IsNullOrEmpty(pack.StoreID))
            {
                productIDList.Add(pack.StoreID);
            }
        }

        mQueryingInventory = true;
        GoogleIAB.queryInventory(productIDList.ToArray());
    }

    public static void GooglePlayBillingNotSupportedEvent(string error)
    {
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientIAPFlow(FApp.MetaManager,
                                                                        "SKGoogBillingNotSupported");
    }

    /// <summary>
    /// Store prices come in millionths of the currency unit, so 4990000 becomes 4.99f. A float
    /// holds about seven significant digits, so very large amounts lose precision.
    /// </summary>
    private static float ConvertPriceInMicrosToFloat(Int64 priceInMicros)
    {
        return (priceInMicros / 1000000.0f);
    }
    
    /// <summary>
    /// Handles a query result in three steps: it pushes prices for skus that have both a productId
    /// and price text, validates at most one owned purchase, then reports the restore as succeeded.
    /// </summary>
    public static void GooglePlayQueryInventorySucceededEvent(List<GooglePurchase> purchases, List<GoogleSkuInfo> skuInfos)
    {
        // Cleared first, so a consume started from the verification path below is not blocked by
        // this query's own flag.
        mQueryingInventory = false;
        
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientIAPFlow(FApp.MetaManager,
                                                                        "SKGoogQuerySucceeded");

        string purchasesLogString = "null";
        
        if (purchases != null)
        {
            purchasesLogString = purchases.Count.ToString();
        }

        string skuInfosLogString = "null";
        
        if (skuInfos != null)
        {
            skuInfosLogString = skuInfos.Count.ToString();
        }
        
        List<string> productIDList = new List<string>();
        List<string> priceList = new List<string>();
        List<string> currencyList = new List<string>();
        List<float> priceValueList = new List<float>();
        
        // The four lists grow together, one entry per kept sku, so ProductsFetched receives arrays
        // of equal length; a sku with a blank productId or price is dropped from all four.
        foreach (GoogleSkuInfo skuInfo in skuInfos)
        {
            if (string.IsNullOrEmpty(skuInfo.productId) ||
                string.IsNullOrEmpty(skuInfo.price))
            {
                continue;
            }

            productIDList.Add(skuInfo.productId);
            priceList.Add(skuInfo.price);
            priceValueList.Add(ConvertPriceInMicrosToFloat(skuInfo.priceAmountMicros));
            currencyList.Add(skuInfo.priceCurrencyCode);
        }

        ProductsFetched(
            productIDList.ToArray(),
            priceList.ToArray(),
            currencyList.ToArray(),
            priceValueList.ToArray());

        // Only the first owned purchase whose productId maps to a pack is processed per query, and
        // the rest wait for a later query such as the one run after a purchase failure. Setting
        // mLastPurchaseRequestID first makes any consume that follows target this product.
        foreach(GooglePurchase purchase in purchases)
        {
            FMetaProtoPack pack = FIAPManager.GetPackByStoreID(purchase.productId);

            if (pack == null)
                continue;

            mLastPurchaseRequestID = purchase.productId;

            GooglePlayPurchaseCompleteAwaitingVerificationInternal(purchase.originalJson, purchase.signature, true);
            break;
        }

        // Raised whether or not an owned purchase was found.
        RestorePurchasesComplete();
    }

    public static void GooglePlayQueryInventoryFailedEvent(string error)
    {
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientIAPFlow(FApp.MetaManager,
                                                                        "SKGoogQueryFailed");
        // Clearing the flag lets the next RestorePurchases run. The error text is passed on, but
        // the failed event carries no data.
        mQueryingInventory = false;
        RestorePurchasesFailed(error);
    }
    
    /// <summary>
    /// Plugin callback for a completed purchase whose JSON and signature still need handling; all
    /// of that goes through GooglePlayServerVerifySucceededEvent.
    /// </summary>
    public static void GooglePlayPurchaseCompleteAwaitingVerificationEvent(string purchaseData, string signature)
    {
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientIAPFlow(FApp.MetaManager,
                                                                        "SKGoogAwaitingVerification");
        GooglePlayPurchaseCompleteAwaitingVerificationInternal(purchaseData, signature, false);
    }
    
    /// <summary>
    /// Both the live purchase and the inventory path arrive here and take the same route, with
    /// isRestore passed as false.
    /// </summary>
    public static void GooglePlayPurchaseCompleteAwaitingVerificationInternal(string purchaseData, string signature, bool fromInventory)
    {
        GooglePlayServerVerifySucceededEvent(purchaseData, signature, false);
    }
    //----------------------------------------------

    public static void SetAllPricing(string name, bool loaded)
    {
        // Gives every pack in StoreIDMap the same displayed price text and loaded flag.
        foreach (KeyValuePair<string, FMetaProtoPack> IDToPack in FIAPManager.StoreIDMap)
        {
            IDToPack.Value.ExternalCostString = name;
            IDToPack.Value.ExternalCostLoaded = loaded;
        }
    }

    /// <summary>
    /// Coroutine that waits two seconds of scaled game time, then completes the purchase with a
    /// random unsigned number as the receipt and fakePurchase true, which is passed on to
    /// PurchaseCompleteEvent. It must be started as a Unity coroutine to run.
    /// </summary>
    public static IEnumerator MakeFakePurchase(string storeID)
    {
        yield return new WaitForSeconds(2.0f);
        string fakeReceipt = FRandom.Generic.NextUInt32().ToString();
        PurchaseComplete(storeID, fakeReceipt, false, true);
    }

    void OnGotToken(string token)
    {
        if (string.IsNullOrEmpty(token))
        {
            return;
        }
    }
    
    static void StartFakeIAP(string storeID)
    {
    }

    /// <summary>
    /// Looks up the pack and asks the server for a payment token under the pack's localized name.
    /// Once the server answers, blocking stops, and the payment flow opens only when the call
    /// succeeded and both returned objects are the token command and result types.
    /// </summary>
    static void StartXsollaIAP(string storeID)
    {
        FMetaProtoPack pack = FIAPManager.GetPackByStoreID(storeID);

        if (pack == null)
        {
            return;
        }

        // The localization key is built from the pack name: a pack named Gems100 reads
        // Store.VisibleName.Gems100.
        string localizedName = FLoc.GetString(string.Format("Store.VisibleName.{0}", pack.Name));
        FApp.MetaManager.CallGenerateXsollaToken(storeID, localizedName,
            (FMetaCommand returnedCommand, FMetaCommandResult result) =>
            {
                FIAPManager.StopBlocking();
                if (result.WasSuccessful())
                {
                    FMetaCommandGenerateXsollaToken xsollaTokenCommand = returnedCommand as FMetaCommandGenerateXsollaToken;
                    if (xsollaTokenCommand != null)
                    {
                        FMetaCommandGenerateXsollaTokenResult xsollaTokenResult = result as FMetaCommandGenerateXsollaTokenResult;
                        if (xsollaTokenResult != null)
                        {
                            FIAPManager.LaunchXsolla(xsollaTokenResult.XsollaToken, xsollaTokenResult.IsSandbox, false);
                        }
                    }
                }
            });
    }

    /// <summary>
    /// Starts a Steam transaction on the server. The callback only ends blocking; the purchase
    /// continues when Steam reports authorization to OnSteamMicroTransactionAuthorizationResponse.
    /// </summary>
    static void StartSteamIAP(string storeID)
    {
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientIAPFlow(FApp.MetaManager,
                                                                        "SKStartSteamIAP", storeID);

        // A true result from TryConcernBlock aborts the purchase before any server call is made.
        if (FApp.MetaManager.TryConcernBlock(true))
        {
            return;
        }

        FMetaProtoPack pack = FIAPManager.GetPackByStoreID(storeID);

        if (pack == null)
        {
            return;
        }

        FTangoSession session = FApp.MetaManager.GetSession();

        if (session == null)
        {
            return;
        }

        string localizedName = FLoc.GetString(string.Format("Store.VisibleName.{0}", pack.Name));
        FApp.MetaManager.CallSteamInitTxn(storeID, localizedName,
                                       (FMetaCommand returnedCommand, FMetaCommandResult result) =>
                                       {
                                           FIAPManager.StopBlocking();
                                           return;
                                       });
    }

    /// <summary>
    /// Finalizes a Steam order only after every check passes: no concern block, a live session,
    /// authorization granted, this game's app ID and a non-zero order ID. A failed check returns
    /// without any event.
    /// </summary>
    public static void OnSteamMicroTransactionAuthorizationResponse(bool authorized, int appId, ulong orderId)
    {
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientIAPFlow(FApp.MetaManager,
                                                                        "SKSteamAuthResponse",
                                                                        iapTransactionData: orderId.ToString());
        
        if (FApp.MetaManager.TryConcernBlock(true))
        {
            return;
        }

        FTangoSession session = FApp.MetaManager.GetSession();

        if (session == null)
        {
            return;
        }

        if (!authorized)
        {
            return;
        }

        // Responses for any other app ID are ignored.
        if (appId != FConfig.SteamAppId)
        {
            return;
        }

        if (orderId == 0)
        {
            return;
        }

        FApp.MetaManager.CallSteamFinalizeTxn(orderId, (FMetaCommand returnedCommand, FMetaCommandResult result) =>
        {
            // The finalize result names the pack by database ID. The order ID string serves as the
            // receipt both for the pending list and for PurchaseComplete, so the later removal by
            // base64Receipt uses the same value.
            FPlayerData playerData = FApp.PlayerData;
            FMetaCommandSteamFinalizeTransactionResult finalizeResult = result as FMetaCommandSteamFinalizeTransactionResult;
            if (finalizeResult != null && playerData != null)
            {
                FMetaProtoPack pack = FIAPManager.GetPackByPackDBID(finalizeResult.PackDBID);
                if (pack != null)
                {
                    string orderIDString = finalizeResult.OrderID.ToString();
                    FApp.PlayerData.AddReceiptPendingValidation(pack.StoreName, orderIDString);
                    PurchaseComplete(pack.StoreID, orderIDString, false, false);
                }
            }
        });
    }

    /// <summary>
    /// Starts a Google Play purchase; resetting the attempt counter here gives each new purchase
    /// its own consume budget. The store ID saved here is what later consume and cancel calls use.
    /// </summary>
    public static void Purchase(string storeID)
    {
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientIAPFlow(FApp.MetaManager,
                                                                        "SKPurchase", storeID);
        mLastPurchaseRequestID = storeID;
        mLastPurchaseConsumeAttemptCount = 0;

        // A new GUID string goes to the plugin as the second argument, so no two requests share
        // that value.
        Guid productGuid = Guid.NewGuid();
        GoogleIAB.purchaseProduct(storeID, productGuid.ToString());
    }

    /// <summary>
    /// On Android, restoring is an inventory query. The outcome arrives through
    /// RestorePurchasesSucceededEvent or RestorePurchasesFailedEvent, or not at all if another
    /// query or consume is in flight.
    /// </summary>
    public static void RestorePurchases()
    {
        GooglePlayQueryInventory();
    }

    /// <summary>
    /// Returns false for every store ID, empty or not.
    /// </summary>
    public static bool IsNonConsumablePurchased(string storeID)
    {
        if (string.IsNullOrEmpty(storeID))
        {
            return false;
        }

        return false;
    }

    //------------------
    // Android Callbacks
    //------------------

    public static void ProductsFetchFailed()
    {
    }

    /// <summary>
    /// Applies store prices to packs by index. The four arrays must match in length, or nothing is
    /// updated and PricesUpdated is not called; IDs with no pack are skipped.
    /// </summary>
    public static void ProductsFetched(string[] idList, string[] priceList, string[] currencyList, float[] priceValueList)
    {
        if (idList.Length != priceList.Length ||
            idList.Length != currencyList.Length ||
            idList.Length != priceValueList.Length)
        {
            return;
        }

        for(int i = 0; i < idList.Length; i++)
        {
            string id = idList[i];
            FMetaProtoPack pack = FIAPManager.GetPackByStoreID(id);

            if (pack == null)
            {
                continue;
            }

            pack.ExternalCostString = priceList[i];
            pack.ISOCurrencyCode = currencyList[i];
            pack.Cost = priceValueList[i];
            if (pack.ISOCurrencyCode == "USD")
            {
                // USDCost is in cents. Cost 4.99f converts to decimal 4.99, because the
                // float-to-decimal conversion keeps at most seven significant digits, and times
                // 100 gives 499; the int cast truncates any remainder. Other currencies leave
                // USDCost unchanged.
                pack.USDCost = (int)((decimal)pack.Cost * 100);
            }
            pack.ExternalCostLoaded = true;
        }

        PricesUpdated();
    }

    /// <summary>
    /// Refreshes the store page when both the HUD and its page exist, then notifies listeners; it
    /// runs after every ProductsFetched whose arrays matched.
    /// </summary>
    public static void PricesUpdated()
    {
        if (FApp.HUD != null &&
            FApp.HUD.PageStore != null)
        {
            FApp.HUD.PageStore.RefreshAllItems();
        }

        if (PricesUpdatedEvent != null)
        {
            PricesUpdatedEvent();
        }
    }

    /// <summary>
    /// Turns a store purchase into one queued server validation command, plus a callback that
    /// reports the outcome. Nothing is queued if no meta state has ever arrived or if the parsed
    /// productId matches no pack. base64Receipt is the signature on Google, the order ID on Steam
    /// and a random number for fake purchases.
    /// </summary>
    public static void PurchaseComplete(string purchaseData, string base64Receipt, bool repurchase, bool fakePurchase)
    {
        int purchasesPendingValidation = 0;
        if (FApp.PlayerData != null)
        {
            purchasesPendingValidation = FApp.PlayerData.mReceiptsPendingValidation.Count;
        }

        if (FIAPManager.HasEverReceivedMetaState == false)
        {
            return;
        }

        string productId = string.Empty;
        string developerPayload = string.Empty;
        string platform = string.Empty;
        string iapTransactionData = string.Empty;
        
        string packageName = string.Empty;
        string purchaseToken = string.Empty;
        string orderId = string.Empty;
        
        // purchaseData is read as the store's JSON; any absent key leaves its field as an empty
        // string.
        Dictionary<string, object> dict = JsonExtensions.dictionaryFromJson(purchaseData);
        if (dict != null)
        {
            if (dict.ContainsKey("productId"))
            {
                productId = dict["productId"].ToString();
            }
            if (dict.ContainsKey("developerPayload"))
            {
                developerPayload = dict["developerPayload"].ToString();
            }
            
            if (dict.ContainsKey("packageName"))
            {
                packageName = dict["packageName"].ToString();
            }
            
            if (dict.ContainsKey("purchaseToken"))
            {
                purchaseToken = dict["purchaseToken"].ToString();
            }

            if (dict.ContainsKey("orderId"))
            {
                orderId = dict["orderId"].ToString();
            }
        }

        platform = "android";
        iapTransactionData = purchaseData;
        
        FMetaProtoPack pack = FIAPManager.GetPackByStoreID( productId );

        if (pack == null)
        {
            return;
        }

        // The pack's ISO code becomes the award currency when it parses as an AwardCurrencyType;
        // any other code falls back to USD, while paidCost still comes from the pack's local Cost.
        AwardCurrencyType currencyType = AwardCurrencyType.USD;
        if (!FEnum.TryParse(pack.ISOCurrencyCode, out currencyType))
        {
            currencyType = AwardCurrencyType.USD;
        }
        
        // The cost sent to the server and to attribution is the store's local-currency price in
        // decimal form, so 4.99f becomes 4.99.
        decimal paidCost = (decimal)pack.Cost;
        
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientIAPFlow(FApp.MetaManager,
                                                                        "SKPurchaseComplete",
                                                                        null,
                                                                        platform,
                                                                        iapTransactionData,
                                                                        productId,
                                                                        null,
                                                                        base64Receipt,
                                                                        null,
                                                                        null,
                                                                        null,
                                                                        null,
                                                                        purchaseData,
                                                                        repurchase,
                                                                        fakePurchase);
        QueuedCommand = null;
        if (QueuedCommand == null)
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientIAPFlow(FApp.MetaManager,
                                                                            "SKQueuedProcessIAPCommand",
                                                                            null,
                                                                            platform,
                                                                            iapTransactionData,
                                                                            productId,
                                                                            null,
                                                                            base64Receipt,
                                                                            null,
                                                                            null,
                                                                            null,
                                                                            null,
                                                                            purchaseData,
                                                                            repurchase,
                                                                            fakePurchase);
            // The command carries the parsed purchase fields plus currency and cost. platform is
            // always android here, including on the Steam and fake-purchase paths.
            QueuedCommand = new FMetaCommandProcessInAppPurchase(productId, 
                                                                platform, 
                                                                base64Receipt, 
                                                                packageName, 
                                                                purchaseToken, 
                                                                orderId, 
                                                                developerPayload,
                                                                currencyType,
                                                                paidCost); // product id is the store id
        }
        
        // The callback captures this call's local values, so it reports on this purchase even
        // though it runs later. Assigning it replaces any callback still waiting in the queue.
        QueuedCallback = delegate(FMetaCommand returnedCommand, FMetaCommandResult result) {
            // On success the receipt leaves the pending list and listeners get the full event
            // data, with the confirmation time as UTC in yyyy-MM-ddTHH:mm:ssZ form.
            if (result.WasSuccessful())
            {
                if (FApp.PlayerData != null)
                {
                    FApp.PlayerData.RemoveReceiptPendingValidation(base64Receipt);
                }

                string timestampZulu = FApp.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");

                PurchaseCompleteEventData purchaseCompleteEventData = new PurchaseCompleteEventData();
                purchaseCompleteEventData.Platform = platform;
                purchaseCompleteEventData.IapTransactionData = iapTransactionData;
                purchaseCompleteEventData.ProductId = productId;
                purchaseCompleteEventData.Pack = pack;
                purchaseCompleteEventData.StoreConfirmationTime = timestampZulu;
                purchaseCompleteEventData.Base64Receipt = base64Receipt;
                purchaseCompleteEventData.IsProductionBuild = true;
                
                string storeItemName = string.Empty;

                purchaseCompleteEventData.StoreItemName = storeItemName;
                
                FMetaCommandProcessInAppPurchase processIAPCommand = returnedCommand as FMetaCommandProcessInAppPurchase;
                
                if (processIAPCommand != null)
                {
                    // Appsflyer tracking for in-app purchases (but not test validations)
                    if (!processIAPCommand.IsTest)
                    {
                        FMetaCommandProcessInAppPurchaseResult iapResult =
                            result as FMetaCommandProcessInAppPurchaseResult;

                        if (iapResult != null)
                        {
                            // Revenue is reported as paidCost, the local-currency price, together
                            // with the parsed currency code and the sandbox flag from the server
                            // result.
                            Dictionary<string, string> appsflyerEventValues = new Dictionary<string, string>();
                            appsflyerEventValues.Add("af_content_id", productId);
                            appsflyerEventValues.Add("af_content_type", pack.StoreCategory);
                            appsflyerEventValues.Add("af_currency", currencyType.ToString());
                            appsflyerEventValues.Add("af_revenue", paidCost.ToString());
                            appsflyerEventValues.Add("af_is_sandbox", iapResult.IsSandbox.ToString());
                            AppsFlyer.trackRichEvent("af_purchase", appsflyerEventValues);
                        }
                    }
                }
                
                AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientIAPFlow(FApp.MetaManager,
                                                                                "SKProcessIAPSuccess",
                                                                                null,
                                                                                platform,
                                                                                iapTransactionData,
                                                                                productId,
                                                                                null,
                                                                                base64Receipt,
                                                                                null,
                                                                                null,
                                                                                null,
                                                                                null,
                                                                                purchaseData,
                                                                                repurchase,
                                                                                fakePurchase);
                
                if (PurchaseCompleteEvent != null)
                {
                    PurchaseCompleteEvent(purchaseCompleteEventData, fakePurchase);
                }
            }
            else
            {
                // Failure branches. Each records analytics and raises its own event, and every
                // branch except ReceiptErrorTryAgainLater also removes the receipt from the
                // pending list, so only that case leaves it there.
                if (result.Validity == FMetaCommandValidity.AccountNotWhitelistedForSandboxIAP)
                {
                    AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientIAPFlow(FApp.MetaManager,
                                                                                    "SKProcessIAPSBNW",
                                                                                    null,
                                                                                    platform,
                                                                                    iapTransactionData,
                                                                                    productId,
                                                                                    null,
                                                                                    base64Receipt,
                                                                                    null,
                                                                                    null,
                                                                                    null,
                                                                                    null,
                                                                                    purchaseData,
                                                                                    repurchase,
                                                                                    fakePurchase);
                                                                                    
                    if (FApp.PlayerData != null)
                    {
                        FApp.PlayerData.RemoveReceiptPendingValidation(base64Receipt);
                    }

                    if (PurchaseSandboxNotWhitelistedEvent != null)
                    {
                        PurchaseSandboxNotWhitelistedEvent(productId);
                    }
                }
                else if (result.Validity == FMetaCommandValidity.ReceiptErrorTryAgainLater)
                {
                    AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientIAPFlow(FApp.MetaManager,
                                                                                    "SKProcessIAPError",
                                                                                    null,
                                                                                    platform,
                                                                                    iapTransactionData,
                                                                                    productId,
                                                                                    null,
                                                                                    base64Receipt,
                                                                                    null,
                                                                                    null,
                                                                                    null,
                                                                                    null,
                                                                                    purchaseData,
                                                                                    repurchase,
                                                                                    fakePurchase);
                    if (PurchaseErrorTryAgainLaterEvent != null)
                    {
                        PurchaseErrorTryAgainLaterEvent(productId);
                    }
                }
                else if (result.Validity == FMetaCommandValidity.ReceiptAlreadyUsed)
                {
                    AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientIAPFlow(FApp.MetaManager,
                                                                                    "SKProcessReceiptUsed",
                                                                                    null,
                                                                                    platform,
                                                                                    iapTransactionData,
                                                                                    productId,
                                                                                    null,
                                                                                    base64Receipt,
                                                                                    null,
                                                                                    null,
                                                                                    null,
                                                                                    null,
                                                                                    purchaseData,
                                                                                    repurchase,
                                                                                    fakePurchase);
                                                                                    
                    if (FApp.PlayerData != null)
                    {
                        FApp.PlayerData.RemoveReceiptPendingValidation(base64Receipt);
                    }

                    if (ReceiptAlreadyUsedEvent != null)
                    {
                        ReceiptAlreadyUsedEvent(productId);
                    }
                }
                else if (result.Validity == FMetaCommandValidity.PurchaseAwardBlocked_AlreadyHaveGemPass)
                {
                    AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientIAPFlow(FApp.MetaManager,
                                                                                    "SKProcessAlreadyHaveGemPack",
                                                                                    null,
                                                                                    platform,
                                                                                    iapTransactionData,
                                                                                    productId,
                                                                                    null,
                                                                                    base64Receipt,
                                                                                    null,
                                                                                    null,
                                                                                    null,
                                                                                    null,
                                                                                    purchaseData,
                                                                                    repurchase,
                                                                                    fakePurchase);
                    
                    if (FApp.PlayerData != null)
                    {
                        FApp.PlayerData.RemoveReceiptPendingValidation(base64Receipt);
                    }

                    if (AlreadyHaveGemPassEvent != null)
                    {
                        AlreadyHaveGemPassEvent(productId);
                    }
                }
                else if (result.Validity == FMetaCommandValidity.PurchaseAwardBlocked_PackLimitReached)
                {
                    AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientIAPFlow(FApp.MetaManager,
                                                                                    "SKProcessPackLimitReached",
                                                                                    null,
                                                                                    platform,
                                                                                    iapTransactionData,
                                                                                    productId,
                                                                                    null,
                                                                                    base64Receipt,
                                                                                    null,
                                                                                    null,
                                                                                    null,
                                                                                    null,
                                                                                    purchaseData,
                                                                                    repurchase,
                                                                                    fakePurchase);
                    if (FApp.PlayerData != null)
                    {
                        FApp.PlayerData.RemoveReceiptPendingValidation(base64Receipt);
                    }

                    if (PackLimitReachedEvent != null)
                    {
                        PackLimitReachedEvent(productId);
                    }
                }
                else
                {
                    // Any other validity is reported to listeners the same way as a cancellation.
                    AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientIAPFlow(FApp.MetaManager,
                                                                                    "SKProcessReceiptGenFail",
                                                                                    null,
                                                                                    platform,
                                                                                    iapTransactionData,
                                                                                    productId,
                                                                                    null,
                                                                                    base64Receipt,
                                                                                    null,
                                                                                    null,
                                                                                    null,
                                                                                    null,
                                                                                    purchaseData,
                                                                                    repurchase,
                                                                                    fakePurchase);
                    if (FApp.PlayerData != null)
                    {
                        FApp.PlayerData.RemoveReceiptPendingValidation(base64Receipt);
                    }
                    
                    if (PurchaseCanceledEvent != null)
                    {
                        PurchaseCanceledEvent(productId);
                    }
                }
            }
        };
        
        // Listeners hear about the queued command before it is sent, including when it has to wait
        // for connectivity.
        if (PurchaseCommandQueuedEvent != null)
        {
            PurchaseCommandQueuedEvent(productId);
        }

        // When offline, the command stays queued until ConnectivityOnlineEvent calls
        // CallQueuedProcessCommand.
        if (FApp.MetaManager.ConnectivityStatus == ConnectivityStatus.Online)
        {
            CallQueuedProcessCommand();
        }
    }

    /// <summary>
    /// Sends the queued command only when both command and callback are set, then clears both so
    /// that a later online event does not send the same purchase again.
    /// </summary>
    protected static void CallQueuedProcessCommand()
    {
        if (QueuedCommand != null && QueuedCallback != null)
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientIAPFlow(FApp.MetaManager,
                                                                            "SKCallQueuedProcessCommand");
            FApp.MetaManager.Call(QueuedCommand, QueuedCallback, true);

            QueuedCommand = null;
            QueuedCallback = null;
        }
    }

    /// <summary>
    /// Ignores invalid store IDs and unknown packs. Otherwise it resets the pack's purchase state
    /// through CancelPurchase and notifies listeners with the store ID.
    /// </summary>
    public static void PurchaseCanceled(string storeID, string error)
    {
        if (!FCoreUtil.Valid(storeID))
        {
            return;
        }

        FMetaProtoPack pack = FIAPManager.GetPackByStoreID(storeID);

        if (pack == null)
        {
            return;
        }

        pack.CancelPurchase();

        if (PurchaseCanceledEvent != null)
        {
            PurchaseCanceledEvent(storeID);
        }
    }

    /// <summary>
    /// Same checks and CancelPurchase as PurchaseCanceled, but raises PurchaseConsumeTempErrorEvent
    /// instead; TryAgainConsumeAttempt restarts the consume with a fresh count.
    /// </summary>
    public static void PurchaseConsumeTempError(string storeID)
    {
        if (!FCoreUtil.Valid(storeID))
        {
            return;
        }

        FMetaProtoPack pack = FIAPManager.GetPackByStoreID(storeID);

        if (pack == null)
        {
            return;
        }
        pack.CancelPurchase();

        if (PurchaseConsumeTempErrorEvent != null)
        {
            PurchaseConsumeTempErrorEvent(storeID);
        }
    }

    public static void RestorePurchasesComplete()
    {
        if (RestorePurchasesSucceededEvent != null)
        {
            RestorePurchasesSucceededEvent();
        }
    }
    
    /// <summary>
    /// The error string is not passed on to listeners.
    /// </summary>
    public static void RestorePurchasesFailed(string errorString)
    {
        if (RestorePurchasesFailedEvent != null)
        {
            RestorePurchasesFailedEvent();
        }
    }
    
    public static void ServerURLUpdated()
    {
    }

    /// <summary>
    /// Pending receipts are found by querying the store's owned purchases, the same path as
    /// RestorePurchases.
    /// </summary>
    public static void ProcessPendingReceipts()
    {
        RestorePurchases();
    }
}
