/*
 * Stores LastLevelUpCelebration on the player record and saves it, with NoAwards as the award
 * provider. Only a parameterless constructor exists, so the value is set through the property
 * before the command runs.
 */
using System;
using BXPCoreUtil;
using TangoMeta;
using TangoSim;

// 1. Record the player's last level up celebration

public class FMetaCommandLastLevelUpCelebration : FMetaCommand
{
    public int LastLevelUpCelebration { get; set; }

    private const UInt32 cCurrentBinaryVersion = 0;

    public FMetaCommandLastLevelUpCelebration() : base() { }

    public override ExecutionStrategy GetExecutionStrategy()
    {
        return ExecutionStrategy.Predicted;
    }

    protected override AwardProvider GetAwardProvider()
    {
        return AwardProvider.NoAwards;
    }

    protected override FMetaCommandResult ExecuteInternal()
    {
        FMetaManager metaManager = GetMetaManager();
        FPlayerMeta player = metaManager.GetPlayerMeta();

        player.LastLevelUpCelebration = LastLevelUpCelebration;

        // Save
        player.Save(true);

        return Success(null);
    }

    protected override bool ChildBinRead(FBinReader reader)
    {
        // The version is discarded; the stream holds one int after it, in the same order
        // ChildBinWrite writes it.
        reader.ReadUInt();
        LastLevelUpCelebration = reader.ReadInt();

        return true;
    }
    
    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);

        writer.Write(LastLevelUpCelebration);
    }
}
