using System;
using TangoMeta;
using UnityEngine;

/// <summary>
/// The dialog offering to finish a fusion now; it closes itself once that station is no longer fusing.
/// </summary>
public class FPageFusionSkipDialog : FPageOkDialog
{
	protected string mStationGUID;

	public FPageFusionSkipDialog(string name, string fusionStationGUID) : base(name)
	{
		mStationGUID = fusionStationGUID;
	}

	protected override void HandleUpdate()
	{
		base.HandleUpdate();
		if (TransitionOutInProgress || FApp.PlayerMeta == null)
		{
			return;
		}
		FFusionStation station = FApp.PlayerMeta.GetFusionStation(mStationGUID);
		if (station == null || !station.IsFusing)
		{
			Close();
		}
	}
}
