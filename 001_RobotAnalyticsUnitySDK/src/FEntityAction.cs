using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// A timed change run on a node (see IEntity.AddAction): Start binds it to its target, Update
/// advances it by the frame's time and returns true once it has finished.
/// </summary>
public abstract class FEntityAction
{
	protected object mTarget;

	public virtual void Start(object target)
	{
		mTarget = target;
	}

	public abstract bool Update(float dt);

	// jumps to the end, as if the time had run out (see FNode.StopAllActions)
	public virtual void Finish()
	{
	}

	public virtual bool TweensProperty(string property)
	{
		return false;
	}
}

/// <summary>
/// Runs its actions one after another.
/// </summary>
public class FEntityActionSequence : FEntityAction
{
	protected List<FEntityAction> mActions;
	protected int mIndex;

	public FEntityActionSequence(params FEntityAction[] actions)
	{
		mActions = new List<FEntityAction>(actions);
	}

	public void Add(FEntityAction action)
	{
		mActions.Add(action);
	}

	public void AddAction(FEntityAction action)
	{
		Add(action);
	}

	public override void Start(object target)
	{
		base.Start(target);
		mIndex = 0;
		if (mActions.Count > 0)
		{
			mActions[0].Start(target);
		}
	}

	public override bool Update(float dt)
	{
		while (mIndex < mActions.Count)
		{
			if (!mActions[mIndex].Update(dt))
			{
				return false;
			}
			dt = 0f;
			mIndex++;
			if (mIndex < mActions.Count)
			{
				mActions[mIndex].Start(mTarget);
			}
		}
		return true;
	}

	public override void Finish()
	{
		for (; mIndex < mActions.Count; mIndex++)
		{
			mActions[mIndex].Finish();
			if (mIndex + 1 < mActions.Count)
			{
				mActions[mIndex + 1].Start(mTarget);
			}
		}
	}

	public override bool TweensProperty(string property)
	{
		return mActions.Exists(a => a.TweensProperty(property));
	}
}

/// <summary>
/// Runs its actions side by side; done when all are.
/// </summary>
public class FEntityActionSpawn : FEntityAction
{
	protected List<FEntityAction> mActions;
	protected bool[] mDone;

	public FEntityActionSpawn(params FEntityAction[] actions)
	{
		mActions = new List<FEntityAction>(actions);
	}

	public void Add(FEntityAction action)
	{
		mActions.Add(action);
	}

	public override void Start(object target)
	{
		base.Start(target);
		mDone = new bool[mActions.Count];
		foreach (FEntityAction action in mActions)
		{
			action.Start(target);
		}
	}

	public override bool Update(float dt)
	{
		bool all = true;
		for (int i = 0; i < mActions.Count; i++)
		{
			if (!mDone[i])
			{
				mDone[i] = mActions[i].Update(dt);
				all &= mDone[i];
			}
		}
		return all;
	}

	public override void Finish()
	{
		for (int i = 0; i < mActions.Count; i++)
		{
			if (!mDone[i])
			{
				mDone[i] = true;
				mActions[i].Finish();
			}
		}
	}

	public override bool TweensProperty(string property)
	{
		return mActions.Exists(a => a.TweensProperty(property));
	}
}

/// <summary>
/// Runs its action the given number of times; -1 repeats for as long as the target lives.
/// </summary>
public class FEntityActionRepeat : FEntityAction
{
	protected int mCount;
	protected int mDoneCount;
	protected FEntityAction mAction;

	public FEntityActionRepeat(int count, FEntityAction action)
	{
		mCount = count;
		mAction = action;
	}

	public override void Start(object target)
	{
		base.Start(target);
		mDoneCount = 0;
		mAction.Start(target);
	}

	public override bool Update(float dt)
	{
		if (!mAction.Update(dt))
		{
			return false;
		}
		mDoneCount++;
		if (mCount >= 0 && mDoneCount >= mCount)
		{
			return true;
		}
		mAction.Start(mTarget);
		return false;
	}

	public override void Finish()
	{
		mAction.Finish();
	}

	public override bool TweensProperty(string property)
	{
		return mAction.TweensProperty(property);
	}
}

/// <summary>
/// Calls a method once; an action finished early (FNode.StopAllActions) still calls it when
/// callOnFinish is set.
/// </summary>
public class FEntityActionCallMethod : FEntityAction
{
	protected Action mMethod;
	protected bool mCallOnFinish;
	protected bool mCalled;

	public FEntityActionCallMethod(Action method, bool callOnFinish = true)
	{
		mMethod = method;
		mCallOnFinish = callOnFinish;
	}

	public override bool Update(float dt)
	{
		mCalled = true;
		mMethod();
		return true;
	}

	public override void Finish()
	{
		if (!mCalled && mCallOnFinish)
		{
			Update(0f);
		}
	}
}

/// <summary>
/// Moves a named property of the target from one value to another over a duration, eased.
/// </summary>
public abstract class FEntityActionTweenProperty<T> : FEntityAction
{
	protected float mDuration;
	protected string mProperty;
	protected GoEaseType mEase;
	protected float mElapsed;
	protected T mFrom;
	protected T mTo;
	protected bool mHasFrom;
	protected PropertyInfo mInfo;

	protected FEntityActionTweenProperty(float duration, string property, GoEaseType ease)
	{
		mDuration = duration;
		mProperty = property;
		mEase = ease;
	}

	public override void Start(object target)
	{
		base.Start(target);
		mElapsed = 0f;
		mInfo = target.GetType().GetProperty(mProperty);
		if (!mHasFrom)
		{
			mFrom = (T)mInfo.GetValue(target);
		}
	}

	protected abstract T Lerp(T from, T to, float t);

	public override bool Update(float dt)
	{
		mElapsed += dt;
		float t = mDuration > 0f ? Mathf.Clamp01(mElapsed / mDuration) : 1f;
		mInfo.SetValue(mTarget, Lerp(mFrom, mTo, Go.Ease(mEase, t)));
		return t >= 1f;
	}

	public override void Finish()
	{
		if (mInfo == null)
		{
			Start(mTarget);
		}
		mElapsed = mDuration;
		Update(0f);
	}

	// a null name asks for any property
	public override bool TweensProperty(string property)
	{
		return property == null || mProperty == property;
	}
}

public class FEntityActionTweenPropertyToFloat : FEntityActionTweenProperty<float>
{
	public FEntityActionTweenPropertyToFloat(float duration, string property, float from, float to, GoEaseType ease = GoEaseType.Linear) : base(duration, property, ease)
	{
		mFrom = from;
		mTo = to;
		mHasFrom = true;
	}

	public FEntityActionTweenPropertyToFloat(float duration, string property, float to, GoEaseType ease = GoEaseType.Linear) : base(duration, property, ease)
	{
		mTo = to;
	}

	protected override float Lerp(float from, float to, float t)
	{
		return Mathf.LerpUnclamped(from, to, t);
	}
}

public class FEntityActionTweenPropertyToColor : FEntityActionTweenProperty<Color>
{
	public FEntityActionTweenPropertyToColor(float duration, string property, Color to, GoEaseType ease = GoEaseType.Linear) : base(duration, property, ease)
	{
		mTo = to;
	}

	public FEntityActionTweenPropertyToColor(float duration, string property, Color from, Color to, GoEaseType ease) : base(duration, property, ease)
	{
		mFrom = from;
		mTo = to;
		mHasFrom = true;
	}

	protected override Color Lerp(Color from, Color to, float t)
	{
		return Color.LerpUnclamped(from, to, t);
	}
}
