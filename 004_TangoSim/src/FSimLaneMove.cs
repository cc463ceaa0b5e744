/*
 * Pairs a unit with a target tile; the tile stays FPoint2.invalid until set by the constructor or
 * the property.
 */
namespace TangoSim
{
    public class FSimLaneMove
    {
        protected FSimUnit mUnit;

        public FSimUnit Unit
        {
            get { return mUnit; }
            set { mUnit = value; }
        }

        public FPoint2 Tile
        {
            get { return mTile; }
            set { mTile = value; }
        }

        protected FPoint2 mTile = FPoint2.invalid;

        public FSimLaneMove()
        {
        }

        public FSimLaneMove(FSimUnit u, FPoint2 t)
        {
            Unit = u;
            Tile = t;
        }
    }
}
