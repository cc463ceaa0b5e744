/*
 * Completes a Steam purchase for a given order ID. The server re-checks the player's Steam account
 * and loads the stored purchase document for that order. It refuses orders already completed,
 * failed or redeemed, confirms the pack is still on sale, asks Steam to finalize and marks the
 * document completed. Every failing check returns a result at once, so later steps rely on all
 * earlier lookups. The sandbox mode sent to Steam is the one saved in the purchase document, while
 * the result reports the player's current sandbox setting, and the command and result serialise a
 * version value followed by their fields in a fixed order.
 */
#define DEBUG_IAP


using TangoMeta;

using System.Diagnostics; // for Conditional

#region Commands

public class FMetaCommandSteamFinalizeTransaction : FMetaCommand
{
    /// <summary>
    /// Written as a uint and read back with ReadUInt, then discarded.
    /// </summary>
    private const uint cCurrentBinaryVersion = 0;

    public ulong OrderID { get; set; }

    #region DEBUG LOGGING

    /// <summary>
    /// Compiled in only where DEBUG_IAP is defined, as at the top of this file; otherwise the calls
    /// and the string.Format arguments passed to them are dropped.
    /// </summary>
    [Conditional("DEBUG_IAP")]
    public void Log(string str)
    {
        ulong accountID = 0;
        ulong sessionToken = 0;
        FMetaManager metaManager = GetMetaManager();

        // Logging happens only on server instances.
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
        string store = "Steam";
        FCoreUtil.Log(string.Format("DEBUG_IAP: AccountSUID={0}, SessionToken={1}, OrderID={2}, Store={3}, Message={4}", accountID, sessionToken, OrderID, store, str));
    }
    #endregion

    public FMetaCommandSteamFinalizeTransaction()
    {
    }

    /// <summary>
    /// Zero is rejected by ExecuteInternal as a missing parameter; any other value is looked up
    /// against the account's stored purchase documents.
    /// </summary>
    public FMetaCommandSteamFinalizeTransaction(ulong _orderID)
    {
        OrderID = _orderID;
        Log("FMetaCommandSteamFinalizeTransaction - CONSTRUCTOR");
    }

    #region IMetaCommand Overrides

    public override ExecutionStrategy GetExecutionStrategy()
    {
        // Purchase commands should run on the master account host to consistently ensure proper processing
        return ExecutionStrategy.MasterOnly;
    }

    /// <summary>
    /// Unlike the init command, this one asks for an acknowledged response.
    /// </summary>
    public override bool RequireAckedResponse()
    {
        return true;
    }

    protected override FMetaCommandResult ExecuteInternal()
    {
        Log("FMetaCommandSteamFinalizeTransaction - BEGIN");

        if (0 == OrderID)
        {
            Log("FMetaCommandSteamFinalizeTransaction - FAILURE - OrderID == 0");
            return Result(FMetaCommandValidity.MissingParameters, "FAILURE - OrderID == 0");
        }

        FMetaManager metaManager = GetMetaManager();
        if (null == metaManager)
        {
            Log("FMetaCommandSteamFinalizeTransaction - FAILURE - metaManager is null.");
            return Result(FMetaCommandValidity.InternalError, "metaManager is null.");
        }

        FPlayerMeta playerMeta = metaManager.GetPlayerMeta();
        if (null == playerMeta)
        {
            Log("FMetaCommandSteamFinalizeTransaction - FAILURE - playerMeta is null.");
            return Result(FMetaCommandValidity.InternalError, "playerMeta is null.");
        }

        // Used for the Steam user lookup and echoed in the result; the finalize call itself takes
        // the sandbox flag stored with the purchase document.
        bool useSandbox = playerMeta.AllowSandboxIAP;

        FStatsManager statsManager = metaManager.GetStatsManager();
        if (null == statsManager)
        {
            Log("FMetaCommandSteamFinalizeTransaction - FAILURE - statsManager is null.");
            return Result(FMetaCommandValidity.InternalError, "statsManager is null.");
        }
        FTangoSession session = metaManager.GetSession();
        if (null == session)
        {
            Log("FMetaCommandSteamFinalizeTransaction - FAILURE - session is null.");
            return Result(FMetaCommandValidity.InternalError, "session is null.");
        }
        ulong accountID = session.AccountId;
        if (0 == accountID)
        {
            Log("FMetaCommandSteamFinalizeTransaction - FAILURE - AccountID == 0");
            return Result(FMetaCommandValidity.InternalError, "AccountID == 0");
        }

        FServerPlatformManager serverPlatformManager = metaManager.GetServerPlatformManager();
        if (null == serverPlatformManager)
        {
            Log("FMetaCommandSteamFinalizeTransaction - FAILURE - serverPlatformManager is null.");
            return Result(FMetaCommandValidity.InternalError, "serverPlatformManager is null.");
        }

        ulong steamID = serverPlatformManager.GetSteamID(accountID);
        if (steamID == 0)
        {
            Log("FMetaCommandSteamFinalizeTransaction - FAILURE - steamID == 0.");
            return Result(FMetaCommandValidity.NoSteamID, "steamID == 0.");
        }

        TangoMetaShared.GetUserInfoResponse userInfoResponse = serverPlatformManager.SteamGetUserInfo(steamID, useSandbox);
        if (false == userInfoResponse.HasValidUserInfo())
        {
            Log("FMetaCommandSteamFinalizeTransaction - FAILURE - Invalid steam user.");
            return Result(FMetaCommandValidity.InvalidSteamUser, "Invalid steam user.");
        }

        if (false == userInfoResponse.IsUserActiveOrTrusted())
        {
            Log("FMetaCommandSteamFinalizeTransaction - FAILURE - Steam user is not active or trusted.");
            return Result(FMetaCommandValidity.SteamUserNotActiveOrTrusted, "Steam user is not active or trusted.");
        }

        // Country and currency codes must both be non-empty for the command to continue; an empty
        // one is reported as InvalidSteamUser.
        string countryCode = userInfoResponse.GetCountryCode();
        if (string.IsNullOrEmpty(countryCode))
        {
            Log("FMetaCommandSteamFinalizeTransaction - FAILURE - invalid country code.");
            return Result(FMetaCommandValidity.InvalidSteamUser, "Invalid country code.");
        }

        string currencyCode = userInfoResponse.GetCurrencyCode();
        if (string.IsNullOrEmpty(currencyCode))
        {
            Log("FMetaCommandSteamFinalizeTransaction - FAILURE - Invalid currency code.");
            return Result(FMetaCommandValidity.InvalidSteamUser, "Invalid currency code.");
        }

        // Get the purchase document for this order
        SteamPurchaseDocument paymentInfo = serverPlatformManager.GetSteamPurchaseDocument(accountID, OrderID);
        // A missing document for this account and order is reported as InvalidSteamUser rather
        // than MissingParameters.
        if (null == paymentInfo)
        {
            Log(string.Format("FMetaCommandSteamFinalizeTransaction - FAILURE - Cannot find purchase info for Account:{0} and OrderID:{1}.", accountID, OrderID));
            return Result(FMetaCommandValidity.InvalidSteamUser, "Cannot find purchase info for order.");
        }

        // The pack is resolved from the DBID stored in the document, not from anything the client
        // sent.
        FMetaProtoPack protoPack = FMetaProtoPackManager.GetProtoPack(paymentInfo.PackDBID);
        if (null == protoPack)
        {
            Log("FMetaCommandSteamFinalizeTransaction - FAILURE - Invalid PackDBID");
            return Result(FMetaCommandValidity.MissingParameters, "Invalid PackDBID");
        }

        // Any terminal flag blocks the finalize, so an order whose document already records
        // completion, failure or redemption is not finalized again.
        if (paymentInfo.PurchaseCompleted || paymentInfo.PurchaseFailed || paymentInfo.PurchaseRedeemed)
        {
            Log("FMetaCommandSteamFinalizeTransaction - FAILURE - Unable to finalize purchase");
            return Result(FMetaCommandValidity.MissingParameters, "Unable to finalize purchase");
        }

        // Make sure pack is still availabe.
        FMetaProtoPackManager.ItemPurchaseInfo purchaseInfo = FMetaProtoPackManager.GetItemPurchaseInfo(metaManager, protoPack, 1);
        // Availability is checked again for a quantity of one at finalize time, as the pack may
        // have gone off sale since the order was created.
        if (false == purchaseInfo.ItemAvailableForSale)
        {
            Log("FMetaCommandSteamInitTransaction - FAILURE - Pack not currently available for sale.");
            return Result(FMetaCommandValidity.InternalError, "Pack not currently available for sale.");
        }

        // Finalize
        TangoMetaShared.FinalizeTxnResponse response = serverPlatformManager.SteamFinalizeTxn(accountID, OrderID, paymentInfo.IsSandbox);
        // When Steam's result is invalid, the document is not marked completed and keeps the state
        // it had.
        if (!response.HasValidResult())
        {
            Log("FMetaCommandSteamFinalizeTransaction - FAILURE - Invalid result in FinalizeTxnResult.");
            return Result(FMetaCommandValidity.InternalError, "Unable to finalize steam transaction.");
        }

        // Mark the steam purchase as complete
        serverPlatformManager.SetSteamPurchaseCompleted(accountID, OrderID);

        // The result takes order and transaction IDs from Steam's response, the pack DBID from the
        // document and an empty delta, so no player-state change is reported.
        FMetaCommandDelta delta = new FMetaCommandDelta();

        return FMetaCommandSteamFinalizeTransactionResult.GetSuccessResult(response.Params.OrderID, response.Params.TransID, paymentInfo.PackDBID, useSandbox, delta);
    }

    /// <summary>
    /// Mirror of ChildBinWrite: a uint version that is ignored, then the order ID.
    /// </summary>
    protected override bool ChildBinRead(FBinReader reader)
    {
        reader.ReadUInt();
        OrderID = reader.ReadUlong();
        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
        writer.Write(OrderID);
    }
    #endregion

}

/// <summary>
/// Success payload of the finalize command, identifying the finalized order, the Steam transaction
/// and the pack bought.
/// </summary>
public class FMetaCommandSteamFinalizeTransactionResult : FMetaCommandResult
{
    /// <summary>
    /// Never assigned, so it is always written as 0; it is stored as a ushort, which ChildBinRead
    /// matches with ReadUshort.
    /// </summary>
    ushort cCurrentBinaryVersion;
    public ulong OrderID { get; set; }    // id of transaction to finalize.
    public ulong TransID { get; set; }
    public uint PackDBID { get; set; }
    public bool IsSandbox { get; set; }


    public FMetaCommandSteamFinalizeTransactionResult()
    {

    }

    /// <summary>
    /// PlayerDelta is set only when a non-null delta is given.
    /// </summary>
    public static FMetaCommandSteamFinalizeTransactionResult GetSuccessResult(ulong _orderID, ulong _transID, uint _packDBID, bool _isSandbox, FMetaCommandDelta delta = null)
    {
        FMetaCommandSteamFinalizeTransactionResult result = new FMetaCommandSteamFinalizeTransactionResult();
        result.Validity = FMetaCommandValidity.Success;
        result.OrderID = _orderID;
        result.TransID = _transID;
        result.PackDBID = _packDBID;
        result.IsSandbox = _isSandbox;
        if (null != delta)
        {
            result.PlayerDelta = delta;
        }
        return result;
    }

    #region FMetaCommandResult Overrides

    /// <summary>
    /// Base fields come first, then the version and the four fields in the order ChildBinWrite
    /// writes them; changing one side without the other misaligns every following read.
    /// </summary>
    protected override bool ChildBinRead(FBinReader reader)
    {
        base.ChildBinRead(reader);

        // Read binary version
        reader.ReadUshort();
        OrderID = reader.ReadUlong();
        TransID = reader.ReadUlong();
        PackDBID = reader.ReadUInt();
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
        writer.Write(PackDBID);
        writer.Write(IsSandbox);
    }

    #endregion

}
#endregion
