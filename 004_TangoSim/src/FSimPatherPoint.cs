/*
 * Describes a node for a path search that links back through PrevPoint and sorts by Cost plus
 * Estimate.
 */
using System;

namespace TangoSim
{
    public class FSimPatherPoint : System.IComparable
    {
        public FPoint2 Point = new FPoint2(0, 0);
        public FSimPatherPoint PrevPoint;
        public int Direction = 0;
        public int Cost = 0, Estimate = 0;

        public void Init()
        {
            Point.Invalidate();
            PrevPoint = null;
            Direction = 0;
            Cost = 0;
            Estimate = 0;
        }

        /// <summary>
        /// Smaller totals sort first: Cost 4 with Estimate 3 (total 7) precedes Cost 2 with
        /// Estimate 6 (total 8), and equal totals compare as 0. Null or any other type throws
        /// ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            FSimPatherPoint p = obj as FSimPatherPoint;
            if (p == null)
            {
                throw new System.ArgumentException("Comparing to non FSimPatherPoint.");
            }

            if ((Cost + Estimate) < (p.Cost + p.Estimate))
            {
                return -1;
            }
            if ((Cost + Estimate) > (p.Cost + p.Estimate))
            {
                return 1;
            }
            return 0;
        }
    }
}
