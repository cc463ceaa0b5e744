/*
 * Defines several simulation effects: running a named script, setting hitpoints, moving a unit,
 * shielding, sliding a row or a single unit, stunning, and changing summon columns. Most of these
 * types follow the same FSimEffect lifecycle. Init resets fields, LoadXml reads attributes and
 * rejects missing required values, and DeepCopyData copies fields into another instance.
 * SaveInternal and LoadInternal write and read the same fields in the same order, with version
 * checks for older saves. At apply time, ApplyUnit, ApplyPlayer or ApplyTile changes the live
 * world, while AIApplyUnit mirrors the change on the lighter AI model and AIPredictable tells the
 * AI when an outcome cannot be foreseen.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using BXPCoreUtil;

namespace TangoSim {
    /// <summary>
    /// Effect that runs a script found by name, with the target type T fixed by the subclass;
    /// FSimEffectScriptUnit and FSimEffectScriptPlayer route their apply calls into Apply.
    /// </summary>
    public class FSimEffectScript<T> : FSimEffect {
        /// <summary>Fully qualified script name, including namespace.</summary>
        public string ScriptName { get; protected set; }
        /// <summary>Script called when this effect is applied.</summary>
        public Func<T, FSimEffectInstance, FSimTargetData, int> ScriptDelegate { get; protected set; }

        public override string ToString() {
            return "Script: Script=" + ScriptName + ", " + base.ToString();
        }
        public override void Init() {
            base.Init();
            // Both the name and the delegate are cleared, so LoadXml fails with "Missing script
            // name" unless the XML supplies a Script attribute.
            ScriptName = ""; ScriptDelegate = null;
        }
        public override bool LoadXml(XmlElement root) {
            if (!base.LoadXml(root))
                return false;

            // The default passed to GetAttrib is the current ScriptName, which is empty after
            // Init.
            ScriptName = root.GetAttrib("Script", ScriptName);
            if (string.IsNullOrEmpty(ScriptName)) {
                FSim.Error("Missing script name.");
                return false;
            }

            // find Script based on full name
            ScriptDelegate = FSimScriptManager.Get<Func<T, FSimEffectInstance, FSimTargetData, int>>(ScriptName, false) ?? ScriptDelegate;
            // If the manager lookup returns null, the ?? keeps the previous delegate; after Init
            // that is null, so an unknown name is rejected here.
            if (ScriptDelegate == null) {
                FSim.Error("Invalid script name '" + ScriptName + "'.");
                return false;
            }
            return true;
        }

        protected override void DeepCopyData(FSimEffect effect) {
            base.DeepCopyData(effect);
            FSimEffectScript<T> e = (FSimEffectScript<T>)effect;
            // The delegate reference is assigned, so the copy calls the same script method.
            e.ScriptName = ScriptName; e.ScriptDelegate = ScriptDelegate;
        }
        public override void SaveInternal(FSavegameWriter writer) {
            base.SaveInternal(writer);
            // Only the name is written; the delegate cannot be stored and is resolved again from
            // the name on load.
            writer.Write(ScriptName);
        }
        public override void LoadInternal(FSavegameReader reader) {
            base.LoadInternal(reader);
            ScriptName = reader.ReadString();

            // Unlike LoadXml, a failed lookup here reports no error; ScriptDelegate keeps its
            // current value, and if that is null, Apply later returns false.
            ScriptDelegate = FSimScriptManager.Get<Func<T, FSimEffectInstance, FSimTargetData, int>>(ScriptName, false) ?? ScriptDelegate;
        }

        /// <summary>
        /// Returns false only when no delegate is resolved. The int the script returns is
        /// discarded, so any completed call counts as success.
        /// </summary>
        protected bool Apply(T target, FSimEffectInstance sei, FSimTargetData parms) {
            if (ScriptDelegate == null)
                return false;
            ScriptDelegate(target, sei, parms);
            return true;
        }
        /// <summary>
        /// Returns false and leaves the target unchanged.
        /// </summary>
        protected bool Unapply(T target, FSimEffectInstance sei) {
            return false;
        }
    }

    /// <summary>
    /// Binds the script effect to units; the script receives the unit as its first argument.
    /// </summary>
    public class FSimEffectScriptUnit : FSimEffectScript<FSimUnit> {
        public override bool ApplyUnit(FSimUnit unit, FSimEffectInstance sei, FSimTargetData parms) {
            return Apply(unit, sei, parms);
        }
    }

    /// <summary>
    /// Binds the script effect to players; the script receives the player as its first argument.
    /// </summary>
    public class FSimEffectScriptPlayer : FSimEffectScript<FSimPlayer> {
        public override bool ApplyPlayer(FSimPlayer player, FSimEffectInstance sei, FSimTargetData parms) {
            return Apply(player, sei, parms);
        }
    }

    /// <summary>
    /// Sets a unit's hitpoints to an absolute value evaluated from the Value attribute.
    /// </summary>
    public class FSimEffectSetHitpoints : FSimEffect {
        public override string ValueString { get; protected set; }

        public override string ToString() {
            return "SetHitpoints: Value=" + ValueString + ", " + base.ToString();
        }
        public override void Init() {
            base.Init();
            ValueString = "";
        }
        public override bool LoadXml(XmlElement root) {
            if (!base.LoadXml(root)) {
                return false;
            }

            // Value is required; an empty or missing attribute fails loading and names the effect
            // in the error.
            ValueString = root.GetAttrib("Value", ValueString);
            if (string.IsNullOrEmpty(ValueString)) {
                FSim.Error("No value specified for effect: " + Name);
                return false;
            }
            return true;
        }

        protected override void DeepCopyData(FSimEffect effect) {
            base.DeepCopyData(effect);
            FSimEffectSetHitpoints e = (FSimEffectSetHitpoints)effect;
            e.ValueString = ValueString;
        }
        public override void SaveInternal(FSavegameWriter writer) {
            base.SaveInternal(writer);
            writer.Write(ValueString);
        }
        public override void LoadInternal(FSavegameReader reader) {
            base.LoadInternal(reader);
            ValueString = reader.ReadString();
        }

        public override bool ApplyUnit(FSimUnit unit, FSimEffectInstance sei, FSimTargetData parms) {
            bool ok = true;
            // ValueString is evaluated by the base class in the context of the world, the target
            // data and this unit's id. If evaluation fails, the unit is left untouched and the
            // effect reports failure.
            int hp = GetValueAsInt(unit.SimWorld, parms, ValueString, unit.SimID, out ok);
            if (!ok) { return false; }

            // The sim state is updated first. The vis command then carries the same hp value, so
            // the display matches the new hitpoints.
            unit.SetHitpoints(hp, parms.SourceID, parms.SecondarySourceID, true, false);
            FVisCommandSetHitpoints visCommand = new FVisCommandSetHitpoints(unit, hp);
            unit.SimWorld.AddVisCommand(visCommand, false);
            return true;
        }

        public override bool AIApplyUnit(FSimAIUnit unit, FSimAIWorld world, FSimTargetData parms) {
            bool ok = true;
            // The AI path evaluates the same ValueString, but without a unit id.
            int hp = AIGetValueAsInt(world, parms, ValueString, out ok);
            if (!ok) { return false; }

            unit.Health = hp;
            // Keeps KO in step with the new health. For example, Health 5 on a KO unit clears KO,
            // and Health 0 on a standing unit sets it. Only a health of exactly zero sets KO here.
            if (unit.KO && unit.Health > 0)
                unit.KO = false;
            if (!unit.KO && unit.Health == 0)
                unit.KO = true;
            return true;
        }
    }

    /// <summary>
    /// Moves a unit to a position evaluated from the Position attribute, then stomps whatever
    /// occupies the destination.
    /// </summary>
    public class FSimEffectSetPosition : FSimEffect {
        public string PositionString { get; protected set; }

        public override string ToString() {
            return "SetPosition: Position=" + PositionString + ", " + base.ToString();
        }
        public override void Init() {
            base.Init();
            PositionString = "";
        }
        public override bool LoadXml(XmlElement root) {
            if (!base.LoadXml(root)) {
                return false;
            }

            // Position is optional at load time; an empty value passes here and fails only when
            // evaluation at apply time yields FPoint2.invalid.
            PositionString = root.GetAttrib("Position", PositionString);
            return true;
        }

        protected override void DeepCopyData(FSimEffect effect) {
            base.DeepCopyData(effect);
            FSimEffectSetPosition e = (FSimEffectSetPosition)effect;
            e.PositionString = PositionString;
        }
        public override void SaveInternal(FSavegameWriter writer) {
            base.SaveInternal(writer);
            writer.Write(PositionString);
        }
        public override void LoadInternal(FSavegameReader reader) {
            base.LoadInternal(reader);
            PositionString = reader.ReadString();
        }

        public override bool ApplyUnit(FSimUnit unit, FSimEffectInstance sei, FSimTargetData parms) {
            bool ok = true;
            FPoint2 pos = GetValueAsFPoint2(unit.SimWorld, parms, PositionString, out ok);
            // Failure is detected by comparing against FPoint2.invalid rather than by the ok flag.
            if (pos == FPoint2.invalid) { return false; }

            unit.SetPosition(pos, false, true);
            // Stomping runs after the move, at the new position, so units already on that tile are
            // handled by StompUnits.
            unit.StompUnits(pos, true);

            // The vis command takes unit.Position as read after the move. When WaitEvent is valid,
            // the command is tied to this unit and that event.
            FVisCommandSetPosition visCommand = new FVisCommandSetPosition(unit, unit.Position);
            if (WaitEvent.Valid()) {
                visCommand.SetWaitData(unit.SimID, WaitEvent);
            }
            unit.SimWorld.AddVisCommand(visCommand, false);
            return true;
        }

        public override bool AIApplyUnit(FSimAIUnit unit, FSimAIWorld world, FSimTargetData parms) {
            bool ok = true;
            FPoint2 pos = AIGetValueAsFPoint2(world, parms, PositionString, out ok);
            if (pos == FPoint2.invalid) { return false; }

            // The AI model only updates the position; no stomping is simulated.
            unit.Position = pos;
            return true;
        }

        /// <summary>
        /// The AI cannot rely on predicting the outcome of this effect.
        /// </summary>
        public override bool AIPredictable() {
            // applying this effect could make the unit land somewhere else.
            return false;
        }
    }

    /// <summary>
    /// Adds a shield to a unit, with its amount evaluated from Value; save version 1 keeps the same
    /// field layout.
    /// </summary>
    [SaveVersion(1)]
    public class FSimEffectShieldUnit : FSimEffect {
        public override string ValueString { get; protected set; }

        public override string ToString() {
            return "HealUnit: Value=" + ValueString + ", " + base.ToString();
        }
        public override void Init() {
            base.Init();
            ValueString = "";
        }
        public override bool LoadXml(XmlElement root) {
            if (!base.LoadXml(root)) {
                return false;
            }

            ValueString = root.GetAttrib("Value", ValueString);
            if (string.IsNullOrEmpty(ValueString)) {
                FSim.Error("No value specified for effect: " + Name);
                return false;
            }
            return true;
        }

        protected override void DeepCopyData(FSimEffect effect) {
            base.DeepCopyData(effect);
            FSimEffectShieldUnit e = (FSimEffectShieldUnit)effect;
            e.ValueString = ValueString;
        }
        public override void SaveInternal(FSavegameWriter writer) {
            base.SaveInternal(writer);
            writer.Write(ValueString);
        }
        public override void LoadInternal(FSavegameReader reader) {
            base.LoadInternal(reader);
            int version = reader.GetVersion(typeof(FSimEffectShieldUnit));
            ValueString = reader.ReadString();
        }

        public override bool ApplyUnit(FSimUnit unit, FSimEffectInstance sei, FSimTargetData parms) {
            // KO units cannot be shielded, and the effect reports failure for them.
            if (unit.IsKO) { return false; }

            bool ok = true;
            int hp = GetValueAsInt(unit.SimWorld, parms, ValueString, unit.SimID, out ok);
            if (!ok) { return false; }

            // When SetShield declines, the effect still returns true but records no result. True
            // therefore means the effect either applied or was refused by the unit.
            if (!unit.SetShield(hp, true, parms.SourceID, WaitEvent)) { return true; }

            // Named effects publish the amount per unit. For example, an effect named "Guard"
            // evaluating to 4 adds result "Guard.ShieldAmount" = "4" for this unit's id.
            if (!string.IsNullOrEmpty(Name)) {
                parms.AddResult(Name + ".ShieldAmount", unit.SimID, hp.ToString());
            }

            return true;
        }

        public override bool AIApplyUnit(FSimAIUnit unit, FSimAIWorld world, FSimTargetData parms) {
            if (unit.KO) { return false; }

            // The AI model tracks the shield as a flag only, so the result carries "1" and no unit
            // id.
            unit.Shield = true;
            if (!string.IsNullOrEmpty(Name))
                parms.AddResult(Name + ".ShieldAmount", FSimID.Invalid, "1");

            return true;
        }
    }

    /// <summary>
    /// Slides every unit in a row of the tile; save version 1 added SkipMoveVis.
    /// </summary>
    [SaveVersion(1)]
    public class FSimEffectSlideRow : FSimEffect {
        public bool SkipMoveVis { get; protected set; }

        public override string ToString() {
            return "SlideRow: " + base.ToString();
        }
        public override void Init() {
            base.Init();
            SkipMoveVis = false;
        }
        public override bool LoadXml(XmlElement root) {
            if (!base.LoadXml(root))
                return false;

            // SkipMoveVis defaults to false after Init and is passed through to the world's row
            // slide.
            SkipMoveVis = root.GetAttrib("SkipMoveVis", SkipMoveVis);

            return true;
        }

        protected override void DeepCopyData(FSimEffect effect) {
            base.DeepCopyData(effect);
            FSimEffectSlideRow e = (FSimEffectSlideRow)effect;
            e.SkipMoveVis = SkipMoveVis;
        }
        public override void SaveInternal(FSavegameWriter writer) {
            base.SaveInternal(writer);
            writer.Write(SkipMoveVis);
        }
        public override void LoadInternal(FSavegameReader reader) {
            base.LoadInternal(reader);
            int version = reader.GetVersion(typeof(FSimEffectSlideRow));
            // Version 0 saves hold no flag after the base data, so SkipMoveVis keeps its current
            // value.
            if (version >= 1) {
                SkipMoveVis = reader.ReadBool();
            }
        }

        public override bool ApplyTile(FPoint2 simTile, FSimPlayer sourceSimPlayer, FSimTargetData parms) {
            // Both the source player and the target data are required, although only the player is
            // used below.
            if (sourceSimPlayer == null || parms == null)
                return false;

            // since this effect is implemented as tile target, the row logic is done here
            sourceSimPlayer.SimWorld.SlideUnitsRow(sourceSimPlayer, simTile.z, SkipMoveVis);

            // The row is taken from the tile's z coordinate, and the slide runs on the source
            // player's world.
            return true;
        }

        /// <summary>
        /// The AI cannot rely on predicting the outcome of this effect.
        /// </summary>
        public override bool AIPredictable() {
            // applying this effect could move units that we intended to take a full turn.
            return false;
        }
    }

    /// <summary>
    /// Slides one unit in a fixed direction by a distance evaluated from Value. An optional Value2
    /// picks a random or alternative distance.
    /// </summary>
    [SaveVersion(1)]
    public class FSimEffectSlideUnit : FSimEffect {
        public FSimWorld.SlideUnitDirections Direction { get; protected set; }
        public override string ValueString { get; protected set; }
        public override string Value2String { get; protected set; }
        public bool RandomizeRange { get; protected set; }
        public bool Push { get; protected set; }

        public override string ToString() {
            return "SlideUnit: Direction=" + Direction + ", Value=" + ValueString + ", Value2=" + Value2String + ", RandomizeRange=" + RandomizeRange + ", Push=" + Push + ", " + base.ToString();
        }
        public override void Init() {
            base.Init();
            Direction = FSimWorld.SlideUnitDirections.None;
            // RandomizeRange and Push both default to true, and these defaults also fill in
            // missing data from version 0 saves.
            ValueString = ""; Value2String = ""; RandomizeRange = true; Push = true;
        }
        public override bool LoadXml(XmlElement root) {
            if (!base.LoadXml(root)) {
                return false;
            }

            // Direction has no default; a missing or unparseable value fails loading.
            string dirString = root.GetAttrib("Direction");
            FSimWorld.SlideUnitDirections dir = Direction;
            if (!FEnum.TryParse(dirString, ref dir)) {
                FSim.Error("Invalid Direction: " + dirString);
                return false;
            }
            Direction = dir;
            ValueString = root.GetAttrib("Value", ValueString);
            if (string.IsNullOrEmpty(ValueString)) {
                FSim.Error("No value specified for effect: " + Name);
                return false;
            }
            // Value2, RandomizeRange and Push are optional and keep their Init defaults when
            // absent.
            Value2String = root.GetAttrib("Value2", Value2String);
            RandomizeRange = root.GetAttrib("RandomizeRange", RandomizeRange);
            Push = root.GetAttrib("Push", Push);

            return true;
        }

        protected override void DeepCopyData(FSimEffect effect) {
            base.DeepCopyData(effect);
            FSimEffectSlideUnit e = (FSimEffectSlideUnit)effect;
            e.ValueString = ValueString; e.Value2String = Value2String; e.RandomizeRange = RandomizeRange;
            e.Direction = Direction; e.Push = Push;
        }
        public override void SaveInternal(FSavegameWriter writer) {
            base.SaveInternal(writer);
            // The write order is Direction, Value, Value2, RandomizeRange, Push, and LoadInternal
            // must read the fields in the same order.
            writer.WriteEnum(Direction);
            writer.Write(ValueString);
            writer.Write(Value2String);
            writer.Write(RandomizeRange);
            writer.Write(Push);
        }
        public override void LoadInternal(FSavegameReader reader) {
            base.LoadInternal(reader);
            int version = reader.GetVersion(typeof(FSimEffectSlideUnit));
            Direction = reader.ReadEnum(FSimWorld.SlideUnitDirections.None);
            ValueString = reader.ReadString();
            // Version 0 saves lack Value2 and RandomizeRange. Those fields get the same defaults
            // as Init before Push is read.
            if (version >= 1) {
                Value2String = reader.ReadString();
                RandomizeRange = reader.ReadBool();
            } else {
                Value2String = "";
                RandomizeRange = true;
            }
            Push = reader.ReadBool();
        }

        public override bool ApplyUnit(FSimUnit simUnit, FSimEffectInstance sei, FSimTargetData parms) {
            bool ok = true;
            int value = GetValueAsInt(simUnit.SimWorld, parms, ValueString, simUnit.SimID, out ok);
            if (!ok) { return false; }

            // Value2 only adjusts the distance when it is set and evaluates. For example, with
            // Value 1, Value2 3 and RandomizeRange on, the distance comes from RangeInt(1, 3).
            // With Value2 at or below Value, the distance stays 1. With RandomizeRange off, Value2
            // replaces Value when RangeIntExclusive(0, 2) returns 0.
            if (!string.IsNullOrEmpty(Value2String)) {
                bool ok2 = true;
                int value2 = GetValueAsInt(simUnit.SimWorld, parms, Value2String, simUnit.SimID, out ok2);
                if (ok2) {
                    if (RandomizeRange && value2 > value) {
                        value = simUnit.SimWorld.Random.RangeInt(value, value2);
                    } else if (!RandomizeRange && simUnit.SimWorld.Random.RangeIntExclusive(0, 2) == 0) {
                        value = value2;
                    }
                }
            }

            // The world performs the slide, and Push is passed along unchanged.
            simUnit.SimWorld.SlideUnit(simUnit, Direction, value, Push);

            return true;
        }

        public override bool AIApplyUnit(FSimAIUnit unit, FSimAIWorld world, FSimTargetData parms) {
            // The initial false is overwritten by the out parameter.
            bool ok = false;
            int value = AIGetValueAsInt(world, parms, ValueString, out ok);
            if (!ok) { return false; }

            // The AI path uses ValueString only and ignores Value2. This is why AIPredictable
            // reports false whenever Value2 is set.
            world.SlideUnit(unit, Direction, value, Push);
            return true;
        }

        /// <summary>
        /// The effect counts as predictable only for a fixed distance. For example, Value "2" with
        /// empty Value2 gives true, while a Value starting with "Random" or any Value2 gives false.
        /// </summary>
        public override bool AIPredictable() {
            if (ValueString.StartsWith("Random"))
                return false;
            return string.IsNullOrEmpty(Value2String);
        }
    }

    /// <summary>
    /// Stuns a unit for a number of turns evaluated from Value.
    /// </summary>
    public class FSimEffectStunUnit : FSimEffect {
        public override string ValueString { get; protected set; }

        public override string ToString() {
            return "StunUnit: Value=" + ValueString + ", " + base.ToString();
        }
        public override void Init() {
            base.Init();
            ValueString = "";
        }
        /// <summary>
        /// Marks this effect type as one that stuns.
        /// </summary>
        public override bool GetDoesStun() {
            return true;
        }
        public override bool LoadXml(XmlElement root) {
            if (!base.LoadXml(root)) {
                return false;
            }

            ValueString = root.GetAttrib("Value", ValueString);
            if (string.IsNullOrEmpty(ValueString)) {
                FSim.Error("No value specified for effect: " + Name);
                return false;
            }
            return true;
        }
        protected override void DeepCopyData(FSimEffect effect) {
            base.DeepCopyData(effect);
            FSimEffectStunUnit e = (FSimEffectStunUnit)effect;
            e.ValueString = ValueString;
        }
        public override void SaveInternal(FSavegameWriter writer) {
            base.SaveInternal(writer);
            writer.Write(ValueString);
        }
        public override void LoadInternal(FSavegameReader reader) {
            base.LoadInternal(reader);
            ValueString = reader.ReadString();
        }

        public override bool ApplyUnit(FSimUnit unit, FSimEffectInstance sei, FSimTargetData parms) {
            bool ok = true;
            int turns = GetValueAsInt(unit.SimWorld, parms, ValueString, unit.SimID, out ok);
            if (!ok) { return false; }

            // A result of zero or below calls SetStunTurns with 0 and false, while a positive
            // result passes the turn count and true.
            if (turns <= 0) {
                // When SetStunTurns returns false, the effect still returns true but records no
                // result.
                if (!unit.SetStunTurns(0, false, true, parms.SourceID, WaitEvent)) { return true; }
            } else {
                if (!unit.SetStunTurns(turns, true, true, parms.SourceID, WaitEvent)) { return true; }
            }

            if (!string.IsNullOrEmpty(Name)) {
                // The result holds the evaluated turns, not the applied ones. For example, a value
                // of -1 is recorded as "-1" even though the stun was set to 0 turns.
                parms.AddResult(Name + ".StunTurns", unit.SimID, turns.ToString());
            }

            return true;
        }
        public override bool AIApplyUnit(FSimAIUnit unit, FSimAIWorld world, FSimTargetData parms) {
            // The AI model marks the unit stunned without evaluating Value, so even a value of 0
            // counts as a stun here.
            unit.Stunned = true;
            return true;
        }
    }

    /// <summary>
    /// Changes the source player's summon columns by adding or, when Add is false, passing the
    /// columns with Add off. Save version 1 stores a list instead of a single column.
    /// </summary>
    [SaveVersion(1)]
    public class FSimEffectSummonColumn : FSimEffect {
        /// <summary>
        /// Column indices read from Column child elements, in document order.
        /// </summary>
        protected List<int> mColumns = new List<int>();
        public List<int> Columns { get { return mColumns; } }

        public bool Add { get; protected set; }

        public override string ToString() {
            string o = "SummonColumn: Columns=";
            for (int i = 0; i < mColumns.Count; i++)
                o += mColumns[i] + ", ";
            o += "Add=" + Add + ", " + base.ToString();
            return o;
        }
        public override void Init() {
            base.Init();
            mColumns.Clear();
            Add = true;
        }
        public override bool LoadXml(XmlElement root) {
            if (!base.LoadXml(root)) {
                return false;
            }

            Add = root.GetAttrib("Add", Add);
            // Only children named Column count. A missing or negative Value, which defaults to -1,
            // is skipped, and duplicate indices are kept.
            foreach (XmlElement subElem in root.Elements()) {
                if (subElem.Name == "Column") {
                    int column = subElem.GetAttrib("Value", -1);
                    if (column < 0) { continue; }

                    mColumns.Add(column);
                }
            }
            return true;
        }

        protected override void DeepCopyData(FSimEffect effect) {
            base.DeepCopyData(effect);
            FSimEffectSummonColumn e = (FSimEffectSummonColumn)effect;
            // Entries are appended to whatever the target list already holds rather than replacing
            // it.
            for (int i = 0; i < mColumns.Count; i++) {
                e.mColumns.Add(mColumns[i]);
            }
            e.Add = Add;
        }
        public override void SaveInternal(FSavegameWriter writer) {
            base.SaveInternal(writer);
            writer.Write(mColumns);
            writer.Write(Add);
        }
        public override void LoadInternal(FSavegameReader reader) {
            base.LoadInternal(reader);
            int version = reader.GetVersion(typeof(FSimEffectSummonColumn));
            // Version 0 saves held a single int, which is appended to the current list. Version 1
            // replaces the list object with the one read.
            if (version < 1) {
                int col = reader.ReadInt();
                mColumns.Add(col);
            } else {
                mColumns = reader.ReadIntList(false);
            }
            Add = reader.ReadBool();
        }

        public override bool ApplyPlayer(FSimPlayer player, FSimEffectInstance sei, FSimTargetData parms) {
            // Only the target data is checked; the player is used directly.
            if (parms == null)
                return false;

            // The live Columns list and the Add flag are handed to the player, which decides how
            // columns change.
            player.ModifySummonColumns(this.Columns, this.Add);

            return true;
        }
    }
}
