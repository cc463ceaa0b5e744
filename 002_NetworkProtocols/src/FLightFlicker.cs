/*
 * Moves a light's intensity linearly toward random targets, picking a new target and duration
 * whenever the timer runs out; ExecuteInEditMode makes it run in the editor as well.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FLightFlicker : MonoBehaviour
{
	public Light LightToControl;
	[Range(0.0f, 8.0f)]
	public float MinIntensity;
	[Range(0.0f, 8.0f)]
	public float MaxIntensity = 2.0f;
	[Range(0.01f, 1.0f)]
	public float MinIntensityTime = 0.05f;
	[Range(0.01f, 1.0f)]
	public float MaxIntensityTime = 0.3f;
	
	protected float TimeTilIntensityChange = 0.0f;
	protected float IntensityChangeRate = 0.0f;
	
	public void Update()
	{
		TimeTilIntensityChange -= Time.deltaTime;
		if( TimeTilIntensityChange < 0.0f )
		{
			float newIntensity = FRandom.Generic.RangeFloat(MinIntensity, MaxIntensity);
			TimeTilIntensityChange = FRandom.Generic.RangeFloat(MinIntensityTime, MaxIntensityTime);
			// The rate is per second: going from 1.0 to 2.0 over 0.25 s gives 4 per second.
			IntensityChangeRate = (newIntensity - LightToControl.intensity) / TimeTilIntensityChange;
		}
		else
		{
			LightToControl.intensity += IntensityChangeRate * Time.deltaTime;
		}
	}
}
