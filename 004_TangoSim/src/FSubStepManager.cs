/*
 * Builds FSubStep trees from nested Push and Pop calls. The first push onto an empty stack starts
 * a new root, and each later push becomes a child of the step on top. Popping the root places the
 * whole tree in an outbound queue that GetQueuedSubsteps drains. Every Push must be matched by a
 * Pop in reverse order, because Pop on an empty Stack<T> throws.
 */
using System.Collections.Generic;
using BXPCoreUtil;

public class FSubStepManager
{
   public FSubStep CurrentStep;

   public int VisCurrentSimStepNumber = -1;

   public FSubStep MostRecentPoppedStep;

   private int MajorStepNumber = 0;
   FSubStep LowestLevelStep;
   int StepCounter = 0;

   public bool IsStackEmpty()
   {
        return StepStack.Count == 0; 
   }

   /// <summary>
   /// Nests three zero-wait steps that each wait on the level above. Pop_PushLowerAndDelay undoes
   /// exactly these three.
   /// </summary>
   public void PushLowerAndDelay()
   {
        Push(0, true);
        Push(0, true);
        Push(0, true);
   }

     public void Pop_PushLowerAndDelay()
   {
        Pop();
        Pop();
        Pop();
   }

   /// <summary>
   /// Nests four steps: only the third carries the wait time, and only the last two wait on higher
   /// levels. Pop_PushLowerAndDelayWithTime pops the same four.
   /// </summary>
   public void PushLowerAndDelayWithTime(float time)
   {
        Push(0);
        Push(0);
        Push(time, true);
        Push(0, true);
   }

   public void Pop_PushLowerAndDelayWithTime()
   {
        Pop();
        Pop();
        Pop();
        Pop();
   }


   /// <summary>
   /// Nests 41 steps that all wait on higher levels; Pop_PushBarrier pops the same 41.
   /// </summary>
   public void PushBarrier()
   {
        Push(0, true);
        for (int i = 0; i < 40; i++)
            Push(0,true);
   }

    public void Pop_PushBarrier()
    {
        for (int i = 0; i < 41; i++)
            Pop();
    }

   Stack<FSubStep> StepStack = new Stack<FSubStep>();
   List<FSubStep> OutboundQueue = new List<FSubStep>();
   public void Push(float waitTime, bool allhighercomplete = false)  
   {
        bool Off = false;
        if (Off)
            return;

        // Starting a new tree resets numbering, so a StepNumber is unique only within one tree.
        if (StepStack.Count == 0) // only clear the MostRecentPopped if we are a root node, 
        {
            MostRecentPoppedStep = null;
            StepCounter = 0;
        }
        FSubStep previousStep = CurrentStep;

        FSubStep step = new FSubStep();

        step.StepNumber = StepCounter;
        step.TimeRemaining = waitTime;
        step.WaitOnHigherDepth = allhighercomplete;
        // Counter 0 means this step is the tree's root at depth 0, and only the root gets the
        // per-depth counter lists.
        if (StepCounter == 0) // first entry by definition is the max depth
        {
           LowestLevelStep = step;
           step.TopNodeDepthCounter = new List<int>();
           step.TopNodeDepthCounterComplete = new List<int>();
        }
        if (previousStep != null)
            step.PreviousStep = previousStep.StepNumber;

        step.MajorStepNumber = this.MajorStepNumber;
        if (MostRecentPoppedStep != null)
        {
            step.PreviousPoppedStep = MostRecentPoppedStep.StepNumber;
            step.PreviousPopped = MostRecentPoppedStep;
        }

        
        StepCounter++;

	   CurrentStep = step;
       
       step.TopStep = LowestLevelStep; //All steps and ever substep under it can report to the TopStep

       if (StepStack.Count > 0)
       {
           FSubStep stackHead = StepStack.Peek();

           if (stackHead != null)
           {
               step.ParentStep = stackHead.StepNumber;
               stackHead.ChildSteps.Add(step);
               step.Parent = stackHead;

               step.Depth = step.Parent.Depth + 1;

               // Counting before reading gives a 1-based order: the first child at depth 1 reads
               // 1.
               LowestLevelStep.CountDepth(step.Depth);
               step.LeftToRightIndex = LowestLevelStep.TopNodeDepthCounter[step.Depth];
           }
       }
       StepStack.Push(step);
   }

   public void Pop()
   {
        bool Off = false;
        if (Off)
            return;


        FSubStep currstep = CurrentStep;
        MostRecentPoppedStep = CurrentStep;
        FSubStep popstep = StepStack.Pop();
		CurrentStep = null;
		if (StepStack.Count > 0)
			CurrentStep = StepStack.Peek();

         // Only popping the root ends a tree. MajorStepNumber then advances for the next tree and
         // the root, with all its children, is queued.
         if (currstep == LowestLevelStep)
         {
            LowestLevelStep = null; // we've handled the lowest level step
            MajorStepNumber++;

            OutboundQueue.Add(popstep); // queue this step
         }
   }

    /// <summary>
    /// Hands over each queued root once, since the queue is emptied after it is copied.
    /// </summary>
    public List<FSubStep> GetQueuedSubsteps()
    {
        List<FSubStep> outlist = new List<FSubStep>();
        outlist.AddRange(OutboundQueue);
        OutboundQueue.Clear();
        return outlist;
    }




}
