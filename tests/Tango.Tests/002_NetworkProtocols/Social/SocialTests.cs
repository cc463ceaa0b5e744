using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Tango.Tests
{
	/// <summary>
	/// The social job from the start, through the master server stand-in (stubs/MasterServer,
	/// started on free ports): two players sign in with new emails and play their first level, each
	/// takes a nickname; A asks B to be friends by B's nickname and B accepts; A is refused an empty
	/// guild name and founds a guild, B is refused the same name, finds the guild and applies, A
	/// accepts, both see the two members and the guild leaderboard shows the guild; a chat line A
	/// types shows in B's chat panel; A hosts a friendly game for B, B accepts and both play the same
	/// game on the game server.
	/// </summary>
	public class SocialTests
	{
		[Fact]
		public void FriendsGuildChatAndFriendlyGameThroughTheMasterServer()
		{
			using (MasterServerProcess server = new MasterServerProcess())
			using (PlayerProcess a = new PlayerProcess(-1, server.Settings))
			using (PlayerProcess b = new PlayerProcess(-1, server.Settings)) {
				Task<string> aName = Task.Run(() => MetaJobs.SignInPastFirstLevel(a, "alpha@example.com") ? TakeNickname(a, "Alpha") : null);
				Task<string> bName = Task.Run(() => MetaJobs.SignInPastFirstLevel(b, "bravo@example.com") ? TakeNickname(b, "Bravo") : null);
				string alpha = aName.Result;
				string bravo = bName.Result;
				Assert.NotNull(alpha);
				Assert.NotNull(bravo);

				// 1. A friend request by nickname, accepted: each one's friends list shows the other.
				int aFrom = OpenSocial(a);
				a.Enter("press ButtonButton.Friends.AddFriendButton");
				Assert.True(MetaJobs.WaitAfter(a, aFrom, "[Player] Top page: PageAddFriends", 30) >= 0);
				a.Enter("press ButtonButton.Friends.FriendRequestCreate.Title");
				Assert.True(MetaJobs.WaitAfter(a, aFrom, "  Friends.FriendRequestCreate.Instructions", 30) >= 0);
				a.Enter(bravo);
				int sent = MetaJobs.WaitAfter(a, aFrom, "  Friends.CreateFriend.RequestSent", 30);
				Assert.True(sent >= 0);
				a.Enter("press ButtonOkDialog.Button0");
				int bFrom = OpenSocial(b);
				Assert.True(ShowUntil(b, bFrom, "Friends.FriendRequests", alpha));
				b.Enter("press ButtonPageSocial.RequestAcceptButton");
				Assert.True(ShowUntil(b, bFrom, "Friends.Friends", alpha));
				Assert.True(ShowUntil(a, sent, "Friends.Friends", bravo));

				// 2. Guilds: an empty name refused by the page, a taken one by the server; founded,
				// found, applied to, the application accepted; both members seen; the leaderboard.
				a.Enter("press ButtonPageSocial.PageSocial.ButtonGuild.Button.PageSocial.ButtonGuild");
				a.Enter("press ButtonButton.Guild.ButtonCreate");
				aFrom = MetaJobs.WaitAfter(a, sent, "[Player] Top page: GuildCreate", 30);
				Assert.True(aFrom >= 0);
				a.Enter("press ButtonButton.GuildCreate.ButtonCreate");
				Assert.True(MetaJobs.WaitAfter(a, aFrom, "  Guild.Create.EmptyName", 30) >= 0);
				a.Enter("Knights");
				int tag = server.Output.Count - 1;
				a.Enter("KNT");
				// The create button takes the name and tag once the server has checked both.
				Assert.True(WaitAfter(server, tag, "[MasterServer] -> account ", " ResponseCheckGuildTag") >= 0);
				System.Threading.Thread.Sleep(1000);
				a.Enter("press ButtonOpenStatusRequest");
				a.Enter("press ButtonButton.GuildCreate.ButtonCreate");
				Assert.True(ShowUntil(a, aFrom, "[KNT] Knights", alpha));

				b.Enter("press ButtonPageSocial.PageSocial.ButtonGuild.Button.PageSocial.ButtonGuild");
				b.Enter("press ButtonButton.Guild.ButtonCreate");
				bFrom = MetaJobs.WaitAfter(b, bFrom, "[Player] Top page: GuildCreate", 30);
				Assert.True(bFrom >= 0);
				b.Enter("knights");
				Assert.True(MetaJobs.WaitAfter(b, bFrom, "  knights cannot be used: it is empty or another guild holds it.", 30) >= 0);
				b.Enter("press ButtonGuildCreate.TitleBar.CloseButton");
				b.Enter("press ButtonButton.Guild.ButtonSearch");
				Assert.True(MetaJobs.WaitAfter(b, bFrom, "  GuildSearch.Instructions", 30) >= 0);
				b.Enter("Kni");
				Assert.True(ShowUntil(b, bFrom, "Guild.NoGuild", "[KNT] Knights"));
				b.Enter("press ButtonButton.");
				Assert.True(ShowUntil(a, aFrom, "Guild.Application.Details.Title", bravo));
				a.Enter("press ButtonPageSocial.ApplicationAcceptButton");
				Assert.True(ShowUntil(a, aFrom, "[KNT] Knights", alpha, bravo));
				Assert.True(ShowUntil(b, bFrom, "[KNT] Knights", alpha, bravo));
				a.Enter("press ButtonButton.Guild.ButtonLeaderboard");
				aFrom = MetaJobs.WaitAfter(a, aFrom, "[Player] Top page: PageGuildLeaderboard", 30);
				Assert.True(aFrom >= 0);
				Assert.True(ShowUntil(a, aFrom, "Social.GuildLeaderboard.Top20", "[KNT] Knights"));

				// 3. A chat line typed by A shows in B's chat panel.
				a.Enter("press ButtonPageGuildLeaderboard.TitleBar.CloseButton");
				a.Enter("press PageSocial.Chat.CommandLineEntry");
				Assert.True(MetaJobs.WaitAfter(a, aFrom, "[Player] Top page: PageKeyboard", 30) >= 0);
				a.Enter("Hello from " + alpha);
				Assert.True(ShowUntil(b, bFrom, "Social.WelcomeToGlobalChat", "Hello from " + alpha));

				// 4. A hosts a friendly game for B from B's details (the friend's row in the list),
				// B accepts the invite, and both play the same game on the game server.
				aFrom = a.Output.Count - 1;
				a.Enter("press ButtonPageSocial.PageSocial.ButtonFriends.Button.PageSocial.ButtonFriends");
				Assert.True(ShowUntil(a, aFrom, "Friends.Friends", bravo));
				a.Enter("touch 565 776");
				Assert.True(MetaJobs.WaitAfter(a, aFrom, "[Player] Top page: FriendDetails", 30) >= 0);
				int games = server.Output.Count - 1;
				a.Enter("press ButtonButton.FriendDetails.FriendlyGameButton");
				Assert.True(WaitAfter(server, games, "[MasterServer] Friendly game offered by " + alpha + " to " + bravo) >= 0);
				// The invite is a corner panel over B's blade page (not blocking, so never the top
				// page): its accept button is pressed once it is up.
				int accepted = -1;
				for (int i = 0; i < 30 && accepted < 0; i++) {
					b.Enter("press ButtonPageFriendlyGameInviteAcceptButton");
					System.Threading.Thread.Sleep(1000);
					accepted = server.Output.FindIndex(games + 1, line => line.EndsWith(" RequestAcceptFriendlyGame"));
				}
				Assert.True(accepted >= 0);
				int game = WaitAfter(server, games, "[MasterServer] Game ");
				Assert.True(game >= 0);
				string gameId = server.Output[game].Split(' ')[2];
				Assert.True(WaitAfter(server, game, "[MasterServer] Game " + gameId + ": " + alpha + " connected as player ") >= 0);
				Assert.True(WaitAfter(server, game, "[MasterServer] Game " + gameId + ": " + bravo + " connected as player ") >= 0);
				Assert.True(MetaJobs.WaitAfter(a, aFrom, "[Player] Turn 1: ", 120) >= 0);
				Assert.True(MetaJobs.WaitAfter(b, bFrom, "[Player] Turn 1: ", 120) >= 0);
			}
		}

		/// <summary>
		/// Presence toasts: B and C, A's friends, leave at once; A shows a toast for each, the second
		/// once the first has had its time.
		/// </summary>
		[Fact]
		public void TwoFriendsLeavingAtOnceShowTwoToasts()
		{
			using (MasterServerProcess server = new MasterServerProcess())
			using (PlayerProcess a = new PlayerProcess(-1, server.Settings))
			using (PlayerProcess b = new PlayerProcess(-1, server.Settings))
			using (PlayerProcess c = new PlayerProcess(-1, server.Settings)) {
				PlayerProcess[] players = { a, b, c };
				string[] names = players.Select((player, i) => Task.Run(() => MetaJobs.SignInPastFirstLevel(player, "toast" + i + "@example.com") ? TakeNickname(player, "Toast" + i) : null)).ToList().Select(task => task.Result).ToArray();
				Assert.True(names.All(name => name != null));

				// B, then C, asks A to be friends by A's nickname, and A accepts.
				int aFrom = OpenSocial(a);
				for (int i = 1; i < 3; i++) {
					int from = OpenSocial(players[i]);
					players[i].Enter("press ButtonButton.Friends.AddFriendButton");
					Assert.True(MetaJobs.WaitAfter(players[i], from, "[Player] Top page: PageAddFriends", 30) >= 0);
					players[i].Enter("press ButtonButton.Friends.FriendRequestCreate.Title");
					Assert.True(MetaJobs.WaitAfter(players[i], from, "  Friends.FriendRequestCreate.Instructions", 30) >= 0);
					players[i].Enter(names[0]);
					Assert.True(MetaJobs.WaitAfter(players[i], from, "  Friends.CreateFriend.RequestSent", 30) >= 0);
					players[i].Enter("press ButtonOkDialog.Button0");
					Assert.True(ShowUntil(a, aFrom, "Friends.FriendRequests", names[i]));
					a.Enter("press ButtonPageSocial.RequestAcceptButton");
					Assert.True(ShowUntil(players[i], from, "Friends.Friends", names[0]));
				}

				int left = a.Output.Count - 1;
				b.Enter("quit");
				c.Enter("quit");
				int first = MetaJobs.WaitAfter(a, left, "[Player] Top page: FPageToast", 30);
				Assert.True(first >= 0);
				Assert.True(MetaJobs.WaitAfter(a, first, "[Player] Top page: FPageToast", 10) >= 0);
			}
		}

		/// <summary>
		/// The options page's nickname, as the options test types it (after the name the new account
		/// got); gives the nickname the server applied, null if none.
		/// </summary>
		static string TakeNickname(PlayerProcess player, string nickname)
		{
			int from = player.Output.Count - 1;
			player.Enter("press ButtonPageBlade.ButtonOptions");
			player.Enter("press ButtonPregameOptions.PregameOptions.ButtonAccount.Button.PregameOptions.ButtonAccount");
			player.Enter("press ButtonButton_Persona.ChangeNick");
			if (MetaJobs.WaitAfter(player, from, "[Player] Top page: PageNick", 30) < 0) {
				return null;
			}
			player.Enter("press PageNick.NicknameEntry");
			if (MetaJobs.WaitAfter(player, from, "[Player] Top page: PageKeyboard", 30) < 0) {
				return null;
			}
			player.Enter(nickname);
			int set = MetaJobs.WaitAfter(player, from, "[Player] Meta: SetNickname -> Success (", 30);
			if (set < 0 || MetaJobs.WaitAfter(player, from, "[Player] Top page: PageBlade", 30) < 0) {
				return null;
			}
			string line = player.Output[set];
			return line.Substring(line.IndexOf('(') + 1).TrimEnd(')');
		}

		/// <summary>
		/// The blade's social page; gives the output line it came in at.
		/// </summary>
		static int OpenSocial(PlayerProcess player)
		{
			int from = player.Output.Count - 1;
			player.Enter("press PageBlade.ButtonSocial");
			int social = MetaJobs.WaitAfter(player, from, "[Player] Blade page: PageSocial", 30);
			Assert.True(social >= 0);
			return social;
		}

		/// <summary>
		/// Prints the pages again (a typed "show") until one page's print after the output line at
		/// index from holds the title line and each of the lines, as the pages' lists fill from the
		/// server's answers; false if none does in time.
		/// </summary>
		static bool ShowUntil(PlayerProcess player, int from, string title, params string[] lines)
		{
			for (int i = 0; i < 30; i++) {
				player.Enter("show");
				System.Threading.Thread.Sleep(1000);
				List<string> output = player.Output;
				for (int start = output.FindIndex(from + 1, line => line.StartsWith("[Player] ")); start >= 0; start = output.FindIndex(start + 1, line => line.StartsWith("[Player] "))) {
					int end = output.FindIndex(start + 1, line => line.StartsWith("[Player] "));
					List<string> shown = output.GetRange(start, (end < 0 ? output.Count : end) - start);
					if (shown.Contains("  " + title) && lines.All(line => shown.Contains("  " + line))) {
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Waits until a line of the server's output starting with text (and ending with end) comes
		/// after the line at index from, and gives its index; -1 if none comes in time.
		/// </summary>
		static int WaitAfter(MasterServerProcess server, int from, string text, string end = "")
		{
			for (int i = 0; i < 600; i++) {
				int found = server.Output.FindIndex(from + 1, line => line.StartsWith(text) && line.EndsWith(end));
				if (found >= 0) {
					return found;
				}
				System.Threading.Thread.Sleep(100);
			}
			return -1;
		}
	}
}
