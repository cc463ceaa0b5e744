/*
 * At Start, records the starting transform and checks whether the world scale is negative on X. If
 * it is and AdjustIfMirroredX is set, it multiplies the local scale by ScaleMult and adds
 * ExtraRotation to the starting rotation.
 */
using UnityEngine;

public class FXMirrorHelper : MonoBehaviour {
  public bool AdjustIfMirroredX = true;
  public Vector3 ScaleMult = new Vector3(-1, 1, 1);
  public Vector3 ExtraRotation = Vector3.zero;

  private Vector3 mInitialLocalScale;
  private Vector3 mInitialLossyScale;
  private Quaternion mInitialRotation;

  public bool ReatimeTest;

  private void CalculateChangesNeeded()
  {
    Vector3 lossyScale = mInitialLossyScale;

    bool mirroredX = lossyScale.x < 0;
    bool mirrored = false;
    if (AdjustIfMirroredX && mirroredX)
      mirrored = true;

    if (mirrored)
    {
      // With the default ScaleMult, a local scale of (2, 1, 1) becomes (-2, 1, 1).
      transform.localScale = Vector3.Scale(mInitialLocalScale, ScaleMult);
      Vector3 euler = mInitialRotation.eulerAngles + ExtraRotation;
      transform.rotation = Quaternion.Euler(euler);

    }

    //make sure nobody optimizes the member out
    ReatimeTest.ToString();

  }

  void Start()
  {
    mInitialRotation = transform.rotation;
    mInitialLossyScale = transform.lossyScale;
    mInitialLocalScale = transform.localScale;

    CalculateChangesNeeded();
  }


}
