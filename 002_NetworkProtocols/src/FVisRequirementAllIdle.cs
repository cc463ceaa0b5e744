/*
 * The requirement is met only when the vis world reports all idle and its command queue holds no
 * pending commands. DebugInfo prints both values.
 */
using TangoSim;

public class FVisRequirementAllIdle : FVisRequirement
{
	public FVisRequirementAllIdle() : base()
	{
	}

	protected override EvaluateReturnCode EvaluateCore(FVisWorld visWorld)
	{
		if (visWorld == null)
		{
			return EvaluateReturnCode.EVALUATE_ERROR;
		}

		bool allIdle = visWorld.AllIdle;

		// A world that reports idle but has, say, 2 queued commands still counts as not idle.
		if (allIdle && (visWorld.VisCommandQueue.PendingVisCommands.Count > 0))
		{
			allIdle = false;
		}
		
		if (allIdle)
		{
			return EvaluateReturnCode.EVALUATE_MET;
		}
		else
		{
			return EvaluateReturnCode.EVALUATE_NOT_MET;
		}
	}
	
	public override string DebugInfo(FVisWorld visWorld)
	{
		if (visWorld == null)
		{
			return "No vis world";
		}
		return string.Format("Vis world reports {0}, {1} pending commands", visWorld.AllIdle, visWorld.VisCommandQueue.PendingVisCommands.Count);
	}
}
