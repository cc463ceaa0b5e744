/*
 * Shows one scrollable leaderboard row, with a progress bar behind a left-aligned guild name and
 * right-aligned level text. SetInfo stores the rank and contents. Layout reads that rank to size
 * the row, then splits the row into two halves for the labels.
 */
using UnityEngine;


public class FNodeLeaderboardEntry : FUIScrollListItem {
	
	protected FUIProgressBar mProgress;
	protected FUICollider mCollider;
	
	protected FLabel mName;
	protected FLabel mScore;
	
	protected uint mRank;

	public FNodeLeaderboardEntry( string name ) {
		mProgress = new FUIProgressBar( Name + ".Progress", "ProgressBack2.png", "Progress2.png", "Progress2.png" );
		mProgress.SetBackgroundColor( FUI.Colors.UIEmphasisDark );
		mProgress.DefaultMidgroundColor = FUI.Colors.UIEmphasis; 
		mProgress.DefaultForegroundColor = FUI.Colors.UIEmphasisDark;
		mProgress.SetParent( this );
		mProgress.ExpandToFill( this, 0, 0 );
		
	
			mName = new FLabel( name + ".Name", "DefaultStyleLight", string.Empty, 48f, false );
		mName.JustificationX = FNode.Sides.Left;
		mName.SetParent( this );
		
		mScore = new FLabel( name + ".Score", "DefaultStyleLight", string.Empty, 48f, false );
		mScore.JustificationX = FNode.Sides.Right;
		mScore.SetParent( this );
	}
	
	public override void Layout() {
		if ( mRank > 0 ) {
			// Ranks 1 to 3 get 96-unit rows and other ranks get 72. Rank 0 keeps the default item
			// size.
			Vector2 customItemSize = new Vector2( ItemSize.x, mRank < 4  ? 96.0f : 72.0f );
			SetCustomItemSize( customItemSize );
		}
		
		// Each label takes half the width, inset 10 units from its edge.
		mName.DockInside( this, InnerDock.Left, new Vector2( ItemSize.x / 2.0f, 48.0f ), 10.0f, 0.0f );
		mScore.DockInside( this, InnerDock.Right, new Vector2( ItemSize.x/ 2.0f, 48.0f ), -10.0f, 0.0f );
	}
	
	public override void SetParentContainerCollider( FUICollider parentCollider ) {
		if ( mCollider != null ) {
			mCollider.SetParentContainerCollider( parentCollider );
		}
	}
	
	
	public void SetInfo( string guildName, uint score, uint rank, float progressFill ) {
		mRank = rank;
		mProgress.SetPercentage( progressFill, false );
		mName.Text = guildName;
		// The score is shown through the localized guild level format.
		mScore.Text = FLoc.Format( "Leaderboards.Guild.GuildLevel", score );
	}
}
