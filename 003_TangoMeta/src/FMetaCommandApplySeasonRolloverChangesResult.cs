/*
 * Result of a season rollover that carries the list of applied loot changes next to the base
 * result fields. Its payload follows the base result's own payload as a ushort marker and then the
 * change list, and ChildBinRead reads them back in that same order.
 */
using System.Collections.Generic;

    //  ------------------------------------------------------------------
    //  ------------------------------------------------------------------
    public class FMetaCommandApplySeasonRolloverChangesResult : FMetaCommandResult
    {
        /// <summary>
        /// Written as the ushort marker ahead of the loot list.
        /// </summary>
        ushort cCurrentBinaryVersion;

        public List<FMetaChange> LootResults { get; set; }
        //  ------------------------------------------------------------------
        //  ------------------------------------------------------------------
        public FMetaCommandApplySeasonRolloverChangesResult()
            : base()
        {
        }

        //  ------------------------------------------------------------------
        //  ------------------------------------------------------------------
        public FMetaCommandApplySeasonRolloverChangesResult(List<FMetaChange> results)
            : base()
        {
            // Marks the result as successful at construction; the parameterless constructor leaves
            // Validity for BinRead to fill.
            Validity = FMetaCommandValidity.Success;
            LootResults = results;
        }

        //  ------------------------------------------------------------------
        //  ------------------------------------------------------------------
        protected override bool ChildBinRead(FBinReader reader)
        {
            // Base payload first, mirroring the order in ChildBinWrite.
            base.ChildBinRead(reader);

            ushort version = reader.ReadUshort();
            LootResults = FMetaChange.ReadList(reader, true);
            return true;
        }

        //  ------------------------------------------------------------------
        //  ------------------------------------------------------------------
        protected override void ChildBinWrite(FBinWriter writer)
        {
            // Base fields are written before this class's marker and list, matching ChildBinRead.
            base.ChildBinWrite(writer);

            writer.Write(cCurrentBinaryVersion);
            FMetaChange.WriteList(writer, LootResults);
        }
    }
