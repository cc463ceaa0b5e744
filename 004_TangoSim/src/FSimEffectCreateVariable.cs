/*
 * Creates a new trigger variable with an integer value resolved from its configured value string.
 * It refuses to overwrite an existing variable and logs a warning on each failure.
 */
using BXPCoreUtil;
using System.Xml;

namespace TangoSim {
    public class FSimEffectCreateVariable : FSimEffect {
        public string VariableName { get; protected set; }
        public string VariableValue { get; protected set; }

        public override string ToString() {
            return "CreateVariable: Variable=" + VariableName + ", Value=" + VariableValue + ", " + base.ToString();
        }

        public override void Init() {
            base.Init();
            VariableName = "";
            VariableValue = "";
        }

        public override bool LoadXml(XmlElement root) {
            if (!base.LoadXml(root)) return false;

            VariableName = root.GetAttrib("Variable", VariableName);
            VariableValue = root.GetAttrib("Value", VariableValue);

            return true;
        }

        protected override void DeepCopyData(FSimEffect effect) {
            base.DeepCopyData(effect);
            FSimEffectCreateVariable newEffect = (FSimEffectCreateVariable)effect;
            newEffect.VariableName = VariableName;
            newEffect.VariableValue = VariableValue;
        }

        public override void SaveInternal(FSavegameWriter writer) {
            base.SaveInternal(writer);
            writer.Write(VariableName);
            writer.Write(VariableValue);
        }

        public override void LoadInternal(FSavegameReader reader) {
            base.LoadInternal(reader);
            VariableName = reader.ReadString();
            VariableValue = reader.ReadString();
        }

        /// <summary>
        /// Returns false when the world has no triggers, when the name already exists, when
        /// creation fails, or when the value does not resolve to an integer.
        /// </summary>
        public override bool ApplyWorld(FSimWorld simWorld, FSimTargetData parms) {
            if (simWorld.Triggers == null) return false;

            // This existence check runs first because GetOrCreateVariable would otherwise return
            // the existing variable and the value would overwrite it silently.
            if (simWorld.Triggers.GetVariable(VariableName) != null) {
                FSim.Warning("CreateVariable: '" + VariableName + "' is already defined.");
                return false;
            }
            FSimTriggerVariable variable = simWorld.Triggers.GetOrCreateVariable(VariableName);
            if (variable == null) {
                FSim.Warning("CreateVariable: '" + VariableName + "' creation failed.");
                return false;
            }
            bool isValid = true;
            // GetValueAsInt resolves VariableValue through the world and target data and reports
            // through isValid whether it succeeded. The value is set only after it has been
            // checked.
            int valueInt = GetValueAsInt(simWorld, parms, VariableValue, FSimID.Invalid, out isValid);
            if (!isValid) {
                FSim.Warning("CreateVariable: '" + VariableName + "' of Value '" + VariableValue + "', value is invalid. Creation failed.");
                return false;
            }
            variable.SetValue(valueInt);

            return true;
        }
    }
}
