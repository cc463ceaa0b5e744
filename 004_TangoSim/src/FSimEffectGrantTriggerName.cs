/*
 * Scripted effect that gives one unit a trigger name. It searches SearchableUnits for units of the
 * given prototype name, optionally limited to one player by name. Units that already carry a
 * trigger name are skipped unless Override is set. Among the candidates it picks the lowest ID, or
 * the highest when Newest is set, and renames only that one unit.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace TangoSim
{
    public class FSimEffectGrantTriggerName : FSimEffect
    {
        public string PlayerName { get; protected set; }
        public string UnitType { get; protected set; }
        public string TriggerName { get; protected set; }
        public bool Newest { get; protected set; }
        public bool Override { get; protected set; }

        public override string ToString()
        {
            return "GrantTriggerName: " + base.ToString();
        }

        public override void Init()
        {
            base.Init();
            // Resets all five settings to null or false before LoadXml reads the attributes.
            PlayerName = null;
            UnitType = null;
            TriggerName = null;
            Newest = false;
            Override = false;
        }

        public override bool LoadXml(XmlElement root)
        {
            if (!base.LoadXml(root))
                return false;

            PlayerName = root.GetAttrib("Player", PlayerName);
            UnitType = root.GetAttrib("Unit", UnitType);
            TriggerName = root.GetAttrib("TriggerName", TriggerName);
            Newest = root.GetAttrib("Newest", Newest);
            Override = root.GetAttrib("Override", Override);

            return true;
        }

        protected override void DeepCopyData(FSimEffect effect)
        {
            base.DeepCopyData(effect);
            FSimEffectGrantTriggerName effectCopy = effect as FSimEffectGrantTriggerName;
            effectCopy.PlayerName = PlayerName;
            effectCopy.UnitType = UnitType;
            effectCopy.TriggerName = TriggerName;
            effectCopy.Newest = Newest;
            effectCopy.Override = Override;
        }

        public override void SaveInternal(FSavegameWriter writer)
        {
            base.SaveInternal(writer);
            writer.Write(PlayerName);
            writer.Write(UnitType);
            writer.Write(TriggerName);
            writer.Write(Newest);
            writer.Write(Override);
        }

        public override void LoadInternal(FSavegameReader reader)
        {
            base.LoadInternal(reader);
            PlayerName = reader.ReadString();
            UnitType = reader.ReadString();
            TriggerName = reader.ReadString();
            Newest = reader.ReadBool();
            Override = reader.ReadBool();
        }

        public override bool ApplyWorld(FSimWorld simWorld, FSimTargetData parms)
        {
            // Both a unit type and a trigger name are required. Without them nothing is searched
            // and false is returned.
            if (!UnitType.Valid() || !TriggerName.Valid())
                return false;

            var findUnits = new List<FSimUnit>();
            for (int i = 0; i < simWorld.SearchableUnits.Count; i++)
            {
                var searchUnit = simWorld.SearchableUnits[i];
                // An invalid PlayerName matches units of any player.
                if (PlayerName.Valid() && searchUnit.Player.Name != PlayerName)
                    continue;
                if (searchUnit.ProtoUnit.Name != UnitType)
                    continue;
                if (!Override && searchUnit.TriggerName.Valid())
                    continue;
                findUnits.Add(searchUnit);
            }

            if (findUnits.Count == 0)
                return false;

            // Newest negates the comparison to sort by descending ID. Example: candidates with IDs
            // 4, 9 and 7 give 9 with Newest and 4 without.
            findUnits.Sort((a, b) => { return Newest ? -a.ID.CompareTo(b.ID) : a.ID.CompareTo(b.ID); });

            // Names one unit per application. Applying again with Override false moves on to the
            // next candidate that has no trigger name yet.
            findUnits[0].TriggerName = TriggerName;
            return true;
        }
    }
}
