/*
 * Pairs a simulation command with the sync hash it is to be compared against, and saves both as
 * references through the savegame writer, command first and hash second.
 */
using BXPCoreUtil;

namespace TangoSim
{
    public class FSimCommandEntry : ISaveRef
    {
        public FSimCommand Command;
        public FSimSyncHash CompareToHash;
        public FSimCommandEntry() { }
        public FSimCommandEntry(FSimCommand command, FSimSyncHash compareToHash)
        {
            this.Command = command;
            this.CompareToHash = compareToHash;
        }
        public void SaveInternal(FSavegameWriter writer)
        {
            FSaveRef.WriteRef(writer, Command);
            FSaveRef.WriteRef(writer, CompareToHash);
        }
        public void LoadInternal(FSavegameReader reader) { }
    }
}
