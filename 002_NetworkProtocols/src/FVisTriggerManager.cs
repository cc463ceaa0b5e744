/*
 * Keeps a world's named triggers in active, inactive and complete lists and steps them each frame.
 * Triggers come from XML through LoadXml and AddTrigger. ActivateTrigger and DeactivateTrigger
 * only queue a request, and Update applies the queues after it has walked the active list, so
 * requests made during that walk touch only the queues. Named float variables and auto hints are
 * kept beside the triggers, and Update steps the hints too. Initialize must set the world before
 * Update, because every trigger and hint is given that world. SaveInternal and LoadInternal write
 * and read every collection in one fixed order.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using BXPCoreUtil;

[SaveVersion(1)]
public class FVisTriggerManager : ISaveRef
{
    /// <summary>
    /// A save whose stored version for this class is below this value has no auto hint list, and
    /// LoadInternal then keeps the list the instance already holds.
    /// </summary>
    const int cAutoHintVersion = 1;
    // ==========================================================================
    //                                       PUBLIC
    // ==========================================================================
    //
    // --------------------------------------------------------------------------
    //                                    ACCESS
    // --------------------------------------------------------------------------
    //

    public FVisWorld World { get { return mWorld; } }

    /// <summary>
    /// Returns the live list, not a copy, so a caller that edits it changes what Update steps.
    /// </summary>
    public List<FVisTriggerAutoHint> AutoHints { get { return mAutoHints; } }

    // --------------------------------------------------------------------------
    //                                  OPERATIONS
    // --------------------------------------------------------------------------
    //

    //
    // Initialize
    //
    public bool Initialize(FVisWorld world)
    {
        // A null world is rejected with false and leaves any earlier world in place.
        if (world == null) return false;

        mWorld = world;

        return true;
    }

    //
    // Dump
    //
    public void Dump(string indention, string indent, Action<string> log)
    {
        // Each group is logged as a count line, then its names six to a line. For example, 8
        // active triggers give one line of 6 names when crlf reaches 6, and a line of the last 2
        // names after the loop.
        log(indention + mActiveTriggers.Count + " Active Triggers:");

        int crlf = 0;
        string outstr = "";

        for (int i = 0; i < mActiveTriggers.Count; ++i)
        {
            if (crlf == 0)
                outstr = mActiveTriggers[i].Name;
            else
                outstr = outstr + ", " + mActiveTriggers[i].Name;
            ++crlf;
            if (crlf > 5)
            {
                log(indention + indent + outstr);
                outstr = "";
                crlf = 0;
            }
        }

        // Flushes a partial last line. This is skipped when the count is a multiple of six,
        // because outstr was reset after the last full line.
        if (!string.IsNullOrEmpty(outstr))
            log(indention + indent + outstr);

        log(indention + mInactiveTriggers.Count + " Inactive Triggers:");

        crlf = 0;
        outstr = "";

        for (int i = 0; i < mInactiveTriggers.Count; ++i)
        {
            if (crlf == 0)
                outstr = mInactiveTriggers[i].Name;
            else
                outstr = outstr + ", " + mInactiveTriggers[i].Name;
            ++crlf;
            if (crlf > 5)
            {
                log(indention + indent + outstr);
                outstr = "";
                crlf = 0;
            }
        }

        if (!string.IsNullOrEmpty(outstr))
            log(indention + indent + outstr);

        log(indention + mCompleteTriggers.Count + " Complete Triggers:");

        crlf = 0;
        outstr = "";

        for (int i = 0; i < mCompleteTriggers.Count; ++i)
        {
            if (crlf == 0)
                outstr = mCompleteTriggers[i].Name;
            else
                outstr = outstr + ", " + mCompleteTriggers[i].Name;
            ++crlf;
            if (crlf > 5)
            {
                log(indention + indent + outstr);
                outstr = "";
                crlf = 0;
            }
        }

        if (!string.IsNullOrEmpty(outstr))
            log(indention + indent + outstr);

        // Variables are logged one per line as name and value, in the dictionary's enumeration
        // order.
        log(indention + mTriggerVariables.Count + " Variables:");
        foreach (KeyValuePair<string, FVisTriggerVariable> var in mTriggerVariables)
        {
            log(indention + indent + var.Value.Name + ": " + var.Value.Value);
        }
    }

    //
    // LoadXml
    //
    public bool LoadXml(XmlElement simWorldClientInfoRoot)
    {
        // A null root returns false. Otherwise the result is true even when no trigger was loaded.
        if (simWorldClientInfoRoot == null)
            return false;

        foreach (XmlNode node in simWorldClientInfoRoot.ChildNodes)
        {
            if (node.NodeType != XmlNodeType.Element)
                continue;

            XmlElement element = node as XmlElement;

            // Only VisTrigger elements inside VisTriggers children of the root are read, and every
            // such section is processed. Other elements are ignored.
            if (element.Name == "VisTriggers")
            {
                XmlElement xmlTriggers = element;
                foreach (XmlNode triggerNode in xmlTriggers.ChildNodes)
                {
                    if (triggerNode.NodeType != XmlNodeType.Element)
                        continue;

                    XmlElement xmlTrigger = triggerNode as XmlElement;

                    if (xmlTrigger.Name == "VisTrigger")
                    {
                        FVisTrigger trigger = new FVisTrigger();
                        if (trigger == null)
                            continue;

                        // The trigger is bound to this manager before it parses its XML.
                        trigger.Init(this);
                        // The next free ID is offered to the trigger. A trigger that fails to
                        // parse is skipped and does not use up the ID.
                        if (!trigger.LoadXml(xmlTrigger, mNextTriggerID))
                            continue;

                        // When two triggers share a name, the first one loaded is kept. This check
                        // also stops the Dictionary.Add in AddTrigger from throwing on a duplicate
                        // key.
                        if (mTriggers.ContainsKey(trigger.Name))
                            continue;

                        // The ID advances only for accepted triggers. For example, if triggers are
                        // offered IDs 0 and 1, a rejected third one leaves the next accepted
                        // trigger with ID 2.
                        ++mNextTriggerID;

                        AddTrigger(trigger);
                    }
                }
            }
        }

        return true;
    }

    //
    // AddTrigger
    //
    public void AddTrigger(FVisTrigger trigger)
    {
        // A null trigger is ignored.
        if (mTriggers == null ||
            mTriggersToActivate == null ||
            mInactiveTriggers == null ||
            trigger == null)
            return;

        // Dictionary.Add throws on a duplicate or null name, so callers other than LoadXml must
        // make sure names are unique.
        mTriggers.Add(trigger.Name, trigger);
        // The trigger goes straight into a list by its own IsActive flag, without passing through
        // the activation queues.
        if (trigger.IsActive)
            mActiveTriggers.Add(trigger);
        else
            mInactiveTriggers.Add(trigger);
    }

    //
    // GetTrigger
    //
    public FVisTrigger GetTrigger(string triggerName)
    {
        // A null name returns null here, because Dictionary.TryGetValue would throw on a null key.
        if (triggerName == null)
            return null;

        FVisTrigger trigger;
        if (!mTriggers.TryGetValue(triggerName, out trigger))
            return null;

        return trigger;
    }

    //
    // Update
    //
    public void Update(float deltaTime)
    {

        // First phase: each active trigger not queued for deactivation is tested with CanInvoke
        // and then Invoke. One that invoked and now reports IsComplete is queued for completion.
        // Triggers queued for deactivation are skipped for this frame.
        for (int i = 0; i < mActiveTriggers.Count; ++i)
        {
            FVisTrigger trigger = mActiveTriggers[i];
            if (mTriggersToDeactivate.Contains(trigger))
                continue;

            if (!trigger.CanInvoke(mWorld))
                continue;

            if (!trigger.Invoke(mWorld))
                continue;

            if (trigger.IsComplete)
            {
                mTriggersToComplete.Add(trigger);
            }
        }

        // Activation is applied after the walk, so a trigger activated during this frame is first
        // evaluated on the next Update.
        for (int i = 0; i < mTriggersToActivate.Count; ++i)
        {
            FVisTrigger trigger = mTriggersToActivate[i];
            mInactiveTriggers.Remove(trigger);
            trigger.Activate();
            mActiveTriggers.Add(trigger);
        }
        mTriggersToActivate.Clear();

        // Deactivation is applied after activation, and the trigger goes back to the inactive list
        // before Deactivate is called on it.
        for (int i = 0; i < mTriggersToDeactivate.Count; ++i)
        {
            FVisTrigger trigger = mTriggersToDeactivate[i];
            mActiveTriggers.Remove(trigger);
            mInactiveTriggers.Add(trigger);
            trigger.Deactivate();
        }
        mTriggersToDeactivate.Clear();

        // Completion is applied last. A completed trigger leaves the active list for good, since
        // ChangeTriggerActivation refuses triggers whose IsComplete is set.
        for (int i = 0; i < mTriggersToComplete.Count; ++i)
        {
            FVisTrigger trigger = mTriggersToComplete[i];
            mActiveTriggers.Remove(trigger);
            mCompleteTriggers.Add(trigger);
            trigger.Complete();
        }
        mTriggersToComplete.Clear();

        // Hints are stepped after all trigger list changes, with the same world and frame time.
        for (int i = 0; i < mAutoHints.Count; ++i)
            mAutoHints[i].Update(mWorld, deltaTime);
    }

    //
    // UpdatePaused
    //
    public void UpdatePaused()
    {
        // While paused, triggers are not evaluated and only the hints are told about the pause.
        for (int i = 0; i < mAutoHints.Count; ++i)
            mAutoHints[i].UpdatePaused();
    }

    //
    // ActivateTrigger
    //
    public bool ActivateTrigger(string triggerName)
    {
        return ChangeTriggerActivation(triggerName, FVisTrigger.States.Active);
    }

    //
    // DeactivateTrigger
    //
    public bool DeactivateTrigger(string triggerName)
    {
        return ChangeTriggerActivation(triggerName, FVisTrigger.States.Inactive);
    }

    //
    // ChangeTriggerActivation
    //
    public bool ChangeTriggerActivation(string triggerName, FVisTrigger.States state)
    {
        // Returns false for an unknown name and for a completed trigger. Otherwise it returns
        // true, whether the request was queued now or needed nothing.
        FVisTrigger trigger = GetTrigger(triggerName);
        if (trigger == null)
            return false;
        if (trigger.IsComplete)
            return false;

        if (state == FVisTrigger.States.Active)
        {
            // Checks the lists as they stand, not the pending queues. If an active trigger is
            // queued for deactivation, a later activation in the same frame finds it still active
            // and is dropped, so the trigger ends up inactive.
            if (mActiveTriggers.Contains(trigger) || mTriggersToActivate.Contains(trigger))
                return true;
            mTriggersToActivate.Add(trigger);
        }
        else
        {
            // Likewise, an inactive trigger queued for activation ignores a deactivation in the
            // same frame, because it is still in the inactive list.
            if (mInactiveTriggers.Contains(trigger) || mTriggersToDeactivate.Contains(trigger))
                return true;
            mTriggersToDeactivate.Add(trigger);
        }

        return true;
    }

    //
    // GetVariable
    //
    public FVisTriggerVariable GetVariable(string name)
    {
        // A null or empty name returns null without a lookup.
        if (string.IsNullOrEmpty(name))
            return null;

        FVisTriggerVariable variable;
        if (!mTriggerVariables.TryGetValue(name, out variable))
            return null;

        return variable;
    }

    //
    // GetOrCreateVariable
    //
    public FVisTriggerVariable GetOrCreateVariable(string name)
    {
        // A null or empty name returns null and creates nothing. A missing name is added with a
        // value of 0.
        if (string.IsNullOrEmpty(name))
            return null;

        FVisTriggerVariable variable;
        if (!mTriggerVariables.TryGetValue(name, out variable))
        {
            variable = new FVisTriggerVariable();
            variable.Init();
            variable.SetData(name, 0.0f);

            // The key is the name that SetData has just stored.
            mTriggerVariables.Add(variable.Name, variable);
        }

        return variable;
    }

    //
    // DestroyAutoHint
    //
    public void DestroyAutoHint(string name)
    {
        // Removes only the first hint whose name matches, calling Cleanup before removal. If no
        // name matches, nothing happens.
        int numHints = mAutoHints.Count;
        for (int i = 0; i < numHints; ++i)
        {
            if (mAutoHints[i].HintName == name)
            {
                mAutoHints[i].Cleanup();
                mAutoHints.RemoveAt(i);
                return;
            }
        }
    }

    //
    // DestroyAllAutoHints
    //
    public void DestroyAllAutoHints()
    {
        // Works from the end, and each hint is cleaned up before it is removed.
        while (mAutoHints.Count > 0)
        {
            int index = mAutoHints.Count - 1;
            mAutoHints[index].Cleanup();
            mAutoHints.RemoveAt(index);
        }
    }

    //
    // CreateAutoHint
    //
    public void CreateAutoHint(
        string hintName,
        string hintType,
        Fix64 delay,
        string unit,
        string tags,
        string tags2,
        string player,
        string targetUnit,
        FPoint2 targetTile,
        string prefab,
        string node,
        string cardName)
    {
        // Hint names are not checked for duplicates. If a name is repeated, DestroyAutoHint
        // removes only the earliest hint with that name.
        FVisTriggerAutoHint hint = new FVisTriggerAutoHint(
            hintName, hintType, delay, unit, tags, tags2, player,
            targetUnit, targetTile, prefab, node, cardName);

        mAutoHints.Add(hint);
    }

    //
    // SaveInternal
    //
    public void SaveInternal(FSavegameWriter writer)
    {
        // The write order here must match the read order in LoadInternal field for field. mWorld
        // is not part of the save data.
        writer.Write(mNextTriggerID);

        FSaveRef.WriteStringRefDict(writer, mTriggers);
        FSaveRef.WriteRefList(writer, mActiveTriggers);
        FSaveRef.WriteRefList(writer, mInactiveTriggers);
        FSaveRef.WriteRefList(writer, mCompleteTriggers);
        FSaveRef.WriteRefList(writer, mTriggersToActivate);
        FSaveRef.WriteRefList(writer, mTriggersToDeactivate);
        FSaveRef.WriteRefList(writer, mTriggersToComplete);

        FSaveRef.WriteStringRefDict(writer, mTriggerVariables);

        FSaveRef.WriteRefList(writer, mAutoHints);
    }

    //
    // LoadInternal
    //
    public void LoadInternal(FSavegameReader reader)
    {
        // The version of this class recorded in the save decides whether the auto hint list
        // follows.
        int version = reader.GetVersion(typeof(FVisTriggerManager));

        mNextTriggerID = reader.ReadInt();

        mTriggers = FSaveRef.ReadStringRefDict<FVisTrigger>(reader);
        mActiveTriggers = FSaveRef.ReadRefList<FVisTrigger>(reader);
        mInactiveTriggers = FSaveRef.ReadRefList<FVisTrigger>(reader);
        mCompleteTriggers = FSaveRef.ReadRefList<FVisTrigger>(reader);
        mTriggersToActivate = FSaveRef.ReadRefList<FVisTrigger>(reader);
        mTriggersToDeactivate = FSaveRef.ReadRefList<FVisTrigger>(reader);
        mTriggersToComplete = FSaveRef.ReadRefList<FVisTrigger>(reader);

        mTriggerVariables = FSaveRef.ReadStringRefDict<FVisTriggerVariable>(reader);

        // Older saves end after the variables, so the auto hint list is read only when the version
        // allows it.
        if (version >= cAutoHintVersion)
        {
            mAutoHints = FSaveRef.ReadRefList<FVisTriggerAutoHint>(reader);
        }
    }

    // ==========================================================================
    //                                      PROTECTED
    // ==========================================================================

    protected FVisWorld mWorld;

    /// <summary>
    /// The ID offered to the next trigger read from XML.
    /// </summary>
    protected int mNextTriggerID = 0;
    /// <summary>
    /// Every added trigger by name, including completed ones. GetTrigger uses it for lookups.
    /// </summary>
    protected Dictionary<string, FVisTrigger> mTriggers = new Dictionary<string, FVisTrigger>();
    /// <summary>
    /// Triggers that Update evaluates each frame.
    /// </summary>
    protected List<FVisTrigger> mActiveTriggers = new List<FVisTrigger>();
    protected List<FVisTrigger> mInactiveTriggers = new List<FVisTrigger>();
    protected List<FVisTrigger> mCompleteTriggers = new List<FVisTrigger>();
    /// <summary>
    /// Requests queued between updates or during one, and cleared once each Update has applied
    /// them.
    /// </summary>
    protected List<FVisTrigger> mTriggersToActivate = new List<FVisTrigger>();
    protected List<FVisTrigger> mTriggersToDeactivate = new List<FVisTrigger>();
    /// <summary>
    /// Filled only during Update's evaluation walk, and emptied in the same Update.
    /// </summary>
    protected List<FVisTrigger> mTriggersToComplete = new List<FVisTrigger>();
    /// <summary>
    /// Variables keyed by name, created on demand by GetOrCreateVariable.
    /// </summary>
    protected Dictionary<string, FVisTriggerVariable> mTriggerVariables = new Dictionary<string, FVisTriggerVariable>();
    protected List<FVisTriggerAutoHint> mAutoHints = new List<FVisTriggerAutoHint>();
}
