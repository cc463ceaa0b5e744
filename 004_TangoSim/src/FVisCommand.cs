/*
 * Defines the base network command and several unit commands built on it. Each command writes its
 * CommandType as an int, then the base fields, then its own fields. CreateFromNet reads that int,
 * builds the matching class from the enum's Creates attribute, and lets NetRead consume the rest.
 * Every NetRead must read exactly what its NetWrite wrote, in the same order. A command also
 * carries an optional wait target and a link to the FSubStep that tracks it.
 */
using System;
using BXPCoreUtil;
using System.Collections.Generic;


namespace TangoSim
{
    public class FVisCommand 
    {
        /// <summary>
        /// Maps each command class to its enum value. It is filled once in the static constructor
        /// from CommandTypes and read by GetCommandType.
        /// </summary>
        protected static Dictionary<System.Type, CommandTypes> sTypeToCommandType;

        static FVisCommand()
        {
            sTypeToCommandType = FEnum.BuildCreatesTypeToEnumDict<CommandTypes>();
        }

        public static CommandTypes GetCommandType(System.Type visCommandType)
        {
            return sTypeToCommandType.Get(visCommandType);
        }

        /// <summary>
        /// The base returns Invalid. Each concrete command overrides this, and the written value
        /// selects the class when reading.
        /// </summary>
        public virtual CommandTypes CommandType { get { return CommandTypes.Invalid; } }


        /// <summary>
        /// The step that tracks this command's start and completion.
        /// </summary>
        public FSubStep SubStep;
        protected int mID = -1;
        public int ID { get { return this.mID; } }

        public string CommandName { get; set; }

        protected FSimID mWaitSimID = FSimID.Invalid;
        public FSimID WaitSimID { get { return mWaitSimID; } }
        public string WaitEvent { get; protected set; }

        /// <summary>
        /// A null or empty WaitEvent means no wait data is sent, even if WaitSimID was set.
        /// </summary>
        public bool HasWaitData { get { return string.IsNullOrEmpty(WaitEvent) == false; } }

        public void SetWaitData(FSimID waitSimID, string waitEvent)
        {
            mWaitSimID = waitSimID;
            WaitEvent = waitEvent;
        }

        /// <summary>
        /// Wire layout is the int type, the command name, a bool flag, then the sim ID and event
        /// string only when the flag is true.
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
        /// Does not read the type int, because CreateFromNet has already consumed it before calling
        /// here.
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
        /// Returns null for a type with no creatable class after consuming only the type int, so
        /// the rest of that command stays unread in the stream.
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
        /// Activator.CreateInstance calls the public parameterless constructor, so every command
        /// class needs one. Invalid and Select have no Creates attribute and yield null.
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
        /// After Invalid, members take implicit values from 0 upward, and those values go over the
        /// wire. Inserting or reordering a member changes the code of every member after it.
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
            LimboUnit,

            Select
        }
    }

	/// <summary>
	/// Visual for a spell: an effect tag and name, plus parallel lists of target IDs and per-target
	/// effect IDs.
	/// </summary>
	public class FVisCommandSpell : FVisCommand
	{
		public override CommandTypes CommandType { get { return CommandTypes.Spell; } }

		public string BuffEffectTag;
		public string BuffEffect;
		public List<FSimID> TargetUnitIDs = new List<FSimID>();
		public List<int> TargetUnitEffectIDs = new List<int>();

		public FVisCommandSpell() {} // Required for serialization
		public FVisCommandSpell(string buffEffectTag, string buffEffect)
		{
			BuffEffectTag = buffEffectTag;
			BuffEffect = buffEffect;
		}

		/// <summary>
		/// Keeps the two lists aligned by index. A repeated target is ignored and keeps its first
		/// effect ID.
		/// </summary>
		public void AddTargetUnit(FSimID targetUnitID, int effectID)
		{
			if (TargetUnitIDs.Contains(targetUnitID))
				return;
			TargetUnitIDs.Add(targetUnitID);
			TargetUnitEffectIDs.Add(effectID);
		}

		public override void NetWrite(FBinWriter writer)
		{
			base.NetWrite(writer);
			writer.Write(BuffEffectTag);
			writer.Write(BuffEffect);
			writer.WriteBinaryObjectList<FSimID>(TargetUnitIDs, false);
			writer.Write(TargetUnitEffectIDs);
		}

		public override void NetRead(FBinReader reader)
		{
			base.NetRead(reader);
			BuffEffectTag = reader.ReadString();
			BuffEffect = reader.ReadString();
			TargetUnitIDs = reader.ReadBinaryObjectList<FSimID>(false, false);
			TargetUnitEffectIDs = reader.ReadIntList(false);
		}
	}

	public class FVisCommandRevenge : FVisCommand
	{
		public override CommandTypes CommandType { get { return CommandTypes.Revenge; } }

		public int UnitID = -1;
		public bool CanRevenge = true;

		public FVisCommandRevenge() {} // Required for serialization
		/// <summary>
		/// Stores only the unit's ID, not the unit itself.
		/// </summary>
		public FVisCommandRevenge(FSimUnit simUnit, bool canRevenge)
		{
			UnitID = simUnit.ID;
			CanRevenge = canRevenge;
		}

		public override void NetWrite(FBinWriter writer)
		{
			base.NetWrite(writer);
			writer.Write(UnitID);
			writer.Write(CanRevenge);
		}

		public override void NetRead(FBinReader reader)
		{
			base.NetRead(reader);
			UnitID = reader.ReadInt();
			CanRevenge = reader.ReadBool();
		}
	}

	/// <summary>
	/// Same shape as FVisCommandRevenge, but its flag is Veil.
	/// </summary>
	public class FVisCommandVeil : FVisCommand
	{
		public override CommandTypes CommandType { get { return CommandTypes.Veil; } }

		public int UnitID = -1;
		public bool Veil = true;

		public FVisCommandVeil() {} // Required for serialization
		public FVisCommandVeil(FSimUnit simUnit, bool veil)
		{
			UnitID = simUnit.ID;
			Veil = veil;
		}

		public override void NetWrite(FBinWriter writer)
		{
			base.NetWrite(writer);
			writer.Write(UnitID);
			writer.Write(Veil);
		}

		public override void NetRead(FBinReader reader)
		{
			base.NetRead(reader);
			UnitID = reader.ReadInt();
			Veil = reader.ReadBool();
		}
	}

	/// <summary>
	/// Carries a unit ID, whether the unit is in limbo, and a tile position that defaults to
	/// FPoint2.invalid.
	/// </summary>
	public class FVisCommandLimboUnit : FVisCommand
	{
		public override CommandTypes CommandType { get { return CommandTypes.LimboUnit; } }

		public int UnitID = -1;
		public bool InLimbo = true;
		public FPoint2 TilePosition = FPoint2.invalid;

		public FVisCommandLimboUnit() {} // Required for serialization
		public FVisCommandLimboUnit(FSimUnit simUnit, bool inLimbo, FPoint2 tilePosition)
		{
			UnitID = simUnit.ID;
			InLimbo = inLimbo;
			TilePosition = tilePosition;
		}

		public override void NetWrite(FBinWriter writer)
		{
			base.NetWrite(writer);
			writer.Write(UnitID);
			writer.Write(InLimbo);
			writer.Write(TilePosition);
		}

		public override void NetRead(FBinReader reader)
		{
			base.NetRead(reader);
			UnitID = reader.ReadInt();
			InLimbo = reader.ReadBool();
			TilePosition = reader.ReadFPoint2();
		}
	}
}
