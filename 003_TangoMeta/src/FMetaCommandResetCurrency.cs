/*
 * Brings the player's Gold, Gems and Ink each to zero and saves; its binary form holds only a
 * version number.
 */
using System;
using BXPCoreUtil;
using TangoMeta;

// 1.  Reset all currancy for player

public class FMetaCommandResetCurrency : FMetaCommand, IMetaCommandRestricted
{
    private const UInt32 cCurrentBinaryVersion = 0;

    public FMetaCommandResetCurrency() : base() { }

    public override ExecutionStrategy GetExecutionStrategy()
    {
        return ExecutionStrategy.Predicted;
    }

    protected override FMetaCommandResult ExecuteInternal()
    {
        FMetaManager metaManager = GetMetaManager();
        FPlayerMeta player = metaManager.GetPlayerMeta();

        // Reset Gold
        if (player.Gold > 0)
        {
            // A positive balance is spent in full, and a negative one is offset by earning its
            // absolute value, so Gold of -40 leads to EarnGold(40); a zero balance is left alone.
            // Gems and Ink follow the same rule.
            player.SpendGold(player.Gold);
        }
        else if (player.Gold < 0)
        {
            player.EarnGold(-player.Gold);
        }

        // Reset Gems
        if (player.Gems > 0)
        {
            player.SpendGems(player.Gems);
        }
        else if (player.Gems < 0)
        {
            player.EarnGems(-player.Gems);
        }

        // Reset Ink
        if (player.Ink > 0)
        {
            player.SpendInk(player.Ink);
        }
        else if (player.Ink < 0)
        {
            player.EarnInk(-player.Ink);
        }

        // Save
        player.Save(true);

        return Success(null);
    }

    protected override bool ChildBinRead(FBinReader reader)
    {
        // Only the version is stored, and it is read and discarded.
        reader.ReadUInt();

        return true;
    }
    
    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
    }
}
