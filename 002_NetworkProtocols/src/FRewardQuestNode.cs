/*
 * Lays out and starts the quest section of the rewards page: a titled, rounded panel holding one
 * FRewardQuestEntry per changed quest. Setup builds the entries and sets how long the section
 * animates. SelfResizeExtents stacks them upward from the bottom, with the title above the top
 * one. StartAnimation starts each entry's own animation.
 */
using UnityEngine;
using System.Collections.Generic;
using TangoMeta;


public class FRewardQuestNode : FNode
{
    protected FLabel mTitle = null;
    protected FSlicedSprite mBackground = null;

    protected FRewardQuestEntry[] mQuests;

    protected Vector2 mSize = Vector2.zero;

    public FRewardQuestNode(string name) : base(name)
    {
        mBackground = new FSlicedSprite(Name + ".Background", "FrameRoundedCorners.png");
        mBackground.SetParent(this);

        mTitle = new FLabel("FusionPanelTitle", "DefaultStyle", FLoc.GetString("PageReward.QuestProgress"), 48, true, true, false);
        mTitle.SetParent(this);
        mTitle.Wrap = true;
        mTitle.Color = FColorNames.Get("UITitle");
    }

    public Vector2 Size
    {
        get
        {
            return mSize;
        }
    }

    public Vector2 Position1
    {
        get;
        set;
    }

    public Vector2 Position2
    {
        get;
        set;
    }

    public float AnimationDuration
    {
        get;
        protected set;
    }

    public bool Setup(Vector2 size, List<FMetaChangeString> quests)
    {
        FPlayerMeta meta = FApp.PlayerMeta;
        if (meta == null)
        {
            return false;
        }

        mSize = size;

        // One entry per change string, in list order; each gets the full node size, which it uses
        // for its label width.
        mQuests = new FRewardQuestEntry[quests.Count];

        AnimationDuration = 1.2f;
        int index = 0;
        foreach (FMetaChangeString quest in quests)
        {
            FRewardQuestEntry entry = new FRewardQuestEntry(quest.GetLootString(), quest, mSize);
            entry.SetParent(this);
            mQuests[index] = entry;
            index++;

            if (entry.Complete)
            {
                // Any completed quest lengthens the section's time from 1.2 to 1.5 seconds,
                // leaving room for the completion effects.
                AnimationDuration = 1.5f;
            }
        }

        return true;
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        Futile.Instance.RemoveSignalUpdate(HandleUpdate);
        Futile.Instance.AddSignalUpdate(HandleUpdate);
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
        Futile.Instance.RemoveSignalUpdate(HandleUpdate);
    }

    protected override void HandleUpdate()
    {
        base.HandleUpdate();
    }

    public override void SelfResizeExtents()
    {
        base.SelfResizeExtents();

        // Each row is a third of the node's height minus 8. The first is docked at the bottom,
        // each later one above the previous with an offset of 4, and the title takes a row above
        // the last.
        Vector2 entSize = new Vector2(mSize.x, (mSize.y / 3) - 8);

        int index = 0;
        foreach (FRewardQuestEntry quest in mQuests)
        {
            if (index == 0)
            {
                quest.DockInside(this, InnerDock.Bottom, entSize);
            }
            else
            {
                quest.DockOutside(mQuests[index -1], OuterDock.Top, entSize, 0, 4);
            }
            index++;
        }

        mTitle.DockOutside(mQuests[index - 1], OuterDock.Top, entSize, 0, 4);

        // The background covers all rows plus the title; e.g. a 600x300 size with 2 quests gives
        // 600x92 rows and a 664x300 panel (92*3 + 3*8), with a -12 vertical offset.
        mBackground.DockInside(this, InnerDock.Bottom, entSize.x + 64, entSize.y * (index + 1) + (index + 1) * 8, 0, -12);
    }

    public void StartAnimation()
    {
        foreach (FRewardQuestEntry quest in mQuests)
        {
            quest.StartAnimation();
        }
    }
}
