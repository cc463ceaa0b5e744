using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Xunit;

namespace Tango.Tests
{
	/// <summary>
	/// The solo battle job through the start (stubs/Player in a process of its own, PlayerProcess): sign in
	/// on the first-start email page, the blade page starts the first solo level, play the battle
	/// against the AI with typed lines (drags of hand cards onto summon tiles, drags of units
	/// towards the enemy, the end-turn button and its "unfinished turn" dialog), for a bounded
	/// number of frames, until the game is over and the rewards page is on top.
	/// </summary>
	public class SoloBattleTests
	{
		/// <summary>
		/// The frames the player runs; the level ends well within them (its map burns a crystal for
		/// each card drawn from an empty pile, and the FTUE enemy's deck is four cards).
		/// </summary>
		const int cFrames = 100000;

		/// <summary>
		/// A bound on the wall-clock time as well, for a slow machine.
		/// </summary>
		const int cSeconds = 600;

		[Fact]
		public void SoloBattleFromTheBladePageEndsWithAWinner()
		{
			using (PlayerProcess player = new PlayerProcess(cFrames)) {
				Assert.True(player.WaitFor("[Player] Top page: PageEmail"));
				player.Enter("solo.test@example.com");
				player.Enter("press ButtonPauseMainMenuButton");
				Assert.True(player.WaitFor("[Player] Top page: OkDialog"));
				player.Enter("press ButtonOkDialog.Button0");
				Assert.True(player.WaitFor("[Player] Top page: PageBlade"));

				// A new player's first solo level (the FTUE campaign's MapStoryFTUE001) is launched
				// from the blade page by its welcome flow.
				bool over = SoloBattle.PlayToRewards(player, cSeconds);
				Assert.True(over);
				List<string> log = player.Output;
				Assert.Contains(log, line => line.StartsWith("[Player] Game over: ") && line.EndsWith(") won"));
				Assert.Contains(log, line => line.StartsWith("[Player] Player1 (human) played "));
				Assert.Contains(log, line => line.StartsWith("[Player] Turn ") && line.EndsWith("(AI)"));
			}
		}
	}

	/// <summary>
	/// Plays the solo level the blade page has just launched, through typed lines only, until the
	/// rewards page is on top: the versus intro's Ready, then at the start of each of the human's
	/// turns the turn's lines (TurnLines). False if the level does not start or does not end in
	/// time. Other tests that need a played (won) first level can use it after signing in.
	/// </summary>
	public static class SoloBattle
	{
		/// <summary>
		/// Screen points (pixels, 1920x1080) of the battle: the cards of the hand lie along the
		/// bottom, centred at x 1229, 153 apart; the board's tiles (column, row) as the world camera
		/// shows them; the human's summon columns are 0 and 1.
		/// </summary>
		static readonly float[] cHandX = { 922f, 999f, 1076f, 1153f, 1229f, 1306f, 1383f, 1459f, 1536f };
		const float cHandY = 80f;
		static readonly float[] cRowY = { 292f, 461f, 615f, 754f, 880f };
		static readonly float[][] cColumnX = {
			new float[] { 141f, 375f, 609f, 843f, 1077f, 1311f, 1545f, 1779f },
			new float[] { 183f, 405f, 627f, 849f, 1071f, 1293f, 1515f, 1737f },
			new float[] { 221f, 432f, 643f, 854f, 1066f, 1277f, 1488f, 1699f },
			new float[] { 255f, 456f, 658f, 859f, 1061f, 1262f, 1464f, 1665f },
			new float[] { 286f, 479f, 671f, 864f, 1056f, 1249f, 1441f, 1634f },
		};
		static readonly int[] cSummonRows = { 0, 1, 3, 4 };

		/// <summary>
		/// The turn in which a player in the second seat concedes, and the lines that end a turn or
		/// concede through the pause page.
		/// </summary>
		const int cConcedeRound = 5;
		static readonly string[] cEndTurnLines = { "press ButtonEndTurnButton.TurnButton", "press ButtonUnfinishedTurnDialog.Button0" };
		static readonly string[] cConcedeLines = { "press ButtonButtonPause", "press ButtonPauseMiniMainMenuButton", "press ButtonOkDialog.Button0" };

		static string Tile(int column, int row)
		{
			return ((int)cColumnX[row][column]) + " " + ((int)cRowY[row]);
		}

		/// <summary>
		/// One turn's typed lines: each hand card onto a free summon tile, each unit of the summon
		/// columns two tiles on, units further on one tile on (a move, or an attack when an enemy
		/// stands there), the units beside the enemy's crystal onto it, then the end-turn button and
		/// the dialog's Yes if the turn was unfinished. A player in the second seat (a game between
		/// two players) only ends its turns, and concedes in its cConcedeRound'th turn through the
		/// pause page (these lines do not always bring the first seat's units to the crystal).
		/// </summary>
		public static List<string> TurnLines(int round, bool secondSeat = false)
		{
			if (secondSeat) {
				return new List<string>(round >= cConcedeRound ? cConcedeLines : cEndTurnLines);
			}
			List<string> lines = new List<string>();
			for (int i = 0; i < cHandX.Length; i++) {
				int row = cSummonRows[(round + i) % cSummonRows.Length];
				lines.Add("drag " + (int)cHandX[i] + " " + (int)cHandY + " " + Tile(1 - (i / cSummonRows.Length) % 2, row));
			}
			for (int column = 6; column >= 0; column--) {
				foreach (int row in new int[] { 0, 1, 2, 3, 4 }) {
					if (column == 0 && row == 2) {
						continue;
					}
					lines.Add("drag " + Tile(column, row) + " " + Tile(Math.Min(column + (column < 2 ? 2 : 1), 7), row));
				}
			}
			foreach (int row in new int[] { 1, 3 }) {
				lines.Add("drag " + Tile(7, row) + " " + Tile(7, 2));
			}
			lines.AddRange(cEndTurnLines);
			return lines;
		}

		public static bool PlayToRewards(PlayerProcess player, int seconds, int from = -1)
		{
			// The versus intro waits for the player's Ready, which starts the first turn (the
			// button takes presses once the page has come in). (A game on the game server puts
			// the intro on top before the battle's page.)
			// Both players of a game on the game server must be ready before the first turn.
			Stopwatch clock = Stopwatch.StartNew();
			if (MetaJobs.WaitAfter(player, from, "[Player] Top page: VSIntro", seconds) < 0) {
				return false;
			}
			bool firstTurn = false;
			while (!firstTurn && clock.Elapsed.TotalSeconds < seconds) {
				player.Enter("press ButtonVSIntro.ReadyButton");
				firstTurn = MetaJobs.WaitAfter(player, from, "[Player] Turn ", 1) >= 0;
			}
			if (!firstTurn) {
				return false;
			}

			// Each time the human's turn starts the turn's lines are typed; the AI answers in its
			// own turns.
			bool over = false;
			bool stopped = false;
			int turnsPlayed = 0;
			Stopwatch typed = Stopwatch.StartNew();
			while (!over && !stopped && clock.Elapsed.TotalSeconds < seconds) {
				List<string> output = player.Output.Skip(from + 1).ToList();
				over = output.Contains("[Player] Top page: Rewards");
				stopped = output.Exists(line => line.StartsWith("[Player] Stopped after "));
				List<string> turns = output.FindAll(line => line.StartsWith("[Player] Turn "));
				List<string> humanTurns = turns.FindAll(line => line.EndsWith("(human)"));
				bool secondSeat = humanTurns.Count > 0 && humanTurns[0].EndsWith("2 (human)");
				// A press of the second seat can come while its turn's start is still shown, and is
				// then lost: its lines are typed again while the turn stays its own.
				bool typeAgain = secondSeat && turns[turns.Count - 1].EndsWith("(human)") && typed.Elapsed.TotalSeconds > 10
					&& !output.Exists(line => line.StartsWith("[Player] Game over: "));
				if (!over && !stopped && (humanTurns.Count > turnsPlayed || typeAgain)) {
					turnsPlayed = humanTurns.Count;
					typed.Restart();
					foreach (string line in TurnLines(turnsPlayed, secondSeat)) {
						player.Enter(line);
					}
				}
				Thread.Sleep(20);
			}
			return over;
		}
	}
}
