/*
 * Records a change to a named deck (create, copy, remove, set or rename) and carries the deck's
 * GUID, name, faction, a second deck name, and whether a copy came from a default deck. The static
 * factories fill only the fields each verb needs, and the rest keep the constructor defaults of
 * FactionDBID -1 and CopiedFromDefaultDeck false. GetLootString and ParseDetail map these fields
 * to and from bracketed, period-separated detail entries, and ReadChildData and WriteChildData
 * store them in a versioned binary record. A faction given in a loot string is resolved through
 * FSimFactionManager and stored as that faction's DBID.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using TangoSim;

[MetaChangeAttribute(MetaChangeEntity.Deck)]
public class FMetaChangeDeck : FMetaChange, INotAwardable
{
    /// <summary>
    /// ReadChildData reads CopiedFromDefaultDeck only for version 1 and up, and DeckGUID only for
    /// version 2 and up.
    /// </summary>
    const uint cCurrentVersion = 2;

    [JsonProperty]
    public ulong DeckGUID { get; protected set; }

    [JsonProperty]
    public string DeckName { get; protected set; }

    /// <summary>
    /// -1 means no faction, and GetLootString then leaves out the faction segment.
    /// </summary>
    [JsonProperty]
    public int FactionDBID { get; protected set; }

    [JsonProperty]
    public string OriginalDeckName { get; protected set; }

    [JsonProperty]
    public bool CopiedFromDefaultDeck { get; protected set; }

    public override string GetLootString()
    {
        // Names are bracketed so they may contain periods. A Create with faction 3 gives
        // "Deck.Create.[Main].3", and a Copy gives "Deck.Copy.[New].[Old].True", with the flag
        // written through bool.ToString.
        string lootString = base.GetLootString() + ".[" + DeckName + "]";
        if (FactionDBID > -1)
            lootString += "." + FactionDBID;

        if (OriginalDeckName != null)
        {
            lootString += ".[" + OriginalDeckName + "]";
        }


        if (this.Verb == MetaChangeVerb.Copy)
        {
            lootString += "." + CopiedFromDefaultDeck;
        }

        return lootString;
    }

    public override MetaChangeBucket GetBucket() { return MetaChangeBucket.Deck; }

    public FMetaChangeDeck()
    {
        FactionDBID = -1;
        CopiedFromDefaultDeck = false;
    }

    public FMetaChangeDeck(FMetaChangeDeck other)
        : base(other)
    {
        DeckGUID = other.DeckGUID;
        DeckName = other.DeckName;
        FactionDBID = other.FactionDBID;
        OriginalDeckName = other.OriginalDeckName;
        CopiedFromDefaultDeck = other.CopiedFromDefaultDeck;
    }


    /// <summary>
    /// Changes built through this constructor always get quantity 1.
    /// </summary>
    public FMetaChangeDeck(MetaChangeVerb verb)
        : base(verb, 1)
    {
        FactionDBID = -1;
        CopiedFromDefaultDeck = false;
    }

    /// <summary>
    /// The only factory that sets DeckGUID; the others leave it at 0.
    /// </summary>
    public static FMetaChangeDeck CreateCreate(ulong deckGuid, string deckName, int factionDBID, bool copiedFromDefault)
    {
        FMetaChangeDeck change = new FMetaChangeDeck(MetaChangeVerb.Create);
        change.DeckGUID = deckGuid;
        change.DeckName = deckName;
        change.FactionDBID = factionDBID;
        change.CopiedFromDefaultDeck = copiedFromDefault;
        return change;
    }
    internal static FMetaChange CreateCopy(string newDeckName, string originalDeckName, bool copiedFromDefault)
    {
        FMetaChangeDeck change = new FMetaChangeDeck(MetaChangeVerb.Copy);
        change.DeckName = newDeckName;
        change.OriginalDeckName = originalDeckName;
        change.CopiedFromDefaultDeck = copiedFromDefault;
        return change;
    }


    public static FMetaChangeDeck CreateRemove(string deckName)
    {
        FMetaChangeDeck change = new FMetaChangeDeck(MetaChangeVerb.Remove);
        change.DeckName = deckName;
        return change;
    }


    public static FMetaChange CreateSetCurrent(string deckName)
    {
        FMetaChangeDeck change = new FMetaChangeDeck(MetaChangeVerb.Set);
        change.DeckName = deckName;
        return change;
    }

    public static FMetaChangeDeck CreateRename(string originalDeckName, string newDeckName)
    {
        FMetaChangeDeck change = new FMetaChangeDeck(MetaChangeVerb.Rename);
        change.DeckName = newDeckName;
        change.OriginalDeckName = originalDeckName;
        return change;
    }

    /// <summary>
    /// The first entry is always the deck name. A second entry means different things by verb: for
    /// Copy it holds the flag; for Rename, the previous name; for any other verb, a faction id or
    /// name. For Copy with more than two entries, the original name is at index 1 and the flag at
    /// index 2. Example: ["New", "Old", "True"] for Copy sets OriginalDeckName to "Old" and
    /// CopiedFromDefaultDeck to true.
    /// </summary>
    public override bool ParseDetail(MetaChangeVerb verb, List<string> detail, int quantity)
    {
        if (!ParseBase(verb, quantity))
        {
            return false;
        }

        if (detail.Count < 1)
        {
            FCoreUtil.Warning("Detail for FMetaChangeDeck has incorrect count({0})", detail.Count);
            return false;
        }

        DeckName = detail[0];
        if (detail.Count > 1)
        {
            // A Copy string has only two detail entries when there is no original deck name.
            if (Verb == MetaChangeVerb.Copy)
            {
                if (detail.Count > 2)
                    OriginalDeckName = detail[1];
                bool copiedFromDefault = false;
                // Text that bool.TryParse rejects leaves the flag false.
                if (!bool.TryParse(detail[detail.Count > 2 ? 2 : 1], out copiedFromDefault))
                    copiedFromDefault = false;

                CopiedFromDefaultDeck = copiedFromDefault;
            }
            else if (Verb == MetaChangeVerb.Rename)
            {
                OriginalDeckName = detail[1];
            }
            else
            {
                // A faction that cannot be resolved fails the whole parse.
                if (!ResolveFaction(detail[1]))
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Text that parses as an int is looked up by DBID and anything else by name; either way the
    /// found faction's DBID is stored.
    /// </summary>
    protected bool ResolveFaction(string identifier)
    {
        // If it's an int..
        int dbid;
        FSimFaction faction;
        if (int.TryParse(identifier, out dbid))
        {
            faction = FSimFactionManager.GetFactionByDBID(dbid);
        }
        else
        {
            faction = FSimFactionManager.GetFaction(identifier);
        }

        if (faction == null)
        {
            FCoreUtil.Warning("Detail '{0}' for FMetaChangeDeck does not reference a valid faction", identifier);
            return false;
        }

        FactionDBID = faction.DBID;

        return true;
    }

    public override bool ReadChildData(FBinReader reader)
    {
        uint childVersion = reader.ReadUInt(); 
        DeckName = reader.ReadNullableString();
        FactionDBID = reader.ReadInt();
        OriginalDeckName = reader.ReadNullableString();

        if (childVersion >= 1)
        {
            CopiedFromDefaultDeck = reader.ReadBool();
        }
        else
        {
            CopiedFromDefaultDeck = false;
        }

        if (childVersion >= 2)
        {
            DeckGUID = reader.ReadUlong();
        }
        else
        {
            // A record older than version 2 has no GUID, so a random 64-bit value is built from
            // two 32-bit draws, the first one becoming the high half.
            DeckGUID = (ulong)FRandom.Generic.NextUInt32() << 32 | (ulong)FRandom.Generic.NextUInt32();
        }

        return true;
    }

    public override void WriteChildData(FBinWriter writer)
    {
        // Always writes the current version with every field, in the order ReadChildData reads
        // them.
        writer.Write(cCurrentVersion);
        writer.WriteNullableString(DeckName);
        writer.Write(FactionDBID);
        writer.WriteNullableString(OriginalDeckName);
        writer.Write(CopiedFromDefaultDeck);
        writer.Write(DeckGUID);
    }
}
