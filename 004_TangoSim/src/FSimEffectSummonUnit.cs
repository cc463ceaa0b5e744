/*
 * Describes a spell effect that creates a unit, loaded from XML, copied, saved and applied both in
 * the live simulation and in the AI's world. Each apply method first settles the owning player,
 * then a tile (through FindCastModeTile, AIFindCastModeTile, or a random free entry of the
 * configured tile list for world casts), then the unit type through GetNewUnitTypeName, and
 * finally asks the player or AI world to summon it. A successful summon records the new unit's ID
 * in the target data under the effect's name. GetPopCount, CanApply and AIPredictable let callers
 * test the effect before applying it.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using BXPCoreUtil;

namespace TangoSim
{
    /// <summary>
    /// LoadInternal compares a save's stored version against this number, and reads each field
    /// added after version 0 only when the stored version is at least the one that introduced it.
    /// </summary>
    [SaveVersion(7)]
    public class FSimEffectSummonUnit : FSimEffect
    {
        #region Properties

        /// <summary>
        /// The name of the type of unit created by this effect.
        /// </summary>
        public string UnitTypeName { get; protected set; }

        /// <summary>
        /// The name of a loot table used to determine which unit to summon. If present, overrides UnitTypeName.
        /// </summary>
        public string LootTableName { get; protected set; }

        /// <summary>
        /// Specifies how this spell should summon a unit.
        /// </summary>
        public FSimSpell.CastModes CastMode { get; protected set; }

        /// <summary>
        /// Specifies which player should get the summon.
        /// If empty, the summon goes to the source player of the spell.
        /// </summary>
        public string PlayerName { get; protected set; }

        /// <summary>
        /// If player name is null, should we use the spell's source player (true) or the spell's target player (false)?
        /// </summary>
        public bool PlayerIsSource { get; protected set; }

        /// <summary>
        /// Whether or not to perform a pop check when summoning a unit.
        /// If true, the target pop cap will prevent the summon from succeeding.
        /// </summary>
        public bool CheckPopCap { get; protected set; }

        /// <summary>
        /// Whether or not the allow the target tile of the summon to be the same as the spell's. (Mainly relevant for the Neighbor cast modes.)
        /// </summary>
        public bool Orthogonal { get; protected set; }

        /// <summary>
        /// If true, then clear the basic layer of the target tile before summoning.
        /// </summary>
        public bool ClearTile { get; protected set; }

        /// <summary>
        /// What attack animation should the summon do?
        /// </summary>
        public string SummonAnimation { get; protected set; }
        #endregion

        /// <summary>
        /// Builds a one-line debug description that lists every setting and the tile count,
        /// followed by the base effect's text.
        /// </summary>
        public override string ToString()
        {
            return "SummonUnit: UnitType='" + UnitTypeName + "', LootTable='" + LootTableName + "', CastMode=" + CastMode + ", PlayerName=" + PlayerName + ", " + mTiles.Count + " Tiles, CheckPopCap=" + CheckPopCap + ", Orthogonal=" + Orthogonal + ", ClearTile=" + ClearTile + ", PlayerIsSource=" + PlayerIsSource + ", SummonAnimation=" + SummonAnimation + ", " + base.ToString();
        }

        /// <summary>
        /// Resets every setting to its default. LoadXml passes the current values as fallbacks, so
        /// an attribute left out of the XML keeps the value set here, such as CastMode
        /// SummonPosition and CheckPopCap true.
        /// </summary>
        public override void Init()
        {
            base.Init();
            UnitTypeName = "";
            LootTableName = "";
            CastMode = FSimSpell.CastModes.SummonPosition;
            PlayerName = "";
            PlayerIsSource = false;
            // Clearing matters because LoadXml and DeepCopyData append to this list rather than
            // replace it.
            mTiles.Clear();
            CheckPopCap = true;
            Orthogonal = true;
            ClearTile = false;
            SummonAnimation = "";
        }

        public override bool LoadXml(XmlElement root)
        {
            // Stops at once if the base class rejects the element, leaving the remaining settings
            // at their Init values.
            if (!base.LoadXml(root))
                return false;

            // Fill in the unit type name
            UnitTypeName = root.GetAttrib("UnitType", UnitTypeName);
            // A UnitType is required even when a LootTable is also given. GetPopCount, CanApply
            // and the AI paths look up the prototype by UnitTypeName alone.
            if (string.IsNullOrEmpty(UnitTypeName))
            {
                FSim.Error("No unit type specified for effect: " + Name);
                return false;
            }

            // Optional. When it is non-empty, GetNewUnitTypeName rolls this table for the live
            // summons, and the result replaces UnitTypeName.
            LootTableName = root.GetAttrib("LootTable", LootTableName);

            // Fill in the cast mode
            string castModeStr = root.GetAttrib("CastMode", CastMode.ToString());
            // The current CastMode seeds the parse target, so a missing attribute goes through
            // ToString and TryParse back to the same value.
            FSimSpell.CastModes result = CastMode;
            // A string that names no CastModes member fails the whole load.
            if (!FEnum.TryParse(castModeStr, ref result))
            {
                FSim.Error("FSimTargetReq::LoadXml: Error, invalid cast mode '" + castModeStr + "'.");
                return false;
            }
            CastMode = result;
            
            // Player name
            PlayerName = root.GetAttrib("Player", PlayerName);
            // Only consulted by ApplyUnit and AIApplyUnit, and only when Player names no existing
            // player.
            PlayerIsSource = root.GetAttrib("PlayerIsSource", PlayerIsSource);

            // Check for pop cap
            CheckPopCap = root.GetAttrib("CheckPopCap", CheckPopCap);

            // Orthogonal
            Orthogonal = root.GetAttrib("Orthogonal", Orthogonal);

            // Clear tile
            ClearTile = root.GetAttrib("ClearTile", ClearTile);

            // Summon animation
            SummonAnimation = root.GetAttrib("SummonAnimation", SummonAnimation);

            // Grab all sub-tiles
            foreach (XmlNode xn in root.ChildNodes)
            {
                // Text, comments and other non-element children are skipped.
                if (xn.NodeType == XmlNodeType.Element)
                {
                    XmlElement xe = xn as XmlElement;
                    if (xe.Name == "Tile")
                    {
                        // Only child elements named Tile contribute. One whose Position stays
                        // FPoint2.invalid, for example because the attribute is absent, is dropped
                        // without an error.
                        FPoint2 pos = FPoint2.invalid;
                        pos = xe.GetAttrib("Position", pos);
                        if (pos != FPoint2.invalid)
                            mTiles.Add(pos);
                    }
                }
            }

            return true;
        }

        #region Copy & Serialization
        /// <summary>
        /// Copies every setting into an effect that must be of this same type; the cast throws for
        /// any other type.
        /// </summary>
        protected override void DeepCopyData(FSimEffect effect)
        {
            base.DeepCopyData(effect);
            FSimEffectSummonUnit e = (FSimEffectSummonUnit)effect;
            e.UnitTypeName = UnitTypeName;
            e.LootTableName = LootTableName;
            e.CastMode = CastMode;
            e.PlayerName = PlayerName;
            e.PlayerIsSource = PlayerIsSource;
            // Tiles are appended one at a time into the copy's own list, so the two effects never
            // share a list object. The copy is expected to start with no tiles.
            for (int i = 0; i < mTiles.Count; ++i)
                e.mTiles.Add(mTiles[i]);
            e.CheckPopCap = CheckPopCap;
            e.Orthogonal = Orthogonal;
            e.ClearTile = ClearTile;
            e.SummonAnimation = SummonAnimation;
        }

        /// <summary>
        /// Field order here must match LoadInternal exactly, since the reader consumes values by
        /// position.
        /// </summary>
        public override void SaveInternal(FSavegameWriter writer)
        {
            base.SaveInternal(writer);
            writer.Write(UnitTypeName);
            writer.Write(LootTableName);
            writer.WriteEnum(CastMode);
            writer.Write(PlayerName);
            writer.Write(PlayerIsSource);
            writer.Write(mTiles);
            writer.Write(CheckPopCap);
            writer.Write(Orthogonal);
            writer.Write(ClearTile);
            writer.Write(SummonAnimation);
        }

        /// <summary>
        /// Reads fields in the order SaveInternal writes them, and skips any field that a save of
        /// an older version lacks.
        /// </summary>
        public override void LoadInternal(FSavegameReader reader)
        {
            base.LoadInternal(reader);

            // For example, a save made at version 3 holds UnitType, LootTable, CastMode, Player,
            // tiles, CheckPopCap and Orthogonal. ClearTile, PlayerIsSource and SummonAnimation
            // then fall back to false, false and an empty string.
            int version = reader.GetVersion(typeof(FSimEffectSummonUnit));

            UnitTypeName = reader.ReadString();

            if (version >= 2)
            {
                LootTableName = reader.ReadString();
            }
            else
            {
                LootTableName = "";
            }

            // If this yields CastModes.None, FindCastModeTile handles it through its default
            // branch like SummonPosition, while AIFindCastModeTile returns FPoint2.invalid.
            CastMode = reader.ReadEnum<FSimSpell.CastModes>(FSimSpell.CastModes.None);
            PlayerName = reader.ReadString();

            if (version >= 6)
            {
                PlayerIsSource = reader.ReadBool();
            }
            else
            {
                PlayerIsSource = false;
            }

            // Replaces the list wholesale rather than appending to it, unlike LoadXml and
            // DeepCopyData.
            mTiles = reader.ReadFPoint2List(false);

            if (version >= 1)
            {
                CheckPopCap = reader.ReadBool();
            }
            else
            {
                CheckPopCap = true;
            }

            if (version >= 3)
            {
                Orthogonal = reader.ReadBool();
            }
            else
            {
                Orthogonal = true;
            }

            if (version >= 4)
            {
                ClearTile = reader.ReadBool();
            }
            else
            {
                ClearTile = false;
            }

            if (version >= 7)
            {
                SummonAnimation = reader.ReadString();
            }
            else
            {
                SummonAnimation = "";
            }
        }
        #endregion

        /// <summary>
        /// Returns the population the summon would add: zero when pop checks are off or the
        /// prototype is unknown, otherwise its PopCount. It always looks at UnitTypeName, even when
        /// a loot table may pick another type.
        /// </summary>
        public override int GetPopCount()
        {
            if (!CheckPopCap)
            {
                return 0;
            }

            FSimProtoUnit protoUnit = FSimProtoUnitManager.GetProtoUnit(UnitTypeName);
            if (protoUnit == null)
            {
                return 0;
            }

            return protoUnit.PopCount;
        }

        /// <summary>
        /// Reports UnitTypeName as configured, not the type a loot table might roll.
        /// </summary>
        public override string GetSummonProtoUnit()
        {
            return UnitTypeName;
        }

        /// <summary>
        /// Find the target tile for a particular kind of cast mode.
        /// </summary>
        /// <param name="position">Position of the spell source.</param>
        /// <param name="targetTile">Target tile, if any.</param>
        /// <param name="simPlayer">Player designation of the spell source.</param>
        /// <param name="castMode">How should we cast the spell?</param>
        /// <param name="orthogonal">Whether or not to allow the primary position to be a valid tile.</param>
        /// <returns></returns>
        public static FPoint2 FindCastModeTile(FPoint2 position, FPoint2 targetTile, FSimPlayer simPlayer, FSimSpell.CastModes castMode, bool orthogonal)
        {
            // Picks a tile according to castMode and returns FPoint2.invalid when none fits.
            // TargetTile uses targetTile and checks nothing else; every other mode works around
            // position and accepts only tiles the world map reports passable. For the neighbour
            // modes, orthogonal true limits the search to the four side tiles, while false also
            // admits the diagonals.
            FPoint2 simTile = FPoint2.invalid;

            switch (castMode)
            {
                case FSimSpell.CastModes.TargetTile:
                    {
                        // An invalid target tile drops out of the switch, and the method returns
                        // FPoint2.invalid.
                        if (targetTile != FPoint2.invalid)
                            return targetTile;
                    }
                    break;

                case FSimSpell.CastModes.NeighborTileEnemy:
                case FSimSpell.CastModes.NeighborTileAlly:
                    {
                        // We prioritize faced direction first, then cw, then ccw, then opposite
                        FPoint2 tmpPos = position;
                        // Enemy mode steps along x toward the enemy's side and Ally mode steps
                        // away from it. A positive x in the facing vector gives dir +1 for Enemy
                        // and -1 for Ally; anything else, zero included, gives -1 for Enemy and +1
                        // for Ally.
                        int dir = 1;
                        
                        // Figure out which direction the opponent is in and go that way
                        if (simPlayer.SimWorld.GetVectorToFaceEnemy(simPlayer.ID).x > 0)
                        {
                            if (castMode == FSimSpell.CastModes.NeighborTileAlly)
                            {
                                dir = -1;
                            }
                            else
                            {
                                dir = 1;
                            }
                        }
                        else
                        {
                            if (castMode == FSimSpell.CastModes.NeighborTileAlly)
                            {
                                dir = 1;
                            }
                            else
                            {
                                dir = -1;
                            }
                        }

                        // Go this way
                        tmpPos.x = position.x + dir;
                        // Search order from position (3,5) with dir 1: (4,5); then (4,4) and
                        // (4,6), only when not orthogonal; then (3,4), (3,6) and (2,5); then (2,4)
                        // and (2,6), only when not orthogonal. The first passable tile wins.
                        tmpPos.z = position.z;
                        if (simPlayer.SimWorld.Map.GetPassable(tmpPos))
                            return tmpPos;

                        // Down if not orthogonal
                        if (!orthogonal)
                        {
                            // x still holds position.x + dir here, so these two probes are the
                            // diagonals on the forward side.
                            tmpPos.z = position.z - 1;
                            if (simPlayer.SimWorld.Map.GetPassable(tmpPos))
                                return tmpPos;

                            // Up if not orhogonal
                            tmpPos.z = position.z + 1;
                            if (simPlayer.SimWorld.Map.GetPassable(tmpPos))
                                return tmpPos;
                        }

                        // Down
                        tmpPos.x = position.x;
                        // x is reset to the source column, so these are the two tiles beside the
                        // source in z.
                        tmpPos.z = position.z - 1;
                        if (simPlayer.SimWorld.Map.GetPassable(tmpPos))
                            return tmpPos;

                        // Up
                        tmpPos.z = position.z + 1;
                        if (simPlayer.SimWorld.Map.GetPassable(tmpPos))
                            return tmpPos;

                        // Reverse
                        tmpPos.x = position.x - dir;
                        // z is restored because the previous probe left it at position.z + 1.
                        tmpPos.z = position.z;
                        if (simPlayer.SimWorld.Map.GetPassable(tmpPos))
                            return tmpPos;
                        
                        // Down
                        if (!orthogonal)
                        {
                            // x still holds position.x - dir, so these two probes are the
                            // diagonals on the far side.
                            tmpPos.z = position.z - 1;
                            if (simPlayer.SimWorld.Map.GetPassable(tmpPos))
                                return tmpPos;

                            // Up
                            tmpPos.z = position.z + 1;
                            if (simPlayer.SimWorld.Map.GetPassable(tmpPos))
                                return tmpPos;
                        }

                        return FPoint2.invalid;
                    }
                    break;

                case FSimSpell.CastModes.NeighborTileRandom:
                case FSimSpell.CastModes.TargetTileNeighborTileRandom:
                    {
                        // Collects every passable candidate, then picks one with the world's
                        // random generator.
                        List<FPoint2> validTiles = new List<FPoint2>();
                        FPoint2 tmpPos = position;
                        // Only TargetTileNeighborTileRandom also offers position itself, ahead of
                        // the neighbours.
                        if (castMode == FSimSpell.CastModes.TargetTileNeighborTileRandom)
                        {
                            if (simPlayer.SimWorld.Map.GetPassable(tmpPos))
                            {
                                validTiles.Add(tmpPos);
                            }
                        }

                        // Left
                        tmpPos.x = position.x - 1;
                        // Candidate order is left, right, z-1 and z+1, then, when orthogonal is
                        // false, (x-1,z-1), (x+1,z-1), (x+1,z+1) and (x-1,z+1). This order decides
                        // which tile each random index maps to.
                        if (simPlayer.SimWorld.Map.GetPassable(tmpPos))
                        {
                            validTiles.Add(tmpPos);
                        }
                        // Right
                        tmpPos.x = position.x + 1;
                        if (simPlayer.SimWorld.Map.GetPassable(tmpPos))
                        {
                            validTiles.Add(tmpPos);
                        }
                        // North
                        tmpPos.x = position.x;
                        tmpPos.z = position.z - 1;
                        if (simPlayer.SimWorld.Map.GetPassable(tmpPos))
                        {
                            validTiles.Add(tmpPos);
                        }
                        // South
                        tmpPos.z = position.z + 1;
                        if (simPlayer.SimWorld.Map.GetPassable(tmpPos))
                        {
                            validTiles.Add(tmpPos);
                        }

                        // Each diagonal probe reuses the coordinate left by the previous one, so
                        // only one axis changes per step.
                        if (!orthogonal)
                        {
                            // Northwest
                            tmpPos.x = position.x - 1;
                            tmpPos.z = position.z - 1;
                            if (simPlayer.SimWorld.Map.GetPassable(tmpPos))
                            {
                                validTiles.Add(tmpPos);
                            }
                            // Northeast
                            tmpPos.x = position.x + 1;
                            if (simPlayer.SimWorld.Map.GetPassable(tmpPos))
                            {
                                validTiles.Add(tmpPos);
                            }
                            // Southeast
                            tmpPos.z = position.z + 1;
                            if (simPlayer.SimWorld.Map.GetPassable(tmpPos))
                            {
                                validTiles.Add(tmpPos);
                            }
                            // Southwest
                            tmpPos.x = position.x - 1;
                            if (simPlayer.SimWorld.Map.GetPassable(tmpPos))
                            {
                                validTiles.Add(tmpPos);
                            }
                        }

                        // Choose a random tile
                        if (validTiles.Count <= 0)
                            return FPoint2.invalid;

                        // The index is below validTiles.Count; with three passable tiles, for
                        // example, it is 0, 1 or 2.
                        int index = simPlayer.SimWorld.Random.RangeIntExclusive(0, validTiles.Count);
                        return validTiles[index];
                    }
                    break;

                case FSimSpell.CastModes.SummonPosition:
                default:
                    // SummonPosition, and any mode without a case of its own, uses position itself
                    // when it is passable.
                    if (simPlayer.SimWorld.Map.GetPassable(position))
                        return position;
                    break;
            }

            return FPoint2.invalid;
        }

        /// <summary>
        /// Find the target tile for a particular kind of cast mode.
        /// </summary>
        /// <param name="position">Position of the spell source.</param>
        /// <param name="player">Player designation of the spell source.</param>
        /// <param name="world">AI world to search in.</param>
        /// <param name="castMode">How should we cast the spell?</param>
        /// <param name="orthogonal">Whether or not to allow the primary position to be a valid tile.</param>
        /// <returns></returns>
        public static FPoint2 AIFindCastModeTile(FPoint2 position, FSimPlayer player, FSimAIWorld world, FSimSpell.CastModes castMode, bool orthogonal)
        {
            // AI counterpart of FindCastModeTile that searches an FSimAIMap for the AI world
            // instead of the live map. TargetTile returns position without any passability check,
            // and the two neighbour modes follow the same probe order as FindCastModeTile. The
            // random modes and every other mode yield FPoint2.invalid.
            switch (castMode)
            {
                case FSimSpell.CastModes.TargetTile:
                    return position;

                case FSimSpell.CastModes.NeighborTileEnemy:
                case FSimSpell.CastModes.NeighborTileAlly:
                    {
                        // We prioritize faced direction first, then cw, then ccw, then opposite
                        FPoint2 tmpPos = position;
                        // A new FSimAIMap is built on each call for the given AI world.
                        FSimAIMap map = new FSimAIMap(world);
                        // dir follows the same rule as in FindCastModeTile, but the facing vector
                        // comes from the live world behind the AI world.
                        int dir = 1;

                        // Figure out which direction the opponent is in and go that way
                        if (world.World.GetVectorToFaceEnemy(player.ID).x > 0)
                        {
                            if (castMode == FSimSpell.CastModes.NeighborTileAlly)
                            {
                                dir = -1;
                            }
                            else
                            {
                                dir = 1;
                            }
                        }
                        else
                        {
                            if (castMode == FSimSpell.CastModes.NeighborTileAlly)
                            {
                                dir = 1;
                            }
                            else
                            {
                                dir = -1;
                            }
                        }

                        // Forward
                        tmpPos.x = position.x + dir;
                        // Probes run in the same order as in FindCastModeTile: forward, the
                        // forward diagonals when not orthogonal, the two z neighbours, reverse,
                        // then the reverse diagonals when not orthogonal.
                        tmpPos.z = position.z;
                        if (map.GetPassable(tmpPos))
                            return tmpPos;

                        // Down
                        if (!orthogonal)
                        {
                            tmpPos.z = position.z - 1;
                            if (map.GetPassable(tmpPos))
                                return tmpPos;

                            // Up
                            tmpPos.z = position.z + 1;
                            if (map.GetPassable(tmpPos))
                                return tmpPos;
                        }

                        // Down
                        tmpPos.x = position.x;
                        tmpPos.z = position.z - 1;
                        if (map.GetPassable(tmpPos))
                            return tmpPos;

                        // Up
                        tmpPos.z = position.z + 1;
                        if (map.GetPassable(tmpPos))
                            return tmpPos;

                        // Reverse
                        tmpPos.x = position.x - dir;
                        tmpPos.z = position.z;
                        if (map.GetPassable(tmpPos))
                            return tmpPos;

                        // Down
                        if (!orthogonal)
                        {
                            tmpPos.z = position.z - 1;
                            if (map.GetPassable(tmpPos))
                                return tmpPos;

                            // Up
                            tmpPos.z = position.z + 1;
                            if (map.GetPassable(tmpPos))
                                return tmpPos;
                        }

                        return FPoint2.invalid;
                    }
                    break;

                // These modes draw a random tile in FindCastModeTile, but here they return
                // FPoint2.invalid.
                case FSimSpell.CastModes.TargetTileNeighborTileRandom:
                case FSimSpell.CastModes.NeighborTileRandom:
                default:
                    break;
            }

            return FPoint2.invalid;
        }

        /// <summary>
        /// Based on the loot table name or targeting data, return the unit type to summon, or null.
        /// </summary>
        /// <param name="simWorld">Simworld object.</param>
        /// <param name="lootTableName">What loot table should we roll against?</param>
        /// <param name="unitTypeName">What unit type name do we default to?</param>
        /// <param name="parms">What targeting data do we have, if any?</param>
        /// <returns></returns>
        public static string GetNewUnitTypeName(FSimWorld simWorld, string lootTableName, string unitTypeName, FSimTargetData parms)
        {
            // A non-empty loot table takes precedence over everything else. The table is evaluated
            // with the world's random generator and its first result is the type. A missing table,
            // or one that yields no results, gives an empty string.
            if (!string.IsNullOrEmpty(lootTableName))
            {
                FSimLootTable lootTable = FSim.LootTableManager.GetLootTable(lootTableName);
                if (lootTable == null)
                {
                    FSim.Warning("Could not summon unit: no loot table named {0}", lootTableName);
                    return "";
                }

                List<string> results = new List<string>();
                // results may receive several entries, but only the first is used.
                lootTable.Evaluate(simWorld, results, simWorld.Random);
                if (results.Count <= 0)
                    return "";

                return results[0];
            }

            // Without a loot table, the target data can redirect unitTypeName: if GetResult
            // reports success, the name it outputs is used and the ID it outputs is discarded.
            if (parms != null)
            {
                string simTypeName;
                FSimID simID;
                if (parms.GetResult(simWorld, unitTypeName, FSimID.Invalid, out simTypeName, out simID))
                {
                    return simTypeName;
                }
            }

            // Falls back to the configured name when parms is null or GetResult fails.
            return unitTypeName;
        }

        #region Application
        /// <summary>
        /// Summons at or next to the affected unit, or at the spell's target tile in TargetTile
        /// mode. The owner is the player named by PlayerName; failing that, with PlayerIsSource
        /// set, the player in SourceID or else in SecondarySourceID; failing those, the affected
        /// unit's own player. Returns false when no tile fits or the summon itself fails.
        /// </summary>
        public override bool ApplyUnit(FSimUnit unit, FSimEffectInstance sei, FSimTargetData parms)
        {
            // Perform a spell cast on every summon position
            FSimPlayer player = unit.SimWorld.GetPlayer(PlayerName);
            if (player == null)
            {
                if (PlayerIsSource)
                {
                    if (parms.SourceID.IDType == FSimID.IDTypes.Player)
                    {
                        player = unit.SimWorld.GetPlayer(parms.SourceID.ID);
                    }
                    else if (parms.SecondarySourceID.IDType == FSimID.IDTypes.Player)
                    {
                        player = unit.SimWorld.GetPlayer(parms.SecondarySourceID.ID);
                    }
                }

                if (player == null)
                {
                    player = unit.Player;
                }
            }

            // Target 0 is read first as a tile and, if that is invalid, as a unit whose position
            // is used. If neither exists, targetTile stays invalid, which only matters in
            // TargetTile mode.
            FPoint2 targetTile = parms.GetTargetAsTile(0, unit.SimWorld);
            if (targetTile == FPoint2.invalid)
            {
                FSimUnit targetUnit = parms.GetTargetAsUnit(0, unit.SimWorld);
                if (targetUnit != null)
                {
                    targetTile = targetUnit.Position;
                }
            }

            // unit.Position is the origin for every mode except TargetTile.
            FPoint2 summonLocation = FindCastModeTile(unit.Position, targetTile, player, CastMode, Orthogonal);
            if (summonLocation == FPoint2.invalid)
            {
                return false;
            }
            // Get the unit type
            string newUnitTypeName = GetNewUnitTypeName(unit.SimWorld, LootTableName, UnitTypeName, parms);
            
            // Do the summon here
            FSimUnit summonedUnit = player.SummonUnit(newUnitTypeName, summonLocation, FSimSpell.CastModes.EmptyTile, parms.SourceID, parms.SecondarySourceID,
                                                     CheckPopCap, parms.SourceID, WaitEvent, SummonAnimation);
            // A null unit from SummonUnit counts as failure, and nothing is recorded.
            if (summonedUnit == null)
                return false;

            // Add summon results for reference by other effects
            if (!string.IsNullOrEmpty(Name))
            {
                // With an effect named Raise, later effects can read the new unit under the key
                // Raise.SummonedUnitID. Unnamed effects record nothing.
                parms.AddResult(Name + ".SummonedUnitID", summonedUnit.SimID, summonedUnit.ID.ToString());
            }

            return true;
        }

        /// <summary>
        /// World-level cast with no caster unit. The player must be named by PlayerName, with no
        /// fallback, and the tile is drawn at random from the configured Tile list; CastMode and
        /// Orthogonal play no part in that choice.
        /// </summary>
        public override bool ApplyWorld(FSimWorld simWorld, FSimTargetData parms)
        {
            // Figure out which tiles are valid
            FSimPlayer simPlayer = simWorld.GetPlayer(PlayerName);
            if (simPlayer == null)
            {
                return false;                
            }

            List<FPoint2> summonLocations = new List<FPoint2>();
            
            for(int i = 0; i < mTiles.Count; ++i)
            {
                // A tile counts as free when GetUnitOnTile returns null for it; occupied tiles are
                // dropped before the draw.
                if (simWorld.GetUnitOnTile(mTiles[i], true) == null)
                    summonLocations.Add(mTiles[i]);
            }

            // An empty Tile list, or one that is fully occupied, fails the cast.
            if (summonLocations.Count <= 0)
            {
                return false;
            }

            // The tile index is drawn before GetNewUnitTypeName rolls any loot table. Both use
            // simWorld.Random, so reordering these calls changes which value each one receives.
            int index = simWorld.Random.RangeIntExclusive(0, summonLocations.Count);
            // Get the unit type
            string newUnitTypeName = GetNewUnitTypeName(simWorld, LootTableName, UnitTypeName, parms);
            
            FSimUnit summonedUnit = simPlayer.SummonUnit(newUnitTypeName, summonLocations[index], FSimSpell.CastModes.EmptyTile, parms.SourceID, parms.SecondarySourceID,
                                                     CheckPopCap, parms.SourceID, WaitEvent, SummonAnimation);

            if (summonedUnit == null)
                return false;

            // Add summon results for reference by other effects
            if (!string.IsNullOrEmpty(Name))
            {
                parms.AddResult(Name + ".SummonedUnitID", summonedUnit.SimID, summonedUnit.ID.ToString());
            }

            return true;
        }

        /// <summary>
        /// Tests only whether the prototype named by UnitTypeName exists and whether simTile is
        /// passable on that prototype's terrain layer. The cast mode and any loot table are not
        /// considered.
        /// </summary>
        public override bool CanApply(FPoint2 simTile, FSimPlayer simPlayer, FSimTargetData parms)
        {
            // If there's something on the tile then say so
            FSimProtoUnit protoUnit = FSimProtoUnitManager.GetProtoUnit(UnitTypeName);
            if (protoUnit == null)
            {
                return false;
            }
            if (!simPlayer.SimWorld.Map.GetPassable(simTile, protoUnit.TerrainLayer))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Works like ApplyUnit, but the origin is simTile and the owner is always sourceSimPlayer;
        /// PlayerName and PlayerIsSource are not consulted. A null player or null parms returns
        /// false without summoning.
        /// </summary>
        public override bool ApplyTile(FPoint2 simTile, FSimPlayer sourceSimPlayer, FSimTargetData parms)
        {
            // Perform a summon at the given position
            if ((sourceSimPlayer != null) && (parms != null))
            {
                FPoint2 targetTile = parms.GetTargetAsTile(0, sourceSimPlayer.SimWorld);
                if (targetTile == FPoint2.invalid)
                {
                    FSimUnit targetUnit = parms.GetTargetAsUnit(0, sourceSimPlayer.SimWorld);
                    if (targetUnit != null)
                    {
                        targetTile = targetUnit.Position;
                    }
                }
                FPoint2 summonLocation = FindCastModeTile(simTile, targetTile, sourceSimPlayer, CastMode, Orthogonal);
                if (summonLocation == FPoint2.invalid)
                {
                    return false;
                }
                // Get the unit type
                string newUnitTypeName = GetNewUnitTypeName(sourceSimPlayer.SimWorld, LootTableName, UnitTypeName, parms);

                // Do the summon here
                FSimUnit summonedUnit = sourceSimPlayer.SummonUnit(newUnitTypeName, summonLocation, CastMode, parms.SourceID, parms.SecondarySourceID,
                                                         CheckPopCap, parms.SourceID, WaitEvent, SummonAnimation);
                if (summonedUnit == null)
                    return false;

                // Add summon results for reference by other effects
                if (!string.IsNullOrEmpty(Name))
                {
                    parms.AddResult(Name + ".SummonedUnitID", summonedUnit.SimID, summonedUnit.ID.ToString());
                }

                return true;
            }

            return false;
        }

        // AI Secondary
        public override bool AIApplyUnit(FSimAIUnit unit, FSimAIWorld world, FSimTargetData parms)
        {
            // Perform a spell cast on every summon position
            FSimPlayer player = world.World.GetPlayer(PlayerName);
            // Owner resolution matches ApplyUnit, with the AI unit's player as the last fallback.
            if (player == null)
            {
                if (PlayerIsSource)
                {
                    if (parms.SourceID.IDType == FSimID.IDTypes.Player)
                    {
                        player = world.World.GetPlayer(parms.SourceID.ID);
                    }
                    else if (parms.SecondarySourceID.IDType == FSimID.IDTypes.Player)
                    {
                        player = world.World.GetPlayer(parms.SecondarySourceID.ID);
                    }
                }

                if (player == null)
                {
                    player = unit.Player;
                }
            }

            // The AI path summons the prototype of UnitTypeName directly; loot tables and
            // target-data redirection are not applied.
            FSimProtoUnit protoUnit = FSimProtoUnitManager.GetProtoUnit(UnitTypeName);
            if (protoUnit == null)
            {
                return false;
            }

            // In TargetTile mode this returns unit.Position unchanged, and the random modes always
            // fail here.
            FPoint2 summonLocation = AIFindCastModeTile(unit.Position, player, world, CastMode, Orthogonal);
            if(summonLocation == FPoint2.invalid)
            {
                return false;
            }

            FSimAIUnit summonedUnit = world.SummonUnit(protoUnit, summonLocation, player);
            
            // Add summon results for reference by other effects
            if (!string.IsNullOrEmpty(Name))
            {
                // The key matches the one the live paths use, but the stored text is SimID.ID
                // rather than the unit's own ID.
                parms.AddResult(Name + ".SummonedUnitID", summonedUnit.SimID, summonedUnit.SimID.ID.ToString());
            }

            return true;
        }

        /// <summary>
        /// Summons directly on tile in the AI world, with no cast-mode search. It needs parms, and
        /// it finds the owner from SourceID: a player ID is used as is, and a unit or card gives
        /// its owning player. Any other source type, or a unit or card the AI world does not have,
        /// leaves -1 and fails.
        /// </summary>
        public override bool AIApplyTile(FPoint2 tile, FSimAIWorld world, FSimTargetData parms)
        {
            if (parms == null)
            {
                return false;
            }

            // -1 marks that no owner has been found.
            int playerID = -1;
            if (parms.SourceID.IDType == FSimID.IDTypes.Player)
            {
                playerID = parms.SourceID.ID;
            }
            else if (parms.SourceID.IDType == FSimID.IDTypes.Unit)
            {
                FSimAIUnit sourceUnit = world.GetUnit(parms.SourceID.ID);
                if (sourceUnit != null)
                {
                    playerID = sourceUnit.Player.ID;
                }
            }
            else if (parms.SourceID.IDType == FSimID.IDTypes.Card)
            {
                FSimAICard sourceCard = world.GetCard(parms.SourceID.ID);
                if (sourceCard != null)
                {
                    playerID = sourceCard.Player.ID;
                }
            }


            if (playerID == -1)
            {
                return false;
            }

            FSimProtoUnit protoUnit = FSimProtoUnitManager.GetProtoUnit(UnitTypeName);
            if (protoUnit == null)
            {
                return false;
            }
            // Checks terrain only, on the prototype's layer; units on the tile are checked next.
            if (!world.World.Map.GetTerrainPassable(tile, protoUnit.TerrainLayer))
            {
                return false;
            }

            // Only the first unit on the tile is examined. The tile is blocked if that unit is
            // neither KO nor Dead, so a tile whose first unit is knocked out or dead still accepts
            // the summon.
            List<FSimAIUnit> otherUnits = world.GetUnitsOnTile(tile);
            if (otherUnits != null)
            {
                if (otherUnits.Count > 0)
                {
                    if (!otherUnits[0].KO && !otherUnits[0].Dead)
                    {
                        return false;
                    }
                }
            }

            // The ID is resolved in the live world behind the AI world, and an unknown ID fails.
            FSimPlayer player = world.World.GetPlayer(playerID);
            if (player == null)
            {
                return false;
            }

            FSimAIUnit summonedUnit = world.SummonUnit(protoUnit, tile, player);

            // Add summon results for reference by other effects
            if (!string.IsNullOrEmpty(Name))
            {
                parms.AddResult(Name + ".SummonedUnitID", summonedUnit.SimID, summonedUnit.SimID.ID.ToString());
            }

            return true;
        }

        /// <summary>
        /// Reports whether the AI can simulate this effect without randomness. A loot table, an
        /// unknown prototype, a random cast mode, or a prototype whose own summon spell is
        /// unpredictable all make it false.
        /// </summary>
        public override bool AIPredictable()
        {
            if(!string.IsNullOrEmpty(LootTableName))
            {
                return false;
            }
            FSimProtoUnit protoUnit = FSimProtoUnitManager.GetProtoUnit(UnitTypeName);
            if (protoUnit == null)
            {
                return false;
            }
            if(protoUnit.SummonSpell != null)
            {
                // We need to be able to predict the other summon
                FSimAISpell aiSpell = new FSimAISpell(protoUnit.SummonSpell);
                // The prototype's summon spell is wrapped in an FSimAISpell and checked in turn,
                // so the result also covers what the summoned unit's own spell does.
                if (!aiSpell.IsPredictable())
                {
                    return false;
                }
            }
            if(CastMode == FSimSpell.CastModes.NeighborTileRandom || CastMode == FSimSpell.CastModes.TargetTileNeighborTileRandom)
            {
                return false; // We can't handle RNG
            }
            return true;
        }

        #endregion

        #region Variables
        /// <summary>
        /// Fixed tiles read from the XML Tile children. ApplyWorld picks its summon tile from
        /// these, and ToString reports their count.
        /// </summary>
        protected List<FPoint2> mTiles = new List<FPoint2>();

        #endregion
    }
}
