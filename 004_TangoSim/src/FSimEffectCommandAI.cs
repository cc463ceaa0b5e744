/*
 * Scripted effect that queues AI plays. It builds FSimAITriggeredPlay objects from the child
 * elements of its XML and, when applied, appends them to the named player's
 * FSimPlayerAI2.TriggeredPlays. Save and load handle the player name first and then the play list.
 */
using System.Collections.Generic;

namespace TangoSim
{
    public class FSimEffectCommandAI : FSimEffect
    {
        public string PlayerName { get; protected set; }
        protected List<FSimAITriggeredPlay> mPlays = new List<FSimAITriggeredPlay>();

        public override string ToString()
        {
            return "CommandAI: " + base.ToString();
        }

        public override void Init()
        {
            base.Init();
        }

        public override bool LoadXml(System.Xml.XmlElement root)
        {
            if (!base.LoadXml(root))
                return false;

            PlayerName = root.GetAttrib("Player", PlayerName);
            // Clearing first stops a reload from appending to plays parsed earlier. Non-element
            // children are skipped, and plays whose LoadXML fails are dropped.
            mPlays.Clear();
            foreach (System.Xml.XmlNode node in root.ChildNodes)
            {
                if (node.NodeType != System.Xml.XmlNodeType.Element)
                    continue;
                var xmlChild = node as System.Xml.XmlElement;

                FSimAITriggeredPlay play = new FSimAITriggeredPlay();
                if (play.LoadXML(xmlChild))
                    mPlays.Add(play);
            }

            return true;
        }

        protected override void DeepCopyData(FSimEffect effect)
        {
            base.DeepCopyData(effect);
            FSimEffectCommandAI effectCopy = effect as FSimEffectCommandAI;
            effectCopy.PlayerName = PlayerName;
            // Assigns the same list object, so the copy and this effect share one play list and
            // the same play instances.
            effectCopy.mPlays = mPlays;
        }

        public override void SaveInternal(FSavegameWriter writer)
        {
            base.SaveInternal(writer);
            writer.Write(PlayerName);
            writer.WriteList(mPlays);
        }

        public override void LoadInternal(FSavegameReader reader)
        {
            base.LoadInternal(reader);
            PlayerName = reader.ReadString();
            mPlays = reader.ReadList<FSimAITriggeredPlay>();
        }

        public override bool ApplyWorld(FSimWorld simWorld, FSimTargetData parms)
        {
            FSimPlayer player = simWorld.GetPlayer(PlayerName);
            if (player == null)
                return false;

            FSimPlayerAI2 brain = simWorld.GetPlayerAI2(player.ID);
            if (brain == null)
                return false;

            // Appends on each application, so applying the effect twice queues every play twice.
            // The same play objects are added, not copies.
            brain.TriggeredPlays.AddRange(mPlays);

            return true;
        }
    }
}
