/*
 * Defines conditions on the sim world, each built from an XML element, evaluated against an
 * FSimWorld to MET, NOT_MET or ERROR, and written to and read from savegames.
 * AllocateRequirementForXmlElement only picks and creates the subclass for the Type attribute; it
 * does not load the element into it. FSimRequirementTwoValueIntOperator adds Value1, Value2 and an
 * operator, and its subclasses pull one integer from the world and hand it to the inherited
 * EvaluateCount. In every class, LoadXml, SaveInternal and LoadInternal call the base first, so
 * fields are saved base-first and must be loaded in exactly the same order. A null world always
 * gives ERROR.
 */
namespace TangoSim
{
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using System.Xml.Serialization;
    using BXPCoreUtil;

	public class FSimRequirement : FRequirement<FSimWorld>
	{
        /// <summary>
        /// XmlElement.GetAttribute returns "" when Type is missing, so both a missing and an
        /// unknown Type fall through to null, and callers must check for it.
        /// </summary>
        public static FRequirement<FSimWorld> AllocateRequirementForXmlElement(XmlElement element)
        {
            string requirementType = element.GetAttribute("Type");

            switch (requirementType)
            {
                case "RoundCount": return new FSimRequirementRoundCount();
                case "CrystalHitpoints": return new FSimRequirementCrystalHitpoints();
                case "VictoryPoints": return new FSimRequirementVictoryPoints();
                case "WaveUnitCount": return new FSimRequirementWaveUnitCount();
                case "WaveIndex": return new FSimRequirementWaveIndex();
                case "PlayerTurn": return new FSimRequirementPlayerTurn();
                case "UnitCount": return new FSimRequirementUnitCount();
                case "UnitPosition": return new FSimRequirementUnitPosition();
                case "Variable": return new FSimRequirementVariable();
                case "DistanceBetweenUnits": return new FSimRequirementDistanceBetweenUnits();
                case "IsTilePassable": return new FSimRequirementIsTilePassable();
                case "CardInHandCount": return new FSimRequirementCardInHandCount();
            }

            return null;
        }
    }

    #region FSimRequirementTwoValueIntOperator

    /// <summary>
    /// Base class for requirements that compare one integer taken from the world against
    /// Value1/Value2 using Operator.
    /// </summary>
    public abstract class FSimRequirementTwoValueIntOperator : FSimRequirement
    {
        public int Value1 { get; protected set; }
        public int Value2 { get; protected set; }
        public MathOperator Operator { get; protected set; }

        /// <summary>
        /// These defaults also act as the fallbacks LoadXml uses for missing Value and Value2
        /// attributes.
        /// </summary>
        public override void Init()
        {
            base.Init();
            Value1 = -1;
            Value2 = -1;
            Operator = MathOperator.EQUAL;
        }

        /// <summary>
        /// Reads Value1 from "Value" and Value2 from "Value2", then parses "Op"; when
        /// GetMathOperator rejects the string the result is false, but Value1 and Value2 have
        /// already been updated.
        /// </summary>
        public override bool LoadXml(XmlElement root)
        {
            if (base.LoadXml(root) == false)
                return false;

            Value1 = root.GetAttrib("Value", Value1);
            Value2 = root.GetAttrib("Value2", Value2);
            string opStr = root.GetAttrib("Op", "");
            MathOperator op;

            if (base.GetMathOperator(opStr, out op) == false)
                return false;

            Operator = op;
            return true;
        }

        /// <summary>
        /// Saves Value1, Value2 and then Operator, the same order LoadInternal reads them in.
        /// </summary>
        public override void SaveInternal(FSavegameWriter writer)
        {
            base.SaveInternal(writer);
            writer.Write(Value1);
            writer.Write(Value2);
            writer.WriteEnum(Operator);
        }

        public override void LoadInternal(FSavegameReader reader)
        {
            base.LoadInternal(reader);
            Value1 = reader.ReadInt();
            Value2 = reader.ReadInt();
            // EQUAL is passed to ReadEnum as the default value.
            Operator = reader.ReadEnum<MathOperator>( MathOperator.EQUAL );
        }
    }
    #endregion FSimRequirementTwoValueIntOperator

    #region FSimRequirementRoundCount : FSimRequirementTwoValueIntOperator
    /// <summary>
    /// Compares the world's RoundCount.
    /// </summary>
    public class FSimRequirementRoundCount : FSimRequirementTwoValueIntOperator
    {
        protected override EvaluateReturnCode EvaluateCore(FSimWorld simWorld)
        {
            if (simWorld == null)
                return EvaluateReturnCode.EVALUATE_ERROR;

            return EvaluateCount(simWorld.RoundCount, Operator, Value1, Value2);
        }
    }
    #endregion FSimRequirementRoundCount

    #region FSimRequirementCrystalHitpoints : FSimRequirementTwoValueIntOperator
    /// <summary>
    /// Compares the named player's CrystalHitpoints; an unknown player name gives ERROR.
    /// </summary>
    public class FSimRequirementCrystalHitpoints : FSimRequirementTwoValueIntOperator
    {
        public string PlayerName { get; protected set; }

        public override void Init()
        {
            base.Init();
            PlayerName = "";
        }

        public override bool LoadXml(XmlElement root)
        {
            if (base.LoadXml(root) == false)
                return false;

            PlayerName = root.GetAttrib("Player", PlayerName);
            return true;
        }

        protected override EvaluateReturnCode EvaluateCore(FSimWorld simWorld)
        {
            if (simWorld == null)
                return EvaluateReturnCode.EVALUATE_ERROR;

            FSimPlayer player = simWorld.GetPlayer(PlayerName);
            if (player == null)
                return EvaluateReturnCode.EVALUATE_ERROR;

            return EvaluateCount(player.CrystalHitpoints, Operator, Value1, Value2);
        }

        public override void SaveInternal(FSavegameWriter writer)
        {
            base.SaveInternal(writer);
            writer.Write(PlayerName);
        }

        public override void LoadInternal(FSavegameReader reader)
        {
            base.LoadInternal(reader);
            PlayerName = reader.ReadString();
        }
    }
    #endregion FSimRequirementCrystalHitpoints

    #region FSimRequirementVictoryPoints : FSimRequirementTwoValueIntOperator
    /// <summary>
    /// Same shape as the crystal requirement, but it compares the named player's VictoryPoints.
    /// </summary>
    public class FSimRequirementVictoryPoints : FSimRequirementTwoValueIntOperator
    {
        public string PlayerName { get; protected set; }

        public override void Init()
        {
            base.Init();
            PlayerName = "";
        }

        public override bool LoadXml(XmlElement root)
        {
            if (base.LoadXml(root) == false)
                return false;

            PlayerName = root.GetAttrib("Player", PlayerName);
            return true;
        }

        protected override EvaluateReturnCode EvaluateCore(FSimWorld simWorld)
        {
            if (simWorld == null)
                return EvaluateReturnCode.EVALUATE_ERROR;

            FSimPlayer player = simWorld.GetPlayer(PlayerName);
            if (player == null)
                return EvaluateReturnCode.EVALUATE_ERROR;

            return EvaluateCount(player.VictoryPoints, Operator, Value1, Value2);
        }

        public override void SaveInternal(FSavegameWriter writer)
        {
            base.SaveInternal(writer);
            writer.Write(PlayerName);
        }

        public override void LoadInternal(FSavegameReader reader)
        {
            base.LoadInternal(reader);
            PlayerName = reader.ReadString();
        }
    }
    #endregion FSimRequirementVictoryPoints

    #region FSimRequirementWaveUnitCount : FSimRequirementTwoValueIntOperator
    /// <summary>
    /// Compares the number of units the named player has in the world's current wave, as given by
    /// WaveIndex.
    /// </summary>
    public class FSimRequirementWaveUnitCount : FSimRequirementTwoValueIntOperator
    {
        public string PlayerName { get; protected set; }

        public override void Init()
        {
            base.Init();
            PlayerName = "";
        }

        public override bool LoadXml(XmlElement root)
        {
            if (base.LoadXml(root) == false)
                return false;

            PlayerName = root.GetAttrib("Player", PlayerName);

            return true;
        }

        protected override EvaluateReturnCode EvaluateCore(FSimWorld simWorld)
        {
            if (simWorld == null)
                return EvaluateReturnCode.EVALUATE_ERROR;

            FSimPlayer player = simWorld.GetPlayer(PlayerName);
            if (player == null)
                return EvaluateReturnCode.EVALUATE_ERROR;

            int numUnits = player.GetWaveUnitCount(simWorld.WaveIndex);

            return EvaluateCount(numUnits, Operator, Value1, Value2);
        }

        public override void SaveInternal(FSavegameWriter writer)
        {
            base.SaveInternal(writer);
            writer.Write(PlayerName);
        }

        public override void LoadInternal(FSavegameReader reader)
        {
            base.LoadInternal(reader);
            PlayerName = reader.ReadString();
        }
    }
    #endregion FSimRequirementWaveUnitCount

    #region FSimRequirementWaveIndex : FSimRequirementTwoValueIntOperator
    /// <summary>
    /// Compares the world's WaveIndex directly; the overrides only call the base because this class
    /// adds no fields.
    /// </summary>
    public class FSimRequirementWaveIndex : FSimRequirementTwoValueIntOperator
    {
        public override void Init()
        {
            base.Init();
        }

        public override bool LoadXml(XmlElement root)
        {
            if (base.LoadXml(root) == false)
                return false;

            return true;
        }

        protected override EvaluateReturnCode EvaluateCore(FSimWorld simWorld)
        {
            if (simWorld == null)
                return EvaluateReturnCode.EVALUATE_ERROR;

            return EvaluateCount(simWorld.WaveIndex, Operator, Value1, Value2);
        }

        public override void SaveInternal(FSavegameWriter writer)
        {
            base.SaveInternal(writer);
        }

        public override void LoadInternal(FSavegameReader reader)
        {
            base.LoadInternal(reader);
        }
    }
    #endregion FSimRequirementWaveIndex

    #region FSimRequirementPlayerTurn

    /// <summary>
    /// Uses no values or operator; MET when the named player's ID equals the turn player's ID, and
    /// ERROR when either player is missing.
    /// </summary>
    public class FSimRequirementPlayerTurn : FSimRequirement
    {
        public string PlayerName { get; protected set; }

        public override void Init()
        {
            base.Init();
            PlayerName = "";
        }

        public override bool LoadXml(XmlElement root)
        {
            if (base.LoadXml(root) == false)
                return false;

            PlayerName = root.GetAttrib("Player", PlayerName);
            return true;
        }

        protected override EvaluateReturnCode EvaluateCore(FSimWorld simWorld)
        {
            if (simWorld == null)
                return EvaluateReturnCode.EVALUATE_ERROR;
            FSimPlayer player = simWorld.GetPlayer(PlayerName);
            if (player == null || simWorld.TurnPlayer == null)
                return EvaluateReturnCode.EVALUATE_ERROR;

            if (simWorld.TurnPlayer.ID == player.ID)
                return EvaluateReturnCode.EVALUATE_MET;
            return EvaluateReturnCode.EVALUATE_NOT_MET;
        }

        public override void SaveInternal(FSavegameWriter writer)
        {
            base.SaveInternal(writer);
            writer.Write(PlayerName);
        }

        public override void LoadInternal(FSavegameReader reader)
        {
            base.LoadInternal(reader);
            PlayerName = reader.ReadString();
        }
    }
    #endregion FSimRequirementPlayerTurn

    #region FSimRequirementUnitCount

    /// <summary>
    /// Version 1 changed the save layout; LoadInternal skips one string that version 0 saves held
    /// after PlayerName.
    /// </summary>
    [SaveVersion(1)]
    public class FSimRequirementUnitCount : FSimRequirementTwoValueIntOperator
    {
        public string PlayerName { get; protected set; }
        public List<string> Tags { get; protected set; }

        public override void Init()
        {
            base.Init();
            PlayerName = "";
            Tags = new List<string>();
        }

        public override bool LoadXml(XmlElement root)
        {
            if (base.LoadXml(root) == false)
                return false;

            PlayerName = root.GetAttrib("Player", PlayerName);
            // The Tag attribute is split on '.', so "A.B" gives ["A","B"]. Split always returns at
            // least one element, so a missing attribute adds a single "" entry. Entries are
            // appended to the list Init creates.
            string tagsStr = root.GetAttrib("Tag", "");
            string[] tags = tagsStr.Split('.');

            if (tags.Length > 0)
            {
                for (int i = 0; i < tags.Length; i++)
                    Tags.Add(tags[i]);
        }

            return true;
        }

        protected override EvaluateReturnCode EvaluateCore(FSimWorld simWorld)
        {
            if (simWorld == null)
                return EvaluateReturnCode.EVALUATE_ERROR;

            FSimPlayer player = simWorld.GetPlayer(PlayerName);
            if (player == null)
                return EvaluateReturnCode.EVALUATE_ERROR;

            // GetLogicalSimIDs fills logicalSimIDs for this player and these tags, and its length
            // is the number compared. The first list is passed only because the call requires it
            // and is not read afterwards.
            List<FSimID> logicalSimIDsOnlyUsedInStart = new List<FSimID>();
            List<FSimID> logicalSimIDs = new List<FSimID>();
            simWorld.GetLogicalSimIDs(simWorld.Random, player.SimID, FSimID.Invalid, player, Tags, logicalSimIDsOnlyUsedInStart, null, logicalSimIDs);
            return EvaluateCount(logicalSimIDs.Count, Operator, Value1, Value2);
        }

        public override void SaveInternal(FSavegameWriter writer)
        {
            base.SaveInternal(writer);
            writer.Write(PlayerName);
            writer.Write(Tags);
        }

        public override void LoadInternal(FSavegameReader reader)
        {
            base.LoadInternal(reader);
            // Reads the version this type was saved with, so older saves can be upgraded in place.
            int version = reader.GetVersion(typeof(FSimRequirementUnitCount));
            PlayerName = reader.ReadString();

            if (version < 1)
            {
                // Upgrade to version 1
                reader.ReadString();
            }


            Tags = reader.ReadStringList(false);
        }
    }
    #endregion FSimRequirementUnitCount

    #region FSimRequirementUnitPosition

    /// <summary>
    /// Has two modes. When TriggerUnitName is set, only that unit is checked against Tile.
    /// Otherwise the named player's units that match the tags, seen relative to the reference
    /// player, are checked.
    /// </summary>
    public class FSimRequirementUnitPosition : FSimRequirement
    {
        public string PlayerName { get; protected set; }
        public string ReferencePlayerName { get; protected set; }
        public List<string> Tags { get; protected set; }
        public string TriggerUnitName { get; protected set; }
        public FPoint2 Tile { get; protected set; }

        public override void Init()
        {
            base.Init();
            PlayerName = "";
            ReferencePlayerName = "";
            Tags = new List<string>();
            TriggerUnitName = "";
            Tile = FPoint2.invalid;
        }

        public override bool LoadXml(XmlElement root)
        {
            if (base.LoadXml(root) == false)
                return false;

            PlayerName = root.GetAttrib("Player", PlayerName);
            // When ReferencePlayer is missing it defaults to the PlayerName just read, so this
            // line must follow the Player line.
            ReferencePlayerName = root.GetAttrib("ReferencePlayer", PlayerName);
            string tagsStr = root.GetAttrib("Tag", "");
            string[] tags = tagsStr.Split('.');

            if (tags.Length > 0)
            {
                for (int i = 0; i < tags.Length; i++)
                    Tags.Add(tags[i]);
            }

            TriggerUnitName = root.GetAttrib("TriggerUnit", TriggerUnitName);
            Tile = root.GetAttrib("Tile", Tile);
            return true;
        }

        protected override EvaluateReturnCode EvaluateCore(FSimWorld simWorld)
        {
            if (simWorld == null)
                return EvaluateReturnCode.EVALUATE_ERROR;

            // In this mode the player names and tags are ignored, and a missing trigger unit gives
            // NOT_MET rather than ERROR.
            if (!string.IsNullOrEmpty(TriggerUnitName))
            {
                var unit = simWorld.GetUnitByTriggerName(TriggerUnitName);
                if (unit != null && unit.Position == Tile)
                    return EvaluateReturnCode.EVALUATE_MET;

                return EvaluateReturnCode.EVALUATE_NOT_MET;
            }


            FSimPlayer player = simWorld.GetPlayer(PlayerName);
            if (player == null)
                return EvaluateReturnCode.EVALUATE_ERROR;

            // Not checked for null, so an unknown reference name passes null into GetUnits.
            FSimPlayer referencePlayer = simWorld.GetPlayer(ReferencePlayerName);

            List<FSimUnit> logicalUnits = new List<FSimUnit>();
            player.GetUnits(referencePlayer, Tags, 0, logicalUnits );
            // MET as soon as any listed unit stands on Tile; an empty list gives NOT_MET.
            for(int i=0; i<logicalUnits.Count; i++)
            {
                if (logicalUnits[i].Position == Tile)
                    return EvaluateReturnCode.EVALUATE_MET;
            }
            return EvaluateReturnCode.EVALUATE_NOT_MET;
        }

        public override void SaveInternal(FSavegameWriter writer)
        {
            base.SaveInternal(writer);
            writer.Write(PlayerName);
            writer.Write(ReferencePlayerName);
            writer.Write(Tags);
            writer.Write(TriggerUnitName);
            writer.Write(Tile);
        }

        public override void LoadInternal(FSavegameReader reader)
        {
            base.LoadInternal(reader);
            PlayerName = reader.ReadString();
            ReferencePlayerName = reader.ReadString();
            Tags = reader.ReadStringList(false);
            TriggerUnitName = reader.ReadString();
            Tile = reader.ReadFPoint2();
        }
    }
    #endregion FSimRequirementUnitPosition

    #region FSimRequirementDistanceBetweenUnits : FSimRequirementTwoValueIntOperator

    /// <summary>
    /// Compares the grid distance between two named trigger units, summing the differences on the x
    /// and z axes.
    /// </summary>
    public class FSimRequirementDistanceBetweenUnits : FSimRequirementTwoValueIntOperator
    {
        public string TriggerUnit1Name { get; protected set; }
        public string TriggerUnit2Name { get; protected set; }

        public override void Init()
        {
            base.Init();
            TriggerUnit1Name = "";
            TriggerUnit2Name = "";
        }

        public override bool LoadXml(XmlElement root)
        {
            if (base.LoadXml(root) == false)
                return false;

            TriggerUnit1Name = root.GetAttrib("TriggerUnit1", TriggerUnit1Name);
            TriggerUnit2Name = root.GetAttrib("TriggerUnit2", TriggerUnit2Name);

            return true;
        }

        protected override EvaluateReturnCode EvaluateCore(FSimWorld simWorld)
        {
            if (simWorld == null)
                return EvaluateReturnCode.EVALUATE_ERROR;

            // A missing name or unit gives NOT_MET rather than ERROR, so the condition simply
            // stays false until both units exist.
            if (string.IsNullOrEmpty(TriggerUnit1Name))
                return EvaluateReturnCode.EVALUATE_NOT_MET;
            FSimUnit trigger1 = simWorld.GetUnitByTriggerName(TriggerUnit1Name);
            if (trigger1 == null)
                return EvaluateReturnCode.EVALUATE_NOT_MET;

            if (string.IsNullOrEmpty(TriggerUnit2Name))
                return EvaluateReturnCode.EVALUATE_NOT_MET;
            FSimUnit trigger2 = simWorld.GetUnitByTriggerName(TriggerUnit2Name);
            if (trigger2 == null)
                return EvaluateReturnCode.EVALUATE_NOT_MET;

            // Example: units at (2,3) and (5,1) give |2-5| + |3-1| = 3 + 2 = 5, and that value
            // goes to EvaluateCount.
            int dist = Math.Abs(trigger1.Position.x - trigger2.Position.x) + Math.Abs(trigger1.Position.z - trigger2.Position.z);
            return EvaluateCount(dist, Operator, Value1, Value2);
        }

        public override void SaveInternal(FSavegameWriter writer)
        {
            base.SaveInternal(writer);
            writer.Write(TriggerUnit1Name);
            writer.Write(TriggerUnit2Name);
        }

        public override void LoadInternal(FSavegameReader reader)
        {
            base.LoadInternal(reader);
            TriggerUnit1Name = reader.ReadString();
            TriggerUnit2Name = reader.ReadString();
        }
    }
    #endregion FSimRequirementDistanceBetweenUnits

    #region FSimRequirementIsTilePassable

    /// <summary>
    /// MET when the map reports Tile as passable; ERROR when there is no map or Tile was left at
    /// FPoint2.invalid.
    /// </summary>
    public class FSimRequirementIsTilePassable : FSimRequirement
    {
        public FPoint2 Tile { get; protected set; }

        public override void Init()
        {
            base.Init();
            Tile = FPoint2.invalid;
        }

        public override bool LoadXml(XmlElement root)
        {
            if (base.LoadXml(root) == false)
                return false;

            Tile = root.GetAttrib("Tile", Tile);
            return true;
        }

        protected override EvaluateReturnCode EvaluateCore(FSimWorld simWorld)
        {
            if (simWorld == null || simWorld.Map == null)
                return EvaluateReturnCode.EVALUATE_ERROR;

            if (Tile == FPoint2.invalid)
                return EvaluateReturnCode.EVALUATE_ERROR;
            if (simWorld.Map.GetPassable(Tile, null))
                return EvaluateReturnCode.EVALUATE_MET;
            return EvaluateReturnCode.EVALUATE_NOT_MET;
        }

        public override void SaveInternal(FSavegameWriter writer)
        {
            base.SaveInternal(writer);
            writer.Write(Tile);
        }

        public override void LoadInternal(FSavegameReader reader)
        {
            base.LoadInternal(reader);
            Tile = reader.ReadFPoint2();
        }
    }

    #endregion FSimRequirementIsTilePassable

    #region FSimRequirementVariable : FSimRequirementTwoValueIntOperator
    /// <summary>
    /// Compares the value of a trigger variable, looked up by name, with Value1/Value2.
    /// </summary>
    public class FSimRequirementVariable : FSimRequirementTwoValueIntOperator
    {
        public string VariableName { get; protected set; }

        public override void Init()
        {
            base.Init();
            VariableName = "";
        }

        public override bool LoadXml(XmlElement root)
        {
            if (base.LoadXml(root) == false)
                return false;

            VariableName = root.GetAttrib("Variable", VariableName);
            return true;
        }

        protected override EvaluateReturnCode EvaluateCore(FSimWorld simWorld)
        {
            if (simWorld == null || simWorld.Triggers == null)
                return EvaluateReturnCode.EVALUATE_ERROR;

            // A variable that does not exist gives NOT_MET rather than ERROR; only a missing world
            // or trigger set gives ERROR.
            FSimTriggerVariable var = simWorld.Triggers.GetVariable(VariableName);
            if (var == null)
                return EvaluateReturnCode.EVALUATE_NOT_MET;

            return EvaluateCount(var.Value, Operator, Value1, Value2);
        }

        public override void SaveInternal(FSavegameWriter writer)
        {
            base.SaveInternal(writer);
            writer.Write(VariableName);
        }

        public override void LoadInternal(FSavegameReader reader)
        {
            base.LoadInternal(reader);
            VariableName = reader.ReadString();
        }
    }
    #endregion FSimRequirementVariable

    #region FSimRequirementCardInHandCount

    /// <summary>
    /// Counts the named player's hand cards that match Tags, then compares the count. Tag parsing
    /// works as in the unit count requirement.
    /// </summary>
    [SaveVersion(0)]
    public class FSimRequirementCardInHandCount : FSimRequirementTwoValueIntOperator
    {
        public string PlayerName { get; protected set; }
        public List<string> Tags { get; protected set; }

        public override void Init()
        {
            base.Init();
            PlayerName = "";
            Tags = new List<string>();
        }

        public override bool LoadXml(XmlElement root)
        {
            if (base.LoadXml(root) == false)
                return false;

            PlayerName = root.GetAttrib("Player", PlayerName);
            string tagsStr = root.GetAttrib("Tag", "");
            string[] tags = tagsStr.Split('.');

            if (tags.Length > 0)
            {
                for (int i = 0; i < tags.Length; i++)
                    Tags.Add(tags[i]);
            }

            return true;
        }

        protected override EvaluateReturnCode EvaluateCore(FSimWorld simWorld)
        {
            if (simWorld == null)
                return EvaluateReturnCode.EVALUATE_ERROR;

            FSimPlayer player = simWorld.GetPlayer(PlayerName);
            // A missing player, pile set or hand gives ERROR; an empty hand gives a count of 0.
            if (player == null || player.Piles == null || player.Piles.Hand == null)
                return EvaluateReturnCode.EVALUATE_ERROR;

            int count = 0;
            for (int i = 0; i < player.Piles.Hand.Count; i++)
            {
                // Each card is tested on its own against the full tag list, with the same trailing
                // 0 argument the unit lookup uses.
                if (player.Piles.Hand[i].IsTags(player, player.Piles, Tags, 0))
                    count++;
            }

            return EvaluateCount(count, Operator, Value1, Value2);
        }

        public override void SaveInternal(FSavegameWriter writer)
        {
            base.SaveInternal(writer);
            writer.Write(PlayerName);
            writer.Write(Tags);
        }

        /// <summary>
        /// Reads PlayerName and then Tags, the same order SaveInternal writes them in.
        /// </summary>
        public override void LoadInternal(FSavegameReader reader)
        {
            base.LoadInternal(reader);
            int version = reader.GetVersion(typeof(FSimRequirementUnitCount));
            PlayerName = reader.ReadString();
            Tags = reader.ReadStringList(false);
        }
    }
    #endregion FSimRequirementCardInHandCount
}
