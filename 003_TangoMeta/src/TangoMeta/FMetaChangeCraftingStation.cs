/*
 * Records the adding, removing or updating of one crafting station. The station is identified by
 * its proto DBID and its Guid, and for adds and updates the change also holds a deep copy of the
 * station. The static factories build changes from live stations, while ParseDetail builds them
 * from loot detail strings according to the verb. Create maps to item credit and Remove to item
 * debit. The binary form is a version, the DBID, the Guid and the optional station, and reading
 * must follow that order.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TangoMeta
{
    [MetaChange(MetaChangeEntity.CraftingStation)]
    public partial class FMetaChangeCraftingStation : FMetaChange, IAwardable
    {
        private const uint cCurrentVersion = 0;
        #region Tags
        [JsonProperty]
        public uint CraftingStationDBID { get; protected set; }

        [JsonProperty]
        public Guid Guid { get; protected set; }

        [JsonProperty]
        public FCraftingStation CraftingStation { get; protected set; }

        #endregion // Tags

        #region Loot String
        public override string GetLootString()
        {
            string str = base.GetLootString();
            if (CraftingStation != null)
            {
                // Station details are appended only when a station copy is held, so a remove
                // change, which carries only a Guid, gets the base string alone.
                str += string.Format(".{0}.{1}.{2}.{3}.{4}.{5}.{6}.{7}.{8}.{9}",
                    CraftingStation.StationGUID,
                    CraftingStationDBID,
                    CraftingStation.State.ToString(),
                    CraftingStation.EndTime.ToString(),
                    CraftingStation.Uses,

                    CraftingStation.RecipeStartedTransactionID,
                    CraftingStation.RecipeCollectedTransactionID,
                    CraftingStation.EggStartedTransactionID,
                    CraftingStation.EggAcceleratedTransactionID,
                    CraftingStation.EggCollectedTransactionID
                );
            }
            return str;
        }
        #endregion // Loot String

        #region Similar
        public override bool IsSimilarTo( FMetaChange other )
        {
            if( !base.IsSimilarTo( other ) )
            {
                return false;
            }

            FMetaChangeCraftingStation otherCrafting = other as FMetaChangeCraftingStation;
            if( otherCrafting == null )
            {
                return false;
            }

            // Similarity compares only the proto DBID, so changes for two different stations of
            // the same proto count as similar.
            if( otherCrafting.CraftingStationDBID != CraftingStationDBID )
            {
                return false;
            }

            return true;
        }
        #endregion // Similar

        #region Bucket
        public override MetaChangeBucket GetBucket()
        {
            return MetaChangeBucket.CraftingStation;
        }
        #endregion // Bucket

        #region Item GBID
        public Nullable<ulong> GetGDBID()
        {
            ulong itemGdbid = 0;

            // The unsigned DBID is cast to int for the helper.
            FItemGDBIDHelper.GetGDBID( Entity, ( int )CraftingStationDBID, out itemGdbid );

            return itemGdbid;
        }
        #endregion // Item GBID

        #region Loot
        public HardAwardTypes GetHardAwardType()
        {
            // Update and any verb not listed give no hard award.
            switch( Verb )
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
        #endregion // Loot

        #region Constructors
        public FMetaChangeCraftingStation()
        {
        }

        public FMetaChangeCraftingStation( FMetaChangeCraftingStation other )
            : base( other )
        {
            CraftingStationDBID = other.CraftingStationDBID;
            Guid = other.Guid;

            // The station is deep-copied so the two changes never share one station object.
            if (other.CraftingStation != null)
            {
                CraftingStation = other.CraftingStation.DeepCopy();
            }
        }

        public FMetaChangeCraftingStation(MetaChangeVerb verb, int quantity) : base(verb, quantity)
        {
        }

        public static FMetaChangeCraftingStation CreateAdd( FCraftingStation newStation )
        {
            // Returns null with a warning when there is no station or it has no proto, since the
            // DBID comes from the proto.
            if( newStation == null || newStation.ProtoCraftingStation == null )
            {
                FCoreUtil.Warning( "FMetaChangeCraftingStation - error - trying CreateAdd without a valid station" );
                return null;
            }
            // The change keeps a deep copy, so later edits to the live station do not alter it;
            // the Guid is parsed from the station's GUID string.
            return new FMetaChangeCraftingStation( MetaChangeVerb.Create, 1 ) { CraftingStation = newStation.DeepCopy(), CraftingStationDBID = newStation.ProtoCraftingStation.DBID, Guid = new Guid( newStation.StationGUID ) };
        }
        public static FMetaChangeCraftingStation CreateRemove( string stationGuid )
        {
            // A remove holds only the Guid; the DBID and the station stay at their defaults.
            return new FMetaChangeCraftingStation( MetaChangeVerb.Remove, 1 ) { Guid = new Guid( stationGuid ) };
        }
        public static FMetaChangeCraftingStation CreateUpdate( FCraftingStation station)
        {
            // Like CreateAdd but with the Update verb; the station and its proto must both be
            // present.
            return new FMetaChangeCraftingStation(MetaChangeVerb.Update, 1) { CraftingStation = station.DeepCopy(), CraftingStationDBID = station.ProtoCraftingStation.DBID, Guid = new Guid(station.StationGUID) };
        }

        public static IEnumerable<FMetaChange> CreateAdds( Dictionary< string, FCraftingStation > stations )
        {
            List<FMetaChange> adds = new List<FMetaChange>();
            // Dictionary keys are not used, and stations that CreateAdd rejects are skipped
            // instead of being added as null.
            foreach( KeyValuePair<string,FCraftingStation> kvp in stations )
            {
                FMetaChangeCraftingStation newStation = CreateAdd( kvp.Value );
                if( newStation != null )
                {
                    adds.Add( newStation );
                }
            }
            return adds;
        }
        #endregion // Constructors

        #region Parsing
        public override bool ParseDetail( MetaChangeVerb verb, List<string> detail, int quantity )
        {
            if( !ParseBase(verb, quantity) )
            {
                return false;
            }

            // Earn and Ensure only name a proto, Create also builds a new station, and Remove
            // names an existing station by Guid. Any other verb, Update included, fails to parse.
            if( Verb == MetaChangeVerb.Earn )
            {
                return ParseProto(detail, quantity);
            }
            else if( Verb == MetaChangeVerb.Ensure )
            {
                return ParseProto(detail, quantity);
            }
            else if( Verb == MetaChangeVerb.Create )
            {
                return ParseCreate(detail, quantity);
            }
            else if( Verb == MetaChangeVerb.Remove )
            {
                return ParseRemove(detail, quantity);
            }
            return false;
        }

        protected bool ParseProto( List<string> detail, int quantity )
        {
            if( detail.Count == 1 )
            {
                uint protoDbid;
                FProtoCraftingStation protoObject;
                // A numeric detail is looked up as a proto DBID and anything else as a proto name.
                // In both cases the DBID is finally taken from the proto that was found.
                if( uint.TryParse( detail[ 0 ], out protoDbid ) )
                {
                    protoObject = FMeta.CraftingManager.GetProtoCraftingStation( protoDbid );
                    if( protoObject == null )
                    {
                        FCoreUtil.Warning( "Detail for FMetaChangeCraftingStation name references dbid '{0}' that does not exist", protoDbid );
                        return false;
                    }
                    CraftingStationDBID = protoDbid;
                }
                else
                {
                    protoObject = FMeta.CraftingManager.GetProtoCraftingStation( detail[ 0 ] );
                    if( protoObject == null )
                    {
                        FCoreUtil.Warning( "Detail for FMetaChangeCraftingStation name references name '{0}' that does not exist", detail[ 0 ] );
                        return false;
                    }
                }
                CraftingStationDBID = protoObject.DBID;
            }
            else
            {
                // Any count other than one fails, logging the loot string built so far.
                FCoreUtil.Warning( "Detail for FMetaChangeCraftingStation with LootString='{0}' has an incorrect detail count", GetLootString() );
                return false;
            }

            return true;
        }

        /// <summary>
        /// A created station is given by its proto, as in ParseProto, and is a new station of it.
        /// </summary>
        protected bool ParseCreate( List<string> detail, int quantity )
        {
            if( !ParseProto( detail, quantity ) )
            {
                return false;
            }
            // The new station is made from the proto just resolved, using the shared generic
            // random source, and the change's Guid is taken from that station.
            CraftingStation = FCraftingStation.Create( FMeta.CraftingManager.GetProtoCraftingStation( CraftingStationDBID ), FRandom.Generic );
            Guid = new Guid( CraftingStation.StationGUID );
            return true;
        }

        /// <summary>
        /// A removed station is given by its Guid.
        /// </summary>
        protected bool ParseRemove( List<string> detail, int quantity )
        {
            Guid guid;
            // Exactly one detail is required and it must parse as a Guid; the station and the DBID
            // are left unset.
            if( detail.Count != 1 || !Guid.TryParse( detail[ 0 ], out guid ) )
            {
                FCoreUtil.Warning( "Detail for FMetaChangeCraftingStation with LootString='{0}' is not a station Guid", GetLootString() );
                return false;
            }
            Guid = guid;
            return true;
        }
        #endregion // Parsing

        #region Binary
        public override bool ReadChildData( FBinReader reader )
        {
            // Fields are read in the order WriteChildData writes them; the version is read so the
            // stream stays aligned.
            uint version = reader.ReadUInt();
            CraftingStationDBID = reader.ReadUInt();
            Guid = reader.ReadGuid();
            CraftingStation = reader.ReadBinaryObject<FCraftingStation>(false);
            return true;
        }

        public override void WriteChildData(FBinWriter writer)
        {
            writer.Write( cCurrentVersion );
            writer.Write( CraftingStationDBID );
            writer.Write( Guid );
            // The false flag here matches the one passed to ReadBinaryObject on read.
            writer.Write( CraftingStation, false );
        }
        #endregion // Binary
    }
}
