/*
 * Defines game effects that change a unit's action points, trigger a mulligan, clear a unit's
 * moved-this-turn flag, set whether a map tile is passable, change victory points, change armor,
 * or grant mana. Each effect runs through the same steps: Init sets defaults, LoadXml reads XML
 * attributes over those defaults, DeepCopyData copies fields onto a clone, and SaveInternal and
 * LoadInternal write and read fields in matching order after the base data. An Apply method then
 * acts on the live simulation, and several effects also have an AI variant that acts on FSimAIUnit
 * or FSimAIPlayer objects. Numeric amounts are stored as strings and resolved only at apply time
 * through GetValueAsInt or AIGetValueAsInt, which report success through an out flag.
 */
using BXPCoreUtil;
using System;
using System.Diagnostics;
using System.Linq;

namespace TangoSim
{
    #region Action Points

    //*****************************************************************************
    //	FSimEffectAddActionPoint
    //*****************************************************************************
    public class FSimEffectAddActionPoint : FSimEffect
    {
        /// <summary>
        /// Either the literal "Full", meaning refill to the unit's maximum, or an expression that
        /// resolves to a signed amount added to the current action points.
        /// </summary>
        public override string ValueString { get; protected set; }

        public override string ToString()
        {
            return "AddActionPoint: Value=" + ValueString + ", " + base.ToString();
        }

        //*****************************************************************************
        public override void Init()
        {
            base.Init();
            // The empty default is what lets LoadXml reject a definition that has no Value
            // attribute.
            ValueString = "";
        }

        //*****************************************************************************
        public override bool LoadXml(System.Xml.XmlElement root)
        {
            if (!base.LoadXml(root))
                return false;

            // The current value is passed as the fallback, so a missing attribute leaves the
            // string empty and the check below fails the load.
            ValueString = root.GetAttrib("Value", ValueString);

            if (string.IsNullOrEmpty(ValueString))
            {
                FSim.Error("No value specified for effect: " + Name);
                return false;
            }

            return true;
        }

        //*****************************************************************************
        protected override void DeepCopyData(FSimEffect effect)
        {
            base.DeepCopyData(effect);

            // The cast requires the clone to have this same concrete type; any other type throws
            // InvalidCastException.
            FSimEffectAddActionPoint addActionPoints = (FSimEffectAddActionPoint)effect;

            addActionPoints.ValueString = ValueString;
        }

        //*****************************************************************************
        public override void SaveInternal(FSavegameWriter writer)
        {
            base.SaveInternal(writer);

            // The field order must match LoadInternal exactly, because the reader consumes values
            // in sequence after the base data.
            writer.Write(ValueString);
        }

        //*****************************************************************************
        public override void LoadInternal(FSavegameReader reader)
        {
            base.LoadInternal(reader);

            ValueString = reader.ReadString();
        }

        //*****************************************************************************
        public override bool ApplyUnit(FSimUnit unit, FSimEffectInstance sei, FSimTargetData parms)
        {
            Debug.Assert(unit != null);

            int before = unit.ActionPoints;
            int deltaActionPoints = before;

            // The comparison is case-sensitive, so any other spelling goes through value
            // resolution.
            if (ValueString == "Full")
            {
                deltaActionPoints = unit.MaximumActionPoints.Value;
            }
            else
            {
                bool success;
                int value = GetValueAsInt(unit.SimWorld, parms, ValueString, unit.SimID, out success);
                // Example: 3 current points and a resolved value of 2 give a target of 5. No clamp
                // to the maximum is applied in this method.
                deltaActionPoints = unit.ActionPoints + value;
            }

            // Skips the setter when nothing would change, for example "Full" on a unit already at
            // its maximum.
            if (deltaActionPoints == unit.ActionPoints)
                return true;
            
            unit.SetActionPoints(deltaActionPoints, true);
            return true;
        }

        //*****************************************************************************
        public override bool AIApplyUnit(FSimAIUnit unit, FSimAIWorld world, FSimTargetData parms)
        {
            Debug.Assert(unit != null);

            // The AI variant writes the AI unit's AP field directly instead of going through a
            // setter.
            int max = unit.MaxAP;
            if (ValueString == "Full")
                unit.AP = max;
            else
            {
                bool success;
                int value = AIGetValueAsInt(world, parms, ValueString, out success);
                // Clamped only from above. Example: MaxAP 6, AP 5 and value 3 give 6. No lower
                // bound is applied, so a negative value can take AP below zero.
                unit.AP = Math.Min(max, unit.AP + value);
            }

            return true;
        }
    }

    #endregion Action Points

    #region Mulligan

    //*****************************************************************************
    //	FSimEffectMulligan
    //*****************************************************************************
    [SaveVersion(0)]
    public class FSimEffectMulligan : FSimEffect
    {
        /// <summary>
        /// Read from the Count attribute; it stays 0 when the attribute is absent.
        /// </summary>
        public int Count { get; protected set; }

        public override string ToString()
        {
            return "Mulligan: Count=" + Count + ", " + base.ToString();
        }

        //*****************************************************************************
        public override void Init()
        {
            base.Init();
            Count = 0;
        }

        //*****************************************************************************
        public override bool LoadXml(System.Xml.XmlElement root)
        {
            if (!base.LoadXml(root))
                return false;

            // Unlike the Value-based effects, a missing Count is not an error and the default is
            // kept.
            Count = root.GetAttrib("Count", Count);

            return true;
        }

        //*****************************************************************************
        protected override void DeepCopyData(FSimEffect effect)
        {
            base.DeepCopyData(effect);

            FSimEffectMulligan mulligan = (FSimEffectMulligan)effect;

            mulligan.Count = Count;
        }

        //*****************************************************************************
        public override void SaveInternal(FSavegameWriter writer)
        {
            base.SaveInternal(writer);

            // The saved layout is the base data followed by one int.
            writer.Write(Count);
        }

        //*****************************************************************************
        public override void LoadInternal(FSavegameReader reader)
        {
            base.LoadInternal(reader);

            reader.GetVersion(typeof(FSimEffectDrawCard));
            // Read right after the version lookup, mirroring the single int written by
            // SaveInternal.
            Count = reader.ReadInt();
        }

        //*****************************************************************************
        public override bool ApplyPlayer(FSimPlayer player, FSimEffectInstance sei, FSimTargetData parms)
        {
            // Returns false instead of asserting when the player or its piles are missing, so the
            // caller sees the effect as not applied.
            if ((player == null) || (player.Piles == null))
                return false;

            // All card handling is delegated to the piles object.
            player.Piles.MulliganEffect();
            return true;
        }

        /// <summary>
        /// Always false for this effect; the class defines no AI apply method.
        /// </summary>
        public override bool AIPredictable()
        {
            return false;
        }
    }

    #endregion Mulligan

    #region Moved this Turn

    //*****************************************************************************
    //  FSimEffectResetMovedThisTurn
    //*****************************************************************************
    public class FSimEffectResetMovedThisTurn : FSimEffect
    {
        public override string ToString()
        {
            return "ResetMovedThisTurn: " + base.ToString();
        }

        //*****************************************************************************
        public override void Init()
        {
            // The class has no fields of its own, so Init, LoadXml, SaveInternal and LoadInternal
            // only forward to the base. Adding a field means extending each of them, plus adding a
            // DeepCopyData override, which this class does not have.
            base.Init();
        }

        //*****************************************************************************
        public override bool LoadXml(System.Xml.XmlElement root)
        {
            if (!base.LoadXml(root))
                return false;

            return true;
        }

        //*****************************************************************************
        public override void SaveInternal(FSavegameWriter writer)
        {
            base.SaveInternal(writer);
        }

        //*****************************************************************************
        public override void LoadInternal(FSavegameReader reader)
        {
            base.LoadInternal(reader);
        }

        //*****************************************************************************
        public override bool ApplyUnit(FSimUnit unit, FSimEffectInstance sei, FSimTargetData parms)
        {
            Debug.Assert(unit != null);

            // The live unit clears the flag through its own method.
            unit.ResetMovedThisTurn();

            return true;
        }

        //*****************************************************************************
        public override bool AIApplyUnit(FSimAIUnit unit, FSimAIWorld world, FSimTargetData parms)
        {
            Debug.Assert(unit != null);

            // The AI unit exposes the flag as a settable property, so it is cleared in place.
            unit.MovedThisTurn = false;

            return true;
        }
    }

    #endregion Moved this Turn

    #region Passable

    //*****************************************************************************
    //	FSimEffectTilePassable
    //*****************************************************************************
    public class FSimEffectTilePassable : FSimEffect
    {
        /// <summary>
        /// The map coordinate of the tile to change. A definition without a Position attribute
        /// keeps FPoint2.invalid, and ApplyWorld reports an error if the map returns no tile for
        /// it.
        /// </summary>
        public FPoint2 Position { get; protected set; }
        public bool Passable { get; protected set; }

        public override string ToString()
        {
            return "TilePassable: Position=" + Position + ", Passable=" + Passable + ", " + base.ToString();
        }

        //*****************************************************************************
        public override void Init()
        {
            base.Init();
            Position = FPoint2.invalid;
            // With this default, an effect that gives only a Position makes the tile passable.
            Passable = true;
        }

        //*****************************************************************************
        public override bool LoadXml(System.Xml.XmlElement root)
        {
            if (!base.LoadXml(root))
                return false;

            Position = root.GetAttrib("Position", Position);
            Passable = root.GetAttrib("Passable", Passable);

            return true;
        }

        //*****************************************************************************
        protected override void DeepCopyData(FSimEffect effect)
        {
            base.DeepCopyData(effect);

            FSimEffectTilePassable tilePassable = (FSimEffectTilePassable)effect;

            tilePassable.Position = Position;
            tilePassable.Passable = Passable;
        }

        //*****************************************************************************
        public override void SaveInternal(FSavegameWriter writer)
        {
            base.SaveInternal(writer);

            // Position is written before Passable, and LoadInternal reads them in the same order.
            writer.Write(Position);
            writer.Write(Passable);
        }

        //*****************************************************************************
        public override void LoadInternal(FSavegameReader reader)
        {
            base.LoadInternal(reader);

            Position = reader.ReadFPoint2();
            Passable = reader.ReadBool();
        }

        //*****************************************************************************
        public override bool ApplyWorld(FSimWorld simWorld, FSimTargetData parms)
        {
            // Both arguments are asserted only in debug builds; parms is not used further in this
            // method.
            Debug.Assert(simWorld != null && parms != null);

            // A world with no map returns false without logging an error.
            if (simWorld.Map == null)
                return false;

            FSimMapTile tile = simWorld.Map.GetTile(Position);
            if (tile == null)
            {
                FSim.Error("FSimEffectTilePassable: Invalid Position=" + Position);
                return false;
            }

            // Only the Standing position type is changed. The flag is inverted because the setter
            // takes impassability, so Passable=false sets impassable to true.
            tile.SetTerrainImpassable(FSimMapTile.PositionTypes.Standing, !Passable);
            return true;
        }
    }

    #endregion Passable

    #region Victory Points

    //*****************************************************************************
    //  FSimEffectVictoryPoint
    //*****************************************************************************
    [SaveVersion(1)]
    public class FSimEffectVictoryPoint : FSimEffect
    {
        /// <summary>
        /// The lower bound, or the only amount when Value2 does not resolve.
        /// </summary>
        public override string ValueString { get; protected set; }
        /// <summary>
        /// An optional upper bound. When it resolves and is greater than Value, a random amount
        /// from the range is used instead.
        /// </summary>
        public override string Value2String { get; protected set; }
        /// <summary>
        /// Chooses how the resolved amount combines with the player's current victory points.
        /// </summary>
        public FSimEffect.Ops Op { get; protected set; }

        public override string ToString()
        {
            return "VictoryPoint: Value=" + ValueString
                + ", Value2=" + Value2String
                + ", Op=" + Op
                + ", " + base.ToString();
        }

        //*****************************************************************************
        public override void Init()
        {
            base.Init();
            ValueString = "";
            Value2String = "";
            // With None, ApplyPlayer resolves values but changes no points.
            Op = FSimEffect.Ops.None;
        }

        //*****************************************************************************
        public override bool LoadXml(System.Xml.XmlElement root)
        {
            if (!base.LoadXml(root))
                return false;

            ValueString = root.GetAttrib("Value", ValueString);
            Value2String = root.GetAttrib("Value2", Value2String);
            if (string.IsNullOrEmpty(ValueString))
            {
                FSim.Error("No value specified for effect: " + Name);
                return false;
            }

            // Read without a fallback; the parse below decides whether the definition is accepted.
            string opString = root.GetAttrib("Op");
            FSimEffect.Ops op = FSimEffect.Ops.None;
            // Op must parse into a member of Ops; a value that does not parse fails the whole
            // load.
            if (!FEnum.TryParse<FSimEffect.Ops>(opString, ref op))
            {
                FSim.Error("No Op specified for effect: " + Name);
                return false;
            }
            Op = op;

            return true;
        }

        //*****************************************************************************
        protected override void DeepCopyData(FSimEffect effect)
        {
            base.DeepCopyData(effect);

            FSimEffectVictoryPoint victoryPoint = (FSimEffectVictoryPoint)effect;

            victoryPoint.ValueString = ValueString;
            victoryPoint.Value2String = Value2String;
            victoryPoint.Op = Op;
        }

        //*****************************************************************************
        public override void SaveInternal(FSavegameWriter writer)
        {
            base.SaveInternal(writer);

            writer.Write(ValueString);
            writer.Write(Value2String);
            // Op is written last, and LoadInternal reads it last for version 1 data.
            writer.WriteEnum<FSimEffect.Ops>(Op);
        }

        //*****************************************************************************
        public override void LoadInternal(FSavegameReader reader)
        {
            base.LoadInternal(reader);

            int version = reader.GetVersion(typeof(FSimEffectVictoryPoint));
            ValueString = reader.ReadString();
            Value2String = reader.ReadString();
            // Version 0 saves hold only the two strings, so Op defaults to Add and those saves
            // keep adding points.
            if (version >= 1)
                Op = reader.ReadEnum<FSimEffect.Ops>(FSimEffect.Ops.None);
            else
                Op = FSimEffect.Ops.Add;
        }

        //*****************************************************************************
        public override bool ApplyPlayer(FSimPlayer player, FSimEffectInstance sei, FSimTargetData parms)
        {
            Debug.Assert(player != null);

            // Without target data the effect is reported as not applied.
            if (parms == null)
                return false;

            bool success;
            int value = GetValueAsInt(player.SimWorld, parms, ValueString, player.SimID, out success);
            // Value must resolve; otherwise the effect fails without touching the player's points.
            if (!success)
                return false;

            // A Value2 that does not resolve is not an error; the fixed Value is used instead.
            int value2 = GetValueAsInt(player.SimWorld, parms, Value2String, player.SimID, out success);

            int numVictoryPoints = value;
            if (success)
            {
                // Example: Value 2 and Value2 5 give RangeInt(2, 5). If Value2 is less than or
                // equal to Value, Value is used as is.
                if (value2 > value)
                    numVictoryPoints = player.SimWorld.Random.RangeInt(value, value2);
            }

            // Ops not listed here, including None, leave the points unchanged and still return
            // true.
            switch (Op)
            {
                case FSimEffect.Ops.Add:
                    player.VictoryPoints += numVictoryPoints;
                    break;

                case FSimEffect.Ops.Set:
                    player.VictoryPoints = numVictoryPoints;
                    break;

                case FSimEffect.Ops.Multiply:
                    player.VictoryPoints *= numVictoryPoints;
                    break;

                case FSimEffect.Ops.Divide:
                    // A zero divisor sets the points to zero instead of throwing
                    // DivideByZeroException. Integer division truncates toward zero, so 7 divided
                    // by 2 gives 3.
                    if (numVictoryPoints == 0)
                        player.VictoryPoints = 0;
                    else
                        player.VictoryPoints /= numVictoryPoints;
                    break;
            }

            return true;
        }
    }

    #endregion Victory Points

    #region Armor Unit

    //*****************************************************************************
    //	FSimEffectArmorUnit
    //*****************************************************************************
    public class FSimEffectArmorUnit : FSimEffect
    {
        /// <summary>
        /// Resolves to a signed amount added to the unit's current armor.
        /// </summary>
        public override string ValueString { get; protected set; }

        public override string ToString()
        {
            return "ArmorUnit: Value=" + ValueString +", " + base.ToString();
        }

        //*****************************************************************************
        public override void Init()
        {
            base.Init();
            ValueString = "";
        }

        //*****************************************************************************
        public override bool LoadXml(System.Xml.XmlElement root)
        {
            if (!base.LoadXml(root))
                return false;

            ValueString = root.GetAttrib("Value", ValueString);
            if (string.IsNullOrEmpty(ValueString))
            {
                FSim.Error("No value specified for effect: " + Name);
                return false;
            }

            return true;
        }

        //*****************************************************************************
        protected override void DeepCopyData(FSimEffect effect)
        {
            base.DeepCopyData(effect);

            FSimEffectArmorUnit armorUnit = (FSimEffectArmorUnit)effect;

            armorUnit.ValueString = ValueString;
        }

        //*****************************************************************************
        public override void SaveInternal(FSavegameWriter writer)
        {
            base.SaveInternal(writer);

            writer.Write(ValueString);
        }

        //*****************************************************************************
        public override void LoadInternal(FSavegameReader reader)
        {
            base.LoadInternal(reader);

            ValueString = reader.ReadString();
        }

        //*****************************************************************************
        public override bool ApplyUnit(FSimUnit unit, FSimEffectInstance sei, FSimTargetData parms)
        {
            Debug.Assert(unit != null);

            // Armor is read again after SetArmor instead of being computed, so the recorded final
            // and delta values are whatever the unit holds after the setter runs.
            int initialArmor = unit.Armor;

            bool success;
            int value = GetValueAsInt(unit.SimWorld, parms, ValueString, unit.SimID, out success);
            // An unresolved value returns true and leaves the unit unchanged, unlike VictoryPoint
            // and AddMana, which return false in that case.
            if (!success)
                return true;

            // parms must be non-null here, because its source IDs are passed to SetArmor.
            unit.SetArmor(unit.Armor + value, parms.SourceID, parms.SecondarySourceID, true);

            int finalArmor = unit.Armor;
            int deltaArmor = finalArmor - initialArmor;
            // Results are published only for named effects, keyed by the name plus a suffix.
            // Example: name "Shield" with armor going from 2 to 5 gives Shield.InitialArmor=2,
            // Shield.FinalArmor=5 and Shield.DeltaValue=3.
            if (!string.IsNullOrEmpty(Name))
            {
                parms.AddResult(Name + ".InitialArmor", unit.SimID, initialArmor.ToString());
                parms.AddResult(Name + ".FinalArmor", unit.SimID, finalArmor.ToString());
                parms.AddResult(Name + ".DeltaValue", unit.SimID, deltaArmor.ToString());
            }

            return true;
        }

        //*****************************************************************************
        public override bool AIApplyUnit(FSimAIUnit unit, FSimAIWorld world, FSimTargetData parms)
        {
            Debug.Assert(unit != null);

            int initialArmor = unit.Armor;

            bool success;
            int value = AIGetValueAsInt(world, parms, ValueString, out success);
            if (!success)
                return true;

            // The AI variant changes armor directly, without a setter and without source IDs.
            unit.Armor += value;
            
            int finalArmor = unit.Armor;
            int deltaArmor = finalArmor - initialArmor;
            if (!string.IsNullOrEmpty(Name))
            {
                // The AI results use the same keys as the live path but are recorded under
                // FSimID.Invalid instead of a unit ID.
                parms.AddResult(Name + ".InitialArmor", FSimID.Invalid, initialArmor.ToString());
                parms.AddResult(Name + ".FinalArmor", FSimID.Invalid, finalArmor.ToString());
                parms.AddResult(Name + ".DeltaValue", FSimID.Invalid, deltaArmor.ToString());
            }

            return true;
        }
    }

    #endregion Armor Unit

    #region Add Mana

    //*****************************************************************************
    //  FSimEffectAddMana
    //*****************************************************************************
    [SaveVersion(3)]
    public class FSimEffectAddMana : FSimEffect
    {
        /// <summary>
        /// The base mana amount; it may come from the legacy Amount attribute.
        /// </summary>
        public override string ValueString { get; protected set; }
        /// <summary>
        /// Either a random upper bound or, with UseValue2IfLosing, an alternative amount.
        /// </summary>
        public override string Value2String { get; protected set; }
        /// <summary>
        /// When true, Value2 replaces Value for a player whose side has less total crystal health
        /// than its enemies, instead of serving as a range bound.
        /// </summary>
        public bool UseValue2IfLosing { get; protected set; }

        public override string ToString()
        {
            return "AddMana: Value=" + ValueString
                + ", Value2=" + Value2String
                + ", UseValue2IfLosing" + UseValue2IfLosing
                + ", " + base.ToString();
        }

        //*****************************************************************************
        public override void Init()
        {
            base.Init();
            ValueString = "";
            Value2String = "";
            UseValue2IfLosing = false;
        }

        //*****************************************************************************
        public override bool LoadXml(System.Xml.XmlElement root)
        {
            if (!base.LoadXml(root))
                return false;

            // A definition with Amount uses it as Value and ignores any Value and Value2
            // attributes entirely.
            if (root.HasAttribute("Amount")) // backwards compatibility with the Add Mana effect
            {
                ValueString = root.GetAttrib("Amount", ValueString);
            }
            else
            {
                ValueString = root.GetAttrib("Value", ValueString);
                Value2String = root.GetAttrib("Value2", Value2String);
            }

            if (string.IsNullOrEmpty(ValueString))
            {
                FSim.Error("No value specified for effect: " + Name);
                return false;
            }

            // Read in both branches, so a legacy Amount definition can still enable losing mode.
            UseValue2IfLosing = root.GetAttrib("UseValue2IfLosing", UseValue2IfLosing);

            return true;
        }

        //*****************************************************************************
        protected override void DeepCopyData(FSimEffect effect)
        {
            base.DeepCopyData(effect);

            FSimEffectAddMana addMana = (FSimEffectAddMana)effect;

            addMana.ValueString = ValueString;
            addMana.Value2String = Value2String;
            addMana.UseValue2IfLosing = UseValue2IfLosing;
        }

        //*****************************************************************************
        public override void SaveInternal(FSavegameWriter writer)
        {
            base.SaveInternal(writer);

            writer.Write(ValueString);
            writer.Write(Value2String);
            // The flag is written last; LoadInternal reads it only for version 3 and later.
            writer.Write(UseValue2IfLosing);
        }

        //*****************************************************************************
        public override void LoadInternal(FSavegameReader reader)
        {
            base.LoadInternal(reader);

            int version = reader.GetVersion(typeof(FSimEffectAddMana));
            // Versions 0 and 1 stored ints, which are converted to strings here. Version 0 had no
            // Value2, so Value2String keeps its prior value. Version 2 and later store strings.
            if (version < 2)
            {
                ValueString = reader.ReadInt().ToString();
                if (version > 0)
                    Value2String = reader.ReadInt().ToString();
            }
            else
            {
                ValueString = reader.ReadString();
                Value2String = reader.ReadString();
            }

            // Saves older than version 3 have no flag stored and default it to off.
            if (version >= 3)
                UseValue2IfLosing = reader.ReadBool();
            else
                UseValue2IfLosing = false;
        }

        //*****************************************************************************
        public override bool ApplyPlayer(FSimPlayer player, FSimEffectInstance sei, FSimTargetData parms)
        {
            Debug.Assert(player != null);

            if (parms == null)
                return false;

            bool success;
            int value = GetValueAsInt(player.SimWorld, parms, ValueString, player.SimID, out success);
            if (!success)
                return false;

            // A Value2 that does not resolve simply leaves the fixed Value in place.
            int value2 = GetValueAsInt(player.SimWorld, parms, Value2String, player.SimID, out success);

            int numMana = value;
            if (success)
            {
                if (UseValue2IfLosing)
                {
                    // calculate ally total crystal hp
                    int allyHP = 0;
                    int enemyHP = 0;
                    // Sums CrystalHitpoints over non-world players, allies on one side and enemies
                    // on the other; players that are neither are ignored. Example: allies with 10
                    // and 5 total 15 against enemies with 20, and 15 < 20 selects Value2. A tie
                    // keeps Value.
                    for (int i = 0; i < player.SimWorld.NumberPlayers; ++i)
                    {
                        FSimPlayer p = player.SimWorld.GetPlayer(i);
                        if ((p == null) || p.IsWorld)
                            continue;

                        if (player.IsAlly(p))
                            allyHP += p.CrystalHitpoints;
                        else if (player.IsEnemy(p))
                            enemyHP += p.CrystalHitpoints;
                    }

                    // if ally total hp less than enemy team use value2
                    if (allyHP < enemyHP)
                        numMana = value2;
                }
                else
                {
                    // The random range applies only when losing mode is off.
                    if (value2 > value)
                        numMana = player.SimWorld.Random.RangeInt(value, value2);
                }
            }

            // Passes the base class's WaitEvent along with the amount.
            player.AddMana(numMana, WaitEvent);
            return true;
        }

        //*****************************************************************************        
        public override bool AIApplyPlayer(FSimAIPlayer player, FSimAIWorld world, FSimTargetData parms)
        {
            Debug.Assert(player != null);

            if (parms == null)
                return false;

            bool success;
            // A Value that does not resolve fails the AI apply, as in the live path.
            int value = AIGetValueAsInt(world, parms, ValueString, out success);
            if (!success)
                return false;

            // The AI path sums the Health of units named "Crystal" instead of the players'
            // CrystalHitpoints, so its losing test can differ from the live one.
            if (UseValue2IfLosing)
            {
                bool value2Success = true;
                int value2 = AIGetValueAsInt(world, parms, Value2String, out value2Success);
                if (value2Success == true)
                {
                    // calculate ally total crystal hp
                    var allyCrystals = world.GetUnits("Crystal", player.Player, FSimPlayer.Alliances.Ally);
                    int allyHP = 0;
                    for (int i = 0; i < allyCrystals.Count; ++i)
                        allyHP += allyCrystals[i].Health;

                    // calculate enemy total crystal hp
                    var enemyCrystals = world.GetUnits("Crystal", player.Player, FSimPlayer.Alliances.Enemy);
                    int enemyHP = 0;
                    for (int i = 0; i < enemyCrystals.Count; ++i)
                        enemyHP += enemyCrystals[i].Health;

                    // if ally total hp less than enemy team use value2
                    if (allyHP < enemyHP)
                        value = value2;
                }
            }

            // Without losing mode only Value is added, so the random range is not simulated here.
            player.Mana += value;
            return true;
        }

        //*****************************************************************************
        public override bool AIPredictable()
        {
            // Deterministic cases are the losing-mode choice and a lone Value with no Value2. A
            // Value2 used as a random bound makes the effect unpredictable.
            if (UseValue2IfLosing)
                return true;
            return string.IsNullOrEmpty(Value2String);
        }
    }
    #endregion Add Mana
}
