/*
 * Keeps simulation units reachable both by ID and in a dense list. One dictionary maps each ID to
 * its unit, and a second maps each ID to the unit's index in the list. The list gives the order
 * used for snapshots and saving. Add appends to the list, and removal fills the gap with the last
 * unit so the list stays dense. Loading rebuilds both dictionaries from the saved list.
 */
using System.Collections;
using System.Collections.Generic;
using BXPCoreUtil;

namespace TangoSim
{
    [SaveVersion(0)]
    public class FSimUnitCollection : IEnumerable<FSimUnit>, ISaveRef
    {
        // Raw access. For iterating over the units.
        protected Dictionary<int, FSimUnit> mUnitsByID = new Dictionary<int, FSimUnit>();

        /// <summary>
        /// Index of each unit in mUnits, keyed by ID, so RemoveByID can find a unit's slot without
        /// searching the list.
        /// </summary>
        protected Dictionary<int, int> mSlotIndices = new Dictionary<int, int>();
        protected List<FSimUnit> mUnits = new List<FSimUnit>();

        public int Count { get { return mUnits.Count; } }

        public void Add(FSimUnit unit)
        {
            mUnitsByID[unit.ID] = unit;

            var slotIdx = mUnits.Count;
            mUnits.Add(unit);
            mSlotIndices[unit.ID] = slotIdx;
        }

        public void RemoveByID(int id)
        {
            // An unknown ID returns here, before the index map or the list is touched.
            if (!mUnitsByID.Remove(id)) { return; }

            var slotIndex = mSlotIndices[id];
            var lastIndex = mUnits.Count - 1;
            mSlotIndices.Remove(id);
            // Swap-remove: the last unit moves into the freed slot and its index entry is updated,
            // so nothing shifts. For example, with [A,B,C], removing A moves C to slot 0, giving
            // [C,B] with C at index 0.
            if (slotIndex != lastIndex) {
                mUnits[slotIndex] = mUnits[lastIndex];
                mSlotIndices[mUnits[slotIndex].ID] = slotIndex;
            }
            mUnits.RemoveAt(lastIndex);
        }

        public void Remove(FSimUnit unit)
        {
            if (unit == null) { return; }
            RemoveByID(unit.ID);
        }

        public FSimUnit GetByID(int id)
        {
            return mUnitsByID.Get(id);
        }

        public void Clear()
        {
            mUnitsByID.Clear();
            mSlotIndices.Clear();
            mUnits.Clear();
        }

        /// <summary>
        /// A copy of the list, so units can be added or removed while it is walked.
        /// </summary>
        public class FSimUnitCollectionSnapshot : List<FSimUnit>
        {
            public FSimUnitCollectionSnapshot(List<FSimUnit> units) : base(units)
            {
            }
        }

        /// <summary>
        /// Each read builds a new list copied from mUnits in slot order.
        /// </summary>
        public FSimUnitCollectionSnapshot Snapshot
        {
            get
            {
                return new FSimUnitCollectionSnapshot(mUnits);
            }
        }

        /// <summary>
        /// Walks the ID dictionary rather than the slot list, so its order need not match
        /// Snapshot's.
        /// </summary>
        public IEnumerator<FSimUnit> GetEnumerator()
        {
            foreach (var kvp in mUnitsByID) { 
                FSimUnit unit = kvp.Value;
                yield return unit;
            }
        }
        IEnumerator<FSimUnit> IEnumerable<FSimUnit>.GetEnumerator()
        {
            return GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void SaveInternal(FSavegameWriter writer)
        {
            FSaveRef.WriteRefList(writer, mUnits);
        }
        /// <summary>
        /// Each unit's saved list position becomes its slot index, so the maps agree with the list
        /// once loading ends.
        /// </summary>
        public void LoadInternal(FSavegameReader reader)
        {
            mUnits = FSaveRef.ReadRefList<FSimUnit>(reader);
            for (var i = 0; i < mUnits.Count; ++i) {
                var unit = mUnits[i];
                mUnitsByID[unit.ID] = unit;
                mSlotIndices[unit.ID] = i;
            }
        }
    }
}
