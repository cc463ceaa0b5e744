/*
 * Describes adding, removing or updating a fusion station. A station is tracked by proto DBID, by
 * Guid and, for adds and updates, by the station object itself. Text details pick their path by
 * verb: Earn and Ensure only resolve a proto, Create resolves a proto and builds a fresh station,
 * and Remove only reads a Guid. Code builds changes through CreateAdd, CreateRemove and
 * CreateUpdate, each with quantity 1. All three fields go to binary, the station as a nested
 * binary object. Similarity rests on the DBID alone.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using TangoSim;

namespace TangoMeta
{
    [MetaChange(MetaChangeEntity.FusionStation)]
    public partial class FMetaChangeFusionStation : FMetaChange, IAwardable
    {
        private const uint cCurrentVersion = 0;

        /// <summary>
        /// Proto DBID of the station type. It stays 0 for changes made by CreateAdd or
        /// CreateRemove, which do not set it.
        /// </summary>
        [JsonProperty]
        public uint FusionStationDBID { get; protected set; }
        /// <summary>
        /// Identifies one station instance; a Remove change carries only this.
        /// </summary>
        [JsonProperty]
        public Guid Guid { get; protected set; }
        /// <summary>
        /// Full station state for Create and Update changes; null for Remove.
        /// </summary>
        [JsonProperty]
        public FFusionStation FusionStation { get; protected set; }

        /// <summary>
        /// Station details are appended only when a station object is present, so a Remove change
        /// yields just the base string.
        /// </summary>
        public override string GetLootString()
        {
            string ret = base.GetLootString();
            if (FusionStation != null)
            {
                ret += "." + FusionStation.StationGUID + "."
                    + FusionStation.ProtoFusionStation.DBID + "."
                    + FusionStation.State.ToString() + "." 
                    + FusionStation.EndTime.ToString() + "." + FusionStation.Uses;
            }
            return ret;
        }

        public override bool IsSimilarTo(FMetaChange other)
        {
            if (!base.IsSimilarTo(other))
            {
                return false;
            }
            FMetaChangeFusionStation someOther = other as FMetaChangeFusionStation;
            if (someOther == null)
            {
                return false;
            }
            if (someOther.FusionStationDBID != FusionStationDBID)
            {
                return false;
            }
            // the guid is only really meaningful for deleting a specific station, so don't bother checking it here
            return true;
        }

        public override MetaChangeBucket GetBucket()
        {
            return MetaChangeBucket.Individual;
        }

        /// <summary>
        /// Casts the uint DBID to int for the id lookup. A change with no DBID passes 0.
        /// </summary>
        public ulong? GetGDBID()
        {
            ulong GDBID = 0UL;
            FItemGDBIDHelper.GetGDBID(Entity, (int)FusionStationDBID, out GDBID);
            return GDBID;
        }

        /// <summary>
        /// Create credits and Remove debits. Update, or any other verb, yields no hard award.
        /// </summary>
        public HardAwardTypes GetHardAwardType()
        {
            switch (Verb)
            {
                case MetaChangeVerb.Create:
                    return HardAwardTypes.ItemCredit;
                case MetaChangeVerb.Remove:
                    return HardAwardTypes.ItemDebit;
                case MetaChangeVerb.Update:
                default:
                    return HardAwardTypes.NoHardAward;
            }
        }

        public FMetaChangeFusionStation()
            : base()
        {
        }

        /// <summary>
        /// DeepCopy keeps the copy from sharing station state with the source.
        /// </summary>
        public FMetaChangeFusionStation(FMetaChangeFusionStation other)
            : base(other)
        {
            FusionStationDBID = other.FusionStationDBID;
            Guid = other.Guid;
            if (other.FusionStation != null)
            {
                FusionStation = other.FusionStation.DeepCopy();
            }
        }

        public FMetaChangeFusionStation(MetaChangeVerb verb, int quantity)
            : base(verb, quantity)
        {
        }

        /// <summary>
        /// Only FusionStation is set; DBID and Guid keep their defaults.
        /// </summary>
        public static FMetaChangeFusionStation CreateAdd(FFusionStation newStation)
        {
            return new FMetaChangeFusionStation(MetaChangeVerb.Create, 1) { FusionStation = newStation };
        }

        public static FMetaChangeFusionStation CreateRemove(string stationGuid)
        {
            // new Guid throws FormatException when the string is not a valid Guid.
            return new FMetaChangeFusionStation(MetaChangeVerb.Remove, 1) { Guid = new Guid(stationGuid) };
        }

        /// <summary>
        /// DBID and Guid are derived from the station, so station must be non-null and have a
        /// proto.
        /// </summary>
        public static FMetaChangeFusionStation CreateUpdate(FFusionStation station)
        {
            return new FMetaChangeFusionStation(MetaChangeVerb.Update, 1)
            {
                FusionStation = station,
                FusionStationDBID = station.ProtoFusionStation.DBID,
                Guid = new Guid(station.StationGUID)
            };
        }

        /// <summary>
        /// The dictionary keys are ignored; one Create change is made per station value.
        /// </summary>
        public static IEnumerable<FMetaChange> CreateAdds(Dictionary<string, FFusionStation> stations)
        {
            List<FMetaChange> changes = new List<FMetaChange>();
            foreach (KeyValuePair<string, FFusionStation> kvp in stations)
            {
                changes.Add(CreateAdd(kvp.Value));
            }
            return changes;
        }

        #region IO
        /// <summary>
        /// Verbs other than Earn, Ensure, Create and Remove throw NotSupportedException rather than
        /// returning false.
        /// </summary>
        public override bool ParseDetail(MetaChangeVerb verb, List<string> detail, int quantity)
        {
            if (!ParseBase(verb, quantity))
            {
                return false;
            }

            if (Verb == MetaChangeVerb.Earn)
            {
                return ParseProto(detail, quantity);
            }
            else if (Verb == MetaChangeVerb.Ensure)
            {
                return ParseProto(detail, quantity);
            }
            else if (Verb == MetaChangeVerb.Create)
            {
                return ParseCreate(detail, quantity);
            }
            else if (Verb == MetaChangeVerb.Remove)
            {
                return ParseRemove(detail, quantity);
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Needs exactly one detail. A value that parses as uint is looked up as a DBID, so "7"
        /// finds proto 7. Anything else, including "-7", is looked up as a name. Either way
        /// FusionStationDBID ends up as the proto's DBID.
        /// </summary>
        protected bool ParseProto(List<string> detail, int quantity)
        {
            if (detail.Count == 1)
            {
                uint num;
                FProtoFusionStation proto;
                if (uint.TryParse(detail[0], out num))
                {
                    proto = FMeta.FusionManager.GetProtoStation(num);
                    if (proto == null)
                    {
                        FCoreUtil.Warning("Detail for FMetaChangeFusionStation name references dbid '{0}' that does not exist", num);
                        return false;
                    }
                    FusionStationDBID = num;
                }
                else
                {
                    proto = FMeta.FusionManager.GetProtoStation(detail[0]);
                    if (proto == null)
                    {
                        FCoreUtil.Warning("Detail for FMetaChangeFusionStation name references name '{0}' that does not exist", detail[0]);
                        return false;
                    }
                }
                FusionStationDBID = proto.DBID;
            }
            else
            {
                FCoreUtil.Warning("Detail for FMetaChangeFusionStation with LootString='{0}' has an incorrect detail count", GetLootString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// A created station is given by its proto, as in ParseProto, and is a new station of it.
        /// </summary>
        protected bool ParseCreate(List<string> detail, int quantity)
        {
            if (!ParseProto(detail, quantity))
            {
                return false;
            }
            // ParseProto has just found the proto, so this lookup by the stored DBID finds it
            // again. The station is built with the generic random source.
            FusionStation = FFusionStation.Create(FMeta.FusionManager.GetProtoStation(FusionStationDBID), FRandom.Generic);
            // The new station's own GUID string becomes the change's Guid, so a later removal can
            // target it.
            Guid = new Guid(FusionStation.StationGUID);
            return true;
        }

        /// <summary>
        /// A removed station is given by its Guid.
        /// </summary>
        protected bool ParseRemove(List<string> detail, int quantity)
        {
            // No proto lookup is made here, and FusionStationDBID is left as it was.
            Guid guid;
            if (detail.Count != 1 || !Guid.TryParse(detail[0], out guid))
            {
                FCoreUtil.Warning("Detail for FMetaChangeFusionStation with LootString='{0}' is not a station Guid", GetLootString());
                return false;
            }
            Guid = guid;
            return true;
        }

        public override bool ReadChildData(FBinReader reader)
        {
            var version = reader.ReadUInt();

            FusionStationDBID = reader.ReadUInt();
            Guid = reader.ReadGuid();
            FusionStation = reader.ReadBinaryObject<FFusionStation>(false);

            return true;
        }

        /// <summary>
        /// The order must match ReadChildData: version, DBID, Guid, then the station object.
        /// </summary>
        public override void WriteChildData(FBinWriter writer)
        {
            writer.Write(cCurrentVersion);

            writer.Write(FusionStationDBID);
            writer.Write(Guid);
            writer.Write(FusionStation, false);
        }
        #endregion
    }
}
