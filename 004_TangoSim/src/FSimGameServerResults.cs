/*
 * Holds the summary of a finished game (map, timing, rounds, end cause, loot table names and
 * per-player statistics) and converts it to and from an XML document. GameServerResult.SaveXml
 * builds the root element and hands each player to GameServerResultPlayer.SaveXml, which writes a
 * child element named "Player" plus the player's ID. GameServerResult.LoadXml looks only for
 * Player1 and Player2. Missing start and end times load as DateTime.MaxValue, and elapsed times
 * are clamped to zero when negative. The basicFactsOnly flag lets callers load only each player's
 * ID, name and outcome.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using BXPCoreUtil;

namespace TangoSim
{
	public class GameServerResultPlayer
	{
		public int ID { get; set; }
		public Guid Guid { get; set; }
		public string Name { get; set; }
		public int PowersPlayed { get; set; }
		public ulong DamageDone { get; set; }
		public ulong CrystalDamageDone { get; set; }
		public ulong HeroesKilled { get; set; }
		public FSimPlayer.GameResults Outcome { get; set; }
		public FSimDeck Deck { get; set; }
		public Dictionary<int, int> CardsPlayed { get; set; }
		public List<CardAvailableInfo> CardsAvailableInfo { get; set; }
		public List<CardPlayedInfo> CardsPlayedInfo { get; set; }



		public void SaveXml(XmlElement parent)
		{
			// The element name is "Player" plus the ID; for example, ID 2 gives Player2.
			// GameServerResult.LoadXml reads only Player1 and Player2, so other IDs are not read
			// back.
			XmlElement elemPlayer = parent.AddChild("Player" + this.ID, null,
				"ID", this.ID,
				"Guid", this.Guid.ToString(),
				"Name", this.Name,
				"PowersPlayed", this.PowersPlayed,
				"DamageDone", this.DamageDone,
				"CrystalDamageDone", this.CrystalDamageDone,
				"HeroesKilled", this.HeroesKilled,
				"Result", this.Outcome.ToString()
				);

			this.Deck.SerializeXml(elemPlayer, "Deck");

			// CardsPlayed is stored as Card entries, with the key in a DBID attribute and the
			// value in a Count attribute; LoadXml reads the same names.
			elemPlayer.AddChildDict("CardsPlayed", this.CardsPlayed, "DBID", "Count", "Card");

			CardXmlHelper.AddChildList(elemPlayer, "CardsAvailableInfo", this.CardsAvailableInfo, "Entry");
			CardXmlHelper.AddChildList(elemPlayer, "CardsPlayedInfo", this.CardsPlayedInfo, "Entry");

		}

		/// <summary>
		/// With basicFactsOnly, loading stops after ID, name and outcome. Guid, the statistics,
		/// Deck and the card lists keep their current values, which are null or default on a new
		/// object.
		/// </summary>
		public void LoadXml(XmlElement node, bool basicFactsOnly = false)
		{
			this.ID = node.GetAttrib("ID", this.ID);
			this.Name = node.GetAttrib("Name", this.Name);
			// Outcome falls back to None rather than keeping its current value.
			this.Outcome = node.GetAttribEnum("Result", FSimPlayer.GameResults.None);
			if (basicFactsOnly)
				return;

			this.PowersPlayed = node.GetAttrib("PowersPlayed", this.PowersPlayed);
			this.DamageDone = node.GetAttrib("DamageDone", this.DamageDone);
			this.CrystalDamageDone = node.GetAttrib("CrystalDamageDone", this.CrystalDamageDone);
			this.HeroesKilled = node.GetAttrib("HeroesKilled", this.HeroesKilled);
			this.Guid = node.GetAttrib("Guid", this.Guid);

			this.Deck = FSimDeck.CreateFromXml(node.GetChild("Deck"));
			this.CardsPlayed = node.GetChildDictIntInt("CardsPlayed", -1, "DBID", "Count");
			this.CardsAvailableInfo = CardXmlHelper.GetChildListCardAvailableInfo(node, "CardsAvailableInfo");
			this.CardsPlayedInfo = CardXmlHelper.GetChildListCardPlayedInfo(node, "CardsPlayedInfo");
		}
	}


	public class GameServerResult
	{

		public Guid GameGuid { get; set; }
		public string MapName { get; set; }
		public int BuildNumber { get; set; }

		public string Difficulty { get; set; }
		public bool CheatsEnabled { get; set; }
		
		public DateTime StartTimeUtc { get; set; }
		public DateTime EndTimeUtc { get; set; }
		public int Rounds { get; set; }
		public int EndOnStepNumber { get; set; }
		public List<GameServerResultPlayer> Players { get; set; }

		public string WinLootTableName { get; set; }
		public string FirstWinLootTableName { get; set; }
		public string LossLootTableName { get; set; }

		public FSimWorld.GameEndCause CauseOfGameEnd { get; set; }


		/// <summary>
		/// The time from start to end, clamped to zero when negative. After a load where both times
		/// are missing, both are MaxValue, so the result is also zero.
		/// </summary>
		public TimeSpan Elapsed
		{
			get
			{
				TimeSpan elapsed = this.EndTimeUtc - this.StartTimeUtc;
				if (elapsed.TotalSeconds < 0)
					elapsed = new TimeSpan();

				return elapsed;
			}
		}

		/// <summary>
		/// Players is created lazily, so it stays null until the first player is added.
		/// </summary>
		public void AddPlayer(GameServerResultPlayer player)
		{
			if (this.Players == null)
				this.Players = new List<GameServerResultPlayer>();
			this.Players.Add(player);
		}

		/// <summary>
		/// A linear search that returns the first player with the given ID. Returns null when none
		/// match or the list was never created.
		/// </summary>
		public GameServerResultPlayer GetPlayerByID(int id)
		{
			if (this.Players == null)
				return null;

			for (int i = 0; i < Players.Count; i++)
			{
				if (Players[i].ID == id)
					return Players[i];
			}
			return null;
		}

		/// <summary>
		/// ElapsedSeconds runs from StartTimeUtc to the current UTC time, not to EndTimeUtc. It is
		/// 0 when the start is MaxValue or in the future, and it is floored, so 90.7 seconds
		/// becomes 90.
		/// </summary>
		public string SaveXml()
		{
			DateTime now = DateTime.UtcNow;
			TimeSpan elapsed = TimeSpan.Zero;
			if (this.StartTimeUtc != DateTime.MaxValue)
				elapsed = now - this.StartTimeUtc;

			if (elapsed.TotalSeconds < 0)
				elapsed = TimeSpan.Zero;

			XmlElement root = FCoreUtil.CreateXmlDoc("GameInfo",
				"GameGuid", this.GameGuid,
				"BuildNumber", this.BuildNumber
				);
			root.AddChild("MapName", this.MapName);
			root.AddChild("Difficulty", this.Difficulty);
			root.AddChild("Cheats", this.CheatsEnabled ? "1" : "0");
			root.AddChild("StartTimeUtc", this.StartTimeUtc);
			root.AddChild("EndTimeUtc", this.EndTimeUtc);
			root.AddChild("ElapsedSeconds", (int)Math.Floor(elapsed.TotalSeconds));
			root.AddChild("Rounds", this.Rounds);
			root.AddChild("EndOnStepNumber", this.EndOnStepNumber);
			root.AddChild("CauseOfGameEnd", this.CauseOfGameEnd.ToString());

			// The LootTableNames element is always written. Each child is added only when its name
			// is not empty.
			var xmlLootTableNames = root.AddChild("LootTableNames");
			if (!String.IsNullOrEmpty(this.FirstWinLootTableName))
				xmlLootTableNames.AddChild("FirstWin", this.FirstWinLootTableName);
			if (!String.IsNullOrEmpty(this.WinLootTableName))
				xmlLootTableNames.AddChild("Win", this.WinLootTableName);
			if (!String.IsNullOrEmpty(this.LossLootTableName))
				xmlLootTableNames.AddChild("Loss", this.LossLootTableName);



			// Players must not be null here, because foreach over null throws.
			foreach (var player in this.Players)
				player.SaveXml(root);


			return root.ConvertDocToString(writeHeader: true);
		}

		/// <summary>
		/// XmlDocument.LoadXml throws XmlException on malformed input. Fields with no node keep
		/// their values, except the times (MaxValue), the end cause (Unknown) and Players, which is
		/// always replaced by a new list.
		/// </summary>
		public void LoadXml(string xml, bool basicFactsOnly = false)
		{
			var doc = new System.Xml.XmlDocument();
			doc.LoadXml(xml);
			var root = doc.DocumentElement;

			BuildNumber = root.GetAttrib("BuildNumber", this.BuildNumber);
			this.GameGuid = root.GetAttrib("GameGuid", this.GameGuid);
			this.MapName = root.GetChildValue("MapName", this.MapName);
			this.Difficulty = root.GetChildValue("Difficulty", this.Difficulty);
			this.Rounds = root.GetChildValue("Rounds", this.Rounds);
			this.CheatsEnabled = root.GetChildValue("Cheats", this.CheatsEnabled);
			// A missing time becomes DateTime.MaxValue, the same value SaveXml checks before
			// computing elapsed time.
			this.StartTimeUtc = root.GetChildValue("StartTimeUtc", DateTime.MaxValue, DateTimeKind.Utc);
			this.EndTimeUtc = root.GetChildValue("EndTimeUtc", DateTime.MaxValue, DateTimeKind.Utc);

			FSimWorld.GameEndCause causeOfGameEnd = FSimWorld.GameEndCause.Unknown;
			// causeOfGameEnd starts as Unknown, and an absent node parses the string "Unknown", so
			// a missing value gives Unknown.
			FEnum.TryParse(root.GetChildValue("CauseOfGameEnd", FSimWorld.GameEndCause.Unknown.ToString()), ref causeOfGameEnd);
			this.CauseOfGameEnd = causeOfGameEnd;

			this.Players = new List<GameServerResultPlayer>();
			XmlElement elem = root.GetChild("Player1");
			if (elem != null)
			{
				GameServerResultPlayer player1 = new GameServerResultPlayer();
				player1.LoadXml(elem, basicFactsOnly);
				this.Players.Add(player1);
			}
			XmlElement elem2 = root.GetChild("Player2");
			if (elem2 != null)
			{
				GameServerResultPlayer player2 = new GameServerResultPlayer();
				player2.LoadXml(elem2, basicFactsOnly);
				this.Players.Add(player2);
			}

			// Loot table names are read only when the container exists. Absent children keep their
			// current values.
			var xmlLootTableNames = root.GetChild("LootTableNames");
			if (xmlLootTableNames != null)
			{
				this.FirstWinLootTableName = xmlLootTableNames.GetChildValue("FirstWin", this.FirstWinLootTableName);
				this.WinLootTableName = xmlLootTableNames.GetChildValue("Win", this.WinLootTableName);
				this.LossLootTableName = xmlLootTableNames.GetChildValue("Loss", this.LossLootTableName);
			}
		}
	}
}
