/*
 * One card tile in the current deck grid: it shows a masked card icon with a border colored by
 * rarity, and forwards touches on it to the card-entry recipient. SetCard can be called again on
 * an existing tile, which is how the deck panel reuses tiles across refills; Layout then sizes the
 * icon from the item height. Press, cancel and release on the collider map to the recipient's
 * popup start, cancel and end. A tile without a card opens the card suggester on press instead.
 */
using System;
using UnityEngine;
using TangoSim;


public class FDeckBuilderDeckEntry : FUIScrollListItem
{
    public static readonly Vector2 cMargin = new Vector2( 12.0f, 4.0f );
    public static string sSlotUnderFX = "Prefabs/UI/FXPipDeckSortUnder";
    public static string sSlotOverFX = "Prefabs/UI/FXPipDeckSortAbove";

    protected IDeckBuilderCardEntryRecipient mEntryRecipient = null;

    /// <summary>
    /// Key given by the owning panel and passed back to the recipient on release.
    /// </summary>
    protected int mUniqueKey = -1;
    /// <summary>
    /// Position within its group when the tile was built; it appears only in the collider's name.
    /// </summary>
    protected int mIndex = -1;

    protected FSimProtoCard mSimProtoCard = null;
    protected int mCount = 0;

    protected FUICollider mCollider = null;
    protected FMaskedSprite mCardIcon = null;
    protected FSprite mCardIconBorder = null;

    public FDeckBuilderDeckEntry( FNode parentNode, IDeckBuilderCardEntryRecipient entryRecipient, int uniqueKey, int index, FSimProtoCard simProtoCard, int count )
    {
        mEntryRecipient = entryRecipient;
        mUniqueKey = uniqueKey;
        mIndex = index;

        // The collider fills the tile and carries the press, cancel and release signals.
        mCollider = new FUICollider( "DeckBuilderCardEntry." + index, false );
        mCollider.SetParent( this );
        mCollider.AddSignalPress( HandlePress );
        // Cancel is routed to HandleCancel, so a cancelled touch cancels the popup rather than
        // ending it as a release does.
        mCollider.AddSignalCancel( HandleCancel );
        mCollider.AddSignalRelease( HandleRelease );
        mCollider.ExpandToFill( this );

        mCardIcon = new FMaskedSprite( Name + ".CardIcon", "Crate.png" );
        mCardIcon.SetParent( this );

        mCardIconBorder = new FSprite( Name + ".CardIconBorder", "BlackSquare.png" );
        mCardIconBorder.SetParent( this );
        mCardIconBorder.ExpandToFill( this );

        SetCard( simProtoCard, count );
    }

    public FSimProtoCard SimProtoCard
    {
        get { return mSimProtoCard; }
    }

    /// <summary>
    /// A null card is stored and the method returns, leaving the icon, mask and border as they
    /// were; count is stored but not drawn here.
    /// </summary>
    public void SetCard( FSimProtoCard simProtoCard, int count )
    {
        mSimProtoCard = simProtoCard;
        mCount = count;

        if ( mSimProtoCard == null )
        {
            return;
        }

        string icon = "Crate.png";
        if ( FCoreUtil.Valid( mSimProtoCard.Icon ) )
        {
            icon = mSimProtoCard.Icon;
        }

        mCardIcon.SetSprite( icon );

        // The mask is named after the card type string, and a gear mask is swapped for its skinny
        // variant, so GearMask.png becomes GearMaskSkinny.png.
        string maskName = mSimProtoCard.GetCardTypeString() + "Mask.png";
        maskName = maskName.Replace( "GearMask", "GearMaskSkinny" );
        mCardIcon.SetMask( maskName );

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

        // Rarity 0, and any value outside 1 to 4, keeps the border white.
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

    /// <summary>
    /// Scales the 206 by 176 icon by item height over 202, the height the deck panel pairs with a
    /// width of 223; at 106.3 high the icon is about 108.4 by 92.6. Gear icons use a vertical
    /// offset of -1, all others -4.
    /// </summary>
    public override void Layout()
    {
        if ( mSimProtoCard != null )
        {
            // 206x176
            Vector2 iconSize = new Vector2( 206.0f, 176.0f ) * ( ItemSize.y / 202.0f );
            int offset = -4;
            if ( mSimProtoCard != null && mSimProtoCard.IsTag( "GearCard" ) )
            {
                offset = -1;
            }
            mCardIcon.DockInside( this, InnerDock.Center, iconSize, 0.0f, offset );
        }
        else
        {

        }
    }

    /// <summary>
    /// Forwards the scroll list's container collider to this tile's own collider.
    /// </summary>
    public override void SetParentContainerCollider( FUICollider parentCollider )
    {
        if ( mCollider != null )
        {
            mCollider.SetParentContainerCollider( parentCollider );
        }
    }

    /// <summary>
    /// Stops the tile's tweens and clears its additive tint first, so repeated calls never stack.
    /// With flash true, the tint ping-pongs to the hint tint over 0.5 seconds with no iteration
    /// limit.
    /// </summary>
    public void Flash( bool flash )
    {
        Go.killAllTweensWithTarget( this );
        this.AdditiveTintColor = new Color( 0.0f, 0.0f, 0.0f, 0.0f );

        if ( flash == true )
        {
            var conf = new GoTweenConfig()
                        .colorProp( "AdditiveTintColor", FUIButton.HintTint, false )
                        .setIterations( -1, GoLoopType.PingPong );

            GoTween tween = new GoTween( this, 0.5f, conf );

            Go.addTween( tween );
        }
    }

    protected void HandlePress( FUICollider collider, FTouch touch )
    {
        if ( mSimProtoCard != null )
        {
            mEntryRecipient.HandleCardPopupStart( this, mSimProtoCard, touch.Position );
        }
        else
        {
            FApp.HUD.PageDeckBuilder.ShowCardSuggesterizer();
        }
    }

    protected void HandleCancel( FUICollider collider, FTouch touch )
    {
        if ( mSimProtoCard != null )
        {
            mEntryRecipient.HandleCardPopupCancel( this, touch.Position );
        }
    }

    protected void HandleRelease( FUICollider collider, FTouch touch )
    {
        if ( mSimProtoCard != null )
        {
            mEntryRecipient.HandleCardPopupEnd( this, mUniqueKey, mSimProtoCard );
        }
    }

    /// <summary>
    /// Tints only the icon, unlike Flash, which tints the whole tile.
    /// </summary>
    public void ShowHighlight( bool show )
    {
        if ( show == true )
        {
            mCardIcon.AdditiveTintColor = FUIButton.HintTint;
        }
        else
        {
            mCardIcon.AdditiveTintColor = new Color( 0.0f, 0.0f, 0.0f, 0.0f );
        }
    }
}
