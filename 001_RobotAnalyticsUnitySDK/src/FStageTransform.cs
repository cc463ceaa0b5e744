/// <summary>
/// Store location, rotation and scale of object as it's stored by Unity. This is convenient, because it seems to be a good way to store it.
/// </summary>
public struct FStageTransform
{
    /// <summary>
    /// A struct, so assigning or passing it copies all three fields.
    /// </summary>
    public UnityEngine.Vector3 Position;
    public UnityEngine.Quaternion Rotation;
    public UnityEngine.Vector3 LocalScale;
}
