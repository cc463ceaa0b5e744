using UnityEngine;

/// <summary>
/// Makes an object follow another's position (plus an offset) without being parented to it,
/// optionally its rotation too; with VirtualAttachmentAutoKill the object is destroyed once the
/// one it follows is gone.
/// </summary>
public class FAttachPositionOnly : MonoBehaviour
{
	public enum Options
	{
		None,
		KeepHeight,
	}

	public Transform AttachTo;
	public Vector3 Offset = Vector3.zero;
	public Options Option = Options.None;
	public bool TrackRotation;
	public bool BillBoardTrackY;
	public bool VirtualAttachmentAutoKill;

	void LateUpdate()
	{
		if (AttachTo == null)
		{
			if (VirtualAttachmentAutoKill)
			{
				Destroy(gameObject);
			}
			return;
		}
		Vector3 position = AttachTo.position + Offset;
		if (Option == Options.KeepHeight)
		{
			position.y = transform.position.y;
		}
		transform.position = position;
		if (TrackRotation)
		{
			transform.rotation = AttachTo.rotation;
		}
	}
}
