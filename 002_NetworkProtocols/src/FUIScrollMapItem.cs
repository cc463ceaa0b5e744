/*
 * Level marker on a campaign scroll map. It draws a base circle, a state icon carrying the
 * level-number label, a badge for new levels, and an optional reward made of an icon, a check
 * mark, a frame and its own collider. SetState stores its inputs, refreshes the reward visuals
 * with SyncRewardState and then swaps sprites, label placement, colours and hover motion in
 * SyncIcon. The reward pieces are parented to the node passed to the constructor, not to the item,
 * yet they dock relative to the item. A tap on the item goes to the recipient, and a tap on the
 * reward opens a card reward page or a text dialog. Both taps then raise the static
 * generic-release event.
 */
using System;
using System.Collections.Generic;
using TangoMeta;
using UnityEngine;

public class FUIScrollMapItem : FNode
{
    /// <summary>
    /// None is mState's value until SetState runs. SetState itself only ever assigns Locked, Beaten
    /// or Unlocked, so before that call all three Is properties are false.
    /// </summary>
    public enum States {
        None = 0,
        Locked,
        Unlocked,
        Beaten,
    }

    /// <summary>
    /// Send the entity this node represents in the release call.
    /// </summary>
    protected static event Action<FUIScrollMapItem> sHandleGenericRelease;

    /// <summary>
    /// Removing first keeps a handler from being registered twice. The event is static, so one
    /// handler hears releases from every item.
    /// </summary>
    public static void AddHandleGenericRelease(Action<FUIScrollMapItem> d) {
        sHandleGenericRelease -= d;
        sHandleGenericRelease += d;
    }

    public static void RemoveHandleGenericRelease(Action<FUIScrollMapItem> d) {
        sHandleGenericRelease -= d;
    }

    /// <summary>
    /// The item is a fixed 144x144 square. SyncRewardState runs here with the constructor's reward
    /// type, so a reward icon can exist before any SetState call while the state is still None.
    /// </summary>
    public FUIScrollMapItem(FNode parentNode, IPageGameModeLevelRecipient recipient, int index, string rewardIconName, Vector2 rewardNodeOffset, string rewardLootTableName, LevelSetRewardTypes rewardType) {
        Name = "FUIScrollMapItem." + index;

        mRecipient = recipient;
        mRewardNodeOffset = rewardNodeOffset;
        mRewardLootTableName = rewardLootTableName;
        mIndex = index;
        mParentNode = parentNode;
        mRewardType = rewardType;

        mSize = new Vector2(144, 144);

        mCollider = new FUICollider("FPageGameModeLevel2." + index + ".Collider", false);
        mCollider.SetParent(this);
        mCollider.AddSignalRelease(HandleRelease);
        mCollider.ExpandToFill(this);

        // Width is kept and height is scaled by 64/144, giving 144x64 for the base docked at the
        // bottom.
        Vector2 baseIconSize = new Vector2(mSize.x, mSize.x*64/144);

        mBaseIcon = new FSprite("FPageGameModeLevel2." + index + ".BaseIcon", "CampaignLevelBase.png");
        mBaseIcon.SetParent(this);
        mBaseIcon.DockInside(this, InnerDock.BottomLeft, baseIconSize);

        mIcon = new FSprite("FPageGameModeLevel2." + index + ".Icon", "CampaignLevelLock.png");
        mIcon.SetParent(this);
        mIcon.DockInside(this, InnerDock.Left, mSize);

        mLabel = new FLabel("FPageGameModeLevel2." + index + ".Label", "DefaultStyleStroke",
                index.ToString(), 48, true, true, false);
        mLabel.SetParent(mIcon);
        mLabel.DockInside(mIcon, InnerDock.Left, mSize);

        mNewSprite = new FSprite(Name + ".NewSprite", "NewThing.64.png");
        mNewSprite.SetParent(mIcon);
        mNewSprite.DockInside(mIcon, InnerDock.TopRight, new Vector2(48, 48));

        SyncRewardState(rewardIconName);
        MarkDirtyRecursive();
    }

    public FUIScrollMap Map { get; set; }

    public int Index {
        get { return mIndex; }
    }

    public Vector2 Size {
        get { return mSize; }
    }

    public string LevelName {
        get { return mLevelName; }
    }

    /// <summary>
    /// If this item is locked.
    /// </summary>
    public bool IsLocked {
        get { return mState == States.Locked; }
    }

    /// <summary>
    /// If this item is unlocked, but not beaten.
    /// </summary>
    public bool IsUnlocked {
        get { return mState == States.Unlocked; }
    }

    /// <summary>
    /// If this item is beaten (unlocked).
    /// </summary>
    public bool IsBeaten {
        get { return mState == States.Beaten; }
    }

    /// <summary>
    /// This should only be called immediately (i.e. unoptimally) after FUIScrollMap::ClearScrollChildren
    /// and other similar lifetime functions.
    /// </summary>
    public void SetParentContainerCollider(FUICollider parentCollider) {
        if (mCollider != null) {
            mCollider.SetParentContainerCollider(parentCollider);
        }

        if (mRewardCollider != null) {
            mRewardCollider.SetParentContainerCollider(parentCollider);
        }
    }

    public void SetName(string levelName, string visibleName) {
        // The stored name is the prefix of the localisation keys that HandleRewardRelease builds.
        mLevelName = levelName;
    }

    /// <summary>
    /// Set this item as selected (so we show back highlights and selecteds).
    /// </summary>
    public void SetSelected(bool selected) {
        // A state-based sound plays only when selecting, and deselecting is silent. A state of
        // None plays the plain select sound.
        if (selected) {
            if (mState == States.Locked) {
                FApp.SoundManager.PlaySoundSet("UI.Solo.SelectLevelLocked");
            } else if (mState == States.Beaten) {
                FApp.SoundManager.PlaySoundSet("UI.Solo.SelectLevelCompleted");
            } else {
                FApp.SoundManager.PlaySoundSet("UI.Solo.SelectLevel");
            }
        }

        // SetState is re-applied with every stored value, so only the selected flag changes.
        // Because the stored reward icon name is passed back, none of SyncRewardState's name
        // branches match and the reward icon stays as is, though the frame step still runs. A None
        // state counts as neither locked nor beaten and becomes Unlocked here.
        SetState(mState == States.Locked, mState == States.Beaten, selected, mNewLevel, mRewardIconName,
            mRewardNodeOffset, mDifficultyName, mRewardType);
    }

    /// <summary>
    /// Set the state of this entity.
    /// </summary>
    public void SetState(bool locked, bool beaten, bool selected, bool newLevel, string rewardIconName,
        Vector2 rewardNodeOffset, string difficultyName, LevelSetRewardTypes rewardType) {
        // The old state lets SyncIcon re-dock the label and reset the icon's actions only when the
        // state really changes.
        States oldState = mState;

        mSelected = selected;
        mNewLevel = newLevel;
        mRewardNodeOffset = rewardNodeOffset;
        mDifficultyName = difficultyName;
        mRewardType = rewardType;

        // Locked takes precedence, so locked=true with beaten=true gives Locked.
        if (locked) {
            mState = States.Locked;
        } else if (beaten) {
            mState = States.Beaten;
        } else {
            mState = States.Unlocked;
        }

        // The reward is synced first because SyncIcon reads mRewardIconName and uses the check
        // mark and reward icon that this step may create.
        SyncRewardState(rewardIconName);
        SyncIcon(oldState);
    }

    /// <summary>
    /// Only the reward pieces are detached. They live under the parent node, not under this item,
    /// so detaching the item alone leaves them in place.
    /// </summary>
    public void Cleanup() {
        if (mRewardIcon != null) {
            mRewardIcon.Unparent();
        }

        if (mRewardCollider != null) {
            mRewardCollider.Unparent();
        }

        if (mRewardFrame != null) {
            mRewardFrame.Unparent();
        }
    }

    public void SyncRewardState(string rewardIconName) {
        // Card packs get a 192x192 icon and lose any attached frame. Avatars and vanity crystals
        // get 206x176 and a sliced frame, which is created once and re-docked on every call,
        // centred on the item at the reward offset. Other types keep the previous icon size, which
        // is zero until one of these branches has run.
        if (mRewardType == LevelSetRewardTypes.CardPack || mRewardType == LevelSetRewardTypes.CardPack) {
            mRewardIconSize = new Vector2(192, 192);
            if (mRewardFrame != null && mRewardFrame.HasParent) {
                mRewardFrame.Unparent();
            }
        } else if (mRewardType == LevelSetRewardTypes.Avatar || mRewardType == LevelSetRewardTypes.VanityCrystal) {
            mRewardIconSize = new Vector2(206, 176);
            if (mRewardFrame == null) {
                mRewardFrame = new FSlicedSprite("FrameAvatar.png", -1);
            }
            mRewardFrame.SetParent(mParentNode);
            mRewardFrame.DockInside(this, InnerDock.Center, mRewardIconSize, mRewardNodeOffset);
        }

        // Three name changes are handled. Empty to named creates or re-attaches the icon, check
        // mark and collider. Named to empty detaches them. Named to a different name swaps the
        // sprite. The same name, or empty to empty, changes nothing.
        if (string.IsNullOrEmpty(mRewardIconName) && !string.IsNullOrEmpty(rewardIconName)) {
            mRewardIconName = rewardIconName;
            // Pieces left over from an earlier removal are re-attached rather than rebuilt.
            if (mRewardIcon != null && mRewardCollider != null) {
                mRewardIcon.SetSprite(mRewardIconName);
                mRewardIcon.SetParent(mParentNode);
                mRewardIcon.DockInside(this, InnerDock.Center, mRewardIconSize, mRewardNodeOffset);

                mRewardCollider.SetParent(mParentNode);
                mRewardCollider.AddSignalRelease(HandleRewardRelease);
                mRewardCollider.ExpandToFill(mRewardIcon);
            } else {
                mRewardIcon = new FSprite(Name + ".RewardIcon", mRewardIconName);
                mRewardIcon.SetParent(mParentNode);
                mRewardIcon.DockInside(this, InnerDock.Center, mRewardIconSize, mRewardNodeOffset);

                // The check mark starts attached, and SyncIcon then decides per state whether it
                // stays.
                mRewardCheckMark = new FSprite(Name + ".RewardCheckMark", "CheckMark.png");
                mRewardCheckMark.DockInside(mRewardIcon, InnerDock.Center, cRewardCheckSize);
                mRewardCheckMark.SetParent(mRewardIcon);

                // The reward has its own collider under the parent node, sized to the icon, so its
                // taps reach HandleRewardRelease and not HandleRelease.
                mRewardCollider = new FUICollider("FPageGameModeLevel2." + mIndex + ".RewardCollider", false);
                mRewardCollider.SetParent(mParentNode);
                mRewardCollider.AddSignalRelease(HandleRewardRelease);
                mRewardCollider.ExpandToFill(mRewardIcon);
            }
        } else if (!string.IsNullOrEmpty(mRewardIconName) && string.IsNullOrEmpty(rewardIconName)) {
            // The stored name is cleared only inside this check, which lets the first branch later
            // reuse the detached pieces.
            if (mRewardIcon != null) {
                mRewardIcon.Unparent();
                mRewardIconName = null;

                if (mRewardCollider != null) {
                    mRewardCollider.Unparent();
                }

                if (mRewardFrame != null) {
                    mRewardFrame.Unparent();
                }
            }
        } else if (
                !string.IsNullOrEmpty(mRewardIconName) && !string.IsNullOrEmpty(rewardIconName) &&
                (mRewardIconName != rewardIconName)) {
            mRewardIconName = rewardIconName;
            // If a name is stored but no icon exists yet, the pieces are built fresh, as in the
            // first branch.
            if (mRewardIcon != null) {
                mRewardIcon.SetSprite(mRewardIconName);

                mRewardIcon.SetParent(mParentNode);
                mRewardIcon.DockInside(this, InnerDock.Center, mRewardIconSize, mRewardNodeOffset);

                mRewardCollider.SetParent(mParentNode);
                mRewardCollider.AddSignalRelease(HandleRewardRelease);
                mRewardCollider.ExpandToFill(mRewardIcon);
            } else {
                mRewardIcon = new FSprite(Name + ".RewardIcon", mRewardIconName);
                mRewardIcon.SetParent(mParentNode);
                mRewardIcon.DockInside(this, InnerDock.Center, mRewardIconSize, mRewardNodeOffset);

                mRewardCheckMark = new FSprite(Name + ".RewardCheckMark", "CheckMark.png");
                mRewardCheckMark.DockInside(mRewardIcon, InnerDock.Center, cRewardCheckSize);
                mRewardCheckMark.SetParent(mRewardIcon);

                mRewardCollider = new FUICollider("FPageGameModeLevel2." + mIndex + ".RewardCollider", false);
                mRewardCollider.SetParent(mParentNode);
                mRewardCollider.AddSignalRelease(HandleRewardRelease);
                mRewardCollider.ExpandToFill(mRewardIcon);
            }
        }
    }

    /// <summary>
    /// Sprite names are a state base name plus "Selected" when selected, so a selected locked item
    /// uses CampaignLevelLockSelected.png.
    /// </summary>
    protected void SyncIcon(States oldState) {
        string selectedSprite = "Selected";
        if (!mSelected) {
            selectedSprite = string.Empty;
        }

        mBaseIcon.SetSprite("CampaignLevelBase" + selectedSprite + ".png");

        // Locked and Beaten pin the icon at the origin. Only when entering the state do they
        // re-dock the label at that state's offset and remove the icon's actions, such as the
        // hover loop from the unlocked state.
        if (mState == States.Locked) {
            mIcon.SetSprite("CampaignLevelLock" + selectedSprite + ".png");
            mIcon.Position = Vector2.zero;

            // The check mark is touched only when a reward icon name exists, since otherwise it
            // may never have been created.
            if (!string.IsNullOrEmpty(mRewardIconName)) {
                mRewardCheckMark.Unparent();
            }

            if (oldState != States.Locked) {
                mLabel.DockInside(mIcon, InnerDock.Center, mSize, 2, -16);
                MarkDirtyRecursive();

                mIcon.RemoveAllActions();
            }
        } else if (mState == States.Beaten) {
            mIcon.SetSprite("CampaignLevelTrophy" + selectedSprite + ".png");
            mIcon.Position = Vector2.zero;

            if (!string.IsNullOrEmpty(mRewardIconName)) {
                mRewardCheckMark.SetParent(mRewardIcon);
            }

            if (oldState != States.Beaten) {
                mLabel.DockInside(mIcon, InnerDock.Center, mSize, -2, 22);
                MarkDirtyRecursive();

                mIcon.RemoveAllActions();
            }
        } else {
            // On entering Unlocked, the icon is placed at endPos and given a repeating sequence of
            // 0.5 s tweens down to the origin and back up to y 32, which makes the gem bob.
            // Re-syncing while already Unlocked does not add a second loop.
            Vector2 startPos = Vector2.zero;
            Vector2 endPos = new Vector2(0, 32);

            mIcon.SetSprite("CampaignLevelGem" + selectedSprite + ".png");
            if (!string.IsNullOrEmpty(mRewardIconName)) {
                mRewardCheckMark.Unparent();
            }

            if (oldState != States.Unlocked) {
                mLabel.DockInside(mIcon, InnerDock.Center, mSize);

                mIcon.Position = endPos;

                FEntityAction toLower = new FEntityActionTweenPropertyToVector2(0.5f, "Position", startPos, GoEaseType.SineInOut);
                FEntityAction toRaise = new FEntityActionTweenPropertyToVector2(0.5f, "Position", endPos, GoEaseType.SineInOut);
                FEntityActionRepeat hoverAction = new FEntityActionRepeat(-1, new FEntityActionSequence(toLower, toRaise));
                mIcon.AddAction(hoverAction);

                MarkDirtyRecursive();
            }
        }

        // The new-level badge is attached under the icon only while mNewLevel is set.
        if (mNewLevel) {
            mNewSprite.SetParent(mIcon);
        } else {
            mNewSprite.Unparent();
        }


        // The label is white when selected. Otherwise each state has its own fixed hex colour.
        if (mSelected) {
            mLabel.Color = Color.white;
        } else if (mState == States.Locked) {
            mLabel.Color = FUtil.FromHex(Color, "4054b4");
        } else if (mState == States.Beaten) {
            mLabel.Color = FUtil.FromHex(Color, "876f11");
        } else {
            mLabel.Color = FUtil.FromHex(Color, "4dc1db");
        }

        // For vanity crystal rewards, the check mark is shown if an unlocked crystal whose icon
        // equals mRewardIconName also meets its requirements, and the loop stops at that first
        // match. Each crystal checked before a match detaches the mark, so with no match the mark
        // ends detached, overriding the Beaten choice above. With no unlocked crystals, the
        // earlier choice stands.
        if (FApp.PlayerMeta != null && FApp.MetaManager != null && mRewardType == LevelSetRewardTypes.VanityCrystal) {
            foreach (int title in FApp.PlayerMeta.UnlockedVanityCrystals) {
                FMetaProtoVanityCrystal proto = FMeta.VanityManager.GetProtoVanityCrystal(title);
                FMetaRequirementData requirement = new FMetaRequirementData {
                    PlayerMeta = FApp.MetaManager.GetPlayerMeta(),
                    PlayerStats = FApp.MetaManager.GetStatsManager().PlayerStatsReadable
                };
                        
                bool MeetsReq = proto.CheckRequirements(requirement, null);
                if (proto.Icon == mRewardIconName && MeetsReq) {
                    mRewardCheckMark.SetParent(mRewardIcon);
                    break;
                } else {
                    mRewardCheckMark.Unparent();
                }
            }
        }
    }

    /// <summary>
    /// The recipient is told first and then the static event fires, and either one may be absent.
    /// </summary>
    protected void HandleRelease(FUICollider collider, FTouch touch) {
        if (mRecipient != null) {
            mRecipient.HandleLevelSelectCampaign(this);
        }

        if (sHandleGenericRelease != null) {
            sHandleGenericRelease(this);
        }
    }

    /// <summary>
    /// With a loot table name set, the table is evaluated once. Each change whose loot string
    /// contains Card.Earn adds its quantity under the third dot-separated part, so two changes for
    /// the same id with quantities 1 and 2 give one entry of 3. If any card is found, the story
    /// reward page opens and the text dialog is skipped.
    /// </summary>
    protected void HandleRewardRelease(FUICollider collider, FTouch touch) {
        bool showGenericDetails = true;
        if (!string.IsNullOrEmpty(mRewardLootTableName)) {
            FMetaLootTable rewardTable = FMeta.LootTableManager.GetLootTable(mRewardLootTableName);

            FMetaRequirementData data = new FMetaRequirementData();
            List<FMetaChange> events = new List<FMetaChange>();
            data.PlayerMeta = FApp.MetaManager.GetPlayerMeta();
            data.PlayerStats = FApp.MetaManager.GetStatsManager().PlayerStatsReadable;

            Dictionary<string, int> CardRewardIDs = new Dictionary<string, int>();

            rewardTable.Evaluate(data, events, FRandom.Generic);

            foreach (FMetaChange change in events) {
                string lootString = change.GetLootString();
                if (lootString.Contains("Card.Earn")) {
                    string[] cardRewardSplit = lootString.Split('.');
                    // Loot strings with fewer than three parts are ignored.
                    if (cardRewardSplit.Length >= 3) {
                        // Quantities add up if the same card id comes up twice in one
                        // evaluation.
                        CardRewardIDs[cardRewardSplit[2]] = (CardRewardIDs.ContainsKey(cardRewardSplit[2]) ? CardRewardIDs[cardRewardSplit[2]] : 0) + change.Quantity;
                    }
                }
            }

            if (CardRewardIDs.Count > 0) {
                showGenericDetails = false;
                FPageStoryReward pageReward = FApp.HUD.StartStoryReward();
                pageReward.SetTitle(FLoc.GetString("Campaign.Pack.Rewards.Title", false));
                pageReward.SetCardRewards(CardRewardIDs);
                FApp.HUD.FinishStoryReward(pageReward);
            }
        }

        // Keys are LevelName plus .Rewards.Title or .Rewards.Details, with .Hard added only when
        // the difficulty is exactly "Hard". When the details lookup returns null, no dialog opens,
        // and an empty title falls back to the shared pack title.
        if (showGenericDetails) {
            bool hard = mDifficultyName == "Hard";
            string titleKey = hard ? LevelName + ".Rewards.Title.Hard" : LevelName + ".Rewards.Title";
            string detailsKey = hard ? LevelName + ".Rewards.Details.Hard" : LevelName + ".Rewards.Details";

            string details = FLoc.GetString(detailsKey, false);
            if (details != null) {
                string title = FLoc.GetString(titleKey, true);
                if (string.IsNullOrEmpty(title)) {
                    title = FLoc.GetString("Campaign.Pack.Rewards.Title", false);
                }
                FApp.HUD.OpenOkDialog(
                    title,
                    details
                );
            }
        }

        // The generic event fires whether or not a page or dialog was shown.
        if (sHandleGenericRelease != null) {
            sHandleGenericRelease(this);
        }
    }

    protected FUICollider mCollider;
    protected FUICollider mRewardCollider;

    /// <summary>
    /// The larger circle level icon in the background.
    /// </summary>
    protected FSprite mBaseIcon;
    /// <summary>
    /// The check mark over a completed reward.
    /// </summary>
    protected FSprite mRewardCheckMark;

    /// <summary>
    /// The key icon, trophy icon, or crystal icon.
    /// </summary>
    protected FSprite mIcon;

    /// <summary>
    /// The level number label.
    /// </summary>
    protected FLabel mLabel;

    protected FSprite mNewSprite;

    /// <summary>
    /// Set only through SetState, and SyncIcon compares it with the previous value to detect
    /// changes.
    /// </summary>
    protected FUIScrollMapItem.States mState;

    protected bool mSelected;

    protected bool mNewLevel;

    protected FSprite mRewardIcon;
    protected FSlicedSprite mRewardFrame;

    protected string mRewardIconName;

    /// <summary>
    /// Holds the reward icon, frame and collider, so they sit outside this item's subtree while
    /// still docked relative to it.
    /// </summary>
    protected FNode mParentNode;

    protected IPageGameModeLevelRecipient mRecipient;
    /// <summary>
    /// Used in node names and shown as the label text.
    /// </summary>
    protected int mIndex = -1;
    protected Vector2 mSize = Vector2.zero;

    protected Vector2 mRewardIconSize = Vector2.zero;

    protected Vector2 mRewardNodeOffset = Vector2.zero;
    /// <summary>
    /// Size of the check mark centred on the reward icon.
    /// </summary>
    protected Vector2 cRewardCheckSize = new Vector2(96f, 96f);

    protected string mLevelName = String.Empty;
    protected string mRewardLootTableName = String.Empty;
    protected string mDifficultyName = String.Empty;

    protected LevelSetRewardTypes mRewardType;

}
