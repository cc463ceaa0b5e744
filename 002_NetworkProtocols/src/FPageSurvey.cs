/*
 * Shows a modal dialog where the player gives a level two ratings, each picked from a row of five
 * star toggle buttons. The constructor builds the widgets and both button groups. LayoutPage docks
 * them top to bottom and clears every star, so each time the page is added to the stage both
 * ratings start at zero and the okay button is disabled. Tapping a star runs ToggleAndReturnIndex,
 * which fills that star and all stars before it and returns its index; the handler stores the
 * index plus one. CheckEnableOkayButton turns the okay button on once both ratings are nonzero,
 * and both okay and Escape scale the dialog out.
 */
using UnityEngine;

public class FPageSurvey : FUIPage
{
	protected FUICollider mBackground;
	protected FNode mDialog;
	protected FUITitleBar mTitleBar;
	protected FLabel mInstructionsLabel;
	protected FLabel mFunLabel;
	protected FLabel mDifficultyLabel;
	protected FSlicedSprite mDialogBackground;
	protected FUIButton mOkayButton;
	protected FUIToggleButton[] mFunButtons;
	protected FUIToggleButton[] mDifficultyButtons;
	protected FNodeStack mFunStack;
	protected FNodeStack mDifficultyStack;
	/// <summary>
	/// Rating from 1 to 5, stored as the chosen star's index plus one; 0 means no star is chosen,
	/// because ToggleAndReturnIndex returns -1 when nothing matches.
	/// </summary>
	protected int mFunRating;
	protected int mDifficultyRating;

	public FPageSurvey(string name) : base(name)
	{
		TransitionStyle = TransitionStyles.Scale;
		Modal = true;
		SepiaUnder = true;

		mBackground = new FUICollider("Debug", false);
		mBackground.SetParent(this);

		mDialog = new FNode("DialogOptionsDebug");
		mDialog.SetParent(this);

		mDialogBackground = new FSlicedSprite("DialogBackground004.png", -1f);
		mDialogBackground.ExpandToFill(mDialog);
		mDialogBackground.SetParent(mDialog);

		mTitleBar = new FUITitleBar(Name + ".TitleBar");
		mTitleBar.SetTitle(FLoc.GetString("Survey.Title"));
		mTitleBar.SetParent(mDialog);

		mInstructionsLabel = new FLabel("DefaultStyleLight", "Please rate the level you just played.", 36, true);
		mInstructionsLabel.Color = FColorNames.Get("UIBody");
		mInstructionsLabel.SetParent(mDialog);
		
		mFunLabel = new FLabel("DefaultStyleLightStroke", "Fun", 36, true);
		mFunLabel.Color = FColorNames.Get("UIBody");
		mFunLabel.SetParent(mDialog);

		mDifficultyLabel = new FLabel("DefaultStyleLight", "Difficulty", 36, true);
		mDifficultyLabel.Color = FColorNames.Get("UIBody");
		mDifficultyLabel.SetParent(mDialog);

		mFunStack = new FNodeStack("LeftStack", FNodeStack.Modes.Horizontal, 16);
		mFunStack.SetParent(mDialog);
		
		mDifficultyStack  = new FNodeStack("RightStack", FNodeStack.Modes.Horizontal, 16);
		mDifficultyStack.SetParent(mDialog);

		mOkayButton = FUI.Buttons.AllocateStandardButton2("Submit", HandleOkayButton);
		mOkayButton.AddHandleRelease(HandleOkayButton);
		mOkayButton.SetParent(mDialog);

		// Each group gets five stars named from the prefix and index, such as FunButton_0 to
		// FunButton_4, and its handler finds the released button's position within that group.
		mFunButtons = GetToggleList("FunButton", 5, HandleFunButton);
		mDifficultyButtons = GetToggleList("DifficultyButton", 5, HandleDifficultyButton);			
	}

	public override void LayoutPage()
	{
		base.LayoutPage();

		mBackground.SetSize(Futile.Screen.Size);
		mBackground.DockInside(this, InnerDock.Center, Futile.Screen.Size);
		
		mDialog.DockInside(this, InnerDock.Center, 768, 768);

		Vector2 titleSize = new Vector2(768, FUITitleBar.cDefaultHeight);
		
		mTitleBar.Layout(titleSize);
		mTitleBar.DockInside(mDialog, InnerDock.Top, titleSize, new Vector2(0, -mTitleBar.ExteriorMargin));
		
		mInstructionsLabel.DockOutside(mTitleBar, OuterDock.Bottom, 700, 72, 0, -8);
		
		mFunLabel.DockOutside(mInstructionsLabel, OuterDock.Bottom, 700, 80, 0, -8);
		
		mFunStack.DockOutside(mFunLabel, OuterDock.Bottom, 760, 96, 0, 0);
		
		for (int i = 0; i < mFunButtons.Length; i++) {
			mFunStack.StackChild(mFunButtons[i], new Vector2(96, 96));
		}
		
		// Passing null matches no button, so every star is unchecked and its actions are cleared;
		// the call returns -1 and the rating becomes 0.
		mFunRating = ToggleAndReturnIndex(null, mFunButtons) + 1;
		
		mDifficultyLabel.DockOutside(mFunStack, OuterDock.Bottom, 700, 80, 0, -16);
		
		mDifficultyStack.DockOutside(mDifficultyLabel, OuterDock.Bottom, 760, 96, 0, 0);
		
		for (int i = 0; i < mDifficultyButtons.Length; i++) {
			mDifficultyStack.StackChild(mDifficultyButtons[i], new Vector2(96, 96));
		}
		
		mDifficultyRating = ToggleAndReturnIndex(null, mDifficultyButtons) + 1;
		
		mOkayButton.DockInside(mDialog, InnerDock.Bottom, 300, 96, 0, 40);
		// Starts disabled because both ratings were just cleared; only CheckEnableOkayButton turns
		// it back on.
		mOkayButton.Enable(false, false);
		MarkDirtyRecursive ();
	}
	
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();

		LayoutPage();
		
		TransitionIn(mDialog);
		
		MarkDirtyRecursive();
	}

	public override bool HandleInput()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			FApp.SoundManager.PlaySoundSet("UIButtonClose");
			
			TransitionOut(mDialog);
			
			return true;
		}

		return false;
	}

	protected void HandleOkayButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");

		TransitionOut(mDialog);
	}

	protected void HandleFunButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");

		mFunRating = ToggleAndReturnIndex(button, mFunButtons) + 1;

		CheckEnableOkayButton();
	}

	protected void HandleDifficultyButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		mDifficultyRating = ToggleAndReturnIndex(button, mDifficultyButtons) + 1;

		CheckEnableOkayButton();
	}
	
	protected int ToggleAndReturnIndex(FUIButton button, FUIToggleButton[] group)
	{
		int res = -1;
		// Walks from the last star down so that once the pressed star is found, it and every lower
		// star are checked. For example, pressing index 3 of five leaves index 4 unchecked and
		// checks 3, 2, 1 and 0 with delays of 0, 0.02, 0.04 and 0.06 seconds, so the pop ripples
		// toward the first star. RemoveAllActions first stops any earlier animation on each star.
		for (int i = group.Length - 1; i > -1; i--) {
			FUIToggleButton curButton = group[i];
			curButton.RemoveAllActions();
			if (curButton == button) {
				res = i;
			}
			if (res > -1) {
				FEntityActionSequence ani = new FEntityActionSequence(new FEntityAction[] {
					new FEntityActionDelay(0.02f * (res - i), false),
					new FEntityActionSpawn(new FEntityAction[] {
						new FEntityActionTweenPropertyToFloat(0.1f, "Scale", 1.2f, GoEaseType.QuadIn),
					}),
					new FEntityActionSpawn(new FEntityAction[] {
						new FEntityActionTweenPropertyToFloat(0.2f, "Scale", 1f, GoEaseType.Linear),
					}),
				});
				curButton.AddAction(ani);
				curButton.Checked = true;
			} else {
				curButton.Checked = false;
			}
		}
		return res;
	}

	protected void CheckEnableOkayButton()
	{
		// Returning early when the button is already enabled makes the pop animation play only the
		// first time both ratings are set; later rating changes leave the button as it is.
		if ((mFunRating == 0) || (mDifficultyRating == 0) || mOkayButton.Enabled) return;
		
		mOkayButton.Enable(true, false);
		FEntityActionSequence ani = new FEntityActionSequence(new FEntityAction[] {		
			new FEntityActionSpawn(new FEntityAction[] {
				new FEntityActionTweenPropertyToFloat(0.2f, "Scale", 1.2f, GoEaseType.QuadOut),
			}),
			new FEntityActionSpawn(new FEntityAction[] {
				new FEntityActionTweenPropertyToFloat(0.2f, "Scale", 1f, GoEaseType.Linear),
			}),
		});
		mOkayButton.AddAction(ani);
	}
	/// <summary>
	/// Buttons are parented to the dialog here, and LayoutPage then places each one in its stack at
	/// 96 by 96.
	/// </summary>
	protected FUIToggleButton[] GetToggleList(string name, int number, System.Action<FUIButton, FTouch> callback)
	{
		FUIToggleButton[] res = new FUIToggleButton[number];
		for (int i = 0; i < res.Length; i++) {
			FUIToggleButton button = new FUIToggleButton(name + "_" + i);
			button.SetBackground("IconStarEmpty.64.png");
			button.SetForeground("IconStar.64.png");
			button.Checked = false;
			button.AddHandleRelease(callback);
			button.SetParent(mDialog);
			res[i] = button;
		}
		return res;
	}
}
