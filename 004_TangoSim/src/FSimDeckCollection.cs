/*
 * Holds a player's decks in three structures kept in step: a list that gives order and index
 * lookup, a name dictionary, and a name list. The add, copy, rename and delete paths update all
 * three. It subscribes to each deck's state-change and public-log events and re-raises them, and
 * fires its own metachanges when decks are created, removed or made current. Decks come from XML
 * or a versioned binary form. GetRandomDeck picks a deck by AI flag, difficulty, rank and optional
 * faction.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using BXPCoreUtil;

namespace TangoSim
{
	public class FSimDeckCollection : IBinReadWrite
	{
		/// <summary>
		/// Set from the version read in BinRead; BinWrite always writes cCurrentBinaryVersion.
		/// </summary>
		public uint BinaryVersion { get; protected set; }
		private const uint cCurrentBinaryVersion = 0;

		// LIST OF DECKS
		protected List<FSimDeck> mDecks = new List<FSimDeck>();
		protected Dictionary<string, FSimDeck> mDeckDictionary = new Dictionary<string, FSimDeck>();
		protected string mCurrentDeckName = "";
		public List<FSimDeck> Decks { get { return mDecks; } }
		protected List<string> mDeckNames = new List<string>();
		public List<string> DeckNames { get { return mDeckNames; } }
		/// <summary>
		/// The setter acts only when the name changes. It fires a SetCurrent change, then a public
		/// log entry with the deck found by that name, which is null if no deck has it. Other
		/// methods that assign mCurrentDeckName directly fire neither.
		/// </summary>
		public string CurrentDeckName 
		{
			get { return mCurrentDeckName; }
			set { if (mCurrentDeckName != value) {
				mCurrentDeckName = value;

				FireStateChangeEvent(FMetaChangeDeck.CreateSetCurrent(value));

				if(this.PublicLogEvent != null)
				{
					var newDeck = this.Decks.Find(d => d.Name == value);
					this.PublicLogEvent.Invoke(new FPublicLogEntrySetDeck(newDeck));
				}
			}}
		}

		#region State Change Delegate

		public event Action<FMetaChange> StateChangeEvent;
		public event Action<FPublicLogEntry> PublicLogEvent;

		/// <summary>
		/// Firing with no subscribers does nothing.
		/// </summary>
		protected void FireStateChangeEvent(FMetaChange change)
		{
			if (StateChangeEvent != null)
				StateChangeEvent(change);
		}
		protected void FirePublicLogEvent(FPublicLogEntry entry)
		{
			if (PublicLogEvent != null)
				PublicLogEvent(entry);
		}

		#endregion

		public FSimDeckCollection()
		{
		}

		/// <summary>
		/// Resets the current name through the field, so no SetCurrent change fires.
		/// </summary>
		public void Clear()
		{
			mDecks.Clear();
			mDeckDictionary.Clear();
			mDeckNames.Clear();
			mCurrentDeckName = "";
		}

		public static FSimDeckCollection CreateFromXml(XmlElement root, string findParentName = null)
		{
			var result = new FSimDeckCollection();
			result.LoadXml(root, findParentName);
			return result;
		}

		/// <summary>
		/// With a parent name, loading descends into that child element first; if it is missing,
		/// false is returned and nothing is loaded. Loaded decks are appended to those already
		/// held.
		/// </summary>
		public bool LoadXml(XmlElement root, string findParentName)
		{
			if (!string.IsNullOrEmpty(findParentName))
			{
				root = root.GetChild(findParentName);
				if(root == null)
				{
					FSim.Error("FSimDeck::LoadXml: could not find parent '" + findParentName + "'");
					return false;
				}
			}

			// Read through the field, so loading fires no SetCurrent change.
			mCurrentDeckName = root.GetAttrib<string>("CurrentDeck", mCurrentDeckName);

			bool foundCurrentDeck = false;
			bool dataIssue = false;

			foreach (XmlNode node in root.ChildNodes)
			{
				if (node.NodeType == XmlNodeType.Element)
				{
					var element = node as XmlElement;
					
					if (element.Name == "Deck")
					{
						var deck = new FSimDeck();
						// A deck that fails to parse is skipped and makes the result false, but
						// the remaining decks still load.
						if (!deck.LoadXml(element, null))
						{
							FSim.Error("Deck load failed.");
							dataIssue = true; // don't fully break the loading process here, instead neglect to add the deck and return false, indicating data is missing.
							continue;
						}

						// A deck with FactionID below 1 is dropped, but unlike a parse failure
						// this does not make the result false.
						if(deck.FactionID < 1)
						{
							FSim.Error(string.Format("Deck '{0}' has invalid faction, removing.", deck.Name));
							continue;
						}

						mDecks.Add(deck);
						mDeckDictionary.Add(deck.Name, deck);
						mDeckNames.Add(deck.Name);

						foundCurrentDeck |= (deck.Name == mCurrentDeckName);

						deck.StateChangeEvent += FireStateChangeEvent;
						deck.PublicLogEvent += FirePublicLogEvent;
					}
				}
			}

			// Falls back to the first loaded deck when CurrentDeck is missing or names no loaded
			// deck. With CurrentDeck "X" and decks A and B, the current deck becomes A.
			if (!foundCurrentDeck && mDecks.Count > 0)
				mCurrentDeckName = mDecks[0].Name;

			return !dataIssue;
		}
		/// <summary>
		/// Writes the CurrentDeck attribute and one Deck child per deck, the layout LoadXml reads.
		/// </summary>
		public void SaveXml(XmlElement root, string createParentName)
		{
			if(!string.IsNullOrEmpty(createParentName))
				root = root.AddChild(createParentName);

			root.AddAttribute("CurrentDeck", mCurrentDeckName);

			for (int i = 0; i < mDecks.Count; i++)
				mDecks[i].SerializeXml(root, "Deck");
		}

		/// <summary>
		/// Reads version, current name and deck list in the order BinWrite writes them. The list
		/// and name list are replaced, while names are added into the existing dictionary. There is
		/// no faction filter and no current-deck fallback here, unlike LoadXml.
		/// </summary>
		public bool BinRead(FBinReader reader)
		{
			BinaryVersion = reader.ReadUInt();
			mCurrentDeckName = reader.ReadNullableString();
			mDecks = reader.ReadBinaryObjectList<FSimDeck>();
			mDeckNames = new List<string>();
			foreach (var d in mDecks)
			{
				mDeckNames.Add(d.Name);

				mDeckDictionary.Add(d.Name, d);

				d.StateChangeEvent += this.FireStateChangeEvent;
				d.PublicLogEvent += this.FirePublicLogEvent;
			}
			return true;
		}
		public void BinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.WriteNullableString(mCurrentDeckName);
			writer.WriteBinaryObjectList(mDecks);
		}
		
		/// <summary>
		/// For non-AI lookups, id indexes the whole list, AI decks included. For AI lookups it
		/// counts only AI decks: with decks [P, A1, P, A2], id 1 returns A2.
		/// </summary>
		public FSimDeck GetDeck(int id, bool aiDeck)
		{
			if(!aiDeck)
			{
				if (id >= 0 && id < mDecks.Count)
					return mDecks[id];
				return null;
			}
			int realIDX = 0;
			for (int i = 0; i < mDecks.Count; i++)
			{
				if (mDecks[i].AIDeck)
				{
					if (realIDX == id)
						return mDecks[i];
					++realIDX;
				}
			}
			return null;
		}
		public FSimDeck GetDeck(string name)
		{
			return mDeckDictionary.Get(name);
		}
		/// <summary>
		/// A null playerRank skips rank filtering. A rank above 2000 is clamped, so 2500 matches
		/// decks whose LowRank-to-HighRank range contains 2000.
		/// </summary>
		public FSimDeck GetRandomDeck(FRandom random, bool aiDeck, string difficulty, int? playerRank = null, int factionDBID = 0)
		{
			if (mDecks.Count <= 0)
				return null;

			// If we find a deck then great; otherwise we just get a random one.
			if (playerRank != null && playerRank > 2000)
				playerRank = 2000;

			var decks = new List<FSimDeck>();

			// With a faction given, a random deck is first drawn from that faction's matches. The
			// checks after the draw repeat the filters already applied. If the faction has no
			// match, the search falls through to decks of any faction.
			if (factionDBID != 0)
			{
				// FIRST FIND ALL DEAULTS CORRESPONDING TO THE FACTION
				for (int i = 0; i < mDecks.Count; ++i)
				{
					if (mDecks[i].AIDeck != aiDeck)
						continue;

					if (mDecks[i].Difficulty != difficulty)
						continue;

					if (mDecks[i].FactionID != factionDBID)
						continue;

					if (playerRank != null && (playerRank < mDecks[i].LowRank || playerRank > mDecks[i].HighRank))
						continue;

					decks.Add(mDecks[i]);
				}

				if (decks.Count > 0)
				{
					var randomDeck = random.RangeIntExclusive(0, decks.Count);

					if (randomDeck < decks.Count &&
						decks[randomDeck].FactionID == factionDBID &&
						decks[randomDeck].AIDeck == aiDeck &&
						decks[randomDeck].Difficulty == difficulty)
					{
						if (!(playerRank != null && (playerRank < decks[randomDeck].LowRank || playerRank > decks[randomDeck].HighRank)))
							return decks[randomDeck];
					}
				}
			}

			// The matching decks are counted first, then the second loop returns the match whose
			// position among matches equals randomIndex. With matches at list positions 1, 4 and 6
			// and randomIndex 2, the deck at 6 is returned.
			int numberValid = 0;
			// Count how many decks apply.
			for (int i = 0; i < mDecks.Count; ++i)
			{
				if (mDecks[i].AIDeck != aiDeck)
					continue;
				if (mDecks[i].Difficulty != difficulty)
					continue;
				if (playerRank != null && (playerRank < mDecks[i].LowRank || playerRank > mDecks[i].HighRank))
					continue;

				++numberValid;
			}

			if (numberValid <= 0)
				return null;

			var randomIndex = random.RangeIntExclusive(0, numberValid);

			numberValid = 0;
			for (int i = 0; i < mDecks.Count; ++i)
			{
				if (mDecks[i].AIDeck != aiDeck)
					continue;
				if (mDecks[i].Difficulty != difficulty)
					continue;
				if (playerRank != null && (playerRank < mDecks[i].LowRank || playerRank > mDecks[i].HighRank))
					continue;

				if (numberValid == randomIndex)
					return mDecks[i];
				else
					++numberValid;
			}
			return null;
		}
		/// <summary>
		/// Returns null when the current name matches no deck, for example "Default" after a
		/// delete.
		/// </summary>
		public FSimDeck GetCurrentDeck()
		{
			return GetDeck(mCurrentDeckName);
		}
		public bool AddDeck(FSimDeck deck, bool makeCurrent)
		{
			if (deck == null)
				return false;
			// Rejects null decks and duplicate names without changing anything.
			if (mDeckNames.Contains(deck.Name))
				return false;

			mDecks.Add(deck);
			mDeckDictionary.Add(deck.Name, deck);
			mDeckNames.Add(deck.Name);

			// Removing each handler before adding it leaves exactly one subscription, even if this
			// deck was subscribed before.
			deck.StateChangeEvent -= FireStateChangeEvent;
			deck.StateChangeEvent += FireStateChangeEvent;
			deck.PublicLogEvent -= FirePublicLogEvent;
			deck.PublicLogEvent += FirePublicLogEvent;

			// The Create change fires only when the faction is known; otherwise the deck is still
			// added, silently.
			var faction = FSimFactionManager.GetFactionByDBID(deck.FactionID);
			if(faction != null)
				FireStateChangeEvent(FMetaChangeDeck.CreateCreate(deck.DeckGUID, deck.Name, faction.DBID, false));

			// Uses the property, so SetCurrent and the log entry fire after the Create change.
			if (makeCurrent)
				CurrentDeckName = deck.Name;

			return true;
		}
		public bool AddDeck(ulong deckGuid, string deckName, int factionID, bool makeCurrent)
		{
			var result = new FSimDeck(deckName, factionID, deckGuid);

			return AddDeck(result, makeCurrent);
		}
		public bool AddDeck(string deckName, int factionID, bool makeCurrent)
		{
			var result = new FSimDeck(deckName, factionID);

			return AddDeck(result, makeCurrent);
		}
		/// <summary>
		/// Returns null, adding nothing, for a null source, a name already in use or an unknown
		/// faction. A newGuid of 0 is replaced by a random one.
		/// </summary>
		public FSimDeck CopyDeckFromDeck(FSimDeck originalDeck, ulong newGuid, string newName, bool makeCurrent)
		{
			if (originalDeck == null)
				return null;

			if (mDeckNames.Contains(newName))
				return null;

			var faction = FSimFactionManager.GetFactionByDBID(originalDeck.FactionID);
			if (faction == null)
				return null;

			if(newGuid == 0)
				newGuid = FRandom.Generic.NextRightAlignedUInt64();

			var result = new FSimDeck(newName, originalDeck.FactionID, newGuid);
			if(originalDeck.Default)
				result.CopiedFromDefaultSimDeck = true;

			mDecks.Add(result);
			mDeckDictionary.Add(result.Name, result);
			mDeckNames.Add(result.Name);

			// The Create change fires before the collection subscribes to the new deck and before
			// its cards are copied. Any events the copy raises then pass through this collection
			// after the Create change.
			FireStateChangeEvent(FMetaChangeDeck.CreateCreate(newGuid, result.Name, faction.DBID, result.CopiedFromDefaultSimDeck));
			
			result.StateChangeEvent += FireStateChangeEvent;
			result.PublicLogEvent += FirePublicLogEvent;

			if (makeCurrent)
				CurrentDeckName = result.Name;

			result.CopyCardsFrom(originalDeck);

			return result;
		}
		public FSimDeck CopyDeck(string originalName, ulong newGuid, string newName, bool makeCurrent)
		{
			var deck = GetDeck(originalName);
			if (deck == null)
				return null;

			return CopyDeckFromDeck(deck, newGuid, newName, makeCurrent);
		}
		/// <summary>
		/// Renaming to a name another deck already uses returns false and changes nothing.
		/// Renaming the current deck moves mCurrentDeckName to the new name.
		/// </summary>
		public bool RenameDeck(string originalName, string newName)
		{
			var originalDeck = GetDeck(originalName);
			if (originalDeck == null)
				return false;
			if (newName != originalName && mDeckNames.Contains(newName))
				return false;

			originalDeck.SetName(newName);

			mDeckDictionary.Remove(originalName);
			mDeckNames.Remove(originalName);

			mDeckDictionary.Add(originalDeck.Name, originalDeck);
			mDeckNames.Add(originalDeck.Name);

			if (mCurrentDeckName == originalName)
				mCurrentDeckName = originalDeck.Name;
			return true;
		}

		/// <summary>
		/// Deleting the current deck resets the name through the field, with no SetCurrent change,
		/// to the literal "Default"; if no deck has that name, GetCurrentDeck returns null. The
		/// handlers are removed so the deleted deck no longer raises events through this
		/// collection.
		/// </summary>
		public bool DeleteDeck(string name)
		{
			var deckToDelete = GetDeck(name);
			if (deckToDelete == null)
				return false;

			mDecks.Remove(deckToDelete);
			mDeckDictionary.Remove(deckToDelete.Name);
			mDeckNames.Remove(deckToDelete.Name);

			if (mCurrentDeckName == deckToDelete.Name)
				mCurrentDeckName = "Default";

			//To help prevent memory issues when user deletes multiple decks.
			deckToDelete.StateChangeEvent -= FireStateChangeEvent;
			deckToDelete.PublicLogEvent -= FirePublicLogEvent;

			this.FireStateChangeEvent(FMetaChangeDeck.CreateRemove(name));
			
			return true;
		}
		/// <summary>
		/// Returns false for an unknown deck name; otherwise passes on the deck's own result.
		/// </summary>
		public bool AddCardToDeck(string cardName, string deckName)
		{
			var deck = GetDeck(deckName);
			if (deck == null)
				return false;

			return deck.AddCard(cardName);
		}
		public bool RemoveCardFromDeck(string cardName, string deckName)
		{
			var deck = GetDeck(deckName);
			if (deck == null)
				return false;

			return deck.RemoveCard(cardName);
		}
		/// <summary>
		/// Applies the available-count limit for the card to every deck in the list.
		/// </summary>
		public void ValidateCardCount(string cardName, int numberAvailable)
		{
			foreach(var deck in this.mDecks)
				deck.ValidateCardCount(cardName, numberAvailable);
		}
		/// <summary>
		/// Names of the decks reporting full, in list order.
		/// </summary>
		public List<string> GetFullDeckNames()
		{
			var result = new List<string>();
			foreach (var deck in mDecks)
				if (deck.GetIsDeckFull())
					result.Add(deck.Name);
			return result;
		}

		/// <summary>
		/// Each deck's changes come in list order, followed by one SetCurrent when a current name
		/// is set. Replaying them therefore creates the decks before choosing the current one.
		/// </summary>
		public IEnumerable<FMetaChange> ToChanges()
		{
			var changes = new List<FMetaChange>();

			foreach(var deck in this.mDecks)
				changes.AddRange(deck.ToChanges());

			if(!string.IsNullOrEmpty(mCurrentDeckName))
				changes.Add(FMetaChangeDeck.CreateSetCurrent(mCurrentDeckName));

			return changes;
		}
	}
}
