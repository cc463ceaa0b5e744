/*
 * Sends a first-time-user-experience step analytics fact when invoked, using the action name taken
 * from XML or a savegame. Invoke fetches the meta manager, its stats manager and the player meta,
 * and stops with false if any of them is null. It then resolves ClientActionName to a client
 * action and sends the fact only when that action is in the FTUEStep category and has a step type
 * other than None. SaveInternal and LoadInternal handle the one string in matching order.
 */
using System.Xml;
using UnityEngine;
using TangoSim;
using BXPCoreUtil;
using TangoMeta;


[SaveVersion(0)]
public class FVisEffectClientFTUEStep : FVisEffect
{
	public string ClientActionName { get; protected set; } = null;

	public FVisEffectClientFTUEStep()
	{
	}

	public override string ToString()
	{
		return string.Format("ClientFTUEStep: ClientActionName = {0}", ClientActionName);
	}

	public override void Init()
	{
		base.Init();
	}

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
		{
			return false;
		}

		ClientActionName = root.GetAttrib("ClientActionName", ClientActionName);

		return true;
	}

	protected override void DeepCopyData(FVisEffect effect)
	{
		base.DeepCopyData(effect);

		FVisEffectClientFTUEStep e = (FVisEffectClientFTUEStep)effect;
		e.ClientActionName = ClientActionName;
	}

	public override void SaveInternal(FSavegameWriter writer)
	{
		base.SaveInternal(writer);

		writer.Write(ClientActionName);
	}

	public override void LoadInternal(FSavegameReader reader)
	{
		base.LoadInternal(reader);

		ClientActionName = reader.ReadString();
	}

	public override bool Invoke(FVisWorld visWorld)
	{
		FMetaManager metaMgr = FApp.MetaManager;
		if (metaMgr == null)
			return false;
		TangoMeta.FStatsManager stats = metaMgr.GetStatsManager();
		if (stats == null)
			return false;

		FPlayerMeta playerMeta = FApp.PlayerMeta;
		if (playerMeta == null)
			return false;

		// An unknown name gives a null action, so a misspelled ClientActionName makes the effect
		// return false and send nothing.
		var action = TangoMeta.FMeta.ClientAnalyticsManager.GetClientActionFromName(ClientActionName);
		if (action == null)
			return false;
		if (action.Category != FClientActionCategory.FTUEStep)
			return false;
		if (action.FTUEStepType == FFTUEStepType.None)
			return false;

		AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientFTUEStep(FApp.MetaManager, ClientActionName);

		return true;
	}
}
