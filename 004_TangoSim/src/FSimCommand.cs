/*
 * Defines the base for simulation commands. Each command is sent over the network as a type tag
 * followed by its fields, and is rebuilt by looking up the Creates attribute on that tag's enum
 * value and instantiating the named class. Subclasses override CommandType,
 * NetWriteInternal/NetReadInternal, Sync and InternalExecute. Execute logs the command, syncs it
 * and resets the world's KO passive stack position before handing off to InternalExecute. Clone
 * reuses the same write/read path, so a field that is not serialized is not carried into a copy.
 */
using System;

namespace TangoSim
{
    public class FSimCommand : ISaveRef
    {
        // Type of command.  Needed to store commands generically in a network-serializable way.
        public enum CommandTypes
        {
            /// <summary>
            /// Each value's Creates attribute names the class that CreateFromType instantiates; a
            /// command type without an entry here cannot be read back from the network.
            /// </summary>
            [Creates(typeof(FSimCommandMove))]
            Move,
            [Creates(typeof(FSimCommandMulligan))]
            Mulligan,
            [Creates(typeof(FSimCommandDiscard))]
            Discard,
            [Creates(typeof(FSimCommandEndTurn))]
            EndTurn,
            [Creates(typeof(FSimCommandConcede))]
            Concede,
            [Creates(typeof(FSimCommandUnitSpell))]
            UnitSpell,
            [Creates(typeof(FSimCommandPlayCard))]
            PlayCard,
            [Creates(typeof(FSimCommandCheatPlayer))]
            CheatPlayer,
            [Creates(typeof(FSimCommandCheatUnit))]
            CheatUnit,
            [Creates(typeof(FSimCommandPostLoadMap))]
            PostLoadMap,
            [Creates(typeof(FSimCommandVariable))]
            Variable,

            /// <summary>
            /// Invalid has no Creates attribute, so CreateFromType returns null for it. It is also
            /// what the base CommandType reports.
            /// </summary>
            Invalid = -1,
        }

        /// <summary>
        /// Stays -1 until set, and NetWriteInternal writes it for every command, so a receiver sees
        /// -1 when no sender was assigned.
        /// </summary>
        protected int mSenderLocalID = -1;

        /// <summary>
        /// The player who sent this command.
        /// </summary>
        public int SenderLocalID
        {
            get { return mSenderLocalID; }
            set { mSenderLocalID = value; }
        }

        public virtual CommandTypes CommandType
        {
            get { return CommandTypes.Invalid; }
        }

        /// <summary>
        /// Cheat commands are only allowed during a Redeem Save Game.  These commands will not
        /// be allowed during gameplay and will not be allowed during a replay.
        /// </summary>
        public virtual bool IsCheat
        {
            get { return false; }
        }

        /// <summary>
        /// True if this command is only allowed when it is the controlled player's turn.
        /// </summary>
        public virtual bool OnlyOnControlPlayersTurn { get { return true; } }

        public void NetWrite(FBinWriter writer)
        {
            // The type tag goes first so CreateFromNet can choose the class before any fields are
            // read.
            writer.Write((int)CommandType);
            NetWriteInternal(writer);
        }

        protected virtual void NetWriteInternal(FBinWriter writer)
        {
            // Subclass overrides call this first and then append their own fields; their
            // NetReadInternal must consume the fields in that same order.
            writer.Write(mSenderLocalID);
        }

        protected virtual void NetReadInternal(FBinReader reader)
        {
            mSenderLocalID = reader.ReadInt();
        }

        public static FSimCommand CreateFromNet(FBinReader reader)
        {
            // For a Concede command the stream holds the tag, then SenderLocalID, then PlayerID;
            // only the tag is read here, and the chosen class reads the rest.
            CommandTypes type = (CommandTypes)reader.ReadInt();
            FSimCommand cmd = CreateFromType(type);
            if (cmd == null)
            {
                // An unknown type yields null with the rest of the payload left unread, so callers
                // must check for null.
                return null;
            }
            cmd.NetReadInternal(reader);
            return cmd;
        }

        public static FSimCommand CreateFromType(CommandTypes commandType)
        {
            CreatesAttribute attrib = FEnum.GetEnumAttrib<CreatesAttribute>(commandType);
            // Rejects an attribute whose named type is not an FSimCommand.
            if (attrib == null || !typeof(FSimCommand).IsAssignableFrom(attrib.CreatesType))
            {
                return null;
            }
            // Activator needs a public parameterless constructor, which is why every subclass
            // declares an empty one.
            return Activator.CreateInstance(attrib.CreatesType) as FSimCommand;
        }

        public override string ToString()
        {
            return "Command " + CommandType + "(SenderLocalID: " + SenderLocalID + ")";
        }

        public bool Execute(FSimWorld world)
        {
            world.Sync.Log("Execute command", ToString());
            Sync(world.Sync);

            // Each command expects the position to start at 0; a nonzero value is reported as an
            // error and then forced back to 0 so execution continues from a known state.
            if (world.KOPassiveStackPosition != 0)
            {
                FSim.Error("KOPassiveStackPosition should always start at 0.  value=" + world.KOPassiveStackPosition);
            }
            world.KOPassiveStackPosition = 0;

            return InternalExecute(world);
        }

        /// <summary>
        /// The base returns false; subclasses return true only when the command took effect.
        /// </summary>
        public virtual bool InternalExecute(FSimWorld world)
        {
            return false;
        }

        public FSimCommand Clone()
        {
            return Clone<FSimCommand>();
        }

        public T Clone<T>() where T : FSimCommand
        {
            // Copies the command by round-tripping it through the network format: write it, rewind
            // the stream, read it back as a new object.
            FBinWriter writer = new FBinWriter();
            this.NetWrite(writer);
            writer.Stream.Position = 0;

            FBinReader reader = new FBinReader(writer.Stream);
            // The cast throws if the rebuilt command is not a T, and passes null through when
            // CreateFromNet returns null.
            return (T)CreateFromNet(reader);
        }

        /// <summary>
        /// Both save hooks are empty, so commands write nothing to and read nothing from a savegame
        /// here.
        /// </summary>
        public void SaveInternal(FSavegameWriter writer)
        {
        }

        public void LoadInternal(FSavegameReader reader)
        {
        }

        /// <summary>
        /// Logs the type and the cheat flag; subclasses extend this with their own fields, and
        /// Execute calls it before running the command.
        /// </summary>
        public virtual void Sync(FSimSync sync)
        {
            sync.Log("CommandType", CommandType.ToString());
            sync.Log("IsCheat", IsCheat);
        }
    }
    
}
