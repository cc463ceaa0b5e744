/*
 * Represents a taunt change identified by name, and every constructor here fixes the quantity at
 * 1. Changes come from the Unlock and Update factories or from a one-entry text detail. GetBucket
 * always returns inventory. The award type still checks the sign of the quantity. GetGDBID first
 * resolves the name to a taunt prototype through the taunt manager, then maps that prototype's
 * DBID through the helper. The binary form is a version word followed by the nullable name.
 */
using System;
using System.Collections.Generic;

namespace TangoMeta
{
    [MetaChange(MetaChangeEntity.Taunt)]
    public class FMetaChangeTaunt : FMetaChange, IAwardable
    {
        [Newtonsoft.Json.JsonProperty]
        public string TauntName { get; protected set; }

        public override string GetLootString()
        {
            return base.GetLootString() + "." + this.TauntName;
        }

        public override bool IsSimilarTo(FMetaChange other)
        {
            if (!base.IsSimilarTo(other))
                return false;

            FMetaChangeTaunt metaChangeTaunt = other as FMetaChangeTaunt;
            if (metaChangeTaunt == null)
                return false;

            // After the base comparison, taunt changes match only when their names are equal,
            // compared ordinally.
            if (metaChangeTaunt.TauntName != this.TauntName)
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
            // The name must resolve to a prototype first. A missing prototype leaves gdbid at 0,
            // and the helper's success flag is ignored, so this method returns 0 rather than null.
            FMetaProtoTaunt protoTaunt = FMeta.TauntManager.GetProtoTaunt(this.TauntName);
            if (protoTaunt != null)
                FItemGDBIDHelper.GetGDBID(this.Entity, protoTaunt.DBID, out gdbid);

            return gdbid;
        }

        public HardAwardTypes GetHardAwardType()
        {
            // A positive quantity is a credit, and zero or a negative quantity is a debit. Every
            // constructor here sets the quantity to 1, so a debit can only appear through the base
            // copy or ParseBase.
            if (Quantity > 0)
                return HardAwardTypes.ItemCredit;
            else
                return HardAwardTypes.ItemDebit;
        }

        const uint cCurrentVersion = 0;
        public FMetaChangeTaunt()
        { }

        public FMetaChangeTaunt(FMetaChangeTaunt other) : base(other) {
            this.TauntName = other.TauntName;
        }

        /// <summary>
        /// Quantity is always 1 for taunts built through this constructor or the factories that
        /// call it.
        /// </summary>
        public FMetaChangeTaunt(MetaChangeVerb verb, string tauntName) : base(verb, 1)
        {
            this.TauntName = tauntName;
        }

        public static FMetaChangeTaunt CreateUnlock(string tauntName) { return new FMetaChangeTaunt(MetaChangeVerb.Unlock, tauntName); }
        public static FMetaChangeTaunt CreateUpdate(string tauntName) { return new FMetaChangeTaunt(MetaChangeVerb.Update, tauntName); }

        /// <summary>
        /// Builds the list eagerly with one Unlock per taunt name, in input order. Duplicates are
        /// kept, and an empty input gives an empty list.
        /// </summary>
        public static IEnumerable<FMetaChange> CreateUnlocks(IEnumerable<string> unlockedTaunts)
        {
            List<FMetaChange> metaChanges = new List<FMetaChange>();
            foreach (string tauntName in unlockedTaunts)
            {
                metaChanges.Add(CreateUnlock(tauntName));
            }
            return metaChanges;
        }

        public override bool ParseDetail(MetaChangeVerb verb, List<string> detail, int quantity)
        {
            if (!ParseBase(verb, quantity))
                return false;

            // Only a single entry, the taunt name, is accepted. Any other count logs a warning and
            // fails after ParseBase has already run.
            if (detail.Count != 1)
            {
                FCoreUtil.Warning("Detail for FMetaChangeTaunt has incorrect count({0})", detail.Count);
                return false;
            }

            this.TauntName = detail[0];

            return true;
        }

        public override bool ReadChildData(FBinReader reader)
        {
            // The version word is read to stay aligned with WriteChildData and is not otherwise
            // used.
            UInt32 version = reader.ReadUInt();
            this.TauntName = reader.ReadNullableString();
            return true;
        }

        public override void WriteChildData(FBinWriter writer)
        {
            writer.Write(cCurrentVersion);
            writer.WriteNullableString(this.TauntName);
        }
    }
}
