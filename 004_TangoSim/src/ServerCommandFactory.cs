using System.Linq;
using BXPCoreUtil;

namespace TangoSim
{
    /// <summary>
    /// Translates FServerCommandTypes values into the command names sent to the server, by using
    /// the numeric enum value as an index into cCommandsByType.
    /// </summary>
    public class FServerCommandTypeHelper
    {
        public static string GetCommandName(FServerCommandTypes type)
        {
            // The cast works only because enum values run from 0 to 0x0A without gaps, so each
            // value equals its array position.
            return GetCommandName((int)type);
        }

        public static string GetCommandName(int type)
        {
            // The bounds check makes out-of-range values, such as negatives or numbers from an
            // undefined cast, give an empty string instead of throwing.
            if (type < 0 || type >= cCommandsByType.Length)
            {
                return "";
            }

            return cCommandsByType[type];
        }
        // Internal command names for server communication.
        // Note, these orders of these types MUST be the same order as they are 
        // in TangoSim.h:FServerCommand's FServerCommandTypes
        // Also, the command strings must match the values in the server factory.

        public static string[] cCommandsByType = new string[] {
                "FServerCommandConnect",         // Handle connect commands to register with and disconnect from the server.
                "FServerCommandSim",             // Run a simulation.
                "FServerCommandSync",            // Used for sync start.
                "FServerCommandClientReady",     // Client is ready for sync start.
                "FServerCommandUploadLogs",      // Client sends logs to server.
                "FServerCommandTaunt",          // Client sends taunts to server for rebroadcast (to all connected clients).
                "FServerCommandChat",           // Client sends chat to server for rebroadcast (to all connected clients).
                "FServerCommandPing",           // Client sends ping to server so that it can measure the latency and report it.
                "FServerCommandBeginGameplay",  // Server tells client that match is ready to begin.
                "FServerCommandAck",             // Server responds to logging client when log is received.
                "FServerCommandDisconnect",      // Clients sends disconnect commands to disconnect from the server (instead of just dropping the connection).
            };
    }

    /// <summary>
    /// Adding a value means appending its name to cCommandsByType at the matching index.
    /// </summary>
    public enum FServerCommandTypes
    { 
        Connect = 0x00,
        Sim = 0x01,
        Sync = 0x02,
        ClientReady = 0x03,
        UploadLogs = 0x04,
        Taunt = 0x05,
        Chat = 0x06,
        Ping = 0x07,
        BeginGameplay = 0x08,
        Ack = 0x09,
        Disconnect = 0x0A,
    };
}
