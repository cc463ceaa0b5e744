/*
 * Presents a modal dialog of graphics settings (antialiasing, HD textures, forced small or large
 * screen layout, and shadow quality) backed by FApp.PlayerData. The constructor builds the widgets
 * and seeds the toggles from PlayerData. HandleAddedToStage lays out the page and then resyncs
 * every control from PlayerData, and OK writes the control states back, saves, and applies quality
 * and video mode. Cancel only closes the dialog, so AA, HD and shadow edits are dropped and
 * overwritten on the next show. The two screen toggles, however, write the layout paradigm as soon
 * as they are tapped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FPageOptionsGraphics : FUIPage
{
    public const float cToggleButtonOffset = 140.0f;
    public const float cToggleButtonTextOffset = -20.0f;
    public const float cTextSize = 36.0f;

    protected FUICollider mBackground;
    protected FNode       mDialog;
    protected FUITitleBar mTitleBar;
    protected FSlicedSprite mDialogBackground;
    protected FNodeStack  mStack;
    protected FUIToggleButton mEnableAAButton;
    protected FUIToggleButton mEnableHDTexturesButton;
    protected FUIToggleButton mForceSmallScreenButton;
    protected FUIToggleButton mForceLargeScreenButton;
    protected FUISliderBar    mShadowQualitySlider;
    protected FUIButton       mOkButton;
    protected FUIButton       mCancelButton;

    /// <summary>
    /// False when the device's maximum mip quality is anything other than zero; the HD toggle then
    /// refuses to stay checked.
    /// </summary>
    private bool mCanDoHDTextures = true;

    protected int mDesiredResolutionWidth;
    protected int mDesiredResolutionHeight;
    protected int mDesiredRefreshRate;

    public FPageOptionsGraphics(string name) : base(name)
    {
        TransitionDialogInEaseType  = GoEaseType.ExpoOut;
        TransitionDialogOutEaseType = GoEaseType.SineIn;
        TransitionDialogInTime      = 0.25f;
        TransitionDialogOutTime     = 0.15f;
        TransitionFadeInTime        = 0.25f;
        TransitionFadeOutTime       = 0.20f;
        TransitionStyle             = TransitionStyles.Right;

        Modal = true;
        SepiaUnder = true;

        // A collider that LayoutPage sizes to the whole screen, sitting under the dialog.
        mBackground = new FUICollider("Graphics", false);
        mBackground.SetParent(this);

        mDialog = new FNode("DialogOptions");
        mDialog.SetParent(this);

        mDialogBackground = new FSlicedSprite("DialogBackground004.png", -1f);
        mDialogBackground.SetParent(mDialog);
        mDialogBackground.ExpandToFill(mDialog);

        mTitleBar = new FUITitleBar(Name + ".TitleBar");
        mTitleBar.SetTitle(FLoc.GetString("GraphicsOptions"));
        mTitleBar.SetParent(mDialog);

        mStack = new FNodeStack("Stack", FNodeStack.Modes.Vertical, 32.0f);
        mStack.SetParent(mDialog);

        mOkButton = FUI.Buttons.AllocateStandardButton2("OkButton", HandleOkButton);
        mOkButton.SetBackground("SpindleButtonGreen.png");
        mOkButton.SetParent(mDialog);

        mCancelButton = FUI.Buttons.AllocateStandardButton2("CancelButton", HandleCancelButton);
        mCancelButton.SetBackground("SpindleButtonRed.png");
        mCancelButton.SetParent(mDialog);

        // The toggles start from PlayerData here, but SyncSettings sets them again each time the
        // page is shown.
        mEnableAAButton = AllocateToggle("GraphicsOptions.EnableAA",
                                         FApp.PlayerData.EnableAA,
                                         HandleEnableAAButton);

        mEnableHDTexturesButton = AllocateToggle("GraphicsOptions.EnableHDTextures",
                                                 FApp.PlayerData.EnableHDTextures,
                                                 HandleEnableHDTexturesButton);

        // Both screen toggles mirror a single enum value, so at most one of them starts checked.
        mForceSmallScreenButton = AllocateToggle("GraphicsOptions.ForceSmallScreen",
                                                 FApp.PlayerData.MobileUIParadigm == FPlayerData.MobileUIParadigms.SmallScreen,
                                                 HandleForceSmallScreenButton);

        mForceLargeScreenButton = AllocateToggle("GraphicsOptions.ForceLargeScreen",
                                                 FApp.PlayerData.MobileUIParadigm == FPlayerData.MobileUIParadigms.LargeScreen,
                                                 HandleForceLargeScreenButton);

        // The slider starts at the stored shadow quality; HandleOkButton later reads it back as an
        // int.
        mShadowQualitySlider = FPageOptions.AllocateSlider("GraphicsOptions.ShadowQuality",
                                              FApp.PlayerData.ShadowQuality,
                                              HandleShadowQualityChanged, true,
                                              0.0f, 4.0f, 1.0f);
        // This runs after the HD toggle was created, so the toggle can still show the old stored
        // value until SyncSettings copies the now-false setting when the page is shown.
        mCanDoHDTextures = FPerformanceManager.GetMaxMipQuality() == 0;

        if (mCanDoHDTextures == false)
        {
            FApp.PlayerData.SetEnableHDTextures(false, false);
        }
    }

    public override void LayoutPage()
    {
        base.LayoutPage();

        // The background collider is given the full screen size, so it spans everything around the
        // dialog.
        mBackground.SetSize(Futile.Screen.Size);
        mBackground.DockInside(this, InnerDock.Center, Futile.Screen.Size);

        // The dialog is a fixed 1024 by 768 box centred on the page, and its background fills it.
        mDialog.DockInside(this, InnerDock.Center, 1024.0f, 768.0f);
        mDialogBackground.DockInside(mDialog, InnerDock.Center, 1024.0f, 768.0f);

        Vector2 titleBarSize = new Vector2(1024.0f, FUITitleBar.cDefaultHeight);
        mTitleBar.Layout(titleBarSize);
        mTitleBar.DockInside(mDialogBackground,
                             InnerDock.Top,
                             titleBarSize,
                             0.0f, -mTitleBar.ExteriorMargin);
        // The stack is inset 64 from each side and 64 below the title bar, and it stops 192 above
        // the dialog's bottom, which leaves room for the 96-high OK and Cancel buttons placed 32
        // from the bottom.
        mStack.DockCustom(mDialogBackground, HorizSide.Left,   64.0f,
                          mDialogBackground, HorizSide.Right, -64.0f,
                          mTitleBar, VertSide.Bottom, -64.0f,
                          mDialogBackground, VertSide.Bottom, 192.0f);
        // LayoutPage runs on every HandleAddedToStage, so the stack is cleared and rebuilt each
        // time rather than added to.
        mStack.ClearStack();

        // The AA toggle is stacked only when antialiasing is allowed; otherwise it is taken out of
        // the tree, though HandleOkButton still reads its checked state.
        if (FApp.IsAntialiasAllowed())
        {
            LayoutAndStackToggle(mEnableAAButton, mStack);
        }
        else
        {
            mEnableAAButton.Unparent();
        }

        LayoutAndStackToggle(mEnableHDTexturesButton, mStack);

        // The screen toggles are stacked only when mobile buttons are shown; they stay allocated,
        // and HandleOkButton still reads them.
        if (FApp.HUD.ShowMobileButtons())
        {
            LayoutAndStackToggle(mForceSmallScreenButton, mStack);
            LayoutAndStackToggle(mForceLargeScreenButton, mStack);
        }

        LayoutAndStackSlider(mShadowQualitySlider, mStack);

        // Both 300-wide buttons sit 32 up from the dialog's bottom, offset 214 either side of
        // centre, which leaves a 128 gap between them.
        mOkButton.DockInside(mDialog,       InnerDock.Bottom, new Vector2(300.0f, 96.0f), 214.0f,  32.0f);
        mCancelButton.DockInside(mDialog,   InnerDock.Bottom, new Vector2(300.0f, 96.0f), -214.0f,  32.0f);

        MarkDirtyRecursive();
    }

    public void LayoutAndStackSlider(FUISliderBar slider, FNodeStack stack)
    {
        stack.StackChild(slider, new Vector2(500.0f, 64.0f), default(Vector2));
    }

    public void LayoutAndStackButton(FUIButton button, FNodeStack stack)
    {
        stack.StackChild(button, new Vector2(500.0f, 96.0f), default(Vector2));
    }

    public FUIToggleButton AllocateToggle(string stringId, bool initialValue, Action<FUIButton, FTouch> handler)
    {
        FUIToggleButton toggle = new FUIToggleButton("Button_" + stringId);
        toggle.SetForeground("ButtonOn.png");
        toggle.SetForegroundUnchecked("ButtonOff.png");
        toggle.AddHandleRelease(handler);

        {
            string textString = FLoc.GetString(stringId);
            // When the localisation lookup is null or empty, the string ID itself is shown, e.g.
            // "GraphicsOptions.EnableAA", so a missing string still produces visible text.
            string actualString = string.IsNullOrEmpty(textString) ? stringId : textString;

            toggle.SetText(actualString, "DefaultStyleLight", cTextSize, 400.0f, true, cToggleButtonTextOffset);
        }

        toggle.Checked = initialValue;

        return toggle;
    }

    public void LayoutAndStackToggle(FUIToggleButton button, FNodeStack stack)
    {
        // Each toggle takes a 64 by 64 slot with a horizontal offset of 166, and its text is then
        // justified right and centred vertically.
        stack.StackChild(button, new Vector2(64.0f, 64.0f), new Vector2(166.0f, 0.0f));
        button.JustifyText(FNode.Sides.Right, FNode.Sides.CenterY);
    }

    /// <summary>
    /// Copies the stored settings into each control that exists, so the dialog opens showing
    /// PlayerData rather than state left over from a cancelled edit; e.g. checking AA and pressing
    /// Cancel leaves EnableAA false, and the next show unchecks the box.
    /// </summary>
    protected void SyncSettings()
    {
        FPlayerData playerData = FApp.PlayerData;

        if (mEnableAAButton != null)
        {
            mEnableAAButton.Checked = playerData.EnableAA;
        }
        if (mEnableHDTexturesButton != null)
        {
            mEnableHDTexturesButton.Checked = playerData.EnableHDTextures;
        }
        if (mForceSmallScreenButton != null)
        {
            mForceSmallScreenButton.Checked = playerData.MobileUIParadigm == FPlayerData.MobileUIParadigms.SmallScreen;
        }
        if (mForceLargeScreenButton != null)
        {
            mForceLargeScreenButton.Checked = playerData.MobileUIParadigm == FPlayerData.MobileUIParadigms.LargeScreen;
        }
        if (mShadowQualitySlider != null)
        {
            mShadowQualitySlider.SetSliderValue(playerData.ShadowQuality);
        }

        mDesiredResolutionWidth  = playerData.ResolutionWidth;
        mDesiredResolutionHeight = playerData.ResolutionHeight;
        mDesiredRefreshRate      = playerData.RefreshRate;
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        LayoutPage();
        SyncSettings();
        TransitionIn(mDialog);

        MarkDirtyRecursive();
    }

    protected override void HandleUpdate()
    {
        base.HandleUpdate();      
    }

    /// <summary>
    /// Cancel writes nothing back to PlayerData; SyncSettings restores the controls on the next
    /// show.
    /// </summary>
    protected void HandleCancelButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        TransitionOut(mDialog);
    }

    protected void HandleEnableAAButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
    }

    /// <summary>
    /// Without HD support, a tap unchecks the toggle again and plays the fail sound, so the box
    /// never stays checked.
    /// </summary>
    protected void HandleEnableHDTexturesButton(FUIButton button, FTouch touch)
    {
        if (mCanDoHDTextures)
        {
            FApp.SoundManager.PlaySoundSet("UIButton");
        }
        else
        {
            mEnableHDTexturesButton.Checked = false;
            FApp.SoundManager.PlaySoundSet("UIFail");
        }
    }

    /// <summary>
    /// Small and large screen are mutually exclusive. Setting the shared paradigm also
    /// unchecks the other toggle. Unchecking either one resets the paradigm to None.
    /// </summary>
    protected void HandleForceSmallScreenButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        FUIToggleButton toggle = (FUIToggleButton)button;
        if (toggle == null)
            return;

        if (toggle.Checked)
        {
            FApp.PlayerData.MobileUIParadigm = FPlayerData.MobileUIParadigms.SmallScreen;
        }
        else
        {
            FApp.PlayerData.MobileUIParadigm = FPlayerData.MobileUIParadigms.None;
        }

        mForceLargeScreenButton.Checked = false;
    }

    protected void HandleForceLargeScreenButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        FUIToggleButton toggle = (FUIToggleButton)button;
        if (toggle == null)
            return;

        if (toggle.Checked)
        {
            FApp.PlayerData.MobileUIParadigm = FPlayerData.MobileUIParadigms.LargeScreen;
        }
        else
        {
            FApp.PlayerData.MobileUIParadigm = FPlayerData.MobileUIParadigms.None;
        }

        mForceSmallScreenButton.Checked = false;
    }

    /// <summary>
    /// The slider value is read only when OK is pressed, so a change needs no handling here.
    /// </summary>
    public void HandleShadowQualityChanged(FUISliderBar sliderBar, float sliderValue)
    {
    }

    protected void HandleOkButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        // The second argument of each setter is false, and Save is called once, after all the
        // values are set.
        FApp.PlayerData.SetEnableAA(mEnableAAButton.Checked, false);
        FApp.PlayerData.SetEnableHDTextures(mEnableHDTexturesButton.Checked, false);
        // If neither screen toggle is checked, the paradigm keeps whatever the toggle handlers
        // last set, which is None after either one was unchecked.
        if (mForceSmallScreenButton.Checked)
        {
            FApp.PlayerData.MobileUIParadigm = FPlayerData.MobileUIParadigms.SmallScreen;
        }
        else if (mForceLargeScreenButton.Checked)
        {
            FApp.PlayerData.MobileUIParadigm = FPlayerData.MobileUIParadigms.LargeScreen;
        }
        // The float slider value is truncated to an int, e.g. 2.9 would become 2.
        FApp.PlayerData.SetShadowQuality((int) mShadowQualitySlider.GetSliderValue(), false);
        FApp.PlayerData.Save();
        
        // Quality and video mode are applied only after the new values have been saved.
        FApp.UpdateQualitySettings();
        FApp.UpdateVideoMode(true);

        TransitionOut(mDialog);
    }
}
