using System;
using System.Collections.Generic;
using Xunit;

namespace Tango.Tests
{
	/// <summary>
	/// The quests and rewards job from the start: past the first level, a visit to the store
	/// completes the VisitStore quest, which is claimed on the quest page (FPageQuest); then the
	/// Multiplayer page's reward chest is claimed and opened onto the rewards page.
	/// </summary>
	public class QuestsTests
	{
		[Fact]
		public void QuestAndRewardChestClaimed()
		{
			using (PlayerProcess player = new PlayerProcess(2000000)) {
				Assert.True(MetaJobs.SignInPastFirstLevel(player));
				int from = player.Output.Count - 1;
				int viewed = CraftingTests.PressUntil(player, from, "[Player] Meta: FMetaCommandUIViewed -> Success", "PageBlade.ButtonStore");
				Assert.True(viewed >= 0);
				Assert.True(CraftingTests.PressUntil(player, viewed, "[Player] Blade page: Quest", "PageBlade.DailyQuests") >= 0);
				int redeemed = CraftingTests.PressUntil(player, viewed, "Quest 'VisitStore' Redeemed", "ButtonRedeemButton");
				Assert.True(redeemed >= 0);
				Assert.True(MetaJobs.WaitAfter(player, viewed, "[Player] Meta: FMetaCommandRedeemQuest -> Success", 10) >= 0);

				// The quest page then shows the reward on a quick rewards page, which closes by itself.
				int back = CraftingTests.PressUntil(player, redeemed, "[Player] Blade page: Multiplayer", "PageBlade.ButtonMultiplayer");
				Assert.True(back >= 0);
				int claimed = CraftingTests.PressUntil(player, back, "[Player] Meta: FMetaCommandClaimRewardChest -> Success", "ButtonMultiplayer.SnackBoxButton");
				Assert.True(claimed >= 0);
				Assert.True(MetaJobs.WaitAfter(player, claimed, "[Player] Meta: FMetaCommandOpenPack -> Success", 10) >= 0);
				Assert.True(MetaJobs.WaitAfter(player, back, "[Player] Top page: Rewards", 10) >= 0);

				// The redeemed quest cools down for an hour, so the blade page tells the server of no
				// cooldown's end meanwhile.
				Assert.DoesNotContain(player.Output, line => line.StartsWith("[Player] Meta: FMetaCommandUpdateQuest"));
			}
		}
	}
}
