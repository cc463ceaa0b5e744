/*
 * Shows a modal dialog with two choices: create a new account or sign in to an existing one. The
 * constructor builds the node tree under mDialog. LayoutPage, which HandleAddedToStage runs before
 * the transition in, docks everything and refills two vertical stacks, each with a label above a
 * button. Each button handler first sends an analytics event, then refuses to go on while the game
 * server is matchmaking or hosting a friendly game. Otherwise it pushes the registration or email
 * page and registers a success callback there, which removes itself and then closes this dialog,
 * so a finished login also dismisses the picker.
 */
using System;
using UnityEngine;

public class FPageRegisterPicker : FUIPage
{
    public static readonly float cMargin = 32;
    public static readonly float cTitleBarHeight = 96;
    public const float cTextSize = 36f;
    /// <summary>
    /// Slot size each button gets in its stack; its height is also subtracted from the stack height
    /// to size the label above it.
    /// </summary>
    public static readonly Vector2 cTextButtonSize = new Vector2(400, 96.0f);
    /// <summary>
    /// Width of each of the two stacks, which are placed 305 either side of the dialog centre.
    /// </summary>
    public const float cStackWidth = 500;
    
    protected FUICollider mCollider;
    protected FNode mDialog;
    protected FSlicedSprite mBackground;
    protected FUITitleBar mTitleBar;
    
    protected FUIButton mRegisterButton;
    protected FUIButton mLinkButton;

    protected FLabel mRegisterLabel;
    protected FLabel mLinkLabel;
    
    protected FNodeStack mLeftStack;
    protected FNodeStack mRightStack;
    
    /// <summary>
    /// Set in LayoutPage before any label is stacked, because LayoutAndStackLabel reads it to size
    /// the label slot.
    /// </summary>
    protected float mStackHeight = 0.0f;

    public FPageRegisterPicker(string name)
        : base(name)
    {
        Modal = true;
        SepiaUnder = true;
        TransitionStyle = TransitionStyles.Scale;
        
        // Sized to the whole screen in LayoutPage, while mDialog and everything visible are sized
        // to the dialog.
        mCollider = new FUICollider(Name + ".Collider", false);
        mCollider.SetParent(this);

        mDialog = new FNode(Name + ".Dialog");
        mDialog.SetParent(this);

        mBackground = new FSlicedSprite(Name + ".Background", "DialogBackground004.png");
        mBackground.SetParent(mDialog);
        
        mTitleBar = new FUITitleBar(Name + ".TitleBar");
        mTitleBar.SetTitle(FLoc.GetString(Name + ".TitleLabel"));
        // Routing the close button through CloseDialog gives it the same sound and analytics event
        // as Escape.
        mTitleBar.SetCloseButton(() => CloseDialog());
        mTitleBar.SetParent(mDialog);
	    
        // No parent is set on these buttons or labels here; LayoutPage hands them to the stacks.
        mRegisterButton = AllocateButton("PageRegisterPicker.RegisterNowButton", HandleRegisterButton);
	    mLinkButton = AllocateButton("PageRegisterPicker.LinkButton", HandleLinkButton);
	    
	    mRegisterLabel = AllocateRegisterLabel();
	    mLinkLabel = AllocateLinkLabel();
	    
	    mLeftStack = new FNodeStack("LeftStack", FNodeStack.Modes.Vertical, 0);
	    mLeftStack.SetParent(mDialog);
	    
	    mRightStack = new FNodeStack("RightStack", FNodeStack.Modes.Vertical, 0);
	    mRightStack.SetParent(mDialog);
    }

    public FLabel AllocateRegisterLabel()
    {
        FLabel newLabel = new FLabel("DefaultStyleLight", FLoc.GetString("PageRegisterPicker.NewDetails"), cTextSize);
        newLabel.SetParent(mDialog);
        newLabel.Wrap = true;
        newLabel.Color = FColorNames.Get("UIBody");
        
        newLabel.Justify(FNode.Sides.CenterX, FNode.Sides.Top);
        return newLabel;
    }
    
    public FLabel AllocateLinkLabel()
    {
        string locID;

        // The Steam build reads a different localization key, so the link description can differ
        // per platform.
        if( FConfig.UseSteam ) {
            locID = "PageRegisterPicker.LinkDetails.Steam";
        } else {
            locID = "PageRegisterPicker.LinkDetails";
        }

        FLabel newLabel = new FLabel("DefaultStyleLight", FLoc.GetString(locID), cTextSize);
        newLabel.SetParent(mDialog);
        newLabel.Wrap = true;
        newLabel.Color = FColorNames.Get("UIBody");
        
        newLabel.Justify(FNode.Sides.CenterX, FNode.Sides.Top);
        return newLabel;
    }

    public FUIButton AllocateButton(string stringId, Action<FUIButton, FTouch> handler)
    {
        FUIButton button = new FUIButton("Button_" + stringId);

        button.SetBackground("SpindleButtonBlue.png");
        button.SetForegroundColor(FUI.Colors.UIBody);
        button.AddHandleRelease(handler);

        // When the lookup comes back null or empty, the raw id is shown instead, e.g.
        // "PageRegisterPicker.LinkButton".
        string loc = FLoc.GetString(stringId);
        string text = String.IsNullOrEmpty(loc) ? stringId : loc;
        button.SetText(text, "DefaultStyleStroke", cTextSize, 14);
        return button;
    }

    public override void TransitionOut()
    {
        // Animates only the dialog node, the same target that HandleAddedToStage transitions in.
        TransitionOut(mDialog);
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

		AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "PageRegPickOpen");
        
        // Layout runs before TransitionIn, so the dialog animates from its final docked position.
        LayoutPage();
        TransitionIn(mDialog);
    }

    public override void LayoutPage()
    {
        base.LayoutPage();

        Vector2 dialogSize = new Vector2(1200, 840);
        Vector2 titleBarSize = new Vector2(dialogSize.x, FUITitleBar.cDefaultHeight);
        
        mCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size);
        mDialog.DockInside(this, InnerDock.Center, dialogSize);

        mBackground.DockInside(mDialog, InnerDock.Center, dialogSize);
        
        mTitleBar.Layout(titleBarSize);
        mTitleBar.DockInside(mDialog, InnerDock.Top, titleBarSize, 0.0f, -mTitleBar.ExteriorMargin);

        // Leaves room for the title bar and top area: 840 - 256 = 584 of stack height.
        mStackHeight = dialogSize.y - 256;
        
        // With width 500 and x offsets of -305 and 305, the stacks span -555..-55 and 55..555
        // around the centre, inside the 1200-wide dialog's ±600. Both use the same vertical offset
        // of 64.
        mLeftStack.DockInside(mDialog, InnerDock.Bottom, cStackWidth, mStackHeight, -305, 64);
        // Emptied before restacking, so each run of LayoutPage starts from an empty stack.
        mLeftStack.ClearStack(false);
        
        mRightStack.DockInside(mDialog, InnerDock.Bottom, cStackWidth, mStackHeight, 305, 64);
        mRightStack.ClearStack(false);
        
        // Stacking order sets the vertical order: the label first, then its button.
        LayoutAndStackLabel(mRegisterLabel, mLeftStack);
        LayoutAndStackButton(mRegisterButton, mLeftStack);
        
        LayoutAndStackLabel(mLinkLabel, mRightStack);
        LayoutAndStackButton(mLinkButton, mRightStack);
    }
    
    public void LayoutAndStackButton(FUIButton button, FNodeStack stack)
    {
        stack.StackChild(button, cTextButtonSize);
    }
    
    public void LayoutAndStackLabel(FLabel label, FNodeStack stack)
    {
        // The label gets what remains after the button: 584 - 96 = 488 high, 400 wide.
        stack.StackChild(label, new Vector2(400, mStackHeight - cTextButtonSize.y));
    }

    protected void HandleRegisterButton(FUIButton button, FTouch touch)
    {
		// The analytics event is sent even when the check below blocks the action.
		AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "PageRegPickCreateAccountBtn");

        if (!CanModifyAccountSettings())
        {
            return;
        }
        
        FApp.SoundManager.PlaySoundSet("UIButton");
        FApp.HUD.PushPage(FApp.HUD.PageRegister);
        // RegisterSuccess unsubscribes itself when it runs, so a success does not leave it
        // attached to the shared register page.
        FApp.HUD.PageRegister.AddLoginSuccessAction(RegisterSuccess);
    }

    protected void RegisterSuccess()
    {
		AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "PageRegPickCreateSuccess");

        FApp.HUD.PageRegister.RemoveLoginSuccessAction(RegisterSuccess);
        
        CloseDialog();
    }

    protected void HandleLinkButton(FUIButton button, FTouch touch)
    {
		AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "PageRegPickHaveAccountBtn");

        if (!CanModifyAccountSettings())
        {
            return;
        }

        FApp.SoundManager.PlaySoundSet("UIButton");
        // The flag on the shared email page is set to false before it is shown. Unlike the
        // register path, the callback is attached before the page is pushed.
        FApp.HUD.PageEmail.ThrowawayLocalProgress = false;
        FApp.HUD.PageEmail.AddLoginSuccessAction(LinkLoginSuccess);
        FApp.HUD.PushPage(FApp.HUD.PageEmail);
    }

    protected void LinkLoginSuccess()
    {
		AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "PageRegPickLinkSuccess");

        FApp.HUD.PageEmail.RemoveLoginSuccessAction(LinkLoginSuccess);

        CloseDialog();
    }

    /// <summary>
    /// Returns false in the Matchmaking and HostingFriendlyGame states and true in every other
    /// state. Both blocked states show the same matchmaking error string and fail sound, unless
    /// showDialog is false.
    /// </summary>
    protected bool CanModifyAccountSettings(bool showDialog = true)
    {
        if (FApp.ServerGameManager.CurrentState == GameServerState.Matchmaking)
        {
            if (showDialog)
            {
                FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("Persona.Error.Matchmaking"), false, 2);
                FApp.SoundManager.PlaySoundSet("UIFail");
            }

            return false;
        }

        if (FApp.ServerGameManager.CurrentState == GameServerState.HostingFriendlyGame)
        {
            if (showDialog)
            {
                FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("Persona.Error.Matchmaking"), false, 2);
                FApp.SoundManager.PlaySoundSet("UIFail");
            }

            return false;
        }

        return true;
    }

    public override bool HandleInput()
    {
        // Returning true marks the key as consumed by this page.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            CloseDialog();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Shared exit path for the title bar close button, Escape and both success callbacks, so each
    /// close plays the sound and logs the event.
    /// </summary>
    protected void CloseDialog()
    {
        FApp.SoundManager.PlaySoundSet("UIButtonClose");
		AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "PageRegPickClose");
        TransitionOut(mDialog);
    }
}
