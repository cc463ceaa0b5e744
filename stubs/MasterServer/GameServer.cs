// Stands in for the game server that FSimGameConnection (004) connects to over TCP: each lobby's game runs in the
// project's own sim (FSimWorld in server mode), seats without a client played by the sim's AI.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TangoSim;

namespace MasterServer
{
	public class GameServer
	{
		readonly TcpListener mListener;
		readonly List<ServerGame> mGames = new List<ServerGame>();

		public GameServer(IPAddress address, int port)
		{
			mListener = new TcpListener(address, port);
			Address = address.ToString();
			Port = port;
		}

		public Master Master { get; internal set; }
		public string Address { get; private set; }
		public int Port { get; private set; }

		/// <summary>
		/// The map of a matchmade game.
		/// </summary>
		public string DefaultMap { get { return "Skirmish"; } }

		public bool MapExists(string mapName)
		{
			Stream stream = FSim.AssetLoadHandler(FSim.GetMapFileName(mapName));
			stream?.Dispose();
			return stream != null;
		}

		public void Start()
		{
			mListener.Start();
		}

		public void Stop()
		{
			mListener.Stop();
		}

		public ServerGame CreateGame(Lobby lobby)
		{
			ServerGame game = new ServerGame(this, lobby);
			mGames.Add(game);
			return game;
		}
	}

	public class ServerGame
	{
		readonly GameServer mServer;
		readonly Lobby mLobby;

		public ServerGame(GameServer server, Lobby lobby)
		{
			mServer = server;
			mLobby = lobby;
			GameGuid = Guid.NewGuid();
		}

		public Guid GameGuid { get; private set; }
		public bool Over { get; private set; }

		public void Abandon()
		{
			Over = true;
		}
	}
}
