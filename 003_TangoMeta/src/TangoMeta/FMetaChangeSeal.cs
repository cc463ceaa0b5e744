/*
 * Represents a seal inventory change identified by a rarity DBID, plus a converted-card DBID that
 * uses -1 to mean no converted card. The base change holds the verb and the signed quantity.
 * Create expands a rarity-to-count map into single-unit changes. ParseDetail resolves a rarity
 * name through the sim card manager. The binary form is a version word followed by both DBIDs.
 * Only the rarity takes part in the loot string, in similarity and in GDBID lookup.
 */
using System;
using System.Collections.Generic;

namespace TangoMeta
{
    [MetaChange(MetaChangeEntity.Seal)]
    public class FMetaChangeSeal : FMetaChange, IAwardable
    {
        [Newtonsoft.Json.JsonProperty]
        public int RarityDBID{ get; protected set; }

        [Newtonsoft.Json.JsonProperty]
        public int ConvertedCardDBID { get; protected set; }

        public override string GetLootString()
        {
            // ConvertedCardDBID is left out of the loot string.
            return base.GetLootString() + "." + RarityDBID;
        }

        public ulong? GetGDBID()
        {
            // The helper's success flag is ignored, so a rarity the helper cannot map returns 0
            // rather than null.
            ulong gdbid = 0;
            FItemGDBIDHelper.GetGDBID(this.Entity, this.RarityDBID, out gdbid);

            return gdbid;
        }

        public override bool IsSimilarTo(FMetaChange other)
        {
            if (!base.IsSimilarTo(other))
                return false;

            FMetaChangeSeal sealChange = other as FMetaChangeSeal;
            if (sealChange == null)
                return false;

            // ConvertedCardDBID plays no part in similarity.
            if (sealChange.RarityDBID != this.RarityDBID)
                return false;

            return true;
        }

        public override MetaChangeBucket GetBucket()
        {
            return MetaChangeBucket.Inventory;
        }

        public HardAwardTypes GetHardAwardType()
        {
            // A positive quantity is a credit, and zero or a negative quantity is a debit.
            if (Quantity > 0)
                return HardAwardTypes.ItemCredit;
            else
                return HardAwardTypes.ItemDebit;
        }

        /// <summary>
        /// Expands each count the same way as eggs do. For example, {2: 2} yields Create(2,1) and
        /// Delta(2,1), each with ConvertedCardDBID -1, and a count of 0 or less adds nothing for
        /// that key.
        /// </summary>
        public static IEnumerable<FMetaChange> Create(Dictionary<int, int> dict)
        {
            List<FMetaChange> metaChanges = new List<FMetaChange>(dict.Count);
            foreach (KeyValuePair<int, int> pair in dict)
            {
                for (int i = 0; i < pair.Value; i++)
                {
                    MetaChangeVerb verb = (i == 0) ? MetaChangeVerb.Create : MetaChangeVerb.Delta;
                    metaChanges.Add(new FMetaChangeSeal(verb, pair.Key, 1, -1));
                }
            }
            return metaChanges;
        }

        const uint cCurrentVersion = 0;
        public FMetaChangeSeal()
        { }

        public FMetaChangeSeal(FMetaChangeSeal other) : base(other) {
            this.RarityDBID = other.RarityDBID;
            this.ConvertedCardDBID = other.ConvertedCardDBID;
        }

        /// <summary>
        /// ConvertedCardDBID defaults to -1 when the caller gives no converted card.
        /// </summary>
        public FMetaChangeSeal(MetaChangeVerb verb, int rarityId, int quantity, int convertedCardDBID = -1) : base(verb, quantity) {
            this.RarityDBID = rarityId;
            this.ConvertedCardDBID = convertedCardDBID;
        }

        public override bool ParseDetail(MetaChangeVerb verb, List<string> detail, int quantity)
        {
            if (!ParseBase(verb, quantity))
                return false;

            if (detail.Count != 1)
            {
                FCoreUtil.Warning("Detail for FMetaChangeSeal has incorrect count({0}) expecting 1", detail.Count);
                return false;
            }

            // The single detail entry is treated as a rarity name and looked up in the sim card
            // manager.
            TangoSim.FSimProtoCardRarity rarity = TangoSim.FSimProtoCardManager.GetCardRarity(detail[0]);
            if (rarity != null)
            {
                this.RarityDBID = rarity.DBID;
            }
            else
            {
                // An unknown rarity name still returns true. The method logs a warning and falls
                // back to rarity DBID 1.
                FCoreUtil.Warning("FMetaChangeSeal does not have the right rarity set '{0}'", detail[0]);
                this.RarityDBID = 1;
            }

            // Seals parsed from text never carry a converted card.
            this.ConvertedCardDBID = -1;
            return true;
        }

        public override bool ReadChildData(FBinReader reader)
        {
            // Fields must be read in the order WriteChildData writes them: version, rarity, then
            // converted card.
            UInt32 version         = reader.ReadUInt();
            this.RarityDBID        = reader.ReadInt();
            this.ConvertedCardDBID = reader.ReadInt();
            return true;
        }

        public override void WriteChildData(FBinWriter writer)
        {
            writer.Write(cCurrentVersion);
            writer.Write(this.RarityDBID);
            writer.Write(this.ConvertedCardDBID);
        }
    }
}
