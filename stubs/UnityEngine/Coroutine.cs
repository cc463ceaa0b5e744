// Stand-in for the Unity engine's coroutines and yield instructions, stepped by the engine's frame step.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float mSeconds;

		public WaitForSeconds(float seconds)
		{
			mSeconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current { get { return null; } }

		public bool MoveNext()
		{
			return keepWaiting;
		}

		public virtual void Reset()
		{
		}
	}

	public sealed class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly float mUntil;

		public WaitForSecondsRealtime(float time)
		{
			mUntil = Time.realtimeSinceStartup + time;
		}

		public override bool keepWaiting { get { return Time.realtimeSinceStartup < mUntil; } }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> mPredicate;

		public WaitUntil(Func<bool> predicate)
		{
			mPredicate = predicate;
		}

		public override bool keepWaiting { get { return !mPredicate(); } }
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> mPredicate;

		public WaitWhile(Func<bool> predicate)
		{
			mPredicate = predicate;
		}

		public override bool keepWaiting { get { return mPredicate(); } }
	}

	public class AsyncOperation : YieldInstruction
	{
		internal Func<bool> mIsDone;

		public bool isDone { get { return mIsDone == null || mIsDone(); } }
		/// <summary>
		/// Progress is only ever 0 or 1 here, where Unity reports fractional progress while the
		/// operation runs.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }
		public bool allowSceneActivation = true;
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour mOwner;
		internal readonly IEnumerator mRoot;
		internal string mMethodName;
		readonly Stack<IEnumerator> mStack = new Stack<IEnumerator>();
		object mWaitingOn;
		float mResumeTime;
		internal bool mDone;
		internal bool mAtEndOfFrame;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			mOwner = owner;
			mRoot = routine;
			mStack.Push(routine);
		}

		internal void Stop()
		{
			mDone = true;
			mStack.Clear();
			mOwner.mCoroutines.Remove(this);
		}

		// True when the routine may run this frame.
		internal bool IsReady(bool endOfFrame)
		{
			if (mDone)
			{
				return false;
			}
			if (mAtEndOfFrame != endOfFrame)
			{
				return false;
			}
			if (mWaitingOn is WaitForSeconds)
			{
				return Time.time >= mResumeTime;
			}
			if (mWaitingOn is Coroutine)
			{
				return ((Coroutine)mWaitingOn).mDone;
			}
			if (mWaitingOn is AsyncOperation)
			{
				return ((AsyncOperation)mWaitingOn).isDone;
			}
			// Anything else, including a WaitForFixedUpdate, lets the routine go on at the next
			// step, where Unity resumes a WaitForFixedUpdate only after the next fixed update.
			return true;
		}

		internal void Advance()
		{
			mWaitingOn = null;
			mAtEndOfFrame = false;
			while (!mDone)
			{
				IEnumerator top = mStack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Stop();
					return;
				}
				if (!more)
				{
					mStack.Pop();
					if (mStack.Count == 0)
					{
						Stop();
						return;
					}
					continue;
				}
				object current = top.Current;
				if (current is IEnumerator)
				{
					// a nested routine runs in place until it ends
					mStack.Push((IEnumerator)current);
					continue;
				}
				mWaitingOn = current;
				if (current is WaitForSeconds)
				{
					mResumeTime = Time.time + ((WaitForSeconds)current).mSeconds;
				}
				else if (current is WaitForEndOfFrame)
				{
					mAtEndOfFrame = true;
				}
				return;
			}
		}
	}
}
