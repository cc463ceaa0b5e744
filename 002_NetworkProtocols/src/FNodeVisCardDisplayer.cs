/*
 * Pops up an enlarged card at a given spot, with its unit state panel on one side and, on the
 * player's turn, a play button. A full-screen pass-through collider closes the popup on any press,
 * and so does a screen resize. Closing detaches the collider and calls the owner's close action,
 * and removal from the stage hands the camera back. The play button passes the player's matching
 * sim card to the hand's play handling.
 */
using UnityEngine;
using TangoSim;
using System;


public class FNodeVisCardDisplayer : FNode {
	protected FUICollider mCollider;
	protected FVisCard mVisCard;
	protected FSimProtoCard mSimProtoCard;
	protected FSimCard mSimCard;
	protected Action mCloseAction;
	protected FUIButton mPlayCardButton;
	protected bool mShowExtraOnLeft;
	
	protected float mCardScale = 1.0f;
	
	public FSimProtoCard SimProtoCard { get { return mSimProtoCard; } }
	
	public FNodeVisCardDisplayer( string name, FSimProtoCard card, Vector2 position, Action closeAction, bool showPlayButton, bool showExtraOnLeft ) : base( name )	{	

		float posy = 0;
		float posx = 0;
		// On desktop the card is lowered by an amount blended between -115 and -60 by the HUD
		// aspect.
		if ( !FApp.OnMobile() ) {
			float lerp = Futile.GetHudAspectLerp();
			posy = Mathf.Lerp( -115.0f, -60.0f, lerp );
		}
		
		if ( FApp.PageVisWorld != null ) {
			FApp.PageVisWorld.HandToWorldCamera();
		}

		mSimProtoCard = card;
		mCloseAction = closeAction;
		mShowExtraOnLeft = showExtraOnLeft;
		
		mCollider = new FUICollider( name + ".Collider", false );	
		mCollider.PassThrough = true;
		mCollider.SetParent( this );
		mCollider.AddSignalPress( HandleColliderTap );
		mCollider.DockInside( this, InnerDock.Center, Futile.Screen.Size, 0, 0 );
		
		mPlayCardButton = FUI.Buttons.AllocateStandardButton2( "Play",HandlePlayCardButtonPress);
		mPlayCardButton.SetBackground( "SpindleButtonGreen.png" );
		mPlayCardButton.AddHandleRelease( HandlePlayCardButtonPress );
		
		// Keeps the card far enough from the screen edge on the side where the extra state panel
		// goes. Example: a 1920-wide screen has edges at ±960, so with the panel on the left, x is
		// raised to at least -960 plus the card-with-state width.
		if( (mShowExtraOnLeft && position.x < -Futile.Screen.Size.x * 0.5f + FVisCard.cSizeWithState.x) ) {
			position.x = -Futile.Screen.Size.x * 0.5f + FVisCard.cSizeWithState.x;
		} else if ( (!mShowExtraOnLeft && position.x > Futile.Screen.Size.x * 0.5f - FVisCard.cSizeWithState.x)) {
		    position.x = Futile.Screen.Size.x * 0.5f - FVisCard.cSizeWithState.x;
		}
		
		position.y += posy;
		position.x += posx;
		
		// Scale is 1.0 on small mobile screens and 1.3 on other mobile screens. On desktop it is
		// blended from 0.8 to 1.1 by the HUD aspect.
		mCardScale = FApp.OnMobileSmallScreen() ? 1.0f : 1.3f;
		
		if ( !FApp.OnMobile() ) {
			float lerp = Futile.GetHudAspectLerp();
			mCardScale = Mathf.Lerp( 0.8f, 1.1f, lerp );
		}
		
		mVisCard = FVisCard.PopupAtPosition( mCollider, mSimProtoCard, null, position, 0.0f, false, mCardScale, true, false, true );
		
		// The card's own collider is disabled so presses reach the displayer's collider.
		mVisCard.EnableCollider( false );

		if ( mShowExtraOnLeft ) {
			mVisCard.SetUnitStatePlacement( OuterDock.Left );
		} else {
			mVisCard.SetUnitStatePlacement( OuterDock.Right );
		}
		
		mVisCard.DelayShowUnitState( 0.15f );
		
		// The button is shown only when drag is not forced, a sim world exists, the caller asked
		// for it and it is the controlling player's turn. It is enabled only if the card can be
		// played somewhere.
		if ( !FApp.PlayerData.ForceDrag && mSimProtoCard != null && FApp.VisWorld != null && FApp.VisWorld.SimWorld != null && showPlayButton && FApp.VisWorld.IsControlPlayersTurn() ) {
			mSimCard = FApp.VisWorld.SimWorld.GetCardByNameWithPlayerID( mSimProtoCard.Name, FApp.VisWorld.ControlPlayerID );		

			// Returning here also skips the screen-resize subscription at the end.
			if ( mSimCard == null ) return;
			
			if( FApp.VisWorld.ControlPlayer.CanPlayCardAnywhere( FRandom.Generic, mSimCard, FApp.VisWorld.SimWorld, true, true, true ) ) {
				ShowPlayCardButton( true );
			} else {
				ShowPlayCardButton( false );
			}
		} else {
			HidePlayCardButton();
		}
		
		Futile.Screen.AddSignalResize( RemoveSelfFromStage );
	}
	
	public override void HandleRemovedFromStage() {
		if ( FApp.PageVisWorld != null ) {
			FApp.PageVisWorld.HandToFontCamera();
		}
		if ( Futile.Screen != null ) {
			Futile.Screen.RemoveSignalResize( RemoveSelfFromStage );
		}
		base.HandleRemovedFromStage();
	}

	
	void HandlePlayCardButtonPress( FUIButton button, FTouch touch ) {
		// The popup closes before the card is passed on to the hand.
		RemoveSelfFromStage();
		FApp.PageVisWorld.SelfPlayerHand.HackShowPlayCard(mSimCard, button);
	}
	
	protected void HandleColliderTap( FUICollider collider, FTouch touch ) {
		RemoveSelfFromStage();
	}
	
	protected void RemoveSelfFromStage() {
		if ( mCollider != null ) {
			mCollider.RemoveSignalPress( HandleColliderTap );
			mCollider.Unparent();
		}
		if ( mCloseAction != null ) {
			mCloseAction();
		}
	}

	public void ShowPlayCardButton( bool enable ) {
		if ( mVisCard == null ) return;
		
		Vector2 playCardButtonSize = new Vector2( 200.0f, 96.0f );
		float yOff = -20.0f;
		float xOffset = 0.0f;
		
		if ( !FApp.OnMobile() ) {
			playCardButtonSize = new Vector2( 168.0f, 88.0f );
			float lerp = Futile.GetHudAspectLerp();
			xOffset = Mathf.Lerp( -55.0f, -10.0f, lerp );
			yOff = Mathf.Lerp( -45.0f, -10.0f, lerp );
		}
		
		if ( mShowExtraOnLeft ) {
			mPlayCardButton.DockOutside( mVisCard, OuterDock.TopLeft, playCardButtonSize, -12.0f + -xOffset, yOff * mCardScale );
		} else {
			mPlayCardButton.DockOutside( mVisCard, OuterDock.TopRight, playCardButtonSize, 12.0f + xOffset, yOff * mCardScale );
		}

		
		mPlayCardButton.SetParent( this );		
		mPlayCardButton.Enable( enable );
		
		// The button is made transparent and revealed after 0.15 s, matching the delay on the unit
		// state panel.
		mPlayCardButton.AddAction( new FEntityActionSequence(
			new FEntityAction[] {
				new FEntityActionDelay( 0.15f, false ),
				new FEntityActionCallMethod( delegate() {
					mPlayCardButton.Alpha = 1.0f;
				}, false )
					
			}
		));
		mPlayCardButton.Alpha = 0.0f;
	}
	
	public void HidePlayCardButton() {
		mPlayCardButton.Unparent();
	}
}
