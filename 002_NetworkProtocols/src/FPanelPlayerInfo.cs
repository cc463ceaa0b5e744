/*
 * Modal player-info dialog: a dimmer and a full-screen close collider sit behind a centered dialog
 * showing avatar, name, guild, presence and two ranks, plus optional action buttons and an
 * expandable detail area. SetSocialData is called once. It builds the social labels and a detached
 * loading node, then requests the profile. When the reply arrives, OnPlayerProfileReceived fills
 * in ranks, presence and PvP stats and lays out again. The more-info button toggles the detail
 * area between the loading node and the duel node. Closing fades and unparents the panel and fires
 * the close event once.
 */
using Assets.Scripts;
using NetworkProtocols;
using System;
using System.Collections.Generic;
using System.Linq;
using TangoMeta;
using System.Text;
using UnityEngine;

public class FPanelPlayerInfo : FNode
{
    /// <summary>
    /// Every size field takes the larger value on small mobile screens; Layout reads them on every
    /// pass.
    /// </summary>
    protected float mFontSize = FApp.OnMobileSmallScreen() ? 48 : 36;
    protected float mLineHeight = FApp.OnMobileSmallScreen() ? 58 : 44;
    protected float mMargin = FApp.OnMobileSmallScreen() ? 12 : 8;

    /// <summary>
    /// Base dialog sizes before Layout adds button rows; the expanded size leaves room for the
    /// detail area below the social info.
    /// </summary>
    protected Vector2 mSize = FApp.OnMobileSmallScreen() ? new Vector2(960, 432) : new Vector2(768, 320);
    protected Vector2 mExpandedSize = FApp.OnMobileSmallScreen() ? new Vector2(960, 752) : new Vector2(768, 592);

    protected FUICollider mCollider;
    protected FUICollider mDialogCollider;
    protected FNode mDialog;
    protected FSlicedSprite mDialogBackground;
    protected FSlicedSprite mDialogBackgroundBorder;
    protected FSprite mDimmer;
    protected FUIAvatar mAvatar;

    protected FNode mSocialInfoNode;

    protected FLabel mLabelGuildName;
    protected FLabel mLabelCurrentRank;
    protected FLabel mLabelPeakRank;

    protected FLabel mPlayerName;
    protected FLabel mGuildName;
    protected FLabel mPresenceStatus;
    protected FLabel mCurrentRank;
    protected FLabel mPeakRank;

    protected FSprite mCurrentRankIcon;
    protected FSprite mPeakRankIcon;

    protected FNode mDuelNode;
    protected FSlicedSprite mDuelNodeBackground;
    protected FUIScrollListGrid mDuelStatsList;

    protected FNode mLoadingNode;
    protected FSlicedSprite mLoadingNodeBackground;
    protected FLabel mLoadingLabel;
    protected FUISpinner mSpinner;

    protected FUIButton mMoreInfoButton;
    protected FLabel mMoreInfoLabel;
    protected FSprite mMoreInfoSeperator;

    /// <summary>
    /// Set once by SetSocialData; it blocks a second SetSocialData call and lets Layout run, since
    /// the social labels only exist after that call.
    /// </summary>
    protected bool mHasSocialData = false;
    /// <summary>
    /// Becomes true only when a matching profile arrives; Layout then uses the rank-icon branch and
    /// the duel node instead of the loading node.
    /// </summary>
    protected bool mHasDuelData = false;
    protected bool mExpanded = false;

    /// <summary>
    /// Compared with the reply's AccountSUID; the name-based SetSocialData overload leaves it at
    /// its default of 0.
    /// </summary>
    protected ulong mPlayerSUID;
    /// <summary>
    /// Null unless the name-based overload ran, which turns off the name comparison in
    /// OnPlayerProfileReceived.
    /// </summary>
    private string mRequestedPlayerName;
    protected NetworkProtocols.AccountPlayerProfile mProfile;

    /// <summary>
    /// Ordered button grid, two per row; empty slots keep their position so later buttons stay in
    /// place.
    /// </summary>
    protected List<FPanelInfoButtonSlot> mButtons = new List<FPanelInfoButtonSlot>();
    /// <summary>
    /// Prefixed to the shown player name; it must be set before SetSocialData to appear at first,
    /// and it is applied again when the profile replaces the name.
    /// </summary>
    protected string mGuildMemberRank = string.Empty;

    /// <summary>
    /// Builds the children that exist for the panel's whole life, parented in draw order: dimmer,
    /// screen collider, dialog collider, then the dialog with background, border and more-info
    /// controls. The social and detail nodes are only created later by SetSocialData.
    /// </summary>
    public FPanelPlayerInfo(string name) : base(name)
    {
        mDimmer = new FSprite("BlackSquare.png");
        mDimmer.Alpha = 0.5f;
        mDimmer.SetParent(this);


        mCollider = new FUICollider(Name + ".Collider");
        mCollider.SetParent(this);
        // Releasing a touch on the screen-sized collider closes the dialog.
        mCollider.AddSignalRelease(HandleScreenColliderTouchRelease);

        mDialogCollider = new FUICollider(Name + ".DialogCollider");
        mDialogCollider.SetParent(this);

        mDialog = new FNode(Name + ".Dialog");
        mDialog.SetParent(this);

        mDialogBackground = new FSlicedSprite(Name + ".Dialog.Background", "FrameRoundedCorners2.png");
        mDialogBackground.SetParent(mDialog);

        mDialogBackgroundBorder = new FSlicedSprite(Name + ".Dialog.BackgroundBorder", "OpenPackBorder2.png");
        mDialogBackgroundBorder.SetParent(mDialog);

        mMoreInfoButton = new FUIButton(Name + ".MoreInfoButton");
        mMoreInfoButton.SetParent(mDialog);
        mMoreInfoButton.SetBackground("AddMoreIcon.png");
        mMoreInfoButton.AddHandleTap(HandleTapMoreInfo);

        mMoreInfoLabel = new FLabel("DefaultStyle", FLoc.GetString("PlayerInfoDialog.MoreInfoButton"), mFontSize);
        mMoreInfoLabel.Color = FUI.Colors.UIBody;
        mMoreInfoLabel.SetParent(mDialog);

        // The separator is left unparented; HandleTapMoreInfo attaches it only while the panel is
        // expanded.
        mMoreInfoSeperator = new FSprite("WhiteSquare.png");
        mMoreInfoSeperator.Alpha = 0.5f;
    }

    protected event System.Action mOnPanelCloseAction;

    /// <summary>
    /// Removing before adding keeps each handler subscribed at most once, so CloseDialog calls it
    /// only once per subscription.
    /// </summary>
    public event System.Action OnPanelCloseAction
    {
        add
        {
            mOnPanelCloseAction -= value;
            mOnPanelCloseAction += value;
        }

        remove { mOnPanelCloseAction -= value; }
    }
    
    /// <summary>
    /// Only stores the rank; it shows if set before SetSocialData or before the profile reply,
    /// since both places apply the prefix.
    /// </summary>
    public void SetGuildMemberRank(string memberRank)
    {
        mGuildMemberRank = memberRank;
    }

    /// <summary>
    /// Only the first SetSocialData call has any effect. The profile listener is registered before
    /// the request is sent, so it is in place when the reply is dispatched. With no SocialManager,
    /// no request goes out and the rank and presence labels keep their Loading text.
    /// </summary>
    public void SetSocialData(string avatarIcon, ulong accountSUID, string playerName, string guildName)
    {
        if (mHasSocialData != false) { return; }
        mPlayerSUID = accountSUID;
        if (FApp.SocialManager != null)
        {
            FApp.SocialManager.AddOnPlayerProfileReceived(OnPlayerProfileReceived);
            FApp.SocialManager.SendRequestGetPlayerProfile(accountSUID);
        }
        SetupSocialNode(avatarIcon, playerName, guildName);
        // The loading node is built detached; it only shows once the panel is expanded.
        SetupLoadingNode();        
        // Set last; Layout returns early until the labels built above exist.
        mHasSocialData = true;
    }

    /// <summary>
    /// This overload requests by name, so replies are matched against the requested name as well
    /// as mPlayerSUID.
    /// </summary>
    public void SetSocialData(string avatarIcon, string playerName, string guildName)
    {
        if (mHasSocialData != false) { return; }

        // Kept so a reply can be matched by name, because mPlayerSUID is not known here.
        mRequestedPlayerName = playerName;
        if (FApp.SocialManager != null)
        {
            FApp.SocialManager.AddOnPlayerProfileReceived(OnPlayerProfileReceived);
            FApp.SocialManager.SendRequestGetPlayerProfile(playerName);
        }

        SetupSocialNode(avatarIcon, playerName, guildName);
        SetupLoadingNode();
        mHasSocialData = true;
    }

    /// <summary>
    /// Builds the social labels under mSocialInfoNode; the avatar goes directly under mDialog, so
    /// it is placed against the dialog rather than the info area. An empty icon falls back to
    /// avatar icon 1 when the AvatarManager exists; otherwise the empty value is passed on.
    /// </summary>
    protected void SetupSocialNode(string avatarIcon, string playerName, string guildName)
    {
        if (string.IsNullOrEmpty(avatarIcon))
        {
            // Show the default gladiator icon.
            if (FMeta.AvatarManager != null)
                avatarIcon = FMeta.AvatarManager.GetAvatarIcon(1);
        }

        mSocialInfoNode = new FNode(Name + ".SocialInfo");
        mSocialInfoNode.SetParent(mDialog);

        mAvatar = new FUIAvatar(Name + ".Avatar");
        mAvatar.SetData(avatarIcon);
        mAvatar.SetParent(mDialog);

        //Data labels

        mPresenceStatus = new FLabel("DefaultStyleLight", FLoc.GetString("Loading"), mFontSize, false, false, true);
        // Presence starts as grey Loading text until the profile or UpdatePresenceStatus replaces
        // it.
        mPresenceStatus.JustificationX = FNode.Sides.Left;
        mPresenceStatus.Color = Color.grey;
        mPresenceStatus.SetParent(mSocialInfoNode);

        //Label labels
        mLabelGuildName = new FLabel("DefaultStyleLight", FLoc.GetString("PlayerInfoDialog.GuildName"), mFontSize);
        mLabelGuildName.SetParent(mSocialInfoNode);
        mLabelGuildName.JustificationX = FNode.Sides.Left;

        mLabelCurrentRank = new FLabel("DefaultStyleLight", FLoc.GetString("PlayerInfoDialog.CurrentRank"), mFontSize);
        mLabelCurrentRank.SetParent(mSocialInfoNode);
        mLabelCurrentRank.JustificationX = FNode.Sides.Left;

        mLabelPeakRank = new FLabel("DefaultStyleLight", FLoc.GetString("PlayerInfoDialog.PeakRank"), mFontSize);
        mLabelPeakRank.SetParent(mSocialInfoNode);
        mLabelPeakRank.JustificationX = FNode.Sides.Left;

        //Data labels

        mPlayerName = new FLabel("DefaultStyle", FCoreUtil.UnEscapeXML(playerName), mFontSize, false, false, true);
        mPlayerName.Color = FUI.Colors.UITitle;
        mPlayerName.JustificationX = FNode.Sides.Left;
        mPlayerName.SetParent(mSocialInfoNode);

        mGuildName = new FLabel("DefaultStyle", guildName, mFontSize, false, false, true);
        mGuildName.Color = FUI.Colors.UIBody;
        mGuildName.SetParent(mSocialInfoNode);

        // Rank values start as grey Loading text beside their captions; SetupRankInfo puts numbers
        // in them, and OnPlayerProfileReceived changes their justification for the icon layout.
        mCurrentRank = new FLabel("DefaultStyleStroke", FLoc.GetString("Loading"), mFontSize);
        mCurrentRank.Color = Color.grey;
        mCurrentRank.JustificationX = FNode.Sides.Left;
        mCurrentRank.SetParent(mSocialInfoNode);

        mPeakRank = new FLabel("DefaultStyleStroke", FLoc.GetString("Loading"), mFontSize);
        mPeakRank.Color = Color.grey;
        mPeakRank.JustificationX = FNode.Sides.Left;
        mPeakRank.SetParent(mSocialInfoNode);

        // For example, member rank "Leader" and name "Player1" show as "Leader: Player1".
        if (!string.IsNullOrEmpty(mGuildMemberRank))
        {
            mPlayerName.Text = mGuildMemberRank + ": " + mPlayerName.Text;
        }
    }

    /// <summary>
    /// Buttons already present are ignored. With index -1 the button is appended. Past the end,
    /// empty slots pad the gap: with 2 slots and index 4, empty slots go at 2 and 3 and the button
    /// lands at 4. Below the count, the first empty slot at or after index is filled; for example,
    /// [A, empty] with index 0 fills slot 1. If no empty slot is found, a new slot is inserted at
    /// index and shifts the rest. Buttons are not parented here; Layout does that, so call it
    /// afterwards.
    /// </summary>
    public void AddButton(FUIButton button, int index = -1)
    {
        foreach (FPanelInfoButtonSlot slot in mButtons)
        {
            if (slot.Button == button)
            {
                return;
            }
        }

        if (index != -1) //has index
        {
            if (index > mButtons.Count) //index out of bounds
            {
                // Insert at Count appends, so each pass adds one empty slot at the end.
                for (int i = mButtons.Count; i < index; i++)
                {
                    FPanelInfoButtonSlot emptySlot = new FPanelInfoButtonSlot();
                    mButtons.Insert(i, emptySlot);
                }
                mButtons.Add(new FPanelInfoButtonSlot(button));
            }
            else if (index < mButtons.Count) //an existing emptySlot
            {
                bool foundEmpty = false;
                for (int i = index; i < mButtons.Count; i++)
                {
                    if (mButtons[i].Button == null)
                    {
                        mButtons[i].Button = button;
                        foundEmpty = true;
                        break;
                    }
                }
                if (!foundEmpty)
                {
                    FPanelInfoButtonSlot newSlot = new FPanelInfoButtonSlot(button);
                    mButtons.Insert(index, newSlot);
                }
            }
            else
            {
                //This index is one value larger than the size of mButtons. Insert new slot at it's end.
                FPanelInfoButtonSlot newSlot = new FPanelInfoButtonSlot(button);
                // Here index equals Count, so this Insert appends.
                mButtons.Insert(index, newSlot);
            }
        }
        else //no index
        {
            FPanelInfoButtonSlot newSlot = new FPanelInfoButtonSlot(button);
            mButtons.Add(newSlot);
        }
    }

    /// <summary>
    /// Detaches the button and removes its slot, so later slots shift forward one place; Layout
    /// must run again to reposition them.
    /// </summary>
    public void RemoveButton(FUIButton button)
    {
        for (int i = 0; i < mButtons.Count; i++)
        {
            if (mButtons[i].Button == button)
            {
                button.Unparent();
                mButtons.RemoveAt(i);
                break;
            }
        }
    }

    /// <summary>
    /// Replies for any player come through this listener. One is accepted if its AccountSUID
    /// matches, or if a name was requested and matches ignoring case. After the first match the
    /// listener is removed, so later replies do not rebuild the nodes.
    /// </summary>
    protected void OnPlayerProfileReceived(object obj)
    {
        mProfile = obj as NetworkProtocols.AccountPlayerProfile;

        if (mProfile == null) { return; }
        if (mProfile.AccountSUID != mPlayerSUID && !(mRequestedPlayerName != null && string.Equals(mProfile.Name, mRequestedPlayerName, StringComparison.OrdinalIgnoreCase))) { return; }
        
        FApp.SocialManager.RemoveOnPlayerProfileReceived(OnPlayerProfileReceived);

        // These setups all read mProfile, so they must run after the match check.
        SetupDuelNode();
        SetupRankInfo();
        SetupPresenceStatus();

        // The server's name replaces the requested one, which drops any prefix; the member rank is
        // added again below.
        mPlayerName.Text = FCoreUtil.UnEscapeXML(mProfile.Name);

        // Layout now centers the rank labels over their icons instead of beside the captions.
        mCurrentRank.JustificationX = FNode.Sides.Right;
        mPeakRank.JustificationX = FNode.Sides.Right;

        // Must be set before Layout so the rank-icon branch and the duel node are used.
        mHasDuelData = true;

        // The duel node replaces the loading node; if the panel is already expanded the duel node
        // is parented here while the loading node is removed.
        mLoadingNode.Unparent();
        if (mExpanded) { mDuelNode.SetParent(mDialog); }

        if (!string.IsNullOrEmpty(mGuildMemberRank))
        {
            mPlayerName.Text = mGuildMemberRank + ": " + mPlayerName.Text;
        }

        Layout();
    }

    /// <summary>
    /// Turns the ranked and peak scores into an icon plus a rank number through the out parameter.
    /// The icons are added after the labels in the same parent, so MoveToTop keeps each number
    /// drawn over its icon.
    /// </summary>
    protected void SetupRankInfo()
    {
        int currentRankL;
        mCurrentRankIcon = new FSprite();
        mCurrentRankIcon.SetSprite(TangoMeta.FMeta.GetPregameRankIconForRankedScore((int)mProfile.RankedScore, out currentRankL));
        mCurrentRankIcon.SetParent(mSocialInfoNode);
        mCurrentRank.Text = currentRankL.ToString();
        mCurrentRank.Color = Color.white;
        mCurrentRank.MoveToTop();

        int peakRankL;
        mPeakRankIcon = new FSprite();
        mPeakRankIcon.SetSprite(TangoMeta.FMeta.GetPregameRankIconForRankedScore((int)mProfile.PeakRankedScore, out peakRankL));
        mPeakRankIcon.SetParent(mSocialInfoNode);
        mPeakRank.Text = peakRankL.ToString();
        mPeakRank.Color = Color.white;
        mPeakRank.MoveToTop();
    }

    /// <summary>
    /// Fills the presence label from the stored profile; the text and color come from
    /// FPresenceParser.
    /// </summary>
    protected void SetupPresenceStatus()
    {
        string text = string.Empty;
        Color textColor = Color.white;

        FPresenceParser.GetLastLogoutString(mProfile.Presence, mProfile.LastLogout, out text, out textColor);

        mPresenceStatus.Text = text;
        mPresenceStatus.Color = textColor;
    }

    /// <summary>
    /// Updates presence without a full Layout, only marking nodes dirty. It needs mPresenceStatus,
    /// which exists only after SetSocialData.
    /// </summary>
    public void UpdatePresenceStatus(ePlayerPresence presence, System.DateTime lastLogout)
    {
        string text = string.Empty;
        Color textColor = Color.white;

        FPresenceParser.GetLastLogoutString(presence, lastLogout, out text, out textColor);

        mPresenceStatus.Text = text;
        mPresenceStatus.Color = textColor;

        MarkDirtyRecursive();
    }

    /// <summary>
    /// Built attached so its children nest under it, then detached; HandleTapMoreInfo and Layout
    /// show it only while expanded without profile data.
    /// </summary>
    protected void SetupLoadingNode()
    {
        mLoadingNode = new FNode(Name + ".Loading");
        mLoadingNode.SetParent(mDialog);

        mLoadingNodeBackground = new FSlicedSprite(Name + "DuelInfo.Background", "FrameLight3.png");
        mLoadingNodeBackground.SetParent(mLoadingNode);

        mLoadingLabel = new FLabel("DefaultStyle", FLoc.GetString("Loading"), mFontSize);
        mLoadingLabel.SetParent(mLoadingNode);

        mSpinner = new FUISpinner();
        mSpinner.InitializeSpinner();
        mSpinner.SetParent(mLoadingNode);

        mLoadingNode.Unparent();
    }

    /// <summary>
    /// Shows one summary row from the "PVP" entries of GamesWon and GamesPlayed. If either entry is
    /// missing, the row shows 0 wins of 0 games. The node ends detached and is attached when
    /// expanded.
    /// </summary>
    protected void SetupDuelNode()
    {
        mDuelNode = new FNode(Name + ".DuelInfo");
        mDuelNode.SetParent(mDialog);

        mDuelNodeBackground = new FSlicedSprite(Name + "DuelInfo.Background", "FrameLight3.png");
        mDuelNodeBackground.SetParent(mDuelNode);

        mDuelStatsList = new FUIScrollListGrid(Name + ".DuelStatsList", FUIScrollListGrid.Orientations.Vertical, true);
        mDuelStatsList.SetParent(mDuelNode);

        NetworkProtocols.PlayerStatsDocumentDictionary winsDict = mProfile.GamesWon.Find((g) => { return g.Name == "PVP"; });
        NetworkProtocols.PlayerStatsDocumentDictionary totalDict = mProfile.GamesPlayed.Find((g) => { return g.Name == "PVP"; });

        if (totalDict != null && winsDict != null)
        {
            FDuelStatsInfoNode duelInfoNode = new FDuelStatsInfoNode(FLoc.GetString("PlayerInfoDialog.Summary"), "SpindleButtonMultiplayer.png", winsDict.Value, totalDict.Value);
            mDuelStatsList.AddItem(duelInfoNode);
        }
        else
        {
            FDuelStatsInfoNode duelInfoNode = new FDuelStatsInfoNode(FLoc.GetString("PlayerInfoDialog.Summary"), "SpindleButtonMultiplayer.png", 0, 0);
            mDuelStatsList.AddItem(duelInfoNode);
        }
      
        mDuelNode.Unparent();
    }

    public void Layout()
    {
        // Every node used below is created by SetSocialData.
        if (!mHasSocialData) { return; } //will crash without necessary data, so stop.

        Vector2 panelSize = mExpanded ? mExpandedSize : mSize;     
        // Desktop: social area 768x(320-72)=768x248, detail area (768-64)x(592-248-96)=704x248.
        // Small screen: 960x360 and 896x296. Both are computed from the base sizes before buttons
        // add height.
        Vector2 panelSocialInfoSize = new Vector2(mSize.x, mSize.y - 64 - 8);
        Vector2 panelDetailSize = new Vector2(mSize.x - 64, mExpandedSize.y - panelSocialInfoSize.y - 96);

        Vector2 squareSize = FApp.OnMobileSmallScreen() ? new Vector2(280, 280) : new Vector2(208, 208);
        Vector2 rankIconSize = FApp.OnMobileSmallScreen() ? new Vector2(mLineHeight + 36, mLineHeight + 24) : new Vector2(mLineHeight + 24, mLineHeight + 16);

        //Label items
        float labelLength = FApp.OnMobileSmallScreen() ? 256 : 192;
        float otherLength = FApp.OnMobileSmallScreen() ? 312 : 256;

        //Buttons here
        if (mButtons.Count >= 2)
        {
            panelSize.y += 128 * (float)Math.Ceiling(mButtons.Count / 2.0f);
            panelSocialInfoSize.y += 128 * (float)Math.Ceiling(mButtons.Count / 2.0f);
        }
        else if (mButtons.Count > 0)
        {
            panelSize.y += 128;
            panelSocialInfoSize.y += 128;
        }

        // Dimmer and close collider cover the whole screen, centered on the panel.
        mDimmer.DockInside(this, InnerDock.Center, Futile.Screen.Size);
        mCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size);

        mDialog.DockInside(this, InnerDock.Center, panelSize);
        mDialogCollider.DockInside(mDialog, InnerDock.Center, panelSize);
        mDialogBackground.DockInside(mDialog, InnerDock.Center, panelSize);
        // The border is 32 larger, showing 16 pixels on each side of the background.
        mDialogBackgroundBorder.DockInside(mDialog, InnerDock.Center, panelSize + new Vector2(32, 32));

        mSocialInfoNode.DockInside(mDialog, InnerDock.TopRight, panelSocialInfoSize);

        // Captions stack downward from the guild caption, each one line height plus margin below
        // the previous one.
        mLabelGuildName.DockInside(mSocialInfoNode, InnerDock.TopLeft, new Vector2(labelLength, mLineHeight), 32, -mLineHeight - mMargin - 32);
        mLabelCurrentRank.DockOutside(mLabelGuildName, OuterDock.Bottom, new Vector2(labelLength, mLineHeight), 0, -mMargin);
        mLabelPeakRank.DockOutside(mLabelCurrentRank, OuterDock.Bottom, new Vector2(labelLength, mLineHeight), 0, -mMargin);

        mPlayerName.DockInside(mSocialInfoNode, InnerDock.TopLeft, new Vector2(mSize.x - squareSize.x - 64 - 16, mLineHeight), 32, -32);
        mPresenceStatus.DockOutside(mPlayerName, OuterDock.Right, new Vector2(mSize.x - squareSize.x - 64 - 32, mLineHeight), 16, 4);

        mGuildName.DockOutside(mLabelGuildName, OuterDock.Right, new Vector2(otherLength, mLineHeight), 32, 0);

        // Once the profile has arrived, the rank numbers sit centered on icons stacked under the
        // guild name. Before that they sit to the right of their captions.
        if (mHasDuelData)
        {
            mCurrentRankIcon.DockOutside(mGuildName, OuterDock.Bottom, rankIconSize, 0, 4 - mMargin * 0.5f);

            mCurrentRank.DockInside(mCurrentRankIcon, InnerDock.Center, new Vector2(128, mLineHeight + 2), 0, 2);

            mPeakRankIcon.DockOutside(mCurrentRankIcon, OuterDock.Bottom, rankIconSize, 0, mMargin * 0.75f);

            mPeakRank.DockInside(mPeakRankIcon, InnerDock.Center, new Vector2(128, mLineHeight + 2), 0, 2);
        }
        else
        {
            mCurrentRank.DockOutside(mLabelCurrentRank, OuterDock.Right, new Vector2(192, mLineHeight), mMargin * 4, 0);
            mPeakRank.DockOutside(mLabelPeakRank, OuterDock.Right, new Vector2(192, mLineHeight), mMargin * 4, 0);
        }
        
        // The avatar is anchored to the dialog's bottom-left corner, so it stays put when button
        // rows grow the panel.
        mAvatar.DockInside(mDialog, InnerDock.BottomLeft, squareSize, new Vector2(-32, -32));
        mAvatar.Layout(squareSize);

        if (mButtons.Count > 0)
        {
            float spacer = FApp.OnMobileSmallScreen() ? 64 : 16;

            // Slots are detached and reattached on each pass, then placed in a grid that grows
            // upward. Slot 0 sits at the bottom, shifted left by half a button plus spacer so the
            // pair is centered. Slot 1 sits right of it, and each later slot sits above the slot
            // two places before it.
            for (int i = 0; i < mButtons.Count; i++)
            {
                mButtons[i].Unparent();
                mButtons[i].SetParent(mSocialInfoNode);

                if (i >= 2)
                {
                    //rows after 2
                    mButtons[i].DockOutside(mButtons[i - 2], OuterDock.Top, FUIButton.DefaultSize, 0, 16);
                }
                else if (i == 0)
                {
                    //inital starting place
                    mButtons[i].DockInside(mSocialInfoNode, InnerDock.Bottom, FUIButton.DefaultSize, -(FUIButton.DefaultSize.x + spacer) * 0.5f, 8);
                }
                else
                {
                    //second item, to right of first
                    mButtons[i].DockOutside(mButtons[i - 1], OuterDock.Right, FUIButton.DefaultSize, spacer, 0);
                }

                // Empty slots are placed but hold nothing, leaving a gap in the grid.
                if (mButtons[i].Button != null)
                {
                    mButtons[i].Button.SetParent(mButtons[i]);
                    mButtons[i].Button.DockInside(mButtons[i], InnerDock.Center, FUIButton.DefaultSize, 0, 0);
                }
            }
        }

        // Desktop: 704-192-60-8=444. Small screen: 896-192-60-12=632. The separator spans this
        // width to the left of the label.
        float moreInfoLabelLength = panelDetailSize.x - 192 - 60 - mMargin;

        if (FApp.OnMobileSmallScreen())
        {
            mMoreInfoButton.DockOutside(mSocialInfoNode, OuterDock.BottomRight, new Vector2(60, 66), - 32 , 0);
            mMoreInfoLabel.DockOutside(mMoreInfoButton, OuterDock.Left, new Vector2(192, mLineHeight), 0, 8);
            mMoreInfoSeperator.DockOutside(mMoreInfoButton, OuterDock.Left, new Vector2(moreInfoLabelLength, 4), (-moreInfoLabelLength + 192 + 60) * 0.5f - mMargin, 8);
        }
        else
        {
            mMoreInfoButton.DockOutside(mSocialInfoNode, OuterDock.BottomRight, new Vector2(60, 66), - 32, 0);
            mMoreInfoLabel.DockOutside(mMoreInfoButton, OuterDock.Left, new Vector2(192, mLineHeight), 12, 8);
            mMoreInfoSeperator.DockOutside(mMoreInfoButton, OuterDock.Left, new Vector2(moreInfoLabelLength + 12, 4), -moreInfoLabelLength * 0.4f, 8);
        }

        // The loading or duel node is placed only while expanded; HandleTapMoreInfo and
        // OnPlayerProfileReceived parent it.
        if (mExpanded && !mHasDuelData)
        {
            mLoadingNode.DockInside(mDialog, InnerDock.Bottom, panelDetailSize, 0, 32);
            mLoadingNodeBackground.DockInside(mLoadingNode, InnerDock.Center, panelDetailSize, 0, 0);
            mLoadingLabel.DockInside(mLoadingNode, InnerDock.Center, new Vector2(256, mLineHeight), 0, 16);
            mSpinner.DockOutside(mLoadingLabel, OuterDock.Bottom, new Vector2(64, 64), 0, 0);
        }
        else if (mExpanded && mHasDuelData)
        {
            mDuelNode.DockInside(mDialog, InnerDock.Bottom, panelDetailSize, 0, 32);
            mDuelNodeBackground.DockInside(mDuelNode, InnerDock.Center, panelDetailSize);
     
            mDuelStatsList.DockInside(mDuelNode, InnerDock.Center, panelDetailSize);

            // Sizes are set before the contents are laid out, and each Layout pass scrolls the
            // stats list back to the top.
            mDuelStatsList.UpdateSizes(panelDetailSize, new Vector2(panelDetailSize.x, panelDetailSize.y), new Vector2(16, panelDetailSize.y));
            mDuelStatsList.LayoutListContents(true, false);
            mDuelStatsList.ScrollToTop();
        }

        MarkDirtyRecursive();
    }

    /// <summary>
    /// Toggles the detail area. Expanding attaches the duel node if data has arrived, otherwise the
    /// loading node. Collapsing detaches whichever exists. The label and separator follow the
    /// state, and Layout resizes the dialog.
    /// </summary>
    protected void HandleTapMoreInfo(FUIButton button, FTouch touch)
    {
        mExpanded = !mExpanded;

        if (mExpanded && !mHasDuelData) { mLoadingNode.SetParent(mDialog); }
        else if (mExpanded && mHasDuelData) { mDuelNode.SetParent(mDialog); }
        else //close
        {
            if (mLoadingNode != null) { mLoadingNode.Unparent(); }
            if (mDuelNode != null) { mDuelNode.Unparent(); }
        }

        if (mExpanded)
        {
            mMoreInfoLabel.Text = FLoc.GetString("PlayerInfoDialog.MoreInfoButton.Expanded");
            mMoreInfoSeperator.SetParent(mDialog);
        }
        else
        {
            mMoreInfoLabel.Text = FLoc.GetString("PlayerInfoDialog.MoreInfoButton");
            mMoreInfoSeperator.Unparent();
        }

        Layout();
    }

    /// <summary>
    /// Any release on the screen collider closes the dialog.
    /// </summary>
    protected void HandleScreenColliderTouchRelease(FUICollider collider, FTouch touch)
    {
        CloseDialog();
    }

    protected void HandleDialogCollider(FUICollider collider, FTouch touch)
    {
        CloseDialog();
    }

    /// <summary>
    /// Running actions are stopped first so an earlier fade cannot overlap. The panel fades to
    /// alpha 0.2 over 0.2 seconds, then unparents itself. Close handlers run at once, not after the
    /// fade. They are then cleared, so a repeated close does not call them again.
    /// </summary>
    protected void CloseDialog()
    {
        StopAllActions();
        RemoveAllActions();

        FApp.SoundManager.PlaySoundSet("UIButtonClose");

        AddAction(new FEntityActionSequence
                     (
                        new FEntityActionTweenPropertyToFloat(0.20f, "Alpha", 0.2f),
                        new FEntityActionCallMethod(() =>
                        {
                            Unparent();
                        })
                     ));

        if (mOnPanelCloseAction != null)
        {
            mOnPanelCloseAction();
            mOnPanelCloseAction = null;
        }
    }

    /// <summary>
    /// Escape plays a tap sound and closes. Return is reported as handled but does nothing; every
    /// other key is left unhandled.
    /// </summary>
    public override bool HandleInput()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            FApp.SoundManager.PlaySoundSet("UIButton");
            CloseDialog();
            return true;
        }
        else if (Input.GetKeyDown(KeyCode.Return))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Forwards to the base class only.
    /// </summary>
    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
    }

    /// <summary>
    /// Tap handler that plays the button sound and starts a bug report.
    /// </summary>
    protected void HandleBugButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        FPluginRelay.ReportBug();
    }

    /// <summary>
    /// Tap handler that plays the button sound and pushes the options page.
    /// </summary>
    protected void HandleOptionButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        FApp.HUD.PushPage(FApp.HUD.PageOptions);
    }
}
