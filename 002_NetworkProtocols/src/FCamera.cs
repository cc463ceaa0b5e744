/*
 * Moves its own transform toward a target point with Vector3.SmoothDamp after TransitionTo is
 * called, and reports an orthographic size chosen by screen orientation.
 */
using UnityEngine;


public class FCamera : MonoBehaviour
{
    /// <summary>
    /// Damping is the SmoothDamp smooth time in seconds, which is roughly how long the camera takes
    /// to reach the target.
    /// </summary>
    public float Damping = 0.10f;
    public float OrthoDamping = 0.25f;
    public float OrthoSizeHorizontal = 4.0f;
    public float OrthoSizeVertical = 5.0f;
    public Modes Mode;

    protected Vector3 mDesiredPosition;
    protected Vector3 mSmoothDampVelocity = Vector3.zero;
    protected float mSmoothOrthoVelocity;
    protected bool mTransitionToDesiredPosition = false;


    // === Mono Overrides =====================================================

    private void Awake()
    {
    }


    private void Start()
    {
    }


    // === Methods ============================================================

    public float GetOrthoSize()
    {
        // Landscape means width strictly greater than height. A square screen gets the vertical
        // size.
        if (Screen.width > Screen.height)
        {
            return OrthoSizeHorizontal;
        }

        return OrthoSizeVertical;
    }


    public void Initialize()
    {
        Mode = Modes.World;
    }


    private void Update()
    {
        float dt = Time.deltaTime;

        if (mTransitionToDesiredPosition)
        {
            Vector3 next = Vector3.SmoothDamp(transform.position, mDesiredPosition,
                                              ref mSmoothDampVelocity,
                                              Damping, Mathf.Infinity, dt);
            transform.position = next;

            // The transition stops once the camera is within 1 unit of the target. Any distance
            // left under that is kept as is, with no snap.
            if ((transform.position - mDesiredPosition).magnitude < 1.0f)
            {
                mTransitionToDesiredPosition = false;
            }
        }
    }


    public void TransitionTo(Vector3 point)
    {
        mDesiredPosition = point;
        mTransitionToDesiredPosition = true;
    }


    public void SetPosition(Vector3 point)
    {
        // Setting the position directly does not cancel an active transition, which keeps pulling
        // the camera toward mDesiredPosition.
        transform.position = point;
    }

    // === Public =============================================================

    public enum Modes
    {
        None,
        World,
    };
};
