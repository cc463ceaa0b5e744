/*
 * Builds one row of a scroll list that shows a faction's duel record: its art, its name, three
 * captions and the number under each caption (duels played, duels won, win percentage). The
 * parameterless constructor builds a thin separator row instead, holding only a white sprite, and
 * Layout branches on mIsSeparator to place one kind or the other. Sizes come from fields fixed at
 * construction, with larger values when FApp.OnMobileSmallScreen() is true.
 */
using UnityEngine;

public class FDuelStatsInfoNode : FUIScrollListItem
{
    /// <summary>
    /// These sizes are chosen once per instance: 48/58/14 on a small mobile screen, 36/44/12
    /// otherwise.
    /// </summary>
    protected float mFontSize = FApp.OnMobileSmallScreen() ? 48.0f : 36.0f;
    protected float mLineHeight = FApp.OnMobileSmallScreen() ? 58.0f : 44.0f;
    protected float mMargin = FApp.OnMobileSmallScreen() ? 14.0f : 12.0f;

    protected FSprite mSprite;
    protected FLabel mNameLabel;
    protected FLabel mTotalDuels;
    protected FLabel mDuelsWon;
    protected FLabel mWinRate;
    protected FLabel mLabelTotalDuels;
    protected FLabel mLabelDuelsWon;
    protected FLabel mLabelWinRate;
    /// <summary>
    /// True only for rows built by the parameterless constructor. Those rows create no labels, so
    /// only the separator branch of Layout may run for them.
    /// </summary>
    protected bool mIsSeparator;
    
   public FDuelStatsInfoNode(string factionName, string factionArt, ulong GamesWon, ulong GamesPlayed) : base()
   {
        // When there are no games at all, the win rate shows "-" instead of a formatted
        // percentage.
        bool noGameRecord = GamesWon == 0 && GamesPlayed == 0;
        // GamesPlayed is a ulong, so "<= 0" matches only 0; a divisor of 1 is then used to avoid
        // dividing by zero.
        float realPlayedGames = GamesPlayed <= 0 ? 1.0f : GamesPlayed;
        // GamesWon * 100 is computed as a ulong before the float division. For example, 7 won of
        // 20 played gives 700 / 20 = 35.
        float winRate = ((GamesWon * 100) / realPlayedGames);
        string stringWinRate = noGameRecord ? "-" : FLoc.Format("Generic.Percentage", winRate);

        this.mNameLabel = new FLabel( "DefaultStyleLight", factionName, this.mFontSize, true, true, false );
        this.mNameLabel.Color = FUI.Colors.UIBody;
        this.mNameLabel.SetParent(this);

        this.mSprite = new FSprite(factionArt);
        this.mSprite.SetParent(this);

        this.mDuelsWon = new FLabel( "DefaultStyle", GamesWon.ToString(), this.mFontSize, true, true, false );
        this.mDuelsWon.Color = FUI.Colors.UIBody;
        this.mDuelsWon.SetParent(this);

        this.mTotalDuels = new FLabel( "DefaultStyle", GamesPlayed.ToString(), this.mFontSize, true, true, false );
        this.mTotalDuels.Color = FUI.Colors.UIBody;
        this.mTotalDuels.SetParent(this);

        this.mWinRate = new FLabel( "DefaultStyle", stringWinRate, this.mFontSize, true, true, false );
        this.mWinRate.Color = FUI.Colors.UIBody;
        this.mWinRate.SetParent(this);

        // Only the three caption labels are left-justified; the value labels keep their default
        // justification.
        this.mLabelTotalDuels = new FLabel( "DefaultStyleLight", FLoc.GetString("PlayerInfoDialog.TotalDuels"), this.mFontSize, true, true, false );
        this.mLabelTotalDuels.Color = FUI.Colors.UIBody;
        this.mLabelTotalDuels.SetParent(this);
        this.mLabelTotalDuels.JustificationX = FNode.Sides.Left;

        this.mLabelDuelsWon = new FLabel( "DefaultStyleLight", FLoc.GetString("PlayerInfoDialog.DuelsWon"), this.mFontSize, true, true, false );
        this.mLabelDuelsWon.Color = FUI.Colors.UIBody;
        this.mLabelDuelsWon.SetParent(this);
        this.mLabelDuelsWon.JustificationX = FNode.Sides.Left;

        this.mLabelWinRate = new FLabel( "DefaultStyleLight", FLoc.GetString("PlayerInfoDialog.WinRate"), this.mFontSize, true, true, false );
        this.mLabelWinRate.Color = FUI.Colors.UIBody;
        this.mLabelWinRate.SetParent(this);
        this.mLabelWinRate.JustificationX = FNode.Sides.Left;
    }

    /// <summary>
    /// Separator row: only mSprite is created, so every label field stays null.
    /// </summary>
    public FDuelStatsInfoNode() : base()
    {
        this.mIsSeparator = true;

         this.mSprite = new FSprite("WhiteSquare.png");
        this.mSprite.SetParent(this);
    }

    public override void Layout()
    {
        if (!this.mIsSeparator)
        {
            // The faction art is a square 60% of the row height, inset 10% of the row width from
            // the left.
            Vector2 factionArtSize = new Vector2(this.ItemSize.y*0.6f, this.ItemSize.y*0.6f);

            float numberColumnSize = FApp.OnMobileSmallScreen() ? 224 : 160;

            this.mSprite.DockInside(this, InnerDock.Left, factionArtSize, this.ItemSize.x*0.1f , this.mMargin);
            this.mNameLabel.DockOutside(this.mSprite, OuterDock.Right, numberColumnSize, this.mLineHeight , 0.0f , 8.0f);
            // The captions run in a row from the art, starting 20% of the row width beyond it.
            // Each caption column is numberColumnSize wide (224 on a small mobile screen, 160
            // otherwise). Each value label is docked under its caption at a fixed width of 160.
            this.mLabelTotalDuels.DockOutside(this.mSprite, OuterDock.RightAlignTop, new Vector2(numberColumnSize, this.mLineHeight), this.ItemSize.x*0.2f,  -this.mMargin);
            this.mLabelDuelsWon.DockOutside(this.mLabelTotalDuels, OuterDock.Right,new Vector2(numberColumnSize, this.mLineHeight), 0.0f , -this.mMargin);
            this.mLabelWinRate.DockOutside(this.mLabelDuelsWon, OuterDock.Right,new Vector2(numberColumnSize, this.mLineHeight), 0.0f,  -this.mMargin); 
            this.mTotalDuels.DockOutside(this.mLabelTotalDuels, OuterDock.Bottom, new Vector2(160.0f, this.mLineHeight), 0.0f, 0.0f);
            this.mDuelsWon.DockOutside(this.mLabelDuelsWon,OuterDock.Bottom, new Vector2(160.0f, this.mLineHeight), 0.0f, -0.0f);
            this.mWinRate.DockOutside(this.mLabelWinRate,OuterDock.Bottom, new Vector2(160.0f, this.mLineHeight), 0.0f, -0.0f);
        }
        else
        {
            // Separator rows force their own height to 48, then draw a bar 4 high and 70% of the
            // row width, centred.
            this.ItemSize = new Vector2( this.ItemSize.x, 48.0f); //Small separator size
            this.mSprite.DockInside( this, InnerDock.Center, this.ItemSize.x * 0.7f, 4.0f);
        }
    }

    /// <summary>
    /// This override has an empty body, so nothing is done with the collider the list passes to
    /// this row.
    /// </summary>
    public override void SetParentContainerCollider(FUICollider parentCollider)
    {
    }
}
