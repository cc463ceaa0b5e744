/*
 * Reads game-wide tuning from one XML element: co-op and PVP map lists, level packs, score-time
 * settings, currency rates, limits, per-pack XP rewards and reward-video placements. LoadXml walks
 * the children once and dispatches on element name. Map entries go through
 * FGameVariableMap.LoadXml, and maps flagged Random are also added to a second list used by the
 * random pickers. Most tuning fields keep their initializer values when an attribute is absent,
 * because the current value is passed as the attribute default. Lookup helpers search the map
 * lists by name, and the random helpers pick a game type and then a map from the matching random
 * list.
 */
using System.Collections.Generic;
using System.Xml;

//------------------------
public class FGameVariableMap
{
    public int MapDBID
    {
        get;
        set;
    }

    public string MapName
    {
        get;
        set;
    }

    public string MinimapName
    {
        get;
        set;
    }

    public string PregameMapName
    {
        get;
        set;
    }

    public bool Random
    {
        get;
        set;
    }

    public string VisibleNameString
    {
        get;
        set;
    }

    public string DetailsString
    {
        get;
        set;
    }

    /// <summary>
    /// A map is rejected unless DBID is positive and Name is non-empty; a missing DBID falls back
    /// to -1 and fails the first check, and DBID="0" is rejected the same way.
    /// </summary>
    public bool LoadXml(XmlElement root)
    {
        MapDBID = root.GetAttrib("DBID", -1);
        if (MapDBID <= 0)
        {
            return false;
        }

        MapName = root.GetAttrib("Name");
        if (string.IsNullOrEmpty(MapName))
        {
            return false;
        }

        MinimapName = root.GetAttrib("Minimap");
        PregameMapName = root.GetAttrib("PregameMap");
        VisibleNameString = root.GetAttrib("VisibleName", null);
        DetailsString = root.GetAttrib("Details", null);
        // Passing the current Random value as the default leaves a new map non-random (false) when
        // the attribute is absent.
        Random = root.GetAttrib("Random", Random);

        return true;
    }
}

public class FRewardVideoVariables
{
    public string PlacementName { get; set; }
    public int Cooldown { get; set; }
    public int MaxDailyRewards { get; set; }
    public string RewardPack { get; set; }
}

public class FGameVariables
{
    #region Protected and Public Members
    protected string mFilename;

    public List<FGameVariableMap> CoOpLevels
    {
        get { return mCoOpLevels; }
    }

    public List<FGameVariableMap> RandomCoOpLevels
    {
        get { return mRandomCoOpLevels; }
    }

    public List<FGameVariableMap> PVPLevels
    {
        get { return mPVPLevels; }
    }

    public List<FGameVariableMap> RandomPVPLevels
    {
        get { return mRandomPVPLevels; }
    }

    public List<string> LevelPacks
    {
        get { return mLevelPacks; }
    }

    public List<FRewardVideoVariables> RewardVideoVariables
    {
        get { return mRewardVideoVariables; }
    }

    /// <summary>
    /// Set only when a ScoreTime element is present; without one, StartingTimeScoreWin and
    /// StartingTimeScoreLoss stay 0 rather than cStartingTimeScore.
    /// </summary>
    public int StartingTimeScoreWin
    {
        get;
        protected set;
    }

    public int StartingTimeScoreLoss
    {
        get;
        protected set;
    }

    public Fix64 TimeScoreDecayPerSecond
    {
        get;
        protected set;
    }

    public string FTUEDoneAfterMapName
    {
        get;
        protected set;
    }

    protected List<FGameVariableMap> mCoOpLevels = new List<FGameVariableMap>();
    protected List<FGameVariableMap> mRandomCoOpLevels = new List<FGameVariableMap>();
    protected List<FGameVariableMap> mPVPLevels = new List<FGameVariableMap>();
    protected List<FGameVariableMap> mRandomPVPLevels = new List<FGameVariableMap>();
    protected List<string> mLevelPacks = new List<string>();

    /// <summary>
    /// Filled by RewardVideo elements with at most one entry per PlacementName; the first valid
    /// entry for a placement is the one kept.
    /// </summary>
    public List<FRewardVideoVariables> mRewardVideoVariables = new List<FRewardVideoVariables>();

    public int CostToStartArenaRun = 1000;
    public float GemsPerMinute = 10000000;
    public float DuelChestGemsPerMinute = 10000000;
    public int MaxPlayerDecks = 25;	// to begin with, this was an arbitrary low number
    public int MaxDailyGold = 2000; // default value
    public int DuelChestWinBonusPoints = 10;
    public int RewardCardVisibilityLevel = 2;
    /// <summary>
    /// 86400 seconds is one day; a QuestCooldowns element can override it.
    /// </summary>
    public int QuestAbandonCooldownSeconds = 86400;
    public Dictionary<string, int> SpecialPackReward = new Dictionary<string, int>(); // special packs can award XP on first use
    #endregion

    /// <summary>
    /// These fallbacks apply only when a ScoreTime element exists but lacks the matching attribute.
    /// </summary>
    public static int cStartingTimeScore = 20000;
    public static Fix64 cTimeScoreDecayPerSecond = (Fix64)25;

    public FRewardVideoVariables GetRewardVideoVariablesForPlacement(string placementName)
    {
        // Returns the first entry whose PlacementName equals the argument, or null when no
        // placement matches.
        FRewardVideoVariables vars = mRewardVideoVariables.Find(x => { return x.PlacementName == placementName; });
        return vars;
    }

    public bool LoadXml(XmlElement root)
    {
        // Only the four map lists are cleared here. Level packs are cleared inside
        // LoadStartingLevels, while SpecialPackReward and mRewardVideoVariables keep entries from
        // any previous load.
        mCoOpLevels.Clear();
        mRandomCoOpLevels.Clear();
        mPVPLevels.Clear();
        mRandomPVPLevels.Clear();

        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.NodeType == XmlNodeType.Element)
            {
                XmlElement child = node as XmlElement;
                if (node.Name == "CoOpLevel")
                {
                    FGameVariableMap map = new FGameVariableMap();
                    if (map.LoadXml(child))
                    {
                        // A random map is stored in both lists, so the same object is reachable by
                        // name lookups and by the random pickers; maps that fail LoadXml are
                        // dropped without a log.
                        mCoOpLevels.Add(map);

                        if (map.Random)
                        {
                            mRandomCoOpLevels.Add(map);
                        }
                    }
                }
                else if (node.Name == "PVPLevel")
                {
                    FGameVariableMap map = new FGameVariableMap();
                    if (map.LoadXml(child))
                    {
                        mPVPLevels.Add(map);

                        if (map.Random)
                        {
                            mRandomPVPLevels.Add(map);
                        }
                    }
                }
                else if (node.Name == "ScoreTime")
                {
                    StartingTimeScoreWin = child.GetAttrib("StartingTimeScoreWin", cStartingTimeScore);
                    StartingTimeScoreLoss = child.GetAttrib("StartingTimeScoreLoss", cStartingTimeScore);
                    TimeScoreDecayPerSecond = child.GetAttrib("DecayPerSecond", cTimeScoreDecayPerSecond);
                }
                else if (node.Name == "LevelPacks")
                {
                    // Its bool result is ignored, and LoadXml returns true no matter which
                    // children were skipped.
                    LoadStartingLevels(child);
                }
                else if (node.Name == "FTUEDoneAfter")
                {
                    FTUEDoneAfterMapName = child.GetAttrib("MapName", "MapFTUE002");
                }
                else if (node.Name == "ConversionRates")
                {
                    GemsPerMinute = child.GetAttrib("GemsPerMinute", GemsPerMinute);
                    DuelChestGemsPerMinute = child.GetAttrib("DuelChestGemsPerMinute", DuelChestGemsPerMinute);
                }
                else if (node.Name == "MaxPlayerDecks")
                {
                    MaxPlayerDecks = child.GetAttrib("Count", MaxPlayerDecks);
                }
                else if (node.Name == "GoldTrickle")
                {
                    MaxDailyGold = child.GetAttrib("MaxDailyGold", MaxDailyGold);
                }
                else if (node.Name == "DuelChests")
                {
                    DuelChestWinBonusPoints = child.GetAttrib("WinBonusPoints", DuelChestWinBonusPoints);
                }
                else if (node.Name == "RewardCardVisibility")
                {
                    RewardCardVisibilityLevel = child.GetAttrib("PlayerLevel", RewardCardVisibilityLevel);
                }
                else if (node.Name == "QuestCooldowns")
                {
                    QuestAbandonCooldownSeconds = child.GetAttrib("QuestAbandonCooldownSeconds", QuestAbandonCooldownSeconds);
                }
                else if (node.Name == "SpecialPackReward")
                {
                    string packname = child.GetAttrib("PackName", string.Empty);
                    int xp = child.GetAttrib("XP", 0);
                    // Only entries with a non-empty pack name and positive XP are stored; a
                    // repeated PackName overwrites the earlier XP, so XP 50 followed by XP 80 for
                    // one pack leaves 80.
                    if (!string.IsNullOrEmpty(packname) && xp > 0)
                    {
                        if (SpecialPackReward.ContainsKey(packname))
                        {
                            SpecialPackReward[packname] = xp;
                        }
                        else
                        {
                            SpecialPackReward.Add(packname, xp);
                        }
                    }
                }
                else if (node.Name == "RewardVideo")
                {
                    FRewardVideoVariables newVars = new FRewardVideoVariables();
                    newVars.PlacementName = child.GetAttrib("PlacementName", newVars.PlacementName);
                    if (!string.IsNullOrEmpty(newVars.PlacementName))
                    {
                        newVars.Cooldown = child.GetAttrib("Cooldown", newVars.Cooldown);
                        // Negative Cooldown and MaxDailyRewards values are clamped to 0; absent
                        // attributes keep the default 0 of a new object.
                        if (newVars.Cooldown < 0)
                        {
                            newVars.Cooldown = 0;
                        }

                        newVars.MaxDailyRewards = child.GetAttrib("MaxDailyRewards", newVars.MaxDailyRewards);
                        if (newVars.MaxDailyRewards < 0)
                        {
                            newVars.MaxDailyRewards = 0;
                        }

                        newVars.RewardPack = child.GetAttrib("RewardPack", newVars.RewardPack);
                        // An entry without a RewardPack is discarded, and one whose placement is
                        // already listed is ignored, so the first valid RewardVideo for a
                        // placement wins.
                        if (!string.IsNullOrEmpty(newVars.RewardPack))
                        {
                            if (mRewardVideoVariables.FindIndex(x => { return x.PlacementName == newVars.PlacementName; }) < 0)
                            {
                                mRewardVideoVariables.Add(newVars);
                            }
                        }
                    }
                }
            }
        }
        return true;
    }

    protected bool LoadStartingLevels(XmlElement root)
    {
        // Replaces the pack list; names that fail FCoreUtil.Valid are skipped.
        mLevelPacks.Clear();
        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.NodeType == XmlNodeType.Element)
            {
                XmlElement child = node as XmlElement;

                if (node.Name == "LevelPack")
                {
                    string levelPack = child.GetAttrib("Name", string.Empty);
                    if (FCoreUtil.Valid(levelPack))
                    {
                        mLevelPacks.Add(levelPack);
                    }
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Returns null for any game type other than CoOp and PVP, as well as for a name not found in
    /// that type's list.
    /// </summary>
    public FGameVariableMap GetLevel(GameTypes gameType, string mapName)
    {
        switch (gameType)
        {
            case GameTypes.CoOp:
                return GetCoOpLevel(mapName);
            case GameTypes.PVP:
                return GetPVPLevel(mapName);
        }
        return null;
    }

    /// <summary>
    /// PVP is searched first, so a map name present in both lists yields its PVP DBID; an empty
    /// name or no match gives -1.
    /// </summary>
    public int GetLevelDBIDAcrossTypes(string mapName)
    {
        if (string.IsNullOrEmpty(mapName))
        {
            return -1;
        }

        FGameVariableMap pvpLevel = GetPVPLevel(mapName);
        if (pvpLevel != null)
        {
            return pvpLevel.MapDBID;
        }

        FGameVariableMap coopLevel = GetCoOpLevel(mapName);
        if (coopLevel != null)
        {
            return coopLevel.MapDBID;
        }
        return -1;
    }

    public FGameVariableMap GetCoOpLevel(string mapName)
    {
        for (int i = 0; i < mCoOpLevels.Count; i++)
        {
            if (mCoOpLevels[i].MapName == mapName)
            {
                return mCoOpLevels[i];
            }
        }
        return null;
    }

    public bool IsCoOpLevel(string mapName)
    {
        return GetCoOpLevel(mapName) != null;
    }

    public FGameVariableMap GetPVPLevel(string mapName)
    {
        for (int i = 0; i < mPVPLevels.Count; i++)
        {
            if (mPVPLevels[i].MapName == mapName)
            {
                return mPVPLevels[i];
            }
        }
        return null;
    }

    public bool IsPVPLevel(string mapName)
    {
        return GetPVPLevel(mapName) != null;
    }

    public string RandomCoOpLevel()
    {
        // Returns an empty string when no co-op map is flagged Random, before any random index is
        // drawn.
        if (mRandomCoOpLevels.Count <= 0)
        {
            return string.Empty;
        }
        
        int index = FRandom.Generic.RangeIntExclusive(0, mRandomCoOpLevels.Count);
        return mRandomCoOpLevels[index].MapName;
    }

    public string RandomPVPLevel()
    {
        if (mRandomPVPLevels.Count <= 0)
        {
            return string.Empty;
        }

        int index = FRandom.Generic.RangeIntExclusive(0, mRandomPVPLevels.Count);
        return mRandomPVPLevels[index].MapName;
    }

    public string RandomLevel(GameTypes gameType)
    {
        switch (gameType)
        {
            case GameTypes.CoOp:
                return RandomCoOpLevel();
            case GameTypes.PVP:
                return RandomPVPLevel();
        }
        // Null here means an unsupported game type, which callers can tell apart from the empty
        // string returned for an empty random list.
        return null;
    }

    /// <summary>
    /// A roll above pvpWeight picks CoOp and any other roll picks PVP, so a higher weight favours
    /// PVP; with the default of 50, rolls of 1 through 50 give PVP and 51 and up give CoOp.
    /// </summary>
    public GameTypes RandomGameType(int pvpWeight = 50)
    {
        int result = FRandom.Generic.RangeInt(1, 100);
        if (result > pvpWeight)
        {
            return GameTypes.CoOp;
        }
        return GameTypes.PVP;
    }
}
