/*
 * Adapts a legacy AnimationState to FAnimState. FAnimRunner reuses one instance and swaps
 * AnimState on each play. Enabled logs an error and returns false when no state is set.
 */
using UnityEngine;


public class FAnimStateAnimRunner : FAnimState
{
	public AnimationState AnimState
	{
		get;
		set;
	}
	
	public override float Duration
	{
		get
		{
			return AnimState.length;
		}
	}
	
	public override float CurrentTime
	{
		get
		{
			return AnimState.time;
		}
	}
	
	public override float Speed
	{
		get
		{
			return AnimState.speed;
		}
	}
	
	public override bool Enabled
	{
		get
		{
			if(AnimState == null)
			{
				UnityEngine.Debug.LogError("AnimState is null why?");
				return false;
			}
			return AnimState.enabled;
		}
	}
}
