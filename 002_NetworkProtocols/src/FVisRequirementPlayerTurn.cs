/// <summary>
/// Compares the vis world's TurnPlayerID with the inherited Operator, Value1 and Value2, giving
/// EVALUATE_ERROR for a null world. DebugInfo shows the ID together with the comparison's debug
/// text.
/// </summary>
public class FVisRequirementPlayerTurn : FVisRequirementTwoValueIntOperator
{
	public FVisRequirementPlayerTurn() : base()
	{
	}
	
	protected override EvaluateReturnCode EvaluateCore(FVisWorld visWorld)
	{
		if (visWorld == null)
		{
			return EvaluateReturnCode.EVALUATE_ERROR;
		}
		
		return EvaluateFloatCount(visWorld.TurnPlayerID, Operator, Value1, Value2);
	}

	
	public override string DebugInfo(FVisWorld visWorld)
	{
		if (visWorld == null)
		{
			return "No vis world";
		}
		return string.Format("Turn Player ID is {0}, {1}", visWorld.TurnPlayerID, EvaluateDebugInfo(visWorld.TurnPlayerID, Operator, Value1, Value2));
	}
}
