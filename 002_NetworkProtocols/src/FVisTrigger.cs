/*
 * A named trigger that runs its effects when it is Active and its requirements hold. Invoke checks
 * the state and the requirements, runs every effect in list order, counts the call, and completes
 * the trigger once the count reaches its limit. Complete is terminal, because every state change
 * is refused after it. The requirements combine as all-of by default, or any-of when
 * OrRequirements is set. Saves record the owning manager, the fields and the lists by reference,
 * and version 1 added the OrRequirements flag.
 */
using System.Collections.Generic;
using System.Xml;
using BXPCoreUtil;
using SaveEnum = BXPCoreUtil.SaveEnumerationAttribute;

[SaveVersion(1)]
public class FVisTrigger : ISaveRef
{
    //==== Constructors and Initialization ====
    public FVisTrigger()
    {
    }
    /// <summary>
    /// Set only by Init or LoadInternal. It is saved as a reference, not by value.
    /// </summary>
    protected FVisTriggerManager mTriggerManager;
    public FVisTriggerManager TriggerManager
    {
        get { return mTriggerManager; }
    }
    public int ID { get; protected set; }
    public string Name { get; protected set; }
    public States State { get; protected set; }
    public bool OrRequirements { get; protected set; }

    /// <summary>
    /// Filled by LoadXml in XML order, and evaluated in that same order by CheckRequirements.
    /// </summary>
    protected List<FRequirement<FVisWorld>> mRequirements = new List<FRequirement<FVisWorld>>();
    protected List<FVisEffect> mEffects = new List<FVisEffect>();
    public bool IsInactive
    {
        get { return State == States.Inactive; }
    }

    public bool IsActive
    {
        get { return State == States.Active; }
    }

    public bool IsComplete
    {
        get { return State == States.Complete; }
    }

    public List<FRequirement<FVisWorld>> Requirements
    {
        get { return mRequirements; }
    }

    public List<FVisEffect> Effects
    {
        get { return mEffects; }
    }

    public int InvokeCount { get; protected set; }
    /// <summary>
    /// Init sets 1. A negative limit means the trigger never completes itself (see Invoke), and 0
    /// behaves like 1.
    /// </summary>
    public int InvokeLimit { get; protected set; }

    [SaveEnum]
    public enum States : int
    {
        None = 0,
        Inactive,
        Active,
        Complete
    };

    //==== Methods ====
    public override string ToString()
    {
        return Name + "(TriggerID:" + ID + ":State:" + State.ToString() + ")";
    }

    /// <summary>
    /// Must be called before LoadXml. It resets the fields and clears the lists, so an instance can
    /// be reused without keeping old requirements or effects.
    /// </summary>
    public void Init( FVisTriggerManager tm)
    {
        mTriggerManager = tm;
        ID = -1;
        Name = string.Empty;
        // New triggers start Active, the same default LoadXml uses when "State" is absent.
        State = States.Active;
        OrRequirements = false;
        mRequirements.Clear();
        mEffects.Clear();
        InvokeCount = 0;
        InvokeLimit = 1;
    }
    
    public string DebugInfo(FVisWorld visWorld)
    {
        string info = string.Format("{0}, State {1}", Name, State);
        for (int identifier = 0; identifier < mRequirements.Count; identifier++)
        {
            // Requirements of another FRequirement type are left out of the text. Evaluate is
            // called for each listed one, so debug output shows the live results.
            FVisRequirement requirement = mRequirements[identifier] as FVisRequirement;
            if (requirement == null) { continue; }
            info += string.Format("\n  Req{0} {1}: {2}", identifier, requirement.Evaluate(visWorld), requirement.DebugInfo(visWorld));
        }
        return info;
    }

    public bool LoadXml(XmlElement root, int newID)
    {
        bool success = true;
        ID = newID;
        Name = root.GetAttrib("Name", Name);
        OrRequirements = root.GetAttrib("OrRequirements", OrRequirements);
        if (string.IsNullOrEmpty(Name))
        {
            // An unnamed trigger is named after its ID, for example ID 7 gives "Trigger7".
            Name = "Trigger" + ID;
        }
        string stateString = root.GetAttrib("State", States.Active.ToString());
        States newState = States.None;
        // An unparseable state stops the load before any child elements are read, so the trigger
        // has no requirements or effects.
        if (!FEnum.TryParse(stateString, out newState))
        {
            return false;
        }
        State = newState;
        InvokeCount = 0;
        // Uses the limit Init set as the fallback, so a missing attribute means the trigger can be
        // invoked only once.
        InvokeLimit = root.GetAttrib("InvokeLimit", InvokeLimit);
        // A child that fails to load sets success to false, but the loop goes on. Valid siblings
        // are still added, and the method returns false with a partly filled trigger.
        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.NodeType != XmlNodeType.Element) { continue; }
            XmlElement element = node as XmlElement;
            if (element == null) { continue; }
            if (node.Name == "VisRequire")
            {
                FRequirement<FVisWorld> requirement = FVisRequirement.AllocateRequirementForXmlElement(element);
                if (requirement == null)
                {
                    success = false;
                    continue;
                }
                // Init runs before LoadXml, because the requirement classes' LoadXml keeps Init
                // defaults for missing attributes and appends to lists that Init creates.
                requirement.Init();
                if (!requirement.LoadXml(element))
                {
                    success = false;
                    continue;
                }
                mRequirements.Add(requirement);
            }
            else if (node.Name == "VisEffect")
            {
                FVisEffect effect = FVisEffect.CreateFromXmlNode(element);
                if (effect == null)
                {
                    success = false;
                    continue;
                }
                mEffects.Add(effect);
            }
        }
        return success;
    }

    protected bool ChangeState(States newState)
    {
        // Once Complete, every transition, including Complete again, returns false and changes
        // nothing.
        if (IsComplete) { return false; }
        State = newState;
        return true;
    }

    public bool Activate()
    {
        return ChangeState(States.Active);
    }
    
    public bool Deactivate()
    {
        return ChangeState(States.Inactive);
    }

    public bool Complete()
    {
        return ChangeState(States.Complete);
    }

    public bool Invoke(FVisWorld visWorld)
    {
        if(!CanInvoke(visWorld))
        {
            return false;
        }
        // Effects run in list order, all of them, before the count is updated.
        int effectCount = mEffects.Count;
        for (int identifier = 0; identifier < effectCount; identifier++)
        {
            mEffects[identifier].Invoke(visWorld);
        }
        InvokeCount++;
        // With InvokeLimit 3, the third successful invoke reaches 3 and completes the trigger.
        // Later CanInvoke calls then fail because the state is no longer Active. A negative limit
        // skips this check.
        if(InvokeLimit >= 0
            && InvokeCount >= InvokeLimit)
        {
            Complete();
        }
        return true;
    }
    
    public bool CanInvoke(FVisWorld visWorld)
    {
        // Inactive, Complete and None triggers never invoke, whatever their requirements.
        if (State != States.Active) { return false; }
        if(!CheckRequirements(visWorld)) {  return false; }
        return true;
    }

    public bool CheckRequirements(FVisWorld visWorld)
    {
        int requirementCount = mRequirements.Count;
        // A trigger with no requirements always passes.
        if (requirementCount <= 0) { return true; }
        // Any-of mode returns at the first met requirement, and all-of mode returns at the first
        // unmet one. Requirements after that point are not evaluated.
        if(OrRequirements)
        {
            for (int identifier = 0; identifier < requirementCount; identifier++)
            {
                if (mRequirements[identifier].Evaluate(visWorld))
                {
                    return true;
                }
            }
            return false;
        }
        else
        {
            for (int identifier = 0; identifier < requirementCount; identifier++)
            {
                if (!mRequirements[identifier].Evaluate(visWorld)) { return false; }            
            }
        }
        return true;
    }

    public void SaveInternal(FSavegameWriter writer)
    {
        // Field order here must match LoadInternal exactly, including where OrRequirements sits.
        FSaveRef.WriteRef(writer, mTriggerManager);
        writer.Write(ID);
        writer.Write(Name);
        writer.WriteEnum(State);
        writer.Write(OrRequirements);
        FSaveRef.WriteRefList(writer, mRequirements);
        FSaveRef.WriteRefList(writer, mEffects);
        writer.Write(InvokeCount);
        writer.Write(InvokeLimit);
    }

    /// <summary>
    /// Saves older than this version do not contain the OrRequirements flag.
    /// </summary>
    private const int cOrRequirementsVersion = 1;
    public void LoadInternal(FSavegameReader reader)
    {
        int version = reader.GetVersion(typeof(FVisTrigger));
        mTriggerManager = FSaveRef.ReadRef<FVisTriggerManager>(reader);
        ID = reader.ReadInt();
        Name = reader.ReadString();
        State = reader.ReadEnum(States.None);
        // For older saves nothing is read, and OrRequirements keeps whatever value the object
        // already held.
        if(version >= cOrRequirementsVersion)
        {
            OrRequirements = reader.ReadBool();
        }
        // Both lists are replaced by lists built by the reader, not cleared and refilled.
        mRequirements = FSaveRef.ReadRefList<FRequirement<FVisWorld>>(reader);
        mEffects = FSaveRef.ReadRefList<FVisEffect>(reader);
        InvokeCount = reader.ReadInt();
        InvokeLimit = reader.ReadInt();
    }
}
