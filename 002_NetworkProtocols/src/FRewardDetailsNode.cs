/*
 * Builds a rounded reward panel that shows one wrapped block of details text over a filled
 * background, with a border sprite drawn around it. The constructor creates and parents all three
 * parts. Setup stores the size, sets the text and places the border.
 */
using UnityEngine;

public class FRewardDetailsNode : FNode
{
    protected FSlicedSprite mBackground = null;
    protected FSlicedSprite mBackgroundBorder = null;

    protected FLabel mDetailsLabel = null;

    protected Vector2 mSize = Vector2.zero;

    public FRewardDetailsNode(string name) : base(name)
    {
        mBackground = new FSlicedSprite(Name + ".Background","FrameRoundedCorners2.png");
        mBackground.SetParent(this);
        mBackground.ExpandToFill(this);

        mBackgroundBorder = new FSlicedSprite(Name + ".Background", "OpenPackBorder2.png");
        mBackgroundBorder.SetParent(this);

        mDetailsLabel = new FLabel(Name + ".TitleLabel", "DefaultStyleLight", string.Empty, 36, true, true, false);
        mDetailsLabel.Color = FColorNames.Get("UIBody");
        mDetailsLabel.Wrap = true;
        mDetailsLabel.SetParent(this);
        mDetailsLabel.ExpandToFill(this);
    }

    public Vector2 Size
    {
        get
        {
            return mSize;
        }
    }

    public Vector2 Position1
    {
        get;
        set;
    }

    public Vector2 Position2
    {
        get;
        set;
    }

    public bool Setup(Vector2 size, string detailsText)
    {
        mSize = size;
        mDetailsLabel.Text = detailsText;
        // The border is centred and 32 larger than the panel on each axis, so it reaches about 16
        // past each edge; e.g. a 400x200 panel gets a 432x232 border.
        mBackgroundBorder.DockInside(this, InnerDock.Center, size + new Vector2(32,32));
        return true;
    }
}
