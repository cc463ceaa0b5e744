/*
 * Builds a modal options dialog whose toggles and sliders take their starting values from
 * FApp.PlayerData, with toggles in a left vertical stack and sliders plus a graphics button in a
 * right one. The constructor creates every control once and wires its handler. LayoutPage empties
 * and refills both stacks each time it runs. HandleAddedToStage calls LayoutPage and then
 * SyncSettings, which copies current PlayerData and SoundManager values into the controls, and
 * only then starts the dialog transition. Toggle handlers flip the matching PlayerData flag, and
 * slider handlers write the new value to PlayerData and, for volumes, to the sound manager;
 * PlayerData.Save runs in OnCompleteTransitionOut, which follows either the title-bar close button
 * or Escape.
 */
using System;
using UnityEngine;

public class FPageOptions : FUIPage
{
	/// <summary>
	/// Passed as the last SetText argument for every toggle label.
	/// </summary>
	public const float cToggleButtonTextOffset = -20;
	public const float cTextSize = 36;
	/// <summary>
	/// Used both as the width of each stack and as the width each slider is stacked at.
	/// </summary>
	public const float cStackWidth = 500;

	/// <summary>
	/// Only the y component is used, as the vertical spacing given to both stacks.
	/// </summary>
	public static readonly Vector2 cMargin = new Vector2(16,16);
	/// <summary>
	/// Toggles are stacked at this size, and its y (64) is also the height each slider row gets in
	/// LayoutAndStackSlider.
	/// </summary>
	public static readonly Vector2 cToggleButtonSize = new Vector2(64,64);
	/// <summary>
	/// Stack size for plain text buttons, here only the graphics button.
	/// </summary>
	public static readonly Vector2 cTextButtonSize = new Vector2(400,96);

	protected FUICollider mBackground;
	protected FNode mDialog;
	protected FSlicedSprite mDialogBackground;
	protected FUITitleBar mTitleBar;

	protected FVersionLabel mVersionLabel;

	protected FUIButton mResetButton;

	protected FUIToggleButton mShowDamageButton;
	protected FUIToggleButton mWarnUnfinishedTurnsButton;
	protected FUIToggleButton mForceDrag;
	protected FUIToggleButton mAlwaysShowUnitStats;
	protected FUIToggleButton mFlipTable;
	protected FUIToggleButton mGameplayHints;
	protected FUIToggleButton mHeroVO;

	protected FUISliderBar mMasterVolumeSlider;
	protected FUISliderBar mFXVolumeSlider;
	protected FUISliderBar mMusicVolumeSlider;
	protected FUISliderBar mCardSpeedSlider;
	
	protected FUIButton mGraphicsButton;

	/// <summary>
	/// Both stacks are cleared and rebuilt on every LayoutPage call, so their contents come from
	/// LayoutPage rather than from the constructor.
	/// </summary>
	protected FNodeStack mLeftStack;
	protected FNodeStack mRightStack;

    public FPageOptions(string name) : base(name)
	{
		// The dialog eases in with BackOut over 0.5 s and leaves with SineIn in 0.1 s, while the
		// fade takes 0.25 s in and 0.1 s out.
		TransitionDialogInEaseType = GoEaseType.BackOut;
		TransitionDialogOutEaseType = GoEaseType.SineIn;
		TransitionDialogInTime = 0.5f;
		TransitionDialogOutTime = 0.1f;
		
		TransitionFadeInTime = 0.25f;
		TransitionFadeOutTime = 0.1f;

		Modal = true;
		TransitionStyle = TransitionStyles.Fade;

		// Collider behind the dialog, resized to the dialog area in LayoutPage.
		mBackground = new FUICollider("Options", false);
		mBackground.SetParent(this);

		mDialog = new FNode("DialogOptions");
		mDialog.SetParent(this);

		mDialogBackground = new FSlicedSprite("DialogBackground004.png");
		mDialogBackground.SetParent(mDialog);

		mTitleBar = new FUITitleBar(Name + ".TitleBar");
		mTitleBar.SetTitle(FLoc.GetString("Options.Ingame"));
		// The title bar's close button goes through CloseDialog, giving the same exit path as
		// Escape in HandleInput.
		mTitleBar.SetCloseButton(CloseDialog, true);
		mTitleBar.SetParent(mDialog);

		mLeftStack = new FNodeStack("LeftStack", FNodeStack.Modes.Vertical, cMargin.y);
		mLeftStack.SetParent(mDialog);
		mRightStack = new FNodeStack("RightStack", FNodeStack.Modes.Vertical, cMargin.y);
		mRightStack.SetParent(mDialog);


		mVersionLabel = new FVersionLabel();
		mVersionLabel.Color = FUI.Colors.UIEmphasis;
		mVersionLabel.Justify(FNode.Sides.Right, FNode.Sides.Bottom);
		mVersionLabel.SetParent(mDialog);

		// Master and FX pass continuousUpdates false; only the music slider keeps the default of
		// true.
		mMasterVolumeSlider = AllocateSlider("MasterVolume", FApp.PlayerData.MasterVolume, new System.Action<FUISliderBar, float>(HandleMasterVolumeChanged), false);
		mFXVolumeSlider = AllocateSlider("FXVolume", FApp.PlayerData.EffectVolume, new System.Action<FUISliderBar, float>(HandleFXVolumeChanged), false);
		mMusicVolumeSlider = AllocateSlider("MusicVolume", FApp.PlayerData.MusicVolume, new System.Action<FUISliderBar, float>(HandleMusicVolumeChanged));

		mHeroVO = AllocateToggle("Options.HeroVO", FApp.PlayerData.EnableVO, new System.Action<FUIButton, FTouch>(HandleEnableVO));

		mWarnUnfinishedTurnsButton = AllocateToggle("Options.WarnUnfinishedTurns", FApp.PlayerData.WarnUnfinishedTurns, new System.Action<FUIButton, FTouch>(HandleToggleWarnUnfinishedTurnsButton));

		mForceDrag = AllocateToggle("Options.ForceDrag", FApp.PlayerData.ForceDrag, HandleForceDragButton);

		mAlwaysShowUnitStats = AllocateToggle("Options.AlwaysShowUnitStats", FApp.PlayerData.AlwaysShowUnitStats, HandleAlwaysShowUnitStats);

		mFlipTable = AllocateToggle("Options.FlipTable", FApp.PlayerData.FlipTable, HandleFlipTable);

		mGameplayHints = AllocateToggle("Options.GameplayHints", FApp.PlayerData.GameplayHints, HandleGameplayHints);

		mGraphicsButton = AllocateButton("GraphicsOptions", HandleGraphicsButton);

		// With the range 0 to 1 given alongside it, the step is 0.125, so values such as 0.25 or
		// 0.875 lie on step boundaries.
		const float cardSpeedSliderSteps = 1 / 8.0f;
		mCardSpeedSlider = AllocateSlider("Options.CardSpeed", FApp.PlayerData.CardSpeed, new System.Action<FUISliderBar, float>(HandleCardSpeedChanged), false, 0, 1, cardSpeedSliderSteps);
	}

	public override void LayoutPage()
	{
		base.LayoutPage();

		// The dialog starts at full screen size; on iPhone X only the width is cut to 80%, e.g.
		// 2436 becomes 1948.8, while the height stays unchanged.
		Vector2 dialogSize = Futile.Screen.Size;

		if (FApp.OnIPhoneX()) dialogSize.x *= .8f;
		mBackground.SetSize(dialogSize);
		mBackground.DockInside(this, InnerDock.Center, dialogSize);

		// Collider, dialog node and dialog background all share this one size, so they stay
		// aligned.
		mDialog.DockInside(this, InnerDock.Center, dialogSize);
		mDialogBackground.DockInside(mDialog, InnerDock.Center, dialogSize);
		var titleBarSize = new Vector2(dialogSize.x, FUITitleBar.cDefaultHeight);
		mTitleBar.Layout(titleBarSize);
		// The title bar spans the full dialog width and is docked to the top, shifted by its own
		// exterior margin.
		mTitleBar.DockInside(mDialog, InnerDock.Top, titleBarSize, 0, -mTitleBar.ExteriorMargin);

		// Set up the stacks for dockings.
		mLeftStack.DockInside(mDialog, InnerDock.Bottom, cStackWidth, Futile.Screen.Height - 200, -314, 64);
		// The stacks are emptied after docking so that a repeated LayoutPage starts from no
		// children before the calls below add them again; the -314 and 314 arguments mirror the
		// two stacks about the centre.
		mLeftStack.ClearStack(false);
		mRightStack.DockInside(mDialog, InnerDock.Bottom, cStackWidth, Futile.Screen.Height - 200, 314, 64);
		mRightStack.ClearStack(false);


		mVersionLabel.DockInside(mDialog, InnerDock.Bottom, FVersionLabel.cVersionLabelSize);

		// Layout and re-stack
		LayoutAndStackToggle(mWarnUnfinishedTurnsButton, mLeftStack);
		LayoutAndStackToggle(mForceDrag, mLeftStack);
		LayoutAndStackToggle(mAlwaysShowUnitStats, mLeftStack);
		LayoutAndStackToggle(mFlipTable, mLeftStack);
		LayoutAndStackToggle(mGameplayHints, mLeftStack);

		LayoutAndStackSlider(mMasterVolumeSlider, mRightStack);
		LayoutAndStackSlider(mFXVolumeSlider, mRightStack);
		LayoutAndStackSlider(mMusicVolumeSlider, mRightStack);
		LayoutAndStackSlider(mCardSpeedSlider, mRightStack);
		LayoutAndStackButton(mGraphicsButton, mRightStack);

		// Positions have just changed for many children, so the whole subtree is marked dirty in a
		// single pass.
		MarkDirtyRecursive();
	}

	public override void HandleAddedToStage()
	{
        base.HandleAddedToStage();
		// Layout and value sync both finish before TransitionIn, so the dialog animates in already
		// placed and showing current settings.
		LayoutPage();
        SyncSettings();
		TransitionIn(mDialog);
		MarkDirtyRecursive();
	}
	/// <summary>
	/// Static so any page can build a slider styled like these. A quantizeValue of -1 is the
	/// default when no step is wanted. On mobile the knob gets the vector (3, 1.5) where other
	/// platforms pass Vector2.one.
	/// </summary>
	public static FUISliderBar AllocateSlider(string stringId, float initialValue, Action<FUISliderBar, float> handler, bool continuousUpdates = true, float minValue = 0, float maxValue = 1, float quantizeValue = -1)
	{
		FUISliderBar slider = new FUISliderBar(
			"Slider_" + stringId
			);
		slider.SetSliderBar("SliderBackground.png");
		slider.SliderBarColor = FColorNames.Get(FColorNames.DarkGray);
		if (FApp.OnMobile())
		{
			slider.SetSliderButton("SliderForeground.png", 32, 56, new UnityEngine.Vector2(3, 1.5f));
		}
		else
		{
			slider.SetSliderButton("SliderForeground.png", 32, 56, Vector2.one);
		}
		slider.MinValue = minValue;
		slider.MaxValue = maxValue;
		slider.QuantizeStep = quantizeValue;
		slider.ContinuousUpdates = continuousUpdates;
		// The starting value is set before the handler is added, so this assignment cannot reach
		// the handler.
		slider.SetSliderValue(initialValue);
		slider.AddHandleSliderValueChanged(handler);
		// If localization returns null or empty, the raw id becomes the label, e.g.
		// "MasterVolume".
		string s = FLoc.GetString(stringId);
		if(string.IsNullOrEmpty(s))
		{
			s = stringId;
		}

		// The label is a child that fills the slider, so the text is drawn over the bar.
		var label = new FLabel("DefaultStyleLight", s, cTextSize);
		label.SetParent(slider);
		label.ExpandToFill(slider);
		return slider;
	}
	public void LayoutAndStackSlider(FUISliderBar slider, FNodeStack stack)
	{
		stack.StackChild(slider, new Vector2(cStackWidth, cToggleButtonSize.y));
	}

	/// <summary>
	/// Builds a toggle with on and off images and a 400-wide label. The label falls back to the id
	/// when no localized text is found. The handler is attached on release.
	/// </summary>
	public FUIToggleButton AllocateToggle(string stringId, bool initialValue, System.Action<FUIButton, FTouch> handler)
	{
		FUIToggleButton button = new FUIToggleButton(
			"Button_" + stringId
			);
		button.SetForeground("ButtonOn.png");
		button.SetForegroundUnchecked("ButtonOff.png");
		button.AddHandleRelease(handler);
		string s = FLoc.GetString(stringId);
		if(string.IsNullOrEmpty(s))
		{
			s = stringId;
		}
		button.SetText(s, "DefaultStyleLight", cTextSize, 400, true, cToggleButtonTextOffset);
		button.Checked = initialValue;
		return button;
	}
	public void LayoutAndStackToggle(FUIToggleButton button, FNodeStack stack)
	{
		// The toggle is stacked at 64x64 with an extra Vector2(214, 0), and its text is justified
		// only after the stack has placed it.
		stack.StackChild(button, cToggleButtonSize, new Vector2(214, 0));
		button.JustifyText(FNode.Sides.Left, FNode.Sides.Bottom);
	}

	public FUIButton AllocateButton(string stringId, System.Action<FUIButton, FTouch> handler)
	{
		FUIButton button = new FUIButton(
			"Button_" + stringId
			);
		button.SetBackground(FUI.SpriteNames.SpindleButtonBlue);
		button.SetForegroundColor(FUI.Colors.UIBody);
		button.AddHandleRelease(handler);
		string s = FLoc.GetString(stringId);
		if(string.IsNullOrEmpty(s))
		{
			s = stringId;
		}
		// Plain buttons use the stroke text style, unlike the light style used for toggles and
		// sliders.
		button.SetText(s, "DefaultStyleStroke", cTextSize, 14);
		return button;
	}
	public void LayoutAndStackButton(FUIButton button, FNodeStack stack)
	{
		stack.StackChild(button, cTextButtonSize);
	}

	/// <summary>
	/// Escape closes the dialog like the close button but plays the close sound, and returns true
	/// so the key counts as handled.
	/// </summary>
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

    /// <summary>
    /// Handlers flip PlayerData without reading button.Checked, so the two stay in step only from a
    /// matching start, which SyncSettings sets up on every show.
    /// </summary>
    protected void HandleToggleWarnUnfinishedTurnsButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet(FSoundSetNames.UIButton);
        FApp.PlayerData.WarnUnfinishedTurns = !FApp.PlayerData.WarnUnfinishedTurns;
    }

    protected void HandleAlwaysShowUnitStats(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet(FSoundSetNames.UIButton);
        FApp.PlayerData.AlwaysShowUnitStats = !FApp.PlayerData.AlwaysShowUnitStats;
    }

	protected void HandleEnableVO(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet(FSoundSetNames.UIButton);
		FApp.PlayerData.EnableVO = !FApp.PlayerData.EnableVO;
	}

    protected void HandleFlipTable(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet(FSoundSetNames.UIButton);
        FApp.PlayerData.FlipTable = !FApp.PlayerData.FlipTable;
        // PageVisWorld can be null, and the player status is refreshed only when it exists.
        if (FApp.PageVisWorld != null)
        {
            FApp.PageVisWorld.ShowPlayerStatus();
        }
    }

    protected void HandleGameplayHints(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet(FSoundSetNames.UIButton);
        FApp.PlayerData.GameplayHints = !FApp.PlayerData.GameplayHints;
        // Only switching hints on empties the never-show-again list of dynamic hints; switching
        // them off leaves that list as it is.
        if (FApp.PlayerData.GameplayHints)
        {
            FApp.PlayerData.RemoveAllDynamicHintsInNeverShowAgainList();
        }
    }
	
	protected void HandleToggleESCDeselectsButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet(FSoundSetNames.UIButton);
		FApp.PlayerData.ESCDeselects = ! FApp.PlayerData.ESCDeselects;
	}

    protected void HandleForceDragButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet(FSoundSetNames.UIButton);
        FApp.PlayerData.ForceDrag = !FApp.PlayerData.ForceDrag;
    }

    protected void CloseDialog()
	{
		FApp.SoundManager.PlaySoundSet(FSoundSetNames.UIButton);
		TransitionOut(mDialog);
	}
	
	protected void HandleMusicVolumeButton(FUIButton button, FTouch touch)
	{
		// Mutes the music if any music volume is set, otherwise restores the sound manager's
		// default, and writes the result to both SoundManager and PlayerData.
		float musicVolume = FSoundManager.DefaultMusicVolume;
		if(FApp.SoundManager.MusicVolume > 0)
		{
			musicVolume = 0;
		}
		FApp.SoundManager.MusicVolume = musicVolume;
		FApp.PlayerData.MusicVolume = musicVolume;
		FApp.SoundManager.PlaySoundSet(FSoundSetNames.UIButton);
	}
	
	protected void HandleDebugButton(FUIButton button, FTouch touch)
	{
	}
	
	protected void HandleGraphicsButton(FUIButton button, FTouch touch) {
		FApp.SoundManager.PlaySoundSet(FSoundSetNames.UIButton);
		// Pushes the graphics options page on top of this one.
		FApp.HUD.PushPage(FApp.HUD.PageOptionsGraphics, true , false);
	}
	
	protected void OnDisconnected() {
        // The handler removes itself from DisconnectedEvent, so one subscription yields one call.
        FApp.MetaConnection.DisconnectedEvent -= OnDisconnected;

        FApp.AuthManager.AddHackMetaEmailAddress(FApp.PlayerData.EmailAddress);
	}

    protected override void OnCompleteTransitionOut(AbstractGoTween tween)
    {
        // Settings are written before the base completion handling runs.
        FApp.PlayerData.Save();

        base.OnCompleteTransitionOut(tween);
    }

    /// <summary>
    /// Every control is null-checked before use. Volume sliders read from the SoundManager, while
    /// toggles and card speed read from PlayerData. Runs on each show, so changes made elsewhere
    /// appear in the controls.
    /// </summary>
    public void SyncSettings()
    {
        FPlayerData pd = FApp.PlayerData;
        FSoundManager sm = FApp.SoundManager;
		if(mWarnUnfinishedTurnsButton != null)
		{
			mWarnUnfinishedTurnsButton.Checked = pd.WarnUnfinishedTurns;
		}
		if(mForceDrag != null)
		{
			mForceDrag.Checked = pd.ForceDrag;
		}
		if(mAlwaysShowUnitStats != null)
		{
			mAlwaysShowUnitStats.Checked = pd.AlwaysShowUnitStats;
		}
        if (mFlipTable != null)
        {
            mFlipTable.Checked = pd.FlipTable;
        }
        if (mGameplayHints != null)
        {
            mGameplayHints.Checked = pd.GameplayHints;
        }
        if (mHeroVO != null) {
            mHeroVO.Checked = pd.EnableVO;
        }
		if(mMasterVolumeSlider != null)
		{
			mMasterVolumeSlider.SetSliderValue(sm.MasterVolume);
		}
		if(mFXVolumeSlider != null)
		{
			mFXVolumeSlider.SetSliderValue(sm.EffectVolume);
		}
		if(mMusicVolumeSlider != null)
		{
			mMusicVolumeSlider.SetSliderValue(sm.MusicVolume);
		}
        if (mCardSpeedSlider != null)
        {
            mCardSpeedSlider.SetSliderValue(pd.CardSpeed);
        }
    }

	/// <summary>
	/// Master and FX play a click after the change so it is heard at the new level; the music
	/// handler plays none.
	/// </summary>
	public void HandleMasterVolumeChanged(FUISliderBar sliderBar, float sliderValue)
	{
		FApp.PlayerData.MasterVolume = sliderValue;
		FApp.SoundManager.MasterVolume = sliderValue;
		FApp.SoundManager.PlaySoundSet(FSoundSetNames.UIButton);
	}

	public void HandleFXVolumeChanged(FUISliderBar sliderBar, float sliderValue)
	{
		FApp.PlayerData.EffectVolume = sliderValue;
		FApp.SoundManager.EffectVolume = sliderValue;
		FApp.SoundManager.PlaySoundSet(FSoundSetNames.UIButton);
	}
	
	public void HandleMusicVolumeChanged(FUISliderBar sliderBar, float sliderValue)
	{
		FApp.PlayerData.MusicVolume = sliderValue;
		FApp.SoundManager.MusicVolume = sliderValue;
	}
    /// <summary>
    /// Card speed is stored only in PlayerData, with no live object updated here.
    /// </summary>
    public void HandleCardSpeedChanged(FUISliderBar sliderBar, float sliderValue)
    {
        FApp.PlayerData.CardSpeed = sliderValue;
    }
}
