using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Tango.Tests
{
	/// <summary>
	/// The savegame job through the start (stubs/Player, PlayerProcess), with the debug console as the console job
	/// reaches it: the first solo battle recorded and saved at one of the human's turns on a fresh
	/// persistent folder, loaded again in the same start and played on, the record played back; then
	/// a new start with the savegame in its Savegames folder answers a missing savegame, loads the
	/// saved one and plays it to its end.
	/// </summary>
	public class SavegameTests
	{
		const int cFrames = 3000000;

		[Fact]
		public void ASavedBattleLoadsInTheSameAndInANewStartAndIsPlayedToItsEnd()
		{
			string savegame;
			int turn;
			using (PlayerProcess player = new PlayerProcess(cFrames)) {
				StartBattle(player, "save.test@example.com");
				Assert.Contains("Started record game: rec", ConsoleTests.Type(player, "StartRecordGame rec"));
				int recording = Resume(player);
				turn = LastTurn(player.Output);
				int saved = PlayUntil(player, recording, "[Player] Turn " + (turn + 2) + ": ");
				Assert.True(saved >= 0);
				Assert.True(ConsoleTests.PressUntil(player, "ButtonButtonPause", "[Player] Top page: PauseMini"));
				Assert.Contains("Saved game: game", ConsoleTests.Type(player, "SaveGame game"));
				Assert.Contains("Stopped recording game", ConsoleTests.Type(player, "StopRecordGame"));
				List<string> record = BattleLines(player.Output, recording, saved + 1);

				// The same start loads the game; the human's saved turn is played, the AI's follows.
				int loading = player.Output.Count - 1;
				Assert.Contains("Loaded game: game", ConsoleTests.Type(player, "LoadGame game", "[Player] Top page: PageVisWorld"));
				player.Enter("press ButtonPanelConsole.CloseButton");
				Assert.True(PlayUntil(player, loading, "[Player] Turn " + (turn + 4) + ": ") >= 0);
				List<string> output = player.Output;
				Assert.StartsWith("[Player] Turn " + (turn + 3) + ": ", output[output.FindIndex(loading + 1, line => line.StartsWith("[Player] Turn "))]);

				// The record plays back the same turns, cards and moves.
				Assert.True(ConsoleTests.PressUntil(player, "ButtonButtonPause", "[Player] Top page: PauseMini"));
				Assert.Contains("Started record game playback: rec", ConsoleTests.Type(player, "PlayRecordGame rec", "[Player] Top page: PageVisWorld"));
				int playing = player.Output.LastIndexOf("Started record game playback: rec");
				player.Enter("press ButtonPanelConsole.CloseButton");
				player.Enter("press ButtonRecordGameControl.ButtonStop");
				Stopwatch clock = Stopwatch.StartNew();
				while (BattleLines(player.Output, playing, player.Output.Count).Count < record.Count && clock.Elapsed.TotalSeconds < 240) {
					Thread.Sleep(20);
				}
				Assert.Equal(record, BattleLines(player.Output, playing, player.Output.Count).Take(record.Count));
				savegame = Path.Combine(player.PersistentDataPath, "Savegames", "game.TangoSave");
			}

			using (PlayerProcess player = new PlayerProcess(cFrames)) {
				Directory.CreateDirectory(Path.Combine(player.PersistentDataPath, "Savegames"));
				File.Copy(savegame, Path.Combine(player.PersistentDataPath, "Savegames", "game.TangoSave"));
				StartBattle(player, "load.test@example.com");
				Assert.Contains("Error: Failed to load game: nosuchgame", ConsoleTests.Type(player, "LoadGame nosuchgame", "[Player] Top page: PageBlade"));
				int loading = player.Output.Count - 1;
				Assert.Contains("Loaded game: game", ConsoleTests.Type(player, "LoadGame game", "[Player] Top page: PageVisWorld"));
				player.Enter("press ButtonPanelConsole.CloseButton");
				Assert.True(PlayUntil(player, loading, "[Player] Game over: ", 600) >= 0);
				List<string> output = player.Output;
				Assert.StartsWith("[Player] Turn " + (turn + 3) + ": ", output[output.FindIndex(loading + 1, line => line.StartsWith("[Player] Turn "))]);
			}
		}

		/// <summary>
		/// Signs in on a fresh persistent folder, starts the first solo level the blade page launches
		/// and opens the pause menu.
		/// </summary>
		static void StartBattle(PlayerProcess player, string email)
		{
			Assert.True(player.WaitFor("[Player] Top page: PageEmail"));
			player.Enter(email);
			player.Enter("press ButtonPauseMainMenuButton");
			Assert.True(player.WaitFor("[Player] Top page: OkDialog"));
			player.Enter("press ButtonOkDialog.Button0");
			Assert.True(player.WaitFor("[Player] Top page: VSIntro"));
			Assert.True(ConsoleTests.PressUntil(player, "ButtonVSIntro.ReadyButton", "[Player] Turn "));
			Assert.True(ConsoleTests.PressUntil(player, "ButtonButtonPause", "[Player] Top page: PauseMini"));
		}

		/// <summary>
		/// Closes the console and the pause menu; the index of the battle's page on top again.
		/// </summary>
		static int Resume(PlayerProcess player)
		{
			player.Enter("press ButtonPanelConsole.CloseButton");
			Assert.True(ConsoleTests.PressUntil(player, "ButtonPauseMiniCloseButton", "[Player] Top page: PageVisWorld"));
			return player.Output.FindLastIndex(line => line == "[Player] Top page: PageVisWorld");
		}

		/// <summary>
		/// Types the turn's lines (SoloBattle.TurnLines) now and at the start of each of the human's
		/// turns after line from, until a line starting with text follows: its index, or -1.
		/// </summary>
		static int PlayUntil(PlayerProcess player, int from, string text, int seconds = 300)
		{
			int typed = 0;
			Stopwatch clock = Stopwatch.StartNew();
			while (clock.Elapsed.TotalSeconds < seconds) {
				List<string> output = player.Output;
				int found = output.FindIndex(from + 1, line => line.StartsWith(text));
				if (found >= 0) {
					return found;
				}
				int humanTurns = 1 + output.FindAll(line => line.StartsWith("[Player] Turn ") && line.EndsWith("(human)")).Count - output.GetRange(0, from + 1).FindAll(line => line.StartsWith("[Player] Turn ") && line.EndsWith("(human)")).Count;
				for (; typed < humanTurns; typed++) {
					foreach (string line in SoloBattle.TurnLines(typed + 1)) {
						player.Enter(line);
					}
				}
				Thread.Sleep(20);
			}
			return -1;
		}

		static int LastTurn(List<string> output)
		{
			string line = output.FindLast(l => l.StartsWith("[Player] Turn "));
			return int.Parse(line.Substring("[Player] Turn ".Length, line.IndexOf(':') - "[Player] Turn ".Length));
		}

		/// <summary>
		/// The battle's lines (turns, cards played, moves and attacks, the winner) from line from on,
		/// before line to.
		/// </summary>
		static List<string> BattleLines(List<string> output, int from, int to)
		{
			return output.GetRange(from + 1, to - from - 1).FindAll(line => line.StartsWith("[Player] ") && (line.Contains(" (human)") || line.Contains(" (AI)")));
		}
	}
}
