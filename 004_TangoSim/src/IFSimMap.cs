using BXPCoreUtil;

namespace TangoSim
{
    /// <summary>
    /// A way to access data about map terrain without knowing anything about the
    /// map itself in the sim.
    /// </summary>
    public interface IFSimMap
    {
        FPoint2 GetSize();

        // Terrain Layer
        bool GetTerrainPassable(int x, int z, int terrainLayer);
        /// <summary>
        /// ignoreUnits lists units that do not block the cell for this check.
        /// </summary>
        bool GetPassable(int x, int z, int terrainLayer, System.Collections.Generic.List<int> ignoreUnits);
    }
}
