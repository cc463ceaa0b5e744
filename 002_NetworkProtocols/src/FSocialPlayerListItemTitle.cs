using UnityEngine;
using Assets.Scripts;
using Assets.Scripts.Social;

/// <summary>
/// Turns the player row into a heading. It detaches every inherited child, including the collider,
/// so taps do nothing. It shows one centred label in a row forced to height 68.
/// </summary>
public class FSocialPlayerListItemTitle : FSocialPlayerListItem
{
	protected FLabel mTitle;
	
	public FSocialPlayerListItemTitle(string name, string titleText) : base(name)
	{
		mBackground.Unparent();
		mCollider.Unparent();
		mSocialRank.Unparent();
		mAvatar.Unparent();
		mDisplayName.Unparent();
		mRankedLevelIcon.Unparent();
		mRankedLevel.Unparent();
		mDisplayInfo.Unparent();

		// Title Label
		mTitle = new FLabel("DefaultStyleLight", titleText, 36, true, true);
		mTitle.Color = FUI.Colors.UIBody;
		mTitle.SetParent(this);
	}
	
	public override void Layout()
	{
		ItemSize = new Vector2(ItemSize.x, 68.0f);		
		mTitle.DockInside(this, InnerDock.Center, ItemSize);

	}
}
