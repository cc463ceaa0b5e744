using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Tango.Tests
{
	/// <summary>
	/// The way to the meta game's screens for the meta jobs' tests: a fresh player signs
	/// in on the first-start email page, wins the first solo level the blade page launches (which
	/// sets FTUEDone), leaves the rewards page and is back on the blade page, whose buttons then
	/// lead to the collection, store, quests, options ...
	/// </summary>
	public static class MetaJobs
	{
		/// <summary>
		/// Signs a fresh player in with the email and plays the first level through to the blade page
		/// (the PlayerProcess of a test, just started). False if a step does not come in time.
		/// </summary>
		public static bool SignInPastFirstLevel(PlayerProcess player, string email = "meta.jobs@example.com")
		{
			if (!player.WaitFor("[Player] Top page: PageEmail")) {
				return false;
			}

			// The email and its Submit are typed again until the sign-in's dialog comes: while the
			// email page is still coming in, a typed line or a press can miss it (then an empty
			// email is refused with a dialog of its own).
			bool signedIn = false;
			for (int i = 0; i < 10 && !signedIn; i++) {
				int from = player.Output.Count - 1;
				player.Enter(email);
				player.Enter("press ButtonPauseMainMenuButton");
				int dialog = WaitAfter(player, from, "[Player] Top page: OkDialog", 3);
				signedIn = dialog >= 0 && WaitAfter(player, dialog, "  Signed in", 1) == dialog + 1;
				if (dialog >= 0) {
					player.Enter("press ButtonOkDialog.Button0");
				}
			}
			if (!signedIn) {
				return false;
			}
			return player.WaitFor("[Player] Top page: PageBlade") && SoloBattle.PlayToRewards(player, 600) && LeaveRewards(player);
		}

		/// <summary>
		/// From the rewards page after a game back to the blade page; false if it does not come in time.
		/// </summary>
		public static bool LeaveRewards(PlayerProcess player)
		{
			// The rewards page's Continue takes presses once its rewards are shown; the game is
			// then left through the load page to the blade page.
			int rewards = player.Output.LastIndexOf("[Player] Top page: Rewards");
			int load = -1;
			for (int i = 0; i < 30 && load < 0; i++) {
				player.Enter("press ButtonRewards.ContinueButton");
				load = WaitAfter(player, rewards, "[Player] Top page: PageLoad", 2);
			}
			int blade = load < 0 ? -1 : WaitAfter(player, load, "[Player] Top page: PageBlade", 60);
			if (blade < 0) {
				return false;
			}

			// Back on the blade page its welcome flow shows a teaching dialog, which closes by
			// itself; the blade's buttons take presses once it is gone.
			int teaching = WaitAfter(player, blade, "[Player] Top page: ConversationDialog", 5);
			return teaching < 0 || WaitAfter(player, teaching, "[Player] Top page: PageBlade", 60) >= 0;
		}

		/// <summary>
		/// Waits until a line starting with text comes after the output line at index from, and
		/// gives its index; -1 if none comes in time or the program has stopped.
		/// </summary>
		public static int WaitAfter(PlayerProcess player, int from, string text, int seconds)
		{
			Stopwatch clock = Stopwatch.StartNew();
			while (clock.Elapsed.TotalSeconds < seconds) {
				List<string> output = player.Output;
				for (int i = from + 1; i < output.Count; i++) {
					if (output[i].StartsWith(text)) {
						return i;
					}
				}
				if (output.Exists(line => line.StartsWith("[Player] Stopped after "))) {
					return -1;
				}
				Thread.Sleep(20);
			}
			return -1;
		}
	}
}
