using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FPageInventorySortMenu : FUIPage
{
	public static readonly Vector2 cMargin = new Vector2(32, 24);

	protected FUICollider mScreenCollider;
	protected FNode mDialog;
	protected FUICollider mBackgroundCollider;
	protected FSlicedSprite mBackground;
	protected FUITitleBar mTitleBar;
	protected FNodeStack mButtonStack;
	protected Vector2 mSize = Vector2.zero;
	protected List<FUIButton> mButtons = new List<FUIButton>();

	public FPageInventorySortMenu(string name) : base(name)
	{
		this.Modal = true;
		this.TransitionStyle = TransitionStyles.Scale;
		this.TransitionDialogInTime = 0.1f;
		this.TransitionDialogOutTime = 0.1f;

		this.mScreenCollider = new FUICollider(this.Name + ".ScreenCollider", false);
		this.mScreenCollider.SetParent(this);
		this.mScreenCollider.AddSignalPress(HandleScreenCollider);

		this.mDialog = new FNode(this.Name + ".Dialog");
		this.mDialog.SepiaUnder = true;
		this.mDialog.SetParent(this);

		this.mBackgroundCollider = new FUICollider(this.Name + ".BackgroundCollider", false);
		this.mBackgroundCollider.SetParent(this.mDialog);

		this.mBackground = new FSlicedSprite(this.Name + ".Background", "DialogBackground004.png");
		this.mBackground.SetParent(this.mDialog);

		this.mTitleBar = new FUITitleBar(this.Name + ".TitleBar");
		this.mTitleBar.SetTitle(FLoc.GetString("DeckBuilder.InventorySortMenu.Title"));
		this.mTitleBar.SetCloseButton(this.Close, true);
		this.mTitleBar.SetParent(this.mDialog);

		this.mButtonStack = new FNodeStack(this.Name + ".ButtonStack", 0, cMargin.y / 2.0f);
		this.mButtonStack.SetParent(this.mDialog);

		for (FDeckBuilderInventory.ListSorts sort = FEnum.First<FDeckBuilderInventory.ListSorts>(); sort <= FEnum.Last<FDeckBuilderInventory.ListSorts>(); ++sort)
		{
			string sortName = "DeckBuilder.Sort." + sort.ToString();

			FUIButton sortButton = new FUIButton("Button_" + sortName);
			sortButton.SetBackground("SpindleButtonBlue.png");
			sortButton.SetForegroundColor(FColorNames.Get("UIBody"));
			sortButton.AddHandleRelease(HandleButton);
			sortButton.SetText(FLoc.GetString(sortName), "DefaultStyleStroke", 36.0f, 14.0f);
			sortButton.Data = (int)sort;
			this.mButtons.Add(sortButton);
		}
	}

	public Vector2 Size
	{
		get { return this.mSize; }
	}

	#region Virtual Implementations

	public override bool HandleInput()
	{
		if (Input.GetKeyDown(KeyCode.Escape) == true)
		{
			FApp.SoundManager.PlaySoundSet("UIButton");
			this.Close();
			return true;
		}

		return false;
	}

	public override void LayoutPage()
	{
		this.mScreenCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size, 0, 0);

		float buttonHeight = FLanguageManager.ModifyPointSize(96.0f);

		#if UNITY_EDITOR
			// In editor, named to match Android screenshots
			this.mSize = new Vector2(512.0f, 896.0f);
		#else
			// dynamic function of screen size
			float ratio = Screen.height / (float)Screen.width;
			this.mSize = new Vector2(512.0f, 896.0f + ((1024.0f - (896.0f * ratio)) / ratio));
		#endif

		Vector2 titleBarSize = new Vector2(this.mSize.x, FUITitleBar.cDefaultHeight);
		Vector2 availableContentSize = new Vector2(this.mSize.x - cMargin.x * 2.0f,
		                                           this.mSize.y - cMargin.y - titleBarSize.y - this.mTitleBar.ExteriorMargin - (cMargin.y * 2.0f));
		Vector2 buttonSize = new Vector2(this.mSize.x - cMargin.x * 4.0f, buttonHeight);

		this.mDialog.DockInside(this, InnerDock.Center, this.mSize, 0, 0);
		this.mBackground.DockInside(this.mDialog, InnerDock.Bottom, this.mSize, 0, 0);
		this.mBackgroundCollider.DockInside(this.mDialog, InnerDock.Bottom, this.mSize, 0, 0);
		this.mTitleBar.Layout(titleBarSize);
		this.mTitleBar.DockInside(this.mDialog, InnerDock.Bottom, titleBarSize, 0, -this.mTitleBar.ExteriorMargin);
		this.mButtonStack.DockInside(this.mDialog, InnerDock.Top, availableContentSize, 0, (availableContentSize.y - buttonHeight * 8 - 8 * cMargin.y / 2.0f) / 2.0f);

		// Tab Sort
		string currMode = "Decks";

		for (int i = 0; i < this.mButtons.Count; ++i)
		{
			FDeckBuilderInventory.ListSorts sort;
			FEnum.FromInt(i, out sort, FDeckBuilderInventory.ListSorts.IncreasingCost);
			var currRestrictions = FDeckBuilderInventory.GetSortRestrictions(sort);
			if (currRestrictions != null && currRestrictions.All( r => r != currMode))
			{
				this.mButtons[i].Unparent();
			}
			else
			{
				this.mButtonStack.StackChild(this.mButtons[i], buttonSize, Vector2.zero);
			}
		}

		// Special case
		UpdateNewButtonText();

		this.MarkDirtyRecursive();
	}

	public override void TransitionOut()
	{
		this.TransitionOut(this.mDialog);
	}

	#endregion

	#region Events

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();

		this.LayoutPage();
		this.TransitionIn(this.mDialog);
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
	}

	public void UpdateNewButtonText()
	{
		if (FApp.PlayerMeta != null)
		{
			int sortIndex = (int)FDeckBuilderInventory.ListSorts.New;
            
			if (sortIndex >= 0 && sortIndex < this.mButtons.Count)
			{
				int count =  FApp.PlayerMeta.CountNewThingsOfInventoryEntity(MetaChangeEntity.Card);

				this.mButtons[sortIndex].SetText(FLoc.Format("DeckBuilder.Sort.New.Count", count));
			}
		}
	}

	public void SetCurrentSort(FDeckBuilderInventory.ListSorts currentSort)
	{
		this.UpdateNewButtonText();
	}
	#endregion

	#region Buttons

	protected void HandleButton(FUIButton button, FTouch touch)
	{
		FApp.HUD.PageDeckBuilder.HandleButtonInventorySortMenu(button, touch);
		this.Close();
	}

	#endregion

	#region Collider

	public void HandleScreenCollider(FUICollider collider, FTouch touch)
	{
		this.Close();
	}

	#endregion

	protected void Close()
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		this.TransitionOut(this.mDialog);
	}
}
