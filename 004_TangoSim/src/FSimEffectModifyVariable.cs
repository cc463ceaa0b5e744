/*
 * Defines an effect that changes a named trigger variable in the world. LoadXml reads the variable
 * name, a value expression and an Op, and fails the load when Op does not parse. ApplyWorld looks
 * the variable up, evaluates the value, combines it with the current value by Set, Add, Multiply
 * or Divide, and writes the result back. A missing trigger set, unknown variable, invalid value or
 * unhandled Op fails the effect without changing the variable.
 */
using System.Xml;
using BXPCoreUtil;

namespace TangoSim
{
    /// <summary>
    /// Save version 3 is the first to store Op, so LoadInternal reads it only for versions above 2.
    /// </summary>
    [SaveVersion(3)]
    public class FSimEffectModifyVariable : FSimEffect
    {
        #region Members

        public string VariableName { get; protected set; }

        public string VariableValue { get; protected set; }

        public FSimEffect.Ops Op { get; protected set; }

        #endregion Members

        #region FSimEffect

        public override string ToString()
        {
            return "ModifyVariable: Variable=" + VariableName + ", Value=" + VariableValue + ", Op=" + Op + ", " + base.ToString();
        }

        public override void Init()
        {
            base.Init();

            VariableName = "";
            VariableValue = "";
            Op = FSimEffect.Ops.None;
        }

        public override bool LoadXml(XmlElement root)
        {
            if(base.LoadXml(root) == false)
            {
                return false;
            }

            VariableName = root.GetAttrib("Variable", VariableName);
            VariableValue = root.GetAttrib("Value", VariableValue);

            // Unlike Value, Op is mandatory: a missing or unknown name logs an error and fails the
            // whole load.
            string op = root.GetAttrib("Op");
            FSimEffect.Ops outOp = FSimEffect.Ops.None;
            if(FEnum.TryParse(op, out outOp) == false)
            {
                FSim.Error("ModifyVariable: Invalid Op '" + op + "'.");
                return false;
            }

            Op = outOp;

            return true;
        }

        protected override void DeepCopyData(FSimEffect effect)
        {
            base.DeepCopyData(effect);

            FSimEffectModifyVariable modVarEffect = (FSimEffectModifyVariable)effect;
            modVarEffect.VariableName = VariableName;
            modVarEffect.VariableValue = VariableValue;
            modVarEffect.Op = Op;
        }

        public override void SaveInternal(FSavegameWriter writer)
        {
            base.SaveInternal(writer);

            writer.Write(VariableName);
            writer.Write(VariableValue);
            writer.WriteEnum<FSimEffect.Ops>(Op);
        }

        public override void LoadInternal(FSavegameReader reader)
        {
            base.LoadInternal(reader);

            VariableName = reader.ReadString();
            VariableValue = reader.ReadString();

            // The two strings are present in every version, so they are read before checking the
            // version. The enum follows them only from version 3.
            int version = reader.GetVersion(typeof(FSimEffectModifyVariable));
            if(version > 2)
            {
                Op = reader.ReadEnum<FSimEffect.Ops>(FSimEffect.Ops.None);
            }
        }

        public override bool ApplyWorld(FSimWorld simWorld, FSimTargetData parms)
        {
            if(simWorld.Triggers == null)
            {
                return false;
            }

            FSimTriggerVariable trigVar = simWorld.Triggers.GetVariable(VariableName);
            if(trigVar == null)
            {
                FSim.Warning("ModifyVariable: '" + VariableName + "' does not exist.");
                return false;
            }

            bool valueValid = true;
            // An invalid value leaves the variable untouched and fails the effect with a warning.
            int newValue = GetValueAsInt(simWorld, parms, VariableValue, FSimID.Invalid, out valueValid);
            if(valueValid == false)
            {
                FSim.Warning("ModifyVariable: '" + VariableName + "' with Value '" + VariableValue + "', value is invalid; failed.");
                return false;
            }

            int currentValue = trigVar.Value;
            // With a current value of 7 and a new value of 2, Set gives 2, Add gives 9 and
            // Multiply gives 14. Divide gives 3 because integer division truncates.
            switch(Op)
            {
                case Ops.Set:
                    {
                        currentValue = newValue;
                    }
                    break;
                case Ops.Add:
                    {
                        currentValue += newValue;
                    }
                    break;
                case Ops.Multiply:
                    {
                        currentValue *= newValue;
                    }
                    break;
                case Ops.Divide:
                    {
                        // Dividing by zero stores 0 instead of throwing.
                        if(newValue == 0)
                        {
                            currentValue = 0;
                        }
                        else
                        {
                            currentValue /= newValue;
                        }
                    }
                    break;
                // Ops.None or any other unhandled op fails the effect and leaves the variable as
                // it was.
                default:
                    {
                        return false;
                    }
            }

            // The variable is written once, after the op, through SetValue.
            trigVar.SetValue(currentValue);

            return true;
        }

        #endregion FSimEffect
    }
}
