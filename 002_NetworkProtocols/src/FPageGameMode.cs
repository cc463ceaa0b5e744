/*
 * Holds the player's chosen game mode, game type, level set, map and difficulty, checks whether a
 * game may start, and then starts it by one of several routes. The routes are a local sim game, a
 * manual server, an HTTP create-game request followed by a direct connection, a solo lobby queued
 * on the server game manager, or matchmaking. Button handlers go through CheckOkToStart, which
 * stores the start action so that a confirmed leave of current matchmaking can replay it once the
 * cancel completes. Map and difficulty are resolved from the stored fields when a start runs,
 * turning "Random" and default choices into concrete values. Server game manager events are
 * subscribed only while the page is on stage, and each one ends in ClearWaitDialog plus the
 * overridable MatchmakeFail.
 */
using System;
using TangoMeta;
using TangoSim;
using UnityEngine;

/// <summary>
/// Modal tabbed page base for the solo and multiplayer pages; SetStatsGameType and the lobby path
/// test the runtime type against FPageSolo and FPageMultiplayer to choose behaviour.
/// </summary>
public class FPageGameMode : FPageTabbed
{
    /// <summary>
    /// Sentinel map selection meaning a map is picked only when resolved; GetResolvedMapName and
    /// GetSkirmishMapVisibleName compare against it by value.
    /// </summary>
    public const string cRandomMap = "Random";

    /// <summary>
    /// The mode decides which start route and checks apply (Multiplayer, Practice, ManualServer and
    /// so on); the game type decides which stored names feed map and difficulty resolution.
    /// </summary>
    protected GameModes mGameMode;
    /// <summary>
    /// Type and mode are set apart from each other and can mix, e.g. CheckForFakePVP runs a
    /// SoloSkirmish mode with the PVP type.
    /// </summary>
    protected GameTypes mGameType;

    /// <summary>
    /// Group, level set and difficulty together name one campaign level through LevelDefManager;
    /// they are also saved as the last campaign data when a game starts.
    /// </summary>
    protected string mCampaignGroupName = string.Empty;
    protected string mCampaignLevelSetName = string.Empty;
    protected string mCampaignDifficultyName = "Normal";

    /// <summary>
    /// Challenge counterpart of the campaign triple, saved as the last challenge data on start.
    /// </summary>
    protected string mChallengeGroupName = string.Empty;
    protected string mChallengeLevelSetName = string.Empty;
    protected string mChallengeDifficultyName = "Normal";

    /// <summary>
    /// Used as stored (possibly "Random") by the solo skirmish lobby route; only GetResolvedMapName
    /// turns "Random" into a concrete PVP map.
    /// </summary>
    protected string mPVPMapName = cRandomMap;
    protected string mPVPDifficulty = "Normal";

    protected string mCoOpMapName = cRandomMap;
    protected string mCoOpDifficulty = "Normal";

    /// <summary>
    /// Set to Arranged by the HTTP create-game route and to MatchMade by the lobby route; nothing
    /// in this class reads it.
    /// </summary>
    protected MultiplayerMode mMultiplayerMode;

    /// <summary>
    /// Start action kept by CheckOkToStart so the leave-matchmaking dialog in IsMatchmaking can run
    /// it after the server cancel completes; set to null only after that replay.
    /// </summary>
    protected System.Action mStartGameSuccessAction = null;

    /// <summary>
    /// Game list panel built with the default game type; HandleJoinGameButtonConfirm sets its real
    /// type just before showing it.
    /// </summary>
    protected FPanelSimGameList mServerList;

    protected int mSavedClientCount = 1;

    /// <summary>
    /// Pages built from this base are always modal; the server list exists from construction but is
    /// only parented when the join button is confirmed.
    /// </summary>
    public FPageGameMode(string name, bool fullScreen = false)
        : base(name, fullScreen)
    {
        Modal = true;

        mServerList = new FPanelSimGameList(default(GameTypes));
    }

    protected virtual void SyncLevelSelection()
    {
    }

    /// <summary>
    /// Runs the base layout, then the subclass start hook, docks the server list centered in the
    /// dialog at full screen size, then the finish hook; it is run again after a map pick and
    /// through HackStuffTriggerLayout.
    /// </summary>
    protected override void LayoutContent()
    {
        base.LayoutContent();

        StartLayoutContentNode();

        mServerList.DockInside(mDialog, InnerDock.Center, Futile.Screen.Size);

        FinishLayoutContentNode();
    }

    /// <summary>
    /// Empty hook so subclasses can add nodes before the server list is docked.
    /// </summary>
    protected virtual void StartLayoutContentNode()
    {
    }

    /// <summary>
    /// Empty hook so subclasses can add nodes after the server list is docked.
    /// </summary>
    protected virtual void FinishLayoutContentNode()
    {
    }

    /// <summary>
    /// Removing each handler before adding it keeps this page subscribed once per event even if it
    /// is added to the stage more than once without a removal in between.
    /// </summary>
    public override void HandleAddedToStage()
    {
        mSavedClientCount = 1;

        // The count is reset before the base handler runs, so the base sees the reset value.
        base.HandleAddedToStage();

        FApp.ServerGameManager.LobbyCreateFailedEvent -= OnServerGameManagerLobbyCreateFailedEvent;
        FApp.ServerGameManager.LobbyCreateFailedEvent += OnServerGameManagerLobbyCreateFailedEvent;

        FApp.ServerGameManager.GameStartingEvent -= OnServerGameManagerGameStartingEvent;
        FApp.ServerGameManager.GameStartingEvent += OnServerGameManagerGameStartingEvent;

        FApp.ServerGameManager.CancelCompleteEvent -= OnServerGameManagerCancelCompleteEvent;
        FApp.ServerGameManager.CancelCompleteEvent += OnServerGameManagerCancelCompleteEvent;
    }

    /// <summary>
    /// Mirrors HandleAddedToStage so an off-stage page does not react to lobby failures, game
    /// starts or cancels.
    /// </summary>
    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();

        FApp.ServerGameManager.LobbyCreateFailedEvent -= OnServerGameManagerLobbyCreateFailedEvent;
        FApp.ServerGameManager.GameStartingEvent -= OnServerGameManagerGameStartingEvent;
        FApp.ServerGameManager.CancelCompleteEvent -= OnServerGameManagerCancelCompleteEvent;
    }

    /// <summary>
    /// Server-side solo start; DoStartGame plays the button sound and runs the start checks.
    /// </summary>
    protected void HandleStartGameSoloButton(FUIButton button, FTouch touch)
    {
        DoStartGame(true);
    }

    /// <summary>
    /// Local-sim start; CheckOkToStart inside DoStartGameLocal still gates it.
    /// </summary>
    protected void HandleStartGameSoloLocalButton(FUIButton button, FTouch touch)
    {
        DoStartGameLocal();
    }

    /// <summary>
    /// Goes straight to HandleStartGameButtonConfirm after the checks, so unlike DoStartGame it
    /// shows no load screen and sets no stats game type; only SoloSkirmish and Practice count as
    /// solo here.
    /// </summary>
    protected void HandleHostGamesListGame(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        CheckOkToStart(delegate ()
        {
            bool solo = (mGameMode == GameModes.SoloSkirmish || mGameMode == GameModes.Practice);
            HandleStartGameButtonConfirm(solo);
        });
    }

    /// <summary>
    /// Returns true, meaning start must wait, while asset bundles are still downloading, unless the
    /// mode is Campaign, the level set can already start, and it is not "MapStoryFTUE003" played
    /// without the default council deck. Example: downloads running, Campaign mode, startable set
    /// "MapStoryFTUE003", starter deck in use, gives false. Once downloading finishes it always
    /// returns false.
    /// </summary>
    protected bool BlockStartDueToBackgroundDL(bool showDialog)
    {
        // The starter-deck exception stays false when there is no player meta, so that special
        // level set is blocked during downloads.
        bool isStarterDeck = false;
        if (FApp.PlayerMeta != null && FApp.PlayerMeta.UsingDefaultCouncilDeck())
        {
            isStarterDeck = true;
        }

        if (!FAssetBundleManager.IsFinishedDownloading)
        {
            if (mGameMode != GameModes.Campaign || !FAssetBundleManager.CanStartMap(mCampaignLevelSetName) || (mCampaignLevelSetName == "MapStoryFTUE003" && !isStarterDeck))
            {
                if (showDialog)
                {
                    FApp.HUD.OpenOkDialog(
                        FLoc.GetString("BackgroundDownload.StillDownloading.Title", false),
                        FLoc.GetString("BackgroundDownload.StillDownloading.Details", false));
                }

                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Runs the checks in a fixed order (player meta, downloads, deck present, deck full, faction
    /// available, not already matchmaking) and returns false at the first failure, so at most one
    /// dialog is opened per call.
    /// </summary>
    protected virtual bool IsOkToStart(bool showDialog)
    {
        if (FApp.PlayerMeta == null)
        {
            return false;
        }

        // Check if all the necessary files have been downloaded
        if (BlockStartDueToBackgroundDL(showDialog))
        {
            return false;
        }

        // A null current deck and an unfilled deck are reported with separate dialogs.
        FSimDeck currentDeck = FApp.PlayerMeta.GetCurrentSimDeck();

        if (currentDeck == null)
        {
            if (showDialog)
            {
                FApp.HUD.OpenOkDialog(
                    FLoc.GetString("Skirmish.DeckRequired.Title", false),
                    FLoc.GetString("Skirmish.DeckRequired.Details", false));
            }

            return false;
        }

        if (!currentDeck.GetIsDeckFull())
        {
            if (showDialog)
            {
                // Shows the deck's localized name when that lookup yields a non-empty string;
                // otherwise the raw deck name is used as is.
                string deckName = currentDeck.Name;

                if (!String.IsNullOrEmpty(currentDeck.Name))
                {
                    string localizedDeckName = FLoc.GetString(currentDeck.Name, true);

                    if (!String.IsNullOrEmpty(localizedDeckName))
                    {
                        deckName = localizedDeckName;
                    }
                }

                FApp.HUD.OpenOkDialog(
                    FLoc.GetString("Skirmish.FullDeckRequired.Title", false),
                    FLoc.Format("Skirmish.FullDeckRequired.Details", deckName));
            }

            return false;
        }

        // When the faction can't be found by DBID, no dialog opens, but start is still refused.
        if (!FVisPlayerFeatureHelper.GetFactionAvailable(currentDeck.FactionID))
        {
            if (showDialog)
            {
                // Can't play on this deck, tell the user why

                FSimFaction faction = FSimFactionManager.GetFactionByDBID(currentDeck.FactionID);

                if (faction != null)
                {
                    string facName = FLocUtil.VisibleName(faction);

                    FApp.HUD.OpenOkDialog(
                        FLoc.GetString("Skirmish.InvalidFaction.Title", false),
                        FLoc.Format("Skirmish.InvalidFaction.Details", facName));
                }
            }

            return false;
        }

        // Checked last, so the leave-matchmaking dialog is only offered when everything else would
        // allow the start.
        if (IsMatchmaking(showDialog))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns true while the server game manager is matchmaking or hosting a friendly game, and
    /// false when there is no manager. With showDialog and a stored start action, it asks whether
    /// to leave; the wording depends on which of the two states is active.
    /// </summary>
    protected bool IsMatchmaking(bool showDialog)
    {
        if (FApp.ServerGameManager == null)
            return false;

        if (FApp.ServerGameManager.CurrentState != GameServerState.Matchmaking && FApp.ServerGameManager.CurrentState != GameServerState.HostingFriendlyGame)
            return false;

        // So if we are here start was tapped while we are connected to a server

        if (showDialog && mStartGameSuccessAction != null)
        {
            string titleLoc = "Matchmaking.Error.Leave.Title";
            string details = "Matchmaking.Error.Leave.Desc";
            if (FApp.ServerGameManager.CurrentState == GameServerState.HostingFriendlyGame)
            {
                titleLoc = "FriendlyGame.Error.Leave.Title";
                details = "FriendlyGame.Error.Leave.Desc";
            }

            FApp.HUD.OpenYesNoDialog(
                FLoc.GetString(titleLoc, false),
                FLoc.GetString(details, false),
                FLoc.GetString("YesButton", false),
                delegate
                {
                    // The cancel is sent first; the stored start runs only once the manager
                    // reports CancelCompleteEvent.
                    FApp.ServerGameManager.Cancel();

                    // Declared as null before being assigned so the delegate can refer to itself
                    // and unsubscribe after its first run, making it one-shot.
                    System.Action cancelAction = null;

                    cancelAction = delegate ()
                    {
                        // The field is read when the cancel completes, not when Yes was pressed,
                        // so a later CheckOkToStart call can replace the action that gets run.
                        if (mStartGameSuccessAction != null)
                        {
                            mStartGameSuccessAction();
                        }
                        mStartGameSuccessAction = null;
                        FApp.ServerGameManager.CancelCompleteEvent -= cancelAction;
                    };

                    // The page's own OnServerGameManagerCancelCompleteEvent is also subscribed
                    // while on stage, so ClearWaitDialog and MatchmakeFail run on the same event.
                    FApp.ServerGameManager.CancelCompleteEvent += cancelAction;
                },
                FLoc.GetString("NoButton", false),
                null,
                null,
                null,
                FUIPage.TransitionStyles.Fade,
                FPageOkDialog.AndroidBackButtonType.Button1);
        }

        // True is returned whether or not a dialog was shown, so callers treat "already connected"
        // as a refusal in every case.
        return true;
    }

    /// <summary>
    /// Stores the action before checking so a refusal in IsMatchmaking can replay it later; on the
    /// immediate success path the stored action is left in place.
    /// </summary>
    protected void CheckOkToStart(System.Action onSuccess)
    {
        mStartGameSuccessAction = onSuccess;

        if (IsOkToStart(true))
        {
            onSuccess();
        }
    }


    /// <summary>
    /// Starts a local sim game after the checks pass: records level data and clears new-thing
    /// markers, then passes the resolved map, difficulty and client to FApp.StartLocalSimGame.
    /// </summary>
    public void DoStartGameLocal()
    {
        CheckOkToStart(
            delegate ()
            {
                // Show a spinner while we are loading.
                if (!FApp.MetaConnection.IsEmbedded)
                    FApp.HUD.ShowLoadScreen(string.Empty, string.Empty);

                // In Multiplayer, a pending fake-PVP step starts a scripted solo game instead;
                // CheckForFakePVP switches to SoloSkirmish around that nested start, so it does
                // not loop back here.
                if (mGameMode == GameModes.Multiplayer && CheckForFakePVP())
                    return;

                // Every mode except Multiplayer is recorded as solo for stats.
                SetStatsGameType(mGameMode != GameModes.Multiplayer);

                // Campaign and challenge starts save the last selection and clear that level's
                // new-thing marker; a level that can't be found only skips the marker clear.
                if (mGameType == GameTypes.Campaign)
                {
                    FApp.PlayerData.SetLastCampaignData(
                        mCampaignGroupName,
                        mCampaignLevelSetName,
                        mCampaignDifficultyName);

                    FMetaProtoLevel camp = FMeta.LevelDefManager.GetCampaignLevel(
                        mCampaignGroupName,
                        mCampaignLevelSetName,
                        mCampaignDifficultyName);

					if (camp != null)
						FApp.MetaManager.CallNewThingsClear( new FNewThing(NewThingCategory.Campaign, camp.DBID));
                }
                else if (mGameType == GameTypes.Challenge)
                {
                    FApp.PlayerData.SetLastChallengeData(
                        mChallengeGroupName,
                        mChallengeLevelSetName,
                        mChallengeDifficultyName);

                    FMetaProtoLevel chal = FMeta.LevelDefManager.GetChallengeLevel(
                        mChallengeGroupName,
                        mChallengeLevelSetName,
                        mChallengeDifficultyName);

					if (chal != null)
						FApp.MetaManager.CallNewThingsClear(new FNewThing(NewThingCategory.Challenge, chal.DBID));
                }

                SyncNewFeatureClear();

                // Multiplayer counts as solo for the local sim, while debug display is turned off
                // only for Multiplayer.
                bool isSolo = mGameMode == GameModes.SoloSkirmish || mGameMode == GameModes.Practice || mGameMode == GameModes.Multiplayer;
                bool showDebug = (mGameMode != GameModes.Multiplayer);
                bool preserveSimWorld = false;

				// The practice faction is passed only while the solo page is on stage, and is 0
				// otherwise.
				int factionForPractice = 0;
				if (FApp.HUD.PageSolo != null && FApp.HUD.PageSolo.OnStage)
					factionForPractice = FApp.HUD.PageSolo.PracticeFactionDBID;

                // Map and difficulty are resolved here, at start time, so a "Random" map becomes a
                // concrete name at this point.
                FApp.StartLocalSimGame(
                    GetResolvedMapName(),
                    GetResolvedDifficulty(),
                    GetGameServerClient(),
                    isSolo,
                    preserveSimWorld,
                    true,
                    showDebug,
					factionForPractice);
            });
    }

    /// <summary>
    /// Server-backed start: after the checks it shows a load screen unless embedded and sets the
    /// stats type. It then uses the HTTP game-list route when the meta connection supports it, and
    /// the lobby route otherwise, which is the only route that receives fakePVP.
    /// </summary>
    public void DoStartGame(bool solo, bool fakePVP = false)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        CheckOkToStart(
            delegate ()
            {
                // Show a spinner while we are loading.
                if (!FApp.MetaConnection.IsEmbedded)
                    FApp.HUD.ShowLoadScreen(string.Empty, string.Empty);

                SetStatsGameType(solo);

                if (FApp.MetaConnection.SupportsHackMetaGameList)
                {
                    HandleStartGameButtonConfirm(solo);
                }
                else
                {
                    HandleStartGameButtonSpitfireLobby(fakePVP);
                }
            });
    }

    /// <summary>
    /// Picks the stats game type from the runtime page type. On a solo page, story, challenge,
    /// skirmish and practice flags are tested in that order, and both skirmish and practice give
    /// cSoloBattle. On a multiplayer page, solo gives cSoloBattle and PVP gives cMultiDuel. Any
    /// other case leaves FApp.LastStatsGameType unchanged.
    /// </summary>
    protected void SetStatsGameType(bool solo)
    {
        FPageSolo fPageSolo = this as FPageSolo;
        if (fPageSolo != null)
        {
            if (fPageSolo.IsInCampaign)
            {
                FApp.LastStatsGameType = eStatsGameType.cSoloStory;
            }
            else if (fPageSolo.IsInChallenge)
            {
                FApp.LastStatsGameType = eStatsGameType.cSoloChallenge;
            }
            else if (fPageSolo.IsInSkirmish)
            {
                FApp.LastStatsGameType = eStatsGameType.cSoloBattle;
            }
            else if (fPageSolo.IsInPractice)
            {
                FApp.LastStatsGameType = eStatsGameType.cSoloBattle;
            }

            return;
        }

        FPageMultiplayer fPageMultiplayer = this as FPageMultiplayer;
        if (fPageMultiplayer != null)
        {
            if (solo)
            {
                FApp.LastStatsGameType = eStatsGameType.cSoloBattle;
            }
            else if (fPageMultiplayer.IsInPVP)
            {
                FApp.LastStatsGameType = eStatsGameType.cMultiDuel;
            }

            return;
        }
    }

    /// <summary>
    /// Sets both type and mode to Campaign with the given names, clears the level's new-thing
    /// marker when it exists, and flags the solo page to clear map items; FApp.HUD.PageSolo is used
    /// without a null check.
    /// </summary>
    public void HackStuffCampaignMode(string campaignName, string campaignLevelSetName, string campaignDifficulty)
    {
        mGameType = GameTypes.Campaign;
        mGameMode = GameModes.Campaign;
        mCampaignGroupName = campaignName;
        mCampaignLevelSetName = campaignLevelSetName;
        mCampaignDifficultyName = campaignDifficulty;

		FMetaProtoLevel campLevel = FMeta.LevelDefManager.GetCampaignLevel(mCampaignGroupName,mCampaignLevelSetName,mCampaignDifficultyName);
		if (campLevel != null)
			FApp.MetaManager.CallNewThingsClear( new FNewThing(NewThingCategory.Campaign, campLevel.DBID));

		FApp.HUD.PageSolo.SetClearMapItemsFlag(true);
    }

    /// <summary>
    /// Challenge counterpart of HackStuffCampaignMode, without the solo-page map-items flag.
    /// </summary>
    public void HackStuffChallengeMode(string challengeName, string challengeLevelSetName, string challengeDifficulty)
    {
        mGameType = GameTypes.Challenge;
        mGameMode = GameModes.Challenge;
        mChallengeGroupName = challengeName;
        mChallengeLevelSetName = challengeLevelSetName;
        mChallengeDifficultyName = challengeDifficulty;

		FMetaProtoLevel chalLevel = FMeta.LevelDefManager.GetChallengeLevel(mChallengeGroupName,mChallengeLevelSetName,mChallengeDifficultyName);
		if (chalLevel != null)
			FApp.MetaManager.CallNewThingsClear( new FNewThing(NewThingCategory.Challenge, chalLevel.DBID));
    }


    /// <summary>
    /// Public entry point for re-running the protected layout.
    /// </summary>
    public void HackStuffTriggerLayout()
    {
        LayoutContent();
    }

    /// <summary>
    /// Clears the new-feature marker matching the current mode, or for Multiplayer the current type
    /// (PVP or CoOp). Challenge mode also completes the ChallengesAnnounce forced flow. Then forced
    /// flows are turned off on the blade page and player data is saved. Without player meta it
    /// returns before any of this, including the save.
    /// </summary>
    public void SyncNewFeatureClear()
    {
        if (FApp.PlayerMeta == null)
            return;

        if (mGameMode == GameModes.Campaign && FApp.PlayerMeta.HasNewFeature(PlayerFeatures.Campaign))
        {
			FApp.MetaManager.CallNewThingsClear( new FNewThing(PlayerFeatures.Campaign));
        }

        if (mGameMode == GameModes.Challenge && FApp.PlayerMeta.HasNewFeature(PlayerFeatures.Challenges))
        {
			FApp.MetaManager.CallNewThingsClear( new FNewThing(PlayerFeatures.Challenges));
        }

        if (mGameMode == GameModes.SoloSkirmish && FApp.PlayerMeta.HasNewFeature(PlayerFeatures.SoloSkirmish))
        {
			FApp.MetaManager.CallNewThingsClear( new FNewThing(PlayerFeatures.SoloSkirmish));
        }

        if (mGameMode == GameModes.Multiplayer)
        {
            if (mGameType == GameTypes.PVP && FApp.PlayerMeta.HasNewFeature(PlayerFeatures.PVP))
            {
				FApp.MetaManager.CallNewThingsClear( new FNewThing(PlayerFeatures.PVP));
            }

            if (mGameType == GameTypes.CoOp && FApp.PlayerMeta.HasNewFeature(PlayerFeatures.CoOp))
            {
				FApp.MetaManager.CallNewThingsClear( new FNewThing(PlayerFeatures.CoOp));
            }
        }

        if (mGameMode == GameModes.Challenge)
        {
			//This should probably occur right before Challenge mode has been visited,
			//but just do it here to get it out there while we have time
			FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.ChallengesAnnounce);
		}

        FApp.HUD.PageBlade.AllowForcedFlows = false;

        FApp.PlayerData.Save();
    }

    /// <summary>
    /// Manual-server mode starts directly. Every other mode posts a CreateGame request and, on an
    /// "Ok" response, connects to the returned game server.
    /// </summary>
    public void HandleStartGameButtonConfirm(bool solo)
    {
        if (FApp.PlayerMeta == null)
        {
            return;
        }

        FSimDeck fsimDeck = FApp.PlayerMeta.GetCurrentSimDeck();

        string deckName = string.Empty;
        if (fsimDeck != null)
        {
            deckName = fsimDeck.Name;
        }

        SyncNewFeatureClear();

        // Returns before mMultiplayerMode, the HTTP request, or the last level data are touched.
        if (mGameMode == GameModes.ManualServer)
        {
            FApp.StartManualServerSimGame(
                GetResolvedMapName(),
                GetResolvedDifficulty(),
                GetGameServerClient());
            return;
        }

        mMultiplayerMode = MultiplayerMode.Arranged;

        // Form pairs: NumPlayers is "1" for solo and "2" otherwise; RandomPlayerOrder is the text
        // of a bool, true only for Practice or SoloSkirmish; the session token of the active auth
        // is included.
        FWebRequest startRequest = FWebRequest.Post(
            FConfig.HackyMetaAddress + "CreateGame",
            "NumPlayers", solo ? "1" : "2",
            "GameName", FApp.PlayerMeta.UserFriendlyName + "'s Game",
            "MapName", GetResolvedMapName(),
            "Difficulty", GetResolvedDifficulty(),
            "RandomPlayerOrder", (mGameMode == GameModes.Practice || mGameMode == GameModes.SoloSkirmish) ? true.ToString() : false.ToString(),
            "DeckName", deckName,
            "ClientBuildNumber", FVersionInfo.CoreBuildNumber.ToString(),
            "SessionToken", FApp.AuthManager.ActiveAuth.SessionToken.ToString());

        // Last-selection data and the new-thing marker are updated before the request is sent, so
        // they change even if creation then fails.
        if (mGameType == GameTypes.Campaign)
        {
            FApp.PlayerData.SetLastCampaignData(
                mCampaignGroupName,
                mCampaignLevelSetName,
                mCampaignDifficultyName);

            FMetaProtoLevel camp = FMeta.LevelDefManager.GetCampaignLevel(
                mCampaignGroupName,
                mCampaignLevelSetName,
                mCampaignDifficultyName);

			if (camp != null)
				FApp.MetaManager.CallNewThingsClear( new FNewThing(NewThingCategory.Campaign, camp.DBID));
        }
        else if (mGameType == GameTypes.Challenge)
        {
            FApp.PlayerData.SetLastChallengeData(
                mChallengeGroupName,
                mChallengeLevelSetName,
                mChallengeDifficultyName);

            FMetaProtoLevel chal = FMeta.LevelDefManager.GetChallengeLevel(
                mChallengeGroupName,
                mChallengeLevelSetName,
                mChallengeDifficultyName);

			if (chal != null)
				FApp.MetaManager.CallNewThingsClear(new FNewThing(NewThingCategory.Challenge, chal.DBID));
        }

        // The wait dialog stays up until the response callback clears it or replaces it with an
        // error message.
        ShowWaitDialog(FLoc.GetString("GameServer.StartGame", false));

        startRequest.Send(
            delegate (FWebRequest r)
            {

                if (r.Success)
                {
                    FHackyMetaResponseCreateGame response = FHackyMetaResponse.CreateFromJson<FHackyMetaResponseCreateGame>(r.ResponseString);

                    // A missing response or any Result other than "Ok" ends the wait with the
                    // reason shown, without calling MatchmakeFail.
                    if (response == null || response.Result != "Ok")
                    {
                        string brokenReason = (response != null) ? response.Result : "response was null";

                        EndWaitWithMessage(FLoc.GetString("SimLobby.FailedToStart", false) + " -- " + brokenReason);

                        return;
                    }

                    // IP, port and the client and game GUIDs from the response identify the server
                    // and this client's slot for the direct connection.
                    FSimGameInfo serverInfo = response.Game;

                    FSimGameConnectionHelper.CreateAndConnect(
                        serverInfo.IP,
                        serverInfo.Port,
                        serverInfo.ClientGuid,
                        GetGameServerClient(),
                        serverInfo.GameGuid);

                    ClearWaitDialog();
                }
                else
                {
                    // A failed request shows both the error string and the raw body, then calls
                    // MatchmakeFail so the subclass can reset its state.
                    EndWaitWithMessage(FLoc.GetString("SimLobby.FailedToStart", false) + " -- " + r.ErrorString + " -- " + r.ResponseString);

                    MatchmakeFail();
                }
            });
    }

    /// <summary>
    /// When the load page is up, it either quits the running game if a vis world exists or, with no
    /// vis world, clears every UI page and pushes the blade page; in both cases MatchmakeFail runs.
    /// </summary>
    protected void MatchmakeFailAndClearLoadScreen()
    {
        if (FApp.HUD.PageLoad.OnStage)
        {
            if (FApp.VisWorld != null)
            {
                FApp.QuitGame();
            }
            else
            {
                FApp.HUD.RemoveAllUIPages();
                FApp.HUD.PushPage(FApp.HUD.PageBlade, true, true);
            }
        }

        MatchmakeFail();
    }

    /// <summary>
    /// The same recovery is passed for all three dialog callbacks, so every way of closing the
    /// offline dialog clears the load screen.
    /// </summary>
    protected void ShowNotConnectedDialog()
    {
        FApp.HUD.OpenOkDialog(
            FLoc.Format("GameServer.Offline.Title"),
            FLoc.Format("GameServer.Offline.Body"),
            MatchmakeFailAndClearLoadScreen,
            MatchmakeFailAndClearLoadScreen,
            MatchmakeFailAndClearLoadScreen);
    }

    /// <summary>
    /// Creates a solo lobby through the server game manager. The work is handed to OnNextIdle,
    /// which may run it right away, queue it until the manager is idle, or refuse because something
    /// is already queued.
    /// </summary>
    public void HandleStartGameButtonSpitfireLobby(bool fakePVP = false)
    {
        if (FApp.PlayerMeta == null)
        {
            return;
        }

        // Set before the work is queued, so it is MatchMade even when the lobby is never created.
        mMultiplayerMode = MultiplayerMode.MatchMade;

        FSimDeck fsimDeck = FApp.PlayerMeta.GetCurrentSimDeck();

        string deckName = string.Empty;
        if (fsimDeck != null)
        {
            deckName = fsimDeck.Name;
        }

        // Only a run inside OnNextIdle can set this before it is read below; when the work is
        // queued and runs later, the check below has already passed with false.
        bool connectionErrorCase = false;

        var result = FApp.ServerGameManager.OnNextIdle(delegate ()
        {
            SyncNewFeatureClear();

            GameServerActionResult startResult;

            // Campaign and challenge modes need a level found by DBID, and give InvalidData when
            // it is missing. The three skirmish-style modes create a skirmish lobby. Any other
            // mode is logged and gives InvalidState.
            switch (mGameMode)
            {
                case GameModes.Campaign:
                    FMetaProtoLevel campLevel = FMeta.LevelDefManager.GetCampaignLevel(
                        mCampaignGroupName,
                        mCampaignLevelSetName,
                        mCampaignDifficultyName);

                    FCoreUtil.Log("Starting campaign with parameters: {0}, {1}, {2}",
                        mCampaignGroupName,
                        mCampaignLevelSetName,
                        mCampaignDifficultyName);

                    if (campLevel != null)
                    {
                        startResult = FApp.ServerGameManager.CreateSoloLobby(
                            campLevel.DBID,
                            deckName);

                        // Last-selection data and the new-thing marker change only when lobby
                        // creation reports Success.
                        if (startResult == GameServerActionResult.Success)
                        {
                            FApp.PlayerData.SetLastCampaignData(
                                mCampaignGroupName,
                                mCampaignLevelSetName,
                                mCampaignDifficultyName);

							FApp.MetaManager.CallNewThingsClear( new FNewThing(NewThingCategory.Campaign, campLevel.DBID));
                        }
                    }
                    else
                    {
                        startResult = GameServerActionResult.InvalidData;
                    }

                    break;

                case GameModes.Challenge:
                    FMetaProtoLevel chalLevel = FMeta.LevelDefManager.GetChallengeLevel(
                        mChallengeGroupName,
                        mChallengeLevelSetName,
                        mChallengeDifficultyName);

                    FCoreUtil.Log("Starting challenge with parameters: {0}, {1}, {2}",
                        mChallengeGroupName,
                        mChallengeLevelSetName,
                        mChallengeDifficultyName);

                    if (chalLevel != null)
                    {
                        startResult = FApp.ServerGameManager.CreateSoloLobby(
                            chalLevel.DBID,
                            deckName);

                        if (startResult == GameServerActionResult.Success)
                        {
                            FApp.PlayerData.SetLastChallengeData(
                                mChallengeGroupName,
                                mChallengeLevelSetName,
                                mChallengeDifficultyName);

							FApp.MetaManager.CallNewThingsClear( new FNewThing(NewThingCategory.Challenge, chalLevel.DBID));
                        }
                    }
                    else
                    {
                        startResult = GameServerActionResult.InvalidData;
                    }

                    break;

                case GameModes.SoloSkirmish:
                case GameModes.Practice:
                case GameModes.Multiplayer:
                    {
                        // A fake-PVP start is never treated as practice, even from the solo page.
                        bool isPracticeMode = false;

                        if (!fakePVP)
                        {
                            FPageSolo practiceCheck = this as FPageSolo;

                            if (practiceCheck != null)
                            {
                                isPracticeMode = practiceCheck.IsInPractice;
                            }
                        }

                        string difficulty = GetResolvedDifficulty();

						int factionForPractice = 0;
						if (FApp.HUD.PageSolo != null && FApp.HUD.PageSolo.OnStage)
							factionForPractice = FApp.HUD.PageSolo.PracticeFactionDBID;

                        // mPVPMapName goes to the lobby as stored, without GetResolvedMapName, so
                        // "Random" reaches CreateSoloSkirmishLobby unchanged; only difficulty is
                        // resolved here.
                        FCoreUtil.Log("Starting skirmish with parameters: {0}, {1}", mPVPMapName, difficulty);

                        startResult =
                            FApp.ServerGameManager.CreateSoloSkirmishLobby(
                                mPVPMapName,
                                difficulty,
                                deckName,
                                isPracticeMode,
								factionForPractice);
                    }

                    break;

                default:
                    FCoreUtil.Warning("Don't know how to start a Spitfire lobby for game mode '{0}'", mGameMode.ToString());
                    startResult = GameServerActionResult.InvalidState;
                    break;
            }

            // Only NotConnected is acted on here; other non-success results are logged or warned
            // about above, but produce no dialog in this method.
            if (startResult == GameServerActionResult.NotConnected)
            {
                FCoreUtil.Log("Failed to start the game because we are offline");

                connectionErrorCase = true;
                ClearWaitDialog();
                ShowNotConnectedDialog();

            }
        });

        // Logs how OnNextIdle handled the request; only FailedAlreadyRegistered opens the offline
        // dialog.
        if (!connectionErrorCase)
        {
            switch (result)
            {
                case OnNextIdleResult.Executed:
                    FCoreUtil.Log("Immediately executed starting a solo {0} game", mGameMode.ToString());
                    break;

                case OnNextIdleResult.Queued:
                    FCoreUtil.Log("Queueing up (until idle) starting a solo {0} game due to ServerGameManager state: {1}", mGameMode.ToString(), FApp.ServerGameManager.StateSummary);
                    break;

                case OnNextIdleResult.FailedAlreadyRegistered:
                    FCoreUtil.Warning("Can't attempt to start a solo {0} game due to ServerGameManager state: {1}", mGameMode.ToString(), FApp.ServerGameManager.StateSummary);

                    ShowNotConnectedDialog();

                    break;
            }
        }
    }

    protected void HandleJoinGameButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        // The server list is only shown once the start checks pass, since joining needs the same
        // deck and state.
        CheckOkToStart(
            delegate ()
            {
                HandleJoinGameButtonConfirm();
            });
    }

    /// <summary>
    /// The list's type is set before it is parented into the dialog, so it is created with the
    /// right game type.
    /// </summary>
    protected void HandleJoinGameButtonConfirm()
    {
        mServerList.GameType = mGameType;

        mServerList.SetParent(mDialog);
    }

    /// <summary>
    /// With the game-list route, DoStartGame runs CheckOkToStart again, so the checks run twice.
    /// Otherwise matchmaking starts once the checks pass.
    /// </summary>
    protected void HandleStartGameSpitfireButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        if (FApp.MetaConnection.SupportsHackMetaGameList)
        {
            CheckOkToStart(
                delegate ()
                {
                    DoStartGame(true);
                });
        }
        else
        {
            CheckOkToStart(HandleMatchmakeButton);
        }
    }

    /// <summary>
    /// Each server game manager handler clears the wait dialog and leaves the rest to the
    /// subclass's MatchmakeFail.
    /// </summary>
    protected void OnServerGameManagerLobbyCreateFailedEvent()
    {
        ClearWaitDialog();
        MatchmakeFail();
    }

    protected void OnServerGameManagerGameStartingEvent()
    {
        ClearWaitDialog();

        // Purposely not removing the waiting page. This should be an uneventful shutdown to this mode.
        MatchmakeFail();
    }

    protected void OnServerGameManagerCancelCompleteEvent()
    {
        ClearWaitDialog();
        MatchmakeFail();
    }

    /// <summary>
    /// Matchmaking is used only for Multiplayer: CoOp maps to TangoCoOp and any other type to
    /// TangoVersus. A pending fake-PVP step wins first, and the meta connection must be Connected
    /// before anything is queued.
    /// </summary>
    protected void HandleMatchmakeButton()
    {
        if (FApp.PlayerMeta == null)
        {
            return;
        }

        if (CheckForFakePVP())
        {
            return;
        }

        NetworkProtocols.eGameType gameType;

        switch (mGameMode)
        {
            case GameModes.Multiplayer:
                if (mGameType == GameTypes.CoOp)
                {
                    gameType = NetworkProtocols.eGameType.TangoCoOp;

                }
                else
                {
                    gameType = NetworkProtocols.eGameType.TangoVersus;
                }

                break;

            default:
                FCoreUtil.Warning("HandleMatchmakeButton shouldn't be called when mGameMode='{0}'", mGameMode.ToString());
                return;
        }

        if (FApp.MetaConnection.ConnectionState != MetaConnectionState.Connected)
        {
            FApp.HUD.OpenOkDialog(
                FLoc.Format("GameServer.Offline.Title"),
                FLoc.Format("GameServer.Offline.Body"));

            return;
        }

        bool connectionErrorCase = false;

        var result = FApp.ServerGameManager.OnNextIdle(delegate ()
        {
            // The deck is read when the queued work runs, not when the button was pressed; with no
            // deck it quietly does nothing.
            FSimDeck fsimDeck = FApp.PlayerMeta.GetCurrentSimDeck();

            if (fsimDeck == null)
            {
                return;
            }

            SetStatsGameType(false);

            GameServerActionResult sendResult = FApp.ServerGameManager.SendStartMatchmakingMessage(gameType, fsimDeck.Name);

            // Any non-success result is reported as offline. MatchmakeFail runs at once and again
            // from whichever dialog callback closes it.
            if (sendResult != GameServerActionResult.Success)
            {
                FCoreUtil.Log("Failed to start matchmaking because we are offline");

                MatchmakeFail();

                FApp.HUD.OpenOkDialog(
                    FLoc.Format("GameServer.Offline.Title"),
                    FLoc.Format("GameServer.Offline.Body"),
                    MatchmakeFail,
                    MatchmakeFail,
                    MatchmakeFail);

                connectionErrorCase = true;
            }
        });

        if (!connectionErrorCase)
        {
            switch (result)
            {
                case OnNextIdleResult.Executed:
                    FCoreUtil.Log("Matchmaking join was executed");
                    break;

                case OnNextIdleResult.Queued:
                    FCoreUtil.Log("Matchmaking join was queued due to ServerGameManager state: {0}", FApp.ServerGameManager.StateSummary);
                    break;

                // Something already queued on the manager blocks this join; the dialog's callbacks
                // all run MatchmakeFail.
                case OnNextIdleResult.FailedAlreadyRegistered:
                    FCoreUtil.Warning("Can't attempt to join matchmaking due to ServerGameManager state: " + FApp.ServerGameManager.StateSummary);
                    FApp.HUD.OpenOkDialog(
                        FLoc.Format("GameServer.CannotStartGame.Title"),
                        FLoc.Format("GameServer.CannotStartGame.Body"),
                        MatchmakeFail,
                        MatchmakeFail,
                        MatchmakeFail);
                    break;
            }
        }
    }

    /// <summary>
    /// Picks the first incomplete of three fake-PVP flow steps; e.g. FakePVP1 done and FakePVP2 not
    /// gives "MapFakePVP002". If one is pending, mode, type and map are switched to SoloSkirmish,
    /// PVP and that map, and the start runs through DoStartGameLocal or DoStartGame(true, true) as
    /// CalculatePlayDeckLocal chooses. The previous fields are restored before returning, so only
    /// work done during that call sees the fake values; queued or replayed starts read the restored
    /// ones. It returns true when a fake start was attempted, even if the checks refused it.
    /// </summary>
    protected bool CheckForFakePVP()
    {
        var prevMode = mGameMode;
        mGameMode = GameModes.SoloSkirmish;
        var prevType = mGameType;

        var prevMap = mPVPMapName;

        bool startFake = false;
        bool useFakePVP = true;
        if (FApp.PlayerMeta != null && useFakePVP)
        {
            string fakeMap = string.Empty;
            if (!FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.FakePVP1))
            {
                fakeMap = "MapFakePVP001";
            }
            else if (!FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.FakePVP2))
            {
                fakeMap = "MapFakePVP002";
            }
            else if (!FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.FakePVP3))
            {
                fakeMap = "MapFakePVP003";
            }

            if (!string.IsNullOrEmpty(fakeMap))
            {
                startFake = true;
                mGameMode = GameModes.SoloSkirmish;
                mGameType = GameTypes.PVP;
                mPVPMapName = fakeMap;
            }
        }

        if (startFake)
        {
            bool isLocal = CalculatePlayDeckLocal();
            if (isLocal)
                DoStartGameLocal();
            else
                DoStartGame(true, true);
        }

        mGameMode = prevMode;
        mGameType = prevType;
        mPVPMapName = prevMap;
        return startFake;
    }

    /// <summary>
    /// Empty hook run on every start failure and on each server game manager event handled here;
    /// subclasses reset their waiting UI in it.
    /// </summary>
    protected virtual void MatchmakeFail()
    {
    }

    /// <summary>
    /// Returns null with no player meta; otherwise the client is built from the current deck, which
    /// may itself be null.
    /// </summary>
    public static GameServerClient GetGameServerClient()
    {
        if (FApp.PlayerMeta == null)
        {
            return null;
        }

        return FApp.GetGameServerClient(FApp.PlayerMeta.GetCurrentSimDeck());
    }

    /// <summary>
    /// Manual-server start with resolved map and difficulty, behind the same start checks.
    /// </summary>
    protected void HandleStartGameManualServerButton(FUIButton button, FTouch touch)
    {
        CheckOkToStart(delegate ()
        {
            FApp.StartManualServerSimGame(
                GetResolvedMapName(),
                GetResolvedDifficulty(),
                GetGameServerClient());
        });
    }

    /// <summary>
    /// For PVP and CoOp, returns the localized "Random" name, the level's visible name, or "DBG: "
    /// plus the stored name when no level matches. Any other type gives an empty string.
    /// </summary>
    protected string GetSkirmishMapVisibleName()
    {
        if (mGameType == GameTypes.PVP || mGameType == GameTypes.CoOp)
        {
            string choice = mPVPMapName;

            if (mGameType == GameTypes.CoOp)
            {
                choice = mCoOpMapName;
            }

            if (choice == cRandomMap)
            {
                return FLoc.GetString("Map.Random.VisibleName", false);
            }

            FGameVariableMap level = FMeta.GameVariables.GetLevel(mGameType, choice);

            if (level == null)
            {
                return "DBG: " + choice;
            }

            return FLocUtil.VisibleName(level);
        }

        return string.Empty;
    }

    /// <summary>
    /// Campaign and challenge levels come from LevelDefManager; the challenge lookup uses only the
    /// level set and difficulty. A "Random" PVP or CoOp choice is resolved anew on every call, so
    /// two calls may return different maps. A level that is not found, or any other type, gives an
    /// empty string.
    /// </summary>
    protected string GetResolvedMapName()
    {
        switch (mGameType)
        {
            case GameTypes.Campaign:
                FMetaProtoLevel campLevel = FMeta.LevelDefManager.GetCampaignLevel(
                    mCampaignGroupName,
                    mCampaignLevelSetName,
                    mCampaignDifficultyName);

                if (campLevel != null)
                {
                    return campLevel.MapName;
                }

                break;

            case GameTypes.Challenge:
                FMetaProtoLevel chalLevel = FMeta.LevelDefManager.GetChallengeLevel(
                    mChallengeLevelSetName,
                    mChallengeDifficultyName);

                if (chalLevel != null)
                {
                    return chalLevel.MapName;
                }

                break;

            case GameTypes.PVP:
                if (mPVPMapName == cRandomMap)
                {
                    return FMeta.GameVariables.RandomPVPLevel();
                }

                return mPVPMapName;

            case GameTypes.CoOp:
                if (mCoOpMapName == cRandomMap)
                {
                    return FMeta.GameVariables.RandomCoOpLevel();
                }

                return mCoOpMapName;
        }

        return string.Empty;
    }

    /// <summary>
    /// Campaign and challenge return their stored names. Multiplayer PVP follows ranked score: 499
    /// gives Easy, 500 through 1300 give Normal, and 1301 gives Hard. Practice uses the solo page's
    /// choice while that page is on stage. Otherwise a "Normal" PVP or CoOp pick is lowered to Easy
    /// below player level 4. Any other type gives "Normal".
    /// </summary>
    protected string GetResolvedDifficulty()
    {
        switch (mGameType)
        {
            case GameTypes.Campaign:
                return mCampaignDifficultyName;

            case GameTypes.Challenge:
                return mChallengeDifficultyName;

            case GameTypes.PVP:
                if (mGameMode == GameModes.Multiplayer && FApp.PlayerMeta != null)
                {
                    if (FApp.PlayerMeta.RankedScore < 500)
                    {
                        return "Easy";
                    }
                    else if (FApp.PlayerMeta.RankedScore > 1300)
                    {
                        return "Hard";
                    }
                    return "Normal";
                }
                else if (mGameMode == GameModes.Practice && FApp.HUD.PageSolo.OnStage)
                {
                    return FApp.HUD.PageSolo.PracticeDifficulty;
                }
                else if (mPVPDifficulty == "Normal" && FApp.PlayerMeta != null && FApp.PlayerMeta.PlayerLevel < 4)
                {
                    return "Easy";
                }

                return mPVPDifficulty;

            case GameTypes.CoOp:
                if (mCoOpDifficulty == "Normal" && FApp.PlayerMeta != null && FApp.PlayerMeta.PlayerLevel < 4)
                {
                    return "Easy";
                }

                return mCoOpDifficulty;
        }

        return "Normal";
    }


    protected void HandleButtonMap(FUIButton button, FTouch touch)
    {
        OpenMapPicker();
    }

    /// <summary>
    /// Opens a string picker only for PVP and CoOp. It adds one choice per configured level of the
    /// current type, keyed by MapName with minimap and details, and no separate "Random" entry. The
    /// current choice is set before the list is cleared and refilled, and a pick comes back through
    /// HandleLevelSelectSkirmish.
    /// </summary>
    protected void OpenMapPicker()
    {
        if (mGameType != GameTypes.PVP && mGameType != GameTypes.CoOp)
        {
            return;
        }

        FApp.SoundManager.PlaySoundSet("UIButton");

        FPageStringPicker picker = FApp.HUD.StartStringPicker();

        picker.AddChoiceChangedEvent(HandleLevelSelectSkirmish);
        picker.SetTitle(FLoc.GetString("LevelPicker.TitlePregame", true));

        if (mGameType == GameTypes.PVP)
        {
            picker.CurrentChoice = mPVPMapName;
        }
        else
        {
            picker.CurrentChoice = mCoOpMapName;
        }

        picker.ClearChoices();

        if (mGameType == GameTypes.CoOp)
        {
            for (int i = 0; i < FMeta.GameVariables.CoOpLevels.Count; i++)
            {
                picker.AddChoice(
                    FMeta.GameVariables.CoOpLevels[i].MapName,
                    FLocUtil.VisibleName(FMeta.GameVariables.CoOpLevels[i]),
                    FLocUtil.Details(FMeta.GameVariables.CoOpLevels[i]),
                    FMeta.GameVariables.CoOpLevels[i].MinimapName,
                    true);
            }
        }
        else
        {
            for (int i = 0; i < FMeta.GameVariables.PVPLevels.Count; i++)
            {
                picker.AddChoice(
                    FMeta.GameVariables.PVPLevels[i].MapName,
                    FLocUtil.VisibleName(FMeta.GameVariables.PVPLevels[i]),
                    FLocUtil.Details(FMeta.GameVariables.PVPLevels[i]),
                    FMeta.GameVariables.PVPLevels[i].MinimapName,
                    true);
            }
        }

        FApp.HUD.FinishStringPicker(picker);
    }

    /// <summary>
    /// An empty or null pick is ignored. A non-empty pick updates the PVP or CoOp map by current
    /// type and re-runs the layout, even when the type is neither.
    /// </summary>
    public void HandleLevelSelectSkirmish(string name)
    {
        if (!string.IsNullOrEmpty(name))
        {
            if (mGameType == GameTypes.PVP)
            {
                mPVPMapName = name;
            }
            else if (mGameType == GameTypes.CoOp)
            {
                mCoOpMapName = name;
            }

            LayoutContent();
        }
    }

    public bool IsTextEntryOn()
    {
        return false;
    }

    /// <summary>
    /// Shows the pressed power card as a popup at the touch position.
    /// </summary>
    protected void HandlePowerPressed(FSimProtoCard power, Vector2 pos)
    {
        ShowPopupCard(power, null, pos);
    }

    public bool CalculatePlayDeckLocal()
    {
        return false;
    }
}
