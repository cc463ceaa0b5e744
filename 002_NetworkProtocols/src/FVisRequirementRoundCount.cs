/// <summary>
/// Compares the vis world's RoundCount with the inherited Operator, Value1 and Value2, giving
/// EVALUATE_ERROR for a null world. DebugInfo prints the round together with the comparison text.
/// </summary>
public class FVisRequirementRoundCount : FVisRequirementTwoValueIntOperator
{
	public FVisRequirementRoundCount() : base()
	{
	}
	
	protected override EvaluateReturnCode EvaluateCore(FVisWorld visWorld)
	{
		if (visWorld == null)
		{
			return EvaluateReturnCode.EVALUATE_ERROR;
		}
		
		return EvaluateFloatCount(visWorld.RoundCount, Operator, Value1, Value2);
	}
	
	public override string DebugInfo(FVisWorld visWorld)
	{
		if (visWorld == null)
		{
			return "No vis world";
		}
		return string.Format("Round is {0}, {1}", visWorld.RoundCount, EvaluateDebugInfo(visWorld.RoundCount, Operator, Value1, Value2));
	}
}
