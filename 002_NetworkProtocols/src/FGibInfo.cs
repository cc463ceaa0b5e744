using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The debris a breakable object throws: prefabs (or a gib loot table's picks) spawned around the
/// object and pushed out by an explosion force.
/// </summary>
[Serializable]
public class FGibInfo
{
	public List<GameObject> Gibs = new List<GameObject>();
	public string LootTableName;
	public Vector3 SpawnOffset = Vector3.zero;
	public float SpawnRadius = 0.5f;
	public float Scale = 1f;
	public float ExplosionForce = 300f;
	public float ExplosionRadius = 2f;
	public float ForceUpwardsOffset = 0.5f;
	public Vector3 Torque = Vector3.zero;

	public bool HasGibs
	{
		get { return Gibs.Count > 0 || !string.IsNullOrEmpty(LootTableName); }
	}

	public void SpawnGibs(GameObject source)
	{
		SpawnGibs(source, null, Vector3.zero, null, null);
	}

	/// <summary>
	/// The explosion centre sits behind the spawn point against the direction (or on the force
	/// target when one is given), so the gibs fly away from it.
	/// </summary>
	public void SpawnGibs(GameObject source, GameObject forceTarget, Vector3 dir, Color? xform1 = null, Color? xform2 = null)
	{
		if (source == null)
		{
			return;
		}
		List<GameObject> prefabs = new List<GameObject>(Gibs);
		if (!string.IsNullOrEmpty(LootTableName) && FApp.GibLootTableManager != null)
		{
			FGibLootTable table = FApp.GibLootTableManager.GetLootTable(LootTableName);
			if (table != null)
			{
				table.Evaluate(null, prefabs, FRandom.Generic);
			}
		}
		Vector3 center = source.transform.position + SpawnOffset;
		Vector3 explosionCenter = (forceTarget != null) ? forceTarget.transform.position : center - dir.normalized * SpawnRadius;
		foreach (GameObject prefab in prefabs)
		{
			if (prefab == null)
			{
				continue;
			}
			Vector3 position = center + new Vector3(FRandom.Generic.RangeFloat(-SpawnRadius, SpawnRadius), FRandom.Generic.RangeFloat(0f, SpawnRadius), FRandom.Generic.RangeFloat(-SpawnRadius, SpawnRadius));
			FGibManager.SpawnExplosionForce(source, prefab, position, source.transform.rotation, Scale, explosionCenter, ExplosionForce, ExplosionRadius, ForceUpwardsOffset, Torque, xform1, xform2);
		}
	}

	public void DrawSpawnGizmo(GameObject source)
	{
		if (source != null)
		{
			Gizmos.DrawWireSphere(source.transform.position + SpawnOffset, SpawnRadius);
		}
	}
}
