/*
 * Adds Amount to the player's Ink through EarnInk and saves the player at once. The binary form is
 * a version number followed by Amount.
 */
using System;
using BXPCoreUtil;
using TangoMeta;

// 1.  Grant player Ink

public class FMetaCommandGrantInk : FMetaCommand, IMetaCommandRestricted
{
    public int Amount { get; set; }

    private const UInt32 cCurrentBinaryVersion = 0;

    public FMetaCommandGrantInk() : base() { }

    public FMetaCommandGrantInk(int amount)
    {
        Amount = amount;
    }

    public override ExecutionStrategy GetExecutionStrategy()
    {
        return ExecutionStrategy.Predicted;
    }

    protected override FMetaCommandResult ExecuteInternal()
    {
        // Grant Ink
        FMetaManager metaManager = GetMetaManager();
        FPlayerMeta player = metaManager.GetPlayerMeta();
        player.EarnInk(Amount);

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
