using TangoSim;

/// <summary>
/// A reward card's progress as the rewards page shows it: how far it is, how much this game added
/// and how much it needs.
/// </summary>
public class FRewardCardInfo
{
	public FSimProtoCard mCard;
	public int mAddedProgress;
	public int mCurProgress;
	public int mTotalNeeded;
}
