/*
 * Compares a named trigger variable's value against the inherited operator and bounds. The name
 * comes from the "Variable" attribute and is saved after the base fields.
 */
using System.Xml;

public class FVisRequirementVariable : FVisRequirementTwoValueIntOperator
{
    //==== Constructors and Initialization ====
    public FVisRequirementVariable()
    {
    }

    public string VariableName { get; protected set; }

    //==== Methods ====
    public override void Init()
    {
        base.Init();
        VariableName = string.Empty;
    }

    public override bool LoadXml(System.Xml.XmlElement root)
    {
        bool success = base.LoadXml(root);
        if (!success)
        {
            return false;
        }
        VariableName = root.GetAttrib("Variable", VariableName);
        return true;
    }

    protected override EvaluateReturnCode EvaluateCore(FVisWorld visWorld)
    {
        // A missing world or trigger manager is an error. A missing variable, handled below, only
        // counts as not met.
        if (visWorld == null || visWorld.Triggers == null) { return EvaluateReturnCode.EVALUATE_ERROR; }
        FVisTriggerVariable variable = visWorld.Triggers.GetVariable(VariableName);
        if (variable == null)
        {
            // An unknown variable name never meets the requirement, whatever the operator, so a
            // misspelled name fails silently rather than reporting an error.
            return EvaluateReturnCode.EVALUATE_NOT_MET;
        }
        return EvaluateFloatCount(variable.Value, Operator, Value1, Value2);
    }

    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);
        // Written after the base fields, and read back at the same point in LoadInternal.
        writer.Write(VariableName);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);
        VariableName = reader.ReadString();
    }

    public override string DebugInfo(FVisWorld visWorld)
    {
        if (visWorld == null) { return "No vis world"; }
        FVisTriggerVariable variable = visWorld.Triggers.GetVariable(VariableName);
        if(variable == null)
        {
            // The same case that EvaluateCore reports as NOT_MET.
            return string.Format("Couldn't find variable {0}", VariableName);
        }
        return string.Format("Variable '{0}' is {1}, {2}", VariableName, variable.Value
            , EvaluateDebugInfo(variable.Value, Operator, Value1, Value2));
    }
}
