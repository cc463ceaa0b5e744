using UnityEngine;

/// <summary>
/// Moves a node along an FAnimToCurveHelper's curves for a duration: the position curves scale by
/// the given extent from the start position, scale and alpha are set directly. Without curves the
/// node just fades out in place.
/// </summary>
public class FEntityActionFNodeAnimation : FEntityAction
{
	protected FAnimToCurveHelper mCurves;
	protected float mDuration;
	protected Vector2 mStartPosition;
	protected Vector2 mExtent;
	protected float mElapsed;

	public FEntityActionFNodeAnimation(FAnimToCurveHelper curves, float duration, Vector2 startPosition, Vector2 extent)
	{
		mCurves = curves;
		mDuration = duration;
		mStartPosition = startPosition;
		mExtent = extent;
	}

	public override void Start(object target)
	{
		base.Start(target);
		mElapsed = 0f;
	}

	public override bool Update(float dt)
	{
		mElapsed += dt;
		float t = (mDuration > 0f) ? Mathf.Clamp01(mElapsed / mDuration) : 1f;
		FNode node = mTarget as FNode;
		if (node != null)
		{
			if (mCurves != null)
			{
				node.Position = mStartPosition + new Vector2(mCurves.PositionX.Evaluate(t) * mExtent.x, mCurves.PositionY.Evaluate(t) * mExtent.y);
				node.Scale = mCurves.Scale.Evaluate(t);
				node.Alpha = mCurves.Alpha.Evaluate(t);
			}
			else
			{
				node.Position = mStartPosition;
				node.Scale = 1f;
				node.Alpha = 1f - t;
			}
		}
		return t >= 1f;
	}
}
