/*
 * Opens one pack the player owns, identified by its proto DBID and seed, and turns the contents
 * into a result listing each change. ExecuteInternal finds the proto pack among the player's
 * packs, points the award context at that pack and grants any special XP configured for the pack
 * name. It then lets player.OpenPack roll the contents. A non-empty roll is tallied for gem stats
 * when the pack is an IAP, logged as text, counted toward new cards, saved and sent to the server
 * platform manager. A null roll and an empty roll become separate InvalidPack failures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BXPCoreUtil;
using TangoMeta;

// 1.  Open pack
//     a. pack must exist locally

public class FMetaCommandOpenPack : FMetaCommand, IMetaCommandSeedProvider
{
    /// <summary>
    /// Proto pack DBID, not an instance ID; several owned packs can share it and are told apart by
    /// Seed.
    /// </summary>
    public uint PackDBID { get; set; }
    public int Seed { get; set; }

    private const UInt32 cCurrentBinaryVersion = 0;
    
    public FMetaCommandOpenPack() : base() { }

    public FMetaCommandOpenPack(uint dbid, int seed)
    {
        PackDBID = dbid;
        Seed = seed;
    }

    public override ExecutionStrategy GetExecutionStrategy()
    {
        return ExecutionStrategy.Predicted;
    }

    protected override AwardProvider GetAwardProvider()
    {
        return AwardProvider.Pack;
    }

    public int GetSeed()
    {
        return Seed;
    }

    /// <summary>
    /// Only a Gems resource change with a positive quantity is counted; any other change, a null
    /// change or a missing stats manager leaves the stats untouched.
    /// </summary>
    private void TrackGemsPurchase(FMetaChange mc, ulong costInCentsUSD, FStatsManager statsManager)
    {
        if (statsManager == null) { return; }

        // mc
        if (mc == null) { return; }

        // resource change
        FMetaChangeResource mcResChange = mc as FMetaChangeResource;
        if (mcResChange == null)
        {
            return;
        }

        // is gems?
        if (mcResChange.ResourceName != "Gems")
        {
            return;
        }

        if (mcResChange.Quantity <= 0)
        {
            return;
        }

        // could be more accurate by tracking the expected result of opening the pack but under
        // reasonable circumstances all buy pack with gems commands will fail if player doesn't
        // have enough gems.  Therefore reasonable to update stats after open pack command.
        statsManager.Increment(Track.HardCurrencyPurchased, (ulong)mcResChange.Quantity);
    }

    protected override FMetaCommandResult ExecuteInternal()
    {
        FMetaManager metaManager = GetMetaManager();
        FPlayerMeta player = metaManager.GetPlayerMeta();
        FStatsManager statsManager = metaManager.GetStatsManager();
        FMetaProtoPack pack = null;

        bool packIsIAP = false;
        ulong packCostPaidInCents = 0;

        // The DBID is the DBID of specific pack type
        // Seed is the PackSeed
        if (player.Packs != null && PackDBID > 0 && Seed >= 0)
        {
            // The proto pack comes from any owned pack with a matching DBID, and the last match
            // wins. Seed is not compared here, so a wrong seed surfaces only when player.OpenPack
            // returns null.
            for (int i = 0; i < player.Packs.Count; ++i)
            {
                FPlayerPack playerPack = player.Packs[i];
                if (playerPack.DBID == PackDBID)
                {
                    pack = playerPack.GetProtoPack();
                }
            }
        }

        // A PackDBID of 0, a negative Seed or a null pack list skips the search and fails here.
        if (pack == null)
        {
            // Bad pack, fail!
            return Result(FMetaCommandValidity.InvalidPack, "Meta Proto Pack does not exist");
        }

        FAwardContext awardContext = GetAwardContext();
        FAwardSource source = FAwardSource.CreateForPack(pack.DBID);
        awardContext.PushSource(source);
        awardContext.SetPackDBID(pack.DBID);
        packIsIAP = pack.IsIAP;
        // A non-positive USD cost leaves the cents value at zero.
        if (pack.USDCost > 0)
        {
            packCostPaidInCents = (ulong)pack.USDCost;
        }

        // Special pack XP reward
        int xpAmount;
        // Both conditions must hold: the pack name has an entry in SpecialPackReward, and GetPack
        // finds the exact DBID and seed pair.
        if (FMeta.GameVariables.SpecialPackReward.ContainsKey(pack.Name) && player.GetPack(PackDBID, Seed) != null)
        {
            xpAmount = FMeta.GameVariables.SpecialPackReward[pack.Name];
            // Special pack XP is granted only for a pack the player holds with this seed, before
            // the pack is opened (and so removed) below.
            player.EarnPlayerXp(xpAmount, metaManager);
        }

        // A null list means no owned pack matched the DBID and seed pair, while an empty list
        // means the pack opened but rolled nothing; the branches below report these separately.
        List<FMetaChange> contents = player.OpenPack(PackDBID, Seed, metaManager);

        if ((contents != null) && (contents.Count > 0))
        {
            FMetaCommandOpenPackResult result = new FMetaCommandOpenPackResult(contents);
            result.GenericOutput = new List<string>();

            for (int i = 0; i < contents.Count; ++i)
            {
                if (packIsIAP)
                {
                    TrackGemsPurchase(contents[i], packCostPaidInCents, statsManager);
                }
                // Each line pairs the change's loot string with its quantity; for example, a loot
                // string X with Quantity 3 becomes "X x 3".
                result.GenericOutput.Add(string.Format("{0} x {1}", contents[i].GetLootString(), contents[i].Quantity));
            }

            // check for first pack opened tutorial action
            FPlayerPack playerPack = player.GetPack(PackDBID, Seed);
            if (playerPack != null)
            {
                if (playerPack.Name == "BasicChestPurchase01" &&
                    player.IsFlowProgressComplete(FlowProgress.StoreFTUEBuyChest) == false)
                {
                    player.CompleteForcedFlowProgress(FlowProgress.StoreFTUEBuyChest);
                }
            }

            player.IncrementNumNewCards(contents);

            // Save
            player.Save(true);

            // Send notifications about rares
            FServerPlatformManager serverPlatformManager = metaManager.GetServerPlatformManager();
            // The notification is skipped without error when no server platform manager is
            // available.
            if (serverPlatformManager != null)
            {
                // Collects the CardDBID of every FMetaChangeCard in the contents; other change
                // types are dropped.
                List<int> rareCards = contents
                    .Where(x => x is FMetaChangeCard)
                    .Select(mcCard => (mcCard as FMetaChangeCard).CardDBID)
                    .ToList();
                serverPlatformManager.SendRequestPushRareCardNotification(metaManager.GetSession().AccountId, rareCards);
            }
            return result;
        }
        else if (contents == null)
        {
            string errorMessage = string.Format("Pack with DBID={0}, Seed={1} does not exist. ", PackDBID, Seed);

            if (player.Packs.Count == 0)
            {
                errorMessage += "Player has no packs.";
            }
            else
            {
                errorMessage += "Player's packs: ";

                // Lists each owned pack as [DBID, Seed], for example "Player's packs: [3, 17], [5,
                // 42]".
                string[] packStrings = player.Packs.Select(ownedPack => string.Format("[{0}, {1}]", ownedPack.DBID, ownedPack.Seed)).ToArray();
                errorMessage += string.Join(", ", packStrings);
            }

            return Result(FMetaCommandValidity.InvalidPack, errorMessage);
        }
        else
        {
            return Result(FMetaCommandValidity.InvalidPack,
                "Pack with DBID={0}, Seed={1} exists, but rolled no items",
                PackDBID,
                Seed);
        }
    }

    #region Binary Serialization
    // Returns true for success
    protected override bool ChildBinRead(FBinReader reader)
    {
        // Version
        reader.ReadUInt();

        PackDBID = reader.ReadUInt();
        Seed = reader.ReadInt();

        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        // Version
        writer.Write(cCurrentBinaryVersion);

        writer.Write(PackDBID);
        writer.Write(Seed);
    }
    #endregion
}
