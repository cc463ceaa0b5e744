/*
 * Server reply to a connection attempt, telling the client whether it was admitted and, if so,
 * giving it the game setup it needs. NetWrite and NetRead both branch on the same result value, so
 * the stream stays aligned whether or not the setup block is present. The message is not
 * acknowledged and goes to HandleConnectResponse.
 */
using System;
using System.Collections.Generic;

namespace TangoSim
{
    public class FGameServerMessageConnectResponse : FGameServerMessage
    {
        public enum ConnectionResults
        {
            Allowed = 0,
            VersionMismatch = 1,
            Error = 2
        }

        #region Member Variables

        /// <summary>
        /// On the reading side, the fields below keep these defaults when the result is not
        /// Allowed, because nothing after the result is read then.
        /// </summary>
        public ConnectionResults ConnectionResult = ConnectionResults.Allowed;
        public int ControlPlayerID = -1;
        public Guid GameGuid;
        public string MapName;
        public string Difficulty;
        public int RandomSeed = -1;
        public int ClientIndex = -1;
        public Fix64 TurnTimer = Fix64.MinusOne;
        public bool CheatsEnabled = false;
        public List<int> AIPlayerIDs = new List<int>();

        #endregion

        #region Properties

        public override MessageTypes MessageType
        {
            get { return MessageTypes.ConnectResponse; }
        }
        public override bool ShouldAck
        { 
            get { return false; } 
        }

        #endregion

        #region Methods

        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);

            // In the case where the connection is rejectected, we don't care about sending game info as it's useless to the client
            writer.Write((int)ConnectionResult);

            // Writes must stay in the same order and count as the reads in NetRead. Adding a field
            // means adding it in both places inside this branch.
            if (IsConnectionAllowed())
            {
                writer.Write(GameGuid);
                writer.Write(ControlPlayerID);
                writer.Write(MapName);
                writer.Write(Difficulty);
                writer.Write(RandomSeed);
                writer.Write(ClientIndex);
                writer.Write(TurnTimer);
                writer.Write(CheatsEnabled);
                writer.Write(AIPlayerIDs);
            }

        }
        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);

            // The result is read before the branch so that IsConnectionAllowed tests the value
            // just received.
            ConnectionResult = (ConnectionResults)reader.ReadInt();

            if (IsConnectionAllowed())
            {
                GameGuid = reader.ReadGuid();
                ControlPlayerID = reader.ReadInt();
                MapName = reader.ReadString();
                Difficulty = reader.ReadString();
                RandomSeed = reader.ReadInt();
                ClientIndex = reader.ReadInt();
                TurnTimer = reader.ReadFix64();
                CheatsEnabled = reader.ReadBool();
                AIPlayerIDs = reader.ReadIntList(false);
            }
        }
        public override bool InternalExecute(FSimGameConnection connection)
        {
            connection.HandleConnectResponse(this);
            return true;
        }
        
        public bool IsConnectionAllowed()
        {
            if (ConnectionResult == ConnectionResults.Allowed)
            {
                return true;
            }

            return false;
        }

        #endregion
    }
}
