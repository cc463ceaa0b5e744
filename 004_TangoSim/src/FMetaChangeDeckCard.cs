/*
 * Records a change to a card's count in a named deck: a Create or Delta with a signed quantity,
 * plus the deck name and card DBID. It can be written as a loot string such as
 * "DeckCard.Delta.[Main].42" and stored as a versioned binary record. ParseDetail returns false,
 * though, so a loot string for this entity yields an instance whose deck name and card stay unset.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using TangoSim;

[MetaChangeAttribute(MetaChangeEntity.DeckCard)]
public class FMetaChangeDeckCard : FMetaChange, INotAwardable
{
    const uint cCurrentVersion = 0;

    [JsonProperty]
    public string DeckName { get; protected set; }

    [JsonProperty]
    public int CardDBID  { get; protected set; }

    public override string GetLootString()
    {
        // Quantity is not part of the loot string.
        return base.GetLootString() + ".[" + DeckName + "]." + CardDBID;
    }

    public override MetaChangeBucket GetBucket() { return MetaChangeBucket.Deck; }

    public FMetaChangeDeckCard()
    {
    }

    public FMetaChangeDeckCard(FMetaChangeDeckCard other)
        : base(other)
    {
        DeckName = other.DeckName;
        CardDBID = other.CardDBID;
    }

    public FMetaChangeDeckCard(MetaChangeVerb verb, int quantity)
        : base(verb, quantity)
    {
    }

    public static FMetaChangeDeckCard CreateCreate(string deckName, int cardDBID, int quantity)
    {
        FMetaChangeDeckCard change = new FMetaChangeDeckCard(MetaChangeVerb.Create, quantity);
        change.DeckName = deckName;
        change.CardDBID = cardDBID;
        return change;
    }

    public static FMetaChangeDeckCard CreateDelta(string deckName, int cardDBID, int quantity)
    {
        FMetaChangeDeckCard change = new FMetaChangeDeckCard(MetaChangeVerb.Delta, quantity);
        change.DeckName = deckName;
        change.CardDBID = cardDBID;
        return change;
    }

    public override bool ParseDetail(MetaChangeVerb verb, List<string> detail, int quantity)
    {
        return false;
    }

    public override bool ReadChildData(FBinReader reader)
    {
        // Version 0 is the only layout written, so nothing here branches on it.
        uint childVersion = reader.ReadUInt(); 
        DeckName = reader.ReadNullableString();
        CardDBID = reader.ReadInt();
        return true;
    }

    public override void WriteChildData(FBinWriter writer)
    {
        writer.Write(cCurrentVersion);
        writer.WriteNullableString(DeckName);
        writer.Write(CardDBID);
    }
}
