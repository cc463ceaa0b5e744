/*
 * Shows a modal dialog that fans out earned card rewards and animates each one landing with
 * delayed tweens, sounds and effect prefabs. The constructor builds the node tree: a full-screen
 * collider, plus a dialog node that holds the background, title bar and fan stack. LayoutPage then
 * sizes and docks these nodes. Callers pass rewards through SetCardRewards, which stores them and
 * rebuilds the stack with FillRewards. Each node's delayed action calls SelectLandFX as it
 * appears, and pressing a node opens a card popup through HandleLootPress. mLandFX keeps the
 * spawned effect nodes.
 */
using System;
using System.Collections.Generic;
using TangoSim;
using UnityEngine;

public class FPageStoryReward : FUIPage
{
	protected FUICollider mBackground;
	protected FNode mDialog;
	protected FSlicedSprite mDialogBackground;
	protected FUITitleBar mTitleBar;
	protected FNodeStack mRewardStack;
	
	protected Vector2 mDialogSize = Vector2.zero;
	protected List<FVisCard> mListEntries = new List<FVisCard>();
	/// <summary>
	/// Maps a reward key to a count; both go straight into FMetaChangeCard.Create. SetCardRewards
	/// replaces this reference with the caller's dictionary.
	/// </summary>
	protected Dictionary<string, int> mCardRewards = new Dictionary<string, int>();
	
	/// <summary>
	/// Effect nodes spawned by PlayLandFX and PlayLoopFX; landing effects leave this list when
	/// RemoveLandFX runs.
	/// </summary>
	protected List<FGameObjectNode> mLandFX = new List<FGameObjectNode>();
	

	public FPageStoryReward(string name) : base(name)
	{
		// Overrides for default settings
		TransitionDialogInEaseType = GoEaseType.BackOut;
		TransitionDialogOutEaseType = GoEaseType.BackIn;
		TransitionDialogInTime = 0.15f;
		TransitionDialogOutTime = 0.15f;
		TransitionFadeInTime = 0.1f;
		TransitionFadeOutTime = 0.1f;
		TransitionStyle = TransitionStyles.ScalePosition;
		
		Modal = true;
		SepiaUnder = true;
		
		mBackground = new FUICollider(Name + ".Collider");
		mBackground.SetParent(this);
		
		mDialog = new FNode(Name + ".Dialog");
		mDialog.SetParent(this);
		
		mDialogBackground = new FSlicedSprite(Name + ".DialogBackground", "DialogBackground004.png", -1);
		mDialogBackground.SetParent(mDialog);
		
		mTitleBar = new FUITitleBar(Name + ".TitleBar");
		mTitleBar.SetCloseButton(CloseDialog);
		mTitleBar.SetParent(mDialog);
		
		// The fan stack lays reward nodes along an arc 1920 wide with a 1000 radius, so each child
		// can carry its own rotation, which the effect code counters.
		mRewardStack = new FNodeStack(Name + ".RewardStack", FNodeStack.Modes.Fan, 32.0f);
		mRewardStack.FanDimensions = new Vector2(1920.0f, 64.0f);
		mRewardStack.FanEndRotation = 5.0f;
		mRewardStack.FanRadius = 1000.0f;
		mRewardStack.SetParent(mDialog);
	}
	
	public override void LayoutPage()
	{
		base.LayoutPage();

		Vector2 entrySize = new Vector2(200.0f, 210.0f);		
		Vector2 margin = new Vector2(8.0f, 8.0f);
		float horizMargin = 16.0f;
		// Five entries across plus four gaps and two side margins, and three and a half entries
		// tall: 200*5+8*4+16*2 = 1064 wide, 210*3.5+8*2 = 751 high.
		Vector2 dialogSize = new Vector2(entrySize.x * 5 + (margin.x * 4) + horizMargin * 2, (entrySize.y * 3.5f) + (margin.y * 2));
		float titleHeight = FUITitleBar.cDefaultHeight;
		Vector2 titleBarSize = new Vector2(dialogSize.x, titleHeight);
		
		mBackground.SetSize(Futile.Screen.Size);
		mBackground.DockInside(this, InnerDock.Center, Futile.Screen.Size);
		
		mDialog.DockInside(this, InnerDock.Center, dialogSize);
		
		mDialogBackground.DockInside(mDialog, InnerDock.Center, dialogSize);
		mTitleBar.DockInside(mDialog, InnerDock.Top, titleBarSize, 0, -mTitleBar.ExteriorMargin);		
		// The fan occupies a 420-high band through the dialog's centre, spanning the full dialog
		// width.
		mRewardStack.DockInside(mDialog, InnerDock.Center, dialogSize.x, 420, 0, 0);
	}
	
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		
		// Do a grow-into-place transition for the whole dialog.
		TransitionIn(mDialog);
	}
	
	protected void CloseDialog()
	{
		FApp.SoundManager.PlaySoundSet("UIButtonClose");
		TransitionOut(mDialog);
	}

	// Protected functions
	
	protected void FillRewards()
	{
		// Clearing first lets repeated SetCardRewards calls rebuild rather than append; a null or
		// empty dictionary leaves an empty stack.
		mRewardStack.ClearStack();
		
		if(mCardRewards == null || mCardRewards.Count <= 0)
			return;
		
		float delayDelta = 0.2f;		
		// Entries appear in stack order at 0.2 s, 0.4 s, 0.6 s and so on, producing a staggered
		// reveal.
		float delay = delayDelta;
		
		FRewardRevealNode loot = null;
		foreach(KeyValuePair<string, int> cardReward in mCardRewards)
		{
			TangoMeta.FMetaChangeCard changeCard;
			// When Create fails, the reward gets no node, so the stack can hold fewer entries than
			// the dictionary.
			if(TangoMeta.FMetaChangeCard.Create(MetaChangeVerb.Earn, cardReward.Key, cardReward.Value, out changeCard))
			{
				loot = new FRewardRevealNode(Name + ".CardReward");
				loot.Setup(changeCard, FVisCard.cSizeFullDetails);
				
				loot.HandlePressAction = HandleLootPress;
				loot.EnableCollider();
			
				mRewardStack.StackChild(loot, FVisCard.cSizeFullDetails);
			}
		}
		
		// The second pass walks the stack's own entries, so only nodes that actually landed in the
		// stack get animated.
		for(int iEntry = 0; iEntry < mRewardStack.StackEntries.Count; ++iEntry)
		{				
			FStackEntry entry = mRewardStack.StackEntries[iEntry];
			if(entry == null)
				continue;
			
			FRewardRevealNode lootReveal = entry.Node as FRewardRevealNode;
			if(lootReveal == null)
				continue;
			
			// Each node starts at half size and invisible; the 0.3 s tweens below bring it to full
			// scale and opacity.
			lootReveal.Scale = 0.5f;
			lootReveal.Alpha = 0.0f;
			
			// Set up an action for this entry to do later.
			FEntityActionSpawn spawnTweens = new FEntityActionSpawn(
				new FEntityActionCallMethod(()=>SelectLandFX(lootReveal), false),
				new FEntityActionTweenPropertyToFloat(0.3f, "Scale", 1.0f, GoEaseType.ElasticOut),
				new FEntityActionTweenPropertyToFloat(0.3f, "Alpha", 1.0f, GoEaseType.SineOut));
			
			// The delay must finish before the spawn group runs, so the land effect and the tweens
			// begin together at this entry's turn.
			FEntityActionSequence delayedTweens = new FEntityActionSequence(
				new FEntityActionDelay(delay, false),
				spawnTweens);
			
			lootReveal.AddAction(delayedTweens);				
			delay += delayDelta;
		}
	}
	
	/// <summary>
	/// Gold and Gems are checked by resource name before the card-mode check, so a name match wins
	/// over the mode. Cards pick prefab names from their rarity: a landing effect above the node
	/// and a looping one beneath it. Anything else gets the general landing effect.
	/// </summary>
	protected void SelectLandFX(FRewardRevealNode node)
	{	
		if(node.ResourceName == "Gold")
		{
			FApp.SoundManager.PlaySoundSet("UI.PostGame.Gold");
			PlayLandFX("Prefabs/UI/FXPostGameRewardLandGold", node);
			node.StartFX("Prefabs/UI/FXPostGameRewardGoldSparkle");
		}
		else if(node.ResourceName == "Gems")
		{
			FApp.SoundManager.PlaySoundSet("UI.PostGame.Gems");
			PlayLandFX("Prefabs/UI/FXPostGameRewardLandGems",  node);
			node.StartFX("Prefabs/UI/FXPostGameRewardGemsSparkle");
		}
		else if(node.Mode == FRewardRevealNode.Modes.Card)
		{
			PlayLandFX("Prefabs/UI/FXCardlandRarity" + node.Rarity + "SortAbove", node, true);
			PlayLoopFX("Prefabs/UI/FXCardlandRarity" + node.Rarity + "SortUnder", node);
		}
		else
		{
			PlayLandFX("Prefabs/UI/FXPostGameRewardGeneralLand", node);
		}
	}
	
	/// <summary>
	/// Adds a persistent effect drawn beneath the node's other children; unlike PlayLandFX, it
	/// schedules no removal.
	/// </summary>
	protected void PlayLoopFX(string prefabName, FNode node)
	{
		FGameObjectNode landFX = new FGameObjectNode(prefabName);
		landFX.Scale = 0.6f;

		landFX.SetParent(node);
		landFX.MoveToBottom();

		// The child's local rotation is minus twice the node's: a node fanned at 5 degrees gets
		// -10 locally.
		landFX.Rotation = -node.Rotation * 2.0f;
		landFX.DockInside(node, InnerDock.Center, new Vector2(1.0f, 1.0f));
		
		mLandFX.Add(landFX);
	}

	/// <summary>
	/// Attaches a short-lived effect to the node, drawn above or below its other children depending
	/// on moveToTop, and detaches it after 2 s.
	/// </summary>
	protected void PlayLandFX(string prefabName, FNode node, bool moveToTop = false)
	{
		FGameObjectNode landFX = new FGameObjectNode(prefabName);
		landFX.Scale = 0.6f;
		
		landFX.SetParent(node);
		
		if(moveToTop)
		{
			landFX.MoveToTop();
		}
		else
		{
			landFX.MoveToBottom();
		}
		
		landFX.DockInside(node, InnerDock.Center, new Vector2(1.0f, 1.0f));
		landFX.Rotation = -node.Rotation * 2.0f;
		
		mLandFX.Add(landFX);
		
		landFX.AddAction(new FEntityActionSequence(
			new FEntityActionDelay(2.0f, false),
			new FEntityActionCallMethod(delegate() { RemoveLandFX(landFX); }, false)
		));
	}
	
	/// <summary>
	/// Ignores null; otherwise detaches the effect from its node and stops tracking it.
	/// </summary>
	protected void RemoveLandFX(FGameObjectNode landFX)
	{
		if(landFX == null)
			return;
		
		landFX.Unparent();
		mLandFX.Remove(landFX);
	}
	
	// Public functions
	
	public void HandleLootPress(FMetaChange loot, FRewardRevealNode lootNode)
	{
		FSimProtoCard protoCard = null;
		// Converts the node's position through its parent into global coordinates so the popup can
		// open where the node sits.
		Vector2 touchPosition = lootNode.Parent.LocalToGlobal(lootNode.Position);
		
		// Card and shard changes look up the proto card by name, and seals by converted DBID when
		// it is above -1. Any other entity, or a failed cast, leaves protoCard null and the press
		// does nothing.
		switch(loot.Entity)
		{
			case MetaChangeEntity.Card:
				TangoMeta.FMetaChangeCard changeCard = loot as TangoMeta.FMetaChangeCard;
				if(changeCard != null && !string.IsNullOrEmpty(changeCard.CardName))
				{
					protoCard = FSimProtoCardManager.GetProtoCard(changeCard.CardName);
				}
				break;
			case MetaChangeEntity.Shard:
				TangoMeta.FMetaChangeShard changeShard = loot as TangoMeta.FMetaChangeShard;
				if(changeShard != null && !string.IsNullOrEmpty(changeShard.ShardName))
				{
					protoCard = FSimProtoCardManager.GetProtoCard(changeShard.ShardName);
				}
				break;
			case MetaChangeEntity.Seal:
				TangoMeta.FMetaChangeSeal changeSeal = loot as TangoMeta.FMetaChangeSeal;
				if(changeSeal != null && changeSeal.ConvertedCardDBID > -1)
				{
					protoCard = FSimProtoCardManager.GetProtoCardByDBID(changeSeal.ConvertedCardDBID);
				}
				break;
		}
		
		if(protoCard == null)
			return;
		
		ShowPopupCard(protoCard, Vector2.zero, touchPosition);
	}
	
	public void SetTitle(string title)
	{
		if(mTitleBar != null)
		{
			mTitleBar.Title = title;
		}
	}
	
	/// <summary>
	/// Rebuilding happens immediately, so the stack and its staggered reveal restart on every call.
	/// </summary>
	public void SetCardRewards(Dictionary<string, int> cardRewards)
	{
		mCardRewards = cardRewards;
		FillRewards();
	}
	
	/// <summary>
	/// Escape closes the dialog and returns true to report the input as consumed; every other input
	/// returns false.
	/// </summary>
	public override bool HandleInput()
	{
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			CloseDialog();
			return true;
		}
		
		return false;
	}
}
