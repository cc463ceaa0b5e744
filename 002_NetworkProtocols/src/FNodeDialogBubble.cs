/*
 * Displays a speech bubble of localized text, or a single animated image for taunts, that slides
 * in and closes on a tap. InitBubble builds a screen-wide tap catcher, a background sized around
 * the text, a collider over the background and, for modal bubbles, a continue button. TransitionIn
 * fades and slides the bubble into place, then runs any transition-in action. Every input path
 * leads to HandleContinue, which starts TransitionOut after a short cooldown and finally calls the
 * caller's transition-out callback.
 */
using System;
using System.Xml.Linq;
using UnityEngine;

public class FNodeDialogBubble : FNode {
	
	/// <summary>
	/// Seconds after each stage add during which taps are ignored; HandleUpdate counts this down.
	/// </summary>
	protected const float cDismissCooldown = 0.5f;

	protected bool mModal;

    protected FUICollider mScreenCollider;
    protected FSlicedSprite mBackground;
	protected FUICollider mCollider;
	protected FSprite mSingleImage;
	protected FSprite mTab;
	protected FLabel mText;
	
	protected FGameObjectNode mButtonContinueHighlight;
	protected FUIButton mButtonContinue;
	
	protected bool mTransitioningIn;
	protected bool mTransitioningOut;
	protected bool mPressed;
	
	public Vector2 BGSize = new Vector2( 570.0f, 160.0f );
	public Vector2 TabSize = new Vector2( 220, 120 );
	public Vector2 TextMaxSize = new Vector2( 400, 300 );
	protected Fix64 mDuration = Fix64.Zero;

	protected float mDismissCooldown = cDismissCooldown;
	
	public bool Modal { get { return mModal; } }

	protected event System.Action mTransitionOutAction;
	protected event System.Action mTransitionInAction;

	public bool DialogCooldownComplete
	{
		get { return mDismissCooldown <= 0f; }
	}
	
	public string Text {
		get { return mText == null ? string.Empty : mText.Text; }
	}
	
	public FNodeDialogBubble( string name, string locString, Action transitionOutAction, bool modal ) : base( name ) {
		InitBubble( locString, transitionOutAction, modal );
	}

	public FNodeDialogBubble( string name, FDialogBubbleData bubbleData, Action transitionOutAction, bool modal ) : base( name ) {
		// Mobile text replaces the normal text only on mobile and only when it is non-empty.
		if ( !bubbleData.Taunt ) {
			if ( FApp.OnMobile() && !string.IsNullOrEmpty(bubbleData.MobileText) ) {
				InitBubble( bubbleData.MobileText, transitionOutAction, modal, bubbleData.ShouldLocalize );
			}
			else {
				InitBubble( bubbleData.Text, transitionOutAction, modal, bubbleData.ShouldLocalize );
			}
		} else {
			// A null string skips label creation, so the background keeps its default size until
			// it is resized below.
			InitBubble( null, transitionOutAction, modal );
			// The localized taunt string is parsed as an XML element, and its name attribute
			// selects the image. Without that attribute the bubble stays empty and gets no taunt
			// animation.
			XAttribute xName = XElement.Parse( FLoc.GetString( bubbleData.Text ) ).Attribute( "name" );
			
			if ( xName == null ) {
				return;
			}

			mSingleImage = new FSprite( "Taunt", xName.Value );
			mSingleImage.SetParent( mBackground );
			// The background is redocked at 256 by 256 and the collider re-expanded, because
			// InitBubble fitted the collider to the earlier size.
			mBackground.DockInside( this, InnerDock.Center, 256, 256, 0, 0 );
			mSingleImage.ExpandToFill( mBackground, -32, -32 );
			mCollider.ExpandToFill( mBackground, 0, 0 );
			
			mTransitionInAction = AnimateTaunt;
			
		}
	}
	
	protected void InitBubble( string locString, Action transitionOutAction, bool modal, bool shouldLocalize = true ) {
		mModal = modal;
		int fontSize = 48;
		
		// Desktop uses a smaller font, shrinks the bubble and tab to 65 percent, and shrinks the
		// text bound to 80 percent.
		if ( !FApp.OnMobile() ) {
			fontSize = 36;
			BGSize = new Vector2( 570.0f, 160.0f) * 0.65f;
			TabSize = new Vector2( 220, 120 ) * 0.65f;
			TextMaxSize = new Vector2( 400, 300 ) * 0.8f;
		}
		
		mScreenCollider = new FUICollider( Name + ".ScreenCollider", false );
		mScreenCollider.AddSignalPress( HandleScreenCollider );
		mScreenCollider.SetParent( this );
		// At twice the screen size, the pass-through collider catches a press anywhere, even when
		// the bubble is offset.
		mScreenCollider.DockInside( this, InnerDock.Center, Futile.Screen.Size * 2.0f, 0.0f, 0.0f );
		mScreenCollider.PassThrough = true;
		
		mBackground = new FSlicedSprite( "TextBubble01.png", -1.0f );
		mBackground.SetParent( this );
		mBackground.DockInside( this, InnerDock.Center, BGSize, 0, 0 );
		mBackground.SetShouldSortByZ(true);
		
		if ( locString != null ) {
			if (shouldLocalize) {
				locString = FLoc.GetString( locString );
			}
			mText = new FLabel( "BubbleText", "DefaultStyleLight", locString, fontSize, true );
			
			mText.ClipAndWrap( true );
			
			mText.SetParent( this );
			mText.Color = FUI.Colors.Black;
			// Docking inside TextMaxSize first lets the label wrap before it is measured. The
			// final box is at least 208 by 56 and grows to fit the text; for example, text of 300
			// by 40 gives 300 by 56.
			mText.DockInside( this, InnerDock.Center, TextMaxSize, 0, 0 );
			Vector2 textSize = new Vector2( 208.0f, 56.0f );
			if ( !string.IsNullOrEmpty( mText.Text ) ) {
				if ( mText.TextWidth > textSize.x ) {
					textSize.x = mText.TextWidth;
				}
				if ( mText.TextHeight > textSize.y ) {
					textSize.y = mText.TextHeight;
				}
			}
			mText.DockInside( this, InnerDock.Center, textSize, 0, 0 );
			// The background is fitted around the label, with the font size and half of it passed
			// as padding.
			mBackground.ExpandToFill( mText, fontSize, fontSize * 0.5f );
		}
		
		mCollider = new FUICollider( "DialogBubbleCollider", false );
		mCollider.SetParent( this );
		// The collider is created after the background is sized, so it covers the final bubble.
		mCollider.ExpandToFill( mBackground, 0, 0 );
		mCollider.AddSignalRelease( HandleColliderRelease );
		mCollider.PassThrough = true;
		
		if ( mModal ) {
			mButtonContinueHighlight = new FGameObjectNode( "Prefabs/UI/FXConversationNextHighlight" );
			mButtonContinueHighlight.SetParent( this );
			
			mButtonContinue = new FUIButton( Name + ".ContinueButton" );
			mButtonContinue.SetParent( this );
			mButtonContinue.SetBackground( "ConversationNextButton.png" );
			mButtonContinue.AddHandleRelease( HandleContinueButtonRelease );
			mButtonContinue.ColliderScale = new Vector2( 2.0f, 2.0f );

			mButtonContinueHighlight.DockInside( mBackground, InnerDock.BottomRight, new Vector2( 96, 96 ), 48, 0 );
			mButtonContinue.DockInside( mBackground, InnerDock.BottomRight, new Vector2( 96, 96 ), 48, 0 );
		}
		
		mTransitionOutAction = transitionOutAction;
	}
	
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		// Resetting here restarts the dismiss cooldown each time the bubble is shown again.
		mDismissCooldown = cDismissCooldown;
		Futile.Instance.AddSignalUpdate( HandleUpdate );
	}
	
	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		Futile.Instance.RemoveSignalUpdate( HandleUpdate );
	}
	
	protected override void HandleUpdate()
	{
		base.HandleUpdate();
		
		mDismissCooldown -= Time.deltaTime;
		if ( mDismissCooldown < 0 )
			mDismissCooldown = 0;
	}
	
	
	/// <summary>
	/// Rocks the taunt image through rotation steps of 15, -30 and 15, which cancel out, so the
	/// image ends at its starting angle. It is set as the transition-in action only when a taunt
	/// image exists.
	/// </summary>
	protected void AnimateTaunt()
	{
		FEntityActionSequence action = new FEntityActionSequence(
			new FEntityAction[] {
				new FEntityActionSpawn(
					new FEntityAction[] {
						new FEntityActionTweenPropertyByFloat( 0.1f, "Rotation", 0.0f, 15.0f, GoEaseType.QuadOut )
					}
				),
				new FEntityActionSpawn(
					new FEntityAction[] {
						new FEntityActionTweenPropertyByFloat( 0.2f, "Rotation", -30.0f, GoEaseType.QuadInOut )
					}
				),
				new FEntityActionSpawn(
					new FEntityAction[] {
						new FEntityActionTweenPropertyByFloat( 0.1f, "Rotation", 15.0f, GoEaseType.QuadInOut )
					}
				)
			}
		);
		mSingleImage.AddAction( action );
	}
	
	public Vector2 GetBubbleSize() {
        if( mBackground != null ) {
            return new Vector2( mBackground.Extents.width , mBackground.Extents.height );
        }
        return Vector2.zero;
	}
	
	/// <summary>
	/// Only the background flips; SetTabLocation flips the tab separately.
	/// </summary>
	public void FlipBubble( bool flipx, bool flipy ) {
		if ( flipx || flipy ) {
            mBackground.FlipSprite( flipx, flipy );
		}
	}
	
	public void SetTabLocation( OuterDock type, float xOffset, float yOffset, bool flipx, bool flipy ) {
		// The tab is created on first use and redocked outside the bubble on every call.
		if ( mTab == null ) {
			mTab = new FSprite( "TextBubbleTab01.png" );
			mTab.SetParent( this );
		}
		
		mTab.DockOutside( this, type, TabSize, xOffset, yOffset );
		
		if ( flipx || flipy ) {
			mTab.FlipSprite( flipx, flipy );
		}
	}

	public void TransitionIn( float yOffset ) {
		mTransitioningIn = true;

		FApp.SoundManager.PlaySoundSet("UIBubbleOpen");
		
		// The current y is the resting position. The bubble starts yOffset away and fully
		// transparent, then tweens back over 0.2 s before TransitionInDone runs.
		float targetY = y;
		y += yOffset;
		Alpha = 0.0f;
		
		FEntityActionSequence seq = new FEntityActionSequence(
			new FEntityAction[] {
				new FEntityActionSpawn(
					new FEntityAction[] {
						new FEntityActionTweenPropertyToFloat( 0.2f, "Alpha", 1.0f, GoEaseType.Linear ), 
						new FEntityActionTweenPropertyToFloat( 0.2f, "y", targetY, GoEaseType.Linear )
					}
				),
				new FEntityActionCallMethod( TransitionInDone, true )
			}
		);

		AddAction( seq );
	}

	protected void TransitionInDone() {
		mTransitioningIn = false;
		
		if ( mTransitionInAction != null ) {
			mTransitionInAction();
		}
	}
		
	public void TransitionOut() {
		mTransitioningOut = true;

		// The bubble fades out while dropping 100 units over 0.2 s, then TransitionOutDone calls
		// the caller's callback.
		FEntityActionSequence seq = new FEntityActionSequence(
			new FEntityAction[] {
				new FEntityActionSpawn(
					new FEntityAction[] {
						new FEntityActionTweenPropertyToFloat( 0.2f, "Alpha", 0.0f, GoEaseType.Linear ), 
						new FEntityActionTweenPropertyToFloat( 0.2f, "y", y - 100, GoEaseType.Linear )
					}
				),
				new FEntityActionCallMethod( TransitionOutDone, true )
			}
		);

		AddAction( seq );
	}
	
	public void TransitionOutDone() {
		mTransitioningOut = false;

		if ( mTransitionOutAction != null ) {
			mTransitionOutAction();
		}
	}	
	
	public void HandleScreenCollider( FUICollider collider, FTouch touch ) {
		HandleContinue();
	}

	protected void HandleContinueButtonRelease( FUIButton button, FTouch touch ) {
		HandleContinue();
	}
	
	public void HandleColliderRelease( FUICollider collider, FTouch touch ) {
			HandleContinue();
	}
	
	public void HandleContinue() {
		// mPressed is never cleared, so the bubble closes at most once. Taps during either
		// transition or inside the cooldown are ignored and do not use up that one press.
		if ( mPressed || mTransitioningIn || mTransitioningOut ) {
			return;
		}
		
		if ( !DialogCooldownComplete )
		{
			return;
		}
		
		mPressed = true;
		
		TransitionOut();
	}
}
