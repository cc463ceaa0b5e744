/*
 * Breaks a scene object apart in response to explosions and triggers. Awake makes every listed
 * part kinematic and moves the breakable parts into a set. The first hit runs Destruct once. It
 * releases PartsOnDestruct, optionally spawns a ReplacementPrefab at the same pose (which releases
 * its own PartsOnReplace and is marked destructed), destroys this object and throws destruct gibs.
 * NearbyExplosion then breaks off breakable parts inside the blast radius on the explosion's side,
 * and throws hit gibs according to HitGibsOnlyWhenNoBreakables. Released parts are unparented,
 * made dynamic and given a fade-out lifespan.
 */
using System;
using System.Collections.Generic;
using UnityEngine;



public class FDestructible : MonoBehaviour {
	[Tooltip("ReplacementPrefab is swapped in for this prefab on taking any damage")]
	public GameObject ReplacementPrefab;

	[Tooltip("Parts that are immmediately released when taking any damage")]
	public List<GameObject> PartsOnDestruct = new List<GameObject>();

	[Tooltip("Parts that will be released when this object is swapped in as a ReplacementPrefab for something else.")]
	public List<GameObject> PartsOnReplace = new List<GameObject>();

	[Tooltip("Parts that can be broken off gradually on damage.")]
	public List<GameObject> BreakableParts = new List<GameObject>();
  /// <summary>
  /// Breakable parts still attached, looked up by collider GameObject; each is removed as it breaks
  /// off, so it can be released only once.
  /// </summary>
  protected HashSet<GameObject> mBreakableParts = new HashSet<GameObject>();

	[Tooltip("Gibs thrown on first taking damage.")]
	public FGibInfo GibInfoDestruct;

	[Tooltip("Gibs thrown when taking additional hits, optionally only when no parts can be broken off.")]
	public FGibInfo GibInfoHit;

  [Tooltip("Determines whether GibInfoHit gibs are always used or only if there are no parts to break off.")]
	public bool HitGibsOnlyWhenNoBreakables = true;

  /// <summary>
  /// Makes Destruct run at most once. Replace also sets it, so a spawned replacement never
  /// destructs or spawns a further replacement.
  /// </summary>
  protected bool mDestructed = false;

	public void Awake() {
    SetPartsKinematic(PartsOnDestruct, true);
    SetPartsKinematic(PartsOnReplace, true);
    SetPartsKinematic(BreakableParts, true);

    for (int i = 0; i < BreakableParts.Count; ++i) {
      mBreakableParts.Add(BreakableParts[i]);
    }
    // After Awake only the set is used; the inspector list is no longer available.
    BreakableParts = null;
	}

  protected void SetPartsKinematic(List<GameObject> parts, bool kinematic) {
    for (int i = 0; i < parts.Count; ++i) {
      SetPartKinematic(parts[i], kinematic);
    }
  }

  protected void SetPartKinematic(GameObject go, bool kinematic) {
    // The callback skips null objects and objects without a Rigidbody, and sets isKinematic on the
    // rest.
    go.ApplyFunctionRecursive(
      (GameObject obj) => {
        if (obj == null) {
          return;
        }

        Rigidbody rigidbody = obj.GetComponent<Rigidbody>();
        if (rigidbody == null) {
          return;
        }

        rigidbody.isKinematic = kinematic;
      });
  }

  protected void ReleaseParts(List<GameObject> parts) {
    for (int i = 0; i < parts.Count; ++i) {
      ReleasePart(parts[i]);
    }
  }

  /// <summary>
  /// Thrown() is called even when the part stays in place. Otherwise the part is unparented, made
  /// dynamic and told its source object. It gets default fade settings (6 s delay, 0.5 s fade, 2 s
  /// linger, scale out) only if it has no FFadeLifespan, so settings on a prefab win.
  /// </summary>
  protected void ReleasePart(GameObject go) {
    if (go == null) {
      return;
    }

    FGibFXWhenThrown gibFXWhenThrown
      = go.GetComponent<FGibFXWhenThrown>();
    bool doReleasePart = true;
    if (gibFXWhenThrown != null) {
      gibFXWhenThrown.Thrown();

      if (gibFXWhenThrown.PartStaysInPlace) {
        doReleasePart = false;
      }
    }

    if (doReleasePart) {
      SetPartKinematic(go, false);

      go.transform.parent = null;

      FBreakableGib breakableGib = go.GetComponent<FBreakableGib>();
      if (breakableGib != null) {
        breakableGib.SetSource(gameObject);
      }

      FFadeLifespan fade = go.GetComponent<FFadeLifespan>();
      if (fade == null) {
        fade = go.AddComponent<FFadeLifespan>();
        fade.FadeDelay = 6.0f;
        fade.FadeTime = 0.5f;
        fade.Linger = 2.0f;
        fade.ScaleOut = true;
      }
    }
  }

  /// <summary>
  /// Called on a freshly cloned replacement, so it drops its replace-only parts and never runs
  /// Destruct itself.
  /// </summary>
  public void Replace() {
    ReleaseParts(PartsOnReplace);
    mDestructed = true;
  }

	public void NearbyExplosion(
		Vector3 explosionCenter,
    float radius,
    float force,
    bool skipDestruct = false) {

    // The replacement receives the same blast with skipDestruct, so it breaks its own parts and
    // throws hit gibs without destructing again.
    if (!skipDestruct) {
      FDestructible replacementDestructible = Destruct();
      if (replacementDestructible != null) {
        replacementDestructible.NearbyExplosion(
          explosionCenter, radius, force, skipDestruct: true);
      }
    }

    int releasedParts = 0;

    if (mBreakableParts.Count > 0) {
      Collider[] colliders = Physics.OverlapSphere(explosionCenter, radius);
      for (int i = 0; i < colliders.Length; ++i) {
        GameObject go = colliders[i].gameObject;
        if (!mBreakableParts.Contains(go)) {
          continue;
        }

        Vector3 partCenter;
        Rigidbody rigidbody = go.GetComponent<Rigidbody>();
        if (rigidbody != null) {
          partCenter = rigidbody.worldCenterOfMass;
        }
        else {
          partCenter = go.transform.position;
        }

        // A plane through this object's origin faces the explosion, and parts on the far side are
        // shielded. For example, with the blast along +x from the origin, a part whose centre lies
        // at negative x stays attached.
        Vector3 normal = explosionCenter - transform.position;
        normal.Normalize();
        var backPlane = new Plane(normal, transform.position);
        if (!backPlane.SameSide(partCenter, explosionCenter)) {
          continue;
        }

        mBreakableParts.Remove(go);
        ReleasePart(go);
        ++releasedParts;
      }
    }

    // Hit gibs always spawn when the flag is off; when it is on, they spawn only if this call
    // broke nothing off.
    if (!HitGibsOnlyWhenNoBreakables || releasedParts <= 0) {
      GibInfoHit.SpawnGibs(gameObject);
    }
  }

  protected FDestructible Destruct() {
    if (mDestructed) {
      return null;
    }
    mDestructed = true;

    ReleaseParts(PartsOnDestruct);

    FDestructible replacementDestructible = null;

    // The clone copies position and rotation. Unity defers Destroy to the end of the frame, so
    // gameObject is still usable for SpawnGibs below.
    if (ReplacementPrefab != null) {
      GameObject goReplacementDestructible
        = ReplacementPrefab.Clone(transform.position);
      goReplacementDestructible.transform.rotation = transform.rotation;
      replacementDestructible
        = goReplacementDestructible.GetComponent<FDestructible>();
      if (replacementDestructible != null) {
        replacementDestructible.Replace();
      }
      Destroy(gameObject);
    }

    GibInfoDestruct.SpawnGibs(gameObject);

    return replacementDestructible;
	}

  private void OnDrawGizmos() {
    if (GibInfoDestruct != null && GibInfoDestruct.HasGibs) {
      GibInfoDestruct.DrawSpawnGizmo(gameObject);
    }
  }

  /// <summary>
  /// Destructs first, so freshly released parts are already dynamic. Then it pushes every
  /// non-kinematic rigidbody within 2.5 units of the entering object with force 1000, radius 5 and
  /// upward modifier 0.5.
  /// </summary>
  public void TriggerEntered(GameObject go, Vector3 velocity) {
    Destruct();

	  Collider[] colliders = Physics.OverlapSphere(go.transform.position, 2.5f);
	  for (int i = 0; i < colliders.Length; ++i) {
		  var rigidbody = colliders[i].gameObject.GetComponent<Rigidbody>();
		  if (rigidbody == null || rigidbody.isKinematic) {
			  continue;
		  }

		  rigidbody.AddExplosionForce(1000.0f, go.transform.position, 5.0f, 0.5f);
	  }
  }
}
