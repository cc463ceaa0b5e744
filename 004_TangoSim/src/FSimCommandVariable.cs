/*
 * Sets a named trigger variable to an integer value. It gets or creates the variable in the
 * world's triggers, so the name need not exist beforehand. The name and value are serialized and
 * sync-logged in the same order.
 */
using System;

namespace TangoSim
{
  public class FSimCommandVariable : FSimCommand
  {
    public override CommandTypes CommandType { get { return CommandTypes.Variable; } }

    /// <summary>
    /// An empty name by default, with Value at -1 until set.
    /// </summary>
    public String VariableName = String.Empty;
    public int    Value = -1;

    public FSimCommandVariable()
    {
    }
    public FSimCommandVariable(String varName, int value) 
    {
      VariableName = varName;
      Value = value;
    }
    
    protected override void NetWriteInternal(FBinWriter writer)
    {
      base.NetWriteInternal(writer);
      writer.Write(VariableName);
      writer.Write(Value);
    }
    protected override void NetReadInternal(FBinReader reader)
    {
      base.NetReadInternal(reader);

      // Read order matches NetWriteInternal: the name first, then the value.
      VariableName = reader.ReadString();
      Value = reader.ReadInt();
    }

    public override bool InternalExecute(FSimWorld simWorld)
    {
      // Creates the variable when none exists by this name, so setting an unknown name still
      // succeeds.
      FSimTriggerVariable variable = simWorld.Triggers.GetOrCreateVariable(VariableName);
      // A null result is reported as a warning and fails the command without setting anything.
      if (variable == null) {
        FSim.Warning("FSimEffectVisDialogBubble.ApplyWorld: '" + VariableName + "' creation failed.");
        return false;
      }
      variable.SetValue(Value);
      return true;
    }

    public override void Sync(FSimSync sync)
    {
      base.Sync(sync);
      sync.Log("VariableName", VariableName);
      sync.Log("Value", Value);
    }
  }
}
