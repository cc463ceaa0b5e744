/*
 * Adds Amount to the player's Gems through EarnGems and saves the player at once. The binary form
 * is a version number followed by Amount.
 */
using System;
using BXPCoreUtil;
using TangoMeta;

// 1.  Grant player Gems

public class FMetaCommandGrantGems : FMetaCommand, IMetaCommandRestricted
{
    public int Amount { get; set; }

    private const UInt32 cCurrentBinaryVersion = 0;

    public FMetaCommandGrantGems() : base() { }

    public FMetaCommandGrantGems(int amount)
    {
        Amount = amount;
    }

    public override ExecutionStrategy GetExecutionStrategy()
    {
        return ExecutionStrategy.Predicted;
    }

    protected override FMetaCommandResult ExecuteInternal()
    {
        // Grant Gems
        FMetaManager metaManager = GetMetaManager();
        FPlayerMeta player = metaManager.GetPlayerMeta();
        player.EarnGems(Amount);

        // Save
        player.Save(true);

        return Success(null);
    }

    protected override bool ChildBinRead(FBinReader reader)
    {
        // The version is read only to advance the reader; every version is parsed as a single int
        // Amount after it.
        reader.ReadUInt();
        Amount = reader.ReadInt();

        return true;
    }
    
    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);

        writer.Write(Amount);
    }
}
