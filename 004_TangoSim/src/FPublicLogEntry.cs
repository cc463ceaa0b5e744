/*
 * Defines the entries of a public game log. Each subclass passes its own FPublicLogEntryType to
 * the abstract base constructor and stores only strings, booleans, numbers and a time. Sim objects
 * become names as they are logged: decks go through FPublicLogEntryDeck, cards become their
 * prototype names, and faction IDs are looked up by DBID. A faction that cannot be found is logged
 * as "unknown". Newtonsoft.Json attributes control what is serialized from each entry.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TangoSim
{
    public enum FPublicLogEntryType
    {
        None = 0,
        Init,
        SetDeck,
        AddCard,
        RemoveCard,
        StartGame,
        EndGame,
        DrawCard,
        PlayCard,
        DiscardCard
    }

    public class FPublicLogEntrySetDeck : FPublicLogEntry
    {
        public FPublicLogEntryDeck Deck { get; set; }


        public FPublicLogEntrySetDeck(FSimDeck deck) : base(FPublicLogEntryType.SetDeck)
        {
            Deck = new FPublicLogEntryDeck(deck);
        }
    }

    public class FPublicLogEntryAddCard : FPublicLogEntry
    {
        public string CardName { get; set; }
        public bool Power { get; set; }


        public FPublicLogEntryAddCard(string cardName, bool isPower) : base(FPublicLogEntryType.AddCard)
        {
            CardName = cardName;
            Power = isPower;
        }
    }

    public class FPublicLogEntryRemoveCard : FPublicLogEntry
    {
        public string CardName { get; set; }
        public bool Power { get; set; }


        public FPublicLogEntryRemoveCard(string cardName, bool isPower) : base(FPublicLogEntryType.RemoveCard)
        {
            CardName = cardName;
            Power = isPower;
        }
    }

    public class FPublicLogEntryStartGame : FPublicLogEntry
    {
        public FPublicLogEntryDeck Deck { get; set; }
        public List<string> StartingHand { get; set; }

        public string OpponentFaction { get; set; }
        public List<string> OpponentPowers { get; set; }


        /// <summary>
        /// The opponent's faction arrives as a database ID and is turned into its log name here,
        /// while both card lists are stored as prototype names.
        /// </summary>
        public FPublicLogEntryStartGame(FSimDeck deck,
            List<FSimCard> startingHand,
            int opponentFaction,
            List<FSimCard> opponentPowers)
            : base(FPublicLogEntryType.StartGame)
        {
            Deck = new FPublicLogEntryDeck(deck);

            StartingHand = new List<string>();
            // Each card contributes its prototype name, so two copies of one card give two equal
            // strings in the list.
            foreach (var card in startingHand)
            {
                StartingHand.Add(card.ProtoCard.Name);
            }

            // The lookup may return null, and that case is logged as "unknown" instead of leaving
            // the field null.
            var faction = FSimFactionManager.GetFactionByDBID(opponentFaction);
            if (faction != null)
            {
                OpponentFaction = faction.LogName;
            }
            else
            {
                OpponentFaction = "unknown";
            }

            OpponentPowers = new List<string>();
            foreach (var card in opponentPowers)
            {
                OpponentPowers.Add(card.ProtoCard.Name);
            }
        }
    }

    public class FPublicLogEntryEndGame : FPublicLogEntry
    {
        public bool Victory { get; set; }


        public FPublicLogEntryEndGame(bool victory) : base(FPublicLogEntryType.EndGame)
        {
            Victory = victory;
        }
    }

    public class FPublicLogEntryDrawCard : FPublicLogEntry
    {
        public string CardName { get; set; }


        public FPublicLogEntryDrawCard(string cardName) : base(FPublicLogEntryType.DrawCard)
        {
            CardName = cardName;
        }
    }

    public class FPublicLogEntryPlayCard : FPublicLogEntry
    {
        public string CardName { get; set; }


        public FPublicLogEntryPlayCard(string cardName) : base(FPublicLogEntryType.PlayCard)
        {
            CardName = cardName;
        }
    }

    public class FPublicLogEntryDiscardCard : FPublicLogEntry
    {
        public string CardName { get; set; }


        public FPublicLogEntryDiscardCard(string cardName) : base(FPublicLogEntryType.DiscardCard)
        {
            CardName = cardName;
        }
    }

    public abstract class FPublicLogEntry
    {
        /// <summary>
        /// JsonIgnore keeps the type tag out of the JSON, so a serialized entry carries only the
        /// subclass's own properties.
        /// </summary>
        [JsonIgnore]
        public FPublicLogEntryType EntryType { get; set; }

        public FPublicLogEntry(FPublicLogEntryType entryType)
        {
            EntryType = entryType;
        }
    }

    public class FPublicLogEntryInit : FPublicLogEntry
    {
        /// <summary>
        /// The caller supplies the time; the constructor does not read the clock.
        /// </summary>
        public DateTime InitTime { get; set; }
        public int Version { get; set; }


        public FPublicLogEntryInit(DateTime initTime) : base(FPublicLogEntryType.Init)
        {
            InitTime = initTime;
            // This constructor always sets Version to 0.
            Version = 0;
        }
    }
}
