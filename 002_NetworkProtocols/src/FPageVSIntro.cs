/*
 * Runs a modal pre-game intro page that shows a map title and description panel and a ready
 * button, then hands control to the simulation once the local player is ready. When the page is
 * added to the stage it lays itself out, re-arms the button, clears the readiness flag and plays
 * its intro animation. Each update during pre-game refreshes the button's countdown text. Either a
 * button press or the countdown reaching zero marks the player ready, slides the page out and
 * starts the next player turn. The shared flag `mReadied` stops that ready path from running twice
 * per showing. ShowIntro picks timer mode and fills or detaches the details panel from localized
 * map strings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TangoSim;
using TangoMetaShared;

public class FPageVSIntro : FUIPage
{
    private const float cBackgroundAlpha = 0.25f;
    private const float cTransitionDurationIn = 0.4f;
    private const float cTransitionDurationOut = 0.2f;

    /// <summary>
    /// Applied as the page scale on non-mobile builds, so every child is drawn at 80% size.
    /// </summary>
    private static readonly float cStandaloneScaleMultiplier = 0.8f;

    protected FNode mDialog;
    protected FUICollider mCollider;
    protected FNode mCenterNode;

    protected FNode mDetailsNode;
    protected FLabel mDetailsTitle;
    protected FLabel mDetailsLabel;

    protected FSlicedSprite mDetailsNodeBackground;
    protected FSlicedSprite mDetailsNodeBorder;

    private FPlayButton mReadyButton;

    /// <summary>
    /// When false, HandleUpdate skips both the countdown text and the timeout. ShowIntro sets it.
    /// </summary>
    protected bool mUseTimer = true;

    /// <summary>
    /// Set by the button handler or by the timeout, and cleared in HandleAddedToStage, so one
    /// showing marks the player ready only once.
    /// </summary>
    private bool mReadied = false;

    public FPageVSIntro(string name) : base(name)
    {
        if (!FApp.OnMobile())
        {
            // On standalone, we'll always slightly shrink down all UI elements
            // to allow them to get a bit more breathing room and prevent some
            // of the edges from getting unnecessarily cut off on smaller resolutions.
            Scale = cStandaloneScaleMultiplier;
        }

        // Sized to the full screen in LayoutPage and used together with `Modal`.
        mCollider = new FUICollider(Name + ".Collider", false);
        mCollider.SetParent(this);

        Modal = true;

        mDialog = new FNode("Dialog");
        mDialog.SetParent(this);

        mCenterNode = new FNode(Name + ".CenterNode");
        mCenterNode.SetParent(this);

        mDetailsNode = new FNode(Name + ".DetailsNode");
        mDetailsNode.SetParent(this);

        mDetailsNodeBackground = new FSlicedSprite(Name + ".DetailsNode.Background", "FrameRoundedCorners.png", -1.0f);
        mDetailsNodeBackground.SetParent(mDetailsNode);

        mDetailsNodeBorder = new FSlicedSprite(Name + ".DetailsNode.Background", "OpenPackBorder2.png", -1.0f);
        mDetailsNodeBorder.SetParent(mDetailsNode);

        mDetailsTitle = new FLabel(Name + ".DetailsNode.MapTitle", "DefaultStyle", string.Empty, 48, true, true, false);
        mDetailsTitle.SetParent(mDetailsNode);
        mDetailsTitle.Color = FUI.Colors.SpindleText;

        mDetailsLabel = new FLabel(Name + ".DetailsNode.MapDetails", "DefaultStyleLight", string.Empty, 36, true, true, false);
        mDetailsLabel.SetParent(mDetailsNode);
        mDetailsLabel.Color = FColorNames.Get("UIBody");
        mDetailsLabel.Wrap = true;

        //CREATE BUTTON
        mReadyButton = new FPlayButton(Name + ".ReadyButton", true);
        // The no-timer text is the initial label. HandleUpdate replaces it with a countdown once
        // five seconds or fewer remain.
        mReadyButton.SetText(FLoc.GetString("VSIntro.SkipIntro.NoTimer"));
        mReadyButton.SetGlow(true);
        mReadyButton.AddHandleRelease(HandleReadyButton);
        mReadyButton.SetParent(mCenterNode);
    }

    public override void LayoutPage()
    {
        base.LayoutPage();

        mDialog.DockInside(this, InnerDock.Center, Futile.Screen.Size, 0, 0);

        mCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size, 0, 0);

        // Half the screen height beyond 1080. A 1200-pixel screen gives (1200-1080)*0.5 = 60, and
        // a 1080 screen gives 0.
        float transformOffset = (Futile.Screen.Height - 1080.0f) * 0.5f;

        // With an offset of 60 this is 240 + 60*0.2 = 252, and the panel is docked 128 + 60 = 188
        // above centre below.
        float windowBottomHeight =  240.0f + transformOffset * cTransitionDurationOut;
        float windowBottomWidth = 960.0f;
        if (!FApp.OnMobile())
        {
            // Non-mobile builds widen the panel to 1035.
            windowBottomWidth += 75.0f;
        }
        

        mCenterNode.DockInside(this, InnerDock.Center, new Vector2(256.0f, 256.0f), 0.0f, 0.0f);
        // The button is laid out before docking because the DockInside call reads the `Size` that
        // Layout produces.
        mReadyButton.Layout(new Vector2(300.0f, 300.0f));
        mReadyButton.DockInside(mCenterNode, InnerDock.Center, mReadyButton.Size, 0.0f, -160.0f);

        mDetailsNode.DockInside(this, InnerDock.Center, new Vector2(windowBottomWidth, windowBottomHeight), 0, 128.0f + transformOffset);

        
        mDetailsNodeBackground.ExpandToFill(mDetailsNode, 0.0f, 0.0f);
        mDetailsNodeBorder.DockInside(mDetailsNode, InnerDock.Center, new Vector2(windowBottomWidth + 32.0f, windowBottomHeight + 32.0f), 0.0f, 0.0f);
        
        mDetailsTitle.DockInside(mDetailsNode, InnerDock.Top, new Vector2(windowBottomWidth, 56.0f), 0.0f, -24.0f);
        // The description sits under the title and gets the panel height minus 104, which is 136
        // at 1080.
        mDetailsLabel.DockOutside(mDetailsTitle, OuterDock.Bottom, new Vector2(windowBottomWidth, windowBottomHeight - 104.0f), 0.0f, 0.0f);
    }

    /// <summary>
    /// Disabling the button and setting `mReadied` first keeps the timeout in HandleUpdate from
    /// repeating this work. The begin-gameplay command is sent whenever a connection exists,
    /// whatever the state. Marking ready, transitioning out and starting the turn happen only in
    /// PreGame.
    /// </summary>
    public void HandleReadyButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        mReadyButton.Enable(false);
        mReadied = true;

        if (FApp.VisWorld.GameConnection != null)
            FApp.VisWorld.GameConnection.SendBeginGameplayCommand();

        if (FApp.VisWorld.SimWorld.State == FSimWorld.States.PreGame)
        {            
            if (FApp.PageVisWorld != null && FApp.PageVisWorld.OnStage && FApp.VisWorld != null)
            {
                FApp.PageVisWorld.SetPlayerReady(FApp.VisWorld.ControlPlayerID, true);
            }

            TransitionOut();

            // Simulation will stop gameplay until all human players are ready, at which point it syncs
            // to the next turntime number (to ensure all presentation machines are at the same point).
            FApp.VisWorld.SimWorld.StartNextPlayerTurn();
        }
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        // Layout is redone on every showing so it reflects the current screen size.
        LayoutPage();

        // Re-enabling the button and clearing `mReadied` lets a reused page go through the ready
        // path again.
        mReadyButton.Enable(true);
        mReadied = false;

        TransitionIn();
    }

    protected override void HandleUpdate()
    {
        base.HandleUpdate();

        // Outside pre-game the page leaves the button text and readiness untouched.
        if (FApp.VisWorld == null || FApp.VisWorld.SimWorld == null || FApp.VisWorld.SimWorld.IsPregame == false)
        {
            return;
        }

        if (mUseTimer == true)
        {
            Fix64 totalTimeRemain = FApp.VisWorld.SimWorld.TurnTimeRemaining;
            // Above five seconds the no-timer text is shown. At or below five, the remaining time
            // is rounded up: 3.2 displays 4.
            if (totalTimeRemain > 5.0f) //UI is not being updated on updated on simulation so time remaining will always be multiples of turnsim time
            {   //Don't show a countdown timer, will start when all players are ready.
                mReadyButton.SetText(FLoc.GetString("VSIntro.SkipIntro.NoTimer"));
            }
            else
            {   //Display Countdown timer
                int displayTime = Fix64.CeilToInt(totalTimeRemain);
                // A time of -1.5 rounds up to -1 and is clamped here, so 0 is shown.
                if (displayTime < 0)
                {
                    displayTime = 0;
                }
                    
                mReadyButton.SetText(FLoc.Format("VSIntro.SkipIntro", displayTime));
            }

            // Timeout takes the same path as pressing the button. It runs only once until the page
            // is added to the stage again.
            if (totalTimeRemain <= Fix64.Zero && !mReadied)
            {
                mReadyButton.Enable(false);
                mReadied = true;

                if (FApp.VisWorld.SimWorld.State == FSimWorld.States.PreGame)
                {            
                    if (FApp.PageVisWorld != null && FApp.PageVisWorld.OnStage && FApp.VisWorld != null)
                    {
                        FApp.PageVisWorld.SetPlayerReady(FApp.VisWorld.ControlPlayerID, true);
                    }

                    TransitionOut();

                    // Simulation will stop gameplay until all human players are ready, at which point it syncs
                    // to the next turntime number (to ensure all presentation machines are at the same point).
                    FApp.VisWorld.SimWorld.StartNextPlayerTurn();
                }
            }
        }
    }

    public override void TransitionIn()
    {
        base.TransitionIn();

        // center node
        mCenterNode.RemoveAllActions();
        // The centre node starts one screen height below and tweens to y 0 over 1.4 seconds.
        mCenterNode.y = -Screen.height;
        FEntityActionSpawn centerNodeTransition = new FEntityActionSpawn(
            new FEntityActionTweenPropertyToFloat(1.4f, "y", 0, GoEaseType.ElasticInOut)
        );
        mCenterNode.AddAction(centerNodeTransition);

        // details node
        mDetailsNode.Alpha = 0;
        FEntityActionSequence detailsNodeTransition = new FEntityActionSequence(
            new FEntityActionDelay(cTransitionDurationIn - 0.1f),
            new FEntityActionSpawn(
                new FEntityActionTweenPropertyToFloat(0.1f, "Alpha", 0.3f, 1.0f, GoEaseType.Linear),
                new FEntityActionSequence(
                    new FEntityActionTweenPropertyToFloat(cTransitionDurationOut, "Scale", cTransitionDurationOut, 1.1f, GoEaseType.SineIn),
                    new FEntityActionTweenPropertyToFloat(0.05f, "Scale", 1.1f, 0.95f, GoEaseType.SineInOut),
                    new FEntityActionTweenPropertyToFloat(0.1f, "Scale", 1.0f, GoEaseType.ElasticInOut)
                )
            )
        );
        mDetailsNode.AddAction(detailsNodeTransition);
    }

    public override void TransitionOut()
    {
        base.TransitionOut();

        // center node
        mCenterNode.RemoveAllActions();
        // OnCompleteTransitionOut is called only after this 0.4-second slide ends. The 0.3-second
        // panel fade finishes before it.
        FEntityActionSequence centerNodeTransition = new FEntityActionSequence(
            new FEntityActionTweenPropertyToFloat(cTransitionDurationIn, "y", -Screen.height, GoEaseType.Linear),
            new FEntityActionCallMethod(OnCompleteTransitionOut, true)
        );
        mCenterNode.AddAction(centerNodeTransition);

        // details node
        mDetailsNode.RemoveAllActions();
        FEntityActionSequence detailsNodeTransition = new FEntityActionSequence(
            new FEntityActionTweenPropertyToFloat(cTransitionDurationIn - 0.1f, "Alpha", 1.0f, 0.0f, GoEaseType.Linear)
        );
        mDetailsNode.AddAction(detailsNodeTransition);

        // Show HUD elements
        if (FApp.PageVisWorld != null)
        {
            FApp.PageVisWorld.ShowPlayerStatus();
        }
    }

    /// <summary>
    /// Lookup falls back in steps. For "MapForestHard" it tries "MapForestHard", then "ForestHard",
    /// then "Forest", each with ".VisibleName". It stops at the first non-empty result, and the
    /// description uses whichever key it ended on.
    /// </summary>
    public void GetMapDetails(out string mapName, out string mapDetails)
    {		
        // Both outputs stay empty when there is no VisWorld or SimWorld.
        mapName = string.Empty;
        mapDetails = string.Empty;

        if (FApp.VisWorld != null && FApp.VisWorld.SimWorld != null)
        {
            string mapKeyName = FApp.VisWorld.SimWorld.MapName;
            string localizedMapName = FLoc.GetString(mapKeyName + ".VisibleName", true);

            // If we've got multiple modes/skins/difficulties for the same map, try fallback to generic map name without difficulty.
            if (string.IsNullOrEmpty(localizedMapName) && FApp.VisWorld.SimWorld.MapName.StartsWith("Map"))
            {
                mapKeyName = mapKeyName.Remove(0, 3); // "Map"
                localizedMapName = FLoc.GetString(mapKeyName + ".VisibleName", true);
            }

            if (string.IsNullOrEmpty(localizedMapName) && FApp.VisWorld.SimWorld.MapName.EndsWith("Hard"))
            {
                mapKeyName = mapKeyName.Remove(mapKeyName.Length - 4, 4); // "Hard"
                localizedMapName = FLoc.GetString(mapKeyName + ".VisibleName", true);
            }
            
            mapName = localizedMapName;
            mapDetails = FLoc.GetString(mapKeyName + ".Details", true);
      
        }
    }

    public void ShowIntro(string mapName, bool useTimer)
    {
        mUseTimer = useTimer;

        if (useTimer == false && mReadyButton != null)
        {
            mReadyButton.SetText(FLoc.GetString("VSIntro.SkipIntro.NoTimer"));
        }
        
        string mapNameString = string.Empty;
        string mapDetailsString = string.Empty;
        GetMapDetails(out mapNameString, out mapDetailsString);
        // The panel is shown only when both strings are non-empty. Re-parenting here restores a
        // panel that an earlier call detached.
        if (!string.IsNullOrEmpty(mapNameString) && !string.IsNullOrEmpty(mapDetailsString))
        {
            mDetailsNode.SetParent(this);
            mDetailsTitle.Text = mapNameString;
            mDetailsLabel.Text = mapDetailsString;
        }
        else
        {
            mDetailsNode.Unparent();
        }
    }
}
