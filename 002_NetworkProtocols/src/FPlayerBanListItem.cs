/*
 * Shows one player ban as a vertical block in a scroll list. The block has a title naming the ban
 * type, an optional end-date row, a reason row and an optional block of dated notes. The
 * constructor builds all labels from the ban and calls RefreshItemSize, which sets ItemSize from
 * their text heights. Layout docks each row below the previous one at the item width. Optional
 * rows stay as null fields, and both Layout and RefreshItemSize test them, so those two methods
 * must stay in step when rows change.
 */
using System;
using System.Text;
using UnityEngine;

using TangoMeta;

/// <summary>
/// The class to represent instances of FUIScrollListItems that are populated from data returned from the TangoMeta.FTangoPlayerBan class.
/// This class is also cached and shared between a few different scroll lists, so DO NOT modify the list item based off of a UI event.
/// </summary>
public class FPlayerBanListItem : FUIScrollListItem
{
    /// <summary>
    /// Only x is used: the 10-unit gap between a header label and its value label.
    /// </summary>
    protected static readonly Vector2 cTextPadding = new Vector2(10f, 0f);
    
    /// <summary>
    /// Set once in the constructor from the width argument. Every row and ItemSize use this width.
    /// </summary>
    protected readonly float cItemWidth = 0f;
    #region Member Variables
    protected FLabel mTitleLabel             = null;
    
    protected FNode mExpirationNode          = null;
    protected FLabel mExpirationHeaderLabel  = null;
    protected FLabel mExpirationTextLabel    = null;
    
    protected FNode mReasonNode              = null;
    protected FLabel mReasonHeaderLabel      = null;
    protected FLabel mReasonTextLabel        = null;
    
    protected FLabel mMessageLabel           = null;

    protected FTangoPlayerBan mPlayerBan     = null;
    #endregion

    #region Initialization
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="name">The name of the object.</param>
    /// <param name="playerBan">The ban shown by the list item</param>
    /// <param name="width">The item width, used for sizing the created labels</param>
    public FPlayerBanListItem(string name, FTangoPlayerBan playerBan, float width)
    {
        Name = name;
        mPlayerBan = playerBan;
        cItemWidth = width;

        mTitleLabel = new FLabel(
            Name + ".TitleLabel",
            FFont.DefaultStyle,
            string.Empty,
            36.0f,
            false,
            true,
            false
        );
        mTitleLabel.SetParent(this);
        mTitleLabel.Color = FColorNames.Get("UIEmphasis");
        mTitleLabel.JustificationX = Sides.Left;
        mTitleLabel.JustificationY = Sides.Top;
        // Localization keys are built from the item's Name. For example, a Name of "Ban" looks up
        // "Ban.PermanentBan". Ban types other than Permanent and Temporary leave the title empty.
        switch (playerBan.Type)
        {
            case eTangoBanType.Permanent:
                mTitleLabel.Text = FLoc.GetString(Name + ".PermanentBan");
                break;
            case eTangoBanType.Temporary:
                mTitleLabel.Text = FLoc.GetString(Name + ".TemporaryBan");
                break;
        }


        // The end-date row exists only when BanEndDate has a value. Otherwise mExpirationNode
        // stays null, and Layout and RefreshItemSize skip that row.
        if (mPlayerBan.BanEndDate != null)
        {
            mExpirationNode = new FNode(Name + ".ExpirationNode");
            mExpirationNode.SetParent(this);

            mExpirationHeaderLabel = new FLabel(
                Name + ".ExpirationHeaderLabel",
                FFont.DefaultStyleLight,
                FLoc.GetString(Name + ".EndDate"),
                36.0f,
                false,
                true,
                false
            );
            mExpirationHeaderLabel.SetParent(mExpirationNode);
            mExpirationHeaderLabel.Color = FColorNames.Get("UIDetail");
            mExpirationHeaderLabel.JustificationX = Sides.Left;
            mExpirationHeaderLabel.JustificationY = Sides.Top;

            mExpirationTextLabel = new FLabel(
                Name + "ExpirationTextLabel",
                FFont.Plain,
                null,
                36.0f,
                true,
                true,
                false
            );
            mExpirationTextLabel.SetParent(mExpirationNode);
            mExpirationTextLabel.Color = Color.white;
            mExpirationTextLabel.JustificationX = Sides.Left;
            mExpirationTextLabel.JustificationY = Sides.Top;
            
            DateTime date = playerBan.BanEndDate.Value;
            // UTC times are converted to local time. Local or Unspecified kinds are shown as
            // stored.
            if (date.Kind == DateTimeKind.Utc)
                date = date.ToLocalTime();
            // Formats as "<short date> (<short time>)" in the current culture. Both placeholders
            // use the same value.
            mExpirationTextLabel.Text = string.Format("{0:d} ({0:t})", date);
        }
        
        mReasonNode = new FNode(Name + ".ReasonNode");
        mReasonNode.SetParent(this);
        
        mReasonHeaderLabel = new FLabel(
            Name + ".ReasonHeaderLabel",
            FFont.DefaultStyleLight,
            FLoc.GetString(Name + ".BanReason"),
            36.0f,
            false,
            true,
            false
        );
        mReasonHeaderLabel.SetParent(mReasonNode);
        mReasonHeaderLabel.Color = FColorNames.Get("UIDetail");
        mReasonHeaderLabel.JustificationX = Sides.Left;
        mReasonHeaderLabel.JustificationY = Sides.Top;
        
        mReasonTextLabel = new FLabel(
            Name + "ReasonTextLabel",
            FFont.Plain,
            null,
            36.0f,
            true,
            true,
            false
        );
        mReasonTextLabel.SetParent(mReasonNode);
        mReasonTextLabel.Color = Color.white;
        mReasonTextLabel.JustificationX = Sides.Left;
        mReasonTextLabel.JustificationY = Sides.Top;
        
        // Unknown reasons fall through to the ViolatedToS text, so the reason label always gets a
        // key.
        switch (playerBan.BanReason)
        {
            case eTangoBanReason.OffensivePlayerName:
                mReasonTextLabel.Text = FLoc.GetString(Name + ".OffensivePlayerName");
                break;
            case eTangoBanReason.OffensiveLanguage:
                mReasonTextLabel.Text = FLoc.GetString(Name + ".OffensiveLanguage");
                break;
            case eTangoBanReason.VerbalAbuse:
                mReasonTextLabel.Text = FLoc.GetString(Name + ".VerbalAbuse");
                break;
            case eTangoBanReason.AssistingTheEnemyTeam:
                mReasonTextLabel.Text = FLoc.GetString(Name + ".AssistingTheEnemyTeam");
                break;
            case eTangoBanReason.Spamming:
                mReasonTextLabel.Text = FLoc.GetString(Name + ".Spamming");
                break;
            case eTangoBanReason.ViolatedToS:
            default:
                mReasonTextLabel.Text = FLoc.GetString(Name + ".ViolatedToS");
                break;
        }

        // The notes block is built only for a non-null, non-empty ExternalNotes list. It wraps
        // within the item width.
        if (playerBan.ExternalNotes != null && playerBan.ExternalNotes.Count > 0)
        {
            mMessageLabel = new FLabel(
                Name + ".MessageLabel",
                FFont.Plain,
                null,
                36.0f,
                false,
                true,
                false
            );
            mMessageLabel.SetParent(this);
            mMessageLabel.Color = Color.white;
            mMessageLabel.JustificationX = Sides.Left;
            mMessageLabel.JustificationY = Sides.Top;
            mMessageLabel.Wrap = true;
            

            StringBuilder sb = new StringBuilder();
            foreach (FTangoBanLogEntry log in playerBan.ExternalNotes)
            {
                DateTime date = log.CreatedOn;
                if (date.Kind == DateTimeKind.Utc)
                    date = date.ToLocalTime();

                // Each note becomes its own line, "<short date>: <text>", with UTC creation times
                // shown in local time.
                sb.AppendLine(string.Format("{0:d}: {1}", date, log.EnteredText));
            }
            mMessageLabel.Text = sb.ToString();
        }

        RefreshItemSize();
    }
    #endregion

    #region FUIScrollListItem
    /// <summary>
    /// Override method for setting the position of child elements
    /// </summary>
    public override void Layout()
    {
        //Set the label positions
        mTitleLabel.DockInside(this, InnerDock.Top, cItemWidth, mTitleLabel.TextHeight, xShift: 0, yShift: 0);
        // Expiration row: the header is docked at the left, and the value sits to its right after
        // the padding. The row is as tall as the taller of the two labels.
        if (mExpirationNode != null)
        {
            mExpirationNode.DockOutside(mTitleLabel, OuterDock.Bottom, cItemWidth, Mathf.Max(mExpirationHeaderLabel.TextHeight, mExpirationTextLabel.TextHeight), xShift: 0, yShift: 0);
            mExpirationHeaderLabel.DockInside(mExpirationNode, InnerDock.Left, mExpirationHeaderLabel.TextWidth, mExpirationHeaderLabel.TextHeight, xShift: 0, yShift: 0);
            mExpirationTextLabel.DockOutside(mExpirationHeaderLabel, OuterDock.Right, mExpirationTextLabel.TextWidth, mExpirationTextLabel.TextHeight, xShift: cTextPadding.x, yShift: 0);
        }

        // The reason row goes under the expiration row when it exists, and under the title
        // otherwise.
        mReasonNode.DockOutside(mExpirationNode ?? mTitleLabel, OuterDock.Bottom, cItemWidth, Mathf.Max(mReasonHeaderLabel.TextHeight, mReasonTextLabel.TextHeight), xShift: 0, yShift: 0);
        mReasonHeaderLabel.DockInside(mReasonNode, InnerDock.Left, mReasonHeaderLabel.TextWidth, mReasonHeaderLabel.TextHeight);
        mReasonTextLabel.DockOutside(mReasonHeaderLabel, OuterDock.Right, mReasonTextLabel.TextWidth, mReasonTextLabel.TextHeight, xShift: cTextPadding.x, yShift: 0);

        if (mMessageLabel != null)
        {
            // Notes, when present, sit under the reason row at full item width.
            mMessageLabel.DockOutside(mReasonNode, OuterDock.Bottom, cItemWidth, mMessageLabel.TextHeight, xShift: 0, yShift: 0);
        }
    }
    
    /// <summary>
    /// Override method for calling SetParentContainerCollider for child widgets
    /// </summary>
    /// <param name="parentCollider">The parent collider.</param>
    public override void SetParentContainerCollider(FUICollider parentCollider)
    {

    }
    
    /// <summary>
    /// Refreshes the list item size based on the new size of the Label
    /// </summary>
    public void RefreshItemSize()
    {
        //Set the total size of the item
        float height = 0;
            
        // Height is the sum of the rows: title, the taller reason label, the taller expiration
        // label if that row exists, and the notes if present. For example, title 40 + reason 36 +
        // expiration 36 gives 112 with no notes. Call this again if label text changes after
        // construction.
        height += mTitleLabel.TextHeight;
        height += Mathf.Max(mReasonHeaderLabel.TextHeight, mReasonTextLabel.TextHeight);
        if (mExpirationNode != null)
            height += Mathf.Max(mExpirationHeaderLabel.TextHeight, mExpirationTextLabel.TextHeight);
        if (mMessageLabel != null)
            height += mMessageLabel.TextHeight;
        
        // Width comes from cItemWidth, not from the labels' text widths.
        ItemSize = new Vector2(cItemWidth, height);
    }
    #endregion
}
