/*
 * Plays visual sub-step trees over time. Root steps are queued, and the next one starts only when
 * no step is running. Each Update advances the clocks of the running steps and asks CheckFinished
 * whether a step and its started children are done. FinishStep then marks the step finished, and
 * Restart calls StartNext up the parent chain so that unstarted descendants begin. Removal from
 * mRunningSteps waits until the loop ends, so indexes stay valid. Steps that Restart adds during
 * the loop land at the end of the list and are reached in the same pass, because the loop reads
 * Count again each time. Update also writes RunningSubstepsFinished and VisCurrentSimStepNumber on
 * the sim world's objects for other code to read.
 */
using System.Collections.Generic;
using UnityEngine;
using TangoSim;

public class FVisSubStepManager
{
	private FVisWorld mVisWorld;
	/// <summary>
	/// A step is appended once, guarded by its Started flag. It stays here after finishing for as
	/// long as any of its children has not started.
	/// </summary>
	public List<FSubStep> mRunningSteps = new List<FSubStep>();
	/// <summary>
	/// Root steps waiting to run, taken from the front one at a time.
	/// </summary>
	public List<FSubStep> mQueuedSubSteps = new List<FSubStep>();
	/// <summary>
	/// Scratch list for deferred removals, cleared at the end of each Update.
	/// </summary>
	private List<FSubStep> mToRemove = new List<FSubStep>();

	public FVisSubStepManager(FVisWorld world)
	{
		this.mVisWorld = world;
		mVisWorld.ToString();
	}

	public void SetNewSubSteps(List<FSubStep> substeps)
	{
		// Only queues the steps; Update starts them later, one at a time.
		mQueuedSubSteps.AddRange(substeps);
	}

	public bool IsIdle()
	{
		bool idle = mRunningSteps.Count == 0 && mQueuedSubSteps.Count == 0;
		return idle;
	}

	public void Update(float deltaTime)
	{
		// With maxDepth 3, StartNext starts the root with 3, its children with 2 and its
		// grandchildren with 1; great-grandchildren get 0 and return at once.
		if (mRunningSteps.Count == 0 && mQueuedSubSteps.Count > 0)
		{
			StartNext(mQueuedSubSteps[0], 3);
			mQueuedSubSteps.RemoveAt(0);
		}

		// Set true only when nothing is running after the possible start above; the loop resets it
		// to false as soon as there is a running step.
		if (mRunningSteps.Count == 0)
        {
            FApp.VisWorld.SimWorld.RunningSubstepsFinished = true;
        }
		for (int n = 0; n < mRunningSteps.Count; n++)
		{
			FApp.VisWorld.SimWorld.RunningSubstepsFinished = false;
			FSubStep step = mRunningSteps[n];
			// A step number of zero or less leaves the previously shown number in place.
			if (step.TopStep.SimStepNumber > 0)
			{
				FApp.VisWorld.SimWorld.SubStepManager.VisCurrentSimStepNumber = step.TopStep.SimStepNumber;
			}

			step.TimeRemaining -= deltaTime;
			step.ElapsedTime += deltaTime;
			// With depth 1, the step must be out of time and report IsFinished. Each started child
			// not waiting on a higher depth must be Finished, forced, or merely out of time, since
			// a child is checked at depth 0.
			if (CheckFinished(step, 1))
			{
				bool visibleFinished = FinishStep(step);
				if (visibleFinished)
				{
					// A step with unstarted children stays running, so it is checked again on
					// later frames; FinishStep counts its completion only once.
					mToRemove.Add(step);
				}
				// Runs even when the step stays in the running list, so children held back earlier
				// get another chance to start.
				Restart(step);
			}
		}
		for (int n = 0; n < mToRemove.Count; n++)
		{
			mRunningSteps.Remove(mToRemove[n]);
		}
		mToRemove.Clear();
	}

	public void StartEventRelatedSubstep(FSubStep substep)
	{
		// maxDepth 1 starts only this step, subject to its WaitOnHigherDepth check; its children
		// receive 0 and are not started here.
		StartNext(substep, 1);
	}

	public void ForceStartEventRelatedSubstep(FSubStep substep)
	{
		// Skips the depth-level wait that StartNext applies and starts no children; the Started
		// flag keeps the list free of duplicates.
		if (substep.Started == false)
		{
			substep.Started = true;
			mRunningSteps.Add(substep);
		}
	}

	/// <summary>
	/// Lists every running step flat, then prints the whole tree from the top step of the first
	/// running step.
	/// </summary>
	public string ReturnDebugStatus(string indention, string indent)
	{
		string result = "\nRunning Steps        Current visual mStepNumber: " + FApp.VisWorld.SimWorld.SubStepManager.VisCurrentSimStepNumber + "\n";
		for (int n = 0; n < mRunningSteps.Count; n++)
		{
			FSubStep substep = mRunningSteps[n];
			result += ReturnDebugStatusStep(substep, indention, indent);
		}

		result += "\nCurrent Steps\n";
		if (mRunningSteps.Count > 0)
		{
			FSubStep rootsubstep = mRunningSteps[0];
			FSubStep topmostsubstep = rootsubstep.TopStep;
			result += ReturnDebugStatusStepTree(topmostsubstep, indention, indent);
		}
		return result;
	}

	private string ReturnDebugStatusStep(FSubStep step, string indention, string indent)
	{
		string result = string.Empty;
		result += indention + indent;
		// Shows linked versus started vis commands, completed versus waiting actions, the
		// left-to-right index and the depth.
		result += string.Format(" vis {0} / {1}  act {2} / {3}  L->R {4}  Depth {5}", step.LinkedVisCommands.Count, step.StartedVisCommands, step.CompletedCount, step.WaitingActions, step.LeftToRightIndex, step.Depth);
		result += "\n";
		return result;
	}

	private string ReturnDebugStatusStepTree(FSubStep step, string indention, string indent)
	{
		string result = string.Empty;
		result += indention + indent;
		if(step.Started)
        {
            result += " STARTED ";
        }
		if(step.Finished)
        {
            result += " FINISHED ";
        }
		if(step.FinshForced)
        {
            result += " FORCED ";
        }
		result += string.Format(" vis {0} / {1}  act {2} / {3}   L->R {4}  Depth {5}  actionlist: ", step.LinkedVisCommands.Count, step.StartedVisCommands, step.CompletedCount, step.WaitingActions, step.LeftToRightIndex, step.Depth);
		for (int i = 0; i < step.ActionCompletionTrackerDebug.Count; i++)
		{
			result += string.Format("{0}: {1},", i, step.ActionCompletionTrackerDebug[i]);
		}
		result += "\n";
		for (int n = 0; n < step.ChildSteps.Count; n++)
		{
			FSubStep substep = step.ChildSteps[n];
			// Each level down adds one more indent to the prefix.
			result += ReturnDebugStatusStepTree(substep, indention + indent, indent);
		}
		return result;
	}

	/// <summary>
	/// For a root, StartNext with 2 reaches its children and grandchildren. For a child, every
	/// ancestor up to the root is restarted with 3, starting descendants up to two levels below
	/// each ancestor.
	/// </summary>
	private void Restart(FSubStep lastFinished)
	{
		FSubStep parent = lastFinished.Parent;

		// its a root...
		if (parent == null)
        {
            StartNext(lastFinished, 2);
        }

		while (parent != null)
		{
			StartNext(parent, 3);
			parent = parent.Parent;
		}

	}

	private void StartNext(FSubStep step, int maxDepth)
	{
		if (maxDepth <= 0)
		{
			return;
		}
		// Returns before Started is set, so a held step is not added now and a later Restart can
		// retry it once TopStep reports the level above complete.
		if (step.WaitOnHigherDepth && !step.TopStep.IsLevelComplete(step.Depth - 1))
		{
            return;
		}

		// root step....
		if (step.Started == false)
		{
			step.Started = true;
			mRunningSteps.Add(step);
		}

		int n = 0;
		// Children that have already started are still recursed into, so their unstarted
		// descendants within the remaining depth can start.
		while (n < step.ChildSteps.Count)
		{
			FSubStep substep = step.ChildSteps[n];

			if (substep.Started)
			{
				n++;
				// recurse any children of this already started substep
				StartNext(substep, maxDepth - 1);
				continue;
			}

			// start the substep
			StartNext(substep, maxDepth - 1);
			n++;
		}
	}

	private bool FinishStep(FSubStep step)
	{
		// Advances the parent's ChildIndex and the top step's per-depth count only on the first
		// finish, because later frames call this again for a step kept running.
		if(!step.Finished)
        {
            if (step.Parent != null)
            {
                step.Parent.ChildIndex++;
            }
            step.TopStep.CountDepthComplete(step.Depth);
        }
		
		step.Finished = true;

		// finish if all children have started...
		bool visibleFinished = true;
		// Reports true only when every child has started; until then the step remains in the
		// running list.
		for (int n = 0; n < step.ChildSteps.Count; n++)
		{
			FSubStep substep = step.ChildSteps[n];
			if (substep.Started == false)
			{
				visibleFinished = false;
				break;
			}
		}
		return visibleFinished;
	}

	private bool CheckFinished(FSubStep step, int depth)
	{
		
		// Forced or already-finished steps pass without their timers being read.
		if (step.FinshForced)
			return true; // force finished has no dependency on time
		if (step.Finished)
        {
            return true; // finished has no dependency on time
        }

		if (step.TimeRemaining < 0f)
		{
            // At depth 0 an expired timer alone counts as finished.
            if (depth <= 0)
            {
                return true;
            }

			if (!step.IsFinished())
            {
                return false; // we're not done until the action is finished
            }
			if (step.ChildSteps.Count > 0)
			{
				for (int n = 0; n < step.ChildSteps.Count; n++)
				{
					FSubStep substep = step.ChildSteps[n];

					// Unstarted children and children waiting on a higher depth are skipped, so a
					// step with none of the other kind passes on its own timer and IsFinished.
					if (substep.Started == false)
					{
						continue;
					}
					if (substep.WaitOnHigherDepth)
					{
						continue;
					}
					bool substepfinished = CheckFinished(substep, depth - 1);
					if (!substepfinished)
					{
						return false;
					}
				}
				return true;
			}
			else
			{
				return true;
			}
		}
		return false;
	}
}
