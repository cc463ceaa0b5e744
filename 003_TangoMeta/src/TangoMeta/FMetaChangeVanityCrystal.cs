/*
 * Represents a vanity crystal change keyed by an integer DBID, and its constructors fix the
 * quantity at 1. Unlock and Update changes come from the factories or from ParseDetail, which
 * converts one text entry to the DBID. Update changes go to the player bucket and other verbs go
 * to inventory. The sign of the quantity chooses credit or debit. The binary form is a version
 * word followed by the DBID.
 */
using System;
using System.Collections.Generic;

namespace TangoMeta
{
    [MetaChange(MetaChangeEntity.VanityCrystal)]
    public class FMetaChangeVanityCrystal : FMetaChange, IAwardable
    {
        [Newtonsoft.Json.JsonProperty]
        public int VanityCrystalDBID { get; protected set; }

        public override string GetLootString()
        {
            // Appends the DBID after a dot, so DBID 5 gives the base string followed by ".5".
            return base.GetLootString() + "." + VanityCrystalDBID;
        }

        public override bool IsSimilarTo(FMetaChange other)
        {
            // After the base comparison, changes match only when their crystal DBIDs are equal.
            if (!base.IsSimilarTo(other))
                return false;

            FMetaChangeVanityCrystal metaChangeAvatar = other as FMetaChangeVanityCrystal;
            if (metaChangeAvatar == null)
                return false;

            if (metaChangeAvatar.VanityCrystalDBID != this.VanityCrystalDBID)
                return false;

            return true;
        }

        public ulong? GetGDBID()
        {
            // The helper's success flag is ignored, so an unmapped DBID returns 0 rather than
            // null.
            ulong gdbid = 0;
            FItemGDBIDHelper.GetGDBID(this.Entity, this.VanityCrystalDBID, out gdbid);
            
            return gdbid;
        }

        public override MetaChangeBucket GetBucket()
        {
            // Only Update is routed to the player bucket. Unlock and all other verbs go to
            // inventory.
            if (this.Verb == MetaChangeVerb.Update)
                return MetaChangeBucket.Player;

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

        const uint cCurrentVersion = 0;
        public FMetaChangeVanityCrystal()
        { }

        public FMetaChangeVanityCrystal(FMetaChangeVanityCrystal other)
            : base(other)
        {
            this.VanityCrystalDBID = other.VanityCrystalDBID;
        }

        public FMetaChangeVanityCrystal(MetaChangeVerb verb, int vanityCrystalDBID) : base(verb, 1)
        {
            this.VanityCrystalDBID = vanityCrystalDBID;
        }

        public static FMetaChangeVanityCrystal CreateUnlock(int vanityCrystalDBID) { return new FMetaChangeVanityCrystal(MetaChangeVerb.Unlock, vanityCrystalDBID); }
        public static FMetaChangeVanityCrystal CreateUpdate(int vanityCrystalDBID) { return new FMetaChangeVanityCrystal(MetaChangeVerb.Update, vanityCrystalDBID); }

        /// <summary>
        /// Builds the list eagerly with one Unlock per DBID, in input order. Duplicate DBIDs give
        /// duplicate changes, and an empty input gives an empty list.
        /// </summary>
        public static IEnumerable<FMetaChange> CreateUnlocks(IEnumerable<int> unlockedDBIDs)
        {
            List<FMetaChange> metaChanges = new List<FMetaChange>();
            foreach (int dbid in unlockedDBIDs)
            {
                metaChanges.Add(CreateUnlock(dbid));
            }
            return metaChanges;
        }

        public override bool ParseDetail(MetaChangeVerb verb, List<string> detail, int quantity)
        {
            if (!ParseBase(verb, quantity))
                return false;

            // Only a single entry, the numeric DBID, is accepted. Any other count logs a warning
            // and fails after ParseBase has already run.
            if (detail.Count != 1)
            {
                FCoreUtil.Warning("Detail for FMetaChangeVanityCrystal has incorrect count({0})", detail.Count);
                return false;
            }

            // Convert.ToInt32 throws on non-numeric or out-of-range text rather than returning
            // false. A null entry yields 0.
            this.VanityCrystalDBID = System.Convert.ToInt32(detail[0]);

            return true;
        }

        public override bool ReadChildData(FBinReader reader)
        {
            // The version word is read to keep the stream aligned with WriteChildData and is not
            // otherwise used.
            UInt32 version         = reader.ReadUInt();
            this.VanityCrystalDBID = reader.ReadInt();
            return true;
        }

        public override void WriteChildData(FBinWriter writer)
        {
            writer.Write(cCurrentVersion);
            writer.Write(this.VanityCrystalDBID);
        }
    }
}
