/*
 * Modal menu of toggle buttons that sets the deck builder's card type filter to hero (SummonCard),
 * gear or spell cards, or to all cards. Each toggle handler works on FApp.HUD.PageDeckBuilder: it
 * switches the type filters, re-adds any search text as a search filter, syncs the toggle checks
 * through UpdateFilters and closes the menu, while choosing a filter that is already on only
 * resyncs. The four buttons sit in parallel lists of holder nodes and toggles that LayoutPage
 * docks and stacks by index. A press outside the dialog, the title bar close button or Escape
 * closes it.
 */
using UnityEngine;
using System.Collections.Generic;

public class FPageInventoryFilterMenu : FUIPage {
	protected FUICollider mScreenCollider;

	protected FNode mDialog;
	protected FUICollider mBackgroundCollider;
	protected FSlicedSprite mBackground;

	protected FUITitleBar mTitleBar;
	protected FNodeStack mButtonStack;
	protected FUIToggleButton mButtonHeroCards;
	protected FUIToggleButton mButtonGearCards;
	protected FUIToggleButton mButtonSpellCards;
	protected FUIToggleButton mButtonAllCards;

	protected Vector2 mSize = Vector2.zero;
    /// <summary>
    /// Horizontal and vertical spacing; the vertical value also sets the panel height and the gap
    /// between stacked buttons.
    /// </summary>
    public static readonly Vector2 cMargin = new Vector2(24.0f, 32.0f);

    /// <summary>
    /// Holder nodes and their toggles, kept in the same order so index i of one list matches index
    /// i of the other.
    /// </summary>
    protected List<FNode> mButtonNodes = new List<FNode>();
    protected List<FNode> mToggleButtons = new List<FNode>();

    public FPageInventoryFilterMenu(string name) : base(name) {
		this.Modal = true;
		this.TransitionStyle = TransitionStyles.Scale;
		this.TransitionDialogInTime = 0.1f;
		this.TransitionDialogOutTime = 0.1f;

		this.mScreenCollider = new FUICollider(this.Name + ".ScreenCollider");
		this.mScreenCollider.SetParent(this);
		// A press, not a release, on the full-screen collider closes the menu.
		this.mScreenCollider.AddSignalPress(HandleScreenCollider);

		this.mDialog = new FNode(this.Name + ".Dialog");
        this.mDialog.SepiaUnder = true;
        this.mDialog.SetParent(this);
        
        // Collider covering the panel, docked at the same size as the background.
        this.mBackgroundCollider = new FUICollider(this.Name + ".BackgroundCollider");
        this.mBackgroundCollider.SetParent(this.mDialog);

		this.mBackground = new FSlicedSprite(this.Name + ".Background", "DialogBackground004.png");
		this.mBackground.SetParent(this.mDialog);

		// titlebar
		this.mTitleBar = new FUITitleBar(this.Name + ".TitleBar");
		this.mTitleBar.SetTitle(FLoc.GetString("DeckBuilder.InventoryFilterMenu.Title"));
		this.mTitleBar.SetCloseButton(Close);
		this.mTitleBar.SetParent(this.mDialog);

		// stack
		this.mButtonStack = new FNodeStack(this.Name + ".ButtonStack", FNodeStack.Modes.Vertical, cMargin.y);
		this.mButtonStack.SetParent(this.mDialog);

		Color tcolor = FColorNames.Get ("UIBody");

		FNode tbuttonnode = new FNode(this.Name + ".AllCardsNode");
		mButtonNodes.Add(tbuttonnode);
		mButtonAllCards = FUI.Buttons.AllocateToggleButton("DeckBuilder.InventoryFilterMenu.Filter.AllCards", true, 48.0f, 200.0f, -24.0f, HandleToggleAllCards, tcolor);
		mButtonAllCards.SetParent(tbuttonnode);
		mToggleButtons.Add(this.mButtonAllCards);
		
		tbuttonnode = new FNode(this.Name + ".HeroNode");
		mButtonNodes.Add(tbuttonnode);
		mButtonHeroCards = FUI.Buttons.AllocateToggleButton("DeckBuilder.InventoryFilterMenu.Filter.HeroCards", true, 48.0f, 200.0f, -24.0f, HandleToggleHeroCards, tcolor);
		mButtonHeroCards.SetParent(tbuttonnode);
		mToggleButtons.Add(this.mButtonHeroCards);
		
		tbuttonnode = new FNode(this.Name + ".GearNode");
		mButtonNodes.Add(tbuttonnode);
		mButtonGearCards = FUI.Buttons.AllocateToggleButton("DeckBuilder.InventoryFilterMenu.Filter.GearCards", true, 48.0f, 200.0f, -24.0f, HandleToggleGearCards, tcolor);
		mButtonGearCards.SetParent(tbuttonnode);
		mToggleButtons.Add(this.mButtonGearCards);
		
		tbuttonnode = new FNode(this.Name + ".SpellNode");
		mButtonNodes.Add(tbuttonnode);
		mButtonSpellCards = FUI.Buttons.AllocateToggleButton("DeckBuilder.InventoryFilterMenu.Filter.SpellCards", true, 48.0f, 200.0f, -24.0f, HandleToggleSpellCards, tcolor);
		mButtonSpellCards.SetParent(tbuttonnode);
		mToggleButtons.Add(this.mButtonSpellCards);
	}
	
	/// <summary>
	/// Panel size from the last LayoutPage; zero before the first layout.
	/// </summary>
	public Vector2 Size {
		get {
			return mSize;
		}
	}

	public override bool HandleInput() {
		// go by key? only one to deal with
		if (Input.GetKeyDown(KeyCode.Escape)) {
			FApp.SoundManager.PlaySoundSet("UIButton");
			Close();
			return true;
		}
		return false;
	}

	/// <summary>
	/// With cMargin.y of 32 the panel is 512 by 608. The stack is 464 wide (512 minus two 24
	/// margins) and 96 tall per button, 384 for four; each holder node is 416 by 64, with its
	/// 64-pixel toggle docked at the right and offset by -96.
	/// </summary>
	public override void LayoutPage() {
		this.mScreenCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size);

		// Panel size
		float btnsize = 64;
		Vector2 tsize = new Vector2(512.0f, cMargin.y * 19f); 
		this.mSize = new Vector2(tsize.x, tsize.y);

		Vector2 tbuttonstacksize = new Vector2(mSize.x - cMargin.x * 2.0f, (btnsize + cMargin.y) * this.mButtonNodes.Count);

		Vector2 titlebarsize = new Vector2(mSize.x, FUITitleBar.cDefaultHeight);
        Vector2 tbuttonnodeSize = new Vector2(mSize.x - cMargin.x * 4.0f, btnsize);
		
		this.mDialog.DockInside(this, InnerDock.Center, mSize);
		
		// dock panel contents
		this.mBackground.DockInside(this.mDialog, InnerDock.Top, tsize);
		this.mBackgroundCollider.DockInside(this.mDialog, InnerDock.Top, tsize);
		this.mTitleBar.Layout(titlebarsize);
		this.mTitleBar.DockInside(this.mDialog, InnerDock.Top, titlebarsize, 0.0f, -this.mTitleBar.ExteriorMargin);
		mButtonStack.DockOutside(this.mTitleBar, OuterDock.Bottom, tbuttonstacksize, 48.0f, -16f);

		// dock buttons
		for (int i = 0; i < mButtonNodes.Count; i ++) {				
			if (mToggleButtons[i] != null) {
				this.mToggleButtons[i].DockInside(this.mButtonNodes[i], InnerDock.Right, new Vector2(btnsize, btnsize), cMargin.x * -4.0f, 0.0f);
			}

			// Stacking follows list order, so All comes first, then hero, gear and spell.
			mButtonStack.StackChild(mButtonNodes[i], tbuttonnodeSize);
		}
		this.MarkDirtyRecursive();

	}
	
	public override void TransitionOut() {
		TransitionOut(this.mDialog);
	}
	
	/// <summary>
	/// Layout runs on every showing before the dialog scales in; the toggle checks are not
	/// refreshed here.
	/// </summary>
	public override void HandleAddedToStage() {
		base.HandleAddedToStage();
        LayoutPage();
        TransitionIn(this.mDialog);
    }
	
	public override void HandleRemovedFromStage() {
		base.HandleRemovedFromStage();
	}
	
	/// <summary>
	/// The only place the toggle checks are read from the deck builder; LayoutPage and
	/// HandleAddedToStage do not call it, so the checks reflect its last call.
	/// </summary>
	public void UpdateFilters() {
		mButtonHeroCards.Checked = FApp.HUD.PageDeckBuilder.IsFilterOn("SummonCard");
		mButtonGearCards.Checked = FApp.HUD.PageDeckBuilder.IsFilterOn("GearCard");
		mButtonSpellCards.Checked = FApp.HUD.PageDeckBuilder.IsFilterOn("SpellCard");	
		
		// default to ALL if no other filters are selected
		mButtonAllCards.Checked = !mButtonHeroCards.Checked && !mButtonGearCards.Checked && !mButtonSpellCards.Checked;
	}
	
	/// <summary>
	/// Tapping the hero filter while it is already on does not turn it off; it only resyncs the
	/// checks from the deck builder and leaves the menu open.
	/// </summary>
	protected void HandleToggleHeroCards(FUIButton button, FTouch touch) {
		if (FApp.HUD.PageDeckBuilder.IsFilterOn("SummonCard")) {
			UpdateFilters();
			return;
		}

		// preserve search text, since this turns filters off
		string tsearch = FApp.HUD.PageDeckBuilder.GetFilterSearchText();

		// toggle hero card's filter status
		FApp.HUD.PageDeckBuilder.HandleFilterToggle("SummonCard");
		
		// re-apply search text
		if (!string.IsNullOrEmpty(tsearch)) {
			// Only non-empty search text is re-added, as a filter keyed "Search." followed by the
			// text.
			FApp.HUD.PageDeckBuilder.HandleAddFilter("Search." + tsearch, false);
		}

		// disable all filters button if any selected
		UpdateFilters();

		Close();
	}
	
	protected void HandleToggleGearCards(FUIButton button, FTouch touch) {
		if (FApp.HUD.PageDeckBuilder.IsFilterOn("GearCard")) {
			UpdateFilters();
			return;
		}

		// preserve search text, since this turns filters off
		string tsearch = FApp.HUD.PageDeckBuilder.GetFilterSearchText();

		// toggle gear card's filter status
		FApp.HUD.PageDeckBuilder.HandleFilterToggle("GearCard");

		// re-apply search text
		if (!string.IsNullOrEmpty(tsearch)) {
			FApp.HUD.PageDeckBuilder.HandleAddFilter("Search." + tsearch, false);
		}
		
		// disable all filters button if any selected
		UpdateFilters();
		
		Close();
	}
	
	protected void HandleToggleSpellCards(FUIButton button, FTouch touch) {
		if (FApp.HUD.PageDeckBuilder.IsFilterOn("SpellCard")) {
			UpdateFilters();
			return;
		}

		// preserve search text, since this turns filters off
		string tsearch = FApp.HUD.PageDeckBuilder.GetFilterSearchText();
		
		// toggle spell card's filter status
		FApp.HUD.PageDeckBuilder.HandleFilterToggle("SpellCard");
		
		// re-apply search text
		if (!string.IsNullOrEmpty(tsearch)) {
			FApp.HUD.PageDeckBuilder.HandleAddFilter("Search." + tsearch, false);
		}

		// disable all filters button if any selected
		UpdateFilters();
		
		Close();
	}
	
	/// <summary>
	/// All is already in effect when no type is checked, so the tap only resyncs. Otherwise each
	/// type filter that is on is toggled off, leaving none active, before search text is re-added
	/// and the menu closes.
	/// </summary>
	protected void HandleToggleAllCards(FUIButton button, FTouch touch) {		
		// if this button was already selected, do nothing
		if (!mButtonHeroCards.Checked && !mButtonGearCards.Checked && !mButtonSpellCards.Checked) {
			UpdateFilters();
			return;
		}
		
		// otherwise, deselect the others
		if (FApp.HUD.PageDeckBuilder.IsFilterOn("SummonCard")) {
			FApp.HUD.PageDeckBuilder.HandleFilterToggle("SummonCard");
		}
		if (FApp.HUD.PageDeckBuilder.IsFilterOn("GearCard")) {
			FApp.HUD.PageDeckBuilder.HandleFilterToggle("GearCard");
		}
		if (FApp.HUD.PageDeckBuilder.IsFilterOn("SpellCard")) {
			FApp.HUD.PageDeckBuilder.HandleFilterToggle("SpellCard");
		}

		// preserve search
		string tsearch = FApp.HUD.PageDeckBuilder.GetFilterSearchText();
		if (!string.IsNullOrEmpty(tsearch)) {
			FApp.HUD.PageDeckBuilder.HandleAddFilter("Search." + tsearch, false);
		}
		
		UpdateFilters();
		
		Close();
	}	
	
	public void HandleScreenCollider(FUICollider collider, FTouch touch) {
		Close();
	}
	
	/// <summary>
	/// The title bar close button, outside press, Escape and the toggle handlers all close the menu
	/// through here.
	/// </summary>
	protected void Close() {
		FApp.SoundManager.PlaySoundSet("UIButton");
		TransitionOut(this.mDialog);
	}
}
