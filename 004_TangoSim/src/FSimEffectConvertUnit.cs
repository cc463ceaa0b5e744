/*
 * Moves a unit to another player and queues a visual conversion command. The new owner is either
 * named in XML or chosen relative to the source player in the target data.
 */
using BXPCoreUtil;
using System.Xml;

namespace TangoSim {
    [SaveVersion(0)]
    public class FSimEffectConvertUnit : FSimEffect {
        /// <summary>
        /// When this is empty, the new owner is chosen from the source player instead of by name.
        /// </summary>
        public string PlayerName { get; protected set; }

        public override string ToString() {
            return "ConvertUnit: Player=" + PlayerName + ", " + base.ToString();
        }

        public override void Init() {
            base.Init();
            PlayerName = "";
        }

        public override bool LoadXml(XmlElement root) {
            if (!base.LoadXml(root)) return false;

            PlayerName = root.GetAttrib("Player", PlayerName);

            return true;
        }

        protected override void DeepCopyData(FSimEffect effect) {
            base.DeepCopyData(effect);
            FSimEffectConvertUnit newEffect = (FSimEffectConvertUnit)effect;

            newEffect.PlayerName = PlayerName;
        }

        public override void SaveInternal(FSavegameWriter writer) {
            base.SaveInternal(writer);

            writer.Write(PlayerName);
        }

        public override void LoadInternal(FSavegameReader reader) {
            base.LoadInternal(reader);

            PlayerName = reader.ReadString();
        }

        /// <summary>
        /// Returns false without changes if the unit or the source has no player, or if
        /// ConvertPlayer refuses.
        /// </summary>
        public override bool ApplyUnit(FSimUnit simUnit, FSimEffectInstance sei, FSimTargetData parms) {
            FSimPlayer currentPlayer = simUnit.Player;
            if (currentPlayer == null) return false;
            FSimPlayer currentSourcePlayer = parms.GetSourcePlayer(simUnit.SimWorld);
            if (currentSourcePlayer == null) return false;

            FSimPlayer convertPlayer = null;

            // Owner choice: the named player if one is given, else the source player when the unit
            // belongs to someone else, else the source player's enemy. For example, a source
            // converting its own unit hands it to the enemy.
            if (!string.IsNullOrEmpty(PlayerName)) {
                convertPlayer = simUnit.SimWorld.GetPlayer(PlayerName);
            } else if (simUnit.Player != currentSourcePlayer) {
                convertPlayer = currentSourcePlayer;
            } else if (simUnit.Player == currentSourcePlayer) {
                convertPlayer = simUnit.SimWorld.GetEnemyPlayer(currentSourcePlayer);
            }

            var didConvert = simUnit.ConvertPlayer(convertPlayer);

            if (!didConvert) {
                return false;
            }

            // The command records both the old and the new player IDs, taken before and after the
            // conversion.
            FVisCommandConvertUnit visConvertUnit = new FVisCommandConvertUnit(simUnit, currentPlayer.ID, convertPlayer.ID);
            simUnit.SimWorld.AddVisCommand(visConvertUnit, false);

            return true;
        }
    }
}
