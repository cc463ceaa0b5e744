/*
 * Runs one-shot UI flows, such as prompts or tutorials, one at a time from Update, grouped into
 * ordered priority buckets. AddFlow fills the newest bucket, and IncrementPriorityLevel opens a
 * new bucket guarded by a trigger that, once it returns true, moves Update on to that bucket.
 * Startup flows are a separate list, tried only after the first bucket has been left and before
 * Refresh has been called a second time. DoNextFlow runs the first pending flow that acts, and
 * Update drops it from its list when it reports success or removal. A 0.5 s cooldown, a
 * block-until-Refresh flag and several HUD states can each hold Update back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FFlowManager
{
	protected const float cFlowCooldown = 0.5f;

	protected int mCurrPriority;

	protected float mLastUpdate;

	protected float mLastFlowPop;

	protected bool mFlowsBlockedUntilRefresh;

	protected int mNumRefresh;

	public bool SkipFlowCheck;

	/// <summary>
	/// Trigger i moves Update from bucket i to bucket i + 1, so this list always holds one entry
	/// fewer than mFlowsByPriority and the last bucket has no trigger.
	/// </summary>
	protected List<Func<bool>> mPriorityTriggers = new List<Func<bool>>();

	/// <summary>
	/// Bucket 0 is created by the constructor, so Last() in AddFlow always has a list to use.
	/// </summary>
	protected List<List<FFlowDesc>> mFlowsByPriority = new List<List<FFlowDesc>>();

	protected List<FFlowDesc> mStartupFlows = new List<FFlowDesc>();

	protected bool mFirstUpdate = true;

	public FFlowManager()
	{
		mFlowsByPriority.Add(new List<FFlowDesc>());
	}

	public void AddStartupFlow(Func<FFlowDesc.FlowFuncReturnValue> flowFunc, bool skip, bool blocksFlowsUntilRefresh = false)
	{
		if (skip)
		{
			return;
		}
		foreach (FFlowDesc startupFlow in mStartupFlows)
		{
			// Registering the same delegate again is ignored, so repeated setup calls cannot queue
			// a flow twice.
			if (startupFlow.FlowFunc == flowFunc)
			{
				return;
			}
		}
		mStartupFlows.Add(new FFlowDesc
		{
			BlockFlowsUntilNextRefresh = blocksFlowsUntilRefresh,
			FlowFlag = TangoMeta.FlowProgress.None,
			FlowFunc = flowFunc
		});
	}

	public void AddFlow(Func<FFlowDesc.FlowFuncReturnValue> flowFunc, TangoMeta.FlowProgress flowFlag, bool skip = false, bool blocksFlowsUntilRefresh = false)
	{
		if (skip)
		{
			return;
		}
		List<FFlowDesc> flows = mFlowsByPriority.Last();
		foreach (FFlowDesc flow in flows)
		{
			if (flow.FlowFunc == flowFunc)
			{
				return;
			}
		}
		flows.Add(new FFlowDesc
		{
			BlockFlowsUntilNextRefresh = blocksFlowsUntilRefresh,
			FlowFlag = flowFlag,
			FlowFunc = flowFunc
		});
	}

	public void IncrementPriorityLevel(Func<bool> priorityLevelTrigger)
	{
		mFlowsByPriority.Add(new List<FFlowDesc>());
		mPriorityTriggers.Add(priorityLevelTrigger);
	}

	public void Update()
	{
		mLastUpdate = Time.time;
		if (FApp.HUD.PageMultiplayer.IsInServerMatchmaking)
		{
			return;
		}

		if (FApp.HUD.PageRewards.OnStage)
		{
			return;
		}

		if (SkipFlowCheck)
		{
			SkipFlowCheck = !FApp.HUD.PageQuest.IsAllQuestsSettled();
			return;
		}
		if (mFlowsBlockedUntilRefresh)
		{
			return;
		}
		// At least cFlowCooldown (0.5 s) between popping one flow and trying the next.
		if (Time.time - mLastFlowPop < cFlowCooldown)
		{
			return;
		}
		FFlowDesc triggeredFlow = null;
		// Startup flows run only after priority has passed bucket 0 and while mFirstUpdate is
		// still set, which Refresh clears on its second call.
		if (mCurrPriority > 0 && mFirstUpdate && mStartupFlows.Count > 0)
		{
			DoNextFlow(mStartupFlows, out triggeredFlow);
			if (triggeredFlow != null)
			{
				mStartupFlows.Remove(triggeredFlow);
				return;
			}
		}
		if (mCurrPriority >= mFlowsByPriority.Count)
		{
			return;
		}
		// With one IncrementPriorityLevel there are two buckets and one trigger: at priority 0 a
		// true trigger moves on to 1, and at priority 1 the index check fails, so bucket 1 runs
		// with no further step.
		if (mCurrPriority < mPriorityTriggers.Count && mPriorityTriggers[mCurrPriority]())
		{
			mCurrPriority++;
			return;
		}
		// The result of DoNextFlow is not used here; only triggeredFlow decides whether an entry
		// leaves the bucket.
		DoNextFlow(mFlowsByPriority[mCurrPriority], out triggeredFlow);
		if (triggeredFlow != null)
		{
			mFlowsByPriority[mCurrPriority].Remove(triggeredFlow);
		}
	}

	public void Refresh()
	{
		// Refresh also restarts the cooldown, so no flow pops within 0.5 s of a refresh.
		mLastFlowPop = Time.time;
		mFlowsBlockedUntilRefresh = false;
		mNumRefresh++;
		if (mNumRefresh > 1)
		{
			mFirstUpdate = false;
		}
	}

	/// <summary>
	/// Walks flows in list order, skips any whose progress flag the player has already completed,
	/// and stops at the first flow that does not fail. It returns true if at least one flow was
	/// tried.
	/// </summary>
	protected bool DoNextFlow(List<FFlowDesc> flows, out FFlowDesc triggeredFlow)
	{
		bool result = false;
		triggeredFlow = null;
		foreach (FFlowDesc flow in flows)
		{
			if (FApp.PlayerMeta != null && FApp.PlayerMeta.IsFlowProgressComplete(flow.FlowFlag))
			{
				continue;
			}
			result = true;
			FFlowDesc.FlowFuncReturnValue flowFuncReturnValue = flow.FlowFunc();
			if (flowFuncReturnValue == FFlowDesc.FlowFuncReturnValue.FF_Success)
			{
				if (flow.BlockFlowsUntilNextRefresh)
				{
					mFlowsBlockedUntilRefresh = true;
				}
				mLastFlowPop = Time.time;
				triggeredFlow = flow;
				break;
			}
			if (flowFuncReturnValue == FFlowDesc.FlowFuncReturnValue.FF_Remove)
			{
				triggeredFlow = flow;
				break;
			}
			if (flowFuncReturnValue == FFlowDesc.FlowFuncReturnValue.FF_SuccessButKeepInFlowList)
			{
				if (flow.BlockFlowsUntilNextRefresh)
				{
					mFlowsBlockedUntilRefresh = true;
				}
				mLastFlowPop = Time.time;
				break;
			}
		}
		return result;
	}
}

public class FFlowDesc
{
	public enum FlowFuncReturnValue
	{
		FF_Success,
		FF_Fail,
		FF_Remove,
		FF_SuccessButKeepInFlowList
	}

	public Func<FlowFuncReturnValue> FlowFunc { get; set; }

	public TangoMeta.FlowProgress FlowFlag { get; set; }

	public bool BlockFlowsUntilNextRefresh { get; set; }

	public FFlowDesc()
	{
	}
}
