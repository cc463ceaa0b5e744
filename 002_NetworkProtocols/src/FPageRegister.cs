/*
 * A modal registration dialog collects an email address, a password and its confirmation, checks
 * them on the device, and then has the auth manager create an account. The submit button, or
 * Return while the submit button has focus, runs CreateAccount. When the connection raises
 * NewSerenityAccountCreatedEvent, which the page subscribes to while it is on stage, Login
 * reconnects with the new credentials, shows a spinner and hides the submit button. A later
 * PlayerMetaStateReceivedEvent goes to OnEmailSuccess, and a ConnectionFailedEvent goes to
 * OnEmailFailure; both clear the waiting state. While mWaitingForAuth is set, the close button,
 * Escape, Return and further submits do nothing, and the page drops all three subscriptions when
 * it leaves the stage.
 */
using System;
using System.Collections.Generic;
using TangoMeta;
using UnityEngine;
using System.Net.Mail;

public class FPageRegister : FUIPage
{
    /// <summary>
    /// LayoutPage trims cMargin * 4 (128) from the dialog width for each field row, and the submit
    /// button and spinner sit cMargin * 2 (64) in from the edges.
    /// </summary>
    public static readonly float cMargin = 32;
    public static readonly float cTitleBarHeight = 96;
    /// <summary>
    /// Each field row is 1.5 times this value high, so 144 units: a 57.6 unit label above an 86.4
    /// unit entry.
    /// </summary>
    public static readonly float cNameNodeHeight = 96;
    /// <summary>
    /// Used both to lay out the reward avatar button and to dock it under the opt-in toggle.
    /// </summary>
    public static readonly Vector2 cAvatarSize = new Vector2(128.0f, 128.0f );
    
    /// <summary>
    /// LayoutPage sizes this to Futile.Screen.Size and centres it, so it covers the whole screen
    /// behind the dialog.
    /// </summary>
    protected FUICollider mCollider;

    /// <summary>
    /// Parent of every visible control; TransitionIn and TransitionOut animate this node rather
    /// than the page itself.
    /// </summary>
    protected FNode mDialog;
    protected FSlicedSprite mBackground;

    protected FUITitleBar mTitleBar;

    protected FNode mEmailNode;
    protected FLabel mEmailLabel;
    protected FSlicedSprite mEmailTextBackground;
    protected FTextEntry mEmailTextEntry;

    protected FNode mPasswordNode;
    protected FLabel mPasswordLabel;
    protected FSlicedSprite mPasswordTextBackground;
    protected FTextEntry mPasswordTextEntry;

    protected FNode mConfirmPasswordNode;
    protected FLabel mConfirmPasswordLabel;
    protected FSlicedSprite mConfirmPasswordTextBackground;
    protected FTextEntry mConfirmPasswordTextEntry;

    protected FUIButton mSubmitButton;
    protected FUIToggleButton mOptInButton;
    protected FUIAvatarButton mUnlockAvatar;
    protected FLabel mUnlockLabel;

    /// <summary>
    /// Fixes the Tab order in HandleInput, and also limits which children HandleChildWantFocus lets
    /// take focus; the opt-in toggle is not in it.
    /// </summary>
    protected List<FNode> mTabNodes = new List<FNode>();
    /// <summary>
    /// The single node registered with Futile as focused; null makes the next HandleUpdate focus
    /// the email entry.
    /// </summary>
    protected FNode mFocusNode;

    /// <summary>
    /// When false, Escape is consumed without clearing text or closing.
    /// </summary>
    protected bool mCanCancel = true;
    protected bool mShowPasswordEntry = true;
    /// <summary>
    /// True from SetWaitingForAuth until ClearWaitingForAuth; while set, closing, Escape, Return
    /// and CreateAccount do nothing.
    /// </summary>
    protected bool mWaitingForAuth = false;
    protected FUISpinner mSpinner;

    /// <summary>
    /// Multicast callbacks run once on a successful login; the close button sets this to null, so
    /// closing by hand drops them.
    /// </summary>
    protected Action mLoginSuccess;
    /// <summary>
    /// Set in CreateAccount from whether the pregame options page was on stage; OnEmailSuccess uses
    /// it to choose where to go next.
    /// </summary>
    private bool mCalledFromOptions;
    
    /// <summary>
    /// The page name prefixes every child node name and the localisation keys for the title, labels
    /// and submit text.
    /// </summary>
    public FPageRegister( string name ) : base( name )
    {
        Modal = true;
        SepiaUnder = true;

        TransitionStyle = FUIPage.TransitionStyles.Scale;

        mCollider = new FUICollider( Name + ".Collider", false );
        mCollider.SetParent( this );

        mDialog = new FNode( Name + ".Dialog" );
        mDialog.SetParent( this ); 

        mBackground = new FSlicedSprite( Name + ".Background", "DialogBackground004.png" );
        mBackground.SetParent( mDialog );

        mTitleBar = new FUITitleBar( Name + ".TitleBar" );
        mTitleBar.SetTitle( FLoc.GetString( Name + ".TitleLabel" ) );
        mTitleBar.SetCloseButton( HandleCloseButton );
        mTitleBar.SetParent( mDialog );

        mEmailNode = new FNode( Name + ".EmailNode" );
        mEmailNode.SetParent( mDialog );

        mEmailLabel = new FLabel( Name + ".EmailNode.Label", "DefaultStyleLight", string.Empty, 36, true );
        mEmailLabel.SetParent( mEmailNode );
        mEmailLabel.Justify(FNode.Sides.Right, FNode.Sides.CenterY);
        mEmailLabel.Text = FLoc.GetString( Name + ".EmailLabel" );
        mEmailLabel.Color = FUI.Colors.UITitle;

        mEmailTextBackground = new FSlicedSprite( Name + ".EmailNode.TextBackground", "BlackSquare.png" );
        mEmailTextBackground.SetParent( mEmailNode );

        mEmailTextEntry = new FTextEntry( Name + ".EmailNode.TextEntry", "DefaultStyleLight", 36,
                                          HorizSide.Left, VertSide.Bottom, 128, false, true );
        mEmailTextEntry.SetParent( mEmailNode );
        mEmailTextEntry.AddHandleWantFocus( HandleChildWantFocus );
        // Email and password entries get different on-screen keyboard options, but both report
        // focus requests through HandleChildWantFocus.
        mEmailTextEntry.KeyboardOptions = FKeyboardOptions.DefaultEmail;

        mPasswordNode = new FNode( Name + ".PasswordNode" );
        mPasswordNode.SetParent( mDialog );

        mPasswordLabel = new FLabel( Name + ".PasswordNode.PasswordLabel", "DefaultStyleLight", string.Empty, 36, true );
        mPasswordLabel.Justify(FNode.Sides.Right, FNode.Sides.CenterY);
        mPasswordLabel.SetParent( mPasswordNode );
        mPasswordLabel.Text = FLoc.GetString( Name + ".PasswordLabel" );
        mPasswordLabel.Color = FUI.Colors.UITitle;

        mPasswordTextBackground = new FSlicedSprite( Name + ".PasswordNode.TextBackground", "BlackSquare.png" );
        mPasswordTextBackground.SetParent( mPasswordNode );

        mPasswordTextEntry = new FTextEntry( Name + ".PasswordNode.TextEntry", "DefaultStyleLight", 36,
                                             HorizSide.Left, VertSide.Bottom, 512, false, true );
        mPasswordTextEntry.SetParent( mPasswordNode );
        mPasswordTextEntry.AddHandleWantFocus( HandleChildWantFocus );
        mPasswordTextEntry.KeyboardOptions = FKeyboardOptions.DefaultPassword;

        mConfirmPasswordNode = new FNode( Name + ".PasswordNode" );
        mConfirmPasswordNode.SetParent( mDialog );

        mConfirmPasswordLabel = new FLabel( Name + ".PasswordNode.PasswordLabel", "DefaultStyleLight", string.Empty, 36, true );
        mConfirmPasswordLabel.Justify(FNode.Sides.Right, FNode.Sides.CenterY);
        mConfirmPasswordLabel.SetParent( mConfirmPasswordNode );
        mConfirmPasswordLabel.Text = FLoc.GetString( Name + ".ConfirmPasswordLabel" );
        mConfirmPasswordLabel.Color = FUI.Colors.UITitle;

        mConfirmPasswordTextBackground = new FSlicedSprite( Name + ".PasswordNode.TextBackground", "BlackSquare.png" );
        mConfirmPasswordTextBackground.SetParent( mConfirmPasswordNode );

        mConfirmPasswordTextEntry = new FTextEntry( Name + ".PasswordNode.TextEntry", "DefaultStyleLight", 48,
                                             HorizSide.Left, VertSide.Bottom, 512, false, true );
        mConfirmPasswordTextEntry.SetParent( mConfirmPasswordNode );
        mConfirmPasswordTextEntry.AddHandleWantFocus( HandleChildWantFocus );
        mConfirmPasswordTextEntry.KeyboardOptions = FKeyboardOptions.DefaultPassword;

        //instantiate and set the opt in button for email marketing
        mOptInButton = new FUIToggleButton( Name + ".OptInEmailButton" );
        mOptInButton.SetForeground( "ButtonOn.png" );
        mOptInButton.SetForegroundUnchecked( "ButtonOff.png" );
        mOptInButton.SetText( FLoc.GetString( "PageRegister.OptIn" ),
                                "DefaultStyleLight", 36, 1100);
        mOptInButton.SetTextColor( FColorNames.Get( "UIBody" ) );
        // HandleAddedToStage sets this to true each time the page is shown, so this value holds
        // only before the first showing.
        mOptInButton.Checked = false;
        mOptInButton.JustifyText( FNode.Sides.Left, FNode.Sides.CenterY );
        mOptInButton.SetParent( mDialog );
        mOptInButton.SetTextWrap( true );

        mSubmitButton = new FUIButton( "PauseMainMenuButton" );
        mSubmitButton.SetBackground( "SpindleButtonGreen.png" );
        mSubmitButton.SetForegroundColor( FUI.Colors.UIBody );
        mSubmitButton.SetText( FLoc.GetString( Name + ".SubmitButton" ), "DefaultStyleStroke", 36 );
        // Release of the submit button runs HandleSubmitButton, which validates and starts account
        // creation.
        mSubmitButton.AddHandleRelease( HandleSubmitButton );
        mSubmitButton.WantsFocus = true;
        mSubmitButton.SetParent( mDialog );

        mUnlockAvatar = new FUIAvatarButton( Name + ".FreeAvatar", "BlackSquare.png", true, true );
        mUnlockAvatar = new FUIAvatarButton( Name + ".FreeAvatar", "BlackSquare.png", true, false );
        mUnlockAvatar.SetParent( mDialog );
        // Disabled at construction, and nothing in this page enables it again; it only sits beside
        // mUnlockLabel.
        mUnlockAvatar.Disable( false );

        mUnlockLabel = new FLabel( Name + "UnlockLabel", "DefaultStyleLight", string.Empty, 36, true );
        mUnlockLabel.Text = FLoc.GetString( Name + ".Unlocks" );
        mUnlockLabel.Justify(FNode.Sides.Left, FNode.Sides.CenterY);
        mUnlockLabel.SetParent( mDialog );
        mUnlockLabel.Color = FUI.Colors.UIEmphasis;
        
        // Tab order is email, password, confirm password, then submit.
        mTabNodes.Add( mEmailTextEntry );
        mTabNodes.Add( mPasswordTextEntry );
        mTabNodes.Add( mConfirmPasswordTextEntry );
        mTabNodes.Add( mSubmitButton );
    }

    /// <summary>
    /// Removing before adding keeps exactly one copy when the same delegate is registered twice; in
    /// C# removing a delegate that is absent is a no-op.
    /// </summary>
    public void AddLoginSuccessAction(Action action)
    {
      mLoginSuccess -= action;
      mLoginSuccess += action;
    }

    public void RemoveLoginSuccessAction(Action action)
    {
      mLoginSuccess -= action;
    }
    
    /// <summary>
    /// Rebuilds all positions from fixed sizes. With a 1280 x 840 dialog, each row is (1280 - 128,
    /// 144) = (1152, 144), its label (1152, 57.6) and its entry (1152, 86.4). The rows stack
    /// downward with no gap.
    /// </summary>
    public override void LayoutPage()
    {
        base.LayoutPage();
        
        Vector2 dialogSize = new Vector2( 1280.0f, 840.0f );
        Vector2 titlebarSize = new Vector2( dialogSize.x, FUITitleBar.cDefaultHeight );
        Vector2 nameSize = new Vector2( dialogSize.x - cMargin * 4, cNameNodeHeight * 1.5f );
        Vector2 labelSize = new Vector2( nameSize.x, nameSize.y * 0.4f );
        Vector2 nameTextEntrySize = new Vector2( nameSize.x, nameSize.y - labelSize.y );
        Vector2 submitSize = new Vector2( 300, 96 );

        mCollider.DockInside( this, InnerDock.Center, Futile.Screen.Size );

        mDialog.DockInside( this, InnerDock.Center, dialogSize );
        mBackground.DockInside( mDialog, InnerDock.Center, dialogSize );

        mTitleBar.Layout( titlebarSize );
        mTitleBar.DockInside( mDialog, InnerDock.Top, titlebarSize, 0, -mTitleBar.ExteriorMargin );
        
        // The first row starts 40 units below the title bar; the rows after it dock directly under
        // the one before.
        mEmailNode.DockOutside( mTitleBar, OuterDock.Bottom, nameSize, 0, -40 );
        mEmailLabel.DockInside( mEmailNode, InnerDock.Top, labelSize, Vector2.zero );
        mEmailTextBackground.DockInside( mEmailNode, InnerDock.Bottom, nameTextEntrySize, Vector2.zero );
        mEmailTextEntry.DockInside( mEmailNode, InnerDock.Bottom, nameTextEntrySize, Vector2.zero );
        
        mPasswordNode.DockOutside( mEmailNode, OuterDock.Bottom, nameSize, 0, 0 );
        mPasswordLabel.DockInside( mPasswordNode, InnerDock.Top, labelSize, Vector2.zero );
        mPasswordTextBackground.DockInside( mPasswordNode, InnerDock.Bottom, nameTextEntrySize, Vector2.zero );
        mPasswordTextEntry.DockInside( mPasswordNode, InnerDock.Bottom, nameTextEntrySize, Vector2.zero );
        
        mConfirmPasswordNode.DockOutside( mPasswordNode, OuterDock.Bottom, nameSize, 0, 0 );
        mConfirmPasswordLabel.DockInside( mConfirmPasswordNode, InnerDock.Top, labelSize, Vector2.zero );
        mConfirmPasswordTextBackground.DockInside( mConfirmPasswordNode, InnerDock.Bottom, nameTextEntrySize, Vector2.zero );
        mConfirmPasswordTextEntry.DockInside( mConfirmPasswordNode, InnerDock.Bottom, nameTextEntrySize, Vector2.zero );

        // The opt-in toggle is 64 x 64, aligned to the left edge of the confirm row and 10 units
        // below it.
        mOptInButton.DockOutside( mConfirmPasswordNode, OuterDock.BottomLeft, 64f, 64f, 0, -10f );

        // The 300 x 96 submit button sits in the dialog's bottom-right corner, 64 units in from
        // the right and bottom edges.
        mSubmitButton.DockInside( mDialog, InnerDock.BottomRight, submitSize, -cMargin * 2, cMargin * 2 );
        
        // The icon is chosen again on every layout. The reward icon is used only when player meta
        // exists and the avatar manager returns a non-empty name; otherwise the placeholder sprite
        // is used.
        if (FApp.PlayerMeta != null && !string.IsNullOrEmpty(FMeta.AvatarManager.GetAvatarIcon("RegistrationReward")))
        {
            mUnlockAvatar.SetBackground(FMeta.AvatarManager.GetAvatarIcon("RegistrationReward"));
        }
        else
        {
            mUnlockAvatar.SetBackground("BlackSquare.png");
        }
        
        mUnlockAvatar.Layout( cAvatarSize );
        mUnlockAvatar.DockOutside( mOptInButton, OuterDock.BottomLeft, cAvatarSize, 0, -15 );
        mUnlockLabel.DockOutside( mUnlockAvatar, OuterDock.Right, new Vector2( 600, 55 ), 15 );

        // Marks the whole subtree dirty so the new dock positions and sizes are applied.
        MarkDirtyRecursive();
    }

    /// <summary>
    /// Reports only whether this page is on stage, not whether a text entry has focus.
    /// </summary>
    public bool IsTextEntryOn()
    {
        return OnStage;
    }
    
    public override void TransitionOut()
    {
        TransitionOut( mDialog );
    }
    
    /// <summary>
    /// Runs on every showing: it lays out and animates in, clears all three entries, resets focus,
    /// and re-subscribes to account creation with -= then += so that showing the page again does
    /// not add a second handler.
    /// </summary>
    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();  
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "PageRegisterOpen");

        LayoutPage();
        TransitionIn( mDialog );

        // The field is set directly rather than through SetFocus, so HandleUpdate then calls
        // SetInitialFocus and focuses the email entry.
        mFocusNode = null;
        
        if( mEmailTextEntry != null )
        {
            mEmailTextEntry.SetText( string.Empty, false );
        }

        if( mPasswordTextEntry != null )
        {
            mPasswordTextEntry.SetText( string.Empty, false );
        }

        if( mConfirmPasswordTextEntry != null )
        {
            mConfirmPasswordTextEntry.SetText ( string.Empty, false );
        }

        if (FApp.MetaConnection != null)
        {
            FApp.MetaConnection.NewSerenityAccountCreatedEvent -= SubmitAfterSerenityAccountCreation;
            FApp.MetaConnection.NewSerenityAccountCreatedEvent += SubmitAfterSerenityAccountCreation;
        }

        mOptInButton.Checked = true; //default to true.
    }
    
    /// <summary>
    /// Mirrors HandleAddedToStage and Login by removing the focus node from Futile and dropping the
    /// success, failure and account-created handlers, so a pending login cannot reach a page that
    /// has been removed.
    /// </summary>
    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
        SetFocus( null );
        FApp.MetaManager.PlayerMetaStateReceivedEvent -= OnEmailSuccess;

        if (FApp.MetaConnection != null)
        {
            FApp.MetaConnection.ConnectionFailedEvent -= OnEmailFailure;
            FApp.MetaConnection.NewSerenityAccountCreatedEvent -= SubmitAfterSerenityAccountCreation;
        }
    }

    /// <summary>
    /// Runs every frame. It restores focus if it was lost, and enables the submit button only while
    /// the email entry has text; the password checks wait until CreateAccount.
    /// </summary>
    protected override void HandleUpdate()
    {
        base.HandleUpdate();
        
        if( mFocusNode == null )
        {
            SetInitialFocus();
        }

        if( mEmailTextEntry != null && mPasswordTextEntry != null && mSubmitButton != null)
        {
            
            if( string.IsNullOrEmpty( mEmailTextEntry.Text ) )
            {
                mSubmitButton.Disable( true, false );
            }
            else
            {
                mSubmitButton.Enable( true, false );
            }
        }
    }

    /// <summary>
    /// The close sound plays even while waiting, but the dialog then stays open until
    /// authentication finishes.
    /// </summary>
    protected void HandleCloseButton()
    {
        FApp.SoundManager.PlaySoundSet( "UIButtonClose" );
        if( mWaitingForAuth )
        {
            return;
        }
        mLoginSuccess = null;
        CloseDialog();
    }

    /// <summary>
    /// The result of CreateAccount is ignored here; failures have already shown their own dialog.
    /// </summary>
    protected void HandleSubmitButton( FUIButton button, FTouch touch )
    {
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "PageRegisterSubmitBtn");
        CreateAccount();
    }
    
    protected void SetInitialFocus()
    {
        if( mEmailTextEntry != null )
        {
            SetFocus( mEmailTextEntry );
        }
    }

    /// <summary>
    /// Keeps at most one node registered with Futile by unregistering the old node before
    /// registering the new one; passing null only clears it.
    /// </summary>
    protected void SetFocus( FNode node )
    {
        if( mFocusNode != null )
        {
            Futile.Instance.RemoveFocusNode( mFocusNode );
        }
        mFocusNode = node;
        if( mFocusNode != null )
        {
            Futile.Instance.AddFocusNode( mFocusNode );
        }
    }

    /// <summary>
    /// Linear search by reference; returns -1 for null or for any node outside the tab list.
    /// </summary>
    protected int GetTabIndex( FNode node )
    {
        for( int i=0; i < mTabNodes.Count; i++ )
        {
            if( mTabNodes[ i ] == node )
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Ignores focus requests from null or from nodes outside mTabNodes, so only the three entries
    /// and the submit button can take focus this way.
    /// </summary>
    public void HandleChildWantFocus( FNode childNode )
    {
        if( childNode == null)
            return;

        if( !mTabNodes.Contains( childNode ) )
            return;

        SetFocus( childNode );
    }
    
    /// <summary>
    /// Returns true when a key is consumed. Tab with focus outside the list jumps to the email
    /// entry. Otherwise it walks forward with wrap-around to the next node that can gain focus; if
    /// none can, Tab is not consumed and the Escape and Return checks run.
    /// </summary>
    public override bool HandleInput()
    {
        if( Input.GetKeyDown( KeyCode.Tab ) )
        {

            int index = GetTabIndex( mFocusNode );
            if( index < 0 )
            {
                SetInitialFocus();
                return true;
            }

            int step = 1;
            int next = index + step;
            // Stops once the walk is back at the start index, so the node that already has focus
            // is never chosen again.
            while( next != index )
            {
                // The first candidate, index + 1, can be one past the end; for example, from
                // submit at index 3, next becomes 4 and wraps to 0 here. Later steps stay in range
                // through the modulo.
                if( next >= mTabNodes.Count )
                {
                    next = 0;
                }
                else if( next < 0 )
                {
                    next = mTabNodes.Count - 1;
                }

                if( mTabNodes[ next ].CanGainFocus() )
                {
                    SetFocus( mTabNodes[ next ] );
                    return true;
                }
                // With four nodes, from index 3 this gives (3 + 1 + 4) % 4 = 0.
                next = ( next + step + mTabNodes.Count ) % mTabNodes.Count;
            }
        }

        // Escape clears the focused entry if it has text; with an empty entry or any other focus
        // it closes the dialog. It is always consumed.
        if( Input.GetKeyDown( KeyCode.Escape ) )
        {
            if (this.mWaitingForAuth)
            {
                return true;
            }

            if (!this.mCanCancel)
            {
                return true;
            }

            if( mFocusNode is FTextEntry )
            {
                FTextEntry textEntry = mFocusNode as FTextEntry;
                if( !string.IsNullOrEmpty( textEntry.Text ) )
                {
                    FApp.SoundManager.PlaySoundSet( "UIButton" );
                    textEntry.SetText( string.Empty, false );
                }
                else
                {
                    CloseDialog();
                }
            }
            else
            {
                CloseDialog();
            }
            return true;
        }

        // Return walks the form. An empty email entry is filled with the stored player email; a
        // filled one moves on to the password. A filled password moves to the confirm entry. A
        // filled confirm entry with submit enabled moves to submit, and Return on submit creates
        // the account.
        if( Input.GetKeyDown( KeyCode.Return ) )
        {
            if (this.mWaitingForAuth)
            {
                return true;
            }

            // The sound plays before the branches, even when no branch changes anything.
            FApp.SoundManager.PlaySoundSet( "UIButton" );
            if( mFocusNode == mEmailTextEntry )
            {
                if( string.IsNullOrEmpty( mEmailTextEntry.Text ) )
                {
                    mEmailTextEntry.SetText( FApp.PlayerData.EmailAddress, false );
                }
                else
                {
                    SetFocus( mPasswordTextEntry );
                }
            }
            else if( mFocusNode == mPasswordTextEntry )
            {
                if( !string.IsNullOrEmpty( mPasswordTextEntry.Text ) )
                {
                    SetFocus( mConfirmPasswordTextEntry );
                }
            }
            else if( mFocusNode == mConfirmPasswordTextEntry )
            {
                if( !string.IsNullOrEmpty( mConfirmPasswordTextEntry.Text ) && mSubmitButton.Enabled )
                {
                    SetFocus( mSubmitButton );
                }
            }
            else if( mFocusNode == mSubmitButton )
            {
                CreateAccount();
            }
            return true;
        }

        return false;
    }
    
    /// <summary>
    /// Enters the waiting state. The spinner is built only once and reused while it exists, docked
    /// 96 x 96 at bottom centre and 64 units up. The submit button is detached from the dialog so
    /// it cannot be pressed.
    /// </summary>
    protected void SetWaitingForAuth()
    {
        this.mWaitingForAuth = true;
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "PageRegisterSetWaitAuth");

        if (this.mSpinner == null)
        {
            this.mSpinner = new FUISpinner();
            if (this.mSpinner != null)
            {
                this.mSpinner.InitializeSpinner();
                this.mSpinner.SetParent(this.mDialog);
                this.mSpinner.DockInside(this.mDialog, InnerDock.Bottom, 96f, 96f, 0f, cMargin * 2);
            }
        }
        //take away the submit button for the time being

        if (this.mSubmitButton != null)
        {
            this.mSubmitButton.Unparent();
        }
        this.MarkDirtyRecursive();
    }

    /// <summary>
    /// Leaves the waiting state by putting the submit button back in the dialog and destroying the
    /// spinner; the null lets the next SetWaitingForAuth build a fresh one.
    /// </summary>
    protected void ClearWaitingForAuth()
    {
        this.mWaitingForAuth = false;
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "PageRegisterClearWaitAuth");
        if (this.mSubmitButton != null)
        {
            this.mSubmitButton.SetParent(this.mDialog);
        }

        if (this.mSpinner != null)
        {
            FNode.Cleanup(this.mSpinner);
            this.mSpinner = null;
        }
        this.MarkDirtyRecursive();
    }

    /// <summary>
    /// Handler for the connection's account-created event while the page is on stage; it moves on
    /// to logging in with the entered credentials.
    /// </summary>
    public void SubmitAfterSerenityAccountCreation()
    {
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "PageRegisterPostCreate");
        Login();
    }
    
    /// <summary>
    /// Checks run in order, and the first failure shows a dialog and returns false: page busy,
    /// entries missing, empty email, empty password, empty confirmation, mismatch, unparsable
    /// email, parsed address without '@'. mWaitingForAuth is set later by Login, not here.
    /// </summary>
    protected bool CreateAccount()
    {
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "PageRegisterCreateAccount");
        if(mWaitingForAuth)
        {
            return false;
        }

        if ((this.mEmailTextEntry == null) || (this.mPasswordTextEntry == null) || (this.mConfirmPasswordTextEntry == null))
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "PageRegisterError");
            return false;
        }
        if (string.IsNullOrEmpty(mEmailTextEntry.Text))
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "PageRegisterErrorEmail1");
            FApp.HUD.OpenOkDialog(FLoc.GetString("PageRegister.InvalidEmail.Title"), FLoc.GetString("PageRegister.EmptyEmail.Details"), null, null, null, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
            return false;
        }
        if (string.IsNullOrEmpty(mPasswordTextEntry.Text))
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "PageRegisterErrorPW1");
            FApp.HUD.OpenOkDialog(FLoc.GetString("PageRegister.InvalidPassword.Title"), FLoc.GetString("PageRegister.InvalidPassword.Details"), null, null, null, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
            return false;
        }
        if (string.IsNullOrEmpty(mConfirmPasswordTextEntry.Text))
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "PageRegisterErrorPW2");
            FApp.HUD.OpenOkDialog(FLoc.GetString("PageRegister.InvalidConfirmPassword.Title"), FLoc.GetString("PageRegister.InvalidConfirmPassword.Details"), null, null, null, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
            return false;
        }
        if (mConfirmPasswordTextEntry.Text != mPasswordTextEntry.Text)
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "PageRegisterErrorPWMismatch");
            FApp.HUD.OpenOkDialog(FLoc.GetString("PageRegister.PasswordMismatch.Title"), FLoc.GetString("PageRegister.PasswordMismatch.Details"), null, null, null, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
            return false;
        }

            FApp.SoundManager.PlaySoundSet("UIButton");
        string emailAddressToValidate = string.Empty;

        try
        {
            MailAddress emailTest = new MailAddress(this.mEmailTextEntry.Text);
            emailAddressToValidate = emailTest.Address;
        }
        catch (Exception)
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "PageRegisterErrorEmail2");
            FApp.HUD.OpenOkDialog(FLoc.GetString("PageRegister.InvalidEmail.Title"), FLoc.Format("PageRegister.InvalidEmail.Details", this.mEmailTextEntry.Text), null, null, null, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
            return false;
        }

        if (string.IsNullOrEmpty(emailAddressToValidate) || !emailAddressToValidate.Contains("@"))
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "PageRegisterErrorEmail3");
            FApp.HUD.OpenOkDialog(FLoc.GetString("PageRegister.InvalidEmail.Title"), FLoc.Format("PageRegister.InvalidEmail.Details", this.mEmailTextEntry.Text), null, null, null, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
            return false;
        }

        // Drops any leftover OnDisconnected subscription so the connected branch of Login adds
        // exactly one. The raw entry text, not the parsed address, is sent.
        FApp.MetaConnection.DisconnectedEvent -= this.OnDisconnected;
        FApp.AuthManager.CreateSerenityAccount(this.mEmailTextEntry.Text, this.mPasswordTextEntry.Text);
        this.mCalledFromOptions = FApp.HUD.PagePregameOptions.OnStage;
        return true;
    }
    
    /// <summary>
    /// Chooses a path by connection state. While trying to connect, it reconnects at once through
    /// OnDisconnected. When disconnected, it stores the credentials, starts auth and connects.
    /// Otherwise it resets manager, chat and UI-flow state and disconnects, and OnDisconnected
    /// reconnects once DisconnectedEvent fires. Every path enters the waiting state and subscribes
    /// each result handler exactly once.
    /// </summary>
    public bool Login()
    {
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "PageRegisterLogin");
        if (FApp.MetaConnection.ConnectionState == MetaConnectionState.TryingToConnect) {
            this.SetWaitingForAuth();
            this.OnDisconnected();
        } else if (FApp.MetaConnection.ConnectionState == MetaConnectionState.Disconnected) {
            FApp.AuthManager.AddSerenityEmailAddress(this.mEmailTextEntry.Text, this.mPasswordTextEntry.Text, AuthSystem.Serenity);
            FApp.AuthManager.AttemptAuth();
            this.SetWaitingForAuth();
            FApp.MetaConnection.Connect(true);
        } else {
            FApp.MetaConnection.DisconnectedEvent += this.OnDisconnected;
            FApp.MetaManager.Reset();
            FApp.MetaConnection.Disconnect();
            if (FApp.PlayerMeta != null)
              FApp.PlayerMeta.ResetNewThings(true);
            FApp.PlayerData.ResetUIFlow();
            FApp.ChatManager.Reset();
            this.SetWaitingForAuth();
        }
            FApp.MetaManager.PlayerMetaStateReceivedEvent -= OnEmailSuccess;
            FApp.MetaManager.PlayerMetaStateReceivedEvent += OnEmailSuccess;
        if (FApp.MetaConnection != null)
        {
            FApp.MetaConnection.ConnectionFailedEvent -= OnEmailFailure;
            FApp.MetaConnection.ConnectionFailedEvent += OnEmailFailure;
        }
        return true;
    }
    
    /// <summary>
    /// Removes the page from the HUD at once, with no transition and no waiting check, unlike
    /// CloseDialog.
    /// </summary>
    public void Exit()
    {
        FApp.HUD.RemovePage( this );
    }

    /// <summary>
    /// Does nothing while waiting; otherwise it animates the dialog out.
    /// </summary>
    protected void CloseDialog()
    {
        if( mWaitingForAuth )
        {
            return;
        }

        AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "PageRegisterClose");
        FApp.SoundManager.PlaySoundSet( "UIButtonClose" );
        TransitionOut( mDialog );
    }
    
    /// <summary>
    /// Unsubscribes itself so that each Disconnect leads to one reconnect, then registers the
    /// entered credentials and connects.
    /// </summary>
    protected void OnDisconnected()
    {
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "PageRegisterOnDiscon");
        FApp.MetaConnection.DisconnectedEvent -= OnDisconnected;
        FApp.AuthManager.AddSerenityEmailAddress(mEmailTextEntry.Text, mPasswordTextEntry.Text, AuthSystem.Serenity);
        FApp.MetaConnection.Connect( true );
    }

    /// <summary>
    /// Clears the waiting state first; CloseDialog would return early while it is set. Then it
    /// saves the email, closes the dialog, runs the callbacks and picks where to go next.
    /// </summary>
    public void OnEmailSuccess()
    {
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "PageRegisterOnEmailSuccess");
        ClearWaitingForAuth();

        if ( mEmailTextEntry == null )
        {
            return;
        }
        FApp.PlayerData.EmailAddress = mEmailTextEntry.Text;
        FApp.PlayerData.Save();

        CloseDialog();
        
        if ( mLoginSuccess != null )
        {
            mLoginSuccess();
        }

        int eventIndex = 0;
        // -1 when there is no player meta. For example, -1 closes the blade pages. With the
        // options page as caller, level 0 or a solo page on the stack gives Solo mode, while level
        // 2 with no solo page gives Multiplayer.
        int lastCompletedFTUELevel = FApp.PlayerMeta != null ? FApp.GetLastFTUEFinished(out eventIndex) : -1;
        if (lastCompletedFTUELevel < 0)
        {
            FApp.HUD.PageBlade.ClosePages();
        }
        else if (this.mCalledFromOptions)
        {
            if (FApp.HUD.PageStack.Contains(FApp.HUD.PagePregameOptions))
            {
                FApp.HUD.RemovePage(FApp.HUD.PagePregameOptions);
            }

            int minCompletedFTUELevelRequiredForMP = 1;
            if (lastCompletedFTUELevel < minCompletedFTUELevelRequiredForMP ||
                FApp.HUD.PageStack.Contains(FApp.HUD.PageSolo))
            {
                FApp.HUD.PageBlade.SetMode(FPageBlade.Modes.Solo, true);
            }
            else
            {
                FApp.HUD.PageBlade.SetMode(FPageBlade.Modes.Multiplayer, false);
            }
        }
    }

    /// <summary>
    /// Clears the waiting state so the user can close or resubmit, then reports the entered email
    /// as invalid, whatever made the connection fail.
    /// </summary>
    public void OnEmailFailure()
    {
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "PageRegisterOnEmailFailure");
        ClearWaitingForAuth();

        if ( mEmailTextEntry == null )
        {
            return;
        }

        FApp.HUD.OpenOkDialog( FLoc.GetString( "PageRegister.InvalidEmail.Title" ), FLoc.Format( "PageRegister.InvalidEmail.Details", mEmailTextEntry.Text ),
                               null, null, null, TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0 );
    }
}
