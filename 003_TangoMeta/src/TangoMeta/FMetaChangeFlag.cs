/*
 * Describes setting or clearing a player flag, held as one PlayerFlags value. The type is not
 * awardable, so it has no item id or award type. Changes come from an enum name in ParseDetail,
 * from code through the constructors, or from binary, where the flag is stored as a ulong after a
 * version number. Two flag changes are similar when the base check passes and the flags agree.
 */
using BXPCoreUtil;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TangoMeta
{
    [MetaChange(MetaChangeEntity.Flag)]
    public class FMetaChangeFlag : FMetaChange, INotAwardable
    {
        private const uint cCurrentVersion = 0;

        [JsonProperty]
        public PlayerFlags Flag { get; protected set;}

        public override string GetLootString()
        {
            return base.GetLootString() + "." + Flag.ToString();
        }

        public override bool IsSimilarTo(FMetaChange other)
        {
            if (!base.IsSimilarTo(other))
            {
                return false;
            }
            FMetaChangeFlag someOther = other as FMetaChangeFlag;
            if (someOther == null)
            {
                return false;
            }
            if (someOther.Flag != Flag)
            {
                return false;
            }

            return true;
        }

        public override MetaChangeBucket GetBucket()
        {
            return MetaChangeBucket.Player;
        }

        public FMetaChangeFlag()
            : base()
        {
        }

        public FMetaChangeFlag(FMetaChangeFlag other)
            : base(other)
        {
            Flag = other.Flag;
        }

        /// <summary>
        /// true maps to the Set verb and false to Unset, with quantity fixed at 1.
        /// </summary>
        public FMetaChangeFlag(PlayerFlags flag, bool newValue) : base()
        {
            if ( newValue )
            {
                Verb = MetaChangeVerb.Set;
            }
            else
            {
                Verb = MetaChangeVerb.Unset;
            }
            Quantity = 1;
            Flag = flag;
        }

        public FMetaChangeFlag(MetaChangeVerb verb, PlayerFlags flag)
            : base(verb, 1)
        {
            Flag = flag;
        }

        /// <summary>
        /// Any parse failure, including a null or unknown name, leaves Flag at None instead of
        /// throwing.
        /// </summary>
        public FMetaChangeFlag(MetaChangeVerb verb, string FlagName)
            : base(verb, 1)
        {
            try
            {
                Flag = (PlayerFlags) System.Enum.Parse(typeof(PlayerFlags), FlagName);
            }
            catch
            {
                Flag = PlayerFlags.None;
            }

        }

        #region IO
        /// <summary>
        /// Requires exactly one detail naming a PlayerFlags member. An unrecognized name logs a
        /// warning and returns false.
        /// </summary>
        public override bool ParseDetail(MetaChangeVerb verb, List<string> detail, int quantity)
        {
            if ( !ParseBase(verb, quantity ))
            {
                return false;
            }
            if ( detail.Count != 1 )
            {
                FCoreUtil.Warning("Detail for FMetaChangeFlag has incorrect count({0})", detail.Count );
                return false;
            }
            PlayerFlags param = PlayerFlags.None;
            if (FEnum.TryParse<PlayerFlags>(detail[0], ref param))
            {
                Flag = param;
            }
            else
            {
                FCoreUtil.Warning("FMetaChangeFlag doesn't recognize Flag string '{0}'", detail[0] );
                return false;
            }
            return true;
        }

        public override bool ReadChildData(FBinReader reader)
        {
            var version = reader.ReadUInt();

            Flag = (PlayerFlags)reader.ReadUlong();
            return true;
        }

        /// <summary>
        /// The order must match ReadChildData: version, then the flag as ulong.
        /// </summary>
        public override void WriteChildData(FBinWriter writer)
        {
            writer.Write(cCurrentVersion);

            writer.Write((ulong)Flag);
        }
        #endregion
    }
}
