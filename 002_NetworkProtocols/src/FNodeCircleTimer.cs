/*
 * Shows a countdown as a radial wipe over an optional background, with an optional number label.
 * Setup supplies the total duration and a callback that reports the time remaining. While the node
 * is on the stage, each frame reads that callback, sets the wipe to the remaining fraction and
 * pops the label whenever its whole-second value changes.
 */
using UnityEngine;
using System;

public class FNodeCircleTimer : FNode {
	
	protected FSprite mBackground;
	protected FRadialWipeSprite mForeground;
	protected FLabel mText;
	
	protected Func<Fix64> mGetRemaining;
	protected Fix64 mDuration = Fix64.Zero;
	
	protected bool mShowTimerSprite;

	public FNodeCircleTimer( string name, Vector2 size, string backgroundSprite, string foregroundSprite, string font, float pointSize, bool showTimerText ) : base( name ) {
		
		if ( !string.IsNullOrEmpty( backgroundSprite ) ) {
			mBackground = new FSprite( backgroundSprite );
			mBackground.SetParent( this );
			mBackground.DockInside( this, InnerDock.Center, size, 0, 0 );
		}
		
		if ( !string.IsNullOrEmpty( foregroundSprite ) ) {
			mForeground = new FRadialWipeSprite( foregroundSprite, false, 0.0f, 1.0f );
			mForeground.SetParent( this );
			mForeground.DockInside( this, InnerDock.Center, size, 0, 0 );
		}
		
		if ( showTimerText ) {
			mText = new FLabel( font, "0", pointSize, true, showTimerText );
            mText.SetParent( this );
            mText.Color = FColorNames.Get( "TurnTimerCountdown" );
			mText.DockInside( this, InnerDock.Center, size, -4, -4 );
		
		}
	}
	
	public override void HandleAddedToStage() {
		base.HandleAddedToStage();
		// Removing before adding stops a repeated stage add from registering the update handler
		// twice.
		Futile.Instance.RemoveSignalUpdate( HandleUpdate );
		Futile.Instance.AddSignalUpdate( HandleUpdate );
		
	}

	public override void HandleRemovedFromStage() {
		base.HandleRemovedFromStage();
		Futile.Instance.RemoveSignalUpdate( HandleUpdate );
	}
	
	protected override void HandleUpdate() {
		base.HandleUpdate();
		
		// Nothing updates until Setup has stored a positive duration. Example: 2.3 remaining out
		// of 10 gives a wipe of 0.23 and the label "3".
		if ( mDuration > Fix64.Zero ) {
			Fix64 ratio = GetRemaining() / mDuration;
			
			if ( mForeground != null ) {
				mForeground.percentage = (float)ratio;
			}
			
			if ( mText != null ) {
				string newText = Fix64.CeilToInt( GetRemaining() ).ToString();
				
				// On each change, the label scales in from 0 over 0.3 s and then fades out over
				// 0.5 s.
				if ( newText != mText.Text ) {
					mText.Alpha = 1.0f;
					FEntityActionSequence action = new FEntityActionSequence(
						new FEntityAction[] {
							new FEntityActionTweenPropertyToFloat( 0.3f, "Scale", 0.0f, 1.0f, GoEaseType.BackOut ),
							new FEntityActionTweenPropertyToFloat( 0.5f, "Alpha", 1.0f, 0.0f, GoEaseType.QuadIn )
						}
					);
					mText.AddAction( action );
				}
				
				mText.Text = newText;
			}
		}
	}
	
	public bool Setup( Fix64 duration, Func< Fix64 > getRemaining ) {
		
		// Rejected input leaves any earlier duration and callback in place.
		if ( duration < Fix64.Epsilon || getRemaining == null ) {
			return false;
		}
		
		mDuration = duration;
		mGetRemaining = getRemaining;

		return true;
	}
	
	protected Fix64 GetRemaining() {
		if ( mGetRemaining == null ) {
			return Fix64.Zero;
		}
		
		return mGetRemaining();
	}
	
}
