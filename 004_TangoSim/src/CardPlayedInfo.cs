/*
 * Records a card instance that a player played or discarded, together with the availability
 * details it had when it became available and the turn, in-turn sequence and overall sequence at
 * which it was played. The list-taking constructor copies the availability details from a matching
 * CardAvailableInfo; the other constructor takes every value directly. As with CardAvailableInfo,
 * SaveInternal and BinWrite emit the same field sequence, and BinWrite prefixes it with a version
 * int. Both load paths read it back through BinReadCommon, which skips IsDiscard for data older
 * than version 3.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using BXPCoreUtil;


namespace TangoSim
{
    [SaveVersion(3)]
    public class CardPlayedInfo : ISaveRef, IBinReadWrite
    {
        public int CardDBID { get; set; }
        public uint CardInstanceID { get; set; }
        public string AvailabilitySource { get; set; }
        public int AvailablePlayerTurn { get; set; }
        public int AvailablePlayerTurnSequence { get; set; }
        public int AvailablePlayerOverallSequence { get; set; }
        public int PlayedPlayerTurn { get; set; }
        public int PlayedPlayerTurnSequence { get; set; }
        public int PlayedPlayerOverallSequence { get; set; }
        public bool IsDiscard { get; set; }


        public CardPlayedInfo()
        {
        }


        public CardPlayedInfo(int _cardDBID, uint _cardInstanceID, List<CardAvailableInfo> _playerCardAvailabilityList, int _playedPlayerTurn, int _playedPlayerTurnSequence, int _playedPlayerOverallSequence, bool _isDiscard)
        {
            CardDBID = _cardDBID;
            CardInstanceID = _cardInstanceID;

            // A null list, or a list with no entry for this instance, leaves AvailabilitySource
            // null and the three availability ints at 0 rather than failing.
            if (_playerCardAvailabilityList != null)
            {
                // Matches on CardInstanceID alone, and FindLast takes the entry that comes latest
                // in list order. For example, if the list holds instance 7 added at turn 2 and
                // again at turn 5, in that order, the turn-5 entry is copied.
                CardAvailableInfo matchingInfo = _playerCardAvailabilityList.FindLast(x => x.CardInstanceID == _cardInstanceID);
                if (matchingInfo != null)
                {
                    AvailabilitySource = matchingInfo.AvailabilitySource;
                    AvailablePlayerTurn = matchingInfo.AvailablePlayerTurn;
                    AvailablePlayerTurnSequence = matchingInfo.AvailablePlayerTurnSequence;
                    AvailablePlayerOverallSequence = matchingInfo.AvailablePlayerOverallSequence;
                }
            }

            PlayedPlayerTurn = _playedPlayerTurn;
            PlayedPlayerTurnSequence = _playedPlayerTurnSequence;
            PlayedPlayerOverallSequence = _playedPlayerOverallSequence;
            IsDiscard = _isDiscard;
        }


        public CardPlayedInfo(int _cardDBID, uint _cardInstanceID, string _availabilitySource, int _availablePlayerTurn, int _availablePlayerTurnSequence, int _availablePlayerOverallSequence, int _playedPlayerTurn, int _playedPlayerTurnSequence, int _playedPlayerOverallSequence, bool _isDiscard)
        {
            CardDBID = _cardDBID;
            CardInstanceID = _cardInstanceID;
            AvailabilitySource = _availabilitySource;
            AvailablePlayerTurn = _availablePlayerTurn;
            AvailablePlayerTurnSequence = _availablePlayerTurnSequence;
            AvailablePlayerOverallSequence = _availablePlayerOverallSequence;
            PlayedPlayerTurn = _playedPlayerTurn;
            PlayedPlayerTurnSequence = _playedPlayerTurnSequence;
            PlayedPlayerOverallSequence = _playedPlayerOverallSequence;
            IsDiscard = _isDiscard;
        }


        #region Save/Load Functions

        /// <summary>
        /// Field order here must stay identical to BinWrite and BinReadCommon. IsDiscard has to
        /// stay last, because data from before version 3 ends after PlayedPlayerOverallSequence.
        /// </summary>
        public void SaveInternal(FSavegameWriter writer)
        {
            writer.Write(CardDBID);
            writer.Write(CardInstanceID);
            writer.Write(AvailabilitySource);
            writer.Write(AvailablePlayerTurn);
            writer.Write(AvailablePlayerTurnSequence);
            writer.Write(AvailablePlayerOverallSequence);
            writer.Write(PlayedPlayerTurn);
            writer.Write(PlayedPlayerTurnSequence);
            writer.Write(PlayedPlayerOverallSequence);
            writer.Write(IsDiscard);
        }


        public void LoadInternal(FSavegameReader reader)
        {
            // The version comes from the savegame reader's per-type record rather than from the
            // stream, since SaveInternal writes none.
            int version = reader.GetVersion(typeof(CardPlayedInfo));
            BinReadCommon(reader, version);
        }


        #endregion
        #region Binary Read/Write Functions


        public bool BinRead(FBinReader reader)
        {
            int loadVersion = reader.ReadInt();
            return BinReadCommon(reader, loadVersion);
        }

        public void BinWrite(FBinWriter writer)
        {
            // This version int is what lets BinReadCommon decide whether an IsDiscard bool follows
            // the nine fields before it.
            writer.Write(FSavegameStaticData.GetCurrentVersion(GetType()));

            writer.Write(CardDBID);
            writer.Write(CardInstanceID);
            writer.Write(AvailabilitySource);
            writer.Write(AvailablePlayerTurn);
            writer.Write(AvailablePlayerTurnSequence);
            writer.Write(AvailablePlayerOverallSequence);
            writer.Write(PlayedPlayerTurn);
            writer.Write(PlayedPlayerTurnSequence);
            writer.Write(PlayedPlayerOverallSequence);
            writer.Write(IsDiscard);
        }


        protected bool BinReadCommon(FBinReader reader, int loadVersion)
        {
            CardDBID = reader.ReadInt();
            CardInstanceID = reader.ReadUInt();
            AvailabilitySource = reader.ReadString();
            AvailablePlayerTurn = reader.ReadInt();
            AvailablePlayerTurnSequence = reader.ReadInt();
            AvailablePlayerOverallSequence = reader.ReadInt();
            PlayedPlayerTurn = reader.ReadInt();
            PlayedPlayerTurnSequence = reader.ReadInt();
            PlayedPlayerOverallSequence = reader.ReadInt();

            // Data written before version 3 has no trailing bool, so reading one would consume
            // bytes belonging to whatever follows. Cards loaded from such data count as not
            // discarded.
            if (loadVersion >= 3)
            {
                IsDiscard = reader.ReadBool();
            }
            else
            {
                IsDiscard = false;
            }

            return true;
        }


        #endregion
    }

}
