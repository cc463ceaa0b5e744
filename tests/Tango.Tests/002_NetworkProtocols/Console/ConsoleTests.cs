using System.Collections.Generic;
using Xunit;

namespace Tango.Tests
{
	/// <summary>
	/// The console job through the start (stubs/Player, PlayerProcess): the debug console (FPageDebug's
	/// FPanelConsole) opened from the battle's pause menu, commands typed on its command line
	/// through the keyboard page, and what FConsole writes for them in the program's log.
	/// </summary>
	public class ConsoleTests
	{
		[Fact]
		public void TypedCommandsWriteTheirOwnOutputToTheLog()
		{
			using (PlayerProcess player = new PlayerProcess(100000)) {
				Assert.True(player.WaitFor("[Player] Top page: PageEmail"));
				player.Enter("console.test@example.com");
				player.Enter("press ButtonPauseMainMenuButton");
				Assert.True(player.WaitFor("[Player] Top page: OkDialog"));
				player.Enter("press ButtonOkDialog.Button0");

				// The blade page's welcome flow starts the first solo level; its pause menu has the
				// console's button.
				Assert.True(player.WaitFor("[Player] Top page: VSIntro"));
				Assert.True(PressUntil(player, "ButtonVSIntro.ReadyButton", "[Player] Turn "));
				Assert.True(PressUntil(player, "ButtonButtonPause", "[Player] Top page: PauseMini"));
				// The pause menu's buttons lie in a row under its title: the first, Close, at 784 948.
				int paused = player.Output.Count - 1;
				player.Enter("touch 784 948");
				Assert.True(MetaJobs.WaitAfter(player, paused, "[Player] Top page: PageVisWorld", 10) >= 0);
				Assert.True(PressUntil(player, "ButtonButtonPause", "[Player] Top page: PauseMini"));

				Assert.Contains("Warning: Nothing to stop -- not currently recording a game", Type(player, "StopRecordGame"));
				Assert.Contains("Error: Unknown command: Bogus", Type(player, "Bogus 1"));
			}
		}

		/// <summary>
		/// Presses the node (again while a page comes in) until a line starting with text follows.
		/// </summary>
		internal static bool PressUntil(PlayerProcess player, string node, string text)
		{
			int from = player.Output.Count - 1;
			for (int i = 0; i < 20; i++) {
				player.Enter("press " + node);
				if (MetaJobs.WaitAfter(player, from, text, 2) >= 0) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Presses the console's command line (first showing the console through the pause menu's
		/// button), types the command on the keyboard page that opens, and gives the output lines
		/// up to the pause menu's return on top (or the line starting with back).
		/// </summary>
		internal static List<string> Type(PlayerProcess player, string command, string back = "[Player] Top page: PauseMini")
		{
			int keyboard = -1;
			for (int i = 0; i < 20 && keyboard < 0; i++) {
				int from = player.Output.Count - 1;
				player.Enter("press PanelConsoleCommandLineEntry");
				keyboard = MetaJobs.WaitAfter(player, from, "[Player] Top page: PageKeyboard", 2);
				if (keyboard < 0 && MetaJobs.WaitAfter(player, from, "[Player] No node named", 1) >= 0) {
					player.Enter("press ButtonPauseMiniConsoleButton");
				}
			}
			Assert.True(keyboard >= 0);
			player.Enter(command);
			int end = MetaJobs.WaitAfter(player, keyboard, back, 60);
			Assert.True(end >= 0);
			return player.Output.GetRange(keyboard, end - keyboard);
		}
	}
}
