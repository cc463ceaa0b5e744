/*
 * Validates and carries out a store purchase of one or more packs paid in Gold or Gems, and
 * serializes itself with a pack DBID in place of the name. ExecuteInternal runs a fixed chain of
 * checks on the pack, the managers and the price info from FMetaProtoPackManager, and returns a
 * failure Result at the first check that fails. It then records the cost on the award context,
 * spends the currency, adds one pack per unit of Quantity and stamps spend times before saving.
 * The binary layout written by ChildBinWrite must keep the order ChildBinRead expects, with
 * ExpectedCost gated on the version.
 */
using System;
using System.Linq;
using BXPCoreUtil;
using TangoMeta;
using TangoSim;

// 1. Spend resources
// 2. Add packs

public class FMetaCommandBuyPack : FMetaCommand
{
    /// <summary>
    /// Name of the proto pack; only its DBID goes into the binary form, so the name must resolve
    /// through FMetaProtoPackManager on both ends.
    /// </summary>
    public string PackName { get; set; }
    public int Quantity { get; set; }
    /// <summary>
    /// Total cost the client computed; the purchase is refused unless it equals the server's
    /// TotalCostFinal exactly.
    /// </summary>
    public int ExpectedCost { get; set; }
    
    private const UInt32 cCurrentBinaryVersion = 1;

    /// <summary>
    /// Streams with a version below this value carry no ExpectedCost field, so the property is not
    /// read from them.
    /// </summary>
    private const UInt32 cVersionAddedExpectedCost = 1;
    
    public FMetaCommandBuyPack() : base() {}

    public FMetaCommandBuyPack(string packName, int quantity, int expectedCost)
    {
        PackName = packName;
        Quantity = quantity;
        ExpectedCost = expectedCost;
    }

    // This will be executed on the server before being transmitted to local
    public override ExecutionStrategy GetExecutionStrategy()
    {
        return ExecutionStrategy.MasterOnly;
    }

    protected override AwardProvider GetAwardProvider()
    {
        return AwardProvider.InGameStore;
    }

    // Execution
    protected override FMetaCommandResult ExecuteInternal()
    {
        if(!PackName.Valid())
        {
            return Result(FMetaCommandValidity.InvalidPack, "Pack name is not valid");
        }

        // Zero and negative quantities are rejected before any lookup, so the price query below
        // always sees at least one pack.
        if(Quantity <= 0)
        {
            return Result(FMetaCommandValidity.GenericError, "Invalid quantity");
        }

        // Get required managers
        FMetaProtoPack protoPack = FMetaProtoPackManager.GetProtoPack(PackName);
        if(protoPack == null)
        {
            return Result(FMetaCommandValidity.InvalidPack,
                "Pack '{0}' does not exist",
                PackName);
        }

        if(protoPack.Disabled == true)
        {
            return Result(FMetaCommandValidity.InvalidPack,
                "Pack '{0}' is disabled.  Unable to purchase.", 
                PackName);
        }

        if(!protoPack.HasCostSpecified)
        {
            return Result(FMetaCommandValidity.InvalidPack,
                "Pack '{0}' cannot be purchased because it has no Gold or Gems cost specified.", 
                PackName);
        }

        FMetaManager metaManager = GetMetaManager();
        if(metaManager == null)
        {
            return Result(FMetaCommandValidity.InternalError, 
                "MetaManager is null.");
        }

        FStatsManager statsManager = metaManager.GetStatsManager();
        if(statsManager == null)
        {
            return Result(FMetaCommandValidity.InternalError, "StatsManager is null.");
        }

        FPlayerMeta player = metaManager.GetPlayerMeta();
        if(player == null)
        {
            return Result(FMetaCommandValidity.InternalError, "PlayerMeta is null.");
        }

        // Does purchase price on client agree with server?
        FMetaProtoPackManager.ItemPurchaseInfo itemPurchaseInfo = FMetaProtoPackManager.GetItemPurchaseInfo(metaManager, protoPack, Quantity);
        if (!itemPurchaseInfo.ItemAvailableForSale)
        {
            return Result(FMetaCommandValidity.InvalidPack, "Pack '{0}' cannot be purchased because it is not available at this time.", PackName);
        }

        // This runs before the overflow and affordability checks, so a price mismatch is reported
        // ahead of those errors. For example, a client sending 250 when the server computes 300
        // gets UnexpectedPurchasePrice, with the player's experiment variants and tuned variables
        // attached.
        if (itemPurchaseInfo.TotalCostFinal != ExpectedCost)
        {
            return Result(FMetaCommandValidity.UnexpectedPurchasePrice, player.ExperimentVariants, player.ServerTunedVariables, 
                "While purchasing Quantity:{0} of {1} packs, the client and server disagree on total to pay.  Client:{2}, Server:{3}",
                Quantity, PackName, ExpectedCost, itemPurchaseInfo.TotalCostFinal);
        }

        // An overflowed total is reported as InsufficientResources, not as an internal error.
        if (itemPurchaseInfo.CostOverflow)
        {
            return Result(FMetaCommandValidity.InsufficientResources, "Overflow exception. Quantity:{0} of {1} packs.",
                Quantity, PackName);
        }

        if (!itemPurchaseInfo.PlayerCanAfford)
        {
            return Result(FMetaCommandValidity.InsufficientResources, 
                "Purchasing Quantity:{0} of {1} packs requires {2}{3} but player has {4}{5}.", 
                Quantity, PackName, itemPurchaseInfo.TotalCostFinal, itemPurchaseInfo.CurrencyType, itemPurchaseInfo.PlayerResourceAmount, itemPurchaseInfo.CurrencyType);
        }

        // Only Gold and Gems are spendable here; any other currency type ends the command before
        // the award context or the player is touched.
        if (itemPurchaseInfo.CurrencyType != ResourceType.Gold && itemPurchaseInfo.CurrencyType != ResourceType.Gems)
        {
            return Result(FMetaCommandValidity.InternalError, "Pack purchase not indicating Gold nor Gems as resource type.");
        }

        // The cost, a StorePurchase source and the pack's DBID are recorded on the award context
        // before any currency moves.
        FAwardContext awardContext = GetAwardContext();
        if (itemPurchaseInfo.CurrencyType == ResourceType.Gems)
        {
            awardContext.SetCost(AwardCurrencyType.Gems, itemPurchaseInfo.TotalCostFinal);
        }
        else if (itemPurchaseInfo.CurrencyType == ResourceType.Gold)
        {
            awardContext.SetCost(AwardCurrencyType.Gold, itemPurchaseInfo.TotalCostFinal);
        }
        FAwardSource source = FAwardSource.CreateGeneric(AwardSource.StorePurchase);
        awardContext.PushSource(source);
        awardContext.SetPackDBID(protoPack.DBID);

        // Starts true and is ANDed with each step, so one failed spend or AddPack keeps every
        // later step from running.
        bool success = true;

        // transaction detail
        FMetaCommandDelta retDeltaList = new FMetaCommandDelta();

        // Remove resources
        if (itemPurchaseInfo.CurrencyType == ResourceType.Gold)
        {
            success &= player.SpendGold(itemPurchaseInfo.TotalCostFinal);
        }
        else if (itemPurchaseInfo.CurrencyType == ResourceType.Gems)
        {
            success &= player.SpendGems(itemPurchaseInfo.TotalCostFinal);
        }

        if (success)
        {
            // transaction detail
            if (itemPurchaseInfo.CurrencyType == ResourceType.Gold)
            {
                // The delta records the spend as a negative change; for example, a cost of 300
                // Gold becomes AddGoldChange(-300).
                retDeltaList.AddGoldChange(-itemPurchaseInfo.TotalCostFinal);
            }
            else if (itemPurchaseInfo.CurrencyType == ResourceType.Gems)
            {
                retDeltaList.AddGemsChange(-itemPurchaseInfo.TotalCostFinal);
            }

            // Add the packs, mark transaction detail packs
            int openedPackCnt = 0;
            // Adds one pack per unit of Quantity, each with its own random seed from
            // FRandom.Generic. The loop stops at the first AddPack that fails, and control then
            // falls through to the generic error result.
            while (success && openedPackCnt < Quantity)
            {
                // Add Pack seed
                success &= player.AddPack(PackName, FRandom.Generic.NextInt());
                if (success)
                {
                    // Reads the last entry of player.Packs, relying on AddPack having put the new
                    // pack at the end of the list.
                    retDeltaList.AddNewPack(player.Packs[player.Packs.Count - 1]);

                    // Track
                    statsManager.Increment(Track.CardPacksBought, PackName, 1);

                    openedPackCnt++;
                }
            }

            if (success)
            {
                DateTime localTime = DateTime.UtcNow;
                if (itemPurchaseInfo.CurrencyType == ResourceType.Gold)
                {
                    // DateTime.MinValue marks a timestamp that was never set, so the first-spend
                    // time is written once while the last-spend time is updated on every purchase.
                    if (statsManager.PlayerStatsReadable.FirstSoftCurrencySpendOnLocalTime == DateTime.MinValue)
                    {
                        statsManager.SetTimestamp(Track.FirstSoftCurrencySpendOnLocalTime, localTime);
                    }
                    statsManager.SetTimestamp(Track.LastSoftCurrencySpendOnLocalTime, localTime);
                }
                else if (itemPurchaseInfo.CurrencyType == ResourceType.Gems)
                {
                    if (statsManager.PlayerStatsReadable.FirstHardCurrencySpendOnLocalTime == DateTime.MinValue)
                    {
                        statsManager.SetTimestamp(Track.FirstHardCurrencySpendOnLocalTime, localTime);
                    }
                    statsManager.SetTimestamp(Track.LastHardCurrencySpendOnLocalTime, localTime);
                }

                player.Save(true);

                return Success(retDeltaList);
            }
        }

        // Reached only when a spend or an AddPack call reported failure.
        return Result(FMetaCommandValidity.InternalError, "Unknown issue purchasing pack '{0}'", PackName);
    }

    protected override bool ChildBinRead(FBinReader reader)
    {
        // Version
        UInt32 version = reader.ReadUInt();

        bool success = true;

        // The pack is read as a DBID and turned back into a name. An unknown DBID logs an error
        // and makes the read return false, but the remaining fields are still consumed, so the
        // reader stays aligned.
        uint packDBID = reader.ReadUInt();
        FMetaProtoPack pack = FMetaProtoPackManager.GetProtoPack(packDBID);
        if (pack != null)
        {
            PackName = pack.Name;
        }
        else
        {
            FCoreUtil.Error("FMetaCommandBuyPack.ChildBinRead is unable to obtain proto pack from DBID '{0}'", packDBID);
            success = false;
        }

        Quantity = reader.ReadInt();

        if (version >= cVersionAddedExpectedCost)
        {
            ExpectedCost = reader.ReadInt();
        }

        return success;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        // Version
        writer.Write(cCurrentBinaryVersion);

        // An unknown name writes DBID 0 after logging, which keeps the field count fixed so the
        // layout still matches ChildBinRead.
        uint packDBID = 0;
        FMetaProtoPack pack = FMetaProtoPackManager.GetProtoPack(PackName);
        if (pack != null)
        {
            packDBID = pack.DBID;
        }
        else
        {
            FCoreUtil.Error("FMetaCommandBuyPack.ChildBinWrite is unable to obtain a proto pack from name '{0}'", PackName);
        }
        writer.Write(packDBID);


        writer.Write(Quantity);

        // Always written, since the current version equals cVersionAddedExpectedCost.
        writer.Write(ExpectedCost);
    }
}
