/*
 * Met when a named vis trigger is in one configured state. LoadXml maps the "State" text to an
 * enum value, EvaluateCore looks the trigger up in the world's trigger manager and compares
 * states, and DebugInfo explains the comparison the same way. The trigger name and the state are
 * saved and restored in order.
 */
using System.Xml;

public class FVisRequirementVisTriggerState : FVisRequirement
{
    //==== Constructors and Initialization ====
    public FVisRequirementVisTriggerState()
    {
    }
    //==== Properties ====
    public string VisTriggerName { get; protected set; }
    public FVisTrigger.States State { get; protected set; }

    //==== Methods ====
    public override void Init()
    {
        base.Init();
        VisTriggerName = string.Empty;
        State = FVisTrigger.States.None;
    }

    public override bool LoadXml(System.Xml.XmlElement root)
    {
        bool success = base.LoadXml(root);
        if (!success)
        {
            return false;
        }
        VisTriggerName = root.GetAttrib("Name", VisTriggerName);
        // The default text is "None", which the switch below maps to States.None.
        string stateString = root.GetAttrib("State", FVisTrigger.States.None.ToString());
        // Matching is exact and case-sensitive. Text such as "active" or "Done" falls to the
        // default and becomes None without failing the load, so LoadXml returns true whenever the
        // base load succeeds.
        switch (stateString)
        {
            case "Inactive":
                State = FVisTrigger.States.Inactive;
                break;
            case "Active":
                State = FVisTrigger.States.Active;
                break;
            case "Complete":
                State = FVisTrigger.States.Complete;
                break;
            case "None":
                State = FVisTrigger.States.None;
                break;
            default:
                State = FVisTrigger.States.None;
                break;
        }
        return true;
    }

    protected override EvaluateReturnCode EvaluateCore(FVisWorld visWorld)
    {
        if (visWorld == null) { return EvaluateReturnCode.EVALUATE_ERROR; }
        FVisTriggerManager triggerManager = visWorld.Triggers;
        if (triggerManager == null) { return EvaluateReturnCode.EVALUATE_ERROR; }
        FVisTrigger visTrigger = triggerManager.GetTrigger(VisTriggerName);
        // A trigger name that is not found is an error, not NOT_MET.
        if (visTrigger == null) { return EvaluateReturnCode.EVALUATE_ERROR; }
        // Exact match only. Configuring None is met only by a trigger whose state really is None.
        if (visTrigger.State == State)
        {
            return EvaluateReturnCode.EVALUATE_MET;
        }
        return EvaluateReturnCode.EVALUATE_NOT_MET;
    }

    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);
        writer.Write(VisTriggerName);
        // The state follows the name, matching the read order in LoadInternal.
        writer.WriteEnum(State);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);
        VisTriggerName = reader.ReadString();
        State = reader.ReadEnum(FVisTrigger.States.None);
    }

    public override string DebugInfo(FVisWorld visWorld)
    {
        if (visWorld == null) { return "No vis world"; }
        FVisTriggerManager triggerManager = visWorld.Triggers;
        if (triggerManager == null) { return "No trigger manager"; }
        FVisTrigger visTrigger = triggerManager.GetTrigger(VisTriggerName);
        if (visTrigger == null) { return string.Format("Could not find trigger '{0}'", VisTriggerName); }
        if (visTrigger.State == State)
        {
            return string.Format("Trigger '{0}' is {1}", VisTriggerName, State);
        }
        // Shows the actual state first, then the wanted state.
        return string.Format("Trigger '{0}' is {1} wanted {2}", VisTriggerName, visTrigger.State, State);
    }
}
