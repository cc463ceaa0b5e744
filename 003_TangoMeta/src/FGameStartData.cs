using System;
using System.Collections.Generic;

using TangoSim;
using BXPCoreUtil;
using System.Runtime.Serialization;
using TangoMeta;


/// <summary>
/// Data that describes what game is to be played and with what players.
/// </summary>
[SaveVersion(0)]
[DataContract]
public class FGameStartPlayerData
{
    /// <summary>
    /// Account Name.
    /// </summary>
    [DataMember]
    public string PlayerName;

    /// <summary>
    /// Is this data for the local player.
    /// </summary>
    public bool LocalPlayer;

    /// <summary>
    /// Starting faction (-1 is random).
    /// </summary>
    [DataMember]
    public int FactionID = -1;

    /// <summary>
    /// Index into DecksMGR for this player's deck list.
    /// </summary>
    [DataMember]
    public string DeckName = "";

    /// <summary>
    /// Save the data to the savegame.
    /// </summary>
    /// <param name="writer"></param>
    public void Save(FBinWriter writer)
    {
        // Chunk names must match the ones Load checks, otherwise Load throws
        // FSavegameLoadException.
        writer.BeginChunk("FGameStartPlayerData");

        writer.Write       (this.PlayerName);
        // LocalPlayer is saved here although it is not a DataMember, so it survives savegames but
        // not contract serialization.
        writer.Write       (this.LocalPlayer);
        writer.Write       (this.FactionID);
        writer.Write       (this.DeckName);

        writer.EndChunk("FGameStartPlayerData");
    }

    /// <summary>
    /// Load the data from a savegame.
    /// </summary>
    /// <param name="reader"></param>
    public void Load(FBinReader reader)
    {
        // A missing or mismatched chunk header aborts the whole savegame load with an exception.
        if(!reader.BeginChunk("FGameStartPlayerData", true))
        {
            throw new FSavegameLoadException();
        }

        // Fields are read in exactly the order Save writes them.
        this.PlayerName           = reader.ReadString();
        this.LocalPlayer          = reader.ReadBool();
        this.FactionID            = reader.ReadInt();
        this.DeckName             = reader.ReadString();

        if (!reader.EndChunk("FGameStartPlayerData", true))
        {
            throw new FSavegameLoadException();
        }
    }
}

/// <summary>
/// Data that describes what game is to be played and with what players.
/// </summary>
[SaveVersion(1)]
[DataContract]
public class FGameStartData
{
    /// <summary>
    /// Minimum save version that holds the player randomization data.
    /// </summary>
    public const int cMinVersionForPlayerRandomization = 1;

    /// <summary>
    /// Unique id for that game save. Currently implemented for online matches only.
    /// </summary>
    [DataMember]
    public Guid GameStateID { get; set; }

    /// <summary>
    /// Name of a campaign, used to open the right campaign menu.
    /// </summary>
    [DataMember]
    public string CampaignName { get; set; }

    /// <summary>
    /// Name of the xml that describes the map and mechs that are to be loaded.
    /// </summary>
    [DataMember]
    public string MapFilename { get; set; }

    /// <summary>
    /// The type of game mode, for both main menu navigation and game logic.
    /// </summary>
    [DataMember]
    public MultiplayerMode MultiplayerMode { get; set; }

    /// <summary>
    /// The type of game with respect to the front-end. Does not differentiate between client and server.
    /// </summary>
    [DataMember]
    public GameModes GameMode { get; set; }

    /// <summary>
    /// Difficulty of the mission with respec to player rewards.
    /// </summary>
    [DataMember]
    public GameDifficulties GameDifficulty { get; set; }

    /// <summary>
    /// AI difficulty modifier [0.5, 2.0] where 1.0 is normal.
    /// </summary>
    [DataMember]
    public Fix64 DifficultyModifier { get; set; }

    /// <summary>
    /// The type of game about to be played (happens prior to FGameState.GameType).
    /// </summary>
    [DataMember]
    public GameTypes GameType { get; set; }

    /// <summary>
    /// The index of the chosen challenge (right into FMetaProtoLevel.ChallengeLevels).
    /// </summary>
    [DataMember]
    public int ChallengeIndex { get; set; }

    /// <summary>
    /// The index that should be used when selecting a challenge for this level for this player.
    /// </summary>
    [DataMember]
    public int ChallengeIndexDefault { get; set; }
    
    /// <summary>
    /// The minimum allowable challenge index. Must build check against FMetaProtoLevel.MaxChallengeIndexAvailable. 
    /// </summary>
    [DataMember]
    public int ChallengeIndexMin { get; set; }

    /// <summary>
    /// The mMaximum allowable challenge index. Used for opponent of local player. 
    /// </summary>
    [DataMember]
    public int ChallengeIndexMax { get; set; }

    /// <summary>
    /// The level of the dropship to use.
    /// </summary>
    [DataMember]
    public int ChallengeDropshipLevel { get; set; }

    /// <summary>
    /// Should we track the game record or not. Usually, we track it. Practice might not.
    /// </summary>
    [DataMember]
    public bool TrackGameRecord { get; set; }
    
    /// <summary>
    /// Information about the players in the match, key is FSimPlayer::ID.
    /// </summary>
    [DataMember]
    public Dictionary<int, FGameStartPlayerData> Players = new Dictionary<int, FGameStartPlayerData>();

    /// <summary>
    /// List of the player FSimPlayer::IDs that should be randomized.
    /// </summary>
    public List<int> PlayersToRandomize = new List<int>();

    /// <summary>
    /// Random seed -- used if randomizing anything. -1 means none.
    /// </summary>
    public int Seed = -1;

    /// <summary>
    /// Constructor.
    /// </summary>
    public FGameStartData()
    {
        // Defaults: normal difficulty, modifier 1.0 and record tracking on; the practice factory
        // turns tracking off afterwards.
        GameDifficulty = GameDifficulties.Normal;
        DifficultyModifier = Fix64.One;
        TrackGameRecord = true;
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="campaignname"></param>
    /// <param name="filename"></param>
    /// <param name="mode"></param>
    /// <param name="difficulty"></param>
    public FGameStartData(string campaignname, string filename, GameModes mode, GameDifficulties difficulty = GameDifficulties.Normal)
        : this()
    {
        this.CampaignName = campaignname;
        this.MapFilename = filename;
        this.GameMode = mode;
        this.GameDifficulty = difficulty;
        this.DifficultyModifier = Fix64.One;
        this.TrackGameRecord = true;
    }

    /// <summary>
    /// If set, this ref indicates the user selected a savegame to load. GameMode and GameType are not yet set accurately.
    /// </summary>
    public FBinReader SavegameReader = null;

    /// <summary>
    /// True if this is associated with a savegame.
    /// </summary>
    public bool IsSavegame
    {
        get
        {
            return (SavegameReader != null);
        }
    }

    /// <summary>
    /// Is this an online match? using GameMode for the build permissive.
    /// </summary>
    /// <returns></returns>
    public bool GetIsMultiplayer()
    {
        return (this.GameMode == GameModes.Multiplayer);
    }

    /// <summary>
    /// Creating a generic single player start data. This will not be sufficient for campaigns
    /// due to the lack of challenge level information and player selection for reward cards.
    /// </summary>
    /// <param name="campaignname"></param>
    /// <param name="filename"></param>
    /// <returns></returns>
    public static FGameStartData CreateGenericStartData(string campaignname, string filename, GameModes mode, GameDifficulties difficulty = GameDifficulties.Normal)
    {
        var startData = new FGameStartData(campaignname, filename, mode, difficulty);
        startData.DifficultyModifier = Fix64.One;
        
        // Local Player
        var player = new FGameStartPlayerData();

        // The local player is always put under key 1 in both generic factories.
        startData.Players[1] = player;

        return startData;
    }

    /// <summary>
    /// Creating a generic single player practice start data. This will not be sufficient for campaigns
    /// due to the lack of challenge level information and player selection for reward cards.
    /// </summary>
    /// <param name="filename"></param>
    /// <returns></returns>
    public static FGameStartData CreateGenericStartDataPractice(string filename, GameModes mode)
    {
        // Practice data has no campaign name and does not track the game record.
        var startData = new FGameStartData(null, filename, mode);

        // Local Player
        var player = new FGameStartPlayerData();

        startData.Players[1] = player;
        startData.TrackGameRecord = false;

        return startData;
    }

    /// <summary>
    /// Set the list of player unique ids to randomize in GameScene pregame.
    /// </summary>
    /// <param name="playerIDs"></param>
    public void SetPlayersToRandomize(int[] playerIDs)
    {
        // The list is always replaced, so a null input clears any earlier selection.
        PlayersToRandomize = new List<int>();

        if (playerIDs != null)
        {
            int count = playerIDs.Length;
            for (int i = 0; i < count; ++i)
            {
                int playerID = playerIDs[i];

                // Duplicates and ids with no entry in Players are dropped, so every listed id has
                // start data to move.
                if(!PlayersToRandomize.Contains(playerID) && Players.ContainsKey(playerID)) // second test not needed at this time.
                {
                    PlayersToRandomize.Add(playerID);
                }
            }
        }
    }

    /// <summary>
    /// Randomize the players that are in the starting list.
    /// </summary>
    public void RandomizePlayers()
    {
        // Fewer than two ids leaves nothing to swap, so Players is left untouched.
        if (PlayersToRandomize != null && PlayersToRandomize.Count > 1)
        {
            // A seed of 0 or more gives the same shuffle on every machine sharing it; -1 uses the
            // shared generic generator and is not reproducible.
            FRandom random = (Seed >= 0) ? new FRandom(Seed) : FRandom.Generic;

            List<int> originalOrder = PlayersToRandomize;
            List<int> shuffledOrder = new List<int>(PlayersToRandomize);
            shuffledOrder.Shuffle(random);

            // this pass-through is not efficient, but it's identical on all machines which is important when the seed is sync'd up.

            Dictionary<int, int> playerIDmap = new Dictionary<int, int>();

            for (int i = 0; i < PlayersToRandomize.Count; ++i)
            {
                // Maps each original id to the id at the same shuffled position; for ids [1,2]
                // shuffled to [2,1], player 1's data moves to key 2 and player 2's to key 1.
                playerIDmap.Add(originalOrder[i], shuffledOrder[i]);
            }

            // 2nd check to remap the startdata
            Dictionary<int, FGameStartPlayerData> newPlayers = new Dictionary<int, FGameStartPlayerData>();

            // A new dictionary is built because changing keys while iterating Players would throw;
            // ids not in the map keep their key.
            foreach (KeyValuePair<int, FGameStartPlayerData> kvp in Players)
            {
                int playerID = -1;

                if(playerIDmap.TryGetValue(kvp.Key, out playerID))
                {
                    newPlayers.Add(playerID, kvp.Value);
                }
                else
                {
                    newPlayers.Add(kvp.Key, kvp.Value);
                }
            }

            Players = newPlayers;
        }
    }

    /// <summary>
    /// Get the challenge index by the player meta data and level challenge limits.
    /// </summary>
    /// <param name="playerMeta"></param>
    protected void CalculateChallengeIndex(FPlayerMeta playerMeta)
    {
        // Returns immediately, so ChallengeIndex is left as it was.
        return;
    }

    /// <summary>
    /// Retrieve the player data by unique player id.
    /// </summary>
    /// <param name="playerID"></param>
    /// <returns></returns>
    public FGameStartPlayerData GetData(int playerID)
    {
        // Goes through the Get helper rather than the indexer on a missing id.
        return Players.Get(playerID);
    }

    /// <summary>
    /// Save the object to the savegame.
    /// </summary>
    /// <param name="writer"></param>
    public void Save(FBinWriter writer)
    {
        writer.BeginChunk("FGameStartData");
        
        writer.Write        (CampaignName);
        writer.Write        (MapFilename);
        // The count comes first so Load knows how many id and player pairs follow.
        writer.Write        (Players.Count);
        foreach(KeyValuePair<int, FGameStartPlayerData> playerInfo in Players)
        {
            writer.Write    (playerInfo.Key);   // uid
            playerInfo.Value.Save(writer);
        }

        // v1
        writer.Write        (PlayersToRandomize);
        writer.Write        (Seed);
        // GameGUID is written as a string and is separate from the GameStateID Guid, which this
        // save does not hold.
        writer.Write        (GameGUID);

        // v2
        writer.Write        (DifficultyModifier);
        writer.Write        (ChallengeIndex);
        writer.Write        (ChallengeIndexMin);
        writer.Write        (ChallengeIndexMax);
        writer.Write        (ChallengeDropshipLevel);
        writer.Write        (TrackGameRecord);

        writer.EndChunk("FGameStartData");
    }

    public String GameGUID;

    /// <summary>
    /// Force a skip of the pregame sequence (used by tutorial 1).
    /// </summary>
    public bool SkipPregame;

    /// <summary>
    /// Load the object from a savegame.
    /// </summary>
    /// <param name="reader"></param>
    public void Load(FBinReader reader)
    {
        if (!reader.BeginChunk("FGameStartData", true))
        {
            throw new FSavegameLoadException();
        }

        CampaignName            = reader.ReadString();
        MapFilename             = reader.ReadString();

        // Entries are merged into the existing Players dictionary by id; ids already present and
        // not in the file stay.
        int numPlayersInFile    = reader.ReadInt();
        for (int i = 0; i < numPlayersInFile; ++i)
        {
            int uid                     = reader.ReadInt();
            FGameStartPlayerData data   = new FGameStartPlayerData();
            data.Load                   (reader);

            Players[uid] = data;
        }

        // Reads must stay in lockstep with Save; a field added there needs the matching read here
        // at the same position.
        PlayersToRandomize      = reader.ReadIntList(false);
        Seed                    = reader.ReadInt();
        GameGUID                = reader.ReadString();

        DifficultyModifier      = reader.ReadFix64();
        ChallengeIndex          = reader.ReadInt();
        ChallengeIndexMin       = reader.ReadInt();
        ChallengeIndexMax       = reader.ReadInt();
        ChallengeDropshipLevel  = reader.ReadInt();
        TrackGameRecord         = reader.ReadBool();

        if (!reader.EndChunk("FGameStartData", true))
        {
            throw new FSavegameLoadException();
        }
    }
}
