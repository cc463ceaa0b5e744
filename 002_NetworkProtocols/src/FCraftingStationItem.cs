/*
 * Drives one crafting-station tile: a station sprite, a uses label and a craft button. The text
 * and behaviour of the tile follow the state of its FCraftingStation. SetSize must come before
 * Layout, because Layout takes every dimension from the stored size. Layout runs again on
 * SetStation, on the station's completion event and after collecting. While the tile is on stage,
 * a per-frame update refreshes the countdown and gem cost. Presses on the tile or its button share
 * one handler. That handler either calls the owner's callback, offers a paid fast-forward, or
 * collects a finished craft, depending on the station state.
 */
using System;
using TangoSim;
using TangoMeta;
using UnityEngine;
using Assets.Scripts;

public class FCraftingStationItem : FNode
{
	protected FUICollider mCollider = null;
	protected FSprite mStation = null;
	protected FSprite mLock = null;
	protected FLabel mUsesLabel = null;
	protected FUIButton mCraftButton = null;
	protected FSprite mIcon = null;
	protected Vector2 mSize = Vector2.zero;
	protected bool mHighlighted = false;
	public bool Enabled{ get; protected set; }

	/// <summary>
	/// Alpha is 0, so the flash tween only changes the RGB of the additive tint.
	/// </summary>
	public static readonly Color HintTint = new UnityEngine.Color(0.5f, 0.7f, 0.5f, 0f);

	protected FCraftingStation mCraftingStation = null;
	public FUIButton CraftButton {get {return mCraftButton;}}
	public FCraftingStation CraftingStation {get {return mCraftingStation;}}

	protected System.Action<FCraftingStationItem> mButtonPressAction = null;

	public int Slot { get; set; }

	public FCraftingStationItem (System.Action<FCraftingStationItem> buttonPressAction)
		: base("CraftingStation")
	{
		// -1 marks a tile that has not been given a slot.
		Slot = -1;

		mStation = new FSprite(this.Name + ".CraftingStation.Visual", "BlackSquare.png");
		mStation.SetParent(this);

		mCollider = new FUICollider(this.Name + ".CraftingStation.Collider", false);
		mCollider.SetParent(mStation);
		mCollider.AddSignalRelease(HandleCraftColliderPress);
		mCollider.ExpandToFill(mStation, 0, 0);

		mUsesLabel = new FLabel(this.Name + ".CraftingStation.UsesLabel", "DefaultStyleLight", string.Empty, 32, true, true, false);
		mUsesLabel.SetParent(this);
		mUsesLabel.Justify(FNode.Sides.CenterX, FNode.Sides.Bottom);

		mCraftButton = FUI.Buttons.AllocateStandardButton("CraftingStationItem.CraftButton", HandleCraftButton);
		mCraftButton.SetParent(this);
		mHighlighted = false;

		mIcon = new FSprite("Crate.png");
		mButtonPressAction = buttonPressAction;
	}

	/// <summary>
	/// Removing the handler before adding it keeps repeated calls with the same station from
	/// subscribing twice. A null station is still laid out, in the empty style.
	/// </summary>
	public void SetStation(FCraftingStation station)
	{
		mCraftingStation = station;

		if (station != null)
		{
			station.CraftingCompleteEvent -= HandleCraftingComplete;
			station.CraftingCompleteEvent += HandleCraftingComplete;
		}

		Layout();
	}

	public void SetSize(Vector2 size)
	{
		mSize = size;
	}

	/// <summary>
	/// The collider follows Enabled here, and Layout sets it again on every pass.
	/// </summary>
	public void Enable(bool enable)
	{
		Enabled = enable;
		mCraftButton.Enable(enable, false);
		mCollider.Enabled = enable;
	}

	public void Layout()
	{
		float labelHeight = 96;
		// The uses label takes 96 and a 16 gap, and the station is a square of the rest. For
		// example, with mSize.y 400 the side is 288.
		float stationSize = mSize.y - labelHeight - 16;
		mStation.DockInside (this, InnerDock.Top, stationSize, stationSize, 0, -8);
		mUsesLabel.DockInside (mStation, InnerDock.Bottom, stationSize, labelHeight, 0, 16);

		mIcon.Unparent();
		mCraftButton.SetParent (this);
		// The button is enabled here so its highlight can be reset and it can be docked. The last
		// line of Layout puts back the real Enabled state; the tile's collider follows it too.
		mCraftButton.Enable(true, false);
		mCraftButton.TurnOffHighlight ();
		mCraftButton.DockInside (this, InnerDock.Bottom, stationSize, 100, 0, 0);
		mCollider.Enabled = Enabled;

		// With no station or no prototype, the tile shows a plain square with empty button text
		// and no uses label.
		if (mCraftingStation == null || mCraftingStation.ProtoCraftingStation == null)
		{
			mStation.SetSprite("BlackSquare.png");
			mStation.Alpha = 1;
			mCraftButton.SetText(string.Empty);
			mUsesLabel.Unparent();
		}
		else
		{
			mStation.Color = Color.white;
			mStation.SetParent (this);
			mStation.SetSprite(mCraftingStation.ProtoCraftingStation.Icon);
			mStation.Alpha = 1;
			// The branches are tested in order: ready, complete, crafting, then anything else. A
			// station that is both ready and complete therefore shows as ready.
			if (mCraftingStation.ReadyToUse)
			{
				mCraftButton.SetText(FLoc.GetString("CraftingPicker.ReadyToUse"));
				// A uses count of -1 hides the label instead of showing a number.
				if(mCraftingStation.Uses == -1)
				{
					mUsesLabel.Unparent();
				}
				else
				{
					mUsesLabel.Text = FLoc.Format("CraftingStation.Uses", mCraftingStation.Uses);
					mUsesLabel.SetParent(this);
				}
			}
			else if (mCraftingStation.Complete)
			{
				mCraftButton.SetText(FLoc.Format("CraftingStation.CollectButton"));
				mCraftButton.TurnOnHighlight();
				mUsesLabel.Unparent();
			}
			else if (mCraftingStation.IsCrafting)
			{
				int craftTimeSeconds = 0;
				FProtoEgg protoEgg = FMeta.CraftingManager.GetProtoEggByDBID(mCraftingStation.EggDBID);
				if (protoEgg != null)
				{
					craftTimeSeconds = protoEgg.HatchTimeInSeconds;
				}

				// The remaining time is rounded up to whole seconds and clamped to the egg's hatch
				// time. For example, 90.2s left on a 60s egg gives 91, which is clamped to 60. If
				// the egg is not found, the upper bound is 0, so the text always shows zero time.
				int numSecondsRemaining = Mathf.Clamp(Mathf.CeilToInt((float)(mCraftingStation.EndTime - FApp.UtcNow).TotalSeconds), 0, craftTimeSeconds);
				string time = FGameUtil.LocalizedTimeIntervalToShortString(numSecondsRemaining, 2, false, 1, 1, 1, 2, 1);
				int gemCost = mCraftingStation.GetCraftingFastForwardGemCost(FApp.PlayerMeta, numSecondsRemaining, false);
				mCraftButton.SetText(FLoc.Format("CraftingStation.FinishNowTimeRemaining", time, gemCost));
				mUsesLabel.Unparent();
			}
			else
			{
				mCraftButton.SetText(FLoc.GetString("CraftingStation.Error.Generic"));
				if(mCraftingStation.Uses == -1)
				{
					mUsesLabel.Unparent();
				}
				else
				{
					mUsesLabel.Text = FLoc.Format("CraftingStation.Uses", mCraftingStation.Uses);
					mUsesLabel.SetParent(this);
				}
			}
		}
		mCraftButton.Enable(Enabled, false);
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		// Removing first keeps a second add-to-stage from subscribing the update twice.
		Futile.Instance.RemoveSignalUpdate(HandleUpdate);
		Futile.Instance.AddSignalUpdate(HandleUpdate);
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		Futile.Instance.RemoveSignalUpdate(HandleUpdate);
	}

	public void HandleCraftEvent()
	{
		Layout();
	}

	/// <summary>
	/// Only the crafting state is refreshed each frame. A change into any other state is not shown
	/// until Layout runs again.
	/// </summary>
	protected override void HandleUpdate ()
	{
		base.HandleUpdate ();

		if(mCraftingStation == null)
		{
			return;
		}

		if(mCraftButton == null)
		{
			return;
		}

		if (mCraftingStation.IsCrafting)
		{
			int craftTimeSeconds = 0;
			FProtoEgg protoEgg = FMeta.CraftingManager.GetProtoEggByDBID(mCraftingStation.EggDBID);
			if (protoEgg != null)
			{
				craftTimeSeconds = protoEgg.HatchTimeInSeconds;
			}

			int numSecondsRemaining = Mathf.Clamp(Mathf.CeilToInt((float)(mCraftingStation.EndTime - FApp.UtcNow).TotalSeconds), 0, craftTimeSeconds);
			string time = FGameUtil.LocalizedTimeIntervalToShortString(numSecondsRemaining, 2, false, 1, 1, 1, 2, 1);
			int gemCost = mCraftingStation.GetCraftingFastForwardGemCost(FApp.PlayerMeta, numSecondsRemaining, false);
			mCraftButton.SetText(FLoc.Format("CraftingStation.FinishNowTimeRemaining", time, gemCost));
		}
	}

	public void HandleCraftingComplete()
	{
		Layout();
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

	protected void DoCraftButton()
	{
		// An empty tile and a ready station both hand the press to the owner's callback. The tile
		// itself does nothing else in these cases.
		if (mCraftingStation == null || mCraftingStation.ReadyToUse)
		{
			if (mButtonPressAction != null)
			{
				mButtonPressAction(this);
			}
		}
		else if (mCraftingStation.IsCrafting)
		{
			FApp.SoundManager.PlaySoundSet("UIFail");

			if (FApp.PlayerMeta == null)
			{
				return;
			}

			int craftTimeSeconds = 0;
			FProtoEgg protoEgg = FMeta.CraftingManager.GetProtoEggByDBID(mCraftingStation.EggDBID);
			if (protoEgg != null)
			{
				craftTimeSeconds = protoEgg.HatchTimeInSeconds;
			}

			// The seconds to skip are fixed when the button is pressed. They are not recomputed
			// when the player confirms later.
			int ffSeconds = Mathf.Clamp(Mathf.CeilToInt((float)(mCraftingStation.EndTime - FApp.UtcNow).TotalSeconds), 0, craftTimeSeconds);

			Action complete = () =>
			{
				// The cost is recomputed at confirmation with the final flag set to true, while
				// the label shows it computed with false.
				int gemCost = mCraftingStation.GetCraftingFastForwardGemCost(FApp.PlayerMeta, ffSeconds, true);
				if (FApp.PlayerMeta.Gems >= gemCost)
				{
					FApp.MetaManager.CallCraftingFastForward(mCraftingStation.StationGUID, ffSeconds, FastForwardComplete);
				}
				else
				{
					Action onYes = () =>
					{
						FApp.HUD.PageBlade.GoToBuyGemsPage();
					};
					// onYes is passed both as the yes action and as the last argument, so both
					// routes lead to the gem store.
					FApp.HUD.OpenYesNoDialog(FLoc.GetString("CraftingStation.NotEnoughGems"), FLoc.GetString("CraftingStation.GoToStorePrompt"),
						FLoc.GetString("YesButton"), onYes, FLoc.GetString("NoButton"), null, onYes);
				}
			};

			// During teaching, the confirmation dialog is skipped and the fast-forward is
			// attempted at once.
			if(FApp.HUD.PageDeckBuilder.IsTeaching)
			{
				complete();
			}
			else
			{
				FApp.HUD.OpenCraftingFFDialog(
					FLoc.GetString("CraftingStation.FinishNowTitle"),
					string.Empty,
					FLoc.GetString("YesButton"),
					complete,
					FLoc.GetString("CancelButton"),
					null,
					null, null, mCraftingStation.StationGUID);
			}
		}
		else if(mCraftingStation.Complete)
		{
			FApp.SoundManager.PlaySoundSet("UIButton");
			CollectCrafting();
		}
		else
		{
			FApp.SoundManager.PlaySoundSet("UIFail");
		}
	}

	protected void FastForwardComplete(FMetaCommand command, FMetaCommandResult result)
	{
		// The result goes to the helper or to the picker page depending on which crafting flow is
		// configured.
		if(FConfig.NewCrafting)
		{
			FCraftingHelper.HandleFastForwardResult(result);
		}
		else
		{
			FApp.HUD.PageCraftingPicker.HandleFastForwardResult(result);
		}

		if(!mCraftingStation.Complete)
		{
			return;
		}

		// Collection is deferred to the end of the frame, and happens only if the station now
		// reports Complete.
		FGameUtil.ExecuteAtEndOfFrame(CollectCrafting);
	}

	protected void CollectCrafting()
	{
		if(FApp.PlayerMeta == null)
		{
			return;
		}

		// Collecting here only clears the special rewards list and lays the tile out again.
		FApp.PlayerMeta.SpecialRewards.Clear();

		Layout();
	}

	public void Flash()
	{
		// Existing tweens are killed and the tint is reset first, so calling Flash again restarts
		// the pulse instead of stacking it. Iterations of -1 make the one-second ping-pong to
		// HintTint repeat until ClearFlash.
		Go.killAllTweensWithTarget(this);
		AdditiveTintColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);
		GoTween seq = new GoTween(this, 1.0f, new GoTweenConfig()
			.colorProp("AdditiveTintColor", HintTint)
			.setIterations(-1, GoLoopType.PingPong));

		Go.addTween(seq);
	}

	public void ClearFlash()
	{
		Go.killAllAbstractTweensWithTarget(this);
		AdditiveTintColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);
	}
}
