/// <summary>
/// Groups the minimum and maximum scroll speeds with the acceleration toward the maximum, as a
/// value type filled field by field by its constructor.
/// </summary>
public struct FScrollParams
{
    public float MinSpeed;

    public float MaxSpeed;

    // how quickly scroll reaches MaxSpeed.
    public float Acceleration;

    public FScrollParams(float minSpeed, float maxSpeed, float acceleration)
    {
        MinSpeed = minSpeed;
        MaxSpeed = maxSpeed;
        Acceleration = acceleration;
    }
}
