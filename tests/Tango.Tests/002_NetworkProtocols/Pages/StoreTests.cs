using System;
using System.Collections.Generic;
using Xunit;

namespace Tango.Tests
{
	/// <summary>
	/// The store job from the start: past the first level, the blade's store page (FPageStore)
	/// sells a pack for gold; its buy button has the meta server buy it and the pack is opened at
	/// once onto the rewards page, which shows its cards. The first level's gold buys one pack, so a
	/// second buy is refused by the meta server with its own error. A pack sold for real money goes
	/// through FIAPManager and FStorekit to the billing stand-in, which answers unpaid.
	/// </summary>
	public class StoreTests
	{
		[Fact]
		public void PackBoughtAndOpenedThenRefusedAndRealMoneyUnpaid()
		{
			using (PlayerProcess player = new PlayerProcess(2000000)) {
				Assert.True(MetaJobs.SignInPastFirstLevel(player));
				int from = player.Output.Count - 1;
				player.Enter("press PageBlade.ButtonStore");
				Assert.True(MetaJobs.WaitAfter(player, from, "[Player] Blade page: Store", 30) >= 0);

				player.Enter("press ButtonBasicPack.BuyButton");
				int bought = MetaJobs.WaitAfter(player, from, "[Player] Meta: FMetaCommandBuyPack -> Success Gold -100", 30);
				Assert.True(bought >= 0);
				int rewards = MetaJobs.WaitAfter(player, bought, "[Player] Top page: Rewards", 30);
				Assert.True(rewards >= 0);
				Assert.True(MetaJobs.WaitAfter(player, bought, "[Player] Meta: FMetaCommandOpenPack -> Success", 10) >= 0);
				Assert.Contains("   TangoMeta.FMetaChangeCard", player.Output.GetRange(bought, rewards - bought));

				// The reveal shows the pack's card once its animation has run; `show` prints the page again.
				int card = -1;
				for (int i = 0; i < 30 && card < 0; i++) {
					player.Enter("show");
					card = MetaJobs.WaitAfter(player, rewards, "  ProtoCard.VisibleName.ArcherCard", 1);
				}
				Assert.True(card >= 0);
				int blade = -1;
				for (int i = 0; i < 30 && blade < 0; i++) {
					player.Enter("press ButtonRewards.ContinueButton");
					blade = MetaJobs.WaitAfter(player, card, "[Player] Top page: PageBlade", 1);
				}
				Assert.True(blade >= 0);

				player.Enter("press ButtonBasicPack.BuyButton");
				int refused = MetaJobs.WaitAfter(player, blade, "[Player] Meta: FMetaCommandBuyPack -> Insufficient Resources (Purchasing Quantity:1 of BasicPack packs requires 100Gold but player has ", 30);
				Assert.True(refused >= 0);
				int error = MetaJobs.WaitAfter(player, refused, "[Player] Top page: OkDialog", 10);
				Assert.True(error >= 0);
				Assert.True(MetaJobs.WaitAfter(player, error, "  Purchasing Quantity:1 of BasicPack packs requires 100Gold but player has ", 1) >= 0);

				player.Enter("press ButtonOkDialog.Button0");
				Assert.True(MetaJobs.WaitAfter(player, error, "[Player] Top page: PageBlade", 10) >= 0);
				player.Enter("press ButtonStore.PageStore.GemsButton.Button.PageStore.GemsButton");
				int gems = -1;
				for (int i = 0; i < 10 && gems < 0; i++) {
					player.Enter("show");
					gems = MetaJobs.WaitAfter(player, error, "  Store.VisibleName.GemsPack", 1);
				}
				Assert.True(gems >= 0);
				player.Enter("press ButtonGemsPack.BuyButton");
				int billing = MetaJobs.WaitAfter(player, error, "GoogleIAB: purchase of gems_pack_01 failed", 30);
				Assert.True(billing >= 0);
				int failed = MetaJobs.WaitAfter(player, billing, "[Player] Top page: OkDialog", 10);
				Assert.True(failed >= 0);
				Assert.True(MetaJobs.WaitAfter(player, failed, "  Store.PurchaseFailure.Title", 1) >= 0);
				Assert.DoesNotContain(player.Output.GetRange(refused, player.Output.Count - refused), line => line.StartsWith("[Player] Meta: FMetaCommandGrantPack"));
			}
		}
	}
}
