/*
 * Result that a crafting collect returns. It holds the list of changes, the crafting slot and a
 * card DBID, and it serializes them after the fields of the base result.
 */
using System.Collections.Generic;

public class FMetaCommandCraftingResult : FMetaCommandResult
{
    public List<FMetaChange> CraftResults { get; set; }
    public int CraftingSlot { get; set; }
    public int CardDBID { get; set; }

    /// <summary>
    /// Instance field that is written as a ushort version and that decides whether ChildBinRead
    /// reads CardDBID.
    /// </summary>
    private ushort cCurrentBinaryVersion = 1;

    public FMetaCommandCraftingResult()
    {
        // -1 is the value used for CardDBID when no card id is present.
        CardDBID = -1;
    }

    public FMetaCommandCraftingResult(List<FMetaChange> results, int slot, int card)
    {
        Validity = FMetaCommandValidity.Success;
        CraftResults = results;
        CraftingSlot = slot;
        CardDBID = card;
    }

    protected override bool ChildBinRead(FBinReader reader)
    {
        base.ChildBinRead(reader);

        // The version is read so the stream stays aligned, but its value is discarded.
        reader.ReadUshort(); // version
        CraftResults = FMetaChange.ReadList(reader);
        CraftingSlot = reader.ReadInt();
        // This checks the instance's own field, which is 1, so CardDBID is read on this path and
        // the else branch does not run.
        if(cCurrentBinaryVersion >= 1)
        {
            CardDBID = reader.ReadInt();
        }
        else
        {
            CardDBID = -1;
        }

        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        base.ChildBinWrite(writer);

        writer.Write(cCurrentBinaryVersion);
        FMetaChange.WriteList(writer, CraftResults);
        writer.Write(CraftingSlot);
        writer.Write(CardDBID);
    }
}
