/*
 * Holds the saved state of a computer-controlled player: the AI object, its per-tile decision map,
 * the map's tiles and per-unit records. Each ISaveRef type writes its fields in a fixed order in
 * SaveInternal and reads them back in that same order in LoadInternal. Links to other saved
 * objects go through FSaveRef, while id values go through FSaveNonRef. The SaveVersion attribute
 * and reader.GetVersion let the loaders accept older layouts: they read and discard fields that
 * older saves held, and leave fields those saves lacked at their defaults.
 */
using System.Collections.Generic;
using BXPCoreUtil;
using SaveEnum = BXPCoreUtil.SaveEnumerationAttribute;

namespace TangoSim
{
    public class FSimPlayerAIGoal
    {
        /// <summary>
        /// Starts as FPoint2.invalid with an empty Tag until a caller assigns them.
        /// </summary>
        public FPoint2 Position = FPoint2.invalid;
        public string Tag = "";
    }

    [SaveVersion(0)]
    public class FSimPlayerAI : ISaveRef
    {
        [SaveEnum]
        public enum SummonStrategies
        {
            SummonPosition,
            Protected,
            Offensive
        }

        #region ---Reference Properties---
        /// <summary>
        /// The setters are protected, so these are filled from outside only through LoadInternal.
        /// </summary>
        public FSimPlayer SimPlayer { get; protected set; }
        public FSimWorld SimWorld { get; protected set; }
        public FSimID SimID { get; protected set; }
        public bool Active { get; protected set; }
        /// <summary>
        /// Fields are written in the exact order LoadInternal reads them, so adding, removing or
        /// moving a write requires the same change in LoadInternal.
        /// </summary>
        public void SaveInternal(FSavegameWriter writer)
        {
            FSaveRef.WriteRef(writer, SimPlayer);
            FSaveRef.WriteRef(writer, SimWorld);
            FSaveNonRef.Write(writer, SimID);
            writer.Write(Active);

            writer.Write(mCommandTimer);
            FSaveRef.WriteRefList(writer, mUnitsToTask);
            FSaveRef.WriteRefList(writer, mCardsToPlay);
            FSaveRef.WriteRef(writer, mMap);
            
            // Each entry is written as an int key followed by a reference to its record, which
            // LoadInternal reads back with ReadInt and ReadRef.
            writer.WriteDict(mUnitRecords, (FSavegameWriter w, int k) => w.Write(k), (FSavegameWriter w, FSimPlayerAIUnitRecord v) => FSaveRef.WriteRef(w, v));
        }
        public void LoadInternal(FSavegameReader reader)
        {
            SimPlayer = FSaveRef.ReadRef<FSimPlayer>(reader);
            SimWorld = FSaveRef.ReadRef<FSimWorld>(reader);
            SimID = FSaveNonRef.Read<FSimID>(reader);
            Active = reader.ReadBool();

            mCommandTimer = reader.ReadFix64();
            mUnitsToTask = FSaveRef.ReadRefList<FSimUnit>(reader);
            mCardsToPlay = FSaveRef.ReadRefList<FSimCard>(reader);
            mMap = FSaveRef.ReadRef<FSimPlayerAIMap>(reader);
            // The lists and dictionary are replaced with the loaded instances rather than filled,
            // so anything that held the old instances no longer sees this object's data.
            mUnitRecords = reader.ReadDict<int, FSimPlayerAIUnitRecord>((FSavegameReader r) => r.ReadInt(), (FSavegameReader r) => FSaveRef.ReadRef<FSimPlayerAIUnitRecord>(r));
        }
        #endregion

        protected FSimPlayerAIMap mMap;

        /// <summary>
        /// Fixed-point time value, saved with Fix64 read and write calls.
        /// </summary>
        protected Fix64 mCommandTimer = Fix64.Zero;

        protected List<FSimUnit> mUnitsToTask = new List<FSimUnit>();
        protected List<FSimCard> mCardsToPlay = new List<FSimCard>();

        /// <summary>
        /// Unit records keyed by an int.
        /// </summary>
        protected Dictionary<int, FSimPlayerAIUnitRecord> mUnitRecords = new Dictionary<int, FSimPlayerAIUnitRecord>();
    }
    [SaveVersion(1)]
    public class FSimPlayerAIMap : IFSimMap, ISaveRef
    {
        public FSimWorld SimWorld { get; protected set; }
        public FSimPlayerAI SimPlayerAI { get; protected set; }

        public FPoint2 GetSize()
        {
            return FPoint2.invalid;
        }

        public bool GetTerrainPassable(int x, int z, int terrainLayer)
        {
            return false;
        }

        public bool GetPassable(int x, int z, int terrainLayer, List<int> ignoreUnits)
        {
            return false;
        }

        protected FSimPlayerAIMapTile[] mTiles;

        #region ---Reference Properties---
        /// <summary>
        /// The tile count is not written. Saving and loading both compute it from the world map
        /// size, so that size must match at both ends, or the stream goes out of step.
        /// </summary>
        public void SaveInternal(FSavegameWriter writer)
        {
            FSaveRef.WriteRef(writer, SimWorld);
            FSaveRef.WriteRef(writer, SimPlayerAI);
            // For example, a map of size 16 by 12 gives 192 tile references, written in index
            // order.
            int count = SimWorld.Map.Size.x * SimWorld.Map.Size.z;
            for (int i = 0; i < count; ++i)
                FSaveRef.WriteRef(writer, mTiles[i]);
        }
        public void LoadInternal(FSavegameReader reader)
        {
            // Version 0 saves carry an extra reference list after the tiles.
            int version = reader.GetVersion(typeof(FSimPlayerAIMap));

            SimWorld = FSaveRef.ReadRef<FSimWorld>(reader);
            SimPlayerAI = FSaveRef.ReadRef<FSimPlayerAI>(reader);

            int count = SimWorld.Map.Size.x * SimWorld.Map.Size.z;
            mTiles = new FSimPlayerAIMapTile[count];
            for (int i=0; i<count; ++i)
                mTiles[i] = FSaveRef.ReadRef<FSimPlayerAIMapTile>(reader);
            // The old list is read only to move the reader past its bytes, and its contents are
            // thrown away.
            if (version<1)
            {
                List<FSimUnit> inactiveUnits = new List<FSimUnit>();
                FSaveRef.ReadRefList<FSimUnit>(reader);
            }
        }
        #endregion
    }
    [SaveVersion(1)]
    //Represents a field in the AI player's decision map
    public class FSimPlayerAIMapTile : ISaveRef
    {
        public FPoint2 Position { get; protected set; }
        public bool TerrainPassable { get; protected set; }
        public Fix64 Danger { get; protected set; }
        public Fix64 Offense { get; protected set; }
        public Fix64 Defense { get; protected set; }
        public FSimID SimUnitID { get; protected set; }

        #region ---Reference Properties---
        public void SaveInternal(FSavegameWriter writer)
        {
            writer.Write(Position);
            writer.Write(TerrainPassable);
            writer.Write(Danger);
            writer.Write(Offense);
            writer.Write(Defense);
            FSaveNonRef.Write(writer, SimUnitID);
        }
        /// <summary>
        /// A version 0 tile has no Offense or Defense, so those keep their defaults.
        /// </summary>
        public void LoadInternal(FSavegameReader reader)
        {
            int version = reader.GetVersion(typeof(FSimPlayerAIMapTile));
            Position = reader.ReadFPoint2();
            TerrainPassable = reader.ReadBool();
            Danger = reader.ReadFix64();
            if (version >= 1)
            {
                Offense = reader.ReadFix64();
                Defense = reader.ReadFix64();
            }
            SimUnitID = FSaveNonRef.Read<FSimID>(reader);
            // Version 0 stored a second id after SimUnitID, which is read and dropped here to keep
            // the stream aligned.
            if (version < 1)
            {
                FSimID simOwnerID = FSaveNonRef.Read<FSimID>(reader);
            }
        }
        #endregion
    }
    [SaveVersion(2)]
    public class FSimPlayerAIUnitRecord : ISaveRef
    {
        public FSimID PlayerID;
        public FSimID UnitID;
        public int ProtoUnitID;
        public FPoint2 Tile;
        public FSimID LastTargetID;
        public int TaskAttempts;
        //True if the unit has decided it cannot attack
        public bool Wandered;
        public Fix64 Value;
        public Fix64 Threat;

        #region ---Reference Properties---
        public void SaveInternal(FSavegameWriter writer)
        {
            FSaveNonRef.Write(writer, PlayerID);
            FSaveNonRef.Write(writer, UnitID);
            writer.Write(ProtoUnitID);
            writer.Write(Tile);
            FSaveNonRef.Write(writer, LastTargetID);
            writer.Write(TaskAttempts);
            writer.Write(Wandered);
            writer.Write(Value);
            writer.Write(Threat);
        }
        /// <summary>
        /// Version 0 holds only UnitID, LastTargetID and TaskAttempts. Version 1 adds PlayerID,
        /// ProtoUnitID, Tile, Value and Threat, and version 2 adds Wandered. Fields an older save
        /// lacks keep their defaults, and Wandered is set to false outright.
        /// </summary>
        public void LoadInternal(FSavegameReader reader)
        {
            int version = reader.GetVersion(typeof(FSimPlayerAIUnitRecord));
            if (version >= 1)
                PlayerID = FSaveNonRef.Read<FSimID>(reader);
            UnitID = FSaveNonRef.Read<FSimID>(reader);
            if (version >= 1)
            {
                ProtoUnitID = reader.ReadInt();
                Tile = reader.ReadFPoint2();
            }
            LastTargetID = FSaveNonRef.Read<FSimID>(reader);
            TaskAttempts = reader.ReadInt();
            if (version >= 2)
                Wandered = reader.ReadBool();
            else
                Wandered = false;
            if (version >= 1)
            {
                Value = reader.ReadFix64();
                Threat = reader.ReadFix64();
            }
        }
        #endregion
    }
}
