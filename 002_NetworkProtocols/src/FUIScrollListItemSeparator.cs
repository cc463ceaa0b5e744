/*
 * A scroll list row that shows one heading label; the deck panel keeps one per card group, sets
 * its count text with SetText and resizes it through SetCustomItemSize using cLabelHeight.
 */
using UnityEngine;
using TangoSim;


public class FUIScrollListItemSeparator : FUIScrollListItem
{
    public static float cLabelHeight = 46.0f;

    protected FLabel mLabel = null;

    public FUIScrollListItemSeparator( string name ) : base()
    {
        Name = name;

        // The label shows the separator's name until SetText replaces it.
        mLabel = new FLabel( "ScrollListItemSeparator", "DefaultStyleLight", Name, 36.0f, true, true, false );
        mLabel.SetParent( this );
        mLabel.Color = FColorNames.Get( "UIBody" );
        mLabel.JustificationY = FNode.Sides.Top;
    }

    public override void Layout()
    {
        mLabel.DockInside( this, InnerDock.Center, 300.0f, cLabelHeight, 0.0f, 0.0f );
    }

    /// <summary>
    /// Left empty, so the list's container collider is not passed on; the separator has no collider
    /// of its own.
    /// </summary>
    public override void SetParentContainerCollider( FUICollider parentCollider )
    {
    }

    public void SetText( string txt )
    {
        if ( mLabel != null )
        {
            mLabel.Text = txt;
        }
    }
}
