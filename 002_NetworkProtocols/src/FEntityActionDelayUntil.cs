using System;

/// <summary>
/// Waits until its condition holds; the condition is checked once a frame.
/// </summary>
public class FEntityActionDelayUntil : FEntityAction
{
	protected Func<bool> mCondition;

	public FEntityActionDelayUntil(Func<bool> condition)
	{
		mCondition = condition;
	}

	public override bool Update(float dt)
	{
		return mCondition();
	}
}
