/*
 * Switches every FForceInArea and particle effect beneath this object on for a set time, then off
 * again. Activate enables the forces, optionally reversed, and starts a countdown. Update counts
 * the countdown down only while active and calls Deactivate when it runs out. Start deactivates,
 * so everything begins switched off.
 */
using UnityEngine;

public class FForceController : MonoBehaviour
{
	protected bool mIsActive;
	
	protected float mStateChangeLockTimer;
	
	public bool Active
	{
		get
		{
			return mIsActive;
		}
	}
	
    void Start()
    {
		Deactivate();
    }
	
	void Update()
	{
		if (!mIsActive)
			return;
		
		if (mStateChangeLockTimer > 0.0f)
		{
			mStateChangeLockTimer -= Time.deltaTime;
			return;
		}
		else
		{
			Deactivate();
		}
	}
	
	public void Deactivate()
	{
		gameObject.StopParticleSystemsAndTrailsRecursive(-1f);
		gameObject.ApplyFunctionRecursive(
			(go) =>
			{
				FForceInArea forceInArea = go.GetComponent<FForceInArea>();
				if (forceInArea != null)
					forceInArea.enabled = false;
			});
		mIsActive = false;
	}
	
	public void Activate(float activeTime, bool negate)
	{
		gameObject.PlayParticleSystemsAndTrailsRecursive();
		gameObject.ApplyFunctionRecursive(
			(go) =>
			{
				FForceInArea forceInArea = go.GetComponent<FForceInArea>();
				if (forceInArea != null)
				{
					forceInArea.enabled = true;
					// Taking the absolute value first means each activation sets the sign from
					// negate instead of flipping the previous sign.
					forceInArea.Force = Mathf.Abs(forceInArea.Force);
					if (negate)
						forceInArea.Force *= -1;
				}
			});
		mIsActive = true;
		mStateChangeLockTimer = activeTime;
	}
}
