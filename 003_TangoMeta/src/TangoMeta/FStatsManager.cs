/*
 * Changes player stats by name through reflection on IPlayerStats. Each Increment or Set builds an
 * FStatsChange stamped with the current UTC time, or with a given timestamp. Change applies that
 * FStatsChange to the held stats object at once, then passes it to the change handler if one is
 * set. ApplyChanges sends a list of changes through the same static Apply but skips the handler,
 * so replayed changes are not reported again. Apply picks the effect from the property's type, and
 * an unknown name or a null stats object only logs a warning.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace TangoMeta
{
    /// <summary>
    /// Changes the player stats by IPlayerStats property name. Each change is applied to the stats
    /// at once and handed to the change handler as an FStatsChange, which the server stores and the
    /// client replays through ApplyChanges.
    /// </summary>
    public class FStatsManager
    {
        protected IPlayerStats mPlayerStats;
        /// <summary>
        /// This stays null until SetStateChangeHandler is called; after that, Change passes each
        /// new change to it once the change is applied.
        /// </summary>
        protected Action<FStatsChange> mOnStatsChange;

        public FStatsManager(IPlayerStats playerStats)
        {
            mPlayerStats = playerStats;
        }

        public IPlayerStats PlayerStatsReadable
        {
            get { return mPlayerStats; }
        }

        /// <summary>
        /// Later changes go to the new object; changes already made stay on the old one.
        /// </summary>
        public void SetPlayerStats(IPlayerStats playerStats)
        {
            mPlayerStats = playerStats;
        }

        public void SetStateChangeHandler(Action<FStatsChange> changeHandler)
        {
            mOnStatsChange = changeHandler;
        }

        public void Increment(string propertyName, ulong quantity)
        {
            Change(new FStatsChange(StatsChangeVerb.Increment, propertyName, null, quantity, DateTime.UtcNow));
        }

        /// <summary>
        /// Quantity defaults to 1, so Increment(name, key) adds one to the entry under key in a
        /// dictionary stat.
        /// </summary>
        public void Increment(string propertyName, string key, ulong quantity = 1)
        {
            Change(new FStatsChange(StatsChangeVerb.Increment, propertyName, key, quantity, DateTime.UtcNow));
        }

        /// <summary>
        /// Adds key to a list stat such as CardsEncountered.
        /// </summary>
        public void Set(string propertyName, string key)
        {
            // Quantity is 0 here: a Set on a UInt64 counter or a dictionary entry makes it 0,
            // while on a list stat it only adds key.
            Change(new FStatsChange(StatsChangeVerb.Set, propertyName, key, 0, DateTime.UtcNow));
        }

        public void SetTimestamp(string propertyName, DateTime timestamp)
        {
            // On a DateTime stat this stores timestamp; on a UInt64 counter the Set verb with
            // quantity 0 would reset it to 0.
            Change(new FStatsChange(StatsChangeVerb.Set, propertyName, null, 0, timestamp));
        }

        /// <summary>
        /// Replays changes made elsewhere; the change handler is not told of them.
        /// </summary>
        public void ApplyChanges(List<FStatsChange> changes)
        {
            foreach (FStatsChange change in changes)
            {
                Apply(mPlayerStats, change);
            }
        }

        protected void Change(FStatsChange change)
        {
            // The stats are changed before the handler runs, so the handler already sees the new
            // values.
            Apply(mPlayerStats, change);
            if (mOnStatsChange != null)
            {
                mOnStatsChange(change);
            }
        }

        /// <summary>
        /// Counters and dictionary entries are incremented or set to the quantity, lists gain the
        /// key once, and dates are set to the change's timestamp.
        /// </summary>
        public static void Apply(IPlayerStats stats, FStatsChange change)
        {
            // The property is looked up on the interface type, not on the runtime type of stats,
            // so only IPlayerStats members match.
            PropertyInfo property = (stats == null) ? null : typeof(IPlayerStats).GetProperty(change.PropertyName);
            if (property == null)
            {
                FCoreUtil.Warning("Unknown stat '{0}'", change.PropertyName);
                return;
            }

            // A property of any type other than the four handled below is left unchanged, with no
            // warning.
            object value = property.GetValue(stats);
            if (property.PropertyType == typeof(UInt64))
            {
                // Increment adds to the current value, while Set starts from 0. For example, with
                // current 5 and quantity 3, Increment gives 8 and Set gives 3. In the default
                // unchecked context an overflow wraps.
                ulong current = (change.Verb == StatsChangeVerb.Increment) ? (ulong)value : 0;
                property.SetValue(stats, current + change.Quantity);
            }
            else if (property.PropertyType == typeof(DateTime))
            {
                // Both verbs store the change's timestamp, and the quantity is ignored.
                property.SetValue(stats, change.Timestamp);
            }
            else if (property.PropertyType == typeof(Dictionary<string, UInt64>))
            {
                var dictionary = value as Dictionary<string, UInt64>;
                if (dictionary == null)
                {
                    // The new dictionary is stored on the stats object so the entry below is kept.
                    dictionary = new Dictionary<string, UInt64>();
                    property.SetValue(stats, dictionary);
                }
                ulong current = 0;
                if (change.Verb == StatsChangeVerb.Increment)
                {
                    // A missing key leaves current at 0, so the first increment of a key stores
                    // the quantity itself.
                    dictionary.TryGetValue(change.Key, out current);
                }
                dictionary[change.Key] = current + change.Quantity;
            }
            else if (property.PropertyType == typeof(List<string>))
            {
                var list = value as List<string>;
                if (list == null)
                {
                    list = new List<string>();
                    property.SetValue(stats, list);
                }
                // Verb and quantity are ignored here; a key already in the list is not added a
                // second time.
                if (!list.Contains(change.Key))
                {
                    list.Add(change.Key);
                }
            }
        }
    }

    /// <summary>
    /// Names of the IPlayerStats properties that commands track.
    /// </summary>
    public static class Track
    {
        /// <summary>
        /// Each constant is the property's name through nameof, so renaming the property also
        /// changes the string that Apply looks up.
        /// </summary>
        public const string CardPacksBought = nameof(IPlayerStats.CardPacksBought);
        public const string HardCurrencyPurchased = nameof(IPlayerStats.HardCurrencyPurchased);
        public const string FirstSoftCurrencySpendOnLocalTime = nameof(IPlayerStats.FirstSoftCurrencySpendOnLocalTime);
        public const string LastSoftCurrencySpendOnLocalTime = nameof(IPlayerStats.LastSoftCurrencySpendOnLocalTime);
        public const string FirstHardCurrencySpendOnLocalTime = nameof(IPlayerStats.FirstHardCurrencySpendOnLocalTime);
        public const string LastHardCurrencySpendOnLocalTime = nameof(IPlayerStats.LastHardCurrencySpendOnLocalTime);
        public const string FirstInkSpendOnLocalTime = nameof(IPlayerStats.FirstInkSpendOnLocalTime);
        public const string LastInkSpendOnLocalTime = nameof(IPlayerStats.LastInkSpendOnLocalTime);
    }
}
