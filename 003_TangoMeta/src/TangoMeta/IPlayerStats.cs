/*
 * Describes one account's stats record as readable and writable properties: lifetime currency
 * totals, session data, timestamps and string-keyed counters. Global Stats cover the whole
 * account, while the Quest region keeps separate counters, some split into plain, PVP and All
 * variants. ITangoMetaDatabase.LoadPlayerStats returns this interface, and ApplyPlayerStatsChanges
 * updates stats from a list of FStatsChange.
 */
using System;
using System.Collections.Generic;

namespace TangoMeta
{
    public interface IPlayerStats
    {
		void Init();
        #region Stats

        // Analytics / Views / Usage for whole Account (all states)
        #region Global Stats
        //logins
		UInt64 LifetimeGoldEarned { get; set; }
		/// <summary>
		/// Earned and spent are kept as separate unsigned 64-bit totals for each of gold, gems and
		/// ink, so neither total can hold a negative value.
		/// </summary>
		UInt64 LifetimeGoldSpent { get; set; }
		UInt64 LifetimeGemsEarned { get; set; }
		UInt64 LifetimeGemsSpent { get; set; }
		UInt64 LifetimeInkEarned { get; set; }
		UInt64 LifetimeInkSpent { get; set; }
        /// <summary>
        /// SessionCount counts sessions; LastSessionToken holds a UInt64 of the same kind as the
        /// session tokens ITangoMetaDatabase looks sessions up by.
        /// </summary>
        UInt64 SessionCount { get; set; }
        DateTime LastSessionOnLocalTime { get; set; }
        UInt64 LastSessionToken { get; set; }

        DateTime InstallationOnLocalTime { get; set; }
        DateTime AccountCreationOnLocalTime { get; set; }
        DateTime AccountRegistrationOnLocalTime { get; set; }

        /// <summary>
        /// Counter maps pair a string key with a UInt64 count, and their setters let a whole map be
        /// replaced at once.
        /// </summary>
        Dictionary<string, UInt64> GamesPlayed { get; set; }
        Dictionary<string, UInt64> GamesPlayedUntilWin { get; set; }
        Dictionary<string, UInt64> GamesWon { get; set; }
        /// <summary>
        /// CardsEncountered is a list of names with no counts, unlike the maps around it.
        /// </summary>
        List<string> CardsEncountered { get; set; }
        Dictionary<string, UInt64> CardsPlayed { get; set; }
        Dictionary<string, UInt64> FactionsPlayed { get; set; }
        Dictionary<string, UInt64> FactionsWon { get; set; }
        Dictionary<string, UInt64> CardsDiscarded { get; set; }

        Dictionary<string, UInt64> CardPacksBought { get; set; }
        Dictionary<string, UInt64> CardPacksOpened { get; set; }
        Dictionary<string, UInt64> QuestsCompleted { get; set; }
        Dictionary<string, UInt64> UIViewed { get; set; }
        Dictionary<string, UInt64> CardsEarned { get; set; }
        UInt64 DamageDone { get; set; }
        UInt64 CrystalDamageDone { get; set; }
        UInt64 HeroesKilled { get; set; }

        Dictionary<string, UInt64> EggsHatched { get; set; }
        Dictionary<string, UInt64> RecipesCrafted { get; set; }

        Dictionary<string, UInt64> MiscStats { get; set; }
        /// <summary>
        /// LevelGroupStartTime stores its times as UInt64 values, not as DateTime like the event
        /// fields.
        /// </summary>
        Dictionary<string, UInt64> LevelGroupStartTime { get; set; }
        Dictionary<string, UInt64> LevelGroupFinishCount { get; set; }

        #endregion Global Stats

        #region Quest Specific State Stats
        Dictionary<string, UInt64> QuestGamesPlayed { get; set; }
        Dictionary<string, UInt64> QuestGamesPlayedUntilWin { get; set; }
        Dictionary<string, UInt64> QuestGamesWon { get; set; }
        /// <summary>
        /// PVP and All variants sit beside the plain quest counters, so a quest stat can be tracked
        /// for each scope.
        /// </summary>
        Dictionary<string, UInt64> QuestGamesWonPVP { get; set; }
        Dictionary<string, UInt64> QuestFirstWins { get; set; }
        List<string> QuestCardsEncountered { get; set; }
        Dictionary<string, UInt64> QuestCardsPlayed { get; set; }
        Dictionary<string, UInt64> QuestCardsPlayedPVP { get; set; }
        Dictionary<string, UInt64> QuestCardsPlayedAll { get; set; }
        Dictionary<string, UInt64> QuestFactionsPlayed { get; set; }
        Dictionary<string, UInt64> QuestFactionsWon { get; set; }
        Dictionary<string, UInt64> QuestCardsDiscarded { get; set; }

        Dictionary<string, UInt64> QuestMiscStats { get; set; }

        UInt64 QuestDamageDone { get; set; }
        UInt64 QuestDamageDonePVP { get; set; }
        UInt64 QuestDamageDoneAll { get; set; }

        UInt64 QuestCrystalDamageDone { get; set; }
        UInt64 QuestCrystalDamageDonePVP { get; set; }
        UInt64 QuestCrystalDamageDoneAll { get; set; }

        UInt64 QuestHeroesKilled { get; set; }
        UInt64 QuestHeroesKilledAll { get; set; }
        #endregion Quest Specific State Stats

        #region Events
        /// <summary>
        /// The event timestamps record first and last occurrences, and all are named as local time
        /// rather than UTC.
        /// </summary>
        DateTime FirstSessionOnLocalTime { get; set; }

        DateTime FirstPurchaseOnLocalTime { get; set; }
        DateTime LastPurchaseOnLocalTime { get; set; }

        DateTime FirstHardCurrencySpendOnLocalTime { get; set; }
        DateTime FirstSoftCurrencySpendOnLocalTime { get; set; }
        DateTime FirstInkSpendOnLocalTime { get; set; }
        DateTime LastHardCurrencySpendOnLocalTime { get; set; }
        DateTime LastSoftCurrencySpendOnLocalTime { get; set; }
        DateTime LastInkSpendOnLocalTime { get; set; }
        #endregion Events

        #region LookupTables
        /// <summary>
        /// RealCurrencySpent and HardCurrencyPurchased are plain UInt64 totals; ClientActionCount
        /// maps a string key to a count.
        /// </summary>
        UInt64 RealCurrencySpent { get; set; }
        UInt64 HardCurrencyPurchased { get; set; }
        Dictionary<string, UInt64> ClientActionCount { get; set; }
        #endregion LookupTables
        #endregion Stats
    }
}
