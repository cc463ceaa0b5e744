/*
 * Writes a debugging line to the log, optionally including the current value of a named trigger
 * variable. DebugText and the Variable attribute are read from XML, copied in DeepCopyData, and
 * saved and loaded as two strings in the same order. ApplyWorld looks the variable up in the
 * world's triggers and logs the source ID and text, plus the variable name and value when a name
 * is set.
 */
using BXPCoreUtil;
using System.Xml;

namespace TangoSim
{
    /// <summary>
    /// Effect for outputting debug information to the commandline
    /// </summary>
    public class FSimEffectDebug : FSimEffect
    {
        public string DebugText { get; protected set; }
        public string DebugVariable { get; protected set; }
        
        public override string ToString()
        {
            return "Debug: Variable=" + DebugVariable + ", " + base.ToString();
        }
        public override void Init()
        {
            base.Init();

            DebugText = "";
            DebugVariable = "";
        }
        public override bool LoadXml(XmlElement root)
        {
            if (!base.LoadXml(root))
                return false;

            DebugText = root.GetAttrib("DebugText", DebugText);
            DebugVariable = root.GetAttrib("Variable", DebugVariable);

            return true;
        }
        protected override void DeepCopyData(FSimEffect effect)
        {
            // Call into the base class
            base.DeepCopyData(effect);

            FSimEffectDebug target = (FSimEffectDebug)effect;
            target.DebugText = DebugText;
            target.DebugVariable = DebugVariable;
        }
        public override void SaveInternal(FSavegameWriter writer)
        {
            // Write order must match the reads in LoadInternal.
            writer.Write(DebugText);
            writer.Write(DebugVariable);
        }
        public override void LoadInternal(FSavegameReader reader)
        {
            DebugText = reader.ReadString();
            DebugVariable = reader.ReadString();
        }
        public override bool ApplyWorld(FSimWorld simWorld, FSimTargetData parms)
        {
            // Get var value
            string value = "";
            // The value stays empty if the world has no triggers or the variable is not found, but
            // the name is still printed; e.g. text "Hit" with variable "Count" holding 3 logs the
            // source ID followed by ": Hit, Count=3.".
            if (simWorld.Triggers != null && !string.IsNullOrEmpty(DebugVariable))
            {
                FSimTriggerVariable trigVar = simWorld.Triggers.GetVariable(DebugVariable);
                if (trigVar != null)
                    value = trigVar.Value.ToString();
            }

            // Print text
            if (!string.IsNullOrEmpty(DebugVariable))
                FSim.Log(parms.SourceID.ToString() + ": " + DebugText + ", " + DebugVariable + "=" + value + ".");
            else
                FSim.Log(parms.SourceID.ToString() + ": " + DebugText + ".");
            // The effect reports success whether or not the variable was found.
            return true;
        }
    }
}
