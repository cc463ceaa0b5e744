/*
 * Holds one expiration time for a starter pack, and GetBucket always returns the reward bucket.
 * The time comes either from CreateSet, which uses the Set verb, or from ParseDetail, which parses
 * a single date string. The binary form is a version word followed by the DateTime, read back in
 * the same order.
 */
using System;
using System.Collections.Generic;

namespace TangoMeta
{
    [MetaChange(MetaChangeEntity.StarterPackExpiration)]
    public class FMetaChangeStarterPackExpiration : FMetaChange, INotAwardable
    {
        [Newtonsoft.Json.JsonProperty]
        public DateTime Expiration { get; protected set; }

        public override string GetLootString()
        {
            // The expiration time is always appended, even when it is DateTime.MinValue, using
            // DateTime.ToString in the current culture.
            string s = base.GetLootString() + "." + Expiration.ToString();

            return s;
        }

        public override MetaChangeBucket GetBucket()
        {
            return MetaChangeBucket.Reward;
        }

        const uint cCurrentVersion = 0;
        public FMetaChangeStarterPackExpiration()
        { }

        public FMetaChangeStarterPackExpiration(FMetaChangeStarterPackExpiration other) : base(other) {
            this.Expiration = other.Expiration;
        }

        /// <summary>
        /// Sets only the verb and quantity 1, and CreateSet fills Expiration afterwards.
        /// </summary>
        public FMetaChangeStarterPackExpiration(MetaChangeVerb verb) : base(verb, 1) { }

        public static FMetaChangeStarterPackExpiration CreateSet(DateTime expirationTime)
        {
            return new FMetaChangeStarterPackExpiration(MetaChangeVerb.Set) { Expiration = expirationTime };
        }

        public override bool ParseDetail(MetaChangeVerb verb, List<string> detail, int quantity)
        {
            if (!ParseBase(verb, quantity))
                return false;

            if (detail.Count != 1)
            {
                FCoreUtil.Warning("Detail for FMetaChangeStarterPackExpiration has incorrect count({0})", detail.Count);
                return false;
            }

            // TryParse overwrites this value. When parsing fails, the method returns false and
            // leaves Expiration unchanged.
            DateTime result = DateTime.MinValue;
            if (!DateTime.TryParse(detail[0], out result))
                return false;

            this.Expiration = result;
            return true;
        }

        public override bool ReadChildData(FBinReader reader)
        {
            // The version word is read only to keep the stream aligned with WriteChildData.
            UInt32 version = reader.ReadUInt();
            this.Expiration = reader.ReadDateTime();
            return true;
        }

        public override void WriteChildData(FBinWriter writer)
        {
            writer.Write(cCurrentVersion);
            writer.Write(this.Expiration);
        }
    }
}
