// Stands in for the game's online servers, which are outside the client: the meta + master server (WebSocket,
// ws://127.0.0.1:<meta port>/Meta), the game server (TCP, 127.0.0.1:<game port>) and the game-hosting web service
// (HTTP, http://127.0.0.1:<hacky port>/) in one console program.
// Settings: --meta-port / TANGO_META_PORT (default 7700), --game-port / TANGO_GAME_PORT (default 7701),
// --hacky-port / TANGO_HACKY_PORT (default 7702); the data folder as the engine stand-in finds it (TANGO_DATA); the
// meta database under TANGO_PERSISTENT_DATA/MasterServer.
using System;
using System.IO;
using System.Net;
using System.Threading;
using TangoMeta;
using TangoSim;
using UnityEngine;
using WebSocketSharp.Server;

namespace MasterServer
{
	public static class Program
	{
		static readonly object sLogLock = new object();

		public static void Log(string format, params object[] args)
		{
			lock (sLogLock) {
				Console.WriteLine("[MasterServer] " + (args.Length == 0 ? format : string.Format(format, args)));
			}
		}

		static int Setting(string[] args, string option, string environment, int fallback)
		{
			int index = Array.IndexOf(args, option);
			string value = index >= 0 && index + 1 < args.Length ? args[index + 1] : Environment.GetEnvironmentVariable(environment);
			return string.IsNullOrEmpty(value) ? fallback : int.Parse(value);
		}

		public static int Main(string[] args)
		{
			int metaPort = Setting(args, "--meta-port", "TANGO_META_PORT", 7700);
			int gamePort = Setting(args, "--game-port", "TANGO_GAME_PORT", 7701);
			int hackyPort = Setting(args, "--hacky-port", "TANGO_HACKY_PORT", 7702);

			string simData = Path.Combine(Application.dataPath, "TangoSimData");
			FSim.AssetLoadHandler = name => File.Exists(Path.Combine(simData, name)) ? File.OpenRead(Path.Combine(simData, name)) : null;
			FCoreUtil.LogHandler = message => { };
			FSim.LogHandler = message => { };
			FSim.LogFileHandler = message => { };
			FSim.Init();
			FSim.LoadVersion();
			FSim.LoadData();
			FMeta.LoadData();

			TangoFileMetaDatabase database = new TangoFileMetaDatabase(Path.Combine(Application.persistentDataPath, "MasterServer"));
			GameServer gameServer = new GameServer(IPAddress.Loopback, gamePort);
			Master master = new Master(database, gameServer);
			GameHosting gameHosting = new GameHosting(gameServer, hackyPort);

			WebSocketServer socketServer = new WebSocketServer(IPAddress.Loopback, metaPort);
			// The client asks for MetaServerString + "/Meta": "//Meta" when the setting ends in a slash.
			socketServer.AddWebSocketService<MasterClient>("/Meta", () => new MasterClient(master));
			socketServer.AddWebSocketService<MasterClient>("//Meta", () => new MasterClient(master));
			socketServer.Start();
			gameServer.Start();
			gameHosting.Start();
			Log("Meta and master server on ws://127.0.0.1:{0}/ (path /Meta), game server on 127.0.0.1:{1}, game-hosting service on http://127.0.0.1:{2}/", metaPort, gamePort, hackyPort);

			// Runs until a line "quit" comes (or for good, once standard input is closed).
			string line;
			while ((line = Console.ReadLine()) != "quit") {
				if (line == null)
					Thread.Sleep(Timeout.Infinite);
			}
			socketServer.Stop();
			gameServer.Stop();
			gameHosting.Stop();
			Log("Stopped");
			return 0;
		}
	}
}
