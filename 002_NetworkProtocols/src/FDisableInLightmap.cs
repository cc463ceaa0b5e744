/*
 * Removes this component on Awake whenever the application is playing.
 */
using UnityEngine;

public class FDisableInLightmap : MonoBehaviour {
    public float Intensity;
    public LightShadows Shadows;

	void Awake() {
		if (Application.isPlaying) {
            Destroy(this);
		}
	}
}
