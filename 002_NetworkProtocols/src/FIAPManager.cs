/*
 * Tracks the in-app purchase packs and runs the client side of store purchases and restores. Init
 * subscribes the static handlers to FStorekit and meta manager events and fills four lookup
 * collections from FMetaProtoPackManager.Packs. BuyPack then finds a pack by store ID, sets
 * mInProgressPurchase, opens a wait dialog and asks FStorekit to buy it. Each store outcome
 * arrives through a subscribed handler, which sends an analytics fact, closes or replaces the one
 * shared mWaitDialog, and usually clears the flag. RestorePurchases uses the same dialog slot with
 * mInProgressRestore, and OnPlayerMetaStateReceived reconciles pack counts or replays a pending
 * receipt. The lookups need Init to have run first, because the collections stay null until then.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using TangoMeta;
/// <summary>
/// Carries the details of one completed store purchase into PurchaseComplete. The constructor sets
/// every string to empty rather than null, so the analytics call gets real values. Pack starts
/// null, but PurchaseComplete reads Pack.StoreID, so a sender has to assign it.
/// </summary>
public class PurchaseCompleteEventData
{
    public PurchaseCompleteEventData()
    {
        ProductId = String.Empty;
        Base64Receipt = String.Empty;
        StoreConfirmationTime = String.Empty;
        IapTransactionData = String.Empty;
        Platform = String.Empty;
        IsProductionBuild = true;
        StoreItemName = String.Empty;
        Pack = null;
    }
    public string ProductId { get; set; }
    public string Base64Receipt { get; set; }
    public string StoreConfirmationTime { get; set; }
    public string IapTransactionData { get; set; }
    public string Platform { get; set; }
    public bool IsProductionBuild { get; set; }
    public string StoreItemName { get; set; }
    public FMetaProtoPack Pack { get; set; }
}
public class FIAPManager
{
    #region Protected Variables

    /// <summary>
    /// Snapshot of PlayerMeta.CountIapPacks, taken before each purchase and after each meta state.
    /// A reconnect compares the live count against it to find packs granted while the client was
    /// offline.
    /// </summary>
    protected static int mOwnedIapPackCount;
    /// <summary>
    /// Counts meta state events since the last Init. A value of 1 marks the first login and larger
    /// values mark reconnects.
    /// </summary>
    private static int mPlayerMetaStateReceivedCount;
    /// <summary>
    /// Set by BuyPack and cleared by most purchase outcome handlers. Together with
    /// mInProgressRestore it drives IAPInProgress.
    /// </summary>
    protected static bool mInProgressPurchase;
    protected static bool mInProgressRestore;
    #endregion // Protected Variables

    #region Public Properties
    /// <summary>
    /// Keyed by pack Name, and only packs with both a Name and a StoreID get in. On a duplicate
    /// name the first pack seen wins.
    /// </summary>
    public static Dictionary<string, FMetaProtoPack> Packs { get; protected set; }
    /// <summary>
    /// Keyed by StoreID, and BuyPack resolves its argument through this map. On a duplicate store
    /// ID the first pack seen wins.
    /// </summary>
    public static Dictionary<string, FMetaProtoPack> StoreIDMap { get; protected set; }
    /// <summary>
    /// Appended once for every accepted pack, so a store ID shared by two packs appears twice here.
    /// </summary>
    public static List<string> StoreIDList { get; protected set; }
    /// <summary>
    /// Keyed by DBID and holding only the same store-backed packs, so a pack with no StoreID cannot
    /// be found by DBID either.
    /// </summary>
    public static Dictionary<uint, FMetaProtoPack> PackDBIDMap { get; protected set; }
    /// <summary>
    /// When true, BuyPack refuses to start a new purchase.
    /// </summary>
    public static bool IAPInProgress { get { return mInProgressPurchase || mInProgressRestore; } }
    public static bool HasEverReceivedMetaState { get { return mPlayerMetaStateReceivedCount >= 1; } }
    #endregion // Public Properties
    #region Public Methods
    /// <summary>
    /// Takes the received token and opens the paystation controlling the transaction in the user's default browser.
    /// </summary>
    /// <param name="token">The xsolla token to use. Null is ignored.</param>
    public static void LaunchXsolla( string token, bool isSandbox, bool useUnitySDK )
    {
        // A null token does nothing, and no browser is opened.
        if( token != null )
        {
            string xsollaUrl = null;
            // The sandbox case uses a different host and adds a sandbox query flag after the
            // token.
            if( !isSandbox )
            {
                xsollaUrl = "https://secure.xsolla.com/paystation2/?access_token=" + token;
            }
            else
            {
                xsollaUrl = "https://sandbox-secure.xsolla.com/paystation2/?access_token=" + token + "&sandbox=true";
            }
            
            // Click up and out to user's default browser for payment.
            UnityEngine.Application.OpenURL( xsollaUrl );

            // Sit back and wait for the user to invoke the tangoscript URL to get past Xsolla's messaging
            // and back into the game.
        }
    }
    /// <summary>
    /// Calls to Log and Error, including the evaluation of their arguments, are removed unless the
    /// DEBUG_IAP symbol is defined.
    /// </summary>
    [Conditional( "DEBUG_IAP" )]
    public static void Log( string str )
    {
        FLog.FinalLog( String.Format( "DEBUG_IAP: {0}", str ),true, null );
    }
    [Conditional( "DEBUG_IAP" )]
    public static void Error( string str )
    {
        FLog.FinalError( String.Format( "DEBUG_IAP: {0}", str ), true, null );
    }
    /// <summary>
    /// Initializes the IAP Manager from the meta pack database.  Sets delegates for FStorekit.
    /// </summary>
    /// <returns>false if the meta pack database holds no packs</returns>
    public static bool Init()
    {
        // Set FStorekit Callbacks
        FStorekit.PurchaseCompleteEvent -= PurchaseComplete;
        // Each handler is removed before it is added, so calling Init again does not register it
        // twice. Removing a handler that was never added does nothing.
        FStorekit.PurchaseCompleteEvent += PurchaseComplete;
        FStorekit.PurchaseCanceledEvent -= PurchaseCanceled;
        FStorekit.PurchaseCanceledEvent += PurchaseCanceled;
        FStorekit.PurchaseConsumeTempErrorEvent -= PurchaseConsumeTempError;
        FStorekit.PurchaseConsumeTempErrorEvent += PurchaseConsumeTempError;
        FStorekit.PurchaseSandboxNotWhitelistedEvent -= PurchaseSandboxNotWhitelisted;
        FStorekit.PurchaseSandboxNotWhitelistedEvent += PurchaseSandboxNotWhitelisted;
        FStorekit.PurchaseErrorTryAgainLaterEvent -= PurchaseErrorTryAgainLater;
        FStorekit.PurchaseErrorTryAgainLaterEvent += PurchaseErrorTryAgainLater;
        FStorekit.ReceiptAlreadyUsedEvent -= ReceiptAlreadyUsed;
        FStorekit.ReceiptAlreadyUsedEvent += ReceiptAlreadyUsed;
        FStorekit.AlreadyHaveGemPassEvent -= AlreadyHaveGemPass;
        FStorekit.AlreadyHaveGemPassEvent += AlreadyHaveGemPass;
        FStorekit.PackLimitReachedEvent -= PackLimitReached;
        FStorekit.PackLimitReachedEvent += PackLimitReached;
        FStorekit.RestorePurchasesSucceededEvent -= RestorePurchasesSucceeded;
        FStorekit.RestorePurchasesSucceededEvent += RestorePurchasesSucceeded;
        FStorekit.RestorePurchasesFailedEvent -= RestorePurchasesFailed;
        FStorekit.RestorePurchasesFailedEvent += RestorePurchasesFailed;
        FStorekit.PurchaseCommandQueuedEvent -= PurchaseCommandQueued;
        FStorekit.PurchaseCommandQueuedEvent += PurchaseCommandQueued;
        
        // Set FApp Callbacks
        FApp.MetaManager.PlayerMetaStateReceivedEvent -= OnPlayerMetaStateReceived;
        FApp.MetaManager.PlayerMetaStateReceivedEvent += OnPlayerMetaStateReceived;
        
        // Init IAPManager data.
        mInProgressPurchase = false;
        mInProgressRestore = false;
        mPlayerMetaStateReceivedCount = 0;
        // New collections replace the old ones, so a repeated Init rebuilds everything from the
        // current pack database.
        Packs = new Dictionary<string, FMetaProtoPack>();
        StoreIDMap = new Dictionary<string, FMetaProtoPack>();
        StoreIDList = new List<string>();
        PackDBIDMap = new Dictionary<uint, FMetaProtoPack>();
        // With an empty database, Init returns false and leaves the four collections empty but not
        // null.
        if( FMetaProtoPackManager.Packs.Count > 0 )
        {
            foreach( KeyValuePair<string, FMetaProtoPack> pair in FMetaProtoPackManager.Packs )
            {
                // Packs lacking a StoreID or a Name are skipped entirely and go into none of the
                // four collections.
                if( !String.IsNullOrEmpty( pair.Value.StoreID ) && !String.IsNullOrEmpty( pair.Value.Name ) )
                {
                    // Example: if two packs share the name "Starter", only the first one
                    // enumerated can be found through GetPackByPackName.
                    if( !Packs.ContainsKey( pair.Value.Name ) )
                    {
                        Packs.Add( pair.Value.Name, pair.Value );
                    }

                    if( !StoreIDMap.ContainsKey( pair.Value.StoreID ) )
                    {
                        StoreIDMap.Add( pair.Value.StoreID, pair.Value );
                    }

                    // Not guarded like the maps, which is why duplicate store IDs repeat in the
                    // list.
                    StoreIDList.Add( pair.Value.StoreID );
                    if( !PackDBIDMap.ContainsKey( pair.Value.DBID ) )
                    {
                        PackDBIDMap.Add( pair.Value.DBID, pair.Value );
                    }
                }
            }
            
            // Returns true whenever the database had any packs, even if the filter accepted none
            // of them.
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// If PlayerMeta is null, the previous snapshot is kept unchanged.
    /// </summary>
    public static void UpdateOwnedIapPackCount()
    {
        if( FApp.PlayerMeta != null )
        {
            mOwnedIapPackCount = FApp.PlayerMeta.CountIapPacks();
        }
    }
    
    /// <summary>
    /// Returns null for an unknown name. A null name throws, because Dictionary rejects null keys.
    /// </summary>
    public static FMetaProtoPack GetPackByPackName( string name )
    {
        FMetaProtoPack ret = null;
        // TryGetValue already yields null on a miss. The explicit assignment only makes the null
        // result obvious.
        if( Packs.TryGetValue( name, out ret ) == false )
        {
            ret = null;
        }
        return ret;
    }
    /// <summary>
    /// Same lookup as above, keyed by the pack's database ID.
    /// </summary>
    public static FMetaProtoPack GetPackByPackDBID( uint packDBID )
    {
        FMetaProtoPack ret = null;
        if( PackDBIDMap.TryGetValue( packDBID, out ret ) == false )
        {
            ret = null;
        }
        return ret;
    }
    /// <summary>
    /// Same lookup as above, keyed by store ID. A null storeID throws.
    /// </summary>
    public static FMetaProtoPack GetPackByStoreID( string storeID )
    {
        FMetaProtoPack ret = null;
        if( StoreIDMap.TryGetValue( storeID, out ret ) == false )
        {
            ret = null;
        }
        return ret;
    }
    #endregion
    #region Protected Methods
    /// <summary>
    /// Handles the on-post-purchase flow of opening packs and granting the pack to the backend.  Does not purchase through iTunes.
    /// </summary>
    /// <param name="data">Details of the completed purchase.</param>
    protected static void PurchaseComplete( PurchaseCompleteEventData data, bool fakePurchase = false )
    {
        // A null payload only clears the purchase flag. The wait dialog and the store page state
        // stay as they were.
        if( data == null )
        {
            mInProgressPurchase = false;
            return;
        }
        // Dereferences data.Pack, so a payload with a null Pack throws here before any UI work
        // runs.
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientIAPFlow( FApp.MetaManager, "IAPMgrPurchaseComplete", data.Pack.StoreID,
            data.Platform, data.IapTransactionData, data.ProductId, data.StoreConfirmationTime, data.Base64Receipt,
            data.IsProductionBuild, data.StoreItemName, data.Pack.ISOCurrencyCode, data.Pack.Cost );
        // Close wait dialog that was shown while purchasing the pack.
        if( mWaitDialog != null )
        {
            mWaitDialog.Close();
            mWaitDialog = null;
        }
        // Adds a handler that unlocks the store item and refreshes the store lists once the player
        // presses Continue on the rewards page. A new handler is added on every completed
        // purchase.
        FApp.HUD.PageRewards.ContinuePressAction += delegate ()
        {
            FApp.HUD.PageStore.ItemInUse = false;
            FApp.HUD.PageStore.RefreshLists = true;
        };

        // A gem pass goes through the gem pass handler. Any other pack refreshes the open-pack
        // button and asks for the newest pack to be opened.
        if( data.Pack.IsGemPass )
        {
            FApp.HUD.PageMultiplayer.HandleBuyGemPass();
        }
        else
        {
            FApp.HUD.PageMultiplayer.RefreshOpenPackButton();
            FApp.HUD.PageMultiplayer.OpenMostRecentPack = true;
        }
        mInProgressPurchase = false;
    }
    /// <summary>
    /// The user or the store cancelled the purchase. Shows the purchase failure dialog, unlocks the
    /// store item and clears the purchase flag.
    /// </summary>
    protected static void PurchaseCanceled( string storeID )
    {
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientIAPFlow( FApp.MetaManager, "IAPMgrPurchaseCancelled", storeID );
        if( mWaitDialog != null )
        {
            mWaitDialog.Close();
            mWaitDialog = null;
        }
        FApp.HUD.OpenOkDialog( FLoc.GetString( "Store.PurchaseFailure.Title", false ),
            FLoc.GetString( "Store.PurchaseFailure.Details", false ) , null, null, null, FUIPage.TransitionStyles.Fade );
        FApp.HUD.PageStore.ItemInUse = false;
        mInProgressPurchase = false;
    }
    /// <summary>
    /// The purchase was queued rather than finished. The buying dialog is swapped for a finalizing
    /// dialog, and mInProgressPurchase stays set, so IAPInProgress keeps blocking new purchases
    /// until another outcome arrives or StopBlocking runs.
    /// </summary>
    protected static void PurchaseCommandQueued( string storeID )
    {
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientIAPFlow( FApp.MetaManager, "IAPMgrPurchaseCommandQueued", storeID );
        if( mWaitDialog != null )
        {
            mWaitDialog.Close();
            mWaitDialog = null;
        }
        // The abort action closes the finalizing dialog and tells the player that processing
        // continues. It neither clears the purchase flag nor nulls mWaitDialog.
        Action abortAction = delegate ()
        {
            if( mWaitDialog != null )
            {
                mWaitDialog.Close();
            }
            FApp.HUD.OpenOkDialog( "Purchase Still Processing", "We will continue finalizing your purchase in the background.", null, null, null, FUIPage.TransitionStyles.Fade );
        };

        mWaitDialog = FApp.HUD.OpenWaitDialog( FLoc.GetString( "FinalizingPurchaseTitle" ), FLoc.GetString( "FinalizingPurchase" ), null, null, null, FUIPage.TransitionStyles.Fade, false, true, 15, abortAction );
    }
    /// <summary>
    /// Consuming the purchase failed for now, and the player chooses between retrying and giving
    /// up. The wait dialog stays open while the question is shown.
    /// </summary>
    protected static void PurchaseConsumeTempError( string storeID )
    {
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientIAPFlow( FApp.MetaManager, "IAPMgrConsumeTempError", storeID );
        // Retrying asks FStorekit to consume again and leaves the purchase flag set, so a later
        // outcome handler is what ends the purchase.
        Action TryAgainAction = delegate ()
        {
            FStorekit.TryAgainConsumeAttempt();
        };
        // Giving up closes the wait dialog, shows the temporary error message, unlocks the store
        // item and clears the purchase flag.
        Action cancelAction = delegate ()
        {
            if( mWaitDialog != null )
            {
                mWaitDialog.Close();
                mWaitDialog = null;
            }
            FApp.HUD.OpenOkDialog( FLoc.GetString( "Store.ConsumeTempError.Title", false ),
                FLoc.GetString( "Store.ConsumeTempError.Details", false ), null, null, null, FUIPage.TransitionStyles.Fade );
            FApp.HUD.PageStore.ItemInUse = false;
            mInProgressPurchase = false;
        };

        FApp.HUD.OpenYesNoDialog( FLoc.GetString( "Store.TempErrorDialog.Title" ),
            FLoc.GetString( "Store.TempErrorDialog.Details" ), FLoc.GetString( "YesButton" ), TryAgainAction, FLoc.GetString( "LaterButton" ), cancelAction, TryAgainAction, cancelAction, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button1 );
    }
    
    /// <summary>
    /// The sandbox account is not allowed to buy. The wait dialog is closed, the sandbox failure
    /// message is shown and the purchase flag is cleared.
    /// </summary>
    protected static void PurchaseSandboxNotWhitelisted( string storeID )
    {
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientIAPFlow( FApp.MetaManager, "IAPMgrPurchaseSBNW", storeID );
        if( mWaitDialog != null )
        {
            mWaitDialog.Close();
            mWaitDialog = null;
        }
        FApp.HUD.OpenOkDialog( FLoc.GetString( "Store.SandboxFailure.Title", false ), FLoc.GetString( "Store.SandboxFailure.Details", false ), null, null, null, FUIPage.TransitionStyles.Fade );
        FApp.HUD.PageStore.ItemInUse = false;
        mInProgressPurchase = false;
    }

    // Purchase failed in a different way.
    protected static void PurchaseErrorTryAgainLater( string storeID )
    {
        // Closes the wait dialog, shows a failure dialog and ends the purchase the same way as the
        // sandbox case.
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientIAPFlow( FApp.MetaManager, "IAPMgrPurchaseError", storeID );
        if( mWaitDialog != null )
        {
            mWaitDialog.Close();
            mWaitDialog = null;
        }
        FApp.HUD.OpenOkDialog( FLoc.GetString( "Store.SandboxFailure.Title", false ), FLoc.GetString( "Store.SandboxFailure.Details", false ), null, null, null, FUIPage.TransitionStyles.Fade );
        FApp.HUD.PageStore.ItemInUse = false;
        mInProgressPurchase = false;
    }
    
    // The receipt was for a store reward pack and is already used. No peeking.
    protected static void ReceiptAlreadyUsed( string storeID )
    {
        // Ends the purchase silently: no message is shown, only the dialog is closed and the store
        // item unlocked.
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientIAPFlow( FApp.MetaManager, "IAPMgrReceiptAlreadyUsed", storeID );
        if( mWaitDialog != null )
        {
            mWaitDialog.Close();
            mWaitDialog = null;
        }
        FApp.HUD.PageStore.ItemInUse = false;
        mInProgressPurchase = false;
    }
    /// <summary>
    /// Handles the player already owning a gem pass. It ends the purchase silently, like
    /// ReceiptAlreadyUsed.
    /// </summary>
    protected static void AlreadyHaveGemPass( string storeID )
    {
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientIAPFlow( FApp.MetaManager, "IAPMgrAlreadyHaveGemPass", storeID );
        if( mWaitDialog != null )
        {
            mWaitDialog.Close();
            mWaitDialog = null;
        }
        FApp.HUD.PageStore.ItemInUse = false;
        mInProgressPurchase = false;
    }
    /// <summary>
    /// Handles the pack limit being reached. It ends the purchase silently, like
    /// ReceiptAlreadyUsed.
    /// </summary>
    protected static void PackLimitReached( string storeID )
    {
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientIAPFlow( FApp.MetaManager, "IAPMgrPackLimitReached", storeID );
        if( mWaitDialog != null )
        {
            mWaitDialog.Close();
            mWaitDialog = null;
        }
        FApp.HUD.PageStore.ItemInUse = false;
        mInProgressPurchase = false;
    }
    // Grants a pack to the backend.
    public static bool Apply( FMetaProtoPack pack, bool repurchase, bool freebie = false )
    {
        // A null pack returns false. Otherwise true only means the grant request was sent by pack
        // name, not that the backend accepted it.
        if( pack == null )
        {
            return false;
        }
        FApp.MetaManager.CallGrantPack( pack.Name );
        return true;
    }
    #endregion
    #region Purchase Calls
    public static bool Buy( FMetaProtoPack pack )
    {
        // Reads pack.StoreID before any check, so a null pack throws here.
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientIAPFlow( FApp.MetaManager, "IAPMgrBuy", pack.StoreID );
        // If the pack has no StoreID or PlayerMeta is null, no store call is made.
        if( !String.IsNullOrEmpty( pack.StoreID ) && FApp.PlayerMeta != null )
        {
            // Takes the count snapshot just before buying, so a later reconnect can tell whether
            // this purchase was granted while offline.
            UpdateOwnedIapPackCount();
            // Purchase the pack.
            FStorekit.Purchase( pack.StoreID );
            // Returns false on both paths. The real result arrives later through the FStorekit
            // events.
            return false;
        }
        return false;
    }
    public static void StopBlocking()
    {
        // Clears only the purchase flag, so a running restore still keeps IAPInProgress true.
        mInProgressPurchase = false;
        // A dialog that is not on stage is left alone, and its reference is kept.
        if( mWaitDialog != null && mWaitDialog.OnStage )
        {
            mWaitDialog.Close();
            mWaitDialog = null;
        }  
    }
    #endregion // Purchase Calls
    #region Public Methods
    //This function takes care of the entire IAP purchase flow.
    public static bool BuyPack( string storeID )
    {
        // The analytics fact is sent even when the request is rejected just below.
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientIAPFlow( FApp.MetaManager, "IAPMgrBuyPack", storeID );
        // Rejects the request while a purchase or restore is running, so only one store flow is
        // active at a time.
        if( IAPInProgress == true )
        {
            return false;
        }
        FMetaProtoPack pack = GetPackByStoreID( storeID );
        if( pack == null )
        {
            return false;
        }
        // The flag is always true, so every accepted purchase blocks and shows a wait dialog.
        bool blockingPurchase = true;
        if( blockingPurchase )
        {
            // The flag is set before the store call, so a handler fired during Buy still sees the
            // purchase as in progress and can clear it.
            mInProgressPurchase = true;
            
            // The dialog is kept in mWaitDialog so that the outcome handlers can close or replace
            // it.
            mWaitDialog = FApp.HUD.OpenWaitDialog( FLoc.GetString( "WaitForPurchaseTitle" ), FLoc.GetString( "WaitForPurchase" ), null, null, null, FUIPage.TransitionStyles.Fade, true );
        }
        // Buy returns false on every path, so BuyPack returns false whether or not the purchase
        // was started.
        bool ret = Buy( pack );
        return ret;
    }

    #endregion // Public Methods

    #region Protected Methods
    #endregion // Protected Methods

    #region Static Methods
    /// <summary>
    /// The one wait dialog slot shared by purchases, restores and meta state handling. Opening a
    /// new dialog overwrites the previous reference.
    /// </summary>
    static protected FPageOkDialog mWaitDialog = null;
    #region Public Methods
    public static void CompleteIAPAction()
    {
        // Close wait dialog that was shown while purchasing the pack.
        if( mWaitDialog != null && mWaitDialog.OnStage )
        {
            mWaitDialog.Close();
            mWaitDialog = null;
        }
    }
    public static void CancelIAPAction()
    {
        // Does the same as CompleteIAPAction: closes the wait dialog if it is on stage and leaves
        // both flags unchanged.
        if( mWaitDialog != null && mWaitDialog.OnStage )
        {
            mWaitDialog.Close();
            mWaitDialog = null;
        }
    }
    /// <summary>
    /// Fills display prices from the pack's own Cost, with no store query. For example, a Cost of 5
    /// gives "$5".
    /// </summary>
    public static void FakeExternalPrices()
    {
        // Only packs reachable by name are updated. A pack dropped as a duplicate name keeps its
        // old price string.
        foreach( KeyValuePair<String, FMetaProtoPack> packVal in Packs )
        {
            packVal.Value.ExternalCostString = String.Format( "${0}", packVal.Value.Cost.ToString() );
            packVal.Value.ExternalCostLoaded = true;
        }
    }
    public static void RestorePurchases()
    {
        // Sets the flag and opens the dialog before the store call, so the restore callbacks find
        // both ready. IAPInProgress is not checked first.
        mInProgressRestore = true;
        mWaitDialog = FApp.HUD.OpenWaitDialog( FLoc.GetString( "RestorePurchases" ), FLoc.GetString( "RestorePurchasesMessage" ), null, null, null, FUIPage.TransitionStyles.Fade, false, true );
        FStorekit.RestorePurchases();
    }
    protected static void RestorePurchasesSucceeded()
    {
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientIAPFlow( FApp.MetaManager, "IAPMgrRestoreSucceeded" );
        // Turns the spinning wait dialog into a confirmation: the OK button is shown, Android back
        // is mapped to it and the spinner stops.
        if( mWaitDialog != null )
        {
            mWaitDialog.SetButton0Visible( true );
            mWaitDialog.SetButton0Text( FLoc.GetString( "OkButton" ) );
            mWaitDialog.AndroidBackButton = FPageOkDialog.AndroidBackButtonType.Button0;
            mWaitDialog.SetBodyText( FLoc.GetString( "RestorePurchasesComplete" ) );
            mWaitDialog.TurnOffSpinner();
            // Drops the reference without closing, so the player dismisses the dialog and no later
            // handler touches it.
            mWaitDialog = null;
        }
        mInProgressRestore = false;
    }
    /// <summary>
    /// Mirrors RestorePurchasesSucceeded but shows the failure text.
    /// </summary>
    protected static void RestorePurchasesFailed()
    {
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientIAPFlow( FApp.MetaManager, "IAPMgrRestoreFailed" );
        if( mWaitDialog != null )
        {
            mWaitDialog.SetButton0Visible( true );
            mWaitDialog.SetButton0Text( FLoc.GetString( "OkButton" ) );
            mWaitDialog.AndroidBackButton = FPageOkDialog.AndroidBackButtonType.Button0;
            mWaitDialog.SetBodyText( FLoc.GetString( "RestorePurchasesFailed" ) );
            mWaitDialog.TurnOffSpinner();
            mWaitDialog = null;
        }
        mInProgressRestore = false;
    }
    /// <summary>
    /// On PlayerMetaState received, reconcile player's owned count of IAPPacks and actual count. 
    /// If they don't match, it likely means that there was a loss of communication after the purchase
    /// but before the pack was registered with the backend i.e. the pack was purchased and consumed 
    /// against the store but not against the developer.
    /// </summary>
    protected static void OnPlayerMetaStateReceived()
    {
        // A new meta state ends any wait dialog left open by a purchase or restore.
        if( mWaitDialog != null )
        {
            mWaitDialog.Close();
            mWaitDialog = null;
        }

        // Queues unopened IAP packs on every meta state, first login and reconnect alike, as long
        // as the player's pack list exists.
        if( FApp.PlayerMeta != null && FApp.PlayerMeta.Packs != null )
        {
            FApp.HUD.PageMultiplayer.QueueUnopenedIAPPacks();
        }

        // Incremented before the test, so the first event after Init gives 1 and takes the login
        // branch.
        mPlayerMetaStateReceivedCount++;
        if( mPlayerMetaStateReceivedCount > 1 )
        {
            // This happens if we disconnect then reconnect. In such a case we should do a pack-check to see if there
            // are any gems that didn't register in the backend (i.e. the player lost connection after a purchase was made
            // but before the back end was notified that the pack was bought).
            if( FApp.PlayerMeta != null )
            {
                // Example: the snapshot is 3 and the backend now reports 4, so a pack was granted
                // while offline and the newest pack is opened without a new purchase.
                if( FApp.PlayerMeta.CountIapPacks() > mOwnedIapPackCount )
                {
                    AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientIAPFlow( FApp.MetaManager, "IAPMgrMetaFixupA" );
                        // Purchase was made offline or otherwise broken. We only need to open the pack and no new purchase flow.
                    FApp.HUD.PageMultiplayer.RefreshOpenPackButton();
                    FApp.HUD.PageMultiplayer.OpenMostRecentPack = true;
                    FApp.HUD.PageRewards.ContinuePressAction += delegate ()
                    {
                        FApp.HUD.PageStore.ItemInUse = false;
                        FApp.HUD.PageStore.RefreshLists = true;
                    };
                }
                // Any reconnect with PlayerMeta present clears the purchase flag, whether or not a
                // pack was found.
                mInProgressPurchase = false;
            }
        }
        else
        {
            // This happens if we log into the game.
            FPlayerData playerData = FApp.PlayerData;
            if( playerData != null )
            {
                // Only the first pending receipt is replayed on each login. Item1 is the item name
                // and Item2 is the receipt.
                if( 0 < playerData.mReceiptsPendingValidation.Count )
                {
                    AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientIAPFlow( FApp.MetaManager, "IAPMgrMetaFixupB" );
                        // Purchase was made offline or otherwise broken. We need to redo the whole purchase flow.
                    string kitemdef_name = playerData.mReceiptsPendingValidation[ 0 ].Item1;
                    string receiptBase64 = playerData.mReceiptsPendingValidation[ 0 ].Item2;
                    if( kitemdef_name.StartsWith( "Store.VisibleName." ) )
                    {
                        // The 18 characters removed are exactly the length of
                        // "Store.VisibleName.", so "Store.VisibleName.Gems" becomes "Gems".
                        kitemdef_name = kitemdef_name.Substring( 18 );
                    }
                    // Sends the receipt back through FStorekit's completion path, which runs the
                    // full purchase flow again.
                    FStorekit.PurchaseComplete( kitemdef_name, receiptBase64, true, false );
                }
            }
        }
        // Refreshes the snapshot after every meta state, so the next reconnect compares against
        // the current count.
        UpdateOwnedIapPackCount();
    }
    #endregion // Public Methods
    #endregion // Static Methods
}
