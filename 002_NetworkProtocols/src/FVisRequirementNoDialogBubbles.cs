/// <summary>
/// Met when FApp.PageVisWorld reports no dialog bubbles, and not met while it has any. A null vis
/// world, a null trigger list or a missing page gives EVALUATE_ERROR, though the bubble check reads
/// the application page rather than the visWorld argument. DebugInfo reports the same state.
/// </summary>
public class FVisRequirementNoDialogBubbles : FVisRequirement
{
	public FVisRequirementNoDialogBubbles() : base()
	{
	}
	
	protected override EvaluateReturnCode EvaluateCore(FVisWorld visWorld)
	{
		// Get out if passed a null vis world or trigger list.
		if ((visWorld == null) || (visWorld.Triggers == null))
		{
			return EvaluateReturnCode.EVALUATE_ERROR;
		}

		FPageVisWorld page = FApp.PageVisWorld;
		if (page == null)
		{
			return EvaluateReturnCode.EVALUATE_ERROR;
		}

		if (page.HasDialogBubbles)
        {
            return EvaluateReturnCode.EVALUATE_NOT_MET;
        }

        return EvaluateReturnCode.EVALUATE_MET;
	}
	
	public override string DebugInfo(FVisWorld visWorld)
	{
		if (visWorld == null)
		{
			return "No vis world";
		}

        if (FApp.PageVisWorld == null)
        {
            return "No PageVisWorld";
        }

        if (FApp.PageVisWorld.HasDialogBubbles)
        {
            return "PageVisWorld HAS dialog bubbles";            
        }
        return "PageVisWorld DOES NOT have dialog bubbles";
	}
}
