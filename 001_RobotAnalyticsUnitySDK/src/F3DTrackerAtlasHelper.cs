using System.Collections.Generic;

/// <summary>
/// The atlases one 3D-tracked item keeps in use; Release lets them go again.
/// </summary>
public class ExternalAtlasTrackingItem
{
	protected List<FAtlas> mAtlases = new List<FAtlas>();

	public void Increment(FAtlas atlas)
	{
		if (atlas != null)
		{
			atlas.UseCount++;
			mAtlases.Add(atlas);
		}
	}

	public void Release()
	{
		foreach (FAtlas atlas in mAtlases)
		{
			atlas.UseCount = System.Math.Max(0, atlas.UseCount - 1);
		}
		mAtlases.Clear();
	}
}

/// <summary>
/// While a 3D item is being built, the facet nodes that go on stage count their atlases on it.
/// </summary>
public static class F3DTrackerAtlasHelper
{
	public static ExternalAtlasTrackingItem CurrentExternalAtlasTrackingItem = null;

	public static void IncrementAtlas(FAtlas atlas)
	{
		if (CurrentExternalAtlasTrackingItem != null)
		{
			CurrentExternalAtlasTrackingItem.Increment(atlas);
		}
	}
}
