/// <summary>
/// Waits a number of frames.
/// </summary>
public class FEntityActionDelayFrame : FEntityAction
{
	protected int mFrames;
	protected int mFramesLeft;

	public FEntityActionDelayFrame(int frames)
	{
		mFrames = frames;
	}

	public override void Start(object target)
	{
		base.Start(target);
		mFramesLeft = mFrames;
	}

	public override bool Update(float dt)
	{
		// This is a post-decrement: with 2 frames the calls return false, false, then true, and a
		// count of 0 or less finishes at the first Update.
		return mFramesLeft-- <= 0;
	}
}
