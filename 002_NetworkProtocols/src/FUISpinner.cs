/*
 * InitializeSpinner tints the sprite, clears its earlier actions and adds a repeat (count -1) of a
 * linear 1.5-second tween adding 360 to Rotation.
 */
using UnityEngine;

public class FUISpinner : FSprite
{
	public FUISpinner() : base("Spinner.png")
	{
	}

	public void InitializeSpinner()
	{
		Color = FUI.Colors.UIEmphasisDark;

		RemoveAllActions();
		var tween = new FEntityActionTweenPropertyByFloat(1.5f, "Rotation", 360, GoEaseType.Linear);
		if (tween == null)
		{
			return;
		}

		var action = new FEntityActionRepeat(-1, tween);
		if (action == null)
		{
			return;
		}

		AddAction(action);
	}
}
