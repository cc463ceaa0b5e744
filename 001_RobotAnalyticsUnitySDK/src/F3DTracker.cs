using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sits on each object FNode.Make3D builds from a node tree and keeps that object tied to its
/// node: the trackers of the child nodes, the depths the parts are sorted by, and shader values
/// set on this object's materials alone. A tracker can be kept and refilled by the next build
/// (PrepForRecycle, then CleanUnRecycled drops the parts the build did not reuse).
/// </summary>
public class F3DTracker : MonoBehaviour
{
	public FNode Node;
	public List<F3DTracker> ChildTrackers = new List<F3DTracker>();
	public List<FRenderLayer> RenderLayers = new List<FRenderLayer>();
	public int LocalDepth;
	public int OffsetDepth;
	public bool Recycled;

	protected Dictionary<string, float> mShaderValues = new Dictionary<string, float>();

	/// <summary>
	/// Numbers this tracker and its children in tree order from the start depth plus OffsetDepth.
	/// </summary>
	public int UpdateDepths(int startDepth = 0)
	{
		LocalDepth = startDepth + OffsetDepth;
		int depth = LocalDepth + 1;
		foreach (F3DTracker child in ChildTrackers)
		{
			if (child != null)
			{
				depth = child.UpdateDepths(depth - child.OffsetDepth);
			}
		}
		return depth;
	}

	/// <summary>
	/// True when a dynamic font atlas the parts draw from was rebuilt; the stand-in renderer
	/// builds no font atlases, so never.
	/// </summary>
	public bool CheckForFontAtlasChanges3()
	{
		return false;
	}

	public void SetShaderValueUnique(string name, float value)
	{
		mShaderValues[name] = value;
	}

	public void PrepForRecycle()
	{
		Recycled = false;
		foreach (F3DTracker child in ChildTrackers)
		{
			if (child != null)
			{
				child.PrepForRecycle();
			}
		}
	}

	/// <summary>
	/// Destroys the child parts the last build did not mark as reused.
	/// </summary>
	public void CleanUnRecycled()
	{
		for (int i = ChildTrackers.Count - 1; i >= 0; i--)
		{
			F3DTracker child = ChildTrackers[i];
			if (child == null)
			{
				ChildTrackers.RemoveAt(i);
				continue;
			}
			if (!child.Recycled)
			{
				ChildTrackers.RemoveAt(i);
				Destroy(child.gameObject);
				continue;
			}
			child.CleanUnRecycled();
		}
	}
}
