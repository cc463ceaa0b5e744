/*
 * Predicted command that validates the new name first, then the original deck, and only then asks
 * SimDecks to rename. The player is saved only when the rename succeeds.
 */
using TangoMeta;
using TangoSim;

/// <summary>
/// Renames a deck; the new name must be free, not empty and not too long.
/// </summary>
public class FMetaCommandRenameDeck : FMetaCommand
{
    private const uint cCurrentBinaryVersion = 0;

    public string OriginalDeckName { get; set; }
    public string NewDeckName { get; set; }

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
        FPlayerMeta meta = GetMetaManager().GetPlayerMeta();
        // IsNullOrEmpty runs before the Length check, so a null name returns EmptyDeckName instead
        // of dereferencing null.
        if (string.IsNullOrEmpty(NewDeckName))
        {
            return Result(FMetaCommandValidity.EmptyDeckName, "New deck cannot have an empty name");
        }
        // The limit is inclusive: a name exactly cMaximumNameLength characters long passes, and
        // one character more returns TooLong.
        if (NewDeckName.Length > FSimDeck.cMaximumNameLength)
        {
            return Result(FMetaCommandValidity.TooLong, "Given deck name is too long");
        }
        if (meta.GetSimDeck(OriginalDeckName) == null)
        {
            return Result(FMetaCommandValidity.InvalidDeckName, "Deck not found: " + OriginalDeckName);
        }
        // RenameDeck can still refuse after the existence check. That case reuses InvalidDeckName
        // with both names in the message.
        if (!meta.SimDecks.RenameDeck(OriginalDeckName, NewDeckName))
        {
            return Result(FMetaCommandValidity.InvalidDeckName, "Deck " + OriginalDeckName + " could not be renamed to " + NewDeckName);
        }

        meta.Save(true);
        return Success();
    }

    /// <summary>
    /// The original name is read before the new name, matching ChildBinWrite.
    /// </summary>
    protected override bool ChildBinRead(FBinReader reader)
    {
        reader.ReadUInt();
        OriginalDeckName = reader.ReadNullableString();
        NewDeckName = reader.ReadNullableString();
        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
        writer.WriteNullableString(OriginalDeckName);
        writer.WriteNullableString(NewDeckName);
    }
}
