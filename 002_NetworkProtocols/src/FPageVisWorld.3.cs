#region Using

using System.Collections.Generic;
using UnityEngine;
using TangoSim;
using TangoMeta;
using TangoMetaShared;
using UnityEngine.UI;

#endregion Using

public partial class FPageVisWorld : FUIPage
{
    //--------------------------------------------------------------------------
    #region HandleInput
    public override bool HandleInput()
    {
        // While the touch interface is flying the camera, this page gives up input entirely so the
        // two camera controllers never fight over the same frame.
        if (FApp.VisWorld != null && FApp.VisWorld.TouchInterface != null && FApp.VisWorld.TouchInterface.FlyingEnabled) {
            return false;
        }

        // In letterbox mode only Escape is honoured, and it always opens the menu. Camera, history
        // and scroll keys are ignored until letterbox ends.
        if (mLetterBoxMode) {
            if (Input.GetKeyDown(KeyCode.Escape)) {
                ToggleMenuButton();
                return true;
            }
            return false;
        }

        // Escape closes the topmost layer first, in this order: card history, then the history
        // panel, then summon mode, then the unit selection (if the player opted in), and only then
        // the menu. Reordering these branches changes which layer one press dismisses.
        if (Input.GetKeyDown(KeyCode.Escape)) {
            if (mVisCardHistory != null && mVisCardHistory.OnStage) {
                SetCardHistoryOn(false);
            } else {
                if (mHistory != null && mHistory.OnStage) {
                    mHistory.TurnOff();
                } else {
                    if (InSummonMode) {
                        CancelSummonMode(0.0f, true);
                    } else if (FApp.PlayerData.ESCDeselects && FApp.VisWorld != null && FApp.VisWorld.SelectedUnits.Count > 0) {
                        FApp.VisWorld.ClearAllSelection();
                    } else {
                        ToggleMenuButton();
                    }
                }
            }
            // Escape is reported as consumed on every path, so no other handler sees it this
            // frame.
            return true;
        }

        // Holding Alt leaves the frame's keys and mouse to other handlers; no scrolling or zoom
        // happens.
        if (FApp.HUD.IsAltDown) {
            return false;
        }

        Vector3 vMousePos = FUtil.mousePosition;
        // This copy is relative to the screen centre. For example, on a 1920x1080 screen a pointer
        // at (1900, 540) becomes (940, 0), so each screen edge sits at plus or minus half the
        // width or height.
        Vector3 vMouseSPos = vMousePos;
        vMouseSPos.x -= Futile.Screen.PixelWidth / 2.0f;
        vMouseSPos.y -= Futile.Screen.PixelHeight / 2.0f;

        if (FApp.VisWorld != null) {
            if (!FApp.VisWorld.GameMaybeOver) {
                if (mHistory == null || !mHistory.OnStage || !mHistory.IsChatOn) {
                    // Centring the camera is skipped while chat is open, so typing the mapped key
                    // into chat does not move the view.
                    if (Input.GetKeyDown(FApp.Keymapper.GetKey("CenterCamera")) && InNormalMode) {
                        FApp.VisWorld.SetCameraToStartPosition(false);
                    }
                }
                if (!FApp.VisWorld.GameOver) {
                    if (Input.GetKeyDown(KeyCode.PageDown)) {
                        if (mHistory != null && mHistory.OnStage) {
                            mHistory.PageDown();
                        }
                    } else if (Input.GetKeyDown(KeyCode.PageUp)) {
                        if (mHistory != null) {
                            if (mHistory.OnStage) {
                                mHistory.PageUp();
                            } else {
                                mHistory.TurnOn(false);
                            }
                        }
                    } else if (Input.GetKeyDown(KeyCode.Return) && mHistory != null && !mHistory.IsTurningOff) {
                        mHistory.TurnOn(true);
                    }
                    // A close that has started is finished here on every frame, whichever key was
                    // pressed.
                    if (mHistory != null && mHistory.IsTurningOff) {
                        mHistory.TurnOff();
                    }
                }
            }

            // Handle key scrolling here.

            float warningZoomSpeed = 0.05f;
            Vector3 mousePos = FUtil.mousePosition;
            // The wheel only zooms while the pointer is inside the window, so wheel use over other
            // windows does not move the camera. Each notch step is a fixed 0.05 zoom, whatever the
            // frame time.
            bool mouseInVisWorld = (mousePos.x >= 0.0f && mousePos.y >= 0.0f && mousePos.x <= Screen.width && mousePos.y <= Screen.height);
            if (mouseInVisWorld && Input.GetAxis("Mouse ScrollWheel") > 0) {
                FApp.VisWorld.Zoom(warningZoomSpeed);
            }
            else if (mouseInVisWorld && Input.GetAxis("Mouse ScrollWheel") < 0) {
                FApp.VisWorld.Zoom(-warningZoomSpeed);
            }

            bool keyScrolling = false;
            float deltaTime = Time.deltaTime;
            // The scroll tuning is read again every frame, so a settings change applies right
            // away.
            FScrollParams scrollParams = GetKeyScrollParams();

            // Vertical and horizontal keys are handled on their own, so a diagonal press moves on
            // both axes. Within one axis, up wins over down and left wins over right. Key
            // scrolling is turned off while a recorded game is playing back.
            if (Input.GetKey(FApp.Keymapper.GetKey("ScrollUp")) && !FApp.VisWorld.SimWorld.IsPlayingRecordGame) {
                CalculateScrollUp(ref mKeyScrollSpeed, deltaTime, scrollParams);
                keyScrolling = true;
            } else if (Input.GetKey(FApp.Keymapper.GetKey("ScrollDown")) && !FApp.VisWorld.SimWorld.IsPlayingRecordGame) {
                CalculateScrollDown(ref mKeyScrollSpeed, deltaTime, scrollParams);
                keyScrolling = true;
            } else {
                // Letting go of an axis resets its speed to zero, so the next press begins again
                // from the minimum speed instead of the old, faster speed.
                mKeyScrollSpeed.y = 0.0f;
            }

            if (Input.GetKey(FApp.Keymapper.GetKey("ScrollLeft")) && !FApp.VisWorld.SimWorld.IsPlayingRecordGame) {
                CalculateScrollLeft(ref mKeyScrollSpeed, deltaTime, scrollParams);
                keyScrolling = true;
            } else if (Input.GetKey(FApp.Keymapper.GetKey("ScrollRight")) && !FApp.VisWorld.SimWorld.IsPlayingRecordGame) {
                CalculateScrollRight(ref mKeyScrollSpeed, deltaTime, scrollParams);
                keyScrolling = true;
            } else {
                mKeyScrollSpeed.x = 0.0f;
            }
            if (keyScrolling) {
                if (FApp.VisWorld.TouchInterface == null || !FApp.VisWorld.TouchInterface.FlyingEnabled) {
                    if (Mathf.Abs(mKeyScrollSpeed.x) > FMath.Epsilon) {
                        FApp.VisWorld.ScrollCamera(Vector3.right * mKeyScrollSpeed.x * deltaTime);
                    }
                    if (Mathf.Abs(mKeyScrollSpeed.y) > FMath.Epsilon) {
                        FApp.VisWorld.ScrollCamera(Vector3.forward * mKeyScrollSpeed.y * deltaTime);
                    }
                }
                // Key scrolling takes priority: any stored edge-scroll speed is dropped, so edge
                // scrolling later ramps up again from its minimum.
                mMouseScrollSpeed = Vector3.zero;
            } else {
                mKeyScrollSpeed = Vector3.zero;
            }
            // Mouse scrolling
            bool pushScroll = FApp.PlayerData.PushScroll;
            bool pushScrollDuringDragSelect = FApp.PlayerData.PushScrollDuringDragSelect;
            if (pushScrollDuringDragSelect) {
                pushScroll = true;
            }

            bool mouseScrolling = false;
            // Edge scrolling never runs during key scrolling or a map drag, and it only runs when
            // both edge-scroll settings hold.
            if (!keyScrolling && !mMapDragOn && pushScroll && pushScrollDuringDragSelect) {
                FScrollParams mouseScrollParams = GetMouseScrollParams();

                // The edge band is PushScrollAreaSize pixels thick, measured inward from each
                // screen edge. The pointer is checked against the top and bottom bands first, then
                // the left and right bands, so in a corner both axes speed up.
                if (vMouseSPos.y >= (Futile.Screen.PixelHeight / 2.0f) - FApp.PlayerData.PushScrollAreaSize) {
                    CalculateScrollUp(ref mMouseScrollSpeed, deltaTime, mouseScrollParams);
                    if (FApp.PlayerData.SkewedScroll) {
                        // Skew adds a sideways part in proportion to how far the pointer is from
                        // the centre. For example, x = 480 on a 1920-wide screen gives 480 / 1920
                        // / 2 = 0.125, and this scales the frame time passed to the side ramp.
                        float skew = Mathf.Abs(vMouseSPos.x / Futile.Screen.PixelWidth / 2);
                        if (vMouseSPos.x < 0.0f)
                        {
                            CalculateScrollLeft(ref mMouseScrollSpeed, deltaTime * skew, mouseScrollParams);
                        } else {
                            CalculateScrollRight(ref mMouseScrollSpeed, deltaTime * skew, mouseScrollParams);
                        }
                    }
                    mouseScrolling = true;
                } else if (vMouseSPos.y <= -Futile.Screen.PixelHeight / 2.0f + FApp.PlayerData.PushScrollAreaSize) {
                    CalculateScrollDown(ref mMouseScrollSpeed, deltaTime, mouseScrollParams);
                    if (FApp.PlayerData.SkewedScroll) {
                    	float skew = Mathf.Abs(vMouseSPos.x / Futile.Screen.PixelWidth / 2);
                        if (vMouseSPos.x < 0.0f) {
                            CalculateScrollLeft(ref mMouseScrollSpeed, deltaTime * skew, mouseScrollParams);
                        } else {
                            CalculateScrollRight(ref mMouseScrollSpeed, deltaTime * skew, mouseScrollParams);
                        }
                    }
                    mouseScrolling = true;
                }
                if (vMouseSPos.x < -Futile.Screen.PixelWidth / 2.0f + FApp.PlayerData.PushScrollAreaSize) {
                    CalculateScrollLeft(ref mMouseScrollSpeed, deltaTime, mouseScrollParams);
                    if (FApp.PlayerData.SkewedScroll) {
                    	// This is the same skew, taken on the other axis: the vertical offset
                    	// scales the up or down part of a left or right edge scroll.
                    	float skew = Mathf.Abs(vMouseSPos.y / Futile.Screen.PixelHeight / 2);
                        if (vMouseSPos.y < 0.0f) {
                            CalculateScrollDown(ref mMouseScrollSpeed, deltaTime * skew, mouseScrollParams);
                        } else {
                            CalculateScrollUp(ref mMouseScrollSpeed, deltaTime * skew, mouseScrollParams);
                        }
                    }
                    mouseScrolling = true;
                } else if (vMouseSPos.x > Futile.Screen.PixelWidth / 2.0f - FApp.PlayerData.PushScrollAreaSize) {
                    CalculateScrollRight(ref mMouseScrollSpeed, deltaTime, mouseScrollParams);
                    if (FApp.PlayerData.SkewedScroll) {
                    	float skew = Mathf.Abs(vMouseSPos.y / Futile.Screen.PixelHeight / 2);
                        if (vMouseSPos.y < 0.0f) {
                            CalculateScrollDown(ref mMouseScrollSpeed, deltaTime * skew, mouseScrollParams);
                        } else {
                            CalculateScrollUp(ref mMouseScrollSpeed, deltaTime * skew, mouseScrollParams);
                        }
                    }
                    mouseScrolling = true;
                }
            }

            // The stored speed is kept only while the pointer stays in a band. Leaving the band
            // clears it, so the next edge scroll starts from the minimum speed again.
            if (mouseScrolling) {
                if (FApp.VisWorld.TouchInterface == null || !FApp.VisWorld.TouchInterface.FlyingEnabled) {
                    if (Mathf.Abs(mMouseScrollSpeed.x) > FMath.Epsilon) {
                        FApp.VisWorld.ScrollCamera(Vector3.right * mMouseScrollSpeed.x * deltaTime);
                    }
                    if (Mathf.Abs(mMouseScrollSpeed.y) > FMath.Epsilon) {
                        FApp.VisWorld.ScrollCamera(Vector3.forward * mMouseScrollSpeed.y * deltaTime);
                    }
                }
            } else {
                mMouseScrollSpeed = Vector3.zero;
            }
        }

        return false;
    }
    #endregion

    //--------------------------------------------------------------------------
    #region Scroll
    protected FScrollParams GetMouseScrollParams()
    {
        // Each setting is a 0 to 1 slider mapped onto a fixed range. At 0.5 this gives a start
        // speed of 10, a top speed of 50 and an acceleration of 160 per second.
        float speed = Mathf.Lerp(5.0f, 15.0f, FApp.PlayerData.MouseScrollSpeed);
        float speedMax = Mathf.Lerp(10.0f, 90.0f, FApp.PlayerData.MouseScrollSpeed);
        float accel = Mathf.Lerp(20.0f, 300.0f, FApp.PlayerData.MouseScrollAcceleration);
        return new FScrollParams(speed, speedMax, accel);
    }

    /// <summary>
    /// This uses the same ranges as the mouse version but reads the key settings, so keys and edge
    /// scrolling can be tuned separately.
    /// </summary>
    protected FScrollParams GetKeyScrollParams()
    {
        float speed = Mathf.Lerp(5.0f, 15.0f, FApp.PlayerData.KeyScrollSpeed);
        float speedMax = Mathf.Lerp(10.0f, 90.0f, FApp.PlayerData.KeyScrollSpeed);
        float accel = Mathf.Lerp(20.0f, 300.0f, FApp.PlayerData.KeyScrollAcceleration);
        return new FScrollParams(speed, speedMax, accel);
    }

    protected bool SelectUnitByIndex(int index)
    {
        return false;
    }

    /// <summary>
    /// This is a ramp on the y axis. If the axis is already moving the same way, speed grows by
    /// Acceleration times deltaTime, up to MaxSpeed. Otherwise it jumps straight to MinSpeed, which
    /// also reverses direction at once. For example, with a start speed of 10, acceleration of 160
    /// and a 1/60 s frame, speed rises by about 2.7 per frame and reaches 50 after about a quarter
    /// of a second.
    /// </summary>
    protected void CalculateScrollUp(ref Vector3 v, float deltaTime, FScrollParams scrollParams)
    {
        if (v.y > 0.0f) {
            v.y = Mathf.Min(v.y + scrollParams.Acceleration * deltaTime, scrollParams.MaxSpeed);
        } else {
            v.y = scrollParams.MinSpeed;
        }
    }

    /// <summary>
    /// This mirrors CalculateScrollUp with negative values: the speed stays between -MaxSpeed and
    /// -MinSpeed.
    /// </summary>
    protected void CalculateScrollDown(ref Vector3 v, float deltaTime, FScrollParams scrollParams)
    {
        if (v.y < 0.0f) {
            v.y = Mathf.Max(v.y - scrollParams.Acceleration * deltaTime, -scrollParams.MaxSpeed);
        } else {
            v.y = -scrollParams.MinSpeed;
        }
    }

    /// <summary>
    /// This is the same ramp on the x axis, toward positive values.
    /// </summary>
    protected void CalculateScrollRight(ref Vector3 v, float deltaTime, FScrollParams scrollParams)
    {
        if (v.x > 0.0f) {
            v.x = Mathf.Min(v.x + scrollParams.Acceleration * deltaTime, scrollParams.MaxSpeed);
        } else {
            v.x = scrollParams.MinSpeed;
        }
    }

    /// <summary>
    /// This is the same ramp on the x axis, toward negative values.
    /// </summary>
    protected void CalculateScrollLeft(ref Vector3 v, float deltaTime, FScrollParams scrollParams)
    {
        if (v.x < 0.0f) {
            v.x = Mathf.Max(v.x - scrollParams.Acceleration * deltaTime, -scrollParams.MaxSpeed);
        } else {
            v.x = -scrollParams.MinSpeed;
        }
    }
    #endregion

    //--------------------------------------------------------------------------
    #region Turn On/Off
    public void TurnOff()
    {
        // TurnOff and TurnOn do nothing while the page is off stage, so they cannot show widgets
        // of a page that is not shown.
        if (!OnStage) {
            return;
        }

        // The hide flag is set before any widget is hidden, and TurnOn clears it only after every
        // widget is shown again.
        mHideUI = true;
        TurnOffSummonFX();

        if (FApp.VisWorld != null) {
            FApp.VisWorld.TurnOffHitpointBars();
        }

        Visible = false;

        if (mTable != null) {
            mTable.Show(false);
        }
        if (mMenuNode != null) {
            mMenuNode.Visible = false;
        }
        if (mCardHistoryButton != null) {
            mCardHistoryButton.Visible = false;
        }
        if (mSelfPlayerHand != null) {
            mSelfPlayerHand.Show(false);
        }
        if (mLeftPlayerStatusPanel != null) {
            mLeftPlayerStatusPanel.Show(false);
        }
        if (mEnemyPlayerHand != null) {
            mEnemyPlayerHand.Show(false);
        }
        if (mRightPlayerStatusPanel != null) {
            mRightPlayerStatusPanel.Show(false);
        }
        if (mVisCardHistory != null) {
            mVisCardHistory.Visible = false;
        }
    }

    public void TurnOn()
    {
        if (!OnStage) {
            return;
        }

        Visible = true;

        if (mTable != null) {
            mTable.Show(true);
        }
        if (mMenuNode != null) {
            mMenuNode.Visible = true;
        }
        if (mCardHistoryButton != null) {
            mCardHistoryButton.Visible = true;
        }
        if (mSelfPlayerHand != null) {
            mSelfPlayerHand.Show(true);
        }
        if (mLeftPlayerStatusPanel != null) {
            mLeftPlayerStatusPanel.Show(true);
        }
        if (mEnemyPlayerHand != null) {
            mEnemyPlayerHand.Show(true);
        }
        if (mRightPlayerStatusPanel != null) {
            mRightPlayerStatusPanel.Show(true);
        }
        if (mVisCardHistory != null) {
            mVisCardHistory.Visible = true;
        }

        mHideUI = false;
    }
    #endregion

    //--------------------------------------------------------------------------
    #region Turn Timers
    public static Fix64 GetTurnTimeRemaining()
    {
        // With no world loaded, the result is zero. A negative remaining time is also clamped to
        // zero, so displays never show a count below zero.
        if (FApp.VisWorld == null || FApp.VisWorld.SimWorld == null) {
            return Fix64.Zero;
        }

        return Fix64.Max(FApp.VisWorld.SimWorld.TurnTimeRemaining, Fix64.Zero);
    }
    #endregion

    //--------------------------------------------------------------------------
    #region HandleUpdate
    protected override void HandleUpdate()
    {
        base.HandleUpdate();

        HandleHoverUnitUpdate();

        float deltaTime = Time.deltaTime;
        UpdateNotifications(deltaTime);

        ClosedCardDisplayerProtoCard = null;

        Futile.IsInAGame = true;

        FVisWorld visWorld = FApp.VisWorld;
        // Turn time is counted only for the local player, and only while that player holds the
        // turn.
        if (visWorld != null && visWorld.ControlPlayerID == visWorld.TurnPlayerID) {
            FVisPlayer visPlayer = FApp.VisWorld.GetVisPlayer(visWorld.ControlPlayerID);
            if (visPlayer != null) {
                visPlayer.AddTurnTime((Fix64)Time.deltaTime);
            }
        }

        UpdateDialogBubble(deltaTime);

        // The table, turn button and turn timer are used here without null checks, so they must be
        // created before the first update.
        mTable.Update();

        // The turn button and timer are removed from the scene before the game starts, during
        // pregame, or when the end-turn button is hidden. They are parented again lazily once play
        // begins.
        if (GameStarted == false || ShowEndTurnButton == false || FApp.VisWorld == null || FApp.VisWorld.SimWorld == null || FApp.VisWorld.SimWorld.IsPregame) {
            if (mTurnButton.OnStage) {
                mTurnButton.Unparent();
            }
            if (mTurnTimer.OnStage) {
                mTurnTimer.Unparent();
            }
        } else {
            if (!mTurnButton.OnStage) {
                mTurnButton.SetParent(mUIContainer);
                // The button is docked outside the table's top right only when the table is
                // flipped and the local player is not going right.
                if (!GetControlPlayerGoingRight() && FApp.PlayerData.FlipTable) {
                    mTable.DockOutside(
                        mTurnButton, 
                        FInterface.OuterDock.RightTop,
                        mTable.Size,
                        21.0f,
                        2.0f
                    );
                }
            }
            mTurnButton.Update();

            // We don't add turn timer to the scene if its in start of game tutorial, there is no turn time for the player during the tutorial messages
            if (FApp.VisWorld != null && FApp.VisWorld.SimWorld != null && FApp.VisWorld.SimWorld.TurnTimerEnabled) {
                if (!mTurnTimer.OnStage) {
                    mTurnTimer.SetParent(mUIContainer);
                }
                mTurnTimer.Update();
            } else {
                if (mTurnTimer.OnStage) {
                    mTurnTimer.Unparent();
                }
            }
        }

        UpdateHints();

        // Make sure the blitz objective text is up to date.
        if (FApp.VisWorld != null && FApp.VisWorld.SimWorld != null && FApp.VisWorld.SimWorld.Blitz) {
            FVisPlayer visPlayer1 = FApp.VisWorld.GetVisPlayer(1);
            FVisPlayer visPlayer2 = FApp.VisWorld.GetVisPlayer(2);
            if (visPlayer1 != null && visPlayer1.SimPlayer != null && visPlayer2 != null && visPlayer2.SimPlayer != null) {
                string objectiveText = FLoc.Format(
                    "Blitz.VictoryCondition",
                    FApp.VisWorld.SimWorld.BlitzPoints,
                    visPlayer1.VisibleNameWithGuildTag,
                    visPlayer1.SimPlayer.VictoryPoints,
                    visPlayer2.VisibleNameWithGuildTag,
                    visPlayer2.SimPlayer.VictoryPoints
                );
                UpdateObjective(objectiveText, string.Empty);
            }
        }

        // The end-game wait text gains one dot every 0.5 s and cycles through 0, 1, 2 and 3 dots,
        // so a full cycle takes 2 s. The cycle stops once the wait has timed out.
        if (mEndGameWaitLabel.HasParent && mEndGameWaitTimedOut == false && Time.time - mLastDotUpdate >= 0.5f) {
            ++mNumDots;
            if (mNumDots > 3) {
                mNumDots = 0;
            }
            string endGameText = FLoc.GetString("GameServer.GameEndMessage");
            for (int dotIndex = 0; dotIndex < mNumDots; ++dotIndex) {
                endGameText += ".";
            }
            mEndGameWaitLabel.Text = endGameText;
            mLastDotUpdate = Time.time;
        }

        if (InSummonMode && mSelfPlayerHand != null) {
            bool mouseUp = Input.GetMouseButtonUp((int)EMouseButton.Left);
            if (mSelfPlayerHand.Use3DHand == false) {
                FVisCard selectCard = mSelfPlayerHand.GetCardNode(mSummonCardID);
                if (selectCard != null && selectCard.Dragging) {
                    CheckForPlayAtMouse(mouseUp, true);
                }
            } else {
                FVisCard3D visCard3D = mSelfPlayerHand.GetCardNode3D(mSummonCardID);
                if (visCard3D != null && visCard3D.Dragging) {
                    CheckForPlayAtMouse(mouseUp, true);
                }
            }
        }

        // Do the delayed popup of a unit card info
        if (mPopupCardActive && FApp.VisWorld != null && FApp.VisWorld.SelectedUnits.Count > 0) {
            mPopupCardTimer += Time.deltaTime;
            FVisUnit selectUnit = FApp.VisWorld.SelectedUnits[0];
            if (selectUnit != null) {
                // The card popup appears once the first selected unit has stayed selected for more
                // than 0.7 s, and it appears only once, since it needs mPopupCard to still be
                // null.
                if (mPopupCardTimer > 0.7f && mPopupCard == null) {
                    TurnOnPopupCard(selectUnit);
                }
            }
        }

        // Update victory points display
        if (FApp.VisWorld != null && FApp.VisWorld.SimWorld != null && mVictoryPointNode != null && mVictoryPointNode.OnStage) {
            // Compute the total victory points on the player's team
            int totalVictoryPointsForTeam = 0;
            // This sums the victory points of every player allied with the local player, which
            // includes the local player if IsAlly counts self.
            for (int playerIndex = 0; playerIndex < FApp.VisWorld.NumberPlayers; ++playerIndex) {
                FSimPlayer player = FApp.VisWorld.GetPlayer(playerIndex);
                if (player != null && player.IsAlly(FApp.VisWorld.ControlPlayerID)) {
                    totalVictoryPointsForTeam += player.VictoryPoints;
                }
            }

            // Update the display labels
            if (FApp.VisWorld.SimWorld.RoundLimit <= 0 && FApp.VisWorld.SimWorld.VictoryPoints) {
                mVictoryPointTextLine1.Text = FLoc.GetString("VictoryPoints.Line1");
                mVictoryPointTextLine2.Text = FLoc.Format("VictoryPoints.Line2", totalVictoryPointsForTeam);
            } else if (FApp.VisWorld.SimWorld.RoundLimit > 0 && FApp.VisWorld.SimWorld.VictoryPoints) {
                mVictoryPointTextLine1.Text = FLoc.Format("VictoryPoints.Points", totalVictoryPointsForTeam);
                mVictoryPointTextLine2.Text = FLoc.Format("Rounds.Remaining", FApp.VisWorld.SimWorld.RoundLimit - FApp.VisWorld.SimWorld.RoundCount);
            }
        }

        // The local hand is updated every frame without a check. The enemy hand is updated only
        // while it is on stage.
        mSelfPlayerHand.UpdateLoop();
        if (mEnemyPlayerHand != null && mEnemyPlayerHand.OnStage) {
            mEnemyPlayerHand.UpdateLoop();
        }

        FAssetPreloader.UpdateQueue();

        UpdatePreload();
    }
    #endregion

    private void UpdatePreload()
    {
        if (!FConfigCore.AssetJITPreload) {
            return;
        }

        if (FApp.VisWorld == null || FApp.VisWorld.SimWorld == null) {
            return;
        }

        if (FApp.VisWorld.GameOver) {
            return;
        }

        if (FApp.VisWorld.SimWorld != null && FApp.VisWorld.SimWorld.IsDone) {
            return;
        }

        // The search is throttled to one attempt every 30 frames, and 60 frames after a unit was
        // queued. At most one card or one unit type is queued per attempt, which spreads the
        // loading cost across frames.
        NextPreload--;
        if (NextPreload > 0) {
            return;
        }

        //we search something ocasionally.   Not all big deal if we miss one once in a while.
        //it will get it later
        NextPreload = 30;

        //try each kind one at a time
        if (TryCheckPreloadCards()) {
            return;
        }

        if (TryCheckPreloadBoardUnits()) {
            NextPreload = 60;
            return;
        }
    }

    private bool TryCheckPreloadCards()
    {
        if (!FConfigCore.JITCards) {
            return false;
        }

        if (FApp.VisWorld == null) {
            return true;
        }

        bool done = false;

        // During the local player's turn the local hand is preloaded. Otherwise the enemy hand is
        // preloaded, but only with JITImproved on.
        if (FApp.VisWorld.IsControlPlayersTurn()) {
            done = TryPreloadVisHand(mSelfPlayerHand);
        } else {
            if (FConfigCore.JITImproved) {
                done = TryPreloadVisHand(mEnemyPlayerHand);
            }
        }

        return done;
    }

    private bool TryPreloadVisHand(FVisHand visHand)
    {
        // A missing hand returns true, so this attempt counts as used instead of moving on to
        // units.
        if (visHand == null || visHand.SimPlayer == null || visHand.SimPlayer.Piles == null || visHand.SimPlayer.Piles.Hand == null) {
            return true;
        }

        for (int ii = 0; ii < visHand.SimPlayer.Piles.Hand.Count; ++ii) {
            FSimCard simCard = visHand.SimPlayer.Piles.Hand[ii];
            // Each card prototype is queued once per page, because mPreloadedCards remembers it.
            // Duplicate cards in hand share the same entry.
            if (simCard != null && simCard.ProtoCard != null && !mPreloadedCards.ContainsKey(simCard.ProtoCard)) {
                PreloadCard(simCard.ProtoCard);
                mPreloadedCards[simCard.ProtoCard] = true;
                return true;
            }
        }

        return false;

    }

    private bool TryCheckPreloadBoardUnits()
    {
        bool done = false;

        if (FConfigCore.JITUnits) {
            if(FApp.VisWorld == null || FApp.VisWorld.SimWorld == null) {
                return true;
            }

            //our player always
            if(mSelfPlayerHand != null && mSelfPlayerHand.SimPlayer != null) {
                FSimPlayer player = FApp.VisWorld.SimWorld.GetPlayer(mSelfPlayerHand.SimPlayer.SimID);
                done = TryPreloadUnitsForPlayer(player);
            }

            if(FConfigCore.JITImproved && !done) {
                //possibly other players
                if(mEnemyPlayerHand != null && mEnemyPlayerHand.SimPlayer != null) {
                    FSimPlayer player = FApp.VisWorld.SimWorld.GetPlayer(mEnemyPlayerHand.SimPlayer.SimID);
                    done = TryPreloadUnitsForPlayer(player);
                }
            }
        }

        return done;
    }

    private bool TryPreloadUnitsForPlayer(FSimPlayer player)
    {
        if (player != null) {
            List<FSimUnit> allUnits = player.GetAllSearchableUnits();

            for (int ii = 0; ii < allUnits.Count; ++ii) {
                FSimUnit unit = allUnits[ii];
                FSimProtoUnit protoUnit = null;
                if (unit != null) {
                    protoUnit = unit.ProtoUnit;
                }

                // The unit prototype is marked before its assets are walked, so it is never queued
                // twice.
                if (!mPreloadedUnits.ContainsKey(protoUnit)) {
                    mPreloadedUnits[protoUnit] = true;
                    PreloadProtoUnit(protoUnit);
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Gets all of the assets a unit on board could ask for and queues them to preload
    /// </summary>
    private void PreloadProtoUnit(FSimProtoUnit protoUnit)
    {
        if(protoUnit == null) {
            return;
        }
        Debug.Log("Preloading Unit on board: " + protoUnit.Name);

        FContentWalkResults results = new FContentWalkResults();
        // Board units skip the GameObject tree walk and the cast-card pass. Cards use both, as
        // PreloadCard shows.
        results.WalkIntoGOTrees = false;
        results.CastCardPreloadPass = false;

        FPreloadHelpers.WalkUnit(protoUnit, results);

        //preload the walked out results
        for (int ii = 0; ii < results.mWalkedObjects.Count; ++ii) {
            FContentWalkObject walkedObject = results.mWalkedObjects[ii];
            //Preload any AssetReference that are required.
            if (walkedObject.mType == FContentWalkObject.eType.AssetRef ||
                (walkedObject.mType == FContentWalkObject.eType.SoundRef && FConfigCore.JITSounds) ||
                (walkedObject.mType == FContentWalkObject.eType.Prefab)) {
                FAssetPreloader.QueuePreloadAsset(walkedObject.mReference, FConfigCore.AbAsync);
            }
        }
    }

    private void PreloadCard(FSimProtoCard protocard)
    {
        if (protocard == null) {
            return;
        }

        FContentWalkResults results = new FContentWalkResults();
        results.WalkIntoGOTrees = true;
        results.CastCardPreloadPass = true;

        FPreloadHelpers.WalkSimCard(protocard, results);

        //preload the walked out results
        for (int ii = 0; ii < results.mWalkedObjects.Count; ++ii) {
            FContentWalkObject walkedObject = results.mWalkedObjects[ii];
            //Preload any AssetReference that are required.
            if (walkedObject.mType == FContentWalkObject.eType.AssetRef) {
                FAssetPreloader.QueuePreloadAsset(walkedObject.mReference, FConfigCore.AbAsync);
            }
            if (walkedObject.mType == FContentWalkObject.eType.SoundRef && FConfigCore.JITSounds) {
                FAssetPreloader.QueuePreloadAsset(walkedObject.mReference, FConfigCore.AbAsync);
            }
            if (walkedObject.mType == FContentWalkObject.eType.Prefab) {
                FAssetPreloader.QueuePreloadAsset(walkedObject.mReference, FConfigCore.AbAsync);
            }

        }
    }

    public void ProcessDragNodeForHoverUnit() {

    }

    protected void HandleHoverUnitUpdate()
    {
        FVisUnit tapUnit = null;
        if (!FStage.HackMouseHoverDisable) {
            if (Input.mousePresent && FApp.VisWorld != null) {
                Vector3 location = Vector3.zero;
                // A hover unit is found only when the pointer hits the terrain. Otherwise
                // mHoverUnit is cleared for this frame.
                if (FApp.VisWorld.ConvertScreenPosToTerrainPos(FUtil.mousePosition, out location) == true) {
                    FPoint2 tappedPos = FApp.VisWorld.SimWorld.Map.GetPositionFromFixVector3(FFixedPointHelpers.ToFixVector3(location));
                    RaycastUnits(FUtil.mousePosition);
                    tapUnit = GetTappedVisUnit(tappedPos);
                }
            }
        }
        mHoverUnit = tapUnit;
    }

    //--------------------------------------------------------------------------
    #region Player Info Panel
    public void ShowPlayerInfoPanel(int PlayerID)
    {
        // Calling this again closes the open panel; the player ID is then ignored.
        if (mPanelPlayerInfo != null) {
            mPanelPlayerInfo.Unparent();
            mPanelPlayerInfo = null;
        } else {
            FVisPlayer visPlayer = FApp.VisWorld.GetVisPlayer(PlayerID);
            mPanelPlayerInfo = new FPanelPlayerInfo("PlayerInfoDialog");
            mPanelPlayerInfo.SetParent(mUIContainer);
            mPanelPlayerInfo.SetSocialData(visPlayer.Avatar, visPlayer.VisibleName, visPlayer.GuildName);
            mPanelPlayerInfo.Layout();
        }
    }
    #endregion

    //--------------------------------------------------------------------------
    #region Start/Intro
    //Call from the outside
    public void InitializePanelsAndHands()
    {
        // Letterbox is turned off before the null check, so it is cleared even when there is no
        // world.
        DisableLetterBox(Fix64.Zero);

        if(FApp.VisWorld == null) {
            return;
        }

        mMode = Modes.Normal;

        CreatePlayerStatusPanels();
        if (mLeftPlayerStatusPanel != null && mLeftPlayerStatusPanel.OnStage) {
            mLeftPlayerStatusPanel.Init();
        }
        if (mRightPlayerStatusPanel != null && mRightPlayerStatusPanel.OnStage) {
            mRightPlayerStatusPanel.Init();
        }

        mPlayerTurn.Unparent();
        mPlayerTurnShown = false;

        if (mSelfPlayerHand != null && mSelfPlayerHand.OnStage) {
            mSelfPlayerHand.StartGame(FApp.VisWorld.ControlPlayerID);
        }
        if (mEnemyPlayerHand != null && mEnemyPlayerHand.OnStage) {
            mEnemyPlayerHand.StartGame(FApp.VisWorld.SimWorld.GetEnemyPlayerID(FApp.VisWorld.ControlPlayer));
        }

        if (mObjectivePanel != null) {
            mObjectivePanel.StartGame();
        }

        mTurnButton.StartGame();

        TurnOffNotifyText();

        // Pull the UI faction from the control player's civilization.
        FVisPlayer controlPlayer = FApp.VisWorld.ControlVisPlayer;
        if (controlPlayer != null) {
            // The faction ID is formatted as three digits to build the sprite names. For example,
            // ID 7 gives "Faction007".
            mMenuNodeBackground.SetSprite("MenuNodeBackground.Faction" + controlPlayer.UIFactionID.ToString("D3") + ".png");
            mMenuNodeFrame.SetSprite("MenuNodeFrame.Faction" + controlPlayer.UIFactionID.ToString("D3") + ".png");

            mTurnButton.SetFaction(controlPlayer.UIFactionID);
            mTurnTimer.SetFaction(controlPlayer.UIFactionID);

            mPauseButton.SetBackground("ButtonMenu.Faction" + controlPlayer.UIFactionID.ToString("D3") + ".png");
            mCardHistoryButton.SetBackground("ButtonCardHistory.Faction" + controlPlayer.UIFactionID.ToString("D3") + ".png");
        }

        if (FApp.VisWorld != null && FApp.VisWorld.SimWorld != null && mVictoryPointNode != null) {
            // The victory point node is shown for wave games or for victory point games, and
            // removed otherwise.
            if (FApp.VisWorld.SimWorld.WaveCount > 0 || FApp.VisWorld.SimWorld.VictoryPoints) {
                mVictoryPointNode.SetParent(mUIContainer);
            } else {
                mVictoryPointNode.Unparent();
            }
        }

        if (!mMenuNode.OnStage) {
            mMenuNode.SetParent(mUIContainer);
        }

        if (FApp.ServerGameManager.IsInLobby() && FApp.LastStatsGameType == eStatsGameType.Multiplayer) {
            mHistory.AddChat(FLoc.GetString("MP.Chat.Welcome"), FUI.Colors.UIDisabled);
            mHistory.ChatAllowed = true;
        } else {
            mHistory.ChatAllowed = false;
        }

        // Record playback starts the table at turn 0 because no live turn start arrives.
        if (FApp.VisWorld.SimWorld != null && FApp.VisWorld.SimWorld.IsPlayingRecordGame) {
            mTable.StartTurn(0);
        }

        MarkDirtyRecursive();
    }

    //callback from Visworld when the camera movement is done on level load
    //or record play game start
    public void IntroCamDone()
    {
        bool displayBubbles = !FApp.PlayerData.ReplayingLastLevel || FApp.IsFTUELevel(FApp.PlayerData.LastCampaignLevelSetName);

        if (mHistory != null) {
            mHistory.StartGame();
        }
        // When intro bubbles are shown, IntroDialogDone runs later, after the text finishes.
        // Otherwise it runs right away.
        if (displayBubbles && FApp.VisWorld.IntroBubbleData != null && FApp.VisWorld.IntroBubbleData.Count > 0) {
            DisplayIntroDialog();
            //we wait to do this until the text is done, and then StartGame gets called
        } else {
            IntroDialogDone();
            // The player status is shown here only when the VS screen is skipped.
            if (!GetShowVSScreen()) {
                ShowPlayerStatus();
            }
        }
    }

    public void IntroDialogDone()
    {
        StartVSScreen();
        StartGame();

        bool showVS = GetShowVSScreen();
        if (!showVS) {
            ShowPlayerStatus();
        }
    }

    //Final Call for all the elements are ready and valid stats querying
    public void StartGame()
    {
        // StartGame runs InitializePanelsAndHands again, so that setup must stay safe to run more
        // than once.
        InitializePanelsAndHands();

        GameStarted = true;

        if (FApp.VisWorld != null && FApp.VisWorld.SimWorld != null && FApp.VisWorld.SimWorld.IsPlayingRecordGame && FConfig.HideRecordGameUI == false) {
            mRecordGameControl.SetParent(mUIContainer);
            mRecordGameControl.DockInside(mUIContainer, FInterface.InnerDock.Bottom, 0.0f, FPanelRecordGameControl.cSize.y, 0.0f, 0.0f);
        } else {
            mRecordGameControl.Unparent();
        }
    }

    public void ToggleRecordGameControl()
    {
        if (mRecordGameControl.Parent == null) {
            mRecordGameControl.SetParent(mUIContainer);
            mRecordGameControl.DockInside(mUIContainer, FInterface.InnerDock.Bottom, 0.0f, FPanelRecordGameControl.cSize.y, 0.0f, 0.0f);
        } else {
            mRecordGameControl.Unparent();
        }
    }
    #endregion
}
