/*
 * Holds one game's connection, map, player-name and rule settings as plain fields, with no
 * behavior.
 */
using System;

namespace TangoSim
{
    public class FSimGameInfo
    {
        public Guid GameGuid;
        public string IP;
        public int Port;
        public Guid ClientGuid;
        public string MapName;
        public string Difficulty;
        public string GameName;
        public int    ClientBuildNumber;
        public bool   AllowCheats;
        public string Player1Name;
        public string Player2Name;
        /// <summary>
        /// Starts at Fix64.MinValue unless assigned.
        /// </summary>
        public Fix64 TurnTimerOverride = Fix64.MinValue;
    }
}
