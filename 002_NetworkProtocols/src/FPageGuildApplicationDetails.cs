/*
 * Shows a modal dialog with one guild application: the guild's name, a localized detail line, and
 * action buttons. SetData stores the application and fills the labels. UpdateButtons decides from
 * GuildManager.CurrentState which buttons to show. A player who has a guild gets Accept and
 * Reject, while a player with no guild gets Cancel for their own application. Each button sends
 * the matching GuildManager request by ApplicationID and closes the dialog. Tapping the
 * full-screen background or the title bar's close button also closes it.
 */
using NetworkProtocols;
using UnityEngine;

public class FPageGuildApplicationDetails : FUIPage
{
    /// <summary>
    /// The dialog's size; the title bar and the message width are derived from it in LayoutPage.
    /// </summary>
    public static readonly Vector2 cDefaultSize = new Vector2(800.0f, 568.0f);
    /// <summary>
    /// The x value is the right-hand inset of the guild title from the background's right edge.
    /// </summary>
    public static readonly Vector2 cMargin = new Vector2(64.0f, 96.0f);

    /// <summary>
    /// Full-screen collider behind the dialog; a press on it closes the dialog.
    /// </summary>
    protected FUICollider mBackgroundCollider;
    /// <summary>
    /// Covers the dialog area; it has no handlers, so touches there do not fall through to the
    /// background collider.
    /// </summary>
    protected FUICollider mCollider;
    protected FNode mDialog;
    protected FSlicedSprite mBackground;
    protected FSprite mGuildEmblem;
    protected FUITitleBar mTitleBar;
    protected FLabel mGuildTitle;
    protected FLabel mGuildDetails;
    protected FUIButton mButtonCancel;
    protected FUIButton mButtonAccept;
    protected FUIButton mButtonReject;
    /// <summary>
    /// Null until SetData gets an application. The button handlers then send nothing, and
    /// UpdateButtons shows no action buttons.
    /// </summary>
    protected GuildApplication mGuildApplication;

    protected Vector2 mSize = cDefaultSize;
    protected string mGuildTitleString = "_Guild Name_";

    public FPageGuildApplicationDetails()
        : base("GuildApplicationDetails")
    {
        mBackgroundCollider = new FUICollider(Name + ".BackgroundCollider", false);
        mBackgroundCollider.SetParent(this);
        mBackgroundCollider.AddSignalPress(HandleBackgroundCollider);

        mCollider = new FUICollider(Name + ".DialogCollider", false);
        mCollider.SetParent(this);

        mDialog = new FNode("GuildDetailsDialog");
        mDialog.SetParent(this);
        mDialog.SepiaUnder = true;

        mBackground = new FSlicedSprite(Name + ".Background", "DialogBackground004.png");
        mBackground.SetParent(mDialog);

        mGuildEmblem = new FSprite(Name + ".Background", "IconArmor.64.png");
        mGuildEmblem.SetParent(mDialog);

        mTitleBar = new FUITitleBar(Name + ".TitleBar");
        mTitleBar.SetTitle(FLoc.GetString("Guild.Application.Details.Title"));
        mTitleBar.SetCloseButton(CloseDialog, true);
        mTitleBar.SetParent(mDialog);

        mGuildTitle = new FLabel("DefaultStyle", mGuildTitleString, 48.0f);
        // The labels and action buttons are parented to the background sprite, not to mDialog.
        mGuildTitle.SetParent(mBackground);
        mGuildTitle.JustificationX = FNode.Sides.Left;

        mGuildDetails = new FLabel("DefaultStyleLight", "_details_", 48.0f);
        mGuildDetails.Justify(FNode.Sides.Left, FNode.Sides.Top);
        mGuildDetails.SetParent(mBackground);
        mGuildDetails.ClipAndWrap();

        mButtonCancel = new FUIButton("CancelButton");
        mButtonCancel.SetBackground("SpindleButtonRed.png");
        mButtonCancel.NonFocusBackgroundSprite = "SpindleButtonRed.png";
        mButtonCancel.AddHandleRelease(HandleButtonCancel);
        {
            // If the localized string comes back empty, the key itself is used as the button text,
            // so the button is never blank.
            string Key = FLoc.GetString("Guild.Application.ButtonCancel", true);
            string Value = (string.IsNullOrEmpty(Key)) ? "Guild.Application.ButtonCancel" : Key;
            mButtonCancel.SetText(Value, "DefaultStyleLight", 36.0f, 14.0f);
        }

        mButtonAccept = new FUIButton("AcceptButton");
        mButtonAccept.SetBackground("SpindleButtonGreen.png");
        mButtonAccept.NonFocusBackgroundSprite = "SpindleButtonGreen.png";
        mButtonAccept.AddHandleRelease(HandleButtonAccept);
        {
            string Key = FLoc.GetString("Guild.Application.ButtonAccept", true);
            string Value = (string.IsNullOrEmpty(Key)) ? "Guild.Application.ButtonAccept" : Key;
            mButtonAccept.SetText(Value, "DefaultStyleLight", 36.0f, 14.0f);
        }

        mButtonReject = new FUIButton("RejectButton");
        mButtonReject.SetBackground("SpindleButtonRed.png");
        mButtonReject.NonFocusBackgroundSprite = "SpindleButtonRed.png";
        mButtonReject.AddHandleRelease(HandleButtonReject);
        {
            string Key = FLoc.GetString("Guild.Application.ButtonReject", true);
            string Value = (string.IsNullOrEmpty(Key)) ? "Guild.Application.ButtonReject" : Key;
            mButtonReject.SetText(Value, "DefaultStyleLight", 36.0f, 14.0f);
        }
    }

    public override void LayoutPage()
    {
        base.LayoutPage();

        Vector2 buttonSize = new Vector2(224.0f, 96.0f);
        Vector2 titleSize = new Vector2(mSize.x, FUITitleBar.cDefaultHeight);
        Vector2 emblemSize = new Vector2(64.0f, 64.0f);
        Vector2 emblemOffsetHint = new Vector2(-30.0f, -32.0f);
        // Only the height of 128 is used below, to size the details area; the width would be 704
        // for the default 800-wide dialog.
        Vector2 messageSize = new Vector2(titleSize.x - 96.0f, 128.0f);
        float offs = -32.0f;

        mDialog.DockInside(this, InnerDock.Center, mSize);

        mBackground.DockInside(mDialog, InnerDock.Top, mSize);
        // The background collider covers the whole screen, centred on the dialog.
        mBackgroundCollider.DockInside(mDialog, InnerDock.Center, Futile.Screen.Size);
        mCollider.DockInside(mDialog, InnerDock.Top, mSize);

        mTitleBar.Layout(titleSize);
        mTitleBar.DockInside(mDialog, InnerDock.Top, titleSize, 0.0f, -mTitleBar.ExteriorMargin);

        // The emblem sits below the title bar's bottom-left corner, pulled 30 units left and 32
        // units down by the hint offset.
        mGuildEmblem.DockOutside(mTitleBar, OuterDock.BottomLeft, emblemSize, emblemOffsetHint);

        // The guild title runs from 16 units right of the emblem to 64 units inside the
        // background's right edge, and spans vertically from just under the title bar to the
        // emblem's bottom.
        mGuildTitle.DockCustom(mGuildEmblem, HorizSide.Right, 16.0f, mBackground, HorizSide.Right, -cMargin.x, mTitleBar, VertSide.Bottom, -8.0f, mGuildEmblem, VertSide.Bottom);
        // The details area shares the title's horizontal span from the emblem's left edge, and
        // runs from 32 units below the title to 160 units below it (-128 - 32).
        mGuildDetails.DockCustom(mGuildEmblem, HorizSide.Left, 0.0f, mGuildTitle, HorizSide.Right, 0.0f, mGuildTitle, VertSide.Bottom, offs, mGuildTitle, VertSide.Bottom, -messageSize.y + offs);

        mButtonCancel.DockOutside(mGuildDetails, OuterDock.Bottom, buttonSize, 0, offs);
        // Cancel and Accept share one spot under the details, since UpdateButtons never parents
        // both; Reject is placed 8 units to the left of Accept.
        mButtonAccept.DockOutside(mGuildDetails, OuterDock.Bottom, buttonSize, 0, offs);
        mButtonReject.DockOutside(mButtonAccept, OuterDock.Left, buttonSize, -8.0f, 0.0f);

        // Layout positions all three buttons, then UpdateButtons decides which of them are
        // actually in the tree.
        UpdateButtons();
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        LayoutPage();

        TransitionIn(mDialog);
    }

    public void SetData(GuildApplication guildApplication)
    {
        mGuildApplication = guildApplication;

        // With a null application the labels and buttons keep whatever they showed before.
        if (guildApplication == null)
            return;


        mGuildTitle.Text = mGuildApplication.GuildName;

        // Someone who owns a guild sees the applicant's name, while someone without a guild sees
        // the guild they applied to.
        if (FApp.GuildManager.CurrentState == GuildManagerState.HasGuild && mGuildApplication != null)
        {
            mGuildDetails.Text = FLoc.Format("Guild.Application.Details.HasGuild", mGuildApplication.PlayerName);
        }
        else if (FApp.GuildManager.CurrentState == GuildManagerState.NoGuild && mGuildApplication != null)
        {
            mGuildDetails.Text = FLoc.Format("Guild.Application.Details.NoGuild", mGuildApplication.GuildName);
        }
        else
        {
            mGuildDetails.Text = string.Empty;
        }

        UpdateButtons();
    }

    protected void HandleButtonCancel(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        if (mGuildApplication != null)
            FApp.GuildManager.SendCancelGuildApplication(mGuildApplication.ApplicationID);

        CloseDialog();
    }

    protected void HandleButtonAccept(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        if (mGuildApplication != null)
            FApp.GuildManager.SendAcceptGuildApplication(mGuildApplication.ApplicationID);

        CloseDialog();
    }

    protected void HandleButtonReject(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        if (mGuildApplication != null)
            FApp.GuildManager.SendRejectGuildApplication(mGuildApplication.ApplicationID);

        CloseDialog();
    }

    /// <summary>
    /// Reads GuildManager state directly, so the buttons shown follow that state at the time of the
    /// call rather than at the time SetData ran.
    /// </summary>
    protected void UpdateButtons()
    {
        if (FApp.GuildManager.CurrentState == GuildManagerState.HasGuild)
        {
            mButtonCancel.Unparent();

            if (mGuildApplication != null)
            {
                mButtonAccept.SetParent(mBackground);
                mButtonReject.SetParent(mBackground);
            }
            else
            {
                mButtonAccept.Unparent();
            }

        }
        else if (FApp.GuildManager.CurrentState == GuildManagerState.NoGuild)
        {
            // Cancel only makes sense for an existing application, so it appears only when one is
            // set.
            if (mGuildApplication != null)
                mButtonCancel.SetParent(mBackground);

            mButtonAccept.Unparent();
            mButtonReject.Unparent();
        }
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
}
