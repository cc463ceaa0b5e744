/*
 * Deletes a named deck from the player's decks, clears the current deck selection and saves. It
 * then sends a deck-deletion analytics event with the deck's GUID and faction. The deck name is
 * its only serialized field after the version.
 */
using TangoSim;
using TangoMeta;

public class FMetaCommandDeleteDeck : FMetaCommand {
  private const uint cCurrentBinaryVersion = 0;

  public string DeckName {
    get;
    set;
  }

  public override ExecutionStrategy GetExecutionStrategy() {
    return ExecutionStrategy.Predicted;
  }

  protected override TangoMeta.AwardProvider GetAwardProvider() {
    return TangoMeta.AwardProvider.NoAwards;
  }

  protected override FMetaCommandResult ExecuteInternal() {
    var metaManager = GetMetaManager();
    var session = metaManager.GetSession();
    var meta = metaManager.GetPlayerMeta();

    // The deck is fetched before deletion so its GUID and faction are still available for the
    // analytics event afterwards.
    var deck = meta.SimDecks.GetDeck(DeckName);
    if (deck == null) {
      return Result(FMetaCommandValidity.InvalidDeckName, "Deck not found: " + DeckName);
    }

    if (meta.SimDecks.DeleteDeck(DeckName)) {
      // The current deck name is cleared after any successful deletion, whichever deck was
      // current.
      meta.SimDecks.CurrentDeckName = null;
      meta.Save(true);

      AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoDeckDeletion(session.AccountId, session.SessionToken,
          deck.DeckGUID, deck.FactionID, 0);

      return Success();
    }

    return Result(FMetaCommandValidity.InvalidDeck, "Unknown error deleting deck: " + DeckName);
  }

  protected override bool ChildBinRead(FBinReader reader) {
    var version = reader.ReadUInt();

    DeckName = reader.ReadNullableString();
    return true;
  }

  protected override void ChildBinWrite(FBinWriter writer) {
    writer.Write(cCurrentBinaryVersion);

    writer.WriteNullableString(DeckName);
  }
}
