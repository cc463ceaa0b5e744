using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Tango.Tests
{
	/// <summary>
	/// The automation job through the start (stubs/Player, PlayerProcess): local automation, the mode named by
	/// the LocalAutomationMode setting (here in UserConfig.txt of the persistent folder), its games
	/// one after another, the debug page's Stop Automation button, and an AI-against-AI game loaded
	/// over another from the debug console.
	/// </summary>
	public class LocalAutomationTests
	{
		[Fact]
		public void LocalAIBattlesPlayGamesToTheirEndsUntilStopped()
		{
			using (PlayerProcess player = new PlayerProcess(2000000, SignedInWithMode("FLocalAutomationModeLocalAIBattles", 1000000, new Dictionary<string, string>()))) {
				Assert.True(player.WaitFor("FLocalAutomation: mode FLocalAutomationModeLocalAIBattles started"));
				int from = PlayTwoGames(player, 300);

				// The third game is stopped at its start; the console then loads an AI-against-AI
				// game over it, which plays to its winner and stays, as nothing quits it.
				Assert.True(MetaJobs.WaitAfter(player, from, "[Player] Turn 1: P1 (AI)", 120) >= 0);
				player.Enter("press ButtonStopAutomation");
				int stopped = MetaJobs.WaitAfter(player, from, "FLocalAutomation: stopped", 30);
				Assert.True(stopped >= 0);
				Assert.True(ConsoleTests.PressUntil(player, "ButtonButtonPause", "[Player] Top page: PauseMini"));
				// The third game plays on under the pause menu, so the console is shown at once.
				player.Enter("press ButtonPauseMiniConsoleButton");
				ConsoleTests.Type(player, "LoadDifficulty Skirmish Hard", "[Player] Top page: VSIntro");
				Assert.True(ConsoleTests.PressUntil(player, "ButtonVSIntro.ReadyButton", "[Player] Turn 1: P1 (AI)"));
				int loaded = player.Output.FindLastIndex(line => line.StartsWith("[Player] Turn 1: P1 (AI)"));
				Assert.True(MetaJobs.WaitAfter(player, loaded, "[Player] Turn 2: P2 (AI)", 120) >= 0);
				int end = MetaJobs.WaitAfter(player, loaded, "[Player] Game over: ", 300);
				Assert.True(end >= 0);
				Assert.EndsWith("(AI) won", player.Output[end]);
				Assert.True(MetaJobs.WaitAfter(player, end, "[Player] Top page: PageBlade", 10) < 0);
			}
		}

		/// <summary>
		/// The server mode: a player signed in past the first level on the servers' stand-in, whose
		/// ServerConfig.txt names the stand-in's game-hosting service (HackyMetaAddress); each game
		/// the mode asks for (CreateGame) is played on the game server by the AI on both seats and
		/// followed by the player to its winner; Stop Automation ends the series.
		/// </summary>
		[Fact]
		public void ServerAIBattlesPlayGamesOnTheGameServerUntilStopped()
		{
			using (MasterServerProcess server = new MasterServerProcess())
			using (PlayerProcess player = new PlayerProcess(-1, SignedInWithMode("FLocalAutomationModeServerAIBattles", -1, new Dictionary<string, string>(server.Settings)))) {
				Assert.True(player.WaitFor("FLocalAutomation: mode FLocalAutomationModeServerAIBattles started"));
				int from = PlayTwoGames(player, 600);

				// A game asked for before the stop stays at its versus intro; none is asked for after it.
				player.Enter("press ButtonStopAutomation");
				int stopped = MetaJobs.WaitAfter(player, from, "FLocalAutomation: stopped", 30);
				Assert.True(stopped >= 0);
				Assert.True(MetaJobs.WaitAfter(player, stopped, "[Player] Turn 1: ", 20) < 0);
				List<string> serverLog = server.Output;
				List<string> games = serverLog.FindAll(line => line.EndsWith(": P1 (AI), P2 (AI)")).ConvertAll(line => line.Split(' ')[2]);
				Assert.Equal(serverLog.FindAll(line => line.StartsWith("[MasterServer] CreateGame: map ")).Count, games.Count);
				Assert.InRange(games.Count, 2, 3);
				Assert.Equal(2, games.FindAll(id => serverLog.Exists(line => line.StartsWith("[MasterServer] Game " + id + " over: ") && line.Contains(" Won"))).Count);
				Assert.DoesNotContain(serverLog, line => line.Contains(" out of sync "));
			}
		}

		/// <summary>
		/// The settings of a start with the mode: a first start signs in and wins the first level,
		/// so that the blade page's welcome flow launches no level of its own; its persistent folder,
		/// signed in, names the mode in UserConfig.txt.
		/// </summary>
		static Dictionary<string, string> SignedInWithMode(string mode, int frames, Dictionary<string, string> settings)
		{
			using (PlayerProcess player = new PlayerProcess(frames, settings)) {
				Assert.True(MetaJobs.SignInPastFirstLevel(player));
				player.Enter("quit");
				Assert.True(player.WaitFor("[Player] Stopped after"));
				settings["TANGO_PERSISTENT_DATA"] = player.PersistentDataPath;
			}
			File.WriteAllText(Path.Combine(settings["TANGO_PERSISTENT_DATA"], "UserConfig.txt"), "LocalAutomationMode = " + mode + "\n");
			return settings;
		}

		/// <summary>
		/// Two games of the mode, each to a winner, its stats, then the blade page before the next;
		/// the line of the last blade page.
		/// </summary>
		static int PlayTwoGames(PlayerProcess player, int gameSeconds)
		{
			int from = -1;
			for (int game = 0; game < 2; game++) {
				int start = MetaJobs.WaitAfter(player, from, "[Player] Turn 1: P1 (AI)", 120);
				int over = start < 0 ? -1 : MetaJobs.WaitAfter(player, start, "[Player] Game over: ", gameSeconds);
				Assert.True(over >= 0);
				Assert.EndsWith("(AI) won", player.Output[over]);
				int stats = MetaJobs.WaitAfter(player, over, "Postgame results: games " + (game + 1) + ",", 60);
				Assert.True(stats >= 0 && MetaJobs.WaitAfter(player, stats, "CSVPerf, ", 5) >= 0);
				from = MetaJobs.WaitAfter(player, stats, "[Player] Top page: PageBlade", 60);
				Assert.True(from >= 0);
			}
			return from;
		}
	}
}
