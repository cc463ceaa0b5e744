/*
 * Writes log lines to a file from a background thread that drains a shared in-memory queue, using
 * the queue object itself as the lock and the wait signal. The nested JSON helpers give snake_case
 * property names and wrap each entry with its type written as a string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using TangoSim;
using UnityEngine;

public class FPublicLogManager
{
	public FPublicLogManager() { }

    #pragma warning disable 169
	protected static string mFilename;
	protected static bool mWorkerShouldRun = true;
	protected static Thread mWorkerThread;
	protected static JsonSerializerSettings mJsonSettings;
	protected static List<string> mLogQueue = new List<string>();	// Stuff to log to disk in the background
    #pragma warning restore 169
	public static string LogFileName { get { return mFilename; } }


	public class SnakeCasePropertyNamesContractResolver : DefaultContractResolver
	{
		public SnakeCasePropertyNamesContractResolver() : base() { }

		/// <summary>
		/// Lowercases every character and puts an underscore before each capital after the first,
		/// so "PlayerName" becomes "player_name" and "ID" becomes "i_d".
		/// </summary>
		protected override string ResolvePropertyName(string propertyName)
		{
			var sb = new StringBuilder();
			propertyName.Select((x, i) => i > 0 && char.IsUpper(x) ? "_" + char.ToLower(x).ToString() : char.ToLower(x).ToString())
				.ForEach((s, i, c) => sb.Append(s));
			return sb.ToString();
		}
	}

	/// <summary>
	/// Serializes an entry as its type, written as the enum name, next to the full entry under
	/// Payload.
	/// </summary>
	protected class OutputWrapper
	{
		public OutputWrapper(FPublicLogEntry entry)
		{
			Type = entry.EntryType;
			Payload = entry;
		}

		[JsonConverter(typeof(StringEnumConverter))]
		public FPublicLogEntryType Type { get; set; }
		public FPublicLogEntry Payload { get; set; }
	}

	public static void Init(string name)
    {
	}


	/// <summary>
	/// Writes queued log lines to the log file on the worker thread.
	/// </summary>
	public static void ThreadWorker()
	{
        StreamWriter sw = null;
		FileStream file = null;
		try
		{
			// Opening with OpenOrCreate and then SetLength(0) truncates any earlier log, so each
			// run starts with an empty file.
			file = new FileStream(mFilename, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
		}
		catch (Exception)
		{
            // no access to log means we can't log anything. we'll just try again next launch.
            mFilename = string.Empty;
		}

		if (file != null)
		{
			sw = new StreamWriter(file);
			file.SetLength(0);
			file.Flush();
			UnityEngine.Debug.Log("Logfile is located at: " + mFilename);
		}

		while (mWorkerShouldRun)
		{
			// TryEnter does not block, so while another thread holds the lock this loop retries at
			// once.
			if (Monitor.TryEnter(mLogQueue))
			{
				try
				{
					// Waits until the queue has lines or the run flag clears; a waiting worker
					// wakes only when another thread pulses mLogQueue.
					while (mLogQueue.Count <= 0 && mWorkerShouldRun)
						Monitor.Wait(mLogQueue);

					if (sw != null)
					{
						for (int i = 0; i < mLogQueue.Count; i++)
						{
							sw.WriteLine(mLogQueue[i]);
						}
						sw.Flush();
					}
					// The queue is cleared even when no file could be opened, so lines are dropped
					// rather than piling up.
					mLogQueue.Clear();
				}
				finally
				{
					Monitor.Exit(mLogQueue);
				}
			}
		}
        if (sw != null)
        {
            UnityEngine.Debug.Log ("Closing public log file.");
            sw.Close();
            sw = null;
        }
        else
        {
            UnityEngine.Debug.Log("Public log thread shutting down, but we never opened log file successfully.");
        }
    }

	public static void Log(FPublicLogEntry entry)
    {
	}
}
