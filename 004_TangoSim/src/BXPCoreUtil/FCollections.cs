using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Binary min-heap ordered by IComparable.CompareTo.
/// </summary>
public class FMinHeap<T> where T : IComparable
{
	protected List<T> mItems;

	public FMinHeap(int capacity)
	{
		mItems = new List<T>(capacity);
	}

	public int Count { get { return mItems.Count; } }

	/// <summary>
	/// Empties the heap, handing each item to onRemove first when one is given.
	/// </summary>
	public void Clear(Action<T> onRemove)
	{
		if (onRemove != null)
		{
			foreach (T item in mItems)
				onRemove(item);
		}
		mItems.Clear();
	}

	public void Insert(T item)
	{
		mItems.Add(item);
		int i = mItems.Count - 1;
		while (i > 0)
		{
			int parent = (i - 1) / 2;
			if (mItems[i].CompareTo(mItems[parent]) >= 0)
				break;
			Swap(i, parent);
			i = parent;
		}
	}

	public T ExtractMin()
	{
		T min = mItems[0];
		int last = mItems.Count - 1;
		mItems[0] = mItems[last];
		mItems.RemoveAt(last);
		int i = 0;
		while (true)
		{
			int left = 2 * i + 1;
			int right = left + 1;
			int smallest = i;
			if (left < mItems.Count && mItems[left].CompareTo(mItems[smallest]) < 0)
				smallest = left;
			if (right < mItems.Count && mItems[right].CompareTo(mItems[smallest]) < 0)
				smallest = right;
			if (smallest == i)
				break;
			Swap(i, smallest);
			i = smallest;
		}
		return min;
	}

	void Swap(int a, int b)
	{
		T t = mItems[a];
		mItems[a] = mItems[b];
		mItems[b] = t;
	}
}

/// <summary>
/// Fixed-capacity ring of the most recent items. When full it either overwrites the oldest item
/// (overwrite true) or refuses the new one.
/// </summary>
public class CircularBuffer<T> : IEnumerable<T>
{
	protected T[] mItems;
	protected int mStart;
	protected int mCount;
	protected bool mOverwrite;

	public CircularBuffer(int capacity) : this(capacity, true)
	{
	}

	public CircularBuffer(int capacity, bool overwrite)
	{
		mItems = new T[capacity];
		mOverwrite = overwrite;
	}

	public bool Add(T item)
	{
		if (mCount == mItems.Length)
		{
			if (!mOverwrite)
				return false;
			mItems[mStart] = item;
			mStart = (mStart + 1) % mItems.Length;
			return true;
		}
		mItems[(mStart + mCount) % mItems.Length] = item;
		mCount++;
		return true;
	}

	public int Size { get { return mCount; } }

	public bool IsEmpty()
	{
		return mCount == 0;
	}

	/// <summary>The oldest item; the buffer must not be empty.</summary>
	public T PeekFirst()
	{
		if (mCount == 0)
			throw new InvalidOperationException("CircularBuffer is empty.");
		return mItems[mStart];
	}

	/// <summary>The i-th item back from the newest (0 is the newest).</summary>
	public T PeekBack(int i)
	{
		if (i < 0 || i >= mCount)
			throw new ArgumentOutOfRangeException("i");
		return mItems[(mStart + mCount - 1 - i) % mItems.Length];
	}

	/// <summary>The newest item; the buffer must not be empty.</summary>
	public T PeekLast()
	{
		if (mCount == 0)
			throw new InvalidOperationException("CircularBuffer is empty.");
		return mItems[(mStart + mCount - 1) % mItems.Length];
	}

	public void Clear()
	{
		Array.Clear(mItems, 0, mItems.Length);
		mStart = 0;
		mCount = 0;
	}

	/// <summary>Oldest first.</summary>
	public IEnumerator<T> GetEnumerator()
	{
		for (int i = 0; i < mCount; ++i)
			yield return mItems[(mStart + i) % mItems.Length];
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
}

/// <summary>
/// Queues actions from any thread to run later on the thread that calls ExecutePendingActions;
/// in Immediate mode Invoke runs them at once.
/// </summary>
public class FDispatcher
{
	protected readonly object mLock = new object();
	protected List<Action> mPending = new List<Action>();

	public bool Immediate { get; set; }

	public void Invoke(Action action)
	{
		if (Immediate)
		{
			action();
			return;
		}
		lock (mLock)
			mPending.Add(action);
	}

	public int CountPendingActions()
	{
		lock (mLock)
			return mPending.Count;
	}

	/// <summary>
	/// Runs the queued actions in order. With all false only those queued before the call run;
	/// with all true, actions they queue run too.
	/// </summary>
	public void ExecutePendingActions(bool all = false)
	{
		do
		{
			List<Action> actions;
			lock (mLock)
			{
				if (mPending.Count == 0)
					return;
				actions = mPending;
				mPending = new List<Action>();
			}
			foreach (Action action in actions)
				action();
		} while (all);
	}
}
