/*
 * A saveable sim variable that can remove its entries for one owner and unique ID.
 */
namespace TangoSim
{
    public interface IFSimVariable : ISaveRef
    {
        void RemoveEntriesForID(FSimWorld simWorld, FSimID ownerSimID, int uniqueID);
    }
}
