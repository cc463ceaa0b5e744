/*
 * Draws one player's mana as a globe with a number, animating each change. SetPlayer picks the
 * player by ID, and each later UpdateMana call compares the player's Mana and ManaCap with cached
 * values. On a change it tweens CurrMana toward the new value, shows a floating "+N" or "-N" label
 * and bounces the number, and it rebuilds the hover tooltip. UpdateManaFill maps CurrMana onto the
 * globe shader while the tween window is open, so the fill only moves while UpdateMana keeps being
 * called. The two static flyoff curves are shared by every instance and reloaded by each
 * constructor.
 */
using UnityEngine;
using TangoSim;

#pragma warning disable 649    // never assigned

public class FVisPlayerMana : FNode
{
    /// <summary>
    /// Both caches start at -1 so the first UpdateMana always sees a change.
    /// </summary>
    protected int mLastManaMax = -1;
    protected int mLastMana = -1;

    protected FGameObjectNode mManaGlobe;
    protected FSprite mManaBG;
    protected FLabel mManaText;
    protected FLabel mManaText2;
    protected bool mBouncingMana;
    protected FUICollider mCollider;

    protected bool mManaTweening = false;
    /// <summary>
    /// Set to 0.6s past the start of the 0.5s tween, so fill updates last until the tween has
    /// finished.
    /// </summary>
    public float mManaTweenTimeout = 0.0f;

    /// <summary>
    /// Static and overwritten by every constructor; if either prefab fails to load, both keep their
    /// earlier values.
    /// </summary>
    public static FAnimToCurveHelper ManaFlyoffCurvesPlayer;
    public static FAnimToCurveHelper ManaFlyoffCurvesEnemy;

    public FVisPlayerMana(FVisWorld visWorld, float x = 206, float y = 165) : base("VisPlayerMana")
    { 
        VisWorld = visWorld;
        Size = new Vector2(x, y);

        mCollider = new FUICollider(Name + ".VisPlayerManaCollider", false);
        mCollider.SetParent(this);
        mCollider.ReleaseActivationDistance = float.MaxValue;
        // The collider covers the left 80% of the width: with the default 206x165 it is 164.8x165.
        mCollider.DockInside(this, InnerDock.Left, Size-new Vector2(x*0.2f, 0), 0, 0);

        mManaGlobe = new FGameObjectNode("Prefabs/UI/FXManaGlobe");
        mManaGlobe.SetParent(this);
        mManaGlobe.DockInside(this, InnerDock.Center, Size, 0, 0);

        FNode parent = mManaGlobe;
        mManaText = new FLabel(Name + ".ManaText", "DefaultStyleStroke", string.Empty, 72, false, true);
        mManaText.SetParent(parent);
        mManaText.Color = Color.white;
        // The label is at most 116 wide, narrower when the globe itself is narrower.
        Vector2 textSize = new Vector2(Mathf.Min(116f, x), 96f);
        mManaText.DockInside(parent, InnerDock.Center, textSize, -1, -3);

        mManaText2 = new FLabel(Name + ".ManaText2", "DefaultStyleStroke", string.Empty, 36, true, true);
        mManaText2.SetParent(parent);
        mManaText2.Color = Color.white;
        mManaText2.Justify(Sides.Left, Sides.Bottom);
        mManaText2.DockOutside(mManaText, OuterDock.BottomRight, textSize.x, 50, 0, 30);

        GameObject fxPrefabPlayer = FUtil.LoadPrefab("Prefabs/UI/ManaFlyoff_Player");
        GameObject fxPrefabEnemy = FUtil.LoadPrefab("Prefabs/UI/ManaFlyoff_Enemy");

        if (fxPrefabPlayer != null && fxPrefabEnemy != null)
        {
            // Keeps the loaded prefab objects alive across scene loads, since the static fields
            // keep pointing at their components.
            MonoBehaviour.DontDestroyOnLoad(fxPrefabPlayer);
            ManaFlyoffCurvesPlayer = fxPrefabPlayer.GetComponent<FAnimToCurveHelper>();

            MonoBehaviour.DontDestroyOnLoad(fxPrefabEnemy);
            ManaFlyoffCurvesEnemy = fxPrefabEnemy.GetComponent<FAnimToCurveHelper>();
        }
        else
        {
            FConsole.Error("Can't load mana FX prefab");
        }
    }

    public FLabel ManaText { get { return mManaText; } }
    public float CurrMana { get; set; }
    public FVisWorld VisWorld { get; protected set; }
    public Vector2 Size { get; protected set; }

    public int PlayerID { get; protected set; }
    /// <summary>
    /// Both players are looked up by PlayerID on every access and are null while the world is
    /// missing.
    /// </summary>
    public FSimPlayer SimPlayer { get { return VisWorld != null && VisWorld.SimWorld != null ? VisWorld.SimWorld.GetPlayer(PlayerID) : null; } }
    public FVisPlayer VisPlayer { get { return VisWorld != null ? VisWorld.GetVisPlayer(PlayerID) : null; } }



    public void UpdateMana(bool forceUpdate, bool goingRight)
    {
        // Checks the global FApp.VisWorld, while the player lookup below goes through this node's
        // VisWorld.
        if (FApp.VisWorld == null || FApp.VisWorld.SimWorld == null) return;
        FVisPlayer mVisPlayer = VisPlayer;
        if (mVisPlayer == null) return;

        if (mManaText != null && mManaText2 != null)
        {
            if (mVisPlayer.ManaCap != mLastManaMax || forceUpdate) {
                // The secondary label is cleared when the cap changes; nothing here writes other
                // text to it.
                mManaText2.Text = string.Empty;
                mLastManaMax = mVisPlayer.ManaCap;
            }

            if (mVisPlayer.Mana != mLastMana || forceUpdate)
            {
                if(mManaGlobe != null && mManaGlobe.GameObj != null)
                {
                    // Cancels any running mana tween on this node; the new tween starts from the
                    // cached mLastMana, not from the CurrMana reached so far. On the first update
                    // that start value is -1.
                    RemoveAllActions();

                    mManaTweening = true;
                    mManaTweenTimeout = Time.time + 0.6f;
                    FEntityActionSequence actSeq = new FEntityActionSequence(new FEntityAction[]
                    {
                        new FEntityActionSpawn(new FEntityAction[] {
                            new FEntityActionTweenPropertyToFloat(0.5f, "CurrMana", mLastMana, mVisPlayer.Mana, GoEaseType.BackIn)
                        }),
                        new FEntityActionCallMethod(
                            delegate
                            {
                                mManaTweening = false;
                            }
                        , false)
                    });
                    AddAction(actSeq);

                }

                if (mBouncingMana) {
                    // Stops a running bounce so that BounceMana below can start a new one instead
                    // of returning early.
                    mManaText.RemoveAllActions();
                    mBouncingMana = false;
                }

                bool isPlayer = PlayerID == VisWorld.ControlPlayerID;
                Color color = isPlayer ? Color.cyan : Color.red;
                FAnimToCurveHelper curve = isPlayer ? ManaFlyoffCurvesPlayer : ManaFlyoffCurvesEnemy;
                // Flyoff text starts 60 units above the centre for the controlled player and 60
                // below for others.
                Vector2 textStartPos = isPlayer ?  new Vector2(0, 60) : new Vector2(0, -60);

                // The mLastMana >= 0 test skips the flyoff on the first update. Example: mana 3 to
                // 5 shows "+2", and the label text is set later by the bounce sequence.
                if (mVisPlayer.Mana > mLastMana && mLastMana >= 0)
                {
                    string text = "+" + (mVisPlayer.Mana - mLastMana);
                    ManaFlyoff("DefaultStyleStroke", 96, text, color, textStartPos, 0f, curve);
                    BounceMana(0.15f);
                }
                else if(isPlayer && VisPlayer.Mana < mLastMana) 
                    {
                    // Losses only animate for the controlled player; an int ToString already
                    // carries the minus sign, so 5 to 3 shows "-2" in red.
                    string text = (mVisPlayer.Mana - mLastMana).ToString();
                    ManaFlyoff("DefaultStyleStroke", 96, text, Color.red, textStartPos, 0f, curve);
                    BounceMana(0.15f);
                }
                else
                {
                    // Other players' losses and the first update just set the number directly.
                    mManaText.Text = mVisPlayer.Mana.ToString();
                }


                mLastMana = mVisPlayer.Mana;

                    // The tooltip is rebuilt from scratch on each change with a name line and a
                    // line of mana, cap and mana per turn.
                    mCollider.ClearTooltip();
                    mCollider.AddCustomTooltipTextLine(new FUITooltipLine(FLoc.Format("PageGame.PlayerStatus.PlayerName", mVisPlayer.FriendlyNameWithGuildTag),
                                                                      false, false, "DefaultStyleLight", 36, FApp.VisWorld.GetPlayerUIColor1(mVisPlayer.ID),
                                                                      HorizSide.CenterX));
                    mCollider.AddCustomTooltipTextLine(new FUITooltipLine(FLoc.Format("PageGame.PlayerStatus.Mana",
                                                                              mVisPlayer.Mana,
                                                                              mVisPlayer.ManaCap,
                                                                              mVisPlayer.ManaPerTurn),
                                                                      true, false, "DefaultStyleLight", 36, Color.white, HorizSide.CenterX));
                // The controlled player's tooltip opens top-left; for others the side follows
                // goingRight.
                if(PlayerID == FApp.VisWorld.ControlPlayerID)
                {
                    mCollider.TooltipDock = OuterDock.TopLeft;
                }
                else if(goingRight)
                {
                    mCollider.TooltipDock = OuterDock.LeftAlignBottom;
                }
                else
                {
                    mCollider.TooltipDock = OuterDock.RightAlignBottom;
                }
            }
        }

        // Outside the tween window, or once the timeout has passed, the fill is left where it was.
        if (mManaTweening && mManaTweenTimeout > Time.time)
        {   
            UpdateManaFill();
        }
    }

    public void StartGame()
    {

    }

    public void StartTurn()
    {

    }

    public void EndTurn()
    {

    }

    public void Show(bool show)
    {
        // The collider, which carries the tooltip, is disabled together with the visuals.
        Visible = show;
        if (mCollider != null)
        {
            mCollider.Enabled = show;
        }
    }

    protected void UpdateManaFill()
    {
        if (mManaGlobe == null || mManaGlobe.GameObj == null) return;
        FVisPlayer mVisPlayer = VisPlayer;
        if (mVisPlayer == null) return;
        // Fill is CurrMana over the cap, clamped to at most 1: cap 10 with CurrMana 7.5 gives
        // 0.75, and CurrMana 12 gives 1. A zero cap gives 0 instead of dividing by zero.
        float fillValue = mVisPlayer.ManaCap == 0 ? 0 : Mathf.Min(1, (CurrMana / (float)mVisPlayer.ManaCap));   
        mManaGlobe.GameObj.SetMaterialFloatRecursive("_FillControl", fillValue);
    }

    public void SetPlayer(FVisPlayer player, bool goingRight)
    {
        if (player != null)
        {
            // PlayerID must be set first because every following call resolves the player through
            // it.
            PlayerID = player.ID;
            UpdateManaSkin();
            UpdateManaFill();
            // Forcing the update refreshes text, tooltip and tween even when the values match the
            // cache.
            UpdateMana(true, goingRight);
        }
    }

  

    protected void UpdateManaSkin()
    {
        if (PlayerID == VisWorld.ControlPlayerID) {
            mManaText.SetPointSize(72);
        }
        else {
            mManaText.SetPointSize(72);
        }
    }

    protected void BounceMana(float delay = 0f)
    {
        FVisPlayer mVisPlayer = VisPlayer;
        // A bounce already running is not restarted here, so callers must cancel it first to
        // replay it.
        if (mBouncingMana) return;
        if (mVisPlayer == null) return;
        mBouncingMana = true;

        // The sequence plays regen FX, waits the delay, writes the current Mana into the label,
        // then pulses its scale to 1.5, 1, 1.35 and back to 1 over 0.5s. It then clears the flag
        // so the next change can bounce.
        FEntityActionSequence actSeq = new FEntityActionSequence(new FEntityAction[]
        {
            new FEntityActionCallMethod(
                delegate
                {
                    ManaRegenFX();
                }
            , false),
            new FEntityActionDelay(delay, false),
            new FEntityActionCallMethod(
                delegate {
                    mManaText.Text = mVisPlayer.Mana.ToString();
                }
            , false),
            new FEntityActionTweenPropertyToFloat(0.15f, "Scale", 1.5f),
            new FEntityActionTweenPropertyToFloat(0.1f, "Scale", 1f),
            new FEntityActionTweenPropertyToFloat(0.15f, "Scale", 1.35f),
            new FEntityActionTweenPropertyToFloat(0.1f, "Scale", 1f),
            new FEntityActionCallMethod(
            delegate
            {
                mBouncingMana = false;
            }
            , false)
        });
        mManaText.RemoveAllActions();
        mManaText.AddAction(actSeq);
    }

    protected void ManaFlyoff(string font, int fontSize, string text, Color color, Vector2 startPosition, float delay, FAnimToCurveHelper curve)
    {   
        // Each flyoff is a new temporary label that starts invisible at zero scale until the curve
        // animation drives it.
        FLabel manaLabel = new FLabel(font, text, fontSize, true); 
        manaLabel.SetParent(this);
        manaLabel.Color = color;
        manaLabel.DockInside(this, InnerDock.Center, 320, 192, startPosition.x, startPosition.y);
        manaLabel.Scale = 0.0f;
        manaLabel.Alpha = 0.0f;

        FEntityActionSequence actSeq = new FEntityActionSequence(new FEntityAction[] 
        {
            new FEntityActionDelay(delay, false),
            new FEntityActionFNodeAnimation(curve, 1f, startPosition, new Vector2(48,48)),
            new FEntityActionCallMethod(delegate {
                // Removes the label once the 1s curve animation ends, so flyoffs do not pile up
                // under this node.
                manaLabel.Unparent();
            }, true),
        });

        manaLabel.AddAction(actSeq);
    }

    protected void ManaRegenFX()
    {
        GameObject go = FUtil.LoadPrefab("Prefabs/UI/FXManaGainProjectile");
        // Works on a clone of the loaded prefab, so each gain spawns its own effect instance.
        GameObject fx = go.Clone();
        FVisObject visObj = new FVisObject(fx);

        bool isPlayer = PlayerID == VisWorld.ControlPlayerID;
        if(isPlayer)
        {
            // The effect is placed on the mana icon: the player's own icon, or the icon on the
            // status panel of the player this node shows.
            visObj.Position = FApp.PageVisWorld.SelfManaIconWorldPos;
        }
        else
        {
            visObj.Position = FApp.PageVisWorld.GetStatusPanelForPlayer(VisPlayer).ManaIconWorldPos;
        }

        visObj.BeginFadeLifespan(0, 0.50f);
    }


}
