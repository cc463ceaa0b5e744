/*
 * Presents a modal dialog asking the player whether to allow local notifications, with Never,
 * Later and Yes buttons in one row. Each handler sends an analytics choice with the current later
 * count, updates the player's notification settings and next check time, saves them and
 * transitions the dialog out. LayoutPage derives every position from the size constants, and
 * adding the page to the stage lays it out before the scale-in transition.
 */
using RobotAnalyticsUnitySDK;
using System;
using System.Text;
using TangoSim;
using UnityEngine;

using NotificationChoice = AnalyticsFactTangoClientNotificationOption.NotificationChoice;

public class FPageAllowNotifs : FUIPage
{
    public static readonly float cMargin = 24.0f;
    public static readonly float cTitleHeight = 96.0f;
    public static readonly float cDescriptionHeight = 288.0f;
    public static readonly float cNameNodeHeight = 96.0f;
    public static readonly float cButtonWidth = 288.0f;
    public static readonly float cButtonHeight = 96.0f;

    /// <summary>
    /// The height stacks four margins around the title, the description and the button row: 4*24 +
    /// 96 + 288 + 96 = 576.
    /// </summary>
    public static readonly float cDialogHeight = cMargin
        + cTitleHeight
        + cMargin
        + cDescriptionHeight        
        + cMargin
        + cButtonHeight        
        + cMargin;

    /// <summary>
    /// The width fits three buttons, with margins between and around them: 4*24 + 3*288 = 960.
    /// </summary>
    public static readonly float cDialogWidth = cMargin
        + cButtonWidth
        + cMargin
        + cButtonWidth
        + cMargin
        + cButtonWidth
        + cMargin;

    /// <summary>
    /// The title and description span the dialog minus one margin on each side: 960 - 48 = 912.
    /// </summary>
    public static readonly float cTitleWidth = cDialogWidth - cMargin - cMargin;
    public static readonly float cDescriptionWidth = cDialogWidth - cMargin - cMargin;

    public FPageAllowNotifs(string name) : base(name)
    {
        Modal = true;

        // Radial darkening
        DarkenLower = true;

        // Collider to prevent clicks between...
        mCollider = new FUICollider(Name + ".Collider");
        mCollider.SetParent(this);

        // Hierarchy root
        mDialog = new FNode(Name + ".Dialog");
        mDialog.SetParent(this);

        TransitionStyle = FUIPage.TransitionStyles.Scale;

        // Background
        {
            mBackground = new FSlicedSprite(Name + ".Background", "DialogBox001.png");
            mBackground.SetParent(mDialog);
        }

        // Title
        {
            mTitleLabel = new FLabel(Name + ".TitleBar.TitleLabel", "DefaultStyle", string.Empty, 72);
            mTitleLabel.SetParent(mBackground);
            mTitleLabel.Justify(FNode.Sides.Bottom, FNode.Sides.CenterY);
            mTitleLabel.Text = FLoc.GetString("PageAllowNotifs.Title", false);
            mTitleLabel.Color = FUI.Colors.UITitle;
        }

        // Description
        {
            mDescriptionLabel = new FLabel(Name + ".NameNode.NameLabel", "DefaultStyleLightStroke", string.Empty, 36);
            mDescriptionLabel.SetParent(mBackground);
            mDescriptionLabel.Justify(FNode.Sides.Bottom, FNode.Sides.CenterY);
            mDescriptionLabel.Wrap = true;
            mDescriptionLabel.Text = FLoc.GetString("PageAllowNotifs.Description", false);
            mDescriptionLabel.Color = FUI.Colors.UITitle;
        }

        // Never
        {
            mNeverButton = FUI.Buttons.AllocateStandardButton("NeverButton", HandleNeverButton, backgroundColor: FUI.Buttons.StandardButtonBackgroundColor.cRed);
            mNeverButton.SetParent(mBackground);
        }

        // Later
        {
            mLaterButton = FUI.Buttons.AllocateStandardButton("LaterButton", HandleLaterButton, backgroundColor: FUI.Buttons.StandardButtonBackgroundColor.cBlue);
            mLaterButton.SetParent(mBackground);
        }

        // Yes
        {
            mYesButton = FUI.Buttons.AllocateStandardButton("YesButton", HandleYesButton, backgroundColor: FUI.Buttons.StandardButtonBackgroundColor.cGreen);
            mYesButton.SetParent(mBackground);
        }

    }

    protected void HandleYesButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        // The analytics event is sent before any setting changes, so it reports the later count as
        // it stood before this choice.
        AnalyticsHelper.CreateAndSendAnalyticsClientNotificationOption(FApp.MetaManager, NotificationChoice.Yes, FApp.PlayerData.NotifLaterCount);

        FApp.PlayerData.AllowLocalNotif = true;
        // DateTime.MaxValue puts the next check beyond any real time, unlike the three-day delay
        // set by Later.
        FApp.PlayerData.NextLocalNotifCheck = DateTime.MaxValue;
        FApp.PlayerData.Save();
        CloseDialog();
        // Registration runs only after the settings are saved and the close transition has
        // started.
        FLocalNotifications.RegisterForNotifications();
    }

    protected void HandleLaterButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        AnalyticsHelper.CreateAndSendAnalyticsClientNotificationOption(FApp.MetaManager, NotificationChoice.Later, FApp.PlayerData.NotifLaterCount);

        FApp.PlayerData.AllowLocalNotif = false;
        // Later defers the next check by three days from now in UTC, and the incremented count is
        // reported by the next analytics event.
        FApp.PlayerData.NextLocalNotifCheck = DateTime.UtcNow.AddDays(3.0);
        FApp.PlayerData.NotifLaterCount++;
        FApp.PlayerData.Save();
        CloseDialog();
    }

    protected void HandleNeverButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        AnalyticsHelper.CreateAndSendAnalyticsClientNotificationOption(FApp.MetaManager, NotificationChoice.Never, FApp.PlayerData.NotifLaterCount);

        // Never stores the same values as Yes except that notifications stay disallowed, and it
        // does not register for notifications.
        FApp.PlayerData.AllowLocalNotif = false;
        FApp.PlayerData.NextLocalNotifCheck = DateTime.MaxValue;
        FApp.PlayerData.Save();
        CloseDialog();
    }

    // Auto
    public override void LayoutPage()
    {
        base.LayoutPage();

        // Collider
        mCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size);
        
        // Dialog
        mDialog.DockInside(this, InnerDock.Center, cDialogWidth, cDialogHeight);

        // Background
        mBackground.DockInside(mDialog, InnerDock.Center, cDialogWidth, cDialogHeight);

        // Internal layout

        // Title
        float x = cMargin;
        // Each lower row moves y further down: the title sits at -24, the description at -24-24-96
        // = -144 and the buttons at -144-24-288 = -456.
        float y = -cMargin;
        mTitleLabel.DockInside(mBackground, InnerDock.Top, cTitleWidth, cTitleHeight, x, y);

        // Description
        y = y - cMargin - cTitleHeight;
        mDescriptionLabel.DockInside(mBackground, InnerDock.Top, cDescriptionWidth, cDescriptionHeight, x, y);

        // Never
        y = y - cMargin - cDescriptionHeight;
        mNeverButton.DockInside(mBackground, InnerDock.Top, cButtonWidth, cButtonHeight, x, y);
        // Each button step moves x by one button width plus a margin, so Never, Later and Yes sit
        // at x = 24, 336 and 648.
        x += cButtonWidth + cMargin;

        // Later
        mLaterButton.DockInside(mBackground, InnerDock.Top, cButtonWidth, cButtonHeight, x, y);
        x += cButtonWidth + cMargin;

        // Yes
        mYesButton.DockInside(mBackground, InnerDock.Top, cButtonWidth, cButtonHeight, x, y);

        MarkDirtyRecursive();
    }

    public override void TransitionOut()
    {
        TransitionOut(mDialog);
    }

    // Entity
    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        LayoutPage();

        // Layout runs first, so the dialog is sized and positioned before its transition in
        // starts.
        TransitionIn(mDialog);
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
    }

    protected override void HandleUpdate()
    {
        base.HandleUpdate();
    }

    // Feedback
    protected void CloseDialog()
    {
        FApp.SoundManager.PlaySoundSet("UIButtonClose");
        // Closing runs the same transition on mDialog that the TransitionOut override uses, after
        // the close sound.
        TransitionOut(mDialog);
    }

    // Members

    // Collider to prevent clicks between...
    protected FUICollider mCollider;

    // Hierarchy root
    protected FNode mDialog = null;

    // Background
    protected FSlicedSprite mBackground = null;

    // Title
    protected FLabel mTitleLabel = null;

    //Description
    protected FLabel mDescriptionLabel = null;

    // Never
    protected FUIButton mNeverButton = null;

    // Later
    protected FUIButton mLaterButton = null;

    // Yes
    protected FUIButton mYesButton = null;
}
