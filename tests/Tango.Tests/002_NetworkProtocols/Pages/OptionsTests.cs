using System;
using System.IO;
using Xunit;

namespace Tango.Tests
{
	/// <summary>
	/// The options job through the start: from the blade page an avatar chosen and a nickname
	/// typed, each answered by the meta server, a support ticket submitted, and an option of the
	/// options page stored in the player's saved data.
	/// </summary>
	public class OptionsTests
	{
		[Fact]
		public void AvatarNicknameAndOptionStored()
		{
			using (PlayerProcess player = new PlayerProcess(1000000)) {
				Assert.True(MetaJobs.SignInPastFirstLevel(player));
				int start = player.Output.Count - 1;
				player.Enter("press ButtonPageBlade.ResourceNode.Button.Avatar");
				Assert.True(MetaJobs.WaitAfter(player, start, "[Player] Top page: PageAvatarPicker", 30) >= 0);
				player.Enter("press Knight");
				Assert.True(MetaJobs.WaitAfter(player, start, "[Player] Meta: FMetaCommandSetCurrentAvatar -> Success", 30) >= 0);

				// The options page: a gameplay toggle, then the account tab's nickname page, whose
				// entry takes the typed text on the keyboard page and sends it on Return.
				player.Enter("press ButtonPageBlade.ButtonOptions");
				Assert.True(MetaJobs.WaitAfter(player, start, "[Player] Blade page: PregameOptions", 30) >= 0);
				player.Enter("press ButtonButton_Options.WarnUnfinishedTurns");
				player.Enter("press ButtonPregameOptions.PregameOptions.ButtonAccount.Button.PregameOptions.ButtonAccount");
				player.Enter("press ButtonButton_Persona.ChangeNick");
				Assert.True(MetaJobs.WaitAfter(player, start, "[Player] Top page: PageNick", 30) >= 0);
				player.Enter("press PageNick.NicknameEntry");
				Assert.True(MetaJobs.WaitAfter(player, start, "[Player] Top page: PageKeyboard", 30) >= 0);
				player.Enter("Tester");
				int nick = MetaJobs.WaitAfter(player, start, "[Player] Meta: SetNickname -> Success", 30);
				Assert.True(nick >= 0);
				Assert.EndsWith("Tester)", player.Output[nick]);

				// The account tab's support page: a ticket whose send fails (its address has no
				// server here) is dropped, and the page closes back to the blade page.
				player.Enter("press ButtonButton_Persona.SupportButton");
				int support = MetaJobs.WaitAfter(player, nick, "[Player] Top page: PageSupport", 30);
				Assert.True(support >= 0);
				foreach (string entry in new string[] { "Email tester@example.com", "Subject Cards", "Details A card is missing." }) {
					player.Enter("press PageSupport." + entry.Substring(0, entry.IndexOf(' ')) + "Node.TextEntry");
					player.Enter(entry.Substring(entry.IndexOf(' ') + 1));
				}
				player.Enter("press ButtonButton_PageSupport.SubmitButton");
				Assert.True(MetaJobs.WaitAfter(player, support, "[Player] Top page: PageBlade", 30) >= 0);

				player.Enter("quit");
				Assert.True(player.WaitFor("[Player] Stopped after"));
				string saved = File.ReadAllText(Path.Combine(player.PersistentDataPath, "PlayerData_Online.xml"));
				Assert.Contains("<WarnUnfinishedTurns>false</WarnUnfinishedTurns>", saved);
			}
		}
	}
}
