using UnityEngine;

/// <summary>
/// Both checks use the screen-space depth, which is the distance in world units in front of the
/// camera.
/// </summary>
public static class CameraExtensions
{
    /// <summary>
    /// Determines whether or not a screen space position is behind a camera.
    /// Useful for not showing certain effects to the player if the object/position being targeted
    /// is not visible to them.
    /// </summary>
    /// <returns><c>true</c> if is screen position behind the specified camera; otherwise, <c>false</c>.</returns>
    /// <param name="camera">Camera.</param>
    /// <param name="screenPos">Screen position.</param>
    public static bool IsScreenPosBehindCamera(this Camera camera, Vector3 screenPos)
    {
        // Anything nearer than the near clip plane counts as behind, including points slightly in
        // front. For example, with near plane 0.3 a depth of 0.1 returns true.
        if (screenPos.z < camera.nearClipPlane)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Determines whether or not a world space position is behind a camera.
    /// Useful for not showing certain effects to the player if the object/position being targeted
    /// is not visible to them.
    /// </summary>
    /// <returns><c>true</c> if is world position behind the specified camera; otherwise, <c>false</c>.</returns>
    /// <param name="camera">Camera.</param>
    /// <param name="position">Position.</param>
    public static bool IsBehindCamera(this Camera camera, Vector3 position)
    {
        // Callers holding a world position should use this; IsScreenPosBehindCamera expects an
        // already projected point.
        Vector3 screenPos = camera.WorldToScreenPoint(position);

        return IsScreenPosBehindCamera(camera, screenPos);
    }
}
