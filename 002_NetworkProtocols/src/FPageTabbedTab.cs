/*
 * One tab button for FPageTabbed: a localized button with an optional icon, a selected-state
 * frame, a tap effect and a new-item count badge. Its look depends on the tab mode set by the
 * owning page: Separated tabs show a frame behind the selected tab, while Combined tabs tint
 * unselected ones and lift the selected one to the front. Select and Layout work together, since
 * Select reparents parts and then relays out with the last size given to Layout.
 */
using System;
using TangoSim;
using UnityEngine;

public class FPageTabbedTab : FNode
{
    protected FSlicedSprite mSelectedBackground;
    protected FUIButton mButton;
    protected FSprite mNewBackground;
    protected FLabel mNewText;
    protected FSprite mSprite;
    protected Vector2 mSize = Vector2.zero;
    protected bool mSelected;
    protected TabMode mMode;

    protected FGameObjectNode mSelectFX;

    protected bool mAlwaysShowSprite = true;
    protected Vector2 mSpriteSize = Vector2.zero;
    protected Vector2 mSpriteOffset = Vector2.zero;
    protected Vector2 mTextOffset = new Vector2(4, 0);

    /// <summary>
    /// visibleName is a localization key; an empty key leaves the button without text.
    /// </summary>
    public FPageTabbedTab(string name, string visibleName, int index, Action<FUIButton, FTouch> onTap) : base(name)
    {
        mVisibleNameKey = visibleName;

        mSelectedBackground = new FSlicedSprite(name + ".SelectedBackground", "FrameLightBlue.png");
        mSelectedBackground.SetParent(this);

        mButton = new FUIButton(name + ".Button." + mVisibleNameKey);
        mButton.SetBackground("SpindleButtonGreen.png");
        mButton.SetForegroundColor(FColorNames.Get("UIBody"));
        if (!string.IsNullOrEmpty(mVisibleNameKey))
        {
            mButton.SetText(FLoc.GetString(mVisibleNameKey), "DefaultStyleStroke", 36f, 0f);
        }
        mButton.AddHandleTap(onTap);

        // Pressing keeps the button at full scale and white, so it does not visibly change on
        // press.
        mButton.ScalePressed = new Vector2(1f, 1f);
        mButton.BackgroundColorPressed = Color.white;
        mButton.ForegroundColorPressed = Color.white;
        // The index stored here is what Data returns and what the page compares to its mode.
        mButton.Data = index;

        mButton.SetParent(this);

        mSelectFX = new FGameObjectNode("Prefabs/UI/FXTabbedbarTap");
        mSelectFX.SetParent(this);

        FApp.HUD.AllocateNewCount(Name + ".New", out mNewText, out mNewBackground);
        mNewBackground.SetParent(this);
    }

    /// <summary>
    /// Returns -1 when there is no button.
    /// </summary>
    public int Data
    {
        get
        {
            if (mButton != null)
            {
                return mButton.Data;
            }
            else
            {
                return -1;
            }
        }
    }

    public FUICollider Collider
    {
        get
        {
            if (mButton != null)
            {
                return mButton.Collider;
            }
            else
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Each call creates a new sprite attached to the button; it is positioned on the next Layout.
    /// </summary>
    public void SetSprite(string spriteName, Vector2 size, float offsetX = 0, float offsetY = 0, bool alwaysShowSprite = true)
    {
        mSpriteSize = size;
        mAlwaysShowSprite = alwaysShowSprite;
        mSpriteOffset = new Vector2(offsetX, offsetY);
        mSprite = new FSprite(spriteName);
        mSprite.SetParent(mButton);
    }

    public void SetTabMode(TabMode mode)
    {
        mMode = mode;
    }

    public void SetText(string locKey)
    {
        mButton.SetText(FLoc.GetString(locKey), "DefaultStyleStroke", 36f, 0f);
    }

    public void SetTextJustify(FNode.Sides jx, FNode.Sides jy = FNode.Sides.CenterY)
    {
        mButton.JustifyText(jx, jy);
    }

    public void SetTextOffset(float offsetX, float offsetY = 0)
    {
        mTextOffset.x = offsetX;
        mTextOffset.y = offsetY;
    }

    public void Layout(Vector2 size)
    {
        mSize = size;

        switch (mMode)
        {
            case TabMode.Separated:
                {
                    mSelectedBackground.MoveToBottom();
                    mSelectedBackground.DockInside(this, InnerDock.Center, mSize);
                    // In Separated mode the button is inset 8 on each side so the selected frame
                    // shows around it.
                    mButton.DockInside(this, InnerDock.Center, new Vector2(mSize.x - 16f, mSize.y - 16f));
                    mNewBackground.DockInside(this, InnerDock.Top, new Vector2(48f, 48f));
                }
                break;
            case TabMode.Combined:
                mButton.DockInside(this, InnerDock.Center, new Vector2(mSize.x, mSize.y));
                // Combined tabs use the full size and a top-sliced frame, with the badge shifted
                // to the top-right corner.
                mNewBackground.DockInside(this, InnerDock.TopRight, new Vector2(48f, 48f), 16f, -16f);
                mButton.SetBackground("FrameLightTopSliced.png");
                break;
        }

        mSelectFX.DockInside(this, InnerDock.Center, new Vector2(1, 1));

        if (mSprite != null)
        {
            mSprite.DockInside(mButton, InnerDock.Left, mSpriteSize, mSpriteOffset.x, mSpriteOffset.y);
            // The label sits right of the icon and loses the icon's width, offset and 4: a 256 ×
            // 96 tab with a 48-wide icon at offset 8 gives a 196-wide label.
            mButton.Label.DockOutside(mSprite, OuterDock.Right, mSize - new Vector2(mSpriteSize.x + mSpriteOffset.x + 4f, 0f), mTextOffset.x, mTextOffset.y);
        }
    }

    public void SetEnabled(bool v)
    {
        mButton.Enable(v);
    }

    public void Select(bool v)
    {
        mSelected = v;
        switch (mMode)
        {
            case TabMode.Separated:
                if (mSelected)
                {
                    mSelectedBackground.SetParent(this);
                    mSelectedBackground.MoveToBottom();
                }
                else
                {
                    mSelectedBackground.Unparent();
                }
                break;
            case TabMode.Combined:
                // Combined tabs never show the selected frame; selection is shown by colour and
                // draw order instead.
                mSelectedBackground.Unparent();
                if (mSelected)
                {
                    MoveToTop();
                    Color = Color.white;
                }
                else
                {
                    // Unselected combined tabs are tinted with hex AAAAAA.
                    Color = FUtil.FromHex(Color, "AAAAAA");
                }
                break;
        }

        // An icon that is not always shown appears only on the selected tab.
        if (mSprite != null && mAlwaysShowSprite == false)
        {
            if (mSelected)
            {
                mSprite.SetParent(mButton);
            }
            else
            {
                mSprite.Unparent();
            }
        }

        if (mSelected)
        {
            mSelectFX.SetParent(this);
            mSelectFX.MoveToBottom();
        }
        else
        {
            mSelectFX.Unparent();
        }

        // Layout reuses the stored size, so Select before any Layout lays out with size zero.
        Layout(mSize);
        MarkDirtyRecursive();
    }

    /// <summary>
    /// Starts at -1 so the first SetNewCount always applies, even for 0.
    /// </summary>
    protected int mNewRaw = -1;
    /// <summary>
    /// A count of zero or less hides the badge; an unchanged count is ignored.
    /// </summary>
    public void SetNewCount(int count)
    {
        if (mNewRaw != count)
        {
            mNewRaw = count;

            if (count > 0)
            {
                mNewBackground.SetParent(this);
                mNewText.Text = count.ToString();
            }
            else
            {
                mNewBackground.Unparent();
            }
        }
    }

    public void SetTextWithCount(int count)
    {
        string temp = string.Empty;
        if (count > 0)
        {
            // A count of 3 shows as the localized name followed by " (3)"; zero or less shows the
            // name alone.
            temp = " (" + count + ")";
        }
        mButton.SetText(FLoc.GetString(mVisibleNameKey) + temp);
    }

    public int GetNewCount()
    {
        return mNewRaw;
    }

    private string mVisibleNameKey;

};
