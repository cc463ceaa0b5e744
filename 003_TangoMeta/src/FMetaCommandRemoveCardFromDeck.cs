/*
 * Predicted command that checks the deck exists and holds at least one copy of the card before
 * asking SimDecks to remove one. Each failed check returns its own validity and skips the save.
 */
using TangoMeta;
using TangoSim;

/// <summary>
/// Removes one copy of a card from a named deck.
/// </summary>
public class FMetaCommandRemoveCardFromDeck : FMetaCommand
{
    private const uint cCurrentBinaryVersion = 0;

    public string CardName { get; set; }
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
        FSimDeck simDeck = meta.GetSimDeck(DeckName);
        if (simDeck == null)
        {
            return Result(FMetaCommandValidity.InvalidDeck, "Deck '" + DeckName + "' does not exist");
        }
        // A count of zero or less fails here as InsufficientCards, before any removal is
        // attempted.
        if (simDeck.GetCardCount(CardName) <= 0)
        {
            return Result(FMetaCommandValidity.InsufficientCards, "Deck '{0}' has no card '{1}'", DeckName, CardName);
        }
        // A false return after both checks have passed is reported as GenericError.
        if (!meta.SimDecks.RemoveCardFromDeck(CardName, DeckName))
        {
            return Result(FMetaCommandValidity.GenericError, "Unknown error removing card {0} from deck {1}", CardName, DeckName);
        }

        // The player is saved only after a successful removal.
        meta.Save(true);
        return Success();
    }

    /// <summary>
    /// The card name is read before the deck name, matching ChildBinWrite.
    /// </summary>
    protected override bool ChildBinRead(FBinReader reader)
    {
        reader.ReadUInt();
        CardName = reader.ReadNullableString();
        DeckName = reader.ReadNullableString();
        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
        writer.WriteNullableString(CardName);
        writer.WriteNullableString(DeckName);
    }
}
