/*
 * Shows a short reward reveal over the current screen and closes itself on a timer. Either
 * AddRewards overload builds a reveal node for the first reward only and queues its animation in
 * mActionList. It then starts the head of that queue and schedules Close, which fades the dialog
 * out. Adding the page to the stage fades in the dark backdrop and takes over the resource counter
 * from whichever HUD page is showing one. Removal tears down every reward node and effect,
 * restores that HUD counter and fires the one-shot removal event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TangoMeta;
using TangoSim;
using UnityEngine;
using Object = UnityEngine.Object;


public class FPageQuickRewards : FUIPage
{
	protected FNode mDialog;

	protected FUICollider mScreenCollider;
	protected FSprite mDarkenBackground;
	protected FGameObjectNode mIntroFX;

	public bool DarkenPage = true;

	protected int mCurrentEndGameReward = -1;

	// Loot reward nodes
	protected FRewardResourceNode mGoldNode;
	protected FRewardResourceNode mGemsNode;
	protected FRewardDetailsNode mDetailsNode;

	// A list of the generated reward nodes
	protected List<FRewardRevealNode> mRewardNodes = new List<FRewardRevealNode>();
	protected List<FGameObjectNode> mLandFX = new List<FGameObjectNode>();
	protected FNodeStack mRewardStack;
	protected FResourceNode mResourceNode;
	public FResourceNode ResourceNode {
		get {
			return mResourceNode;
		}
	}

	/// <summary>
	/// Queue of pending reveal animations built by ScheduleRewardAnimation. Only the head entry is
	/// started, and ShowNextLoot drops the head and starts the next one.
	/// </summary>
	protected List<FEntityActionDesc> mActionList = new List<FEntityActionDesc>();
	protected float mActionListStartTime;

	protected event Action mOnRemoveFromStageAction;
	/// <summary>
	/// Removing before adding means subscribing the same delegate twice still leaves a single
	/// subscription.
	/// </summary>
	public event Action OnRemoveFromStageAction {
		add {
			this.mOnRemoveFromStageAction -= value;
			this.mOnRemoveFromStageAction += value;
		}

		remove {
			this.mOnRemoveFromStageAction -= value;
		}
	}

	/// <summary>
	/// The reward stack is parented to mDialog, so it moves and fades with the dialog transition.
	/// Fan mode spreads stacked children across a 1920-wide arc of radius 1000.
	/// </summary>
	public FPageQuickRewards( string name ) : base( name )
	{
		TransitionStyle = FUIPage.TransitionStyles.Fade;
		TransitionDialogInTime = 0.2f;
		TransitionDialogOutTime = 0.1f;

		mDarkenBackground = new FSprite( Name + ".DarkenBackground", "BlackSquare.png" );
		mDarkenBackground.SetParent( this );
		mDarkenBackground.ExpandToFill( this, 0.0f, 0.0f );

		// Input collider
		mScreenCollider = new FUICollider( Name + ".ScreenCollider", false );
		// The release handler is empty because the page closes on its own timer rather than on a
		// tap.
		mScreenCollider.AddSignalRelease( HandleScreenColliderRelease );
		mScreenCollider.SetParent( this );

		mResourceNode = new FResourceNode( Name + ".ResourceNode", false );
		mResourceNode.SetParent( this );

		// Main node
		mDialog = new FNode( Name + ".Dialog" );
		mDialog.SetParent( this );

		// Reward stack
		mRewardStack = new FNodeStack( Name + ".RewardStack", FNodeStack.Modes.Fan, FPageRewards.cDefaultRewardStackMargin );
        mRewardStack.FanDimensions = new Vector2(1920, 64);
        mRewardStack.FanEndRotation = 5f;
        mRewardStack.FanRadius = 1000f;
		mRewardStack.SetParent( mDialog );
	}

	public override void LayoutPage()
	{
		base.LayoutPage();
		// The collider and dialog both cover the full screen, centred on the page.
		mScreenCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size, 0.0f, 0.0f);
		mDialog.DockInside( this, InnerDock.Center, Futile.Screen.Size, 0.0f, 0.0f );

		mRewardStack.DockInside(mDialog, InnerDock.Center, 1920f, 420f, 0f, 0f);

		// LayoutPage runs again on every add to stage, so the resource node's position is reset
		// before it is docked top-left again.
		mResourceNode.ClearPosition();
		mResourceNode.DockInside(mDialog, InnerDock.TopLeft, FResourceNode.cResourceNodeSize, 0.0f, 0.0f);
		mResourceNode.Layout();

	    MarkDirtyRecursive();
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();

		// With DarkenPage set, the backdrop tweens from alpha 0 to 0.5 over 0.2s; otherwise it
		// stays fully transparent.
		if (this.DarkenPage)
			mDarkenBackground.AddAction(new FEntityActionTweenPropertyToFloat(0.2f, "Alpha", 0.0f, 0.5f));
		else
			mDarkenBackground.Alpha = 0.0f;

		LayoutPage();
		TransitionIn( mDialog );

		// If the quest page's counter is visible, this page's own counter is hidden and the quest
		// one stays in view. Otherwise, if the blade page's counter is visible, that one is hidden
		// and its gold, gems and inks label texts are copied here, so the values shown do not jump
		// at the swap.
		if (mResourceNode != null && FApp.PlayerMeta != null)
		{
			if (FApp.HUD.PageQuest != null && FApp.HUD.PageQuest.ResourceNode != null && FApp.HUD.PageQuest.ResourceNode.OnStage)
			{
				mResourceNode.Alpha = 0.0f;
	        }
			else if (FApp.HUD.PageBlade != null && FApp.HUD.PageBlade.ResourceNode != null && FApp.HUD.PageBlade.ResourceNode.OnStage)
			{
				FApp.HUD.PageBlade.ResourceNode.Alpha = 0.0f;
				var source = FApp.HUD.PageBlade.ResourceNode;
	            mResourceNode.SetDisplayGold(source.GoldLabel.Text);
	            mResourceNode.SetDisplayGems(source.GemsLabel.Text);
	            mResourceNode.SetDisplayInks(source.InksLabel.Text);
	            mResourceNode.SetPlayerLevel(FApp.PlayerMeta.PlayerLevel);
	            mResourceNode.HandleNameChanged();
	            mResourceNode.HandleGuildDetailsChanged();
	            mResourceNode.HandleRankChanged();
			}
		}
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();

		// Order on removal: fade ambience, re-enable camera clearing, stop rain, then dispose
		// every reward node and effect.
		FApp.SoundManager.FadeOutAmbientBed(0.2f);
		Futile.EnableCameraClearing(true);

		FApp.HUD.StopRain();

		// Remove reward nodes and any landNodes or FX
		ClearRewards();

		for (int i = 0; i < mRewardNodes.Count; i++)
		{
			var node = mRewardNodes[i];
			node.RemoveAllActionsRecursive(true);
			node.Dispose();
		}
		mRewardNodes.Clear();

		// Undoes the alpha change made in HandleAddedToStage for whichever HUD page is still on
		// stage.
		if (FApp.HUD.PageQuest != null && FApp.HUD.PageQuest.OnStage) {
			mResourceNode.Alpha = 1.0f;
		}
        else if (FApp.HUD.PageBlade != null && FApp.HUD.PageBlade.ResourceNode != null && FApp.HUD.PageBlade.ResourceNode.OnStage) {
	        FApp.HUD.PageBlade.ResourceNode.Alpha = 1.0f;
        }

		// The event fires once and is then cleared, so callers must subscribe again for each
		// showing.
		if (mOnRemoveFromStageAction != null)
		{
			mOnRemoveFromStageAction();
			mOnRemoveFromStageAction = null;
		}
	}


	protected override void HandleUpdate()
	{
		base.HandleUpdate();
	}

	protected void HandleBugButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		FPluginRelay.ReportBug();
	}

	protected override void TransitionOut(FNode dialog)
	{
		// The fade starts from the backdrop's current alpha, so closing during the fade-in does
		// not jump.
		base.TransitionOut(dialog);

		if (this.DarkenPage)
			mDarkenBackground.AddAction(new FEntityActionTweenPropertyToFloat(0.2f, "Alpha", mDarkenBackground.Alpha, 0.0f));
	}

	// Remove this loot list
	public void ClearRewards()
	{
		// stop all actions and clear list
		mActionList.Clear();

		// Each node is unparented, disposed and nulled, so calling ClearRewards again skips it.
		if (mGoldNode != null)
		{
			mGoldNode.Unparent();
			mGoldNode.Dispose();
			mGoldNode = null;
		}

		if (mGemsNode != null)
		{
			mGemsNode.Unparent();
			mGemsNode.Dispose();
			mGemsNode = null;
		}

		if (mDetailsNode != null)
		{
			mDetailsNode.Unparent();
			mDetailsNode.Dispose();
			mDetailsNode = null;
		}

		if (mIntroFX != null)
		{
			mIntroFX.Unparent();
			mIntroFX.Dispose();
			mIntroFX = null;
		}
		mCurrentEndGameReward = -1;

		// Disposes the reveal nodes first; any loop effects parented to them are then disposed
		// through mLandFX.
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
	/// Returns false for reward changes that should not be shown: bookkeeping types, deck deltas,
	/// all quest changes and ranked-score changes whose verb is not Delta. Example: a ranked-score
	/// change with verb Delta passes, while an FMetaChangeDeck with verb Delta is dropped.
	/// </summary>
	protected bool FilterRewardMetaChange(FMetaChange change)
	{
		if (change is TangoMeta.FMetaChangeNewThing ||
		    change is FMetaChangeDeckCard ||
		    change is FMetaChangeFlag ||
		    change is FMetaChangeLevel ||
		    change is FMetaChangeFlowProgress ||
		    change is FMetaChangeInternal ||
		    change is FMetaChangeRandomSeed ||
		    change is FMetaChangeRewardCooldown ||
		    change is FMetaChangeStarterPackExpiration ||
		    change is FMetaChangeFusionStation ||
		    change is FMetaChangeVanityOptionOwned)
		{
			return false;
		}
		else if (change is FMetaChangeDeck && change.Verb == MetaChangeVerb.Delta)
		{
			return false;
		}
	    else if (change is FMetaChangeQuest)
	    {
            return false; // hide all the quests related stuff
	    }
	    else if (change is FMetaChangeRankedScore)
	    {
	        if (change.Verb != MetaChangeVerb.Delta)
	            return false;
	    }
		return true;
	}

	/// <summary>
	/// Overload for a reveal at an offset from centre. It does no filtering and shows only
	/// rewards[0]. It waits 2.5s for a resource reward, 1.5s for any other reward and 0.5s for an
	/// empty list, and always runs the card-replace check on the full list.
	/// </summary>
	public void AddRewards(List<FMetaChange> rewards, Vector2 offsetFromCenter)
	{
		// Check if there are no rewards - just close to be safe
		if (rewards == null)
		{
			// A null list only logs a warning and fades out, and no timed Close is scheduled.
			FCoreUtil.Warning("FPageRewards.AddRewards was passed a null rewards list");
			TransitionOut(mDialog);
			return;
		}

		float closeTime = 0.5f;

		if (rewards.Count > 0)
		{
			var node = new FRewardRevealNode(Name + ".RewardNode");
			// Only the first entry gets a node; the rest of the list is not displayed.
			node.Setup(rewards[0], FRewardRevealNode.cDefaultRewardNodeSize, false, false);
			mRewardNodes.Add(node);
			node.SetParent(mDialog);
	        node.DockInside(mDialog, InnerDock.Center, FRewardRevealNode.cDefaultRewardNodeSize, offsetFromCenter);
			ScheduleRewardAnimation(node, 0.075f);

			if (node.Mode == FRewardRevealNode.Modes.Resource)
			{
				closeTime = 2.5f;
			}
			else
			{
				closeTime = 1.5f;
			}
		}

		// Starts the head entry of the queue, which is the node just scheduled when the queue was
		// empty beforehand.
		if (mActionList.Count > 0)
			mActionList[0].Start();

	    MarkDirtyRecursive();

		CheckCardReplaceFlow(rewards);

		// Example: a resource reward gives Close after 2.5s, which fades the dialog out through
		// TransitionOut.
		var action = new FEntityActionSequence(new FEntityActionDelay(closeTime), new FEntityActionCallMethod(Close));
		AddAction(action);
	}

	/// <summary>
	/// Stacked overload: rewards are filtered first and the first one is placed in the fan stack.
	/// flyoffDestNode is passed to the node as its fly-off target.
	/// </summary>
	public void AddRewards(List<FMetaChange> rewards, bool showSeals = true, FNode flyoffDestNode = null)
	{
		// Check if there are no rewards - just close to be safe
		if (rewards == null)
		{
			FCoreUtil.Warning("FPageRewards.AddRewards was passed a null rewards list");
			TransitionOut(mDialog);
			return;
		}

		// weed out any stuff like legendary card replaces
		rewards = rewards.Where(r => FilterRewardMetaChange(r)).ToList();

		float closeTime = 0.5f;
		// Reset to visible on every call, because a card reward below hides it.
		ResourceNode.Alpha = 1f;

		if (rewards.Count > 0)
		{
		    var node = new FRewardRevealNode(Name + ".RewardNode");
			node.FlyoffDestNode = flyoffDestNode;
		    node.Setup(rewards[0], FRewardRevealNode.cDefaultRewardNodeSize, false, false);
		    mRewardNodes.Add(node);
			mRewardStack.StackChild(node, node.Size);
		    ScheduleRewardAnimation(node, 0.075f);

		    // Delay before Close: 3.5s for Resource, 1.5s for Card or Pack, else ExtraTimeNeeded
		    // when it is non-zero, else 0.5s.
		    if (node.Mode == FRewardRevealNode.Modes.Resource) {
		        closeTime = 3.5f;
		    }
		    else if (node.Mode == FRewardRevealNode.Modes.Card) {
		        closeTime = 1.5f;
		        ResourceNode.Alpha = 0f;
		    }
		    else if (node.Mode == FRewardRevealNode.Modes.Pack) {
		        closeTime = 1.5f;
		    }
		    else if (node.ExtraTimeNeeded != 0) {
		        closeTime = node.ExtraTimeNeeded;
		    }
		}

		if (mActionList != null && mActionList.Count > 0) {
		    mActionList[0].Start();
		}
	    MarkDirtyRecursive();

		var action = new FEntityActionSequence(
			new FEntityActionDelay(closeTime),
			new FEntityActionCallMethod(Close));
		AddAction(action);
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

	// Spawn a FRewardNode, wait for delay, launch an animation
	protected void ScheduleRewardAnimation(FRewardRevealNode node, float delay)
	{
		// The node starts hidden at double size. The sequence shows it with its sound, waits for
		// the given delay and then shrinks it to full size. It then plays the landing effects,
		// squashes the node to 0.8 and bounces it back. Finally it runs the spawn action, holds
		// and flies off. Example: for a pack with delay 0.075, that is 0.075 + 0.1 + 0.05 + 0.075
		// + 0.7 = 1.0s before fly-off.
		node.Visible = false;
		node.Scale = 2.0f;
		float time = 0.5f;

		// Hold before fly-off: 0.7s for packs, 0.1s when there is no loot entity, 0.5s otherwise.
		if (node.LootEntity == MetaChangeEntity.Pack)
		{
			time = 0.7f;
		}
		else if (node.LootEntity == MetaChangeEntity.None)
		{
			time = 0.1f;
		}

		var action = new FEntityActionSequence(
			new FEntityActionCallMethod(() =>
			{
				node.Visible = true;
				FApp.SoundManager.PlaySoundSet(node.SoundSetName);
			}),
			new FEntityActionDelay(delay),
			new FEntityActionTweenPropertyToFloat(0.1f, "Scale", 1.0f, GoEaseType.BackOut),

	        new FEntityActionCallMethod(() => {
	            SelectLandFX(node); //Green sparks
	        }),
			new FEntityActionTweenPropertyToFloat(0.05f, "Scale", 0.8f, GoEaseType.Linear),
			new FEntityActionTweenPropertyToFloat(0.075f, "Scale", 1.0f, GoEaseType.BounceOut),
			new FEntityActionCallMethod(node.DoSpawnAction),
			new FEntityActionDelay(time),
			new FEntityActionCallMethod(node.DoFlyoffAction)
		);

		// The sequence is only queued here; it runs when its queue entry is started.
		var desc = new FEntityActionDesc();
		desc.Node = node;
		desc.Action = action;
		mActionList.Add(desc);
	}

	protected void SelectLandFX(FRewardRevealNode node)
	{

		// The resource name is checked before the entity and mode, so gold and gems always get
		// their own effects. Card effects pick a prefab by appending the node's Rarity to the
		// path.
		if (node.ResourceName == "Gold")
		{
			FApp.SoundManager.PlaySoundSet("UI.PostGame.Gold");
			PlayLandFX("Prefabs/UI/FXPostGameRewardLandGold", this, node);
			node.StartFX("Prefabs/UI/FXPostGameRewardGoldSparkle");
		}
		else if (node.ResourceName == "Gems")
		{
			FApp.SoundManager.PlaySoundSet("UI.PostGame.Gems");
			PlayLandFX("Prefabs/UI/FXPostGameRewardLandGems", this, node);
			node.StartFX("Prefabs/UI/FXPostGameRewardGemsSparkle");
		}
		else if (node.LootEntity == MetaChangeEntity.Pack)
		{
			PlayLandFX("Prefabs/UI/FXPostGameRewardLandPack", this, node);
		}
		else if (node.Mode == FRewardRevealNode.Modes.Card)
		{
			PlayLandFX("Prefabs/UI/FXPostGameRewardLandCard_Rarity" + node.Rarity, this, node);
			PlayLoopFX("Prefabs/UI/FXPostGameRewardLoopCard_Rarity" + node.Rarity, node);
		}
		else
		{
			PlayLandFX("Prefabs/UI/FXPostGameRewardGeneralLand", this, node);
		}
	}

	// Remove this node and play the next one
	protected void ShowNextLoot()
	{
		// A no-op on an empty queue. Otherwise it discards the finished head and starts the next
		// entry if there is one.
		if (mActionList.Count == 0)
			return;

		mActionList.RemoveAt(0);

		// If there are no more nodes, just exit
		if (mActionList.Count == 0)
			return;

		mActionList[0].Start();
	}

	protected void PlayLoopFX(string prefabName, FNode node)
	{
		// The loop effect is parented to the reward node itself and is not removed on a timer. It
		// stays until ClearRewards disposes everything in mLandFX.
		FGameObjectNode prefab = new FGameObjectNode(prefabName);
        prefab.SetParent(node);
        prefab.MoveToBottom();
        // Offsets the node's rotation by twice its negative, as PlayLandFX does.
        prefab.Rotation = -node.Rotation * 2f;
		prefab.DockInside(node, InnerDock.Center, new Vector2(1f, 1f), 0f, 0f);
        mLandFX.Add(prefab);
    }

	// Create a new node
	protected void PlayLandFX(string prefabName, FNode parentNode, FNode dockingNode, bool moveToTop = false)
	{
		// The effect is placed in front of or behind parentNode's other children depending on
		// moveToTop, but centred on dockingNode.
		FGameObjectNode landFX = new FGameObjectNode(prefabName);
		landFX.SetParent(parentNode);
		if (moveToTop == true)
		{
			landFX.MoveToTop();
		}
		else
		{
			landFX.MoveToBottom();
		}
		landFX.DockInside(dockingNode, InnerDock.Center, new Vector2(1f, 1f), 0f, 0f);
        landFX.Rotation = -dockingNode.Rotation * 2f; //Patch the rotation
		mLandFX.Add(landFX);
		// After 2s the effect is unparented and dropped from mLandFX, so later calls to
		// ClearRewards no longer touch it.
		landFX.AddAction(
			new FEntityActionSequence(
				new FEntityActionDelay(2f),
				new FEntityActionCallMethod(() =>
				{
					RemoveLandFX(landFX);
				}))
		);
	}

	protected void RemoveLandFX(FGameObjectNode landFX)
	{
		if (landFX == null)
			return;

		landFX.Unparent();
		mLandFX.Remove(landFX);
	}

	protected void Close()
	{
		TransitionOut(mDialog);
	}

	protected void HandleScreenColliderRelease( FUICollider collider, FTouch touch )
	{
		// This page is automatically closed after a few sec.
	}

	protected void CheckCardReplaceFlow(List<FMetaChange> rewards)
	{
		// Records a card for the card-replace flow only if these hold: player meta exists, the
		// flow is not yet complete and no deck change is among the rewards.
		if (FApp.PlayerMeta == null)
		{
			return;
		}

		// if this flow has already been done, don't kick it off again
		if (FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.CardReplaceFlow) == true)
		{
			return;
		}

		// make sure we don't already have this card in our collection
		var existingRewards = rewards.OfType<FMetaChangeDeck>().ToList();
		if (existingRewards.Count > 0)
		{
			return;
		}

		// find out if any of these rewards are Legendary Card drops
		var cardRewards = rewards.OfType<FMetaChangeCard>().ToList();
		FMetaChangeCard legendaryReward = null;

		// need at least the first deck
		FSimDeck basicDeck = null;
		// The basic deck is the player's first deck; with no decks it stays null and no card can
		// match.
		if (FApp.PlayerMeta.SimDecks != null &&
			FApp.PlayerMeta.SimDecks.Decks != null &&
			FApp.PlayerMeta.SimDecks.Decks.Count > 0)
		{
			basicDeck = FApp.PlayerMeta.SimDecks.Decks[0];
		}

		// Cards whose proto card, rarity or faction lookup fails are skipped. The first Legendary
		// card from Faction000 with zero copies in the basic deck wins, and its DBID is stored as
		// a teach resource.
		foreach (var card in cardRewards)
		{
			if (card == null)
			{
				continue;
			}

			var cardSim = FSimProtoCardManager.GetProtoCard(card.CardName);
			if (cardSim == null)
			{
				continue;
			}

			var cardRarity = FSimProtoCardManager.GetCardRarity(cardSim.Rarity);
			if (cardRarity == null)
			{
				continue;
			}

			var cardFaction = FSimFactionManager.GetFactionByDBID(cardSim.FactionID);
			if (cardFaction == null)
			{
				continue;
			}

			// make sure we have the Basic deck and we only have the base
			if (cardRarity.Name == "Legendary" && cardFaction.Name == "Faction000" &&
				basicDeck != null && basicDeck.GetCardCount(card.CardName) == 0)
			{
				// found a match
				legendaryReward = card;
				break;
			}
		}

		if (legendaryReward != null)
		{
			// Start the flow
			FPageShell.AddTeachResource("CardReplaceFlow.CardDBID", legendaryReward.CardDBID);
		}
	}
}
