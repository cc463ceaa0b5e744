/*
 * Casts a spell named by gear and spell name from one unit, at a target unit ID and a position.
 * These values are serialized, logged for sync and shown in ToString. Execution counts the command
 * against the unit's owning player and then hands the cast to DoSpellWithPay, whose result is the
 * command's result.
 */
using System;

namespace TangoSim
{
  public class FSimCommandUnitSpell : FSimCommand
  {
    public override CommandTypes CommandType { get { return CommandTypes.UnitSpell; } }

    /// <summary>
    /// Unit and target IDs default to -1, and the two names default to empty.
    /// </summary>
    public int      UnitID         = -1;
    public string   GearName       = "";
    public string   SpellName      = "";
    public int      TargetUnitID   = -1;
    /// <summary>
    /// Sent alongside TargetUnitID, and both are always passed on to the cast.
    /// </summary>
    public FPoint2  TargetPosition;

    public FSimCommandUnitSpell()
    {
    }
    public FSimCommandUnitSpell(int unitID, string gearName, string spellName, int targetUnitID, FPoint2 targetPosition)
    {
      UnitID = unitID;
      GearName = gearName;
      SpellName = spellName;
      TargetUnitID = targetUnitID;
      TargetPosition = targetPosition;
    }

    protected override void NetWriteInternal(FBinWriter writer)
    {
      base.NetWriteInternal(writer);
      writer.Write(UnitID);
      writer.Write(GearName);
      writer.Write(SpellName);
      writer.Write(TargetUnitID);
      writer.Write(TargetPosition);
    }
    /// <summary>
    /// Reads in the same order as the write: UnitID, GearName, SpellName, TargetUnitID,
    /// TargetPosition.
    /// </summary>
    protected override void NetReadInternal(FBinReader reader)
    {
      base.NetReadInternal(reader);
      UnitID = reader.ReadInt();
      GearName = reader.ReadString();
      SpellName = reader.ReadString();
      TargetUnitID = reader.ReadInt();
      TargetPosition = reader.ReadFPoint2();
    }

    public override bool InternalExecute(FSimWorld simWorld)
    {
      FSimUnit simUnit = simWorld.GetUnitByID(UnitID);
      // The unit must exist and must have a player, because the command count is kept on that
      // player.
      if (simUnit == null || simUnit.Player == null) { return false; }
      // Counted before the cast, so a failed cast still counts as a command.
      ++simUnit.Player.NumberCommands;

      // The two bool arguments are passed as false and true, and their meaning is defined in
      // DoSpellWithPay.
      bool found = simUnit.DoSpellWithPay(GearName, SpellName, TargetUnitID, TargetPosition, false, true);
      if (!found) { return false; }

      // Only reached when found is true, so this returns true.
      return found;
    }

    public override String ToString()
    {
      // Lists every payload field, with the target position formatted by its own ToString.
      return base.ToString() + ", UnitID=" + UnitID + ", Gear=" + GearName + ", Spell=" + SpellName + ", TargetUnitID=" + TargetUnitID + ", TargetPos=" + TargetPosition;
    }

    public override void Sync(FSimSync sync)
    {
      base.Sync(sync);
      sync.Log("UnitID", UnitID);
      sync.Log("GearName", GearName);
      sync.Log("SpellName", SpellName);
      sync.Log("TargetUnitID", TargetUnitID);
      sync.Log("TargetPosition", TargetPosition);
    }
  }
}
