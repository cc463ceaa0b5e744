/*
 * Represents one gear instance owned by a unit, tying together a world, a Gear-typed ID and the
 * shared prototype that supplies its name and spells. Init with arguments resets every field
 * before setting them. Saving stores the prototype only by its ID and relies on
 * FSimProtoGearManager to find the same prototype on load.
 */
using System;
using BXPCoreUtil;

namespace TangoSim {
    using Ops = FSimEffect.Ops;

    [SaveVersion(0)]
    public class FSimGear : ISaveRef
    {
        public FSimWorld SimWorld { get; protected set; }

        public FSimID SimID { get; protected set; }

        public int ID
        {
            get
            {
                return SimID.ID;
            }
            // Replaces the whole FSimID struct, keeping its IDType and changing only the number.
            set
            {
                SimID = new FSimID(SimID.IDType, value);
            }
        }

        public string Name
        {
            get { return GetName(); }
        }
        public FSimProtoGear ProtoGear { get; protected set; }

        public FSimUnit Unit { get; protected set; }

        /// <summary>
        /// Logs this gear's line, then the prototype's dump one indent deeper.
        /// </summary>
        public void Dump(string indention, string indent, Action<string> log)
        {
            log(indention + "Gear: " + Name + ", ID=" + ID);
            if (ProtoGear != null)
            {
                ProtoGear.Dump(indention + indent, indent, log);
            }
        }

        public void Init()
        {
            SimWorld = null;
            SimID = FSimID.Invalid;
            ProtoGear = null;
            Unit = null;
        }

        public void Init(FSimWorld world, int id, FSimProtoGear protoGear, FSimUnit unit)
        {
            Init();
            SimWorld = world;
            SimID = new FSimID(FSimID.IDTypes.Gear, id);
            ProtoGear = protoGear;
            Unit = unit;
        }

        /// <summary>
        /// Combines the prototype name with the unit ID, so prototype Blade on unit 12 gives
        /// "Blade.12"; the result is empty if either is missing.
        /// </summary>
        public string GetName()
        {
            if (null == ProtoGear || null == Unit) return "";
            return ProtoGear.Name + "." + Unit.ID;
        }

        public FSimSpell GetSpell(string spellName) {
            if (ProtoGear == null) {
                return null;
            }
            return ProtoGear.GetSpell(spellName);
        }

        #region ISaveRef

        /// <summary>
        /// Requires a non-null ProtoGear; LoadInternal must read the fields in this order.
        /// </summary>
        public void SaveInternal(FSavegameWriter writer)
        {
            writer.WriteRef(SimWorld);
            FSaveNonRef.Write(writer, SimID);
            writer.Write(ProtoGear.ID);
            writer.WriteRef(Unit);
        }

        public void LoadInternal(FSavegameReader reader)
        {
            SimWorld = reader.ReadRef<FSimWorld>();
            SimID = FSaveNonRef.Read<FSimID>(reader);
            var protoGearID = reader.ReadInt();
            ProtoGear = FSimProtoGearManager.GetProtoGear(protoGearID);
            Unit = reader.ReadRef<FSimUnit>();
        }

        #endregion
    }

   
}
