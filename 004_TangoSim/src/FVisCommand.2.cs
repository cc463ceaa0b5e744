using System;
using System.Collections.Generic;
using BXPCoreUtil;

namespace TangoSim
{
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

		public void AddTargetUnit(FSimID targetUnitID, int effectID)
		{
			// A unit already targeted is skipped entirely, keeping TargetUnitIDs and
			// TargetUnitEffectIDs the same length; a second effect ID for that unit is dropped.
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
			// The effect ID list is written as a separate list after the IDs; index i of each list
			// refers to the same target, so NetRead must read them back in this same order.
			writer.Write(TargetUnitEffectIDs);
		}

		/// <summary>
		/// Field order must mirror NetWrite exactly, since the stream carries no field names.
		/// </summary>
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

		/// <summary>
		/// -1 marks a command built by the parameterless constructor and not yet filled by NetRead.
		/// </summary>
		public int UnitID = -1;
		public bool CanRevenge = true;

		public FVisCommandRevenge() {} // Required for serialization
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
	/// Tells the display a unit entered or left limbo; TilePosition stays invalid unless the caller
	/// supplies a tile.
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
			// Read back as an FPoint2 after the bool, so this order must match NetRead.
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
