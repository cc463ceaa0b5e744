/*
 * Defines an effect that ends the game for one named player as a win or a loss. The Player and Win
 * attributes are read from XML and copied and saved with the effect. ApplyWorld resolves the name
 * against the world's players when the effect runs.
 */
using System.Xml;

namespace TangoSim
{
    public class FSimEffectGameOver : FSimEffect
    {
        #region Members

        public string PlayerName { get; protected set; }

        public bool Win { get; protected set; }

        #endregion Members

        #region FSimEffect

        public override string ToString()
        {
            return "GameOver: Player=" + PlayerName + ", Win=" + Win + ", " + base.ToString();
        }

        public override void Init()
        {
            base.Init();
        }

        public override bool LoadXml(XmlElement root)
        {
            if (base.LoadXml(root) == false)
            {
                return false;
            }

            // Both attributes fall back to the current property values when absent.
            PlayerName = root.GetAttrib("Player", PlayerName);
            Win = root.GetAttrib("Win", Win);

            return true;
        }

        protected override void DeepCopyData(FSimEffect effect)
        {
            base.DeepCopyData(effect);

            FSimEffectGameOver gameOverEffect = (FSimEffectGameOver)effect;
            gameOverEffect.PlayerName = PlayerName;
            gameOverEffect.Win = Win;
        }

        public override void SaveInternal(FSavegameWriter writer)
        {
            base.SaveInternal(writer);

            writer.Write(PlayerName);
            writer.Write(Win);
        }

        public override void LoadInternal(FSavegameReader reader)
        {
            base.LoadInternal(reader);

            PlayerName = reader.ReadString();
            Win = reader.ReadBool();
        }

        public override bool ApplyWorld(FSimWorld simWorld, FSimTargetData parms)
        {
            // The player is looked up by name on each apply, so an unknown name makes the effect
            // fail without calling GameOver.
            FSimPlayer player = simWorld.GetPlayer(PlayerName);
            if(player == null)
            {
                return false;
            }

            simWorld.GameOver(player, Win);

            return true;
        }

        #endregion FSimEffect
    }
}
