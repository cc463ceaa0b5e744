/* FPageAddFriends.cs
 *
 * Implements a modal dialog to let the player find friends via a Facebook invite.
 */
using System.Text;

using UnityEngine;



/// <summary>
/// Implements the "ADD A FRIEND" modal dialog.
/// </summary>
public class FPageAddFriends : FUIPage {
	const int cDetailFontSize = 48; // point size
	const int cDetailTextWidth = 450;


	#region Fields and Properties

	protected FUICollider mBackgroundCollider;
	protected FUICollider mCollider;

	protected FNode mDialog;
	protected FSlicedSprite mBackground;

	protected FUITitleBar mTitleBar;

	/// <summary>
	/// Copied into mSize by the constructor. All layout reads mSize, not this constant.
	/// </summary>
	readonly private Vector2 cDefaultSize = new Vector2(1000, 400);
	/// <summary>
	/// Only the y value (32) is used. It is the vertical offset for the detail label, the invite
	/// button and the add-friend button.
	/// </summary>
	readonly private Vector2 cMargin = new Vector2(64, 32);

	readonly private Vector2 cDefaultButtonSize = new Vector2(224, 96);
	readonly private Vector2 cFacebookIconSize = new Vector2(32, 64);

	protected FLabel mFacebookInviteDetailsLabel;
	protected FUIButton mFacebookInviteButton;
	protected FSprite mFacebookInviteButtonFacebookIcon;
	protected FUIButton mAddFriendButton;

	protected Vector2 mSize = Vector2.zero;

	#endregion

	/// <summary>
	/// Two colliders are created. The background collider's press closes the dialog. The dialog
	/// collider is later docked over the dialog's own rectangle.
	/// </summary>
	public FPageAddFriends() : base("PageAddFriends") {
		mSize = cDefaultSize;

		mBackgroundCollider = new FUICollider(Name + ".BackgroundCollider", false);
		mBackgroundCollider.SetParent(this);
		mBackgroundCollider.AddSignalPress(HandleBackgroundCollider);

		mCollider = new FUICollider(Name + ".DialogCollider", false);
		mCollider.SetParent(this);
		
		mDialog = new FNode("AddFriendsDialog");
		mDialog.SetParent(this);
		mDialog.SepiaUnder = true;

		mBackground = new FSlicedSprite(Name + ".Background", "DialogBackground004.png");
		mBackground.SetParent(mDialog);

		mTitleBar = new FUITitleBar(Name + ".TitleBar");
		mTitleBar.SetTitle(FLoc.GetString("Friends.AddFriends.Title"));
		mTitleBar.SetCloseButton(CloseDialog, true);
		mTitleBar.SetParent(mDialog);

		// Facebook invite section
		mFacebookInviteDetailsLabel = new FLabel(Name + ".FacebookInviteDetailsLabel", "DefaultStyle", FLoc.GetString("Friends.FacebookInvite.Detail"), cDetailFontSize);
		mFacebookInviteDetailsLabel.SetParent(mDialog);
		mFacebookInviteDetailsLabel.Color = FColorNames.Get("UIBody");

		mFacebookInviteButton = FUI.Buttons.AllocateStandardButton2("Friends.FacebookInviteButton", HandleFacebookAppInviteButton);
		// The 224x96 button gets a 160x64 text area shifted 16 across. The Facebook icon is docked
		// at the button's left edge, 25 in.
		mFacebookInviteButton.SetTextExtents(new Vector2(cDefaultButtonSize.x - 64, cDefaultButtonSize.y - 32), new Vector2(16, 0));
		mFacebookInviteButton.SetParent(mDialog);
		
		mFacebookInviteButtonFacebookIcon = new FSprite(Name + ".FacebookButtonIcon", "FacebookButtonIcon.png");
		// The icon is parented to the button, so it is positioned relative to the button and moves
		// with it.
		mFacebookInviteButtonFacebookIcon.SetParent(mFacebookInviteButton);

		mAddFriendButton = FUI.Buttons.AllocateStandardButton2("Friends.FriendRequestCreate.Title", HandleAddFriendButton);
		mAddFriendButton.SetParent(mDialog);
	}


	public override void LayoutPage() {
		base.LayoutPage();
		
		Vector2 titleSize = new Vector2(mSize.x, FUITitleBar.cDefaultHeight);

		// The background is docked at the top of the dialog at the same size, so it covers the
		// whole dialog.
		mDialog.DockInside(this, InnerDock.Center, mSize);		
		mBackground.DockInside(mDialog, InnerDock.Top, mSize);

		// The background collider is screen-sized and centred on the dialog. The dialog collider
		// covers only the dialog area.
		mBackgroundCollider.DockInside(mDialog, InnerDock.Center, Futile.Screen.Size);
		mCollider.DockInside(mDialog, InnerDock.Top, mSize);

		mTitleBar.Layout(titleSize);
		mTitleBar.DockInside(mBackground, InnerDock.Top, titleSize, 0f, mTitleBar.ExteriorMargin);

		// The 450x50 box is placed 96 in from the left and 32 down. The invite button mirrors it
		// on the right, 64 in.
		mFacebookInviteDetailsLabel.DockInside(mBackground, InnerDock.Left, new Vector2(450f, 50f), 96f, -cMargin.y);
		mFacebookInviteButton.DockInside(mBackground, InnerDock.Right, cDefaultButtonSize, -64f, -cMargin.y);
		mFacebookInviteButtonFacebookIcon.DockInside(mFacebookInviteButton, InnerDock.Left, cFacebookIconSize, 25f, 0f);
		// The add-friend button is raised 32 from the bottom edge.
		mAddFriendButton.DockInside(mBackground, InnerDock.Bottom, cDefaultButtonSize, 0f, cMargin.y);
	}


	public override void HandleAddedToStage() {
		base.HandleAddedToStage();
		// Layout is redone on every addition to the stage, before the transition starts.
		LayoutPage();
		TransitionIn(mDialog);
	}


	private void CloseDialog() {
		// Always play the close sound to acknowledge the touch
		FApp.SoundManager.PlaySoundSet("UIButtonClose");
		TransitionOut(mDialog);
	}
	
	/// <summary>
	/// A press on the background collider closes the dialog.
	/// </summary>
	private void HandleBackgroundCollider(FUICollider collider, FTouch touch) {
		CloseDialog();
	}

	/// <summary>
	/// The dialog closes right after the request dialog is opened, whatever the invite's outcome.
	/// </summary>
	private void HandleFacebookAppInviteButton(FUIButton button, FTouch touch) {
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.SocialManager.ShowAppRequestDialog();
		CloseDialog();
	}

	private void HandleAddFriendButton(FUIButton button, FTouch touch) {
		FApp.SoundManager.PlaySoundSet("UIButton");
		// The friend-request page is pushed before this dialog starts closing.
		FApp.HUD.PushPage(FApp.HUD.PageFriendRequestCreate, true);
		CloseDialog();
	}
}
