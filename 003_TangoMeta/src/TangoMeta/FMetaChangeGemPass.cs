using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TangoMeta
{
    /// <summary>
    /// records the claiming of a daily gem pass reward
    /// records the starting of a gem pass
    /// </summary>
    [MetaChange(MetaChangeEntity.GemPass)]
    public class FMetaChangeGemPass : FMetaChange, IAwardable
    {
        /// <summary>
        /// Every gem pass change shares this one DBID, which is also the id used to derive the
        /// GDBID.
        /// </summary>
        public const uint cGemPassDBID = 101;

        const uint cCurrentVersion = 0;
        [JsonConverter(typeof(UlongJsonConverter))]
        public ulong PassID { get; protected set; }

        [JsonProperty]
        public uint DBID { get { return cGemPassDBID; } }

        [JsonProperty]
        public GemPassType PassType { get; protected set; }

        [JsonProperty]
        public DateTime StartTime { get; protected set; }

        /// <summary>
        /// this field (if set) is the day to claim the reward for
        /// </summary>
        [JsonProperty]
        public int DayToClaim { get; protected set; }

        [JsonProperty]
        public bool? HasShownRepurchaseFlow { get; set; }

        public FMetaChangeGemPass()
        {
            // -1 marks that no claim day is set; only the daily-claim delta sets a real day.
            DayToClaim = -1;
        }

        /// <summary>
        /// HasShownRepurchaseFlow is not copied, so a copy always has it null.
        /// </summary>
        public FMetaChangeGemPass(FMetaChangeGemPass other)
            :base(other)
        {
            PassID = other.PassID;
            PassType = other.PassType;
            StartTime = other.StartTime;
            DayToClaim = other.DayToClaim;
        }

        public FMetaChangeGemPass(MetaChangeVerb verb)
            : base(verb, 1)
        {
            DayToClaim = -1;
        }

        /// <summary>
        /// for creating a daily claim delta packet (existing gem pass)
        /// </summary>
        /// <param name="daysClaimed">total days claimd</param>
        public static FMetaChange CreateDelta(int daysClaimed)
        {
            return new FMetaChangeGemPass(MetaChangeVerb.Delta)
            {
                DayToClaim = daysClaimed,
            };
        }

        /// <summary>
        /// for changing the start day (existing gem pass)
        /// </summary>
        public static FMetaChange CreateDelta(DateTime newStartTime)
        {
            return new FMetaChangeGemPass(MetaChangeVerb.Delta)
            {
                StartTime = newStartTime
            };
        }

        /// <summary>
        /// changes a player's flag for the repurchase flow. if false, will check against server time + OfferData before showing the repurchase offer window
        /// </summary>
        public static FMetaChange CreateDelta(bool hasShownRepurchaseFlow)
        {
            return new FMetaChangeGemPass(MetaChangeVerb.Delta)
            {
                HasShownRepurchaseFlow = hasShownRepurchaseFlow
            };
        }

        public static FMetaChange CreateRemove()
        {
            FMetaChangeGemPass change = new FMetaChangeGemPass(MetaChangeVerb.Remove);
            return change;
        }

        /// <summary>
        /// for starting a new gem pass, either for the first time or to replace an expired
        /// and existing gem pass
        /// </summary>
        public static FMetaChange CreateCreate(GemPassType passType, DateTime startTime, ulong passID)
        {
            return new FMetaChangeGemPass(MetaChangeVerb.Create)
            {
                PassID = passID,
                PassType = passType,
                StartTime = startTime
            };
        }

        /// <summary>
        /// No detail is read, so a change parsed from text keeps the defaults, including DayToClaim
        /// -1.
        /// </summary>
        public override bool ParseDetail(MetaChangeVerb verb, List<string> detail, int quantity)
        {
            if (!base.ParseBase(verb, quantity))
            {
                return false;
            }

            return true;
        }

        public override bool ReadChildData(FBinReader reader)
        {
            uint version = reader.ReadUInt();
            PassID = reader.ReadUlong();
            PassType = (GemPassType)reader.ReadInt();
            StartTime = reader.ReadDateTime();
            DayToClaim = reader.ReadInt();
            return true;
        }

        /// <summary>
        /// HasShownRepurchaseFlow is not written, so it does not survive a binary round trip and
        /// reads back as null.
        /// </summary>
        public override void WriteChildData(FBinWriter writer)
        {
            writer.Write(cCurrentVersion);
            writer.Write(PassID);
            writer.Write((int)PassType);
            writer.Write(StartTime);
            writer.Write(DayToClaim);
        }

        public override MetaChangeBucket GetBucket()
        {
            return MetaChangeBucket.Reward;
        }

        public ulong? GetGDBID()
        {
            ulong GDBID = 0;
            FItemGDBIDHelper.GetGDBID(Entity, cGemPassDBID, out GDBID);
            return GDBID;
        }

        public HardAwardTypes GetHardAwardType()
        {
            // Every gem pass change counts as a daily reward award, whatever its verb.
            return HardAwardTypes.GemPass;
        }
    }
}
