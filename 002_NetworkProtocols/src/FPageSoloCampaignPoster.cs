/*
 * Builds a tappable poster item for a scrolling list: a collider sized to the item, a background
 * sprite, and a title on a coloured banner. The constructor creates these parts empty. SetData
 * then fills them from a level group, sets the item width from the poster's aspect ratio and lays
 * the parts out. Pressing shrinks the poster and cancel or release restores it. Release also runs
 * Select, which calls the per-instance callback with the group's name and then the static handler
 * that every poster shares.
 */
using System;
using UnityEngine;
using TangoMeta;

/// <summary>
/// A poster in the solo page's campaign (or challenge) grid: the level group's poster art and
/// title. Releasing it calls the page back with the group's name.
/// </summary>
public class FPageSoloCampaignPoster : FUIScrollListItem
{
	/// <summary>
	/// Poster proportions as width by height. A level group with a positive PosterSize overrides
	/// them for that instance.
	/// </summary>
	public static Vector2 cPosterSize = new Vector2(330.0f, 525.0f);

	protected FUICollider mCollider;
	protected FSprite mBackground;
	protected FSlicedSprite mTitleBackground;
	protected FLabel mTitle;
	protected FMetaProtoLevelGroup mProtoLevelGroup;
	protected bool mIsCampaign;

	protected event Action<string> mOnRelease;

	protected Vector2 mPosterSize = cPosterSize;

	public FMetaProtoLevelGroup ProtoLevelGroup { get { return mProtoLevelGroup; } }
	public FUICollider Collider { get { return mCollider; } }
	public bool IsCampaign { get { return mIsCampaign; } }

	/// <summary>
	/// Static, so a listener added here hears releases from every poster until it is removed.
	/// </summary>
	protected static event Action<FPageSoloCampaignPoster> sHandleGenericRelease;

	public static void AddHandleGenericRelease(Action<FPageSoloCampaignPoster> d)
	{
		// Removing before adding keeps at most one subscription per delegate, so registering twice
		// does not fire the handler twice.
		sHandleGenericRelease -= d;
		sHandleGenericRelease += d;
	}

	public static void RemoveHandleGenericRelease(Action<FPageSoloCampaignPoster> d)
	{
		sHandleGenericRelease -= d;
	}

	public FPageSoloCampaignPoster(string name, Action<string> onRelease)
	{
		Name = name;
		// On a fresh instance the event is empty, so this pair just subscribes onRelease once.
		mOnRelease -= onRelease;
		mOnRelease += onRelease;

		mCollider = new FUICollider(Name + ".Collider");
		mCollider.SetParent(this);
		mCollider.AddSignalPress(HandlePress);
		mCollider.AddSignalCancel(HandleCancel);
		mCollider.AddSignalRelease(HandleRelease);
		mCollider.ExpandToFill(this);

		mBackground = new FSprite(Name + ".Background", "BlackSquare.png");
		mBackground.SetParent(this);

		mTitleBackground = new FSlicedSprite(Name + ".TitleBackground", "TextBannerColor.png");
		mTitleBackground.Color = Color.black;
		mTitleBackground.SetParent(this);
		mTitle = new FLabel(Name + ".Title", "DefaultStyle", String.Empty, 48.0f, true, true, false);
		mTitle.Wrap = true;
		mTitle.SetParent(this);
	}

	public void SetData(FMetaProtoLevelGroup group, bool isCampaign)
	{
		mProtoLevelGroup = group;
		mIsCampaign = isCampaign;
		// A null group still replaces the stored group, so Select then skips the name callback,
		// while the sprites and title keep their earlier content.
		if (group == null)
		{
			return;
		}
		// Only the x and z components are read, as width and height. If either is zero or
		// negative, the previous mPosterSize stays, which is the default on first use.
		if (group.PosterSize.x > 0 && group.PosterSize.z > 0)
		{
			mPosterSize = new Vector2(group.PosterSize.x, group.PosterSize.z);
		}
		CalculateItemSize();

		mBackground.SetSprite(String.IsNullOrEmpty(group.PosterName) ? "PosterCouncilCampaign.png" : group.PosterName);
		// An empty colour string gives a black banner; otherwise FUtil.FromHex turns the group's
		// string into the banner colour.
		mTitleBackground.Color = String.IsNullOrEmpty(group.PosterTitleBackgroundColor) ? Color.black : FUtil.FromHex(Color, group.PosterTitleBackgroundColor);
		mTitle.Text = FLocUtil.VisibleName(group);

		Layout();
		MarkDirtyRecursive();
	}

	protected void Select()
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		// The name callback needs a group, but the static handler below runs even without one,
		// always after the callback.
		if (mOnRelease != null && mProtoLevelGroup != null)
		{
			mOnRelease(mProtoLevelGroup.Name);
		}
		if (sHandleGenericRelease != null)
		{
			sHandleGenericRelease(this);
		}
	}

	protected void CalculateItemSize()
	{
		Vector2 squareSize = GetDefaultItemSize();
		// Height follows the default item size and width keeps the poster's aspect ratio. For
		// example, a default height of 420 with the 330 by 525 poster gives a width of 420 * 330 /
		// 525 = 264.
		ItemSize = new Vector2(squareSize.y * mPosterSize.x / mPosterSize.y, squareSize.y);
	}

	public override void Layout()
	{
		CalculateItemSize();
		// The banner spans 0.8 * 0.85 = 68% of the item width (224.4 for a 330-wide item) and is
		// 64 tall.
		Vector2 titleBackgroundSize = new Vector2(ItemSize.x * 0.8f * 0.85f, 64.0f);
		mBackground.DockInside(this, InnerDock.Center, ItemSize, 0.0f, 0.0f);
		// The banner sits 48 up from the bottom edge, and the title is centred inside it at the
		// banner's own size.
		mTitleBackground.DockInside(this, InnerDock.Bottom, titleBackgroundSize, 0.0f, 48.0f);
		mTitle.DockInside(mTitleBackground, InnerDock.Center, titleBackgroundSize, 0.0f, 0.0f);
	}

	public override void SetParentContainerCollider(FUICollider parentCollider)
	{
		if (mCollider != null)
		{
			mCollider.SetParentContainerCollider(parentCollider);
		}
	}

	public void HandlePress(FUICollider collider, FTouch touch)
	{
		Scale = 0.95f;
	}

	public void HandleCancel(FUICollider collider, FTouch touch)
	{
		Scale = 1.0f;
	}

	public void HandleRelease(FUICollider collider, FTouch touch)
	{
		Scale = 1.0f;
		Select();
	}
}
