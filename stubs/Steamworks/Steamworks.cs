// Stand-in for the Steamworks.NET bindings: no Steam client runs here, so no DLC is installed.
namespace Steamworks
{
	public struct AppId_t
	{
		public uint m_AppId;

		public AppId_t(uint value)
		{
			m_AppId = value;
		}
	}

	public static class SteamApps
	{
		public static bool BIsDlcInstalled(AppId_t appID)
		{
			return false;
		}
	}
}
