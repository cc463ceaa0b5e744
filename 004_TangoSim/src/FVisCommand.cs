using BXPCoreUtil;
using System.Collections.Generic;


namespace TangoSim
{
    /// <summary>
    /// Base playback command. Subclasses must call base.NetWrite/NetRead first and mirror the field
    /// order exactly, since the stream has no field tags.
    /// </summary>
    public class FVisCommand 
    {
        protected static Dictionary<System.Type, CommandTypes> sTypeToCommandType;

        static FVisCommand()
        {
            // The type-to-enum map is built once from the Creates attributes on CommandTypes.
            sTypeToCommandType = FEnum.BuildCreatesTypeToEnumDict<CommandTypes>();
        }

        public static CommandTypes GetCommandType(System.Type visCommandType)
        {
            return sTypeToCommandType.Get(visCommandType);
        }

        public virtual CommandTypes CommandType { get { return CommandTypes.Invalid; } }


        public FSubStep SubStep;
        protected int mID = -1;
        public int ID { get { return this.mID; } }

        public string CommandName { get; set; }

        protected FSimID mWaitSimID = FSimID.Invalid;
        public FSimID WaitSimID { get { return mWaitSimID; } }
        public string WaitEvent { get; protected set; }

        /// <summary>
        /// Wait data counts as present only with a non-empty event name; an ID with a null or empty
        /// event is not sent.
        /// </summary>
        public bool HasWaitData { get { return string.IsNullOrEmpty(WaitEvent) == false; } }

        public void SetWaitData(FSimID waitSimID, string waitEvent)
        {
            mWaitSimID = waitSimID;
            WaitEvent = waitEvent;
        }

        /// <summary>
        /// Writes the type code first so CreateFromNet can pick the class before NetRead runs;
        /// NetRead must not read it again.
        /// </summary>
        public virtual void NetWrite(FBinWriter writer)
        {
            writer.Write((int)CommandType);
            writer.Write(CommandName);

            if (HasWaitData)
            {
                writer.Write(true);
                writer.Write(mWaitSimID, false);
                writer.Write(WaitEvent);
            }
            else
            {
                writer.Write(false);
            }
        }

        /// <summary>
        /// The type code is read by CreateFromNet, so reading starts at CommandName.
        /// </summary>
        public virtual void NetRead(FBinReader reader)
        {
            CommandName = reader.ReadString();

            bool hasWaitData = reader.ReadBool();
            if (hasWaitData)
            {
                mWaitSimID = reader.ReadBinaryObject<FSimID>(false);
                WaitEvent = reader.ReadString();
            }
        }

        /// <summary>
        /// Returns null for an unknown type code; the rest of that command's bytes are then left
        /// unread in the stream.
        /// </summary>
        public static FVisCommand CreateFromNet(FBinReader reader)
        {
            CommandTypes commandType = (CommandTypes)reader.ReadInt();

            FVisCommand command = CreateFromType(commandType);
            if (command == null)
                return null;

            command.NetRead(reader);
            return command;
        }

        /// <summary>
        /// Needs the Creates attribute and a parameterless constructor on the target type; a
        /// missing attribute or a non-command type gives null.
        /// </summary>
        public static FVisCommand CreateFromType(CommandTypes commandType)
        {
            CreatesAttribute creates = FEnum.GetEnumAttrib<CreatesAttribute>(commandType);
            if (creates == null || !typeof(FVisCommand).IsAssignableFrom(creates.CreatesType))
                return null;

            return System.Activator.CreateInstance(creates.CreatesType) as FVisCommand;
        }

        public override string ToString()
        {
            return "Command " + CommandType + "(ID: " + ID + ")";
        }


        /// <summary>
        /// The integer values go over the network, so new entries should be added at the end;
        /// inserting or reordering shifts every later code.
        /// </summary>
        public enum CommandTypes
        {
            Invalid = -1,

            [Creates(typeof(FVisCommandCreateUnit))]
            CreateUnit,

            [Creates(typeof(FVisCommandConvertUnit))]
            ConvertUnit,

            [Creates(typeof(FVisCommandMove))]
            Move,

            [Creates(typeof(FVisCommandNewTurnPlayer))]
            NewTurnPlayer,

            [Creates(typeof(FVisCommandPlayerWaitTime))]
            PlayerWaitTime,
            
            [Creates(typeof(FVisCommandSummonUnit))]
            SummonUnit,

            [Creates(typeof(FVisCommandEquipGear))]
            EquipGear,

            [Creates(typeof(FVisCommandAnimation))]
            Animation,

            [Creates(typeof(FVisCommandHealUnit))]
            HealUnit,

            [Creates(typeof(FVisCommandDamageUnit))]
            DamageUnit,

            [Creates(typeof(FVisCommandSetHitpoints))]
            SetHitpoints,

            [Creates(typeof(FVisCommandSwitchStats))]
            SwitchStats,
            
            [Creates(typeof(FVisCommandFlyoff))]
            Flyoff,

            [Creates(typeof(FVisCommandKillUnit))]
            KillUnit,

            [Creates(typeof(FVisCommandKOUnit))]
            KOUnit,

            [Creates(typeof(FVisCommandUnsummonUnit))]
            UnsummonUnit,

            [Creates(typeof(FVisCommandSimInt))]
            SimInt,

            [Creates(typeof(FVisCommandSyncHand))]
            SyncHand,

            [Creates(typeof(FVisCommandAddCardToHand))]
            AddCardToHand,

            [Creates(typeof(FVisCommandSetPosition))]
            SetPosition,

            [Creates(typeof(FVisCommandSetActionPoints))]
            SetActionPoints,

            [Creates(typeof(FVisCommandSetArmor))]
            SetArmor,

            [Creates(typeof(FVisCommandSetStun))]
            SetStun,

            [Creates(typeof(FVisCommandSetRoot))]
            SetRoot,

            [Creates(typeof(FVisCommandSetPoison))]
            SetPoison,

            [Creates(typeof(FVisCommandSetShield))]
            SetShield,

            [Creates(typeof(FVisCommandSetHasAura))]
            SetHasAura,

            [Creates(typeof(FVisCommandSetGivesAura))]
            SetGivesAura,

            [Creates(typeof(FVisCommandVisEffect))]
            VisEffect,

            [Creates(typeof(FVisCommandActivateVisTrigger))]
            ActivateVisTrigger,

            [Creates(typeof(FVisCommandPlayerCrystalHitpoints))]
            PlayerCrystalHitpoints,

            [Creates(typeof(FVisCommandPlayerMana))]
            PlayerMana,

            [Creates(typeof(FVisCommandPlayerPop))]
            PlayerPop,

            [Creates(typeof(FVisCommandPlayerPiles))]
            PlayerPiles,

            [Creates(typeof(FVisCommandPlayerTakeDrawBurnDamage))]
            PlayerTakeDrawBurnDamage,

            [Creates(typeof(FVisCommandPlayedCard))]
            PlayedCard,

            [Creates(typeof(FVisCommandGameEnd))]
            GameEnd,

            [Creates(typeof(FVisCommandSequence))]
            Sequence,

            [Creates(typeof(FVisCommandKillCamIn))]
            KillCamIn,
            
            [Creates(typeof(FVisCommandKillCamOut))]
            KillCamOut,

            [Creates(typeof(FVisCommandSummonColumn))]
            SummonColumn,

            [Creates(typeof(FVisCommandManaPerTurn))]
            ManaPerTurn,

            [Creates(typeof(FVisCommandChat))]
            Chat,

            [Creates(typeof(FVisCommandSpell))]
            Spell,

            [Creates(typeof(FVisCommandRevenge))]
            Revenge,

			[Creates(typeof(FVisCommandVeil))]
            Veil,

            [Creates(typeof(FVisCommandLimboUnit))]
            LimboUnit
        }
    }
}
