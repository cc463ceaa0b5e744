/*
 * Describes a change to a level's state. A level is named by four strings: Mode, Group, LevelName
 * and Difficulty. An optional Attribute names a counter such as "Attempts" or "Wins". The static
 * Create turns a mode's nested group, level and difficulty dictionaries into a list of Create,
 * Unlock and Delta changes. The four strings resolve to a level DBID through the level definition
 * manager, and that DBID feeds GetGDBID. All five strings are stored in binary as nullable
 * strings.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TangoMeta
{
    [MetaChange(MetaChangeEntity.Level)]
    public class FMetaChangeLevel : FMetaChange, IAwardable
    {
        private const uint cCurrentVersion = 0;

        [JsonProperty]
        public string Mode { get; protected set; }
        [JsonProperty]
        public string Group { get; protected set; }
        [JsonProperty]
        public string LevelName { get; protected set; }
        [JsonProperty]
        public string Difficulty { get; protected set; }
        /// <summary>
        /// Null for plain level changes. It is set only by the seven-argument constructor, the copy
        /// constructor or a binary read.
        /// </summary>
        [JsonProperty]
        public string Attribute { get;  protected set; }

        /// <summary>
        /// Mode "A", Group "G", level "L", Difficulty "D" and Attribute "Wins" yield base +
        /// ".A.G.L.D.Wins". A null Attribute adds nothing.
        /// </summary>
        public override string GetLootString()
        {
            string ret = base.GetLootString() + "." + Mode + "." + Group + "." + LevelName + "." + Difficulty;
            if (Attribute != null)
            {
                ret += "." + Attribute;
            }
            return ret;
        }

        /// <summary>
        /// All five strings must be equal, so changes to different counters of one level are not
        /// similar.
        /// </summary>
        public override bool IsSimilarTo(FMetaChange other)
        {
            if (!base.IsSimilarTo(other))
            {
                return false;
            }
            FMetaChangeLevel someOther = other as FMetaChangeLevel;
            if (someOther == null)
            {
                return false;
            }
            if (someOther.Mode != Mode)
            {
                return false;
            }
            if (someOther.Group != Group)
            {
                return false;
            }
            if (someOther.LevelName != LevelName)
            {
                return false;
            }
            if (someOther.Difficulty != Difficulty)
            {
                return false;
            }
            if (someOther.Attribute != Attribute)
            {
                return false;
            }

            return true;
        }

        public override MetaChangeBucket GetBucket()
        {
            return MetaChangeBucket.Level;
        }

        /// <summary>
        /// Returns 0, not null, when the level cannot be found.
        /// </summary>
        public ulong? GetGDBID()
        {
            ulong GDBID = 0UL;
            int? levelDBID = GetDBID();
            if (levelDBID != null)
            {
                FItemGDBIDHelper.GetGDBID(Entity, levelDBID.Value, out GDBID);
            }
            return GDBID;
        }

        /// <summary>
        /// Null when the manager has no tuple for the four strings, or when the tuple has no Level.
        /// </summary>
        public int? GetDBID()
        {
            int? dbid = null;
            FMetaProtoLevelDefTuple tuple = FMeta.LevelDefManager.GetLevelTuple(Mode, Group, LevelName, Difficulty);
            if ( tuple != null && tuple.Level != null )
            {
                dbid = tuple.Level.DBID;
            }
            return dbid;
        }

        /// <summary>
        /// Only Unlock is a credit. Create, Delta and any other verb give no hard award.
        /// </summary>
        public HardAwardTypes GetHardAwardType()
        {
            switch (Verb)
            {
                case MetaChangeVerb.Unlock:
                    return HardAwardTypes.ItemCredit;
                case MetaChangeVerb.Create:
                case MetaChangeVerb.Delta:
                default:
                    return HardAwardTypes.NoHardAward;
            }
        }

        /// <summary>
        /// Every difficulty gets a Create change. An unlocked difficulty also gets Unlock, plus one
        /// Delta for each counter above zero, with the count as its quantity. For example, an
        /// unlocked difficulty with 3 attempts and 0 wins gives Create, Unlock, and Delta
        /// "Attempts" with quantity 3. A locked difficulty gives Create only, whatever its counts.
        /// </summary>
        public static IEnumerable<FMetaChange> Create(string mode, Dictionary<string, FLevelGroupInfo> levelGroups)
        {
            List<FMetaChange> ret = new List<FMetaChange>();
            foreach (KeyValuePair<string, FLevelGroupInfo> kvpG in levelGroups)
            {
                string group = kvpG.Key;
                FLevelGroupInfo levelGroup = kvpG.Value;
                foreach (KeyValuePair<string, FLevelSetInfo> kvpL in levelGroup.Levels)
                {
                    string level = kvpL.Key;
                    FLevelSetInfo levelInfo = kvpL.Value;
                    foreach (KeyValuePair<string, FLevelInfo> kvpD in levelInfo.Difficulties)
                    {
                        string difficulty = kvpD.Key;
                        FLevelInfo difficultyInfo = kvpD.Value;
                        ret.Add(new FMetaChangeLevel(MetaChangeVerb.Create, mode, group, level, difficulty));
                        if (difficultyInfo.Unlocked)
                        {
                            ret.Add(new FMetaChangeLevel(MetaChangeVerb.Unlock, mode, group, level, difficulty));
                            if ( difficultyInfo.Attempts > 0 )
                            {
                                ret.Add(new FMetaChangeLevel(MetaChangeVerb.Delta, mode, group, level, difficulty, "Attempts", difficultyInfo.Attempts));
                            }
                            if ( difficultyInfo.Wins > 0 )
                            {
                                ret.Add(new FMetaChangeLevel(MetaChangeVerb.Delta, mode, group, level, difficulty, "Wins", difficultyInfo.Wins));
                            }
                        }
                    }
                }
            }
            return ret;
        }

        public FMetaChangeLevel()
            : base()
        {
        }

        public FMetaChangeLevel(FMetaChangeLevel other)
            : base (other)
        {
            Mode = other.Mode;
            Group = other.Group;
            LevelName = other.LevelName;
            Difficulty = other.Difficulty;
            Attribute = other.Attribute;
        }

        /// <summary>
        /// levelType becomes Mode. Quantity is 1 and Attribute stays null.
        /// </summary>
        public FMetaChangeLevel(MetaChangeVerb verb, string levelType, string groupName, string levelName, string difficulty)
            : base(verb, 1)
        {
            Mode = levelType;
            Group = groupName;
            LevelName = levelName;
            Difficulty = difficulty;
        }

        public FMetaChangeLevel(MetaChangeVerb verb, string levelType, string groupName, string levelName, string difficulty, string attribute, int quantity )
            : base(verb, quantity)
        {
            Mode = levelType;
            Group = groupName;
            LevelName = levelName;
            Difficulty = difficulty;
            Attribute = attribute;
        }

        #region IO
        /// <summary>
        /// Needs exactly four details, in the order mode, group, level, difficulty. Attribute is
        /// not read from text.
        /// </summary>
        public override bool ParseDetail(MetaChangeVerb verb, List<string> detail, int quantity)
        {
            if ( !ParseBase(verb, quantity ))
            {
                return false;
            }
            if ( detail.Count != 4 )
            {
                FCoreUtil.Warning("Detail for FMetaChangeLevel has incorrect count({0})", detail.Count );
                return false;
            }
            Mode = detail[0];
            Group = detail[1];
            LevelName = detail[2];
            Difficulty = detail[3];
            return true;
        }

        public override bool ReadChildData(FBinReader reader)
        {
            var version = reader.ReadUInt();

            Mode = reader.ReadNullableString();
            Group = reader.ReadNullableString();
            LevelName = reader.ReadNullableString();
            Difficulty = reader.ReadNullableString();
            Attribute = reader.ReadNullableString();
            return true;
        }

        /// <summary>
        /// The order must match ReadChildData.
        /// </summary>
        public override void WriteChildData(FBinWriter writer)
        {
            writer.Write(cCurrentVersion);

            writer.WriteNullableString(Mode);
            writer.WriteNullableString(Group);
            writer.WriteNullableString(LevelName);
            writer.WriteNullableString(Difficulty);
            writer.WriteNullableString(Attribute);
        }
        #endregion
    }
}
