/*
 * Records a change to one internal player field, named by a MetaChangeInternalField value, with
 * the change's quantity carrying the value. It goes in the player bucket and gives no award. Its
 * detail is one field name, and its binary form is a version followed by the field as an int.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TangoMeta
{
    [MetaChange(MetaChangeEntity.Internal)]
    public class FMetaChangeInternal : FMetaChange, INotAwardable
    {
        private const uint cCurrentVersion = 0;

        [JsonProperty]
        public MetaChangeInternalField Field { get; protected set; }

        #region Loot
        public override string GetLootString()
        {
            string str = base.GetLootString();
            // Appends the field's enum name after a dot.
            str += "." + Field.ToString();
            return str;
        }

        public override MetaChangeBucket GetBucket()
        {
            return MetaChangeBucket.Player;
        }
        #endregion // Loot

        #region Constructors
        public FMetaChangeInternal()
        {
        }

        public FMetaChangeInternal( FMetaChangeInternal other )
            : base( other )
        {
            Field = other.Field;
        }

        public FMetaChangeInternal(MetaChangeVerb verb, MetaChangeInternalField field, int value)
            : base(verb, value)
        {
            Field = field;
        }
        #endregion // Constructors

        #region Factory
        /// <summary>
        /// The value is stored as the change's quantity, with the Set verb.
        /// </summary>
        public static FMetaChangeInternal CreateSet(MetaChangeInternalField field, int value)
        {
            return new FMetaChangeInternal(MetaChangeVerb.Set, field, value);
        }
        #endregion // Factory

        #region Parsing
        public override bool ParseDetail(MetaChangeVerb verb, List<string> detail, int quantity)
        {
            if (!ParseBase(verb, quantity))
            {
                return false;
            }

            // Verify types
            if (detail.Count != 1)
            {
                FCoreUtil.Warning("Detail for FMetaChangeInternal has incorrect count({0})", detail.Count);
                return false;
            }

            // The field starts as None and is assigned only after FEnum.TryParse succeeds, so a
            // failed parse leaves Field unchanged.
            MetaChangeInternalField field = MetaChangeInternalField.None;
            if (!FEnum.TryParse(detail[0], ref field))
            {
                FCoreUtil.Warning("Detail for FMetaChangeInternal has unknown Field ({0})", detail[0]);
                return false;
            }
            Field = field;

            return true;
        }
        #endregion // Parsing

        #region Binary
        public override bool ReadChildData(FBinReader reader)
        {
            uint version = reader.ReadUInt();
            // The field travels as its int backing value and is turned back into the enum through
            // FEnum.FromInt.
            int FieldBacking = reader.ReadInt();
            Field = FEnum.FromInt<MetaChangeInternalField>(FieldBacking);
            return true;
        }

        public override void WriteChildData(FBinWriter writer)
        {
            writer.Write(cCurrentVersion);
            // Written after the version, matching the read order.
            writer.Write((int)Field);
        }
        #endregion // Binary
    }
}
