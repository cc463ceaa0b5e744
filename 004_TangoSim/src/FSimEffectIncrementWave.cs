/*
 * Defines an effect with no settings that calls the world's IncrementWave each time ApplyWorld
 * runs. Loading, saving and copying add nothing beyond the base effect.
 */
using System.Xml;

namespace TangoSim
{
    public class FSimEffectIncrementWave : FSimEffect
    {
        #region FSimEffect

        public override string ToString()
        {
            return "IncrementWave: " + base.ToString();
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

            return true;
        }

        protected override void DeepCopyData(FSimEffect effect)
        {
            base.DeepCopyData(effect);

            // The cast throws InvalidCastException if the copy target is another effect type.
            FSimEffectIncrementWave waveEffect = (FSimEffectIncrementWave)effect;
        }

        public override void SaveInternal(FSavegameWriter writer)
        {
            base.SaveInternal(writer);
        }

        public override void LoadInternal(FSavegameReader reader)
        {
            base.LoadInternal(reader);
        }

        public override bool ApplyWorld(FSimWorld simWorld, FSimTargetData parms)
        {
            simWorld.IncrementWave();
            return true;
        }

        #endregion FSimEffect
    }
}
