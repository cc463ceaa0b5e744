/*
 * Predicted command that copies its serialized Done value onto the player's FTUEDone flag and
 * saves. Because the value is copied as it is, sending false clears the flag rather than leaving
 * it set.
 */
using System;
using TangoMeta;

public class FMetaCommandFTUEDone : FMetaCommand, IMetaCommandRestricted
{
    #region Serialized Members
    private const uint cCurrentBinaryVersion = 0;
    public Boolean Done { get; set; }
    #endregion

    #region Ctors
    public FMetaCommandFTUEDone()
    {
    }
    public FMetaCommandFTUEDone(Boolean done)
    {
        Done = done;
    }
    #endregion Ctors

    #region Virtual Function Overrides
    public override ExecutionStrategy GetExecutionStrategy()
    {
        return ExecutionStrategy.Predicted;
    }

    protected override FMetaCommandResult ExecuteInternal()
    {
        FMetaManager mm = GetMetaManager();
        FPlayerMeta player = mm.GetPlayerMeta();

        player.FTUEDone = Done;
        player.Save(true);
        return (Success());
    }

    protected override bool ChildBinRead(FBinReader reader)
    {
        // Version word first, then Done as a bool, matching the write order in ChildBinWrite.
        uint binaryVersion = reader.ReadUInt();
        Done = reader.ReadBool();
        return (true);
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
        writer.Write(Done);
    }
    #endregion Virtual Function Overrides
}
