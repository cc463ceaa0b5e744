/*
 * Runs one visual sequence. On the first Update it picks one of the definition's weighted variants
 * and splits its tags into timed and event-driven index lists. Each later Update fires the timed
 * tags whose percentage has passed, advances the spread runners created for sub-sequence tags, and
 * returns false once the run time is exceeded and nothing is pending. Event tags fire from
 * OnEvent, and only for events whose SimID is one of the launch targets. Spread runners create
 * child FSequenceRunner instances, so a whole tree is driven from the top runner's Update, and
 * "{$...}" placeholders in strings are expanded by ResolveRuntime through LookupRuntime.
 */
using System;
using System.Collections.Generic;
using TangoSim;
using UnityEngine;

public class FSequenceRunner : IVisEventWatcher, IResolveRuntimeValue
{

    /// <summary>
    /// Shared by every runner and bumped in the constructor, so SequenceInstanceID values run 1, 2,
    /// 3… in creation order.
    /// </summary>
    private static  int InstanceCounter = 0;

    /// <summary>
    /// Reads through the linked command and gives -1 until RegisterCommand has set one.
    /// </summary>
    public int SourcePlayerID
    {
        get
        {
            if (this.LinkedCommand == null)
            {
                return -1;
            }
            return this.LinkedCommand.SourcePlayerID;
        }
    }

   public FSequenceRunner()
   {
       InstanceCounter++;
       this.SequenceInstanceID = InstanceCounter;
    }
    public FVisSequenceDef VisSequenceDef;
    public FVisSequence SelectedSequence; 

    public SequenceLaunchArgs Args;
    public Dictionary<string, FSequenceSpreadRunner> SequenceSpreads = new Dictionary<string, FSequenceSpreadRunner>();
 
    public List<FSequenceSpreadRunner> RunningSpreads = new List<FSequenceSpreadRunner>();


    /// <summary>
    /// Init is deferred to the first Update so that VisSequenceDef and Args, which are assigned
    /// after construction, are in place when tags are sorted.
    /// </summary>
    bool mFirstUpdate = true;


    float mElapsedTime = 0;
    /// <summary>
    /// Progress as elapsed / run time, so with a run time of 2 and 1 second elapsed it is 0.5.
    /// </summary>
    float mElapsedPercentage = 0;
    /// <summary>
    /// Smallest percentage among timed tags not yet fired, so Update can skip the tag scan until
    /// progress passes it.
    /// </summary>
    float mNextTagPercent = 0;

    /// <summary>
    /// Both hold indexes into SelectedSequence.mSequenceTags, not tag objects; a tag leaves its
    /// list once it has fired.
    /// </summary>
    List<int> TimedTags = new List<int>();
    List<int> EventTags = new List<int>();
    /// <summary>
    /// Scratch list: Update stores tag indexes in it and removes them by value, while OnEvent
    /// stores positions within EventTags and removes by position.
    /// </summary>
    List<int> TagsToRemove = new List<int>();
    List<FSequenceSpreadRunner> ToRemove = new List<FSequenceSpreadRunner>();

    public IResolveRuntimeValue OwningResolver;

    public int SubSeqLaunchIndex = 0;
    float mSequenceRunTime = 0;
    float mSequenceSpeed = 1;
    /// <summary>
    /// Unique launch targets; OnEvent ignores events from any other SimID.
    /// </summary>
    List<FSimID> ExpandedTargets = new List<FSimID>();

    public FVisCommandSequence LinkedCommand = null;
    /// <summary>
    /// Set by RegisterCommand when the command has a sub-step, then handed back to that sub-step in
    /// SequecneFinished.
    /// </summary>
    protected bool ActionIsTracked = false;
    public int ActionStepIndex = -1;
 //runtime vars
    public int SequenceInstanceID  = 0;

    /// <summary>
    /// Called by Update on the frame it returns false; completion is only reported when a command
    /// with a sub-step was registered.
    /// </summary>
    protected virtual void SequecneFinished()
    {
        if (this.LinkedCommand != null && this.LinkedCommand.SubStep != null)
        {
            this.LinkedCommand.SubStep.VisCommandCompleted(this.LinkedCommand, this.ActionIsTracked, this.ActionStepIndex);
        }
    }

    /// <summary>
    /// The command must not be null. Registering with the sub-step here, before the run, is what
    /// later lets SequecneFinished report completion against the returned step index.
    /// </summary>
    public virtual  void RegisterCommand(FVisCommandSequence commmand)
    {
        this.LinkedCommand = commmand;
        if (this.LinkedCommand.SubStep != null)
        {
            this.ActionIsTracked = true;
            this.ActionStepIndex = this.LinkedCommand.SubStep.WaitForAction(this.LinkedCommand, "Sequence " + this.ToString());
        }
    }
    /// <summary>
    /// Only takes effect when InitSequence runs on the first Update, because the run time is
    /// computed there; a speed of 2 with a definition Time of 4 gives a run time of 2.
    /// </summary>
    public void SetSequenceSpeed(float speedup)
   {
       this.mSequenceSpeed = speedup;
    }

    public SeqBehaviour CurrentSeqBehaviour = null;
    /// <summary>
    /// While the behaviour's UpdateSequence returns true, the finish check in Update keeps the
    /// runner alive.
    /// </summary>
    public bool CodeSequenceRunning = false;

    public bool Update(float deltaTime)
    {
        if (this.mFirstUpdate)
        {
            this.mFirstUpdate = false;
            this.Init();
        }

        if (CurrentSeqBehaviour != null)
        {
            CodeSequenceRunning = CurrentSeqBehaviour.UpdateSequence(deltaTime);
        }

        // The scan runs when progress has passed the next threshold, or on the very first frame
        // when both values are 0, so tags at 0% fire immediately.
        if (mElapsedPercentage > mNextTagPercent || (mNextTagPercent == 0 && mElapsedPercentage == 0))
        {
            // Rebuilt as the minimum over tags still waiting, defaulting to 1 when none wait.
            float nextmNextPercent  = 1;
            //start seq tags
            for(int i = 0; i < TimedTags.Count; i++)
            {
                int index = TimedTags[i];
                 FSeqTag tag = SelectedSequence.mSequenceTags[index];
                // The comparison is strict: a tag at 0.5 does not fire on the frame progress
                // equals 0.5, only on a later frame where it exceeds it.
                if (mElapsedPercentage > tag.Percentage || (tag.Percentage == 0 && mElapsedPercentage == 0))
                {
                    
                    StartTag(tag);
                    TagsToRemove.Add(index);
                }
                else
                {
                    nextmNextPercent = Mathf.Min(nextmNextPercent, tag.Percentage);
                 }
             }
            mNextTagPercent = nextmNextPercent;


            // Removal happens after the loop, because removing inside it would shift the positions
            // still being walked.
            for(int i = 0; i < TagsToRemove.Count; i++)
            {
                TimedTags.Remove(TagsToRemove[i]);
            }

            TagsToRemove.Clear();
    
        }
        // Spreads reporting false are collected and removed after the loop for the same reason.
        for (int i = 0; i < RunningSpreads.Count; i++)
        {

            FSequenceSpreadRunner runner = RunningSpreads[i];
            bool result = runner.Update(deltaTime);
            if (result == false)
            {
                ToRemove.Add(runner);
            }
        }
       

        for (int i = 0; i < ToRemove.Count; i++)
        {
            RunningSpreads.Remove(ToRemove[i]);
        }
        ToRemove.Clear();

        // Time advances after tags and spreads are processed, so an Update(0) call leaves progress
        // at 0 and only 0% tags fire.
        mElapsedTime += deltaTime;
        mElapsedPercentage = mElapsedTime / mSequenceRunTime;

        // Finishing needs progress past 1 and no running spreads, unfired timed tags, unfired
        // event tags or active code behaviour; an event tag whose event never arrives keeps the
        // runner returning true.
        if (mElapsedPercentage > 1.0f && RunningSpreads.Count == 0 && TimedTags.Count == 0 && EventTags.Count == 0  && this.CodeSequenceRunning == false)
        {
            this.SequecneFinished();
            return false;
        }

        return true;
    }


    /// <summary>
    /// Fires every event tag whose OnTag equals the event's TagID, provided the event came from one
    /// of the launch targets.
    /// </summary>
    public void OnEvent(FVisEvent visEvent)
    {
        for (int i = 0; i < EventTags.Count; i++)
        {
            int index = EventTags[i];
            FSeqTag tag = SelectedSequence.mSequenceTags[index];
            if (tag.OnTag == visEvent.TagID)
            {
                if (ExpandedTargets.Contains(visEvent.SimID) == true)
                {
                    StartTag(tag);
                    TagsToRemove.Add(i);
                }
            }
        }



        // Positions are removed from highest to lowest so that earlier removals do not shift the
        // positions still to be removed.
        for (int i = TagsToRemove.Count - 1; i >= 0; i--)
        {
            EventTags.RemoveAt(TagsToRemove[i]);
        }

        TagsToRemove.Clear();
    }

    /// <summary>
    /// Sub-sequence tags go through one spread runner per tag name. The first such tag creates,
    /// starts and registers the spread, and later tags with the same name reuse it and only call
    /// ExecuteTag. All other tags are resolved and executed directly against this runner's Args.
    /// </summary>
    void StartTag(FSeqTag tag)
    {

        if ((tag is FSeqTagRunSubSequence))
        {
            FSeqTagRunSubSequence runSubTag = tag as FSeqTagRunSubSequence;
            FSequenceSpreadRunner spreadRunner;
            if (SequenceSpreads.TryGetValue(runSubTag.Name, out spreadRunner) == false)
           {
           
                spreadRunner = new FSequenceSpreadRunner();
                spreadRunner.Parent = this;
                spreadRunner.RunSpreadTag = runSubTag;
                // The spread gets its own copies of the input lists and group flags, but shares
                // target data and parent args with this runner.
                spreadRunner.Args = Args.MostlyDeepCopy();
                // Resolved before Start, which reads the tag's target, exclusion and count fields
                // through Reset.
                runSubTag.RuntimeValueResolve(this, VisSequenceDef);
                spreadRunner.Start();
                SequenceSpreads[runSubTag.Name] = spreadRunner;
                RunningSpreads.Add(spreadRunner);
            }

            spreadRunner.ExecuteTag(runSubTag);
        }
        else
        {
            tag.RuntimeValueResolve(this, VisSequenceDef);
            TagExecuteHelper.ExecuteTag(tag, this, this.Args);
        }
    }

    /// <summary>
    /// Weighted pick: a random value in [0, TotalWeight] is reduced by each weight until it reaches
    /// 0 or below. With weights 1 and 3 and a roll of 2.5, it becomes 1.5 and then -1.5, so the
    /// second variant is chosen; if no variant brings it to 0, the first one stays selected.
    /// </summary>
    void Init()
    {
        SelectedSequence = null;
        if (VisSequenceDef.Sequences.Count > 0)
        {
            SelectedSequence = VisSequenceDef.Sequences[0];

            float ran = UnityEngine.Random.Range(0, VisSequenceDef.TotalWeight);

            for (int i = 0; i < VisSequenceDef.Sequences.Count; i++)
            {
                FVisSequence subSeq = VisSequenceDef.Sequences[i];
                ran -= subSeq.Weight;
                if (ran <= 0)
                {
                    SelectedSequence = subSeq;
                    break;
                }
            }

            InitSequence(SelectedSequence);
         }
    }

    void InitSequence(FVisSequence seq)
    {
        // The definition time is divided by the speed, so a higher speed shortens the run.
        this.mSequenceRunTime = VisSequenceDef.Time * (1.0f / mSequenceSpeed);
        this.mElapsedTime = 0;
        this.mNextTagPercent = 1;
        this.mElapsedPercentage = 0.0f;
        // New lists are created here, so any tags left over from a previous Init are dropped.
        TimedTags = new List<int>();
        EventTags = new List<int>();
        for (int i = 0; i < seq.mSequenceTags.Count; i++)
        {
            FSeqTag tag = seq.mSequenceTags[i];

            if (tag.TimeSet == true)
            {
                // Tag time becomes a fraction of the unscaled definition time: Time 1.5 of 3 gives
                // 0.5, and Time 4 of 3 is capped at 1. The percentage is written into the tag
                // object the variant holds; tags without TimeSet keep whatever Percentage they
                // already have.
                float SpreadTagPercent = tag.Time / VisSequenceDef.Time;
                if (SpreadTagPercent > 1)
                {
                    SpreadTagPercent = 1;
                }
                tag.Percentage = SpreadTagPercent;

            }

            if (tag.WaitsForEvent() == true)
            {
                EventTags.Add(i);
            }
            else
            {
                TimedTags.Add(i);
                // Only timed tags set the first threshold; event tags never affect it.
                mNextTagPercent = Mathf.Min(mNextTagPercent, tag.Percentage);
            }
        }

        ExpandedTargets = Args.GetAllTargetsUnique();

        if (FCoreUtil.Valid(seq.SeqBehaviour)==true)
        {
            // Only when the creation call returns a behaviour is it initialised and tracked;
            // otherwise Update runs without one.
            GameObject launchObject = new GameObject("SeqBehavoir_" + seq.SeqBehaviour.ToString());
            SeqBehaviour behavoir = SeqBehaviourLaunch.Create(launchObject, seq.SeqBehaviour);
            if (behavoir != null)
            {
 
                behavoir.InitFromData( seq);
                this.CurrentSeqBehaviour = behavoir;
            }
        }
    }

    /// <summary>
    /// Takes one whole placeholder, braces included, and returns its text, or an empty string when
    /// it is unknown or cannot be resolved.
    /// </summary>
    public string LookupRuntime(string value)
    {
        if (value == "{$index}")
        {
            return SubSeqLaunchIndex.ToString();
        }

        if (value == "{$sequenceInstanceID}")
        {
            return SequenceInstanceID.ToString();
        }

        //Spell result resolve
        if (value.StartsWith("{$SpellResult.") && Args.mTargetData != null && Args.mTargetData.Results != null)
        {
            // Every "}" is stripped, so "{$SpellResult.Damage}" looks up "Damage" and returns the
            // first result with that name; with no match, the later prefix checks fail and the
            // result is empty.
            string fiedName = value.Replace("{$SpellResult.", string.Empty);
            fiedName = fiedName.Replace("}", string.Empty);

            for (int i = 0; i < Args.mTargetData.Results.Count; i++)
            {
                if (Args.mTargetData.Results[i].Name == fiedName)
                {
                    return Args.mTargetData.Results[i].Result;
                }
            }
        }

        // Returns the stored position's text without parentheses, so (1.0, 2.0, 3.0) becomes 1.0,
        // 2.0, 3.0; an unknown name gives an empty string.
        if (value.StartsWith("{$DBPosition."))
        {
            string dbName = value.Replace("{$DBPosition.", string.Empty);
            dbName = dbName.Replace("}", string.Empty);
            string posStr = dbName;
            FVisPositionDB.FPos pos = FApp.VisWorld.VisPositionDB.TryGetPosition(posStr);
            if (pos!=null)
            {
                string sting = pos.Position.ToString();
                sting = sting.Replace(")", "");
                sting = sting.Replace("(", "");
                return sting;
            }
            return string.Empty;
        }


        if (value.StartsWith("{$Args.")  || value.StartsWith("{$ParentArgs."))
        {
            // Both the "{$Args." and "{$ParentArgs." prefixes are stripped before the key is
            // passed to Resolve.
            string argString  = value.Replace("{$Args.", string.Empty);
            argString  = argString.Replace("{$ParentArgs.", string.Empty);
            argString  = argString.Replace("}", string.Empty);

            // "{$ParentArgs." reads the parent's arguments, and an empty string is returned when
            // there is no parent.
            SequenceLaunchArgs argList  =null;
            if (value.StartsWith("{$Args."))
            {
                  argList = Args;
            }
            else
            {
                  argList = Args.mParentArgs;
            }

            if (argList == null)
            {
                return string.Empty;
            }

            // Only the first resolved id is used, and only tile and position-DB ids produce text;
            // any other id type falls through to an empty string.
            List<FSimID> targets  =  argList.Resolve(argString);
            if (targets.Count > 0)
            {
                if (targets[0].IDType == FSimID.IDTypes.Tile)
                {
                     FPoint2 pos = FApp.VisWorld.SimWorld.ConvertIDToFPoint2(targets[0].ID);
                     return pos.ToStringSimple();
                }
                if (targets[0].IDType == FSimID.IDTypes.DBPosition)
                {
                     FVisPositionDB.FPos pos = FApp.VisWorld.VisPositionDB.TryGetPosition(targets[0].ID);
                     if (pos != null)
                     {
                          return pos.Position.ToString().Replace("(", "").Replace(")", "");
                     }
                }
            }

        }

        return string.Empty;
    }
    /// <summary>
    /// Replaces the span from the first "{" to the first "}" with LookupRuntime's text, then
    /// recurses on the result if another "{" follows. With an index of 2 and an instance ID of 7,
    /// "a{$index}b{$sequenceInstanceID}" becomes "a2b{$sequenceInstanceID}" and then "a2b7". A
    /// string without both "$" and "{"/"}" is returned unchanged.
    /// </summary>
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
    /// This level's own line is not prefixed with indention; each spread receives indention plus
    /// indent, so deeper levels get longer prefixes.
    /// </summary>
    public string ReturnDebugStatus(string indention, string indent)
    {
        string status = "Sequence: " + VisSequenceDef.Name;

        status +=  string.Format("Time {0} Percent Complete {1} ", this.mSequenceRunTime, this.mElapsedPercentage);

        for (int i = 0; i < RunningSpreads.Count; i++)
        {
            status += RunningSpreads[i].ReturnDebugStatus(indention + indent, indent);
            status += "\n";
        }
        return status;
    }
}
