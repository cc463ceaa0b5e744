/*
 * Shows a post-game card choice: rewards handed to AddRewards are deep-copied, and when the page
 * is staged a title node rises to the top of the screen, then instructions fade in and each card
 * reward becomes a pressable node fanned across the middle. Pressing a card focuses it, enlarges
 * it and lights the continue button. Continuing with a focused card sends a crafting selection for
 * the stored station GUID, and returned craft results are pushed to the quick-rewards page.
 * LayoutPage must run before StartTitle because it loads the style the title reads. Nodes and
 * effects made for a showing are held in fields and lists so ClearRewards can release them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TangoMeta;

public class FPageCardChooser : FUIPage
{
	protected FPageRewardsStyle mStyle;
	protected FNode mDialog;
	protected FSprite mDarkenBackground;
	protected FUIButton mBackButton;
	protected FGameObjectNode mIntroFX;
	protected FRewardTitleNode mTitleNode;
	protected FLabel mInstructions;
	protected FNodeStack mRewardStack;
	protected FUIButton mContinueButton;
	protected FUIButton mCollectionButton;
	protected bool mContinueButtonIdle = false;

	public Action TitleLandAction;

	protected FUICollider mScreenCollider;
	protected FRewardRevealNode mFocusNode;
	protected float mIntroDelay = 1.0f;
	/// <summary>
	/// Deep copies of the rewards given to AddRewards; StartLoot reads this list when the title
	/// sequence ends, not when the rewards arrive.
	/// </summary>
	protected List<FMetaChange> mEndGameRewards = new List<FMetaChange>();
	protected string mTitleString = string.Empty;
	protected string mDetailsString = string.Empty;
	/// <summary>
	/// Reward nodes in fan order; HandleLootPress walks this list to enlarge the pressed node and
	/// shrink the others.
	/// </summary>
	protected List<FRewardRevealNode> mRewardNodes = new List<FRewardRevealNode>();
	/// <summary>
	/// Landing and looping effects parented to reward nodes, kept so ClearRewards can dispose the
	/// ones still alive.
	/// </summary>
	protected List<FGameObjectNode> mLandFX = new List<FGameObjectNode>();
	protected string mStationGUID = string.Empty;
	/// <summary>
	/// Static, so intro effect names stay distinct across every instance of this page.
	/// </summary>
	private static int introCounter = 0;

	/// <summary>
	/// Used both as the fan margin and as the gap StartLoot adds between node widths, which keeps
	/// its fit estimate in line with the real stack spacing.
	/// </summary>
	public static float cDefaultRewardStackMargin = 64.0f;

	public FPageCardChooser(string name) : base(name)
	{
		TransitionStyle = TransitionStyles.Fade;
		TransitionDialogInTime = 0.4f;

		// Screen collider

		mScreenCollider = new FUICollider(Name + ".ScreenCollider", false);
		mScreenCollider.AddSignalRelease(HandleScreenColliderRelease);
		mScreenCollider.SetParent(this);

		// Dialog

		mDialog = new FNode(Name + ".Dialog");
		mDialog.SetParent(this);

		mDarkenBackground = new FSprite(Name + ".DarkenBackground", "PregameBackground.png");
		mDarkenBackground.SetParent(mDialog);
		mDarkenBackground.ExpandToFill(mDialog);

		mBackButton = new FUIButton(Name + "BackButton");
		mBackButton.SetParent(mDialog);
		mBackButton.SetBackground("ButtonBack.png");
		mBackButton.AddHandleRelease(HandleBackButton);

		// Reward stack

		mRewardStack = new FNodeStack(Name + ".RewardStack", FNodeStack.Modes.Fan, cDefaultRewardStackMargin);
		mRewardStack.FanDimensions = new Vector2(1920.0f, 64.0f);
		mRewardStack.FanEndRotation = 5.0f;
		mRewardStack.FanRadius = 1000.0f;
		mRewardStack.SetParent(mDialog);

		// Continue

		mContinueButton = new FUIButton(Name + ".ContinueButton");
		mContinueButton.SetBackground("SpindleButtonGreen.png");
		mContinueButton.SetForegroundColor(FColorNames.Get("UIBody"));
		mContinueButton.SetText(FLoc.GetString("GameOverContinue"), "DefaultStyleStroke", 36.0f, 14.0f);
		mContinueButton.AddHandleRelease(HandleContinueButton);
		mContinueButton.SetParent(mDialog);

		// Collection

		mCollectionButton = new FUIButton(Name + ".CollectionButton");
		mCollectionButton.SetBackground("SpindleButtonBlue.png");
		mCollectionButton.SetForegroundColor(FColorNames.Get("UIBody"));
		mCollectionButton.SetText(FLoc.GetString("CardCollection.Page.Title.Generic"), "DefaultStyleStroke", 36.0f, 14.0f);
		mCollectionButton.AddHandleRelease(HandleCollectionButton);
		mCollectionButton.SetParent(mDialog);

		mTitleString = FLoc.GetString("CardChooser.Title");
	}

	public override void LayoutPage()
	{
		base.LayoutPage();

		// StartTitle and StartIntro read mStyle, so this layout pass has to come before either of
		// them.
		mStyle = FPageRewards.msRewardStyles.Get("Good");

		mScreenCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size);
		mDialog.DockInside(this, InnerDock.Center, Futile.Screen.Size);

		mBackButton.DockInside(mDialog, InnerDock.TopLeft, FUI.Buttons.BackButtonSize, FUI.Buttons.BackButtonOffset);
		mRewardStack.DockInside(mDialog, InnerDock.Center, 1920.0f, 420.0f);
		mContinueButton.DockInside(mDialog, InnerDock.BottomRight, 300.0f, 96.0f, -32.0f, 32.0f);
		mCollectionButton.DockInside(mDialog, InnerDock.BottomLeft, 300.0f, 96.0f, 32.0f, 32.0f);

		MarkDirtyRecursive();
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();

		// Card progress on the rewards page is reset here, before StartLoot asks it for vanity
		// progress on each card.
		FApp.HUD.PageRewards.ClearCardProgress();
		FApp.HUD.PageRewards.SetupCardProgressPost();

		// Cleared on every showing, so a caller must set TitleLandAction after the page is added
		// to the stage.
		TitleLandAction = null;

		LayoutPage();
		TransitionIn(mDialog);

		StartTitle();
		UpdateContinue();
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		FApp.SoundManager.FadeOutAmbientBed();
		// Resetting focus and station means the next showing starts with nothing selected and a
		// grey continue button.
		mFocusNode = null;
		mStationGUID = string.Empty;
		Futile.EnableCameraClearing(true);

		ClearRewards();
		for (int i = 0; i < mRewardNodes.Count; i++)
		{
			mRewardNodes[i].RemoveAllActionsRecursive(true);
			mRewardNodes[i].Dispose();
		}
		mRewardNodes.Clear();
	}

	protected void HandleContinueButton(FUIButton button, FTouch touch)
	{
		// The continue button stays pressable while grey; with no card focused it only shows an
		// error using the title text and the page stays open.
		if (mFocusNode == null)
		{
			FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("CardChooser.Title"));
		}
		else if (mFocusNode.Mode == FRewardRevealNode.Modes.Card)
		{
			FApp.SoundManager.PlaySoundSet("UIButton");
			if (mFocusNode.BodyCard != null &&
				mFocusNode.BodyCard.SimProtoCard != null)
			{
				// The page closes right away; the server result arrives later through
				// HandleCraftSelectResult, which can still push the quick-rewards page.
				FApp.MetaManager.CallCraftingSelectCard(mStationGUID, mFocusNode.BodyCard.SimProtoCard.DBID, HandleCraftSelectResult);
			}
			DoContinue();
		}
		else
		{
			DoContinue();
		}
	}

	protected void HandleCollectionButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.HUD.PageBlade.SetNextMode(FPageBlade.Modes.CardCollection);
		TransitionOut(mDialog);
	}

	public void HandleCraftSelectResult(FMetaCommand command, FMetaCommandResult result)
	{
		if (FApp.PlayerMeta == null)
		{
			return;
		}

		// Anything other than a crafting select command with craft results is ignored, and so is
		// any result that arrives when there is no player meta.
		FMetaCommandCraftingSelectCard cmdCraft = command as FMetaCommandCraftingSelectCard;
		FMetaCommandCraftingResult resCraft = result as FMetaCommandCraftingResult;
		
		if(cmdCraft == null || 
			resCraft == null ||
			resCraft.CraftResults == null)
		{
			return;
		}

		FApp.HUD.PageQuickRewards.AddRewards(resCraft.CraftResults, false);
		FApp.HUD.PushPage(FApp.HUD.PageQuickRewards, true);
	}

	private bool DoContinue()
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		TransitionOut(mDialog);

		return true;
	}

	protected void HandleBugButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		FPluginRelay.ReportBug();
	}

	protected override void TransitionOut(FNode dialog)
	{
		base.TransitionOut(dialog);
	}

	protected void HandleScreenColliderRelease(FUICollider collider, FTouch touch)
	{
		// Don't propagate through to under-dialog and close dialog
	}

	/// <summary>
	/// Empty or null text is ignored, so the last non-empty details string is kept.
	/// </summary>
	public void AddDetails(string text)
	{
		if (!string.IsNullOrEmpty(text))
		{
			mDetailsString = text;
		}
	}

	protected void HandleBackButton(FUIButton button, FTouch touch)
	{
		TransitionOut(mDialog);
	}

	/// <summary>
	/// Disposes everything built for one showing: title, instructions, intro effect, reward nodes
	/// and tracked effects, and also drops the stored rewards.
	/// </summary>
	public void ClearRewards()
	{
		if (mTitleNode != null)
		{
			mTitleNode.Unparent();
			mTitleNode.Dispose();
			mTitleNode = null;
		}

		if (mInstructions != null)
		{
			mInstructions.Unparent();
			mInstructions.Dispose();
			mInstructions = null;
		}

		if (mIntroFX != null)
		{
			mIntroFX.Unparent();
			mIntroFX.Dispose();
			mIntroFX = null;
		}

		// Without this, a later showing that got no new AddRewards call would rebuild the same
		// cards.
		mEndGameRewards.Clear();

		for (int i = 0; i < mRewardNodes.Count; i++)
		{
			mRewardNodes[i].Unparent();
			mRewardNodes[i].Dispose();
		}
		mRewardNodes.Clear();

		for (int i = 0; i < mLandFX.Count; i++)
		{
			mLandFX[i].Unparent();
			mLandFX[i].Dispose();
		}
		mLandFX.Clear();
	}

	/// <summary>
	/// The station GUID is stored even when the list is null, so a later continue still targets
	/// that station.
	/// </summary>
	public void AddRewards(string stationGUID, List<FMetaChange> rewards)
	{
		mStationGUID = stationGUID;

		if (rewards == null)
		{
			FCoreUtil.Warning("FPageRewards.AddRewards was passed a null rewards list");
			return;
		}

		LogRewards(rewards);

		// Each call replaces the previous rewards rather than adding to them.
		mEndGameRewards.Clear();
		for (int i = 0; i < rewards.Count; i++)
		{
			mEndGameRewards.Add(rewards[i].DeepCopy());
		}
	}

	public override bool HandleInput()
	{
		// Return goes straight to DoContinue, which closes the page without sending a crafting
		// selection even when a card is focused.
		if (Input.GetKeyDown(KeyCode.Return))
		{
			DoContinue();
			return true;
		}

		return false;
	}

	#region Title

	/// <summary>
	/// Effect stays centred behind other children; at mIntroDelay seconds EndIntro queues its
	/// removal.
	/// </summary>
	protected void StartIntro()
	{
		mIntroFX = new FGameObjectNode(mStyle.IntroFX);
		FApp.SoundManager.PlaySoundSet(mStyle.IntroSoundSet);

		mIntroFX.Name = "IntroFX" + introCounter;
		++introCounter;

		mIntroFX.SetParent(this);
		mIntroFX.MoveToBottom();
		mIntroFX.DockInside(this, InnerDock.Center, new Vector2(1.0f, 1.0f), Vector2.zero);

		FEntityActionDelay delay = new FEntityActionDelay(mIntroDelay);
		FEntityActionCallMethod end = new FEntityActionCallMethod(EndIntro);
		FEntityActionSequence seq = new FEntityActionSequence(delay, end);
		mIntroFX.AddAction(seq);
	}

	protected void EndIntro()
	{
		if (mIntroFX != null)
		{
			// With mIntroDelay at 1.0 this waits 4 more seconds, so the effect is removed about 5
			// seconds after StartIntro.
			FEntityActionSequence seq = new FEntityActionSequence(new FEntityActionDelay(5.0f - mIntroDelay),
				new FEntityActionCallMethod(RemoveIntroFX));
			mIntroFX.AddAction(seq);
		}
	}

	protected void RemoveIntroFX()
	{
		if (mIntroFX != null)
		{
			mIntroFX.Unparent();
			mIntroFX.Dispose();
			mIntroFX = null;
		}
	}

	protected void StartTitle()
	{
		const float kTitleGap = 32.0f;

		// With no title text the title animation is skipped and instructions and loot start at
		// once.
		if (string.IsNullOrEmpty(mTitleString))
		{
			EndTitle();
			return;
		}

		mTitleNode = new FRewardTitleNode(Name + ".TitleNode", mStyle);
		mTitleNode.Setup(new Vector2(Futile.Screen.Width, 96.0f), mTitleString);
		mTitleNode.SetParent(mDialog);
		mTitleNode.DockInside(mDialog, InnerDock.Center, mTitleNode.Size, 0.0f, 0.0f);
		mTitleNode.ResizeConstraintsInGraph();
		mTitleNode.Position1 = Vector2.zero;
		// Target sits 32 units below the top edge; on a 1080-high screen with the 96-high title, y
		// = 540 - 48 - 32 = 460.
		mTitleNode.Position2 = new Vector2(0.0f, Futile.Screen.HalfHeight - mTitleNode.Size.y / 2.0f - kTitleGap);
		mTitleNode.Position = mTitleNode.Position1;

		// Order matters: TitleLandAction fires first, the title holds 0.5 s at centre, rises in
		// 0.25 s, and only then does EndTitle start instructions and loot.
		FEntityActionSequence titleSeq = new FEntityActionSequence(
			new FEntityActionCallMethod(LandTitle),
			new FEntityActionDelay(0.5f),
			new FEntityActionTweenPropertyToFloat(0.25f, "y", mTitleNode.Position2.y, GoEaseType.Linear),
			new FEntityActionCallMethod(EndTitle)
		);
		mTitleNode.AddAction(titleSeq);
	}

	protected void LandTitle()
	{
		if (mTitleNode != null)
		{
			mTitleNode.TurnOnLoop();
		}

		if (TitleLandAction != null)
		{
			TitleLandAction();
		}
	}

	protected void EndTitle()
	{
		StartInstructions();
		StartLoot();
	}

	protected void StartInstructions()
	{
		string text = FLoc.GetString("CardChooser.Instructions");

		// Placed 128 units under the title's final spot, for example 460 - 128 = 332 on a
		// 1080-high screen.
		float _atY = mTitleNode.Position2.y - 128.0f;
		mInstructions = new FLabel(Name + ".Instructions", "DefaultStyleLightStroke", text, 36.0f);
		mInstructions.SetParent(mDialog);
		mInstructions.DockInside(mDialog, InnerDock.Center, new Vector2(1100.0f, 56.0f), 0.0f, _atY);
		mInstructions.Color = FColorNames.Get("UIBody");
		mInstructions.Alpha = 0.0f;
		mInstructions.Scale = 0.1f;

		// After a 0.5 s wait, alpha and scale grow together over 0.1 s, from invisible at 0.1
		// scale to full size.
		FEntityActionSpawn spawn = new FEntityActionSpawn(
			new FEntityActionTweenPropertyToFloat(0.1f, "Alpha", 1.0f, GoEaseType.Linear),
			new FEntityActionTweenPropertyToFloat(0.1f, "Scale", 1.0f, GoEaseType.Linear)
		);
		FEntityActionSequence seq = new FEntityActionSequence(
			new FEntityActionDelay(0.5f),
			spawn
		);
		mInstructions.AddAction(seq);
	}

	protected void StartLoot()
	{
		// No stored rewards means no reward nodes, so nothing can be focused and continue only
		// reports the error.
		if (mEndGameRewards.Count <= 0)
		{
			return;
		}

		// Only card changes are kept; any other reward type is dropped before nodes are built.
		List<FMetaChange> filteredRewards = new List<FMetaChange>();
		for (int i = 0; i < mEndGameRewards.Count; i++)
		{
			FMetaChangeCard card = mEndGameRewards[i] as FMetaChangeCard;
			if (card == null)
				continue;
			filteredRewards.Add(mEndGameRewards[i]);
		}
		mRewardStack.SetMode(FNodeStack.Modes.Fan);
		float totalWidth = 0.0f;
		for (int i = 0; i < filteredRewards.Count; i++)
		{
			FRewardRevealNode rewardNode = new FRewardRevealNode(Name + ".RewardNode." + i);
			rewardNode.Setup(filteredRewards[i], FRewardRevealNode.cDefaultRewardNodeSize, false, true);
			// A node that sets itself up with no mode is skipped, adding nothing to the stack or
			// to totalWidth.
			if (rewardNode.Mode == FRewardRevealNode.Modes.None)
			{
				continue;
			}
			// Get vanity progress
			if (rewardNode.Mode == FRewardRevealNode.Modes.Card &&
				FApp.PlayerMeta != null && 
				rewardNode.BodyCard != null &&
				rewardNode.BodyCard.SimProtoCard != null)
			{
				int count = FApp.PlayerMeta.CardsOwned(rewardNode.BodyCard.SimProtoCard.Name);
				// For example, with a deck limit of 3 and 3 copies owned the card counts as
				// complete, and only then is vanity progress looked up.
				bool isDeckComplete = (count >= rewardNode.BodyCard.SimProtoCard.DeckLimit);
				if (isDeckComplete)
				{	
					FProtoVanityCard vanityCard = FMeta.MetaCardManager.GetVanityCard(rewardNode.BodyCard.SimProtoCard);
					if (vanityCard != null)
					{
						// Get progress
						FProtoVanityCardOption nextBound = null;
						int clipMax = 0;
						int clipValue = 0;
						if(FApp.HUD.PageRewards.GetVanityCardProgressMade(rewardNode.BodyCard.SimProtoCard.DBID, out nextBound, out clipMax, out clipValue))
						{
							// Create the progress display as needed
							rewardNode.ShowVanityProgress(nextBound, clipMax, clipValue);
						}
					}
				}
			}
			// Presses come back through HandleLootPress with the node's reward and the node
			// itself.
			rewardNode.HandlePressAction = HandleLootPress;
			rewardNode.EnableCollider();
			mRewardNodes.Add(rewardNode);

			mRewardStack.StackChild(rewardNode, rewardNode.Size, Vector2.zero);
			ScheduleRewardAnimation(rewardNode, 0.175f);
			// The margin goes only between nodes: two 300-wide nodes give 300 + 64 + 300 = 664.
			if (totalWidth > 0.0f)
			{
				totalWidth += cDefaultRewardStackMargin;
			}
			totalWidth += rewardNode.Size.x;
		}
		if (mRewardNodes.Count == 0)
		{
			return;
		}

		// Try to fit:
		if (totalWidth > 0.0f)
		{
			// The scale at which the row exactly spans the screen; a 1920-wide screen and 664 of
			// width gives about 2.89.
			float shrinkThreshold = Futile.Screen.Width / totalWidth;
			// If stacked to fit, up the scale -- by default, a little bit.
			float desiredScale = 1.2f;
			if (FApp.OnMobileSmallScreen())
			{
				desiredScale = 1.5f;
			}
			float widthScale = desiredScale;
			// If the desired scale would cause clipping, drop the scale to what won't clip:
			if (widthScale > shrinkThreshold)
			{
				widthScale = shrinkThreshold;
			}
			mRewardStack.Scale = widthScale;
		}
		MarkDirtyRecursive();
	}
	
	public void HandleLootPress(FMetaChange loot, FRewardRevealNode lootNode)
	{
		// Focus is reset first, so pressing a non-card reward leaves nothing focused and changes
		// no node scales.
		mFocusNode = null;
		MetaChangeEntity entity = loot.Entity;
		if (entity == MetaChangeEntity.Card)
		{
			mFocusNode = lootNode;
		}
		if (mFocusNode != null)
		{
			for (int i = 0; i < mRewardNodes.Count; i++)
			{
				if (mRewardNodes[i] == mFocusNode)
				{
					SetSelectedReward(mRewardNodes[i]);
				}
				else
				{
					UnsetSelectedReward(mRewardNodes[i]);
				}
			}
			UpdateContinue();
		}
	}

	protected void SetSelectedReward(FNode node)
	{
		// Stopping running actions keeps an unfinished spawn or earlier scale tween from fighting
		// the new one; pressing a card mid-landing cuts its landing short.
		node.StopAllActions(false);
		FEntityActionTweenPropertyToFloat scaleSelected = new FEntityActionTweenPropertyToFloat(0.2f, "Scale", 1.4f, GoEaseType.QuadInOut);
		// Brought to the top so the enlarged card draws over its neighbours in the fan.
		node.MoveToTop();
		node.AddAction(scaleSelected);
	}
	protected void UnsetSelectedReward(FNode node)
	{
		node.StopAllActions(false);
		FEntityActionTweenPropertyToFloat scaleSelected = new FEntityActionTweenPropertyToFloat(0.2f, "Scale", 1.0f, GoEaseType.QuadInOut);
		// Moved under the other nodes so the selected card stays above them.
		node.MoveToBottom();
		node.AddAction(scaleSelected);
	}
	
	protected float ScheduleRewardAnimation(FRewardRevealNode node, float delay)
	{
		// Hidden and enlarged to 1.6 until the sequence starts; it then shows the node and plays
		// its sound before the delay.
		node.Visible = false;
		node.Scale = 1.6f;
		FEntityActionSequence seq = new FEntityActionSequence(new FEntityAction[] {
			new FEntityActionCallMethod(()=>
			{
				node.Visible = true;
				FApp.SoundManager.PlaySoundSet(node.SoundSetName);
			}, false),
			new FEntityActionDelay(delay),
			new FEntityActionTweenPropertyToFloat(0.1f, "Scale", 1.0f, GoEaseType.CubicOut),
			new FEntityActionCallMethod(()=>
			{
				SelectLandFX(node);
			}, false),
			new FEntityActionTweenPropertyToFloat(0.05f, "Scale", 0.8f, GoEaseType.Linear),
			new FEntityActionTweenPropertyToFloat(0.075f, "Scale", 1.0f, GoEaseType.Punch),
			new FEntityActionCallMethod(node.DoSpawnAction)
		});
		node.AddAction(seq);
		// The three scale tweens take 0.1 + 0.05 + 0.075 = 0.225 s; with the 0.175 s delay
		// StartLoot uses, that is 0.4 s plus the node's own extra time.
		return 0.225f + delay + node.ExtraTimeNeeded;  // Tween durations plus delay
	}

	protected void SelectLandFX(FRewardRevealNode node)
	{
		if (node.ResourceName == "Gold")
		{
			FApp.SoundManager.PlaySoundSet("UI.PostGame.Gold");
			PlayLandFX("Prefabs/UI/FXPostGameRewardLandGold", node);
			node.StartFX("Prefabs/UI/FXPostGameRewardGoldSparkle");
		}
		else if (node.ResourceName == "Gems")
		{
			FApp.SoundManager.PlaySoundSet("UI.PostGame.Gems");
			PlayLandFX("Prefabs/UI/FXPostGameRewardLandGems", node);
			node.StartFX("Prefabs/UI/FXPostGameRewardGemsSparkle");
		}
		else if (node.Mode == FRewardRevealNode.Modes.Card)
		{
			// Card effects are chosen by rarity: a landing effect drawn above the card and a
			// looping one drawn under it.
			PlayLandFX("Prefabs/UI/FXCardlandRarity" + node.Rarity + "SortAbove", node, true);
			PlayLoopFX("Prefabs/UI/FXCardlandRarity" + node.Rarity + "SortUnder", node);
		}
		else
		{
			PlayLandFX("Prefabs/UI/FXPostGameRewardGeneralLand", node);
		}
	}

	protected void LogRewards(List<FMetaChange> rewards)
	{
		if (!FConfig.LogPageReward)
		{
			return;
		}
	}



	protected void UpdateContinue()
	{
		if (mFocusNode == null)
		{
			// Grey until a card is focused; the colour is the only change, and the button still
			// takes presses.
			mContinueButton.Color = Color.grey;
		}
		else
		{
			mContinueButton.Color = Color.white;
		}
	}
	#endregion

	#region FX Methods

	protected void PlayLoopFX(string prefabName, FNode node)
	{
		FGameObjectNode loopFX = new FGameObjectNode(prefabName);
		loopFX.SetParent(node);
		loopFX.MoveToBottom();
		// For example, a card node at 5 degrees gets its effect at -10 degrees.
		loopFX.Rotation = -node.Rotation * 2.0f;		// The actual card node is rotated to zero degrees, but the back node is rotated as well, compensating.
		loopFX.DockInside(node, InnerDock.Center, new Vector2(1.0f, 1.0f));
		mLandFX.Add(loopFX);		// Keep a reference so we can remove this FX or it will loop forever
	}

	protected void PlayLandFX(string prefabName, FNode node, bool moveToTop = false)
	{
		FGameObjectNode landFX = new FGameObjectNode(prefabName);
		landFX.SetParent(node);
		if (moveToTop)
		{
			landFX.MoveToTop();
		}
		else
		{
			landFX.MoveToBottom();
		}
		landFX.DockInside(node, InnerDock.Center, new Vector2(1.0f, 1.0f));
		landFX.Rotation = -node.Rotation * 2.0f;		// Rotate the FX node to compensate for compensation
		mLandFX.Add(landFX);	// Keep a reference so we can clean it up when the page goes away.
		// After 2 seconds the effect is unparented and dropped from mLandFX; if the page is
		// cleared first, ClearRewards disposes it instead.
		landFX.AddAction(
			new FEntityActionSequence(
				new FEntityActionDelay(2.0f),		// Let the effect play through a couple of times
				new FEntityActionCallMethod(()=> { 
					RemoveLandFX(landFX);
				}, false)
			)
		);

	}

	/// <summary>
	/// Effects removed here leave mLandFX, so ClearRewards will no longer dispose them.
	/// </summary>
	protected void RemoveLandFX(FGameObjectNode landFX)
	{
		if (landFX == null)
			return;
		landFX.Unparent();
		mLandFX.Remove(landFX);
	}
	#endregion
}
