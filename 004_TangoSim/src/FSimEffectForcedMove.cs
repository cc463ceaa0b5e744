/*
 * Defines an effect that turns a player's forced-move flag on or off. The Active setting comes
 * from XML, is copied and saved with the effect, and ApplyPlayer passes it straight to the player.
 */
using System.Xml;

namespace TangoSim
{
    public class FSimEffectForcedMove : FSimEffect
    {
        #region Members

        public bool Active { get; protected set; }

        #endregion Members

        #region FSimEffect

        public override string ToString()
        {
            return "ForcedMove: Active=" + Active + ", " + base.ToString();
        }

        public override void Init()
        {
            base.Init();

            // Active defaults to true, so an element without an Active attribute switches forced
            // move on. Active="false" is needed to clear it.
            Active = true;
        }

        public override bool LoadXml(XmlElement root)
        {
            if(base.LoadXml(root) == false)
            {
                return false;
            }

            Active = root.GetAttrib("Active", Active);

            return true;
        }

        protected override void DeepCopyData(FSimEffect effect)
        {
            base.DeepCopyData(effect);

            FSimEffectForcedMove forcedMoveEffect = (FSimEffectForcedMove)effect;
            forcedMoveEffect.Active = Active;
        }

        public override void SaveInternal(FSavegameWriter writer)
        {
            base.SaveInternal(writer);

            writer.Write(Active);
        }

        public override void LoadInternal(FSavegameReader reader)
        {
            base.LoadInternal(reader);

            Active = reader.ReadBool();
        }

        public override bool ApplyPlayer(FSimPlayer simPlayer, FSimEffectInstance sei, FSimTargetData parms)
        {
            // The stored value is set every time, so applying the effect twice leaves the flag as
            // after the first time.
            simPlayer.SetForcedMove(Active);

            return true;
        }

        #endregion FSimEffect
    }
}
