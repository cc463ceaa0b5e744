using System;
using TangoMeta;
using UnityEngine;

/// <summary>
/// The dialog offering to skip a duel chest's cooldown; it closes itself once the chest is no longer
/// cooling down.
/// </summary>
public class FPageDuelChestSkipDialog : FPageOkDialog
{
	protected FDuelChest mDuelChest;

	public FPageDuelChestSkipDialog(string name, FDuelChest duelChest) : base(name)
	{
		mDuelChest = duelChest;
	}

	protected override void HandleUpdate()
	{
		base.HandleUpdate();
		if (TransitionOutInProgress || FApp.PlayerMeta == null)
		{
			return;
		}
		FDuelChest currentChest;
		if (FApp.PlayerMeta.GetDuelChestState(out currentChest) != FPlayerMeta.DuelChestState.Cooldown || currentChest != mDuelChest)
		{
			Close();
		}
	}
}
