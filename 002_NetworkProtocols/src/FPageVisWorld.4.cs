using UnityEngine;
using UnityEngine.UI;
using System;
using System.Text;
using TangoSim;

public partial class FPageVisWorld : FUIPage
{
    /// <summary>
    /// The versus intro is skipped for skipped-intro worlds, recorded games, loaded saves and any
    /// state other than Battle; with no world at all it defaults to showing.
    /// </summary>
    public bool GetShowVSScreen()
    {
        if (FApp.VisWorld != null &&
            FApp.VisWorld.SimWorld != null)
        {
            if (FApp.VisWorld.SimWorld.SkipIntroVS)
            {
                return false;
            }

            if (FApp.VisWorld.SimWorld.IsPlayingRecordGame)
            {
                return false;
            }

            if (FApp.VisWorld.SimWorld.WasLoadedFromFile)
            {
                return false;
            }

            if (FApp.VisWorld.SimWorld.State != FSimWorld.States.Battle)
            {
                return false;
            }
        }
 
        return true;
    }

    public void StartVSScreen()
    {
        if (FApp.VisWorld == null)
        {
            return;
        }

        // With no intro, gameplay begins at once here; with an intro, these steps are left to
        // whatever runs after the intro page.
        bool showVSScreen = GetShowVSScreen();
        if (showVSScreen)
        {
            bool usePregameTimer = FApp.VisWorld.SimWorld.ShouldUsePregameTimer();
            FApp.HUD.PageVSIntro.ShowIntro(FApp.VisWorld.SimWorld.MapName, usePregameTimer);
            FApp.HUD.PushPage(FApp.HUD.PageVSIntro);

            mTable.Unparent();
            mMenuNode.Unparent();
            mCardHistoryButton.Enable(false);
            mVisCardHistory.Unparent();
            mHintButton.Unparent();

            FApp.SoundManager.PlaySoundSet("UI.VersusScreen.Intro");

            // Fade out to the real game
            mDimmer.SetParent(this);
            mDimmer.MoveToBottom();
            float a = 0.0f;
            mDimmer.Alpha = a;
            var tweenAction = new FEntityActionTweenPropertyToFloat(0.2f, "Alpha", a, 0.5f, GoEaseType.Linear);
            mDimmer.AddAction(tweenAction);
        }
        else
        {
            if (FApp.VisWorld.GameConnection != null)
            {
                FApp.VisWorld.GameConnection.SendBeginGameplayCommand();
            }

            // Only a local world that was not loaded from a save starts the next turn itself,
            // since a loaded save already holds its turn state.
            if (FApp.VisWorld.SimWorld.IsLocal &&
                !FApp.VisWorld.SimWorld.WasLoadedFromFile)
            {
                FApp.VisWorld.SimWorld.StartNextPlayerTurn();
            }
        }
    }

    /// <summary>
    /// The control player's ready flag goes on the table; the other players are matched against the
    /// two status panels by id.
    /// </summary>
    public void SetPlayerReady(int playerID, bool ready)
    {
        if (FApp.VisWorld != null &&
            FApp.VisWorld.ControlPlayerID == playerID)
        {
            mTable.PlayerReady = ready;
        }
        else if (mLeftPlayerStatusPanel.PlayerID == playerID)
        {
            mLeftPlayerStatusPanel.PlayerReady = ready;
        }
        else if (mRightPlayerStatusPanel.PlayerID == playerID)
        {
            mRightPlayerStatusPanel.PlayerReady = ready;
        }
    }

    public void ShowPlayerStatus()
    {
        if (FApp.VisWorld != null &&
            !FApp.VisWorld.ShowTable)
        {
            mTable.Unparent();
        }
        else
        {
            if (FApp.VisWorld != null &&
                FApp.VisWorld.ControlVisPlayer != null)
            {
                mTable.SetPlayer(FApp.VisWorld.ControlVisPlayer);
                // The table layout is flipped only when the control player is going left and the
                // player has turned on FlipTable.
                mTable.Layout(this.GetControlPlayerGoingRight() || !FApp.PlayerData.FlipTable);
            }

            mTable.SetParent(mUIContainer);
            if (!GetControlPlayerGoingRight() &&
                FApp.PlayerData.FlipTable)
            {
                mHistory.DockInside(mUIContainer, InnerDock.Right, mHistory.Size, 0.0f, mTable.Size.y + 64.0f);

                if (FApp.VisWorld.SimWorld != null &&
                    FApp.VisWorld.SimWorld.IsPregame)
                {
                    mTable.DockInside(mUIContainer, InnerDock.Right, mTable.Size, 15.0f, -3.0f);
                }
                else
                {
                    mTable.DockOutside(mTurnButton, OuterDock.Left, mTable.Size, 21.0f, 2.0f);
                }

                mSelfPlayerHand.DockOutside(mTable, OuterDock.Left, mSelfPlayerHand.Size);
            }
            else
            {
                mHistory.DockInside(mUIContainer, InnerDock.Left, mHistory.Size, FApp.GetIPhoneXCornerOffset(), mTable.Size.y + 64.0f);
                mTable.DockOutside(mMenuNode, OuterDock.Right, mTable.Size, -17.0f, -3.0f);
                mSelfPlayerHand.DockOutside(mTable, OuterDock.Right, mSelfPlayerHand.Size);
            }

            mTable.MoveToBottom();
            mWorldCollider.MoveToBottom();
        }

        mHintButton.Unparent();

        // A panel with player id -1 has no player and stays off stage.
        if (mLeftPlayerStatusPanel.PlayerID != -1)
        {
            mLeftPlayerStatusPanel.SetParent(mUIContainer);
        }
        if (mRightPlayerStatusPanel.PlayerID != -1)
        {
            mRightPlayerStatusPanel.SetParent(mUIContainer);
        }

        if (!InFTUELevel)
        {
            SetCardHistoryOn(false);
            mWorldCollider.MoveToBottom();
        }

        mMenuNode.SetParent(mUIContainer);
        mCardHistoryButton.Enable(true, false);

        SyncTurnButton2();

        if (GetControlPlayerGoingRight())
        {
            mObjectivePanel.DockInside(mUIContainer, InnerDock.TopLeft, mObjectivePanel.BackgroundSize, -8.0f + FApp.GetIPhoneXCornerOffset(), 9.0f);
        }
        else
        {
            mObjectivePanel.DockInside(mUIContainer, InnerDock.TopRight, mObjectivePanel.BackgroundSize, 8.0f - FApp.GetIPhoneXCornerOffset(), 9.0f);
        }

        if (!mObjectivePanel.OnStage &&
            !string.IsNullOrEmpty(mObjectivePanel.Text))
        {
            mObjectivePanel.SetParent(mUIContainer);
        }

        // The dimmer is still parented only if the intro ran, so this fade-out runs only after the
        // versus screen.
        if (mDimmer.HasParent)
        {
            var tweenActions = new FEntityActionSequence(
                new FEntityActionTweenPropertyToFloat(0.2f, "Alpha", 0.5f, 0.0f, GoEaseType.Linear),
                new FEntityActionCallMethod(mDimmer.Unparent));
            mDimmer.AddAction(tweenActions);
        }

        TryUpdateDeckCount();
    }

    public void Clean3DAssets()
    {
        if (mSelfPlayerHand != null)
        {
            mSelfPlayerHand.Clear();
        }

        if (mEnemyPlayerHand != null)
        {
            mEnemyPlayerHand.Clear();
        }
    }

    public void FinishGame()
    {
        ClearSelection();
        CancelSummonMode(0.0f);

        FApp.HUD.RemovePagesOver(this);

        if (mSelfPlayerHand != null)
        {
            mSelfPlayerHand.Clear();
        }
        if (mEnemyPlayerHand != null)
        {
            mEnemyPlayerHand.Clear();
        }

        SyncTurnButton2();
    }

    public void FlyoffFX(string effectName, Vector2 startScreenPosition, Vector2 endScreenPosition, string endEffectName, float durationPerDistance, bool syncResources)
    {
        startScreenPosition = GlobalToLocal(startScreenPosition);
        endScreenPosition = GlobalToLocal(endScreenPosition);

        // Flight time scales with distance: a 300 unit path at 0.002 per unit takes 0.6 seconds.
        Vector2 diff = endScreenPosition - startScreenPosition;
        float duration = diff.magnitude;
        duration = duration * durationPerDistance;

        FImpactEffect ie = FImpactEffectManager.GetImpactEffect(effectName);
        if (ie == null)
        {
            return;
        }

        // The effect node lives 0.2 seconds longer than the flight, so it is not destroyed before
        // the tween ends.
        FNode fx = ie.SpawnNode(null, duration + 0.2f);
        if (fx == null)
        {
            return;
        }

        fx.SetParent(this);
        fx.Position = startScreenPosition;

        GoTweenFlow tweenFlow = new GoTweenFlow();
        // With no end effect the node simply unparents on arrival; otherwise the completion
        // handler spawns the end effect at the destination.
        if (!FCoreUtil.Valid(endEffectName))
        {
            GoTween tween = new GoTween(fx, duration, new GoTweenConfig().vector2Prop("Position", endScreenPosition).onComplete(fx.Unparent));
            tweenFlow.insert(0, tween);
            tweenFlow.play();
        }
        else
        {
            GoTween tween = new GoTween(fx, duration, 
                new GoTweenConfig().vector2Prop("Position", endScreenPosition)
                .onComplete((AbstractGoTween completedTween) => FlyoffFXComplete(completedTween, fx, endScreenPosition, endEffectName, syncResources)));
            tweenFlow.insert(0, tween);
            tweenFlow.play();
        }
    }

    public void FlyoffFXComplete(AbstractGoTween tween, FNode fx, Vector2 endScreenPosition, string endEffectName, bool syncResources)
    {
        // Clear out the old effect
        fx.Unparent();

        if (FCoreUtil.Valid(endEffectName))
        {
            FImpactEffect ie = FImpactEffectManager.GetImpactEffect(endEffectName);
            if (ie != null)
            {
                // A lifetime of -1 is passed for the end effect, unlike the flight node's finite
                // lifetime.
                FNode endfx = ie.SpawnNode(null, -1.0f);
                if (endfx != null)
                {
                    endfx.SetParent(this);
                    endfx.Position = endScreenPosition;
                }
            }
        }    
    }

    protected void OnCompleteFadeOut(AbstractGoTween tween)
    {
        if (mParent != null)
        {
            mParent.RemoveChild(this);
        }
    }
    
    public void SetControlPlayer(FVisPlayer newPlayer, FVisPlayer oldPlayer)
    {
        if (newPlayer == null)
        {
            return;
        }

        CreatePlayerStatusPanels();

        mTurnButton.SetControlPlayer(newPlayer, oldPlayer);
        mTurnTimer.SetControlPlayer(newPlayer, oldPlayer);

        if (mSelfPlayerHand != null &&
            mSelfPlayerHand.OnStage)
        {
            // Both hands refill for the new control player only if they are already on stage; the
            // enemy hand takes the new control player's enemy.
            mSelfPlayerHand.Fill(FApp.VisWorld.ControlPlayerID, true);
        }

        if (mEnemyPlayerHand != null &&
            mEnemyPlayerHand.OnStage)
        {
            mEnemyPlayerHand.Fill(FApp.VisWorld.SimWorld.GetEnemyPlayerID(FApp.VisWorld.ControlPlayer), true);
        }
    }

    /// <summary>
    /// A flush refills the matching hand from scratch; otherwise it is only synced; a player who
    /// matches neither hand changes nothing.
    /// </summary>
    public void UpdateHand(int playerID, bool flush)
    {
        if (FApp.VisWorld == null)
        {
            return;
        }

        if (mSelfPlayerHand != null &&
            mSelfPlayerHand.OnStage &&
            mSelfPlayerHand.PlayerID == playerID)
        {
            if (flush)
            {
                mSelfPlayerHand.Fill(playerID, true);
            }
            else
            {
                mSelfPlayerHand.Sync(false);
            }
        }
        else if (mEnemyPlayerHand != null &&
                 mEnemyPlayerHand.OnStage &&
                 mEnemyPlayerHand.PlayerID == playerID)
        {
            if (flush)
            {
                mEnemyPlayerHand.Fill(playerID, true);
            }
            else
            {
                mEnemyPlayerHand.Sync(false);
            }
        }
    }

    protected void SelectUnit(FVisUnit visUnit)
    {
        if (visUnit == null)
        {
            return;
        }

        if (FApp.VisWorld != null)
        {
            // Potential actions are made for any selected unit, but are marked playable only for
            // the control player's own unit on its own turn.
            bool controlPlayersUnit = visUnit.IsControlPlayersUnit() && FApp.VisWorld.IsControlPlayersTurn();

            FApp.VisWorld.CreatePotentialActions(visUnit, FRandom.Generic, controlPlayersUnit);
            TurnOnRangeFence(visUnit, visUnit.GetTilePosition());
        }
    }

    protected void ClearSelection()
    {
        if (FApp.VisWorld != null)
        {
            FApp.VisWorld.RemovePotentialActions(0.2f);
        }
        TurnOffRangeFence();
        TurnOffDragNodes();
    }

    public void SelectionChanged()
    {
        if (FApp.VisWorld == null)
        {
            return;
        }

        if (FApp.VisWorld.SelectedUnits.Count > 0)
        {
            TurnOffNotifyText();

            // Only the first selected unit is shown; the old selection is cleared before it is
            // selected again.
            FVisUnit visUnit = FApp.VisWorld.SelectedUnits[0];
            ClearSelection();
            if (visUnit != null)
            {
                SelectUnit(visUnit);
            }
        }
        else
        {
            ClearSelection();
        }
    }

    protected void HandleSummon(FPoint2 tile)
    {
        if (FApp.VisWorld == null || FApp.VisWorld.ControlPlayer == null || FApp.VisWorld.ControlPlayer.Piles == null)
        {
            return;
        }

        if (FApp.VisWorld.SimWorld == null)
        {
            return;
        }

        if (mSummonCardID < 0 || mSummonParms == null)
        {
            return;
        }

        // Only the player whose turn it is may play, so a click out of turn is ignored and summon
        // mode is kept.
        if (FApp.VisWorld.ControlPlayer != FApp.VisWorld.TurnPlayer)
        {
            return;
        }

        // When the command queue is full the play is dropped without an error message, and summon
        // mode is left.
        if (IsAtCommandQueueLimit())
        {
            CancelSummonMode(0.0f);
            return;
        }

        // The card must still be in the control player's piles; if it has left them since summon
        // mode began, the play is treated as an internal error.
        FSimCard simCard = FApp.VisWorld.ControlPlayer.Piles.GetCardByID(mSummonCardID);
        if (simCard == null)
        {
            CancelSummonMode(0.0f);

            ShowError(FLoc.GetString("CommandFail.InternalError"));
            return;
        }


        // Only autohint cards are allowed to be played and the hint card is required to be played
        FVisPlayer controlPlayer = FApp.VisWorld.GetVisPlayer(FApp.VisWorld.ControlPlayerID);
        if (controlPlayer != null && !String.IsNullOrEmpty(controlPlayer.AutoHintCardName))
        {
            if (simCard.ProtoCardName != controlPlayer.AutoHintCardName)
            {
                CancelSummonMode(0.0f);
                ShowError(FLoc.Format("CommandFail.MustPlayAutoHintCard", FLoc.GetString("ProtoCard.VisibleName." + controlPlayer.AutoHintCardName)));
                return;
            }
        }

        // Snapshot of the target count before this tile is applied; if it is unchanged after the
        // cast-mode branches below, the tile added nothing and the play is rejected as having no
        // valid targets.
        int numberTargetsBeforeTarget = mSummonParms.Targets.Count;

        FSimTargetReq targetReq = simCard.ProtoCard.GetTargetReq(numberTargetsBeforeTarget);
        CanPlayCardResults result = CanPlayCardResults.Ok;
        if (targetReq != null)
        {
            if (targetReq.CastMode == FSimSpell.CastModes.Multi_UnitsOnTiles)
            {
                FSimUnit simUnit = FApp.VisWorld.SimWorld.GetUnitOnTile(tile);
                if (simUnit != null)
                {
                    // A unit already in the target list is ignored silently, so repeated clicks on
                    // the same unit do not add duplicates or cancel summon mode.
                    if (mSummonParms.Targets.Contains(simUnit.SimID))
                    {
                        return;
                    }
                    else
                    {
                        mSummonParms.AddTarget(simUnit.SimID, FApp.VisWorld.SimWorld);
                    }
                }
            }
            else if (targetReq.CastMode == FSimSpell.CastModes.Summon || targetReq.CastMode == FSimSpell.CastModes.Multi_Summon)
            {
                FSimUnit summonUnit = FApp.VisWorld.SimWorld.GetUnitOnTile(tile, false);
                if (summonUnit != null)
                {
                    // A unit already chosen as a target blocks reusing its tile as a summon
                    // target, so one tile cannot both hold a targeted unit and receive a summon.
                    if (mSummonParms.Targets.Contains(summonUnit.SimID))
                    {
                        return;
                    }
                }

                // Tiles are stored as ids of type Tile built from the converted grid point, so the
                // duplicate check below compares ids, not positions.
                FSimID simID = new FSimID(FSimID.IDTypes.Tile, FApp.VisWorld.SimWorld.ConvertFPoint2ToID(tile));
                if (mSummonParms.Targets.Contains(simID))
                {
                    return;
                }

                mSummonParms.AddTarget(simID, FApp.VisWorld.SimWorld);
            }
            else if (targetReq.CastMode == FSimSpell.CastModes.Board || targetReq.CastMode == FSimSpell.CastModes.Row)
            {
                FSimID simID = new FSimID(FSimID.IDTypes.Tile, FApp.VisWorld.SimWorld.ConvertFPoint2ToID(tile));
                if (mSummonParms.Targets.Contains(simID))
                {
                    return;
                }

                mSummonParms.AddTarget(simID, FApp.VisWorld.SimWorld);
            }
            else if (targetReq.CastMode == FSimSpell.CastModes.RowWithAuraUnit)
            {
                // Row-with-aura targets are accepted only on a row holding a hero; any other row
                // leaves the count unchanged and falls into the no-targets error below.
                if (FApp.VisWorld.SimWorld.AnyHeroesOnRow(tile))
                {
                    FSimID simID = new FSimID(FSimID.IDTypes.Tile, FApp.VisWorld.SimWorld.ConvertFPoint2ToID(tile));
                    if (mSummonParms.Targets.Contains(simID))
                    {
                        return;
                    }

                    mSummonParms.AddTarget(simID, FApp.VisWorld.SimWorld);
                }
            }

            // If targets were not added and we are still hovering a tile, cancel the command
            if (mSummonParms.Targets.Count == numberTargetsBeforeTarget)
            {
                ShowSummonCardError(simCard, CanPlayCardResults.Fail_NoValidTargets, mSummonParms);
                CancelSummonMode(0.0f);
                return;
            }

            // Some cast modes MUST have more than one target, usually the second is the destination for the first.
            if (simCard.ProtoCard.GetNumberTargetReqs() > mSummonParms.Targets.Count)
            {
                result = FApp.VisWorld.ControlPlayer.CanPlayCard(FRandom.Generic, simCard, mSummonParms, mSummonParms.Targets.Count);
                targetReq = simCard.ProtoCard.GetTargetReq(mSummonParms.Targets.Count);
                if (result != CanPlayCardResults.Ok ||
                    targetReq == null)
                {
                    ShowSummonCardError(simCard, result, mSummonParms);
                    CancelSummonMode(0.0f);
                    return;
                }
                else
                {
                    bool waitForMoreTargets = true;
                    // An optional requirement with no valid targets gets a placeholder target, so
                    // the card can still be played without waiting for a click that could never
                    // land.
                    if (targetReq.OptionalIfNoTargets && !FApp.VisWorld.ControlPlayer.HasAnyTargetsForTargetReq(FRandom.Generic, simCard, FApp.VisWorld.SimWorld, mSummonParms, targetReq))
                    {
                        // This targetReq is optional and there are no valid targets for it, so automatically add a placeholder target.
                        mSummonParms.AddTarget(FSimID.OptionalTargetPlaceholder, FApp.VisWorld.SimWorld);

                        // if we have used up all of the targetReqs on the card just break out and let the card get played, don't keep waiting for another target.
                        if (simCard.ProtoCard.GetNumberTargetReqs() <= mSummonParms.Targets.Count)
                        {
                            waitForMoreTargets = false;
                        }
                    }

                    if (waitForMoreTargets)
                    {
                        FApp.SoundManager.PlaySoundSet("UISuccess");

                        // Returns with summon mode still active and the gathered targets kept, so
                        // the next click adds to the same list.
                        EnterSummonModeAgain();
                        return;
                    }
                }
            }
        }

        // A final check on the full target list runs even for cards with no target requirement,
        // since targetReq being null skips all the checks above.
        result = FApp.VisWorld.ControlPlayer.CanPlayCard(FRandom.Generic, simCard, mSummonParms);
        if (result != CanPlayCardResults.Ok)
        {
            ShowSummonCardError(simCard, result, mSummonParms);
            CancelSummonMode(0.0f);
            return;
        }

        // A connection with no session cannot send the command, so the card is refused here rather
        // than sent and lost.
        if (FApp.VisWorld.GameConnection != null &&
            FApp.VisWorld.GameConnection.HasSession == false)
        {
            ShowSummonCardError(simCard, CanPlayCardResults.NotLoggedIn, mSummonParms);
            CancelSummonMode(0.0f);
            return;
        }

        FSimCommandPlayCard simCommand = new FSimCommandPlayCard(mSummonCardID, mSummonParms);

        if (FApp.MetaManager != null &&  FApp.VisWorld != null && FApp.VisWorld.SimWorld != null)
        {
            FSimProtoCard protoCard = FSimProtoCardManager.GetProtoCard(mSummonCardID);
            if (protoCard != null)
            {
                AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientBattleEventPlayCard(FApp.MetaManager, FApp.VisWorld.SimWorld.GameGuid, FApp.VisWorld.ControlPlayerID, mSummonCardID, protoCard.DBID, mSummonParms);
            }
        }
        
        FApp.VisWorld.SendSimCommand(simCommand);

        FApp.SoundManager.PlaySoundSet("UISuccess");

        // The card leaves the local hand as soon as the command is sent, before the simulation
        // confirms the play.
        if (mSelfPlayerHand != null)
        {
            mSelfPlayerHand.RemoveCard(mSummonCardID);
        }

        // A 1.2 second delay gives the played card time to animate out before summon mode is torn
        // down; error paths cancel at once with 0.
        CancelSummonMode(1.2f);
    }

    public void CheckForPlayAtMouse(bool leftMouseUp, bool cancelAfterSummon)
    {
        if (FApp.VisWorld == null || FApp.VisWorld.SimWorld == null)
        {
            return;
        }

        if (!InSummonMode)
        {
            CancelCardBeingDragged();
            return;
        }

        Vector3 worldPos = Vector3.zero;
        FApp.VisWorld.ConvertScreenPosToTerrainPos(FUtil.mousePosition, out worldPos);
        Vector3 tileCenterPos = FApp.VisWorld.GetTileCenterPoint(worldPos);
        FPoint2 tile = FApp.VisWorld.GetTileFromWorldPosition(tileCenterPos);

        bool mouseOverHand = mSelfPlayerHand.IsMouseOver();

        if (leftMouseUp)
        {
            if (!mouseOverHand && tile != FPoint2.invalid)
            {
                HandleSummon(tile);
            }
            else if (cancelAfterSummon)
            {
                
                // Releasing over the hand or off the board cancels summon mode; the 1.2 second
                // delay matches the one after a play when the hand is still destroying the card.
                if (mSelfPlayerHand.mDelayDestroyCard == true)
                {
                    CancelSummonMode(1.2f);    
                }
                else
                {
                    CancelSummonMode(0.0f);    
                }
            }
        }
        else if (mouseOverHand)
        {
            TurnOffSummonFX();
        }
        else
        {

            FSimSpell.CastModes castMode = FSimSpell.CastModes.None;
            int range = 0;

            if (mSummonCardID >= 0)
            {
                FSimCard card = FApp.VisWorld.ControlPlayer.Piles.GetCardByID(mSummonCardID, false);
                if (card != null)
                {
                    bool summonCast = true;
                    if (mSummonParms != null)
                    {
                        // Used when playing a summon card that has sub casts inside
                        castMode = card.ProtoCard.GetCastMode(mSummonParms.Targets.Count, out range);
                        // Board cast modes skip the summon placement preview even when the card
                        // summons a unit.
                        if (castMode == FSimSpell.CastModes.Board)
                        {
                            summonCast = false;
                        }
                    }

                    if (FCoreUtil.Valid(card.ProtoCard.GetSummonProtoUnit()) &&
                        summonCast)
                    {
                        FSimPlayer.CanSummonUnitResults summonResult = FSimPlayer.CanSummonUnitResults.Ok;
                        if (InSummonMode)
                        {
                            bool cardOnPile = true;
                            // A card with a pop count of zero or less is passed as not on the pile
                            // to the summon check.
                            if (card.PopCount <= 0)
                            {
                                cardOnPile = false;
                            }
                            int range2;
                            summonResult = FApp.VisWorld.ControlPlayer.CanSummonUnit(card.ProtoCard.GetSummonProtoUnit(), tile, card.ProtoCard.GetCastMode(0, out range2), cardOnPile);
                        }

                        if (tile == FPoint2.invalid)
                        {
                            TurnOffSummonFX();
                        }
                        else if (summonResult == FSimPlayer.CanSummonUnitResults.QueueFull)
                        {
                            TurnOnSummonFX(true, worldPos);
                        }
                        else
                        {
                            TurnOnSummonFX(false, worldPos);
                        }
                    }

                }
            }

            bool regenHighlightedTiles = false;
            // The potential action taken on the previous tile is undone once the cursor moves to a
            // new tile, so at most one previewed action is active at a time.
            if (mDragUnitTiles.Count > 0 && mDragUnitTiles[mDragUnitTiles.Count - 1] != tile)
            {
                FApp.VisWorld.TakePotentialAction(mDragUnitTiles[0], false);
                mDragUnitTiles.Clear();
                regenHighlightedTiles = true;
            }

            // If cursor is over a potentialAction
            FPotentialAction dragPA = FApp.VisWorld.GetPotentialAction(tile);

            if (dragPA != null)
            {
                FApp.VisWorld.TakePotentialAction(tile, true);
                mDragUnitTiles.Add(tile);

                regenHighlightedTiles = true;
            }

            if (regenHighlightedTiles)
            {
                TurnOffDragNodes();

                TurnOnDragNodes();
            }

            if (FVisCard.CurrentWorldCard != null)
            {
                // The card preview shrinks and moves aside only when this tile would accept the
                // card; the same three conditions are used below for the 3D card and the tile
                // highlight.
                if ((dragPA != null) || 
                    ((castMode == FSimSpell.CastModes.Board ||
                      castMode == FSimSpell.CastModes.Row) && 
                      tile != FPoint2.invalid) ||
                    ((castMode == FSimSpell.CastModes.RowWithAuraUnit) && tile != FPoint2.invalid && FApp.VisWorld.SimWorld.AnyHeroesOnRow(tile)))
                {
                    FVisCard.CurrentWorldCard.ScaleGoal = 0.5f;
                    FVisCard.CurrentWorldCard.GoalExtraOffest = new Vector2(-240.0f, 30.0f);
                }
                else
                {
                    FVisCard.CurrentWorldCard.ScaleGoal = 1.25f;
                    FVisCard.CurrentWorldCard.GoalExtraOffest = new Vector2(0.0f, 0.0f);
                }
            }

            if (FVisCard3D.CurrentWorldCard != null)
            {
                if ((dragPA != null) ||
                    ((castMode == FSimSpell.CastModes.Board ||
                      castMode == FSimSpell.CastModes.Row) && 
                      tile != FPoint2.invalid) ||
                    ((castMode == FSimSpell.CastModes.RowWithAuraUnit) && tile != FPoint2.invalid && FApp.VisWorld.SimWorld.AnyHeroesOnRow(tile)))
                {
                    FVisCard3D.CurrentWorldCard.UseTileGoal = true;
                    FVisCard3D.CurrentWorldCard.TileGoal = tileCenterPos;
                    FVisCard3D.CurrentWorldCard.ScaleGoal = 1.0f;
                    FVisCard3D.CurrentWorldCard.GoalExtraOffest = new Vector2(-100.0f, 300.0f);

                    FVisCard3D.CurrentWorldCard.SetCanPlayIndictor(true);
                }
                else
                {
                    FVisCard3D.CurrentWorldCard.UseTileGoal = false;
                    FVisCard3D.CurrentWorldCard.ScaleGoal = 1.5f;
                    FVisCard3D.CurrentWorldCard.GoalExtraOffest = new Vector2(-100.0f, 350.0f);

                    if (!FApp.OnMobile())
                    {
                        FVisCard3D.CurrentWorldCard.ScaleGoal = 1.2f;
                        FVisCard3D.CurrentWorldCard.GoalExtraOffest = new Vector2(-75.0f, 300.0f);
                    }

                    if (tile != FPoint2.invalid)
                    {
                        FVisCard3D.CurrentWorldCard.SetCanPlayIndictor(false);
                    }
                }
            }

            // Highlights are rebuilt only when the hovered tile changes, so redrawing is not
            // repeated every frame while the cursor stays on one tile.
            if (mLastDragTile != tile)
            {
                TurnOffDragNodes();

                TurnOffPopupCard();
                
                TurnOffRangeFence();

                mLastDragTile = tile;
                if (tile == FPoint2.invalid)
                {
                    FApp.VisWorld.TurnOffRowColumnHighlight();
                }
                else if (mDragUnit != null &&
                         tile == mDragUnit.GetTilePosition())
                {
                    FApp.VisWorld.TurnOffRowColumnHighlight();
                }
                else if (dragPA != null ||
                         ((castMode == FSimSpell.CastModes.Board ||
                        castMode == FSimSpell.CastModes.Row) && 
                         tile != FPoint2.invalid) ||
                         ((castMode == FSimSpell.CastModes.RowWithAuraUnit) && tile != FPoint2.invalid && FApp.VisWorld.SimWorld.AnyHeroesOnRow(tile)))
                {
                    if (dragPA != null &&
                        dragPA.IsSummon)
                    {
                        FApp.VisWorld.TurnOnSummonHighlight(FApp.VisWorld.ControlPlayer, tile, true);
                    }
                    else if (castMode == FSimSpell.CastModes.Row ||
                             castMode == FSimSpell.CastModes.RowWithAuraUnit)
                    {
                        FApp.VisWorld.TurnOnRowHighlight(tile, true);
                    }
                    else if (castMode == FSimSpell.CastModes.Board &&
                             range <= 0)
                    {
                        FApp.VisWorld.TurnOnBoardHighlight(true);
                    }
                    else
                    {
                        FApp.VisWorld.TurnOnRowColumnHighlight(tile, true, range);
                    }
                }
                else if (castMode == FSimSpell.CastModes.Summon)
                {
                    FApp.VisWorld.TurnOnSummonHighlight(FApp.VisWorld.ControlPlayer, tile, false);
                }
                else if ((castMode == FSimSpell.CastModes.Board ||
                          castMode == FSimSpell.CastModes.None) && range <= 0)
                {
                    FApp.VisWorld.TurnOnBoardHighlight(true);
                }
                else
                {
                    FApp.VisWorld.TurnOnRowColumnHighlight(tile, false, range);
                }
            }
        }   
    }

    public void EnterSummonMode(int cardID)
    {
        // Re-entering while already summoning is ignored; EnterSummonModeAgain is used to move on
        // to the next target.
        if (InSummonMode)
        {
            return;
        }

        if (FApp.VisWorld == null ||
            FApp.VisWorld.SimWorld == null ||
            FApp.VisWorld.ControlPlayer == null)
        {
            return;
        }

        if (FApp.VisWorld.ControlPlayer != FApp.VisWorld.TurnPlayer)
        {
            return;
        }

        FSimCard card = FApp.VisWorld.SimWorld.GetCardByID(cardID);
        if (card == null || card.ProtoCard == null) 
        {
            return;
        }

        // Selection should go into a mode where the player is casting or summoning a card.
        FApp.VisWorld.ClearAllSelection();
        
        // Only autohint cards are allowed to be played and the hint card is required to be played
        FVisPlayer controlPlayer = FApp.VisWorld.GetVisPlayer(FApp.VisWorld.ControlPlayerID);
        // While a hint card is set, any other card fails to enter summon mode, with no message.
        if (controlPlayer != null && !String.IsNullOrEmpty(controlPlayer.AutoHintCardName))
        {
            if (card.ProtoCardName != controlPlayer.AutoHintCardName)
            {
                return;
            }
        }

        bool enoughMana = FApp.VisWorld.ControlPlayer.CanPayMana(card.Cost);
        int popCount = card.PopCount;
        // Summon mode starts only if the player can afford both the mana cost and the card's pop
        // count; otherwise nothing happens.
        if (enoughMana && FApp.VisWorld.ControlPlayer.CanAddPopCount(popCount))
        {
            TurnOffNotifyText();

            mMode = Modes.Summon;

            mSummonCardID = cardID;

            // A new target list starts with the player as source and the card name as spell key;
            // HandleSummon adds targets to it.
            mSummonParms = new FSimTargetData();
            mSummonParms.SourceID = FApp.VisWorld.ControlPlayer.SimID;
            mSummonParms.SpellKey = card.ProtoCardName;
            FApp.VisWorld.CreateSummonPotentialActions(FApp.VisWorld.ControlPlayer, mSummonCardID, mSummonParms);
            
            if (card.ProtoCard.IsTag("SummonCard"))
            {
                int range;
                FSimSpell.CastModes castMode = card.ProtoCard.GetCastMode(0, out range);

                
                FVisPlayer enemyPlayer = GetFirstEnemy();
                if (enemyPlayer != null && enemyPlayer.SimPlayer != null && castMode == FSimSpell.CastModes.Summon)
                {
                    FApp.VisWorld.HighlightEnemySummonColums(enemyPlayer.ID, enemyPlayer.SimPlayer.SummonColumns);
                }
            }

            string castInstruction = card.ProtoCard.GetCastInstruction(0);
            if (String.IsNullOrEmpty(castInstruction))
            {
                if (card.ProtoCard.IsTag("SummonCard"))
                {
                    TurnOnSummonText(FLoc.Format("PageGame.SummonInstructions.SingleTarget", FLoc.GetString("ProtoCard.VisibleName." + card.ProtoCardName)));
                }
                else
                {
                    int numTargetRequirements = card.ProtoCard.GetNumberTargetReqs(false);
                    if (numTargetRequirements <= 0)
                    {
                        TurnOnSummonText(FLoc.Format("PageGame.CastInstructions.SingleTargetNoTargetReqs", FLoc.GetString("ProtoCard.VisibleName." + card.ProtoCardName)));
                    }
                    else
                    {
                        TurnOnSummonText(FLoc.Format("PageGame.CastInstructions.SingleTarget", FLoc.GetString("ProtoCard.VisibleName." + card.ProtoCardName)));

                    }
                }
            }
            else
            {
                // Translation for the first targetting parameter, this is where the parameter type is already set (Unit, Tile, TileWithAlliedUnit)
                // but we don't know how many targets we have placed so far.
                TurnOnSummonText(FLoc.GetString(castInstruction));

            }

            TurnOnUnitStats();
        }
    }
    
    public void EnterSummonModeAgain()
    {
        if (!InSummonMode)
        {
            return;
        }
        
        if (mSummonCardID < 0 || mSummonParms == null)
        {
            return;
        }

        if (FApp.VisWorld == null ||
            FApp.VisWorld.SimWorld == null ||
            FApp.VisWorld.ControlPlayer == null)
        {
            return;
        }

        if (FApp.VisWorld.ControlPlayer != FApp.VisWorld.TurnPlayer)
        {
            return;
        }

        FSimCard card = FApp.VisWorld.SimWorld.GetCardByID(mSummonCardID);
        if (card == null)
        {
            return;
        }

        FApp.VisWorld.ClearAllSelection();

        TurnOffNotifyText();

        FApp.VisWorld.RemovePotentialActions(0.2f);

        // The count is taken before potential actions are rebuilt, so the instruction can show
        // which target comes next, such as 2 of 3 after one is locked.
        int numTargetsAlreadyLocked = mSummonParms.Targets.Count;
        FApp.VisWorld.CreateSummonPotentialActions(FApp.VisWorld.ControlPlayer, mSummonCardID, mSummonParms);

        if (mSelfPlayerHand != null &&
            mSelfPlayerHand.OnStage)
        {
            // The card stays hidden in the hand while the extra targets are picked, as it was
            // during the first drag.
            mSelfPlayerHand.HideCard(mSummonCardID);
        }

        // Instruction index 1 is used for every later target, whatever number of targets is
        // already locked.
        string castInstruction = card.ProtoCard.GetCastInstruction(1);
        if (String.IsNullOrEmpty(castInstruction))
        {
            TurnOnSummonText(FLoc.Format("PageGame.CastInstructions.XYTarget", FLoc.GetString("ProtoCard.VisibleName." + card.ProtoCardName), (numTargetsAlreadyLocked + 1), card.ProtoCard.GetNumberTargetReqs(false)));
        }
        else
        {
            TurnOnSummonText((FLoc.GetString(castInstruction)));
        }

        FApp.VisWorld.TurnOffRowColumnHighlight();
    }

}
