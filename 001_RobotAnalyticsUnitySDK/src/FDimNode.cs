/// <summary>
/// A node with its own dimensions (its extents), which children dock inside or fill.
/// </summary>
public class FDimNode : FNode
{
	public FDimNode()
	{
	}

	public FDimNode(string name) : base(name)
	{
	}
}
