/*
 * Modal bug-report dialog with a name field, a details field and a submit button, sized in
 * LayoutPage each time the page is added to the stage. Keyboard focus is one node at a time,
 * registered with Futile through SetFocus; HandleUpdate gives the first focus once the opening
 * transition ends and enables Submit only while both fields have text. HandleInput moves focus
 * with Tab, submits or saves the name with Return and reverts the focused field with Escape.
 * Submitting stores a changed name in player data before passing both texts to
 * FPluginRelay.ReportBug, and every close path goes through CloseDialog.
 */
using System.Collections.Generic;
using UnityEngine;

public class FPageBugReport : FUIPage
{
	public static readonly float cMargin = 24f;

	public static readonly float cNameNodeHeight = 72f;

	public static readonly float cSubmitButtonHeight = 96f;

	protected FUICollider mCollider;

	protected FNode mDialog;

	protected FSlicedSprite mBackground;

	protected FUITitleBar mTitleBar;

	protected FNodeStack mContents;

	protected FNode mNameNode;

	protected FLabel mNameLabel;

	protected FSlicedSprite mNameTextBackground;

	protected FTextEntry mNameTextEntry;

	protected FNode mDetailsNode;

	protected FLabel mDetailsLabel;

	protected FSlicedSprite mDetailsTextBackground;

	protected FTextEntry mDetailsTextEntry;

	protected FUIButton mSubmitButton;

	protected FNode mFocusNode;

	/// <summary>
	/// Tab order for HandleInput, and the only nodes HandleChildWantFocus will focus.
	/// </summary>
	protected List<FNode> mTabNodes = new List<FNode>();

	public FPageBugReport(string name) : base(name)
	{
		Modal = true;
		TransitionStyle = TransitionStyles.Scale;
		mCollider = new FUICollider(base.Name + ".Collider", false);
		mCollider.SetParent(this);
		mDialog = new FNode(base.Name + ".Dialog");
		mDialog.SetParent(this);
		mBackground = new FSlicedSprite(base.Name + ".Background", "DialogBackground004.png", -1f);
		mBackground.SetParent(mDialog);
		mTitleBar = new FUITitleBar(base.Name + ".TitleBar");
		mTitleBar.AllowBugButton = false;
		mTitleBar.SetTitle(FLoc.GetString("PageBugReport.TitleLabel", false));
		mTitleBar.SetCloseButton(CloseButtonPress, true);
		mTitleBar.SetParent(mDialog);
		mContents = new FNodeStack(base.Name + ".Contents", FNodeStack.Modes.Vertical, cMargin);
		mContents.SetParent(mDialog);
		mNameNode = new FNode(base.Name + ".NameNode");
		mNameLabel = new FLabel(base.Name + ".NameNode.NameLabel", "DefaultStyleLight", string.Empty, 36f, true, true, false);
		mNameLabel.SetParent(mNameNode);
		mNameLabel.Justify(FNode.Sides.Left, FNode.Sides.CenterY);
		mNameLabel.Text = FLoc.GetString("PageBugReport.NameLabel", false);
		mNameLabel.Color = FUI.Colors.UITitle;
		mNameTextBackground = new FSlicedSprite(base.Name + ".NameNode.NameTextBackground", "BlackSquare.png", -1f);
		mNameTextBackground.SetParent(mNameNode);
		mNameTextEntry = new FTextEntry(base.Name + ".NameNode.TextEntry", "DefaultStyleLight", 48f, HorizSide.Left, VertSide.Bottom, FPlayerData.cBugReportNameMaxLength, false, false);
		mNameTextEntry.SetParent(mNameNode);
		mNameTextEntry.AddHandleWantFocus(HandleChildWantFocus);
		mDetailsNode = new FNode(base.Name + ".DetailsNode");
		mDetailsLabel = new FLabel(base.Name + ".DetailsNode.DetailsLabel", "DefaultStyleLight", string.Empty, 36f, true, true, false);
		mDetailsLabel.Justify(FNode.Sides.Left, FNode.Sides.CenterY);
		mDetailsLabel.SetParent(mDetailsNode);
		mDetailsLabel.Text = FLoc.GetString("PageBugReport.DetailsLabel", false);
		mDetailsLabel.Color = FUI.Colors.UITitle;
		mDetailsTextBackground = new FSlicedSprite(base.Name + ".DetailsNode.DetailsTextBackground", "BlackSquare.png", -1f);
		mDetailsTextBackground.SetParent(mDetailsNode);
		mDetailsTextEntry = new FTextEntry(base.Name + ".DetailsNode.TextEntry", "DefaultStyleLight", 48f, HorizSide.Left, VertSide.Top, 512, true, false);
		mDetailsTextEntry.SetParent(mDetailsNode);
		mDetailsTextEntry.AddHandleWantFocus(HandleChildWantFocus);
		mSubmitButton = FUI.Buttons.AllocateStandardButton("PageBugReport.SubmitButton", HandleSubmitButton, true, FUI.Buttons.StandardButtonBackgroundColor.cGreen);
		mSubmitButton.SetParent(mDialog);
		mTabNodes.Add(mNameTextEntry);
		mTabNodes.Add(mDetailsTextEntry);
		mTabNodes.Add(mSubmitButton);
	}

	public override void LayoutPage()
	{
		base.LayoutPage();
		// The contents are 1200 − 4·24 = 1104 wide, and 800 − 24 − title bar height − 96 tall.
		Vector2 dialogSize = new Vector2(1200f, 800f);
		Vector2 titleBarSize = new Vector2(dialogSize.x, FUITitleBar.cDefaultHeight);
		mCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size, 0f, 0f);
		mDialog.DockInside(this, InnerDock.Center, dialogSize, 0f, 0f);
		mBackground.DockInside(mDialog, InnerDock.Center, dialogSize, 0f, 0f);
		mTitleBar.Layout(titleBarSize);
		mTitleBar.DockInside(mDialog, InnerDock.Top, mTitleBar.Size, 0f, 0f - mTitleBar.ExteriorMargin);
		Vector2 contentsSize = new Vector2(dialogSize.x - cMargin * 4f, dialogSize.y - cMargin - titleBarSize.y - cMargin * 4f);
		mContents.DockInside(mDialog, InnerDock.Bottom, contentsSize, new Vector2(0f, cMargin));
		// The stack is cleared first because LayoutPage runs again on every HandleAddedToStage and
		// restacks the same three children.
		mContents.ClearStack(false);
		Vector2 nameNodeSize = new Vector2(contentsSize.x, cNameNodeHeight);
		mContents.StackChild(mNameNode, nameNodeSize, default(Vector2));
		// The label takes 20% of the row (220.8 of 1104), and the text field fills the remaining
		// 883.2 on the right.
		Vector2 nameLabelSize = new Vector2(nameNodeSize.x * 0.2f, nameNodeSize.y);
		mNameLabel.DockInside(mNameNode, InnerDock.Left, nameLabelSize, Vector2.zero);
		Vector2 nameTextSize = new Vector2(nameNodeSize.x - nameLabelSize.x, nameNodeSize.y);
		mNameTextBackground.DockInside(mNameNode, InnerDock.Right, nameTextSize, Vector2.zero);
		mNameTextEntry.DockInside(mNameNode, InnerDock.Right, nameTextSize, Vector2.zero);
		// Subtracting the name row (72), the submit row (96) and the two 24 gaps between the three
		// stacked rows makes the details box fill the rest of the contents height.
		Vector2 detailsNodeSize = new Vector2(contentsSize.x, contentsSize.y - nameNodeSize.y - cMargin - cSubmitButtonHeight - cMargin);
		mContents.StackChild(mDetailsNode, detailsNodeSize, default(Vector2));
		Vector2 detailsLabelSize = new Vector2(detailsNodeSize.x, cNameNodeHeight);
		mDetailsLabel.DockInside(mDetailsNode, InnerDock.TopLeft, detailsLabelSize, Vector2.zero);
		Vector2 detailsTextSize = new Vector2(detailsNodeSize.x, detailsNodeSize.y - detailsLabelSize.y);
		mDetailsTextBackground.DockInside(mDetailsNode, InnerDock.Bottom, detailsTextSize, Vector2.zero);
		mDetailsTextEntry.DockInside(mDetailsNode, InnerDock.Bottom, detailsTextSize, Vector2.zero);
		Vector2 submitButtonSize = new Vector2(cSubmitButtonHeight * 3f, cSubmitButtonHeight);
		mContents.StackChild(mSubmitButton, submitButtonSize, default(Vector2));
		MarkDirtyRecursive();
	}

	public bool IsTextEntryOn()
	{
		return OnStage;
	}

	public override void TransitionOut()
	{
		TransitionOut(mDialog);
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		LayoutPage();
		TransitionIn(mDialog);
		// Clearing focus here lets HandleUpdate choose the starting field once TransitionIn
		// finishes.
		mFocusNode = null;
		if (mNameTextEntry != null && mDetailsTextEntry != null)
		{
			mNameTextEntry.SetText(FApp.PlayerData.BugReportName, false);
			mDetailsTextEntry.SetText(string.Empty, false);
		}
	}

	public override void HandleRemovedFromStage()
	{
		SetFocus(null);
		base.HandleRemovedFromStage();
	}

	protected override void HandleUpdate()
	{
		base.HandleUpdate();
		// Focus is given only when nothing holds it, so a field the user picked is never replaced.
		if (mFocusNode == null && !IsTransitioning)
		{
			SetInitialFocus();
		}
		if (mNameTextEntry != null && mDetailsTextEntry != null && mSubmitButton != null)
		{
			// Submit stays disabled until both fields have text; SubmitBug repeats this check for
			// the keyboard path.
			if (string.IsNullOrEmpty(mNameTextEntry.Text) || string.IsNullOrEmpty(mDetailsTextEntry.Text))
			{
				mSubmitButton.Disable(true, false);
			}
			else
			{
				mSubmitButton.Enable(true, false);
			}
		}
	}

	protected void CloseButtonPress()
	{
		CloseDialog();
	}

	protected void HandleSubmitButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		SubmitBug();
		CloseDialog();
	}

	protected void SetInitialFocus()
	{
		if (mNameTextEntry != null && mDetailsTextEntry != null)
		{
			// A saved name sends focus straight to the details field; with no saved name, focus
			// starts on the name field.
			if (string.IsNullOrEmpty(FApp.PlayerData.BugReportName))
			{
				SetFocus(mNameTextEntry);
			}
			else
			{
				SetFocus(mDetailsTextEntry);
			}
		}
	}

	/// <summary>
	/// The old node is removed from Futile's focus set before the new one is added, so this page
	/// registers at most one node, and passing null clears focus when the page leaves the stage.
	/// </summary>
	protected void SetFocus(FNode node)
	{
		if (mFocusNode != null)
		{
			Futile.Instance.RemoveFocusNode(mFocusNode);
		}
		mFocusNode = node;
		if (mFocusNode != null)
		{
			Futile.Instance.AddFocusNode(mFocusNode);
		}
	}

	protected int GetTabIndex(FNode node)
	{
		for (int i = 0; i < mTabNodes.Count; i++)
		{
			if (mTabNodes[i] == node)
			{
				return i;
			}
		}
		return -1;
	}

	public override bool HandleInput()
	{
		if (Input.GetKeyDown(KeyCode.Tab))
		{
			// With no focused node in the tab list, Tab only gives the starting focus.
			int tabIndex = GetTabIndex(mFocusNode);
			if (tabIndex < 0)
			{
				SetInitialFocus();
				return true;
			}
			int step = 1;
			// The search starts one past the current node and wraps. With three nodes and focus on
			// Submit (2), index 3 resets to 0, then 1 is checked, and the loop stops on reaching 2
			// again. If no other node can gain focus, Tab falls through unhandled.
			for (int index = tabIndex + step; index != tabIndex; index = (index + step + mTabNodes.Count) % mTabNodes.Count)
			{
				if (index >= mTabNodes.Count)
				{
					index = 0;
				}
				else if (index < 0)
				{
					index = mTabNodes.Count - 1;
				}
				if (mTabNodes[index].CanGainFocus())
				{
					SetFocus(mTabNodes[index]);
					return true;
				}
			}
		}
		if (Input.GetKeyDown(KeyCode.Return))
		{
			FApp.SoundManager.PlaySoundSet("UIButton");
			// On the name field, Return restores the saved name when the field is empty and
			// otherwise saves it; focus stays where it is.
			if (mFocusNode == mNameTextEntry)
			{
				if (string.IsNullOrEmpty(mNameTextEntry.Text))
				{
					mNameTextEntry.SetText(FApp.PlayerData.BugReportName, false);
					return true;
				}
				SaveBugReporterName();
			}
			else if (mFocusNode == mSubmitButton || mFocusNode == mDetailsTextEntry)
			{
				SubmitBug();
				CloseDialog();
			}
			// Return is always reported as handled, even when no field has focus.
			return true;
		}
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			FApp.SoundManager.PlaySoundSet("UIButton");
			// Escape discards edits only in the focused field before closing.
			if (mFocusNode == mNameTextEntry)
			{
				mNameTextEntry.SetText(FApp.PlayerData.BugReportName, false);
			}
			else if (mFocusNode == mDetailsTextEntry)
			{
				mDetailsTextEntry.SetText(string.Empty, false);
			}
			CloseDialog();
			return true;
		}
		return false;
	}

	public void HandleChildWantFocus(FNode childNode)
	{
		if (childNode == null)
		{
			return;
		}
		if (!mTabNodes.Contains(childNode))
		{
			return;
		}
		SetFocus(childNode);
	}

	protected void SaveBugReporterName()
	{
		if (mNameTextEntry == null)
		{
			return;
		}
		// Player data is written and saved only when the name differs from the stored one.
		if (!(mNameTextEntry.Text == FApp.PlayerData.BugReportName))
		{
			FApp.PlayerData.BugReportName = mNameTextEntry.Text;
			FApp.PlayerData.Save();
		}
	}

	/// <summary>
	/// Hides the dialog while it is on stage, so a screenshot shows the screen behind it;
	/// ScreenShotOff shows it again.
	/// </summary>
	public void ScreenShotOn()
	{
		if (base.OnStage)
		{
			mDialog.Visible = false;
		}
	}

	public void ScreenShotOff()
	{
		if (base.OnStage)
		{
			mDialog.Visible = true;
		}
	}

	protected void SubmitBug()
	{
		// Nothing is sent unless both fields have text, but callers still close the dialog
		// afterwards.
		if (mNameTextEntry != null && mDetailsTextEntry != null && !string.IsNullOrEmpty(mNameTextEntry.Text) && !string.IsNullOrEmpty(mDetailsTextEntry.Text))
		{
			SaveBugReporterName();
			FPluginRelay.ReportBug(mNameTextEntry.Text, mDetailsTextEntry.Text);
		}
	}

	protected void CloseDialog()
	{
		FApp.SoundManager.PlaySoundSet("UIButtonClose");
		TransitionOut(mDialog);
	}
}
