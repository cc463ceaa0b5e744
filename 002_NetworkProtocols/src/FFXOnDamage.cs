using UnityEngine;

/// <summary>
/// On a part of a unit model: plays an impact effect where it sits when the unit takes at least
/// the given damage.
/// </summary>
public class FFXOnDamage : MonoBehaviour
{
	public string ImpactEffectName;
	public int MinimumDamage = 1;

	public static void BroadcastDamage(FVisUnit visUnit, int damage)
	{
		if (visUnit == null || visUnit.GO == null)
		{
			return;
		}
		foreach (FFXOnDamage fx in visUnit.GO.GetComponentsInChildren<FFXOnDamage>())
		{
			fx.HandleDamage(damage);
		}
	}

	public void HandleDamage(int damage)
	{
		if (damage < MinimumDamage)
		{
			return;
		}
		FImpactEffect effect = FImpactEffectManager.GetImpactEffect(ImpactEffectName);
		if (effect != null)
		{
			effect.SpawnAtPosition(transform.position, transform.rotation);
		}
	}
}
