using UnityEngine;

/// <summary>
/// On the world camera: lets the camera's objects prepare before it culls the scene.
/// </summary>
public class FCameraPreCull : MonoBehaviour
{
}
