using System;
using System.Collections.Generic;
using Xunit;

namespace Tango.Tests
{
	/// <summary>
	/// The quests and rewards job from the start: past the first level, a visit to the store
	/// completes the VisitStore quest, which is claimed on the quest page (FPageQuest) and shown on
	/// the quick rewards page (FPageQuickRewards); then the Multiplayer page's reward chest is
	/// claimed and opened onto the rewards page.
	/// </summary>
	public class QuestsTests
	{
		[Fact]
		public void QuestAndRewardChestClaimed()
		{
			using (PlayerProcess player = new PlayerProcess(2000000)) {
				Assert.True(MetaJobs.SignInPastFirstLevel(player));
				int from = player.Output.Count - 1;
				player.Enter("press PageBlade.ButtonStore");
				int viewed = MetaJobs.WaitAfter(player, from, "[Player] Meta: FMetaCommandUIViewed -> Success", 30);
				Assert.True(viewed >= 0);
				player.Enter("press PageBlade.DailyQuests");
				Assert.True(MetaJobs.WaitAfter(player, viewed, "[Player] Blade page: Quest", 30) >= 0);

				// The completed quest's collect button takes presses once its card has come in.
				int redeemed = -1;
				for (int i = 0; i < 20 && redeemed < 0; i++) {
					player.Enter("press ButtonRedeemButton");
					redeemed = MetaJobs.WaitAfter(player, viewed, "Quest 'VisitStore' Redeemed", 1);
				}
				Assert.True(redeemed >= 0);
				Assert.True(MetaJobs.WaitAfter(player, viewed, "[Player] Meta: FMetaCommandRedeemQuest -> Success", 10) >= 0);
				Assert.True(MetaJobs.WaitAfter(player, redeemed, "[Player] Top page: QuestItem.Redeem.QuickRewardPage", 10) >= 0);

				int back = MetaJobs.WaitAfter(player, redeemed, "[Player] Top page: PageBlade", 30);
				Assert.True(back >= 0);
				player.Enter("press PageBlade.ButtonMultiplayer");
				player.Enter("press ButtonMultiplayer.SnackBoxButton");
				int claimed = MetaJobs.WaitAfter(player, back, "[Player] Meta: FMetaCommandClaimRewardChest -> Success", 30);
				Assert.True(claimed >= 0);
				Assert.True(MetaJobs.WaitAfter(player, claimed, "[Player] Meta: FMetaCommandOpenPack -> Success", 10) >= 0);
				Assert.True(MetaJobs.WaitAfter(player, back, "[Player] Top page: Rewards", 10) >= 0);
			}
		}
	}
}
