/*
 * Keeps a mutable copy of one unit's combat state for the AI's simulated world, FSimAIWorld. It is
 * built either from a live FSimUnit or from a prototype, and Clone duplicates it so that copies
 * can change independently. Moving, stomping, taking damage or heals, KO, destruction and
 * equipping gear all change fields directly and fire the prototype's or gear's spells through
 * DoSpell, which applies a cached FSimAISpell wrapper against the world. An aura is stored as a
 * direct change to the Attack of nearby matching units, so each change of position or KO state
 * pairs UnapplyAura with ApplyAura. IsTags tests tag lists against this state, and the target
 * checks in GetActionGear and the aura loops depend on it.
 */
using System;
using System.Collections.Generic;

namespace TangoSim
{
    public class FSimAIUnit
    {
        public FSimID SimID;
        public FPoint2 Position;
        /// <summary>
        /// Damage used right now. ApplySimInt can change it separately from AttackNextTurn, and
        /// both ApplyAura and UnapplyAura on another unit add to or subtract from it directly.
        /// </summary>
        public int Attack;
        /// <summary>
        /// Damage carried forward: it starts equal to Attack and only changes when a BaseDamage
        /// effect is applied with persists set, so it can differ from Attack after a non-persistent
        /// change.
        /// </summary>
        public int AttackNextTurn;
        public int Heal;
        public int Health;
        public int MaxHealth;
        public int Armor;
        public int MaxArmor;
        public int RangeMax;
        public int RangeMin;
        public int Move;
        public bool Movable;
        /// <summary>
        /// Action points left. DoMove subtracts its apCost from this, and the second constructor
        /// starts it at the prototype's SummonActionPoints rather than at MaxAP.
        /// </summary>
        public int AP;
        public int MaxAP;

        public FSimProtoUnit ProtoUnit;

        public FSimPlayer Player;

        /// <summary>
        /// Set by DoKO and cleared by TakeHeal. While it is true the unit's aura stays removed from
        /// the other units.
        /// </summary>
        public bool KO;
        public bool Pierce;
        public bool Veil;
        /// <summary>
        /// A shielded unit takes nothing from the next TakeDamage call, and that call uses the
        /// shield up.
        /// </summary>
        public bool Shield;

        public bool Stunned;
        public bool Rooted;
        public bool Poison;

        /// <summary>
        /// Starts true from the prototype and is reset to true by Cleanse. HasEffects counts a
        /// false value as an active effect.
        /// </summary>
        public bool CanRevenge;

        public int Chain;
        public int ChainDistance;
        /// <summary>
        /// Chain, ChainDistance and ChainAngle are read here only in the constructors, Clone,
        /// Cleanse, ToString, ApplySimInt and GetPropertyAsString.
        /// </summary>
        public Fix64 ChainAngle;

        public List<FSimProtoGear> ProtoGears = new List<FSimProtoGear>();

        /// <summary>
        /// Maps each prototype spell to its AI wrapper so that repeated casts reuse one
        /// FSimAISpell. Clone hands the same dictionary object to the copy, so entries added
        /// through either instance are visible to both.
        /// </summary>
        protected Dictionary<FSimSpell, FSimAISpell> mSpellCache = new Dictionary<FSimSpell, FSimAISpell>();

        public string LogName
        {
            // Combines the numeric ID with the prototype name, for example 12 and a prototype
            // named Knight give "12:Knight". It needs ProtoUnit to be non-null.
            get { return SimID.ID + ":" + ProtoUnit.Name; }
        }

        public int DamageArea;
        public int Dodge;
        /// <summary>
        /// Starts at 0 in both constructors and goes up by one on every TakeDamage call, including
        /// calls that a shield absorbs.
        /// </summary>
        public int TargetedCount;
        /// <summary>
        /// From a live unit this is set to the negation of HasStartingGear(). EquipGear sets it
        /// true only for gear that is not listed as the prototype's starting gear, and Cleanse sets
        /// it false.
        /// </summary>
        public bool HasGear;

        public bool CanMove
        {
            // A unit that is Movable still cannot move while Rooted.
            get { return Movable && !Rooted; }
        }

        public bool MovedThisTurn;
        public bool AttackedThisTurn;
        public string TriggerName;

        /// <summary>
        /// Set by DoDestroy. DoStomp checks it before destroying a KO'd unit, and
        /// WillKONextTurnStart treats it like KO.
        /// </summary>
        public bool Dead;

        public int Knockback;
        public int Smash;
        public int Regen;

        public FSimAISpell SummonSpell
        {
            // Each spell-hook property below follows this pattern: it returns null when there is
            // no prototype or the prototype has no spell for that hook, and otherwise returns the
            // cached wrapper from GetSpell(FSimSpell), creating and caching it on first use.
            get
            {
                if (this.ProtoUnit == null)
                {
                    return null;
                }
                if (this.ProtoUnit.SummonSpell != null)
                {
                    return this.GetSpell(this.ProtoUnit.SummonSpell);
                }
                return null;
            }
        }

        public FSimAISpell DeathSpell
        {
            get
            {
                if (this.ProtoUnit == null)
                {
                    return null;
                }
                if (this.ProtoUnit.DeathSpell != null)
                {
                    return this.GetSpell(this.ProtoUnit.DeathSpell);
                }
                return null;
            }
        }

        public FSimAISpell DamageDealtSpell
        {
            get
            {
                if (this.ProtoUnit == null)
                {
                    return null;
                }
                if (this.ProtoUnit.DamageDealtSpell != null)
                {
                    return this.GetSpell(this.ProtoUnit.DamageDealtSpell);
                }
                return null;
            }
        }

        public FSimAISpell KOSpell
        {
            get
            {
                if (this.ProtoUnit == null)
                {
                    return null;
                }
                if (this.ProtoUnit.KOSpell != null)
                {
                    return this.GetSpell(this.ProtoUnit.KOSpell);
                }
                return null;
            }
        }

        public FSimAISpell EnrageSpell
        {
            get
            {
                if (this.ProtoUnit == null)
                {
                    return null;
                }
                if (this.ProtoUnit.EnrageSpell != null)
                {
                    return this.GetSpell(this.ProtoUnit.EnrageSpell);
                }
                return null;
            }
        }

        public FSimAISpell DamageTakenSpell
        {
            get
            {
                if (this.ProtoUnit == null)
                {
                    return null;
                }
                if (this.ProtoUnit.DamageTakenSpell != null)
                {
                    return this.GetSpell(this.ProtoUnit.DamageTakenSpell);
                }
                return null;
            }
        }

        public FSimAISpell StompSpell
        {
            get
            {
                if (this.ProtoUnit == null)
                {
                    return null;
                }
                if (this.ProtoUnit.StompSpell != null)
                {
                    return this.GetSpell(this.ProtoUnit.StompSpell);
                }
                return null;
            }
        }

        public FSimAISpell MovedThisTurnSpell
        {
            get
            {
                if (this.ProtoUnit == null)
                {
                    return null;
                }
                if (this.ProtoUnit.MovedThisTurnSpell != null)
                {
                    return this.GetSpell(this.ProtoUnit.MovedThisTurnSpell);
                }
                return null;
            }
        }

        public FSimAISpell KillSpell
        {
            get { return null; }
        }

        // Setup

        public FSimAIUnit()
        {

        }

        /// <summary>
        /// Snapshots a live FSimUnit, reading its current values (hitpoints, armor, action points,
        /// status flags, turn tags) rather than the prototype's base values, so buffs and damage
        /// already on the live unit carry over. The copied gear list holds the live unit's gear
        /// prototypes.
        /// </summary>
        public FSimAIUnit(FSimUnit u)
        {
            this.SimID = u.SimID;
            this.ProtoUnit = u.ProtoUnit;
            this.Player = u.Player;
            // A new FPoint2 is built from the live unit's position rather than storing its
            // reference.
            this.Position = new FPoint2(u.Position);
            // Attack comes from GetDamage() on the live unit, and AttackNextTurn starts equal to
            // it.
            this.Attack = u.GetDamage();
            this.AttackNextTurn = this.Attack;
            this.Heal = u.BaseHeal.Value;
            this.Health = u.Hitpoints;
            this.MaxHealth = u.MaximumHitpoints.Value;
            this.Armor = u.Armor;
            this.MaxArmor = u.MaximumArmor.Value;
            this.RangeMax = u.GetDamageMaximumRange();
            this.RangeMin = u.GetDamageMinimumRange();
            this.Move = u.GetMoveRange();
            this.Movable = u.ProtoUnit.Moveable;
            this.AP = u.ActionPoints;
            this.MaxAP = u.MaximumActionPoints.Value;
            this.KO = u.IsKO;
            this.Pierce = u.Pierce.Value > 0;
            this.Veil = u.Veil;
            this.Shield = u.IsShielded;
            this.Stunned = u.IsStunned;
            this.Rooted = u.IsRooted;
            this.Poison = u.IsPoisoned;
            this.CanRevenge = u.CanRevenge;
            this.DamageArea = u.BaseDamageArea.Value;
            this.Dodge = u.Dodge.Value;
            this.TargetedCount = 0;
            // Note the negation: HasGear ends up true when the live unit reports no starting gear.
            this.HasGear = !u.HasStartingGear();
            this.Chain = u.Chain.Value;
            this.ChainDistance = u.ProtoUnit.ChainDistance;
            this.ChainAngle = u.ProtoUnit.ChainAngle;
            // These two flags are read from tags on the live unit, tested relative to its own
            // player.
            this.MovedThisTurn = u.IsTags(u.Player, new List<string>() { "MovedThisTurn" });
            this.AttackedThisTurn = u.IsTags(u.Player, new List<string>() { "AttackedThisTurn" });
            this.TriggerName = u.TriggerName;
            this.Knockback = u.Knockback.Value;
            this.Smash = u.Smash.Value;
            this.Regen = u.Regen.Value;

            for (int a = 0; a < u.GearList.Count; a++)
            {
                this.ProtoGears.Add(u.GearList[a].ProtoGear);
            }
        }

        /// <summary>
        /// Builds a freshly summoned unit straight from its prototype: full hitpoints, armor at the
        /// prototype value, no statuses, and action points set to SummonActionPoints with MaxAP set
        /// to the normal ActionPoints. This suits planning the results of summoning a unit that
        /// does not exist yet.
        /// </summary>
        public FSimAIUnit(int id, FSimProtoUnit proto, FSimPlayer player, FPoint2 pos)
        {
            this.SimID = new FSimID(FSimID.IDTypes.Unit, id);
            this.ProtoUnit = proto;
            this.Player = player;
            // pos is stored as passed, unlike the other constructor and Clone, which build a new
            // FPoint2.
            this.Position = pos;
            this.Attack = proto.BaseDamage;
            this.AttackNextTurn = this.Attack;
            this.Heal = proto.BaseHeal;
            this.Health = proto.MaximumHitpoints;
            this.MaxHealth = proto.MaximumHitpoints;
            this.Armor = proto.Armor;
            // MaxArmor is taken from the prototype's Armor, so the unit starts fully armored.
            this.MaxArmor = proto.Armor;
            this.RangeMax = proto.MaximumRange;
            this.RangeMin = proto.MinimumRange;
            this.Move = proto.MoveRange;
            this.Movable = proto.Moveable;
            this.AP = proto.SummonActionPoints;
            this.MaxAP = proto.ActionPoints;
            this.KO = false;
            this.Pierce = proto.Pierce > 0;
            this.Veil = proto.Veil;
            // Shield and Pierce are stored as flags. Any positive prototype value counts as true.
            this.Shield = proto.Shield > 0;
            this.Stunned = false;
            this.Rooted = false;
            this.Poison = false;
            this.CanRevenge = true;
            this.DamageArea = proto.BaseDamageArea;
            this.Dodge = proto.Dodge;
            this.TargetedCount = 0;
            this.HasGear = false;
            this.Chain = proto.Chain;
            this.ChainDistance = proto.ChainDistance;
            this.ChainAngle = proto.ChainAngle;
            this.MovedThisTurn = false;
            this.AttackedThisTurn = false;
            this.TriggerName = null;
            this.Knockback = proto.Knockback;
            this.Smash = proto.Smash;
            this.Regen = proto.Regen;

            // Gear names that FSimProtoGearManager cannot resolve are skipped, so ProtoGears can
            // hold fewer entries than GearNames.
            for (int a = 0; a < proto.GearNames.Count; a++)
            {
                FSimProtoGear proto_gear = FSimProtoGearManager.GetProtoGear(proto.GearNames[a]);
                if (proto_gear != null)
                {
                    this.ProtoGears.Add(proto_gear);
                }
            }
        }

        /// <summary>
        /// Builds a one-line debug summary. Optional parts appear only when they are not the usual
        /// value, for example Attack 3 with AttackNextTurn 4 prints "At:3(4)", and Move is shown
        /// only for a movable unit whose Move is not 2.
        /// </summary>
        public override string ToString()
        {
            string str = String.Format("AIUnit:Player{0}:{1} Pos:{2} At:{3}{4} HP:{5}/{6} Ar:{7} AP:{8}",
                Player.ID, LogName, Position,
                Attack, Attack != AttackNextTurn ? "(" + AttackNextTurn + ")" : "",
                Health, MaxHealth,
                Armor, AP);
            if (Movable && Move != 2)
                str += " Move:" + Move;
            if (Chain > 1)
                str += " Chain:" + Chain;
            if (DamageArea > 0)
                str += " DmgArea:" + DamageArea;
            if (Smash > 0)
                str += " Smash:" + Smash;
            if (Regen > 0)
                str += " Regen:" + Regen;
            if (HasGear)
                str += " Gear";

            if (Veil)
                str += " Veil";
            if (Stunned)
                str += " Stunned";
            if (Rooted)
                str += " Rooted";
            if (Poison)
                str += " Poisoned";
            if (!CanRevenge)
                str += " NoRevenge";
            if (Knockback > 0)
                str += " Knockback";

            if (KO)
                str += " KO";
            return str;
        }

        /// <summary>
        /// Copies every field one by one into a new instance through the empty constructor.
        /// Position gets a new FPoint2 and the gear list gets new list contents, but ProtoUnit,
        /// Player and the spell cache are shared with the original.
        /// </summary>
        public FSimAIUnit Clone()
        {
            FSimAIUnit u = new FSimAIUnit();
            u.SimID = this.SimID;
            u.ProtoUnit = this.ProtoUnit;
            u.Player = this.Player;
            u.Position = new FPoint2(this.Position);
            u.Attack = this.Attack;
            u.AttackNextTurn = this.AttackNextTurn;
            u.Heal = this.Heal;
            u.Health = this.Health;
            u.MaxHealth = this.MaxHealth;
            u.Armor = this.Armor;
            u.MaxArmor = this.MaxArmor;
            u.RangeMax = this.RangeMax;
            u.RangeMin = this.RangeMin;
            u.Move = this.Move;
            u.Movable = this.Movable;
            u.AP = this.AP;
            u.MaxAP = this.MaxAP;
            u.KO = this.KO;
            u.Pierce = this.Pierce;
            u.Veil = this.Veil;
            u.Shield = this.Shield;
            u.Stunned = this.Stunned;
            u.Rooted = this.Rooted;
            u.Poison = this.Poison;
            u.CanRevenge = this.CanRevenge;
            u.Chain = this.Chain;
            u.ChainDistance = this.ChainDistance;
            u.ChainAngle = this.ChainAngle;
            u.DamageArea = this.DamageArea;
            u.Dodge = this.Dodge;
            u.TargetedCount = this.TargetedCount;
            u.HasGear = this.HasGear;
            u.MovedThisTurn = this.MovedThisTurn;
            u.AttackedThisTurn = this.AttackedThisTurn;
            u.TriggerName = this.TriggerName;
            u.Dead = this.Dead;
            u.Knockback = this.Knockback;
            u.Smash = this.Smash;
            u.Regen = this.Regen;

            // The copy's list is new, filled with the same gear prototype references, so adding or
            // removing gear on the clone leaves this unit's list alone.
            u.ProtoGears.Clear();
            u.ProtoGears.AddRange(this.ProtoGears);

            u.mSpellCache = this.mSpellCache;

            return u;
        }

        /// <summary>
        /// Applies a named integer effect to the matching field through ApplyOp and returns true
        /// when the name is recognised. initialValue and finalValue report the value before and
        /// after. For an unknown name it returns false and both outputs stay 0.
        /// </summary>
        public bool ApplySimInt(string name, int value, FSimEffect.Ops op, bool immediate, bool persists, out int initialValue, out int finalValue)
        {
            initialValue = 0;
            finalValue = 0;

            switch (name)
            {
                case "BaseDamage":
                    initialValue = this.Attack;
                    // immediate decides whether Attack changes now, and persists separately
                    // decides whether AttackNextTurn changes. For example, with Attack 3,
                    // AttackNextTurn 3, Add 2, immediate false and persists true: initial and
                    // final are both 3 and AttackNextTurn becomes 5.
                    if (immediate)
                    {
                        finalValue = ApplyOp(op, initialValue, value);
                        this.Attack = finalValue;
                    }
                    else
                    {
                        finalValue = initialValue;
                    }
                    if (persists)
                    {
                        this.AttackNextTurn = ApplyOp(op, this.AttackNextTurn, value);
                    }
                    return true;
                case "MoveRange":
                    initialValue = this.Move;
                    finalValue = ApplyOp(op, initialValue, value);
                    this.Move = finalValue;
                    return true;
                case "MinimumRange":
                    initialValue = this.RangeMin;
                    finalValue = ApplyOp(op, initialValue, value);
                    this.RangeMin = finalValue;
                    return true;
                case "MaximumRange":
                    initialValue = this.RangeMax;
                    finalValue = ApplyOp(op, initialValue, value);
                    this.RangeMax = finalValue;
                    return true;
                case "MaximumHitpoints":
                    initialValue = this.MaxHealth;
                    // Only the cap changes here. Current Health is not adjusted, and a
                    // non-immediate change leaves MaxHealth unchanged with finalValue equal to
                    // initialValue.
                    if (immediate)
                    {
                        finalValue = ApplyOp(op, initialValue, value);
                        this.MaxHealth = finalValue;
                    }
                    else
                    {
                        finalValue = initialValue;
                    }
                    return true;
                case "MaximumActionPoints":
                    initialValue = this.MaxAP;
                    finalValue = ApplyOp(op, initialValue, value);
                    this.MaxAP = finalValue;
                    return true;
                case "MaximumArmor":
                    initialValue = this.MaxArmor;
                    finalValue = ApplyOp(op, initialValue, value);
                    this.MaxArmor = finalValue;
                    return true;
                case "BaseDamageArea":
                    initialValue = this.DamageArea;
                    finalValue = ApplyOp(op, initialValue, value);
                    this.DamageArea = finalValue;
                    return true;
                case "BaseHeal":
                    initialValue = this.Heal;
                    finalValue = ApplyOp(op, initialValue, value);
                    this.Heal = finalValue;
                    return true;
                case "Dodge":
                    initialValue = this.Dodge;
                    finalValue = ApplyOp(op, initialValue, value);
                    this.Dodge = finalValue;
                    return true;
                case "Pierce":
                    // The flag is treated as 0 or 1 for the arithmetic, and any positive result
                    // turns it on, for example Set 0 turns it off and Add -1 from 1 gives 0, also
                    // off.
                    initialValue = this.Pierce ? 1 : 0;
                    finalValue = ApplyOp(op, initialValue, value);
                    this.Pierce = finalValue > 0;
                    return true;
                case "Chain":
                    initialValue = this.Chain;
                    finalValue = ApplyOp(op, initialValue, value);
                    this.Chain = finalValue;
                    return true;
                case "ChargeTurns":
                    // Recognised, so the method returns true, but no field changes and both
                    // outputs stay 0.
                    return true;
                case "Knockback":
                    initialValue = this.Knockback;
                    finalValue = ApplyOp(op, initialValue, value);
                    this.Knockback = finalValue;
                    return true;
                case "Smash":
                    initialValue = this.Smash;
                    finalValue = ApplyOp(op, initialValue, value);
                    this.Smash = finalValue;
                    return true;
                case "Regen":
                    initialValue = this.Regen;
                    finalValue = ApplyOp(op, initialValue, value);
                    this.Regen = finalValue;
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Combines the current value with the effect value. Division is integer division and
        /// truncates toward zero (7 / 2 gives 3), and dividing by 0 throws DivideByZeroException.
        /// Any operator not listed returns start unchanged.
        /// </summary>
        protected int ApplyOp(FSimEffect.Ops op, int start, int value)
        {
            switch (op)
            {
                case FSimEffect.Ops.Add:
                    return start + value;
                case FSimEffect.Ops.Divide:
                    return start / value;
                case FSimEffect.Ops.Multiply:
                    return start * value;
                case FSimEffect.Ops.Set:
                    return value;
            }
            return start;
        }

        // Methods

        public FSimSpell GetSpell(string name, FSimAIUnit target)
        {
            // Finds the first gear spell with the given name whose range covers the Manhattan
            // distance to target, searching gear in list order and then spells in gear order. It
            // returns null when target is null or no spell fits.
            if (target == null)
            {
                return null;
            }
            int distance = this.Position.ManhattanDistanceTo(target.Position);

            for (int a = 0; a < this.ProtoGears.Count; a++)
            {
                FSimProtoGear gear = this.ProtoGears[a];
                for (int b = 0; b < gear.Spells.Count; b++)
                {
                    FSimSpell spell = gear.Spells[b];
                    if (spell.Name == name)
                    {

                        // A spell range value above 0 overrides the unit's own range, and 0 or
                        // below falls back to it. For example, a spell with minimum 0 and maximum
                        // 3 on a unit with RangeMin 1 accepts distances 1 to 3.
                        int spell_min_range = (spell.MinimumRange > 0 ? spell.MinimumRange : this.RangeMin);
                        int spell_max_range = (spell.MaximumRange > 0 ? spell.MaximumRange : this.RangeMax);
                        if (distance >= spell_min_range && distance <= spell_max_range)
                        {
                            return spell;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Wraps a single-target cast: builds FSimTargetData with this source, the spell's name as
        /// key and the one target resolved against world.World, then hands it to the overload
        /// below. Returns false for a null spell.
        /// </summary>
        public bool DoSpell(FSimID sourceID, FSimID targetID, FSimSpell spell, FSimAIWorld world, bool revenge = false)
        {
            if (spell == null)
            {
                return false;
            }

            FSimTargetData parms = new FSimTargetData();
            parms.SourceID = sourceID;
            parms.SpellKey = spell.Name;
            parms.AddTarget(targetID, world.World);
            parms.Revenge = revenge;

            return this.DoSpell(parms, spell, world);
        }

        /// <summary>
        /// Gets or creates the cached wrapper for spell and applies it with the given target data
        /// against world. The result is Apply's return value, and the effects output is discarded.
        /// </summary>
        public bool DoSpell(FSimTargetData parms, FSimSpell spell, FSimAIWorld world)
        {
            if (spell == null)
            {
                return false;
            }

            FSimAISpell sim_spell = this.GetSpell(spell);
            bool effects_data;
            return sim_spell.Apply(world, parms, out effects_data);
        }

        /// <summary>
        /// Returns the cached wrapper for spell, creating it and adding it to mSpellCache on first
        /// use. Because Clone shares the dictionary, a wrapper created for one copy is reused by
        /// the others.
        /// </summary>
        public FSimAISpell GetSpell(FSimSpell spell)
        {
            if (this.mSpellCache.ContainsKey(spell))
            {
                return this.mSpellCache[spell];
            }
            FSimAISpell sim_spell = new FSimAISpell(spell);
            this.mSpellCache.Add(spell, sim_spell);
            return sim_spell;
        }

        /// <summary>
        /// Picks the first gear spell usable on target: its first target requirement must pass the
        /// range check, if it has one, and target must match that requirement's tags relative to
        /// this unit's player. It returns the gear and puts the chosen spell in spell, or returns
        /// null with spell left null.
        /// </summary>
        public FSimProtoGear GetActionGear(FSimAIUnit target, out FSimSpell spell)
        {
            spell = null;
            if (target == null)
            {
                return null;
            }

            for (int a = 0; a < ProtoGears.Count; a++)
            {
                FSimProtoGear gear = ProtoGears[a];
                for (int b = 0; b < gear.Spells.Count; b++)
                {
                    FSimTargetReq target_req = gear.Spells[b].TargetReqs[0];
                    if (target_req.CheckRange)
                    {
                        int min_range = this.RangeMin;
                        int max_range = this.RangeMax;
                        // Here a spell's own range is used only when both its minimum and maximum
                        // are 0 or above, so a value of 0 counts as a real bound, unlike the
                        // above-0 test in GetSpell(string, FSimAIUnit).
                        if (gear.Spells[b].MinimumRange >= 0 && gear.Spells[b].MaximumRange >= 0)
                        {
                            min_range = gear.Spells[b].MinimumRange;
                            max_range = gear.Spells[b].MaximumRange;
                        }
                        int distance = Position.ManhattanDistanceTo(target.Position);
                        if (distance < min_range || distance > max_range)
                        {
                            continue;
                        }
                    }
                    if (target.IsTags(this.Player, target_req.TargetTags))
                    {
                        spell = gear.Spells[b];
                        return gear;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Adds gear to the unit, first removing any held gear that carries the new gear's
        /// exclusion tag. It then marks HasGear for non-starting gear, runs the gear's equip spell
        /// with parms, and lets the world react through CheckEquippedUnitSpells.
        /// </summary>
        public void EquipGear(FSimProtoGear gear, FSimAIWorld world, FSimTargetData parms)
        {
            if (gear == null)
            {
                return;
            }
            if (this.HasGear == true)
            {
                FCoreUtil.Error("AI trying to equip gear on a unit that already has gear - it shouldn't do this");
            }

            // A negative ExcludesTagID means the gear excludes nothing.
            if (gear.ExcludesTagID >= 0)
            {
                for (int a = 0; a < ProtoGears.Count; a++)
                {
                    if (this.ProtoGears[a].IsTag(gear.ExcludesTagID))
                    {
                        this.RemoveGear(this.ProtoGears[a]);
                        // RemoveGear has just taken this entry out of the list, so the index steps
                        // back to look at the element that moved into slot a.
                        a--;
                    }
                }
            }
            this.ProtoGears.Add(gear);
            if (this.ProtoUnit.IsStartingGear(gear.Name) == false)
            {
                HasGear = true;
            }
            if (gear.EquipSpell != null)
            {
                // The equip spell uses a new wrapper each time rather than the mSpellCache lookup
                // used by DoSpell.
                FSimAISpell ai_spell = new FSimAISpell(gear.EquipSpell);
                bool effects_data;
                ai_spell.Apply(world, parms, out effects_data);
            }

            world.CheckEquippedUnitSpells(this);
        }

        public void RemoveGear(FSimProtoGear gear)
        {
            this.ProtoGears.Remove(gear);
        }

        /// <summary>
        /// Moves the unit, charging apCost action points (default 1), and fires its
        /// first-move-of-turn spell before stomping KO'd units on the destination square.
        /// </summary>
        public void DoMove(FSimAIWorld world, FPoint2 destination, int apCost = 1)
        {
            // Handle aura when moving off an aura.
            if (this.ProtoUnit.AuraSpell != null)
            {
                // The aura must come off the units near the old square before Position changes,
                // because both aura methods measure distance from the current Position.
                this.UnapplyAura(world);
            }

            this.Position = destination;

            // Handle aura when moving to a new spot.
            if (this.ProtoUnit.AuraSpell != null)
            {
                this.ApplyAura(world);
            }

            // AP is reduced without a lower bound, so it can go negative if apCost is larger than
            // the points left.
            this.AP -= apCost;

            // Do MovedThisTurn spell effects.
            if (this.MovedThisTurn == false && this.ProtoUnit.MovedThisTurnSpell != null)
            {
                this.DoSpell(this.SimID, this.SimID, this.ProtoUnit.MovedThisTurnSpell, world);
            }
            this.MovedThisTurn = true;
            // Stomping runs after every move, including moves to a square with no KO'd unit, where
            // it does nothing.
            this.DoStomp(world);
        }

        /// <summary>
        /// Handles KO'd units lying on this unit's square: casts the stomp spell on each, if the
        /// prototype has one, then destroys any that are not already Dead through world.DestroyUnit
        /// with its flag false.
        /// </summary>
        public void DoStomp(FSimAIWorld world)
        {
            for (int a = 0; a < world.Units.Count; a++)
            {
                if (world.Units[a].Position == this.Position && world.Units[a] != this && world.Units[a].KO)
                {
                    if (this.ProtoUnit.StompSpell != null)
                    {
                        this.DoSpell(this.SimID, world.Units[a].SimID, this.ProtoUnit.StompSpell, world);
                    }
                    if (world.Units[a].Dead == false)
                    {
                        // This unit died from being stomped on so it can't be stomped on again.
                        world.DestroyUnit(world.Units[a], false);
                        // Steps back so that index a is examined again, so a unit that takes that
                        // slot after the destroy call is not skipped.
                        a--;
                    }
                }
            }
        }

        /// <summary>
        /// Casts the prototype's summon spell with no target (FSimID.Invalid). It does nothing when
        /// world, the prototype or the summon spell is missing.
        /// </summary>
        public void OnSummon(FSimAIWorld world)
        {
            if (world == null)
            {
                return;
            }
            if (this.ProtoUnit == null)
            {
                return;
            }
            if (this.ProtoUnit.SummonSpell == null)
            {
                return;
            }
            this.DoSpell(this.SimID, FSimID.Invalid, this.ProtoUnit.SummonSpell, world);
        }

        /// <summary>
        /// Reverses ApplyAura: subtracts the aura's value from the Attack of every other unit that
        /// matches the aura's first target tags and is in range. The value and unit set must be the
        /// same as when it was applied, so callers change Position or KO only between the two
        /// calls.
        /// </summary>
        public void UnapplyAura(FSimAIWorld world)
        {
            if (this.ProtoUnit.AuraSpell == null)
            {
                return;
            }
            if (this.ProtoUnit.AuraSpell.TargetReqs.Count == 0)
            {
                return;
            }
            int effect_value;
            // The first effect's ValueString gives the amount. A string that does not parse as an
            // integer counts as 1.
            if (int.TryParse(this.ProtoUnit.AuraSpell.Effects[0].ValueString, out effect_value) == false)
            {
                effect_value = 1;
            }
            for (int a = 0; a < world.Units.Count; a++)
            {
                if (world.Units[a] != this)
                {
                    if (world.Units[a].IsTags(this.Player, this.ProtoUnit.AuraSpell.TargetReqs[0].TargetTags))
                    {
                        // A negative AuraDistance means unlimited range. Otherwise Manhattan
                        // distance must be at most AuraDistance, for example 2 reaches a unit one
                        // step across and one step down.
                        if (this.ProtoUnit.AuraDistance < 0 || world.Units[a].Position.ManhattanDistanceTo(this.Position) <= this.ProtoUnit.AuraDistance)
                        {
                            world.Units[a].Attack -= effect_value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the aura's value to the Attack of every other unit matching the aura's first target
        /// tags within AuraDistance (negative meaning unlimited). The value comes from the first
        /// effect's ValueString, or 1 if it does not parse. It is called after the unit moves and
        /// when it recovers from KO.
        /// </summary>
        public void ApplyAura(FSimAIWorld world)
        {
            if (this.ProtoUnit.AuraSpell == null)
            {
                return;
            }
            if (this.ProtoUnit.AuraSpell.TargetReqs.Count == 0)
            {
                return;
            }
            int effect_value;
            if (int.TryParse(this.ProtoUnit.AuraSpell.Effects[0].ValueString, out effect_value) == false)
            {
                effect_value = 1;
            }
            for (int a = 0; a < world.Units.Count; a++)
            {
                if (world.Units[a] != this)
                {
                    if (world.Units[a].IsTags(this.Player, this.ProtoUnit.AuraSpell.TargetReqs[0].TargetTags))
                    {
                        if (this.ProtoUnit.AuraDistance < 0 || world.Units[a].Position.ManhattanDistanceTo(this.Position) <= this.ProtoUnit.AuraDistance)
                        {
                            world.Units[a].Attack += effect_value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True when the Manhattan distance lies inside the unit's own RangeMin to RangeMax, both
        /// ends included. For example, with range 2 to 4 a target at distance 1 is out of range and
        /// one at 4 is in range.
        /// </summary>
        public bool IsInRange(FSimAIUnit target)
        {
            int distance = this.Position.ManhattanDistanceTo(target.Position);
            return (distance <= this.RangeMax && distance >= this.RangeMin);
        }

        /// <summary>
        /// Only an upper bound: any distance up to range, including 0, counts as in range.
        /// </summary>
        public bool IsInRange(FSimAIUnit target, int range)
        {
            int distance = this.Position.ManhattanDistanceTo(target.Position);
            return distance <= range;
        }

        /// <summary>
        /// Knocks the unit out: zeroes Health, sets KO, clears stun and root, removes its aura,
        /// casts its KO spell with the attacker as SecondarySourceID, then lets the world fire
        /// spells that react to a KO.
        /// </summary>
        public void DoKO(FSimID sourceID, FSimAIWorld world)
        {
            this.Health = 0;
            this.KO = true;
            this.Stunned = false;
            this.Rooted = false;

            // Handle aura when becoming KO'd.
            if (this.ProtoUnit.AuraSpell != null)
            {
                this.UnapplyAura(world);
            }

            // Do KO spell effects.
            if (this.ProtoUnit.KOSpell != null)
            {
                FSimTargetData parms = new FSimTargetData();
                parms.SourceID = this.SimID;
                parms.SecondarySourceID = sourceID;
                parms.SpellKey = this.ProtoUnit.KOSpell.Name;
                this.DoSpell(parms, this.ProtoUnit.KOSpell, world);
            }

            world.CheckKODUnitSpells(this);
        }

        /// <summary>
        /// Marks the unit Dead and fires its death-related spells. sourceID is passed on as
        /// SecondarySourceID so those spells can refer to the unit that caused the death.
        /// </summary>
        public void DoDestroy(FSimID sourceID, FSimAIWorld world, bool allowFrailKOSpell)
        {
            this.Dead = true;

            // Handle aura when removed.
            if (this.KO == false && this.ProtoUnit.AuraSpell != null)
            {
                this.UnapplyAura(world);
            }

            // Do death spell effects.
            if (this.ProtoUnit.DeathSpell != null)
            {
                FSimTargetData parms = new FSimTargetData();
                parms.SourceID = this.SimID;
                parms.SecondarySourceID = sourceID;
                parms.SpellKey = this.ProtoUnit.DeathSpell.Name;
                this.DoSpell(parms, this.ProtoUnit.DeathSpell, world);
            }

            // Do frail KO spell effects.
            if (this.ProtoUnit.KOSpell != null && this.ProtoUnit.CanKO == false)
            {
                if (allowFrailKOSpell == true)
                {
                    FSimTargetData parms = new FSimTargetData();
                    parms.SourceID = this.SimID;
                    parms.SecondarySourceID = sourceID;
                    parms.SpellKey = this.ProtoUnit.KOSpell.Name;
                    this.DoSpell(parms, this.ProtoUnit.KOSpell, world);
                }
            }
        }

        /// <summary>
        /// Applies damage and returns how much armor and health were actually lost. killUnit
        /// reports whether the unit should now be removed rather than left KO'd. For example, with
        /// Armor 2, Health 4 and damage 5 without pierce, armor drops to 0, 3 reaches health,
        /// Health becomes 1 and the method returns 5.
        /// </summary>
        public int TakeDamage(FSimID sourceID, FSimAIWorld world, int damage, bool doesPierce, bool allowKO, out bool killUnit)
        {
            killUnit = false;

            int did_damage = 0;

            this.TargetedCount++;

            // A shield takes the whole hit regardless of size and is used up. Nothing else
            // changes, but TargetedCount has already gone up.
            if (this.Shield == true)
            {
                this.Shield = false;
                return 0;
            }

            // Recorded before damage so that Enrage fires only when the unit goes from full health
            // to damaged, not on later hits.
            bool was_damaged = this.Health < this.MaxHealth;

            // Without pierce, armor soaks damage first. With Armor 3 and damage 2, Armor becomes
            // 1, the leftover -1 is clamped to 0 damage, and did_damage counts 2 from armor.
            if (doesPierce == false)
            {
                did_damage += this.Armor;
                this.Armor -= damage;
                damage = -this.Armor;
                if (this.Armor < 0)
                {
                    this.Armor = 0;
                }
                if (damage < 0)
                {
                    damage = 0;
                }
                did_damage -= this.Armor;
            }
            did_damage += this.Health;
            // Health can go below zero here. DoKO, or for a unit already KO'd the clamp below,
            // then sets it to 0, so the final subtraction still counts only the health that was
            // actually lost.
            this.Health -= damage;
            if (was_damaged == false && this.Health < this.MaxHealth)
            {
                this.Enrage(world);
            }
            if (this.ProtoUnit.DamageTakenSpell != null)
            {
                this.DoSpell(this.SimID, this.SimID, this.ProtoUnit.DamageTakenSpell, world);
            }

            // The first time health reaches 0 or below the unit is KO'd. A unit already KO'd only
            // has its negative health clamped to 0.
            if (this.Health <= 0 && this.KO == false)
            {
                this.DoKO(sourceID, world);
            }
            else if (this.Health < 0)
            {
                this.Health = 0;
            }

            did_damage -= this.Health;

            // Uses the unit's KO state after the hit, so a unit that was already KO'd also reports
            // killUnit when its prototype cannot be KO'd or allowKO is false.
            killUnit = (this.KO && (this.ProtoUnit.CanKO == false || allowKO == false));

            return did_damage;
        }

        /// <summary>
        /// Revives a KO'd unit and puts its aura back, clears poison, and adds amount to Health,
        /// capped at MaxHealth (Health 3, MaxHealth 5, amount 4 gives 5). It then lets the world
        /// fire spells that react to healing.
        /// </summary>
        public void TakeHeal(FSimAIWorld world, int amount)
        {
            if (this.KO)
            {
                this.KO = false;

                // Handle aura when becoming not KO'd.
                if (this.ProtoUnit.AuraSpell != null)
                {
                    this.ApplyAura(world);
                }
            }

            this.Poison = false;
            bool was_damaged = this.Health < this.MaxHealth;
            this.Health = Math.Min(this.Health + amount, this.MaxHealth);

            // Fully healed so cancel enrage.
            if (was_damaged == true && this.Health == this.MaxHealth)
            {
                this.Unenrage();
            }

            world.CheckHealedUnitSpells(this);
        }

        /// <summary>
        /// Casts the prototype's enrage spell and then every held gear's enrage spell, each with no
        /// target. TakeDamage calls it on the first drop below full health.
        /// </summary>
        public void Enrage(FSimAIWorld world)
        {
            if (this.ProtoUnit.EnrageSpell != null)
            {
                this.DoSpell(this.SimID, FSimID.Invalid, this.ProtoUnit.EnrageSpell, world);
            }
            for (int a = 0; a < this.ProtoGears.Count; a++)
            {
                if (this.ProtoGears[a].EnrageSpell != null)
                {
                    this.DoSpell(this.SimID, FSimID.Invalid, this.ProtoGears[a].EnrageSpell, world);
                }
            }
        }

        public void Unenrage()
        {
        }

        /// <summary>
        /// Resets combat stats, statuses and gear to the prototype's base values and marks the unit
        /// as having no added gear. Health, AP, MaxArmor, KO, Shield, AttackNextTurn, Knockback,
        /// Smash and Regen are left as they are.
        /// </summary>
        public void Cleanse()
        {
            this.Attack = this.ProtoUnit.BaseDamage;
            this.Heal = this.ProtoUnit.BaseHeal;
            this.MaxHealth = this.ProtoUnit.MaximumHitpoints;
            this.Armor = this.ProtoUnit.Armor;
            this.RangeMax = this.ProtoUnit.MaximumRange;
            this.RangeMin = this.ProtoUnit.MinimumRange;
            this.Move = this.ProtoUnit.MoveRange;
            this.Pierce = (this.ProtoUnit.Pierce > 0);
            this.Veil = this.ProtoUnit.Veil;
            this.Chain = this.ProtoUnit.Chain;
            this.ChainDistance = this.ProtoUnit.ChainDistance;
            this.ChainAngle = this.ProtoUnit.ChainAngle;
            this.DamageArea = this.ProtoUnit.BaseDamageArea;
            this.Dodge = this.ProtoUnit.Dodge;
            this.Stunned = false;
            this.Rooted = false;
            this.Poison = false;
            this.CanRevenge = true;
            // Gear goes back to the prototype's named gear list. Names that cannot be resolved are
            // dropped, as in the prototype constructor.
            this.ProtoGears.Clear();
            for (int a = 0; a < this.ProtoUnit.GearNames.Count; a++)
            {
                FSimProtoGear proto_gear = FSimProtoGearManager.GetProtoGear(this.ProtoUnit.GearNames[a]);
                if (proto_gear != null)
                {
                    this.ProtoGears.Add(proto_gear);
                }
            }
            HasGear = false;
        }

        /// <summary>
        /// Tests one tag relative to the unit's own player, so alliance tags compare the unit with
        /// itself.
        /// </summary>
        public bool IsTag(string tag)
        {
            return this.IsTags(Player, new List<string>() { tag });
        }

        /// <summary>
        /// True only when every tag in the list matches: each tag may match a prototype tag, a
        /// state keyword, an alliance relative to referencePlayer, or a numeric comparison. A null
        /// or empty list matches everything, and the first non-matching tag returns false.
        /// </summary>
        public bool IsTags(FSimPlayer referencePlayer, List<string> tags)
        {
            if (tags == null || tags.Count == 0)
            {
                return true;
            }
            // A first tag of "Target" accepts the unit regardless of any tags after it.
            if (tags[0] == "Target")
            {
                return true;
            }
            for (int a = 0; a < tags.Count; a++)
            {
                if (this.ProtoUnit.IsTag(tags[a]))
                {
                    continue;
                }
                if (tags[a] == "Damaged" && this.Health < this.MaxHealth)
                {
                    continue;
                }
                if (tags[a] == "DamagedOrPoisoned" && (this.Health < this.MaxHealth || this.Poison == true))
                {
                    continue;
                }
                if (tags[a] == "NotDamaged" && this.Health >= this.MaxHealth)
                {
                    continue;
                }
                if (tags[a] == "Stunned" && this.Stunned == true)
                {
                    continue;
                }
                if (tags[a] == "NotStunned" && this.Stunned == false)
                {
                    continue;
                }
                if (tags[a] == "Rooted" && this.Rooted == true)
                {
                    continue;
                }
                if (tags[a] == "NotRooted" && this.Rooted == false)
                {
                    continue;
                }
                if (tags[a] == "Poisoned" && this.Poison == true)
                {
                    continue;
                }
                if (tags[a] == "NotPoisoned" && this.Poison == false)
                {
                    continue;
                }
                if (tags[a] == "KO" && this.KO == true)
                {
                    continue;
                }
                if (tags[a] == "NotKO" && this.KO == false)
                {
                    continue;
                }
                if (tags[a] == "Armored" && (this.Armor > 0 || this.MaxArmor > 0))
                {
                    continue;
                }
                if (tags[a] == "NotArmored" && (this.Armor <= 0 && this.MaxArmor <= 0))
                {
                    continue;
                }
                if (tags[a] == "FullyArmored" && this.MaxArmor > 0 && this.Armor >= this.MaxArmor)
                {
                    continue;
                }
                if (tags[a] == "NotFullyArmored" && this.MaxArmor > 0 && this.Armor < this.MaxArmor)
                {
                    continue;
                }
                if (tags[a] == "Veil" && this.Veil == true)
                {
                    continue;
                }
                if (tags[a] == "NotVeil" && this.Veil == false)
                {
                    continue;
                }
                // "HasStartingGear" matches when HasGear is false and "NotHasStartingGear" when it
                // is true.
                if (tags[a] == "HasStartingGear" && this.HasGear == false)
                {
                    continue;
                }
                if (tags[a] == "NotHasStartingGear" && this.HasGear == true)
                {
                    continue;
                }
                if (tags[a] == "HasEffects" && this.HasEffects() == true)
                {
                    continue;
                }
                if (tags[a] == "NotHasEffects" && this.HasEffects() == false)
                {
                    continue;
                }
                if (tags[a] == "MovedThisTurn" && this.MovedThisTurn == true)
                {
                    continue;
                }
                if (tags[a] == "NotMovedThisTurn" && this.MovedThisTurn == false)
                {
                    continue;
                }
                if (tags[a] == "AttackedThisTurn" && this.AttackedThisTurn == true)
                {
                    continue;
                }
                if (tags[a] == "NotAttackedThisTurn" && this.AttackedThisTurn == false)
                {
                    continue;
                }
                // Alliance tags are tried only when a reference player is given. The tag must
                // parse as an Alliances name, and referencePlayer must accept this unit's player
                // under that alliance.
                if (referencePlayer != null)
                {
                    FSimPlayer.Alliances alliance = FSimPlayer.Alliances.None;
                    if (FEnum.TryParse(tags[a], ref alliance) && referencePlayer.IsValidAlliance(Player, alliance))
                    {
                        continue;
                    }
                }

                FSimUnit.TagMathOperators tag_math_op = FSimUnit.TagMathOperators.None;
                int tag_math_value = 0;
                // Each ParseTagMath call checks the tag against one property name. When it parses,
                // the matching field is compared with the value. A continue inside the switch
                // moves the outer for loop on to the next tag, while break only leaves the switch,
                // so a failed comparison falls through to the next property and finally to return
                // false.
                if (FSimUnit.ParseTagMath(tags[a], "Damage", out tag_math_op, out tag_math_value))
                {
                    int value = this.Attack;
                    switch (tag_math_op)
                    {
                        case FSimUnit.TagMathOperators.LessThan:
                            if (value < tag_math_value)
                            {
                                continue;
                            }
                            break;
                        case FSimUnit.TagMathOperators.LessThanEqual:
                            if (value <= tag_math_value)
                            {
                                continue;
                            }
                            break;
                        case FSimUnit.TagMathOperators.Equal:
                            if (value == tag_math_value)
                            {
                                continue;
                            }
                            break;
                        case FSimUnit.TagMathOperators.GreaterThan:
                            if (value > tag_math_value)
                            {
                                continue;
                            }
                            break;
                        case FSimUnit.TagMathOperators.GreaterThanEqual:
                            if (value >= tag_math_value)
                            {
                                continue;
                            }
                            break;
                    }
                }
                if (FSimUnit.ParseTagMath(tags[a], "Hitpoints", out tag_math_op, out tag_math_value))
                {
                    int value = this.Health;
                    switch (tag_math_op)
                    {
                        case FSimUnit.TagMathOperators.LessThan:
                            if (value < tag_math_value)
                            {
                                continue;
                            }
                            break;
                        case FSimUnit.TagMathOperators.LessThanEqual:
                            if (value <= tag_math_value)
                            {
                                continue;
                            }
                            break;
                        case FSimUnit.TagMathOperators.Equal:
                            if (value == tag_math_value)
                            {
                                continue;
                            }
                            break;
                        case FSimUnit.TagMathOperators.GreaterThan:
                            if (value > tag_math_value)
                            {
                                continue;
                            }
                            break;
                        case FSimUnit.TagMathOperators.GreaterThanEqual:
                            if (value >= tag_math_value)
                            {
                                continue;
                            }
                            break;
                    }
                }
                if (FSimUnit.ParseTagMath(tags[a], "ActionPoints", out tag_math_op, out tag_math_value))
                {
                    int value = this.AP;
                    switch (tag_math_op)
                    {
                        case FSimUnit.TagMathOperators.LessThan:
                            if (value < tag_math_value)
                            {
                                continue;
                            }
                            break;
                        case FSimUnit.TagMathOperators.LessThanEqual:
                            if (value <= tag_math_value)
                            {
                                continue;
                            }
                            break;
                        case FSimUnit.TagMathOperators.Equal:
                            if (value == tag_math_value)
                            {
                                continue;
                            }
                            break;
                        case FSimUnit.TagMathOperators.GreaterThan:
                            if (value > tag_math_value)
                            {
                                continue;
                            }
                            break;
                        case FSimUnit.TagMathOperators.GreaterThanEqual:
                            if (value >= tag_math_value)
                            {
                                continue;
                            }
                            break;
                    }
                }
                if (FSimUnit.ParseTagMath(tags[a], "Armor", out tag_math_op, out tag_math_value))
                {
                    int value = this.Armor;
                    switch (tag_math_op)
                    {
                        case FSimUnit.TagMathOperators.LessThan:
                            if (value < tag_math_value)
                            {
                                continue;
                            }
                            break;
                        case FSimUnit.TagMathOperators.LessThanEqual:
                            if (value <= tag_math_value)
                            {
                                continue;
                            }
                            break;
                        case FSimUnit.TagMathOperators.Equal:
                            if (value == tag_math_value)
                            {
                                continue;
                            }
                            break;
                        case FSimUnit.TagMathOperators.GreaterThan:
                            if (value > tag_math_value)
                            {
                                continue;
                            }
                            break;
                        case FSimUnit.TagMathOperators.GreaterThanEqual:
                            if (value >= tag_math_value)
                            {
                                continue;
                            }
                            break;
                    }
                }
                if (FSimUnit.ParseTagMath(tags[a], "Cost", out tag_math_op, out tag_math_value))
                {
                    // The cost comparison uses the prototype's GetCost(), not any per-unit value.
                    int value = this.ProtoUnit.GetCost();
                    switch (tag_math_op)
                    {
                        case FSimUnit.TagMathOperators.LessThan:
                            if (value < tag_math_value)
                            {
                                continue;
                            }
                            break;
                        case FSimUnit.TagMathOperators.LessThanEqual:
                            if (value <= tag_math_value)
                            {
                                continue;
                            }
                            break;
                        case FSimUnit.TagMathOperators.Equal:
                            if (value == tag_math_value)
                            {
                                continue;
                            }
                            break;
                        case FSimUnit.TagMathOperators.GreaterThan:
                            if (value > tag_math_value)
                            {
                                continue;
                            }
                            break;
                        case FSimUnit.TagMathOperators.GreaterThanEqual:
                            if (value >= tag_math_value)
                            {
                                continue;
                            }
                            break;
                    }
                }

                return false;
            }
            return true;
        }

        /// <summary>
        /// Reports any non-default state: stun, root, poison, lost revenge, added gear, or armor
        /// above MaxArmor. Health changes and KO do not count.
        /// </summary>
        public bool HasEffects()
        {
            if (this.Stunned == true)
            {
                return true;
            }
            if (this.Rooted == true)
            {
                return true;
            }
            if (this.Armor > this.MaxArmor)
            {
                return true;
            }
            if (this.Poison == true)
            {
                return true;
            }
            if (this.CanRevenge == false)
            {
                return true;
            }
            if (this.HasGear == true)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the named property as text for string-based lookups: "Damage" and "BaseDamage"
        /// both give Attack, flags give "True" or "False", and an unknown name gives an empty
        /// string.
        /// </summary>
        public string GetPropertyAsString(string propertyName)
        {
            switch (propertyName)
            {
                case "PopCount":
                    return ProtoUnit.PopCount.ToString();
                case "MoveRange":
                    return Move.ToString();
                case "MinimumRange":
                    return RangeMin.ToString();
                case "MaximumRange":
                    return RangeMax.ToString();
                case "Hitpoints":
                    return Health.ToString();
                case "MaximumHitpoints":
                    return MaxHealth.ToString();
                case "ActionPoints":
                    return AP.ToString();
                case "MaximumActionPoints":
                    return MaxAP.ToString();
                case "Armor":
                    return Armor.ToString();
                case "MaximumArmor":
                    return MaxArmor.ToString();
                case "BaseDamage":
                    return Attack.ToString();
                case "BaseDamageArea":
                    return DamageArea.ToString();
                case "BaseHeal":
                    return Heal.ToString();
                case "Poison":
                    return Poison.ToString();
                case "Shield":
                    return Shield.ToString();
                case "Dodge":
                    return Dodge.ToString();
                case "Pierce":
                    return Pierce.ToString();
                case "Chain":
                    return Chain.ToString();
                case "Revenge":
                    return CanRevenge.ToString();
                case "Damage":
                    return Attack.ToString();
                case "Position":
                    return Position.ToStringSimple();
                case "Veil":
                    return Veil.ToString();
            }
            return "";
        }

        /// <summary>
        /// True if the unit is already out (KO or Dead), or if it is poisoned with Health at or
        /// below 1, no maximum armor and no Regen. For example, Poison with Health 1, MaxArmor 0
        /// and Regen 0 returns true, while the same unit with Regen 1 returns false.
        /// </summary>
        public bool WillKONextTurnStart()
        {
            if(KO || Dead)
            {
                return true;
            }            
            if (Poison == true && MaxArmor == 0 && Health <= 1 && Regen == 0)
            {
                return true;
            }
            return false;
        }
    }
}
