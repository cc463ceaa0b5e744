/*
 * Describes a click-based teaching step: nodes to click, each with its collider and a press flag,
 * plus nodes to highlight and bounce.
 */
using System.Collections.Generic;

public class FTeachingClicks : FTeachingBase
{
	public List<ClickData> ClickNodes;
	public List<FNode> HighlightedNodes;
	public List<FNode> BounceNodes;
	public bool IgnoreDialogOverlapCheck;

	public class ClickData
	{
		public FNode ClickNode;
		public FUICollider ClickNodeCollider;
		public bool AdvancedOnPress;

		public ClickData(FNode node, FUICollider collider, bool advancedOnPress = false)
		{
			ClickNode = node;
			ClickNodeCollider = collider;
			AdvancedOnPress = advancedOnPress;
		}
	}
}
