/*
 * Adds Amount of player XP through EarnPlayerXp, which also receives the meta manager, and saves
 * the player at once. The binary form is a version number followed by Amount.
 */
using System;
using BXPCoreUtil;
using TangoMeta;

// 1.  Grant player XP

public class FMetaCommandGrantPlayerXp : FMetaCommand, IMetaCommandRestricted
{
    public int Amount { get; set; }

    private const UInt32 cCurrentBinaryVersion = 0;

    public FMetaCommandGrantPlayerXp() : base() { }

    public FMetaCommandGrantPlayerXp(int amount)
    {
        Amount = amount;
    }

    public override ExecutionStrategy GetExecutionStrategy()
    {
        return ExecutionStrategy.Predicted;
    }

    protected override FMetaCommandResult ExecuteInternal()
    {
        // Grant XP
        FMetaManager metaManager = GetMetaManager();
        FPlayerMeta player = metaManager.GetPlayerMeta();
        player.EarnPlayerXp(Amount, metaManager);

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
