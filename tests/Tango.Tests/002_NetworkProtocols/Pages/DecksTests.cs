using System;
using System.Collections.Generic;
using Xunit;

namespace Tango.Tests
{
	/// <summary>
	/// The decks job through the start: from the blade page the collection's deck editor, a
	/// new deck (its name refused while empty, then its faction and powers), a card dragged from
	/// the inventory into it twice and each copy out of the deck's list back to the inventory
	/// the deck copied and the copy deleted, each answered by the meta server.
	/// </summary>
	public class DecksTests
	{
		/// <summary>
		/// Screen points (pixels, 1920x1080, y up) of the deck builder: the inventory's first card
		/// dragged onto the current deck's list, and the list's first card (its first row, under the
		/// summon cards' separator) dragged left onto the inventory.
		/// </summary>
		const string cDragCardIntoDeck = "drag 425 721 1730 506";
		const string cDragCardOutOfDeck = "drag 1611 748 800 500";

		/// <summary>
		/// The current deck's card count that the deck builder shows ("N/30") once a typed "show"
		/// prints the page again after the output line at index from; -1 if it doesn't come.
		/// </summary>
		static int ShownCardCount(PlayerProcess player, int from)
		{
			player.Enter("show");
			int page = MetaJobs.WaitAfter(player, from, "[Player] Blade page: DeckBuilder", 30);
			// the page's texts are read once its last line, what can be pressed, has come
			MetaJobs.WaitAfter(player, page, "  to press: ", 5);
			List<string> output = player.Output;
			for (int i = page + 1; page >= 0 && i < output.Count && output[i].StartsWith("  "); i++) {
				string[] parts = output[i].Trim().Split('/');
				int count;
				if (parts.Length == 2 && int.TryParse(parts[0], out count) && int.TryParse(parts[1], out _)) {
					return count;
				}
			}
			return -1;
		}

		[Fact]
		public void DeckCreatedEditedCopiedAndDeleted()
		{
			using (PlayerProcess player = new PlayerProcess(1000000)) {
				Assert.True(MetaJobs.SignInPastFirstLevel(player));
				int start = player.Output.Count - 1;
				player.Enter("press PageBlade.ButtonCardCollection");
				Assert.True(MetaJobs.WaitAfter(player, start, "[Player] Blade page: PageCollectionSelector", 30) >= 0);
				// A tap on the list's poster is lost while the list still moves in: tap again.
				Assert.True(CraftingTests.PressUntil(player, start, "[Player] Blade page: PageDeckEditorPicker", "Deck Editor.Poster") >= 0);
				player.Enter("press AddDeck");
				Assert.True(MetaJobs.WaitAfter(player, start, "[Player] Top page: PageCreateDeck", 30) >= 0);

				// Escape empties the suggested name, Return asks for the next step: refused.
				player.Enter("press FactionEntry.Poster");
				player.Enter("\u001b");
				player.Enter("");
				int error = MetaJobs.WaitAfter(player, start, "[Player] Top page: GenericError", 30);
				Assert.True(error >= 0);
				Assert.Equal(error + 1, MetaJobs.WaitAfter(player, error, "  Please give your deck a name.", 5));

				// A typed name and Return go on to the powers, whose Create makes the deck.
				player.Enter("Test Deck");
				Assert.True(MetaJobs.WaitAfter(player, error, "[Player] Top page: PageHousePowerPicker", 30) >= 0);
				player.Enter("press ButtonPageHousePowerPicker.CreateButton");
				Assert.True(MetaJobs.WaitAfter(player, error, "[Player] Meta: FMetaCommandCreateDeck -> Success", 30) >= 0);
				Assert.True(MetaJobs.WaitAfter(player, error, "[Player] Blade page: DeckBuilder", 30) >= 0);

				// The two powers are added to the new deck, then the card dragged in twice.
				int powers = MetaJobs.WaitAfter(player, error, "[Player] Meta: FMetaCommandAddCardToDeck -> Success", 30);
				int added = MetaJobs.WaitAfter(player, powers, "[Player] Meta: FMetaCommandAddCardToDeck -> Success", 30);
				for (int i = 0; i < 2; i++) {
					Assert.True(added >= 0);
					player.Enter(cDragCardIntoDeck);
					added = MetaJobs.WaitAfter(player, added, "[Player] Meta: FMetaCommandAddCardToDeck -> Success", 30);
				}
				Assert.True(added >= 0);
				Assert.Equal(2, ShownCardCount(player, added));

				// Each drag out of the deck's list takes one copy out of the deck.
				int changed = added;
				for (int count = 1; count >= 0; count--) {
					player.Enter(cDragCardOutOfDeck);
					changed = MetaJobs.WaitAfter(player, changed, "[Player] Meta: FMetaCommandRemoveCardFromDeck -> Success", 30);
					Assert.True(changed >= 0);
					Assert.Equal(count, ShownCardCount(player, changed));
				}

				// The current deck's menu copies the deck under the name typed on the keyboard page,
				// then deletes the copy (the deck builder's current deck) after its Yes.
				player.Enter("press ButtonButton.DeckBuilder.CurrentDeck.ButtonSuggestCards");
				Assert.True(MetaJobs.WaitAfter(player, changed, "[Player] Top page: PageDeckBuilderCurrentDeckMenu", 30) >= 0);
				player.Enter("press PageDeckBuilderCurrentDeckMenu.NameEntry");
				int keyboard = MetaJobs.WaitAfter(player, changed, "[Player] Top page: PageKeyboard", 30);
				Assert.True(keyboard >= 0);
				player.Enter(" Copy");
				int named = MetaJobs.WaitAfter(player, keyboard, "[Player] Top page: PageDeckBuilderCurrentDeckMenu", 30);
				Assert.True(named >= 0);
				player.Enter("press ButtonPageDeckBuilderCurrentDeckMenu.DeckBuilder.CurrentDeckMenu.Copy");
				int copied = MetaJobs.WaitAfter(player, named, "[Player] Meta: FMetaCommandCopyDeck -> Success", 30);
				Assert.True(copied >= 0);
				player.Enter("press ButtonButton.DeckBuilder.CurrentDeck.ButtonSuggestCards");
				Assert.True(MetaJobs.WaitAfter(player, copied, "[Player] Top page: PageDeckBuilderCurrentDeckMenu", 30) >= 0);
				player.Enter("press ButtonPageDeckBuilderCurrentDeckMenu.DeckBuilder.CurrentDeckMenu.Delete");
				Assert.True(MetaJobs.WaitAfter(player, copied, "[Player] Top page: OkDialog", 30) >= 0);
				player.Enter("press ButtonOkDialog.Button0");
				Assert.True(MetaJobs.WaitAfter(player, copied, "[Player] Meta: FMetaCommandDeleteDeck -> Success", 30) >= 0);
			}
		}
	}
}
