/*
 * Bobs the object's local Y along HeightAnimCurve. Time advances by the frame delta, scaled by
 * TimeScale and the vis world's game speed, and it stops while that world is paused.
 */
using UnityEngine;

public class FBounceVisWorldSpeed : MonoBehaviour
{
	public float HeightOffset;
	public float TimeScale = 1f;
	public float HeightScale = 1f;
	public AnimationCurve HeightAnimCurve;

	public bool RandomizeStartTime;

	protected float mCurrentTime;


	/// <summary>
	/// Unity calls Reset in the editor when the component is added or reset. The default curve
	/// rises from 0 to 1 at 0.5 and falls back to 0 at 1.
	/// </summary>
	public void Reset()
	{
		HeightAnimCurve = new AnimationCurve(
			new Keyframe(0, 0), 
			new Keyframe(0.5f, 1), 
			new Keyframe(1, 0));
		HeightAnimCurve.preWrapMode = WrapMode.PingPong;
		HeightAnimCurve.postWrapMode = WrapMode.PingPong;
		TimeScale = 1f;
		HeightScale = 1f;
		HeightOffset = 0f;
		RandomizeStartTime = false;
	}

	public void Start()
	{
		if (RandomizeStartTime && HeightAnimCurve != null && HeightAnimCurve.length > 0) {
			// A random start between 0 and the last key's time puts separate bouncers out of step.
			mCurrentTime = FRandom.Generic.RangeFloat(0f, HeightAnimCurve.keys[HeightAnimCurve.length-1].time);
		}
	}

	public void Update()
	{
		if (HeightAnimCurve==null || HeightAnimCurve.length<1) { return; }

		float dt = Time.deltaTime*TimeScale;
		if (FApp.VisWorld != null) {
			if (FApp.VisWorld.Paused) { return; }
			dt *= FApp.VisWorld.GameSpeed;
		}
		mCurrentTime += dt;

		float maxTime = HeightAnimCurve.keys[HeightAnimCurve.length-1].time;

		// Example: with the last key at 1, a time of 1.03 wraps to 0.03, so the cycle repeats.
		mCurrentTime = mCurrentTime % maxTime;

		Vector3 pos = transform.localPosition;
		pos.y = HeightScale*HeightAnimCurve.Evaluate(mCurrentTime)+HeightOffset;
		transform.localPosition = pos;
	
	}
}
