using System.Collections.Generic;
using UnityEngine;
using TangoSim;

public partial class FPageVisWorld : FUIPage
{
    protected void CancelCardBeingDragged()
    {
        if (mSelfPlayerHand != null && mSelfPlayerHand.OnStage)
        {
            if (mSummonCardID >= 0) // Summon card under cursor
            {
                if (mSelfPlayerHand.IsInHand(mSummonCardID)) // If the card is in hand, make it go back
                {
                    mSelfPlayerHand.HideCard(mSummonCardID, false);
                    mSelfPlayerHand.UnselectCard();

                    // Cancel press on all cards, not just selected ones
                    if (FVisCard.CurrentWorldCard != null) // Cancel press on all 2D cards
                    {
                        FVisCard.CurrentWorldCard.CancelPress();
                    }
                    if (FVisCard3D.CurrentWorldCard != null) // Cancel press on all 3D card
                    {
                        FVisCard3D.CurrentWorldCard.CancelPress();
                    }
                    // This clears the touch capture so the released card no longer receives input.
                    Futile.TouchManager.ClearSingleTouchable();
                }
                else // If the card isn't in hand (it was burned off while dragging), make it go away
                {
                    // The card stays visible and fades out after cBaseFade2 instead of snapping
                    // back.
                    mSelfPlayerHand.DelayDestroyCardInPlay(mSummonCardID, cBaseFade2);
                }
            } // Other card under cursor
            else if (mSelfPlayerHand.IsInHand(mSelfPlayerHand.SelectedCardID)) // If the card is in hand, make it go back
            {
                // A drag of a non-summon card that ends here shows the summon error before the
                // card returns.
                mSelfPlayerHand.ShowSummonCardError();
                mSelfPlayerHand.UnselectCard();

                // Cancel press on all cards, not just selected ones
                if (FVisCard.CurrentWorldCard != null) // Cancel press on all 2D cards
                {
                    FVisCard.CurrentWorldCard.CancelPress();
                }
                if (FVisCard3D.CurrentWorldCard != null) // Cancel press on all 3D card
                {
                    FVisCard3D.CurrentWorldCard.CancelPress();
                }
                Futile.TouchManager.ClearSingleTouchable();
            } // If card isn't in hand, make it go away
            else
            {
                mSelfPlayerHand.DelayDestroyCardInPlay(mSelfPlayerHand.SelectedCardID, cBaseFade2);
            }
        }
    }

    public void BackToNormalMode()
    {
        if (InSummonMode)
        {
            CancelSummonMode();
        }
        if (InDragUnitMode)
        {
            CancelDragUnitMode();
        }
    }

    public void CancelSummonMode(float delayDestroy = 0f, bool destroyCard = true)
    {
    	if (FApp.VisWorld == null || FApp.VisWorld.ControlPlayer == null)
    	{
    		return;
    	}
    	if (!InSummonMode)
    	{
    		return;
    	}
    	// The mode is reset before the card is destroyed or returned, so anything called from here
    	// sees Normal mode.
    	mMode = Modes.Normal;
        if (destroyCard)
        {
            if (delayDestroy > 0)
            {
                mSelfPlayerHand.DelayDestroyCardInPlay(mSummonCardID, delayDestroy);
            }
            else
            {
                // Without a delay, CancelCardBeingDragged decides between returning the card to
                // hand and destroying it if it is no longer held.
                CancelCardBeingDragged();
            }
        }
        // The ID is cleared only after the card calls above, because they still need it.
        mSummonCardID = -1;
        mSummonParms = null;
		FApp.VisWorld.RemovePotentialActions(0.2f);
		mDragUnitTiles.Clear();
		mLastDragTile = FPoint2.invalid;
		TurnOffSummonFX();
    	TurnOffSummonText();
        TurnOffUnitStats();
    }

    protected void CreateSummonGhostObject()
    {
    	if (mSummonCardID < 0 || FApp.VisWorld == null || FApp.VisWorld.ControlPlayer == null)
    	{
    		return;
    	}
    	FSimCard playCard = FApp.VisWorld.ControlPlayer.Piles.GetCardByID(mSummonCardID, false, true, false, false);
    	if (playCard == null)
    	{
    		return;
    	}
    	string protoUnitName = playCard.ProtoCard.GetSummonProtoUnit();
    	if (mSummonGhostObject != null)
    	{
    		// If a ghost of the same proto unit already exists it is kept. A different unit type
    		// replaces it.
    		if (mSummonGhostObjectTypeName == protoUnitName)
    		{
    			return;
    		}
    		RemoveSummonGhostObject();
    	}
    	Vector3 summonLoc;
    	FApp.VisWorld.ConvertScreenPosToTerrainPos(FUtil.mousePosition, out summonLoc);
    	if (FCoreUtil.Valid(protoUnitName))
    	{
    		FSimProtoUnit protoUnit = FSimProtoUnitManager.GetProtoUnit(protoUnitName);
    		if (protoUnit != null)
    		{
				bool facingLeft = FApp.VisWorld.IsPlayerGoingLeft(FApp.VisWorld.ControlPlayerID);

    			string idleAnimName = "IdleHappy";
                string idleAnimName2 = "Idle";
                int idleAnimType = FAnimDefManager.GetAnimTypeID(idleAnimName);
    			// Falls back to the plain idle animation when the happy idle is not defined.
    			if (idleAnimType < 0)
    			{
    				idleAnimType = FAnimDefManager.GetAnimTypeID(idleAnimName2);
    			}

                FGOTreeItemInterfaceGhost parms = new FGOTreeItemInterfaceGhost();
				parms.PlayerColor = FApp.VisWorld.GetPlayerColor(FApp.VisWorld.ControlPlayerID);
				parms.PlayerColorB = FApp.VisWorld.GetPlayerColorB(FApp.VisWorld.ControlPlayerID);
				parms.IsLeftFacing = facingLeft;

				// Add vanity suffix to parms
				FVisPlayer visPlayer = FApp.VisWorld.GetVisPlayer(FApp.VisWorld.ControlPlayerID);
				if (visPlayer != null)
				{
					parms.VanitySuffix = visPlayer.GetUnitVanitySuffix(protoUnit);
				}


    			FGOTreeInstance ghostInstance = FGOTreeManager.Build(
					FClientInfoHelpers.GetClientInfo(protoUnit).GOTreeName,
    				parms,
    				FRandom.Generic,
    				Vector3.zero,
    				idleAnimType,
    				0);
    			// If the tree fails to build, no ghost is set and the type name stays empty, so
    			// the next call tries again.
    			if (ghostInstance == null || ghostInstance.Base == null)
    			{
    				return;
    			}

    			mSummonGhostObject = new FGameObjectWrapper(ghostInstance.Base, false, ghostInstance.BasePrefab, Vector3.zero);
				if (mSummonGhostObject.GO != null)
				{
					Collider[] colliders = mSummonGhostObject.GO.GetComponentsInChildren<Collider>();
					for (int index = 0; index < colliders.Length; index++)
					{
						// Colliders are disabled so the preview does not take part in physics or
						// raycasts while it follows the cursor.
						colliders[index].enabled = false;
					}
					Vector3 left = FApp.VisWorld.GetFaceEnemyDirection(FApp.VisWorld.ControlPlayerID);
					mSummonGhostObject.GO.transform.forward = left;
					// Facing comes from the enemy direction, which overrides the left-facing flag
					// for the root transform.
					mSummonGhostObject.GO.transform.rotation = Quaternion.LookRotation(left);
				}

    			mSummonGhostObjectTypeName = protoUnitName;
    		}
    	}
    }

    protected void RemoveSummonGhostObject()
    {
    	if (mSummonGhostObject != null)
    	{
            mSummonGhostObject.Dispose();
    		mSummonGhostObject = null;
			// Blue is neither of the tints used below, so the next TurnOnSummonFX always applies a
			// tint to a newly built ghost.
			mLastGhostSummonColor = Color.blue;
    	}
    	mSummonGhostObjectTypeName = "";
    }

    protected void TurnOnSummonFX(bool ok, Vector3 worldPosition)
    {
    	CreateSummonGhostObject();
    	if (FApp.VisWorld != null)
    	{
    		FPoint2 tile = FApp.VisWorld.GetTileFromWorldPosition(worldPosition);
			FApp.VisWorld.TurnOnSummonHighlight(FApp.VisWorld.ControlPlayer, tile, ok);
    	}
		Color color = Color.black;
        if (ok)
        {
            if (mSummonGhostObject != null && mSummonGhostObject.GO != null)
            {
                color = Color.black;
                // The tint is only re-applied when it changes, which avoids a recursive material
                // walk on every update.
                if (mLastGhostSummonColor != color)
                {
                    mLastGhostSummonColor = color;
                    mSummonGhostObject.GO.SetMaterialTintColorRecursive(color);
                }
            }
        }
        else
        {
            if (mSummonGhostObject != null && mSummonGhostObject.GO != null)
            {
                color = Color.red;
                if (mLastGhostSummonColor != color)
                {
                    mLastGhostSummonColor = color;
                    mSummonGhostObject.GO.SetMaterialTintColorRecursive(color);
                }
            }
        }
    	// The position is set after the tint so that a ghost created in this call is placed right
    	// away.
    	if (mSummonGhostObject != null && mSummonGhostObject.GO != null && mSummonGhostObject.GO.transform != null)
		{
			mSummonGhostObject.SetPosition(worldPosition);
		}
    }

    protected void TurnOffSummonFX()
    {
        RemoveSummonGhostObject();
		if (FApp.VisWorld != null)
    	{
    		FApp.VisWorld.TurnOffRowColumnHighlight();
    	}
    }

	public void EnterDragUnitMode(FVisUnit visUnit)
	{
		if (FApp.VisWorld == null)
		{
			return;
		}

		if (visUnit == null)
		{
			return;
		}

		if (visUnit.Selected == false)
		{
			FApp.VisWorld.ClearAllSelection();
			FApp.VisWorld.SelectUnit(visUnit, true);
		}
		else
		{
			FApp.VisWorld.CreatePotentialActions(visUnit, FRandom.Generic, true);
		}
		TurnOffNotifyText();
		mDragUnit = visUnit;
		mMode = Modes.DragUnit;
		mDragUnitTiles.Clear();
		mLastDragTile = FPoint2.invalid;
		// The drag path always starts with the unit's own tile, so a count of 1 later means no
		// further tiles were collected.
		mDragUnitTiles.Add(mDragUnit.GetTilePosition());
	}

	public void CancelDragUnitMode()
	{
		if (FApp.VisWorld == null)
		{
			return;
		}

		if (InDragUnitMode == false)
		{
			// We don't need to cancel, so don't bother
			return;
		}

    	mMode = Modes.Normal;

        // Need to unhighlight move tiles if this unit is unselected
        if(!mDragUnit.Selected)
        {
            FApp.VisWorld.RemovePotentialActions(0.2f);
            TurnOffRangeFence();
        }
        mDragUnit = null;
		mDragUnitTiles.Clear();
		mLastDragTile = FPoint2.invalid;
        TurnOffDragNodes();
        // This runs even when the unit stays selected, because the row and column highlight
        // belongs to the drag only.
        FApp.VisWorld.TurnOffRowColumnHighlight();
	}

    public void TurnOnDragNodes()
    {
        // Previous results are cleared without turning off their nodes, so TurnOffDragNodes must
        // run first if nodes are shown.
        mDragResults.Clear();

        // With no unit on the last drag tile, no preview nodes are shown.
        FVisUnit targetVisUnit = FApp.VisWorld.GetUnitByTile(mLastDragTile, true);
        if (targetVisUnit == null)
            return;

        FApp.VisWorld.GetDragResults(mDragUnit, targetVisUnit, mDragResults);
        for (int index = 0; index < mDragResults.Count; index++)
        {
            if (mDragResults[index].OverallChange != 0 || mDragResults[index].ConvertKO) // We don't need to display no-ops, but we need to signal every case of convert KO
            {
                mDragResults[index].VisUnit.TurnOnDragNode(mDragResults[index].HitpointChange, mDragResults[index].ArmorChange, mDragResults[index].ConvertKO);
            }
        }
    }

    public void AddVisCardHistoryAttack(FVisUnit attacker, FVisUnit victim, int damageAmount, bool willTriggerRevenge)
    {
        if (mVisCardHistory != null)
        {
            mVisCardHistory.AddAttackOutput(attacker, victim, damageAmount, willTriggerRevenge);
        }

        // A revenge warning hint is signalled only when the attack will trigger revenge.
        if (willTriggerRevenge && FApp.VisWorld != null && FApp.VisWorld.DynamicHints != null)
        {
            FApp.VisWorld.DynamicHints.SignalHintsMessage("AvoidRevenge", attacker, victim);
        }
    }

    public void TurnOffDragNodes()
    {
        for (int index = 0; index < mDragResults.Count; index++)
        {
            mDragResults[index].VisUnit.TurnOffDragNode();
        }
        mDragResults.Clear();

        for (int i = 0; i < mDragResultGameObjects.Count; ++i)
        {
            GameObject.Destroy(mDragResultGameObjects[i]);
        }
        mDragResultGameObjects.Clear();
    }

    protected void AddHistoryEntry(int playerID, string text)
    {
        if (FApp.VisWorld != null && mHistory != null)
		{
            // Muting hides other players' entries only, and the local player's entries always
            // show.
            if (mHistory.MutedOn && playerID != FApp.VisWorld.ControlPlayerID)
            {
                return; // they are muted
            }
			FVisPlayer player = FApp.VisWorld.GetVisPlayer(playerID);
			if (player != null)
			{
                string fullText = "<color hex='" + FUtil.HexFromColor(FApp.VisWorld.GetPlayerUIColor1(player.ID)) + "'>" + player.FriendlyNameWithGuildTag + ": </color>" +
					"<color hex='00e0ff'>" + text + "</color>";
				mHistory.AddOutput(fullText);
			}
		}
    }

    public void HandlePlayerTakeDrawBurnDamage(FVisPlayer player, int damage)
    {
        TurnOnNotifyText(player.ID, FLoc.Format("PageGame.DrawBurn.Damage", damage), true);
    }

    // Returns how long to wait before continuing
    public float HandlePlayedCard(FVisPlayer visPlayer, int cardID, FVisCommandPlayedCard command, bool earlyExit)
    {
        float waitTime = 0f;
        if (visPlayer == null || visPlayer.SimPlayer == null)
        {
            return waitTime;
        }
        FSimCard playedCard = visPlayer.SimPlayer.Piles.GetCardByID(cardID, true, true, true, true);
        if (playedCard == null)
        {
            return waitTime;
        }
        FSimProtoCard protoCard = FSimProtoCardManager.GetProtoCard(playedCard.ProtoCardID);
        if (protoCard == null)
        {
            return waitTime;
        }

        List<FVisUnit> targetUnits = new List<FVisUnit>();
        foreach (FSimID target in command.Targets)
        {
            if (target.IDType != FSimID.IDTypes.Unit)
            {
                continue;
            }
            FVisUnit targetUnit = FApp.VisWorld.GetVisUnit(target.ID);
            if (targetUnit != null)
            {
                targetUnits.Add(targetUnit);
            }
        }
        // Only unit targets are listed in the card history, and any other target ID types are
        // ignored.
        mVisCardHistory.AddPlayedCardOutput(protoCard, FApp.VisWorld.ControlPlayerID == visPlayer.ID, targetUnits);

        if (mSelfPlayerHand != null && mSelfPlayerHand.VisPlayer == visPlayer)
        {
            // In a recorded game the card is animated instead of removed, and the caller waits the
            // minimum notify time.
            if (FApp.VisWorld.SimWorld.IsPlayingRecordGame)
            {
                mSelfPlayerHand.AnimPlayCard(command);
                waitTime = cDefaultNotifyTextMinTimeout;
            }
            else
            {
                mSelfPlayerHand.RemoveCard(cardID, false);
                // A live play by the local player returns zero wait, and any blocking is handled
                // by the delayed ForceFinish below.
                waitTime = 0f;
                float unblockTime = 1.2f;
                if (playedCard.ProtoCard.ClientInfo != null && playedCard.ProtoCard.ClientInfo.CardPlayedAnimTime > 0f)
                {
                    unblockTime = playedCard.ProtoCard.ClientInfo.CardPlayedAnimTime;
                }
                // The unblock fraction is applied only when it is strictly between 0 and 1. For
                // example, a 1.2s animation with 0.5 unblocks after 0.6s; a value of 0 or 1 keeps
                // the full time.
                if (playedCard.ProtoCard.ClientInfo != null && playedCard.ProtoCard.ClientInfo.CardPlayedUnblockPercent > 0f && playedCard.ProtoCard.ClientInfo.CardPlayedUnblockPercent < 1f)
                {
                    unblockTime *= playedCard.ProtoCard.ClientInfo.CardPlayedUnblockPercent;
                }
                // With earlyExit, the command's sub-step is force-finished after unblockTime
                // through the hand's action queue, so the next command can start before the card
                // animation ends.
                if (earlyExit && command != null)
                {
                    FEntityActionSequence finishSequence = new FEntityActionSequence(new FEntityAction[]{
                        new FEntityActionDelay(unblockTime, false),
                        new FEntityActionCallMethod((() => {
                            command.SubStep.ForceFinish(command, 3);
                        }), false),
                    });
                    mSelfPlayerHand.AddAction(finishSequence);
                }
            }
        }
        else if (mEnemyPlayerHand != null && mEnemyPlayerHand.VisPlayer == visPlayer)
        {
            mEnemyPlayerHand.AnimPlayCard(command);
            waitTime = cDefaultNotifyTextMinTimeout;
        }
        return waitTime;
    }

    // Empty string indicates no problems
    public string GetPostDragError(FPoint2 tile)
    {
        if (FApp.VisWorld == null || FApp.VisWorld.SimWorld == null || FApp.VisWorld.SimWorld.Map == null ||
            mDragUnit == null)
        {
            return string.Empty;
        }

        // Dropping a unit back on its own tile is never an error.
        if (mDragUnit.GetTilePosition() == tile)
        {
            return string.Empty;
        }

        if (FApp.VisWorld.SimWorld.Map.IsOnMap(tile) == false)
        {
            // Off-map drops report an error only when the world enables it, and otherwise they are
            // accepted silently.
            if (FApp.VisWorld.ErrorOnOffMapDrag)
            {
                return FLoc.Format("PageGame.DragError.CannotMoveOffMap", mDragUnit.VisibleName);
            }
            else
            {
                return string.Empty;
            }
        }

        FVisUnit victimVisUnit = FApp.VisWorld.GetUnitByTile(tile, true);
        int baseDistance = mDragUnit.GetTilePosition().ManhattanDistanceTo(tile);
        bool validPath;
        int pathingDistance = mDragUnit.GetPathingDistance(tile, out validPath);

        // The order matters: KO, stun and action points are checked before any movement rule, so
        // those messages take priority.
        if (mDragUnit.IsKO)
        {
            return FLoc.Format("PageGame.DragError.KO", mDragUnit.VisibleName);
        }
        else if (mDragUnit.IsStunned)
        {
			return FLoc.Format("PageGame.DragError.Stunned", mDragUnit.VisibleName);
		}
		else if (mDragUnit.ActionPoints <= 0 && mDragUnit.MaximumActionPoints > 0)
        {
            // Signal the no action points hint for the touch screen tutorial
            if (FApp.VisWorld != null && FApp.VisWorld.DynamicHints != null)
            {
                FApp.VisWorld.DynamicHints.SignalHintsMessage("NoActionPoints", mDragUnit);
            }
			return FLoc.Format("PageGame.DragError.NoAP", mDragUnit.VisibleName);
		}
		else if (mDragUnitTiles.Count == 1 && mDragUnit.ProtoUnit.Moveable)
		{
			if (mDragUnit.IsRooted)
			{
				return FLoc.Format("PageGame.DragError.Rooted", mDragUnit.VisibleName);
			}
			else if (baseDistance > mDragUnit.MoveRange)
			{
				return FLoc.Format("PageGame.DragError.CannotMoveThatFar", mDragUnit.VisibleName);
			}
			else if (victimVisUnit != null && baseDistance <= mDragUnit.MoveRange)
			{
				if (baseDistance == 1 && mDragUnit.MinimumRange > 0)
				{
                    if (FApp.VisWorld != null && FApp.VisWorld.DynamicHints != null)
                    {
                        FApp.VisWorld.DynamicHints.SignalHintsMessage("TooCloseToAttack", mDragUnit);
                    }
					return FLoc.Format("PageGame.DragError.RangedHeroTooCloseToAttack", mDragUnit.VisibleName);
				}
				else
				{
					return FLoc.Format("PageGame.DragError.TileBlocked", mDragUnit.VisibleName);
				}
			}
			else if (validPath && pathingDistance > mDragUnit.MoveRange)
			{
				return FLoc.Format("PageGame.DragError.CannotMoveThatFar", mDragUnit.VisibleName);
			}
			else if (victimVisUnit != null)
			{
				return FLoc.Format("PageGame.DragError.TileBlocked", mDragUnit.VisibleName);
			}
			else if (validPath == false)
			{
				return FLoc.Format("PageGame.DragError.CannotReachTile", mDragUnit.VisibleName);
			}
        }
        return string.Empty;
    }

    public void ShowPostDragError(FPoint2 tile)
    {
        string errorText = GetPostDragError(tile);
        if (string.IsNullOrEmpty(errorText) == false)
        {
			TurnOnNotifyText(errorText, true, cDefaultNotifyTextMinTimeout, 5f, false);
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoPostDragError(FApp.MetaManager, "PostDragError", tile, errorText);
        }
    }

    public void TurnOnNotifyText(int playerID, string v, bool addToHistory)
    {
		if (FApp.VisWorld == null)
		{
			return;
		}
		FVisPlayer visPlayer = FApp.VisWorld.GetVisPlayer(playerID);
		if (visPlayer == null)
		{
			return;
		}
        // Players with no name get no prefix, only the empty colour tag.
        string teamPrefix = string.IsNullOrEmpty(visPlayer.FriendlyNameWithGuildTag) ? string.Empty : visPlayer.FriendlyNameWithGuildTag + ": ";
        string text = "<color hex='" + FUtil.HexFromColor(FApp.VisWorld.GetPlayerUIColor1(visPlayer.ID)) + "'>" + teamPrefix + "</color>" + v;
        TurnOnNotifyText(text, false, cDefaultNotifyTextMinTimeout, 5f, addToHistory);
    }

	// Returns the ID of the notify entry
	public int TurnOnNotifyText(string v, bool isError, float minTimeout, float timeout, bool addToHistory)
	{
        // Returns -1 when status text is hidden, and nothing is queued.
        if (FApp.VisWorld != null && FApp.VisWorld.ShowStatusText == false)
		{
			return -1;
		}

		FNotifyTextEntry newEntry = new FNotifyTextEntry(mNextNotifyID, v, isError, addToHistory, minTimeout, timeout);
		mNotifyQueue.Add(newEntry);
		// IDs only increase, so each queued entry has a distinct ID and a cancel removes at most
		// one.
		mNextNotifyID++;
		return newEntry.ID;
	}

	protected void TurnOnNotifyText(FNotifyTextEntry entry)
	{
		if (mNotifyNode == null || mNotifyText == null)
		{
			return;
		}
		if (FApp.VisWorld != null && FApp.VisWorld.ShowStatusText == false)
		{
			return;
		}
		mCurrentNotifyEntry = entry;
		mNotifyText.Text = entry.Text;
		if (entry.IsError)
		{
			mNotifyText.Color = FColorNames.Get("UIError");
		}
		else
		{
			mNotifyText.Color = FColorNames.Get("UIEmphasis");
		}
		// The node is attached if detached. In both branches pending tweens are dropped so a new
		// notice restarts its animation.
		if (mNotifyNode.OnStage == false)
		{
			mNotifyNode.SetParent(mUIContainer);
			mNotifyNode.RemoveAllActions();
		}
		else
		{
			mNotifyNode.RemoveAllActions();
		}

        if (FVisHand.IsFakeDragPlatform())
        {
            // On fake-drag platforms the notice sits outside the table, on top when going right or
            // when the table is flipped.
            if (GetControlPlayerGoingRight() || FApp.PlayerData.FlipTable)
            {
                mNotifyNode.DockOutside(mTable, OuterDock.TopCenter, mNotifyNodeSize);
            }
            else
            {
                mNotifyNode.DockOutside(mTable, OuterDock.BottomLeft, mNotifyNodeSize);
            }
        }
        else
        {
			// Move 126 pixels while the objective panel is shown
			int moveUpFor2016ObjectivePanel = 0;
			if (mObjectivePanel.OnStage)
			{
				// The offset is negative because it moves the node up.
				moveUpFor2016ObjectivePanel = -18 * 7;
			}

            if (GetControlPlayerGoingRight())
            {
                mNotifyNode.DockInside(mUIContainer, InnerDock.BottomCenter, mNotifyNodeSize, 0, moveUpFor2016ObjectivePanel);
            }
            else
            {
                mNotifyNode.DockInside(mUIContainer, InnerDock.TopCenter, mNotifyNodeSize, 0, moveUpFor2016ObjectivePanel);
            }
        }
		// The alpha and scale tweens run together. Scale overshoots to 1.55 and then settles back
		// to 1.
		mNotifyNode.AddAction(new FEntityActionTweenPropertyToFloat(cBaseFade, "Alpha", mNotifyNode.Alpha, 1, GoEaseType.ELASTIC_OUT));

		mNotifyNode.AddAction(new FEntityActionSequence(new FEntityAction[]{
			new FEntityActionTweenPropertyToFloat(cBaseFade, "Scale", mNotifyNode.Scale, 1.55f, GoEaseType.ELASTIC_OUT),
			new FEntityActionTweenPropertyToFloat(cBaseFade2, "Scale", 1.55f, 1, GoEaseType.CUBIC_OUT)}));
		// The timeout restarts for each shown entry, and UpdateNotifications measures from here.
		mNotifyTimout = 0;
        // Error notices are never written to the history log.
        if (entry.IsError == false && mHistory != null && entry.AddToHistory)
        {
            mHistory.AddOutput(entry.Text);
        }
	}

    public void TurnOffNotifyText()
    {
    	// The entry is cleared even when the node is not shown, so the queue can move to the next
    	// entry.
    	mCurrentNotifyEntry = null;
    	if (mNotifyNode == null || mNotifyNode.Parent == null)
    	{
    		return;
    	}
		mNotifyNode.RemoveAllActions();
		mNotifyNode.AddAction(new FEntityActionTweenPropertyToFloat(cBaseFade, "Alpha", mNotifyNode.Alpha, 0, GoEaseType.CUBIC_OUT));
		mNotifyNode.AddAction(new FEntityActionSequence(new FEntityAction[]{
			new FEntityActionTweenPropertyToFloat(cBaseFade, "Scale", mNotifyNode.Scale, 0, GoEaseType.CUBIC_OUT),
			new FEntityActionCallMethod((() => {
				// The node is detached only after the fade and shrink finish.
				mNotifyNode.Unparent();
			}), false),
		}));
		mNotifyTimout = 0;
    }

	public void CancelNotifyText(int id)
	{
		if (mCurrentNotifyEntry != null && mCurrentNotifyEntry.ID == id)
		{
			TurnOffNotifyText();
		}
		else
		{
			for (int index = 0; index < mNotifyQueue.Count; index++)
			{
				if (mNotifyQueue[index].ID == id)
				{
					mNotifyQueue.RemoveAt(index);
					break;
				}
			}
		}
	}

	protected void LoadNextNotifyText()
	{
		if (mNotifyQueue != null && mNotifyQueue.Count > 0)
		{
			// Entries with no valid text are still removed from the queue, so they are skipped
			// rather than shown.
			if (FCoreUtil.Valid(mNotifyQueue[0].Text))
			{
				TurnOnNotifyText(mNotifyQueue[0]);
			}
			// The head entry is removed whether or not it was shown, which keeps the queue moving.
			mNotifyQueue.RemoveAt(0);
		}
		else
		{
			TurnOffNotifyText();
		}
	}

	protected void UpdateNotifications(float deltaTime)
	{
		if (mCurrentNotifyEntry != null)
		{
			mNotifyTimout += deltaTime;

			// If there are more things in queue, close the existing one at Min timeout, otherwise use the max timeout
			float minThingToCheck = mCurrentNotifyEntry.MaxTimeout;
			if (mNotifyQueue.Count > 0)
			{
				minThingToCheck = mCurrentNotifyEntry.MinTimeout;
			}
			if (mNotifyTimout >= minThingToCheck)
			{
				LoadNextNotifyText();
			}
		}
		else if (mNotifyQueue.Count > 0)
		{
			LoadNextNotifyText();
		}
	}

    public void TurnOnSummonText(string v)
    {
        if (FApp.VisWorld != null && FApp.VisWorld.ShowStatusText == false)
		{
			return;
		}
		if (mSummonTextNode == null || mSummonText == null)
		{
			return;
		}

        // Count each unique string sent to TurnOnSummonText
        if (!mSummonTextHistory.ContainsKey(v)) {
            // Each distinct string is counted once for the life of this page, and repeats are not
            // counted.
            mSummonTextHistory[v] = true;
            ++FFont.DF_GlobalCounter;
        }

		mSummonText.Text = v;
		mSummonText.Color = FColorNames.Get("UIEmphasis");
		if (mSummonTextNode.OnStage == false)
		{
			mSummonTextNode.SetParent(mUIContainer);
		}
        mSummonText.MarkDirtyRecursive();

        if (FVisHand.IsFakeDragPlatform())
        {
            if (GetControlPlayerGoingRight() || FApp.PlayerData.FlipTable)
            {
                mSummonTextNode.DockOutside(mTable, OuterDock.TopCenter, mNotifyNodeSize);
            }
            else
            {
                mSummonTextNode.DockOutside(mTable, OuterDock.BottomLeft, mNotifyNodeSize);
            }
        }
        else
        {
			// Move 126 pixels while the objective panel is shown
			int moveUpFor2016ObjectivePanel = 0;
			if (mObjectivePanel.OnStage)
			{
				moveUpFor2016ObjectivePanel = -18 * 7;
			}

            if (GetControlPlayerGoingRight())
            {
                mSummonTextNode.DockInside(mUIContainer, InnerDock.BottomCenter, mNotifyNodeSize, 0, moveUpFor2016ObjectivePanel);
            }
            else
            {
                mSummonTextNode.DockInside(mUIContainer, InnerDock.TopCenter, mNotifyNodeSize, 0, moveUpFor2016ObjectivePanel);
            }
        }

        // Earlier tweens are dropped before new ones are added, so repeated calls restart the
        // pop-in cleanly.
        mSummonTextNode.RemoveAllActions();
		mSummonTextNode.AddAction(new FEntityActionTweenPropertyToFloat(cBaseFade, "Alpha", mSummonTextNode.Alpha, 1, GoEaseType.ELASTIC_OUT));

		mSummonTextNode.AddAction(new FEntityActionSequence(new FEntityAction[]{
			new FEntityActionTweenPropertyToFloat(cBaseFade, "Scale", mSummonTextNode.Scale, 1.55f, GoEaseType.ELASTIC_OUT),
			new FEntityActionTweenPropertyToFloat(cBaseFade2, "Scale", 1.55f, 1, GoEaseType.CUBIC_OUT)}));
    }

    public void TurnOffSummonText()
    {
    	if (mSummonTextNode == null)
    	{
    		return;
    	}
		mSummonTextNode.RemoveAllActions();
		mSummonTextNode.AddAction(new FEntityActionTweenPropertyToFloat(cBaseFade, "Alpha", mSummonTextNode.Alpha, 0, GoEaseType.CUBIC_OUT));
		mSummonTextNode.AddAction(new FEntityActionSequence(new FEntityAction[]{
			new FEntityActionTweenPropertyToFloat(cBaseFade, "Scale", mSummonTextNode.Scale, 0, GoEaseType.CUBIC_OUT),
			new FEntityActionCallMethod((() => {
				mSummonTextNode.Unparent();
			}), false),
		}));
    }

    public void EnableWorldCollider(bool enable)
    {
        if (mWorldCollider == null)
        {
            return;
        }
        if (enable && !mWorldCollider.OnStage)
        {
            mWorldCollider.SetParent(mUIContainer);
            // The collider is moved to the bottom so other UI in the container sits above it.
            mWorldCollider.MoveToBottom();
        }
        else if (!enable && mWorldCollider.OnStage)
        {
            mWorldCollider.Unparent();
        }
    }


	public void AddTaunt(int playerID, string tauntName)
	{
		if (FApp.VisWorld == null)
		{
			return;
		}

        if (mHistory != null && mHistory.MutedOn && playerID != FApp.VisWorld.ControlPlayerID)
        {
            return; // they are muted
        }

		FVisPlayer visPlayer = FApp.VisWorld.GetVisPlayer(playerID);
		if (visPlayer == null || visPlayer.SimPlayer == null)
		{
			return;
		}

        string tauntNameStringCode = "Taunt.VisibleName." + tauntName;
        // The taunt is logged before the forced-open check, so it always reaches the history even
        // when no bubble is shown.
        AddToHistoryLog(playerID, FLoc.GetString(tauntNameStringCode, false), false);

        if (mHistory.ForceStayOpen)
        {
            // The history log is forced open, so no bubbles above the players' heads
            return;
        }

		FDialogBubbleData data = new FDialogBubbleData();
		data.SimIDs = new List<FSimID>();
		data.SimIDs.Add(visPlayer.SimPlayer.SimID);
		// Taunt bubbles last 2 seconds. The string code is passed unresolved, while the log above
		// uses the localised text.
		data.Duration = 2.0f;
        data.Text = tauntNameStringCode;
        data.Taunt = true;
		QueueDialogBubbleData(data);
	}

	public void AddToHistoryLog(int playerID, string v, bool showLog)
	{
		if (mHistory == null)
		{
			return;
		}
		if (FApp.VisWorld == null)
		{
			return;
		}
		FVisPlayer visPlayer = FApp.VisWorld.GetVisPlayer(playerID);
		if (visPlayer == null)
		{
			return;
		}
		string fullText = "<color hex='" + FUtil.HexFromColor(FApp.VisWorld.GetPlayerUIColor1(visPlayer.ID)) + "'>" + visPlayer.FriendlyNameWithGuildTag + ": </color>" + v;
		// Lines are written in white with the name coloured by the player's UI colour. The log
		// only opens when showLog is set.
		mHistory.AddOutput(fullText, Color.white, false);
		if (showLog)
		{
			mHistory.TurnOn(true, true);
		}
	}

	public void AddToHistoryLog(FVisUnit visUnit, string v, bool showLog)
	{
		if (mHistory == null)
		{
			return;
		}
		if (FApp.VisWorld == null)
		{
			return;
		}
		if (visUnit == null)
		{
			return;
		}
		FVisPlayer visPlayer = FApp.VisWorld.GetVisPlayer(visUnit.PlayerID);
		if (visPlayer == null)
		{
			return;
		}
		// Unit lines use the unit's visible name, coloured by its owner's colour.
		string fullText = "<color hex='" + FUtil.HexFromColor(FApp.VisWorld.GetPlayerUIColor1(visPlayer.ID)) + "'>" + visUnit.VisibleName + ": </color>" + v;
		mHistory.AddOutput(fullText, Color.white, false);
		if (showLog)
		{
			mHistory.TurnOn(true, true);
		}
	}

	public void AddToHistoryLog(string v, bool showLog)
	{
		if (mHistory == null)
		{
			return;
		}
		mHistory.AddOutput(v, Color.white, false);
		if (showLog)
		{
			mHistory.TurnOn(true, true);
		}
	}

    public virtual void HandleHistoryScreenCollider(FUICollider collider, FTouch touch)
    {
		mHistory.TurnOff();
    }

    public void TurnOnHistoryScreenCollider()
    {
    	// This puts the collider on screen so a touch outside the history closes it through
    	// HandleHistoryScreenCollider.
    	mHistoryScreenCollider.SetParent(mUIContainer);
    }

    public void TurnOffHistoryScreenCollider()
    {
		mHistoryScreenCollider.Unparent();
    }

	/// <summary>
	/// This overload defaults showHistory to true, whereas the player overload defaults it to
	/// false.
	/// </summary>
	public void ShowChat(int playerID, string v, bool showHistory = true)
	{
		if (mHistory == null)
		{
			return;
		}
		if (FApp.VisWorld == null)
		{
			return;
		}
		FVisPlayer visPlayer = FApp.VisWorld.GetVisPlayer(playerID);
		if (visPlayer == null)
		{
			return;
		}
		ShowChat(visPlayer, v, showHistory);
	}

	public void ShowChat(FVisPlayer fromPlayer, string v, bool showHistory = false)
	{
		if (mHistory == null || fromPlayer == null)
		{
			return;
		}

		AddToHistoryLog(fromPlayer.ID, v, showHistory);

        // Chat bubbles are skipped while the history log is forced open, matching taunts.
        if (!mHistory.ForceStayOpen)
        {
            DisplayChatBubbleForPlayer(fromPlayer, v);
        }
	}
}
