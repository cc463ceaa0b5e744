/*
 * Builds one animated reward tile that reveals a single loot change, such as a card, resource,
 * seal, quest, deck, pack, avatar or feature unlock. Setup dispatches on the loot's entity to a
 * per-kind Setup method. That method lays out labels, icons or sub-nodes, picks a Mode, and may
 * queue closures on SpawnAction and mFlyoffAction. The hosting page then calls DoSpawnAction to
 * start the reveal animation and DoFlyoffAction to send the tile toward a HUD target; each runs
 * its queued work once and then clears it. For resource-like rewards, StartResourceEffects tweens
 * RewardQuantity down to zero while HandleUpdate spawns icon projectiles whose spawning also
 * pushes the HUD resource counters up to the player's final total.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TangoSim;
using TangoMeta;

public class FRewardRevealNode : FNode
{
    /// <summary>
    /// Default tile size. SetupFeatureUnlock also uses its 420 height to scale campaign posters and
    /// their titles.
    /// </summary>
    public static UnityEngine.Vector2 cDefaultRewardNodeSize = new UnityEngine.Vector2(300.0f, 420.0f);
    /// <summary>
    /// Edge length of the square icon for gold, gems, ink, seals and the gem pass, redocked at the
    /// top of the tile after AddBodyIconOnTop.
    /// </summary>
    public static float cResourceIconSize = 256.0f;

    /// <summary>
    /// Kind of reward the tile shows, stored in mMode. HandleUpdate spawns resource projectiles
    /// only in Resource, RankedScore and ChampionRank modes.
    /// </summary>
    public enum Modes
    {
        None,
        Resource,
        Card,
        Shard,
        Seal,
        QuestProgress,
        QuestComplete,
        LevelUnlock,
        FeatureUnlock,
        AvatarUnlock,
        ChallengeUnlock,
        RankedScore,
        RankedBonus,
        Egg,
        Deck,
        Pack,
        CraftingStation,
        GemPass,
        ChampionRank,
    }

    /// <summary>
    /// Set by whichever per-kind Setup method gets past its lookups; it keeps its default None when
    /// that method returns early.
    /// </summary>
    protected FRewardRevealNode.Modes mMode;

    /// <summary>
    /// Page transition the host can use when this tile is shown alone. SetupResource sets it to
    /// Bottom, and the card, seal, avatar, vanity crystal and pack setups set it to Left.
    /// </summary>
    public FUIPage.TransitionStyles SoloRewardTransitionStyle = FUIPage.TransitionStyles.Bottom;

    /// <summary>
    /// Pixel gap used as the inset and offset by the title, body and lower label docking helpers.
    /// </summary>
    protected UnityEngine.Vector2 mMargin = new UnityEngine.Vector2(8.0f, 8.0f);
    /// <summary>
    /// Tile size given to Setup. Every layout helper measures from it, which is why Setup stores it
    /// before dispatching.
    /// </summary>
    protected UnityEngine.Vector2 mSize = UnityEngine.Vector2.zero;
    /// <summary>
    /// Size of the current title. AddBodyDetails subtracts its height, so a title must be added
    /// first for the body text to sit below it; SetupFeatureUnlock does this in order.
    /// </summary>
    protected UnityEngine.Vector2 mTitleSize = UnityEngine.Vector2.zero;
    protected FUICollider mBackgroundCollider;
    protected FLabel mTitle;

    protected FLabel mBodyDetails;
    protected FVisCard mBodyCard;
    protected FLabel mCardRarity;
    protected FNode mBodyClipper;
    protected FSprite mBodyIcon;
    protected FRewardXPNode mXPNode;
    protected FRewardRankedUpNode mRankedScoreNode;
    protected FRewardDuelChestNode mDuelChestNode;

    protected FLabel mLowerDetails;
    protected FSprite mLowerIcon;
    protected FUIProgressBar mLowerProgress;
    protected FSprite mGoldSkinIcon;
    protected FLabel mGoldSkinLabel;
    protected FLabel mOverMaxLabel;

    /// <summary>
    /// Card rarity, set only by SetupCard. For every other kind it stays 0, so the fallback in
    /// Setup picks the Base reveal sound.
    /// </summary>
    public int Rarity
    {
        get;
        private set;
    }

    /// <summary>
    /// Extra seconds the caller should allow beyond the normal reveal: 0.5 for gold, gems and ink,
    /// the sub-node's animation length for XP and ranked rewards, 0.5 for quest completion and 10
    /// for the deck cascade.
    /// </summary>
    public float ExtraTimeNeeded
    {
        get;
        private set;
    }

    protected event Action mSpawnAction;
    /// <summary>
    /// Removing before adding means a delegate equal to one already subscribed is not queued twice.
    /// Closures that capture different locals are distinct delegates, so each of those still runs.
    /// </summary>
    protected event Action SpawnAction
    {
        add
        {
            mSpawnAction -= value;
            mSpawnAction += value;
        }
        remove
        {
            mSpawnAction -= value;
        }
    }

    /// <summary>
    /// Loot passed to Setup. It is stored last so that HandlePress can hand the same object to
    /// HandlePressAction.
    /// </summary>
    protected FMetaChange mLoot;
    /// <summary>
    /// One-shot flyoff closure. SetupCard builds it only while the blade page is on stage;
    /// SetupSeal and SetupPack always build it. DoFlyoffAction runs it and then clears it.
    /// </summary>
    protected System.Action mFlyoffAction;

    public string SoundSetName
    {
        get;
        protected set;
    }

    /// <summary>
    /// While mProgressBarTweening is set, HandleUpdate rounds this up and writes it into the X of Y
    /// label against MaxLowerProgress.
    /// </summary>
    public float CurrLowerProgress
    {
        get;
        set;
    }
    public int MaxLowerProgress
    {
        get;
        set;
    }
    protected bool mProgressBarTweening = false;

    /// <summary>
    /// Name of the resource to count up. The empty default means no counting; HandleUpdate checks
    /// it before spawning any projectile.
    /// </summary>
    protected string mResourceName = string.Empty;
    public string ResourceName
    {
        get
        {
            return mResourceName;
        }
    }

    /// <summary>
    /// Called by HandlePress with the loot and this tile, but only after EnableCollider has turned
    /// on the background collider.
    /// </summary>
    public Action<FMetaChange, FRewardRevealNode> HandlePressAction;
    protected FGameObjectNode mFX;

    public MetaChangeEntity LootEntity
    {
        get;
        private set;
    }

    /// <summary>
    /// Every projectile sprite spawned, kept so that Finish can jump their tweens to the end.
    /// </summary>
    protected List<FNode> mProjectiles = new List<FNode>();
    /// <summary>
    /// Budget of projectile sprites, computed in StartResourceEffects and compared with
    /// mNumberProjectilesSpawned in SpawnProjectile.
    /// </summary>
    protected int mNumberProjectilesToSpawn = 0;
    protected int mNumberProjectilesSpawned = 0;
    protected float mLastProjectileSpawn = 0.0f;
    /// <summary>
    /// StartResourceEffects tweens this from the reward amount down to 0 through the string
    /// "RewardQuantity", so the property name must match that string. SpawnProjectile shows
    /// mEndQuantity minus this value, which makes HUD counters climb to the final total.
    /// </summary>
    public int RewardQuantity { get; set; }

    /// <summary>
    /// Minimum seconds between two projectile spawns in HandleUpdate.
    /// </summary>
    protected const float cMinProjectileInterval = 0.03f;
    /// <summary>
    /// Length in seconds of the window after mProjectileStartTime during which HandleUpdate may
    /// spawn projectiles.
    /// </summary>
    protected const float cProjectileTime = 1.5f;
    protected float mProjectileStartTime = 0.0f;
    /// <summary>
    /// Cleared by Finish to stop new projectile sprites. SpawnProjectile still updates the HUD
    /// counters before it checks this flag.
    /// </summary>
    protected bool mDoProjectileSpawn = true;
    protected FProtoQuest mProtoQuest;
    /// <summary>
    /// Player's total of the resource after the reward, read in StartResourceEffects and used as
    /// the end point of the counter.
    /// </summary>
    protected int mEndQuantity;
    protected FQuestItem mQuestItem;

    protected int mResourceQuantity = 0;
    protected bool mIsBonusReward = false;
    protected string mDeckTitleText = string.Empty;

    protected FNodeStack mCardSlotStack;
    /// <summary>
    /// True when the card is only a possible reward. It suppresses the new-pip effect in
    /// LayoutCardSlots and switches the vanity text to the potential format.
    /// </summary>
    protected bool mPotentialCard = false;

    public FVisCard BodyCard
    {
        get
        {
            return mBodyCard;
        }
    }

    /// <summary>
    /// Optional flyoff target. It overrides the default target for cards and seals, and for packs
    /// when the open-pack button is not on stage.
    /// </summary>
    public FNode FlyoffDestNode;

    public FRewardRevealNode(string name):base(name)
    {
    }

    public UnityEngine.Vector2 Size
    {
        get
        {
            return mSize;
        }
    }

    public FRewardRevealNode.Modes Mode
    {
        get
        {
            return mMode;
        }
    }

    /// <summary>
    /// Returns the resource bar of the first of these pages that is showing: rewards, quick
    /// rewards, quest, or a daily chest on top; otherwise it returns the blade page's bar. It is
    /// evaluated on every access, so it follows page changes during an animation.
    /// </summary>
    public FResourceNode CurrentResourceNode
    {
        get
        {
            FResourceNode resourceNode = null;
            if (FApp.HUD.PageRewards.OnStage)
            {
                resourceNode = FApp.HUD.PageRewards.ResourceNode;
            }
            else if (FApp.HUD.PageQuickRewards.OnStage)
            {
                resourceNode = FApp.HUD.PageQuickRewards.ResourceNode;
            }
            else if (FApp.HUD.PageQuest.OnStage)
            {
                resourceNode = FApp.HUD.PageQuest.ResourceNode;
            }
            else if (FApp.HUD.TopPage is FPageDailyChest)
            {
                FPageDailyChest dailyChestPage = FApp.HUD.TopPage as FPageDailyChest;
                resourceNode = dailyChestPage.ResourceNode;
            }
            else
            {
                resourceNode = FApp.HUD.PageBlade.ResourceNode;
            }

            return resourceNode;
        }
    }

    /// <summary>
    /// Must be called once after construction and before DoSpawnAction or DoFlyoffAction, because
    /// the per-kind setups fill the closures those methods run. isBonusReward is stored, and
    /// isPotentialCard changes the pip effects and vanity text.
    /// </summary>
    public void Setup(FMetaChange loot, UnityEngine.Vector2 size, bool isBonusReward = false, bool isPotentialCard = false)
    {
        mSize = size;

        // Create background.
        mBackgroundCollider = new FUICollider(Name + ".BackgroundCollider", false);
        mBackgroundCollider.SetParent(this);
        mBackgroundCollider.ExpandToFill(this);
        mBackgroundCollider.AddSignalPress(HandlePress);
        // The collider starts disabled, so presses reach HandlePress only after the host calls
        // EnableCollider.
        mBackgroundCollider.Enabled = false;

        // Reset here so that kinds which set neither value end with zero extra time and fall
        // through to the rarity-based sound below.
        ExtraTimeNeeded = 0.0f;
        SoundSetName = string.Empty;

        LootEntity = loot.Entity;
        mIsBonusReward = isBonusReward;
        mPotentialCard = isPotentialCard;

        switch (loot.Entity)
        {
            case MetaChangeEntity.Quest:
                {
                    FMetaChangeString quest = loot as FMetaChangeString;
                    if (quest != null)
                    {
                        // Quest strings take the form "Keyword.QuestName". For example,
                        // "QuestComplete.Win3" splits into ["QuestComplete", "Win3"] and calls
                        // SetupQuest("Win3", quantity, true). Any other keyword adds nothing and
                        // leaves Mode as None.
                        string[] parts = quest.String.Split('.');
                        if (parts.Length > 0)
                        {
                            switch (parts[0])
                            {
                                case "QuestProgress":
                                    SetupQuest(parts[1], loot.Quantity, false);
                                    break;
                                case "QuestComplete":
                                    SetupQuest(parts[1], loot.Quantity, true);
                                    break;
                            }
                        }
                    }
                }
                break;

            case MetaChangeEntity.Resource:
                {
                    FMetaChangeResource res = loot as FMetaChangeResource;

                    {
                        // A resource whose name the resource manager does not know leaves the tile
                        // blank with Mode None.
                        SetupResource(res, loot.Quantity);
                    }
                }
                break;

            case MetaChangeEntity.Card:
                {
                    FMetaChangeCard card = loot as FMetaChangeCard;

                    SetupCard(card.CardName, loot.Quantity);
                }
                break;

            case MetaChangeEntity.Avatar:
                {
                    FMetaChangeAvatar avatar = loot as FMetaChangeAvatar;
                    SetupAvatarUnlock(avatar.AvatarName);
                }
                break;

            case MetaChangeEntity.VanityCrystal:
                {
                    FMetaChangeVanityCrystal crystal = loot as FMetaChangeVanityCrystal;
                    SetupVanityCrystalUnlock(crystal.VanityCrystalDBID);
                }
                break;

            case MetaChangeEntity.Seal:
                {
                    FMetaChangeSeal seal = loot as FMetaChangeSeal;

                    {
                        // The seal's own quantity is used here, not loot.Quantity.
                        SetupSeal(seal.RarityDBID, seal.Quantity, seal.ConvertedCardDBID);
                    }
                }
                break;

            case MetaChangeEntity.RankedScore:
                {
                    FMetaChangeRankedScore score = loot as FMetaChangeRankedScore;
                    // A nonzero MMR change selects the champion rank display. Otherwise the base
                    // amount, streak change and bonus go to the ranked score display, which uses
                    // the base amount and bonus.
                    if (score.MMRDelta != 0)
                    {
                        SetUpChampionRankNode(score.ChampionRankDelta, score.MMR, score.MMRDelta);
                    }
                    else
                    {
                        SetupRankedScore(score.BaseAmount, score.StreakDelta, score.Bonus);
                    }
                }
                break;

            case MetaChangeEntity.Egg:
                {
                    FMetaChangeEgg eggLoot = loot as FMetaChangeEgg;

                    SetupEgg(eggLoot.DBID);
                }
                break;

            case MetaChangeEntity.Deck:
                {
                    FMetaChangeDeck deckLoot = loot as FMetaChangeDeck;
                    SetupDeck(deckLoot.DeckName);
                }
                break;

            case MetaChangeEntity.Pack:
                {
                    FMetaChangePack packLoot = loot as FMetaChangePack;
                    SetupPack(packLoot.PackName, loot.Quantity);
                }
                break;

            case MetaChangeEntity.Feature:
                {
                    // Feature rewards are shown only for the Unlock and Earn verbs. Other verbs
                    // leave the tile blank with Mode None.
                    if (loot.Verb == MetaChangeVerb.Unlock || loot.Verb == MetaChangeVerb.Earn || loot.Verb == MetaChangeVerb.Earn)
                    {
                        FMetaChangeFeature feature = loot as FMetaChangeFeature;
                        SetupFeatureUnlock(feature.Feature.ToString());
                    }
                }
                break;

            case MetaChangeEntity.CraftingStation:
                {
                    FMetaChangeCraftingStation cs = loot as FMetaChangeCraftingStation;
                    SetupCraftingStation(cs, loot.Quantity);
                }
                break;

            case MetaChangeEntity.GemPass:
                {
                    FMetaChangeGemPass gp = loot as FMetaChangeGemPass;
                    SetupGemPass(gp);
                }
                break;

            default:
                {
                    // An unrecognised entity gets a plain text tile in Card mode, titled with the
                    // entity name, with lower text such as "Earn:3" built from the verb and
                    // quantity.
                    SetupUnknownThing(loot);
                }
                break;
        }

        // Done setting up loot - some failures may replace the Mode
        // If empty sound happens be the resource, seal, etc. then do the defaults based on rarity
        if (String.IsNullOrEmpty(SoundSetName))
        {
            // Rarity 1 to 4 picks the matching reveal sound, and 0 or any other value falls to
            // Base. Quest and feature setups set their own sound first, so they skip this
            // fallback.
            switch (Rarity)
            {
                default:
                    {
                        SoundSetName = "UI.PackOpen.Reveal.Base";
                    }
                    break;

                case 1:
                    {
                        SoundSetName = "UI.PackOpen.Reveal.Rare";
                    }
                    break;
                case 2:
                    {
                        SoundSetName = "UI.PackOpen.Reveal.Fantastic";
                    }
                    break;
                case 3:
                    {
                        SoundSetName = "UI.PackOpen.Reveal.Epic";
                    }
                    break;
                case 4:
                    {
                        SoundSetName = "UI.PackOpen.Reveal.Legendary";
                    }
                    break;
            }
        }

        // Move the collider to the top.
        mBackgroundCollider.MoveToTop();

        // Loot for Signals.
        mLoot = loot;
    }

    public void EnableCollider()
    {
        mBackgroundCollider.Enabled = true;
    }

    public void DisableCollider()
    {
        mBackgroundCollider.Enabled = false;
    }

    /// <summary>
    /// Forwards the press with the stored loot. Nothing happens if HandlePressAction is unassigned.
    /// </summary>
    protected void HandlePress(FUICollider collider, FTouch touch)
    {
        if (HandlePressAction != null)
        {
            HandlePressAction(mLoot, this);
        }
    }

    /// <summary>
    /// With inside set, the title uses the plain style and docks within the tile's top edge.
    /// Otherwise it uses the stroked style and docks above the tile, twice the margin away. Its
    /// size is the full tile width by 64, recorded in mTitleSize for later layout.
    /// </summary>
    protected void AddTitle(string text, bool inside)
    {
        if (inside)
        {
            mTitle = new FLabel(Name + ".Title", "DefaultStyle", text, 48.0f, true, true);
        }
        else
        {
            mTitle = new FLabel(Name + ".Title", "DefaultStyleStroke", text, 48.0f, true, true);
        }

        mTitleSize = new UnityEngine.Vector2(mSize.x, 64.0f);
        mTitle.Color = FColorNames.Get("UITitle");
        mTitle.SetParent(this);
        if (inside)
        {
            mTitle.DockInside(this, InnerDock.Top, mTitleSize, 0.0f, -mMargin.y);
        }
        else
        {
            mTitle.DockOutside(this, OuterDock.Top, mTitleSize, 0.0f, -mMargin.y * 2);
        }
    }

    /// <summary>
    /// Requires mBodyIcon to exist, because the title docks below it. The width is 1.2 times the
    /// tile width. A single-line title is 64 tall; otherwise it takes the height left under a
    /// square icon, so a 300 by 420 tile gives 420 - 300 = 120.
    /// </summary>
    protected void AddTitleUnderBodyIcon(string text, bool singleLine, float yOffset)
    {
        mTitle = new FLabel(Name + ".Title", "DefaultStyleStroke", text, 48.0f, true, true);
        mTitle.Color = FColorNames.Get("UIBody");
        mTitle.Justify(FNode.Sides.CenterX, FNode.Sides.Top);
        mTitle.SetParent(this);
        if (singleLine)
        {
            mTitleSize = new UnityEngine.Vector2(mSize.x * 1.2f, 64.0f);
        }
        else
        {
            mTitleSize = new UnityEngine.Vector2(mSize.x * 1.2f, mSize.y - mSize.x);
        }
        mTitle.DockOutside(mBodyIcon, OuterDock.Bottom, mTitleSize, 0.0f, yOffset);
    }

    /// <summary>
    /// Wrapped text filling the area under the title. For a 300 by 420 tile with a 64-high title,
    /// the box is 300 - 16 = 284 wide and 420 - 32 - 64 - 64 = 260 high, offset 16 + 64 = 80 down
    /// from the top.
    /// </summary>
    protected void AddBodyDetails(string text)
    {
        mBodyDetails = new FLabel(Name + ".BodyDetails", "DefaultStyleLight", text, 36.0f, true, true);
        mBodyDetails.SetParent(this);
        mBodyDetails.Wrap = true;
        mBodyDetails.JustificationY = FNode.Sides.Top;
        mBodyDetails.DockInside(this, InnerDock.Top, new UnityEngine.Vector2(mSize.x - mMargin.x * 2, mSize.y - mMargin.y * 4 - mTitleSize.y - 64.0f), 0.0f, -mMargin.y * 2 - mTitleSize.y);
    }

    /// <summary>
    /// Passing dock as false leaves placement to the caller, as the poster, deck and egg setups do
    /// right after.
    /// </summary>
    protected void AddBodyIcon(string iconName, bool dock = true)
    {
        mBodyIcon = new FSprite(Name + ".BodyIcon", iconName);
        mBodyIcon.SetParent(this);
        if (dock)
        {
            mBodyIcon.DockInside(this, InnerDock.Center, new UnityEngine.Vector2(256.0f, 256.0f), 0.0f, 0.0f);
        }
    }

    /// <summary>
    /// The icon is a tile-wide square at the top. Most callers redock it to cResourceIconSize right
    /// after.
    /// </summary>
    protected void AddBodyIconOnTop(string iconName)
    {
        mBodyIcon = new FSprite(Name + ".BodyIcon", iconName);
        mBodyIcon.SetParent(this);
        mBodyIcon.DockInside(this, InnerDock.Top, new UnityEngine.Vector2(mSize.x, mSize.x), 0.0f, 0.0f);
    }

    /// <summary>
    /// The clipper crops to a tile-wide square at the top. The avatar inside is drawn 206/176 times
    /// wider, about 351 for a 300 tile, so its sides fall outside the clip. The sliced frame fills
    /// the clipper only when a frame name is given.
    /// </summary>
    protected void AddAvatarOnTop(string iconName, string frame)
    {
        mBodyClipper = new FNode(Name + ".BodyClipper");
        mBodyClipper.SetParent(this);
        mBodyClipper.ClipToExtents = true;
        mBodyClipper.DockInside(this, InnerDock.Top, new UnityEngine.Vector2(mSize.x, mSize.x), 0.0f, 0.0f);

        mBodyIcon = new FSprite(Name + ".BodyIcon", iconName);
        mBodyIcon.SetParent(mBodyClipper);
        mBodyIcon.DockInside(mBodyClipper, InnerDock.Top, new UnityEngine.Vector2(mSize.x * 206.0f / 176.0f, mSize.x), 0.0f, 0.0f);

        if (!string.IsNullOrEmpty(frame))
        {
            FSlicedSprite frameBorder = new FSlicedSprite(Name + ".BodyIconFrame", frame, -1.0f);
            frameBorder.ExpandToFill(mBodyClipper);
            frameBorder.SetParent(mBodyClipper);
        }
    }

    /// <summary>
    /// A 64-tall label along the bottom, inset by the margin on each side. With inside set it sits
    /// within the tile in the light style; otherwise it goes below the tile in the stroked style,
    /// twice the margin away.
    /// </summary>
    protected void AddLowerDetails(string text, bool inside, FNode.Sides xJustify)
    {
        if (inside)
        {
            mLowerDetails = new FLabel(Name + ".LowerDetails", "DefaultStyleLight", text, 48.0f, true, true);
        }
        else
        {
            mLowerDetails = new FLabel(Name + ".LowerDetails", "DefaultStyleLightStroke", text, 48.0f, true, true);
        }
        mLowerDetails.Color = FColorNames.Get("UIBlueButton");
        mLowerDetails.SetParent(this);
        mLowerDetails.JustificationX = xJustify;
        if (inside)
        {
            mLowerDetails.DockInside(this, InnerDock.Bottom, new UnityEngine.Vector2(mSize.x - mMargin.x * 2, 64.0f), 0.0f, mMargin.y);
        }
        else
        {
            mLowerDetails.DockOutside(this, OuterDock.Bottom, new UnityEngine.Vector2(mSize.x - mMargin.x * 2, 64.0f), 0.0f, mMargin.y * 2);
        }
    }

    /// <summary>
    /// Smaller stroked label spanning the full tile width and 44 high, docked inside the bottom
    /// edge with a -30 offset, bottom-justified, in the caller's colour.
    /// </summary>
    protected void AddLowerCardQuantity(string text, UnityEngine.Color color, FNode.Sides xJustify)
    {
        mLowerDetails = new FLabel(Name + ".LowerDetails", "DefaultStyleStroke", text, 36.0f, true, true);
        mLowerDetails.Color = color;
        mLowerDetails.Justify (xJustify, FNode.Sides.Bottom);
        mLowerDetails.SetParent(this);
        mLowerDetails.DockInside(this, InnerDock.Bottom, new UnityEngine.Vector2(mSize.x, 44.0f), 0.0f, -30.0f);
    }

    /// <summary>
    /// Draws a 256 by 72 bar at the bottom with an X of Y label centred over it. The fill is value
    /// divided by maxValue, so 3 of 5 gives 0.6.
    /// </summary>
    protected void AddLowerProgress(float value, float maxValue, float yOffset = 0.0f)
    {
        mLowerProgress = new FUIProgressBar(Name + ".Progress", "ProgressBack2.png", "Progress2.png", "Progress2.png");
        mLowerProgress.SetBackgroundColor(FColorNames.Get("UIBlueButton"));
        mLowerProgress.DefaultForegroundColor = FColorNames.Get("UIBlueButton");
        mLowerProgress.DefaultMidgroundColor = FColorNames.Get("UIBlueButton");
        mLowerProgress.SetParent(this);
        UnityEngine.Vector2 progressSize = new UnityEngine.Vector2(256.0f, 72.0f);
        mLowerProgress.DockInside(this, InnerDock.Bottom, progressSize, 0.0f, yOffset);
        mLowerProgress.SetPercentage(value / maxValue, false, false);

        string text = FLoc.Format("RewardReveal.Shard.XofY", value, maxValue);
        mLowerDetails = new FLabel(Name + ".LowerProgressDetails", "DefaultStyle", text, 72.0f, true, true);
        mLowerDetails.Color = FColorNames.Get("UIBody");
        mLowerDetails.SetParent(this);
        mLowerDetails.JustificationX = FNode.Sides.CenterX;
        mLowerDetails.DockInside(mLowerProgress, InnerDock.Center, progressSize, 0.0f, 0.0f);
    }

    /// <summary>
    /// Rewrites the label built by AddLowerProgress or ShowVanityProgress, so one of them must have
    /// run first.
    /// </summary>
    protected void SetLowerProgressText(int currVal, int maxVal)
    {
        mLowerDetails.Text = FLoc.Format("RewardReveal.Shard.XofY", currVal, maxVal);
    }

    /// <summary>
    /// Fallback layout used by Setup's default case.
    /// </summary>
    protected void SetupUnknownThing(FMetaChange loot)
    {
        mMode = Modes.Card;
        AddTitle(loot.Entity.ToString(), true);
        AddLowerDetails(loot.Verb + ":" + loot.Quantity, true, FNode.Sides.CenterX);
    }

    /// <summary>
    /// Gold, gems and ink share a layout: an icon at the top with a "name quantity" title beneath
    /// and a 0.5 s counter effect. XP uses a dedicated sub-node instead. Any other known type sets
    /// Mode Resource and the name but adds no visuals or animation.
    /// </summary>
    protected void SetupResource(FMetaChangeResource resource, int quantity)
    {
        FResourceType type = FApp.ResourceManager.GetType(resource.ResourceName);
        if (type == null)
        {
            return;
        }

        mResourceName = resource.ResourceName;
        // Stored for StartResourceEffects, which uses it as the counter span and to size the
        // projectile budget.
        mResourceQuantity = quantity;

        mMode = Modes.Resource;
        this.SoloRewardTransitionStyle = FUIPage.TransitionStyles.Bottom;

        if (type.Name == "Gold")
        {
            AddBodyIconOnTop("StoreGoldPile.png");
            mBodyIcon.DockInside(this, InnerDock.Top, new UnityEngine.Vector2(cResourceIconSize, cResourceIconSize), 0.0f, 0.0f);
            AddTitleUnderBodyIcon(FLoc.Format("RewardReveal.Resource", type.VisibleName, quantity.ToString()), true, 0.0f);

            // Queues the counter and projectile effect for spawn time and asks the host for 0.5 s
            // of extra time.
            AnimateResourceReveal(0.5f);
        }
        else if (type.Name == "Gems")
        {
            AddBodyIconOnTop("StoreGemsPile3.png");
            mBodyIcon.DockInside(this, InnerDock.Top, new UnityEngine.Vector2(cResourceIconSize, cResourceIconSize), 0.0f, 0.0f);
            AddTitleUnderBodyIcon(FLoc.Format("RewardReveal.Resource", type.VisibleName, quantity.ToString()), true, 0.0f);
            AnimateResourceReveal(0.5f);
        }
        else if (type.Name == "XP")
        {
            AddXPNode(resource);
            // If the XP sub-node failed its setup, no reveal animation is queued and
            // ExtraTimeNeeded stays 0.
            if (mXPNode != null)
            {
                AnimateResourceReveal(mXPNode.AnimationDuration);
            }
        }
        else if (type.Name == "Ink")
        {
            AddBodyIconOnTop("SealRarity4.png");
            mBodyIcon.DockInside(this, InnerDock.Top, new UnityEngine.Vector2(cResourceIconSize, cResourceIconSize), 0.0f, 0.0f);
            AddTitleUnderBodyIcon(FLoc.Format("RewardReveal.Resource", type.VisibleName, quantity.ToString()), true, 0.0f);
            AnimateResourceReveal(0.5f);
        }
    }

    /// <summary>
    /// Builds the XP sub-node at the default 300 by 420 size from the player's current level and
    /// the gained amount. If its Setup returns false, the node is dropped. Otherwise its animation
    /// is queued to start with the tile's spawn.
    /// </summary>
    protected void AddXPNode(FMetaChangeResource resource)
    {
        if (FApp.PlayerMeta == null)
        {
            return;
        }

        mXPNode = new FRewardXPNode(Name + ".XPNode");
        if (!mXPNode.Setup(new UnityEngine.Vector2(300.0f, 420.0f), FApp.PlayerMeta.PlayerLevel, resource.Quantity))
        {
            mXPNode = null;
            return;
        }

        mXPNode.SetParent(this);
        mXPNode.DockInside(this, InnerDock.Center, mXPNode.Size, 0.0f, 0.0f);
        mXPNode.ResizeConstraintsInGraph();
        mXPNode.Position1 = UnityEngine.Vector2.zero;
        mXPNode.Position2 = UnityEngine.Vector2.zero;
        SpawnAction += () =>
        {
            mXPNode.StartAnimation();
        };
    }

    /// <summary>
    /// An unknown card name leaves the tile blank. The card is drawn in full detail at the centre,
    /// with owned-copy pips below it, a coloured rarity name above it when rarity is above 0, and
    /// vanity-skin progress when the rewards page reports any.
    /// </summary>
    protected void SetupCard(string cardName, int quantity)
    {
        FSimProtoCard card = FSimProtoCardManager.GetProtoCard(cardName);
        if (card == null)
        {
            return;
        }

        mMode = Modes.Card;

        mBodyCard = new FVisCard(Name + ".Card");
        mBodyCard.SetParent(this);
        mBodyCard.SetDetailMode(FVisCard.DetailModes.Full);
        mBodyCard.SetSimProtoCard(null, card);
        mBodyCard.Layout();
        mBodyCard.DockInside(this, InnerDock.Center, mBodyCard.Size, 0.0f, 0.0f);

        LayoutCardSlots(card);

        Rarity = card.Rarity;

        if (Rarity > 0)
        {
            // Both arrays are indexed by Rarity, so it must be 1 to 4 here. For example, rarity 2
            // reads the "Fantastic" name key and the third colour.
            string[] rarityCardStrings = new string[] { "Base", "Rare", "Fantastic", "Epic", "Legendary" };
            string[] rarityCardColors = new string[] { "FFFFFF", "5BFF72", "67FFFF", "FF89FF", "FFFF84" };

            string rarityCardString = FLoc.GetString("Rarity.VisibleName." + rarityCardStrings[Rarity]);

            mCardRarity = new FLabel("DefaultStyleStroke", rarityCardString, 36.0f, true, true);
            mCardRarity.Color = FUtil.FromHex(Color, rarityCardColors[Rarity]);
            mCardRarity.SetParent(this);
            mCardRarity.DockOutside(mBodyCard, OuterDock.Top, mBodyCard.Width, 48.0f, 0.0f, -24.0f);
        }

        FProtoVanityCardOption protoVCardOption = null;
        int postValue = 0;
        int total = 0;
        // Progress shows only while the count is still below the total. The two values are passed
        // positionally as ShowVanityProgress's preValue and postValue.
        if (FApp.HUD.PageRewards.GetVanityCardProgressMade(card.DBID, out protoVCardOption, out postValue, out total))
        {
            if (total > postValue)
            {
                ShowVanityProgress(protoVCardOption, postValue, total);
            }
        }

        // Only do the flyoff for Quick Battle.  PostGame needs to do something flashier...
        if (FApp.HUD.PageBlade.OnStage)
        {
            // If no target node exists, the destination stays at zero in the parent's space, and
            // the tile still shrinks and fades toward there.
            mFlyoffAction = () =>
            {
                UnityEngine.Vector2 destination = UnityEngine.Vector2.zero;

                // Should be from the Quick Battle entry.
                FNode destNode = FlyoffDestNode == null ? FApp.HUD.PageBlade.GetSpindleEntry(FPageBlade.Modes.CardCollection) : FlyoffDestNode;
                if (destNode != null)
                {
                    // Each node's position is in its parent's space, so the target's position goes
                    // through its parent to screen space and then into this tile's parent space,
                    // where the x and y tweens apply.
                    FNode destinationParentNode = destNode.HasParent ? destNode.Parent : destNode;
                    FNode sourceParentNode = HasParent ? Parent : this;

                    destination = sourceParentNode.ScreenToLocal(destinationParentNode.LocalToScreen(destNode.Position));

                    // Target pulse: after 0.4 s a poof effect appears on the target and removes
                    // itself 1 s later. A spindle target then refreshes its new-item count, and
                    // the target scales 1 to 1.2 and back over 0.4 s.
                    FEntityActionSequence actionSequence = new FEntityActionSequence(new FEntityAction[] { new FEntityActionDelay(0.4f), new FEntityActionCallMethod(() =>
                    {
                        FGameObjectNode poofFX = new FGameObjectNode("Prefabs/UI/FXPostGameRewardPoofPack");
                        poofFX.SetParent(destNode);
                        poofFX.DockInside(destNode, InnerDock.Center, destNode.Extents.size, 0.0f, 0.0f);
                        poofFX.AddAction(new FEntityActionSequence(new FEntityAction[] { 
                        new FEntityActionDelay(1.0f),
                        new FEntityActionCallMethod(() =>
                        {
                            poofFX.Unparent();
                            poofFX = null;
                        })
                        }));
                    }), new FEntityActionCallMethod(() =>
                        {
                        FSpindleEntry spindleEntry = destNode as FSpindleEntry;
                        if (spindleEntry != null)
                        {
                            spindleEntry.SetNewCount(FApp.HUD.PageMultiplayer.GetNewStuffCount());
                        }
                        }), new FEntityActionTweenPropertyToFloat(0.20f,
                        "Scale", 1.0f, 1.2f, GoEaseType.Linear), new FEntityActionTweenPropertyToFloat(0.20f,
                        "Scale", 1.2f, 1.0f, GoEaseType.Linear) });
                    destNode.AddAction(actionSequence);
                }

                // All of these run together: x moves over 0.4 s, y over 0.25 s, scale shrinks to
                // 0.01 over 0.4 s and alpha fades over 0.6 s, while the flyoff sound plays at the
                // start.
                FEntityAction tweenAction = new FEntityActionSpawn(new FEntityAction[] { 
                    new FEntityActionTweenPropertyToFloat(0.4f, "x", destination.x, GoEaseType.QuadIn),
                    new FEntityActionTweenPropertyToFloat(0.25f, "y", destination.y, GoEaseType.QuadIn), 
                    new FEntityActionTweenPropertyToFloat(0.4f, "Scale", 0.01f), 
                    new FEntityActionTweenPropertyToFloat(0.6f, "Alpha", 0.01f),
                    new FEntityActionCallMethod(()=> {FApp.SoundManager.PlaySoundSet("UI.Flyoff");})
                });
                this.AddAction(tweenAction);
            };
        }

        SoloRewardTransitionStyle = FUIPage.TransitionStyles.Left;
    }

    /// <summary>
    /// Returns without pips when the card or the player data is missing. A row of pips shows how
    /// many copies the player owns, up to the card's deck limit.
    /// </summary>
    protected void LayoutCardSlots(FSimProtoCard card)
    {
        if (card == null)
        {
            return;
        }

        if (FApp.PlayerMeta == null)
        {
            return;
        }

        string fxPipFileNameSortUnder = "Prefabs/UI/FXPipNewSortUnder";
        string fxPipFileNameSortAbove = "Prefabs/UI/FXPipNewSortAbove";

        mCardSlotStack = new FNodeStack(this.Name + ".CardSlotStack", FNodeStack.Modes.Horizontal, 4.0f);
        int playerHaveVal = FApp.PlayerMeta.CardsOwned(card.Name);
        mCardSlotStack.SetParent(this);

        // stackMax is the card's deck limit. The loop below also caps the drawn pips at the four
        // array slots.
        int stackMax = Mathf.Min(card.DeckLimit);
        UnityEngine.Vector2 slotSize = new UnityEngine.Vector2(80, 36) * 0.75f;
        // For example, with a deck limit of 3, each slot is 60 by 27 and the stack is 60*3 + 4*3 =
        // 192 wide and 27 + 4 = 31 high.
        UnityEngine.Vector2 slotStackSize = new UnityEngine.Vector2(slotSize.x * stackMax + 4 * stackMax, slotSize.y + 4);
        mCardSlotStack.DockOutside(mBodyCard, OuterDock.Bottom, slotStackSize, 0.0f, -8.0f);
        mCardSlotStack.ClearStack();
        FSlotEntryNode[] slotGlyphs = new FSlotEntryNode[4]; 
        for (int i = 0; i < slotGlyphs.Length; ++i)
        {
            // Slots past the deck limit are skipped entirely, so a limit of 2 draws two pips.
            if (i >= stackMax)
            {
                continue;
            }

            if (slotGlyphs[i] == null)
            {
                slotGlyphs[i] = new FSlotEntryNode(slotSize,
                        fxPipFileNameSortUnder,
                        fxPipFileNameSortAbove);
            }
            
            if (i < playerHaveVal)
            {
                slotGlyphs[i].SetSprite("PipsHave.png");

                // Only the newest owned copy gets effects, and only for a real card whose owned
                // count does not exceed the limit. For example, owning 2 of 3 gives Have, Have,
                // DontHave, with effects on index 1.
                if (!mPotentialCard && playerHaveVal <= stackMax)
                {
                    if (i == playerHaveVal - 1)
                    {
                        slotGlyphs[i].ShowFXUnder(true);
                        slotGlyphs[i].ShowFXOver(true);
                    }
                }
            }
            else
            {
                slotGlyphs[i].ShowFXUnder(false);
                slotGlyphs[i].SetSprite("PipsDontHave.png");
                slotGlyphs[i].ShowFXOver(false);
            }

            mCardSlotStack.StackChild(slotGlyphs[i], slotSize);
        }
    }

    /// <summary>
    /// Returns unchanged when the option is null or needs nothing. Otherwise it replaces the pips
    /// with a 224 by 48 bar, an X of Y label and a gold skin icon, all hidden at first, and queues
    /// a spawn closure that reveals them and animates the fill.
    /// </summary>
    public void ShowVanityProgress(FProtoVanityCardOption vCardOption, int preValue, int postValue)
    {
        if (vCardOption == null)
        {
            return;
        }

        int total = vCardOption.GetTotalNeeded();
        if (total <= 0)
        {
            return;
        }

        if (mCardSlotStack != null)
        {
            mCardSlotStack.ClearStack();
        }

        mLowerProgress = new FUIProgressBar(Name + ".Progress", "ProgressBack2.png", "Progress2.png", "Progress2.png");
        mLowerProgress.SetBackgroundColor(FColorNames.Get("UIBlueButton"));
        mLowerProgress.DefaultForegroundColor = FUI.Colors.UITitle;
        mLowerProgress.DefaultMidgroundColor = FUI.Colors.UITitle;
        mLowerProgress.SetParent(this);
        UnityEngine.Vector2 progressSize = new UnityEngine.Vector2(224.0f, 48.0f);
        mLowerProgress.DockInside(this, InnerDock.Bottom, progressSize, 16.0f, -44.0f);
        // The bar starts at preValue over the option's total, so 3 of 10 starts at 0.3.
        mLowerProgress.SetPercentage((float)preValue / (float)total, false, false);

        // The end value is clamped to the total, so a post value of 12 against 10 reads and fills
        // as 10 of 10.
        int endValue = postValue;
        if (postValue > vCardOption.GetTotalNeeded())
        {
            endValue = vCardOption.GetTotalNeeded();
        }

        string text = string.Empty;
        if (mPotentialCard)
        {
            text = FLoc.Format("PageReward.VanitySkinProgress.Potential", endValue, total, 1);
        }
        else
        {
            text = FLoc.Format("PageReward.VanitySkinProgress", endValue, total);
        }

        // This label becomes mLowerDetails, so SetLowerProgressText would rewrite this text.
        mLowerDetails = new FLabel(Name + ".LowerProgressDetails", "DefaultStyleLightStroke", text, 36.0f, true, true);
        mLowerDetails.Color = FColorNames.Get("UIBody");
        mLowerDetails.SetParent(this);
        mLowerDetails.JustificationX = FNode.Sides.CenterX;
        mLowerDetails.DockInside(mLowerProgress, InnerDock.Center, progressSize, 0.0f, 0.0f);

        mLowerIcon = new FSprite(Name + ".LowerIcon", "GoldSkinIcon.png");
        mLowerIcon.SetParent(this);

        // Use the height to make this square.
        mLowerIcon.DockOutside(mLowerProgress, OuterDock.Right, 56.0f, 56.0f, 20.0f, 0.0f);

        // For starting the progress.
        mLowerProgress.Alpha = 0.0f;
        // These hidden, off-scale starting values are what the spawn tweens animate from.
        mLowerProgress.Scale = 0.5f;
        mLowerDetails.Alpha = 0.0f;
        mLowerIcon.Alpha = 0.0f;
        mLowerIcon.Scale = 1.3f;

        // Timeline after spawn: at 0.2 s the bar fades in and bounces from half to full scale over
        // 0.2 s and a sound plays. 0.3 s later the fill tweens to its end over 0.2 s. The label
        // fades in at 0.2 s, and the icon fades in at 0.4 s while bouncing from 1.3 down to 1.
        SpawnAction += () =>
        {
            float startOffset = 0.2f;
            FEntityActionSpawn spawn = new FEntityActionSpawn(new FEntityAction[] {
                new FEntityActionTweenPropertyToFloat(0.2f, "Alpha", 1.0f),
                new FEntityActionTweenPropertyToFloat(0.2f, "Scale", 1.0f, GoEaseType.BounceOut)
            });

            FEntityActionSequence progressBarTweeen = new FEntityActionSequence(new FEntityAction[]
                {
                new FEntityActionDelay(startOffset),
                spawn,
                new FEntityActionCallMethod(() =>
                    {
                        FApp.SoundManager.PlaySoundSet("UI.CardPack.Open");
                    }),
                new FEntityActionDelay(0.3f),
                new FEntityActionTweenPropertyToFloat(0.2f, "Percentage", (float)preValue / (float)total, (float)endValue / (float)total)
                });

            mLowerProgress.AddAction(progressBarTweeen);

            FEntityActionSequence progressTextTween = new FEntityActionSequence(new FEntityAction[]
            {
                new FEntityActionDelay(startOffset),
                new FEntityActionTweenPropertyToFloat(0.2f, "Alpha", 1.0f)
            });

            mLowerDetails.AddAction(progressTextTween);
            FEntityActionSpawn iconTween = new FEntityActionSpawn(new FEntityAction[] {
                new FEntityActionTweenPropertyToFloat(0.2f, "Alpha", 1.0f),
                new FEntityActionTweenPropertyToFloat(0.4f, "Scale", 1.0f, GoEaseType.BounceOut)
            });

            FEntityActionSequence iconTweenSequence = new FEntityActionSequence(new FEntityAction[]
            {
            new FEntityActionDelay(startOffset + 0.2f),
            iconTween
            });
            mLowerIcon.AddAction(iconTweenSequence);
        };
    }

    /// <summary>
    /// An unknown rarity leaves the tile blank. The icon name comes from the rarity ID. The
    /// singular text is used only when the quantity is exactly 1, and the plural otherwise,
    /// including 0.
    /// </summary>
    protected void SetupSeal(int rarityDBID, int quantity, int cardDBID = 0)
    {
        FSimProtoCardRarity rarity = FSimProtoCardManager.GetCardRarityByDBID(rarityDBID);
        if (rarity == null)
        {
            return;
        }

        mMode = Modes.Seal;

        AddBodyIconOnTop("SealRarity" + rarity.ID + ".png");
        mBodyIcon.DockInside(this, InnerDock.Top, new UnityEngine.Vector2(cResourceIconSize, cResourceIconSize), 0.0f, 0.0f);

        string text;

        if (quantity == 1)
        {
            text = FLoc.Format("RewardReveal.Seals.Singular", FLoc.GetString("Rarity.VisibleName." + rarity.Name), quantity);
        }
        else
        {
            text = FLoc.Format("RewardReveal.Seals.Plural", FLoc.GetString("Rarity.VisibleName." + rarity.Name), quantity);
        }

        AddTitleUnderBodyIcon(text, true, 0.0f);

        // Destination order: the matching seal counter on the old crafting picker, else the
        // crafting panel, else the multiplayer spindle entry. FlyoffDestNode, when set, overrides
        // all of them.
        mFlyoffAction = () =>
        {
            UnityEngine.Vector2 destination = UnityEngine.Vector2.zero;
            if (!FConfig.NewCrafting && FApp.HUD.PageCraftingPicker.SealStack.OnStage)
            {
                FNode destNode = null;
                int childCount = FApp.HUD.PageCraftingPicker.SealStack.GetChildCount();
                // Looks for the first seal counter whose rarity has this reward's DBID. If none
                // matches, the destination stays at zero.
                for (int i = 0; i < childCount; i++)
                {
                    FNode node = FApp.HUD.PageCraftingPicker.SealStack.GetChildAt(i);
                    if (node is FSealCountItem)
                    {
                        FSealCountItem sealItem = node as FSealCountItem;
                        if (sealItem.Rarity != null && sealItem.Rarity.DBID == rarityDBID)
                        {
                            destNode = sealItem;
                            break;
                        }
                    }
                }

                if (destNode != null)
                {
                    FNode destinationParentNode = destNode.HasParent ? destNode.Parent : destNode;
                    FNode sourceParentNode = HasParent ? Parent : this;

                    destination = sourceParentNode.ScreenToLocal(destinationParentNode.LocalToScreen(destNode.Position));
                }
            }
            else if (FApp.HUD.PageMultiplayer.CraftingPanel.OnStage)
            {
                destination = FApp.HUD.PageMultiplayer.CraftingPanel.LocalToScreen(FApp.HUD.PageMultiplayer.CraftingPanel.Position);
            }
            else
            {
                FSpindleEntry spindleEntry = FApp.HUD.PageBlade.GetSpindleEntry(FPageBlade.Modes.Multiplayer);
                if (spindleEntry != null)
                {
                    FNode destinationParentNode = spindleEntry.HasParent ? spindleEntry.Parent : spindleEntry;
                    FNode sourceParentNode = HasParent ? Parent : this;

                    destination = sourceParentNode.ScreenToLocal(destinationParentNode.LocalToScreen(spindleEntry.Position));
                }
            }

            if (FlyoffDestNode != null)
            {
                FNode destinationParentNode = FlyoffDestNode.HasParent ? FlyoffDestNode.Parent : FlyoffDestNode;
                FNode sourceParentNode = HasParent ? Parent : this;

                destination = sourceParentNode.ScreenToLocal(destinationParentNode.LocalToScreen(FlyoffDestNode.Position));
            }

            // x finishes in half of the 0.15 s so the tile arcs. It shrinks with a back-in ease
            // and fades over the full time.
            float moveTime = 0.15f;
            FEntityAction tweenAction = new FEntityActionSpawn(new FEntityAction[] {
                new FEntityActionTweenPropertyToFloat(moveTime * 0.5f, "x", destination.x),
                new FEntityActionTweenPropertyToFloat(moveTime, "y", destination.y),
                new FEntityActionTweenPropertyToFloat(moveTime, "Scale", 0.01f, GoEaseType.BackIn), 
                new FEntityActionTweenPropertyToFloat(moveTime, "Alpha", 0.01f)
            });
            this.AddAction(tweenAction);
        };

        SoloRewardTransitionStyle = FUIPage.TransitionStyles.Left;
    }

    /// <summary>
    /// If the DBID lookup fails, the station embedded in the change supplies the prototype. With
    /// neither, the tile stays blank.
    /// </summary>
    protected void SetupCraftingStation(FMetaChangeCraftingStation cs, int quantity)
    {
        FProtoCraftingStation protoCS = FMeta.CraftingManager.GetProtoCraftingStation(cs.CraftingStationDBID);
        if (protoCS == null)
        {
            if (cs.CraftingStation != null && cs.CraftingStation.ProtoCraftingStation != null)
            {
                protoCS = cs.CraftingStation.ProtoCraftingStation;
            }
            else
            {
                return;
            }
        }

        mMode = Modes.CraftingStation;
        AddBodyIconOnTop(protoCS.Icon);

        AddTitleUnderBodyIcon(FLoc.GetString("CraftingStation.VisibleName." + protoCS.Name), true, 0.0f);
    }

    /// <summary>
    /// Returns without layout when player data is missing. The title key ends in the pass type's
    /// integer value.
    /// </summary>
    protected void SetupGemPass(FMetaChangeGemPass gp)
    {
        if (FApp.PlayerMeta == null)
        {
            return;
        }

        mMode = Modes.GemPass;
        AddBodyIconOnTop("StoreGemPass.png");
        AddTitleUnderBodyIcon(FLoc.GetString("Store.Title.GemPass" + (int)gp.PassType), true, 0.0f);
        mBodyIcon.DockInside(this, InnerDock.Top, new UnityEngine.Vector2(cResourceIconSize, cResourceIconSize), 0.0f, 0.0f);
    }

    /// <summary>
    /// A null name or unknown avatar leaves the tile blank. The multi-line title is redocked under
    /// the clipper, because the clipper, not the wider icon, bounds what is visible.
    /// </summary>
    protected void SetupAvatarUnlock(string avatarName)
    {
        if (avatarName == null)
        {
            return;
        }

        FMetaProtoAvatar avatar = FMeta.AvatarManager.GetProtoAvatar(avatarName);
        if (avatar == null)
        {
            return;
        }

        mMode = Modes.AvatarUnlock;

        AddAvatarOnTop(avatar.Icon, "FrameAvatar.png");

        AddTitleUnderBodyIcon(FLoc.Format("RewardReveal.AvatarUnlock.Title", FLoc.GetString("Avatar.VisibleName." + avatarName)), false, 0.0f);
        mTitle.DockOutside(mBodyClipper, OuterDock.Bottom, mTitleSize, 0.0f, 0.0f);

        SoloRewardTransitionStyle = FUIPage.TransitionStyles.Left;
    }

    /// <summary>
    /// Reuses the avatar layout and the AvatarUnlock mode for a vanity crystal found by DBID.
    /// </summary>
    protected void SetupVanityCrystalUnlock(int crystalDBID)
    {
        FMetaProtoVanityCrystal protoCrystal = FMeta.VanityManager.GetProtoVanityCrystal(crystalDBID);
        if (protoCrystal == null)
        {
            return;
        }

        mMode = Modes.AvatarUnlock;
        AddAvatarOnTop(protoCrystal.Icon, "FrameAvatar.png");
        AddTitleUnderBodyIcon(FLoc.Format("RewardReveal.VanityCrystalUnlock.Title", FLoc.GetString("Persona.VanityCrystal.VisibleName." + protoCrystal.Name)), false, 0.0f);
        mTitle.DockOutside(mBodyClipper, OuterDock.Bottom, mTitleSize, 0.0f, 0.0f);

        SoloRewardTransitionStyle = FUIPage.TransitionStyles.Left;
    }

    /// <summary>
    /// mProtoQuest is stored even when the lookup fails. HandleUpdate drives the quest animation
    /// only when both it and mQuestItem exist. The sound is chosen before the cached-quest search,
    /// so a quest missing from the cache still keeps its sound but gets no visuals.
    /// </summary>
    protected void SetupQuest(string questName, int count, bool complete)
    {
        FProtoQuest protoQuest = FMeta.QuestManager.GetQuest(questName);
        mProtoQuest = protoQuest;
        if (protoQuest == null)
        {
            return;
        }

        if (complete)
        {
            mMode = Modes.QuestComplete;
            SoundSetName = "UI.PostGame.QuestCompleted";
        }
        else
        {
            mMode = Modes.QuestProgress;
            SoundSetName = "UI.PostGame.QuestProgress";
        }

        // A goal of 0 means the quest has no counter to animate; only the completion animation can
        // run.
        bool useProgress = protoQuest.Goal > 0;

        int questIndex = -1;
        int add = 0;
        // The position in CachedQuests is reused to index CachedQuestProgress, so the two lists
        // must stay aligned.
        foreach (FQuest quest in FApp.HUD.PageRewards.CachedQuests)
        {
            if (quest.Name == questName)
            {
                questIndex = add;
                break;
            }

            add++;
        }

        if (questIndex > -1)
        {
            FQuest quest = FApp.HUD.PageRewards.CachedQuests[questIndex];
            int oldProgress = FApp.HUD.PageRewards.CachedQuestProgress[questIndex];
            // A completed quest shows the full goal. Otherwise the current progress is read from
            // the player's stats.
            int newProgress = complete ? quest.Goal : quest.GetCurrentProgress(FApp.PlayerMeta, FApp.MetaManager.GetStatsManager().PlayerStatsReadable);
            mQuestItem = new FQuestItem();
            mQuestItem.SetParent(this);
            mQuestItem.Layout(mSize, true);
            mQuestItem.SetQuest(quest, true);

            if (useProgress)
            {
                mQuestItem.InitAnimateProgress(oldProgress, newProgress, quest.Goal);
            }

            // At spawn, progress animates from the cached old value to the new one, and completion
            // also plays with the reward count.
            SpawnAction += () =>
            {
                if (useProgress)
                {
                    mQuestItem.AnimateProgress();
                }

                if (complete)
                {
                    mQuestItem.AnimateComplete(count, useProgress);
                }
            };

            if (complete)
            {
                // Asks the host for half a second more for the completion animation.
                ExtraTimeNeeded = 0.5f;
            }
        }
    }

    /// <summary>
    /// A feature name containing Campaign or Challenge is looked up first as a campaign group and
    /// then as a challenge group, to show its poster and name. Any other feature, or a failed
    /// lookup, falls back to a generic title with the feature's description.
    /// </summary>
    protected void SetupFeatureUnlock(string featureName)
    {
        mMode = Modes.FeatureUnlock;

        bool customSetup = false;

        // If these are campaign then show a poster. 
        if (featureName.Contains("Campaign") || featureName.Contains("Challenge"))
        {
            FMetaProtoLevelGroup campaign;
            campaign = FMeta.LevelDefManager.GetCampaignGroup(featureName);
            if (campaign == null)
            {
                campaign = FMeta.LevelDefManager.GetChallengeGroup(featureName);
            }

            if (campaign != null)
            {
                AddBodyIcon(campaign.PosterName, false);
                // The height is fixed at the default 420, and the width is scaled by PosterSize.x
                // over PosterSize.z. For example, x 500 and z 700 give 500 * 420 / 700 = 300 wide.
                UnityEngine.Vector2 posterSizeScaled = new UnityEngine.Vector2((campaign.PosterSize.x *
                        FRewardRevealNode.cDefaultRewardNodeSize.y / campaign.PosterSize.z),
                        FRewardRevealNode.cDefaultRewardNodeSize.y);
                mBodyIcon.DockInside(this, InnerDock.Center, posterSizeScaled, 0.0f, 0.0f);

                customSetup = true;

                // Add title
                mTitle = new FLabel(Name + ".Title", "DefaultStyleStroke", FLocUtil.VisibleName(campaign), 36.0f, true, true);
                mTitle.Color = FColorNames.Get("UIBody");
                mTitle.Wrap = true;
                mTitle.SetParent(this);
                // We increase the height of this since we are wrapping.
                mTitleSize = new UnityEngine.Vector2(mSize.x * 0.72f, 128.0f *
                        FRewardRevealNode.cDefaultRewardNodeSize.y / campaign.PosterSize.z);
                // The top offset is -40 * 420 / 700 = -24.
                mTitle.DockInside(this, InnerDock.Top, mTitleSize, 0.0f, -40.0f *
                        FRewardRevealNode.cDefaultRewardNodeSize.y / 700.0f);
            }

            
        }

        if (!customSetup)
        {
            AddTitle(FLoc.GetString("RewardReveal.FeatureUnlock.Title"), true);
            AddBodyDetails(FLoc.GetString("PlayerFeature." + featureName));
        }

        SoundSetName = "UI.PostGame.FeatureReveal";
    }

    /// <summary>
    /// Makes the icon visible and queues the delayed counter start for spawn time. Calling it again
    /// replaces the requested extra time.
    /// </summary>
    protected void AnimateResourceReveal(float extraTime)
    {
        if (mBodyIcon != null)
        {
            mBodyIcon.Visible = true;
        }

        SpawnAction += () =>
        {
            StartCoroutine(DoAnimateResourceReveal());
        };

        ExtraTimeNeeded = extraTime;
    }

    /// <summary>
    /// Coroutine started by the spawn closure. It waits 0.2 s so the tile appears before counting
    /// begins.
    /// </summary>
    protected IEnumerator DoAnimateResourceReveal()
    {
        yield return new WaitForSeconds(0.2f);

        StartResourceEffects();
    }

    /// <summary>
    /// Replaces any running effect. The new one is centred on the body icon in a tile-wide square,
    /// or fills the whole tile when there is no icon.
    /// </summary>
    public void StartFX(string prefabName)
    {
        if (mFX != null)
        {
            FNode.Cleanup(mFX);
            mFX = null;
        }

        mFX = new FGameObjectNode(prefabName);
        mFX.SetParent(this);
        if (mBodyIcon != null)
        {
            mFX.DockInside(mBodyIcon, InnerDock.Center, new UnityEngine.Vector2(mSize.x, mSize.x), 0.0f, 0.0f);
        }
        else
        {
            mFX.ExpandToFill(this);
        }
    }

    /// <summary>
    /// Returns without effects when player data is missing or the resource name is not one of the
    /// five handled. It reads the end total from the player, and for XP and ranked points it seeds
    /// the HUD start value. It then sizes the projectile budget and starts the RewardQuantity
    /// countdown.
    /// </summary>
    protected void StartResourceEffects()
    {
        if (FApp.PlayerMeta == null)
        {
            return;
        }

        if (mResourceName == "Gold")
        {
            mEndQuantity = FApp.PlayerMeta.Gold;
        }
        else if (mResourceName == "Gems")
        {
            mEndQuantity = FApp.PlayerMeta.Gems;
        }
        else if (mResourceName == "XP")
        {
            FApp.SoundManager.PlaySoundSet("UI.PostGame.Exp");

            mEndQuantity = FApp.PlayerMeta.GetFullPlayerXp();
            // The start value is the end value minus the reward, so full XP of 5000 with 300
            // gained sets StartXP to 4700.
            int startXp = mEndQuantity - mResourceQuantity;
            CurrentResourceNode.StartXP = startXp;

        }
        else if (mResourceName == "RankedPoints")
        {
            FApp.SoundManager.PlaySoundSet("UI.PostGame.Rank");

            mEndQuantity = FApp.PlayerMeta.RankedScore;
            int startRankedPoints = mEndQuantity - mResourceQuantity;
            CurrentResourceNode.StartRankedPoints = startRankedPoints;
        }
        else if (mResourceName == "Ink")
        {
            mEndQuantity = FApp.PlayerMeta.Ink;
        }
        else
        {
            return;
        }

        RewardQuantity = mResourceQuantity;

        // Setup the projectile spawning.
        mLastProjectileSpawn = 0.0f;
        // Up to 10 units spawn one projectile each. Larger amounts spawn 10 plus 1 per 100, so 250
        // gives floor(12.5) = 12.
        mNumberProjectilesToSpawn = mResourceQuantity;
        if (mNumberProjectilesToSpawn > 10)
        {
            mNumberProjectilesToSpawn = Mathf.FloorToInt(10 + mResourceQuantity * 0.01f);
        }

        // Opens the 1.5 s spawn window checked in HandleUpdate.
        mProjectileStartTime = Time.time;

        FEntityActionSequence sequence = new FEntityActionSequence();
        // Counts RewardQuantity from the reward amount to 0 over 0.5 s. SpawnProjectile shows the
        // end total minus it, so gold ending at 1500 after +200 climbs from 1300 to 1500.
        sequence.AddAction(new FEntityActionTweenPropertyToInt(0.5f, "RewardQuantity", mResourceQuantity, 0));
        AddAction(sequence);
    }

    /// <summary>
    /// Returns without a mode when player data is missing or the champion rank node fails its
    /// setup. Otherwise it queues the counter effect for the whole animation length.
    /// </summary>
    private void SetUpChampionRankNode(int championRankDelta, int mmr, int mmrDelta)
    {
        if (FApp.PlayerMeta == null)
        {
            return;
        }

        AddChampionRankNode(championRankDelta, mmr, mmrDelta);

        if (mRankedScoreNode == null)
        {
            return;
        }

        mMode = Modes.ChampionRank;
        // Any nonzero change, including a negative one, is counted on the HUD rank counter.
        if (championRankDelta != 0)
        {
            mResourceName = "RankedPoints";
            mResourceQuantity = championRankDelta;
        }

        AnimateResourceReveal(mRankedScoreNode.AnimationDuration);
    }

    /// <summary>
    /// Returns without a mode when player data is missing or the node fails its setup. A nonzero
    /// total gets a title, and the season rollover variant is twice as tall. Only a positive total
    /// counts on the HUD, so 20 base plus 5 bonus counts 25.
    /// </summary>
    protected void SetupRankedScore(int delta, int streakDelta, int bonus)
    {
        if (FApp.PlayerMeta == null)
        {
            return;
        }

        AddRankedScoreNode(delta, bonus);

        if (mRankedScoreNode == null)
        {
            return;
        }

        mMode = Modes.RankedScore;

        if (delta + bonus != 0)
        {
            if (FApp.HUD.PageRewards.IsSeasonReward)
            {
                AddTitle(FLoc.Format("RankedScore.RolloverRankDelta", delta + bonus), false);
                mTitle.DockInside(this, InnerDock.Bottom, mTitleSize.x, mTitleSize.y * 2.0f, 0.0f, 0.0f);
            }
            else
            {
                AddTitle(FLoc.Format("RankedScore.RankDelta", delta + bonus), false);
                mTitle.DockInside(this, InnerDock.Bottom, mTitleSize, 0.0f, 0.0f);
            }
        }

        if (delta + bonus > 0)
        {
            mResourceName = "RankedPoints";
            mResourceQuantity = delta + bonus;
        }

        AnimateResourceReveal(mRankedScoreNode.AnimationDuration);
    }

    /// <summary>
    /// Win-streak layout. The title is redocked at 128 high, twice the default, with the delta in
    /// the lower text.
    /// </summary>
    protected void SetupRankedBonus(int delta)
    {
        mMode = Modes.RankedBonus;
        AddTitle(FLoc.GetString("RankedScore.WinStreak"), true);
        mTitleSize.y = 128.0f;
        mTitle.DockInside(this, InnerDock.Top, mTitleSize, 0.0f, -mMargin.y);
        AddLowerDetails(FLoc.Format("RankedScore.RankDelta", delta), true, FNode.Sides.CenterX);
    }

    
    /// <summary>
    /// Builds the ranked sub-node at the default 300 by 420 size. If its Setup returns false the
    /// node is dropped; otherwise its animation is queued to start with the tile's spawn.
    /// </summary>
    protected void AddRankedScoreNode(int delta, int bonus)
    {
        if (FApp.PlayerMeta == null)
        {
            return;
        }

        mRankedScoreNode = new FRewardRankedUpNode(Name + ".RankedScoreNode");
        if (!mRankedScoreNode.Setup(new UnityEngine.Vector2(300.0f, 420.0f), delta, bonus))
        {
            mRankedScoreNode = null;
            return;
        }

        mRankedScoreNode.SetParent(this);
        mRankedScoreNode.DockInside(this, InnerDock.Center, mRankedScoreNode.Size, 0.0f, 0.0f);
        mRankedScoreNode.ResizeConstraintsInGraph();
        mRankedScoreNode.Position1 = UnityEngine.Vector2.zero;
        mRankedScoreNode.Position2 = UnityEngine.Vector2.zero;
        SpawnAction += () =>
        {
            mRankedScoreNode.StartAnimation();
        };
    }

    /// <summary>
    /// The champion node is stored in the ranked-up node field and cast back to reach its own Setup
    /// signature. Unlike AddRankedScoreNode, no spawn closure is queued here.
    /// </summary>
    protected void AddChampionRankNode(int championRankDelta, int mmr, int mmrDelta)
    {
        if (FApp.PlayerMeta == null)
        {
            return;
        }

        mRankedScoreNode = new FRewardChampionRankNode(Name + ".ChampionRankNode");
        if (!(mRankedScoreNode as FRewardChampionRankNode).Setup(new UnityEngine.Vector2(300.0f, 420.0f), championRankDelta, mmr, mmrDelta))
        {
            mRankedScoreNode = null;
            return;
        }

        mRankedScoreNode.SetParent(this);
        mRankedScoreNode.DockInside(this, InnerDock.Center, mRankedScoreNode.Size, 0.0f, 0.0f);
        mRankedScoreNode.ResizeConstraintsInGraph();
        mRankedScoreNode.Position1 = UnityEngine.Vector2.zero;
        mRankedScoreNode.Position2 = UnityEngine.Vector2.zero;
    }

    /// <summary>
    /// An unknown egg leaves the tile blank. A 200 by 250 dark placeholder sits at the centre,
    /// titled with the egg's name, with its hatch time as lower text.
    /// </summary>
    protected void SetupEgg(int eggDBID)
    {
        FProtoEgg protoEgg = FMeta.CraftingManager.GetProtoEggByDBID(eggDBID);
        if (protoEgg == null)
        {
            return;
        }

        mMode = Modes.Egg;

        AddTitle(FLoc.GetString("Crafting.VisibleName." + protoEgg.Name), true);

        AddBodyIcon("BlackSquare.png");
        mBodyIcon.DockInside(this, InnerDock.Center, new UnityEngine.Vector2(200.0f, 250.0f), 0.0f, 0.0f);

        string hatchTimeString = FGameUtil.LocalizedTimeIntervalToShortString(protoEgg.HatchTimeInSeconds, 3, false, 1, 1, 1, 2, 1);
        AddLowerDetails(FLoc.Format("CraftingStation.Egg.HatchesInFormat", hatchTimeString), true, FNode.Sides.CenterX);
    }

    /// <summary>
    /// Returns blank when player data, the deck or its faction is missing. A large title is shown
    /// over the faction art, with a starter-deck caption below, and then the card cascade is
    /// queued.
    /// </summary>
    protected void SetupDeck(string deckName)
    {
        if (FApp.PlayerMeta == null)
        {
            return;
        }

        FSimDeck deck = FApp.PlayerMeta.SimDecks.GetDeck(deckName);
        if (deck == null)
        {
            return;
        }

        FSimFaction faction = FSimFactionManager.GetFactionByDBID(deck.FactionID);
        if (faction == null)
        {
            return;
        }

        string localDeckName = deckName;
        if (!string.IsNullOrEmpty(deckName))
        {
            // The deck name itself is looked up as a localisation key. An empty result keeps the
            // raw name.
            string locDeckName = FLoc.GetString(deckName, true);
            if (!string.IsNullOrEmpty(locDeckName))
            {
                localDeckName = locDeckName;
            }
        }

        mMode = Modes.Deck;

        // The faction's visible name is kept for the Council check at the end of the deck
        // animation.
        mDeckTitleText = FLocUtil.VisibleName(faction);

        mTitle = new FLabel(Name + ".Title", "DefaultStyleStroke", FLoc.Format("RewardReveal.Deck.Format", localDeckName), 176.0f, true, true);
        // The title spans 80% of the screen width, wider than the tile, for the 176-point text.
        mTitleSize = new UnityEngine.Vector2(Futile.Screen.Width * 0.8f, 200.0f);
        mTitle.Color = FColorNames.Get("UITitle");
        mTitle.SetParent(this);
        mTitle.DockInside(this, InnerDock.Center, mTitleSize, 0.0f, 0.0f);

        if (!string.IsNullOrEmpty(faction.DeckArt))
        {
            AddBodyIcon(faction.DeckArt, false);
        }
        else
        {
            AddBodyIcon("BlackSquare.png", false);
        }

        // The art is a square as tall as the tile, so it is wider than the tile itself.
        mBodyIcon.DockInside(this, InnerDock.Center, new UnityEngine.Vector2(mSize.y, mSize.y), 0.0f, 0.0f);

        AddLowerDetails(FLoc.Format("RewardReveal.StarterDeck", FLocUtil.VisibleName(faction)), false, FNode.Sides.CenterX);
        mLowerDetails.Color = FColorNames.Get("UIBody");
        mLowerDetails.DockOutside(this, OuterDock.Bottom, new UnityEngine.Vector2(mSize.x, 128.0f), 0.0f, mMargin.y * 2);

        AnimateDeckReveal(deck);
    }

    /// <summary>
    /// Each distinct card name in the deck maps to its prototype. With no cards, nothing is hidden
    /// or queued and ExtraTimeNeeded stays unchanged. Otherwise the icon and caption are hidden
    /// until the cascade restores them, and 10 s is requested.
    /// </summary>
    protected void AnimateDeckReveal(FSimDeck deck)
    {
        List<FSimProtoCard> cards = deck.Cards.Distinct().Select(x => FSimProtoCardManager.GetProtoCard(x)).ToList();
        if (cards.Count == 0)
        {
            return;
        }

        if (mBodyIcon != null)
        {
            mBodyIcon.Visible = false;
        }

        if (mLowerDetails != null)
        {
            mLowerDetails.Visible = false;
        }

        SpawnAction += () =>
        {
            StartCoroutine(DoAnimateDeckReveal_good(cards));
        };

        ExtraTimeNeeded = 10.0f;
    }

    /// <summary>
    /// Deals the deck's cards one at a time, in a fan from left to right, with shrinking intervals.
    /// It then gathers them at the centre, hides them, removes the title and restores the art and
    /// caption with a punch scale. It consumes the passed list.
    /// </summary>
    protected IEnumerator DoAnimateDeckReveal_good(List<FSimProtoCard> cards)
    {
        yield return new WaitForSeconds(0.7f);

        List<FVisCard> spawnedCards = new List<FVisCard>();

        float startInterval = 0.4f;
        float endInterval = 0.05f;
        float interval = startInterval;
        int numCards = cards.Count;

        FEntityActionSequence seq = null;

        Vector2 halfScreenSize = Futile.Screen.Size / 2.0f;
        // Cards land within 60% of half the screen. On a 1920-wide screen that is 576, so cards
        // spread from -576 to +576.
        Vector2 spawnRange = halfScreenSize * 0.6f;
        float spawnRangeX = spawnRange.x * 2.0f;

        // Add the deck loop effect first.
        FGameObjectNode deckLoopFX = new FGameObjectNode("Prefabs/UI/FXCouncilDeckLoop");
        deckLoopFX.SetParent(this);
        deckLoopFX.DockInside(this, InnerDock.Center, 1.0f, 1.0f);
        deckLoopFX.Visible = false;
        ParticleSystem loopPart = deckLoopFX.GameObj.GetComponentInChildren<ParticleSystem>();

        // Each card loops this effect once.
        FGameObjectNode landFX = new FGameObjectNode("Prefabs/UI/FXPostGameRewardLandCard");
        landFX.SetParent(this);
        landFX.DockInside(this, InnerDock.Center, 1.0f, 1.0f);
        landFX.Visible = false;
        ParticleSystem part = landFX.GameObj.GetComponentInChildren<ParticleSystem>();
        // The child count after both effect nodes were added, recorded before any card exists.
        int landFXIndex = GetChildCount();

        while (cards.Count > 0)
        {
            yield return new WaitForSeconds(interval);

            FSimProtoCard card = cards[0];
            cards.RemoveAt(0);

            FVisCard visCard = new FVisCard(Name + ".Card");
            visCard.SetParent(this);
            visCard.SetDetailMode(FVisCard.DetailModes.Full);
            visCard.SetSimProtoCard(null, card);
            visCard.Layout();

            // This is the share of cards dealt so far. With 10 cards, the first card gives 0.1, so
            // x is -spawnRange.x plus 20% of the full range and rotation is -25 + 5 = -20. The
            // last card gives 1.0, at +spawnRange.x and +25 degrees.
            float percentComplete = Mathf.InverseLerp(numCards, 0, cards.Count);
            visCard.DockInside(this, InnerDock.Center, FVisCard.cSizeFullDetails, -spawnRange.x + spawnRangeX * percentComplete, FRandom.Generic.RangeFloat(-spawnRange.y, spawnRange.y));
            visCard.Rotation = -25.0f + (50.0f * percentComplete);
            Vector2 endPos = visCard.Position;
            Vector2 startPos = new Vector2(0.0f, -halfScreenSize.y - 400.0f);

            visCard.Position = endPos;
            FEntityActionSpawn action = new FEntityActionSpawn(
                new FEntityActionTweenPropertyToFloat(0.2f, "Scale", 2.0f, 1.0f, GoEaseType.QuadOut),
                new FEntityActionTweenPropertyToFloat(0.2f, "x", startPos.x, endPos.x, GoEaseType.QuadOut),
                new FEntityActionTweenPropertyToFloat(0.2f, "y", startPos.y, endPos.y, GoEaseType.QuartOut));

            if (!landFX.Visible)
            {
                landFX.Visible = true;
            }

            // Moves the land effect back to the recorded child index, places it at this card's
            // resting position and replays its particles.
            AddChildAtIndex(landFX, landFXIndex);
            landFX.Position = endPos;
            if (part != null)
            {
                part.Play();
            }

            FApp.SoundManager.PlaySoundSet("UI.PackOpen.Reveal.Base", 0.5f, 0.8f + 0.2f * percentComplete);

            visCard.AddAction(action);
            spawnedCards.Add(visCard);

            // The wait before the next card drops from 0.4 s toward 0.05 s. After the first of 10
            // cards it is 0.4 - 0.35 * 0.1 = 0.365 s.
            interval = startInterval - (startInterval - endInterval) * percentComplete;

            // The card stays hidden until ExecuteNextFrame shows it on the following frame.
            visCard.Visible = false;

            FGameUtil.ExecuteNextFrame(() =>
            {
                visCard.Visible = true;
            });
        }

        FApp.SoundManager.PlaySoundSet("UI.PostGame.DeckReveal.Finish");

        // Hold on screen for half a second
        yield return new WaitForSeconds(0.5f);

        // The title shrinks to nothing over 0.2 s; it is removed after the cards are hidden.
        mTitle.AddAction(new FEntityActionTweenPropertyToFloat(0.20f, "Scale", 0.0f));

        // Fly off screen.
        int index = 0;
        // Each card drifts to a random point within 400 of the centre over 0.3 s, then collapses
        // to the centre and unrotates over 0.2 s.
        foreach (FVisCard visCard in spawnedCards)
        {
            FEntityActionSpawn moveOff = new FEntityActionSpawn(
                new FEntityActionTweenPropertyToFloat(0.3f, "x", FRandom.Generic.RangeFloat(-400.0f, 400.0f), GoEaseType.Linear),
                new FEntityActionTweenPropertyToFloat(0.3f, "y", FRandom.Generic.RangeFloat(-400.0f, 400.0f), GoEaseType.Linear));

            FEntityActionSpawn heldOnScreen = new FEntityActionSpawn(
                new FEntityActionTweenPropertyToFloat(0.2f, "x", 0.0f, GoEaseType.QuadOut),
                new FEntityActionTweenPropertyToFloat(0.2f, "y", 0.0f, GoEaseType.QuadOut),
                new FEntityActionTweenPropertyToFloat(0.2f, "Rotation", 0.0f, GoEaseType.QuadOut));

            seq = new FEntityActionSequence(
                moveOff,
                heldOnScreen);

            visCard.AddAction(seq);

            index++;
        }

        yield return new WaitForSeconds(0.5f);

        // Only a faction whose visible name contains "Council" gets the looping effect, placed
        // under the other children.
        if (mDeckTitleText.Contains("Council") && !deckLoopFX.Visible)
        {
            deckLoopFX.Visible = true;
            deckLoopFX.MoveToBottom();
            
            if(loopPart != null)
            {
                loopPart.Play();
            }
        }

        foreach (FVisCard visCard in spawnedCards)
        {
            visCard.Visible = false;
        }

        FNode.Cleanup(mTitle);

        if (mBodyIcon != null)
        {
            mBodyIcon.Visible = true;
        }

        if (mLowerDetails != null)
        {
            mLowerDetails.Visible = true;
        }

        // The restored tile gets a punch scale once the cascade ends.
        FApp.HUD.CreateAndAddPunchScaleAction(this, 0.2f, 0.4f);
    }

    /// <summary>
    /// Same cascade with slower gathering: 1.3 s drift, 1.2 s collapse to 180 degrees, and a 3.5 s
    /// hold. It has no Council loop effect and a card rotation that starts near -250.
    /// AnimateDeckReveal starts the other variant.
    /// </summary>
    protected IEnumerator DoAnimateDeckReveal_Debug(List<FSimProtoCard> cards)
    {
        yield return new WaitForSeconds(0.7f);

        List<FVisCard> spawnedCards = new List<FVisCard>();

        float startInterval = 0.4f;
        float endInterval = 0.05f;
        float interval = startInterval;
        int numCards = cards.Count;

        FEntityActionSequence seq = null;

        Vector2 halfScreenSize = Futile.Screen.Size / 2.0f;
        Vector2 spawnRange = halfScreenSize * 0.6f;
        float spawnRangeX = spawnRange.x * 2.0f;

        // Each card loops this effect once.
        FGameObjectNode landFX = new FGameObjectNode("Prefabs/UI/FXPostGameRewardLandCard");
        landFX.SetParent(this);
        landFX.DockInside(this, InnerDock.Center, 1.0f, 1.0f);
        landFX.Visible = false;
        ParticleSystem part = landFX.GameObj.GetComponentInChildren<ParticleSystem>();
        int landFXIndex = GetChildCount();

        while (cards.Count > 0)
        {
            yield return new WaitForSeconds(interval);

            FSimProtoCard card = cards[0];
            cards.RemoveAt(0);

            FVisCard visCard = new FVisCard(Name + ".Card");
            visCard.SetParent(this);
            visCard.SetDetailMode(FVisCard.DetailModes.Full);
            visCard.SetSimProtoCard(null, card);
            visCard.Layout();

            float percentComplete = Mathf.InverseLerp(numCards, 0, cards.Count);
            visCard.DockInside(this, InnerDock.Center, FVisCard.cSizeFullDetails, -spawnRange.x + spawnRangeX * percentComplete, FRandom.Generic.RangeFloat(-spawnRange.y, spawnRange.y));
            visCard.Rotation = -250.0f + (50.0f * percentComplete);
            Vector2 endPos = visCard.Position;
            Vector2 startPos = new Vector2(0.0f, -halfScreenSize.y - 400.0f);

            visCard.Position = endPos;
            FEntityActionSpawn action = new FEntityActionSpawn(
                new FEntityActionTweenPropertyToFloat(0.2f, "Scale", 2.0f, 1.0f, GoEaseType.QuadOut),
                new FEntityActionTweenPropertyToFloat(0.2f, "x", startPos.x, endPos.x, GoEaseType.QuadOut),
                new FEntityActionTweenPropertyToFloat(0.2f, "y", startPos.y, endPos.y, GoEaseType.QuartOut),
                new FEntityActionTweenPropertyToFloat(0.2f, "Rotation", 0.0f, GoEaseType.QuadOut));

            if (!landFX.Visible)
            {
                landFX.Visible = true;
            }

            AddChildAtIndex(landFX, landFXIndex);
            landFX.Position = endPos;
            if (part != null)
            {
                part.Play();
            }

            FApp.SoundManager.PlaySoundSet("UI.PackOpen.Reveal.Base", 0.5f, 0.8f + 0.2f * percentComplete);

            visCard.AddAction(action);
            spawnedCards.Add(visCard);

            interval = startInterval - (startInterval - endInterval) * percentComplete;

            visCard.Visible = false;

            FGameUtil.ExecuteNextFrame(() =>
            {
                visCard.Visible = true;
            });
        }

        FApp.SoundManager.PlaySoundSet("UI.PostGame.DeckReveal.Finish");

        // Hold on screen for half a second
        yield return new WaitForSeconds(0.5f);

        mTitle.AddAction(new FEntityActionTweenPropertyToFloat(0.20f, "Scale", 0.0f));

        // Fly off screen.
        int index = 0;
        foreach (FVisCard visCard in spawnedCards)
        {
            FEntityActionSpawn moveOff = new FEntityActionSpawn(
                new FEntityActionTweenPropertyToFloat(1.3f, "x", FRandom.Generic.RangeFloat(-400.0f, 400.0f), GoEaseType.Linear),
                new FEntityActionTweenPropertyToFloat(1.3f, "y", FRandom.Generic.RangeFloat(-400.0f, 400.0f), GoEaseType.Linear));

            FEntityActionSpawn heldOnScreen = new FEntityActionSpawn(
                new FEntityActionTweenPropertyToFloat(1.2f, "x", 0.0f, GoEaseType.QuadOut),
                new FEntityActionTweenPropertyToFloat(1.2f, "y", 0.0f, GoEaseType.QuadOut),
                new FEntityActionTweenPropertyToFloat(1.2f, "Rotation", 180.0f, GoEaseType.QuadOut));

            seq = new FEntityActionSequence(
                moveOff,
                heldOnScreen);

            visCard.AddAction(seq);

            index++;
        }

        yield return new WaitForSeconds(3.5f);

        foreach (FVisCard visCard in spawnedCards)
        {
            visCard.Visible = false;
        }

        FNode.Cleanup(mTitle);

        if (mBodyIcon != null)
        {
            mBodyIcon.Visible = true;
        }

        if (mLowerDetails != null)
        {
            mLowerDetails.Visible = true;
        }

        FApp.HUD.CreateAndAddPunchScaleAction(this, 0.2f, 0.4f);
    }

    /// <summary>
    /// Returns blank when player data or the pack is missing. The store image with a title under it
    /// is used when present, and a title alone otherwise. The singular text is used only for a
    /// quantity of exactly 1.
    /// </summary>
    protected void SetupPack(string packName, int quantity)
    {
        if (FApp.PlayerMeta == null)
        {
            return;
        }

        FMetaProtoPack protoPack = FMetaProtoPackManager.GetProtoPack(packName);
        if (protoPack == null)
        {
            return;
        }

        mMode = Modes.Pack;

        string text;

        if (quantity == 1)
        {
            text = FLoc.Format("RewardReveal.Pack.Singular", FLoc.GetString(protoPack.StoreName), quantity);
        }
        else
        {
            text = FLoc.Format("RewardReveal.Pack.Plural", FLoc.GetString(protoPack.StoreName), quantity);
        }

        if (!String.IsNullOrEmpty(protoPack.StoreImage))
        {
            AddBodyIconOnTop(protoPack.StoreImage);
            AddTitleUnderBodyIcon(text, true, 0.0f);
        }
        else
        {
            AddTitle(text, true);
        }

        // When the open-pack button is on stage it is always the target, even if FlyoffDestNode is
        // set. Otherwise the target is FlyoffDestNode or the multiplayer spindle entry.
        mFlyoffAction = () =>
        {
            UnityEngine.Vector2 destination = UnityEngine.Vector2.zero;

            FNode destNode = null;
            if (FApp.HUD.PageMultiplayer.OpenPackButton.OnStage)
            {
                destNode = FApp.HUD.PageMultiplayer.OpenPackButton;
                {
                    FNode destinationParentNode = destNode.HasParent ? destNode.Parent : destNode;
                    FNode sourceParentNode = HasParent ? Parent : this;

                    destination = sourceParentNode.ScreenToLocal(destinationParentNode.LocalToScreen(destNode.Position));
                }
            }
            else
            {
                // Should be from the Quick Battle entry.
                destNode = FlyoffDestNode == null ? FApp.HUD.PageBlade.GetSpindleEntry(FPageBlade.Modes.Multiplayer) : FlyoffDestNode;
                if (destNode != null)
                {
                    FNode destinationParentNode = destNode.HasParent ? destNode.Parent : destNode;
                    FNode sourceParentNode = HasParent ? Parent : this;

                    destination = sourceParentNode.ScreenToLocal(destinationParentNode.LocalToScreen(destNode.Position));
                }
            }

            // The same pulse as the card flyoff, and the multiplayer page's open-pack button is
            // also refreshed after the pulse starts.
            if (destNode != null)
            {
                FEntityActionSequence actionSequence = new FEntityActionSequence(new FEntityAction[] { new FEntityActionDelay(0.4f), new FEntityActionCallMethod(() =>
                    {
                        FGameObjectNode poofFX = new FGameObjectNode("Prefabs/UI/FXPostGameRewardPoofPack");
                        poofFX.SetParent(destNode);
                        poofFX.DockInside(destNode, InnerDock.Center, destNode.Extents.size, 0.0f, 0.0f);
                        poofFX.AddAction(new FEntityActionSequence(new FEntityAction[] { 
                        new FEntityActionDelay(1.0f),
                        new FEntityActionCallMethod(() =>
                        {
                            poofFX.Unparent();
                            poofFX = null;
                        })
                        }));
                    }), new FEntityActionCallMethod(() =>
                        {
                        FSpindleEntry spindleEntry = destNode as FSpindleEntry;
                        if (spindleEntry != null)
                        {
                            spindleEntry.SetNewCount(FApp.HUD.PageMultiplayer.GetNewStuffCount());
                        }

                        FApp.HUD.PageMultiplayer.RefreshOpenPackButton();
                        }), new FEntityActionTweenPropertyToFloat(0.20f,
                        "Scale", 1.0f, 1.2f, GoEaseType.Linear), new FEntityActionTweenPropertyToFloat(0.20f,
                        "Scale", 1.2f, 1.0f, GoEaseType.Linear) });
                destNode.AddAction(actionSequence);
            }

            FEntityAction tweenAction = new FEntityActionSpawn(new FEntityAction[] { 
                new FEntityActionTweenPropertyToFloat(0.4f, "x", destination.x, GoEaseType.QuadIn),
                new FEntityActionTweenPropertyToFloat(0.25f, "y", destination.y, GoEaseType.QuadIn), 
                new FEntityActionTweenPropertyToFloat(0.4f, "Scale", 0.01f), 
                new FEntityActionTweenPropertyToFloat(0.6f, "Alpha", 0.01f),
                new FEntityActionCallMethod(()=> {FApp.SoundManager.PlaySoundSet("UI.Flyoff");})
            });
            this.AddAction(tweenAction);
        };

        SoloRewardTransitionStyle = FUIPage.TransitionStyles.Left;
    }

    /// <summary>
    /// Runs every queued spawn closure once and then clears them, so later subscriptions wait for
    /// the next call.
    /// </summary>
    public void DoSpawnAction()
    {
        if (mSpawnAction != null)
        {
            mSpawnAction();
            mSpawnAction = null;
        }
    }

    /// <summary>
    /// Runs the flyoff once and clears it. Kinds that never set it do nothing.
    /// </summary>
    public void DoFlyoffAction()
    {
        if (mFlyoffAction != null)
        {
            mFlyoffAction();
            mFlyoffAction = null;
        }
    }

    public void RemoveFX()
    {
        if (mFX != null)
        {
            FNode.Cleanup(mFX);
            mFX = null;
        }
    }

    /// <summary>
    /// Removing before adding keeps HandleUpdate registered only once if the node is staged again.
    /// </summary>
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

    /// <summary>
    /// Runs each frame while the node is on stage. It refreshes the progress label, drives the
    /// quest animation, and spawns at most one resource projectile per frame inside the timed
    /// window.
    /// </summary>
    protected override void HandleUpdate()
    {
        base.HandleUpdate();

        if (mProgressBarTweening)
        {
            SetLowerProgressText(Mathf.CeilToInt(CurrLowerProgress), MaxLowerProgress);
        }

        if (mProtoQuest != null && mQuestItem != null)
        {
            mQuestItem.UpdateAnimation();
        }

        if (mResourceName != string.Empty)
        {
            if (mMode == FRewardRevealNode.Modes.Resource
                || mMode == FRewardRevealNode.Modes.RankedScore
                || mMode == FRewardRevealNode.Modes.ChampionRank)
            {
                // Check if we want to spawn projectiles.
                if (Time.time - mProjectileStartTime < cProjectileTime &&
                    Time.time - mLastProjectileSpawn > cMinProjectileInterval)
                {
                    // Each call also updates the HUD counter, so the counter keeps rising every
                    // 0.03 s during the 1.5 s window even after the sprite budget is spent.
                    SpawnProjectile(mResourceName);
                }
            }
        }
    }

    /// <summary>
    /// First sets the HUD counter to the end total minus the remaining RewardQuantity and picks the
    /// icon and target label. It then returns if spawning is stopped or the budget is spent.
    /// Otherwise it launches one icon sprite on the top page.
    /// </summary>
    protected void SpawnProjectile(string resourceName)
    {
        string icon = String.Empty;
        UnityEngine.Vector2 destination = UnityEngine.Vector2.zero;
        if (resourceName == "Gold")
        {
            icon = "IconGold.64.png";
            {
                FLabel label = CurrentResourceNode.GoldLabel;
                destination = label.Parent.LocalToGlobal(label.Position);
            }
            CurrentResourceNode.SetDisplayGold(mEndQuantity - RewardQuantity);
        }
        else if (resourceName == "Gems")
        {
            icon = "IconGems.64.png";
            {
                FLabel label = CurrentResourceNode.GemsLabel;
                destination = label.Parent.LocalToGlobal(label.Position);
            }
            CurrentResourceNode.SetDisplayGems(mEndQuantity - RewardQuantity);
        }
        else if (resourceName == "XP")
        {
            icon = "IconStar.32.png";
            {
                FUIButton button = CurrentResourceNode.XPLabel;
                destination = button.Parent.LocalToGlobal(button.Position);
            }
            CurrentResourceNode.SetDisplayXP(mEndQuantity - RewardQuantity);
        }
        else if (resourceName == "RankedPoints")
        {
            icon = "RankIcon.png";

            { 
                FUIButton label = CurrentResourceNode.RankLabel;
                destination = label.Parent.LocalToGlobal(label.Position);
            }
            CurrentResourceNode.SetDisplayRankedPoints(mEndQuantity - RewardQuantity);
        }
        else if (resourceName == "Ink")
        {
            icon = "SealRarity4.png";
            {
                FLabel label = CurrentResourceNode.InksLabel;
                destination = label.Parent.LocalToGlobal(label.Position);
            }
            CurrentResourceNode.SetDisplayInks(mEndQuantity - RewardQuantity);
        }
        
        if (!mDoProjectileSpawn)
        {
            return;
        }

        if (mNumberProjectilesSpawned >= mNumberProjectilesToSpawn)
        {
            return;
        }

        FSprite sprite = new FSprite(icon);
        {
            FNode parent = FApp.HUD.TopPage;
            sprite.SetParent(parent);
            // The sprite starts at this tile's global position, 64 pixels square, on the top page
            // so it can travel over the HUD.
            sprite.DockInside(parent, InnerDock.Center, 64.0f, 64.0f, base.Parent.LocalToGlobal(base.Position));
        }

        // A random scale jitter of up to 0.2 either way varies the sprites.
        sprite.Scale += FRandom.Generic.RangeFloat(-0.2f, 0.2f);
        float funTime = 0.75f;

        FEntityActionSequence tweenSequence = new FEntityActionSequence();
        // Spends 40% of the 0.75 s scattering within half the tile's size and the remaining 60%
        // flying to the HUD label.
        tweenSequence.AddAction(new FEntityActionSpawn(
            new FEntityActionTweenPropertyToFloat(funTime * 0.4f, "y", sprite.y + FRandom.Generic.RangeFloat(-mSize.y / 2.0f, mSize.y / 2.0f), GoEaseType.BackInOut),
            new FEntityActionTweenPropertyToFloat(funTime * 0.4f, "x", sprite.x + FRandom.Generic.RangeFloat(-mSize.x / 2.0f, mSize.x / 2.0f), GoEaseType.Linear)));
        tweenSequence.AddAction(new FEntityActionSpawn(
            new FEntityActionTweenPropertyToFloat(funTime * 0.6f, "y", destination.y, GoEaseType.CubicOut),
            new FEntityActionTweenPropertyToFloat(funTime * 0.6f, "x", destination.x, GoEaseType.Linear)));
        // Removal is deferred to the next frame from inside the sprite's own action sequence.
        tweenSequence.AddAction(new FEntityActionCallMethod(() =>
        {
            FGameUtil.ExecuteNextFrame(() =>
            {
                FNode.Cleanup(sprite);
            });
        }));

        sprite.AddAction(tweenSequence);

        mProjectiles.Add(sprite);

        mLastProjectileSpawn = Time.time;
        mNumberProjectilesSpawned++;
    }

    /// <summary>
    /// Jumps the tile's actions and every projectile's tweens to their end and stops new
    /// projectiles. The HUD counter still updates on any further SpawnProjectile calls.
    /// </summary>
    public void Finish()
    {
        FinishAllActions();
        mDoProjectileSpawn = false;
        foreach (FNode projectile in mProjectiles)
        {
            projectile.FinishAllActions();
        }
    }
}
