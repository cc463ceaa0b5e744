/*
 * Extends the base command result with a Fix64 Value and the purchased card. These are serialized
 * after the base fields as a ushort version, then the value, then the card's proto DBID.
 */
using System.Data.Common;
using TangoSim;
using TangoMeta;

public class FMetaCommandBuyCardResult : FMetaCommandResult
{
	private ushort cCurrentBinaryVersion;

	public Fix64 Value
	{
		get; set;
	}

	public string CardName
	{
		get; set;
	}

	protected override bool ChildBinRead(FBinReader reader)
	{
		base.ChildBinRead(reader);
		var version = reader.ReadUshort();
		Value = reader.ReadFix64();
		var cardDBID = reader.ReadInt();

		// Reading returns true even here: an unknown DBID only logs a warning and sets CardName to
		// null.
		var protoCard = FSimProtoCardManager.GetProtoCardByDBID(cardDBID);
		if (protoCard != null) {
			CardName = protoCard.Name;
		} else {
			FCoreUtil.Warning("FMetaCommandBuyCardResult.ChildBinRead could not find proto card for DBID '{0}'", cardDBID);
			CardName = null;
		}

		return true;
	}

	protected override void ChildBinWrite(FBinWriter writer)
	{
		base.ChildBinWrite(writer);
		writer.Write(cCurrentBinaryVersion);
		writer.Write(Value);

		// A name with no proto card is written as DBID 0.
		var dbid = 0;
		var protoCard = FSimProtoCardManager.GetProtoCard(CardName);
		if (protoCard != null) {
			dbid = protoCard.DBID;
		} else {
			FCoreUtil.Warning("FMetaCommandBuyCardResult.ChildBinRead could not find proto card for Name '{0}'", CardName);
		}

		writer.Write(dbid);
	}
}
