/*
 * Drives the end-turn control, which is built from a faction background, a clickable button with a
 * label, a wait spinner, a round label, twelve round pips and a highlight effect. Update calls
 * SyncTurnButton each frame. When the world's turn player ID differs from the cached one, it
 * restyles the control for our own turn or for an ally's or enemy's turn, and it shows the pips up
 * to the round count. On our own turn, later calls check once per sim step whether the controlled
 * player has run out of actions, and then start a pulse and the highlight. StartGame decides
 * whether rounds are shown at all, and StartTurn resets the idle state and writes the round text.
 */
using System.Collections.Generic;
using UnityEngine;


public class FButtonEndTurn : FNode
{
    protected FSlicedSprite mTurnButtonNodeBackground;
    protected FLabel mTurnButtonRounds;
    protected FUIButton mTurnButton;
    protected Vector2 mSize = Vector2.zero;
    /// <summary>
    /// True while the idle pulse and highlight are active, which is after the controlled player was
    /// found to have nothing left to do this turn.
    /// </summary>
    protected bool mTurnIsOver = false;
    protected bool mTurnButtonWait = false;
    /// <summary>
    /// Sim step at which the idle check last ran, so the check runs at most once per step. A value
    /// of -1 means no step has been checked yet.
    /// </summary>
    protected int mLastTurnIsOverSimStep = -1;
    /// <summary>
    /// Cached turn player ID. Setting it to -1 makes the next SyncTurnButton rebuild the button's
    /// look whenever the world's ID differs from it.
    /// </summary>
    protected int mTurnButtonPlayerID = -1;
    protected FUISpinner mTurnButtonSpinner;
    protected FGameObjectNode mButtonHighlight;
    protected List<FSprite> mRoundPips = new List<FSprite>();
    /// <summary>
    /// Set by StartGame from the sim's overtime setting. It picks the background sprite family and
    /// decides whether pips and round text are shown.
    /// </summary>
    protected bool mHasRounds = true;
    protected int mFactionID = -1;


    // === Methods ============================================================

    public FButtonEndTurn(string name) : base(name)
    {
        // Background.
        mTurnButtonNodeBackground = new FSlicedSprite(Name +
            ".Background", "EndTurnButtonRoundBackground.Disabled.png");
        // The background starts with the disabled art, and SyncTurnButton replaces it on the first
        // turn change.
        mTurnButtonNodeBackground.ExpandToFill(this);
        mTurnButtonNodeBackground.SetParent(this);

        // End turn button.
        mTurnButton = new FUIButton(Name + ".TurnButton");
        mTurnButton.SetParent(this);
        mTurnButton.AddHandleRelease(HandleTurnButton);
        mTurnButton.SetBackground("EndTurnButtonSelfTurn.png");
        mTurnButton.SetText(string.Empty, "DefaultStyleStroke", 72.0f, 14.0f);

        // Spinner.
        mTurnButtonSpinner = new FUISpinner();
        mTurnButtonSpinner.InitializeSpinner();
        // The spinner starts parented, and the first SyncTurnButtonWait with no wait pending
        // unparents it.
        mTurnButtonSpinner.SetParent(mTurnButton);

        // Round counter.
        mTurnButtonRounds = new FLabel("TurnButtonNode.Rounds",
            "DefaultStyleStroke", string.Empty, 36.0f, true, true, false);
        mTurnButtonRounds.Color = FColorNames.Get("UIBody");
        mTurnButtonRounds.SetParent(this);

        // Round pips.
        for (int i = 0; i < 12; ++i)
        {
            // Each pip is created with faction 000 art, and SyncFactionArt swaps it later. Pips
            // are not parented here: SyncTurnButton attaches only the pips that the round count
            // reaches.
            FSprite pip = new FSprite(Name + ".RoundPip" + i,
                "EndTurnButton.Faction000.Pip" + i + ".png");
            if (pip != null)
            {
                pip.ExpandToFill(this);
                mRoundPips.Add(pip);
            }
        }

        // FX
        mButtonHighlight = new FGameObjectNode("Prefabs/UI/FXEndTurnHighlight2");
    }


    public Vector2 Size
    {
        get { return mSize; }
    }


    /// <summary>
    /// Uses fixed pixel sizes. Size reads zero until this method has run.
    /// </summary>
    public void Layout()
    {
        // Main button.
        mSize = new Vector2(270, 174);
        mTurnButton.DockInside(this, InnerDock.Center, mSize );
        mTurnButton.SetTextExtents(new Vector2(190, 100),
            new Vector2(0.0f, 0.0f));

        // Spinner.
        mTurnButtonSpinner.DockInside(mTurnButton, InnerDock.Center,
            new Vector2(110, 110));

        // Rounds.
        mTurnButtonRounds.DockInside(this, InnerDock.Bottom, 102.0f, 36.0f,
            0.0f, -2.0f);
    }


    /// <summary>
    /// Invalidates the cached turn player so the next sync applies the new faction's background,
    /// clears any idle pulse, and retints the pips.
    /// </summary>
    public void SetFaction(int visFactionID)
    {
        mTurnButtonPlayerID = -1;
        MarkTurnNotOver();

        mFactionID = visFactionID;
        SyncFactionArt();
    }


    protected void SyncFactionArt()
    {
        for (int i = 0; i < mRoundPips.Count; ++i)
        {
            // D3 zero-pads the faction ID, so faction 7 and pip 3 give
            // "EndTurnButton.Faction007.Pip3.png".
            mRoundPips[i].SetSprite("EndTurnButton.Faction" + mFactionID.ToString("D3") + ".Pip" + i + ".png");
        }
    }


    public void Update()
    {
        // If the current scene hasn't been setup before, don't do updates.
        if (FApp.VisWorld == null || FApp.VisWorld.SimWorld == null)
        {
            return;
        }

        // This per-frame poll is what notices turn changes and idle state. No event pushes these
        // changes to the control.
        SyncTurnButton();
    }


    public void SetControlPlayer(FVisPlayer newPlayer, FVisPlayer oldPlayer)
    {
        // Only invalidates the cache, so the next SyncTurnButton restyles the button for the new
        // controlled player.
        mTurnButtonPlayerID = -1;
    }


    public void StartGame()
    {
        // If the current scene hasn't been setup before, don't do updates.
        if (FApp.VisWorld == null || FApp.VisWorld.SimWorld == null)
        {
            return;
        }

        if (FApp.VisWorld.SimWorld.HasOvertime)
        {
            mHasRounds = true;
        }
        else
        {
            mHasRounds = false;
        }

        // Re-applies the pip art for the current faction whenever a game starts.
        SyncFactionArt();
    }


    public void StartTurn(FVisPlayer oldTurnPlayer, FVisPlayer newTurnPlayer)
    {
        // If the current scene hasn't been setup before, don't do updates.
        if (FApp.VisWorld == null || FApp.VisWorld.SimWorld == null)
        {
            return;
        }

        // Resetting the step marker guarantees the idle check runs again on the next eligible step
        // of the new turn.
        mLastTurnIsOverSimStep = -1;
        MarkTurnNotOver();

        // If in overtime, set the end turn button to the current round.
        if (mHasRounds)
        {
            if (FApp.VisWorld.SimWorld.InOvertime)
            {
                // Stall the round counter during sudden death overtime.
                mTurnButtonRounds.Text = FLoc.GetString("PlayerTurn.Overtime.Active");
                mTurnButtonRounds.Color = Color.red;
            }
            else
            {
                // The text receives a one-based round (RoundCount + 1) and the overtime round. For
                // example, RoundCount 2 passes 3.
                mTurnButtonRounds.Text = FLoc.Format("PlayerTurn.Overtime.Round.Short",
                    FApp.VisWorld.SimWorld.RoundCount + 1,
                    FApp.VisWorld.SimWorld.OvertimeRound);
                mTurnButtonRounds.Color = FColorNames.Get("UIBody");
            }
        }
        else
        {
            mTurnButtonRounds.Text = string.Empty;
        }
    }


    protected void HandleTurnButton(FUIButton button, FTouch touch)
    {
        if (FApp.PageVisWorld != null)
        {
            // Releasing the button only forwards to the game page. Nothing in this class ends the
            // turn itself.
            FApp.PageVisWorld.HandleTurnButton();
        }
    }


    public void SyncTurnButtonOtherPlayersTurn()
    {
        // If the current scene hasn't been setup before, don't do updates.
        if (FApp.VisWorld == null || FApp.VisWorld.SimWorld == null)
        {
            return;
        }

        if (!mTurnIsOver)
        {
            // The check runs once per sim step and never on steps 0 or 1.
            if (mLastTurnIsOverSimStep != FApp.VisWorld.SimWorld.StepNumber &&
                    FApp.VisWorld.SimWorld.StepNumber > 1)
            {
                mLastTurnIsOverSimStep = FApp.VisWorld.SimWorld.StepNumber;

                bool hasMovesRemaining;
                bool hasAttacksRemaining;
                if (!FApp.VisWorld.ControlVisPlayer.CanDoMoreOnTurn(true, out hasMovesRemaining, out hasAttacksRemaining))
                {
                    // Each pulse cycle scales to 1.1 in 0.15 s, back to 1.0 in 0.09 s, repeats
                    // that once, then waits 0.5 s, so one cycle lasts 0.98 s.
                    FEntityActionRepeat repeatIdle = new FEntityActionRepeat(-1,
                        new FEntityActionSequence(
                            new FEntityActionTweenPropertyToFloat(0.15f, "Scale", 1.1f,
                                GoEaseType.Linear),
                            new FEntityActionTweenPropertyToFloat(0.09f, "Scale", 1.0f,
                                GoEaseType.Linear),
                            new FEntityActionTweenPropertyToFloat(0.15f, "Scale", 1.1f,
                                GoEaseType.Linear),
                            new FEntityActionTweenPropertyToFloat(0.09f, "Scale", 1.0f,
                                GoEaseType.Linear),
                            new FEntityActionDelay(0.5f, false)));
                    // mTurnIsOver is set so the pulse is added once per idle stretch.
                    mTurnButton.AddAction(repeatIdle);
                    mTurnIsOver = true;

                    if (mButtonHighlight != null)
                    {
                        // The OnStage check keeps the highlight from being re-parented and
                        // re-docked if it is already shown.
                        if (!mButtonHighlight.OnStage)
                        {
                            mButtonHighlight.SetParent(this);
                            mButtonHighlight.DockInside(this,
                                InnerDock.Center, 1.0f, 1.0f, 0.0f, 0.0f);
                            mButtonHighlight.MoveToBottom();
                        }
                    }

                    if (FApp.VisWorld.DynamicHints != null)
                    {
                        FApp.VisWorld.DynamicHints.SignalHintsMessage("EndTurnButton");
                    }
                }
            }
        }
        else
        {
            // While idle, the same once-per-step check runs the other way: if the player regains
            // any move or attack, the pulse and highlight are cleared.
            if (mLastTurnIsOverSimStep != FApp.VisWorld.SimWorld.StepNumber &&
                    FApp.VisWorld.SimWorld.StepNumber > 1)
            {
                mLastTurnIsOverSimStep = FApp.VisWorld.SimWorld.StepNumber;

                bool hasMovesRemaining;
                bool hasAttacksRemaining;
                if (FApp.VisWorld.ControlVisPlayer.CanDoMoreOnTurn(true, out hasMovesRemaining, out hasAttacksRemaining))
                {
                    MarkTurnNotOver();
                }
            }
        }
    }


    public void SyncTurnButton()
    {
        // If the current scene hasn't been setup before, don't do updates.
        if (FApp.VisWorld == null || FApp.VisWorld.SimWorld == null)
        {
            return;
        }

        // Turn player change.
        if (mTurnButtonPlayerID != FApp.VisWorld.TurnPlayerID)
        {
            mTurnButton.Scale = 1.0f;
            mTurnButton.RemoveAllActions();

            mTurnButtonPlayerID = FApp.VisWorld.TurnPlayerID;

            if (mButtonHighlight != null)
            {
                mButtonHighlight.Unparent();
            }

            // Self turn.
            if (FApp.VisWorld.IsControlPlayersTurn())
            {
                // Reset end turned state.
                if (mHasRounds)
                {
                    mTurnButtonNodeBackground.SetSprite("EndTurnButtonRoundBackground.Faction" + mFactionID.ToString("D3") + ".png");
                }
                else
                {
                    mTurnButtonNodeBackground.SetSprite("EndTurnButtonNoRoundBackground.Faction" + mFactionID.ToString("D3") + ".png");
                }
                mTurnButton.SetBackground("EndTurnButtonSelfTurn.png");
                mTurnButton.SetText(FLoc.GetString("PageGame.TurnButton.Yours"));
                mTurnButton.Color = FColorNames.Get("UIBody");
                mTurnButton.Enable();
            }
            // Enemy turn.
            else
            {
                // Always behave as if the button was tapped.
                if (mHasRounds)
                {
                    mTurnButtonNodeBackground.SetSprite("EndTurnButtonRoundBackground.Disabled.png");
                }
                else
                {
                    mTurnButtonNodeBackground.SetSprite("EndTurnButtonNoRoundBackground.Disabled.png");
                }
                mTurnButton.SetBackground("EndTurnButtonEnemyTurn.png");

                // On Teams, ally player turn.
                if (FApp.VisWorld.ControlPlayer.IsAlly(FApp.VisWorld.TurnPlayer))
                {
                    mTurnButton.SetText(FLoc.GetString("PageGame.TurnButton.Ally"));
                }
                else
                {
                    mTurnButton.SetText(FLoc.GetString("PageGame.TurnButton.Enemy"));
                }

                mTurnButton.Color = Color.grey;
                mTurnButton.Disable(false);
            }

            // Set round indicators.
            if (mHasRounds)
            {
                // Set round indicators.
                for (int i = 0; i < mRoundPips.Count; ++i)
                {
                    // Pip i is shown when i <= RoundCount. RoundCount 0 shows pip 0, RoundCount 2
                    // shows pips 0 to 2, and 11 or more shows all twelve.
                    if (i <= FApp.VisWorld.SimWorld.RoundCount)
                    {
                        mRoundPips[i].SetParent(this);
                    }
                    else
                    {
                        mRoundPips[i].Unparent();
                    }
                }
            }
        }
        else if (FApp.VisWorld.IsControlPlayersTurn() && FApp.VisWorld.SimWorld != null)
        {
            SyncTurnButtonOtherPlayersTurn();
        }

        // The wait spinner state is applied on every call, whether or not the turn changed.
        SyncTurnButtonWait();
    }


    protected void SyncTurnButtonWait()
    {
        // The spinner's OnStage flag serves as the current state, so the spinner is parented and
        // the button disabled only on the change into waiting, and not on every frame.
        if (mTurnButtonWait && !mTurnButtonSpinner.OnStage)
        {
            mTurnButtonSpinner.SetParent(mTurnButton);
            mTurnButton.Disable(true, false);
            mTurnButton.Label.Visible = false;
        }
        else if (!mTurnButtonWait && mTurnButtonSpinner.OnStage)
        {
            mTurnButtonSpinner.Unparent();
            mTurnButton.Label.Visible = true;
        }
    }


    public void ConfirmTurnButton()
    {
    }


    /// <summary>
    /// Clears the idle state. The null checks let SetFaction call this method safely at any point
    /// after construction.
    /// </summary>
    private void MarkTurnNotOver()
    {
        mTurnIsOver = false;

        if (mTurnButton != null)
        {
            mTurnButton.RemoveAllActions();
            mTurnButton.Scale = 1.0f;
        }

        if (mButtonHighlight != null)
        {
            mButtonHighlight.Unparent();
        }
    }


    public void EnableTurnButtonWait(bool enable)
    {
        mTurnButtonWait = enable;
        // Syncs right away so the spinner appears without waiting for Update. The sync does
        // nothing while no sim world exists.
        SyncTurnButton();
    }


    public void Show(bool v)
    {
        Visible = v;
        mTurnButton.Enable(v);
    }
};
