/*
 * Inspector-tunable camera settings: height limits, look-at bounds at minimum and maximum zoom,
 * and start positions for normal and widescreen layouts.
 */
using UnityEngine;


public class FCameraParams : MonoBehaviour
{
    public float HardMaxHeightNoConstraints = 0.0f;

    public float DefaultHeight = 15.0f;
    public float SoftMinHeight = 6.0f;
    public float SoftMaxHeight = 36.0f;
    public float HardMinHeight = 6.0f;
    public float HardMaxHeight = 23.0f;

    public Vector2 MinZoomLookAtMin = new Vector2(1.0f, 0.0f);
    public Vector2 MinZoomLookAtMax = new Vector2(9.0f, 5.0f);

    public Vector2 MaxZoomLookAtMin = new Vector2(3.0f, 1.0f);
    public Vector2 MaxZoomLookAtMax = new Vector2(7.0f, 5.0f);

    public Vector3 StartPosition = new Vector3(4.5f, 15.1f, -13.2f);
    public Vector3 StartPositionWidescreen = new Vector3(4.5f, 12.5f, -10.5f);
};
