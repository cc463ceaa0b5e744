using UnityEngine;

/// <summary>
/// Moves the object from its start to FinalPosition along a parabola in FlightTime seconds, with
/// straight-line X and Z.
/// </summary>
public class FParabolicMotion : UnityEngine.MonoBehaviour
{
    public Vector3 FinalPosition = new Vector3();   // final position of travel
    public float MaxHeight;                         // maximum height this parabola reaches
    public float FlightTime;                        // time it takes to reach final position 
    public float CollectableDelay = 0.0f;           // delay after which this loot becomes collectable

    public GameObject AutoMagnetTarget = null;

    public bool MobMode = false;

    protected Vector3 mInitialPosition = new Vector3();
    protected Vector3 mInitialVelocity = new Vector3();
    protected float mTime = 0;
    protected float mGravity = 0;
    protected bool mActive = false;
    public bool DestroyWhenDone = true;
    public bool InitOnStart = true;

    public bool IsCollectable { get { return CollectableDelay < FMath.Epsilon || mTime >= CollectableDelay; } }

    // Use this for initialization
    void Start()
    {
        if (InitOnStart)
            Init();
    }

    public void Init()
    {
        mInitialPosition = gameObject.transform.position;

        // The apex is clamped to at least both endpoint heights; below either, the square root in
        // the velocity formula would get a negative argument.
        if (MaxHeight < FinalPosition.y)
            MaxHeight = FinalPosition.y;

        if (MaxHeight < mInitialPosition.y)
            MaxHeight = mInitialPosition.y;

        // Near-zero flight time snaps to the end; Update then finishes on its first frame.
        if (FlightTime > 0.001f)
        {
            // X
            float xVel = (FinalPosition.x - mInitialPosition.x) / FlightTime;

            // Y
            float vy = 2.0f * (Mathf.Sqrt((MaxHeight - FinalPosition.y) * (MaxHeight - mInitialPosition.y)) + MaxHeight - mInitialPosition.y) / FlightTime;
            float yVel = vy;

            // Z
            float zVel = (FinalPosition.z - mInitialPosition.z) / FlightTime;

            mInitialVelocity = new Vector3(xVel, yVel, zVel);

            // gravity (use diff between initial height and apex)
            float finalHeight = MaxHeight - mInitialPosition.y;

            // With the apex at start height there is no rise to divide by; gravity then comes from
            // the drop alone.
            if (finalHeight > 0.001f)
            {
                mGravity = 0.5f * vy * vy / finalHeight;
            }
            else
            {
                mGravity = 2.0f * (mInitialPosition.y - FinalPosition.y) / (FlightTime * FlightTime);
            }
        }
        else
        {
            mInitialPosition = Vector3.zero;
            gameObject.transform.position = FinalPosition;
        }

        mTime = 0;
        mActive = true;
    }

    // Update is called once per frame
    void Update()
    {
        // exit if hasn't been initialized
        if (!mActive)
            return;

        // time update
        float dt = Time.deltaTime;
        mTime += dt;

        // check if hit final position time
        if (mTime >= FlightTime)
        {
            // move transform to desired position
            gameObject.transform.position = FinalPosition;

            if (DestroyWhenDone)
                Destroy(this);
            else
                mActive = false;

            return;
        }

        // update x
        float x = mInitialPosition.x + mTime * mInitialVelocity.x;

        // update y
        float y = mInitialPosition.y + mTime * mInitialVelocity.y - 0.5f * mGravity * mTime * mTime;

        // update z
        float z = mInitialPosition.z + mTime * mInitialVelocity.z;

        // move transform
        Vector3 newPosition = new Vector3(x, y, z);
        gameObject.transform.position = newPosition;
    }
}
