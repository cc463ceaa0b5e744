/*
 * Records a ranked score change for one season, with the score as the quantity. It also carries a
 * bonus, a streak delta, a champion rank delta, an MMR and an MMR delta, and is placed in the
 * individual bucket without any award. ParseDetail reads six detail values in a fixed order. The
 * binary form is versioned: version 1 added the last three fields, and older data still loads.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TangoMeta
{
    [MetaChange(MetaChangeEntity.RankedScore)]
    public class FMetaChangeRankedScore : FMetaChange, INotAwardable
    {
        /// <summary>
        /// This is the binary version that added ChampionRankDelta, MMR and MMRDelta, and the
        /// current version points at it. A further field needs a new constant and a matching read
        /// branch.
        /// </summary>
        private const uint cAddMMR = 1;
        private const uint cCurrentVersion = cAddMMR;

        [JsonProperty]
        public uint SeasonID { get; protected set; }

        [JsonProperty]
        public int Bonus { get; protected set; }

        [JsonProperty]
        public int StreakDelta { get; protected set; }

        [JsonProperty]
        public int ChampionRankDelta { get; set; }

        [JsonProperty]
        public int MMR { get; set; }

        [JsonProperty]
        public int MMRDelta { get; set; }

        /// <summary>
        /// The score without its bonus; for example, a quantity of 30 with a bonus of 10 gives 20.
        /// </summary>
        public int BaseAmount { get { return Quantity - Bonus; } }

        #region Season
        public uint SeasonAsUInt
        {
            get
            {
                // SeasonID is unsigned, so this test only matches zero, and the property gives the
                // same value as SeasonID.
                if( SeasonID <= 0 )
                {
                    return 0;
                }
                else
                {
                    return SeasonID;
                }
            }
        }
        #endregion // Season

        public override MetaChangeBucket GetBucket()
        {
            return MetaChangeBucket.Individual;
        }

        #region Constructors
        public FMetaChangeRankedScore()
        {
        }

        /// <summary>
        /// Copies all six fields on top of what the base copy takes.
        /// </summary>
        public FMetaChangeRankedScore( FMetaChangeRankedScore other )
            : base( other )
        {
            SeasonID = other.SeasonID;
            Bonus = other.Bonus;
            StreakDelta = other.StreakDelta;
            ChampionRankDelta = other.ChampionRankDelta;
            MMR = other.MMR;
            MMRDelta = other.MMRDelta;
        }

        public FMetaChangeRankedScore( MetaChangeVerb verb, uint seasonID, int bonus, int streakDelta, int quantity )
            : base( verb, quantity)
        {
            SeasonID = seasonID;
            Bonus = bonus;
            StreakDelta = streakDelta;
        }

        public static FMetaChangeRankedScore CreateSet( uint seasonID, int score )
        {
            // Bonus and streak delta are zero, the score becomes the quantity, and the last three
            // fields stay zero.
            return new FMetaChangeRankedScore( MetaChangeVerb.Set, seasonID, 0, 0, score );
        }
        #endregion // Constructors

        #region Parsing
        public override bool ParseDetail( MetaChangeVerb verb, List<string> detail, int quantity )
        {
            if( !ParseBase(verb, quantity) )
            {
                return false;
            }

            // Verify types
            if( detail.Count != 6 )
            {
                FCoreUtil.Warning( "Detail for FMetaChangeRankedScore has incorrect count({0})", detail.Count );
                return false;
            }

            // Details are taken in this order: season, bonus, streak delta, champion rank delta,
            // MMR, MMR delta. The first one that fails to parse stops with false, and the fields
            // before it stay set.
            uint season;
            if( !uint.TryParse( detail[ 0 ], out season ) )
            {
                FCoreUtil.Warning( "Detail for FMetaChangeRankedScore has invalid value for Season ({0})", detail[ 0 ] );
                return false;
            }
            SeasonID = season;

            int bonus;
            if( !int.TryParse( detail[ 1 ], out bonus ) )
            {
                FCoreUtil.Warning( "Detail for FMetaChangeRankedScore has invalid value for Bonus ({0})", detail[ 1 ] );
                return false;
            }
            Bonus = bonus;

            int streakDelta;
            if( !int.TryParse( detail[ 2 ], out streakDelta ) )
            {
                FCoreUtil.Warning( "Detail for FMetaChangeRankedScore has invalid value for Streak Delta ({0})", detail[ 2 ] );
                return false;
            }
            StreakDelta = streakDelta;

            int championRankDelta;
            if (!int.TryParse(detail[3], out championRankDelta))
            {
                FCoreUtil.Warning("Detail for FMetaChangeRankedScore has invalid value for Champion Rank Delta ({0})", detail[3]);
                return false;
            }
            ChampionRankDelta = championRankDelta;

            int mmr;
            if (!int.TryParse(detail[4], out mmr))
            {
                FCoreUtil.Warning("Detail for FMetaChangeRankedScore has invalid value for MMR ({0})", detail[4]);
                return false;
            }
            MMR = mmr;

            int mmrDelta;
            if (!int.TryParse(detail[5], out mmrDelta))
            {
                FCoreUtil.Warning("Detail for FMetaChangeRankedScore has invalid value for MMR Delta ({0})", detail[5]);
                return false;
            }
            MMRDelta = mmrDelta;

            return true;
        }
        #endregion // Parsing

        #region Binary
        public override bool ReadChildData( FBinReader reader )
        {
            uint version = reader.ReadUInt();
            SeasonID = reader.ReadUInt();
            Bonus = reader.ReadInt();
            StreakDelta = reader.ReadInt();
            // Data written at version 0 stops after the streak delta. The last three fields are
            // therefore read only from version 1 on; otherwise they keep their current values.
            if (version >= cAddMMR)
            {
                ChampionRankDelta = reader.ReadInt();
                MMR = reader.ReadInt();
                MMRDelta = reader.ReadInt();
            }

            return true;
        }

        public override void WriteChildData(FBinWriter writer)
        {
            // Always writes the current version and all six fields, so what it writes always takes
            // the version 1 read branch.
            writer.Write( cCurrentVersion );
            writer.Write( SeasonID );
            writer.Write( Bonus );
            writer.Write( StreakDelta );

            writer.Write(ChampionRankDelta);
            writer.Write(MMR);
            writer.Write(MMRDelta);
        }
        #endregion // Binary
    }
}
