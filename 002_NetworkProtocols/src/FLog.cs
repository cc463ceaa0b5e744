using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The program's log: lines from Debug.Log (the Unity log) and from the Final* calls go to the log
/// file opened by Init and to the Output/Warning/Error events; unityLog tells the listeners that a
/// line came from the Unity log. Final* lines with toUnity set go through the Unity log as well.
/// </summary>
public static class FLog
{
	public delegate void UpdateLogHandler(ref string text, bool forUnityConsole);

	public static event Action<string, bool> OutputEvent;
	public static event Action<string, bool> WarningEvent;
	public static event Action<string, bool> ErrorEvent;

	static List<UpdateLogHandler> mUpdateLogHandlers = new List<UpdateLogHandler>();
	static StreamWriter mLogFile;
	static List<string> mLogFilenames = new List<string>();

	static FLog() {
		Application.logMessageReceived += HandleUnityLog;
	}

	/// <summary>
	/// Handlers may rewrite each line before it is written; atFront runs this one before the others.
	/// </summary>
	public static void AddUpdateLogHandler(UpdateLogHandler handler, bool atFront) {
		mUpdateLogHandlers.Remove(handler);
		if (atFront) {
			mUpdateLogHandlers.Insert(0, handler);
		} else {
			mUpdateLogHandlers.Add(handler);
		}
	}

	/// <summary>
	/// Opens filename in the data folder for writing, keeping up to keepCount earlier logs as
	/// name.1.ext (the newest) to name.keepCount.ext.
	/// </summary>
	public static void Init(string filename, int keepCount) {
		string path = Path.Combine(FUtil.PersistentDataPath, filename);
		string stem = Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path));
		string ext = Path.GetExtension(path);

		if (mLogFile != null) {
			mLogFile.Close();
			mLogFile = null;
		}
		mLogFilenames.Clear();

		for (int i = keepCount; i >= 1; i--) {
			string older = stem + "." + i + ext;
			string newer = i == 1 ? path : stem + "." + (i - 1) + ext;
			if (File.Exists(older)) {
				File.Delete(older);
			}
			if (File.Exists(newer)) {
				File.Move(newer, older);
			}
		}

		mLogFile = new StreamWriter(new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite));
		mLogFile.AutoFlush = true;
		mLogFilenames.Add(path);
		for (int i = 1; i <= keepCount; i++) {
			mLogFilenames.Add(stem + "." + i + ext);
		}
	}

	/// <summary>
	/// Adds the log files that exist, for a bug report.
	/// </summary>
	public static void AddFilenameList(List<string> filenameList) {
		foreach (string filename in mLogFilenames) {
			if (File.Exists(filename)) {
				filenameList.Add(filename);
			}
		}
	}

	public static void FinalLog(string text, bool toUnity = false, UnityEngine.Object context = null) {
		if (toUnity) {
			Debug.Log(text, context);
			return;
		}
		Write(text, LogType.Log, false);
	}

	public static void FinalUnityLog(string text) {
		FinalLog(text, true, null);
	}

	public static void FinalError(string text, bool toUnity = false, UnityEngine.Object context = null) {
		if (toUnity) {
			Debug.LogError(text, context);
			return;
		}
		Write(text, LogType.Error, false);
	}

	public static void ErrorChannel(string channel, string text) {
		FinalError("[" + channel + "] " + text, true, null);
	}

	static void HandleUnityLog(string text, string stackTrace, LogType type) {
		Write(text, type, true);
	}

	static void Write(string text, LogType type, bool unityLog) {
		if (mLogFile != null) {
			string line = text;
			for (int i = 0; i < mUpdateLogHandlers.Count; i++) {
				mUpdateLogHandlers[i](ref line, false);
			}
			lock (mLogFile) {
				mLogFile.WriteLine(line);
			}
		}

		Action<string, bool> handler;
		if (type == LogType.Warning) {
			handler = WarningEvent;
		} else if (type == LogType.Log) {
			handler = OutputEvent;
		} else {
			handler = ErrorEvent;
		}
		if (handler != null) {
			handler(text, unityLog);
		}
	}
}
