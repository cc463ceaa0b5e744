/*
 * Drives one visual action of a unit, such as an attack or a death, from per-frame updates and
 * animation tags, and reports its completion to a linked command step. The owner calls Update each
 * frame; when OnUpdate returns false, ActionFinished tells the linked SubStep the action is done.
 * Animation tags reach HandleTag, which dispatches common tag types (sounds, impacts, spawns,
 * sequences, block tags, gear) to the unit or world. The static helper RegisterCommand links a
 * command after construction and records the step index that ActionFinished later reports back.
 */
using System;
using TangoSim;

/// <summary>
/// This is the base class for actions performed by a VisUnit.
/// This offers a sub-class for every possible action - Attack, Ability, Walk, Fight, etc.
/// </summary>
public class FVisUnitAction
{
    public int ID { get; protected set; }
    public FVisUnit VisUnit { get; protected set; }
    /// <summary>
    /// Starts true through Init; subclasses clear it once their first OnUpdate has run its one-time
    /// setup.
    /// </summary>
    public bool IsFirstUpdate { get; protected set; }
    public bool IsQueuedForRemoval { get; protected set; }
    public float PrePauseAnimSpeed { get; protected set; }
    public string CommandName { get; protected set; }
    public bool IsBlockUserCommands { get; protected set; }

    public FSimUnit SimUnit => VisUnit.SimUnit;

    /// <summary>
    /// These three are filled by RegisterCommand; ActionStepIndex stays -1 and ActionIsTracked
    /// false until a command with a SubStep is registered.
    /// </summary>
    public FVisCommand LinkedCommand;
    public bool ActionIsTracked;
    public int ActionStepIndex = -1;

    // Special action return control flags
    protected bool mDisableProjectileEarlyExit = false;
    /// <summary>
    /// Both flags are only ever raised, by block tags in ProcessBlockTag, and are read by
    /// subclasses to suppress their early exit of the command step.
    /// </summary>
    protected bool mDisableAttackEarlyExit = false;

    public FVisUnitAction(FVisUnit visUnit)
    {
        // Init must run first because it resets VisUnit to null and ID to -1; the assignments
        // below then overwrite both.
        Init();
        VisUnit = visUnit;
        ID = VisUnit.GetNextActionID();
    }

    public void Init()
    {
        ID = -1;
        VisUnit = null;
        IsFirstUpdate = true;
        IsQueuedForRemoval = false;
        IsBlockUserCommands = true;
        PrePauseAnimSpeed = 1f;
        CommandName = string.Empty;
    }

    public virtual void Dump(string indention, string indent, Action<string> log)
    {
        log(indention + "ID=" + ID);
    }

    // Return false: Action is finished, needs to be cleaned up and removed.
    public bool Update(float deltaTime)
    {
        if (IsBlockUserCommands)
        {
            FApp.VisWorld.BlockUserCommands = true;
        }
        bool result = OnUpdate(deltaTime);
        if (!result)
        {
            ActionFinished();
        }
        return result;
    }

    // Return false: Action is finished, needs to be cleaned up and removed.
    public virtual bool OnUpdate(float deltaTime)
    {
        return false;
    }

    #region Event Handlers
    public virtual void OnDamageTaken(bool doDamageAnim = true)
    {
    }

    public virtual void OnDodge()
    {
    }

    public virtual void OnMaximumHitpointsChange(int oldHitpoints, int newHitpoints)
    {
    }

    public virtual void OnHitpointsChange(int oldHitpoints, int newHitpoints)
    {
    }
    #endregion Event Handlers

    /// <summary>
    /// Marks the action and reports completion at once; subclasses such as the animation action
    /// check IsQueuedForRemoval in OnUpdate and return false on their next update.
    /// </summary>
    public virtual void QueueForRemoval()
    {
        IsQueuedForRemoval = true;
        ActionFinished();
    }

    // Handle common tag handling
    public virtual bool HandleTag(FAnimTag tag)
    {
        // Sound, impact, spawn and detach cases break out of the switch and so still return false;
        // only sequence, block and gear cases return true.
        switch (tag.TagType)
        {
            case AnimTagTypes.Sound:
                // VO: Skip Victory VO
                FPageRewards.States rewardState = FApp.HUD.PageRewards.GetState();
                // Sound tags are dropped while the rewards page is on stage in its Loot state or
                // any later state.
                if (FApp.HUD.PageRewards.OnStage && rewardState >= FPageRewards.States.Loot)
                {
                    break;
                }
                
                FAnimTagSound soundTag = tag as FAnimTagSound;
                if (soundTag != null)
                {
                    // The voice-over set is used only when voice-over is enabled and the tag names
                    // one; otherwise the plain sound set is used.
                    string soundSetName = (FApp.PlayerData.EnableVO && !string.IsNullOrEmpty (soundTag.SoundSetNameVO)) ? soundTag.SoundSetNameVO : soundTag.SoundSetName;
                    if (!string.IsNullOrEmpty(soundSetName))
                    {
                        // After game over, a set is played only if the world reports it is not
                        // already playing as end-game voice-over, so it does not start twice.
                        if (FApp.VisWorld != null && FApp.VisWorld.GameOver)
                        {
                            if (!FApp.VisWorld.IsEndGameVOPlaying(soundSetName)) PlaySoundSet(soundSetName);
                        }
                        else
                            PlaySoundSet(soundSetName);
                    }
                }
                break;
            case AnimTagTypes.Impact:
                FAnimTagImpactEffect impactTag = tag as FAnimTagImpactEffect;
                if (impactTag != null)
                {
                    VisUnit.ProcessImpactEffectTag(impactTag, VisUnit, null);
                }
                break;
            case AnimTagTypes.Spawn:
                FAnimTagSpawn spawnTag = tag as FAnimTagSpawn;
                if (spawnTag != null)
                {
                    VisUnit.ProcessSpawnTag(spawnTag, VisUnit, null);
                }
                break;

            case AnimTagTypes.DetachSkinnedAttachment:
                VisUnit.ProcessDetachSkinnedAttachmentTag(tag as FAnimTagDetachSkinnedAttachment);
                break;
            case AnimTagTypes.DetachSkinnedAttachmentsByTagTag:
                VisUnit.ProcessDetachSkinnedAttachmentsByTagTag(tag as FAnimTagDetachSkinnedAttachmentsByTag);
                break;
            case AnimTagTypes.DetachSkinnedAttachments:
                VisUnit.ProcessDetachSkinnedAttachmentsTag(tag as FAnimTagDetachSkinnedAttachments);
                break;
            case AnimTagTypes.Sequence:
                FAnimTagSequence seqTag = tag as FAnimTagSequence;
                SequenceLaunchArgs args = new SequenceLaunchArgs();
                args.AddArgs(VisUnit.SimID);
                FSequenceRunner runner = FApp.VisWorld.SequenceRunManager.StartSequence(seqTag.Name, args);
                runner.SetSequenceSpeed(VisUnit.AnimSpeed);
                return true;

            case AnimTagTypes.Block:
                ProcessBlockTag(tag);
                return true;

            case AnimTagTypes.EquipGear:
                VisUnit.EquipGear();
                return true;

            case AnimTagTypes.DropGear:
                FAnimTagDropGear dropTag = tag as FAnimTagDropGear;
                VisUnit.DropGear(dropTag.DropOffset, dropTag.DropForce, dropTag.DropAngularVelocity);
                return true;
        }

        return false; // NOT HANDLED
    }

    /// <summary>
    /// Does nothing unless the tag really is a block tag and a command has been registered. An
    /// unblock tag forces the command step to finish; a block tag may instead raise the early-exit
    /// suppression flags and set a fixed delay.
    /// </summary>
    protected void ProcessBlockTag(FAnimTag tag)
    {
        FAnimTagBlock blockTag = tag as FAnimTagBlock;
        if (blockTag != null && LinkedCommand != null)
        {
            if (blockTag.Unblock)
            {
                EarlyExitSubStep();
            }
            else
            {
                if (blockTag.DisableProjectileEarlyExit)
                {
                    mDisableProjectileEarlyExit = true;
                }
                if (blockTag.DisableAttackEarlyExit)
                {
                    mDisableAttackEarlyExit = true;
                }
                // A negative FixedDelay means no delay is requested; zero or more is passed on to
                // the SubStep.
                if (blockTag.FixedDelay >= 0f && LinkedCommand.SubStep != null)
                {
                    LinkedCommand.SubStep.SetFixedDelay(LinkedCommand, blockTag.FixedDelay);
                }
            }
        }
    }

    // SubClasses will handle loop tags as they are specific to the type of action it is
    public virtual bool HandleLoopTag()
    {
        return false; // NOT HANDLED
    }

    // SubClasses will handle end tags as they are specific to the type of action it is
    public virtual bool HandleEndTag()
    {
        return false; // NOT HANDLED
    }

    // Pause (or unpause) this action.
    public virtual void Pause(bool paused)
    {
        // Only acts when the unit's current animation was started by this action, matched by ID.
        // Pausing saves the speed and sets it to 0; unpausing restores the saved speed and resets
        // the stored value to 1.
        if (VisUnit == null || VisUnit.GetAnimationActionID() != ID)
        {
            return;
        }

        if (paused)
        {
            PrePauseAnimSpeed = VisUnit.AnimSpeed;
            VisUnit.SetAnimSpeed(0);
        }
        else
        {
            VisUnit.SetAnimSpeed(PrePauseAnimSpeed);
            PrePauseAnimSpeed = 1.0f;
        }
    }

    // Called when the game speed is changed.
    public virtual void PropagateGameSpeed(float oldGameSpeed, float newGameSpeed)
    {
        // Same ownership check as Pause; the animation speed is set to the new game speed itself,
        // not scaled from the old one.
        if (VisUnit == null || VisUnit.GetAnimationActionID() != ID)
        {
            return;
        }

        VisUnit.SetAnimSpeed(newGameSpeed);
    }

    // Play sound by name
    public bool PlaySoundSet(string soundSetName)
    {
        if (!FCoreUtil.Valid(soundSetName) || (VisUnit == null))
            return false;

        return VisUnit.PlaySoundSet(soundSetName);
    }

    public virtual void NotifyEvent(TangoSim.FSimID sourceID, string eventString)
    {
    }

    /// <summary>
    /// Reports to the SubStep with the tracking flag and step index that RegisterCommand recorded,
    /// so the step can match this action among those it waits for.
    /// </summary>
    public virtual void ActionFinished()
    {
        if ((LinkedCommand != null) && (LinkedCommand.SubStep != null))
        {
            LinkedCommand.SubStep.VisCommandCompleted(LinkedCommand, ActionIsTracked, ActionStepIndex);
        }
    }

    /// <summary>
    /// Asks the SubStep to finish its command right away, without waiting for the rest of this
    /// action.
    /// </summary>
    protected virtual void EarlyExitSubStep()
    {
        if ((LinkedCommand != null) && (LinkedCommand.SubStep != null))
        {
            LinkedCommand.SubStep.ForceFinish(LinkedCommand);
        }
    }

    public override string ToString()
    {
        return "Action ";
    }
}

public static class FVisUnitActionHelpers
{
    public static void RegisterCommand(this FVisUnitAction action, FVisCommand commmand)
    {
        // A null action is ignored; the command itself is used without a null check.
        if (action == null) return;
        action.LinkedCommand = commmand;
        if (action.LinkedCommand.SubStep != null)
        {
            action.ActionIsTracked = true;
            // The action's ToString text is passed as its label; the returned index is kept for
            // the completion report in ActionFinished.
            action.ActionStepIndex = action.LinkedCommand.SubStep.WaitForAction(action.LinkedCommand, action.ToString());
        }
    }
}
