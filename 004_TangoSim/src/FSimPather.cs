using System;
using System.Collections.Generic;

namespace TangoSim
{
    // Extensible parent class to make sure our AI and Human both use the same pathing methods
    public class FSimPather
    {
        public enum PathResult { None, Fail, PartialMoveRange, Partial, Complete, InRangeAtStart, }

        protected FMinHeap<FSimPatherPoint> mOpenPoints;

        protected int[] mClosedPoints;
        protected int[] mProcessedPoints;
        protected int[] mPassablePoints;

        protected FSimPatherPoint[] mPoints;

        protected List<int> mIgnoreUnits;      // Allow ignoring certain units on the path (for example, ignore your own war machine if someone is over it)

        protected FSimPatherPoint mBest;
        protected int mBestEstimate;
        protected int mStopRange = -1;           // If set > 0, the path result can be viewed as complete when the remaining distance is within this range
        protected int mMoveRange = -1;           // If set > 0, the path result will clip the path at this length, useful for trimming off movement based on mobility

        protected FPoint2 mStart;
        protected FPoint2 mGoal;

        private const int cIndexShift = 5;   // Bit shift by 5 for 32-bit numbers in our table look ups
        private const int cBitMask = 31;

        protected int mTerrainLayer;             // Mostly used for checking TerrainPassable separate from the mIgnoreUnits list for now

        protected Action<string> mLog;

        protected bool mClean;

        protected IFSimMap mMap;

        protected int mSizeX, mSizeZ, mGridSize;

        public FSimPather(IFSimMap map)
        {
            mMap = map;

            mSizeX = mMap.GetSize().x;
            mSizeZ = mMap.GetSize().z;

            mGridSize = mSizeX * mSizeZ;

            mOpenPoints = new FMinHeap<FSimPatherPoint>(mGridSize);

            // The sets are bitsets with one bit per tile, 32 tiles per int, rounded up. For
            // example, a 10x10 grid (100 tiles) needs (100+31)/32 = 4 ints.
            mClosedPoints = new int[(mGridSize + cBitMask) / 32];
            mProcessedPoints = new int[(mGridSize + cBitMask) / 32];
            mPassablePoints = new int[(mGridSize + cBitMask) / 32];

            mPoints = new FSimPatherPoint[mGridSize];
            for (int i = 0; i < mGridSize; i++)
            {
                mPoints[i] = new FSimPatherPoint();
                mPoints[i].Init();
            }

            mIgnoreUnits = new List<int>(16);

            mStart.Invalidate();
            mGoal.Invalidate();

            CleanUp();
        }

        public void CleanUp()
        {
            // CleanUp clears the bitsets and heap but leaves the per-tile mPoints objects alone.
            // Each tile is re-initialised by Init when it is queued again.
            mOpenPoints.Clear(null);
            Array.Clear(mClosedPoints, 0, mClosedPoints.Length);
            Array.Clear(mProcessedPoints, 0, mProcessedPoints.Length);
            Array.Clear(mPassablePoints, 0, mPassablePoints.Length);

            mIgnoreUnits.Clear();
            mBest = null;
            mBestEstimate = int.MaxValue;
            mStart.Invalidate();
            mGoal.Invalidate();
            mStopRange = -1;
            mMoveRange = -1;
            mTerrainLayer = 0;

            mClean = true;

            // The log callback is dropped on every cleanup, so SetLog must be called again before
            // each search that needs it.
            if (mLog != null)
                mLog = null;
        }

        // To force the path through a specific point (like a citadel), add that point to the passable list, and every node we touch
        // will need to check to see if that point equals what is in the current list to be considered passable
        public void AddPassablePoint(FPoint2 p)
        {
            int x = p.x;
            int z = p.z;
            int index = GetTileIndex(x, z);

            // Index >> 5 selects the int and index & 31 selects the bit. For example, index 70
            // sets bit 6 of word 2. Out-of-map points throw, because this index is not
            // range-checked.
            mPassablePoints[index >> cIndexShift] |= (1 << (index & cBitMask));

        }

        public int GetTileIndex(int x, int z)
        {
            // Tiles are stored row-major by z. For example, with mSizeX 8, (3,2) maps to 19, and
            // GetTileCoords(19) gives back (3,2).
            return (z * mSizeX) + x;
        }

        public FPoint2 GetTileCoords(int index)
        {
            return new FPoint2(index % mSizeX, index / mSizeX);
        }

        protected bool IsTerrainTilePassable(int x, int z)
        {
            return mMap.GetTerrainPassable(x, z, mTerrainLayer);
        }

        protected bool IsTilePassable(int x, int z, List<int> ignoreUnits)
        {
            return mMap.GetPassable(x, z, mTerrainLayer, ignoreUnits);
        }

        protected int DistanceToGoal(FPoint2 point, FPoint2 goal)
        {
            return point.ManhattanDistanceTo(goal);
        }

        /// <summary>
        /// Set a stop range, when the path is within this range you can consider it Complete
        /// </summary>
        public void SetStopRange(int v)
        {
            mStopRange = v;
        }

        /// <summary>
        /// Set a move range, if set the path will clip to this distance. Partial if not Complete.
        /// </summary>
        public void SetMoveRange(int v)
        {
            mMoveRange = v;
        }

        public void SetTerrainLayer(int v)
        {
            mTerrainLayer = v;
        }

        public void SetLog(Action<string> v)
        {
            mLog = v;
        }


        public void AddIgnoreUnit(FSimUnit ignoreUnit, bool clean)
        {
            AddIgnoreUnit(ignoreUnit.ID, clean);
        }

        public void AddIgnoreUnit(int ignoreUnitID, bool clean)
        {
            // Passing clean as true wipes all search state, including stop range, move range,
            // terrain layer and pass points, not only the ignore list.
            if (clean)
            {
                CleanUp();
            }

            if (!mIgnoreUnits.Contains(ignoreUnitID))
            {
                mIgnoreUnits.Add(ignoreUnitID);
            }
        }

        public void AddIgnoreUnits(List<FSimUnit> ignoreUnits, bool clean)
        {
            if (clean)
            {
                CleanUp();
            }

            // Unlike the single-ID overload, these list overloads do not skip duplicates. Repeated
            // IDs just lengthen the Contains scans.
            for (int i = 0; i < ignoreUnits.Count; i++)
            {
                mIgnoreUnits.Add(ignoreUnits[i].ID);
            }
        }

        public void AddIgnoreUnits(List<int> ignoreUnitIds, bool clean)
        {
            if (clean)
            {
                CleanUp();
            }

            for (int i = 0; i < ignoreUnitIds.Count; i++)
            {
                mIgnoreUnits.Add(ignoreUnitIds[i]);
            }
        }

        /// <summary>
        /// Each entry is indexed by the arrival direction, from 0 (none) to 8. Bit d allows the
        /// next step in direction d, matching the cDirFlag values below.
        /// </summary>
        static int[] ValidNextDirMask = new int[] {
            0xAA, // 1010 1010 - valid for 1, fine better not to move
            0x8A, // 1000 1010 - valid for 2, N
            0x11E, // 0001 0010 - valid for 3, NE
            0x2A, // 0010 1010 - valid for 4, E
            0x7C, // 0111 1100 - valid for 5, SE
            0xA8, // 1010 1000 - valid for 6, S
            0x1F0, // 1111 0000 - valid for 7, SW
            0xA2, // 1010 0010 - valid for 8, W
            0x1C6, // 1101 1100 - valid for 9, NW
        };

        static int[] DirectionFlags = new int[] {
            0x1,
            0x2,
            0x4,
            0x8,
            0x10,
            0x20,
            0x40,
            0x80,
            0x100,
        };

        public const int cDirNone = 0;

        public const int cDirE = 1;
        public const int cDirNE = 2;
        public const int cDirN = 3;
        public const int cDirNW = 4;
        public const int cDirW = 5;
        public const int cDirSW = 6;
        public const int cDirS = 7;
        public const int cDirSE = 8;

        public const int cDirFlagNone = 0x1;

        public const int cDirFlagE = 0x2;
        public const int cDirFlagNE = 0x4;
        public const int cDirFlagN = 0x8;
        public const int cDirFlagNW = 0x10;
        public const int cDirFlagW = 0x20;
        public const int cDirFlagSW = 0x40;
        public const int cDirFlagS = 0x80;
        public const int cDirFlagSE = 0x100;

        /// <summary>
        /// The deltas are indexed by the cDir constants. Index 0 is no move, and 1 through 8 go
        /// counter-clockwise starting from E.
        /// </summary>
        static int[] cDeltasByDirX = new int[] { 0, 1, 1, 0, -1, -1, -1, 0, 1 };
        static int[] cDeltasByDirZ = new int[] { 0, 0, 1, 1, 1, 0, -1, -1, -1 };

        public FSimPather.PathResult FindPath(FPoint2 start, FPoint2 goal, FSimUnit sourceUnit, FSimUnit targetUnit, List<FPoint2> waypoints, bool smooth)
        {
            var sourceUnitId = sourceUnit != null ? sourceUnit.ID : 0;
            var targetUnitId = targetUnit != null ? targetUnit.ID : 0;
            
            return FindPath(start, goal, sourceUnitId, targetUnitId, waypoints, smooth, false);
        }

        /// <summary>
        /// Tries to find a pat from start to goal. Returns the result
        /// </summary>
        /// <param name="start"></param>
        /// <param name="goal"></param>
        /// <param name="waypoints"></param>
        /// <param name="smooth"></param>
        /// <returns></returns>
        public FSimPather.PathResult FindPath(FPoint2 start, FPoint2 goal, int sourceUnit, int targetUnit, List<FPoint2> waypoints, bool smooth, bool mustMove)
        {
            // NOTE: Picked 100 because we assume that shortest path is based on distance (minimum 1 move to get closer)
            //       It is possible to artificially create paths whose go forward steps are more costly than going sideways
            //       so we don't use map size in case that needs changing at some point (would double or quadruple the cost!)
            const int cMaxSteps = 100;

            // mClean is cleared for each search, so a second FindPath call without cleanup wipes
            // the ignore units, ranges and layer set before it.
            if (!mClean)
            {
                CleanUp();
            }

            mClean = false;

            mStart = start;
            mGoal = goal;

            // The source unit is always added
            if (sourceUnit > 0 && !mIgnoreUnits.Contains(sourceUnit))
            {
                mIgnoreUnits.Add(sourceUnit);
            }

            // Bail out if we start at or near the destination
            int distance = DistanceToGoal(start, goal);
            // Distance 0 means the start is the goal. With mustMove set, the search still runs so
            // the unit is forced to step off its tile.
            if ((distance <= 0) && (!mustMove))
            {
                return FSimPather.PathResult.InRangeAtStart;
            }

            if (!AddFirstOpenNode(start.x, start.z))
            {
                return FSimPather.PathResult.Fail;
            }

            // Marking the start as a forced pass point lets it be re-entered even though a unit
            // stands there. The source unit's own ID is also in the ignore list.
            AddPassablePoint(start);

            bool complete = false;
            bool inRange = false;

            // The loop is capped at 100 extracted nodes, not at the map size. On a large map, a
            // goal that is far away or walled off ends the search early. The best point reached by
            // then becomes a Partial result, or a Fail if the path has only one point.
            for (int outerSourceStepCount = 0; mOpenPoints.Count > 0 && outerSourceStepCount < cMaxSteps; outerSourceStepCount++)
            {
                FSimPatherPoint p = mOpenPoints.ExtractMin();

                // We compute best out here instead of directly during eval, because we need to know it better. It can boot an open node
                // which is not the most direct path to get there. Have to consider building along the way for faster movements over immediate best
                // Note: Comparison isn't quite correct (was using the h() not the g() comparison which worked for line movement not map exploration)
                bool pointPassable = IsTilePassable(p.Point.x, p.Point.z, null);

                // The start and goal always replace mBest. Because the start is extracted first,
                // mBest is never null once the loop has run at least once.
                if (((p.Point == mGoal) ||
                    (p.Point == mStart) ||
                    ((p.Estimate <= mBestEstimate) && (pointPassable != false))))
                {
                    mBest = p;
                    mBestEstimate = p.Estimate;

                    int currDistance = DistanceToGoal(p.Point, goal);

                    if (mustMove && (p.Point == mStart) && (currDistance <= 0))
                    {
                        // Still on the source tile, so let the first step off it become the best point
                        mBestEstimate = int.MaxValue;
                    }
                    else if ((currDistance <= 0) || (p.Point == mGoal))
                    {
                        // If the point reports as distance 0 from our goal OR our node is literally the same point, we are done!
                        complete = true;
                        break;
                    }
                    else if (mStopRange >= 0 && currDistance <= mStopRange)
                    {
                        // Special case, if the first point on the list is within stop range, return partial immediately
                        // unless we must move and are still on the source
                        if (!mustMove || p.Point != mStart)
                        {
                            inRange = true;
                            break;
                        }
                    }
                }

                int px = p.Point.x;
                int pz = p.Point.z;
                int index = GetTileIndex(px, pz);
                int dir = p.Direction;

                for (int curDir = FSimPather.cDirE; curDir <= FSimPather.cDirSE; curDir++)
                {

                    // The mask is indexed by the direction the node was entered from, with 0
                    // meaning none for the start. It is tested against the flag of the candidate
                    // step.
                    if ((ValidNextDirMask[dir] & DirectionFlags[curDir]) == 0)
                    {
                        // If the direction is not in our valid list (considering what we arrived from) skip generating that node
                        continue;
                    }

                    int newX = px + cDeltasByDirX[curDir];
                    int newZ = pz + cDeltasByDirZ[curDir];

                    if (newX >= 0 && newX < mSizeX && newZ >= 0 && newZ < mSizeZ)
                    {
                        int newIndex = GetTileIndex(newX, newZ);

                        // If we are on a forced host passable point, ignore all other tile checks and force a path through this tile (base capture points)
                        if ((mPassablePoints[newIndex >> cIndexShift] & (1 << (newIndex & cBitMask))) != 0)
                        {
                            // The pass point must still be ON the terrain type we are considering
                            if (!IsTerrainTilePassable(newX, newZ))
                            {
                                continue;
                            }
                        }
                        else if (!IsTilePassable(newX, newZ, mIgnoreUnits))
                        {
                            continue;
                        }

                        // If this item is NOT processed, then generate NEW my point in newPoints array ( whiiich needs to be in order by F )
                        if ((mProcessedPoints[newIndex >> cIndexShift] & (1 << (newIndex & cBitMask))) == 0)
                        {
                            AddOpenNode(newX, newZ, p, curDir);
                        }
                    }
                }

                mClosedPoints[index >> cIndexShift] |= (1 << (index & cBitMask));
            }

            if (mBest == null)
            {
                return FSimPather.PathResult.Fail;
            }


            BuildPath(mBest, waypoints);

            // A one-point path means nothing better than the start was reached. Without completion
            // or stop range, this counts as failure.
            if ((!complete) && (!inRange) && (waypoints.Count <= 1) )
            {
                return FSimPather.PathResult.Fail;
            }

            // Check again now that waypoints can exist because of pass through check
            if (mMoveRange >= 0 && (waypoints.Count - 1) > mMoveRange)
            {
                // A trimmed path returns before smoothing, so PartialMoveRange paths are never
                // smoothed.
                while (waypoints.Count > (mMoveRange + 1))
                {
                    waypoints.RemoveAt(waypoints.Count - 1);
                }

                return FSimPather.PathResult.PartialMoveRange;
            }

            if (smooth)
            {
                // Only smooth it when using it for movements, not just checking on partials otherwise it will confuse the old and new path method
                SmoothPath(waypoints);
            }

            if (complete || inRange)
            {
                return FSimPather.PathResult.Complete;
            }

            return FSimPather.PathResult.Partial;

        }

        protected void SmoothPath(List<FPoint2> waypoints)
        {
            // Removing the middle point and stepping i back re-tests the same slot, so a long
            // straight run collapses to its two ends. The first and last points are always kept.
            for (int i = 1; i < waypoints.Count - 1; i++)
            {
                FPoint2 x = waypoints[i - 1];
                FPoint2 x1 = waypoints[i];
                FPoint2 x2 = waypoints[i + 1];

                // Already lined up along x or z, drop the middle point
                if (((x.x == x1.x) && (x1.x == x2.x)) || ((x.z == x1.z) && (x1.z == x2.z)))
                {
                    waypoints.RemoveAt(i);
                    i--;
                }
            }


        }

        protected void BuildPath(FSimPatherPoint end, List<FPoint2> waypoints)
        {
            // The path is built from the end back to the start, following PrevPoint and inserting
            // at the front, so the list ends up ordered start to end. Any existing contents end up
            // after these points.
            waypoints.Insert(0, end.Point);

            FSimPatherPoint w = end;

            while (w.PrevPoint != null)
            {
                w = w.PrevPoint;

                waypoints.Insert(0, w.Point);
            }
        }

        protected void AddOpenNode(int x, int z, FSimPatherPoint prev, int direction)
        {
            int index = GetTileIndex(x, z);
            if (index < 0 || index >= mPoints.Length)
            {
                FCoreUtil.Warning("FSimPather::AddOpenNode: OpenNode is off the map!");
                return;
            }

            FSimPatherPoint next = mPoints[index];
            // Init resets the reused per-tile object. Its previous contents are replaced by this
            // visit.
            next.Init();

            next.Point.x = x;
            next.Point.z = z;
            next.Direction = direction;
            next.PrevPoint = prev;

            next.Cost = prev.Cost + 1;
            // The estimate is the Manhattan distance to the goal. For example, from (2,3) to (5,1)
            // it is 3+2=5. Cost is a step count from the start.
            next.Estimate = Math.Abs(x - mGoal.x) + Math.Abs(z - mGoal.z);

            // The master list needs to be lowest F score determines position. This lets us instantly know which is the first node, above
            mOpenPoints.Insert(next);

            // Mark the point as being FULLY processed ( because it has been added to the master list above )
            mProcessedPoints[index >> cIndexShift] |= (1 << (index & cBitMask));
        }

        protected bool AddFirstOpenNode(int x, int z)
        {
            int index = GetTileIndex(x, z);
            if (index < 0 || index >= mPoints.Length)
            {
                FCoreUtil.Warning("FSimPather::AddFirstOpenNode: OpenNode is off the map!");
                return false;
            }

            FSimPatherPoint next = mPoints[index];
            next.Init();

            next.Point.x = x;
            next.Point.z = z;
            next.Direction = 0;
            next.PrevPoint = null;

            next.Cost = 0;
            next.Estimate = Math.Abs(x - mGoal.x) + Math.Abs(z - mGoal.z);
            
            // The master list needs to be lowest F score determines position. This lets us instantly know which is the first node, above
            mOpenPoints.Insert(next);

            // Mark the point as being FULLY processed ( because it has been added to the master list above )
            mProcessedPoints[index >> cIndexShift] |= (1 << (index & cBitMask));

            return true;
        }
    }

}
