using System;

namespace RobotAnalyticsUnitySDK
{
	/// <summary>
	/// The app's version, stamped on every event and sent with every batch.
	/// </summary>
	public class RobotAnalyticsBuildInfo
	{
		public RobotAnalyticsBuildInfo(UInt32 majorVersion, UInt32 minorVersion, UInt32 buildNumber, UInt32 revision)
		{
			MajorVersion = majorVersion;
			MinorVersion = minorVersion;
			BuildNumber = buildNumber;
			Revision = revision;
		}

		public UInt32 MajorVersion { get; private set; }
		public UInt32 MinorVersion { get; private set; }
		public UInt32 BuildNumber { get; private set; }
		public UInt32 Revision { get; private set; }

		public override string ToString()
		{
			// Each part prints in plain decimal with no padding, so a build number of 7 shows as
			// "7".
			return string.Format("{0}.{1}.{2}.{3}", MajorVersion, MinorVersion, BuildNumber, Revision);
		}
	}
}
