/*
 * Builds the simulation's tile grid and answers queries about it. FSimMap keeps a flat row-major
 * array of FSimMapTile that it fills from XML: tile passability, named random rolls, and units
 * with optional stat overrides and tile buff spells. It also writes and reads the grid through the
 * savegame writer and reader. Initialize must supply a world before LoadXml, because loading uses
 * that world's random generator and unit creation. Each tile tracks the units on it, a per-layer
 * impassability bitfield and an optional buff spell. Passability queries go from map coordinates
 * to the tile, then check the terrain bit and any obstructing units.
 */
using BXPCoreUtil;
namespace TangoSim
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    using System.Xml;
    using System.Xml.Serialization;

    [SaveVersion(0)]
    public class FSimMap : IFSimMap, ISaveRef
    {
        /// <summary>
        /// Set by Initialize or LoadInternal; LoadXml refuses to run while it is null.
        /// </summary>
        protected FSimWorld mWorld = null;
        public FSimWorld World
        {
            get
            {
                return mWorld;
            }
        }

        /// <summary>
        /// Row-major storage: tile (x, z) sits at index z * Size.x + x, so on a 4x3 map tile (1, 2)
        /// is index 9. Stays null until LoadXml or LoadInternal builds it.
        /// </summary>
        protected FSimMapTile[] mTiles = null;
        protected FPoint2 mSize = FPoint2.zero;
        public FPoint2 Size
        {
            get
            {
                return mSize;
            }
        }

        /// <summary>
        /// Roll values keyed by the Name of each Random element, used to choose which Unit elements
        /// spawn. Entries are only ever added here, so a second LoadXml keeps earlier names and
        /// warns about them as duplicates.
        /// </summary>
        protected Dictionary<string, int> mRandomRolls = new Dictionary<string, int>();

        public FSimMap()
        {
        }

        /// <summary>
        /// Returns false on a null world and keeps whatever world was set before.
        /// </summary>
        public bool Initialize(
            FSimWorld world)
        {
            if (world == null)
                return false;

            mWorld = world;

            return true;
        }

        /// <summary>
        /// Children are handled in document order, so a Random element must come before any Unit
        /// that names it, or that unit is skipped. The result turns false only for a missing world,
        /// a bad size or a Tile outside the map. A unit that cannot be created is logged but does
        /// not change the result.
        /// </summary>
        public bool LoadXml(
            XmlElement root)
        {
            if (mWorld == null)
            {
                FSim.Error("FSimMap::LoadXml: Error, mWorld is null.");
                return false;
            }

            // Falls back to the current size when the attribute is absent, so a map with no Size
            // and no earlier size fails the check below.
            mSize = root.GetAttrib("Size", mSize);
            if (mSize.x <= 0 || mSize.z <= 0)
            {
                FSim.Error("FSimMap::LoadXml: Error, " + mSize + " is not a valid map size.");
                return false;
            }

            int tileCount = mSize.x * mSize.z;

            mTiles = new FSimMapTile[tileCount];
            for (int i = 0; i < mTiles.Length; ++i)
            {
                // Splits the flat index back into coordinates: with width 4, i = 9 gives tz = 2
                // and tx = 1, matching GetTile's z * width + x.
                int tz = i / mSize.x;
                int tx = i - tz * mSize.x;
                mTiles[i] = new FSimMapTile(tx, tz);
            }

            bool success = true;

            FPoint2 position;

            foreach (XmlNode childNode in root.ChildNodes)
            {
                if (childNode.NodeType == XmlNodeType.Element)
                {
                    XmlElement element = childNode as XmlElement;
                    switch (element.Name)
                    {
                        case "Tile":
                            {
                                // A Tile whose Position is absent or off the map gets no tile from
                                // GetTile, marks the load as failed, and moves on to the next
                                // element.
                                position = element.GetAttrib("Position", FPoint2.invalid);
                                bool passable = element.GetAttrib("Passable", true);
                                FSimMapTile mapTile = GetTile(position);
                                if (mapTile == null)
                                {
                                    FSim.Error("FSimMap::LoadXml: Error, " + position + " is not a valid map tile.");
                                    success = false;
                                    continue;
                                }

                                // XML only sets layer 0. Passable defaults to true, so a Tile
                                // element without it clears the impassable bit.
                                mapTile.SetTerrainImpassable(0, !passable);
                            }
                            break;

                        case "Random":
                            {
                                string key = element.GetAttrib("Name", "");
                                // A missing name or a repeated name is warned about and skipped,
                                // so the first definition of a name is the one kept.
                                if (key == null || key == "" || mRandomRolls.ContainsKey(key) == true)
                                {
                                    if (key == null || key == "")
                                    {
                                        FSim.Warning("FSimMap::LoadXml: Warning, Random node missing Name.");
                                    }
                                    else
                                    {
                                        FSim.Warning("FSimMap::LoadXml: Warning, Random Name '" + key + "' duplicate define.");
                                    }
                                    continue;
                                }

                                int min = element.GetAttrib("Minimum", 0);
                                int max = element.GetAttrib("Maximum", 0);
                                // Requires Minimum strictly below Maximum; equal bounds are
                                // rejected as well.
                                if (min >= max)
                                {
                                    FSim.Warning("FSimMap::LoadXml: Warning, Random '" + key + "' Minimum=" + min + ", Maximum=" + max + ", that's not so good.");
                                    continue;
                                }

                                // Rolls from the world's random generator, so the values drawn
                                // depend on the order of the Random elements.
                                int value = mWorld.Random.RangeInt(min, max);
                                mRandomRolls.Add(key, value);
                            }
                            break;

                        case "Unit":
                            {
                                // A Unit with a RandomName is placed only when that roll equals
                                // its RandomRoll, which defaults to 0. For example, if Random
                                // "Ambush" rolled 2, only the Ambush units with RandomRoll="2"
                                // spawn. A Unit without a RandomName is always attempted.
                                string randomName = element.GetAttrib("RandomName", "");
                                if (string.IsNullOrEmpty(randomName) == false)
                                {
                                    int rollValue = element.GetAttrib("RandomRoll", 0);
                                    if (mRandomRolls.ContainsKey(randomName) == false)
                                    {
                                        // For authoring purposes, we just skip this unit.
                                        continue;
                                    }
                                    int mapValue = 0;
                                    if (mRandomRolls.TryGetValue(randomName, out mapValue) == false || mapValue != rollValue)
                                    {
                                        // Not the one we want.
                                        continue;
                                    }
                                }
                            }

                            string protoUnitName = element.GetAttrib("ProtoUnit", "");
                            string playerName = element.GetAttrib("Player", "");
                            position = element.GetAttrib("Position", FPoint2.invalid);

                            FSimUnit unit = mWorld.CreateUnit(protoUnitName, playerName, position, FSimWorld.CreateUnitCommandOptions.None, FSimID.Invalid, "", "");
                            if (unit == null)
                            {
                                FSim.Error("FSimMap::LoadXml: Error, could not create unit " + protoUnitName);
                            }
                            else
                            {
                                // Set unit stats.

                                // MaximumHitpoints
                                int maxHitpoints = element.GetAttrib("MaximumHitpoints", unit.MaximumHitpoints.Value);
                                // The proto default is changed only when the XML gives a value
                                // different from the unit's current maximum.
                                if (maxHitpoints != unit.MaximumHitpoints.Value)
                                {
                                    unit.MaximumHitpoints.SetDefaultValue(mWorld, unit.SimID, maxHitpoints);
                                }

                                // Hitpoints
                                int hitpoints = element.GetAttrib("Hitpoints", maxHitpoints);
                                if (hitpoints > maxHitpoints)
                                {
                                    hitpoints = maxHitpoints;
                                }
                                // On a change, the simulation value is set and a visual command is
                                // queued so the display shows the same hitpoints.
                                if (hitpoints != unit.Hitpoints)
                                {
                                    unit.SetHitpoints(hitpoints, FSimID.Invalid, FSimID.Invalid, true, false, 0, 0, false);

                                    FVisCommandSetHitpoints command = new FVisCommandSetHitpoints(unit, hitpoints);
                                    mWorld.AddVisCommand(command, false);
                                }

                                // An empty TriggerName leaves the unit's existing trigger name in
                                // place.
                                string triggerName = element.GetAttrib("TriggerName", "");
                                if (string.IsNullOrEmpty(triggerName) == false)
                                {
                                    unit.TriggerName = triggerName;
                                }

                                // Defaults to the unit's current shield, so SetShield runs only
                                // when the XML gives a different value.
                                int shield = element.GetAttrib("Shield", unit.Shield);
                                if (shield != unit.Shield)
                                {
                                    unit.SetShield(shield, true);
                                }

                                // Pass on to children too.
                                ParseUnitChildNode(element, position);
                            }
                            break;
                    }
                }
            }
            return success;
        }

        // For "Buff" Spell and beyond.
        protected bool ParseUnitChildNode(XmlElement root, FPoint2 position)
        {
            // Attaches any BuffSpell child of a Unit element to the tile at the unit's position,
            // not to the unit itself. A later BuffSpell on the same tile replaces the earlier one.
            // Returns false when the position is off the map or a spell fails to load.
            FSimMapTile tile = GetTile(position);
            if (tile == null)
                return false;

            foreach (XmlNode childNode in root.ChildNodes)
            {
                if (childNode.NodeType == XmlNodeType.Element)
                {
                    XmlElement element = childNode as XmlElement;
                    switch (element.Name)
                    {
                        case "BuffSpell":
                            // Note that since we're pulling this out of a map file, the Xml data will be in the format of a saved spell rather than
                            // an attack definition
                            FSimSpell spell = new FSimSpell();
                            // The name joins the coordinates with no separator: (3, 7) gives
                            // "Tile37" and the effect name "Tile37.Buff".
                            string spellName = "Tile" + position.x + position.z;
                            if (!spell.LoadXml(element, spellName, FSimSpell.OwnerTypes.Unit, spellName + ".Buff"))
                            {
                                FSim.Error("FSimMap::LoadXml: Error loading Xml for buff spell at " + position + ".");
                                return false;
                            }
                            tile.BuffSpell = spell;
                            break;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Same value as the Size property.
        /// </summary>
        public FPoint2 GetSize()
        {
            return mSize;
        }

        /// <summary>
        /// Places the unit on the tile at its current Position. Returns false for a null unit, an
        /// off-map position, or a unit already on that tile.
        /// </summary>
        public bool AddUnit(
            FSimUnit unit, bool doTileSpells)
        {
            if (unit == null)
                return false;

            FSimMapTile tile = GetTile(unit.Position);
            if (tile == null)
                return false;

            return tile.AddUnit(unit, doTileSpells);
        }

        /// <summary>
        /// Looks up the tile from the unit's current Position. A caller moving a unit must
        /// therefore remove it while Position still names the old tile; otherwise the lookup hits
        /// the new tile and returns false.
        /// </summary>
        public bool RemoveUnit(
            FSimUnit unit)
        {
            if (unit == null)
                return false;

            FSimMapTile tile = GetTile(unit.Position);
            if (tile == null)
                return false;
            return (tile.RemoveUnit(unit));
        }

        /// <summary>
        /// Off-map positions count as 0 units.
        /// </summary>
        public int GetNumberUnitsOnTile(
            FPoint2 position)
        {

            List<FSimUnit> units = GetUnitsOnTile(position.x, position.z);
            if (units == null)
                return 0;
            return units.Count;
        }
        public List<FSimUnit> GetUnitsOnTile(
            FPoint2 position)
        {
            return GetUnitsOnTile(position.x, position.z);
        }
        /// <summary>
        /// Returns the tile's own live list, so changes to it affect the tile. Returns null for an
        /// off-map position.
        /// </summary>
        public List<FSimUnit> GetUnitsOnTile(
            int x, int z)
        {
            FSimMapTile tile = GetTile(x, z);
            if (tile == null)
                return null;
            return tile.Units;
        }

        /// <summary>
        /// The unit overload takes its terrain layer from the unit's proto and does not let the
        /// unit block itself. The FPoint2 overload without a layer checks layer 0.
        /// </summary>
        public bool GetPassable(
            FPoint2 tile,
            FSimUnit unit,
            List<int> ignoreUnits = null)
        {
            return GetPassable(tile.x, tile.z, unit, ignoreUnits);
        }
        public bool GetPassable(
            FPoint2 tile,
            List<int> ignoreUnits = null)
        {
            return GetPassable(tile.x, tile.z, 0, ignoreUnits);
        }
        public bool GetPassable(
            FPoint2 tile,
            int terrainLayer,
            List<int> ignoreUnits = null)
        {
            return GetPassable(tile.x, tile.z, terrainLayer, ignoreUnits);
        }
        /// <summary>
        /// Off-map coordinates are always reported as impassable.
        /// </summary>
        public bool GetPassable(
            int x, int z,
            int terrainLayer,
            List<int> ignoreUnits)
        {
            FSimMapTile tile = GetTile(x, z);
            if (tile == null)
                return false;
            return tile.GetPassable(terrainLayer, ignoreUnits);
        }
        public bool GetPassable(
            int x, int z,
            FSimUnit unit,
            List<int> ignoreUnits)
        {
            FSimMapTile tile = GetTile(x, z);
            if (tile == null)
                return false;
            return tile.GetPassable(unit, ignoreUnits);
        }

        /// <summary>
        /// Checks only the terrain bit and ignores the units on the tile; off-map coordinates give
        /// false.
        /// </summary>
        public bool GetTerrainPassable(
            FPoint2 tile,
            int terrainLayer)
        {
            FSimMapTile mapTile = GetTile(tile);
            if (mapTile == null)
                return false;
            return mapTile.GetTerrainPassable(terrainLayer);
        }
        public bool GetTerrainPassable(
            int x, int z,
            int terrainLayer)
        {
            FSimMapTile tile = GetTile(x, z);
            if (tile == null)
                return false;
            return tile.GetTerrainPassable(terrainLayer);
        }

        public FSimMapTile GetTile(
            FPoint2 position)
        {
            return GetTile(position.x, position.z);
        }
        public FSimMapTile GetTile(
            int x, int z)
        {
            // Bounds are checked before indexing, so negative or oversized coordinates return null
            // instead of reading another row's tile.
            if (IsOnMap(x, z) == false)
                return null;
            if (mTiles == null)
                return null;

            return mTiles[mSize.x * z + x];
        }

        /// <summary>
        /// Floors fixed-point coordinates to a tile: (2.7, 5.1) gives (2, 5), and (2.7, -0.3)
        /// floors to (2, -1), which is off the map. Any off-map result becomes int.MinValue on both
        /// axes.
        /// </summary>
        public FPoint2 GetPositionFromFixVector3(FixVector3 point)
        {
            FPoint2 pos;
            pos.x = Fix64.FloorToInt(point.x);
            pos.z = Fix64.FloorToInt(point.z);
            if (IsOnMap(pos) == false)
            {
                pos.x = int.MinValue;
                pos.z = int.MinValue;
            }
            return pos;
        }

        /// <summary>
        /// Clamps into the map instead of flagging off-map points: on a 10x10 map, (12.4, -3) gives
        /// (9, 0).
        /// </summary>
        public FPoint2 GetPositionFromFixVector3Clamped(FixVector3 point)
        {
            FPoint2 pos;
            pos.x = Fix64.FloorToInt(point.x);
            pos.z = Fix64.FloorToInt(point.z);
            if (pos.x < 0)
                pos.x = 0;
            if (pos.z < 0)
                pos.z = 0;
            if (pos.x >= mSize.x)
                pos.x = mSize.x - 1;
            if (pos.z >= mSize.z)
                pos.z = mSize.z - 1;
            return pos;
        }

        /// <summary>
        /// Clamps each axis on its own, so a point outside the map moves to the nearest edge or
        /// corner tile.
        /// </summary>
        public void ClampTile(
            ref int x,
            ref int z)
        {
            x = ClampX(x);
            z = ClampZ(z);
        }

        public int ClampX(
            int x)
        {
            if (x < 0)
                return 0;
            if (x >= mSize.x)
                return mSize.x - 1;
            return x;
        }

        public int ClampZ(
            int z)
        {
            if (z < 0)
                return 0;
            if (z >= mSize.z)
                return mSize.z - 1;
            return z;
        }

        public bool IsOnMap(
            FPoint2 position)
        {
            return IsOnMap(position.x, position.z);
        }
        public bool IsOnMap(
            int x, int z)
        {
            // Bounds are half-open: valid x runs from 0 to Size.x - 1, and valid z likewise.
            if (x < 0 || x >= mSize.x)
                return false;
            if (z < 0 || z >= mSize.z)
                return false;

            return true;
        }

        public void Dump(
            string indention,
            string indent,
            System.Action<string> log)
        {
            // Rows are printed from the highest z down to 0, so z grows upward in the log. Each
            // tile adds its fixed-width cell from GetString. The tiles must already be built.
            log(indention + "Map: Size=" + mSize);
            for (int tileZ = mSize.z - 1; tileZ >= 0; --tileZ)
            {
                string row = indention + indent;
                for (int tileX = 0; tileX < mSize.x; ++tileX)
                {
                    row += mTiles[(tileZ * mSize.x) + tileX].GetString();
                }
                log(row);
            }
        }

        /// <summary>
        /// Writes the world reference, the size, then each tile reference in index order.
        /// LoadInternal reads the same sequence, so the two methods must change together.
        /// </summary>
        public void SaveInternal(FSavegameWriter writer)
        {
            FSaveRef.WriteRef<FSimWorld>(writer, mWorld);
            writer.Write(mSize);

            int tileCount = mSize.x * mSize.z;
            for (int i = 0; i < tileCount; ++i)
            {
                FSaveRef.WriteRef<FSimMapTile>(writer, mTiles[i]);
            }
        }
        /// <summary>
        /// Rebuilds the array from the saved size, then fills it with tile references in the order
        /// SaveInternal wrote them.
        /// </summary>
        public void LoadInternal(FSavegameReader reader)
        {
            mWorld = FSaveRef.ReadRef<FSimWorld>(reader);
            mSize = reader.ReadFPoint2();

            int tileCount = mSize.x * mSize.z;
            mTiles = new FSimMapTile[tileCount];
            for (int i = 0; i < tileCount; ++i)
            {
                mTiles[i] = FSaveRef.ReadRef<FSimMapTile>(reader);
            }
        }
    }

    /// <summary>
    /// Version 1 added the buff spell fields; LoadInternal reads them only from saves of version 1
    /// or later.
    /// </summary>
    [SaveVersion(1)]
    public class FSimMapTile : ISaveRef
    {
        // Bitfield of which layers are impassable for this tile
        protected byte mTerrainImpassable = 0;
        // Debugging aid.
        public FPoint2 Position { get; protected set; }

        /// <summary>
        /// Units in the order they were added; GetString shows the first one.
        /// </summary>
        protected List<FSimUnit> mUnits = new List<FSimUnit>();
        public List<FSimUnit> Units
        {
            get
            {
                return mUnits;
            }
        }

        public FSimSpell BuffSpell { get; set; }

        public FSimMapTile()
        {
        }

        /// <summary>
        /// Init sets Position to invalid, and it is then replaced with the real coordinates.
        /// </summary>
        public FSimMapTile(
            int x,
            int z)
        {
            Init();
            Position = new FPoint2(x, z);
        }

        /// <summary>
        /// Clears terrain bits, units and buff spell, and sets Position to invalid.
        /// </summary>
        public void Init()
        {
            mTerrainImpassable = 0;
            Position = FPoint2.invalid;
            mUnits.Clear();
            BuffSpell = null;
        }

        public string GetString()
        {
            // Cells are six characters wide. An impassable layer 0 gives "[XXX] " even when units
            // are present. Otherwise the first unit's ID is zero-padded to three digits, so ID 7
            // gives "[007] ". An empty tile gives "[   ] ".
            if (GetTerrainPassable(0) == false)
                return "[XXX] ";

            if (mUnits.Count > 0)
                return "[" + mUnits[0].ID.ToString("D3") + "] ";

            return "[   ] ";
        }

        public bool AddUnit(
            FSimUnit unit,
            bool doTileSpells)
        {
            // Adding a unit that is already present returns false and does not cast the buff spell
            // again.
            if (mUnits.Contains(unit) == true)
                return false;

            mUnits.Add(unit);

            // The spell is cast only when the caller asks for it, the tile has a buff spell, and
            // the unit has a world.
            if (doTileSpells && BuffSpell != null && unit.SimWorld != null)
            {
                // A lot of the time the spell may do immediate effects that will result in 
                // subsequent spells being called (e.g. if ownership of the tile changes).
                // We use a delay to attempt splitting these apart.
                unit.SimWorld.SubStepManager.PushLowerAndDelay();
                try
                {
                    // The source ID comes from the tile position, the same ID RemoveUnit uses to
                    // remove this spell's effects later.
                    FSimID sourceID = new FSimID(FSimID.IDTypes.Tile, unit.SimWorld.ConvertFPoint2ToID(Position));
                    unit.DoSpell(sourceID, FSimID.Invalid, unit.SimID, BuffSpell, false, false, true);
                }
                finally
                {
                    // Popped in finally so that an exception from DoSpell does not leave the
                    // pushed sub-step state behind.
                    unit.SimWorld.SubStepManager.Pop_PushLowerAndDelay();
                }
            }
            return true;
        }

        public bool RemoveUnit(
            FSimUnit unit)
        {
            FSimID sourceID;

            if (mUnits.Contains(unit) == false)
                return false;

            // Effects from this tile's buff are removed before the unit leaves the list, matched
            // by the tile source ID and the spell name.
            if (BuffSpell != null)
            {
                sourceID = new FSimID(FSimID.IDTypes.Tile, unit.SimWorld.ConvertFPoint2ToID(Position));
                unit.UnapplyEffectInstances(sourceID, BuffSpell.Name);
            }

            mUnits.Remove(unit);
            return true;
        }

        /// <summary>
        /// Casts the buff again on a unit already on the tile, without the sub-step delay that
        /// AddUnit wraps around the cast. Returns false if the unit is not on this tile.
        /// </summary>
        public bool ApplyTileSpells(
            FSimUnit unit)
        {
            if (mUnits.Contains(unit) == false)
                return false;

            if (BuffSpell != null)
            {
                FSimID sourceID = new FSimID(FSimID.IDTypes.Tile, unit.SimWorld.ConvertFPoint2ToID(Position));
                unit.DoSpell(sourceID, FSimID.Invalid, unit.SimID, BuffSpell, false, false, true);
            }
            return true;
        }

        /// <summary>
        /// Terrain layers by the way a unit stands on the tile (see FSimProtoUnit.TerrainLayer).
        /// </summary>
        public static class PositionTypes
        {
            /// <summary>
            /// Layer 0 is the one Tile XML sets and the one the layer-less passability overloads
            /// check.
            /// </summary>
            public const int Standing = 0;
        }

        public bool GetTerrainPassable(
            int layer)
        {
            return !GetTerrainImpassable(layer);
        }
        public bool GetTerrainImpassable(
            int layer)
        {
            // One bit per layer: layer 2 tests mask 4. The byte holds layers 0 through 7.
            return ((mTerrainImpassable & (1 << layer)) != 0);
        }
        public void SetTerrainImpassable(
            int layer, bool impassable)
        {
            // Sets or clears only the given layer's bit and leaves the other layers unchanged.
            if (impassable)
            {
                mTerrainImpassable |= (byte)(1 << layer);
            }
            else
            {
                mTerrainImpassable &= (byte)~(1 << layer);
            }
        }

        public bool GetPassable(
            int terrainLayer,
            List<int> ignoreUnits)
        {
            // A tile is blocked by its terrain bit or by any unit that is alive, not KO and
            // obstructing, unless that unit's ID is in ignoreUnits. A null ignoreUnits ignores no
            // one.
            if (GetTerrainImpassable(terrainLayer))
                return false;

            for (int i = 0; i < mUnits.Count; ++i)
            {
                if (mUnits[i].Alive &&
                    mUnits[i].IsKO == false &&
                    mUnits[i].ProtoUnit.Obstructs)
                {
                    if (ignoreUnits == null || ignoreUnits.Contains(mUnits[i].ID) == false)
                        return false;
                }
            }

            return true;
        }

        public bool GetPassable(
            FSimUnit unit,
            List<int> ignoreUnits)
        {
            // A null unit skips the terrain check entirely. The loop skips the unit itself, so a
            // unit standing on a tile does not block its own passability test.
            if (unit != null && GetTerrainImpassable(unit.ProtoUnit.TerrainLayer))
                return false;

            for (int i = 0; i < mUnits.Count; ++i)
            {
                if (mUnits[i] != unit 
                    && mUnits[i].Alive 
                    && !mUnits[i].IsKO
                    && mUnits[i].ProtoUnit.Obstructs)
                {
                    if (ignoreUnits == null || ignoreUnits.Contains(mUnits[i].ID) == false)
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Write order is terrain byte, Position, unit references, a has-spell flag, then the
        /// spell. LoadInternal reads in the same order.
        /// </summary>
        public void SaveInternal(FSavegameWriter writer)
        {
            writer.Write(mTerrainImpassable);
            writer.Write(Position);

            FSaveRef.WriteRefList<FSimUnit>(writer, mUnits);
            bool hasBuffSpell = false;
            if (BuffSpell != null)
            {
                hasBuffSpell = true;
            }
            writer.Write(hasBuffSpell);
            if(hasBuffSpell)
                BuffSpell.SaveInternal(writer);
        }
        public void LoadInternal(FSavegameReader reader)
        {
            // Saves older than version 1 have no spell flag, so those tiles load without a buff
            // spell.
            int version = reader.GetVersion(typeof(FSimMapTile));

            // Load in what terrain layers (if more than 1) are impassable
            mTerrainImpassable = reader.ReadByte();
            Position = reader.ReadFPoint2();
            mUnits = FSaveRef.ReadRefList<FSimUnit>(reader);
            if (version >= 1)
            {
                bool hasBuffSpell = reader.ReadBool();
                if (hasBuffSpell)
                {
                    BuffSpell = new FSimSpell();
                    BuffSpell.LoadInternal(reader);
                }
            }
        }
    }
}
