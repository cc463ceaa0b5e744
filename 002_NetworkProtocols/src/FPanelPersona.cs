/*
 * Builds and runs the player account panel: a header of name, version, support, server and email
 * labels, two vertical button stacks, and a block of social-link buttons. The constructor creates
 * every child once and wires each button's release handler. Layout must then run to size the
 * labels, rebuild both stacks from the current registration state and place the social block.
 * SyncSettings refreshes the crystal icon, name, email and server text from FApp state; it runs
 * when the panel joins the stage and after a crystal or name change. Logging out chains a confirm
 * dialog, an auth result event and result dialogs, and on success ends by quitting the
 * application.
 */
using System;
using Game.UIMetaLobby;
using UnityEngine;

public class FPanelPersona : FNode
{
	// fixed parameters
	public static readonly Vector2 cMargin = new Vector2(16,16);

	/// <summary>
	/// Size given to every stacked button; its height of 96 also sets the side of the square
	/// crystal sprite next to the vanity crystal button.
	/// </summary>
	public static readonly Vector2 cTextButtonSize = new Vector2(400,96);
	/// <summary>
	/// The icon sizes here are used only when the constructor docks each icon inside its button;
	/// Layout does not dock the icons again.
	/// </summary>
	private static readonly Vector2 cFacebookIconSize = new Vector2(32, 64);
    private static readonly Vector2 cGPGSIconSize = new Vector2(68, 64);

    // Social
    private static readonly Vector2 cTwitchIconSize = new Vector2(128, 68);
    private static readonly Vector2 cRedditIconSize = new Vector2(136, 47);
    private static readonly Vector2 cGameopediaIconSize = new Vector2(66, 92);
    /// <summary>
    /// Used for the square Facebook, Twitter and YouTube social logos; Twitch, Reddit and Gamepedia
    /// use their own non-square sizes.
    /// </summary>
    private static readonly Vector2 cDefaultIconSize = new Vector2(68, 68);

    /// <summary>
    /// Text size for every AllocateButton button and, cast to int (36), for the version, support,
    /// server and email labels.
    /// </summary>
    public const float cTextSize = 36;
    /// <summary>
    /// Width handed to both button stacks in Layout.
    /// </summary>
    public const float cStackWidth = 500;

    // *************
    // member variables
    protected Vector2 mSize = Vector2.zero;

    protected FUIButton mVanityCrystalButton;
    /// <summary>
    /// Parented to the vanity crystal button but docked to its left in Layout; SyncSettings swaps
    /// its image between the current crystal icon and BlackSquare.png.
    /// </summary>
    protected FSprite mCrystal;

    protected FSprite mFacebookButtonIcon;
    protected FUIButton mFacebookButton;

    /// <summary>
    /// The constructor creates all of these account buttons, but Layout stacks only those that suit
    /// the registration state and the UseSteam setting.
    /// </summary>
    protected FUIButton mNickButton;
    protected FUIButton mPasswordButton;
    protected FUIButton mRegisterButton;
    protected FUIButton mSupportButton;
    protected FUIButton mGameCodeButton;
    protected FUIButton mLogOutButton;
    protected FUIButton mLogInButton;

    /// <summary>
    /// Layout chains the version, support, server and email labels below the nickname label, in
    /// that order.
    /// </summary>
    protected FLabel mSupportLabel;
    protected FLabel mVersionLabel;
    protected FLabel mServerLabel;
    protected FLabel mEmailLabel;

    /// <summary>
    /// Both stacks are emptied and refilled on each Layout call, so the order of the
    /// LayoutAndStackButton calls sets the button order.
    /// </summary>
    protected FNodeStack mLeftStack;
    protected FNodeStack mRightStack;

    protected FLabel mNickNameLabel;

    // Google Play GameServices GPGS
    protected FUIButton mGPGSAchievementsButton;
    protected FSprite mGPGSAchievementsButtonIcon;

    // Social
    protected FNode mSocialNode;

    /// <summary>
    /// Each social button owns one centered logo sprite, and all six buttons are children of
    /// mSocialNode.
    /// </summary>
    protected FUIButton mFacebookSocialButton;
    protected FSprite mFacebookSocialButtonIcon;

    protected FUIButton mTwitterSocialButton;
    protected FSprite mTwitterSocialButtonIcon;

    protected FUIButton mYouTubeSocialButton;
    protected FSprite mYouTubeSocialButtonIcon;

    protected FUIButton mTwitchSocialButton;
    protected FSprite mTwitchSocialButtonIcon;

    protected FUIButton mRedditSocialButton;
    protected FSprite mRedditSocialButtonIcon;

    protected FUIButton mGamepediaWikiButton;
    protected FSprite mGamepediaWikiButtonIcon;

    // Wait Popups
    protected FPageOkDialog mWaitDialog;
	
	// *************
	public FPanelPersona(string name) : base(name)
	{
		// create the stuff
        mVanityCrystalButton = AllocateButton("Persona.ChangeVanityCrystal", HandleVanityCrystalButton);
        // Starts as BlackSquare.png and is replaced by the current crystal icon when SyncSettings
        // runs.
        mCrystal = new FSprite("BlackSquare.png");
        mCrystal.SetParent(mVanityCrystalButton);

        mFacebookButton = AllocateButton("Friends.ConnectFacebookButton", HandleFacebookButton);
        mFacebookButtonIcon = new FSprite(Name + ".FacebookButtonIcon", "FacebookButtonIcon.png");
        mFacebookButtonIcon.SetParent(mFacebookButton);
        mFacebookButtonIcon.DockInside(mFacebookButton, InnerDock.Left, cFacebookIconSize, 25, 0);
        // Registers UpdateFacebookButtonLabel with the social manager so the button text can
        // follow Facebook state; Layout also calls it directly.
        FApp.SocialManager.AddOnFacebookStateChanged(UpdateFacebookButtonLabel);

        // Google Play GameServices GPGS
        mGPGSAchievementsButton = AllocateButton("Achievements", HandleAchievmentsButton);
        mGPGSAchievementsButtonIcon = new FSprite(Name + ".GPGSAchievementsButtonIcon", "GooglePlayGamesShadow.png");
        mGPGSAchievementsButtonIcon.SetParent(mGPGSAchievementsButton);
        mGPGSAchievementsButtonIcon.DockInside(mGPGSAchievementsButton, InnerDock.Left, cGPGSIconSize, 25, 0);

		mNickButton = AllocateButton("Persona.ChangeNick", HandleNickButton);
		mPasswordButton = AllocateButton("Persona.ChangePassword", HandlePasswordButton);
		mRegisterButton = AllocateButton("Persona.RegisterNow", HandleRegisterButton);
        mSupportButton = AllocateButton("Persona.SupportButton", HandleSupportButton);
        mGameCodeButton = AllocateButton("Persona.GameCodeButton", HandleGameCodeButton);
		mLogOutButton = AllocateButton("Persona.LogOutButton", HandleLogOutButton);
		mLogInButton = AllocateButton("Persona.LogInButton", HandleLogInButton);
		// Each allocator parents its label to this panel; positions are set later, in Layout.
		mVersionLabel = AllocateVersionLabel((int)cTextSize);
        // The support identifier is read once, here; SyncSettings does not refresh this label.
        mSupportLabel = AllocateSupportLabel("Persona.SupportID", FApp.PlayerData.GetUniqueIdentifier(), (int)cTextSize);
		mServerLabel = AllocateServerLabel((int)cTextSize);
		mNickNameLabel = AllocateNickName();
        mEmailLabel = AllocateEmail((int)cTextSize);

		// The stacks are created after their buttons, but the buttons only enter them during
		// Layout.
		mLeftStack = new FNodeStack("LeftStack", FNodeStack.Modes.Vertical, cMargin.y);
        mLeftStack.SetParent(this);

        mRightStack = new FNodeStack("RightStack", FNodeStack.Modes.Vertical, cMargin.y);
        mRightStack.SetParent(this);

        // Social
        mSocialNode = new FNode("SocialNode");
        // Parenting the social buttons to one node lets Layout move the whole group with a single
        // dock and place each button relative to it.
        mSocialNode.SetParent(this);

        // Social buttons are built directly rather than through AllocateButton, so they carry no
        // text, only a centered logo.
        mFacebookSocialButton = new FUIButton("FacebookSocialButton");
        mFacebookSocialButton.SetBackground("SpindleButtonBlue.png");
        mFacebookSocialButton.AddHandleRelease(HandleFaceBookSocialButton);
        mFacebookSocialButton.SetParent(mSocialNode);

        mFacebookSocialButtonIcon = new FSprite(Name + ".FacebookSocialButtonIcon", "FBLogo.png");
        mFacebookSocialButtonIcon.SetParent(mFacebookSocialButton);
        mFacebookSocialButtonIcon.DockInside(mFacebookSocialButton, InnerDock.Center, cDefaultIconSize, 0, 0);

        mTwitterSocialButton = new FUIButton("TwitterSocialButton");
        mTwitterSocialButton.SetBackground("SpindleButtonBlue.png");
        mTwitterSocialButton.AddHandleRelease(HandleTwitterSocialButton);
        mTwitterSocialButton.SetParent(mSocialNode);

        mTwitterSocialButtonIcon = new FSprite(Name + ".TwitterSocialButtonIcon", "TwitterLogo.png");
        mTwitterSocialButtonIcon.SetParent(mTwitterSocialButton);
        mTwitterSocialButtonIcon.DockInside(mTwitterSocialButton, InnerDock.Center, cDefaultIconSize, 0, 0);

        mYouTubeSocialButton = new FUIButton("YouTubeSocialButton");
        mYouTubeSocialButton.SetBackground("SpindleButtonBlue.png");
        mYouTubeSocialButton.AddHandleRelease(HandleYouTubeSocialButton);
        mYouTubeSocialButton.SetParent(mSocialNode);

        mYouTubeSocialButtonIcon = new FSprite(Name + ".YouTubeSocialButtonIcon", "YouTubeLogo.png");
        mYouTubeSocialButtonIcon.SetParent(mYouTubeSocialButton);
        mYouTubeSocialButtonIcon.DockInside(mYouTubeSocialButton, InnerDock.Center, cDefaultIconSize, 0, 0);

        mTwitchSocialButton = new FUIButton("TwitchSocialButton");
        mTwitchSocialButton.SetBackground("SpindleButtonBlue.png");
        mTwitchSocialButton.AddHandleRelease(HandleTwitchSocialButton);
        mTwitchSocialButton.SetParent(mSocialNode);

        mTwitchSocialButtonIcon = new FSprite(Name + ".TwitchSocialButtonIcon", "TwitchLogo.png");
        mTwitchSocialButtonIcon.SetParent(mTwitchSocialButton);
        mTwitchSocialButtonIcon.DockInside(mTwitchSocialButton, InnerDock.Center, cTwitchIconSize, 0, 0);

        mRedditSocialButton = new FUIButton("RedditSocialButton");
        mRedditSocialButton.SetBackground("SpindleButtonBlue.png");
        mRedditSocialButton.AddHandleRelease(HandleRedditSocialButton);
        mRedditSocialButton.SetParent(mSocialNode);

        mRedditSocialButtonIcon = new FSprite(Name + ".RedditSocialButtonIcon", "RedditLogo.png");
        mRedditSocialButtonIcon.SetParent(mRedditSocialButton);
        mRedditSocialButtonIcon.DockInside(mRedditSocialButton, InnerDock.Center, cRedditIconSize, 0, 0);

        mGamepediaWikiButton = new FUIButton("GamepediaWikiButton");
        mGamepediaWikiButton.SetBackground("SpindleButtonBlue.png");
        mGamepediaWikiButton.AddHandleRelease(HandleGamepediaWikiButton);
        mGamepediaWikiButton.SetParent(mSocialNode);

        mGamepediaWikiButtonIcon = new FSprite(Name + ".GamepediaWikiButtonIcon", "GamepediaLogo.png");
        mGamepediaWikiButtonIcon.SetParent(mGamepediaWikiButton);
        mGamepediaWikiButtonIcon.DockInside(mGamepediaWikiButton, InnerDock.Center, cGameopediaIconSize, 0, 0);
	}

    /// <summary>
    /// Starts the label text from UserFullName, or empty text when PlayerMeta is null or has no
    /// full name; SyncSettings later overwrites it with UserName.
    /// </summary>
    public FLabel AllocateNickName()
	{
		string nick = string.Empty;

        if (FApp.PlayerMeta != null && string.IsNullOrEmpty(FApp.PlayerMeta.UserFullName) == false)
        {
            nick = FApp.PlayerMeta.UserFullName;
        }
        
        FLabel label = new FLabel("DefaultStyle", nick, cTextSize, true, true);
        label.SetParent(this);
        label.Color = FUI.Colors.UIEmphasis;
        return label;
	}
	
	/// <summary>
	/// The version string is read once at creation and is not updated by anything in this class.
	/// </summary>
	public FLabel AllocateVersionLabel(int size)
	{
		// read the version number
		string version = FVersionLabel.GetVersionString();
		
		FLabel label = new FLabel("DefaultStyleLight", version,size, true, true);
		label.SetParent(this);
		return label;
	}
	
	/// <summary>
	/// Builds "title: identifier". The title falls back to the raw key when localization is empty,
	/// so with no Persona.SupportID entry and identifier ABC, the label reads "Persona.SupportID:
	/// ABC".
	/// </summary>
	public FLabel AllocateSupportLabel(string titleId, string identifier, int size)
	{		
		string locationString = FLoc.GetString(titleId);
		if (string.IsNullOrEmpty(locationString)) locationString = titleId;
		
		FLabel label = new FLabel("DefaultStyleLight", locationString + ": " + identifier, size, true, true);
		label.SetParent(this);
		return label;
	}
	
	/// <summary>
	/// The initial slash text is replaced by UpdateServerLabel each time SyncSettings runs.
	/// </summary>
	public FLabel AllocateServerLabel(int size)
	{
		// create the label
		FLabel label = new FLabel("DefaultStyleLight", "/",size, true, true);
		label.SetParent(this);
		return label;
	}

	/// <summary>
	/// Reads PlayerData.EmailAddress at creation; SyncSettings later replaces the text whenever the
	/// stored address differs.
	/// </summary>
	public FLabel AllocateEmail(int size)
	{
		// create the label
		string email = string.Empty;

		email = FApp.PlayerData.EmailAddress;
		if (FApp.PlayerData != null && string.IsNullOrEmpty(FApp.PlayerData.EmailAddress) == false)
		{
			email = FApp.PlayerData.EmailAddress;
		}
		
		FLabel label = new FLabel("DefaultStyleLight", email,size, true, true);
		label.SetParent(this);
		return label;
	}
	
	/// <summary>
	/// All text buttons share the blue background, body colour and stroke style, and the handler
	/// fires on release. A key with no localization shows as the key itself. The button is not
	/// parented here; Layout hands it to a stack.
	/// </summary>
	public FUIButton AllocateButton(string stringId, Action<FUIButton, FTouch> handler)
	{
		FUIButton button = new FUIButton("Button_" + stringId);
		button.SetBackground("SpindleButtonBlue.png");
		button.SetForegroundColor(FUI.Colors.UIBody);
		button.AddHandleRelease(handler);
		
		string buttonString = FLoc.GetString(stringId);
		if (string.IsNullOrEmpty(buttonString)) buttonString = stringId;
		
		button.SetText(buttonString, "DefaultStyleStroke", cTextSize, 14);
		return button;
	}
	
	/// <summary>
	/// Stores the size for the narrow social layout, then places the header, rebuilds both stacks
	/// and places the social block. Every call clears the stacks before restacking, so it can run
	/// again after a size change.
	/// </summary>
	public void Layout(Vector2 size)
	{
		// save for late
		mSize = size;
		
		// size the labels
		mNickNameLabel.DockInside(this, InnerDock.Top, new Vector2(mSize.x, 48), 0, -32);
		
		// Each header label is 48 tall and docks directly below the previous one, so the five rows
		// span 240 units.
		mVersionLabel.DockOutside(mNickNameLabel, OuterDock.Bottom, new Vector2(mSize.x, 48), 0, 0);
		mSupportLabel.DockOutside(mVersionLabel, OuterDock.Bottom, new Vector2(mSize.x, 48), 0, 0);
		mServerLabel.DockOutside(mSupportLabel, OuterDock.Bottom, new Vector2(mSize.x, 48), 0, 0);
		mEmailLabel.DockOutside(mServerLabel, OuterDock.Bottom, new Vector2(mSize.x, 48), 0, 0);
		
		// clear the stacks
		mLeftStack.DockInside(this, InnerDock.Bottom, cStackWidth, size.y - 256, -282, 32);
		// Stacks dock to the bottom edge, 500 wide and size.y - 256 tall (824 for a height of
		// 1080), at x offsets -282 and 282, and are emptied before buttons are restacked.
		mLeftStack.ClearStack(false);
		
		mRightStack.DockInside(this, InnerDock.Bottom, cStackWidth, size.y - 256, 282, 32);
		mRightStack.ClearStack(false);

        // A 96 by 96 square docked outside the left side of the vanity crystal button, at an x
        // offset of -16.
        mCrystal.DockOutside(mVanityCrystalButton, OuterDock.Left, new Vector2(cTextButtonSize.y, cTextButtonSize.y), -16, 0);

        // Refreshes the Facebook button text so it matches the current login state when laid out.
        UpdateFacebookButtonLabel();

        LayoutAndStackButton(mFacebookButton, mLeftStack, cTextButtonSize);
        LayoutAndStackButton(mNickButton, mLeftStack, cTextButtonSize);
        LayoutAndStackButton(mVanityCrystalButton, mLeftStack, cTextButtonSize);

        if (mGPGSAchievementsButton != null)
        {
            LayoutAndStackButton(mGPGSAchievementsButton, mRightStack, cTextButtonSize);
        }

        LayoutAndStackButton(mSupportButton, mRightStack, cTextButtonSize);
        LayoutAndStackButton(mGameCodeButton, mRightStack, cTextButtonSize);

        // A registered player gets Log Out (left) and Password (right), and an unregistered one
        // gets Log In (left) and Register (right). With UseSteam set, only Register is ever added,
        // so a registered player gets neither pair. A null PlayerMeta counts as unregistered.
        if (FApp.PlayerMeta != null && FApp.PlayerMeta.IsRegistered == true)
        {
            if (FConfig.UseSteam == false)
            {
                LayoutAndStackButton(mLogOutButton, mLeftStack, cTextButtonSize);
                LayoutAndStackButton(mPasswordButton, mRightStack, cTextButtonSize);
            }
        }
        else
        {
            if (FConfig.UseSteam == false)
            {
                LayoutAndStackButton(mLogInButton, mLeftStack, cTextButtonSize);
            }

            LayoutAndStackButton(mRegisterButton, mRightStack, cTextButtonSize);
        }
        {

            // The widescreen ratio picks the social layout: at 1.58 or above, a two-column block
            // on the right; below it, one row under the server label.
            const float MinimumFourByThreeAspect = 1.58f;
            const float socialMediaButtonSideLength = 128.0f;
            const float twitchButtonWidth = 200.0f;
            const float redditButtonWidth = 198.0f;

            if (Futile.Screen.WidescreenRatio >= MinimumFourByThreeAspect)
            {
                const float sizeAdjustment = 15.0f;
                // The wide layout shrinks each size by a fifteenth: 128 becomes about 119.47,
                // Twitch's 200 about 186.67, and Reddit's 198 becomes 184.8.
                float socialMediaButtonSide  = socialMediaButtonSideLength - (socialMediaButtonSideLength / sizeAdjustment);
                float twitchButtonAdjustedWidth = twitchButtonWidth - (twitchButtonWidth / sizeAdjustment);
                float redditButtonAdjustedWidth = redditButtonWidth - (redditButtonWidth / sizeAdjustment);
                float spaceInBetween = 8.0f;

                // Node is 300 wide and 5.5 button sides tall (about 657), docked right. YouTube
                // over Twitter forms the left column, Facebook over Gamepedia the right, and
                // Twitch over Reddit the bottom, with a gap of 8 inside each pair.
                mSocialNode.DockInside(this, InnerDock.Right, new Vector2(300.0f, socialMediaButtonSide * 5.5f), -32, 200);

                mYouTubeSocialButton.DockInside(mSocialNode, InnerDock.Left, new Vector2(socialMediaButtonSide, socialMediaButtonSide), 8, 0);
                mTwitterSocialButton.DockOutside(mYouTubeSocialButton, OuterDock.Bottom, new Vector2(socialMediaButtonSide, socialMediaButtonSide), 0, -spaceInBetween);
                
                mFacebookSocialButton.DockInside(mSocialNode, InnerDock.Right, new Vector2(socialMediaButtonSide, socialMediaButtonSide), -14, 0);
                mGamepediaWikiButton.DockOutside(mFacebookSocialButton, OuterDock.Bottom, new Vector2(socialMediaButtonSide, socialMediaButtonSide), 0, -spaceInBetween);

                mTwitchSocialButton.DockInside(mSocialNode, InnerDock.Bottom, new Vector2(twitchButtonAdjustedWidth, socialMediaButtonSide), 0, 0);
                mRedditSocialButton.DockOutside(mTwitchSocialButton, OuterDock.Bottom, new Vector2(redditButtonAdjustedWidth, socialMediaButtonSide), 0, -spaceInBetween);
            }
            else
            {
                // The narrow layout docks the social node below the server label, full panel width
                // and 156 tall, with a y offset of -20.
                mSocialNode.DockOutside(mServerLabel, OuterDock.Bottom, new Vector2(mSize.x, 156), 0, -20);
                const float spacing = 96;
                // adjust = 200 + 198 + 128 - 256 = 270. YouTube is centered and shifted left by
                // 135; Twitter and Facebook chain to its left, and Twitch, Reddit and Gamepedia
                // chain to its right, each 96 apart.
                float adjust = twitchButtonWidth + redditButtonWidth + socialMediaButtonSideLength - socialMediaButtonSideLength * 2.0f;
                mYouTubeSocialButton.DockInside(mSocialNode, InnerDock.Center, new Vector2(socialMediaButtonSideLength, socialMediaButtonSideLength), -(adjust * 0.5f), 0);
                mTwitterSocialButton.DockOutside(mYouTubeSocialButton, OuterDock.Left, new Vector2(socialMediaButtonSideLength, socialMediaButtonSideLength), -spacing, 0);
                mFacebookSocialButton.DockOutside(mTwitterSocialButton, OuterDock.Left, new Vector2(socialMediaButtonSideLength, socialMediaButtonSideLength), -spacing, 0);

                mTwitchSocialButton.DockOutside(mYouTubeSocialButton, OuterDock.Right, new Vector2(twitchButtonWidth, socialMediaButtonSideLength), spacing, 0);
                mRedditSocialButton.DockOutside(mTwitchSocialButton, OuterDock.Right, new Vector2(redditButtonWidth, socialMediaButtonSideLength), spacing, 0);
                mGamepediaWikiButton.DockOutside(mRedditSocialButton, OuterDock.Right, new Vector2(socialMediaButtonSideLength, socialMediaButtonSideLength), spacing, 0);
            }

        }
    }

    /// <summary>
    /// Three texts: Disconnect when logged in, Login when not logged in but a Facebook ID is known,
    /// and Connect otherwise.
    /// </summary>
    private void UpdateFacebookButtonLabel()
    {
        if (FApp.SocialManager.IsFacebookLoggedIn == true)
        {
            mFacebookButton.SetText(FLoc.GetString("Friends.DisconnectFacebookButton"));
        }
        else
        {
            if (FApp.SocialManager.HasFacebookID == true)
            {
                mFacebookButton.SetText(FLoc.GetString("Friends.LoginFacebookButton"));
            }
            else
            {
                mFacebookButton.SetText(FLoc.GetString("Friends.ConnectFacebookButton"));
            }
        }
    }
	
	/// <summary>
	/// Adds the button to the given stack at the given size; the stack places it.
	/// </summary>
	public void LayoutAndStackButton(FUIButton button, FNodeStack stack, Vector2 size)
	{
		// position it
		stack.StackChild(button, size);
	}
	
	/// <summary>
	/// Each time the panel joins the stage, its crystal, name, email and server text are refreshed
	/// from current app state.
	/// </summary>
	public override void HandleAddedToStage()
	{
		// do the base
		base.HandleAddedToStage();
		
		SyncSettings();
	}
	
	/// <summary>
	/// Safe to call repeatedly. The crystal falls back to BlackSquare.png when no icon is found,
	/// the name is cleared when PlayerMeta or UserName is empty, and the email is written only when
	/// it differs from the label.
	/// </summary>
	public void SyncSettings()
	{
        string icon = CurrentVanityCrystalIcon();
        if (icon != null)
        {
            mCrystal.SetSprite(icon);
        }
        else
        {
            mCrystal.SetSprite("BlackSquare.png");
        }

		string nick = string.Empty;
		if (FApp.PlayerMeta != null && string.IsNullOrEmpty(FApp.PlayerMeta.UserName) == false)
		{
			nick = FApp.PlayerMeta.UserName;
		}

        mNickNameLabel.Text = nick;

		if (FApp.PlayerData != null && FApp.PlayerData.EmailAddress != mEmailLabel.Text)
		{
			mEmailLabel.Text = FApp.PlayerData.EmailAddress;
		}

        UpdateServerLabel();
	}

    /// <summary>
    /// With no localized Persona.Server entry and a router string of eu1, the label reads
    /// "Persona.Server: eu1".
    /// </summary>
    protected void UpdateServerLabel()
    {
        // set the label
        const string cServerString = "Persona.Server";
        string locString = FLoc.GetString(cServerString);
        if (string.IsNullOrEmpty(locString))
        {
            locString = cServerString;
        }
        mServerLabel.Text = string.Format("{0}: {1}", locString, FApp.MetaConnection.RouterServerString);
    }

	/// <summary>
	/// The click sound plays before the checks, so a blocked tap still sounds. The handler stops
	/// without player meta or a vanity manager, or when the HUD refuses account changes.
	/// </summary>
	protected void HandleVanityCrystalButton(FUIButton button, FTouch touch)
	{
        FApp.SoundManager.PlaySoundSet("UIButton");

        if (FApp.PlayerMeta == null || TangoMeta.FMeta.VanityManager == null)
		{
            return;
		}

        if (FApp.HUD.CanModifyAccountSettings(true) == false)
        {
            return;
        }

        // The change listener is attached between StartCrystalPicker and FinishCrystalPicker, so
        // it is in place before the picker is finished.
        FPageCrystalPicker page = FApp.HUD.StartCrystalPicker();
        page.AddChoiceChangedEvent(VanityCrystalChanged);
        FApp.HUD.FinishCrystalPicker(page);
	}

    /// <summary>
    /// Linear scan that returns the icon of the first crystal whose DBID matches the player's
    /// current one. It returns null when meta or the manager is absent or nothing matches, and
    /// SyncSettings turns null into BlackSquare.png.
    /// </summary>
    protected string CurrentVanityCrystalIcon()
    {
        if (FApp.PlayerMeta == null || TangoMeta.FMeta.VanityManager == null)
        {
            return null;
        }

        for (int i = 0; i < TangoMeta.FMeta.VanityManager.VanityCrystalList.Count; i++)
        {
            TangoMeta.FMetaProtoVanityCrystal protoVanityCrystal = TangoMeta.FMeta.VanityManager.VanityCrystalList[i];

            if (protoVanityCrystal.DBID == FApp.PlayerMeta.CurrentVanityCrystalDBID)
            {
                return protoVanityCrystal.Icon;
            }
        }

        // not found. shouldn't happen
        return null;
    }

    /// <summary>
    /// Receives the DBID chosen in the picker. Unknown IDs are ignored, and when TryConcernBlock
    /// returns true the choice is dropped without a service call. Otherwise the choice goes to the
    /// meta manager and the panel resyncs, with the icon taken from
    /// PlayerMeta.CurrentVanityCrystalDBID.
    /// </summary>
    protected void VanityCrystalChanged(int vanityCrystalDBID)
    {
        // get the vanity crystal with this identifier
        TangoMeta.FMetaProtoVanityCrystal protoVanityCrystal = TangoMeta.FMeta.VanityManager.GetProtoVanityCrystal(vanityCrystalDBID);

        // this should never happen
        if (protoVanityCrystal == null)
        {
            return;
        }

        if (FApp.MetaManager.TryConcernBlock())
        {
            return;
        }

        // call the web service to save the vanity crystal
        if (FApp.MetaManager != null)
        {
            FApp.MetaManager.CallSetCurrentVanityCrystal(protoVanityCrystal.DBID);
        }

        // change it
        SyncSettings();
    }

    /// <summary>
    /// Runs only after the HUD allows account changes; it then plays the sound, keeps local
    /// progress and pushes the email page.
    /// </summary>
    protected void HandleLoginButton(FUIButton button, FTouch touch)
	{
        if (FApp.HUD.CanModifyAccountSettings(true) == false)
        {
            return;
        }

		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.HUD.PageEmail.ThrowawayLocalProgress = false;
		FApp.HUD.PushPage(FApp.HUD.PageEmail);
	}

    /// <summary>
    /// Toggles state: a logged-in session is disconnected, otherwise a Facebook login starts. The
    /// button text changes through UpdateFacebookButtonLabel, not here.
    /// </summary>
    protected void HandleFacebookButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        if (FApp.SocialManager.IsFacebookLoggedIn == true)
        {
            FApp.SocialManager.DisconnectFacebookAccount();
        }
        else
        {
            FApp.SocialManager.LogIntoFacebook();
        }
    }

    // Google Play GameServices GPGS
    protected void HandleAchievmentsButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        FAchievementManager.ShowAchievementsUI();
    }

	/// <summary>
	/// NickNameChanged is attached to the shared nick page before it is pushed, so a name change
	/// resyncs this panel.
	/// </summary>
	protected void HandleNickButton(FUIButton button, FTouch touch)
	{
        if (FApp.HUD.CanModifyAccountSettings(true) == false)
        {
            return;
        }

		FApp.SoundManager.PlaySoundSet("UIButton");
		FPageNick page = FApp.HUD.PageNick;
        page.AddNameChangedEvent(NickNameChanged);
        FApp.HUD.PushPage(FApp.HUD.PageNick);
	}

	/// <summary>
	/// Only a registered meta connection gets the confirm dialog. HandleConfirmLogOut is passed as
	/// the Yes handler and again in a later callback slot; No has no handler.
	/// </summary>
	protected void HandleLogOutButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");

		if (FApp.MetaConnection.IsRegistered == true)
		{
			FApp.HUD.OpenYesNoDialog(FLoc.GetString("Persona.LogOut.Confirm.Title"), FLoc.GetString("Persona.LogOut.Confirm.Details")
				, FLoc.GetString("YesButton"), HandleConfirmLogOut
				, FLoc.GetString("NoButton"), null
				, HandleConfirmLogOut, null
				, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button1);
		}
	}

    /// <summary>
    /// Sends a login-success analytics event and then unsubscribes itself, so one subscription from
    /// HandleLogInButton yields at most one event.
    /// </summary>
    protected void OnLogInSuccess()
    {
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "PagePersonaLogInSuccess");
        FApp.HUD.PageEmail.RemoveLoginSuccessAction(OnLogInSuccess);
    }

    /// <summary>
    /// Local gate used by HandleLogInButton; the other handlers call
    /// FApp.HUD.CanModifyAccountSettings instead. Matchmaking and hosting a friendly game both
    /// block with the same Persona.Error.Matchmaking message and fail sound; with showDialog false
    /// it returns false silently.
    /// </summary>
    protected bool CanModifyAccountSettings(bool showDialog = true)
    {
        if (FApp.ServerGameManager.CurrentState == GameServerState.Matchmaking)
        {
            if (showDialog)
            {
                FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("Persona.Error.Matchmaking"), false, 2);
                // app specific hud sound
                FApp.SoundManager.PlaySoundSet("UIFail");
            }
            return false;
        }

        if (FApp.ServerGameManager.CurrentState == GameServerState.HostingFriendlyGame)
        {
            if (showDialog)
            {
                FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("Persona.Error.Matchmaking"), false, 2);
                // app specific hud sound
                FApp.SoundManager.PlaySoundSet("UIFail");
            }
            return false;
        }

        return true;
    }

	/// <summary>
	/// Acts only for an unregistered player who passes the local gate. It logs an analytics event,
	/// keeps local progress, subscribes OnLogInSuccess and pushes the email page.
	/// </summary>
	protected void HandleLogInButton(FUIButton button, FTouch touch)
	{
        FApp.SoundManager.PlaySoundSet("UIButton");

        if (FApp.PlayerMeta.IsRegistered == false)
		{
            if (CanModifyAccountSettings() == false)
            {
                return;
            }

            AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "PagePersonaLogInButton");
            FApp.SoundManager.PlaySoundSet("UIButton");

            FApp.HUD.PageEmail.ThrowawayLocalProgress = false;
            FApp.HUD.PageEmail.AddLoginSuccessAction(OnLogInSuccess);
            FApp.HUD.PushPage(FApp.HUD.PageEmail);
		}
	}

	/// <summary>
	/// Logs out of the social manager first, then the auth manager. Removing the handler before
	/// adding it keeps a single OnLogOutResult subscription across repeated confirms. On a true
	/// return, the wait dialog is stored for OnLogOutResult to close; on false, the subscription is
	/// dropped and a no-connection dialog is shown.
	/// </summary>
	protected void HandleConfirmLogOut()
	{
        FApp.SocialManager.LogOut();

		// try to log out
        FApp.AuthManager.LogOutResultEvent -= OnLogOutResult;
        FApp.AuthManager.LogOutResultEvent += OnLogOutResult;
        if (FApp.AuthManager.LogOut() == true)
        {
            mWaitDialog = FApp.HUD.OpenWaitDialog(FLoc.GetString("Persona.LogOut.Occurring.Title"),
                FLoc.GetString("Persona.LogOut.Occurring.Details"),
                null, null, null, FUIPage.TransitionStyles.Fade, false, true);
        }
        else
        {
            FApp.AuthManager.LogOutResultEvent -= OnLogOutResult;
            FApp.HUD.OpenOkDialog(FLoc.GetString("Persona.LogOut.NoConnection.Title"),	FLoc.GetString("Persona.LogOut.NoConnection.Details"));

        }
	}

    /// <summary>
    /// Closes the wait dialog before reporting. Only Success leads on to HandleLogOutAck; any other
    /// outcome shows the failure dialog and leaves the app running.
    /// </summary>
    protected void OnLogOutResult(LogoutOutcome outcome)
    {
        CloseWaitDialog();

        if (outcome == LogoutOutcome.Success)
        {
            FApp.HUD.OpenOkDialog(FLoc.GetString("Persona.LogOut.Complete.Title"), FLoc.GetString("Persona.LogOut.Complete.Details")
                , HandleLogOutAck);
        }
        else
        {
            FApp.HUD.OpenOkDialog(FLoc.GetString("Persona.LogOut.Failed.Title"), FLoc.GetString("Persona.LogOut.Failed.Details"));
        }
    }

    /// <summary>
    /// Runs when the success dialog is acknowledged. It opens a restart wait dialog with no
    /// transition, forces that transition complete, then calls Application.Quit, which does nothing
    /// inside the Unity editor.
    /// </summary>
    private void HandleLogOutAck()
	{
        // show the wait page
        FPageOkDialog wait = FApp.HUD.OpenWaitDialog(FLoc.GetString("Persona.LogOut.Restart.Title")
            , FLoc.GetString("Persona.LogOut.Restart.Details"),
                null, null, null, FUIPage.TransitionStyles.None, false, false);

        wait.ForceTransitionComplete();
        Application.Quit();
    }

    /// <summary>
    /// Clearing the field makes a second call do nothing.
    /// </summary>
    private void CloseWaitDialog()
    {
        if (mWaitDialog != null)
        {
            mWaitDialog.Close();
            mWaitDialog = null;
        }
    }
    
	/// <summary>
	/// Called by the nick page after a name change so the header shows the new UserName.
	/// </summary>
	protected void NickNameChanged()
	{
		SyncSettings();
	}
	
	/// <summary>
	/// Hands off to the email page's forgot-password flow; no page is pushed from here.
	/// </summary>
	protected void HandlePasswordButton(FUIButton button, FTouch touch)
	{
        if (FApp.HUD.CanModifyAccountSettings(true) == false)
        {
            return;
        }

		FApp.SoundManager.PlaySoundSet("UIButton");
        FApp.HUD.PageEmail.ForgotPassword();
	}

	/// <summary>
	/// Pushes the register picker once the HUD allows account changes; a blocked tap plays no click
	/// sound.
	/// </summary>
	protected void HandleRegisterButton(FUIButton button, FTouch touch)
	{
        if (FApp.HUD.CanModifyAccountSettings(true) == false)
        {
            return;
        }

		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.HUD.PushPage(FApp.HUD.PageRegisterPicker);
	}

	protected void HandleSupportButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.HUD.PushPage(FApp.HUD.PageSupport);
	}

    /// <summary>
    /// Clears any previous code on the shared game-code page before showing it.
    /// </summary>
    protected void HandleGameCodeButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        FPageGameCode page = FApp.HUD.PageGameCode;
        page.SetGameCode(string.Empty);
        FApp.HUD.PushPage(page);
    }

    /// <summary>
    /// Each social handler plays the click sound and opens its configured FConfig URL through
    /// Application.OpenURL.
    /// </summary>
    protected void HandleFaceBookSocialButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        Application.OpenURL(FConfig.FacebookSocialURL);
    }

    protected void HandleTwitterSocialButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        Application.OpenURL(FConfig.TwitterSocialURL);
    }

    protected void HandleYouTubeSocialButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        Application.OpenURL(FConfig.YouTubeSocialURL);
    }

    protected void HandleTwitchSocialButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        Application.OpenURL(FConfig.TwitchSocialURL);
    }

    protected void HandleRedditSocialButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        Application.OpenURL(FConfig.RedditSocialURL);
    }

    protected void HandleGamepediaWikiButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        Application.OpenURL(FConfig.GamepediaWikiURL);
    }
}
