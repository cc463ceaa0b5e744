/*
 * Holds one named float value for trigger use. GetOrCreateVariable creates it with Init and then
 * SetData, and afterwards only the value is meant to change, through SetValue. SaveInternal and
 * LoadInternal store the name and then the value in the same order.
 */
using BXPCoreUtil;
[SaveVersion(0)]
public class FVisTriggerVariable : ISaveRef
{

    // ==========================================================================
    //                                       PUBLIC
    // ==========================================================================
    //
    // --------------------------------------------------------------------------
    //                                   CONSTANTS
    // --------------------------------------------------------------------------
    //

    public FVisTriggerVariable() { }

    // --------------------------------------------------------------------------
    //                                    ACCESS
    // --------------------------------------------------------------------------

    public string Name { get; protected set; }

    /// <summary>
    /// The setter is protected, so outside code changes the value only through SetData or SetValue.
    /// </summary>
    public float Value { get; protected set; }

    // --------------------------------------------------------------------------
    //                                  OPERATIONS
    // --------------------------------------------------------------------------
    //

    //
    // Init
    //
    public void Init()
    {
        // Resets the variable to an empty name and zero. SetData must follow to give it the name
        // that the manager uses as its key.
        Name = string.Empty;
        Value = 0.0f;
    }

    //
    // SetData
    //
    public void SetData(string name, float value)
    {
        Name = name;
        Value = value;
    }

    //
    // SetValue
    //
    public void SetValue(float value)
    {
        Value = value;
    }

    /// <summary>
    /// The field order here must match LoadInternal: name first, then value.
    /// </summary>
    public void SaveInternal(FSavegameWriter writer)
    {
        writer.Write(Name);
        writer.Write(Value);
    }

    public void LoadInternal(FSavegameReader reader)
    {
        Name = reader.ReadString();
        Value = reader.ReadFloat();
    }
}
