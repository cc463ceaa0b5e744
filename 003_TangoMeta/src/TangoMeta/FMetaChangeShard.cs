/*
 * Describes a change to a shard count in the inventory. Shards are resolved against the card proto
 * table, so each is named by a card DBID and a card name. Changes come from text details, from a
 * name-to-count dictionary through Create, or from the constructors, which resolve a name or a
 * DBID. Only the DBID is written to binary, and the name is looked up again on read. Similarity
 * rests on the DBID, and the sign of Quantity picks credit or debit.
 */
using System.Collections.Generic;
using TangoSim;
using Newtonsoft.Json;
using System;

namespace TangoMeta
{
    [MetaChange(MetaChangeEntity.Shard)]
    public class FMetaChangeShard : FMetaChange, IAwardable
    {
        private const uint cCurrentVersion = 0;

        /// <summary>
        /// Dynamic lookup by ShardName
        /// </summary>
        [JsonProperty]
        public int ShardDBID { get; protected set; }
        [JsonProperty]
        public string ShardName { get; protected set;}

        public override string GetLootString()
        {
            return base.GetLootString() + "." + ShardName;
        }

        /// <summary>
        /// The name is not compared, only the DBID after the base check.
        /// </summary>
        public override bool IsSimilarTo(FMetaChange other)
        {
            if (!base.IsSimilarTo(other))
            {
                return false;
            }
            FMetaChangeShard someOther = other as FMetaChangeShard;
            if (someOther == null)
            {
                return false;
            }
            if (someOther.ShardDBID != ShardDBID)
            {
                return false;
            }

            return true;
        }

        public override MetaChangeBucket GetBucket()
        {
            return MetaChangeBucket.Inventory;
        }

        /// <summary>
        /// A positive ShardDBID is used as it is, without a proto check; otherwise the name is
        /// looked up. If neither resolves, 0 is passed to the id lookup and its result returned, so
        /// the result is never null.
        /// </summary>
        public ulong? GetGDBID()
        {
            int cardDID = 0;
            ulong GDBID = 0UL;
            if ( ShardDBID > 0 )
            { // card dbid already specified
                cardDID = ShardDBID;
            }
            else if (!String.IsNullOrEmpty(ShardName))
            { // we have a card name, get the card DBID
                FSimProtoCard card = FSimProtoCardManager.GetProtoCard(ShardName);
                if (card != null)
                {
                    cardDID = card.DBID;
                }
            }
            FItemGDBIDHelper.GetGDBID(Entity, cardDID, out GDBID);
            return GDBID;
        }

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

        /// <summary>
        /// A count of n gives n changes of quantity 1, the first with Create and the rest with
        /// Delta; a count of 0 or less gives none. Unresolved names are kept, with ShardDBID 0 and
        /// a null name, because the constructor ignores the result of ResolveIdentifier.
        /// </summary>
        public static IEnumerable<FMetaChange> Create(Dictionary<string, int> dict)
        {
            List<FMetaChange> list = new List<FMetaChange>(dict.Count);

            foreach (KeyValuePair<string, int> kvp in dict)
            {
                for (int i = 0; i < kvp.Value; ++i)
                {
                    MetaChangeVerb verb = i == 0 ? MetaChangeVerb.Create : MetaChangeVerb.Delta;
                    list.Add(new FMetaChangeShard(verb, kvp.Key, 1));
                }
            }

            return list;
        }

        public FMetaChangeShard()
            : base()
        {
        }

        public FMetaChangeShard(FMetaChangeShard other)
            : base(other)
        {
            ShardName = other.ShardName;
            ShardDBID = other.ShardDBID;
        }

        /// <summary>
        /// A failed resolve only logs a warning. The object is still built, with DBID 0 and no
        /// name.
        /// </summary>
        public FMetaChangeShard(MetaChangeVerb verb, string identifier, int quantity)
            : base(verb, quantity)
        {
            ResolveIdentifier(identifier);
        }

        /// <summary>
        /// The DBID is kept even when no proto matches; only the name is then left null.
        /// </summary>
        public FMetaChangeShard(MetaChangeVerb verb, int dbid, int quantity)
            : base(verb, quantity)
        {
            ShardDBID = dbid;
            FSimProtoCard proto = FSimProtoCardManager.GetProtoCardByDBID(dbid);
            if (proto != null)
            {
                ShardName = proto.Name;
            }
        }

        #region IO
        public override bool ParseDetail(MetaChangeVerb verb, List<string> detail, int quantity)
        {
            if (!ParseBase(verb, quantity))
            {
                return false;
            }
            if (detail.Count != 1)
            {
                FCoreUtil.Warning("Detail for FMetaChangeShard has incorrect count({0})", detail.Count);
                return false;
            }
            return ResolveIdentifier(detail[0]);
        }

        /// <summary>
        /// A string that parses as an int is treated as a DBID, so "15" means DBID 15; anything
        /// else is a card name. On failure nothing is changed.
        /// </summary>
        protected bool ResolveIdentifier(string identifier)
        {
            int dbid;
            FSimProtoCard proto;
            if (int.TryParse(identifier, out dbid))
            {
                proto = FSimProtoCardManager.GetProtoCardByDBID(dbid);
            }
            else
            {
                proto = FSimProtoCardManager.GetProtoCard(identifier);
            }
            if (proto == null)
            {
                FCoreUtil.Warning("Detail '{0}' for FMetaChangeShard does not reference a valid card", identifier);
                return false;
            }
            ShardName = proto.Name;
            ShardDBID = proto.DBID;
            return true;
        }

        public override bool ReadChildData(FBinReader reader)
        {
            var version = reader.ReadUInt();

            ShardDBID = reader.ReadInt();
            // The name is rebuilt from the DBID, and left as it was when the card is unknown.
            FSimProtoCard proto = FSimProtoCardManager.GetProtoCardByDBID(ShardDBID);
            if (proto != null)
            {
                ShardName = proto.Name;
            }

            return true;
        }

        /// <summary>
        /// Only the version and the DBID go to binary.
        /// </summary>
        public override void WriteChildData(FBinWriter writer)
        {
            writer.Write(cCurrentVersion);
            writer.Write(ShardDBID);
        }
        #endregion
    }
}
