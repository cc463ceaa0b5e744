/*
 * Drives one quest row on the rewards page: a progress bar with the quest title, a fill animation,
 * and a check mark when the quest is completed. The constructor parses the quest change string and
 * calls Setup. Setup looks the quest up in the rewards page's cached quests to find the progress
 * before and after, sets the bar to the old value and hides the row. StartAnimation later shows
 * the row, slides it in and fills the bar; for completed quests it also runs a coroutine that
 * waits for the fill to end before playing the completion effects. GetQuestProgress separately
 * computes a 0..1 progress from the player's live quest data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TangoMeta;
using UnityEngine;

public class FRewardQuestEntry : FNode
{
    public FProtoQuest ProtoQuest
    {
        get
        {
            return mProtoQuest;
        }
    }

    public bool Complete
    {
        get
        {
            return mComplete;
        }
    }

    /// <summary>
    /// Start value for the progress tween; AnimateProgress tweens CurrAnimateProgress from here to
    /// its target.
    /// </summary>
    public float PrevAnimateProgress
    {
        get;
        set;
    }

    public float CurrAnimateProgress
    {
        get;
        set;
    }

    protected float MaxAnimateProgress
    {
        get;
        set;
    }

    protected FUIProgressBar mProgress = null;
    protected FProtoQuest mProtoQuest = null;
    protected FLabel mProgressText = null;
    protected FSprite mCheckMark = null;
    /// <summary>
    /// True while AnimateProgress runs; DoCompleteAction waits on it so the completion effects
    /// follow the bar fill.
    /// </summary>
    protected bool mProgressBarTweening = false;
    protected int mCount = 0;
    protected bool mComplete = false;
    /// <summary>
    /// False for quests whose goal is not positive; those skip the bar animation.
    /// </summary>
    protected bool mUseProgress = true;

    public FRewardQuestEntry(string name, FMetaChangeString quest, Vector2 size) : base(name)
    {
        mProgress = new FUIProgressBar("ProgressBar", "ProgressBack2.png", "Progress2.png", "Progress2.png");
        mProgress.SetParent(this);
        mProgress.AddForegroundPoint(1.0f, FColorNames.Get("UIBlueButton"));
        mProgress.DefaultForegroundColor = FColorNames.Get("UIBlueButton");
        mProgress.DefaultMidgroundColor = FColorNames.Get("UIBlueButton");
        mProgress.ExpandToFill(this);

        mProgressText = new FLabel("DefaultStyleLightStroke", "Reward", 36, false, false, true);
        mProgressText.SetParent(this);
        mProgressText.DockInside(this, InnerDock.Center, size.x - 16, 46);

        mCheckMark = new FSprite(Name + ".CheckMark", "CheckMark.png");

        if (quest != null)
        {
            // The change string is dot-separated, with the kind first and the quest name second;
            // e.g. QuestComplete.Name leads to Setup(Name, quantity, true), and other kinds leave
            // the row unset.
            string[] questTokens = quest.String.Split('.');
            if (questTokens.Length > 0)
            {
                switch (questTokens[0])
                {
                    case "QuestProgress":
                        Setup(questTokens[1], quest.Quantity, false);
                        break;
                    case "QuestComplete":
                        Setup(questTokens[1], quest.Quantity, true);
                        break;
                }
            }
        }
    }

    protected void Setup(string questName, int count, bool complete)
    {
        FProtoQuest proto = FMeta.QuestManager.GetQuest(questName);
        mProtoQuest = proto;
        // With no matching quest, the row keeps its default text and stays visible.
        if (proto == null)
        {
            return;
        }

        mProgressText.Text = FLoc.GetString(proto.Name + ".Title");

        mUseProgress = proto.GetGoal(true) > 0;

        mCount = count;
        mComplete = complete;

        // CachedQuests and CachedQuestProgress are read as parallel lists: the quest's index in
        // the first gives its earlier progress in the second.
        int cachedIndex = -1;
        int cachedProgressIndex = 0;
        foreach (FQuest cQuest in FApp.HUD.PageRewards.CachedQuests)
        {
            if (cQuest.Name == questName)
            {
                cachedIndex = cachedProgressIndex;
                break;
            }
            cachedProgressIndex++;
        }
        if (cachedIndex > -1)
        {
            FQuest cQuest = FApp.HUD.PageRewards.CachedQuests[cachedIndex];
            int oldProgress = FApp.HUD.PageRewards.CachedQuestProgress[cachedIndex];
            // A completed quest counts as fully at its goal; otherwise progress comes from the
            // player's current stats. E.g. old 3, new 5 and goal 10 fill the bar from 0.3 to 0.5.
            int newProgress = (complete) ? cQuest.GetGoal(true) : cQuest.GetCurrentProgress(FApp.PlayerMeta, FApp.MetaManager.GetStatsManager().PlayerStatsReadable);
            if (mUseProgress)
            {
                InitAnimateProgress(oldProgress, newProgress, cQuest.GetGoal(true));
            }
        }

        // Hidden until StartAnimation, so the row appears only when its slide-in runs.
        SetVisibleRecursive(false);
    }

    public void StartAnimation()
    {
        FGameUtil.ExecuteNextFrame(delegate() 
        {
            SetVisibleRecursive(true);
        });
        
        // The row is shifted 100 to the right and then tweened back by -100 over 0.4 s while
        // fading in over 0.2 s, so it ends where it was laid out.
        x += 100;

        FEntityActionSpawn slideIn = new FEntityActionSpawn(
            new FEntityActionTweenPropertyByFloat(0.4f, "x", -100, GoEaseType.QuadOut),
            new FEntityActionTweenPropertyToFloat(0.2f, "Alpha", 0, 1.0f, GoEaseType.QuadOut));

        AddAction(slideIn);

        if (mUseProgress)
        {
            AnimateProgress();
        }

        if (mComplete)
        {
            AnimateComplete(mCount, mUseProgress);
        }
    }

    /// <summary>
    /// Empty override: the row does no per-frame work of its own.
    /// </summary>
    protected override void HandleUpdate()
    {
    }

    public void InitAnimateProgress(int lastProgress, int curProgress, int maxProgress)
    {
        if (mProgress == null || mProgressText == null)
        {
            return;
        }
        
        // The bar starts at the earlier fraction; e.g. 3 of 10 gives 0.3.
        mProgress.SetPercentage((float)lastProgress / maxProgress, false, false);

        PrevAnimateProgress = lastProgress;
        CurrAnimateProgress = curProgress;
        MaxAnimateProgress = maxProgress;
    }

    public void AnimateProgress()
    {
        mProgressBarTweening = true;
        // Waits 0.4 s, the slide-in length, then starts the bar tween on the bar itself. Alongside
        // it, CurrAnimateProgress is tweened from the previous to the current value over the same
        // 0.2 s before the tweening flag is cleared.
        FEntityActionSequence anim = new FEntityActionSequence(
            new FEntityActionDelay(0.4f),
            new FEntityActionCallMethod(delegate()
            {
                mProgress.AddAction(new FEntityActionSequence(
                   new FEntityActionTweenPropertyToFloat(0.2f, "Percentage", (float)CurrAnimateProgress / (float)ProtoQuest.GetGoal(true), GoEaseType.Linear)));
            }),
            new FEntityActionTweenPropertyToFloat(0.2f, "CurrAnimateProgress", PrevAnimateProgress, CurrAnimateProgress, GoEaseType.Linear),
            new FEntityActionCallMethod(delegate()
            {
                mProgressBarTweening = false;
            }));
        AddAction(anim);
    }

    public void AnimateComplete(int count, bool useProgress)
    {
        string backpackIconName;
        string amount;
        FQuestItem.GetQuestRewardInfo(mProtoQuest, out backpackIconName, out amount);

        FGameUtil.StartCoroutine(DoCompleteAction());
    }

    protected IEnumerator DoCompleteAction()
    {
        // A short first wait, then one frame at a time until the bar fill has finished.
        yield return new WaitForSeconds(0.300f);

        while (mProgressBarTweening)
        {
            yield return 0;
        }

        // Completion effects: a punch-scale on the row, the bar filled, the check mark docked
        // 64x64 at the right edge, and the completion sound.
        FApp.HUD.CreateAndAddPunchScaleAction(this, 0.2f, 0.5f, 1);
        mProgress.SetPercentage(100, true, false);

        mProgress.DefaultForegroundColor = FColorNames.Get("UIBlueButton");

        mCheckMark.SetParent(this);
        mCheckMark.DockInside(this, InnerDock.Right, 64, 64);

        FApp.SoundManager.PlaySoundSet("UI.PostGame.QuestComplete");
    }

    protected float GetQuestProgress()
    {
        FQuest quest = FApp.PlayerMeta.Quests.GetQuestByDBID(ProtoQuest.DBID);
        if (quest == null)
        {
            return 0.0f;
        }

        // Timer quests: the fraction of time elapsed since creation out of elapsed plus remaining;
        // e.g. 30 s elapsed with 90 s remaining gives 0.25.
        if (quest.IsTimerQuest && !quest.OnCooldown)
        {
            TimeSpan elapsedTime = DateTime.UtcNow - quest.QuestCreatedOnUTC;
            TimeSpan completeTime = elapsedTime + quest.QuestTimeRemaining();

            int elapsedSeconds = (int)elapsedTime.TotalSeconds;
            int completeSeconds = (int)completeTime.TotalSeconds;
            if (completeSeconds <= 0)
            {
                // A non-positive total becomes 101, so the division is defined.
                completeSeconds = 101;
            }
            float percent = Mathf.Clamp01((float)elapsedSeconds / (float)completeSeconds);
            // A completed quest reports 1 regardless of the timing.
            if (quest.Complete)
            {
                percent = 1.0f;
            }
            return percent;
        }
        else if (quest.HasVisibleProgress())
        {
            int value = quest.GetCurrentProgress(FApp.PlayerMeta, FApp.MetaManager.GetStatsManager().PlayerStatsReadable);
            int valueMax = quest.GetGoal(true);

            if (valueMax <= 0)
            {
                valueMax = 101;
            }

            float percent = Mathf.Clamp01((float)value / (float)valueMax);
            if (quest.Complete)
            {
                percent = 1.0f;
            }
            return percent;
        }
        else if (quest.Quest != null && !string.IsNullOrEmpty(quest.Quest.QuestCampaign) && FApp.PlayerMeta != null)
        {
            // Campaign quests: the share of the campaign's level sets with at least one Normal
            // win; e.g. 2 of 4 sets gives 0.5. totalSets stays 4 when the campaign has no set
            // list.
            FLevelGroupInfo groupInfo = FApp.PlayerMeta.GetCampaignLevelGroupInfo(quest.Quest.QuestCampaign);
            FMetaProtoLevelGroup campaign = FMeta.LevelDefManager.GetCampaignGroup(quest.Quest.QuestCampaign);
            if (groupInfo != null && campaign != null)
            {
                int completedSets = 0;
                int totalSets = 4;
                if (campaign.LevelSets != null)
                {
                    totalSets = campaign.LevelSets.Count;
                }
                if (groupInfo.Levels != null)
                {
                    foreach (FLevelSetInfo setInfo in groupInfo.Levels.Values)
                    {
                        if (setInfo.Difficulties != null && setInfo.Difficulties.ContainsKey("Normal"))
                        {
                            if (setInfo.Difficulties["Normal"].Wins > 0)
                            {
                                completedSets++;
                            }
                        }
                    }
                }

                if (totalSets <= 0)
                {
                    totalSets = 101;
                }

                float percent = Mathf.Clamp01((float)completedSets / (float)totalSets);
                return percent;
            }
        }

        // Quests that match no case, or whose campaign lookup fails, report 0.
        return 0.0f;
    }
}
