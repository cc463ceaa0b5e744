/*
 * Turns the visual commands that the simulation produces into changes on the visual world, one
 * frame at a time. Each Update does four things in order. It hands new substep data to the substep
 * manager when that manager's queue is empty. It pulls pending and waiting commands from the sim
 * world. It then runs each pending command whose substep has started and which is not held behind
 * an earlier sim step. Running a command means calling, through reflection, the Execute overload
 * whose parameter type matches the command's runtime type; these overloads update units, players,
 * the hand page and effects. Waiting commands stay parked until NotifyEvent matches their source
 * ID and event string. Summons run in two phases: a detached unit is staged first and joins the
 * world later.
 */
using TangoMetaShared;
using TangoSim;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using UnityEngine;

public class FVisCommandQueue
{
    /// <summary>
    /// Maps each command type to its Execute overload. It is built once by the static constructor
    /// and shared by every queue instance.
    /// </summary>
    protected static readonly Dictionary<Type, MethodInfo> sExecuteMethods;

    /// <summary>
    /// Commands that are ready to run. The sim world fills this list, NotifyEvent adds commands it
    /// releases, and a finished summon re-adds commands that were parked on it. Update removes each
    /// command it dispatches.
    /// </summary>
    protected List<FVisCommand> mPendingVisCommands = new List<FVisCommand>();
    /// <summary>
    /// Commands held until NotifyEvent sees a matching source ID and event string. After that they
    /// move to the pending list.
    /// </summary>
    protected List<FVisCommand> mWaitingVisCommands = new List<FVisCommand>();

    /// <summary>
    /// True only while Update's dispatch loop runs. During that time NotifyEvent records events
    /// instead of acting on them, so neither command list changes underneath the loop.
    /// </summary>
    protected bool mIsDeferringEvents;
    /// <summary>
    /// Events recorded while deferring. Update replays them in arrival order once the dispatch loop
    /// ends, then clears the list.
    /// </summary>
    protected List<FVisCommandEventEntry> mDeferredEvents = new List<FVisCommandEventEntry>();

    /// <summary>
    /// Scratch list of commands dispatched in this Update. They are removed only after the loop,
    /// because removing them inside the index loop would shift later entries past the index and
    /// skip them.
    /// </summary>
    private List<FVisCommand> mToRemove = new List<FVisCommand>();
    /// <summary>
    /// Scratch list for NotifyEvent. Matched commands are gathered first and taken out of the
    /// waiting list in a second pass, so that pass does not disturb the scan.
    /// </summary>
    private List<FVisCommand> mReleasedWaitingCommands = new List<FVisCommand>();
    /// <summary>
    /// Reused buffer that receives substep data from the sim world. It is cleared right after its
    /// contents are handed to the substep manager.
    /// </summary>
    private List<FSubStep> mSubSteps = new List<FSubStep>();

    /// <summary>
    /// Sim step number of the most recent new-turn-player command seen in the pending list. It
    /// stays -1 until one arrives. HasPendingVisCommandsOfEarlierSimStep compares against it.
    /// </summary>
    private int mLastTurnChangeSimStep = -1;

    /// <summary>
    /// Units staged by the first phase of a summon. They are built but not yet added to the world,
    /// and are keyed by unit ID until the second phase takes them out.
    /// </summary>
    Dictionary<int, FVisUnit> mPreSummonUnitsByID = new Dictionary<int, FVisUnit>();

    /// <summary>
    /// The world is kept in VisWorld and used for substep and command polling. Most Execute
    /// overloads reach the world through FApp.VisWorld instead.
    /// </summary>
    public FVisCommandQueue(FVisWorld visWorld)
    {
        VisWorld = visWorld;
    }

    /// <summary>
    /// Builds the dispatch table by reflection, once per type.
    /// </summary>
    static FVisCommandQueue()
    {
        sExecuteMethods = new Dictionary<Type, MethodInfo>();

        // Execute overloads are protected instance methods, so only NonPublic and Instance are
        // needed to find them.
        MethodInfo[] methods = typeof(FVisCommandQueue).GetMethods(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
        for (int i = 0; i < methods.Length; i++)
        {
            MethodInfo methodInfo = methods[i];
            // A method is accepted only when all of these hold: it is named Execute, it takes
            // exactly one parameter, that parameter is a kind of FVisCommand, and it returns bool.
            // Any other method is skipped.
            if (methodInfo.Name != "Execute") continue;
            ParameterInfo[] methodParameters = methodInfo.GetParameters();
            if (methodParameters == null || methodParameters.Length != 1) continue;
            Type parameterType = methodParameters[0].ParameterType;
            if (!typeof(FVisCommand).IsAssignableFrom(parameterType)) continue;
            if (methodInfo.ReturnType != typeof(bool)) continue;
            // The key is the declared parameter type. DispatchCommand looks methods up by the
            // command's runtime type, so each command type needs an overload whose parameter is
            // exactly that type.
            sExecuteMethods[parameterType] = methodInfo;
        }
    }

    public List<FVisCommand> PendingVisCommands
    {
        get { return mPendingVisCommands; }
    }

    public List<FVisCommand> WaitingVisCommands
    {
        get { return mWaitingVisCommands; }
    }

    public FVisWorld VisWorld
    {
        get;
        protected set;
    }

    /*
     * Update
     *  /debug -
     */
    public void Update(float deltaTime)
    {
        // This local is set to false and never changed in this method, so the substep and sim-step
        // gates below apply to every command.
        bool finishImmediately = false;

        // New substeps are fetched only after the manager has used up its queue. Substep batches
        // therefore never overlap.
        if (VisWorld.VisSubStepManager.mQueuedSubSteps.Count == 0)
        {
            VisWorld.SimWorld.GetPendingSubStepData(mSubSteps);
            if (mSubSteps.Count > 0)
            {
                VisWorld.VisSubStepManager.SetNewSubSteps(mSubSteps);
                mSubSteps.Clear();
            }
        }
        VisWorld.VisSubStepManager.Update(deltaTime);

        // The sim world fills both lists. When it reports new commands, the pending list is
        // scanned for turn changes; for example, a new-turn-player command at top step 12 sets the
        // marker to 12. If several are found, the last one in the list wins.
        if (VisWorld.SimWorld.GetPendingVisCommands(mPendingVisCommands, mWaitingVisCommands))
        {
            for (int i = 0; i < mPendingVisCommands.Count; i++)
            {
                FVisCommand command = mPendingVisCommands[i];
                if(command is FVisCommandNewTurnPlayer && command.SubStep != null && command.SubStep.TopStep != null)
                {
                    mLastTurnChangeSimStep = command.SubStep.TopStep.SimStepNumber;
                }    
            }
        }

        mToRemove.Clear();
        mIsDeferringEvents = true;
        // The loop re-reads Count on every pass. Commands appended while it runs, such as those a
        // finished summon re-queues, are therefore still reached in the same Update.
        for (int i = 0; i < mPendingVisCommands.Count; i++)
        {
            FVisCommand command = mPendingVisCommands[i];
            if (!finishImmediately)
            {
                // A command whose substep has not started is left pending for a later frame. A
                // command with no substep is not held here.
                if (command.SubStep != null && !command.SubStep.Started)
                    continue;
                if (HasPendingVisCommandsOfEarlierSimStep(command))
                    continue;
                // The substep is told the command started before the command runs, so anything the
                // Execute overload registers against it happens after that.
                if (command.SubStep != null)
                    command.SubStep.VisCommandStarted(command);
            }
            // The command is marked for removal whatever its Execute returns, including false or
            // no handler at all. Pending commands are never retried.
            DispatchCommand(command);
            mToRemove.Add(command);
        }
        mIsDeferringEvents = false;
        // Deferred events are replayed only after mIsDeferringEvents is false again, so these
        // calls really release waiting commands. Commands released here land in the pending list
        // and are considered on the next Update.
        for (int i = 0; i < mDeferredEvents.Count; i++)
        {
            FVisCommandEventEntry entry = mDeferredEvents[i];
            NotifyEvent(entry.SourceID, entry.EventString, entry.IgnoreSimID, entry.ForceEventStart);
        }
        mDeferredEvents.Clear();
        for (int i = 0; i < mToRemove.Count; i++)
        {
            mPendingVisCommands.Remove(mToRemove[i]);
        }
    }

    /*
     * NotifyEvent
     *  /debug -
     */
    public void NotifyEvent(FSimID sourceID, string eventString, bool ignoreSimID = false, bool forceEventStart = false)
    {
        // While Update is dispatching, the event is only recorded with all four arguments, and
        // Update replays it later.
        if (mIsDeferringEvents)
        {
            mDeferredEvents.Add(new FVisCommandEventEntry(sourceID, eventString) { IgnoreSimID = ignoreSimID, ForceEventStart = forceEventStart });
            return;
        }

        mReleasedWaitingCommands.Clear();
        FVisCommand command = null;

        // A waiting command matches when its event string is equal and either ignoreSimID is set
        // or its WaitSimID equals sourceID. Every match is added to the pending list, not only the
        // first.
        for (int i = 0; i < mWaitingVisCommands.Count; i++)
        {
            command = mWaitingVisCommands[i];

            if (command.WaitSimID != sourceID && !ignoreSimID)
                continue;
            if (command.WaitEvent != eventString)
                continue;

            mReleasedWaitingCommands.Add(command);
            mPendingVisCommands.Add(command);
        }

        // Each released command leaves the waiting list, and its substep, if any, is started
        // through the global world's substep manager. forceEventStart chooses the forced start.
        for (int i = 0; i < mReleasedWaitingCommands.Count; i++)
        {
            command = mReleasedWaitingCommands[i];
            mWaitingVisCommands.Remove(command);
            if (command.SubStep != null)
            {
                if (forceEventStart)
                    FApp.VisWorld.VisSubStepManager.ForceStartEventRelatedSubstep(command.SubStep);
                else
                    FApp.VisWorld.VisSubStepManager.StartEventRelatedSubstep(command.SubStep);
            }
        }
        mReleasedWaitingCommands.Clear();
    }

    /// <summary>
    /// Holds back a command from the turn-change step while any queued command from an earlier step
    /// remains. Example: the marker is 12 and this command's top step is 12; a waiting command at
    /// step 11 gives true, so Update skips this one for now. A command at step 13 returns false at
    /// once. So does any command without a substep or top step.
    /// </summary>
    bool HasPendingVisCommandsOfEarlierSimStep(FVisCommand command)
    {
        bool result = false;
        if(command.SubStep != null 
            && command.SubStep.TopStep !=null)
        {
            int simStepNumber = command.SubStep.TopStep.SimStepNumber;
            if (simStepNumber != mLastTurnChangeSimStep)
                return false;
            FVisCommand otherCommand = null;
            // Both the waiting and the pending lists are checked. The command itself is in the
            // pending list, but its own step is never lower than itself, so it does not block
            // itself.
            for (int i = 0; i < mWaitingVisCommands.Count; i++)
            {
                otherCommand = mWaitingVisCommands[i];
                if (otherCommand.SubStep != null
                    && otherCommand.SubStep.TopStep.SimStepNumber < simStepNumber)
                    return true;
            }

            for (int i = 0; i < mPendingVisCommands.Count; i++)
            {
                otherCommand = mPendingVisCommands[i];
                if (otherCommand.SubStep != null
                    && otherCommand.SubStep.TopStep.SimStepNumber < simStepNumber)
                    return true;
            }
        }
        return result;
    }

    /*
     * DispatchCommand
     *  /debug -
     */
    protected bool DispatchCommand(FVisCommand command)
    {
        // Finds the Execute overload for the command's runtime type. If the lookup gives null,
        // nothing runs and false is returned. Otherwise the overload is called through
        // FCoreUtil.SafeInvoke and its bool result is returned.
        MethodInfo methodInfo = sExecuteMethods.Get(command.GetType());
        if (methodInfo == null) return false;
        return (bool)FCoreUtil.SafeInvoke(methodInfo, this, command);
    }


    /*
     * Cleanup
     *  /debug -
     */
    public void Cleanup()
    {
        // Empties every list and the staging table, then drops the world reference.
        mPendingVisCommands.Clear();
        mWaitingVisCommands.Clear();
        mToRemove.Clear();
        mReleasedWaitingCommands.Clear();
        mDeferredEvents.Clear();
        mPreSummonUnitsByID.Clear();

        VisWorld = null;
    }

    /*
     * Execute
     *  /debug -
     */
    #region Register Commands

    protected bool Execute(FVisCommandCreateUnit command)
    {
        // Creating a unit that already exists in the world counts as success and creates nothing.
        // That makes repeated create commands harmless.
        FVisUnit existingUnit = FApp.VisWorld.GetVisUnit(command.UnitID);
        if (existingUnit != null)
        {
            return true;
        }

        FApp.VisWorld.CreateVisUnit(command.UnitID);
        return true;
    }

    /// <summary>
    /// Returns false when the unit is not in the world. Otherwise it switches the unit from the old
    /// player to the new one.
    /// </summary>
    protected bool Execute(FVisCommandConvertUnit command)
    {
        FVisUnit visUnit = FApp.VisWorld.GetVisUnit(command.UnitID);
        if (visUnit == null)
            return false;

        visUnit.ConvertPlayer(command.OldPlayerID, command.NewPlayerID);
        return true;
    }

    /// <summary>
    /// Summons run in two phases. A command with PreSummonEvent stages a detached unit carrying the
    /// summon's stats. A later command without that flag shows the staged unit in the world.
    /// </summary>
    protected bool Execute(FVisCommandSummonUnit command)
    {
        FVisUnit visUnit = FApp.VisWorld.GetVisUnit(command.UnitID);
        // If the unit is already in the world, a pre-summon has nothing to stage.
        if (visUnit != null && command.PreSummonEvent)
            return true;

        // SIM WORLD LOOKUP BECAUSE OF UNMERGED
        FSimUnit simUnit = FApp.VisWorld.SimWorld.GetUnitByID(command.UnitID);
        // The sim unit must exist for both phases. When it is gone, the command succeeds without
        // doing anything.
        if (simUnit == null)
            return true;

        if (command.PreSummonEvent)
        {
            // The unit is built but not added to the world. It lives only in mPreSummonUnitsByID
            // until the second phase.
            visUnit = new FVisUnit(FApp.VisWorld, command.UnitID);
            if (visUnit == null)
                return false;
            mPreSummonUnitsByID[command.UnitID] = visUnit;

            visUnit.MaximumHitpoints = command.MaximumHitpoints;
            visUnit.Hitpoints = command.HitPoints;
            visUnit.IsKO = command.IsKO;
            visUnit.BaseDamage = command.BaseDamage;
            visUnit.BaseDefend = command.BaseDefend;
            visUnit.BaseHeal = command.BaseHeal;
            visUnit.MoveRange = command.MoveRange;
            visUnit.MinimumRange = command.MinimumRange;
            visUnit.MaximumRange = command.MaximumRange;
            visUnit.MaximumActionPoints = command.MaximumActionPoints;
            visUnit.ActionPoints = command.ActionPoints;
            visUnit.MaximumArmor = command.MaximumArmor;
            visUnit.Armor = command.Armor;
            visUnit.Dodge = command.Dodge;
            visUnit.Knockback = command.Knockback;
            visUnit.Smash = command.Smash;
            visUnit.Pierce = command.Pierce;
            visUnit.Chain = command.Chain;
            visUnit.CanRevenge = command.CanRevenge;
            visUnit.IsVeiled = command.mVeiled;

            return true;
        }

        // A unit already marked as killed this turn is handled by the world's own pre-killed
        // summon path, not by the staged unit.
        if (FApp.VisWorld.IsPreKilledThisTurn(command.UnitID))
        {
            FApp.VisWorld.SummonPreKilledUnit(command.UnitID);
            return true;
        }

        // No staged unit means no earlier pre-summon for this ID, so the second phase fails.
        mPreSummonUnitsByID.TryGetValue(command.UnitID, out visUnit);
        if (visUnit == null)
            return false;

        // The game object is created at the target tile before the summon action starts, and the
        // unit is added to the world after it.
        visUnit.CreateGO(command.TargetPosition);
        visUnit.FaceDefaultDirection(0.0f);
        FVisUnitAction action = visUnit.DoSummon(command.SummonAnimation);
        FVisUnitActionHelpers.RegisterCommand(action, command);
        FApp.VisWorld.AddVisUnit(visUnit);
        FApp.VisWorld.TryRemoveSummonPendingEffectOnTile(visUnit.GetTilePosition());
        if (command.SubStep != null)
        {
            // The substep gets a finish time of 0.7 for the summon.
            command.SubStep.SetFinishTime(0.7f);
        }

        // Commands that were parked on the staged unit, such as property changes from
        // FVisCommandSimInt, go back into the pending list. Because Update's loop re-reads the
        // count, they can run in this same pass.
        for (int i = 0; i < visUnit.mVisCommandsPendingSummon.Count; i++)
        {
            FVisCommand pendingCommand = visUnit.mVisCommandsPendingSummon[i];
            if (pendingCommand != null)
                mPendingVisCommands.Add(pendingCommand);
        }

        // Dropping the staging entry ends the second phase. Another command with the same ID would
        // then find no staged unit.
        if (mPreSummonUnitsByID.ContainsKey(command.UnitID))
            mPreSummonUnitsByID.Remove(command.UnitID);

        return true;
    }

    /// <summary>
    /// Needs both the vis unit and its sim unit. The equip action is tied to the command, and the
    /// substep gets a finish time of 0.3.
    /// </summary>
    protected bool Execute(FVisCommandEquipGear command)
    {
        FVisUnit visUnit = FApp.VisWorld.GetVisUnit(command.UnitID);
        if (visUnit == null || visUnit.SimUnit == null)
            return false;

        FVisUnitAction action = visUnit.DoEquip(command.GearID, command.SuppressEquipAnim);
        FVisUnitActionHelpers.RegisterCommand(action, command);

        if (command.SubStep != null)
        {
            command.SubStep.SetFinishTime(0.3f);
        }
        return true;
    }

    /// <summary>
    /// When the unit is missing, any kill check except pending-summon turns the move into a
    /// harmless success. Otherwise the failure message is built and false is returned.
    /// </summary>
    protected bool Execute(FVisCommandMove command)
    {
        FVisUnit visUnit = FApp.VisWorld.GetVisUnit(command.UnitID);
        if (visUnit == null)
        {
            if (ValidMissingUnitTest(command.UnitID, MissingUnitArgs.AllKillTests))
                return true;
            FAssertUnitNotFound(command.UnitID, command);
            return false;
        }

        // A selected unit that the control player does not own is deselected before it moves. This
        // happens only while the world page exists.
        if (!visUnit.IsControlPlayersUnit() && visUnit.Selected && FApp.PageVisWorld != null)
            FApp.VisWorld.ClearAllSelection();

        FVisUnitAction action = visUnit.DoMove(command.Waypoints, command.IsKnockback, true);
        FVisUnitActionHelpers.RegisterCommand(action, command);

        return true;
    }

    /// <summary>
    /// Passes the turn change straight to the world. Update has already used this command type to
    /// set the turn-change step marker.
    /// </summary>
    protected bool Execute(FVisCommandNewTurnPlayer command)
    {
        FApp.VisWorld.NewTurnPlayer(command.OldPlayerID, command.NewPlayerID, command.RoundCount, command.TurnTimeRemaining);
        return true;
    }

    /// <summary>
    /// Only players other than the control player take the sim's wait time. A missing player is
    /// ignored.
    /// </summary>
    protected bool Execute(FVisCommandPlayerWaitTime command)
    {
        // don't align the control player's wait time...
        if (FApp.VisWorld.ControlPlayerID != command.PlayerID)
        {
            FVisPlayer visPlayer = FApp.VisWorld.GetVisPlayer(command.PlayerID);
            if (visPlayer != null)
            {
                visPlayer.SetWaitTime(command.WaitTime);
            }
        }
        return true;
    }

    /// <summary>
    /// Builds a message with the unit ID, the world's debug string for the unit and the command's
    /// text. When critical is true, the message starts with "CRITICAL: ".
    /// </summary>
    void FAssertUnitNotFound(int unitID, FVisCommand command, bool critical = false)
    {
        string crit = critical ? "CRITICAL: " : string.Empty;
        string assertFormat = crit + "FVisCommandQueue: Could not find vis unit " + unitID
                                + " " + FApp.VisWorld.GetUnitDebugString(unitID)
                                + " " + command.ToString();
    }

    /// <summary>
    /// A missing unit is reported as critical here, unlike the other unit commands, and the command
    /// fails.
    /// </summary>
    protected bool Execute(FVisCommandAnimation command)
    {
        FVisUnit visUnit = FApp.VisWorld.GetVisUnit(command.UnitID);

        if (visUnit == null)
        {
            FAssertUnitNotFound(command.UnitID, command, true);
            return false;
        }

        string animName = string.Empty;
        // AnimationNames is searched in order, and the first name the unit has is used. If none
        // match, animName stays empty when passed on.
        foreach (string name in command.AnimationNames)
        {
            if (visUnit.HasAnimation(name))
            {
                animName = name;
                break;
            }
        }

        FVisUnitAction action = visUnit.DoAnimation(command.CommandName,
                                                    animName,
                                                    command.GearName,
                                                    command.SpellName,
                                                    command.TargetIDs,
                                                    command.TargetPositions,
                                                    command.DamageAmounts,
                                                    command.HealAmounts,
                                                    true, /*DamageIgnoreAnimation*/
                                                    command.FromRevenge,
                                                    command.Pierce,
                                                    command.Critical,
                                                    command.Smash);
        FVisUnitActionHelpers.RegisterCommand(action, command);
        return true;
    }

    /*
     * Execute
     *  /debug -
     */
    protected bool Execute(FVisCommandHealUnit command)
    {
        // Heal and damage accept a missing unit when it is killed, about to be killed, has a
        // pending kill, or has a pending summon. Unlike AllKillTests, they do not accept a unit
        // killed in an earlier turn.
        FVisUnit visUnit = FApp.VisWorld.GetVisUnit(command.UnitID);

        if (visUnit == null)
        {
            // n.b this might have a different flavor/result. removed vis unit existing now until sim backend sends info that unit is removed.
            if (ValidMissingUnitTest(command.UnitID, MissingUnitArgs.KilledThisTurn
                                                     | MissingUnitArgs.WillBeKilledThisTurn
                                                     | MissingUnitArgs.PendingKillCommand
                                                     | MissingUnitArgs.PendingSummon))
                return true;
            FAssertUnitNotFound(command.UnitID, command);
            return false;
        }

        // A knocked-out unit ignores heals unless the command is a revive. The ignored heal still
        // counts as success.
        if (visUnit.IsKO && !command.IsRevive)
            return true;

        visUnit.TakeHeal(command.Amount, command.IsRegen);
        return true;
    }

    /// <summary>
    /// Bit flags that choose which checks ValidMissingUnitTest runs. AllKillTests covers bits 0, 1,
    /// 2 and 4, which is 23. KillOrNotSummoned adds PendingSummon, which is 31. All sets every bit
    /// the checks use.
    /// </summary>
    [Flags]
    enum MissingUnitArgs
    {
        none = 0,
        KilledThisTurn = 1 << 0,
        WillBeKilledThisTurn = 1 << 1,
        PendingKillCommand = 1 << 2,
        PendingSummon = 1 << 3,
        WasKilledEarlier = 1 << 4,

        AllKillTests = KilledThisTurn 
           | WillBeKilledThisTurn
           | PendingKillCommand
           | WasKilledEarlier,

        KillOrNotSummoned = KilledThisTurn 
           | WillBeKilledThisTurn
           | PendingKillCommand
           | WasKilledEarlier
           | PendingSummon,

        All = 0x0FFFFFFF,
    }

    /// <summary>
    /// The requested checks run in the order listed, and the first one that passes returns true. A
    /// unit that passes none, or a call with none, gets false. Callers treat true as meaning a
    /// missing unit is expected, so the command succeeds without doing anything.
    /// </summary>
    bool ValidMissingUnitTest(int unitID, MissingUnitArgs args = MissingUnitArgs.All)
    {
       if ((args & MissingUnitArgs.KilledThisTurn) > 0 && FApp.VisWorld.WasUnitKilledThisTurn(unitID))
          return true;
       if ((args & MissingUnitArgs.WillBeKilledThisTurn) > 0 && FApp.VisWorld.IsPreKilledThisTurn(unitID))
          return true;
       // Only the pending list is searched. Commands in the waiting list do not count.
       if((args & MissingUnitArgs.PendingKillCommand) > 0 && IsThereAPendingKillCommand(unitID))
          return true;
       if((args & MissingUnitArgs.PendingSummon) > 0 && IsThereAPendingSpawnCommand(unitID))
          return true;
       if((args & MissingUnitArgs.WasKilledEarlier) > 0 && FApp.VisWorld.WasUnitKilledEver(unitID))
          return true;
       return false;
    }

    /// <summary>
    /// Damage first puts the unit's armor back to the value the sim had before the hit. It keeps
    /// the difference so a later SetArmor command can take it back out.
    /// </summary>
    protected bool Execute(FVisCommandDamageUnit command)
    {
        FVisUnit visUnit = FApp.VisWorld.GetVisUnit(command.UnitID);

        if (visUnit == null)
        {
            if (ValidMissingUnitTest(command.UnitID, MissingUnitArgs.KilledThisTurn
                                                     | MissingUnitArgs.WillBeKilledThisTurn
                                                     | MissingUnitArgs.PendingKillCommand
                                                     | MissingUnitArgs.PendingSummon))
                return true;
            FAssertUnitNotFound(command.UnitID, command);
            return false;
        }
        // Example: the unit shows armor 2 and the command says 5 before the hit. The delta grows
        // by 3 and the armor is set to 5. The delta adds up across hits until SetArmor clears it.
        if (visUnit.Armor != command.PreDamageArmor)
        {
            visUnit.VisCommandDamageArmorDelta += command.PreDamageArmor - visUnit.Armor;
            visUnit.Armor = command.PreDamageArmor;
        }

        FVisUnitAction action = visUnit.TakeDamage(command.Amount, command.FlyoffAmount, true, true, command.Pierce);
        FVisUnitActionHelpers.RegisterCommand(action, command);

        // An impact effect is spawned on the unit only when a DamageFX name is set and the effect
        // manager knows it.
        if (FCoreUtil.Valid(command.DamageFX))
        {
            FImpactEffect impactEffect = FImpactEffectManager.GetImpactEffect(command.DamageFX);
            if (impactEffect != null)
            {
                impactEffect.SpawnOnTarget(null, visUnit);
            }
        }
        return true;
    }

    /// <summary>
    /// Linear scan of the pending list only. Waiting commands do not count.
    /// </summary>
    public bool IsVisCommandWithTypePending(FVisCommand.CommandTypes type)
    {
        foreach (var command in mPendingVisCommands)
        {
            if(command.CommandType == type)
                return true;
        }
        return false;
    }

    /// <summary>
    /// True when a kill command for this unit ID is in the pending list.
    /// </summary>
    bool IsThereAPendingKillCommand(int unitID)
    {
        for (int i = 0; i < mPendingVisCommands.Count; i++)
        {
            var testCommand = mPendingVisCommands[i];
            var killCommand = testCommand as FVisCommandKillUnit;
            if(killCommand != null
               && killCommand.UnitID == unitID)
                return true;
        }
        return false;
    }

    /// <summary>
    /// True when a summon command for this unit ID is pending, whether it is the pre-summon or the
    /// second phase.
    /// </summary>
    bool IsThereAPendingSpawnCommand(int unitID)
    {
       for (int i = 0; i < mPendingVisCommands.Count; i++)
       {
          var testCommand = mPendingVisCommands[i];
          var spawnCommand = testCommand as FVisCommandSummonUnit;
          if (spawnCommand != null
             && spawnCommand.UnitID == unitID)
             return true;
       }
       return false;
    }

    /*
     * Execute
     *  /debug -
     */
    protected bool Execute(FVisCommandSetHitpoints command)
    {
        // Sets hit points directly. A missing unit that passes the kill checks is skipped without
        // failing.
        FVisUnit visUnit = FApp.VisWorld.GetVisUnit(command.UnitID);

        if (visUnit == null)
        {
            if (ValidMissingUnitTest(command.UnitID, MissingUnitArgs.AllKillTests))
                return true;
            FAssertUnitNotFound(command.UnitID, command);
            return false;
        }
        visUnit.Hitpoints = command.Hitpoints;
        return true;
    }
    
    /*
     * Execute
     *  /debug -
     */
    protected bool Execute(FVisCommandSwitchStats command)
    {
        // Swaps the unit's stats through the unit itself. Missing units follow the same kill-check
        // rule.
        FVisUnit visUnit = FApp.VisWorld.GetVisUnit(command.UnitID);

        if (visUnit == null)
        {
            if (ValidMissingUnitTest(command.UnitID, MissingUnitArgs.AllKillTests))
                return true;
            FAssertUnitNotFound(command.UnitID, command);
            return false;
        }
        visUnit.SwitchStats();
        return true;
    }

    /*
     * Execute
     *  /debug -
     */
    protected bool Execute(FVisCommandFlyoff command)
    {
        // Shows a flyoff of the given type and points on the unit.
        FVisUnit visUnit = FApp.VisWorld.GetVisUnit(command.UnitID);

        if (visUnit == null)
        {
            if (ValidMissingUnitTest(command.UnitID, MissingUnitArgs.AllKillTests))
                return true;
            FAssertUnitNotFound(command.UnitID, command);
            return false;
        }
        visUnit.Flyoff(command.FlyoffType, command.Points);
        return true;
    }

    /*
     * Execute
     *  /debug -
     */
    protected bool Execute(FVisCommandKillUnit command)
    {
        // Plays the death through the unit, with the KO, execute and animation options from the
        // command. The resulting action is tied to the command.
        FVisUnit visUnit = FApp.VisWorld.GetVisUnit(command.UnitID);

        if (visUnit == null)
        {
            if (ValidMissingUnitTest(command.UnitID, MissingUnitArgs.AllKillTests))
                return true;
            FAssertUnitNotFound(command.UnitID, command);
            return false;
        }

        FVisUnitAction action = visUnit.DoDeath(command.UnitIsKO, command.IsExecute, false, command.AnimationName, command.DeathAutoFlyoff);
        FVisUnitActionHelpers.RegisterCommand(action, command);

        return true;
    }

    /*
     * Execute
     *  /debug -
     */
    protected bool Execute(FVisCommandKOUnit command)
    {
        // Plays the knock-out and ties the action to the command. Missing units are handled the
        // same way as for kills.
        FVisUnit visUnit = FApp.VisWorld.GetVisUnit(command.UnitID);

        if (visUnit == null)
        {
            if (ValidMissingUnitTest(command.UnitID, MissingUnitArgs.AllKillTests)) { return true; }
            FAssertUnitNotFound(command.UnitID, command);
            return false;
        }
        FVisUnitAction action = visUnit.DoKO(false, command.DeathAutoFlyoff);
        FVisUnitActionHelpers.RegisterCommand(action, command);

        return true;
    }

    /*
     * Execute
     *  /debug -
     */
    protected bool Execute(FVisCommandUnsummonUnit command)
    {
        // Plays the unsummon and ties the action to the command.
        FVisUnit visUnit = FApp.VisWorld.GetVisUnit(command.UnitID);

        if (visUnit == null)
        {
            if (ValidMissingUnitTest(command.UnitID, MissingUnitArgs.AllKillTests)) { return true; }
            FAssertUnitNotFound(command.UnitID, command);
            return false;
        }

        FVisUnitAction action = visUnit.DoUnsummon();
        FVisUnitActionHelpers.RegisterCommand(action, command);

        return true;
    }

    /*
     * Execute
     *  /debug -
     */
    protected bool Execute(FVisCommandSimInt command)
    {
        // Sets the named int property on a unit or player through reflection. A property that does
        // not exist, or has no setter, gives false.
        if (command.Target.IDType == FSimID.IDTypes.Unit)
        {
            FVisUnit visUnit = FApp.VisWorld.GetVisUnit(command.Target.ID);
            // A unit that is only staged for summon gets this command parked on it, to be
            // re-queued when the summon completes. Returning false does not keep the command in
            // Update's pending list.
            if (visUnit == null)
            {
                FVisUnit preSummonUnit = null;
                if (mPreSummonUnitsByID.TryGetValue(command.Target.ID, out preSummonUnit) && preSummonUnit != null)
                {
                    preSummonUnit.mVisCommandsPendingSummon.Add(command);
                }
                return false;
            }

            PropertyInfo pInfo = typeof(FVisUnit).GetProperty(command.PropertyName);
            if (pInfo != null)
            {
                MethodInfo getfunc = pInfo.GetGetMethod();
                MethodInfo mInfo = pInfo.GetSetMethod();
                // If the unit's current value still equals StartValue, the absolute Amount is
                // used. Otherwise Delta is applied to what the unit shows now. Example: StartValue
                // 3, Amount 5, Delta 2. If the unit shows 3, it becomes 5; if it shows 4, it
                // becomes 6.
                int newAmount = command.Amount;
                if (getfunc != null)
                {
                    int visNew = 0;
                    // If the getter does not give an int, the cast gives no value and Amount is
                    // used unchanged.
                    int? result = FCoreUtil.SafeInvoke(getfunc, visUnit) as int?;
                    if (result.HasValue)
                    {
                        visNew = result.Value;
                        if (visNew != command.StartValue)
                        {
                            newAmount = visNew + command.Delta;
                        }
                    }
                }

                // The optional ApplyFX effect appears only after the setter is called. Without a
                // setter the method falls through to false.
                if (mInfo != null)
                {
                    FCoreUtil.SafeInvoke(mInfo, visUnit, newAmount);
                    if (FCoreUtil.Valid(command.ApplyFX))
                    {
                        FImpactEffect impactEffect = FImpactEffectManager.GetImpactEffect(command.ApplyFX);
                        if (impactEffect != null)
                        {
                            impactEffect.SpawnOnTarget(null, visUnit);
                        }
                    }
                    return true;
                }
            }
        }
        else if (command.Target.IDType == FSimID.IDTypes.Player)
        {
            // Players get the absolute Amount directly, with no start-value or delta check.
            FVisPlayer visPlayer = FApp.VisWorld.GetVisPlayer(command.Target.ID);
            if (visPlayer == null)
                return false;

            PropertyInfo pInfo = typeof(FVisPlayer).GetProperty(command.PropertyName);
            if (pInfo != null)
            {
                MethodInfo mInfo = pInfo.GetSetMethod();
                if (mInfo != null)
                {
                    FCoreUtil.SafeInvoke(mInfo, visPlayer, command.Amount);
                    return true;
                }
            }
        }
        return false;
    }

    /*
     * Execute
     *  /debug -
     */
    protected bool Execute(FVisCommandSyncHand command)
    {
        // Redraws the target's hand from the sim, fully if FullReset is set. Without the world
        // page this does nothing but still succeeds.
        if (FApp.PageVisWorld != null)
            FApp.PageVisWorld.SyncHand(command.Target, command.FullReset);
        return true;
    }

    /*
     * Execute
     *  /debug -
     */
    protected bool Execute(FVisCommandAddCardToHand command)
    {
        // Without the world page the card is not shown, but the command still succeeds.
        if (FApp.PageVisWorld == null)
            return true;

        FVisUnit visUnit = FApp.VisWorld.GetVisUnit(command.UnitID);
        // If the unit is still in the world, the card is added from the unit's screen position.
        // Otherwise it comes from the deck.
        if (visUnit != null)
            FApp.PageVisWorld.AddCardToHandUnsummon(command.Target, command.CardID, visUnit.GetScreenPosition());
        else
            FApp.PageVisWorld.AddCardToHandFromDeck(command.Target, command.CardID);
        return true;
    }

    /*
     * Execute
     *  /debug -
     */
    protected bool Execute(FVisCommandSetPosition command)
    {
        // Moves the unit to the tile, then plays the GenericDeathPoof effect at its position after
        // the move, if that effect exists.
        FVisUnit visUnit = FApp.VisWorld.GetVisUnit(command.UnitID);

        if (visUnit == null)
        {
            if (ValidMissingUnitTest(command.UnitID, MissingUnitArgs.AllKillTests))
                return true;
            FAssertUnitNotFound(command.UnitID, command);
            return false;
        }

        visUnit.SetTilePosition(command.Position);

        FImpactEffect deathPoofPrefab = FImpactEffectManager.GetImpactEffect("GenericDeathPoof");
        if (deathPoofPrefab != null)
        {
            deathPoofPrefab.SpawnAtPosition(visUnit.Position);
        }

        return true;
    }

    /*
     * Execute
     *  /debug -
     */
    protected bool Execute(FVisCommandSetActionPoints command)
    {
        // Every path for a missing unit returns true, so this command never fails.
        FVisUnit visUnit = FApp.VisWorld.GetVisUnit(command.UnitID);

        if (visUnit == null)
        {
            if (FApp.VisWorld.GameOver)
                return true;
            if (ValidMissingUnitTest(command.UnitID, MissingUnitArgs.AllKillTests))
                return true;
            // SAME HACK!  race condition in backend between move and attack.. just go with command now.
            return true;
        }
        visUnit.ActionPoints = command.ActionPoints;
        // Once the game is over, action points are forced to 0 whatever the command says.
        if (FApp.VisWorld.GameOver)
        {
            visUnit.ActionPoints = 0;
        }
        return true;
    }

    /*
     * Execute
     *  /debug -
     */
    protected bool Execute(FVisCommandSetArmor command)
    {
        // There are two modes. For a unit created in the same sim step as this command, Delta is
        // added to the armor it shows. For any other unit, the sim's absolute armor is used, minus
        // any difference that damage commands stored.
        FVisUnit visUnit = FApp.VisWorld.GetVisUnit(command.UnitID);

        if (visUnit == null)
        {
            if (ValidMissingUnitTest(command.UnitID, MissingUnitArgs.AllKillTests))
                return true;
            FAssertUnitNotFound(command.UnitID, command);
            return false;
        }
        bool thisTurnSummon = false;
        if (visUnit.SimUnit != null && command.SubStep != null && command.SubStep.TopStep != null)
        {
            thisTurnSummon = command.SubStep.TopStep.SimStepNumber == visUnit.SimUnit.CreatedStepNumber;
        }

        // Example: a unit summoned in this step shows 3 and Delta is 2, so it becomes 5.
        if (thisTurnSummon)
        {
            visUnit.Armor = visUnit.Armor + command.Delta;
        }
        else
        {
            visUnit.Armor = command.Armor;
            // Example: the command gives 4 and the stored damage delta is 3, so the armor becomes
            // 1, an update is forced and the delta is reset to 0.
            if (visUnit.VisCommandDamageArmorDelta != 0)
            {
                visUnit.ForceArmorUpdate = true;
                visUnit.Armor = command.Armor - visUnit.VisCommandDamageArmorDelta;
                visUnit.VisCommandDamageArmorDelta = 0;
            }
        }
        return true;
    }

    /*
     * Execute
     *  /debug -
     */
    protected bool Execute(FVisCommandSetStun command)
    {
        // Passes the stun turn count to the unit.
        FVisUnit visUnit = FApp.VisWorld.GetVisUnit(command.UnitID);

        if (visUnit == null)
        {
            if (ValidMissingUnitTest(command.UnitID, MissingUnitArgs.AllKillTests))
                return true;
            FAssertUnitNotFound(command.UnitID, command);
            return false;
        }
        visUnit.SetStunTurns(command.StunTurns);
        return true;
    }

    /*
     * Execute
     *  /debug -
     */
    protected bool Execute(FVisCommandSetRoot command)
    {
        // Passes the root turn count to the unit.
        FVisUnit visUnit = FApp.VisWorld.GetVisUnit(command.UnitID);

        if (visUnit == null)
        {
            if (ValidMissingUnitTest(command.UnitID, MissingUnitArgs.AllKillTests))
                return true;
            FAssertUnitNotFound(command.UnitID, command);
            return false;
        }
        visUnit.SetRootTurns(command.RootTurns);
        return true;
    }

    /*
     * Execute
     *  /debug -
     */
    protected bool Execute(FVisCommandSetPoison command)
    {
        // Passes the poison amount to the unit.
        FVisUnit visUnit = FApp.VisWorld.GetVisUnit(command.UnitID);

        if (visUnit == null)
        {
            if (ValidMissingUnitTest(command.UnitID, MissingUnitArgs.AllKillTests))
                return true;
            FAssertUnitNotFound(command.UnitID, command);
            return false;
        }
        visUnit.SetPoison(command.PoisonAmount);
        return true;
    }

    /*
     * Execute
     *  /debug -
     */
    protected bool Execute(FVisCommandSetShield command)
    {
        // Passes the shield amount to the unit.
        FVisUnit visUnit = FApp.VisWorld.GetVisUnit(command.UnitID);

        if (visUnit == null)
        {
            if (ValidMissingUnitTest(command.UnitID, MissingUnitArgs.AllKillTests))
                return true;
            FAssertUnitNotFound(command.UnitID, command);
            return false;
        }
        visUnit.SetShield(command.ShieldAmount);
        return true;
    }

    /*
     * Execute
     *  /debug -
     */
    protected bool Execute(FVisCommandSetHasAura command)
    {
        // Aura commands also tolerate a unit whose summon is still pending, since the check uses
        // KillOrNotSummoned.
        FVisUnit visUnit = FApp.VisWorld.GetVisUnit(command.UnitID);

        if (visUnit == null)
        {
            if (ValidMissingUnitTest(command.UnitID, MissingUnitArgs.KillOrNotSummoned))
                return true;
            FAssertUnitNotFound(command.UnitID, command);
            return false;
        }
        visUnit.SetHasAuraCount(command.HasAuraCount);
        return true;
    }

    /*
     * Execute
     *  /debug -
     */
    protected bool Execute(FVisCommandSetGivesAura command)
    {
        // Same missing-unit rule as the has-aura count, since this also uses KillOrNotSummoned.
        FVisUnit visUnit = FApp.VisWorld.GetVisUnit(command.UnitID);

        if (visUnit == null)
        {
            if (ValidMissingUnitTest(command.UnitID, MissingUnitArgs.KillOrNotSummoned)) 
                return true;
            FAssertUnitNotFound(command.UnitID, command);
            return false;
        }
        visUnit.SetGivesAuraCount(command.GivesAuraCount);
        return true;
    }

    /*
     * Execute
     *  /debug -
     */
    protected bool Execute(FVisCommandVisEffect command)
    {
        // VisData is split on '.' and needs at least two parts. The first names the kind and the
        // second names the asset; any further parts are ignored. An unknown kind still returns
        // true.
        if (!FCoreUtil.Valid(command.VisData))
            return false;
        FVisUnit visUnit = FApp.VisWorld.GetVisUnit(command.UnitID);

        if (visUnit == null)
        {
            if (ValidMissingUnitTest(command.UnitID, MissingUnitArgs.KillOrNotSummoned))
                return true;
            FAssertUnitNotFound(command.UnitID, command);
            return false;
        }

        string[] split = command.VisData.Split('.');
        if (split.Length < 2)
            return false;

        switch (split[0])
        {
            case "ImpactEffect":
                if (FCoreUtil.Valid(split[1]))
                {
                    FImpactEffect impactFX = FImpactEffectManager.GetImpactEffect(split[1]);
                    if (impactFX != null)
                    {
                        // The impact effect appears half a unit above the unit's position, with no
                        // rotation.
                        impactFX.SpawnAtPosition(visUnit.Position + new Vector3(0f, 0.5f, 0f), Quaternion.identity);
                    }
                }
                break;
            case "ShootProjectile":
                if (FCoreUtil.Valid(split[1]))
                {
                    // The projectile is created as a unit of its own. Its meteor action aims at
                    // this unit with the command's damage, is tied to the command and is then
                    // added to the world.
                    FVisUnit projectile = FApp.VisWorld.CreateProjectile(split[1]);
                    if (projectile != null)
                    {
                        FVisUnitActionMeteor action = projectile.DoMeteor(visUnit, command.Damage, true);
                        FVisUnitActionHelpers.RegisterCommand(action, command);
                        FApp.VisWorld.AddVisUnit(projectile);
                    }
                }
                break;
        }
        return true;
    }

    /// <summary>
    /// Turns the named trigger on or off on this queue's own world, when both the world and its
    /// triggers exist.
    /// </summary>
    protected bool Execute(FVisCommandActivateVisTrigger command)
    {
        bool removeIt = false;
        if (VisWorld != null && VisWorld.Triggers != null)
        {
            if (command.Activate)
                VisWorld.Triggers.ActivateTrigger(command.VisTriggerName);
            else
                VisWorld.Triggers.DeactivateTrigger(command.VisTriggerName);
        }
        return removeIt;
    }

    /*
     * Execute
     *  /debug -
     */
    protected bool Execute(FVisCommandPlayerCrystalHitpoints command)
    {
        // Sets the player's crystal hit points directly. It fails only when the player is missing.
        FVisPlayer visPlayer = FApp.VisWorld.GetVisPlayer(command.PlayerID);
        if (visPlayer == null)
            return false;
        visPlayer.CrystalHitpoints = command.Hitpoints;
        return true;
    }

    /*
     * Execute
     *  /debug -
     */
    protected bool Execute(FVisCommandPlayerMana command)
    {
        // Only updates newer than the last one applied are used, so stale or repeated mana updates
        // are dropped.
        FVisPlayer visPlayer = FApp.VisWorld.GetVisPlayer(command.PlayerID);
        if (visPlayer == null)
            return false;

        // Example: LastManaCommand is 7. Counter 7 returns true and changes nothing; counter 8
        // records 8 and applies the mana.
        if (visPlayer.LastManaCommand < command.CommandCounter)
        {
            visPlayer.LastManaCommand = command.CommandCounter;
        }
        else
        {
            return true;
        }

        visPlayer.Mana = command.Mana;
        visPlayer.ManaCap = command.ManaCap;
        return true;
    }

    /*
     * Execute
     *  /debug -
     */
    protected bool Execute(FVisCommandPlayerPop command)
    {
        // Copies the population count and cap to the player.
        FVisPlayer visPlayer = FApp.VisWorld.GetVisPlayer(command.PlayerID);
        if (visPlayer == null)
            return false;
        visPlayer.PopCount = command.PopCount;
        visPlayer.PopCap = command.PopCap;
        return true;
    }

    /*
     * Execute
     *  /debug -
     */
    protected bool Execute(FVisCommandPlayerPiles command)
    {
        // Copies every pile and card counter from the command to the player.
        FVisPlayer visPlayer = FApp.VisWorld.GetVisPlayer(command.PlayerID);
        if (visPlayer == null)
            return false;
        visPlayer.NumberCardsInDrawPile = command.NumberCardsInDrawPile;
        visPlayer.NumberCardsInHand = command.NumberCardsInHand;
        visPlayer.NumberCardsInDiscards = command.NumberCardsInDiscards;
        visPlayer.HandLimit = command.HandLimit;
        visPlayer.NumberCardsPlayed = command.NumberCardsPlayed;
        visPlayer.NumberPowersPlayed = command.NumberPowersPlayed;
        visPlayer.Mulliganed = command.Mulliganed;
        visPlayer.DrawBurnDamage = command.CurrentDrawBurnDamage;
        visPlayer.NumberDiscardsThisTurn = command.NumberDiscardsThisTurn;
        return true;
    }

    /*
     * Execute
     *  /debug -
     */
    protected bool Execute(FVisCommandPlayerTakeDrawBurnDamage command)
    {
        // Stores the burn damage on the player and passes it to the world page for display.
        FVisPlayer visPlayer = FApp.VisWorld.GetVisPlayer(command.PlayerID);
        if (visPlayer == null)
            return false;
        visPlayer.DrawBurnDamage = command.Damage;
        FApp.PageVisWorld.HandlePlayerTakeDrawBurnDamage(visPlayer, command.Damage);
        return true;
    }

    /*
     * Execute
     *  /debug -
     */
    protected bool Execute(FVisCommandPlayedCard command)
    {
        // A played card may be shown for review. That happens only for the control player's own
        // live play: the sim must allow limited advance and must not be playing back a recorded
        // game.
        FVisPlayer visPlayer = FApp.VisWorld.GetVisPlayer(command.PlayerID);
        if (visPlayer == null)
            return false;
        bool isSummon = false;
        bool reviewCard = FApp.VisWorld.SimWorld.SafeForVisLimitedAdvance && !FApp.VisWorld.SimWorld.IsPlayingRecordGame && visPlayer.ID == FApp.VisWorld.ControlPlayerID;

        // Summon cards, found by their SummonCard tag, are never reviewed.
        FSimCard simCard = visPlayer.SimPlayer.Piles.GetCardByID(command.CardID, true, true, true, true);
        if (simCard != null && simCard.ProtoCard.IsTag("SummonCard"))
        {
            isSummon = true;
            reviewCard = false;
        }
        // A no-op play skips the page entirely, but the substep handling below still runs.
        if (!command.NoOp)
            FApp.PageVisWorld.HandlePlayedCard(visPlayer, command.CardID, command, reviewCard);
        // Under those same live conditions, for a human control player, a summon card
        // force-finishes the substep to the standard unblock depth instead of waiting on the card.
        if (command.SubStep != null && !visPlayer.IsAI && FApp.VisWorld.SimWorld.SafeForVisLimitedAdvance && !FApp.VisWorld.SimWorld.IsPlayingRecordGame && visPlayer.ID == FApp.VisWorld.ControlPlayerID)//I don't think spectators should affect timing of replay continuation
        {
            if (isSummon)
            {
                command.SubStep.ForceFinish(command, FSubStep.cStandardUnblockChildrenDepth);
            }
        }
        return true;
    }

    /*
     * Execute
     *  /debug -
     */
    protected bool Execute(FVisCommandGameEnd command)
    {
        // The game end goes to the world, and the substep, if any, is force-finished immediately.
        FApp.VisWorld.HandleGameEnd(command.TurnTimeRemaining);
        if (command.SubStep != null)
        {
            command.SubStep.ForceFinish(command);
        }
        return true;
    }

    /*
     * Execute
     *  /debug -
     */
    protected bool Execute(FVisCommandSequence command)
    {
        // Fails only when no sequence is defined under the command's name.
        FVisSequenceDef visSeq = FVisSequenceDefManager.GetSequenceDef(command.Name);
        if (visSeq == null)
            return false;

        SequenceLaunchArgs args = new SequenceLaunchArgs();
        args.Inputs = command.Inputs;
        args.mGroupFlags = command.mGroupFlags;
        args.mDefaultFlags = command.mDefaultFlags;
        args.mTargetData = command.mTargetData;

        // A TargetPlayerOnly of -1 plays the sequence for everyone. Any other value plays it only
        // when it equals the control player; other clients consume the command without running it.
        if (command.TargetPlayerOnly != -1)
        {
            if (FApp.VisWorld.ControlPlayerID != command.TargetPlayerOnly)
            {
                return true;
            }
        }

        FSequenceRunner sequenceRunner = FApp.VisWorld.SequenceRunManager.StartSequence(command.Name, args);
        if (sequenceRunner != null)
        {
            // The command is tied to the runner only when the sequence actually started.
            sequenceRunner.RegisterCommand(command);
        }
        return true;
    }

    /// <summary>
    /// Passes the kill-cam start straight to the world.
    /// </summary>
    protected bool Execute(FVisCommandKillCamIn command)
    {
        FApp.VisWorld.HandleKillCamIn(command);
        return true;
    }

    /// <summary>
    /// Passes the kill-cam end straight to the world.
    /// </summary>
    protected bool Execute(FVisCommandKillCamOut command)
    {
        FApp.VisWorld.HandleKillCamOut(command);
        return true;
    }

    /// <summary>
    /// Does nothing once the sim is inactive. Otherwise it shows the unlock notice for 1.5, signals
    /// the hint system when present and flashes the changed columns.
    /// </summary>
    protected bool Execute(FVisCommandSummonColumn command)
    {
        if (!FApp.VisWorld.SimWorld.IsActive)
        {
            return true;
        }
        string msg = FLoc.GetString("SummonColumns.Unlocked");
        FApp.PageVisWorld.TurnOnNotifyText(msg, false, 1.5f);
        if (FApp.VisWorld.DynamicHints != null)
            FApp.VisWorld.DynamicHints.SignalHintsMessage("SummonColumnsUnlocked");
        FApp.VisWorld.FlashSummonColumns(command.PlayerID, command.Columns, command.ChangedColumns, command.Add);
        return true;
    }

    /// <summary>
    /// Shows the localized mana increase, with the new amount, only while the sim is active.
    /// </summary>
    protected bool Execute(FVisCommandManaPerTurn command)
    {
        if (!FApp.VisWorld.SimWorld.IsActive)
            return true;
        string msg = FLoc.Format("ManaPerTurn.Increase", command.Mana);
        FApp.PageVisWorld.TurnOnNotifyText(msg, false, 1f, 3f);
        return true;
    }

    /// <summary>
    /// Messages are localized first. Concede messages appear only in multi-duel games. Notify
    /// messages use the page's notify text. Everything else goes to chat.
    /// </summary>
    protected bool Execute(FVisCommandChat command)
    {
        string msg = FLoc.GetString(command.Message);
        if (command.OnConcede)
        {
            if (FApp.LastStatsGameType == TangoMeta.eStatsGameType.cMultiDuel)
                FApp.VisWorld.AddChatFromPlayer(command.PlayerID, msg, false);
        }
        else if (command.Notify)
        {
            FApp.PageVisWorld.TurnOnNotifyText(command.PlayerID, msg);
        }
        else
        {
            FApp.VisWorld.AddChatFromPlayer(command.PlayerID, msg);
        }
        return true;
    }

    /// <summary>
    /// TargetUnitIDs and TargetUnitEffectIDs are read with the same index, so the effect list must
    /// be at least as long as the ID list. Targets missing from the world are skipped.
    /// </summary>
    protected bool Execute(FVisCommandSpell command)
    {
        for (int i = 0; i < command.TargetUnitIDs.Count; i++)
        {
            FVisUnit visTarget = FApp.VisWorld.GetVisUnit(command.TargetUnitIDs[i].ID);
            if (visTarget == null)
                continue;
            visTarget.AddBuffInstance(command.TargetUnitEffectIDs[i],command.BuffEffectTag, command.BuffEffect);
        }
        return true;
    }

    /// <summary>
    /// Sets the revenge flag when the unit exists. A missing unit is ignored.
    /// </summary>
    protected bool Execute(FVisCommandRevenge command)
    {
        FVisUnit visUnit = FApp.VisWorld.GetVisUnit(command.UnitID);
        if (visUnit != null)
            visUnit.CanRevenge = command.CanRevenge;
        return true;
    }

    /// <summary>
    /// Sets the veil flag when the unit exists. A missing unit is ignored.
    /// </summary>
    protected bool Execute(FVisCommandVeil command)
    {
        FVisUnit visUnit = FApp.VisWorld.GetVisUnit(command.UnitID);
        if (visUnit != null)
        {
            visUnit.IsVeiled = command.Veil;
        }
        return true;
    }

    /// <summary>
    /// Entering limbo looks the unit up first. Leaving limbo goes by ID and returns the unit to the
    /// given tile.
    /// </summary>
    protected bool Execute(FVisCommandLimboUnit command)
    {
        if (command.InLimbo)
        {
            FVisUnit visUnit = FApp.VisWorld.GetVisUnit(command.UnitID);
            FApp.VisWorld.PutUnitInLimbo(visUnit);
        }
        else
        {
            FApp.VisWorld.RemoveUnitFromLimbo(command.UnitID, command.TilePosition);
        }
        return true;
    }
    #endregion
}
