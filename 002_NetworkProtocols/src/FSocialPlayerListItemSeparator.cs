/*
 * Reuses the player row only as a divider. It detaches every inherited child and shows a
 * translucent grey bar that is 40% of the row width and 8 tall, in a row forced to height 48.
 */
using UnityEngine;
using Assets.Scripts;
using Assets.Scripts.Social;

public class FSocialPlayerListItemSeparator : FSocialPlayerListItem
{
	protected FSprite mSprite;

	public FSocialPlayerListItemSeparator(string name) : base(name)
	{
		mBackground.Unparent();
		mCollider.Unparent();
		mSocialRank.Unparent();
		mAvatar.Unparent();
		mDisplayName.Unparent();
		mRankedLevelIcon.Unparent();
		mRankedLevel.Unparent();
		mDisplayInfo.Unparent();

		mSprite = new FSprite("WhiteSquare.png");
		mSprite.Color = FUtil.FromHex(Color, "4F4F4F");
		mSprite.Alpha = 0.8f;
		mSprite.SetParent(this);
	}
	
	public override void Layout()
	{
		ItemSize = new Vector2(ItemSize.x, 48.0f);
		mSprite.DockInside(this, InnerDock.Center, ItemSize.x * 0.4f, 8.0f);
	}
}
