/*
 * Draws chained lightning beams from a source unit through its targets and shakes the targets with
 * hit animations while the beams last. Setup must come first: it resolves target IDs to vis units
 * and creates the target and beam lists that the other methods read. CreateBeams then clones one
 * beam prefab per link in the chain, and OnUpdate, called each frame, moves every beam's end
 * points onto their bones and replays hit animations at a throttled rate. RemoveBeams fades the
 * beams out and can also stop the targets' special animations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TangoSim;
using UnityEngine;

public class FVisBeamHelper {
    public class FUnitActionWorkBeam {
        public GameObject Beam;

        public FVisUnit Unit0;

        public Transform BeamTransform0;

        public FVisUnit Unit1;

        public Transform BeamTransform1;

        public FGameObjectWrapper BeamImpactGOW;
    }

    protected FVisUnit mOwnerUnit;

    protected List<FVisUnit> mTargets;

    protected List<FUnitActionWorkBeam> mBeams;

    /// <summary>
    /// The earliest time the hit animations may replay; it starts at 0, so the first OnUpdate plays
    /// them at once.
    /// </summary>
    private float HackTimer;

    private string BeamStartBone = "Bone_HandR";

    private string BeamPrefab = "Prefabs/FX/FXWizLightningBeam";

    private float LightningPulseAnimTime = 0.1f;

    private bool PlayHitAnimations = true;

    public void Setup(FVisUnit source, List<FSimID> targets, string beamPrefab, string beamStartBone, bool playHitAnimations) {
        this.mOwnerUnit = source;
        this.PlayHitAnimations = playHitAnimations;
        if (!string.IsNullOrEmpty(beamPrefab)) {
            this.BeamPrefab = beamPrefab;
        }
        if (!string.IsNullOrEmpty(beamStartBone)) {
            this.BeamStartBone = beamStartBone;
        }
        this.mTargets = new List<FVisUnit>();
        // Targets keep their order, and any ID the vis world cannot resolve stays in the list as a
        // null entry that later loops skip.
        for (int i = 0; i < targets.Count; i++) {
            FSimID fSimID = targets[i];
            FVisUnit visUnit = FApp.VisWorld.GetVisUnit(fSimID.ID);
            this.mTargets.Add(visUnit);
        }
        // The chain-attack hint is signalled only when there are two or more targets.
        if (this.mTargets.Count > 1 && FApp.VisWorld != null && FApp.VisWorld.DynamicHints != null) {
            FApp.VisWorld.DynamicHints.SignalHintsMessage("ChainAttacks", source, this.mTargets);
        }
        this.mBeams = new List<FUnitActionWorkBeam>();
    }

    public bool OnUpdate(int actionUnitID) {
        this.RenderPrep();
        // Example: with a 0.1 pulse time, a play at time 5.03 blocks replays until time passes
        // 5.13; the method returns true on every call.
        if (this.PlayHitAnimations && Time.time > this.HackTimer) {
            float now = Time.time;
            this.HackTimer = now + this.LightningPulseAnimTime;
            for (int i = 0; i < this.mTargets.Count; i++) {
                FVisUnit fVisUnit = this.mTargets[i];
                if (fVisUnit == null) {
                    continue;
                }
                FVisUnitActionIdle idleAction = fVisUnit.GetIdleAction();
                if (idleAction != null) {
                    idleAction.PlaySpecialAnimation("DamageLightning", "DamageTaken", actionUnitID, true, 0f);
                }
            }
        }
        return true;
    }

    public void CreateBeams() {
        if (this.mTargets.Count <= 0) {
            return;
        }
        // Returns once two or more beams exist, so later calls add none.
        if (this.mBeams.Count > 1) {
            return;
        }
        FVisUnit fromUnit = this.mOwnerUnit;
        if (fromUnit == null || fromUnit.GO == null) {
            return;
        }
        Transform fromBone;
        if (!string.IsNullOrEmpty(this.BeamStartBone)) {
            fromBone = this.mOwnerUnit.FindBoneRecursive(this.BeamStartBone);
        } else {
            fromBone = this.mOwnerUnit.FindBoneRecursive("Bone_Chest");
        }
        // Each beam starts where the previous one ended, e.g. source, A, null, B gives source→A
        // then A→B; null or GO-less targets are skipped without moving the chain's start.
        for (int i = 0; i < this.mTargets.Count; i++) {
            FVisUnit toUnit = this.mTargets[i];
            if (toUnit == null || toUnit.GO == null) {
                continue;
            }
            // Targets without a chest bone fall back to their VisualCenter bone.
            Transform toBone = toUnit.GO.FindBoneRecursive("Bone_Chest");
            if (toBone == null) {
                toBone = toUnit.GO.FindBoneRecursive("VisualCenter");
            }
            this.CreateBeam(fromUnit, fromBone, toUnit, toBone);
            fromBone = toBone;
            fromUnit = toUnit;
        }
    }

    protected void CreateBeam(FVisUnit unit0, Transform bone0, FVisUnit unit1, Transform bone1) {
        // A link whose prefab clone fails is dropped, but CreateBeams still advances the chain
        // start to this target.
        if (unit0 == null || unit0.GO == null || unit1 == null || unit1.GO == null) {
            return;
        }
        FUnitActionWorkBeam fUnitActionWorkBeam = new FUnitActionWorkBeam();
        fUnitActionWorkBeam.Unit0 = unit0;
        fUnitActionWorkBeam.Unit1 = unit1;
        fUnitActionWorkBeam.Beam = FUtil.ClonePrefab(this.BeamPrefab, default(Vector3));
        if (fUnitActionWorkBeam.Beam == null) {
            return;
        }
        fUnitActionWorkBeam.BeamTransform0 = bone0;
        fUnitActionWorkBeam.BeamTransform1 = bone1;
        this.mBeams.Add(fUnitActionWorkBeam);
    }

    public void RenderPrep() {
        if (this.mBeams == null) {
            return;
        }
        for (int i = 0; i < this.mBeams.Count; i++) {
            FUnitActionWorkBeam fUnitActionWorkBeam = this.mBeams[i];
            if (fUnitActionWorkBeam == null || fUnitActionWorkBeam.Unit0 == null || fUnitActionWorkBeam.Unit1 == null) {
                continue;
            }
            if (fUnitActionWorkBeam.Beam == null) {
                continue;
            }
            FBeamRenderer beamRenderer = fUnitActionWorkBeam.Beam.GetComponent<FBeamRenderer>();
            // Each end point follows its bone when one is set and otherwise falls back to the
            // unit's position.
            if (fUnitActionWorkBeam.BeamTransform0 != null) {
                beamRenderer.SetPointPosition(0, fUnitActionWorkBeam.BeamTransform0.position);
            } else if (fUnitActionWorkBeam.Unit0.GO != null) {
                beamRenderer.SetPointPosition(0, fUnitActionWorkBeam.Unit0.Position);
            }
            // The far end is the renderer's last point, so any points in between are left to the
            // renderer.
            int lastPoint = beamRenderer.PointCount - 1;
            if (fUnitActionWorkBeam.BeamTransform1 != null) {
                beamRenderer.SetPointPosition(lastPoint, fUnitActionWorkBeam.BeamTransform1.position);
            } else if (fUnitActionWorkBeam.Unit1.GO != null) {
                beamRenderer.SetPointPosition(lastPoint, fUnitActionWorkBeam.Unit1.Position);
            }
        }
    }

    public void RemoveBeams(int actionUnitID, bool finishTargetEffects) {
        // Bone references are cleared and each beam starts a fade through FadeLifespan before the
        // reference is dropped, so RenderPrep has nothing left to move.
        for (int i = 0; i < this.mBeams.Count; i++) {
            FUnitActionWorkBeam fUnitActionWorkBeam = this.mBeams[i];
            fUnitActionWorkBeam.BeamTransform0 = null;
            fUnitActionWorkBeam.BeamTransform1 = null;
            if (fUnitActionWorkBeam.Beam != null) {
                fUnitActionWorkBeam.Beam.FadeLifespan(0f, 0.2f, 1f, false, null, null);
                fUnitActionWorkBeam.Beam = null;
            }
        }
        this.mBeams.Clear();
        if (finishTargetEffects) {
            this.FinishTargetEffects(actionUnitID);
        }
    }

    protected void FinishTargetEffects(int actionUnitID) {
        for (int i = 0; i < this.mTargets.Count; i++) {
            FVisUnit fVisUnit = this.mTargets[i];
            if (fVisUnit == null) {
                continue;
            }
            FVisUnitActionIdle idleAction = fVisUnit.GetIdleAction();
            if (idleAction != null) {
                // The animations are stopped by the same action unit ID that OnUpdate passed when
                // starting them.
                idleAction.StopSpecialAnimation(actionUnitID);
            }
        }
    }
}
