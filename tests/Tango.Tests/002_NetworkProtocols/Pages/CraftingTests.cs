using System;
using System.Collections.Generic;
using Xunit;

namespace Tango.Tests
{
	/// <summary>
	/// The crafting job from the start: past the first level, the Multiplayer page's crafting
	/// station (FPanelCraftingSimple) opens the collection's craftable cards; a card's craft button
	/// leads to the direct-buy page, whose Buy starts the recipe (FPageCrafting), the meta server
	/// completes it and its egg starts incubating; the craft button again offers the fast-forward,
	/// and the crafted card is collected onto the rewards page.
	/// </summary>
	public class CraftingTests
	{
		[Fact]
		public void CraftStartedFastForwardedAndCollected()
		{
			using (PlayerProcess player = new PlayerProcess(2000000)) {
				Assert.True(MetaJobs.SignInPastFirstLevel(player));

				// The blade page shows the Multiplayer page already (its mode after the first level).
				int from = player.Output.Count - 1;
				player.Enter("press PageBlade.ButtonMultiplayer");
				player.Enter("press ButtonCraftingStation.Background");
				Assert.True(MetaJobs.WaitAfter(player, from, "[Player] Blade page: PageCollection", 30) >= 0);
				int buy = PressUntil(player, from, "[Player] Top page: PageDirectBuy", "ArcherCard1", "ButtonDirectBuyButton");
				Assert.True(buy >= 0);
				int egg = PressUntil(player, buy, "Egg incubation started.", "ButtonButton.PageDirectBuy.ButtonBuy");
				Assert.True(egg >= 0);
				Assert.True(MetaJobs.WaitAfter(player, buy, "Recipe Crafted", 1) >= 0);

				int skip = PressUntil(player, egg, "[Player] Top page: CraftingSkipDialog", "ButtonDirectBuyButton");
				Assert.True(skip >= 0);
				int rewards = PressUntil(player, skip, "[Player] Top page: Rewards", "ButtonCraftingSkipDialog.Button0");
				Assert.True(rewards >= 0);
				Assert.Contains("   TangoMeta.FMetaChangeCard", player.Output.GetRange(skip, rewards - skip));
				int forward = MetaJobs.WaitAfter(player, skip, "[Player] Meta: FMetaCommandCraftingFastForward -> Success", 30);
				Assert.True(forward >= 0);
				Assert.True(MetaJobs.WaitAfter(player, forward, "[Player] Meta: FMetaCommandCraftingCollect -> Success", 30) >= 0);
			}
		}

		/// <summary>
		/// Presses the nodes in turn until a line starting with text comes after line from (a
		/// press is lost while a page comes in or the connection alert is up); its index, or -1.
		/// </summary>
		internal static int PressUntil(PlayerProcess player, int from, string text, params string[] nodes)
		{
			int found = -1;
			for (int i = 0; i < 10 && found < 0; i++) {
				foreach (string node in nodes) {
					player.Enter("press " + node);
				}
				found = MetaJobs.WaitAfter(player, from, text, 5);
			}
			return found;
		}
	}
}
