using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Tango.Tests
{
	/// <summary>
	/// The servers' stand-in (stubs/MasterServer) as the README starts it, on free ports of
	/// 127.0.0.1, with a meta database of its own; and the streaming assets folder whose
	/// ServerConfig.txt points a player at it (Settings, for PlayerProcess).
	/// </summary>
	public class MasterServerProcess : IDisposable
	{
		readonly Process mProcess;
		readonly List<string> mLines = new List<string>();
		readonly string mFolder = Path.Combine(Path.GetTempPath(), "TangoMasterServer-" + Guid.NewGuid().ToString("N"));

		static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		public MasterServerProcess([CallerFilePath] string sourceFile = "")
		{
			string root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(sourceFile), "..", "..", "..", ".."));
			int metaPort = FreePort();
			int gamePort = FreePort();
			int hackyPort = FreePort();
			string streamingAssets = Path.Combine(mFolder, "StreamingAssets");
			Directory.CreateDirectory(streamingAssets);
			File.WriteAllText(Path.Combine(streamingAssets, "ServerConfig.txt"),
				"MetaServerMode = Online\nMetaServerString = ws://127.0.0.1:" + metaPort + "/\nHackyMetaAddress = http://127.0.0.1:" + hackyPort + "/\n");
			Settings = new Dictionary<string, string> { { "TANGO_STREAMING_ASSETS", streamingAssets } };

			ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + typeof(MasterServer.Master).Assembly.Location + "\" --meta-port " + metaPort + " --game-port " + gamePort + " --hacky-port " + hackyPort);
			start.RedirectStandardInput = true;
			start.RedirectStandardOutput = true;
			start.UseShellExecute = false;
			start.Environment["TANGO_DATA"] = Path.Combine(root, "Data");
			start.Environment["TANGO_PERSISTENT_DATA"] = Path.Combine(mFolder, "Server");
			mProcess = Process.Start(start);
			mProcess.OutputDataReceived += (sender, e) => {
				lock (mLines) {
					if (e.Data != null) {
						mLines.Add(e.Data);
					}
				}
			};
			mProcess.BeginOutputReadLine();
			Stopwatch clock = Stopwatch.StartNew();
			while (!Output.Exists(line => line.StartsWith("[MasterServer] Meta and master server on")) && !mProcess.HasExited && clock.Elapsed.TotalSeconds < 60) {
				Thread.Sleep(20);
			}
		}

		/// <summary>
		/// The settings (environment) of a player pointed at this server.
		/// </summary>
		public Dictionary<string, string> Settings { get; private set; }

		public List<string> Output
		{
			get { lock (mLines) { return new List<string>(mLines); } }
		}

		public void Dispose()
		{
			if (!mProcess.HasExited) {
				mProcess.Kill();
			}
			mProcess.Dispose();
		}
	}

	/// <summary>
	/// The multiplayer job: the client online (MetaServerMode Online) against the servers' stand-in,
	/// meta over the WebSocket, lobbies on the master, games on the game server.
	/// </summary>
	public class MultiplayerTests
	{
		/// <summary>
		/// A fresh player signs in over the WebSocket; the blade page's welcome flow presses the
		/// Solo page's Play for the first level (RequestSoloLobbyCreate); the level is played on the
		/// game server against the server's AI to its end, the meta's end of game is pushed to
		/// the player and the rewards page comes; back on the blade page.
		/// </summary>
		[Fact]
		public void SoloLevelPlayedOnTheGameServerAgainstItsAI()
		{
			using (MasterServerProcess server = new MasterServerProcess())
			using (PlayerProcess player = new PlayerProcess(-1, server.Settings)) {
				Assert.True(MetaJobs.SignInPastFirstLevel(player));
				List<string> log = player.Output;
				Assert.Contains("[Player] Meta: FMetaCommandInit -> Success", log);
				Assert.Contains(log, line => line.StartsWith("[Player] Game over: ") && line.EndsWith("(human) won"));
				Assert.Contains(log, line => line.StartsWith("[Player] Turn ") && line.EndsWith("(AI)"));

				List<string> serverLog = server.Output;
				Assert.Contains(serverLog, line => line.StartsWith("[MasterServer] <- ") && line.EndsWith(" RequestSoloLobbyCreate"));
				Assert.Contains(serverLog, line => line.Contains(" on MapStoryFTUE001: ") && line.EndsWith(", Player2 (AI)"));
				Assert.Contains(serverLog, line => line.StartsWith("[MasterServer] Game ") && line.Contains(" over: ") && line.EndsWith(" Won, Player2 Lost"));
				Assert.Contains(serverLog, line => line.StartsWith("[MasterServer] Game ") && line.EndsWith(": Win"));
				Assert.DoesNotContain(serverLog, line => line.Contains(" out of sync "));
			}
		}

		/// <summary>
		/// Two fresh players sign in over the WebSocket and play their first level; each presses the
		/// Multiplayer page's Play: the first three presses are the fake-PvP games against the
		/// server's AI, the fourth queues both for matchmaking; matched and ready, the two play one
		/// game on the game server (the second seat ending its turns, then conceding) to its end: a
		/// winner on both sides, each one's result pushed and each one's rewards page.
		/// </summary>
		[Fact]
		public void TwoPlayersMatchedFromTheMultiplayerPagePlayToAWinner()
		{
			using (MasterServerProcess server = new MasterServerProcess())
			using (PlayerProcess a = new PlayerProcess(-1, server.Settings))
			using (PlayerProcess b = new PlayerProcess(-1, server.Settings)) {
				Task<bool> aPlayed = Task.Run(() => PlayMatchedGame(a, "alpha@example.com"));
				Task<bool> bPlayed = Task.Run(() => PlayMatchedGame(b, "bravo@example.com"));
				Assert.True(aPlayed.Result, string.Join("\n", a.Output.TakeLast(30)));
				Assert.True(bPlayed.Result, string.Join("\n", b.Output.TakeLast(30)));

				List<string> serverLog = server.Output;
				Assert.Equal(2, serverLog.FindAll(line => line.EndsWith(" PushMatchmakingGameFoundComplete")).Count);
				string game = serverLog.Find(line => line.Contains(" on Skirmish: "));
				Assert.DoesNotContain("(AI)", game);
				string gameId = game.Split(' ')[2];
				Assert.Contains(serverLog, line => line.StartsWith("[MasterServer] Game " + gameId + " over: ") && line.Contains(" Won") && line.Contains(" Lost"));
				Assert.Equal(2, serverLog.FindAll(line => line.StartsWith("[MasterServer] Game " + gameId + ": result pushed to ")).Count);
				Assert.DoesNotContain(serverLog, line => line.Contains(" out of sync "));

				// One winner, seen by both: the one's own side, the other's opponent.
				string aOver = a.Output.FindLast(line => line.StartsWith("[Player] Game over: "));
				string bOver = b.Output.FindLast(line => line.StartsWith("[Player] Game over: "));
				Assert.Equal(aOver.Replace("(opponent)", "(human)"), bOver.Replace("(opponent)", "(human)"));
				Assert.NotEqual(aOver, bOver);
				Assert.Contains(a.Output.Concat(b.Output), line => line.StartsWith("[Player] P1 (opponent) played "));
			}
		}

		/// <summary>
		/// Signs a fresh player in past the first level, plays the three fake-PvP games from the
		/// Multiplayer page's Play, presses it a fourth time (matchmaking) and plays the matched game
		/// to its rewards page.
		/// </summary>
		static bool PlayMatchedGame(PlayerProcess player, string email)
		{
			if (!MetaJobs.SignInPastFirstLevel(player, email)) {
				return false;
			}
			for (int game = 0; game < 3; game++) {
				int from = player.Output.Count - 1;
				int intro = -1;
				for (int i = 0; i < 30 && intro < 0; i++) {
					player.Enter("press ButtonMultiplayer.PlayDeck.Play");
					intro = MetaJobs.WaitAfter(player, from, "[Player] Top page: VSIntro", 2);
				}
				if (intro < 0 || !SoloBattle.PlayToRewards(player, 600, from) || !MetaJobs.LeaveRewards(player)) {
					return false;
				}
			}
			// The fourth press queues; a press while queued would cancel it, so it is pressed again
			// only when the button was not there.
			int queued = player.Output.Count - 1;
			int missed = queued;
			for (int i = 0; i < 30 && missed >= 0; i++) {
				player.Enter("press ButtonMultiplayer.PlayDeck.Play");
				missed = MetaJobs.WaitAfter(player, missed, "[Player] No node named ButtonMultiplayer.PlayDeck.Play", 2);
			}
			return MetaJobs.WaitAfter(player, queued, "[Player] Top page: PageLoad", 600) >= 0 && SoloBattle.PlayToRewards(player, 600, queued);
		}
	}
}
