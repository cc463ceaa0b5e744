/*
 * Holds the running visual sequence runners and ticks them each frame. StartSequence looks up a
 * sequence definition by name, attaches it to a new runner with its launch args and returns that
 * runner. Update advances every runner and drops those whose Update returns false, which
 * IsRunningSequences reflects.
 */
using UnityEngine;

using System.Collections.Generic;

//--------------------------------------------------------------------------------
public class FSequenceRunManager
  {
    private List<FSequenceRunner> mSequenceRunners = new List<FSequenceRunner>();

    /// <summary>
    /// Scratch list reused each Update so finished runners are removed after the loop, not while it
    /// walks the list.
    /// </summary>
    private List<FSequenceRunner> mToRemove = new List<FSequenceRunner>();

    //--------------------------------------------------------------------------------
    public FSequenceRunManager()
      {
      }

    //--------------------------------------------------------------------------------
    public void Update(float deltaTime)
      {
        for (int ii=0; ii<mSequenceRunners.Count; ++ii)
          {
            FSequenceRunner runner = mSequenceRunners[ii];
            // False means the runner has finished and will be removed this frame.
            bool apply = runner.Update(deltaTime);
            if (!apply)
              {
                mToRemove.Add(runner);
              }
          }

         for (int jj=0; jj<mToRemove.Count; ++jj)
           {
             mSequenceRunners.Remove(mToRemove[jj]);
           }
         mToRemove.Clear();
      }

    //--------------------------------------------------------------------------------
    public FSequenceRunner StartSequence(string name, SequenceLaunchArgs args)
      {
        FSequenceRunner runner = new FSequenceRunner();
        runner.Args = args;

        // The definition is attached as returned by the lookup, with no check here for an unknown
        // name.
        FVisSequenceDef def = FVisSequenceDefManager.GetSequenceDef(name);
        runner.VisSequenceDef = def;

        mSequenceRunners.Add(runner);
        return runner;
      }

    //--------------------------------------------------------------------------------
    public bool IsRunningSequences()
      {
        return mSequenceRunners.Count > 0;
      }

    //--------------------------------------------------------------------------------
    public string ReturnDebugStatus(string indention, string indent)
      {
        // Output starts with a newline and puts a newline after each runner's status.
        string str = "\n";
        for (int ii=0; ii<mSequenceRunners.Count; ++ii)
          {
            str += mSequenceRunners[ii].ReturnDebugStatus(indention, indent);
            str += "\n";
          }
        return str;
      }
  }
