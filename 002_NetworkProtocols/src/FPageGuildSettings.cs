/*
 * A modal dialog for editing guild settings: the guild's message of the day, and whether the guild
 * is open or accepting applications. The constructor builds the node tree. LayoutPage positions
 * it. HandleAddedToStage lays the page out, transitions it in, focuses the text entry and seeds
 * the text and status from FApp.GuildManager.Details. mOpenStatus holds the pending status choice;
 * the toggle handlers write it, CheckOpenStatusButtons reflects it, and DoAccept sends it only if
 * it differs from the current details. Keyboard input moves focus with Tab, clears the text or
 * closes with Escape, and steps from the entry to the accept button and then to accept with
 * Return.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FPageGuildSettings : FUIPage
{
	/// <summary>
	/// Only x is read in the shown code: it is subtracted on both sides of the text entry, so 800 -
	/// 64*2 = 672 units wide.
	/// </summary>
	public static readonly Vector2 cMargin = new Vector2(64, 32);
	/// <summary>
	/// Passed to FTextEntry as its character limit.
	/// </summary>
	public static readonly int cMaxMOTDLength = 128;

	/// <summary>
	/// Docked at full screen size behind the dialog; a press on it closes the dialog.
	/// </summary>
	protected FUICollider mBackgroundCollider;
	/// <summary>
	/// Docked over the dialog's own area; no handler is attached to it here.
	/// </summary>
	protected FUICollider mCollider;
	protected FNode mDialog;
	protected FSlicedSprite mBackground;
	protected FUITitleBar mTitleBar;
	protected FLabel mGuildMOTDLabel;
	protected FSlicedSprite mGuildMOTDTextBackground;
	protected FTextEntry mGuildMOTDEntry;
	/// <summary>
	/// The single node currently registered with Futile's focus list; SetFocus keeps this field and
	/// that registration in step.
	/// </summary>
	protected FNode mFocusNode;
	protected FNodeStack mOpenStatusStack;
	protected FUIToggleButton mOpenStatusOpen;
	protected FUIToggleButton mOpenStatusRequest;
	protected FUIButton mDisbandButton;
	protected FUIButton mAcceptButton;

	protected Vector2 mSize = new Vector2(800, 768);
	protected string mMOTDLabelString = "_Guild MOTD_";
	protected string mGuildMOTDString = string.Empty;
	/// <summary>
	/// Order sets the Tab cycle (entry, then accept button). HandleChildWantFocus also uses this
	/// list to filter which controls may take focus.
	/// </summary>
	protected List<FNode> mTabNodes = new List<FNode>();
	/// <summary>
	/// The pending choice, shared by the toggle handlers, CheckOpenStatusButtons and DoAccept. It
	/// keeps the enum's default until HandleAddedToStage copies the guild's current status.
	/// </summary>
	protected NetworkProtocols.eGuildOpenStatus mOpenStatus;

	/// <summary>
	/// When false, Escape is swallowed without effect and the title bar hides its close button.
	/// </summary>
	protected bool mCanCancel = true;

	public FPageGuildSettings() : base("GuildSettings")
	{
		mBackgroundCollider = new FUICollider(Name + ".BackgroundCollider");
		mBackgroundCollider.SetParent(this);
		mBackgroundCollider.AddSignalPress(HandleBackgroundCollider);

		mCollider = new FUICollider(Name + ".DialogCollider");
		mCollider.SetParent(this);

		mDialog = new FNode("GuildDetailsDialog");
		mDialog.SetParent(this);
		mDialog.SepiaUnder = true;
		
		mBackground = new FSlicedSprite(Name + ".Background", "DialogBackground004.png");
		mBackground.SetParent(mDialog);

		// Created without a parent; LayoutPage attaches it to mDialog.
		mDisbandButton = FUI.Buttons.AllocateStandardButton2("Guild.Settings.ButtonDisband", HandleButtonDisband);
		mDisbandButton.SetBackground("SpindleButtonRed.png");

		mTitleBar = new FUITitleBar(Name + ".TitleBar");
		mTitleBar.SetTitle(FLoc.GetString("Guild.Settings.Title"));
		mTitleBar.SetCloseButton(CloseDialog);
		mTitleBar.SetParent(mDialog);

		mMOTDLabelString = FLoc.GetString("Guild.Settings.MOTD.Label");

		mGuildMOTDLabel = new FLabel("DefaultStyleLightStroke", mMOTDLabelString, 48, true);
		mGuildMOTDLabel.SetParent(mDialog);
		mGuildMOTDLabel.JustificationX = FNode.Sides.Left;

		mGuildMOTDTextBackground = new FSlicedSprite("GuildNameTextBackground", "BlackSquare.png");
		mGuildMOTDTextBackground.Color = FColorNames.Get("DarkGray");
		mGuildMOTDTextBackground.SetParent(mDialog);

		mGuildMOTDEntry = new FTextEntry( "GuildMOTDEntry", "DefaultStyleLight", 48,
			HorizSide.Left, VertSide.Top, cMaxMOTDLength, true, true);
		mGuildMOTDEntry.SetParent(mDialog);
		mGuildMOTDEntry.AddHandleWantFocus(HandleChildWantFocus);

		
		float signalCaptionOffset = -20f;
		float buttonTextHeight = 48f;

		mOpenStatusStack = new FNodeStack("OpenStatusStack", FNodeStack.Modes.Horizontal, 8f);
		mOpenStatusStack.SetParent(mDialog);

		mOpenStatusOpen = new FUIToggleButton("OpenStatusOpen");
		mOpenStatusOpen.SetForeground("ButtonOn.png");
		mOpenStatusOpen.SetForegroundUnchecked("ButtonOff.png");
		mOpenStatusOpen.AddHandleRelease(HandleOpenStatusOpen);
		var open = FLoc.GetString("Guild.OpenStatus.Open");
		// Falls back to the localization key itself when the lookup returns null or empty, so the
		// toggle never has a blank caption.
		var openDebug = string.IsNullOrEmpty(open) ? "Guild.OpenStatus.Open" : open;
		mOpenStatusOpen.SetText(openDebug, "DefaultStyleLightStroke", buttonTextHeight, 300f, true, signalCaptionOffset);
		// mOpenStatus still holds its default here. HandleAddedToStage re-syncs these states
		// through CheckOpenStatusButtons when guild details exist.
		mOpenStatusOpen.Checked = (mOpenStatus == NetworkProtocols.eGuildOpenStatus.Open);
		mOpenStatusOpen.JustifyText(FNode.Sides.Left, FNode.Sides.Right);

		mOpenStatusRequest = new FUIToggleButton("OpenStatusRequest");
		mOpenStatusRequest.SetForeground("ButtonOn.png");
		mOpenStatusRequest.SetForegroundUnchecked("ButtonOff.png");
		mOpenStatusRequest.AddHandleRelease(HandleOpenStatusRequest);
		var request = FLoc.GetString("Guild.OpenStatus.Request");
		var requestDebug = string.IsNullOrEmpty(request) ? "Guild.OpenStatus.Request" : request;
		mOpenStatusRequest.SetText(requestDebug, "DefaultStyleLightStroke", buttonTextHeight, 300f, true, signalCaptionOffset);
		mOpenStatusRequest.Checked = (mOpenStatus == NetworkProtocols.eGuildOpenStatus.AcceptingApplications);
		mOpenStatusRequest.JustifyText(FNode.Sides.Left, FNode.Sides.Right);

		mAcceptButton = FUI.Buttons.AllocateStandardButton2("Guild.Settings.ButtonAccept", HandleAccept);
		mAcceptButton.SetBackground("SpindleButtonGreen.png");

		// Only these two controls take part in Tab and Return navigation.
		mTabNodes.Add(mGuildMOTDEntry);
		mTabNodes.Add(mAcceptButton);
	}

	public override void LayoutPage()
	{
		base.LayoutPage();
		
		Vector2 buttonSize = new Vector2(224, 96);
		Vector2 titleBarSize = new Vector2(mSize.x, FUITitleBar.cDefaultHeight);
		Vector2 textEntrySize = new Vector2(mSize.x - (cMargin.x*2), 200f);
		Vector2 labelSize = new Vector2(196, 84);

		mDialog.DockInside(this, InnerDock.Center, mSize);
		mBackground.DockInside(mDialog, InnerDock.Center, mSize);
		
		// Spans the whole screen, centred on the dialog, so any touch outside the dialog reaches
		// HandleBackgroundCollider.
		mBackgroundCollider.DockInside(mDialog, InnerDock.Center, Futile.Screen.Size);

		mDisbandButton.DockInside(mDialog, InnerDock.Bottom, buttonSize, -buttonSize.x * 0.75f, 32);
		// Parenting happens after docking, and again on each layout pass.
		mDisbandButton.SetParent(mDialog);

		mAcceptButton.DockInside(mDialog, InnerDock.Bottom, buttonSize, buttonSize.x * 0.75f, 32);
		mAcceptButton.SetParent(mDialog);

		mCollider.DockInside(mDialog, InnerDock.Center, mSize);

		mTitleBar.Layout(titleBarSize);
		mTitleBar.DockInside(mDialog, InnerDock.Center, titleBarSize, 0, -mTitleBar.ExteriorMargin);

		// The vertical offset subtracts the title bar height, the 84-unit label height and 36
		// more, leaving room for the label docked above the box.
		mGuildMOTDTextBackground.DockInside(mDialog, InnerDock.Center, textEntrySize, 0, -titleBarSize.y - labelSize.y - 36f);
		mGuildMOTDEntry.DockInside(mGuildMOTDTextBackground, InnerDock.Center, textEntrySize, 0, 0);
		mGuildMOTDLabel.DockOutside(mGuildMOTDTextBackground, OuterDock.Top, labelSize, 0, 4);

		// The stack spans 32 units inside the background's left and right edges, and sits between
		// the text entry's bottom and the accept button's top.
		mOpenStatusStack.DockCustom(mBackground, HorizSide.Left, 32, mBackground, HorizSide.Right, -32, mGuildMOTDEntry, VertSide.Bottom, -32, mAcceptButton, VertSide.Top, 8);
		// Clearing first makes each layout pass restack the two toggles from scratch.
		mOpenStatusStack.ClearStack();
		Vector2 openRequestButtonSize = new Vector2(64.0f, 64.0f);
		mOpenStatusStack.StackChild(mOpenStatusOpen, openRequestButtonSize, new Vector2(128.0f, 0.0f));
		mOpenStatusStack.StackChild(mOpenStatusRequest, openRequestButtonSize, new Vector2(128.0f, 0.0f));
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		LayoutPage();
		TransitionIn(mDialog);

		SetCanCancel(true);

		// Cleared so SetFocus does not try to remove a node left over from an earlier showing;
		// HandleRemovedFromStage already unregistered it.
		mFocusNode = null;
		if (mGuildMOTDEntry != null)
		{
			SetFocus(mGuildMOTDEntry);
			if (FApp.GuildManager.Details != null)
			{
				mGuildMOTDEntry.SetText(FApp.GuildManager.Details.MOTD, true);
			}
		}

		if (FApp.GuildManager.Details != null)
		{
			// The pending choice starts equal to the guild's status, so DoAccept sends nothing
			// unless the user picks the other toggle.
			mOpenStatus = FApp.GuildManager.Details.OpenStatus;
			CheckOpenStatusButtons();
		}
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		// Unregisters the focused node so it does not stay in Futile's focus list while the page
		// is off stage.
		SetFocus(null);
	}

	public bool IsTextEntryOn()
	{
		// Reports true whenever the page is on stage, whichever control has focus.
		return OnStage;
	}

	public void SetCanCancel(bool v)
	{
		mCanCancel = v;
		mTitleBar.ShowCloseButton(v);
	}

	protected void HandleButtonDisband(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");

		var entry = FApp.GuildManager.MyMemberInfo;
		// Only a member ranked Leader gets the confirmation; anyone else hears the click and
		// nothing more.
		if (entry == null || entry.MemberRank != NetworkProtocols.eGuildMemberRank.Leader)
		{
			return;
		}

		string body = string.Empty;
		if (FApp.GuildManager.Details != null)
		{
			body = FLoc.Format("Guild.Disband.Body", FApp.GuildManager.Details.Name);
		}
		else
		{
			body = FLoc.GetString("Guild.Disband.Body.Generic");
		}

		// HandleConfirmDisband is passed both as the yes action and in a second callback slot; the
		// no action is null.
		FApp.HUD.OpenYesNoDialog(FLoc.GetString("Guild.Disband.Title"),
								 body,
								 FLoc.GetString("YesButton"),
								 () => HandleConfirmDisband(),
								 FLoc.GetString("NoButton"),
								 null,
								 () => HandleConfirmDisband(),
								 null,
								 FUIPage.TransitionStyles.Right,
								 FPageOkDialog.AndroidBackButtonType.Button1);
	}

	protected void HandleConfirmDisband()
	{
		// The dialog starts closing before the disband request is sent.
		CloseDialog();
		FApp.GuildManager.SendGuildDisbandMessage();
	}

	protected void CloseDialog()
	{
		FApp.SoundManager.PlaySoundSet("UIButtonClose");
		TransitionOut(mDialog);
	}
	
	public void HandleBackgroundCollider(FUICollider collider, FTouch touch)
	{
		CloseDialog();
	}

	protected void SetInitialFocus()
	{
		if (mGuildMOTDEntry != null)
		{
			SetFocus(mGuildMOTDEntry);
		}
	}

	protected void SetFocus(FNode node)
	{
		if (mFocusNode != null)
		{
			Futile.Instance.RemoveFocusNode(mFocusNode);
		}
		
		mFocusNode = node;
		if (mFocusNode != null)
		{
			Futile.Instance.AddFocusNode(mFocusNode);
		}
	}

	/// <summary>
	/// Linear search; returns -1 for null or for any node not in mTabNodes.
	/// </summary>
	protected int GetTabIndex(FNode node)
	{
		for(int i = 0; i < mTabNodes.Count; i++)
		{
			if(mTabNodes[i] == node)
			{
				return i;
			}
		}
		return -1;
	}

	public override bool HandleInput()
	{
		if (Input.GetKeyDown(KeyCode.Tab))
		{
			// When focus is outside the tab list (including none), Tab just focuses the text
			// entry.
			int srcIndex = GetTabIndex(mFocusNode);
			if(srcIndex < 0)
			{
				SetInitialFocus();
				return true;
			}

			int dir = 1;
			// Example with two nodes: from the entry (0), the step gives 1, the accept button,
			// which gets focus if it can; from the accept button (1), the step gives 2, which
			// wraps to 0. If no other node can gain focus, the loop ends back at srcIndex and
			// falls through to the Escape and Return checks.
			int tabIndex = srcIndex + dir;
			while(tabIndex != srcIndex)
			{
				if(tabIndex >= mTabNodes.Count)
				{
					tabIndex = 0;
				}
				else if(tabIndex < 0)
				{
					tabIndex = (mTabNodes.Count - 1);
				}
				if(mTabNodes[tabIndex].CanGainFocus())
				{
					SetFocus(mTabNodes[tabIndex]);
					return true;
				}
				// Adding Count before the modulo keeps the index non-negative even if dir were -1.
				tabIndex = (tabIndex + dir + mTabNodes.Count) % mTabNodes.Count;
			}
		}
		
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			// The key is still reported as handled, so nothing else reacts to it.
			if(!mCanCancel)
			{
				return true;
			}

			// The first Escape clears non-empty text; a later Escape on empty text closes the
			// dialog.
			if(mGuildMOTDEntry != null &&
			   !string.IsNullOrEmpty(mGuildMOTDEntry.Text))
			{
				FApp.SoundManager.PlaySoundSet("UIButton");
				mGuildMOTDEntry.SetText(string.Empty);
			}
			else
			{
				CloseDialog();
			}
			return true;
		}

		if (Input.GetKeyDown(KeyCode.Return))
		{
			FApp.SoundManager.PlaySoundSet("UIButton");

			// from text entry to accept button
			if (mFocusNode == mGuildMOTDEntry)
			{
				SetFocus(mAcceptButton);
			}
			// from accept button to do accept
			else if (mFocusNode == mAcceptButton)
			{
				DoAccept();
			}

			return true;
		}

		// False lets other input handlers see keys this page ignores.
		return false;
	}

	public void HandleChildWantFocus(FNode childNode)
	{
		if (childNode == null)
		{
			return;
		}

		// filter out non tab-able controls
		if (!mTabNodes.Contains(childNode))
		{
			return;
		}

		SetFocus(childNode);
	}

	protected void HandleOpenStatusOpen(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		mOpenStatus = NetworkProtocols.eGuildOpenStatus.Open;
		CheckOpenStatusButtons();
	}

	protected void HandleOpenStatusRequest(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		mOpenStatus = NetworkProtocols.eGuildOpenStatus.AcceptingApplications;
		CheckOpenStatusButtons();
	}

	protected void HandleOpenStatusInviteOnly(FUIButton button, FTouch touch)
	{
		// Leaves mOpenStatus unchanged and re-syncs the toggles to the existing choice.
		FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("Guild.OpenStatus.InvitationOnly.NotReadyYet"), true, 2f);
		CheckOpenStatusButtons();
	}

	protected void HandleAccept(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		DoAccept();
	}

	/// <summary>
	/// Each change is sent only when guild details exist and the value differs from them. The
	/// dialog closes whether or not anything was sent.
	/// </summary>
	protected void DoAccept()
	{
		if(mGuildMOTDEntry != null &&
		   FApp.GuildManager.Details != null &&
		   mGuildMOTDEntry.Text != FApp.GuildManager.Details.MOTD)
		{
			FApp.GuildManager.SendSetGuildMOTD(mGuildMOTDEntry.Text);
		}

		if(FApp.GuildManager.Details != null &&
		   FApp.GuildManager.Details.OpenStatus != mOpenStatus)
		{
			FApp.GuildManager.SendChangeGuildOpenStatus(mOpenStatus);
		}

		CloseDialog();
	}
	
	/// <summary>
	/// Both toggles come from the one value, so at most one is checked, and neither is for any
	/// other status.
	/// </summary>
	protected void CheckOpenStatusButtons()
	{
		mOpenStatusOpen.Checked = (mOpenStatus == NetworkProtocols.eGuildOpenStatus.Open);
		mOpenStatusRequest.Checked = (mOpenStatus == NetworkProtocols.eGuildOpenStatus.AcceptingApplications);
	}
}
