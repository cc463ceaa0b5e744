/*
 * Shows a status line over a stretched background, optionally with an animated trailing ellipsis.
 * SetText sets the base text and UseDots toggles the ellipsis. A per-frame update, registered only
 * while the node is on the stage, rewrites the label every half second. Joining the stage also
 * lays out the label and fades the node in.
 */
using UnityEngine;

public class FMatchmakingPlayerCount : FNode {

    public static Vector2 cDefaultSize = new Vector2( 500, 72 );

    protected const int cDotBoxWidth = 30;
    protected const int cBoxMargin = 10;
    protected const float cDefaultDotInterval = 0.5f;

    protected FSlicedSprite mBG;
    protected FLabel mPlayerCount;
    protected string mBaseString;
    protected bool mUseDots;
    protected int mNumDots;
    protected float mLastDotUpdate;

    public FMatchmakingPlayerCount( string name ) : base( name ) {

        mBG = new FSlicedSprite( Name + ".Background", "TextBackTitle.png" );
        mBG.ExpandToFill( this );
        mBG.SetParent( this );

        mPlayerCount = new FLabel( Name + ".Label", "DefaultStyle", string.Empty );
        mPlayerCount.Color = FColorNames.Get( "UIDetail" );
        mPlayerCount.Justify(Sides.Left, Sides.CenterY);
        mPlayerCount.SetParent( this );
    }

    public void Layout() {
        LayoutText( Vector2.zero );
    }

    public void LayoutText( Vector2 offset ) {
        // The label keeps a 10-unit margin on each side, so its width is the node width minus 20.
        mPlayerCount.DockInside( this, InnerDock.Center, Extents.width - cBoxMargin * 2, Extents.height, offset );
    }

    public override void HandleAddedToStage() {
        base.HandleAddedToStage();

        Layout();

        AddAction( new FEntityActionSpawn(
            new FEntityActionTweenPropertyToFloat( 0.3f, "Alpha", 0, 1, GoEaseType.Linear )
        ) );

        // Removing first keeps a repeated stage entry from registering the handler twice.
        Futile.Instance.RemoveSignalUpdate( HandleUpdate );
        Futile.Instance.AddSignalUpdate( HandleUpdate );
    }

    public override void HandleRemovedFromStage() {
        Futile.Instance.RemoveSignalUpdate( HandleUpdate );

        base.HandleRemovedFromStage();
        RemoveAllActions();
    }

    protected override void HandleUpdate() {
        base.HandleUpdate();

        if ( HasParent && mUseDots && Time.time - mLastDotUpdate >= cDefaultDotInterval ) {
            // The count cycles 1, 2, 3, 0 on each half-second tick, so a base of "Wait" shows
            // "Wait." through "Wait..." and then the bare text.
            mNumDots++;
            if ( mNumDots > 3 ) {
                mNumDots = 0;
            }

            string text = mBaseString;

            for ( int i = 0; i < mNumDots; ++i ) {
                text += ".";
            }

            mPlayerCount.Text = text;

            mLastDotUpdate = Time.time;
        }
    }

    public void SetText( string text ) {
        if ( mBaseString != text ) {
            mBaseString = text;
            // The new text is shown without dots; if dots are on, the next tick appends them
            // again.
            mPlayerCount.Text = text;
        }
    }

    public void UseDots( bool use ) {
        if ( use == mUseDots ) {
            return;
        }

        mUseDots = use;
        // Restarting the count and the timer makes the first dot appear a full interval after dots
        // are switched on.
        mNumDots = 0;
        mLastDotUpdate = Time.time;
    }
}
