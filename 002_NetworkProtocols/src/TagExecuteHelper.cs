/*
 * Turns sequence tags into visual effects. ExecuteTag chooses an Execute overload from the tag's
 * TagType, and each overload resolves targets through the launch args and acts on the visual world
 * reached through FApp.VisWorld. Shared helpers map a sim ID to a world position, a facing side or
 * a unit, parse tile or vector strings, and attach named behaviour components to objects. The
 * overloads play unit animations, spawn prefabs, projectiles and impact effects, play sounds,
 * raise events, drive unit reactions, block or delay the runner's linked sub-step, and append path
 * waypoints. The class keeps no state of its own.
 */
using System.Collections.Generic;
using TangoSim;
using UnityEngine;
using System;

public static class TagExecuteHelper
{
	/// <summary>
	/// A TagType with no branch does nothing. Each branch casts with 'as', so TagType must agree
	/// with the tag's runtime class; otherwise the overload receives null.
	/// </summary>
	public static void ExecuteTag(FSeqTag tag, FSequenceRunner runner, SequenceLaunchArgs args)
	{
		if (tag.TagType == SequenceTagTypes.UnitAnim)
		{
			Execute(tag as FSeqTagUnitAnim, runner, args);
		}
		else if (tag.TagType == SequenceTagTypes.SpawnProjectile)
		{
			Execute(tag as FSeqTagSpawnProjectile, runner, args);
		}
		else if (tag.TagType == SequenceTagTypes.Spawn)
		{
			Execute(tag as FSeqTagSpawn, runner, args);
		}
		else if (tag.TagType == SequenceTagTypes.ImpactEffect)
		{
			Execute(tag as FSeqTagImpactEffect, runner, args);
		}
        else if (tag.TagType == SequenceTagTypes.RaiseEvent)
        {
            Execute(tag as FSeqTagRaiseEvent, runner, args);
		}
		else if (tag.TagType == SequenceTagTypes.Sound)
		{
			Execute(tag as FSeqTagSound, runner, args);
		}
		else if (tag.TagType == SequenceTagTypes.UnitAnimTag)
		{
			Execute(tag as FSeqTagUnitAnimTag, runner, args);
		}
		else if (tag.TagType == SequenceTagTypes.UnitReaction)
		{
			Execute(tag as FSeqTagUnitReaction, runner, args);
		}
		else if (tag.TagType == SequenceTagTypes.VisBehaviourOnTarget)
		{
			Execute(tag as FSeqTagVisBehaviourOnTarget, runner, args);
		}
        else if (tag.TagType == SequenceTagTypes.Block)
        {
        Execute(tag as FSeqTagBlock, runner, args);
        }
        else if (tag.TagType == SequenceTagTypes.PathWaypoints)
        {
            Execute(tag as FSeqTagPathWaypoints, runner, args);
        }
        else if (tag.TagType == SequenceTagTypes.DebugEcho)
		{
			Execute(tag as FSeqTagDebugEcho, runner, args);
		}
	}

	/// <summary>
	/// For each behaviour entry, the component goes on the given object, or on its first descendant
	/// named by OnChildObj. "VisDustDevil" maps to the VisTornado component, and unrecognised names
	/// are skipped.
	/// </summary>
	private static void ProcessVisBehaviours(GameObject go, FSeqTag tag, TangoSim.FSimID target, FVisObject vob)
	{
		if (tag.VisBehaviours != null && tag.VisBehaviours.Count > 0)
		{
			for (int i = 0; i < tag.VisBehaviours.Count; i++)
			{
				FSeqVisBehaviour behav = tag.VisBehaviours[i];
				VisBehaviour visBehav = null;
				GameObject containerObj = go;
				if (!string.IsNullOrEmpty(behav.OnChildObj))
				{
					containerObj = go.FindFirstRecursive(behav.OnChildObj);
				}
				if (behav.Name == "VisSeeker")
				{
					visBehav = containerObj.GetOrCreateComponent<VisSeeker>();
				}
				else if (behav.Name == "VisPosition")
				{
					visBehav = containerObj.GetOrCreateComponent<VisPosition>();
				}
				else if (behav.Name == "VisFlingTarget")
				{
					visBehav = containerObj.GetOrCreateComponent<VisFlingTarget>();
				}
				else if (behav.Name == "VisDustDevil")
				{
					visBehav = containerObj.GetOrCreateComponent<VisTornado>();
				}
				else if (behav.Name == "VisAnimHandler")
				{
					// An existing handler anywhere under the container is reused before a new one
					// is added to the container itself.
					visBehav = containerObj.GetComponentInChildren<VisAnimHandler>();
					if (visBehav == null)
					{
						visBehav = containerObj.GetOrCreateComponent<VisAnimHandler>();
					}
				}
				else if (behav.Name == "VisGrabTarget")
				{
					visBehav = containerObj.GetOrCreateComponent<VisGrabTarget>();
				}
				if (visBehav != null)
				{
					// Load runs before TargetID is assigned, so Load sees the component's previous
					// TargetID, not this target.
					visBehav.VisObject = vob;
					visBehav.Load(behav);
					visBehav.TargetID = target;
				}
			}
		}
	}

	/// <summary>
	/// Returns false and leaves isLeftFacing false for IDs that are neither a unit nor a tile, and
	/// for units that cannot be found.
	/// </summary>
	private static bool TryGetFacingFromTarget(TangoSim.FSimID id, FSequenceRunner runner, out bool isLeftFacing)
	{
		isLeftFacing = false;
		if (id.IDType == TangoSim.FSimID.IDTypes.Unit)
		{
			FVisUnit unit = FApp.VisWorld.GetVisUnit(id.ID);
			if (unit != null)
			{
				// A face-enemy direction with x greater than 0 means right-facing; zero or
				// negative x counts as left-facing.
				if (unit.VisWorld.GetFaceEnemyDirection(unit.PlayerID).x > 0f)
				{
					isLeftFacing = false;
				}
				else
				{
					isLeftFacing = true;
				}
				return true;
			}
		}
		else if (id.IDType == TangoSim.FSimID.IDTypes.Tile)
		{
			// A tile has no facing of its own, so the source player's travel direction decides.
			if (FApp.VisWorld.IsPlayerGoingLeft(runner.SourcePlayerID))
			{
				isLeftFacing = true;
			}
			else
			{
				isLeftFacing = false;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Rotation is always identity here; callers that need a rotation compute it themselves. A unit
	/// target uses its tile for the row modes and its own Position for any other mode. A tile
	/// target uses its tile center for any non-row mode, including MapCenter. MapCenter gives the
	/// map center only for IDs of other types. Returns false for a unit that cannot be found, or
	/// for another ID type with a mode other than MapCenter.
	/// </summary>
	public static bool GetPositionRotationFromTarget(TangoSim.FSimID id, PlacementHelperMode placementMode, int sourcePlayerID, out Vector3 position, out Quaternion rotation)
	{
		position = Vector3.zero;
		rotation = Quaternion.identity;
		bool didSomething = false;
		if (id.IDType == TangoSim.FSimID.IDTypes.Unit)
		{
			FVisUnit unit = FApp.VisWorld.GetVisUnit(id.ID);
			if (unit != null)
			{
				if (placementMode == PlacementHelperMode.RowCenter)
				{
					position = FApp.VisWorld.GetRowCenterPoint(unit.GetTilePosition());
				}
				else if (placementMode == PlacementHelperMode.RowFirstOnSourcePlayerSide)
				{
					position = FApp.VisWorld.GetRowFirstTileOnPlayerSide(unit.GetTilePosition(), sourcePlayerID);
				}
				else if (placementMode == PlacementHelperMode.RowLastOnSourcePlayerSide)
				{
					position = FApp.VisWorld.GetRowLastTileOnPlayerSide(unit.GetTilePosition(), sourcePlayerID);
				}
				else
				{
					position = unit.Position;
					didSomething = true;
				}
				didSomething = true;
			}
		}
		else if (id.IDType == TangoSim.FSimID.IDTypes.Tile)
		{
			FPoint2 tilePos = FApp.VisWorld.SimWorld.ConvertIDToFPoint2(id.ID);
			if (placementMode == PlacementHelperMode.RowCenter)
			{
				position = FApp.VisWorld.GetRowCenterPoint(tilePos);
			}
			else if (placementMode == PlacementHelperMode.RowFirstOnSourcePlayerSide)
			{
				position = FApp.VisWorld.GetRowFirstTileOnPlayerSide(tilePos, sourcePlayerID);
			}
			else if (placementMode == PlacementHelperMode.RowLastOnSourcePlayerSide)
			{
				position = FApp.VisWorld.GetRowLastTileOnPlayerSide(tilePos, sourcePlayerID);
			}
			else
			{
				position = FApp.VisWorld.GetTileCenterPoint(tilePos);
			}
			didSomething = true;
		}
		else if (placementMode == PlacementHelperMode.MapCenter)
		{
			position = FApp.VisWorld.GetMapCenterPoint();
			didSomething = true;
		}
		return didSomething;
	}

	// Accepts FPoints or external/unity formatted positions (3,4.2,6.7)
	public static bool ParseTileOrWorldPosition(string value, out Vector3 worldPos)
	{
		FPoint2 tilePos = new FPoint2();
		// The FPoint2 form is tried first, so a string that parses as a tile becomes that tile's
		// center point, not a raw vector.
		if (FParseCoreUtilTypes.TryParseFPoint2(value, ref tilePos))
		{
			worldPos = FApp.VisWorld.GetTileCenterPoint(tilePos);
			return true;
		}

		Vector3 pos = new Vector3();
		if (FParseUnityTypes.TryParseVector3(value, out pos, pos))
		{
			worldPos = pos;
			return true;
		}

		worldPos = Vector3.zero;
		return false;
	}

	/// <summary>
	/// The ref values are changed only when something is found. A unit gets its tile and position
	/// only when getUnitPosAlso is set, and a tile target leaves visUnit untouched.
	/// </summary>
	private static void GetUnitOrPosition(TangoSim.FSimID simID, ref FVisUnit visUnit, ref Vector3 position, ref FPoint2 tilePos, bool getUnitPosAlso)
	{
		if (simID.IDType == TangoSim.FSimID.IDTypes.Unit)
		{
			visUnit = FApp.VisWorld.GetVisUnit(simID.ID);
			if (visUnit != null && getUnitPosAlso)
			{
				tilePos = visUnit.GetTilePosition();
				position = visUnit.Position;
			}
		}
		if (simID.IDType == TangoSim.FSimID.IDTypes.Tile)
		{
			tilePos = FApp.VisWorld.SimWorld.ConvertIDToFPoint2(simID.ID);
			position = FApp.VisWorld.GetTileCenterPoint(tilePos);
		}
	}

	public static void Execute(FSeqTagUnitAnim tag, FSequenceRunner runner, SequenceLaunchArgs args)
	{
        // Each target is either a unit or a tile, which is mapped to the unit standing on it;
        // targets with no unit are skipped.
        List<TangoSim.FSimID> targets = args.Resolve(tag.mTarget);
        for (int n = 0; n < targets.Count; n++)
        {
            TangoSim.FSimID target = targets[n];
            FVisUnit unit = null;
            if (target.IDType == TangoSim.FSimID.IDTypes.Unit)
            {
                unit = FApp.VisWorld.GetVisUnit(target.ID);
            }
            else if (target.IDType == TangoSim.FSimID.IDTypes.Tile)
            {
                unit = FApp.VisWorld.GetUnitByTile(FApp.VisWorld.SimWorld.ConvertIDToFPoint2(target.ID));
            }

            if (unit == null)
            {
                continue;
            }

            // 1) Try the requested directional anim
            string animName = unit.GetLeftAnimationIfPossible(tag.AnimType, true);

            if (unit.HasAnimation(animName))
            {
                bool hold = tag.Hold;

                if (!unit.PlaySpecialAnimationIfIdle(animName, hold))
                {
                }
                continue; // done with this target
            }
            
            // The fallback is tried only when the requested animation is missing and a valid
            // fallback type is set.
            if (!FCoreUtil.Valid(tag.FallbackAnimType))
            {
                continue;
            }

            string fallbackName = unit.GetLeftAnimationIfPossible(tag.FallbackAnimType, true);

            if (unit.HasAnimation(fallbackName))
            {
                bool hold = tag.Hold;
                if (!unit.PlaySpecialAnimationIfIdle(fallbackName, hold))
                {
                }
            }
            else
            {
                continue;
            }
        }
	}

	/// <summary>
	/// Only the first resolved target gets a projectile; an empty target list spawns nothing.
	/// </summary>
	public static void Execute(FSeqTagSpawnProjectile tag, FSequenceRunner runner, SequenceLaunchArgs args)
	{
		List<TangoSim.FSimID> targets = args.Resolve(tag.Target);
		for (int n = 0; n < 1 && n < targets.Count; n++)
		{
			TangoSim.FSimID target = targets[n];
			if (target.IDType == TangoSim.FSimID.IDTypes.Unit)
			{
				FVisUnit targetUnit = FApp.VisWorld.GetVisUnit(target.ID);
				if (targetUnit != null)
				{
					// The projectile is aimed with DoMeteor before it is registered with the
					// visual world.
					FVisUnit unit = FApp.VisWorld.CreateProjectile(tag.Prefab);
					if (unit != null)
					{
						unit.DoMeteor(targetUnit, 0, false, 0);
						FApp.VisWorld.AddVisUnit(unit);
					}
				}
			}
		}
	}

	public static void Execute(FSeqTagSpawn tag, FSequenceRunner runner, SequenceLaunchArgs args)
	{
		List<TangoSim.FSimID> targets = args.Resolve(tag.Target);
		for (int n = 0; n < targets.Count; n++)
		{
			TangoSim.FSimID target = targets[n];

			Vector3 position = new Vector3();
			Quaternion rotation = Quaternion.identity;
			// Placement also succeeds for a tile target even if no unit stands there; facing is
			// looked up separately and stays false when it cannot be found.
			bool didSomething = GetPositionRotationFromTarget(target, tag.PlacementMode, runner.SourcePlayerID, out position, out rotation);
			// Get Old Code Style Facing In
			bool isLeftFacing = false;
			TryGetFacingFromTarget(target, runner, out isLeftFacing);

            // Only these three modes set a rotation; any other mode keeps identity.
            // KeepOnScreenByTileY on tile (1,5) gives (3-5)*20 = -40, plus 180 because x < 2, so
            // 140. FromPlayerSide gives 180 when not left-facing and 0 when left-facing.
            // FromPlayerSideKeepOnScreen, not left-facing, on tile (7,4) gives (4-3)*20 = 20, plus
            // 180 for x > 6, plus 180 more, so 380, which equals 20.
            if (tag.RotateMode == RotateHelperMode.KeepOnScreenByTileY || tag.RotateMode == RotateHelperMode.FromPlayerSide || tag.RotateMode == RotateHelperMode.FromPlayerSideKeepOnScreen)
            {
                // The tile comes from the computed world position; its z is the row that sets the
                // yaw offset.
                FPoint2 tilePos = FApp.VisWorld.GetTileFromWorldPosition(position);
                float yRot = 0f;
                if (tag.RotateMode == RotateHelperMode.FromPlayerSideKeepOnScreen || tag.RotateMode == RotateHelperMode.KeepOnScreenByTileY)
                {
                    yRot = (3 - tilePos.z) * 20;
                }
                if (tag.RotateMode == RotateHelperMode.FromPlayerSide || tag.RotateMode == RotateHelperMode.FromPlayerSideKeepOnScreen)
                {
                    if (!isLeftFacing)
                    {
                        if (tag.RotateMode == RotateHelperMode.FromPlayerSideKeepOnScreen)
                        {
                            yRot = (tilePos.z - 3) * 20;
                            if (tilePos.x > 6)
                            {
                                yRot += 180f;
                            }
                        }
                        yRot += 180f;
                    }
                    else 
                    {
                        if (tag.RotateMode == RotateHelperMode.FromPlayerSideKeepOnScreen)
                        {
                            if (tilePos.x < 2)
                            {
                                yRot += 180f;
                            }
                        }
                    }
                }
                else if (tag.RotateMode == RotateHelperMode.KeepOnScreenByTileY)
                {
                    if (tilePos.x < 2)
                    {
                        yRot += 180f;
                    }
                }
                rotation = Quaternion.Euler(0f, yRot, 0f);
            }

            if (tag.RandomOffset != Vector3.zero)
			{
				position = position + Vector3.Scale(new Vector3(UnityEngine.Random.Range(-1, 1), UnityEngine.Random.Range(-1, 1), UnityEngine.Random.Range(-1, 1)), tag.RandomOffset);
			}

			// spawn!
			if (didSomething && !string.IsNullOrEmpty(tag.Prefab))
			{
				GameObject go = FUtil.LoadPrefab(tag.Prefab);
				if (go == null)
				{
					// A prefab that fails to load ends the whole method, so later targets get
					// nothing either.
					return;
				}
				GameObject instance = go.Clone(position, rotation);
				FVisObject vob = new FVisObject(instance);

				// A negative Lifespan leaves the object in place. Otherwise the object fades, and
				// the first skinned mesh under it gets its own FFadeLifespan with the same
				// timings.
				if (tag.Lifespan >= 0f)
				{
					vob.BeginFadeLifespan(tag.Lifespan, tag.LifespanFadeTime, tag.LifespanLingerTime);
					SkinnedMeshRenderer skin = instance.GetComponentInChildren<SkinnedMeshRenderer>();
					if (skin != null)
					{
						FFadeLifespan fadeLS = skin.gameObject.AddComponent<FFadeLifespan>();
						fadeLS.FadeDelay = tag.Lifespan;
						fadeLS.FadeTime = tag.LifespanFadeTime;
						fadeLS.Linger = tag.LifespanLingerTime;
					}
				}

                // Behaviours are attached to the clone and bound to the target it was spawned for.
                ProcessVisBehaviours(instance, tag, target, vob);
            }
		}
	}

    public static void Execute(FSeqTagImpactEffect tag, FSequenceRunner runner, SequenceLaunchArgs args)
	{
		List<TangoSim.FSimID> targets = args.Resolve(tag.Target);
		
		TangoSim.FSimID source = TangoSim.FSimID.Invalid;
		// Without a valid Source, source stays Invalid, which selects the source-less spawn below.
		if (FCoreUtil.Valid(tag.Source))
		{
			source = args.ResolveFirst(tag.Source);
		}

		// A fixed position spawns the effect once, ignoring all targets and the source.
		if (tag.HasPositionSet)
		{			
            FImpactEffect impactEffect = FImpactEffectManager.GetImpactEffect(tag.Name);
            if (impactEffect == null)
            {
                return;
            }
            impactEffect.SpawnAtPosition(tag.Position);
			return;
		}

		for (int n = 0; n < targets.Count; n++)
		{
			FVisObject impact = null;
			TangoSim.FSimID target = targets[n];

			Vector3 position = new Vector3();
			Quaternion rotation = Quaternion.identity;
			// Mode None gives a unit's own position or a tile's center point.
			bool didSomething = GetPositionRotationFromTarget(target, PlacementHelperMode.None, runner.SourcePlayerID, out position, out rotation);
			
			// Get Targeting Unit
			if (didSomething && !string.IsNullOrEmpty(tag.Name))
			{
                FImpactEffect impactEffect = FImpactEffectManager.GetImpactEffect(tag.Name);
                if (impactEffect == null)
                {
                    // An unknown effect name stops processing of all remaining targets.
                    return;
                }

                FVisUnit targettedUnit = null;
                FVisUnit sourcevisUnit = null;

                if (target.IDType == TangoSim.FSimID.IDTypes.Unit)
				{
					targettedUnit = FApp.VisWorld.GetVisUnit(target.ID);
				}

                if (source.IDType == TangoSim.FSimID.IDTypes.Unit)
                {
                    sourcevisUnit = FApp.VisWorld.GetVisUnit(source.ID);
                }

                // Without a source, a unit target gets the effect attached and any other target
                // gets it at the resolved position. With a source, both units must exist, or
                // nothing spawns.
                if (source == TangoSim.FSimID.Invalid)
				{
                    if (targettedUnit != null)
                    {
                        impact = impactEffect.SpawnOnTarget(null, targettedUnit);
                    }
                    else
                    {
                        impact = impactEffect.SpawnAtPosition(position, false);
                    }
				}
                else
                {
                    if (targettedUnit != null && sourcevisUnit != null)
                    {
                        impact = impactEffect.SpawnOnTarget(sourcevisUnit, targettedUnit);
                    }
                }
            }
		}
	}

    public static void Execute(FSeqTagRaiseEvent tag, FSequenceRunner runner, SequenceLaunchArgs args)
	{
        // Uses every unique target of the launch args, not a target from the tag.
        List<TangoSim.FSimID> targets = args.GetAllTargetsUnique();
        for (int n = 0; n < targets.Count; n++)
        {
            TangoSim.FSimID target = targets[n];

            FVisUnit visUnit = null;

            if (target.IDType == TangoSim.FSimID.IDTypes.Unit)
            {
                visUnit = FApp.VisWorld.GetVisUnit(target.ID);
            }
            else if (target.IDType == TangoSim.FSimID.IDTypes.Tile)
            {
                visUnit = FApp.VisWorld.GetUnitByTile(FApp.VisWorld.SimWorld.ConvertIDToFPoint2(target.ID));
            }
            else if (target.IDType == TangoSim.FSimID.IDTypes.None)
            {
                FApp.VisWorld.NotifyEvent(target, tag.TagString, false, tag.ForceEventStart);
                continue;
            }

            bool doMultiCast = false;
            if (tag.EventType == "Multicast")
            {
                doMultiCast = true;
                // A multicast with no unit behind the target is sent with the Invalid ID.
                if (visUnit == null)
                {
                    FApp.VisWorld.NotifyEvent(TangoSim.FSimID.Invalid, tag.TagString, doMultiCast, tag.ForceEventStart);
                    continue;
                }
            }

            if (visUnit == null)
            {
                continue;
            }
            // The unit's own SimID is sent, so a tile target notifies the unit standing on that
            // tile.
            FApp.VisWorld.NotifyEvent(visUnit.SimID, tag.TagString, doMultiCast, tag.ForceEventStart);
        }
	}

	public static void Execute(FSeqTagSound tag, FSequenceRunner runner, SequenceLaunchArgs args)
	{
		if (tag == null)
		{
			return;
		}

        // The VO sound set replaces the regular one only when VO is enabled and the tag defines
        // one.
        string soundNameTouse = (FApp.PlayerData.EnableVO && !string.IsNullOrEmpty(tag.SoundSetNameVO))? tag.SoundSetNameVO : tag.SoundSetName;
		if (!string.IsNullOrEmpty(soundNameTouse))
		{
            List<TangoSim.FSimID> targets = args.GetAllTargetsUnique();
			for (int n = 0; n < targets.Count; n++)
			{
				TangoSim.FSimID target = targets[n];
				Vector3 position = new Vector3();
				Quaternion rotation = Quaternion.identity;
				bool didSomething = GetPositionRotationFromTarget(target, PlacementHelperMode.None, runner.SourcePlayerID, out position, out rotation);
                FVisUnit unit = FApp.VisWorld.GetVisUnit(target.ID);
                // The first target whose position resolves plays the sound, at the unit's
                // GameObject when one exists, and the method returns.
                if (didSomething)
				{
                    if (unit != null && unit.GO != null)
					{
						FApp.SoundManager.PlaySoundSetAtPoint(soundNameTouse, unit.GO.transform.position, 1f, 1f, false,true);
					}
                    else
                    {
                        FApp.SoundManager.PlaySoundSetAtPoint(soundNameTouse, position, 1f, 1f, false,true);
                    }
						return;
				}
			}
			// Reached when no target resolves, including when there are no targets; the sound then
			// plays without a position.
			FApp.SoundManager.PlaySoundSet(soundNameTouse);
		}
	}

	public static void Execute(FSeqTagUnitAnimTag tag, FSequenceRunner runner, SequenceLaunchArgs args)
	{
		if (tag == null)
		{
			return;
		}
        // The acting unit is the first entry of the launch args.
        TangoSim.FSimID source = args.GetFirst();

		FVisUnit unit = FApp.VisWorld.GetVisUnit(source.ID);
		if (unit != null)
		{
			int actionID = unit.GetAnimationActionID();
			// The wrapped tag is fired with the unit's current animation action ID.
			unit.FireTag(tag.mWrappedTag, actionID);
		}
	}

    public static void Execute(FSeqTagUnitReaction tag, FSequenceRunner runner, SequenceLaunchArgs args)
    {
        if (tag == null)
        {
            return;
        }
        TangoSim.FSimID source = TangoSim.FSimID.Invalid;
        TangoSim.FSimID target = TangoSim.FSimID.Invalid;
        // If either ActionUnit or Target is invalid, the first two unique launch targets become
        // source and target, and fewer than two means no reaction. For example, targets [A, B, C]
        // use A as source and B as target.
        if (!FCoreUtil.Valid(tag.ActionUnit) || !FCoreUtil.Valid(tag.Target))
        {
            List<TangoSim.FSimID> t = args.GetAllTargetsUnique();
            if (t.Count<2)
            {
                return;
            }
            source = t[0];
            target = t[1];
        }
        else if (FCoreUtil.Valid(tag.ActionUnit) && FCoreUtil.Valid(tag.Target))
        {
            source = args.ResolveFirst(tag.ActionUnit);
            target = args.ResolveFirst(tag.Target);
        }
        else
        {
            return;
        }

        FVisUnit sourceUnit = FApp.VisWorld.GetVisUnit(source.ID);
        FVisUnit targetUnit = null;

        Vector3 targetPos = Vector3.zero;
        FPoint2 tilePos = FPoint2.zero;

        // A tile target leaves targetUnit null, so no target player is passed below in that case.
        GetUnitOrPosition(target, ref targetUnit, ref targetPos, ref tilePos, true);

		if (sourceUnit != null)
		{
			FVisWorld.ActionEvents actionEvent = FVisWorld.ActionEvents.None;
			// An Action string that does not parse as an ActionEvents value produces no reaction.
			if (FEnum.TryParse<FVisWorld.ActionEvents>(tag.Action, ref actionEvent))
			{
				sourceUnit.VisWorld.ReactToActionEvent(sourceUnit, targetUnit, tilePos, targetUnit != null ? targetUnit.VisPlayer : null, actionEvent, true);
			}
		}

		
    }

	public static void Execute(FSeqTagVisBehaviourOnTarget tag, FSequenceRunner runner, SequenceLaunchArgs args)
	{
		// Get Targetting Unit
		List<TangoSim.FSimID> targets = args.Resolve(tag.Target);
		for (int n = 0; n < targets.Count; n++)
		{
			TangoSim.FSimID target = targets[n];
			// Only unit targets whose GameObject exists get behaviours; the unit itself serves as
			// the behaviour's visual object.
			if (target.IDType == TangoSim.FSimID.IDTypes.Unit)
			{
				FVisUnit unit = FApp.VisWorld.GetVisUnit(target.ID);
				if (unit != null && unit.GO != null)
				{
                    ProcessVisBehaviours(unit.GO, tag, target, unit);
                }
			}
		}
	}

	public static void Execute(FSeqTagBlock tag, FSequenceRunner runner, SequenceLaunchArgs args)
	{
		
		TangoSim.FVisCommand cmd = runner.LinkedCommand;
		// Acts only on the sub-step of the runner's linked command; without either, the tag does
		// nothing.
		if (cmd == null || cmd.SubStep == null)
		{
			return;
		}

		// Unblock takes precedence over FixedDelay, and a negative FixedDelay leaves the sub-step
		// unchanged.
		if (tag.Unblock)
		{
            cmd.SubStep.ForceFinish(cmd, 3);
		}
		else if (tag.FixedDelay >= 0f)
		{
			cmd.SubStep.SetFixedDelay(cmd, tag.FixedDelay);
		}
        
	}

    public static void Execute(FSeqTagPathWaypoints tag, FSequenceRunner runner, SequenceLaunchArgs args)
    {

        // An unknown path name makes the tag a no-op.
        FVisPathDB.FPath path = FApp.VisWorld.VisPathDB.TryGetPath(tag.Name);
        if (path == null)
        {
            return;
        }

        // clear?
        if (tag.Clear)
        {
            path.Positions.Clear();
            path.Scales.Clear();
            return;
        }

        // contain set position setup?
        if (tag.PositionSet && tag.Position2Set)
        {
            Vector3 pos1, pos2;
            if (ParseTileOrWorldPosition(tag.PositionString, out pos1) && ParseTileOrWorldPosition(tag.Position2String, out pos2))
            {

                // lerp if still lerpin'
                float finalLerp = 0.5f;
                // Without an explicit Lerp the waypoint is the midpoint. For example, (0,0,0) and
                // (4,0,2) give (2,0,1) before Offset is added.
                if (tag.LerpSet)
                {
                    finalLerp = tag.Lerp;
                }

                Vector3 pos = Vector3.Lerp(pos1, pos2, finalLerp);
                path.Positions.Add(pos + tag.Offset);
                // Scales are appended only when ScaleSet, so Scales can end up shorter than
                // Positions.
                if (tag.ScaleSet)
                {
                    path.Scales.Add(tag.ScaleVector);
                }
            }
            return;
        }

        // position set only and no position 2?
        if (tag.PositionSet)
        {
            Vector3 worldPos;
            if (ParseTileOrWorldPosition(tag.PositionString, out worldPos))
            {
                path.Positions.Add(worldPos + tag.Offset);
                if (tag.ScaleSet)
                {
                    path.Scales.Add(tag.ScaleVector);
                }
            }
            return;
        }

        // populate exlude targets first, if provided
        List<TangoSim.FSimID> targets = args.Resolve(tag.Target);
        List<TangoSim.FSimID> excludedTargets = new List<TangoSim.FSimID>();
        if (FCoreUtil.Valid(tag.ExcludeTargets))
        {
            excludedTargets = args.Resolve(tag.ExcludeTargets);
        }
        for (int n = 0; n < targets.Count; n++)
        {
            TangoSim.FSimID target = targets[n];
            // skip the target if it's part of the excludedTargets
            if (excludedTargets.Contains(target))
            {
                continue;
            }

            Vector3 position = new Vector3();
            Quaternion rotation = Quaternion.identity;
            // The tag's placement mode decides where each target's waypoint lies.
            bool didSomething = GetPositionRotationFromTarget(target, tag.PlacementMode, runner.SourcePlayerID, out position, out rotation);

            if (didSomething)
            {

                path.Positions.Add(position + tag.Offset);
                if (tag.ScaleSet)
                {
                    path.Scales.Add(tag.ScaleVector);
                }
            }
        }
    }

	public static void Execute(FSeqTagDebugEcho tag, FSequenceRunner runner, SequenceLaunchArgs args)
	{
		List<TangoSim.FSimID> targets = args.Resolve(tag.Target);
		
        string targetsString = string.Empty;
		// Joins the resolved targets with ", " and adds no separator after the last one.
		for(int i = 0; i < targets.Count; i++)
        {
            TangoSim.FSimID target = targets[i];
            targetsString += target.ToString();
            if (i + 1 < targets.Count)
            {
                targetsString += ", ";
            }
        }

        string output = string.Format("DebugEcho {0}  Targets:{1}   SomeAttribute:{2}",tag.Name,targetsString, tag.SomeAttribute);
	}
}
