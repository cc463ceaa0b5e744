using System.Collections.Generic;

namespace TangoSim
{
    public static class FSimExtensions
    {
        /// <summary>
        /// Converts a list of units into the list of their sim IDs.
        /// </summary>
        public static List<FSimID> ToSimIDs(this List<FSimUnit> units)
        {
            List<FSimID> ids = new List<FSimID>();
            for(int i = 0; i < units.Count; ++i)
            {
                FSimUnit unit = units[i];
                ids.Add(unit.SimID);
            }
            return ids;
        }
    }
}
