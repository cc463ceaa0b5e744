/*
 * Keeps a set of gears indexed by ID while also holding them in a list without gaps. mGearsByID
 * answers lookups, mGears holds the entries, and mSlotIndices records each gear's position in
 * mGears. Add, RemoveByID and LoadInternal keep the three consistent. Only the list is saved, and
 * the two maps are rebuilt from it on load.
 */
using System.Collections.Generic;
using BXPCoreUtil;

namespace TangoSim
{
    [SaveVersion(0)]
    public class FSimGearCollection : IEnumerable<FSimGear>, ISaveRef
    {
        public void Add(FSimGear Gear)
        {
            mGearsByID[Gear.ID] = Gear;
            int newSlot = mGears.Count;
            mGears.Add(Gear);
            mSlotIndices[Gear.ID] = newSlot;
        }

        /// <summary>
        /// Unknown IDs return without change. Example: with list IDs [5, 7, 9], removing 5 moves 9
        /// into slot 0, updates its slot index and drops the last entry, leaving [9, 7].
        /// </summary>
        public void RemoveByID(int id)
        {
            if (!mGearsByID.Remove(id)) return;

            // FYI: This is a cheap way to eliminate holes in the list while keeping the Count.
            int slotIndex = mSlotIndices[id];
            int lastIndex = mGears.Count - 1;
            mSlotIndices.Remove(id);

            // Remove the hole in the middle of the list by swapping two entries (it doesn't matter what order the list is in).
            if (slotIndex != lastIndex)
            {
                mGears[slotIndex] = mGears[lastIndex]; 
                mSlotIndices[mGears[slotIndex].ID] = slotIndex; 
            }

            // Remove the old extra entry at the end.
            mGears.RemoveAt(lastIndex);
        }

        public void Remove(FSimGear Gear)
        {
            if (Gear == null) return;
            RemoveByID(Gear.ID);
        }

        public FSimGear GetByID(int id)
        {
            return mGearsByID.Get(id);
        }

        public void Clear()
        {
            mGearsByID.Clear();
            mSlotIndices.Clear();
            mGears.Clear();
        }

        /// <summary>
        /// Walks the list by index at each step rather than through the dictionary, so list order
        /// applies and the walk is bounded by the current count. A removal during the walk moves
        /// the last gear into the freed slot.
        /// </summary>
        public IEnumerable<FSimGear> Snapshot
        {
            get
            {
                for (int i = 0; i < mGears.Count; ++i)
                {
                    yield return mGears[i];
                }
            }
        }

        /// <summary>
        /// Enumerates through the dictionary, so its order can differ from Snapshot's.
        /// </summary>
        public IEnumerator<FSimGear> GetEnumerator()
        {
            foreach (var kvp in mGearsByID)
            {
                var Gear = kvp.Value;
                yield return Gear;
            }
        }

        IEnumerator<FSimGear> IEnumerable<FSimGear>.GetEnumerator()
        {
            return GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #region ISaveRef

        protected Dictionary<int, FSimGear> mGearsByID = new Dictionary<int, FSimGear>();
        protected Dictionary<int, int> mSlotIndices = new Dictionary<int, int>();
        protected List<FSimGear> mGears = new List<FSimGear>();

        public void SaveInternal(FSavegameWriter writer)
        {
            writer.WriteRefList(mGears);
        }

        public void LoadInternal(FSavegameReader reader)
        {
            mGears = reader.ReadRefList<FSimGear>();
            for (int i = 0; i < mGears.Count; ++i)
            {
                FSimGear Gear = mGears[i];
                mGearsByID[Gear.ID] = Gear;
                mSlotIndices[Gear.ID] = i;
            }
        }

        #endregion
    }
}
