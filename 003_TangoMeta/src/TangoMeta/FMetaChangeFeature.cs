/*
 * Describes a change to a player feature, held as one PlayerFeatures value and stored in binary as
 * a ulong. The value comes from an enum name in one of two ways. ParseDetail fails with a warning
 * on an unknown name, while the string constructor falls back to PlayerFeatures.None. The enum's
 * numeric value doubles as the item id for GetGDBID.
 */
using BXPCoreUtil;
using System.Collections.Generic;
using TangoSim;
using Newtonsoft.Json;

namespace TangoMeta
{
    [MetaChange(MetaChangeEntity.Feature)]
    public class FMetaChangeFeature : FMetaChange, IAwardable
    {
        private const uint cCurrentVersion = 0;

        [JsonProperty]
        public PlayerFeatures Feature { get; protected set;}

        public override string GetLootString()
        {
            return base.GetLootString() + Feature.ToString();
        }

        /// <summary>
        /// Matches only when the base check passes and both changes refer to the same Feature.
        /// </summary>
        public override bool IsSimilarTo(FMetaChange other)
        {
            if (!base.IsSimilarTo(other))
            {
                return false;
            }
            FMetaChangeFeature someOther = other as FMetaChangeFeature;
            if (someOther == null)
            {
                return false;
            }
            if (someOther.Feature != Feature)
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// The enum value cast to int is the id handed to FItemGDBIDHelper, so the result is never
        /// null.
        /// </summary>
        public ulong? GetGDBID()
        {
            ulong GDBID = 0UL;
            FItemGDBIDHelper.GetGDBID(Entity, (int)Feature, out GDBID);
            return GDBID;
        }

        public override MetaChangeBucket GetBucket()
        {
            return MetaChangeBucket.Player;
        }

        /// <summary>
        /// A positive Quantity credits; zero or less debits.
        /// </summary>
        public HardAwardTypes GetHardAwardType()
        {
            if (Quantity > 0)
            {
                return HardAwardTypes.ItemCredit;
            }
            else
            {
                return HardAwardTypes.ItemDebit;
            }
        }

        public FMetaChangeFeature()
            : base()
        {
        }

        public FMetaChangeFeature(FMetaChangeFeature other)
            : base(other)
        {
            Feature = other.Feature;
        }

        public FMetaChangeFeature(MetaChangeVerb verb, PlayerFeatures feature)
            : base(verb, 1)
        {
            Feature = feature;
        }

        /// <summary>
        /// Enum.Parse throws on a null, empty or unknown name. Any such failure leaves Feature at
        /// None rather than failing the constructor.
        /// </summary>
        public FMetaChangeFeature(MetaChangeVerb verb, string featureName)
            : base(verb, 1)
        {
            try
            {
                Feature = (PlayerFeatures)System.Enum.Parse(typeof(PlayerFeatures), featureName);
            }
            catch
            {
                Feature = PlayerFeatures.None;
            }

        }

        #region IO
        /// <summary>
        /// Takes exactly one detail, an enum name. Unlike the string constructor, an unknown name
        /// makes the parse fail.
        /// </summary>
        public override bool ParseDetail(MetaChangeVerb verb, List<string> detail, int quantity)
        {
            if ( !ParseBase(verb, quantity ))
            {
                return false;
            }
            if ( detail.Count != 1 )
            {
                FCoreUtil.Warning("Detail for FMetaChangeFeature has incorrect count({0})", detail.Count );
                return false;
            }
            PlayerFeatures param = PlayerFeatures.None;
            if (FEnum.TryParse<PlayerFeatures>(detail[0], ref param))
            {
                Feature = param;
            }
            else
            {
                FCoreUtil.Warning("FMetaChangeFeature doesn't recognize feature string '{0}'", detail[0] );
                return false;
            }
            return true;
        }

        public override bool ReadChildData(FBinReader reader)
        {
            var version = reader.ReadUInt();

            Feature = (PlayerFeatures)reader.ReadUlong();
            return true;
        }

        /// <summary>
        /// Writes the version, then the feature widened to ulong; ReadChildData reads them back in
        /// this order.
        /// </summary>
        public override void WriteChildData(FBinWriter writer)
        {
            writer.Write(cCurrentVersion);

            writer.Write((ulong)Feature);
        }
        #endregion
    }
}
