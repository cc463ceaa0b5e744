/*
 * Holds one buff's effect identifiers and its spawned visual effect. On first use, TurnOn spawns
 * the effect from FImpactEffectManager by EffectName; after that it only moves the effect 0.2
 * above the unit before turning it on. TurnOff hides the effect, and ReleaseFX disposes it so that
 * the next TurnOn spawns a fresh one.
 */
using UnityEngine;
using TangoMeta;


public class FVisUnitBuffInstance
{
	public int EffectInstanceID { get; protected set; }
	public string EffectTag { get; protected set; }
	public string EffectName { get; protected set; }
	public FVisObject FX { get; protected set; }


	public FVisUnitBuffInstance()
	{
	}

	/// <summary>
	/// Clears the identifiers and drops the FX reference without disposing it, so ReleaseFX should
	/// come first while an effect is live.
	/// </summary>
	public void Init()
	{
		EffectInstanceID = -1;
		EffectTag = string.Empty;
		EffectName = string.Empty;
		FX = null;
	}

	public void SetData(int instanceID, string effectTag, string effectName)
	{
		EffectInstanceID = instanceID;
		EffectTag = effectTag;
		EffectName = effectName;
	}

	public void ReleaseFX()
	{
		if (FX != null)
		{
			FX.DelayedDispose();
			FX = null;
		}
	}

	public void TurnOn(FVisUnit visUnit)
    {
        if (FX == null)
		{
			FImpactEffect impact = FImpactEffectManager.GetImpactEffect(EffectName);

			// An unknown effect name leaves FX null and does nothing.
			if (impact == null)
			{
				return;
            }

            FX = impact.SpawnOnTarget(visUnit, visUnit);
        }
        else
        {
            // Only the position is updated for an existing effect.
            Vector3 visPosition = visUnit.Position;
            visPosition.y += 0.2f;
            FX.Position = visPosition;
        }

        if (FX != null)
        {
            FX.TurnOn();
        }
    }

	public void TurnOff()
	{
		if (FX != null)
		{
			FX.TurnOff();
		}
	}
}
