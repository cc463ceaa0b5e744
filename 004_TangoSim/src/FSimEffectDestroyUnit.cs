/*
 * Destroys units, either the unit the effect is applied to, a unit found by trigger name, or every
 * unit on a fixed tile. Tile, TriggerUnit and Animation are loaded from XML, copied in
 * DeepCopyData, and saved and restored in the same order. The protected mFireExecuteFX flag lets
 * subclasses such as FSimEffectDestroyAndSummon turn off the execute effect on the unit path,
 * while the world path always passes true.
 */
using System.Xml;
using BXPCoreUtil;

namespace TangoSim
{
    /// <summary>
    /// Effect used to destroy a unit
    /// </summary>
    public class FSimEffectDestroyUnit : FSimEffect
    {
        public FPoint2 Tile { get; protected set; }
        public string TriggerUnitName { get; protected set; }
        public string AnimationName { get; protected set; }


        public override string ToString()
        {
            return "DestroyUnit: Tile=" + Tile.ToString() + ", TriggerUnit='" + TriggerUnitName + "', AnimationName=" + AnimationName + ", " + base.ToString();
        }

        public override void Init()
        {
            base.Init();
            // Tile defaults to invalid, so ApplyWorld fails unless Tile or TriggerUnit is set.
            Tile = FPoint2.invalid;
            TriggerUnitName = "";
            // Used as the animation passed to DestroyUnit unless the XML names another.
            AnimationName = "Death";
        }
        public override bool LoadXml(XmlElement root)
        {
            if (!base.LoadXml(root))
                return false;

            Tile = root.GetAttrib("Tile", Tile);
            TriggerUnitName = root.GetAttrib("TriggerUnit", TriggerUnitName);
            AnimationName = root.GetAttrib("Animation", AnimationName);

            return true;
        }
        protected override void DeepCopyData(FSimEffect effect)
        {
            base.DeepCopyData(effect);

            FSimEffectDestroyUnit target = (FSimEffectDestroyUnit)effect;
            target.Tile = Tile;
            target.TriggerUnitName = TriggerUnitName;
            target.AnimationName = AnimationName;
        }

        public override void SaveInternal(FSavegameWriter writer)
        {
            base.SaveInternal(writer);

            // Order must match the reads in LoadInternal.
            writer.Write(Tile);
            writer.Write(TriggerUnitName);
            writer.Write(AnimationName);
        }
        public override void LoadInternal(FSavegameReader reader)
        {
            base.LoadInternal(reader);

            Tile = reader.ReadFPoint2();
            TriggerUnitName = reader.ReadString();
            AnimationName = reader.ReadString();
        }

        // Fire execute FX if possible
        protected bool mFireExecuteFX = true;
        public override bool ApplyUnit(FSimUnit unit, FSimEffectInstance sei, FSimTargetData parms)
        {
            // The wait event is tied to the destroyed unit unless WaitEventToSourceUnit redirects
            // it to the effect's source.
            FSimID waitID = unit.SimID;
            if (WaitEventToSourceUnit == true)
                waitID = parms.SourceID;

            // Note, we don't drop loot when we are destroying units this way
            unit.SimWorld.DestroyUnit(unit, true, mFireExecuteFX, true, AnimationName, waitID, WaitEvent, true);
            return true;
        }
        public override bool ApplyWorld(FSimWorld simWorld, FSimTargetData parms)
        {
            System.Collections.Generic.List<FSimUnit> destruct = null;

            // Either we are targeting a specific unit, or all units on a tile
            if (!string.IsNullOrEmpty(TriggerUnitName))
            {
                // A trigger name takes priority over Tile; if no unit has that name the list stays
                // empty and the effect still returns true.
                destruct = new System.Collections.Generic.List<FSimUnit>();

                // Find this unit and destroy it (if it exists)
                FSimUnit sc = simWorld.GetUnitByTriggerName(TriggerUnitName);
                if (sc != null)
                    destruct.Add(sc);
            }
            else if (Tile != FPoint2.invalid)
                destruct = simWorld.GetUnitsOnTile(Tile);
            else
                return false;

            // Destroy all units in our list
            for (int i = 0; i < destruct.Count; i++)
                simWorld.DestroyUnit(destruct[i], true, true, true, AnimationName, parms.SourceID, WaitEvent, true);

            return true;
        }
        public override bool AIApplyUnit(FSimAIUnit unit, FSimAIWorld world, FSimTargetData parms)
        {
            // The AI version removes the unit from the AI world at once, without the animation or
            // wait event used in ApplyUnit.
            world.DestroyUnit(unit, false);
            return true;
        }
    }
}
