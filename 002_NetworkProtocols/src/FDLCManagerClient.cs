/*
 * Steam-backed pack manager: the new-DLC check gives an empty list until Steam is initialized, and
 * installation is asked of SteamApps with each pack's StoreID parsed as an app ID.
 */
using System.Collections.Generic;

using UnityEngine;
using TangoMeta;

public class FDLCManagerClient : FDLCManager
{
	public FDLCManagerClient()
	{
	}

	public static FDLCManagerClient CreateFromXmlFile(string filename)
	{
		FDLCManagerClient m = new FDLCManagerClient();
		m.LoadXml(filename);
		return m;
	}
	
	public override List<string> CheckForNewDLC(FPersona persona, FPlayerMeta playerMeta)
	{
		if (!FSteamManager.Initialized)
		{
			return new List<string>();
		}

		return base.CheckForNewDLC(persona, playerMeta);
	}

	/// <summary>
	/// Uses the app ID's decimal text as the key, which is matched against pack names.
	/// </summary>
	public FDLC GetDLC(Steamworks.AppId_t steamAppId)
	{
		return GetDLC(steamAppId.m_AppId.ToString());
	}

	protected override bool IsDLCInstalled(FPersona persona, FDLC dlc)
	{
		return Steamworks.SteamApps.BIsDlcInstalled(dlc.SteamID);
	}
}
