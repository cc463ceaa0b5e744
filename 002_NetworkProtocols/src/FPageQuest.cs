/*
 * Shows the player's active quest slots as a horizontal row of quest cards, with a cooldown or
 * season-end message below them and a resource node docked bottom-left while the page is on stage.
 * The constructor builds a fixed set of cards and matching ready-loop FX nodes, and LayoutPage
 * sizes and places them from the contents size. FillQuests takes candidate quests from PlayerMeta
 * through GetNewQuests and either sets them on cards directly or queues dissolve and arrive
 * animation actions on each card. While on stage, HandleUpdate runs every frame: it refills after
 * a new-quest event or when a card's animation queue has drained mid-transition, then
 * UpdateMessages refreshes the label texts and relays out the page if they changed.
 * HandleAddedToStage subscribes to the frame update and the new-quest event,
 * HandleRemovedFromStage undoes both, and BeginTeaching builds tutorial steps that point at
 * specific cards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TangoMeta;

/// <summary>
/// Page displaying the player's current Quests.  Expected to be owned by a ScreenHUD.
/// </summary>
public class FPageQuest : FPageTabbed
{
    /// <summary>
    /// This is the usable height of the page - it will not fill the full screen parameters vertically as it will clip,
    /// but it will adhere to this height.
    /// </summary>
    protected Vector2 mContentsBackgroundSize = Vector2.zero;

    /// <summary>
    /// Frame sized to mContentsBackgroundSize in LayoutPage; the quest stack and both message
    /// labels dock inside it, and ready-loop FX nodes are parented to it while shown.
    /// </summary>
    protected FSlicedSprite mContentsBackground;

    /// <summary>
    /// A cluster of all quest and its animation data.
    /// </summary>
    protected FNode mQuestsNode;

    /// <summary>
    /// A cluster of all quest and its animation data.
    /// </summary>
    protected FNodeStack mQuestStack;
    /// <summary>
    /// Created in the constructor but only parented to the page in HandleAddedToStage;
    /// GetNewStuffCount also pushes the player level into it.
    /// </summary>
    protected FResourceNode mResourceNode;
    /// <summary>
    /// Holds the slot cooldown text or the all-slots-empty text set by UpdateMessages; it is empty
    /// when every slot is occupied.
    /// </summary>
    protected FLabel mQeustTimer;
    protected FLabel mSeasonEndLabel;

    /// <summary>
    /// A list of all QuestItems that are currently in use.  For the case and unlimited # of quests might be displayed,
    /// this is used to handle clipping.
    /// </summary>
    protected List<FQuestItem> mQuestItems = new List<FQuestItem>();
    /// <summary>
    /// One FX node per card at the same index; SetCompleteFXs relies on this index pairing.
    /// </summary>
    protected List<FGameObjectNode> mQuestReadyLoopFXs = new List<FGameObjectNode>();
    /// <summary>
    /// Set by HandleGotNewQuestEvent and consumed on the next HandleUpdate, so the refill runs on
    /// the frame loop rather than inside the event callback.
    /// </summary>
    private bool mGotNewQuestDirtyFlag = false;

    /// <summary>
    /// Creates one card and one FX node per active non-welcome-week slot, so mQuestItems and
    /// mQuestReadyLoopFXs keep equal lengths for the life of the page.
    /// </summary>
    public FPageQuest(string name) : base(name, false)
    {
        mContentsBackground = new FSlicedSprite(this.Name + ".Background", "FrameLight3.png");
        mContentsBackground.SetParent(mContents);

        // Not parented here; HandleAddedToStage attaches and docks it each time the page is shown.
        mResourceNode = new FResourceNode(Name + ".ResourceNode", true);

        mQuestStack = new FNodeStack(this.Name + ".QuestStack", FNodeStack.Modes.Horizontal, 64f);
        mQuestStack.SetParent(mContents);

        for (int i = 0; i < FQuestManager.MaxActiveNonWelcomeWeekQuests; i++)
        {
            mQuestItems.Add(new FQuestItem());
            mQuestReadyLoopFXs.Add(new FGameObjectNode("Prefabs/UI/FXQuestReadyLoop"));
            mQuestReadyLoopFXs[i].Scale = 0.025f;
        }

        mQeustTimer = new FLabel(this.Name + ".SeasonEnd", "DefaultStyleLight", string.Empty, 36f);
        mQeustTimer.SetParent(mContents);
        mQeustTimer.Color = FColorNames.Get("UIBody");

        mSeasonEndLabel = new FLabel(this.Name + ".SeasonEnd", "DefaultStyleLight", string.Empty, 36f);
        mSeasonEndLabel.SetParent(mContents);
        mSeasonEndLabel.Color = FColorNames.Get("UIBody");
    }

    public List<FQuestItem> QuestItems
    {
        get { return mQuestItems; }
    }

    public FResourceNode ResourceNode
    {
        get { return mResourceNode; }
    }

    /// <summary>
    /// Derives card size from the contents height. For example, if mContentsSize.y * cGridScale
    /// floors to 900 and the screen is 1080 high, questItemHeight = 900 - floor(172.8) = 728,
    /// capped to 656, and the width is floor(656 * 0.659375) = 432.
    /// </summary>
    public override void LayoutPage()
    {
        base.LayoutPage();

        float kMarginSpace = 32.0f;

        // The message row adds 56 to the background height only when both labels have text;
        // otherwise it is 0.
        int messageRowHeight = 0;
        if (!string.IsNullOrEmpty(mSeasonEndLabel.Text) && !string.IsNullOrEmpty(mQeustTimer.Text))
        {
            messageRowHeight = 56;
        }
        int adjustedMaxY = Mathf.FloorToInt(mContentsSize.y * cGridScale);
        mContentsBackgroundSize = new Vector2(mContentsSize.x - 72f, adjustedMaxY + messageRowHeight);

        int questItemHeight = adjustedMaxY - Mathf.FloorToInt(Futile.Screen.Height * 0.16f);
        questItemHeight = Mathf.Min(questItemHeight, 656);

        Vector2 questItemSize = new Vector2(Mathf.FloorToInt(questItemHeight * 0.659375f), questItemHeight);

        Vector2 mQuestsSize = new Vector2(questItemSize.x * FQuestManager.MaxActiveNonWelcomeWeekQuests, questItemSize.y);
        // Scales with screen height: at 1080 it is 0, and at 1440 it is (1440 - 1080) * 0.3 = 108,
        // so the stack's vertical offset becomes -48 - 108 = -156.
        float yOffset = (Futile.Screen.Height - 1080.0f) * 0.3f;

        // The vertical offset scales 72 by the ratio of contents height to cDefaultContentsHeight;
        // when they are equal the offset is 72.
        mContentsBackground.DockInside(mContents, InnerDock.Center, mContentsBackgroundSize, 0f, 
            Mathf.Floor((72f * mContentsSize.y) / cDefaultContentsHeight));
        mQuestStack.DockInside(mContentsBackground, InnerDock.Top, mQuestsSize, -kMarginSpace - 16, -48.0f - yOffset);

        // Gap between cards is a third of the contents width minus the card width minus 138. For
        // example, a width of 1800 and cards 432 wide give 600 - 432 - 138 = 30.
        mQuestStack.BetweenItemDefaultMargin = Mathf.FloorToInt(mContentsSize.x / 3 - questItemSize.x) - 138;

        for (int i = 0; i < mQuestItems.Count; i++)
        {
            mQuestItems[i].Layout(questItemSize);
            // Cards are stacked in list order, so slot index matches left-to-right position.
            mQuestStack.StackChild(mQuestItems[i], questItemSize, new Vector2(kMarginSpace * 3.0f, 0.0f));
            mQuestReadyLoopFXs[i].DockInside(mQuestItems[i], InnerDock.Center, questItemSize, -64, questItemSize.y * 0.05f);
        }

        // Both labels first take the same bottom position. When the timer has text, the season
        // label is moved above it, so the two do not overlap.
        mSeasonEndLabel.DockInside(mContentsBackground, InnerDock.Bottom, new Vector2(mContentsBackgroundSize.x - (kMarginSpace * 2), 56), 0, 16 + messageRowHeight);
        mQeustTimer.DockInside(mContentsBackground, InnerDock.Bottom, new Vector2(mContentsBackgroundSize.x - (kMarginSpace * 2), 56), 0, 16 + messageRowHeight);
        if (!string.IsNullOrEmpty(mQeustTimer.Text))
        {
            mSeasonEndLabel.DockOutside(mQeustTimer, OuterDock.Top, new Vector2(mContentsBackgroundSize.x - (kMarginSpace * 2), messageRowHeight), 0, 0);
        }

        // MoveToTop is called from the last card to the first, so card 0 is raised last.
        for (int i = mQuestItems.Count - 1; i >= 0; i--)
        {
            mQuestItems[i].MoveToTop();
        }

        MarkDirtyRecursive();
    }

    /// <summary>
    /// Rebuilds both message texts each frame from HandleUpdate. It returns early without meta
    /// data, and it calls LayoutPage only when a text actually changed, because the message row
    /// height depends on both texts.
    /// </summary>
    protected void UpdateMessages()
    {
        if (FApp.MetaManager == null || FApp.PlayerMeta == null)
        {
            return;
        }

        bool changed = false;

        // A slot counts as occupied if it holds a quest or is swapping in a next quest. For
        // example, with 3 slots and 2 occupied, the cooldown check below runs.
        int curentQuestSlotNum = 0;
        for (int i = 0; i < mQuestItems.Count; i++)
        {
            if (mQuestItems[i].Quest != null ||
                (mQuestItems[i].NextQuest != null && mQuestItems[i].IsSwapping))
            {
                curentQuestSlotNum++;
            }
        }

        string strCd = FLoc.GetString("Quest.AllSlotsEmpty");

        // When every slot is full, the timer label is cleared, which also removes the message row
        // in LayoutPage.
        if (curentQuestSlotNum == FQuestManager.MaxActiveNonWelcomeWeekQuests)
        {
            strCd = string.Empty;
        }
        else
        {
            // The cooldown is shown only when the quest manager can still produce a
            // non-welcome-week quest; otherwise the all-slots-empty text stays.
            if (FApp.PlayerMeta != null && FMeta.QuestManager.GetNewQuest(FRandom.Generic, FApp.MetaManager, NewQuestFlags.cAnyButWW, null) != null)
            {
                // The next pick opens at the midnight after the day of LastQuestPickTime. For
                // example, a pick at 14:30 on day D opens at 00:00 on day D+1, so at 20:00 on day
                // D the label shows about 4 hours.
                DateTime newQuestTime = FApp.PlayerMeta.LastQuestPickTime.AddDays(1).Date;

                if (newQuestTime > FApp.UtcNow)
                {
                    TimeSpan timeDiff = newQuestTime - FApp.UtcNow;
                    if (timeDiff.TotalDays < 1)
                    {
                        float newQuestDuration = (float)timeDiff.TotalSeconds;

                        // Seconds are rounded up, so a remaining 0.4 s still shows as 1 s rather
                        // than zero.
                        string pickingTime = FGameUtil.LocalizedTimeIntervalToShortString((float)Math.Ceiling(newQuestDuration), 2);

                        strCd = FLoc.Format("Quest.Cooldown", new object[] { pickingTime });
                    }
                }
                else
                {
                    // Once the pick time has passed, the slots are refilled with swap effects; the
                    // label keeps the all-slots-empty text for this frame.
                    if (FApp.MetaManager != null)
                        CheckNewQuest();
                }
            }
        }
        if (mQeustTimer.Text != strCd)
        {
            mQeustTimer.Text = strCd;
            changed = true;
        }
        string seasonEnd = FApp.SeasonManager.GetSeasonEndNotificationString(false);
        if (mSeasonEndLabel.Text != seasonEnd)
        {
            mSeasonEndLabel.Text = seasonEnd;
            changed = true;
        }

        if (changed)
        {
            LayoutPage();
        }
    }

    /// <summary>
    /// Finds the card's index by reference and shows its FX by parenting it to the background, or
    /// hides it by unparenting. A card not in the list is ignored.
    /// </summary>
    public void SetCompleteFXs(FQuestItem questItem, bool show)
    {
        int index = -1;
        for (int i = 0; i < mQuestItems.Count; ++i)
        {
            if (mQuestItems[i] == questItem)
            {
                index = i;
                break;
            }
        }
        if (index != -1)
        {
            if (show)
            {
                mQuestReadyLoopFXs[index].SetParent(mContentsBackground);
            }
            else
            {
                mQuestReadyLoopFXs[index].Unparent();
            }
        }
    }

    /// <summary>
    /// Lays out first, so cards already have their size when FillQuests assigns quests.
    /// </summary>
    public override void Refresh()
    {
        base.Refresh();
        LayoutPage();
        FillQuests();
    }

    /// <summary>
    /// When a Quest CD timer resolves, we need to force the quest item cards visible.  This method serves that purpose.
    /// </summary>
    public void RefreshQuestCards()
    {
        for (int i = 0; i < mQuestItems.Count; ++i)
        {
            if (!mQuestItems[i].IsAvailable)
            {
                mQuestItems[i].SetQuest(mQuestItems[i].Quest, false);
            }
        }
    }

    /// <summary>
    /// Unlike Refresh, skips LayoutPage and fills with swap effects, so changed slots animate.
    /// </summary>
    public void CheckNewQuest()
    {
        base.Refresh();
        FillQuests(true);
    }

    /// <summary>
    /// Builds the candidate list: player quests not on cooldown, in slot order, minus any quest
    /// already held or incoming on a card. Matching is by proto DBID, so all entries sharing that
    /// DBID are removed together.
    /// </summary>
    public void GetNewQuests(out List<FQuest> newQuests)
    {
        newQuests = new List<FQuest>();

        if (FApp.PlayerMeta == null || FApp.PlayerMeta.Quests == null)
        {
            return;
        }

        // Sorts the PlayerMeta list in place, so the candidates and FillQuests' assignment follow
        // slot order.
        FApp.PlayerMeta.SortQuestBySlotOrder();

        LogQuestsStatus("PageQuest.Pre-FillQuest():");

        for (int iNew = 0; iNew < FApp.PlayerMeta.Quests.Count; ++iNew)
        {
            if (!FApp.PlayerMeta.Quests[iNew].OnCooldown)  // the purpose of this filter is only to avoid dupes in the new quest list.
                newQuests.Add(FApp.PlayerMeta.Quests[iNew]);
        }

        for (int idx = 0; idx < mQuestItems.Count; ++idx)
        {
            if (mQuestItems[idx].IsSwapping || mQuestItems[idx].IsRedeeming)
            {
                // A swapping or redeeming card with a next quest has only that next quest removed,
                // and then skips the check below. With no next quest, it falls through to the
                // availability check.
                if (mQuestItems[idx].NextQuest != null)
                {
                    newQuests.RemoveAll((FQuest q) => { return q.Quest.DBID == mQuestItems[idx].NextQuest.Quest.DBID; });
                    continue;
                }
            }
            if (!mQuestItems[idx].IsAvailable)
            {
                newQuests.RemoveAll((FQuest q) => { return q.Quest.DBID == mQuestItems[idx].Quest.Quest.DBID; });
            }
        }

    }

    /// <summary>
    /// Fills, updates messages and lays out before the transition, so the page appears with current
    /// content. The resource node is then refreshed from PlayerMeta and docked bottom-left on this
    /// page.
    /// </summary>
    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        this.FillQuests();
        UpdateMessages();
        this.LayoutPage();
        TransitionIn(mDialog);
        RefreshQuestCards();

        if (mResourceNode != null && FApp.PlayerMeta != null)
        {
            mResourceNode.SetDisplayGold(FApp.PlayerMeta.Gold);
            mResourceNode.SetDisplayGems(FApp.PlayerMeta.Gems);
            mResourceNode.SetDisplayInks(FApp.PlayerMeta.Ink);
            mResourceNode.SetPlayerLevel(FApp.PlayerMeta.PlayerLevel);
            mResourceNode.HandleNameChanged();
            mResourceNode.HandleGuildDetailsChanged();
            mResourceNode.HandleRankChanged();
            mResourceNode.SetParent(this);
            mResourceNode.ClearPosition();
            mResourceNode.DockInside(this, InnerDock.BottomLeft, FResourceNode.cResourceNodeSize);
            mResourceNode.Layout();
        }

        // Paired with RemoveSignalUpdate in HandleRemovedFromStage; HandleUpdate runs every frame
        // only while on stage.
        Futile.Instance.AddSignalUpdate(this.HandleUpdate);

        // Check and play FX for the new quests.
        CheckAndPlayNewQuestFXs();
        FApp.MetaManager.CallSetQuestsNotNew();

        if (FApp.PlayerMeta != null && FApp.PlayerMeta.Quests != null)
        {
            FApp.PlayerMeta.Quests.AddGotNewQuestEvent(HandleGotNewQuestEvent);
        }
    }

    /// <summary>
    /// Per-frame driver. A pending new-quest event triggers a swap refill. Otherwise, a card with
    /// an empty action queue that is still skipping, redeeming, swapping or waiting arrival has
    /// finished its queued animation, so FillQuests(true) advances it. Messages are updated every
    /// frame either way.
    /// </summary>
    protected override void HandleUpdate()
    {
        base.HandleUpdate();

        if (mGotNewQuestDirtyFlag == true)
        {
            CheckNewQuest();
            mGotNewQuestDirtyFlag = false;
        }
        else
        {
            bool gotWaitingArrivalItem = false;

            foreach (FQuestItem questItem in mQuestItems)
            {
                if (questItem.EntityActionList.Count == 0
                    && (questItem.IsSkipping || questItem.IsRedeeming || questItem.IsSwapping || questItem.IsWaitingArrival))
                {
                    gotWaitingArrivalItem = true;
                }
            }
            if (gotWaitingArrivalItem)
            {
                FillQuests(true);
            }
        }
        UpdateMessages();
    }

    /// <summary>
    /// Stops and clears every card's actions and swapping FX, so no animation sequence keeps
    /// running off stage. It also removes both subscriptions made in HandleAddedToStage.
    /// </summary>
    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
        FApp.MetaManager.CallSetQuestsNotNew();
        for (int i = 0; i < mQuestItems.Count; i++)
        {
            mQuestItems[i].StopAllActions();
            mQuestItems[i].RemoveAllActions();
            mQuestItems[i].RemoveSwappingFXs();   
        }
        Futile.Instance.RemoveSignalUpdate(this.HandleUpdate);
        if (FApp.PlayerMeta != null && FApp.PlayerMeta.Quests != null)
        {
            FApp.PlayerMeta.Quests.RemoveGotNewQuestEvent(HandleGotNewQuestEvent);
        }
    }

    /// <summary>
    /// Only marks the page dirty for HandleUpdate; quests are marked not new at once when the quest
    /// page is on stage.
    /// </summary>
    protected void HandleGotNewQuestEvent()
    {
        mGotNewQuestDirtyFlag = true;
        if (FApp.HUD.PageQuest.OnStage)
        {
            FApp.MetaManager.CallSetQuestsNotNew();
        }
    }

    protected void LogQuestsStatus(string status)
    {
        FConsoleCore.Output(status);

        for (int idx = 0; idx < mQuestItems.Count; ++idx)
        {
            // A swapping card is logged by its incoming quest, not the outgoing one.
            var quest = mQuestItems[idx].IsSwapping ? mQuestItems[idx].NextQuest : mQuestItems[idx].Quest;
            if (quest != null)
                FConsoleCore.Output("\t\tPageQuest.QuestItem[" + idx + "]: " + quest.Name + ", " + quest.State);
            else
                FConsoleCore.Output("\t\tPageQuest.QuestItem[" + idx + "]: " + "null");
        }

        for (int jdx = 0; FApp.PlayerMeta != null && FApp.PlayerMeta.Quests != null && jdx < FApp.PlayerMeta.Quests.Count; ++jdx)
        {
            var quest = FApp.PlayerMeta.Quests[jdx];
            if (quest != null)
                FConsoleCore.Output("\t\tPlayerMeta.Quests[" + jdx + "]: " + quest.Name + ", " + quest.State);
            else
                FConsoleCore.Output("\t\tPlayerMeta.Quests[" + jdx + "]: " + "null");
        }
    }

    /// <summary>
    /// Walks the slots in order, giving the next candidate to each available, non-swapping card. A
    /// welcome-week candidate is consumed and idx is decremented, so the same slot retries with the
    /// next candidate. For example, with candidates [A (welcome week), B], slot 0 consumes A,
    /// repeats, then gets B. When candidates run out, q stays null.
    /// </summary>
    protected void FillQuests(bool doSawpEffect = false)
    {
        List<FQuest> newQuests;
        GetNewQuests(out newQuests);

        for (int nqi = 0; nqi < newQuests.Count; nqi++)
        {
            FConsoleCore.Output("newQuests['" + nqi + "']:" + newQuests[nqi].Name);
        }

        int newQuestIndex = 0;
        for (int idx = 0; idx < FQuestManager.MaxActiveNonWelcomeWeekQuests && idx < mQuestItems.Count; ++idx)
        {
            FQuestItem qi = mQuestItems[idx];
            if (mQuestItems[idx].IsAvailable && !mQuestItems[idx].IsSwapping)
            {
                FQuest q = null;
                if (newQuestIndex < newQuests.Count)
                {
                    q = newQuests[newQuestIndex];
                    newQuestIndex++;
                    if (q.Quest.WelcomeWeek)
                    {
                        idx--;
                        continue;
                    }
                }

                // Without swap effects, the quest is set directly, and a null q clears the slot.
                if (!doSawpEffect)
                {
                    mQuestItems[idx].SetQuest(q);
                }
                else
                {
                    // A card waiting arrival takes the new candidate, or keeps its existing next
                    // quest if none is left. It then plays its reward animation for the returned
                    // delay before the arrive effect.
                    if (mQuestItems[idx].IsWaitingArrival)
                    {
                        if (q != null)
                        {
                            mQuestItems[idx].SetNextQuest(q);
                        }
                        else
                        {
                            q = mQuestItems[idx].NextQuest;
                        }

                        mQuestItems[idx].AddAction(new FEntityActionSequence
                            ( new FEntityAction[] {
                                new FEntityActionDelay(qi.DoRewardAnimation()),
                                new FEntityActionCallMethod(() => qi.StartQuestArriveFX(q)) 
                            })
                        );

                    }
                    else if (mQuestItems[idx].IsRedeeming)
                    {
                        // A redeeming card only receives its next quest here; its running actions
                        // are left in place.
                        mQuestItems[idx].SetNextQuest(q);
                    }
                    else if (mQuestItems[idx].IsSkipping)
                    {
                        // A skipping card becomes a swap: the discard effect is cancelled, its
                        // queue is cleared, and the arrive effect is queued at once with no
                        // dissolve.
                        mQuestItems[idx].CancelDiscardFX();
                        mQuestItems[idx].IsSwapping = true;
                        mQuestItems[idx].IsSkipping = false;
                        mQuestItems[idx].SetNextQuest(q);

                        mQuestItems[idx].StopAllActions();
                        mQuestItems[idx].RemoveAllActions();

                        mQuestItems[idx].AddAction(
                            new FEntityActionCallMethod(() => qi.StartQuestArriveFX(q))
                        );
                    }
                    else
                    {
                        // An idle card whose quest differs gets a swap only while fewer cards are
                        // skipping than there are candidates. It then dissolves for 3.6 s with a
                        // sound, waits the same 3.6 s, and plays the arrive effect. The delay
                        // matches the dissolve length, so arrival starts as the dissolve ends.
                        if (mQuestItems[idx].Quest != q)
                        {
                            if (mQuestItems.FindAll((x) => { return x.IsSkipping; }).Count < newQuests.Count)
                            {
                                mQuestItems[idx].IsSwapping = true;
                                mQuestItems[idx].SetNextQuest(q);

                                mQuestItems[idx].StopAllActions();
                                mQuestItems[idx].RemoveAllActions();
                                mQuestItems[idx].AddAction(
                                    new FEntityActionSequence(
                                        new FEntityAction[]{
                                            new FEntityActionCallMethod(() => {
                                                FApp.SoundManager.PlaySoundSet("UI.QuestCollect");
                                                qi.StartQuestDissolveFX(3.6f);
                                            }),
                                            new FEntityActionDelay(3.6f),
                                            new FEntityActionCallMethod(() => qi.StartQuestArriveFX(q))
                                        })
                                    );
                            }
                        }
                    }
                }
            }
            else if (!mQuestItems[idx].IsAvailable && mQuestItems[idx].Quest.OnCooldown)
            {
                if (mQuestItems[idx].IsWaitingArrival)
                {
                    mQuestItems[idx].AddAction(new FEntityActionSequence
                        ( new FEntityAction[] {
                            new FEntityActionDelay(qi.DoRewardAnimation()),
                            new FEntityActionCallMethod(() => qi.StartQuestArriveFX(qi.Quest)) 
                        })
                    );
                }
            }
        }

        MarkDirtyRecursive();
        LogQuestsStatus("PageQuest.Post-FillQuest():");
    }

    /// <summary>
    /// Returns true only if no card is swapping, redeeming, skipping or waiting arrival; an empty
    /// card list gives true.
    /// </summary>
    public bool IsAllQuestsSettled()
    {
        for (int i = 0; i < mQuestItems.Count; i++)
        {
            if (mQuestItems[i].IsSwapping)
            {
                return false;
            }
            if (mQuestItems[i].IsRedeeming)
            {
                return false;
            }
            if (mQuestItems[i].IsSkipping)
            {
                return false;
            }
            if (mQuestItems[i].IsWaitingArrival)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Each card holding a new quest is hidden (alpha 0), has its queue cleared, and plays the
    /// arrive effect after 0.3 s. IsSwapping is set so HandleUpdate's drained-queue check calls
    /// FillQuests once the sequence ends.
    /// </summary>
    private void CheckAndPlayNewQuestFXs()
    {
        for (int idx = 0; idx < mQuestItems.Count; ++idx)
        {
            if (mQuestItems[idx].Quest == null)
            {
                continue;
            }

            if (mQuestItems[idx].Quest.IsNew)
            {
                mQuestItems[idx].StopAllActions();
                mQuestItems[idx].RemoveAllActions();
                FQuestItem qi = mQuestItems[idx];
                qi.QuestNode.Alpha = 0;

                var seq = new FEntityActionSequence(new FEntityAction[]{
                        new FEntityActionDelay(0.3f),
                        new FEntityActionCallMethod(() => qi.StartQuestArriveFX(qi.Quest))
                    });
                mQuestItems[idx].AddAction(seq);
                mQuestItems[idx].IsSwapping = true;
            }
        }
    }

    /// <summary>
    /// Counts player quests that are active and not welcome-week and that are complete, show a play
    /// or go-to button, or are new. The else-if chain counts each quest at most once. It also
    /// updates the resource node's player level as a side effect.
    /// </summary>
    public override int GetNewStuffCount()
    {
        int newCount = 0;

        if (FApp.PlayerMeta != null)
        {
            if (mResourceNode != null)
            {
                mResourceNode.SetPlayerLevel(FApp.PlayerMeta.PlayerLevel);
            }

            for (int i = 0; i < FApp.PlayerMeta.Quests.Count; i++)
            {
                FQuest quest = FApp.PlayerMeta.Quests[i];
                if (quest == null)
                {
                    continue;
                }
                if (quest.State != FQuest.States.Active && quest.State != FQuest.States.Active)
                {
                    continue;
                }
                if (quest.Quest == null)
                {
                    continue;
                }
                if (quest.Quest.WelcomeWeek)
                {
                    continue;
                }

                // Timer quests re-check progress against current player stats first, so Complete
                // reflects elapsed time before it is read.
                if (quest.IsTimerQuest)
                {
                    FStatsManager mgr = FApp.MetaManager.GetStatsManager();
                    FMetaRequirementData data = new FMetaRequirementData()
                    {
                        PlayerMeta = FApp.PlayerMeta,
                        PlayerStats = (mgr != null) ? mgr.PlayerStatsReadable : null
                    };
                    quest.CheckProgress(data);
                }
                if (quest.Complete)
                {
                    newCount++;
                }
                else if (quest.Quest.ShowPlayButton)
                {
                    newCount++;
                }
                else if (quest.Quest.ShowGoToButton)
                {
                    newCount++;
                }
                else if (quest.IsNew)
                {
                    newCount++;
                }
            }
        }
        return newCount;
    }

    /// <summary>
    /// Returns the first card whose quest's proto DBID matches, skipping null links at each level,
    /// or null if no card matches.
    /// </summary>
    public FQuestItem GetQuestItem(int questDBID)
    {
        foreach (FQuestItem questItem in mQuestItems)
        {
            if (questItem != null
                && questItem.Quest != null
                && questItem.Quest.Quest != null
                && questItem.Quest.Quest.DBID == questDBID)
            {
                return questItem;
            }
        }

        return null;
    }

    /// <summary>
    /// Ignored while already teaching. For the four named modules, a setup that returns false ends
    /// teaching and runs completeAction directly instead of passing the module to the base class;
    /// any other module goes straight to the base.
    /// </summary>
    public override void BeginTeaching(string module, Action completeAction = null)
    {
        if (mIsTeaching)
        {
            return;
        }
        else if (module == "RedeemQuest")
        {
            if (!SetupRedeemQuest())
            {
                CompleteTeaching();
                if (completeAction != null)
                {
                    completeAction();
                }
                return;
            }
        }
        else if (module == "RedeemTeachingQuest")
        {
            if (!SetupRedeemTeachingQuest())
            {
                CompleteTeaching();
                if (completeAction != null)
                {
                    completeAction();
                }
                return;
            }
        }
        else if (module == "CouncilCampaignAnnounce")
        {
            if (!SetupCouncilCampaignAnnounce())
            {
                CompleteTeaching();
                if (completeAction != null)
                {
                    completeAction();
                }
                return;
            }
        }
        else if (module == "DuelAnnounce" && !SetupDuelAnnounceFlow())
        {
            CompleteTeaching();
            if (completeAction != null)
            {
                completeAction();
            }
            return;
        }

        base.BeginTeaching(module, completeAction);
    }

    /// <summary>
    /// Applies the same test as SetupRedeemTeachingQuest: a complete Teaching-type quest whose
    /// redeem button is on stage. It queues no teaching steps.
    /// </summary>
    public bool HasTeachingQuestToRedeem()
    {
        bool teachable = false;
        for (int i = 0; i < mQuestItems.Count; i++)
        {
            if (mQuestItems[i].Quest == null || mQuestItems[i].RedeemButton == null)
            {
                continue;
            }
            if (mQuestItems[i].Quest.Complete && mQuestItems[i].RedeemButton.OnStage && mQuestItems[i].Quest.Quest.QuestType == FProtoQuest.QuestTypes.Teaching)
            {
                teachable = true;
                break;
            }
        }
        return teachable;
    }

    #region Module Set Up

    /// <summary>
    /// Queues a dialogue, a click on the redeem button, and a close for the first complete
    /// Teaching-type quest with its redeem button on stage. The mobile text variant is chosen on
    /// mobile. It returns false if no card qualifies.
    /// </summary>
    private bool SetupRedeemTeachingQuest()
    {
        bool teachable = false;
        for (int i = 0; i < mQuestItems.Count; i++)
        {
            if (mQuestItems[i].Quest == null || mQuestItems[i].RedeemButton == null)
            {
                continue;
            }
            if (mQuestItems[i].Quest.Complete && mQuestItems[i].RedeemButton.OnStage
                && mQuestItems[i].Quest.Quest.QuestType == FProtoQuest.QuestTypes.Teaching)
            {
                teachable = true;

                var teachDetail = FLoc.GetString("FlowProgress.TeachingQuestRedemption.Teach002.Details");
                if (FApp.OnMobile())
                    teachDetail = FLoc.GetString("FlowProgress.TeachingQuestRedemption.Teach002.Details.Mobile");

                AddTeachDialogueNonModal(
                    FPageBlade.cTeachAvatar,
                    FLoc.GetString("FTUE.Headmaster"),
                    teachDetail, null, null, InnerDock.BottomLeft);

                AddTeachClick(mQuestItems[i].RedeemButton, mQuestItems[i].RedeemButton.Collider, null, true);

                AddTeachDialogueClose();

                break;
            }
        }

        return teachable;
    }

    /// <summary>
    /// Queues the dialogue, then looks up the card for quest DBID 70. The click on its go-to button
    /// and the close are queued only when that card exists.
    /// </summary>
    private bool SetupDuelAnnounceFlow()
    {
        AddTeachDialogueNonModal(
        FPageBlade.cTeachAvatar,
        FLoc.GetString("FTUE.Headmaster"),
        FLoc.GetString("FlowProgress.PVPAnnounce.Teach002.Details"), null, null, InnerDock.TopRight);

        FQuestItem questItem = GetQuestItem(70);
        if (questItem != null)
        {
            AddTeachClick(questItem.GoToButton, questItem.GoToButton.Collider, null, true);
            AddTeachDialogueClose();
        }
        else
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Same as SetupRedeemTeachingQuest but accepts any complete quest type, targeting the first
    /// card whose redeem button is on stage.
    /// </summary>
    private bool SetupRedeemQuest()
    {
        bool teachable = false;
        for (int i = 0; i < mQuestItems.Count; i++)
        {
            if (mQuestItems[i].Quest == null || mQuestItems[i].RedeemButton == null)
            {
                continue;
            }
            if (mQuestItems[i].Quest.Complete && mQuestItems[i].RedeemButton.OnStage)
            {
                teachable = true;

                var teachDetail = FLoc.GetString("FlowProgress.DailyQuestRedemption.Teach002.Details");
                if (FApp.OnMobile())
                    teachDetail = FLoc.GetString("FlowProgress.DailyQuestRedemption.Teach002.Details.Mobile");

                AddTeachDialogueNonModal(
                    FPageBlade.cTeachAvatar,
                    FLoc.GetString("FTUE.Headmaster"),
                    teachDetail, null, null, InnerDock.BottomLeft);

                AddTeachClick(mQuestItems[i].RedeemButton, mQuestItems[i].RedeemButton.Collider, null, true);

                AddTeachDialogueClose();

                break;
            }
        }

        return teachable;
    }

    /// <summary>
    /// Finds the card for quest DBID 34 through the HUD's quest page, returning false if none. It
    /// then queues a dialogue anchored to that card's go-to button, a click on the button, and a
    /// close.
    /// </summary>
    private bool SetupCouncilCampaignAnnounce()
    {
        // Instruct player to go to COUNCIL CAMPAIGN quest.
        FQuestItem councilQuestItem = FApp.HUD.PageQuest.GetQuestItem(34);

        if (councilQuestItem == null)
            return false;

        AddTeachDialogueNonModal(
            FPageBlade.cTeachAvatar,
            FLoc.GetString("FTUE.Headmaster"),
            FLoc.GetString("FlowProgress.CouncilCampaignAnnounce.Teach002.Details"), null, councilQuestItem.GoToButton, InnerDock.BottomRight);

        AddTeachClick(councilQuestItem.GoToButton, councilQuestItem.GoToButton.Collider, null, true);

        AddTeachDialogueClose();
        return true;
    }

    #endregion
}
