/// <summary>
/// Interface for objects that should react to animation tags in <see cref="FAnimState"/>.
/// </summary>
public interface IAnimTagResponder
{
	/// <summary>
	/// Called when an animation tag fires for a specific <see cref="FAnimState"/> ID.
	/// </summary>
	/// <param name="tag">The fired tag.</param>
	/// <param name="actionID">The AnimState's ID.</param>
	void FireTag(FAnimTag tag, int actionID);

	/// <summary>
	/// Invoked when an <see cref="FAnimState"/> reaches the end of its animation, and starts playing another.
	/// </summary>
	/// <param name="actionID">The AnimState's ID.</param>
	void FireLoopTag(int actionID);

	/// <summary>
	/// Invoked when an <see cref="FAnimState"/> reaches the end of its animation and stops playing.
	/// </summary>
	/// <param name="actionID">The AnimState's ID.</param>
	void FireEndTag(int actionID);
}
