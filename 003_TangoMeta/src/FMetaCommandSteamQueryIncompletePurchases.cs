/*
 * Scans an account's incomplete Steam purchases on the server and sorts each one by the status
 * Steam reports for it. Orders whose pack no longer resolves, orders with an unexpected status,
 * and orders still in Init a day after their Steam timestamp are marked failed. Approved orders
 * are returned for finalizing, Succeeded ones are returned for redeeming, and orders whose query
 * fails or that are younger Init orders are left as they are. The command first runs the same
 * account and Steam user checks as the init and finalize commands, then builds the success result
 * before looping, so it is returned even when nothing is found. The result holds two lazily
 * created lists of IncompleteSteamPurchase entries, each entry serialised with its own version
 * value.
 */
#define DEBUG_IAP

using System;
using System.Collections.Generic;
using System.Diagnostics; // for Conditional
using TangoMeta;

#region Commands

/// <summary>
/// Utility to query any incomplete steam purchases and sort them for finalizing, redeeming or failing.
/// Typically used at login to finalize outstanding transactions.
/// </summary>
public class FMetaCommandSteamQueryIncompletePurchases : FMetaCommand
{
    /// <summary>
    /// Only this version is serialised for the command; it carries no other input.
    /// </summary>
    private const uint cCurrentBinaryVersion = 0;

    #region DEBUG LOGGING

    /// <summary>
    /// Calls are kept only where DEBUG_IAP is defined; otherwise the formatted messages built in
    /// the loop below are not even evaluated.
    /// </summary>
    [Conditional("DEBUG_IAP")]
    public void Log(string str)
    {
        ulong accountID = 0;
        ulong sessionToken = 0;
        FMetaManager metaManager = GetMetaManager();

        // Server-only, matching the other Steam commands.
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
        FCoreUtil.Log(string.Format("DEBUG_IAP: AccountSUID={0}, SessionToken={1}, Store={2}, Message={3}", accountID, sessionToken, store, str));
    }
    #endregion

    public FMetaCommandSteamQueryIncompletePurchases()
    {
    }

    #region IMetaCommand Overrides

    public override ExecutionStrategy GetExecutionStrategy()
    {
        // Purchase commands should run on the master account host to consistently ensure proper processing
        return ExecutionStrategy.MasterOnly;
    }

    /// <summary>
    /// Names Steam as the award provider for this command, alongside the award source pushed in
    /// ExecuteInternal.
    /// </summary>
    protected override TangoMeta.AwardProvider GetAwardProvider()
    {
        return TangoMeta.AwardProvider.Steam;
    }

    public override bool RequireAckedResponse()
    {
        return true;
    }

    protected override FMetaCommandResult ExecuteInternal()
    {
        Log("FMetaCommandSteamQueryIncompletePurchases - BEGIN");

        FMetaManager metaManager = GetMetaManager();
        if (null == metaManager)
        {
            Log("FMetaCommandSteamQueryIncompletePurchases - FAILURE - metaManager is null.");
            return Result(FMetaCommandValidity.InternalError, "metaManager is null.");
        }

        FPlayerMeta playerMeta = metaManager.GetPlayerMeta();
        if (null == playerMeta)
        {
            Log("FMetaCommandSteamQueryIncompletePurchases - FAILURE - playerMeta is null.");
            return Result(FMetaCommandValidity.InternalError, "playerMeta is null.");
        }

        // Used only for the Steam user lookup; each order is queried at Steam with the sandbox
        // flag stored in its own document.
        bool useSandbox = playerMeta.AllowSandboxIAP;

        FStatsManager statsManager = metaManager.GetStatsManager();
        if (null == statsManager)
        {
            Log("FMetaCommandSteamQueryIncompletePurchases - FAILURE - statsManager is null.");
            return Result(FMetaCommandValidity.InternalError, "statsManager is null.");
        }
        FTangoSession session = metaManager.GetSession();
        if (null == session)
        {
            Log("FMetaCommandSteamQueryIncompletePurchases - FAILURE - session is null.");
            return Result(FMetaCommandValidity.InternalError, "session is null.");
        }
        ulong accountID = session.AccountId;
        if (0 == accountID)
        {
            Log("FMetaCommandSteamQueryIncompletePurchases - FAILURE - AccountID == 0");
            return Result(FMetaCommandValidity.InternalError, "AccountID == 0");
        }

        FServerPlatformManager serverPlatformManager = metaManager.GetServerPlatformManager();
        if (null == serverPlatformManager)
        {
            Log("FMetaCommandSteamQueryIncompletePurchases - FAILURE - serverPlatformManager is null.");
            return Result(FMetaCommandValidity.InternalError, "serverPlatformManager is null.");
        }

        ulong steamID = serverPlatformManager.GetSteamID(accountID);
        if (steamID == 0)
        {
            Log("FMetaCommandSteamQueryIncompletePurchases - FAILURE - steamID == 0.");
            return Result(FMetaCommandValidity.NoSteamID, "steamID == 0.");
        }

        TangoMetaShared.GetUserInfoResponse userInfoResponse = serverPlatformManager.SteamGetUserInfo(steamID, useSandbox);
        if (false == userInfoResponse.HasValidUserInfo())
        {
            Log("FMetaCommandSteamQueryIncompletePurchases - FAILURE - Invalid steam user.");
            return Result(FMetaCommandValidity.InvalidSteamUser, "Invalid steam user.");
        }

        if (false == userInfoResponse.IsUserActiveOrTrusted())
        {
            Log("FMetaCommandSteamQueryIncompletePurchases - FAILURE - Steam user is not active or trusted.");
            return Result(FMetaCommandValidity.SteamUserNotActiveOrTrusted, "Steam user is not active or trusted.");
        }

        // The Steam purchase award source is pushed onto the command's award context before any
        // purchase is examined.
        FAwardContext awardContext = GetAwardContext();
        awardContext.PushSource(FAwardSource.CreateGeneric(TangoMeta.AwardSource.SteamPurchaseAward));

        // A null list is handled like an empty one: the loop is skipped and the empty success
        // result is returned.
        List<SteamPurchaseDocument> incompletePurchases = serverPlatformManager.GetIncompleteSteamPurchases(accountID);
        FMetaCommandDelta delta = new FMetaCommandDelta();
        // The result is created before the loop and filled in by it, so a list stays null when no
        // order lands in it.
        FMetaCommandSteamQueryIncompletePurchasesResult res = FMetaCommandSteamQueryIncompletePurchasesResult.GetSuccessResult(delta);

        if (null != incompletePurchases)
        {
            // Declared outside the loop and reassigned for every order.
            FMetaProtoPack protoPack = null;
            TangoMetaShared.QueryTxnResponse queryTxnResponse;

            foreach (SteamPurchaseDocument purchaseInfo in incompletePurchases)
            {
                // An order whose pack DBID no longer resolves is marked failed without querying
                // Steam.
                protoPack = FMetaProtoPackManager.GetProtoPack(purchaseInfo.PackDBID);
                if (null == protoPack)
                {
                    Log("FMetaCommandSteamQueryIncompletePurchases - FAILURE - Invalid PackDBID.  Marking orderID as failed.");
                    serverPlatformManager.SetSteamPurchaseFailed(accountID, purchaseInfo.OrderID);
                    continue;
                }

                // Each order is queried with its own transaction ID and sandbox flag. If the query
                // status is not Success, or there are no Params, the order is neither failed nor
                // listed.
                queryTxnResponse = serverPlatformManager.SteamQueryTxn(purchaseInfo.OrderID, purchaseInfo.TransID, purchaseInfo.IsSandbox);
                TangoMetaShared.SteamResultStatus resultStatus = queryTxnResponse.Status;
                if (resultStatus == TangoMetaShared.SteamResultStatus.Success && null != queryTxnResponse.Params)
                {
                    // Status strings are compared exactly and case-sensitively, so any other
                    // spelling falls through to the final branch and fails the order.
                    if (queryTxnResponse.Params.Status == "Init")
                    {
                        // Purchase still in init after 1 day - mark it as failed.
                        DateTime paymentExpiredPoint = queryTxnResponse.Params.Time.AddDays(1);
                        // The deadline is the Steam time plus one day, compared against the
                        // current UTC time. For example, a transaction time of 10:00 expires at
                        // 10:00 the next day, and an Init order younger than that is left
                        // untouched.
                        if (DateTime.UtcNow >= paymentExpiredPoint)
                        {
                            Log(string.Format("FMetaCommandSteamQueryIncompletePurchases - FAILURE - Purchase still in Init state after 1 day.  Marking orderID:{0} as failed.", purchaseInfo.OrderID));
                            serverPlatformManager.SetSteamPurchaseFailed(accountID, purchaseInfo.OrderID);
                            continue;
                        }
                    }
                    else if (queryTxnResponse.Params.Status == "Approved")
                    {
                        // Approved orders go to PurchasesToFinalize with their stored IDs, pack
                        // and sandbox flag; nothing is changed on the document here.
                        Log(string.Format("FMetaCommandSteamQueryIncompletePurchases - Purchase still in Approved state.  Adding orderID:{0} to PurchaseToFinalize list.", purchaseInfo.OrderID));
                        // Purchase is approved, but not finalized yet - pass up to be finalized.
                        res.AddPurchaseToFinalize(purchaseInfo.OrderID, purchaseInfo.TransID, purchaseInfo.PackDBID, purchaseInfo.IsSandbox);
                    }
                    else if (queryTxnResponse.Params.Status == "Succeeded")
                    {
                        // Succeeded orders go into PurchasesToRedeem through AddPurchaseToProcess;
                        // nothing is redeemed or marked here.
                        Log(string.Format("FMetaCommandSteamQueryIncompletePurchases - Purchase still in Succeeded state.  Adding orderID:{0} to PurchaseToFinalize list.", purchaseInfo.OrderID));
                        // Purchase already finalized, but not redeemed. Redeem.
                        res.AddPurchaseToProcess(purchaseInfo.OrderID, purchaseInfo.TransID, purchaseInfo.PackDBID, purchaseInfo.IsSandbox);
                    }
                    else
                    {
                        // Any status other than Init, Approved or Succeeded marks the order
                        // failed.
                        Log(string.Format("FMetaCommandSteamQueryIncompletePurchases - FAILURE - Invalid PackDBID.  Marking orderID:{0} as failed.", purchaseInfo.OrderID));
                        serverPlatformManager.SetSteamPurchaseFailed(accountID, purchaseInfo.OrderID);
                        continue;
                    }
                }
            }
        }
        // Success is returned once the account checks pass, whatever happened to individual
        // orders.
        return res;
    }

    /// <summary>
    /// Reads and discards the uint version written by ChildBinWrite.
    /// </summary>
    protected override bool ChildBinRead(FBinReader reader)
    {
        reader.ReadUInt();
        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
    }
    #endregion

}

/// <summary>
/// Generic class to hold one steam purchase info.  This is used by the 
/// backend to inform the client of incomplete purchases that need to be
/// finalized or processed.
/// </summary>
public class IncompleteSteamPurchase : IBinReadWrite
{
    /// <summary>
    /// Public and not set by either constructor, so it serialises as 0 unless a caller assigns it;
    /// BinRead discards the value.
    /// </summary>
    public uint cCurrentBinaryVersion;

    public IncompleteSteamPurchase()
    {
    }

    /// <summary>
    /// Used by the result's Add methods to copy one purchase document's identifiers.
    /// </summary>
    public IncompleteSteamPurchase(ulong _orderID, ulong _transID, uint _packDBID, bool _isSandbox)
    {
        OrderID = _orderID;
        TransID = _transID;
        PackDBID = _packDBID;
        IsSandbox = _isSandbox;
    }

    public ulong OrderID { get; set; }
    public ulong TransID { get; set; }
    public uint PackDBID { get; set; }
    public bool IsSandbox { get; set; }

    /// <summary>
    /// Field order must match BinWrite exactly: uint version, order ID, transaction ID, pack DBID
    /// as a uint, then the sandbox flag.
    /// </summary>
    public bool BinRead(FBinReader reader)
    {
        reader.ReadUInt();
        OrderID = reader.ReadUlong();
        TransID = reader.ReadUlong();
        PackDBID = reader.ReadUInt();
        IsSandbox = reader.ReadBool();
        return true;
    }

    public void BinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
        writer.Write(OrderID);
        writer.Write(TransID);
        writer.Write(PackDBID);
        writer.Write(IsSandbox);
    }
}

/// <summary>
/// Returned by FMetaCommandSteamQueryIncompletePurchases.  Contains lists
/// for purchases that need to be finalized and purchases to redeem.
/// </summary>
public class FMetaCommandSteamQueryIncompletePurchasesResult : FMetaCommandResult
{
    /// <summary>
    /// Never assigned, so it is written as 0; read back with ReadUInt and ignored.
    /// </summary>
    uint cCurrentBinaryVersion;
    public List<IncompleteSteamPurchase> PurchasesToFinalize { get; set; }  // A list of IncompleteSteamPurchase objects
    public List<IncompleteSteamPurchase> PurchasesToRedeem { get; set; }   // A list of IncompleteSteamPurchase objects


    /// <summary>
    /// Boilerplate Constructor.
    /// </summary>
    public FMetaCommandSteamQueryIncompletePurchasesResult()
    {

    }

    /// <summary>
    /// Creates the list on first use, so PurchasesToFinalize stays null until an Approved order is
    /// added; duplicates are not checked.
    /// </summary>
    public void AddPurchaseToFinalize(ulong _orderID, ulong _transID, uint _packDBID, bool _isSandbox)
    {
        if (null == PurchasesToFinalize)
            PurchasesToFinalize = new List<IncompleteSteamPurchase>();
        PurchasesToFinalize.Add(new IncompleteSteamPurchase(_orderID, _transID, _packDBID, _isSandbox));
    }

    /// <summary>
    /// Fills PurchasesToRedeem, creating it on first use; the command calls this for orders Steam
    /// reports as Succeeded.
    /// </summary>
    public void AddPurchaseToProcess(ulong _orderID, ulong _transID, uint _packDBID, bool _isSandbox)
    {
        if (null == PurchasesToRedeem)
            PurchasesToRedeem = new List<IncompleteSteamPurchase>();
        PurchasesToRedeem.Add(new IncompleteSteamPurchase(_orderID, _transID, _packDBID, _isSandbox));
    }

    /// <summary>
    /// Builds a Success result with both lists still null; PlayerDelta is set only for a non-null
    /// delta.
    /// </summary>
    public static FMetaCommandSteamQueryIncompletePurchasesResult GetSuccessResult(FMetaCommandDelta delta = null)
    {
        FMetaCommandSteamQueryIncompletePurchasesResult result = new FMetaCommandSteamQueryIncompletePurchasesResult();
        result.Validity = FMetaCommandValidity.Success;
        if (null != delta)
        {
            result.PlayerDelta = delta;
        }
        return result;
    }

    #region FMetaCommandResult Overrides

    /// <summary>
    /// Base fields, then the discarded version, then the finalize list before the redeem list,
    /// mirroring ChildBinWrite.
    /// </summary>
    protected override bool ChildBinRead(FBinReader reader)
    {
        base.ChildBinRead(reader);

        reader.ReadUInt();
        PurchasesToFinalize = reader.ReadBinaryObjectList<IncompleteSteamPurchase>();
        PurchasesToRedeem = reader.ReadBinaryObjectList<IncompleteSteamPurchase>();
        return true;
    }

    /// <summary>
    /// The two lists must be written in the same order the reader takes them; a null list is passed
    /// to WriteBinaryObjectList as it stands.
    /// </summary>
    protected override void ChildBinWrite(FBinWriter writer)
    {
        base.ChildBinWrite(writer);

        writer.Write(cCurrentBinaryVersion);
        writer.WriteBinaryObjectList<IncompleteSteamPurchase>(PurchasesToFinalize);
        writer.WriteBinaryObjectList<IncompleteSteamPurchase>(PurchasesToRedeem);
    }

    #endregion
}

#endregion
