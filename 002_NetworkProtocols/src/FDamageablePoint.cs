using UnityEngine;

/// <summary>
/// Marks a point on a damageable scene object where hits land (kept in builds through
/// FTypeReferenceHelper).
/// </summary>
public class FDamageablePoint : MonoBehaviour
{
}
