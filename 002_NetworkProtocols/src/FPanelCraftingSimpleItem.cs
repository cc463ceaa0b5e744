/*
 * UI tile for one crafting station slot. The constructor builds the child nodes. Layout(size)
 * stores the size and rebuilds the tile from the station's state: no station, complete, crafting,
 * or idle. Later re-layouts from events and collection reuse that stored size, so Layout must run
 * once before they do. While the tile is on stage, HandleUpdate refreshes the countdown and the
 * completed-count badge every frame. Presses go through DoCraftButton, which calls the owner's
 * callback, opens a finish-now dialog, or collects the result.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Text;

public class FPanelCraftingSimpleItem : FNode
{
  protected FUIButton mBackground;
  protected FGameObjectNode mHighlight;
  protected FVisCard mVisCard;
  protected FSprite mIcon;
  protected FCraftingStation mCraftingStation;
  protected Action<FPanelCraftingSimpleItem> mButtonPressAction;
  protected FLabel mCraftingTextTop;
  protected FLabel mCraftingTimeLeftLabel;
  protected FLabel mCraftingTextBottom;
  protected FSprite mNewBackground;
  protected FLabel mNewText;
  protected Vector2 mSize = Vector2.zero;
  /// <summary>
  /// Starts at -1 and is not read anywhere in this class.
  /// </summary>
  public int CraftingSlot = -1;

  public FPanelCraftingSimpleItem(Action<FPanelCraftingSimpleItem> buttonPressAction)
    : base("CraftingStation")
  {
    mBackground = new FUIButton(this.Name + ".Background");
    mBackground.SetBackground("CraftingBackgroundEmpty.png");
    mBackground.SetForeground("OpenPackBorder2.png");
    // Releasing the background button is the input hook wired here, and it routes through
    // HandleCraftButton to DoCraftButton.
    mBackground.AddHandleRelease(HandleCraftButton);
    mBackground.SetParent(this);

    // Created unparented; EnableHighlight attaches it and DisableHighlight detaches it.
    mHighlight = new FGameObjectNode("Prefabs/UI/FXChestsHighlight");

    // The card view and the generic icon are both left unparented here. Layout and AddStation
    // choose which one sits inside the background.
    mVisCard = new FVisCard(Name + ".VisCard", null, FVisCard.Modes.Self, FVisCard.DetailModes.Full, false);

    mIcon = new FSprite(Name + ".Icon", "GenericCard.png");

    // Create label for the top of the card.
    mCraftingTextTop = new FLabel(Name + ".CraftingTextTop", "DefaultStyleStroke",
      FLoc.GetString("CraftingPanel.Simple.Title"), 36, true, true, false);
    mCraftingTextTop.SetParent(mBackground);
    mCraftingTextTop.Color = FColorNames.Get("UITitle");

    mCraftingTextTop.Justify(FNode.Sides.Top, FNode.Sides.CenterY);

    // Create label for the middle of the card.
    mCraftingTimeLeftLabel = new FLabel(Name + ".CraftingTextOpenNow", "DefaultStyleStroke",
      FLoc.GetString("CraftingStation.FinishNow"), 24, true, true, false);
    mCraftingTimeLeftLabel.Color = FColorNames.Get("UIBody");
    mCraftingTimeLeftLabel.SetParent(mBackground);

    // Create label for the btm of the card.
    mCraftingTextBottom = new FLabel(Name + ".CraftingTextBottom", "DefaultStyleStroke",
      string.Empty, 36, true, true, false);
    mCraftingTextBottom.Color = FColorNames.Get("UIBody");
    mCraftingTextBottom.SetParent(mBackground);

    // The HUD allocates the badge label and its background. Only the background is attached now,
    // and UpdateCount detaches it again when no station is complete.
    FApp.HUD.AllocateNewCount(Name + ".New", out mNewText, out mNewBackground);
    mNewBackground.SetParent(this);

    mButtonPressAction = buttonPressAction;
  }

  public FUICollider Collider
  {
    // Null-safe accessor: it returns null if the background button was never created.
    get { return mBackground != null ? mBackground.Collider : null; }
  }

  public bool Enabled { get; protected set; }

  public FCraftingStation CraftingStation
  {
    get { return mCraftingStation; }
  }

  public void SetStation(FCraftingStation station)
  {
    mCraftingStation = station;

    // Removing before adding keeps at most one handler on the station's event when SetStation is
    // called again with the same station.
    if (station != null)
    {
      station.CraftingCompleteEvent -= HandleCraftingComplete;
      station.CraftingCompleteEvent += HandleCraftingComplete;
    }
  }

  public void Enable(bool enable)
  {
    Enabled = enable;

    mBackground.Enable(enable);
  }

  /// <summary>
  /// Docks every child from size, then picks a state branch. For a size of (200, 300), the top and
  /// bottom labels are 184 wide and the icon is 160 by 160.
  /// </summary>
  public void Layout(Vector2 size)
  {
    // Save off the size
    mSize = size;

    mBackground.DockInside(this, InnerDock.Center, mSize);

    mNewBackground.DockInside(this, InnerDock.TopLeft, new Vector2(48, 48));
    mCraftingTextTop.DockInside(mBackground, InnerDock.Top, mSize.x - 16, 44, 0, -22);

    mCraftingTextBottom.DockInside(mBackground, InnerDock.Bottom, mSize.x - 16, 44, 0, 20);
    mCraftingTimeLeftLabel.DockOutside(mCraftingTextBottom, OuterDock.Top, mSize.x - 16, 32);

    mBackground.ClearTooltip();
    mBackground.TooltipDock = OuterDock.Left;

    mHighlight.DockInside(this, InnerDock.Center, new Vector2(0.8f, 1.8f));

    mIcon.DockInside(mBackground, InnerDock.Center, mSize.x * 0.8f, mSize.x * 0.8f, 0, 16);

    // Empty-slot branch: it shows the generic card and the start-recipe prompt, and lets
    // UpdateCount decide whether the badge shows.
    if (mCraftingStation == null || mCraftingStation.ProtoCraftingStation == null)
    {
      UpdateCount();

      mBackground.SetBackground("CraftingBackgroundEmpty.png");

      mVisCard.Unparent();
      mIcon.SetParent(mBackground);
      mIcon.SetSprite("GenericCard.png");

      mCraftingTimeLeftLabel.Unparent();

      mCraftingTextBottom.Text = FLoc.GetString("CraftingStation.StartRecipe");
      mCraftingTextBottom.MoveToTop();

      DisableHighlight();
    }
    else
    {
      // With a station assigned, the completed-count badge is always hidden.
      mNewBackground.Unparent();

      if (mCraftingStation.IsCrafting || mCraftingStation.Complete)
      {
        // A complete station gets the highlight, its card or icon, and a collect prompt. The
        // countdown label is removed.
        if (mCraftingStation.Complete)
        {
          EnableHighlight();
          AddStation();

          mCraftingTimeLeftLabel.Unparent();

          mCraftingTextBottom.Text = FLoc.Format("CraftingStation.CollectButton");
          mCraftingTextBottom.MoveToTop();

          mBackground.ClearTooltip();
          mBackground.AddSmartTooltipLine("CraftingStation.Collect.Rollover.Title");
          mBackground.AddSmartTooltipLine("CraftingStation.Collect.Rollover.Details");
        }
        else
        {
          // Crafting branch: it shows the countdown, plus a finish-now prompt priced in gems for
          // the remaining time.
          DisableHighlight();
          AddStation();

          int hatchTimeInSeconds = 0;
          FProtoEgg protoEgg = TangoMeta.FMeta.CraftingManager.GetProtoEggByDBID(mCraftingStation.EggDBID);
          if (protoEgg != null)
            hatchTimeInSeconds = protoEgg.HatchTimeInSeconds;
          // The remaining time is rounded up and capped at the egg's hatch time. With 90.2 s left
          // and a 60 s hatch, ceil gives 91, which is clamped to 60. A past EndTime gives 0. An
          // unknown egg leaves the cap at 0, so the result is always 0.
          int timeLeftSeconds = Mathf.Clamp(Mathf.CeilToInt((float) (mCraftingStation.EndTime - FApp.UtcNow).TotalSeconds), 0, hatchTimeInSeconds);

          string timeLeft = FGameUtil.LocalizedTimeIntervalToShortString(timeLeftSeconds, 2, false, 1, 1, 1, 2);
          int gemCost = mCraftingStation.GetCraftingFastForwardGemCost(FApp.PlayerMeta, timeLeftSeconds, false);

          mBackground.ClearTooltip();
          mBackground.AddSmartTooltipLine("CraftingStation.FinishNow.Rollover.Title");
          mBackground.AddSmartTooltipLine("CraftingStation.FinishNow.Rollover.Details");

          mCraftingTimeLeftLabel.Text = timeLeft;
          mCraftingTimeLeftLabel.SetParent(mBackground);

          mCraftingTextBottom.Text = FLoc.Format("CraftingStation.FinishNowTimeRemaining2", gemCost);
          mCraftingTextBottom.MoveToTop();
        }
      }
      else
      {
        // Idle branch: a station is present but neither crafting nor complete. It shows the
        // generic card, and the label says whether the station can be used.
        DisableHighlight();

        mBackground.SetBackground("CraftingBackgroundEmpty.png");

        mVisCard.Unparent();
        mIcon.SetParent(mBackground);
        mIcon.SetSprite("GenericCard.png");

        mCraftingTimeLeftLabel.Unparent();

        mBackground.ClearTooltip();

        if (mCraftingStation.ReadyToUse)
        {
          // Even when ReadyToUse is set, a station with zero uses left shows the no-uses message.
          if (mCraftingStation.Uses == 0)
            mCraftingTextBottom.Text = FLoc.GetString("Crafting.Error.Station.NoUses");
          else
            mCraftingTextBottom.Text = FLoc.GetString("CraftingStation.ReadyToUse");
        }
        else mCraftingTextBottom.Text = FLoc.GetString("CraftingStation.Error.Generic");


        mCraftingTextBottom.MoveToTop();
      }
    }
  }

  /// <summary>
  /// Counts the player's active stations that are complete and shows that number on the badge. The
  /// count is taken across all stations, not just this tile's.
  /// </summary>
  public void UpdateCount()
  {
    int count = FApp.PlayerMeta.GetActiveCraftingStations().Count(x => x.Complete);

    if (count <= 0)
    {
      mNewBackground.Unparent();
    }
    else
    {
      mNewBackground.SetParent(this);
      // Set the text here.
      mNewText.Text = count.ToString();

      // HandleUpdate calls this every frame, so whenever any station is complete these lines
      // replace the tooltip that Layout set.
      mBackground.ClearTooltip();
      mBackground.AddSmartTooltipLine("CraftingStation.StartCrafting.Rollover.Title");
      mBackground.AddSmartTooltipLine("CraftingStation.StartCrafting.Rollover.Details");
    }
  }

  /// <summary>
  /// Shows the station's proto card if one exists; otherwise it shows the station's own icon and
  /// background. It returns early when no station or proto station is set.
  /// </summary>
  protected void AddStation()
  {
    if (mCraftingStation == null || mCraftingStation.ProtoCraftingStation == null)
      return;

    TangoSim.FSimProtoCard protoCard = mCraftingStation.GetProtoCard();

    if (protoCard != null)
    {
      mIcon.Unparent();

      mVisCard.SetSimProtoCard(null, protoCard);
      mVisCard.EnableCollider(false);
      mVisCard.DockInside(mBackground, InnerDock.Center, FVisCard.cSizeFullDetails, 0, 16);
      // The background image name is built from the card's rarity.
      mBackground.SetBackground("CraftingBackground." + protoCard.Rarity + ".png");

      // The card is scaled so its width is 60% of the tile's width. With mSize.x = 200 and
      // mVisCard.Size.x = 400, the scale is 200 * 0.6 / 400 = 0.3.
      float targetScale = mSize.x * 0.6f / mVisCard.Size.x;
      mVisCard.Scale = targetScale;

      mVisCard.SetParent(mBackground);
      mVisCard.MoveToTop();
    }
    else
    {
      mVisCard.Unparent();

      mIcon.SetSprite(mCraftingStation.ProtoCraftingStation.Icon);
      mIcon.SetParent(mBackground);
      mIcon.MoveToTop();

      // If the proto station has no background of its own, the empty-slot background is used.
      if (string.IsNullOrEmpty(mCraftingStation.ProtoCraftingStation.Background))
        mBackground.SetBackground("CraftingBackgroundEmpty.png");
      else
        mBackground.SetBackground(mCraftingStation.ProtoCraftingStation.Background);
    }
  }

  public override void HandleAddedToStage()
  {
    base.HandleAddedToStage();

    // Removing before adding keeps a single per-frame update registration if the tile is added to
    // the stage more than once.
    Futile.Instance.RemoveSignalUpdate(HandleUpdate);
    Futile.Instance.AddSignalUpdate(HandleUpdate);

    // Player events only re-evaluate the badge. If PlayerMeta is null at this point, no player
    // events are subscribed.
    if (FApp.PlayerMeta != null)
    {
      FApp.PlayerMeta.AddNewCardEvent(UpdateCountEvent);
      FApp.PlayerMeta.AddSealChangedEvent(UpdateCountEvent);
      FApp.PlayerMeta.AddRemoveCardEvent(RemoveCardEvent);

      FApp.PlayerMeta.AddGoldChangedEvent(UpdateCount);
      FApp.PlayerMeta.AddGemsChangedEvent(UpdateCount);
      FApp.PlayerMeta.AddInkChangedEvent(UpdateCount);
    }
  }

  public override void HandleRemovedFromStage()
  {
    base.HandleRemovedFromStage();

    Futile.Instance.RemoveSignalUpdate(HandleUpdate);

    if (FApp.PlayerMeta != null)
    {
      FApp.PlayerMeta.RemoveNewCardEvent(UpdateCountEvent);
      FApp.PlayerMeta.RemoveSealChangedEvent(UpdateCountEvent);
      FApp.PlayerMeta.RemoveRemoveCardEvent(RemoveCardEvent);

      FApp.PlayerMeta.RemoveGoldChangedEvent(UpdateCount);
      FApp.PlayerMeta.RemoveGemsChangedEvent(UpdateCount);
      FApp.PlayerMeta.RemoveInkChangedEvent(UpdateCount);
    }
  }

  public void HandleCraftEvent()
  {
    // Re-lays out at the size saved by the last Layout call.
    Layout(mSize);
  }

  protected override void HandleUpdate()
  {
    base.HandleUpdate();

    if (mCraftingStation == null)
      return;

    if (mCraftingTextTop == null || mCraftingTextBottom == null)
      return;

    // Only the countdown and its gem price are refreshed per frame. The switch to the complete
    // look comes from HandleCraftingComplete calling Layout.
    if (mCraftingStation.IsCrafting)
    {
      int hatchTimeInSeconds = 0;
      FProtoEgg protoEgg = TangoMeta.FMeta.CraftingManager.GetProtoEggByDBID(mCraftingStation.EggDBID);
      if (protoEgg != null)
        hatchTimeInSeconds = protoEgg.HatchTimeInSeconds;
      int timeLeftSeconds = Mathf.Clamp(Mathf.CeilToInt((float) (mCraftingStation.EndTime - FApp.UtcNow).TotalSeconds), 0, hatchTimeInSeconds);

      string timeLeft = FGameUtil.LocalizedTimeIntervalToShortString(timeLeftSeconds, 2, false, 1, 1, 1, 2);
      int gemCost = mCraftingStation.GetCraftingFastForwardGemCost(FApp.PlayerMeta, timeLeftSeconds, false);

      mCraftingTimeLeftLabel.Text = timeLeft;
      mCraftingTextBottom.Text = FLoc.Format("CraftingStation.FinishNowTimeRemaining2", gemCost);
    }

    UpdateCount();
  }

  /// <summary>
  /// The event arguments are ignored; any card or seal change just recounts completed stations.
  /// </summary>
  public void UpdateCountEvent(int dbid, int count)
  {
    UpdateCount();
  }

  public void RemoveCardEvent(string cardName, int count)
  {
    UpdateCount();
  }

  /// <summary>
  /// Subscribed by SetStation, so the tile rebuilds itself when its station finishes.
  /// </summary>
  public void HandleCraftingComplete()
  {
    Layout(mSize);
  }

  protected void DoFastForward(string stationGUID)
  {
  }

  protected void HandleCraftColliderPress(FUICollider coll, FTouch touch)
  {
    DoCraftButton();
  }

  protected void HandleCraftButton(FUIButton button, FTouch touch)
  {
    DoCraftButton();
  }

  /// <summary>
  /// Checks run in this order. Under NewCrafting, the owner callback always handles the press.
  /// Next, no station or a ready station also goes to the callback. If TryConcernBlock returns
  /// true, the press stops there. Otherwise a crafting station offers finish-now, a complete one
  /// collects, and any other state plays a fail sound.
  /// </summary>
  protected void DoCraftButton()
  {
    if (FConfig.NewCrafting)
    {
      if (mButtonPressAction != null)
      {
        mButtonPressAction(this);
      }
      return;
    }

    if (mCraftingStation == null || mCraftingStation.ReadyToUse)
    {
      if (mButtonPressAction != null)
      {
        mButtonPressAction(this);
      }
      return;
    }

    if (FApp.MetaManager.TryConcernBlock())
    {
      return;
    }

    if (mCraftingStation.IsCrafting)
    {
      FApp.SoundManager.PlaySoundSet("UIFail");

      if (FApp.PlayerMeta == null)
        return;

      // Format argument 0 is a fixed literal; argument 1 is the top and bottom label texts joined
      // by a space.
      string description = string.Format(FLoc.GetString("CraftingStation.FinishNowDescription"), "__Something__", mCraftingTextTop.Text + " " + mCraftingTextBottom.Text);

      int hatchTimeInSeconds = 0;
      FProtoEgg protoEgg = TangoMeta.FMeta.CraftingManager.GetProtoEggByDBID(mCraftingStation.EggDBID);
      if (protoEgg != null)
        hatchTimeInSeconds = protoEgg.HatchTimeInSeconds;
      // Computed when the button is pressed, the same way as in Layout. The closure below reuses
      // this value even if the dialog is confirmed later.
      int ffSeconds = Mathf.Clamp(Mathf.CeilToInt((float) (mCraftingStation.EndTime - FApp.UtcNow).TotalSeconds), 0, hatchTimeInSeconds);

      Action action = delegate
      {
        if (FApp.PlayerMeta == null)
        {
          return;
        }
        // The gem cost is recomputed at confirmation with the last argument true, and the player's
        // gems are checked against it. If gems are short, a yes/no dialog offers the buy-gems
        // page, which is passed both as the yes action and as the final argument.
        int ffGemCost = mCraftingStation.GetCraftingFastForwardGemCost(FApp.PlayerMeta, ffSeconds, true);
        if (FApp.PlayerMeta.Gems >= ffGemCost)
        {
          FApp.MetaManager.CallCraftingFastForward(mCraftingStation.StationGUID, ffSeconds, FastForwardComplete);
        }
        else
        {
          Action goToBuyGemsPage = delegate
          {
            FApp.HUD.PageBlade.GoToBuyGemsPage();
          };
          FApp.HUD.OpenYesNoDialog(FLoc.GetString("CraftingStation.NotEnoughGems"),
            FLoc.GetString("CraftingStation.GoToStorePrompt"),
            FLoc.GetString("YesButton"),
            goToBuyGemsPage, FLoc.GetString("NoButton"), null, goToBuyGemsPage);
        }
      };

      // In the teaching flow the fast-forward runs immediately, without a confirmation dialog.
      if (FApp.HUD.PageMultiplayer.IsTeaching)
      {
        action();
      }
      else
      {
        FApp.HUD.OpenCraftingFFDialog(FLoc.GetString("CraftingStation.FinishNowTitle"),
          description, FLoc.GetString("YesButton"),
          action, FLoc.GetString("CancelButton"), null, null, null,
          mCraftingStation.StationGUID);
      }
    }
    else if (mCraftingStation.Complete)
    {
      FApp.SoundManager.PlaySoundSet("UIButton");
      CollectCrafting();
    }
    else
    {
      FApp.SoundManager.PlaySoundSet("UIFail");
      return;
    }
  }

  /// <summary>
  /// Passes the result to the crafting helper or to the picker page, depending on NewCrafting.
  /// Collection follows only if the station is complete by now.
  /// </summary>
  protected void FastForwardComplete(FMetaCommand command, FMetaCommandResult result)
  {
    if (FConfig.NewCrafting)
    {
      Assets.Scripts.FCraftingHelper.HandleFastForwardResult(result);
    }
    else
    {
      FApp.HUD.PageCraftingPicker.HandleFastForwardResult(result);
    }

    if (!mCraftingStation.Complete)
      return;

    // The collect step is deferred to the end of the frame rather than run inside this result
    // callback.
    FGameUtil.ExecuteAtEndOfFrame(delegate
                                  {
                                    CollectCrafting();
                                  });
  }

  /// <summary>
  /// Clears the player's special rewards before requesting the station's choices. The choices
  /// result goes to the helper or the picker page, matching FastForwardComplete. The tile is then
  /// re-laid out at the stored size.
  /// </summary>
  protected void CollectCrafting()
  {
    if (FApp.PlayerMeta != null)
    {
      FApp.PlayerMeta.SpecialRewards.Clear();
    }

    if (FConfig.NewCrafting)
    {
      FApp.MetaManager.CallCraftingGetChoices(mCraftingStation.StationGUID, Assets.Scripts.FCraftingHelper.HandleCraftCollectResult);
    }
    else
    {
      FApp.MetaManager.CallCraftingGetChoices(mCraftingStation.StationGUID, FApp.HUD.PageCraftingPicker.HandleCraftCollectResult);
    }

    Layout(mSize);
  }

  public void EnableHighlight()
  {
    // Parents the highlight to this node and moves it to the bottom of this node's children.
    mHighlight.SetParent(this);
    mHighlight.MoveToBottom();
  }

  public void DisableHighlight()
  {
    mHighlight.Unparent();
  }
}
