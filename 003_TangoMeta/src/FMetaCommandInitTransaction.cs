/*
 * Starts a Steam purchase on the server. The command validates the requested store product, the
 * player's Steam account and locale, looks up a local price, records a purchase document and asks
 * Steam to open a transaction. It returns the order ID, transaction ID and Steam URL in the
 * companion result type. Each check that fails returns its own result at once, so later steps can
 * assume every earlier lookup succeeded. The purchase document must be inserted before the Steam
 * call because the order ID it returns is part of the request, and both types serialise a version
 * value followed by their fields in a fixed order.
 */
#define DEBUG_IAP

using System;
using System.Collections.Generic;

using TangoMeta;

// To define the conditional method Log, the using System.Diagnostics directive is required.
// It allows you to access the Conditional attribute.
using System.Diagnostics;

#region Commands

public class FMetaCommandSteamInitTransaction : FMetaCommand
{
    /// <summary>
    /// Version stamp written first by ChildBinWrite; ChildBinRead reads it and throws it away, so
    /// the value is never compared against anything.
    /// </summary>
    private const uint cCurrentBinaryVersion = 0;
    public string ProductID { get; set; }
    public string ProductLocalizedName { get; set; }

    #region DEBUG LOGGING

    /// <summary>
    /// Because of the Conditional attribute, calls to Log are compiled in only where DEBUG_IAP is
    /// defined, as the #define at the top of this file does; without it, the calls and their
    /// argument expressions are dropped entirely.
    /// </summary>
    [Conditional("DEBUG_IAP")]
    public void Log(string str)
    {
        // Zero IDs are logged when no session exists, so a line is still written with
        // placeholders.
        ulong accountID = 0;
        ulong sessionToken = 0;
        FMetaManager metaManager = GetMetaManager();

        // Only server-side instances write log lines; on a client, or with no manager, the message
        // is discarded.
        if (null == metaManager)
            return;
        if (false == metaManager.IsServer)
            return;

        FTangoSession session = metaManager.GetSession();
        if (null != session)
        {
            accountID = session.AccountId;
            sessionToken = session.SessionToken;
        }
        string productID = "";
        if (false == string.IsNullOrEmpty(ProductID))
            productID = ProductID;

        string productLocalizedName = "";
        if (false == string.IsNullOrEmpty(ProductLocalizedName))
            productLocalizedName = ProductLocalizedName;

        string store = "Steam";
        FCoreUtil.Log(string.Format("DEBUG_IAP: AccountSUID={0}, SessionToken={1}, ProductID={2}, ProductLocalizedName={3}, Store={4}, Message={5}", accountID, sessionToken, productID, productLocalizedName, store, str));
    }
    #endregion

    public FMetaCommandSteamInitTransaction()
    {
    }

    /// <summary>
    /// Both parameters default to empty strings, but ExecuteInternal later rejects an empty
    /// ProductID with MissingParameters. A call with no arguments binds to the parameterless
    /// constructor above, so this one, and its Log call, runs only when at least one argument is
    /// given.
    /// </summary>
    public FMetaCommandSteamInitTransaction(string _productID = "", string _productLocalizedName = "")
    {
        ProductID = _productID;
        ProductLocalizedName = _productLocalizedName;
        Log("FMetaCommandSteamInitTransaction - CONSTRUCTOR");
    }

    #region IMetaCommand Overrides

    public override ExecutionStrategy GetExecutionStrategy()
    {
        // Purchase commands should run on the master account host to consistently ensure proper processing
        return ExecutionStrategy.MasterOnly;
    }

    public override bool RequireAckedResponse()
    {
        return false;   // Don't require the client to block on the client response
    }

    protected override FMetaCommandResult ExecuteInternal()
    {
        Log("FMetaCommandSteamInitTransaction - BEGIN");

        // ProductID serves both as the store ID for the pack lookup and as the key into the Xsolla
        // price table further down.
        if (string.IsNullOrEmpty(ProductID))
        {
            Log("FMetaCommandSteamInitTransaction - FAILURE - Invalid ProductID");
            return Result(FMetaCommandValidity.MissingParameters, "FAILURE - Invalid ProductID");
        }

        FMetaProtoPack protoPack = FMetaProtoPackManager.GetProtoPackByStoreID(ProductID);
        if (null == protoPack)
        {
            Log("FMetaCommandSteamInitTransaction - FAILURE - Invalid ProductID");
            return Result(FMetaCommandValidity.MissingParameters, "Invalid ProductID");
        }

        FMetaManager metaManager = GetMetaManager();
        if (null == metaManager)
        {
            Log("FMetaCommandSteamInitTransaction - FAILURE - metaManager is null.");
            return Result(FMetaCommandValidity.InternalError, "metaManager is null.");
        }

        FPlayerMeta playerMeta = metaManager.GetPlayerMeta();
        if (null == playerMeta)
        {
            Log("FMetaCommandSteamInitTransaction - FAILURE - playerMeta is null.");
            return Result(FMetaCommandValidity.InternalError, "playerMeta is null.");
        }

        // This sandbox flag from player meta is used for the Steam user lookup, the purchase
        // document and the Steam transaction, and is echoed in the result.
        bool useSandbox = playerMeta.AllowSandboxIAP;

        // The stats manager is only null-checked, but a missing one still aborts the command.
        FStatsManager statsManager = metaManager.GetStatsManager();
        if (null == statsManager)
        {
            Log("FMetaCommandSteamInitTransaction - FAILURE - statsManager is null.");
            return Result(FMetaCommandValidity.InternalError, "statsManager is null.");
        }
        FTangoSession session = metaManager.GetSession();
        if (null == session)
        {
            Log("FMetaCommandSteamInitTransaction - FAILURE - session is null.");
            return Result(FMetaCommandValidity.InternalError, "session is null.");
        }
        ulong accountID = session.AccountId;
        if (0 == accountID)
        {
            Log("FMetaCommandSteamInitTransaction - FAILURE - AccountID == 0");
            return Result(FMetaCommandValidity.InternalError, "AccountID == 0");
        }

        FServerPlatformManager serverPlatformManager = metaManager.GetServerPlatformManager();
        if (null == serverPlatformManager)
        {
            Log("FMetaCommandSteamInitTransaction - FAILURE - serverPlatformManager is null.");
            return Result(FMetaCommandValidity.InternalError, "serverPlatformManager is null.");
        }
        
        // A zero Steam ID is treated as absent and reported with the distinct NoSteamID validity
        // rather than InternalError.
        ulong steamID = serverPlatformManager.GetSteamID(accountID);
        if (steamID == 0)
        {
            Log("FMetaCommandSteamInitTransaction - FAILURE - steamID == 0.");
            return Result(FMetaCommandValidity.NoSteamID, "steamID == 0.");
        }

        TangoMetaShared.GetUserInfoResponse userInfoResponse = serverPlatformManager.SteamGetUserInfo(steamID, useSandbox);
        if (false == userInfoResponse.HasValidUserInfo())
        {
            Log("FMetaCommandSteamInitTransaction - FAILURE - Invalid steam user.");
            return Result(FMetaCommandValidity.InvalidSteamUser, "Invalid steam user.");
        }

        if (false == userInfoResponse.IsUserActiveOrTrusted())
        {
            Log("FMetaCommandSteamInitTransaction - FAILURE - Steam user is not active or trusted.");
            return Result(FMetaCommandValidity.SteamUserNotActiveOrTrusted, "Steam user is not active or trusted.");
        }

        // Country and currency come from the Steam user info: the country selects the Xsolla price
        // table, and the currency is what gets stored and sent with the transaction.
        string countryCode = userInfoResponse.GetCountryCode();
        if (string.IsNullOrEmpty(countryCode))
        {
            Log("FMetaCommandSteamInitTransaction - FAILURE - invalid country code.");
            return Result(FMetaCommandValidity.InvalidSteamUser, "Invalid country code.");
        }

        string currencyCode = userInfoResponse.GetCurrencyCode();
        if (string.IsNullOrEmpty(currencyCode))
        {
            Log("FMetaCommandSteamInitTransaction - FAILURE - Invalid currency code.");
            return Result(FMetaCommandValidity.InvalidSteamUser, "Invalid currency code.");
        }

        // Get pricing from xsolla
        Dictionary<string, XsollaLocalPrice> prices = serverPlatformManager.GetXsollaItemPrices(countryCode);
        if (null == prices)
        {
            Log("FMetaCommandSteamInitTransaction - FAILURE - no storePrices returned.");
            return Result(FMetaCommandValidity.InternalError, "no storePrices returned.");
        }

        XsollaLocalPrice localPrice;
        if (false == prices.TryGetValue(ProductID, out localPrice))
        {
            Log("FMetaCommandSteamInitTransaction - FAILURE - No pricing specified.");
            return Result(FMetaCommandValidity.InternalError, "No pricing specified.");
        }

        // A price entry must be non-null, name an ISO currency and be strictly positive, so a zero
        // or negative price is rejected as bad data.
        if (null == localPrice
        || string.IsNullOrEmpty(localPrice.ISOCurrency)
        || localPrice.Price <= 0.0m)
        {
            Log("FMetaCommandSteamInitTransaction - FAILURE - Bad pricing data.");
            return Result(FMetaCommandValidity.InternalError, "Bad pricing data.");
        }

        // Any exception from GetPlayerLanguage becomes an InternalError result instead of escaping
        // the command. A null return also ends up in the catch, since reading Length on null
        // throws. Longer tags are cut to their first two characters, e.g. "en-US" becomes "en".
        string language = null;
        try
        {
            language = serverPlatformManager.GetPlayerLanguage(session);
            if (language.Length > 2)
            {
                language = language.Substring(0, 2);
            }
        }
        catch (Exception ex)
        {
            Log(string.Format("FMetaCommandSteamInitTransaction - serverPlatformManager.GetPlayerLanguage() threw exception message:{0}, stacktrace:{1}", ex.Message, ex.StackTrace));
            return Result(FMetaCommandValidity.InternalError, "Unable to get player language.");
        }

        // Make sure pack is still availabe.
        FMetaProtoPackManager.ItemPurchaseInfo purchaseInfo = FMetaProtoPackManager.GetItemPurchaseInfo(metaManager, protoPack, 1);
        // Availability is checked for a quantity of one before any record is written, so an
        // unavailable pack leaves no purchase document behind.
        if (false == purchaseInfo.ItemAvailableForSale)
        {
            Log("FMetaCommandSteamInitTransaction - FAILURE - Pack not currently available for sale.");
            return Result(FMetaCommandValidity.InternalError, "Pack not currently available for sale.");
        }

        // Create an purchase document before starting the transaction
        int price = (int)(localPrice.Price * 100.0m);
        // The price above is converted to an integer count of hundredths, and the cast truncates
        // toward zero, e.g. 4.99 gives 499 and 4.999 also gives 499. A zero order ID from the
        // insert counts as failure.
        ulong uniqueOrderID = serverPlatformManager.InsertSteamPurchaseDocument(accountID, protoPack.DBID, useSandbox, language, currencyCode, price, ProductLocalizedName);
        if (uniqueOrderID == 0)
        {
            Log("FMetaCommandSteamInitTransaction - FAILURE - Unable to insert xsolla purchase document.");
            return Result(FMetaCommandValidity.InternalError, "Unable to insert xsolla purchase document.");
        }

        // Start the transaction
        TangoMetaShared.InitTxnRequestParams requestParams = new TangoMetaShared.InitTxnRequestParams(uniqueOrderID, language, currencyCode, protoPack.DBID, price, ProductLocalizedName);
        // The request carries the locally created order ID, language, currency, pack DBID, integer
        // price and localized name. If Steam's result is not valid, the purchase document is not
        // touched again here and an error is returned.
        TangoMetaShared.InitTxnResponse response = serverPlatformManager.SteamInitTxn(steamID, useSandbox, requestParams);
        if (false == response.HasValidResult())
        {
            Log("FMetaCommandSteamInitTransaction - FAILURE - Invalid result in InitTxnResult.");
            return Result(FMetaCommandValidity.InternalError, "Unable to init steam transaction.");
        }

        // Save data with document
        serverPlatformManager.SetSteamTransID(accountID, response.Params.OrderID, response.Params.TransID);

        // An empty delta is attached, so the success result reports no player-state change; the
        // IDs and URL returned all come from Steam's response.
        FMetaCommandDelta delta = new FMetaCommandDelta();

        return FMetaCommandSteamInitTransactionResult.GetSuccessResult(response.Params.OrderID, response.Params.TransID, response.Params.SteamURL, useSandbox, delta);
    }

    /// <summary>
    /// Reads fields in the order ChildBinWrite writes them (a uint version that is discarded, then
    /// the two nullable strings) and always reports success.
    /// </summary>
    protected override bool ChildBinRead(FBinReader reader)
    {
        reader.ReadUInt();
        ProductID = reader.ReadNullableString();
        ProductLocalizedName = reader.ReadNullableString();
        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        // This uint must stay the same width as the ReadUInt in ChildBinRead, or every later field
        // is read from the wrong offset.
        writer.Write(cCurrentBinaryVersion);
        writer.WriteNullableString(ProductID);
        writer.WriteNullableString(ProductLocalizedName);
    }
    #endregion

}

/// <summary>
/// Success payload of the init command, holding the order and Steam transaction IDs, the URL Steam
/// returned and the sandbox flag; failure paths in the command return through Result instead.
/// </summary>
public class FMetaCommandSteamInitTransactionResult : FMetaCommandResult
{
    /// <summary>
    /// Never assigned, so it is always written as its default of 0; it is a ushort, unlike the uint
    /// version in the command class, and the reader must match that width.
    /// </summary>
    ushort cCurrentBinaryVersion;
    public ulong OrderID { get; set; }
    public ulong TransID { get; set; }
    public string SteamURL { get; set; }
    public bool IsSandbox { get; set; }

    public FMetaCommandSteamInitTransactionResult()
    {

    }

    /// <summary>
    /// Marks the result Success and copies the IDs; PlayerDelta is set only when a delta is given,
    /// so a null leaves whatever the base class holds.
    /// </summary>
    public static FMetaCommandSteamInitTransactionResult GetSuccessResult(ulong _orderID, ulong _transID, string _steamURL, bool _isSandbox, FMetaCommandDelta delta = null)
    {
        FMetaCommandSteamInitTransactionResult result = new FMetaCommandSteamInitTransactionResult();
        result.Validity = FMetaCommandValidity.Success;
        result.OrderID = _orderID;
        result.TransID = _transID;
        result.SteamURL = _steamURL;
        result.IsSandbox = _isSandbox;
        if (null != delta)
        {
            result.PlayerDelta = delta;
        }
        return result;
    }

    #region FMetaCommandResult Overrides

    /// <summary>
    /// The base fields come first on the wire, then the ushort version (read and ignored), then the
    /// four fields in the exact order ChildBinWrite writes them.
    /// </summary>
    protected override bool ChildBinRead(FBinReader reader)
    {
        base.ChildBinRead(reader);

        reader.ReadUshort();
        OrderID = reader.ReadUlong();
        TransID = reader.ReadUlong();
        SteamURL = reader.ReadNullableString();
        IsSandbox = reader.ReadBool();
        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        base.ChildBinWrite(writer);

        // Write binary version
        writer.Write(cCurrentBinaryVersion);
        writer.Write(OrderID);
        writer.Write(TransID);
        writer.WriteNullableString(SteamURL);
        writer.Write(IsSandbox);
    }

    #endregion

}
#endregion
