/*
 * Result types for crafting. The fast-forward result reports the minutes skipped, the gem count
 * and the per-minute gem rate. The choices result holds the offered card changes and the crafting
 * slot. Each serializes the base fields, a ushort version, then its own fields in a fixed order
 * that ChildBinRead must mirror.
 */
using System.Collections.Generic;
using TangoSim;



public class FMetaCommandCraftingFastForwardResult : FMetaCommandResult
{
    ushort cCurrentBinaryVersion = 0;
    public int FFMinutes { get; set; }
    public int FFGemCount { get; set; }
    public float FFGemSkipCostPerMinute { get; set; }

    public FMetaCommandCraftingFastForwardResult()
    {
        // default ctor for serialization
    }

    /// <summary>
    /// Only this constructor marks the result Success, while the parameterless one exists for
    /// deserialization.
    /// </summary>
    public FMetaCommandCraftingFastForwardResult(int minutes, int gemCount, float gemSkipCostPerMinute)
    {
        Validity = FMetaCommandValidity.Success;
        FFMinutes = minutes;
        FFGemCount = gemCount;
        FFGemSkipCostPerMinute = gemSkipCostPerMinute;
    }

    /// <summary>
    /// Sets the amount of a currency the fast forward cost ("Gems" is the one it has).
    /// </summary>
    public void SetCurrency(string currencyName, int amount)
    {
        // Only the exact name "Gems" updates FFGemCount, and any other currency name is ignored
        // without error.
        if (currencyName == "Gems")
        {
            FFGemCount = amount;
        }
    }

    protected override bool ChildBinRead(FBinReader reader)
    {
        base.ChildBinRead(reader);
        ushort version = reader.ReadUshort();

        // The order is minutes, gem count, then a float per-minute cost, and changing it breaks
        // reading results written by ChildBinWrite.
        FFMinutes = reader.ReadInt();
        FFGemCount = reader.ReadInt();
        FFGemSkipCostPerMinute = reader.ReadFloat();

        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        base.ChildBinWrite(writer);
        writer.Write(cCurrentBinaryVersion);

        writer.Write(FFMinutes);
        writer.Write(FFGemCount);
        writer.Write(FFGemSkipCostPerMinute);
    }
}


public class FMetaCommandCraftingGetChoicesResult : FMetaCommandResult
{
    ushort cCurrentBinaryVersion = 0;

    public List<FMetaChange> CardChoices { get; set; }
    public int CraftingSlot { get; set; }

    public FMetaCommandCraftingGetChoicesResult()
    {
        // default ctor for serialization
    }

    /// <summary>
    /// The results list is stored by reference, not copied.
    /// </summary>
    public FMetaCommandCraftingGetChoicesResult(List<FMetaChange> results, int slot)
    {
        Validity = FMetaCommandValidity.Success;
        CardChoices = results;
        CraftingSlot = slot;
    }

    protected override bool ChildBinRead(FBinReader reader)
    {
        base.ChildBinRead(reader);
        ushort version = reader.ReadUshort();

        // The change list comes before the slot int, matching ChildBinWrite.
        CardChoices = FMetaChange.ReadList(reader);
        CraftingSlot = reader.ReadInt();

        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        base.ChildBinWrite(writer);
        writer.Write(cCurrentBinaryVersion);

        FMetaChange.WriteList(writer, CardChoices);
        writer.Write(CraftingSlot);
    }
}
