/*
 * Spell effect that only queues a visual command for a unit or a player, carrying a visual
 * identifier and an optional damage figure. Both apply methods go through GenericApply, which
 * finds the world from whichever target it is given and evaluates the damage text before building
 * the command.
 */
using System.Xml;

namespace TangoSim
{
    public class FSimEffectVisEffect : FSimEffect
    {
        #region Property
        public string VisData { get; protected set; }
        public string Damage { get; protected set; }
        #endregion

        public override string ToString()
        {
            return "VisEffect: VisData=" + VisData + ", Damage=" + Damage + ", " + base.ToString();
        }

        public override void Init()
        {
            base.Init();
            VisData = "";
            Damage = "";
        }

        public override bool LoadXml(XmlElement root)
        {
            if (!base.LoadXml(root))
                return false;

            VisData = root.GetAttrib("VisData", VisData);
            // VisData is required, so a missing or empty attribute fails the load.
            if (string.IsNullOrEmpty(VisData))
            {
                FSim.Error("No VisType specified for effect: " + Name);
                return false;
            }

            // Damage is optional and kept as text; it is evaluated only at apply time.
            Damage = root.GetAttrib("Damage", Damage);

            return true;
        }

        #region Copy & Serialization
        protected override void DeepCopyData(FSimEffect effect)
        {
            base.DeepCopyData(effect);
            FSimEffectVisEffect e = (FSimEffectVisEffect)effect;
            e.VisData = VisData;
            e.Damage = Damage;
        }

        public override void SaveInternal(FSavegameWriter writer)
        {
            base.SaveInternal(writer);
            writer.Write(VisData);
            writer.Write(Damage);
        }

        public override void LoadInternal(FSavegameReader reader)
        {
            base.LoadInternal(reader);
            VisData = reader.ReadString();
            Damage = reader.ReadString();
        }
        #endregion

        #region Application
        public override bool ApplyUnit(FSimUnit unit, FSimEffectInstance sei, FSimTargetData parms)
        {
            return GenericApply(null, unit, parms);
        }

        public override bool ApplyPlayer(FSimPlayer player, FSimEffectInstance sei, FSimTargetData parms)
        {
            return GenericApply(player, null, parms);
        }

        /// <summary>
        /// The player's world is used when both targets are given, and with neither the method
        /// returns false.
        /// </summary>
        protected bool GenericApply(FSimPlayer player, FSimUnit unit, FSimTargetData parms)
        {
            FSimWorld simWorld = null;
            if (player != null)
            {
                simWorld = player.SimWorld;
            }
            else if (unit != null)
            {
                simWorld = unit.SimWorld;
            }
            if (simWorld == null)
            {
                return false;
            }

            bool success = true;
            int damageValue = 0;
            // An empty Damage leaves 0. Otherwise the base class evaluates the text against parms,
            // with the unit's SimID as context, or the player's SimID when there is no unit.
            if (!string.IsNullOrEmpty(Damage))
                damageValue = base.GetValueAsInt(simWorld, parms, Damage, unit != null ? unit.SimID : player.SimID, out success);
            FVisCommandVisEffect visCommand = new FVisCommandVisEffect(player, unit, VisData, damageValue);
            simWorld.AddVisCommand(visCommand, false);
            return true;
        }
        #endregion
    }
}
