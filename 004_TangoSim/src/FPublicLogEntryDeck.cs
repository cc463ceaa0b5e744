/*
 * Flattens a sim deck into the data reported for it: the deck's visible name, its faction's log
 * name, and separate lists of power and non-power card prototype names.
 */
using System.Collections.Generic;

namespace TangoSim
{
	/// <summary>
	/// This is the data for a deck that we report to the game master.
	/// </summary>
	public class FPublicLogEntryDeck
	{
		public string DeckName { get; set; }
		public string Faction { get; set; }
		public List<string> Powers { get; set; }
		public List<string> Cards { get; set; }

		public FPublicLogEntryDeck(FSimDeck deck)
		{
			Powers = new List<string>();
			Cards = new List<string>();

			// A null deck gives "unset" and "unknown", with both lists left empty rather than
			// null.
			if (deck == null)
			{
				DeckName = "unset";
				Faction = "unknown";
				return;
			}

			DeckName = deck.VisibleName;
			var faction = FSimFactionManager.GetFactionByDBID(deck.FactionID);
			if (faction != null)
			{
				Faction = faction.LogName;
			}
			else
			{
				Faction = "unknown";
			}

			foreach (var card in deck.GetPowerProtoCards())
			{
				Powers.Add(card.Name);
			}

			foreach (var card in deck.GetNonPowerProtoCards())
			{
				Cards.Add(card.Name);
			}
		}
	}
}
