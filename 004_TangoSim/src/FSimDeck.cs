/*
 * Models one card deck: an ordered list of card names plus faction, flags, rank range, tips and
 * per-card vanity choices. Edits that go through AddCard enforce deck-building limits via
 * CanAddCard. AddCard, RemoveCard and SetName raise StateChangeEvent with FMetaChange records and
 * PublicLogEvent with log entries. The deck is stored through XML (LoadXml/SerializeXml),
 * versioned savegames (SaveInternal/LoadInternal) and a versioned binary form (BinRead/BinWrite).
 * ToChanges rebuilds it as a list of meta changes. Card names are resolved through
 * FSimProtoCardManager, and paths that work in DBIDs drop any name that does not resolve.
 */
using BXPCoreUtil;
using System.Collections.Generic;
using System.Xml;

namespace TangoSim
{
    /// <summary>
    /// LoadInternal's highest version branch is 10, which matches this value; a new savegame field
    /// needs a higher number, a new branch there and a matching write in SaveInternal.
    /// </summary>
    [SaveVersion(10)]
    public class FSimDeck : ISaveRef, IXmlSerializable, IBinReadWrite
    {
        /// <summary>
        /// Set only by BinRead from the stream; BinWrite writes cCurrentVersion instead, so this
        /// holds the version of the last binary data read.
        /// </summary>
        public uint Version { get; protected set; }
        /// <summary>
        /// Binary format version: BinRead reads CopiedFromDefaultSimDeck from 1 on, discards an
        /// int-to-string dictionary at 2, and reads int-to-int vanity options from 3 on.
        /// </summary>
        private const uint cCurrentVersion = 3;
        /// <summary>
        /// Init leaves this 0 unless a GUID is passed, and savegames below version 6 load it as 0.
        /// </summary>
        public ulong DeckGUID { get; protected set; }
        public string Name { get; protected set; }
        /// <summary>
        /// LoadXml reads it from the VisibleName attribute, falling back to Name; Init, SetName and
        /// BinRead set it equal to Name.
        /// </summary>
        public string VisibleName { get; protected set; }
        /// <summary>
        /// RemoveCard and ValidateCardCount refuse to change a Default deck, and LoadXml accepts
        /// cards not usable in player decks when this is set.
        /// </summary>
        public bool Default { get; protected set; }
        public bool CopiedFromDefaultSimDeck { get; set; }
        /// <summary>
        /// When set, CanAddCard accepts any resolvable card, AddCard skips its faction switch, and
        /// ValidateCardCount returns false without trimming.
        /// </summary>
        public bool IgnoreLimits { get; protected set; }
        public bool AIDeck { get; protected set; }
        public bool Stacked { get; protected set; }

        /// <summary>
        /// One entry per copy, so duplicates repeat. Entries are proto-card names, or names
        /// containing "Random." added through AddRandomCard. Cards returns this same list, so edits
        /// made through it, as in SetCardDBIDs, skip CanAddCard and raise no events.
        /// </summary>
        protected List<string> mCards = new List<string>();
        public List<string> Cards => mCards;
        public string Tips { get; protected set; }
        /// <summary>
        /// -1 means no faction: LoadXml starts from -1, CanAddCard skips its faction check below 0,
        /// and AddCard adopts a power card's faction below 0. The parameterless constructor leaves
        /// it at 0.
        /// </summary>
        public int FactionID { get; protected set; }
        /// <summary>
        /// Null means unset; SerializeXml writes the Difficulty attribute only when it is not null.
        /// </summary>
        public string Difficulty { get; protected set; }
        /// <summary>
        /// Init sets 0 and HighRank 2000; savegames below version 8 load LowRank 20 and HighRank 0.
        /// </summary>
        public int LowRank { get; protected set; }
        public int HighRank { get; protected set; }
        /// <summary>
        /// Maps card DBID to option DBID, one option per card. Null after the parameterless
        /// constructor until Init, LoadInternal at version 10 or later, or BinRead at version 3 or
        /// later sets it.
        /// </summary>
        public Dictionary<int, int> VanityOptions { get; protected set; }

        public static int cMaximumNameLength = 32;
        /// <summary>
        /// At most this many HousePowerCard-tagged cards; with cDefaultCardLimit it gives
        /// GetIsDeckFull's total of 2 + 30 = 32 entries.
        /// </summary>
        public static int cDefaultPowerLimit = 2;
        public static int cDefaultSuggestedSummonLimit = 20;
        public static int cDefaultSuggestedSpellLimit = 20;
        public static int cDefaultSuggestedGearLimit = 20;
        /// <summary>
        /// At most this many cards without the HousePowerCard tag, checked by CanAddCard and
        /// GetIsDeckFullOfCards.
        /// </summary>
        public static int cDefaultCardLimit = 30;

        /// <summary>
        /// AddCard raises this before the card enters mCards, so whether it sends a create or a
        /// delta depends on the count before the add.
        /// </summary>
        public event System.Action<FMetaChange> StateChangeEvent;
        public event System.Action<FPublicLogEntry> PublicLogEvent;

        /// <summary>
        /// Leaves mCards empty, VanityOptions null and FactionID 0; CreateFromXml and DeepCopy fill
        /// the fields afterwards.
        /// </summary>
        public FSimDeck()
        {
        }

        public FSimDeck(string name, int factionID)
        {
            Init(name, factionID, 0ul);
        }

        public FSimDeck(string name, int factionID, ulong deckGUID)
        {
            Init(name, factionID, deckGUID);
        }

        /// <summary>
        /// Writes a one-line header, then the cards eight per line with a deeper indent on
        /// continuation lines. For 20 cards, the first line holds cards 0 to 7, the next holds 8 to
        /// 15, and the final log call writes 16 to 19. An empty deck logs only "0 Cards: ".
        /// </summary>
        public void Dump(string indention, string indent, System.Action<string> log)
        {
            string factionName = "None";
            // Falls back to "None" when FactionID matches no faction, such as -1.
            FSimFaction faction = FSimFactionManager.GetFactionByDBID(FactionID);
            if (faction != null)
            {
                factionName = faction.Name;
            }
            log(indention + "Deck: " + Name + ", Def=" + Default + ", CopiedFromDefaultSimDeck=" + CopiedFromDefaultSimDeck + ", Faction=" + factionName + ", IgnoreLimits=" + IgnoreLimits + ", AIDeck=" + AIDeck + ", Stacked=" + Stacked);

            string output = indention + indent + mCards.Count + " Cards: ";
            for (int i = 0; i < mCards.Count; i++)
            {
                // Index 0 joins the header text, and every multiple of 8 flushes the current line
                // and starts a new one; the log after the loop flushes whatever remains.
                if (i == 0)
                {
                    output += mCards[i];
                }
                else if (i % 8 == 0)
                {
                    log(output);
                    output = indention + indent + indent + mCards[i];
                }
                else
                {
                    output = output + ", " + mCards[i];
                }
            }
            log(output);

            // VanityOptions is null on a deck built with the parameterless constructor and never
            // initialized, so the vanity block is skipped then.
            if (VanityOptions != null)
            {
                output = indention + indent + VanityOptions.Count + " VanityOptions: ";
                int index = 0;
                foreach (var vanityOption in VanityOptions)
                {
                    if (index == 0)
                    {
                        output += "(" + vanityOption.Key + "," + vanityOption.Value + ")";
                    }
                    else if (index % 8 == 0)
                    {
                        log(output);
                        output = indention + indent + indent + "(" + vanityOption.Key + "," + vanityOption.Value + ")";
                    }
                    else
                    {
                        output = output + ", (" + vanityOption.Key + "," + vanityOption.Value + ")";
                    }
                    index++;
                }
                log(output);
            }
        }

        /// <summary>
        /// Resets every deck field, including the card list, which is cleared in place.
        /// VanityOptions gets a new dictionary rather than being cleared, so a caller holding the
        /// old one keeps its contents. Version is not touched.
        /// </summary>
        public void Init(string name, int factionID, ulong deckGUID = 0)
        {
            DeckGUID = deckGUID;
            Name = name;
            VisibleName = name;
            Default = false;
            CopiedFromDefaultSimDeck = false;
            IgnoreLimits = false;
            AIDeck = false;
            Stacked = false;
            mCards.Clear();
            Tips = "";
            FactionID = factionID;
            Difficulty = null;
            LowRank = 0;
            HighRank = 2000;
            VanityOptions = new Dictionary<int, int>();
        }

        /// <summary>
        /// Returns null whenever LoadXml fails, for example when the Name attribute is missing or
        /// the named parent is not found.
        /// </summary>
        public static FSimDeck CreateFromXml(XmlElement root, string findParentName = null)
        {
            FSimDeck retVal = new FSimDeck();
            if (retVal.LoadXml(root, findParentName))
            {
                return retVal;
            }
            return null;
        }

        public bool LoadXml(XmlElement root, string findParentName)
        {
            // Resets first so a reused deck keeps nothing from earlier loads. The empty Name makes
            // a missing Name attribute fail the check below, and FactionID stays -1 unless the
            // Faction attribute resolves.
            Init("", -1);

            if (!string.IsNullOrEmpty(findParentName))
            {
                // With findParentName set, the deck is read from that child element rather than
                // from root itself.
                root = root.GetChild(findParentName);
                if (root == null)
                {
                    FSim.Error("FSimDeck::LoadXml: could not find parent '" + findParentName + "'");
                    return false;
                }
            }

            Name = root.GetAttrib("Name", Name);

            DeckGUID = root.GetAttrib("DeckGUID", DeckGUID);

            if (string.IsNullOrEmpty(Name))
            {
                FSim.Error("Invalid Name specified for deck.");
                return false;
            }

            VisibleName = root.GetAttrib("VisibleName", Name);
            // These attributes are read before any Card child, which matters because the Default
            // and AIDeck values decide below whether player-unusable cards are accepted.
            Default = root.GetAttrib("Default", Default);
            CopiedFromDefaultSimDeck = root.GetAttrib("CopiedFromDefaultSimDeck", CopiedFromDefaultSimDeck);
            IgnoreLimits = root.GetAttrib("IgnoreLimits", IgnoreLimits);
            AIDeck = root.GetAttrib("AIDeck", AIDeck);
            Difficulty = root.GetAttrib("Difficulty", Difficulty);
            Stacked = root.GetAttrib("Stacked", Stacked);
            // An empty or unknown faction name leaves FactionID at -1, so the deck starts without
            // a faction.
            var strFaction = root.GetAttrib("Faction", "");
            FSimFaction faction = FSimFactionManager.GetFaction(strFaction);
            if (faction != null)
            {
                FactionID = faction.DBID;
            }
            LowRank = root.GetAttrib("LowRank", LowRank);
            HighRank = root.GetAttrib("HighRank", HighRank);
            // Never changes after this point: bad card entries are logged and skipped, so any deck
            // that passes the Name check loads successfully.
            bool retVal = true;

            foreach (XmlNode childNode in root.ChildNodes)
            {
                if (childNode.NodeType == XmlNodeType.Element)
                {
                    XmlElement childElement = childNode as XmlElement;

                    // A Card entry names its card by a Name attribute or, when Name is absent, by
                    // a DBID attribute. Names containing "Random." are not looked up and stay
                    // without a proto card.
                    if (childElement.Name == "Card")
                    {
                        string cardName = childElement.GetAttrib("Name");
                        FSimProtoCard simProtoCard = null;

                        if (cardName != null)
                        {
                            if (!cardName.Contains("Random."))
                            {
                                simProtoCard = FSimProtoCardManager.GetProtoCard(cardName);
                            }
                        }
                        else
                        {
                            // A missing or negative DBID leaves cardName null, so the entry is
                            // rejected just below.
                            int cardDBID = childElement.GetAttrib("DBID", -1);
                            if (cardDBID >= 0)
                            {
                                simProtoCard = FSimProtoCardManager.GetProtoCardByDBID(cardDBID);
                                if (simProtoCard != null)
                                {
                                    cardName = simProtoCard.Name;
                                }
                            }
                        }

                        if (cardName == null)
                        {
                            FSim.Error("Invalid card for deck '" + Name + "', skipping.");
                            continue;
                        }

                        // A non-random name must resolve, and the card must be usable in player
                        // decks unless this deck is Default or AIDeck.
                        if (!cardName.Contains("Random."))
                        {
                            // If the cardName is not random, check for a valid simProtoCard
                            if (simProtoCard == null || (!simProtoCard.UseableInPlayerDecks && !Default && !AIDeck))
                            {
                                FSim.Error("Invalid card name '" + cardName + "' for deck '" + Name + "', skipping.");
                                continue;
                            }
                        }

                        // Count defaults to 1. Each copy goes through AddCard, which applies
                        // CanAddCard, so copies over a limit are dropped without an error; AddCard
                        // also raises events to any subscribers.
                        int count = childElement.GetAttrib("Count", 1);
                        for (int i = 0; i < count; i++)
                        {
                            // If the cardName is random, just add it, otherwise add the simProtoCard.Name
                            if (simProtoCard == null)
                            {
                                AddRandomCard(cardName);
                            }
                            else
                            {
                                AddCard(simProtoCard.Name);
                            }
                        }
                    }
                    else if (childElement.Name == "AllCards")
                    {
                        // Adds every proto card except HousePowerCard-tagged ones and names
                        // containing "Base". Because this goes through AddCard, without
                        // IgnoreLimits it stops accepting at 30 non-power cards and respects each
                        // DeckLimit and the faction check.
                        for (int i = 0; i < FSimProtoCardManager.ProtoCardsByID.Count; i++)
                        {
                            FSimProtoCard simProtoCard = FSimProtoCardManager.ProtoCardsByID[i];
                            if (simProtoCard.IsTag("HousePowerCard"))
                            {
                                continue;
                            }

                            if (simProtoCard.Name.Contains("Base"))
                            {
                                continue;
                            }

                            AddCard(simProtoCard.Name);
                        }
                    }
                    else if (childElement.Name == "Tips")
                    {
                        Tips = childElement.GetAttrib("Value", Tips);
                    }
                    else if (childElement.Name == "VanityOption")
                    {
                        // A missing OptionDBID is stored as -1, and entries without a non-negative
                        // CardDBID are ignored. A later entry for the same card replaces an
                        // earlier one.
                        int cardDBID = childElement.GetAttrib("CardDBID", -1);
                        int optionDBID = childElement.GetAttrib("OptionDBID", -1);
                        if (cardDBID >= 0)
                        {
                            if (VanityOptions == null)
                            {
                                VanityOptions = new Dictionary<int, int>();
                            }

                            if (VanityOptions.ContainsKey(cardDBID))
                            {
                                VanityOptions[cardDBID] = optionDBID;
                            }
                            else
                            {
                                VanityOptions.Add(cardDBID, optionDBID);
                            }
                        }
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Always writes Name and DeckGUID. The boolean flags are written only when true, and
        /// LoadXml defaults them to false, so they round-trip. An unresolvable FactionID writes no
        /// Faction attribute, which LoadXml reads back as -1.
        /// </summary>
        public XmlElement SerializeXml(XmlElement parent, string rootName)
        {
            XmlElement deckRoot = parent.AddChild(rootName, null, "Name", Name ?? "");

            deckRoot.AddAttribute("DeckGUID", DeckGUID);

            if (Default == true)
            {
                deckRoot.AddAttribute("Default", Default);
            }

            if (CopiedFromDefaultSimDeck == true)
            {
                deckRoot.AddAttribute("CopiedFromDefaultSimDeck", CopiedFromDefaultSimDeck);
            }

            if (IgnoreLimits == true)
            {
                deckRoot.AddAttribute("IgnoreLimits", IgnoreLimits);
            }

            if (AIDeck == true)
            {
                deckRoot.AddAttribute("AIDeck", AIDeck);
            }

            if (Stacked == true)
            {
                deckRoot.AddAttribute("Stacked", Stacked);
            }

            if (Difficulty != null)
            {
                deckRoot.AddAttribute("Difficulty", Difficulty);
            }

            FSimFaction faction = FSimFactionManager.GetFactionByDBID(FactionID);
            if (faction != null)
            {
                deckRoot.AddAttribute("Faction", faction.Name);
            }

            for (int i = 0; i < mCards.Count; i++)
            {
                // FSim.WriteCardNames chooses between name and DBID references. In DBID mode,
                // names that do not resolve to a proto card get no Card element.
                if (FSim.WriteCardNames)
                {
                    deckRoot.AddChild("Card", null, "Name", mCards[i]);
                }
                else
                {
                    FSimProtoCard simProtoCard = FSimProtoCardManager.GetProtoCard(mCards[i]);
                    if (simProtoCard != null)
                    {
                        deckRoot.AddChild("Card", null, "DBID", simProtoCard.DBID);
                    }
                }
            }

            if (VanityOptions != null)
            {
                foreach (var vanityOption in VanityOptions)
                {
                    deckRoot.AddChild("VanityOption", null, "CardDBID", vanityOption.Key, "OptionDBID", vanityOption.Value);
                }
            }

            return deckRoot;
        }

        /// <summary>
        /// FactionID and IgnoreLimits are copied before the cards, so AddCard judges each copy
        /// against the source's faction and limits rather than the new deck's defaults. Entries
        /// AddCard rejects, such as names with no proto card or copies over a limit, are not
        /// carried over. The copy has no subscribers, so its events go nowhere.
        /// </summary>
        public FSimDeck DeepCopy()
        {
            FSimDeck retVal = new FSimDeck();
            retVal.Name = Name;
            retVal.DeckGUID = DeckGUID;
            retVal.Default = Default;
            retVal.CopiedFromDefaultSimDeck = CopiedFromDefaultSimDeck;
            retVal.IgnoreLimits = IgnoreLimits;
            retVal.AIDeck = AIDeck;
            retVal.Stacked = Stacked;
            retVal.FactionID = FactionID;

            for (int i = 0; i < mCards.Count; i++)
            {
                retVal.AddCard(mCards[i]);
            }

            retVal.Difficulty = Difficulty;
            retVal.LowRank = LowRank;
            retVal.HighRank = HighRank;

            if (VanityOptions != null)
            {
                if (retVal.VanityOptions == null)
                {
                    // The copy came from the parameterless constructor, so its VanityOptions
                    // starts null.
                    retVal.VanityOptions = new Dictionary<int, int>();
                }

                foreach (var vanityOption in VanityOptions)
                {
                    retVal.VanityOptions.Add(vanityOption.Key, vanityOption.Value);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Compares decks as multisets by sorting copies of both lists, leaving the originals
        /// untouched. For example, ["A","B","A"] and ["A","A","B"] match, while ["A","B"] and
        /// ["A","A"] do not.
        /// </summary>
        public bool HasSameCardsAs(FSimDeck other)
        {
            List<string> iCards = new List<string>(mCards);
            iCards.Sort();
            List<string> iOtherCards = new List<string>(other.mCards);
            iOtherCards.Sort();

            if (iCards.Count != iOtherCards.Count)
            {
                return false;
            }

            for (int i = 0; i < iCards.Count; i++)
            {
                if (iCards[i] != iOtherCards[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Appends to the current cards without clearing them. Each card goes through AddCard, so
        /// limits apply and events fire per copy.
        /// </summary>
        public void CopyCardsFrom(FSimDeck other)
        {
            for (int i = 0; i < other.mCards.Count; i++)
            {
                AddCard(other.mCards[i]);
            }
        }

        /// <summary>
        /// Groups by exact name in order of first appearance with a linear search per card. For
        /// example, ["A","B","A"] gives (A,2) then (B,1). Random entries are counted like any other
        /// name.
        /// </summary>
        public List<FSimDeckCardCount> GetCardCounts()
        {
            List<FSimDeckCardCount> retVal = new List<FSimDeckCardCount>();
            for (int i = 0; i < mCards.Count; i++)
            {
                bool found = false;
                for (int j = 0; j < retVal.Count; j++)
                {
                    if (retVal[j].CardName == mCards[i])
                    {
                        found = true;
                        retVal[j].Count++;
                        break;
                    }
                }
                if (!found)
                {
                    retVal.Add(new FSimDeckCardCount(mCards[i], 1));
                }
            }
            return retVal;
        }

        /// <summary>
        /// Emits one deck-create change followed by one change per card copy. The first copy of a
        /// DBID becomes a create and each later copy a +1 delta, so ["A","A","B"] gives deck
        /// create, create A, delta A +1, then create B. Names that do not resolve to a proto card
        /// produce no change.
        /// </summary>
        public IEnumerable<FMetaChange> ToChanges()
        {
            List<FMetaChange> retVal = new List<FMetaChange>();

            // Note: This all has to be done using DBIDs, because names cannot be guaranteed to exist for generated decks.

            // Add the deck first.
            retVal.Add(FMetaChangeDeck.CreateCreate(DeckGUID, Name, FactionID, CopiedFromDefaultSimDeck));

            // Card DBIDs that already have a create change in the list.
            HashSet<int> deckCardDBIDs = new HashSet<int>();

            for (int i = 0; i < Cards.Count; ++i)
            {
                string cardName = Cards[i];
                FSimProtoCard protoCard = FSimProtoCardManager.GetProtoCard(cardName);

                if (protoCard != null)
                {
                    int protoCardDBID = protoCard.DBID;
                    FMetaChangeDeckCard deckCardChange;

                    if (deckCardDBIDs.Contains(protoCardDBID))
                    {
                        deckCardChange = FMetaChangeDeckCard.CreateDelta(Name, protoCardDBID, 1);
                    }
                    else
                    {
                        deckCardChange = FMetaChangeDeckCard.CreateCreate(Name, protoCardDBID, 1);
                        deckCardDBIDs.Add(protoCardDBID);
                    }

                    retVal.Add(deckCardChange);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Exact, case-sensitive name match, so a count of 0 is returned for any name not stored
        /// verbatim.
        /// </summary>
        public int GetCardCount(string cardName)
        {
            int retVal = 0;
            for (int i = 0; i < mCards.Count; i++)
            {
                if (mCards[i] == cardName)
                {
                    retVal++;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Skips names that do not resolve, so the result can be shorter than Cards. BinWrite
        /// stores the deck through this list.
        /// </summary>
        public List<int> GetCardDBIDs()
        {
            List<int> retVals = new List<int>(Cards.Count);
            for (int i = 0; i < Cards.Count; ++i)
            {
                FSimProtoCard simProtoCard = FSimProtoCardManager.GetProtoCard(Cards[i]);
                if (simProtoCard != null)
                {
                    retVals.Add(simProtoCard.DBID);
                }
            }
            return retVals;
        }

        /// <summary>
        /// Replaces the cards outright. Entries are added directly to the list, bypassing
        /// CanAddCard and raising no events; unknown DBIDs are dropped, and a null list leaves the
        /// deck empty.
        /// </summary>
        public void SetCardDBIDs(IList<int> dbids)
        {
            Cards.Clear();

            if (dbids == null)
            {
                return;
            }

            for (int i = 0; i < dbids.Count; ++i)
            {
                FSimProtoCard simProtoCard = FSimProtoCardManager.GetProtoCardByDBID(dbids[i]);
                if (simProtoCard != null)
                {
                    Cards.Add(simProtoCard.Name);
                }
            }
        }

        /// <summary>
        /// Clears the existing dictionary in place and copies the entries in, so VanityOptions must
        /// already be set, as Init does.
        /// </summary>
        public void SetVanityOptions(Dictionary<int, int> options)
        {
            VanityOptions.Clear();

            if (options == null)
            {
                return;
            }

            foreach (var option in options)
            {
                VanityOptions.Add(option.Key, option.Value);
            }
        }

        /// <summary>
        /// Does nothing when the name is unchanged. Otherwise the rename change carries the old and
        /// new names, and the log entry is raised after both properties are updated.
        /// </summary>
        public void SetName(string newName)
        {
            if (Name != newName)
            {
                string oldName = Name;
                Name = newName;
                VisibleName = newName;
                FireStateChangeEvent(FMetaChangeDeck.CreateRename(oldName, newName));
                FirePublicLogEvent(new FPublicLogEntrySetDeck(this));
            }
        }

        /// <summary>
        /// GetPowerProtoCards and GetNonPowerProtoCards split the resolvable cards by the
        /// HousePowerCard tag; unresolved names appear in neither list.
        /// </summary>
        public List<FSimProtoCard> GetPowerProtoCards()
        {
            List<FSimProtoCard> retVal = new List<FSimProtoCard>();
            for (int i = 0; i < mCards.Count; i++)
            {
                FSimProtoCard simProtoCard = FSimProtoCardManager.GetProtoCard(mCards[i]);
                if (simProtoCard != null && simProtoCard.IsTag("HousePowerCard"))
                {
                    retVal.Add(simProtoCard);
                }
            }
            return retVal;
        }

        public List<FSimProtoCard> GetNonPowerProtoCards()
        {
            List<FSimProtoCard> retVal = new List<FSimProtoCard>();
            for (int i = 0; i < mCards.Count; i++)
            {
                FSimProtoCard simProtoCard = FSimProtoCardManager.GetProtoCard(mCards[i]);
                if (simProtoCard != null && !simProtoCard.IsTag("HousePowerCard"))
                {
                    retVal.Add(simProtoCard);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Keyed by proto-card DBID rather than name. For example, names A, A, B with DBIDs 5 and 9
        /// give {5:2, 9:1}; unresolved names are left out.
        /// </summary>
        public Dictionary<int, int> GetCardCountsAsDict()
        {
            Dictionary<int, int> retVal = new Dictionary<int, int>();
            int max = mCards.Count;
            for (int i = 0; i < max; i++)
            {
                FSimProtoCard simProtoCard = FSimProtoCardManager.GetProtoCard(mCards[i]);
                if (simProtoCard != null)
                {
                    int cardDBID = simProtoCard.DBID;

                    int currentCount = 0;
                    if (retVal.TryGetValue(cardDBID, out currentCount))
                    {
                        retVal[cardDBID] = currentCount + 1;
                    }
                    else
                    {
                        retVal.Add(cardDBID, 1);
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// With inverse set, counts resolvable cards that lack the tag. Unresolved entries are not
        /// counted either way, so they take up space toward GetIsDeckFull but not toward the power
        /// or non-power limits.
        /// </summary>
        public int GetCardCountByTag(string tag, bool inverse)
        {
            int retVal = 0;
            for (int i = 0; i < mCards.Count; i++)
            {
                FSimProtoCard simProtoCard = FSimProtoCardManager.GetProtoCard(mCards[i]);
                if (simProtoCard != null)
                {
                    if (!inverse)
                    {
                        if (simProtoCard.IsTag(tag))
                        {
                            retVal++;
                        }
                    }
                    else
                    {
                        if (!simProtoCard.IsTag(tag))
                        {
                            retVal++;
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Accepts only names containing "Random." and adds them without limit checks or events.
        /// </summary>
        public bool AddRandomCard(string cardName)
        {
            if (!cardName.Contains("Random."))
            {
                return false;
            }

            mCards.Add(cardName);
            return true;
        }

        public bool CanAddCard(string cardName)
        {
            FSimProtoCard simProtoCard = FSimProtoCardManager.GetProtoCard(cardName);
            return CanAddCard(simProtoCard);
        }

        /// <summary>
        /// Checks run in order: an unresolved card fails; IgnoreLimits passes; then faction, total
        /// size, the power or non-power quota, and the card's own DeckLimit. For example, with 2
        /// power cards already present, a third power card fails because 2 &gt;=
        /// cDefaultPowerLimit.
        /// </summary>
        public bool CanAddCard(FSimProtoCard simProtoCard)
        {
            if (simProtoCard == null)
            {
                return false;
            }

            if (IgnoreLimits)
            {
                return true;
            }

            // Applies only once the deck has a faction (0 or higher). Cards from neutral factions,
            // or whose faction does not resolve, pass this check.
            if (FactionID >= 0)
            {
                FSimFaction cardFaction = FSimFactionManager.GetFactionByDBID(simProtoCard.FactionID);
                if (cardFaction != null && cardFaction.DBID != FactionID && !cardFaction.Neutral)
                {
                    return false;
                }
            }

            // Counts every entry, random and unresolved ones included, against the total of 32.
            if (GetIsDeckFull())
            {
                return false;
            }

            if (simProtoCard.IsTag("HousePowerCard"))
            {
                int retVal = GetCardCountByTag("HousePowerCard", false);
                if (retVal >= cDefaultPowerLimit)
                {
                    return false;
                }
            }
            else
            {
                int retVal = GetCardCountByTag("HousePowerCard", true);
                if (retVal >= cDefaultCardLimit)
                {
                    return false;
                }
            }

            // Limits copies of the same card name to the proto card's DeckLimit. For example, a
            // DeckLimit of 3 rejects the fourth copy.
            int sameCards = GetCardCount(simProtoCard.Name);
            if (sameCards >= simProtoCard.DeckLimit)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// With isForPlayer set, cards not usable in player decks are refused; an unknown DBID also
        /// returns false.
        /// </summary>
        public bool AddCard(int cardDBID, bool isForPlayer)
        {
            FSimProtoCard simProtoCard = FSimProtoCardManager.GetProtoCardByDBID(cardDBID);
            bool retVal = false;
            if (simProtoCard != null)
            {
                if (isForPlayer && !simProtoCard.UseableInPlayerDecks)
                {
                    retVal = false;
                }
                else
                {
                    retVal = AddCard(simProtoCard.Name);
                }
            }
            return retVal;
        }

        public bool AddCard(string cardName)
        {
            FSimProtoCard simProtoCard = FSimProtoCardManager.GetProtoCard(cardName);
            if (simProtoCard == null)
            {
                return false;
            }

            if (!CanAddCard(simProtoCard))
            {
                return false;
            }

            FSimFaction cardFaction = FSimFactionManager.GetFactionByDBID(simProtoCard.FactionID);
            // The first power card added to a faction-less deck, with limits on, sets the deck's
            // faction. Cards from other non-neutral factions are then removed with a -1 delta
            // each, and entries whose name does not resolve are removed with no event. The loop
            // runs backward so RemoveAt does not shift unvisited indexes.
            if (!IgnoreLimits && simProtoCard.IsTag("HousePowerCard") && FactionID < 0 && cardFaction != null)
            {
                // Set faction as the power cards and remove all the other faction cards
                FactionID = cardFaction.DBID;
                for (int i = mCards.Count - 1; i >= 0; i--)
                {
                    FSimProtoCard cardToRemove = FSimProtoCardManager.GetProtoCard(mCards[i]);
                    if (cardToRemove == null)
                    {
                        mCards.RemoveAt(i);
                    }
                    else
                    {
                        FSimFaction cardToRemoveFaction = FSimFactionManager.GetFactionByDBID(cardToRemove.FactionID);
                        if (cardToRemoveFaction != null && cardToRemoveFaction != cardFaction && !cardToRemoveFaction.Neutral)
                        {
                            FireStateChangeEvent(FMetaChangeDeckCard.CreateDelta(Name, cardToRemove.DBID, -1));
                            mCards.RemoveAt(i);
                        }
                    }
                }
            }

            // Counted before the add, so the first copy sends a create and later copies send +1
            // deltas, matching the pattern in ToChanges.
            int count = GetCardCount(cardName);
            if (count > 0)
            {
                FireStateChangeEvent(FMetaChangeDeckCard.CreateDelta(Name, simProtoCard.DBID, 1));
            }
            else
            {
                FireStateChangeEvent(FMetaChangeDeckCard.CreateCreate(Name, simProtoCard.DBID, 1));
            }

            // Stored under the name as passed, so later exact-name lookups such as GetCardCount
            // and RemoveCard must use the same spelling.
            mCards.Add(cardName);
            FirePublicLogEvent(new FPublicLogEntryAddCard(simProtoCard.Name, simProtoCard.IsTag("HousePowerCard")));

            return true;
        }

        /// <summary>
        /// Default decks refuse removal. Otherwise the last matching copy is removed, one copy per
        /// call. Events fire only if the name resolves, but the return value is true whenever a
        /// copy was removed.
        /// </summary>
        public bool RemoveCard(string cardName)
        {
            if (Default)
            {
                return false;
            }

            for (int i = mCards.Count - 1; i >= 0; i--)
            {
                if (mCards[i] == cardName)
                {
                    mCards.RemoveAt(i);

                    FSimProtoCard simProtoCard = FSimProtoCardManager.GetProtoCard(cardName);
                    if (simProtoCard != null)
                    {
                        FireStateChangeEvent(FMetaChangeDeckCard.CreateDelta(Name, simProtoCard.DBID, -1));
                        FirePublicLogEvent(new FPublicLogEntryRemoveCard(simProtoCard.Name, simProtoCard.IsTag("HousePowerCard")));
                    }

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Trims copies of cardName down to numberAvailable. For example, with 3 copies and 1
        /// available, the loop runs for i = 2 and i = 1, calling RemoveCard twice. It returns false
        /// with no change for Default or IgnoreLimits decks, and true otherwise even when nothing
        /// was removed.
        /// </summary>
        public bool ValidateCardCount(string cardName, int numberAvailable)
        {
            if (Default)
            {
                return false;
            }

            if (IgnoreLimits)
            {
                return false;
            }

            int includeCardCount = GetCardCount(cardName);
            for (int i = includeCardCount - numberAvailable; i > 0; i--)
            {
                RemoveCard(cardName);
            }
            return true;
        }

        /// <summary>
        /// True once the non-power quota of 30 is reached, even if power slots remain.
        /// </summary>
        public bool GetIsDeckFullOfCards()
        {
            int retVal = GetCardCountByTag("HousePowerCard", true);
            if (retVal >= cDefaultCardLimit)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True at 32 or more entries of any kind, whatever the mix of power and non-power cards.
        /// </summary>
        public bool GetIsDeckFull()
        {
            return mCards.Count >= (cDefaultCardLimit + cDefaultPowerLimit);
        }

        /// <summary>
        /// The field order must match LoadInternal's reads at the current savegame version 10,
        /// ending with the int-to-int vanity dictionary.
        /// </summary>
        public void SaveInternal(FSavegameWriter writer)
        {
            writer.Write(Name);
            writer.Write(DeckGUID);
            writer.Write(Default);
            writer.Write(CopiedFromDefaultSimDeck);
            writer.Write(IgnoreLimits);
            writer.Write(AIDeck);
            writer.Write(Stacked);
            writer.Write(mCards);
            writer.Write(FactionID);
            writer.Write(Difficulty);
            writer.Write(LowRank);
            writer.Write(HighRank);
            writer.WriteDictValType(VanityOptions, (w, k) => w.Write(k), (w, v) => w.Write(v));
        }

        public void LoadInternal(FSavegameReader reader)
        {
            // Each later field is read only if the saved version includes it; older saves get the
            // defaults in the else branches.
            int tangoSimDeckVersion = reader.GetVersion(typeof(FSimDeck));
            Name = reader.ReadString();
            if (tangoSimDeckVersion >= 6)
            {
                DeckGUID = reader.ReadUlong();
            }
            else
            {
                DeckGUID = 0;
            }

            Default = reader.ReadBool();

            if (tangoSimDeckVersion >= 7)
            {
                CopiedFromDefaultSimDeck = reader.ReadBool();
            }
            else
            {
                CopiedFromDefaultSimDeck = false;
            }

            IgnoreLimits = reader.ReadBool();
            AIDeck = reader.ReadBool();

            if (tangoSimDeckVersion < 5)
            {
                // Saves below version 5 hold an extra bool here, which is read and dropped to keep
                // the stream aligned.
                reader.ReadBool();
            }

            if (tangoSimDeckVersion >= 2)
            {
                Stacked = reader.ReadBool();
            }
            else
            {
                Stacked = false;
            }

            mCards = reader.ReadStringList();

            if (tangoSimDeckVersion >= 3)
            {
                FactionID = reader.ReadInt();
            }
            else
            {
                FactionID = -1;
            }

            if (tangoSimDeckVersion >= 4)
            {
                Difficulty = reader.ReadString();
            }
            else
            {
                Difficulty = null;
            }

            if (tangoSimDeckVersion >= 8)
            {
                LowRank = reader.ReadInt();
                HighRank = reader.ReadInt();
            }
            else
            {
                LowRank = 20;
                HighRank = 0;
            }

            // Version 9 stored an int-to-string dictionary, which is read and dropped. Saves below
            // 9 hold no vanity data and leave VanityOptions as it was.
            if (tangoSimDeckVersion == 9)
            {
                reader.ReadDict(r => r.ReadInt(), r => r.ReadString());
            }
            else if (tangoSimDeckVersion >= 10)
            {
                VanityOptions = reader.ReadDictValType(r => r.ReadInt(), r => r.ReadInt());
            }
        }

        protected void FireStateChangeEvent(FMetaChange change)
        {
            // The check keeps a deck with no subscribers from invoking a null delegate.
            if (StateChangeEvent != null)
            {
                StateChangeEvent(change);
            }
        }

        protected void FirePublicLogEvent(FPublicLogEntry entry)
        {
            if (PublicLogEvent != null)
            {
                PublicLogEvent(entry);
            }
        }

        /// <summary>
        /// Version is read first and selects the fields that follow. FactionID changes only if the
        /// stored DBID resolves to a faction. Cards come through SetCardDBIDs, so limits are not
        /// applied and unknown DBIDs are dropped. The method returns true in every case.
        /// </summary>
        public bool BinRead(FBinReader reader)
        {
            this.Version = reader.ReadUInt();

            Name = reader.ReadNullableString();
            VisibleName = Name;
            DeckGUID = reader.ReadUlong();

            if (Version >= 1)   // CopiedFromDefaultSimDeck
                CopiedFromDefaultSimDeck = reader.ReadBool();
            else
                CopiedFromDefaultSimDeck = false;

            int factionDBID = reader.ReadInt();
            FSimFaction faction = FSimFactionManager.GetFactionByDBID(factionDBID);
            if (faction != null)
                FactionID = faction.DBID;

            int[] dbids = reader.ReadIntArray();
            SetCardDBIDs(dbids);

            if (Version == 2)  // Version 2 stored an int-to-string dictionary, which is read and discarded
                reader.ReadIntStringDictionary();
            else if (Version >= 3)
                VanityOptions = reader.ReadIntIntDictionary();
            
            return true;
        }

        public void BinWrite(FBinWriter writer)
        {
            // The write order here must mirror BinRead at cCurrentVersion: version, name, GUID,
            // flag, faction, card DBIDs, then vanity options.
            writer.Write(cCurrentVersion);

            writer.WriteNullableString(Name);
            writer.Write(DeckGUID);
            writer.Write(CopiedFromDefaultSimDeck);

            // Written as 0 when FactionID resolves to no faction; BinRead then leaves FactionID
            // unchanged unless 0 resolves to a faction.
            int factionDBID = 0;
            FSimFaction faction = FSimFactionManager.GetFactionByDBID(FactionID);
            if (faction != null)
                factionDBID = faction.DBID;

            writer.Write(factionDBID);
            // Cards are stored by DBID, so names that do not resolve are not written.
            writer.Write(GetCardDBIDs());
            writer.Write(VanityOptions);
        }
    }
} // TangoSim
