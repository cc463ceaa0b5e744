/*
 * Plays one animation for a unit acting on a list of targets, such as an attack, heal or item use,
 * and applies per-target effects as the animation's tags fire. On its first update it faces the
 * first target and starts the animation tagged with the action ID. Tags then arrive through
 * HandleTag, which deals damage, heals, launches projectiles, creates beams and plays sounds using
 * the parallel target, damage and heal lists. Tags naming a WaitEvent are parked until NotifyEvent
 * receives a matching event. A OneWaitPerEvent tag handles one target per event and is requeued
 * for the next one. After the end tag, the action stays alive until the waiting tags are served or
 * a watchdog expires. ActionFinished then runs the animation's final tags and forces any
 * still-waiting tags through.
 */
using System.Collections.Generic;
using TangoSim;

/// <summary>
/// This exists so basic action animations (attack, item use) have a way to time access to their events.
/// </summary>
public class FVisUnitActionAnimation : FVisUnitAction
{
    public enum States
    {
        None,
        InProgress,
        Done,
    }

    public bool Crossfade { get; set; }
    public int AnimEntryIndex { get; set; }

    /// <summary>
    /// Moves from None to InProgress when the animation starts in OnUpdate, then to Done in
    /// HandleEndTag.
    /// </summary>
    protected States mState = FVisUnitActionAnimation.States.None;
	// Beam Effect helper per action; destroyed after action ends.
    protected FVisBeamHelper mBeamHelper = null;
    /// <summary>
    /// Counts down in OnUpdate while it is zero or more, and is reset to cWatchdogTime whenever a
    /// tag starts or resumes waiting, and at the end tag. Once it drops below zero in the Done
    /// state, the action ends even if tags are still waiting.
    /// </summary>
    protected float WatchdogTimeout = 0;
    private float cWatchdogTime = 5f;
    /// <summary>
    /// A damage entry equal to this value marks a dodge rather than damage; the tick tags check for
    /// it before any damage handling.
    /// </summary>
    private const int cDodgeValue = -100000;

    protected string mAnimationName = string.Empty;
    protected string mGearName = string.Empty;
    protected string mSpellName = string.Empty;
    /// <summary>
    /// Target IDs, damage amounts and heal amounts are parallel by index; a damage or heal list
    /// shorter than the target list yields 0 for the missing targets.
    /// </summary>
    protected List<FSimID> mTargetIDs = new List<FSimID>();
    protected List<UnityEngine.Vector3> mTargetPositions = new List<UnityEngine.Vector3>();
    protected List<int> mDamageAmounts = new List<int>();
    protected List<int> mHealAmounts = new List<int>();
    /// <summary>
    /// Tags held until their WaitEvent is notified; a tag sent back for another target appears here
    /// again.
    /// </summary>
    protected List<FAnimTag> mWaitEventTags = new List<FAnimTag>();

    protected FAnimRunner mAnimRunner = null;
    protected bool mFinalTagsMode = false;

    protected bool mFromRevenge;
    protected int mPierce;
    protected bool mCritical;
    protected bool mSmash;


    /// <summary>
    /// Guards against handling the same tag instance twice; SendTagBackForMoreWaiting removes a tag
    /// from it so that the next target can be handled.
    /// </summary>
    protected List<FAnimTag> mAllProcessedTags = new List<FAnimTag>();
    // This is a list of tags that are tracking how many times they have been set back to wait, cannot call base HandleTag recursively
    private List<FAnimTag> mWaitEventRerunTracking = new List<FAnimTag>();
    /// <summary>
    /// Set only by RunWaitingTags; while it is true, tags handle every remaining target in one pass
    /// instead of requeueing themselves.
    /// </summary>
    private bool mForceRunningTags = false;

    /// <summary>
    /// Copies the caller's lists rather than keeping references to them; each target tile is turned
    /// into its visual center point through the world.
    /// </summary>
    public FVisUnitActionAnimation(FVisUnit visUnit, string commandName, string animationName, string gearName, string spellName, List<FSimID> targetIDs, IList<FPoint2> targetPositions, List<int> damageAmounts, List<int> healAmounts, bool fromRevenge, int pierce, bool critical, bool smash) : base(visUnit)
    {
        CommandName = commandName;
        mAnimationName = animationName;
        mGearName = gearName;
        mSpellName = spellName;
        for (int i = 0; i < targetIDs.Count; i++)
        {
            mTargetIDs.Add(targetIDs[i]);
        }
        foreach (FPoint2 point in targetPositions)
        {
            mTargetPositions.Add(FApp.VisWorld.GetTileVisualCenterPoint(point));
        }

        for (int i = 0; i < damageAmounts.Count; i++)
        {
            mDamageAmounts.Add(damageAmounts[i]);
        }
        for (int i = 0; i < healAmounts.Count; i++)
        {
            mHealAmounts.Add(healAmounts[i]);
        }
        // The runner can be missing; ActionFinished then skips the final-tag and forced-tag flush.
        mAnimRunner = visUnit.GO.GetComponent<FAnimRunner>();
        mFromRevenge = fromRevenge;
        mPierce = pierce;
        mCritical = critical;
        mSmash = smash;
        Crossfade = true;
        AnimEntryIndex = -1;
    }

    public override void Dump(string indention, string indent, System.Action<string> log)
    {
        log(indention + "Animation: Animation=" + mAnimationName +
            ", GearName=" + mGearName + ", SpellName=" + mSpellName + ", State=" + mState + ", CommandName=" + CommandName +
            ", Pierce=" + mPierce + ", Crit=" + mCritical + ", Smash=" + mSmash + ".");
    }

    // returns false when done
    public override bool OnUpdate(float deltaTime)
    {
        // Returns false, which ends the action, when it is queued for removal, or when it is Done
        // and either no tags are waiting or the watchdog has run out.
        if(IsQueuedForRemoval)
        {
            return false;
        }
        // finished
        if(mState == FVisUnitActionAnimation.States.Done)
        {
            // we have some tags still waiting, don't declare this action finished yet
            if(mWaitEventTags.Count == 0 || WatchdogTimeout < 0)
            {
                return false;
            }
        }

        // on first update queue up animation
        if(IsFirstUpdate)
        {
            // Face the target.
            if (VisUnit.ClientInfo.FixedRotation.sqrMagnitude > 0)
            {
                // Do not alter fixed rotation
            }
            else
            {
                FaceTarget(0);
            }

            string anim = VisUnit.GetLeftAnimationIfPossible(mAnimationName, true);
            // Speed up damaging animations by default.
            float speed = 1.0f;
            // Actions with any damage entries play at the world speed-up factor times game speed;
            // for example, with game speed 1 the speed-up factor itself becomes the play speed.
            if (mDamageAmounts.Count > 0)
            {
                speed = FVisWorld.cSpeedUpFactor;
            }

            int animID = FAnimDefManager.GetAnimTypeID(anim);
            // Passing this action's ID lets Pause and PropagateGameSpeed recognise this animation
            // as theirs.
            VisUnit.PlayAnim(animID, AnimEntryIndex, FApp.VisWorld.GameSpeed * speed, ID, Crossfade, -1.0f );
            mState = FVisUnitActionAnimation.States.InProgress;
            IsFirstUpdate = false;
        }

        // Counting stops below zero, so the value stays negative until a tag resets it.
        if (WatchdogTimeout >= 0f)
        {
            WatchdogTimeout -= deltaTime;
        }

        if (mBeamHelper != null)
        {
            mBeamHelper.OnUpdate(VisUnit.ID);
        }
        return true;
    }

    /// <summary>
    /// Finds the first index whose ID matches and returns the damage at that index. An unknown
    /// target, or an index past the end of the damage list, gives 0, which the tick code treats as
    /// a dud hit.
    /// </summary>
    protected int GetDamageForTarget(FSimID targetSimID)
    {
        for (int i = 0; i < mTargetIDs.Count; i++)
        {
            if (mTargetIDs[i] == targetSimID)
            {
                if (i < mDamageAmounts.Count)
                {
                    return mDamageAmounts[i];
                }
                return 0;
            }
        }
        return 0;
    }

    /// <summary>
    /// Same lookup as GetDamageForTarget, over the heal list.
    /// </summary>
    protected int GetHealForTarget(FSimID targetSimID)
    {
        for (int i = 0; i < mTargetIDs.Count; i++)
        {
            if (mTargetIDs[i] == targetSimID)
            {
                if (i < mHealAmounts.Count)
                {
                    return mHealAmounts[i];
                }
                return 0;
            }
        }
        return 0;
    }

    public override void NotifyEvent(FSimID sourceID, string eventString)
    {
        // notify tags
        List<FAnimTag> handledTags = null;
        // Matching tags are collected before any is handled, because HandleTag can add a requeued
        // tag to mWaitEventTags while the loop would still be walking it.
        for (int i = 0; i < mWaitEventTags.Count; i++)
        {
            FAnimTag tag = mWaitEventTags[i];
            if (tag.WaitEvent == eventString)
            {
                if (handledTags == null)
                {
                    handledTags = new List<FAnimTag>();
                }
                handledTags.Add(tag);
            }
        }
        if (handledTags != null)
        {
            for (int i = 0; i < handledTags.Count; i++)
            {
                var tag = handledTags[i];
                HandleTag(tag);
                // Remove drops only the first occurrence, so a tag that HandleTag just requeued
                // stays waiting for the next event.
                mWaitEventTags.Remove(tag);
            }
        }
    }

    /// <summary>
    /// Handles every waiting tag immediately with requeueing disabled, then empties the list; used
    /// when the action finishes so that no pending hit or effect is lost.
    /// </summary>
    private void RunWaitingTags()
    {
        mForceRunningTags = true;
        for (int i = 0; i < mWaitEventTags.Count; i++)
        {
            var tag = mWaitEventTags[i];
            HandleTag(tag);
        }
        mWaitEventTags.Clear();
    }

    /// <summary>
    /// Overrides the base dispatch entirely and does not call it. Every tag goes through the wait
    /// check, the event notification, the once-per-action guard and the per-target start index
    /// before the switch.
    /// </summary>
    public override bool HandleTag(FAnimTag tag)
    {
        if (tag == null)
        {
            return false;
        }

        // Check wait
        if (FCoreUtil.Valid(tag.WaitEvent) && !mWaitEventTags.Contains(tag))
        {
            mWaitEventTags.Add(tag);
            WatchdogTimeout = cWatchdogTime;
            return true;
        }

        // Notify pedantic event
        if (!string.IsNullOrEmpty(CommandName) && (VisUnit != null) && (VisUnit.VisWorld != null))
        {
            // With a command name such as "Move" and a Tick tag, the world is notified of
            // "Tag.Move.Tick" for this unit.
            string actionTagEventName = "Tag." + CommandName + "." + tag.TagType.ToString();
            VisUnit.VisWorld.NotifyEvent(VisUnit.SimID, actionTagEventName);
        }

        // Only allow one instance of a tag per action
        if (mAllProcessedTags.Contains(tag))
        {
            return true;
        }
        mAllProcessedTags.Add(tag);

        // Some tags can run on a per target basis, but only once per target.
        int tagStartMultiplierFactor = 0;
        // The number of times this tag was requeued is the index of the first target it still has
        // to handle.
        for (int i = 0; i < mWaitEventRerunTracking.Count; i++)
        {
            if (mWaitEventRerunTracking[i] == tag)
            {
                tagStartMultiplierFactor++;
            }
        }

        // For example, with 3 targets a OneWaitPerEvent tick handles target 0 and is requeued,
        // handles target 1 on the next event and is requeued again, then handles target 2 on the
        // third event. Because the last target is not requeued, it finishes there. The clamp keeps
        // the start index from passing the target count.
        tagStartMultiplierFactor = System.Math.Min(tagStartMultiplierFactor, mTargetIDs.Count);

        switch (tag.TagType)
        {
            case AnimTagTypes.Tick: // attempt doing damage to damaged units.
                for (int i = tagStartMultiplierFactor; i < mTargetIDs.Count; i++)
                {
                    FVisUnit targetVisUnit = GetTargetVisUnit(i);
                    if (targetVisUnit != null)
                    {
                        int damage = GetDamageForTarget(targetVisUnit.SimID);

                        // A dodge plays the dodge reaction and deals no damage, but still counts
                        // as this event's target for requeueing.
                        if (damage == cDodgeValue)
                        {
                            targetVisUnit.DoDodge();
                            if (!mForceRunningTags && tag.OneWaitPerEvent)
                            {
                                if (i < mTargetIDs.Count - 1)
                                {
                                    SendTagBackForMoreWaiting(tag);
                                    break;
                                }
                            }
                        }
                        else if (damage <= 0)
                        {
                            // No damage to tick, no sense to keep ticking against a dud.
                            if (!mDisableAttackEarlyExit)
                            {
                                EarlyExitSubStep();
                            }
                            if (!mForceRunningTags && tag.OneWaitPerEvent)
                            {
                                if (i < mTargetIDs.Count - 1)
                                {
                                    SendTagBackForMoreWaiting(tag);
                                    break;
                                }
                            }
                        }
                        else
                        {

                            if (damage > 0)
                            {
                                bool createBeams = mBeamHelper == null;
                                if (mCritical)
                                {
                                    // Crit flyoff and extra damage
                                    int critFlyoffDamage = damage / 2;
                                    int normalDamage = damage - critFlyoffDamage;
                                    if (critFlyoffDamage > 0)
                                    {
                                        targetVisUnit.Flyoff(FVisCommandFlyoff.FlyoffTypes.Critical, critFlyoffDamage);
                                    }
                                    targetVisUnit.TakeDamage(damage, normalDamage, true, true, mPierce, createBeams);
                                }
                                else if (mSmash)
                                {
                                    // Smash flyoff and extra damage
                                    int smashFlyoffDamage = VisUnit.Smash;
                                    int normalDamage = damage - smashFlyoffDamage;
                                    if (smashFlyoffDamage > 0)
                                    {
                                        targetVisUnit.Flyoff(FVisCommandFlyoff.FlyoffTypes.Smash, smashFlyoffDamage);
                                    }
                                    targetVisUnit.TakeDamage(damage, normalDamage, true, true, mPierce, createBeams);
                                }
                                else
                                {
                                    targetVisUnit.TakeDamage(damage, damage, true, true, mPierce, createBeams);
                                }

                                if (FApp.PageVisWorld != null)
                                {
                                    FApp.PageVisWorld.AddVisCardHistoryAttack(VisUnit, targetVisUnit, damage, mFromRevenge);
                                }
                            }

                            // A target at or below zero hitpoints after the hit is reported to the
                            // world as a kill.
                            if (targetVisUnit.Hitpoints <= 0)
                            {
                                VisUnit.VisWorld.ReactToActionEvent(VisUnit, targetVisUnit, targetVisUnit.GetTilePosition(), targetVisUnit.VisPlayer, FVisWorld.ActionEvents.Kill);
                            }

                            // If the tick is happy with hitting anyone else, send it back to the wait tag
                            if (!mForceRunningTags && tag.OneWaitPerEvent)
                            {
                                if (i < mTargetIDs.Count - 1)
                                {
                                    SendTagBackForMoreWaiting(tag);
                                    break;
                                }
                            }
                            // Only a non-revenge hit that leaves the target at exactly 0 hitpoints
                            // ends the command step early.
                            if (!mFromRevenge && targetVisUnit.Hitpoints == 0)
                            {
                                EarlyExitSubStep();
                            }
                        }

                    }
                }
                return true;

            // Plays hit or dodge reactions without changing hitpoints; unlike Tick, it checks for
            // requeueing even when the target unit cannot be found.
            case AnimTagTypes.TickFake: // fake the hits with no damage, for units that won't take damage.
                for (int i = tagStartMultiplierFactor; i < mTargetIDs.Count; i++)
                {
                    FVisUnit targetVisUnit = GetTargetVisUnit(i);
                    if (targetVisUnit != null)
                    {
                        int damage = GetDamageForTarget(targetVisUnit.SimID);

                        if (damage == cDodgeValue)
                        {
                            targetVisUnit.DoDodge();
                        }
                        else
                        {
                            targetVisUnit.FakeTakeDamage();
                        }
                    }

                    if (!mForceRunningTags && tag.OneWaitPerEvent)
                    {
                        if (i < mTargetIDs.Count - 1)
                        {
                            SendTagBackForMoreWaiting(tag);
                            break;
                        }
                    }
                }
                return true;

            // Only positive heal amounts are applied; other targets still take part in per-target
            // requeueing.
            case AnimTagTypes.TickHeal: // process healing
                for (int i = tagStartMultiplierFactor; i < mTargetIDs.Count; i++)
                {
                    FVisUnit targetVisUnit = GetTargetVisUnit(i);
                    if (targetVisUnit != null)
                    {
                        int heal = GetHealForTarget(targetVisUnit.SimID);
                        if (heal > 0)
                        {
                            targetVisUnit.TakeHeal(heal, false);
                        }
                    }
                    if (!mForceRunningTags && tag.OneWaitPerEvent)
                    {
                        if (i < mTargetIDs.Count - 1)
                        {
                            SendTagBackForMoreWaiting(tag);
                            break;
                        }
                    }
                }
                return true;

            case AnimTagTypes.Sound:
                // don't play action animation sounds, when only the final tags are being played.
                if (mFinalTagsMode == true)
                {
                    return true;
                }

                int startIndex = tagStartMultiplierFactor;
                // Unlike the other per-target tags, sound does not stop after requeueing; it plays
                // once for each event, not once per target.
                if (!mForceRunningTags && tag.OneWaitPerEvent)
                {
                    if (startIndex < mTargetIDs.Count - 1)
                    {
                        SendTagBackForMoreWaiting(tag);
                        // Don't break, just run the sound as many times as needed
                    }
                }

                // Sound plays once by default per player:
                FAnimTagSound soundTag = tag as FAnimTagSound;
                if (soundTag != null)
                {
                    string soundSetName = string.Empty;
                    // Revenge actions never use the voice-over set.
                    if (FApp.PlayerData.EnableVO && !mFromRevenge && !string.IsNullOrEmpty (soundTag.SoundSetNameVO))
                    {
                        soundSetName = soundTag.SoundSetNameVO;
                    }
                    else
                    {
                        soundSetName = soundTag.SoundSetName;
                    }

                    if (!string.IsNullOrEmpty(soundSetName))
                    {
                        // A charging unit whose sound set ends in ".Attack" first tries its own
                        // charge-attack set and falls back to the tag's set when that does not
                        // play.
                        if (VisUnit.IsCharge && soundSetName.EndsWith(".Attack"))
                        {
                            if (!PlaySoundSet(VisUnit.SoundSetProtoUnitName + ".ChargeBuffAttack"))
                            {
                                PlaySoundSet(soundSetName);
                            }
                        }
                        else
                        {
                            PlaySoundSet(soundSetName);
                        }

                        return true;
                    }
                }
                // Reached when the tag is not a sound tag or has no set name, so the method
                // returns false.
                break;

            case AnimTagTypes.LaunchProjectile:
                FAnimTagLaunchProjectile launchTag = tag as FAnimTagLaunchProjectile;
                for (int i = tagStartMultiplierFactor; i < mTargetIDs.Count; i++)
                {
                    // Projectiles are only created when the unit's prototype client info names a
                    // projectile tree; the unit's override tree replaces it when valid. A missing
                    // target unit is still passed to CreateProjectile as null.
                    if (VisUnit.ProtoUnit.ClientInfo != null && FCoreUtil.Valid(FClientInfoHelpers.GetClientInfo(VisUnit.ProtoUnit).ProjectileGOTree))
                    {
                        string projectileGOTree = FClientInfoHelpers.GetClientInfo(VisUnit.ProtoUnit).ProjectileGOTree;
                        if (FCoreUtil.Valid(VisUnit.OverrideProjectile))
                        {
                            projectileGOTree = VisUnit.OverrideProjectile;
                        }

                        FVisUnit targetUnit = GetTargetVisUnit(i);

                        FApp.VisWorld.CreateProjectile(projectileGOTree, FClientInfoHelpers.GetClientInfo(VisUnit.ProtoUnit).ProjectileSpeed, FClientInfoHelpers.GetClientInfo(VisUnit.ProtoUnit).ProjectileParabolicHeight, FClientInfoHelpers.GetClientInfo(VisUnit.ProtoUnit).ProjectilePreUpdate, VisUnit, launchTag.LaunchBone, targetUnit, launchTag.OnLandedEvent);
                    }

                    if (!mForceRunningTags && tag.OneWaitPerEvent)
                    {
                        if (i < mTargetIDs.Count - 1)
                        {
                            SendTagBackForMoreWaiting(tag);
                            break;
                        }
                    }
                }
                return true;

            case AnimTagTypes.Impact:
                for (int i = tagStartMultiplierFactor; i < mTargetIDs.Count; i++)
                {
                    FAnimTagImpactEffect impactTag = tag as FAnimTagImpactEffect;
                    if (impactTag != null)
                    {
                        // FirstTargetOnly limits the impact effect to target 0; later targets
                        // still advance the requeue logic.
                        if (i == 0 || !impactTag.FirstTargetOnly)
                        {
                            VisUnit.ProcessImpactEffectTag(impactTag, VisUnit, GetTargetVisUnit(i));
                        }
                    }

                    if (!mForceRunningTags && tag.OneWaitPerEvent)
                    {
                        if (i < mTargetIDs.Count - 1)
                        {
                            SendTagBackForMoreWaiting(tag);
                            break;
                        }
                    }
                }
                return true;

            case AnimTagTypes.Spawn:
                for (int i = tagStartMultiplierFactor; i < mTargetIDs.Count; i++)
                {
                    FAnimTagSpawn spawnTag = tag as FAnimTagSpawn;
                    if (spawnTag != null)
                    {
                        VisUnit.ProcessSpawnTag(spawnTag, VisUnit, GetTargetVisUnit(i));
                    }

                    if (!mForceRunningTags && tag.OneWaitPerEvent)
                    {
                        if (i < mTargetIDs.Count - 1)
                        {
                            SendTagBackForMoreWaiting(tag);
                            break;
                        }
                    }
                }
                return true;

            case AnimTagTypes.PowerStartEffect:
                FAnimTagPowerStartEffect effectTag = tag as FAnimTagPowerStartEffect;
                if (effectTag == null)
                {
                    return false;
                }
                // Beam Effect:
                FSimProtoGear protoGear = TangoSim.FSimProtoGearManager.GetProtoGear(mGearName);
                string beamProjectileGOTree = null;
                bool attachInEffect = true;
                // Note Spell name ignore cases Heal.
                if (mSpellName.ToLower().Contains("heal"))
                {
                    attachInEffect = false;
                }

                if (protoGear != null)
                {
                    if (protoGear.ClientInfo != null)
                    {
                        beamProjectileGOTree = protoGear.ClientInfo.CustomProjectile;
                    }
                    FSimSpell spell = protoGear.GetSpell(mSpellName);
                    if (spell != null)
                    {
                        FSimSpellClientInfo spellClientInfo = FClientInfoHelpers.GetClientInfo(spell);
                        if ((spellClientInfo != null) && (!string.IsNullOrEmpty(FClientInfoHelpers.GetClientInfo(spell).CustomProjectile)))
                        {
                            beamProjectileGOTree = FClientInfoHelpers.GetClientInfo(spell).CustomProjectile;
                        }
                    }
                }

                // An existing helper is reused and set up again; Tick hits check it to decide
                // whether the damage call should create beams.
                if (mBeamHelper == null) mBeamHelper = new FVisBeamHelper();
                mBeamHelper.Setup(VisUnit, mTargetIDs, beamProjectileGOTree, effectTag.Bone, attachInEffect);
                mBeamHelper.CreateBeams();
                mBeamHelper.RenderPrep();

                return true;

            case AnimTagTypes.PowerEndEffect:
                FAnimTagPowerEndEffect endTag = tag as FAnimTagPowerEndEffect;
                if (endTag == null)
                {
                    return false;
                }
                // Beam Effect:
                if (mBeamHelper != null)
                {
                    // Clearing the reference afterwards lets later Tick hits create beams through
                    // TakeDamage again and stops OnUpdate from updating the helper.
                    mBeamHelper.RemoveBeams(VisUnit.ID, endTag.FinishTargetEffectsOnRemove);
                    mBeamHelper = null;
                }

                return true;

            case AnimTagTypes.Sequence:
                FAnimTagSequence seqTag = tag as FAnimTagSequence;
                SequenceLaunchArgs args = new SequenceLaunchArgs();
                args.AddArgs(VisUnit.SimID);
                // Unlike the base handler, the sequence also receives the target list after the
                // acting unit's ID.
                args.AddArgs(mTargetIDs);
                FSequenceRunner runner = FApp.VisWorld.SequenceRunManager.StartSequence(seqTag.Name, args);
                runner.SetSequenceSpeed(VisUnit.AnimSpeed);
                return true;

            case AnimTagTypes.Block:
                ProcessBlockTag(tag);
                return true;
        }

        return false; // NOT HANDLED
    }

    /// <summary>
    /// Requeues a tag for the next target. It records one more rerun, so the start index advances,
    /// restarts the watchdog, and clears the tag from the processed list so that the duplicate
    /// guard lets it through next time.
    /// </summary>
    private void SendTagBackForMoreWaiting(FAnimTag tag)
    {
        mWaitEventRerunTracking.Add(tag);
        mWaitEventTags.Add(tag);
        WatchdogTimeout = cWatchdogTime;
        mAllProcessedTags.Remove(tag);
    }

    /// <summary>
    /// Entering Done while restarting the watchdog gives waiting tags up to cWatchdogTime seconds
    /// to receive their events before OnUpdate ends the action.
    /// </summary>
    public override bool HandleEndTag()
    {
        // Notify pedantic end event
        if (!string.IsNullOrEmpty(CommandName))
        {
            string actionTagEventName = "Tag." + CommandName + ".End";
            VisUnit.VisWorld.NotifyEvent(VisUnit.SimID, actionTagEventName);
        }

        mState = States.Done;
        WatchdogTimeout = cWatchdogTime;
        return true;
    }

    /// <summary>
    /// Returns null when there is no world or the index is outside the target list; otherwise it
    /// looks the unit up by its ID, which may also give null.
    /// </summary>
    public FVisUnit GetTargetVisUnit(int index)
    {
        if (FApp.VisWorld == null)
        {
            return null;
        }
        if ((index < 0) || (index >= mTargetIDs.Count))
        {
            return null;
        }
        return FApp.VisWorld.GetVisUnit(mTargetIDs[index].ID);
    }

    /// <summary>
    /// Falls back to the stored tile position at the same index when the target unit cannot be
    /// found, and does nothing when neither exists.
    /// </summary>
    protected void FaceTarget(int index)
    {
        FVisUnit targetVisUnit = GetTargetVisUnit(index);
        if (targetVisUnit != null)
        {
            bool isShortRange = false;

            // Melee attacks (or by design AttackRange of 1) don't face towards the target, but in the direction.
            if ((VisUnit.SimUnit != null) && (base.SimUnit.GetDamageMaximumRange() == 1))
            {
                isShortRange = true;
            }

            if (!isShortRange)
            {
                VisUnit.FacePosition(targetVisUnit.Position);
            }
            else
            {
                UnityEngine.Vector3 direction = targetVisUnit.Position - VisUnit.Position;
                direction.Normalize();
                // Melee units snap to the dominant horizontal axis: a direction of (0.8, 0, 0.6)
                // becomes (1, 0, 0). When x and z are equal in size, neither is zeroed and the
                // unit faces diagonally.
                if (UnityEngine.Mathf.Abs(direction.x) > UnityEngine.Mathf.Abs(direction.z))
                {
                    direction.z = 0.0f;
                }
                else if (UnityEngine.Mathf.Abs(direction.z) > UnityEngine.Mathf.Abs(direction.x))
                {
                    direction.x = 0.0f;
                }
                direction.Normalize();
                VisUnit.FaceDirection(direction);
            }

        }
        else
        {
            if (mTargetPositions.Count > index)
            {
                VisUnit.FacePosition(mTargetPositions[index]);
            }
        }
    }

    public override void ActionFinished()
    {
        if (mAnimRunner != null)
        {
            // The final-tags flag has to be set before the runner replays the tags, so that their
            // sounds are suppressed; waiting tags are then forced through before the command step
            // is told the action is complete.
            mFinalTagsMode = true;
            mAnimRunner.RunFinalTags();
            RunWaitingTags();
        }
        base.ActionFinished();
    }
}
