/*
 * Asks the world to discard one card for one player. The player and card IDs are serialized and
 * sync-logged. On execution the command is counted against the player, and then the world's
 * Discard result decides success.
 */
namespace TangoSim
{
  public class FSimCommandDiscard : FSimCommand
  {
    public override CommandTypes CommandType { get { return CommandTypes.Discard; } }

    /// <summary>
    /// Both IDs default to -1 until set by the constructor or read from the network.
    /// </summary>
    public int               PlayerID = -1;
    public int               CardID   = -1;

    public FSimCommandDiscard()
    {
    }
    public FSimCommandDiscard(int playerID, int cardID)
    {
      PlayerID = playerID;
      CardID   = cardID;
    }

    protected override void NetWriteInternal(FBinWriter writer)
    {
      base.NetWriteInternal(writer);
      writer.Write(PlayerID);
      writer.Write(CardID);
    }
    protected override void NetReadInternal(FBinReader reader)
    {
      base.NetReadInternal(reader);

      PlayerID = reader.ReadInt();
      CardID   = reader.ReadInt();
    }

    public override bool InternalExecute(FSimWorld simWorld)
    {
      // An unknown player fails the command before anything is counted.
      FSimPlayer simPlayer = simWorld.GetPlayer(PlayerID);
      if (simPlayer == null) { return false; }
      // The command is counted as soon as the player is found, even if the discard below fails.
      ++simPlayer.NumberCommands;

      return simWorld.Discard(PlayerID, CardID);
    }

    public override void Sync(FSimSync sync)
    {
      base.Sync(sync);
      sync.Log("PlayerID", PlayerID);
      sync.Log("CardID", CardID);
    }
  }
}
