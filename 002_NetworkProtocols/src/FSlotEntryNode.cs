/*
 * Builds one card slot in the UI: a sprite sized to the slot, with optional effect nodes beneath
 * and above it. The constructor creates the sprite, and ShowFXUnder and ShowFXOver create or
 * remove the effect nodes using the effect names given at construction.
 */
using UnityEngine;


    public class FSlotEntryNode : FNode {
        protected Vector2 mSlotSize = Vector2.zero;
        protected string mUnderFX = string.Empty;
        protected string mOverFX = string.Empty;

        public FGameObjectNode mCardSlotFXUnder;
        public FSprite mCardSlot;
        public FGameObjectNode mCardSlotFXOver;

        public FSlotEntryNode( Vector2 slotSize, string underFX, string overFX ) {
            mSlotSize = slotSize;
            mUnderFX = underFX;
            mOverFX = overFX;

            // The child's name is derived from this node's Name. The sprite starts as
            // BlackSquare.png until SetSprite replaces it.
            mCardSlot = new FSprite( Name + ".CardSlot", "BlackSquare.png" );
            mCardSlot.SetParent( this );
            mCardSlot.DockInside( this, InnerDock.Center, slotSize );
        }

        public void SetSprite( string sprite ) {
            if ( mCardSlot != null ) {
                mCardSlot.SetSprite( sprite );
            }
        }

        public void ShowFXUnder( bool visible ) {
            // Any existing effect is removed first, so showing again replaces it with a fresh node
            // and hiding removes it. Hiding when no effect exists still calls Cleanup, passing
            // null.
            if (mCardSlotFXUnder != null || ! visible)
            {
                Cleanup( mCardSlotFXUnder );
                mCardSlotFXUnder = null;

                if ( ! visible ) {
                    return;
                }
            }

            mCardSlotFXUnder = new FGameObjectNode( mUnderFX );
            if ( visible ) {
                mCardSlotFXUnder.SetParent( this );
            }

            // Docked at the center with 1f, 1f rather than the slot size used for the sprite.
            mCardSlotFXUnder.DockInside( this, InnerDock.Center, 1f, 1f );
            // Moved to the bottom of this node's children, the opposite end from the over effect,
            // which ShowFXOver moves to the top.
            mCardSlotFXUnder.MoveToBottom();
        }

        public void ShowFXOver( bool visible ) {
            if ( mCardSlotFXOver != null || !visible )
            {
                Cleanup( mCardSlotFXOver );
                mCardSlotFXOver = null;

                if ( ! visible ) {
                    return;
                }
            }

            mCardSlotFXOver = new FGameObjectNode( mOverFX );
            if ( visible ) {
                mCardSlotFXOver.SetParent( this );
            }

            mCardSlotFXOver.DockInside( this, InnerDock.Center, 1f, 1f );
            mCardSlotFXOver.MoveToTop();
        }
    }
