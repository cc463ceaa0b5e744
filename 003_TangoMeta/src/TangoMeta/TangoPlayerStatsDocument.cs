/*
 * Holds a player's lifetime currency totals, session and spend timestamps, and many string-keyed
 * counters, and converts them to and from a versioned binary layout. Init creates an empty
 * container for each null collection, and both constructors call it, so a fresh document starts
 * with no null collections. The copy constructor then swaps in any non-null collections from
 * another IPlayerStats. BinWrite always emits the current layout: the version, then every field in
 * a fixed order. BinRead follows the same order and skips the fields that the stored version
 * predates. The read order and the write order must therefore be changed together.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TangoSim;

namespace TangoMeta
{
    /// <summary>
    /// Player statistics used to determine hard currency offer eligibility
    /// </summary>
    public class TangoPlayerStatsDocument : IPlayerStats, IBinReadWrite
    {
        #region Binary compatibility
        /// <summary>
        /// Each threshold gates fields in BinRead. Version 1 and up adds the four ink fields.
        /// Version 2 and up adds QuestCardsPlayedAll, QuestCrystalDamageDoneAll and
        /// QuestHeroesKilledAll. Version 3 and up adds QuestDamageDoneAll.
        /// </summary>
        private const UInt32 cInkVersion  = 1;
        private const UInt32 cKetsaliHackVersion = 2;
        private const UInt32 cQuestDamageDoneAllVersion = 3;
        /// <summary>
        /// Equal to the highest threshold because BinWrite always writes every field. A new field
        /// needs a new threshold, this value raised to match, and its read placed under that
        /// threshold at the same position where it is written.
        /// </summary>
        private const UInt32 cCurrentBinaryVersion = 3;
        #endregion

        /// <summary>
        /// The lifetime totals are unsigned 64-bit counters that this class only copies and
        /// serializes; it never increments them.
        /// </summary>
        public UInt64 LifetimeGoldEarned { get; set; }
        public UInt64 LifetimeGoldSpent { get; set; }
        public UInt64 LifetimeGemsEarned { get; set; }
        public UInt64 LifetimeGemsSpent { get; set; }
        public UInt64 LifetimeInkEarned { get; set; }
        public UInt64 LifetimeInkSpent { get; set; }
        public UInt64 SessionCount { get; set; }
        public DateTime LastSessionOnLocalTime { get; set; }            // We don't care about timezones many players spend money based on when they play
        /// <summary>
        /// Stored and serialized as a plain ulong; nothing in this class interprets it.
        /// </summary>
        public UInt64 LastSessionToken { get; set; }
        public DateTime InstallationOnLocalTime { get; set; }           // We don't care about timezones many players spend money based on when they play and there's no timezone for falling gems
        public DateTime AccountCreationOnLocalTime { get; set; }        // Many players would spend differently based on when their account was created (i.e. black friday) DateTime.UtcNow - no server variable in the stats for use.
        public DateTime AccountRegistrationOnLocalTime { get; set; }    // Many players would spend differently based on when their account was created (i.e. black friday) DateTime.UtcNow - no server variable in the stats for use.
        /// <summary>
        /// Every string-keyed dictionary maps a key to a ulong count. This class adds no entries;
        /// it only copies, initializes and serializes them.
        /// </summary>
        public Dictionary<string, UInt64> GamesPlayed { get; set; }
        public Dictionary<string, UInt64> GamesPlayedUntilWin { get; set; }
        public Dictionary<string, UInt64> GamesWon { get; set; }
        public List<string> CardsEncountered { get; set; }              // Database id list of cards they have seen too
        public Dictionary<string, UInt64> CardsPlayed { get; set; }
        public Dictionary<string, UInt64> FactionsPlayed { get; set; }
        public Dictionary<string, UInt64> FactionsWon { get; set; }
        public Dictionary<string, UInt64> CardsDiscarded { get; set; }
        public Dictionary<string, UInt64> CardPacksBought { get; set; }
        public Dictionary<string, UInt64> CardPacksOpened { get; set; }
        public Dictionary<string, UInt64> QuestsCompleted { get; set; }
        public Dictionary<string, UInt64> UIViewed { get; set; }
        public Dictionary<string, UInt64> CardsEarned { get; set; }
        public UInt64 DamageDone { get; set; }
        public UInt64 CrystalDamageDone { get; set; }
        public UInt64 HeroesKilled { get; set; }
        public Dictionary<string, UInt64> EggsHatched { get; set; }
        public Dictionary<string, UInt64> RecipesCrafted { get; set; }
        public Dictionary<string, UInt64> MiscStats { get; set; }               // Anything else
        /// <summary>
        /// Unlike the DateTime fields, these per-key start times are stored as ulong values, and
        /// this class sets no unit for them.
        /// </summary>
        public Dictionary<string, UInt64> LevelGroupStartTime { get; set; }
        public Dictionary<string, UInt64> LevelGroupFinishCount { get; set; }

        /// <summary>
        /// The quest counters mirror the general ones, with separate PVP and All variants. No value
        /// here is derived from another; each is copied or read on its own.
        /// </summary>
        public Dictionary<string, UInt64> QuestGamesPlayed { get; set; }
        public Dictionary<string, UInt64> QuestGamesPlayedUntilWin { get; set; }
        public Dictionary<string, UInt64> QuestGamesWon { get; set; }
        public Dictionary<string, UInt64> QuestGamesWonPVP { get; set; }
        public Dictionary<string, UInt64> QuestFirstWins { get; set; }
        public List<string> QuestCardsEncountered { get; set; }
        public Dictionary<string, UInt64> QuestCardsPlayed { get; set; }
        public Dictionary<string, UInt64> QuestCardsPlayedPVP { get; set; }
        /// <summary>
        /// QuestCardsPlayedAll exists only in streams of version 2 and up. A blank document that
        /// reads an older stream keeps the empty dictionary from Init.
        /// </summary>
        public Dictionary<string, UInt64> QuestCardsPlayedAll { get; set; }
        public Dictionary<string, UInt64> QuestFactionsPlayed { get; set; }
        public Dictionary<string, UInt64> QuestFactionsWon { get; set; }
        public Dictionary<string, UInt64> QuestCardsDiscarded { get; set; }
        public Dictionary<string, UInt64> QuestMiscStats { get; set; }
        public UInt64 QuestDamageDone { get; set; }
        public UInt64 QuestDamageDonePVP { get; set; }
        /// <summary>
        /// Read only from version 3 streams. After an older stream is read it keeps its earlier
        /// value, which is 0 on a new document.
        /// </summary>
        public UInt64 QuestDamageDoneAll { get; set; }
        public UInt64 QuestCrystalDamageDone { get; set; }
        public UInt64 QuestCrystalDamageDonePVP { get; set; }
        /// <summary>
        /// This field and QuestHeroesKilledAll are read only from version 2 streams, like
        /// QuestCardsPlayedAll.
        /// </summary>
        public UInt64 QuestCrystalDamageDoneAll { get; set; }
        public UInt64 QuestHeroesKilled { get; set; }
        public UInt64 QuestHeroesKilledAll { get; set; }                        // everything
        /// <summary>
        /// On a blank document, unset DateTime fields hold default(DateTime), that is
        /// DateTime.MinValue.
        /// </summary>
        public DateTime FirstSessionOnLocalTime { get; set; }
        public DateTime FirstPurchaseOnLocalTime { get; set; }
        public DateTime LastPurchaseOnLocalTime { get; set; }
        public DateTime FirstHardCurrencySpendOnLocalTime { get; set; }
        public DateTime FirstSoftCurrencySpendOnLocalTime { get; set; }
        /// <summary>
        /// The two ink dates are read only from version 1 streams. In the binary layout they come
        /// after LastSoftCurrencySpendOnLocalTime, not in declaration order.
        /// </summary>
        public DateTime FirstInkSpendOnLocalTime { get; set; }
        public DateTime LastHardCurrencySpendOnLocalTime { get; set; }
        public DateTime LastSoftCurrencySpendOnLocalTime { get; set; }
        public DateTime LastInkSpendOnLocalTime { get; set; }

        // Real currency spent and hard currency purchased are both stored in hard currency (i.e. about 0.5 cents per gem)
        public UInt64 RealCurrencySpent { get; set; }
        public UInt64 HardCurrencyPurchased { get; set; }

        /// <summary>
        /// ClientActionCount is the last field in both the write order and the read order, so a
        /// field appended after it must go at the end of both methods.
        /// </summary>
        public Dictionary<string, UInt64> ClientActionCount { get; set; }

        /// <summary>
        /// Convert from the default FPlayerStats into our overloaded one with useful properties
        /// </summary>
        /// <param name="other"></param>
        public TangoPlayerStatsDocument(IPlayerStats other)
        {
            // Init runs first, so any collection the source leaves null stays an empty container.
            // The guarded assignments below then take the source's own collection instances, so
            // both objects share those collections and a change made through either one is seen by
            // both.
            Init();

            // Simple
            this.LifetimeGoldEarned = other.LifetimeGoldEarned;
            // Scalars and DateTimes are value types, so these copies do not change when the source
            // changes.
            this.LifetimeGoldSpent = other.LifetimeGoldSpent;
            this.LifetimeGemsEarned = other.LifetimeGemsEarned;
            this.LifetimeGemsSpent = other.LifetimeGemsSpent;
            this.LifetimeInkEarned = other.LifetimeInkEarned;
            this.LifetimeInkSpent = other.LifetimeInkSpent;
            this.SessionCount = other.SessionCount;
            this.LastSessionOnLocalTime = other.LastSessionOnLocalTime;
            this.LastSessionToken = other.LastSessionToken;
            this.InstallationOnLocalTime = other.InstallationOnLocalTime;
            this.AccountCreationOnLocalTime = other.AccountCreationOnLocalTime;
            this.AccountRegistrationOnLocalTime = other.AccountRegistrationOnLocalTime;

            // Dictionaries
            if (other.GamesPlayed != null)
                this.GamesPlayed = other.GamesPlayed;

            if (other.GamesPlayedUntilWin != null)
                this.GamesPlayedUntilWin = other.GamesPlayedUntilWin;

            // Each guarded assignment keeps Init's empty container when the source's collection is
            // null. For example, a source with a null GamesWon yields an empty, non-null GamesWon
            // here.
            if (other.GamesWon != null)
                this.GamesWon = other.GamesWon;

            // CardsEncountered is a list rather than a dictionary, but it follows the same
            // null-guarded, shared-reference rule.
            if (other.CardsEncountered != null)
                this.CardsEncountered = other.CardsEncountered;

            if (other.CardsPlayed != null)
                this.CardsPlayed = other.CardsPlayed;

            if (other.FactionsPlayed != null)
                this.FactionsPlayed = other.FactionsPlayed;

            if (other.FactionsWon != null)
                this.FactionsWon = other.FactionsWon;

            if (other.CardsDiscarded != null)
                this.CardsDiscarded = other.CardsDiscarded;

            if (other.CardPacksBought != null)
                this.CardPacksBought = other.CardPacksBought;

            if (other.CardPacksOpened != null)
                this.CardPacksOpened = other.CardPacksOpened;

            if (other.QuestsCompleted != null)
                this.QuestsCompleted = other.QuestsCompleted;

            if (other.UIViewed != null)
                this.UIViewed = other.UIViewed;

            if (other.CardsEarned != null)
                this.CardsEarned = other.CardsEarned;

            // Damage and kill totals are plain values, so they need no null guard.
            this.DamageDone = other.DamageDone;
            this.CrystalDamageDone = other.CrystalDamageDone;
            this.HeroesKilled = other.HeroesKilled;

            if (other.EggsHatched != null)
                this.EggsHatched = other.EggsHatched;

            if (other.RecipesCrafted != null)
                this.RecipesCrafted = other.RecipesCrafted;

            if (other.MiscStats != null)
                this.MiscStats = other.MiscStats;

            if (other.LevelGroupStartTime != null)
                this.LevelGroupStartTime = other.LevelGroupStartTime;

            if (other.LevelGroupFinishCount != null)
                this.LevelGroupFinishCount = other.LevelGroupFinishCount;

            // The quest collections follow the same guarded pattern as the general ones above.
            if (other.QuestGamesPlayed != null)
                this.QuestGamesPlayed = other.QuestGamesPlayed;

            if (other.QuestGamesPlayedUntilWin != null)
                this.QuestGamesPlayedUntilWin = other.QuestGamesPlayedUntilWin;

            if (other.QuestGamesWon != null)
                this.QuestGamesWon = other.QuestGamesWon;

            if (other.QuestGamesWonPVP != null)
                this.QuestGamesWonPVP = other.QuestGamesWonPVP;

            if (other.QuestFirstWins != null)
                this.QuestFirstWins = other.QuestFirstWins;

            if (other.QuestCardsEncountered != null)
                this.QuestCardsEncountered = other.QuestCardsEncountered;

            if (other.QuestCardsPlayed != null)
                this.QuestCardsPlayed = other.QuestCardsPlayed;

            if (other.QuestCardsPlayedPVP != null)
                this.QuestCardsPlayedPVP = other.QuestCardsPlayedPVP;

            if (other.QuestCardsPlayedAll != null)
                this.QuestCardsPlayedAll = other.QuestCardsPlayedAll;

            if (other.QuestFactionsPlayed != null)
                this.QuestFactionsPlayed = other.QuestFactionsPlayed;

            if (other.QuestFactionsWon != null)
                this.QuestFactionsWon = other.QuestFactionsWon;

            if (other.QuestCardsDiscarded != null)
                this.QuestCardsDiscarded = other.QuestCardsDiscarded;

            if (other.QuestCardsEncountered != null)
                this.QuestCardsEncountered = other.QuestCardsEncountered;

            if (other.QuestCardsEncountered != null)
                this.QuestCardsEncountered = other.QuestCardsEncountered;

            if (other.QuestMiscStats != null)
                this.QuestMiscStats = other.QuestMiscStats;

            this.QuestDamageDone = other.QuestDamageDone;
            this.QuestDamageDonePVP = other.QuestDamageDonePVP;
            // This takes the source's QuestDamageDoneAll.
            this.QuestDamageDoneAll = other.QuestDamageDoneAll;

            this.QuestCrystalDamageDone = other.QuestCrystalDamageDone;
            this.QuestCrystalDamageDonePVP = other.QuestCrystalDamageDonePVP;
            this.QuestCrystalDamageDoneAll = other.QuestCrystalDamageDoneAll;

            this.QuestHeroesKilled = other.QuestHeroesKilled;
            this.QuestHeroesKilledAll = other.QuestHeroesKilledAll;

            // Generate DateTimes
            this.FirstSessionOnLocalTime = other.FirstSessionOnLocalTime; 
            // DateTime values are copied as they are, with no conversion between local and UTC
            // kinds.
            this.FirstPurchaseOnLocalTime = other.FirstPurchaseOnLocalTime; 
            this.LastPurchaseOnLocalTime = other.LastPurchaseOnLocalTime;
            this.FirstHardCurrencySpendOnLocalTime = other.FirstHardCurrencySpendOnLocalTime; 
            this.FirstSoftCurrencySpendOnLocalTime = other.FirstSoftCurrencySpendOnLocalTime; 
            this.FirstInkSpendOnLocalTime = other.FirstInkSpendOnLocalTime; 
            this.LastHardCurrencySpendOnLocalTime = other.LastHardCurrencySpendOnLocalTime; 
            this.LastSoftCurrencySpendOnLocalTime = other.LastSoftCurrencySpendOnLocalTime; 
            this.LastInkSpendOnLocalTime = other.LastInkSpendOnLocalTime;

            // Integers
            this.RealCurrencySpent = other.RealCurrencySpent;
            this.HardCurrencyPurchased = other.HardCurrencyPurchased;

            // ClientActionCount is handled last, with the same null guard as the other
            // dictionaries.
            if (other.ClientActionCount != null)
                this.ClientActionCount = other.ClientActionCount;
        }

        /// <summary>
        /// Blank constructor - initialize all members 
        /// </summary>
        public TangoPlayerStatsDocument()
        {
            // Leaves every numeric field at 0 and every DateTime at default(DateTime), with all
            // collections empty but non-null.
            Init();
        }

        /// <summary>
        /// Init all the containers
        /// </summary>
        public void Init()
        {
            // Each check fills only a null collection, so calling Init again keeps existing
            // contents. For example, a GamesPlayed holding three keys still holds them afterwards.
            if (GamesPlayed == null)
                GamesPlayed = new Dictionary<string, UInt64>();

            if (GamesPlayedUntilWin == null)
                GamesPlayedUntilWin = new Dictionary<string, UInt64>();

            if (GamesWon == null)
                GamesWon = new Dictionary<string, UInt64>();

            // The two encountered-card collections are lists; every other collection is a
            // string-to-ulong dictionary.
            if (CardsEncountered == null)
                CardsEncountered = new List<string>();

            if (CardsPlayed == null)
                CardsPlayed = new Dictionary<string, UInt64>();

            if (FactionsPlayed == null)
                FactionsPlayed = new Dictionary<string, UInt64>();

            if (FactionsWon == null)
                FactionsWon = new Dictionary<string, UInt64>();

            if (CardsDiscarded == null)
                CardsDiscarded = new Dictionary<string, UInt64>();

            if (CardPacksBought == null)
                CardPacksBought = new Dictionary<string, UInt64>();

            if (CardPacksOpened == null)
                CardPacksOpened = new Dictionary<string, UInt64>();

            if (QuestsCompleted == null)
                QuestsCompleted = new Dictionary<string, UInt64>();

            if (UIViewed == null)
                UIViewed = new Dictionary<string, UInt64>();

            if (CardsEarned == null)
                CardsEarned = new Dictionary<string, UInt64>();

            if (EggsHatched == null)
                EggsHatched = new Dictionary<string, UInt64>();

            if (RecipesCrafted == null)
                RecipesCrafted = new Dictionary<string, UInt64>();

            if (MiscStats == null)
                MiscStats = new Dictionary<string, UInt64>();

            if (LevelGroupStartTime == null)
                LevelGroupStartTime = new Dictionary<string, UInt64>();

            if (LevelGroupFinishCount == null)
                LevelGroupFinishCount = new Dictionary<string, UInt64>();

            if (QuestGamesPlayed == null)
                QuestGamesPlayed = new Dictionary<string, UInt64>();

            if (QuestGamesPlayedUntilWin == null)
                QuestGamesPlayedUntilWin = new Dictionary<string, UInt64>();

            if (QuestGamesWon == null)
                QuestGamesWon = new Dictionary<string, UInt64>();

            if (QuestGamesWonPVP == null)
                QuestGamesWonPVP = new Dictionary<string, UInt64>();

            if (QuestFirstWins == null)
                QuestFirstWins = new Dictionary<string, UInt64>();

            if (QuestCardsEncountered == null)
                QuestCardsEncountered = new List<string>();

            if (QuestCardsPlayed == null)
                QuestCardsPlayed = new Dictionary<string, UInt64>();

            if (QuestCardsPlayedPVP == null)
                QuestCardsPlayedPVP = new Dictionary<string, UInt64>();

            if (QuestCardsPlayedAll == null)
                QuestCardsPlayedAll = new Dictionary<string, UInt64>();

            if (QuestFactionsPlayed == null)
                QuestFactionsPlayed = new Dictionary<string, UInt64>();

            if (QuestFactionsWon == null)
                QuestFactionsWon = new Dictionary<string, UInt64>();

            if (QuestCardsDiscarded == null)
                QuestCardsDiscarded = new Dictionary<string, UInt64>();

            if (QuestMiscStats == null)
                QuestMiscStats = new Dictionary<string, UInt64>();

            // After this check, every collection property declared above is created when null. A
            // new collection property needs its own check here, or it stays null on a blank
            // document.
            if (ClientActionCount == null)
                ClientActionCount = new Dictionary<string, UInt64>();
        }

        /// <summary>
        /// Read the object from an FBinReader
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        public bool BinRead(FBinReader reader)
        {
            // Version check
            UInt32 version = reader.ReadUInt();

            // Read this object from the reader
            this.LifetimeGoldEarned = reader.ReadUlong();
            // Fields follow in the exact order that BinWrite emits them, and each read replaces
            // the current value. A read placed out of order shifts every later value.
            this.LifetimeGoldSpent = reader.ReadUlong();
            this.LifetimeGemsEarned = reader.ReadUlong();
            this.LifetimeGemsSpent = reader.ReadUlong();
            // Version 0 streams lack the lifetime ink totals. In that case the ulong after
            // LifetimeGemsSpent is SessionCount, and the ink totals keep their prior values.
            if (version >= cInkVersion)
            {
                this.LifetimeInkEarned = reader.ReadUlong();
                this.LifetimeInkSpent = reader.ReadUlong();
            }
            this.SessionCount = reader.ReadUlong();
            // The session, installation, account creation and registration times are read as
            // DateTime values in declaration order, with LastSessionToken between the first two.
            this.LastSessionOnLocalTime = reader.ReadDateTime();
            this.LastSessionToken = reader.ReadUlong();
            this.InstallationOnLocalTime = reader.ReadDateTime();
            this.AccountCreationOnLocalTime = reader.ReadDateTime();
            this.AccountRegistrationOnLocalTime = reader.ReadDateTime();
            // Each collection read replaces the property with whatever the reader returns,
            // discarding the container that Init created.
            this.GamesPlayed = reader.ReadStringUlongDictionary();
            this.GamesPlayedUntilWin = reader.ReadStringUlongDictionary();
            this.GamesWon = reader.ReadStringUlongDictionary();
            // CardsEncountered is read as a string list in the middle of the dictionaries,
            // matching its write position.
            this.CardsEncountered = reader.ReadStringList();
            this.CardsPlayed = reader.ReadStringUlongDictionary();
            this.FactionsPlayed = reader.ReadStringUlongDictionary();
            this.FactionsWon = reader.ReadStringUlongDictionary();
            this.CardsDiscarded = reader.ReadStringUlongDictionary();
            this.CardPacksBought = reader.ReadStringUlongDictionary();
            this.CardPacksOpened = reader.ReadStringUlongDictionary();
            this.QuestsCompleted = reader.ReadStringUlongDictionary();
            this.UIViewed = reader.ReadStringUlongDictionary();
            this.CardsEarned = reader.ReadStringUlongDictionary();
            this.DamageDone = reader.ReadUlong();
            this.CrystalDamageDone = reader.ReadUlong();
            this.HeroesKilled = reader.ReadUlong();
            this.EggsHatched = reader.ReadStringUlongDictionary();
            this.RecipesCrafted = reader.ReadStringUlongDictionary();
            this.MiscStats = reader.ReadStringUlongDictionary();
            this.LevelGroupStartTime = reader.ReadStringUlongDictionary();
            this.LevelGroupFinishCount = reader.ReadStringUlongDictionary();
            this.QuestGamesPlayed = reader.ReadStringUlongDictionary();
            this.QuestGamesPlayedUntilWin = reader.ReadStringUlongDictionary();
            this.QuestGamesWon = reader.ReadStringUlongDictionary();
            this.QuestGamesWonPVP = reader.ReadStringUlongDictionary();
            this.QuestFirstWins = reader.ReadStringUlongDictionary();
            // QuestCardsEncountered is likewise read as a string list at its write position,
            // between QuestFirstWins and QuestCardsPlayed.
            this.QuestCardsEncountered = reader.ReadStringList();
            this.QuestCardsPlayed = reader.ReadStringUlongDictionary();
            this.QuestCardsPlayedPVP = reader.ReadStringUlongDictionary();
            // For a version 1 stream this read is skipped, so the dictionary read after
            // QuestCardsPlayedPVP is QuestFactionsPlayed.
            if (version >= cKetsaliHackVersion)
                this.QuestCardsPlayedAll = reader.ReadStringUlongDictionary();
            this.QuestFactionsPlayed = reader.ReadStringUlongDictionary();
            this.QuestFactionsWon = reader.ReadStringUlongDictionary();
            this.QuestCardsDiscarded = reader.ReadStringUlongDictionary();
            this.QuestMiscStats = reader.ReadStringUlongDictionary();
            this.QuestDamageDone = reader.ReadUlong();
            this.QuestDamageDonePVP = reader.ReadUlong();
            // Only version 3 streams carry QuestDamageDoneAll. For a version 2 stream, the ulong
            // after QuestDamageDonePVP is QuestCrystalDamageDone.
            if (version >= cQuestDamageDoneAllVersion)
                QuestDamageDoneAll = reader.ReadUlong();
            this.QuestCrystalDamageDone = reader.ReadUlong();
            this.QuestCrystalDamageDonePVP = reader.ReadUlong();
            // Same version 2 gate as QuestCardsPlayedAll. Each of these extra ulongs sits right
            // after its base or PVP counterpart.
            if (version >= cKetsaliHackVersion)
                this.QuestCrystalDamageDoneAll = reader.ReadUlong();
            // QuestHeroesKilled is read for every version; only its All counterpart is gated.
            this.QuestHeroesKilled = reader.ReadUlong();
            if (version >= cKetsaliHackVersion)
                this.QuestHeroesKilledAll = reader.ReadUlong();
            this.FirstSessionOnLocalTime = reader.ReadDateTime(); 
            this.FirstPurchaseOnLocalTime = reader.ReadDateTime(); 
            this.LastPurchaseOnLocalTime = reader.ReadDateTime();
            this.FirstHardCurrencySpendOnLocalTime = reader.ReadDateTime(); 
            this.FirstSoftCurrencySpendOnLocalTime = reader.ReadDateTime();
            this.LastHardCurrencySpendOnLocalTime = reader.ReadDateTime(); 
            this.LastSoftCurrencySpendOnLocalTime = reader.ReadDateTime(); 
            // The ink dates come after the soft-currency dates in the stream, matching BinWrite,
            // and are skipped for version 0.
            if (version >= cInkVersion)
            {
                this.FirstInkSpendOnLocalTime = reader.ReadDateTime(); 
                this.LastInkSpendOnLocalTime = reader.ReadDateTime();
            }
            // The two currency totals and ClientActionCount are read for every version.
            this.RealCurrencySpent = reader.ReadUlong();
            this.HardCurrencyPurchased = reader.ReadUlong();
            this.ClientActionCount = reader.ReadStringUlongDictionary();

            // Returns true on every path; this method reports no read failure of its own.
            return true;
        }

        /// <summary>
        /// Write the object to an FBinWriter
        /// </summary>
        /// <param name="writer"></param>
        public void BinWrite(FBinWriter writer)
        {
            // This object's version first so that we can read it first and determine how to read in the rest
            writer.Write(cCurrentBinaryVersion);

            // Write this object to the writer
            writer.Write(this.LifetimeGoldEarned);
            // Every field is written unconditionally, so the output is always the version 3
            // layout, which BinRead reads in full.
            writer.Write(this.LifetimeGoldSpent);
            writer.Write(this.LifetimeGemsEarned);
            writer.Write(this.LifetimeGemsSpent);
            // The ink totals sit between the gem totals and SessionCount, where BinRead expects
            // them for version 1 and up.
            writer.Write(this.LifetimeInkEarned);
            writer.Write(this.LifetimeInkSpent);
            writer.Write(this.SessionCount);
            writer.Write(this.LastSessionOnLocalTime);
            writer.Write(this.LastSessionToken);
            writer.Write(this.InstallationOnLocalTime);
            writer.Write(this.AccountCreationOnLocalTime);
            writer.Write(this.AccountRegistrationOnLocalTime);
            // Collections go to the writer overloads for string-ulong dictionaries and string
            // lists; the matching reads are ReadStringUlongDictionary and ReadStringList.
            writer.Write(this.GamesPlayed);
            writer.Write(this.GamesPlayedUntilWin);
            writer.Write(this.GamesWon);
            writer.Write(this.CardsEncountered);
            writer.Write(this.CardsPlayed);
            writer.Write(this.FactionsPlayed);
            writer.Write(this.FactionsWon);
            writer.Write(this.CardsDiscarded);
            writer.Write(this.CardPacksBought);
            writer.Write(this.CardPacksOpened);
            writer.Write(this.QuestsCompleted);
            writer.Write(this.UIViewed);
            writer.Write(this.CardsEarned);
            writer.Write(this.DamageDone);
            writer.Write(this.CrystalDamageDone);
            writer.Write(this.HeroesKilled);
            writer.Write(this.EggsHatched);
            writer.Write(this.RecipesCrafted);
            writer.Write(this.MiscStats);
            writer.Write(this.LevelGroupStartTime);
            writer.Write(this.LevelGroupFinishCount);
            writer.Write(this.QuestGamesPlayed);
            writer.Write(this.QuestGamesPlayedUntilWin);
            writer.Write(this.QuestGamesWon);
            writer.Write(this.QuestGamesWonPVP);
            writer.Write(this.QuestFirstWins);
            writer.Write(this.QuestCardsEncountered);
            writer.Write(this.QuestCardsPlayed);
            writer.Write(this.QuestCardsPlayedPVP);
            // Written between QuestCardsPlayedPVP and QuestFactionsPlayed, the same slot that
            // BinRead reads under the version 2 gate.
            writer.Write(this.QuestCardsPlayedAll);
            writer.Write(this.QuestFactionsPlayed);
            writer.Write(this.QuestFactionsWon);
            writer.Write(this.QuestCardsDiscarded);
            writer.Write(this.QuestMiscStats);
            writer.Write(this.QuestDamageDone);
            writer.Write(this.QuestDamageDonePVP);
            // QuestDamageDoneAll follows QuestDamageDonePVP, matching the version 3 read.
            writer.Write(this.QuestDamageDoneAll);
            writer.Write(this.QuestCrystalDamageDone);
            writer.Write(this.QuestCrystalDamageDonePVP);
            writer.Write(this.QuestCrystalDamageDoneAll);
            writer.Write(this.QuestHeroesKilled);
            // QuestHeroesKilledAll follows QuestHeroesKilled, where BinRead reads it under the
            // version 2 gate.
            writer.Write(this.QuestHeroesKilledAll);
            writer.Write(this.FirstSessionOnLocalTime);
            writer.Write(this.FirstPurchaseOnLocalTime);
            writer.Write(this.LastPurchaseOnLocalTime);
            writer.Write(this.FirstHardCurrencySpendOnLocalTime);
            writer.Write(this.FirstSoftCurrencySpendOnLocalTime);
            writer.Write(this.LastHardCurrencySpendOnLocalTime);
            writer.Write(this.LastSoftCurrencySpendOnLocalTime);
            // The ink dates are written last among the dates, not in declaration order, to match
            // BinRead.
            writer.Write(this.FirstInkSpendOnLocalTime);
            writer.Write(this.LastInkSpendOnLocalTime);
            writer.Write(this.RealCurrencySpent);
            writer.Write(this.HardCurrencyPurchased);
            // ClientActionCount closes the record, so any field added after it needs a matching
            // read at the end of BinRead.
            writer.Write(this.ClientActionCount);
        }
    }
}
