/*
 * Holds an integer whose current value is recomputed from a default and an ordered list of
 * modifier entries. Each Add method appends one entry and calls CalculateValue, which replays all
 * entries from the default, clamps after each step and may post a vis command describing the
 * change. Entries carry a unique ID so that RemoveEntriesForID can drop one source's modifiers and
 * recompute. Both the entries and the computed value are saved, and version 1 added the optional
 * bounds.
 */
using System.Collections.Generic;
using System;
using BXPCoreUtil;
using SaveEnum = BXPCoreUtil.SaveEnumerationAttribute;

namespace TangoSim
{
    using Ops = FSimEffect.Ops;

    [SaveVersion(0)]
    public class FSimIntEntry : ISaveRef
    {
        [SaveEnum]
        public enum Modes
        {
            None = 0,
            Set,
            Add,
            Multiply,
            Divide
        }

        protected Modes mMode;
        protected int   mValue;

        public Modes   Mode   { get { return mMode; } }
        public int     Value  { get { return mValue; } }

        public int UniqueID { get { return mUniqueID; } }
        /// <summary>
        /// Stays -1 unless set by the three-argument constructor or by loading.
        /// </summary>
        protected int mUniqueID = -1;

        /// <summary>
        /// Leaves mode at None and value at 0 until LoadInternal fills them.
        /// </summary>
        public FSimIntEntry()
        {
        }

        public FSimIntEntry(Modes mode, int value, int uniqueID)
        {
            mMode = mode;
            mValue = value;
            mUniqueID = uniqueID;
        }

        #region ISaveRef

        public void SaveInternal(FSavegameWriter writer)
        {
            writer.WriteEnum(mMode);
            writer.Write(mValue);
            writer.Write(mUniqueID);
        }

        public void LoadInternal(FSavegameReader reader)
        {
            mMode = reader.ReadEnum(Modes.None);
            mValue = reader.ReadInt();
            mUniqueID = reader.ReadInt();
        }

        #endregion
    }

    // Holds an int.

    [SaveVersion(1)]
    public class FSimInt : IFSimVariable, ISaveRef
    {
        /// <summary>
        /// Base value from which each recomputation starts.
        /// </summary>
        protected int   mDefaultValue;
        /// <summary>
        /// Cached result of the last CalculateValue, returned by Value without recomputation.
        /// </summary>
        protected int   mValue;
        /// <summary>
        /// Optional clamps, unset by default and applied after every entry.
        /// </summary>
        protected int? mUpperBound = null;
        protected int? mLowerBound = null;

        protected List<FSimIntEntry> mEntries = new List<FSimIntEntry>();

        public string Name { get; protected set; }
        public int    DefaultValue { get { return mDefaultValue; } }
        public int    Value { get { return mValue; } }

        public bool HasMods { get { return mEntries.Count > 0; } }
        /// <summary>
        /// Buff, normal and debuff compare the current value with the default, so exactly one of
        /// them is true.
        /// </summary>
        public bool IsBuff { get { return mValue > mDefaultValue; } }
        public bool IsNormal { get { return mValue == mDefaultValue; } }
        public bool IsDebuff { get { return mValue < mDefaultValue; } }

        public FSimInt()
        {
        }

        /// <summary>
        /// Bounds are assigned after Init, which does not touch them.
        /// </summary>
        public FSimInt(string name, int defaultValue, int? lowerbound = null, int? upperbound = null)
        {
            Init(name, defaultValue);
            mValue = defaultValue;
            mLowerBound = lowerbound;
            mUpperBound = upperbound;
        }

        /// <summary>
        /// Keeps the name, resets the default to 0 and drops all entries; the bounds are unchanged.
        /// </summary>
        public void Init()
        {
            Init(Name, 0);
        }

        public void Init(string name, int defaultValue)
        {
            Name = name;
            mDefaultValue = defaultValue;
            mValue = defaultValue;
            mEntries.Clear();
        }

        /// <summary>
        /// Recomputes without a vis command. With no entries the loop never runs, so the value
        /// becomes the default without any clamping.
        /// </summary>
        public void Clear(FSimWorld simWorld, FSimID ownerSimID)
        {
            mEntries.Clear();
            CalculateValue(simWorld, ownerSimID, false);
        }

        /// <summary>
        /// Recomputes over the existing entries without sending a vis command.
        /// </summary>
        public void SetDefaultValue(FSimWorld simWorld, FSimID ownerSimID, int defaultValue)
        {
            mDefaultValue = defaultValue;
            CalculateValue(simWorld, ownerSimID, false);
        }
        
        public int AddSet(FSimWorld simWorld, FSimID ownerSimID, int value, int uniqueID = -1, string waitEvent = null, bool sendChangeEvents = true, string applyFX = "")
        {
            FSimIntEntry entry = new FSimIntEntry(FSimIntEntry.Modes.Set, value, uniqueID);
            mEntries.Add(entry);
            return CalculateValue(simWorld, ownerSimID, sendChangeEvents, waitEvent, applyFX);
        }

        public int AddAdd(FSimWorld simWorld, FSimID ownerSimID, int value, int uniqueID = -1, string waitEvent = null, bool sendChangeEvents = true, string applyFX = "")
        {
            FSimIntEntry entry = new FSimIntEntry(FSimIntEntry.Modes.Add, value, uniqueID);
            mEntries.Add(entry);
            return CalculateValue(simWorld, ownerSimID, sendChangeEvents, waitEvent, applyFX);
        }

        public int AddMultiply(FSimWorld simWorld, FSimID ownerSimID, int value, int uniqueID = -1, string waitEvent = null, bool sendChangeEvents = true, string applyFX = "")
        {
            FSimIntEntry entry = new FSimIntEntry(FSimIntEntry.Modes.Multiply, value, uniqueID);
            mEntries.Add(entry);
            return CalculateValue(simWorld, ownerSimID, sendChangeEvents, waitEvent, applyFX);
        }

        public int AddDivide(FSimWorld simWorld, FSimID ownerSimID, int value, int uniqueID = -1, string waitEvent = null, bool sendChangeEvents = true, string applyFX = "")
        {
            FSimIntEntry entry = new FSimIntEntry(FSimIntEntry.Modes.Divide, value, uniqueID);
            mEntries.Add(entry);
            return CalculateValue(simWorld, ownerSimID, sendChangeEvents, waitEvent, applyFX);
        }

        /// <summary>
        /// Walks backward so RemoveAt does not shift entries not yet visited. Every entry sharing
        /// the ID is removed, including all untagged entries when called with -1. It recomputes and
        /// sends a vis command only when something was removed.
        /// </summary>
        public void RemoveEntriesForID(FSimWorld simWorld, FSimID ownerSimID, int uniqueID)
        {
            bool anyRemoved = false;
            for (int i=mEntries.Count-1;i>=0;--i)
            {
                if (mEntries[i].UniqueID == uniqueID)
                {
                    mEntries.RemoveAt(i);
                    anyRemoved = true;
                }
            }

            if (anyRemoved)
            {
                CalculateValue(simWorld, ownerSimID, true);
            }
        }

        /// <summary>
        /// Replays entries in insertion order from the default, so a Set discards earlier entries
        /// but later ones still apply: default 4 with Add 2, Set 1, Add 3 gives 4. Clamping happens
        /// after each entry rather than once at the end: default 10 with upper bound 12, Add 5 then
        /// Add -3 gives 12 then 9. Division truncates toward zero, so 7 divided by 2 is 3.
        /// </summary>
        protected int CalculateValue(FSimWorld simWorld, FSimID ownerSimID, bool sendVisCommand, string waitEvent = null, string applyFX = "")
        {
            int oldValue = mValue;
            mValue = mDefaultValue;

            for (int i=0;i<mEntries.Count;++i)
            {
                if (mEntries[i].Mode == FSimIntEntry.Modes.Set)
                {
                    mValue = mEntries[i].Value;
                }
                else if (mEntries[i].Mode == FSimIntEntry.Modes.Add)
                {
                    mValue += mEntries[i].Value;
                }
                else if (mEntries[i].Mode == FSimIntEntry.Modes.Multiply)
                {
                    mValue *= mEntries[i].Value;
                }
                else if (mEntries[i].Mode == FSimIntEntry.Modes.Divide)
                {
                    // A zero divisor yields 0 instead of throwing DivideByZeroException.
                    if (mEntries[i].Value == 0)
                    {
                        mValue = 0;
                    }
                    else
                    {
                        mValue /= mEntries[i].Value; 
                    }
                }
                
                if (mUpperBound.HasValue)
                {
                    mValue = mValue > mUpperBound.Value ? mUpperBound.Value : mValue;
                }

                if (mLowerBound.HasValue)
                { 
                    mValue = mValue < mLowerBound.Value ? mLowerBound.Value : mValue;
                }
            }

            var delta = mValue - oldValue;
            // An owner of FSimID.Invalid never posts a command, and simWorld is used only inside
            // this branch, so it may be null when no command is sent.
            if (sendVisCommand && oldValue != mValue && ownerSimID != FSimID.Invalid)
            {
                // Carries the name, new value, old value and their difference, for example 8, 5
                // and 3.
                var vc = new FVisCommandSimInt(ownerSimID, Name, mValue, oldValue, delta);
                if (FCoreUtil.Valid(waitEvent))
                {
                    vc.SetWaitData(ownerSimID, waitEvent);
                }
                if (FCoreUtil.Valid(applyFX))
                {
                    vc.ApplyFX = applyFX;
                }
                simWorld.AddVisCommand(vc, false);
            }
            return mValue;
        }

        #region Utility

        public override string ToString() {
            return Value.ToString();
        }

        public string ToString(string format) {
            return Value.ToString(format);
        }

        public string ToString(string format, IFormatProvider provider) {
            return Value.ToString(format, provider);
        }

        #endregion

        #region ISaveRef

        /// <summary>
        /// The computed value is saved as it stands and is not recomputed on load; each bound is
        /// written as a presence flag, followed by its number when present.
        /// </summary>
        public void SaveInternal(FSavegameWriter writer)
        {
            writer.Write(mDefaultValue);
            writer.Write(mValue);
            writer.WriteRefList(mEntries);
            writer.Write(Name);
            writer.Write(mLowerBound.HasValue);
            if (mLowerBound.HasValue) writer.Write(mLowerBound.Value);
            writer.Write(mUpperBound.HasValue);
            if (mUpperBound.HasValue) writer.Write(mUpperBound.Value);
        }

        public void LoadInternal(FSavegameReader reader)
        {
            mDefaultValue = reader.ReadInt();
            mValue = reader.ReadInt();
            mEntries = reader.ReadRefList<FSimIntEntry>();
            Name = reader.ReadString();
            // Version 0 saves lack the bounds; they load without clamps.
            if (reader.GetVersion(typeof(FSimInt)) >= 1)
            {
                mLowerBound = reader.ReadBool() ? reader.ReadInt() : (int?)null;
                mUpperBound = reader.ReadBool() ? reader.ReadInt() : (int?)null;
            }
        }

        #endregion
    }
}
