/*
 * Builds and animates the post-game ranked result: an avatar, a progress bar with a rank label
 * inside it, and a score-change label, laid out left to right. Setup must run first. It derives
 * the rank and points before the game by subtracting the score change from the player's current
 * ranked score, lays out the children and sets AnimationDuration. StartAnimation then tweens the
 * bar from the old points to the new ones, passing through full or empty when the rank changes. On
 * a rank gain it calls CelebrateRankedUp to show the season-high label and the level-up effect.
 */
using System.Text;
using Assets.Scripts;
using TangoMeta;
using UnityEngine;

public class FRewardRankedUpNode : FNode {
    protected const float cProgressBarDuration = 1f;

    protected FUIAvatar mAvatar;
    protected FLabel mRankLabel;
    /// <summary>
    /// Created in the constructor but attached to the node only by CelebrateRankedUp, so it stays
    /// off screen unless a celebration runs; mRankUpFX is handled the same way.
    /// </summary>
    protected FLabel mSeasonHighRankLabel;
    protected FLabel mRankScoreLabel;
    protected FUIProgressBar mRankProgress;
    protected FGameObjectNode mRankUpFX;

    protected Vector2 mSize = Vector2.zero;

    protected int mBonus;
    /// <summary>
    /// Points within a rank; StartAnimation divides them by 100 to get a bar fraction, so they are
    /// treated as a 0 to 100 span.
    /// </summary>
    protected int mBeforePoints;
    protected int mBeforeRank;
    protected bool mBeforeChampion = false;

    protected int mAfterPoints;
    protected int mAfterRank;
    protected bool mAfterChampion = false;

    /// <summary>
    /// Score change with the bonus included; Setup recovers the before state by subtracting it from
    /// the current ranked score.
    /// </summary>
    protected int mScoreDelta;
    protected int mNextPlayerRank;

    public FRewardRankedUpNode(string name) : base(name) {
        mAvatar = new FUIAvatar(this.Name + ".Avatar");
        mAvatar.SetParent(this);

        mRankProgress = new FUIProgressBar("ProgressBar", "ProgressBack2.png", "Progress2.png", "Progress2.png");
        mRankProgress.SetParent(this);
        mRankProgress.SetBackgroundColor(FColorNames.Get("UIBlueButton"));
        mRankProgress.DefaultForegroundColor = FColorNames.Get("UIBlueButton");

        mRankLabel = new FLabel(this.Name + ".RankLabel", "DefaultStyle", string.Empty, 64, true, true, false);
        mRankLabel.JustificationX = Sides.Right;
        mRankLabel.SetParent(this);

        mSeasonHighRankLabel = new FLabel(this.Name + ".ScoreLabel", "DefaultStyleStroke", FLoc.GetString("RankedScore.SeasonHighRank"), 64, true, true, false);
        mSeasonHighRankLabel.Color = FColorNames.Get("UIBody");

        mRankScoreLabel = new FLabel(this.Name + ".RankUpLabel", "DefaultStyleStroke", string.Empty, 64, true, true, false);
        mRankScoreLabel.Color = FColorNames.Get("UITitle");
        mRankScoreLabel.SetParent(this);

        mRankUpFX = new FGameObjectNode("Prefabs/UI/FXPostGameLevelUp");
    }

    // Accessors

    public Vector2 Size {
        get { return mSize; }
    }

    public Vector2 Position1 { get; set; }
    public Vector2 Position2 { get; set; }

    public float AnimationDuration { get; protected set; }

    // Public methods

    public bool Setup(Vector2 size, int delta, int bonus) {
        // Without player data no rank can be derived, so nothing is laid out and the caller gets
        // false.
        if (FApp.PlayerMeta == null) {
            return false;
        }

        mSize = size;
        // The bonus is folded into the delta, so both the label and the before-rank count it: with
        // delta 20 and bonus 5 the before score is the current score minus 25.
        mScoreDelta = delta + bonus;
        mBonus = bonus;

        // Get ranking before this game.
        mBeforePoints = 0;
        mBeforeRank = 0;
        mBeforeChampion = false;
        FMeta.GetRank(FApp.PlayerMeta.RankedScore - mScoreDelta, out mBeforeRank, out mBeforePoints, out mBeforeChampion);

        // Get ranking after reward.
        mAfterPoints = 0;
        mAfterRank = 0;
        mAfterChampion = false;
        FMeta.GetRank(FApp.PlayerMeta.RankedScore, out mAfterRank, out mAfterPoints, out mAfterChampion);

        FMetaProtoAvatar avatarProto = FMeta.AvatarManager.GetProtoAvatar(FApp.PlayerMeta.CurrentAvatar);

        // Falls back to the first avatar in the list when the current avatar has no proto.
        string avatarIcon = avatarProto != null ? avatarProto.Icon : FMeta.AvatarManager.AvatarList[0].Icon;

        this.AnimationDuration = 0.0f;

        // Clears any tween left from an earlier run so it cannot keep driving the percentage set
        // below.
        mRankProgress.RemoveAllActions();

        Vector2 avatarSize = new Vector2(FRewardRevealNode.cResourceIconSize, FRewardRevealNode.cResourceIconSize);
        // Keeps the bar at a 136 by 30 aspect ratio; a width of 272 gives a height of 60.
        Vector2 progressSize = new Vector2(mSize.x, mSize.x * 30.0f / 136.0f);

        // Avatar
        mAvatar.SetData(avatarIcon);
        mAvatar.DockInside(this, InnerDock.Bottom, avatarSize);
        mAvatar.Layout(avatarSize);
        // Ranking Progress
        mRankProgress.DockOutside(mAvatar, OuterDock.Right, progressSize);

        mRankLabel.DockInside(mRankProgress, InnerDock.Center, progressSize);
        // Shows the old rank first; StartAnimation writes the new rank midway when the rank
        // changes.
        mRankLabel.Text = FLoc.Format("RankedScore.Rank", mBeforeRank);

        // Ranking score
        mRankScoreLabel.DockOutside(mRankProgress, OuterDock.Right, progressSize);
        mRankScoreLabel.Text = FLoc.Format("RankedScore.RankDelta", mScoreDelta);

        // The bar starts at the old points, the same start value StartAnimation uses.
        float newValue = FMeta.GetRankProgress(mBeforePoints);
        float resourceAnimDuration = 1.0f;
        this.AnimationDuration += resourceAnimDuration;

        mRankProgress.SetPercentage(newValue, true, true);
        // A rank change adds one second to the one-second base, so callers wait 2 seconds instead
        // of 1.
        if (mAfterRank != mBeforeRank) {
            this.AnimationDuration += 1.0f;
        }

        return true;
    }

    /// <summary>
    /// Picks one of four bar animations from where the old points plus the change land. With no
    /// gain and a zero ranked score the bar is set to empty. At 100 or more the bar fills, the
    /// label takes the new rank with a scale pulse and a celebration, then the bar refills from
    /// empty. Below 0 the bar drains, the label switches, then the bar drops from full. Otherwise a
    /// single one-second tween runs from the old points to the new.
    /// </summary>
    public void StartAnimation() {
        float startValue = FMeta.GetRankProgress(mBeforePoints);
        FEntityActionSequence progressAction = new FEntityActionSequence();

        if (mScoreDelta <= 0 && FApp.PlayerMeta.RankedScore == 0) {
            mRankProgress.SetPercentage(0.0f, true, true);
        } else if (mBeforePoints + mScoreDelta >= 100) {
            progressAction = new FEntityActionSequence(
                new FEntityActionTweenPropertyToFloat(0.5f, "Percentage", (float) mBeforePoints / 100.0f, 1.0f, GoEaseType.Linear),
                new FEntityActionCallMethod(
                    delegate() {
                        mRankLabel.Text = FLoc.Format("RankedScore.Rank", mAfterRank);

                        FEntityActionSequence rankIncreaseFx = new FEntityActionSequence(
                            new FEntityActionTweenPropertyToFloat(0.2f, "Scale", 1.0f, 1.2f, GoEaseType.Linear),
                            new FEntityActionTweenPropertyToFloat(0.2f, "Scale", 1.2f, 1.0f, GoEaseType.Linear));
                            mRankLabel.AddAction(rankIncreaseFx);

                        CelebrateRankedUp();
                    }, false),
                new FEntityActionTweenPropertyToFloat(0.5f, "Percentage", 0.0f, (float)mAfterPoints / 100.0f, GoEaseType.Linear));
        } else if (mBeforePoints + mScoreDelta < 0) {
            progressAction = new FEntityActionSequence(
                new FEntityActionTweenPropertyToFloat(0.5f, "Percentage", (float)mBeforePoints / 100.0f, 0.0f, GoEaseType.Linear),
                new FEntityActionCallMethod(
                    delegate() {
                        mRankLabel.Text = FLoc.Format("RankedScore.Rank", mAfterRank);
                    }, false),
                new FEntityActionTweenPropertyToFloat(0.5f, "Percentage", 1.0f, (float)mAfterPoints / 100.0f, GoEaseType.Linear));
        } else {
            progressAction = new FEntityActionSequence(
                new FEntityActionTweenPropertyToFloat(1.0f, "Percentage", (float)mBeforePoints / 100.0f, (float)mAfterPoints / 100.0f, GoEaseType.Linear));
        }

        // Snaps the bar to the old points before the queued tween starts.
        mRankProgress.SetPercentage(startValue, true, true);
        mRankProgress.AddAction(progressAction);
    }

    // Internal

    protected void CelebrateRankedUp() {
        // Runs from inside the rank-up tween sequence; without player data it returns early, so
        // neither the label nor the effect is shown.
        if (FApp.PlayerMeta == null) {
            return;
        }
        // The season-high label appears only for a positive change when the player meta also
        // reports ReachedNewRank.
        if (mScoreDelta > 0 && FApp.PlayerMeta.ReachedNewRank) {
            mSeasonHighRankLabel.SetParent(this);
            mSeasonHighRankLabel.DockOutside(mRankScoreLabel, OuterDock.Right, new Vector2(mSize.x, 96.0f));
            // Starts transparent so the 0.1-second alpha tween below fades it in.
            mSeasonHighRankLabel.Alpha = 0.0f;

            // Fade in new value
            mSeasonHighRankLabel.RemoveAllActions();
            mSeasonHighRankLabel.AddAction(new FEntityActionSequence(
                new FEntityActionTweenPropertyToFloat(0.1f, "Alpha", 1.0f)));
        }

        // Level Up FX.
        mRankUpFX.SetParent(this);
        // Centred on the progress bar at a 1 by 1 size, then moved to the bottom of the child
        // order.
        mRankUpFX.DockInside(mRankProgress, InnerDock.Center, new Vector2(1.0f, 1.0f));
        mRankUpFX.MoveToBottom();
    }
}
