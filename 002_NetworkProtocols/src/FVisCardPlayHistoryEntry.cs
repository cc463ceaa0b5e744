/*
 * Builds one row of a card-play history scroll list: an icon, a side-colored background, a card
 * frame and a tap collider inside a container. One constructor makes a plain tinted entry, another
 * a special event with an extra action sprite, and a third a card play whose title and skull
 * marker depend on its targets. SetCard picks frame and mask from card tags, Layout sizes the
 * parts from the item height, and taps pass the title and details to the registered handler.
 */
using System;
using System.Collections.Generic;
using TangoSim;
using UnityEngine;

public class FVisCardPlayHistoryEntry : FUIScrollListItem
{
    protected FNode mContainer;
    protected FUICollider mCollider;
    protected FSlicedSprite mFrame;
    protected FMaskedSprite mSprite;
    protected FSprite mActionSprite;
    protected FSprite mBackground;
    protected bool mIsControlledPlayer;
    protected FSimProtoCard mProtoCard;

    protected string mTitle = string.Empty;
    protected string mDetails = string.Empty;
    protected Vector2 mSize = Vector2.zero;

    /// <summary>
    /// Receives this entry plus mTitle and mDetails on each tap.
    /// </summary>
    protected Action<FVisCardPlayHistoryEntry, string, string> mTapEvent;

    public int AttackerID = -1;
    public int VictimID = -1;
    public bool IsSpecialEvent = false;
    public bool IsSeparator = false;
    public bool WillTriggerRevenge = false;
    protected List<FVisUnit> mTargets = new List<FVisUnit>();

    /// <summary>
    /// Plain entry with no background, frame, action sprite or card, which is why Layout checks
    /// those parts for null; color goes through FUtil.FromHex to tint the sprite.
    /// </summary>
    public FVisCardPlayHistoryEntry(string sprite, string title, string color)
    {
        mTitle = title;

        mContainer = new FNode(Name + ".Container");
        mContainer.SetParent(this);
        mContainer.ExpandToFill(this, 0.0f, 0.0f);

        mCollider = new FUICollider(Name + ".Collider");
        mCollider.AddSignalPress(HandleTap);
        mCollider.SetParent(mContainer);

        mSprite = new FMaskedSprite(Name + ".Sprite", sprite);
        mSprite.SetParent(mContainer);
        mSprite.Color = FUtil.FromHex(Color, color);
        
    }

    /// <summary>
    /// Special-event entry: the same sprite starts as both the centered icon and the right-docked
    /// action sprite, until SetCard swaps the icon for the card's own.
    /// </summary>
    public FVisCardPlayHistoryEntry(FSimProtoCard card, string sprite, string title, string details, List<FVisUnit> targets, bool isControlledPlayer = false)
    {
        IsSpecialEvent = true;
        mIsControlledPlayer = isControlledPlayer;

        mTargets = targets;
        mTitle = title;
        mDetails = details;

        mContainer = new FNode(Name + ".Container");
        mContainer.SetParent(this);
        mContainer.ExpandToFill(this, 0.0f, 0.0f);

        mBackground = new FSprite(Name + ".Background", "WhiteSquare.png");
        mBackground.SetParent(mContainer);
        // Blue for the controlled player and Red otherwise, e.g. BlueSquare.png.
        var color = isControlledPlayer ? "Blue" : "Red";
        mBackground.SetSprite(color + "Square.png");

        mCollider = new FUICollider(Name + ".Collider");
        mCollider.AddSignalPress(HandleTap);
        mCollider.SetParent(mContainer);

        mSprite = new FMaskedSprite(Name + ".Sprite", sprite);
        mSprite.SetParent(mContainer);

        mFrame = new FSlicedSprite("FrameAvatar.png");
        mFrame.SetParent(mContainer);

        mActionSprite = new FSprite(Name + ".ActionSprite", sprite);
        mActionSprite.SetParent(mContainer);

        SetCard(card);
    }

    /// <summary>
    /// targets must not be null, since its Count is read below; the title stays empty unless there
    /// is exactly one target.
    /// </summary>
    public FVisCardPlayHistoryEntry(FSimProtoCard card, List<FVisUnit> targets, bool isControlledPlayer = true)
    {
        mTargets = targets;
        mIsControlledPlayer = isControlledPlayer;

        mContainer = new FNode(Name + ".Container");
        mContainer.SetParent(this);
        mContainer.ExpandToFill(this, 0.0f, 0.0f);

        mBackground = new FSprite(Name + ".Background", "WhiteSquare.png");
        mBackground.SetParent(mContainer);
        var color = isControlledPlayer ? "Blue" : "Red";
        mBackground.SetSprite(color + "Square.png");

        mCollider = new FUICollider(Name + ".Collider");
        mCollider.AddSignalPress(HandleTap);
        mCollider.SetParent(mContainer);

        mSprite = new FMaskedSprite(Name + ".Sprite", "Crate.png");
        mSprite.SetParent(mContainer);

        mFrame = new FSlicedSprite("FrameAvatar.png");
        mFrame.SetParent(mContainer);

        SetCard(card);


        if (mTargets.Count == 1)
        {
            if (card.IsTag("SummonCard"))
            {
                mTitle = FLoc.Format("VisCardHistory.FanfareTarget");
            }
            else
            {
                mTitle = FLoc.Format("VisCardHistory.CastTarget");
            }

            // A target counts as dead when either the visual unit or its sim unit is at 0
            // hitpoints or below, and a skull image tag is then appended to the details.
            if (mTargets[0].Hitpoints <= 0 || (mTargets[0].SimUnit != null && mTargets[0].SimUnit.Hitpoints <= 0))
            {
                mDetails += "<image name='IconSkull.64.png'/>";
            }
        }
    }

    public List<FVisUnit> Targets { get { return mTargets; } }

    /// <summary>
    /// True only for exactly one target, the same case in which the card-play constructor sets a
    /// target title.
    /// </summary>
    public bool ShowTargetIcon { get { return mTargets.Count == 1; } }

    public bool IsControlledPlayer { get { return mIsControlledPlayer; } }
    public FSimProtoCard ProtoCard { get { return mProtoCard; } }

    /// <summary>
    /// Unhooks HandleTap from the collider so a discarded entry is no longer called on press.
    /// </summary>
    public void CleanupSignals()
    {
        if (mCollider != null)
        {
            mCollider.RemoveSignalPress(HandleTap);
        }
    }

    /// <summary>
    /// A null card is stored and leaves the sprites untouched. The icon changes only when valid.
    /// Tags are checked gear first, then spell or house power, then summon, so a card tagged both
    /// gear and summon gets the gear frame; a card with none keeps FrameAvatar.png and no mask.
    /// </summary>
    protected void SetCard(FSimProtoCard card)
    {
        mProtoCard = card;

        if (card != null)
        {
            var color = mIsControlledPlayer ? "Blue" : "Red";
            if(FCoreUtil.Valid(card.Icon))
                mSprite.SetSprite(card.Icon);

            if (mFrame == null)
            {
                mFrame = new FSlicedSprite("FrameAvatar.png");
            }

            if (card.IsTag("GearCard"))
            {
                mFrame.SetSprite(color + "_Gear_Frame.png");
                mSprite.SetMask("GearMask.png");
            }
            else if (card.IsTag("SpellCard") || card.IsTag("HousePowerCard"))
            {
                mFrame.SetSprite(color + "_Spell_Frame.png");
                mSprite.SetMask("SpellMask.png");
            }
            else if (card.IsTag("SummonCard"))
            {
                mFrame.SetSprite(color + "_Hero_Frame.png");
                mSprite.SetMask("HeroMask.png");
            }
        }
    }

    public void AppendRevengeDetails(string details)
    {
        // Each call adds the text on a new line.
        mDetails = mDetails + "\n" + details;
    }

    public void Layout(Vector2 size)
    {
        mSize = size;

        // A 206x176 base is scaled by item height over 202, then by 80%: a 202-tall item gives
        // 164.8x140.8, a 101-tall item 82.4x70.4.
        var iconSize = new Vector2(206.0f, 176.0f) * (size.y / 202.0f) * 0.8f;

        // Separators shrink to 16 high and write that back to ItemSize so the list spaces them as
        // thin rows; the icon becomes a bar 70% of the width and 8 high.
        if(this.IsSeparator)
        {
            var newSize = new Vector2(size.x, 16.0f);
            iconSize = new Vector2(size.x * 0.7f, 8.0f);
            this.ItemSize = newSize;
            mSize = newSize;
        }
        
        mContainer.DockInside(this, InnerDock.Center, mSize);
        if (mBackground != null)
        {
            mBackground.DockInside(mContainer, InnerDock.Center, mSize);
        }

        mSprite.DockInside(mContainer, InnerDock.Center, iconSize);
        if(mActionSprite != null)
        {
            mActionSprite.DockInside(mContainer, InnerDock.Right, iconSize * 0.8f);
        }

        if (mFrame != null)
        {
            mFrame.ExpandToFill(mContainer);
        }

        // The collider is twice as wide and 10% taller than the entry.
        mCollider.DockInside(mContainer, InnerDock.Center, mSize.x * 2, mSize.y * 1.1f);
    }

    protected void HandleTap(FUICollider collider, FTouch touch)
    {
        if (mTapEvent != null)
        {
            mTapEvent(this, mTitle, mDetails);
        }
    }

    public override void Layout()
    {
        Layout(ItemSize);
    }

    public override void SetParentContainerCollider(FUICollider parentCollider)
    {
        if (mCollider != null)
        {
            mCollider.SetParentContainerCollider(parentCollider);
        }
    }

    /// <summary>
    /// Removing first keeps the same handler from being registered twice.
    /// </summary>
    public void AddTapEvent(Action<FVisCardPlayHistoryEntry, string, string> a)
    {
        mTapEvent -= a;
        mTapEvent += a;
    }

    public void RemoveTapEvent(Action<FVisCardPlayHistoryEntry, string, string> a)
    {
        mTapEvent -= a;
    }
}
