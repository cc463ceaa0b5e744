/*
 * Shows the local player's name, guild name and rank number in a HUD strip, with a sliced
 * background on the left and a rank icon on the right. The constructor builds the child nodes
 * once. Layout sizes and docks them from Size, so Size has to be set before Layout runs. Adding
 * the node to the stage subscribes it to meta init and fills the texts if player meta is already
 * loaded; removal detaches the same three handlers.
 */
using UnityEngine;
using TangoSim;
using TangoMeta;

public class FPlayerNameNode : FNode
{
	#region Members
	protected FSlicedSprite				mBackground				= null;
	protected FLabel					mPlayerName				= null;
	protected FLabel                   	mPlayerGuild			= null;
	protected FSprite						mPlayerRankBackground	= null;
	protected FLabel					mPlayerRankLabel		= null;
	
	/// <summary>
	/// Layout derives every child size from this value, so it must be assigned first; with the zero
	/// default the background width works out to -16.
	/// </summary>
	protected Vector2						mSize 					= Vector2.zero;
	#endregion // Members
	
	
	#region Properties
	public Vector2 Size
	{
		get { return mSize; }
		set { mSize = value; } 
	}
	#endregion // Properties
	
	
	#region Construction
	/// <summary>
	/// Child names are prefixed with this node's name. The rank label is parented to the rank
	/// sprite rather than to this node, so it follows that sprite when the sprite is docked.
	/// </summary>
	public FPlayerNameNode(string name) : base(name)
	{
		mBackground = new FSlicedSprite(Name + ".Background", "TextBackTitle2.png");
		mBackground.SetParent(this);
		
		mPlayerName = new FLabel(Name + ".PlayerName", "DefaultStyle", "PlayerName", 36);
		mPlayerName.Justify(Sides.Left, Sides.Bottom);
		mPlayerName.Color = FColorNames.Get("UIDetail");
		mPlayerName.SetParent(this);
		mPlayerGuild = new FLabel(Name + ".PlayerGuild", "DefaultStyle", "PlayerGuild", 24);
		mPlayerGuild.Justify(Sides.Left, Sides.Bottom);
		mPlayerGuild.Color = FColorNames.Get("UIDetailGuild");
		mPlayerGuild.SetParent(this);
		
		mPlayerRankBackground = new FSprite(Name + ".PlayerRank", "RankIcon.png"); 
		mPlayerRankBackground.SetParent(this);
		
		mPlayerRankLabel = new FLabel(Name + ".PlayerRankLabel", "DefaultStyleStroke");
		mPlayerRankLabel.Color = FColorNames.Get("UIBody");
		mPlayerRankLabel.ShrinkToFitContainer(false);
		mPlayerRankLabel.SetParent(mPlayerRankBackground);
    }
	#endregion // Construction
	
	/// <summary>
	/// Runs when meta init completes. It copies the user name when player meta exists and attaches
	/// the guild and name change handlers, which HandleRemovedFromStage later detaches.
	/// </summary>
	public void OnInitComplete(bool isNew)
	{
		if (FApp.PlayerMeta != null)
		{
			mPlayerName.Text = FApp.PlayerMeta.UserName; 
		}
		FApp.GuildManager.AddGuildDetailsChangedEvent(HandleGuildDetailsChanged);
        FApp.HUD.PageNick.AddNameChangedEvent(HandleNameChanged);
    }
	
	/// <summary>
	/// Example for Size (400, 100): the background is 384x92 docked left, the rank icon is 128x100
	/// docked right, and the name label is 264x48 (400 - 128 - 8) at the background's top-left with
	/// the 264x36 guild label at its bottom-left.
	/// </summary>
	public void Layout()
	{
		Vector2 squareSize = new Vector2(mSize.x - 16, (mSize.y - 8));
		// Vector2 components are floats, so the rank icon width is 1.28 times the height without
		// integer truncation.
		Vector2 rankBackSize = new Vector2(mSize.y * 128 / 100, mSize.y); 
		Vector2 nameLabelSize = new Vector2(mSize.x - rankBackSize.x - 8, 48);
		Vector2 descriptionLabelSize = new Vector2(nameLabelSize.x, 36);
        mBackground.DockInside(this, InnerDock.Left, squareSize);
		mPlayerName.DockInside(mBackground, InnerDock.TopLeft, nameLabelSize);
        mPlayerGuild.DockInside(mBackground, InnerDock.BottomLeft, descriptionLabelSize);
		mPlayerRankBackground.DockInside(this, InnerDock.Right, rankBackSize);
		mPlayerRankLabel.DockInside(mPlayerRankBackground, InnerDock.Center, rankBackSize);
		
    }
	
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		// The handlers are attached while the node is on the stage and detached in
		// HandleRemovedFromStage; the guild and name handlers come with meta init, or here once it
		// has completed.
		FApp.MetaManager.InitCompleteEvent -= OnInitComplete;
		FApp.MetaManager.InitCompleteEvent += OnInitComplete;
		if (FApp.PlayerMeta != null)
		{
			FApp.GuildManager.AddGuildDetailsChangedEvent(HandleGuildDetailsChanged);
			FApp.HUD.PageNick.AddNameChangedEvent(HandleNameChanged);
			mPlayerName.Text = FApp.PlayerMeta.UserName;
			HandleGuildDetailsChanged();
			int rank;
			int subrank;
			bool ranked;
			// GetRank turns the ranked score into rank, subrank and a ranked flag; only the rank
			// is displayed.
			FMeta.GetRank(FApp.PlayerMeta.RankedScore, out rank, out subrank, out ranked);
			HandleRankChanged(rank);
		}
		else
		{
			mPlayerName.Text = string.Empty;
			mPlayerGuild.Text = string.Empty;
			// Without player meta the rank label shows 20, the same value FVisPlayerStatusPregame
			// shows for non-human players.
			HandleRankChanged(20);
		}
	}
	
	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();		
		FApp.MetaManager.InitCompleteEvent -= OnInitComplete;
		FApp.GuildManager.RemoveGuildDetailsChangedEvent(HandleGuildDetailsChanged);
		FApp.HUD.PageNick.RemoveNameChangedEvent(HandleNameChanged);
	}
	
	public void HandleRankChanged(int rank)
	{
		mPlayerRankLabel.Text = rank.ToString();
	}
	
	public void HandleNameChanged(string name)
	{
		mPlayerName.Text = name; 
	}
	
	/// <summary>
	/// The guild name is shown only when the manager exists, its state is HasGuild and details are
	/// present; in every other case the label is cleared.
	/// </summary>
	public void HandleGuildDetailsChanged()
	{
		if (FApp.GuildManager != null && FApp.GuildManager.CurrentState == GuildManagerState.HasGuild && FApp.GuildManager.Details != null) 
		{	
			mPlayerGuild.Text = FApp.GuildManager.Details.Name;
		}
		else
		{
			mPlayerGuild.Text = string.Empty;
		}
	}
	/// <summary>
	/// Lets a caller show the rank for any ranked score using the same conversion; the next
	/// HandleAddedToStage overwrites it with the local player's rank when meta is loaded.
	/// </summary>
	public void SetDisplayRank(int rankedScore)
	{
		int rank;
		int subrank;
		bool ranked;
		FMeta.GetRank(rankedScore, out rank, out subrank, out ranked);
		HandleRankChanged(rank);
	}
}
