/*
 * Holds the targets a sequence is launched with as ordered input groups, with optional flags per
 * group, spell target data shared by reference, and a link to the parent's args. Resolve turns a
 * target expression into ids: a "tile(x,y)" literal, a numeric group index, or a token expression
 * parsed by CommandParam and evaluated by AdvancedResolve. AdvancedResolve starts from all entries
 * and narrows them with flag filters, indexes and function tokens. Failed or empty expressions
 * generally fall back to GetAllTargetsUnique, and SmartResolve adds exclusions on top. The parsing
 * lists are instance fields, so Resolve calls on one instance must not overlap.
 */
using System;
using System.Collections.Generic;
using TangoSim;
using UnityEngine;

public class SequenceLaunchArgs
{
    /// <summary>
    /// Copied into child args and into MostlyDeepCopy results.
    /// </summary>
    public int mDefaultFlags = 0;


    public FSimTargetData mTargetData = null;

 /// <summary>
 /// Only this constructor builds the static token map, once for all instances, from the
 /// SequenceTokens enum.
 /// </summary>
 public SequenceLaunchArgs()
   {
       if (mTokenMap == null)
       {
           mTokenMap = new TokenMap();
           mTokenMap.AddEnumMap(typeof(SequenceTokens));
       }
 
   }

   /// <summary>
   /// The id becomes input group 0 on its own; target data and default flags are inherited from the
   /// parent when there is one.
   /// </summary>
   public SequenceLaunchArgs(FSimID id, SequenceLaunchArgs parentArgs)
    {
     
            List<FSimID> target = new List<FSimID>();
            target.Add(id);
            Inputs.Add(target);


        mParentArgs = parentArgs;
        if (mParentArgs != null)
        {
            mTargetData = mParentArgs.mTargetData;

            mDefaultFlags = mParentArgs.mDefaultFlags;

        }
    }
   /// <summary>
   /// The id list is copied, so later changes to the caller's list do not affect this group.
   /// </summary>
   public SequenceLaunchArgs(List<FSimID> ids, SequenceLaunchArgs parentArgs)
    {
        List<FSimID> target = new List<FSimID>();
        target.AddRange(ids);
        Inputs.Add(target);

        mParentArgs = parentArgs;
        if (mParentArgs != null)
        {
            mTargetData = mParentArgs.mTargetData;
            mDefaultFlags = mParentArgs.mDefaultFlags;
        }
    }
    /// <summary>
    /// Each call appends one group, and its position in Inputs is the number used by numeric
    /// Resolve and by group flags.
    /// </summary>
    public void  AddArgs(FSimID id)
    { 
            List<FSimID> target = new List<FSimID>();
            target.Add(id);
            this.Inputs.Add(target);
    }
    public void AddArgs(List<FSimID> ids)
    {

        List<FSimID> target = new List<FSimID>();
        target.AddRange(ids);
        this.Inputs.Add(target);
    }

    /// <summary>
    /// "tile(3,4)" parses the text between the prefix and the first ")" into a tile id, and a bad
    /// tile literal returns an empty list rather than the fallback. A plain number selects a copy
    /// of that input group, and any other text goes to AdvancedResolve.
    /// </summary>
    public List<FSimID> Resolve(string parm)
    {
        if (FCoreUtil.Valid(parm) == true)
        {

            if (parm.StartsWith("tile("))
            {
                 string temp    =  parm.Substring(5);
                 int endIndex =  temp.IndexOf(")");
                 if (endIndex > 0)
                 {
                     temp = temp.Substring(0, endIndex);
                     FPoint2 point = new FPoint2();
                      if (FParseCoreUtilTypes.TryParseFPoint2(temp, ref point, FPoint2.zero) == true)
                    {
                        FSimID tileTargetID = new FSimID(FSimID.IDTypes.Tile, FApp.VisWorld.SimWorld.ConvertFPoint2ToID(point));
                        return new List<FSimID>(){tileTargetID};
                    }
                 }
                return new List<FSimID>();
                
            }
            else
            {
                int index;
                if (int.TryParse(parm, out index) == true)
                {
                    if (index < this.Inputs.Count)
                    {
                        return new List<FSimID>(Inputs[index]);
                    }
                }
                else
                {
                    bool result = AdvancedResolve(parm);

                    if (result == true)
                    {
                        return new List<FSimID>(mRunningList);
                    }
                }
            }

        }

        // Reached for an invalid string, an out-of-range group number or a failed AdvancedResolve.
        return GetAllTargetsUnique();

    }
    List<FSimID> GetDefaultIDs()
    {
        return GetAllTargetsUnique();
    }

    /// <summary>
    /// Groups for which HasAnyFlags(i, excludeFilter) is true are skipped. In unique mode, repeated
    /// ids keep only their first occurrence, in order. groupFlagsOut receives one group flag per id
    /// added, but only for groups that have an entry in mFlags.
    /// </summary>
    List<FSimID> GetDefaultEntries(bool unique, int excludeFilter, List<int> groupFlagsOut = null)
    {
        List<FSimID> ids = new List<FSimID>();
        for (int i = 0; i < Inputs.Count; i++)
        {
            if (mGroupFlags != null && mGroupFlags.HasAnyFlags(i, excludeFilter) == true)
            {
                continue;
            }
            if (unique == false)
            {
                ids.AddRange(Inputs[i]);
                if (groupFlagsOut != null)
                {
                    if (mGroupFlags != null && mGroupFlags.mFlags.Count > i)
                    {
                        for (int j = 0; j < Inputs[i].Count; j++)
                        {
                            groupFlagsOut.Add(mGroupFlags.mFlags[i]);
                        }
                    }
                }
            }
            else
            {
                for (int k = 0; k < Inputs[i].Count; k++)
                {

                    FSimID newId = Inputs[i][k];
                    if (ids.Contains(newId) == false)
                    {
                        ids.Add(newId);
                        if (groupFlagsOut != null)
                        {
                            if (mGroupFlags != null && mGroupFlags.mFlags.Count > i)
                            {
                                groupFlagsOut.Add(mGroupFlags.mFlags[i]);
                            }
                        }
                    }
                }
            }
        }
        return ids;
    }
    //these are used for parsing
    List<FSimID> mStartingList = new List<FSimID>();
     /// <summary>
     /// Holds the current result while an expression is evaluated; Resolve returns a copy of it.
     /// </summary>
     List<FSimID> mRunningList = new List<FSimID>();
    List<int> mRunningListFlags = new List<int>();
    public List<List<FSimID>> Inputs = new List<List<FSimID>>();

    public GroupFlags mGroupFlags = new GroupFlags();

    public SequenceLaunchArgs mParentArgs;
    private static TokenMap mTokenMap = null;

    /// <summary>
    /// Each id maps to the OR of the flags of every group it appears in.
    /// </summary>
    Dictionary<FSimID, int> mFlagsByID = null;
    /// <summary>
    /// Returns false only when an index token is out of range. A string CommandParam cannot parse
    /// still returns true, with every entry.
    /// </summary>
    bool AdvancedResolve( string param)
    {
        mStartingList.Clear();
        mRunningList.Clear();
        mRunningListFlags.Clear();

        // Starts from every entry, duplicates included, before any token narrows it.
        mRunningList = GetDefaultEntries(false, 0, mRunningListFlags);

        //get the list of flags for each target
        mFlagsByID = new Dictionary<FSimID, int>();
        if (this.mGroupFlags != null && this.mGroupFlags.mFlags.Count > 0)
        {
            for (int i = 0; i < Inputs.Count; i++)
            {
                for (int k = 0; k < Inputs[i].Count; k++)
                {
                    FSimID newId = Inputs[i][k];

                    // An id in group 0 with flags 2 and in group 1 with flags 4 ends up with 6;
                    // groups past the end of the flag list add 0.
                    int flag = i < this.mGroupFlags.mFlags.Count ? this.mGroupFlags.mFlags[i] : 0;
                    if (mFlagsByID.ContainsKey(newId) == true)
                    {
                        flag |= mFlagsByID[newId];
                    }
                    mFlagsByID[newId] = flag;
                }
            }
        }


        CommandParam commandParam = new CommandParam();
        bool firstpass = true;

        if (commandParam.Parse(param, mTokenMap ) == true)
        {
            commandParam.StartEnum();
          
            while ( commandParam.Next() == true)
            {
                int value = commandParam.CurrentValue;
                // Token values 1–31 are flag bits, so a value of 3 keeps ids whose flags include
                // mask 8. Values 100–200 are functions, and continue skips the index checks for
                // that token.
                if (commandParam.CurrentType == CommandParam.cToken)
                {
                    if (value >= 1 && value <= 31)
                    {
                        int flag = 1 << value;
                        ExecuteFlags(flag);
                    }
                    else
                        if (value >= 100 && value <= 200)
                        {// functions
                         
                            ExectuteFunction((SequenceTokens) value);
                            continue;
                        }
                }

                // An index picks that position from the spell target list and replaces the running
                // list with that one id.
                if (commandParam.PeekNextType() == CommandParam.cIndex)
                {
                    commandParam.Next();
                    value = commandParam.CurrentValue;
                    if (mTargetData != null && mTargetData.Targets != null && value < mTargetData.Targets.Count && value >= 0)
                    {
                        FSimID id = mTargetData.Targets[value];
                        mRunningList.Clear();
                        mRunningList.Add(id);
                    }
                    else //fails because the input is not valid
                    {
                        return false;
                    }
                }
                // A bracket index picks from the running list as it stands at this point.
                if (commandParam.PeekNextType() == CommandParam.cBracketIndex)
                {
                    commandParam.Next();
                    value = commandParam.CurrentValue;
                    if (value < mRunningList.Count && value >= 0)
                    {
                        FSimID id = mRunningList[value];
                        mRunningList.Clear();
                        mRunningList.Add(id);
                    }
                    else //fails because the input is not valid
                    {
                        return false;
                    }
                }

                if (firstpass == true)
                {
                    mStartingList.AddRange(mRunningList);
                    
                }   
                firstpass = false;
                

            }
          
        }


        return true;

    }

    /// <summary>
    /// Walks backwards so that RemoveAt does not skip entries; ids with no recorded flags count as
    /// 0 and are dropped by any non-zero mask.
    /// </summary>
    public void ExecuteFlags(int flags)
    { 
         for (int i = mRunningList.Count - 1; i >= 0; i--)
        {
            //filter out anything that doesn't have the same flags
            int runnerFlag = 0;
            if (mFlagsByID != null)
            {
                mFlagsByID.TryGetValue(mRunningList[i], out runnerFlag);
            }
            // Keeps entries that have all the requested bits; flags are looked up by id.
            if ((runnerFlag & flags) != flags)
            {
            
                mRunningList.RemoveAt(i);
                if (i < mRunningListFlags.Count)
                {
                    mRunningListFlags.RemoveAt(i);
                }
            }
        }
    }

    /// <summary>
    /// FSimID.Invalid is returned when the expression resolves to nothing.
    /// </summary>
    public FSimID ResolveFirst(string parm)
    {
        List<FSimID> targets = Resolve(parm);
        if (targets.Count > 0)
        {
            return targets[0];
        }
        else
        {
            return FSimID.Invalid;
        }
    }

    /// <summary>
    /// Unique ids from every group not excluded by the fixed filter; this is the fallback result
    /// throughout the class.
    /// </summary>
    public List<FSimID> GetAllTargetsUnique()
    {
        int stdFilter = 20;
        return this.GetDefaultEntries(true, stdFilter);

    }

    /// <summary>
    /// Only looks at the first group, so it returns Invalid when that group is empty even if later
    /// groups have ids.
    /// </summary>
    public FSimID GetFirst()
    {
        if (this.Inputs.Count > 0 )
        {
            if (this.Inputs[0].Count > 0)
            {
                return this.Inputs[0][0];
            }
        }
        return FSimID.Invalid;
    }



    /// <summary>
    /// Input lists and group flags are copied; target data and parent args are shared references.
    /// </summary>
    public SequenceLaunchArgs MostlyDeepCopy()
    {
        SequenceLaunchArgs newArgs = new SequenceLaunchArgs();
        newArgs.Inputs = new List<List<FSimID>>();
        for (int i = 0; i < this.Inputs.Count; i++)
        {
            newArgs.Inputs.Add(new List<FSimID>(this.Inputs[i]));
        }

        if (mGroupFlags != null)
        {
            newArgs.mGroupFlags = mGroupFlags.DeepCopy();
        }

        newArgs.mDefaultFlags = this.mDefaultFlags;
        newArgs.mTargetData = this.mTargetData;
        newArgs.mParentArgs = this.mParentArgs;


        return newArgs;


    }

    /// <summary>
    /// An empty target string means the unique default entries. Exclusions come from Resolve too,
    /// so an exclusion string that falls back removes every default target. Each excluded id
    /// removes only its first occurrence.
    /// </summary>
    public List<FSimID> SmartResolve(string targetString, string exludeTargets = null)
    {
        List<FSimID> targets = null;
        if (string.IsNullOrEmpty(targetString) == true)
        {
            targets = this.GetAllTargetsUnique();
        }
        else
        {
            targets = Resolve(targetString);
        }

        if (FCoreUtil.Valid(exludeTargets) == true)
        {

            List<FSimID> exlcusionTargets = this.Resolve(exludeTargets);
            for (int i = 0; i < exlcusionTargets.Count; i++)
            {

                int indexOfTarget = targets.IndexOf(exlcusionTargets[i]);
                if (indexOfTarget >= 0  && indexOfTarget <= targets.Count)
                {
                    targets.RemoveAt(indexOfTarget);
                }
            }

         }

        return targets;
    }





   /// <summary>
   /// Acts on the running list's first entry only.
   /// </summary>
   void ExectuteFunction(SequenceTokens function)
    {
        // A unit becomes the tile it stands on, or, if it is no longer found, the last tile
        // recorded for it when dead; otherwise the entry is left unchanged.
        if (function == SequenceTokens.Position)
        {
            if (mRunningList.Count > 0)
            {
                FSimID firstRunningFlags = mRunningList[0];
                if (firstRunningFlags.IDType == FSimID.IDTypes.Unit)
                {
                    FSimID sourceNewID;
                    FVisUnit unit = FApp.VisWorld.GetVisUnit(firstRunningFlags.ID);
                    if (unit != null)
                    {
                        sourceNewID = new FSimID(FSimID.IDTypes.Tile, FApp.VisWorld.SimWorld.ConvertFPoint2ToID(unit.GetTilePosition()));
                        mRunningList[0] = sourceNewID;
                    
                    }
                    else
                    {
                        sourceNewID = FApp.VisWorld.GetDeadUnitsLastTile(firstRunningFlags.ID);
                        if (sourceNewID != FSimID.Invalid)
                        {
                            mRunningList[0] = sourceNewID;
                        }
                    }
                }


            }
        }


        // Replaces the whole list with the owning player's id when the first entry is a unit with
        // a player.
        if (function == SequenceTokens.Player)
        {
            if (mRunningList.Count > 0)
            {
                FSimID firstRunningFlags = mRunningList[0];
                if (firstRunningFlags.IDType == FSimID.IDTypes.Unit)
                {
                    FSimUnit unit = FApp.VisWorld.SimWorld.GetUnitByID(firstRunningFlags.ID);
                    if (unit != null && unit.Player != null)
                    {
                        mRunningList.Clear();
                        mRunningList.Add(unit.Player.SimID);
                    }
                }
            }
        }

        // Writes the matching mana icon's world position into a named position entry, with one
        // entry for the controlling player and one for others, and a fixed position when no panel
        // matches. The list is then replaced by a position-DB id, which LookupRuntime turns into
        // coordinates.
        if (function == SequenceTokens.UI_ManaPos)
        {
            if (mRunningList.Count > 0)
            {
                FSimID firstRunningFlags = mRunningList[0];
                if (firstRunningFlags.IDType == FSimID.IDTypes.Player)
                {
                   FSimPlayer player = FApp.VisWorld.GetPlayer(firstRunningFlags.ID);

                    FVisPositionDB.FPos pos = null;
                    if (FApp.VisWorld.ControlPlayer == player)
                    {
                        pos = FApp.VisWorld.VisPositionDB.GetOrCreatePosition("ControlingPlayerPlayerUIPosition");
                        if (pos != null)
                        {
                            pos.Position = FApp.PageVisWorld.SelfManaIconWorldPos;
                        }

                    }
                    else
                    {
                        pos = FApp.VisWorld.VisPositionDB.GetOrCreatePosition("EnemyPlayerPlayerUIPosition");
                        if (pos != null)
                        {
                            if (FApp.PageVisWorld.EnemyPlayerStatusPanel.PlayerID == player.ID)
                            {
                                pos.Position = FApp.PageVisWorld.EnemyPlayerStatusPanel.ManaIconWorldPos;

                            }
                            else if (FApp.PageVisWorld.SelfPlayerStatusPanel != null && FApp.PageVisWorld.SelfPlayerStatusPanel.PlayerID == player.ID)
                            {
                                pos.Position = FApp.PageVisWorld.SelfPlayerStatusPanel.ManaIconWorldPos;
                            }
                            else
                            {
                                pos.Position = new Vector3(4, 0, 5 );
                            }

                        }

                    }
                    if (pos != null)
                    {
                        mRunningList.Clear();
                        FSimID newId = new FSimID(FSimID.IDTypes.DBPosition, pos.ID);
                        mRunningList.Add(newId);
                    }
                }
            }
        }
    }

    void ExectuteFunction(SequenceTokens function, int arg1)
    {

    }
}
