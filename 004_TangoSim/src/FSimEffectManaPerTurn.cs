/*
 * Defines an effect that sets the world's mana-per-turn amount from an expression in the Value
 * attribute, which LoadXml requires. When the amount rises, the player whose turn it is also
 * receives the difference right away.
 */
using System.Xml;

namespace TangoSim
{
    public class FSimEffectManaPerTurn : FSimEffect
    {
        #region Members

        public override string ValueString { get; protected set; }

        #endregion Members

        #region FSimEffect

        public override string ToString()
        {
            return "ManaPerTurn: Value=" + ValueString + ", " + base.ToString();
        }

        public override void Init()
        {
            base.Init();
        }

        public override bool LoadXml(XmlElement root)
        {
            if(base.LoadXml(root) == false)
            {
                return false;
            }

            ValueString = root.GetAttrib("Value", ValueString);

            if(string.IsNullOrEmpty(ValueString))
            {
                FSim.Error("No value specified for effect: " + Name);
                return false;
            }

            return true;
        }

        protected override void DeepCopyData(FSimEffect effect)
        {
            base.DeepCopyData(effect);

            FSimEffectManaPerTurn manaPerTurnEffect = (FSimEffectManaPerTurn)effect;
            manaPerTurnEffect.ValueString = ValueString;
        }

        public override void SaveInternal(FSavegameWriter writer)
        {
            base.SaveInternal(writer);

            writer.Write(ValueString);
        }

        public override void LoadInternal(FSavegameReader reader)
        {
            base.LoadInternal(reader);

            ValueString = reader.ReadString();
        }

        public override bool ApplyWorld(FSimWorld simWorld, FSimTargetData parms)
        {
            bool validValue = true;
            // The value is evaluated with no unit. An invalid result fails the effect and leaves
            // mana unchanged.
            int newValue = GetValueAsInt(simWorld, parms, ValueString, FSimID.Invalid, out validValue);
            if(validValue == false)
            {
                return false;
            }

            // The delta is taken before SetManaPerTurn changes the stored amount. Raising 3 to 5
            // gives the turn player 2 extra mana now, while lowering 5 to 3 takes nothing back.
            int deltaValue = newValue - simWorld.ManaPerTurn;
            simWorld.SetManaPerTurn(newValue);
            if(deltaValue > 0 && simWorld.TurnPlayer != null)
            {
                simWorld.TurnPlayer.Mana += deltaValue;
            }

            return true;
        }

        #endregion FSimEffect
    }
}
