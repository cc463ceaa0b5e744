// Stands in for the game server that FSimGameConnection (004) connects to over TCP: each lobby's game runs in the
// project's own sim (FSimWorld in server mode), seats without a client played by the sim's AI. Commands come in as
// FServerCommand (a 4-byte body length, then the body); messages go out as FGameServerMessage (a 4-byte length that
// counts itself, then the body sealed with FCoreUtil.SimpleEncrypt under the client's key).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TangoMeta;
using TangoMeta.Messages;
using TangoSim;

namespace MasterServer
{
	public class GameServer
	{
		readonly TcpListener mListener;
		readonly List<ServerGame> mGames = new List<ServerGame>();
		Thread mTickThread;
		volatile bool mRunning;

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
			mRunning = true;
			mListener.Start();
			new Thread(AcceptLoop) { IsBackground = true, Name = "GameServerAccept" }.Start();
			mTickThread = new Thread(TickLoop) { IsBackground = true, Name = "GameServerTick" };
			mTickThread.Start();
		}

		public void Stop()
		{
			mRunning = false;
			mListener.Stop();
		}

		/// <summary>
		/// The lobby's game: its world loaded from the lobby's map and each seat's deck, waiting for the clients.
		/// </summary>
		public ServerGame CreateGame(Lobby lobby)
		{
			ServerGame game = new ServerGame(this, lobby);
			if (!game.Init()) {
				return null;
			}
			mGames.Add(game);
			return game;
		}

		void AcceptLoop()
		{
			while (mRunning) {
				TcpClient client;
				try {
					client = mListener.AcceptTcpClient();
				} catch (Exception) {
					return;
				}
				client.NoDelay = true;
				new GameConnection(this, client).Start();
			}
		}

		void TickLoop()
		{
			Stopwatch clock = Stopwatch.StartNew();
			double last = 0;
			while (mRunning) {
				Thread.Sleep(20);
				double now = clock.Elapsed.TotalSeconds;
				lock (Master.Sync) {
					foreach (ServerGame game in mGames.ToList()) {
						try {
							game.Tick((Fix64)(float)(now - last));
						} catch (Exception e) {
							Program.Log("Game {0} failed: {1}", game.GameGuid, e);
							game.End(false);
						}
						if (game.Over) {
							mGames.Remove(game);
						}
					}
				}
				last = now;
			}
		}

		/// <summary>
		/// The game and seat a client's join key (its connect command's client guid) belongs to.
		/// </summary>
		internal ServerGame FindGame(Guid joinKey, out Seat seat)
		{
			foreach (ServerGame game in mGames) {
				seat = game.Lobby.Seats.FirstOrDefault(s => s.JoinKey == joinKey);
				if (seat != null)
					return game;
			}
			seat = null;
			return null;
		}
	}

	/// <summary>
	/// One client's TCP link to the game server: a reader thread frames the commands and queues them for the tick.
	/// </summary>
	public class GameConnection
	{
		readonly GameServer mServer;
		readonly TcpClient mClient;
		readonly NetworkStream mStream;
		byte[] mKey;

		public GameConnection(GameServer server, TcpClient client)
		{
			mServer = server;
			mClient = client;
			mStream = client.GetStream();
		}

		public readonly ConcurrentQueue<FServerCommand> Commands = new ConcurrentQueue<FServerCommand>();
		public ServerGame Game { get; private set; }
		public Seat Seat { get; private set; }
		public bool Closed { get; private set; }

		public void Start()
		{
			new Thread(ReadLoop) { IsBackground = true, Name = "GameConnection" }.Start();
		}

		bool ReadFully(byte[] buffer)
		{
			int read = 0;
			while (read < buffer.Length) {
				int count = mStream.Read(buffer, read, buffer.Length - read);
				if (count <= 0)
					return false;
				read += count;
			}
			return true;
		}

		void ReadLoop()
		{
			try {
				byte[] header = new byte[4];
				while (ReadFully(header)) {
					int length = new FBinReader(header).ReadInt();
					byte[] body = new byte[length];
					if (length < 0 || !ReadFully(body))
						break;
					FServerCommand command = FServerCommand.CreateFromNet(new FBinReader(body));
					if (command == null) {
						Program.Log("Unknown game server command dropped ({0} bytes)", length);
						continue;
					}
					if (command is FServerCommandConnect connect) {
						lock (mServer.Master.Sync) {
							Connect(connect);
						}
					} else {
						Commands.Enqueue(command);
					}
				}
			} catch (Exception) {
			}
			Close();
		}

		void Connect(FServerCommandConnect connect)
		{
			mKey = FCoreUtil.Concat(FSimGameConnection.cClientKeyConstant, connect.ClientGuid.ToByteArray());
			Seat seat;
			ServerGame game = mServer.FindGame(connect.ClientGuid, out seat);
			FGameServerMessageConnectResponse response = new FGameServerMessageConnectResponse();
			if (connect.CoreBuildNumber != 0 && connect.CoreBuildNumber != FSim.EffectiveBuildNumber)
				response.ConnectionResult = FGameServerMessageConnectResponse.ConnectionResults.VersionMismatch;
			else if (game == null || game.Over)
				response.ConnectionResult = FGameServerMessageConnectResponse.ConnectionResults.Error;
			if (response.ConnectionResult != FGameServerMessageConnectResponse.ConnectionResults.Allowed) {
				Program.Log("Game connection refused: {0}", response.ConnectionResult);
				Send(response);
				return;
			}
			Game = game;
			Seat = seat;
			game.Connected(this, response);
		}

		public void Send(FGameServerMessage message)
		{
			if (Closed)
				return;
			FBinWriter body = new FBinWriter();
			message.NetWrite(body);
			byte[] sealedBody = FCoreUtil.SimpleEncrypt(body.GetBytes(), mKey, FSimGameConnection.cAuthKey);
			FBinWriter frame = new FBinWriter();
			frame.Write(sealedBody.Length + 4);
			frame.WriteRawBytes(sealedBody, 0, sealedBody.Length);
			try {
				byte[] bytes = frame.GetBytes();
				mStream.Write(bytes, 0, bytes.Length);
			} catch (Exception) {
				Close();
			}
		}

		public void Close()
		{
			if (Closed)
				return;
			Closed = true;
			try {
				mClient.Close();
			} catch (Exception) {
			}
		}
	}
}
