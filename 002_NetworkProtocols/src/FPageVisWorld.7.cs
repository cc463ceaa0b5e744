using System;
using System.Collections.Generic;
using UnityEngine;
using TangoSim;

public partial class FPageVisWorld : FUIPage
{
    public enum Modes
    {
        Normal = 0,
        Summon = 1,
        DragUnit = 2,
    }


    protected void DisplayConversationBubble(FDialogBubbleData bubble, Action continueAction)
    {
        // Without a world, sim and control player, no bubble is shown at all.
        if (FApp.VisWorld == null || FApp.VisWorld.SimWorld == null || FApp.VisWorld.ControlPlayer == null)
        {
            return;
        }

        string playerKey = "";
        Color nameColor = FColorNames.Get("UITitle");
        string botName = "";
        string defaultMessage = "ERROR!!!  Intro dialog not set up correctly!";
        InnerDock position = InnerDock.Center;
        FSimPlayer.Alliances messageAlliance = FSimPlayer.Alliances.Self;
        float offsetX = 0.0f;
        float offsetY = 0.0f;

        // Recipient IDs are resolved once and stored on the bubble, so later displays of the same
        // bubble reuse them.
        if (bubble.SimIDs == null)
        {
            FSimWorld simWorld = FApp.VisWorld.SimWorld;

            if (simWorld != null)
            {
                List<FSimID> simId = new List<FSimID>();
                bubble.SimIDs = new List<FSimID>();
                simWorld.GetLogicalSimIDs(FRandom.Generic, FSimID.Invalid, FSimID.Invalid, null, bubble.RecipientTags, simId, null, bubble.SimIDs);
            }
        }

        // A bubble aimed at a player docks beside that player's status panel. Otherwise the
        // bubble's own position and offsets are used.
        if (bubble.SimIDs != null && bubble.SimIDs.Count > 0)
        {
            if (bubble.SimIDs[0].IDType == FSimID.IDTypes.Player)
            {
                FVisPlayer targetPlayer = FApp.VisWorld.GetVisPlayer(bubble.SimIDs[0].ID);
                FVisPlayerStatus statusPanel = GetStatusPanelForPlayer(targetPlayer);

                if (statusPanel != null && statusPanel.Direction == FVisPlayerStatus.Directions.Left)
                {
                    position = InnerDock.LowerLeft;
                    offsetX = -48.0f;
                }
                else
                {
                    position = InnerDock.LowerRight;
                    offsetX = 16.0f;
                }

                messageAlliance = targetPlayer.SimPlayer.GetAlliance(FApp.VisWorld.ControlPlayer);

                if (statusPanel != null)
                {
                    playerKey = statusPanel.AvatarName;
                }

                // The status panel's avatar wins, and the player's own avatar is the fallback when
                // the panel gives none.
                if (!FCoreUtil.Valid(playerKey))
                {
                    playerKey = targetPlayer.Avatar;
                }

                botName = targetPlayer.FriendlyNameWithGuildTag;
            }
        }
        else
        {
            position = bubble.Position;
            messageAlliance = FSimPlayer.Alliances.Any;
            offsetX = bubble.OffsetX;
            offsetY = bubble.OffsetY;
        }

        // On mobile, the mobile text is used only when one is set. Otherwise the normal text is
        // used.
        if (FApp.OnMobile() && !String.IsNullOrEmpty(bubble.MobileText))
        {
            defaultMessage = bubble.ShouldLocalize ? FLoc.GetString(bubble.MobileText) : bubble.MobileText;
        }
        else
        {
            defaultMessage = bubble.ShouldLocalize ? FLoc.GetString(bubble.Text) : bubble.Text;
        }

        // An explicit recipient avatar or name on the bubble overrides anything derived from the
        // target player.
        if (!String.IsNullOrEmpty(bubble.RecipientAvatar))
        {
            playerKey = bubble.RecipientAvatar;
        }

        if (!String.IsNullOrEmpty(bubble.RecipientVisibleName))
        {
            botName = bubble.RecipientVisibleName;
        }

        if (FApp.VisWorld != null && FApp.VisWorld.SimWorld != null)
        {
            if (!String.IsNullOrEmpty(bubble.RecipientVisibleName))
            {
                string message = "<color name='UITitle'>" + bubble.RecipientVisibleName + ": </color>" + defaultMessage;
                AddToHistoryLog(message);
            }
            else
            {
                // Alliances other than Self or Enemy leave playerID at 0, so the line is logged
                // under that ID.
                int playerID = 0;

                if (messageAlliance == FSimPlayer.Alliances.Self)
                {
                    playerID = FApp.VisWorld.ControlPlayerID;
                }
                else if (messageAlliance == FSimPlayer.Alliances.Enemy)
                {
                    playerID = FApp.VisWorld.SimWorld.GetEnemyPlayerID(FApp.VisWorld.ControlPlayer);
                }

                if (playerID >= 0)
                {
                    AddToHistoryLog(playerID, defaultMessage);
                }
            }
        }

        if (!String.IsNullOrEmpty(bubble.ClientActionName))
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientFTUEStep(FApp.MetaManager, bubble.ClientActionName);
        }

        FPageConversationDialog pageConversation = new FPageConversationDialog("ConversationDialog");
        pageConversation.SetupData(bubble.Modal, bubble.Duration, playerKey, botName, nameColor, defaultMessage, position, null, offsetX, offsetY, bubble.IsDynamicHint, bubble.DynamicHintName, continueAction);
        FApp.HUD.PushPage(pageConversation, true, false);
    }

    public void GetDialogSafeArea(out float height, out float offset)
    {
        float playerStatusHeight = 0.0f;

        if (mLeftPlayerStatusPanel != null)
        {
            playerStatusHeight = 170.0f;
        }

        float handHeight = 260.0f;

        // The safe area is the screen minus the status panel and the hand. On a 1080-high screen
        // with a left status panel, 1080 - 170 - 260 = 650, with offset -170.
        height = Futile.Screen.Size.y - playerStatusHeight - handHeight;
        offset = -playerStatusHeight;
    }

    protected void TurnOnUnitStats()
    {
        // When stats are always shown, nothing is toggled, so mUnitStatsOn stays false and
        // TurnOffUnitStats does not hide them.
        if (!mUnitStatsOn && !FApp.PlayerData.AlwaysShowUnitStats)
        {
            mUnitStatsOn = true;
            FApp.VisWorld.TurnOnUnitStats();
        }
    }


    protected void TurnOffUnitStats()
    {
        if (mUnitStatsOn)
        {
            mUnitStatsOn = false;
            FApp.VisWorld.TurnOffUnitStats();
        }
    }

    public override void Darken()
    {
        base.Darken();
    }

    public override void UnDarken()
    {
        base.UnDarken();
    }


    public void FlyoffDamage(string font, int fontSize, string text, Color color, Vector2 startPosition, float delay)
    {
        FLabel fx = new FLabel(font, text, fontSize, true, true);
        fx.SetParent(mFlyoffContainer);
        fx.Color = color;
        fx.DockInside(this, InnerDock.Center, 160.0f, 96.0f, startPosition.x, startPosition.y);
        // The label starts invisible at zero scale. The flyoff curves bring it in after the delay,
        // and the label is unparented when the animation ends.
        fx.Scale = 0.0f;
        fx.Alpha = 0.0f;

        FEntityActionSequence animation = new FEntityActionSequence(
            new FEntityActionDelay(delay),
            new FEntityActionFNodeAnimation(DamageFlyoffCurves, 1.0f, startPosition, new Vector2(48.0f, 48.0f)),
            new FEntityActionCallMethod(() =>
            {
                fx.Unparent();
            }));
        fx.AddAction(animation);
    }

    public void EnableTurnButtonWait(bool enable)
    {
        mTurnButton.EnableTurnButtonWait(enable);
    }

    public void AdjustDialog(FPageConversationDialog pageConversation)
    {
        if (FApp.VisWorld == null || FApp.VisWorld.SimWorld == null)
        {
            return;
        }

        // Calculate the areas we should not overlap.
        if (pageConversation != null && !pageConversation.Modal)
        {
            // Only adjust the current dialog box; 
            // we cannot adjust the position of any older ones because they have already transitioned away.
            List<Rect> keepOut = new List<Rect>();

            foreach (var auto in FApp.VisWorld.Triggers.AutoHints)
            {
                if (!auto.TargetTile.IsInvalid)
                {
                    Vector3 fromA = FApp.VisWorld.GetScreenPosition(new Vector3(auto.TargetTile.x, 0.0f, auto.TargetTile.z));
                    // Projecting the tile corner and the corner one unit further on x and z gives
                    // a screen rect covering that whole tile.
                    Vector3 toA = FApp.VisWorld.GetScreenPosition(new Vector3(auto.TargetTile.x, 0.0f, auto.TargetTile.z) + new Vector3(1.0f, 0.0f, 1.0f));

                    keepOut.Add(Rect.MinMaxRect(fromA.x, fromA.y, toA.x, toA.y));
                }

                if (auto.HintType == FVisTriggerAutoHint.HintTypes.KeepUnitCommand)
                {
                    // Unit-command hints are refreshed here before any waypoints are read below.
                    auto.UpdateUnitCommand(FApp.VisWorld, FApp.VisWorld.SimWorld, 0.0f, true);
                }

                if (auto.Waypoints.Count > 0)
                {
                    foreach (var waypoint in auto.Waypoints)
                    {
                        Vector3 fromB = FApp.VisWorld.GetScreenPosition(new Vector3(waypoint.x, 0.0f, waypoint.z));
                        Vector3 toB = FApp.VisWorld.GetScreenPosition(new Vector3(waypoint.x, 0.0f, waypoint.z) + new Vector3(1.0f, 0.0f, 1.0f));

                        keepOut.Add(Rect.MinMaxRect(fromB.x, fromB.y, toB.x, toB.y));
                    }
                }
            }

            // Try the Dock a few times, trying each time with a different corner.
            InnerDock originalPlacement = pageConversation.Placement;
            bool isOverlapping = false;
            bool isInScreen = false;

            // Each dock is tried in turn. When a rect overlaps, the dialog moves to that dock and
            // the rect scan restarts for the next dock. The loop stops at the first dock where
            // nothing overlaps. With no keep-out rects, isOverlapping stays false and the loop
            // ends on the first pass without moving anything.
            foreach (var dock in mDocksToTry)
            {
                for (int ii = 0; ii < keepOut.Count; ++ii)
                {
                    isOverlapping = pageConversation.IsOverlapping(keepOut[ii]);
                    isInScreen = pageConversation.WithinScreen();

                    if (isOverlapping)
                    {
                        pageConversation.UpdatePlacement(dock);
                        break;
                    }
                }

                if (!isOverlapping)
                {
                    break;
                }
            }

            // Put it back where you found it.
            if (isOverlapping)
            {
                pageConversation.UpdatePlacement(originalPlacement);
            }

            // A dialog that is still animating in would finish at its old spot. Restarting the
            // transition makes it enter at the new placement.
            if (pageConversation.Placement != originalPlacement && pageConversation.IsTransitioning)
            {
                pageConversation.StopAllTransitions();
                pageConversation.TransitionIn();
            }
        }
    }


    public bool GetControlPlayerGoingRight()
    {
        if ((FApp.VisWorld == null) || (FApp.VisWorld.ControlVisPlayer == null))
        {
            // With no world or control player, the player is treated as going right.
            return true;
        }

        if (FApp.VisWorld.GetFaceEnemyDirection(FApp.VisWorld.ControlVisPlayer.ID).x > 0)
        {
            return true;
        }

        return false;
    }


    public void BuildPlayerPopup(int playerID, FUICollider collider, bool self)
    {
        List<FUITooltipLine> tooltipLines = new List<FUITooltipLine>();
        BuildPlayerPopup(playerID, self, tooltipLines);

        // Old tooltip lines are cleared first so rebuilding the popup does not append duplicates.
        collider.ClearTooltip();

        for (int ii = 0; ii < tooltipLines.Count; ++ii)
        {
            collider.AddCustomTooltipTextLine(tooltipLines[ii]);
        }
    }


    public void BuildPlayerPopup(int playerID, bool self, List<FUITooltipLine> lines)
    {
        FVisWorld visWorld = FApp.VisWorld;

        if (visWorld == null)
        {
            return;
        }

        if (visWorld.SimWorld == null)
        {
            return;
        }

        FVisPlayer player = visWorld.GetVisPlayer(playerID);

        if (player == null)
        {
            return;
        }

        FSimPlayer simPlayer = player.SimPlayer;

        if (simPlayer == null)
        {
            return;
        }

        lines.Add(new FUITooltipLine(FLoc.Format("PageGame.PlayerStatus.PlayerName", player.VisibleNameWithGuildTag), false, false, "DefaultStyleLight", 36.0f, FApp.VisWorld.GetPlayerUIColor1(player.ID), HorizSide.Center));
        if (!String.IsNullOrEmpty(player.GuildName))
        {
            lines.Add(new FUITooltipLine(FLoc.Format("PageGame.PlayerStatus.PlayerGuildName", player.GuildName), false, false, "DefaultStyleLight", 36.0f, FApp.VisWorld.GetPlayerUIColor1(player.ID), HorizSide.Center));
        }

        int currentRank = -1;
        int topRank = 0;
        bool isChampion = false;
        // currentRank starts at -1, so a rank line is added only when GetRank reports a rank of 0
        // or more.
        TangoMeta.FMeta.GetRank(player.RankedScore, out currentRank, out topRank, out isChampion);

        if (currentRank >= 0)
        {
            string rankString = String.Empty;
            Color rankColor = Color.white;

            if (isChampion)
            {
                rankString = FLoc.GetString("PageBlade.NameNode.RankStatus.IsChampion.True.Title") + ": " + currentRank;
                rankColor = FColorNames.Get("ChampionRank");
            }
            else
            {
                rankString = FLoc.GetString("PageBlade.NameNode.RankStatus.IsChampion.False.Title") + ": " + currentRank;
                rankColor = FColorNames.Get("SeasonRank");
            }

            lines.Add(new FUITooltipLine(rankString, false, false, "DefaultStyleLight", 36.0f, rankColor, HorizSide.Center));
        }

        // The deck line is only built for the player's own popup.
        if (self && !String.IsNullOrEmpty(player.DeckName))
        {
            string deckName = player.DeckName;
            // The deck name is first tried as a localization key. If that gives nothing, the raw
            // name is shown.
            string locTestDeckName = FLoc.GetString(deckName, true);

            if (!String.IsNullOrEmpty(locTestDeckName))
            {
                deckName = locTestDeckName;
            }

            lines.Add(new FUITooltipLine(FLoc.Format("PageGame.PlayerStatus.DeckName", deckName), false, false, "DefaultStyleLight", 36.0f, FApp.VisWorld.GetPlayerUIColor1(player.ID), HorizSide.Center));
        }

        // Draw pile and played counts are left out before the game starts.
        if (!visWorld.SimWorld.IsPregame)
        {
            string cardsInDrawPile = FLoc.Format("PageGame.PlayerStatus.CardsInDrawPile", player.NumberCardsInDrawPile);
            string cardsPlayed = FLoc.Format("PageGame.PlayerStatus.CardsPlayed", player.NumberCardsPlayed);

            lines.Add(new FUITooltipLine(cardsInDrawPile, false, false, "DefaultStyleLight", 36.0f, FUI.Colors.UIBody, HorizSide.Center));
            lines.Add(new FUITooltipLine(cardsPlayed, false, false, "DefaultStyleLight", 36.0f, FUI.Colors.UIBody, HorizSide.Center));
        }
    }


    public void HandToWorldCamera()
    {
        if ((FApp.PageVisWorld != null) && (FApp.PageVisWorld.SelfPlayerHand != null))
        {
            FApp.PageVisWorld.SelfPlayerHand.MoveHandToGameCamera(true);
        }
    }

    public void HandToFontCamera()
    {
        if ((FApp.PageVisWorld != null) && (FApp.PageVisWorld.SelfPlayerHand != null))
        {
            FApp.PageVisWorld.SelfPlayerHand.MoveHandToFrontCamera();
        }
    }


    protected void SyncTurnButton2()
    {
        // With no turn player, or once the game is over, the turn button and timer are removed
        // instead of synced.
        if ((FApp.VisWorld == null) || (FApp.VisWorld.TurnPlayer == null) || (FApp.VisWorld.GameOver))
        {
            if (mTurnButton.OnStage)
            {
                mTurnButton.Unparent();
            }

            if (mTurnTimer.OnStage)
            {
                mTurnTimer.Unparent();
            }

            return;
        }

        mTurnButton.SyncTurnButton();
    }


    public void HandleTurnButton()
    {
        if ((FApp.VisWorld == null) || (FApp.VisWorld.ControlVisPlayer == null) || (FApp.VisWorld.SimWorld == null) || (FApp.PageVisWorld == null))
        {
            return;
        }

        // Ending the turn outside the control player's turn only plays a fail sound.
        if (!FApp.VisWorld.IsControlPlayersTurn())
        {
            FApp.SoundManager.PlaySoundSet("UIFail");
            return;
        }

        // The end turn is not sent while the command queue is at its limit.
        if (IsAtCommandQueueLimit())
        {
            return;
        }

        if (mSelfPlayerHand != null)
        {
            SelfPlayerHand.UnselectCard();
        }

        bool canMove = false;
        bool hasMana = false;
        FApp.VisWorld.ControlVisPlayer.CanDoMoreOnTurn(false, out canMove, out hasMana);

        // The card warning only stands when next turn's income would push mana past the cap. With
        // mana 9, 2 per turn and a cap of 10, 11 > 10, so the warning stays. With mana 3, 3 + 2 =
        // 5 <= 10, so no card warning is shown.
        if (FApp.VisWorld.ControlVisPlayer.Mana + FApp.VisWorld.ControlVisPlayer.ManaPerTurn <= FApp.VisWorld.ControlVisPlayer.ManaCap)
        {
            hasMana = false;
        }

        if (FApp.PlayerData.WarnUnfinishedTurns && !FApp.VisWorld.IgnoreWarnTurnEnd)
        {
            // Warn player that they haven't finished moving and summoning.
            if (canMove || hasMana)
            {
                string turnWarning = String.Empty;

                if (canMove && hasMana)
                {
                    turnWarning = FLoc.GetString("PageGame.WarnUnfinishedTurns.Details.MovesCards");
                }
                else if (canMove)
                {
                    turnWarning = FLoc.GetString("PageGame.WarnUnfinishedTurns.Details.Moves");
                }
                else
                {
                    turnWarning = FLoc.GetString("PageGame.WarnUnfinishedTurns.Details.Cards");
                }

                mConfirmEndTurnDialogOpen = true;

                FPageOkDialog page = new FPageOkDialog("UnfinishedTurnDialog");
                page.SetupBackground();
                page.SetupText(FLoc.GetString("PageGame.WarnUnfinishedTurns.Title"), turnWarning);
                page.SetupTextJustification(Sides.Center, Sides.Block);
                // Every way out of the dialog calls CheckSavePlayerData, so a "never remind"
                // toggle is saved once, when the dialog closes.
                page.SetupDoubleButton(FLoc.GetString("YesButton"),
                    () => { ConfirmTurnButton(); CheckSavePlayerData(); }, // OK Action
                    FLoc.GetString("NoButton"),
                    () => { CancelTurnButton(); CheckSavePlayerData(); }, // Cancel Action
                    () => { ConfirmTurnButton(); CheckSavePlayerData(); }, // Left keyboard shortcut button (yes)
                    () => { CancelTurnButton(); CheckSavePlayerData(); }); // Right keyboard shortcut button (no)
                page.SetupToggleButton(FLoc.GetString("NeverRemindAgain"), "ToggleReminds", 36.0f, 400.0f, 10.0f, false, HandleToggleWarnUnfinishedTurnsButton);
                page.TransitionStyle = FUIPage.TransitionStyles.Fade;
                page.Finish();
                FApp.HUD.PushPage(page, true, false);
            }
            else
            {
                ConfirmTurnButton();
            }
        }
        else
        {
            ConfirmTurnButton();
        }
    }


    protected void HandleToggleWarnUnfinishedTurnsButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        FApp.PlayerData.WarnUnfinishedTurns = !FApp.PlayerData.WarnUnfinishedTurns;

        // Saving is deferred until the dialog closes, so repeated toggling writes only once.
        mNeedSavePlayerData = true;
    }


    protected void CancelTurnButton()
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        mConfirmEndTurnDialogOpen = false;
    }

    protected void ConfirmTurnButton()
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        mConfirmEndTurnDialogOpen = false;

        if (mSelfPlayerHand != null)
        {
            mSelfPlayerHand.UnselectCard();
        }

        Fix64 waitTime = Fix64.Zero;
        FVisPlayer visPlayer = FApp.VisWorld.GetVisPlayer(FApp.VisWorld.ControlPlayerID);

        if (visPlayer != null)
        {
            waitTime = visPlayer.WaitTime;
        }

        if (FApp.MetaManager != null && FApp.VisWorld != null && FApp.VisWorld.SimWorld != null)
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientBattleEventEndTurn(FApp.MetaManager, FApp.VisWorld.SimWorld.GameGuid, FApp.VisWorld.ControlPlayerID, waitTime);
        }

        FCoreUtil.Log("FPageVisWorld:ConfirmTurnButton - sending FSimCommandEndTurn for playerID = " + FApp.VisWorld.ControlPlayerID);
        FSimCommandEndTurn command = new FSimCommandEndTurn(FApp.VisWorld.ControlPlayerID, waitTime);
        FApp.VisWorld.SendSimCommand(command);
        TurnOffNotifyText();

        // Kick off the Turn Button.
        mTurnButton.ConfirmTurnButton();

        // Immediately turn it back on.
        mTurnButton.RemoveAllActions();
        mTurnButton.Scale = 1.0f;

        // Turn off the timer looks?
        if (mTurnTimer.OnStage)
        {
            mTurnTimer.Unparent();
        }
    }

    protected void CheckSavePlayerData()
    {
        if (mNeedSavePlayerData)
        {
            FApp.PlayerData.Save();
            mNeedSavePlayerData = false;
        }
    }

    public bool TryRemoveDynamicHintDialog()
    {
        FPageConversationDialog pageConversation = FApp.HUD.PageStack.Find(p => p is FPageConversationDialog) as FPageConversationDialog;

        // A dialog that is already transitioning is left alone, so TransitionOut is never started
        // twice.
        if ((pageConversation != null) && pageConversation.IsDynamicHint && !pageConversation.IsTransitioning)
        {
            if (FApp.VisWorld != null && FApp.VisWorld.DynamicHints != null)
            {
                // The dynamic hint system is told the hint was closed only when it is dismissed
                // through this path.
                pageConversation.SetCloseAction(() => { FApp.VisWorld.DynamicHints.NotifyDialogClosedSuccessfully(pageConversation.DynamicHintName); });
            }

            pageConversation.TransitionOut();
            return true;
        }

        return false;
    }


    public void ClearHintQueue()
    {
        if (mQueuedHints != null)
        {
            mQueuedHints.Clear();
        }
    }


    public bool QueueHint(FDynamicHint hint)
    {
        if (hint == null)
        {
            return false;
        }

        // Duplicates are rejected, so NotifyHintGetsQueued runs once per queued hint.
        if (mQueuedHints.Contains(hint))
        {
            return false;
        }

        hint.NotifyHintGetsQueued();

        // New hints go to the front, and HandleHintButton always takes index 0. The most recently
        // queued hint is therefore shown first.
        mQueuedHints.Insert(0, hint);

        return true;
    }


    public void RemoveHintFromQueue(FDynamicHint hint)
    {
        if (hint == null)
        {
            return;
        }

        if (!mQueuedHints.Contains(hint))
        {
            return;
        }

        hint.NotifyHintGetsDequeued();

        mQueuedHints.Remove(hint);

        // The hint button is hidden as soon as the queue empties.
        if (mQueuedHints.Count == 0)
        {
            mHintButton.Unparent();
        }
    }


    protected void DumpQueuedHintsStatus()
    {
    }


    protected void UpdateHints()
    {
        // Has a select were there were choices?
        if (mPlayerTurn.HasParent)
        {
            return;
        }

        if (!GameStarted)
        {
            return;
        }

        if ((FApp.VisWorld == null) || (FApp.VisWorld.SimWorld == null) || (FApp.VisWorld.SimWorld.IsPregame))
        {
            return;
        }

        // No hint is offered while a selection is pending in either the sim or the vis command
        // queue.
        if (mPlayerTurn.HasParent || FApp.VisWorld.SimWorld.IsVisCommandWithTypePending(FVisCommand.CommandTypes.Select))
        {
            return;
        }

        if (FApp.VisWorld.VisCommandQueue != null && FApp.VisWorld.VisCommandQueue.IsVisCommandWithTypePending(FVisCommand.CommandTypes.Select))
        {
            return;
        }

        // Are Hints turned off?
        if (!FApp.PlayerData.GameplayHints)
        {
            return;
        }

        // Don't show the button in certain scenarios (else if for logging).
        if (mQueuedHints.Count <= 0)
        {
            return;
        }

        // Is it already pulsing?  Don't process further.
        if (mHintButton.OnStage)
        {
            return;
        }

        if (FApp.VisWorld.GameOver)
        {
            mHintButton.Unparent();
            return;
        }

        FPageConversationDialog convoModalDialog = FApp.HUD.PageStack.Find(p => p is FPageConversationDialog) as FPageConversationDialog;

        // A modal story dialog hides the hint button. A modal dynamic hint does not.
        if ((convoModalDialog != null) && convoModalDialog.Modal && !convoModalDialog.IsDynamicHint)
        {
            mHintButton.Unparent();
            return;
        }

        // Play sound.
        FApp.SoundManager.PlaySoundSet("UI.DynamicHint.PopUp");

        // Pulse the menu-button and poll again.
        mHintButton.SetParent(mUIContainer);

        FEntityActionSequence sequence = new FEntityActionSequence(
            // Big... stay... small... stay... per 1/3 second
            new FEntityActionTweenPropertyToFloat(cBaseFade2, "Scale", 1f, 1.1f, GoEaseType.Linear),
            new FEntityActionTweenPropertyToFloat(0.15f, "Scale", 1.1f, 1f, GoEaseType.SineInOut),
            new FEntityActionTweenPropertyToFloat(cBaseFade2, "Scale", 1f, 1.1f, GoEaseType.Linear),
            new FEntityActionTweenPropertyToFloat(0.15f, "Scale", 1.1f, 1f, GoEaseType.SineInOut),
            new FEntityActionDelay(2.0f)
        );
        // A count of -1 repeats forever, so the button pulses until it is unparented.
        FEntityActionRepeat repeat = new FEntityActionRepeat(-1, sequence);

        mHintButton.AddAction(repeat);
    }


    protected void HandleHintButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UI.DynamicHint.Tap");

        if (FApp.VisWorld.GameOver)
        {
            return;
        }

        // Verify VisWorld, DynHints, and the Queue
        if ((FApp.VisWorld == null) || (FApp.VisWorld.DynamicHints == null))
        {
            return;
        }

        if (mQueuedHints.Count <= 0)
        {
            return;
        }

        // Get the top hint - there's no go/no go logic to show it (skipping things that weren't appropriate?).
        FDynamicHint firstHint = mQueuedHints[0];

        // The entry is removed before the null check, so null entries are drained from the queue
        // rather than blocking it.
        mQueuedHints.RemoveAt(0);

        if (firstHint == null)
        {
            return;
        }

        firstHint.NotifyHintGetsDequeued();

        // Convert and Show Dialog, up left  - skipping the Queueing system because we don't care about it's priority/cooldown/etc stuff.
        InnerDock dock = (mTable == null || mTable.Direction == FVisPlayerTable.Directions.Top) ? InnerDock.UpLeft : InnerDock.UpRight;
        float offsetX = (mTable == null || mTable.Direction == FVisPlayerTable.Directions.Top) ? 32.0f : 0.0f;

        FDialogBubbleData dialogData = new FDialogBubbleData()
        {
            Duration = -1,
            Modal = false,
            Text = firstHint.GetLocHintMessage(),
            RecipientAvatar = firstHint.GetRecipientAvatar(),
            RecipientVisibleName = firstHint.GetLocHintTitle(),
            Position = dock,
            IsDynamicHint = true,
            DynamicHintName = firstHint.Name,
            ShouldLocalize = false,
            OffsetX = offsetX
        };

        QueueDialogBubbleData(dialogData);

        // Was that the last hint?
        if (mQueuedHints.Count <= 0)
        {
            mHintButton.Unparent();
        }
    }
}
