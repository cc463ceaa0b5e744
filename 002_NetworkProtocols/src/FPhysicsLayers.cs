/*
 * Resolves the Layers enum names to Unity layer indices and precomputes a collision mask for each
 * Unity layer from the physics settings, storing both in static arrays. Init must run before any
 * getter, since the arrays stay null until then and every lookup indexes them directly.
 */
using System;

using UnityEngine;

/// <summary>
/// The project's physics layers by name, in the order of their indices.
/// </summary>
public enum Layers
{
	Default,
	TransparentFX,
	IgnoreRaycast,
	Water,
	UI,
	Ground,
	Hero,
	Unit,
	Obstacles,
	Gibs
}

public class FPhysicsLayers
{
	protected const int cLayerMax = 32;
	/// <summary>
	/// Indexed by enum value; holds the LayerMask.NameToLayer result for each name.
	/// </summary>
	protected static int[] mLayerIndices;
	/// <summary>
	/// One entry per Unity layer, with bit j set when layer i collides with layer j.
	/// </summary>
	protected static int[] mLayerCollisionMasks;
	
	public static int DefaultIndex { get { return mLayerIndices[(int)Layers.Default]; } }
	public static int TransparentFXIndex { get { return mLayerIndices[(int)Layers.TransparentFX]; } }
	public static int IgnoreRaycastIndex { get { return mLayerIndices[(int)Layers.IgnoreRaycast]; } }
	public static int WaterIndex { get { return mLayerIndices[(int)Layers.Water]; } }
	public static int UIIndex { get { return mLayerIndices[(int)Layers.UI]; } }
	public static int GroundIndex { get { return mLayerIndices[(int)Layers.Ground]; } }
    public static int HeroIndex { get { return mLayerIndices[(int)Layers.Hero]; } }
	public static int UnitIndex { get { return mLayerIndices[(int)Layers.Unit]; } }
    public static int ObstaclesIndex { get { return mLayerIndices[(int)Layers.Obstacles]; } }

    public static int GetLayerIndex(Layers layer)
	{
		return mLayerIndices[(int)layer];
	}

	/// <summary>
	/// E.g. a layer at index 8 gives 1 &lt;&lt; 8 = 256.
	/// </summary>
	public static int GetLayerMask(Layers layer)
	{
		return 1 << GetLayerIndex(layer);
	}

	public static int GetLayerCollisionMask(Layers layer)
	{
		return GetLayerCollisionMaskByIndex(GetLayerIndex(layer));
	}

	public static int GetLayerCollisionMaskByIndex(int index)
	{
		return mLayerCollisionMasks[index];
	}

	public static void Init()
	{
		string[] layerNames = Enum.GetNames(typeof(Layers));
		int layerNameCount = layerNames.Length;
		mLayerIndices = new int[layerNameCount];

		for (int i = 0; i < layerNameCount; i++)
		{
			// An enum member cannot contain a space, so the Unity layer name "Ignore Raycast" is
			// substituted.
			string layerName = layerNames[i] == Layers.IgnoreRaycast.ToString() ? "Ignore Raycast" : layerNames[i];
			mLayerIndices[i] = LayerMask.NameToLayer(layerName);
		}

		mLayerCollisionMasks = new int[cLayerMax];
		for (int i = 0; i < cLayerMax; i++)
		{
			int mask = 0;
			for (int j = 0; j < cLayerMax; j++)
			{
				// The full 32x32 grid is queried, so a mask can include layers outside the enum.
				if (!Physics.GetIgnoreLayerCollision(i, j))
				{
					mask |= 1 << j;
				}
			}
			mLayerCollisionMasks[i] = mask;
		}
	}

}
