using System.Collections.Generic;

/// <summary>
/// What a content walk (FPreloadHelpers) found: each asset reference once, in the order found,
/// and whether some references could not be followed. The flags choose how deep the walk goes.
/// </summary>
public class FContentWalkResults
{
	public List<FContentWalkObject> mWalkedObjects = new List<FContentWalkObject>();
	protected HashSet<string> mWalkedKeys = new HashSet<string>();

	public bool WalkIntoGOTrees = true;
	public bool CastCardPreloadPass = false;
	public bool WalkUnitSoundSets = true;

	/// <summary>
	/// Set when the walk met content it cannot follow (scripted effects, projectiles ...).
	/// </summary>
	public bool Incomplete = false;

	public bool AddWalkObject(string reference, FContentWalkObject.eType type, string source)
	{
		if (string.IsNullOrEmpty(reference) || !mWalkedKeys.Add(type + ":" + reference))
		{
			return false;
		}
		mWalkedObjects.Add(new FContentWalkObject(reference, type, source));
		return true;
	}
}
