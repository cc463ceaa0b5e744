using System;
using UnityEngine;

/// <summary>
/// Assert and crash reporting: listeners of SendReportEvent file the reports. This build has no
/// modal dialogs, so an exception is written to the log and no comments can be asked for.
/// </summary>
public static class FAssert
{
	public delegate void SendReportHandler(string message, string callstack, bool isException);

	public static event SendReportHandler SendReportEvent;

	public static void ShowExceptionDialog(string message, string callstack) {
		Debug.LogError("Exception: " + message + "\n" + callstack);
	}

	/// <summary>
	/// Returns false, as a cancelled dialog does, since no dialog can be shown.
	/// </summary>
	public static bool ShowCommentsDialog(string title, string defaultName, bool canCancel, out string name, out string comments) {
		name = defaultName;
		comments = string.Empty;
		return false;
	}
}
