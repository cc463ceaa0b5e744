/*
 * Builds and runs a tabbed settings page with four modes: gameplay, graphics, account and misc.
 * The constructor creates every widget once, seeded from player data or the social manager. Each
 * layout pass re-docks two column stacks, clears them and stacks only the widgets for the current
 * mode. Gameplay, audio and social settings take effect as soon as their handler runs. Graphics
 * toggles and the shadow slider are staged instead: a snapshot of their values drives an "unsaved
 * changes" label until the apply button writes them to player data, saves and refreshes quality
 * and video mode.
 */
using UnityEngine;
using TangoSim;
using System;
using System.Text;
using System.Collections.Generic;

public class FPagePregameOptions : FPageTabbed
{
	public static readonly Vector2 cMargin = new Vector2(16, 16);

	public static readonly Vector2 cToggleButtonSize = new Vector2(64, 64);
	public static readonly Vector2 cTextButtonSize = new Vector2(400, 96);

	public const float cToggleButtonTextOffset = -20f;
	public const float cTextSize = 36f;
	public const float cStackWidth = 500f;

	protected FSlicedSprite mContentsBackground;

	protected FUIButton mResetButton;

	/// <summary>
	/// Mode indices stay -1 until AddTabs assigns them, so before then LayoutContent matches no
	/// mode and lays out no options.
	/// </summary>
	protected int mModeGameplay = -1;
	protected int mModeGraphics = -1;
	protected int mModeAccount = -1;
	protected int mModeMisc = -1;

	// Gameplay
	protected FUIToggleButton mShowDamageButton;
	protected FUIToggleButton mWarnUnfinishedTurnsButton;
	protected FUIToggleButton mForceDrag;
	protected FUIToggleButton mAlwaysShowUnitStats;
	protected FUIToggleButton mFlipTable;
	protected FUIToggleButton mGameplayHints;
	protected FUIToggleButton mBlockFriendRequests;
	protected FUIToggleButton mBlockFriendlyGames;
	protected FUISliderBar mMasterVolumeSlider;
	protected FUISliderBar mFXVolumeSlider;
	protected FUISliderBar mMusicVolumeSlider;
	protected FUIToggleButton mHeroVO;
	protected FUISliderBar mCardSpeedSlider;

	// Misc
	protected FUIButton mAboutButton;
	protected FUIButton mBuildNotesButton;
	protected FUIButton mCreditsButton;
	protected FUIButton mResetOptionsButton;
	protected FUIButton mKnowledgeBaseButton;
	protected FNodeStack mLeftStack;
	protected FNodeStack mRightStack;

	protected FUIButton mQuitGameButton;

	// Graphics
	protected FUIToggleButton mEnableAAButton;
	protected FUIToggleButton mEnableHDTexturesButton;
	protected FUIToggleButton mForceSmallScreenButton;
	protected FUIToggleButton mForceLargeScreenButton;
	protected FUISliderBar mShadowQualitySlider;

	// Resolution picker
	protected FUIButton mOkButton;
	protected FUIButton mCancelButton;
	protected int mDesiredResolutionWidth;
	protected int mDesiredResolutionHeight;
	protected int mDesiredRefreshRate;
	/// <summary>
	/// Decided once in the constructor. When false, the HD texture setting is forced off and its
	/// toggle refuses to stay checked.
	/// </summary>
	private bool mCanDoHDTextures = true;

	protected FUIButton mConfirmButton;
	/// <summary>
	/// Snapshot of the AA toggle, HD texture toggle and shadow slider, keyed by widget, taken when
	/// graphics settings were last synced or applied. Values are boxed bools for toggles and boxed
	/// floats for sliders. Comparing live values against this map decides whether the
	/// unsaved-changes label is shown.
	/// </summary>
	protected Dictionary<FNode, object> mInitialGraphicsValues = new Dictionary<FNode, object>();
	protected FLabel mUnsavedChanges;

	// Persona
	protected FPanelPersona mPersonaPanel;

	/// <summary>
	/// Creates every widget for all tabs up front. Layout later only re-parents them into stacks,
	/// so the state of each widget survives tab switches.
	/// </summary>
	public FPagePregameOptions(string name) : base(name, false)
	{
		mContentsBackground = new FSlicedSprite(Name + ".Background", "DialogBackground004.png", -1);
		mContentsBackground.SetParent(mContents);

		mLeftStack = new FNodeStack("LeftStack", FNodeStack.Modes.Vertical, cMargin.y);
		mLeftStack.SetParent(mContents);

		mRightStack = new FNodeStack("RightStack", FNodeStack.Modes.Vertical, cMargin.y);
		mRightStack.SetParent(mContents);

		// Audio settings
		mMasterVolumeSlider = FPageOptions.AllocateSlider("MasterVolume",
														  FApp.PlayerData.MasterVolume,
														  HandleMasterVolumeChanged);
		mFXVolumeSlider = FPageOptions.AllocateSlider("FXVolume",
													  FApp.PlayerData.EffectVolume,
													  HandleFXVolumeChanged);
		mMusicVolumeSlider = FPageOptions.AllocateSlider("MusicVolume",
														 FApp.PlayerData.MusicVolume,
														 HandleMusicVolumeChanged, true);

		mHeroVO = AllocateToggle("Options.HeroVO",
								 FApp.PlayerData.EnableVO,
								 HandleEnableVO);

		// Gameplay settings
		mWarnUnfinishedTurnsButton = AllocateToggle("Options.WarnUnfinishedTurns", FApp.PlayerData.WarnUnfinishedTurns,HandleToggleWarnUnfinishedTurnsButton);
		mForceDrag = AllocateToggle("Options.ForceDrag", FApp.PlayerData.ForceDrag, HandleForceDragButton);
		mAlwaysShowUnitStats = AllocateToggle("Options.AlwaysShowUnitStats", FApp.PlayerData.AlwaysShowUnitStats, HandleAlwaysShowUnitStats);
		mFlipTable = AllocateToggle("Options.FlipTable", FApp.PlayerData.FlipTable, HandleFlipTable);
		mGameplayHints = AllocateToggle("Options.GameplayHints", FApp.PlayerData.GameplayHints, HandleGameplayHints);

		// Used as the dead-zone margin for the card speed slider. For example, with 0.125 on a 0
		// to 1 range, the outer 12.5% at each end is dead zone.
		float margin = 0.125f; // 12.5% of slider volume on either edge will be a dead zone
		mCardSpeedSlider = FPageOptions.AllocateSlider("Options.CardSpeed",
													   FApp.PlayerData.CardSpeed,
													   HandleCardSpeedChanged,
													   false,
													   0.0f, 1.0f,
													   margin);

		// These two toggles read their state from the social manager, not from player data, and
		// SyncSettings does not touch them.
		mBlockFriendRequests = AllocateToggle("Options.BlockFriendRequests", FApp.SocialManager.IsBlockingFriendRequests, HandleToggleBlockFriendRequests);
		mBlockFriendlyGames = AllocateToggle("Options.BlockFriendlyGames", FApp.SocialManager.IsBlockingFriendlyGames, HandleToggleBlockFriendlyGameRequests);

		// Graphics settings
		mEnableAAButton = AllocateToggle("GraphicsOptions.EnableAA", FApp.PlayerData.EnableAA, HandleEnableAAButton);
		mEnableHDTexturesButton = AllocateToggle("GraphicsOptions.EnableHDTextures", FApp.PlayerData.EnableHDTextures, HandleEnableHDTexturesButton);
		mForceSmallScreenButton = AllocateToggle("GraphicsOptions.ForceSmallScreen", FApp.PlayerData.MobileUIParadigm == FPlayerData.MobileUIParadigms.SmallScreen, HandleForceSmallScreenButton);
		mForceLargeScreenButton = AllocateToggle("GraphicsOptions.ForceLargeScreen", FApp.PlayerData.MobileUIParadigm == FPlayerData.MobileUIParadigms.LargeScreen, HandleForceLargeScreenButton);
		mShadowQualitySlider = FPageOptions.AllocateSlider("GraphicsOptions.ShadowQuality",
														   FApp.PlayerData.ShadowQuality,
														   HandleShadowQualityChanged,
														   true,
														   0, 4, 1);
		// HD textures are allowed only when the performance manager's maximum mip quality is 0.
		// Otherwise the stored preference is switched off here, so a later SyncSettings unchecks
		// the toggle.
		mCanDoHDTextures = FPerformanceManager.GetMaxMipQuality() == 0;
		if (!mCanDoHDTextures)
		{
			FApp.PlayerData.SetEnableHDTextures(false);
		}

		mConfirmButton = FUI.Buttons.AllocateStandardButton2("ApplyButton", HandleConfirmButton);
		mConfirmButton.SetBackground("SpindleButtonGreen.png");
		mUnsavedChanges = new FLabel("DefaultStyleLightStroke", FLoc.GetString("Options.UnsavedChanges"), cTextSize);
		// The label is docked once here but shown only while it is parented.
		// UnsavedGraphicsChanges attaches it and detaches it.
		mUnsavedChanges.DockInside(mContents, InnerDock.Top, mContents.Extents.width - (256), cTextSize, 0, -16);

		mPersonaPanel = new FPanelPersona(Name + ".MyStuffPanel");

		// Misc
		mBuildNotesButton = AllocateButton("Options.BuildNotes", HandleBuildNotesButton);
		mAboutButton = AllocateButton("About", HandleAboutButton);
		mCreditsButton = AllocateButton("Credits", HandleCreditsButton);
		mResetOptionsButton = AllocateButton("ResetOptionsButton", HandleResetOptionsButton);
		mKnowledgeBaseButton = AllocateButton("KnowledgeBaseButton", HandleKnowledgeBaseButton);

		mQuitGameButton = AllocateButton("QuitGameButton", HandleQuitGameButton);
		mQuitGameButton.SetBackground("SpindleButtonRed.png");
	}
	
	/// <summary>
	/// Flips the stored state inside the social manager. The toggle's checked state is re-read from
	/// the social manager the next time the gameplay tab is laid out.
	/// </summary>
	private void HandleToggleBlockFriendlyGameRequests(FUIButton arg1, FTouch arg2)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.SocialManager.ToggleBlockFriendlyGames();
	}

	private void HandleToggleBlockFriendRequests(FUIButton arg1, FTouch arg2)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.SocialManager.ToggleBlockNewFriendRequests();
	}
	
	/// <summary>
	/// Registers the four modes in this order and stores the indices AddMode returns. It then
	/// creates one tab button per mode, and each button's handler switches to its mode.
	/// </summary>
	protected override void AddTabs()
	{
		mModeGameplay = AddMode("Gameplay");
		mModeGraphics = AddMode("Graphics");
		mModeAccount = AddMode("Account");
		mModeMisc = AddMode("Misc");

		FPageTabbedTab tab = AllocateTabButton(Name + ".ButtonGameplay",
											   mModeGameplay,
											   HandleButtonGameplay);
		mButtonTabs.Add(tab);

		tab = AllocateTabButton(Name + ".ButtonGraphics",
								mModeGraphics,
								HandleButtonGraphics);
		mButtonTabs.Add(tab);

		tab = AllocateTabButton(Name + ".ButtonAccount",
								mModeAccount,
								HandleButtonAccount);
		mButtonTabs.Add(tab);

		tab = AllocateTabButton(Name + ".ButtonMisc",
								mModeMisc,
								HandleButtonMisc);
		mButtonTabs.Add(tab);

		FinishAddTabs (null,256,96);
	}

	/// <summary>
	/// Rebuilt on every mode change. The background is the contents width minus 64 by the contents
	/// height scaled by cGridScale. It calls SyncSettings, which reloads all widgets from player
	/// data and resets the graphics snapshot, so unconfirmed graphics edits are dropped when the
	/// layout runs.
	/// </summary>
	protected override void LayoutContent()
	{
		Vector2 backgroundSize = new Vector2(mContentsSize.x - 64, mContentsSize.y * cGridScale);
		mContentsBackground.DockInside(mContents, 
									   InnerDock.Top, 
									   backgroundSize, 0, -32);

		// The persona panel is detached on every pass and reattached only by the account layout,
		// so it never lingers on other tabs.
		mPersonaPanel.Unparent();
		SyncSettings();

		// The two 500-wide stacks are centered at -282 and +282. Their centers are 564 apart,
		// which leaves a 64-unit gap between the columns.
		mLeftStack.DockInside(mContentsBackground, InnerDock.Center, cStackWidth, backgroundSize.y - 32, -282, 0);
		// Stacks are cleared before refilling, so each mode shows only the widgets it stacks
		// itself.
		mLeftStack.ClearStack();

		mRightStack.DockInside(mContentsBackground, InnerDock.Center, cStackWidth, backgroundSize.y - 32, 282, 0);
		mRightStack.ClearStack();

		if (mMode == mModeGameplay)
		{
			LayoutGameplayOptions();
		}
		else if (mMode == mModeGraphics)
		{
			LayoutGraphicsOptions();
		}
		else if (mMode == mModeAccount)
		{
			LayoutAccountOptions(backgroundSize);
		}
		else if (mMode == mModeMisc)
		{
			LayoutMiscOptions();
		}
	}

	/// <summary>
	/// Sliders go into the left column and toggles into the right. The social toggles are
	/// re-checked afterwards from the social manager, because SyncSettings does not cover them.
	/// </summary>
	protected void LayoutGameplayOptions()
	{
		// Audio options
		LayoutAndStackSlider(mMasterVolumeSlider, mLeftStack);
		LayoutAndStackSlider(mFXVolumeSlider, mLeftStack);
		LayoutAndStackSlider(mMusicVolumeSlider, mLeftStack);
		LayoutAndStackSlider(mCardSpeedSlider, mLeftStack);

		LayoutAndStackToggle(mWarnUnfinishedTurnsButton, mRightStack);
		LayoutAndStackToggle(mForceDrag, mRightStack);
		LayoutAndStackToggle(mAlwaysShowUnitStats, mRightStack);
		LayoutAndStackToggle(mFlipTable, mRightStack);
		LayoutAndStackToggle(mGameplayHints, mRightStack);
		LayoutAndStackToggle(mBlockFriendRequests, mRightStack);
		LayoutAndStackToggle(mBlockFriendlyGames, mRightStack);

		mBlockFriendRequests.Checked = FApp.SocialManager.IsBlockingFriendRequests;
		mBlockFriendlyGames.Checked = FApp.SocialManager.IsBlockingFriendlyGames;
	}

	/// <summary>
	/// The AA toggle appears only when the app allows antialiasing and is explicitly detached
	/// otherwise. The small-screen and large-screen toggles are stacked only when the HUD shows
	/// mobile buttons.
	/// </summary>
	protected void LayoutGraphicsOptions()
	{
		if (FApp.IsAntialiasAllowed())
		{
			LayoutAndStackToggle(mEnableAAButton, mLeftStack);
		}
		else
		{
			mEnableAAButton.Unparent();
		}

		LayoutAndStackToggle(mEnableHDTexturesButton, mLeftStack);

		if (FApp.HUD.ShowMobileButtons())
		{
			LayoutAndStackToggle(mForceSmallScreenButton, mLeftStack);
			LayoutAndStackToggle(mForceLargeScreenButton, mLeftStack);
		}

		LayoutAndStackSlider(mShadowQualitySlider, mLeftStack);
		LayoutAndStackButton(mConfirmButton, mRightStack);
	}

	/// <summary>
	/// The persona panel fills the whole background rather than using the column stacks. It is laid
	/// out at that size before it is docked.
	/// </summary>
	protected void LayoutAccountOptions(Vector2 backgroundSize)
	{
		mPersonaPanel.SetParent(mContentsBackground);
		mPersonaPanel.Layout(backgroundSize);
		mPersonaPanel.DockInside(mContentsBackground, InnerDock.Center, backgroundSize);
	}

	protected void LayoutMiscOptions()
	{
		LayoutAndStackButton(mBuildNotesButton, mLeftStack);
		LayoutAndStackButton(mResetOptionsButton, mLeftStack);
		LayoutAndStackButton(mKnowledgeBaseButton, mLeftStack);

		LayoutAndStackButton(mAboutButton, mRightStack);
		LayoutAndStackButton(mCreditsButton, mRightStack);
	}

	/// <summary>
	/// Refreshes widgets from current player data each time the page enters the stage, in case
	/// settings changed elsewhere.
	/// </summary>
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		SyncSettings();
	}

	/// <summary>
	/// Opens the shared string picker with language codes as keys and their native names as labels.
	/// The current choice falls back to "default" when player data is missing or has no saved
	/// language. The current choice is set before the choice list is rebuilt.
	/// </summary>
	protected void HandleSelectLanguageButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");

		FPageStringPicker page = FApp.HUD.StartStringPicker();
		page.AddRandomChoice = false;
		page.AddChoiceChangedEvent(HandleLanguageChanged);
		page.SetTitle(FLoc.GetString("Language.Select", true));
		page.EntrySize = new Vector2(page.ScrollSize.x - 32, 60);

		if ((FApp.PlayerData != null) && (!string.IsNullOrEmpty(FApp.PlayerData.UserSelectedLanguage)))
		{
			page.CurrentChoice = FApp.PlayerData.UserSelectedLanguage;
		}
		else
		{
			page.CurrentChoice = "default";
		}

		page.ClearChoices();
		page.AddChoice("default", FLoc.GetString("VanityOption.Default"), string.Empty, string.Empty);
		page.AddChoice("en", "English", string.Empty, string.Empty);
		page.AddChoice("fr", "français", string.Empty, string.Empty);
		page.AddChoice("it", "italiano", string.Empty, string.Empty);
		page.AddChoice("de", "Deutsche", string.Empty, string.Empty);
		page.AddChoice("es", "Español", string.Empty, string.Empty);
		page.AddChoice("ko", "한국어", string.Empty, string.Empty);
		page.AddChoice("pt", "Português", string.Empty, string.Empty);
		page.AddChoice("ru", "русский", string.Empty, string.Empty);

		FApp.HUD.FinishStringPicker (page);
	}

	/// <summary>
	/// Ignores the change when player data is absent or the name is empty. Otherwise it stores and
	/// saves the code at once and shows an OK dialog. Nothing here reloads text in the running
	/// session.
	/// </summary>
	protected void HandleLanguageChanged(string name)
	{
		FPlayerData playerData = FApp.PlayerData;
		if (playerData == null)
		{
			return;
		}

		if (string.IsNullOrEmpty(name))
		{
			return;
		}

		playerData.UserSelectedLanguage = name;
		playerData.Save();

		FApp.HUD.OpenOkDialog(FLoc.GetString("PauseMenu.RestartButton.Title"),
							  FLoc.GetString("Persona.LogOut.Restart.Details"));
	}

	protected void HandleButtonGameplay(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButtonSpindleTab");
		SetMode(mModeGameplay);
	}

	protected void HandleButtonGraphics(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButtonSpindleTab");
		SetMode(mModeGraphics);
	}

	protected void HandleButtonAccount(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButtonSpindleTab");
		SetMode(mModeAccount);
	}

	protected void HandleButtonMisc(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButtonSpindleTab");
		SetMode(mModeMisc);
	}

	/// <summary>
	/// Any mode change re-lays out both the tab row and the content, which also runs SyncSettings
	/// through LayoutContent.
	/// </summary>
	protected override void OnSetMode(int oldMode, int currentMode)
	{
		LayoutTabs();
		LayoutContent();
	}

	protected override void HandleUpdate()
	{
		base.HandleUpdate();
	}

	/// <summary>
	/// Every slider takes the full stack width and a fixed height of 64.
	/// </summary>
	public void LayoutAndStackSlider(FUISliderBar slider, FNodeStack stack)
	{
		stack.StackChild(slider, new Vector2(cStackWidth, 64));
	}

	/// <summary>
	/// Shared by all toggles. The label falls back to the raw string id when localization returns
	/// an empty string. The release handler is attached before the initial checked state is
	/// applied.
	/// </summary>
	public FUIToggleButton AllocateToggle(string stringId, bool initialValue, Action<FUIButton, FTouch> handler)
	{
		FUIToggleButton button = new FUIToggleButton("Button_" + stringId);
		button.SetForeground("ButtonOn.png");
		button.SetForegroundUnchecked("ButtonOff.png");
		button.AddHandleRelease(handler);
		string loc = FLoc.GetString(stringId);
		string text = string.IsNullOrEmpty(loc) ? stringId : loc;
		button.SetText(text, "DefaultStyleLight", cTextSize, 400f, true, cToggleButtonTextOffset);
		button.Checked = initialValue;
		return button;
	}

	/// <summary>
	/// Toggles are stacked at a fixed 64x64 size, and their text is then justified against the
	/// stacked position.
	/// </summary>
	public void LayoutAndStackToggle(FUIToggleButton button, FNodeStack stack)
	{
		stack.StackChild(button, cToggleButtonSize, new Vector2(214, 0));
		button.JustifyText (FNode.Sides.Left, FNode.Sides.Right);
	}

	/// <summary>
	/// Builds a blue text button with the same localization fallback as AllocateToggle. Callers may
	/// swap the background afterwards, as the apply and quit buttons do.
	/// </summary>
	public FUIButton AllocateButton(string stringId, Action<FUIButton, FTouch> handler)
	{
		FUIButton button = new FUIButton("Button_" + stringId);
		button.SetBackground("SpindleButtonBlue.png");
		button.SetForegroundColor(FUI.Colors.UIBody);
		button.AddHandleRelease(handler);
		string loc = FLoc.GetString(stringId);
		string text = string.IsNullOrEmpty(loc) ? stringId : loc;
		button.SetText(text, "DefaultStyleStroke", cTextSize, 14f);
		return button;
	}

	public void LayoutAndStackButton(FUIButton button, FNodeStack stack)
	{
		stack.StackChild(button, cTextButtonSize);
	}

	/// <summary>
	/// The toggle handlers in this group invert the stored player-data flag rather than reading the
	/// button. This relies on the button and the data starting in step, which SyncSettings ensures.
	/// </summary>
	protected void HandleToggleWarnUnfinishedTurnsButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.PlayerData.WarnUnfinishedTurns = !FApp.PlayerData.WarnUnfinishedTurns;
	}

	protected void HandleAlwaysShowUnitStats(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.PlayerData.AlwaysShowUnitStats = !FApp.PlayerData.AlwaysShowUnitStats;
	}

	protected void HandleEnableVO(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.PlayerData.EnableVO = !FApp.PlayerData.EnableVO;
	}

	protected void HandleFlipTable(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.PlayerData.FlipTable = !FApp.PlayerData.FlipTable;
	}

	protected void HandleGameplayHints(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.PlayerData.GameplayHints = !FApp.PlayerData.GameplayHints;
		// Only switching hints on clears the never-show-again list. Switching them off leaves that
		// list as it is.
		if (FApp.PlayerData.GameplayHints)
		{
			// If we're turning hints on, make sure all the hints (even the never show again) ones display
			FApp.PlayerData.RemoveAllDynamicHintsInNeverShowAgainList();
		}
	}

	protected void HandleToggleESCDeselectsButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.PlayerData.ESCDeselects = !FApp.PlayerData.ESCDeselects;
	}

	protected void HandleForceDragButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.PlayerData.ForceDrag = !FApp.PlayerData.ForceDrag;
	}

	/// <summary>
	/// Acts as a mute toggle. Any positive music volume becomes 0, and 0 becomes the sound
	/// manager's default music volume. The value is written to both the sound manager and player
	/// data.
	/// </summary>
	protected void HandleMusicVolumeButton(FUIButton button, FTouch touch)
	{
		float volume = FSoundManager.DefaultMusicVolume;
		if (FApp.SoundManager.MusicVolume > 0)
		{
			volume = 0.0f;
		}
		FApp.SoundManager.MusicVolume = volume;
		FApp.PlayerData.MusicVolume = volume;
		FApp.SoundManager.PlaySoundSet("UIButton");
	}

	protected void HandleBuildNotesButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");

		FApp.HUD.PushPage(FApp.HUD.PageNews);
	}

	protected void HandleAboutButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.HUD.PushPage(FApp.HUD.PageAbout);
	}

	protected void HandleCreditsButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.HUD.PushPage(FApp.HUD.PageCredits);
	}

	/// <summary>
	/// Does nothing beyond the click sound when the HUD or its blade page is missing. Otherwise the
	/// blade page asks the player before quitting.
	/// </summary>
	protected void HandleQuitGameButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		if ((FApp.HUD != null) && (FApp.HUD.PageBlade != null))
		{
			FApp.HUD.PageBlade.PromptQuitApp();
		}
	}

	protected void HandleKnowledgeBaseButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.HUD.PushPage(FApp.HUD.PageKnowledgeBase);
	}

	/**
	 * Prompt the player to make sure they actually want to clear their data. Reset all their options, language, etc, on confirm
	 */
	protected void HandleResetOptionsButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");

		// FApp.DoResetOptions runs only from the Yes callback. The No button has a null action, so
		// declining just closes the dialog.
		FApp.HUD.OpenYesNoDialog(
			FLoc.GetString("ResetOptionsTitle"),
			FLoc.GetString("ResetOptionsDescription"),
			FLoc.GetString("YesButton"),
			() => { FApp.DoResetOptions(); },
			FLoc.GetString("NoButton"),
			null,
			null,
			null,
			FUIPage.TransitionStyles.Right,
			FPageOkDialog.AndroidBackButtonType.Button1
		);
	}

	protected void HandleLeaderboardsButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
	}

	protected void HandleAchievementsButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		FAchievementManager.ShowAchievementsUI();
	}

	protected void HandleDebugButton(FUIButton button, FTouch touch)
	{
	}

	protected void HandleGraphicsButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");

		FApp.HUD.PushPage(FApp.HUD.PageOptionsGraphics);
	}

	/// <summary>
	/// Leaves the account id at 0 when there is no session or the session reports 0. A zero id puts
	/// a not-found marker in the subject instead of the number.
	/// </summary>
	protected void HandleContactSupportButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");

		ulong accountId = 0;
		FTangoSession tango = FApp.MetaManager.GetSession();
		if (tango != null)
		{
			if (tango.AccountId != 0)
			{
				accountId = tango.AccountId;
			}
		}

		string recipient = FConfig.SupportEmail;
		string subject = string.Format("[{0}] Hero Academy 2 Support Request", accountId == 0 ? "AccountID not found" : accountId.ToString());
		// The escaped subject encodes spaces as '+', and the replace turns each one into %20 so
		// the mailto subject shows real spaces.
		subject = WWW.EscapeURL(subject).Replace("+","%20");
		string recipientAndSubject = "mailto:" + recipient + "?subject=" + subject;
		Application.OpenURL(recipientAndSubject);
	}

	/// <summary>
	/// Graphics toggles change nothing immediately. They only compare the live widget values with
	/// the snapshot to show or hide the unsaved label.
	/// </summary>
	protected void HandleEnableAAButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		CheckForUnsavedGraphicsSettings();
	}

	/// <summary>
	/// When HD textures are unavailable, the toggle is forced back to unchecked and a fail sound
	/// plays. The unsaved check then finds no change for this widget.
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

		CheckForUnsavedGraphicsSettings();
	}

	/// <summary>
	/// Unlike the other graphics toggles, this writes the screen paradigm straight to player data.
	/// The following SyncSettings then sets both screen toggles from that single value, so checking
	/// one unchecks the other. That SyncSettings also reloads the AA, HD and shadow widgets and
	/// resets the snapshot, so it discards their pending edits.
	/// </summary>
	protected void HandleForceSmallScreenButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");

		FUIToggleButton toggle = (FUIToggleButton)button;
		if (toggle == null)
		{
			return;
		}

		if (toggle.Checked)
		{
			FApp.PlayerData.MobileUIParadigm = FPlayerData.MobileUIParadigms.SmallScreen;
		}
		else
		{
			FApp.PlayerData.MobileUIParadigm = FPlayerData.MobileUIParadigms.None;
		}

		SyncSettings();
	}

	/// <summary>
	/// Mirror of the small-screen handler. Checking selects the large-screen paradigm, unchecking
	/// returns to None, and SyncSettings keeps the two toggles mutually exclusive.
	/// </summary>
	protected void HandleForceLargeScreenButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");

		FUIToggleButton toggle = (FUIToggleButton)button;
		if (toggle == null)
		{
			return;
		}

		if (toggle.Checked)
		{
			FApp.PlayerData.MobileUIParadigm = FPlayerData.MobileUIParadigms.LargeScreen;
		}
		else
		{
			FApp.PlayerData.MobileUIParadigm = FPlayerData.MobileUIParadigms.None;
		}

		SyncSettings();
	}

	public void HandleShadowQualityChanged(FUISliderBar sliderBar, float sliderValue)
	{
		CheckForUnsavedGraphicsSettings();
	}

	/// <summary>
	/// Applies the staged graphics widgets to player data, saves, and pushes quality and video mode
	/// changes to the app. Finally it re-snapshots the widgets so the unsaved label clears. If
	/// neither screen toggle is checked, the paradigm is left as the screen handlers already set
	/// it.
	/// </summary>
	protected void HandleConfirmButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");

		FApp.PlayerData.SetEnableAA(mEnableAAButton.Checked);
		FApp.PlayerData.SetEnableHDTextures(mEnableHDTexturesButton.Checked);
		
		if (mForceSmallScreenButton.Checked)
		{
			FApp.PlayerData.MobileUIParadigm = FPlayerData.MobileUIParadigms.SmallScreen;
		}
		else if (mForceLargeScreenButton.Checked)
		{
			FApp.PlayerData.MobileUIParadigm = FPlayerData.MobileUIParadigms.LargeScreen;
		}

		// The cast truncates toward zero, so a slider value of 2.9 is stored as shadow quality 2.
		FApp.PlayerData.SetShadowQuality((int) mShadowQualitySlider.GetSliderValue());

		FApp.PlayerData.Save();
		FApp.UpdateQualitySettings();
		FApp.UpdateVideoMode(true);
		UpdateGraphicsSettings();
	}

	/// <summary>
	/// Shows or hides the unsaved-changes label by attaching it to or detaching it from the
	/// contents node.
	/// </summary>
	protected void UnsavedGraphicsChanges(bool unsaved)
	{
		if (unsaved)
		{
			mUnsavedChanges.SetParent(mContents);
		}
		else
		{
			mUnsavedChanges.Unparent();
		}
	}

	/// <summary>
	/// Unsubscribes itself first, so each subscription runs this only once. It then passes the
	/// player's stored email address to the auth manager.
	/// </summary>
	protected void OnDisconnected()
	{
		FApp.MetaConnection.DisconnectedEvent -= OnDisconnected;

		FApp.AuthManager.AddHackMetaEmailAddress(FApp.PlayerData.EmailAddress);
	}

	/// <summary>
	/// Persists player data when the page finishes leaving. This is where the immediately applied
	/// gameplay and audio values, which are only set in memory, get saved.
	/// </summary>
	protected override void OnCompleteTransitionOut(AbstractGoTween tween)
	{
		FApp.PlayerData.Save();
		base.OnCompleteTransitionOut(tween);
	}

	protected override void OnPlayerMetaStateReceived ()
	{
		base.OnPlayerMetaStateReceived ();

		SyncSettings();
	}

	/// <summary>
	/// Copies player data and sound manager state into every widget that exists, then caches the
	/// stored resolution and refresh rate. It ends by retaking the graphics snapshot, which hides
	/// the unsaved label. The null checks let it run safely before or during construction.
	/// </summary>
	public void SyncSettings()
	{
		FPlayerData playerData = FApp.PlayerData;
		FSoundManager soundManager = FApp.SoundManager;

		if (mWarnUnfinishedTurnsButton != null)
		{
			mWarnUnfinishedTurnsButton.Checked = playerData.WarnUnfinishedTurns;
		}
		if (mForceDrag != null)
		{
			mForceDrag.Checked = playerData.ForceDrag;
		}
		if (mAlwaysShowUnitStats != null)
		{
			mAlwaysShowUnitStats.Checked = playerData.AlwaysShowUnitStats;
		}
		if (mFlipTable != null)
		{
			mFlipTable.Checked = playerData.FlipTable;
		}
		if (mGameplayHints != null)
		{
			mGameplayHints.Checked = playerData.GameplayHints;
		}

		if (mMasterVolumeSlider != null)
		{
			// Volume sliders read from the sound manager rather than player data. The two are kept
			// equal by the volume handlers below.
			mMasterVolumeSlider.SetSliderValue(soundManager.MasterVolume);
		}
		if (mFXVolumeSlider != null)
		{
			mFXVolumeSlider.SetSliderValue(soundManager.EffectVolume);
		}
		if (mMusicVolumeSlider != null)
		{
			mMusicVolumeSlider.SetSliderValue(soundManager.MusicVolume);
		}
		if (mHeroVO != null)
		{
			mHeroVO.Checked = playerData.EnableVO;
		}
		if (mCardSpeedSlider != null)
		{
			mCardSpeedSlider.SetSliderValue(playerData.CardSpeed);
		}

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
			mForceSmallScreenButton.Checked = (playerData.MobileUIParadigm == FPlayerData.MobileUIParadigms.SmallScreen);
		}
		if (mForceLargeScreenButton != null)
		{
			mForceLargeScreenButton.Checked = (playerData.MobileUIParadigm == FPlayerData.MobileUIParadigms.LargeScreen);
		}

		if (mShadowQualitySlider != null)
		{
			mShadowQualitySlider.SetSliderValue(playerData.ShadowQuality);
		}

		mDesiredResolutionWidth = playerData.ResolutionWidth;
		mDesiredResolutionHeight = playerData.ResolutionHeight;
		mDesiredRefreshRate = playerData.RefreshRate;
		UpdateGraphicsSettings();
	}

	/// <summary>
	/// Writes the new volume to both player data and the live sound manager, then plays a click at
	/// the new level as feedback.
	/// </summary>
	public void HandleMasterVolumeChanged(FUISliderBar sliderBar, float sliderValue)
	{
		FApp.PlayerData.MasterVolume = sliderValue;
		FApp.SoundManager.MasterVolume = sliderValue;
		FApp.SoundManager.PlaySoundSet("UIButton");
	}

	public void HandleFXVolumeChanged(FUISliderBar sliderBar, float sliderValue)
	{
		FApp.PlayerData.EffectVolume = sliderValue;
		FApp.SoundManager.EffectVolume = sliderValue;
		FApp.SoundManager.PlaySoundSet("UIButton");
	}

	/// <summary>
	/// Unlike the other volume handlers, no feedback sound is played here.
	/// </summary>
	public void HandleMusicVolumeChanged(FUISliderBar sliderBar, float sliderValue)
	{
		FApp.PlayerData.MusicVolume = sliderValue;
		FApp.SoundManager.MusicVolume = sliderValue;
	}

	/// <summary>
	/// Card speed is stored only in player data. No live system is updated here.
	/// </summary>
	public void HandleCardSpeedChanged(FUISliderBar sliderBar, float sliderValue)
	{
		FApp.PlayerData.CardSpeed = sliderValue;
		FApp.SoundManager.PlaySoundSet("UIButton");
	}

	/// <summary>
	/// Rebuilds the snapshot from the current widget values and hides the unsaved label. It must
	/// run after the widgets hold the values that count as saved, which is why it follows
	/// SyncSettings and the apply step.
	/// </summary>
	protected void UpdateGraphicsSettings()
	{
		mInitialGraphicsValues.Clear();
		StoreInitialValue(mEnableAAButton);
		StoreInitialValue(mEnableHDTexturesButton);
		StoreInitialValue(mShadowQualitySlider);

		UnsavedGraphicsChanges(false);
	}

	/// <summary>
	/// Stops at the first changed widget and shows the label. The label is hidden only when every
	/// snapshotted widget matches its stored value. For example, AA stored as true and then
	/// unchecked compares true against false, so the label appears. Checking it again restores a
	/// full match, so the label hides.
	/// </summary>
	protected void CheckForUnsavedGraphicsSettings()
	{
		foreach (FNode node in mInitialGraphicsValues.Keys)
		{
			bool valueChanged = HasValueChanged(node);

			if (valueChanged)
			{
				UnsavedGraphicsChanges(true);
				return;
			}
		}

		UnsavedGraphicsChanges(false);
	}

	protected void StoreInitialValue(FNode node)
	{
		mInitialGraphicsValues[node] = GetRelevantValue(node);
	}

	/// <summary>
	/// Returns a boxed Checked for toggles and a boxed slider value for sliders. Any other node
	/// type gives null.
	/// </summary>
	protected object GetRelevantValue(FNode node)
	{
		FUIToggleButton toggleButton = node as FUIToggleButton;
		if (toggleButton != null)
		{
			return toggleButton.Checked;
		}

		FUISliderBar sliderBar = node as FUISliderBar;
		if (sliderBar != null)
		{
			return sliderBar.GetSliderValue();
		}

		return null;
	}

	/// <summary>
	/// Widgets that are not in the snapshot count as unchanged. Boxed Equals compares by value, so
	/// for sliders any float difference, however small, counts as a change.
	/// </summary>
	protected bool HasValueChanged(FNode node)
	{
		if (!mInitialGraphicsValues.ContainsKey(node))
		{
			return false;
		}

		object initialValue = mInitialGraphicsValues[node];
		object currentValue = GetRelevantValue(node);
		return !initialValue.Equals(currentValue);
	}
}
