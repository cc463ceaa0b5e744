/*
 * Abstract read-only view of a playing animation's length, time, speed and enabled flag.
 */
using UnityEngine;

public abstract class FAnimState
{
	public abstract float Duration
	{
		get;
	}
	
	public abstract float CurrentTime
	{
		get;
	}
	
	public abstract float Speed
	{
		get;
	}
	
	public abstract bool Enabled
	{
		get;
	}
}
