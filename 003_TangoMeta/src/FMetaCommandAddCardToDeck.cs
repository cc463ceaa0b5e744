/*
 * Adds one copy of a named card to one of the player's decks as a serializable meta command.
 * ExecuteInternal checks the deck and the card, then checks that the player owns more copies than
 * the deck already holds. It then asks the deck to add the card, saves, and sends an analytics
 * event. If the deck refuses, it works out which limit was hit. ChildBinWrite and ChildBinRead
 * carry the card as its proto DBID rather than its name, so both ends resolve it through
 * FSimProtoCardManager.
 */
using TangoMeta;
using TangoSim;

public class FMetaCommandAddCardToDeck : FMetaCommand {
  private const uint cCurrentBinaryVersion = 0;

  public string CardName {
    get;
    set;
  }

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

    if (!FCoreUtil.Valid(DeckName)) {
      return Result(FMetaCommandValidity.InvalidDeck, "Deck name is not valid");
    }

    var metaManager = GetMetaManager();
    var meta = metaManager.GetPlayerMeta();

    var simDeck = meta.GetSimDeck(DeckName);
    if (simDeck == null) {
      return Result(FMetaCommandValidity.InvalidDeck, "Deck '" + DeckName + "' does not exist");
    }

    var protoCard = FSimProtoCardManager.GetProtoCard(CardName);
    if (protoCard == null) {
      return Result(FMetaCommandValidity.InvalidCard, "Card '" + CardName + "' does not exist");
    }

    // Owned copies must exceed those already in the deck: owning 2 with 2 in the deck is rejected,
    // while owning 3 with 2 in the deck goes on to AddCard.
    var cardCountInDeck = simDeck.GetCardCount(CardName);
    var cardCountOwned = meta.CardsOwned(CardName);
    if (cardCountOwned <= cardCountInDeck) {
      return Result(FMetaCommandValidity.InsufficientCards, "Have {0} of card '{1}', already have {2} in deck '{3}'", cardCountOwned, CardName,
          cardCountInDeck, DeckName);
    } else {
      if (simDeck.AddCard(protoCard.Name)) {
        // The save comes before the analytics lookups, so the addition is stored whether or not
        // the analytics event can be built.
        meta.Save(true);

        uint? factionDBID = null;
        var faction = FSimFactionManager.GetFactionByDBID(simDeck.FactionID);
        // A missing faction or a negative faction DBID is sent as null, which keeps the uint cast
        // from wrapping.
        if (faction != null && faction.DBID >= 0) {
          factionDBID = (uint)faction.DBID;
        }

        ulong cardGDBID = 0;
        // The analytics event goes out only when the card's GDBID can be resolved; otherwise the
        // command still returns Success.
        if (FItemGDBIDHelper.GetGDBID(MetaChangeEntity.Card, protoCard.DBID, out cardGDBID)) {
          AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoDeckControl(metaManager, simDeck.DeckGUID, simDeck.CopiedFromDefaultSimDeck,
              null, factionDBID, eDeckOperation.CardAddition, null, cardGDBID);
        }

        return Success();
      } else {
        {
          // AddCard gave no reason for refusing, so the checks below rebuild one in order: first
          // the per-card deck limit, then the power-card cap for power cards, then the tagged card
          // cap for other cards, and GenericError if none of these applies.
          var cardCountInDeckAfterAdding = simDeck.GetCardCount(protoCard.Name);
          if (cardCountInDeckAfterAdding >= protoCard.DeckLimit) {
            return Result(FMetaCommandValidity.TooManyOfCard, "Already have the maximum ({0}) of card {1} in deck {2}",
                protoCard.DeckLimit, CardName, DeckName);
          }

          if (protoCard.IsTag("HousePowerCard")) {
            if (simDeck.GetCardCountByTag("HousePowerCard", false) >= FSimDeck.cDefaultPowerLimit) {
              return Result(FMetaCommandValidity.TooManyOfPowerCard, "Already have the maximum ({0}) powers in deck {1}",
                  FSimDeck.cDefaultPowerLimit, DeckName);
            }
          }

          if (!protoCard.IsTag("HousePowerCard")) {
            if (simDeck.GetCardCountByTag("HousePowerCard", true) >= FSimDeck.cDefaultCardLimit) {
              return Result(FMetaCommandValidity.TooManyOfHouseCard, "Already have the maximum ({0}) cards in deck {1}",
                  FSimDeck.cDefaultCardLimit, DeckName);
            }
          }

          return Result(FMetaCommandValidity.GenericError, "Unknown error adding card {0} to deck {1}", CardName, DeckName);
        }
      }
    }
  }

  protected override bool ChildBinRead(FBinReader reader) {
    var version = reader.ReadUInt();

    var success = true;
    var cardDBID = reader.ReadInt();

    // An unknown DBID leaves CardName unchanged and makes the read return false, but DeckName is
    // still read so the whole record is consumed.
    var card = FSimProtoCardManager.GetProtoCardByDBID(cardDBID);
    if (card != null) {
      CardName = card.Name;
    } else {
      FCoreUtil.Warning("FMetaCommandAddCardToDeck.ChildBinRead Can't determine card from DBID '{0}'", cardDBID);
      success = false;
    }

    DeckName = reader.ReadNullableString();
    return success;
  }

  protected override void ChildBinWrite(FBinWriter writer) {
    writer.Write(cCurrentBinaryVersion);

    // An unknown card name is written as DBID 0 after a warning; the field order here must match
    // ChildBinRead.
    var cardDBID = 0;

    var protoCard = FSimProtoCardManager.GetProtoCard(CardName);
    if (protoCard != null) {
      cardDBID = protoCard.DBID;
    } else
      FCoreUtil.Warning("FMetaCommandAddCardToDeck.ChildBinWrite can't determine proto card from name '{0}'", CardName);
    writer.Write(cardDBID);
    writer.WriteNullableString(DeckName);
  }
}
