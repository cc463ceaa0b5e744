using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VisualDock;

public partial class FPageBlade : FPageShell {

	#region Func Functions

	// Checks to see if we're FTUE 2 or not
	protected FFlowDesc.FlowFuncReturnValue CheckFTUE1toFTUE2()
	{
		if( FApp.PlayerMeta == null ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

		// Already played, no need for this flow
		if( FApp.PlayerMeta.IsFlowProgressComplete( TangoMeta.FlowProgress.HasBeenFTUEDuring ) ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

		// Find out which ftue was finished, and don't go through his if it is this one or above
		int ftueFinished = 0;
		// Any nonzero result fails here, so this flow runs only while the last finished FTUE count
		// is zero.
		int ret = FApp.GetLastFTUEFinished( out ftueFinished );
		if( ret != 0 ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

		// Check if the player has played any campaign level beyond FTUE
		// Note: we need this because of previous version, that didn't have this flag
		int levelFinished = 0;
		ret = FApp.GetLastLevelFinished( "CouncilCampaign", out levelFinished );
		// A finished council campaign level means the player is past this point even without the
		// flag; the flag is set so later checks exit early.
		if( ret > 0 )
		{
			FApp.MetaManager.CallCompleteForcedFlowProgress( TangoMeta.FlowProgress.HasBeenFTUEDuring, null );
			return FFlowDesc.FlowFuncReturnValue.FF_Fail;
		}

		// Start Camapign!
		FApp.IsStartingGame = true;
		if( !FApp.MetaConnection.IsEmbedded ) FApp.HUD.ShowLoadScreen( string.Empty, string.Empty );
		FApp.HUD.PageSolo.HackStuffCampaignMode( "FTUECampaign", "MapStoryFTUE002", "Normal" );
		FApp.MetaManager.CallNewThingsClear( new TangoMeta.FNewThing( TangoMeta.NewThingCategory.Solo, 1 ) );
		FApp.HUD.PageSolo.PickLatestUnlockCampaignLevel();
		SetSubMode( FPageBlade.Modes.Solo, "Campaign" );

		// Completes HasBeenFTUEDuring and either starts the map or falls back to layout when its
		// assets are not yet available.
		CouncilFTUE1toFTUE2Complete_Yes();

		return FFlowDesc.FlowFuncReturnValue.FF_Success;
	}

	// Wrapper
	protected FFlowDesc.FlowFuncReturnValue CheckCouncilCampaignReminder()
	{
		return CheckCouncilCampaignReminder_Internal();
	}
	// Shows the council campaign reminder window
	protected FFlowDesc.FlowFuncReturnValue CheckCouncilCampaignReminder_Internal( bool force = false )
	{
		if( FConfig.UseSteam )
		{
			FApp.MetaManager.CallCompleteForcedFlowProgress( TangoMeta.FlowProgress.CouncilCampaignReminder, null );
			return FFlowDesc.FlowFuncReturnValue.FF_Remove;
		}

		// When force is set and PlayerMeta is null, this line passes but the next one still fails,
		// so PlayerMeta is required either way.
		if( !force && FApp.PlayerMeta == null ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;
		if( FApp.PlayerMeta == null ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;
		if( !FAssetBundleManager.IsFinishedDownloading ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

		// Is it about one week since they started the FTUE2 or have started the campaign
		FQuest quest = null;
		for( int i = 0; i < FApp.PlayerMeta.Quests.Count; i++ )
			if( FApp.PlayerMeta.Quests[ i ].Quest.DBID == 34 )
			{
				quest = FApp.PlayerMeta.Quests[ i ];
				break;
			}

		if( !force )
		{
			// These quest checks are skipped under force, so a forced call with no DBID 34 quest
			// reaches the next condition with quest null; force short-circuits the || there before
			// quest is read.
			if( quest == null ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			if( quest.Complete ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			if( quest.OnCooldown ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;
		}

		// The condition reads as force || (created + 40 hours < now && reminder not complete),
		// because && binds tighter than ||. 5.0f * 8.0f is 40 hours, so a quest created at 09:00
		// qualifies from 01:00 two days later.
		if( force || quest.QuestCreatedOnUTC.AddHours( 5.0f * 8.0f ) < System.DateTime.UtcNow && !FApp.PlayerMeta.IsFlowProgressComplete( TangoMeta.FlowProgress.CouncilCampaignReminder ) )
		{
			mCurrentFlow = TangoMeta.FlowProgress.CouncilCampaignReminder;
			AllowForcedFlows = false;
			BeginTeaching( "CouncilCampaignReminder" );

			return FFlowDesc.FlowFuncReturnValue.FF_Success;
		}

		return FFlowDesc.FlowFuncReturnValue.FF_Fail;
	}


	// Wrapper
	protected FFlowDesc.FlowFuncReturnValue CheckDailyChestAnnounce()
	{
		return CheckDailyChestAnnounce_Internal();
	}
	protected FFlowDesc.FlowFuncReturnValue CheckDailyChestAnnounce_Internal( bool force = false )
	{
		return FFlowDesc.FlowFuncReturnValue.FF_Success;
	}
	// Shows the right tips for the first time opening a a daily chest
	protected void SetupDailyChestTeachFlow() 
	{
		SetNextMode( FPageBlade.Modes.Multiplayer );

		FApp.HUD.PageMultiplayer.BeginTeaching( "DailyChestTeachFlow", NextTeachStep );

		// A negative delay is passed here; the ResetFlows call is queued after it.
		AddTeachDelay( -1.0f, false );

		AddTeachMethodCall( () => {
			ResetFlows();
		}, false );
	}
	// Wrapper
	protected FFlowDesc.FlowFuncReturnValue CheckFirstPackOpenAnnounce()
	{
		return CheckFirstPackOpenAnnounce_Internal();
	}
	protected FFlowDesc.FlowFuncReturnValue CheckFirstPackOpenAnnounce_Internal( bool force = false )
	{
		if( FConfig.UseSteam )
		{
			FApp.MetaManager.CallCompleteForcedFlowProgress( TangoMeta.FlowProgress.OpenFirstPack, null );
			return FFlowDesc.FlowFuncReturnValue.FF_Remove;
		}

		if( FApp.PlayerMeta == null ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

		if( !force && FApp.PlayerMeta.IsFlowProgressComplete( TangoMeta.FlowProgress.OpenFirstPack ) ) return FFlowDesc.FlowFuncReturnValue.FF_Remove;

		// Make sure there is a gear pack, wait for packs to come in
		TangoMeta.FPlayerPack pack = FApp.PlayerMeta.Packs.Find( x => x.Name == "MeetTheCouncilPackReward01" );
		if( pack == null ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

		mCurrentFlow = TangoMeta.FlowProgress.OpenFirstPack;
		BeginTeaching( "OpenFirstPack" );

		return FFlowDesc.FlowFuncReturnValue.FF_Success;
	}
	// Shows the right tips for the first time opening a pack
	protected void SetupFirstPackOpenFlow() 
	{
		if( mMode != FPageBlade.Modes.Multiplayer )
		{
			string details = FLoc.GetString( "FlowProgress.OpenFirstPack.Teach000.Details" );
			TangoMeta.FPlayerPack lastPack = FApp.PlayerMeta.Packs.LastOrDefault();
			if( lastPack != null )
			{
				if( lastPack.DBID == 66 ) // canary pack
				{
					details = FLoc.GetString( "FlowProgress.OpenFirstPack.Teach000.Details_Alt" );
				}
			}
            SetupChangeMode( FPageBlade.Modes.Multiplayer, details );
		}

		AddTeachMethodCall( () => { FApp.HUD.PageMultiplayer.BeginTeaching( "FirstPackOpen" ); }, false );
	}
	// This Flow should trigger when the player has completed level 1 of the council campaign
	// and has not yet started level 2. However, since some users did not have the right
	// flags set because this didn't exist at the time, this flow is basically being hacked to work off levels completed
	// If the player has successfully completed level 2, we remove this flow.
	protected FFlowDesc.FlowFuncReturnValue CheckCouncilCampaignAnnounce1()
	{
		return CheckCouncilCampaignAnnounce1_Internal();
	}
	protected FFlowDesc.FlowFuncReturnValue CheckCouncilCampaignAnnounce1_Internal( bool force = false )
	{
		if( !force )
		{
			if( FApp.PlayerMeta == null ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

			// BeingFTUEComplete: Player has finished the intro cutscenes for campaign mode
			if( !FApp.PlayerMeta.IsFlowProgressComplete( TangoMeta.FlowProgress.BeginFTUEComplete ) ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

			// CouncilCampaignAnnounce: The player has completed the "Meet the council" quest
			if( !FApp.PlayerMeta.IsFlowProgressComplete( TangoMeta.FlowProgress.CouncilCampaignAnnounce ) ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

			// Already shown, no need for this flow
			if( FApp.PlayerMeta.IsFlowProgressComplete( TangoMeta.FlowProgress.CouncilCampaignAnnounce1 ) ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

			// Find out which ftue they have finished
			int ftueFinished = 0;
			int ret = FApp.GetLastFTUEFinished( out ftueFinished );
			// Both FTUE and level checks use the returned count, not the out value; at least two
			// FTUEs and exactly one council level are needed.
			if( ret < 2 ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

			// Find out which level was finished, sha lookup	
			int levelFinished = 0;
			ret = FApp.GetLastLevelFinished( "CouncilCampaign", out levelFinished );
			if( ret < 1 ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

			// Players already past level 2 get the flag completed without seeing the announcement.
			if( ret >= 2 )
			{
				FApp.MetaManager.CallCompleteForcedFlowProgress( TangoMeta.FlowProgress.CouncilCampaignAnnounce1, null );
				return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			}
		}

		// Progress is marked complete before the teaching starts, so an interrupted announcement
		// is not shown again.
		FApp.MetaManager.CallCompleteForcedFlowProgress( TangoMeta.FlowProgress.CouncilCampaignAnnounce1, null );

		mCurrentFlow = TangoMeta.FlowProgress.CouncilCampaignAnnounce1;
		AllowForcedFlows = false;
		BeginTeaching( "CouncilCampaignAnnounce1" );

		return FFlowDesc.FlowFuncReturnValue.FF_Success;
	}
	// Wrapper
	protected FFlowDesc.FlowFuncReturnValue CheckCouncilCampaignAnnounce()
	{
		return CheckCouncilCampaignAnnounce_Internal();
	}
	protected FFlowDesc.FlowFuncReturnValue CheckCouncilCampaignAnnounce_Internal( bool force = false )
	{
		if( FConfig.UseSteam )
		{
			FApp.MetaManager.CallCompleteForcedFlowProgress( TangoMeta.FlowProgress.CouncilCampaignAnnounce, null );
			return FFlowDesc.FlowFuncReturnValue.FF_Remove;
		}

		if( !force )
		{
			if( FApp.PlayerMeta == null ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			if( FApp.PlayerMeta.IsFlowProgressComplete( TangoMeta.FlowProgress.CouncilCampaignAnnounce ) ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			if( !FApp.PlayerMeta.IsFlowProgressComplete( TangoMeta.FlowProgress.BeginFTUEComplete ) ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

			// Find out which ftue they have finished
			int ftueFinished = 0;
			int ret = FApp.GetLastFTUEFinished( out ftueFinished );
			if( ret < 2 ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

			// Check if the player has played any campaign level beyond FTUE
			// Note: we need this because of previous version, that didn't have this flag
			int levelFinished = 0;
			ret = FApp.GetLastLevelFinished( "CouncilCampaign", out levelFinished );
			if( ret > 0 )
			{
				FApp.MetaManager.CallCompleteForcedFlowProgress( TangoMeta.FlowProgress.CouncilCampaignAnnounce, null );
				return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			}
		}

		bool hasChallenge = false;
		// Unlike the other quest loops, this one tolerates null entries and null Quest references.
		foreach( FQuest quest in FApp.PlayerMeta.Quests )
		{
			if( quest != null && quest.Quest != null && quest.Quest.DBID == 34 )
			{
				hasChallenge = true;
				break;
			}
		}
		if( !hasChallenge ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

		mCurrentFlow = TangoMeta.FlowProgress.CouncilCampaignAnnounce;
		AllowForcedFlows = false;
		BeginTeaching( "CouncilCampaignAnnounce" );

		return FFlowDesc.FlowFuncReturnValue.FF_Success;
	}
	protected void CouncilFTUE1toFTUE2Complete_Yes()
	{
		FApp.MetaManager.CallCompleteForcedFlowProgress( TangoMeta.FlowProgress.HasBeenFTUEDuring, null );

		if( FAssetBundleManager.CanStartMap( "MapStoryFTUE002" ) )
			FApp.HUD.PageSolo.HandlePlayEvent();
		else
			FApp.HUD.PageSolo.HackStuffTriggerLayout();
	}
	protected void PreviousDetentionPurchaseDialogComplete_Yes()
	{
		FApp.MetaManager.CallCompleteForcedFlowProgress( TangoMeta.FlowProgress.DetentionCampaignPurchased, null );
		FApp.MetaManager.CallNewThingsClear( new TangoMeta.FNewThing( TangoMeta.NewThingCategory.Campaign, 62 ) ); // clear out the purchase label
	}

	// Tell the player about all the cool game modes
	protected FFlowDesc.FlowFuncReturnValue CheckGameModeAnnounce()
	{
		return CheckGameModeAnnounce_Internal();
	}
	protected FFlowDesc.FlowFuncReturnValue CheckGameModeAnnounce_Internal( bool force = false )
	{
		if( !force )
		{
			if( FApp.PlayerMeta == null ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			if( FApp.PlayerMeta.IsFlowProgressComplete( TangoMeta.FlowProgress.GameModeAnnounce ) ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			if( FApp.PlayerMeta.PlayerLevel < 2 ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			// Fails when the last campaign set is not FTUE005 but FTUE005 has been won, i.e. the
			// player moved on from it; otherwise the announcement may show.
			if( FApp.PlayerData.LastCampaignLevelSetName != "MapStoryFTUE005" && FApp.MetaManager.GetStatsManager().PlayerStatsReadable.GamesWon.ContainsKey( "MapStoryFTUE005" ) )
				return FFlowDesc.FlowFuncReturnValue.FF_Fail;
		}

		FApp.HUD.PushPage( FApp.HUD.PageGameModePicker );

		mCurrentFlow = TangoMeta.FlowProgress.GameModeAnnounce;

		return FFlowDesc.FlowFuncReturnValue.FF_Success;
	}
	public void GameModeAnnounceComplete1()
	{
        // In Solo mode, progress completes only after the ForceToChallenges teaching ends;
        // elsewhere it completes immediately.
        if( mMode == FPageBlade.Modes.Solo )
        {
			FApp.HUD.PageSolo.BeginTeaching( "ForceToChallenges", GameModeAnnounceComplete2 );
        }
        else
        {
            GameModeAnnounceComplete2();
        }
	}
	public void GameModeAnnounceComplete2()
	{
		FApp.MetaManager.CallCompleteForcedFlowProgress( TangoMeta.FlowProgress.GameModeAnnounce, null );
		mCurrentFlow = TangoMeta.FlowProgress.None;
	}
    // Rate this app flow for iOS, has to be called after a couple seconds have elapsed after network connection has been established
	protected FFlowDesc.FlowFuncReturnValue CheckRatingFlow()
	{
		return CheckRatingFlow_Internal();
	}
	protected FFlowDesc.FlowFuncReturnValue CheckRatingFlow_Internal( bool force = false )
	{
		if( FConfig.UseSteam )
		{
			FApp.MetaManager.CallCompleteForcedFlowProgress( TangoMeta.FlowProgress.Rating, null );
			return FFlowDesc.FlowFuncReturnValue.FF_Remove;
		}

		if( !force )
		{
			if( FApp.PlayerMeta == null ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			if( FApp.PlayerMeta.IsFlowProgressComplete( TangoMeta.FlowProgress.Rating ) ) return FFlowDesc.FlowFuncReturnValue.FF_Remove;
			if( FApp.PlayerMeta.PlayerLevel < 4 ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			if( FApp.PlayerData == null ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

			// A local flag from an earlier prompt is synced to server progress, and the prompt is
			// skipped this time.
			if( FApp.PlayerData.HasBeenAskedForRating )
			{
				FApp.MetaManager.CallCompleteForcedFlowProgress( TangoMeta.FlowProgress.Rating, null );
				return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			}
		}

		FApp.HUD.PushPage( FApp.HUD.PageRating );
		// Marked complete as soon as the page is pushed, so the rating prompt appears at most once
		// per completion of the flag.
		FApp.MetaManager.CallCompleteForcedFlowProgress( TangoMeta.FlowProgress.Rating, null );

		return FFlowDesc.FlowFuncReturnValue.FF_Success;
	}
	// Show the player he/she is a champion
	protected FFlowDesc.FlowFuncReturnValue CheckChampionRankAnnounce()
	{
		return CheckChampionRankAnnounce_Internal();
	}
	protected FFlowDesc.FlowFuncReturnValue CheckChampionRankAnnounce_Internal( bool force = false )
	{
		if( !force )
		{
			if( FApp.PlayerMeta == null ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			if( FApp.PlayerData == null ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

			// A value of -1 means no score has been seen yet; the first call only records a
			// baseline, so a player who was already a champion at login gets no announcement.
			if( mLastRankedScore == -1 )
			{
				mLastRankedScore = FApp.PlayerMeta.RankedScore;
				return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			}
		}


		// Shows only on the transition into champion rank: the current score must be champion and
		// the previously seen score must not be. Returning FF_Remove drops this flow after one
		// announcement.
		if( FApp.PlayerMeta != null && TangoMeta.FMeta.IsChampionRank( FApp.PlayerMeta.RankedScore ) && !TangoMeta.FMeta.IsChampionRank( mLastRankedScore ) )
		{
			if( !FApp.PlayerMeta.IsFlowProgressComplete( TangoMeta.FlowProgress.ChampionRankAnnounce ) )
			{
				FApp.HUD.OpenChampionRankFirstTimeAnnounceDialog();
				FApp.MetaManager.CallCompleteForcedFlowProgress( TangoMeta.FlowProgress.ChampionRankAnnounce, null );
			}
			else
			{
				FApp.HUD.OpenChampionRankNormalAnnounceDialog();
			}

			return FFlowDesc.FlowFuncReturnValue.FF_Remove;
		}
		
		// Recording the score on every failed check lets the next call compare against the latest
		// value, so only a new crossing triggers the dialog.
		if( FApp.PlayerMeta != null ) mLastRankedScore = FApp.PlayerMeta.RankedScore;

		return FFlowDesc.FlowFuncReturnValue.FF_Fail;
	}
	// Retcon the player out of his/her previous detention campaign purchase!
	protected FFlowDesc.FlowFuncReturnValue CheckIfDetentionCampaignPurchased()
	{
		// A null PlayerMeta also opens the retcon dialog, unlike the other checks which fail on
		// null.
		if( FApp.PlayerMeta == null || FApp.PlayerMeta.IsNewThing( TangoMeta.NewThingCategory.Store, 62 ) )
		{
			OpenRetconDialog( PreviousDetentionPurchaseDialogComplete_Yes );
			return FFlowDesc.FlowFuncReturnValue.FF_Success;
		}

		return FFlowDesc.FlowFuncReturnValue.FF_Fail;
	}
	// Check to see if the for pass has been expired
	protected FFlowDesc.FlowFuncReturnValue CheckGemPassRepurchaseFlow()
	{
		if( FConfig.UseSteam ) return FFlowDesc.FlowFuncReturnValue.FF_Remove; // MNKGQT-120

		// HasShownRepurchaseFlow is set right after the dialog opens, so an expired pass prompts
		// once regardless of the answer.
		if( FApp.PlayerMeta != null && FApp.PlayerMeta.HasExpiredGemPass() && !FApp.PlayerMeta.GemPass.HasShownRepurchaseFlow )
		{
			FApp.HUD.OpenYesNoDialog( FLoc.GetString( "GemPass.RepurchaseFlow.Title" ), FLoc.GetString( "GemPass.RepurchaseFlow.Details" ), FLoc.GetString( "GemPass.RepurchaseFlow.GoToGemPassButton" ), TakeMeToTheGemPass, FLoc.GetString( "GemPass.RepurchaseFlow.NoButton" ), null, null, null, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button1 );
			FApp.MetaManager.CallSetGemPassHasShownRepurchaseFlow( true );

			return FFlowDesc.FlowFuncReturnValue.FF_Success;
		}

		return FFlowDesc.FlowFuncReturnValue.FF_Fail;
	}
	// Allows us to return to the previous flow once the net request completes
	public void DailyChestAnnounceFlowComplete()
	{
		// Clears the punch card selection and reopens forced flows once the request finishes.
		mPunchCardIndex = -1;
		mCurrentFlow = TangoMeta.FlowProgress.None;
		AllowForcedFlows = true;
	}
	// After the player has completed his/her first two FTUEs, show an announcement about challenges
	protected FFlowDesc.FlowFuncReturnValue CheckChallengesAnnounceFlow()
	{
		return CheckChallengesAnnounceFlow_Internal();
	}
	protected FFlowDesc.FlowFuncReturnValue CheckChallengesAnnounceFlow_Internal( bool force = false )
	{
		if( FConfig.UseSteam )
		{
			FApp.MetaManager.CallCompleteForcedFlowProgress( TangoMeta.FlowProgress.ChallengesAnnounce, null );
			return FFlowDesc.FlowFuncReturnValue.FF_Remove;
		}

		if( !force )
		{
			if( FApp.PlayerMeta == null ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			if( FApp.PlayerMeta.IsFlowProgressComplete( TangoMeta.FlowProgress.ChallengesAnnounce ) ) return FFlowDesc.FlowFuncReturnValue.FF_Remove;

			// Earth challenge: 8th FTUE dbid
			if( !FVisPlayerFeatureHelper.GetFeatureAvailable( TangoMeta.PlayerFeatures.FTUECouncilCampaign8 ) ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

			// Check if player has player challenge once
			// Note: we need this because of previous version, that didn't have this flag
			TangoMeta.FStatsManager metaManager = FApp.MetaManager.GetStatsManager();
			// Any recorded Challenge game counts as having seen challenges, for accounts that
			// predate the flag.
			if( metaManager.PlayerStatsReadable.GamesPlayed.ContainsKey( "Challenge" ) )
			{
				uint gamesPlayed = ( uint )metaManager.PlayerStatsReadable.GamesPlayed[ "Challenge" ];
				if( gamesPlayed > 0 )
				{
					FApp.MetaManager.CallCompleteForcedFlowProgress( TangoMeta.FlowProgress.ChallengesAnnounce, null );
					return FFlowDesc.FlowFuncReturnValue.FF_Fail;
				}
			}

		}

		// The asset check and quest lookup run even when forced; a forced call still needs DBID 39
		// among the player's quests.
		if( !FAssetBundleManager.IsFinishedDownloading ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

		FQuest quest = null;
		for( int i = 0; i < FApp.PlayerMeta.Quests.Count; i++ )
			if( FApp.PlayerMeta.Quests[ i ].Quest.DBID == 39 )
			{
				quest = FApp.PlayerMeta.Quests[ i ];
				break;
			}

		if( quest == null ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

		mCurrentFlow = TangoMeta.FlowProgress.ChallengesAnnounce;
		AllowForcedFlows = false;
		BeginTeaching( "ChallengesAnnounce" );

		return FFlowDesc.FlowFuncReturnValue.FF_Success;
	}
	// Show tip about quests/challenges
	protected void SetupChallengesAnnounceFlow()
	{
		if( mMode != FPageBlade.Modes.DailyQuests )
			SetupChangeMode( FPageBlade.Modes.DailyQuests, FLoc.GetString( "FlowProgress.ChallengesAnnounce.Teach001.Details" ) );

		AddTeachMethodCall( delegate()
		{
			AddTeachDialogueNonModal( cTeachAvatar, FLoc.GetString( "FTUE.Headmaster" ), FLoc.GetString( "FlowProgress.ChallengesAnnounce.Teach002.Details" ), null, null, VisualDock.InnerDock.L | VisualDock.InnerDock.D );

			FQuestItem questItem = FApp.HUD.PageQuest.GetQuestItem( 39 );
			if( questItem != null )
			{
				AddTeachDelay( 0.4f );
				AddTeachClick( questItem.GoToButton, questItem.GoToButton.Collider );
			}
		}, false );
	}
	// Wrapper
	protected FFlowDesc.FlowFuncReturnValue CheckDeckEditReminder()
	{
		return CheckDeckEditReminder_Internal();
	}
	// Point to decks
	protected FFlowDesc.FlowFuncReturnValue CheckDeckEditReminder_Internal( bool force = false )
	{
		// curDeck is read before the force guard; with force set and no deck, the loop below
		// dereferences it.
		TangoSim.FSimDeck curDeck = ( FApp.PlayerMeta != null && FApp.PlayerMeta.SimDecks != null ) ? FApp.PlayerMeta.SimDecks.GetCurrentDeck() : null;
		if( !force )
		{
			if( FApp.PlayerMeta == null ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			if( !FApp.PlayerMeta.IsFlowProgressComplete( TangoMeta.FlowProgress.CardLocked ) ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			if( FApp.PlayerMeta.IsFlowProgressComplete( TangoMeta.FlowProgress.DeckEditReminder ) ) return FFlowDesc.FlowFuncReturnValue.FF_Remove;
			if( FApp.PlayerMeta.NumNewCardsNotViewed < 10 ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			if( FApp.PlayerMeta.SimDecks == null ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			if( curDeck == null ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;
		}

		// Go through all the cards, find if any of them are able to be used by this faction and player level
		bool foundCardsToTeach = false;
		string[] teachCardProps = new string[] { "SummonCard", "SpellCard", "GearCard" };
		foreach( KeyValuePair<string, int> kvp in FApp.PlayerMeta.Cards )
		{
			// Owned copies minus copies in the current deck; e.g. 3 owned with 1 in deck gives 2
			// addable.
			int numWantToAddToCurDeck = kvp.Value - curDeck.GetCardCount( kvp.Key );
			if( numWantToAddToCurDeck <= 0 ) continue;

			TangoSim.FSimProtoCard card = TangoSim.FSimProtoCardManager.GetProtoCard( kvp.Key );
			if( card == null ) continue;

			TangoSim.FSimFaction cardFaction = TangoSim.FSimFactionManager.GetFactionByDBID( card.FactionID );
			// Cards of another non-neutral faction are skipped; a card whose faction lookup fails
			// is kept.
			if( cardFaction != null && cardFaction.DBID != curDeck.FactionID && !cardFaction.Neutral ) continue;
			if( !FApp.PlayerMeta.HasNewInventory( TangoMeta.MetaChangeEntity.Card, card.DBID ) ) continue;
			if( card.IsTag( "HousePowerCard" ) ) continue;
			if( curDeck.GetCardCount( kvp.Key ) >= card.DeckLimit ) continue; // full on this card!

			// Add card to teach tutorial
			AddTeachResource( "DeckEditReminder.CardDBID", card.DBID );

			// Add to (hack res) the test the type of card it is
			for( int i = 0; i < teachCardProps.Length; i++ )
			{
				if( card.IsTag( teachCardProps[ i ] ) )
				{
					AddTeachResource( "DeckEditReminder.CardType", teachCardProps[ i ] );
					foundCardsToTeach = true;
					break;
				}
			}

			// The loop stops at the first card that passes the filters, even when that card has
			// none of the three type tags, in which case foundCardsToTeach stays false.
			break; // only do one at a time
		}

		if( !foundCardsToTeach ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

		// Progress completes before teaching begins, so the reminder runs once.
		FApp.MetaManager.CallCompleteForcedFlowProgress( TangoMeta.FlowProgress.DeckEditReminder, null );

		BeginTeaching( "DeckEditReminder" );

		return FFlowDesc.FlowFuncReturnValue.FF_Success;
	}
	// Shows a tip about being rewarded with a card
	protected FFlowDesc.FlowFuncReturnValue CheckRewardCardFlow()
	{
		return CheckRewardCardFlow_Internal();
	}
	protected FFlowDesc.FlowFuncReturnValue CheckRewardCardFlow_Internal( bool force = false )
	{
		if( !force )
		{
			if( FApp.PlayerMeta == null ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			if( TangoMeta.FMeta.MetaCardManager == null ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			if( FApp.MetaManager == null ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			if( FApp.PlayerMeta.IsFlowProgressComplete( TangoMeta.FlowProgress.RewardCards ) ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;
		}

		TangoMeta.FStatsManager statsManager = FApp.MetaManager.GetStatsManager();
		TangoMeta.FMetaRequirementData metaReqData = new TangoMeta.FMetaRequirementData() { PlayerMeta = FApp.PlayerMeta, PlayerStats = ( statsManager == null ? null : statsManager.PlayerStatsReadable ) };
		// A quick count check avoids scanning all reward cards when none is ready; the scan then
		// picks the first ready card in dictionary order.
		if( FApp.PlayerMeta.GetNumRewardCardsReady( metaReqData, -1 ) <= 0 ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

		FProtoRewardCard protoRewardCard = null;
		foreach( KeyValuePair<int, FProtoRewardCard> kvp in TangoMeta.FMeta.MetaCardManager.RewardCards )
		{
			if( kvp.Value != null )
			{
				FProtoRewardCardLevel cardLevel = FApp.PlayerMeta.GetCardRewardAvailable( kvp.Value );
				if( cardLevel != null && cardLevel.IsReadyToCollect( metaReqData ) )
				{
					protoRewardCard = kvp.Value;
					break;
				}
			}
		}

		if( protoRewardCard == null ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

		AddTeachResource( "RewardCardFlow.RewardCard", protoRewardCard );

        // Filters are reset so the reward card shown by the teaching is not hidden by a previous
        // filter.
        FApp.HUD.PageCardFilterMenu.ResetFilters();

		FApp.MetaManager.CallCompleteForcedFlowProgress( TangoMeta.FlowProgress.RewardCards, null );

		BeginTeaching( "RewardCardFlow" );

		return FFlowDesc.FlowFuncReturnValue.FF_Success;
	}
	// Check to see if we replaced an FSimCard in your deck
	// Ok, this is basically a hack to keep from having to create a brand new decks flow and potentially
	// breaking something else. So what we're looking for is some resource value that is set in the
	// card picker. if that value is 0, we're going to check your deck based off the CardReplaceStartedFromMode below.
	// This flow is excecuted every time we hit a back button. If the resource value exists, we play the card replace
	// flow.
	public FFlowDesc.FlowFuncReturnValue CheckCardReplaceFlow()
	{
		// Must run before the internal check: it is what sets the CardReplaceFlow.CardDBID
		// resource tested there.
		CheckForCardToReplace();
		// The mode is recorded on every call, not only when the flow starts.
		CardReplaceStartedFromMode = LastEnteredMode;
		return CheckCardReplaceFlow_Internal();
	}
	protected FFlowDesc.FlowFuncReturnValue CheckCardReplaceFlow_Internal( bool force = false )
	{
		if( !force )
		{
			if( FApp.PlayerMeta == null ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

			if( !HasTeachResource( "CardReplaceFlow.CardDBID" ) ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;
		}

		FApp.MetaManager.CallCompleteForcedFlowProgress( TangoMeta.FlowProgress.FinishedCardReplaceFlow, null );

		AllowForcedFlows = false;
		BeginTeaching( "CardReplaceFlow" );

		return FFlowDesc.FlowFuncReturnValue.FF_Success;
	}
	// Shows when the player gets to challenge level #3
	protected FFlowDesc.FlowFuncReturnValue CheckDuelAnnounceFlow()
	{
		return CheckDuelAnnounceFlow_Internal();
	}
	protected FFlowDesc.FlowFuncReturnValue CheckDuelAnnounceFlow_Internal( bool force = false )
	{
		if( FConfig.UseSteam )
		{
			FApp.MetaManager.CallCompleteForcedFlowProgress( TangoMeta.FlowProgress.DuelAnnounce, null );
			return FFlowDesc.FlowFuncReturnValue.FF_Remove;
		}

		// Has the member complete quest
		bool hasCompletedDuelQuest = false;
		TangoMeta.FProtoQuest quest = TangoMeta.FMeta.QuestManager.GetQuestByDBID( 70 );
		TangoMeta.IPlayerStats statsReadable = FApp.MetaManager.GetStatsManager().PlayerStatsReadable;
		ulong cntQuestsCompleted = 0;
		// Counts completions from stats as well as the live quest list, since a completed quest
		// may no longer be in Quests.
		if( statsReadable.QuestsCompleted.TryGetValue( quest.Name, out cntQuestsCompleted ) ) hasCompletedDuelQuest = cntQuestsCompleted != 0;

		FQuest duelQuest = null;
		for( int i = 0; FApp.PlayerMeta != null && i < FApp.PlayerMeta.Quests.Count; i++ )
			if( FApp.PlayerMeta.Quests[ i ].Quest.DBID == 70 )
			{
				duelQuest = FApp.PlayerMeta.Quests[ i ];
				break;
			}

		if( !force )
		{
			if( FApp.PlayerMeta == null ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;
			if( FApp.PlayerMeta.IsFlowProgressComplete( TangoMeta.FlowProgress.DuelAnnounce ) ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

			if( !FVisPlayerFeatureHelper.GetFeatureAvailable( TangoMeta.PlayerFeatures.PVPDuel ) ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

			// Check if player has played duel once
			// Note: we need this because of previous version, that didn't have this flag
			TangoMeta.FStatsManager metaManager = FApp.MetaManager.GetStatsManager();
			// Any PVP win counts as having duelled, for accounts that predate the flag.
			if( metaManager.PlayerStatsReadable.GamesWon.ContainsKey( "PVP" ) )
			{
				uint gamesWon = ( uint )metaManager.PlayerStatsReadable.GamesWon[ "PVP" ];
				if( gamesWon > 0 )
				{
					FApp.MetaManager.CallCompleteForcedFlowProgress( TangoMeta.FlowProgress.DuelAnnounce, null );
					return FFlowDesc.FlowFuncReturnValue.FF_Remove;
				}
			}

			if( ( duelQuest != null && duelQuest.Complete ) || hasCompletedDuelQuest )
			{
				FApp.MetaManager.CallCompleteForcedFlowProgress( TangoMeta.FlowProgress.DuelAnnounce, null );
				return FFlowDesc.FlowFuncReturnValue.FF_Remove;
			}

			// Find out which level was finished
			int levelFinished = 0;
			// levelRequired is 0, so this passes for any non-negative return.
			int levelRequired = 0;
			int ret = FApp.GetLastLevelFinished( "CouncilCampaign", out levelFinished );
			if( ret < levelRequired ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;
		}

		if( !FAssetBundleManager.IsFinishedDownloading ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

		// Even when forced, the flow needs the DBID 70 quest to be present among the player's
		// quests.
		if( duelQuest == null ) return FFlowDesc.FlowFuncReturnValue.FF_Fail;

		mCurrentFlow = TangoMeta.FlowProgress.DuelAnnounce;
		AllowForcedFlows = false;
		BeginTeaching( "DuelAnnounce" );

		return FFlowDesc.FlowFuncReturnValue.FF_Success;
	}

	#endregion
}
