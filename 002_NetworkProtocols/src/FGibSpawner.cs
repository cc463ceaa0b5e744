/*
 * Repeatedly emits gibs through GibInfo every SpawnDelay real seconds, aimed at ForceTarget or
 * along the object's forward axis. It destroys its own GameObject after MaxGibSpawns emissions;
 * zero or negative means no limit.
 */
using System;
using UnityEngine;

public class FGibSpawner : MonoBehaviour {
  public FGibInfo GibInfo;
  public GameObject ForceTarget;
  public Color? XformColor1 { get; set; }
  public Color? XformColor2 { get; set; }
  public int MaxGibSpawns = -1;
  protected float mTimeTilNextEmit;
  public float SpawnDelay = 0.1f;
  protected float mLastTime;
  protected int mGibSpawnCounter;

  void Start() {
    mGibSpawnCounter = 0;
    mLastTime = Time.realtimeSinceStartup;
  }
  void Update() {
    if (MaxGibSpawns > 0 && mGibSpawnCounter >= MaxGibSpawns) {
      Destroy(gameObject);
      return;
    }

    // Clamping keeps the interval positive; with 0 the catch-up loop below would never end.
    if (SpawnDelay < 0.01f) SpawnDelay = 0.01f;

    var cur = Time.realtimeSinceStartup;
    // Real time is used, so emission ignores Time.timeScale; because mTimeTilNextEmit starts at
    // zero, the first Update emits at once.
    var dif = Mathf.Min(cur - mLastTime, Time.maximumDeltaTime);
    mLastTime = cur;

    // With SpawnDelay 0.1 and a step of 0.25 from zero, the timer goes to -0.25, then -0.15, -0.05
    // and 0.05, giving three emissions.
    mTimeTilNextEmit -= dif;
    if (mTimeTilNextEmit > 0f) return;

    var dir = Vector3.forward;
    if (ForceTarget != null) {
      dir = ForceTarget.transform.position - transform.position;
      dir.Normalize();
    } else {
      dir = transform.forward;
    }
    // Catches up on the intervals that passed since the last frame (up to Time.maximumDeltaTime), so
    // a long frame emits several times.
    while (mTimeTilNextEmit <= 0f) {
      GibInfo.SpawnGibs(gameObject, null, dir, XformColor1, XformColor2);
      mTimeTilNextEmit += SpawnDelay;
      ++mGibSpawnCounter;
      if (MaxGibSpawns > 0 && mGibSpawnCounter >= MaxGibSpawns) {
        Destroy(gameObject);
        return;
      }
    }
  }
  void OnDrawGizmos() {
    if (GibInfo != null && GibInfo.HasGibs) GibInfo.DrawSpawnGizmo(gameObject);
  }

  public void SetXform1(Color? color) {
    XformColor1 = color;
  }
  public void SetXform2(Color? color) {
    XformColor2 = color;
  }
}
