/*
 * Shows a duel between two avatars placed on either side of the node's centre, with a swords
 * sprite added over them during the spawn animation. Layout runs on joining the stage and records
 * the current Scale, which the punch animation returns to. The spawn sequence pops the swords in,
 * punches the node's scale, then makes one randomly chosen avatar lose; Init resets the node for
 * reuse.
 */
using UnityEngine;

/**
 * Holder node that contains two opponent avatar nodes and the sword icon between them
 * The icon scales in from 1.5 to 1.0 on spawn, and a punch scale is applied before the loser is chosen
 */
public class FMatchmakingDuelHolder : FMatchmakingAvatarEventNode {

    public static readonly float cMarginX = 32;
    public static readonly Vector2 cSize = FMatchmakingAvatarHolder.cIconSize + new Vector2(cMarginX, 0);

    protected FMatchmakingAvatarHolder mAvatar1;
    protected FMatchmakingAvatarHolder mAvatar2;
    protected FSprite mSwords;
    protected float mStartScale = 1;

    public FMatchmakingDuelHolder( string name, string avatar1, string avatar2 ) : base( name ) {

        SetExtents( -cSize.x / 2, cSize.y / 2, cSize.x, cSize.y );

        mAvatar1 = new FMatchmakingAvatarHolder( Name + ".AvatarSprite", avatar1, false );
        mAvatar1.SetParent( this );

        mAvatar2 = new FMatchmakingAvatarHolder( Name + ".AvatarSprite", avatar2, false );
        mAvatar2.SetParent( this );

        // The swords sprite is created unparented, so it stays hidden until DoSpawnAnim attaches
        // it.
        mSwords = new FSprite( Name + ".AvatarOverlay", "SpindleButtonMultiplayer.png" );
    }

    public void Init( string avatar1, string avatar2 ) {
        RemoveAllActions();

        mAvatar1.Init( avatar1, false );
        mAvatar2.Init( avatar2, false );

        // Detaching the swords hides them again until the next spawn animation reattaches them.
        mSwords.Unparent();
    }

    public void Layout() {
        // Captured so DoPunchScale scales relative to the layout scale; it stays 1 if Layout never
        // ran.
        mStartScale = Scale;

        Vector2 avatarSize = FMatchmakingAvatarHolder.cIconSize;
        float halfMargin = cMarginX / 2;
        float halfIcon = avatarSize.x / 2;

        // The avatars are offset from the centre by minus and plus half an icon width plus half
        // the margin, so with a 32 margin their centres are iconWidth + 32 apart.
        mAvatar1.DockInside( this, InnerDock.Center, avatarSize, -halfIcon - halfMargin );
        mAvatar2.DockInside( this, InnerDock.Center, avatarSize, halfIcon + halfMargin );

        mSwords.DockInside( this, InnerDock.Center, new Vector2( 128, 128 ) );
        mSwords.MoveToTop();
    }

    public override void HandleAddedToStage() {
        base.HandleAddedToStage();

        Layout();
    }

    public override void HandleRemovedFromStage() {
        base.HandleRemovedFromStage();
    }

    public override void DoSpawnAnim() {
        FEntityActionSequence seq = new FEntityActionSequence(
            new FEntityActionDelay( 0.5f ),
            new FEntityActionCallMethod( delegate {
                mSwords.SetParent( this );
                // The swords shrink from 1.5 to 1.0 over 0.15 s, which the following 0.15 s delay
                // waits out before the punch.
                mSwords.AddAction( new FEntityActionTweenPropertyToFloat( 0.15f, "Scale", 1.5f, 1.0f, GoEaseType.CircIn ) );
            }, false ),
            new FEntityActionDelay( 0.15f ),
            new FEntityActionCallMethod( DoPunchScale ),
            new FEntityActionCallMethod( DecideDuel )
        );
        base.AddAction( seq );
    }

    public void DecideDuel() {
        FRandom rn = FRandom.Generic;
        // A coin flip picks which avatar loses.
        FMatchmakingAvatarHolder selected = rn.RandBool() ? mAvatar1 : mAvatar2;
        selected.Lose();
    }

    /// <summary>
    /// Dips to 80% of mStartScale over 0.15 s and springs back over 0.2 s, so with mStartScale 1
    /// the scale goes 1 to 0.8 to 1.
    /// </summary>
    public void DoPunchScale() {
        FEntityActionSequence seq = new FEntityActionSequence(
            new FEntityActionSequence(
                new FEntityActionTweenPropertyToFloat( 0.15f, "Scale", mStartScale, mStartScale * 0.8f, GoEaseType.QuadOut ),
                new FEntityActionTweenPropertyToFloat( 0.2f, "Scale", mStartScale * 0.8f, mStartScale, GoEaseType.BackOut )
            )
        );
        base.AddAction( seq );
    }
}
