/*
 * Displays one fusion station in a scrollable list as a tile with a background, a uses count, a
 * remaining-time strip, a fuse button and sometimes the shard's icon. SetStation binds a station
 * and subscribes to its completion event, and Layout then picks what to show by testing the
 * station's state in the order ready, complete, fusing, other. While the tile is on stage, a
 * per-frame update refreshes the countdown and gem cost. The button opens a fast-forward dialog
 * while fusing or requests collection once fusion is complete, and a successful collect result
 * opens the rewards page.
 */
using System;
using TangoSim;
using UnityEngine;

public class FFusionStationItem : FUIScrollListItemButton
{ 
    protected FUICollider mCollider;
    protected FSprite mBG;
    protected FSprite mLock;
    protected FLabel mUsesLabel;
    protected FSprite mTimeRemainingBG;
    protected FLabel mTimeRemainingLabel;
    protected FUIButton mFuseButton;
    protected FSprite mIcon;
    protected bool mHighlighted;
    protected FFusionStation mFusionStation;
    protected bool mFusionCollected;

    /// <summary>
    /// Alpha is zero, so the flash tweens only the additive RGB tint.
    /// </summary>
    public static readonly Color HintTint = new Color(0.5f, 0.7f, 0.5f, 0f);

    public FFusionStationItem()
        : base("FusionStation")
	{
		mCollider = new FUICollider(Name + ".PageStoreItem.Collider");
		mCollider.SetParent(this);
		mCollider.ExpandToFill(this);

        mBG = new FSprite(Name + ".PageStoreItem.Background", "BlackSquare.png");
        mBG.SetParent(this);

        mLock = new FSprite(Name + ".PageStoreItem.Background", "BlackSquare.png");
        mLock.SetParent(this);
        mLock.ExpandToFill(this);
        mLock.SetVisibleRecursive(false);

        mUsesLabel = new FLabel(Name + ".PageStoreItem.UsesLabel", "DefaultStyleLight", string.Empty, 32);
        mUsesLabel.SetParent(this);
        mUsesLabel.Justify(FNode.Sides.Bottom, FNode.Sides.CenterY);
        
        // The time strip is built unparented; Layout attaches it to the background only while the
        // station is fusing.
        mTimeRemainingBG = new FSprite("Name + .PageStoreItem.TimeRemainingBG", "BlackSquare.png");

        mTimeRemainingLabel = new FLabel(Name + ".PageStoreItem.TimeRemainingLabel", "DefaultStyleLight", string.Empty, 36);
        mTimeRemainingLabel.Color = FUI.Colors.UIEmphasis;
        mTimeRemainingLabel.Justify(FNode.Sides.Bottom, FNode.Sides.CenterY);
        mTimeRemainingLabel.SetParent(mTimeRemainingBG);

        mFuseButton = FUI.Buttons.AllocateStandardButton2("FusionStationItem.FuseButton", HandleFuseButton);
        mFuseButton.SetParent(this);
        mFuseButton.HighlightFXScale = 0.8f;

        mHighlighted = false;

        // The icon is created detached, and Layout parents it only when collect feedback is shown.
        mIcon = new FSprite("Crate.png");
        
        // No station is bound yet, so this first layout shows the generic error text on the
        // button.
        Layout();
        MarkDirtyRecursive();
    }

    #region									// USAGE AND ACCESS METHODS
	public FFusionStation FusionStation { get { return mFusionStation; } }

	public void SetStation(FFusionStation station)
	{
        mFusionStation = station;
        // Unsubscribing first keeps a single handler when the same station is bound more than
        // once.
        station.FusionCompleteEvent -= HandleFusionComplete;
        station.FusionCompleteEvent += HandleFusionComplete;
        Layout();
	}
	#endregion

	#region                                 // AUTO LAYOUT METHODS
	public override void SelfResizeExtents()
	{
		// Resizing needs constraints and a successful extent calculation; otherwise size and
		// position stay as they were.
		if (HasConstraints() == false)
		{
			return;
		}

		if (CalculateExtents() == false)
		{
			return;
		}

		var r = Extents;

		// The item takes the size and centre of the computed extents and is then laid out again at
		// that size.
		ItemSize = r.size;
		Position = r.center;

		Layout();
	}

	public override void Layout()
	{        
        // The background is 1.1 times the item width wide and 0.9 of that tall: a 200-wide item
        // gets a 220 by 198 background.
        float width = ItemSize.x * 1.1f;
        float height = width;
        float progressBarHeight = 96.0f;

        mBG.DockInside(this, InnerDock.Center, new Vector2(width, width * 0.9f));
        mFuseButton.DockOutside(this, OuterDock.Bottom, new Vector2(width, 100.0f), 0.0f, 20.0f);
        mUsesLabel.DockInside(this, InnerDock.Bottom, height, progressBarHeight, 0.0f, 16.0f);

        // Each pass starts from a default state: the icon is detached and the fuse button is
        // attached, enabled and unhighlighted. The branches below then detach or change what the
        // station's state needs.
        mIcon.Unparent();
        mFuseButton.SetParent(this);
        mFuseButton.Enable(true, false);
        mFuseButton.TurnOffHighlight();

        bool displayCollectFeedback = false;

        // Without a station or its proto, the tile shows only the generic error text on the
        // button.
        if (mFusionStation == null || mFusionStation.ProtoFusionStation == null)
        {
            mFuseButton.SetText(FLoc.GetString("FusionStation.Error.Generic", false));
            mUsesLabel.Unparent();
        }
        else
        {
            var shard = TangoSim.FSimProtoCardManager.GetProtoCard(mFusionStation.ShardName);

            // The states are tested in order, so a station reporting ready takes this branch even
            // if other state flags are also set.
            if (mFusionStation.ReadyToUse)
            {
                mBG.SetSprite("BlackSquare.png");
                // A ready station shows no fuse button; its text is still set below while it is
                // detached.
                mFuseButton.Unparent();

                // Zero uses shows the lock overlay. Further down, -1 uses removes the uses label
                // and any other count is written into it.
                if (mFusionStation.Uses == 0) {
					mFuseButton.SetText(FLoc.GetString("Fusion.Error.Station.NoUse s", false));
                    mLock.SetVisibleRecursive(true);
				}
                else {
					mFuseButton.SetText(FLoc.GetString("FusionStation.ReadyToUse", false));
                    mLock.SetVisibleRecursive(false);
				}

                if (mFusionStation.Uses == -1)
                {   
                    mUsesLabel.Unparent();
                }
                else
                {
                    mUsesLabel.Text = FLoc.Format("FusionStation.Uses", mFusionStation.Uses);
                    mUsesLabel.SetParent(this);
                }

                mTimeRemainingBG.Unparent();
            }
            else if (mFusionStation.FusionComplete)
            {
                if (string.IsNullOrEmpty(mFusionStation.ShardName) == false)
                {
                    // An unknown shard ends the layout here, before the time strip is detached.
                    if (shard == null)
                        return;

                    mFuseButton.SetText(FLoc.Format("FusionStation.Collect"));
                    mFuseButton.TurnOnHighlight();
                    
                    mBG.SetSprite("BlackSquare.png");
                    mUsesLabel.Unparent();
                    displayCollectFeedback = true;                    
                }                

                mTimeRemainingBG.Unparent();
            }
            else if (mFusionStation.IsFusing)
            {
                mFuseButton.SetText(FLoc.Format("FusionStation.IsFusing", FLoc.GetString("ProtoCard.VisibleName." + mFusionStation.ShardName, false)));

                // Remaining seconds are rounded up before formatting, so 12.2 seconds left is
                // formatted as 13.
                TimeSpan timeSpan = mFusionStation.EndTime - DateTime.UtcNow;
                float secondsUntilComplete = (float)timeSpan.TotalSeconds;
                string timeLeft = FGameUtil.LocalizedTimeIntervalToShortString((float)Math.Ceiling(secondsUntilComplete), 3, false, 1, 1, 1, 2, 1);
                int gemCost = mFusionStation.GetFusionFastForwardGemCost(FApp.PlayerMeta);
                mFuseButton.SetText(FLoc.Format("FusionStation.FinishNowCost", gemCost));

                mTimeRemainingLabel.Text = FLoc.Format("FusionStation.TimeRemaining", timeLeft);

                mBG.SetSprite("BlackSquare.png");
                mUsesLabel.Unparent();

                // The strip is reparented only when it is not already under the background, so
                // repeated layouts while fusing leave it in place.
                if (mTimeRemainingBG.Parent != mBG)
                {
                    mTimeRemainingBG.SetParent(mBG);
                }

                // The strip is 40 narrower than the background and 50 tall, docked to the
                // background's bottom with offsets 0 and 20.
                mTimeRemainingBG.DockInside(mBG, InnerDock.Bottom, width - 40.0f, 50.0f, 0.0f, 20.0f);
                mTimeRemainingLabel.ExpandToFill(mTimeRemainingBG);                
                

                displayCollectFeedback = true;                
            }
            else
            {
                mTimeRemainingBG.Unparent();
                mFuseButton.SetText(FLoc.GetString("FusionStation.Error.Generic", false));

                if (mFusionStation.Uses == -1)
                {
                    mUsesLabel.Unparent();
                }
                else
                {
                    mUsesLabel.Text = FLoc.Format("FusionStation.Uses", mFusionStation.Uses);
                    mUsesLabel.SetParent(this);
                }
            }

            
            // Icon feedback is shown both when collection is possible and while fusing, but only
            // when the shard's proto card is found.
            if (displayCollectFeedback)
            {
                if (shard == null) {
					return;
				}

                mIcon.SetParent(this);
				// The icon is sized at 80 percent of the default card icon size and falls back to
				// the crate sprite when the shard has no icon.
				mIcon.DockInside(this, InnerDock.Center, FVisCard.cDefaultIconSize * 0.8f);


				if (string.IsNullOrEmpty(shard.Icon) == false)
				{
					mIcon.SetSprite(shard.Icon);
				}
				else
				{
					mIcon.SetSprite("Crate.png");
				}

				// Moving the icon to the bottom keeps it under the tile's other children, and
				// clearing its actions stops a pulse left by an earlier layout.
				mIcon.MoveToBottom();
				mIcon.RemoveAllActions();

                if(mFusionStation.IsFusing)
                {
                    // While fusing, a repeat with a count of -1 wraps a sequence that tweens the
                    // icon's alpha between 1 and 0.25 and back, two seconds each way.
                    FEntityActionRepeat nActionRepeat = new FEntityActionRepeat(-1,
					new FEntityActionSequence(
						new FEntityActionSpawn(
							new FEntityActionTweenPropertyToFloat(2.0f, "Alpha", 1.0f, 0.25f, GoEaseType.QuadInOut)
						),
						new FEntityActionSpawn(
							new FEntityActionTweenPropertyToFloat(2.0f, "Alpha", 0.25f, 1.0f, GoEaseType.QuadInOut)
						)
					)
					);

					mIcon.AddAction(nActionRepeat);
                }
            }     
        }
	}
	#endregion

	#region                                 // ENTITY (ADD, REMOVE) METHODS
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();				

		// Removing before adding keeps a single per-frame handler if the item is added to the
		// stage more than once.
		Futile.Instance.RemoveSignalUpdate(HandleUpdate);
		Futile.Instance.AddSignalUpdate(HandleUpdate);

        // Fuse actions on the deck builder page trigger a relayout; this subscription is removed
        // again when the item leaves the stage.
        FApp.HUD.PageDeckBuilder.AddFuseActionEvent(HandleFuseEvent);
    }

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		Futile.Instance.RemoveSignalUpdate(HandleUpdate);

        FApp.HUD.PageDeckBuilder.RemoveFuseActionEvent(HandleFuseEvent);
    }
	#endregion

	#region                                 // UPDATE methods
    public void HandleFuseEvent()
    {
        Layout();
    }

	protected override void HandleUpdate()
	{
		base.HandleUpdate();

		if (mFusionStation == null) {
			return;
		}
		
		if (mFuseButton == null) {
			return;
		}

        // Only the countdown label and gem-cost text are refreshed each frame; state changes wait
        // for a relayout from the fuse or completion events.
        if(mFusionStation.IsFusing)
        {
            TimeSpan timeSpan = mFusionStation.EndTime- DateTime.UtcNow;
            float secondsUntilComplete = (float)timeSpan.TotalSeconds;
            string timeLeft = FGameUtil.LocalizedTimeIntervalToShortString((float)Math.Ceiling(secondsUntilComplete), 3, false, 1, 1, 1, 2, 1);
            int gemCost = mFusionStation.GetFusionFastForwardGemCost(FApp.PlayerMeta);
            mFuseButton.SetText(FLoc.Format("FusionStation.FinishNowCost", gemCost));

            mTimeRemainingLabel.Text = FLoc.Format("FusionStation.TimeRemaining", timeLeft);
        }
	}

    public void HandleFusionComplete()
    {
        Layout();
    }
    #endregion

    #region									// FEEDBACK methods
    protected void DoFastForward(string stationGUID)
    {
    }
	#endregion

	#region                                 // UI EVENT HANDLERS
	protected void HandleFuseButton(FUIButton button, FTouch touch)
    {
        if (mFusionStation == null)
        {
			FApp.SoundManager.PlaySoundSet("UIFail");
            return;
        }

        // While fusing, the button offers to finish early for gems; the dialog message combines
        // the shard's visible name with the button's current cost text.
        if (mFusionStation.IsFusing)
        {
			FApp.SoundManager.PlaySoundSet("UIFail");

			var fuseCard = FSimProtoCardManager.GetProtoCard(mFusionStation.ShardName);
            if (fuseCard == null) {
				return;
			}

            if(FApp.PlayerMeta == null) {
				return;
			}

			string message = String.Format(FLoc.GetString("FusionStation.FinishNowDescription", false), FLocUtil.VisibleName(fuseCard), mFuseButton.Text);

            // Seconds to skip are computed once, rounded up, when the dialog opens; the gem cost
            // is read again when the player confirms.
            int secondsToFastForward = Mathf.CeilToInt((float)(mFusionStation.EndTime - DateTime.UtcNow).TotalSeconds);

            Action buyCallback = delegate ()
            {
                // Recomputing the cost here makes the gem check use the cost at the moment of
                // confirmation rather than when the dialog opened.
                int gemCost = mFusionStation.GetFusionFastForwardGemCost(FApp.PlayerMeta);

                // check if user has enough gems
                if (FApp.PlayerMeta.Gems >= gemCost)
                {
                    // Proceed with fast forward
                    FApp.MetaManager.CallFuseFastForward(mFusionStation.StationGUID, secondsToFastForward, null);
                }
                else
                {

                    // When gems fall short, a yes/no dialog offers the gem store; this callback is
                    // passed in two argument slots of that dialog.
                    Action leaderboardButtonCallback = delegate ()
                    {
                        FApp.HUD.PageBlade.GoToBuyGemsPage();                        
                    };

                    FApp.HUD.OpenYesNoDialog(
                        FLoc.GetString("FusionStation.NotEnoughGems", false),
                        FLoc.GetString("FusionStation.GoToStorePrompt", false),
                        FLoc.GetString("YesButton", false), leaderboardButtonCallback,
                        FLoc.GetString("NoButton", false),
                        null,
                        leaderboardButtonCallback,
                        null,
                        FUIPage.TransitionStyles.Fade,
                        FPageOkDialog.AndroidBackButtonType.Button1);                    
                }
            };

            FApp.HUD.OpenFusionFFDialog(
                FLoc.GetString("FusionStation.FinishNowTitle", false),
                message, 
                FLoc.GetString("YesButton", false), 
                buyCallback, 
                FLoc.GetString("CancelButton", false),
                null,
                null, 
                null, 
                mFusionStation.StationGUID,
                FUIPage.TransitionStyles.Fade,
                FPageOkDialog.AndroidBackButtonType.Button1);
        }
        else if (mFusionStation.FusionComplete)
        {
			FApp.SoundManager.PlaySoundSet("UIButton");

			// Collection is requested with HandleCollectResult as the callback, and the tile is
			// laid out again at once, before the result arrives.
			FApp.MetaManager.CallFuseCollect(mFusionStation.ShardName, mFusionStation.StationGUID, HandleCollectResult);
            Layout();
        }
        else
        {
			FApp.SoundManager.PlaySoundSet("UIFail");
		}
    }

    protected void HandleCollectResult(FMetaCommand command, FMetaCommandResult result)
    {
        // Each check returns silently, so another command type, missing player data or an unknown
        // shard shows nothing.
        FMetaCommandFuseCollect collectCommand = command as FMetaCommandFuseCollect;
        if (collectCommand == null) {
			return;
		}

        if(FApp.PlayerMeta == null) {
			return;
		}

        FSimProtoCard shardProto = FSimProtoCardManager.GetProtoCard(collectCommand.ShardName);
        if (shardProto == null) {
			return;
		}

        if (result.WasSuccessful())
        {
			FApp.SoundManager.PlaySoundSet("UIButton");

			FApp.HUD.PageRewards.ClearRewards();

            
            string stationProtoVisibleName = string.Empty;

            // The station is looked up by the command's GUID to build a station-specific title; if
            // any piece is missing, the generic collect title is used instead.
            if (string.IsNullOrEmpty(collectCommand.StationGUID) == false)
            {
				FFusionStation station = FApp.PlayerMeta.GetFusionStation(collectCommand.StationGUID);
				if (station != null && station.ProtoFusionStation != null) {
					stationProtoVisibleName = FLoc.GetString("FusionStation.VisibleName." + station.ProtoFusionStation.Name, false);
				}
			}
            
            if(string.IsNullOrEmpty(stationProtoVisibleName))
            {
                FApp.HUD.PageRewards.SetupDisplay(FLoc.GetString("FusionStation.Collect", false), "Good");
            }
            else
            {
				FApp.HUD.PageRewards.SetupDisplay(FLoc.Format("FusionStation.Collect.Specific", stationProtoVisibleName), "Good");
			}

			// The rewards page, cleared and titled above, receives one unit of the collected shard
			// and hides its stats before being pushed.
			FApp.HUD.PageRewards.AddFusionCollect(collectCommand.ShardName, 1);
			FApp.HUD.PageRewards.ShowStats = false;
			FApp.HUD.PushPage(FApp.HUD.PageRewards, true, false);
		}
		else
		{
			FApp.SoundManager.PlaySoundSet("UIFail");
		}
	}

    public void Flash()
    {
        // Existing tweens on the item are killed and the tint is zeroed first, so repeated calls
        // do not stack flashes.
        Go.killAllTweensWithTarget(this);

		AdditiveTintColor = new Color(0, 0, 0, 0);
        // The tint ping-pongs between zero and HintTint over one second per leg, with -1 given as
        // the iteration count.
        GoTween tween = new GoTween(this, 1.0f, new GoTweenConfig().colorProp("AdditiveTintColor", HintTint).setIterations(-1, GoLoopType.PingPong));
        Go.addTween(tween);        
    }

    public void ClearFlash()
    {
        // Stopping the tweens alone would leave whatever tint was current, so the tint is reset to
        // zero.
        Go.killAllAbstractTweensWithTarget(this);
		AdditiveTintColor = new Color(0, 0, 0, 0);
    }
	#endregion

	#region                                 // MODIFIER METHODS
	public override void SetParentContainerCollider(FUICollider parentCollider)
	{
		// The parent container collider is forwarded to this item's own collider, when there is
		// one.
		if (mCollider != null) {
			mCollider.SetParentContainerCollider(parentCollider);
		}
	}
    #endregion
}
