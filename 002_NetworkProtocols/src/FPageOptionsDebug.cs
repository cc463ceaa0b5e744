/*
 * Shows a modal debug dialog holding a single column of buttons below its title bar. LayoutPage
 * docks the FPS button under the title bar and then chains each following button beneath the
 * previous one through mLastDockedButton. The reset-data button joins the chain only when
 * MetaConnection allows restricted commands, and pressing it is refused while a game world exists.
 * Crash and Assert share one handler that asks for yes/no confirmation and then picks the action
 * by which button was pressed.
 */
using System;
using UnityEngine;
using System.IO;

public class FPageOptionsDebug : FUIPage
{
	public bool IsPregame;
	
	protected FUICollider mBackground;
	protected FNode mDialog;
	protected FUITitleBar mTitleBar;
	protected FUIButton mResetDataButton;
	protected FSlicedSprite mDialogBackground;
	protected FUIButton mFPSButton;
    protected FUIButton mConfigButton;
    protected FUIButton mCrashButton;
    protected FUIButton mAssertButton;
    protected FUIButton mShowAchievementsButton;
    protected FUIButton mResetAchievementsButton;

	/// <summary>
	/// Cursor for DockNextButton; LayoutPage sets it to the FPS button before chaining the others.
	/// </summary>
	protected FUIButton mLastDockedButton;

	public FPageOptionsDebug(string name) : base(name)
	{
        TransitionStyle = TransitionStyles.Fade;
		
		Modal = true;
        SepiaUnder = true;
		mBackground = new FUICollider("Debug", false);
		mBackground.SetParent(this);
		
		mDialog = new FNode("DialogOptionsDebug");
		mDialog.SetParent(this);

		mDialogBackground = new FSlicedSprite("DialogBackground004.png");
		// The background is sized to fill the dialog node, unlike the options page, which docks it
		// explicitly.
		mDialogBackground.ExpandToFill(mDialog);
		mDialogBackground.SetParent(mDialog);

		mTitleBar = new FUITitleBar(Name + ".TitleBar");
		mTitleBar.SetTitle(FLoc.GetString("Debug.Title"));
		mTitleBar.SetCloseButton(CloseDialog, true);
		mTitleBar.SetParent(mDialog);

		mFPSButton = FUI.Buttons.AllocateStandardButton2("ToggleFPS", HandleToggleFPSButton);
		mFPSButton.SetParent(mDialog);

        mConfigButton = FUI.Buttons.AllocateStandardButton2("EditUserConfig", HandleEditConfigButton);
        mConfigButton.SetParent(mDialog);

		mResetDataButton = FUI.Buttons.AllocateStandardButton2("ResetDataButton", HandleResetDataButton);
		mResetDataButton.SetParent(mDialog);

        mCrashButton = FUI.Buttons.AllocateStandardButton2("Crash", PromptForCrash);
        mCrashButton.SetParent(mDialog);

        mAssertButton = FUI.Buttons.AllocateStandardButton2("Assert", PromptForCrash);
        mAssertButton.SetParent(mDialog);

        mShowAchievementsButton = FUI.Buttons.AllocateStandardButton2("Show Achievements", HandleShowAchievementsButton);
        mShowAchievementsButton.SetParent(mDialog);

        mResetAchievementsButton = FUI.Buttons.AllocateStandardButton2("Reset Achievements", HandleResetAchievementsButton);
        mResetAchievementsButton.SetParent(mDialog);
    }

    public override void LayoutPage()
	{
		base.LayoutPage();

		mBackground.SetSize(Futile.Screen.Size);
		mBackground.DockInside(this, InnerDock.Center, Futile.Screen.Size);

        // The dialog is a fixed 768x1024 centred box whatever the screen size, and the title bar
        // matches its 768 width.
        mDialog.DockInside(this, InnerDock.Center, 768, 1024);

		Vector2 titleBarSize = new Vector2(768, FUITitleBar.cDefaultHeight);
		mTitleBar.Layout(titleBarSize);
		mTitleBar.DockInside(mDialog, InnerDock.Top, titleBarSize, 0, -mTitleBar.ExteriorMargin);

        // The first button is 300x96, 32 units below the title bar; DockNextButton places later
        // ones 8 units apart.
        mFPSButton.DockOutside(mTitleBar, OuterDock.Bottom, 300, 96, 0, -32);
        mLastDockedButton = mFPSButton;

        DockNextButton(mConfigButton);
        DockNextButton(mCrashButton);

        // When restricted commands are not allowed, the button is removed from the dialog and the
        // chain skips it, so Assert docks directly under Crash.
        if (FApp.MetaConnection.AllowRestrictedMetaCommands)
        {
            DockNextButton(mResetDataButton); 
        }
        else
        {
            mResetDataButton.Unparent();
        }

        DockNextButton(mAssertButton);
        DockNextButton(mShowAchievementsButton);
        DockNextButton(mResetAchievementsButton);

        MarkDirtyRecursive();
	}

    protected void DockNextButton(FUIButton button)
    {
        // Guard for a call made before LayoutPage has set the first button; the button then stays
        // where it was.
        if (mLastDockedButton == null)
        {
            Debug.Log("FPageOptionsDebug.DockNextButton: No last button! Cannot dock.");
            return;
        }

        button.DockOutside(mLastDockedButton, OuterDock.Bottom, 300, 96, 0, -8);
        mLastDockedButton = button;
    }

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		LayoutPage();
		TransitionIn(mDialog);
		MarkDirtyRecursive();
	}
	
	public override bool HandleInput()
	{
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			FApp.SoundManager.PlaySoundSet(FSoundSetNames.UIButtonClose);
			TransitionOut(mDialog);
			return true;
		}
		return false;
	}
	
	protected void HandleToggleFPSButton(FUIButton button, FTouch touch)
    {
		FApp.SoundManager.PlaySoundSet(FSoundSetNames.UIButton);
    }

	protected void CloseDialog()
	{
		FApp.SoundManager.PlaySoundSet(FSoundSetNames.UIButton);
		TransitionOut(mDialog);
	}
	
	protected void HandleResetDataButton(FUIButton button, FTouch touch)
	{
		// A non-null VisWorld blocks the reset with a fail sound and an OK dialog; otherwise the
		// reset page is pushed.
		if (FApp.VisWorld != null)
		{
			FApp.SoundManager.PlaySoundSet(FSoundSetNames.UIFail);
			FApp.HUD.OpenOkDialog(FLoc.GetString("ResetDataTitleFail"), FLoc.GetString("ResetDataDescriptionFail"), null, null, null,
                    FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
		}
		else
		{
			FApp.SoundManager.PlaySoundSet(FSoundSetNames.UIButton);
			FApp.HUD.PushPage(FApp.HUD.PageOptionsReset, true, false );
		}
	}

    protected void HandleEditConfigButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet(FSoundSetNames.UIButton);
        FDebugFileEditor.Show(FApp.UserConfigFilename, "FAppConfigSaved");
    }

    /// <summary>
    /// Overwrites the user config file with the edited text; an IOException is caught and dropped.
    /// </summary>
    private void ConfigUpdated(string newText)
    {
        try
        {
            File.WriteAllText(FApp.UserConfigFilename, newText);
        }
        catch (IOException)
        {
        }
    }

    protected void ThrowInner()
    {
        throw new Exception("test inner");
    }

    /// <summary>
    /// The thrown exception has message "outer" and carries the "test inner" exception as its
    /// InnerException.
    /// </summary>
    protected void TestInnerException()
    {
        try
        {
            ThrowInner();
        }
        catch (Exception ex)
        {
            throw new Exception("outer", ex);
        }
    }

    protected void PromptForCrash(FUIButton button, FTouch touch)
    {
        Debug.Log("Button name in PromptForCrash: " + button.Name);
        Action handler = null;

        // The match is by reference: only mAssertButton selects the assert action, and any other
        // button, here Crash, selects the crash action.
        if (button == mAssertButton)
        {
            handler = HandleAssertButton;
        }
        else
        {
            handler = HandleCrashButton;
        }

        // The chosen handler runs only on Yes; No passes null, so declining only closes the
        // dialog.
        FApp.HUD.OpenYesNoDialog(FLoc.GetString("CrashWarning"), FLoc.GetString("CrashWarning.Desc"),
                    FLoc.GetString("YesButton"), handler, FLoc.GetString("NoButton"), null, null, null,
                    FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button1);
    }

    protected void HandleShowAchievementsButton(FUIButton button, FTouch touch)
    {
        FAchievement.Log("Pressing ShowAchievements Button.");
        FAchievementManager.ShowAchievementsUI();
    }

    protected void HandleResetAchievementsButton(FUIButton button, FTouch touch)
    {
        FAchievement.Log("Pressing ResetAchievements Button.");
        FAchievementManager.ResetAchievements();
    }


    protected void HandleCrashButton()
    {
        FApp.SoundManager.PlaySoundSet(FSoundSetNames.UIButton);

        // The nested exception from TestInnerException is not caught here and leaves the Yes
        // callback.
        TestInnerException();
    }

    protected void HandleAssertButton()
    {
        FApp.SoundManager.PlaySoundSet(FSoundSetNames.UIButton);
    }
}
