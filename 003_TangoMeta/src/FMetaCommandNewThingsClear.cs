/*
 * Predicted command that clears the new flag on each listed thing and then saves. It grants no
 * awards.
 */
using System.Collections.Generic;
using TangoMeta;

/// <summary>
/// Marks things the player has now seen as no longer new.
/// </summary>
public class FMetaCommandNewThingsClear : FMetaCommand
{
    private const uint cCurrentBinaryVersion = 0;

    public List<FNewThing> ToClear { get; set; }

    public override ExecutionStrategy GetExecutionStrategy()
    {
        return ExecutionStrategy.Predicted;
    }

    protected override TangoMeta.AwardProvider GetAwardProvider()
    {
        return TangoMeta.AwardProvider.NoAwards;
    }

    protected override FMetaCommandResult ExecuteInternal()
    {
        // A null list is rejected before the player is touched. An empty list passes, clears
        // nothing and still saves.
        if (ToClear == null) { return Result(FMetaCommandValidity.MissingParameters, "ToClear is null"); }

        FPlayerMeta player = GetMetaManager().GetPlayerMeta();
        foreach (FNewThing newThing in ToClear)
        {
            player.UnsetNewThing(newThing);
        }

        player.Save();
        return Success();
    }

    /// <summary>
    /// After the discarded version, the list is read as FNewThing objects in the format that
    /// WriteBinaryObjectList writes.
    /// </summary>
    protected override bool ChildBinRead(FBinReader reader)
    {
        reader.ReadUInt();
        ToClear = reader.ReadBinaryObjectList<FNewThing>();
        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
        writer.WriteBinaryObjectList(ToClear);
    }
}
