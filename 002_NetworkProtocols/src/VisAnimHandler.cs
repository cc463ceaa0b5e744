/*
 * Plays a named animation on the attached VisObject at Start, optionally after swapping its anim
 * def. SpawnFXAtBone takes a bone name and spawns up to two named impact effects at that bone. If
 * a proximity event is set, it also finds the ground tile under the bone and sends the event to
 * the unit standing on that tile. Each setting is a string that SetProperty assigns by exact name.
 */
using System;
using UnityEngine;

public class VisAnimHandler : VisBehaviour
{
	public string AnimDef = string.Empty;
	public string PlayAnim = string.Empty;
	public string ImpactFX1 = string.Empty;
    public string ImpactFX2 = string.Empty;
    public string ProximityEvent = string.Empty;

    private Transform mTransform;

    // Use this for initialization
    public void Start()
    {
        // SpawnImpactFXAtBone reads this cached transform, so it depends on Start having run
        // first.
        mTransform = transform;
        // Nothing plays unless both a VisObject and a valid PlayAnim exist; an AnimDef on its own
        // has no effect.
        if ((VisObject != null) && FCoreUtil.Valid(PlayAnim))
        {
            if (FCoreUtil.Valid(AnimDef))
                VisObject.OverrideAnimDef(FAnimDefManager.GetAnimDef(AnimDef));
            VisObject.PlayAnim(PlayAnim, 1.0f, -1, true, -1.0f);
        }
    }

    public void SpawnFXAtBone(string boneName)
    {
        if (FCoreUtil.Valid(ImpactFX1))
            this.SpawnImpactFXAtBone(boneName, ImpactFX1);

        if (FCoreUtil.Valid(ImpactFX2))
            this.SpawnImpactFXAtBone(boneName, ImpactFX2);

        if (FCoreUtil.Valid(ProximityEvent))
        {
            var scratchObj = this.gameObject.FindFirstRecursive(boneName);
            if (scratchObj != null)
            {
                Vector3 proximityAt = scratchObj.transform.position;
                // The height is flattened to zero so the tile lookup uses only the horizontal bone
                // position.
                proximityAt.y = 0.0f;
                FPoint2 tileCoordinate;
                if (FApp.VisWorld.TryGetTileFromWorldPosition(proximityAt, out tileCoordinate))
                {
                    var visUnit = FApp.VisWorld.GetUnitByTile((tileCoordinate), true);
                    // If no unit is on that tile, the event is dropped.
                    if (visUnit != null)
                        FApp.VisWorld.NotifyEvent(visUnit.SimID, ProximityEvent);
                }
            }
        }
    }

    private void SpawnImpactFXAtBone(string boneName, string impactEffectName)
    {
        var impactEffect = FImpactEffectManager.GetImpactEffect(impactEffectName);
        // An unknown effect name is skipped silently.
        if (impactEffect == null)
            return;

        // If the bone is not found, the effect spawns at this object's own position.
        Vector3 effectPosition = mTransform.position;
        GameObject boneObj = this.gameObject.FindFirstRecursive(boneName);
        if (boneObj != null)
            effectPosition = boneObj.transform.position;

        impactEffect.SpawnAtPosition(effectPosition);
    }

    /// <summary>
    /// Names are compared exactly and case-sensitively; any other name is passed to the base class.
    /// </summary>
    public override bool SetProperty(string propName, string value)
    {
        Boolean found = false;

        if (propName == "AnimDef")
        {
            AnimDef = value;
            found = true;
        }
        else if (propName == "PlayAnim")
        {
            PlayAnim = value;
            found = true;
        }
        else if (propName == "ImpactFX1")
        {
            ImpactFX1 = value;
            found = true;
        }
        else if (propName == "ImpactFX2")
        {
            ImpactFX2 = value;
            found = true;
        }
        else if (propName == "ProximityEvent")
        {
            ProximityEvent = value;
            found = true;
        }
        else
        {
            found = base.SetProperty(propName, value);
        }
        return found;
    }
}
