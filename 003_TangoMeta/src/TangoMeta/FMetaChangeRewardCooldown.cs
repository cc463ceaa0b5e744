/*
 * Tracks a cooldown for a named chest as a chest name plus a cooldown time, and GetBucket always
 * returns the reward bucket. Create and Update changes come from the two factories, which set the
 * protected properties through object initializers. ParseDetail takes the same pair from two text
 * entries. The binary form is a version word, the nullable name and then the time. Similarity
 * compares only the chest name.
 */
using System;
using System.Collections.Generic;

namespace TangoMeta
{
    [MetaChange(MetaChangeEntity.RewardCooldown)]
    public class FMetaChangeRewardCooldown : FMetaChange, INotAwardable
    {
        [Newtonsoft.Json.JsonProperty]
        public string ChestName { get; protected set; }

        [Newtonsoft.Json.JsonProperty]
        public DateTime CooldownTime { get; protected set; }

        public override string GetLootString()
        {
            // The time is appended only when it is not DateTime.MinValue, using DateTime.ToString
            // in the current culture, so a change with no time gives just the base string, a dot
            // and the chest name.
            string s = base.GetLootString() + "." + ChestName;

            if (CooldownTime != DateTime.MinValue)
            {
                s += "." + CooldownTime.ToString();
            }

            return s;
        }

        public override bool IsSimilarTo(FMetaChange other)
        {
            if (!base.IsSimilarTo(other))
                return false;

            FMetaChangeRewardCooldown cooldown = other as FMetaChangeRewardCooldown;
            if (cooldown == null)
                return false;

            // CooldownTime is not compared, so two changes for the same chest with different times
            // still match.
            if (cooldown.ChestName != ChestName)
                return false;

            return true;
        }

        public override MetaChangeBucket GetBucket()
        {
            return MetaChangeBucket.Reward;
        }

        const uint cCurrentVersion = 0;
        public FMetaChangeRewardCooldown()
        { }

        public FMetaChangeRewardCooldown(FMetaChangeRewardCooldown other) : base(other) {
            this.ChestName = other.ChestName;
            this.CooldownTime = other.CooldownTime;
        }

        /// <summary>
        /// Sets only the verb and quantity 1, and the factories fill the chest name and time
        /// afterwards.
        /// </summary>
        public FMetaChangeRewardCooldown(MetaChangeVerb verb) : base(verb, 1) { }

        public static FMetaChangeRewardCooldown CreateCreate(string chestName, DateTime cooldownTime)
        {
            return new FMetaChangeRewardCooldown(MetaChangeVerb.Create) {
                ChestName = chestName,
                CooldownTime = cooldownTime
            };
        }

        public static FMetaChangeRewardCooldown CreateUpdate(string chestName, DateTime cooldownTime)
        {
            return new FMetaChangeRewardCooldown(MetaChangeVerb.Update) {
                ChestName = chestName,
                CooldownTime = cooldownTime
            };
        }

        public override bool ParseDetail(MetaChangeVerb verb, List<string> detail, int quantity)
        {
            if (!ParseBase(verb, quantity))
                return false;

            // Exactly two entries are expected: the chest name, then a time string parsed with
            // DateTime.TryParse in the current culture.
            if (detail.Count != 2)
            {
                FCoreUtil.Warning("Detail for FMetaChangeRewardCooldown has incorrect count({0})", detail.Count);
                return false;
            }

            // ChestName is assigned before the time is checked, so a failed time parse returns
            // false with the name already changed.
            this.ChestName = detail[0];
            DateTime result;
            if (!DateTime.TryParse(detail[1], out result))
                return false;

            this.CooldownTime = result;
            return true;
        }

        public override bool ReadChildData(FBinReader reader)
        {
            // The version word is read to stay aligned with WriteChildData and is not otherwise
            // used.
            UInt32 version                               = reader.ReadUInt();
            this.ChestName   = reader.ReadNullableString();
            this.CooldownTime = reader.ReadDateTime();
            return true;
        }

        public override void WriteChildData(FBinWriter writer)
        {
            writer.Write(cCurrentVersion);
            writer.WriteNullableString(this.ChestName);
            writer.Write(this.CooldownTime);
        }
    }
}
