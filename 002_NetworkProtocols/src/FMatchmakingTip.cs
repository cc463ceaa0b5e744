/*
 * Shows a matchmaking tip as wrapped text over a semi-transparent sliced background. Each time it
 * is added to the stage, it lays out its children to its own bounds and fades its alpha from 0 to
 * 1 over 0.3 seconds. Removal clears any running actions.
 */
using System;

public class FMatchmakingTip : FNode
{
    public FMatchmakingTip(string name) : base(name)
	{
        mBG = new FSlicedSprite(Name + ".Background", "DialogBackground002.png");
        mBG.Alpha = 0.6f;
        mBG.SetParent(this);

        mTip = new FLabel(Name + ".Label", "DefaultStyleLight", string.Empty, 48);
        mTip.SetParent(this);
        mTip.ClipAndWrap(true);
        mTip.Justify(FNode.Sides.Bottom, FNode.Sides.CenterY);
    }

    public void Layout()
    {
        mBG.ExpandToFill(this);
        // mBorder is not set in this class, so this check lets Layout run when no border exists.
        if (mBorder != null)
            mBorder.ExpandToFill(this);
        mTip.ExpandToFill(this);
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        Layout();

        AddAction(
                        new FEntityActionSpawn(                            
                            new FEntityActionTweenPropertyToFloat(0.3f, "Alpha", 0.0f, 1.0f, GoEaseType.Linear)                            
                        )
                     );
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
        RemoveAllActions();
    }

    public void SetText(String text)
    {
        mTip.Text = text;
    }

    protected FSlicedSprite mBG;
    protected FSlicedSprite mBorder;
    protected FLabel mTip;
}
