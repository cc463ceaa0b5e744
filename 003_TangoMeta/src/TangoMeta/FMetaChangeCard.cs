/*
 * Describes a change to a card in the inventory. The card is named both by DBID and by name, and
 * the card proto manager keeps the two in step. A change can be built from a text detail
 * (ParseDetail), from code (the static Create overloads) or from the binary stream
 * (ReadChildData). Each path ends with CardDBID set and CardName taken from the proto when one is
 * found. Only the DBID and DebugInfo are written to binary, so the name is looked up again on
 * every read. Similarity follows from the DBID, and the hard award type follows from the sign of
 * Quantity.
 */
using System.Collections.Generic;
using TangoSim;
using Newtonsoft.Json;

namespace TangoMeta
{
    [MetaChange(MetaChangeEntity.Card)]
    public class FMetaChangeCard : FMetaChange, IAwardable
    {
        /// <summary>
        /// Written ahead of the card data. ReadChildData reads DebugInfo as a nullable string when
        /// the stored version is 1 or more, and as a plain string when it is 0.
        /// </summary>
        private const uint cCurrentBinaryVersion = 1;

        /// <summary>
        /// Dynamic lookup by CardName
        /// </summary>
        [JsonProperty]
        public int CardDBID { get; protected set; }
        [JsonProperty]
        public string CardName { get; protected set; }

        /// <summary>
        /// Free-form character data used for debug to indicate circumstances under which
        /// the card was granted/consumed.
        /// </summary>
        [JsonProperty]
        public string DebugInfo { get; protected set; }

        /// <summary>
        /// Joins the base string, the name and the debug text with dots. A null DebugInfo adds
        /// nothing after the last dot.
        /// </summary>
        public override string GetLootString()
        {
            return base.GetLootString() + "." + CardName + "." + DebugInfo;
        }

        /// <summary>
        /// Two card changes match when the base check passes and the DBIDs agree. CardName and
        /// DebugInfo are not compared.
        /// </summary>
        public override bool IsSimilarTo(FMetaChange other)
        {
            if (!base.IsSimilarTo(other))
            {
                return false;
            }
            FMetaChangeCard someOther = other as FMetaChangeCard;
            if (someOther == null)
            {
                return false;
            }
            if (someOther.CardDBID != CardDBID)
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
        /// A positive DBID wins, but only if the proto manager knows it; in that case there is no
        /// fallback to the name. A card that resolves by neither route gives null rather than a
        /// zero id.
        /// </summary>
        public ulong? GetGDBID()
        {
            int cardDID = 0;
            ulong GDBID = 0UL;
            if (CardDBID > 0)
            { // card dbid already specified
                FSimProtoCard proto = FSimProtoCardManager.GetProtoCardByDBID(CardDBID);
                if (proto != null)
                {
                    cardDID = CardDBID;
                }
            }
            else if (!string.IsNullOrEmpty(CardName))
            { // we have a card name, get the card DBID
                FSimProtoCard card = FSimProtoCardManager.GetProtoCard(CardName);
                if (card != null)
                {
                    cardDID = card.DBID;
                }
            }
            if ( cardDID == 0 )
                return null;
            FItemGDBIDHelper.GetGDBID(Entity, cardDID, out GDBID);
            return GDBID;
        }

        /// <summary>
        /// A positive Quantity is a credit. Zero or negative counts as a debit.
        /// </summary>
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
        /// Each key yields Value changes of quantity 1, the first with Create and the rest with
        /// Delta, so {"X", 3} gives Create, Delta, Delta. Keys with a count of 0 or less add
        /// nothing. Names that do not resolve are dropped from the list.
        /// </summary>
        public static IEnumerable<FMetaChange> Create(Dictionary<string, int> dict)
        {
            List<FMetaChange> list = new List<FMetaChange>(dict.Count);

            foreach (KeyValuePair<string, int> kvp in dict)
            {
                for (int i = 0; i < kvp.Value; ++i)
                {
                    MetaChangeVerb verb = i == 0 ? MetaChangeVerb.Create : MetaChangeVerb.Delta;
                    FMetaChangeCard metaChange;
                    if ( Create(verb, kvp.Key, 1, out metaChange) )
                        list.Add( metaChange );
                }
            }

            return list;
        }

        /// <summary>
        /// Returns false and leaves metaChange null when the identifier does not name a known card.
        /// </summary>
        public static bool Create(MetaChangeVerb verb, string identifier, int quantity, out FMetaChangeCard metaChange)
        {
            metaChange = null;
            FMetaChangeCard tempChange = new FMetaChangeCard(verb, quantity);
            
            if (tempChange.ResolveIdentifier(identifier))
            {
                metaChange = tempChange;
            }

            return metaChange != null;
        }

        public FMetaChangeCard()
            : base()
        {
        }

        protected FMetaChangeCard(MetaChangeVerb verb, int quantity)
            : base(verb, quantity)
        {
            
        }

        public FMetaChangeCard(FMetaChangeCard other)
            : base(other)
        {
            CardName = other.CardName;
            CardDBID = other.CardDBID;
            DebugInfo = other.DebugInfo;
        }

        #region IO
        /// <summary>
        /// Accepts exactly one detail, which is either a card name or a DBID.
        /// </summary>
        public override bool ParseDetail(MetaChangeVerb verb, List<string> detail, int quantity)
        {
            if (!ParseBase(verb, quantity))
            {
                return false;
            }
            if (detail.Count != 1)
            {
                FCoreUtil.Warning("Detail for FMetaChangeCard has incorrect count({0})", detail.Count);
                return false;
            }
            return ResolveIdentifier(detail[0]);
        }

        public void SetDebugInfo(string debugInfo)
        {
            DebugInfo = debugInfo;
        }

        /// <summary>
        /// An identifier that parses as an int is looked up as a DBID, so "42" means DBID 42 even
        /// if a card were named "42". Anything else is looked up by name. On failure the fields are
        /// left untouched.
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
                FCoreUtil.Warning("Detail '{0}' for FMetaChangeCard does not reference a valid card", identifier);
                return false;
            }
            CardName = proto.Name;
            CardDBID = proto.DBID;
            return true;
        }

        public override bool ReadChildData(FBinReader reader)
        {
            var version = reader.ReadUInt();

            CardDBID = reader.ReadInt();
            // CardName is not stored in binary. It is rebuilt from the DBID and left unchanged if
            // the card is unknown.
            FSimProtoCard proto = FSimProtoCardManager.GetProtoCardByDBID(CardDBID);
            if (proto != null)
            {
                CardName = proto.Name;
            }

            if (version >= 1) DebugInfo = reader.ReadNullableString();
            else DebugInfo = reader.ReadString();

            return true;
        }

        /// <summary>
        /// The order must match ReadChildData: version, DBID, then DebugInfo.
        /// </summary>
        public override void WriteChildData(FBinWriter writer)
        {
            writer.Write(cCurrentBinaryVersion);
            writer.Write(CardDBID);
            writer.WriteNullableString(DebugInfo);
        }
        #endregion
    }
}
