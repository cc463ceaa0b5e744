/*
 * Builds one player's panel on the pregame versus screen: a faction name banner, an avatar with a
 * frame, up to two power icons taken from the player's deck, a ready label, faction team art and a
 * rank star. The constructor creates all children with placeholder sprites. Layout then fills and
 * docks them for a given player, mirroring the arrangement when the direction is Left by swapping
 * dock sides, negating offsets and flipping sprites with ScaleX = -1. Layout stores the player ID,
 * and SyncReadyText later uses it to look the player up again before recolouring and retexting the
 * ready label.
 */
using UnityEngine;

using System.Collections.Generic;
using TangoSim;
using System;
using TangoMeta;

public class FVisPlayerStatusPregame : FNode
{
	protected FSprite							mPlayerNameBanner 		= null;
	protected FLabel							mPlayerNameLabel		= null;
	protected FLabel							mPlayerRankLabel		= null;
	protected FSprite							mAvatar 				= null;
	protected FSlicedSprite						mAvatarFrame			= null;
	
	protected FSprite							mRankBG					= null;
	
	protected FHousePowerButton 				mPower1Icon;
	protected FHousePowerButton 				mPower2Icon;
	
	protected FLabel							mReadyText				= null;
	protected FSprite							mFactionTeam			= null;
	
	protected FVisPlayerStatus.Modes 			mMode;
	protected FVisPlayerStatus.Directions 		mDirection;
	protected Vector2							mSize 					= Vector2.zero;
	
	/// <summary>
	/// Stays -1 until Layout gets past its first null check; SyncReadyText looks the player up with
	/// it and returns early if none is found.
	/// </summary>
	protected int 								mPlayerID = -1;
	
	public Vector2 Size
	{
		get { return mSize; }
	}
	
	public int PlayerID
	{
		get { return mPlayerID; }
	}
	
	/// <summary>
	/// Every sprite starts as BlackSquare.png. Layout replaces the banner, frame and team art, and
	/// replaces the avatar only when the player has one.
	/// </summary>
	public FVisPlayerStatusPregame(string name) : 
	base(name)
	{
		mPlayerNameBanner = new FSprite(Name + ".PlayerNameBanner", "BlackSquare.png");
		mPlayerNameBanner.SetParent(this);
		
		mPlayerNameLabel = new FLabel(Name + ".PlayerName", "DefaultStyleLightStroke");
		mPlayerNameLabel.ShrinkToFitContainer(false);
		mPlayerNameLabel.SetParent(this);
		
		mRankBG = new FSprite(Name + ".PlayerRankStar", "IconStar.96.png"); 
		mRankBG.SetParent(this);
		
		mPlayerRankLabel = new FLabel(Name + ".PlayerName", "DefaultStyleStroke", string.Empty, 72);
		mPlayerRankLabel.ShrinkToFitContainer(false);
		mPlayerRankLabel.SetParent(mRankBG);
		
		mAvatar = new FSprite(Name + ".Avatar", "BlackSquare.png"); 
		mAvatar.SetParent(this);
		
		mAvatarFrame = new FSlicedSprite(Name + ".AvatarFrame", "BlackSquare.png"); 
		mAvatarFrame.SetParent(this);
		
		mPower1Icon = new FHousePowerButton(Name + ".Power1Icon", true);
		mPower1Icon.SetParent(this);
		mPower2Icon = new FHousePowerButton(Name + ".Power2Icon", true);
		mPower2Icon.SetParent(this);
		
		mReadyText = new FLabel(Name + ".PlayerReadyText", "DefaultStyleStroke", "Default Ready State", 48, true, false);
		mReadyText.Color = Color.white;
		mReadyText.SetParent(this);
		
		mFactionTeam = new FSprite(Name + ".FactionTeam", "BlackSquare.png");
		mFactionTeam.SetParent(this);
	}
		
	
	
	/// <summary>
	/// Returns with nothing changed if the player or its sim player is null. If the deck or piles
	/// are missing, it returns after storing size, ID, mode and direction and hiding both power
	/// icons, so the banner, avatar and labels keep whatever an earlier call set.
	/// </summary>
	public void Layout(FVisPlayer visPlayer, FVisPlayerStatus.Directions direction, FVisPlayerStatus.Modes mode)
	{
		if (visPlayer == null || visPlayer.SimPlayer == null)
		{
			return;
		}
		
		// The panel size is fixed at 748x176 whatever the player's data.
		mSize = new Vector2(700+16+32, 176);
		mPlayerID = visPlayer.ID;
		mMode = mode;
		mDirection = direction;
		mPower1Icon.Visible = false;
		mPower2Icon.Visible = false;
		
		int factionID = visPlayer.UIFactionID;
		
		// "D3" pads the faction ID to three digits, so faction 7 gives "007" and the banner sprite
		// "PregameNameBannerFaction007.png".
		string factionColor = factionID.ToString("D3");
		
		//power icon and images
		if (visPlayer.SimPlayer.Piles == null || visPlayer.SimPlayer.Piles.Deck == null)
		{
			return;
		}
		
		Vector2 bannerSize = new Vector2(512+32, 168);
		
		Vector2 avatarSize = new Vector2(206,176);
		
		mPlayerNameBanner.SetSprite("PregameNameBannerFaction" + factionColor + ".png");
		
		mPlayerNameLabel.Text = visPlayer.VisibleName;
		
		
		// For Left the avatar sits at the right edge, so the banner is docked right with offset
		// -204 (2 - 206), flipped, and its name label is right-justified; the other direction
		// mirrors this with offset +204.
		if (mDirection == FVisPlayerStatus.Directions.Left)
		{
			mPlayerNameBanner.DockInside(this, InnerDock.Right, bannerSize, -avatarSize.x+2);
			
			mPlayerNameBanner.ScaleX = -1;			
			mPlayerNameLabel.Justify(Sides.Right, Sides.Bottom);
			mPlayerNameLabel.DockInside(mPlayerNameBanner, InnerDock.TopRight, new Vector2(400, 64), -16, -32);
		}
		else
		{
			mPlayerNameBanner.DockInside(this, InnerDock.Left, bannerSize, avatarSize.x-2);
			
			mPlayerNameBanner.ScaleX = 1;			
			mPlayerNameLabel.Justify(Sides.Left, Sides.Bottom);
			mPlayerNameLabel.DockInside(mPlayerNameBanner, InnerDock.TopLeft, new Vector2(400, 64), 16, -32);
		}
		
		//layout avatar
		if (!String.IsNullOrEmpty(visPlayer.Avatar))
		{
			mAvatar.SetSprite(visPlayer.Avatar);
		}
		
		if (mDirection == FVisPlayerStatus.Directions.Left)
		{
			mAvatar.DockInside(this, InnerDock.Right, avatarSize);
		}
		else
		{
			mAvatar.DockInside(this, InnerDock.Left, avatarSize);
		}
		
		mAvatarFrame.DockInside(mAvatar, InnerDock.Center, avatarSize);
		mAvatarFrame.SetSprite("FrameAvatar.png");
		
		// Tracks the last node in the frame, icon 1, icon 2 chain so the ready label docks beneath
		// whichever was placed last, or beneath the frame when no power icon is shown.
		FNode lastNode = mAvatarFrame;
		List<FSimProtoCard> powerCards = visPlayer.SimPlayer.Piles.Deck.GetPowerProtoCards();
		if (powerCards != null)
		{
			Vector2 powerIconSize = new Vector2(96, 96);
			if (powerCards.Count > 0 && powerCards[0] != null)
			{
				// A card without a PowerIcon passes its localized name as the icon's text instead;
				// a card with one passes the icon and an empty text.
				if (String.IsNullOrEmpty(powerCards[0].PowerIcon))
				{
					mPower1Icon.SetData(powerCards[0].FactionID, false, string.Empty, FLocUtil.VisibleName(powerCards[0]), powerCards[0].IsTag("Passive"), powerCards[0].Cost, true);
				}
				else
				{
					mPower1Icon.SetData(powerCards[0].FactionID, false, powerCards[0].PowerIcon, string.Empty, powerCards[0].IsTag("Passive"), powerCards[0].Cost, true);
				}
				
				mPower1Icon.Visible = true;
				mPower1Icon.Layout(powerIconSize);
				
				if (mDirection == FVisPlayerStatus.Directions.Left)
				{
					// The first icon goes below the avatar frame, pushed 32 outward to the left or
					// right to match the direction and raised by 16.
					mPower1Icon.DockOutside(mAvatarFrame, OuterDock.BottomLeft, powerIconSize, -32, -16);
				}
				else 
				{
					mPower1Icon.DockOutside(mAvatarFrame, OuterDock.BottomRight, powerIconSize, 32, -16);
				}
				
				
				lastNode = mPower1Icon;
			}
			
			// The second icon is considered independently of the first; when it is shown it is
			// always docked beside mPower1Icon, 32 further out.
			if (powerCards.Count > 1 && powerCards[1] != null)
			{
				if (String.IsNullOrEmpty(powerCards[1].PowerIcon))
				{
					mPower2Icon.SetData(powerCards[1].FactionID, false, string.Empty, FLocUtil.VisibleName(powerCards[1]), powerCards[1].IsTag("Passive"), powerCards[1].Cost, true);
				}
				else
				{
					mPower2Icon.SetData(powerCards[1].FactionID, false, powerCards[1].PowerIcon, string.Empty, powerCards[1].IsTag("Passive"), powerCards[1].Cost, true);
				}
				
				mPower2Icon.Visible = true;
				mPower2Icon.Layout(powerIconSize);
				if (mDirection == FVisPlayerStatus.Directions.Left)
				{
					mPower2Icon.DockOutside(mPower1Icon, OuterDock.Left, powerIconSize, -32, 0);
				}
				else
				{
					mPower2Icon.DockOutside(mPower1Icon, OuterDock.Right, powerIconSize, 32, 0);
				}
				
				lastNode = mPower2Icon;
			}
			
			
		}
		
		if (mDirection == FVisPlayerStatus.Directions.Left)
		{
			mReadyText.DockOutside(lastNode, OuterDock.BottomLeft, new Vector2(256,48), -32, 0);
			mReadyText.Justify(Sides.Right, Sides.Bottom);
		}
		else 
		{
			mReadyText.DockOutside(lastNode, OuterDock.BottomRight, new Vector2(256,48), 32, 0);
			mReadyText.Justify(Sides.Left, Sides.Bottom);
		}
		
		
		mFactionTeam.SetSprite("PregameTeamFaction" + factionColor + ".png");
		
		if (mDirection == FVisPlayerStatus.Directions.Left)
		{
			mFactionTeam.DockOutside(mAvatarFrame, OuterDock.Right, new Vector2(370,512), 0, 0);
			mFactionTeam.ScaleX = -1;
		}
		else
		{
			mFactionTeam.DockOutside(mAvatarFrame, OuterDock.Left, new Vector2(370,512), 0, 0);
			mFactionTeam.ScaleX = 1;
		}
		
		
		// The rank star is docked at the frame's bottom-right with the same offsets in both
		// directions, unlike the other mirrored children.
		mRankBG.DockOutside(mAvatarFrame,OuterDock.BottomRight, 96, 96, 0, 48);
		
		int rank = 0;
		
		// Non-human players always show rank 20 instead of a stored rank.
		if (visPlayer.IsHuman)
		{
			rank = visPlayer.Rank;
		}
		else
		{
			rank = 20;
		}
			
		mPlayerRankLabel.DockInside(mRankBG, InnerDock.Center, new Vector2(100, 72), 0, 0);
		mPlayerRankLabel.Text = rank.ToString();
		
		mRankBG.MoveToTop();
	}
	
	/// <summary>
	/// Does nothing unless the ready label is on the stage, a VisWorld exists and a player with the
	/// stored ID is found. Ready uses the UIBetterStat colour and the PlayerReady string; not ready
	/// uses UIWorseStat and PlayerNotReady.
	/// </summary>
	public void SyncReadyText(bool ready)
	{
		if (!mReadyText.OnStage)
		{
			return;
		}
		
		if (FApp.VisWorld == null)
		{
			return;
		}
		
		FVisPlayer visPlayer = FApp.VisWorld.GetVisPlayer(mPlayerID);
		
		if (visPlayer == null)
		{
			return;
		}
		
		if (ready)
		{
			mReadyText.Color = FColorNames.Get("UIBetterStat");
			mReadyText.Text = FLoc.GetString("VSIntro.PlayerReady");
			
		}
		else
		{
			mReadyText.Color = FColorNames.Get("UIWorseStat");
			mReadyText.Text = FLoc.GetString("VSIntro.PlayerNotReady");
		}
	}
}
