using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using BXPCoreUtil;

namespace TangoSim
{
	/// <summary>
	/// Holds the settings for launching one dedicated game server and turns them into either a
	/// command line or an XML game definition.
	/// </summary>
	public class SoldeRexerverParameters
	{
		/// <summary>
		/// Path to the GameServer.exe. Will be combined with UseBuildNumber/ClientBuildNumber to determine full ServerPath.
		/// </summary>
		public string PathToGameServer { get; set; }

		/// <summary>
		/// Whether to append the build number to the path to the game server.
		/// </summary>
		public bool UseBuildNumber { get; set; }

		/// <summary>
		/// Number to use as appending build number for gameserver path.
		/// </summary>
		public int ClientBuildNumber { get; set; }

		/// <summary>
		/// Map name the game will be played on.
		/// </summary>
		public string MapName { get; set; }

		/// <summary>
		/// The difficulty setting we are starting the game against.
		/// </summary>
		public string Difficulty { get; set; }

		/// <summary>
		/// The player order is random.
		/// </summary>
		public bool RandomPlayerOrder { get; set; }

		/// <summary>
		/// The AI faction to use, if either of the players are AIs.
		/// </summary>
		public int AIFactionDBID { get; set; }

		/// <summary>
		/// The port that the game server will be running on.
		/// </summary>
		public int Port { get; set; }

		/// <summary>
		/// The IP that the GameServer will be bound to.  This might need to be something
		/// besides 127.0.0.1 in the situation where you are running multiple servers on the
		/// same machine and are attempting to connect from a different computer on the
		/// network.
		/// </summary>
		public string BindIP { get; set; }

		/// <summary>
		/// A guid that uniquely represents the game.  This is the Guid communicated
		/// from the master server that brokered the game connection. This is used to validate
		/// connections to the GameServer.
		/// </summary>
		public Guid GameGuid { get; set; }

		/// <summary>
		/// Whether the game server waits on exit or not.  In an automated environment,
		/// this should never be set.
		/// </summary>
		public bool GameServerWaitOnExit { get; set; }

		/// <summary>
		/// In an automated environment, this is the Client info that is passed to the game server
		/// via the client guids.
		/// </summary>
		public Dictionary<Guid, GameServerClient> Clients { get; set; }

		/// <summary>
		/// The path to the Data folder. This must be passed in when the data resides
		/// outside of the shipping client. examples of this would be dev, or mod'ed games.
		/// </summary>
		public string GameServerDataPath { get; set; }

		/// <summary>
		/// The path to the location to place all output.
		/// </summary>
		public string GameServerOutputPath { get; set; }

		/// <summary>
		/// Allow cheats for the game.
		/// </summary>
		public bool AllowCheats { get; set; }

		/// <summary>
		/// The turn timer.
		/// </summary>
		public int TurnTimerOverride { get; set; }

		/// <summary>
		/// The port used for the meta server.
		/// </summary>
		public int MetaPort { get; set; }

		/// <summary>
		/// Optionally delays simulation execution for this many millis.
		/// </summary>
		public int GameServerDelaySimExecuteMS = -1;

		/// <summary>
		/// Whether this is part of a premade game.
		/// </summary>
		public bool PremadeGame { get; set; }

		/// <summary>
		/// The file to output the game record to.
		/// </summary>
		public string StatusFilename { get; set; }

		/// <summary>
		/// Optional override for how long the game server should accept connections for.
		/// Any connections not established within that time period will be dropped, causing the game
		/// to be abandoned.
		/// </summary>
		public int FirstConnectionTimeoutSeconds = -1;

		/// <summary>
		/// When set, the command line carries only this path and the map, difficulty, bind address,
		/// port and client guids come from that file instead.
		/// </summary>
		public string GameDefinitionFile { get; set; }

		/// <summary>
		/// The cached command line, built once by GetOrBuildArguments. Setting a property
		/// afterwards does not change it.
		/// </summary>
		protected string mArguments;
		protected string mConfig;
		protected string mGameDefinitionArguments;
		/// <summary>
		/// The cached XML text, built once by GetOrBuildGameDefinitionFile and then returned
		/// unchanged.
		/// </summary>
		protected string mGameDefinitionFile;

		/// <summary>
		/// The path to the game server.
		/// </summary>
		public string ServerPath
		{
			// With UseBuildNumber, "Servers" and build 1234 become the full path of
			// "Servers/1234", resolved against the current working directory.
			get
			{
				string path = PathToGameServer;
				if (UseBuildNumber)
				{
					path = path + "/" + ClientBuildNumber;
				}
				path = Path.GetFullPath(path);
				return path;
			}
		}

		public string ServerExe
		{
			get
			{
				return ServerPath + "/SoldeRexerver.exe";
			}
		}

		/// <summary>
		/// Builds the command line on the first call and returns the same string after that, so
		/// every property must be set before the first call.
		/// </summary>
		public string GetOrBuildArguments()
		{
			if (mArguments == null)
			{
				// Values are appended unquoted, so a path or name containing a space would split
				// into two arguments.
				string args = "--GameGuid " + GameGuid;
				if (!String.IsNullOrEmpty(GameDefinitionFile))
				{
					args += " --GameDefinitionFile " + GameDefinitionFile;
				}
				else
				{
					args += " --MapName " + MapName;
					args += " --Difficulty " + Difficulty;
					args += " --BindIP " + BindIP;
					args += " --Port " + Port;
					// Clients must be non-null here whenever no definition file is given, or the
					// loop throws.
					foreach (var pair in Clients)
					{
						args += " --ClientGuid " + pair.Key;
					}
				}

				if (GameServerWaitOnExit)
				{
					args += " --WaitOnExit";
				}
				if (!String.IsNullOrEmpty(GameServerDataPath))
				{
					args += " --DataPath " + GameServerDataPath;
				}
				if (!String.IsNullOrEmpty(GameServerOutputPath))
				{
					args += " --OutputPath " + GameServerOutputPath;
					// The output folder gets the same build-number suffix as the server path, so
					// output is kept apart per build.
					if (UseBuildNumber)
					{
						args += "/" + ClientBuildNumber;
					}
				}
				if (AllowCheats)
				{
					args += " --AllowCheats";
				}
				// Zero counts as a valid override. A negative value leaves the flag out.
				if (TurnTimerOverride >= Fix64.Zero)
				{
					args += " --TurnTimerOverride " + TurnTimerOverride;
				}
				// A status file and a meta address are mutually exclusive, and one of the two is
				// always passed.
				if (!String.IsNullOrEmpty(StatusFilename))
				{
					args += " --StatusFilename " + StatusFilename;
				}
				else
				{
					args += " --MetaAddress http://localhost:" + MetaPort;
				}
				// The default of -1 leaves the flag out, while 0 is still passed.
				if (GameServerDelaySimExecuteMS >= 0)
				{
					args += " --DelaySimExecuteMS " + GameServerDelaySimExecuteMS;
				}
				if (PremadeGame)
				{
					args += " --PremadeGame";
				}
				if (RandomPlayerOrder)
				{
					args += " --RandomPlayerOrder";
				}
				if (FirstConnectionTimeoutSeconds >= 0)
				{
					args += " --FirstConnectionTimeoutSeconds " + FirstConnectionTimeoutSeconds;
				}
				// Always appended, using the shared sim configuration and not a setting on this
				// object.
				args += " --LoadPhase02 " + FSimConfig.LoadPhase02;
				mArguments = args;
			}
			return mArguments;
		}

		private const string cRootElement = "TangoGame";
		private const string cMapElement = "Map";
		private const string cConnectionElement = "Connection";
		private const string cClientsElement = "Clients";
		private const string cClientElement = "Client";

		private const string cGuidAttrib = "Guid";
		private const string cNameAttrib = "Name";
		private const string cBindIPAttrib = "BindIP";
		private const string cPortAttrib = "Port";
		private const string cDifficultyAttrib = "Difficulty";
		private const string cRandomPlayerOrderAttrib = "RandomPlayerOrder";
		private const string cAIFactionDBIDAttrib = "AIFactionDBID";

		/// <summary>
		/// Builds the XML on the first call and caches it. Clients must be non-null, and BindIP is
		/// written only when it is non-empty.
		/// </summary>
		public string GetOrBuildGameDefinitionFile()
		{
			if (mGameDefinitionFile == null)
			{
				var root = FCoreUtil.CreateXmlDoc(cRootElement, cGuidAttrib, GameGuid);

				var mapElement = root.AddChild(cMapElement);
				mapElement.AddAttribute(cNameAttrib, MapName);
				mapElement.AddAttribute(cDifficultyAttrib, Difficulty);
				mapElement.AddAttribute(cRandomPlayerOrderAttrib, RandomPlayerOrder);
				mapElement.AddAttribute(cAIFactionDBIDAttrib, AIFactionDBID);

				var connectionElement = root.AddChild(cConnectionElement);
				connectionElement.AddAttribute(cPortAttrib, Port);
				if (!String.IsNullOrEmpty(BindIP))
				{
					connectionElement.AddAttribute(cBindIPAttrib, BindIP);
				}

				var clientsElement = root.AddChild(cClientsElement);
				foreach (var pair in Clients)
				{
					pair.Value.WriteXml(clientsElement, cClientElement);
				}

				mGameDefinitionFile = root.ConvertDocToString(true);
			}
			return mGameDefinitionFile;
		}

		/// <summary>
		/// Reads a definition written by GetOrBuildGameDefinitionFile. An attribute or element that
		/// is missing leaves the current value in place. Text that does not parse leaves every
		/// property unchanged.
		/// </summary>
		public void LoadXml(string path)
		{
			var text = File.ReadAllText(path);
			var root = FCoreUtil.LoadXmlString(text);
			if (root == null)
			{
				return;
			}

			var attrib = root.GetAttrib(cGuidAttrib, null);
			if (attrib != null)
			{
				// The Guid constructor throws on text that is not a valid guid.
				GameGuid = new Guid(attrib);
			}

			var mapElement = root.GetChild(cMapElement);
			if (mapElement != null)
			{
				MapName = mapElement.GetAttrib(cNameAttrib, MapName);
				Difficulty = mapElement.GetAttrib(cDifficultyAttrib, Difficulty);
				RandomPlayerOrder = mapElement.GetAttrib(cRandomPlayerOrderAttrib, RandomPlayerOrder);
				AIFactionDBID = mapElement.GetAttrib(cAIFactionDBIDAttrib, AIFactionDBID);
			}
			var connectionElement = root.GetChild(cConnectionElement);
			if (connectionElement != null)
			{
				BindIP = connectionElement.GetAttrib(cBindIPAttrib, BindIP);
				Port = connectionElement.GetAttrib(cPortAttrib, Port);
			}
			var clientsElement = root.GetChild(cClientsElement);
			if (clientsElement != null)
			{
				// Any existing clients are replaced, not merged. A duplicate client guid makes Add
				// throw.
				Clients = new Dictionary<Guid, GameServerClient>();
				foreach (var node in clientsElement.ChildNodes)
				{
					var childElement = node as XmlElement;
					// Comments, whitespace and elements with any other name are skipped.
					if (childElement != null && childElement.Name == cClientElement)
					{
						var client = new GameServerClient();
						client.LoadXml(childElement);
						Clients.Add(client.Guid, client);
					}
				}
			}
		}
	}
}
