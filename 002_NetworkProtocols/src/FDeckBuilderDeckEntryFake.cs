/*
 * Builds a card tile that looks like a deck grid tile but is a plain node of fixed size, with no
 * touch signals and no recipient. Everything is set up in the constructor. The icon, mask, rarity
 * border and icon docking follow the same rules as the list tile, but they are sized from the
 * given size rather than from an item size.
 */
using System;
using UnityEngine;
using TangoSim;


public class FDeckBuilderDeckEntryFake : FNode
{
    protected FSimProtoCard mSimProtoCard = null;

    protected FUICollider mCollider = null;
    protected FMaskedSprite mCardIcon = null;
    protected FSprite mCardIconBorder = null;

    protected Vector2 mSize = Vector2.zero;

    public FDeckBuilderDeckEntryFake( FNode parentNode, FSimProtoCard simProtoCard, Vector2 size )
    {
        mSize = size;

        mSimProtoCard = simProtoCard;

        SetParent( parentNode );
        // Extents are built from the given size, starting at minus half its width, so the node's
        // area matches size.
        SetExtents(-1.0f * size.x/2.0f, size.y/2.0f, size.x, size.y );

        // The collider fills the node but has no signals attached.
        mCollider = new FUICollider( "DeckBuilderCardEntryFake.", false );
        mCollider.SetParent( this );
        mCollider.ExpandToFill( this );

        string icon = "Crate.png";
        if ( mSimProtoCard != null && FCoreUtil.Valid( simProtoCard.Icon ) )
        {
            icon = simProtoCard.Icon;
        }

        mCardIcon = new FMaskedSprite( Name + ".CardIcon", icon );
        mCardIcon.SetParent( this );
        mCardIcon.ExpandToFill( this );

        string maskName = mSimProtoCard.GetCardTypeString() + "Mask.png";
        maskName = maskName.Replace( "GearMask", "GearMaskSkinny" );
        mCardIcon.SetMask( maskName );

        mCardIconBorder = new FSprite( Name + ".CardIconBorder", "BlackSquare.png" );
        mCardIconBorder.SetParent( this );
        mCardIconBorder.ExpandToFill( this );

        string cardType = string.Empty;
        if ( mSimProtoCard.IsTag( "SummonCard" ) )
        {
            cardType = "Hero";
        }
        else if ( mSimProtoCard.IsTag( "GearCard" ) )
        {
            cardType = "Gear";
        }
        else
        {
            cardType = "Spell";
        }

        mCardIconBorder.SetSprite( "Rarity_Border_" + cardType + ".png" );

        // Border color is set only for non-negative rarity; 0 and values above 4 stay white.
        if ( mSimProtoCard.Rarity >= 0 )
        {
            Color rarityColor = Color.white;
            switch ( mSimProtoCard.Rarity )
            {
                case 0: //common
                    break;
                case 1: //uncommon
                    rarityColor = new Color( 0.309803921568627f, 0.850980392156863f, 0.160784313725490f );
                    break;
                case 2: //rare
                    rarityColor = new Color( 0.0f, 209.0f / 255.0f, 1.0f );
                    break;
                case 3: //epic
                    rarityColor = new Color( 183.0f / 255.0f, 59.0f / 255.0f, 253.0f / 255.0f );
                    break;
                case 4: //legendary
                    rarityColor = new Color( 1.0f, 216.0f / 255.0f, 0.0f );
                    break;
            }

            mCardIconBorder.Color = rarityColor;
        }

        // Same icon scaling as the list tile: a size 202 high gives a 206 by 176 icon.
        Vector2 iconSize = new Vector2( 206.0f, 176.0f ) * ( size.y / 202.0f );
        int offset = -4;
        if ( mSimProtoCard != null && mSimProtoCard.IsTag( "GearCard" ) )
        {
            offset = -1;
        }
        mCardIcon.DockInside( this, InnerDock.Center, iconSize, 0.0f, offset );
    }
}
