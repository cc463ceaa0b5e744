/*
 * Two scripted effects that switch parts of an AI player off and on. One sets the whole AI's
 * SkipTurn flag; the other adds or removes a unit name in the AI's NoOpUnits list. Both read their
 * settings from XML attributes, copy them in DeepCopyData, and write and read them in the same
 * order for savegames. Applying either one looks up the player by name and then its FSimPlayerAI2,
 * returning false and changing nothing when either is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TangoSim
{
    public class FSimEffectPauseAI : FSimEffect
    {
        public string PlayerName { get; protected set; }
        public bool Pause { get; protected set; }

        public override string ToString()
        {
            return "PauseAI: " + base.ToString();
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
            Pause = root.GetAttrib("Pause", Pause);

            return true;
        }

        protected override void DeepCopyData(FSimEffect effect)
        {
            base.DeepCopyData(effect);
            FSimEffectPauseAI effectCopy = effect as FSimEffectPauseAI;
            effectCopy.PlayerName = PlayerName;
            effectCopy.Pause = Pause;
        }

        public override void SaveInternal(FSavegameWriter writer)
        {
            base.SaveInternal(writer);
            // The write order here must match LoadInternal. Changing one without the other would
            // misread every value that follows in the savegame.
            writer.Write(PlayerName);
            writer.Write(Pause);
        }

        public override void LoadInternal(FSavegameReader reader)
        {
            base.LoadInternal(reader);
            PlayerName = reader.ReadString();
            Pause = reader.ReadBool();
        }

        public override bool ApplyWorld(FSimWorld simWorld, FSimTargetData parms)
        {
            FSimPlayer player = simWorld.GetPlayer(PlayerName);
            if (player == null)
                return false;

            FSimPlayerAI2 brain = simWorld.GetPlayerAI2(player.ID);
            if (brain == null)
                return false;

            // Pause false resumes the AI, so one effect type handles both directions.
            brain.SkipTurn = Pause;
            return true;
        }
    }

    /// <summary>
    /// Targets a single unit name rather than the whole AI. The name is stored as given in
    /// NoOpUnits; it is not looked up on the board here.
    /// </summary>
    public class FSimEffectPauseAIUnit : FSimEffect
    {
        public string PlayerName { get; protected set; }
        public string Unit { get; protected set; }
        public bool Pause { get; protected set; }

        public override string ToString()
        {
            return "PauseAI: " + base.ToString();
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
            Unit = root.GetAttrib("Name", Unit);
            Pause = root.GetAttrib("Pause", Pause);

            return true;
        }

        protected override void DeepCopyData(FSimEffect effect)
        {
            base.DeepCopyData(effect);
            FSimEffectPauseAIUnit effectCopy = effect as FSimEffectPauseAIUnit;
            effectCopy.PlayerName = PlayerName;
            effectCopy.Unit = Unit;
            effectCopy.Pause = Pause;
        }

        public override void SaveInternal(FSavegameWriter writer)
        {
            base.SaveInternal(writer);
            writer.Write(PlayerName);
            writer.Write(Unit);
            writer.Write(Pause);
        }

        public override void LoadInternal(FSavegameReader reader)
        {
            base.LoadInternal(reader);
            PlayerName = reader.ReadString();
            Unit = reader.ReadString();
            Pause = reader.ReadBool();
        }

        public override bool ApplyWorld(FSimWorld simWorld, FSimTargetData parms)
        {
            FSimPlayer player = simWorld.GetPlayer(PlayerName);
            if (player == null)
                return false;

            FSimPlayerAI2 brain = simWorld.GetPlayerAI2(player.ID);
            if (brain == null)
                return false;

            // The Contains checks keep NoOpUnits free of duplicates. Removing a name that is
            // absent still returns true.
            if (Pause)
            {
                if (!brain.NoOpUnits.Contains(Unit))
                    brain.NoOpUnits.Add(Unit);
            }
            else
            {
                if (brain.NoOpUnits.Contains(Unit))
                    brain.NoOpUnits.Remove(Unit);
            }

            return true;
        }

    }
}
