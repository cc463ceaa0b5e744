/*
 * Spawns debris prefabs under a shared per-frame budget. While under budget, SpawnExplosionForce
 * and SpawnSimpleForce clone the prefab at once, place and tint it, push it, and register it with
 * FDebrisTracker. Over budget, explosion spawns are queued as FGibSpawnEntry and simple-force
 * spawns are dropped. One persistent FGibManager, created by Init, drains the queue in Update,
 * resets the counter, and discards entries left waiting too long. All of this state is static and
 * shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FGibSpawnEntry {
  public GameObject Prefab;
  public Vector3 Position;
  public Vector3 ExplosionCenter;
  public float ExplosionForce;
  public float ExplosionRadius;
  public float ForceUpwardsOffset;
  public float AddTime;
  /// <summary>
  /// A null colour leaves the prefab's "_Xform1" or "_Xform2" material colour unchanged.
  /// </summary>
  public Color? XForm1;
  public Color? XForm2;

  public FGibSpawnEntry(GameObject prefab, Vector3 position, Vector3 explosionCenter, float explosionForce, float explosionRadius, float forceUpwardsOffset
      , float addTime, Color? xform1, Color? xform2) {
    Prefab = prefab;
    Position = position;
    ExplosionCenter = explosionCenter;
    ExplosionForce = explosionForce;
    ExplosionRadius = explosionRadius;
    ForceUpwardsOffset = forceUpwardsOffset;
    AddTime = addTime;
    XForm1 = xform1;
    XForm2 = xform2;
  }

  /// <summary>
  /// A queued spawn replays only position, tint and explosion force. Rotation, scale, torque and
  /// collision ignoring against the source are not stored, and isKinematic is left as the prefab
  /// has it.
  /// </summary>
  public void Spawn() {
    GameObject go = Prefab.Clone();
    if (go == null) return;
    go.transform.position = Position;
    if (XForm1 != null) go.SetMaterialColorRecursive("_Xform1", XForm1.Value);
    if (XForm2 != null) go.SetMaterialColorRecursive("_Xform2", XForm2.Value);
    if (go.GetComponent<Rigidbody>() != null) go.GetComponent<Rigidbody>().AddExplosionForce(ExplosionForce, ExplosionCenter, ExplosionRadius, ForceUpwardsOffset);
    FDebrisTracker.AddItem(go);
  }
}

public class FGibManager : MonoBehaviour {
  /// <summary>
  /// Queued entries older than this many real seconds are discarded without spawning.
  /// </summary>
  const float LagTimeTilNuked = 0.25f;
  protected static LinkedList<FGibSpawnEntry> SpawnList = new LinkedList<FGibSpawnEntry>();
  protected static bool mInitialized = false;
  /// <summary>
  /// By default the cap is high enough that spawns are effectively never queued; lower it to
  /// throttle.
  /// </summary>
  public static int MaxSpawnsPerFrame = 99999999;
  protected static int SpawnsThisFrame = 0;
  public static void Init() {
    if (Application.isPlaying == false) return;
    // Does nothing outside play mode or after the first call; DontDestroyOnLoad keeps the draining
    // Update alive across scene loads.
    if (mInitialized == true) return;
    GameObject go = new GameObject("zzzzzzGibManager");
    go.AddComponent<FGibManager>();
    DontDestroyOnLoad(go);
    mInitialized = true;
  }
  public static void SpawnExplosionForce(GameObject source, GameObject prefab, Vector3 position, Quaternion rotation, float scale, Vector3 explosionCenter
      , float explosionForce, float explosionRadius, float forceUpwardsOffset, Vector3 torque, Color? xform1, Color? xform2) {
    // Queued entries count against the budget. With a cap of 10, 4 queued and 6 already spawned, 6
    // < 10 - 4 is false, so this spawn is queued.
    if (SpawnsThisFrame < (MaxSpawnsPerFrame - SpawnList.Count)) {
      var go = prefab.Clone();
      if (go == null) return;
      go.transform.position = position;
      go.transform.rotation = rotation;
      go.transform.localScale *= scale;
      if (xform1 != null) go.SetMaterialColorRecursive("_Xform1", xform1.Value);
      if (xform2 != null) go.SetMaterialColorRecursive("_Xform2", xform2.Value);
      ApplyExplosionForce(go, source, explosionCenter, explosionForce, explosionRadius, forceUpwardsOffset, torque);
      FDebrisTracker.AddItem(go);
      ++SpawnsThisFrame;
    } else {
      // Stamped with realtimeSinceStartup, the same clock Update uses, so the entry's age ignores
      // timeScale.
      SpawnList.AddLast(new FGibSpawnEntry(prefab, position, explosionCenter, explosionForce, explosionRadius, forceUpwardsOffset, Time.realtimeSinceStartup
        , xform1, xform2));
    }
  }
  public static void ApplyExplosionForce(GameObject gib, GameObject source, Vector3 explosionCenter, float explosionForce, float explosionRadius, float forceUpwardsOffset, Vector3 torque) {
    var rb = gib.GetComponent<Rigidbody>();
    if (rb != null) {
      rb.isKinematic = false;
      rb.AddExplosionForce(explosionForce, explosionCenter, explosionRadius, forceUpwardsOffset);
      // Raised above Unity's default of 7 rad/s so the added torque can produce faster spin.
      rb.maxAngularVelocity = 25f;
      rb.AddRelativeTorque(torque);
    }
    // Makes the source ignore collisions with the gib, so the gib does not hit the object it came
    // from.
    if (source != null) source.IgnoreCollisionRecursive(gib, true);
  }
  public static void SpawnSimpleForce(GameObject source, GameObject prefab, Vector3 position, Quaternion rotation, float scale, Vector3 force, float centerOfMassOffsetRadius, Vector3 torque
    , Color? xform1, Color? xform2) {
    if (SpawnsThisFrame < (MaxSpawnsPerFrame - SpawnList.Count)) {
      var go = prefab.Clone();
      if (go == null) return;
      go.transform.position = position;
      go.transform.rotation = rotation;
      go.transform.localScale *= scale;
      if (xform1 != null) go.SetMaterialColorRecursive("_Xform1", xform1.Value);
      if (xform2 != null) go.SetMaterialColorRecursive("_Xform2", xform2.Value);
      ApplySimpleForce(go, source, force, centerOfMassOffsetRadius, torque);
      FDebrisTracker.AddItem(go);
      ++SpawnsThisFrame;
    }
  }
  public static void ApplySimpleForce(GameObject gib, GameObject source, Vector3 force, float centerOfMassOffsetRadius, Vector3 torque) {
    var rb = gib.GetComponent<Rigidbody>();
    if (rb != null) {
      rb.isKinematic = false;
      var position = rb.worldCenterOfMass;
      // The impulse lands at a point offset by up to the given radius on each axis from the centre
      // of mass, which adds spin; a radius of 0 gives a pure push.
      position += new Vector3(FRandom.Generic.RangeFloat(-centerOfMassOffsetRadius, centerOfMassOffsetRadius), FRandom.Generic.RangeFloat(-centerOfMassOffsetRadius, centerOfMassOffsetRadius), FRandom.Generic.RangeFloat(-centerOfMassOffsetRadius, centerOfMassOffsetRadius));
      rb.AddForceAtPosition(force, position, ForceMode.Impulse);
      rb.maxAngularVelocity = 25f;
      rb.AddRelativeTorque(torque);
    }
    if (source != null) source.IgnoreCollisionRecursive(gib, true);
  }
  public void Update() {
    // Spawns the lesser of the queue length and the budget left. With a cap of 10, 3 direct spawns
    // and 20 queued, 7 are spawned here.
    int numGibsToSpawn = Mathf.Min(SpawnList.Count, MaxSpawnsPerFrame - SpawnsThisFrame);
    for (int i = 0; i < numGibsToSpawn; ++i) {
      var entry = SpawnList.First;
      entry.Value.Spawn();
      SpawnList.RemoveFirst();
    }
    // The counter is reset after draining, so direct spawns made after this Update count against
    // the next drain.
    SpawnsThisFrame = 0;
    var cur = Time.realtimeSinceStartup;
    var first = SpawnList.First;
    // The queue is in insertion order, so pruning stops at the first entry still younger than
    // LagTimeTilNuked.
    while (first != null && (cur - first.Value.AddTime) > LagTimeTilNuked) {
      SpawnList.RemoveFirst();
      first = SpawnList.First;
    }
  }
}
