/*
 * Lets the player change their nickname through the meta server. When added to the stage, the page
 * fills the entry with the current name and subscribes to the connection's nickname results;
 * removal unsubscribes and clears the waiting flag. SetNickname validates and sends the name, and
 * sets a flag that blocks further sends until HandleNicknameResult clears it. On success the
 * server's suggested name is stored, the dialog starts closing and both kinds of listeners are
 * told; each failure status maps to its own message.
 */
using System;
using TangoMeta;
using UnityEngine;

/// <summary>
/// The nickname page opened from the profile: a name entry that starts with the current name, sent to
/// the meta server with Ok or Return. The server's answer closes the page and tells the name changed
/// listeners, or shows why the name was refused.
/// </summary>
public class FPageNick : FUIPage
{
	public static readonly Vector2 cSize = new Vector2(800.0f, 440.0f);
	public const float cMargin = 32.0f;

	protected FUICollider mScreenCollider;
	protected FNode mDialog;
	protected FUICollider mDialogCollider;
	protected FSlicedSprite mBackground;
	protected FUITitleBar mTitleBar;
	protected FLabel mInstructions;
	protected FSlicedSprite mNicknameTextBackground;
	protected FTextEntry mNicknameTextEntry;
	protected FUIButton mOkButton;
	/// <summary>
	/// This is true from a send until the result arrives or the page leaves the stage. While it is
	/// true, Ok and Return send nothing.
	/// </summary>
	protected bool mWaitingForNicknameResponse = false;
	protected event Action mNameChangedEvent;
	protected event Action<string> mNameChangedToEvent;

	public FPageNick(string name) : base(name)
	{
		Modal = true;
		TransitionStyle = TransitionStyles.Scale;

		mScreenCollider = new FUICollider(Name + ".ScreenCollider", false);
		mScreenCollider.SetParent(this);

		mDialog = new FNode(Name + ".Dialog");
		mDialog.SetParent(this);

		mDialogCollider = new FUICollider(Name + ".DialogCollider", false);
		mDialogCollider.SetParent(mDialog);

		mBackground = new FSlicedSprite(Name + ".Background", "DialogBackground004.png");
		mBackground.SetParent(mDialog);

		mTitleBar = new FUITitleBar(Name + ".TitleBar");
		mTitleBar.SetTitle(FLoc.GetString("PageNick.Title"));
		mTitleBar.SetCloseButton(CloseDialog, true);
		mTitleBar.SetParent(mDialog);

		mInstructions = new FLabel(Name + ".Instructions", "DefaultStyle", FLoc.GetString("PageNick.Instructions"), 36);
		mInstructions.Color = FColorNames.Get("UIBody");
		mInstructions.SetParent(mDialog);

		mNicknameTextBackground = new FSlicedSprite(Name + ".NicknameTextBackground", "BlackSquare.png");
		mNicknameTextBackground.SetParent(mDialog);

		mNicknameTextEntry = new FTextEntry(Name + ".NicknameEntry", "DefaultStyleLight", 48, HorizSide.CenterX, VertSide.Top, FPageWelcome.cMaxNameLength);
		mNicknameTextEntry.SetKeyboardAutocorrect(false);
		mNicknameTextEntry.SetParent(mDialog);

		mOkButton = FUI.Buttons.AllocateStandardButton2("OkButton", HandleOkButton);
		mOkButton.SetBackground("SpindleButtonGreen.png");
		mOkButton.SetParent(mDialog);
	}

	/// <summary>
	/// Removing before adding keeps a handler registered once, however often it is added. Removing
	/// a handler that was never added does nothing.
	/// </summary>
	public void AddNameChangedEvent(Action a) { mNameChangedEvent -= a; mNameChangedEvent += a; }
	public void RemoveNameChangedEvent(Action a) { mNameChangedEvent -= a; }
	public void AddNameChangedEvent(Action<string> a) { mNameChangedToEvent -= a; mNameChangedToEvent += a; }
	public void RemoveNameChangedEvent(Action<string> a) { mNameChangedToEvent -= a; }

	public string NicknameText { get { return mNicknameTextEntry.Text; } set { mNicknameTextEntry.SetText(value, false); } }

	/// <summary>
	/// Unlike an editing check, this is true whenever the page and the entry are on stage.
	/// </summary>
	public bool IsTextEntryOn()
	{
		return OnStage && mNicknameTextEntry != null && mNicknameTextEntry.OnStage;
	}

	public override void LayoutPage()
	{
		base.LayoutPage();

		Vector2 titleBarSize = new Vector2(cSize.x, FUITitleBar.cDefaultHeight);
		Vector2 entrySize = new Vector2(cSize.x - cMargin * 2, 72);

		mScreenCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size);
		mDialog.DockInside(this, InnerDock.Center, cSize);
		mDialogCollider.DockInside(mDialog, InnerDock.Center, cSize);
		mBackground.DockInside(mDialog, InnerDock.Center, cSize);
		mTitleBar.Layout(titleBarSize);
		mTitleBar.DockInside(mDialog, InnerDock.Top, titleBarSize, 0, -mTitleBar.ExteriorMargin);
		mInstructions.DockInside(mDialog, InnerDock.Top, entrySize, 0, -(titleBarSize.y + mTitleBar.ExteriorMargin + cMargin));
		// The entry and its black background share the same size and place, 32 below the dialog's
		// center. The Ok button sits 32 above the bottom edge.
		mNicknameTextBackground.DockInside(mDialog, InnerDock.Center, entrySize, 0, -cMargin);
		mNicknameTextEntry.DockInside(mDialog, InnerDock.Center, entrySize, 0, -cMargin);
		mOkButton.DockInside(mDialog, InnerDock.Bottom, FUIButton.DefaultSize, 0, cMargin);

		MarkDirtyRecursive();
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();

		if (FApp.PlayerMeta != null)
		{
			mNicknameTextEntry.SetText(FApp.PlayerMeta.UserFriendlyName, false);
		}
		// The handler is subscribed only while the page is on stage, paired with the removal in
		// HandleRemovedFromStage.
		FApp.MetaConnection.AddNicknameResultEvent(HandleNicknameResult);

		LayoutPage();
		TransitionIn(mDialog);
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();

		FApp.MetaConnection.RemoveNicknameResultEvent(HandleNicknameResult);
		// Clearing the flag here lets a reopened page send again even if the answer to an earlier
		// send never came.
		mWaitingForNicknameResponse = false;
	}

	public override bool HandleInput()
	{
		if (Input.GetKeyDown(KeyCode.Return))
		{
			FApp.SoundManager.PlaySoundSet("UIButton");
			SetNickname();
			return true;
		}
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			CloseDialog();
			return true;
		}
		return false;
	}

	protected void HandleOkButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		SetNickname();
	}

	// The name is checked here as the welcome page checks it, then sent; the answer comes back
	// through the connection's nickname result.
	protected bool SetNickname()
	{
		if (mWaitingForNicknameResponse)
		{
			return false;
		}
		string name = mNicknameTextEntry.Text;
		string reason = string.Empty;
		// With FConfig.UseSteam set, the local username rules are skipped. Otherwise the returned
		// reason is a string ID that FLoc turns into the shown error.
		if (!FConfig.UseSteam && !FPlayerMeta.IsValidUsername(name, out reason))
		{
			FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString(reason, false));
			return false;
		}
		// An unchanged name closes the dialog without a server call and still returns true.
		if (FApp.PlayerMeta != null && name == FApp.PlayerMeta.UserFriendlyName)
		{
			CloseDialog();
			return true;
		}
		mWaitingForNicknameResponse = true;
		AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTechEvent(FApp.MetaManager, "CallSetNickname", name);
		// When SendSetNickname returns false, a local NotConnected result goes through the same
		// handler, which clears the waiting flag and shows the not-connected message.
		if (!FApp.MetaConnection.SendSetNickname(name))
		{
			FNicknameResultData notConnected = new FNicknameResultData();
			notConnected.Status = NicknameResultStatus.Fail_NotConnected;
			HandleNicknameResult(notConnected);
		}
		return true;
	}

	protected void HandleNicknameResult(FNicknameResultData resultData)
	{
		mWaitingForNicknameResponse = false;
		// A null result counts as Fail_Error. That status, like any status not named below, gets
		// the unknown-error message.
		NicknameResultStatus status = resultData != null ? resultData.Status : NicknameResultStatus.Fail_Error;
		AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTechEvent(FApp.MetaManager, "HandleNicknameResult", status.ToString());
		if (status == NicknameResultStatus.Success)
		{
			if (FApp.PlayerMeta != null)
			{
				// The stored name is the server's SuggestedName rather than the typed text, and
				// the same value is passed to the Action<string> listeners.
				FApp.PlayerMeta.SetUserName(resultData.SuggestedName);
			}
			CloseDialog();
			if (mNameChangedEvent != null)
			{
				mNameChangedEvent();
			}
			if (mNameChangedToEvent != null)
			{
				mNameChangedToEvent(resultData.SuggestedName);
			}
		}
		else if (status == NicknameResultStatus.Fail_NameTaken)
		{
			FApp.HUD.PageGenericError.TurnOnMessage(FLoc.GetString("NicknameError.NameTaken", false));
		}
		else if (status == NicknameResultStatus.Fail_NameRestricted)
		{
			FApp.HUD.PageGenericError.TurnOnMessage(FLoc.GetString("NicknameError.NameRestricted", false));
		}
		else if (status == NicknameResultStatus.Fail_NotConnected)
		{
			FApp.HUD.PageGenericError.TurnOnMessage(FLoc.GetString("NicknameError.NotConnected", false));
		}
		else
		{
			FApp.HUD.PageGenericError.TurnOnMessage(FLoc.GetString("NicknameError.Unknown", false));
		}
	}

	protected void CloseDialog()
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		TransitionOut(mDialog);
	}
}
