/*
 * Builds a marketing dialog with an optional level-map banner and its two labels above a
 * horizontal row of reward panels. The Setup and AddReward calls only create nodes and store
 * settings. Layout does all the positioning: it runs the base layout first, docks the map under
 * the title bar, then splits the space left between the rewards. Each CampaignReward panel stacks
 * either copies of one sprite or caller-supplied nodes, with rotation and offset growing per item,
 * and puts a title and a details label below them. Configuration calls must come before Layout for
 * their content to be placed.
 */
using System.Collections.Generic;
using UnityEngine;

public class FPageCampaignMarketingDialog : FPageMarketingDialog
{
    /// <summary>
    /// Anchor that reward panels dock into from the left; the panels themselves are parented to
    /// mDialog, not to this node.
    /// </summary>
    protected FNode mRewardsNode = null;
    protected FSprite mLevelMapSprite = null;
    protected FLabel mLevelMapTitleLabel = null;
    protected FLabel mLevelMapDetailsLabel = null;
    protected List<CampaignReward> mRewards = new List<CampaignReward>();
    /// <summary>
    /// Label offsets are only stored here and applied when Layout docks the labels.
    /// </summary>
    protected Vector2 mLevelMapTitleLabelOffset = Vector2.zero;
    protected Vector2 mLevelMapDetailsLabelOffset = Vector2.zero;

    public FPageCampaignMarketingDialog(string name) : base(name) {
        mRewardsNode = new FNode(Name + ".Rewards");
        mRewardsNode.SetParent(this);
    }

    public void SetupLevelMapSprite(string mapName) {
        mLevelMapSprite = new FSprite(mapName);
        // The sprite is parented here and again in Layout, so repeated Layout calls keep it
        // attached.
        mLevelMapSprite.SetParent(this.mDialog);
    }

    public void SetupLevelMapTitleLabel(string text, string fontStyle, float pointSize, Color color, bool textMarkup, Vector2 offset) {
        // The label is not parented here; Layout attaches it only when a level-map sprite has also
        // been set up.
        mLevelMapTitleLabel = new FLabel(Name + ".LevelMap.TitleLabel", fontStyle, text, pointSize, textMarkup, true);
        mLevelMapTitleLabel.Color = color;
        mLevelMapTitleLabelOffset = offset;
    }

    public void SetupLevelMapDetailsLabel(string text, string fontStyle, float pointSize, Color color, bool textMarkup, Vector2 offset) {
        mLevelMapDetailsLabel = new FLabel(Name + ".LevelMap.DetailsLabel", fontStyle, text, pointSize, textMarkup, true);
        mLevelMapDetailsLabel.Color = color;
        mLevelMapDetailsLabelOffset = offset;
    }

    /// <summary>
    /// Builds a panel showing the named sprite repeated quantity times; zero gives a panel with
    /// labels and no sprites.
    /// </summary>
    public void AddReward(string title, string details, string rewardSpriteName, int quantity, float initRotation, float rotationIncrement, bool isAvatar = false) {
        CampaignReward nReward = new CampaignReward(title, details, rewardSpriteName, quantity);
        nReward.mInitRotation = initRotation;
        nReward.mRotationIncrement = rotationIncrement;
        nReward.mIsAvatar = isAvatar;
        mRewards.Add(nReward);
    }

    /// <summary>
    /// The supplied nodes are reparented into the new panel's container, so they leave any earlier
    /// parent.
    /// </summary>
    public void AddReward(string title, string details, List<FNode> rewards, float initRotation, float rotationIncrement, bool isAvatar = false) {
        CampaignReward nReward = new CampaignReward(title, details, rewards);
        nReward.mInitRotation = initRotation;
        nReward.mRotationIncrement = rotationIncrement;
        nReward.mIsAvatar = isAvatar;
        mRewards.Add(nReward);
    }

    /// <summary>
    /// Same as the list overload, but also sets a start offset and a per-item step, so stacked
    /// nodes can fan out in position as well as rotation.
    /// </summary>
    public void AddReward(string title, string details, List<FNode> rewards, float initRotation, float rotationIncrement, Vector2 initOffset, Vector2 offsetIncrement, bool isAvatar = false) {
        CampaignReward nReward = new CampaignReward(title, details, rewards);
        nReward.mInitRotation = initRotation;
        nReward.mRotationIncrement = rotationIncrement;
        nReward.mInitOffset = initOffset;
        nReward.mOffsetIncrement = offsetIncrement;
        nReward.mIsAvatar = isAvatar;
        mRewards.Add(nReward);
    }

    public override void Layout() {
        base.Layout();
        // Fallback sizes from FUITitleBar constants are used when the dialog has no title bar.
        Vector2 titleBarSize = new Vector2(mSize.x, FUITitleBar.cDefaultHeight);
        float titleBarExternalMarigin = FUITitleBar.cDefaultExteriorMargin;
        if (mTitleBar != null) {
            titleBarSize = mTitleBar.Size;
            titleBarExternalMarigin = mTitleBar.ExteriorMargin;
        }

        Vector2 levelMapSize = Vector2.zero;
        if (mLevelMapSprite != null) {
            levelMapSize.x = mSize.x - mBorderMargin * 2;
            // The banner is one eighth as tall as it is wide; with mSize.x 1000 and mBorderMargin
            // 20 it is 960 by 120.
            levelMapSize.y = levelMapSize.x / 8;
            mLevelMapSprite.SetParent(this.mDialog);
            mLevelMapSprite.DockInside(this.mDialog, InnerDock.Top, levelMapSize.x, levelMapSize.y, 0, -titleBarSize.y - titleBarExternalMarigin - mBorderMargin);
            if (mLevelMapTitleLabel != null) {
                mLevelMapTitleLabel.SetParent(this.mDialog);
                mLevelMapTitleLabel.DockOutside(this.mTitleBar, OuterDock.Bottom, levelMapSize.x, 160, mLevelMapTitleLabelOffset.x, mLevelMapTitleLabelOffset.y);
            }
            if(mLevelMapDetailsLabel != null) {
                mLevelMapDetailsLabel.SetParent(this.mDialog);
                mLevelMapDetailsLabel.DockOutside(this.mDialog, OuterDock.Bottom, levelMapSize.x, 128, mLevelMapDetailsLabelOffset.x, mLevelMapDetailsLabelOffset.y);
            }
        }

        if (mRewards != null && mRewards.Count > 0) {
            // Rewards height is what remains after the title bar, its margin, the banner, the
            // button row and 3.5 border margins; levelMapSize stays zero when there is no map, so
            // that band is not subtracted.
            Vector2 rewardsNodeSize = new Vector2(mSize.x - mBorderMargin * 2, mSize.y - titleBarSize.y - titleBarExternalMarigin - levelMapSize.y - mButtonSize.y - mBorderMargin * 3.5f);
            // Width is shared equally; the Count > 0 check above rules out dividing by zero.
            Vector2 rewardPanelSize = new Vector2(rewardsNodeSize.x / mRewards.Count, rewardsNodeSize.y);

            Vector2 offset = Vector2.zero;
            // Placed below the banner with two border margins of gap, matching the heights
            // subtracted above.
            mRewardsNode.DockInside(this.mDialog, InnerDock.Top, rewardsNodeSize, 0, -titleBarSize.y - titleBarExternalMarigin - levelMapSize.y - mBorderMargin * 2);
            foreach(CampaignReward r in mRewards) {
                r.mSize = rewardPanelSize;
                // Reset to 176 on each pass, because CampaignReward.Layout overwrites mRewardSize
                // when it clamps it.
                r.mRewardSize = new Vector2(176, 176);
                r.SetParent(this.mDialog);
                r.DockInside(mRewardsNode, InnerDock.Left, rewardPanelSize, offset);
                r.Layout();
                // Panels sit side by side, each shifted right by the widths of the panels before
                // it.
                offset.x += r.mSize.x;
            }
        }
    }

    /// <summary>
    /// One reward column: a container holding the reward visuals, a title label, a details label
    /// and, for avatars, a frame.
    /// </summary>
    protected class CampaignReward : FNode
    {
        public Vector2 mSize = Vector2.zero;
        public Vector2 mRewardSize = Vector2.zero;
        public float mInitRotation;
        public float mRotationIncrement;
        public Vector2 mInitOffset = Vector2.zero;
        public Vector2 mOffsetIncrement = Vector2.zero;
        public bool mIsAvatar = false;
        protected FNode mContainer = null;
        protected FLabel mTitleLabel = null;
        protected FLabel mDetailsLabel = null;
        /// <summary>
        /// Only one of mSprites and mRewardNodes is filled, depending on the constructor used; the
        /// other stays null.
        /// </summary>
        protected FSprite[] mSprites = null;
        protected FNode[] mRewardNodes = null;
        protected FSlicedSprite mFrame = null;
        protected int mQuantity = 0;
        protected string mFontStyle = "DefaultStyleLight";
        protected float mTitlePointSize = 36.0f;
        protected float mDetailsPointSize = 28.0f;

        public CampaignReward(string title, string details, string sprite, int quantity) {
            mQuantity = quantity;
            mContainer = new FNode(title + ".Container");
            mContainer.SetParent(this);

            // One sprite copy per unit of quantity.
            mSprites = new FSprite[quantity];
            for (int i = 0; i < mSprites.Length; i++) {
                mSprites[i] = new FSprite(sprite);
                mSprites[i].SetParent(mContainer);
            }

            mTitleLabel = new FLabel(title + ".TitleLabel", mFontStyle, title, mTitlePointSize);
            mTitleLabel.SetParent(mContainer);
            mTitleLabel.Color = FColorNames.Get("UIBody");
            mDetailsLabel = new FLabel(title + ".DetailsLabel", "DefaultStyleLight", details, mDetailsPointSize);
            mDetailsLabel.SetParent(mContainer);
            mDetailsLabel.JustificationY = Sides.Bottom;
            mDetailsLabel.Color = FColorNames.Get("UIDetail");
            // The frame is created for every reward but attached only in Layout when mIsAvatar is
            // set.
            mFrame = new FSlicedSprite("FrameAvatar.png");
        }

        public CampaignReward(string title, string details, List<FNode> rewards) {
            // The panel count comes from the list length.
            mQuantity = rewards.Count;
            mContainer = new FNode(title + ".Container");
            mContainer.SetParent(this);

            mRewardNodes = new FNode[mQuantity];
            for (int i = 0; i < rewards.Count; i++) {
                mRewardNodes[i] = rewards[i];
                mRewardNodes[i].SetParent(mContainer);
            }

            mTitleLabel = new FLabel(title + ".TitleLabel", mFontStyle, title, mTitlePointSize);
            mTitleLabel.SetParent(mContainer);
            // Uses the UITitle colour, while the sprite constructor uses UIBody for its title.
            mTitleLabel.Color = FColorNames.Get("UITitle");
            mDetailsLabel = new FLabel(title + ".DetailsLabel", "DefaultStyleLight", details, mDetailsPointSize);
            mDetailsLabel.SetParent(mContainer);
            mDetailsLabel.JustificationY = Sides.Bottom;
            mDetailsLabel.Color = FColorNames.Get("UIDetail");
            mFrame = new FSlicedSprite("FrameAvatar.png");

        }

        public void Layout() {
            float padding = 16.0f;
            mContainer.DockInside(this, InnerDock.Center, mSize);
            // The reward area is capped at 60% of the panel height and made square when capped;
            // with mSize.y 250, 176 exceeds 150, so it becomes 150 by 150.
            if(mRewardSize.y > mSize.y * 0.6f) {
                mRewardSize = new Vector2(mSize.y * 0.6f, mSize.y * 0.6f);
            }
            if(mIsAvatar) {
                // Avatars always get a square area, using the height.
                mRewardSize.x = mRewardSize.y;
            }

            // Rotation and offset start from the initial values and grow by one increment per
            // item, so item i gets mInitRotation + i * mRotationIncrement.
            float rotation = mInitRotation;
            Vector2 offset = mInitOffset;
            if(mSprites != null) {
                for (int i = 0; i < mSprites.Length; i++) {
                    mSprites[i].Rotation = rotation;
                    mSprites[i].DockInside(mContainer, InnerDock.Top, mRewardSize, offset);
                    mSprites[i].MoveToBottom();
                    rotation += mRotationIncrement;
                    offset += mOffsetIncrement;
                }
            }

            if(mRewardNodes != null) {
                for(int i = 0; i < mRewardNodes.Length; i++) {
                    mRewardNodes[i].Rotation = rotation;
                    if(mRewardNodes[i] is FVisCard) {
                        // Cards are docked at a fixed 300 by 420 and scaled so they fit the reward
                        // height, then enlarged by 1.2; a height of 150 gives about 0.357 * 1.2 =
                        // 0.43.
                        float scale = mRewardSize.y / 420f;
                        mRewardNodes[i].Scale = scale * 1.2f;
                        mRewardNodes[i].DockInside(mContainer, InnerDock.Top, 300f, 420f, offset);
                    } else {
                        mRewardNodes[i].DockInside(mContainer, InnerDock.Top, mRewardSize, offset);
                    }
                    mRewardNodes[i].MoveToBottom();
                    rotation += mRotationIncrement;
                    offset += mOffsetIncrement;
                }
            }

            // The title band starts 60% of the panel height plus padding below the top and is 20%
            // tall minus padding; with mSize.y 250 it sits 166 down and is 34 tall.
            mTitleLabel.DockInside(mContainer, InnerDock.Top, mSize.x, mSize.y * 0.2f - padding, 0, -mSize.y * 0.6f - padding);
            // Details fill the next 20% of the panel directly below the title; its bottom vertical
            // justification keeps the text at that band's lower edge.
            mDetailsLabel.DockOutside(mTitleLabel, OuterDock.Bottom, mSize.x, mSize.y * 0.2f);

            if(mIsAvatar) {
                mFrame.SetParent(mContainer);
                // The frame covers the same top-docked area as the reward visuals, with no offset.
                mFrame.DockInside(mContainer,InnerDock.Top,mRewardSize,0,0);
            }
        }
    }
}
