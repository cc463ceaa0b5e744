/*
 * Describes one wave in a player's setup: its name, index, whether the hand is replaced, loot
 * tables for summons and the hand, and the ids of units summoned for it. Init must run before
 * LoadXml, because LoadXml refuses to work without a player and uses Init's values as the defaults
 * for missing attributes. Only the player, index, name, flag and summon ids are saved. The two
 * loot tables are not saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BXPCoreUtil;
using System.Xml;

namespace TangoSim
{
    [SaveVersion(0)]
    public class FSimPlayerWaveData : ISaveRef
    {
        #region ---Public Properties---
        public FSimPlayer SimPlayer { get; protected set; }
        public int Index { get; protected set; }
        public string Name { get; protected set; }
        public bool ReplaceHand { get; protected set; }
        public List<FSimID> SummonUnits
        {
            get { return mSummonUnits; }
        }
        #endregion

        #region ---Data---
        protected List<FSimID> mSummonUnits = new List<FSimID>();
        protected FSimLootTable mSummonLootTable;
        protected FSimLootTable mHandLootTable;
        #endregion

        #region ---Default FSimPlayerWaveData Setup---
        public FSimPlayerWaveData()
        {
        }

        public void Dump(string indention, string indent, Action<string> log)
        {
            log(indention + "Wave: Name: " + Name + ", Index=" + Index + ", ReplaceHand=" + ReplaceHand);
        }

        public void Init(FSimPlayer simPlayer)
        {
            SimPlayer = simPlayer;
            // Index starts at -1, so a wave element without an Index attribute fails LoadXml.
            Index = -1;
            Name = "";
            ReplaceHand = true;
            mSummonUnits.Clear();
        }

        public bool LoadXml(XmlElement root)
        {
            if (SimPlayer == null)
            {
                FSim.Error("Attempt to load SimPlayerWaveData XML without valid player set.");
                return false;
            }
            // A missing Name is derived after the index check. For example, player "Red" with
            // Index 2 gets "RedWave2".
            Name = root.GetAttrib("Name", Name);
            Index = root.GetAttrib("Index", Index);
            if( Index < 0)
            {
                FSim.Error("Player: '" + SimPlayer.Name + "' has invalid wave index for wave '" + Name + "'.");
                return false;
            }
            if (string.IsNullOrEmpty(Name))
                Name = SimPlayer.Name + "Wave" + Index;

            // Only the two named child elements are read, and any other element is ignored. A
            // repeated element replaces the table created from an earlier one.
            foreach (XmlNode child in root.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element)
                {
                    XmlElement element = child as XmlElement;
                    if (element.Name == "SummonLootTable")
                    {
                        mSummonLootTable = new FSimLootTable();
                        mSummonLootTable.LoadXml(element);
                    }
                    else if (element.Name == "HandLootTable")
                    {
                        // ReplaceHand changes only when a HandLootTable element is present,
                        // otherwise it stays at true from Init.
                        ReplaceHand = element.GetAttrib("Replace", ReplaceHand);
                        mHandLootTable = new FSimLootTable();
                        mHandLootTable.LoadXml(element);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns without touching results if there is no player or no summon table. Otherwise the
        /// table runs with the world's random source, so each call can consume random state.
        /// </summary>
        public void EvaluateSummonLootTable(List<string> results)
        {
            if (SimPlayer == null)
                return;
            if (mSummonLootTable == null)
                return;

            mSummonLootTable.Evaluate(SimPlayer.SimWorld, results, SimPlayer.SimWorld.Random);

        }

        public void AddSummonUnitID(FSimID simID)
        {
            // A linear Contains check keeps each id at most once.
            if(!mSummonUnits.Contains(simID))
                mSummonUnits.Add(simID);
        }
        #endregion

        #region ---Reference Properties---
        public void SaveInternal(FSavegameWriter writer)
        {
            FSaveRef.WriteRef(writer, SimPlayer);
            writer.Write(Index);
            writer.Write(Name);
            writer.Write(ReplaceHand);
            FSaveNonRef.WriteList(writer, mSummonUnits);
        }
        public void LoadInternal(FSavegameReader reader)
        {
            SimPlayer = FSaveRef.ReadRef<FSimPlayer>(reader);
            Index = reader.ReadInt();
            Name = reader.ReadString();
            ReplaceHand = reader.ReadBool();
            // The list is replaced by the loaded one, so references taken earlier through
            // SummonUnits no longer see this object's list.
            mSummonUnits = FSaveNonRef.ReadList<FSimID>(reader);
        }
        #endregion
    }
}
