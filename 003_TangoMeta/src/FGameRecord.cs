using BXPCoreUtil;
using System;
using System.Collections.Generic;
using System.Xml;
using TangoSim;

/// <summary>
/// Record data for a player in a game.
/// </summary>
public class FGameRecordPlayer : IBinReadWrite
{
    private const uint cCurrentBinaryVersion = 0;

    /// <summary>
    /// The player name.
    /// </summary>
    public String Name { get; set; }
    /// <summary>
    /// The alliance.
    /// </summary>
    public TangoSim.FSimPlayer.Alliances Alliance { get; set; }
    /// <summary>
    /// The player type.
    /// </summary>
    public FSimPlayer.Types PlayerType { get; set; }
    /// <summary>
    /// The elapsed game time.
    /// </summary>
    public Fix64 MyGameTime { get; set; }
    /// <summary>
    /// The max turn time.
    /// </summary>
    public Fix64 MyTurnTime { get; set; }
    /// <summary>
    /// The max wait time.
    /// </summary>
    public Fix64 MyWaitTime { get; set; }
    /// <summary>
    /// The total victory points.
    /// </summary>
    public int MyVictoryPoints { get; set; }
    /// <summary>
    /// Damage taken to armor.
    /// </summary>
    public float ArmorDamageTaken { get; set; }
    /// <summary>
    /// Damage taken to unit (in hull hits).
    /// </summary>
    public float DamageTaken { get; set; }
    /// <summary>
    /// Number of cards played.
    /// </summary>
    public int CardsPlayed { get; set; }
    /// <summary>
    /// Number of powers played.
    /// </summary>
    public int PowersPlayed { get; set; }

    /// <summary>
    /// Constructor.
    /// </summary>
    public FGameRecordPlayer()
    {
        // Defaults double as the fallback values for LoadXml, so an attribute missing from the xml
        // keeps these values.
        this.Name = "";
        this.Alliance = FSimPlayer.Alliances.None;
        this.PlayerType = FSimPlayer.Types.None;
        this.MyGameTime = Fix64.Zero;
        this.MyTurnTime = Fix64.Zero;
        this.MyWaitTime = Fix64.Zero;
        this.MyVictoryPoints = 0;
        this.ArmorDamageTaken = 0;
        this.DamageTaken = 0;
        this.CardsPlayed = 0;
        this.PowersPlayed = 0;
    }

    /// <summary>
    /// Save to xml.
    /// </summary>
    /// <param name="root">Root xml element to add to.</param>
    public void SaveXml(XmlElement root)
    {
        XmlElement node = root.AddChild("Player");

        node.AddAttribute("Name", Name);
        // Enums are written by name in xml, unlike the binary form, so renaming an enum member
        // breaks loading of saved xml while renumbering does not.
        node.AddAttribute("Alliance", Alliance.ToString());
        node.AddAttribute("PlayerType", PlayerType.ToString());
        node.AddAttribute("MyGameTime", MyGameTime);
        node.AddAttribute("MyTurnTime", MyTurnTime);
        node.AddAttribute("MyWaitTime", MyWaitTime);
        node.AddAttribute("MyVictoryPoints", MyVictoryPoints);
        node.AddAttribute("ArmorDamageTaken", ArmorDamageTaken);
        node.AddAttribute("DamageTaken", DamageTaken);
        node.AddAttribute("CardsPlayed", CardsPlayed);
        node.AddAttribute("PowersPlayed", PowersPlayed);
    }

    /// <summary>
    /// Load from xml element.
    /// </summary>
    /// <param name="root"></param>
    /// <returns>True if successful; otherwise, False.</returns>
    public bool LoadXml(XmlElement root)
    {
        // Each GetAttrib passes the current value as the default, so absent attributes leave the
        // field unchanged instead of zeroing it.
        Name = root.GetAttrib("Name", this.Name);

        // An empty or unparsable alliance string leaves Alliance at its prior value rather than
        // failing the load.
        String lsAttrib = root.GetAttrib("Alliance", "");
        if (!String.IsNullOrEmpty(lsAttrib))
        {
            FSimPlayer.Alliances lAlliance = FSimPlayer.Alliances.None;
            if (FEnum.TryParse(lsAttrib, out lAlliance))
            {
                Alliance = lAlliance;
            }
        }

        lsAttrib = root.GetAttrib("PlayerType", "");
        if (lsAttrib.Valid())
        {
            FSimPlayer.Types ptype = FSimPlayer.Types.None;
            if (FEnum.TryParse(lsAttrib, out ptype))
            {
                PlayerType = ptype;
            }
        }

        MyGameTime = root.GetAttrib("MyGameTime", MyGameTime);
        MyTurnTime = root.GetAttrib("MyTurnTime", MyTurnTime);
        MyWaitTime = root.GetAttrib("MyWaitTime", MyWaitTime);
        MyVictoryPoints = root.GetAttrib("MyVictoryPoints", MyVictoryPoints);
        ArmorDamageTaken = root.GetAttrib("ArmorDamageTaken", ArmorDamageTaken);
        DamageTaken = root.GetAttrib("DamageTaken", DamageTaken);
        CardsPlayed = root.GetAttrib("CardsPlayed", CardsPlayed);
        PowersPlayed = root.GetAttrib("PowersPlayed", PowersPlayed);
        // Always succeeds; malformed attributes fall back to defaults rather than rejecting the
        // player.
        return true;
    }

    /// <summary>
    /// Read from binary stream.
    /// </summary>
    /// <param name="reader">Binary stream reader.</param>
    /// <returns>True if successful; otherwise, False.</returns>
    public bool BinRead(FBinReader reader)
    {
        // The version word is read and discarded, so any change to the field order below must be
        // matched by a version check here before older data can still be read.
        reader.ReadUInt();                                          // version

        // Fields are read in exactly the order BinWrite writes them; reordering either side shifts
        // every later field and corrupts the record.
        Name = reader.ReadNullableString();                                 // string
        // Enums travel as raw ints, so renumbering Alliances or Types changes the meaning of
        // already stored records.
        Alliance = reader.ReadUnremappedEnumFromInt(TangoSim.FSimPlayer.Alliances.None);   // int
        PlayerType = reader.ReadUnremappedEnumFromInt(FSimPlayer.Types.None);              // enum
        MyGameTime = reader.ReadFix64();
        MyTurnTime = reader.ReadFix64();
        MyWaitTime = reader.ReadFix64();
        MyVictoryPoints = reader.ReadInt();
        ArmorDamageTaken = reader.ReadFloat();
        DamageTaken = reader.ReadFloat();
        CardsPlayed = reader.ReadInt();
        PowersPlayed = reader.ReadInt();

        return true;
    }

    /// <summary>
    /// Write to binary stream.
    /// </summary>
    /// <param name="writer">Binary stream writer.</param>
    public void BinWrite(FBinWriter writer)
    {
        // The version is written first so a reader can always consume it before the fields, even
        // though the reader ignores its value today.
        writer.Write(cCurrentBinaryVersion);

        writer.WriteNullableString(Name);                               // string
        writer.Write((Int32)Alliance);                                  // int
        writer.Write((Int32)PlayerType);                                // enum
        writer.Write(MyGameTime);
        writer.Write(MyTurnTime);
        writer.Write(MyWaitTime);
        writer.Write(MyVictoryPoints);
        writer.Write(ArmorDamageTaken);
        writer.Write(DamageTaken);
        writer.Write(CardsPlayed);
        writer.Write(PowersPlayed);
    }
}

/// <summary>
/// Record data for a game.
/// </summary>
public class FGameRecord : IBinReadWrite
{
    private const uint cCurrentBinaryVersion = 0;

    /// <summary>
    /// The result of the game.
    /// </summary>
    public enum Results
    {
        /// <summary>
        /// No result.
        /// </summary>
        None,
        /// <summary>
        /// A win.
        /// </summary>
        Win,
        /// <summary>
        /// A loss.
        /// </summary>
        Loss,
        /// <summary>
        /// Unfinished game.
        /// </summary>
        Unfinished
    };

    /// <summary>
    /// Unique id for that game save. Currently implemented for online matches only.
    /// </summary>
    public Guid GameStateID { get; set; }                                   // uid

    /// <summary>
    /// Player records.
    /// </summary>
    public List<FGameRecordPlayer> Players
    {
        get { return mPlayers; }
    }

    /// <summary>
    /// The game result.
    /// </summary>
    public Results Result { get; set; }                                     // int

    /// <summary>
    /// The total number of rounds played.
    /// </summary>
    public int Rounds { get; set; }                                         // int

    /// <summary>
    /// The level of the map with full name.
    /// </summary>
    public String Level { get; set; }                                      // string

    /// <summary>
    /// The total game time.
    /// </summary>
    public Fix64 TotalGameTime { get; set; }
    
    /// <summary>
    /// Constructor.
    /// </summary>
    public FGameRecord()
    {
    }

    /// <summary>
    /// Save to xml.
    /// </summary>
    /// <param name="root">Root xml element to add to.</param>
    public void SaveXml(XmlElement root)
    {
        // Player children are written before the record attributes; LoadXml finds players by
        // element name, so the order does not matter on load.
        XmlElement node = root.AddChild("GameRecord");

        for (int i = 0; i < mPlayers.Count; ++i)
        {
            mPlayers[i].SaveXml(node);
        }

        // A null Level is saved as an empty string.
        node.AddAttribute("Level", Level ?? "");
        node.AddAttribute("Result", Result.ToString());
        node.AddAttribute("Rounds", Rounds);
        node.AddAttribute("TotalGameTime", TotalGameTime);
    }

    /// <summary>
    /// Load from xml element.
    /// </summary>
    /// <param name="root"></param>
    /// <returns>True if successful; otherwise, False.</returns>
    public bool LoadXml(XmlElement root)
    {
        // The current Level is the fallback when the attribute is missing.
        Level = root.GetAttrib("Level", Level);

        String lsAttrib = root.GetAttrib("Result", "");
        if (!String.IsNullOrEmpty(lsAttrib))
        {
            Results lResult = Results.None;
            if (FEnum.TryParse(lsAttrib, out lResult))
            {
                Result = lResult;
            }
        }

        Rounds = root.GetAttrib("Rounds", Rounds);
        TotalGameTime = root.GetAttrib("TotalGameTime", TotalGameTime);

        Boolean success = true;

        // Players are appended to the existing list, so loading twice into the same record
        // duplicates them.
        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.NodeType == XmlNodeType.Element)
            {
                XmlElement element = node as XmlElement;

                if (node.Name == "Player")
                {
                    FGameRecordPlayer player = new FGameRecordPlayer();
                    if (!player.LoadXml(element))
                    {
                        FCoreUtil.Log("Error loading Game Record Player.");
                        // A failed player is skipped and logged, but the rest still load; the
                        // return value only reports that something failed.
                        success = false;
                    }
                    else
                    {
                        mPlayers.Add(player);
                    }
                }
            }
        }

        return success;
    }

    /// <summary>
    /// Add game record player.
    /// </summary>
    /// <param name="gameRecordPlayer"></param>
    public void AddPlayer(FGameRecordPlayer gameRecordPlayer)
    {
        mPlayers.Add(gameRecordPlayer);
    }

    /// <summary>
    /// Read from binary stream.
    /// </summary>
    /// <param name="reader">Binary stream reader.</param>
    /// <returns>True if successful; otherwise, False.</returns>
    public bool BinRead(FBinReader reader)
    {
        // Version is read and ignored; fields follow in the BinWrite order.
        reader.ReadUInt();                                          // version

        GameStateID = reader.ReadGuid();
        // The player list is replaced wholesale here, unlike LoadXml which appends.
        mPlayers = reader.ReadBinaryObjectList<FGameRecordPlayer>();

        Result = reader.ReadUnremappedEnumFromInt(Results.None);
        Rounds = reader.ReadInt();
        Level = reader.ReadNullableString();
        TotalGameTime = reader.ReadFix64();

        return true;
    }

    /// <summary>
    /// Write to binary stream.
    /// </summary>
    /// <param name="writer">Binary stream writer.</param>
    public void BinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);

        // GameStateID is only written in binary; the xml form does not carry it.
        writer.Write(GameStateID);
        writer.WriteBinaryObjectList<FGameRecordPlayer>(mPlayers);

        writer.Write((Int32)Result);
        writer.Write(Rounds);
        writer.WriteNullableString(Level);
        writer.Write(TotalGameTime);
    }

    // data
    /// <summary>
    /// List of player records.
    /// </summary>
    protected List<FGameRecordPlayer> mPlayers = new List<FGameRecordPlayer>();
}
