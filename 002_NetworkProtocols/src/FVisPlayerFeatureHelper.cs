/*
 * Answers player-feature questions for the UI: whether a feature is unlocked or visible, whether a
 * faction can be used, and what localized text and player level belong to a locked feature. Unlock
 * checks test the feature's bits against the unlocked-feature masks on FApp.MetaConnection and
 * FApp.PlayerMeta. The text and level helpers turn a feature value into names by splitting its
 * ToString on commas. Each name is then resolved to a prototype through
 * FMeta.PlayerFeatureManager, and the helpers read that prototype's player-level requirements.
 */
using System;
using TangoMeta;
using TangoSim;


public static class FVisPlayerFeatureHelper
{
    public static bool GetFeatureAvailable(string featureName)
    {
        // Unparseable names count as unavailable rather than falling through with None.
        PlayerFeatures ft = PlayerFeatures.None;
        if (!FEnum.TryParse(featureName, out ft)) return false;
        return GetFeatureAvailable(ft);
    }

    public static bool GetFeatureVisible(PlayerFeatures feature)
    {
        FProtoPlayerFeature pFt = FMeta.PlayerFeatureManager.GetProtoPlayerFeature(feature);
        // An unknown feature has no prototype and is treated as hidden.
        if (pFt == null) return false;
        return pFt.Visible;
    }

    public static bool GetFeatureAvailable(PlayerFeatures feature)
    {
        // Each source that exists must share at least one bit with the feature, so a combined
        // value counts as unlocked if any one part is. Example: feature A|B with only A unlocked
        // gives a nonzero mask and passes. None always fails here when a source exists, and with
        // both sources null every feature passes.
        if (FApp.MetaConnection != null && (FApp.MetaConnection.UnlockedPlayerFeatures & feature) == PlayerFeatures.None) return false;
        if (FApp.PlayerMeta != null && (FApp.PlayerMeta.UnlockedPlayerFeatures & feature) == PlayerFeatures.None) return false;
        return true;
    }

    public static bool GetFactionAvailable(int factionID)
    {
        FSimFaction faction = FSimFactionManager.GetFactionByDBID(factionID);
        // Unknown faction IDs are never available.
        if (faction == null) return false;
        if (FApp.PlayerMeta != null)
        {
            // The deck check only applies when player meta exists.
            if(!FApp.PlayerMeta.HasLootedFactionDeck(faction))
                return false;
        }
        PlayerFeatures ft = PlayerFeatures.None;
        // A faction whose lock name does not parse to a feature has no feature gate and is
        // available once the checks above pass.
        if (FEnum.TryParse(faction.PlayerFeatureLockName, out ft)) return GetFeatureAvailable(ft);
        return true;
    }

    public static string GetFeatureString(PlayerFeatures feature)
    {
        if (feature == PlayerFeatures.None) return string.Empty;

        string featureString = feature.ToString();
        if (string.IsNullOrEmpty(featureString)) return string.Empty;

        // Spaces are removed so "A, B" yields the names "A" and "B", which are then used to build
        // localization keys.
        string[] featureSplit = featureString.Replace(" ", string.Empty).Split(new char[] { ',' });
        string val = string.Empty;
        for (int i = 0; i < featureSplit.Length; i++)
        {
            string f = FLoc.GetString("PlayerFeature." + featureSplit[i], false);
            // Each found string is followed by a newline, so a non-empty result ends with one, and
            // names without a localized string are skipped.
            if (!string.IsNullOrEmpty(f)) val = val + f + "\n";
        }
        return val;
    }

    public static string GetFeatureLockedString(PlayerFeatures feature)
    {
        if (feature == PlayerFeatures.None) return string.Empty;

        string featureString = feature.ToString();
        if (string.IsNullOrEmpty(featureString)) return string.Empty;

        string[] featureSplit = featureString.Replace(" ", string.Empty).Split(new char[] { ',' });
        string val = string.Empty;
        for (int i = 0; i < featureSplit.Length; i++)
        {
            if (string.IsNullOrEmpty(featureSplit[i])) continue;
            FProtoPlayerFeature pFt = FMeta.PlayerFeatureManager.GetProtoPlayerFeature(featureSplit[i]);
            string f = string.Empty;
            // The prototype's level-requirement text is preferred, and the generic
            // "PlayerFeature.Locked." key is only used when that is empty or the prototype is
            // missing.
            if (pFt != null) f = GetLockedString(pFt);
            if (string.IsNullOrEmpty(f)) f = FLoc.GetString("PlayerFeature.Locked." + featureSplit[i], false);
            if (!string.IsNullOrEmpty(f)) val = val + f + "\n";
        }
        return val;
    }

    public static int GetFeatureLockedLevel(PlayerFeatures feature)
    {
        if (feature == PlayerFeatures.None) return -1;

        string featureString = feature.ToString();
        if (string.IsNullOrEmpty(featureString)) return -1;

        string[] featureSplit = featureString.Replace(" ", string.Empty).Split(new char[] { ',' });
        int val = -1;
        for (int i = 0; i < featureSplit.Length; i++)
        {
            if (string.IsNullOrEmpty(featureSplit[i])) continue;
            FProtoPlayerFeature pFt = FMeta.PlayerFeatureManager.GetProtoPlayerFeature(featureSplit[i]);
            if (pFt != null)
            {
                int level = GetLockedLevel(pFt);
                // Keeps the highest required level across all named parts; -1 means no part has a
                // player-level requirement.
                if (level > val) val = level;
            }
        }

        return val;       
    }

    public static string GetLockedString(PlayerFeatures feature)
    {
        string val = string.Empty;
        if (feature == PlayerFeatures.None) return val;

        string featureString = feature.ToString();
        if (string.IsNullOrEmpty(featureString)) return val;

        string[] featureSplit = featureString.Replace(" ", string.Empty).Split(new char[] { ',' });
        for (int i = 0; i < featureSplit.Length; i++)
        {
            if (string.IsNullOrEmpty(featureSplit[i])) continue;
            FProtoPlayerFeature pFt = FMeta.PlayerFeatureManager.GetProtoPlayerFeature(featureSplit[i]);
            // Later matches overwrite earlier ones, so only the last player-level requirement
            // found across all names supplies the text.
            if (pFt != null && pFt.Requirements != null)
            {
                for (int ii = pFt.Requirements.Count, j = 0; j < ii; j++)
                {
                    if (pFt.Requirements[j] is FMetaRequirementPlayerLevel)
                    {
                        FMetaRequirementPlayerLevel levelFt = pFt.Requirements[j] as FMetaRequirementPlayerLevel;
                        if (levelFt != null) val = FLoc.Format("PlayerFeature.Locked.PlayerLevel." + pFt.Name, levelFt.Value);
                    }
                }

            }
        }

        return val;
    }

    /// <summary>
    /// The prototype must be non-null, since its Requirements are read without a check; with
    /// several level requirements the last one decides the text.
    /// </summary>
    public static string GetLockedString(this FProtoPlayerFeature pFeature)
    {
        string val = string.Empty;
        if (pFeature.Requirements != null)
        {
            for (int ii = pFeature.Requirements.Count, j = 0; j < ii; j++)
            {
                if (pFeature.Requirements[j] is FMetaRequirementPlayerLevel)
                {
                    FMetaRequirementPlayerLevel levelFt = pFeature.Requirements[j] as FMetaRequirementPlayerLevel;
                    if (levelFt != null) val = FLoc.Format("PlayerFeature.Locked.PlayerLevel." + pFeature.Name, levelFt.Value);
                }
            }

        }
        return val;
    }

    public static int GetLockedLevel(this FProtoPlayerFeature pFeature)
    {
        int val = -1;
        if (pFeature.Requirements != null)
        {
            for (int ii = pFeature.Requirements.Count, j = 0; j < ii; j++)
            {
                if (pFeature.Requirements[j] is FMetaRequirementPlayerLevel)
                {
                    FMetaRequirementPlayerLevel levelFt = pFeature.Requirements[j] as FMetaRequirementPlayerLevel;
                    // Returns the highest level among the requirements, or -1 when there is none,
                    // which callers treat as no level lock.
                    if (levelFt != null && levelFt.Value > val) val = levelFt.Value;
                }
            }

        }
        return val;
    }
}
