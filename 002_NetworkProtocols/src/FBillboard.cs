using UnityEngine;

// A script that cheaply billboards a game object to either only rotate around Y,
// or rotate all the way to look at the camera
public class FBillboard : MonoBehaviour 
{
	public enum RotationTypes
	{
		Full,
		RotateAroundWorldY,
	}

	public RotationTypes RotationType = RotationTypes.RotateAroundWorldY;


	void Update ()
	{
		if (FApp.VisWorld==null) { return; }
		Camera cam = FApp.VisWorld.Camera;

		if (RotationType == RotationTypes.Full) 
		{
			if (cam.orthographic)
			{
				// An orthographic camera has no single eye point, so the object faces opposite the
				// view direction; a perspective camera is looked at directly.
				transform.LookAt( transform.position - cam.transform.forward, cam.transform.up );
			} else
			{
				transform.LookAt( cam.transform.position, cam.transform.up );
			}
		}
		else if (RotationType == RotationTypes.RotateAroundWorldY) 
		{
			Vector3 camForward;
			if (cam.orthographic)
			{
				camForward = -cam.transform.forward;
			} else
			{
				camForward = cam.transform.position - transform.position;
			}

			// Both directions are flattened onto the XZ plane so the spin is only around world Y.
			camForward.y = 0;

			Vector3 source = transform.forward;
			source.y = 0;

			float ang = Vector3.Angle( camForward, source );

			// Vector3.Angle is unsigned; the sign of the cross product's Y gives the turn
			// direction.
			if (Vector3.Cross(source, camForward).y < 0 ) { ang = -ang; }
			transform.Rotate( Vector3.up, ang, Space.World );
		}
	}

}
