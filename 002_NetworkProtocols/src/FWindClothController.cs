using UnityEngine;

/// <summary>
/// Affects the given cloth with a given value based on wind speed. This allows for control over how 
/// speed affects the wind's velocity, like whether stronger wind is heavier, lighter, or more random, etc.
/// </summary>
public class FWindClothController : MonoBehaviour
{
    protected Cloth mCloth;
    
    public float AccelCurveMax = 50.0f;
    
    public AnimationCurve ExternalAccelerationX = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 20.0f);
    public AnimationCurve ExternalAccelerationY = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 20.0f);
    public AnimationCurve ExternalAccelerationZ = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 20.0f);
    
    public AnimationCurve RandomAccelerationX = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 20.0f);
    public AnimationCurve RandomAccelerationY = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 20.0f);
    public AnimationCurve RandomAccelerationZ = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 20.0f);

    /// <summary>
    /// With no Cloth on the object, the component destroys itself so Update never touches a null
    /// cloth.
    /// </summary>
    public void Awake ()
    {
        mCloth = GetComponent<Cloth>();
        if (mCloth == null)
        {
            Destroy(this);
        }
    }
    
    public void Update ()
    {
        // Each axis curve maps the wind speed to an acceleration. The defaults rise linearly from
        // 0 to 20 over speeds 0 to 1; the curves clamp to their end values outside that range.
        float windSpeed = FWindGenerator.CurrentWindSpeed;
        mCloth.externalAcceleration = new Vector3(ExternalAccelerationX.Evaluate(windSpeed), ExternalAccelerationY.Evaluate(windSpeed), ExternalAccelerationZ.Evaluate(windSpeed));
        mCloth.randomAcceleration = new Vector3(RandomAccelerationX.Evaluate(windSpeed), RandomAccelerationY.Evaluate(windSpeed), RandomAccelerationZ.Evaluate(windSpeed));
    }
    
}
