using UnityEngine;

public class Rotator : MonoBehaviour {

	/// <summary>
	/// Degrees per second about the Y axis. At 5, one full turn takes 72 seconds.
	/// </summary>
	public float rotateSpeed = 5f;

	
	// Update is called once per frame
	void Update () {
        // Scaling by deltaTime keeps the speed independent of frame rate. Rotate turns about local
        // axes by default.
        transform.Rotate(new Vector3 (0f, rotateSpeed * Time.deltaTime, 0f));
	}
}
