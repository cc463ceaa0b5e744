/*
 * A titled text box: a title label above a wrapping, top-justified details label. Both are created
 * with empty text and filled by SetText. Layout must be called with the box size to place them:
 * the title takes a fixed-height strip at the top and the details take the rest, both inset by the
 * margins.
 */
using UnityEngine;

public class FPregameDetails : FNode
{
    protected float mTitlePointSize;
    protected float mTitleHeight;
    protected float mDetailsPointSize;
    protected float mHorizontalMargin;
    protected float mVerticalMargin;
    protected FSlicedSprite mBackground;
    protected FLabel mTitle;
    protected FLabel mDetails;
    protected Vector2 mSize = Vector2.zero;

    public FPregameDetails(string name) : base(name)
    {
        // Defaults are a 48-point title 56 high, 36-point details, and no margins.
        this.Initialize(48.0f, 56.0f, 36.0f, 0.0f, 0.0f);
    }

    public FPregameDetails(string name, float titlePointSize, float titleHeight, float detailsPointSize, float horizontalMargin, float verticalMargin) : base(name)
    {
        this.Initialize(titlePointSize, titleHeight, detailsPointSize, horizontalMargin, verticalMargin);
    }
    
    protected void Initialize(float titlePointSize, float titleHeight, float detailsPointSize, float horizontalMargin, float verticalMargin)
    {
        this.mTitlePointSize = titlePointSize;
        this.mTitleHeight = titleHeight;
        this.mDetailsPointSize = detailsPointSize;
        this.mHorizontalMargin = horizontalMargin;
        this.mVerticalMargin = verticalMargin;

        this.mTitle = new FLabel(this.Name + ".Title", "DefaultStyle", string.Empty, this.mTitlePointSize);
        this.mTitle.SetParent(this);
        this.mTitle.Color = FColorNames.Get("SpindleText");

        this.mDetails = new FLabel(this.Name + ".Details", "DefaultStyleLight", string.Empty, this.mDetailsPointSize);
        this.mDetails.SetParent(this);
        this.mDetails.Color = FColorNames.Get("UIBody");
        this.mDetails.Wrap = true;
        this.mDetails.JustificationY = FNode.Sides.Top;
    }

    public void Layout(Vector2 size)
    {
        this.mSize = size;
        this.mTitle.DockInside(this, InnerDock.Top, new Vector2(this.mSize.x - 2.0f*this.mHorizontalMargin, this.mTitleHeight), 0.0f, -this.mVerticalMargin);
        // Details height is size.y minus the title height minus twice the vertical margin. For a
        // 400x300 box with title height 56 and margins of 10 and 8, the title is 380x56 and the
        // details are 380x228.
        this.mDetails.DockInside(this, InnerDock.Bottom, new Vector2(this.mSize.x - 2.0f*this.mHorizontalMargin, this.mSize.y - this.mTitleHeight - 2.0f*this.mVerticalMargin), 0.0f, this.mVerticalMargin);
    }

    public void SetText(string title, string details)
    {
        this.mTitle.Text = title;
        this.mDetails.Text = details;
    }
}
