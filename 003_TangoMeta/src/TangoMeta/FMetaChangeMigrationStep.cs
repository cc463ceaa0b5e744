/*
 * Records that a player has reached a numbered migration step, held as an unsigned 64-bit value
 * and always routed to the player bucket. A change comes either from the constructor or from
 * ParseDetail, which converts a single text entry into the number. The binary form is a version
 * word followed by that number. After the base comparison, two such changes are similar only when
 * their step numbers match.
 */
using System;
using System.Collections.Generic;
using Convert = System.Convert;

namespace TangoMeta
{
    [MetaChange(MetaChangeEntity.MigrationStep)]
    public class FMetaChangeMigrationStep : FMetaChange, INotAwardable
    {
        [Newtonsoft.Json.JsonProperty]
        public ulong MigrationStep { get; protected set; }

        public override string GetLootString()
        {
            return base.GetLootString() + "." + this.MigrationStep;
        }

        public override bool IsSimilarTo(FMetaChange other)
        {
            if (!base.IsSimilarTo(other))
                return false;

            FMetaChangeMigrationStep migrationStepChange = other as FMetaChangeMigrationStep;
            if (migrationStepChange == null)
                return false;

            if (migrationStepChange.MigrationStep != this.MigrationStep)
                return false;

            return true;
        }

        public override MetaChangeBucket GetBucket()
        {
            return MetaChangeBucket.Player;
        }

        const uint cCurrentVersion = 0;
        public FMetaChangeMigrationStep()
        { }

        public FMetaChangeMigrationStep(FMetaChangeMigrationStep other) : base(other) {
            this.MigrationStep = other.MigrationStep;
        }

        public FMetaChangeMigrationStep(MetaChangeVerb verb, ulong migrationStep) : base(verb, 1) {
            this.MigrationStep = migrationStep;
        }

        public override bool ParseDetail(MetaChangeVerb verb, List<string> detail, int quantity)
        {
            if (!ParseBase(verb, quantity))
                return false;

            if (detail.Count != 1)
            {
                FCoreUtil.Warning("Detail for FMetaChangeMigrationStep has incorrect count({0})", detail.Count);
                return false;
            }

            // Convert.ToUInt64 throws on non-numeric, negative or overflowing text instead of
            // returning false, so a bad entry surfaces as an exception. A null entry yields 0.
            this.MigrationStep = Convert.ToUInt64(detail[0]);
            return true;
        }

        public override bool ReadChildData(FBinReader reader)
        {
            // The version word is read first to match the write order and is not otherwise used.
            UInt32 version         = reader.ReadUInt();
            this.MigrationStep       = reader.ReadUlong();
            return true;
        }

        public override void WriteChildData(FBinWriter writer)
        {
            writer.Write(cCurrentVersion);
            writer.Write(this.MigrationStep);
        }
    }
}
