/// <summary>
/// Interface declaration of an object that allows animation of properties
/// </summary>
public interface IEntity
{
	/// <summary>
	/// Adds the action to the play/queue list
	/// </summary>
	/// <param name="action">Action.</param>
	void AddAction(FEntityAction action);
	/// <summary>
    /// Safely remove the action from the playing/queued list.
    /// </summary>
    /// <param name="action">Action.</param>
    void RemoveAction(FEntityAction action);

	/// <summary>
	/// Causes an object to play an animation by clip's name.
	/// </summary>
	/// <param name="name">Name of the animation clip to play.</param>
	/// <param name="recursive">Pass <c>true</c> to cause all child <see cref="IEntity"/>'s to also play the animation.</param>
	float PlayAnim(string name, bool recursive);
	/// <summary>
	/// Get the length in seconds of an animation clip by it's name.
	/// </summary>
	/// <param name="name">Name of the animation clip to find the length of.</param>
	float GetAnimLength(string name, bool recursive);

    /// <summary>
    /// Selects by integer animation type rather than clip name, and returns an FAnimState instead
    /// of a float. The responder's FireTag, FireLoopTag and FireEndTag calls identify the state by
    /// its ID.
    /// </summary>
    FAnimState PlayAnimType(int animType, float animSpeed, bool recursive, IAnimTagResponder responder);
}
