using System;
using System.Diagnostics;

/// <summary>
/// The memory the program uses, for debug displays and automation stats.
/// </summary>
public static class FMemDebug
{
	/// <summary>
	/// The program's working set in bytes.
	/// </summary>
	public static long GetMemUsage() {
		using (Process process = Process.GetCurrentProcess()) {
			return process.WorkingSet64;
		}
	}

	public static float GetMemUsageMB() {
		return GetMemUsage() / 1048576.0f;
	}
}
