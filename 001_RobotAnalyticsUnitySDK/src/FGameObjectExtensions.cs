using System;
using System.Collections.Generic;
using UnityEngine;

public static class FGameObjectExtensions
{
	/// <summary>
	/// A copy of the object (its components and children) placed at the given position.
	/// </summary>
	public static GameObject Clone(this GameObject go, Vector3 position)
	{
		GameObject copy = UnityEngine.Object.Instantiate(go, position, go.transform.rotation);
		copy.name = go.name;
		return copy;
	}

	/// <summary>
	/// Plays the named clip on the object's Animation (stopping its others, as Animation.Play does),
	/// from the given normalised time when it is 0 or more, else from the start; returns the clip's
	/// length, 0 when there is no such clip.
	/// </summary>
	public static float PlayAnim(this GameObject go, string name, float speed = 1f, bool crossFade = false, float startTimeNormalized = -1f)
	{
		Animation animation = go.GetComponentInChildren<Animation>();
		AnimationState state = animation != null ? animation[name] : null;
		if (state == null)
		{
			return 0f;
		}
		if (crossFade)
		{
			animation.CrossFade(name);
		}
		else
		{
			animation.Play(name);
		}
		state.speed = speed;
		state.normalizedTime = startTimeNormalized >= 0f ? startTimeNormalized : 0f;
		return state.length;
	}

	/// <summary>
	/// Sets the speed of every clip of the object's Animation.
	/// </summary>
	public static void SetAnimSpeed(this GameObject go, float speed)
	{
		Animation animation = go.GetComponentInChildren<Animation>();
		if (animation != null)
		{
			foreach (AnimationState state in animation)
			{
				state.speed = speed;
			}
		}
	}

	public static GameObject Clone(this GameObject go)
	{
		return go.Clone(go.transform.position);
	}

	public static GameObject Clone(this GameObject go, Vector3 position, Quaternion rotation)
	{
		GameObject copy = go.Clone(position);
		copy.transform.rotation = rotation;
		return copy;
	}

	public static T GetOrCreateComponent<T>(this GameObject go) where T : Component
	{
		T component = go.GetComponent<T>();
		return (component != null) ? component : go.AddComponent<T>();
	}

	/// <summary>
	/// The first component of the type in the object or its children, inactive ones included;
	/// with a name, only on an object of that name.
	/// </summary>
	public static T GetComponentInChildrenWithInactive<T>(this GameObject go, string name = null) where T : Component
	{
		foreach (T component in go.GetComponentsInChildren<T>(true))
		{
			if (string.IsNullOrEmpty(name) || component.name == name)
			{
				return component;
			}
		}
		return null;
	}

	public static GameObject GetParentGameObject(this GameObject go)
	{
		Transform parent = go.transform.parent;
		return (parent != null) ? parent.gameObject : null;
	}

	public static bool HasAncestor(this GameObject go, GameObject ancestor)
	{
		return ancestor != null && go.transform.IsChildOf(ancestor.transform);
	}

	/// <summary>
	/// A direct child of that name.
	/// </summary>
	public static GameObject FindFirstChild(this GameObject go, string name)
	{
		foreach (Transform child in go.transform)
		{
			if (child.name == name)
			{
				return child.gameObject;
			}
		}
		return null;
	}

	/// <summary>
	/// The object itself or its first descendant (depth first) of that name.
	/// </summary>
	public static GameObject FindFirstRecursive(this GameObject go, string name)
	{
		Transform found = FindBoneRecursive(go, name);
		return (found != null) ? found.gameObject : null;
	}

	public static Transform FindBoneRecursive(this GameObject go, string name)
	{
		if (go.name == name)
		{
			return go.transform;
		}
		foreach (Transform child in go.transform)
		{
			Transform found = FindBoneRecursive(child.gameObject, name);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	public static void ApplyFunctionRecursive(this GameObject go, Action<GameObject> function)
	{
		function(go);
		foreach (Transform child in go.transform)
		{
			ApplyFunctionRecursive(child.gameObject, function);
		}
	}

	public static void SetLayerRecursive(this GameObject go, int layer)
	{
		ApplyFunctionRecursive(go, (GameObject o) => o.layer = layer);
	}

	/// <summary>
	/// Hangs the attachment under the bone of that name (the object itself when there is none).
	/// </summary>
	public static GameObject AddAttachment(this GameObject go, string boneName, GameObject attachment)
	{
		if (attachment == null)
		{
			return null;
		}
		GameObject bone = string.IsNullOrEmpty(boneName) ? null : go.FindFirstRecursive(boneName);
		AddAttachment((bone != null ? bone : go).transform, attachment);
		return attachment;
	}

	/// <summary>
	/// A copy of the prefab at the path (or the one named on the given prefab's hierarchy) hung
	/// under the bone.
	/// </summary>
	public static GameObject AddAttachment(this GameObject go, string boneName, string prefabName, GameObject sourcePrefab = null, bool keepWorldPosition = false)
	{
		GameObject attachment = FUtil.ClonePrefab(prefabName, Vector3.zero);
		if (attachment == null)
		{
			return null;
		}
		GameObject bone = string.IsNullOrEmpty(boneName) ? null : go.FindFirstRecursive(boneName);
		Transform parent = (bone != null ? bone : go).transform;
		if (keepWorldPosition)
		{
			attachment.transform.SetParent(parent, true);
		}
		else
		{
			AddAttachment(parent, attachment);
		}
		return attachment;
	}

	public static void AddAttachment(this GameObject bone, GameObject attachment)
	{
		AddAttachment(bone.transform, attachment);
	}

	public static void AddAttachment(this Transform bone, GameObject attachment)
	{
		attachment.transform.parent = bone;
		attachment.transform.localPosition = Vector3.zero;
		attachment.transform.localRotation = Quaternion.identity;
	}

	/// <summary>
	/// Places the attachment where the object stands without parenting it.
	/// </summary>
	public static void AddAttachmentPositionOnly(this GameObject go, GameObject attachment)
	{
		if (attachment != null)
		{
			attachment.transform.position = go.transform.position;
		}
	}

	/// <summary>
	/// Binds a skinned attachment to the object's skeleton: it is parented to the object and a
	/// tracker remembers the slot and bones it was bound with, so it can be taken off again.
	/// </summary>
	public static GameObject AddSkinnedAttachment(this GameObject go, GameObject attachment, string attachToMeshName, string slotName, List<string> boneNames)
	{
		if (attachment == null)
		{
			return null;
		}
		attachment.transform.parent = go.transform;
		attachment.transform.localPosition = Vector3.zero;
		attachment.transform.localRotation = Quaternion.identity;
		FSkeletonRemapTracker tracker = attachment.GetOrCreateComponent<FSkeletonRemapTracker>();
		tracker.Target = go;
		tracker.SlotName = slotName;
		if (boneNames != null)
		{
			tracker.BoneNames = new List<string>(boneNames);
		}
		return attachment;
	}

	public static GameObject AddSkinnedAttachment(this GameObject go, string prefabName, string attachToMeshName, string slotName, List<string> boneNames)
	{
		return AddSkinnedAttachment(go, FUtil.ClonePrefab(prefabName, go.transform.position), attachToMeshName, slotName, boneNames);
	}

	public static void AddSkinnedAttachmentTag(this GameObject go, string tag)
	{
		go.GetOrCreateComponent<FSkeletonRemapTracker>().AddTag(tag);
	}

	/// <summary>
	/// True for the holder object a flipped (left facing) tree is built in: it carries the mirror
	/// as a negative x scale.
	/// </summary>
	public static bool IsFlippedHolderObject(this GameObject go)
	{
		return go.transform.localScale.x < 0f;
	}

	public static void IgnoreCollisionRecursive(this GameObject go, GameObject other, bool ignore)
	{
		foreach (Collider a in go.GetComponentsInChildren<Collider>())
		{
			foreach (Collider b in other.GetComponentsInChildren<Collider>())
			{
				Physics.IgnoreCollision(a, b, ignore);
			}
		}
	}

	// materials ---------------------------------------------------------------------------------

	static void ForEachMaterial(GameObject go, Action<Material> action, string materialName = null)
	{
		foreach (Renderer renderer in go.GetComponentsInChildren<Renderer>(true))
		{
			foreach (Material material in renderer.materials)
			{
				if (material != null && (string.IsNullOrEmpty(materialName) || material.name.StartsWith(materialName)))
				{
					action(material);
				}
			}
		}
	}

	public static void SetMaterialColorRecursive(this GameObject go, string propertyName, Color color, string materialName = null)
	{
		ForEachMaterial(go, (Material m) => m.SetColor(propertyName, color), materialName);
	}

	public static void SetMaterialTintColorRecursive(this GameObject go, Color color)
	{
		ForEachMaterial(go, (Material m) => m.SetColor("_TintColor", color));
	}

	public static void SetMaterialFloatRecursive(this GameObject go, string propertyName, float value)
	{
		ForEachMaterial(go, (Material m) => m.SetFloat(propertyName, value));
	}

	public static void SetMaterialAlphaRecursive(this GameObject go, float alpha)
	{
		ForEachMaterial(go, (Material m) => { Color c = m.color; c.a = alpha; m.color = c; });
	}

	public static void SetAlphaRecursive(this GameObject go, float alpha, bool enable = false)
	{
		if (enable)
		{
			go.SetActive(true);
		}
		SetMaterialAlphaRecursive(go, alpha);
	}

	public static void SetMaterialRenderQueueRecursive(this GameObject go, int renderQueue)
	{
		ForEachMaterial(go, (Material m) => m.renderQueue = renderQueue);
	}

	/// <summary>
	/// Materials named like the old one (by their start) are replaced by the one loaded from the path.
	/// </summary>
	public static void ReplaceMaterialRecursive(this GameObject go, string oldMaterial, string newMaterial)
	{
		Material replacement = Resources.Load<Material>(newMaterial);
		if (replacement == null)
		{
			return;
		}
		foreach (Renderer renderer in go.GetComponentsInChildren<Renderer>(true))
		{
			Material[] materials = renderer.materials;
			for (int i = 0; i < materials.Length; i++)
			{
				if (materials[i] != null && materials[i].name.StartsWith(oldMaterial))
				{
					materials[i] = replacement;
				}
			}
			renderer.materials = materials;
		}
	}

	public static void ReplaceTextureRecursive(this GameObject go, string oldTexture, string newTexture)
	{
		Texture replacement = Resources.Load<Texture>(newTexture);
		if (replacement == null)
		{
			return;
		}
		ForEachMaterial(go, (Material m) =>
		{
			if (m.mainTexture != null && m.mainTexture.name == oldTexture)
			{
				m.mainTexture = replacement;
			}
		});
	}

	/// <summary>
	/// Gives every renderer back the materials the prefab's renderer of the same name has.
	/// </summary>
	public static void ResetMaterialsRecursive(this GameObject go, GameObject prefab)
	{
		if (prefab == null)
		{
			return;
		}
		Renderer[] source = prefab.GetComponentsInChildren<Renderer>(true);
		foreach (Renderer renderer in go.GetComponentsInChildren<Renderer>(true))
		{
			foreach (Renderer original in source)
			{
				if (original.name == renderer.name)
				{
					renderer.materials = (Material[])original.materials.Clone();
					break;
				}
			}
		}
	}

	/// <summary>
	/// Fades every material's alpha from the start value to the end value over the time.
	/// </summary>
	public static void FadeAlphaRecursive(this GameObject go, float time, float from, float to = 1.0f)
	{
		FMaterialAlphaFader.Begin(go, time, from, to, false);
	}

	/// <summary>
	/// Fades out like FadeAlphaRecursive and deactivates the object at the end.
	/// </summary>
	public static void FadeAlphaRecursiveAndDisable(this GameObject go, float time, float to)
	{
		FMaterialAlphaFader.Begin(go, time, 1.0f, to, true);
	}

	public static void StopAllMaterialHelperTweens(this GameObject go)
	{
		foreach (FMaterialAlphaFader fader in go.GetComponents<FMaterialAlphaFader>())
		{
			UnityEngine.Object.Destroy(fader);
		}
	}

	public static FFadeLifespan FadeLifespan(this GameObject go, float delay, float fadeTime, float linger, bool scaleOut = false, Action onFadeStart = null, Action onDestroy = null)
	{
		FFadeLifespan lifespan = go.AddComponent<FFadeLifespan>();
		lifespan.FadeDelay = delay;
		lifespan.FadeTime = fadeTime;
		lifespan.Linger = linger;
		lifespan.ScaleOut = scaleOut;
		lifespan.OnFadeStart = onFadeStart;
		lifespan.OnDestroyed = onDestroy;
		return lifespan;
	}

	// particles -----------------------------------------------------------------------------------

	public static void PlayParticleSystemsAndTrailsRecursive(this GameObject go)
	{
		foreach (ParticleSystem system in go.GetComponentsInChildren<ParticleSystem>(true))
		{
			system.Play();
		}
		foreach (TrailRenderer trail in go.GetComponentsInChildren<TrailRenderer>(true))
		{
			trail.enabled = true;
		}
	}

	/// <summary>
	/// Stops emitting; with a time of 0 or more the object is destroyed once that time has passed.
	/// </summary>
	public static void StopParticleSystemsAndTrailsRecursive(this GameObject go, float destroyAfter)
	{
		foreach (ParticleSystem system in go.GetComponentsInChildren<ParticleSystem>(true))
		{
			system.Stop();
		}
		if (destroyAfter >= 0f)
		{
			UnityEngine.Object.Destroy(go, destroyAfter);
		}
	}

	/// <summary>
	/// Clears what the systems and trails emitted; with play they start again.
	/// </summary>
	public static void ResetParticleSystemsAndTrailsRecursive(this GameObject go, bool play = true)
	{
		foreach (ParticleSystem system in go.GetComponentsInChildren<ParticleSystem>(true))
		{
			system.Clear();
			if (play)
			{
				system.Play();
			}
			else
			{
				system.Stop();
			}
		}
		foreach (TrailRenderer trail in go.GetComponentsInChildren<TrailRenderer>(true))
		{
			trail.Clear();
		}
	}

	// animation -----------------------------------------------------------------------------------

	public static float PlayAnimRecursive(this GameObject go, string name, float speed, bool crossFade, float startTimeNormalized)
	{
		float length = 0f;
		foreach (Animation animation in go.GetComponentsInChildren<Animation>(true))
		{
			length = Mathf.Max(length, animation.gameObject.PlayAnim(name, speed, crossFade, startTimeNormalized));
		}
		return length;
	}

	public static float GetAnimLength(this GameObject go, string name)
	{
		Animation animation = go.GetComponentInChildren<Animation>();
		AnimationState state = (animation != null) ? animation[name] : null;
		return (state != null) ? state.length / Mathf.Max(Mathf.Abs(state.speed), 0.0001f) : 0f;
	}

	public static float GetAnimClipLength(this GameObject go, string name)
	{
		Animation animation = go.GetComponentInChildren<Animation>();
		AnimationState state = (animation != null) ? animation[name] : null;
		return (state != null) ? state.length : 0f;
	}

	/// <summary>
	/// True when the clip is not playing (any more), or has run to its end.
	/// </summary>
	public static bool HasAnimEnded(this GameObject go, string name)
	{
		Animation animation = go.GetComponentInChildren<Animation>();
		AnimationState state = (animation != null) ? animation[name] : null;
		return state == null || !state.enabled || state.normalizedTime >= 1f;
	}
}

/// <summary>
/// Tweens the alpha of an object's materials (FGameObjectExtensions.FadeAlphaRecursive).
/// </summary>
public class FMaterialAlphaFader : MonoBehaviour
{
	float mTime;
	float mFrom;
	float mTo;
	float mElapsed;
	bool mDisable;

	public static FMaterialAlphaFader Begin(GameObject go, float time, float from, float to, bool disable)
	{
		go.StopAllMaterialHelperTweens();
		if (!disable)
		{
			go.SetActive(true);
		}
		FMaterialAlphaFader fader = go.AddComponent<FMaterialAlphaFader>();
		fader.mTime = time;
		fader.mFrom = from;
		fader.mTo = to;
		fader.mDisable = disable;
		go.SetMaterialAlphaRecursive(from);
		return fader;
	}

	void Update()
	{
		mElapsed += Time.deltaTime;
		float t = (mTime > 0f) ? Mathf.Clamp01(mElapsed / mTime) : 1f;
		gameObject.SetMaterialAlphaRecursive(Mathf.Lerp(mFrom, mTo, t));
		if (t >= 1f)
		{
			if (mDisable)
			{
				gameObject.SetActive(false);
			}
			Destroy(this);
		}
	}
}
