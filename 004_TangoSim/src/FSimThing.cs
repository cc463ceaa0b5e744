/*
 * Base sim object: an FSimID, the owning world, and a list of effect instances that it runs and
 * removes. The turn hooks let each instance react and drop those that report Complete, and the
 * Unapply methods call Unapply on matching instances before removing them. mEffectInstanceVersion
 * is bumped on list changes so that readers can notice them. SaveInternal and LoadInternal write
 * and read the ID, world, list and next instance ID in one fixed order.
 */
using System;
using System.Collections.Generic;
using BXPCoreUtil;

namespace TangoSim
{
	[SaveVersion(0)]
	public abstract class FSimThing : FSimSyncHelper, ISaveRef
	{
		protected FSimID mSimID = FSimID.Invalid;
		public FSimID SimID
		{
			get { return mSimID; }
			set { mSimID = value; }
		}

		/// <summary>
		/// Reads and writes only the numeric part of SimID; its ID type is kept.
		/// </summary>
		public int ID
		{
			get { return mSimID.ID; }
			set { mSimID.ID = value; }
		}

		protected FSimWorld mSimWorld;
		public override FSimWorld SimWorld
		{
			get { return mSimWorld; }
		}

		protected List<FSimEffectInstance> mEffectInstances = new List<FSimEffectInstance>();
		public List<FSimEffectInstance> EffectInstances { get { return mEffectInstances; } }

		public int PlayerID { get { return GetPlayerID(); } }

		protected int mNextEffectInstanceID;
		/// <summary>
		/// Init increments this counter rather than resetting it, and SaveInternal does not write
		/// it, so it only grows over a run.
		/// </summary>
		public int mEffectInstanceVersion;

		public FSimThing()
		{}

		/// <summary>
		/// This should initialize the object when it is allocated from a pool.
		/// </summary>
		public virtual void Init()
		{
			// Pool reset: clears the ID, world and effects, and restarts effect instance numbering
			// at 0.
			mSimID = FSimID.Invalid;
			mSimWorld = null;

			mEffectInstances.Clear();
			mNextEffectInstanceID = 0;
			++mEffectInstanceVersion;
		}

		/// <summary>
		/// Get the number of pages Dump supports. Most objects will only have one page.
		/// </summary>
		public virtual int GetNumberDumpPages()
		{
			return 1;
		}

		public virtual void Dump(string indention, string indent, int pageNumber, Action<string> log)
		{
			log(indention + "SimThing: " + mEffectInstances.Count + " effect instances:");
			for (int e = 0; e < mEffectInstances.Count; ++e)
				mEffectInstances[e].Dump(indention + indent, indent, log);
		}

		public virtual int GetPlayerID()
		{
			return -1;
		}

		public int GetNextEffectInstanceID()
		{
			// Post-increment, so the first call after Init returns 0, then 1, 2 and so on; the
			// counter is saved with the object.
			return mNextEffectInstanceID++;
		}

		public virtual bool AddEffectInstance(FSimEffectInstance b)
		{
			if (b == null)
				return false;

			mEffectInstances.Add(b);
			++mEffectInstanceVersion;
			return true;
		}

		public virtual void OnSummon(FSimID sourceID, FSimID secondarySourceID, bool startOfGame)
		{
			// pass
		}
		public virtual void OnKO(FSimID sourceID, FSimID secondarySourceID)
		{
			// pass
		}
		public virtual void OnDeath(FSimID sourceID, FSimID secondarySourceID, bool allowKO)
		{
			// pass
		}
		public virtual void OnStartTurn(int turnPlayerID)
		{
			// NOTE: The loop here is weird -- we want "thisOnStartTurn" to be able to Add/RemoveEffectInstances.
			for (int e = mEffectInstances.Count, i = 0; i < e; i++)
			{
				// e is the count at the start of the loop, so instances appended during this pass
				// first run next turn. Removing a Complete instance steps i and e back so that the
				// element shifting into slot i is not skipped.
				if (mEffectInstances[i].OnStartTurn(mSimWorld, mSimID, GetPlayerID(), turnPlayerID) == FSimEffectInstance.ResultTypes.Complete)
				{
					mEffectInstances.RemoveAt(i);
					++mEffectInstanceVersion;
					--i;
					--e;
				}
			}
		}
		public virtual void OnEndTurn(int turnPlayerID)
		{
			for (int e = mEffectInstances.Count, i = 0; i < e; i++)
			{
				// Uses the same removal scheme as OnStartTurn.
				if (mEffectInstances[i].OnEndTurn(mSimWorld, mSimID, GetPlayerID(), turnPlayerID) == FSimEffectInstance.ResultTypes.Complete)
				{
					mEffectInstances.RemoveAt(i);
					++mEffectInstanceVersion;
					--i;
					--e;
				}
			}
		}
		public virtual void OnEndStep()
		{
			// pass
		}

		public bool HasEffectInstances(FSimID sourceID)
		{
			for (int e = 0; e < mEffectInstances.Count; ++e)
				if (mEffectInstances[e].Parms.SourceID == sourceID)
					return true;
			return false;
		}
		public bool HasEffectInstance(int effectInstanceID)
		{
			for (int e = 0; e < mEffectInstances.Count; ++e)
				if (mEffectInstances[e].ID == effectInstanceID)
					return true;
			return false;
		}
		public bool HasEffectInstances(FSimID sourceID, string spellKey)
		{
			for (int e = 0; e < mEffectInstances.Count; ++e)
				if (mEffectInstances[e].Parms.SourceID == sourceID && mEffectInstances[e].Parms.SpellKey == spellKey)
					return true;
			return false;
		}
		public bool HasEffectInstancesSecondarySource(FSimID secondarySourceID, string spellKey)
		{
			for (int e = 0; e < mEffectInstances.Count; ++e)
				if (mEffectInstances[e].Parms.SecondarySourceID == secondarySourceID && mEffectInstances[e].Parms.SpellKey == spellKey)
					return true;
			return false;
		}
		/// <summary>
		/// Appends matches to the caller's list without clearing it, so the result is true whenever
		/// the list ends non-empty, including from entries it held before the call.
		/// </summary>
		public bool GetEffectInstances(FSimID sourceID, List<FSimEffectInstance> instances)
		{
			for (int e = 0; e < mEffectInstances.Count; ++e)
				if (mEffectInstances[e].Parms.SourceID == sourceID)
				{
					instances.Add(mEffectInstances[e]);
					++mEffectInstanceVersion;
				}
			return instances.Count > 0;
		}

		/// <summary>
		/// A null or empty spellKey matches any key. Each match is unapplied before removal, and
		/// --e re-checks the element shifted into its slot. For example, with [A(src 1), B(src 1),
		/// C(src 2)] and source 1, A and then B are removed, C stays, and true is returned.
		/// </summary>
		public bool UnapplyEffectInstances(FSimID sourceID, string spellKey = null)
		{
			bool found = false;
			for (int e = 0; e < mEffectInstances.Count; ++e)
			{
				if (mEffectInstances[e].Parms.SourceID == sourceID)
				{
					if (string.IsNullOrEmpty(spellKey) || mEffectInstances[e].Parms.SpellKey == spellKey)
					{
						mEffectInstances[e].Unapply(mSimWorld, mSimID);
						mEffectInstances.RemoveAt(e);
						++mEffectInstanceVersion;
						--e;
						found = true;
					}
				}
			}
			return found;
		}
		public bool UnapplyEffectInstancesFromSecondarySource(FSimID sourceID, string spellKey)
		{
			bool found = false;
			for (int e = 0; e < mEffectInstances.Count; ++e)
			{
				if (mEffectInstances[e].Parms.SecondarySourceID == sourceID)
				{
					if (string.IsNullOrEmpty(spellKey) || mEffectInstances[e].Parms.SpellKey == spellKey)
					{
						mEffectInstances[e].Unapply(mSimWorld, mSimID);
						mEffectInstances.RemoveAt(e);
						++mEffectInstanceVersion;
						--e;
						found = true;
					}
				}
			}
			return found;
		}
		public void UnapplyAllEffectInstances()
		{
			// Every instance is unapplied in list order before the list is cleared.
			for (int e = 0; e < mEffectInstances.Count; ++e)
				mEffectInstances[e].Unapply(mSimWorld, mSimID);
			mEffectInstances.Clear();
			++mEffectInstanceVersion;
		}

		public virtual void SyncState()
		{
			SyncLog("EffectInstances count", mEffectInstances.Count);
			for (int e = 0; e < mEffectInstances.Count; ++e)
				mEffectInstances[e].Sync(SimWorld.Sync);
		}
		public virtual void SaveInternal(FSavegameWriter writer)
		{
			// The order here must match LoadInternal; the version counter is not written.
			FSaveNonRef.Write(writer, mSimID);
			FSaveRef.WriteRef(writer, mSimWorld);

			FSaveRef.WriteRefList(writer, mEffectInstances);
			writer.Write(mNextEffectInstanceID);
		}
		public virtual void LoadInternal(FSavegameReader reader)
		{
			mSimID = FSaveNonRef.Read<FSimID>(reader);
			mSimWorld = FSaveRef.ReadRef<FSimWorld>(reader);

			mEffectInstances = FSaveRef.ReadRefList<FSimEffectInstance>(reader);
			mNextEffectInstanceID = reader.ReadInt();
		}
	}
}
