/// <summary>
/// A rewards page step that shows one reward card's progress.
/// </summary>
public class FEntityActionRewardCardDesc : FEntityActionDesc
{
	public FRewardCardInfo RewardCardInfo;
}
