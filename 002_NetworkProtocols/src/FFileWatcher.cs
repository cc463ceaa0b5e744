/*
 * Polls a set of files for changes to their last-write time on a background thread, and raises
 * each file's change handlers from a coroutine. Init starts both the thread and the coroutine. Add
 * registers files or extra handlers. The worker marks entries whose timestamp moved, and the
 * coroutine fires and clears the marked set. One shared lock guards the entry map and the marked
 * set.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;

public class FFileWatcherEntry
{
	public string Filename;
	/// <summary>
	/// Starts at MaxValue until the first check. The initial check in Add records the current time,
	/// so an existing file fires nothing on registration.
	/// </summary>
	public DateTime LastWriteTime = DateTime.MaxValue;
	
	public bool CheckLastWriteTime(bool initial = false)
	{
		// A file that is still locked for writing is skipped and checked again on the next pass,
		// so a half-written file is not reported.
		if (!initial && FCoreUtil.IsFileLockedForWrite(Filename))
			return false;
		DateTime newWriteTime = File.GetLastWriteTimeUtc(Filename);
		if (newWriteTime == LastWriteTime)
			return false;
		LastWriteTime = newWriteTime;
		return true;
	}
	
	public void FireChangedEvent()
	{
		if (OnChanged != null)
			OnChanged();
	}
	
	public event Action OnChanged;
}

public class FFileWatcher
{
	protected static Dictionary<string, FFileWatcherEntry> mEntries = new Dictionary<string, FFileWatcherEntry>();
	protected static Thread mWorkerThread;
	/// <summary>
	/// A set, so a file that changes on several polls before dispatch fires only once.
	/// </summary>
	protected static HashSet<FFileWatcherEntry> mEventsToFire = new HashSet<FFileWatcherEntry>();
	protected static object mLock = new object();
	protected static bool mWorkerShouldRun = true;
	
	public static void Init()
	{
		mWorkerThread = new Thread(ThreadWorker);
		mWorkerThread.Start();
		
		FGameUtil.StartCoroutine(DispatchCoroutine());
	}
	
	public static void Shutdown()
	{
		// The worker sees this only after its current one-second sleep ends.
		mWorkerShouldRun = false;
	}
	
	public static void Add(string filename, System.Action onChanged)
	{
		lock (mLock)
		{
			var file = mEntries.Get(filename);
			if (file != null)
			{
				file.OnChanged -= onChanged;
				file.OnChanged += onChanged;
				return;
			}
			file = new FFileWatcherEntry();
			file.Filename = filename;
			file.OnChanged += onChanged;
			file.CheckLastWriteTime(true);
			mEntries[filename] = file;
		}
	}
	
	public static IEnumerator DispatchCoroutine()
	{
		while (true)
		{
			// TryEnter keeps the main thread from blocking while the worker holds the lock. On
			// failure it retries next frame; after a dispatch it waits a quarter second.
			if (Monitor.TryEnter(mLock))
			{
				try
				{
					foreach (FFileWatcherEntry e in mEventsToFire)
						e.FireChangedEvent();
					mEventsToFire.Clear();
				}
				finally
				{
					Monitor.Exit(mLock);
				}
				
				yield return new WaitForSeconds(1f/4f);
			}
			else
			{
				yield return null;
			}
		}
	}
	
	public static void ThreadWorker()
	{
		while (mWorkerShouldRun)
		{
			lock (mLock)
			{
				foreach (FFileWatcherEntry f in mEntries.Values)
					if (f.CheckLastWriteTime())
						mEventsToFire.Add(f);
			}
			Thread.Sleep(1000);
		}
	}
}
