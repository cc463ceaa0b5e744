using System;
using RobotAnalyticsUnitySDK;

/// <summary>
/// For tracking user complete an IAP
/// </summary>
[Serializable]
public class AnalyticsFactTangoClientIAPFlow : RobotAnalyticsClientEvent
{
    #region Model
    
    /// <summary>
    /// A key used to identify the type of IAP flow action
    /// </summary>
    public string ClientActionKey { get; set; }

    public string StoreID { get; set; }

    public string Platform { get; set; }

    public string IAPTransactionData { get; set; }

    public string ProductID { get; set; }

    public string StoreConfirmationTime { get; set; }

    public string Base64Receipt { get; set; }

    /// <summary>
    /// Whether this is a release or development build
    /// </summary>
    public bool? IsProductionBuild { get; set; }

    /// <summary>
    /// Normally corresponds to shop item id/name
    /// </summary>
    public string StoreItemName { get; set; }

    /// <summary>
    /// Normally corresponds to shop item currency type for ISO code
    /// </summary>
    public string ISOCurrencyCode { get; set; }

    /// <summary>
    /// Normally corresponds to shop item cost
    /// </summary>
    public float? Cost { get; set; }

    /// <summary>
    /// Normally won't be supplied, but maybe on iOS?
    /// </summary>
    public string PurchaseData { get; set; }

    /// <summary>
    /// To tell GA or logdb whether this is a repurchase
    /// </summary>
    public bool? Repurchase { get; set; }

    /// <summary>
    /// Currently needed for IAP success on the client until the new server version gets deployed
    /// </summary>
    public bool? FakePurchase { get; set; }

    /// <summary>
    /// Only the category is checked; every purchase field is copied as given, including nulls, with
    /// no length limit or format check.
    /// </summary>
    public bool FillData(FPlayerData playerData, string clientActionName,
        string storeID = null, string platform = null, string iapTransactionData = null,
        string productID = null, string storeConfirmationTime = null, string base64Receipt = null,
        bool? isProductionBuild = null, string storeItemName = null, string isoCurrencyCode = null,
        float? cost = null, string purchaseData = null,
        bool? repurchase = null, bool? fakePurchase = null)
    {

        // playerData is only checked for null and not read; a null value still stops the event.
        if (playerData == null)
        {
            return false;
        }

        // Grab our client's event corresponding to the IAP button we've hit
        TangoMeta.FClientAction clientAction =
            TangoMeta.FMeta.ClientAnalyticsManager.GetClientActionFromName(clientActionName);
        if (clientAction == null)
        {
            return false;
        }

        // Verify correct click cat
        if (clientAction.Category != TangoMeta.FClientActionCategory.IAPFlow)
        {
            return false;
        }

        // The optional arguments default to null, so a caller that passes only the action name
        // gets an event whose purchase fields are all null.
        ClientActionKey = clientAction.ClientActionKey;
        StoreID = storeID;
        Platform = platform;
        IAPTransactionData = iapTransactionData;
        ProductID = productID;
        StoreConfirmationTime = storeConfirmationTime;
        Base64Receipt = base64Receipt;
        IsProductionBuild = isProductionBuild;
        StoreItemName = storeItemName;
        ISOCurrencyCode = isoCurrencyCode;
        Cost = cost;
        PurchaseData = purchaseData;
        Repurchase = repurchase;
        FakePurchase = fakePurchase;
        return true;
    }
    #endregion
    
    public override string ToString()
    {
        return base.ToString();
    }
}
