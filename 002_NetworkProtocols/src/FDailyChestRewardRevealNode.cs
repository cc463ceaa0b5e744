/*
 * A tappable chest node made of a sprite, a larger touch collider and three effect prefabs for
 * loop, break and land. SetReward must be called before Layout, because Layout is what sizes and
 * docks the reward node; without a reward, Layout parents the loop effect straight away. A press
 * either plays only the break effects, or fades the sprite out and fades the reward in, sets the
 * revealed flag and fires the tap listeners. Until that reveal, DoFloaty and HandleUpdate keep the
 * node drifting around the position Layout captured. Leaving the stage unhooks the update signal
 * and releases the effect nodes.
 */
using UnityEngine;
using System;

public class FDailyChestRewardRevealNode : FNode
{
	protected FGameObjectNode mLoopFX;
	
	protected FGameObjectNode mBreakFX;

	protected FGameObjectNode mLandFX;
	
	protected FSprite mSprite;
	
	protected FUICollider mCollider;
	
	protected FRewardRevealNode mRewardNode;
	protected FMetaChange mRewardMetaChange;
	
	protected bool mRevealed;

	protected float mFloatyCountDown;

	protected bool mStartFloaty;

	
	protected Vector2 mSize = Vector2.zero;
	protected string mSpriteName = string.Empty;
	
	protected float mFloatyRange = 64.0f;
	protected Vector2 mOriginalPos = Vector2.zero;


	public FDailyChestRewardRevealNode( string name, string spriteName ) : base( name )
	{
		mSprite = new FSprite( Name + ".OreSprite", spriteName );
		mSprite.SetParent( this );
		mCollider = new FUICollider( Name + ".Collider", false );

		mCollider.AddSignalPress( HandlePress );
		mCollider.SetParent( this );
		
		mLoopFX = new FGameObjectNode( "Prefabs/UI/FXDailyChestLoop" );
		
		mBreakFX = new FGameObjectNode( "Prefabs/UI/FXDailyChestBreak" );

		mLandFX = new FGameObjectNode( "Prefabs/UI/FXPostGameRewardGeneralLand" );
	}
	
	public bool Revealed
	{
		get
		{
			return mRevealed;
		}
	}

	protected event Action mOnTapAction;

	public event Action OnTapAction
	{
		add
		{
			// Removing the handler before adding it keeps a repeated subscription from running the
			// same handler twice per tap.
			mOnTapAction -= value;
			mOnTapAction += value;
		}
		remove
		{
			mOnTapAction -= value;
		}
	}
	
	public void Layout( Vector2 size )
	{
		mSize = size;
		
		mSprite.DockInside( this, InnerDock.Center, mSize );
		// The collider is 1.5 times the chest size, so a 100x100 chest accepts touches across a
		// 150x150 area.
		mCollider.DockInside( this, InnerDock.Center, mSize * 1.5f );
		mLoopFX.DockInside( this, InnerDock.Center, mSize );
		mBreakFX.DockInside( this, InnerDock.Center, mSize );
		// The land effect is docked at unit size rather than at the chest size.
		mLandFX.DockInside( this, InnerDock.Center, new Vector2(1.0f, 1.0f) );

		// A reward node exists only after SetReward. When there is one, the loop effect is not
		// parented here and waits for DoLandFXs instead.
		if( mRewardNode != null )
		{
			mRewardNode.Setup( mRewardMetaChange, mSize, false, false );
			mRewardNode.DockInside( this, InnerDock.Center, mSize, 0.0f, mFloatyRange );
		}
		else
		{
			mLoopFX.SetParent( this );
			mLoopFX.MoveToBottom();
		}

		// The position is captured after docking, so DoFloaty offsets from the laid-out spot, and
		// each new Layout call moves that centre.
		mOriginalPos = new Vector2( x, y );
	}
	
	public void SetReward( FMetaChange metaChange )
	{
		// The new node is configured only later, in Layout, so Layout must follow this call.
		mRewardNode = new FRewardRevealNode( Name + ".RewardNode" );
		
		mRewardMetaChange = metaChange;
	}

	public void DoLandFXs()
	{
		mLandFX.SetParent( this );
		mLandFX.MoveToBottom();
		
		mLoopFX.SetParent( this );
		mLoopFX.MoveToBottom();
	}

	private void HandlePress( FUICollider collider, FTouch touch )
	{
		if( mRewardNode == null )
		{
			DoOnlyBreakFXs();
		}
		else
		{	
			DoRevealReward();
		}

		if( mOnTapAction != null )
		{
			mOnTapAction();
			// Clearing the event after invoking it means subscribers fire at most once; later
			// presses find it null.
			mOnTapAction = null;
		}
	}

	protected void DoOnlyBreakFXs()
	{
		if( mRevealed )
		{
			return;
		}
		
		mLoopFX.AddAction( new FEntityActionSequence( new FEntityAction[] {
			new FEntityActionTweenPropertyToFloat( 0.4f, "Alpha", 1.0f, 0.0f ),
			new FEntityActionCallMethod( () => { mLoopFX.Unparent(); } ),
		}));
		
		mBreakFX.SetParent( this );
		mBreakFX.MoveToTop();
		
		mSprite.AddAction(
			new FEntityActionSpawn( new FEntityAction[] {
				new FEntityActionTweenPropertyToFloat( 0.2f, "Scale", 1.0f, 0.0f ),
				new FEntityActionSequence( new FEntityAction[] {
					new FEntityActionTweenPropertyToFloat( 0.2f, "Alpha", 1.0f, 0.0f ),
					new FEntityActionCallMethod( () => { mSprite.Unparent(); mCollider.Unparent(); } ),
				}),
			}));
		
		mRevealed = true;
		
		// This halts the tweens on the node itself, such as the drift from DoFloaty. When
		// HandleUpdate later calls DoFloaty, it returns early because the revealed flag is already
		// set.
		StopAllActions();
		RemoveAllActions();
	}
	
	protected void DoRevealReward()
	{
		if( mRevealed )
		{
			return;
		}
		
		mLoopFX.AddAction( new FEntityActionSequence( new FEntityAction[] {
			new FEntityActionTweenPropertyToFloat( 0.4f, "Alpha", 1.0f, 0.0f ),
			new FEntityActionCallMethod( () => { mLoopFX.Unparent(); } ),
		}));
		
		mSprite.AddAction( new FEntityActionSequence( new FEntityAction[] {
			new FEntityActionTweenPropertyToFloat( 0.2f, "Alpha", 1.0f, 0.0f ),
			new FEntityActionCallMethod( () => { mSprite.Unparent(); } ),
		}));

		mRewardNode.SetParent( this );
		// The reward starts invisible, waits 0.5s, then fades in over 0.2s, by which time the
		// sprite's own 0.2s fade has finished.
		mRewardNode.Alpha = 0.0f;
		mRewardNode.AddAction( new FEntityActionSequence( new FEntityAction[] {
			new FEntityActionDelay( 0.5f ),
			new FEntityActionSpawn( new FEntityAction[] {
				new FEntityActionTweenPropertyToFloat( 0.2f, "Alpha", 0.0f, 1.0f )
			}),
		}));
		
		mBreakFX.SetParent( this );
		mBreakFX.MoveToTop();
		
		mRevealed = true;

		mRewardNode.DoSpawnAction();
		
		DoRewardFX();
		
		StopAllActions();
		RemoveAllActions();
	}
	
	protected void DoRewardFX()
	{
		if( mRewardNode == null )
		{
			return;
		}
		
		// Only Gold and Gems get a sparkle effect; any other resource name gets none.
		if( mRewardNode.ResourceName == "Gold" )
		{
			mRewardNode.StartFX( "Prefabs/UI/FXPostGameRewardGoldSparkle" );
		}
		else if( mRewardNode.ResourceName == "Gems" )
		{
			mRewardNode.StartFX( "Prefabs/UI/FXPostGameRewardGemsSparkle" );
		}
	}

	public void DoFloaty()
	{
		if( Revealed )
		{
			return;
		}

		// X may stray a quarter of the range each way and Y half of it, so with a range of 64, x
		// stays within ±16 and y within ±32 of the original position.
		float newX = mOriginalPos.x + FRandom.Generic.RangeFloat( -mFloatyRange * 0.25f, mFloatyRange * 0.25f );
		float newY = mOriginalPos.y + FRandom.Generic.RangeFloat( -mFloatyRange * 0.5f, mFloatyRange * 0.5f );

		float speedFactor = 0.2f;
		// Tween time is proportional to the distance travelled: a 20-unit move at 0.2 takes 4
		// seconds.
		float xTime = Mathf.Abs( x - newX ) * speedFactor;
		float yTime = Mathf.Abs( y - newY ) * speedFactor;

		// The countdown is 80% of the longer tween, so the next target is picked before the
		// current move ends, for example after 3.2s of a 4s move.
		mFloatyCountDown = Mathf.Max( xTime, yTime ) * 0.8f;

		mStartFloaty = true;

		AddAction(
			new FEntityActionSpawn( new FEntityAction[] {
				new FEntityActionTweenPropertyToFloat( xTime, "x", newX ),
				new FEntityActionTweenPropertyToFloat( yTime, "y", newY, GoEaseType.SineInOut ),
			}));
	}

	public void CleanUp()
	{
		if( mLoopFX != null )
		{
			FNode.Cleanup( mLoopFX );
			// Fields are nulled so that a second CleanUp call skips the nodes it has already
			// cleaned.
			mLoopFX = null;
		}

		if( mBreakFX != null )
		{
			FNode.Cleanup( mBreakFX );
			mBreakFX = null;
		}

		if( mLandFX != null )
		{
			FNode.Cleanup( mLandFX );
			mLandFX = null;
		}

		if( mRewardNode != null )
		{
			mRewardNode.RemoveAllActionsRecursive( true );
			mRewardNode.Dispose();
		}
	}

	protected override void HandleUpdate()
	{
		base.HandleUpdate();

		// mStartFloaty stays false until DoFloaty first runs, so before then the countdown only
		// decreases. Each time it expires, the running tweens are dropped and a fresh target is
		// chosen.
		if( mFloatyCountDown <= 0.0f && mStartFloaty )
		{
			StopAllActions();
			RemoveAllActions();

			DoFloaty();
		}
		else
		{
			mFloatyCountDown -= Time.deltaTime;
		}
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		
		// Removing the handler first prevents a duplicate update subscription when the node is
		// staged again.
		Futile.Instance.RemoveSignalUpdate( HandleUpdate );
		Futile.Instance.AddSignalUpdate( HandleUpdate );
	}
	
	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		
		Futile.Instance.RemoveSignalUpdate( HandleUpdate );
		// Removal releases the effect nodes, so they are gone if the node returns to the stage.
		CleanUp();
	}
}
