using System.Collections.Generic;
using TangoSim;
using UnityEngine;

public partial class FPageVisWorld : FUIPage
{
    public void DisplayChatBubbleForPlayer(FVisPlayer visPlayer, string text)
    {
        // Nothing is queued without a live world and a sim player, since the bubble is keyed by
        // that player's SimID.
        if (FApp.VisWorld == null || visPlayer == null || visPlayer.SimPlayer == null)
        {
            return;
        }

        FDialogBubbleData newData = new FDialogBubbleData();
        newData.SimIDs = new List<FSimID>();
        
        newData.SimIDs.Add(visPlayer.SimPlayer.SimID);
        // Duration is in whole seconds: one second plus one per 51.2 characters, rounded up. A
        // 100-character message gives ceil(1 + 1.95) = 3.
        newData.Duration = Mathf.CeilToInt(1.0f + text.Length / 51.2f); // Guessing size of chat bubble based on account of min 51 chars fits in 2 lines
        newData.Text = text;
        newData.Taunt = false;
        newData.ShouldLocalize = false;
        QueueDialogBubbleData(newData);
    }
    
    public int ShowError(string v, bool verbose)
    {
        FApp.SoundManager.PlaySoundSet("UIFail");
        FNotifyTextEntry entry = new FNotifyTextEntry(mNextNotifyID, v, true, false, 3.0f, 3.0f);
        mNextNotifyID++;

        AnalyticsHelper.CreateAndSendAnalyticsFactTangoShowError(FApp.MetaManager, "ShowError", v);

        TurnOnNotifyText(entry);
        return entry.ID;
    }

    public int ShowSummonCardError(FSimCard simCard, CanPlayCardResults cardResults, FSimTargetData parms, bool setErrorNotifyID)
    {
        string error = string.Empty;
        switch(cardResults)
        {
            case(CanPlayCardResults.NotEnoughFood):
                error = FLoc.Format("PageGame.CardPlayFailure.Cost", FLocUtil.VisibleName(simCard.ProtoCard), simCard.Cost);
                break;
            case(CanPlayCardResults.NotEnoughPop):
                error = FLoc.Format("PageGame.CardPlayFailure.Pop", FLocUtil.VisibleName(simCard.ProtoCard), simCard.Player.PopCap.Value);
                if (FApp.VisWorld != null && FApp.VisWorld.DynamicHints != null)
                {
                    FApp.VisWorld.DynamicHints.SignalHintsMessage("PopCapped");
                }
                break;
            case(CanPlayCardResults.ItsNotMyTurn):
                error = FLoc.Format("PageGame.CardPlayFailure.NotTurn", FLocUtil.VisibleName(simCard.ProtoCard));
                break;
            case(CanPlayCardResults.CannotFindTargets):
                // Cards with target requirements get a specific message where possible; the
                // generic invalid-target text below covers gear of other types and heals that
                // cannot be explained.
                if(simCard.ProtoCard.GetNumberTargetReqs(false) > 0)
                {
                    if (simCard.IsTag("GearCard", null) == true)
                    {
                        if(simCard.IsTag("GearSword", null) == true)
                        {
                            error = FLoc.Format("PageGame.CardPlayFailure.InvalidTarget.GearSword", FLocUtil.VisibleName(simCard.ProtoCard));                            
                            
                        }
                        else if(simCard.IsTag("GearHammer", null) == true)
                        {
                            error = FLoc.Format("PageGame.CardPlayFailure.InvalidTarget.GearHammer", FLocUtil.VisibleName(simCard.ProtoCard));
                        }                       
                        else if(simCard.IsTag("GearBow", null) == true)
                        {
                            error = FLoc.Format("PageGame.CardPlayFailure.InvalidTarget.GearBow", FLocUtil.VisibleName(simCard.ProtoCard));
                        }
                        else if(simCard.IsTag("GearStaff", null) == true)
                        {
                            error = FLoc.Format("PageGame.CardPlayFailure.InvalidTarget.GearStaff", FLocUtil.VisibleName(simCard.ProtoCard));
                        }                        
                        if (FApp.VisWorld != null && FApp.VisWorld.DynamicHints != null)
                        {
                            FApp.VisWorld.DynamicHints.SignalHintsMessage("GearTypeMismatch", simCard);
                        }
                    }
                    else if(parms != null && FApp.VisWorld != null && simCard.IsTag("HealCard", null) == true)
                    {
                       
                        FSimUnit healTarget = parms.GetTargetAsUnit(0, simCard.SimWorld);
                        // The not-damaged message is used only when the first target is a unit
                        // already at full hitpoints.
                        if (healTarget != null && healTarget.Hitpoints >= healTarget.MaximumHitpoints.Value)
                        {
                            FVisUnit visTarget = FApp.VisWorld.GetVisUnit(healTarget.ID);
                            if(visTarget != null)
                            {
                                error = FLoc.Format("PageGame.CardPlayFailure.InvalidTarget.NotDamaged", visTarget.VisibleName);
                            }
                            
                        }

                    }
                    
                    if (string.IsNullOrEmpty(error))
                    {
                        error = FLoc.Format("PageGame.CardPlayFailure.InvalidTarget", FLocUtil.VisibleName(simCard.ProtoCard));
                    }
                }
                else
                {
                    error = FLoc.Format("PageGame.CardPlayFailure.CouldNotFindTargets", FLocUtil.VisibleName(simCard.ProtoCard));
                }
                break;
            case(CanPlayCardResults.CannotFindAdjacentTargets):
                error = FLoc.Format("PageGame.CardPlayFailure.CouldNotFindTargets", FLocUtil.VisibleName(simCard.ProtoCard));
                break;
            case(CanPlayCardResults.TargetVeiled):
                error = FLoc.GetString("PageGame.CardPlayFailure.TargetIsVeiled");
                break;
            case(CanPlayCardResults.PowerAlreadyPlayedThisTurn):
                error = FLoc.Format("PageGame.CardPlayFailure.AlreadyPlayedPower", FLocUtil.VisibleName(simCard.ProtoCard));
                break;
            case (CanPlayCardResults.NoSimSession):
                error = FLoc.GetString("PageGame.CardPlayFailure.NoSession");
                break;
        }

        // An unhandled result leaves the message empty; -1 then signals that no notification was
        // shown and nothing was logged.
        if (string.IsNullOrEmpty(error))
        {
            return -1;
        }
        
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoSummonCardError(FApp.MetaManager, "SummonCardError", simCard, error);

        int notifyID = ShowError(error, false);
        if (setErrorNotifyID)
        {
            // Storing the ID lets the caller later find this particular error notification.
            mErrorNotifyID = notifyID;    
        }
        return notifyID;
    }

    public bool IsTextEntryOn()
    {
        if (OnStage == false) return false;

        if (mHistory != null && mHistory.OnStage)
        {
            return mHistory.IsChatOn;
        }

        return false;
    }

    public void UpdateObjective(string objectiveString, string objectiveHint, bool locStrings)
    {
        bool showPanel = true;
        FVisPlayer visPlayer = null;
        if (FApp.VisWorld != null)
        {
            visPlayer = FApp.VisWorld.ControlVisPlayer;
            if (FApp.VisWorld.SimWorld != null && FApp.VisWorld.SimWorld.IsPregame)
            {
                showPanel = false;
            }
        }
        // In pregame the panel is not attached, but its text is still updated for when it appears.
        if (showPanel &&
            !mObjectivePanel.OnStage)
        {
            mObjectivePanel.SetParent(mUIContainer);
        }
        
        string objText = string.Empty;
        if (string.IsNullOrEmpty(objectiveString) == false)
        {
            if (locStrings)
            {
                objText = FLoc.GetString(objectiveString);
            }
            else
            {
                objText = objectiveString;
            }
        }
        
        string objHintText = string.Empty;
        if (string.IsNullOrEmpty(objectiveHint) == false)
        {
            if (locStrings)
            {
                objHintText = FLoc.GetString(objectiveHint);
            }
            else
            {
                objHintText = objectiveHint;
            }
        }
        
        mObjectivePanel.SetObjectiveText(visPlayer, objText, objHintText);
    }

    public void HideHudElements()
    {
        // The visibility of each element is recorded only the first time it is hidden, so repeated
        // hides do not overwrite the original state with false.
        if (mElementsVisible.ContainsKey(mTable) == false)
        {
            mElementsVisible.Add(mTable, mTable.Visible);
        }
        mTable.Show(false);
        if (mElementsVisible.ContainsKey(mMenuNode) == false)
        {
            mElementsVisible.Add(mMenuNode, mMenuNode.Visible);
        }
        mMenuNode.Visible = false;
        // These buttons have no entry of their own; ShowHudElements restores them from the menu
        // node's saved visibility.
        mPauseButton.Enable(false);
        mCardHistoryButton.Enable(false);

        if (mElementsVisible.ContainsKey(mHintButton) == false)
        {
            mElementsVisible.Add(mHintButton, mHintButton.Visible);
        }
        mHintButton.Visible = false;
        mHintButton.Enable(false);

        if (mElementsVisible.ContainsKey(mSelfPlayerHand) == false)
        {
            mElementsVisible.Add(mSelfPlayerHand, mSelfPlayerHand.Visible);
        }
        mSelfPlayerHand.Show(false);
        if (mElementsVisible.ContainsKey(mLeftPlayerStatusPanel) == false)
        {
            mElementsVisible.Add(mLeftPlayerStatusPanel, mLeftPlayerStatusPanel.Visible);
        }
        mLeftPlayerStatusPanel.Show(false);
        if (mElementsVisible.ContainsKey(mEnemyPlayerHand) == false)
        {
            mElementsVisible.Add(mEnemyPlayerHand, mEnemyPlayerHand.Visible);
        }
        mEnemyPlayerHand.Show(false);
        if (mElementsVisible.ContainsKey(mRightPlayerStatusPanel) == false)
        {
            mElementsVisible.Add(mRightPlayerStatusPanel, mRightPlayerStatusPanel.Visible);
        }
        mRightPlayerStatusPanel.Show(false);
        if (mElementsVisible.ContainsKey(mObjectivePanel) == false)
        {
            mElementsVisible.Add(mObjectivePanel, mObjectivePanel.Visible);
        }
        mObjectivePanel.Show(false);
        if (mElementsVisible.ContainsKey(mTurnButton) == false)
        {
            mElementsVisible.Add(mTurnButton, mTurnButton.Visible);
        }
        mTurnButton.Show(false);
        if (mElementsVisible.ContainsKey(mTurnTimer) == false)
        {
            mElementsVisible.Add(mTurnTimer, mTurnTimer.Visible);
        }
        mTurnTimer.Show(false);

        if (mElementsVisible.ContainsKey(mHistory) == false)
        {
            mElementsVisible.Add(mHistory, mHistory.Visible);
        }
        mHistory.Visible = false;
    }

    public void ShowHudElements()
    {
        // While the rewards page is on stage the HUD stays hidden, and the saved states are kept
        // rather than cleared for a later restore.
        if (FApp.HUD.PageRewards != null && FApp.HUD.PageRewards.OnStage)
        {
            return;
        }
        
        if (mElementsVisible.ContainsKey(mTable))
        {
            mTable.Show(mElementsVisible[mTable]);
        }
        
        if (mElementsVisible.ContainsKey(mMenuNode))
        {
            mMenuNode.Visible = mElementsVisible[mMenuNode];
            mPauseButton.Enable(mElementsVisible[mMenuNode]);
            mCardHistoryButton.Enable(mElementsVisible[mMenuNode]);
        }

        if (mElementsVisible.ContainsKey(mHintButton))
        {
            mHintButton.Visible = mElementsVisible[mHintButton];
            mHintButton.Enable(mElementsVisible[mHintButton]);
        }


        if (mElementsVisible.ContainsKey(mSelfPlayerHand))
        {
            mSelfPlayerHand.Show(mElementsVisible[mSelfPlayerHand]);
        }
        if (mElementsVisible.ContainsKey(mLeftPlayerStatusPanel))
        {
            mLeftPlayerStatusPanel.Show(mElementsVisible[mLeftPlayerStatusPanel]);
        }
        if (mElementsVisible.ContainsKey(mEnemyPlayerHand))
        {
            mEnemyPlayerHand.Show(mElementsVisible[mEnemyPlayerHand]);
        }
        if (mElementsVisible.ContainsKey(mRightPlayerStatusPanel))
        {
            mRightPlayerStatusPanel.Show(mElementsVisible[mRightPlayerStatusPanel]);
        }
        if (mElementsVisible.ContainsKey(mTurnButton))
        {
            mTurnButton.Show(mElementsVisible[mTurnButton]);
        }
        if (mElementsVisible.ContainsKey(mTurnTimer))
        {
            mTurnTimer.Show(mElementsVisible[mTurnTimer]);
        }
        if (mElementsVisible.ContainsKey(mObjectivePanel))
        {
            mObjectivePanel.Show(mElementsVisible[mObjectivePanel]);
        }
        if (mElementsVisible.ContainsKey(mHistory))
        {
            mHistory.Visible = mElementsVisible[mHistory];
        }

        // Clearing the saved states means the next hide records fresh values, and a second show
        // without a hide changes nothing.
        mElementsVisible.Clear();
    }

    public void EnableLetterBox(Fix64 fadeTime)
    {
        // Guarded so a second enable does not hide the HUD again while the letterbox is already
        // up.
        if (mLetterBoxMode)
        {
            return;           
        }
        
        mLetterBoxMode = true;
        HideHudElements();
        if (fadeTime > Fix64.Zero)
        {
            AnimateLetterboxBars(true, false, (float)fadeTime);
        }
        else
        {
            AddLetterboxBars();
        }
    }

    public void DisableLetterBox(Fix64 fadeTime)
    {
        if (fadeTime > Fix64.Zero)
        {
            AnimateLetterboxBars(false, false, (float)fadeTime);
        }
        else
        {
            RemoveLetterboxBars();
        }

        // With a fade, the HUD is shown here immediately; without one, RemoveLetterboxBars also
        // calls ShowHudElements, which does nothing the second time because the saved states were
        // already cleared.
        ShowHudElements();
    }

    protected override void RemoveLetterboxBars()
    { 
        base.RemoveLetterboxBars();
        // The flag is only reset here, so an animated disable depends on the base animation
        // reaching this override before EnableLetterBox can work again.
        mLetterBoxMode = false;
        ShowHudElements();
    }

    public void UnparentHUD()
    {
        FNode[] elements = new FNode[]
        {
            mTable,
            mMenuNode,
            mCardHistoryButton,
            mSelfPlayerHand,
            mLeftPlayerStatusPanel,
            mEnemyPlayerHand,
            mRightPlayerStatusPanel,
            mObjectivePanel,
            mTurnButton,
            mTurnTimer,
            mVisCardHistory,
            mHintButton
        };

        mHistory.TurnOff();
        mHistory.Unparent();
        
        if(mPanelPlayerInfo != null)
        {
            mPanelPlayerInfo.Unparent();
        }

        if(mVisCardHistory != null)
        {
            mVisCardHistory.HideDetails();
        }

        FRandom _rand = FRandom.Generic;

        foreach (FNode element in elements)
        {
            // Each element flies 500 units outward along the direction from the origin to its
            // position, then unparents itself when the tween ends.
            Vector2 index = element.Position.normalized;

            float animDur = _rand.RangeFloat(0.3f, 0.6f);

            FEntityActionSequence action = new FEntityActionSequence(
                new FEntityActionSpawn(
                    new FEntityActionTweenPropertyToFloat(animDur, "x", element.Position.x + (index.x * 500f), GoEaseType.BounceEaseIn), 
                    new FEntityActionTweenPropertyToFloat(animDur, "y", element.Position.y + (index.y * 500f), GoEaseType.BounceEaseIn)
                ),
                new FEntityActionCallMethod(element.Unparent)
            );
            element.AddAction(action);
        }

        if (FApp.HUD.PageRewards.OnStage)
        {
            FApp.HUD.PageRewards.Passthrough = false;
        }
    }

    public void ShowEndGameChat()
    {
        mHistory.TurnOn(true, true);
        mHistory.DockInside(mUIContainer, InnerDock.BottomRight, mHistory.Size, 0.0f, 20.0f);
        float spot = mHistory.y;
        mHistory.y -= mHistory.Extents.size.y;
        // The history panel starts one height below its docked spot and slides up to it over one
        // second.
        mHistory.AddAction(new FEntityActionTweenPropertyToFloat(1.0f, "y", mHistory.y, spot, GoEaseType.SineEaseInOut));
        mHistory.ForceStayOpen = true;
    }

    public void DoPauseGameUI()
    {
        if (mHistory != null)
        {
            mHistory.DoPauseGameUI();
        }        
    }

    public void DoResumeGameUI()
    {
        if (mHistory != null)
        {
            mHistory.DoResumeGameUI();
        }        
    }

    public bool GetCommandsAllowed()
    {
        return !FApp.VisWorld.Paused;
    }

    public bool IsAtCommandQueueLimit()
    {
        if (FApp.VisWorld == null || FApp.VisWorld.SimWorld == null || (FApp.VisWorld.SimWorld.SubStepManager == null))
        {
            return false;
        }
        
        int maxCommands = FConfig.CommandQueueLimit;
        // A negative configured limit turns the check off.
        if (maxCommands < 0)
        {
            return false;
        }
        
        int visCurrentStep = FApp.VisWorld.SimWorld.SubStepManager.VisCurrentSimStepNumber;
        if (visCurrentStep < 0)
        {
            return false;
        }
        
        // The command queue is full once the sim has run maxCommands or more steps ahead of the
        // step currently being shown.
        int diff = FApp.VisWorld.SimWorld.StepNumber - visCurrentStep;
        if (diff >= maxCommands)
        {
            return true;
        }
        return false;
    }

    public void ClearCachedBubbles()
    {
        mQueuedDialogBubbleData.Clear();
    }

    public void QueueDialogBubbleData(FDialogBubbleData data)
    {
        if (data != null)
        {
            mQueuedDialogBubbleData.Enqueue(data);
        }
    }

    public void CloseBubbles()
    {
        ClearCachedBubbles();
        CleanupDialogBubble();
    }

    private void CleanupDialogBubble()
    {
        // Resets every piece of current-bubble state so UpdateDialogBubble's null check on
        // mDialogBubble can dequeue the next entry.
        mDialogBubbleDismissed = false;
            
        if (mDialogBubble != null)
        {
            mDialogBubble.RemoveAllActions();
            mDialogBubble.Unparent();
            FNode.Cleanup(mDialogBubble);
            mDialogBubble = null;
        }

        mDialogBubbleVisUnitPosition = Vector3.zero;
        mCurrentDialogBubbleData = null;

        if (FApp.VisWorld != null)
        {
            // Local advance stays paused only while the next queued bubble asks for a pause, so
            // clearing a bubble with an empty queue always lets the world advance again.
            FApp.VisWorld.PauseLocalAdvance = mQueuedDialogBubbleData.Count > 0 && mQueuedDialogBubbleData.Peek().ShouldPause;
        }
        HandToFontCamera();
    }
    
    public void DismissDialogBubble(bool transientOnly = false)
    {
        // With transientOnly set, a modal bubble, or no bubble at all, leaves everything as it is,
        // including any conversation dialog.
        if(transientOnly)
        {
            if(mDialogBubble == null || mDialogBubble.Modal == true)
            {
                return;
            }
        }

        // mDialogBubbleDismissed keeps TransitionOut from being started twice while the bubble
        // animates away.
        if (mDialogBubble != null && mCurrentDialogBubbleData != null && !mDialogBubbleDismissed)
        {
            mDialogBubbleDismissed = true;
            mDialogBubble.TransitionOut();
        }
        
        FPageConversationDialog conversationDialog = FApp.HUD.PageStack.Find(p => p is FPageConversationDialog) as FPageConversationDialog;
        if (conversationDialog != null)
        {
            conversationDialog.TransitionOut();
        }

        if (FApp.VisWorld != null)
        {
            // Recomputed here as well because dismissing only starts the transition out; the queue
            // head decides the pause state until the bubble's cleanup callback runs.
            FApp.VisWorld.PauseLocalAdvance = mQueuedDialogBubbleData.Count > 0 && mQueuedDialogBubbleData.Peek().ShouldPause;
        }
    }

    private void CreateDialogBubbleForNode(FNode panel, int playerID, string speakerVisibleName)
    {        
        float deltaY = 0.0f;
        if (panel == mLeftPlayerStatusPanel)
        {

            mDialogBubble = new FNodeDialogBubble("DialogBubble", mCurrentDialogBubbleData, CleanupDialogBubble);
            mDialogBubble.SetParent(this);
            
            if (string.IsNullOrEmpty(mCurrentDialogBubbleData.ClientActionName) == false)
            {
                AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientFTUEStep(FApp.MetaManager, mCurrentDialogBubbleData.ClientActionName);
            }

            mDialogBubble.DockOutside(panel, OuterDock.BottomLeft, mDialogBubble.GetBubbleSize(), cLetterBoxSize, -24.0f);
            mDialogBubble.SetTabLocation(OuterDock.TopLeft, -50.0f, -26.0f, true, true);
            deltaY = 100.0f;
        }
        else if (panel == mRightPlayerStatusPanel)
        {
            mDialogBubble = new FNodeDialogBubble("DialogBubble", mCurrentDialogBubbleData, CleanupDialogBubble);
            mDialogBubble.SetParent(this);
            
            
            if (string.IsNullOrEmpty(mCurrentDialogBubbleData.ClientActionName) == false)
            {
                AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientFTUEStep(FApp.MetaManager, mCurrentDialogBubbleData.ClientActionName);
            }

            mDialogBubble.DockOutside(panel, OuterDock.BottomRight, mDialogBubble.GetBubbleSize(), -cLetterBoxSize, -24.0f);
            mDialogBubble.FlipBubble(false, true);
            mDialogBubble.SetTabLocation(OuterDock.TopRight, 50.0f, -26.0f, false, true);
            deltaY = 100.0f;
        }
        else if (panel == mTable)
        {
            mDialogBubble = new FNodeDialogBubble("DialogBubble", mCurrentDialogBubbleData, CleanupDialogBubble);
            mDialogBubble.SetParent(this);
            
            if (string.IsNullOrEmpty(mCurrentDialogBubbleData.ClientActionName) == false)
            {
                AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientFTUEStep(FApp.MetaManager, mCurrentDialogBubbleData.ClientActionName);
            }

            if (GetControlPlayerGoingRight())
            {
                mDialogBubble.DockOutside(panel, OuterDock.TopLeft, mDialogBubble.GetBubbleSize(), cLetterBoxSize, 48.0f);
                mDialogBubble.SetTabLocation(OuterDock.BottomLeft, -50.0f, 26.0f, true, false);
                deltaY = -50.0f;
            }
            else
            {
                mDialogBubble.DockOutside(panel, OuterDock.TopRight, mDialogBubble.GetBubbleSize(), -cLetterBoxSize, 48.0f);
                mDialogBubble.SetTabLocation(OuterDock.BottomRight, 50.0f, 26.0f, false, false);
                deltaY = -50.0f;
            }
        }
        
        // Handle History Log Additions
        if (mCurrentDialogBubbleData.ShouldLocalize)
        {
           string locString = string.Empty;
            if (FApp.OnMobile() && string.IsNullOrEmpty(mCurrentDialogBubbleData.MobileText) == false)
            {
                locString = FLoc.GetString(mCurrentDialogBubbleData.MobileText);
            }
            else
            {
                locString = FLoc.GetString(mCurrentDialogBubbleData.Text);
            }
            if (string.IsNullOrEmpty(locString) == false)
            {
                // A player ID of zero or more logs under that player; otherwise the line is logged
                // only when a speaker name is present.
                if (playerID >= 0)
                {
                    AddToHistoryLog(playerID, locString, false);
                }
                else if (string.IsNullOrEmpty(speakerVisibleName) == false)
                {
                    string history = "<color name='UITitle'>" + speakerVisibleName + ": </color>" + locString;
                    AddToHistoryLog(history, false);
                }
            }
        }
        

        // No bubble is made for a panel other than the two status panels or the table, but the
        // history log still receives the text.
        mDialogBubble?.TransitionIn(deltaY);
    }

    private void CreateDialogBubbleForVisUnit(FVisUnit visUnit)
    {
        if (FApp.OnMobile() && string.IsNullOrEmpty(mCurrentDialogBubbleData.MobileText) == false)
        {
            mDialogBubble = new FNodeDialogBubble("DialogBubble", mCurrentDialogBubbleData.MobileText, CleanupDialogBubble);
        }
        else
        {
            mDialogBubble = new FNodeDialogBubble("DialogBubble", mCurrentDialogBubbleData.Text, CleanupDialogBubble);
        }
        mDialogBubble.SetParent(FApp.HUD.UIStage);
        bool bubbleOnBottom = false;
        SyncVisUnitDialogBubblePosition(mDialogBubble, visUnit, out bubbleOnBottom);
        float yPos = mDialogBubble.y;
        
        // The bubble starts 100 units off its final y on the side away from the unit and tweens
        // back to yPos as it fades and scales in.
        if (bubbleOnBottom)
        {
            mDialogBubble.y += 100.0f;    
        }
        else
        {
            mDialogBubble.y -= 100.0f;
        }
        
        mDialogBubble.Alpha = 0.0f;
        mDialogBubble.ScaleY = 0.5f;

        if (string.IsNullOrEmpty(mCurrentDialogBubbleData.ClientActionName) == false)
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientFTUEStep(FApp.MetaManager, mCurrentDialogBubbleData.ClientActionName);
        }
        
        FApp.SoundManager.PlaySoundSet("UIBubbleOpen");

        FEntityActionSpawn spawn = new FEntityActionSpawn(new FEntityAction[]
            {
                new FEntityActionTweenPropertyToFloat(0.2f, "ScaleY", 1.0f),
                new FEntityActionTweenPropertyToFloat(0.2f, "Alpha", 1.0f),
                new FEntityActionTweenPropertyToFloat(0.2f, "y", yPos)
            });
        mDialogBubble.AddAction(spawn);

        AddToHistoryLog(visUnit, mDialogBubble.Text, false);
    }

    protected void SyncVisUnitDialogBubblePosition(FNodeDialogBubble bubble, FVisUnit visUnit, out bool bubbleOnBottom)
    {
        Vector3 visualPosition = visUnit.GetAdjustedVisualPosition();
        mDialogBubbleVisUnitPosition = visualPosition;
        Vector3 worldPosition = visualPosition;
        Vector3 screenPos = FApp.VisWorld.GetScreenPosition(worldPosition);
        Vector2 bubbleSize = bubble.GetBubbleSize();
        
        Vector2 bubbleOffset = new Vector2(-bubbleSize.x * 0.5f - 50.0f, bubbleSize.y + 80.0f);
        
        OuterDock tabDock = OuterDock.BottomRight;
        float tabOffsetX = 50.0f;
        float tabOffsetY = 26.0f;
        bool onRightSide = false;
        bubbleOnBottom = false;

        // Units left of x = 1 get the bubble on their right, and units with positive z get it
        // below them; the tab corner is chosen to point back at the unit.
        if (visualPosition.x < 1.0f)
        {
            bubbleOffset.x = bubbleSize.x * 0.5f + 50.0f;
            onRightSide = true;
        }

        if (visualPosition.z > 0.0f)
        {
            bubbleOffset.y = -(bubbleSize.y * 0.5f) - 50.0f;
            bubbleOnBottom = true;
            HandToWorldCamera();
        }
        
        if(onRightSide && bubbleOnBottom)
        {
            tabDock = OuterDock.TopLeft;
            tabOffsetX = -50.0f;
            tabOffsetY = -26.0f;
        }
        else if(onRightSide)
        {
            tabDock = OuterDock.BottomLeft;
            tabOffsetX = -50.0f;
        }
        else
        {
            if(bubbleOnBottom)
            {
                tabDock = OuterDock.TopRight;
                tabOffsetY = -26.0f;
            }
        }
        
        screenPos.x += bubbleOffset.x;
        screenPos.y += bubbleOffset.y;
        
        // The bubble is clamped to 95% of the half-screen on each axis, using its half size, so it
        // stays on screen.
        float leftBorder = -Futile.Screen.HalfWidth * 0.95f;
        float rightBorder = -leftBorder;
        float bottomBorder = -Futile.Screen.HalfHeight * 0.95f;
        float topBorder = -bottomBorder;
        
        if (screenPos.x - bubbleSize.x/2.0f < leftBorder)
        {
            screenPos.x = leftBorder + bubbleSize.x/2.0f;
        }
        else if (screenPos.x + bubbleSize.x/2.0f > rightBorder)
        {
            screenPos.x = rightBorder - bubbleSize.x/2.0f;
        }

        if (screenPos.y - bubbleSize.y/2.0f < bottomBorder)
        {
            screenPos.y = bottomBorder + bubbleSize.y/2.0f;
        }
        else if (screenPos.y + bubbleSize.y/2.0f > topBorder)
        {
            screenPos.y = topBorder - bubbleSize.y/2.0f;
        }
        bubble.DockInside(FApp.HUD.UIStage, InnerDock.Center, bubbleSize, screenPos);
        bubble.SetTabLocation(tabDock, tabOffsetX, tabOffsetY, onRightSide, bubbleOnBottom);
        bubble.SelfResizeExtents();
    }

    public void UpdateDialogBubble(float deltaTime)
    {
        if (FApp.VisWorld == null || FApp.VisWorld.SimWorld == null)
        {
            return;
        }

        FPageConversationDialog conversationDialog = FApp.HUD.PageStack.Find(p => p is FPageConversationDialog) as FPageConversationDialog;
        // While a conversation dialog is on the page stack, floating bubbles neither start nor
        // age, so their durations do not run down behind the dialog.
        if (conversationDialog != null)
        {
            return;
        }
        
        if (mDialogBubble == null)
        {
            bool conditionsMet = true;
            // Queued bubbles wait while the turn banner or either pause page is on stage; they are
            // not dropped, only held in the queue.
            if (mPlayerTurn.OnStage || FApp.HUD.PagePause.OnStage || FApp.HUD.PagePauseMini.OnStage)
            {
                conditionsMet = false;
            }
            
            if (conditionsMet && mQueuedDialogBubbleData.Count > 0)
            {
                FDialogBubbleData dialogData = mQueuedDialogBubbleData.Dequeue();
                // The pause flag is taken from the bubble being shown, replacing whatever the
                // previous cleanup or dismissal set from the queue head.
                FApp.VisWorld.PauseLocalAdvance = dialogData.ShouldPause;
                
                // Modal entries and entries with no speaker go to the conversation dialog instead
                // of a floating bubble; any open floating bubble is torn down first so only one
                // kind shows at a time.
                if (dialogData.Modal || dialogData.SimIDs == null || dialogData.SimIDs.Count <= 0)
                {
                    CleanupDialogBubble();
                    DisplayConversationBubble(dialogData, null);
                }
                else
                {
                    mCurrentDialogBubbleData = dialogData;
                    mDialogBubbleDismissed = false;
                    mDialogBubbleDuration = 0.0f;
                    
                    if (mCurrentDialogBubbleData.SimIDs[0].IDType == FSimID.IDTypes.Player)
                    {
                        FVisPlayer visPlayer = FApp.VisWorld.GetVisPlayer(mCurrentDialogBubbleData.SimIDs[0].ID);
                        if (visPlayer != null)
                        {
                            
                            // Opponents, and every player during pregame, speak from their status
                            // panel; the controlling player in a running match speaks from the
                            // table.
                            if (visPlayer != FApp.VisWorld.ControlVisPlayer || FApp.VisWorld.SimWorld.IsPregame)
                            {
                                FVisPlayerStatus statusPanel = GetStatusPanelForPlayer(visPlayer);

                                if (statusPanel != null)
                                {
                                    CreateDialogBubbleForNode(statusPanel, visPlayer.ID, visPlayer.FriendlyNameWithGuildTag);
                                }
                            }
                            else
                            {
                                CreateDialogBubbleForNode(mTable, visPlayer.ID, visPlayer.FriendlyNameWithGuildTag);
                            }
                        }
                    }
                    else if (mCurrentDialogBubbleData.SimIDs[0].IDType == FSimID.IDTypes.Unit)
                    {
                        FVisUnit visUnit = FApp.VisWorld.GetVisUnit(mCurrentDialogBubbleData.SimIDs[0].ID);
                        if (visUnit != null)
                        {
                            CreateDialogBubbleForVisUnit(visUnit);
                        }
                    }
                }
            }
        }
        else if (mCurrentDialogBubbleData != null)
        {
            mDialogBubbleDuration += deltaTime;
            
            // A negative Duration means the bubble never times out; modal bubbles also ignore the
            // timer and wait to be dismissed.
            if (!mDialogBubble.Modal && mCurrentDialogBubbleData.Duration >= 0 && mDialogBubbleDuration >= mCurrentDialogBubbleData.Duration)
            {
                DismissDialogBubble(false);
            }
            else if(mCurrentDialogBubbleData.SimIDs != null && mCurrentDialogBubbleData.SimIDs.Count > 0)
            {
                if (mCurrentDialogBubbleData.SimIDs[0].IDType == FSimID.IDTypes.Unit)
                {
                    FVisUnit visUnit = FApp.VisWorld.GetVisUnit(mCurrentDialogBubbleData.SimIDs[0].ID);
                    // The bubble is repositioned only when the unit's adjusted position differs
                    // from the one cached at the last sync, which avoids redocking every frame.
                    if (visUnit != null && visUnit.GetAdjustedVisualPosition() != mDialogBubbleVisUnitPosition)
                    {
                        bool bubbleOnBottom = false;
                        SyncVisUnitDialogBubblePosition(mDialogBubble, visUnit, out bubbleOnBottom);
                    }
                }
            }
        }
    }

    protected void DisplayIntroDialog()
    {
        if (FApp.VisWorld.IntroBubbleData == null || FApp.VisWorld.IntroBubbleData.Count <= 0)
        {
            IntroDialogDone();
            return;
        }
        FDialogBubbleData diag = FApp.VisWorld.IntroBubbleData[0];
        FApp.VisWorld.IntroBubbleData.RemoveAt(0);
        DisplayConversationBubble(diag, DisplayIntroDialog);
    }

public bool GetHasDialogBubbles()
    {
        FPageConversationDialog conversationDialog = FApp.HUD.PageStack.Find(p => p is FPageConversationDialog) as FPageConversationDialog;
        if (conversationDialog != null)
        {
            return true;
        }
        
        if (mCurrentDialogBubbleData != null)
        {
            return true;
        }

        if (mQueuedDialogBubbleData.Count > 0)
        {
            return true;
        }
        return false;

    }

    public bool GetHasModalDialogBubble()
    {
        FPageConversationDialog conversationDialog = FApp.HUD.PageStack.Find(p => p is FPageConversationDialog) as FPageConversationDialog;
        if (conversationDialog != null && conversationDialog.Modal)
        {
            return true;
        }
        
        if(mDialogBubble != null && mDialogBubble.Modal)
        {
            return true;
        }

        return false;
    }

}
