/*
 * Holds one participant's side of the simulation: mana, population, crystal hitpoints, the
 * alliance table, card piles, owned units and summon columns, plus the per-turn rules that change
 * them. Setup runs as Init or Init(world, id, type), then LoadXml or SetPlayerData,
 * InitializeAlliances and StartGame; after that the world drives OnStartTurn and OnEndTurn, and
 * card play goes through CanPlayCard and then PlayCard. AddUnit and RemoveUnit keep three unit
 * lists in step, and most queries (pop, crystal HP, tag counts, unit searches) walk only the
 * searchable list. Changes the client must show are queued as vis commands on the world.
 * SaveInternal and LoadInternal write and read fields in one fixed order, gated by save version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using BXPCoreUtil;
using SaveEnum = BXPCoreUtil.SaveEnumerationAttribute;

namespace TangoSim
{
	/// <summary>
	/// LoadInternal gates fields on versions up to this number, so a field added to SaveInternal
	/// needs a matching versioned read and a higher number here.
	/// </summary>
	[SaveVersion(12)]
	public class FSimPlayer : FSimThing
	{
		/// <summary>
		/// Scratch record for TakeCrystalDamage: Hitpoints starts at the crystal's live hitpoints
		/// and is counted down as points are assigned, before any real damage is applied.
		/// </summary>
		public class FCrystalDamageEntry
		{
			/// <summary>
			/// The crystal unit this entry tallies damage for.
			/// </summary>
			public FSimUnit Crystal;
			/// <summary>
			/// Remaining hitpoints after the points assigned so far; the live unit is only damaged
			/// afterwards, by the difference.
			/// </summary>
			public int Hitpoints;
		}

		/// <summary>
		/// Stored per player in mAlliances as Self, Ally, Enemy or Neutral; AllyNonSelf, NonAlly,
		/// Any and None serve as query relations in IsValidAlliance. IsTags and
		/// GetAllianceFromString match tag strings against these member names, so renaming a member
		/// changes which tags match.
		/// </summary>
		[SaveEnum]
		public enum Alliances
		{
			None,
			Self,
			Ally,
			AllyNonSelf,
			NonAlly,
			Enemy,
			Neutral,
			Any
		}

		/// <summary>
		/// World, Human or AI, set on Init or by SetType and ConvertToAI; SyncState reports a
		/// secret robot as Human.
		/// </summary>
		[SaveEnum]
		public enum Types
		{
			None,
			World,
			Human,
			AI
		}

		/// <summary>
		/// Set through SetGameResult; None until then and after Init.
		/// </summary>
		[SaveEnum]
		public enum GameResults
		{
			None,
			Won,
			Lost
		}

		/// <summary>
		/// CanSummonUnit in this class returns only FailInvalidUnitType, FailPop, FailObstructed or
		/// Success.
		/// </summary>
		public enum CanSummonUnitResults
		{
			Fail,
			FailInvalidUnitType,
			FailCost,
			FailPop,
			FailObstructed,
			Success,
			QueueFull
		}

		/// <summary>
		/// Returns the live list, not a copy; GetAllSearchableUnits hands out a copy instead.
		/// </summary>
		public List<FSimUnit> SearchableUnits {
			get { return mSearchableUnits; }
		}

		public List<FSimUnit> NonBuildingUnits {
			get { return mNonBuildingUnits; }
		}

		public Types Type {
			get { return mType; }
		}

		public string Name {
			get { return mName; }
			set { mName = value; }
		}

		public string VisibleName {
			get { return mVisibleName; }
			set { mVisibleName = value; }
		}

		public string GuildTag {
			get { return mGuildTag; }
			set { mGuildTag = value; }
		}

		public string GuildName {
			get { return mGuildName; }
			set { mGuildName = value; }
		}

		public int RankedScore {
			get;
			set;
		}

		/// <summary>
		/// Read from LoadXml with -1 when the attribute is absent.
		/// </summary>
		public int StartWithSummonCardOfManaLTE {
			get;
			protected set;
		}

		/// <summary>
		/// Recomputed by CalculatePopCount as the sum of the searchable units' PopCount values.
		/// </summary>
		public int PopCount {
			get { return mPopCount; }
		}

		/// <summary>
		/// Reserved population adjusted through AdjustFuturePopCount; CanAddPopCount counts it on
		/// top of PopCount.
		/// </summary>
		public int FuturePopCount {
			get { return mFuturePopCount; }
		}

		public FSimInt PopCap {
			get { return mPopCap; }
		}

		public Guid ClientGuid {
			get;
			set;
		}

		/// <summary>
		/// Comes from the deck held by the piles; -1 when there are no piles or no deck.
		/// </summary>
		public int FactionID {
			get {
				if(Piles != null && Piles.Deck != null) {
					return Piles.Deck.FactionID;
				}else {
					return -1;
				}
			}
		}

		public int AvatarDBID {
			get {
				return mAvatarDBID;
			}
		}

		public string AvatarString {
			get { return mAvatarString; }
		}

		public int CrystalVanityID {
			get {
				return mCrystalVanityID;
			}
		}

		/// <summary>
		/// The setter goes through SetMana, which logs and queues a mana vis command; code that
		/// writes mMana directly, such as StartGame and LoadXml, skips both.
		/// </summary>
		public int Mana {
			get { return mMana; }
			set { SetMana(value); }
		}

		public FSimInt ManaCap {
			get { return mManaCap; }
		}

		public FSimInt ManaPerTurn {
			get { return mManaPerTurn; }
		}

		public FSimInt HeroCardCostBonus {
			get { return mHeroCardCostBonus; }
		}

		public FSimInt GearCardCostBonus {
			get { return mGearCardCostBonus; }
		}

		public FSimInt SpellCardCostBonus {
			get { return mSpellCardCostBonus; }
		}

		public FSimInt BaseDamageBonus {
			get { return mBaseDamageBonus; }
		}

		public FSimInt HeroMoveRangeBonus {
			get { return mHeroMoveRangeBonus; }
		}

		public FSimInt HeroMaximumRangeBonus {
			get { return mHeroMaximumRangeBonus; }
		}

		/// <summary>
		/// A cached sum refreshed only by SyncCrystalHitpoints; TakeCrystalDamage does not update
		/// it itself.
		/// </summary>
		public int CrystalHitpoints {
			get { return mCrystalHitpoints; }
		}

		/// <summary>
		/// Stays -1 from Init until StartGame copies the synced crystal total into it.
		/// </summary>
		public int StartingCrystalHitpoints {
			get { return mStartingCrystalHitpoints; }
		}

		public List<int> SummonColumns {
			get { return mSummonColumns; }
		}

		public bool IsWorld {
			get { return Type == Types.World; }
		}

		public bool IsHuman {
			get { return Type == Types.Human; }
		}

		public bool IsAI {
			get { return Type == Types.AI; }
		}

		public FSimPiles Piles {
			get { return mPiles; }
		}

		public int FirstDrawRound {
			get;
			protected set;
		}

		public GameResults GameResult {
			get;
			protected set;
		}

		public Fix64 GameTime {
			get;
			protected set;
		}

		public int NumberCommands {
			get;
			set;
		}

		public List<FSimPlayerWaveData> Waves {
			get { return mWaves; }
		}

		public bool ForcedMoveMode {
			get { return mForcedMoveMode; }
			set { mForcedMoveMode = value; }
		}

		public int VictoryPoints {
			get;
			set;
		}

		public Dictionary<string, int> CardsPlayed {
			get { return mCardsPlayed; }
		}

		public ulong DamageDone {
			get;
			protected set;
		}

		public ulong CrystalDamageDone {
			get;
			protected set;
		}

		public ulong HeroesKilled {
			get;
			protected set;
		}

		public bool ForcedLocalAI {
			get;
			protected set;
		}

		public bool SecretRobot {
			get;
			protected set;
		}

		public bool InactiveLastTurn {
			get;
			set;
		}

		/// <summary>
		/// All units this player owns, looked up by ID; AddUnit and RemoveUnit keep it in step with
		/// the two lists below.
		/// </summary>
		protected FSimUnitCollection mUnits = new FSimUnitCollection();
		/// <summary>
		/// Units whose proto carries the Searchable tag; pop, crystal and tag queries read only
		/// this list.
		/// </summary>
		protected List<FSimUnit> mSearchableUnits = new List<FSimUnit>();
		/// <summary>
		/// Units whose proto lacks the Building tag.
		/// </summary>
		protected List<FSimUnit> mNonBuildingUnits = new List<FSimUnit>();
		/// <summary>
		/// One entry per player ID, filled by InitializeAlliances; index i holds how this player
		/// sees player i.
		/// </summary>
		protected List<Alliances> mAlliances = new List<Alliances>();
		protected Types mType = Types.None;
		protected string mName = "";
		protected string mVisibleName = "";
		protected string mGuildTag = "";
		protected string mGuildName = "";
		protected int mPopCount = 0;
		protected int mFuturePopCount = 0;
		protected FSimInt mPopCap = new FSimInt("PopCap", 0);
		protected int mAvatarDBID = -1;
		protected string mAvatarString = "";
		/// <summary>
		/// Round of the last mana collection; CollectManaForTurnStart refuses to collect twice for
		/// a round that is not past this one.
		/// </summary>
		protected int mLastManaCollectionRound = -1;
		protected int mMana = 0;
		protected FSimInt mManaCap = new FSimInt("ManaCap", 0);
		protected FSimInt mManaPerTurn = new FSimInt("ManaPerTurn", 0);
		protected FSimInt mHeroCardCostBonus = new FSimInt("HeroCardCostBonus", 0);
		protected FSimInt mGearCardCostBonus = new FSimInt("GearCardCostBonus", 0);
		protected FSimInt mSpellCardCostBonus = new FSimInt("SpellCardCostBonus", 0);
		protected FSimInt mBaseDamageBonus = new FSimInt("BaseDamageBonus", 0);
		protected FSimInt mHeroMoveRangeBonus = new FSimInt("HeroMoveRangeBonus", 0);
		protected FSimInt mHeroMaximumRangeBonus = new FSimInt("HeroMaximumRangeBonus", 0);
		protected int mCrystalHitpoints = 0;
		protected int mStartingCrystalHitpoints = -1;
		protected List<int> mSummonColumns = new List<int>();
		protected FSimPiles mPiles = new FSimPiles();
		/// <summary>
		/// Card names from LoadXml's StartingHand element, handed to the piles in StartGame.
		/// </summary>
		protected List<string> mStartingHand = new List<string>();
		protected List<string> mStartingPowers = new List<string>();
		protected List<FSimPlayerWaveData> mWaves = new List<FSimPlayerWaveData>();
		protected int mCrystalVanityID = 0;
		protected bool mForcedMoveMode;

		/// <summary>
		/// Passed to the AI dump so it can report on one unit; -1 when none is chosen.
		/// </summary>
		public int DebugHoverUnit = -1;
		protected Dictionary<string, int> mCardsPlayed = new Dictionary<string, int>();
		/// <summary>
		/// Scratch list reused by CanPlayCardAnywhere, cleared at the start of each call, so one
		/// unit is not picked for two target requirements of the same card.
		/// </summary>
		protected List<FSimUnit> mCanPlayAnywhereTempUnits = new List<FSimUnit>();

		public FSimPlayer()
		{
		}

		/// <summary>
		/// Two pages when the world holds an AI2 for this player ID, the second being the AI dump;
		/// otherwise one.
		/// </summary>
		public override int GetNumberDumpPages()
		{
			FSimPlayerAI2 ai2 = mSimWorld.GetPlayerAI2(ID);
			if (ai2 != null) {
				return 2;
			}else {
				return 1;
			}
		}

		/// <summary>
		/// Page 0 logs only player state, a positive page only the AI, and a negative page both:
		/// page -1 passes both the &lt;= 0 test and the &lt; 0 test.
		/// </summary>
		public override void Dump(string indention, string indent, int pageNumber, Action<string> log)
		{
			log(indention + "Player: " + Name + ", ID=" + ID + ", GuildTag=" + GuildTag + ", GuildName=" + GuildName + ", #Units=" + mUnits.Count + ", #SearchUnits=" + mSearchableUnits.Count + ", NumberCommands=" + NumberCommands);

			if (pageNumber <= 0) {
				string s = "Alliances: ";
				for (int i=0; i<mAlliances.Count; ++i) {
					if (i > 0) {
						s += ", ";
					}
					// The index is the player ID, since mAlliances is stored by player ID.
					s += "PlayerID: " + i + ", " + mAlliances[i];
				}

				log(indention + indent + s);

				base.Dump(indention + indent, indent, pageNumber, log);
				log(indention + indent + "Mana: " + Mana + " (Cap=" + ManaCap.Value + "), ManaPerTurn=" + ManaPerTurn.Value + ", CrystalHP=" + mCrystalHitpoints + ", StartingCrystalHP=" + mStartingCrystalHitpoints + ", Pop=" + mPopCount + " (Cap=" + mPopCap.Value + "), BaseDamageBonus=" + mBaseDamageBonus.Value + ".");
				log(indention + indent + "HeroCardCostBonus=" + mHeroCardCostBonus.Value + ", SpellCardCostBonus=" + mSpellCardCostBonus.Value + ", GearCardCostBonus=" + mGearCardCostBonus.Value + ".");
				log(indention + indent + "HeroMoveRangeBonus=" + mHeroMoveRangeBonus.Value + ", HeroMaxRangeBonus=" + mHeroMaximumRangeBonus.Value + ", ForceMode=" + mForcedMoveMode + ".");
				mPiles.Dump(indention + indent, indent, log);
				for (int i=0; i<mWaves.Count; ++i) {
					mWaves[i].Dump(indention + indent, indent, log);
				}
			}

			// Also true for negative pages, which is why -1 prints the AI section after the state
			// section.
			if (pageNumber > 0 || pageNumber < 0) {
				FSimPlayerAI2 ai2 = mSimWorld.GetPlayerAI2(ID);
				if (ai2 != null) {
					ai2.Dump(indention + indent, indent, -1, DebugHoverUnit, log);
				}
			}
		}

		/// <summary>
		/// Logs a one-line header and the AI2 dump, without the mana, pile and wave details that
		/// Dump prints.
		/// </summary>
		public void DumpAI(string indention, string indent, Action<string> log)
		{
			log(indention + "Player: " + Name + ", ID=" + ID + ", Type=" + Type + ", #Units=" + mUnits.Count + ", #SearchUnits=" + mSearchableUnits.Count);

			FSimPlayerAI2 ai2 = mSimWorld.GetPlayerAI2(ID);
			if (ai2 != null) {
				ai2.Dump(indention + indent, indent, -1, DebugHoverUnit, log);
			}

		}

		public override int GetPlayerID()
		{
			return mSimID.ID;
		}

		/// <summary>
		/// Enum.IsDefined with a string matches member names exactly and case-sensitively, so
		/// "Enemy" gives Enemy while "enemy" or a numeric string such as "5" gives None, as does an
		/// invalid string.
		/// </summary>
		public static Alliances GetAllianceFromString(string alliance)
		{
			if (alliance.Valid() == false) {
				return Alliances.None;
			}
			if (Enum.IsDefined(typeof(Alliances), alliance)) {
				return (Alliances)Enum.Parse(typeof(Alliances), alliance);
			}
			return Alliances.None;
		}

		/// <summary>
		/// Puts the player back to defaults before reuse. Fields not touched here, such as
		/// RankedScore, ClientGuid, the avatar and crystal IDs, mCardsPlayed, mForcedMoveMode and
		/// ForcedLocalAI, keep their values.
		/// </summary>
		public override void Init()
		{
			base.Init();

			mUnits.Clear();
			mSearchableUnits.Clear();
			mNonBuildingUnits.Clear();
			mAlliances.Clear();
			mType = Types.None;
			mName = "";
			mVisibleName = "";
			mGuildTag = "";
			mGuildName = "";
			mPopCount = 0;
			mFuturePopCount = 0;
			// The FSimInt values are reset through their own Init rather than replaced, so
			// existing references to them stay valid.
			mPopCap.Init();
			mLastManaCollectionRound = -1;
			mMana = 0;
			FSim.LogFile("FSimPlayer::Init: Mana=" + mMana);
			mManaCap.Init();
			mManaPerTurn.Init();
			mHeroCardCostBonus.Init();
			mGearCardCostBonus.Init();
			mSpellCardCostBonus.Init();
			mBaseDamageBonus.Init();
			mHeroMoveRangeBonus.Init();
			mHeroMaximumRangeBonus.Init();
			mCrystalHitpoints = 0;
			mStartingCrystalHitpoints = -1;
			mSummonColumns.Clear();
			mPiles.Init();
			mStartingHand.Clear();
			mStartingPowers.Clear();
			FirstDrawRound = -1;

			GameResult = GameResults.None;
			GameTime = Fix64.Zero;
			NumberCommands = 0;
			mWaves.Clear();
			VictoryPoints = 0;

			DamageDone = 0;
			CrystalDamageDone = 0;
			HeroesKilled = 0;

			SecretRobot = false;
		}

		/// <summary>
		/// Returns false without resetting anything when the world is null. The reset runs first,
		/// so the world, ID and type are set on a freshly cleared object.
		/// </summary>
		public bool Init(FSimWorld simWorld, int newID, Types newType)
		{
			if (simWorld == null) {
				return false;
			}

			Init();

			mSimWorld = simWorld;
			mSimID = new FSimID(FSimID.IDTypes.Player, newID);
			mType = newType;

			return true;
		}

		public void SetType(Types type)
		{
			mType = type;
		}

		public override string ToString()
		{
			return "SimPlayer" + ID + "(" + VisibleName + ")";
		}

		/// <summary>
		/// Does nothing for a null or empty string or when the XML fails to load; otherwise hands
		/// the root element to the XmlElement overload.
		/// </summary>
		public void SetPlayerData(String xmlString)
		{
			if (string.IsNullOrEmpty(xmlString)) {
				return;
			}

			XmlElement root = FCoreUtil.LoadXmlString(xmlString);
			if (root == null) {
				return;
			}
			SetPlayerData(root);
		}

		/// <summary>
		/// Copies the client record field by field and sets the deck as not required; the avatar
		/// string in the log line is not set here and keeps its earlier value.
		/// </summary>
		public void SetPlayerData(GameServerClient parameters)
		{
			ClientGuid = parameters.Guid;
			VisibleName = parameters.Name;
			GuildTag = parameters.GuildTag;
			GuildName = parameters.GuildName;
			mAvatarDBID = parameters.AvatarDBID;
			mCrystalVanityID = parameters.CrystalDBID;
			SetDeck(parameters.Deck, false);
			RankedScore = parameters.RankedScore;
			FSim.Log(string.Format ("SetPlayerData p{0}: <{1}> rankPoints <{2}> avatarID <{3}> avatarString <{4}>", ID, VisibleName, RankedScore,mAvatarDBID,mAvatarString));
		}

		/// <summary>
		/// Builds a fresh GameServerClient from attributes and passes it on. Missing numeric
		/// attributes fall back to this player's current values, but a missing Name, GuildTag or
		/// GuildName leaves the record's constructed value, which then overwrites the player's own.
		/// With several valid Deck children, the last one wins.
		/// </summary>
		public void SetPlayerData(XmlElement root)
		{
			GameServerClient parameters = new GameServerClient();
			string s;
			s = root.GetAttrib("Name");
			if (s.Valid() == true) {
				parameters.Name = s;
			}
			s = root.GetAttrib("GuildTag");
			if (s.Valid() == true) {
				parameters.GuildTag = s;
			}
			s = root.GetAttrib("GuildName");
			if (s.Valid() == true) {
				parameters.GuildName = s;
			}
			parameters.AvatarDBID = root.GetAttrib("AvatarDBID", AvatarDBID);
			parameters.CrystalDBID = root.GetAttrib("CrystalVanityID", mCrystalVanityID);
			foreach (XmlElement child in root.Elements()) {
				if (child.Name == "Deck") {
					FSimDeck simDeck = FSimDeck.CreateFromXml(child, null);
					if (simDeck != null) {
						parameters.Deck = simDeck;
					}
				}
			}
			parameters.RankedScore = root.GetAttrib("Rank", RankedScore);
			SetPlayerData(parameters);
		}

		/// <summary>
		/// Inverse of SetPlayerData; the Deck field is the piles' current deck object itself.
		/// </summary>
		public GameServerClient GetPlayerData()
		{
			GameServerClient parameters = new GameServerClient();
			parameters.Guid = ClientGuid;
			parameters.Name = VisibleName;
			parameters.GuildTag = GuildTag;
			parameters.GuildName = GuildName;
			parameters.AvatarDBID = AvatarDBID;
			parameters.CrystalDBID = mCrystalVanityID;
			parameters.Deck = Piles.Deck;
			parameters.RankedScore = RankedScore;
			return parameters;
		}

		/// <summary>
		/// Forwards to the piles, which hold the deck.
		/// </summary>
		public void SetDeck(FSimDeck deck, bool required)
		{
			Piles.SetDeck(deck, required);
		}

		/// <summary>
		/// Needs mSimWorld to be set already, because the pop cap default is read from it, so call
		/// it after Init(world, id, type). Child elements are handled in document order: a Deck
		/// element replaces mPiles entirely, so a DeckName placed before it is lost, while one
		/// placed after it sets the deck on the newly loaded piles.
		/// </summary>
		public void LoadXml(XmlElement root)
		{
			// Written straight to the field, so no mana vis command is queued during loading.
			mMana = root.GetAttrib("Mana", 0);
			int maximumMana = root.GetAttrib("MaximumMana", 0);
			// The maximum is stored as the FSimInt's default value rather than its current value.
			mManaCap.SetDefaultValue(mSimWorld, mSimID, maximumMana);

			int popCap = root.GetAttrib("PopCap", mSimWorld.PopCap);
			mPopCap.SetDefaultValue(mSimWorld, mSimID, popCap);

			// The same Avatar attribute is read twice, once as a number for the database ID and
			// once as text for the image name; a text value not already ending in .png gets that
			// suffix appended.
			mAvatarDBID = root.GetAttrib("Avatar", mAvatarDBID);
			mAvatarString = root.GetAttrib("Avatar", mAvatarString);
			if (string.IsNullOrEmpty(mAvatarString) == false && mAvatarString.EndsWith(".png") == false) {
				mAvatarString = mAvatarString + ".png";
			}
			// Unlike most attributes here, a missing CrystalVanityID resets the value to 0 instead
			// of keeping the current one.
			mCrystalVanityID = root.GetAttrib("CrystalVanityID", 0);
			mName = root.GetAttrib("Name", mName);
			mVisibleName = root.GetAttrib("VisibleName", mVisibleName);
			RankedScore = root.GetAttrib("Rank", RankedScore);
			FirstDrawRound = root.GetAttrib("FirstDrawRound", FirstDrawRound);
			StartWithSummonCardOfManaLTE = root.GetAttrib("StartWithSummonCardOfManaLTE", -1);

			FSim.LogFile("FSimPlayer::LoadXml: Name=" + mName + ", Mana=" + mMana);

			// A player loaded without VisibleName shows its Name instead.
			if (string.IsNullOrEmpty(mVisibleName)) {
				mVisibleName = Name;
			}
			foreach (XmlNode node in root.ChildNodes) {
				if (node.NodeType == XmlNodeType.Element) {
					XmlElement child = node as XmlElement;
					if (child.Name == "Deck") {
						// A fresh piles object is created before loading; if loading fails the
						// error is logged and the object is reset with Init, so the player
						// continues with empty piles rather than a half-loaded deck.
						mPiles = new FSimPiles();
						if (mPiles.LoadXml(child) == false) {
							FSim.Error("Error loading piles for Player '" + Name + "'.");
							mPiles.Init();
						}
					}else if (child.Name == "DeckName") {
						// Unknown deck names are ignored and leave the piles unchanged.
						FSimDeck defaultDeck = FSim.DefaultSimDecks.GetDeck(child.GetAttrib("Name", ""));
						if (defaultDeck != null) {
							mPiles.SetDeck(defaultDeck, child.GetAttrib("Required", false));
						}
					}else if (child.Name == "StartingHand") {
						ParseStartingHand(child);
					}else if (child.Name == "SummonColumn") {
						// Negative or missing columns are dropped; duplicates are not filtered
						// here, unlike in ModifySummonColumns.
						int v = child.GetAttrib("Column", -1);
						if (v >= 0) {
							mSummonColumns.Add(v);
						}
					}else if (child.Name == "Waves") {
						ParseWaves(child);
					}
				}
			}
		}

		/// <summary>
		/// Both lists are cleared first, so only the last StartingHand element counts; a card name
		/// with no proto card is dropped silently.
		/// </summary>
		protected void ParseStartingHand(XmlElement root)
		{
			mStartingHand.Clear();
			mStartingPowers.Clear();
			foreach (XmlNode node in root.ChildNodes) {
				if (node.NodeType == XmlNodeType.Element) {
					XmlElement child = node as XmlElement;
					if (child.Name == "Card") {
						string cardName = child.GetAttrib("Name", "");
						FSimProtoCard protoCard = FSimProtoCardManager.GetProtoCard(cardName);
						if (protoCard != null) {
							mStartingHand.Add(cardName);
						}
					}else if (child.Name == "PowerCard") {
						string cardName = child.GetAttrib("Name", "");
						FSimProtoCard protoCard = FSimProtoCardManager.GetProtoCard(cardName);
						if (protoCard != null) {
							mStartingPowers.Add(cardName);
						}
					}
				}
			}
		}

		/// <summary>
		/// Clears existing waves; a wave that fails to load is logged and skipped, so the ones
		/// after it still load and list positions no longer match document order.
		/// </summary>
		protected void ParseWaves(XmlElement root)
		{
			mWaves.Clear();
			foreach (XmlNode node in root.ChildNodes) {
				if (node.NodeType == XmlNodeType.Element) {
					XmlElement child = node as XmlElement;
					if (child.Name == "Wave") {
						FSimPlayerWaveData data = new FSimPlayerWaveData();
						data.Init(this);
						if (data.LoadXml(child) == false) {
							FSim.Error("Error loading wave for Player '" + Name + "'.");
							continue;
						}
						mWaves.Add(data);
					}
				}
			}
		}

		/// <summary>
		/// Searches by each wave's Index value rather than list position; returns the first match,
		/// or null.
		/// </summary>
		public FSimPlayerWaveData GetWave(int index)
		{
			for (int i=0; i<mWaves.Count; ++i) {
				if (mWaves[i].Index == index) {
					return mWaves[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Fills one entry per player: Self for this player's own ID, Neutral between player 0 and
		/// anyone else, and Enemy for every other pair. With 3 players, player 1 gets [Neutral,
		/// Self, Enemy] and player 0 gets [Self, Neutral, Neutral].
		/// </summary>
		public void InitializeAlliances(int numberPlayers)
		{
			if (mAlliances != null) {
				mAlliances.Clear();
			}else {
				mAlliances = new List<Alliances>();
			}

			for (int i=0; i<numberPlayers; ++i) {
				if (i == ID) {
					mAlliances.Add(Alliances.Self);
				}else {
					if (i == 0 || ID == 0) {
						mAlliances.Add(Alliances.Neutral);
					}else {
						mAlliances.Add(Alliances.Enemy);
					}
				}
			}
		}

		/// <summary>
		/// Changes only this player's view of the other; the other player's table is untouched. Its
		/// own entry and out-of-range IDs are ignored.
		/// </summary>
		public void SetAlliance(int playerID, Alliances a)
		{
			if (playerID == ID) {
				return;
			}
			if (playerID < 0 || playerID >= mAlliances.Count) {
				return;
			}
			mAlliances[playerID] = a;
		}

		public Alliances GetAlliance(FSimPlayer player)
		{
			if (player == null) {
				return Alliances.None;
			}
			return GetAlliance(player.ID);
		}

		/// <summary>
		/// None for IDs outside the table, including any ID before InitializeAlliances has run.
		/// </summary>
		public Alliances GetAlliance(int playerID)
		{
			if (mAlliances == null) {
				return Alliances.None;
			}
			if (playerID < 0 || playerID >= mAlliances.Count) {
				return Alliances.None;
			}
			return mAlliances[playerID];
		}

		public bool IsAlly(FSimPlayer player)
		{
			if (player == null) {
				return false;
			}
			return IsAlly(player.ID);
		}

		/// <summary>
		/// Self counts as an ally, so IsAlly with this player's own ID is true; out-of-range IDs
		/// are never allies.
		/// </summary>
		public bool IsAlly(int playerID)
		{
			if (mAlliances == null) {
				return false;
			}
			if (playerID < 0 || playerID >= mAlliances.Count) {
				return false;
			}
			if (mAlliances[playerID] == Alliances.Self || mAlliances[playerID] == Alliances.Ally) {
				return true;
			}
			return false;
		}

		public bool IsEnemy(FSimPlayer player)
		{
			if (player == null) {
				return false;
			}
			return IsEnemy(player.ID);
		}

		public bool IsEnemy(int playerID)
		{
			if (GetAlliance(playerID) == Alliances.Enemy) {
				return true;
			}
			return false;
		}

		public bool IsNeutral(FSimPlayer player)
		{
			if (player == null) {
				return false;
			}
			return IsNeutral(player.ID);
		}

		public bool IsNeutral(int playerID)
		{
			if (GetAlliance(playerID) == Alliances.Neutral) {
				return true;
			}
			return false;
		}

		public bool IsValidAlliance(FSimPlayer player, Alliances relation)
		{
			if (player == null) {
				return false;
			}
			return IsValidAlliance(player.ID, relation);
		}

		/// <summary>
		/// Answers from this player's view of playerID. Any is true even for unknown IDs, and
		/// NonAlly is also true for IDs outside the table, since IsAlly is false for them. For
		/// example, with a table of [Neutral, Self, Enemy] on player 1, NonAlly and Neutral hold
		/// for player 0, while Ally holds only for player 1.
		/// </summary>
		public bool IsValidAlliance(int playerID, Alliances relation)
		{
			if (relation == Alliances.Any) {
				return true;
			}
			if (relation == Alliances.None) {
				return false;
			}
			switch(relation) {
				case Alliances.Self:
					if (ID == playerID) {
						return true;
					}
					return false;
				case Alliances.Ally:
					if (IsAlly(playerID)) {
						return true;
					}
					return false;
				// Only the Ally state qualifies, since IsAlly also accepts Self and the ID check
				// removes it.
				case Alliances.AllyNonSelf: {
						if (IsAlly(playerID) && ID != playerID) {
							return true;
						}
						return false;
					}
				case Alliances.Enemy:
					if (IsEnemy(playerID)) {
						return true;
					}
					return false;
				case Alliances.NonAlly:
					if (IsAlly(playerID) == false) {
						return true;
					}
					return false;
				case Alliances.Neutral:
					if (IsNeutral(playerID)) {
						return true;
					}
					return false;
			}
			return false;
		}

		/// <summary>
		/// True only if every tag from tagsStartIndex on names an Alliances member and that
		/// relation holds from referencePlayer's view of this player. An empty range gives true
		/// even with a null referencePlayer; any tag with a null referencePlayer or a name that is
		/// not a member gives false.
		/// </summary>
		public bool IsTags(FSimPlayer referencePlayer, List<string> tags, int tagsStartIndex = 0)
		{
			for (int i=tagsStartIndex; i<tags.Count; ++i) {
				if (referencePlayer != null) {
					Alliances a = Alliances.None;
					if (FEnum.TryParse<Alliances>(tags[i], ref a) && referencePlayer.IsValidAlliance(this, a)) {
						continue;
					}
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Only searchable units contribute. A vis command is queued only when the total actually
		/// changes, so repeated calls with no change are silent.
		/// </summary>
		public void CalculatePopCount()
		{
			int oldPopCount = mPopCount;
			mPopCount = 0;
			for (int i=0; i<mSearchableUnits.Count; ++i) {
				mPopCount += mSearchableUnits[i].PopCount.Value;
			}
			if (mPopCount != oldPopCount) {
				SimWorld.AddVisCommand(new FVisCommandPlayerPop(this));
			}
		}

		/// <summary>
		/// Clamped at zero: with 2 reserved, adjusting by -5 leaves 0, not -3.
		/// </summary>
		public void AdjustFuturePopCount(int v)
		{
			mFuturePopCount += v;
			if (mFuturePopCount < 0) {
				mFuturePopCount = 0;
			}
		}

		/// <summary>
		/// Zero or negative requests always succeed. With PopCount 8, FuturePopCount 1 and cap 10,
		/// asking for 1 reaches exactly 10 and is allowed, while asking for 2 gives 11 and is
		/// refused.
		/// </summary>
		public bool CanAddPopCount(int v)
		{
			if (v <= 0) {
				return true;
			}
			if ((mPopCount + mFuturePopCount + v) > mPopCap.Value) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Any v up to the current mana is payable, including zero and negative values.
		/// </summary>
		public bool CanPayMana(int v)
		{
			return (v <= mMana);
		}

		/// <summary>
		/// Deducts and queues a mana vis command only after the check passes; on failure nothing
		/// changes.
		/// </summary>
		public bool PayMana(int v)
		{
			if (CanPayMana(v) == false) {
				return false;
			}

			FSim.LogFile("FSimPlayer::PayMana: Name=" + mName + ", Mana=" + mMana + ", v=" + v);
			mMana -= v;

			SimWorld.AddVisCommand(new FVisCommandPlayerMana(this));
			return true;
		}

		/// <summary>
		/// Adds without any cap check, so a refund can push mana above ManaCap; always returns
		/// true.
		/// </summary>
		public bool RefundMana(int v)
		{
			FSim.LogFile("FSimPlayer::RefundMana: Name=" + mName + ", Mana=" + mMana + ", v=" + v);
			mMana += v;

			SimWorld.AddVisCommand(new FVisCommandPlayerMana(this));
			return true;
		}

		/// <summary>
		/// Assigns the value as given, with no cap or floor. A non-empty waitEvent attaches wait
		/// data for this player to the vis command.
		/// </summary>
		public void SetMana(int v, string waitEvent="")
		{
			FSim.LogFile("FSimPlayer::SetMana: Name=" + mName + ", Mana=" + mMana + ", v=" + v);
			mMana = v;
			FVisCommandPlayerMana visCommand = new FVisCommandPlayerMana(this);
			if (string.IsNullOrEmpty(waitEvent) == false) {
				visCommand.SetWaitData(mSimID, waitEvent);
			}
			SimWorld.AddVisCommand(visCommand);
		}

		/// <summary>
		/// Routes through SetMana, so the result is not capped either.
		/// </summary>
		public void AddMana(int v, string waitEvent = "")
		{
			int newMana = v + mMana;
			SetMana(newMana, waitEvent);
		}

		/// <summary>
		/// Spreads v points one at a time, round-robin, over the player's searchable units tagged
		/// Crystal, starting at a random one, and returns the points actually dealt. For example,
		/// crystals A at 3 HP and B at 5 HP with v 4 starting at A tally A 2, B 4, A 1, B 3, then
		/// each takes 2 damage, and the result is 4. Returns 0 for v &lt;= 0 or no crystals.
		/// </summary>
		public int TakeCrystalDamage(int v, FSimPlayer sourcePlayer)
		{
			if (v <= 0) {
				return 0;
			}

			List<FCrystalDamageEntry> entries = new List<FCrystalDamageEntry>();
			for (int i=0; i<mSearchableUnits.Count; ++i) {
				if (mSearchableUnits[i].IsTag("Crystal")) {
					FCrystalDamageEntry entry = new FCrystalDamageEntry();
					entry.Crystal = mSearchableUnits[i];
					entry.Hitpoints = mSearchableUnits[i].Hitpoints;
					entries.Add(entry);
				}
			}
			if (entries.Count <= 0) {
				return 0;
			}

			FSimID sourcePlayerSimID = FSimID.Invalid;
			if (sourcePlayer != null) {
				sourcePlayerSimID = sourcePlayer.SimID;
			}
			
			// v gets decreased as points of damage get dealt
			int origV = v;
			// The world's Random is advanced only once there is damage to deal and at least one
			// crystal, so whether those early returns happen changes the random sequence that
			// follows.
			int index = SimWorld.Random.RangeIntExclusive(0, entries.Count);
			
			// deal damage to crystals randomly
			while (v > 0 && entries.Count > 0) {
				FCrystalDamageEntry entry = entries[index];
				entry.Hitpoints -= 1;
				v -= 1;

				// force the crystal to die
				if (entry.Hitpoints <= 0) {
					int tempHP = entry.Crystal.Hitpoints;
					bool damageKO = false;
					bool damageIncrement = false;
					entry.Crystal.TakeDamage(tempHP, sourcePlayerSimID, FSimID.Invalid, true, true, "", false, out damageKO, 0, 1, 0, out damageIncrement);
					entries.RemoveAt(index);
					// Stepping back here makes the index++ below land on the entry that slid into
					// the removed slot, so no crystal is skipped in the rotation.
					index--;
				}

				if (v <= 0 || entries.Count <= 0) {
					break;
				}
				index++;
				if (index >= entries.Count) {
					index = 0;
				}
			}

			// actually deal damage to crystals based upon Hitpoints changed
			for (int i=0; i<entries.Count; ++i) {
				// Surviving crystals take the difference between live and tallied hitpoints as a
				// single hit each, after all points are assigned.
				int damage = entries[i].Crystal.Hitpoints - entries[i].Hitpoints;
				if (damage > 0) {
					bool damageKO = false;
					bool damageIncrement = false;
					entries[i].Crystal.TakeDamage(damage, sourcePlayerSimID, FSimID.Invalid, true, true, "", false, out damageKO, 0, 1, 0, out damageIncrement);
				}
			}

			return origV - v;
		}

		/// <summary>
		/// Does nothing unless the world has DrawBurn on. The vis command reports the requested
		/// amount v, not the amount dealt, and is queued only when some damage landed.
		/// </summary>
		public void TakeDrawBurnDamage(int v)
		{
			if (SimWorld.DrawBurn == false) {
				return;
			}
			if (v <= 0) {
				return;
			}
			int actualDamage = TakeCrystalDamage(v, null);
			if (actualDamage > 0) {
				SimWorld.AddVisCommand(new FVisCommandPlayerTakeDrawBurnDamage(this, v));
			}
		}

		/// <summary>
		/// Rebuilds the cached crystal total from the searchable Crystal-tagged units and always
		/// queues a vis command, even when the total is unchanged.
		/// </summary>
		public void SyncCrystalHitpoints()
		{
			mCrystalHitpoints = 0;
			for (int i=0; i<mSearchableUnits.Count; ++i) {
				if (mSearchableUnits[i].IsTag("Crystal")) {
					mCrystalHitpoints += mSearchableUnits[i].Hitpoints;
				}
			}
			SimWorld.AddVisCommand(new FVisCommandPlayerCrystalHitpoints(this));
		}

		/// <summary>
		/// Appends to r without clearing it and returns r.Count, so entries already in r are
		/// counted too.
		/// </summary>
		public int GetUnits(FSimPlayer referencePlayer, List<string> tags, int tagsStartIndex, List<FSimUnit> r)
		{
			for (int i=0; i<mSearchableUnits.Count; ++i) {
				if (mSearchableUnits[i].IsTags(referencePlayer, tags, tagsStartIndex)) {
					r.Add(mSearchableUnits[i]);
				}
			}
			return r.Count;
		}

		public List<FSimUnit> GetAllSearchableUnits()
		{
			List<FSimUnit> list = new List<FSimUnit>();
			list.AddRange(mSearchableUnits);
			return list;
		}

		/// <summary>
		/// Unlike GetUnits, reports whether this call added anything, not a count.
		/// </summary>
		public bool GetUnitSimIDs(FSimPlayer referencePlayer, List<string> tags, int tagsStartIndex, List<FSimID> r)
		{
			bool found = false;
			for (int i=0; i<mSearchableUnits.Count; ++i) {
				if (mSearchableUnits[i].IsTags(referencePlayer, tags, tagsStartIndex)) {
					found = true;
					r.Add(mSearchableUnits[i].SimID);
				}
			}
			return found;
		}

		/// <summary>
		/// Rejects null and any unit whose ID is already held. List membership follows the proto's
		/// Building and Searchable tags, and pop is recomputed afterwards.
		/// </summary>
		public bool AddUnit(FSimUnit unit)
		{
			if (unit == null) {
				return false;
			}
			if (mUnits.GetByID(unit.ID) != null) {
				return false;
			}
			mUnits.Add(unit);
			if (unit.ProtoUnit.IsTag("Building") == false) {
				mNonBuildingUnits.Add(unit);
			}
			if (unit.ProtoUnit.IsTag("Searchable")) {
				mSearchableUnits.Add(unit);
			}
			CalculatePopCount();
			return true;
		}

		/// <summary>
		/// Rejects units not held by ID. UnapplyEffectInstances runs with the unit's SimID before
		/// the unit leaves the three lists, and pop is recomputed afterwards.
		/// </summary>
		public bool RemoveUnit(FSimUnit unit)
		{
			if (unit == null) {
				return false;
			}
			if (mUnits.GetByID(unit.ID) == null) {
				return false;
			}
			UnapplyEffectInstances(unit.SimID, null);
			mUnits.Remove(unit);
			mNonBuildingUnits.Remove(unit);
			mSearchableUnits.Remove(unit);
			CalculatePopCount();
			return true;
		}

		/// <summary>
		/// Card lookups go to the piles; false when there are none.
		/// </summary>
		public bool GetCardSimIDs(FSimPlayer referencePlayer, List<string> tags, int tagsStartIndex, List<FSimID> r)
		{
			if (mPiles == null) {
				return false;
			}
			return mPiles.GetCardSimIDs(referencePlayer, tags, tagsStartIndex, r);
		}

		/// <summary>
		/// Counts only searchable units with the tag.
		/// </summary>
		public int GetTagActiveCount(string tag)
		{
			int count = 0;
			for (int i=0; i<mSearchableUnits.Count; ++i) {
				if (mSearchableUnits[i].IsTag(tag)) {
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// Sets starting mana, resets ManaPerTurn's default to 0 and takes the cap from the world.
		/// SyncCrystalHitpoints must run before the starting crystal total is recorded. The piles
		/// are dealt before passive player powers apply, and then each searchable unit already on
		/// the board gets OnSummon with the start-of-game flag and any passive summon powers.
		/// </summary>
		public void StartGame(int startingPlayerID)
		{
			mLastManaCollectionRound = -1;
			mMana = SimWorld.StartingMana;
			mManaPerTurn.SetDefaultValue(mSimWorld, mSimID, 0);
			mManaCap.SetDefaultValue(mSimWorld, mSimID, mSimWorld.MaximumMana);
			FSim.LogFile("FSimPlayer::StartGame: Name=" + mName + ", Mana=" + mMana);
			SyncCrystalHitpoints();
			mStartingCrystalHitpoints = mCrystalHitpoints;
			if (mPiles != null) {
				mPiles.StartGame(this, SimWorld.HandLimit, SimWorld.StartingHandSize, mStartingHand, mStartingPowers, startingPlayerID);
				ApplyPassivePlayerPowers();
			}
			for (int i=0; i<mSearchableUnits.Count; ++i) {
				mSearchableUnits[i].OnSummon(SimID, FSimID.Invalid, true);
				ApplyPassiveSummonPowers(mSearchableUnits[i]);
			}
		}

		/// <summary>
		/// Summons each unit type rolled from the wave's loot table at a random empty summon tile,
		/// without a pop cap check. If no empty tile is left, the remaining types are dropped.
		/// Summoned units get zero action points and are recorded on the wave.
		/// </summary>
		public void StartWave(int waveIndex)
		{
			FSimPlayerWaveData wave = GetWave(waveIndex);
			if (wave == null) {
				return;
			}

			List<string> summonTypes = new List<string>();
			wave.EvaluateSummonLootTable(summonTypes);
			for (int i=0; i<summonTypes.Count; ++i) {
				FPoint2 tile = GetRandomEmptySummonPosition(SimWorld.Random);
				if (tile == FPoint2.invalid) {
					return;
				}
				FSimUnit u = SummonUnit(summonTypes[i], tile, FSimSpell.CastModes.SummonPosition, mSimID, FSimID.Invalid, false, FSimID.Invalid, "", "");
				if (u != null) {
					u.SetActionPoints(0);
					wave.AddSummonUnitID(u.SimID);
				}
			}
		}

		/// <summary>
		/// Counts the wave's summoned units that this player still holds and that are alive and not
		/// KO; units removed through RemoveUnit no longer count.
		/// </summary>
		public int GetWaveUnitCount(int waveIndex)
		{
			FSimPlayerWaveData wave = GetWave(waveIndex);
			if (wave == null) {
				return 0;
			}
			int count = 0;
			for (int i=0; i<wave.SummonUnits.Count; ++i) {
				FSimUnit u = mUnits.GetByID(wave.SummonUnits[i].ID);
				if (u != null && u.Alive && u.IsKO == false) {
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// Handles only Passive power cards. ApplyToPlayer cards are applied with no targets.
		/// Otherwise, HasPassivePlayerSpell cards look up a companion proto card named after the
		/// card plus PassivePlayer and apply that spell, after UpdateAddResults runs on the card's
		/// own spell. A card with both tags takes only the first path.
		/// </summary>
		protected void ApplyPassivePlayerPowers()
		{
			if (mPiles == null) {
				return;
			}
			for (int i=0; i<mPiles.Powers.Count; ++i) {
				FSimCard card = mPiles.Powers[i];
				if (card.IsTag("Passive")) {
					if (card.IsTag("ApplyToPlayer")) {
						FSimTargetData targetData = new FSimTargetData();
						targetData.SourceID = SimID;
						targetData.SpellKey = card.ProtoCardName;
						card.Apply(targetData);
					}else if (card.IsTag("HasPassivePlayerSpell")) {
						FSimProtoCard protoCard = FSimProtoCardManager.GetProtoCard(card.ProtoCardName + "PassivePlayer");
						if (protoCard != null) {
							FSimTargetData targetData = new FSimTargetData();
							targetData.SourceID = SimID;
							targetData.SpellKey = protoCard.Name;
							card.ProtoCard.Spell.UpdateAddResults(mSimWorld, targetData);
							protoCard.Spell.Apply(SimWorld, targetData, true);
						}
					}
				}
			}
		}

		/// <summary>
		/// Applies each Passive power tagged ApplyToSummon to the given unit, with this player as
		/// source. It is called for units present at StartGame; SummonUnit here does not call it.
		/// </summary>
		public void ApplyPassiveSummonPowers(FSimUnit simUnit)
		{
			if (mPiles == null || simUnit == null) {
				return;
			}
			for (int i=0; i<mPiles.Powers.Count; ++i) {
				FSimCard card = mPiles.Powers[i];
				if (card.IsTag("Passive") && card.IsTag("ApplyToSummon")) {
					FSimTargetData targetData = new FSimTargetData();
					targetData.SourceID = SimID;
					targetData.AddTarget(simUnit.SimID, simUnit.SimWorld);
					targetData.SpellKey = card.ProtoCardName;
					card.ProtoCard.Spell.UpdateAddResults(mSimWorld, targetData);
					card.Apply(targetData);
				}
			}
		}

		/// <summary>
		/// ApplyToKO fires for any unit. The ally and enemy variants are judged from the KO'd
		/// unit's owner's view of this player, so this player's own units count as allies because
		/// Self counts as ally.
		/// </summary>
		public void ApplyPassiveKOPowers(FSimUnit simUnit)
		{
			if (mPiles == null || simUnit == null) {
				return;
			}
			for (int i=0; i<mPiles.Powers.Count; ++i) {
				FSimCard card = mPiles.Powers[i];
				if (card.IsTag("Passive")) {
					if (card.IsTag("ApplyToKO") || (card.IsTag("ApplyToAllyKO") && simUnit.Player.IsAlly(this)) || (card.IsTag("ApplyToEnemyKO") && simUnit.Player.IsEnemy(this))) {
						FSimTargetData targetData = new FSimTargetData();
						targetData.SourceID = SimID;
						targetData.AddTarget(simUnit.SimID, simUnit.SimWorld);
						targetData.SpellKey = card.ProtoCardName;
						card.ProtoCard.Spell.UpdateAddResults(mSimWorld, targetData);
						card.Apply(targetData);
					}
				}
			}
		}

		/// <summary>
		/// Same selection as the KO passives, with the Equip tags: ApplyToEquip for any unit, and
		/// the ally and enemy variants judged from the unit owner's view of this player.
		/// </summary>
		public void ApplyPassiveEquipPowers(FSimUnit simUnit)
		{
			if (mPiles == null || simUnit == null) {
				return;
			}
			for (int i=0; i<mPiles.Powers.Count; ++i) {
				FSimCard card = mPiles.Powers[i];
				if (card.IsTag("Passive")) {
					if (card.IsTag("ApplyToEquip") || (card.IsTag("ApplyToAllyEquip") && simUnit.Player.IsAlly(this)) || (card.IsTag("ApplyToEnemyEquip") && simUnit.Player.IsEnemy(this))) {
						FSimTargetData targetData = new FSimTargetData();
						targetData.SourceID = SimID;
						targetData.AddTarget(simUnit.SimID, simUnit.SimWorld);
						targetData.SpellKey = card.ProtoCardName;
						card.ProtoCard.Spell.UpdateAddResults(mSimWorld, targetData);
						card.Apply(targetData);
					}
				}
			}
		}

		/// <summary>
		/// Runs at most once per round, logging and returning on a repeat. The base gain is the
		/// world's ManaPerTurn, reduced by the starting-player penalty in round 0, so 3 with a
		/// penalty of 1 gives 2. In overtime the gain becomes the full cap, or grows by the rounds
		/// since overtime began: round 12 with an overtime round of 10 adds 2. Mana is clamped to
		/// the cap only here.
		/// </summary>
		public void CollectManaForTurnStart()
		{
			if (mLastManaCollectionRound >= SimWorld.RoundCount) {
				FSim.LogFile("FSimPlayer::CollectManaForTurnStart: ERROR. " + Name + " trying to collect mana more than once per turn start.");
				return;
			}

			mLastManaCollectionRound = SimWorld.RoundCount;
			int manaPerTurn = SimWorld.ManaPerTurn;

			if (SimWorld.RoundCount == 0 && SimWorld.StartingPlayerID == ID) {
				manaPerTurn -= SimWorld.StartingPlayerManaPenalty;
			}

			// The cap's default is refreshed from the world each turn, so a change in the world's
			// MaximumMana takes effect at the next collection.
			mManaCap.SetDefaultValue(mSimWorld, mSimID, mSimWorld.MaximumMana);
			if (mSimWorld.InOvertime) {
				if (mSimWorld.OvertimeMaximumMana) {
					manaPerTurn = mManaCap.Value;
				} else if(mSimWorld.OvertimeIncrementMana) {
					int numberOfTurns = ( mSimWorld.RoundCount - mSimWorld.OvertimeRound );
					manaPerTurn += numberOfTurns;
				}
			}

			// The computed gain becomes ManaPerTurn's default, and the amount added is its Value,
			// so anything that alters that Value also changes the gain.
			mManaPerTurn.SetDefaultValue(mSimWorld, mSimID, manaPerTurn);
			mMana += mManaPerTurn.Value;

			FSim.LogFile("FSimPlayer::CollectManaForTurnStart: Name=" + mName + ", Mana=" + mMana + ", ManaPerTurn=" + mManaPerTurn.Value);

			// cap Mana
			if (mMana > mManaCap.Value) {
				mMana = mManaCap.Value;
				FSim.LogFile("FSimPlayer::CollectManaForTurnStart: Name=" + mName + ", CAPPED at " + mMana);
			}

			SimWorld.AddVisCommand(new FVisCommandPlayerMana(this));
		}

		/// <summary>
		/// Called for every player on each turn start. Mana is collected only on this player's own
		/// turn. The unit passes run in a fixed order, each over a snapshot taken just before it,
		/// so each pass sees the unit set as the previous pass left it.
		/// </summary>
		public override void OnStartTurn(int turnPlayerID)
		{
			base.OnStartTurn(turnPlayerID);

			if (turnPlayerID == ID) {
				CollectManaForTurnStart();
			}

			// pass 1
			FSimUnitCollection.FSimUnitCollectionSnapshot snapshot = mUnits.Snapshot;
			for (int i=0; i<snapshot.Count; ++i) {
				snapshot[i].OnStartTurnPass1_ResetArmor(turnPlayerID);
			}
			// pass 2
			snapshot = mUnits.Snapshot;
			for (int i=0; i<snapshot.Count; ++i) {
				snapshot[i].OnStartTurnPass2_UnsetAttacked(turnPlayerID);
			}
			// pass 3
			snapshot = mUnits.Snapshot;
			for (int i=0; i<snapshot.Count; ++i) {
				snapshot[i].OnStartTurnPass3_BaseStartTurn(turnPlayerID);
			}
			// pass 4
			snapshot = mUnits.Snapshot;
			for (int i=0; i<snapshot.Count; ++i) {
				snapshot[i].OnStartTurnPass4_SetActionPoints(turnPlayerID);
			}
			// pass 5
			snapshot = mUnits.Snapshot;
			for (int i=0; i<snapshot.Count; ++i) {
				snapshot[i].OnStartTurnPass5_Regen(turnPlayerID);
			}
			// pass 6
			SimWorld.KOPassiveStackPush();
			snapshot = mUnits.Snapshot;
			for (int i=0; i<snapshot.Count; ++i) {
				snapshot[i].OnStartTurnPass6_Poison(turnPlayerID);
			}
			SimWorld.KOPassiveStackPop();
			// pass 7
			snapshot = mUnits.Snapshot;
			for (int i=0; i<snapshot.Count; ++i) {
				snapshot[i].OnStartTurnPass7_TurnStartSpells(turnPlayerID);
			}
			// pass 8
			snapshot = mUnits.Snapshot;
			for (int i=0; i<snapshot.Count; ++i) {
				snapshot[i].OnStartTurnPass8_LowerBounty(turnPlayerID);
			}
			// pass 9
			snapshot = mUnits.Snapshot;
			for (int i=0; i<snapshot.Count; ++i) {
				snapshot[i].OnStartTurnPass9_UnsetMovedAndAttacked(turnPlayerID);
			}
			// pass 10
			snapshot = mUnits.Snapshot;
			for (int i=0; i<snapshot.Count; ++i) {
				snapshot[i].OnStartTurnPass10_DefendBuff(turnPlayerID);
			}

			// draw cards for the turn
			if (turnPlayerID == ID && mPiles != null && mSimWorld.State != FSimWorld.States.GameOver && mSimWorld.RoundCount > 0 && mSimWorld.RoundCount >= FirstDrawRound) {
				mPiles.PreDealAnalyticsTurnSequenceUpdate();
				int limit = mPiles.HandLimit;
				if (mPiles.GetIsCardInHand("BoobyPrize")) {
					limit++;
				}
				// Draws up to the hand limit, one higher while BoobyPrize is in hand, capped by
				// DrawNumber when that is not negative. With limit 5, hand 2 and DrawNumber 1, one
				// card is drawn.
				int number = limit - mPiles.Hand.Count;
				if (SimWorld.DrawNumber >= 0 && number > SimWorld.DrawNumber) {
					number = SimWorld.DrawNumber;
				}
				if (number > 0) {
					int numberLeft;
					FSimPiles.DrawResults drawResult = mPiles.DrawCards(number, null, false, out numberLeft);
					// Running out of cards triggers burn damage through the piles.
					if (drawResult == FSimPiles.DrawResults.OutOfSimCards) {
						mPiles.TriggerBurnDamage();
					}
				}

				if (mSimWorld.InOvertime) {
					// Overtime credits 2 per draw turn, except 1 for the starting player in the
					// first overtime round.
					int screensToCredit = 2;
					if ( ( mSimWorld.OvertimeRound == mSimWorld.RoundCount ) && ( mSimWorld.StartingPlayerID == ID ) ) {
						screensToCredit = 1;
					}
					mPiles.DrawOvertimeCard( screensToCredit );
				}
			}

			// handle any player OnStartTurn stuff

			if (mPiles != null) {
				// Runs for every turn, not just this player's, followed by a piles vis command.
				mPiles.OnStartTurn(turnPlayerID);
				SimWorld.AddVisCommand(new FVisCommandPlayerPiles(this));
			}
				
			// Forced moves and blitz run after cards are drawn, only on this player's own turn.
			if (ForcedMoveMode && turnPlayerID == ID) {
				DoForcedMove();
			}

			if (SimWorld.Blitz && turnPlayerID == ID) {
				DoBlitz();
			}
		}

		/// <summary>
		/// The piles go first, then every unit in a snapshot, and the base class last. Victory
		/// points and game time are added only on this player's own turn.
		/// </summary>
		public override void OnEndTurn(int turnPlayerID)
		{
			if (mPiles != null) {
				mPiles.OnEndTurn(turnPlayerID);
			}
				
			FSimUnitCollection.FSimUnitCollectionSnapshot snapshot = mUnits.Snapshot;
			for (int i=0; i<snapshot.Count; ++i) {
				snapshot[i].OnEndTurn(turnPlayerID);
			}

			if (turnPlayerID == ID) {
				if (mSimWorld.VictoryPoints) {
					if (string.IsNullOrEmpty(mSimWorld.VictoryPointsUnitTag) == false) {
						// Each tagged unit scores one more point than the one before it, in
						// snapshot order, so three tagged units give 1 + 2 + 3 = 6, each with its
						// own flyoff.
						int number = 1;
						snapshot = mUnits.Snapshot;
						for (int i=0; i<snapshot.Count; ++i) {
							FSimUnit keyUnit = snapshot[i];
							if (keyUnit.IsTag(mSimWorld.VictoryPointsUnitTag)) {
								VictoryPoints += number;
								FVisCommandFlyoff flyoff = new FVisCommandFlyoff(keyUnit, FVisCommandFlyoff.FlyoffTypes.Points, number);
								mSimWorld.AddVisCommand(flyoff);
								number++;
							}
						}
					}
					if (mSimWorld.VictoryPointsForMana) {
						// Leftover mana is added as points when VictoryPointsForMana is on.
						VictoryPoints += mMana;
					}
				}

				SetGameTime();
			}

			base.OnEndTurn(turnPlayerID);
		}

		/// <summary>
		/// Adds the time spent in this turn, the turn timer minus what remains, to the running
		/// total.
		/// </summary>
		public void SetGameTime()
		{
			GameTime += (SimWorld.CurrentTurnTimer - SimWorld.TurnTimeRemaining);
		}

		public override void OnEndStep()
		{

		}

		public bool CanMulligan()
		{
			return false;
		}

		/// <summary>
		/// Tries hand cards first, then powers, and stops at the first playable card; the three
		/// flags pass straight to CanPlayCardAnywhere.
		/// </summary>
		public bool CanPlayAnyCards(FRandom random, bool countGearOnEnemy, bool countHarmAlly = true, bool countHelpEnemy = true)
		{
			if (mPiles == null) {
				return false;
			}
			for (int i=0; i<mPiles.Hand.Count; ++i) {
				FSimCard card = mPiles.Hand[i];
				if (CanPlayCardAnywhere(random, card, mSimWorld, countGearOnEnemy, countHarmAlly, countHelpEnemy)) {
					return true;
				}
			}
			for (int i=0; i<mPiles.Powers.Count; ++i) {
				FSimCard card = mPiles.Powers[i];
				if (CanPlayCardAnywhere(random, card, mSimWorld, countGearOnEnemy, countHarmAlly, countHelpEnemy)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Builds one plausible target set for the card and asks CanPlayCard whether it would
		/// succeed. Requirements marked FindTarget are skipped, since CanPlayCard runs the card's
		/// own FindTargets on a copy. Cast modes not handled in the switch add no target, and a
		/// Unit requirement with no match adds none unless it is optional. The result is reported
		/// both as the return value and through canPlayResult.
		/// </summary>
		public bool CanPlayCardAnywhere(out CanPlayCardResults canPlayResult, FRandom random, FSimCard card, FSimWorld simWorld, bool countGearOnEnemy, bool countHarmAlly = true, bool countHelpEnemy = true)
		{
			FSimProtoCard protoCard = card.ProtoCard;
			int numberTargetReqs = protoCard.GetNumberTargetReqs(true);

			FSimTargetData parms = new FSimTargetData();
			parms.SourceID = SimID;
			parms.SpellKey = card.ProtoCardName;

			mCanPlayAnywhereTempUnits.Clear();

			// Cards with no target requirements are checked with an empty target set.
			if (numberTargetReqs <= 0) {
				canPlayResult = CanPlayCard(random, card, parms, -1);
				if (canPlayResult == CanPlayCardResults.Success) {
					return true;
				}
				return false;
			}else {
				for (int i=0; i<numberTargetReqs; ++i) {
					FSimTargetReq targetReq = protoCard.GetTargetReq(i);
					if (targetReq.FindTarget) {
						continue;
					}
					switch(targetReq.CastMode) {
						case FSimSpell.CastModes.AnyTile:
						case FSimSpell.CastModes.AnyRow: {
								FSimID id = new FSimID(FSimID.IDTypes.Tile, simWorld.ConvertFPoint2ToID(new FPoint2(0,0)));
								parms.AddTarget(id, simWorld);
								continue;
							}
						case FSimSpell.CastModes.Unit: {
								bool foundSomething = false;
								// Takes the first searchable unit in the world not already chosen
								// for this card that passes the target check and the filters
								// below.
								for (int j=0; j<simWorld.SearchableUnits.Count; ++j) {
									FSimUnit keyUnit = simWorld.SearchableUnits[j];
									if (mCanPlayAnywhereTempUnits.Contains(keyUnit)) {
										continue;
									}
									// Enemy means from the unit owner's view of this player. When
									// the flags are off, Gear and AIAlly cards skip enemy units
									// and AIEnemy cards skip all other units, neutral ones
									// included.
									if (keyUnit.Player.IsEnemy(this)) {
										if (card.IsTag("GearCard", this) && countGearOnEnemy == false) {
											continue;
										}
										if (card.IsTag("AIAlly", this) && countHelpEnemy == false) {
											continue;
										}
									}else {
										if (card.IsTag("AIEnemy", this) && countHarmAlly == false) {
											continue;
										}
									}
									if (targetReq.IsValidTargetUnit(this, null, keyUnit) == CanPlayCardResults.Success) {
										parms.AddTarget(keyUnit.SimID, simWorld);
										mCanPlayAnywhereTempUnits.Add(keyUnit);
										foundSomething = true;
										break;
									}
								}
								// An optional requirement with nothing to target gets the optional
								// placeholder ID, so the check can still pass.
								if (targetReq.OptionalIfNoTargets && foundSomething == false) {
									parms.AddTarget(FSimID.OptionalTargetPlaceholder, simWorld);
									mCanPlayAnywhereTempUnits.Add(null);
								}
								continue;
							}
						case FSimSpell.CastModes.SummonPosition:
						case FSimSpell.CastModes.EmptyTile: {
								FPoint2 canPlayTile = FPoint2.invalid;
								FPoint2 testTile = FPoint2.invalid;
								// Try each tile until we find the first place we can place the unit
								for (int x=0; x<simWorld.Map.Size.x && canPlayTile == FPoint2.invalid; x++) {
									testTile.x = x;
									for (int z=0; z<simWorld.Map.Size.z && canPlayTile == FPoint2.invalid; z++) {
										testTile.z = z;
										if (simWorld.CanCastOnTile(this, targetReq.CastMode, testTile) == FSimWorld.CanCastOnTileResults.Success) {
											canPlayTile = testTile;
										}
									}
								}
								if (canPlayTile == FPoint2.invalid) {
									canPlayResult = CanPlayCardResults.Fail;
									return false;
								}
								FSimID id = new FSimID(FSimID.IDTypes.Tile, simWorld.ConvertFPoint2ToID(canPlayTile));
								parms.AddTarget(id, simWorld);
								continue;
							}
						case FSimSpell.CastModes.AnyRowWithHero: {
								FPoint2 foundTile = FPoint2.invalid;
								FPoint2 testTile = FPoint2.invalid;
								// Only column 0 is tested, since the row check needs just a z
								// value.
								testTile.x = 0;
								// Try each row until we find the first one with a hero on it
								for (int z=0; z<simWorld.Map.Size.z && foundTile == FPoint2.invalid; z++) {
									testTile.z = z;
									if (simWorld.AnyHeroesOnRow(testTile)) {
										foundTile = testTile;
									}
								}
								if (foundTile == FPoint2.invalid) {
									canPlayResult = CanPlayCardResults.Fail;
									return false;
								}
								FSimID id = new FSimID(FSimID.IDTypes.Tile, simWorld.ConvertFPoint2ToID(foundTile));
								parms.AddTarget(id, simWorld);
								continue;
							}
					}
				}

				canPlayResult = CanPlayCard(random, card, parms, -1);
				if (canPlayResult == CanPlayCardResults.Success) {
					return true;
				}
				return false;
			}
		}

		public bool CanPlayCardAnywhere(FRandom random, FSimCard card, FSimWorld simWorld, bool countGearOnEnemy, bool countHarmAlly = true, bool countHelpEnemy = true)
		{
			CanPlayCardResults dummy;
			return CanPlayCardAnywhere(out dummy, random, card, simWorld, countGearOnEnemy, countHarmAlly, countHelpEnemy);
		}

		/// <summary>
		/// FindTarget requirements and every cast mode other than Unit are reported as having
		/// targets. For Unit, any searchable unit in the world not already in parms' targets that
		/// passes the target check counts.
		/// </summary>
		public bool HasAnyTargetsForTargetReq(FRandom random, FSimCard card, FSimWorld simWorld, FSimTargetData parms, FSimTargetReq targetReq) {
			if(card == null || simWorld == null || parms == null || targetReq == null) {
				return false;
			}
			if(targetReq.FindTarget) {
				return true;
			}
			switch(targetReq.CastMode) {
				case FSimSpell.CastModes.Unit: {
					for(int i = 0; i < simWorld.SearchableUnits.Count; ++i) {
						FSimUnit unit = simWorld.SearchableUnits[i];
						if(parms.Targets.Contains(unit.SimID)) {
							continue;
						}
						if(targetReq.IsValidTargetUnit(this, null, unit) == CanPlayCardResults.Success) {
							return true;
						}
					}
					return false;
				}
				default: {
					return true;
				}
			}
		}

		/// <summary>
		/// Checks run in order and the first failure is returned: owner, turn, then power-card
		/// rules or hand membership, then pop and mana. Pop and cost are only checked when
		/// positive. With parms, targets are found and validated on a deep copy, so the caller's
		/// parms stay unchanged; with null parms, targets are not checked at all.
		/// </summary>
		public CanPlayCardResults CanPlayCard(FRandom random, FSimCard card, FSimTargetData parms = null, int targetCheckLimit = -1)
		{
			if (mPiles == null || card == null) {
				return CanPlayCardResults.Fail;
			}
			if (card.PlayerID != ID) {
				return CanPlayCardResults.FailInvalidPlayer;
			}
			if (SimWorld.TurnPlayerID != ID) {
				return CanPlayCardResults.FailNotTurn;
			}
			if (card.IsTag("HousePowerCard")) {
				if (card.IsTag("Passive")) {
					return CanPlayCardResults.FailPassivePower;
				}
				if (mPiles.GetIsCardInPowers(card.ID) == false) {
					return CanPlayCardResults.FailNotInPowers;
				}
				if (mPiles.HasPlayedPower(card.ID)) {
					return CanPlayCardResults.FailAlreadyPlayedPower;
				}
			}else {
				if (mPiles.GetIsCardInHand(card.ID) == false) {
					return CanPlayCardResults.FailNotInHand;
				}
			}
			int popCount = card.PopCount;
			if (popCount > 0 && CanAddPopCount(popCount) == false) {
				return CanPlayCardResults.FailPop;
			}
			if (card.Cost > 0 && CanPayMana(card.Cost) == false) {
				return CanPlayCardResults.FailCost;
			}

			if (parms != null) {
				FSimTargetData copyParms = parms.DeepCopy();
				if (card.FindTargets(SimWorld, random, copyParms) == false) {
					return CanPlayCardResults.FailCouldNotFindTargets;
				}
				FSimSpell.CanApplyStatus applyStatus = card.CanApply(random, copyParms, targetCheckLimit);
				if (applyStatus != FSimSpell.CanApplyStatus.Success) {
					if (applyStatus == FSimSpell.CanApplyStatus.FailTargetVeiled) {
						return CanPlayCardResults.FailInvalidTargetUnitIsVeiled;
					}
					return CanPlayCardResults.FailInvalidTarget;
				}
			}

			return CanPlayCardResults.Success;
		}

		/// <summary>
		/// The card is moved out of the hand or powers before mana is paid and targets are found on
		/// the caller's parms. If Apply fails, the cost is refunded, a non-power card goes back
		/// through UnplayCard, and a hand sync vis command is queued. On success the turn gains
		/// extra time and the per-proto play count rises.
		/// </summary>
		public bool PlayCard(int cardID, FSimTargetData parms)
		{
			if (parms == null) {
				return false;
			}
			FSimCard card = mPiles.GetCardByID(cardID, true, true, false, false);
			if (card == null) {
				return false;
			}
			// These SyncLog entries record each step of the play by key, so a run's play sequence
			// can be compared across instances.
			SyncLog("PlayCardPlayer", ID);
			SyncLog("PlayCardID", card.ID);
			SyncLog("PlayCardName", card.ProtoCardName);
			CanPlayCardResults canPlayResult = CanPlayCard(mSimWorld.Random, card, parms, -1);
			SyncLog("PlayCardCanPlayResult", canPlayResult.ToString());
			if (canPlayResult != CanPlayCardResults.Success) {
				return false;
			}
			if (card.IsTag("HousePowerCard")) {
				if (mPiles.PlayPowerCard(cardID) == false) {
					SyncLog("PlayCardPlayPowerCard:FAIL");
					return false;
				}
			}else {
				if (mPiles.PlayCard(cardID) == false) {
					SyncLog("PlayCardPlayCard:FAIL");
					return false;
				}
			}
			if (card.Cost > 0 && PayMana(card.Cost) == false) {
				return false;
			}
			if (card.FindTargets(mSimWorld, mSimWorld.Random, parms) == false) {
				SyncLog("PlayCardFindTargets:FAIL");
				return false;
			}
			SyncLog("PlayCardFoundTargets");
			if (card.Apply(parms) == false) {
				SyncLog("PlayCardApply:FAIL");
				RefundMana(card.Cost);
				if (card.IsTag("HousePowerCard") == false) {
					mPiles.UnplayCard(cardID);
				}
				// for whatever reason, we failed, resync our client
				FVisCommandSyncHand visCommand = new FVisCommandSyncHand(SimID);
				mSimWorld.AddVisCommand(visCommand);
				return false;
			}
			if (SimWorld != null) {
				SimWorld.AddTurnTimeRemaining(FSimWorld.cExtraTurnTimeOnAction);
			}
			// Play counts are keyed by proto card name, so copies of the same card share one
			// counter.
			if (mCardsPlayed.ContainsKey(card.ProtoCardName)) {
				mCardsPlayed[card.ProtoCardName] = mCardsPlayed[card.ProtoCardName] + 1;
			}else {
				mCardsPlayed.Add(card.ProtoCardName, 1);
			}
			SyncLog("PlayCardApplied");
			return true;
		}

		/// <summary>
		/// Running stat totals; Init clears them, and they are not part of the savegame.
		/// </summary>
		public void AddDamageDone(int amount)
		{
			DamageDone += (ulong)amount;
		}

		public void AddCrystalDamageDone(int amount)
		{
			CrystalDamageDone += (ulong)amount;
		}

		public void AddHeroesKilled(int amount)
		{
			HeroesKilled += (ulong)amount;
		}

		/// <summary>
		/// Checks the unit type first, then pop (only when asked and only for units with positive
		/// pop), then whether the tile accepts that cast mode.
		/// </summary>
		public CanSummonUnitResults CanSummonUnit(string newUnitTypeName, FPoint2 newUnitPosition, FSimSpell.CastModes castMode, bool checkPopCap)
		{
			FSimProtoUnit protoUnit = FSimProtoUnitManager.GetProtoUnit(newUnitTypeName);
			if (protoUnit == null) {
				return CanSummonUnitResults.FailInvalidUnitType;
			}

			if (checkPopCap && protoUnit.PopCount > 0 && CanAddPopCount(protoUnit.PopCount) == false) {
				return CanSummonUnitResults.FailPop;
			}

			if (SimWorld.CanCastOnTile(this, castMode, newUnitPosition) != FSimWorld.CanCastOnTileResults.Success) {
				return CanSummonUnitResults.FailObstructed;
			}

			return CanSummonUnitResults.Success;
		}

		public FSimUnit SummonUnit(string newUnitTypeName, FPoint2 newUnitPosition, FSimSpell.CastModes castMode, FSimID sourceID, FSimID secondarySourceID, bool checkPopCap)
		{
			return SummonUnit(newUnitTypeName, newUnitPosition, castMode, sourceID, secondarySourceID, checkPopCap, FSimID.Invalid, null, null);
		}

		/// <summary>
		/// Returns null if CanSummonUnit fails or the world cannot create the unit. The unit is
		/// created under this player's Name, gets its summon action points only on this player's
		/// own turn, then receives OnSummon, StompUnits at its tile, and a blitz when Blitz is on
		/// during this player's turn.
		/// </summary>
		public FSimUnit SummonUnit(string newUnitTypeName, FPoint2 newUnitPosition, FSimSpell.CastModes castMode, FSimID sourceID, FSimID secondarySourceID, bool checkPopCap, FSimID waitSimID, string waitEvent, string summonAnimation = null)
		{
			if (CanSummonUnit(newUnitTypeName, newUnitPosition, castMode, checkPopCap) != CanSummonUnitResults.Success) {
				return null;
			}

			FSimUnit summonedUnit = mSimWorld.CreateUnit(newUnitTypeName, mName, newUnitPosition, FSimWorld.CreateUnitCommandOptions.Summon, waitSimID, waitEvent, summonAnimation);
			if (summonedUnit == null) {
				return null;
			}
			if (SimWorld.TurnPlayerID == ID) {
				summonedUnit.SetActionPoints(summonedUnit.ProtoUnit.SummonActionPoints, true, waitSimID, waitEvent);
			}
			summonedUnit.OnSummon(sourceID, secondarySourceID, false);
			summonedUnit.StompUnits(newUnitPosition, true);

			if (SimWorld.Blitz && SimWorld.TurnPlayerID == ID) {
				summonedUnit.DoBlitz();
			}

			return summonedUnit;
		}

		/// <summary>
		/// Checks only the column; the row and whether the tile is free are not looked at.
		/// </summary>
		public bool IsValidSummonPosition(FPoint2 tile)
		{
			if (mSummonColumns.Contains(tile.x)) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Collects every passable tile in the summon columns and picks one uniformly: two columns
		/// of 5 rows with 7 passable tiles draw an index in [0, 7). Returns invalid without
		/// touching the random generator when none is passable.
		/// </summary>
		public FPoint2 GetRandomEmptySummonPosition(FRandom random)
		{
			List<FPoint2> possibles = new List<FPoint2>();
			for (int i=0; i<mSummonColumns.Count; ++i) {
				int x = mSummonColumns[i];
				for (int z=0; z<mSimWorld.Map.Size.z; ++z) {
					if (mSimWorld.Map.GetPassable(x, z, null, null)) {
						possibles.Add(new FPoint2(x, z));
					}
				}
			}
			if (possibles.Count <= 0) {
				return FPoint2.invalid;
			}
			int index = random.RangeIntExclusive(0, possibles.Count);
			return possibles[index];
		}

		/// <summary>
		/// Only columns that actually change are recorded: with add set, columns already present
		/// are ignored, and without it, absent columns are ignored. addedColumns holds the removed
		/// columns in the removal case.
		/// </summary>
		public void ModifySummonColumns(List<int> columns, bool add)
		{
			List<int> addedColumns = new List<int>();
			for (int i=0; i<columns.Count; ++i) {
				if (add && mSummonColumns.Contains(columns[i]) == false) {
					mSummonColumns.Add(columns[i]);
					addedColumns.Add(columns[i]);
				}else if (add == false && mSummonColumns.Contains(columns[i])) {
					mSummonColumns.Remove(columns[i]);
					addedColumns.Add(columns[i]);
				}
			}
			if (addedColumns.Count > 0) {
				// The vis command is queued under a pushed 0.75 second delay step, and the finally
				// block pops that step even if queuing throws.
				mSimWorld.SubStepManager.PushLowerAndDelayWithTime(0.75f);
				try {
					FVisCommandSummonColumn visCommand = new FVisCommandSummonColumn(ID, mSummonColumns, addedColumns, add);
					SimWorld.AddVisCommand(visCommand);
				} finally {
					mSimWorld.SubStepManager.Pop_PushLowerAndDelayWithTime();
				}
			}
		}

		/// <summary>
		/// Logs the values that must match between simulations; a secret robot is logged as Human.
		/// </summary>
		public override void SyncState()
		{
			base.SyncState();

			SyncLog("ID", ID);
			SyncLog("Type", SecretRobot ? Types.Human.ToString() : Type.ToString());
			for (int i=0; i<mAlliances.Count; ++i) {
				SyncLog("Alliance" + i, mAlliances[i].ToString());
			}
			SyncLog("Mana", Mana);
			SyncLog("ManaCap", ManaCap.Value);
			SyncLog("ManaPerTurn", ManaPerTurn.Value);
			SyncLog("HeroCardCostBonus", HeroCardCostBonus.Value);
			SyncLog("GearCardCostBonus", GearCardCostBonus.Value);
			SyncLog("SpellCardCostBonus", SpellCardCostBonus.Value);
			SyncLog("PopCount", PopCount);
			SyncLog("PopCap", PopCap.Value);
			SyncLog("CrystalHP", CrystalHitpoints);
		}

		/// <summary>
		/// Only human players get an end-game public log entry.
		/// </summary>
		public void SetGameResult(GameResults result)
		{
			GameResult = result;
			if (IsHuman) {
				FPublicLogEntryEndGame logEntry = new FPublicLogEntryEndGame(result == GameResults.Won);
				SimWorld.PublicLog(ID, logEntry);
			}
		}

		/// <summary>
		/// The write order must match the read order in LoadInternal exactly. GameTime, the damage
		/// and kill totals, mCardsPlayed, the avatar and vanity IDs, ClientGuid and
		/// StartWithSummonCardOfManaLTE are not written, so after a load they keep whatever the
		/// object already held.
		/// </summary>
		public override void SaveInternal(FSavegameWriter writer)
		{
			base.SaveInternal(writer);

			FSaveRef.WriteRef<FSimUnitCollection>(writer, mUnits);
			FSaveRef.WriteRefList<FSimUnit>(writer, mSearchableUnits);
			FSaveRef.WriteRefList<FSimUnit>(writer, mNonBuildingUnits);
			writer.WriteEnumList<Alliances>(mAlliances);
			writer.WriteEnum<Types>(mType);
			writer.Write(mName);
			writer.Write(mVisibleName);
			writer.Write(mGuildTag);
			writer.Write(mGuildName);
			writer.Write(RankedScore);
			writer.Write(mPopCount);
			writer.Write(mFuturePopCount);
			FSaveRef.WriteRef<FSimInt>(writer, mPopCap);
			writer.Write(mLastManaCollectionRound);
			writer.Write(mMana);
			FSaveRef.WriteRef<FSimInt>(writer, mManaCap);
			FSaveRef.WriteRef<FSimInt>(writer, mManaPerTurn);
			FSaveRef.WriteRef<FSimInt>(writer, mHeroCardCostBonus);
			FSaveRef.WriteRef<FSimInt>(writer, mGearCardCostBonus);
			FSaveRef.WriteRef<FSimInt>(writer, mSpellCardCostBonus);
			FSaveRef.WriteRef<FSimInt>(writer, mBaseDamageBonus);
			FSaveRef.WriteRef<FSimInt>(writer, mHeroMoveRangeBonus);
			FSaveRef.WriteRef<FSimInt>(writer, mHeroMaximumRangeBonus);
			writer.Write(mCrystalHitpoints);
			writer.Write(mStartingCrystalHitpoints);
			writer.Write(mSummonColumns);
			FSaveRef.WriteRef<FSimPiles>(writer, mPiles);
			writer.Write(mStartingHand);
			writer.Write(mStartingPowers);
			writer.WriteEnum<GameResults>(GameResult);
			writer.Write(NumberCommands);
			writer.Write(mForcedMoveMode);
			FSaveRef.WriteRefList<FSimPlayerWaveData>(writer, mWaves);
			writer.Write(VictoryPoints);
			writer.Write(FirstDrawRound);
			writer.Write(SecretRobot);
		}

		/// <summary>
		/// Each versioned block reads only if the file's FSimPlayer version is high enough. A
		/// version 8 save, for instance, skips guild tag and name (11), RankedScore (9),
		/// SecretRobot (10) and the hero range bonuses (12), but reads FirstDrawRound. Some skipped
		/// fields get explicit defaults, while others keep their current values.
		/// </summary>
		public override void LoadInternal(FSavegameReader reader)
		{
			base.LoadInternal(reader);

			int version = reader.GetVersion(typeof(FSimPlayer));
			if (version >= 3) {
				mUnits = FSaveRef.ReadRef<FSimUnitCollection>(reader);
			}else {
				// for backwards compatibility
				List<FSimUnit> oldUnits = new List<FSimUnit>();
				// Saves before version 3 stored units as a plain list; they are added into the
				// existing collection one by one.
				oldUnits = FSaveRef.ReadRefList<FSimUnit>(reader);
				for (int i=0; i<oldUnits.Count; ++i) {
					mUnits.Add(oldUnits[i]);
				}
			}
			mSearchableUnits = FSaveRef.ReadRefList<FSimUnit>(reader);
			mNonBuildingUnits = FSaveRef.ReadRefList<FSimUnit>(reader);
			mAlliances = reader.ReadEnumList<Alliances>(Alliances.None);
			mType = reader.ReadEnum<Types>(Types.None);
			mName = reader.ReadString();
			mVisibleName = reader.ReadString();
			if (version >= 11) {
				mGuildTag = reader.ReadString();
				mGuildName = reader.ReadString();
			}
			if (version >= 9) {
				RankedScore = reader.ReadInt();
			}
			mPopCount = reader.ReadInt();
			mFuturePopCount = reader.ReadInt();
			mPopCap = FSaveRef.ReadRef<FSimInt>(reader);
			if (version >= 5) {
				mLastManaCollectionRound = reader.ReadInt();
			}else {
				mLastManaCollectionRound = -1;
			}
			mMana = reader.ReadInt();
			mManaCap = FSaveRef.ReadRef<FSimInt>(reader);
			if (version >= 1) {
				mManaPerTurn = FSaveRef.ReadRef<FSimInt>(reader);
			}
			mHeroCardCostBonus = FSaveRef.ReadRef<FSimInt>(reader);
			mGearCardCostBonus = FSaveRef.ReadRef<FSimInt>(reader);
			mSpellCardCostBonus = FSaveRef.ReadRef<FSimInt>(reader);
			mBaseDamageBonus = FSaveRef.ReadRef<FSimInt>(reader);
			if (version >= 12) {
				mHeroMoveRangeBonus = FSaveRef.ReadRef<FSimInt>(reader);
				mHeroMaximumRangeBonus = FSaveRef.ReadRef<FSimInt>(reader);
			}
			mCrystalHitpoints = reader.ReadInt();
			if (version >= 7) {
				mStartingCrystalHitpoints = reader.ReadInt();
			}else {
				// Old saves get 0 here, not the -1 Init uses.
				mStartingCrystalHitpoints = 0;
			}
			mSummonColumns = reader.ReadIntList(false);
			mPiles = FSaveRef.ReadRef<FSimPiles>(reader);
			mStartingHand = reader.ReadStringList(false);
			mStartingPowers = reader.ReadStringList(false);
			GameResult = reader.ReadEnum<GameResults>(GameResults.None);
			if (version >= 2) {
				NumberCommands = reader.ReadInt();
			}else {
				NumberCommands = 0;
			}
			if (version >= 4) {
				mForcedMoveMode = reader.ReadBool();
				mWaves = FSaveRef.ReadRefList<FSimPlayerWaveData>(reader);
			}else {
				mForcedMoveMode = false;
				// Old saves have no waves; the list is cleared rather than replaced.
				mWaves.Clear();
			}
			if (version >= 6) {
				VictoryPoints = reader.ReadInt();
			}else {
				VictoryPoints = 0;
			}
			if (version >= 8) {
				FirstDrawRound = reader.ReadInt();
			}else {
				FirstDrawRound = -1;
			}
			if( version >= 10) {
				SecretRobot = reader.ReadBool();
			}
		}

		/// <summary>
		/// Same effect as the ForcedMoveMode setter.
		/// </summary>
		public void SetForcedMove(bool v)
		{
			mForcedMoveMode = v;
		}

		/// <summary>
		/// Walks the board by column and then row, sliding each unit owned by this player that can
		/// move one step toward the enemy.
		/// </summary>
		protected void DoForcedMove()
		{
			int vectorToEnemy = mSimWorld.GetVectorToFaceEnemy(mSimID.ID).x;
			int column = 0;
			if (vectorToEnemy > 1) {
				column = mSimWorld.Map.Size.x - 1;
			}

			for (int x=0; x<mSimWorld.Map.Size.x; ++x) {
				for (int z=0; z<mSimWorld.Map.Size.z; ++z) {
					FSimUnit unit = mSimWorld.GetUnitOnTile(new FPoint2(x,z));
					if (unit != null && unit.Player == this && unit.GetCanMove(true, false, true)) {
						unit.SimWorld.SlideUnit(unit, FSimWorld.SlideUnitDirections.TowardsEnemy, 1);
					}
				}
			}
		}

		/// <summary>
		/// Always switches the type to AI. Only a non-local conversion picks a new deck, drawn from
		/// the default decks by world difficulty, this player's RankedScore and the AI faction,
		/// using FRandom.Generic rather than the world's generator. If no deck comes back, the
		/// current one stays.
		/// </summary>
		public void ConvertToAI( bool forcedLocal )
		{
			SetType( FSimPlayer.Types.AI );

			ForcedLocalAI = forcedLocal;

			if( forcedLocal == false ) {
				FSimDeck randomDeck = FSim.DefaultSimDecks.GetRandomDeck( FRandom.Generic, true, SimWorld.Difficulty, RankedScore, SimWorld.AIFactionDBID);
				if( randomDeck != null ) {
					SetDeck( randomDeck, false );
				}
			}
		}

		/// <summary>
		/// Needs an AI2 for this player ID. A rank below 500 sets Easy and 1300 or above sets Hard;
		/// a rank in between, such as 800, leaves the difficulty as it was.
		/// </summary>
		public void SetSecretRobot(int rank, bool isSecretRobot = true)
		{
			SecretRobot = isSecretRobot;
			if ( rank < 500 ) {
				SimWorld.GetPlayerAI2( ID ).SetDifficulty( "Easy" );
			} else if( rank >= 1300 ) {
				SimWorld.GetPlayerAI2( ID ).SetDifficulty( "Hard" );
			}
		}

		/// <summary>
		/// Adds one point whatever unit is passed.
		/// </summary>
		public void AddBlitzPoint(FSimUnit simUnit)
		{
			VictoryPoints += 1;
		}

		/// <summary>
		/// Gathers this player's units first and blitzes them afterwards, so a unit that moves
		/// during the blitz is not found again. The scan starts at the board edge on the side
		/// opposite the x direction toward the enemy, so units farthest back act first.
		/// </summary>
		protected void DoBlitz()
		{
			List<FSimUnit> units = new List<FSimUnit>();

			int vectorToEnemy = mSimWorld.GetVectorToFaceEnemy(mSimID.ID).x;

			if (vectorToEnemy < 0) {
				for (int x=mSimWorld.Map.Size.x-1; x>=0; --x) {
					for (int z=0; z<mSimWorld.Map.Size.z; ++z) {
						FSimUnit unit = mSimWorld.GetUnitOnTile(new FPoint2(x,z));
						if (unit != null && unit.Player == this) {
							units.Add(unit);
						}
					}
				}
			}else {
				for (int x=0; x<mSimWorld.Map.Size.x; ++x) {
					for (int z=0; z<mSimWorld.Map.Size.z; ++z) {
						FSimUnit unit = mSimWorld.GetUnitOnTile(new FPoint2(x,z));
						if (unit != null && unit.Player == this) {
							units.Add(unit);
						}
					}
				}
			}

			for (int i=0; i<units.Count; ++i) {
				units[i].DoBlitz();
			}
		}
	}
}
