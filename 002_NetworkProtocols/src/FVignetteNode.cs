/*
 * Draws two dark gradient strips along the top and bottom edges of the node and fades the node in
 * over half a second each time it is added to the stage. The strips are rebuilt to fit whenever
 * the node's extents are resized.
 */
using UnityEngine;

public class FVignetteNode : FNode
{

	protected FSprite mTopSprite;

	protected FSprite mBottomSprite;

	/// <summary>
	/// Strip thickness unit: the top strip is twice this value and the bottom strip six times it.
	/// </summary>
	protected float mAmount = 10f;

	public FVignetteNode(string name, float amount) : base(name)
	{

		mAmount = amount;

		mTopSprite = new FSprite(Name + ".TopSprite", "BlackFade.png");
		mTopSprite.Color = Color.black;
		mTopSprite.Alpha = 0.65f;
		mTopSprite.SetParent(this);

		mBottomSprite = new FSprite(Name + ".BottomSprite", "BlackFade.png");
		mBottomSprite.Color = Color.black;
		mBottomSprite.Alpha = 0.75f;
		mBottomSprite.SetParent(this);
	}
	
	public override void HandleAddedToStage () 
	{
		base.HandleAddedToStage ();
		// Clearing earlier actions and resetting alpha lets the fade restart from transparent on
		// every re-add.
		RemoveAllActions();
		Alpha = 0f;		
		AddAction(new FEntityActionTweenPropertyToFloat(0.5f, "Alpha", 1f, GoEaseType.Linear));
	}

	public override void SelfResizeExtents()
	{
		base.SelfResizeExtents();

		// Rotation is reset before docking so each size applies to the unrotated sprite.
		mTopSprite.Rotation = 0f;
		mBottomSprite.Rotation = 0f;

		// The sprite is sized thickness by node width, then turned 90 degrees so it spans the
		// width. With mAmount 10 the top strip is 20 thick and the bottom strip is 60. The offsets
		// of plus and minus half the height centre each strip on an edge.
		mTopSprite.DockInside(this, InnerDock.Center, 
		                      new Vector2(mAmount * 2, Extents.width),
		                      0, Extents.height / 2f);	

		mBottomSprite.DockInside(this, InnerDock.Center,
		                         new Vector2(mAmount * 6, Extents.width),
		                         0, -Extents.height / 2f);

		mTopSprite.Rotation = 90f;
		mBottomSprite.Rotation = 90f;


	}

}
