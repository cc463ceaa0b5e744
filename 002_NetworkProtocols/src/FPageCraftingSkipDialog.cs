using System;
using TangoMeta;
using UnityEngine;

/// <summary>
/// The dialog offering to finish a craft now; it closes itself once that station is no longer crafting
/// (the craft finished or was fast-forwarded elsewhere).
/// </summary>
public class FPageCraftingSkipDialog : FPageOkDialog
{
	protected string mStationGUID;

	public FPageCraftingSkipDialog(string name, string craftingStationGUID) : base(name)
	{
		mStationGUID = craftingStationGUID;
	}

	protected override void HandleUpdate()
	{
		base.HandleUpdate();
		if (TransitionOutInProgress || FApp.PlayerMeta == null)
		{
			return;
		}
		FCraftingStation station = FApp.PlayerMeta.GetCraftingStation(mStationGUID);
		if (station == null || !station.IsCrafting)
		{
			Close();
		}
	}
}
