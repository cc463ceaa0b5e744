/*
 * Shows one matchmaking avatar with a generated player name beneath it. A skull overlay is created
 * up front but attached only when Lose runs. Init reuses a holder for another avatar and undoes
 * any Lose effects. Layout docks the parts and runs whenever the holder is added to the stage, so
 * Layout must see the current scale and size.
 */
using UnityEngine;

public class FMatchmakingAvatarHolder : FMatchmakingAvatarEventNode
{
   // -------------------------------------------------
   // - Constants                                     -
   // -------------------------------------------------
   public static readonly Vector2 cIconSize = new Vector2(176, 176);
   /// <summary>
   /// 176 plus 16 makes a 192 by 192 total size, leaving 8 units around the icon on each side.
   /// </summary>
   public static readonly Vector2 cTotalSize = cIconSize + new Vector2( 16, 16 );

   // -------------------------------------------------
   // - Member Vars                                   -
   // -------------------------------------------------
   protected FSprite mAvatar = null;
   protected FSprite mOverlay = null;
   protected FLabel mPlayerName = null;

   protected bool mStandalone = true;
   protected float mStartScale = 1.0f;

   // -------------------------------------------------
   // - Constructor(s)                                -
   // -------------------------------------------------
	public FMatchmakingAvatarHolder( string name, string avatarSprite, bool standalone = true ) : base( name )
	{
      // With the 192 size, the values passed are -96, 96, 192 and 192, half the size on each side
      // of the origin.
      SetExtents( -cTotalSize.x / 2.0f, cTotalSize.y / 2.0f, cTotalSize.x, cTotalSize.y );

      mAvatar  = new FSprite( Name + ".AvatarSprite", avatarSprite );
      mAvatar.SetParent( this );

      mPlayerName = new FLabel( Name + ".PlayerName", "DefaultStyleLightStroke", FApp.NameGenerator.GetName(), 36, false, false );
      mPlayerName.SetParent( this );

      // Not parented here, so the overlay stays hidden until Lose attaches it.
      mOverlay = new FSprite( Name + ".AvatarOverlay", "IconSkull.64.png" );

      mStandalone = standalone;
   }

   // -------------------------------------------------
   // - Methods                                       -
   // -------------------------------------------------
   public void Init( string avatarSprite, bool standalone = true )
   {
      // Stopping actions, detaching the overlay and resetting the colour to white reverse what
      // Lose set up, so a reused holder starts clean.
      RemoveAllActions();
      mAvatar.SetSprite( avatarSprite );

      mPlayerName.Text = FApp.NameGenerator.GetName();

      mOverlay.Unparent();
      mAvatar.Color = Color.white;

      mStandalone = standalone;
   }

   public void Layout()
   {
      // The scale at layout time is stored before docking, which uses the holder's current size.
      mStartScale = Scale;

      mAvatar.DockInside( this, InnerDock.Center, cIconSize );
      mPlayerName.DockOutside( mAvatar, OuterDock.Bottom, cTotalSize.x, 48, 0, -4 );

      // The overlay is docked even when detached, so it already has its 128 square placement when
      // Lose parents it.
      mOverlay.DockInside( this, InnerDock.Center, new Vector2( 128, 128 ) );

      mAvatar.MoveToTop();
   }

   public override void HandleAddedToStage()
   {
      base.HandleAddedToStage();
      Layout();
   }

   public override void HandleRemovedFromStage()
   {
      base.HandleRemovedFromStage();
   }

   public override void DoSpawnAnim()
   {
   }

   public void Lose()
   {
      // Parents the overlay, then runs two independent 0.2-second tweens at once. The overlay
      // scales from 0.1 to 1 with a back-out ease, and the avatar fades linearly from white to
      // grey.
      mOverlay.SetParent( this );
      FEntityActionSequence lossSequence = new FEntityActionSequence(
         new FEntityActionSpawn(
            new FEntityActionTweenPropertyToFloat( 0.2f, "Scale", 0.10f, 1.0f, GoEaseType.BackOut )
         )
      );
      mOverlay.AddAction( lossSequence );

      lossSequence = new FEntityActionSequence(
         new FEntityActionSpawn
         (
            new FEntityActionTweenPropertyToColor( 0.2f, "Color", Color.white, Color.grey, GoEaseType.Linear )
         )
      );
      mAvatar.AddAction( lossSequence );
   }
}
