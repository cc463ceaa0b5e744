/*
 * Carries a unit cheat as a network command: a target unit with action points, hitpoints and a
 * destroy flag. It serializes and sync-logs those fields in one fixed order, and executing it
 * always reports success without changing the world.
 */
namespace TangoSim
{
  public class FSimCommandCheatUnit : FSimCommandCheat
  {
    public override CommandTypes CommandType { get { return CommandTypes.CheatUnit; } }

    /// <summary>
    /// Defaults to -1 when the parameterless constructor is used before reading from the network.
    /// </summary>
    public int  UnitID = -1;
    public int  ActionPoints;
    public int  Hitpoints;
    public bool Destroy;

    public FSimCommandCheatUnit()
    {
    }
    public FSimCommandCheatUnit(int unitID)
    {
      UnitID = unitID;
    }

    protected override void NetWriteInternal(FBinWriter writer)
    {
      base.NetWriteInternal(writer);
      writer.Write(UnitID);
      writer.Write(ActionPoints);
      writer.Write(Hitpoints);
      writer.Write(Destroy);
    }
    /// <summary>
    /// Mirrors the write order: UnitID, ActionPoints, Hitpoints, Destroy. Any change must be made
    /// on both sides.
    /// </summary>
    protected override void NetReadInternal(FBinReader reader)
    {
      base.NetReadInternal(reader);

      UnitID = reader.ReadInt();
      ActionPoints = reader.ReadInt();
      Hitpoints = reader.ReadInt();
      Destroy = reader.ReadBool();
    }

    public override bool InternalExecute(FSimWorld simWorld)
    {
      return true;
    }

    public override void Sync(FSimSync sync)
    {
      base.Sync(sync);
      sync.Log("UnitID", UnitID);
      sync.Log("ActionPoints", ActionPoints);
      sync.Log("Hitpoints", Hitpoints);
      sync.Log("Destroy", Destroy);
    }
  }
}
