/*
 * Launches copies of one named sub-sequence for a parent runner, one child FSequenceRunner per
 * target. Reset resolves the target list from the tag and trims it. ExecuteTag then chooses, by
 * the tag's SpreadType, whether targets are released one at a time, all at once, spread evenly
 * over SpreadTime, or when a watched event names a remaining target. Update drives the timed
 * release and the children, and returns false once no targets remain and every child has finished,
 * which is when the parent drops it.
 */
using System;
using System.Collections.Generic;
using TangoSim;


public class FSequenceSpreadRunner : IVisEventWatcher, IResolveRuntimeValue
{
    /// <summary>
    /// Its definition supplies the sub-sequence definition looked up by RunSpreadTag.Name.
    /// </summary>
    public FSequenceRunner Parent;
    public FSeqTagRunSubSequence RunSpreadTag;
    public SequenceLaunchArgs Args;

    //internal state
    public List<FSequenceRunner> SubSequenceRunners = new List<FSequenceRunner>();
   
    /// <summary>
    /// mTimeDelaySpread, once set by ExecuteTag, stays set, so Update keeps releasing targets on
    /// the timer.
    /// </summary>
    bool mWatchingEvents = false;
    bool mTimeDelaySpread = false;

    float  mElapsed = 0;
    /// <summary>
    /// Time between releases, SpreadTime divided by the target count; mNextTimedRelease is the
    /// elapsed time the next release waits for.
    /// </summary>
    float  mSpreadInterval = 0;
    float  mNextTimedRelease = 0;

    List<FSequenceRunner> mToRemove = new List<FSequenceRunner>();



    /// <summary>
    /// Counts launches since the last Reset and gives children a 1-based SubSeqLaunchIndex.
    /// </summary>
    int mNumSubseqLaunched = 0;

    /// <summary>
    /// Event tag ids accumulate across OnEvent-type tags; Reset does not clear them.
    /// </summary>
    List<int> mWatchedEventTags = new List<int>();

    List<FSimID> mTargets = new List<FSimID>();
    /// <summary>
    /// mTargets is the trimmed list for the current round, and mRemainingTargets holds those not
    /// yet launched, in launch order.
    /// </summary>
    List<FSimID> mRemainingTargets = new List<FSimID>();
    List<FSimID> mTargToRemove = new List<FSimID>();
    public FSequenceSpreadRunner()
    {

    }

    public void Start()
    {
        this.Init();
    }
    public bool Update(float deltaTime)
    {

        if (this.mTimeDelaySpread == true)
        {
            // SpreadTime 1 over 4 targets gives thresholds 0, 0.25, 0.5 and 0.75. Elapsed time is
            // added after the check, so the first release happens on the frame after the spread
            // starts, and one long frame can release several targets.
            while (mElapsed > mNextTimedRelease && mRemainingTargets.Count > 0)
            {
                mNextTimedRelease += mSpreadInterval;
                this.Next();
            }
            mElapsed += deltaTime;
        }

        // Children launched above in this same frame get Update(0) from StartSequence and then
        // this Update(deltaTime).
        for (int i = 0; i < SubSequenceRunners.Count; i++)
        {

            FSequenceRunner runner = SubSequenceRunners[i];
            bool result = runner.Update(deltaTime);
            if (result == false)
            {
                mToRemove.Add(runner);
            }
        }

        for (int i = 0; i < mToRemove.Count; i++)
        {
            SubSequenceRunners.Remove(mToRemove[i]);
        }
        mToRemove.Clear();


        // With OnEvent spreads, targets stay in the remaining list until their event arrives, so
        // the spread stays alive until then.
        if (mRemainingTargets.Count == 0 && SubSequenceRunners.Count == 0)
        {
            return false;
        }

        return true;

       
    }

    /// <summary>
    /// The child gets the target as its only input group and this spread's args as its parent args.
    /// Calling Update(0) right away makes it initialise and fire its 0% tags on the launch frame.
    /// </summary>
    FSequenceRunner StartSequence( FSimID target)
    {
        FSequenceRunner runner = new FSequenceRunner();

        FVisSequenceDef def = this.Parent.VisSequenceDef.GetSubSequenceDef(this.RunSpreadTag.Name);
        runner.VisSequenceDef = def;
        runner.OwningResolver = this;
        runner.Args = new SequenceLaunchArgs(target,  this.Args);

        SubSequenceRunners.Add(runner);
        mNumSubseqLaunched++;
        runner.SubSeqLaunchIndex = mNumSubseqLaunched;
        //First Update this Sequence
        runner.Update(0);
        return runner;
    }


    /// <summary>
    /// The checks are separate ifs on one SpreadType. All and Expand rebuild the target list before
    /// launching, Remaining launches whatever is left, Reset rebuilds without launching, Next
    /// launches one target, and OnEvent arms event watching.
    /// </summary>
    public void ExecuteTag(FSeqTagRunSubSequence tag)
    {
        if ((tag.SpreadType == SpreadTypes.Next))
        {
            Next();
        }
        if ((tag.SpreadType == SpreadTypes.OnEvent))
        {
            mWatchingEvents = true;
            mWatchedEventTags.Add(tag.SpreadEvent);
        }
        if ((tag.SpreadType == SpreadTypes.All || tag.SpreadType == SpreadTypes.Remaining))
        {
            if (tag.SpreadType == SpreadTypes.All)
            {
                this.Init();
            }
            // A positive SpreadTime hands releases to Update's timer; otherwise the Next loop
            // launches every remaining target now, calling Next three times for three targets.
            if (tag.SpreadTime > 0)
            {
                mTimeDelaySpread = true;
             }
            else
            {
                while (Next() == true) ;
            }
        }
        if (tag.SpreadType == SpreadTypes.Reset)
        {
            this.Init();
        }
        if (tag.SpreadType == SpreadTypes.Expand)
        {
            Init();
            if (tag.SpreadTime > 0)
            {
                mTimeDelaySpread = true;
            }
            else
            {
                while (Next() == true) ;
            }
        }
    }

    void Cancel()
   {
   
   }

    /// <summary>
    /// Launches the front target and returns true only if more remain, so it returns false both
    /// when the list was empty and when the last target has just gone.
    /// </summary>
    public bool Next()
    {
        if (mRemainingTargets.Count > 0)
        {
          FSimID target = mRemainingTargets[0];
          mRemainingTargets.RemoveAt(0);
          StartSequence(target);

          return (mRemainingTargets.Count > 0);
        }

        return false;
    }

    /// <summary>
    /// Resolves targets with SmartResolve, optionally reverses them, then clamps the count to the
    /// tag's min/max and again to the number available, dropping entries from the front. For
    /// example, 5 targets with a max of 3 keep the last three.
    /// </summary>
    public void Reset()
    {
        mNumSubseqLaunched = 0;
        mElapsed = 0;
        mTargets = Args.SmartResolve(this.RunSpreadTag.mTarget, this.RunSpreadTag.mExcludeTargets);

        if (this.RunSpreadTag.Reverse == true)
        {
            mTargets.Reverse();
        }

        float max =  mTargets.Count;

        float count = max;

        // A minimum above the available count is undone by the next clamp, so a spread never asks
        // for more targets than exist.
        count = UnityEngine.Mathf.Clamp(count, this.RunSpreadTag.SpreadMinCount, this.RunSpreadTag.SpreadMaxCount);

        count = UnityEngine.Mathf.Clamp(count, 0, mTargets.Count);
      
        while(mTargets.Count > count)
        {
            mTargets.RemoveAt(0);
        }

        mRemainingTargets.Clear();
        mRemainingTargets.AddRange(mTargets);
        this.mSpreadInterval = RunSpreadTag.SpreadTime / (mTargets.Count);
        this.mNextTimedRelease = 0;

        if (this.RunSpreadTag.SpreadType == SpreadTypes.OnEvent)
        {
            this.mWatchingEvents = true;
        }
    }

    protected  void Init()
    {
        Reset();
    }

    /// <summary>
    /// For a watched tag id, launches at most one child, for the first remaining target equal to
    /// the event's SimID, and then takes that target out of the remaining list.
    /// </summary>
    public void OnEvent(FVisEvent visEvent)
    {
        if (mWatchingEvents == true)
        {
            if (mWatchedEventTags.Contains(visEvent.TagID) == true)
            {
                for (int i = 0; i < mRemainingTargets.Count; i++)
                {
                    FSimID target = mRemainingTargets[i];
                    if (target == visEvent.SimID)
                    {
                        this.mTargToRemove.Add(target);
                        StartSequence(visEvent.SimID);
                        break;
                    }
                }

                for (int i = 0; i < mTargToRemove.Count; i++)
                {
                    mRemainingTargets.Remove(mTargToRemove[i]);
                    
                }
                mTargToRemove.Clear();
            }
        }
    }

    /// <summary>
    /// Always empty, so ResolveRuntime below removes every placeholder: "a{$index}b" becomes "ab".
    /// </summary>
    public string LookupRuntime(string value)
    {
        return string.Empty;


    }
    public string ResolveRuntime(string value)
    {
        int startIndex = value.IndexOf('$');

        if (startIndex == -1)
        {
            return value;
        }

        int indexStart = value.IndexOf('{');
        if (indexStart == -1)
        {
            return value;
        }

        int indexEnd = value.IndexOf('}');
        if (indexEnd == -1)
        {
            return value;
        }


        //Do replacement here
        string DynamicStringReplace = value.Substring(indexStart, 1 + indexEnd - indexStart);

        string designText = LookupRuntime(DynamicStringReplace);
        string replacedValue = designText + value.Substring(indexEnd + 1, value.Length - (indexEnd + 1));
        if (indexStart > 0)
        {
            replacedValue = value.Substring(0, indexStart) + replacedValue;
        }

        indexStart = value.IndexOf('{', indexEnd);


        if (indexStart >= 0)
        {
            replacedValue = ResolveRuntime(replacedValue);
        }
        return replacedValue;

    }
    /// <summary>
    /// Lists each child's first target followed by the child's own status at a deeper indentation.
    /// </summary>
    public string ReturnDebugStatus(string indention, string indent)
    {
        string status = "SequenceSpread ";
        status += string.Format("target count {0} remaining target count {1} ", mTargets.Count, mRemainingTargets.Count);

        for(int i = 0; i < this.SubSequenceRunners.Count; i++)
        {

            status +=  string.Format("Target {0} \n", this.SubSequenceRunners[i].Args.GetFirst() );
            status += this.SubSequenceRunners[i].ReturnDebugStatus(indention + indent, indent);
            status +=  "\n";
        }
        return status;
    }

}
