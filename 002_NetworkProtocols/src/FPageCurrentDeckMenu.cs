/*
 * Shows a modal menu over the deck builder for the deck passed to SetDeck, with that deck's name
 * already in a text entry. Rename and Copy check the typed name, then send a meta command that
 * carries the deck's current name and the new one. HandleDeckCommandResult then either closes the
 * menu and makes the deck builder show the deck under the typed name, or plays a failure sound and
 * shows the server's detail. Delete closes the menu and passes the press on to the deck builder.
 * The page is laid out each time it is added to the stage, so SetDeck belongs before the push for
 * the title, entry and Delete button to match the deck.
 */
using System;
using System.Collections.Generic;
using TangoMeta;
using TangoSim;
using UnityEngine;

/// <summary>
/// The deck builder's menu for the current deck: a name entry, and buttons to rename the deck to that
/// name, copy it under that name, or delete it.
/// </summary>
public class FPageCurrentDeckMenu : FUIPage
{
	/// <summary>
	/// The x value is the side margin and the y value the vertical margin; half of y, 12, is the
	/// gap between stacked buttons.
	/// </summary>
	public static readonly Vector2 cMargin = new Vector2(32, 24);
	public static readonly Vector2 cSize = new Vector2(640.0f, 640.0f);

	protected FUICollider mScreenCollider;
	protected FNode mDialog;
	protected FUICollider mBackgroundCollider;
	protected FSlicedSprite mBackground;
	protected FUITitleBar mTitleBar;
	protected FSlicedSprite mNameBackground;
	protected FTextEntry mNameEntry;
	protected FNodeStack mButtonStack;
	protected FUIButton mRenameButton;
	protected FUIButton mCopyButton;
	protected FUIButton mDeleteButton;
	protected FSimDeck mDeck;

	public FPageCurrentDeckMenu(string name) : base(name)
	{
		this.Modal = true;
		this.TransitionStyle = TransitionStyles.Scale;
		this.TransitionDialogInTime = 0.1f;
		this.TransitionDialogOutTime = 0.1f;

		// LayoutPage docks this collider at the full screen size, so a press anywhere outside the
		// dialog closes the menu.
		this.mScreenCollider = new FUICollider(this.Name + ".ScreenCollider", false);
		this.mScreenCollider.SetParent(this);
		this.mScreenCollider.AddSignalPress(HandleScreenCollider);

		this.mDialog = new FNode(this.Name + ".Dialog");
		this.mDialog.SetParent(this);

		this.mBackgroundCollider = new FUICollider(this.Name + ".BackgroundCollider", false);
		this.mBackgroundCollider.SetParent(this.mDialog);

		this.mBackground = new FSlicedSprite(this.Name + ".Background", "DialogBackground004.png");
		this.mBackground.SetParent(this.mDialog);

		this.mTitleBar = new FUITitleBar(this.Name + ".TitleBar");
		this.mTitleBar.SetCloseButton(this.Close, true);
		this.mTitleBar.SetParent(this.mDialog);

		this.mNameBackground = new FSlicedSprite(this.Name + ".NameBackground", "BlackSquare.png");
		this.mNameBackground.SetParent(this.mDialog);

		// The entry is capped at FSimDeck.cMaximumNameLength, the same limit CheckName applies
		// when Rename or Copy is pressed.
		this.mNameEntry = new FTextEntry(this.Name + ".NameEntry", "DefaultStyleLight", 48.0f, HorizSide.Left, VertSide.CenterY, FSimDeck.cMaximumNameLength, false, true);
		this.mNameEntry.SetKeyboardAutocorrect(false);
		this.mNameEntry.SetParent(this.mDialog);

		this.mButtonStack = new FNodeStack(this.Name + ".ButtonStack", 0, cMargin.y / 2.0f);
		this.mButtonStack.SetParent(this.mDialog);

		this.mRenameButton = this.CreateButton("DeckBuilder.CurrentDeckMenu.Rename", "SpindleButtonBlue.png", HandleButtonRename);
		this.mCopyButton = this.CreateButton("DeckBuilder.CurrentDeckMenu.Copy", "SpindleButtonBlue.png", HandleButtonCopy);
		this.mDeleteButton = this.CreateButton("DeckBuilder.CurrentDeckMenu.Delete", "SpindleButtonRed.png", HandleButtonDelete);
	}

	protected FUIButton CreateButton(string stringID, string background, Action<FUIButton, FTouch> handler)
	{
		FUIButton button = new FUIButton(this.Name + "." + stringID);
		button.SetBackground(background);
		button.SetForegroundColor(FColorNames.Get("UIBody"));
		button.SetText(FLoc.GetString(stringID), "DefaultStyleStroke", 36.0f, 14.0f);
		button.AddHandleRelease(handler);
		return button;
	}

	public FSimDeck Deck { get { return this.mDeck; } }
	/// <summary>
	/// Setting NameText changes only the entry, not mDeck; commands still send mDeck.Name as the
	/// old name.
	/// </summary>
	public string NameText { get { return this.mNameEntry.Text; } set { this.mNameEntry.SetText(value); } }

	public void SetDeck(FSimDeck deck)
	{
		this.mDeck = deck;
		// A null deck leaves the title and entry empty. Rename and Copy then do nothing, and
		// LayoutPage leaves Delete out.
		this.mTitleBar.SetTitle(deck != null ? deck.Name : string.Empty);
		this.mNameEntry.SetText(deck != null ? deck.Name : string.Empty);
	}

	public bool IsTextEntryOn()
	{
		// This is true only while the page and the entry are both on stage and the entry is being
		// edited.
		if (OnStage && this.mNameEntry != null && this.mNameEntry.OnStage)
		{
			return this.mNameEntry.IsEditing;
		}
		return false;
	}

	#region Virtual Implementations

	public override bool HandleInput()
	{
		if (Input.GetKeyDown(KeyCode.Escape) == true)
		{
			this.Close();
			return true;
		}

		return false;
	}

	public override void LayoutPage()
	{
		this.mScreenCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size, 0, 0);

		Vector2 titleBarSize = new Vector2(cSize.x, FUITitleBar.cDefaultHeight);
		// With cSize 640 by 640 and cMargin (32, 24), the entry is 576 by 72, each button 512 by
		// 96, and the stack 576 by 312: three 96-tall buttons plus two 12-unit gaps.
		Vector2 entrySize = new Vector2(cSize.x - cMargin.x * 2.0f, 72.0f);
		Vector2 buttonSize = new Vector2(cSize.x - cMargin.x * 4.0f, 96.0f);
		Vector2 stackSize = new Vector2(entrySize.x, buttonSize.y * 3 + cMargin.y);

		this.mDialog.DockInside(this, InnerDock.Center, cSize, 0, 0);
		this.mBackground.DockInside(this.mDialog, InnerDock.Center, cSize, 0, 0);
		this.mBackgroundCollider.DockInside(this.mDialog, InnerDock.Center, cSize, 0, 0);
		this.mTitleBar.Layout(titleBarSize);
		this.mTitleBar.DockInside(this.mDialog, InnerDock.Top, titleBarSize, 0, -this.mTitleBar.ExteriorMargin);
		// The offset is negative, so the entry sits below the title bar and its exterior margin,
		// with a further 24 gap.
		float entryY = -(titleBarSize.y + this.mTitleBar.ExteriorMargin + cMargin.y);
		this.mNameBackground.DockInside(this.mDialog, InnerDock.Top, entrySize, 0, entryY);
		this.mNameEntry.DockInside(this.mDialog, InnerDock.Top, entrySize, 0, entryY);
		this.mButtonStack.DockInside(this.mDialog, InnerDock.Bottom, stackSize, 0, cMargin.y);

		this.mButtonStack.StackChild(this.mRenameButton, buttonSize, Vector2.zero);
		this.mButtonStack.StackChild(this.mCopyButton, buttonSize, Vector2.zero);
		// Delete is offered only for a deck that is not the default. Otherwise it is unparented,
		// which also drops a Delete button stacked by an earlier layout for another deck.
		if (this.mDeck != null && !this.mDeck.Default)
		{
			this.mButtonStack.StackChild(this.mDeleteButton, buttonSize, Vector2.zero);
		}
		else
		{
			this.mDeleteButton.Unparent();
		}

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

		// The layout runs on every add to the stage, so the Delete button follows whatever deck
		// was set since the last time.
		this.LayoutPage();
		this.TransitionIn(this.mDialog);
	}

	#endregion

	#region Buttons

	// An empty or over-long name is refused here, with the errors the create deck page shows.
	protected bool CheckName(string deckName)
	{
		if (string.IsNullOrEmpty(deckName))
		{
			FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("DeckBuilder.CreateDeckFailedEmptyName.Details"), true, 2.0f);
			return false;
		}
		if (deckName.Length > FSimDeck.cMaximumNameLength)
		{
			FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("DeckBuilder.CreateDeckFailedNameTooLong.Details"), true, 2.0f);
			return false;
		}
		return true;
	}

	protected void HandleButtonRename(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		string newName = this.mNameEntry.Text;
		// The guards run in order: no deck, then a bad name (CheckName shows its own error), then
		// TryConcernBlock. If TryConcernBlock returns true, the press ends without a command.
		// Because || short-circuits, a bad name never reaches TryConcernBlock.
		if (this.mDeck == null || !this.CheckName(newName) || FApp.MetaManager.TryConcernBlock())
		{
			return;
		}
		// The old name identifies the deck to rename, and the answer arrives in
		// HandleDeckCommandResult.
		FApp.MetaManager.CallRenameDeck(this.mDeck.Name, newName, HandleDeckCommandResult);
	}

	protected void HandleButtonCopy(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		string newName = this.mNameEntry.Text;
		if (this.mDeck == null || !this.CheckName(newName) || FApp.MetaManager.TryConcernBlock())
		{
			return;
		}
		FApp.MetaManager.CallCopyDeck(this.mDeck.Name, newName, true, HandleDeckCommandResult);
	}

	protected void HandleButtonDelete(FUIButton button, FTouch touch)
	{
		// This menu starts closing before the deck builder's delete handler runs; that handler
		// receives the same button and touch.
		this.Close();
		FApp.HUD.PageDeckBuilder.HandleButtonDeleteDeck(button, touch);
	}

	// On success the deck builder shows the deck the command left current; a refused command shows
	// the server's reason.
	protected void HandleDeckCommandResult(FMetaCommand command, FMetaCommandResult result)
	{
		if (result.WasSuccessful())
		{
			this.Close();
			// The deck is looked up by the entry text at the moment the answer arrives. For rename
			// and copy this is the name that was sent, unless the entry was edited while waiting.
			FApp.HUD.PageDeckBuilder.SetCurrentDeck(FApp.PlayerMeta.GetSimDeck(this.mNameEntry.Text), true);
		}
		else
		{
			FApp.SoundManager.PlaySoundSet("UIFail");
			FApp.HUD.PageGenericError.TurnOnError(result.Detail, true, 2.0f);
		}
	}

	protected void HandleScreenCollider(FUICollider collider, FTouch touch)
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
