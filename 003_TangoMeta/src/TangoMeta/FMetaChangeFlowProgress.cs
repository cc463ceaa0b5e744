/*
 * Records a change to the player's flow progress as a FlowProgress enum value, and GetBucket
 * always returns the player bucket. The value can be supplied directly or as a name. The
 * name-taking constructor falls back to None on any parse failure, while ParseDetail rejects
 * unknown names with a warning. Serialization writes a version word and then the enum widened to a
 * 64-bit integer, and ReadChildData reads them back in the same order.
 */
using System;
using System.Collections.Generic;

namespace TangoMeta
{
    [MetaChange(MetaChangeEntity.FlowProgress)]
    public class FMetaChangeFlowProgress : FMetaChange, INotAwardable
    {
        [Newtonsoft.Json.JsonProperty]
        public FlowProgress Progress { get; protected set; }

        public override string GetLootString()
        {
            return base.GetLootString() + this.Progress.ToString();
        }

        public override bool IsSimilarTo(FMetaChange other)
        {
            if (!base.IsSimilarTo(other))
                return false;

            FMetaChangeFlowProgress flowProgressChange = other as FMetaChangeFlowProgress;
            if (flowProgressChange == null)
                return false;

            // After the base comparison, flow progress changes are similar only when their enum
            // values are equal.
            if (flowProgressChange.Progress != this.Progress)
                return false;

            return true;
        }

        public override MetaChangeBucket GetBucket()
        {
            return MetaChangeBucket.Player;
        }

        const uint cCurrentVersion = 0;
        public FMetaChangeFlowProgress()
        { }

        public FMetaChangeFlowProgress(FMetaChangeFlowProgress other) : base(other) {
            this.Progress = other.Progress;
        }

        public FMetaChangeFlowProgress(MetaChangeVerb verb, FlowProgress progress) : base(verb, 1)
        {
            this.Progress = progress;
        }

        /// <summary>
        /// Any exception from Enum.Parse is swallowed, including one for a null or unknown name,
        /// and Progress is left at None instead of throwing.
        /// </summary>
        public FMetaChangeFlowProgress(MetaChangeVerb verb, string flowProgressName) : base(verb, 1)
        {
            try
            {
                this.Progress = (FlowProgress)System.Enum.Parse(typeof(FlowProgress), flowProgressName);
            }
            catch
            {
                Progress = FlowProgress.None;
            }
        }

        public override bool ParseDetail(MetaChangeVerb verb, List<string> detail, int quantity)
        {
            if (!ParseBase(verb, quantity))
                return false;

            if (detail.Count != 1)
            {
                FCoreUtil.Warning("Detail for FMetaChangeFeature has incorrect count({0})", detail.Count);
                return false;
            }

            // Starts at None. FEnum.TryParse receives the value by ref, and Progress is assigned
            // only when the parse reports success.
            FlowProgress result = FlowProgress.None;
            if (FEnum.TryParse(detail[0], ref result))
            {
                this.Progress = result;
            }
            else
            {
                FCoreUtil.Warning("FMetaChangeFlowProgress doesn't recognize feature string '{0}'", detail[0]);
                return false;
            }

            return true;
        }

        public override bool ReadChildData(FBinReader reader)
        {
            UInt32 version = reader.ReadUInt();
            // Reads the 64-bit value written by WriteChildData and casts it back to the enum.
            this.Progress = (FlowProgress)reader.ReadUlong();
            return true;
        }

        public override void WriteChildData(FBinWriter writer)
        {
            writer.Write(cCurrentVersion);
            // The enum is cast to UInt64 so the value always occupies a 64-bit slot after the
            // version word.
            writer.Write((UInt64)this.Progress);
        }
    }
}
