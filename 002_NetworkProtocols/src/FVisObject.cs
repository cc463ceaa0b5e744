/*
 * Wraps an optional Unity GameObject for a visual world object, and its members null-check GO so
 * calls do nothing once the object is gone. Animation goes through the PlayAnim overloads into one
 * method that lazily adds an FAnimRunner and registers this object as its tag responder. The
 * runner then calls back into FireTag, which routes sound, impact and spawn tags to the sound
 * manager and FImpactEffect. DelayedDispose destroys the GameObject and clears GO, after which
 * position reads fall back to a cached value.
 */
using System;
using UnityEngine;

public class FVisObject : FGOTreeItemInterface, IDelayedDispose, IAnimTagResponder
{
	/// <summary>
	/// Last value set through Position while GO existed; Position, Center and VisualHead return it
	/// once GO is null.
	/// </summary>
	private Vector3 mPositionCache = Vector3.zero;

	public FVisObject()
	{
	}
	public FVisObject(GameObject go)
	{
		GO = go;
	}
	public FVisWorld VisWorld
	{
		get; protected set;
	}

	public GameObject GO
	{
		get;
		set;
	}

	public float AnimSpeed
	{
		get; protected set;
	}

	public FAnimDef AnimDef
	{
		get; protected set;
	}

	public void OverrideAnimDef(FAnimDef animDef)
	{
		AnimDef = animDef;
	}

	public Vector3 Position
	{
		get
		{
			if (GO == null) return mPositionCache;
			return GO.transform.position;
		}
		set
		{
			if (GO == null) return;
			GO.transform.position = value;
			mPositionCache = value;
		}
	}

	public Vector3 Center
	{
		get
		{
			// Uses the first child found among VisualCenter, Bone_Pelvis, Bone_Body and
			// Bone_Master, in that order, and the root position if none exists; each read searches
			// the hierarchy again.
			if (GO == null) return mPositionCache;
			GameObject centerGO = GO.FindFirstRecursive("VisualCenter");
			if (centerGO != null)
			{
				return centerGO.transform.position;
			}
			centerGO = GO.FindFirstRecursive("Bone_Pelvis");
			if (centerGO != null)
			{
				return centerGO.transform.position;
			}
			centerGO = GO.FindFirstRecursive("Bone_Body");
			if (centerGO != null)
			{
				return centerGO.transform.position;
			}
			centerGO = GO.FindFirstRecursive("Bone_Master");
			if (centerGO != null)
			{
				return centerGO.transform.position;
			}
			return GO.transform.position;
		}
	}

	public Vector3 VisualHead
	{
		get
		{
			if (GO == null) return mPositionCache;
			GameObject headGO = GO.FindFirstRecursive("VisualHead");
			if (headGO != null)
			{
				return headGO.transform.position;
			}
			// Without a VisualHead marker the head falls back to the Center search chain.
			return Center;
		}
	}

	public Vector3 Forward
	{
		get
		{
			if (GO == null) return FUtil.Vec3Min;
			return GO.transform.forward;
		}
		set
		{
			if (GO == null) return;
			GO.transform.forward = value;
			GO.transform.rotation = Quaternion.LookRotation(Forward);
		}
	}

	public Quaternion Rotation
	{
		get
		{
			if (GO == null) return Quaternion.identity;
			return GO.transform.rotation;
		}
		set
		{
			if (GO == null) return;
			GO.transform.rotation = value;
		}
	}

	Color FGOTreeItemInterface.PlayerColor
	{
		get { throw new NotImplementedException(); }
	}

	Color FGOTreeItemInterface.PlayerColorB
	{
		get { throw new NotImplementedException(); }
	}

	Relationship FGOTreeItemInterface.Relationship
	{
		get { throw new NotImplementedException(); }
	}

	public virtual bool IsLeftFacing
	{
		get
		{
			return false;
		}
	}

	public virtual int CrystalVanityID
	{
		get
		{
			return 0;
		}
	}

	public virtual string VanitySuffix
	{
		get
		{
			return string.Empty;
		}
	}

	public virtual void Init()
	{
		// Only drops references; a GameObject still held is not destroyed here, that is done by
		// DelayedDispose.
		GO = null;
		VisWorld = null;
		AnimSpeed = 1f;
	}

	public FFadeLifespan BeginFadeLifespan(float delaySeconds, float fadeSeconds, float lingerSeconds = 0f)
	{
		if (GO == null) return null;
		// Each call adds a further FFadeLifespan component rather than reusing an existing one.
		FFadeLifespan lifespan = GO.AddComponent<FFadeLifespan>();
		lifespan.FadeDelay = delaySeconds;
		lifespan.FadeTime = fadeSeconds;
		lifespan.Linger = lingerSeconds;
		return lifespan;
	}

	public virtual void DelayedDispose()
	{
		if (GO == null) return;
		// Unparenting first takes the object out of its parent's hierarchy at once, since Unity's
		// Destroy only takes effect at the end of the frame; clearing GO then turns later calls,
		// including a second dispose, into no-ops.
		GO.transform.parent = null;
		UnityEngine.Object.Destroy(GO);
		GO = null;
	}

	public void SetForward(Vector3 f)
	{
		// Builds a yaw-only rotation: Angle is unsigned and the sign of the cross product's y
		// picks the side, e.g. f = (1,0,0) gives cross y = 1 and +90 degrees, while f = (-1,0,0)
		// gives cross y = -1 and -90 degrees.
		float desiredAngle = Vector3.Angle(Vector3.forward, f);
		float dot = Vector3.Cross(Vector3.forward, f).y;
		if (dot < 0f)
		{
			desiredAngle = -desiredAngle;
		}
		this.SetRotation(Quaternion.AngleAxis(desiredAngle, Vector3.up));
	}

	public void SetRotation(Quaternion q)
	{
		if (GO == null) return;
		GO.transform.rotation = q;
	}

	public void TurnOn()
	{
		if (GO != null)
		{
			GO.SetActive(true);
		}
	}

	public void TurnOff()
	{
		if (GO != null)
		{
			GO.SetActive(false);
		}
	}

	public void ProcessSpawnTag(FAnimTagSpawn spawnTag, FVisObject source, FVisObject target)
	{
		FImpactEffect.ProcessSpawnTagOnSource(spawnTag, source, target, Vector3.zero, Quaternion.identity);
	}

	public void ProcessImpactEffectTag(FAnimTagImpactEffect tag, FVisObject source, FVisObject target)
	{
		// When OnTarget is false, source and target are swapped before the effect is processed.
		if (tag.OnTarget)
		{
			FImpactEffect.ProcessImpactEffectTag(tag, source, target);
		}
		else
		{
			FImpactEffect.ProcessImpactEffectTag(tag, target, source);
		}
	}

	public void SetAnimSpeed(float speed)
	{
		if (GO == null) return;
		AnimSpeed = speed;
		GO.SetAnimSpeed(speed);
	}

	public bool PlayAnim(string animName, float animSpeed, int actionID, bool crossfade = true, float startAnimTimeNormalized = -1f)
	{
		int animType = FAnimDefManager.GetAnimTypeID(animName);

		return PlayAnim(animType, animSpeed, actionID, crossfade, startAnimTimeNormalized);
	}

	/// <summary>
	/// This overload always crossfades; the int overload below passes -1 as the entry index.
	/// </summary>
	public bool PlayAnim(AnimTypes animType, float animSpeed, int actionID)
	{
		return PlayAnim((int)animType, animSpeed, actionID, true);
	}

	public bool PlayAnim(int animType, float animSpeed, int actionID, bool crossfade, float startAnimTimeNormalized = -1f)
	{
		return PlayAnim(animType, -1, animSpeed, actionID, crossfade, startAnimTimeNormalized);
	}

	public bool PlayAnim(int animType, int optionalAnimEntryIndex, float animSpeed, int actionID, bool crossfade, float startAnimTimeNormalized = -1f)
	{
		if (GO == null || AnimDef == null) return false;

		// Check for the AnimSet before adding the animRunner to the GO. This way newly created GOs
		//	don't acquire the component.
		if (AnimDef.GetAnimSet(animType) == null)
		{
			return false;
		}

		// The runner is added once and receives AnimDef only at creation, so a later
		// OverrideAnimDef does not reach an existing runner; the tag responder is reassigned on
		// every call.
		FAnimRunner animRunner = GO.GetComponent<FAnimRunner>();
		if (animRunner == null)
		{
			animRunner = GO.AddComponent<FAnimRunner>();
			animRunner.AnimDef = AnimDef;
		}
		animRunner.TagResponder = this;

		FAnimState pinger = animRunner.PlayAnim(animType, optionalAnimEntryIndex, animSpeed, actionID, crossfade, startAnimTimeNormalized);

		if (pinger == null || animRunner.AnimEntry == null)
		{
			return false;
		}

		// AnimSpeed changes only after the runner has actually started an entry.
		AnimSpeed = animSpeed;

		Animator animator = GO.GetComponentInChildren<Animator>();
		if (animator != null)
		{
			// A child Animator, if present, is driven in parallel by a trigger named after the
			// chosen entry.
			animator.SetTrigger(animRunner.AnimEntry.Name);
		}

		return true;
	}

	public virtual void FireTag(FAnimTag tag, int actionID)
	{
		switch (tag.TagType)
		{
		case AnimTagTypes.Sound:
			FAnimTagSound soundTag = tag as FAnimTagSound;
			if (soundTag != null)
			{
				// The VO sound set is used when voice-over is enabled and the tag has one;
				// otherwise the plain set is used, and nothing plays if that is empty.
				string soundSetName = FApp.PlayerData.EnableVO && !string.IsNullOrEmpty(soundTag.SoundSetNameVO) ? soundTag.SoundSetNameVO : soundTag.SoundSetName;
				if (!string.IsNullOrEmpty(soundSetName))
				{
					PlaySoundSet(soundSetName);
				}
			}
			break;
		case AnimTagTypes.ImpactEffect:
			FAnimTagImpactEffect impactEffectTag = tag as FAnimTagImpactEffect;
			if (impactEffectTag != null)
			{
				// Tags fired by this object have no target, so null is passed as the target.
				ProcessImpactEffectTag(impactEffectTag, this, null);
			}
			break;
		case AnimTagTypes.Spawn:
			FAnimTagSpawn spawnTag = tag as FAnimTagSpawn;
			if (spawnTag != null)
			{
				ProcessSpawnTag(spawnTag, this, null);
			}
			break;
		default:
			break;
		}
	}

	public virtual void FireLoopTag(int actionID)
	{
	}

	public virtual void FireEndTag(int actionID)
	{
	}

	public bool PlaySoundSet(string soundSetName)
	{
		if( !FCoreUtil.Valid(soundSetName) || GO == null || GO.transform == null )
		{
			return false;
		}
		FApp.SoundManager.PlaySoundSetAtPoint(soundSetName, GO.transform.position);
		return true;
	}
}
