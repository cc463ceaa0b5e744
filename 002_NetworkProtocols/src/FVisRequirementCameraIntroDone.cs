/// <summary>
/// Matches only after the camera intro has finished and the player turn overlay has been shown.
/// </summary>
public class FVisRequirementCameraIntroDone : FVisRequirement
{
	public FVisRequirementCameraIntroDone() : base()
	{
	}

	protected override EvaluateReturnCode EvaluateCore(FVisWorld visWorld)
	{
		// Get out if passed a null vis world.
		if (visWorld == null || visWorld.PageVisWorld == null)
		{
			return EvaluateReturnCode.EVALUATE_ERROR;
		}
		
		bool cameraIntroDone = visWorld.CameraIntroDone;
		if (cameraIntroDone == false)
		{
			return EvaluateReturnCode.EVALUATE_NOT_MET;
		}

		// Additionally, wait for the "player turn" overlay to be done as well.
		bool isPlayerOverlayShown = visWorld.PageVisWorld.PlayerTurnShown;
		if (!isPlayerOverlayShown)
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
		// This reports idle state and pending commands rather than the intro or overlay state.
		return string.Format("Vis world reports {0}, {1} pending commands", visWorld.AllIdle, visWorld.VisCommandQueue.PendingVisCommands.Count);
	}
}
