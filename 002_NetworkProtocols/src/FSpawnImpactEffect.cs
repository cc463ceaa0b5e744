/*
 * Component that waits Delay seconds, then spawns the named impact effect at its transform once
 * and removes itself.
 */
using UnityEngine;

public class FSpawnImpactEffect : MonoBehaviour
{
	public float Delay = 0;

	public string ImpactEffect;

	protected float mElapsed = 0;

	public void Update()
	{
		mElapsed += Time.deltaTime;

		if(mElapsed < Delay) return;

		FImpactEffect impactEffect = FImpactEffectManager.GetImpactEffect(ImpactEffect);

		impactEffect.SpawnAtPosition(transform.position, transform.rotation);

		Destroy(this);
	}
}
