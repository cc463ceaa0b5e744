using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TangoSim;

public partial class FPageVisWorld : FUIPage
{
	// -----------------------------------------
	// touch handlers

	public bool HandleWorldTap(FTouch touch)
	{
		if (FApp.VisWorld == null || FApp.VisWorld.ControlPlayer == null)
			return false;

		if (mLetterBoxMode)
		{
			return false;
		}

		bool middleDown = Input.GetMouseButtonDown(FConst.MouseMiddleButton);
		bool rightDown = Input.GetMouseButtonDown(FConst.MouseRightButton);
		bool leftDown = Input.GetMouseButtonDown(FConst.MouseLeftButton);

		Vector3 ptHit;
		Vector3 screenRelativeToGround = touch.RawPosition; // this takes care of the wacky situation where the map is scaled and is bigger/smaller than the screen
		bool ray_hit_ground;
		FApp.VisWorld.ConvertScreenPosToTerrainPos(screenRelativeToGround, out ptHit, out ray_hit_ground);
		var worldMouseTile = FApp.VisWorld.GetTileFromWorldPosition(ptHit);
		RaycastUnits(screenRelativeToGround);
		FVisUnit tappedUnit = GetTappedVisUnit(worldMouseTile, true);
		FVisUnit firstSelectedUnit = null;
		if (FApp.VisWorld.SelectedUnits.Count > 0)
		{
			firstSelectedUnit = FApp.VisWorld.SelectedUnits[0];
		}
		StartTap(touch.RawPosition);

		// Dismiss dialog bubble if cooldown is complete and player taps anywhere.
		if (mDialogBubble != null && mDialogBubble.DialogCooldownComplete)
			DismissDialogBubble(false);

		// Middle button only starts map scrolling; it returns before the game-over check, so the
		// map can still be panned after the game ends.
		if (middleDown)
		{
			mMapDragOn = true;
			mLastMapDragMousePosition = screenRelativeToGround;
			return true;
		}

		// to prevent the player from doing anything after the game is over.
		if (FApp.VisWorld.GameMaybeOver)
			return false;

		// A tap on the world drops a selected hand card unless the player is placing a summon.
		if (InSummonMode == false && mSelfPlayerHand != null)
			mSelfPlayerHand.UnselectCard();

		if (leftDown)
		{
			mTapHandled = false;

			// if currently in select mode (blue reticles)
			if (InSummonMode == true)
			{
				HandleSummon(worldMouseTile);
				return true;
			}
			// else (yellow actions mode)
			else
			{
				// if we are not in forced drag mode and we tapped on a valid unit then drag it around
				if (!FApp.PlayerData.ForceDrag && firstSelectedUnit != null && firstSelectedUnit.PlayerID == FApp.VisWorld.ControlPlayerID && FApp.VisWorld.IsControlPlayersTurn())
				{
					// drag preexisting unit
					FPotentialAction potentialAction = FApp.VisWorld.GetPotentialAction(worldMouseTile);
					// With a unit already selected, a tap on a reachable tile sends the move or
					// spell at once without dragging.
					if (potentialAction != null)
					{
						if (InDragUnitMode == false)
						{
							EnterDragUnitMode(firstSelectedUnit);
						}
						FApp.VisWorld.TakePotentialAction(worldMouseTile, true);
						mDragUnitTiles.Add(worldMouseTile);
						bool moveSent = SendDragUnitCommand();
						if (!moveSent)
						{
							ShowPostDragError(worldMouseTile);
							CancelDragUnitMode();
						}
						
						return true;
					}
					
					// The tap hit no valid target: drag mode is entered only long enough to show
					// the drag error and is then cancelled, and the tap carries on to the unit
					// checks below.
					if (InDragUnitMode == false)
					{
						EnterDragUnitMode(firstSelectedUnit);
					}
					mDragUnitTiles.Clear();
					mDragUnitTiles.Add(worldMouseTile);
					ShowPostDragError(worldMouseTile);
					CancelDragUnitMode();
				}

				// if the tile we are on contains a unit that belongs to us
				if (tappedUnit != null && tappedUnit.IsControlPlayersUnit() && FApp.VisWorld.IsControlPlayersTurn())
				{
					// immediately enter into drag mode
					EnterDragUnitMode(tappedUnit);
					mPopupCardTimer = 0f;
					mPopupCardActive = true;
					mPopupCardPosition = touch.Position;
					return true;
				}

				// if the tile we are on contains a unit regardless of who it belongs to
				if (tappedUnit != null)
				{
					// select it
					TapSelectUnit(tappedUnit, touch.Position);
					return true;
				}

				// only object spawners in front of the ground can be tapped
				float maxSpawnerDistance;
				if (ray_hit_ground)
				{
					maxSpawnerDistance = Vector3.Distance(FApp.VisWorld.Camera.transform.position, ptHit);
				}
				else
				{
					maxSpawnerDistance = float.MaxValue;
				}

				// check if we tapped an object spawner
				if (CheckObjectSpawnerTap(screenRelativeToGround, maxSpawnerDistance))
					return true;

				FApp.VisWorld.PlayTapGroundFX(ptHit, true);
				TurnOnUnitStats();
			}
		}

		// Right click on any unit selects it and shows its card at once; right click elsewhere
		// falls through to deselecting.
		if (rightDown && tappedUnit != null)
		{
			// if the tile we are on contains a unit
			TapSelectUnit(tappedUnit, touch.Position);
			TurnOnPopupCard(tappedUnit);
			return true;
		}

		// Reached when the tap did nothing else, so any selection is cleared.
		if (FApp.VisWorld.SelectedUnits.Count > 0)
		{
			// deselect current unit
			FApp.VisWorld.SelectedUnits[0].PlayDeselectSound();
		}
		FApp.VisWorld.UnselectAllUnits(true);
		DismissDynamicDialog = false;
		StopTap();
		return false;
	}

	protected void TapSelectUnit(FVisUnit tappedUnit, Vector2 touchPos)
	{
		FApp.VisWorld.ClearAllSelection();
		FApp.VisWorld.SelectUnit(tappedUnit, true);
		mPopupCardTimer = 0f;
		mPopupCardActive = true;
		mPopupCardPosition = touchPos;
		mWarnedOnNoAP = false;
		mErrorNotifyID = -1;
	}

	protected bool CheckObjectSpawnerTap(Vector3 screenPoint, float maxDistance)
	{
		// bail and return false if we don't even have our vis world
		if (FApp.VisWorld == null)
			return false;

		//does our vis world have a main camera?
		Camera camera = FApp.VisWorld.Camera;
		if (camera == null)
			return false;

		// create ray from screen pixel point
		Ray ray = camera.ScreenPointToRay(screenPoint);

		//run a raycast in the direction of the ray, targeting the default layer.
		RaycastHit[] allHits = Physics.RaycastAll(ray, 1000, FPhysicsLayers.GetLayerMask(Layers.Default));

		//if we got some targets...
		if (allHits != null)
		{
			//find the right one (since the hit array may or may not be sorted, and we want to find the closest)
			int bestIndex = -1;
			// Starting from maxDistance means hits behind the ground point are ignored; with no
			// ground hit every hit up to the 1000 ray length counts.
			float bestDist = maxDistance;
			for (int i = 0; i < allHits.Length; i++)
			{
				if (allHits[i].distance < bestDist)
				{
					bestDist = allHits[i].distance;
					bestIndex = i;
				}
			}
			// Nothing nearer than maxDistance was hit, so the tap falls through to the ground
			// effect.
			if (bestIndex < 0)
				return false;

			FObjectSpawner spawner = allHits[bestIndex].collider.gameObject.GetComponent<FObjectSpawner>();
			if (spawner != null && spawner.SpawnOnTouch)
			{
				spawner.DoSpawn(allHits[bestIndex].point, allHits[bestIndex].normal);
				return true;
			}
		}

		return false;

	}

	public void HandleWorldMove(FUICollider collider, FTouch touch)
	{
		if (FApp.VisWorld == null)
			return;

		if (mLetterBoxMode)
		{
			return;
		}

		Vector3 ptHit = Vector3.zero;
		FPoint2 worldMouseTile = FPoint2.zero;
		if (FApp.VisWorld != null)
		{
			FApp.VisWorld.ConvertScreenPosToTerrainPos(touch.RawPosition, out ptHit);
			worldMouseTile = FApp.VisWorld.GetTileFromWorldPosition(ptHit);
		}

		if (mMapDragOn && Input.GetMouseButton(FConst.MouseMiddleButton))
		{
			// The map scrolls opposite to the mouse: moving the mouse 100 pixels right scrolls the
			// camera 5 units left.
			Vector3 dif = mLastMapDragMousePosition - FUtil.mousePosition;
			if (FApp.VisWorld.TouchInterface == null || !FApp.VisWorld.TouchInterface.FlyingEnabled)
			{
				FApp.VisWorld.ScrollCamera(Vector3.right * dif.x * 0.05f);
				FApp.VisWorld.ScrollCamera(Vector3.forward * dif.y * 0.05f);
			}

			mLastMapDragMousePosition = FUtil.mousePosition;
		}

		if (mPopupCardActive == true)
		{
			Vector2 dif = touch.RawPosition - mTapStartPosition;
			// Despite the name this is the plain distance, not its square, and is compared to the
			// limit as a distance.
			float distSqToStart = dif.magnitude;
			if (distSqToStart >= FPlayerData.DefaultPopupDistanceLimit)
			{
				TurnOffPopupCard();
			}
		}

		// see if they selected a unit or not
		FVisUnit selectedUnit = FApp.VisWorld.GetSelectedUnit(0);

		//if we're not dragging, but we have a unit selected, and it has no AP left...
		if (InDragUnitMode == false && selectedUnit != null)
		{
			// mWarnedOnNoAP makes the no-AP warning show once per selection; TapSelectUnit clears
			// it again.
			if (mWarnedOnNoAP == false)
			{
				if (selectedUnit.PlayerID == FApp.VisWorld.ControlPlayerID && selectedUnit.PlayerID == FApp.VisWorld.TurnPlayerID)
				{
					if (!Input.GetMouseButton(FConst.MouseRightButton))
					{
						Vector2 dif = touch.RawPosition - mPopupCardPosition;
						float dist = dif.magnitude;
						if (dist >= cDragUnitActivationDistance)
						{
							//we've dragged for long enough that we would normally show the drag graph...
							if (selectedUnit.ActionPoints <= 0)
							{
								//their unit is selected with no AP, so pop up a heads-up notify-text - only once.
								mWarnedOnNoAP = true;
								string name = selectedUnit.VisibleName;
								if (string.IsNullOrEmpty(name) == false)
								{
									ShowError(FLoc.Format("PageGame.DragError.NoAP", name), false);
								}
							}
						}
					}
				}
			}
		}

		// if we are currently in drag mode
		if (InDragUnitMode && mDragUnitTiles.Count > 0)
		{
			// The drag only starts once the pointer has moved cDragUnitActivationDistance from
			// where the tap began, so small jitter while tapping does not pick a target.
			if (mTapMovedEnoughToDrag == false)
			{
				Vector2 dif = touch.RawPosition - mTapStartPosition;
				float distSqToStart = dif.magnitude;
				if (distSqToStart >= cDragUnitActivationDistance)
				{
					mTapMovedEnoughToDrag = true;
				}
			}

			if (mTapMovedEnoughToDrag)
			{
				//determine if this is an actual useful target for the selected unit
				var dragAction = FApp.VisWorld.GetPotentialAction(worldMouseTile);

				// When we hover over a new tile
				if (mLastDragTile != worldMouseTile)
				{
					TurnOffDragNodes();
					TurnOffPopupCard();
					TurnOffRangeFence();

					mLastDragTile = worldMouseTile;

					// if this is our start tile
					if (mDragUnit != null && worldMouseTile == mDragUnit.GetTilePosition())
					{
						FApp.VisWorld.TurnOffRowColumnHighlight();
						TurnOnRangeFence(selectedUnit, worldMouseTile);
					}
					else if (dragAction != null)
					{
						TurnOnDragNodes();
						FApp.VisWorld.TurnOnRowColumnHighlight(worldMouseTile, true, 0);
					}
					else
					{
						FApp.VisWorld.TurnOnRowColumnHighlight(worldMouseTile, false, 0);
					}

					// Only the start tile and one target are ever kept: every earlier target is
					// undone before the new one is added, so mDragUnitTiles never holds a full
					// path.
					if (dragAction != null)
					{
						// clear out everything after the first entry (the first entry is current position)
						for (int i = mDragUnitTiles.Count - 1; i > 0; --i)
						{
							FApp.VisWorld.TakePotentialAction(mDragUnitTiles[i], false);
							mDragUnitTiles.RemoveAt(i);
						}

						// add in the new move
						FApp.VisWorld.TakePotentialAction(worldMouseTile, true);
						mDragUnitTiles.Add(worldMouseTile);
						FApp.SoundManager.PlaySoundSet("UI.Drag.NewTarget");

						if (FConfig.TestRangeIcons && dragAction.IsMove)
						{
							//do we have any NON-move actions at this location?
							Vector3 arcStart = FApp.VisWorld.GetTileCenterPoint(worldMouseTile);
							var nonMoveActionList = FApp.VisWorld.GetNonMoveActionsAtPosition(selectedUnit, worldMouseTile);
							foreach (var action in nonMoveActionList)
							{
								var targetUnit = FApp.VisWorld.GetVisUnit(action.TargetID);
								if (targetUnit != null)
								{
									targetUnit.TurnOnCustomDragSprite("BlackSquare.png", 1f);
									mDragResults.Add(new FVisDragResult(targetUnit));

									var newArc = FUtil.ClonePrefab("Prefabs/UI/AttackIndicatorArc", arcStart);
									var beamRenderer = newArc.GetComponent<FBeamRenderer>();
									Vector3 arcEnd = targetUnit.VisualHead;
									// The arc's midpoint is lifted 0.7 above the target head so
									// the indicator bows upward between the tiles.
									Vector3 midPos = 0.5f * (arcStart + targetUnit.VisualHead); midPos.y = arcEnd.y + 0.7f;

									Vector3 arcLeftToRight = arcEnd - arcStart;

									var spline = FVector3SplineHelper.Create();
									spline.Set(new Vector3[] { arcStart, midPos, arcEnd },
										new float[] { 0, 0.5f, 1f },
										new Vector3[] { 2.0f * Vector3.up, 2.0f * arcLeftToRight, 2.0f * Vector3.down, },
										new Vector3[] { 2.0f * Vector3.up, 2.0f * arcLeftToRight, 2.0f * Vector3.down, });

									List<FBeamPoint> beamPoints = new List<FBeamPoint>();
									int beamPointCount = 20;
									for (int i = 0; i < beamPointCount; ++i)
									{
										// Dividing by count - 1 makes the 20 samples run from 0 to
										// exactly 1, so the first and last points sit on the arc
										// ends.
										beamPoints.Add(new FBeamPoint(spline.Evaluate(i / (float)(beamPointCount - 1)), Color.white, 1f));
									}
									beamRenderer.SetPoints(beamPoints);

									mDragResultGameObjects.Add(newArc);
								}
							}
						}

						if (dragAction.IsMove || worldMouseTile == selectedUnit.GetTilePosition())
						{
							TurnOnRangeFence(selectedUnit, worldMouseTile);
						}
					}
					else
					{
						//path-ended notification: aka, we're not going any further because something illegal.
						if (mDragUnitTiles.Count > 1)
						{
							FApp.SoundManager.PlaySoundSet("UI.Drag.NoTarget");
						}

						// remove everything EXCEPT the first one
						for (int i = mDragUnitTiles.Count - 1; i > 0; --i)
						{
							FApp.VisWorld.TakePotentialAction(mDragUnitTiles[i], false);
							mDragUnitTiles.RemoveAt(i);
						}
					}
				}
			}
		}
	}

	protected bool CheckInRange(bool[,] inRange, int x, int z)
	{
		// Neighbours outside the array count as out of range, so the fence closes along the map
		// border.
		if (x < 0 || z < 0 || x >= inRange.GetLength(0) || z >= inRange.GetLength(1))
		{
			return false;
		}

		return inRange[x, z];
	}

	protected GameObject AddRangeFenceObject(string name, Vector3 pos)
	{
		var newObj = FUtil.ClonePrefab(name, pos);
		mRangeFenceObjects.Add(newObj);
		return newObj;
	}

	protected void TurnOnRangeFence(FVisUnit selectedUnit, FPoint2 tile)
	{
		if (FConfig.TestRangeFence == false)
		{
			return;
		}

		if (selectedUnit == null || FApp.VisWorld == null || FApp.VisWorld.SimWorld == null || FApp.VisWorld.SimWorld.Map == null)
		{
			return;
		}

		int maxRange = selectedUnit.MaximumRange;
		if (maxRange < 1)
		{
			return;
		}

		var map = FApp.VisWorld.SimWorld.Map;
		// The grid is allocated at full map size so CheckInRange can index any neighbour; only the
		// clamped box around the tile is ever filled.
		var inRangeTiles = new bool[map.Size.x, map.Size.z];

		//calculate the subset of the map that needs to be scanned for in-range tiles
		int xMin = Math.Max(tile.x - maxRange, 0);
		int xMax = Math.Min(tile.x + maxRange, map.Size.x - 1);
		int zMin = Math.Max(tile.z - maxRange, 0);
		int zMax = Math.Min(tile.z + maxRange, map.Size.z - 1);
		//scan that sub area to find in-range tiles
		for (int z = zMin; z <= zMax; z++)
		{
			for (int x = xMin; x <= xMax; x++)
			{
				// Range is a diamond, not a square: with maxRange 2 at tile (5,5), tile (6,6) is
				// in (distance 2) but (7,6) is out (distance 3).
				if (tile.ManhattanDistanceTo(x, z) <= maxRange)
				{
					inRangeTiles[x, z] = true;
				}
			}
		}

		//draw the range fence
		for (int z = zMin; z <= zMax; z++)
		{
			for (int x = xMin; x <= xMax; x++)
			{
				if (CheckInRange(inRangeTiles, x, z) == false)
				{
					continue;
				}

				bool north = CheckInRange(inRangeTiles, x, z + 1);
				bool south = CheckInRange(inRangeTiles, x, z - 1);
				bool east = CheckInRange(inRangeTiles, x + 1, z);
				bool west = CheckInRange(inRangeTiles, x - 1, z);
				bool northwest = CheckInRange(inRangeTiles, x - 1, z + 1);
				bool southwest = CheckInRange(inRangeTiles, x - 1, z - 1);
				bool northeast = CheckInRange(inRangeTiles, x + 1, z + 1);
				bool southeast = CheckInRange(inRangeTiles, x + 1, z - 1);


				var pos = FApp.VisWorld.GetTileCenterPoint(x, z);
				pos.y += 0.05f;

				var spotlightObj = FUtil.ClonePrefab("Prefabs/UI/RangeTile", pos);
				mRangeFenceObjects.Add(spotlightObj);

				// Order matters: a tile open on three sides gets a cap, on two adjacent sides a
				// half curve, on one side a straight piece. Testing the straight cases first would
				// draw the wrong piece on tips and corners.
				if (north == false && east == false && south == false)
				{
					AddRangeFenceObject("Prefabs/UI/RangeCap_0", pos);
				}
				else if (south == false && west == false && east == false)
				{
					AddRangeFenceObject("Prefabs/UI/RangeCap_90", pos);
				}
				else if (north == false && west == false && south == false)
				{
					AddRangeFenceObject("Prefabs/UI/RangeCap_180", pos);
				}
				else if (north == false && east == false && west == false)
				{
					AddRangeFenceObject("Prefabs/UI/RangeCap_270", pos);
				}
				else if (south == false && east == false)
				{
					AddRangeFenceObject("Prefabs/UI/RangeHalfCurve_0", pos);
				}
				else if (south == false && west == false)
				{
					AddRangeFenceObject("Prefabs/UI/RangeHalfCurve_90", pos);
				}
				else if (north == false && west == false)
				{
					AddRangeFenceObject("Prefabs/UI/RangeHalfCurve_180", pos);
				}
				else if (north == false && east == false)
				{
					AddRangeFenceObject("Prefabs/UI/RangeHalfCurve_270", pos);
				}
				else if (east == false)
				{
					AddRangeFenceObject("Prefabs/UI/RangeStraight_0", pos);
				}
				else if (south == false)
				{
					AddRangeFenceObject("Prefabs/UI/RangeStraight_90", pos);
				}
				else if (west == false)
				{
					AddRangeFenceObject("Prefabs/UI/RangeStraight_180", pos);
				}
				else if (north == false)
				{
					AddRangeFenceObject("Prefabs/UI/RangeStraight_270", pos);
				}

				// Inner corners are checked on their own, not in the else chain, so one tile can
				// take an edge piece and several inner corners together.
				if (east && south && !southeast)
				{
					AddRangeFenceObject("Prefabs/UI/RangeInnerCorner_45", pos);
				}

				if (west && south && !southwest)
				{
					AddRangeFenceObject("Prefabs/UI/RangeInnerCorner_135", pos);
				}

				if (west && north && !northwest)
				{
					AddRangeFenceObject("Prefabs/UI/RangeInnerCorner_225", pos);
				}

				if (east && north && !northeast)
				{
					AddRangeFenceObject("Prefabs/UI/RangeInnerCorner_315", pos);
				}
			}
		}
	}

	protected void TurnOffRangeFence()
	{
		foreach (var fenceObj in mRangeFenceObjects)
		{
			UnityEngine.Object.Destroy(fenceObj);
		}
		mRangeFenceObjects.Clear();
	}

	// called both when we cancel a tap because it turned into a swipe or pinch
	public void HandleWorldCancel(FUICollider collider, FTouch touch)
	{
		StopTap();
	}

	//called when release on world, regardless of if mouse pointer is still over the world
	public void HandleWorldRelease(FUICollider collider, FTouch touch)
	{
		StopTap();
		TurnOffUnitStats();

		if (FApp.VisWorld == null)
			return;

		if (mLetterBoxMode)
		{
			return;
		}

		// We've ended the game so stop doing anything
		if (FApp.VisWorld.GameMaybeOver)
		{
			mMapDragOn = false;
			return;
		}

		// A tap already handled in the press path ends here so the release does not deselect or
		// resend.
		if (mTapHandled == true)
		{
			return;
		}

		TurnOffPopupCard();

		if (mErrorNotifyID >= 0)
		{
			CancelNotifyText(mErrorNotifyID);
			mErrorNotifyID = -1;
		}

		Vector3 ptHit;
		Vector3 screenRelativeToGround = touch.RawPosition; // this takes care of the wacky situation where the map is scaled and is bigger/smaller than the screen
		FApp.VisWorld.ConvertScreenPosToTerrainPos(screenRelativeToGround, out ptHit);
		var worldMouseTile = FApp.VisWorld.GetTileFromWorldPosition(ptHit);
		RaycastUnits(screenRelativeToGround);
		FVisUnit tappedUnit = GetTappedVisUnit(worldMouseTile, true);

		// released middle mouse while scrolling the map
		if (Input.GetMouseButtonUp(FConst.MouseMiddleButton))
		{
			mMapDragOn = false;
		}
		// released drag button
		else if (InDragUnitMode)
		{
			// if we only have one tile in the drag use cases that implies we didn't actually drag.
			if (mDragUnitTiles.Count > 1)
			{
				bool moveSent = SendDragUnitCommand();
				if (!moveSent)
				{
					ShowPostDragError(worldMouseTile);
					CancelDragUnitMode();
				}
			}
			else
			{
				ShowPostDragError(worldMouseTile);
				if (mTapMovedEnoughToDrag)
				{
					FApp.SoundManager.PlaySoundSet("UI.DragRelease.NoMove");
				}
				CancelDragUnitMode();
			}
		}
		// released NOT in summon mode and on a non-unit
		else if (InSummonMode == false && tappedUnit == null)
		{
			if (FApp.VisWorld.SelectedUnits.Count > 0)
			{
				FApp.VisWorld.SelectedUnits[0].PlayDeselectSound();
				FApp.VisWorld.ClearAllSelection();
			}
		}
	}

	protected bool SendDragUnitCommand()
	{
		if (FApp.VisWorld.SimWorld != null)
		{
			// No drag commands are sent in blitz games.
			if (FApp.VisWorld.SimWorld.Blitz)
				return false;
		}

		if (mDragUnitTiles.Count <= 0)
		{
			return false;
		}

		if (mDragUnit == null)
		{
			return false;
		}

		if (mDragUnit.SimUnit == null)
		{
			return false;
		}

		// With the command queue full the drag is dropped and the selection cleared so the player
		// sees it was refused.
		if (IsAtCommandQueueLimit())
		{
			FApp.VisWorld.ClearAllSelection();
			TurnOffNotifyText();
			CancelDragUnitMode();
			return false; // make the drag notification go away so they know it was rejected (same thing happens if you release the mouse without dragging anywhere)
		}

		if (mDragUnit.HideActionPoints)
		{
			return false;
		}

		// The last entry is the target; with only the start tile left this looks up the unit's own
		// tile.
		FPotentialAction potentialAction = FApp.VisWorld.GetPotentialAction(mDragUnitTiles[mDragUnitTiles.Count - 1]);

		bool moveSent = false;
		if (potentialAction != null && mDragUnit.IsStunned == false)
		{
			if (potentialAction.IsMove)
			{
				if (FApp.MetaManager != null && FApp.VisWorld != null && FApp.VisWorld.SimWorld != null)
				{
					AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientBattleEventMove(
						FApp.MetaManager,
						FApp.VisWorld.SimWorld.GameGuid,
						FApp.VisWorld.ControlPlayerID,
						mDragUnit.ID,
						mDragUnit.ProtoUnitID,
						mDragUnit.SimUnit.Position.x,
						mDragUnit.SimUnit.Position.z,
						potentialAction.Tile.x,
						potentialAction.Tile.z
					);
				}

				FSimCommandMove command = new FSimCommandMove(mDragUnit.ID, potentialAction.Tile);
				FApp.VisWorld.SendSimCommand(command);
				mDragUnit.PlayMoveCommandSound();
				moveSent = true;
			}
			else if (potentialAction.IsPower)
			{
				// A power name holds gear and spell joined by a comma; any other number of parts
				// sends nothing.
				string[] nameParts = potentialAction.PowerName.Split(',');
				if (nameParts.Length == 2)
				{
					FSimCommandUnitSpell command = new FSimCommandUnitSpell(mDragUnit.ID, nameParts[0], nameParts[1], potentialAction.TargetID, potentialAction.Tile);

					if (FApp.MetaManager != null && FApp.VisWorld != null && FApp.VisWorld.SimWorld != null)
					{
						int? targetId = null;
						int? protoUnitIdReference = null;

						int posX = 0;
						int posZ = 0;

						// The analytics id type is always Tile, even when the spell targets a
						// unit.
						var id_type = FSimID.IDTypes.Tile;
						var targetUnit = FApp.VisWorld.SimWorld.GetUnitByID(command.TargetUnitID);
						// A unit target reports the unit's position; otherwise the target tile is
						// reported.
						if (targetUnit != null)
						{
							targetId = targetUnit.ID;
							protoUnitIdReference = targetUnit.ProtoUnitID;
							posX = targetUnit.Position.x;
							posZ = targetUnit.Position.z;
						}
						else
						{
							posX = command.TargetPosition.x;
							posZ = command.TargetPosition.z;
						}

						AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientBattleEventUnitSpell(
							FApp.MetaManager,
							FApp.VisWorld.SimWorld.GameGuid,
							FApp.VisWorld.ControlPlayerID,
							id_type,
							mDragUnit.ID,
							mDragUnit.ProtoUnitID,
							command.GearName,
							command.SpellName,
							targetId,
							protoUnitIdReference,
							mDragUnit.SimUnit.Position.x,
							mDragUnit.SimUnit.Position.z,
							posX,
							posZ
						);
					}

					var spell = mDragUnit.SimUnit.GetSpell(nameParts[0], nameParts[1]);
					mDragUnit.PlaySpellCommandSound(spell);
					FApp.VisWorld.SendSimCommand(command);
					moveSent = true;
				}
			}
		}

		// Selection is cleared whether or not a command went out; drag mode is only left here when
		// one did.
		FApp.VisWorld.ClearAllSelection();
		TurnOffNotifyText();
		if (moveSent)
		{
			TurnOffNotifyText();
			CancelDragUnitMode();
			return true;
		}
		else
		{
			return false;
		}
	}

	public FVisPlayerStatus SelfPlayerStatusPanel
	{
		get { return mLeftPlayerStatusPanel; }
	}

	public FVisPlayerStatus EnemyPlayerStatusPanel
	{
		get { return mRightPlayerStatusPanel; }
	}

	/// <summary>
	/// Returns null when the player owns neither panel, so callers skip the layout.
	/// </summary>
	public FVisPlayerStatus GetStatusPanelForPlayer(FVisPlayer player)
	{
		if (mLeftPlayerStatusPanel.PlayerID == player.ID)
		{
			return mLeftPlayerStatusPanel;
		}
		else if (mRightPlayerStatusPanel.PlayerID == player.ID)
		{
			return mRightPlayerStatusPanel;
		}
		return null;
	}

	public void PlayerDataChanged(FVisPlayer player)
	{
		var panel = GetStatusPanelForPlayer(player);
		if (panel != null)
			panel.Layout(player);

		if (mTable.PlayerID == player.ID && mTable.OnStage == true)
		{
			mTable.Update();
		}

		if (player.SimPlayer.CrystalVanityID > 0)
		{
			player.UpdateCrystals();
		}
	}

	// -------------------------------------------------------------------
	// vis card displayer

	public void ShowVisCardDisplayer(TangoSim.FSimProtoCard card, Vector2 position, bool showPlayButton, bool showExtraOnLeft)
	{
		//Avoid displaying the same card.
		if (ClosedCardDisplayerProtoCard != null && ClosedCardDisplayerProtoCard == card)
		{
			//Set protoCard to null to allow us to show the next one
			ClosedCardDisplayerProtoCard = null;
			return;
		}
		if (card == null || mPopupCardDisplayer != null || FApp.VisWorld == null || FApp.VisWorld.GameOver)
			return;

		if (mSelfPlayerHand != null && mSelfPlayerHand.SelectedCardID != -1)
			mSelfPlayerHand.UnselectCard();

		mPopupCardDisplayer = new FNodeVisCardDisplayer("VisCardDisplayer", card, position, HideVisCardDisplayer, showPlayButton, showExtraOnLeft);
		mPopupCardDisplayer.SetParent(mUIContainer);
	}

	public void HideVisCardDisplayer()
	{
		if (mPopupCardDisplayer == null)
			return;
		// Remembers the closed card so the next request for that same card is ignored.
		ClosedCardDisplayerProtoCard = mPopupCardDisplayer.SimProtoCard;
		FNode.Cleanup(mPopupCardDisplayer);
		mPopupCardDisplayer = null;
	}

	protected void TurnOnPopupCard(FVisUnit visUnit)
	{
		if (visUnit == null || mPopupCard != null)
			return;

		// The unit's card is found by the "Summon" prefix plus the unit name; units with no such
		// card show no popup.
		TangoSim.FSimProtoCard card = TangoSim.FSimProtoCardManager.GetProtoCard("Summon" + visUnit.ProtoUnit.Name);
		if (card == null)
			return;

		if (mSelfPlayerHand.Use3DHand == false)
		{
			mPopupCard = FVisCard.PopupAtPosition(mUIContainer, card, visUnit, mPopupCardPosition, 0, false /*this card can't be played*/, FPageVisWorld.cDefaultNotifyTextMinTimeout, true, true, true); //ignore playability, we're just displaying unit details.
		}
		else
		{
			mPopupCard = FVisCard.PopupAtPosition(mUIContainer, card, visUnit, mPopupCardPosition, 0, false /*this card can't be played*/, FPageVisWorld.cDefaultNotifyTextMinTimeout, true, true, true); //ignore playability, we're just displaying unit details.
		}
		mUIContainer.MarkDirtyRecursive();
		HandToWorldCamera();
	}

	protected void TurnOffPopupCard()
	{
		mPopupCardTimer = 0;
		mPopupCardActive = false;
		if (mPopupCard != null)
		{
			if (mPopupCard.OnStage)
				mPopupCard.Unparent();
			mPopupCard.Dispose();
			mPopupCard = null;
		}
		HandToFontCamera();
	}

	// -----------------------------------------

	public void RaycastUnits(Vector3 screenPosition)
	{
		mRaycaster.GetHits(screenPosition);

		// Results are copied into mRaycastVisUnitResults, replacing the last ray's hits.
		mRaycastVisUnitResults.Clear();
		mRaycastVisUnitResults.AddRange(mRaycaster.VisUnitResults);
	}

	// returns the first unit that can be selected, or null if none of the units should be considered selectable
	public FVisUnit RaycastUnitsSingle(Vector3 screenPosition)
	{
		mRaycaster.GetHits(screenPosition);

		// find us a result that is a unit and is selectable, if we got any
		for (int i = 0; i < mRaycaster.VisUnitResults.Count; ++i)
		{
			if (mRaycaster.VisUnitResults[i].CanSelect())
			{
				return mRaycaster.VisUnitResults[i];
			}
		}

		// if we're here, we didn't find a single object we wanted ...
		return null;
	}

	public void DrawDebugPlane(Plane plane)
	{
		if (DebugPlane != null)
		{
			GameObject.Destroy(DebugPlane);
		}

		DebugPlane = GameObject.CreatePrimitive(PrimitiveType.Plane);
		DebugPlane.name = "DebugPlane";

		// Places the plane at the point on the plane nearest the origin, then turns it to match
		// its normal.
		DebugPlane.transform.position = -plane.normal * plane.distance;

		DebugPlane.transform.rotation = Quaternion.FromToRotation(Vector3.up, plane.normal);

		DebugPlane.transform.scaleTo(.1f, 100, false);
	}
}
