/*
 * Shows how many seals the player owns for one card rarity: a seal image with a count label above
 * it. The count is filled when the item is added to stage and updated from the player's
 * seal-changed event until it is removed.
 */
using UnityEngine;
using TangoMeta;
using TangoSim;


public class FSealCountItem : FNode
{
	protected const string cRarityFormat = "SealRarity{0}.Small.png";
	protected FSimProtoCardRarity mRarity = null;
	protected FSprite mSealImage = null;
	protected FLabel mSealCount = null;
	protected Vector2 mSize = Vector2.zero;

	public FSimProtoCardRarity Rarity { get { return mRarity; } }

	public FSealCountItem(int dbid)
	{
		// If the dbid is unknown, rarity 1 is used for the counts. The image name below still uses
		// the dbid that was passed in: dbid 3 gives "SealRarity2.Small.png".
		mRarity = FSimProtoCardManager.GetCardRarityByDBID(dbid);
		if (mRarity == null)
		{
			mRarity = FSimProtoCardManager.GetCardRarityByDBID(1);
		}

		mSealImage = new FSprite(this.Name + ".SealSprite", string.Format(cRarityFormat, dbid - 1));
		mSealImage.SetParent(this);

		mSealCount = new FLabel(this.Name + ".SealCount", "DefaultStyleLight", "0", 48, true, true, false);
		mSealCount.Color = FColorNames.Get("UIBody");
		mSealCount.Justify(FNode.Sides.CenterX, FNode.Sides.Bottom);
		mSealCount.SetParent(this);
	}

	public void Layout(Vector2 size)
	{
		mSize = size;
		Vector2 imageSize = new Vector2(72f, 128);

		// The image is a 72x72 square at the bottom, using only the x of imageSize. The count sits
		// above it in a band 56 high.
		mSealImage.DockInside(this, InnerDock.Bottom, imageSize.x, imageSize.x, 0, 0);
		mSealCount.DockOutside(mSealImage, OuterDock.Top, size.x, 56, 0, 0);

		MarkDirtyRecursive();
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		// The stored size is used again, so an item never laid out is arranged at zero size.
		Layout(mSize);

		if (FApp.PlayerMeta != null)
		{
			FApp.PlayerMeta.AddSealChangedEvent(OnSealChangedEvent);
			SetSealAmount(FApp.PlayerMeta.SealsOwned(mRarity.DBID));
		}
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		if (FApp.PlayerMeta != null)
		{
			FApp.PlayerMeta.RemoveSealChangedEvent(OnSealChangedEvent);
		}
	}

	/// <summary>
	/// The amount argument is not used. The count is read again from player meta, and only for this
	/// item's rarity.
	/// </summary>
	public void OnSealChangedEvent(int rarityDbid, int amount)
	{
		if (mRarity != null && rarityDbid == mRarity.DBID && FApp.PlayerMeta != null)
		{
			SetSealAmount(FApp.PlayerMeta.SealsOwned(mRarity.DBID));
		}
	}

	protected void SetSealAmount(int count)
	{
		mSealCount.Text = count.ToString();
	}
}
