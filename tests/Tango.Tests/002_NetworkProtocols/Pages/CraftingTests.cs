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

				// The selected card's craft button comes once the selection is shown.
				player.Enter("press ArcherCard1");
				int buy = -1;
				for (int i = 0; i < 20 && buy < 0; i++) {
					player.Enter("press ButtonDirectBuyButton");
					buy = MetaJobs.WaitAfter(player, from, "[Player] Top page: PageDirectBuy", 1);
				}
				Assert.True(buy >= 0);
				player.Enter("press ButtonButton.PageDirectBuy.ButtonBuy");
				int egg = MetaJobs.WaitAfter(player, buy, "Egg incubation started.", 30);
				Assert.True(egg >= 0);
				Assert.True(MetaJobs.WaitAfter(player, buy, "Recipe Crafted", 1) >= 0);

				player.Enter("press ButtonDirectBuyButton");
				int skip = MetaJobs.WaitAfter(player, egg, "[Player] Top page: CraftingSkipDialog", 30);
				Assert.True(skip >= 0);
				player.Enter("press ButtonCraftingSkipDialog.Button0");
				int rewards = MetaJobs.WaitAfter(player, skip, "[Player] Top page: Rewards", 30);
				Assert.True(rewards >= 0);
				Assert.True(MetaJobs.WaitAfter(player, skip, "[Player] Meta: FMetaCommandCraftingFastForward -> Success", 10) >= 0);
				Assert.True(MetaJobs.WaitAfter(player, skip, "[Player] Meta: FMetaCommandCraftingCollect -> Success", 10) >= 0);
				List<string> log = player.Output.GetRange(skip, rewards - skip);
				Assert.Contains("   TangoMeta.FMetaChangeCard", log);
			}
		}
	}
}
