/*
 * Shows a modal panel for one guild leaderboard entry: a dimmed full-screen backdrop, a centred
 * dialog with the guild's name, rank, member count and open status, and a toggle that expands the
 * dialog to show the member roster. SetData stores the entry, builds the info and loading nodes,
 * and asks the guild manager for the guild's detail. OnGuildDetailReceived later builds the roster
 * list. HandleTapMoreInfo flips the expanded flag and swaps which lower node is attached. Each of
 * these ends in Layout, which recomputes every size from the flags. Tapping the backdrop or
 * pressing Escape runs CloseDialog, which fades the panel, detaches it and fires the close
 * callback once.
 */
using UnityEngine;
using Assets.Scripts.Social;

///
/// This panel is used to show a guild's data (for now, the info viewed on the guild leaderboard)
/// Expanded, it will show the guild's roster - players, their ranks, and avatars
///
public class FPanelGuildInfo : FNode
{
	/// <summary>
	/// Full-screen collider behind the dialog; a release on it closes the panel.
	/// </summary>
	protected FUICollider mCollider;
	protected FUICollider mDialogCollider;
	protected FNode mDialog;
	protected FSlicedSprite mDialogBackground;
	protected FSlicedSprite mDialogBackgroundBorder;
	protected FSprite mDimmer;
	protected FSprite mGuildIcon;
	protected FSlicedSprite mGuildIconFrame;
	
	/// <summary>
	/// Holds the name and the three title/value label pairs; it stays at a fixed height whether or
	/// not the panel is expanded.
	/// </summary>
	protected FNode mGuildInfoNode;
	protected FLabel mLabelGuildLeaderboard;
	protected FLabel mLabelGuildMemberCount;
	protected FLabel mLabelOpenStatus;
	protected FLabel mGuildName;
	protected FLabel mGuildMemberCount;
	protected FLabel mGuildLeaderboard;
	protected FLabel mOpenStatus;
	
	/// <summary>
	/// Created only once member data arrives, so it is null until OnGuildDetailReceived has run.
	/// </summary>
	protected FNode mGuildRosterNode;
	protected FSlicedSprite mGuildRosterNodeBackground;
	protected FUIScrollListGrid mGuildRoster;
	
	/// <summary>
	/// Built detached in SetupLoadingNode and attached only while expanded and still waiting for
	/// member data.
	/// </summary>
	protected FNode mLoadingNode;
	protected FSlicedSprite mLoadingNodeBackground;		
	protected FLabel mLoadingLabel;
	protected FUISpinner mSpinner;
	
	protected FUIButton mMoreInfoButton;
	protected FLabel mMoreInfoLabel;
	protected FSprite mMoreInfoSeperator;
	
	/// <summary>
	/// Set by SetData; Layout does nothing until it is true, because it docks the info labels that
	/// SetData creates.
	/// </summary>
	protected bool mHasGuildInfo = false;
	/// <summary>
	/// Set once the matching guild detail arrives; together with mExpanded it picks whether the
	/// loading node or the roster is shown.
	/// </summary>
	protected bool mHasMemberData = false;
	protected bool mExpanded = false;
	/// <summary>
	/// Collapsed dialog size; mExpandedSize below adds height for the roster area, and the width is
	/// the same in both.
	/// </summary>
	protected Vector2 mSize = FApp.OnMobileSmallScreen() ? new Vector2(960, 400) : new Vector2(768, 308);
	protected Vector2 mExpandedSize = FApp.OnMobileSmallScreen() ? new Vector2(960, 720) : new Vector2(768, 580);
	
	protected NetworkProtocols.GuildLeaderboardInfoForNetwork mGuildInfo;
	protected NetworkProtocols.GuildDetail mGuildDetail;
	/// <summary>
	/// Extra buttons placed in the info area, two per row; order in this list is their placement
	/// order in Layout.
	/// </summary>
	protected System.Collections.Generic.List<FUIButton> mButtons = new System.Collections.Generic.List<FUIButton>();
	
	protected float mFontSize = FApp.OnMobileSmallScreen() ? 48 : 36;
	/// <summary>
	/// Line height is the font size plus spacing: 58 on small mobile screens, 44 otherwise.
	/// </summary>
	protected float mLineHeight = FApp.OnMobileSmallScreen() ? 48 + 10 : 36 + 8;
	protected float mMargin = FApp.OnMobileSmallScreen() ? 12 : 8;
	
	public FPanelGuildInfo(string name) : base(name)
	{
		// The dimmer, colliders and dialog are all children of this node; the dialog collider sits
		// between the screen collider and the dialog.
		mDimmer = new FSprite("BlackSquare.png");
		mDimmer.Alpha = 0.5f;
		mDimmer.SetParent(this);
		
		mCollider = new FUICollider(name + ".Collider", false);
		mCollider.SetParent(this);
		mCollider.AddSignalRelease(HandleScreenColliderTouchRelease);
		
		mDialogCollider = new FUICollider(name + ".DialogCollider", false);
		mDialogCollider.SetParent(this);
		
		mDialog = new FNode(name + ".Dialog");
		mDialog.SetParent(this);
		
		mDialogBackground = new FSlicedSprite(name + ".Dialog.Background", "FrameRoundedCorners2.png");
		mDialogBackground.SetParent(mDialog);
		
		mDialogBackgroundBorder = new FSlicedSprite(name + ".Dialog.BackgroundBorder", "OpenPackBorder2.png");
		mDialogBackgroundBorder.SetParent (mDialog);
		
		mGuildIcon = new FSprite("GuildTrophyRank1.png");
		
		mGuildIconFrame = new FSlicedSprite("FrameAvatar.png");
		
		// Add 'more info >' button that expands the panel, showing the guild info and member roster
		mMoreInfoButton = new FUIButton(name + ".MoreInfoButton");
		mMoreInfoButton.SetParent(mDialog);
		mMoreInfoButton.SetBackground("AddMoreIcon.png");
		mMoreInfoButton.AddHandleTap(HandleTapMoreInfo);

		mMoreInfoLabel = new FLabel("DefaultStyle", FLoc.GetString("PlayerInfoDialog.MoreInfoButton"), mFontSize, true);
		mMoreInfoLabel.Color = FUI.Colors.UIBody; 
		mMoreInfoLabel.SetParent(mDialog);

		mMoreInfoSeperator = new FSprite("WhiteSquare.png");
		mMoreInfoSeperator.Alpha = 0.5f;
	}
	
	/// <summary>
	/// Null input is ignored, leaving the panel without info so Layout stays a no-op. The detail
	/// request goes out before the nodes are built, and the response handler is matched by guild
	/// ID.
	/// </summary>
	public void SetData(NetworkProtocols.GuildLeaderboardInfoForNetwork guildInfo)
	{
		if(guildInfo == null)
		{
			return;
		}
		
		mGuildInfo = guildInfo;
		mHasGuildInfo = true;
		
		if(FApp.GuildManager != null)
		{
			FApp.GuildManager.AddOnResponseGetGuildDetail(OnGuildDetailReceived);
			FApp.GuildManager.SendRequestGetGuildDetail(mGuildInfo.GuildID);
		}
		
		SetupGuildInfoNode();
		SetupLoadingNode();
	}
	
	/// <summary>
	/// Builds the roster from the response. The handler is registered with the guild manager and
	/// can receive details for other guilds, hence the ID check.
	/// </summary>
	void OnGuildDetailReceived(NetworkProtocols.GuildDetail guildDetail, System.Collections.Generic.List<NetworkProtocols.GuildMemberEntry> roster)
	{
		// Make sure it's our data
		if(mGuildInfo == null || mGuildInfo.GuildID != guildDetail.ID)
		{
			return;
		}
		
		mHasMemberData = true;
		mGuildDetail = guildDetail;

		// The roster node is parented on creation, so when already expanded it is shown at once
		// and only the loading node needs removing.
		mGuildRosterNode = new FNode(Name + ".RosterNode");
		mGuildRosterNode.SetParent(mDialog);

		mGuildRosterNodeBackground = new FSlicedSprite(Name + ".Roster.Background", "FrameLight3.png");
		mGuildRosterNodeBackground.SetParent(mGuildRosterNode);

		mGuildRoster = new FUIScrollListGrid(Name + ".GuildRoster", FUIScrollListGrid.Orientations.Vertical, true);
		mGuildRoster.SetParent(mGuildRosterNode);
		
		foreach(NetworkProtocols.GuildMemberEntry entry in roster)
		{
			// Null roster entries are skipped, so the list can hold fewer items than the roster.
			if(entry == null)
			{
				continue;
			}
			
			FGuildMemberItem item = new FGuildMemberItem("GuildInfo.");

			Assets.Scripts.Social.SocialPlayerData socialPlayer = ConvertGuildMemberEntryToSocialPlayerData(entry);

			item.SetData(socialPlayer);
			mGuildRoster.AddItem (item);

		}

		// When collapsed, the roster is detached and kept; HandleTapMoreInfo reattaches it on the
		// next expand.
		if(mExpanded)
		{
			if(mLoadingNode != null)
			{
				mLoadingNode.Unparent();
			}
		}
		else
		{
			mGuildRosterNode.Unparent();
		}

		Layout();
	}

	/// <summary>
	/// Copies a network member entry into the social player shape used by FGuildMemberItem; level
	/// and ranked score are narrowed to int.
	/// </summary>
	protected Assets.Scripts.Social.SocialPlayerData ConvertGuildMemberEntryToSocialPlayerData(NetworkProtocols.GuildMemberEntry e)
	{
		Assets.Scripts.Social.SocialPlayerData socialPlayer = new Assets.Scripts.Social.SocialPlayerData();
		socialPlayer.AccountSUID = e.AccountSUID;

		// Fall back to the default avatar when none is set
		int avatarDBID = (e.AvatarDBID == 0) ? 1 : e.AvatarDBID;

		socialPlayer.AvatarName = TangoMeta.FMeta.AvatarManager.GetAvatarIcon(avatarDBID);
		socialPlayer.GuildID = e.GuildID;
		socialPlayer.GuildName = e.GuildName;
		socialPlayer.GuildTag = e.GuildTag;
		socialPlayer.LastLogout = e.LastLogout;
		socialPlayer.MemberRank = e.MemberRank;
		
		socialPlayer.Name = e.Name;
		
		socialPlayer.Level = (int)e.PlayerLevel;
		socialPlayer.Presence = e.Presence;
		socialPlayer.RankedScore = (int)e.RankedScore;

		return socialPlayer;
	}

	
	/// <summary>
	/// Duplicate buttons are ignored. An index of -1, or one greater than Count, appends; otherwise
	/// it inserts, e.g. index 0 with three buttons puts the new one first. Layout must be called
	/// for the change to show.
	/// </summary>
	public void AddButton(FUIButton button, int index = -1)
	{
		if(mButtons.Contains(button))
		{
			return;
		}
		
		if(index != -1 && index <= mButtons.Count)
		{
			mButtons.Insert(index, button);
		}
		else
		{
			mButtons.Add(button);
		}
	}
	
	/// <summary>
	/// Detaches the button from the display as well as dropping it from the list; unknown buttons
	/// are ignored.
	/// </summary>
	public void RemoveButton(FUIButton button)
	{
		if(!mButtons.Contains(button))
		{
			return;
		}
		
		button.Unparent();
		mButtons.Remove(button);
	}
	
	protected event System.Action mOnPanelCloseAction;
	
	/// <summary>
	/// Adding removes the same delegate first, so a handler subscribed twice is still called only
	/// once.
	/// </summary>
	public event System.Action OnPanelCloseAction 
	{
		add 
		{
			mOnPanelCloseAction -= value;
			mOnPanelCloseAction += value;
		}
		remove
		{
			mOnPanelCloseAction -= value;
		}
	}
	
	protected void SetupGuildInfoNode()
	{
		mGuildInfoNode = new FNode(Name + ".GuildInfo");
		mGuildInfoNode.SetParent(mDialog);
		
		// All labels are parented to mGuildInfoNode, so attaching or detaching that node moves the
		// whole info block.
		mGuildName = new FLabel("DefaultStyle", FLoc.Format("Guild.List.Name", mGuildInfo.Tag, mGuildInfo.Name), mFontSize, false, false, true);
		mGuildName.Color = FUI.Colors.UITitle;
		mGuildName.JustificationX = FNode.Sides.Left;
		mGuildName.SetParent(mGuildInfoNode);

		mLabelGuildLeaderboard = new FLabel("DefaultStyleLight", FLoc.GetString("GuildInfoDialog.Leaderboard"), mFontSize, true);
		mLabelGuildLeaderboard.Color = FUI.Colors.UIBody;
		mLabelGuildLeaderboard.JustificationX = FNode.Sides.Left;
		mLabelGuildLeaderboard.SetParent (mGuildInfoNode);

		mLabelGuildMemberCount = new FLabel("DefaultStyleLight", FLoc.GetString("GuildInfoDialog.MemberCount"), mFontSize, true);
		mLabelGuildMemberCount.Color = FUI.Colors.UIBody;
		mLabelGuildMemberCount.JustificationX = FNode.Sides.Left;
		mLabelGuildMemberCount.SetParent (mGuildInfoNode);

		mLabelOpenStatus = new FLabel("DefaultStyleLight", FLoc.GetString("GuildInfoDialog.OpenStatus"), mFontSize, true);
		mLabelOpenStatus.Color = FUI.Colors.UIBody;
		mLabelOpenStatus.JustificationX = FNode.Sides.Left;
		mLabelOpenStatus.SetParent (mGuildInfoNode);
		
		mGuildLeaderboard = new FLabel("DefaultStyleLight", FLoc.Format("GuildInfoDialog.Leaderboard.Details", mGuildInfo.Rank, mGuildInfo.RankedScore), mFontSize, true);
		mGuildLeaderboard.Color = FUI.Colors.UIBody;
		mGuildLeaderboard.JustificationX = FNode.Sides.Left;
		mGuildLeaderboard.SetParent(mGuildInfoNode);
		
		// The member count is formatted with a fixed 50 as the second argument.
		mGuildMemberCount = new FLabel("DefaultStyleLight", FLoc.Format("Guild.List.MemberCount", mGuildInfo.MemberCount, 50) , mFontSize, true);
		mGuildMemberCount.Color = FUI.Colors.UIBody;
		mGuildMemberCount.JustificationX = FNode.Sides.Left;
		mGuildMemberCount.SetParent(mGuildInfoNode);

		// Maps the open status to a localisation suffix: Open to "Open", InvitiationOnly to
		// "InviteOnly", and every other value to "Request".
		string status = (mGuildInfo.OpenStatus == NetworkProtocols.eGuildOpenStatus.Open) ? "Open" : ((mGuildInfo.OpenStatus == NetworkProtocols.eGuildOpenStatus.InvitiationOnly) ? "InviteOnly" : "Request");
		
		mOpenStatus = new FLabel("DefaultStyleLight", FLoc.GetString("Guild.OpenStatus." + status), mFontSize, true);
		mOpenStatus.Color = FUI.Colors.UIBody;
		mOpenStatus.JustificationX = FNode.Sides.Left;
		mOpenStatus.SetParent(mGuildInfoNode);
	}

	/// <summary>
	/// Builds the loading background, label and spinner, then detaches the node so nothing shows
	/// until an expand without member data reattaches it.
	/// </summary>
	protected void SetupLoadingNode()
	{
		mLoadingNode = new FNode(Name + ".Loading");
		mLoadingNode.SetParent(mDialog);
		
		mLoadingNodeBackground = new FSlicedSprite(Name + "DuelInfo.Background", "FrameLight3.png");
		mLoadingNodeBackground.SetParent(mLoadingNode);

		mLoadingLabel = new FLabel(
			"DefaultStyle", 
			FLoc.GetString("Loading"), 
			mFontSize,
			true
			);
		mLoadingLabel.SetParent(mLoadingNode);
		
		mSpinner = new FUISpinner();
		mSpinner.InitializeSpinner();
		mSpinner.SetParent(mLoadingNode);
		
		mLoadingNode.Unparent();
	}
	
	/// <summary>
	/// Recomputes all sizes and positions from mExpanded, mHasMemberData and the button count. It
	/// must run after any of these change.
	/// </summary>
	public void Layout()
	{
		if(!mHasGuildInfo)
		{
			return;//silence
		}
		
		// midLineX is the width of the title column; stepOne is the width of the value column
		// placed to its right.
		float midLineX = FApp.OnMobileSmallScreen() ? 256 : 192;
		float stepOne = FApp.OnMobileSmallScreen() ? 312 : 256;

		int guildRosterPadding = 24;
		
		Vector2 thisSize = mExpanded ? mExpandedSize : mSize;
		
		// The info height always comes from the collapsed size: on desktop it is 308-32-32-8 =
		// 236, even when expanded.
		Vector2 guildInfoSize = new Vector2( thisSize.x, mSize.y-32-32-8 );
		
		// Roster size is taken before button rows are added, so buttons grow the dialog and info
		// area but not the roster. On desktop when expanded this gives 768-64+24 = 728 by
		// 580-236-96 = 248; when collapsed the height goes negative, but it is used only when
		// expanded.
		Vector2 guildRosterSize = new Vector2( thisSize.x - 64 + guildRosterPadding, thisSize.y-guildInfoSize.y-32-32-32);
		
		// Shrink icons if we're on smaller scale
		Vector2 iconSize = FApp.OnMobileSmallScreen() ? new Vector2(280, 280) : new Vector2(208, 208);
		
		// Buttons are laid out two per row: add height for each row
		if(mButtons.Count >= 2)
		{
			// Adds 128 per row of two, e.g. three buttons give ceil(1.5) = 2 rows, adding 256 to
			// both heights.
			thisSize.y += 128 * (float)System.Math.Ceiling(((float)mButtons.Count)/2);
			guildInfoSize.y += 128 * (float)System.Math.Ceiling(((float)mButtons.Count)/2);
		}
		else if(mButtons.Count > 0)
		{
			thisSize.y += 128;
			guildInfoSize.y += 128;
		}
		
		mDimmer.DockInside(this,InnerDock.Center, Futile.Screen.Size);
		
		mCollider.DockInside(this,InnerDock.Center, Futile.Screen.Size);
		
		// Pop dialog and background
		mDialog.DockInside(this, InnerDock.Center, thisSize);
		mDialogCollider.DockInside(mDialog, InnerDock.Center, thisSize);
		mDialogBackground.DockInside(mDialog, InnerDock.Center, thisSize);
		mDialogBackgroundBorder.DockInside(mDialog, InnerDock.Center, thisSize + new Vector2(32,32));


		mGuildInfoNode.DockInside(mDialog, InnerDock.Top, guildInfoSize);
		
		// Guild info: titles on the left, values to their right
		mLabelGuildLeaderboard.DockInside(mGuildInfoNode, InnerDock.TopLeft, new Vector2(midLineX, mLineHeight), 32, -mLineHeight-mMargin-32);
		mLabelGuildMemberCount.DockOutside(mLabelGuildLeaderboard, OuterDock.Bottom, new Vector2(midLineX, mLineHeight), 0, -mMargin);
		mLabelOpenStatus.DockOutside(mLabelGuildMemberCount, OuterDock.Bottom, new Vector2(midLineX, mLineHeight), 0, -mMargin);
		
		mGuildName.DockInside(mGuildInfoNode, InnerDock.TopLeft, new Vector2(thisSize.x - iconSize.x - 64 - 16, mLineHeight), 32, -32);
		mGuildLeaderboard.DockOutside(mLabelGuildLeaderboard, OuterDock.Right, new Vector2(stepOne, mLineHeight), mMargin*4, 0);
		mGuildMemberCount.DockOutside(mLabelGuildMemberCount, OuterDock.Right, new Vector2(stepOne, mLineHeight), mMargin*4, 0);
		mOpenStatus.DockOutside(mLabelOpenStatus, OuterDock.Right, new Vector2(stepOne, mLineHeight), mMargin*4, 0);
		
		// Guild icon is on 'mDialog', top right:
		mGuildIcon.DockInside(mDialog, InnerDock.TopRight, iconSize, new Vector2(-32,-32));
		mGuildIconFrame.DockInside(mGuildIcon, InnerDock.Center, iconSize, 0, 0);
		
		if(mButtons.Count > 0)
		{
			float buttonSpacer = FApp.OnMobileSmallScreen() ? 64 : 16;
			
			for(int i = 0; i < mButtons.Count; i++)
			{
				// Buttons are moved under mGuildInfoNode on every layout so they follow the info
				// area. The first button sits bottom-centre, shifted left by half a button plus
				// spacer, and the second sits to its right. Each later button stacks above the one
				// two places earlier, so rows grow upward.
				mButtons[i].Unparent();
				mButtons[i].SetParent(mGuildInfoNode);
				if(i >= 2)
				{
					mButtons[i].DockOutside(mButtons[i-2], OuterDock.Top, FUIButton.DefaultSize, 0, 16);
				}
				else if(i == 0)
				{
					mButtons[i].DockInside(mGuildInfoNode, InnerDock.Bottom, FUIButton.DefaultSize, -(FUIButton.DefaultSize.x+buttonSpacer)*0.5f, -16);
				}
				else
				{
					mButtons[i].DockOutside(mButtons[i-1], OuterDock.Right, FUIButton.DefaultSize, buttonSpacer, 0);
				}
			}
		}
		
		// Setup 'More Info' toggle
		float endOffset = guildRosterSize.x - (192) - 60 - mMargin - guildRosterPadding;
		if(FApp.OnMobileSmallScreen())
		{
			mMoreInfoButton.DockOutside(mGuildInfoNode, OuterDock.BottomRight, new Vector2(60, 66), -32, 0); // + 4 extra height for seperator
			mMoreInfoLabel.DockOutside(mMoreInfoButton, OuterDock.LeftAlignTop, new Vector2(192, mLineHeight), 0, 8);
			mMoreInfoSeperator.DockOutside(mMoreInfoButton, OuterDock.LeftAlignTop, new Vector2(endOffset, 4), (-endOffset + 192 + 60)*0.5f - mMargin, 8);
		}
		else
		{
			mMoreInfoButton.DockOutside(mGuildInfoNode, OuterDock.BottomRight, new Vector2(60, 66), -32, 0); // + 4 extra height for seperator
			mMoreInfoLabel.DockOutside(mMoreInfoButton, OuterDock.LeftAlignTop, new Vector2(192, mLineHeight), mMargin*1.5f, 8);
			mMoreInfoSeperator.DockOutside(mMoreInfoButton, OuterDock.LeftAlignTop, new Vector2(endOffset + mMargin*1.5f, 4), -(endOffset)*0.4f, 8);
		}
		
		// Only the node attached by HandleTapMoreInfo or OnGuildDetailReceived is docked. The
		// roster branch relies on mGuildRosterNode existing, which mHasMemberData guarantees.
		if(mExpanded && !mHasMemberData)
		{
			mLoadingNode.DockInside(mDialog, InnerDock.Bottom, guildRosterSize, 0, 32);						
			
			mLoadingNodeBackground.DockInside(mLoadingNode, InnerDock.Center, new Vector2(guildRosterSize.x - guildRosterPadding, guildRosterSize.y), 0, 0);
			
			mLoadingLabel.DockInside(mLoadingNode, InnerDock.Center, new Vector2(256, mLineHeight), 0, 16);
			mSpinner.DockOutside(mLoadingLabel, OuterDock.Bottom, new Vector2(64, 64), 0, 0);
		}
		else if(mExpanded && mHasMemberData)
		{
			// Add roster after receiving data from member request
			mGuildRosterNode.DockInside(mDialog, InnerDock.Bottom, guildRosterSize, 0, 32);
			
			mGuildRosterNodeBackground.DockInside(mGuildRosterNode, InnerDock.Left, new Vector2(guildRosterSize.x - guildRosterPadding, guildRosterSize.y), 0, 0);
			mGuildRoster.DockInside(mGuildRosterNode, InnerDock.Center, guildRosterSize, 0, 0);

			// Changing size of parent won't automatically reset sizing of child list items
			// manually re-adjust them;
			mGuildRoster.UpdateSizes( guildRosterSize, new Vector2( guildRosterSize.x - guildRosterPadding, 128 ), new Vector2( 16, guildRosterSize.y ) );
			mGuildRoster.LayoutListContents(true);
			mGuildRoster.ScrollToTop();
		}
		
		// Forces the whole subtree to refresh after the repositioning above.
		MarkDirtyRecursive();
	}
	
	/// <summary>
	/// Handles the input.
	/// </summary>
	/// <returns>
	/// True if we processed input.
	/// </returns>
	public override bool HandleInput() 
	{		
		// Escape closes the panel and consumes the key; Return is consumed without any action, and
		// all other input falls through.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			FApp.SoundManager.PlaySoundSet("UIButton");
			CloseDialog();
			return true;
		}
		
		if (Input.GetKeyDown(KeyCode.Return))
		{
			return true;
		}
		
		return false;
	}
	
	public override void HandleAddedToStage() 
	{
		base.HandleAddedToStage();
	}
	
	public override void HandleRemovedFromStage() 
	{
		base.HandleRemovedFromStage();
	}
	
	///
	/// 'More Info' button; when tapped, toggles the expanded view with the guild roster
	///
	/// <param name="button">Target</param>
	/// <param name="touch">Touch.</param>
	
	protected void HandleTapMoreInfo(FUIButton button, FTouch touch)
	{
		// Expanding attaches either the loading node or the roster, depending on whether member
		// data has arrived. Collapsing detaches both, with null checks because the roster node
		// exists only after data arrives.
		mExpanded = !mExpanded;
		
		
		if(mExpanded && !mHasMemberData)
		{
			mLoadingNode.SetParent(mDialog);
		}
		else if(mExpanded && mHasMemberData)
		{
			// Add roster after receiving data from member request
			mGuildRosterNode.SetParent(mDialog);
		}
		else
		{
			if (mLoadingNode != null)
			{
				mLoadingNode.Unparent();
			}

			if (mGuildRosterNode != null)
			{
				mGuildRosterNode.Unparent();
			}
		}

		// The label text and the separator follow the expanded state; the separator is attached
		// only while expanded.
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
		return;
	}
	
	protected void HandleScreenColliderTouchRelease(FUICollider collider, FTouch touch)
	{
		CloseDialog();
	}
	
	protected void HandleDialogCollider(FUICollider collider, FTouch touch)
	{
		CloseDialog();
	}
	
	/// <summary>
	/// Clears running actions first so an earlier tween cannot compete with the fade. The panel
	/// detaches itself only after the Alpha tween ends, but the close callback fires right away and
	/// is then cleared, so it runs at most once.
	/// </summary>
	protected void CloseDialog()
	{
		StopAllActions();
		RemoveAllActions();

		FApp.SoundManager.PlaySoundSet("UIButtonClose");
		
		AddAction(new FEntityActionSequence(
			new FEntityAction[]
			{
				new FEntityActionTweenPropertyToFloat(0.2f, "Alpha", 0.2f),
				new FEntityActionCallMethod(() =>
				{
					base.Unparent();
				})
			}
		)); 
		
		if (mOnPanelCloseAction != null)
		{
			mOnPanelCloseAction();
			mOnPanelCloseAction = null;
		}
	}
	
	protected void HandleBugButton(FUIButton button, FTouch touch) 
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		FPluginRelay.ReportBug();
	}
	
	protected void HandleOptionButton(FUIButton button, FTouch touch) 
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.HUD.PushPage(FApp.HUD.PageOptions, true, false);
	}
}
