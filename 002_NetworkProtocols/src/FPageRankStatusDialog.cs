/*
 * Adds rank content to the OK dialog: a large centred rank label, a question button that opens an
 * explanatory OK dialog, an optional glow behind the visual and a progress bar labelled "X of Y".
 * After construction, callers fill it through SetupVisualText, SetCurrentRankProgress and
 * SetIconHighlight. The rank label is only attached to the visual node when SetupVisualText runs.
 */
using System;
using UnityEngine;

/// <summary>
/// This is RankStatus page
/// that shows the rank progress bar
/// </summary>
public class FPageRankStatusDialog : FPageOkDialog {
    //--------------------------------- Settings
    protected FLabel mProgressBarTextLabel;
    protected FLabel mRankLabel;
    protected FUIProgressBar mProgressBar;
    protected FGameObjectNode mIconHighlightFX;

    protected Vector2 mMargin = new Vector2(8f, 8f);

    public FPageRankStatusDialog(string name) : base(name) {
        mRankLabel = new FLabel(Name + ".Rank", "DefaultStyleStroke", string.Empty, 172f, true, true, false);
        mRankLabel.Color = FColorNames.Get("UIBody");
        mRankLabel.JustificationX = FNode.Sides.CenterX;
        mTitleBar.SetQuestionButton(HandleQuestionButton, true);
    }

    public void HandleQuestionButton() {
        FApp.HUD.OpenOkDialog(FLoc.GetString("PageRankStatus.Question.Title", false), FLoc.GetString("PageRankStatus.Question.Details", false), null, null, null, TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
    }

    /// <summary>
    /// The glow is created once and reused, so repeat calls only re-dock and restyle it at 0.3
    /// alpha. The visual node is then moved to the top so it is drawn over the glow.
    /// </summary>
    public void SetIconHighlight(float scale) {
        if (mIconHighlightFX == null) {
            mIconHighlightFX = new FGameObjectNode("Prefabs/UI/FXHomeBoxGlow");
        }

        mIconHighlightFX.SetParent(this);
        mIconHighlightFX.ExpandToFill(mVisualNode, 0f, 0f);
        mIconHighlightFX.Scale = scale;
        mIconHighlightFX.Color = Color.white;
        mIconHighlightFX.DockInside(mVisualNode, InnerDock.Center, mVisualSize, 0, 0);
        mIconHighlightFX.Alpha = 0.3f;
        mVisualNode.MoveToTop();
    }

    /// <summary>
    /// Each call builds a new bar and label. The fill is value / maxValue, so 30 of 120 gives 0.25,
    /// and the text label is centred over the bar at the same size.
    /// </summary>
    public void SetCurrentRankProgress(float value, float maxValue, Vector2 size, Vector2 Offset) {
        mProgressBar = new FUIProgressBar(Name + ".Progress", "ProgressBack2.png", "Progress2.png", "Progress2.png");
        mProgressBar.SetBackgroundColor(FColorNames.Get("UIBlueButton"));
        mProgressBar.DefaultForegroundColor = FColorNames.Get("UIBlueButton");
        mProgressBar.DefaultMidgroundColor = FColorNames.Get("UIBlueButton");

        mProgressBar.SetParent(mDialog);
        Vector2 defaultResourceSize2 = size;
        mProgressBar.DockInside(mDialog, InnerDock.Bottom, defaultResourceSize2, Offset);

        mProgressBar.SetPercentage(value / maxValue, false, false);

        var progressDetails = FLoc.Format("RewardReveal.Shard.XofY", value, maxValue);
        mProgressBarTextLabel = new FLabel(Name + ".LowerProgressDetails", "DefaultStyle", progressDetails, 72f, true, true, false);
        mProgressBarTextLabel.Color = FColorNames.Get("UIBody");
        mProgressBarTextLabel.SetParent(mDialog);
        mProgressBarTextLabel.JustificationX = FNode.Sides.CenterX;

        mProgressBarTextLabel.DockInside(mProgressBar, InnerDock.Center, defaultResourceSize2, 0f, 0f);
    }

    internal void SetupVisualText(string text) {
        // The label is docked against the visual node with a small offset and then parented to it.
        mRankLabel.DockInside(mVisualNode, InnerDock.Center, new Vector2(600,600), -15f, -3f);
        mRankLabel.Text = "" + text;
        mRankLabel.SetParent(mVisualNode);
    }
}
