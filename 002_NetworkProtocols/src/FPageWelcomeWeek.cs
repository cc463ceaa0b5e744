/*
 * Shows a fixed-size 1600 by 900 dialog with a title bar, a close button and a horizontal row of
 * quest cards. SetUpData rebuilds the card list from the player's quests, keeping only welcome
 * week ones. It needs to run before the page is staged, because HandleAddedToStage lays out and
 * stacks whatever cards exist at that point. Escape and the close button both play a sound and
 * transition the dialog out.
 */
using System;
using System.Collections.Generic;
using TangoMeta;
using UnityEngine;

/// <summary>
/// The welcome week page: the player's welcome week quests (the ones the quest page leaves out), each
/// on a quest card that shows its progress and lets a finished one be claimed.
/// </summary>
public class FPageWelcomeWeek : FPageShell
{
	public static readonly Vector2 cSize = new Vector2(1600f, 900f);
	public static readonly Vector2 cQuestItemSize = new Vector2(396f, 600f);
	public const float cMargin = 32f;

	protected FSlicedSprite mBackground;
	protected FUITitleBar mTitleBar;
	protected FNodeStack mQuestStack;
	protected List<FQuestItem> mQuestItems = new List<FQuestItem>();

	public FPageWelcomeWeek(string name) : base(name)
	{
		mBackground = new FSlicedSprite(Name + ".Background", "DialogBackground004.png");
		mBackground.SetParent(mDialog);

		mTitleBar = new FUITitleBar(Name + ".TitleBar");
		mTitleBar.SetTitle(FLoc.GetString("WelcomeWeek.Title"));
		mTitleBar.SetCloseButton(CloseDialog, true);
		mTitleBar.SetParent(mDialog);

		mQuestStack = new FNodeStack(Name + ".QuestStack", FNodeStack.Modes.Horizontal, cMargin);
		mQuestStack.SetParent(mDialog);
	}

	public List<FQuestItem> QuestItems { get { return mQuestItems; } }

	// One quest card for each welcome week quest the player has.
	public void SetUpData()
	{
		// Old cards are cleaned up before the list is cleared, so calling this again replaces the
		// cards instead of adding to them.
		foreach (FQuestItem item in mQuestItems)
		{
			FNode.Cleanup(item);
		}
		mQuestItems.Clear();

		// With no player meta or quest list, the page ends up with no cards.
		if (FApp.PlayerMeta == null || FApp.PlayerMeta.Quests == null)
		{
			return;
		}
		foreach (FQuest quest in FApp.PlayerMeta.Quests)
		{
			if (quest.Quest != null && quest.Quest.WelcomeWeek)
			{
				FQuestItem item = new FQuestItem();
				item.SetQuest(quest, false);
				mQuestItems.Add(item);
			}
		}
	}

	public override void LayoutPage()
	{
		base.LayoutPage();

		Vector2 titleBarSize = new Vector2(cSize.x, FUITitleBar.cDefaultHeight);
		mDialog.DockInside(this, InnerDock.Center, cSize);
		mBackground.DockInside(mDialog, InnerDock.Center, cSize);
		mTitleBar.Layout(titleBarSize);
		mTitleBar.DockInside(mDialog, InnerDock.Top, titleBarSize, 0, -mTitleBar.ExteriorMargin);
		// The row spans the dialog width minus 32 on each side (1536 wide) and sits 64 above the
		// dialog's bottom edge.
		mQuestStack.DockInside(mDialog, InnerDock.Bottom, cSize.x - cMargin * 2, cQuestItemSize.y, 0, cMargin * 2);
		foreach (FQuestItem item in mQuestItems)
		{
			// Each card is laid out at the fixed 396 by 600 size before being stacked, so the
			// stack spaces them evenly with 32 between.
			item.Layout(cQuestItemSize, false);
			mQuestStack.StackChild(item, cQuestItemSize, Vector2.zero);
		}
		MarkDirtyRecursive();
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		LayoutPage();
		TransitionIn(mDialog);
	}

	public override bool HandleInput()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			CloseDialog();
			return true;
		}
		return false;
	}

	protected void CloseDialog()
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		TransitionOut(mDialog);
	}
}
