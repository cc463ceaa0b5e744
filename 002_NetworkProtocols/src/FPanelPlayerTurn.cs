/*
 * Shows a banner announcing whose turn is starting: a faction-themed background, a large line with
 * the player's name, and a smaller round or overtime line near the bottom. Layout must run before
 * TurnOn, because TurnOn docks the panel at the size that Layout stores. TurnOn attaches the panel
 * to a container, swaps in faction sprites and an effect prefab, and fills the texts from the
 * player's sim world. It then queues an action sequence that pops the banner in, holds it, shrinks
 * and fades it, and finally unparents it. TurnOff cuts that sequence short and detaches the panel
 * at once.
 */
using System;
using TangoSim;
using UnityEngine;

public class FPanelPlayerTurn :  FNode
{
	public FPanelPlayerTurn() : base("PanelPlayerTurn")
	{
		this.mRoundTextBackground = new FSprite("RoundTextBackground", "BlackSquare.png");
		this.mRoundTextBackground.SetParent(this);
		this.mBackground = new FSlicedSprite("PlayerTurnBackground", "BlackSquare.png");
		this.mBackground.SetParent(this);
		this.mText = new FLabel("DefaultStyleStroke", string.Empty, 72f);
		this.mText.SetParent(this);
		this.mText.Color = FUI.Colors.UITitle;
		this.mRoundText = new FLabel("DefaultStyleStroke", string.Empty, 36f);
		this.mRoundText.SetParent(this);
		this.mRoundText.Color = FUI.Colors.UIBody;
	}

	public UnityEngine.Vector2 Size
	{
		get
		{
			return this.mSize;
		}
	}

	public void Layout(UnityEngine.Vector2 size)
	{
		// All offsets are written for a 1024x248 banner and scaled per axis. For example, a
		// 512x124 size gives a scale of 0.5, so the name label is 512-210 = 302 wide and 48 high,
		// raised by 4.
		UnityEngine.Vector2 referenceSize = new UnityEngine.Vector2(1024f, 248f);
		this.mSize = size;
		UnityEngine.Vector2 scale = new UnityEngine.Vector2(this.mSize.x / referenceSize.x, this.mSize.y / referenceSize.y);
		this.mBackground.DockInside(this, InnerDock.Center, this.mSize, 0f, 0f);
		this.mText.DockInside(this, InnerDock.Center, new UnityEngine.Vector2(this.mSize.x - UnityEngine.Mathf.FloorToInt(420f * scale.x), UnityEngine.Mathf.FloorToInt(96f * scale.y)), 0f, UnityEngine.Mathf.FloorToInt(8f * scale.y));
		// Both sizes are already scaled. The round strip is 402 reference units wide and sits 8
		// units above the bottom. The round label is docked inside the strip at the full width
		// minus 402 and moved down 3.
		UnityEngine.Vector2 anchorUnscaled = new UnityEngine.Vector2(this.mSize.x - UnityEngine.Mathf.FloorToInt(402f * scale.x), UnityEngine.Mathf.FloorToInt(48f * scale.y));
		UnityEngine.Vector2 outlineSizeUnscaled = new UnityEngine.Vector2(UnityEngine.Mathf.FloorToInt(402f * scale.x), UnityEngine.Mathf.FloorToInt(64f * scale.y));
		this.mRoundTextBackground.DockInside(this, InnerDock.Bottom, outlineSizeUnscaled, 0f, UnityEngine.Mathf.FloorToInt(8f * scale.y));
		this.mRoundText.DockInside(this.mRoundTextBackground, InnerDock.Center, anchorUnscaled, 0f, -3f);
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		// Removing the handler before adding it keeps it registered only once, even if the panel
		// is added to the stage again without first being removed.
		Futile.Instance.RemoveSignalUpdate(new Action(this.HandleUpdate));
		Futile.Instance.AddSignalUpdate(new Action(this.HandleUpdate));
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		Futile.Instance.RemoveSignalUpdate(new Action(this.HandleUpdate));
	}

	protected override void HandleUpdate()
	{
		base.HandleUpdate();
	}

	protected void StartFX( string prefabName )
	{
		// Any earlier effect is cleaned up before a new one is made, so repeated TurnOn calls keep
		// at most one effect node. MoveToBottom places it first among the panel's children.
		if ( this.mFX != null )
		{
			FNode.Cleanup(this.mFX);
            this.mFX = null;
		}

		this.mFX = new FGameObjectNode("Prefabs/UI/" + prefabName);
		this.mFX.SetParent(this);
		this.mFX.MoveToBottom();

		// The effect is centred on the background at 1x1; only if there is no background does it
		// fill the panel.
		if ( this.mBackground != null ) this.mFX.DockInside(this.mBackground, InnerDock.Center, new UnityEngine.Vector2(1f, 1f), 0f, 0f);
		else this.mFX.ExpandToFill(this, 0f, 0f);
	}

	public void TurnOn(FNode container, FVisPlayer visPlayer)
	{

        // With a null container or player, TurnOn does nothing and leaves the panel as it was.
        if (container == null || visPlayer == null)
        {
            return;
        }

		this.SetParent(container);
		this.DockInside(container, InnerDock.Center, this.mSize, 0f, 100f);
		int factionID = visPlayer.UIFactionID;
		// The faction id, padded to three digits, picks every asset. For example, id 7 gives
		// "PlayerTurnFaction007.png", "OvertimeBackground.Faction007.png" and the prefab
		// "FXPlayerTurnFaction007".
		this.mBackground.SetSprite("PlayerTurnFaction" + factionID.ToString("D3") + ".png");
		this.mRoundTextBackground.SetSprite("OvertimeBackground.Faction" + factionID.ToString("D3") + ".png");
		this.StartFX("FXPlayerTurnFaction" + factionID.ToString("D3"));
		
		string playerName = visPlayer.FriendlyNameWithGuildTag;
		
		if (String.IsNullOrEmpty(playerName))
		{
			playerName = FLoc.GetString("PlayerName.Default");
		}

		this.mText.Text = FLoc.Format("PlayerTurn.Start", playerName);

		// Without a sim player or sim world, the round strip keeps the visibility and text from
		// the previous call.
		if ( (visPlayer.SimPlayer != null) && (visPlayer.SimPlayer.SimWorld != null) )
		{
			if ( visPlayer.SimPlayer.SimWorld.HasOvertime)
			{
				this.mRoundTextBackground.Visible = true;

				if (visPlayer.SimPlayer.SimWorld.InOvertime)
				{
					this.mRoundText.Text = FLoc.GetString("PlayerTurn.Overtime.Active");
					this.mRoundText.Color = FColorNames.Get("Red");
				}
				else
				{
					// The round is shown one-based: RoundCount 2 is shown as 3, together with
					// OvertimeRound.
					this.mRoundText.Text = FLoc.Format("PlayerTurn.Overtime.Round", visPlayer.SimPlayer.SimWorld.RoundCount + 1, visPlayer.SimPlayer.SimWorld.OvertimeRound);
					this.mRoundText.Color = FColorNames.Get("UITitle");
				}
			}
			else
			{
				this.mRoundTextBackground.Visible = false;
				this.mRoundText.Text = string.Empty;
			}
		}

		this.mBackground.SetShouldSortByZ(true);
		// Earlier actions are cleared before scale and alpha are reset. This lets a new turn
		// restart the animation instead of running alongside an old fade-out.
		this.RemoveAllActions();
		this.Scale = 0.01f;
		this.Alpha = 1f;

		//Pop in, hold, then shrink and fade out before leaving the container
		FEntityActionSequence sequence = new FEntityActionSequence(new FEntityAction[]
		{
			new FEntityActionTweenPropertyToFloat(0.3f, "Scale", 1.2f, GoEaseType.Linear),
			new FEntityActionTweenPropertyToFloat(0.1f, "Scale", 1f, GoEaseType.Linear),
			new FEntityActionCallMethod(new Action(() => this.MarkDirtyRecursive()), false),
			new FEntityActionDelay(1f, true),
			new FEntityActionSpawn(new FEntityAction[]
			{
				new FEntityActionTweenPropertyToFloat(0.2f, "Alpha", 0f, GoEaseType.Linear),
				new FEntityActionTweenPropertyToFloat(0.2f, "Scale", 0f, GoEaseType.Linear)
			}),
			new FEntityActionCallMethod(new Action(() => this.Unparent()), false)
		});
		// The sequence grows to 1.2 over 0.3s and settles to 1 over 0.1s. It then holds for 1s,
		// shrinks and fades together over 0.2s, and unparents itself.
		this.AddAction(sequence);

		FApp.SoundManager.PlaySoundSet("UI.YourTurnIsStarting");
	}

	public void TurnOff()
	{
		// Clearing the actions first stops the queued sequence from running on after the panel has
		// been detached.
		this.RemoveAllActions();
		this.Unparent();
	}

	protected FSlicedSprite mBackground;

	protected FLabel mText;

	protected FSprite mRoundTextBackground;

	protected FLabel mRoundText;

	protected FGameObjectNode mFX;

	/// <summary>
	/// Stays zero until Layout is called.
	/// </summary>
	protected UnityEngine.Vector2 mSize = UnityEngine.Vector2.zero;
}
