/*
 * Predicted command that checks the deck exists before storing its name as CurrentDeckName and
 * saving. It grants no awards.
 */
using TangoMeta;
using TangoSim;

/// <summary>
/// Makes a named deck the player's current deck.
/// </summary>
public class FMetaCommandSetCurrentDeck : FMetaCommand
{
    private const uint cCurrentBinaryVersion = 0;

    public string DeckName { get; set; }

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
        // Because of this existence check, the command never sets CurrentDeckName to a deck the
        // player does not have.
        if (meta.GetSimDeck(DeckName) == null)
        {
            return Result(FMetaCommandValidity.InvalidDeckName, "Deck not found: " + DeckName);
        }

        // Stores the name as given, the same string that passed the lookup above.
        meta.SimDecks.CurrentDeckName = DeckName;
        meta.Save(true);
        return Success();
    }

    protected override bool ChildBinRead(FBinReader reader)
    {
        reader.ReadUInt();
        DeckName = reader.ReadNullableString();
        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
        writer.WriteNullableString(DeckName);
    }
}
