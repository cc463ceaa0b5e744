/*
 * Records a count of new cards in the reward bucket without any award. The count is the change's
 * quantity, so ParseDetail reads no detail and the binary form holds only a version.
 */
using System.Collections.Generic;
using TangoSim;
using Newtonsoft.Json;

namespace TangoMeta
{
    [MetaChange( MetaChangeEntity.NumNewCards )]
    public class FMetaChangeNumNewCards : FMetaChange, INotAwardable
    {
        private const uint cCurrentBinaryVersion = 0;

        public override MetaChangeBucket GetBucket()
        {
            return MetaChangeBucket.Reward;
        }

        #region Constructors
        public FMetaChangeNumNewCards( MetaChangeVerb verb, int value )
            : base( verb, value)
        {
            // Sets Quantity again to the value already passed to the base constructor.
            Quantity = value;
        }

        #endregion // Constructors

        #region Parsing
        public override bool ParseDetail( MetaChangeVerb verb, List<string> detail, int quantity )
        {
            return ParseBase(verb, quantity);
        }
        #endregion // Parsing

        #region Binary
        public override bool ReadChildData( FBinReader reader )
        {
            // Only the version is read, matching WriteChildData.
            uint version = reader.ReadUInt();
            return true;
        }

        public override void WriteChildData(FBinWriter writer)
        {
            writer.Write( cCurrentBinaryVersion );
        }
        #endregion // Binary
    }
}
