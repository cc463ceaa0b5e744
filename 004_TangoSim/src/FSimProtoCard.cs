/*
 * Describes one card type loaded from XML: its identity and DBID, cost, rarity, faction, deck
 * rules, a tag set and an optional spell. FSimProtoCardManager builds a root card with Init then
 * LoadXml. It builds a child card by taking a DeepCopy of a loaded parent, setting ParentTagID and
 * ParentID, then calling LoadXml, so the child's attributes and elements override or extend what
 * it inherited. LoadXml registers the card name as a tag through FSimTagManager and resolves
 * rarity and faction through their managers. The query methods check tags and pass spell questions
 * on to Spell, returning empty results when the card has no spell.
 */
using BXPCoreUtil;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;

namespace TangoSim {
	/// <summary>
	/// Holds the stable specification for a card during a game
	/// </summary>
	public class FSimProtoCard : IEquatable<FSimProtoCard> {

		/// <summary>
		/// Tag IDs the card carries: its own base tag, the all-cards tag, any tags inherited from a
		/// parent, and tags from Tag elements. Being a set, a repeated tag is stored once.
		/// </summary>
		protected HashSet<int> mTags = new HashSet<int>();
		/// <summary>
		/// Unlike mTags these are lists, so a tag marked as a class or search tag twice appears
		/// twice.
		/// </summary>
		protected List<int> mClassTagIDs = new List<int>();
		protected List<int> mSearchTagIDs = new List<int>();
		protected List<string> mRequiresCardSeenForCardPack = new List<string>();
		protected List<string> mRequiresFeatureUnlocked = new List<string>();
		/// <summary>
		/// Values of CastInstruction elements in document order, after any copied from a parent;
		/// GetCastInstruction indexes into this.
		/// </summary>
		protected List<String> mCastInstructions = new List<String>();

		public int DBID { get; protected set; }
		public int ID { get; protected set; }
		public string Name { get; protected set; }
		public string Icon { get; protected set; }
		public string PowerIcon { get; protected set; }
		public int BaseTagID { get; protected set; }
		/// <summary>
		/// ID of the root of the parent chain, computed by GetCardBaseID during LoadXml; equals ID
		/// for a card with no parent.
		/// </summary>
		public int BaseCardID { get; protected set; }
		/// <summary>
		/// ParentTagID and ParentID are publicly settable because the manager assigns them after
		/// DeepCopy; -1 means no parent.
		/// </summary>
		public int ParentTagID { get; set; }
		public int ParentID { get; set; }

		// this is how many cards of this kind may be in the same deck
		public int DeckLimit { get; protected set; }

		public int Cost { get; protected set; }

		public int Rarity { get; protected set; }
		public int RarityDBID { get; protected set; }
		public int FactionID { get; protected set; }

		/// <summary>
		/// These return the live collections, not copies, so callers can change the card's tags and
		/// requirements.
		/// </summary>
		public HashSet<int> Tags { get { return mTags; } }
		public List<int> ClassTagIDs { get { return mClassTagIDs; } }
		public List<int> SearchTagIDs { get { return mSearchTagIDs; } }

		// the spell is what a card does when cast
		public FSimSpell Spell { get; protected set; }

		public FSimProtoCardClientInfo ClientInfo { get; set; }

		public bool IsBaseCard { get { return GetIsBaseCard(); } }

		public bool UseableInPlayerDecks { get; protected set; }
		public int MinPlayerLevel { get; protected set; }

		public List<string> RequiresCardSeenForCardPack { get { return mRequiresCardSeenForCardPack; } }
		public List<string> RequiresFeatureUnlocked { get { return mRequiresFeatureUnlocked; } }

		/// <summary>
		/// Only read by Init; a copied card keeps its parent's DeckLimit instead.
		/// </summary>
		public static int DefaultDeckLimit = 2;

//Constructors
		public FSimProtoCard() {
		}

//Dumping
		public void Dump(string indention, string indent, Action<string> log) {
			// Root cards print NoParent and omit MinPlayerLevel; child cards print the parent's
			// base tag name instead.
			if (ParentTagID < 0)
				log(indention + "DBID=" + DBID + ", Name=" + Name + ", ID=" + ID + ", NoParent" + ", DeckLimit=" + DeckLimit + ", Cost=" + Cost + ", Rarity=" + Rarity + ", RarityDBID=" + RarityDBID + "FactionID=" + FactionID + ", UseableInPlayerDecks=" + UseableInPlayerDecks + ".");
			else
				log(indention + "DBID=" + DBID + ", Name=" + Name + ", ID=" + ID + ", Parent=" + FSimTagManager.GetTagName(ParentTagID) + ", DeckLimit=" + DeckLimit + ", Cost=" + Cost + ", Rarity=" + Rarity + ", RarityDBID=" + RarityDBID + ", FactionID=" + FactionID + ", UseableInPlayerDecks=" + UseableInPlayerDecks + ", MinPlayerLevel=" + MinPlayerLevel + ".");

			for (int i = 0; i < mRequiresCardSeenForCardPack.Count; ++i)
				log(indention + indent + "ReqCardSeen: " + mRequiresCardSeenForCardPack[i]);
			for (int i = 0; i < mRequiresFeatureUnlocked.Count; ++i)
				log(indention + indent + "ReqFeature: " + mRequiresFeatureUnlocked[i]);

			foreach (int i in mTags) {
				log(indention + indent + "Tag: " + FSimTagManager.GetTagName(i));
			}

			// The spell is dumped two indents deeper than the card line.
			if (Spell == null)
				log(indention + indent + "No Spell.");
			else
				Spell.Dump(indention + indent + indent, indent, log);
		}

		/// <summary>
		/// Only Card and Shard entities are mapped from this card's DBID; any other entity logs an
		/// error and yields 0.
		/// </summary>
		public ulong GetGDBID(MetaChangeEntity entity) {
			switch (entity) {
				default:
					FCoreUtil.Error("FSimProtoCard.GDBID passed invalid entity={0}", entity.ToString());
					return 0;
				
				case MetaChangeEntity.Card:
				case MetaChangeEntity.Shard:
					ulong g;
					FItemGDBIDHelper.GetGDBID(entity, DBID, out g);
					return g;
			}
		}

//Initialization
		public bool Init(int id) {
			// Returns the card to defaults before a fresh LoadXml: -1 for IDs, rarity and faction,
			// empty name and icons, cost 0, player level 1, usable in decks, and emptied
			// collections. Always returns true.
			DBID = -1;
			ID = id;
			Name = "";
			Icon = "";
			PowerIcon = "";
			BaseTagID = -1;
			BaseCardID = -1;
			ParentTagID = -1;
			ParentID = -1;
			Cost = 0;
			Rarity = -1;
			RarityDBID = -1;
			FactionID = -1;
			DeckLimit = FSimProtoCard.DefaultDeckLimit;
			mTags.Clear();
			mClassTagIDs.Clear();
			mSearchTagIDs.Clear();
			Spell = null;
			UseableInPlayerDecks = true;
			MinPlayerLevel = 1;
			mRequiresCardSeenForCardPack.Clear();
			mRequiresFeatureUnlocked.Clear();
			mCastInstructions.Clear();

			return true;
		}
		/// <summary>
		/// Clones every collection element by element, so later changes to the copy's tags or lists
		/// leave the source untouched. ParentTagID and ParentID are not copied and stay at 0 from
		/// the constructor, so the caller must set them before LoadXml runs GetCardBaseID.
		/// </summary>
		public FSimProtoCard DeepCopy(int newID) {
			FSimProtoCard card = new FSimProtoCard();
			card.DBID = DBID;
			// The copy takes the caller's ID, which the manager sets to the next free list index.
			card.ID = newID;
			card.Name = Name;
			card.Icon = Icon;
			card.PowerIcon = PowerIcon;
			card.BaseTagID = BaseTagID;
			card.BaseCardID = BaseCardID;
			card.DeckLimit = DeckLimit;
			card.Cost = Cost;
			card.Rarity = Rarity;
			card.RarityDBID = RarityDBID;
			card.FactionID = FactionID;

			foreach (int tag in mTags) {
				card.mTags.Add(tag);
			}
			foreach (int tag in mClassTagIDs) {
				card.mClassTagIDs.Add(tag);
			}
			foreach (int tag in mSearchTagIDs) {
				card.mSearchTagIDs.Add(tag);
			}

			// The spell is deep-copied so a child's Spell elements load into its own instance.
			if (Spell == null)
				card.Spell = null;
			else
				card.Spell = Spell.DeepCopy();

			card.UseableInPlayerDecks = UseableInPlayerDecks;
			card.MinPlayerLevel = MinPlayerLevel;
			for (int i = 0; i < mRequiresCardSeenForCardPack.Count; ++i) {
				card.RequiresCardSeenForCardPack.Add(mRequiresCardSeenForCardPack[i]);
			}
			for (int i = 0; i < mRequiresFeatureUnlocked.Count; ++i) {
				card.RequiresFeatureUnlocked.Add(mRequiresFeatureUnlocked[i]);
			}
			for (int i = 0; i < mCastInstructions.Count; ++i) {
				card.mCastInstructions.Add(mCastInstructions[i]);
			}

			// ClientInfo stays null on the copy when the source has none.
			if (ClientInfo != null)
				card.ClientInfo = ClientInfo.DeepCopy();

			return card;
		}

		public bool LoadXml(XmlElement root) {
			// DBID defaults to -1, and a card without it fails here before any tag is created.
			DBID = root.GetAttrib("DBID", -1);
			// Name falls back to the inherited value, but a child that keeps its parent's name
			// then fails the base-tag check below, since the parent already registered that tag.
			Name = root.GetAttrib("Name", Name);
			if (DBID == -1)
				return false;
			Icon = root.GetAttrib("Icon", Icon);
			// Appends the extension unless it already appears anywhere in the string, e.g.
			// Fireball becomes Fireball.png while Fireball.png is left alone.
			if (!String.IsNullOrEmpty(Icon) && !Icon.Contains(".png"))
				Icon = Icon + ".png";
			PowerIcon = root.GetAttrib("PowerIcon", PowerIcon);
			if (!String.IsNullOrEmpty(PowerIcon) && !PowerIcon.Contains(".png"))
				PowerIcon = PowerIcon + ".png";
			// Attributes that are absent keep the current values, which for a child are the
			// parent's; MinPlayerLevel instead resets to 1.
			DeckLimit = root.GetAttrib("DeckLimit", DeckLimit);
			Cost = root.GetAttrib("Cost", Cost);
			UseableInPlayerDecks = root.GetAttrib("UseableInPlayerDecks", UseableInPlayerDecks);
			MinPlayerLevel = root.GetAttrib("MinPlayerLevel", 1);

			// Rarity is stored as the rarity's list ID plus its DBID, so rarities must be loaded
			// first; an unknown name logs an error but the load continues with the previous
			// values.
			if (root.HasAttribute("Rarity")) {
				string rarity = root.GetAttrib("Rarity", "");
				FSimProtoCardRarity r = FSimProtoCardManager.GetCardRarity(rarity);
				if (r != null) {
					Rarity = r.ID;
					RarityDBID = r.DBID;
				} else {
					FSim.Error("Card '{0}' specifies rarity '{1}', which has not been declared", Name, rarity);
				}
			}

			// An unknown faction leaves FactionID unchanged without logging.
			if (root.HasAttribute("Faction")) {
				string faction = root.GetAttrib("Faction", "");
				FSimFaction f = FSimFactionManager.GetFaction(faction);
				if (f != null) {
					FactionID = f.DBID;
				}
			}

			// Each card name must become a new tag; a clash with any existing tag, including a
			// parent's base tag, aborts the load.
			if (FSimTagManager.GetTagID(Name) >= 0) {
				FSim.Error("FSimProtoCard::LoadXml: Error, BaseTag of '" + Name + "' is already defined.");
				return false;
			}

			BaseTagID = FSimTagManager.GetOrCreateTagID(Name);
			mTags.Add(BaseTagID);

			// Every card carries the all-cards tag; a child also keeps its parent's base tag
			// through the copied set, so IsTag on the parent's name matches its children.
			mTags.Add(FSimTagManager.AllTagID);

			// Relies on ParentID already being set by the caller; for a root card it resolves to
			// the card's own ID.
			BaseCardID = GetCardBaseID();

			// A failing Spell element marks the load as failed, but the remaining elements are
			// still read; unrecognized element names are ignored.
			bool retValue = true;
			foreach (XmlNode node in root.ChildNodes) {
				if (node.NodeType != XmlNodeType.Element)
					continue; // skip comments, etc
				XmlElement spellNode = node as XmlElement;

				if (spellNode.Name == "Tag") {
					ParseTagNode(spellNode);
				} else if (spellNode.Name == "CastInstruction") {
					string castInstruction = spellNode.GetAttrib("Value", String.Empty);
					mCastInstructions.Add(castInstruction);
				} else if (spellNode.Name == "Spell") {
					// For a child the inherited spell already exists, so Spell.LoadXml loads into
					// that copy rather than into a fresh spell.
					if (Spell == null)
						Spell = new FSimSpell();
					if (!Spell.LoadXml(spellNode, Name, FSimSpell.OwnerTypes.Card, Name)) {
						FSim.Error("FSimProtoGear::LoadXml: Error loading Xml for Spell.");
						retValue = false;
					}
				} else if (spellNode.Name == "ClientInfo") {
					if (ClientInfo == null)
						ClientInfo = new FSimProtoCardClientInfo();
					ClientInfo.LoadXml(spellNode);
				} else if (spellNode.Name == "RequiresCardSeenForCardPack") {
					// Elements with an empty or missing Name are skipped here and in the next
					// branch.
					string name = spellNode.GetAttrib("Name", String.Empty);
					if (!String.IsNullOrEmpty(name)) {
						mRequiresCardSeenForCardPack.Add(name);
					}
				}
				else if (spellNode.Name == "RequiredFeatureUnlocked") {
					string name = spellNode.GetAttrib("Name", String.Empty);
					if (!String.IsNullOrEmpty(name)) {
						mRequiresFeatureUnlocked.Add(name);
					}
				}
			}

			return retValue;
		}

		/// <summary>
		/// Follows ParentID through the manager towards the root and returns the ID of the last
		/// card reached, e.g. C with parent B with parent A (ParentID -1) yields A's ID. The walk
		/// stops early if a parent ID is not registered or after 20 steps.
		/// </summary>
		protected int GetCardBaseID() {
			FSimProtoCard c = this;
			int depth = 20;
			while (c.ParentID >= 0) {
				FSimProtoCard temp = FSimProtoCardManager.GetProtoCard(c.ParentID);
				if (temp == null)
					break;

				c = temp;

				if (--depth <= 0)
					break; // don't allow more than 20 levels...
			}

			return c.ID;
		}

		/// <summary>
		/// Adds the named tag, creating it if needed, or with Remove set drops it, which lets a
		/// child shed an inherited tag. ClassTag and SearchTag are applied independently of Remove.
		/// </summary>
		protected void ParseTagNode(XmlElement root) {
			string name = root.GetAttrib("Name", "");
			int tag = FSimTagManager.GetOrCreateTagID(name);
			bool remove = root.GetAttrib("Remove", false);
			if (remove)
				mTags.Remove(tag);
			else
				mTags.Add(tag);

			if (root.HasAttribute("ClassTag")) {
				bool classTag = root.GetAttrib("ClassTag", false);
				if (classTag)
					mClassTagIDs.Add(tag);
			}
			if (root.HasAttribute("SearchTag")) {
				bool searchTag = root.GetAttrib("SearchTag", false);
				if (searchTag)
					mSearchTagIDs.Add(tag);
			}
		}

//Queries
		public bool IsTag(int id) {
			return mTags.Contains(id);
		}
		/// <summary>
		/// Resolves the name through the tag manager first, so it only matches tags known by that
		/// exact name.
		/// </summary>
		public bool IsTag(string tag) {
			int id = FSimTagManager.GetTagID(tag);
			return IsTag(id);
		}

		/// <summary>
		/// Collects names of tags containing Explanation with every occurrence of that word
		/// removed, e.g. a tag StunExplanation adds Stun. Appends to r without clearing it and
		/// skips names already present.
		/// </summary>
		public void GetExplanationTags(List<string> r) {
			foreach (int i in mTags) {
				string tagName = FSimTagManager.GetTagName(i);
				if (tagName.Contains("Explanation")) {
					string explanationName = tagName.Replace("Explanation","");
					if (!r.Contains(explanationName))
						r.Add(explanationName);
				}
			}
		}

		/// <summary>
		/// Out-of-range indexes return null instead of throwing; inherited instructions come first.
		/// </summary>
		public string GetCastInstruction(int index) {
			if (index < 0 || index >= mCastInstructions.Count)
				return null;
			return mCastInstructions[index];
		}

		public bool GetIsBaseCard() {
			return ParentID == -1;
		}

		/// <summary>
		/// Without a spell the mode is None and summonBuffer is 0.
		/// </summary>
		public FSimSpell.CastModes GetCastMode(int targetIndex, out int summonBuffer) {
			summonBuffer = 0;
			if (Spell == null)
				return FSimSpell.CastModes.None;
			return Spell.GetCastMode(targetIndex, out summonBuffer);
		}

		public FSimTargetReq GetTargetReq(int targetIndex) {
			if (Spell == null)
				return null;
			return Spell.GetTargetReq(targetIndex);
		}

		public int GetNumberTargetReqs(bool countFindTargets = true) {
			if (Spell == null)
				return 0;
			return Spell.GetNumberTargetReqs(countFindTargets);
		}

		public string GetSummonProtoUnit() {
			if (Spell == null)
				return "";
			return Spell.GetSummonProtoUnit();
		}

		public void GetSummonProtoUnits(List<string> r) {
			if (Spell != null)
				Spell.GetSummonProtoUnits(r);
		}

		public string GetEquipProtoGear() {
			if (Spell == null)
				return "";
			return Spell.GetEquipProtoGear();
		}

		/// <summary>
		/// Equality is by ID only, so two instances with the same ID compare equal regardless of
		/// their other fields.
		/// </summary>
		public bool Equals(FSimProtoCard other) {
			return other != null && other.ID == ID;
		}

		/// <summary>
		/// Checks tags in a fixed order, so a card tagged both SummonCard and GearCard reports
		/// Hero; a card with none of the three is Spell.
		/// </summary>
		public string GetCardTypeString()
		{
			string cardType = "";

			if (IsTag("SummonCard"))
			{
				cardType = "Hero";
			}
			else if (IsTag("HousePowerCard"))
			{
				cardType = "HousePower";
			}
			else if (IsTag("GearCard"))
			{
				cardType = "Gear";
			}
			else
			{
				cardType = "Spell";
			}

			return cardType;
		}
	}
}
