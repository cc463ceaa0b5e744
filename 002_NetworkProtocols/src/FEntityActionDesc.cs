/// <summary>
/// An action waiting to run on a node: Start hands it to the node, Stop takes it off again.
/// </summary>
public class FEntityActionDesc
{
	public FNode Node;
	public FEntityAction Action;

	public void Start()
	{
		if (Node != null && Action != null)
		{
			Node.AddAction(Action);
		}
	}

	public void Stop()
	{
		if (Node != null && Action != null)
		{
			Node.RemoveAction(Action);
		}
	}
}
