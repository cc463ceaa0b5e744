/*
 * Builds one store list offer from a pack name, reading art, title, description and an optional
 * hint button from the proto pack. With no pack it falls back to default art and the raw name.
 * RefreshItem sets the buy button's label and dimming; Layout places every part inside a margin. A
 * buy tap passes through ordered checks (watch item, concern block, eligibility, real-money pack)
 * before asking the meta manager to buy with the currency cost. HandleBuyPackResult then reports
 * the failure or refreshes and opens the pack. Flash loops a tint pulse until ClearFlash or a buy
 * tap stops it.
 */
using System;
using TangoMeta;
using UnityEngine;

/// <summary>
/// One offer in the store's list: the pack's picture, name and description and a buy button showing
/// its price. A pack priced in gold or gems is bought from the meta server and then opened; a pack
/// with a store ID is a real-money purchase handed to FIAPManager; a watch-to-earn item plays a
/// rewarded video.
/// </summary>
public class FPageStoreItem : FUIScrollListItem
{
	public enum StoreItemType
	{
		cPack,
		cWatchToEarn
	}

	/// <summary>
	/// Fully transparent black, so applying it as an additive tint leaves the item's look
	/// unchanged.
	/// </summary>
	public static readonly Color BaseTint = new Color(0.0f, 0.0f, 0.0f, 0.0f);
	public static readonly Color HintTint = FUIButton.HintTint;

	public const float cMargin = 16f;
	public const float cButtonHeight = 96f;

	protected string mPackName;
	protected StoreItemType mItemType;
	protected FUICollider mCollider;
	protected FSlicedSprite mBackground;
	protected FSprite mImage;
	protected FLabel mTitle;
	protected FLabel mDescription;
	protected FUIButton mBuyButton;
	protected FUIButton mHintButton;

	public FPageStoreItem(string packName, StoreItemType itemType)
	{
		Name = packName;
		mPackName = packName;
		mItemType = itemType;

		// The pack may be null; every part below has a fallback so the item still builds for an
		// unknown pack name.
		FMetaProtoPack pack = FMetaProtoPackManager.GetProtoPack(packName);

		mCollider = new FUICollider(Name + ".Collider", false);
		mCollider.SetParent(this);

		mBackground = new FSlicedSprite(Name + ".Background", pack != null && !string.IsNullOrEmpty(pack.StoreBackground) ? pack.StoreBackground : "DialogBackground004.png");
		mBackground.SetParent(this);

		mImage = new FSprite(Name + ".Image", pack != null && !string.IsNullOrEmpty(pack.StoreImage) ? pack.StoreImage : "CardPack001.png");
		mImage.SetParent(this);

		mTitle = new FLabel(Name + ".Title", "DefaultStyleStroke", pack != null ? FLoc.GetString(pack.StoreName) : packName, 36f);
		mTitle.Wrap = true;
		mTitle.Color = FColorNames.Get("UITitle");
		mTitle.SetParent(this);

		mDescription = new FLabel(Name + ".Description", "DefaultStyleLight", pack != null ? FLoc.GetString(pack.StoreDescription) : string.Empty, 28f);
		mDescription.Wrap = true;
		mDescription.UsesMarkup = true;
		mDescription.Color = FColorNames.Get("UIBody");
		mDescription.SetParent(this);

		mBuyButton = new FUIButton(Name + ".BuyButton");
		mBuyButton.SetBackground("SpindleButtonGreen.png");
		mBuyButton.SetForegroundColor(FColorNames.Get("UIBody"));
		mBuyButton.SetText(string.Empty, "DefaultStyleStroke", 36f);
		mBuyButton.AddHandleRelease(HandleBuyButton);
		mBuyButton.SetParent(this);

		// The hint button exists only for packs flagged ShowHintButton, which is why Layout and
		// SetParentContainerCollider check it for null.
		if (pack != null && pack.ShowHintButton)
		{
			mHintButton = new FUIButton(Name + ".HintButton");
			mHintButton.SetBackground("SpindleButtonHint.png");
			mHintButton.AddHandleRelease(HandleHintButton);
			mHintButton.SetParent(this);
		}

		RefreshItem();
	}

	public string ID { get { return mPackName; } }
	public StoreItemType ItemType { get { return mItemType; } }
	public FUIButton BuyButton { get { return mBuyButton; } }
	/// <summary>
	/// Looked up by name on each read rather than stored, so each caller gets whatever the manager
	/// returns at that moment.
	/// </summary>
	public FMetaProtoPack ProtoPack { get { return FMetaProtoPackManager.GetProtoPack(mPackName); } }

	public override void Layout()
	{
		Vector2 size = GetItemSize();
		// For example, a 400 by 600 item gives an inner area of 368 by 568. The title and
		// description are then 336 wide, the image is 294.4 square and raised by 56.8, and the buy
		// button is 304 wide.
		Vector2 inner = new Vector2(size.x - cMargin * 2f, size.y - cMargin * 2f);
		mCollider.DockInside(this, InnerDock.Center, size);
		mBackground.DockInside(this, InnerDock.Center, inner);
		mTitle.DockInside(this, InnerDock.Top, inner.x - cMargin * 2f, 96f, 0f, -cMargin * 2f);
		mImage.DockInside(this, InnerDock.Center, inner.x * 0.8f, inner.x * 0.8f, 0f, inner.y * 0.1f);
		// Raised by 96 + 48 = 144 so it clears the buy button, whose top edge is at 32 + 96 = 128.
		mDescription.DockInside(this, InnerDock.Bottom, inner.x - cMargin * 2f, 96f, 0f, cButtonHeight + cMargin * 3f);
		mBuyButton.DockInside(this, InnerDock.Bottom, inner.x - cMargin * 4f, cButtonHeight, 0f, cMargin * 2f);
		if (mHintButton != null)
		{
			mHintButton.DockInside(this, InnerDock.TopRight, 64f, 64f, -cMargin * 2f, -cMargin * 2f);
		}
		MarkDirtyRecursive();
	}

	public override void SetParentContainerCollider(FUICollider parentCollider)
	{
		// The buy and hint buttons have their own colliders, so each must also be linked to the
		// scroll container's collider.
		mCollider.SetParentContainerCollider(parentCollider);
		mBuyButton.Collider.SetParentContainerCollider(parentCollider);
		if (mHintButton != null)
		{
			mHintButton.Collider.SetParentContainerCollider(parentCollider);
		}
	}

	/// <summary>
	/// Shows the current price: the store's real-money price once it is loaded, or the gold or gem
	/// cost the meta server will ask; the button is dimmed while a real-money purchase runs or when the
	/// player cannot afford it.
	/// </summary>
	public void RefreshItem()
	{
		FMetaProtoPack pack = ProtoPack;
		if (pack == null)
		{
			return;
		}

		// Any real-money purchase in progress dims the button on every item.
		bool enabled = !FIAPManager.IAPInProgress;
		// Order matters: the watch check comes before the IAP check. A pack that is neither IAP
		// nor reachable through a meta manager keeps its previous label, which is empty on first
		// use.
		if (mItemType == StoreItemType.cWatchToEarn)
		{
			mBuyButton.SetText(FLoc.GetString("Store.WatchToEarn"));
		}
		else if (pack.IsIAP)
		{
			mBuyButton.SetText(pack.ExternalCostLoaded ? pack.ExternalCostString : FLoc.GetString("Loading"));
		}
		else if (FApp.MetaManager != null)
		{
			// Quantity 1. HandleBuyButton makes the same call to get the cost it sends, so the
			// shown price and the requested price come from one source.
			FMetaProtoPackManager.ItemPurchaseInfo info = FMetaProtoPackManager.GetItemPurchaseInfo(FApp.MetaManager, pack, 1);
			string icon = info.CurrencyType == ResourceType.Gems ? "IconGems.32.png" : "IconGold.32.png";
			mBuyButton.SetText(string.Format("{0} <image name='{1}'/>", info.TotalCostFinal, icon));
			// Only currency packs can be dimmed for price or availability; IAP and watch items dim
			// only while a purchase runs.
			enabled &= info.ItemAvailableForSale && info.PlayerCanAfford;
		}
		// Dimming changes only the text colour. Taps still reach HandleBuyButton, which runs its
		// own checks.
		mBuyButton.SetForegroundColor(enabled ? FColorNames.Get("UIBody") : Color.grey);
	}

	public void Flash()
	{
		ClearFlash();
		// The repeat runs until ClearFlash removes all actions: one second up to HintTint, then
		// one second back to BaseTint.
		AddAction(new FEntityActionRepeat(-1, new FEntityActionSequence(
			new FEntityActionTweenPropertyToColor(1, "AdditiveTintColor", BaseTint, HintTint, GoEaseType.QuadInOut),
			new FEntityActionTweenPropertyToColor(1, "AdditiveTintColor", HintTint, BaseTint, GoEaseType.QuadInOut))));
	}

	public void ClearFlash()
	{
		// This removes every action on the item, not only the flash, and then resets the tint.
		RemoveAllActions();
		AdditiveTintColor = BaseTint;
	}

	public void SimulateClickBuyButton()
	{
		// A blank touch is enough because the handlers never read it.
		HandleBuyButton(mBuyButton, new FTouch());
	}

	public void SimulateClickHintButton()
	{
		// mHintButton is null for packs without a hint button; HandleHintButton reads only the
		// pack.
		HandleHintButton(mHintButton, new FTouch());
	}

	protected void HandleBuyButton(FUIButton button, FTouch touch)
	{
		FMetaProtoPack pack = ProtoPack;
		if (pack == null || FApp.PlayerMeta == null)
		{
			return;
		}
		// Any accepted tap stops the flash, even one that a later check turns away.
		ClearFlash();
		FApp.SoundManager.PlaySoundSet("UIButton");

		if (mItemType == StoreItemType.cWatchToEarn)
		{
			if (FPageIronSourceVideoBackground.GetIronSourceVideoStatus("GoldVideo") == IronSourceVideoStatus.Available)
			{
				FPageIronSourceVideoBackground.LaunchIronSourceVideo("GoldVideo");
			}
			else
			{
				FApp.HUD.OpenOkDialog(FLoc.GetString("IronSource.IronSourceUnavailable.Title"), FLoc.GetString("IronSource.IronSourceUnavailable.Description.Android"), null, null, null, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
			}
			return;
		}

		// When TryConcernBlock returns true, the tap ends here with no purchase started.
		if (FApp.MetaManager.TryConcernBlock(true))
		{
			return;
		}

		// Eligibility is checked before the IAP branch, so a locked real-money pack shows the
		// level message instead of starting a store purchase.
		if (!pack.CanPurchase(FApp.PlayerMeta))
		{
			FApp.HUD.OpenOkDialog(FLoc.GetString("Store.PackLocked.Title"), FLoc.Format("PageBlade.FeatureLockedUntilLevel", pack.UnlockedAtLevel), null, null, null, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
			return;
		}

		if (pack.IsIAP)
		{
			FIAPManager.BuyPack(pack.StoreID);
			return;
		}

		FMetaProtoPackManager.ItemPurchaseInfo info = FMetaProtoPackManager.GetItemPurchaseInfo(FApp.MetaManager, pack, 1);
		// The cost for one pack is computed at tap time and sent with the request; the reply
		// arrives in HandleBuyPackResult.
		FApp.MetaManager.CallBuyPack(mPackName, 1, info.TotalCostFinal, HandleBuyPackResult);
	}

	// A bought pack is opened at once, which shows its cards on the rewards page; a refused purchase
	// shows the meta server's reason.
	protected void HandleBuyPackResult(FMetaCommand command, FMetaCommandResult result)
	{
		// A null result counts as a failure and shows an empty detail text.
		if (result == null || !result.WasSuccessful())
		{
			FApp.SoundManager.PlaySoundSet("UIFail");
			FApp.HUD.OpenOkDialog(FLoc.GetString("Store.PurchaseFailed.Title"), result != null ? result.Detail : string.Empty,
				null, null, null, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
			return;
		}
		FApp.SoundManager.PlaySoundSet("UI.Store.PurchaseGems");
		// Refreshed before the pack opens, so the label and affordability reflect the spend.
		RefreshItem();
		FApp.HUD.PageMultiplayer.HandleOpenPack(null, null, true);
	}

	protected void HandleHintButton(FUIButton button, FTouch touch)
	{
		FMetaProtoPack pack = ProtoPack;
		if (pack == null)
		{
			return;
		}
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.HUD.OpenOkDialog(FLoc.GetString(pack.StoreTitle), FLoc.GetString(pack.StoreDescription), null, null, null, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
	}
}
