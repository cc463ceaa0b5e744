/*
 * Pushes non-kinematic rigidbodies found near this object, either once as an impulse or every
 * physics step as a continuous force. Apply gathers bodies with a sphere overlap and takes each
 * body's bounds point closest to this object. It measures that point's distance to the area's
 * center point or axis, which gives a direction and a falloff factor. A one-time impulse fires one
 * frame after Start and then removes the component. A continuous force also advances the elapsed
 * time that drives the optional force curve.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class FForceInArea : MonoBehaviour
{
	public enum AreaTypes { Sphere, Capsule, Box }
    public AreaTypes AreaType;
    public float Radius = 1;
    public float Length = 1;
    public float Width = 1;
    public float Height = 1;
	
	public enum FalloffModes { None, DistanceFromCenter }
    public FalloffModes FalloffMode = FalloffModes.DistanceFromCenter;
	
	public float Force = 5.0f;
    public enum ForceShapes { Linear, AwayFromCenter }
    public ForceShapes ForceShape = ForceShapes.AwayFromCenter;
    [Range(0, 1.0f)]
	public float UpwardOffset = 0.0f;
	public enum CurveType { Constant, Curve }
	public CurveType ForceCurveType;
	public AnimationCurve ForceCurve = AnimationCurve.Linear(0, 10f, 10f, 10f);
	public Transform ForceDirection;
	
	public enum ApplicationTypes { OneTimeImpulse, ContinuousForce }
	public ApplicationTypes ApplicationType;
	
    protected double mElapsedTime;
    
    public void Start()
    {
		if (ApplicationType == ApplicationTypes.OneTimeImpulse)
    		StartCoroutine(StartupOneShot());
    }
	
	protected IEnumerator StartupOneShot()
	{
		// Fires one frame after Start. The component then destroys itself, so it never applies
		// again.
		yield return null;
		FireOneShot();
		Destroy(this);
	}

	public void FireOneShot ()
	{
		Apply();
	}
    
    public void FixedUpdate()
    {
		if (ApplicationType == ApplicationTypes.OneTimeImpulse)
			return;
		
        // Only continuous mode advances this, so a curve used with a one-time impulse is evaluated
        // at time 0.
        mElapsedTime += Time.fixedDeltaTime;
		
        Apply();
    }

    public void Apply()
    {
        var mode = ApplicationType == ApplicationTypes.OneTimeImpulse ? ForceMode.Impulse : ForceMode.Force;
        var rigidBodies = GetAffectedRigidBodies();
        foreach (var rb in rigidBodies)
        {
            var closest = rb.ClosestPointOnBounds(transform.position);
            Vector3 furthestCenterPoint = transform.position;
            float distance = GetDistanceToCenter(closest, out furthestCenterPoint);
			Vector3 forceVector;
            if (ForceShape == ForceShapes.Linear)
			{
				if (ForceDirection != null)
            		forceVector = ForceDirection.forward;
				else
					forceVector = transform.forward;
			}
            else
            {
                // Away-from-center points from the nearest center point toward the body. Within
                // 0.01 of that point, the direction falls back to straight up instead of dividing
                // by a near-zero length.
                forceVector = closest - furthestCenterPoint;
				float forceVectorMagnitude = forceVector.magnitude;
				if (distance >= 0.01f)
                	forceVector *= 1f / forceVectorMagnitude; // multiplication is faster than division
				else
					forceVector = Vector3.up;
            }
            var distanceMultiplier = 1f;
            if (FalloffMode == FalloffModes.DistanceFromCenter)
                distanceMultiplier = 1f - Mathf.Min(distance / Radius, 1f);
			float forceMultiplier;
			if (ForceCurveType == CurveType.Constant)
			{
				forceMultiplier = Force;
			}
			else
			{
				forceMultiplier = ForceCurve.Evaluate((float)mElapsedTime);
			}
			// UpwardOffset bends the direction toward up, or toward down for a negative
			// multiplier. At 0 the direction is kept; at 1 it is replaced.
			forceVector = Vector3.Slerp(forceVector, (forceMultiplier >= 0 ? Vector3.up : Vector3.down), UpwardOffset);
            rb.AddForceAtPosition(forceVector * distanceMultiplier * forceMultiplier, closest, mode);
        }
    }
    
    public float GetDistanceToCenter(Vector3 distanceFromPoint, out Vector3 point)
    {
    	point = transform.position;
        switch (AreaType)
        {
            case AreaTypes.Sphere:
                return Vector3.Distance(distanceFromPoint, transform.position);
            case AreaTypes.Capsule:
                // The capsule axis runs from Radius behind the position to Length plus Radius
                // ahead, along forward.
                return FUtil.DistanceToLineSegment(distanceFromPoint, transform.position - transform.forward * Radius, transform.position + transform.forward * (Length + Radius), ref point);
            case AreaTypes.Box:
            	// The box measures from a center shifted back by 0.3 of Length along forward. A
            	// Length of 10 puts that center 3 units behind the position.
            	point = transform.position - (transform.forward * Length * 0.3f);
                return Vector3.Distance(distanceFromPoint, transform.position - (transform.forward * Length * 0.3f));
        }
        return 0f;
    }
    
    public HashSet<Rigidbody> GetAffectedRigidBodies()
    {
        var rigidBodies = new HashSet<Rigidbody>();
        if ((AreaType == AreaTypes.Sphere) || (AreaType == AreaTypes.Capsule))
        {
            // A capsule also searches only a sphere of Radius around the position.
            var colliders = Physics.OverlapSphere(transform.position, Radius);
            AddColliders(colliders, rigidBodies);
        }
        if (AreaType == AreaTypes.Box)
        {
            // A box searches within half its largest dimension, so a 2x3x8 box uses a radius of 4.
            var collidersBox = Physics.OverlapSphere(transform.position, 0.5f * Mathf.Max(Mathf.Max(Width, Height), Length));
            AddColliders(collidersBox, rigidBodies);
        }
        return rigidBodies;
    }
    
    protected void AddColliders(Collider[] colliders, HashSet<Rigidbody> rigidBodies)
    {
        for (int i = 0; i < colliders.Length; i++)
        {
            // Uses the nearest rigidbody up the hierarchy. The HashSet keeps a body with several
            // colliders from being pushed more than once.
            Rigidbody rigidbody = colliders[i].gameObject.GetComponentInParent<Rigidbody>();
            if (rigidbody == null || rigidbody.isKinematic)
                continue;
            rigidBodies.Add(rigidbody);
        }
    }

}
