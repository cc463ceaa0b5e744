/*
 * Records when and how one card instance became available to a player: which card, which instance,
 * a source label, and the player turn, in-turn sequence and overall sequence at that moment. Two
 * serialization paths share one reader. SaveInternal and LoadInternal go through the savegame
 * writer and reader, and take the version from the reader's per-type lookup. BinWrite and BinRead
 * instead put an explicit version int ahead of the fields. Both paths end in BinReadCommon, so the
 * field order written by SaveInternal and BinWrite must match the order it reads.
 */
using System.Xml.Serialization;
using BXPCoreUtil;


namespace TangoSim
{
    [SaveVersion(1)]
    public class CardAvailableInfo : ISaveRef, IBinReadWrite
    {
        public int CardDBID { get; set; }
        public uint CardInstanceID { get; set; }
        public string AvailabilitySource { get; set; }
        public int AvailablePlayerTurn { get; set; }
        public int AvailablePlayerTurnSequence { get; set; }
        public int AvailablePlayerOverallSequence { get; set; }


        public CardAvailableInfo()
        {
        }


        public CardAvailableInfo(int _cardDBID, uint _cardInstanceID, string _availabilitySource, int _availablePlayerTurn, int _availablePlayerTurnSequence, int _availablePlayerOverallSequence)
        {
            CardDBID = _cardDBID;
            CardInstanceID = _cardInstanceID;
            AvailabilitySource = _availabilitySource;
            AvailablePlayerTurn = _availablePlayerTurn;
            AvailablePlayerTurnSequence = _availablePlayerTurnSequence;
            AvailablePlayerOverallSequence = _availablePlayerOverallSequence;
        }


        #region Save/Load Functions

        /// <summary>
        /// No version number is written here, because LoadInternal gets it from the reader instead;
        /// nothing may be written before CardDBID.
        /// </summary>
        public void SaveInternal(FSavegameWriter writer)
        {
            writer.Write(CardDBID);
            writer.Write(CardInstanceID);
            writer.Write(AvailabilitySource);
            writer.Write(AvailablePlayerTurn);
            writer.Write(AvailablePlayerTurnSequence);
            writer.Write(AvailablePlayerOverallSequence);
        }


        public void LoadInternal(FSavegameReader reader)
        {
            int version = reader.GetVersion(typeof(CardAvailableInfo));
            BinReadCommon(reader, version);
        }


        #endregion
        #region Binary Read/Write Functions


        public bool BinRead(FBinReader reader)
        {
            // The leading int is the version that BinWrite stores ahead of the fields, so it must
            // be consumed before any field is read.
            int loadVersion = reader.ReadInt();
            return BinReadCommon(reader, loadVersion);
        }

        public void BinWrite(FBinWriter writer)
        {
            writer.Write(FSavegameStaticData.GetCurrentVersion(GetType()));

            writer.Write(CardDBID);
            writer.Write(CardInstanceID);
            writer.Write(AvailabilitySource);
            writer.Write(AvailablePlayerTurn);
            writer.Write(AvailablePlayerTurnSequence);
            writer.Write(AvailablePlayerOverallSequence);
        }


        /// <summary>
        /// Reads the six fields in the same order both writers emit them and returns true in every
        /// case.
        /// </summary>
        protected bool BinReadCommon(FBinReader reader, int loadVersion)
        {
            CardDBID = reader.ReadInt();
            CardInstanceID = reader.ReadUInt();
            AvailabilitySource = reader.ReadString();
            AvailablePlayerTurn = reader.ReadInt();
            AvailablePlayerTurnSequence = reader.ReadInt();
            AvailablePlayerOverallSequence = reader.ReadInt();

            return true;
        }


        #endregion
    }
}
