/*
 * Represents an egg inventory change keyed by an integer DBID, while the base change holds the
 * verb and the signed quantity. Create expands a DBID-to-count map into single-unit changes.
 * ParseDetail accepts the egg either as a numeric DBID or as a prototype name looked up through
 * the crafting manager. The binary pair writes and reads a version word followed by the DBID. The
 * sign of the quantity chooses credit or debit for awards, and GetGDBID returns null when the
 * helper cannot map the DBID.
 */
using System;
using System.Collections.Generic;

namespace TangoMeta
{
    [MetaChange(MetaChangeEntity.Egg)]
    public class FMetaChangeEgg : FMetaChange, IAwardable
    {
        [Newtonsoft.Json.JsonProperty]
        public int DBID { get; protected set; }

        public override string GetLootString()
        {
            // Appends the DBID after a dot, so DBID 42 gives the base string followed by ".42".
            return base.GetLootString() + "." + DBID;
        }

        public override bool IsSimilarTo(FMetaChange other)
        {
            // After the base comparison, egg changes are similar only when their DBIDs are equal.
            if (!base.IsSimilarTo(other))
                return false;

            FMetaChangeEgg eggChange = other as FMetaChangeEgg;
            if (eggChange == null)
                return false;

            if (eggChange.DBID != this.DBID)
                return false;

            return true;
        }

        public override MetaChangeBucket GetBucket()
        {
            return MetaChangeBucket.Inventory;
        }

        public ulong? GetGDBID()
        {
            ulong gdbid = 0;
            // A DBID the helper cannot map yields null.
            if (!FItemGDBIDHelper.GetGDBID(this.Entity, this.DBID, out gdbid))
                return null;

            return gdbid;
        }

        public HardAwardTypes GetHardAwardType()
        {
            // A positive quantity is a credit, and zero or a negative quantity counts as a debit.
            if (Quantity > 0)
                return HardAwardTypes.ItemCredit;
            else
                return HardAwardTypes.ItemDebit;
        }

        /// <summary>
        /// Each key yields one change per unit. For example, {7: 3} gives Create(7,1), Delta(7,1),
        /// Delta(7,1), so only the first unit of a key uses Create. A count of 0 or less adds
        /// nothing for that key. The capacity hint is the key count, so the list grows when any
        /// count exceeds 1.
        /// </summary>
        public static IEnumerable<FMetaChange> Create(Dictionary<int, int> dict)
        {
            List<FMetaChange> metaChanges = new List<FMetaChange>(dict.Count);
            foreach (KeyValuePair<int, int> pair in dict)
            {
                for (int i = 0; i < pair.Value; i++)
                {
                    MetaChangeVerb verb = (i == 0) ? MetaChangeVerb.Create : MetaChangeVerb.Delta;
                    metaChanges.Add(new FMetaChangeEgg(verb, pair.Key, 1));
                }
            }
            return metaChanges;
        }

        const uint cCurrentVersion = 0;
        public FMetaChangeEgg()
        { }

        public FMetaChangeEgg(FMetaChangeEgg other) : base(other) {
            this.DBID = other.DBID;
        }

        public FMetaChangeEgg(MetaChangeVerb verb, int dbid, int quantity) : base(verb, quantity) {
            this.DBID = dbid; 
        }

        public override bool ParseDetail(MetaChangeVerb verb, List<string> detail, int quantity)
        {
            if (!ParseBase(verb, quantity))
                return false;

            if (detail.Count != 1)
            {
                FCoreUtil.Warning("Detail for FMetaChangeEgg has incorrect count({0}) expecting 1", detail.Count);
                return false;
            }

            int dbid;
            // Numeric text becomes the DBID directly. Any other text is treated as an egg
            // prototype name.
            if (int.TryParse(detail[0], out dbid))
            {
                this.DBID = dbid;
            }
            else
            {
                FProtoEgg eggProto = FMeta.CraftingManager.GetProtoEggByName(detail[0]);
                if (eggProto == null)
                {
                    FCoreUtil.Warning("Could not find Egg for detail entry '{0}'", detail[0]);
                    return false;
                }
                // The prototype's DBID is cast to int to fit the stored property.
                this.DBID = (int)eggProto.DBID;
            }
                        
            return true;
        }

        public override bool ReadChildData(FBinReader reader)
        {
            // The version word is read to keep the stream aligned and is not otherwise used.
            UInt32 version = reader.ReadUInt();
            this.DBID      = reader.ReadInt();
            return true;
        }

        public override void WriteChildData(FBinWriter writer)
        {
            writer.Write(cCurrentVersion);
            writer.Write(this.DBID);
        }
    }
}
