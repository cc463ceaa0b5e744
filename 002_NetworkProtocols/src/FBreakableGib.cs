/*
 * Holds ChildParts to its own Rigidbody with fixed joints until a hard enough collision breaks it.
 * Breaking frees the parts, spawns gibs and an optional impact effect, and can destroy the object.
 * Each child gets a helper that forwards its collisions here.
 */
using System.Collections.Generic;
using UnityEngine;

public class FBreakableGib : MonoBehaviour 
{

	[HideInInspector]
	public List<GameObject> ChildParts = new List<GameObject>();

	public float SpeedThreshold = 2f;
	public FGibInfo GibInfo;
	public bool DisappearOnHit;
	public string ImpactEffectOnBreak;

	protected GameObject mSource;
	protected bool mBroken;

	public void Awake()
	{

		Rigidbody rb = FUtil.GetOrCreateComponent<Rigidbody>(gameObject);
		for (int i=0; i<ChildParts.Count; i++)
		{
			GameObject child = ChildParts[i];
			if (child==null) { continue; }

			FixedJoint joint = FUtil.GetOrCreateComponent<FixedJoint>(child);
			joint.connectedBody = rb;

			FBreakableGibChildHelper helper = FUtil.GetOrCreateComponent<FBreakableGibChildHelper>(child);
			helper.SetParent(this);
		}
	}

	public void SetSource(GameObject source)
	{
		mSource = source;
	}

	public void Break()
	{
		mBroken = true;

		for (int i=0; i<ChildParts.Count; i++)
		{
			GameObject child = ChildParts[i];
			if (child==null) { continue; }

			FixedJoint joint = FUtil.GetOrCreateComponent<FixedJoint>(child);
			// Removing the joint lets the child move free of the body.
			GameObject.Destroy(joint);
		}

		GibInfo.SpawnGibs(gameObject, null, Vector3.forward);

		FImpactEffect impactEffect = FImpactEffectManager.GetImpactEffect(ImpactEffectOnBreak);
		if (impactEffect!=null) { impactEffect.SpawnAtPosition(transform.position, transform.rotation); }

		if (DisappearOnHit)
		{
			Destroy(gameObject);
		}
	}

	public void OnCollisionEnter(Collision collision)
	{
		// mBroken makes a break happen at most once, even though the child helpers keep forwarding
		// hits.
		if (mBroken) { return; }

		float speed = collision.relativeVelocity.magnitude;
		// Example: with SpeedThreshold 2, a hit at a relative speed of 1.5 is ignored.
		if (speed < SpeedThreshold) { return; }

		// Hits from objects under the source set by SetSource do not break it.
		if (collision.gameObject.HasAncestor(mSource)) { return; }

		Break();
	}

	private void OnDrawGizmosSelected()
	{
		if (GibInfo!=null && GibInfo.HasGibs) {
			GibInfo.DrawSpawnGizmo(gameObject);
		}
	}

}
