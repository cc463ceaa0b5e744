/*
 * Holds the end-of-game report: one FGameEndData per match, keyed by player ID to an
 * FGameEndPlayerData per player. The report is built in one of three ways: empty, seeded from the
 * matching start data (player names only), or filled from a game server result and its launch
 * parameters. Both classes serialize through IBinReadWrite. Each writes a version number first and
 * then every field in a fixed order, and BinRead must consume the fields in exactly that order.
 * The player dictionary is serialized through each player's own BinRead/BinWrite.
 */
using System;
using System.Collections.Generic;
using TangoSim;

/// <summary>
/// The leader board data for a single player
/// </summary>
public class FGameEndPlayerData : IBinReadWrite
{
  private const uint cCurrentBinaryVersion = 0;

  /// <summary>
  /// Per-player results. Only CardsPlayed is allocated by the default constructor. WonResources,
  /// WonParts and both info lists stay null until BinRead or a caller assigns them.
  /// </summary>
  public string PlayerName { get; set; }
  public ulong DamageDone { get; set; }
  public ulong CrystalDamageDone { get; set; }
  public Dictionary<string, int> WonResources { get; set; }
  public List<string> WonParts { get; set; }
  public Dictionary<string, int> CardsPlayed { get; set; }
  public List<CardAvailableInfo> CardsAvailableInfo { get; set; }
  public List<CardPlayedInfo> CardsPlayedInfo { get; set; }
  public string FactionPlayed { get; set; }
  public ulong HeroesKilled { get; set; }
  public int StartingCrystalHitpoints { get; set; }
  public int EndingCrystalHitpoints { get; set; }
  public OverStates OverState { get; set; }
  public string LootTable { get; set; }

  public FGameEndPlayerData()
  {
    CardsPlayed = new Dictionary<string, int>();
  }

  /// <summary>
  /// Copies only the player name from the start data. Every other statistic keeps its default until
  /// filled in later.
  /// </summary>
  public FGameEndPlayerData(FGameStartPlayerData startPlayer)
    : this()
  {
    PlayerName = startPlayer.PlayerName;
  }

  /// IBinReadWrite Methods
  public bool BinRead(FBinReader reader)
  {
    // The version is read so the stream position stays aligned with BinWrite. The fields below are
    // read the same way whatever the version is.
    uint binVersion = reader.ReadUInt();

    PlayerName = reader.ReadNullableString();
    DamageDone = reader.ReadUlong();
    CrystalDamageDone = reader.ReadUlong();
    WonResources = reader.ReadStringIntDictionary();
    WonParts = reader.ReadStringList();
    CardsPlayed = reader.ReadStringIntDictionary();
    CardsAvailableInfo = reader.ReadBinaryObjectList<CardAvailableInfo>();
    CardsPlayedInfo = reader.ReadBinaryObjectList<CardPlayedInfo>();
    FactionPlayed = reader.ReadNullableString();
    HeroesKilled = reader.ReadUlong();
    StartingCrystalHitpoints = reader.ReadInt();
    EndingCrystalHitpoints = reader.ReadInt();
    // OverState is stored as an int by BinWrite. OverStates.None is handed to the reader as the
    // fallback for this conversion.
    OverState = reader.ReadUnremappedEnumFromInt(OverStates.None);
    LootTable = reader.ReadNullableString();

    return true;
  }
  public void BinWrite(FBinWriter writer)
  {
    // The write order must stay identical to BinRead's read order. Adding or moving a field on one
    // side alone shifts every field after it.
    writer.Write(cCurrentBinaryVersion);

    writer.WriteNullableString(PlayerName);
    writer.Write(DamageDone);
    writer.Write(CrystalDamageDone);
    writer.Write(WonResources);
    writer.Write(WonParts);
    writer.Write(CardsPlayed);
    writer.WriteBinaryObjectList<CardAvailableInfo>(CardsAvailableInfo);
    writer.WriteBinaryObjectList<CardPlayedInfo>(CardsPlayedInfo);
    writer.WriteNullableString(FactionPlayed);
    writer.Write(HeroesKilled);
    writer.Write(StartingCrystalHitpoints);
    writer.Write(EndingCrystalHitpoints);
    writer.Write((int)OverState);
    writer.WriteNullableString(LootTable);
  }
};

/// <summary>
/// The end game data returned from the user
/// </summary>
public class FGameEndData : IBinReadWrite
{
  private const uint cCurrentBinaryVersion = 0;

  public Guid GameStateID { get; set; }
  public uint GameTimeInSeconds { get; set; }
  public TangoMeta.eStatsGameType StatsGameType { get; set; }
  public string MapName { get; set; }
  public int LevelDBID { get; set; }

  public string CampaignName { get; set; }
  public string ChallengeName { get; set; }

  public string LevelName { get; set; }
  public string Difficulty { get; set; }

  public bool AIGame { get; set; }
  public bool PracticeGame { get; set; }

  /// <summary>
  /// Keyed by player ID. The server constructor uses GameServerResultPlayer.ID, and the start-data
  /// constructor reuses the start data's keys.
  /// </summary>
  public Dictionary<int, FGameEndPlayerData> Players { get; set; }

  public FGameEndData()
  {
    Players = new Dictionary<int, FGameEndPlayerData>();
  }

  /// <summary>
  /// Creates one empty end-player per start-player under the same key, carrying over the game GUID.
  /// Players is sized up front to the start player count.
  /// </summary>
  public FGameEndData(FGameStartData gameStartData)
  {
    GameStateID = gameStartData.GameStateID;
    Players = new Dictionary<int, FGameEndPlayerData>(gameStartData.Players.Count);
    foreach (KeyValuePair<int, FGameStartPlayerData> pair in gameStartData.Players)
    {
      Players.Add(pair.Key, new FGameEndPlayerData(pair.Value));
    }
  }

  // Create our end game data from what we know about the server
  public FGameEndData(SoldeRexerverParameters gameServerParameters, GameServerResult gameServerResult)
  {
    // For each player create a stats player
    GameStateID = gameServerResult.GameGuid;

    // MapName comes from the server result, while LevelName is taken from the parameters' MapName
    // field, so the two can differ.
    MapName = gameServerResult.MapName;
    LevelName = gameServerParameters.MapName;
    Difficulty = gameServerParameters.Difficulty;
    Players = new Dictionary<int, FGameEndPlayerData>();


    foreach (GameServerResultPlayer serverPlayer in gameServerResult.Players)
    {
      // Each result player is matched to a launch client by its Guid.
      GameServerClient reportingPlayer = gameServerParameters.Clients[serverPlayer.Guid];

      FSimFaction faction = FSimFactionManager.GetFactionByDBID(serverPlayer.Deck.FactionID);
      // Stays null when no faction matches the deck's FactionID, and a null FactionPlayed is
      // written as a nullable string.
      string factionName = null;
      if (null != faction)
      {
        factionName = faction.Name;
      }

      FGameEndPlayerData data = new FGameEndPlayerData();
      data.PlayerName = serverPlayer.Name;
      data.DamageDone = serverPlayer.DamageDone;
      data.CrystalDamageDone = serverPlayer.CrystalDamageDone;
      // Card IDs from the server are turned into a name-to-count map through FSimProtoCardManager.
      data.CardsPlayed = FSimProtoCardManager.ToNames(serverPlayer.CardsPlayed);
      data.CardsAvailableInfo = serverPlayer.CardsAvailableInfo;
      data.CardsPlayedInfo = serverPlayer.CardsPlayedInfo;
      data.FactionPlayed = factionName;
      data.HeroesKilled = serverPlayer.HeroesKilled;

      // Only Won and Lost map to a real state. Any other outcome records OverStates.None, the same
      // value BinRead falls back to.
      switch (serverPlayer.Outcome)
      {
        case FSimPlayer.GameResults.Won:
          data.OverState = OverStates.Win;
          break;
        case FSimPlayer.GameResults.Lost:
          data.OverState = OverStates.LoseDefeat;
          break;
        default:
          data.OverState = OverStates.None;
          break;
      }

      // Dictionary.Add throws if two result players share an ID, so IDs must be unique within a
      // result.
      Players.Add(serverPlayer.ID, data);
    }
  }

  /// <summary>
  /// Returns null both when Players is null and when no player has that ID, so callers must
  /// null-check the result.
  /// </summary>
  public FGameEndPlayerData GetPlayer(int id)
  {
    FGameEndPlayerData player = null;
    if (null != Players)
    {
      Players.TryGetValue(id, out player);
    }
    return player;
  }

  /// IBinReadWrite Methods
  public bool BinRead(FBinReader reader)
  {
    uint binVersion = reader.ReadUInt();

    GameStateID = reader.ReadGuid();
    GameTimeInSeconds = reader.ReadUInt();
    // The game type is stored as an int, and eStatsGameType.cNone is given as the fallback for the
    // conversion.
    StatsGameType = reader.ReadUnremappedEnumFromInt(TangoMeta.eStatsGameType.cNone);
    MapName = reader.ReadNullableString();
    LevelDBID = reader.ReadInt();
    CampaignName = reader.ReadNullableString();
    ChallengeName = reader.ReadNullableString();
    LevelName = reader.ReadNullableString();
    Difficulty = reader.ReadNullableString();
    AIGame = reader.ReadBool();
    PracticeGame = reader.ReadBool();
    // Each player record is read through FGameEndPlayerData.BinRead, so a change to the player
    // format also changes this stream.
    Players = reader.ReadIntBinaryObjectDictionary<FGameEndPlayerData>();

    return true;
  }

  public void BinWrite(FBinWriter writer)
  {
    writer.Write(cCurrentBinaryVersion);

    writer.Write(GameStateID);
    writer.Write(GameTimeInSeconds);
    writer.Write((int)StatsGameType);
    writer.WriteNullableString(MapName);
    writer.Write(LevelDBID);
    writer.WriteNullableString(CampaignName);
    writer.WriteNullableString(ChallengeName);
    writer.WriteNullableString(LevelName);
    writer.WriteNullableString(Difficulty);
    writer.Write(AIGame);
    writer.Write(PracticeGame);
    writer.WriteIntBinaryObjectDictionary<FGameEndPlayerData>(Players);
  }

};
