using UnityEngine;
using System;

// This is really just a chat bubble with a continue button

public class FPageConversationDialog : FUIPage
{
	/// <summary>
	/// Which button the Android back key maps to. The constructor defaults it to Button0.
	/// </summary>
	public enum AndroidBackButtonType
	{
		None        = 0,
		Button0     = 1,
		Button1     = 2
	}

	public enum ConversationPlacements
	{
		None        = 0,
		Left        = 1,
		Center      = 2,
		Right       = 3,
		Teaching_Left   = 4,
		Teaching_Right  = 5
	}

	protected float mOffX;
	protected float mOffY;

	protected FUICollider mScreenCollider;
	protected FUICollider mDialogCollider;

	protected FNode mDialog;
	protected FNode mContainer;

	protected FSlicedSprite mBackground;
	protected FSlicedSprite mBackgroundBorder;
	protected FNode mAvatarHolder;
	protected FSprite mAvatar;

	protected FSlicedSprite mAvatarFrame;
	protected FSprite mDimmer;

	protected FLabel mTitleLabel;
	protected FLabel mBodyLabel;

	protected FUICollider mContinueCollider;

	protected FGameObjectNode mButtonContinueHighlight;	
	protected FGameObjectNode mButtonSuckHighlight;	

	protected FUIButton mButtonContinue;
	protected FUIButton mButtonClose;

	protected FUIToggleButton mNeverShowThisDynamicHintButton;

	protected float mDuration;
	protected float mDurationTimer;
	protected bool mTransitioningIn;

	protected bool mPressed;

	protected bool mIsDynamicHint;

	protected Vector2 mAvatarSize = Vector2.zero;
	protected Vector2 mAvatarFrameSize = Vector2.zero;

	protected InnerDock mPlacement = InnerDock.Center;

	protected string mDynamicHintName = string.Empty;

	protected event Action mTransitionOutAction;

	private Rect mExtentDest = Rect.zero;

	/// <summary>
	/// Only sets defaults here. Nothing is built until SetupData runs, and LayoutPage and
	/// TransitionIn use mDialog and mContainer without null checks.
	/// </summary>
	public FPageConversationDialog( string name ) : base ( name )
	{
		Modal               = true;
		AndroidBackButton   = AndroidBackButtonType.Button0;

		// Animate the transition in
		TransitionStyle     = FUIPage.TransitionStyles.Top;
		// HandleContinue and Flash ignore input while this is true. It is set when the slide or
		// fade starts and cleared in TransitionInDone.
		mTransitioningIn    = false;

		// By default, don't do anything when we slide off. Maybe this could have an animation of exploding into particles?
		mTransitionOutAction    = null;

		mPressed            = false;

		mDurationTimer      = 0.0f;
	}

	//-----------------------------------------------------------------
	public InnerDock Placement
	{
		get{ return mPlacement;	}
	}

	//-----------------------------------------------------------------
	public bool TransitioningIn
	{
		get { return mTransitioningIn; }
	}

	//-----------------------------------------------------------------
	public AndroidBackButtonType AndroidBackButton
	{
		get; set;
	}

	//-----------------------------------------------------------------
	public bool IsDynamicHint
	{
		get{ return mIsDynamicHint;	}
	}

	//-----------------------------------------------------------------
	public string DynamicHintName
	{
		get{ return mDynamicHintName; }
	}

	//-----------------------------------------------------------------
	public void DimPage( float alpha = 0.5f )
	{
		// Covers the whole screen. Call this after SetupData, because mDialog must already exist
		// to act as its parent.
		mDimmer         = new FSprite( Name + ".Dimmer", "BlackSquare.png" );
		mDimmer.Alpha   = alpha;
		mDimmer.SetParent( mDialog );
		mDimmer.DockInside( this, InnerDock.Center, Futile.Screen.Size, 0f, 0f );
		// Keeps the dimmer behind the bubble, since it is added to mDialog after the container.
		mDimmer.MoveToBottom();                                                                                      
	}

	//-----------------------------------------------------------------
	public void SetupData( 
		bool modal, 
		float duration, 
		string avatarSprite, 
		string titleText, 
		Color titleColor, 
		string bodyText, 
		InnerDock placement, 
		string buttonText,
		float offX,
		float offY,
		bool isDynamicHint,
		string dynamicHintName,		
		Action continueAction )
	{
		bool hasAvatar = !string.IsNullOrEmpty( avatarSprite );
		bool hasTitle  = !string.IsNullOrEmpty( titleText );

		// Modal is replaced here, so the constructor's value only lasts until this call.
		Modal           = modal;
		mDuration       = duration;

		mPlacement      = placement;

		mOffX           = offX;
		mOffY           = offY;

		mIsDynamicHint  = isDynamicHint;
		mDynamicHintName= dynamicHintName;

		// Dynamic Hints don't sporadically jump around, instead they appear and disappear
		if ( mIsDynamicHint )
		{
			TransitionStyle = FUIPage.TransitionStyles.Fade;
		}

		if ( FApp.OnIPhoneX() )
		{
			if ( mPlacement == InnerDock.TopLeft ||  mPlacement == InnerDock.Left || mPlacement == InnerDock.BottomLeft )
			{
				// Shifts the bubble only while its offset is still inside the notch corner, so an
				// offset that already clears the notch is not moved twice. Right-side placements
				// do the same with a negative offset.
				if ( mOffX < FApp.GetIPhoneXCornerOffset() )
				{
					mOffX += FApp.cIPhoneXNotchSize.x;
				}
			}
			if ( mPlacement == InnerDock.TopRight || mPlacement == InnerDock.Right || mPlacement == InnerDock.BottomRight )
			{
				if ( mOffX > -FApp.GetIPhoneXCornerOffset() )
				{
					mOffX -= FApp.cIPhoneXNotchSize.x;
				}
			}
		}

		if ( Modal ) 
		{
			// Made only when modal and parented first, so it sits behind everything else and
			// catches any tap that misses the bubble.
			mScreenCollider = new FUICollider( Name + ".ScreenCollider", false );
			mScreenCollider.AddSignalPress( HandleScreenCollider );
			mScreenCollider.SetParent( this ); // No click should be able to get through without hitting the dialog
		}

		mDialog = new FNode( Name + ".Dialog" );
		mDialog.SetParent( this );


		mContainer = new FNode( Name + ".Container" );
		mContainer.SetParent( mDialog );

		// If modal by definition the player needs something important to progress through the game
		// Else it's just a hint
		if( Modal || duration < 0.0f  ) 
		{
			mBackground         = new FSlicedSprite( Name + ".Background", "FrameRoundedCorners2.png" );
			mBackgroundBorder   = new FSlicedSprite( Name + ".BackgroundBorder", "OpenPackBorder2.png" );
		}
		else
		{
			mBackground         = new FSlicedSprite( Name + ".Background", "TextBubble01.png" );
		}

		mBackground.SetParent( mContainer );
		mBackground.SetShouldSortByZ( true );


		if ( mBackgroundBorder != null )
		{
			mBackgroundBorder.SetParent( mContainer );
			mBackgroundBorder.SetShouldSortByZ( true );
		}


		// A non-modal bubble with a negative duration gets no tap area, because HandleContinue
		// would ignore the tap anyway.
		if( Modal || duration >= 0.0f  ) 
		{
			mContinueCollider           = new FUICollider( Name + ".ContinueCollider", false );
			mContinueCollider.SetParent( mContainer );
			mContinueCollider.AddSignalRelease( HandleContinueColliderRelease );
		}
		

		if ( hasTitle )
		{			
			if ( IsDynamicHint )
			{
				mTitleLabel                 = new FLabel( Name + ".Title", "DefaultStyle", titleText, 36, true, true, false );
			}
			else if ( Modal )
			{
				mTitleLabel                 = new FLabel( Name + ".Title", "DefaultStyleLight", titleText, 36, true, true, false );
			}
			else
			{
				mTitleLabel                 = new FLabel( Name + ".Title", "DefaultStyleLightStroke", titleText, 36, true, true, false );	
			}
			mTitleLabel.SetParent( mContainer );
			mTitleLabel.ClipAndWrap( true ); // We only clip the title label because it's likely to stretch the dialog way too wide if it's long
			mTitleLabel.Color           = titleColor;
		}

		mBodyLabel                  = new FLabel( Name + ".Body", "DefaultStyleLight", bodyText, 36, true, true, false );
		mBodyLabel.SetParent( mContainer );

		// Change the color of the text to black
		if( !Modal && duration >= 0.0f ) 
		{
			mBodyLabel.Color    = Color.black;
		}

		mBodyLabel.ClipAndWrap( true );

		// Avatar
		if ( hasAvatar ) 
		{
			if ( avatarSprite.Contains("HeadmasterTeach")  ) 
			{
				mAvatar                 = new FSprite( Name + ".Avatar", avatarSprite );
				mAvatar.SetParent( mContainer );

				// These two head sprites are placed directly, without a holder or frame. The width
				// is added to the bubble width in LayoutPage.
				mAvatarSize      = new Vector2( 210f, 256f );

			}
			else if ( avatarSprite.Contains("HeadmasterHead") ) 
			{
				mAvatar                 = new FSprite( Name + ".Avatar", avatarSprite );
				mAvatar.SetParent( mContainer );

				mAvatarSize      = new Vector2( 188f, 256f );
			}
			else
			{
				// Sprite may be larger than the frame so we need to be able to mask it off
				mAvatarHolder       = new FNode(Name + ".AvatarHolder");
				mAvatarHolder.SetParent( mContainer );
				mAvatarHolder.ClipToExtents = true;

				mAvatar                 = new FSprite( Name + ".Avatar", avatarSprite );
				mAvatar.SetParent( mAvatarHolder );

				mAvatarFrame            = new FSlicedSprite( Name + ".AvatarFrame", "FrameAvatar.png" );
				mAvatarFrame.SetParent( mContainer );

				// The avatar is wider than its frame (206 vs 176), so the holder's clip trims the
				// sides.
				mAvatarFrameSize    = new Vector2( 176f, 176f );
				mAvatarSize         = new Vector2( 206f, 176f );

				// The "ManualHint" hint gets a larger frame and avatar. The same name also skips
				// the never-show toggle further down.
				if ( IsDynamicHint && DynamicHintName == "ManualHint" )
				{
					mAvatarFrameSize    = new Vector2( 212f, 212f );
					mAvatarSize         = new Vector2( 248f, 212f );
				}
			}
		}

		if ( Modal )
		{			
			mButtonContinueHighlight    = new FGameObjectNode( "Prefabs/UI/FXConversationNextHighlight" );
			mButtonContinueHighlight.SetParent( mContainer );

			mButtonContinue             = new FUIButton( Name + ".ContinueButton" );
			mButtonContinue.SetParent( mContainer );
			mButtonContinue.SetBackground( "SpindleButtonGreen.png" );

			// Falls back to the localized "NextButton" text when no label is given.
			string text                 =  string.IsNullOrEmpty( buttonText ) ? FLoc.GetString( "NextButton" ) : buttonText;
			mButtonContinue.SetText( text, "DefaultStyleStroke", 36f );
			mButtonContinue.AddHandleRelease( HandleContinueButtonRelease );
		}

		// Add close and never show again buttons
		if ( IsDynamicHint )
		{
			// On a dynamic hint, a press anywhere on the bubble dismisses it, as the close button
			// does.
			mDialogCollider = new FUICollider( "DynamicHint.Dialog.Collider", false );
			mDialogCollider.AddSignalPress( HandleDialogCollider );
			mDialogCollider.SetParent( mContainer );

			mButtonClose                = new FUIButton( Name + ".CloseButton" );
			mButtonClose.SetBackground( "SpindleButtonClose.png" );

			mButtonClose.WantsFocus     = true;
			mButtonClose.AddHandleRelease( HandleCloseButton );
			mButtonClose.SetParent( mContainer );

			// Don't bother with these
			if ( DynamicHintName != "ManualHint" )
			{
				mNeverShowThisDynamicHintButton = FUI.Buttons.AllocateToggleButton( "DynamicHint.NeverShowAgain", false, 28, 448, 8, HandleNeverShowButton, FColorNames.Get( "UIEmphasis" ), false, false );
				mNeverShowThisDynamicHintButton.SetParent( mContainer );

				if ( FApp.OnMobile() )
				{
					// Doubles the hit area of the checkbox only. The visual size is unchanged.
					mNeverShowThisDynamicHintButton.ColliderScale = new Vector2( 2.0f, 2.0f );// With touch we need a larger target
				}
			}
		}

		// Allow the next frame to be changed after we've been created
		mTransitionOutAction = continueAction;
	}

	//-----------------------------------------------------------------
	protected void HandleNeverShowButton( FUIButton button, FTouch touch )
	{
		FUIToggleButton btn = (FUIToggleButton)button;

		if ( FApp.PlayerData != null && btn != null && !string.IsNullOrEmpty( mDynamicHintName ))
		{
			if ( btn.Checked )
			{
				FApp.PlayerData.AddDynamicHintsToNeverShowAgainList( mDynamicHintName );
			}
			else
			{
				FApp.PlayerData.RemoveDynamicHintsFromNeverShowAgainList( mDynamicHintName );
			}

			FApp.PlayerData.Save();
		}
	}

	//-----------------------------------------------------------------
	protected void HandleCloseButton( FUIButton button, FTouch touch )
	{
		if ( FApp.PageVisWorld != null )
		{
			FApp.PageVisWorld.DismissDynamicDialog = true;
		}
	}

	//-----------------------------------------------------------------
	protected void HandleDialogCollider( FUICollider collider, FTouch touch )
	{
		if ( FApp.PageVisWorld != null )
		{
			FApp.PageVisWorld.DismissDynamicDialog = true;
		}
	}


	// Used by the tooltips - so the tooltip can control what pressing 'Next' really means
	public void SetCloseAction( Action a )
	{
		mTransitionOutAction = a;
	}

	//-----------------------------------------------------------------
	public override void LayoutPage()
	{
		base.LayoutPage();

		// Base sizes: bubble 752x256, title 706x48, body 706x164.
		Vector2 containerSize       = new Vector2( 752f, 256f );

		Vector2 labelSize           = new Vector2( 706f, 48f );
		Vector2 btnSize             = new Vector2( 240f, 96f );
		Vector2 bodySize            = new Vector2( labelSize.x, 172f - 8);

		Vector2 bgSize              = containerSize;

		float screenHeight          = Futile.Screen.Size.y;
		float screenPaddingY        = 0.0f;

		// For the arrow image
		float extraPaddingLeftRight = 32.0f;

		// A craptastic attempt to fix some layout issues when the arrow is there
		float arrowYOffsetHack      = 0.0f;

		float offsetX = mOffX;
		float offsetY = mOffY;

		// Take into account safe area for the rest of the game but have the visual world dialogs overlap the chat
		if ( FApp.VisWorld != null && FApp.PageVisWorld != null )
		{
			// Top placement skips the world safe area and uses a fixed -10 pad, so the bubble sits
			// against the upper nav.
			if ( mPlacement != InnerDock.Top )
			{
				FApp.PageVisWorld.GetDialogSafeArea( out screenHeight, out screenPaddingY );
			}
			else
			{
				// with the upper nav
				screenPaddingY  = -10.0f;
			}
		}

		// Layout our basic structure (dialog and container)
		mDialog.DockInside( this, InnerDock.TopLeft, Futile.Screen.Size.x, screenHeight, 0f, screenPaddingY );

		// Layout our modal screen to be full screen (very straightforward)
		if ( mScreenCollider != null )
		{
			mScreenCollider.DockInside( this, InnerDock.Center, Futile.Screen.Size, 0.0f, 0.0f );
		}

		float directionMultiplier = 1;

		InnerDock avatarDock    = InnerDock.Left;
		InnerDock titleDock     = InnerDock.TopRight;

		// If we're placed on the right side switch the layout around
		if ( mPlacement == InnerDock.TopRight || 
			 mPlacement == InnerDock.Right || 
			 mPlacement == InnerDock.BottomRight )
		{
			directionMultiplier = -1;
			avatarDock          = InnerDock.Right;
			titleDock           = InnerDock.TopLeft;
		}

		// Calculate the size of the bubble to make everything fit - including the avatar if we will have one

		if ( mAvatar != null )
		{
			// An avatar widens the bubble. For example, 752 + 206 = 958 for a framed avatar.
			bgSize.x += mAvatarSize.x;
		}

		if ( mContinueCollider != null )
		{
			// Docked before the dynamic-hint height is added, so this tap area keeps the height
			// without the 48 button row.
			mContinueCollider.DockInside( mContainer, InnerDock.Center, bgSize, 0.0f, 0.0f );
		}

		if ( IsDynamicHint )
		{
			// Adds a 48-high row for the close button and toggle, and drops the avatar to the
			// bottom corner to clear the row.
			bgSize.y        += 48; // Buttons
			if ( avatarDock == InnerDock.Left )
			{
				avatarDock   = InnerDock.BottomLeft;
			}
			else
			{
				avatarDock   = InnerDock.BottomRight;
			}
			arrowYOffsetHack = 16.0f;
		}


		// Position the container - in the center of the dialog for now
		mContainer.DockInside( mDialog, mPlacement, bgSize, offsetX, offsetY );

		// We just fit the background to the container so we can turn it around just by flipping it (nice and simple)
		mBackground.DockInside( mContainer, InnerDock.Center, bgSize, 0.0f, 0.0f );
		// Mirroring the bubble sprite turns its arrow toward the avatar side.
		mBackground.ScaleX  = directionMultiplier;

		if ( mBackgroundBorder != null )
		{
			// The border is 16 larger on each side, so it frames the background.
			mBackgroundBorder.DockInside( mContainer, InnerDock.Center, bgSize + new Vector2( 32.0f, 32.0f ), 0.0f, 0.0f );
			mBackgroundBorder.ScaleX  = directionMultiplier;
		}

		if ( mDialogCollider != null )
		{
			mDialogCollider.DockInside( mContainer, InnerDock.Center, bgSize, 0.0f, 0.0f );
		}

		if ( mButtonClose != null )
		{
			mButtonClose.DockInside( mContainer, InnerDock.TopLeft, new Vector2( 64.0f, 64.0f ), 8.0f, -10.0f );
		}
			
		// Make the *never show again* fit within the width of the object
		if ( mNeverShowThisDynamicHintButton != null )
		{
			// Centres the checkbox (40), gap (12) and label under the body. For example, with a
			// 300-wide label: (706 - 40 - 12 - 300) / 2 = 177.
			float val = ( bodySize.x - 40.0f - 12.0f - mNeverShowThisDynamicHintButton.Label.TextWidth ) / 2.0f;
			mNeverShowThisDynamicHintButton.DockOutside( mBodyLabel, OuterDock.BottomLeft, new Vector2( 40.0f, 40.0f ), val, -8.0f );
		}			

		// Which basically just offsets the text enough so it looks like it's more centered in the middle of the avatar than the centre 
		// of the dialog bubble
		float bodyPadX = -( containerSize.x - labelSize.x ) / 2.0f;
		float bodyPadY = -( containerSize.y - labelSize.y - bodySize.y ) / 2.0f;

		// in the case of the buttons, the tick for text gets clipped, this was a fast hack to fix it (since we have an overriden size we can just fix it here)
		if ( IsDynamicHint && mNeverShowThisDynamicHintButton == null )
		{
			bodySize.y      += 48; // Buttons
			bodyPadY        -= 8;
			extraPaddingLeftRight += 28.0f;
			arrowYOffsetHack += 8.0f;
		}

		if ( mTitleLabel != null )
		{			
			mTitleLabel.DockInside( mContainer, titleDock, labelSize, bodyPadX * directionMultiplier, bodyPadY );	
			mBodyLabel.DockOutside( mTitleLabel, OuterDock.Bottom, bodySize );
		}
		else
		{
			// With no title, the body also takes the title's height: 164 + 48 = 212.
			mBodyLabel.DockInside(  mContainer, titleDock,  bodySize.x,  bodySize.y + labelSize.y,  bodyPadX * directionMultiplier,  bodyPadY );
		}

		// Avatar?
		if ( mAvatar != null )
		{			
			if ( mAvatarFrame != null && mAvatarHolder != null )
			{
				mAvatarHolder.DockInside( mContainer, avatarDock, mAvatarFrameSize, extraPaddingLeftRight * directionMultiplier, arrowYOffsetHack );
				mAvatar.DockInside( mAvatarHolder, InnerDock.Center, mAvatarSize );
				mAvatarFrame.DockInside( mAvatarHolder, InnerDock.Center, mAvatarFrameSize );
			}
			else
			{
				mAvatar.DockInside( mContainer, avatarDock, mAvatarSize, extraPaddingLeftRight * directionMultiplier, arrowYOffsetHack );
				// Only the unframed head sprites are mirrored. A framed avatar keeps its facing.
				mAvatar.ScaleX = directionMultiplier;
			}
		}

		if ( mButtonContinue != null )
		{
			// Dialogs along the bottom get the continue button above them
			if ( mPlacement == InnerDock.BottomLeft || mPlacement == InnerDock.Bottom || mPlacement == InnerDock.BottomRight )
			{
				// Keeps the button on screen for bubbles placed along the bottom edge.
				mButtonContinue.DockOutside( mContainer, OuterDock.Top, btnSize ); 
			}
			else
			{
				mButtonContinue.DockOutside( mContainer, OuterDock.Bottom, btnSize );
			}
		}

		// Positions changed without a redraw, so the whole tree is marked for refresh.
		MarkDirtyRecursive();
	}

	//-----------------------------------------------------------------
	protected Vector2 GetTransitionPosition()
	{
		switch( mPlacement ) 
		{
		case InnerDock.TopLeft:
		case InnerDock.Left:
		case InnerDock.BottomLeft:
			// Off screen left
			return( new Vector2( -mDialog.Extents.size.x / 2.0f - mContainer.Extents.size.x - 1.0f, mContainer.Position.y ) );

		case InnerDock.TopRight:
		case InnerDock.Right:
		case InnerDock.BottomRight:
			// Off screen right
			return( new Vector2( mDialog.Extents.size.x / 2.0f + mContainer.Extents.size.x + 1.0f, mContainer.Position.y ) );

		case InnerDock.Top:
			// Top Middle
			return( new Vector2( mContainer.Position.x, mDialog.Extents.size.y / 2.0f + mContainer.Extents.size.y + 1.0f ) );

		case InnerDock.Bottom:
			// Bottom Middle
			return( new Vector2( mContainer.Position.x, -mDialog.Extents.size.y / 2.0f - mContainer.Extents.size.y - 1.0f ) );
		default:
			return mContainer.Position;
		}
	}

	//-----------------------------------------------------------------
	public override void TransitionIn() 
	{
		// We don't know how big we're going to be so we need to see the page update.....
		if ( FApp.PageVisWorld != null && FApp.PageVisWorld.OnStage )
		{
			// AdjustDialog may move the container, so the on-screen and off-screen positions are
			// read after it.
			FApp.PageVisWorld.AdjustDialog( this ); // We don't know how big we will be so we can't position right until it's updated at least once
		}


		float duration          = cLetterboxAnimTime;
		Vector2 transOffPos     = GetTransitionPosition();
		Vector2 transInPos      = mContainer.Position;

		// determine the position of the background when all is calm - this is the position it should go back to when something happens
		mExtentDest             = GetRectInScreenSpace( mContainer ); 

		// Starts hidden for both styles. The fade style tweens only alpha and leaves the position
		// as it is.
		mContainer.Alpha        = 0.0f;
		mTransitioningIn        = true;
	
		if ( TransitionStyle == FUIPage.TransitionStyles.Fade )
		{
			FEntityActionSequence action = new FEntityActionSequence(
				new FEntityActionSpawn(
					new FEntityActionTweenPropertyToFloat( duration, "Alpha", 1.0f ) ),
				new FEntityActionCallMethod( () =>
					{
						TransitionInDone();
					}, false ) );

			mContainer.AddAction( action );
		}
		else
		{
			mContainer.Position     = transOffPos;

			FEntityActionSequence action = new FEntityActionSequence(
				new FEntityActionSpawn(
					new FEntityActionTweenPropertyToFloat( duration, "Alpha", 1.0f ),
					new FEntityActionTweenPropertyToVector2( duration, "Position", transInPos ) ),
				new FEntityActionCallMethod( () =>
					{
						TransitionInDone();
					}, false ) );

			mContainer.AddAction( action );
		}
	}

	//-----------------------------------------------------------------
	protected void TransitionInDone()
	{
		mTransitioningIn    = false;

		if ( Modal && mButtonContinue != null )
		{
			DoHighlightFX();
		}
	}

	//-----------------------------------------------------------------
	protected void DoHighlightFX()
	{
		// a bit of bling for context
		mButtonContinueHighlight.DockInside(mButtonContinue, InnerDock.Center, mButtonContinue.Extents.size );											
		// Draws the highlight behind the button it surrounds.
		mButtonContinueHighlight.MoveToBottom();	
	}

	//-----------------------------------------------------------------
	public override void TransitionOut() 
	{
		float duration          = 0.25f;
		Vector2 transOffPos     = GetTransitionPosition();

		mContainer.Alpha        = 1.0f;

		// Set before the animation starts, and nothing here clears it, since the page is removed
		// at the end.
		TransitionOutInProgress = true;

		FEntityAction anim = new FEntityActionSpawn( 
			new FEntityActionTweenPropertyToFloat( duration, "Alpha", 0.0f ),
			new FEntityActionTweenPropertyToVector2( duration, "Position", transOffPos ) );

		FEntityActionSequence fullAnim = null;

		// The order is: slide and fade, then run the close action if one is set, then remove the
		// page. The action therefore runs while the page is still on the HUD.
		if ( mTransitionOutAction == null )
		{
			fullAnim = new FEntityActionSequence(
				anim,
				new FEntityActionCallMethod( () =>
					{
						FApp.HUD.RemovePage( this );
					}, false )
			);			
		}
		else
		{
			fullAnim = new FEntityActionSequence( 
				anim,
				new FEntityActionCallMethod( mTransitionOutAction, false ),
				new FEntityActionCallMethod( () =>
					{
						FApp.HUD.RemovePage( this );
					}, false )
			);			
		}

		mContainer.AddAction( fullAnim );
	}

	//-----------------------------------------------------------------
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();

		// Lets the dynamic hint system know this hint is on show, so it does not remove it.
		TransitionIn();

		// If it's a dynamic hint let the dynamic hint system know that we're on show so it doesn't nuke us
		if ( IsDynamicHint && !string.IsNullOrEmpty( DynamicHintName ) && FApp.VisWorld != null && FApp.VisWorld.DynamicHints != null )
		{
			FApp.VisWorld.DynamicHints.NotifyDialogAddedToStage( DynamicHintName );
		}
	}

	//-----------------------------------------------------------------
	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();

	}

	//-----------------------------------------------------------------
	protected override void HandleUpdate()
	{
		base.HandleUpdate();

		// Only timed non-modal bubbles count down. The timer stops at the duration, so the timeout
		// fires HandleContinue once.
		if ( !Modal && mDuration >= 0.0f && mDurationTimer < mDuration )
		{
			mDurationTimer += Time.deltaTime;

			if( mDurationTimer >= mDuration )
			{
				HandleContinue();
			}
		}
	}

	//-----------------------------------------------------------------
	public void ScreenResized()
	{
		UpdatePlacement( mPlacement );
	}

	//-----------------------------------------------------------------
	public override bool HandleInput()
	{
		// Return acts as Continue and consumes the input, even when HandleContinue then ignores
		// it.
		if ( Input.GetKeyDown( KeyCode.Return ) )
		{
			HandleContinue();
			return true;
		}
		return false;
	}

	//-----------------------------------------------------------------
	protected void HandleContinueButtonRelease( FUIButton button, FTouch touch )
	{
		HandleContinue();
	}

	//-----------------------------------------------------------------
	protected void HandleContinueColliderRelease( FUICollider button, FTouch touch )
	{		
		HandleContinue();
	}

	//-----------------------------------------------------------------
	protected void HandleContinue()
	{
		// mPressed makes Continue one-shot, so extra taps, the timeout and the Return key cannot
		// start a second TransitionOut. Input during the slide-in is dropped.
		if ( mPressed || mTransitioningIn )
		{
			return;
		}

		// If we're not modal and no duration then pressing will do nothing
		if ( !Modal && mDuration < 0.0f )
		{
			return;
		}

		mPressed            = true;

		// Play this 'click' noise
		FApp.SoundManager.PlaySoundSet( "UIButton" );

		if ( mButtonContinueHighlight != null )
		{
			// Removes the idle highlight before the bubble leaves, so it does not animate out with
			// it.
			mButtonContinueHighlight.Unparent();	
		}	

		TransitionOut();
	}


	//-----------------------------------------------------------------
	public void HandleScreenCollider( FUICollider collider, FTouch touch )
	{		
		Flash();		
	}

	//-----------------------------------------------------------------
	protected void Flash()
	{
		if ( mButtonContinue == null || mPressed || mTransitioningIn )
		{
			return;
		}

		// Loading it here makes FX ensure that this dialog only shows up when needed
		if ( mButtonSuckHighlight == null )
		{
			mButtonSuckHighlight        = new FGameObjectNode( "Prefabs/UI/FXConversationSuckHighlight" );
		}

		// The OnStage check stops a second tap from restarting an effect that is still running.
		// The effect removes itself after 0.5 s.
		if ( mButtonSuckHighlight != null && !mButtonSuckHighlight.OnStage )
		{
			mButtonSuckHighlight.SetParent( mContainer );

			mButtonSuckHighlight.DockInside(mButtonContinue, InnerDock.Center, new Vector2( 96.0f, 96.0f ) );							

			// Destroy it after a tiny amount
			FEntityActionSequence fxDestroyAction = new FEntityActionSequence(
				new FEntityActionDelay( 0.5f ),
				new FEntityActionCallMethod( () =>
					{
						mButtonSuckHighlight.Unparent();
					}, false )
			);
			mButtonSuckHighlight.AddAction( fxDestroyAction );

			// Keeps the button drawn above the effect.
			mButtonContinue.MoveToTop();
		}
	}

	//-----------------------------------------------------------------
	public bool IsOverlapping( Rect r )
	{
		if ( mContainer != null )
		{
			Rect p  = GetRectInScreenSpace( mContainer );
			if ( p.Overlaps( r ) )
			{
				return true;
			}
		}

		if ( mButtonContinue != null )
		{
			Rect p  = GetRectInScreenSpace( mButtonContinue );
			if ( p.Overlaps( r ) )
			{
				return true;
			}
		}

		// Extents might be different from the container size due to arrows pointing at objects
		if ( mExtentDest.Overlaps( r ) )
		{
			return true;
		}

		return false;
	}

	//-----------------------------------------------------------------
	public bool WithinScreen()
	{
		if ( mContainer != null )
		{
			Rect r = GetRectInScreenSpace( mContainer );
			if ( !IsInScreen( r ) )
			{
				return false;
			}
		}

		if ( mButtonContinue != null )
		{
			Rect r = GetRectInScreenSpace( mButtonContinue );
			if ( !IsInScreen( r ) )
			{
				return false;
			}
		}

		// Extents might be different from the container size due to arrows pointing at objects
		if ( !IsInScreen( mExtentDest ) )
		{
			return false;
		}

		return true;
	}

	//-----------------------------------------------------------------
	protected bool IsInScreen(Rect r)
	{
		if ( Futile.Screen == null )
		{
			return false;
		}
		bool retVal = Futile.Screen.WithinScreen( r.xMin, r.yMin ) && 
					  Futile.Screen.WithinScreen( r.xMin, r.yMax ) &&
					  Futile.Screen.WithinScreen( r.xMax, r.yMin ) && 
					  Futile.Screen.WithinScreen( r.xMax, r.yMax ); 
		return retVal;
	}

	//-----------------------------------------------------------------
	protected void UpdateOffset(InnerDock oldPlacement, InnerDock newPlacement)
	{
		// If there isn't an offset in the first place then don't bother
		if ( mOffX == 0.0f && mOffY == 0.0f )
		{
			return;
		}

		// Check if we're going to switch the Offset to the Y axis
		if ( oldPlacement == InnerDock.Bottom || oldPlacement == InnerDock.BottomLeft || oldPlacement == InnerDock.BottomRight )
		{
			if ( newPlacement == InnerDock.Top || newPlacement == InnerDock.TopLeft || newPlacement == InnerDock.TopRight )
			{
				mOffY *= -1;
			}
		}
		// Check if we're going to switch the Offset to the Y axis
		if ( oldPlacement == InnerDock.Top || oldPlacement == InnerDock.TopLeft || oldPlacement == InnerDock.TopRight )
		{
			if ( newPlacement == InnerDock.Bottom || newPlacement == InnerDock.BottomLeft || newPlacement == InnerDock.BottomRight )
			{
				mOffY *= -1;
			}
		}
		// Check if we're going to switch the Offset to the X axis
		if ( oldPlacement == InnerDock.Left || oldPlacement == InnerDock.TopLeft || oldPlacement == InnerDock.BottomLeft )
		{
			if ( newPlacement == InnerDock.Right || newPlacement == InnerDock.TopRight || newPlacement == InnerDock.BottomRight )
			{
				mOffX *= -1;
			}
		}
		// Check if we're going to switch the Offset to the X axis
		if ( oldPlacement == InnerDock.Right || oldPlacement == InnerDock.TopRight || oldPlacement == InnerDock.BottomRight )
		{
			if ( newPlacement == InnerDock.Left || newPlacement == InnerDock.TopLeft || newPlacement == InnerDock.BottomLeft )
			{
				mOffX *= -1;
			}
		}				
	}

	//-----------------------------------------------------------------
	public void UpdatePlacement( InnerDock dock )
	{
		// Was there an offset
		UpdateOffset( mPlacement, dock );

		// Okay make sure we're pointing from another quadrent in the right way the offset still points back to where we want
		mPlacement = dock; 

		// Fit within the place we should be and then figure out where the extents are so when we animate back again it looks cool
		LayoutPage();
		// Clears any tweened position so the rect below is the resting place.
		mContainer.ClearPosition();
		mExtentDest         = GetRectInScreenSpace( mContainer );
	}

	//-----------------------------------------------------------------
	internal void SetUpCustomButtons( FTeachingDialogueCustomButtons dialog )
	{
		dialog.Button0.SetParent( mContainer );
		dialog.Button0.DockOutside( mContainer, OuterDock.Bottom, new Vector2( 300f, 96f ), -250.0f, 0.0f );
		dialog.Button0.AddHandleRelease( HandleContinueButtonRelease );

		// if custom behaviour we assume we have two buttons - a *yeah go away* button and a *thanks we want to turn the video off button*
		if ( dialog.Button1 != null )
		{
			dialog.Button1.SetParent( mContainer );
			dialog.Button1.DockOutside( mContainer, OuterDock.Bottom, new Vector2( 300f, 96f ), 250.0f, 0.0f );

			// Remove the default continue button
			mButtonContinue.Unparent();
			mButtonContinueHighlight.Unparent();
			mButtonContinue           = null;
			mButtonContinueHighlight  = null;
		}
		else
		{
			mButtonContinue.DockOutside( mContainer, OuterDock.Bottom, new Vector2( 300f, 96f ), 250.0f, 0.0f );
		}
	}

	//-----------------------------------------------------------------
	protected Rect GetRectInScreenSpace( FNode node )
	{
		// Global screen space extents of our dialog to save hassle of having to worry about parents
		Vector2 min = Vector2.zero;
		Vector2 max = Vector2.zero;
		node.CalculateExtentsInScreenSpace( ref min, ref max, false );
		return Rect.MinMaxRect( min.x, min.y, max.x, max.y );
	}
}
