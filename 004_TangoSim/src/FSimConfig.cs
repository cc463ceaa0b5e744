/*
 * Process-wide static settings for reconnect timeout, AI time limit and two flags.
 */
using BXPCoreUtil;

namespace TangoSim
{
	public class FSimConfig
	{
		public static float ReconnectTimeout = 30.0f;
		public static float AITimeLimit = 9.0f;
		public static bool LoadPhase02 = false;
		public static bool AIExceptionLogs = false;
	}
}
