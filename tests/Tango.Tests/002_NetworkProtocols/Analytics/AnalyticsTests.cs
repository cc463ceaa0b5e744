using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Tango.Tests
{
	/// <summary>
	/// The analytics job through the start: the program's own analytics events, with FConfig's
	/// AnalyticsServerURL pointed at the analytics stand-in (stubs/AnalyticsServer) by a
	/// ServerConfig.txt in a streaming assets folder of the test's own (TANGO_STREAMING_ASSETS).
	/// </summary>
	public class AnalyticsTests
	{
		static int FreePort()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		/// <summary>
		/// Signs in on a first start, then plays into the first level the blade page launches: the
		/// versus intro's Ready, then each of the human's turns gets its lines until a card is played.
		/// </summary>
		static void PlayIntoTheFirstLevel(PlayerProcess player, bool signIn)
		{
			if (signIn) {
				Assert.True(player.WaitFor("[Player] Top page: PageEmail"));
				player.Enter("analytics.test@example.com");
				player.Enter("press ButtonPauseMainMenuButton");
				Assert.True(player.WaitFor("[Player] Top page: OkDialog"));
				player.Enter("press ButtonOkDialog.Button0");
			}
			Assert.True(player.WaitFor("[Player] Top page: VSIntro"));
			bool firstTurn = false;
			for (int i = 0; i < 50 && !firstTurn; i++) {
				player.Enter("press ButtonVSIntro.ReadyButton");
				firstTurn = player.WaitFor("[Player] Turn ", 1);
			}
			Assert.True(firstTurn);
			int turnsPlayed = 0;
			Predicate<string> played = line => line.StartsWith("[Player] Player1 (human) played ");
			Stopwatch clock = Stopwatch.StartNew();
			while (!player.Output.Exists(played) && clock.Elapsed.TotalSeconds < 120) {
				int humanTurns = player.Output.FindAll(line => line.StartsWith("[Player] Turn ") && line.EndsWith("(human)")).Count;
				if (humanTurns > turnsPlayed) {
					turnsPlayed = humanTurns;
					foreach (string line in SoloBattle.TurnLines(turnsPlayed)) {
						player.Enter(line);
					}
				}
				Thread.Sleep(20);
			}
			Assert.True(player.Output.Exists(played));
		}

		/// <summary>
		/// A first start with nothing listening keeps its events (installation, session, the
		/// sign-in's button, the first level's played card) in the SDK's cache; a later start with
		/// the stand-in up sends them, and its own session and played card as they come, and the
		/// stand-in prints them all; the sent batches leave the cache, and not before.
		/// </summary>
		[Fact]
		public void EventsWaitInTheCacheWhileNothingListensAndReachTheStandInLater()
		{
			int port = FreePort();
			string streamingAssets = Path.Combine(Path.GetTempPath(), "TangoTests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(streamingAssets);
			File.WriteAllText(Path.Combine(streamingAssets, "ServerConfig.txt"), "AnalyticsServerURL = http://127.0.0.1:" + port + "\n");
			Dictionary<string, string> settings = new Dictionary<string, string> { { "TANGO_STREAMING_ASSETS", streamingAssets } };

			string[] cached;
			using (PlayerProcess player = new PlayerProcess(10000000, settings)) {
				PlayIntoTheFirstLevel(player, true);
				// the SDK batches what waits every two seconds and writes each batch to its cache
				Thread.Sleep(3000);
				cached = Directory.GetFiles(Path.Combine(player.PersistentDataPath, "Analytics"), "*.events");
				Assert.NotEmpty(cached);
				player.Enter("quit");
				Assert.True(player.WaitFor("[Player] Stopped after"));
				settings["TANGO_PERSISTENT_DATA"] = player.PersistentDataPath;
			}

			ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + typeof(AnalyticsServer).Assembly.Location + "\" " + port);
			start.RedirectStandardOutput = true;
			start.UseShellExecute = false;
			List<string> printed = new List<string>();
			Func<string, List<string>> events = type => { lock (printed) { return printed.FindAll(line => line.StartsWith("[Analytics] AnalyticsFactTangoClient" + type + ": ")); } };
			// the games the played cards' battle events name
			Func<int> games = () => events("BattleEvent").Select(line => Regex.Match(line, "GameStateID=([^,]*)").Groups[1].Value).Distinct().Count();
			using (Process server = Process.Start(start)) {
				try {
					server.OutputDataReceived += (sender, e) => { lock (printed) { if (e.Data != null) printed.Add(e.Data); } };
					server.BeginOutputReadLine();
					// a start whose server answers with an HTTP error (404 for a wrong path) keeps
					// the batches it could not hand in
					File.WriteAllText(Path.Combine(streamingAssets, "ServerConfig.txt"), "AnalyticsServerURL = http://127.0.0.1:" + port + "/Wrong\n");
					using (PlayerProcess player = new PlayerProcess(10000000, settings)) {
						Assert.True(player.WaitFor("[Player] Top page: VSIntro"));
						Thread.Sleep(10000);
					}
					Assert.All(cached, file => Assert.True(File.Exists(file)));
					File.WriteAllText(Path.Combine(streamingAssets, "ServerConfig.txt"), "AnalyticsServerURL = http://127.0.0.1:" + port + "\n");
					using (PlayerProcess player = new PlayerProcess(10000000, settings)) {
						PlayIntoTheFirstLevel(player, false);
						Stopwatch clock = Stopwatch.StartNew();
						while ((events("AppLaunch").Count < 3 || games() < 2) && clock.Elapsed.TotalSeconds < 60) {
							Thread.Sleep(100);
						}
					}
				} finally {
					server.Kill();
				}
			}
			// the first start's installation and sign-in come from the cache (the later starts sign
			// in by themselves); each start's session, and the game of the first and the last
			Assert.Single(events("Installation"));
			Assert.Contains(events("UIEvent"), line => line.Contains("UIElement=ButtonPauseMainMenuButton"));
			Assert.Equal(3, events("AppLaunch").Count);
			Assert.Equal(2, games());
			// a batch the stand-in took leaves the cache
			Assert.DoesNotContain(cached, File.Exists);
		}
	}
}
