/*
 * Defines an achievement whose progress is a player stat divided by a goal, with both read from
 * XML. LoadXml requires a StatName and a positive Goal, and PostLoad adds the template to the
 * manager's per-stat index. Progress is read by reflection from IPlayerStats, either from a ulong
 * property or from a dictionary entry chosen by DictKey. The property map is shared by all
 * instances and built lazily under a lock.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using System.Xml;
using UnityEngine;

using TangoMeta;
using BXPCoreUtil;

#pragma warning disable 1591

// XML Sub-Object for Stat based Achievements
public class FAchievementStat : FAchievement
{
    // Stat Mapping from IPlayerStats
    protected static volatile System.Object sPropertyMapLock = new System.Object();
    /// <summary>
    /// Built once by MapProperties and published only after it is fully filled, so readers outside
    /// the lock never see a partial map.
    /// </summary>
    protected static volatile Dictionary<string, PropertyInfo> sPropertyMap = null;

    /// <summary>
    /// Must match an IPlayerStats property name exactly, because lookup uses the reflected property
    /// name as the dictionary key.
    /// </summary>
    public string StatName;
    /// <summary>
    /// Used only for dictionary-typed stats; when empty, "Any" is used.
    /// </summary>
    public string DictKey;
    /// <summary>
    /// LoadXml guarantees a value greater than zero, so the division in GetProgressFraction never
    /// divides by zero.
    /// </summary>
    public ulong Goal;

    // Return Progress from 0.0 to 1.0
    // Return 0.0 if Meta not setup, stats not loaded, could not look-up stat
    public override float GetProgressFraction()
    {
        // Be sure we have a Stats Object
        FMetaManager metaManager = FApp.MetaManager;
        if (null == metaManager) { return 0; }
        FStatsManager stats = metaManager.GetStatsManager();
        if (null == stats) { return 0; }

        IPlayerStats playerStats = stats.PlayerStatsReadable;
        if (null == playerStats) { return 0; }

        PropertyInfo statProperty = LookupProperty(StatName);
        if (null == statProperty) { return 0; }

        ulong currentValue = 0;

        // Property types other than ulong and Dictionary<string, ulong> leave the value at 0.
        if (statProperty.PropertyType == typeof(ulong))
        {
            // Single value stat
            currentValue = (ulong)statProperty.GetValue(playerStats, null);
        }
        else if (statProperty.PropertyType == typeof(Dictionary<string, ulong>))
        {
            // Lookup a value from a dictionary
            string dictKey = DictKey;

            Dictionary<string, ulong> valueDict = (Dictionary<string, ulong>)statProperty.GetValue(playerStats, null);

            // Last Chance
            if (string.IsNullOrEmpty(dictKey)) { dictKey = "Any"; }
            // A key missing from the dictionary counts as 0 progress.
            if (valueDict.ContainsKey(dictKey))
            {
                currentValue = valueDict[dictKey];
            }
        }

        // Convert to Progress Fraction
        float fractionComplete = (float)currentValue / (float)Goal;
        // With a value of 30 and a Goal of 120 this gives 0.25, while 200 gives 1.67, which is
        // clamped to 1.
        return Mathf.Clamp01(fractionComplete);
    }

    // Lookup IPlayerStats property by string name
    public static PropertyInfo LookupProperty(string name)
    {
        // Init if Needed
        PropertyInfo property = null;
        MapProperties();

        // An unknown name logs a warning and returns null, which GetProgressFraction treats as
        // zero progress.
        if (!sPropertyMap.TryGetValue(name, out property))
        {
            FCoreUtil.Warning("Unknown IPlayerStats property '{0}'", name);
        }

        return property;
    }

    // Setup a Reflection Map of IPlayerStat Properties
    // Called lazily from LookupProperty()
    protected static void MapProperties()
    {
        // The double check under the lock keeps two threads from building the map at the same
        // time, and skips the lock once the map exists.
        if (null == sPropertyMap)
        {
            lock (sPropertyMapLock)
            {
                if (null == sPropertyMap)
                {
                    Dictionary<string, PropertyInfo> map = new Dictionary<string, PropertyInfo>();

                    // Map IPlayerStats properties
                    BindingFlags flags = BindingFlags.Public | BindingFlags.FlattenHierarchy | BindingFlags.Instance;
                    foreach (PropertyInfo property in typeof(IPlayerStats).GetProperties(flags))
                    {
                        map.Add(property.Name, property);
                    }
                    sPropertyMap = map;
                }
            }
        }
    }

    public override bool LoadXml(XmlElement root)
    {

        // The base class parses the shared fields first, including the AchievementID used in the
        // error messages below.
        if (false == base.LoadXml(root))
        {
            return false;
        }

        // StatName
        StatName = root.GetAttribute("StatName");
        // GetAttribute returns an empty string for a missing attribute, so a missing StatName is
        // rejected here.
        if (string.IsNullOrEmpty(StatName))
        {
            LogError(string.Format("FAchievementStat - Missing StatName in Achievement:{0}", AchievementID));
            return false;
        }

        //DictKey
        DictKey = root.GetAttribute("DictKey");

        // Goal
        if (false == UInt64.TryParse(root.GetAttribute("Goal"), out Goal))
        {
            LogError(string.Format("FAchievementStat - No Goal in Achievement:{0}", AchievementID));
            return false;
        }

        // A Goal of zero is rejected because it would divide by zero when progress is computed.
        if (0 == Goal)
        {
            LogError(string.Format("FAchievementStat - Goal in Achievement:{0} must be positive", AchievementID));
            return false;
        }

        return true;
    }

    /// <summary>
    /// Init calls this only after LoadXml succeeds, so StatName is never empty here.
    /// </summary>
    public override void PostLoad()
    {
        FAchievementManager.AddAchievementForStat(this, StatName);
    }

}
