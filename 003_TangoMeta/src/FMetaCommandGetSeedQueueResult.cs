/*
 * Result payload for the seed-queue command. Base result fields are written first, then a ushort
 * version and the int list Queue, and reading consumes them in that same order.
 */
using System.Collections.Generic;
using TangoMeta;

public class FMetaCommandGetSeedQueueResult : FMetaCommandResult
{
    #region Serialized Members
    /// <summary>
    /// Never assigned, so it is always written as 0. It is a ushort, unlike the uint version words
    /// written by the command classes.
    /// </summary>
    ushort cCurrentBinaryVersion;
    public List<int> Queue;
    #endregion Serialized Members

    #region Ctors
    public FMetaCommandGetSeedQueueResult() : base()
    {
    }

    public FMetaCommandGetSeedQueueResult(FMetaCommandValidity validity, string detail = null)
        : base(validity, detail)
    {
    }
    #endregion Ctors
    #region Virtual Function Overrides
    protected override bool ChildBinRead(FBinReader reader)
    {
        base.ChildBinRead(reader);
        ushort objectBinaryVersion = reader.ReadUshort();
        Queue = reader.ReadIntList();
        return true;
    }
    protected override void ChildBinWrite(FBinWriter writer)
    {
        base.ChildBinWrite(writer);
        writer.Write(cCurrentBinaryVersion);
        writer.Write(Queue);
    }


    #endregion Virtual Function Overrides
}
