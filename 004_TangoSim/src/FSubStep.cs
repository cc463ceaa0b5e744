/*
 * Decides when one node in a tree of timed steps may finish. IsFinished passes if the step was
 * forced. Otherwise every one of these must hold: its wait time has fallen below zero, its finish
 * time has been reached, every tracked action has completed, and every linked command has started.
 * If its flags ask for it, the level above and its left siblings at the same depth must also be
 * done. Those last two checks read per-depth counters held on the tree's root, TopStep. Commands
 * register tracked actions with WaitForAction and report them back through VisCommandCompleted
 * using the returned index.
 */
using System;
using System.Collections.Generic;
using BXPCoreUtil;
using TangoSim;

public class FSubStep
{
   public const int cInvalid = -1;


   public int StepNumber = -1;
   public int PreviousStep = -1;
   public int PreviousPoppedStep = -1;
   public int ParentStep = -1;
   public int SimStepNumber = -1;

   public int MajorStepNumber = -1;

   public const int cStandardUnblockChildrenDepth = 3;

   public int Depth =0;

   public FSubStep Parent;
   public FSubStep PreviousPopped;
   public FSubStep TopStep;
   public int ChildIndex;
   public bool Started;


   public List<FSubStep> ChildSteps = new List<FSubStep>();
   public bool Finished;
   public int CompletedCount;
   public int WaitingActions;


   /// <summary>
   /// IsFinished passes only once this is below zero, so even a step pushed with zero wait must be
   /// counted down before it can finish.
   /// </summary>
   public float TimeRemaining = 0.3f;
   public float FinishTime;
   public float ElapsedTime;

   public bool FinshForced;

   public int StartedVisCommands;
   public List<FVisCommand> LinkedVisCommands = new List<FVisCommand>();

   public bool WaitOnHigherDepth = false;
   public bool WaitOnLeftMostSiblings = true;
   /// <summary>
   /// Per-depth tallies indexed by Depth. They start null and are allocated only on a tree's root,
   /// so the counting methods below must be called on TopStep.
   /// </summary>
   public List<int> TopNodeDepthCounter;
   public List<int> TopNodeDepthCounterComplete;

   /// <summary>
   /// Grows the list with zeros until level is a valid index, then adds one. Example: an empty list
   /// with level 2 becomes [0, 0, 1].
   /// </summary>
   public void CountDepth(int level)
    {
        while (level >= TopNodeDepthCounter.Count)
            TopNodeDepthCounter.Add(0);

        TopNodeDepthCounter[level] = TopNodeDepthCounter[level] + 1;
    }


    public void CountDepthComplete(int level)
    {
        while (level >= TopNodeDepthCounterComplete.Count)
            TopNodeDepthCounterComplete.Add(0);

        TopNodeDepthCounterComplete[level] = TopNodeDepthCounterComplete[level] + 1;
    }

    /// <summary>
    /// A negative level counts as complete, so a root step checking Depth - 1 never waits. A level
    /// with no started or no completed entry yet is not complete.
    /// </summary>
    public bool IsLevelComplete(int level)
    {
        if (level < 0)
            return true;

        if (TopNodeDepthCounter.Count <= level)
            return false;
        if (TopNodeDepthCounterComplete.Count <= level)
            return false;
        return TopNodeDepthCounterComplete[level] >= TopNodeDepthCounter[level];
    }
    
    /// <summary>
    /// index is a step's 1-based position in its depth row, and the step waits until at least index
    /// - 1 steps at that level have completed. Example: index 3 needs 2 completions. Index 0 or 1,
    /// or a level with no steps, never waits.
    /// </summary>
    public bool AreLevelLeftNodesComplete(int level, int index)
    {
        if (level < 0)
            return true;

        if (index <= 1)
            return true;

        if (TopNodeDepthCounter.Count <= level)
            return false;

        if (TopNodeDepthCounter[level] <= 0)
            return true;

        if (TopNodeDepthCounterComplete.Count <= level)
            return false;

        return TopNodeDepthCounterComplete[level] >= index - 1;
    }

    void TempHack()
    {
        StepNumber.ToString();
        PreviousStep.ToString();
        ParentStep.ToString();
        MajorStepNumber.ToString();
    }

    public void VisCommandStarted(FVisCommand command)
    {
        StartedVisCommands++;
    }

    public List<int> ActionCompletionTracker = new List<int>();
    public List<string> ActionCompletionTrackerDebug = new List<string>();
    
    /// <summary>
    /// Each call adds one unset slot and returns its index, which the caller must pass back to
    /// VisCommandCompleted.
    /// </summary>
    public int WaitForAction(FVisCommand command, string debugString)
    {
        this.WaitingActions++;
        ActionCompletionTracker.Add(0);
        ActionCompletionTrackerDebug.Add(debugString);
        return ActionCompletionTracker.Count - 1;
    }

    /// <summary>
    /// Only tracked completions are counted, at most once per slot, so duplicate reports do not
    /// inflate CompletedCount; untracked ones change nothing.
    /// </summary>
    public void VisCommandCompleted(FVisCommand command, bool trackedAction, int acitonIndex)
    {
        if (trackedAction)
        {
            // WaitForAction never returns a negative index, so an index like -1, or one left over
            // after the slots were cleared, ends the step at once.
            if (acitonIndex >= ActionCompletionTracker.Count || acitonIndex < 0)
            {
                this.CompletedCount += 100; // bad action index, don't bother continuing
                ActionCompletionTracker.Clear();
                ForceFinish(command);
                return;
            }
            else 
            {
                if (this.ActionCompletionTracker[acitonIndex] == 0)
                {
                    this.ActionCompletionTracker[acitonIndex] = 1;
                    this.CompletedCount++;
                }
            }
        }
    }

    public bool AreVisCommandsComplete()
    {
        return this.CompletedCount >= this.LinkedVisCommands.Count;
    }

    // Max of the current finish time or whatever is sent in,  
    public void SetFinishTime(float finishTime)
    {
        // Both values are on the same clock as ElapsedTime. Example: finishTime 2.0, FinishTime 1.5
        // gives 2.0.
        FinishTime = Math.Max(finishTime, FinishTime);
    }

    public void SetFixedDelay(FVisCommand command, float fixedDelay)
    {
        FinishTime = fixedDelay;
    }


    
    public void ForceFinish(FVisCommand command)
    {
        FinshForced = true;
    }

    /// <summary>
    /// Marks this step, then follows only the first child downward. Example: depth 2 marks this
    /// step, its first child and that child's first child.
    /// </summary>
    public void ForceFinish(FVisCommand command, int depth)
    {
        FinshForced = true;
        if (ChildSteps.Count > 0) 
        {
            if (depth > 0)
            {
                ChildSteps[0].ForceFinish(command, depth - 1);
            }
        }
    }

    /// <summary>
    /// Checks run in order and the first failing one returns false. Both wait flags read TopStep,
    /// so TopStep must be set whenever either flag is true.
    /// </summary>
    public bool IsFinished()
    {
		if (FinshForced)
				return true;
        if (TimeRemaining >= 0.0f)
            return false;
        if (FinishTime > ElapsedTime)
            return false;
        if (WaitingActions > CompletedCount)
            return false;
        if (LinkedVisCommands.Count > StartedVisCommands)
            return false;
       
        if (WaitOnHigherDepth && !TopStep.IsLevelComplete(Depth-1))
            return false;

        if (WaitOnLeftMostSiblings && !TopStep.AreLevelLeftNodesComplete(Depth, LeftToRightIndex))
            return false;

        return true;
    }

    public void AddDebugText(string text)
    {
    }


    /// <summary>
    /// Taken from the root's counter just after it is incremented, so the first step at a depth
    /// gets 1 and the second gets 2. The root keeps -1, which counts as having no left siblings.
    /// </summary>
    public int LeftToRightIndex = -1;
}
