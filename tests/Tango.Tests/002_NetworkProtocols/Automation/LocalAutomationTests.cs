using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Tango.Tests
{
	/// <summary>
	/// Job 13 through the start (stubs/Player, PlayerProcess): local automation, the mode named by
	/// the LocalAutomationMode setting (here in UserConfig.txt of the persistent folder), its games
	/// one after another, the debug page's Stop Automation button, and an AI-against-AI game loaded
	/// over another from the debug console.
	/// </summary>
	public class LocalAutomationTests
	{
		[Fact]
		public void LocalAIBattlesPlayGamesToTheirEndsUntilStopped()
		{
			// A first start signs in and wins the first level, so that the blade page's welcome flow
			// launches no level of its own; the next start is signed in.
			string folder;
			using (PlayerProcess player = new PlayerProcess(1000000)) {
				Assert.True(MetaJobs.SignInPastFirstLevel(player));
				player.Enter("quit");
				Assert.True(player.WaitFor("[Player] Stopped after"));
				folder = player.PersistentDataPath;
			}
			File.WriteAllText(Path.Combine(folder, "UserConfig.txt"), "LocalAutomationMode = FLocalAutomationModeLocalAIBattles\n");

			using (PlayerProcess player = new PlayerProcess(2000000, new Dictionary<string, string> { ["TANGO_PERSISTENT_DATA"] = folder })) {
				Assert.True(player.WaitFor("FLocalAutomation: mode FLocalAutomationModeLocalAIBattles started"));

				// Two games, each to a winner, its stats, then the blade page before the next.
				int from = -1;
				for (int game = 0; game < 2; game++) {
					int start = MetaJobs.WaitAfter(player, from, "[Player] Turn 1: P1 (AI)", 120);
					int over = start < 0 ? -1 : MetaJobs.WaitAfter(player, start, "[Player] Game over: ", 300);
					Assert.True(over >= 0);
					Assert.EndsWith("(AI) won", player.Output[over]);
					int stats = MetaJobs.WaitAfter(player, over, "Postgame results: games " + (game + 1) + ",", 60);
					Assert.True(stats >= 0 && MetaJobs.WaitAfter(player, stats, "CSVPerf, ", 5) >= 0);
					from = MetaJobs.WaitAfter(player, stats, "[Player] Top page: PageBlade", 60);
					Assert.True(from >= 0);
				}

				// The third game is stopped at its start; the console then loads an AI-against-AI
				// game over it, which plays to its winner and stays, as nothing quits it.
				Assert.True(MetaJobs.WaitAfter(player, from, "[Player] Turn 1: P1 (AI)", 120) >= 0);
				player.Enter("press ButtonStopAutomation");
				int stopped = MetaJobs.WaitAfter(player, from, "FLocalAutomation: stopped", 30);
				Assert.True(stopped >= 0);
				Assert.True(ConsoleTests.PressUntil(player, "ButtonButtonPause", "[Player] Top page: PauseMini"));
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
	}
}
