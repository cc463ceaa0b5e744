using System.Xml;
using UnityEngine;

/// <summary>
/// A named visual effect played where something hits: its spawn tag (a prefab or GO tree, the bone
/// it hangs on, its lifespan) and a sound set, played at a point, on a target, or as a UI node.
/// Loaded from the impact effects data (see FImpactEffectManager): an ImpactEffect element with
/// Name and SoundSet, holding a Spawn element.
/// </summary>
public class FImpactEffect
{
	public string Name { get; protected set; }
	public string SoundSet { get; protected set; }
	public FAnimTagSpawn Spawn { get; protected set; }

	public bool LoadXml(XmlElement root)
	{
		Name = root.GetAttrib("Name", null);
		SoundSet = root.GetAttrib("SoundSet", null);
		XmlElement spawnElement = root["Spawn"];
		if (spawnElement != null)
		{
			Spawn = FAnimTag.CreateFromXml(spawnElement) as FAnimTagSpawn;
		}
		return !string.IsNullOrEmpty(Name);
	}

	protected GameObject CreateGameObject(Vector3 position, FGOTreeItemInterface item)
	{
		if (Spawn == null)
		{
			return null;
		}
		GameObject go = null;
		if (!string.IsNullOrEmpty(Spawn.GOTree))
		{
			FGOTreeInstance instance = FGOTreeManager.Build(Spawn.GOTree, item, FRandom.Generic, position);
			go = (instance != null) ? instance.Base : null;
		}
		else if (!string.IsNullOrEmpty(Spawn.PrefabName))
		{
			go = FUtil.ClonePrefab(Spawn.PrefabName, position);
		}
		if (go != null)
		{
			go.transform.position = position;
		}
		return go;
	}

	protected FVisObject Spawned(GameObject go, Vector3 position)
	{
		if (!string.IsNullOrEmpty(SoundSet) && FApp.SoundManager != null)
		{
			FApp.SoundManager.PlaySoundSetAtPoint(SoundSet, position);
		}
		if (go == null)
		{
			return null;
		}
		FVisObject visObject = new FVisObject(go);
		if (Spawn.Lifespan > 0f)
		{
			visObject.BeginFadeLifespan(Spawn.Lifespan, Spawn.LifespanFadeTime, Spawn.LifespanLingerTime);
		}
		return visObject;
	}

	public FVisObject SpawnAtPosition(Vector3 position)
	{
		return SpawnAtPosition(position, Quaternion.identity);
	}

	public FVisObject SpawnAtPosition(Vector3 position, Quaternion rotation)
	{
		GameObject go = CreateGameObject(position, null);
		if (go != null)
		{
			go.transform.rotation = rotation;
		}
		return Spawned(go, position);
	}

	/// <summary>
	/// With attachToWorld the object moves with the vis world.
	/// </summary>
	public FVisObject SpawnAtPosition(Vector3 position, bool attachToWorld)
	{
		GameObject go = CreateGameObject(position, null);
		if (go != null && attachToWorld && FApp.VisWorld != null)
		{
			go.transform.parent = FApp.VisWorld.gameObject.transform;
		}
		return Spawned(go, position);
	}

	/// <summary>
	/// On the target (the source when there is no target), hung on the spawn tag's bone when it
	/// names one, and turned to face away from the source.
	/// </summary>
	public FVisObject SpawnOnTarget(FVisObject source, FVisObject target)
	{
		FVisObject at = (target != null) ? target : source;
		if (at == null)
		{
			return null;
		}
		Vector3 position = at.Position;
		GameObject go = CreateGameObject(position, at);
		if (go != null)
		{
			if (Spawn != null && !string.IsNullOrEmpty(Spawn.SpawnAt) && at.GO != null)
			{
				at.GO.AddAttachment(Spawn.SpawnAt, go);
			}
			if (source != null && target != null)
			{
				Vector3 dir = target.Position - source.Position;
				dir.y = 0f;
				if (dir.sqrMagnitude > 0.0001f)
				{
					go.transform.rotation = Quaternion.LookRotation(dir);
				}
			}
		}
		return Spawned(go, position);
	}

	/// <summary>
	/// The effect as a UI node; it leaves its parent after the lifetime (kept when negative).
	/// </summary>
	public FNode SpawnNode(FNode parent, float lifetime)
	{
		if (Spawn == null || string.IsNullOrEmpty(Spawn.PrefabName))
		{
			return null;
		}
		FGameObjectNode node = new FGameObjectNode(Spawn.PrefabName);
		if (parent != null)
		{
			node.SetParent(parent);
		}
		if (lifetime > 0f)
		{
			node.AddAction(new FEntityActionSequence(new FEntityActionDelay(lifetime), new FEntityActionCallMethod(node.Unparent)));
		}
		return node;
	}

	public static void ProcessImpactEffectTag(FAnimTagImpactEffect tag, FVisObject source, FVisObject target)
	{
		if (tag == null)
		{
			return;
		}
		FImpactEffect effect = FImpactEffectManager.GetImpactEffect(tag.ImpactEffectName);
		if (effect != null)
		{
			effect.SpawnOnTarget(source, target);
		}
	}

	/// <summary>
	/// Places the tag's prefab or GO tree on the source (on its SpawnAt bone when named), offset
	/// and turned as given; it fades out after the tag's lifespan.
	/// </summary>
	public static FVisObject ProcessSpawnTagOnSource(FAnimTagSpawn tag, FVisObject source, FVisObject target, Vector3 offset, Quaternion rotation)
	{
		if (tag == null || source == null)
		{
			return null;
		}
		Vector3 position = source.Position + offset;
		GameObject go = null;
		if (!string.IsNullOrEmpty(tag.GOTree))
		{
			FGOTreeInstance instance = FGOTreeManager.Build(tag.GOTree, source, FRandom.Generic, position);
			go = (instance != null) ? instance.Base : null;
		}
		else if (!string.IsNullOrEmpty(tag.PrefabName))
		{
			go = FUtil.ClonePrefab(tag.PrefabName, position);
		}
		if (go == null)
		{
			return null;
		}
		go.transform.position = position;
		go.transform.rotation = source.Rotation * rotation;
		if (!string.IsNullOrEmpty(tag.SpawnAt) && source.GO != null)
		{
			source.GO.AddAttachment(tag.SpawnAt, go);
		}
		FVisObject visObject = new FVisObject(go);
		if (tag.Lifespan > 0f)
		{
			visObject.BeginFadeLifespan(tag.Lifespan, tag.LifespanFadeTime, tag.LifespanLingerTime);
		}
		return visObject;
	}
}
