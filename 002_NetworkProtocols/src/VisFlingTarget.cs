/*
 * Once DelayTime seconds have passed since Start, flings the target unit a single time. It gives
 * the unit, or a new holder object wrapped around it, a physics body with an upward push and a
 * spin.
 */
using System;
using UnityEngine;

public class VisFlingTarget : VisBehaviour
{
	public float DelayTime;
	
	private float mStartTime;
	private bool mFlung;
	
	public VisFlingTarget() : base()
	{
	}
	
	// Use this for initialization
	public void Start () {
		mStartTime = Time.time;
		mFlung = false;
	}
	
	// Update is called once per frame
	public void Update() {
		// mFlung is set before the unit lookups, so a missing unit or game object also ends the
		// attempt for good.
		if(!mFlung)
		{
			float dif = Time.time - mStartTime;
			if(dif >= DelayTime)
			{
				//Fling
				mFlung = true;
				FVisUnit visUnit = FApp.VisWorld.GetVisUnit(this.TargetID.ID);
				if(visUnit == null)
					return;
				UnityEngine.GameObject unitObj = visUnit.GO;
				if(unitObj == null)
					return;
				
				if(!unitObj.IsFlippedHolderObject())
				{
					// A unit that is not already in a holder is parented under a new object at its
					// position, so the physics acts on the wrapper.
					unitObj = new UnityEngine.GameObject("outerObj");
					unitObj.transform.position = visUnit.Position;
					unitObj.transform.rotation = UnityEngine.Quaternion.identity;
					visUnit.GO.transform.parent = unitObj.transform;
				}
				
				Rigidbody body = FUtil.GetOrCreateComponent<Rigidbody>(unitObj);
				
				body.isKinematic = false;

				if(body != null)
				{
					// VelocityChange ignores mass: the body gains 15 units per second upward and
					// spins about its local z axis.
					body.AddForce(new Vector3(0, 15, 0), ForceMode.VelocityChange);
					body.AddRelativeTorque(new Vector3(0, 0, 5), ForceMode.VelocityChange);	
				}
			}
				
		}
	}
	
	//Returns true if the property was successfully set
    public override Boolean SetProperty(string propName, string value)
    {
		Boolean found = false;

        if (propName == "DelayTime") {
			FParse.TryParseFloat(value, out DelayTime);
			// Reported as found even if the value did not parse.
			found = true;
        }
		 else {
            found = base.SetProperty(propName, value);
        }
        return found;
    }
}
