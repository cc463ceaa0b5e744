/*
 * Keeps the simulation's triggers, filing each one as active, inactive or complete, and keeps a
 * set of named integer variables. LoadXml builds triggers from XML, gives each a sequential ID,
 * and passes it to AddTrigger, which files it by its own IsActive flag. Activation and
 * deactivation requests only queue the trigger. OnEndStep invokes the active triggers and then
 * applies the queued activations, deactivations and completions, in that order. SaveInternal and
 * LoadInternal handle every field in one fixed order, and the two must stay matched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using BXPCoreUtil;

namespace TangoSim {
	[SaveVersion(0)]
	public class FSimTriggerManager : ISaveRef {

		protected FSimWorld mWorld;
		public FSimWorld World { get { return mWorld; } }

		/// <summary>
		/// ID for the next trigger loaded from XML. It advances only when a trigger loads and its
		/// name is new, so the next trigger reuses the ID of a failed or duplicate one.
		/// </summary>
		protected int mNextTriggerID = 0;

		/// <summary>
		/// Holds every accepted trigger by name, whichever list it is in. Names must be unique,
		/// because AddTrigger uses Dictionary.Add, which throws on a duplicate key.
		/// </summary>
		protected Dictionary<string, FSimTrigger> mTriggers = new Dictionary<string, FSimTrigger>();

		/// <summary>
		/// A trigger that is not complete sits in the active or the inactive list.
		/// ChangeTriggerActivation refuses complete triggers, so they cannot be re-activated.
		/// </summary>
		protected List<FSimTrigger> mActiveTriggers = new List<FSimTrigger>();
		protected List<FSimTrigger> mInactiveTriggers = new List<FSimTrigger>();
		protected List<FSimTrigger> mCompleteTriggers = new List<FSimTrigger>();

		/// <summary>
		/// Pending moves, filled by ChangeTriggerActivation and by the first pass of OnEndStep.
		/// OnEndStep applies and clears all three.
		/// </summary>
		protected List<FSimTrigger> mTriggersToActivate = new List<FSimTrigger>();
		protected List<FSimTrigger> mTriggersToDeactivate = new List<FSimTrigger>();
		protected List<FSimTrigger> mTriggersToComplete = new List<FSimTrigger>();

		/// <summary>
		/// Named integer variables, created on demand by GetOrCreateVariable.
		/// </summary>
		protected Dictionary<string, FSimTriggerVariable> mTriggerVariables = new Dictionary<string, FSimTriggerVariable>();

		public FSimTriggerManager() {
		}

		public bool Initialize(FSimWorld world) {
			if (world == null)
				return false;

			mWorld = world;

			return true;
		}

		/// <summary>
		/// Logs each list's count and then its names, six to a line, since numOnLine resets once it
		/// passes 5. It then logs each variable's name and value. indention prefixes every line,
		/// and indent adds one more level to the name lines.
		/// </summary>
		public void Dump(string indention, string indent, Action<string> log) {
			log(indention + mActiveTriggers.Count + " Active Triggers:");
			int numOnLine = 0;
			string line = "";
			for (int i = 0; i < mActiveTriggers.Count; i++) {
				if (numOnLine == 0)
					line = mActiveTriggers[i].Name;
				else
					line = line + ", " + mActiveTriggers[i].Name;

				++numOnLine;
				if (numOnLine > 5) {
					log(indention + indent + line);
					line = "";
					numOnLine = 0;
				}
			}
			// Flushes a partial line. For example, with 8 triggers the first line holds 6 names
			// and the last 2 are logged here.
			if (!string.IsNullOrEmpty(line))
				log(indention + indent + line);


			log(indention + mInactiveTriggers.Count + " Inactive Triggers:");
			numOnLine = 0;
			line = "";
			for (int i = 0; i < mInactiveTriggers.Count; i++) {
				if (numOnLine == 0)
					line = mInactiveTriggers[i].Name;
				else
					line = line + ", " + mInactiveTriggers[i].Name;

				++numOnLine;
				if (numOnLine > 5) {
					log(indention + indent + line);
					line = "";
					numOnLine = 0;
				}
			}
			if (!string.IsNullOrEmpty(line))
				log(indention + indent + line);


			log(indention + mCompleteTriggers.Count + " Complete Triggers:");
			numOnLine = 0;
			line = "";
			for (int i = 0; i < mCompleteTriggers.Count; i++) {
				if (numOnLine == 0)
					line = mCompleteTriggers[i].Name;
				else
					line = line + ", " + mCompleteTriggers[i].Name;

				++numOnLine;
				if (numOnLine > 5) {
					log(indention + indent + line);
					line = "";
					numOnLine = 0;
				}
			}
			if (!string.IsNullOrEmpty(line))
				log(indention + indent + line);

			log(indention + mTriggerVariables.Count + " Variables:");
			foreach (var v in mTriggerVariables)
				log(indention + indent + v.Value.Name + ": " + v.Value.Value);
		}

		/// <summary>
		/// Handles only child elements named Trigger and skips other elements and non-element
		/// nodes. A load failure or a duplicate name is reported through FSim.Error and the trigger
		/// is dropped. The method returns true regardless.
		/// </summary>
		public bool LoadXml(XmlElement root) {
			foreach (XmlNode n in root.ChildNodes) {
				if (n.NodeType == XmlNodeType.Element) {
					XmlElement child = n as XmlElement;
					if (child.Name == "Trigger") {
						FSimTrigger newTrigger = new FSimTrigger();
						if (newTrigger != null) {
							newTrigger.Init(this);

							if (newTrigger.LoadXml(child, mNextTriggerID) == false) {
								FSim.Error("Failed to load trigger with ID=" + mNextTriggerID + ".");
							} else {
								// This check must run before AddTrigger, because its
								// Dictionary.Add would throw on a duplicate name.
								if (mTriggers.ContainsKey(newTrigger.Name))
									FSim.Error("Error: Trigger Manager already contains trigger with name '" + newTrigger.Name + "'.");
								else {
									++mNextTriggerID;
									AddTrigger(newTrigger);
								}
							}
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Registers the trigger and files it straight into the active or inactive list, bypassing
		/// the activation queue. A null trigger is ignored without any report.
		/// </summary>
		public void AddTrigger(FSimTrigger trigger) {
			if (mTriggers == null || mTriggersToActivate == null || mInactiveTriggers == null || trigger == null)
				return;

			mTriggers.Add(trigger.Name, trigger);

			if (trigger.IsActive)
				mActiveTriggers.Add(trigger);
			else
				mInactiveTriggers.Add(trigger);
		}

		public FSimTrigger GetTrigger(string triggerName) {
			if (triggerName == null)
				return null;
			FSimTrigger trigger;
			if (mTriggers.TryGetValue(triggerName, out trigger) == false)
				return null;
			return trigger;
		}

		/// <summary>
		/// Returns the first active trigger, in list order, that matches the player and win flag,
		/// or null. Inactive and complete triggers are not checked.
		/// </summary>
		public FSimTrigger FindGameOverTrigger(FSimPlayer referencePlayer, bool win) {
			for (int i = 0; i < mActiveTriggers.Count; i++) {
				if (mActiveTriggers[i].IsGameOverTrigger(referencePlayer, win))
					return mActiveTriggers[i];
			}
			return null;
		}

		/// <summary>
		/// The whole pass runs inside a PushLowerAndDelay bracket on the world's SubStepManager.
		/// The finally block makes sure the matching Pop runs even if a trigger throws.
		/// </summary>
		public void OnEndStep() {
			try {
				World.SubStepManager.PushLowerAndDelay();

				// 1st Pass, check all active triggers
				for (int i = 0; i < mActiveTriggers.Count; i++) {
					FSimTrigger trigger = mActiveTriggers[i];

					// A trigger already queued for deactivation in this step is skipped instead of
					// invoked.
					if (!mTriggersToDeactivate.Contains(trigger)) {
						if (trigger.CanInvoke(World)) {
							if (trigger.Invoke(World, true)) {
								// A trigger is queued for completion only when Invoke returns true
								// and it then reports IsComplete. It stays in the active list
								// until the fourth pass.
								if (trigger.IsComplete)
									mTriggersToComplete.Add(trigger);
							}
						}
					}
				}

				// 2nd Pass, activate any triggers requested
				for (int i = 0; i < mTriggersToActivate.Count; i++) {
					// Triggers activated here are not invoked until the next OnEndStep, because
					// the first pass has already run.
					FSimTrigger trigger = mTriggersToActivate[i];

					mInactiveTriggers.Remove(trigger);
					trigger.Activate();

					mActiveTriggers.Add(trigger);
				}
				mTriggersToActivate.Clear();

				// 3rd Pass, add any deactivateTriggers requested
				for (int i = 0; i < mTriggersToDeactivate.Count; i++) {
					FSimTrigger trigger = mTriggersToDeactivate[i];

					// Deactivated triggers go back to the inactive list, so a later activation
					// request can queue them again.
					mActiveTriggers.Remove(trigger);
					mInactiveTriggers.Add(trigger);

					trigger.Deactivate();
				}
				mTriggersToDeactivate.Clear();

				// 4th Pass, add any completeTriggers requested
				for (int i = 0; i < mTriggersToComplete.Count; i++) {
					FSimTrigger trigger = mTriggersToComplete[i];

					mActiveTriggers.Remove(trigger);
					mCompleteTriggers.Add(trigger);

					trigger.Complete();
				}
				mTriggersToComplete.Clear();
			} finally {
				World.SubStepManager.Pop_PushLowerAndDelay();
			}
		}

		/// <summary>
		/// Takes effect only at the next OnEndStep.
		/// </summary>
		public bool ActivateTrigger(string triggerName) {
			return ChangeTriggerActivation(triggerName, FSimTrigger.States.Active);
		}

		/// <summary>
		/// Queues every inactive trigger that carries the tag. ChangeTriggerActivation only queues,
		/// so mInactiveTriggers is not changed while this loop walks it. Returns false if any
		/// request failed.
		/// </summary>
		public bool ActivateTag(string tagName) {
			bool retVal = true;
			for (int i = 0; i < mInactiveTriggers.Count; i++) {
				FSimTrigger trigger = mInactiveTriggers[i];
				if (!trigger.IsTag(tagName))
					continue;

				if (!ChangeTriggerActivation(trigger.Name, FSimTrigger.States.Active))
					retVal = false;
			}
			return retVal;
		}

		public bool DeactivateTrigger(string triggerName) {
			return ChangeTriggerActivation(triggerName, FSimTrigger.States.Inactive);
		}

		/// <summary>
		/// Works like ActivateTag on the active list. The loop is safe for the same reason, because
		/// nothing leaves mActiveTriggers until OnEndStep.
		/// </summary>
		public bool DeactivateTag(string tagName) {
			bool retVal = true;
			for (int i = 0; i < mActiveTriggers.Count; i++) {
				FSimTrigger trigger = mActiveTriggers[i];
				if (!trigger.IsTag(tagName))
					continue;

				if (!ChangeTriggerActivation(trigger.Name, FSimTrigger.States.Inactive))
					retVal = false;
			}
			return retVal;
		}

		/// <summary>
		/// Queues the change for OnEndStep instead of moving the trigger now. Returns false for an
		/// unknown name, which is logged, or for a complete trigger. Otherwise it returns true,
		/// even when nothing was queued.
		/// </summary>
		public bool ChangeTriggerActivation(string triggerName, FSimTrigger.States state) {
			FSimTrigger trigger = GetTrigger(triggerName);
			if (trigger == null) {
				FSim.Error("Invalid triggerName '" + triggerName + "' in call to ChangeTriggerActivation.");
				return false;
			}

			if (trigger.IsComplete)
				return false;

			if (state == FSimTrigger.States.Active) {
				// Guards against queueing an already active trigger, or queueing the same
				// trigger twice in one step.
				if (!mActiveTriggers.Contains(trigger) && !mTriggersToActivate.Contains(trigger))
					mTriggersToActivate.Add(trigger);
			} else {
				if (!mInactiveTriggers.Contains(trigger))
					mTriggersToDeactivate.Add(trigger);
			}
			return true;
		}

		public FSimTriggerVariable GetVariable(string name) {
			if (string.IsNullOrEmpty(name))
				return null;
			FSimTriggerVariable var;
			if (!mTriggerVariables.TryGetValue(name, out var))
				return null;
			return var;
		}

		/// <summary>
		/// Returns the named variable, creating and registering it with value 0 if it is missing. A
		/// null or empty name returns null and creates nothing.
		/// </summary>
		public FSimTriggerVariable GetOrCreateVariable(string name) {
			if (string.IsNullOrEmpty(name))
				return null;

			FSimTriggerVariable var;
			if (!mTriggerVariables.TryGetValue(name, out var)) {
				var = new FSimTriggerVariable();
				var.Init();
				var.SetData(name, 0);
				mTriggerVariables.Add(var.Name, var);
			}

			return var;
		}

		/// <summary>
		/// Each field is written in a fixed order, and LoadInternal reads them back in that same
		/// order. Adding or reordering a field means changing both methods.
		/// </summary>
		public void SaveInternal(FSavegameWriter writer) {
			FSaveRef.WriteRef(writer, mWorld);
			writer.Write(mNextTriggerID);

			FSaveRef.WriteStringRefDict(writer, mTriggers);

			FSaveRef.WriteRefList(writer, mActiveTriggers);
			FSaveRef.WriteRefList(writer, mInactiveTriggers);
			FSaveRef.WriteRefList(writer, mCompleteTriggers);
			FSaveRef.WriteRefList(writer, mTriggersToActivate);
			FSaveRef.WriteRefList(writer, mTriggersToDeactivate);
			FSaveRef.WriteRefList(writer, mTriggersToComplete);

			FSaveRef.WriteStringRefDict(writer, mTriggerVariables);
		}

		public void LoadInternal(FSavegameReader reader) {
			mWorld = FSaveRef.ReadRef<FSimWorld>(reader);
			mNextTriggerID = reader.ReadInt();

			mTriggers = FSaveRef.ReadStringRefDict<FSimTrigger>(reader);

			mActiveTriggers = FSaveRef.ReadRefList<FSimTrigger>(reader);
			mInactiveTriggers = FSaveRef.ReadRefList<FSimTrigger>(reader);
			mCompleteTriggers = FSaveRef.ReadRefList<FSimTrigger>(reader);
			mTriggersToActivate = FSaveRef.ReadRefList<FSimTrigger>(reader);
			mTriggersToDeactivate = FSaveRef.ReadRefList<FSimTrigger>(reader);
			mTriggersToComplete = FSaveRef.ReadRefList<FSimTrigger>(reader);

			mTriggerVariables = FSaveRef.ReadStringRefDict<FSimTriggerVariable>(reader);
		}
	}
}
