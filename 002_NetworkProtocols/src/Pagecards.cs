/*
 * Builds three UI pieces: a scroll-list entry that shows one card in deck building, a credits page
 * that fills a scroll list from XML text entries, and a vanity-crystal picker dialog. The card
 * entry lazily creates its FVisCard in SetProtoCard, sizes it in Layout, and turns collider and
 * info-button releases into its own events. The credits page loads its items once when it is first
 * added to the stage. On every layout it recomputes each item's height from its label text before
 * the list lays out. The crystal picker rebuilds its entries each time it is staged and reports
 * the chosen crystal's DBID to subscribers before closing.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using BXPCoreUtil;
using TangoMeta;
using TangoMetaShared;
using TangoSim;
using UnityEngine;
using UnityEngine.UI;
public class FPageCreateDeckVisCardEntry : FUIScrollListItem
{
	/// <summary>
	/// Static, so it is shared by every entry; it scales both the selected background and the
	/// highlight effect.
	/// </summary>
	public static float mOverallScale = 0.8f;

	protected FVisCard mVisCard;

	protected FUICollider mCollider;

	protected FSimProtoCard mSimProtoCard;

	protected int mIndex = -1;

	protected float mVisCardScale = 1f;

	/// <summary>
	/// Used only to size the selected background in Layout; the card itself is sized from ItemSize
	/// instead.
	/// </summary>
	protected Vector2 mSize = new Vector2(FVisCard.cSizeNoDetails.x, FVisCard.cSizeNoDetails.y);

	protected FGameObjectNode mHighlightFX;

	protected FSlicedSprite mSelectedBackground;

	/// <summary>
	/// Mirrors the highlight effect's active state, and is updated only when the effect object
	/// exists.
	/// </summary>
	public bool IsHighlight;

	protected FUIButton mInfoButton;

	public FSimProtoCard SimProtoCard => mSimProtoCard;

	protected event Action<FPageCreateDeckVisCardEntry, FSimProtoCard> HandlePressed;

	/// <summary>
	/// Removing before adding keeps a handler from being subscribed twice; removing a handler that
	/// is not subscribed does nothing for a C# event.
	/// </summary>
	public void AddHandlePressed(Action<FPageCreateDeckVisCardEntry, FSimProtoCard> action)
	{
		HandlePressed -= action;
		HandlePressed += action;
	}

	public void RemoveHandlePressed(Action<FPageCreateDeckVisCardEntry, FSimProtoCard> action)
	{
		HandlePressed -= action;
	}

	protected event Action<FSimProtoCard> HandleInfoPressed;

	public void AddHandleInfoPressed(Action<FSimProtoCard> action)
	{
		HandleInfoPressed -= action;
		HandleInfoPressed += action;
	}

	public void RemoveHandleInfoPressed(Action<FSimProtoCard> action)
	{
		HandleInfoPressed -= action;
	}

	protected void HandleInfoButton(FUIButton button, FTouch touch)
	{
		if (this.HandleInfoPressed != null)
		{
			this.HandleInfoPressed(mSimProtoCard);
		}
	}

	/// <summary>
	/// Builds every child except the card, which SetProtoCard creates later; the highlight starts
	/// hidden.
	/// </summary>
	public FPageCreateDeckVisCardEntry(int index)
	{
		mIndex = index;
		mCollider = new FUICollider(Name + ".Collider");
		mCollider.AddSignalRelease(HandleRelease);
		mCollider.SetParent(this);
		mCollider.ExpandToFill(this);
		mHighlightFX = new FGameObjectNode("Prefabs/UI/FXCardHighlight_Spell");
		mHighlightFX.SetParent(this);
		mHighlightFX.GameObj.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
		mHighlightFX.Color = Color.green;
		ShowHighlight(show: false);
		mSelectedBackground = new FSlicedSprite(Name + ".SelectedBG", "FrameLightBlue.png");
		mSelectedBackground.SetParent(this);
		mSelectedBackground.Scale = mOverallScale;
		mInfoButton = new FUIButton(Name + ".Info");
		mInfoButton.SetParent(this);
		mInfoButton.SetBackground("SpindleButtonHint.png");
		mInfoButton.AddHandleRelease(HandleInfoButton);
	}

	/// <summary>
	/// The FVisCard is created on the first call and reused afterwards, so the cardMode passed to
	/// its constructor only matters once, while SetUnit receives cardMode on every call.
	/// </summary>
	public void SetProtoCard(FSimProtoCard simProtoCard, FVisCard.Modes cardMode = FVisCard.Modes.Self)
	{
		mSimProtoCard = simProtoCard;
		FVisCard.DetailModes detailMode = FVisCard.DetailModes.Full;
		if (mVisCard == null)
		{
			mVisCard = new FVisCard("CreateDeckVisCardEntry." + mIndex + ".card", null, cardMode, detailMode, inHUD: false);
		}
		mVisCard.SetParent(this);
		mVisCard.SetUnit(mSimProtoCard, null, addState: false, cardMode);
		mVisCard.EnableCollider(enable: false);
		// When the player owns zero copies of the card it gets a fixed hex tint; with no
		// PlayerMeta loaded the card stays white.
		if (FApp.PlayerMeta != null && FApp.PlayerMeta.CardsOwned(simProtoCard.Name) == 0)
		{
			mVisCard.Color = FUtil.ColorFromHex("b38948");
		}
		else
		{
			mVisCard.Color = Color.white;
		}
		// The card is parented after the info button, so the button is moved to the top to stay
		// above it.
		if (mInfoButton != null)
		{
			mInfoButton.MoveToTop();
		}
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		// Each time the entry is staged, the selected background is detached, so selection never
		// carries over.
		SetSelected(selected: false);
	}

	public override void Layout()
	{
		if (mVisCard != null)
		{
			// Fits the full-detail card to the item width, e.g. an item width of 200 and a
			// full-detail width of 400 give a scale of 0.5.
			float scale = base.ItemSize.x / FVisCard.cSizeFullDetails.x;
			mVisCard.SetDetailMode(FVisCard.DetailModes.Full);
			mVisCard.SetSimProtoCard(null, mSimProtoCard);
			mVisCard.Layout();
			mVisCard.Scale = scale;
			mVisCard.DockInside(this, InnerDock.Center, FVisCard.cSizeFullDetails * scale);
			// mInfoButton is created in the constructor, so it is never null here.
			mInfoButton.DockInside(mVisCard, InnerDock.BottomRight, 72f, 72f);
		}
		if (mSelectedBackground != null)
		{
			mSelectedBackground.DockInside(this, InnerDock.Center, mSize);
		}
		if (mHighlightFX != null)
		{
			mHighlightFX.Scale = mOverallScale;
			// The effect extends 164 units wider and 32 taller than the item.
			mHighlightFX.DockInside(this, InnerDock.Center, base.ItemSize.x + 164f, base.ItemSize.y + 32f);
		}
		// The collider always covers the whole item, even before any card is set.
		mCollider.DockInside(this, InnerDock.Center, base.ItemSize);
		MarkDirtyRecursive();
	}

	/// <summary>
	/// Forwards the container collider to this entry's own press collider.
	/// </summary>
	public override void SetParentContainerCollider(FUICollider parentCollider)
	{
		if (mCollider != null)
		{
			mCollider.SetParentContainerCollider(parentCollider);
		}
	}

	/// <summary>
	/// Raised on collider release with this entry and its card; nothing happens when there are no
	/// subscribers.
	/// </summary>
	private void HandleRelease(FUICollider collider, FTouch touch)
	{
		if (this.HandlePressed != null)
		{
			this.HandlePressed(this, mSimProtoCard);
		}
	}

	public void ShowHighlight(bool show)
	{
		if (!(mHighlightFX == null))
		{
			mHighlightFX.GameObj.SetActive(show);
			IsHighlight = show;
		}
	}

	/// <summary>
	/// Selection is shown by attaching or detaching the background. MoveToBottom puts it below the
	/// entry's other children.
	/// </summary>
	public void SetSelected(bool selected)
	{
		if (!(mSelectedBackground == null))
		{
			if (selected)
			{
				mSelectedBackground.SetParent(this);
				mSelectedBackground.MoveToBottom();
			}
			else
			{
				mSelectedBackground.Unparent();
			}
		}
	}
}
public class FCreditsListItem : FUIScrollListItem
{
	private const float cTitleBorder = 15f;

	private const float cTextBorder = 40f;

	/// <summary>
	/// Set once in the constructor from the given size, despite the constant-style names.
	/// </summary>
	protected readonly float cItemWidth;

	protected readonly float cTitleLabelWidth;

	protected readonly float cTextLabelWidth;

	protected const float cBetweenItemSpacing = 20f;

	protected FLabel mTitleLabel;

	protected FLabel mDescriptionLabel;

	public FCreditsListItem(Vector2 size, string title, string description)
	{
		cItemWidth = size.x;
		// With the credits item width of 928 this gives a title width of 898 and a text width of
		// 848.
		cTitleLabelWidth = size.x - cTitleBorder - cTitleBorder;
		cTextLabelWidth = size.x - cTextBorder - cTextBorder;
		mTitleLabel = new FLabel("DefaultStyle", string.Empty, 48f, false, true, false);
		mTitleLabel.Color = FUI.Colors.UIEmphasis;
		mTitleLabel.JustificationX = FNode.Sides.Left;
		mTitleLabel.JustificationY = FNode.Sides.Top;
		mTitleLabel.Text = title;
		mTitleLabel.SetParent(this);
		mDescriptionLabel = new FLabel("DefaultStyleLight", string.Empty, 36f, false, true, false);
		mDescriptionLabel.SetParent(this);
		mDescriptionLabel.Color = Color.white;
		mDescriptionLabel.JustificationX = FNode.Sides.Left;
		mDescriptionLabel.JustificationY = FNode.Sides.Top;
		mDescriptionLabel.Wrap = true;
		mDescriptionLabel.Text = description;
		// Must run after both texts are assigned, because the height comes from the labels'
		// TextHeight.
		RefreshItemSize();
	}

	/// <summary>
	/// Intentionally empty: this item has no collider of its own to connect to the list.
	/// </summary>
	public override void SetParentContainerCollider(FUICollider parentCollider)
	{
	}

	public override void Layout()
	{
		mTitleLabel.DockInside(this, InnerDock.Top, cTitleLabelWidth, mTitleLabel.TextHeight, 0f, -cTitleBorder);
		// The description sits directly under the title, using the same 15-unit offset as the
		// title uses from the top.
		mDescriptionLabel.DockOutside(mTitleLabel, OuterDock.Bottom, cTextLabelWidth, mDescriptionLabel.TextHeight, 0f, -cTitleBorder);
	}

	/// <summary>
	/// Height is title height + 15 + description height + 20. For a title 60 high and a description
	/// 120 high, the item is 215 high. An empty label adds 0, but the 15 and 20 are always added.
	/// </summary>
	public void RefreshItemSize()
	{
		float titleHeight = 0f;
		if (mTitleLabel != null && !string.IsNullOrEmpty(mTitleLabel.Text))
		{
			titleHeight = mTitleLabel.TextHeight;
		}
		float descriptionHeight = 0f;
		if (mDescriptionLabel != null && !string.IsNullOrEmpty(mDescriptionLabel.Text))
		{
			descriptionHeight = mDescriptionLabel.TextHeight;
		}
		base.ItemSize = new Vector2(cItemWidth, titleHeight + cTitleBorder + descriptionHeight + cBetweenItemSpacing);
	}
}
public class FPageCredits : FUIPage
{
	protected readonly static Vector2 cDialogSize = new Vector2(1040f, 840f);

	protected readonly static Vector2 cScrollListSize = new Vector2(960f, 680f);

	protected readonly static Vector2 cScrollListOffset = new Vector2(0f, 32f);

	/// <summary>
	/// Gives a width of 928. The height of 200 is only an initial value, since each item's
	/// RefreshItemSize replaces it.
	/// </summary>
	protected readonly static Vector2 cScrollListItemSize = new Vector2(cScrollListSize.x - 32f, 200f);

	protected FUICollider mCollider;

	protected FNode mDialog;

	protected FSlicedSprite mBackground;

	protected FUITitleBar mTitleBar;

	protected FUIScrollListGrid mScrollList;

	public FPageCredits(string name)
		: base(name)
	{
		Modal = true;
		base.SepiaUnder = true;
		mCollider = new FUICollider("CreditsCollider");
		mCollider.SetParent(this);
		mDialog = new FNode("CreditsDialog");
		mDialog.SetParent(this);
		mBackground = new FSlicedSprite("DialogBackground004.png");
		mBackground.SetParent(mDialog);
		mBackground.ExpandToFill(mDialog);
		mTitleBar = new FUITitleBar(Name + ".TitleBar");
		mTitleBar.SetTitle(FLoc.GetString("Credits.Title"));
		mTitleBar.SetCloseButton(CloseDialog);
		mTitleBar.SetParent(mDialog);
		mScrollList = new FUIScrollListGrid("CreditsScrollList", FUIScrollListGrid.Orientations.Vertical, allocateScrollbar: true);
		// The third vector follows the same pattern as in the crystal picker, where its x is 32
		// only when a scrollbar is shown; here a scrollbar is allocated.
		mScrollList.UpdateSizes(cScrollListSize, cScrollListItemSize, new Vector2(32f, cScrollListSize.y));
		mScrollList.SetParent(mDialog);
		TransitionStyle = TransitionStyles.Fade;
	}

	public override void LayoutPage()
	{
		base.LayoutPage();
		mCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size);
		mDialog.DockInside(this, InnerDock.Center, cDialogSize);
		Vector2 itemSize = new Vector2(cDialogSize.x, FUITitleBar.cDefaultHeight);
		mTitleBar.Layout(itemSize);
		mTitleBar.DockInside(mDialog, InnerDock.Top, itemSize, 0f, 0f - mTitleBar.ExteriorMargin);
		mScrollList.DockInside(mDialog, InnerDock.Bottom, cScrollListSize, cScrollListOffset);
		// Item heights are recomputed before LayoutListContents so the list places items using
		// their current label text heights.
		for (int i = 0; i < mScrollList.NumberItems; i++)
		{
			if (mScrollList.GetItem(i) is FCreditsListItem creditsItem)
			{
				creditsItem.RefreshItemSize();
			}
		}
		mScrollList.LayoutListContents();
		MarkDirtyRecursive();
		mScrollList.ScrollToTop();
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		// Items load only while the list is empty. If the XML asset failed to load, the next
		// opening tries again; otherwise later openings reuse the items.
		if (mScrollList.NumberItems <= 0)
		{
			AddCreditsItemsToList();
		}
		LayoutPage();
		TransitionIn(mDialog);
	}

	protected void CloseDialog()
	{
		FApp.SoundManager.PlaySoundSet("UIButtonClose");
		TransitionOut(mDialog);
	}

	/// <summary>
	/// Accepts only element children whose Category equals "Credit", ignoring case. An entry is
	/// still added when both its title and text end up empty.
	/// </summary>
	private void AddCreditsItemsToList()
	{
		mScrollList.RemoveItems(true);
		XmlElement root = FUtil.LoadXmlAsset("Data/TextNuggets");
		if (root != null)
		{
			foreach (XmlNode childNode in root.ChildNodes)
			{
				if (childNode.NodeType != XmlNodeType.Element)
				{
					continue;
				}
				XmlElement element = childNode as XmlElement;
				string category = element.GetAttrib("Category");
				if (string.IsNullOrEmpty(category) || string.Compare(category, "Credit", StringComparison.OrdinalIgnoreCase) != 0)
				{
					continue;
				}
				string title = element.GetAttrib("Title");
				string locTitle = element.GetAttrib("LocTitle");
				// A literal Title wins. LocTitle is looked up through FLoc only when Title is not
				// valid; LocText works the same way for Text below.
				if (!title.Valid() && locTitle.Valid())
				{
					title = FLoc.GetString(locTitle);
				}
				string text = element.GetAttrib("Text");
				string locText = element.GetAttrib("LocText");
				if (!text.Valid() && locText.Valid())
				{
					text = FLoc.GetString(locText);
				}
				if (!string.IsNullOrEmpty(text))
				{
					// Turns escape sequences such as \n in the stored text into real characters;
					// Regex.Unescape throws ArgumentException on an unrecognized escape.
					text = System.Text.RegularExpressions.Regex.Unescape(text);
				}
				FCreditsListItem item = new FCreditsListItem(cScrollListItemSize, title, text);
				mScrollList.AddItem(item);
			}
		}
		mScrollList.LayoutListContents();
		mScrollList.MarkDirtyRecursive();
		mScrollList.ScrollToTop();
	}

	public override bool HandleInput()
	{
		// Escape closes the dialog and consumes the input. All other input is left unconsumed.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			CloseDialog();
			return true;
		}
		if (FApp.HUD.IsAltDown)
		{
			return false;
		}
		return false;
	}
}
public class FPageCrystalPicker : FUIPage
{
	protected Vector2 mDialogSize = Vector2.zero;

	protected FUICollider mBackground;

	protected FNode mDialog;

	protected FSlicedSprite mDialogBackground;

	protected FUITitleBar mTitleBar;

	protected FUIScrollListGrid mCrystalList;

	protected List<FCrystalPickerEntry> mListEntries = new List<FCrystalPickerEntry>();

	/// <summary>
	/// Defaults to false. When false, the list is built without a scrollbar and the third size
	/// argument's x becomes 0 in LayoutPage.
	/// </summary>
	protected bool mShowScrollbar;

	protected event Action<int> mChoiceChangedEvent;

	public FPageCrystalPicker(string name)
		: base(name)
	{
		TransitionDialogInEaseType = GoEaseType.QuadOut;
		TransitionDialogOutEaseType = GoEaseType.QuadIn;
		TransitionDialogInTime = 0.15f;
		TransitionDialogOutTime = 0.15f;
		TransitionFadeInTime = 0.1f;
		TransitionFadeOutTime = 0.1f;
		TransitionStyle = TransitionStyles.ScalePosition;
		Modal = true;
		base.SepiaUnder = true;
		mBackground = new FUICollider(Name + ".Collider");
		mBackground.SetParent(this);
		mDialog = new FNode(Name + ".Dialog");
		mDialog.SetParent(this);
		mDialogBackground = new FSlicedSprite(Name + ".DialogBackground", "DialogBackground004.png");
		mDialogBackground.SetParent(mDialog);
		mTitleBar = new FUITitleBar(Name + ".TitleBar");
		mTitleBar.SetTitle(FLoc.GetString("Persona.ChangeVanityCrystal.Title"));
		mTitleBar.SetCloseButton(CloseDialog);
		mTitleBar.SetParent(mDialog);
		mCrystalList = new FUIScrollListGrid(Name + ".DeckList", FUIScrollListGrid.Orientations.Vertical, mShowScrollbar);
		mCrystalList.SetParent(mDialog);
		mCrystalList.ClipToExtents = true;
		SetNestedClippingRecursive(enable: true);
	}

	public override void LayoutPage()
	{
		base.LayoutPage();
		Vector2 itemSize = new Vector2(200f, 210f);
		Vector2 itemMargin = new Vector2(8f, 8f);
		float border = 64f;
		// Four columns and two and a half rows, so a partly visible row shows there is more to
		// scroll. Width: 4 × 200 + 4 × 8 + 2 × 64 = 960. Height: 525 + 24 + 64 plus the title bar
		// height and twice its exterior margin.
		Vector2 dialogSize = new Vector2(itemSize.x * 4f + itemMargin.x * 4f + border * 2f, itemSize.y * 2.5f + itemMargin.y * 3f + FUITitleBar.cDefaultHeight + mTitleBar.ExteriorMargin * 2f + border);
		Vector2 titleBarSize = new Vector2(dialogSize.x, FUITitleBar.cDefaultHeight);
		// Removes the side borders and the title-bar block, which leaves 832 × 549 for the list.
		Vector2 listSize = new Vector2(dialogSize.x - border * 2f, dialogSize.y - (FUITitleBar.cDefaultHeight + mTitleBar.ExteriorMargin * 2f + border));
		Vector2 itemMaxSize = new Vector2(32f, listSize.y);
		if (!mShowScrollbar)
		{
			itemMaxSize.x = 0f;
		}
		mBackground.SetSize(Futile.Screen.Size);
		mBackground.DockInside(this, InnerDock.Center, Futile.Screen.Size);
		mDialog.DockInside(this, InnerDock.Center, dialogSize);
		mDialogBackground.DockInside(mDialog, InnerDock.Center, dialogSize);
		mTitleBar.Layout(titleBarSize);
		mTitleBar.DockInside(mDialog, InnerDock.Top, titleBarSize, 0f, 0f - mTitleBar.ExteriorMargin);
		mCrystalList.DockInside(mDialog, InnerDock.Bottom, listSize, 0f, 32f);
		mCrystalList.ItemMargin = itemMargin;
		mCrystalList.UpdateSizes(listSize, itemSize, itemMaxSize);
		SetNestedClippingRecursive(enable: true);
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		FillEntries();
		TransitionIn(mDialog);
	}

	/// <summary>
	/// Reuses entry objects by index: unlocked crystals come first in VanityCrystalList order, then
	/// locked crystals that are not marked hidden. Without PlayerMeta the method returns and leaves
	/// the list as it was.
	/// </summary>
	protected void FillEntries()
	{
		if (FApp.PlayerMeta == null)
		{
			return;
		}
		mCrystalList.RemoveItems(false);
		int entryCount = 0;
		int oldCount = mListEntries.Count;
		FCrystalPickerEntry entry = null;
		List<FNewThing> newThings = new List<FNewThing>();
		// The new-inventory check runs for every crystal, locked or not, and the flag is shown
		// only on unlocked entries.
		for (int i = 0; i < FMeta.VanityManager.VanityCrystalList.Count; i++)
		{
			FMetaProtoVanityCrystal crystal = FMeta.VanityManager.VanityCrystalList[i];
			bool isNew = FApp.PlayerMeta.HasNewInventory(MetaChangeEntity.VanityCrystal, crystal.DBID);
			if (isNew)
			{
				newThings.Add(new FNewThing(MetaChangeEntity.VanityCrystal, crystal.DBID));
			}
			if (FApp.PlayerMeta.UnlockedVanityCrystals.Contains(crystal.DBID))
			{
				if (oldCount > entryCount)
				{
					entry = mListEntries[entryCount];
				}
				else
				{
					entry = new FCrystalPickerEntry(entryCount.ToString(), HandleSelectButton);
					mListEntries.Add(entry);
				}
				entry.SetData(crystal, locked: false, isNew);
				entryCount++;
			}
		}
		for (int j = 0; j < FMeta.VanityManager.VanityCrystalList.Count; j++)
		{
			FMetaProtoVanityCrystal lockedCrystal = FMeta.VanityManager.VanityCrystalList[j];
			if (!lockedCrystal.LockedIsHidden && !FApp.PlayerMeta.UnlockedVanityCrystals.Contains(lockedCrystal.DBID))
			{
				if (oldCount > entryCount)
				{
					entry = mListEntries[entryCount];
				}
				else
				{
					entry = new FCrystalPickerEntry(entryCount.ToString(), HandleSelectButton);
					mListEntries.Add(entry);
				}
				entry.SetData(lockedCrystal, locked: true);
				entryCount++;
			}
		}
		// Clears the new markers right after reading them, so each crystal shows as new for only
		// one opening.
		if (newThings.Count > 0)
		{
			FApp.MetaManager.CallNewThingsClear(newThings);
		}
		// Drops surplus entries from the end, e.g. 10 old entries and 7 needed removes indexes 9,
		// 8 and 7.
		for (int index = oldCount - 1; index >= entryCount; index--)
		{
			entry = mListEntries[index];
			mListEntries.RemoveAt(index);
			Cleanup(entry);
		}
		// The list was emptied at the start, so the kept entries are added back in their new
		// order.
		foreach (FCrystalPickerEntry listEntry in mListEntries)
		{
			mCrystalList.AddItem(listEntry);
		}
		mCrystalList.LayoutListContents();
		mCrystalList.ScrollToTop();
		SetNestedClippingRecursive(enable: true);
	}

	protected void CloseDialog()
	{
		FApp.SoundManager.PlaySoundSet("UIButtonClose");
		TransitionOut(mDialog);
	}

	protected void HandleDeselect()
	{
	}

	public override bool HandleInput()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			CloseDialog();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Plays the button sound, passes the crystal's DBID to every subscriber, then closes the
	/// dialog.
	/// </summary>
	public void HandleSelectButton(int crystalDBID)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		if (this.mChoiceChangedEvent != null)
		{
			this.mChoiceChangedEvent(crystalDBID);
		}
		TransitionOut(mDialog);
	}

	/// <summary>
	/// Remove-then-add keeps a handler subscribed only once, even if this is called on every
	/// opening.
	/// </summary>
	public void AddChoiceChangedEvent(Action<int> d)
	{
		mChoiceChangedEvent -= d;
		mChoiceChangedEvent += d;
	}
}
