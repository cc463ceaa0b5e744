/*
 * Carries the list of changes produced by opening a pack, extending the base result's binary form
 * with a ushort version and the change list.
 */
using System.Collections.Generic;
using BXPCoreUtil;
using TangoMeta;

// ChildOutput -- List<FMetaChange> LootResult

public class FMetaCommandOpenPackResult : FMetaCommandResult
{
    private ushort cCurrentBinaryVersion = 0;

    public List<FMetaChange> LootResults { get; set; }

    public FMetaCommandOpenPackResult() : base() { }

    public FMetaCommandOpenPackResult(List<FMetaChange> results) : base()
    {
        Validity = FMetaCommandValidity.Success;
        LootResults = results;
    }

    #region Binary Serialization
    // Returns true for success
    protected override bool ChildBinRead(FBinReader reader)
    {
        // Base fields are read first, and the order must match ChildBinWrite: base data, then the
        // ushort version, then the list.
        base.ChildBinRead(reader);
        reader.ReadUshort(); // version

        LootResults = FMetaChange.ReadList(reader, true);

        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        base.ChildBinWrite(writer);

        writer.Write(cCurrentBinaryVersion);
        FMetaChange.WriteList(writer, LootResults);
    }
    #endregion
}
