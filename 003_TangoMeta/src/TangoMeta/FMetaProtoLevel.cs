/*
 * Loads the level catalogue from XML into a tree of groups (campaigns or challenges), level sets
 * and levels, the levels keyed by difficulty, and answers lookups and unlock checks over that
 * tree. FMetaProtoLevelDefManager.LoadTopXml opens each listed level-pack file and hands its root
 * to LoadXml. LoadXml builds or reuses a group by name, has it load its level sets and their
 * levels, then indexes every level by DBID in a tuple recording where it sits. Lookups go by
 * names, by DBID or by map name. CheckRequirements walks the same tree downwards, and each level
 * whose requirements all hold reports itself through the unlock callback.
 */
using System.Collections.Generic;
using System.Xml;
using System;
using TangoSim;

namespace TangoMeta
{
    /// <summary>
    /// A proto for an individual level.
    /// </summary>
    public class FMetaProtoLevel
    {
        public int DBID { get; protected set; }
        public string MapName { get; protected set; }

        public string Difficulty { get; protected set; }
        public string MinimapName { get; protected set; }

        /// <summary>
        /// Read from the element here but not consulted by CheckRequirements, which decides
        /// unlocking from the requirement list alone.
        /// </summary>
        public bool StartsUnlocked { get; protected set; }
        public List<FRequirement<FMetaRequirementData>> Requirements { get { return mRequirements; } }
        protected List<FRequirement<FMetaRequirementData>> mRequirements = new List<FRequirement<FMetaRequirementData>>();

        public bool LoadXml(System.Xml.XmlElement root)
        {
            // DBID, MapName and Difficulty are required in that order, and the first missing one
            // ends the load with false; Minimap and StartsUnlocked are optional.
            DBID = root.GetAttrib("DBID", 0);
            if (DBID <= 0) {
                FCoreUtil.Error("ERROR: There is a level defined without a DBID.");
                return false;
            }
            MapName = root.GetAttrib("MapName", string.Empty);
            if (string.IsNullOrEmpty(MapName)) {
                FCoreUtil.Error("ERROR: There is a level defined without a MapName.");
                return false;
            }
            Difficulty = root.GetAttrib("Difficulty", string.Empty);
            if (string.IsNullOrEmpty(Difficulty)) {
                FCoreUtil.Error("ERROR: Invalid difficulty for '" + MapName + "'.");
                return false;
            }
            MinimapName = root.GetAttrib("Minimap", string.Empty);
            StartsUnlocked = root.GetAttrib("StartsUnlocked", false);

            foreach (XmlNode childNode in root.ChildNodes) {
                if (childNode.NodeType == XmlNodeType.Element) {
                    XmlElement childElement = childNode as XmlElement;
                    if (childElement.Name == "Require") {
                        // The field is initialised at declaration, so this only matters if a
                        // subclass has set it to null.
                        if (mRequirements == null) {
                            mRequirements = new List<FRequirement<FMetaRequirementData>>();
                        }
                        // Each requirement is added as CreateFromXml returns it, with no further
                        // load step here; a null result is skipped without failing the level.
                        FRequirement<FMetaRequirementData> requirement = FRequirement<FMetaRequirementData>.CreateFromXml(childElement, FMeta.LootTableManager);
                        if (requirement != null)
                            mRequirements.Add(requirement);
                    }
                }
            }
            return true;
        }

        public bool CheckRequirements(FMetaRequirementData data, string campaignName, string levelName, string difficutly, Action<string, string, string> unlockFunc)
        {
            // Evaluates requirements in order and returns false at the first that fails. A level
            // with no requirements passes every time, so the callback fires on every check.
            for (int i = 0, count = mRequirements.Count; i < count; ++i) {
                bool requirementsMet = mRequirements[i].Evaluate(data);
                if (!requirementsMet) {
                    return false;
                }
            }

            // The callback receives the group name, level set name and difficulty key supplied by
            // the level set, not values read from this level.
            if (unlockFunc != null)
                unlockFunc(campaignName, levelName, difficutly);

            return true;
        }
    }

    /// <summary>
    /// Records where a level sits: Type is "Campaign" or "Challenge", plus its group, level set and
    /// the level itself.
    /// </summary>
    public class FMetaProtoLevelDefTuple
    {
        public string Type;
        public FMetaProtoLevelGroup Group;
        public FMetaProtoLevelSet LevelSet;
        public FMetaProtoLevel Level;
    }

    public class FMetaProtoLevelDefManager
    {
        /// <summary>
        /// Level packs are loaded in document order and merged into the same dictionaries. A pack
        /// whose file yields no root is passed over quietly, while a pack that LoadXml rejects
        /// stops the loop and returns false.
        /// </summary>
        public bool LoadTopXml(XmlElement root)
        {
            bool result = true;
            foreach (XmlNode childNode in root.ChildNodes) {
                if (childNode.NodeType == XmlNodeType.Element) {
                    XmlElement childElement = childNode as XmlElement;
                    if (childElement.Name == "LevelPack") {
                        string levelPackFile = childElement.GetAttrib("Name", string.Empty);
                        if (!string.IsNullOrEmpty(levelPackFile)) {
                            // A Name of "Forest" loads "Forest.xml"; "Forest.xml" is used as is.
                            if (!levelPackFile.EndsWith(".xml"))
                            {
                                levelPackFile += ".xml";
                            }

                            byte[] buff;
                            XmlElement xmlRoot = FSim.LoadXmlAsset(levelPackFile, out buff, false);
                            if (xmlRoot != null) {
                            
                                if (!LoadXml(xmlRoot)) {
                                    FCoreUtil.Error("LoadXml::Failed during load of LevelPack file(" + levelPackFile + ").");
                                    return false;
                                }
                            }

                        }
                    }
                }
            }
            return result;
        }

        public bool LoadXml(XmlElement root)
        {
            // Recreates the dictionaries only if a subclass has nulled them; repeated calls
            // otherwise add to what earlier packs loaded.
            if (mCampaignGroups == null) {
                mCampaignGroups = new Dictionary<string, FMetaProtoLevelGroup>();
            }
            if (mChallengeGroups == null) {
                mChallengeGroups = new Dictionary<string, FMetaProtoLevelGroup>();
            }

            bool result = true;
            foreach (XmlNode childNode in root.ChildNodes) {
                if (childNode.NodeType == XmlNodeType.Element) {
                    XmlElement childElement = childNode as XmlElement;
                    if (childElement.Name == "Campaign") {
                        string campaignName = childElement.GetAttrib("Name", string.Empty);
                        if (string.IsNullOrEmpty(campaignName)) {
                            FCoreUtil.Error("Trying to set up a Campaign without a valid name");
                            result = false;
                        }
                        else {
                            FMetaProtoLevelGroup group;
                            // A Campaign name that appears again, in this pack or an earlier one,
                            // reuses its existing group, so the group's LoadXml runs again on the
                            // same object and adds further level sets to it.
                            if (!mCampaignGroups.ContainsKey(campaignName)) {
                                group = new FMetaProtoLevelGroup();
                                mCampaignGroups.Add(campaignName, group);
                            }
                            else {
                                group = mCampaignGroups[campaignName];
                            }
                            if(!mCampaignGroups[campaignName].LoadXml(childElement, false)) {
                                FCoreUtil.Error("ERROR: Could not parse XML for level in Campaign '" + campaignName + "', removing campaign.");
                                // A failed group load removes the whole campaign from the name
                                // lookup, including level sets that loaded before the failure;
                                // result goes false but the remaining elements are still
                                // processed.
                                mCampaignGroups.Remove(campaignName);
                                result = false;
                            }
                            else {
                                // Only successfully loaded groups have their levels indexed by
                                // DBID.
                                MapLevelGroupDBIDs(group, "Campaign");
                            }
                        }
                    }
                    else if (childElement.Name == "Challenge") {
                        string challengeName = childElement.GetAttrib("Name", string.Empty);
                        if (string.IsNullOrEmpty(challengeName)) {
                            FCoreUtil.Error("Trying to set up a Challenge without a valid name");
                            result = false;
                        }
                        else {
                            FMetaProtoLevelGroup group;
                            if (!mChallengeGroups.ContainsKey(challengeName)) {
                                group = new FMetaProtoLevelGroup();
                                mChallengeGroups.Add(challengeName, group);
                            }
                            else {
                                group = mChallengeGroups[challengeName];
                            }
                            // Mirrors the Campaign branch for challenges, keeping the two kinds in
                            // separate dictionaries so one name may appear as both.
                            if(!mChallengeGroups[challengeName].LoadXml(childElement, false)) {
                                FCoreUtil.Error("ERROR: Could not parse XML for level in Challenge '" + challengeName + "', removing challenge.");
                                mChallengeGroups.Remove(challengeName);
                                result = false;
                            }
                            else {
                                MapLevelGroupDBIDs(group, "Challenge");
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Every level under the group goes into mDbidMap with a tuple naming its type, group, set
        /// and difficulty. The first level to claim a DBID keeps it; a later one with the same DBID
        /// is reported in full and is left out of the map.
        /// </summary>
        protected void MapLevelGroupDBIDs(FMetaProtoLevelGroup group, string type)
        {
            foreach (KeyValuePair<string, FMetaProtoLevelSet> keyValue in group.LevelSets) {
                FMetaProtoLevelSet levelSet = keyValue.Value;
                foreach (KeyValuePair<string, FMetaProtoLevel> keyValue2 in levelSet.Levels) {
                    FMetaProtoLevel level = keyValue2.Value;
                    FMetaProtoLevelDefTuple tuple = new FMetaProtoLevelDefTuple();
                    tuple.Level = level;
                    tuple.LevelSet = levelSet;
                    tuple.Group = group;
                    tuple.Type = type;
                    FMetaProtoLevelDefTuple duplicateDBIDEntry;
                    if(mDbidMap.TryGetValue(level.DBID, out duplicateDBIDEntry))
                    {
                        FCoreUtil.Error("Duplicate level DBID: levels {0}.{1}.{2}.{3} and {4}.{5}.{6}.{7} both use DBID={8}",
                            tuple.Type, tuple.Group.Name, tuple.LevelSet.Name, tuple.Level.Difficulty,
                            duplicateDBIDEntry.Type, duplicateDBIDEntry.Group.Name, duplicateDBIDEntry.LevelSet.Name, duplicateDBIDEntry.Level.Difficulty,
                            tuple.Level.DBID
                        );
                    }
                    else
                    {
                        mDbidMap.Add(level.DBID, tuple);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when no level was indexed under that DBID.
        /// </summary>
        public FMetaProtoLevelDefTuple GetLevelTuple(int dbid)
        {
            FMetaProtoLevelDefTuple tuple = null;
            mDbidMap.TryGetValue(dbid, out tuple);
            return tuple;
        }

        public FMetaProtoLevelDefTuple GetLevelTuple(string mode, string groupName, string levelSetName, string difficulty)
        {
            FMetaProtoLevel level = null;
            // Mode must be exactly "Campaign" or "Challenge"; any other value yields null. The
            // tuple comes from the DBID index, so the level found by name must also be the one
            // that claimed its DBID.
            if (mode == "Campaign") {
                level = GetCampaignLevel(groupName, levelSetName, difficulty);
            }
            else if (mode == "Challenge") {
                level = GetChallengeLevel(groupName, levelSetName, difficulty);
            }
            FMetaProtoLevelDefTuple tuple = null;
            if (level != null) {
                tuple = GetLevelTuple(level.DBID);
            }
            return tuple;
        }

        /// <summary>
        /// The argument is matched against the difficulty key, so this gathers the levels of one
        /// difficulty from every campaign's level sets; challenges are not searched.
        /// </summary>
        public List<FMetaProtoLevel> GetCampaignLevels(string type)
        {
            List<FMetaProtoLevel> levelList = new List<FMetaProtoLevel>();

            foreach (var levelGroup in mCampaignGroups) {
                if (levelGroup.Value != null && levelGroup.Value.LevelSets != null) {
                    foreach (var levelSet in levelGroup.Value.LevelSets) {
                        if (levelSet.Value != null && levelSet.Value.Levels != null) {
                            foreach (var level in levelSet.Value.Levels) {
                                if (level.Key == type)
                                    levelList.Add(level.Value);
                            }
                        }
                    }
                }
            }

            return levelList;
        }

        /// <summary>
        /// Only a map found under a campaign group named "FTUECampaign" counts; a challenge match
        /// leaves campaignName empty, so it returns false.
        /// </summary>
        public bool IsFTUEMapName(string mapName)
        {
            string campaignName, challengeName, levelName, difficulty;
            GetProtoLevelFromMapName(mapName, out campaignName, out challengeName, out levelName, out difficulty);
            if (campaignName == "FTUECampaign")
                return true;

            return false;
        }

        public FMetaProtoLevelGroup GetCampaignGroup(string name)
        {
            if (mCampaignGroups == null) {
                return null;
            }
            if (mCampaignGroups.ContainsKey(name)) {
                return mCampaignGroups[name];
            }
            return null;
        }

        public FMetaProtoLevelSet GetCampaignLevelSet(string campaignName, string levelSetName)
        {
            FMetaProtoLevelGroup campaignGroup = GetCampaignGroup(campaignName);
            if (campaignGroup == null) {
                return null;
            }
            return campaignGroup.GetLevelSetDef(levelSetName);
        }

        public FMetaProtoLevel GetCampaignLevel(string campaignName, string levelSetName, string difficulty)
        {
            FMetaProtoLevelGroup campaignGroup = GetCampaignGroup(campaignName);
            if (campaignGroup == null) {
                return null;
            }
            return campaignGroup.GetLevelDef(levelSetName, difficulty);
        }

        public FMetaProtoLevelGroup GetChallengeGroup(string name)
        {
            if (mChallengeGroups == null) {
                return null;
            }
            if (mChallengeGroups.ContainsKey(name)) {
                return mChallengeGroups[name];
            }
            return null;
        }

        /// <summary>
        /// A linear scan over the challenge groups by their DBID, returning the first match or
        /// null.
        /// </summary>
        public FMetaProtoLevelGroup GetChallengeGroup(int dbid)
        {
            foreach (var energyPair in mChallengeGroups) {
                if (energyPair.Value.DBID == dbid) {
                    return energyPair.Value;
                }
            }
            return null;
        }

        public FMetaProtoLevelSet GetChallengeLevelSet(string challengeName, string levelSetName)
        {
            FMetaProtoLevelGroup challengeGroup = GetChallengeGroup(challengeName);
            if (challengeGroup == null) {
                return null;
            }
            return challengeGroup.GetLevelSetDef(levelSetName);
        }

        public FMetaProtoLevel GetChallengeLevel(string challengeName, string levelSetName, string type)
        {
            FMetaProtoLevelGroup challengeGroup = GetChallengeGroup(challengeName);
            if (challengeGroup == null) {
                return null;
            }
            return challengeGroup.GetLevelDef(levelSetName, type);
        }

        /// <summary>
        /// The out values start empty so that a miss leaves them blank. Campaigns are searched
        /// before challenges and the first level whose MapName matches wins, so on a hit only one
        /// of campaignName and challengeName is filled. levelName receives the level set's name and
        /// difficulty its difficulty key.
        /// </summary>
        public FMetaProtoLevel GetProtoLevelFromMapName(string mapName, out string campaignName, out string challengeName, out string levelName, out string difficulty)
        {
            campaignName = string.Empty;
            challengeName = string.Empty;
            levelName = string.Empty;
            difficulty = string.Empty;

            if (string.IsNullOrEmpty(mapName))
                return null;

            if (mCampaignGroups == null)
                return null;

            foreach (var levelGroup in mCampaignGroups)
            {
                if (levelGroup.Value != null && levelGroup.Value.LevelSets != null) {
                    foreach (var levelSet in levelGroup.Value.LevelSets) {
                        if (levelSet.Value != null && levelSet.Value.Levels != null) {
                            foreach (var level in levelSet.Value.Levels) {
                                if (level.Value.MapName == mapName) {
                                    campaignName = levelGroup.Key;
                                    levelName = levelSet.Key;
                                    difficulty = level.Key;
                                    return level.Value;
                                }
                            }
                        }
                    }
                }
            }

            foreach (var levelGroup in mChallengeGroups)
            {
                if (levelGroup.Value != null && levelGroup.Value.LevelSets != null) {
                    foreach (var levelSet in levelGroup.Value.LevelSets) {
                        if (levelSet.Value != null && levelSet.Value.Levels != null) {
                            foreach (var level in levelSet.Value.Levels) {
                                if (level.Value.MapName == mapName) {
                                    challengeName = levelGroup.Key;
                                    levelName = levelSet.Key;
                                    difficulty = level.Key;
                                    return level.Value;
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Searches every challenge group for a set of that name and returns the first found; the
        /// order follows dictionary enumeration, so a name used in two groups may resolve to
        /// either.
        /// </summary>
        public FMetaProtoLevelSet GetChallengeLevelSet(string levelSetName)
        {
            foreach (var group in mChallengeGroups.Values)
            {
                var levelSet = group.GetLevelSetDef(levelSetName);
                if (levelSet != null)
                    return levelSet;
            }

            return null;
        }

        public FMetaProtoLevel GetChallengeLevel(string levelSetName, string difficulty)
        {
            foreach (var group in mChallengeGroups.Values) {
                var level = group.GetLevelDef(levelSetName, difficulty);
                if (level != null)
                    return level;
            }

            return null;
        }

        /// <summary>
        /// Returns early only when both dictionaries are null. Otherwise each group is checked
        /// under its dictionary key, with campaign levels reported to UnlockCampaignLevel and
        /// challenge levels to UnlockChallengeLevel.
        /// </summary>
        public void CheckRequirements(FMetaRequirementData data)
        {
            if (mCampaignGroups == null && mChallengeGroups == null)
                return;

            foreach (KeyValuePair<string, FMetaProtoLevelGroup> keyValue in mCampaignGroups) {
                if (keyValue.Value != null)
                    keyValue.Value.CheckRequirements(data, keyValue.Key, data.PlayerMeta.UnlockCampaignLevel);
            }

            foreach (KeyValuePair<string, FMetaProtoLevelGroup> keyValue in mChallengeGroups) {
                if (keyValue.Value != null)
                    keyValue.Value.CheckRequirements(data, keyValue.Key, data.PlayerMeta.UnlockChallengeLevel);
            }
        }

        protected Dictionary<string, FMetaProtoLevelGroup> mCampaignGroups = new Dictionary<string, FMetaProtoLevelGroup>();
        public Dictionary<string, FMetaProtoLevelGroup> CampaignGroups { get { return mCampaignGroups; } }

        protected Dictionary<string, FMetaProtoLevelGroup> mChallengeGroups = new Dictionary<string, FMetaProtoLevelGroup>();
        public Dictionary<string, FMetaProtoLevelGroup> ChallengeGroups { get { return mChallengeGroups; } }

        /// <summary>
        /// Level DBID to its tuple, shared across campaigns and challenges, so level DBIDs must be
        /// unique over the whole catalogue.
        /// </summary>
        protected Dictionary<int, FMetaProtoLevelDefTuple> mDbidMap = new Dictionary<int, FMetaProtoLevelDefTuple>();
    }

    /// <summary>
    /// Category could be a campaign or a challenge.
    /// </summary>
    public class FMetaProtoLevelGroup
    {
        public int DBID { get; protected set; }
        public string Name { get; protected set; }

        public string PosterName { get; protected set; }
        public FPoint2 PosterSize { get; protected set; }
        public string PosterTitleBackgroundColor { get; protected set; }

        protected List<string> mPregameMapNames = new List<string>();
        public List<string> PregameMapNames { get { return mPregameMapNames; } }
        protected List<FPoint2> mPregameMapSizes = new List<FPoint2>();
        public List<FPoint2> PregameMapSizes { get { return mPregameMapSizes; } }
        public FPoint2 ExitLocation { get; protected set; }
        public string CompletionRewardName { get; protected set; }
        public bool HasReward { get { return !string.IsNullOrEmpty(CompletionRewardName);  } }

        /// <summary>
        /// Both stay at -1 until a level set loads; afterwards they hold the DBIDs of the first and
        /// the most recent accepted sets in document order.
        /// </summary>
        protected int mFirstLevelSetDBID = -1;
        public int FirstLevelSetDBID { get { return mFirstLevelSetDBID; } }
        protected int mLastLevelSetDBID = -1;
        public int LastLevelSetDBID { get { return mLastLevelSetDBID; } }

        protected Dictionary<string, FMetaProtoLevelSet> mLevelSets = new Dictionary<string, FMetaProtoLevelSet>();
        public Dictionary<string, FMetaProtoLevelSet> LevelSets { get { return mLevelSets; } }
        protected Dictionary<int, FMetaProtoLevelSet> mLevelSetsByDBID = new Dictionary<int, FMetaProtoLevelSet>();
        public Dictionary<int, FMetaProtoLevelSet> LevelSetsByDBID { get { return mLevelSetsByDBID; } }
        protected List<FMetaProtoLevelSet> mLevelSetsByIndex = new List<FMetaProtoLevelSet>();
        public List<FMetaProtoLevelSet> LevelSetsByIndex { get { return mLevelSetsByIndex; } }

        /// <summary>
        /// Gives a 1-based position in load order, with 0 meaning not found. For sets loaded with
        /// DBIDs 10, 20 and 30, DBID 20 gives 2 and DBID 40 gives 0.
        /// </summary>
        public uint GetLevelSetIndex(int levelSetDBID)
        {
            for (int i = 0; i < mLevelSetsByIndex.Count; ++i) {
                if (mLevelSetsByIndex[i].DBID == levelSetDBID)
                    return (uint)i + 1;
            }
            return 0;
        }

        public bool LoadXml(System.Xml.XmlElement root, bool allowDuplicateNames)
        {
            // A missing DBID or Name returns false before any child is read, so the manager drops
            // the group without any of its sets.
            DBID = root.GetAttrib("DBID", 0);
            if (DBID <= 0) {
                FCoreUtil.Error("ERROR: There is a level group (campaign, challenge set) defined without a DBID.");
                return false;
            }

            Name = root.GetAttrib("Name", string.Empty);
            if (string.IsNullOrEmpty(Name)) {
                FCoreUtil.Error("ERROR: There is a levelSet defined without a Name.");
                return false;
            }

            PosterName = root.GetAttrib("Poster", string.Empty);
            // This tests Contains rather than EndsWith, so any name with ".png" inside it, not
            // only at the end, is left unchanged.
            if(!string.IsNullOrEmpty(PosterName) && !PosterName.Contains(".png")) {
                PosterName += ".png";
            }
            PosterSize = root.GetAttrib("PosterSize", FPoint2.invalid);
            // The current value is passed as the fallback, which on a fresh group is null.
            PosterTitleBackgroundColor = root.GetAttrib("PosterTitleBackgroundColor", PosterTitleBackgroundColor);
            CompletionRewardName = root.GetAttrib("CompletionRewardPack", string.Empty);
            ExitLocation = root.GetAttrib("ExitLocation", FPoint2.invalid);

            bool result = true;
            foreach (XmlNode childNode in root.ChildNodes) {
                if (childNode.NodeType == XmlNodeType.Element) {
                    XmlElement childElement = childNode as XmlElement;
                    //Level Set
                    if (childElement.Name == "LevelSet") {
                        // A set is accepted only if it loads and, unless duplicates are allowed,
                        // its Name is new; its DBID must always be new. A rejected set sets result
                        // to false while later siblings still load, and an accepted one goes into
                        // the name, DBID and load-order indexes together.
                        FMetaProtoLevelSet levelSet = new FMetaProtoLevelSet();
                        if (!levelSet.LoadXml(childElement)) {
                            FCoreUtil.Error("ERROR: Error parsing XML for level set in level group '" + Name + "'.");
                            result = false;
                        }
                        else if (!allowDuplicateNames && mLevelSets.ContainsKey(levelSet.Name)) {
                            FCoreUtil.Error("ERROR: Duplicate levelSetName '" + levelSet.Name + "' in level group '" + Name + "'.");
                            result = false;
                        }
                        else if (mLevelSetsByDBID.ContainsKey(levelSet.DBID)) {
                            FCoreUtil.Error(String.Format("ERROR: Duplicate levelSet DBID: ({0}) in levelGroup: ({1}).", levelSet.DBID, Name));
                            result = false;
                        }
                        else {
                            if (mFirstLevelSetDBID == -1)
                                mFirstLevelSetDBID = levelSet.DBID;
                            mLastLevelSetDBID = levelSet.DBID;
                            mLevelSets.Add(levelSet.Name, levelSet);
                            mLevelSetsByDBID.Add(levelSet.DBID, levelSet);
                            mLevelSetsByIndex.Add(levelSet);
                        }
                    }
                    //Pregame Loading screens and sizes
                    else if (childElement.Name == "PregameMap")
                    {
                        // Names and sizes are appended in pairs, so index i in PregameMapNames and
                        // PregameMapSizes describes the same PregameMap element.
                        string mapName = childElement.GetAttrib("PregameMapImage", "BlackSquare.png");
                        if (!string.IsNullOrEmpty(mapName) && !mapName.EndsWith(".png"))
                        {
                            mapName += ".png";
                        }
                        mPregameMapNames.Add(mapName);
                        mPregameMapSizes.Add(childElement.GetAttrib("PregameMapSize", FPoint2.invalid));                        
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns null for an unknown name rather than throwing.
        /// </summary>
        public FMetaProtoLevelSet GetLevelSetDef(string name)
        {
            if (mLevelSets.ContainsKey(name)) {
                return mLevelSets[name];
            }
            return null;
        }

        public FMetaProtoLevelSet GetLevelSetByDBID(int dbid)
        {
            if (mLevelSetsByDBID.ContainsKey(dbid)) {
                return mLevelSetsByDBID[dbid];
            }
            return null;
        }

        public FMetaProtoLevel GetLevelDef(string name, string difficulty)
        {
            FMetaProtoLevelSet levelSetDef = GetLevelSetDef(name);
            if (levelSetDef == null) {
                return null;
            }
            return levelSetDef.GetLevel(difficulty);
        }

        public FMetaProtoLevel GetLevelDef(int dbid, string difficulty)
        {
            FMetaProtoLevelSet levelSetDef = GetLevelSetByDBID(dbid);
            if (levelSetDef == null) {
                return null;
            }
            return levelSetDef.GetLevel(difficulty);
        }

        /// <summary>
        /// Passes each set's dictionary key as the level name so the levels can report their full
        /// path to the callback.
        /// </summary>
        public void CheckRequirements(FMetaRequirementData data, string campaignName, Action<string, string, string> unlockFunc)
        {
            if (mLevelSets == null)
                return;

            foreach(KeyValuePair<string, FMetaProtoLevelSet> keyValue in mLevelSets)
            {
                if (keyValue.Value != null)
                    keyValue.Value.CheckRequirements(data, campaignName, keyValue.Key, unlockFunc);
            }
        }
    }

    /// <summary>
    /// A collection of maps.
    /// </summary>
    public class FMetaProtoLevelSet
    {
        public int DBID { get; protected set; }
        public string Name { get; protected set; }
        public FPoint2 PregameMapLocation { get; protected set; }
        public FPoint2 PregameRewardOffset { get; protected set; }
        public string NormalRewardIconName { get; protected set; }
        public int HardRewardDBID { get; protected set; }
        public string RewardLootTableName { get; protected set; }
        public LevelSetRewardTypes RewardTypeHard;
        public LevelSetRewardTypes RewardTypeNormal;

        protected Dictionary<string, FMetaProtoLevel> mLevels = new Dictionary<string, FMetaProtoLevel>();
        public Dictionary<string, FMetaProtoLevel> Levels { get { return mLevels; } }
        protected Dictionary<int, FMetaProtoLevel> mLevelsByDBID = new Dictionary<int, FMetaProtoLevel>();
        public Dictionary<int, FMetaProtoLevel> LevelsByDBID { get { return mLevelsByDBID; } }
        protected List<FMetaProtoLevel> mLevelsByIndex = new List<FMetaProtoLevel>();
        public List<FMetaProtoLevel> LevelsByIndex { get { return mLevelsByIndex; } }

        /// <summary>
        /// Sets the defaults that LoadXml falls back on; HardRewardDBID stays -1 when the attribute
        /// is absent, since its current value is passed as the fallback.
        /// </summary>
        public FMetaProtoLevelSet()
        {
            PregameMapLocation = FPoint2.invalid;
            PregameRewardOffset = FPoint2.invalid;
            NormalRewardIconName = "";
            RewardLootTableName = "";
            HardRewardDBID = -1;
            RewardTypeHard = LevelSetRewardTypes.Unknown;
            RewardTypeNormal = LevelSetRewardTypes.Unknown;
        }

        public bool LoadXml(System.Xml.XmlElement root)
        {
            DBID = root.GetAttrib("DBID", 0);
            if (DBID <= 0) {
                FCoreUtil.Error("ERROR: There is a level set defined without a DBID.");
                return false;
            }

            Name = root.GetAttrib("Name", string.Empty);
            if (string.IsNullOrEmpty(Name)) {
                FCoreUtil.Error("ERROR: There is a levelSet defined without a Name.");
                return false;
            }

            PregameMapLocation = root.GetAttrib("PregameMapLocation", FPoint2.invalid);
            PregameRewardOffset = root.GetAttrib("PregameRewardOffset", FPoint2.invalid);
            NormalRewardIconName = root.GetAttrib("NormalRewardIconName", "");
            HardRewardDBID = root.GetAttrib("HardRewardDBID", HardRewardDBID);
            RewardLootTableName = root.GetAttrib("RewardLootTableName", "");
            // The reward types are parsed from their names and stay Unknown unless FEnum.TryParse
            // assigns them.
            FEnum.TryParse(root.GetAttrib("RewardTypeHard", "Unknown"), ref RewardTypeHard);
            FEnum.TryParse(root.GetAttrib("RewardTypeNormal", "Unknown"), ref RewardTypeNormal);

            bool result = true;
            foreach (XmlNode childNode in root.ChildNodes) {
                if (childNode.NodeType == XmlNodeType.Element) {
                    XmlElement childElement = childNode as XmlElement;
                    if (childElement.Name == "Level") {
                        // A level that fails to load only sets result to false. A loaded level
                        // goes into all three indexes, and Difficulty must be unique within a set
                        // because Dictionary.Add throws on a repeated key, as it does on a
                        // repeated DBID.
                        FMetaProtoLevel levelDef = new FMetaProtoLevel();
                        if (!levelDef.LoadXml(childElement)) {
                            FCoreUtil.Error("ERROR: Error parsing XML for level inside level set '" + Name + "'.");
                            result = false;
                        }
                        else {
                            mLevels.Add(levelDef.Difficulty, levelDef);
                            mLevelsByDBID.Add(levelDef.DBID, levelDef);
                            mLevelsByIndex.Add(levelDef);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Difficulty is the key, so each set holds at most one level per difficulty; an unknown
        /// difficulty gives null.
        /// </summary>
        public FMetaProtoLevel GetLevel(string difficulty)
        {
            if (mLevels.ContainsKey(difficulty)) {
                return mLevels[difficulty];
            }
            return null;
        }

        public FMetaProtoLevel GetLevelByDBID(int dbid)
        {
            if (mLevelsByDBID.ContainsKey(dbid)) {
                return mLevelsByDBID[dbid];
            }
            return null;
        }

        public void CheckRequirements(FMetaRequirementData data, string campaignName, string levelName, Action<string, string, string> unlockFunc)
        {
            if (mLevels == null)
                return;

            // Each level is checked independently, and the difficulty key is passed on as the
            // third value the callback receives.
            foreach (KeyValuePair<string, FMetaProtoLevel> keyValue in mLevels) {
                if (keyValue.Value != null)
                    keyValue.Value.CheckRequirements(data, campaignName, levelName, keyValue.Key, unlockFunc);
            }
        }
    }
}
