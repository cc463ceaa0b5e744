/*
 * Builds a titled banner node for the rewards page. The constructor creates a style-colored label
 * that fills the node, plus a looping effect that stays detached until TurnOnLoop attaches it.
 * Setup records the size and the title text.
 */
using UnityEngine;
using TangoMeta;
using TangoSim;

public class FRewardTitleNode : FNode
{
	protected FLabel mTitleLabel;
	protected FGameObjectNode mLoopFX;
	protected Vector2 mSize = Vector2.zero;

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

	public FRewardTitleNode(string name, FPageRewardsStyle style)
        : base(name)
	{
		mLoopFX = new FGameObjectNode(style.LoopFX);
		
		mTitleLabel = new FLabel(Name + ".TitleLabel", "DefaultStyleStrokeDrop", "[Game Result]", 128, true, true, false);
		mTitleLabel.Color = style.TitleColor;
		mTitleLabel.SetParent(this);
		mTitleLabel.ExpandToFill(this);
	}
    /// <summary>
    /// Returns false without touching the size or text when there is no player meta data, so
    /// callers should check the result.
    /// </summary>
    public bool Setup(Vector2 size, string titleText)
    {
        if (FApp.PlayerMeta == null)
            return false;

        mSize = size;
        mTitleLabel.Text = titleText;

        return true;
    }

    public void SetText(string text)
    {
        mTitleLabel.Text = text;
    }

    public void TurnOnLoop()
    {
        mLoopFX.SetParent(this);
        mLoopFX.MoveToBottom();
        mLoopFX.ExpandToFill(this);
    }
}
