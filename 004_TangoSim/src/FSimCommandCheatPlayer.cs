/*
 * Carries a player cheat as a network command: a target player plus mana, a draw count, a card to
 * add, a forced win or loss and a trigger name. The fields are serialized in a fixed order and
 * logged for sync checking, but executing the command does not touch the world.
 */
namespace TangoSim
{
  public class FSimCommandCheatPlayer : FSimCommandCheat
  {
    public override CommandTypes CommandType { get { return CommandTypes.CheatPlayer; } }

    /// <summary>
    /// True when either WinGame or LoseGame is set, even if both are set at once.
    /// </summary>
    public bool EndsGame { get { return WinGame || LoseGame; } }

    /// <summary>
    /// Defaults to -1 until set, either through the constructor or by reading from the network.
    /// </summary>
    public int     PlayerID = -1;
    public int     Mana;
    public int     DrawCards;
    public string  AddCardToHand = "";
    public bool    WinGame;
    public bool    LoseGame;
    public string  ForceTrigger = "";

    public FSimCommandCheatPlayer()
    {
    }
    public FSimCommandCheatPlayer(int playerID)
    {
      PlayerID = playerID;
    }

    protected override void NetWriteInternal(FBinWriter writer)
    {
      base.NetWriteInternal(writer);
      writer.Write(PlayerID);
      writer.Write(Mana);
      writer.Write(DrawCards);
      writer.Write(AddCardToHand);
      writer.Write(WinGame);
      writer.Write(LoseGame);
      writer.Write(ForceTrigger);
    }
    /// <summary>
    /// Reads the fields in exactly the order NetWriteInternal writes them, after the base fields.
    /// If one side is reordered, every later value is decoded into the wrong field.
    /// </summary>
    protected override void NetReadInternal(FBinReader reader)
    {
      base.NetReadInternal(reader);

      PlayerID        = reader.ReadInt();
      Mana            = reader.ReadInt();
      DrawCards       = reader.ReadInt();
      AddCardToHand   = reader.ReadString();
      WinGame         = reader.ReadBool();
      LoseGame        = reader.ReadBool();
      ForceTrigger    = reader.ReadString();
    }

    /// <summary>
    /// Reports success without changing the world, so none of the cheat fields has any effect here.
    /// </summary>
    public override bool InternalExecute(FSimWorld simWorld)
    {
      return true;
    }

    /// <summary>
    /// Logs every serialized field after the base fields, so both peers compare the same values.
    /// </summary>
    public override void Sync(FSimSync sync)
    {
      base.Sync(sync);
      sync.Log("PlayerID",      PlayerID);
      sync.Log("Mana",          Mana);
      sync.Log("DrawCards",     DrawCards);
      sync.Log("AddCardToHand", AddCardToHand);
      sync.Log("WinGame",       WinGame);
      sync.Log("LoseGame",      LoseGame);
      sync.Log("ForceTrigger",  ForceTrigger);
    }
  }
}
