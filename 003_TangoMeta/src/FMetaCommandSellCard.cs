/*
 * Carries a card name and an item ID, serialized after the version in that order.
 */
using TangoSim;

/// <summary>
/// The sale counterpart of FMetaCommandBuyCard; like it, it changes nothing yet.
/// </summary>
public class FMetaCommandSellCard : FMetaCommand {
	private const uint cCurrentBinaryVersion = 0;

	public string CardName {
		get; set;
	}

	public int ItemID {
		get; set;
	}

	/// <summary>
	/// Predicted, like the other deck and card commands.
	/// </summary>
	public override ExecutionStrategy GetExecutionStrategy() {
		return ExecutionStrategy.Predicted;
	}

	protected override FMetaCommandResult ExecuteInternal() {
		return new FMetaCommandResult();
	}

	/// <summary>
	/// Reads the version and discards it, then reads the name and ID in the order that
	/// ChildBinWrite writes them.
	/// </summary>
	protected override bool ChildBinRead(FBinReader reader) {
		reader.ReadUInt();
		CardName = reader.ReadNullableString();
		ItemID = reader.ReadInt();
		return true;
	}

	protected override void ChildBinWrite(FBinWriter writer) {
		writer.Write(cCurrentBinaryVersion);
		writer.WriteNullableString(CardName);
		writer.Write(ItemID);
	}
}
