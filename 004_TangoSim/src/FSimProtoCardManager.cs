/*
 * Keeps a static registry of card rarities and proto cards, filled by LoadXml when the
 * FSimDataFileList built with it processes files added through AddProtoCards. Rarity and ProtoCard
 * elements are loaded in document order, so rarities and parent cards must come before the cards
 * that use them, possibly in an earlier file. A card's ID equals its position in the list, and it
 * is also indexed by name and by DBID. Other methods either scan the list or build cached sets per
 * rarity, root card and faction. Clear empties all of this, so a reload starts IDs from 0 again.
 */
using BXPCoreUtil;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;

namespace TangoSim {
	/// <summary>
	/// Holds a list of FSimProtoCard's
	/// </summary>
	public class FSimProtoCardManager {
		public const int cRarityDBIDBasic = 1;
		public const int cRarityDBIDRare = 2;
		public const int cRarityDBIDFantastic = 3;
		public const int cRarityDBIDEpic = 4;
		public const int cRarityDBIDLegendary = 5;

		public const int cBaseCardDBIDSpell = 1;
		public const int cBaseCardDBIDSummon = 2;
		public const int cBaseCardDBIDHousePower = 3;
		public const int cBaseCardDBIDGear = 4;

		public static List<FSimProtoCardRarity> CardRarities { get { return mCardRarities; } }
		public static int NumberProtoCards { get { return mProtoCardsByID.Count; } }
		/// <summary>
		/// These return the live static collections, not copies.
		/// </summary>
		public static List<FSimProtoCard> ProtoCardsByID { get { return mProtoCardsByID; } }

		protected static List<FSimProtoCardRarity> mCardRarities = new List<FSimProtoCardRarity>();

		/// <summary>
		/// Used to reject duplicate rarity DBIDs and to serve GetCardRarityByDBID.
		/// </summary>
		protected static Dictionary<int, FSimProtoCardRarity> mCardRaritiesByDBID = new Dictionary<int, FSimProtoCardRarity>();

		protected static Dictionary<string, FSimProtoCard> mProtoCardsByName = new Dictionary<string, FSimProtoCard>();
		protected static Dictionary<int, FSimProtoCard> mProtoCardsByDBID = new Dictionary<int, FSimProtoCard>();
		protected static List<FSimProtoCard> mProtoCardsByID = new List<FSimProtoCard>();

		/// <summary>
		/// Passes LoadXml as the callback that reads each added file.
		/// </summary>
		protected static FSimDataFileList mDataFiles = new FSimDataFileList("FSimProtoCardManager", LoadXml);

		/// <summary>
		/// Lazy caches keyed by rarity ID, root card ID and faction DBID; each set holds only cards
		/// usable in player decks.
		/// </summary>
		protected static Dictionary<int, HashSet<FSimProtoCard>> mProtoCardsByRarity = new Dictionary<int, HashSet<FSimProtoCard>>();
		protected static Dictionary<int, HashSet<FSimProtoCard>> mProtoCardsByBaseCard = new Dictionary<int, HashSet<FSimProtoCard>>();
		protected static Dictionary<int, HashSet<FSimProtoCard>> mProtoCardsByFaction = new Dictionary<int, HashSet<FSimProtoCard>>();

		public static bool AddProtoCards(string filename) {
			// Only queues the file; loading happens when the data file list processes it. Always
			// returns true.
			mDataFiles.AddCanonicalFile(filename);
			return true;
		}

		public static bool LoadXml(XmlElement root) {
			// IDs of cards loaded without a parent, used below to prebuild the base-card cache.
			List<int> rootCards = new List<int>();
			foreach (XmlNode child in root.ChildNodes) {
				if (child.NodeType != XmlNodeType.Element) continue; // skip comments, etc
				XmlElement element = child as XmlElement;
				if (element.Name == "Rarity") {
					FSimProtoCardRarity newCardRarity = new FSimProtoCardRarity();
					// The ID is the current count, and failed or duplicate rarities are not added,
					// so the next rarity reuses that value and ID always matches list position,
					// which GetCardRarity(int) relies on.
					newCardRarity.ID = mCardRarities.Count;

					if (!newCardRarity.LoadXml(element)) {
						FSim.Error("FSimProtoCardManager::LoadXml: Error, LoadXml failed on Rarity index=" + mCardRarities.Count + ".");
					} else if (mCardRaritiesByDBID.ContainsKey(newCardRarity.DBID)) {
						FCoreUtil.Error("Duplicate Rarity DBID : " + newCardRarity.DBID);
					} else {
						mCardRarities.Add(newCardRarity);
						mCardRaritiesByDBID.Add(newCardRarity.DBID, newCardRarity);
					}
				} else if (element.Name == "ProtoCard") {
					FSimProtoCard newProtoCard = null;
					// Cards follow the same scheme: a rejected card does not use up its index, so
					// ID stays equal to the list position that GetProtoCard(int) reads.
					int index = mProtoCardsByID.Count;
					string parent = element.GetAttrib("Parent", "");
					// A parent is looked up only among cards registered so far; a missing one
					// skips this element entirely.
					if (!String.IsNullOrEmpty(parent)) {
						FSimProtoCard parentProtoCard = GetProtoCard(parent);
						if (parentProtoCard == null) {
							FSim.Error("FSimProtoCardManager::LoadXml: Error, '" + element.GetAttrib("Name") + "' specified non-existent parent '" + parent + "'.");
							continue;
						}
						// The child starts as a full copy of its parent; ParentID is set before
						// LoadXml so the card can resolve its root card.
						newProtoCard = parentProtoCard.DeepCopy(index);
						newProtoCard.ParentTagID = parentProtoCard.BaseTagID;
						newProtoCard.ParentID = parentProtoCard.ID;
					}

					if (newProtoCard == null) {
						newProtoCard = new FSimProtoCard();
						newProtoCard.Init(index);
					}

					// A failed load only logs, and the card is not registered.
					if (!newProtoCard.LoadXml(element)) {
						FSim.Error("FSimProtoCardManager::LoadXml: Error, LoadXml failed on PCID=" + index + ".");
					} else {
						// Duplicate DBIDs are rejected; the first card registered with that DBID
						// is kept.
						if (mProtoCardsByDBID.ContainsKey(newProtoCard.DBID)) {
							FSim.Error("Duplicate Card DBID of '{0}' name:'{1}'. Ignoring.", newProtoCard.DBID, newProtoCard.Name);
							continue;
						}

						mProtoCardsByID.Add(newProtoCard);
						// Dictionary.Add throws on a repeated key; a card reaches here only after
						// its LoadXml rejected names already registered as tags.
						mProtoCardsByName.Add(newProtoCard.Name, newProtoCard);
						mProtoCardsByDBID.Add(newProtoCard.DBID, newProtoCard);
						if (String.IsNullOrEmpty(parent)) {
							rootCards.Add(newProtoCard.ID);
						}
					}
				}
			}

			// generate lists
			mProtoCardsByRarity.Clear();
			mProtoCardsByBaseCard.Clear();
			// Calling the getters right after the clear rebuilds each rarity set and each root
			// card's set from the full list; the returned sets are not used here.
			for (int x = 0; x < mCardRarities.Count; ++x) {
				int rarityID = mCardRarities[x].ID;
				HashSet<FSimProtoCard> cards = GetProtoCardsByRarity(rarityID);
			}

			for (int x = 0; x < rootCards.Count; ++x) {
				HashSet<FSimProtoCard> cards = GetProtoCardsByBaseCard(rootCards[x]);
			}

			// Returns true even when individual elements failed to load.
			return true;
		}

		public static FSimProtoCardRarity GetCardRarity(int index) {
			if (index < 0 || index >= mCardRarities.Count)
				return null;
			return mCardRarities[index];
		}
		/// <summary>
		/// Linear search by exact name; the first match wins.
		/// </summary>
		public static FSimProtoCardRarity GetCardRarity(string name) {
			for (int i = 0; i < mCardRarities.Count; ++i) {
				if (mCardRarities[i].Name == name)
					return mCardRarities[i];
			}
			return null;
		}
		public static FSimProtoCardRarity GetCardRarityByDBID(int dbid) {
			if (!mCardRaritiesByDBID.ContainsKey(dbid))
				return null;
			return mCardRaritiesByDBID[dbid];
		}

		public static FSimProtoCard GetProtoCard(string name) {
			if (name == null) {
				return null;
			}
			FSimProtoCard result;
			if (!mProtoCardsByName.TryGetValue(name, out result)) {
				return null;
			}
			return result;
		}
		/// <summary>
		/// Ordinal case-insensitive scan over all cards in ID order, returning the first match.
		/// </summary>
		public static FSimProtoCard GetProtoCardCaseInsensitive(string name) {
			if (name == null)
				return null;
			for (int i = 0; i < mProtoCardsByID.Count; ++i) {
				if (String.Equals(mProtoCardsByID[i].Name, name, StringComparison.OrdinalIgnoreCase))
					return mProtoCardsByID[i];
			}
			return null;
		}
		/// <summary>
		/// Lowercases both sides and returns every card whose name contains the fragment, in ID
		/// order; a null name gives an empty list.
		/// </summary>
		public static List<FSimProtoCard> GetProtoCardCaseInsensitiveFragment(string name) {
			List<FSimProtoCard> ret = new List<FSimProtoCard>();
			if (name == null)
				return ret;
			string lower = name.ToLower();
			for (int i = 0; i < mProtoCardsByID.Count; ++i) {
				string c = mProtoCardsByID[i].Name.ToLower();
				if (c.Contains(lower)) {
					ret.Add(mProtoCardsByID[i]);
				}
			}
			return ret;
		}

		/// <summary>
		/// Valid because card IDs equal list positions.
		/// </summary>
		public static FSimProtoCard GetProtoCard(int id) {
			if (id < 0 || id >= mProtoCardsByID.Count)
				return null;
			return mProtoCardsByID[id];
		}

		public static FSimProtoCard GetProtoCardByDBID(int dbid) {
			FSimProtoCard ret = null;
			mProtoCardsByDBID.TryGetValue(dbid, out ret);
			return ret;
		}

		/// <summary>
		/// Candidates carry the tag, have no Base anywhere in their name (case-sensitive), and are
		/// not the ProtoCard of any card in cardsToExclude, compared by reference; deck usability
		/// is not checked. Returns null when there are no cards, the tag is unknown, or nothing
		/// qualifies. Otherwise the random source picks one candidate by index.
		/// </summary>
		public static FSimProtoCard GetRandomProtoCardWithTag(string tag, FRandom random, List <FSimCard> cardsToExclude)
		{
			if (mProtoCardsByID.Count <= 0)
				return null;

			int tagID = FSimTagManager.GetTagID(tag);
			if (tagID < 0)
				return null;

			List<FSimProtoCard> list = new List<FSimProtoCard>();
			for (int i = 0; i < mProtoCardsByID.Count; ++i)
			{
				if (!mProtoCardsByID[i].Name.Contains("Base") && mProtoCardsByID[i].IsTag(tagID))
				{
					if (cardsToExclude != null)
					{
						bool cardWasFound = false;
						for (int j = 0; j < cardsToExclude.Count; ++j)
						{
							if (cardsToExclude[j].ProtoCard == mProtoCardsByID[i])
							{
								cardWasFound = true;
								break;
							}
						}
						if (cardWasFound)
							continue;
					}

					list.Add(mProtoCardsByID[i]);
				}
			}

			if (list.Count <= 0)
				return null;

			int index = random.RangeIntExclusive(0, list.Count);
			return list[index];
		}

		/** @bref Method to get how many cards are available in the game with a given tag
		*/
		public static int GetProtoCardCountWithTag(string tag, bool onlyPlayerUseable) {
			// An unknown tag gives 0; with onlyPlayerUseable, cards not usable in decks are not
			// counted.
			if (mProtoCardsByID.Count <= 0)
				return 0;
			int tagID = FSimTagManager.GetTagID(tag);
			if (tagID < 0)
				return 0;
			int result = 0;
			for (int i = 0; i < mProtoCardsByID.Count; ++i) {
				if (onlyPlayerUseable && !mProtoCardsByID[i].UseableInPlayerDecks)
					continue;
				if (mProtoCardsByID[i].IsTag(tagID))
					++result;
			}
			return result;
		}

		/// <summary>
		/// Appends matching names to r without clearing it.
		/// </summary>
		public static void GetProtoCardNamesWithTag(string tag, bool onlyPlayerUseable, List<string> r) {
			if (mProtoCardsByID.Count <= 0)
				return;
			int tagID = FSimTagManager.GetTagID(tag);
			if (tagID < 0)
				return;
			for (int i = 0; i < mProtoCardsByID.Count; ++i) {
				if (onlyPlayerUseable && !mProtoCardsByID[i].UseableInPlayerDecks)
					continue;
				if (mProtoCardsByID[i].IsTag(tagID))
					r.Add(mProtoCardsByID[i].Name);
			}
		}

		/// <summary>
		/// Compares FactionID with the faction DBID, which is what card LoadXml stores; appends to
		/// r.
		/// </summary>
		public static void GetProtoCardsByFactionDBID(int factionDBID, bool onlyPlayerUseable, List<FSimProtoCard> r) {
			if (mProtoCardsByID.Count <= 0)
				return;
			for (int i = 0; i < mProtoCardsByID.Count; ++i) {
				if (onlyPlayerUseable && !mProtoCardsByID[i].UseableInPlayerDecks)
					continue;
				if (mProtoCardsByID[i].FactionID == factionDBID)
					r.Add(mProtoCardsByID[i]);
			}
		}

		/// <summary>
		/// Lazily builds and caches the set; it holds only cards usable in player decks. Entries
		/// persist until Clear or the next data file load.
		/// </summary>
		public static HashSet<FSimProtoCard> GetProtoCardsByRarity(int rarityId) {
			HashSet<FSimProtoCard> result;

			// The set is built on first request and stored, and the same instance is returned
			// afterwards, so a caller that changes it changes the cache.
			if (!mProtoCardsByRarity.TryGetValue(rarityId, out result)) {
				result = new HashSet<FSimProtoCard>();

				for (int i = 0; i < mProtoCardsByID.Count; ++i) {
					if (mProtoCardsByID[i].Rarity == rarityId && mProtoCardsByID[i].UseableInPlayerDecks)
						result.Add(mProtoCardsByID[i]);
				}

				mProtoCardsByRarity.Add(rarityId, result);
			}

			return result;
		}

		/// <summary>
		/// Matches each card's BaseCardID, the ID of the root of its parent chain, so a root card's
		/// set holds itself and all its usable descendants.
		/// </summary>
		public static HashSet<FSimProtoCard> GetProtoCardsByBaseCard(int baseCardTagID) {
			HashSet<FSimProtoCard> result;

			if (!mProtoCardsByBaseCard.TryGetValue(baseCardTagID, out result)) {
				result = new HashSet<FSimProtoCard>();

				for (int i = 0; i < mProtoCardsByID.Count; ++i) {
					if (mProtoCardsByID[i].BaseCardID == baseCardTagID && mProtoCardsByID[i].UseableInPlayerDecks)
						result.Add(mProtoCardsByID[i]);
				}

				mProtoCardsByBaseCard.Add(baseCardTagID, result);
			}

			return result;
		}

		public static HashSet<FSimProtoCard> GetProtoCardsByFaction(string factionName) {
			HashSet<FSimProtoCard> result;
			
			// An unknown faction gets a fresh empty set that is not cached.
			FSimFaction faction = FSimFactionManager.GetFaction(factionName);
			if (faction == null)
				return new HashSet<FSimProtoCard>();

			if (!mProtoCardsByFaction.TryGetValue(faction.DBID, out result)) {
				result = new HashSet<FSimProtoCard>();

				for (int i = 0; i < mProtoCardsByID.Count; ++i) {
					if (mProtoCardsByID[i].FactionID == faction.DBID && mProtoCardsByID[i].UseableInPlayerDecks)
						result.Add(mProtoCardsByID[i]);
				}

				mProtoCardsByFaction.Add(faction.DBID, result);
			}

			return result;
		}

		/// <summary>
		/// Exact match on MinPlayerLevel, e.g. 3 returns only cards unlocked at level 3, not those
		/// from earlier levels.
		/// </summary>
		public static List<FSimProtoCard> GetProtoCardsUnlockedAtMinLevel(int minLevel) {
			List<FSimProtoCard> result = new List<FSimProtoCard>();

			for (int i = 0; i < mProtoCardsByID.Count; ++i) {
				if (mProtoCardsByID[i].UseableInPlayerDecks && mProtoCardsByID[i].MinPlayerLevel == minLevel)
					result.Add(mProtoCardsByID[i]);
			}

			return result;
		}

		/// <summary>
		/// Skips cards without a parent, so only derived cards usable in decks are returned.
		/// </summary>
		public static List<FSimProtoCard> GetProtoCardsUseableByPlayer() {
			List<FSimProtoCard> result = new List<FSimProtoCard>();

			for (int i = 0; i < mProtoCardsByID.Count; ++i) {
				if (!mProtoCardsByID[i].UseableInPlayerDecks)
					continue;
				if (mProtoCardsByID[i].IsBaseCard)
					continue;
				result.Add(mProtoCardsByID[i]);
			}

			return result;
		}

		public static FSimDataFileList GetDataFiles() {
			return mDataFiles;
		}

		/// <summary>
		/// The data file list is not cleared here.
		/// </summary>
		public static void Clear() {
			mCardRarities.Clear();
			mCardRaritiesByDBID.Clear();
			mProtoCardsByName.Clear();
			mProtoCardsByID.Clear();
			mProtoCardsByDBID.Clear();
			mProtoCardsByRarity.Clear();
			mProtoCardsByBaseCard.Clear();
			mProtoCardsByFaction.Clear();
		}

		/// <summary>
		/// Converts a DBID-keyed count map into a name-keyed one, dropping DBIDs with no registered
		/// card; a null input gives an empty map.
		/// </summary>
		public static Dictionary<string, int> ToNames(Dictionary<int, int> asDbids) {
			Dictionary<string, int> ret = new Dictionary<string, int>();
			if (asDbids != null) {
				FSimProtoCard proto;
				foreach (var kv in asDbids) {
					proto = FSimProtoCardManager.GetProtoCardByDBID(kv.Key);
					if (proto != null) ret.Add(proto.Name, kv.Value);
				}
			}
			return ret;
		}

		/// <summary>
		/// The reverse of ToNames, dropping names that do not match a card exactly.
		/// </summary>
		public static Dictionary<int, int> ToDBIDs(Dictionary<string, int> asNames) {
			Dictionary<int, int> ret = new Dictionary<int, int>();
			if (asNames != null) {
				FSimProtoCard proto;
				foreach (var kv in asNames) {
					proto = FSimProtoCardManager.GetProtoCard(kv.Key);
					if (proto != null) ret.Add(proto.DBID, kv.Value);
				}
			}
			return ret;
		}
	}
}
