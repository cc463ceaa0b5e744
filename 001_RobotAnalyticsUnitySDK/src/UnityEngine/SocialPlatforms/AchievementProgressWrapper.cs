/*
 * Forwards an achievement's ID and percent complete to Unity's Social.ReportProgress without a
 * completion callback.
 */
using UnityEngine;

namespace UnityEngine.SocialPlatforms
{
	public class AchievementProgressWrapper
	{
		public static void ReportAchievement(string achievementID, float percentComplete, bool showBanner)
		{
			Social.ReportProgress(achievementID, percentComplete, null);
		}
	}
}
