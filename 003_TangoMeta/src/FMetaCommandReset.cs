using System;
using TangoMeta;

/// <summary>
/// Clears the player's meta and stats, then applies the named frozen state if one is given. The
/// client sends Init afterwards to load the new state.
/// </summary>
public class FMetaCommandReset : FMetaCommand, IMetaCommandRestricted
{
    private const uint cCurrentBinaryVersion = 0;

    public string FrozenStateID { get; set; }

    public override ExecutionStrategy GetExecutionStrategy()
    {
        return ExecutionStrategy.MasterOnly;
    }

    protected override TangoMeta.AwardProvider GetAwardProvider()
    {
        return TangoMeta.AwardProvider.NoAwards;
    }

    protected override FMetaCommandResult ExecuteInternal()
    {
        FMetaManager metaManager = GetMetaManager();
        metaManager.ClearAllMetaData(FrozenStateID);
        if (!string.IsNullOrEmpty(FrozenStateID))
        {
            metaManager.ApplyFrozenState(FrozenStateID);
        }

        return new FMetaCommandInitResult()
        {
            UtcNow = DateTime.UtcNow,
            Validity = FMetaCommandValidity.Success,
        };
    }

    protected override bool ChildBinRead(FBinReader reader)
    {
        reader.ReadUInt();
        FrozenStateID = reader.ReadNullableString();
        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
        writer.WriteNullableString(FrozenStateID);
    }
}
