using System;
using UnityEngine;

public partial class FPageBlade : FPageShell
{
	public enum Modes
	{
		Uninitialized,
		None,
		Multiplayer,
		DailyQuests,
		Solo,
		Social,
		Cards,
		CardCollection,
		Store,
		PregameOptions
	}

	public static readonly string cTeachAvatar = "HeadmasterTeachIngame";

	public static readonly float cScreenMargin = 8f;

	public static readonly Vector2 cSpindleMargin = new Vector2(16f, 16f);

	protected static readonly int cQuestFlowDelayTime = 15;

	/// <summary>
	/// Queues a teach sequence: switch to Solo if needed, let the Solo page teach, then mark the
	/// flow complete and reset. The steps run in the order they are added.
	/// </summary>
	protected void SetupCouncilCampaignReminderFlow()
	{
		if (mMode != Modes.Solo)
		{
			SetupChangeMode(Modes.Solo, FLoc.GetString("Solo.CouncilReminderFlow.Dialogue", false), string.Empty);
		}
		AddTeachMethodCall(delegate
		{
			FApp.HUD.PageSolo.BeginTeaching("CouncilReminderFlow", new Action(NextTeachStep));
		}, false);
		// A delay of -1 holds the sequence here until the page's teaching calls NextTeachStep
		// back.
		AddTeachDelay(-1f, false);
		AddTeachMethodCall(delegate
		{
			FApp.MetaManager.CallCompleteForcedFlowProgress(TangoMeta.FlowProgress.RemindParticipateInTheCouncilCampaign, null);
			ResetFlows();
		}, false);
	}

	/// <summary>
	/// Same pattern as the daily quest flow, but it completes QuestTeachedSecondQuest and uses the
	/// RedeemTeachingQuest script.
	/// </summary>
	protected void SetupSecondQuestRedemptionFlow()
	{
		if (mMode != Modes.DailyQuests)
		{
			SetupChangeMode(Modes.DailyQuests, FLoc.GetString("FlowProgress.TeachingQuestRedemption.Teach001.Details", false), string.Empty);
		}
		AddTeachMethodCall(delegate
		{
			FApp.HUD.PageQuest.BeginTeaching("RedeemTeachingQuest", new Action(NextTeachStep));
		}, false);
		AddTeachDelay(-1f, false);
		AddTeachMethodCall(delegate
		{
			FApp.MetaManager.CallCompleteForcedFlowProgress(TangoMeta.FlowProgress.QuestTeachedSecondQuest, null);
			ResetFlows();
		}, false);
	}

	protected void SetupDailyQuestRedemptionFlow()
	{
		if (mMode != Modes.DailyQuests)
		{
			SetupChangeMode(Modes.DailyQuests, FLoc.GetString("FlowProgress.QuestRedemption.Teach001.Details", false), string.Empty);
		}
		AddTeachMethodCall(delegate
		{
			FApp.HUD.PageQuest.BeginTeaching("RedeemQuest", new Action(NextTeachStep));
		}, false);
		AddTeachDelay(-1f, false);
		AddTeachMethodCall(delegate
		{
			FApp.MetaManager.CallCompleteForcedFlowProgress(TangoMeta.FlowProgress.QuestRedemption, null);
			ResetFlows();
		}, false);
	}

	/// <summary>
	/// Unlike the quest flows, this one records no flow progress here, so whatever scheduled it
	/// decides whether it repeats.
	/// </summary>
	protected void SetupDuelChestAnnounceFlow()
	{
		if (mMode != Modes.Multiplayer)
		{
			SetupChangeMode(Modes.Multiplayer, FLoc.GetString("FlowProgress.DuelChest.Teach000.Details", false), string.Empty);
			// Only added when the mode actually changes, so the resource is marked only when the
			// intro dialogue is shown.
			AddTeachResource("DuelChest.Teach000Displayed", true);
		}
		AddTeachMethodCall(delegate
		{
			FApp.HUD.PageMultiplayer.BeginTeaching("DuelChestAnnounce", new Action(NextTeachStep));
		}, false);
		AddTeachDelay(-1f, false);
		AddTeachMethodCall(delegate
		{
			ResetFlows();
		}, false);
	}

	private static void PlayQuestReadyToCollectSound()
	{
		FApp.SoundManager.PlaySoundSet("UI.QuestReadyToCollect");
	}

	/// <summary>
	/// Restores normal page depth order after teaching, since teaching may have raised pages above
	/// their usual depth.
	/// </summary>
	public override void CompleteTeaching()
	{
		base.CompleteTeaching();
		FApp.HUD.HackAllPageDepths(false);
		FApp.HUD.SyncPageDepths();
		mTeachText = null;
	}
}
