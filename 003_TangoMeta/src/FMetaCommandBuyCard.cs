/*
 * Carries a card purchase request identified by card name, serialized as a version number followed
 * by the card's proto DBID. ExecuteInternal returns a new default result without touching player
 * state.
 */
using TangoSim;

public class FMetaCommandBuyCard : FMetaCommand {
	private const uint cCurrentBinaryVersion = 0;

	public string CardName {
		get; set;
	}

	public override ExecutionStrategy GetExecutionStrategy() {
		return ExecutionStrategy.Predicted;
	}

	protected override FMetaCommandResult ExecuteInternal() {
		return new FMetaCommandResult();
	}

	protected override bool ChildBinRead(FBinReader reader) {
		var version = reader.ReadUInt();

		var success = true;
		var cardDBID = reader.ReadInt();

		// When no proto card has the DBID, the read returns false and CardName keeps its previous
		// value.
		var card = FSimProtoCardManager.GetProtoCardByDBID(cardDBID);
		if (card != null) {
			CardName = card.Name;
		} else {
			FCoreUtil.Warning("FMetaCommandBuyCard.ChildBinRead Can't determine card from DBID '{0}'", cardDBID);
			success = false;
		}

		return success;
	}

	protected override void ChildBinWrite(FBinWriter writer) {
		writer.Write(cCurrentBinaryVersion);

		// A name with no proto card is written as 0 after a warning.
		var cardDBID = 0;

		var protoCard = FSimProtoCardManager.GetProtoCard(CardName);
		if (protoCard != null) {
			cardDBID = protoCard.DBID;
		} else
			FCoreUtil.Warning("FMetaCommandBuyCard.ChildBinWrite can't determine proto card from name '{0}'", CardName);

		writer.Write(cardDBID);
	}
}
