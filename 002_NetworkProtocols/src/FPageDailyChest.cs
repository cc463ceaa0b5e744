using UnityEngine;

/// <summary>
/// A page showing a daily chest being opened; its resource bar is where the chest's rewards fly to
/// (FRewardRevealNode).
/// </summary>
public class FPageDailyChest : FUIPage
{
	protected FResourceNode mResourceNode;

	public FPageDailyChest(string name) : base(name)
	{
		mResourceNode = new FResourceNode(Name + ".ResourceNode", true);
		mResourceNode.SetParent(this);
	}

	public FResourceNode ResourceNode { get { return mResourceNode; } }
}
