using UnityEngine;

public partial class FGOTreeManager
{
	/// <summary>
	/// Static fields are shared across every FGOTreeManager instance.
	/// </summary>
	public static bool mAttachmentPhase;

	public static Vector3 mPosition;

	public static FGOTreeItemInterface mTempItem;
}
