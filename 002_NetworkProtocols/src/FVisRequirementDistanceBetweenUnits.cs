/*
 * Measures how far apart two units stand on the tile grid and compares that distance with the
 * inherited Operator, Value1 and Value2. The units are named by trigger names taken from the XML
 * "TriggerUnit1" and "TriggerUnit2" attributes or from save data. DebugInfo walks the same steps
 * and reports the distance alongside the comparison text.
 */
using System;
using System.Xml;

public class FVisRequirementDistanceBetweenUnits : FVisRequirementTwoValueIntOperator
{
	public FVisRequirementDistanceBetweenUnits() : base()
	{
	}

	public string TriggerUnit1Name { get; protected set; }
	public string TriggerUnit2Name { get; protected set; }
	
	public override void Init()
	{
		base.Init();
		TriggerUnit1Name = string.Empty;
		TriggerUnit2Name = string.Empty;
	}


	public override bool LoadXml(XmlElement root)
	{
		bool returnValue = base.LoadXml(root);
		if (!returnValue)
		{ return false; }
		
		TriggerUnit1Name = root.GetAttrib("TriggerUnit1", TriggerUnit1Name);
		TriggerUnit2Name = root.GetAttrib("TriggerUnit2", TriggerUnit2Name);
		return true;
	}

	protected override EvaluateReturnCode EvaluateCore(FVisWorld visWorld)
	{
		if (visWorld == null)
		{
			return EvaluateReturnCode.EVALUATE_ERROR;
		}
		// Only a null world is an error. A blank name or a unit that is not found gives
		// EVALUATE_NOT_MET, so a missing unit counts as not met rather than as an error.
		if (string.IsNullOrEmpty(TriggerUnit1Name))
		{
			return EvaluateReturnCode.EVALUATE_NOT_MET;
		}
		FVisUnit unit1 = visWorld.GetUnitByTriggerName(TriggerUnit1Name);
		if (unit1 == null)
		{
			return EvaluateReturnCode.EVALUATE_NOT_MET;
		}
		if (string.IsNullOrEmpty(TriggerUnit2Name))
		{
			return EvaluateReturnCode.EVALUATE_NOT_MET;
		}
		FVisUnit unit2 = visWorld.GetUnitByTriggerName(TriggerUnit2Name);
		if (unit2 == null)
		{
			return EvaluateReturnCode.EVALUATE_NOT_MET;
		}
		
		FPoint2 unit1Position = unit1.GetTilePosition();
		FPoint2 unit2Position = unit2.GetTilePosition();
		// This is the Manhattan distance over x and z. Units at (2,5) and (4,1) give |2-4| + |5-1|
		// = 6, so a diagonal step counts as two.
		int distance = Math.Abs(unit1Position.x - unit2Position.x) + Math.Abs(unit1Position.z - unit2Position.z);

		return EvaluateFloatCount(distance, Operator, Value1, Value2);
	}
	
	/// <summary>
	/// The write order must match the read order in LoadInternal: TriggerUnit1Name, then
	/// TriggerUnit2Name.
	/// </summary>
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
	
	public override string DebugInfo(FVisWorld visWorld)
	{
		if (visWorld == null)
		{
			return "No vis world";
		}
		if (string.IsNullOrEmpty(TriggerUnit1Name))
		{
			return "No Unit1 name";
		}
		FVisUnit unit1 = visWorld.GetUnitByTriggerName(TriggerUnit1Name);
		if (unit1 == null)
		{
			return string.Format("Unit1 '{0}' not found", TriggerUnit1Name);
		}
		if (string.IsNullOrEmpty(TriggerUnit2Name))
		{
			return "No Unit2 name";
		}
		FVisUnit unit2 = visWorld.GetUnitByTriggerName(TriggerUnit2Name);
		if (unit2 == null)
		{
			return string.Format("Unit2 '{0}' not found", TriggerUnit2Name);
		}
		
		FPoint2 unit1Position = unit1.GetTilePosition();
		FPoint2 unit2Position = unit2.GetTilePosition();
		// Keep this formula in step with EvaluateCore, or the debug text will show a different
		// distance from the one evaluated.
		int distance = Math.Abs(unit1Position.x - unit2Position.x) + Math.Abs(unit1Position.z - unit2Position.z);
		return string.Format("Distance is {0}, {1}", distance, EvaluateDebugInfo(distance, Operator, Value1, Value2));
	}
}
