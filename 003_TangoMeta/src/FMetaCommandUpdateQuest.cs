/*
 * MasterOnly command that grants no awards and changes nothing. Its execution only fetches the
 * player and returns Success, and it carries no data beyond its version word.
 */
using TangoMeta;

public class FMetaCommandUpdateQuest : FMetaCommand
{
    #region Serialized Members
    private const uint cCurrentBinaryVersion = 0;
    #endregion

    #region Ctors
    public FMetaCommandUpdateQuest()
    {

    }
    #endregion Ctors


    #region Virtual Function Overrides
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
        FMetaManager mm = GetMetaManager();
        FPlayerMeta player = mm.GetPlayerMeta();
        return (Success());
    }
    /// <summary>
    /// Only the uint version word is read, matching ChildBinWrite.
    /// </summary>
    protected override bool ChildBinRead(FBinReader reader)
    {
        uint binaryVersion = reader.ReadUInt();
        return (true);
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
    }
    #endregion Virtual Function Overrides
}
