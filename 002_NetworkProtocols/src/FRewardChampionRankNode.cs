/*
 * Sets up a reward node that shows the player's champion rank. It works out the rank before and
 * after a change in ranked score, then draws a fixed rank icon with the new rank number on top.
 */
using TangoMeta;
using UnityEngine;

public class FRewardChampionRankNode : FRewardRankedUpNode
{
    public static float cChampionRankIconSize = 192;

    public FRewardChampionRankNode(string name)
        : base(name)
    {
    }

    public bool Setup(Vector2 size, int championRankDelta, int mmr, int mmrDelta)
    {
        if (FApp.PlayerMeta == null)
        {
            return false;
        }

        mSize = size;

        mScoreDelta = championRankDelta;

        mBeforePoints = 0;
        mBeforeRank = 0;
        mBeforeChampion = false;
        // The score before the reward is the current ranked score minus the delta; e.g. a score of
        // 1500 with a delta of 25 is looked up as 1475.
        FMeta.GetRank(FApp.PlayerMeta.RankedScore - mScoreDelta, out mBeforeRank, out mBeforePoints, out mBeforeChampion);

        mAfterPoints = 0;
        mAfterRank = 0;
        mAfterChampion = false;
        FMeta.GetRank(FApp.PlayerMeta.RankedScore, out mAfterRank, out mAfterPoints, out mAfterChampion);

        FMetaProtoAvatar protoAvatar = FMeta.AvatarManager.GetProtoAvatar(FApp.PlayerMeta.CurrentAvatar);

        AnimationDuration = 0.0f;

        Vector2 iconSize = new Vector2(cChampionRankIconSize, cChampionRankIconSize);

        mAvatar.SetData("RankIconElo.png");
        mAvatar.ShowFrame(false);
        mAvatar.DockInside(this, InnerDock.Top, iconSize, 0.0f, 0.0f);
        mAvatar.Layout(iconSize);

        // Only the rank after the change is shown, as a label centred on the icon.
        mRankLabel = new FLabel(Name + " .ChampionRankLabel", "DefaultStyleStroke", mAfterRank.ToString(), 72, true, true, false);
        mRankLabel.SetParent(this);
        mRankLabel.DockInside(mAvatar, InnerDock.Center, iconSize, -3,0);

        return true;
    }
}
