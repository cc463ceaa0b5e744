/*
 * Describes earning or spending a pack, named by PackName and carrying a Seed. Changes come from
 * player packs through Create, from code through the three-argument constructor, or from text
 * details. In text, Earn takes a name, and Spend takes a name plus an optional seed. Name and seed
 * are written to binary after a version number.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TangoMeta
{
    [MetaChange(MetaChangeEntity.Pack)]
    public class FMetaChangePack : FMetaChange, IAwardable
    {
        private const uint cCurrentVersion = 0;

        [JsonProperty]
        public string PackName { get; protected set;}
        [JsonProperty]
        public int Seed { get; protected set; }

        public override string GetLootString()
        {
            return base.GetLootString() + "." + PackName + "." + Seed.ToString();
        }

        /// <summary>
        /// Compares PackName only, so two changes with different seeds are still similar.
        /// </summary>
        public override bool IsSimilarTo(FMetaChange other)
        {
            if (!base.IsSimilarTo(other))
            {
                return false;
            }
            FMetaChangePack someOther = other as FMetaChangePack;
            if (someOther == null)
            {
                return false;
            }
            if (someOther.PackName != PackName)
            {
                return false;
            }

            return true;
        }

        public override MetaChangeBucket GetBucket()
        {
            return MetaChangeBucket.Pack;
        }

        /// <summary>
        /// Looks the pack up by name and uses its DBID as the id.
        /// </summary>
        public ulong? GetGDBID()
        {
            FMetaProtoPack pack = FMetaProtoPackManager.GetProtoPack(PackName);
            ulong GDBID = 0UL;
            FItemGDBIDHelper.GetGDBID(Entity, pack.DBID, out GDBID);
            return GDBID;
        }

        /// <summary>
        /// Only Remove debits. Earn and every other verb, Spend included, count as a credit.
        /// </summary>
        public HardAwardTypes GetHardAwardType()
        {
            switch (Verb)
            {
                case MetaChangeVerb.Earn:
                    return HardAwardTypes.ItemCredit;
                case MetaChangeVerb.Remove:
                    return HardAwardTypes.ItemDebit;
                default:
                    return HardAwardTypes.ItemCredit;
            }
        }

        /// <summary>
        /// Each FPlayerPack supplies its own change through ToChange, and the list keeps the input
        /// order.
        /// </summary>
        public static IEnumerable<FMetaChange> Create(List<FPlayerPack> packs)
        {
            List<FMetaChange> list = new List<FMetaChange>(packs.Count);

            for (int i = 0; i < packs.Count; ++i)
            {
                list.Add(packs[i].ToChange());
            }

            return list;
        }

        public FMetaChangePack()
            : base()
        {
        }

        public FMetaChangePack(FMetaChangePack other)
            : base(other)
        {
            PackName = other.PackName;
            Seed = other.Seed;
        }

        public FMetaChangePack(MetaChangeVerb verb, string packName, int seed)
            : base(verb, 1)
        {
            PackName = packName;
            Seed = seed;
        }

        #region IO
        /// <summary>
        /// Verbs other than Earn and Spend pass, with PackName and Seed untouched.
        /// </summary>
        public override bool ParseDetail(MetaChangeVerb verb, List<string> detail, int quantity)
        {
            if ( !ParseBase(verb, quantity ))
            {
                return false;
            }
            if (verb == MetaChangeVerb.Earn )
            {
                if ( detail.Count != 1 )
                {
                    FCoreUtil.Warning("Detail for FMetaChangePack (verb={0}) has incorrect count({1})", verb, detail.Count );
                    return false;
                }
                PackName = detail[0];
            }
            else if (verb == MetaChangeVerb.Spend )
            {
                PackName = detail[0];
                int seed;
                // Seed defaults to -1 when no second detail is given. ["P"] gives -1, ["P","12"]
                // gives 12, and ["P","x"] fails with a warning.
                if (detail.Count < 2)
                {
                    seed = -1;
                }
                else if (!int.TryParse(detail[1], out seed))
                {
                    FCoreUtil.Warning("Detail for FMetaChangePack has invalid seed value({0})", detail[1]);
                    return false;
                }
                Seed = seed;
            }
            return true;
        }

        public void SetSeed(int newSeed)
        {
            Seed = newSeed;
        }

        public override bool ReadChildData(FBinReader reader)
        {
            var version = reader.ReadUInt();

            PackName = reader.ReadNullableString();
            Seed = reader.ReadInt();

            return true;
        }

        /// <summary>
        /// The order must match ReadChildData: version, name, then seed.
        /// </summary>
        public override void WriteChildData(FBinWriter writer)
        {
            writer.Write(cCurrentVersion);

            writer.WriteNullableString(PackName);
            writer.Write(Seed);
        }
        #endregion
    }
}
