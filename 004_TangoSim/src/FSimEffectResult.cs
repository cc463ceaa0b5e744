/*
 * Defines a small value type holding one named result string tied to a simulation ID. It can be
 * written two ways. The savegame path is versioned. The binary path carries no version and writes
 * the three fields in the same order.
 */
using BXPCoreUtil;
namespace TangoSim
{
    [SaveVersion(1)]
    public struct FSimEffectResult : ISaveNonRef, IBinReadWrite
    {
        #region Members

        public string Name;
        public string Result;
        /// <summary>
        /// FSimID.Invalid after Init, and when loading a save that stored no ID.
        /// </summary>
        public FSimID SimID;

        #endregion Members

        #region Public Methods

        public FSimEffectResult(string name, string result, FSimID simID)
        {
            Name = name;
            Result = result;
            SimID = simID;
        }

        public void Init()
        {
            Name = "";
            Result = "";
            SimID = FSimID.Invalid;
        }

        /// <summary>
        /// Plain struct assignment already copies all three fields. Strings are immutable, so
        /// sharing them needs no separate copy.
        /// </summary>
        public FSimEffectResult DeepCopy()
        {
            FSimEffectResult copy = new FSimEffectResult();
            copy.Name = Name;
            copy.Result = Result;
            copy.SimID = SimID;
            return copy;
        }

        public override string ToString()
        {
            return Name + ":" + Result + ":" + SimID;
        }

        #endregion Public Methods

        #region ISaveable

        public void Save(FSavegameWriter writer)
        {
            writer.Write(Name);
            writer.Write(Result);
            FSaveNonRef.Write(writer, SimID);
        }

        public void Load(FSavegameReader reader)
        {
            int version = reader.GetVersion(typeof(FSimEffectResult));
            Name = reader.ReadString();
            Result = reader.ReadString();
            // Saves before version 1 have no ID, so SimID falls back to Invalid.
            if(version >= 1)
            {
                SimID = FSaveNonRef.Read<FSimID>(reader);
            }
            else
            {
                SimID = FSimID.Invalid;
            }
        }

        #endregion ISaveable

        #region IBinReadWrite

        /// <summary>
        /// No version is read here, so the binary layout must match BinWrite exactly.
        /// </summary>
        public bool BinRead(FBinReader reader)
        {
            Name = reader.ReadString();
            Result = reader.ReadString();
            SimID = reader.ReadBinaryObject<FSimID>(false);

            return true;
        }

        public void BinWrite(FBinWriter writer)
        {
            writer.Write(Name);
            writer.Write(Result);
            writer.Write(SimID, false);
        }

        #endregion IBinReadWrite
    }
}
