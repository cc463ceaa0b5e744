/*
 * Shows a modal dialog with the player's current level, their progress toward the next level and
 * the reward for that level, capped at a final reward level. Finish must be called after
 * construction. It first runs UpdateContent, which fills the labels, the reward image and its
 * ratio from FApp.PlayerMeta and the proto level data. Layout then docks every node, reading that
 * ratio and the max-level state. The dialog closes with a transition on the OK button, the title
 * bar's close button, a released tap on the screen collider, Escape or Return.
 */
using TangoMeta;
using UnityEngine;

public class FPagePlayerLevelDialog : FUIPage
{
	protected Vector2      mSize = new Vector2( 1536, 800 );
	protected FUICollider  mCollider;
	protected FUICollider  mDialogCollider;
	protected FNode        mDialog;
	protected FSlicedSprite mDialogBackground;
	protected FUITitleBar  mTitleBar;
	protected FNode        mLevelNode;
	protected FGameObjectNode mLevelHighlightFX;
	protected FSprite      mLevelSprite;
	protected FLabel       mLevelNodeTitle;
	protected FLabel       mLevelNodeBody;
	protected FLabel       mLevelProgressTitle;
	protected FLabel       mLevelProgressText;
	protected FUIProgressBar mLevelProgress;
	protected FNode        mRewardNode;
	protected FSlicedSprite mRewardBackground;
	protected FSprite      mRewardSprite;
	/// <summary>
	/// This is the reward image's width divided by its height, and Layout uses it to fit the sprite
	/// inside a 256-unit square.
	/// </summary>
	protected float        mRewardImageRatio = 1f; // Width:Height
	protected FLabel       mRewardTitle;
	protected FLabel       mRewardText;
	protected FUIButton    mOkButton;
	protected bool         mFinalized;

	/// <summary>
	/// The reward level is capped here: the dialog shows the reward for the next level, but never
	/// for a level above this one.
	/// </summary>
	protected int          mRewardLevelThreshold = 7;

	public FPagePlayerLevelDialog(string name) : base(name)
	{
		Modal               = true;
		SepiaUnder          = true;
		TransitionStyle     = TransitionStyles.Scale;

		mCollider = new FUICollider(Name + ".Collider", false);
		mCollider.SetParent(this);
		// Releasing a touch on the full-screen collider closes the dialog.
		mCollider.AddSignalRelease(HandleScreenColliderTouchRelease);

		mDialogCollider = new FUICollider(Name + ".DialogCollider", false);
		// This collider covers only the dialog area, and unlike the full-screen collider it has no
		// release handler.
		mDialogCollider.SetParent(this);

		mDialog = new FNode(Name + ".Dialog");
		mDialog.SetParent(this);
		
		mDialogBackground = new FSlicedSprite(Name + ".Background", "DialogBackground004.png");
		mDialogBackground.SetParent(mDialog);

		mTitleBar = new FUITitleBar(Name + ".TitleBar");
		mTitleBar.SetTitle(FLoc.GetString("PageBlade.PlayerLevel.Dialog.Title"));
		mTitleBar.SetQuestionButton(HandleQuestionButton);
		mTitleBar.SetCloseButton(CloseDialog);
		mTitleBar.SetParent(mDialog);

		mLevelNode = new FNode(Name + ".LevelNode");
		mLevelNode.SetParent(mDialog);

		mLevelHighlightFX = new FGameObjectNode("Prefabs/UI/FXButtonLoop");
		mLevelHighlightFX.SetParent(mLevelNode);

		mLevelSprite = new FSprite("IconStar.256.png");
		mLevelSprite.SetParent(mLevelNode);

		mLevelNodeTitle = new FLabel("DefaultStyle", FLoc.GetString("PageBlade.PlayerLevel.Dialog.LevelIconLabel"), 72f, true);
		mLevelNodeTitle.SetParent(mLevelNode);

		mLevelNodeBody = new FLabel("DefaultStyleStroke", string.Empty, 96f, true);
		mLevelNodeBody.SetParent(mLevelNode);

		mLevelProgressTitle = new FLabel("DefaultStyle", FLoc.GetString("PageBlade.PlayerLevel.Dialog.XPBarLabel"), 36f, true);
		mLevelProgressTitle.SetParent(mLevelNode);

		mLevelProgress = new FUIProgressBar("ProgressBar", "ProgressBack2.png", "Progress2.png", "Progress2.png");
		mLevelProgress.SetBackgroundColor(FColorNames.Get("UIXP"));
		mLevelProgress.DefaultForegroundColor = FColorNames.Get("UIXP");
		mLevelProgress.SetParent(mLevelNode);

		mLevelProgressText = new FLabel("DefaultStyleStroke", string.Empty, 36f, true);
		mLevelProgressText.SetParent(mLevelNode);

		mRewardNode = new FNode(Name + ".RewardNode");
		mRewardNode.SetParent(mDialog);

		mRewardBackground = new FSlicedSprite(Name + "RewardNode.Background", "FrameMedium03.png");
		mRewardBackground.SetParent(mRewardNode);

		mRewardSprite = new FSprite(Name + "RewardNode.Sprite", "WhiteSquare.png");
		mRewardSprite.SetParent(mRewardNode);

		mRewardTitle = new FLabel("DefaultStyle", string.Empty, 48f, true);
		mRewardTitle.SetParent(mRewardNode);

		mRewardText = new FLabel("DefaultStyle", string.Empty, 36f, true);
		mRewardText.SetParent(mRewardNode);

		mOkButton = FUI.Buttons.AllocateStandardButton2("OkButton", HandleOkButton);
		mOkButton.SetBackground("SpindleButtonGreen.png");
		mOkButton.SetParent(mDialog);
	}

	public Vector2 Size
	{
		get { return mSize; }
	}

	public void Layout()
	{
		Vector2 titleBarSize = new Vector2(mSize.x, FUITitleBar.cDefaultHeight);

		// With the 1536x800 dialog, the level node is 736x736 and the reward node is 736x400.
		Vector2 levelNodeSize = new Vector2(736f, mSize.y - 64f);
		Vector2 rewardNodeSize = new Vector2(736f, mSize.y * 0.5f);

		mCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size);
		mDialogCollider.DockInside(this, InnerDock.Center, mSize);

		mDialog.DockInside(this, InnerDock.Center, mSize);
		mDialogBackground.DockInside(this, InnerDock.Center, mSize);

		mTitleBar.Layout(titleBarSize);
		mTitleBar.DockInside(mDialog, InnerDock.Top, titleBarSize, 0f, -mTitleBar.ExteriorMargin);

		mLevelNode.DockInside(mDialog, InnerDock.Left, levelNodeSize, 32f, 0f);
		mLevelSprite.DockInside(mLevelNode, InnerDock.Center, 448f, 448f, 0, -32f);
		mLevelHighlightFX.DockInside(mLevelSprite, InnerDock.Center, 1f, 3f);
		mLevelNodeTitle.DockInside(mLevelSprite, InnerDock.Top, 448f, 128f, 0f, 80f);
		mLevelNodeBody.DockInside(mLevelSprite, InnerDock.Center, 448f, 448f);
		mLevelProgressTitle.DockInside(mLevelSprite, InnerDock.Bottom, 448f, 64f, 0f, -16f);
		mLevelProgress.DockOutside(mLevelProgressTitle, OuterDock.Bottom, 384f, 80f, 0f, 8f);
		mLevelProgressText.DockInside(mLevelProgress, InnerDock.Center, 448f, 80f);

		mRewardNode.DockInside(mDialog, InnerDock.Right, rewardNodeSize, -80f, 0f);
		mRewardBackground.DockInside(mRewardNode, InnerDock.Center, rewardNodeSize);
		mRewardTitle.DockInside(mRewardNode, InnerDock.Top, rewardNodeSize.x, 64f);
		// The sprite is fitted inside 256x256 by its aspect ratio: a ratio of 0.5 gives 128x256,
		// and a ratio of 2 gives 256x128.
		if (mRewardImageRatio < 1.0f)
		{
			mRewardSprite.DockInside(mRewardNode, InnerDock.Center, 256f * mRewardImageRatio, 256f);
		}
		else
		{
			mRewardSprite.DockInside(mRewardNode, InnerDock.Center, 256f, 256f / mRewardImageRatio);
		}
		mRewardText.DockOutside(mRewardSprite, OuterDock.Bottom, rewardNodeSize.x, 64f);

		mOkButton.DockOutside(mRewardNode, OuterDock.Bottom, new Vector2(256f, 96f), 0f, -32f);

		// At max level, UpdateContent has already unparented the sprite and the text, so the title
		// alone fills the centre of the reward node.
		if (FApp.PlayerMeta.IsAtMaxPlayerLevel())
		{
			mRewardTitle.ClipAndWrap(true);
			mRewardTitle.DockInside(mRewardNode, InnerDock.Center, 672f, rewardNodeSize.y);
		}
		else if (FApp.PlayerMeta.PlayerLevel + 1 >= mRewardLevelThreshold)
		{
			// When the next level reaches the threshold (player level 6 or higher with a threshold
			// of 7), the title moves to the left and the sprite to the right, replacing the
			// placement made above.
			mRewardTitle.ClipAndWrap(true);
			mRewardTitle.DockInside(mRewardNode, InnerDock.Left, 416f, rewardNodeSize.y, 32f, 0);
			mRewardSprite.DockInside(mRewardNode, InnerDock.Right, 256f, 256f / mRewardImageRatio, -32f, 0);
		}
	}

	public void Finish()
	{
		// Content is updated before layout because Layout reads mRewardImageRatio and the
		// max-level state.
		UpdateContent();
		Layout();
		MarkDirtyRecursive();
		mFinalized = true;
	}

	protected void UpdateContent()
	{
		// With no player meta, the labels and the reward image are left unset.
		if (FApp.PlayerMeta == null)
		{
			return;
		}

		mLevelNodeBody.Text = FApp.PlayerMeta.PlayerLevel.ToString();
		mLevelProgressText.Text = FLoc.Format("Generic.ProgressXOfY", 
			FApp.PlayerMeta.NextLevelXp, 
			FApp.PlayerMeta.GetNextLevelXpCost());
		// The float cast keeps the division fractional: 150 of 600 XP sets the bar to 0.25.
		mLevelProgress.SetPercentage((float)FApp.PlayerMeta.NextLevelXp / FApp.PlayerMeta.GetNextLevelXpCost());

		// This is the next level, capped at the threshold: player level 3 gives 4, while level 6
		// or level 12 gives 7.
		int rewardLevel = (FApp.PlayerMeta.PlayerLevel + 1) > mRewardLevelThreshold ?
			mRewardLevelThreshold : (FApp.PlayerMeta.PlayerLevel + 1);

		FMetaProtoPlayerLevel protoLevel = FMetaProtoPlayerLevelManager.GetProtoPlayerLevel(rewardLevel);
		// Without proto data for this level, the reward parts keep their previous content, and the
		// max-level handling below is skipped as well.
		if (protoLevel == null)
		{
			return;
		}

		mRewardTitle.Text = rewardLevel >= mRewardLevelThreshold ?
		 	FLoc.GetString("PageBlade.PlayerLevel.Dialog.RewardsLevel.Max") :
		 	FLoc.Format("PageBlade.PlayerLevel.Dialog.RewardsLabel", rewardLevel);

		// An empty RewardImage falls back to the white square.
		mRewardSprite.SetSprite(protoLevel.RewardImage == string.Empty ? "WhiteSquare.png" : protoLevel.RewardImage);
		mRewardImageRatio = protoLevel.RewardImageRatio;
		
		// Below the threshold, the key ends in the single-digit level, so reward level 4 reads
		// RewardsLevel04.
		mRewardText.Text = rewardLevel >= mRewardLevelThreshold ? 
			string.Empty :
			FLoc.GetString("PageBlade.PlayerLevel.Dialog.RewardsLevel0" + rewardLevel);

		if (FApp.PlayerMeta.IsAtMaxPlayerLevel())
		{
			// The progress parts and the reward image and text are taken off the tree, leaving the
			// level icon and the title.
			mLevelProgressTitle.Unparent();
			mLevelProgressText.Unparent();
			mLevelProgress.Unparent();

			mRewardSprite.Unparent();
			mRewardText.Unparent();

			mRewardTitle.Text = FLoc.GetString("PageBlade.PlayerLevel.Dialog.LevelMax");
		}
	}

	//--Handle Input--------------------------

	public override bool HandleInput()
	{
		// Cancel / Escape button
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			FApp.SoundManager.PlaySoundSet("UIButton");
			CloseDialog();
			return true;
		}

		// Start / Enter button
		if (Input.GetKeyDown(KeyCode.Return))
		{
			FApp.SoundManager.PlaySoundSet("UIButton");
			CloseDialog();
			return true;
		}

		return false;
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		TransitionIn(mDialog);
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
	}

	//--Callbacks-----------------------------

	protected void HandleQuestionButton()
	{
		// This opens a separate OK dialog with help text, and the level dialog itself stays open.
		FApp.HUD.OpenOkDialog(
			FLoc.GetString("PageBlade.PlayerLevel.Help.Title"),
			FLoc.GetString("PageBlade.PlayerLevel.Help.Details")
			);
	}

	protected void HandleOkButton(FUIButton arg1, FTouch arg2)
	{
		CloseDialog();
	}
	
	protected void HandleScreenColliderTouchRelease(FUICollider collider, FTouch touch)
	{
		CloseDialog();
	}

	protected void CloseDialog()
	{
		FApp.SoundManager.PlaySoundSet("UIButtonClose");
		// Every close path ends here, so each one plays the close sound; Escape and Return also
		// play the button sound first.
		TransitionOut(mDialog);
	}

}
