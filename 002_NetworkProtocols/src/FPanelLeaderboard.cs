/*
 * Wraps a vertical scroll grid that fills the panel. Layout stores the size, gives list items that
 * width less 32, then lays the contents out again and scrolls to the top.
 */
using UnityEngine;

public class FPanelLeaderboard : FNode
{
    protected FUIScrollListGrid mList;

	protected Vector2 mSize = Vector2.zero;

	public FPanelLeaderboard (string name) : base(name)
	{
		mList = new FUIScrollListGrid ("LeaderboardStack", FUIScrollListGrid.Orientations.Vertical, true);
		
		mList.SetParent (this);
	}

	public void Layout (Vector2 size)
	{
		mSize = size;
		
		mList.UpdateSizes (mSize, new Vector2 (mSize.x - 32.0f, 64.0f), new Vector2 (32.0f, mSize.y));
		
		mList.DockInside (this, InnerDock.Center, mSize);

		LayoutEntries ();
	}


	public void LayoutEntries ()
	{
		mList.LayoutListContents (true, false);
		mList.ScrollToTop ();
	}

	/// <summary>
	/// Uses the stored size, so before Layout runs the stacked width is -32.
	/// </summary>
	public void LayoutAndStackNode(FNode node, FNodeStack stack)
	{
		stack.StackChild (node, new Vector2 (mSize.x - 32.0f, 48.0f));
	}

	public override void HandleAddedToStage ()
	{
		base.HandleAddedToStage ();
	}
}
