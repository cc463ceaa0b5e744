/*
 * Describes a punch-card state for a named chest through three values: the chest name, a punch
 * time and a level. GetBucket always returns the reward bucket. CreateCreate and CreateUpdate
 * build Create and Update changes by using object initializers to fill the protected setters, and
 * the copy constructor duplicates all three fields. Binary data is a version word, the nullable
 * chest name, the time and then the level, read back in that same order.
 */
using System;
using System.Collections.Generic;

namespace TangoMeta
{
    [MetaChange(MetaChangeEntity.PunchCard)]
    public class FMetaChangePunchCard : FMetaChange, INotAwardable
    {
        [Newtonsoft.Json.JsonProperty]
        public string PunchCardChestName { get; protected set; }
        public DateTime PunchTime { get; protected set; }
        public int Level { get; protected set; }

        public override string GetLootString()
        {
            // Optional parts are appended only when set. The time is added when it is not
            // DateTime.MinValue, and the level when it is above 0. For example, level 3 with no
            // time gives the base string followed by ".chestname.3". DateTime.ToString uses the
            // current culture's format.
            string s = base.GetLootString() + "." + PunchCardChestName;

            if (PunchTime != DateTime.MinValue)
            {
                s += "." + PunchTime.ToString();
            }

            if (Level > 0)
            {
                s += "." + Level.ToString();
            }

            return s;
        }

        public override MetaChangeBucket GetBucket()
        {
            return MetaChangeBucket.Reward;
        }

        const uint cCurrentVersion = 0;
        public FMetaChangePunchCard()
        { }

        public FMetaChangePunchCard(FMetaChangePunchCard other) : base(other) {
            this.PunchCardChestName = other.PunchCardChestName;
            this.PunchTime = other.PunchTime;
            this.Level = other.Level;
        }

        /// <summary>
        /// Leaves the chest name, time and level at their defaults, and the factory methods fill
        /// them.
        /// </summary>
        public FMetaChangePunchCard(MetaChangeVerb verb) : base(verb, 1) { }

        public static FMetaChangePunchCard CreateCreate(string punchCardChestName, DateTime punchTime, int level)
        {
            return new FMetaChangePunchCard(MetaChangeVerb.Create) {
                PunchCardChestName = punchCardChestName,
                PunchTime = punchTime,
                Level = level
            };
        }

        /// <summary>
        /// The cooldownTime argument is stored in PunchTime.
        /// </summary>
        public static FMetaChangePunchCard CreateUpdate(string punchCardChestName, DateTime cooldownTime, int level)
        {
            return new FMetaChangePunchCard(MetaChangeVerb.Update) {
                PunchCardChestName = punchCardChestName,
                PunchTime = cooldownTime,
                Level = level
            };
        }

        public override bool ParseDetail(MetaChangeVerb verb, List<string> detail, int quantity)
        {
            if (!ParseBase(verb, quantity))
                return false;

            return false;
        }

        public override bool ReadChildData(FBinReader reader)
        {
            // The version word is read only to keep the stream aligned. The fields after it must
            // follow the order WriteChildData uses.
            UInt32 version              = reader.ReadUInt();
            this.PunchCardChestName = reader.ReadNullableString();
            this.PunchTime = reader.ReadDateTime();
            this.Level = reader.ReadInt();
            return true;
        }

        public override void WriteChildData(FBinWriter writer)
        {
            writer.Write(cCurrentVersion);
            writer.WriteNullableString(this.PunchCardChestName);
            writer.Write(this.PunchTime);
            writer.Write(this.Level);
        }
    }
}
