using UnityEngine;

/// <summary>
/// Marks a scene object that takes damage (kept in builds through FTypeReferenceHelper).
/// </summary>
public class FDamageable : MonoBehaviour
{
}
