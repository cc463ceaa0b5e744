using System.Xml;
using BXPCoreUtil;

namespace TangoSim
{
    /// <summary>
    /// Bump this and add a version branch in LoadInternal whenever a saved field is added.
    /// </summary>
    [SaveVersion(6)]
    public class FSimEffectDestroyAndSummon : FSimEffectDestroyUnit
    {
        public string UnitTypeName { get; protected set; }
        public string LootTableName { get; protected set; }
        public FSimSpell.CastModes CastMode { get; protected set; }
        public string PlayerName { get; protected set; }
        public bool PlayerIsSource { get; protected set; }
        public int Count { get; protected set; }
        public bool CheckPopCap { get; protected set; }
        public bool Orthogonal { get; protected set; }
        public bool Limbo { get; protected set; }
        public bool InheritStats { get; protected set; }
        public bool ZeroActionPoints { get; protected set; }


        public override string ToString()
        {
            return "DestroyAndSummon: UnitType=" + UnitTypeName + ", LootTable='" + LootTableName + "', CastMode=" + CastMode + ", Count=" + Count + ", PlayerName=" + PlayerName + ", PlayerIsSource=" + PlayerIsSource + ", CheckPopCap=" + CheckPopCap + ", Orthogonal=" + Orthogonal + ", Limbo=" + Limbo + ", InheritStats=" + InheritStats + ", ZeroActionPoints=" + ZeroActionPoints + ", " + base.ToString();
        }

        public override void Init()
        {
            base.Init();

            UnitTypeName = "";
            LootTableName = "";
            // Fresh effects default to SummonPosition, but saves older than version 2 load as
            // EmptyTile.
            CastMode = FSimSpell.CastModes.SummonPosition;
            Count = 1;
            PlayerName = "";
            PlayerIsSource = false;
            CheckPopCap = true;
            Orthogonal = true;
            Limbo = false;
            InheritStats = false;
            ZeroActionPoints = false;

            // No spawn effect when destroying
            mFireExecuteFX = false;
        }
        public override bool LoadXml(XmlElement root)
        {
            if (!base.LoadXml(root))
                return false;

            UnitTypeName = root.GetAttrib("UnitType", UnitTypeName);
            if (string.IsNullOrEmpty(UnitTypeName))
            {
                FSim.Error("No unit type specified for effect: " + Name);
                return false;
            }

            LootTableName = root.GetAttrib("LootTable", LootTableName);
            Count = root.GetAttrib("Count", Count);

            string castMode = root.GetAttrib("CastMode", CastMode.ToString());
            FSimSpell.CastModes mode = CastMode;
            if (!FEnum.TryParse(castMode, ref mode))
            {
                FSim.Error("FSimTargetReq::LoadXml: Error, invalid cast mode '" + castMode + "'.");
                return false;
            }
            CastMode = mode;

            PlayerName = root.GetAttrib("Player", PlayerName);
            PlayerIsSource = root.GetAttrib("PlayerIsSource", PlayerIsSource);
            CheckPopCap = root.GetAttrib("CheckPopCap", CheckPopCap);
            Orthogonal = root.GetAttrib("Orthogonal", Orthogonal);
            Limbo = root.GetAttrib("Limbo", Limbo);
            InheritStats = root.GetAttrib("InheritStats", InheritStats);
            ZeroActionPoints = root.GetAttrib("ZeroActionPoints", ZeroActionPoints);

            return true;
        }
        protected override void DeepCopyData(FSimEffect effect)
        {
            base.DeepCopyData(effect);

            FSimEffectDestroyAndSummon target = (FSimEffectDestroyAndSummon)effect;
            target.UnitTypeName = UnitTypeName;
            target.LootTableName = LootTableName;
            target.CastMode = CastMode;
            target.Count = Count;
            target.PlayerName = PlayerName;
            target.PlayerIsSource = PlayerIsSource;
            target.CheckPopCap = CheckPopCap;
            target.Orthogonal = Orthogonal;
            target.Limbo = Limbo;
            target.InheritStats = InheritStats;
            target.ZeroActionPoints = ZeroActionPoints;
        }

        public override void SaveInternal(FSavegameWriter writer)
        {
            base.SaveInternal(writer);

            writer.Write(UnitTypeName);
            writer.Write(LootTableName);
            writer.WriteEnum<FSimSpell.CastModes>(CastMode);
            writer.Write(Count);
            writer.Write(PlayerName);
            writer.Write(PlayerIsSource);
            writer.Write(CheckPopCap);
            writer.Write(Orthogonal);
            writer.Write(Limbo);
            writer.Write(InheritStats);
            writer.Write(ZeroActionPoints);
        }
        /// <summary>
        /// Field order must match SaveInternal exactly. Missing fields take fallback values per
        /// version, and some of those differ from Init: Orthogonal falls back to false here but
        /// defaults to true in Init.
        /// </summary>
        public override void LoadInternal(FSavegameReader reader)
        {
            base.LoadInternal(reader);

            int version = reader.GetVersion(typeof(FSimEffectDestroyAndSummon));
            UnitTypeName = reader.ReadString();
            if (version >= 2)
            {
                LootTableName = reader.ReadString();
                CastMode = reader.ReadEnum<FSimSpell.CastModes>(FSimSpell.CastModes.None);
            }
            else
            {
                LootTableName = "";
                CastMode = FSimSpell.CastModes.EmptyTile;
            }
            Count = reader.ReadInt();
            PlayerName = reader.ReadString();
            if (version >= 3)
                PlayerIsSource = reader.ReadBool();
            else
                PlayerIsSource = false;
            // Saves before version 2 stored a tile list at this position. It is read and discarded
            // so the following fields stay aligned.
            if (version < 2)
                reader.ReadFPoint2List(false);
            if (version >= 1)
                CheckPopCap = reader.ReadBool();
            else
                CheckPopCap = true;

            if (version >= 2)
                Orthogonal = reader.ReadBool();
            else
                Orthogonal = false;

            if (version >= 4)
                Limbo = reader.ReadBool();
            else
                Limbo = false;

            if (version >= 5)
                InheritStats = reader.ReadBool();
            else
                InheritStats = false;
            if (version >= 6)
                ZeroActionPoints = reader.ReadBool();
            else
                ZeroActionPoints = false;
        }

        /// <summary>
        /// With CheckPopCap off, the summons do not count against the population cap.
        /// </summary>
        public override int GetPopCount()
        {
            if (CheckPopCap == false)
                return 0;

            FSimProtoUnit proto = FSimProtoUnitManager.GetProtoUnit(UnitTypeName);
            if (proto == null)
                return 0;

            return proto.PopCount;
        }

        public override string GetSummonProtoUnit()
        {
            return UnitTypeName;
        }

        public override bool ApplyUnit(FSimUnit unit, FSimEffectInstance sei, FSimTargetData parms)
        {
            // Put this unit in Limbo, if configured.
            int LimboUnitID = -1;
            // A unit sent to limbo is not destroyed. Its ID is later handed to the first summon so
            // the unit can be restored.
            if (Limbo == true && unit.SimWorld.PutUnitInLimbo(unit) == true)
                LimboUnitID = unit.ID;

            // Cache unit stats before destroying
            int unitHealth = 0;
            int unitHitpoints = 0;
            int unitDamage = 0;
            // Stats are captured before destruction because the unit's values are no longer
            // meaningful afterwards. The null check comes too late, since unit was already used
            // above.
            if (unit != null)
            {
                unitHealth = unit.MaximumHitpoints.Value;
                unitHitpoints = unit.Hitpoints;
                unitDamage = unit.BaseDamage.Value;
            }

            // Do base destroy - if we are not putting this in limbo.
            if (LimboUnitID < 0)
                if (!base.ApplyUnit(unit, sei, parms))
                    return false;

            // Find the summoning player
            FSimPlayer sp = unit.SimWorld.GetPlayer(PlayerName);

            // If not found, we must use either of the event unit owners, or the owner of this unit
            if (sp == null)
            {
                if (PlayerIsSource == true)
                {
                    // The source ID is tried first and the secondary source second. The unit's own
                    // owner is the final fallback.
                    if (parms.SourceID.IDType == FSimID.IDTypes.Player)
                        sp = unit.SimWorld.GetPlayer(parms.SourceID.ID);
                    else if (parms.SecondarySourceID.IDType == FSimID.IDTypes.Player)
                        sp = unit.SimWorld.GetPlayer(parms.SecondarySourceID.ID);
                }
                if (sp == null)
                    sp = unit.Player;
            }

            // Find destination tile (if any), this lets us simulate "smash a spawner at the target tile".
            FPoint2 destinationTile = parms.GetTargetAsTile(0, unit.SimWorld);
            if (destinationTile == FPoint2.invalid)
            {
                FSimUnit targetUnit = parms.GetTargetAsUnit(0, unit.SimWorld);
                if (targetUnit != null)
                    destinationTile = targetUnit.Position;
            }

            // Summon specified unit type
            int newSimSteps = 0;
            try
            {
                // A Count of zero or less summons nothing but still returns true.
                for (int i = 0; i < Count; i++)
                {
                    // Choose random location
                    FPoint2 nextPosition = FSimEffectSummonUnit.FindCastModeTile(unit.Position, destinationTile, sp, CastMode, Orthogonal);
                    // Returning true even after a partial failure means some summons may already
                    // exist. The finally block still pops the sub-steps.
                    if (nextPosition == FPoint2.invalid)
                        return true; // Total failure to find, abandon because we cannot complete all of the summons

                    // Add some more sim time for these summons (this gets unnecessary with more agents summoning...)
                    sp.SimWorld.SubStepManager.Push(0f);
                    ++newSimSteps;

                    // Get unit type name, either its class name or randomly from loot table
                    string newUnitTypeName = FSimEffectSummonUnit.GetNewUnitTypeName(sp.SimWorld, LootTableName, UnitTypeName, parms);

                    // Summon the unit
                    FSimUnit newSimUnit = sp.SummonUnit(newUnitTypeName, nextPosition, FSimSpell.CastModes.EmptyTile, parms.SourceID, parms.SecondarySourceID, CheckPopCap);
                    if (newSimUnit == null)
                        return true; // Total failure to summon, don't retry.

                    // Put it in limbo so we can replace it later
                    if (LimboUnitID >= 0)
                    {
                        // Only the first summon takes the limbo link. Because of the else-if, that
                        // summon also skips InheritStats.
                        newSimUnit.DeathLimboUnitID = LimboUnitID;
                        LimboUnitID = -1; // Only do this once, in case of some kind of silly count > 1
                    }
                    // If desired, copy over stat stuff to new unit
                    else if (InheritStats == true)
                    {
                        // Copy health, damage.
                        newSimUnit.MaximumHitpoints.AddAdd(sp.SimWorld, newSimUnit.SimID, unitHealth, -1, null, false, "");
                        // Hit points are added on top of the new unit's own. For example, 5 plus
                        // an inherited 3 gives 8.
                        newSimUnit.SetHitpoints(newSimUnit.Hitpoints + unitHitpoints, newSimUnit.SimID, FSimID.Invalid, true);
                        newSimUnit.BaseDamage.AddAdd(sp.SimWorld, newSimUnit.SimID, unitDamage, -1, null, true, "");
                    }

                    // Zero AP
                    if (ZeroActionPoints == true)
                        newSimUnit.SetActionPoints(0, true, FSimID.Invalid, "");
                }
            }
            finally
            {
                // Cleanup sim time we added
                for (int i = 0; i < newSimSteps; ++i)
                    sp.SimWorld.SubStepManager.Pop();
            }

            return true;
        }
        public override bool CanApply(FPoint2 simTile, FSimPlayer simPlayer, FSimTargetData parms)
        {
            // Check for being unspawnable here
            FSimProtoUnit spawnee = FSimProtoUnitManager.GetProtoUnit(UnitTypeName);
            if (spawnee == null)
                return false;

            // The proto is checked first, so an unknown UnitTypeName fails before any base checks
            // run.
            if (!base.CanApply(simTile, simPlayer, parms))
                return false;

            // Ensure it's empty!  Do not check buildable, since this may be a spawner that is ON a buildable node
            if (!simPlayer.SimWorld.Map.GetPassable(simTile, spawnee.TerrainLayer))
                return false;

            return true;
        }

        /// <summary>
        /// Stats are read before the base destroy removes the unit from the AI world.
        /// </summary>
        public override bool AIApplyUnit(FSimAIUnit unit, FSimAIWorld world, FSimTargetData parms)
        {
            // Cache unit stats before destroying
            FPoint2 position = unit.Position;
            int unitHealth = unit.MaxHealth;
            int unitHitpoints = unit.Health;
            int unitDamage = unit.Attack;
            // Do base destroy
            if (!base.AIApplyUnit(unit, world, parms))
                return false;
            // Only summon in target tile mode
            if (CastMode != FSimSpell.CastModes.TargetTile)
                return false;
            // We can only summon an a specific player
            FSimPlayer sp = world.World.GetPlayer(PlayerName);
            if (sp == null)
            {
                if (parms.SourceID.IDType != FSimID.IDTypes.Player)
                    return false;
                // If the source player is not found, sp may be null when passed to SummonUnit.
                sp = world.World.GetPlayer(parms.SourceID.ID);

            }
            // Summon specified unit type
            FSimProtoUnit spawnee = FSimProtoUnitManager.GetProtoUnit(UnitTypeName);
            if (spawnee == null)
                return false;
            FSimAIUnit newUnit = world.SummonUnit(spawnee, position, sp);
            if (InheritStats == true)
            {
                // Add to stats
                newUnit.MaxHealth += unitHealth;
                newUnit.Health += unitHitpoints;
                newUnit.Attack += unitDamage;
                // AttackNextTurn is raised too, so the inherited damage also shows in next-turn
                // predictions.
                newUnit.AttackNextTurn += unitDamage;
            }
            // Zero AP
            if (ZeroActionPoints == true)
                newUnit.AP = 0;

            return true;
        }
        public override bool AIPredictable()
        {
            // Cannot predict when not in tile mode, since we do not know how spawners are used
            if (CastMode != FSimSpell.CastModes.TargetTile)
                return false;
            // Cannot predict when we use random units for some reason
            if (string.IsNullOrEmpty(LootTableName) == false)
                return false;

            // Cannot predict if summoned unit has a summon spell that is not predictable
            FSimProtoUnit spawnee = FSimProtoUnitManager.GetProtoUnit(UnitTypeName);
            if (spawnee == null)
                return false;
            // A summoned unit's own summon spell would fire in the simulation, so its
            // predictability is required as well.
            if (spawnee.SummonSpell != null)
            {
                FSimAISpell summonSpell = new FSimAISpell(spawnee.SummonSpell);
                if (!summonSpell.IsPredictable())
                    return false;
            }

            // Everything else is cool
            return true;
        }
    }
}
